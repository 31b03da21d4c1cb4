// Stand-in for UnityEngine.Audio.AudioMixer (Unity is not available here; there is no sound card): it keeps the
// exposed parameters the game sets and reads.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _parameters.TryGetValue(name, out value);

        public bool ClearFloat(string name) => _parameters.Remove(name);
    }
}
