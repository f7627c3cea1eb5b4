/*
 * Draws a position–time plot as a UI mesh for two bodies, each following s = s0 + u·t + ½·a·t²,
 * and marks the first time they meet. SetData checks the six coefficients and solves for the
 * meeting time. It then picks rounded axis ranges and refreshes the pooled TMP labels. It also
 * marks the mesh dirty, so OnPopulateMesh later rebuilds the grid, axes, curves, intersection and
 * legend from the shared range fields. Those ranges (_maxT, _maxS, _stepT, _stepS) are written
 * only by RecalculateScale. Drawing, labels and the live markers all read them, so SetData has to
 * run before the plot or the markers mean anything.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PhysicsSim
{
    /// <summary>
    /// Position-time graph drawn procedurally.
    /// Axes with arrows, BOTH acceleration curves (uniform acceleration is parabolic, S = ut + ½at²),
    /// the catch-up intersection marker with dashed drop lines, and pooled TMP axis labels + legend.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class CatchUpGraph : Graphic
    {
        // ------- direct y(t) model: y = y0 + u·t + ½·a·t²  (one per body)
        float _s0A, _uA, _aA;
        float _s0B, _uB, _aB;
        /// <summary>
        /// Stays false until SetData accepts finite input, and Clear sets it back to false. While
        /// it is false, the curves, tick numbers, legend and live markers are all skipped.
        /// </summary>
        bool _hasData;
        /// <summary>
        /// Direct evaluation of the motion equation. For example, s0 = 0, u = 2, a = 1 at t = 4
        /// gives 0 + 8 + 8 = 16. Scaling, drawing and marker placement all read the curves through
        /// these two functions.
        /// </summary>
        public float CurveA(float t) => _s0A + _uA * t + 0.5f * _aA * t * t; // Body A — green
        public float CurveB(float t) => _s0B + _uB * t + 0.5f * _aB * t * t; // Body B — orange
        public float CatchTime => _catchTime;
        public float CatchDistance => _catchDist;
        public bool HasData => _hasData;
        public bool HasCatchUp => _hasCatch;
        /// <summary>
        /// These hold meaningful values only while _hasCatch is true. Otherwise the distance is 0
        /// and the time is whatever the solver returned.
        /// </summary>
        float _catchTime, _catchDist;
        bool _hasCatch;
        /// <summary>
        /// Any NaN or infinite argument routes to Clear. The stored coefficients are then left
        /// unchanged, but the plot stops showing data.
        /// </summary>
        public void SetData(float s0A, float uA, float aA, float s0B, float uB, float aB)
        {
            if (!IsFinite(s0A) || !IsFinite(uA) || !IsFinite(aA) || !IsFinite(s0B) || !IsFinite(uB) || !IsFinite(aB))
            {
                Clear();
                return;
            }

            _s0A = s0A;
            _uA = uA;
            _aA = aA;
            _s0B = s0B;
            _uB = uB;
            _aB = aB;
            // The catch-up result has to be known before RecalculateScale, because the time range
            // is built from _catchTime when a meeting exists.
            _catchTime = SolveCatchTime();
            // The solver reports "no meeting" as 0, so only a strictly positive, finite time
            // counts as a catch-up.
            _hasCatch = _catchTime > 0f && IsFinite(_catchTime);
            _catchDist = _hasCatch ? CurveA(_catchTime) : 0f;
            // A finite time can still give an overflowing distance for large coefficients. Such a
            // catch is dropped rather than drawn.
            if (_hasCatch && !IsFinite(_catchDist))
            {
                _hasCatch = false;
                _catchDist = 0f;
            }
            _hasData = true;
            // The scale is computed first because both the mesh rebuild and RefreshLabels read the
            // new ranges.
            RecalculateScale();
            ApplyMarkerTint();
            SetVerticesDirty();
            RefreshLabels();
        }

        /// <summary>
        /// Smallest positive root of ½(a1−a2)t² + (u1−u2)t + (s1−s2) = 0.
        /// Quadratic (uniform acceleration) gives 0, 1 or 2 passes; linear (equal accels) gives ≤1.
        /// </summary>
        float SolveCatchTime()
        {
            // These are the coefficients of A(t) − B(t). A root of this difference is a time at
            // which both bodies are at the same position.
            float a = 0.5f * (_aA - _aB);
            float b = _uA - _uB;
            float c = _s0A - _s0B;

            // With near-equal accelerations, the quadratic term vanishes and the equation is
            // solved as linear. This avoids dividing by an almost-zero 2a.
            if (Mathf.Abs(a) < 1e-6f)
            {
                // Equal accelerations and equal speeds mean the gap never changes. This returns
                // "no meeting" even when the curves coincide.
                if (Mathf.Abs(b) < 1e-6f) return 0f; // parallel (equal accels & speeds)
                // Worked example: A starts 10 behind (c = −10) and is 2 faster (b = 2), giving t =
                // 10 / 2 = 5.
                float t = -c / b;
                // The 1e-4 threshold rejects t = 0, so bodies that start together do not count as
                // catching up at the start.
                return t > 1e-4f ? t : 0f;
            }

            // A negative discriminant means the difference never reaches zero, so the curves never
            // cross.
            float disc = b * b - 4f * a * c;
            if (disc < 0f) return 0f;                 // never catches up
            float sq = Mathf.Sqrt(disc);
            // Example: aA = 2, aB = 0, uA = 0, uB = 4, with equal starts, gives a = 1, b = −4, c =
            // 0. Then t1 = 0 is rejected, and t2 = 4 is returned.
            float t1 = (-b - sq) / (2f * a);
            float t2 = (-b + sq) / (2f * a);
            // When a is negative, t1 is the larger root. The smaller positive root is therefore
            // chosen explicitly rather than by order.
            float best = 0f;
            if (t1 > 1e-4f) best = t1;
            if (t2 > 1e-4f && (best <= 0f || t2 < best)) best = t2;
            return best;
        }

        /// <summary>
        /// Resets only the flags and markers. Coefficients and axis ranges keep their last values,
        /// and the axes and titles are still drawn.
        /// </summary>
        public void Clear()
        {
            _hasData = false;
            _hasCatch = false;
            HideMarker();
            SetVerticesDirty();
            RefreshLabels();
        }

        /// <summary>Places the live body dots on the curves at a given simulation time (seconds).</summary>
        public void SetMarker(float timeSeconds)
        {
            // The markers are hidden when there is no data or when the time given is not a finite
            // number.
            if (!_hasData || !IsFinite(timeSeconds))
            {
                HideMarker();
                return;
            }

            // Times beyond the plotted range pin the dots to the right edge instead of leaving the
            // plot.
            float t = Mathf.Clamp(timeSeconds, 0f, _maxT);
            PlaceMarker(curveAMarkerDot, t, CurveA(t));
            PlaceMarker(curveBMarkerDot, t, CurveB(t));
        }

        void PlaceMarker(RectTransform dot, float t, float s)
        {
            if (!dot) return;
            dot.gameObject.SetActive(true);
            // Position is clamped to [0, _maxS], the same band the curves are clamped to, so each
            // dot stays on its drawn line.
            dot.anchoredPosition = DataToLocal(t, Mathf.Clamp(s, 0f, _maxS));
        }

        void HideMarker()
        {
            if (curveAMarkerDot) curveAMarkerDot.gameObject.SetActive(false);
            if (curveBMarkerDot) curveBMarkerDot.gameObject.SetActive(false);
        }

        void ApplyMarkerTint()
        {
            // Tinting runs only inside SetData. A curve color changed later reaches the dots only
            // on the next SetData call.
            if (!tintMarkersToCurveColor) return;
            TintMarker(curveAMarkerDot, curveAColor);
            TintMarker(curveBMarkerDot, curveBColor);
        }

        static void TintMarker(RectTransform dot, Color col)
        {
            if (!dot) return;
            Graphic g = dot.GetComponent<Graphic>();
            if (g) g.color = col;
        }

        // ---------------------------------------------------------------
        //  Scaling
        // ---------------------------------------------------------------
        void RecalculateScale()
        {
            // With a catch-up, the range extends past the meeting time by at least 1%. Example:
            // catch at 4 s with headroom 1.15 gives 4.6. NiceStep(4.6 / 7 ≈ 0.657) gives 1, so
            // _maxT becomes 5.
            float rangeT = _hasCatch ? _catchTime * Mathf.Max(1.01f, timeHeadroom) : Mathf.Max(1f, fallbackMaxT);
            _stepT = NiceStep(rangeT / 7f);
            _maxT = Mathf.Ceil(rangeT / _stepT) * _stepT;
            if (_maxT <= 0f || !IsFinite(_maxT)) _maxT = 1f;

            // Only the two values at _maxT are compared. Points earlier in the range that exceed
            // _maxS are clamped to the top when drawn.
            float topS = Mathf.Max(CurveA(_maxT), CurveB(_maxT));   // higher curve end decides the y-range
            if (!IsFinite(topS) || topS <= 0f) topS = 1f;
            // Aims for about 4 vertical divisions, against about 7 horizontal ones, then rounds
            // the top up to a whole number of steps.
            _stepS = NiceStep(topS / 4f);
            _maxS = Mathf.Ceil(topS / _stepS) * _stepS;
            if (_maxS <= 0f || !IsFinite(_maxS)) _maxS = 1f;
        }

        /// <summary>
        /// Rounds a step up to 1, 2, 2.5, 5 or 10 times a power of ten. Example: 23 gives magnitude
        /// 10 and norm 2.3, which rounds to 2.5, so the step is 25.
        /// </summary>
        static float NiceStep(float rough)
        {
            if (rough <= 0f || !IsFinite(rough)) return 1f;
            // The floor of log10 gives the largest power of ten not above rough, so norm falls in
            // [1, 10).
            float magnitude = Mathf.Pow(10f, Mathf.Floor(Mathf.Log10(rough)));
            float norm = rough / magnitude;
            float nice;
            if (norm <= 1f) nice = 1f;
            else if (norm <= 2f) nice = 2f;
            else if (norm <= 2.5f) nice = 2.5f;
            else if (norm <= 5f) nice = 5f;
            else nice = 10f;
            return nice * magnitude;
        }

        static bool IsFinite(float x) => !float.IsNaN(x) && !float.IsInfinity(x);

        // ---------------------------------------------------------------
        //  Geometry (computed from the RectTransform each draw)
        // ---------------------------------------------------------------
        [HeaderAttribute("Plot Margins (pixels)")]
        public float marginLeft = 52f;
        public float marginBottom = 34f;
        public float marginTop = 34f;
        public float marginRight = 26f;
        [HeaderAttribute("Colors")]
        public Color axisColor = new Color(0.180f, 0.851f, 0.878f); // #2ED9E0 cyan axes
        public Color gridColor = new Color(0.070f, 0.200f, 0.345f); // #123358 grid navy
        public Color curveAColor = new Color(0.208f, 0.851f, 0.478f); // #35D97A green
        public Color curveBColor = new Color(0.941f, 0.565f, 0.165f); // #F0902A orange
        public Color intersectionColor = new Color(0.949f, 0.965f, 0.980f);
        public Color tickTextColor = new Color(0.560f, 0.650f, 0.760f);
        public Color dotInnerColor = new Color(0.027f, 0.090f, 0.176f);
        [HeaderAttribute("Line Widths")]
        public float axisWidth = 2.2f;
        public float gridWidth = 1f;
        public float plotWidth = 3.2f;
        public float dashWidth = 2f;
        public float dashLength = 7f;
        public float dashGap = 5f;
        [RangeAttribute(16, 300)]
        public int curveSamples = 150;
        [HeaderAttribute("Grid")]
        public bool showGrid = true;
        [HeaderAttribute("Range")]
        [TooltipAttribute("Catch-up point-er koto guun porjonto plot cholbe.")]
        public float timeHeadroom = 1.15f;
        [TooltipAttribute("Catch-up na thakle x-axis koto second porjonto dekhabe.")]
        public float fallbackMaxT = 10f;
        [HeaderAttribute("Labels")]
        public bool showAxisNumbers = true;
        public float tickFontSize = 13f;
        public string yAxisTitle = "S (m)";
        public string xAxisTitle = "t (s)";
        [HeaderAttribute("Legend")]
        public bool showLegend = true;
        public string curveALegendText = "A";
        public string curveBLegendText = "B";
        public string intersectionLegendText = "Catch-up";
        public float legendFontSize = 13f;
        public float legendSwatchWidth = 22f;
        public float legendSwatchGap = 6f;
        public float legendItemWidth = 118f;
        [HeaderAttribute("Live Markers")]
        public RectTransform curveAMarkerDot;
        public RectTransform curveBMarkerDot;
        public bool tintMarkersToCurveColor = true;
        public GameObject labelPrefab;

        /// <summary>
        /// Placeholder ranges used until the first SetData; RecalculateScale overwrites them.
        /// </summary>
        float _maxT = 10f, _maxS = 100f;
        float _stepT = 2f, _stepS = 20f;
        /// <summary>
        /// These are the plot origin and size in local rect units. CacheRect refreshes them before
        /// each mesh build and each label refresh.
        /// </summary>
        float _x0, _y0, _plotW, _plotH;
        /// <summary>
        /// Every generated vertex shares this one UV, so the mesh's appearance comes from the
        /// vertex colors.
        /// </summary>
        static readonly Vector2 UV = Vector2.zero;
        /// <summary>
        /// Pooled label objects are reused in the order they are placed. _labelsUsed counts how
        /// many are active in the current refresh.
        /// </summary>
        readonly List<RectTransform> _labelPool = new List<RectTransform>();
        int _labelsUsed;

        void CacheRect()
        {
            Rect r = rectTransform.rect;
            // The minimum of 1 keeps the plot from collapsing to zero or negative size when the
            // margins exceed the rect.
            _x0 = r.xMin + marginLeft;
            _y0 = r.yMin + marginBottom;
            _plotW = Mathf.Max(1f, r.width - marginLeft - marginRight);
            _plotH = Mathf.Max(1f, r.height - marginBottom - marginTop);
        }

        Vector2 DataToLocal(float t, float s)
        {
            // A linear map from data to local space. For example, t = _maxT / 2 lands exactly at
            // mid-width of the plot area.
            return new Vector2(_x0 + (t / _maxT) * _plotW, _y0 + (s / _maxS) * _plotH);
        }

        // ---------------------------------------------------------------
        //  Drawing
        // ---------------------------------------------------------------
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Order sets the layering: the grid is under the axes, which are under the curves and
            // the intersection.
            vh.Clear();
            CacheRect();
            if (showGrid) DrawGrid(vh);
            DrawAxes(vh);

            if (_hasData)
            {
                AddCurve(vh, CurveB, curveBColor); // B first, so A stays readable on top
                AddCurve(vh, CurveA, curveAColor);
                DrawIntersection(vh);
                if (showLegend) DrawLegendSwatches(vh);
            }
        }

        void DrawGrid(VertexHelper vh)
        {
            // The 0.001 tolerance absorbs float drift from repeated addition, so the line at the
            // maximum is still drawn.
            for (float t = 0f; t <= _maxT + 0.001f; t += _stepT)
                AddLine(vh, DataToLocal(t, 0f), DataToLocal(t, _maxS), gridWidth, gridColor);
            for (float s = 0f; s <= _maxS + 0.001f; s += _stepS)
                AddLine(vh, DataToLocal(0f, s), DataToLocal(_maxT, s), gridWidth, gridColor);
        }

        void DrawAxes(VertexHelper vh)
        {
            Vector2 o = DataToLocal(0f, 0f);
            Vector2 xEnd = DataToLocal(_maxT, 0f);
            Vector2 yEnd = DataToLocal(0f, _maxS);

            AddLine(vh, o, xEnd, axisWidth, axisColor);
            AddLine(vh, o, yEnd, axisWidth, axisColor);

            // arrowheads at each axis tip
            AddTriangle(vh, xEnd,
                xEnd + new Vector2(-9f, 4f), xEnd + new Vector2(-9f, -4f), axisColor);
            AddTriangle(vh, yEnd,
                yEnd + new Vector2(-4f, -9f), yEnd + new Vector2(4f, -9f), axisColor);
        }

        void AddCurve(VertexHelper vh, Func<float, float> fn, Color col)
        {
            int n = Mathf.Max(2, curveSamples);
            // Positions are clamped to [0, _maxS], so negative positions run along the time axis
            // instead of below it.
            Vector2 prev = DataToLocal(0f, Mathf.Clamp(fn(0f), 0f, _maxS));
            for (int i = 1; i <= n; i++)
            {
                // With n = 150, each segment spans _maxT / 150 seconds.
                float t = _maxT * i / n;
                Vector2 next = DataToLocal(t, Mathf.Clamp(fn(t), 0f, _maxS));
                AddLine(vh, prev, next, plotWidth, col);
                // A square dot at each joint fills the gap left where two segment quads meet at an
                // angle.
                AddDot(vh, prev, plotWidth * 0.5f, col);
                prev = next;
            }
        }

        void DrawIntersection(VertexHelper vh)
        {
            if (!_hasCatch) return;
            // Skips the marker when the meeting point falls outside the plotted axes.
            if (_catchTime > _maxT || _catchDist > _maxS) return;
            Vector2 p = DataToLocal(_catchTime, _catchDist);
            Vector2 onX = DataToLocal(_catchTime, 0f);
            Vector2 onY = DataToLocal(0f, _catchDist);

            AddDashedLine(vh, onX, p, dashWidth, intersectionColor, dashLength, dashGap);
            AddDashedLine(vh, onY, p, dashWidth, intersectionColor, dashLength, dashGap);
            // A light outer disc is drawn first, then a smaller dark disc on top, which leaves a
            // ring.
            AddCircle(vh, p, plotWidth * 2.3f, intersectionColor);
            AddCircle(vh, p, plotWidth * 1.4f, dotInnerColor, 24);
        }

        void DrawLegendSwatches(VertexHelper vh)
        {
            Rect r = rectTransform.rect;
            // The legend row sits inside the top margin, 45% of marginTop below the rect's top
            // edge.
            float ly = r.yMax - marginTop * 0.45f;
            float lx = _x0;
            AddLine(vh, new Vector2(lx, ly), new Vector2(lx + legendSwatchWidth, ly), plotWidth, curveAColor);
            lx += legendItemWidth;
            AddLine(vh, new Vector2(lx, ly), new Vector2(lx + legendSwatchWidth, ly), plotWidth, curveBColor);
            lx += legendItemWidth;
            // The catch-up swatch appears only when a meeting exists, and uses a shorter fixed
            // dash pattern than the drop lines.
            if (_hasCatch)
                AddDashedLine(vh, new Vector2(lx, ly), new Vector2(lx + legendSwatchWidth, ly), dashWidth, intersectionColor, 5f, 4f);
        }

        // ---------------------------------------------------------------
        //  Axis number + legend labels (pooled TMP)
        // ---------------------------------------------------------------
        void RefreshLabels()
        {
            // Without a prefab, or with both label kinds off, every pooled label is hidden and
            // nothing new is created.
            if (labelPrefab == null || (!showAxisNumbers && !showLegend))
            {
                HideAllLabels();
                return;
            }

            // RefreshLabels is called from SetData and Clear, outside the mesh build, so the rect
            // geometry is re-read here.
            CacheRect();
            _labelsUsed = 0;

            if (showAxisNumbers)
            {
                // Axis names next to the axis tips
                Vector2 yHead = DataToLocal(0f, _maxS);
                // The axis titles are placed even without data, using the current or default
                // ranges.
                PlaceLabel(yAxisTitle, new Vector2(yHead.x - 4f, yHead.y + 15f),
                    tickFontSize, tickTextColor, TextAlignmentOptions.Center);
                Vector2 xHead = DataToLocal(_maxT, 0f);
                PlaceLabel(xAxisTitle, new Vector2(xHead.x + 8f, xHead.y - 16f),
                    tickFontSize, tickTextColor, TextAlignmentOptions.Center);

                if (_hasData)
                {
                    // Decimals are shown only as far as the step needs, such as 0.25 or 2.5, so tick
                    // labels stay distinct.
                    string tFmt = _stepT < 1f ? "0.###" : "0.#";
                    // Tick labels use the same tolerance and step walk as DrawGrid, so each number
                    // sits under a grid line.
                    for (float t = 0f; t <= _maxT + 0.001f; t += _stepT)
                    {
                        Vector2 p = DataToLocal(t, 0f);
                        PlaceLabel(t.ToString(tFmt), new Vector2(p.x, p.y - 15f),
                            tickFontSize, tickTextColor, TextAlignmentOptions.Center);
                    }

                    string sFmt = _stepS < 1f ? "0.###" : "0.#";
                    for (float s = 0f; s <= _maxS + 0.001f; s += _stepS)
                    {
                        Vector2 p = DataToLocal(0f, s);
                        PlaceLabel(s.ToString(sFmt), new Vector2(p.x - 26f, p.y),
                            tickFontSize, tickTextColor, TextAlignmentOptions.Right);
                    }
                }
            }

            if (showLegend && _hasData)
            {
                Rect r = rectTransform.rect;
                float ly = r.yMax - marginTop * 0.45f;
                // Starts each text just past its swatch plus the gap, following the same
                // legendItemWidth spacing as DrawLegendSwatches.
                float lx = _x0 + legendSwatchWidth + legendSwatchGap;
                PlaceLabel(curveALegendText, new Vector2(lx, ly), legendFontSize, curveAColor, TextAlignmentOptions.Left);
                lx += legendItemWidth;
                PlaceLabel(curveBLegendText, new Vector2(lx, ly), legendFontSize, curveBColor, TextAlignmentOptions.Left);
                lx += legendItemWidth;
                if (_hasCatch)
                    PlaceLabel(intersectionLegendText, new Vector2(lx, ly), legendFontSize, intersectionColor, TextAlignmentOptions.Left);
            }

            // Pool entries beyond those placed in this refresh are deactivated rather than
            // destroyed.
            for (int i = _labelsUsed; i < _labelPool.Count; i++)
                _labelPool[i].gameObject.SetActive(false);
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
                // New labels are parented under this graphic, so their anchored positions share
                // the plot's local space.
                GameObject go = Instantiate(labelPrefab, rectTransform);
                rt = go.GetComponent<RectTransform>();
                if (rt == null) rt = go.AddComponent<RectTransform>();
                _labelPool.Add(rt);
            }
            rt.gameObject.SetActive(true);
            rt.anchoredPosition = anchoredPos;

            TMP_Text txt = rt.GetComponent<TMP_Text>();
            // When the prefab has no TMP_Text, the counter is not advanced. The same active object
            // is then reused by the next call.
            if (txt == null) return;
            txt.text = text;
            txt.fontSize = fontSize;
            txt.color = col;
            txt.alignment = align;
            txt.richText = true;
            txt.raycastTarget = false;
            _labelsUsed++;
        }

        void HideAllLabels()
        {
            foreach (RectTransform t in _labelPool)
                if (t != null) t.gameObject.SetActive(false);
            _labelsUsed = 0;
        }

        // ---------------------------------------------------------------
        //  Quad/triangle primitives
        // ---------------------------------------------------------------
        void AddLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            Vector2 d = (b - a);
            // Zero-length segments are skipped, which also avoids normalizing a zero vector.
            if (d.sqrMagnitude < 1e-6f) return;
            d.Normalize();
            // The perpendicular, scaled to half the width, turns the segment into a four-vertex
            // quad made of two triangles.
            Vector2 n = new Vector2(-d.y, d.x) * (width * 0.5f);
            int i = vh.currentVertCount;
            vh.AddVert(a - n, col, UV);
            vh.AddVert(a + n, col, UV);
            vh.AddVert(b + n, col, UV);
            vh.AddVert(b - n, col, UV);
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i, i + 2, i + 3);
        }

        void AddDashedLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col, float dash, float gap)
        {
            float len = Vector2.Distance(a, b);
            if (len < 0.01f) return;
            Vector2 dir = (b - a) / len;
            float pos = 0f;
            // Example: length 20, dash 7, gap 5 draws 0–7 and 12–19. The next start, 24, ends the
            // loop.
            while (pos < len)
            {
                float end = Mathf.Min(pos + dash, len);
                AddLine(vh, a + dir * pos, a + dir * end, width, col);
                pos = end + gap;
            }
        }

        void AddQuad(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color col)
        {
            int i = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddVert(d, col, UV);
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i, i + 2, i + 3);
        }

        void AddTriangle(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Color col)
        {
            int i = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddTriangle(i, i + 1, i + 2);
        }

        void AddDot(VertexHelper vh, Vector2 center, float radius, Color col)
        {
            // Dots are axis-aligned squares, not circles.
            AddQuad(vh,
                center + new Vector2(-radius, -radius),
                center + new Vector2(-radius, radius),
                center + new Vector2(radius, radius),
                center + new Vector2(radius, -radius), col);
        }

        void AddCircle(VertexHelper vh, Vector2 center, float radius, Color col, int sides = 24)
        {
            // This is the index of the center vertex. The rim is sides + 1 vertices, with the last
            // repeating the first at 2π, so the final triangle closes the fan.
            int rim = vh.currentVertCount;
            vh.AddVert(center, col, UV);
            for (int i = 0; i <= sides; i++)
            {
                float a = Mathf.PI * 2f * i / sides;
                vh.AddVert(center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius, col, UV);
            }
            for (int i = 1; i <= sides; i++)
                vh.AddTriangle(rim, rim + i, rim + i + 1);
        }
    }
}
