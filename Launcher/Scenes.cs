using Taldatec.CoAdapt.UI;
using Taldatec.CoAdapt.UI.MainMenu;
using Taldatec.CoAdapt.Workshop;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CoAdapt.Launcher
{
    /// <summary>
    /// The game's scenes, by the names the code loads. Unity builds them from scene files made in its editor;
    /// here each is built in code from the game's own classes, with references set as the scene sets them.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            SceneManager.RegisterScene("MainMenu", BuildMainMenu);
        }

        private static void BuildMainMenu()
        {
            new GameObject("MainMenuInitializer", typeof(MainMenuInitializer));
            new GameObject("SceneLoader", typeof(SceneLoader), typeof(Host));
        }
    }
}
