// Stand-in for UnityEngine.RenderTexture and Graphics.Blit (Unity is not available here): there is no renderer,
// so a render texture only keeps its size and a blit draws nothing.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }

        public void Release()
        {
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }
}
