// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic (Unity is not available here): a UI element with a colour on a
// RectTransform and the material it would be drawn with; nothing is drawn.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The material the element would be drawn with: the default UI material.</summary>
        public virtual Material materialForRendering => new Material(Shader.Find("UI/Default"));
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
