// Stand-in for UnityEngine.VFX.VisualEffect (Unity is not available here): there is no renderer; setting its
// properties, playing or stopping draws nothing.
namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        public void SetVector2(string name, Vector2 value)
        {
        }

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
