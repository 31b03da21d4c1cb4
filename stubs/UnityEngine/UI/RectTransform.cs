// Stand-in for UnityEngine.RectTransform (Unity is not available here): a Transform that carries the size of a UI rectangle.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get; set; }
    }
}
