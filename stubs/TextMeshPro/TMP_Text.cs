// Stand-in for TMPro.TMP_Text (TextMesh Pro is not available here): the text of a UI label and the box it takes,
// measured with a fixed advance per character (there is no font renderer).
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private const float CHARACTER_ADVANCE = 0.5f;
        private const float LINE_HEIGHT = 1.2f;

        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected Vector4 m_margin;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public Vector4 margin
        {
            get => m_margin;
            set => m_margin = value;
        }

        public Bounds textBounds
        {
            get
            {
                string[] lines = m_text.Split('\n');
                int longest = lines.Max(l => l.Length);
                var size = new Vector2(longest * CHARACTER_ADVANCE * m_fontSize, m_text.Length == 0 ? 0f : lines.Length * LINE_HEIGHT * m_fontSize);
                return new Bounds(Vector3.zero, new Vector3(size.x, size.y, 0f));
            }
        }
    }
}
