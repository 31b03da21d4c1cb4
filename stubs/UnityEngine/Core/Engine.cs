// Stand-in for the Unity engine's player loop (Unity is not available here): it keeps the live objects,
// calls the lifecycle messages, runs coroutines and Invoke timers, destroys objects at the end of a frame
// and applies scene loads. The Launcher (or a test) drives it with Step().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        private const BindingFlags MESSAGE_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Behaviour> _behaviours = new List<Behaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        private static readonly List<(Object target, float time)> _pendingDestroy = new List<(Object, float)>();
        private static readonly List<Behaviour> _awakeQueue = new List<Behaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly MainThreadContext _context = new MainThreadContext();
        private static int _loadingDepth;

        /// <summary>Game time that one frame advances, in seconds.</summary>
        public static float FrameTime { get; set; } = 1f / 30f;

        /// <summary>Set by Application.Quit; the Launcher stops its loop.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Raised once a frame after LateUpdate; outside libraries (tweens) advance on it.</summary>
        public static event Action FrameUpdate;

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
            public float Repeat;
        }

        /// <summary>Runs the queued continuations of async code on the frame loop, as Unity's main thread does.</summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback, object)> _queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (_queue)
                {
                    _queue.Enqueue((d, state));
                }
            }

            public void Run()
            {
                while (true)
                {
                    (SendOrPostCallback callback, object state) item;
                    lock (_queue)
                    {
                        if (_queue.Count == 0)
                        {
                            return;
                        }
                        item = _queue.Dequeue();
                    }
                    Guard(() => item.callback(item.state));
                }
            }
        }

        public static IEnumerable<GameObject> AllObjects() => _objects.Where(o => !o._destroyed).ToArray();

        /// <summary>The objects as they are kept (destroyed ones too), for queries that make and destroy none while they read.</summary>
        internal static List<GameObject> ObjectList => _objects;

        public static IEnumerable<GameObject> RootObjects() => AllObjects().Where(o => o.transform.parent == null);

        internal static void Register(GameObject go)
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            _objects.Add(go);
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in AllObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go._components)
                {
                    if (!c._destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
            }
        }

        #region Lifecycle

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (_messages.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(MESSAGE_FLAGS).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0);
                if (found != null)
                {
                    break;
                }
            }
            _messages[(type, name)] = found;
            return found;
        }

        private static void Send(Behaviour behaviour, string message)
        {
            MethodInfo method = FindMessage(behaviour.GetType(), message);
            if (method == null)
            {
                return;
            }
            Guard(() =>
            {
                object result = method.Invoke(behaviour, null);
                if (result is IEnumerator routine && behaviour is MonoBehaviour mono)
                {
                    StartCoroutine(mono, routine);
                }
            });
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void BeginLoading() => _loadingDepth++;

        internal static void EndLoading()
        {
            if (--_loadingDepth > 0)
            {
                return;
            }
            Behaviour[] queued = _awakeQueue.ToArray();
            _awakeQueue.Clear();
            foreach (Behaviour b in queued)
            {
                Wake(b);
            }
        }

        internal static void OnComponentAdded(Component component)
        {
            if (!(component is Behaviour behaviour))
            {
                return;
            }
            _behaviours.Add(behaviour);
            if (_loadingDepth > 0)
            {
                _awakeQueue.Add(behaviour);
            }
            else
            {
                Wake(behaviour);
            }
        }

        private static void Wake(Behaviour b)
        {
            if (b._destroyed || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (!b._lifecycleAwoken)
            {
                b._lifecycleAwoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b._lifecycleEnabledCalled && !b._destroyed && b.gameObject.activeInHierarchy)
            {
                b._lifecycleEnabledCalled = true;
                Send(b, "OnEnable");
            }
        }

        private static void Disable(Behaviour b)
        {
            if (b._lifecycleEnabledCalled)
            {
                b._lifecycleEnabledCalled = false;
                Send(b, "OnDisable");
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (b.enabled)
            {
                if (_loadingDepth == 0 || b._lifecycleAwoken)
                {
                    Wake(b);
                }
            }
            else
            {
                Disable(b);
            }
        }

        internal static void OnActivationChanged(GameObject go, bool active)
        {
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
            {
                if (t.gameObject != go && !t.gameObject.activeSelf)
                {
                    continue;
                }
                foreach (Behaviour b in t.gameObject._components.OfType<Behaviour>().ToArray())
                {
                    if (active)
                    {
                        if (_loadingDepth == 0 || b._lifecycleAwoken)
                        {
                            Wake(b);
                        }
                    }
                    else
                    {
                        Disable(b);
                        if (b is MonoBehaviour mono)
                        {
                            StopAllCoroutines(mono);
                        }
                    }
                }
            }
        }

        #endregion

        #region Destruction and scenes

        internal static void Destroy(Object target, float delay)
        {
            if (target is null || target._destroyed)
            {
                return;
            }
            _pendingDestroy.Add((target, Time.time + delay));
        }

        internal static void DestroyNow(Object target)
        {
            if (target is null || target._destroyed)
            {
                return;
            }
            switch (target)
            {
                case GameObject go:
                    foreach (Transform child in go.transform._children.ToArray())
                    {
                        DestroyNow(child.gameObject);
                    }
                    foreach (Component c in go._components.ToArray().Reverse())
                    {
                        DestroyComponent(c);
                    }
                    go.transform.parent?._children.Remove(go.transform);
                    go._destroyed = true;
                    _objects.Remove(go);
                    break;
                // Destroying a Transform here destroys its whole GameObject, unlike Unity, which
                // refuses to destroy a Transform and logs an error.
                case Transform _:
                    DestroyNow(((Component)target).gameObject);
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObject.RemoveComponent(c);
                    break;
                default:
                    target._destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                Disable(b);
                if (b._lifecycleAwoken)
                {
                    Send(b, "OnDestroy");
                }
                if (b is MonoBehaviour mono)
                {
                    StopAllCoroutines(mono);
                    CancelInvoke(mono, null);
                }
                _behaviours.Remove(b);
            }
            c._destroyed = true;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // A child object here carries its whole root into the DontDestroyOnLoad scene,
                // unlike Unity, where DontDestroyOnLoad works only on root objects and warns for
                // others.
                go.transform.root.gameObject._scene = Scene.DontDestroyOnLoadScene;
            }
        }

        /// <summary>
        /// Takes a GameObject out of the scene to serve as a prefab asset, as Unity keeps prefabs outside scenes: it has
        /// no lifecycle, the scene's queries and physics do not see it, and Instantiate copies it into the scene.
        /// </summary>
        public static void MakePrefab(GameObject prefab)
        {
            foreach (Transform t in prefab.GetComponentsInChildren<Transform>(true))
            {
                _objects.Remove(t.gameObject);
                foreach (Behaviour b in t.gameObject._components.OfType<Behaviour>())
                {
                    _behaviours.Remove(b);
                    _awakeQueue.Remove(b);
                }
            }
        }

        /// <summary>Replaces the loaded scene: every object not kept by DontDestroyOnLoad goes, then the scene is built.</summary>
        internal static void LoadScene(string sceneName, Action build, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in RootObjects().Where(g => g._scene.handle != Scene.DontDestroyOnLoadScene.handle).ToArray())
                {
                    DestroyNow(go);
                }
            }
            SceneManager.SetActive(sceneName);
            BeginLoading();
            try
            {
                build();
            }
            finally
            {
                EndLoading();
            }
        }

        #endregion

        #region Coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            _coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.Done = true;
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in _coroutines.Where(c => ReferenceEquals(c.Owner, owner)))
            {
                c.Done = true;
            }
        }

        private static void Advance(Coroutine c)
        {
            try
            {
                while (!c.Done && c.Stack.Count > 0)
                {
                    IEnumerator top = c.Stack.Peek();
                    if (!top.MoveNext())
                    {
                        c.Stack.Pop();
                        continue;
                    }
                    object current = top.Current;
                    if (current is IEnumerator nested)
                    {
                        c.Stack.Push(nested);
                        continue;
                    }
                    c.Waiting = current;
                    c.YieldFrame = Time.frameCount;
                    if (current is WaitForSeconds wait)
                    {
                        c.ResumeTime = Time.time + wait.Seconds;
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            c.Done = true;
        }

        private static bool IsReady(Coroutine c, bool endOfFrame)
        {
            switch (c.Waiting)
            {
                case WaitForEndOfFrame _:
                    return endOfFrame;
                case WaitForSeconds _:
                    return !endOfFrame && Time.time >= c.ResumeTime;
                case Coroutine other:
                    return !endOfFrame && other.Done;
                case AsyncOperation operation:
                    return !endOfFrame && operation.isDone;
                default:
                    return !endOfFrame && c.YieldFrame < Time.frameCount;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (!c.Done && !c.Owner._destroyed && IsReady(c, endOfFrame))
                {
                    Advance(c);
                }
            }
            _coroutines.RemoveAll(c => c.Done || c.Owner._destroyed);
        }

        internal static void ScheduleInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            _invokes.Add(new InvokeEntry { Owner = owner, Method = method, Due = Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            _invokes.RemoveAll(i => ReferenceEquals(i.Owner, owner) && (method == null || i.Method == method));
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry entry in _invokes.ToArray())
            {
                if (entry.Owner._destroyed || Time.time < entry.Due || !_invokes.Contains(entry))
                {
                    continue;
                }
                if (entry.Repeat > 0f)
                {
                    entry.Due += entry.Repeat;
                }
                else
                {
                    _invokes.Remove(entry);
                }
                MethodInfo method = FindMessage(entry.Owner.GetType(), entry.Method);
                if (method != null)
                {
                    Guard(() => method.Invoke(entry.Owner, null));
                }
            }
            _invokes.RemoveAll(i => i.Owner._destroyed);
        }

        #endregion

        /// <summary>Runs one frame: scene loads, Start, Update, Invoke, coroutines, LateUpdate, end of frame, destruction.</summary>
        public static void Step()
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            DestroyPending();
            SceneManager.ApplyPendingLoads();
            // Game time advances by the fixed FrameTime on each step, unlike Unity, where it
            // follows the real time between frames.
            Time.Advance(FrameTime);
            _context.Run();
            foreach (Behaviour b in _behaviours.ToArray())
            {
                if (!b._lifecycleStarted && b._lifecycleAwoken && b.isActiveAndEnabled)
                {
                    b._lifecycleStarted = true;
                    Send(b, "Start");
                }
            }
            // No FixedUpdate is sent in this stub, unlike Unity, which calls it on its fixed
            // timestep before Update.
            CallAll("Update");
            RunInvokes();
            RunCoroutines(false);
            CallAll("LateUpdate");
            FrameUpdate?.Invoke();
            RunCoroutines(true);
            DestroyPending();
            Input.EndFrame();
        }

        private static void DestroyPending()
        {
            foreach (var (target, time) in _pendingDestroy.ToArray())
            {
                if (time <= Time.time)
                {
                    _pendingDestroy.Remove((target, time));
                    DestroyNow(target);
                }
            }
        }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                Step();
            }
        }

        private static void CallAll(string message)
        {
            foreach (Behaviour b in _behaviours.ToArray())
            {
                if (b._lifecycleStarted && b.isActiveAndEnabled)
                {
                    Send(b, message);
                }
            }
        }

        /// <summary>Destroys every object and forgets the loaded scenes, as a new start of the program would.</summary>
        public static void Reset()
        {
            foreach (GameObject go in RootObjects().ToArray())
            {
                DestroyNow(go);
            }
            _objects.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _pendingDestroy.Clear();
            _awakeQueue.Clear();
            _loadingDepth = 0;
            QuitRequested = false;
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
        }
    }
}
