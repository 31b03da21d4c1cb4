using System.Collections.Generic;
using System.Reflection;
using Taldatec.CoAdapt;
using Taldatec.CoAdapt.Audio;
using Taldatec.CoAdapt.Downloader;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.Settings;
using Taldatec.CoAdapt.UI;
using Taldatec.CoAdapt.UI.MainMenu;
using Taldatec.CoAdapt.Utilities;
using Taldatec.CoAdapt.Workshop;
using Taldatec.Localization_v2;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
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
            new GameObject("GameSettingsManager", typeof(GameSettingsManager), typeof(SettingsManager));
            new GameObject("MainMenuInitializer", typeof(MainMenuInitializer));
            new GameObject("MapInitializer", typeof(MapInitializer));
            new GameObject("ConfigurationCollector", typeof(ConfigurationCollector));
            var sceneLoader = new GameObject("SceneLoader", typeof(SceneLoader), typeof(Host), typeof(Client));
            SetGameField(sceneLoader.GetComponent<Host>(), "_addressLookupHost", Services.Get("workshopAddressLookup"));
            new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModuleWithFocusGO));
            BuildAudioManager();
            // The place search and the map tiles of the area's choice (and of the editor's preview).
            foreach (string service in new[] { "search", "tiles" })
            {
                typeof(OpenStreetMapDataDownloader).GetField($"_{service}Url", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Services.Get(service));
            }
            BuildMainMenuScreen(sceneLoader.GetComponent<Client>(), sceneLoader.GetComponent<Host>());
        }

        /// <summary>
        /// The sound manager with its players, kept from the first scene on (a later copy destroys itself), and the music,
        /// which the first one plays on: a new visit of the menu starts no second music.
        /// </summary>
        private static void BuildAudioManager()
        {
            if (AudioManager.Instance == null)
            {
                var music = new GameObject("MusicPlayer").AddComponent<MusicPlayer>();
                SetGameField(music, "_tracks", new List<AudioClip> { new AudioClip { name = "Theme", length = 180f } });
            }
            var audio = new GameObject("AudioManager").AddComponent<AudioManager>();
            Transform players = new GameObject("Players").transform;
            players.SetParent(audio.transform);
            players.gameObject.SetActive(false);
            SetGameField(audio, "_audioPlayerPrefab", new GameObject("AudioPlayer", typeof(AudioSource)) { transform = { parent = players } });
            SetGameField(audio, "_musicPlayerPrefab", new GameObject("MusicPlayer", typeof(AudioSource)) { transform = { parent = players } });
            SetGameField(audio, "_audioMixer", new AudioMixer { name = "Mixer" });
        }
    }
}
