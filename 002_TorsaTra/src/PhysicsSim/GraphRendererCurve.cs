using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PhysicsSim
{
    /// <summary>
    /// Self-drawing velocity-time / distance-time graph, drawn entirely through the
    /// Graphic.OnPopulateMesh API so we never ship a Texture2D or PNG. Points are fed
    /// in local units (time, speed or distance) and mapped into pixel space against
    /// the axis ranges.
    ///
    /// Axis ranges are computed at SetSegments-time from the total duration and the
    /// largest plotted value, with a floor so short runs still produce a readable
    /// frame instead of collapsing into the corner.
    ///
    /// An optional marker dot can be placed on the plotted curve.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class GraphRendererCurve : Graphic
    {
        // ---- inspector config ---------------------------------------------------

        [Header("Layout (pixels, inside this RectTransform)")]
        public float marginLeft = 46f;
        public float marginBottom = 38f;
        public float marginTop = 16f;
        public float marginRight = 24f;

        [Header("Colors")]
        public Color axisColor = new Color(0.15f, 0.83f, 0.88f);   // accent cyan
        public Color gridColor = new Color(0.07f, 0.20f, 0.37f);   // grid blue
        public Color colorOA = new Color(0.15f, 0.83f, 0.88f);
        public Color colorAB = new Color(0.20f, 0.88f, 0.54f);
        public Color colorBC = new Color(0.94f, 0.57f, 0.16f);

        [Header("Line widths (pixels)")]
        public float axisWidth = 2.4f;
        public float gridWidth = 1.0f;
        public float plotWidth = 4.0f;
        public bool plotDistance;
        public Color curveColor = new Color(1f, 0.55f, 0.26f);

        [Range(4, 64)]
        public int curveSteps = 24;

        // ---- marker dot ---------------------------------------------------------

        [Header("Optional marker dot")]
        public RectTransform markerDot;

        // ---- state --------------------------------------------------------------

        readonly List<SegmentResult> _plot = new List<SegmentResult>();
        float _maxT = 16f;
        float _maxV = 20f;
        bool _showABCLabels = true;

        // Cached geometry, computed once per OnPopulateMesh pass so DataToLocal
        // (called many times per pass) doesn't re-fetch rect.rect / marginX.
        float _x0;
        float _y0;
        float _plotW;
        float _plotH;
        /// <summary>
        /// Every vertex uses the same UV, so the whole mesh is tinted by vertex colour alone.
        /// </summary>
        static readonly Vector2 UV = Vector2.zero;

        // ---- axis label pool ----------------------------------------------------

        [Header("Axis number labels")]
        public bool showAxisNumbers = true;
        public GameObject axisLabelPrefab;
        public bool showUnits;
        public float axisLabelFontSize = 14f;
        public Color axisLabelColor = new Color(0.49f, 0.57f, 0.72f); // muted

        readonly List<RectTransform> _labelPool = new List<RectTransform>();
        int _labelsUsed;

        public void SetSegments(List<SegmentResult> segments, bool showLabels)
        {
            _plot.Clear();
            if (segments != null)
            {
                // The entries are copied into the plot's own list, so later changes to the
                // caller's list do not alter the graph until SetSegments is called again.
                _plot.AddRange(segments);
            }

            _showABCLabels = showLabels;
            RecalculateScale();
            SetVerticesDirty();
            RefreshAxisLabels();
        }

        public void Clear()
        {
            _plot.Clear();
            // Clear keeps _maxT and _maxV, so the empty frame keeps its last scale.
            HideMarker();
            SetVerticesDirty();
            RefreshAxisLabels();
        }

        /// <summary>
        /// Moves the optional data marker dot to an arbitrary (time, value) point.
        /// Value is speed for the velocity graph, cumulative distance for the distance graph.
        /// </summary>
        public void SetMarker(float xTime, float yValue)
        {
            if (markerDot == null) return;
            markerDot.gameObject.SetActive(true);
            // Uses the geometry cached by the most recent mesh pass or label refresh, so the dot
            // follows the axes as last drawn.
            markerDot.anchoredPosition = DataToLocal(xTime, yValue);
        }

        /// <summary>
        /// Convenience overload: samples the plot itself at the given time, for both
        /// velocity plotting and cumulative distance plotting.
        /// </summary>
        public void SetMarkerAtTime(float t) => SetMarker(t, PlottedValueAtTime(t));

        public void HideMarker()
        {
            if (markerDot != null) markerDot.gameObject.SetActive(false);
        }

        public float MaxTime => _maxT;
        public float MaxVelocity => _maxV;

        // ---- scale --------------------------------------------------------------

        void RecalculateScale()
        {
            float totalT = 0f;
            float maxV = 0f;
            float cumulativeDistance = 0f;
            float maxDistance = 0f;
            foreach (SegmentResult seg in _plot)
            {
                totalT += seg.T;
                if (seg.U > maxV) maxV = seg.U;
                if (seg.V > maxV) maxV = seg.V;
                // Under constant acceleration the distance is the trapezoid area (U + V) / 2 * T.
                // This is the same value DrawDistanceCurve reaches at the end of each segment.
                cumulativeDistance += (seg.U + seg.V) * 0.5f * seg.T;
                if (cumulativeDistance > maxDistance) maxDistance = cumulativeDistance;
            }

            // Floor of 8s keeps short runs readable.
            _maxT = totalT > 0f ? Mathf.Max(8f, Mathf.Ceil(totalT / 2f) * 2f) : 16f;
            // Distance rounds up to a multiple of 10 and speed to a multiple of 5, each with a
            // floor of 10. For example, a top speed of 13 gives 15, and 47 m gives 50. This reads
            // plotDistance now, so toggling plotDistance later needs another SetSegments call to
            // rescale.
            _maxV = plotDistance
                ? (maxDistance > 0f ? Mathf.Max(10f, Mathf.Ceil(maxDistance / 10f) * 10f) : 20f)
                : (maxV > 0f ? Mathf.Max(10f, Mathf.Ceil(maxV / 5f) * 5f) : 20f);
        }

        void CacheRect()
        {
            Rect rect = rectTransform.rect;
            _x0 = rect.xMin + marginLeft;
            _y0 = rect.yMin + marginBottom;
            _plotW = rect.width - marginLeft - marginRight;
            _plotH = rect.height - marginBottom - marginTop;
        }

        /// <summary>
        /// Maps data units to local pixels linearly. For example, with _maxT 16 and a 320 px plot
        /// width, t = 4 lands 80 px right of _x0.
        /// </summary>
        Vector2 DataToLocal(float t, float v)
        {
            float x = _x0 + (t / _maxT) * _plotW;
            float y = _y0 + (v / _maxV) * _plotH;
            return new Vector2(x, y);
        }

        // ---- mesh ---------------------------------------------------------------

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Graphic reuses the same VertexHelper, so old geometry must go before anything is
            // drawn. Draw order is back to front: grid, then axes, then the plot.
            vh.Clear();
            CacheRect();

            DrawGrid(vh);
            DrawAxes(vh);

            if (plotDistance)
            {
                DrawDistanceCurve(vh);
            }
            else
            {
                DrawSegments(vh);
            }
        }

        void DrawGrid(VertexHelper vh)
        {
            int timeStep = TimeStep();
            for (int t = 0; t <= _maxT; t += timeStep)
            {
                AddLine(vh, DataToLocal(t, 0f), DataToLocal(t, _maxV), gridWidth, gridColor);
            }

            int velStep = VelStep();
            for (int v = 0; v <= _maxV; v += velStep)
            {
                AddLine(vh, DataToLocal(0f, v), DataToLocal(_maxT, v), gridWidth, gridColor);
            }
        }

        /// <summary>
        /// Aims for about eight time divisions. For example, _maxT 16 gives a step of 2, and 8
        /// gives 1. The floor of 1 stops the grid loop from stepping by 0 and never ending.
        /// </summary>
        int TimeStep() => Mathf.Max(1, Mathf.RoundToInt(_maxT * (1.0f / 8f)));
        /// <summary>
        /// Aims for about four divisions, never finer than 5 units. For example, _maxV 40 gives 10,
        /// and 15 gives Round(3.75) = 4, raised to 5.
        /// </summary>
        int VelStep() => Mathf.Max(5, Mathf.RoundToInt(_maxV * (1.0f / 4f)));

        void DrawAxes(VertexHelper vh)
        {
            Vector2 origin = DataToLocal(0f, 0f);
            Vector2 xEnd = DataToLocal(_maxT, 0f);
            Vector2 yEnd = DataToLocal(0f, _maxV);

            AddLine(vh, origin, xEnd, axisWidth, axisColor);
            AddLine(vh, origin, yEnd, axisWidth, axisColor);

            // Arrowheads: small triangles at the axis tips, pointing outward.
            AddTriangle(vh, xEnd, xEnd + new Vector2(-9f, 4f), xEnd + new Vector2(-9f, -4f), axisColor);
            AddTriangle(vh, yEnd, yEnd + new Vector2(-4f, -9f), yEnd + new Vector2(4f, -9f), axisColor);
        }

        /// <summary>
        /// Distance-time plot: each segment is treated as constant acceleration from
        /// speed U to speed V over time T, so its distance is a parabola. We walk each
        /// segment from its cumulative starting distance and tessellate the parabola
        /// into straight sub-strips for a smooth consecutive curve.
        /// </summary>
        void DrawDistanceCurve(VertexHelper vh)
        {
            // At least 2 sub-strips per segment, even if curveSteps is set below its Range in
            // code.
            int steps = Mathf.Max(2, curveSteps);
            Color line = curveColor;
            Color fill = line;
            fill.a = 0.14f;

            float tOffset = 0f;
            float dOffset = 0f;
            foreach (SegmentResult seg in _plot)
            {
                // A zero-length segment gets no acceleration instead of dividing by zero. It adds
                // no time or distance.
                float a = seg.T > 1e-6f ? (seg.V - seg.U) / seg.T : 0f;
                Vector2 prevP = DataToLocal(tOffset, dOffset);
                for (int s = 1; s <= steps; s++)
                {
                    float tau = seg.T * s / steps;
                    float dLocal = dOffset + seg.U * tau + 0.5f * a * tau * tau;
                    float tNow = tOffset + tau;

                    Vector2 p = DataToLocal(tNow, dLocal);
                    // Left edge of this sub-strip, taken on the time axis, so each fill strip
                    // spans one step from the curve down to zero.
                    Vector2 pBaseL = DataToLocal(tOffset + seg.T * (s - 1) / steps, 0f);
                    Vector2 pBaseR = DataToLocal(tNow, 0f);

                    AddQuad(vh, pBaseL, prevP, p, pBaseR, fill);
                    AddLine(vh, prevP, p, plotWidth, line);
                    prevP = p;
                }
                // This is the closed-form distance at tau = T, so the next segment starts exactly
                // where the last sub-strip ended and the curve has no jumps.
                dOffset += seg.U * seg.T + 0.5f * a * seg.T * seg.T;
                tOffset += seg.T;
            }
        }

        /// <summary>
        /// The graphed quantity at plot-local time <paramref name="t"/>: speed on the
        /// velocity-time graph, or cumulative distance on the distance-time graph.
        /// The trailing segment holds its end value so callers near the very end
        /// still get a finite reading.
        /// </summary>
        /// <param name="t">Time in seconds since the start of this plot's own schedule.</param>
        public float PlottedValueAtTime(float t)
        {
            float tStart = 0f;
            float dStart = 0f;
            for (int i = 0; i < _plot.Count; i++)
            {
                SegmentResult seg = _plot[i];
                float a = seg.T > 1e-6f ? (seg.V - seg.U) / seg.T : 0f;
                bool last = i == _plot.Count - 1;

                // The last segment also catches any time past the end. Tau is clamped there, so
                // the reading holds the final value. A negative time clamps to the start of the
                // first segment.
                if (t <= tStart + seg.T || last)
                {
                    float tau = Mathf.Clamp(t - tStart, 0f, seg.T);
                    if (!plotDistance) return seg.U + a * tau;

                    return dStart + seg.U * tau + 0.5f * a * tau * tau;
                }

                dStart += seg.U * seg.T + 0.5f * a * seg.T * seg.T;
                tStart += seg.T;
            }

            // Only reached when the plot is empty, and then both graphs read 0.
            return plotDistance ? dStart : 0f;
        }

        void DrawSegments(VertexHelper vh)
        {
            float tOffset = 0f;
            for (int i = 0; i < _plot.Count; i++)
            {
                SegmentResult seg = _plot[i];
                Color line = ColorFor(seg.Segment);

                Vector2 pStart = DataToLocal(tOffset, seg.U);
                Vector2 pEnd = DataToLocal(tOffset + seg.T, seg.V);
                Vector2 pBaseL = DataToLocal(tOffset, 0f);
                Vector2 pBaseR = DataToLocal(tOffset + seg.T, 0f);

                // Translucent fill under the segment, drawn first so lines/dots sit on top.
                Color fill = line;
                fill.a = 0.14f;
                AddQuad(vh, pBaseL, pStart, pEnd, pBaseR, fill);

                AddLine(vh, pStart, pEnd, plotWidth, line);
                // Dots at both segment endpoints make the transitions read as distinct steps.
                AddDot(vh, pStart, plotWidth * 1.3f, line);
                AddDot(vh, pEnd, plotWidth * 1.3f, line);

                tOffset += seg.T;
            }
        }

        Color ColorFor(Segment seg)
        {
            switch (seg)
            {
                case Segment.OA: return colorOA;
                case Segment.AB: return colorAB;
                // Any segment other than OA or AB takes the BC colour.
                default: return colorBC;
            }
        }

        // ---- axis labels --------------------------------------------------------

        /// <summary>
        /// Places the tick number labels along both axes plus the origin "O" label,
        /// reusing pooled label instances and hiding any left over from a previous pass.
        /// </summary>
        void RefreshAxisLabels()
        {
            if (!showAxisNumbers || axisLabelPrefab == null)
            {
                HideAllLabels();
                return;
            }

            // Labels can be placed before any mesh pass has run, so the rect is cached here too. A
            // resize alone does not move the labels; they move only on the next SetSegments or
            // Clear.
            CacheRect();
            _labelsUsed = 0;

            int timeStep = TimeStep();
            for (int t = 0; t <= _maxT; t += timeStep)
            {
                Vector2 p = DataToLocal(t, 0f);
                string text = showUnits ? t + "s" : t.ToString();
                PlaceLabel(text, new Vector2(p.x, p.y - 16f));
            }

            int velStep = VelStep();
            for (int v = 0; v <= _maxV; v += velStep)
            {
                Vector2 p = DataToLocal(0f, v);
                // The speed unit uses TextMeshPro rich-text superscript, so it only renders as
                // intended on a TMP label.
                string unit = plotDistance ? "m" : "ms<sup>-1</sup>";
                string text = showUnits ? v + unit : v.ToString();
                PlaceLabel(text, new Vector2(p.x - 20f, p.y));
            }

            Vector2 o = DataToLocal(0f, 0f);
            // The origin gets "O" offset down and left, so it sits apart from the "0" tick labels
            // on both axes.
            PlaceLabel("O", new Vector2(o.x - 18f, o.y - 16f));

            // Pool entries beyond this pass stay alive but hidden, ready for reuse by a later pass
            // with more ticks.
            for (int i = _labelsUsed; i < _labelPool.Count; i++)
            {
                _labelPool[i].gameObject.SetActive(false);
            }
        }

        void PlaceLabel(string text, Vector2 anchoredPos)
        {
            RectTransform rt;
            if (_labelsUsed < _labelPool.Count)
            {
                rt = _labelPool[_labelsUsed];
            }
            else
            {
                // Pooled labels are parented under this graph, so anchoredPosition is in the same
                // local space as the mesh.
                GameObject go = Instantiate(axisLabelPrefab, rectTransform);
                // Adds a RectTransform if the prefab has none, so positioning still works. Text is
                // only set when a TMP_Text is present.
                rt = go.GetComponent<RectTransform>();
                if (rt == null)
                {
                    rt = go.AddComponent<RectTransform>();
                }
                _labelPool.Add(rt);
            }

            rt.gameObject.SetActive(true);
            rt.anchoredPosition = anchoredPos;

            var tmp = rt.GetComponent<TMPro.TMP_Text>();
            if (tmp != null)
            {
                tmp.text = text;
                tmp.fontSize = axisLabelFontSize;
                tmp.color = axisLabelColor;
            }

            _labelsUsed++;
        }

        void HideAllLabels()
        {
            foreach (RectTransform rt in _labelPool)
            {
                if (rt != null) rt.gameObject.SetActive(false);
            }
            _labelsUsed = 0;
        }

        // ---- low-level vertex helpers ------------------------------------------

        /// <summary>Quad segment: offsets about the perpendicular by half-width, 4 verts, 2 tris.</summary>
        void AddLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            Vector2 dir = b - a;
            // Zero-length lines have no direction to normalise, so they add no vertices.
            if (dir.sqrMagnitude < 1e-6f) return;
            dir.Normalize();
            Vector2 perp = new Vector2(-dir.y, dir.x) * (width * 0.5f);

            int start = vh.currentVertCount;
            vh.AddVert(a - perp, col, UV);
            vh.AddVert(a + perp, col, UV);
            vh.AddVert(b + perp, col, UV);
            vh.AddVert(b - perp, col, UV);
            // Both triangles share vertex "start" and use the same winding as AddQuad.
            vh.AddTriangle(start, start + 1, start + 2);
            vh.AddTriangle(start, start + 2, start + 3);
        }

        void AddQuad(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color col)
        {
            int start = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddVert(d, col, UV);
            vh.AddTriangle(start, start + 1, start + 2);
            vh.AddTriangle(start, start + 2, start + 3);
        }

        void AddTriangle(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Color col)
        {
            int start = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddTriangle(start, start + 1, start + 2);
        }

        void AddDot(VertexHelper vh, Vector2 center, float radius, Color col)
        {
            // Small axis-aligned square reads as a marker without needing a sprite.
            Vector2 r = new Vector2(radius, radius);
            AddQuad(vh,
                center + new Vector2(-r.x, -r.y),
                center + new Vector2(-r.x, r.y),
                center + new Vector2(r.x, r.y),
                center + new Vector2(r.x, -r.y),
                col);
        }
    }
}
