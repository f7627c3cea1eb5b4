/*
 * Owns runtime-built objects and assets and destroys them together. GameObjects made through New,
 * New<T> or Adopt are parented under a given transform or the scope's Root, but only roots from
 * CreateRoot are listed, and their children go down with them. Materials and other assets are
 * listed separately, and DestroyAll removes foreign components, then roots, then assets, once
 * only.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Build
{
    /// <summary>
    /// Ownership and teardown unit for runtime-built geometry.
    /// </summary>
    public class SpawnScope
    {
        public string Name { get; private set; }
        public Transform Root { get; private set; }
        public bool IsAlive { get; private set; }

        /// <summary>
        /// Top-level objects from CreateRoot, Root included; objects that New or Adopt parent
        /// elsewhere are not listed and are destroyed only if they sit under one of these.
        /// </summary>
        private readonly List<GameObject> _roots = new List<GameObject>();
        private readonly List<UnityEngine.Object> _assets = new List<UnityEngine.Object>();
        /// <summary>
        /// Lookup for Material by key; each material in it is also in _assets, which is the list
        /// teardown actually destroys.
        /// </summary>
        private readonly Dictionary<string, Material> _materials = new Dictionary<string, Material>();
        private readonly List<Component> _foreignComponents = new List<Component>();

        public SpawnScope(string name, Transform owner)
        {
            if (owner == null)
                throw new ArgumentNullException("owner", "A SpawnScope must be anchored to a parent transform. Nothing in this suite spawns at the scene root.");
            Name = name;
            IsAlive = true;
            // Root is made through CreateRoot, so it is the first entry in _roots.
            Root = CreateRoot(name, owner);
        }

        // ------------------------------------------------------------------ roots
        public Transform CreateRoot(string name, Transform parent)
        {
            if (parent == null) throw new ArgumentNullException("parent", "SpawnScope.CreateRoot needs a parent.");
            GameObject go = new GameObject(name);
            // worldPositionStays is false, so the new object keeps an identity local transform
            // under its parent.
            go.transform.SetParent(parent, false);
            _roots.Add(go);
            return go.transform;
        }

        /// <summary>
        /// UI root with stretch anchors.
        /// </summary>
        public RectTransform CreateUiRoot(string name, Transform parent)
        {
            // Adding a RectTransform replaces the plain Transform; zero-to-one anchors with zero
            // offsets stretch the rect to fill its parent.
            RectTransform rt = CreateRoot(name, parent).gameObject.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            rt.localScale = Vector3.one;
            return rt;
        }

        public GameObject New(string name, Transform parent = null)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent != null ? parent : Root, false);
            return go;
        }

        public T New<T>(string name, Transform parent = null) where T : Component
        {
            return New(name, parent).AddComponent<T>();
        }

        public GameObject Adopt(GameObject go, Transform parent = null)
        {
            go.transform.SetParent(parent != null ? parent : Root, false);
            return go;
        }

        // ------------------------------------------------------------------ assets
        public T Track<T>(T asset) where T : UnityEngine.Object
        {
            // Null is passed back without being recorded.
            if (asset != null) _assets.Add(asset);
            return asset;
        }

        /// <summary>
        /// Build-once-by-key.
        /// </summary>
        public Material Material(string key, Func<Material> factory)
        {
            Material m;
            // A cached material that has been destroyed compares equal to null in Unity, so it is
            // rebuilt and its key entry overwritten.
            if (_materials.TryGetValue(key, out m) && m != null) return m;
            m = factory();
            _materials[key] = m;
            _assets.Add(m);
            return m;
        }

        /// <summary>
        /// Records a component that teardown destroys on its own, before the roots.
        /// </summary>
        public T TrackForeign<T>(T component) where T : Component
        {
            if (component != null) _foreignComponents.Add(component);
            return component;
        }

        // ------------------------------------------------------------------ teardown
        /// <summary>
        /// Destroys everything this scope owns, in an explicit order.
        /// </summary>
        public void DestroyAll()
        {
            // IsAlive is cleared at once, so any later call returns here and does nothing.
            if (!IsAlive) return;
            IsAlive = false;

            // 0. Foreign components first.
            for (int i = 0; i < _foreignComponents.Count; i++)
            {
                if (_foreignComponents[i] != null) Kill(_foreignComponents[i]);
            }
            _foreignComponents.Clear();

            // 1. Live geometry: deactivate each root, then destroy it.
            for (int i = 0; i < _roots.Count; i++)
            {
                if (_roots[i] == null) continue;
                // In play mode Destroy takes effect only at the end of the frame, so deactivating
                // first hides the root and stops its components right away.
                _roots[i].SetActive(false);
                Kill(_roots[i]);
            }
            _roots.Clear();

            // 2. Shared assets
            for (int i = 0; i < _assets.Count; i++)
            {
                if (_assets[i] != null) Kill(_assets[i]);
            }
            _assets.Clear();
            // The material lookup is cleared after the asset loop because the same materials were
            // destroyed there as assets.
            _materials.Clear();

            Root = null;
        }

        private static void Kill(UnityEngine.Object o)
        {
            // Destroy is deferred and meant for play mode; outside play mode DestroyImmediate
            // removes the object at once.
            if (Application.isPlaying) UnityEngine.Object.Destroy(o);
            else UnityEngine.Object.DestroyImmediate(o);
        }

        /// <summary>
        /// Both counts drop to zero after DestroyAll; TrackedAssetCount includes materials, since
        /// Material registers them as assets.
        /// </summary>
        public int LiveRootCount { get { return _roots.Count; } }
        public int TrackedAssetCount { get { return _assets.Count; } }
    }
}
