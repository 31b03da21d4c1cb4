/*
 * Fills one scenario row with its localized name and length text, and hooks the supplied action to
 * the row's button.
 */
using Taldatec.CoAdapt.StoryMode;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    public class ScenarioRow : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private Button _rowButton;

        [SerializeField]
        private TranslationTextElementScript _nameText;

        [SerializeField]
        private TextMeshProUGUI _lengthValue;

        #endregion

        public void Setup(Scenario.ID id, string length, UnityAction chooseAction)
        {
            // The key uses the ID plus one, so ID 0 maps to game.scenarios[1].Name, the same key
            // form the saved-map list uses.
            _nameText.ConfigElementKey = "game.scenarios[" + ((int)id + 1) + "].Name";
            _lengthValue.text = length;
            _rowButton.onClick.AddListener(chooseAction);
        }
    }
}
