/*
 * Label showing a map dimension between two pins, placed halfway between them along its axis.
 */
using TMPro;
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
	public class MapDimensionValue : MonoBehaviour
	{
		public enum ValueType { Horizontal, Vertical }

		[SerializeField] private RectTransform _pin1, _pin2;
		[SerializeField] private TextMeshProUGUI _text;
		[SerializeField] private ValueType _type;

		private RectTransform _rt;

		private void Start()
		{
			_rt = (RectTransform)transform;
		}

		public void SetLengthAndPosition(float length)
		{
            // The length is multiplied by 1000 and shown with one decimal and a metre suffix;
            // 0.2534 becomes "253.4 m".
            _text.text = string.Format("{0:F1} m", length * 1000.0f);
            // Horizontal labels take the x midpoint at pin1's y; vertical labels take the y
            // midpoint at pin1's x.
            if (_type == ValueType.Horizontal)
				_rt.anchoredPosition = new Vector2((_pin1.anchoredPosition.x + _pin2.anchoredPosition.x) / 2.0f, _pin1.anchoredPosition.y);
			else
				_rt.anchoredPosition = new Vector2(_pin1.anchoredPosition.x, (_pin1.anchoredPosition.y + _pin2.anchoredPosition.y) / 2.0f);
		}
	}
}
