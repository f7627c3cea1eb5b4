// Stand-in for UnityEngine (physics and 2D physics modules): colliders keep their shapes; a 3D collider's bounds
// are computed from its shape and transform; nothing collides, so a ray hits no collider.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
        internal virtual Bounds LocalBox() => new Bounds(Vector3.zero, Vector3.zero);

        // The world axis-aligned box around the local shape seen through the transform; empty when disabled.
        public Bounds bounds
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return new Bounds(Vector3.zero, Vector3.zero);
                var local = LocalBox(); var min = local.min; var max = local.max;
                var b = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
                return b;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox() => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBox() => new Bounds(Vector3.zero, Vector3.one * (2f * radius));
    }

    public class Collider2D : Behaviour { }
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public Vector2 offset { get; set; }
    }
    public class CircleCollider2D : Collider2D { }

    public class EdgeCollider2D : Collider2D
    {
        private Vector2[] _points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        public Vector2[] points { get => (Vector2[])_points.Clone(); set { if (value != null && value.Length >= 2) _points = (Vector2[])value.Clone(); } }
        public bool SetPoints(List<Vector2> points) { if (points == null || points.Count < 2) return false; _points = points.ToArray(); return true; }
    }
}
