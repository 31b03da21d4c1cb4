// Stand-in for UnityEngine.UISystemProfilerApi (Unity is not available here): there is no profiler, so a marker is dropped.
namespace UnityEngine
{
    public static class UISystemProfilerApi
    {
        public static void AddMarker(string name, Object obj)
        {
        }
    }
}
