// Stand-in for UnityEngine (core module): Object, the base of every engine object. Plain object
// model: ids, names, Unity's "destroyed equals null", Instantiate, Destroy, Find*.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        private static int _nextId;
        private readonly int _id = System.Threading.Interlocked.Increment(ref _nextId);
        private string _name = "";
        internal bool destroyed;
        internal bool destroyPending;

        public string name { get => _name; set => _name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => _id;
        public override int GetHashCode() => _id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override string ToString() => $"{name} ({GetType().FullName})";

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !Alive(a), bNull = !Alive(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            if (t > 0f) Engine.Schedule(t, () => Destroy(obj));
            else Engine.QueueDestroy(obj);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (Alive(obj)) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Instantiate((Object)original, position, rotation, parent);
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
            => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
            => Cloner.Clone(original, parent, true, position, rotation);

        // Find*: loaded components of active objects (or all with includeInactive), in load order.
        internal static IEnumerable<Object> Loaded(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
                return Engine.GameObjects.Where(g => includeInactive || g.activeInHierarchy).Cast<Object>();
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
                return Engine.GameObjects.Where(g => includeInactive || g.activeInHierarchy)
                    .SelectMany(g => g.components).Where(c => Alive(c) && type.IsInstanceOfType(c)).Cast<Object>();
            return Engine.Assets.Where(a => Alive(a) && type.IsInstanceOfType(a));
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)Loaded(typeof(T), includeInactive).FirstOrDefault();
        public static Object FindObjectOfType(Type type) => Loaded(type, false).FirstOrDefault();
        public static Object FindObjectOfType(Type type, bool includeInactive) => Loaded(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Loaded(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Loaded(type, false).ToArray();
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => Loaded(type, includeInactive).ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectOfType<T>(inactive == FindObjectsInactive.Include);
        public static Object FindFirstObjectByType(Type type) => FindObjectOfType(type, false);
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectOfType<T>(inactive == FindObjectsInactive.Include);
        public static Object FindAnyObjectByType(Type type) => FindObjectOfType(type, false);
        /// <summary>
        /// The sort mode is ignored in this stub, so results always come in load order, whereas
        /// Unity sorts them by instance ID when FindObjectsSortMode.InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
            => FindObjectsOfType<T>(inactive == FindObjectsInactive.Include);
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsByType(Type type, FindObjectsInactive inactive, FindObjectsSortMode sortMode)
            => FindObjectsOfType(type, inactive == FindObjectsInactive.Include);
    }
}
