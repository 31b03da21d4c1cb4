// Stand-in for UnityEngine.Light (Unity is not available here): there is no renderer; it keeps its intensity.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }
}
