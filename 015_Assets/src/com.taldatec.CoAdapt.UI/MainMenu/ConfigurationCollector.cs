#region

using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.StoryMode;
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
            Workshop,
            Story = StoryMode
        }

        public enum MapSource
        {
            None,
            Prepared,
            Save,
            Host,
            Random,
            User = Random
        }

        public static ConfigurationCollector Instance { get; private set; }

        public GameMode ActiveGameMode { get; set; }
        public MapSource ActiveMapSource { get; set; }
        public string ActiveMapSourcePath { get; set; }
        public MapInitializer.AreaCords ActiveAreaCords { get; set; }
        public ScenarioDataHolder ActiveScenario { get; set; }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(Instance.gameObject);
            }

            Instance = this;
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
            FindObjectOfType<StoryModeController>().RemoveScenario();
        }

        public void InitializeWorkshopMode()
        {
        }

        public void SetWorkshopUI()
        {
        }
    }
}
