// Stand-in for UnityEngine.Audio.AudioMixer (Unity is not available here; there is no sound card): an exposed
// parameter the game sets is taken and changes nothing that could be heard.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public bool SetFloat(string name, float value) => true;
    }
}
