using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.Settings;
using Taldatec.CoAdapt.UI;
using Taldatec.CoAdapt.UI.MainMenu;
using Taldatec.CoAdapt.Workshop;
using Taldatec.Localization_v2;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CoAdapt.Launcher
{
    /// <summary>
    /// The game's scenes, by the names the code loads. Unity builds them from scene files made in its editor;
    /// here each is built in code from the game's own classes, with references set as the scene sets them.
    /// </summary>
    public static partial class Scenes
    {
        public static void Register()
        {
            SceneManager.RegisterScene("MainMenu", BuildMainMenu);
            RegisterGameScenes();
        }

        private static void BuildMainMenu()
        {
            new GameObject("LocalizationManager", typeof(LocalizationManagerScript));
            new GameObject("GameSettingsManager", typeof(GameSettingsManager));
            new GameObject("MainMenuInitializer", typeof(MainMenuInitializer));
            new GameObject("MapInitializer", typeof(MapInitializer));
            var sceneLoader = new GameObject("SceneLoader", typeof(SceneLoader), typeof(Host), typeof(Client));
            SetGameField(sceneLoader.GetComponent<Host>(), "_addressLookupHost", Services.Get("workshopAddressLookup"));
        }
    }
}
