// Stand-in for UnityEngine.SceneManagement (Unity is not available here). Scenes are made in Unity's editor;
// here the Launcher registers each scene by name with code that builds it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal static readonly Scene DontDestroyOnLoadScene = new Scene("DontDestroyOnLoad", -1);

        public Scene(string name, int handle)
        {
            this.name = name;
            this.handle = handle;
        }

        public string name { get; }
        public int handle { get; }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly List<AsyncOperation> _pending = new List<AsyncOperation>();
        private static Scene _active;
        private static int _nextHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Stand-in only: the Launcher registers each scene the game loads, with the code that builds it.</summary>
        public static void RegisterScene(string sceneName, Action build)
        {
            _scenes[sceneName] = build;
        }

        public static Scene GetActiveScene() => _active;

        internal static void SetActive(string sceneName)
        {
            _active = new Scene(sceneName, ++_nextHandle);
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>As in Unity, the load takes effect at the start of the next frame.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            LoadSceneAsync(sceneName, mode).allowSceneActivation = true;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!_scenes.ContainsKey(sceneName))
            {
                // Here an unregistered scene throws. Unity logs this message as an error and
                // returns null instead.
                throw new ArgumentException($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
            }
            var operation = new AsyncOperation(sceneName, mode);
            _pending.Add(operation);
            return operation;
        }

        /// <summary>Loads a scene at once (the Launcher's start and the tests use it).</summary>
        public static void LoadSceneNow(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!_scenes.TryGetValue(sceneName, out Action build))
            {
                throw new ArgumentException($"Scene '{sceneName}' is not registered.");
            }
            Engine.LoadScene(sceneName, build, mode);
            sceneLoaded?.Invoke(_active, mode);
        }

        internal static void ApplyPendingLoads()
        {
            foreach (AsyncOperation operation in _pending.ToArray())
            {
                operation.progress = 0.9f;
                if (!operation.allowSceneActivation)
                {
                    continue;
                }
                _pending.Remove(operation);
                LoadSceneNow(operation.SceneName, operation.Mode);
                operation.Finish();
            }
        }

        internal static void Reset()
        {
            _pending.Clear();
            _active = default;
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal readonly string SceneName;
        internal readonly SceneManagement.LoadSceneMode Mode;

        internal AsyncOperation(string sceneName, SceneManagement.LoadSceneMode mode)
        {
            SceneName = sceneName;
            Mode = mode;
        }

        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// A handler added after Finish never runs here. Unity calls a handler added to an already
        /// completed operation at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Finish()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }
}
