/*
 * Keeps a label's colour in step with its button, checked every frame: the colour read in Awake is
 * used while the button is interactable, and _notInteractableColor otherwise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
	[RequireComponent(typeof(Button))]
	public class TextColorOnInteractableButton : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _text;
		[SerializeField] private Color _notInteractableColor = Color.gray;

		private Button _button;
		private Color _normalColor;

		private void Awake()
		{
			_button = GetComponent<Button>();
			_normalColor = _text.color;
		}

		private void Update()
		{
			_text.color = _button.interactable ? _normalColor : _notInteractableColor;
		}
	}
}
