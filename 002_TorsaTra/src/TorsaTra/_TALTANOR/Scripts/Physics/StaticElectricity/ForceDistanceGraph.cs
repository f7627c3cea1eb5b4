/*
 * Draws an inverse-square force-versus-distance plot as a custom UI mesh. It shows a faint
 * reference curve kq/r² with a diamond at its base point, and a brighter current curve with dashed
 * guides running to the current point. SetBaseline must be called before SetCurrent has any effect
 * on the scale, because RecalculateScale returns early until a baseline exists. Axis ranges are
 * rounded up to 1–2–5 steps times five grid divisions and can grow to fit the current point; the
 * chosen power of ten drives both the axis titles and the tick labels. The mesh is rebuilt in
 * OnPopulateMesh after SetVerticesDirty, while the pooled TMP tick labels and the optional marker
 * objects are moved directly in local space.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.StaticElectricity
{
    /// <summary>
    /// Inverse-square force vs distance graph.  Draws a reference curve kq/r²
    /// with its base point, and the current curve with a marker and value tag
    /// at the current distance.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class ForceDistanceGraph : Graphic
    {
        // Fixed grid: exactly 5 columns × 5 rows.
        private const int Cols = 5;
        private const int Rows = 5;

        // Generated axis number labels are named with this prefix.
        private const string LabelPrefix = "CoulombAxisLabel_";

        // ---------------------------------------------------------------
        #region Inspector
        [Header("Layout (RectTransform)")]
        public float marginLeft = 52f;
        public float marginBottom = 40f;
        public float marginTop = 20f;
        public float marginRight = 26f;

        /// <summary>
        /// Before rounding, the x axis must reach at least this multiple of the baseline distance.
        /// For example, base r = 0.2 gives 0.6, which NiceAxisMax rounds to 1.0.
        /// </summary>
        public float xRangeFactor = 3f;
        [Tooltip("y অক্ষ ≥ এত গুণ F₀")]
        public float yRangeFactor = 4f;
        [Tooltip("বর্তমান বিন্দু অক্ষের বাইরে গেলে অক্ষ বড় হবে")]
        public bool autoExpand = true;

        [Header("Colors")]
        public Color axisColor = new(0.15f, 0.83f, 0.88f); // cyan axes
        public Color gridColor = new(0.07f, 0.2f, 0.37f);
        public Color curveColor = new(0.333f, 0.902f, 0.824f);
        public Color baseCurveColor = new(0.55f, 0.62f, 0.70f, 0.55f);
        public Color pointColor = new(1f, 0.784f, 0.341f);
        public Color basePointColor = new(1f, 1f, 1f, 0.7f);
        public Color guideColor = new(1f, 0.784f, 0.341f, 0.45f);

        [Header("Line widths (pixels)")]
        public float axisWidth = 2.4f;
        public float gridWidth = 1f;
        public float plotWidth = 4f;
        public float dashLength = 7f;
        public float dashGap = 5f;
        /// <summary>
        /// The number of straight segments each curve is built from.
        /// </summary>
        [Range(16, 256)]
        public int samples = 96;

        /// <summary>
        /// The full width of the current-point diamond. The base-point diamond uses 0.7 of it.
        /// </summary>
        public float pointSize = 14f;
        /// <summary>
        /// This offset is added to the marker position to place the value tag.
        /// </summary>
        public Vector2 markerLabelOffset = new(0f, 22f);

        [Header("Axis numbers")]
        public bool showAxisNumbers = true;
        public float axisLabelFontSize = 14f;
        public bool overrideLabelColor = true;
        public Color axisLabelColor = new(0.49f, 0.57f, 0.72f);
        /// <summary>
        /// The y-axis numbers sit this far left of the y axis, and the x-axis numbers sit
        /// axisLabelPadY below the x axis.
        /// </summary>
        public float axisLabelPadX = 26f;
        public float axisLabelPadY = 16f;  // distance from axis line
        public bool showZeroLabels = false; // usually we don't want to show 0 at the intersection of the axes, inspector can enable it
        /// <summary>
        /// When this is assigned, the mesh skips its own current-point diamond and UpdateMarker
        /// moves this object instead.
        /// </summary>
        public RectTransform markerDot;
        public TMP_Text markerValueLabel;
        /// <summary>
        /// If this is null, RefreshAxisLabels hides every label. A template that lives in the scene
        /// is deactivated and is never adopted into the pool.
        /// </summary>
        public GameObject axisLabelPrefab; // axis number label prefab

        [Header("Axis titles")]
        public TMP_Text xAxisTitle;
        public TMP_Text yAxisTitle;
        #endregion
        // ---------------------------------------------------------------

        // Reference (baseline) curve.
        private double _kqBase, _rBase, _fBase;
        // Current curve.
        private double _kq, _rNow;
        private bool _hasBase, _hasNow;
        /// <summary>
        /// These start at 1 so that DataToLocal has a finite range before any baseline is set.
        /// </summary>
        private double _maxX = 1d, _maxY = 1d;
        /// <summary>
        /// An exponent of 0 means the ticks are printed as plain numbers with no power of ten.
        /// </summary>
        private int _expX, _expY;

        /// <summary>
        /// The plot-area origin and size in local space, refreshed by CacheRect before each use.
        /// </summary>
        private float _x0, _y0, _plotW, _plotH;

        // ---------------------------------------------------------------
        #region Public API
        /// <summary>Sets the reference curve kq/r² and its base point at r, and rescales the axes.</summary>
        public void SetBaseline(double kq, double r)
        {
            // Negative kq is clamped to 0 and r is kept positive. A kq of zero gives a flat curve
            // that DrawCurve skips.
            _kqBase = Math.Max(kq, 0d);
            _rBase = Math.Max(r, 1e-300);
            _fBase = _kqBase / (_rBase * _rBase);
            _hasBase = true;
            // Forcing the update makes the axes and titles refresh even when the new baseline
            // rounds to the same range.
            RecalculateScale(force: true);
            SetVerticesDirty();
            // Labels and the marker both read _maxX/_maxY, so they must be placed after the scale
            // is set.
            RefreshAxisLabels();
            UpdateMarker();
        }

        /// <summary>Sets the current curve kq/r² and moves the marker to r.</summary>
        public void SetCurrent(double kq, double r)
        {
            _kq = Math.Max(kq, 0d);
            _rNow = Math.Max(r, 1e-300);
            _hasNow = true;

            // Labels only depend on the axis scale, so rebuild them
            // only when the scale changed.
            if (RecalculateScale(force: false))
                RefreshAxisLabels();
            // The curve changes on every call, so the mesh is rebuilt even when the scale is
            // unchanged.
            SetVerticesDirty();
            UpdateMarker();
        }

        public void Clear()
        {
            // Only the flags are reset; the last scale stays, so the next mesh shows just the grid
            // and axes.
            _hasBase = _hasNow = false;
            if (markerDot)
                markerDot.gameObject.SetActive(false);
            if (markerValueLabel)
                markerValueLabel.gameObject.SetActive(false);
            SetVerticesDirty();
            HideAllLabels();
        }

        /// <summary>
        /// Recompute (or keep) the axis ranges. Returns true only when the
        /// range actually changed, so callers can rebuild the axis labels.
        /// </summary>
        private bool RecalculateScale(bool force)
        {
            // Without a baseline there is nothing to scale against, so the axes keep their
            // previous range.
            if (!_hasBase)
                return false;

            double needX = _rBase * xRangeFactor;
            double needY = _fBase * yRangeFactor;
            if (autoExpand && _hasNow)
            {
                double fNow = _kq / (_rNow * _rNow);
                // The 15% headroom keeps the marker off the edge. For example, with rNow = 0.9 the
                // need becomes 1.035, which rounds to a tick of 0.5 and an axis of 2.5.
                needX = Math.Max(needX, _rNow * 1.15);
                needY = Math.Max(needY, fNow * 1.15);
            }

            double newX = NiceAxisMax(needX, divisions: Cols);
            double newY = NiceAxisMax(needY, divisions: Rows);

            // Unless forced, a range that is equal within tolerance leaves everything alone, so
            // the labels are not rebuilt for nothing.
            if (!force && SameScale(newX, _maxX) && SameScale(newY, _maxY))
                return false;

            _maxX = newX;
            _maxY = newY;
            _expX = AxisExponent(_maxX);
            _expY = AxisExponent(_maxY);
            UpdateAxisTitles();
            return true;
        }

        private static bool SameScale(double a, double b)
        {
            // The tolerance is relative to b, so when b is 0 only exact equality counts.
            return Math.Abs(a - b) <= Math.Abs(b) * 1e-9;
        }

        // ── 1–2–5 scale (1, 2, 5, 10, 20, 50, …) divided by the grid count ─────────
        private static double NiceAxisMax(double target, int divisions)
        {
            // Zero, negative, NaN or infinite targets fall back to ticks of 1, giving an axis max
            // equal to the division count.
            if (!(target > 0d) || double.IsInfinity(target))
                return divisions;

            // Worked example: target 12 with 5 divisions gives a tick of 2.4, pow 1 and f 2.4,
            // which rounds up to 5, so the axis max is 25.
            double tick = target / divisions;
            double pow = Math.Pow(10, Math.Floor(Math.Log10(tick)));
            double f = tick / pow;
            double niceTick = (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * pow;
            return niceTick * divisions;
        }

        // Ranges from 0.01 up to 1000 are labelled without a power of ten.
        private static int AxisExponent(double max)
        {
            // For example, a max of 2500 gives exponent 3 and a max of 0.005 gives −3, while
            // anything from 0.01 up to below 1000 gives 0.
            if (max >= 0.01 && max < 1000d)
                return 0;
            return (int)Math.Floor(Math.Log10(max));
        }

        // ── axis titles with superscript exponents ───────────────────────
        private void UpdateAxisTitles()
        {
            // The titles go through MultiLangText.Process before assignment, and <sup> is TMP rich
            // text for superscript.
            if (xAxisTitle)
                xAxisTitle.text = Utilities.TextRenderSystem.MultiLangText.Process(
                    _expX == 0 ? "r (m)"
                               : $"r (× 10<sup>{_expX}</sup> m)");
            if (yAxisTitle)
                yAxisTitle.text = Utilities.TextRenderSystem.MultiLangText.Process(
                    _expY == 0 ? "F (N)"
                               : $"F (× 10<sup>{_expY}</sup> N)");
        }

        // ── geometry cache ──────────────────────────────────────────────
        private void CacheRect()
        {
            // The rect is in this object's local space, relative to its pivot, so every plotted
            // position is local as well.
            Rect r = rectTransform.rect;
            _x0 = r.xMin + marginLeft;
            _y0 = r.yMin + marginBottom;
            _plotW = r.width - marginLeft - marginRight;
            _plotH = r.height - marginBottom - marginTop;
        }

        // data (r, F) → local-space position in the graph area
        private Vector2 DataToLocal(double x, double y)
        {
            // Out-of-range values are pinned to the plot edges, so an off-axis point sits on the
            // border.
            double u = Clamp01(x / _maxX);
            double v = Clamp01(y / _maxY);
            return new Vector2(_x0 + (float)u * _plotW, _y0 + (float)v * _plotH);
        }

        /// <summary>
        /// NaN fails both comparisons and reaches the IsNaN test, which maps it to 0.
        /// </summary>
        private static double Clamp01(double v) => v < 0d ? 0d : (v > 1d ? 1d : (double.IsNaN(v) ? 0d : v));

        // ---------------------------------------------------------------
        // Completely custom mesh.  This keeps the graph identical
        // in editor and built game regardless of UI sprite
        // or texture settings.
        // ---------------------------------------------------------------

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Every vertex shares one UV, so each primitive's colour comes from its vertex colour.
        /// </summary>
        private static readonly Vector2 UV = Vector2.zero;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            // The rect may have been resized since the last draw, so the plot area is cached again
            // first.
            CacheRect();

            // The grid is drawn first so that everything else lies over it.
            DrawGrid(vh);

            // The reference curve is drawn first, so the current curve appears above it.
            if (_hasBase)
            {
                DrawCurve(vh, _kqBase, gridWidth * 2f, baseCurveColor);
                AddDiamond(vh, PointOnCurve(_kqBase, _rBase), pointSize * 0.7f, basePointColor);
            }

            if (_hasNow)
            {
                DrawCurve(vh, _kq, plotWidth, curveColor);
                Vector2 mark = PointOnCurve(_kq, _rNow);
                // Two dashed guides run to the marker: one up from the r axis and one across from
                // the F axis at the current force.
                AddDashedLine(vh, DataToLocal(_rNow, 0d), mark, gridWidth * 1.6f, guideColor);
                AddDashedLine(vh, DataToLocal(0d, _kq / (_rNow * _rNow)), mark, gridWidth * 1.6f, guideColor);
                // When markerDot is assigned, UpdateMarker positions it, so the mesh diamond would
                // be a duplicate.
                if (!markerDot)
                    AddDiamond(vh, mark, pointSize, pointColor);
            }

            // The axes are drawn last so they cover the ends of the grid and curve lines.
            DrawAxes(vh);
        }



        /// <summary>
        /// Position of a point on the curve kq/r² expressed in graph-area
        /// coordinates, clamped to the axis ranges.
        /// </summary>
        private Vector2 PointOnCurve(double kq, double r){
            // Used for both curves' points, so a point above maxY is drawn on the top edge.
            return DataToLocal(r, kq / (r * r));
        }

        private void DrawCurve(VertexHelper vh, double kq, float width, Color col)
        {
            if (kq <= 0d)
                return;

            // The curve is sampled from where it enters through the top, where kq/r² equals maxY,
            // or from 1% of maxX if that is larger. For example, kq 9 with maxY 25 gives rMin 0.6.
            double rMin = Math.Max(Math.Sqrt(kq / _maxY), _maxX * 0.01);
            // If the curve stays above the top across the whole x range, nothing is drawn.
            if (rMin >= _maxX)
                return;

            Vector2 prev = DataToLocal(rMin, kq / (rMin * rMin));
            for (int i = 1; i <= samples; i++)
            {
                // The samples are evenly spaced, and i = samples lands exactly on maxX.
                double x = rMin + (_maxX - rMin) * i / samples;
                Vector2 cur = DataToLocal(x, kq / (x * x));
                AddLine(vh, prev, cur, width, col);
                prev = cur;
            }
        }

        private void DrawGrid(VertexHelper vh)
        {
            // exactly Cols columns
            for (int i = 1; i <= Cols; i++)
            {
                // Indices start at 1 because the line at 0 is covered by the axis.
                double x = _maxX * i / Cols;
                AddLine(vh, DataToLocal(x, 0), DataToLocal(x, _maxY), gridWidth, gridColor);
            }
            // exactly Rows rows
            for (int j = 1; j <= Rows; j++)
            {
                double y = _maxY * j / Rows;
                AddLine(vh, DataToLocal(0, y), DataToLocal(_maxX, y), gridWidth, gridColor);
            }
        }

        private void DrawAxes(VertexHelper vh)
        {
            Vector2 o = DataToLocal(0, 0);
            Vector2 ex = DataToLocal(_maxX, 0);
            Vector2 ey = DataToLocal(0, _maxY);
            AddLine(vh, o, ex, axisWidth, axisColor);
            AddLine(vh, o, ey, axisWidth, axisColor);

            // arrow heads
            AddTriangle(vh, ex, ex + new Vector2(-9f, 4f), ex + new Vector2(-9f, -4f), axisColor);
            AddTriangle(vh, ey, ey + new Vector2(-4f, -9f), ey + new Vector2(4f, -9f), axisColor);
        }

        // ── dynamic point / value tag ───────────────────────────────────
        private void UpdateMarker()
        {
            // With no current point the marker is left as it is; Clear is what hides it.
            if (!_hasNow)
                return;

            // This runs outside mesh population, on set calls and resizes, so it needs a fresh
            // plot area.
            CacheRect();
            double F = _kq / (_rNow * _rNow);
            Vector2 mark = DataToLocal(_rNow, F);

            if (markerDot)
            {
                if (!markerDot.gameObject.activeSelf)
                    markerDot.gameObject.SetActive(true);
                markerDot.anchoredPosition = mark;
            }

            if (markerValueLabel)
            {
                if (!markerValueLabel.gameObject.activeSelf)
                    markerValueLabel.gameObject.SetActive(true);

                markerValueLabel.rectTransform.anchoredPosition = mark + markerLabelOffset;
                // The value tag shows F formatted by CoulombsLaw.Plain with an N suffix.
                markerValueLabel.text = "F = " + TorsaTra._SSC.Scripts.Physics.Chapter10.New.
                    CoulombsLaw.Plain(F) + " N";
            }
        }

        // ── axis number labels ──────────────────────────────────────────
        private string TickText(double v, int exp)
        {
            if (v == 0)
                return "0";

            // The value is divided by the axis power of ten. For example, exp 3 and v 1500 give
            // "1.5". The invariant culture keeps the decimal point a dot, and "0.##" allows at
            // most two decimals.
            return (exp == 0 ? v : v / Math.Pow(10, exp))
                .ToString("0.##", Inv);
        }

        private void RefreshAxisLabels()
        {
            // With numbers turned off, no template or no baseline, any labels already shown are
            // hidden.
            if (!showAxisNumbers || axisLabelPrefab == null || !_hasBase)
            {
                HideAllLabels();
                return;
            }

            EnsurePool();
            CacheRect();
            // PlaceLabel fills pool slots in order from 0, so the counter has to be reset before
            // placing.
            _labelsUsed = 0;

            // X axis numbers.  Zero is optional for both axes.
            int firstTick = showZeroLabels ? 0 : 1;
            for (int i = firstTick; i <= Cols; i++)
            {
                double v = _maxX * i / Cols;
                Vector2 p = DataToLocal(v, 0);
                PlaceLabel(TickText(v, _expX), new Vector2(p.x, p.y - axisLabelPadY));
            }

            // Y axis numbers.
            for (int j = firstTick; j <= Rows; j++)
            {
                double v = _maxY * j / Rows;
                Vector2 p = DataToLocal(0, v);
                PlaceLabel(TickText(v, _expY), new Vector2(p.x - axisLabelPadX, p.y));
            }

            // Origin.
            Vector2 o = DataToLocal(0, 0);
            PlaceLabel("O", new Vector2(o.x - 18f, o.y - axisLabelPadY));

            // Hide unused labels.
            for (int i = _labelsUsed; i < _labelPool.Count; i++)
            {
                RectTransform rt = _labelPool[i].Rect;

                if (rt && rt.gameObject.activeSelf)
                    rt.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Caches the label's RectTransform and its TMP_Text so GetComponentInChildren is not
        /// repeated.
        /// </summary>
        private struct PooledLabel
        {
            public RectTransform Rect;
            public TMP_Text Text;
        }

        // Pool of generated axis labels.
        private readonly List<PooledLabel> _labelPool = new();
        private int _labelsUsed;
        /// <summary>
        /// When false, the next EnsurePool rescans the children. OnDisable and edit-mode Awake set
        /// it false.
        /// </summary>
        private bool _poolReady;

        private void EnsurePool()
        {
            if (_poolReady)
            {
                // Entries whose objects were destroyed are dropped from the pool.
                for (int i = _labelPool.Count - 1; i >= 0; i--)
                    if (_labelPool[i].Rect == null)
                        _labelPool.RemoveAt(i);
                return;
            }

            _poolReady = true;
            _labelPool.Clear();
            _labelsUsed = 0;
            HideSceneTemplate();

            for (int i = 0; i < rectTransform.childCount; i++)
            {
                // Only RectTransform children with the label prefix, other than the template, are
                // adopted into the pool. They are deactivated until PlaceLabel uses them.
                if (rectTransform.GetChild(i) is not RectTransform rt || !rt)
                    continue;
                if (!rt.name.StartsWith(LabelPrefix, StringComparison.Ordinal))
                    continue;

                // Skip the label template itself.
                if (axisLabelPrefab && rt.gameObject == axisLabelPrefab)
                    continue;

                _labelPool.Add(new PooledLabel
                {
                    Rect = rt,
                    Text = rt.GetComponentInChildren<TMP_Text>(true)
                });
                if (rt.gameObject.activeSelf)
                    rt.gameObject.SetActive(false);
            }
        }

        private void PlaceLabel(string text, Vector2 anchoredPos)
        {
            PooledLabel entry;

            if (_labelsUsed < _labelPool.Count)
            {
                entry = _labelPool[_labelsUsed];
            }
            else
            {
                GameObject go = Instantiate(axisLabelPrefab, rectTransform);
                // The prefix lets EnsurePool find the label again on a later rescan. A two-digit
                // index gives names such as CoulombAxisLabel_07.
                go.name = LabelPrefix + _labelPool.Count.ToString("00");
                if (!go.activeSelf)
                    go.SetActive(true);

                RectTransform rt = go.GetComponent<RectTransform>();
                if (rt == null)
                    rt = go.AddComponent<RectTransform>();

                entry = new PooledLabel
                {
                    Rect = rt,
                    Text = go.GetComponentInChildren<TMP_Text>(true)
                };
                _labelPool.Add(entry);
            }

            // A destroyed slot still uses up its index, but nothing is shown for it.
            if (!entry.Rect)
            {
                _labelsUsed++;
                return;
            }

            if (!entry.Rect.gameObject.activeSelf)
                entry.Rect.gameObject.SetActive(true);
            entry.Rect.anchoredPosition = anchoredPos;

            if (entry.Text)
            {
                // Text, size and colour are compared before they are set, so unchanged labels are
                // not marked for TMP updates.
                if (entry.Text.text != text)
                    entry.Text.text = text;

                if (!Mathf.Approximately(entry.Text.fontSize, axisLabelFontSize))
                    entry.Text.fontSize = axisLabelFontSize;

                if (overrideLabelColor && entry.Text.color != axisLabelColor)
                    entry.Text.color = axisLabelColor;
            }

            _labelsUsed++;
        }

        private void HideAllLabels()
        {
            for (int i = 0; i < _labelPool.Count; i++)
            {
                RectTransform rt = _labelPool[i].Rect;
                if (rt && rt.gameObject.activeSelf)
                    rt.gameObject.SetActive(false);
            }
            _labelsUsed = 0;
        }


        /// <summary>
        /// Removes generated axis labels (children named with the label
        /// prefix) while keeping the label template itself.
        /// </summary>
        public void ClearGeneratedLabels()
        {
            // Marking the pool ready after emptying it skips the rescan, so labels are
            // instantiated fresh on demand.
            _labelPool.Clear();
            _labelsUsed = 0;
            _poolReady = true;
            HideSceneTemplate();

            for (int i = rectTransform.childCount - 1; i >= 0; i--)
            {
                Transform child = rectTransform.GetChild(i);

                if (child == null || !child.name.StartsWith(LabelPrefix, StringComparison.Ordinal))
                    continue;

                if (axisLabelPrefab && child.gameObject == axisLabelPrefab)
                    continue;

                // DestroyLabel acts only in play mode; outside play mode the child is left in
                // place.
                DestroyLabel(child.gameObject);
            }
        }

        private void HideSceneTemplate()
        {
            // scene.IsValid is true only for a scene object, so a prefab asset used as the
            // template is never deactivated.
            if (axisLabelPrefab && axisLabelPrefab.scene.IsValid() && axisLabelPrefab.activeSelf)
                axisLabelPrefab.SetActive(false);
        }

        private static void DestroyLabel(GameObject go)
        {
            if (!go)
                return;

            if (Application.isPlaying)
            {
                // Destroy takes effect later, so the object is deactivated first to vanish at
                // once.
                go.SetActive(false);
                UnityEngine.Object.Destroy(go);
            }
        }


        // ── mesh primitives ─────────────────────────────────────────────
        private static void AddLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            Vector2 d = b - a;
            // A segment of near-zero length has no direction for its normal, so it is skipped.
            if (d.sqrMagnitude < 1e-6f)
                return;
            d.Normalize();
            // The perpendicular is scaled to half the width, so the quad built from two triangles
            // is width units across.
            Vector2 n = new Vector2(-d.y, d.x) * (width * 0.5f);

            int i = vh.currentVertCount;
            vh.AddVert(a - n, col, UV);
            vh.AddVert(a + n, col, UV);
            vh.AddVert(b + n, col, UV);
            vh.AddVert(b - n, col, UV);
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i, i + 2, i + 3);
        }

        private void AddDashedLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            Vector2 dir = b - a;
            float len = Vector2.Distance(a, b);
            if (len < 0.01f)
                return;

            dir /= len;
            // The pitch is at least 1 so the loop ends even when both dash settings are zero. The
            // last dash is cut at len.
            float pitch = Mathf.Max(1f, dashLength + dashGap);
            float s = 0f;
            while (s < len)
            {
                float e = Mathf.Min(s + dashLength, len);
                AddLine(vh, a + dir * s, a + dir * e, width, col);
                s += pitch;
            }
        }

        private static void AddTriangle(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Color col)
        {
            int i = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddTriangle(i, i + 1, i + 2);
        }

        private static void AddDiamond(VertexHelper vh, Vector2 p, float size, Color col)
        {
            // The four vertices run top, right, bottom, left, forming two triangles whose
            // diagonals are size units long.
            float h = size * 0.5f;
            int i = vh.currentVertCount;
            vh.AddVert(p + new Vector2(0f, h), col, UV);
            vh.AddVert(p + new Vector2(h, 0f), col, UV);
            vh.AddVert(p + new Vector2(0f, -h), col, UV);
            vh.AddVert(p + new Vector2(-h, 0f), col, UV);
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i, i + 2, i + 3);
        }

        // ── lifecycle ───────────────────────────────────────────────────
        protected override void Awake()
        {
            base.Awake();
            // The graph is purely visual, so it does not block UI clicks.
            raycastTarget = false; // purely visual — don't block UI clicks.
            // In play mode, labels left from the scene are destroyed and the pool starts empty. In
            // the editor, the next refresh rescans and reuses them instead.
            if (Application.isPlaying)
                ClearGeneratedLabels();
            else
                _poolReady = false;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Children may change while the object is disabled, so the pool is rescanned on next
            // use.
            _poolReady = false;
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            // Labels and marker are placed in local space, so re-place them on resize.
            if (!this.IsActive())
                return;
            RefreshAxisLabels(); // generated labels live as children, mesh ignores them
            UpdateMarker();
        }
        #endregion
    }
}
