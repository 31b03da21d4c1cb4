/*
 * In Awake, caches the Button that RequireComponent guarantees is on the same object, and exposes
 * it through RowButton.
 */
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
	[RequireComponent(typeof(Button))]
	public class TableRow : MonoBehaviour
	{
		[SerializeField] private TranslationTextElementScript _mapNameText;
		[SerializeField] private TextMeshProUGUI _saveDateText;
		
		private Button _button;

		public Button RowButton => _button;

		private void Awake()
		{
			_button = GetComponent<Button>();
		}
		
		public void Setup()
		{
			
		}
	}
}
