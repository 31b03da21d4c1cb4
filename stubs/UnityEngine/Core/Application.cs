// Stand-in for UnityEngine.Application (Unity is not available here). The company and product names come from the
// project's settings: the Launcher registers them. persistentDataPath is the folder named by the environment variable
// COADAPT_PERSISTENT_DATA_PATH, else the user's Unity data folder; dataPath is the game's Assets folder (the folder
// holding Assets/ and config/).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public const string PERSISTENT_DATA_PATH_VARIABLE = "COADAPT_PERSISTENT_DATA_PATH";

        public static string companyName { get; private set; } = "";
        public static string productName { get; private set; } = "";

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(PERSISTENT_DATA_PATH_VARIABLE);
                if (string.IsNullOrEmpty(path))
                {
                    string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    path = Path.Combine(home, ".config", "unity3d", companyName, productName);
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath => Path.Combine(GameRoot, "Assets");

        /// <summary>The folder holding the game's Assets/ and config/ folders.</summary>
        public static string GameRoot
        {
            get
            {
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    if (Directory.Exists(Path.Combine(dir.FullName, "Assets")) && Directory.Exists(Path.Combine(dir.FullName, "config")))
                    {
                        return dir.FullName;
                    }
                }
                return Directory.GetCurrentDirectory();
            }
        }

        /// <summary>The project's company and product names, as its settings give them.</summary>
        public static void RegisterProduct(string company, string product)
        {
            companyName = company;
            productName = product;
        }

        public static void Quit() => Engine.QuitRequested = true;

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }
}
