/*
 * Draws a work–time or power–time graph for two motors that do the same work in different times,
 * using UI mesh geometry plus positioned child objects. SetData derives each motor's power as work
 * over its time and rescales the axes. SetTime moves a shared time cursor that reveals the bright
 * curves, filled areas and marker dots, while faded full-length curves stay behind them.
 * OnPopulateMesh rebuilds all geometry from the cached plot rect whenever vertices are dirtied,
 * while axis numbers, markers and area labels are placed directly through their RectTransforms.
 * Axis-number labels come from a pool of children found by name prefix or cloned from a template,
 * and refreshes hide spare labels rather than destroy them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PhysicsSim
{
    /// <summary>
    /// RectTransform-native P–t / W–t canvas graph.
    /// Plot area = this RectTransform's Rect; margins are inset toward the center.
    /// Axis numbers are real UI labels (pooled), cloned from a template as
    /// children of this graph.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class PowerGraph : Graphic
    {
        public enum GraphKind { WorkTime, PowerTime }

        /// <summary>
        /// Assigning this field alone does not rescale or relabel; SetKind does both.
        /// </summary>
        public GraphKind kind = GraphKind.WorkTime;

        /// <summary>
        /// Margins are in the RectTransform's local units and shrink the plot area inward from each
        /// edge, as computed in CacheRect.
        /// </summary>
        [Header("Layout (RectTransform)")]
        public float marginLeft = 56f;
        public float marginBottom = 40f;
        public float marginTop = 20f;
        public float marginRight = 26f;

        [Header("Colors")]
        public Color axisColor = new Color(0.15f, 0.83f, 0.88f);
        public Color gridColor = new Color(0.07f, 0.20f, 0.37f);
        public Color motor1Color = new Color(0.15f, 0.83f, 0.88f);
        public Color motor2Color = new Color(0.94f, 0.57f, 0.16f);
        public Color cursorColor = new Color(0.85f, 0.90f, 0.96f, 0.55f);
        /// <summary>
        /// ghostAlpha tints the full-length faded curves; fillAlpha tints the areas under the
        /// revealed part.
        /// </summary>
        [Range(0f, 1f)] public float ghostAlpha = 0.28f;
        [Range(0f, 1f)] public float fillAlpha = 0.16f;

        [Header("Line widths (pixels)")]
        public float axisWidth = 2.4f;
        public float gridWidth = 1.0f;
        public float plotWidth = 4f;
        /// <summary>
        /// Both are in local mesh units; AddDashedLine steps by their sum, clamped to at least 1.
        /// </summary>
        public float dashLength = 9f;
        public float dashGap = 6f;
        public bool dashMotor2 = true;

        [Header("Marker dots (anchor & pivot = center)")]
        public RectTransform markerDot1;
        public RectTransform markerDot2;

        /// <summary>
        /// May be a scene object or a prefab asset. A scene template is deactivated and kept out of
        /// the pool, and with no template no axis numbers are shown.
        /// </summary>
        public GameObject axisLabelPrefab;
        [Header("Axis numbers")]
        public bool showAxisNumbers = true;
        public bool showUnits = false;
        public float axisLabelFontSize = 14f;
        public bool overrideLabelColor = true;
        public Color axisLabelColor = new Color(0.49f, 0.57f, 0.72f);
        public bool showZeroLabels = false;
        public bool bengaliDigits = true;
        /// <summary>
        /// Y-axis numbers are shifted left by PadX and X-axis numbers down by PadY from their tick
        /// position.
        /// </summary>
        public float axisLabelPadX = 28f;
        public float axisLabelPadY = 16f;

        [Header("Titles (optional)")]
        public bool autoAxisTitles = true;
        public TMP_Text xAxisTitle;
        public TMP_Text yAxisTitle;

        [Header("Area labels – P–t only (optional)")]
        public RectTransform areaLabel1;
        public RectTransform areaLabel2;

        /// <summary>
        /// Motor durations, which SetData keeps at 0.0001 or more so the power division never
        /// divides by zero.
        /// </summary>
        float _t1 = 1f, _t2 = 1f;
        /// <summary>
        /// _work is shared by both motors, _p1 and _p2 are work over each duration, and _time is
        /// the cursor within [0, TotalTime].
        /// </summary>
        float _work, _p1, _p2, _time;
        /// <summary>
        /// Axis maxima in data units, chosen by NiceAxisMax so that gridlines fall on round values.
        /// </summary>
        float _maxX = 10f, _maxY = 10f;
        /// <summary>
        /// Plot origin and size in local space. CacheRect refreshes them before mapping, because
        /// the rect can change between calls.
        /// </summary>
        float _x0, _y0, _plotW, _plotH;

        /// <summary>
        /// Scratch list reused by BuildCurve. DrawCurve and DrawFill both overwrite it, so it only
        /// ever holds the last curve built.
        /// </summary>
        readonly List<Vector2> _curve = new List<Vector2>(4);
        /// <summary>
        /// _labelsUsed counts pool entries taken during the current RefreshAxisLabels pass. When
        /// _poolReady is false, EnsurePool rescans the children.
        /// </summary>
        readonly List<PooledLabel> _labelPool = new List<PooledLabel>();
        int _labelsUsed;
        bool _poolReady;

        const int Cols = 5;
        const int Rows = 5;
        /// <summary>
        /// The y maximum is at least 15% above the largest value, so the top of a curve stays clear
        /// of the frame.
        /// </summary>
        const float HeadroomY = 1.15f;
        /// <summary>
        /// Marks generated labels among the children; EnsurePool and ClearGeneratedLabels both find
        /// labels by this prefix, so renamed clones are neither reused nor removed.
        /// </summary>
        const string LabelPrefix = "PowerAxisLabel_";
        /// <summary>
        /// Every vertex gets the same UV, so only the vertex colors vary across the mesh.
        /// </summary>
        static readonly Vector2 UV = Vector2.zero;

        struct PooledLabel
        {
            public RectTransform Rect;
            public TMP_Text Text;
        }

        /// <summary>
        /// The longer motor's duration; it sets the x extent and clamps the cursor.
        /// </summary>
        public float TotalTime => Mathf.Max(_t1, _t2);
        public float MaxX => _maxX;
        public float MaxY => _maxY;

        /// <summary>
        /// Example: work 100, t1 4, t2 10 gives p1 25, p2 10 and TotalTime 10. The cursor resets to
        /// 0, so only the faded curves show until SetTime. The mesh rebuild is deferred, while
        /// labels and markers update at once.
        /// </summary>
        public void SetData(float work, float t1, float t2)
        {
            _work = Mathf.Max(0f, work);
            _t1 = Mathf.Max(0.0001f, t1);
            _t2 = Mathf.Max(0.0001f, t2);
            _p1 = _work / _t1;
            _p2 = _work / _t2;
            _time = 0f;
            // Must come before the refresh calls, since all of them map through _maxX and _maxY.
            RecalculateScale();
            SetVerticesDirty();
            RefreshAxisLabels();
            RefreshAxisTitles();
            RefreshMarkers();
            RefreshAreaLabels();
        }

        /// <summary>
        /// Markers are always repositioned, but the mesh and area labels only refresh when the
        /// clamped time moved by more than 0.0001.
        /// </summary>
        public void SetTime(float t)
        {
            float clamped = Mathf.Clamp(t, 0f, TotalTime);
            bool moved = Mathf.Abs(clamped - _time) > 0.0001f;
            _time = clamped;
            RefreshMarkers();
            if (!moved) return;
            SetVerticesDirty();
            RefreshAreaLabels();
        }

        public void SetKind(GraphKind k)
        {
            kind = k;
            RecalculateScale();
            SetVerticesDirty();
            RefreshAxisLabels();
            RefreshAxisTitles();
            RefreshMarkers();
            RefreshAreaLabels();
        }

        /// <summary>
        /// Motor 1 selects motor 1 and any other number selects motor 2. Work rises linearly to
        /// _work at tm and then stays there; for work 100 and tm 4, t 2 gives 50. Power is p up to
        /// and including tm, then 0.
        /// </summary>
        public float ValueAt(int motor, float t)
        {
            float tm = motor == 1 ? _t1 : _t2;
            float p = motor == 1 ? _p1 : _p2;
            if (kind == GraphKind.WorkTime) return _work * Mathf.Min(t, tm) / tm;
            return t > tm ? 0f : p;
        }

        /// <summary>
        /// Empties the pool and marks it ready, so EnsurePool will not re-adopt children, then
        /// removes prefixed children other than the template. DestroyLabel acts only in play mode,
        /// so in the editor those children stay in place.
        /// </summary>
        public void ClearGeneratedLabels()
        {
            _labelPool.Clear();
            _labelsUsed = 0;
            _poolReady = true;

            HideSceneTemplate();

            for (int i = rectTransform.childCount - 1; i >= 0; i--)
            {
                Transform child = rectTransform.GetChild(i);
                if (child == null || !child.name.StartsWith(LabelPrefix, System.StringComparison.Ordinal))
                    continue;

                // Keep the scene template deactivated; destroy every generated copy.
                if (axisLabelPrefab == null || child.gameObject != axisLabelPrefab)
                    DestroyLabel(child.gameObject);
            }
        }

        void RecalculateScale()
        {
            // The y extent is the work for WorkTime and the larger motor power for PowerTime.
            float yMax = kind == GraphKind.WorkTime ? _work : Mathf.Max(_p1, _p2);
            // Example: TotalTime 10 gives raw step 2 and axis 10; work 100 becomes 115, raw step
            // 23, rounded to 25, axis 125. Floors of 1 keep axes non-zero for zero data.
            _maxX = NiceAxisMax(Mathf.Max(TotalTime, 1f), Cols);
            _maxY = NiceAxisMax(Mathf.Max(yMax * HeadroomY, 1f), Rows);
        }

        /// <summary>
        /// Rounds the step target/divisions up to 1, 2, 2.5, 5 or 10 times a power of ten, so the
        /// result is never below target. For target 7 and 5 divisions, raw 1.4 becomes 2, giving
        /// 10. A non-positive target yields a step of 1.
        /// </summary>
        static float NiceAxisMax(float target, int divisions)
        {
            if (divisions < 1) divisions = 1;
            if (target <= 0f) return divisions;
            float raw = target / divisions;
            float power = Mathf.Pow(10f, Mathf.Floor(Mathf.Log10(raw)));
            float norm = raw / power;
            float nice = norm <= 1f ? 1f : norm <= 2f ? 2f : norm <= 2.5f ? 2.5f : norm <= 5f ? 5f : 10f;
            return nice * power * divisions;
        }

        /// <summary>
        /// The plot origin is the rect's bottom-left corner inset by the margins. A rect smaller
        /// than its margins gives a negative size, which mirrors the mapping.
        /// </summary>
        void CacheRect()
        {
            Rect r = rectTransform.rect;
            _x0 = r.xMin + marginLeft;
            _y0 = r.yMin + marginBottom;
            _plotW = r.width - marginLeft - marginRight;
            _plotH = r.height - marginBottom - marginTop;
        }

        /// <summary>
        /// Linear map from (0,0) to the plot origin and from (_maxX,_maxY) to the plot's top-right.
        /// With _maxX 10 and _plotW 300, x 2.5 lands at _x0 + 75.
        /// </summary>
        Vector2 DataToLocal(float x, float y)
        {
            return new Vector2(_x0 + (x / _maxX) * _plotW, _y0 + (y / _maxY) * _plotH);
        }

        Vector2 DataToLocal(Vector2 d) => DataToLocal(d.x, d.y);

        /// <summary>
        /// Later vertices draw over earlier ones, so the order sets the layering: grid, fills,
        /// faded curves, revealed curves and cursor, then axes on top. Motor 2 precedes motor 1, so
        /// motor 1 wins where they overlap.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            CacheRect();

            DrawGrid(vh);
            DrawFill(vh, 2, WithAlpha(motor2Color, fillAlpha));
            DrawFill(vh, 1, WithAlpha(motor1Color, fillAlpha));
            // A float.MaxValue clip draws the whole curve, at 60% of the plot width.
            DrawCurve(vh, 2, float.MaxValue, plotWidth * 0.6f, WithAlpha(motor2Color, ghostAlpha), dashMotor2);
            DrawCurve(vh, 1, float.MaxValue, plotWidth * 0.6f, WithAlpha(motor1Color, ghostAlpha), false);
            // At time 0 nothing is revealed, so the bright curves and the cursor line are skipped;
            // DrawFill returns early for the same reason.
            if (_time > 0f)
            {
                DrawCurve(vh, 2, _time, plotWidth, motor2Color, dashMotor2);
                DrawCurve(vh, 1, _time, plotWidth, motor1Color, false);
                AddLine(vh, DataToLocal(_time, 0f), DataToLocal(_time, _maxY), gridWidth * 1.5f, cursorColor);
            }
            DrawAxes(vh);
        }

        /// <summary>
        /// Builds a polyline in data units with ascending x. WorkTime is a ramp to (tm, work), then
        /// flat to TotalTime if this motor finishes first. PowerTime is a step: with t1 4, t2 10
        /// and p1 25 it gives (0,25), (4,25), (4,0), (10,0). The longer motor gets no tail.
        /// </summary>
        void BuildCurve(int motor, List<Vector2> pts)
        {
            pts.Clear();
            float tm = motor == 1 ? _t1 : _t2;
            float p = motor == 1 ? _p1 : _p2;
            float tf = TotalTime;
            if (kind == GraphKind.WorkTime)
            {
                pts.Add(new Vector2(0f, 0f));
                pts.Add(new Vector2(tm, _work));
                if (tf > tm + 0.0001f) pts.Add(new Vector2(tf, _work));
            }
            else
            {
                pts.Add(new Vector2(0f, p));
                pts.Add(new Vector2(tm, p));
                if (tf > tm + 0.0001f)
                {
                    pts.Add(new Vector2(tm, 0f));
                    pts.Add(new Vector2(tf, 0f));
                }
            }
        }

        /// <summary>
        /// Segments are drawn in order until the first one that starts past upToX, and the last
        /// drawn one ends at the clipped point. A square dot at each segment's start fills the
        /// corner gaps. Dashed segments each restart the pattern at their own start.
        /// </summary>
        void DrawCurve(VertexHelper vh, int motor, float upToX, float width, Color col, bool dashed)
        {
            BuildCurve(motor, _curve);
            for (int i = 0; i < _curve.Count - 1; i++)
            {
                Vector2 a = _curve[i], b = _curve[i + 1];
                if (!ClipSegment(a, b, upToX, out Vector2 end)) break;
                Vector2 pa = DataToLocal(a), pb = DataToLocal(end);
                if (dashed) AddDashedLine(vh, pa, pb, width, col);
                else AddLine(vh, pa, pb, width, col);
                AddDot(vh, pa, width * 0.5f, col);
            }
        }

        /// <summary>
        /// In PowerTime the fill is the rectangle from 0 to min(time, tm) up to p, whose area is
        /// the work done so far. In WorkTime each clipped segment gets a quad down to the x axis,
        /// so the fill follows the ramp and flat tail.
        /// </summary>
        void DrawFill(VertexHelper vh, int motor, Color col)
        {
            if (_time <= 0f) return;
            if (kind == GraphKind.PowerTime)
            {
                float tm = motor == 1 ? _t1 : _t2;
                float p = motor == 1 ? _p1 : _p2;
                float x = Mathf.Min(_time, tm);
                AddQuad(vh, DataToLocal(0f, 0f), DataToLocal(0f, p), DataToLocal(x, p), DataToLocal(x, 0f), col);
                return;
            }
            BuildCurve(motor, _curve);
            for (int i = 0; i < _curve.Count - 1; i++)
            {
                Vector2 a = _curve[i], b = _curve[i + 1];
                if (!ClipSegment(a, b, _time, out Vector2 end)) break;
                AddQuad(vh, DataToLocal(a.x, 0f), DataToLocal(a), DataToLocal(end), DataToLocal(end.x, 0f), col);
            }
        }

        /// <summary>
        /// Returns false once a segment starts past the cut, which ends the caller's loop. A
        /// vertical segment, the drop at tm, is drawn whole only when the cut is more than 0.0001
        /// past it. Otherwise the end is interpolated: (0,0) to (4,100) cut at 1 ends at (1,25).
        /// </summary>
        static bool ClipSegment(Vector2 a, Vector2 b, float upToX, out Vector2 end)
        {
            end = b;
            if (a.x > upToX) return false;
            if (Mathf.Abs(b.x - a.x) < 1e-6f) return upToX > a.x + 0.0001f;
            if (b.x > upToX) end = Vector2.Lerp(a, b, (upToX - a.x) / (b.x - a.x));
            return true;
        }

        /// <summary>
        /// Lines start at index 1, since those at 0 coincide with the axes drawn afterwards.
        /// </summary>
        void DrawGrid(VertexHelper vh)
        {
            for (int c = 1; c <= Cols; c++)
            {
                float x = _maxX * c / Cols;
                AddLine(vh, DataToLocal(x, 0f), DataToLocal(x, _maxY), gridWidth, gridColor);
            }
            for (int r = 1; r <= Rows; r++)
            {
                float y = _maxY * r / Rows;
                AddLine(vh, DataToLocal(0f, y), DataToLocal(_maxX, y), gridWidth, gridColor);
            }
        }

        /// <summary>
        /// Arrowheads are fixed triangles 9 units long and 8 wide, with their tips at the axis
        /// ends.
        /// </summary>
        void DrawAxes(VertexHelper vh)
        {
            Vector2 o = DataToLocal(0, 0), xEnd = DataToLocal(_maxX, 0), yEnd = DataToLocal(0, _maxY);
            AddLine(vh, o, xEnd, axisWidth, axisColor);
            AddLine(vh, o, yEnd, axisWidth, axisColor);
            AddTriangle(vh, xEnd, xEnd + new Vector2(-9f, 4f), xEnd + new Vector2(-9f, -4f), axisColor);
            AddTriangle(vh, yEnd, yEnd + new Vector2(-4f, -9f), yEnd + new Vector2(4f, -9f), axisColor);
        }

        static Color WithAlpha(Color c, float a) { c.a = a; return c; }

        /// <summary>
        /// Markers move outside mesh rebuilds, so the plot rect is refreshed here first.
        /// </summary>
        void RefreshMarkers()
        {
            CacheRect();
            PlaceMarker(markerDot1, 1);
            PlaceMarker(markerDot2, 2);
        }

        /// <summary>
        /// Any assigned dot is activated, even at time 0, where it sits at the origin for WorkTime
        /// and at height p for PowerTime.
        /// </summary>
        void PlaceMarker(RectTransform dot, int motor)
        {
            if (dot == null) return;
            if (!dot.gameObject.activeSelf) dot.gameObject.SetActive(true);
            dot.anchoredPosition = DataToLocal(_time, ValueAt(motor, _time));
        }

        void RefreshAxisTitles()
        {
            if (!autoAxisTitles) return;
            if (xAxisTitle != null) xAxisTitle.text = "t";
            if (yAxisTitle != null) yAxisTitle.text = kind == GraphKind.WorkTime ? "W" : "P";
        }

        void RefreshAreaLabels()
        {
            PlaceAreaLabel(areaLabel1, 1);
            PlaceAreaLabel(areaLabel2, 2);
        }

        /// <summary>
        /// Shown only in PowerTime with positive power, and once the revealed width exceeds 12% of
        /// TotalTime. It is centred in the revealed rectangle. The text is p × reveal: p 25 and
        /// reveal 2 give "50 J", with the motor number as a TMP subscript.
        /// </summary>
        void PlaceAreaLabel(RectTransform label, int motor)
        {
            if (label == null) return;
            float tm = motor == 1 ? _t1 : _t2;
            float p = motor == 1 ? _p1 : _p2;
            float reveal = Mathf.Min(_time, tm);
            bool show = kind == GraphKind.PowerTime && reveal > TotalTime * 0.12f && p > 0f;
            if (label.gameObject.activeSelf != show) label.gameObject.SetActive(show);
            if (!show) return;
            CacheRect();
            label.anchoredPosition = DataToLocal(reveal * 0.5f, p * 0.5f);
            TMP_Text tmp = label.GetComponentInChildren<TMP_Text>(true);
            if (tmp != null)
            {
                string work = PowerFormat.Num(p * reveal, bengaliDigits);
                string wText = "W<sub>" + PowerFormat.Digits(motor.ToString(), bengaliDigits) + "</sub> = " + work + " J";
                if (tmp.text != wText) tmp.text = wText;
            }
        }

        /// <summary>
        /// Labels are taken from the pool in a fixed order, restarting at index 0 on each call: x
        /// ticks, y ticks, then the origin "O". That is 11 labels with zero labels off and 13 with
        /// them on.
        /// </summary>
        void RefreshAxisLabels()
        {
            // Existing pooled labels are hidden, and the counter reset, without touching the pool
            // itself.
            if (!showAxisNumbers || axisLabelPrefab == null)
            {
                HideAllLabels();
                return;
            }
            EnsurePool();
            CacheRect();
            _labelsUsed = 0;

            string xUnit = " s", yUnit = kind == GraphKind.WorkTime ? " J" : " W";
            int startIdx = showZeroLabels ? 0 : 1;

            for (int c = startIdx; c <= Cols; c++)
            {
                float x = _maxX * c / Cols;
                Vector2 pos = DataToLocal(x, 0f);
                string val = PowerFormat.Num(x, bengaliDigits);
                PlaceLabel(showUnits ? val + xUnit : val, new Vector2(pos.x, pos.y - axisLabelPadY));
            }
            for (int r = startIdx; r <= Rows; r++)
            {
                float y = _maxY * r / Rows;
                Vector2 pos = DataToLocal(0f, y);
                string val = PowerFormat.Num(y, bengaliDigits);
                PlaceLabel(showUnits ? val + yUnit : val, new Vector2(pos.x - axisLabelPadX, pos.y));
            }

            Vector2 o = DataToLocal(0, 0);
            PlaceLabel("O", new Vector2(o.x - 18f, o.y - axisLabelPadY));

            // Hide any extra pooled labels, never destroy them at runtime.
            for (int i = _labelsUsed; i < _labelPool.Count; i++)
            {
                RectTransform rt = _labelPool[i].Rect;
                if (rt != null && rt.gameObject.activeSelf) rt.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// When the pool is ready, it only drops entries whose objects were destroyed. Otherwise it
        /// adopts every prefixed child except the template, hidden. The ready flag is cleared by
        /// OnDisable and by Awake in the editor.
        /// </summary>
        void EnsurePool()
        {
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

            for (int i = 0; i < rectTransform.childCount; i++)
            {
                RectTransform rt = rectTransform.GetChild(i) as RectTransform;
                if (rt == null) continue;
                if (!rt.name.StartsWith(LabelPrefix, System.StringComparison.Ordinal)) continue;
                if (axisLabelPrefab != null && rt.gameObject == axisLabelPrefab) continue;
                _labelPool.Add(new PooledLabel { Rect = rt, Text = rt.GetComponentInChildren<TMP_Text>(true) });
                if (rt.gameObject.activeSelf) rt.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Takes the next pool entry or clones the template under the graph. An entry whose object
        /// was destroyed still uses up its slot, so that label is skipped this pass. Text, font
        /// size and color are written only when they differ.
        /// </summary>
        void PlaceLabel(string text, Vector2 anchoredPos)
        {
            PooledLabel pooled;
            if (_labelsUsed < _labelPool.Count)
            {
                pooled = _labelPool[_labelsUsed];
            }
            else
            {
                GameObject clone = Instantiate(axisLabelPrefab, rectTransform);
                // Index 3 gives "PowerAxisLabel_03"; the prefix lets later scans adopt the clone.
                clone.name = LabelPrefix + _labelPool.Count.ToString("00");
                RectTransform rt = clone.GetComponent<RectTransform>();
                if (rt == null) rt = clone.AddComponent<RectTransform>();
                pooled = new PooledLabel { Rect = rt, Text = clone.GetComponentInChildren<TMP_Text>(true) };
                _labelPool.Add(pooled);
            }

            if (pooled.Rect == null)
            {
                _labelsUsed++;
                return;
            }

            if (!pooled.Rect.gameObject.activeSelf) pooled.Rect.gameObject.SetActive(true);
            pooled.Rect.anchoredPosition = anchoredPos;
            if (pooled.Text != null)
            {
                if (pooled.Text.text != text) pooled.Text.text = text;
                if (!Mathf.Approximately(pooled.Text.fontSize, axisLabelFontSize))
                    pooled.Text.fontSize = axisLabelFontSize;
                if (overrideLabelColor && pooled.Text.color != axisLabelColor) pooled.Text.color = axisLabelColor;
            }
            _labelsUsed++;
        }

        void HideAllLabels()
        {
            for (int i = 0; i < _labelPool.Count; i++)
            {
                RectTransform rt = _labelPool[i].Rect;
                if (rt != null && rt.gameObject.activeSelf) rt.gameObject.SetActive(false);
            }
            _labelsUsed = 0;
        }

        void HideSceneTemplate()
        {
            if (axisLabelPrefab == null) return;
            // Only a template living in the scene is deactivated; prefab assets are left alone.
            if (!axisLabelPrefab.scene.IsValid()) return;
            if (!axisLabelPrefab.activeSelf) return;
            axisLabelPrefab.SetActive(false);
        }

        /// <summary>
        /// Deactivates first so the label disappears at once, since Destroy is deferred to the end
        /// of the frame. Outside play mode nothing happens.
        /// </summary>
        static void DestroyLabel(GameObject go)
        {
            if (go == null) return;
            if (Application.isPlaying)
            {
                go.SetActive(false);
                Destroy(go);
            }
        }

        /// <summary>
        /// Builds a quad offset by half the width along the perpendicular. Zero-length lines are
        /// skipped because their direction cannot be normalized.
        /// </summary>
        void AddLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            Vector2 dir = b - a;
            if (dir.sqrMagnitude < 1e-6f) return;
            dir.Normalize();
            Vector2 n = new Vector2(-dir.y, dir.x) * (width * 0.5f);
            int i = vh.currentVertCount;
            vh.AddVert(a - n, col, UV);
            vh.AddVert(a + n, col, UV);
            vh.AddVert(b + n, col, UV);
            vh.AddVert(b - n, col, UV);
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i, i + 2, i + 3);
        }

        /// <summary>
        /// Dashes start at a and each is dashLength long, the last one cut at total. With total 20,
        /// length 9 and gap 6, the dashes cover 0–9 and 15–20.
        /// </summary>
        void AddDashedLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            float total = Vector2.Distance(a, b);
            if (total < 0.01f) return;
            Vector2 dir = (b - a) / total;
            float step = Mathf.Max(1f, dashLength + dashGap);
            for (float s = 0f; s < total; s += step)
            {
                float e = Mathf.Min(s + dashLength, total);
                AddLine(vh, a + dir * s, a + dir * e, width, col);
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

        /// <summary>
        /// Draws a square, not a circle, with side 2 × radius.
        /// </summary>
        void AddDot(VertexHelper vh, Vector2 center, float radius, Color col)
        {
            AddQuad(vh, center + new Vector2(-radius, -radius), center + new Vector2(-radius, radius),
                    center + new Vector2(radius, radius), center + new Vector2(radius, -radius), col);
        }

        /// <summary>
        /// In play mode, leftover generated labels are destroyed so the pool starts empty and fills
        /// with fresh clones.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (Application.isPlaying)
                ClearGeneratedLabels();
            else
                _poolReady = false; // re-grab live template while editing
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Re-scan hierarchy on next enable instead of trusting stale in-memory copies.
            _poolReady = false;
        }

        /// <summary>
        /// The base call covers the mesh; these calls reposition the RectTransform-placed objects
        /// for the new size.
        /// </summary>
        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            if (!IsActive()) return;
            RefreshAxisLabels();
            RefreshMarkers();
            RefreshAreaLabels();
        }
    }
}
