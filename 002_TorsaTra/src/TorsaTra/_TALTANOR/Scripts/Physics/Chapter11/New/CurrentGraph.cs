/*
 * Draws four kinds of physics chart inside a Unity UI Graphic: a line from the origin to a point,
 * a potential staircase across circuit nodes, a bar chart, and a sampled function curve. Each Show
 * method calls Begin to clear the queued segments and dots, rewind the label pool and update
 * titles, then queues geometry and labels, then calls Finish to hide unused labels and mark the
 * mesh dirty. OnPopulateMesh later turns the queued segments and dots into feathered triangles.
 * Animated values ease toward their targets through Ease and Toward. The _key string names the
 * chart being shown, so switching charts snaps straight to the new values instead of animating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11.New
{
    [RequireComponent(typeof(CanvasRenderer))]
    public class CurrentGraph : Graphic
    {
        /// <summary>
        /// Insets of the plot area from the rect, in local units; X0..X1 and Y0..Y1 below are
        /// derived from them.
        /// </summary>
        [Header("Margins")]
        public float marginLeft = 78;
        public float marginBottom = 46;
        public float marginTop = 34;
        public float marginRight = 24;

        [Header("Colors")]
        public Color axisColor = new Color(0.56f, 0.64f, 0.76f);
        public Color gridColor = new Color(0.07f, 0.20f, 0.37f);
        public Color lineColor = new Color(0.25f, 0.84f, 0.77f);
        public Color pointColor = new Color(1f, 0.78f, 0.34f);
        public Color probeColor = new Color(0.71f, 0.61f, 1f);
        public Color labelColor = new Color(0.85f, 0.90f, 1f);

        [Header("Sizes")]
        public float axisWidth = 2.5f;
        public float gridWidth = 1f;
        public float lineWidth = 4;
        public float pointSize = 14;
        /// <summary>
        /// Width of the alpha fade added around every strip and disc in Strip and Disc.
        /// </summary>
        [Range(0f, 3f)] public float feather = 1.2f;

        [Header("Motion")]
        [Range(1f, 30f)] public float smoothSpeed = 10f;

        [Header("Texts")]
        public TMP_Text titleText;
        public TMP_Text xAxisTitle;
        public TMP_Text yAxisTitle;
        /// <summary>
        /// Base size that each Label call multiplies by its own scale factor.
        /// </summary>
        public float labelFontSize = 16;
        /// <summary>
        /// When unset, Label builds a bare TextMeshProUGUI object instead.
        /// </summary>
        public TMP_Text labelPrefab;

        /// <summary>
        /// Refilled on every Show call and read by OnPopulateMesh; lines are emitted before dots,
        /// so dots sit on top.
        /// </summary>
        readonly List<Line> _lines = new List<Line>();
        readonly List<Dot> _dots = new List<Dot>();
        /// <summary>
        /// The pool only grows; _used counts how many labels the current draw has taken, in call
        /// order.
        /// </summary>
        readonly List<TMP_Text> _pool = new List<TMP_Text>();
        int _used;
        /// <summary>
        /// Chart identity ("L", "S", "B" or "C" plus title, and item count for stairs and bars); a
        /// change reseeds the smoothed values from the targets.
        /// </summary>
        string _key;
        double _sxNow, _syNow, _sxEnd, _syEnd;   // line target (display units)
        double[] _pots;                          // node target (actual scale)
        string _lastTitle, _lastX, _lastY;
        /// <summary>
        /// A negative value means Ease has not yet run, so the first step uses dt = 1.
        /// </summary>
        float _lastStep = -1f;
        double[] _bars;                          // bar target (actual scale)

        /// <summary>
        /// Plot-area bounds in local rect coordinates, recomputed on every read so a resized rect
        /// is picked up.
        /// </summary>
        float X0 => rectTransform.rect.xMin + marginLeft;
        float X1 => rectTransform.rect.xMax - marginRight;
        float Y0 => rectTransform.rect.yMin + marginBottom;
        float Y1 => rectTransform.rect.yMax - marginTop;

        // Manual reset: kills any settling motion so the next draw is direct.
        public void Clear()
        {
            // Nulling the key makes the next Show seed its smoothed values from the targets;
            // Finish then hides every label and queues empty geometry.
            _key = null;
            Begin("", "", "");
            Finish();
        }

        // 1 minus e^(-smoothSpeed * dt), frame-rate independent ease toward the target.
        float Ease()
        {
            // Unscaled time keeps the motion going when the time scale is zero; dt is capped at
            // 0.1 s so a long gap does not jump, and the first call's dt of 1 gives a near-instant
            // snap.
            float now = Time.unscaledTime;
            float dt = _lastStep < 0f ? 1f : Mathf.Clamp(now - _lastStep, 0f, 0.1f);
            _lastStep = now;
            return 1f - Mathf.Exp(-smoothSpeed * dt);
        }

        /// <summary>
        /// Moves a fraction a of the way to the target and snaps once within 0.01% of the axis
        /// scale; with scale 5 the snap threshold is 0.0005.
        /// </summary>
        static double Toward(double from, double to, float a, double scale)
        {
            double d = from + (to - from) * a;
            return Math.Abs(to - d) <= Math.Abs(scale) * 0.0001 ? to : d;
        }

        public struct LineView
        {
            public string title, xTitle, yTitle;
            public double xEnd, yEnd;        // seen so far
            public double xNow, yNow;        // latest
            public double xNeed, yNeed;      // meaningful extent, stops the scale hopping
            public string slopeLabel, pointLabel;
        }

        /// <summary>
        /// The axis maxima come from the targets, not the smoothed values, so the scale changes at
        /// once while the line and point glide; xNeed and yNeed keep the axes from shrinking below
        /// a floor.
        /// </summary>
        public void ShowLine(LineView d)
        {
            float a = Ease();
            string key = "L" + d.title;
            if (_key != key)
            {
                _key = key;
                _sxNow = d.xNow; _syNow = d.yNow; _sxEnd = d.xEnd; _syEnd = d.yEnd;
            }
            AxisMax(Math.Max(d.xNeed, d.xEnd), out double xMax, out int nx);
            AxisMax(Math.Max(d.yNeed, d.yEnd), out double yMax, out int ny);
            _sxNow = Toward(_sxNow, d.xNow, a, xMax); _syNow = Toward(_syNow, d.yNow, a, yMax);
            _sxEnd = Toward(_sxEnd, d.xEnd, a, xMax); _syEnd = Toward(_syEnd, d.yEnd, a, yMax);

            Begin(d.title, d.xTitle, d.yTitle);
            // Maps a value linearly onto the plot; anything above the axis maximum is pinned to
            // the far edge.
            float X(double v) => X0 + (float)(Math.Min(v, xMax) / xMax) * (X1 - X0);
            float Y(double v) => Y0 + (float)(Math.Min(v, yMax) / yMax) * (Y1 - Y0);
            Grid(nx, ny, xMax, yMax, X, Y);

            // A faint dashed line to the farthest point seen so far, under the solid line to the
            // current point.
            AddDashed(Pixel(0, 0), Pixel(_sxEnd, _syEnd), 1.5f, Fade(axisColor, 0.8f));
            AddLine(Pixel(0, 0), Pixel(_sxNow, _syNow), lineWidth, lineColor);
            AddDot(Pixel(0, 0), lineWidth * 0.5f, lineColor);

            // The point marker, guides and label appear only once the current point is more than
            // 0.1% of either axis away from the origin.
            if (_sxNow > xMax * 0.001 || _syNow > yMax * 0.001)
            {
                Vector2 p = Pixel(_sxNow, _syNow);
                AddDot(p, lineWidth * 0.5f, lineColor);
                AddDashed(Pixel(_sxNow, 0), p, 1.5f, Fade(pointColor, 0.7f));
                AddDashed(Pixel(0, _syNow), p, 1.5f, Fade(pointColor, 0.7f));
                AddDot(p, pointSize * 0.85f, Fade(pointColor, 0.18f));
                AddDot(p, pointSize * 0.5f, pointColor);
                if (!string.IsNullOrEmpty(d.pointLabel))
                {
                    // Moves the label to the left of the point within 200 units of the right edge,
                    // and below it within 30 units of the top.
                    bool right = p.x > X1 - 200f;
                    bool up = p.y > Y1 - 30f;
                    Label(p + new Vector2(right ? -12f : 12f, up ? -16f : 16f), d.pointLabel, pointColor,
                          right ? TMPro.TextAlignmentOptions.Right : TMPro.TextAlignmentOptions.Left, 0.8f);
                }
            }
            if (!string.IsNullOrEmpty(d.slopeLabel))
                Label(new Vector2(X0 + 10f, Y1 - 12f), d.slopeLabel, lineColor, TMPro.TextAlignmentOptions.Left, 0.85f);

            Finish();
            return;

            // Local function placed after the return; it uses the X and Y mappings above.
            Vector2 Pixel(double px, double py) => new Vector2(X(px), Y(py));
        }

        public struct StairView
        {
            public string title;
            public double V;
            public double[] potentials;   // cumulative drop at each node (A..n)
            public float[] reveal;        // 0..1 progress along each equipment, null = all drawn
            public bool on;
            public int p1, p2;            // -1 = no probe marked
            public double Vp;
        }

        /// <summary>
        /// With null potentials n is -1, so only the titles are updated before the early Finish.
        /// </summary>
        public void ShowStairs(StairView d)
        {
            float a = Ease();
            double[] target = d.potentials ?? new double[0];
            int n = target.Length - 1;
            string key = "S" + d.title + n;
            // Reseeds on a key change or on any length mismatch, so _pots always matches target in
            // length before the easing loop.
            if (_key != key || _pots == null || _pots.Length != target.Length)
            {
                _key = key;
                _pots = (double[])target.Clone();
            }

            Begin(d.title, "বর্তনীর বিন্দু", "V (ভোল্ট)");
            if (n < 1)
            {
                Finish();
                return;
            }
            // The y scale comes from d.V, not from the potentials; higher potentials are clamped
            // to the top.
            AxisMax(d.V, out double yMax, out int ny);
            for (int i = 0; i <= n; i++)
                _pots[i] = Toward(_pots[i], target[i], a, yMax);
            var pots = _pots;
            // With n = 3 the nodes sit at X0 + 20 plus 0, 1/3, 2/3 and all of (width - 40),
            // leaving 20 units at each side.
            float Xi(int i) => X0 + 20f + (X1 - X0 - 40f) * i / n;   // keep B..C off the axis
            float Y(double v) => Y0 + (float)(Math.Min(v, yMax) / yMax) * (Y1 - Y0);

            // Builds its own grid instead of calling Grid because the x axis here holds node
            // letters, not values.
            for (int i = 0; i <= ny; i++)
            {
                double v = yMax * i / ny;
                if (i > 0) AddLine(new Vector2(X0, Y(v)), new Vector2(X1, Y(v)), gridWidth, gridColor);
                Label(new Vector2(X0 - 8f, Y(v)), CurrentLabUI.Num(v), labelColor, TMPro.TextAlignmentOptions.Right, 0.75f);
            }
            AddLine(new Vector2(X0, Y0), new Vector2(X0, Y1), axisWidth, axisColor);
            AddLine(new Vector2(X0, Y0), new Vector2(X1, Y0), axisWidth, axisColor);
            for (int i = 0; i <= n; i++)
                Label(new Vector2(Xi(i), Y0 - 18f), ((char)('A' + i)).ToString(), labelColor, TMPro.TextAlignmentOptions.Center, 0.85f);

            // With the switch off, only the message is drawn; no staircase, nodes or probe.
            if (!d.on)
            {
                Label(new Vector2((X0 + X1) * 0.5f, (Y0 + Y1) * 0.5f), "সুইচ অফ: প্রবাহ নেই, কোনো বিভব পতন নেই",
                      axisColor, TMPro.TextAlignmentOptions.Center, 0.85f);
                Finish();
                return;
            }

            // The drop builds up one equipment at a time while current flows.
            int lit = 0;
            // Each segment is drawn for its reveal fraction r; at r = 0.5 the line reaches halfway
            // in both position and potential, the loop stops, and lit keeps the previous node
            // count.
            for (int i = 0; i < n; i++)
            {
                float r = d.reveal != null && i < d.reveal.Length ? d.reveal[i] : 1f;
                if (r <= 0f) break;
                Vector2 p0 = new Vector2(Xi(i), Y(pots[i]));
                double vEnd = pots[i] + (pots[i + 1] - pots[i]) * r;
                Vector2 p1 = new Vector2(Mathf.Lerp(Xi(i), Xi(i + 1), r), Y(vEnd));
                AddLine(p0, p1, lineWidth, lineColor);
                AddDot(p0, lineWidth * 0.5f, lineColor);
                AddDot(p1, lineWidth * 0.5f, lineColor);
                if (r < 1f) break;       // nothing beyond is flowing yet
                lit = i + 1;
            }
            // Nodes up to lit get markers; the text shows the target potential, not the eased one.
            for (int i = 0; i <= lit; i++)
            {
                Vector2 p = new Vector2(Xi(i), Y(pots[i]));
                AddDot(p, pointSize * 0.85f, Fade(pointColor, 0.18f));
                AddDot(p, pointSize * 0.5f, pointColor);
                Label(p + new Vector2(10f, 14f), CurrentLabUI.Num(target[i]) + " V", pointColor, TMPro.TextAlignmentOptions.Left, 0.75f);
            }

            // Probe ends are put in order, and the bracket is drawn only for two distinct nodes
            // that are both revealed.
            int pi = Mathf.Min(d.p1, d.p2), pj = Mathf.Max(d.p1, d.p2);
            if (pi >= 0 && pj <= n && pj <= lit && pi < pj)
            {
                // The vertical part of the bracket sits 10 units left of the later node, and its
                // label goes to its left.
                float x = Xi(pj) - 10f;
                AddDashed(new Vector2(Xi(pi), Y(pots[pi])), new Vector2(x, Y(pots[pi])), 2f, probeColor);
                AddDashed(new Vector2(x, Y(pots[pi])), new Vector2(x, Y(pots[pj])), 2f, probeColor);
                string pair = "" + (char)('A' + pi) + (char)('A' + pj);
                Label(new Vector2(x - 8f, (Y(pots[pi]) + Y(pots[pj])) * 0.5f), "V(" + pair + ") = " + CurrentLabUI.Num(d.Vp) + " V", probeColor, TMPro.TextAlignmentOptions.Right, 0.85f);
            }
            Finish();
        }

        public struct BarItem
        {
            public string label, sub;
            public double value;
            public Color color;
            public bool dim;
        }

        public struct BarView
        {
            public string title, yTitle, unit, refLabel;
            public BarItem[] items;
            public double refValue;      // dashed reference line
        }

        public void ShowBars(BarView d)
        {
            float a = Ease();
            BarItem[] items = d.items ?? new BarItem[0];
            // Including the item count in the key keeps _bars the same length as items.
            string key = "B" + d.title + items.Length;
            if (_key != key || _bars == null || _bars.Length != items.Length)
            {
                _key = key;
                _bars = items.Select(x => x.value).ToArray();
            }

            Begin(d.title, "", d.yTitle);
            if (items.Length == 0)
            {
                Finish();
                return;
            }
            // Scale covers both the reference line and the tallest target bar; Y clamps values to
            // 0..yMax.
            AxisMax(Math.Max(d.refValue, items.Max(x => x.value)), out double yMax, out int ny);
            float Y(double v) => Y0 + (float)(Math.Max(0, Math.Min(v, yMax)) / yMax) * (Y1 - Y0);

            for (int i = 0; i < items.Length; i++)
                _bars[i] = Toward(_bars[i], items[i].value, a, yMax);
            for (int i = 0; i <= ny; i++)
            {
                double v = yMax * i / ny;
                if (i > 0) AddLine(new Vector2(X0, Y(v)), new Vector2(X1, Y(v)), gridWidth, gridColor);
                Label(new Vector2(X0 - 8f, Y(v)), CurrentLabUI.Num(v), labelColor, TMPro.TextAlignmentOptions.Right, 0.75f);
            }
            AddLine(new Vector2(X0, Y0), new Vector2(X0, Y1), axisWidth, axisColor);
            AddLine(new Vector2(X0, Y0), new Vector2(X1, Y0), axisWidth, axisColor);

            // Equal slots with bars 60% wide: a 600-unit plot and 3 items give slots of 200, bars
            // of 120, centred at 100, 300 and 500.
            float slot = (X1 - X0) / items.Length;
            for (int i = 0; i < items.Length; i++)
            {
                BarItem it = items[i];
                float cx = X0 + slot * (i + 0.5f);
                float wid = slot * 0.6f;
                // A default item colour has zero alpha, so items left unset use lineColor.
                Color c = it.color.a > 0 ? it.color : lineColor;
                if (it.dim) c = Fade(c, 0.35f);
                float top = Y(_bars[i]);
                // Each bar is a thick line from the baseline, skipped when under half a unit tall;
                // its value label uses the target value.
                if (top - Y0 > 0.5f) AddLine(new Vector2(cx, Y0), new Vector2(cx, top), wid, c);
                Label(new Vector2(cx, top + 14f), CurrentLabUI.Num(it.value) + (string.IsNullOrEmpty(d.unit) ? "" : " " + d.unit), labelColor, TMPro.TextAlignmentOptions.Center, 1f);
                Label(new Vector2(cx, Y0 - 17f), it.label, labelColor, TMPro.TextAlignmentOptions.Center, 1.15f);
                if (!string.IsNullOrEmpty(it.sub)) Label(new Vector2(cx, Y0 - 40f), it.sub, axisColor, TMPro.TextAlignmentOptions.Center, 0.9f);
            }
            // The reference line is shown only for a positive value.
            if (d.refValue > 0)
            {
                float y = Y(d.refValue);
                AddDashed(new Vector2(X0, y), new Vector2(X1, y), 2f, pointColor);
                if (!string.IsNullOrEmpty(d.refLabel))
                    Label(new Vector2(X1 - 4f, y + 14f), d.refLabel, pointColor, TMPro.TextAlignmentOptions.Right, 0.95f);
            }
            Finish();
        }

        public struct CurveView
        {
            public string title, xTitle, yTitle;
            public string pointLabel, refLabel;
            public double xMax, yMax;           // scale
            public double px, py;               // selected point
            public double refY;                 // horizontal reference (0 = none)
            public Func<double, double> f;      // the curve
            public bool hasPoint;
            public string slopeLabel;
            public Vector2[] dots;              // permanent measured points
        }

        public void ShowCurve(CurveView d)
        {
            // Calling Ease keeps _lastStep current, so the first frame after switching away uses a
            // short dt.
            float a = Ease();   // scale is fixed here, so only the timing is reused
            _key = "C" + d.title;
            Begin(d.title, d.xTitle, d.yTitle);
            AxisMax(d.xMax, out double xMax, out int nx);
            AxisMax(d.yMax, out double yMax, out int ny);
            float X(double v) => X0 + (float)(Math.Max(0, Math.Min(v, xMax)) / xMax) * (X1 - X0);
            float Y(double v) => Y0 + (float)(Math.Max(0, Math.Min(v, yMax)) / yMax) * (Y1 - Y0);
            Grid(nx, ny, xMax, yMax, X, Y);

            if (d.f != null)
            {
                // Samples 91 points, from x = 0 to xMax, in 90 steps.
                const int N = 90;
                Vector2? prev = null;
                for (int i = 0; i <= N; i++)
                {
                    double x = xMax * i / N;
                    double v = d.f(x);
                    // A NaN or infinite sample breaks the polyline, so no segment bridges the gap.
                    if (double.IsNaN(v) || double.IsInfinity(v)) { prev = null; continue; }
                    Vector2 p = new Vector2(X(x), Y(v));
                    // A segment is skipped when both it and the previous sample lie above yMax, so
                    // off-scale stretches do not trace the top edge; the segment that crosses the
                    // top is still drawn, clamped.
                    if (prev.HasValue && !(v > yMax && d.f(xMax * (i - 1) / N) > yMax))
                        AddLine(prev.Value, p, lineWidth, lineColor);
                    prev = p;
                }
            }
            if (d.refY > 0)
            {
                float y = Y(d.refY);
                AddDashed(new Vector2(X0, y), new Vector2(X1, y), 2f, pointColor);
                if (!string.IsNullOrEmpty(d.refLabel))
                    Label(new Vector2(X1 - 4f, y + 14f), d.refLabel, pointColor, TMPro.TextAlignmentOptions.Right, 0.95f);
            }
            if (d.dots != null)
                foreach (var pt in d.dots)
                {
                    // Dots are given in data units and are clamped onto the plot like the curve.
                    Vector2 p = new Vector2(X(pt.x), Y(pt.y));
                    AddDot(p, pointSize * 0.85f, Fade(pointColor, 0.18f));
                    AddDot(p, pointSize * 0.5f, pointColor);
                }
            if (d.hasPoint)
            {
                Vector2 p = new Vector2(X(d.px), Y(d.py));
                AddDashed(new Vector2(p.x, Y0), p, 1.5f, Fade(pointColor, 0.7f));
                AddDashed(new Vector2(X0, p.y), p, 1.5f, Fade(pointColor, 0.7f));
                AddDot(p, pointSize * 0.85f, Fade(pointColor, 0.18f));
                AddDot(p, pointSize * 0.5f, pointColor);
                if (!string.IsNullOrEmpty(d.pointLabel))
                {
                    bool right = p.x > X1 - 200f;
                    bool up = p.y > Y1 - 30f;
                    Label(p + new Vector2(right ? -12f : 12f, up ? -18f : 18f), d.pointLabel, pointColor,
                          right ? TMPro.TextAlignmentOptions.Right : TMPro.TextAlignmentOptions.Left, 0.95f);
                }
            }
            if (!string.IsNullOrEmpty(d.slopeLabel))
                Label(new Vector2(X0 + 10f, Y1 - 12f), d.slopeLabel, lineColor, TMPro.TextAlignmentOptions.Left, 0.95f);
            Finish();
        }

        /// <summary>
        /// Scales the existing alpha, so an already transparent colour stays proportionally
        /// fainter.
        /// </summary>
        static Color Fade(Color c, float alpha) => new Color(c.r, c.g, c.b, c.a * alpha);

        /// <summary>
        /// Must run before any geometry or label is queued in a draw, since it rewinds the pool
        /// cursor.
        /// </summary>
        void Begin(string title, string xTitle, string yTitle)
        {
            _lines.Clear();
            _dots.Clear();
            _used = 0;
            SetTitle(titleText, title, ref _lastTitle);
            SetTitle(xAxisTitle, xTitle, ref _lastX);
            SetTitle(yAxisTitle, yTitle, ref _lastY);
        }

        static void SetTitle(TMP_Text t, string text, ref string last)
        {
            // Skips a missing text object and unchanged text, so text is processed only when the
            // title changes.
            if (!t || last == text) return;
            last = text;
            t.text = Utilities.TextRenderSystem.MultiLangText.Process(text);
        }

        void Finish()
        {
            // Labels beyond the ones this draw used are hidden, not destroyed, so later draws can
            // reuse them.
            for (int i = _used; i < _pool.Count; i++)
                if (_pool[i] && _pool[i].gameObject.activeSelf) _pool[i].gameObject.SetActive(false);
            // Makes Unity rebuild the mesh through OnPopulateMesh from the queued lines and dots.
            SetVerticesDirty();
        }

        /// <summary>
        /// The y labels are placed at X0 - 8 and the x labels at Y0 - 18; vertical grid lines start
        /// at 1 because the axis covers 0.
        /// </summary>
        void Grid(int nx, int ny, double xMax, double yMax, Func<double, float> X, Func<double, float> Y)
        {
            for (int i = 0; i <= ny; i++)
            {
                double v = yMax * i / ny;
                if (i > 0) AddLine(new Vector2(X(0), Y(v)), new Vector2(X(xMax), Y(v)), gridWidth, gridColor);
                Label(new Vector2(X0 - 8f, Y(v)), CurrentLabUI.Num(v), labelColor, TMPro.TextAlignmentOptions.Right, 0.75f);
            }
            for (int i = 1; i <= nx; i++)
            {
                double v = xMax * i / nx;
                AddLine(new Vector2(X(v), Y(0)), new Vector2(X(v), Y(yMax)), gridWidth, Fade(gridColor, 0.6f));
                Label(new Vector2(X(v), Y0 - 18f), CurrentLabUI.Num(v), labelColor, TMPro.TextAlignmentOptions.Center, 0.75f);
            }
            // The two axes go through the origin; every plot is 1st-quadrant only.
            AddLine(new Vector2(X(0), Y(0)), new Vector2(X(0), Y(yMax)), axisWidth, axisColor);
            AddLine(new Vector2(X(0), Y(0)), new Vector2(X(xMax), Y(0)), axisWidth, axisColor);
        }

        // A "nice" step (1/2/2.5/5 x 10^n) giving roughly 3 to 5 divisions.
        static void AxisMax(double val, out double max, out int divisions)
        {
            // Zero, negative, NaN or infinite input falls back to 1, giving a step of 0.25 with 5
            // divisions, so max is 1.25.
            if (!(val > 0) || double.IsInfinity(val)) val = 1;
            // Adds 12% headroom over five divisions; val = 7 gives raw 1.568, mag 1, step 2,
            // divisions ceil(7.84 / 2) = 4, and max 8.
            double raw = val * 1.12 / 5.0;
            double mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double f = raw / mag;
            double step = (f <= 1 ? 1 : f <= 2 ? 2 : f <= 2.5 ? 2.5 : f <= 5 ? 5 : 10) * mag;
            // The tiny subtraction keeps a value landing exactly on a step from gaining an extra
            // division through rounding error.
            divisions = Math.Max(1, (int)Math.Ceiling(val * 1.12 / step - 1e-9));
            max = divisions * step;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Dots are added after all strips so they cover line ends.
            vh.Clear();
            foreach (Line li in _lines) Strip(vh, li.a, li.b, li.w * 0.5f, li.c);
            foreach (Dot dt in _dots) Disc(vh, dt.p, dt.r, dt.c);
        }

        /// <summary>
        /// Four vertices across each end (clear, solid, solid, clear) joined into three quads; half
        /// width 2 with feather 1.2 gives a solid half-width of 1.4 and an outer edge at 2.6.
        /// </summary>
        void Strip(VertexHelper vh, Vector2 a, Vector2 b, float half, Color c)
        {
            Vector2 dir = b - a;
            // Near-zero-length segments have no direction, so they add nothing.
            if (dir.sqrMagnitude < 1e-6f) return;
            Vector2 t = dir.normalized;
            Vector2 n = new Vector2(-t.y, t.x);
            // Solid core with a feathered, fading edge on both sides.
            float full = feather, w = Mathf.Max(half - full * 0.5f, 0.15f);
            float o = w + full;
            Color clear = new Color(c.r, c.g, c.b, 0);
            Vector2 e = t * (full * 0.5f);
            // Ends are pushed out by half the feather so that joined segments overlap.
            Vector2 a0 = a - e, b0 = b + e;
            int v = vh.currentVertCount;
            vh.AddVert(a0 + n * o, clear, Vector2.zero);
            vh.AddVert(a0 + n * w, c, Vector2.zero);
            vh.AddVert(a0 - n * w, c, Vector2.zero);
            vh.AddVert(a0 - n * o, clear, Vector2.zero);
            vh.AddVert(b0 + n * o, clear, Vector2.zero);
            vh.AddVert(b0 + n * w, c, Vector2.zero);
            vh.AddVert(b0 - n * w, c, Vector2.zero);
            vh.AddVert(b0 - n * o, clear, Vector2.zero);
            for (int i = 0; i < 3; i++)
            {
                vh.AddTriangle(v + i, v + 4 + i, v + 5 + i);
                vh.AddTriangle(v + i, v + 5 + i, v + 1 + i);
            }
        }

        /// <summary>
        /// Segments scale with radius within 12..32: r = 7 gives ceil(17.5) = 18; a centre fan
        /// fills the solid core and a ring of quads fades to clear.
        /// </summary>
        void Disc(VertexHelper vh, Vector2 p, float r, Color c)
        {
            if (r <= 0) return;
            int seg = Mathf.Clamp(Mathf.CeilToInt(r * 2.5f), 12, 32);
            Color clear = new Color(c.r, c.g, c.b, 0);
            float inner = Mathf.Max(r - feather * 0.5f, 0.2f), o = inner + feather;
            int v = vh.currentVertCount;
            vh.AddVert(p, c, Vector2.zero);
            for (int i = 0; i < seg; i++)
            {
                float ang = i * Mathf.PI * 2f / seg;
                Vector2 d = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                vh.AddVert(p + d * inner, c, Vector2.zero);
                vh.AddVert(p + d * o, clear, Vector2.zero);
            }
            for (int i = 0; i < seg; i++)
            {
                // The modulo wraps the last segment back to the first ring vertex.
                int a = v + 1 + i * 2, b = v + 1 + (i + 1) % seg * 2;
                vh.AddTriangle(v, a, b);
                vh.AddTriangle(a, a + 1, b + 1);
                vh.AddTriangle(a, b + 1, b);
            }
        }

        void AddLine(Vector2 a, Vector2 b, float w, Color c) => _lines.Add(new Line { a = a, b = b, w = w, c = c });
        void AddDot(Vector2 p, float r, Color c) => _dots.Add(new Dot { p = p, r = r, c = c });

        /// <summary>
        /// Dashes 7 units long every 12 units; the last one is cut at the end point, and spans
        /// under 0.5 units are skipped.
        /// </summary>
        void AddDashed(Vector2 a, Vector2 b, float w, Color c)
        {
            float len = Vector2.Distance(a, b);
            if (len < 0.5f) return;
            const float step = 12;
            Vector2 d = (b - a) / len;
            for (float t = 0; t < len; t += step) AddLine(a + d * t, a + d * Mathf.Min(t + 7f, len), w, c);
        }

        /// <summary>
        /// Reuses pool entries in call order and creates a new one only when the pool runs out;
        /// each property is written only when it differs.
        /// </summary>
        void Label(Vector2 pos, string text, Color color, TMPro.TextAlignmentOptions align, float scale)
        {
            TMP_Text l;
            if (_used < _pool.Count) l = _pool[_used];
            else
            {
                if (labelPrefab) l = Instantiate(labelPrefab, transform);
                else
                {
                    var go = new GameObject("GraphLabel", typeof(RectTransform));
                    go.transform.SetParent(transform, false);
                    l = go.AddComponent<TextMeshProUGUI>();
                }
                l.name = "GraphLabel";
                l.raycastTarget = false;
                l.enableAutoSizing = false;
                l.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
                l.overflowMode = TMPro.TextOverflowModes.Overflow;
                RectTransform r = l.rectTransform;
                r.anchorMin = r.anchorMax = new Vector2(0.5f, 0.5f);   // stable anchor, pivot sets the alignment side
                r.sizeDelta = new Vector2(260, 30);
                l.text = string.Empty;
                _pool.Add(l);
            }
            _used++;
            if (!l.gameObject.activeSelf) l.gameObject.SetActive(true);
            float size = labelFontSize * scale;
            if (!Mathf.Approximately(l.fontSize, size)) l.fontSize = size;
            if (l.color != color) l.color = color;
            if (l.alignment != align) l.alignment = align;
            // The pivot follows the alignment, so pos marks the right edge, the left edge or the
            // centre of the text.
            float px = align == TMPro.TextAlignmentOptions.Right ? 1f : align == TMPro.TextAlignmentOptions.Left ? 0f : 0.5f;
            l.rectTransform.pivot = new Vector2(px, 0.5f);
            // Rounded to whole units so text lands on exact pixel positions.
            l.rectTransform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), 0);
            string msg = Utilities.TextRenderSystem.MultiLangText.Process(text);
            if (l.text != msg) l.text = msg;
        }

        /// <summary>
        /// Queued geometry in local units; w is the full width and r the disc radius.
        /// </summary>
        struct Line { public Vector2 a, b; public float w; public Color c; }
        struct Dot { public Vector2 p; public float r; public Color c; }
    }
}
