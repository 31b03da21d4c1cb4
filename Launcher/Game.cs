using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CoAdapt.Launcher
{
    /// <summary>What the Unity player does at start: registers the scenes and loads the first one.</summary>
    public static class Game
    {
        public const string FIRST_SCENE = "MainMenu";

        /// <summary>The game runs as on a Polish machine.</summary>
        public static readonly CultureInfo Culture = CultureInfo.GetCultureInfo("pl-PL");

        public static void Start()
        {
            CultureInfo.DefaultThreadCurrentCulture = Culture;
            CultureInfo.CurrentCulture = Culture;
            // As Unity's player, the game runs in the folder above its data (config/PreparedMaps/ is read from there).
            Directory.SetCurrentDirectory(Application.GameRoot);
            Engine.Reset();
            // The project's settings: its names and the layers the game's objects are put on.
            Application.RegisterProduct("Taldatec", "CoAdapt");
            LayerMask.RegisterLayer(6, "Building");
            LayerMask.RegisterLayer(8, "Ground");
            LayerMask.RegisterLayer(10, "WaterArea");
            LayerMask.RegisterLayer(31, "Simulator");
            Scenes.Register();
            SceneManager.LoadSceneNow(FIRST_SCENE);
            Engine.Step();
        }
    }
}
