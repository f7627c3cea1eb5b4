/*
 * Draws a distance–time graph for two buses that both start at zero distance at t = 0 and move
 * with constant acceleration, and marks the point where bus 1 catches bus 2. SetData checks the
 * four inputs, solves for the catch-up point, picks rounded axis ranges, flags the mesh for
 * rebuilding and refreshes the pooled TMP labels at once. Unity later calls OnPopulateMesh, which
 * draws the grid, axes, curves, catch-up node and legend swatches. The mesh pass and the label
 * pass share the cached ranges, tick steps and plot rectangle, so both must read the same
 * RecalculateScale result to line up. SetMarker moves external dot RectTransforms along the curves
 * using that same mapping.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

namespace PhysicsSim
{
    /// <summary>
    /// Two-bus একই সময়ে s-t graph — clean UI component.
    ///
    /// Line/dot/legend/axis shape-গুলো CanvasRenderer-এর mesh হিসেবে draw করা হয়।
    /// Tick numbers, axis titles ও legend names labelPrefab থেকে তৈরি TMP label দিয়ে দেখানো হয়।
    ///
    /// ভিজ্যুয়াল উদ্দেশ্য:
    ///   • teal axes, faint grid, thin tick numbers
    ///   • রঙিন curves, top legend strip, subtle markers
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class TwoBusDistanceTimeGraph : Graphic
    {
        // ── Inspector ───────────────────────────────────────────────────────
        [Header("Plot Margins (pixels)")]
        public float marginLeft   = 52f;   // room for "S (m)" + tick numbers
        public float marginBottom = 34f;   // room for tick numbers + "t (s)"
        public float marginTop    = 34f;   // room for legend strip
        public float marginRight  = 26f;

        [Header("Colors")]
        public Color axisColor        = new Color(0.180f, 0.851f, 0.878f, 1f);
        public Color gridColor        = new Color(0.070f, 0.200f, 0.345f, 1f);
        public Color bus1Color        = new Color(0.208f, 0.851f, 0.478f, 1f);
        public Color bus2Color        = new Color(0.941f, 0.565f, 0.165f, 1f);
        public Color intersectionColor= new Color(0.949f, 0.965f, 0.980f, 1f);
        public Color tickTextColor    = new Color(0.560f, 0.650f, 0.760f, 1f);
        public Color dotInnerColor    = new Color(0.027f, 0.090f, 0.176f, 1f);

        [Header("Line Widths")]
        public float axisWidth  = 2.2f;
        public float gridWidth  = 1.0f;
        public float plotWidth  = 3.2f;
        public float dashWidth  = 2.0f;
        public float dashLength = 7f, dashGap = 5f;
        /// <summary>
        /// This is the number of straight segments per curve, and AddCurve uses at least 2.
        /// </summary>
        [Range(16, 300)] public int curveSamples = 150;

        [Header("Grid")]
        public bool showGrid = true;

        [Header("Range")]
        [Tooltip("Catch-up point-er koto guun porjonto plot cholbe.")]
        public float timeHeadroom  = 1.15f;
        [Tooltip("Catch-up na thakle x-axis koto second porjonto dekhabe.")]
        public float fallbackMaxT  = 10f;

        [Header("Labels")]
        public bool  showAxisNumbers = true;
        public float tickFontSize    = 13f;
        public string yAxisTitle     = "S (m)";
        public string xAxisTitle     = "t (s)";

        [Header("Legend")]
        public bool   showLegend               = true;
        public string bus1LegendText           = "Bus 1";
        public string bus2LegendText           = "Bus 2";
        public string intersectionLegendText   = "Catch-up";
        public float  legendFontSize           = 13f;
        public float  legendSwatchWidth        = 22f;
        public float  legendSwatchGap          = 6f;
        public float  legendItemWidth          = 118f;

        [Header("Live Markers")]
        public RectTransform bus1MarkerDot;
        public RectTransform bus2MarkerDot;
        public bool tintMarkersToCurveColor = true;

        /// <summary>Optional reusable label prefab (RectTransform + TMP_Text).
        /// If null, tick/legend labels are skipped.</summary>
        public GameObject labelPrefab;

        // ── Cached data and visible range ───────────────────────────────────
        private bool _hasData;
        private bool _hasCatch;
        private float _u1, _a1, _u2, _a2;
        private float _catchTime, _catchDist;
        /// <summary>
        /// These are the axis ends in data units. After RecalculateScale they are whole multiples
        /// of _stepT and _stepS and are kept positive, so DataToLocal never divides by zero.
        /// </summary>
        private float _maxT = 10f, _maxS = 100f;
        private float _stepT = 2f, _stepS = 20f;
        /// <summary>
        /// These hold the plot-area origin and size in the rect's local pixels, and CacheRect
        /// rewrites them.
        /// </summary>
        private float _x0, _y0, _plotW, _plotH;

        /// <summary>
        /// Label instances are reused from one refresh to the next and are never destroyed;
        /// _labelsUsed counts how many the current refresh has placed.
        /// </summary>
        private readonly List<RectTransform> _labelPool = new List<RectTransform>();
        private int _labelsUsed;

        public float CatchTime => _catchTime;
        public float CatchDistance => _catchDist;
        public bool HasData => _hasData;
        public bool HasCatchUp => _hasCatch;

        /// <summary>
        /// This is displacement under constant acceleration, s = ut + ½at², measured from the
        /// shared start at s = 0.
        /// </summary>
        public float Bus1S(float t) => _u1 * t + 0.5f * _a1 * t * t;
        public float Bus2S(float t) => _u2 * t + 0.5f * _a2 * t * t;
        public float Bus1V(float t) => _u1 + _a1 * t;
        public float Bus2V(float t) => _u2 + _a2 * t;

        // ── API ─────────────────────────────────────────────────────────────
        public void SetData(float u1, float a1, float u2, float a2)
        {
            // A NaN or infinite input clears the graph instead of producing a broken scale.
            if (!IsFinite(u1) || !IsFinite(a1) || !IsFinite(u2) || !IsFinite(a2))
            {
                Clear();
                return;
            }

            // Negative or all-zero parameters cannot form a valid distance graph.
            if (u1 < 0f || a1 < 0f || u2 < 0f || a2 < 0f)
            {
                Clear();
                return;
            }
            // Negatives are already rejected above, so this only catches the case where all four
            // values are zero and both curves would stay flat at zero.
            if (u1 <= 0f && a1 <= 0f && u2 <= 0f && a2 <= 0f)
            {
                Clear();
                return;
            }

            _u1 = u1; _a1 = a1; _u2 = u2; _a2 = a2;

            // The distances are equal when (u1 − u2)t + ½(a1 − a2)t² = 0, and the root other than
            // zero is t = 2(u2 − u1)/(a1 − a2). That root is positive only when bus 1 starts
            // slower but accelerates harder. For example, u1 = 0, a1 = 2, u2 = 4, a2 = 0 gives t =
            // 4 s and distance 16 m.
            float relA   = a1 - a2;
            float relU   = u2 - u1;
            _hasCatch    = relA > 0f && relU > 0f;
            _catchTime   = _hasCatch ? (2f * relU / relA) : 0f;
            if (_hasCatch)
            {
                // A very small relA can make the division overflow to infinity, and this drops the
                // catch-up in that case.
                if (!IsFinite(_catchTime) || _catchTime <= 0f)
                {
                    _hasCatch  = false;
                    _catchTime = 0f;
                }
            }

            _catchDist = _hasCatch ? Bus1S(_catchTime) : 0f;
            if (_hasCatch)
            {
                if (!IsFinite(_catchDist) || _catchDist <= 0f)
                {
                    _hasCatch = false;
                    _catchDist = 0f;
                }
            }

            // The scale must be recalculated before RefreshLabels, because labels read _maxT,
            // _maxS and the steps right away, while the mesh rebuild happens later.
            _hasData   = true;
            RecalculateScale();
            ApplyMarkerTint();
            SetVerticesDirty();
            RefreshLabels();
        }

        /// <summary>
        /// Only the flags are reset; the old ranges stay. The next mesh pass therefore draws just
        /// the grid and axes at those ranges, and the labels keep only the axis titles.
        /// </summary>
        public void Clear()
        {
            _hasData   = false;
            _hasCatch  = false;
            HideMarker();
            SetVerticesDirty();
            RefreshLabels();
        }

        /// <summary>Position live Bus 1/Bus 2 dots at t=timeSeconds. Non-finite time hides markers.</summary>
        public void SetMarker(float timeSeconds)
        {
            // The time is clamped to the visible range, so after _maxT both dots stay at the right
            // edge.
            if (!_hasData || !IsFinite(timeSeconds)) { HideMarker(); return; }
            float t = Mathf.Clamp(timeSeconds, 0f, _maxT);
            PlaceMarker(bus1MarkerDot, t, Bus1S(t));
            PlaceMarker(bus2MarkerDot, t, Bus2S(t));
        }

        private void PlaceMarker(RectTransform dot, float t, float s)
        {
            if (!dot) return;
            dot.gameObject.SetActive(true);
            // The distance is clamped to _maxS so a bus beyond the top still shows its dot on the
            // top edge.
            dot.anchoredPosition = DataToLocal(t, Mathf.Clamp(s, 0f, _maxS));
        }

        private void HideMarker()
        {
            if (bus1MarkerDot) bus1MarkerDot.gameObject.SetActive(false);
            if (bus2MarkerDot) bus2MarkerDot.gameObject.SetActive(false);
        }

        private void ApplyMarkerTint()
        {
            // Tinting runs only from SetData, so changing a curve color later does not recolor the
            // dots until the next SetData.
            if (!tintMarkersToCurveColor) return;
            TintMarker(bus1MarkerDot, bus1Color);
            TintMarker(bus2MarkerDot, bus2Color);
        }

        private static void TintMarker(RectTransform dot, Color col)
        {
            if (!dot) return;
            var g = dot.GetComponent<Graphic>();
            if (g) g.color = col;
        }

        // ── Scale: round tick steps, not awkward 101 s ticks ────────────────
        private void RecalculateScale()
        {
            // The time axis aims for about 7 intervals and the distance axis for about 4. With a
            // catch-up at 4 s: the raw end is 4.6, 4.6/7 ≈ 0.657 rounds to a step of 1, and _maxT
            // = 5. With the example buses, the distances at 5 s are 25 and 20, 25/4 = 6.25 rounds
            // to a step of 10, and _maxS = 30.
            float rawMaxT = _hasCatch
                ? _catchTime * Mathf.Max(1.01f, timeHeadroom)
                : Mathf.Max(1f, fallbackMaxT);

            _stepT = NiceStep(rawMaxT / 7f);
            _maxT  = Mathf.Ceil(rawMaxT / _stepT) * _stepT;
            if (_maxT <= 0f || !IsFinite(_maxT)) _maxT = 1f;

            // All inputs are non-negative, so both curves never decrease, and their values at
            // _maxT are the largest on the plot.
            float maxS = Mathf.Max(Bus1S(_maxT), Bus2S(_maxT));
            if (!IsFinite(maxS) || maxS <= 0f) maxS = 1f;
            _stepS = NiceStep(maxS / 4f);
            _maxS  = Mathf.Ceil(maxS / _stepS) * _stepS;
            if (_maxS <= 0f || !IsFinite(_maxS)) _maxS = 1f;
        }

        /// <summary>1, 2, 2.5 or 5 × 10ⁿ rough-step nicing algorithm.</summary>
        private static float NiceStep(float rough)
        {
            // The decade is 10 raised to floor(log10(rough)), and the fraction within that decade
            // snaps upward to 1, 2, 2.5, 5 or 10. For example, 0.657 has decade 0.1 and fraction
            // 6.57, which gives 1.0; 3 gives 5.
            if (rough <= 0f || !IsFinite(rough)) return 1f;
            float mag  = Mathf.Pow(10f, Mathf.Floor(Mathf.Log10(rough)));
            float frac = rough / mag;
            float nice = frac <= 1f ? 1f : frac <= 2f ? 2f : frac <= 2.5f ? 2.5f : frac <= 5f ? 5f : 10f;
            return nice * mag;
        }

        private static bool IsFinite(float x) => !float.IsNaN(x) && !float.IsInfinity(x);

        // ── Geometry ─────────────────────────────────────────────────────────
        private void CacheRect()
        {
            // This is called by both the mesh pass and the label pass, because the rect size can
            // change between them.
            Rect r = rectTransform.rect;
            _x0    = r.xMin + marginLeft;
            _y0    = r.yMin + marginBottom;
            _plotW = Mathf.Max(1f, r.width  - marginLeft - marginRight);
            _plotH = Mathf.Max(1f, r.height - marginBottom - marginTop);
        }

        /// <summary>
        /// This is a linear map from (t, s) data values to local pixels inside the margins.
        /// </summary>
        private Vector2 DataToLocal(float t, float s)
            => new Vector2(_x0 + t / _maxT * _plotW, _y0 + s / _maxS * _plotH);

        // ── Drawing ──────────────────────────────────────────────────────────
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Later triangles draw over earlier ones, so the order is grid, then axes, then
            // curves, then the catch-up node.
            vh.Clear();
            CacheRect();
            if (showGrid) DrawGrid(vh);
            DrawAxes(vh);
            if (!_hasData) return;
            DrawCurves(vh);
            DrawIntersection(vh);
            if (showLegend) DrawLegendSwatches(vh);
        }

        private void DrawGrid(VertexHelper vh)
        {
            // The 0.001 tolerance lets the last grid line at _maxT survive float rounding from
            // repeated additions of the step.
            for (float t = 0f; t <= _maxT + 0.001f; t += _stepT)
                AddLine(vh, DataToLocal(t, 0f), DataToLocal(t, _maxS), gridWidth, gridColor);
            for (float s = 0f; s <= _maxS + 0.001f; s += _stepS)
                AddLine(vh, DataToLocal(0f, s), DataToLocal(_maxT, s), gridWidth, gridColor);
        }

        private void DrawAxes(VertexHelper vh)
        {
            Vector2 origin = DataToLocal(0f, 0f);
            Vector2 tMax   = DataToLocal(_maxT, 0f);
            Vector2 sMax   = DataToLocal(0f, _maxS);

            // L-axes first.
            AddLine(vh, origin, tMax, axisWidth, axisColor);
            AddLine(vh, origin, sMax, axisWidth, axisColor);

            // Triangular arrow heads.
            AddTriangle(vh, tMax, tMax + new Vector2(-9f, 4f), tMax + new Vector2(-9f, -4f), axisColor);
            // Each arrow head is a triangle 9 px long and 8 px wide, pointing along its axis.
            AddTriangle(vh, sMax, sMax + new Vector2(-4f, -9f), sMax + new Vector2(4f, -9f), axisColor);
        }

        private void DrawCurves(VertexHelper vh)
        {
            // Draw Bus 2 then Bus 1, so Bus 1 lies on top
            AddCurve(vh, Bus2S, bus2Color);
            // Bus 1 is added last, so where the two curves cross it draws over Bus 2.
            AddCurve(vh, Bus1S, bus1Color);
        }

        private void AddCurve(VertexHelper vh, System.Func<float, float> fn, Color col)
        {
            int n = Mathf.Max(2, curveSamples);
            // Distances are clamped to _maxS, so any part of a curve above the top runs flat along
            // the top edge.
            Vector2 prev = DataToLocal(0f, Mathf.Clamp(fn(0f), 0f, _maxS));
            for (int i = 1; i <= n; i++)
            {
                float t = _maxT * i / n;
                Vector2 cur = DataToLocal(t, Mathf.Clamp(fn(t), 0f, _maxS));
                AddLine(vh, prev, cur, plotWidth, col);
                // A square at each joint covers the gaps between segment quads where the curve
                // bends; the final end point gets no square.
                AddDot(vh, prev, plotWidth * 0.5f, col);
                prev = cur;
            }
        }

        private void DrawIntersection(VertexHelper vh)
        {
            if (!_hasCatch) return;
            // With the headroom at least 1.01 and both curves non-decreasing, the catch-up point
            // normally lies inside the range; this check covers the fallback cases.
            if (_catchTime > _maxT || _catchDist > _maxS) return;

            Vector2 p   = DataToLocal(_catchTime, _catchDist);
            Vector2 bT  = DataToLocal(_catchTime, 0f);
            Vector2 bS  = DataToLocal(0f, _catchDist);

            // Dashed guides to the axes
            AddDashedLine(vh, bT, p, dashWidth, intersectionColor, dashLength, dashGap);
            AddDashedLine(vh, bS, p, dashWidth, intersectionColor, dashLength, dashGap);

            // Catch-up node: light ring around a dark core
            AddCircle(vh, p, plotWidth * 2.3f, intersectionColor);
            AddCircle(vh, p, plotWidth * 1.4f, dotInnerColor);
        }

        private void DrawLegendSwatches(VertexHelper vh)
        {
            // The legend row sits 45% of the top margin below the rect's top, and RefreshLabels
            // uses the same y and the same item spacing so each name lands to the right of its
            // swatch.
            float y = rectTransform.rect.yMax - marginTop * 0.45f;
            float x = _x0;

            AddLine(vh, new Vector2(x, y), new Vector2(x + legendSwatchWidth, y), plotWidth, bus1Color);
            x += legendItemWidth;
            AddLine(vh, new Vector2(x, y), new Vector2(x + legendSwatchWidth, y), plotWidth, bus2Color);

            x += legendItemWidth;
            if (_hasCatch)
                AddDashedLine(vh, new Vector2(x, y), new Vector2(x + legendSwatchWidth, y),
                              dashWidth, intersectionColor, 5f, 4f);
        }

        private void RefreshLabels()
        {
            if (labelPrefab == null || (!showAxisNumbers && !showLegend))
            {
                HideAllLabels();
                return;
            }

            // The rect is cached here too, because labels can be refreshed before any mesh pass
            // has run.
            CacheRect();
            // Labels are handed out from the pool in order from the start, so each refresh
            // overwrites the earlier instances.
            _labelsUsed = 0;

            // Axis titles
            if (showAxisNumbers)
            {
                // The axis titles are placed even without data, so they stay visible after Clear.
                Vector2 sMax = DataToLocal(0f, _maxS);
                PlaceLabel(yAxisTitle, new Vector2(sMax.x - 4f, sMax.y + 15f), tickFontSize, tickTextColor, TextAlignmentOptions.Center);
                Vector2 tMax = DataToLocal(_maxT, 0f);
                PlaceLabel(xAxisTitle, new Vector2(tMax.x + 8f, tMax.y - 16f), tickFontSize, tickTextColor, TextAlignmentOptions.Center);

                if (_hasData)
                {
                    // Decimals are shown only as far as the step needs, so ticks like 0.25 or 2.5
                    // don't read as rounded values.
                    string fmtT = _stepT < 1f ? "0.###" : "0.#";
                    for (float t = 0f; t <= _maxT + 0.001f; t += _stepT)
                    {
                        Vector2 p = DataToLocal(t, 0f);
                        PlaceLabel(t.ToString(fmtT), new Vector2(p.x, p.y - 15f), tickFontSize, tickTextColor,
                                   TextAlignmentOptions.Center);
                    }
                    string fmtS = _stepS < 1f ? "0.###" : "0.#";
                    for (float s = 0f; s <= _maxS + 0.001f; s += _stepS)
                    {
                        Vector2 p = DataToLocal(0f, s);
                        PlaceLabel(s.ToString(fmtS), new Vector2(p.x - 26f, p.y), tickFontSize, tickTextColor,
                                   TextAlignmentOptions.Right);
                    }
                }
            }

            // Legend names
            if (showLegend && _hasData)
            {
                float y = rectTransform.rect.yMax - marginTop * 0.45f;
                float x = _x0 + legendSwatchWidth + legendSwatchGap;
                PlaceLabel(bus1LegendText, new Vector2(x, y), legendFontSize, bus1Color, TextAlignmentOptions.Left);
                x += legendItemWidth;
                PlaceLabel(bus2LegendText, new Vector2(x, y), legendFontSize, bus2Color, TextAlignmentOptions.Left);
                x += legendItemWidth;
                if (_hasCatch)
                    PlaceLabel(intersectionLegendText, new Vector2(x, y), legendFontSize, intersectionColor, TextAlignmentOptions.Left);
            }

            // Pool entries that this refresh did not use are hidden rather than destroyed.
            for (int i = _labelsUsed; i < _labelPool.Count; i++)
                _labelPool[i].gameObject.SetActive(false);
        }

        private void PlaceLabel(string text, Vector2 anchoredPos, float fontSize, Color col,
                                TextAlignmentOptions align)
        {
            RectTransform rt;

            if (_labelsUsed < _labelPool.Count)
            {
                rt = _labelPool[_labelsUsed];
            }
            else
            {
                // New instances are parented to this graph, so anchoredPosition is in the same
                // local space as DataToLocal.
                GameObject go = Instantiate(labelPrefab, rectTransform);
                rt = go.GetComponent<RectTransform>();
                if (rt == null) rt = go.AddComponent<RectTransform>();
                _labelPool.Add(rt);
            }

            rt.gameObject.SetActive(true);
            rt.anchoredPosition = anchoredPos;

            TMP_Text tmp = rt.GetComponent<TMP_Text>();
            // Without a TMP_Text the instance is left active but not counted, so the next label
            // reuses the same instance.
            if (tmp == null) return;

            tmp.text      = text;
            tmp.fontSize  = fontSize;
            tmp.color     = col;
            tmp.alignment = align;
            tmp.richText  = true;
            tmp.raycastTarget = false;
            _labelsUsed++;
        }

        private void HideAllLabels()
        {
            foreach (var rt in _labelPool)
                if (rt != null) rt.gameObject.SetActive(false);
            _labelsUsed = 0;
        }

        // ── Mesh primitives ──────────────────────────────────────────────────
        private static readonly Vector2 UV = Vector2.zero;

        private void AddLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            Vector2 d = b - a;
            // A segment of near-zero length is skipped, because normalizing it would give no
            // usable direction.
            if (d.sqrMagnitude < 1e-6f) return;
            d.Normalize();
            // This is the perpendicular offset of half the width; pushing both ends out each way
            // makes a quad of two triangles.
            Vector2 n = new Vector2(-d.y, d.x) * (width * 0.5f);

            int i = vh.currentVertCount;
            vh.AddVert(a - n, col, UV);
            vh.AddVert(a + n, col, UV);
            vh.AddVert(b + n, col, UV);
            vh.AddVert(b - n, col, UV);
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i, i + 2, i + 3);
        }

        private void AddDashedLine(VertexHelper vh, Vector2 a, Vector2 b,
                                   float width, Color col, float dash, float gap)
        {
            float len = Vector2.Distance(a, b);
            if (len < 0.01f) return;
            Vector2 dir = (b - a) / len;
            // Dashes start every dash + gap along the line, and the last one is cut at the end.
            // For length 20 with 7 and 5, the dashes run 0–7 and 12–19.
            for (float d = 0f; d < len; d += dash + gap)
                AddLine(vh, a + dir * d, a + dir * Mathf.Min(d + dash, len), width, col);
        }

        private void AddQuad(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color col)
        {
            int i = vh.currentVertCount;
            vh.AddVert(a, col, UV); vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV); vh.AddVert(d, col, UV);
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i, i + 2, i + 3);
        }

        private void AddTriangle(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Color col)
        {
            int i = vh.currentVertCount;
            vh.AddVert(a, col, UV); vh.AddVert(b, col, UV); vh.AddVert(c, col, UV);
            vh.AddTriangle(i, i + 1, i + 2);
        }

        /// <summary>
        /// The dot is an axis-aligned square with half-side radius.
        /// </summary>
        private void AddDot(VertexHelper vh, Vector2 center, float radius, Color col)
            => AddQuad(vh,
                center + new Vector2(-radius, -radius), center + new Vector2(-radius,  radius),
                center + new Vector2( radius,  radius), center + new Vector2( radius, -radius),
                col);

        private void AddCircle(VertexHelper vh, Vector2 center, float radius, Color col, int sides = 24)
        {
            int i0 = vh.currentVertCount;
            vh.AddVert(center, col, UV);
            // The rim gets sides + 1 vertices, and the last one repeats angle 0 so the triangle
            // fan closes.
            for (int i = 0; i <= sides; i++)
            {
                float ang = Mathf.PI * 2f * i / sides;
                vh.AddVert(center + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * radius, col, UV);
            }
            for (int i = 1; i <= sides; i++) vh.AddTriangle(i0, i0 + i, i0 + i + 1);
        }
    }
}
