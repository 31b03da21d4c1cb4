using UnityEngine;
using UnityEngine.SceneManagement;

namespace CoAdapt.Launcher
{
    /// <summary>What the Unity player does at start: registers the scenes and loads the first one.</summary>
    public static class Game
    {
        public const string FIRST_SCENE = "MainMenu";

        public static void Start()
        {
            Engine.Reset();
            Scenes.Register();
            SceneManager.LoadSceneNow(FIRST_SCENE);
            Engine.Step();
        }
    }
}
