// Stand-in for UnityEngine (core module): Renderer and its kinds (mesh, skinned mesh, sprite, line, trail).
// Nothing is drawn: they keep their settings; .material gives Unity's per-renderer instance on first read.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum LineAlignment { View, TransformZ }
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

    public class Renderer : Component
    {
        private Material[] _shared = new Material[0];
        private MaterialPropertyBlock _block;
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Visible here means only enabled on an active object. In Unity, isVisible is true only
        /// while some camera sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial { get => _shared.Length > 0 ? _shared[0] : null; set => sharedMaterials = new[] { value }; }
        public Material[] sharedMaterials
        {
            get => (Material[])_shared.Clone();
            set => _shared = value != null ? (Material[])value.Clone() : new Material[0];
        }
        // Unity's instance-on-read: the first read gives this renderer its own copy of each shared material.
        public Material material
        {
            get => _shared.Length > 0 ? Instance(0) : null;
            set { if (_shared.Length == 0) _shared = new Material[1]; _shared[0] = value; if (value != null) value.owner = this; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < _shared.Length; i++) Instance(i); return (Material[])_shared.Clone(); }
            set { sharedMaterials = value; foreach (var m in _shared) if (m != null) m.owner = this; }
        }
        private Material Instance(int i)
        {
            var m = _shared[i];
            if (m != null && m.owner != this) _shared[i] = m = new Material(m) { name = m.name + " (Instance)", owner = this };
            return m;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => _block = properties != null ? new MaterialPropertyBlock(properties) : null;
        /// <summary>
        /// The material index is ignored, so one block serves every material, and the index
        /// overload of GetPropertyBlock below reads that same block. Unity keeps a separate block
        /// per material index.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Clear(); if (_block != null) dest.CopyFrom(_block); }
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) => GetPropertyBlock(dest);

        protected virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds localBounds => LocalBounds;
        // World axis-aligned box around the local bounds' eight corners.
        public virtual Bounds bounds
        {
            get
            {
                var lb = LocalBounds; var m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint3x4(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        protected override Bounds LocalBounds => GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? base.LocalBounds;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        private readonly Dictionary<int, float> _weights = new Dictionary<int, float>();
        public void SetBlendShapeWeight(int index, float value) => _weights[index] = value;
        protected override Bounds LocalBounds => sharedMesh?.bounds ?? base.LocalBounds;
    }

    public class SpriteRenderer : Renderer
    {
        private Vector2? _size;
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get => _size ?? (sprite != null ? (Vector2)sprite.bounds.size : Vector2.zero); set => _size = value; }
        protected override Bounds LocalBounds => sprite == null ? base.LocalBounds
            : drawMode == SpriteDrawMode.Simple ? sprite.bounds : new Bounds(sprite.bounds.center, new Vector3(size.x, size.y, 0f));
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = { Vector3.zero, new Vector3(0f, 0f, 1f) }; // a new LineRenderer holds two points, as in Unity
        private float _startWidth = 1f, _endWidth = 1f;
        public int positionCount { get => _positions.Length; set => Array.Resize(ref _positions, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < _positions.Length; i++) _positions[i] = positions[i]; }
        public int GetPositions(Vector3[] positions) { int n = Math.Min(positions.Length, _positions.Length); Array.Copy(_positions, positions, n); return n; }
        public float startWidth { get => _startWidth; set { _startWidth = value; widthCurve = AnimationCurve.Linear(0f, _startWidth, 1f, _endWidth); } }
        public float endWidth { get => _endWidth; set { _endWidth = value; widthCurve = AnimationCurve.Linear(0f, _startWidth, 1f, _endWidth); } }
        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Constant(0f, 1f, 1f);
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get => colorGradient.Evaluate(0f); set => colorGradient = TwoColors(value, endColor); }
        public Color endColor { get => colorGradient.Evaluate(1f); set => colorGradient = TwoColors(startColor, value); }
        public Gradient colorGradient { get; set; } = TwoColors(Color.white, Color.white);
        internal static Gradient TwoColors(Color a, Color b)
        {
            var g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(a, 0f), new GradientColorKey(b, 1f) }, new[] { new GradientAlphaKey(a.a, 0f), new GradientAlphaKey(b.a, 1f) });
            return g;
        }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public Vector2 textureScale { get; set; } = Vector2.one;
        public bool generateLightingData { get; set; }
        protected override Bounds LocalBounds
        {
            get
            {
                if (_positions.Length == 0) return base.LocalBounds;
                var b = new Bounds(_positions[0], Vector3.zero);
                foreach (var p in _positions) b.Encapsulate(p);
                return b;
            }
        }
        public override Bounds bounds => useWorldSpace ? LocalBounds : base.bounds;
    }

    public class TrailRenderer : Renderer
    {
        private float _startWidth = 1f, _endWidth = 1f;
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public bool autodestruct { get; set; }
        public float minVertexDistance { get; set; } = 0.1f;
        /// <summary>
        /// Nothing records the trail in this stub, so it always has zero positions and Clear does
        /// nothing. Unity adds points as the object moves.
        /// </summary>
        public int positionCount => 0;
        public float startWidth { get => _startWidth; set { _startWidth = value; widthCurve = AnimationCurve.Linear(0f, _startWidth, 1f, _endWidth); } }
        public float endWidth { get => _endWidth; set { _endWidth = value; widthCurve = AnimationCurve.Linear(0f, _startWidth, 1f, _endWidth); } }
        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Constant(0f, 1f, 1f);
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get => colorGradient.Evaluate(0f); set => colorGradient = LineRenderer.TwoColors(value, endColor); }
        public Color endColor { get => colorGradient.Evaluate(1f); set => colorGradient = LineRenderer.TwoColors(startColor, value); }
        public Gradient colorGradient { get; set; } = LineRenderer.TwoColors(Color.white, Color.white);
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public bool generateLightingData { get; set; }
        public void Clear() { }
    }
}
