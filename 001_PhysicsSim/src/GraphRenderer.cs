/*
 * Draws a velocity–time graph as a UI mesh, with segments placed end to end along one time axis.
 * SetSegments copies the list, rounds the axis maxima up, marks the vertices dirty and repositions
 * the pooled tick-number labels. When the mesh is rebuilt, OnPopulateMesh recomputes the plot area
 * from the margins and emits the grid, then the axes, then each segment as a filled band, a line
 * and two end dots. DataToLocal is the one mapping from (time, velocity) to local rect
 * coordinates, and the mesh, the marker and the labels all use it. That shared mapping means all
 * three depend on the same _maxT, _maxV and cached plot area.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PhysicsSim
{
    /// <summary>
    /// procedural velocity–time graph drawn as one colour‑coded line per segment
    /// (OA + AB + BC), laid out left‑to‑right on a shared time axis.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class GraphRenderer : Graphic
    {
        // ---- layout (RectTransform) ----
        [Header("Layout RectTransform)")]
        public float marginLeft = 46f;
        /// <summary>
        /// Margins are subtracted from the rect to leave the plot area; they also need room for the
        /// numbers, which sit 16 units below and 20 units left of their ticks.
        /// </summary>
        public float marginBottom = 38f;
        public float marginTop = 16f;
        public float marginRight = 24f;

        // ---- colors ----
        [Header("Colors")]
        public Color axisColor = new Color(0.15f, 0.83f, 0.88f);    // axes + arrows
        public Color gridColor = new Color(0.07f, 0.2f, 0.37f);     // grid lines
        public Color colorOA = new Color(0.15f, 0.83f, 0.88f); // cyan  – accelerating
        public Color colorAB = new Color(0.2f, 0.88f, 0.54f);  // green – constant
        public Color colorBC = new Color(0.94f, 0.57f, 0.16f); // orange – decelerating

        // ---- line widths (pixels) ----
        [Header("Line widths (pixels)")]
        public float axisWidth = 2.4f;
        public float gridWidth = 1f;
        /// <summary>
        /// Also sizes the junction dots: the half-size is plotWidth × 1.3, so 4 gives a square 10.4
        /// units across.
        /// </summary>
        public float plotWidth = 4f;

        // ---- marker ----
        [Header("marker dot")]
        public RectTransform markerDot;

        // ---- axis numbers (x/y) ----
        public GameObject axisLabelPrefab;
        [Header("Axis number")]
        public bool  showAxisNumbers  = true;                               // outer tick numbers on each axis
        public float axisLabelFontSize = 14f;
        public Color axisLabelColor    = new Color(0.49f, 0.57f, 0.72f);
        /// <summary>
        /// Part of the label cache key, so toggling it forces the numbers to be laid out again.
        /// </summary>
        public bool  showUnits;                                             // append units s / m s^-1 (off for clean ints)

        // ---- state ----
        private readonly List<SegmentResult> _plot = new List<SegmentResult>();
        /// <summary>
        /// These defaults apply until segments arrive, and again whenever an empty list is set.
        /// </summary>
        private float _maxT = 16f;   // total journey time (seconds)
        private float _maxV = 20f;   // max velocity (m s^-1) for the plot scale
        private bool  _showABCLabels = true;

        // plot area in local rect space, refreshed by CacheRect()
        private float _x0;
        private float _y0;
        private float _plotW;
        private float _plotH;

        /// <summary>
        /// Every vertex shares this UV, so each shape shows only its vertex colour times one texel
        /// of the graphic's texture.
        /// </summary>
        private static readonly Vector2 UV = Vector2.zero;

        /// <summary>
        /// Order matters: the scale must be recalculated before RefreshAxisLabels, which reads
        /// _maxT and _maxV. A null list gives an empty graph with the default axes.
        /// </summary>
        public void SetSegments(List<SegmentResult> segments, bool showLabels = false)
        {
            _plot.Clear();
            if (segments != null) _plot.AddRange(segments);
            _showABCLabels = showLabels;
            RecalculateScale();
            SetVerticesDirty();
            RefreshAxisLabels();
        }

        /// <summary>
        /// The scale is not recalculated here, so the axes and numbers keep the last journey's
        /// range.
        /// </summary>
        public void Clear()
        {
            _plot.Clear();
            HideMarker();
            SetVerticesDirty();
            RefreshAxisLabels();
        }

        /// <summary>
        /// The value is neither clamped nor range-checked, so a point past _maxT or _maxV lands
        /// outside the plot area. The plot area used is the one from the last CacheRect call.
        /// </summary>
        public void SetMarker(float timeSeconds, float velocity)
        {
            if (markerDot == null) return;
            markerDot.gameObject.SetActive(true);
            var p = DataToLocal(timeSeconds, velocity);
            markerDot.anchoredPosition = p;
        }

        public void HideMarker()
        {
            if (markerDot != null) markerDot.gameObject.SetActive(false);
        }

        // Expose the time axis so the UI can align the play slider to it
        // without re‑deriving the plot scale.
        public float MaxTime     => _maxT;
        public float MaxVelocity => _maxV;

        // ------------------------------------------------------------------
        void RecalculateScale()
        {
            // U and V are both checked, so the peak can be a segment's start speed as well as its
            // end speed.
            float totalT = 0f, peakV = 0f;
            foreach (var seg in _plot)
            {
                totalT += seg.T;
                if (seg.U > peakV) peakV = seg.U;
                if (seg.V > peakV) peakV = seg.V;
            }
            // day 11/10/2026: Clean engineering-style axis maxima matching sheet rulings
            _maxT = totalT > 0f ? Mathf.Max(8f,  Mathf.Ceil(totalT / 2f) * 2f) : 16f;
            _maxV = peakV > 0f ? Mathf.Max(10f, Mathf.Ceil(peakV / 5f) * 5f) : 20f;
            

        }

        /// <summary>
        /// Must run before DataToLocal in any pass. If the margins exceed the rect, the width or
        /// height goes negative and the plot mirrors.
        /// </summary>
        void CacheRect()
        {
            var r = rectTransform.rect;
            _x0 = r.xMin + marginLeft;
            _y0 = r.yMin + marginBottom;
            _plotW = r.width - marginLeft - marginRight;
            _plotH = r.height - marginBottom - marginTop;
        }

        Vector2 DataToLocal(float t, float v)
        {
            // Linear scaling; the divisors cannot be zero because RecalculateScale keeps _maxT ≥ 8
            // and _maxV ≥ 10.
            float x = _x0 + (t / _maxT) * _plotW;
            float y = _y0 + (v / _maxV) * _plotH;
            return new Vector2(x, y);
        }

        // ------------------------------------------------------------------
        // day 11/10/2026: mesh + geometry
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // The mesh is rebuilt from scratch each time. Later shapes draw over earlier ones, so
            // the plot lines sit on top of the grid and axes.
            vh.Clear();
            CacheRect();

            DrawGrid(vh);
            DrawAxes(vh);
            DrawSegments(vh);
        }

        void DrawGrid(VertexHelper vh)
        {
            int timeStep = TimeStep();
            // Integer steps up to and including the maximum. With _maxT 14 the step is 2, giving 8
            // lines at 0, 2, …, 14.
            for (int t = 0; t <= _maxT; t += timeStep)
            {
                var aP = DataToLocal(t, 0f);
                var bP = DataToLocal(t, _maxV);
                AddLine(vh, aP, bP, gridWidth, gridColor);
            }

            int velStep = VelStep();
            for (int v = 0; v <= _maxV; v += velStep)
            {
                var aP = DataToLocal(0f, v);
                var bP = DataToLocal(_maxT, v);
                AddLine(vh, aP, bP, gridWidth, gridColor);
            }
        }

        // Sensible tick spacing shared by the drawn gridlines AND the outer
        // numeric labels so both machines track the same scale.
        int TimeStep() { return Mathf.Max(1, Mathf.RoundToInt(_maxT / 8f));  }
        /// <summary>
        /// At least 5 per division. _maxV 15 gives RoundToInt(3.75) = 4, which is raised to 5, so
        /// lines fall at 0, 5, 10, 15.
        /// </summary>
        int VelStep()  { return Mathf.Max(5, Mathf.RoundToInt(_maxV / 4f)); }

        void DrawAxes(VertexHelper vh)
        {
            var origin     = DataToLocal(0f, 0f);
            var timeAxis   = DataToLocal(_maxT, 0f);
            var velocityAx = DataToLocal(0f, _maxV);

            AddLine(vh, origin, timeAxis, axisWidth, axisColor);
            AddLine(vh, origin, velocityAx, axisWidth, axisColor);

            // Each arrowhead is 9 units long and 8 wide, with its tip exactly at the end of its
            // axis.
            const float arrow = 9f;
            Vector2 d = new Vector2(-arrow, 4f);
            AddTriangle(vh, timeAxis, timeAxis + d, timeAxis + new Vector2(-arrow, -4f), axisColor);
            AddTriangle(vh, velocityAx, velocityAx + new Vector2(-4f, -arrow), velocityAx + new Vector2(4f, -arrow), axisColor);
        }

        void DrawSegments(VertexHelper vh)
        {
            // Start times come only from the running sum of T, so segments are drawn in list order
            // whatever their Segment value. If one segment's U differs from the previous V, the
            // gap shows as a jump.
            float t0 = 0f;
            for (int i = 0; i < _plot.Count; i++)
            {
                var seg = _plot[i];
                Color col = ColorFor(seg.Segment);

                var pStart = DataToLocal(t0, seg.U);
                var pEnd = DataToLocal(t0 + seg.T, seg.V);
                var under0 = DataToLocal(t0, 0f);
                var under1 = DataToLocal(t0 + seg.T, 0f);

                // subtle under-graph fill for visual context
                Color fillColor = col;
                // A translucent trapezoid under each line; its area on the plot corresponds to the
                // segment's distance, (U+V)/2 × T.
                fillColor.a = 0.14f;
                AddQuad(vh, under0, pStart, pEnd, under1, fillColor);

                // main graph line
                AddLine(vh, pStart, pEnd, plotWidth, col);

                // small dots at junctions

                AddDot(vh, pStart, plotWidth * 1.3f, col);
                AddDot(vh, pEnd, plotWidth * 1.3f, col);

                t0 += seg.T;
            }
        }

        /// <summary>
        /// Any value other than OA or AB falls through to colorBC.
        /// </summary>
        Color ColorFor(Segment s) => s == Segment.OA ? colorOA
                                   : s == Segment.AB ? colorAB
                                   : colorBC;

        // ------------------------------------------------------------------
        // day 11/10/2026: drawing helpers
        // ------------------------------------------------------------------

        #region axis-number-pool
        // ----- axis-number pool (avoid per-frame GameObject churn) -----
        private readonly List<RectTransform> _labelPool = new List<RectTransform>();
        private int     _labelsUsed;
        /// <summary>
        /// NaN starts here because it never equals itself, so the first comparison fails.
        /// </summary>
        private Vector2 _labelAxes = new Vector2(float.NaN, float.NaN);
        private Vector2 _labelRectSize;
        private bool    _labelUnits;
        #endregion

        void RefreshAxisLabels()
        {
            if (!showAxisNumbers || axisLabelPrefab == null) { HideAllLabels(); return; }
            CacheRect();
            var axes = new Vector2(_maxT, _maxV);
            var size = new Vector2(_plotW, _plotH);
            // Relayout is skipped only when labels are already placed and the scale, plot size and
            // units flag are unchanged.
            if (_labelsUsed > 0 && axes == _labelAxes && size == _labelRectSize && showUnits == _labelUnits)
                return;                              // chace valid - no relayout

            _labelAxes = axes; _labelRectSize = size; _labelUnits = showUnits;
            // Resetting the count makes PlaceLabel reuse pooled objects from index 0.
            _labelsUsed = 0;

            int tStep = TimeStep(), vStep = VelStep();

            // time numbers under each tick on the TIME axis
            for (int t = 0; t <= _maxT; t += tStep)
            {
                Vector2 p = DataToLocal(t, 0f);
                string s = showUnits ? t.ToString() + "s" : t.ToString();
                PlaceLabel(s, new Vector2(p.x, p.y - 16f));
            }
            // velocity numbers left of each tick on the VELOCITY axis
            for (int v = 0; v <= _maxV; v += vStep)
            {
                Vector2 p = DataToLocal(0f, v);
                // The sup tags are TextMeshPro rich text, drawing the -1 as a superscript.
                string s = showUnits ? v.ToString() + "ms<sup>-1</sup>" : v.ToString();
                PlaceLabel(s, new Vector2(p.x - 20f, p.y));
            }
            // the origin 0 at corner
            Vector2 o = DataToLocal(0f, 0f);
            PlaceLabel("O", new Vector2(o.x - 18f, o.y - 16f));

            // hide any extra idle labels from a previous, wider graph
            for (int i = _labelsUsed; i < _labelPool.Count; i++) _labelPool[i].gameObject.SetActive(false);
        }

        void PlaceLabel(string text, Vector2 anchoredPos)
        {
            RectTransform rt;
            // The pool only grows, so a run with more ticks leaves extra objects for later reuse.
            if (_labelsUsed < _labelPool.Count) rt = _labelPool[_labelsUsed];
            else
            {
                var go = Instantiate(axisLabelPrefab, rectTransform);   // as a child of GraphPanel
                rt = go.GetComponent<RectTransform>();
                if (rt == null) rt = go.AddComponent<RectTransform>();
                _labelPool.Add(rt);
            }
            rt.gameObject.SetActive(true);
            // anchoredPosition is measured from the label's anchors, so these rect-space positions
            // line up only when the anchors sit at the graph's pivot.
            rt.anchoredPosition = anchoredPos;                          // CENTER anchor -> middle of cell

            var tmp = rt.GetComponent<TMP_Text>();
            if (tmp != null)
            {
                tmp.text = text; tmp.fontSize = axisLabelFontSize; tmp.color = axisLabelColor;
            }
            _labelsUsed++;
        }

        void HideAllLabels()
        {
            // A destroyed pooled label compares equal to null in Unity and is skipped.
            foreach (var rt in _labelPool) if (rt != null) rt.gameObject.SetActive(false);
            _labelsUsed = 0;
        }

        void AddLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            Vector2 dir = (b - a);
            // A zero-length line would have no direction to normalise, so it is dropped.
            if (dir.sqrMagnitude < 1e-6f) return;
            dir.Normalize();
            // Half-width offset perpendicular to the line. For a(0,0), b(10,0) and width 4, n =
            // (0,2), so the band spans y −2 to 2.
            Vector2 n = new Vector2(-dir.y, dir.x) * (width * 0.5f);

            // Indices are offset by the current count because every helper appends to the same
            // VertexHelper.
            int idx = vh.currentVertCount;
            vh.AddVert(a - n, col, UV);
            vh.AddVert(a + n, col, UV);
            vh.AddVert(b + n, col, UV);
            vh.AddVert(b - n, col, UV);
            vh.AddTriangle(idx, idx + 1, idx + 2);
            vh.AddTriangle(idx, idx + 2, idx + 3);
        }

        void AddQuad(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color col)
        {
            int idx = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddVert(d, col, UV);
            // Both triangles fan from a, which suits points given in order around a convex outline
            // such as the fill trapezoid.
            vh.AddTriangle(idx, idx + 1, idx + 2);
            vh.AddTriangle(idx, idx + 2, idx + 3);
        }

        void AddTriangle(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Color col)
        {
            int idx = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddTriangle(idx, idx + 1, idx + 2);
        }

        void AddDot(VertexHelper vh, Vector2 center, float radius, Color col)
        {
            // Draws a square, not a circle, with half-size equal to the radius.
            var r = new Vector2(radius, radius);
            AddQuad(vh, center + new Vector2(-r.x, -r.y),
                            center + new Vector2(-r.x,  r.y),
                            center + new Vector2( r.x,  r.y),
                            center + new Vector2( r.x, -r.y), col);
        }
    }
}
