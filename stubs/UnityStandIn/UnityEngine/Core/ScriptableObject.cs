// Stand-in for UnityEngine (core module): ScriptableObject and Resources. The only asset files are the views
// (.uxml) that the scripts' assembly carries from its Resources folders; Resources finds nothing else.
using System;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.ApplyDefaults(so);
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
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];
        public static Object[] LoadAll(string path) => new Object[0];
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
