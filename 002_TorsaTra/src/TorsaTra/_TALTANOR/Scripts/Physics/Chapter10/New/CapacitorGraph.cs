/*
 * Draws a capacitor's charge-versus-voltage graph as one UI mesh. ShowQV fills two lists with line
 * segments and filled triangles, places pooled text labels, then marks the vertices dirty so that
 * OnPopulateMesh turns the stored shapes into quads and triangles. AxisMax rounds each needed
 * maximum up to a tidy step, which sets the axis range. Labels are reused between calls through a
 * pool and a used counter, and HideUnused switches off any left over. Clear and ShowQV both reset
 * the lists and the counter first, so each call replaces the previous picture instead of adding to
 * it.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    /// <summary>Lightweight mesh-based Q–V axis. No MonoBehaviour per line/dot.</summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class CapacitorGraph : MaskableGraphic
    {
        [Header("Texts")] public TMP_Text titleText; // Optional extra titles
        public TMP_Text xAxisTitle;
        public TMP_Text yAxisTitle;
        public TMP_Text labelPrefab;

        /// <summary>
        /// Pixel insets from the rect edges that leave room for tick labels; X0..Y1 derive the plot
        /// area from them.
        /// </summary>
        [Header("Margins")] public float marginLeft = 78f;
        public float marginBottom = 46f;
        public float marginTop = 34f;
        public float marginRight = 24f;

        [Header("Colors")] public Color axisColor = new Color(0.56f, 0.64f, 0.76f);
        public Color gridColor = new Color(0.07f, 0.2f, 0.37f);
        public Color lineColor = new Color(0.25f, 0.84f, 0.77f);
        public Color areaColor = new Color(0.25f, 0.84f, 0.77f, 0.25f);
        public Color supplyColor = new Color(1f, 0.78f, 0.34f, 0.35f);
        public Color pointColor = new Color(1f, 0.78f, 0.34f);
        public Color slopeColor = new Color(0.71f, 0.61f, 1f);
        public Color refColor = new Color(0.56f, 0.64f, 0.76f);
        public Color labelColor = new Color(0.85f, 0.9f, 1f);

        /// <summary>
        /// Widths are in pixels; labelFontSize is a base size that each label multiplies by its own
        /// scale.
        /// </summary>
        [Header("Sizes")] public float axisWidth = 2.5f;
        public float gridWidth = 1f;
        public float lineWidth = 4f;
        public float pointSize = 14f;
        public float labelFontSize = 16f;

        // All geometry lives in a pixel coordinate system centred at the pivot.
        private float X0 => rectTransform.rect.xMin + marginLeft;
        /// <summary>
        /// If the margins add up to more than the rect's size, X1 falls below X0 (or Y1 below Y0)
        /// and the value mapping in ShowQV flips direction.
        /// </summary>
        private float X1 => rectTransform.rect.xMax - marginRight;
        private float Y0 => rectTransform.rect.yMin + marginBottom;
        private float Y1 => rectTransform.rect.yMax - marginTop;

        /// <summary>
        /// A thick segment from a to b, w pixels wide, in colour c; OnPopulateMesh expands it into
        /// a quad.
        /// </summary>
        private struct Line
        {
            public Vector2 a, b;
            public float w;
            public Color c;
        }

        /// <summary>
        /// A filled triangle, used for the energy areas and the operating-point marker.
        /// </summary>
        private struct Tri
        {
            public Vector2 a, b, c;
            public Color col;
        }

        private readonly List<Line> _lines = new List<Line>();
        private readonly List<Tri> _tris = new List<Tri>();
        /// <summary>
        /// Labels are created on demand and never destroyed; _used counts how many this drawing has
        /// claimed, and Label takes _pool[_used] next.
        /// </summary>
        private readonly List<TMP_Text> _pool = new List<TMP_Text>();
        private int _used;

        /// <summary>
        /// With _used at zero, HideUnused deactivates every pooled label; titles are blanked and
        /// the mesh is rebuilt empty.
        /// </summary>
        public void Clear()
        {
            _lines.Clear();
            _tris.Clear();
            _used = 0;
            HideUnused();
            SetTitles("", "", "");
            SetVerticesDirty();
        }

        public struct QV
        {
            public string title, yTitle;
            public double qScale; // multiply q values (micro)
            public double c; // farads
            public double vFinal; // final voltage (V)
            public double vNow;
            public double xNeed; // max V to display
            public double yNeed; // max q to display
            /// <summary>
            /// When set, the supply area between vNow and vFinal is shaded and the main line runs
            /// to vFinal instead of stopping at vNow.
            /// </summary>
            public bool discharge;
            public bool showArea;
            public bool showSlope;
            public double refC; // reference capacitance for combination graph
            public string refLabel;
            public string lineLabel;
        }

        public void ShowQV(QV d)
        {
            _lines.Clear();
            _tris.Clear();
            _used = 0;

            SetTitles(d.title, "V (ভোল্ট)", d.yTitle);

            // A zero or negative scale is treated as 1, so charges are shown unscaled.
            double qScale = d.qScale > 0 ? d.qScale : 1;
            // The y range is sized on scaled charge, because every q plotted below is already
            // multiplied by qScale.
            AxisMax(d.xNeed, out double vMax, out int xDiv);
            AxisMax(d.yNeed * qScale, out double qMax, out int yDiv);

            // Linear maps from data to pixels; for example, with vMax 12, v = 6 lands halfway
            // between X0 and X1.
            float X(double v) => X0 + (float)(v / vMax) * (X1 - X0);
            float Y(double q) => Y0 + (float)(q / qMax) * (Y1 - Y0);
            Vector2 P(double v, double q) => new Vector2(X(v), Y(q));
            // Voltage at which a line of slope c leaves the plot: with vMax 12, qMax 60 and c 10
            // it returns 6, where the top edge is hit first; the 1e-300 floor keeps a zero slope
            // from dividing by zero.
            double EndV(double c) => Math.Min(vMax, qMax / Math.Max(c, 1e-300));

            // Grid
            for (int i = 0; i <= yDiv; i++)
            {
                // Rows start at i = 0, so the bottom grid line lies under the x axis; values are
                // right-aligned 8 pixels left of the plot.
                var q = qMax * i / yDiv;
                AddLine(P(0, q), P(vMax, q), gridWidth, gridColor);
                Label(new Vector2(X0 - 8f, Y(q)), CapacitorLabUI.Num(q), labelColor,
                    TextAlignmentOptions.Right, 0.75f);
            }

            // Starting at 1 leaves 0 to the y labels; only tick labels are drawn here, with no
            // vertical grid lines.
            for (int i = 1; i <= xDiv; i++)
            {
                var v = vMax * i / xDiv;
                Label(new Vector2(X(v), Y0 - 18f), CapacitorLabUI.Num(v), labelColor,
                    TextAlignmentOptions.Center, 0.75f);
            }

            // Axes
            AddLine(P(0, 0), P(0, qMax), axisWidth, axisColor);
            AddLine(P(0, 0), P(vMax, 0), axisWidth, axisColor);

            // Dashed base line q = C₀·V
            var qBase = d.c * qScale;
            // Passing the scaled slope keeps the dashed line's end inside both axis ranges.
            var endBase = EndV(qBase);
            AddDashed(P(0, 0), P(endBase, qBase * endBase), 1.5f, axisColor);

            // Reference capacitor line (second line on same graph)
            if (d.refC > 0)
            {
                var qRef = d.refC * qScale;
                var endRef = EndV(qRef);
                AddDashed(P(0, 0), P(endRef, qRef * endRef), 2f, refColor);
            }

            double vNow = d.vNow;
            // Multiplying by the scaled slope puts qNow and qEnd in displayed units, matching the
            // axis.
            double qNow = qBase * vNow;
            var vEnd = d.vFinal;
            var qEnd = qBase * vEnd;

            if (d.showArea)
            {
                if (!d.discharge)
                {
                    if (vNow > 0)
                    {
                        // The area under the line up to vNow; energy uses the unscaled c, so c =
                        // 2e-6 F at 10 V gives 1e-4 J.
                        AddTri(P(0, 0), P(vNow, 0), P(vNow, qNow), areaColor);
                        var stored = 0.5 * d.c * vNow * vNow;
                        Label(P(vNow * 0.68, qNow * 0.15), "W = ½QV = " + CapacitorLabUI.Num(stored) + " J",
                            lineColor, TextAlignmentOptions.Center, 0.8f);
                    }
                }
                else
                {
                    // The stored area is faded while the trapezoid from vNow to vEnd, split into
                    // two triangles, shows the supply share.
                    var lighter = areaColor;
                    lighter.a *= 0.45f;
                    if (vNow > 0) AddTri(P(0, 0), P(vNow, 0), P(vNow, qNow), lighter);
                    AddTri(P(vNow, 0), P(vEnd, 0), P(vEnd, qEnd), supplyColor);
                    AddTri(P(vNow, 0), P(vEnd, qEnd), P(vNow, qNow), supplyColor);
                    // ½C(vEnd² − vNow²); it is labelled only when positive, that is, when vEnd
                    // exceeds vNow.
                    var delivered = 0.5 * d.c * (vEnd * vEnd - vNow * vNow);
                    if (delivered > 0)
                        Label(P((vNow + vEnd) * 0.5, qEnd * 0.15), "সরবরাহ = " + CapacitorLabUI.Num(delivered) + " J",
                            pointColor, TextAlignmentOptions.Center, 0.8f);
                }
            }

            // Main line
            AddLine(P(0, 0), d.discharge ? P(vEnd, qEnd) : P(vNow, qNow), lineWidth, lineColor);

            // Operating point
            var op = P(vNow, qNow);
            // A square marker pointSize wide, built from two triangles sharing a diagonal.
            float ps = pointSize * 0.5f;
            AddTri(op + new Vector2(-ps, -ps), op + new Vector2(-ps, ps), op + new Vector2(ps, ps), pointColor);
            AddTri(op + new Vector2(-ps, -ps), op + new Vector2(ps, ps), op + new Vector2(ps, -ps), pointColor);

            // ΔV / ΔQ at the end of the line
            if (d.showSlope && vEnd > 0)
            {
                // A step from the line's midpoint: dashed across to (vEnd, qEnd/2), then up to the
                // line's end, making ΔQ/ΔV equal the slope.
                var o = P(vEnd * 0.5, qEnd * 0.5);
                var h = P(vEnd, qEnd * 0.5);
                var v = P(vEnd, qEnd);
                AddDashed(o, h, 2f, slopeColor);
                AddDashed(h, v, 2f, slopeColor);
                Label((o + h) * 0.5f + new Vector2(0, 14f), "ΔV", slopeColor, TextAlignmentOptions.Center, 0.8f);
                Label((h + v) * 0.5f + new Vector2(8, 0), "ΔQ", slopeColor, TextAlignmentOptions.Left, 0.8f);
            }

            // Line label (top-left)
            var labelPos = new Vector2(X0 + 10f, Y1 - 12f);
            // One text line of spacing, so the reference legend sits directly below the main
            // label.
            var lineH = labelFontSize * 1.1f;
            // An explicit lineLabel wins; otherwise the slope text switches wording and colour
            // depending on whether the slope triangle is drawn.
            if (!string.IsNullOrEmpty(d.lineLabel))
                Label(labelPos, d.lineLabel, lineColor, TextAlignmentOptions.Left, 0.8f);
            else if (d.showSlope && vEnd > 0)
                Label(labelPos, "ঢাল = ΔQ/ΔV = C = " + CapacitorLabUI.Num(d.c) + " F", slopeColor,
                    TextAlignmentOptions.Left, 0.8f);
            else
                Label(labelPos, "ঢাল = C = " + CapacitorLabUI.Num(d.c) + " F", labelColor, TextAlignmentOptions.Left,
                    0.8f);

            // The reference legend needs both a positive refC and a non-empty refLabel.
            if (d.refC > 0 && !string.IsNullOrEmpty(d.refLabel))
                Label(labelPos - new Vector2(0, lineH), "- - " + d.refLabel, refColor, TextAlignmentOptions.Left,
                    0.75f);

            // Pooled labels beyond those used in this drawing are hidden; SetVerticesDirty makes
            // the mesh rebuild through OnPopulateMesh.
            HideUnused();
            SetVerticesDirty();
        }

        /// <summary>
        /// Adds 12% headroom and aims for about five steps rounded to 1, 2, 2.5, 5 or 10 times a
        /// power of ten: val 10 gives raw 2.24, step 2.5, ceil(4.48) = 5 divisions, so max 12.5.
        /// </summary>
        private static void AxisMax(double val, out double max, out int divisions)
        {
            // The negated comparison also catches NaN, so zero, negative, NaN and infinite inputs
            // all become 1.
            if (double.IsInfinity(val) || !(val > 0)) val = 1;
            var raw = val * 1.12 / 5.0;
            var pow = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            var m = raw / pow;
            var step = (m <= 1 ? 1 : m <= 2 ? 2 : m <= 2.5 ? 2.5 : m <= 5 ? 5 : 10) * pow;
            // The 1e-9 keeps an exact multiple of step from being pushed up one extra division by
            // rounding error.
            divisions = Math.Max(1, (int)Math.Ceiling(val * 1.12 / step - 1e-9));
            max = divisions * step;
        }

        /// <summary>
        /// The fills are added first and the lines after them, so lines come later in the same
        /// mesh.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            foreach (var t in _tris)
            {
                int i = vh.currentVertCount;
                vh.AddVert(t.a, t.col, Vector2.zero);
                vh.AddVert(t.b, t.col, Vector2.zero);
                vh.AddVert(t.c, t.col, Vector2.zero);
                vh.AddTriangle(i, i + 1, i + 2);
            }

            foreach (var ln in _lines)
            {
                var d = ln.b - ln.a;
                // Near-zero segments are skipped because their normal could not be normalised.
                if (d.sqrMagnitude < 1e-6f) continue;
                // A perpendicular scaled to half the width, so the four corners a±n and b±n form a
                // quad w pixels thick.
                var n = new Vector2(-d.y, d.x).normalized * (ln.w * 0.5f);
                int i = vh.currentVertCount;
                vh.AddVert(ln.a - n, ln.c, Vector2.zero);
                vh.AddVert(ln.a + n, ln.c, Vector2.zero);
                vh.AddVert(ln.b + n, ln.c, Vector2.zero);
                vh.AddVert(ln.b - n, ln.c, Vector2.zero);
                vh.AddTriangle(i, i + 1, i + 2);
                vh.AddTriangle(i, i + 2, i + 3);
            }
        }

        private void AddLine(Vector2 a, Vector2 b, float w, Color c) => _lines.Add(new Line { a = a, b = b, w = w, c = c });

        private void AddTri(Vector2 a, Vector2 b, Vector2 c, Color col) => _tris.Add(new Tri { a = a, b = b, c = c, col = col});

        /// <summary>
        /// Draws 7-pixel dashes every 12 pixels and clips the last one at len; a zero-length span
        /// adds nothing.
        /// </summary>
        private void AddDashed(Vector2 a, Vector2 b, float w, Color c)
        {
            float len = Vector2.Distance(a, b);
            // The 1e-3 floor avoids dividing by zero when a and b coincide.
            Vector2 dir = (b - a) / Mathf.Max(len, 1e-3f);
            for (float t = 0; t < len; t += 12f)
            {
                AddLine(a + dir * t, a + dir * Mathf.Min(t + 7f, len), w, c);
            }
        }

        private void SetTitles(string title, string xTitle, string yTitle)
        {
            if (titleText) titleText.text = MultiLangText.Process(title);
            if (xAxisTitle) xAxisTitle.text = MultiLangText.Process(xTitle);
            if (yAxisTitle) yAxisTitle.text = MultiLangText.Process(yTitle);
        }

        /// <summary>
        /// Takes the next pooled label or creates one; new labels get no raycast, no wrapping and a
        /// fixed 220×30 rect.
        /// </summary>
        private void Label(Vector2 pos, string text, Color color, TextAlignmentOptions align, float scale)
        {
            TMP_Text t;
            if (_used < _pool.Count) t = _pool[_used];
            else
            {
                if (labelPrefab)
                    t = Instantiate(labelPrefab, transform);
                else
                {
                    var go = new GameObject("GraphLabel", typeof(RectTransform));
                    go.transform.SetParent(transform, false);
                    t = go.AddComponent<TextMeshProUGUI>();
                }

                t.raycastTarget = false;
                t.enableWordWrapping = false;
                t.rectTransform.sizeDelta = new Vector2(220f, 30f);
                _pool.Add(t);
            }

            _used++;
            t.gameObject.SetActive(true);
            t.fontSize = labelFontSize * scale;
            t.color = color;
            t.alignment = align;
            // The pivot follows the alignment, so pos marks the label's right edge, left edge or
            // centre.
            float px = align == TextAlignmentOptions.Right ? 1f :
                align == TextAlignmentOptions.Left ? 0f : 0.5f;
            t.rectTransform.pivot = new Vector2(px, 0.5f);
            t.rectTransform.localPosition = new Vector3(pos.x, pos.y, 0);
            var proc = MultiLangText.Process(text);
            // The assignment is skipped when the processed text has not changed.
            if (t.text != proc) t.text = proc;
        }

        private void HideUnused()
        {
            // The null check passes over pooled labels whose objects have been destroyed.
            for (int i = _used; i < _pool.Count; i++)
                if (_pool[i]) _pool[i].gameObject.SetActive(false);
        }
    }
}
