/*
 * Draws a Unity UI chart by building its own mesh, in one of two modes: a velocity–time plot of
 * back-to-back straight segments, or a force–displacement plot where a constant force line has a
 * work rectangle that grows with progress. SetSegments or SetForceDisplacement picks the mode,
 * recomputes rounded axis maxima, marks the mesh dirty and refreshes the tick labels and the work
 * label; SetProgress then moves the fill, cursor and marker. OnPopulateMesh caches the inset plot
 * rectangle and draws the grid, then the plot, then the axes. All of these place things through
 * DataToLocal, which depends on the cached rectangle and on _maxX/_maxY. Tick numbers are pooled
 * child objects with a fixed name prefix; they are reused on each refresh, and spares are
 * deactivated rather than destroyed.
 */
using System;
using System.Collections.Generic;
using PhysicsSim;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PhysicsSim
{
    /// <summary>
    /// Draws the exam-paper graphs, <b>sized with RectTransform</b> (not mesh vertices):
    ///   <b>velocity–time (v–t)</b> — piecewise straight segments from <see cref="SetSegments"/>;
    ///   <b>force–displacement (F–s)</b> — the rectangle up to the constant push,
    ///                                animated as the cart moves.
    ///
    /// The Graphic keeps <see cref="Component.rectTransform"/> at the same size as the
    /// plot area — the axis numbers and the O label are <b>children of
    /// this RectTransform</b> on the scaled Canvas, not a second "frame" rectangle. The
    /// cyan axes are line meshes drawn inside that panel. The marker tracks on this
    /// pixel scale via <see cref="markerDot"/> (<see cref="SetProgress"/>).
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class BallGraph : Graphic
    {
        public enum GraphKind { VelocityTime, ForceDisplacement }
        /// <summary>
        /// Set by SetSegments and SetForceDisplacement; it selects both the scale rule in
        /// RecalculateScale and the drawing path in OnPopulateMesh.
        /// </summary>
        public GraphKind kind = GraphKind.ForceDisplacement;

        [Header("Layout (RectTransform)")]
        public float marginLeft = 52f;
        public float marginBottom = 40f;
        public float marginTop = 20f;
        public float marginRight = 26f;

        [Header("Colors")]
        public Color axisColor = new Color(0.15f, 0.83f, 0.88f);
        public Color gridColor = new Color(0.07f, 0.20f, 0.37f);
        public Color colorOA = new Color(0.15f, 0.83f, 0.88f);
        public Color colorAB = new Color(0.20f, 0.88f, 0.54f);
        public Color colorBC = new Color(0.94f, 0.57f, 0.16f);

        [Header("F–s Colors")]
        public Color forceLineColor = new Color(0.65f, 0.55f, 0.99f);
        public Color workFillColor = new Color(0.65f, 0.55f, 0.99f, 0.28f);
        public Color cursorColor = new Color(0.20f, 0.88f, 0.72f);
        public Color baselineColor = new Color(0.55f, 0.62f, 0.7f);

        [Header("Line widths (pixels)")]
        public float axisWidth = 2.4f;
        public float gridWidth = 1.0f;
        public float plotWidth = 4f;
        /// <summary>
        /// Used only by AddDashedLine, which clamps dash plus gap to at least one pixel per step.
        /// </summary>
        public float dashLength = 7f;
        public float dashGap = 5f;

        [Header("Axis numbers")]
        public bool showAxisNumbers = true;
        public float axisLabelFontSize = 14f;
        public bool overrideLabelColor = true;
        public Color axisLabelColor = new Color(0.49f, 0.57f, 0.72f);
        /// <summary>
        /// PadX moves y-axis numbers left of the axis; PadY moves x-axis numbers and the O label
        /// below it.
        /// </summary>
        public float axisLabelPadX = 26f;
        public float axisLabelPadY = 16f;

        // HeadroomY only extends the scale maximum so nothing is clipped.
        private readonly List<SegmentResult> _plot = new List<SegmentResult>();
        private bool _showABCLabels = true;
        /// <summary>
        /// Full F–s displacement, floored at 0.0001 so SetProgress's clamp range and the area-label
        /// threshold stay positive.
        /// </summary>
        private float _distance = 1f;
        /// <summary>
        /// Defaults hold until the first RecalculateScale call.
        /// </summary>
        private float _maxX = 16f, _maxY = 20f;

        private readonly List<PooledLabel> _labelPool = new List<PooledLabel>();
        /// <summary>
        /// Starts at int.MinValue so the first work value computed always differs and gets written
        /// to the text.
        /// </summary>
        private int _lastAreaValue = int.MinValue;

        /// <summary>
        /// MaxTime and MaxX read the same field, as do MaxVelocity and MaxY; the names only
        /// describe the v–t reading.
        /// </summary>
        public float MaxTime { get { return _maxX; } }
        public float MaxVelocity { get { return _maxY; } }
        public float MaxX { get { return _maxX; } }
        public float MaxY { get { return _maxY; } }

        /// <summary>
        /// The caller's list is not kept: its items are copied into _plot, and null gives an empty
        /// plot. The scale is recalculated before the labels are refreshed because the tick values
        /// are read from _maxX and _maxY.
        /// </summary>
        public void SetSegments(List<SegmentResult> segments, bool showLabels)
        {
            kind = GraphKind.VelocityTime;
            _plot.Clear();
            if (segments != null) _plot.AddRange(segments);
            _showABCLabels = showLabels;
            RecalculateScale();
            SetVerticesDirty();
            RefreshAxisLabels();
            RefreshAreaLabel();
        }

        /// <summary>
        /// A negative force becomes zero, and progress restarts at zero, so the fill and the area
        /// label stay hidden until SetProgress moves it on.
        /// </summary>
        public void SetForceDisplacement(float force, float distance)
        {
            kind = GraphKind.ForceDisplacement;
            _force = Mathf.Max(0f, force);
            _distance = Mathf.Max(0.0001f, distance);
            _progress = 0f;
            RecalculateScale();
            SetVerticesDirty();
            RefreshAxisLabels();
            RefreshAreaLabel();
        }

        private const int Cols = 5;
        private const int Rows = 5;
        /// <summary>
        /// Leaves 10% room above the largest y value before rounding.
        /// </summary>
        private const float HeadroomY = 1.1f;

        /// <summary>
        /// Clamps to [0, _distance]; for example, distance 5 and an input of 7 give 5. The marker
        /// is placed at (progress, force), the top-right corner of the work fill, on every call.
        /// The mesh and area label are rebuilt only when progress moved by more than 0.0001.
        /// </summary>
        public void SetProgress(float currentDistance)
        {
            float p = Mathf.Clamp(currentDistance, 0f, _distance);
            bool progressChanged = Mathf.Abs(p - _progress) > 0.0001f;
            _progress = p;
            if (markerDot != null)
            {
                if (!markerDot.gameObject.activeSelf) markerDot.gameObject.SetActive(true);
                // DataToLocal uses the rectangle cached by the last mesh build or label refresh.
                markerDot.anchoredPosition = DataToLocal(_progress, _force);
            }
            if (!progressChanged) return;
            SetVerticesDirty();
            RefreshAreaLabel();
        }

        /// <summary>
        /// Sets a dashed reference rectangle. It is shown only when show is true and distance is
        /// positive, and its force and distance can widen the axes. The area label is not refreshed
        /// here.
        /// </summary>
        public void SetBaseline(float force, float distance, bool show)
        {
            _baseForce = Mathf.Max(0f, force);
            _baseDistance = Mathf.Max(0f, distance);
            _showBaseline = show && _baseDistance > 0f;
            RecalculateScale();
            SetVerticesDirty();
            RefreshAxisLabels();
        }

        public void SetAxisTitles(string xTitle, string yTitle)
        {
            if (xAxisTitle != null) xAxisTitle.text = xTitle;
            if (yAxisTitle != null) yAxisTitle.text = yTitle;
        }

        /// <summary>
        /// Empties the segment list and resets progress but keeps kind, _force and the axis maxima,
        /// so the axes and numbers stay at the previous scale.
        /// </summary>
        public void Clear()
        {
            _plot.Clear();
            _progress = 0f;
            HideMarker();
            SetVerticesDirty();
            RefreshAxisLabels();
            RefreshAreaLabel();
        }

        /// <summary>
        /// Takes data units, not pixels, and activates the marker if it was hidden.
        /// </summary>
        public void SetMarker(float x, float y)
        {
            if (markerDot == null) return;
            markerDot.gameObject.SetActive(true);
            markerDot.anchoredPosition = DataToLocal(x, y);
        }

        public void HideMarker()
        {
            if (markerDot != null) markerDot.gameObject.SetActive(false);
        }

        [Header("Marker dot")]
        public RectTransform markerDot;
        public GameObject axisLabelPrefab;
        public bool showUnits = false;
        public bool showZeroLabels = false;

        [Header("Area label (F–s only)")]
        public RectTransform areaLabel;
        public TMP_Text xAxisTitle;
        public TMP_Text yAxisTitle;

        /// <summary>
        /// Generated labels are recognised among this object's children by this name prefix.
        /// </summary>
        const string LabelPrefix = "AxisLabel_";

        // ----------------------------------------------------- scale

        private float _force;
        private float _progress;

        private float _baseForce;
        private float _baseDistance;
        private bool _showBaseline;

        /// <summary>
        /// Origin and size of the inset plot region in local coordinates, written by CacheRect.
        /// </summary>
        private float _x0, _y0, _plotW, _plotH;

        // ----------------------------------------------------- axis labels
        // PooledLabel: RectTransform + cached TMP_Text per tick.

        struct PooledLabel
        {
            public RectTransform Rect;
            public TMP_Text Text;
        }

        /// <summary>
        /// _labelsUsed counts pool entries claimed in the current refresh; _poolReady false makes
        /// the next EnsurePool rebuild the pool from existing children.
        /// </summary>
        private int _labelsUsed;
        private bool _poolReady;

        /// <summary>
        /// Only deletes in play mode, through DestroyLabel; the scene template is hidden and
        /// skipped. The pool is left empty and marked ready, so the next refresh creates fresh
        /// labels instead of adopting old ones.
        /// </summary>
        public void ClearGeneratedLabels()
        {
            _labelPool.Clear();
            _labelsUsed = 0;
            _poolReady = true;
            HideSceneTemplate();

            for (int i = rectTransform.childCount - 1; i >= 0; i--)
            {
                var child = rectTransform.GetChild(i);
                if (child == null) continue;
                if (!child.name.StartsWith(LabelPrefix, StringComparison.Ordinal)) continue;
                if (axisLabelPrefab != null && child.gameObject == axisLabelPrefab)
                    continue;
                DestroyLabel(child.gameObject);
            }
        }

        private void RecalculateScale()
        {
            // F–s example with no baseline: distance 12 and force 30 give xSpan 12, rounded to 25,
            // and ySpan 33 with headroom, rounded to 50. Each span is floored at 1 before
            // rounding.
            if (kind == GraphKind.ForceDisplacement)
            {
                float xSpan = _distance;
                float ySpan = _force;
                if (_showBaseline)
                {
                    xSpan = Mathf.Max(xSpan, _baseDistance);
                    ySpan = Mathf.Max(ySpan, _baseForce);
                }
                _maxX = NiceAxisMax(Mathf.Max(xSpan, 1f), Cols);
                _maxY = NiceAxisMax(Mathf.Max(ySpan * HeadroomY, 1f), Rows);
            }
            else
            {
                // The time axis is the sum of all durations. The velocity axis is the largest
                // start or end value, so negative values never raise it. With an empty plot the
                // defaults 8 and 10 both round to 10.
                float tMax = 0f, vMax = 0f;
                for (int i = 0; i < _plot.Count; i++)
                {
                    tMax += _plot[i].T;
                    if (_plot[i].U > vMax) vMax = _plot[i].U;
                    if (_plot[i].V > vMax) vMax = _plot[i].V;
                }
                _maxX = NiceAxisMax(tMax > 0 ? tMax : 8f, Cols);
                _maxY = NiceAxisMax(vMax > 0 ? vMax * HeadroomY : 10f, Rows);
            }
        }

        // Round the axis maximum up so that each division is 1, 2, 5 or 10 times
        // a power of ten. A non-positive target gives a scale of one per division.
        private static float NiceAxisMax(float target, int divisions)
        {
            if (divisions < 1) divisions = 1;
            if (target <= 0f) return (float)divisions;

            // Example: target 33 with 5 divisions gives unit 6.6, magnitude 1 and norm 6.6, so
            // nice is 10 and the result is 50, which is 10 per division.
            float unit = target / divisions;              // smallest acceptable step
            float magnitude = Mathf.Pow(10f, Mathf.Floor(Mathf.Log10(unit)));
            float norm = unit / magnitude;                // 1 <= norm < 10
            // Each step is at least norm, so the returned maximum is never below the target.
            float nice = (norm <= 1f) ? 1f : (norm <= 2f) ? 2f : (norm <= 5f) ? 5f : 10f;
            return nice * magnitude * divisions;
        }

        // rectTransform stays the exam panel size; mesh uses the inset plot region.

        private void CacheRect()
        {
            // Must run before DataToLocal whenever the rect size may have changed, or positions
            // use stale bounds.
            Rect r = rectTransform.rect;
            _x0 = r.xMin + marginLeft;
            _y0 = r.yMin + marginBottom;
            _plotW = r.width - marginLeft - marginRight;
            _plotH = r.height - marginBottom - marginTop;
        }

        /// <summary>
        /// Linear map from data to pixels. For example, with _x0 −150, _plotW 400 and _maxX 10, x =
        /// 5 lands at 50. Values above the maxima fall outside the plot region.
        /// </summary>
        private Vector2 DataToLocal(float x, float y)
        {
            return new Vector2(_x0 + (x / _maxX) * _plotW, _y0 + (y / _maxY) * _plotH);
        }

        // ----------------------------------------------------- rendering

        /// <summary>Triangles use uv = 0.</summary>
        private static readonly Vector2 UV = Vector2.zero;

        /// <summary>
        /// Order sets overlap: later triangles in the mesh cover earlier ones, so the grid sits
        /// under the plot and the axes sit on top.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            CacheRect();
            DrawGrid(vh);
            if (kind == GraphKind.ForceDisplacement) DrawForceDisplacement(vh);
            else DrawSegments(vh);
            DrawAxes(vh);
        }

        private void DrawGrid(VertexHelper vh)
        {
            // One line per division on each axis (the axes themselves are drawn afterwards).
            for (int i = 1; i <= Cols; i++)
            {
                // Indices start at 1 because division 0 coincides with the axes.
                float x = _maxX * i / Cols;
                AddLine(vh, DataToLocal(x, 0f), DataToLocal(x, _maxY), gridWidth, gridColor);
            }
            for (int j = 1; j <= Rows; j++)
            {
                float y = _maxY * j / Rows;
                AddLine(vh, DataToLocal(0f, y), DataToLocal(_maxX, y), gridWidth, gridColor);
            }
        }

        private void DrawAxes(VertexHelper vh)
        {
            Vector2 o = DataToLocal(0f, 0f);
            Vector2 xEnd = DataToLocal(_maxX, 0f);
            Vector2 yEnd = DataToLocal(0f, _maxY);
            AddLine(vh, o, xEnd, axisWidth, axisColor);
            AddLine(vh, o, yEnd, axisWidth, axisColor);
            // Arrowheads are sized in pixels: 9 back from the axis end and 4 to each side,
            // whatever the data scale.
            AddTriangle(vh, xEnd, xEnd + new Vector2(-9f, 4f), xEnd + new Vector2(-9f, -4f), axisColor);
            AddTriangle(vh, yEnd, yEnd + new Vector2(-4f, -9f), yEnd + new Vector2(4f, -9f), axisColor);
        }

        private void DrawForceDisplacement(VertexHelper vh)
        {
            // Only the top, right and left edges are dashed; the bottom edge lies on the x axis.
            if (_showBaseline)
            {
                Vector2 a = DataToLocal(0f, 0f);
                Vector2 db = DataToLocal(_baseDistance, 0f);
                Vector2 tr = DataToLocal(_baseDistance, _baseForce);
                Vector2 tl = DataToLocal(0f, _baseForce);
                AddDashedLine(vh, tl, tr, gridWidth * 1.6f, baselineColor);
                AddDashedLine(vh, tr, db, gridWidth * 1.6f, baselineColor);
                AddDashedLine(vh, a, tl, gridWidth * 1.6f, baselineColor);
            }
            if (_progress > 0f && _force > 0f)
            {
                Vector2 o = DataToLocal(0f, 0f);
                Vector2 f0 = DataToLocal(0f, _force);
                Vector2 f1 = DataToLocal(_progress, _force);
                Vector2 x1 = DataToLocal(_progress, 0f);
                // The corners go round the rectangle from origin to top-left, top-right and
                // bottom-right, so the two fan triangles fill it.
                AddQuad(vh, o, f0, f1, x1, workFillColor);
            }
            // The force line always spans the full distance, and the cursor is a thinner vertical
            // line at the current progress across the whole plot height.
            AddLine(vh, DataToLocal(0f, _force), DataToLocal(_distance, _force), plotWidth, forceLineColor);
            if (_progress > 0f)
                AddLine(vh, DataToLocal(_progress, 0f), DataToLocal(_progress, _maxY), plotWidth * 0.45f, cursorColor);
        }

        private void DrawSegments(VertexHelper vh)
        {
            // tAcc is each segment's start time. For example, segments (T 2, U 0, V 4) then (T 3,
            // U 4, V 4) draw lines from (0,0) to (2,4) and from (2,4) to (5,4).
            float tAcc = 0f;
            for (int i = 0; i < _plot.Count; i++)
            {
                SegmentResult s = _plot[i];
                Color col = ColorFor(s.Segment);
                Vector2 a = DataToLocal(tAcc, s.U);
                Vector2 b = DataToLocal(tAcc + s.T, s.V);
                Vector2 o1 = DataToLocal(tAcc, 0f);
                Vector2 o2 = DataToLocal(tAcc + s.T, 0f);

                // The same colour at 14% alpha shades the trapezoid between the segment and the
                // time axis.
                Color fill = col;
                fill.a = 0.14f;
                AddQuad(vh, o1, a, b, o2, fill);
                AddLine(vh, a, b, plotWidth, col);
                // Endpoint dots mark the segment joints only when labels were requested in
                // SetSegments.
                if (_showABCLabels)
                {
                    AddDot(vh, a, plotWidth * 1.3f, col);
                    AddDot(vh, b, plotWidth * 1.3f, col);
                }
                tAcc += s.T;
            }
        }

        private Color ColorFor(Segment seg)
        {
            // Any segment value other than OA or AB falls back to the BC colour.
            switch (seg)
            {
                case Segment.OA: return colorOA;
                case Segment.AB: return colorAB;
                default: return colorBC;
            }
        }

        /// <summary>
        /// The lookup is cached once even when it finds nothing, so a missing TMP_Text is not
        /// searched for again.
        /// </summary>
        private TMP_Text _areaText;
        private bool _areaTextCached;

        private void RefreshAreaLabel()
        {
            if (areaLabel == null) return;

            // Hidden in v–t mode, with zero force, and until progress passes 14% of the distance;
            // for a distance of 10, progress must exceed 1.4.
            bool vis = kind == GraphKind.ForceDisplacement
                && _progress > _distance * 0.14f && _force > 0f;
            if (areaLabel.gameObject.activeSelf != vis) areaLabel.gameObject.SetActive(vis);
            if (!vis) return;

            // Centred in the work rectangle.
            areaLabel.anchoredPosition = DataToLocal(_progress * 0.5f, _force * 0.5f);

            if (!_areaTextCached)
            {
                _areaText = areaLabel.GetComponent<TMP_Text>();
                _areaTextCached = true;
            }
            if (_areaText == null) return;
            // Rounded force × progress; for example, 20 N × 3.26 m gives 65.2, shown as "W = 65
            // J". The text is rewritten only when the rounded value changes.
            int work = Mathf.RoundToInt(_force * _progress);
            if (work == _lastAreaValue) return;
            _lastAreaValue = work;
            _areaText.text = "W = " + work + " J";
        }

        private void RefreshAxisLabels()
        {
            // With numbers off or no prefab, existing labels are hidden, not destroyed.
            if (!showAxisNumbers || axisLabelPrefab == null)
            {
                HideAllLabels();
                return;
            }

            EnsurePool();
            CacheRect();
            _labelsUsed = 0;

            // Labels are claimed in a fixed order: x ticks, then y ticks, then O. That is 11
            // labels, or 13 when zero labels are shown, so each pool slot keeps the same role
            // across refreshes.
            bool fs = kind == GraphKind.ForceDisplacement;
            string unitX = fs ? " m" : " s";
            // The y unit uses TextMeshPro rich-text superscript.
            string unitY = fs ? " N" : " ms<sup>-1</sup>";

            int start = showZeroLabels ? 0 : 1;
            for (int i = start; i <= Cols; i++)
            {
                float v = _maxX * i / Cols;
                Vector2 p = DataToLocal(v, 0f);
                PlaceLabel(showUnits ? (Trim(v) + unitX) : Trim(v),
                    new Vector2(p.x, p.y - axisLabelPadY));
            }
            for (int j = start; j <= Rows; j++)
            {
                float v = _maxY * j / Rows;
                Vector2 p = DataToLocal(0f, v);
                PlaceLabel(showUnits ? (Trim(v) + unitY) : Trim(v),
                    new Vector2(p.x - axisLabelPadX, p.y));
            }

            Vector2 o = DataToLocal(0f, 0f);
            PlaceLabel("O", new Vector2(o.x - 18f, o.y - axisLabelPadY));

            // Pool entries left over from an earlier, larger refresh are deactivated.
            for (int i = _labelsUsed; i < _labelPool.Count; i++)
            {
                var spare = _labelPool[i].Rect;
                if (spare != null && spare.gameObject.activeSelf)
                    spare.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Values within 0.05 of a whole number print without decimals; for example, 9.98 gives
        /// "10" and 2.5 gives "2.5".
        /// </summary>
        static string Trim(float v)
        {
            if (Mathf.Abs(v - Mathf.Round(v)) < 0.05f)
                return Mathf.Round(v).ToString("F0");
            return v.ToString("F1");
        }

        private void EnsurePool()
        {
            // A ready pool is only pruned of entries whose objects have been destroyed, since
            // Unity reports those as null.
            if (_poolReady)
            {
                for (int i = _labelPool.Count - 1; i >= 0; i--)
                {
                    if (_labelPool[i].Rect == null)
                        _labelPool.RemoveAt(i);
                }
                return;
            }

            _poolReady = true;
            _labelPool.Clear();
            _labelsUsed = 0;
            HideSceneTemplate();

            // The pool is rebuilt from existing prefixed children, which are hidden until claimed,
            // so labels surviving in the scene after a disable or an edit-mode load are reused
            // rather than duplicated.
            for (int i = 0; i < rectTransform.childCount; i++)
            {
                var child = rectTransform.GetChild(i) as RectTransform;
                if (child == null) continue;
                if (!child.name.StartsWith(LabelPrefix, StringComparison.Ordinal)) continue;
                if (axisLabelPrefab != null && child.gameObject == axisLabelPrefab)
                    continue;
                _labelPool.Add(new PooledLabel
                {
                    Rect = child,
                    Text = child.GetComponentInChildren<TMP_Text>(true)
                });
                if (child.gameObject.activeSelf)
                    child.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Claims the next pool slot or clones the prefab as a child. The clone is named with the
        /// prefix and a two-digit index so a later EnsurePool rebuild adopts it.
        /// </summary>
        private void PlaceLabel(string text, Vector2 anchoredPos)
        {
            PooledLabel entry;
            if (_labelsUsed < _labelPool.Count)
            {
                entry = _labelPool[_labelsUsed];
            }
            else
            {
                var go = Instantiate(axisLabelPrefab, rectTransform);
                go.name = LabelPrefix + _labelPool.Count.ToString("00");
                var rt = go.GetComponent<RectTransform>();
                if (rt == null) rt = go.AddComponent<RectTransform>();
                entry = new PooledLabel { Rect = rt, Text = go.GetComponentInChildren<TMP_Text>(true) };
                _labelPool.Add(entry);
            }

            // A slot whose object was destroyed is still counted, so the labels after it keep
            // their order.
            if (entry.Rect == null)
            {
                _labelsUsed++;
                return;
            }

            if (!entry.Rect.gameObject.activeSelf) entry.Rect.gameObject.SetActive(true);
            entry.Rect.anchoredPosition = anchoredPos;

            if (entry.Text != null)
            {
                // Text, size and colour are assigned only when they differ from the current
                // values, so an unchanged label is left as it is.
                if (entry.Text.text != text) entry.Text.text = text;
                if (!Mathf.Approximately(entry.Text.fontSize, axisLabelFontSize))
                    entry.Text.fontSize = axisLabelFontSize;
                if (overrideLabelColor && entry.Text.color != axisLabelColor)
                    entry.Text.color = axisLabelColor;
            }

            _labelsUsed++;
        }

        /// <summary>
        /// Resetting the count lets the next refresh claim slots from the start.
        /// </summary>
        private void HideAllLabels()
        {
            for (int i = 0; i < _labelPool.Count; i++)
            {
                var r = _labelPool[i].Rect;
                if (r != null && r.gameObject.activeSelf) r.gameObject.SetActive(false);
            }
            _labelsUsed = 0;
        }

        /// <summary>Scene template lives on the Canvas; hide it so only clones show.</summary>
        private void HideSceneTemplate()
        {
            if (axisLabelPrefab == null) return;
            // A template that is an asset rather than an object in a loaded scene is left as it
            // is.
            if (!axisLabelPrefab.scene.IsValid()) return;
            if (!axisLabelPrefab.activeSelf) return;
            axisLabelPrefab.SetActive(false);
        }

        static void DestroyLabel(GameObject go)
        {
            if (go == null) return;
            // Only acts in play mode. The object is deactivated first because Destroy takes effect
            // later in the frame, and this hides it at once.
            if (Application.isPlaying)
            {
                go.SetActive(false);
                UnityEngine.Object.Destroy(go);
            }
        }

        private void AddLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            // Segments shorter than 0.001 pixels are skipped, which also avoids normalising a zero
            // vector.
            Vector2 dir = (b - a);
            if (dir.sqrMagnitude < 1e-6f) return;
            dir.Normalize();
            // Rotating the direction 90° and scaling by half the width gives a quad of exactly the
            // given width centred on the segment.
            Vector2 perp = new Vector2(-dir.y, dir.x) * (width * 0.5f);
            int i = vh.currentVertCount;
            vh.AddVert(a - perp, col, UV);
            vh.AddVert(a + perp, col, UV);
            vh.AddVert(b + perp, col, UV);
            vh.AddVert(b - perp, col, UV);
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i, i + 2, i + 3);
        }

        private void AddDashedLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            float len = Vector2.Distance(a, b);
            if (len < 0.01f) return;
            Vector2 dir = (b - a) / len;
            // Example: a 30 px edge with dash 7 and gap 5 draws 0–7, 12–19 and 24–30, the last
            // dash cut at the end.
            float period = Mathf.Max(1f, dashLength + dashGap);
            for (float t = 0f; t < len; t += period)
            {
                float seg = Mathf.Min(t + dashLength, len);
                AddLine(vh, a + dir * t, a + dir * seg, width, col);
            }
        }

        /// <summary>
        /// Both triangles fan from the first corner, so the corners must follow the outline in
        /// order; a self-crossing order leaves a bowtie.
        /// </summary>
        private void AddQuad(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color col)
        {
            int i = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddVert(d, col, UV);
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i, i + 2, i + 3);
        }

        private void AddTriangle(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Color col)
        {
            int i = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddTriangle(i, i + 1, i + 2);
        }

        private void AddDot(VertexHelper vh, Vector2 center, float radius, Color col)
        {
            // A square with side twice the radius, not a round dot.
            AddQuad(vh,
                center + new Vector2(-radius, -radius), center + new Vector2(-radius, radius),
                center + new Vector2(radius, radius), center + new Vector2(radius, -radius), col);
        }

        protected override void Awake()
        {
            base.Awake();
            // In play mode, leftover generated labels are deleted; in the editor, the pool is only
            // flagged so the next refresh adopts existing children.
            if (Application.isPlaying)
                ClearGeneratedLabels();
            else
                _poolReady = false;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Children may change while disabled, so the pool is rebuilt from them on the next
            // refresh.
            _poolReady = false;
        }

        // ----------------------------------------------------- events

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            // Skipped while inactive. RefreshAxisLabels runs CacheRect for the new size first, so
            // the area label placed after it uses the updated rectangle.
            if (!IsActive()) return;
            RefreshAxisLabels();
            RefreshAreaLabel();
        }
    }
}
