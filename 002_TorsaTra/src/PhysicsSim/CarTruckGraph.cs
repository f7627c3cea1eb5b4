using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace PhysicsSim
{
    /// <summary>
    /// A classic two-curve plotting graph, drawn entirely with UGUI. No textures or packages needed.
    ///
    /// What it shows: X axis = t (s), Y axis = S (m). The car is a straight line S = V·t. The truck
    /// curves upward, S = d + ½at², steeper and steeper over time. Because they start at different
    /// positions, and the truck is the one that speeds up, the lines cross at most twice.
    /// Between two crossings the car is ahead. After the second crossing, the truck is ahead forever.
    ///
    /// It draws absolute positions (S) against absolute time (t), together with its own grid,
    /// dashed crossing guides, and tick labels.
    ///
    /// Labels (ticks, legend, t₁/t₂) are TMP objects in a small pool; lines and dots stay in the mesh.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class CarTruckGraph : Graphic
    {
        [Header("Labels")]
        public GameObject labelPrefab;

        [Header("Live Markers")]
        public RectTransform carMarkerDot;
        public RectTransform truckMarkerDot;

        // Plot rectangle margins, in local units. Left margin is wider to fit "S (m)" and tick numbers.
        public float marginLeft = 54f;
        public float marginBottom = 36f;
        public float marginTop = 36f;
        public float marginRight = 28f;

        [Header("Colors")]
        public Color axisColor = new Color(0.18f, 0.851f, 0.878f); // #2ed9e0
        public Color gridColor = new Color(0.07f, 0.20f, 0.345f);  // #123358
        public Color carColor = new Color(0.208f, 0.851f, 0.478f); // #35d97a
        public Color truckColor = new Color(0.941f, 0.565f, 0.165f); // #f0902a
        public Color crossColor = new Color(0.949f, 0.965f, 0.98f); // #f2f6fa, the crossing marks
        public Color dotInnerColor = new Color(0.027f, 0.09f, 0.176f); // #07172d
        public Color tickTextColor = new Color(0.56f, 0.65f, 0.76f); // soft blue-grey for tick numbers
        public Color aheadFillColor = new Color(0.208f, 0.851f, 0.478f, 0.12f); // faint green fill

        [Header("Line Widths")]
        public float axisWidth = 2.2f;
        public float gridWidth = 1f;
        public float plotWidth = 3.2f;
        public float dashWidth = 2f;
        public float dashLength = 7f;
        public float dashGap = 5f;
        [Range(16, 400)] public int curveSamples = 180;

        // The parabola is approximated with straight segments. Turning the sample count up makes it
        // smoother.

        [Header("Toggles")]
        public bool showGrid = true;
        public bool showAheadRegion = true;
        public bool showCrossingGuides = true;
        public bool showAxisNumbers = true;
        public bool showLegend = true;
        public bool showCrossingLabels = true;

        // The axis ranges grow to fit the data, so the plot shows the crossings nicely.

        // The time axis stops a little past the second crossing, so that region fills the plot.
        public float timeHeadroom = 1.15f;
        // With only one crossing, the time axis runs to this multiple of that crossing's time.
        public float singleCrossHeadroom = 2f;
        // Time range used when the lines never cross.
        public float fallbackMaxT = 10f;

        public float tickFontSize = 13f;
        public float legendFontSize = 13f;
        public float crossLabelFontSize = 13f;
        public string xAxisTitle = "t (s)";
        public string yAxisTitle = "S (m)";
        public string carLegendText = "Car (V·t)";
        public string truckLegendText = "Truck (d + ½at²)";

        [Header("Legend Layout")]
        public float legendSwatchWidth = 22f; // length of the little line drawn beside each legend label
        public float legendSwatchGap = 6f;    // gap between the swatch and its label
        public float legendItemWidth = 150f;  // horizontal space reserved for one legend entry

        public bool tintMarkersToCurveColor = true;

        // Computed state.
        private bool _hasData;
        private float _v, _a, _d;
        private int _crossCount;
        private float _t1, _t2, _s1, _s2;
        private float _maxT = 10f, _maxS = 100f, _stepT = 2f, _stepS = 20f;

        // transient cached
        private float _x0, _y0, _plotW, _plotH;

        public bool HasData => _hasData;
        public int CrossingCount => _crossCount;
        public float T1 => _t1;
        public float T2 => _t2;
        public float S1 => _s1;
        public float S2 => _s2;
        public float MaxTime => _maxT;

        public float CarS(float t) => _v * t;
        public float TruckS(float t) => _d + 0.5f * _a * t * t;
        public float CarV(float t) => _v;
        public float TruckV(float t) => _a * t;

        // Pooled TMP labels.
        private readonly List<RectTransform> _labelPool = new List<RectTransform>();
        private int _labelsUsed;

        /// <summary>
        /// Configure the plot from the car's speed, the truck's acceleration and the truck's head
        /// start. Negative values are clamped to zero; non-finite values clear the plot.
        /// </summary>
        public void SetData(float carVelocity, float truckAccel, float headStart)
        {
            // The check runs before clamping, because Mathf.Max does not reliably turn NaN into 0.
            if (!IsFinite(carVelocity) || !IsFinite(truckAccel) || !IsFinite(headStart))
            {
                Clear();
                return;
            }

            _v = Mathf.Max(0f, carVelocity);
            _a = Mathf.Max(0f, truckAccel);
            _d = Mathf.Max(0f, headStart);

            // Crossings must be solved before RecalculateScale, since the axis ranges are derived
            // from _t1 and _t2.
            SolveCrossings();
            _hasData = true;

            // Scale must be set before the labels are refreshed, because label positions use _maxT
            // and _maxS through DataToLocal.
            RecalculateScale();
            ApplyMarkerTint();
            SetVerticesDirty();
            RefreshLabels();
        }

        public void Clear()
        {
            _hasData = false;
            _crossCount = 0;
            _t1 = _t2 = _s1 = _s2 = 0f;
            HideMarkers();
            SetVerticesDirty();
            RefreshLabels();
        }

        /// <summary>
        /// Move the car dot along its line and the truck dot along the truck curve for the given
        /// time. There's no mesh work; it only moves two RectTransforms.
        /// </summary>
        public void SetMarker(float timeSeconds)
        {
            if (!_hasData || !IsFinite(timeSeconds))
            {
                HideMarkers();
                return;
            }

            // Times past the plot end are held at the right edge, so the dots stop instead of
            // leaving the panel.
            float t = Mathf.Clamp(timeSeconds, 0f, _maxT);
            PlaceMarker(carMarkerDot, t, CarS(t));
            PlaceMarker(truckMarkerDot, t, TruckS(t));
        }

        public void HideMarkers()
        {
            if (carMarkerDot) carMarkerDot.gameObject.SetActive(false);
            if (truckMarkerDot) truckMarkerDot.gameObject.SetActive(false);
        }

        // --------------------------------------------------------------
        // Math
        // --------------------------------------------------------------

        private void SolveCrossings()
        {
            _crossCount = 0;
            _t1 = _t2 = _s1 = _s2 = 0f;

            // Below this threshold the quadratic formula would divide by a near-zero a, so the
            // linear case is solved on its own.
            if (_a < 1e-6f)
            {
                // No acceleration: the truck stays put, so the car reaches it at most once,
                // and never if the car isn't moving.
                if (_v < 1e-6f) return;
                float t = _d / _v;
                // A crossing at or near t=0 (d about zero) is treated as no crossing, matching the
                // quadratic branch.
                if (t <= 1e-4f) return;
                _t1 = t; _s1 = CarS(t);
                _crossCount = 1;
                return;
            }

            // Car minus truck is V·t − d − ½at², zero when ½at² − V·t + d = 0. Multiplying by 2/a
            // gives t = (V ± √(V² − 2ad)) / a. Example: V=10, a=2, d=16 gives disc=36 and roots 2
            // s and 8 s.
            float disc = _v * _v - 2f * _a * _d;
            // A negative discriminant means the truck stays ahead for all t, so the count stays 0
            // and only the axes and the truck curve are drawn.
            if (disc < 0f) return; // car never catches up

            float sq = Mathf.Sqrt(disc);
            // With a, V and d all clamped to zero or above, this is the smaller root and the car
            // leads between it and the larger root.
            float first = (_v - sq) / _a;
            float second = (_v + sq) / _a;

            // Roots at or before t=0 are dropped, so a start where d=0 does not count as a
            // crossing.
            if (first > 1e-4f)
            {
                _t1 = first; _s1 = CarS(first);
                _crossCount++;
            }
            // A repeated root (disc near zero) is a touch, not two crossings, so it is counted
            // once through the first branch.
            if (second > 1e-4f && Mathf.Abs(second - first) > 1e-4f)
            {
                // If the smaller root was rejected, the larger one becomes t₁; this keeps t₁
                // always the earliest crossing shown.
                if (_crossCount == 0) { _t1 = second; _s1 = CarS(second); }
                else { _t2 = second; _s2 = CarS(second); }
                _crossCount++;
            }
        }

        private void RecalculateScale()
        {
            // Axis ranges are just data-driven: increase when a problem has a later crossing, or bigger d / v.

            float crossHorizon;
            if (_crossCount >= 2)
                crossHorizon = _t2 * Mathf.Max(1.01f, timeHeadroom);
            else if (_crossCount == 1)
                crossHorizon = _t1 * Mathf.Max(1.01f, singleCrossHeadroom);
            else
                crossHorizon = Mathf.Max(1f, fallbackMaxT);

            // Guards against overflow from a huge t, which would otherwise yield an infinite or
            // zero axis.
            if (!IsFinite(crossHorizon) || crossHorizon <= 0f) crossHorizon = Mathf.Max(1f, fallbackMaxT);

            // Aims for about seven time ticks. Example: horizon 9.2 → rough 1.31 → step 2 → _maxT
            // = ceil(4.6)·2 = 10.
            _stepT = NiceStep(crossHorizon / 7f);
            _maxT = Mathf.Ceil(crossHorizon / _stepT) * _stepT;
            if (_maxT <= 0f || !IsFinite(_maxT)) _maxT = 1f;

            // The larger of the two curves at _maxT sets the S range, so both curves fit the
            // window up to the end of the time axis.
            float sEnd = Mathf.Max(CarS(_maxT), TruckS(_maxT));
            if (!IsFinite(sEnd) || sEnd <= 0f) sEnd = 1f;

            // Aims for about four position ticks; _maxS is rounded up to a whole number of steps
            // so the top gridline lands on the axis end.
            _stepS = NiceStep(sEnd / 4f);
            _maxS = Mathf.Ceil(sEnd / _stepS) * _stepS;
            if (_maxS <= 0f || !IsFinite(_maxS)) _maxS = 1f;
        }

        /// <summary>
        /// Rounds up to 1, 2, 2.5 or 5 times a power of ten. Example: 0.37 → mag 0.1, normalized
        /// 3.7 → 0.5.
        /// </summary>
        private static float NiceStep(float rough)
        {
            if (rough <= 0f || !IsFinite(rough)) return 1f;
            float mag = Mathf.Pow(10f, Mathf.Floor(Mathf.Log10(rough)));
            float normalized = rough / mag;
            float nice;
            // Each bound is inclusive, so a value already on a nice number is returned unchanged.
            if (normalized <= 1f) nice = 1f;
            else if (normalized <= 2f) nice = 2f;
            else if (normalized <= 2.5f) nice = 2.5f;
            else if (normalized <= 5f) nice = 5f;
            else nice = 10f;
            return nice * mag;
        }

        private static bool IsFinite(float x) => !float.IsNaN(x) && !float.IsInfinity(x);

        // --------------------------------------------------------------
        // Geometry
        // --------------------------------------------------------------

        private void CacheRect()
        {
            Rect r = rectTransform.rect;
            _x0 = r.xMin + marginLeft;
            _y0 = r.yMin + marginBottom;
            _plotW = Mathf.Max(1f, r.width - marginLeft - marginRight);
            _plotH = Mathf.Max(1f, r.height - marginBottom - marginTop);
        }

        /// <summary>
        /// Assumes CacheRect has run since the last resize; _maxT and _maxS are kept above zero by
        /// RecalculateScale, so there is no division by zero.
        /// </summary>
        private Vector2 DataToLocal(float t, float s)
        {
            return new Vector2(
                _x0 + (t / _maxT) * _plotW,
                _y0 + (s / _maxS) * _plotH);
        }

        private void PlaceMarker(RectTransform dot, float t, float s)
        {
            if (!dot) return;
            dot.gameObject.SetActive(true);
            // Only S is clamped here; t was already clamped by SetMarker, so a dot whose position
            // is off the top rides along the top edge.
            dot.anchoredPosition = DataToLocal(t, Mathf.Clamp(s, 0f, _maxS));
        }

        private void ApplyMarkerTint()
        {
            if (!tintMarkersToCurveColor) return;
            TintMarker(carMarkerDot, carColor);
            TintMarker(truckMarkerDot, truckColor);
        }

        private static void TintMarker(RectTransform dot, Color col)
        {
            if (!dot) return;
            var g = dot.GetComponent<Graphic>();
            if (g) g.color = col;
        }

        // --------------------------------------------------------------
        // Drawing
        // --------------------------------------------------------------

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            CacheRect();

            if (showGrid) DrawGrid(vh);
            DrawAxes(vh);

            // Without data only the grid and axes are drawn, using the last or default ranges.
            if (!_hasData) return;

            // The fill is drawn before the curves so the lines sit on top of it in vertex order.
            if (showAheadRegion) DrawAheadRegion(vh);

            DrawTruckCurve(vh);
            DrawCarLine(vh);

            DrawCrossings(vh);

            if (showLegend) DrawLegendSwatches(vh);
        }

        private void DrawGrid(VertexHelper vh)
        {
            // Vertical gridlines at every time tick.
            for (float t = 0f; t <= _maxT + 1e-3f; t += _stepT)
            {
                AddLine(vh, DataToLocal(t, 0f), DataToLocal(t, _maxS), gridWidth, gridColor);
            }
            // Horizontal gridlines at every position tick.
            for (float s = 0f; s <= _maxS + 1e-3f; s += _stepS)
            {
                AddLine(vh, DataToLocal(0f, s), DataToLocal(_maxT, s), gridWidth, gridColor);
            }
        }

        private void DrawAxes(VertexHelper vh)
        {
            Vector2 origin = DataToLocal(0f, 0f);
            Vector2 tEnd = DataToLocal(_maxT, 0f);
            Vector2 sEnd = DataToLocal(0f, _maxS);

            AddLine(vh, origin, tEnd, axisWidth, axisColor);
            AddLine(vh, origin, sEnd, axisWidth, axisColor);

            // Little arrowheads at the positive ends of the axes.
            AddTriangle(vh, tEnd, tEnd + new Vector2(-9f, 4f), tEnd + new Vector2(-9f, -4f), axisColor);
            AddTriangle(vh, sEnd, sEnd + new Vector2(-4f, -9f), sEnd + new Vector2(4f, -9f), axisColor);
        }

        private void DrawCarLine(VertexHelper vh)
        {
            Vector2 start = DataToLocal(0f, 0f);
            // Cap the line at the top of the plot so it doesn't stick out of the panel.
            float endT = _maxT;
            float endS = CarS(endT);
            if (endS > _maxS && _v > 1e-6f)
            {
                // The car line is cut where it meets the top of the plot, not clamped, so its
                // slope stays true; this is skipped when V is zero to avoid dividing by zero.
                endT = _maxS / _v;
                endS = _maxS;
            }
            Vector2 end = DataToLocal(endT, endS);

            AddLine(vh, start, end, plotWidth, carColor);
            AddDot(vh, start, plotWidth * 0.6f, carColor);
        }

        private void DrawTruckCurve(VertexHelper vh)
        {
            int n = Mathf.Max(2, curveSamples);
            // Points above _maxS are flattened onto the top edge; the truck can rise past _maxS
            // before _maxT only when the car set the S range, which cannot happen once the truck
            // is ahead at _maxT.
            Vector2 prev = DataToLocal(0f, Mathf.Clamp(TruckS(0f), 0f, _maxS));
            for (int i = 1; i <= n; i++)
            {
                float t = (_maxT * i) / n;
                float s = TruckS(t);
                Vector2 cur = DataToLocal(t, Mathf.Clamp(s, 0f, _maxS));
                AddLine(vh, prev, cur, plotWidth, truckColor);
                // Small square dots at each joint cover the notches between consecutive segments
                // that meet at an angle.
                AddDot(vh, prev, plotWidth * 0.5f, truckColor);
                prev = cur;
            }
        }

        private void DrawAheadRegion(VertexHelper vh)
        {
            // Shading needs both crossings, since only then is the car ahead on a bounded stretch.
            if (_crossCount < 2) return;
            float t1 = Mathf.Clamp(_t1, 0f, _maxT);
            float t2 = Mathf.Clamp(_t2, 0f, _maxT);
            if (t2 - t1 < 1e-4f) return;

            int n = Mathf.Max(2, curveSamples / 2);
            float dt = (t2 - t1) / n;
            for (int i = 0; i < n; i++)
            {
                float ta = t1 + dt * i;
                float tb = ta + dt;

                // Two triangles per slice, filling the quad between car and truck lines.
                Vector2 carA = DataToLocal(ta, Mathf.Clamp(CarS(ta), 0f, _maxS));
                Vector2 carB = DataToLocal(tb, Mathf.Clamp(CarS(tb), 0f, _maxS));
                Vector2 truckA = DataToLocal(ta, Mathf.Clamp(TruckS(ta), 0f, _maxS));
                Vector2 truckB = DataToLocal(tb, Mathf.Clamp(TruckS(tb), 0f, _maxS));
                // Between t₁ and t₂ the car is above the truck, so each slice runs from the truck
                // curve up to the car line.
                AddQuad(vh, truckA, carA, carB, truckB, aheadFillColor);
            }
        }

        private void DrawCrossings(VertexHelper vh)
        {
            if (_crossCount >= 1) DrawOneCrossing(vh, _t1, _s1);
            if (_crossCount >= 2) DrawOneCrossing(vh, _t2, _s2);
        }

        private void DrawOneCrossing(VertexHelper vh, float t, float s)
        {
            // Crossings outside the visible range get no marker instead of being drawn at the
            // clamped edge.
            if (t > _maxT || s > _maxS) return; // the crossing falls outside the visible window

            Vector2 pt = DataToLocal(t, s);
            if (showCrossingGuides)
            {
                // Two dashed guides, one to each axis, so the crossing reads as a pair of
                // coordinates instead of just a dot floating in space.
                AddDashedLine(vh, DataToLocal(t, 0f), pt, dashWidth, crossColor, dashLength, dashGap);
                AddDashedLine(vh, DataToLocal(0f, s), pt, dashWidth, crossColor, dashLength, dashGap);
            }

            // The outer light disc followed by the smaller dark disc forms a ring, because later
            // vertices draw on top.
            AddCircle(vh, pt, plotWidth * 2.3f, crossColor);
            AddCircle(vh, pt, plotWidth * 1.4f, dotInnerColor);
        }

        // The legend swatches are vector lines drawn in the car and truck colors, so they pick
        // up the same semantic color as their curves.
        private void DrawLegendSwatches(VertexHelper vh)
        {
            // The legend sits inside the top margin, just under the top edge of the rect, above
            // the plot area.
            float yLegend = rectTransform.rect.yMax - marginTop * 0.45f;
            float x0 = _x0;

            AddLine(vh, new Vector2(x0, yLegend), new Vector2(x0 + legendSwatchWidth, yLegend), plotWidth, carColor);
            x0 += legendItemWidth;
            AddLine(vh, new Vector2(x0, yLegend), new Vector2(x0 + legendSwatchWidth, yLegend), plotWidth, truckColor);
        }

        // --------------------------------------------------------------
        // Labels (pooled TMP)
        // --------------------------------------------------------------

        private void RefreshLabels()
        {
            if (labelPrefab == null)
            {
                HideAllLabels();
                return;
            }

            // Labels can refresh outside OnPopulateMesh, so the plot rect is cached here again to
            // keep positions current.
            CacheRect();
            // The pool is reused from the start on every refresh; any entry left unused afterward
            // is hidden below.
            _labelsUsed = 0;

            if (showAxisNumbers) DrawAxisLabels();
            if (showLegend && _hasData) DrawLegendLabels();
            if (showCrossingLabels && _hasData) DrawCrossingLabels();

            for (int i = _labelsUsed; i < _labelPool.Count; i++)
                _labelPool[i].gameObject.SetActive(false);
        }

        private void DrawAxisLabels()
        {
            // Axis names
            Vector2 yTitlePos = DataToLocal(0f, _maxS);
            PlaceLabel(yAxisTitle, new Vector2(yTitlePos.x - 4f, yTitlePos.y + 16f), tickFontSize,
                tickTextColor, TextAlignmentOptions.Center);
            Vector2 xTitlePos = DataToLocal(_maxT, 0f);
            PlaceLabel(xAxisTitle, new Vector2(xTitlePos.x + 8f, xTitlePos.y - 16f), tickFontSize,
                tickTextColor, TextAlignmentOptions.Center);

            if (!_hasData) return;
            
            // Decimal places follow the step, so ticks such as 2.5 or 0.25 are not rounded away.
            string tFmt = _stepT < 1f ? "0.###" : "0.#";
            for (float t = 0f; t <= _maxT + 1e-3f; t += _stepT)
            {
                Vector2 p = DataToLocal(t, 0f);
                PlaceLabel(t.ToString(tFmt), new Vector2(p.x, p.y - 15f), tickFontSize, tickTextColor, TextAlignmentOptions.Center);
            }

            string sFmt = _stepS < 1f ? "0.###" : "0.#";
            for (float s = 0f; s <= _maxS + 1e-3f; s += _stepS)
            {
                Vector2 p = DataToLocal(0f, s);
                PlaceLabel(s.ToString(sFmt), new Vector2(p.x - 26f, p.y), tickFontSize, tickTextColor, TextAlignmentOptions.Right);
            }
        }

        private void DrawLegendLabels()
        {
            float yLegend = rectTransform.rect.yMax - marginTop * 0.45f;
            float x = _x0 + legendSwatchWidth + legendSwatchGap;
            PlaceLabel(carLegendText, new Vector2(x, yLegend), legendFontSize, carColor, TextAlignmentOptions.Left);
            x += legendItemWidth;
            PlaceLabel(truckLegendText, new Vector2(x, yLegend), legendFontSize, truckColor, TextAlignmentOptions.Left);
        }

        private void DrawCrossingLabels()
        {
            if (_crossCount >= 1)
                PlaceCrossLabel("t<sub>1</sub> = " + _t1.ToString("F2") + " s", _t1, _s1);
            if (_crossCount >= 2)
                PlaceCrossLabel("t<sub>2</sub> = " + _t2.ToString("F2") + " s", _t2, _s2);
        }

        private void PlaceCrossLabel(string text, float t, float s)
        {
            if (t > _maxT || s > _maxS) return;
            Vector2 pt = DataToLocal(t, s);
            // Put the label on the left of the crossing if it's near the right edge, so it doesn't
            // get clipped against the panel border.
            bool rightEdge = pt.x > _x0 + _plotW * 0.75f;
            float dx = rightEdge ? -12f : 12f;
            TextAlignmentOptions align = rightEdge ? TextAlignmentOptions.Right : TextAlignmentOptions.Left;
            PlaceLabel(text, new Vector2(pt.x + dx, pt.y + 16f), crossLabelFontSize, crossColor, align);
        }

        private void PlaceLabel(string text, Vector2 anchoredPos, float fontSize, Color col, TextAlignmentOptions align)
        {
            RectTransform r;
            if (_labelsUsed < _labelPool.Count)
            {
                r = _labelPool[_labelsUsed];
            }
            else
            {
                // New labels are parented to this graphic, so their anchored positions share the
                // local space that DataToLocal produces.
                var go = Instantiate(labelPrefab, rectTransform);
                r = go.GetComponent<RectTransform>();
                if (r == null) r = go.AddComponent<RectTransform>();
                _labelPool.Add(r);
            }

            _labelsUsed++;
            r.gameObject.SetActive(true);
            r.anchoredPosition = anchoredPos;

            var tmp = r.GetComponent<TMP_Text>();
            // A prefab without TMP_Text still uses up a pool slot and is placed, but its text
            // stays as it was.
            if (tmp == null) return;
            tmp.text = text;
            tmp.fontSize = fontSize;
            tmp.color = col;
            tmp.alignment = align;
            tmp.richText = true;
            tmp.raycastTarget = false;
        }

        private void HideAllLabels()
        {
            foreach (var r in _labelPool)
                if (r != null) r.gameObject.SetActive(false);
            _labelsUsed = 0;
        }

        // --------------------------------------------------------------
        // Primitives
        // --------------------------------------------------------------

        private void AddLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            Vector2 dir = b - a;
            // Zero-length segments are skipped because normalizing a zero vector would give no
            // usable normal.
            if (dir.sqrMagnitude < 1e-6f) return;
            dir.Normalize();
            // The normal is scaled by half the width on each side, so the quad is exactly width
            // wide.
            Vector2 normal = new Vector2(-dir.y, dir.x) * (width * 0.5f);

            int v = vh.currentVertCount;
            vh.AddVert(a - normal, col, UV);
            vh.AddVert(a + normal, col, UV);
            vh.AddVert(b + normal, col, UV);
            vh.AddVert(b - normal, col, UV);
            vh.AddTriangle(v, v + 1, v + 2);
            vh.AddTriangle(v, v + 2, v + 3);
        }

        private void AddDashedLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col, float dash, float gap)
        {
            float total = Vector2.Distance(a, b);
            if (total < 0.01f) return;
            Vector2 dir = (b - a) / total;
            float t = 0f;
            while (t < total)
            {
                float end = Mathf.Min(t + dash, total);
                AddLine(vh, a + dir * t, a + dir * end, width, col);
                // The last dash is cut at the end point, and the gap may overshoot, which ends the
                // loop.
                t = end + gap;
            }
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

        private void AddCircle(VertexHelper vh, Vector2 center, float radius, Color col, int sides = 24)
        {
            int start = vh.currentVertCount;
            vh.AddVert(center, col, UV);
            // The loop runs to sides inclusive, repeating the first rim vertex so the last
            // triangle closes the fan without wrapping the index.
            for (int i = 0; i <= sides; i++)
            {
                float angle = Mathf.PI * 2f * i / sides;
                Vector2 p = center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
                vh.AddVert(p, col, UV);
            }
            for (int i = 1; i <= sides; i++)
            {
                vh.AddTriangle(start, start + i, start + i + 1);
            }
        }

        private static readonly Vector2 UV = Vector2.zero;
    }
}
