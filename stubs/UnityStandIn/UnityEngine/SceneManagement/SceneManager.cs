// Stand-in for UnityEngine.SceneManagement. No scene files exist: loading a scene ends the current one
// (all but DontDestroyOnLoad objects) and starts a new empty scene of that name, with Unity's events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode { get; set; }
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; }
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int handleField;
        internal Scene(int handle) { handleField = handle; }
        private SceneManager.SceneData Data => SceneManager.Data(handleField);

        public int handle => handleField;
        public string name => Data?.name ?? "";
        /// <summary>
        /// The path is made from the name under a fixed Assets/Scenes folder, while Unity gives the
        /// path the scene asset really has.
        /// </summary>
        public string path => Data != null ? "Assets/Scenes/" + Data.name + ".unity" : "";
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data != null && Data.loaded;
        public bool IsValid() => Data != null;
        public int rootCount => GetRootGameObjects().Length;
        /// <summary>
        /// An invalid or unloaded scene gives an empty array here; Unity throws for a scene that is
        /// not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            int h = handleField;
            return Engine.GameObjects.Where(g => g.transform.parent == null && g.scene.handleField == h).ToArray();
        }
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }

        public bool Equals(Scene other) => handleField == other.handleField;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handleField;
        public static bool operator ==(Scene a, Scene b) => a.handleField == b.handleField;
        public static bool operator !=(Scene a, Scene b) => a.handleField != b.handleField;
    }

    public static class SceneManager
    {
        internal sealed class SceneData { public int handle; public string name; public int buildIndex; public bool loaded; }
        private static readonly List<SceneData> Scenes = new List<SceneData>();
        private static readonly List<(string name, int index, LoadSceneMode mode, AsyncOperation op)> Pending = new List<(string, int, LoadSceneMode, AsyncOperation)>();
        private static int _nextHandle = 1;
        private static SceneData _active, _dontDestroy;

        /// <summary>The scenes of the build, by index, as the build settings list them. Empty unless a start sets it.</summary>
        public static readonly List<string> BuildScenes = new List<string>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static SceneData Data(int handle) => Scenes.FirstOrDefault(s => s.handle == handle);
        internal static Scene DontDestroyScene
        {
            get
            {
                if (_dontDestroy == null) { _dontDestroy = new SceneData { handle = _nextHandle++, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true }; Scenes.Add(_dontDestroy); }
                return new Scene(_dontDestroy.handle);
            }
        }

        internal static void ResetScenes()
        {
            Scenes.Clear(); Pending.Clear(); _dontDestroy = null;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            _active = NewScene("Untitled", -1);
        }
        private static SceneData NewScene(string name, int index)
        {
            var d = new SceneData { handle = _nextHandle++, name = name, buildIndex = index, loaded = true };
            Scenes.Add(d);
            return d;
        }

        public static int sceneCount => Scenes.Count(s => s != _dontDestroy);
        public static int loadedSceneCount => sceneCount;
        public static int sceneCountInBuildSettings => BuildScenes.Count;
        public static Scene GetActiveScene()
        {
            if (_active == null) ResetScenes();
            return new Scene(_active.handle);
        }
        public static bool SetActiveScene(Scene scene)
        {
            var d = Data(scene.handle);
            if (d == null) return false;
            var old = GetActiveScene();
            _active = d;
            Raise(activeSceneChanged, old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(Scenes.Where(s => s != _dontDestroy).ElementAt(index).handle);
        public static Scene GetSceneByName(string name) => new Scene(Scenes.FirstOrDefault(s => s.name == name && s != _dontDestroy)?.handle ?? 0);
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(Scenes.FirstOrDefault(s => s.buildIndex == buildIndex)?.handle ?? 0);
        public static void MoveGameObjectToScene(GameObject go, Scene scene) { if (go.transform.parent == null) go.MoveToScene(scene); }

        private static string NameOf(int index) => index >= 0 && index < BuildScenes.Count ? BuildScenes[index] : "Scene" + index;
        private static int IndexOf(string name) => BuildScenes.IndexOf(name);

        // A load asked for by a script happens at the end of the frame, as in Unity.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// Any name is queued and later becomes an empty scene, with build index -1 if BuildScenes
        /// lacks it; Unity logs an error and loads nothing for a scene outside the build.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Pending.Add((sceneName, IndexOf(sceneName), mode, null));
        /// <summary>
        /// Returns the default Scene, whose handle 0 matches no scene, where Unity returns the
        /// scene that is being loaded.
        /// </summary>
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) { LoadScene(sceneName, parameters.loadSceneMode); return default; }
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        /// <summary>
        /// An index outside BuildScenes still loads, under the name Scene plus the index (Scene7
        /// for 7), where Unity logs an error instead.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Pending.Add((NameOf(sceneBuildIndex), sceneBuildIndex, mode, null));
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Pending.Add((sceneName, IndexOf(sceneName), mode, op));
            return op;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => LoadSceneAsync(sceneName, parameters.loadSceneMode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => Unload(Scenes.FirstOrDefault(s => s.name == sceneName && s != _dontDestroy));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => Unload(Scenes.FirstOrDefault(s => s.buildIndex == sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => Unload(Data(scene.handle));
        /// <summary>
        /// The options argument is ignored.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options) => Unload(Data(scene.handle));

        /// <summary>
        /// Unloading is done at once and the returned operation is already finished, while Unity
        /// unloads over later frames; unloading the last scene is allowed here and leaves a new
        /// Untitled scene active, which Unity refuses.
        /// </summary>
        private static AsyncOperation Unload(SceneData d)
        {
            if (d == null) return null;
            foreach (var root in new Scene(d.handle).GetRootGameObjects()) Engine.DestroyNow(root);
            d.loaded = false;
            Scenes.Remove(d);
            Raise(sceneUnloaded, new Scene(d.handle));
            if (_active == d)
            {
                var old = new Scene(d.handle);
                _active = Scenes.FirstOrDefault(s => s != _dontDestroy) ?? NewScene("Untitled", -1);
                Raise(activeSceneChanged, old, GetActiveScene());
            }
            return AsyncOperation.Done();
        }

        // Each handler runs on its own: one that throws is reported and the others still run.
        private static void Raise(Delegate handlers, params object[] args)
        {
            if (handlers == null) return;
            foreach (var h in handlers.GetInvocationList()) Engine.Guard(() => h.DynamicInvoke(args));
        }

        internal static void ProcessPending()
        {
            while (Pending.Count > 0)
            {
                var (name, index, mode, op) = Pending[0];
                if (op != null && !op.allowSceneActivation) { op.awaitingActivation = true; return; }
                Pending.RemoveAt(0);
                Load(name, index, mode);
                op?.Complete();
            }
        }

        /// <summary>Loads a scene now: ends the current one unless additive, then fires Unity's events.</summary>
        internal static Scene Load(string name, int index, LoadSceneMode mode)
        {
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var d in Scenes.Where(s => s != _dontDestroy).ToList())
                {
                    foreach (var root in new Scene(d.handle).GetRootGameObjects()) Engine.DestroyNow(root);
                    d.loaded = false;
                    Scenes.Remove(d);
                    Raise(sceneUnloaded, new Scene(d.handle));
                }
            }
            var scene = NewScene(name, index);
            var s = new Scene(scene.handle);
            if (mode == LoadSceneMode.Single)
            {
                _active = scene;
                Time.LevelLoaded();
                Raise(activeSceneChanged, old, s);
            }
            Raise(sceneLoaded, s, mode);
            return s;
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) =>
            buildIndex >= 0 && buildIndex < SceneManager.BuildScenes.Count ? "Assets/Scenes/" + SceneManager.BuildScenes[buildIndex] + ".unity" : "";
        public static int GetBuildIndexByScenePath(string scenePath) =>
            SceneManager.BuildScenes.IndexOf(System.IO.Path.GetFileNameWithoutExtension(scenePath));
    }
}
