/*
 * Fills one summary row with the localized parameter name, previous and new values with their
 * unit, and the percent change, coloured by whether it moved the desired way.
 */
using System.Globalization;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
	public class SummaryRow : MonoBehaviour
	{
		[Header("Dependencies")]
		[SerializeField] private TranslationTextElementScript _parameterName;
		[SerializeField] private TextMeshProUGUI _previousValue;
		[SerializeField] private TextMeshProUGUI _newValue;
		[SerializeField] private TextMeshProUGUI _difference;
		[SerializeField] private Image _backgroundImage;

		[Header("Colors")]
		[SerializeField] private Color _oddBackground;
		[SerializeField] private Color _evenBackground;
		[SerializeField] private Color _improvedColor;
		[SerializeField] private Color _notImprovedColor;

		/// <summary>
		/// Parsing uses "." as the decimal separator and no grouping, whatever the device culture;
		/// a string in any other form makes float.Parse throw FormatException.
		/// </summary>
		private NumberFormatInfo _nfi = new NumberFormatInfo {NumberDecimalSeparator = ".", NumberGroupSeparator = ""};

		public void SetUp(string configKey, string previousValue, string newValue, bool isToMinimize, int index)
		{
			// The unit is read from a key such as game.parameters.oxygen.Unit.<current
			// localization> and written into the value texts as plain text.
			string unit = LocalizationManagerScript.GetFieldValue("game.parameters." + configKey
			                                                              + ".Unit."
			                                                              + LocalizationManagerScript.Instance.CurrentLocalization);
			_parameterName.ConfigElementKey = "game.parameters."+configKey+".Name";
			_previousValue.text = previousValue + " " + unit;
			_newValue.text = newValue + " " + unit;

			float newFloat = float.Parse(newValue, _nfi);
			float previousFloat = float.Parse(previousValue, _nfi);
			float differenceInPercent = 0;

			// The zero cases avoid dividing by zero: both zero gives 0, a drop to zero gives -100,
			// and a rise from zero gives +100; otherwise 20 → 25 gives (1.25 − 1) × 100 = 25.
			if (newFloat == 0 && previousFloat == 0)
				differenceInPercent = 0;
			else if (newFloat == 0)
				differenceInPercent = -100;
			else if (previousFloat == 0)
				differenceInPercent = 100;
			else
				differenceInPercent = (newFloat / previousFloat - 1) * 100;

			// N2 formats the value with two decimals in the current culture; an exact zero shows
			// as "-".
			_difference.text = differenceInPercent == 0 ? "-" : differenceInPercent.ToString("N2") + "%";

			// A change of exactly zero gets the not-improved colour in both branches.
			if (isToMinimize)
				_difference.color = differenceInPercent < 0 ? _improvedColor : _notImprovedColor;
			else
				_difference.color = differenceInPercent > 0 ? _improvedColor : _notImprovedColor;

			// Even indexes use _evenBackground and odd indexes use _oddBackground.
			_backgroundImage.color = index % 2 == 0 ? _evenBackground : _oddBackground;
		}
	}
}
