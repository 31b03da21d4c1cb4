/*
 * Loads the gameplay, editor or tutorial scene asynchronously while filling a loading bar image,
 * and queues work to run once loading finishes. LoadGame first calls SetOnGameInitialize, which
 * reads the active game mode and map source from ConfigurationCollector, picks the scene name and
 * adds handlers to a multicast delegate. In Workshop mode it then waits for the client to report
 * the host map as loaded. Both load coroutines subscribe the caller's callback and then that
 * delegate to the load operation's completed event, so the two run in that order after the scene
 * loads. LoadTutorial skips the configuration step and loads the tutorial scene directly.
 */
#region

using System;
using System.Collections;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.StoryMode;
using Taldatec.CoAdapt.Workshop;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#endregion

namespace Taldatec.CoAdapt.UI.MainMenu
{
    /// <summary>
    /// class that loads scene with loading bar
    /// </summary>
    public class LoadingScreen : MonoBehaviour
    {
        public delegate void GameInitializeEvent();

        public delegate void SceneLoadedCallback();

        /// <summary>
        /// Scene names passed to SceneManager.LoadSceneAsync must match scenes included in the
        /// build, or the load fails.
        /// </summary>
        private const string GAME_SCENE_NAME = "SampleScene 1";
        private const string EDITOR_SCENE_NAME = "Editor";
        private const string TUTORIAL_SCENE_NAME = "Tutorial";

        [SerializeField] private Image _loadingBarFill;
        [SerializeField] private Client _client;
        [SerializeField] private ScenarioDataHolder _workshopScenario;
        
        /// <summary>
        /// Multicast delegate whose handlers run in the order they were added, so the order of the
        /// += lines in SetOnGameInitialize is the order of initialization after the scene loads.
        /// </summary>
        private GameInitializeEvent _onGameInitialize;
        /// <summary>
        /// Filled in by SetOnGameInitialize, so it must run before LoadSceneAsync reads this value.
        /// </summary>
        private string _sceneToLoad;

        public void LoadGame(SceneLoadedCallback callback = null)
        {
            // StartCoroutine runs the load on this component, so the component's GameObject must
            // be active when this is called.
            StartCoroutine(LoadGameAsync(callback));
        }

        private IEnumerator LoadGameAsync(SceneLoadedCallback callback)
        {
            SetOnGameInitialize();

            if (ConfigurationCollector.Instance.ActiveGameMode == ConfigurationCollector.GameMode.Workshop)
            {
                // Workshop mode holds the scene load until the client has the host's map, whatever
                // the map source. The later Host branch handler reads _client.MapFromHost, so that
                // data is ready by then.
                yield return new WaitUntil(() => _client.MapFromHostLoaded);
            }

            var operation = SceneManager.LoadSceneAsync(_sceneToLoad);
            // Subscribed before the initialize handlers, so the caller's callback runs first when
            // the operation completes.
            operation.completed += (obj) => callback?.Invoke();
            operation.completed += (asyncOperation) => _onGameInitialize?.Invoke();

            while (!operation.isDone)
            {
                // Unity reports load progress up to 0.9 before scene activation, so dividing by
                // 0.9 maps that range onto a full bar: progress 0.45 gives a fill of 0.5, and 0.9
                // gives 1.
                var progress = Mathf.Clamp01(operation.progress / .9f);
                _loadingBarFill.fillAmount = progress;
                yield return null;
            }
        }
        
        public void LoadTutorial(SceneLoadedCallback callback = null)
        {
            StartCoroutine(LoadTutorialAsync(callback));
        }

        private IEnumerator LoadTutorialAsync(SceneLoadedCallback callback)
        {
            // Loads the tutorial scene without calling SetOnGameInitialize, so _sceneToLoad is
            // ignored and only handlers already in _onGameInitialize run on completion.
            var operation = SceneManager.LoadSceneAsync(TUTORIAL_SCENE_NAME);
            operation.completed += (obj) => callback?.Invoke();
            operation.completed += (asyncOperation) => _onGameInitialize?.Invoke();

            while (!operation.isDone)
            {
                var progress = Mathf.Clamp01(operation.progress / .9f);
                _loadingBarFill.fillAmount = progress;
                yield return null;
            }
        }

        /// <summary>
        /// Chooses the scene and initialization steps from the current game mode and map source.
        /// Editor mode loads the editor scene, generates the map for the active area coordinates
        /// and then initializes editor mode. Every other mode loads the gameplay scene and adds
        /// SetWorkshopUI before any branch-specific handler.
        /// </summary>
        private void SetOnGameInitialize()
        {
            if (ConfigurationCollector.Instance.ActiveGameMode == ConfigurationCollector.GameMode.Editor)
            {
                _onGameInitialize += () => MapInitializer.Instance.FindGeneratorAndGenerate(
                    ConfigurationCollector.Instance.ActiveAreaCords);
                _onGameInitialize += () => ConfigurationCollector.Instance.InitializeEditorMode();
                _sceneToLoad = EDITOR_SCENE_NAME;
            }
            else
            {
                // Recorded on the persistent MainMenuInitializer so that MainOptions, on a later
                // return to the menu, opens no panel by itself.
                MainMenuInitializer.Instance.InitConfiguration = MainMenuInitializer.InitConfig.Normal;

                _onGameInitialize += ConfigurationCollector.Instance.SetWorkshopUI;
                _sceneToLoad = GAME_SCENE_NAME;

                // Story mode handlers initialize story mode before loading the map, while sandbox
                // handlers load the map first and then switch to sandbox mode.
                if (ConfigurationCollector.Instance.ActiveMapSource == ConfigurationCollector.MapSource.User &&
                    ConfigurationCollector.Instance.ActiveGameMode == ConfigurationCollector.GameMode.StoryMode)
                {
                    _onGameInitialize += () => ConfigurationCollector.Instance.InitializeStoryMode();
                    _onGameInitialize += () => MapInitializer.Instance.FindLoaderAndLoadOverrideScenario(
                        ConfigurationCollector
                            .Instance.ActiveMapSourcePath);
                }
                else if (ConfigurationCollector.Instance.ActiveMapSource == ConfigurationCollector.MapSource.User &&
                         ConfigurationCollector.Instance.ActiveGameMode == ConfigurationCollector.GameMode.Sandbox)
                {
                    _onGameInitialize += () => MapInitializer.Instance.FindLoaderAndLoadOverrideScenario(
                        ConfigurationCollector
                            .Instance.ActiveMapSourcePath);
                    _onGameInitialize += () => ConfigurationCollector.Instance.SetSandboxMode();
                }
                else if (ConfigurationCollector.Instance.ActiveMapSource == ConfigurationCollector.MapSource.Prepared &&
                         ConfigurationCollector.Instance.ActiveGameMode == ConfigurationCollector.GameMode.StoryMode)
                {
                    _onGameInitialize += () => ConfigurationCollector.Instance.InitializeStoryMode();
                    _onGameInitialize += () => MapInitializer.Instance.FindLoaderAndLoadOverrideScenario(
                        ConfigurationCollector
                            .Instance.ActiveMapSourcePath);
                }
                else if (ConfigurationCollector.Instance.ActiveMapSource == ConfigurationCollector.MapSource.Prepared &&
                         ConfigurationCollector.Instance.ActiveGameMode == ConfigurationCollector.GameMode.Sandbox)
                {
                    _onGameInitialize += () => MapInitializer.Instance.FindLoaderAndLoadOverrideScenario(
                        ConfigurationCollector
                            .Instance.ActiveMapSourcePath);
                    _onGameInitialize += () => ConfigurationCollector.Instance.SetSandboxMode();
                }
                else if (ConfigurationCollector.Instance.ActiveMapSource == ConfigurationCollector.MapSource.Save &&
                         ConfigurationCollector.Instance.ActiveGameMode != ConfigurationCollector.GameMode.Workshop)
                {
                    // A save in any mode except Workshop goes through FindLoaderAndLoad instead of
                    // the override loader. A save in Workshop mode skips this branch and reaches
                    // the Workshop branch below.
                    _onGameInitialize += () => ConfigurationCollector.Instance.InitializeStoryMode();
                    _onGameInitialize += () => MapInitializer.Instance.FindLoaderAndLoad(ConfigurationCollector.Instance
                        .ActiveMapSourcePath);
                }
                else if (ConfigurationCollector.Instance.ActiveGameMode == ConfigurationCollector.GameMode.Workshop)
                {
                    // Assigned immediately, before the scene starts loading, unlike the other
                    // steps, which wait for the completed event.
                    ConfigurationCollector.Instance.ActiveScenario = _workshopScenario;
                    _onGameInitialize += () => ConfigurationCollector.Instance.InitializeWorkshopMode();

                    if (ConfigurationCollector.Instance.ActiveMapSource == ConfigurationCollector.MapSource.Host)
                    {
                        // The host's map data is passed with a fixed scenario name.
                        _onGameInitialize += () => MapInitializer.Instance.FindLoaderAndLoadOverrideScenario(_client.MapFromHost, "Warsztat");
                    }

                    if (ConfigurationCollector.Instance.ActiveMapSource == ConfigurationCollector.MapSource.Save)
                    {
                        _onGameInitialize += () => MapInitializer.Instance.FindLoaderAndLoadOverrideScenario(ConfigurationCollector
                            .Instance.ActiveMapSourcePath);   
                    }
                }
                else
                {
                    // Any mode and source pair not matched above adds no map loading step, and the
                    // gameplay scene still loads.
                    Debug.LogError(
                        $"Unhandled initialize parameters! {ConfigurationCollector.Instance.ActiveMapSource}, {ConfigurationCollector.Instance.ActiveGameMode}");
                }
            }
        }
    }
}
