/*
 * Fills one saved-map row with the map's name, last-played time and preview, and hooks the
 * caller's select and delete actions to the row's two buttons.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    public class UserMapRow : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private Button _rowButton;

        [SerializeField]
        private Button _deleteButton;

        [SerializeField]
        private TextMeshProUGUI _nameText;

        [SerializeField]
        private TextMeshProUGUI _saveDateText;

        [SerializeField]
        private RawImage _previewImage;

        #endregion

        public void Setup(UserMapChoice.SavedMap savedMap, UnityAction chooseAction, UnityAction deleteAction)
        {
            _nameText.text     = savedMap.Name;
            // The "g" pattern is the current culture's general short date and time, so this row
            // shows the time of day as well as the date.
            _saveDateText.text = savedMap.LastPlayed.ToString("g");
            
            _previewImage.texture = savedMap.PreviewTex;
            
            _rowButton.onClick.AddListener(chooseAction);
            _deleteButton.onClick.AddListener(deleteAction);
        }
    }
}
