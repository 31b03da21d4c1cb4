/*
 * Shows one saved game at a time for the row picked in the saves table, and loads or deletes it.
 * Loading points the collector at the save's path, choosing sandbox mode when the save has no
 * scenario and story mode otherwise, then opens the loading screen. Deleting removes the file and
 * the shown element, then refreshes the table.
 */
using System.IO;
using Taldatec.CoAdapt.StoryMode;
using UnityEngine;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    /// <summary>
    /// class that joins the table of saved games to the save it shows
    /// a selected row shows its save, load starts it with LoadingScreen
    /// delete removes its file and refreshes the table
    /// </summary>
    public class LoadGamePanel : MainMenuPanel
    {
        [Space(10)]
        [SerializeField] private LoadingScreen _loadingScreen;
        [SerializeField] private Table _table;
        [SerializeField] private TableContentSaves _tableContentSaves;
        [SerializeField] private SaveListElement _saveListElementPrefab;
        [SerializeField] private RectTransform _saveListElementContainer;

        /// <summary>
        /// The element for the selected row, null before the first selection.
        /// </summary>
        private SaveListElement _saveListElement;

        private void Start()
        {
            _table.OnRowSelected += ShowSave;
        }

        private void ShowSave(int i)
        {
            // Without this, each selection would stack another element in the container.
            RemoveShownSave();
            _saveListElement = Instantiate(_saveListElementPrefab, _saveListElementContainer);
            _saveListElement.Setup(_tableContentSaves.GetSavedMap(i));
            _saveListElement.OnLoadClicked += LoadSave;
            _saveListElement.OnDeleteClicked += DeleteSave;
        }

        private void LoadSave(TableContentSaves.SavedMap savedMap)
        {
            ConfigurationCollector.Instance.ActiveMapSource = ConfigurationCollector.MapSource.Save;
            ConfigurationCollector.Instance.ActiveMapSourcePath = savedMap.Path;
            ConfigurationCollector.Instance.ActiveGameMode = savedMap.ScenarioID == Scenario.ID.none
                ? ConfigurationCollector.GameMode.Sandbox
                : ConfigurationCollector.GameMode.StoryMode;
            // the save brings back its own scenario
            ConfigurationCollector.Instance.ActiveScenario = null;

            _loadingScreen.gameObject.SetActive(true);
            _loadingScreen.LoadGame();
        }

        private void DeleteSave(TableContentSaves.SavedMap savedMap)
        {
            // If the file is already gone, File.Delete does nothing.
            File.Delete(savedMap.Path);
            RemoveShownSave();
            _tableContentSaves.ForceReset();
        }

        private void RemoveShownSave()
        {
            // Destroy removes the object at the end of the frame; the field keeps its reference
            // until a new selection replaces it.
            if (_saveListElement != null)
            {
                Destroy(_saveListElement.gameObject);
            }
        }
    }
}
