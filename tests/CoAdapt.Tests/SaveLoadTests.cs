using System;
using System.IO;
using CoAdapt.Launcher;
using Taldatec.CoAdapt.Saver;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace CoAdapt.Tests
{
    /// <summary>
    /// Saving and loading as the scenes join them: the GameLoader lists and reads back the saved files.
    /// Each test keeps its files in a folder of its own.
    /// </summary>
    public class SaveLoadTests : IDisposable
    {
        private readonly string _previousDataPath = Environment.GetEnvironmentVariable(Application.PERSISTENT_DATA_PATH_VARIABLE);

        public SaveLoadTests()
        {
            Environment.SetEnvironmentVariable(Application.PERSISTENT_DATA_PATH_VARIABLE, Path.Combine(TestSetup.DataPath, "saves-" + Guid.NewGuid().ToString("N")));
        }

        public void Dispose() => Environment.SetEnvironmentVariable(Application.PERSISTENT_DATA_PATH_VARIABLE, _previousDataPath);

        [Fact]
        public void AFolderWithNoSavesGivesAnEmptyList()
        {
            Game.Start();
            SceneManager.LoadSceneNow(Scenes.GAME_SCENE);
            GameLoader loader = Object.FindObjectOfType<GameLoader>();

            Assert.Empty(loader.GetGameSaveFiles());
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "SaveMaps"));
            Assert.Empty(loader.GetMapSaveFiles());
        }
    }
}
