// Stand-in for UnityEngine.UI.ScrollRect (Unity is not available here): dragging or scrolling moves its content.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Moves the content's anchored position directly by each drag delta and by each scroll delta
    /// times the sensitivity, with no inertia, elasticity, clamping or scrollbars, unlike Unity's
    /// ScrollRect.
    /// </summary>
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private float m_ScrollSensitivity = 1f;

        public float scrollSensitivity
        {
            get => m_ScrollSensitivity;
            set => m_ScrollSensitivity = value;
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            Move(eventData.delta);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }

        public virtual void OnScroll(PointerEventData data)
        {
            Move(new Vector2(-data.scrollDelta.x, data.scrollDelta.y) * m_ScrollSensitivity);
        }

        private void Move(Vector2 delta)
        {
            if (m_Content != null)
            {
                m_Content.anchoredPosition += delta;
            }
        }
    }
}
