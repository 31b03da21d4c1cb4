/*
 * A save-list button whose Setup only sets the label; callers attach click handling through the
 * public MainButton.
 */
using Taldatec.CoAdapt.Workshop;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    public class SaveButton : MonoBehaviour
    {
        public Button MainButton;
        [SerializeField] private TextMeshProUGUI _nameText;
        [SerializeField] private Image _icon;

        public void Setup(string name)
        {
            _nameText.text = name;
        }
    }
}
