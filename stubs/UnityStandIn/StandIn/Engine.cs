// Not Unity's: the small surface of the stand-in that the Player and tests use to drive the engine
// (reset, [RuntimeInitializeOnLoadMethod] hooks, frames, input), and the player loop behind it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<Object> Assets = new List<Object>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly CoroutineRunner Coroutines = new CoroutineRunner();
        internal static readonly InvokeRunner Invokes = new InvokeRunner();
        private static readonly List<Object> DestroyQueue = new List<Object>();
        private static readonly List<(float at, Action action)> Timers = new List<(float, Action)>();
        internal static readonly List<Action> FrameEndActions = new List<Action>();
        internal static readonly List<Action> FrameTickers = new List<Action>();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static double _nextFrameAt;
        private static PlayerLoopContext _context;
        private static float _fixedAccumulator;

        /// <summary>Exceptions thrown by scripts and caught by the engine, in order.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>Called with each exception that a script threw into the engine.</summary>
        public static Action<Exception> ExceptionReported = ex => Console.WriteLine("[Exception] " + ex);
        /// <summary>Where Debug.Log and Application.OpenURL print.</summary>
        public static Action<string> Output = Console.WriteLine;
        /// <summary>When true, each frame lasts at least 1/60 s of real time, as the player's frames do.</summary>
        public static bool RealTimeFrames = true;
        /// <summary>Asked by Resources.Load for a prefab (a GameObject or a component) at a path where no asset ships,
        /// with the path and the type asked for: the start that plays the player gives one, as it fills a scene's
        /// empty prefab slot. Null: Resources.Load finds nothing there.</summary>
        public static Func<string, Type, Object> MissingPrefab;
        internal static double RealSeconds => Clock.Elapsed.TotalSeconds;

        /// <summary>Ends every object and scene, clears PlayerPrefs, Time and input: a fresh player.</summary>
        public static void Reset()
        {
            // The old player quits first: its objects get OnDisable and OnDestroy, as at the end of a run,
            // so scripts let go of the static events they joined.
            var (output, reported) = (Output, ExceptionReported);
            (Output, ExceptionReported) = (null, null);
            foreach (var root in GameObjects.Where(g => g.transform.parentField == null && !g.destroyed).ToArray())
                Guard(() => DestroyNow(root));
            (Output, ExceptionReported) = (output, reported);
            // A destroyed object's components equal null too, as Destroy makes them.
            foreach (var g in GameObjects.ToArray()) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            GameObjects.Clear(); Assets.Clear(); Behaviours.Clear();
            Coroutines.Clear(); Invokes.Clear(); DestroyQueue.Clear(); Timers.Clear(); FrameEndActions.Clear();
            Exceptions.Clear();
            _fixedAccumulator = 0f;
            Time.ResetClock();
            PlayerPrefs.Load(null);
            DebugBuild = false;
            InputState.Clear();
            SceneManager.ResetScenes();
            Application.ResetState();
            ResetHooks?.Invoke();
            _context = new PlayerLoopContext(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(_context);
            _nextFrameAt = RealSeconds;
        }
        /// <summary>Keeps PlayerPrefs in a file from now on, as the player keeps them on disk: read now, written by
        /// PlayerPrefs.Save. Reset goes back to memory only.</summary>
        public static void KeepPlayerPrefs(string file) => PlayerPrefs.Load(file);
        /// <summary>A development build (Debug.isDebugBuild); the Player plays a release player, where it is false.</summary>
        public static bool DebugBuild;

        /// <summary>Run by Reset, for stand-in packages that keep static state.</summary>
        public static event Action ResetHooks;

        /// <summary>Runs the [RuntimeInitializeOnLoadMethod] hooks of an assembly that belong to one stage.</summary>
        public static void RunInitializeHooks(Assembly assembly, RuntimeInitializeLoadType stage)
        {
            foreach (var m in InitializeHooks(assembly, stage)) Guard(() => m.Invoke(null, null));
        }
        internal static IEnumerable<MethodInfo> InitializeHooks(Assembly assembly, RuntimeInitializeLoadType stage)
        {
            Type[] types;
            try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { } a && a.loadType == stage && m.GetParameters().Length == 0);
        }

        /// <summary>Runs frames of the player loop.</summary>
        public static void Step(int frames = 1)
        {
            EnsureContext();
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Holds a key down for the next frame (for Input and the Input System).</summary>
        public static void PressKey(KeyCode key) => InputState.Press(key);

        /// <summary>Adds a persistent listener to an event, as a scene file holds it: the target's public method,
        /// called with its fixed argument (none for a method with no parameters) or, if dynamic, the event's own.</summary>
        public static void AddPersistentListener(UnityEngine.Events.UnityEventBase e, Object target, string method, object argument = null, bool dynamic = false) =>
            e.AddPersistent(target, method, argument, dynamic);

        /// <summary>Loads a scene by name now, as the player loads its first scene.</summary>
        public static Scene LoadScene(string name) => SceneManager.Load(name, SceneManager.BuildScenes.IndexOf(name), LoadSceneMode.Single);

        /// <summary>The root objects of the loaded scenes that are active, in load order.</summary>
        public static IEnumerable<GameObject> Roots() => GameObjects.Where(g => g.transform.parent == null && g.activeInHierarchy).ToList();

        /// <summary>Applies the scene loads that scripts asked for, as the end of a frame does.</summary>
        public static void FlushSceneLoads() { ProcessDestroyQueue(); SceneManager.ProcessPending(); }

        internal static void EnsureContext()
        {
            if (_context == null) { _context = new PlayerLoopContext(Thread.CurrentThread); _nextFrameAt = RealSeconds; }
            if (SynchronizationContext.Current != _context) SynchronizationContext.SetSynchronizationContext(_context);
        }

        private static void Frame()
        {
            if (RealTimeFrames)
            {
                double wait = _nextFrameAt - RealSeconds;
                if (wait > 0) { _context.RunUntil(_nextFrameAt); }
                _nextFrameAt = Math.Max(_nextFrameAt, RealSeconds - FrameTime) + FrameTime;
            }
            Time.Advance(FrameTime);
            InputState.BeginFrame();

            _fixedAccumulator += Time.deltaTime;
            int steps = 0;
            while (_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f && steps++ < 8)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixed();
                RunStarts();
                CallAll("FixedUpdate");
                Coroutines.Tick(CoroutineRunner.Phase.Fixed);
                Time.EndFixed();
            }
            RunStarts();
            CallAll("Update");
            Coroutines.Tick(CoroutineRunner.Phase.Update);
            Invokes.Tick();
            RunTimers();
            foreach (var t in FrameTickers.ToArray()) Guard(t);
            _context.Drain();
            CallAll("LateUpdate");
            Coroutines.Tick(CoroutineRunner.Phase.EndOfFrame);
            foreach (var a in FrameEndActions.ToArray()) Guard(a);
            ProcessDestroyQueue();
            SceneManager.ProcessPending();
            InputState.EndFrame();
        }

        private static void RunStarts()
        {
            foreach (var mb in Behaviours.ToArray())
            {
                if (mb.started || !mb.awoken || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                Messages.Call(mb, "Start", startCoroutine: true);
            }
        }

        private static void CallAll(string message)
        {
            foreach (var mb in Behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) Messages.Call(mb, message);
        }

        internal static void Schedule(float delay, Action action) => Timers.Add((Time.time + delay, action));
        private static void RunTimers()
        {
            var due = Timers.Where(t => t.at <= Time.time).ToList();
            foreach (var t in due) { Timers.Remove(t); Guard(t.action); }
        }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception ex) { Report(ex); }
        }
        /// <summary>Records and prints an exception that a script threw into the engine (or the Player's input).</summary>
        public static void Report(Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
            Exceptions.Add(ex);
            ExceptionReported?.Invoke(ex);
        }

        // ---- object model ----
        internal static void Register(GameObject go) => GameObjects.Add(go);
        internal static int RootIndex(Transform t) => GameObjects.Where(g => g.transform.parent == null && g.scene == t.gameObject.scene).ToList().IndexOf(t.gameObject);

        // A script with only constructors that take values is still made, as the engine makes it: its own
        // constructors don't run, the engine's base ones do.
        private static Component Uninitialized(Type type)
        {
            var c = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            var t = type.BaseType;
            while (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) t = t.BaseType;
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(c, null);
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type, bool messages)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError($"AddComponent asking for invalid type {type}");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t == null) continue;
                    if (typeof(RectTransform).IsAssignableFrom(t)) EnsureRectTransform(go);
                    else if (go.GetComponent(t) == null && !t.IsAbstract) AddComponent(go, t, messages);
                }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform)) EnsureRectTransform(go);
                return go.transform;
            }
            if (UsesRectTransform(type)) EnsureRectTransform(go);
            var c = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? (Component)Activator.CreateInstance(type, true) : Uninitialized(type);
            c.go = go;
            go.components.Add(c);
            Serializer.ApplyDefaults(c);
            // A root canvas covers the screen, its world units being screen pixels, as in Unity.
            if (c is Canvas && go.transform.parent == null && go.transform is RectTransform rt)
            {
                rt.sizeDelta = new Vector2(Screen.width, Screen.height);
                rt.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            }
            if (c is MonoBehaviour mb)
            {
                Behaviours.Add(mb);
                if (messages && go.activeInHierarchy) Activate(mb);
            }
            return c;
        }

        // UI components live on RectTransforms; Unity swaps the Transform when one is added.
        internal static bool UsesRectTransform(Type type) =>
            type.Namespace != null && (type.Namespace.StartsWith("UnityEngine.UI") || type.Namespace == "TMPro" && type.Name != "TextMeshPro")
            && type.Assembly == typeof(Engine).Assembly || typeof(Canvas).IsAssignableFrom(type);

        internal static void EnsureRectTransform(GameObject go)
        {
            var old = go.transformField;
            if (old is RectTransform) return;
            var rt = new RectTransform { go = go };
            rt.parentField = old.parentField;
            rt.localPositionField = old.localPositionField;
            rt.localRotationField = old.localRotationField;
            rt.localScaleField = old.localScaleField;
            rt.children.AddRange(old.children);
            foreach (var c in old.children) c.parentField = rt;
            if (old.parentField != null) old.parentField.children[old.parentField.children.IndexOf(old)] = rt;
            go.components[go.components.IndexOf(old)] = rt;
            go.transformField = rt;
            old.destroyed = true;
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Call(mb, "Awake");
            }
            if (mb.enabledField && !mb.enableCalled && !mb.destroyed && mb.go.activeInHierarchy)
            {
                mb.enableCalled = true;
                Messages.Call(mb, "OnEnable");
            }
        }
        private static void Deactivate(MonoBehaviour mb)
        {
            if (mb.enableCalled)
            {
                mb.enableCalled = false;
                Messages.Call(mb, "OnDisable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            // The objects under go whose own path to it is active change state with it.
            var objects = go.SelfAndDescendants(true).Where(g => IsUnderActive(g, go)).ToList();
            foreach (var g in objects)
            foreach (var c in g.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (active) { if (g.activeInHierarchy) Activate(mb); }
                else { Deactivate(mb); Coroutines.StopAll(mb); }
            }
        }
        private static bool IsUnderActive(GameObject g, GameObject top)
        {
            for (var t = g.transform; t != null; t = t.parentField)
            {
                if (!t.go.activeSelfField && t.go != top) return false;
                if (t.go == top) return true;
            }
            return true;
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.go == null || !mb.go.activeInHierarchy) return;
            if (mb.enabledField) Activate(mb); else Deactivate(mb);
        }

        /// <summary>Activates a hierarchy that was built inactive (a clone, a scene object), running Awake and OnEnable.</summary>
        internal static void Awaken(GameObject go) { if (go.activeInHierarchy) ActiveChanged(go, true); }

        internal static void QueueDestroy(Object obj)
        {
            if (obj.destroyPending) return;
            obj.destroyPending = true;
            DestroyQueue.Add(obj);
        }
        private static void ProcessDestroyQueue()
        {
            while (DestroyQueue.Count > 0)
            {
                var list = DestroyQueue.ToArray();
                DestroyQueue.Clear();
                foreach (var o in list) if (!o.destroyed) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    var all = go.SelfAndDescendants(true).ToList();
                    foreach (var g in all)
                    foreach (var c in g.components.ToArray())
                        if (c is MonoBehaviour mb) { Deactivate(mb); }
                    foreach (var g in all)
                    foreach (var c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.awoken) { Coroutines.StopAll(mb); Invokes.Cancel(mb, null); Messages.Call(mb, "OnDestroy"); }
                    go.transform.parentField?.children.Remove(go.transform);
                    foreach (var g in all)
                    {
                        foreach (var c in g.components) { c.destroyed = true; if (c is MonoBehaviour mb) Behaviours.Remove(mb); }
                        g.destroyed = true;
                        GameObjects.Remove(g);
                    }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component comp:
                    if (comp is MonoBehaviour m)
                    {
                        Deactivate(m);
                        Coroutines.StopAll(m);
                        Invokes.Cancel(m, null);
                        if (m.awoken) Messages.Call(m, "OnDestroy");
                        Behaviours.Remove(m);
                    }
                    comp.go?.components.Remove(comp);
                    comp.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    Assets.Remove(obj);
                    break;
            }
        }
    }
}
