/*
 * Shows one saved map as a list entry: Setup copies the save's name, last-played month, preview
 * and scenario into the UI. It wires the load and delete buttons to raise OnLoadClicked or
 * OnDeleteClicked with that save, leaving the actual loading or deleting to whoever subscribes.
 */
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    public class SaveListElement : MonoBehaviour
    {
        #region Fields

        public delegate void SaveElementEvent(TableContentSaves.SavedMap savedMap);

        public SaveElementEvent OnDeleteClicked;

        public SaveElementEvent OnLoadClicked;

        [SerializeField]
        private TextMeshProUGUI _lastPlayedText;

        [SerializeField]
        private TextMeshProUGUI _mapNameText;

        [SerializeField]
        private TextMeshProUGUI _scenarioText;

        [SerializeField]
        private TranslationTextElementScript _scenarioValue;

        [SerializeField]
        private Button _loadButton;

        [SerializeField]
        private Button _deleteButton;

        [SerializeField]
        private RawImage _mapPreview;

        [Header("GameMode")]
        [SerializeField]
        private Image _gameModeIcon;

        [SerializeField]
        private Sprite _sandboxIcon;

        [SerializeField]
        private Sprite _storyIcon;

        private TableContentSaves.SavedMap _savedMap;

        #endregion

        public void Setup(TableContentSaves.SavedMap savedMap)
        {
            _savedMap                 = savedMap;
            _lastPlayedText.text      = savedMap.LastPlayed.ToString("y");
            _mapNameText.text         = savedMap.Name;
            _mapPreview.texture       = savedMap.PreviewTex;
            // Scenario IDs are offset by one in the localization key, so ID 0 reads
            // game.scenarios[1].Name. An ID of -1 marks a sandbox save, which hides the scenario
            // label and value and shows the sandbox icon instead.
            _scenarioValue.ConfigElementKey = "game.scenarios[" + ((int)savedMap.ScenarioID + 1) + "].Name";
            _scenarioValue.gameObject.SetActive((int)savedMap.ScenarioID != -1);
            _scenarioText.gameObject.SetActive((int)savedMap.ScenarioID != -1);
            _gameModeIcon.sprite      = (int)savedMap.ScenarioID == -1 ? _sandboxIcon : _storyIcon;

            // The callbacks read the field rather than the parameter, so they report whichever
            // save the latest Setup call stored.
            _loadButton.onClick.AddListener(() => { OnLoadClicked?.Invoke(_savedMap); });

            _deleteButton.onClick.AddListener(() => { OnDeleteClicked?.Invoke(_savedMap); });
        }
    }
}
