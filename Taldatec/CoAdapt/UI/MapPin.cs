/*
 * Draggable map corner pin kept inside a bounds rectangle. It moves two linked pins so one shares
 * its x and the other its y. It also converts its position to and from 0..1 coordinates over the
 * bounds.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Taldatec.CoAdapt.UI
{
	public class MapPin : MonoBehaviour, IDragHandler
	{
		[SerializeField] private RectTransform _sameX, _sameY;
		[SerializeField] private RectTransform _boundsRectTransform;

		private RectTransform _rectTransform;

		private void Start()
        {
            _rectTransform = (RectTransform)transform;
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Jumps to the pointer first, then clamps the anchored position to plus or minus half
            // the bounds width and height.
            transform.position = eventData.position;
            _rectTransform.anchoredPosition = new Vector2(
	            Mathf.Clamp(_rectTransform.anchoredPosition.x, -_boundsRectTransform.rect.width / 2, _boundsRectTransform.rect.width / 2),
	            Mathf.Clamp(_rectTransform.anchoredPosition.y, -_boundsRectTransform.rect.height / 2, _boundsRectTransform.rect.height / 2));
            // Moves the linked pins only after clamping, so they line up with the clamped position
            // rather than the raw pointer.
            _sameX.position = new Vector3(transform.position.x, _sameX.position.y);
            _sameY.position = new Vector3(_sameY.position.x, transform.position.y);
        }

        /// <summary>
        /// Maps -width/2..width/2 to 0..1; for a width of 400, x=100 gives 0.75.
        /// </summary>
        public Vector2 GetPositionNormalizedRelativeToMapCenter()
        {
            return new Vector2(_rectTransform.anchoredPosition.x / _boundsRectTransform.rect.width + .5f, _rectTransform.anchoredPosition.y / _boundsRectTransform.rect.height + .5f);
        }

		/// <summary>
		/// Inverse of the normalized getter: 0.75 at a width of 400 gives x=100. Unlike OnDrag, it
		/// does not move the linked pins.
		/// </summary>
		public void SetPositionFromNormalizedRelative(Vector2 relPos)
		{
			_rectTransform.anchoredPosition = new Vector2((relPos.x - .5f) * _boundsRectTransform.rect.width, (relPos.y - .5f) * _boundsRectTransform.rect.height);
		}
	}
}
