/*
 * Draws, as a UI mesh, a distance–time graph of two bodies: one starting from rest under constant
 * acceleration and one moving at constant speed, plus the time at which they meet. SetData checks
 * its inputs, works out the meeting time 2v/a and its distance, picks axis ranges and tick steps,
 * marks the mesh dirty and lays out text labels. Clear drops back to the grid and axes only.
 * OnPopulateMesh rebuilds all geometry from the cached scale fields, and DataToLocal maps data to
 * pixels using values that CacheRect must set first. SetMarker places two dot objects on the
 * curves, and labels come from a reused pool of prefab instances.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PhysicsSim
{
    /// <summary>
    /// Distance (s) – time (t) graph for Two Moving Objects.
    /// Train: s = 0.5·a·t² — green.   Bus: s = v·t — orange.   Intersection — white.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class DistanceTimeGraphCard : Graphic
    {
        // ---------------------------------------------------------------- INSPECTOR
        [Header("Plot Margins (pixels)")]
        public float marginLeft = 52f;
        public float marginBottom = 34f;
        public float marginTop = 34f;
        public float marginRight = 26f;

        [Header("Colors")]
        public Color axisColor = new Color(0.180f, 0.851f, 0.878f);
        public Color gridColor = new Color(0.070f, 0.200f, 0.345f);
        public Color trainColor = new Color(0.208f, 0.851f, 0.478f);
        public Color busColor = new Color(0.941f, 0.565f, 0.165f);
        public Color intersectionColor = new Color(0.949f, 0.965f, 0.980f);
        public Color tickTextColor = new Color(0.560f, 0.650f, 0.760f);
        public Color dotInnerColor = new Color(0.027f, 0.090f, 0.176f);

        [Header("Line Widths")]
        public float axisWidth = 2.2f;
        public float gridWidth = 1f;
        public float plotWidth = 3.2f;
        public float dashWidth = 2f;
        public float dashLength = 7f;
        public float dashGap = 5f;

        [Header("Grid")]
        public bool showGrid = true;

        [Header("Labels")]
        public bool showAxisNumbers = true;
        public float tickFontSize = 13f;
        public string yAxisTitle = "S (m)";
        public string xAxisTitle = "t (s)";

        [Header("Legend")]
        public bool showLegend = true;
        public string intersectionLegendText = "Intersection";
        public float legendFontSize = 13f;
        public float legendSwatchWidth = 22f;
        public float legendSwatchGap = 6f;
        public float legendItemWidth = 118f;

        public bool tintMarkersToCurveColor = true;

        public GameObject labelPrefab;

        // ---------------------------------------------------------------- STATE
        private float _accel;
        private float _busSpeed;
        private float _catchTime;
        private float _catchDist;
        /// <summary>
        /// These starting scale values are used to draw the axes and grid before any SetData
        /// succeeds.
        /// </summary>
        private float _maxT = 16f;
        private float _maxS = 6000f;
        private float _stepT = 2f;
        private float _stepS = 1500f;
        /// <summary>
        /// Plot origin and size in local pixels. They are filled by CacheRect, and DataToLocal
        /// reads them, so CacheRect must run before any mapping.
        /// </summary>
        private float _x0, _y0, _plotW, _plotH;

        private bool _hasData;

        private readonly List<RectTransform> _labelPool = new List<RectTransform>();
        /// <summary>
        /// Number of pool entries claimed during the current RefreshLabels pass. Entries from this
        /// index onward are hidden at the end of the pass.
        /// </summary>
        private int _labelsUsed;

        [Range(16, 300)]
        public int curveSamples = 150;

        // ---------------------------------------------------------------- PUBLIC API
        public void SetData(float accel, float busSpeed)
        {
            // NaN, infinite, zero or negative inputs clear the graph instead of plotting.
            if (!IsFinite(accel) || !IsFinite(busSpeed) || accel <= 0f || busSpeed <= 0f)
            {
                Clear();
                return;
            }

            _accel = accel;
            _busSpeed = busSpeed;
            // Setting 0.5·a·t² equal to v·t gives the nonzero root t = 2v/a. For example, a = 2
            // and v = 10 give t = 10 s and s = 100 m.
            _catchTime = 2f * busSpeed / accel;
            _catchDist = busSpeed * _catchTime;

            // A very small acceleration can overflow the quotient to infinity, so the derived
            // values are checked too.
            if (!IsFinite(_catchTime) || !IsFinite(_catchDist) || _catchTime <= 0f)
            {
                Clear();
                return;
            }

            _hasData = true;
            RecalculateScale();
            ApplyMarkerTint();
            SetVerticesDirty();
            // Labels come after RecalculateScale because the tick text reads the new steps and
            // maxima.
            RefreshLabels();
        }

        public void Clear()
        {
            _hasData = false;
            // The scale fields keep their last values, so the axes and grid that remain still use
            // the previous scale.
            HideMarker();
            SetVerticesDirty();
            RefreshLabels();
        }

        public RectTransform trainMarkerDot;
        public RectTransform busMarkerDot;
        public void SetMarker(float timeSeconds)
        {
            if (!_hasData || !IsFinite(timeSeconds)) { HideMarker(); return; }
            // Time is clamped to the axis range, and PlaceMarker clamps distance, so the train dot
            // sticks to the top edge once its distance exceeds _maxS.
            float t = Mathf.Clamp(timeSeconds, 0f, _maxT);
            PlaceMarker(trainMarkerDot, t, TrainS(t));
            PlaceMarker(busMarkerDot, t, BusS(t));
        }

        void PlaceMarker(RectTransform dot, float t, float s)
        {
            if (dot == null) return;
            dot.gameObject.SetActive(true);
            // Uses the plot geometry stored by the most recent CacheRect call.
            dot.anchoredPosition = DataToLocal(t, Mathf.Clamp(s, 0f, _maxS));
        }

        void HideMarker()
        {
            if (trainMarkerDot != null) trainMarkerDot.gameObject.SetActive(false);
            if (busMarkerDot != null) busMarkerDot.gameObject.SetActive(false);
        }

        void ApplyMarkerTint()
        {
            if (!tintMarkersToCurveColor) return;
        }

        static void TintMarker(RectTransform dot, Color col)
        {
            if (dot == null) return;
            var g = dot.GetComponent<Graphic>();
            if (g != null) g.color = col;
        }

        /// <summary>
        /// After Clear these still return the last valid values, so read them only while HasData is
        /// true.
        /// </summary>
        public float CatchTime { get { return _catchTime; } }
        public float CatchDistance { get { return _catchDist; } }
        public bool HasData { get { return _hasData; } }

        // ---------------------------------------------------------------- SCALING
        void RecalculateScale()
        {
            // The 15% headroom keeps the meeting point off the right edge, and dividing by 7 aims
            // for about seven time intervals. Catch time 10 gives 11.5, a rough step of 1.643, a
            // step of 2 and _maxT = ceil(5.75)·2 = 12.
            float worstT = _catchTime * 1.15f;
            _stepT = NiceStep(worstT / 7f);
            _maxT = Mathf.Ceil(worstT / _stepT) * _stepT;

            // Continuing the example with a = 2 and v = 10: at 12 s the train is at 144 and the
            // bus at 120. That gives a rough step of 36, a step of 50 and _maxS = ceil(2.88)·50 =
            // 150.
            float worstS = Mathf.Max(TrainS(_maxT), BusS(_maxT));
            _stepS = NiceStep(worstS / 4f);
            _maxS = Mathf.Ceil(worstS / _stepS) * _stepS;

            if (_maxT <= 0f) _maxT = 1f;
            if (_maxS <= 0f) _maxS = 1f;
        }

        static float NiceStep(float rough)
        {
            if (rough <= 0f || !IsFinite(rough)) return 1f;
            // Rounds a step up to 1, 2, 2.5, 5 or 10 times a power of ten. For 36 the power is 10
            // and f = 3.6, which becomes 5, giving 50.
            float pow = Mathf.Pow(10f, Mathf.Floor(Mathf.Log10(rough)));
            float f = rough / pow;
            float nf = (f <= 1f) ? 1f : (f <= 2f) ? 2f : (f <= 2.5f) ? 2.5f : (f <= 5f) ? 5f : 10f;
            return nf * pow;
        }

        // Train accelerates from rest; bus cruises at constant speed.
        float TrainS(float t) { return 0.5f * _accel * t * t; }
        float BusS(float t) { return _busSpeed * t; }

        static bool IsFinite(float x) { return !float.IsNaN(x) && !float.IsInfinity(x); }

        // ---------------------------------------------------------------- PLOT GEOMETRY
        void CacheRect()
        {
            Rect r = rectTransform.rect;
            _x0 = r.xMin + marginLeft;
            _y0 = r.yMin + marginBottom;
            // A floor of 1 pixel keeps the scale positive when the margins are larger than the
            // rect.
            _plotW = Mathf.Max(1f, r.width - marginLeft - marginRight);
            _plotH = Mathf.Max(1f, r.height - marginBottom - marginTop);
        }

        Vector2 DataToLocal(float t, float s)
        {
            // A linear map that puts (0, 0) at the plot origin and (_maxT, _maxS) at its top-right
            // corner.
            return new Vector2(_x0 + (t / _maxT) * _plotW, _y0 + (s / _maxS) * _plotH);
        }

        // ---------------------------------------------------------------- MESH
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // The grid and axes are drawn even without data, using the default or last scale.
            vh.Clear();
            CacheRect();

            if (showGrid) DrawGrid(vh);
            DrawAxes(vh);

            if (!_hasData) return;

            DrawCurves(vh);
            DrawIntersection(vh);
            if (showLegend) DrawLegendSwatches(vh);
        }

        void DrawGrid(VertexHelper vh)
        {
            // The 0.001 tolerance makes sure the last gridline at the maximum is drawn despite
            // rounding in the repeated additions.
            for (float tt = 0f; tt <= _maxT + 0.001f; tt += _stepT)
                AddLine(vh, DataToLocal(tt, 0f), DataToLocal(tt, _maxS), gridWidth, gridColor);
            for (float ss = 0f; ss <= _maxS + 0.001f; ss += _stepS)
                AddLine(vh, DataToLocal(0f, ss), DataToLocal(_maxT, ss), gridWidth, gridColor);
        }

        void DrawAxes(VertexHelper vh)
        {
            Vector2 o = DataToLocal(0f, 0f);
            Vector2 xEnd = DataToLocal(_maxT, 0f);
            Vector2 yEnd = DataToLocal(0f, _maxS);

            AddLine(vh, o, xEnd, axisWidth, axisColor);
            AddLine(vh, o, yEnd, axisWidth, axisColor);
            AddTriangle(vh, xEnd, xEnd + new Vector2(-9f, 4f), xEnd + new Vector2(-9f, -4f), axisColor);
            AddTriangle(vh, yEnd, yEnd + new Vector2(-4f, -9f), yEnd + new Vector2(4f, -9f), axisColor);
        }

        void DrawCurves(VertexHelper vh)
        {
            // The bus is added first, so the train stroke lies over it where the two cross.
            AddCurve(vh, BusS, busColor);
            AddCurve(vh, TrainS, trainColor);
        }

        void AddCurve(VertexHelper vh, System.Func<float, float> fn, Color col)
        {
            // Uses at least two segments. With 150 samples and _maxT = 12, points are 0.08 s
            // apart.
            int n = Mathf.Max(2, curveSamples);
            Vector2 prev = DataToLocal(0f, Mathf.Clamp(fn(0f), 0f, _maxS));
            for (int i = 1; i <= n; i++)
            {
                float tt = _maxT * i / n;
                Vector2 pt = DataToLocal(tt, Mathf.Clamp(fn(tt), 0f, _maxS));
                AddLine(vh, prev, pt, plotWidth, col);
                // A square at each joint fills the notches where adjacent segment quads meet at an
                // angle.
                AddDot(vh, prev, plotWidth * 0.5f, col);
                prev = pt;
            }
        }

        void DrawIntersection(VertexHelper vh)
        {
            // If the meeting time lies beyond the time axis, no marker is drawn.
            if (_catchTime > _maxT) return;
            Vector2 ip = DataToLocal(_catchTime, _catchDist);
            Vector2 foot = DataToLocal(_catchTime, 0f);
            AddDashedLine(vh, foot, ip, dashWidth, intersectionColor, dashLength, dashGap);
            // The larger light circle is drawn first and then the smaller dark one on top, which
            // leaves a ring.
            AddCircle(vh, ip, plotWidth * 2.3f, intersectionColor);
            AddCircle(vh, ip, plotWidth * 1.4f, dotInnerColor);
        }

        void DrawLegendSwatches(VertexHelper vh)
        {
            // The legend row sits inside the top margin, 45% of the margin below the top edge.
            // Items are legendItemWidth apart, in the order train, bus, intersection.
            float yItem = rectTransform.rect.yMax - marginTop * 0.45f;
            float x = _x0;
            float w = legendSwatchWidth;

            AddLine(vh, new Vector2(x, yItem), new Vector2(x + w, yItem), plotWidth, trainColor);
            x += legendItemWidth;
            AddLine(vh, new Vector2(x, yItem), new Vector2(x + w, yItem), plotWidth, busColor);
            x += legendItemWidth;
            AddDashedLine(vh, new Vector2(x, yItem), new Vector2(x + w, yItem), dashWidth, intersectionColor, 5f, 4f);
        }

        // ---------------------------------------------------------------- LABELS
        void RefreshLabels()
        {
            // With no prefab, or nothing set to show, every pooled label is hidden.
            if (labelPrefab == null || (!showAxisNumbers && !showLegend))
            {
                HideAllLabels();
                return;
            }

            CacheRect();
            // Each PlaceLabel call takes the next pool entry, and any left over are hidden at the
            // end of this method.
            _labelsUsed = 0;

            if (showAxisNumbers)
            {
                Vector2 yTop = DataToLocal(0f, _maxS);
                PlaceLabel(yAxisTitle, new Vector2(yTop.x - 4f, yTop.y + 15f), tickFontSize, tickTextColor,
                           TextAlignmentOptions.Center);
                Vector2 xEnd = DataToLocal(_maxT, 0f);
                PlaceLabel(xAxisTitle, new Vector2(xEnd.x + 8f, xEnd.y - 16f), tickFontSize, tickTextColor,
                           TextAlignmentOptions.Center);

                if (_hasData)
                {
                    // Decimals are shown only as far as the step needs, such as 2.5 s or 0.25 s.
                    // Whole-number steps print without decimals.
                    string fmtT = _stepT < 1f ? "0.###" : "0.#";
                    for (float tt = 0f; tt <= _maxT + 0.001f; tt += _stepT)
                    {
                        Vector2 p = DataToLocal(tt, 0f);
                        PlaceLabel(tt.ToString(fmtT), new Vector2(p.x, p.y - 15f), tickFontSize, tickTextColor,
                                   TextAlignmentOptions.Center);
                    }

                    string fmtS = _stepS < 1f ? "0.###" : "0.#";
                    for (float ss = 0f; ss <= _maxS + 0.001f; ss += _stepS)
                    {
                        Vector2 p = DataToLocal(0f, ss);
                        PlaceLabel(ss.ToString(fmtS), new Vector2(p.x - 26f, p.y), tickFontSize, tickTextColor,
                                   TextAlignmentOptions.Right);
                    }
                }
            }

            if (showLegend && _hasData)
            {
                float yItem = rectTransform.rect.yMax - marginTop * 0.45f;
                // Starts past the first swatch and its gap, then jumps two item widths so the text
                // lands beside the third (dashed) swatch.
                float xS = _x0 + legendSwatchWidth + legendSwatchGap;
                xS += legendItemWidth;
                xS += legendItemWidth;
                PlaceLabel(intersectionLegendText, new Vector2(xS, yItem), legendFontSize, intersectionColor,
                           TextAlignmentOptions.Left);
            }

            for (int i = _labelsUsed; i < _labelPool.Count; i++)
                _labelPool[i].gameObject.SetActive(false);
        }

        static string Trim(float v)
        {
            // Whole numbers print with no decimals and other values with one, so 3 gives "3" and
            // 2.5 gives "2.5".
            if (!Mathf.Approximately(v, Mathf.Round(v))) return v.ToString("F1");
            return v.ToString("F0");
        }

        void PlaceLabel(string text, Vector2 anchoredPos, float fontSize, Color col, TextAlignmentOptions align)
        {
            RectTransform rt;
            if (_labelsUsed < _labelPool.Count)
            {
                rt = _labelPool[_labelsUsed];
            }
            else
            {
                // The pool grows only when every existing entry is already in use. New labels are
                // created as children of this graph.
                var go = Instantiate(labelPrefab, rectTransform);
                rt = go.GetComponent<RectTransform>();
                if (rt == null) rt = go.AddComponent<RectTransform>();
                _labelPool.Add(rt);
            }

            rt.gameObject.SetActive(true);
            rt.anchoredPosition = anchoredPos;

            var tmp = rt.GetComponent<TMP_Text>();
            // If the prefab has no TMP_Text, the object stays visible but is not counted, so the
            // next call reuses the same pool entry.
            if (tmp == null) return;
            tmp.text = text;
            tmp.fontSize = fontSize;
            tmp.color = col;
            tmp.alignment = align;
            tmp.richText = true;
            // Labels do not catch pointer raycasts, so they do not block input meant for what lies
            // beneath.
            tmp.raycastTarget = false;
            _labelsUsed++;
        }

        void HideAllLabels()
        {
            foreach (var rt in _labelPool)
                if (rt != null) rt.gameObject.SetActive(false);
            _labelsUsed = 0;
        }

        /// <summary>
        /// Every vertex shares this one UV, so colour comes from the vertex colour alone.
        /// </summary>
        static readonly Vector2 UV = Vector2.zero;

        // ---------------------------------------------------------------- CPU PRIMITIVES
        void AddLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            Vector2 delta = b - a;
            // Near-zero segments are skipped so that Normalize never runs on a zero vector.
            if (delta.sqrMagnitude < 1e-6f) return;
            delta.Normalize();
            // Offsets half the width to each side of the segment. A width of 3.2 gives 1.6 pixels
            // each way.
            Vector2 perp = new Vector2(-delta.y, delta.x) * (width * 0.5f);

            int i = vh.currentVertCount;
            vh.AddVert(a - perp, col, UV);
            vh.AddVert(a + perp, col, UV);
            vh.AddVert(b + perp, col, UV);
            vh.AddVert(b - perp, col, UV);
            vh.AddTriangle(i + 0, i + 1, i + 2);
            vh.AddTriangle(i + 0, i + 2, i + 3);
        }

        void AddDashedLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col, float dash, float gap)
        {
            float len = Vector2.Distance(a, b);
            if (len < 0.01f) return;

            Vector2 dir = (b - a) / len;
            float dist = 0f;
            // With length 20, dash 7 and gap 5, this draws 0–7 and 12–19, then stops at 24. A dash
            // that runs past the end is cut at len.
            while (dist < len)
            {
                float seg = Mathf.Min(dist + dash, len);
                AddLine(vh, a + dir * dist, a + dir * seg, width, col);
                dist = seg + gap;
            }
        }

        void AddQuad(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color col)
        {
            int i = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddVert(d, col, UV);
            vh.AddTriangle(i + 0, i + 1, i + 2);
            vh.AddTriangle(i + 0, i + 2, i + 3);
        }

        void AddTriangle(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Color col)
        {
            int i = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddTriangle(i + 0, i + 1, i + 2);
        }

        void AddDot(VertexHelper vh, Vector2 center, float radius, Color col)
        {
            AddQuad(vh,
                center + new Vector2(-radius, -radius),
                center + new Vector2(-radius, radius),
                center + new Vector2(radius, radius),
                center + new Vector2(radius, -radius),
                col);
        }

        void AddCircle(VertexHelper vh, Vector2 center, float radius, Color col, int sides = 24)
        {
            // Builds a triangle fan from a centre vertex. sides + 1 rim vertices are added, with
            // the last one repeating the first so the fan closes.
            int c = vh.currentVertCount;
            vh.AddVert(center, col, UV);

            for (int i = 0; i <= sides; i++)
            {
                float ang = (2f * Mathf.PI * i) / sides;
                Vector2 pos = center + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * radius;
                vh.AddVert(pos, col, UV);
            }

            for (int i = 1; i <= sides; i++)
                vh.AddTriangle(c, c + i, c + i + 1);
        }
    }
}
