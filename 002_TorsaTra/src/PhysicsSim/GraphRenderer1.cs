/*
 * Plots a temperature-versus-time curve as a UI mesh, building the grid, axes, coloured curve
 * segments and optional fill in pixel space inside this RectTransform, plus pooled TextMeshPro
 * axis-number labels. Callers feed data through PlotPoint, which stores points in data units,
 * marks vertices dirty so Unity later calls OnPopulateMesh, and moves the marker. Every drawing
 * pass and marker or label placement calls CacheRect first, so DataToLocal always maps with the
 * current rect size. Labels are rebuilt on Start, on reset or clear, when maxTime changes, and
 * when the rect resizes. The label pool only grows, and spare entries are deactivated.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PhysicsSim
{
    /// <summary>
    /// ROUND MODE (Temperature vs Time) graph renderer — GraphRenderer1.
    ///
    /// Draws the Temperature vs Time graph natively through Unity's UI
    /// mesh system.
    /// 
    /// SETUP (Inspector):
    /// 1. Create an empty child anchored to the region the graph should occupy.
    /// 2. Add component CanvasRenderer, then attach this script.
    /// 3. Assign markerDot if you want a live cursor (optional).
    ///    margin* + minTemp/maxTemp/maxTime describe where the grid and axes sit
    ///    inside your panel, in pixels, relative to this RectTransform's bottom-left.
    /// </summary>
     
    [RequireComponent(typeof(CanvasRenderer))]
    public class GraphRenderer1 : Graphic
    {
        #region Inspector

        /// <summary>
        /// Margins carve the plot area out of the rect. For example, a 400x300 rect with these
        /// defaults leaves a plot 400-46-24=330 pixels wide and 300-38-16=246 pixels high.
        /// </summary>
        [Header("Layout (pixels, inside this RectTransform)")]
        public float marginLeft = 46f;
        public float marginBottom = 38f;
        public float marginTop = 16f;
        public float marginRight = 24f;

        /// <summary>
        /// DataToLocal divides by maxTemp-minTemp and by maxTime, so the two temperatures must
        /// differ and maxTime must be positive.
        /// </summary>
        [Header("Data range")]
        public float minTemp = -20f;      // Celsius shown at the bottom of the plot
        public float maxTemp = 120f;      // Celsius shown at the top of the plot
        public float maxTime = 40f;       // seconds shown along the horizontal axis
        /// <summary>
        /// A PlotPoint call that arrives sooner than this after the last stored point overwrites
        /// that point instead of appending a new one.
        /// </summary>
        [Tooltip("How frequently the graph plots a new permanent path point")]
        public float sampleInterval = 0.05f;

        [Header("Colors")]
        public Color axisColor = new Color(0.15f, 0.83f, 0.88f);
        public Color gridColor = new Color(0.07f, 0.20f, 0.37f);
        public Color heatingColor = new Color(0.97f, 0.45f, 0.28f);   // orange-red
        public Color coolingColor = new Color(0.35f, 0.66f, 1.00f);   // blue
        public Color plateauColor  = new Color(1.00f, 0.82f, 0.28f);  // yellow
        /// <summary>
        /// Used for the emphasised 0 and 100 grid lines, while plateauColor colours flat curve
        /// segments.
        /// </summary>
        public Color plateauLine  = new Color(1.00f, 0.82f, 0.28f, 0.45f);
        public bool  fillUnderCurve = true;

        [Header("Line widths (pixels)")]
        public float axisWidth = 2.4f;
        public float gridWidth = 1.0f;
        public float plotWidth = 4.0f;
        /// <summary>
        /// A segment whose temperature change is below this many degrees is drawn in plateauColor
        /// instead of the heating or cooling colour.
        /// </summary>
        public float flatThreshold = 0.35f; // deg C

        [Header("Optional marker dot")]
        public RectTransform markerDot;

        [Header("Axis number labels")]
        public bool showAxisNumbers = true;
        /// <summary>
        /// PlaceLabel sets text only if a TMP_Text sits on the instantiated root object, and it
        /// adds a RectTransform if one is missing.
        /// </summary>
        public GameObject axisLabelPrefab;     // child only: RectTransform + TextMeshPro
        public float axisLabelFontSize = 14f;
        public Color axisLabelColor = new Color(0.49f, 0.57f, 0.72f);
        #endregion

        #region Runtime state

        /// <summary>
        /// Holds (time, temp) in data units rather than pixels, so a resize or a range change only
        /// needs a redraw.
        /// </summary>
        private readonly List<Vector2> _points = new List<Vector2>();
        private readonly List<RectTransform> _labelPool = new List<RectTransform>();
        private bool  _heating = true;
        /// <summary>
        /// Starts at -1 so it never matches a real maxTime before the first label build.
        /// </summary>
        private float _lastLabeledMaxTime = -1f;
        /// <summary>
        /// Starts at -1 so the first point at time 0 is always stored, because 0-(-1)=1 is at least
        /// the default 0.05 interval.
        /// </summary>
        private float _lastPlotTime = -1f;

        // Cached pixel mapping (recomputed by CacheRect)
        private float _x0, _y0, _plotW, _plotH;

        // Label pool bookkeeping
        private int _labelsUsed;

        #endregion

        #region Lifecycle

        protected override void OnEnable()
        {
            base.OnEnable();

            // The graph does not intercept pointer events meant for UI underneath it.
            raycastTarget = false;
            color = Color.white;
        }

        private void Start()
        {
            // Builds labels once after enable, using whatever rect size layout has produced by
            // then.
            RefreshAxisLabels();
        }
  
        #endregion

        #region Public API (drop-in for GraphRenderer)

        /// <summary>
        /// Clears the graph and sets the phase color/direction for the new path.
        /// </summary>
        public void ResetGraph(bool isHeating)
        {
            // _heating is read for every segment at draw time, so the direction set here colours
            // the whole new path.
            _points.Clear();
            _heating = isHeating;
            _lastPlotTime = -1f;
            HideMarker();
            SetVerticesDirty();
            RefreshAxisLabels();
        }

        /// <summary>Appends a (time, temp) point and refreshes the mesh + marker.</summary>
        public void PlotPoint(float time, float temp)
        {
            // Temperatures outside the range are stored clamped, so the curve cannot leave the
            // plot vertically.
            temp = Mathf.Clamp(temp, minTemp, maxTemp);
            if (time > maxTime)
            {
                // Auto-expand the horizontal range if the result went longer than expected
                maxTime = Mathf.Ceil(time / 8f) * 8f;   // round up to a tidy number
            }

            // Throttles storage. With interval 0.05, calls at 1.00, 1.02 and 1.06 store a point at
            // 1.00, overwrite it with 1.02, then append 1.06, because 1.06-1.00 is at least 0.05.
            if (time - _lastPlotTime >= sampleInterval)
            {
                _points.Add(new Vector2(time, temp));
                _lastPlotTime = time;
            }
            else if (_points.Count > 0)
            {
                // Between samples the last point follows the live value, so the tip stays current
                // without growing the list.
                _points[_points.Count - 1] = new Vector2(time, temp);
            }
 
            SetVerticesDirty();
            SetMarker(time, temp);
   
            // Labels are rebuilt only when the time range actually changed, for example after the
            // auto-expansion above.
            if (!Mathf.Approximately(maxTime, _lastLabeledMaxTime))
            {
                RefreshAxisLabels();
            }
        }

        /// <summary>Clears data and hides the marker without changing direction.</summary>
        public void Clear()
        {
            _points.Clear();
            _lastPlotTime = -1f;
            HideMarker();
            SetVerticesDirty();
            RefreshAxisLabels();
        }

        /// <summary>Moves the optional marker dot to a (time, temp) point.</summary>
        public void SetMarker(float timeSeconds, float temp)
        {
            if (markerDot == null) return;
            // The marker can be placed before any OnPopulateMesh has run or right after a resize,
            // so the mapping is refreshed here.
            CacheRect();
            markerDot.gameObject.SetActive(true);
            // DataToLocal returns coordinates in this rect's local space, whose origin is its
            // pivot.
            markerDot.anchoredPosition = DataToLocal(timeSeconds, temp);
        }

        public void HideMarker()
        {
            if (markerDot != null) markerDot.gameObject.SetActive(false);
        }

        #endregion

        #region Mapping

        private void CacheRect()
        {
            // Rect coordinates are relative to the pivot. A 400-wide rect with a centred pivot has
            // xMin -200, so _x0 = -154 with the default left margin.
            Rect r = rectTransform.rect;
            _x0 = r.xMin + marginLeft;
            _y0 = r.yMin + marginBottom;
            _plotW = r.width - marginLeft - marginRight;
            _plotH = r.height - marginBottom - marginTop;
        }

        private Vector2 DataToLocal(float t, float temp)
        {
            // Clamp01 pins out-of-range data to the plot edges. With range -20..120, temp 50 gives
            // (50+20)/140 = 0.5, which is half the plot height.
            float nx = Mathf.Clamp01(t / maxTime);
            float ny = Mathf.Clamp01((temp - minTemp) / (maxTemp - minTemp));
            return new Vector2(_x0 + nx * _plotW, _y0 + ny * _plotH);
        }

        #endregion

        #region Mesh drawing

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Geometry added later is drawn on top, so the order is grid first, then axes, then
            // the curve.
            vh.Clear();
            CacheRect();
            DrawGrid(vh);
            DrawAxes(vh);
            DrawCurve(vh);
        }

        /// <summary>
        /// About eight time divisions, never less than 1 second. maxTime 40 gives 5, and 48 gives
        /// 6.
        /// </summary>
        private int TimeStep() { return Mathf.Max(1, Mathf.RoundToInt(maxTime / 8f)); }
        /// <summary>
        /// About seven temperature divisions, rounded to a multiple of 5 with a minimum of 5. A
        /// 140-degree range gives 140/7/5 = 4, and 4*5 = 20.
        /// </summary>
        private int TempStep() { return Mathf.Max(5, Mathf.RoundToInt((maxTemp - minTemp) / 7f / 5f) * 5); }

        private void DrawGrid(VertexHelper vh)
        {
            int timeStep = TimeStep();
            // Integer steps stop at or below maxTime. With 48 and a step of 6, lines fall at 0, 6,
            // up to 48.
            for (int t = 0; t <= maxTime; t += timeStep)
                AddLine(vh, DataToLocal(t, minTemp), DataToLocal(t, maxTemp), gridWidth, gridColor);

            int tempStep = TempStep();
            // Starting at the ceiling of minTemp keeps every line inside the range. With -20..120
            // and a step of 20, lines fall at -20, 0, 20, up to 120.
            for (int temp = Mathf.CeilToInt(minTemp); temp <= maxTemp; temp += tempStep)
                AddLine(vh, DataToLocal(0, temp), DataToLocal(maxTime, temp), gridWidth, gridColor);

            // Emphasize the ice (0 C) and steam (100 C) plateau lines if visible
            if (minTemp <= 0f && maxTemp >= 0f)
                AddLine(vh, DataToLocal(0, 0f), DataToLocal(maxTime, 0f), gridWidth * 2f, plateauLine);
            // Each plateau line is drawn only when its temperature lies within the shown range.
            if (minTemp <= 100f && maxTemp >= 100f)
                AddLine(vh, DataToLocal(0, 100f), DataToLocal(maxTime, 100f), gridWidth * 2f, plateauLine);
        }

        private void DrawAxes(VertexHelper vh)
        {
            Vector2 origin = DataToLocal(0, minTemp);
            Vector2 xEnd = DataToLocal(maxTime, minTemp);
            Vector2 yEnd = DataToLocal(0, maxTemp);

            AddLine(vh, origin, xEnd, axisWidth, axisColor);
            AddLine(vh, origin, yEnd, axisWidth, axisColor);

            // Arrowheads on both positive directions
            const float arrow = 9f;
            // Arrowheads are fixed in pixels: 9 long and 8 wide, pointing right on the time axis
            // and up on the temperature axis.
            AddTriangle(vh, xEnd, xEnd + new Vector2(-arrow, 4f), xEnd + new Vector2(-arrow, -4f), axisColor);
            AddTriangle(vh, yEnd, yEnd + new Vector2(-4f, -arrow), yEnd + new Vector2(4f, -arrow), axisColor);
        }

        private void DrawCurve(VertexHelper vh)
        {
            // With fewer than two points, neither segments nor the tip dot are drawn.
            if (_points.Count < 2) return;

            for (int i = 1; i < _points.Count; i++)
            {
                Vector2 a = _points[i - 1];
                Vector2 b = _points[i];

                bool flat = Mathf.Abs(b.y - a.y) < flatThreshold;
                // Colour is chosen per segment, so one path can mix plateau and heating or cooling
                // colours.
                Color col = flat ? plateauColor : (_heating ? heatingColor : coolingColor);

                Vector2 pa = DataToLocal(a.x, a.y);
                Vector2 pb = DataToLocal(b.x, b.y);

                if (fillUnderCurve)
                {
                    Vector2 fa = DataToLocal(a.x, minTemp);
                    Vector2 fb = DataToLocal(b.x, minTemp);
                    // The fill reuses the segment colour at low alpha so the line stays readable
                    // above it.
                    Color fill = col; fill.a = 0.12f;
                    // Corners are given in order bottom-left, top-left, top-right, bottom-right,
                    // down to the minTemp baseline.
                    AddQuad(vh, fa, pa, pb, fb, fill);
                }

                AddLine(vh, pa, pb, plotWidth, col);
            }

            // Current-tip dot when no external marker is assigned
            if (markerDot == null)
            {
                // The tip is drawn as a white square with half-size 1.6 times plotWidth, which is
                // 6.4 pixels by default.
                Vector2 tip = _points[_points.Count - 1];
                AddDot(vh, DataToLocal(tip.x, tip.y), plotWidth * 1.6f, Color.white);
            }
        }
        #endregion

        #region Quad/triangle helpers (pixel-space)

        /// <summary>
        /// Every vertex shares one UV, so with Graphic's default white texture each shape shows its
        /// plain vertex colour.
        /// </summary>
        private static readonly Vector2 UV = Vector2.zero;

        private void AddLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            Vector2 dir = (b - a);
            // Skips zero-length segments, which clamping in DataToLocal can produce, so Normalize
            // never runs on a zero vector.
            if (dir.sqrMagnitude < 1e-6f) return;
            dir.Normalize();
            // Offsetting each end by half the width on both sides gives a quad of the full width
            // centred on the segment. The ends are square, with no joins between segments.
            Vector2 perp = new Vector2(-dir.y, dir.x) * (width * 0.5f);

            int v = vh.currentVertCount;
            vh.AddVert(a - perp, col, UV);
            vh.AddVert(a + perp, col, UV);
            vh.AddVert(b + perp, col, UV);
            vh.AddVert(b - perp, col, UV);
            // Indices are relative to the vertex count before this shape, so shapes can be
            // appended in any order.
            vh.AddTriangle(v, v + 1, v + 2);
            vh.AddTriangle(v, v + 2, v + 3);
        }

        private void AddQuad(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color col)
        {
            int v = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddVert(d, col, UV);
            vh.AddTriangle(v, v + 1, v + 2);
            vh.AddTriangle(v, v + 2, v + 3);
        }

        private void AddTriangle(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Color col)
        {
            int v = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddTriangle(v, v + 1, v + 2);
        }

        private void AddDot(VertexHelper vh, Vector2 center, float radius, Color col)
        {
            AddQuad(vh,
                center + new Vector2(-radius, -radius),
                center + new Vector2(-radius, radius),
                center + new Vector2(radius, radius),
                center + new Vector2(radius, -radius),
                col);
        }

        #endregion

        #region Axis number labels (TextMeshPro pool)

        private void RefreshAxisLabels()
        {
            // Recorded before the early return, so PlotPoint does not retry a rebuild on every
            // call while labels are disabled.
            _lastLabeledMaxTime = maxTime;

            if (!showAxisNumbers || axisLabelPrefab == null)
            {
                HideAllLabels();
                return;
            }

            CacheRect();   // the plot may have resized since the last time already cached
            // Resetting the counter makes PlaceLabel reuse pooled labels from the start.
            _labelsUsed = 0;

            int timeStep = TimeStep();
            for (int t = 0; t <= maxTime; t += timeStep)
            {
                Vector2 p = DataToLocal(t, minTemp);
                // Time labels sit 16 pixels below the axis, and temperature labels 22 pixels to
                // its left.
                PlaceLabel(t.ToString(), new Vector2(p.x, p.y - 16f));
            }

            int tempStep = TempStep();
            for (int temp = Mathf.CeilToInt(minTemp); temp <= maxTemp; temp += tempStep)
            {
                Vector2 p = DataToLocal(0, temp);
                PlaceLabel(temp.ToString(), new Vector2(p.x - 22f, p.y));
            }

            // Pooled labels not needed for the current ranges are hidden, not destroyed.
            for (int i = _labelsUsed; i < _labelPool.Count; i++) _labelPool[i].gameObject.SetActive(false);
        }

        private void PlaceLabel(string text, Vector2 anchoredPos)
        {
            RectTransform rt;
            if (_labelsUsed < _labelPool.Count)
            {
                rt = _labelPool[_labelsUsed];
            }
            else
            {
                // New labels become children of this rect and stay in the pool for the component's
                // lifetime.
                GameObject go = UnityEngine.Object.Instantiate(axisLabelPrefab, rectTransform);
                rt = go.GetComponent<RectTransform>();
                if (rt == null) rt = go.AddComponent<RectTransform>();
                _labelPool.Add(rt);
            }

            rt.gameObject.SetActive(true);
            rt.anchoredPosition = anchoredPos;

            TMP_Text tmp = rt.GetComponent<TMP_Text>();
            if (tmp != null)
            {
                tmp.text = text;
                tmp.fontSize = axisLabelFontSize;
                tmp.color = axisLabelColor;
                // Axis labels do not catch pointer events.
                tmp.raycastTarget = false;
            }
            _labelsUsed++;
        }

        private void HideAllLabels()
        {
            for (int i = 0; i < _labelPool.Count; i++)
            {
                if (_labelPool[i] != null) _labelPool[i].gameObject.SetActive(false);
            }
            _labelsUsed = 0;
        }

        #endregion

        // Recalculate pixel mapping if the owning RectTransform changes size at runtime
        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            // Unity can report dimension changes while the object is inactive, so the redraw and
            // label rebuild wait until it is active and enabled.
            if (isActiveAndEnabled)
            {
                SetVerticesDirty();
                RefreshAxisLabels();
            }
        }
    }
}
