// Stand-in for UnityEngine (core module): GameObject, its components, active state and lookups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityStandIn;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformField;
        internal bool activeSelfField = true;
        internal Scene sceneField;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneField = SceneManager.GetActiveScene();
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            transformField = rect ? new RectTransform() : new Transform();
            transformField.go = this;
            this.components.Add(transformField);
            Engine.Register(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => transformField;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is kept as the tag here, where Unity throws a UnityException when the tag is
        /// not defined in its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept as the layer here, where Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => !destroyed && activeSelfField && (transformField.parentField == null || transformField.parentField.go.activeInHierarchy);
        public Scene scene => sceneField;
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            bool before = activeInHierarchy;
            activeSelfField = value;
            bool after = activeInHierarchy;
            if (before != after) Engine.ActiveChanged(this, after);
        }

        internal void MoveToScene(Scene scene)
        {
            sceneField = scene;
            foreach (Transform child in transformField) child.gameObject.MoveToScene(scene);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Engine.AddComponent(this, type, true);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => Alive(c) && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => components.FirstOrDefault(c => Alive(c) && (c.GetType().Name == type || c.GetType().FullName == type));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => Alive(c) && c is T).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) => components.Where(c => Alive(c) && type.IsInstanceOfType(c)).ToArray();

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transformField.children.ToArray())
            foreach (var g in child.go.SelfAndDescendants(includeInactive))
                yield return g;
        }
        internal IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (var t = transformField; t != null; t = t.parentField)
                if (includeInactive || t.go.activeInHierarchy) yield return t.go;
        }
        // Unity looks at the object itself even when it is inactive for the *InChildren/InParent lookups on it.
        private IEnumerable<Component> Below(Type type, bool includeInactive) =>
            new[] { this }.Concat(transformField.children.ToArray().SelectMany(c => c.go.SelfAndDescendants(includeInactive)))
                .SelectMany(g => g.components).Where(c => Alive(c) && type.IsInstanceOfType(c));
        private IEnumerable<Component> Above(Type type, bool includeInactive) =>
            new[] { this }.Concat(transformField.parentField == null ? Enumerable.Empty<GameObject>() : transformField.parentField.go.SelfAndAncestors(includeInactive))
                .SelectMany(g => g.components).Where(c => Alive(c) && type.IsInstanceOfType(c));

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            !includeInactive && !activeInHierarchy ? null : Below(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            (!includeInactive && !activeInHierarchy ? Enumerable.Empty<Component>() : Below(typeof(T), includeInactive)).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            (!includeInactive && !activeInHierarchy ? Enumerable.Empty<Component>() : Below(type, includeInactive)).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive) => Above(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => Above(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInParent<T>(includeInactive)); }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => Messages.Send(new[] { this }, methodName, value, options);
        public void SendMessageUpwards(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Messages.Send(SelfAndAncestors(false), methodName, null, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Messages.Send(SelfAndDescendants(false), methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Messages.Send(SelfAndDescendants(false), methodName, parameter, options);

        // Find looks at active objects only; a name with '/' is a path from a root.
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                var path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (var root in Engine.GameObjects.Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == first))
                {
                    var t = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Engine.GameObjects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that is not defined simply matches nothing here and gives null, unlike Unity,
        /// which throws a UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.GameObjects.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        /// <summary>
        /// An undefined tag gives an empty array here, where Unity throws a UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.GameObjects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            // Capsule, Cylinder, Plane and Quad get no collider here, unlike Unity, which gives
            // each of them one.
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            return go;
        }
    }
}
