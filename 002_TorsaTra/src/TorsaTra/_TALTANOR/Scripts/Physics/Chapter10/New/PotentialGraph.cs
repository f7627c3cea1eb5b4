/*
 * Draws line plots, bar charts and signed-log field graphs as UGUI geometry on a MaskableGraphic.
 * Each Show method calls Begin to drop the previous lines and boxes and rewind the label cursor.
 * It then records grid lines, axes, dashed lines, boxes and pooled labels. End hides leftover
 * labels and marks the vertices dirty, so OnPopulateMesh turns every stored box and line into a
 * colored quad. ShowCurve and ShowField sample into the shared _xs/_ys buffers and compress values
 * with a signed log10 transform, while ShowBars maps values linearly.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    /// <summary>
    /// Draws a simple Cartesian plot directly into UGUI geometry:
    ///  - any number of straight segments (curve samples, dashed lines, grid and axis lines)
    ///  - some boxes (bar graph columns, marker squares)
    ///  - text labels (axis ticks, axis titles, special values) through a small label pool
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class PotentialGraph : MaskableGraphic
    {
        /// <summary>
        /// A position on the x axis with a color and a label.
        /// </summary>
        public struct Marker
        {
            /// <summary>
            /// Same units as the xMin/xMax of the plot; markers outside that range are skipped,
            /// while charge lines are drawn wherever PX places them.
            /// </summary>
            public double   x;
            public Color    color;
            public string   label;

            public Marker(double x, Color color, string label)
            {
                this.x     = x;
                this.color = color;
                this.label = label;
            }
        }

        [Header("Texts")]
        public TMP_Text titleText;
        public TMP_Text xAxisTitle;
        public TMP_Text yAxisTitle;

        /// <summary>
        /// Template for the pooled labels. Without it, label objects are created from code.
        /// A template placed in the scene is hidden on start.
        /// </summary>
        public TMP_Text labelPrefab;
        public TMP_FontAsset labelFont;

        [Header("Margins")]
        public float marginLeft = 70f;
        public float marginBottom = 46f;
        public float marginTop = 34f;
        public float marginRight = 20f;

        [Header("Colors")]
        public Color axisColor = new Color(0.15f, 0.83f, 0.88f);
        public Color gridColor = new Color(0.07f, 0.20f, 0.37f);
        public Color curveColor = new Color(0.25f, 0.84f, 0.77f);
        public Color chargeLineColor = new Color(0.56f, 0.64f, 0.76f);
        public Color labelColor = new Color(0.85f, 0.90f, 1.00f);

        [Header("Sizes")]
        public float axisWidth = 2.5f;
        public float gridWidth = 1f;
        public float curveWidth = 3.5f;
        public float markerWidth = 3f;
        [Range(0.2f, 0.9f)] public float barWidth = 0.55f;
        [Range(40, 400)] public int samples = 200;
        public float labelFontSize = 16f;

        // geometry cleared for each draw, emitted during OnPopulateMesh
        readonly List<Line> _lines = new List<Line>();
        readonly List<Box> _boxes = new List<Box>();

        // Coulomb constant
        const double K = 9.0e9;

        // label objects (they are parented and reused)
        readonly List<TMP_Text> _pool = new List<TMP_Text>();
        /// <summary>
        /// Parallel to _pool: the unprocessed text last given to each label, so Label can skip
        /// MultiLangText.Process when the text is unchanged.
        /// </summary>
        readonly List<string> _raw = new List<string>();
        /// <summary>
        /// Number of pooled labels claimed in the current draw; HideUnused hides every label from
        /// this index on.
        /// </summary>
        int _used;
        /// <summary>
        /// Sample buffers of length samples+1, sized by EnsureSamples; Plot reads them directly, so
        /// they must be filled before it runs.
        /// </summary>
        double[] _xs, _ys;
        /// <summary>
        /// Last titles applied, so SetTitles only reprocesses strings that changed.
        /// </summary>
        string _title, _xTitle, _yTitle;

        // Drawable area of the plot in local UI units.
        float X0 => rectTransform.rect.xMin + marginLeft;
        float X1 => rectTransform.rect.xMax - marginRight;
        float Y0 => rectTransform.rect.yMin + marginBottom;
        float Y1 => rectTransform.rect.yMax - marginTop;

        protected override void Awake()
        {
            base.Awake();
            // The graph itself does not take raycasts.
            raycastTarget = false;
            // A label template placed in the scene is hidden.
            if (Application.isPlaying && labelPrefab && labelPrefab.gameObject.scene.IsValid())
                labelPrefab.gameObject.SetActive(false);
        }

        /// <summary>
        /// Because _used is reset to 0 before HideUnused, every pooled label is hidden; the empty
        /// titles are then written to the title texts because they differ from the cached ones.
        /// </summary>
        public void Clear()
        {
            _lines.Clear();
            _boxes.Clear();
            _used = 0;
            HideUnused();
            SetTitles("", "", "");
            SetVerticesDirty();
        }

        /// <summary>
        /// Bar graph: common Y axis with bar columns and an optional reference line. maxAbs is the upper limit of the Y axis (symmetric about 0, if allowNegative).
        /// count gives the number of columns drawn; otherwise, it is the length of `names`.
        /// </summary>
        public void ShowBars(string title, string[] names, double[] values, Color[] colors, double maxAbs,
                             bool allowNegative, string yTitle = "",
                             double refLine = double.NaN, string refLabel = null, string[] tags = null, int count = -1)
        {
            Begin();
            SetTitles(title, "", yTitle);
            // A zero, negative or NaN limit falls back to 1, so PY never divides by zero.
            if (maxAbs <= 0 || double.IsNaN(maxAbs)) maxAbs = 1;
            double lo = allowNegative ? -maxAbs : 0;
            double hi = maxAbs;
            // Linear map: with allowNegative and maxAbs 10, lo = −10, so v = 0 lands halfway
            // between Y0 and Y1.
            float PY(double v) => Y0 + (float)((v - lo) / (hi - lo)) * (Y1 - Y0);

            // Five grid lines at quarter steps; for lo −10 and hi 10 they carry the labels −10,
            // −5, 0, 5 and 10.
            for (int i = 0; i <= 4; i++)
            {
                double v = lo + (hi - lo) * i / 4.0;
                float py = PY(v);
                AddLine(new Vector2(X0, py), new Vector2(X1, py), gridWidth, gridColor);
                Label(new Vector2(X0 - 8, py), PotentialLabUI.Num(v), labelColor, TextAlignmentOptions.MidlineRight, 0.8f);
            }

            // Baseline the bars grow from; without allowNegative, lo is 0, so this equals Y0.
            float zero = PY(0);
            AddLine(new Vector2(X0, Y0), new Vector2(X0, Y1), axisWidth, axisColor);
            AddLine(new Vector2(X0, zero), new Vector2(X1, zero), axisWidth, axisColor);

            // count may be smaller than names.Length; values, colors and any tags need at least
            // drawn entries.
            int drawn = count < 0 ? names.Length : count;
            // Example: a 310-wide area with 4 bars gives w = 77.5 and a bar half-width of 77.5 ×
            // 0.55 × 0.5 ≈ 21.3.
            float w = (X1 - X0) / drawn;
            for (int i = 0; i < drawn; i++)
            {
                // Clamping keeps the bar inside the axis range, but the value label still prints
                // the unclamped values[i].
                double v = Math.Max(lo, Math.Min(hi, values[i]));
                float cx = X0 + w * (i + 0.5f);
                float half = w * barWidth * 0.5f;
                float py = PY(v);
                // Min/Max keep the rect height positive whether the bar points up or down from the
                // baseline.
                _boxes.Add(new Box { r = Rect.MinMaxRect(cx - half, Mathf.Min(zero, py), cx + half, Mathf.Max(zero, py)), c = colors[i] });
                Label(new Vector2(cx, Y0 - 20), names[i], labelColor, TextAlignmentOptions.Midline, 1f);
                string tag = tags != null ? tags[i] : null;
                // The value label sits 16 units above a positive bar's top or 16 below a negative
                // bar's end.
                Label(new Vector2(cx, py + (values[i] < 0 ? -16 : 16)),
                      tag != null ? PotentialLabUI.Num(values[i]) + " · " + tag : PotentialLabUI.Num(values[i]),
                      colors[i], TextAlignmentOptions.Midline, 0.9f);
            }

            // The reference line is drawn only when it falls within [lo, hi]; its label goes above
            // the plot's top-left corner, not beside the line.
            if (!double.IsNaN(refLine) && refLine >= lo && refLine <= hi)
            {
                float py = PY(refLine);
                AddDashed(new Vector2(X0, py), new Vector2(X1, py), gridWidth * 1.5f, curveColor);
                if (refLabel != null) Label(new Vector2(X0 + 6, Y1 + 14), "- - " + refLabel, curveColor, TextAlignmentOptions.MidlineLeft, 0.8f);
            }

            End();
        }

        /// <summary>
        /// Curve of f over [xMin, xMax] with dashed charge lines and markers.
        /// The Y axis is transformed by S(y) = sign(y)·log10(1 + |y|/yRef) (yRef defaults to a thousandth of the largest |y|) and scaled to the largest |S(y)|.
        /// Axis labels show the back-transformed values.
        /// </summary>
        public void ShowCurve(string title, string xTitle, string yTitle, Func<double, double> f, double xMin, double xMax,
                              double yRef, Marker[] charges, Marker[] markers)
        {
            Begin();
            SetTitles(title, xTitle, yTitle);
            EnsureSamples();
            var xs = _xs;
            var ys = _ys;
            double m = 0;
            // samples+1 points include both ends; for samples 200 on [0, 1] the step is 0.005.
            for (int i = 0; i <= samples; i++)
            {
                xs[i] = xMin + (xMax - xMin) * i / samples;
                double y = f(xs[i]);
                // Non-finite results become NaN, which keeps them out of m and makes the segment
                // loop skip them.
                ys[i] = double.IsNaN(y) || double.IsInfinity(y) ? double.NaN : y;
                if (!double.IsNaN(ys[i])) m = Math.Max(m, Math.Abs(ys[i]));
            }

            // Default scale: m = 5e5 gives yRef = 500; the 1e-12 floor covers a curve that is zero
            // everywhere.
            if (yRef <= 0) yRef = Math.Max(m * 1e-3, 1e-12);
            // S is a local function, so it can be called here before its declaration and uses the
            // yRef just set. For m = 5e5 and yRef = 500, m4 = log10(1001) ≈ 3.0.
            double m4 = Math.Max(S(m), 1e-6);
            double S(double y) => Math.Sign(y) * Math.Log10(1 + Math.Abs(y) / yRef);
            float PX(double x) => X0 + (float)((x - xMin) / (xMax - xMin)) * (X1 - X0);
            // S = 0 maps to the vertical centre and ±m4 to Y1/Y0; unlike ShowField, values are not
            // clamped here.
            float PY(double y) => (Y0 + Y1) * 0.5f + (float)(y / m4) * (Y1 - Y0) * 0.5f;
            // Inv undoes S, so labels show real values: with yRef 500 and m4 ≈ 3, the grid line at
            // s = 1.5 reads about 500 × (10^1.5 − 1) ≈ 15300.
            double Inv(double s) => Math.Sign(s) * yRef * (Math.Pow(10, Math.Abs(s)) - 1);
            
            // Five grid lines at fixed steps of S, labelled with the back-transformed values.
            for (int i = -2; i <= 2; i++)
            {
                float py = PY(m4 * i / 2.0);
                AddLine(new Vector2(X0, py), new Vector2(X1, py), gridWidth, gridColor);
                Label(new Vector2(X0 - 8, py), PotentialLabUI.Num(Inv(m4 * i / 2.0)), labelColor, TextAlignmentOptions.MidlineRight, 0.75f);
            }

            // Five x tick labels at quarter steps, rounded to two decimals.
            for (int i = 0; i <= 4; i++)
            {
                double v = xMin + (xMax - xMin) * i / 4.0;
                Label(new Vector2(PX(v), Y0 - 18), PotentialLabUI.Num(Math.Round(v, 2)), labelColor, TextAlignmentOptions.Midline, 0.8f);
            }

            AddLine(new Vector2(X0, Y0), new Vector2(X0, Y1), axisWidth, axisColor);
            // The x axis sits at S = 0, which is the vertical centre.
            AddLine(new Vector2(X0, PY(0)), new Vector2(X1, PY(0)), axisWidth, axisColor);

            if (charges != null)
                foreach (var q in charges)
                {
                    float px = PX(q.x);
                    AddDashed(new Vector2(px, Y0), new Vector2(px, Y1), gridWidth * 1.5f, q.color);
                    Label(new Vector2(px, Y1 + 12), q.label, q.color, TextAlignmentOptions.Midline, 1f);
                }

            for (int i = 0; i < samples; i++)
            {
                if (double.IsNaN(ys[i]) || double.IsNaN(ys[i + 1])) continue;
                double s1 = S(ys[i]), s2 = S(ys[i + 1]);
                // A segment is dropped only if its ends differ in sign and both lie beyond 60% of
                // m4; with m4 = 3, a step from +2.5 to −2.6 is removed, but a step from +0.5 to
                // −0.5 is kept.
                if (Math.Sign(s1) != Math.Sign(s2) && Math.Abs(s1) > m4 * 0.6 && Math.Abs(s2) > m4 * 0.6)
                    continue; // drop the jump across a singularity (e.g. E(x) at a charge)
                AddLine(new Vector2(PX(xs[i]), PY(s1)), new Vector2(PX(xs[i + 1]), PY(s2)), curveWidth, curveColor);
            }

            if (markers != null)
                foreach (var mark in markers)
                {
                    // Each visible marker gets a 0.6-alpha vertical line and a 12-unit square on
                    // the x axis, with its label to the right.
                    if (mark.x < xMin || mark.x > xMax) continue;
                    float cx = PX(mark.x), cy = PY(0);
                    AddLine(new Vector2(cx, Y0), new Vector2(cx, Y1), markerWidth, new Color(mark.color.r, mark.color.g, mark.color.b, 0.6f));
                    _boxes.Add(new Box { r = new Rect(cx - 6, cy - 6, 12, 12), c = mark.color });
                    Label(new Vector2(cx + 6, cy + 18), mark.label, mark.color, TextAlignmentOptions.MidlineLeft, 1f);
                }

            End();
        }

        /// <summary>Field of two charges at 0 and d on a signed logarithmic axis; optionally a second curve for two equal charges of value `each`.</summary>
        public void ShowField(string title, string xTitle, string yTitle, double d,
                              double q1, double q2, Color color1, bool dashed1,
                              bool showSecond, double each, Color color2,
                              double xMin, double xMax,
                              List<Marker> charges, List<Marker> markers)
        {
            // Fixed scale: a field of 9e9 maps to log10(1 + 9) = 1, and ten times that field adds
            // about one more unit.
            double S(double v) => Math.Sign(v) * Math.Log10(1 + Math.Abs(v) / 1e9);

            Begin();
            SetTitles(title, xTitle, yTitle);
            EnsureSamples();
            // Starting at 1 keeps the scale at least one unit of S, so weak fields do not stretch
            // to fill the plot.
            double m = 1;
            for (int i = 0; i <= samples; i++)
            {
                _xs[i] = xMin + (xMax - xMin) * i / samples;
                double e = FieldAt(_xs[i], q1, q2, d);
                // Samples within 2% of d from either charge are blanked; for d = 1, that means |x|
                // < 0.02 or |x − 1| < 0.02.
                _ys[i] = double.IsNaN(e) || Math.Abs(_xs[i]) < 0.02 * d || Math.Abs(_xs[i] - d) < 0.02 * d ? double.NaN : S(e);
                if (!double.IsNaN(_ys[i])) m = Math.Max(m, Math.Abs(_ys[i]));
            }

            float PX(double x) => X0 + (float)((x - xMin) / (xMax - xMin)) * (X1 - X0);
            // s/m is clamped to ±1, because the optional second curve can exceed m, which is
            // measured on the first curve only.
            float PY(double s) => (Y0 + Y1) * 0.5f + (float)(Math.Max(-1, Math.Min(1, s / m))) * (Y1 - Y0) * 0.5f;

            float mid = PY(0);
            AddLine(new Vector2(X0, mid), new Vector2(X1, mid), gridWidth, gridColor);
            AddLine(new Vector2(X0, Y0), new Vector2(X0, Y1), axisWidth, axisColor);
            // The log axis is labelled only with its sign and zero, not with magnitudes.
            Label(new Vector2(X0 - 10, Y1 - 6), "+", labelColor, TextAlignmentOptions.MidlineRight, 0.9f);
            Label(new Vector2(X0 - 10, mid), "0", labelColor, TextAlignmentOptions.MidlineRight, 0.9f);
            Label(new Vector2(X0 - 10, Y0 + 6), "−", labelColor, TextAlignmentOptions.MidlineRight, 0.9f);
            for (int i = 0; i <= 4; i++)
            {
                double v = xMin + (xMax - xMin) * i / 4.0;
                Label(new Vector2(PX(v), Y0 - 18), PotentialLabUI.Num(Math.Round(v, 2)), labelColor, TextAlignmentOptions.Midline, 0.8f);
            }

            if (charges != null)
                foreach (var q in charges)
                {
                    float px = PX(q.x);
                    AddDashed(new Vector2(px, Y0), new Vector2(px, Y1), gridWidth * 1.5f, q.color);
                    Label(new Vector2(px + 8, Y1 - 4), q.label, q.color, TextAlignmentOptions.MidlineLeft, 0.9f);
                }

            // The first curve must be drawn before the loop below overwrites _ys with the second
            // one.
            Plot(PX, PY, m, color1, dashed1);
            if (showSecond)
            {
                // Reuses _xs and the first curve's m, so both curves share one scale.
                for (int i = 0; i <= samples; i++)
                {
                    double e = FieldAt(_xs[i], each, each, d);
                    _ys[i] = double.IsNaN(e) || Math.Abs(_xs[i]) < 0.02 * d || Math.Abs(_xs[i] - d) < 0.02 * d ? double.NaN : S(e);
                }
                Plot(PX, PY, m, color2, false);
            }

            if (markers != null)
                foreach (var mark in markers)
                {
                    if (mark.x < xMin || mark.x > xMax) continue;
                    float cx = PX(mark.x);
                    // Field markers sit on the zero line, with their labels 18 units above it.
                    _boxes.Add(new Box { r = new Rect(cx - 6, mid - 6, 12, 12), c = mark.color });
                    Label(new Vector2(cx, mid + 18), mark.label, mark.color, TextAlignmentOptions.Midline, 1f);
                }

            End();
        }

        /// <summary>
        /// Signed 1-D field of point charges at 0 and d, each term being K·q·sign(r)/r². Example:
        /// q1 = 1e-9, q2 = 0, x = 1 gives 9e9 × 1e-9 / 1 = 9. Within 1e-6 of either charge, it
        /// returns NaN.
        /// </summary>
        static double FieldAt(double x, double q1, double q2, double d)
        {
            double d1 = x, d2 = x - d;
            if (Math.Abs(d1) < 1e-6 || Math.Abs(d2) < 1e-6) return double.NaN;
            return K * q1 * Math.Sign(d1) / (d1 * d1) + K * q2 * Math.Sign(d2) / (d2 * d2);
        }

        void Plot(Func<double, float> px, Func<double, float> py, double m, Color color, bool dashed)
        {
            for (int i = 0; i < samples; i++)
            {
                // The dashed pattern draws two segments, then skips two (i % 4 equal to 2 or 3).
                if (dashed && i % 4 >= 2) continue;
                double va = _ys[i], vb = _ys[i + 1];
                if (double.IsNaN(va) || double.IsNaN(vb)) continue;
                // Same jump removal as in ShowCurve, measured against m.
                if (Math.Sign(va) != Math.Sign(vb) && Math.Abs(va) > m * 0.6 && Math.Abs(vb) > m * 0.6) continue;
                AddLine(new Vector2(px(_xs[i]), py(va)), new Vector2(px(_xs[i + 1]), py(vb)), curveWidth, color);
            }
        }

        /// <summary>
        /// Buffers are only reallocated on a size change and are never cleared; every caller writes
        /// all samples+1 entries.
        /// </summary>
        void EnsureSamples()
        {
            if (_xs != null && _xs.Length == samples + 1) return;
            _xs = new double[samples + 1];
            _ys = new double[samples + 1];
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Boxes are emitted before lines, so lines come later in the mesh and overlay them.
            vh.Clear();
            foreach (var box in _boxes)
                Quad(vh, new Vector2(box.r.xMin, box.r.yMin), new Vector2(box.r.xMin, box.r.yMax),
                     new Vector2(box.r.xMax, box.r.yMax), new Vector2(box.r.xMax, box.r.yMin), box.c);
            foreach (var ln in _lines)
            {
                Vector2 d = ln.b - ln.a;
                // Lines that are nearly zero in length are skipped, since they would give a
                // degenerate quad.
                if (d.sqrMagnitude < 1e-6f) continue;
                // Half-width normal: a line from (0,0) to (10,0) of width 4 gives n = (0,2) and
                // corners (0,−2), (0,2), (10,2) and (10,−2).
                Vector2 n = new Vector2(-d.y, d.x).normalized * (ln.w * 0.5f);
                Quad(vh, ln.a - n, ln.a + n, ln.b + n, ln.b - n, ln.c);
            }
        }

        static void Quad(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color col)
        {
            // Base index, so the triangles reference this quad's four new vertices.
            int i = vh.currentVertCount;
            vh.AddVert(a, col, Vector2.zero); vh.AddVert(b, col, Vector2.zero);
            vh.AddVert(c, col, Vector2.zero); vh.AddVert(d, col, Vector2.zero);
            // The two triangles a-b-c and a-c-d split the quad along its a–c diagonal.
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i, i + 2, i + 3);
        }

        /// <summary>
        /// Labels are not hidden here; End hides whatever the new draw did not claim.
        /// </summary>
        void Begin()
        {
            _lines.Clear();
            _boxes.Clear();
            _used = 0;
        }

        void End()
        {
            HideUnused();
            // Marking the vertices dirty schedules OnPopulateMesh to rebuild the quads from the
            // new lists.
            SetVerticesDirty();
        }

        void AddLine(Vector2 a, Vector2 b, float w, Color c)
        {
            _lines.Add(new Line { a = a, b = b, w = w, c = c });
        }

        void AddDashed(Vector2 a, Vector2 b, float w, Color c)
        {
            // Dashes are 7 long every 12; a 30-long line gives 0–7, 12–19 and 24–30, with the last
            // dash clipped to the end.
            float dist = Vector2.Distance(a, b);
            // The 0.001 floor avoids dividing by zero for a zero-length line.
            Vector2 u = (b - a) / Mathf.Max(dist, 0.001f);
            const float DOT = 12f;
            for (float d0 = 0; d0 < dist; d0 += DOT)
                AddLine(a + u * d0, a + u * Mathf.Min(d0 + 7f, dist), w, c);
        }

        void SetTitles(string title, string xTitle, string yTitle)
        {
            // Fonts are reapplied on every call, even when the title text is unchanged.
            ApplyFont(titleText); ApplyFont(xAxisTitle); ApplyFont(yAxisTitle);
            if (_title != title)  { _title  = title;  if (titleText)  titleText.text  = MultiLangText.Process(title); }
            if (_xTitle != xTitle) { _xTitle = xTitle; if (xAxisTitle) xAxisTitle.text = MultiLangText.Process(xTitle); }
            if (_yTitle != yTitle) { _yTitle = yTitle; if (yAxisTitle) yAxisTitle.text = MultiLangText.Process(yTitle); }
        }

        void Label(Vector2 pos, string text, Color color, TextAlignmentOptions align, float scale)
        {
            TMP_Text t;
            // Labels are reused by position in the pool; a new one is created only when the draw
            // needs more than were ever made.
            if (_used < _pool.Count)
            {
                t = _pool[_used];
            }
            else
            {
                if (labelPrefab)
                {
                    // A copy of the template, which may be inactive, is activated further down.
                    t = Instantiate(labelPrefab, transform);
                }
                else
                {
                    var go = new GameObject("GraphLabel", typeof(RectTransform));
                    go.transform.SetParent(transform, false);
                    t = go.AddComponent<TextMeshProUGUI>();
                }
                t.raycastTarget = false;
                t.textWrappingMode = TextWrappingModes.NoWrap;
                // New labels get a fixed 140×30 box; wrapping is off, so longer text simply
                // extends past it.
                t.rectTransform.sizeDelta = new Vector2(140, 30);
                _pool.Add(t);
                // Keeps _raw index-aligned with _pool; the null entry makes the first real text
                // get processed.
                _raw.Add(null);
            }
            ApplyFont(t);
            int i = _used++;
            if (!t.gameObject.activeSelf) t.gameObject.SetActive(true);
            t.fontSize = labelFontSize * scale;
            t.color = color;
            t.alignment = align;
            // The pivot matches the alignment, so pos marks the text's right end, left end or
            // centre.
            float px = align == TextAlignmentOptions.MidlineRight ? 1f : align == TextAlignmentOptions.MidlineLeft ? 0f : 0.5f;
            t.rectTransform.pivot = new Vector2(px, 0.5f);
            t.rectTransform.localPosition = new Vector3(pos.x, pos.y, 0);
            // Unchanged text skips MultiLangText.Process, while position, color and size are still
            // updated above.
            if (_raw[i] == text) return;
            _raw[i] = text;
            t.text = MultiLangText.Process(text);
        }

        void ApplyFont(TMP_Text t)
        {
            // Only runs when labelFont is set; otherwise each text keeps its own font.
            if (t && labelFont && t.font != labelFont) t.font = labelFont;
        }

        void HideUnused()
        {
            // Hides every pooled label from _used on that is still active.
            for (int i = _used; i < _pool.Count; i++)
                if (_pool[i] && _pool[i].gameObject.activeSelf) _pool[i].gameObject.SetActive(false);
        }

        struct Box
        {
            public Rect r;
            public Color c;
        }

        struct Line
        {
            public Vector2 a;
            public Vector2 b;
            public float w;
            public Color c;
        }
    }
}
