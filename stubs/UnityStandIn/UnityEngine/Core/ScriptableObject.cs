// Stand-in for UnityEngine (core module): ScriptableObject and Resources. The asset files are those that the
// scripts' assembly carries from its Resources folders: views (.uxml), and data assets (.asset: a first line
// naming the ScriptableObject type, then its serialized fields as JSON). Prefabs are not among them: a prefab
// (a GameObject or a component) is the one that the start playing the player gives (Engine.MissingPrefab).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => Create(type, null);
        // A loaded asset gets its saved fields before Awake and OnEnable, as Unity deserializes it first.
        internal static ScriptableObject Create(Type type, string json)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.ApplyDefaults(so);
            JsonUtility.FromJsonOverwrite(json, so);
            Engine.Assets.Add(so);
            var m = Messages.Find(type, "Awake");
            if (m != null) Engine.Guard(() => m.Invoke(so, null));
            m = Messages.Find(type, "OnEnable");
            if (m != null) Engine.Guard(() => m.Invoke(so, null));
            return so;
        }
        public static ScriptableObject CreateInstance(string className) =>
            CreateInstance(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null));
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) || systemTypeInstance.IsAssignableFrom(typeof(ScriptableObject)))
                if (LoadAsset("Resources/" + path + ".asset", systemTypeInstance) is Object asset) return asset;
            if (systemTypeInstance == typeof(GameObject) || typeof(Component).IsAssignableFrom(systemTypeInstance)) return Prefab(path, systemTypeInstance);
            if (!systemTypeInstance.IsAssignableFrom(typeof(UIElements.VisualTreeAsset))) return null;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                using (var stream = assembly.GetManifestResourceStream("Resources/" + path + ".uxml"))
                    if (stream != null)
                        using (var reader = new System.IO.StreamReader(stream))
                        {
                            var view = ScriptableObject.CreateInstance<UIElements.VisualTreeAsset>();
                            view.name = System.IO.Path.GetFileName(path);
                            view.uxml = reader.ReadToEnd();
                            return view;
                        }
            return null;
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        // Every data asset of that type in the folder and its subfolders ("" is every Resources folder).
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = "Resources/" + (path.Length == 0 ? "" : path.TrimEnd('/') + "/");
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => a.GetManifestResourceNames())
                .Where(n => n.StartsWith(folder, StringComparison.Ordinal) && n.EndsWith(".asset", StringComparison.Ordinal))
                .Select(n => LoadAsset(n, systemTypeInstance)).Where(o => o != null).ToArray();
        }

        // A path loads once: later loads give the same instance, until the engine is reset.
        private static readonly Dictionary<string, Object> LoadedAssets = new Dictionary<string, Object>();
        private static Object LoadAsset(string resource, Type type)
        {
            if (!LoadedAssets.TryGetValue(resource, out var asset) || !Engine.Assets.Contains(asset))
            {
                asset = null;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                    using (var stream = assembly.GetManifestResourceStream(resource))
                        if (stream != null)
                            using (var reader = new StreamReader(stream))
                            {
                                string typeName = reader.ReadLine().Trim();
                                var assetType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
                                if (assetType == null) return null;
                                asset = ScriptableObject.Create(assetType, reader.ReadToEnd());
                                asset.name = Path.GetFileNameWithoutExtension(resource);
                                LoadedAssets[resource] = asset;
                                break;
                            }
            }
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        // A prefab is held as an asset: in no scene, under an inactive holder, so it runs no messages and no scene
        // load ends it, while its own active state is what Instantiate gives the clone. One a path, until the reset.
        private static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
        private static GameObject _prefabHolder;
        private static Object Prefab(string path, Type type)
        {
            if (!Prefabs.TryGetValue(path, out var prefab) || !Object.Alive(prefab))
            {
                var made = Engine.MissingPrefab?.Invoke(path, type);
                prefab = made as GameObject ?? (made as Component)?.gameObject;
                if (prefab == null) return null;
                if (!Object.Alive(_prefabHolder))
                {
                    _prefabHolder = new GameObject("Resources");
                    _prefabHolder.SetActive(false);
                    _prefabHolder.MoveToScene(default);
                }
                prefab.transform.SetParent(_prefabHolder.transform, false);
                prefab.SetActive(true);
                Prefabs[path] = prefab;
            }
            return type == typeof(GameObject) ? prefab : (Object)prefab.GetComponent(type);
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest();
        public static T GetBuiltinResource<T>(string path) where T : Object => null;
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Loaded(typeof(T), true).Cast<T>().ToArray();
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.Loaded(type, true).ToArray();
        public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.Done();
        public static void UnloadAsset(Object assetToUnload) { }
    }

    // Unity's bundle files can't be read here: loading one fails as a damaged file does.
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) => null;
        public string[] GetAllScenePaths() => new string[0];
    }

    public class ResourceRequest : AsyncOperation
    {
        public ResourceRequest() { Complete(); }
        public Object asset => null;
    }
}
