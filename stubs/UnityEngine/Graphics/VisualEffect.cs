// Stand-in for UnityEngine.VFX.VisualEffect (Unity is not available here): there is no renderer; it keeps the
// properties set on it, and playing or stopping draws nothing.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<string, Vector2> _vectors2 = new Dictionary<string, Vector2>();

        public void SetVector2(string name, Vector2 value) => _vectors2[name] = value;
        public Vector2 GetVector2(string name) => _vectors2.TryGetValue(name, out Vector2 v) ? v : default;

        public void Reinit()
        {
        }

        public void Play()
        {
        }

        public void Stop()
        {
        }
    }
}
