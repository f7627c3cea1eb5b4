// Not Unity's: Instantiate's copy of a hierarchy, its components and their serialized fields.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                copy.name = original.name + "(Clone)";
                map[original] = copy;
                Serializer.CopyInto(original, copy, map);
                if (copy is ScriptableObject so) Engine.Assets.Add(so);
                return copy;
            }

            var root = Build(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from) Serializer.CopyInto(from, pair.Value, map);
            var t = root.transform;
            if (parent != null)
            {
                t.parentField = parent;
                parent.children.Add(t);
                root.MoveToScene(parent.gameObject.scene);
                // Only position and rotation are kept in world space here. Unity's Instantiate in
                // world space also adjusts the local scale so the world scale stays.
                if (worldSpace && position == null)
                {
                    t.position = source.transform.position;
                    t.rotation = source.transform.rotation;
                }
            }
            if (position != null) t.position = position.Value;
            if (rotation != null) t.rotation = rotation.Value;
            // Messages run once the whole copy stands, as in Unity.
            Engine.Awaken(root);
            return map[original];
        }

        private static GameObject Build(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go.activeSelfField = false;
            if (src.transform is RectTransform) Engine.EnsureRectTransform(go);
            map[src] = go;
            map[src.transform] = go.transform;
            var t = go.transform;
            t.localPositionField = src.transform.localPositionField;
            t.localRotationField = src.transform.localRotationField;
            t.localScaleField = src.transform.localScaleField;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = go;
                go.components.Add(copy);
                if (c is Behaviour b) ((Behaviour)copy).enabledField = b.enabledField;
                if (copy is MonoBehaviour mb) Engine.Behaviours.Add(mb);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
            {
                var cg = Build(child.go, map);
                cg.transform.parentField = t;
                t.children.Add(cg.transform);
            }
            go.activeSelfField = src.activeSelfField;
            return go;
        }
    }
}
