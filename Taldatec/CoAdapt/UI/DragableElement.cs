/*
 * Lets a UI element be dragged with the pointer while keeping its anchored position inside fixed
 * bounds.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Taldatec.CoAdapt.UI
{
    public class DragableElement : MonoBehaviour, IPointerDownHandler, IDragHandler
    {
        private Vector2 _pressOffset;

        private RectTransform _rectTransform;

        private void Start()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        public void OnDrag(PointerEventData eventData)
        {
            _rectTransform.position = eventData.position-_pressOffset;
            // The clamp is applied in anchored space after moving, limiting x to -250..1850 and y
            // to 200..1040. Example: dragging to anchored (2000, 100) ends at (1850, 200).
            _rectTransform.anchoredPosition = new Vector2(
                Mathf.Clamp(_rectTransform.anchoredPosition.x, -250, 1850),
                Mathf.Clamp(_rectTransform.anchoredPosition.y, 200, 1040)
                );
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Stores where inside the element the press landed, so dragging keeps that grip point
            // instead of snapping the element to the pointer.
            _pressOffset = eventData.position - (Vector2)_rectTransform.position;
        }
    }
}
