using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Energy
{
    /// <summary>
    /// A line graph drawn as UI geometry: each series is a polyline in the graph's normalized
    /// space (0..1 on both axes), with arrows (a shaft and a head, for ΔH, B1 and B2) and an
    /// optional moving dot in its own colour (a negative position hides it).
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class EnergyGraph : MaskableGraphic
    {
        public class Series
        {
            public Color color = Color.white;
            public float width = 2f;
            public readonly List<Vector2> points = new List<Vector2>();
        }

        public class Arrow
        {
            public Vector2 from, to;
            public Color color = Color.white;
            public float width = 2.5f;
        }

        public readonly List<Series> series = new List<Series>();
        public readonly List<Arrow> arrows = new List<Arrow>();
        public Color dotColor = Color.white;
        public Vector2 dot = new Vector2(-1f, -1f);
        public float dotSize = 8f;

        public void Refresh() => SetVerticesDirty();

        // Sets a label (centre-anchored on the graph) at a normalized graph position.
        public void PinLabel(RectTransform t, Vector2 n, Vector2 offset) => t.anchoredPosition = ToLocal(n) + offset;

        // Normalized graph position to the panel's local coordinates.
        public Vector2 ToLocal(Vector2 n)
        {
            Rect r = rectTransform.rect;
            return new Vector2(r.xMin + n.x * r.width, r.yMin + n.y * r.height);
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            foreach (var s in series)
                for (int i = 1; i < s.points.Count; i++)
                    Segment(vh, ToLocal(s.points[i - 1]), ToLocal(s.points[i]), s.width, s.color);
            foreach (var a in arrows)
            {
                Vector2 p = ToLocal(a.from), q = ToLocal(a.to), d = q - p;
                if (d.sqrMagnitude < 1e-6f) continue;
                Vector2 u = d.normalized, n = new Vector2(-u.y, u.x), h = q - u * 10f;
                Segment(vh, p, h, a.width, a.color);
                Segment(vh, h + n * 6f, q, a.width, a.color);
                Segment(vh, h - n * 6f, q, a.width, a.color);
            }
            if (dot.x >= 0f && dot.y >= 0f)
            {
                Vector2 c = ToLocal(dot);
                Segment(vh, c - new Vector2(dotSize * 0.5f, 0f), c + new Vector2(dotSize * 0.5f, 0f), dotSize, dotColor);
            }
        }

        static void Segment(VertexHelper vh, Vector2 a, Vector2 b, float w, Color c)
        {
            Vector2 d = b - a;
            if (d.sqrMagnitude < 1e-6f) return;
            Vector2 n = new Vector2(-d.y, d.x).normalized * (w * 0.5f);
            int i = vh.currentVertCount;
            vh.AddVert(a - n, c, Vector4.zero);
            vh.AddVert(a + n, c, Vector4.zero);
            vh.AddVert(b + n, c, Vector4.zero);
            vh.AddVert(b - n, c, Vector4.zero);
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i + 2, i + 3, i);
        }
    }
}
