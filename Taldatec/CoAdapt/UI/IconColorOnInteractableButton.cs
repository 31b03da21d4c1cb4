/*
 * Greys the icon each frame while the sibling Button is not interactable and restores its colour
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
    [RequireComponent(typeof(Button))]
    public class IconColorOnInteractableButton : MonoBehaviour
    {
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Color _notInteractableColor = Color.gray;
    
        private Button _button;
        private Color _normalColor;

        private void Awake()
        {
            _button = GetComponent<Button>();
            // The normal colour is captured once in Awake, so any later colour set elsewhere on
            // the icon is overwritten by Update.
            _normalColor = _icon.color;
        }

        private void Update()
        {
            _icon.color = _button.interactable ? _normalColor : _notInteractableColor;
        }
    }
}
