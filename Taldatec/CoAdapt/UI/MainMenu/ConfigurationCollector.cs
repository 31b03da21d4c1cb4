#region

using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.Simulator;
using Taldatec.CoAdapt.StoryMode;
using Taldatec.CoAdapt.Workshop;
using UnityEngine;

#endregion

namespace Taldatec.CoAdapt.UI.MainMenu
{
    /// <summary>
    /// class that collects the choices made in the main menu's panels
    /// and hands them on to the scene that LoadingScreen loads
    /// a new main menu brings a new collector: the one of the last game is dropped
    /// </summary>
    public class ConfigurationCollector : MonoBehaviour
    {
        public enum GameMode
        {
            None,
            Editor,
            Sandbox,
            StoryMode,
            Workshop
        }

        public enum MapSource
        {
            None,
            Prepared,
            Save,
            Host,
            User
        }

        public static ConfigurationCollector Instance { get; private set; }

        /// <summary>
        /// LoadingScreen reads mode and map source when LoadGame starts, so they must be set before
        /// that
        /// </summary>
        public GameMode ActiveGameMode { get; set; }
        public MapSource ActiveMapSource { get; set; }
        public string ActiveMapSourcePath { get; set; }
        public MapInitializer.AreaCords ActiveAreaCords { get; set; }
        public ScenarioDataHolder ActiveScenario { get; set; }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                // the older instance is destroyed, not this one, so the newest menu's choices are
                // the ones kept
                Destroy(Instance.gameObject);
            }

            Instance = this;
            // kept across the scene load so the game scene can read the choices
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// the editor plays no scenario
        /// </summary>
        public void InitializeEditorMode()
        {
            FindObjectOfType<StoryModeController>().RemoveScenario();
        }

        /// <summary>
        /// the chosen scenario starts when the loaded map has initialized
        /// </summary>
        public void InitializeStoryMode()
        {
            FindObjectOfType<StoryModeController>().SetScenario(ActiveScenario);
        }

        public void SetSandboxMode()
        {
            // same as the editor: no scenario
            FindObjectOfType<StoryModeController>().RemoveScenario();
        }

        /// <summary>
        /// the workshop's scenario starts when the host's map has initialized; the host then hears that this player is ready
        /// </summary>
        public void InitializeWorkshopMode()
        {
            InitializeStoryMode();
            // needs an AreaInitializer and a Client in the loaded scene; the scenario is set
            // first, and the loading-finished request goes when initialization ends
            FindObjectOfType<AreaInitializer>().OnInitializationFinished += FindObjectOfType<Client>().SendLoadingFinishedRequest;
        }

        /// <summary>
        /// every game: the workshop's screens are kept in a workshop (the host's panel where the lobby is hosted), else hidden
        /// </summary>
        public void SetWorkshopUI()
        {
            FindObjectOfType<WorkshopUI>().Init(ActiveGameMode == GameMode.Workshop);
            FindObjectOfType<HostControlPanel>().Init(ActiveGameMode == GameMode.Workshop);
        }
    }
}
