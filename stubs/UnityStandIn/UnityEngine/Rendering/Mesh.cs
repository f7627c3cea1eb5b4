// Stand-in for UnityEngine (core module): Mesh and MeshFilter. A mesh keeps its vertex data; RecalculateNormals and
// RecalculateBounds really compute normals and bounds. Nothing is uploaded or drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        private Vector4[] _tangents = new Vector4[0];
        private Color[] _colors = new Color[0];
        private readonly List<Vector2>[] _uvs = { new List<Vector2>(), new List<Vector2>(), new List<Vector2>(), new List<Vector2>() };
        private readonly List<int[]> _subMeshes = new List<int[]> { new int[0] };

        internal MeshFilter owner;
        public Mesh() { }
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get; set; }
        public int subMeshCount
        {
            get => _subMeshes.Count;
            set
            {
                while (_subMeshes.Count < value) _subMeshes.Add(new int[0]);
                if (value < _subMeshes.Count) _subMeshes.RemoveRange(value, _subMeshes.Count - value);
            }
        }
        /// <summary>
        /// A fixed value: every mesh here can be read. In Unity it is false for a mesh whose CPU
        /// data is not kept.
        /// </summary>
        public bool isReadable => true;
        public int blendShapeCount => 0;

        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        public Vector4[] tangents { get => (Vector4[])_tangents.Clone(); set => _tangents = value != null ? (Vector4[])value.Clone() : new Vector4[0]; }
        public Color[] colors { get => (Color[])_colors.Clone(); set => _colors = value != null ? (Color[])value.Clone() : new Color[0]; }
        public Color32[] colors32 { get => _colors.Select(c => (Color32)c).ToArray(); set => _colors = value != null ? value.Select(c => (Color)c).ToArray() : new Color[0]; }
        public Vector2[] uv { get => _uvs[0].ToArray(); set => SetUVs(0, value); }
        public int[] triangles
        {
            get => _subMeshes.SelectMany(s => s).ToArray();
            // The indices are not checked here: ones that point past the vertices, or a count that
            // is not a multiple of 3, are kept as given. Unity reports an error and does not take
            // them.
            set { subMeshCount = 1; _subMeshes[0] = value != null ? (int[])value.Clone() : new int[0]; if (value != null && value.Length > 0) RecalculateBounds(); }
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;
        /// <summary>
        /// Only UV channels 0 to 3 exist in this stub, so channels 4 to 7 throw an index error, as
        /// does the array overload below. Unity accepts channels 0 to 7.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { _uvs[channel].Clear(); if (uvs != null) _uvs[channel].AddRange(uvs); }
        public void SetUVs(int channel, Vector2[] uvs) { _uvs[channel].Clear(); if (uvs != null) _uvs[channel].AddRange(uvs); }
        public void SetTriangles(List<int> inTriangles, int submesh) => SetTriangles(inTriangles.ToArray(), submesh);
        public void SetTriangles(List<int> inTriangles, int submesh, bool calculateBounds) => SetTriangles(inTriangles.ToArray(), submesh, calculateBounds);
        public void SetTriangles(int[] inTriangles, int submesh) => SetTriangles(inTriangles, submesh, true);
        public void SetTriangles(int[] inTriangles, int submesh, bool calculateBounds)
        {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            _subMeshes[submesh] = inTriangles != null ? (int[])inTriangles.Clone() : new int[0];
            if (calculateBounds) RecalculateBounds();
        }

        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            _vertices = new Vector3[0]; _normals = new Vector3[0]; _tangents = new Vector4[0]; _colors = new Color[0];
            foreach (var u in _uvs) u.Clear();
            subMeshCount = 1; _subMeshes[0] = new int[0];
            bounds = default;
        }
        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (var v in _vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            var b = new Bounds(); b.SetMinMax(min, max); bounds = b;
        }
        // Area-weighted face normals summed on each vertex of each triangle, then normalized.
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            foreach (var t in _subMeshes)
            {
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    var face = Vector3.Cross(_vertices[t[i + 1]] - _vertices[t[i]], _vertices[t[i + 2]] - _vertices[t[i]]);
                    n[t[i]] += face; n[t[i + 1]] += face; n[t[i + 2]] += face;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }
        /// <summary>
        /// An empty body: the tangents stay as they were last set. Unity computes them from the
        /// normals and the first UV channel.
        /// </summary>
        public void RecalculateTangents() { }

        // The meshes of GameObject.CreatePrimitive, at Unity's sizes: a unit cube and quad, a 10x10 plane, a sphere of
        // diameter 1, a cylinder and a capsule of diameter 1 and height 2.
        internal static Mesh Primitive(PrimitiveType type)
        {
            var v = new List<Vector3>(); var t = new List<int>();
            void Quad(Vector3 c, Vector3 u, Vector3 w, int n)
            {
                int s = v.Count;
                for (int j = 0; j <= n; j++) for (int i = 0; i <= n; i++) v.Add(c + u * ((float)i / n - 0.5f) + w * ((float)j / n - 0.5f));
                for (int j = 0; j < n; j++) for (int i = 0; i < n; i++)
                {
                    int a = s + j * (n + 1) + i;
                    t.AddRange(new[] { a, a + n + 1, a + 1, a + 1, a + n + 1, a + n + 2 });
                }
            }
            // A surface of revolution about Y through the (radius, height) points of a profile, top to bottom.
            void Lathe(List<Vector2> profile, int segments)
            {
                int s = v.Count;
                foreach (var p in profile)
                    for (int i = 0; i <= segments; i++) { float a = i * 2f * Mathf.PI / segments; v.Add(new Vector3(p.x * Mathf.Cos(a), p.y, p.x * Mathf.Sin(a))); }
                for (int j = 0; j + 1 < profile.Count; j++) for (int i = 0; i < segments; i++)
                {
                    int a = s + j * (segments + 1) + i, b = a + segments + 1;
                    t.AddRange(new[] { a, a + 1, b, a + 1, b + 1, b });
                }
            }
            var prof = new List<Vector2>();
            switch (type)
            {
                case PrimitiveType.Cube:
                    foreach (var d in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                    {
                        var u = Vector3.Cross(d, Mathf.Abs(d.y) > 0.5f ? Vector3.forward : Vector3.up);
                        Quad(d * 0.5f, u, Vector3.Cross(u, d), 1);
                    }
                    break;
                case PrimitiveType.Plane: Quad(Vector3.zero, Vector3.right * 10f, Vector3.forward * 10f, 10); break;
                case PrimitiveType.Quad: Quad(Vector3.zero, Vector3.right, Vector3.up, 1); break;
                case PrimitiveType.Sphere:
                    for (int j = 0; j <= 16; j++) { float a = j * Mathf.PI / 16; prof.Add(new Vector2(0.5f * Mathf.Sin(a), 0.5f * Mathf.Cos(a))); }
                    Lathe(prof, 24); break;
                case PrimitiveType.Capsule:
                    for (int j = 0; j <= 8; j++) { float a = j * Mathf.PI / 16; prof.Add(new Vector2(0.5f * Mathf.Sin(a), 0.5f + 0.5f * Mathf.Cos(a))); }
                    for (int j = 8; j <= 16; j++) { float a = j * Mathf.PI / 16; prof.Add(new Vector2(0.5f * Mathf.Sin(a), -0.5f + 0.5f * Mathf.Cos(a))); }
                    Lathe(prof, 24); break;
                default:
                    prof.AddRange(new[] { new Vector2(0f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, -1f), new Vector2(0f, -1f) });
                    Lathe(prof, 24); break;
            }
            var m = new Mesh { name = type.ToString() };
            // The stub's primitives get no UVs, and tangents, which RecalculateTangents leaves
            // alone, stay empty. Unity's primitive meshes carry texture coordinates and tangents.
            m.SetVertices(v); m.SetTriangles(t, 0); m.RecalculateNormals();
            return m;
        }

        internal static Mesh Copy(Mesh m, MeshFilter owner)
        {
            var c = new Mesh { name = m.name + " Instance", owner = owner, indexFormat = m.indexFormat, bounds = m.bounds, _vertices = m._vertices, _normals = m._normals, _tangents = m._tangents, _colors = m._colors };
            for (int i = 0; i < m._uvs.Length; i++) c._uvs[i].AddRange(m._uvs[i]);
            c.subMeshCount = m.subMeshCount;
            for (int i = 0; i < m._subMeshes.Count; i++) c._subMeshes[i] = m._subMeshes[i];
            return c;
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh _mesh;
        public Mesh sharedMesh { get => _mesh; set => _mesh = value; }
        // Unity's instance-on-read: the first read of .mesh gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (_mesh == null) _mesh = new Mesh { owner = this };
                else if (_mesh.owner != this) _mesh = Mesh.Copy(_mesh, this);
                return _mesh;
            }
            set { _mesh = value; if (value != null) value.owner = this; }
        }
    }
}
