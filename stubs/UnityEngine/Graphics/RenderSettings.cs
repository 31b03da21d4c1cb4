// Stand-in for UnityEngine.RenderSettings (Unity is not available here): there is no renderer; it keeps the values set.
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Texture customReflectionTexture { get; set; }
    }
}
