/*
 * A single log popup that slides down from one slot above its target while fading in, and fades
 * out without blocking input when removed. Its intended position is kept separately from its
 * animated position, so the next slot below can be computed mid-animation.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
	public class LogPopup : MonoBehaviour
	{
		private const float SPACING = 10;
		private const float TWEEN_DURATION = .5f;
		
		public Button CloseButton;

		public float DeathTimestamp => _deathTimestamp;
		private float _deathTimestamp;

		[SerializeField] private TextMeshProUGUI _descriptionText;
		[SerializeField] private RectTransform _rectTransform;
		[SerializeField] private CanvasGroup _canvasGroup;
		
		private Vector2 destinationPosition;

		public void Setup(string description, float lifetime, Vector2 position)
		{
			_descriptionText.text = description;
			_deathTimestamp = Time.time + lifetime;
			// Starts one popup height plus SPACING above the target, so the tween slides it down
			// into place.
			_rectTransform.anchoredPosition = position + new Vector2(0, _rectTransform.rect.height + SPACING);
			FadeIn();
			
			GoToRelativePosition(position);
		}

		/// <summary>
		/// Uses the destination rather than the current animated position, so stacking stays right
		/// while popups are still moving. For a height of 80 at (0,-20) the next slot is (0,-110).
		/// </summary>
		public Vector2 GetNextPopupPosition()
		{
			return destinationPosition - new Vector2(0, _rectTransform.rect.height + SPACING);
		}
		
		public void GoToRelativePosition(Vector2 position)
		{
			destinationPosition = position;
			_rectTransform.DOAnchorPos(position, TWEEN_DURATION);
		}

		public Vector2 GetAnchorPos()
		{
			return _rectTransform.anchoredPosition;
		}

		public void FadeOut()
		{
			_canvasGroup.alpha = 1f;
			// Stops raycasts at once so the close button cannot be clicked again during the fade.
			_canvasGroup.blocksRaycasts = false;
			_canvasGroup.DOFade(0, TWEEN_DURATION);
		}

		private void FadeIn()
		{
			_canvasGroup.alpha = 0f;
			_canvasGroup.blocksRaycasts = true;
			_canvasGroup.DOFade(1, TWEEN_DURATION);
		}
	}
}
