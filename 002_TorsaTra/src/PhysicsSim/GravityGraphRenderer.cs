/*
 * Plots one of two curves into a UI mesh: the force between two masses against separation, or
 * gravity against altitude above a planet. A public Plot call first stores the x range and marker
 * position. It then either moves only the marker, when mode, sample count and inputs match the
 * cached key, or resamples the curve into _curve in data units, rescales the y-axis and marks
 * vertices dirty. OnPopulateMesh maps the samples through the cached plot rect into grid, axes,
 * fill and stroke geometry. Axis labels and the marker are RectTransforms rather than mesh, so
 * LateUpdate places them once _labelsDirty is set and the plot area is at least MinPlotSize on
 * both sides. Labels come from a pool that grows but is never shrunk.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PhysicsSim
{
    /// <summary>
    /// PhysicsSim/GravityGraphRenderer.cs
    ///
    /// ──────────────────────────────── WHAT IT DRAWS ────────────────────────────────
    ///  Two informational plots:
    ///
    ///   FORCE mode ── F = Gm₁m₂ / d²  (Newtonian)
    ///                 x-axis: separation d            (metres)
    ///                 y-axis: gravitational force     (×10⁻⁸ N)
    ///                 The marker rides the CURRENTLY SELECTED d, so the player
    ///                 can see exactly where they sit on the inverse-square curve.
    ///
    ///   GRAVITY mode ── g = G·M/(R+h)²  (altitude decay)
    ///                 x-axis: altitude h              (km)
    ///                 y-axis: gravity g               (m/s²)
    ///                 The marker rides the CURRENTLY SELECTED h.
    ///
    /// ─────────────────────────────── APPROACH ────────────────────────────────────
    ///  A Graphic with a custom OnPopulateMesh. The curve, grid and axes are
    ///  vertex quads. Axis number LABELS are TextMeshPro instances created from
    ///  "Axis Label Prefab" and kept in a pool that is reused across rebuilds.
    ///
    ///  Identical curve requests (same mode, sample count and inputs) only move
    ///  the marker instead of resampling the curve.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    [DisallowMultipleComponent]
    [AddComponentMenu("PhysicsSim/Gravity Graph Renderer")]
    public sealed class GravityGraphRenderer : Graphic
    {
        /// <summary>
        /// Newtonian gravitational constant in N·m²/kg², kept as a double so products of large
        /// masses stay precise before the final float cast.
        /// </summary>
        private const double GravG = 6.673e-11;
        /// <summary>
        /// A plot area narrower or shorter than this many pixels is unusable: the mesh is left
        /// empty and label and marker placement are deferred.
        /// </summary>
        private const float MinPlotSize = 8f;

        [Header("Marker dot — current slider value")]
        [SerializeField] private RectTransform markerDot;

        [Tooltip("Project asset prefab: RectTransform + TMP_Text only. NEVER a scene object or a child of this panel.")]
        [SerializeField] private GameObject axisLabelPrefab;

        [Header("Layout · plot margins inside the RectTransform (px)")]
        [SerializeField, Min(0f)] private float marginLeft   = 46f;
        [SerializeField, Min(0f)] private float marginBottom = 38f;
        [SerializeField, Min(0f)] private float marginTop    = 16f;
        [SerializeField, Min(0f)] private float marginRight  = 24f;

        [Header("Colors")]
        [SerializeField] private Color axisColor   = new Color(0.15f, 0.83f, 0.88f);
        [SerializeField] private Color gridColor   = new Color(0.07f, 0.20f, 0.37f);
        [SerializeField] private Color colorForce  = new Color(0.94f, 0.57f, 0.16f);
        [SerializeField] private Color colorG      = new Color(0.20f, 0.88f, 0.54f);
        /// <summary>
        /// Alpha applied to a copy of the stroke colour for the area fill under the curve.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float fillAlpha = 0.14f;

        [Header("Line widths (px)")]
        [SerializeField, Min(0.5f)] private float axisWidth = 2.4f;
        [SerializeField, Min(0.5f)] private float gridWidth = 1.0f;
        [SerializeField, Min(0.5f)] private float plotWidth = 4.0f;

        [Header("Axis numbers")]
        [SerializeField] private bool showAxisNumbers  = true;
        [SerializeField, Min(6f)] private float axisLabelFontSize = 14f;
        [SerializeField] private Color axisLabelColor  = new Color(0.49f, 0.57f, 0.72f);
        [SerializeField] private bool showUnits        = false;

        [Header("Curve sampling")]
        [SerializeField, Range(16, 512)] private int samples = 120;

        private static readonly Vector2 UV = Vector2.zero;
        /// <summary>
        /// Sampled curve points in data units, with x rising along the list; the capacity covers
        /// the largest curve of 513 points.
        /// </summary>
        private readonly List<Vector2> _curve = new List<Vector2>(560);
        /// <summary>
        /// Data-space axis ranges; x runs from _xMin to _xMax, while y always starts at 0 and goes
        /// up to _yMax, which NiceCeil rounds.
        /// </summary>
        private float _xMin = 1f, _xMax = 20f, _yMax = 20f;
        private string _xUnit = "m", _yUnit = "";

        private readonly List<RectTransform> _labelPool = new List<RectTransform>(32);
        private PlotMode _mode;
        /// <summary>
        /// Marker x in data units, already clamped to the x range; its y is read off the sampled
        /// curve.
        /// </summary>
        private float _markerX;
        /// <summary>
        /// True once a curve has been committed; it gates curve drawing and the cache hit in
        /// SameCurve.
        /// </summary>
        private bool _hasData;
        /// <summary>
        /// Set whenever labels or marker need placing; cleared only in LateUpdate once the rect is
        /// usable.
        /// </summary>
        private bool _labelsDirty;

        /// <summary>
        /// Bottom-left corner of the plot area in local space and its size in px, refreshed by
        /// CacheRect before each use.
        /// </summary>
        private float _x0, _y0, _plotW, _plotH;
        /// <summary>
        /// Number of pool entries filled by the current label pass; the next PlaceLabel uses this
        /// index.
        /// </summary>
        private int _labelsUsed;

        // Curve recompute guard: an identical (mode, samples, key A, key B)
        // re-send only moves the marker.
        private double _curveKeyA = double.NaN, _curveKeyB = double.NaN;
        private int _curveSamples = -1;
        private PlotMode _curveMode;
        /// <summary>
        /// Together with _labelKey and _labelUnits, the plot size the current labels were placed
        /// for.
        /// </summary>
        private Vector2 _labelRectSize;
        private bool _labelUnits; // showUnits the labels were built with

        // 0 = not looked at yet, 1 = safe to instantiate, -1 = reject.
        private int   _labelPrefabCheck;
        /// <summary>
        /// NaN in the first component makes the first key comparison fail, so labels are built at
        /// least once.
        /// </summary>
        private Vector4 _labelKey = new Vector4(float.NaN, 0, 0, 0);

        /// <summary>
        /// Force against separation for masses m1, m2 (kg) over d = 1..20 m,
        /// with the marker at currentD.
        /// </summary>
        public void PlotForceCurve(float m1, float m2, float currentD)
        {
            _mode = PlotMode.ForceVsDistance;
            _xMin = 1f;
            _xMax = 20f;
            _xUnit = "m";
            _yUnit = "×10⁻⁸N";
            // Out-of-range slider values pin the marker to an end of the curve; for example,
            // currentD = 25 sits at d = 20.
            _markerX = Mathf.Clamp(currentD, _xMin, _xMax);

            // The x range is fixed here, so the two masses plus mode and sample count fully key
            // the curve.
            if (SameCurve(m1, m2))
            {
                MoveMarkerOnly();
                return;
            }

            _curve.Clear();
            int n = Mathf.Clamp(samples, 16, 512);
            for (int i = 0; i <= n; i++)
            {
                // Evenly spaced d from 1 to 20; with 120 samples the step is 19/120 ≈ 0.158 m.
                float d = Mathf.Lerp(_xMin, _xMax, (float)i / n);
                // Computed in double and divided by 1e-8 to give units of 10⁻⁸ N; for example, m1
                // = m2 = 1000 kg at d = 1 gives 6.673e-5 N, plotted as 6673.
                float force = (float)(GravG * m1 * m2 / ((double)d * d) / 1e-8);
                _curve.Add(new Vector2(d, Sanitize(force)));
            }

            CommitPlot();
        }

        /// <summary>
        /// Gravity against altitude for a planet of planetMassKg and
        /// planetRadiusM (metres), from 0 to maxHkm km, marker at currentHkm.
        /// </summary>
        public void PlotGravityCurve(double planetMassKg, double planetRadiusM, float currentHkm, float maxHkm = 20000f)
        {
            _mode = PlotMode.GVsHeight;
            _xMin = 0f;
            // A maxHkm of 1 km or less falls back to 20000 km, so the x range never collapses to
            // zero width.
            _xMax = maxHkm > 1f ? maxHkm : 20000f;
            _xUnit = "km";
            _yUnit = "ms⁻²";
            _markerX = Mathf.Clamp(currentHkm, _xMin, _xMax);

            // Radii under 1000 are taken as millions of metres and scaled by 1e6; for example, 6.4
            // becomes 6.4e6 m.
            if (planetRadiusM < 1000d)
            {
                Debug.LogWarning(string.Format("[GravityGraphRenderer] planetRadiusM={0} looks wrong — ", planetRadiusM)
                                 + "expected metres (e.g. 6.4e6). Did you forget × 1e6?", this);
                planetRadiusM *= 1e6;
            }

            // The second key folds the radius and the x range into one double, so changing either
            // normally changes the sum and forces a resample.
            if (SameCurve(planetMassKg, planetRadiusM * 1e6 + _xMax))
            {
                MoveMarkerOnly();
                return;
            }

            // Surface gravity; each sample scales it by (R/(R+h))², which equals G·M/(R+h)². For
            // example, M = 5.97e24 kg and R = 6.371e6 m give about 9.8 m/s², falling to about 2.45
            // at h = 6371 km, where the ratio is 0.5.
            double surfaceG = GravG * planetMassKg / (planetRadiusM * planetRadiusM);
            _curve.Clear();
            int n = Mathf.Clamp(samples, 16, 512);
            for (int i = 0; i <= n; i++)
            {
                float h = Mathf.Lerp(_xMin, _xMax, (float)i / n);
                // h is in km and is converted to metres before it is added to the radius.
                double ratio = planetRadiusM / (planetRadiusM + h * 1000d);
                _curve.Add(new Vector2(h, Sanitize((float)(surfaceG * ratio * ratio))));
            }

            CommitPlot();
        }

        public void ClearPlot()
        {
            _curve.Clear();
            _hasData = false;
            // A NaN key never compares equal, so the next Plot call resamples even with identical
            // inputs.
            _curveKeyA = double.NaN;
            HideMarker();
            HideAllLabels();
            SetVerticesDirty();
        }

        /// <summary>
        /// Hides the marker at the current slider value.
        /// </summary>
        public void HideMarker()
        {
            if (markerDot)
            {
                markerDot.gameObject.SetActive(false);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            raycastTarget = false;         // UI graph — must not eat clicks
            _labelsDirty = _hasData;       // a curve may already be baked
            SetVerticesDirty();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            _labelsDirty = true;
            SetVerticesDirty();
        }

        private void LateUpdate()
        {
            if (!_labelsDirty)
            {
                return;
            }

            CacheRect();

            // Keep the dirty flag until the rect is large enough to plot in.
            if (_plotW < MinPlotSize || _plotH < MinPlotSize)
            {
                return;
            }

            _labelsDirty = false;
            RefreshAxisLabels();
            UpdateMarker();
        }

        private bool SameCurve(double a, double b)
        {
            int n = Mathf.Clamp(samples, 16, 512);
            if (_hasData && _curveMode == _mode && _curveSamples == n
                && a == _curveKeyA && b == _curveKeyB)
            {
                return true;
            }
            _curveMode = _mode;
            _curveSamples = n;
            _curveKeyA = a;
            _curveKeyB = b;
            return false;
        }

        private enum PlotMode { ForceVsDistance, GVsHeight }

        private void MoveMarkerOnly()
        {
            CacheRect();
            if (_plotW < MinPlotSize || _plotH < MinPlotSize)
            {
                _labelsDirty = true;
                return;
            }

            UpdateMarker();
        }

        private void CommitPlot()
        {
            RecalculateScale();
            _hasData = true;
            _labelsDirty = true;
            SetVerticesDirty();
        }

        private void RecalculateScale()
        {
            float max = 0f;
            for (int i = 0; i < _curve.Count; i++)
            {
                if (_curve[i].y > max)
                {
                    max = _curve[i].y;
                }
            }

            _yMax = max > 0f ? NiceCeil(max * 1.05f) : 20f;
        }

        /// <summary>
        /// Maps NaN and infinity to 0 and clamps negatives to 0.
        /// </summary>
        private static float Sanitize(float v)
        {
            if (float.IsNaN(v) || float.IsInfinity(v))
            {
                return 0f;
            }

            return Mathf.Max(0f, v);
        }

        private void CacheRect()
        {
            Rect pr = rectTransform.rect;
            _x0 = pr.xMin + marginLeft;
            _y0 = pr.yMin + marginBottom;
            _plotW = pr.width  - marginLeft - marginRight;
            _plotH = pr.height - marginBottom - marginTop;
        }

        private Vector2 DataToLocal(float x, float y)
        {
            float px = _x0 + (x - _xMin) / (_xMax - _xMin) * _plotW;
            float py = _y0 + (y / _yMax) * _plotH;
            return new Vector2(px, py);
        }

        private static float NiceStep(float raw)
        {
            if (raw <= 0) return 1f;
            float mag = Mathf.Pow(10f, Mathf.Floor(Mathf.Log10(raw)));
            float n = raw / mag;
            float nice = n <= 1 ? 1 : n <= 2 ? 2 : n <= 5 ? 5 : 10;
            return nice * mag;
        }

        private static float NiceCeil(float v)
        {
            if (v <= 0) return 1f;
            float mag = Mathf.Pow(10f, Mathf.Floor(Mathf.Log10(v)));
            float n = v / mag;
            float nice = n <= 1 ? 1 : n <= 2 ? 2 : n <= 5 ? 5 : 10;
            return nice * mag;
        }

        /// <summary>
        /// Aims for about eight x divisions: the force range gives 19/8 = 2.375, so step 5 with
        /// ticks at 1, 6, 11 and 16; a 20000 km range gives step 5000.
        /// </summary>
        private float XStep() { return NiceStep((_xMax - _xMin) / 8f); }
        /// <summary>
        /// About four y divisions from zero up to _yMax.
        /// </summary>
        private float YStep() { return NiceStep(_yMax / 4f); }

        /// <summary>
        /// Values of 10000 and above are shown in thousands, so 20000 becomes "20k"; smaller values
        /// keep up to two decimals.
        /// </summary>
        private static string Tick(float v)
        {
            if (Mathf.Abs(v) >= 10000f) return (v / 1000f).ToString("0.#") + "k";
            return v.ToString("0.##");
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            CacheRect();
            if (_plotW < MinPlotSize || _plotH < MinPlotSize)
            {
                return;
            }

            DrawGrid(vh);
            DrawAxes(vh);
            if (_hasData)
            {
                DrawCurve(vh);
            }
        }

        private void DrawGrid(VertexHelper vh)
        {
            float xs = XStep();
            // The 1% tolerance keeps the final line at _xMax despite float error accumulating in
            // v.
            for (float v = _xMin; v <= _xMax + xs * 0.01f; v += xs)
            {
                AddLine(vh, DataToLocal(v, 0f), DataToLocal(v, _yMax), gridWidth, gridColor);
            }

            float ys = YStep();
            for (float v = 0f; v <= _yMax + ys * 0.01f; v += ys)
            {
                AddLine(vh, DataToLocal(_xMin, v), DataToLocal(_xMax, v), gridWidth, gridColor);
            }
        }

        private void DrawAxes(VertexHelper vh)
        {
            Vector2 o  = DataToLocal(_xMin, 0f);
            Vector2 ex = DataToLocal(_xMax, 0f);
            Vector2 ey = DataToLocal(_xMin, _yMax);
            AddLine(vh, o, ex, axisWidth, axisColor);
            AddLine(vh, o, ey, axisWidth, axisColor);
            // Arrowheads point outward at each axis end, 9 px long and 8 px wide.
            AddTriangle(vh, ex, ex + new Vector2(-9f, 4f), ex + new Vector2(-9f, -4f), axisColor);
            AddTriangle(vh, ey, ey + new Vector2(-4f, -9f), ey + new Vector2(4f, -9f), axisColor);
        }

        private void DrawCurve(VertexHelper vh)
        {
            // At least two points are needed to form a segment.
            if (_curve.Count < 2)
            {
                return;
            }

            Color stroke = _mode == PlotMode.ForceVsDistance ? colorForce : colorG;
            Color fill = stroke;
            fill.a = fillAlpha;

            // Fill is drawn first so the stroke added afterwards sits over it; each quad runs from
            // the baseline up to one segment of the curve.
            for (int i = 0; i < _curve.Count - 1; i++)
            {
                AddQuad(vh,
                    DataToLocal(_curve[i].x, 0f),
                    DataToLocal(_curve[i].x, _curve[i].y),
                    DataToLocal(_curve[i + 1].x, _curve[i + 1].y),
                    DataToLocal(_curve[i + 1].x, 0f),
                    fill);
            }

            for (int i = 0; i < _curve.Count - 1; i++)
            {
                AddLine(vh, DataToLocal(_curve[i].x, _curve[i].y),
                             DataToLocal(_curve[i + 1].x, _curve[i + 1].y),
                             plotWidth, stroke);
            }

            // Square caps on both end points, slightly wider than the stroke.
            AddDot(vh, DataToLocal(_curve[0].x, _curve[0].y), plotWidth * 1.3f, stroke);
            AddDot(vh, DataToLocal(_curve[_curve.Count - 1].x, _curve[_curve.Count - 1].y),
                   plotWidth * 1.3f, stroke);
        }

        private void UpdateMarker()
        {
            // With no marker object or no curve, the marker is hidden rather than left at a stale
            // position.
            if (!markerDot || _curve.Count == 0)
            {
                HideMarker();
                return;
            }

            markerDot.gameObject.SetActive(true);
            markerDot.anchoredPosition = DataToLocal(_markerX, EvaluateAt(_markerX));
        }

        private float EvaluateAt(float x)
        {
            if (_curve.Count == 0)
            {
                return 0f;
            }

            if (x <= _curve[0].x)
            {
                return _curve[0].y;
            }

            if (x >= _curve[_curve.Count - 1].x)
            {
                return _curve[_curve.Count - 1].y;
            }

            for (int i = 0; i < _curve.Count - 1; i++)
            {
                // The negated comparison also covers equality, so an x exactly on a sample point
                // uses the segment ending there.
                if (!(x > _curve[i + 1].x))
                {
                    float t = Mathf.InverseLerp(_curve[i].x, _curve[i + 1].x, x);
                    return Mathf.Lerp(_curve[i].y, _curve[i + 1].y, t);
                }
            }

            return _curve[_curve.Count - 1].y;
        }

        // ──────────────────────────────── AXIS NUMBERS ────────────────────────────────

        private void RefreshAxisLabels()
        {
            // Labels are instantiated only in play mode; outside it they are only hidden.
            if (!Application.isPlaying)
            {
                HideAllLabels();
                return;
            }

            if (!showAxisNumbers || !axisLabelPrefab)
            {
                HideAllLabels();
                return;
            }

            if (!LabelPrefabIsSafe())
            {
                HideAllLabels();
                return;
            }

            // SUCCESS cache. The key is the label input set — x range, y-max,
            // plot mode, plot size and the units flag.
            Vector4 key = new Vector4(_xMin, _xMax, _yMax, (int)_mode);
            Vector2 size = new Vector2(_plotW, _plotH);
            // The _labelsUsed > 0 check makes a pass after HideAllLabels rebuild even when the key
            // still matches.
            if (_labelsUsed > 0 && key == _labelKey && size == _labelRectSize
                && showUnits == _labelUnits)
            {
                return;
            }

            _labelKey = key;
            _labelRectSize = size;
            _labelUnits = showUnits;
            // Resetting the count makes PlaceLabel refill the pool from slot 0.
            _labelsUsed = 0;

            float xs = XStep();
            for (float v = _xMin; v <= _xMax + xs * 0.01f; v += xs)
            {
                Vector2 p = DataToLocal(v, 0f);
                PlaceLabel(showUnits ? Tick(v) + _xUnit : Tick(v), new Vector2(p.x, p.y - 16f));
            }

            float ys = YStep();
            for (float v = 0f; v <= _yMax + ys * 0.01f; v += ys)
            {
                Vector2 p = DataToLocal(_xMin, v);
                PlaceLabel(showUnits ? Tick(v) + _yUnit : Tick(v), new Vector2(p.x - 20f, p.y));
            }

            Vector2 o = DataToLocal(_xMin, 0f);
            // The origin mark sits below and left of the corner where the axes meet.
            PlaceLabel("O", new Vector2(o.x - 18f, o.y - 16f));

            // The pool is never shrunk, so any slot this pass didn't touch
            // still carries the previous curve's text — hide it.
            for (int i = _labelsUsed; i < _labelPool.Count; i++)
            {
                if (_labelPool[i]) _labelPool[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Accepts the prefab only if it carries a TMP_Text, contains no
        /// GravityGraphRenderer and has at most two children. The result is cached.
        /// </summary>
        private bool LabelPrefabIsSafe()
        {
            // The verdict from the first check is kept for the component's lifetime; assigning
            // another prefab later reuses it.
            if (_labelPrefabCheck != 0)
            {
                return _labelPrefabCheck > 0;
            }

            bool ok = axisLabelPrefab.GetComponent<TMP_Text>() != null
                      && axisLabelPrefab.GetComponentInChildren<GravityGraphRenderer>(true) == null
                      && axisLabelPrefab.transform.childCount <= 2;
            if (!ok)
            {
                Debug.LogWarning("[GravityGraphRenderer] '" + axisLabelPrefab.name + "' is not a text label; assign the axis label prefab. Axis numbers are hidden.", this);
            }

            _labelPrefabCheck = ok ? 1 : -1;
            return ok;
        }

        private void PlaceLabel(string text, Vector2 anchoredPos)
        {
            RectTransform rt;
            if (_labelsUsed < _labelPool.Count && _labelPool[_labelsUsed])
            {
                rt = _labelPool[_labelsUsed];
            }
            else
            {
                GameObject go = Instantiate(axisLabelPrefab, rectTransform);
                go.name = "AxisLabel_" + _labelPool.Count;
                rt = go.GetComponent<RectTransform>();
                // The prefab root gets a RectTransform if it lacks one, so anchoredPosition can be
                // set.
                if (!rt) rt = go.AddComponent<RectTransform>();
                if (_labelsUsed < _labelPool.Count)
                {
                    _labelPool[_labelsUsed] = rt;
                }
                else
                {
                    _labelPool.Add(rt);
                }
            }

            rt.gameObject.SetActive(true);
            rt.anchoredPosition = anchoredPos;

            TMP_Text tmp = rt.GetComponent<TMP_Text>();
            if (tmp)
            {
                tmp.text = text;
                tmp.fontSize = axisLabelFontSize;
                tmp.color = axisLabelColor;
                tmp.raycastTarget = false;
            }

            _labelsUsed++;
        }

        private void HideAllLabels()
        {
            for (int i = 0; i < _labelPool.Count; i++)
            {
                if (_labelPool[i])
                {
                    _labelPool[i].gameObject.SetActive(false);
                }
            }

            _labelsUsed = 0;
        }

        private static void AddLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            Vector2 dir = b - a;
            if (dir.sqrMagnitude < 1e-6f) return;
            dir.Normalize();
            Vector2 nrm = new Vector2(-dir.y, dir.x) * (width * 0.5f);

            int start = vh.currentVertCount;
            vh.AddVert(a - nrm, col, UV);
            vh.AddVert(a + nrm, col, UV);
            vh.AddVert(b + nrm, col, UV);
            vh.AddVert(b - nrm, col, UV);
            vh.AddTriangle(start, start + 1, start + 2);
            vh.AddTriangle(start, start + 2, start + 3);
        }

        private static void AddQuad(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color col)
        {
            int start = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddVert(d, col, UV);
            vh.AddTriangle(start, start + 1, start + 2);
            vh.AddTriangle(start, start + 2, start + 3);
        }

        private static void AddTriangle(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Color col)
        {
            int start = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddTriangle(start, start + 1, start + 2);
        }

        private static void AddDot(VertexHelper vh, Vector2 center, float radius, Color col)
        {
            AddQuad(vh,
                center + new Vector2(-radius, -radius),
                center + new Vector2(-radius, radius),
                center + new Vector2(radius, radius),
                center + new Vector2(radius, -radius),
                col);
        }
    }
}
