/*
 * Draws one of three electric field charts as a Canvas UI mesh: a straight line through the origin
 * with marked points, an inverse-square curve outside a sphere, or two side-by-side bars. Each
 * Show method stores its chart's parameters, rounds both axis maxima to a round step per division,
 * writes the axis titles, then marks the mesh dirty and refreshes the text labels right away.
 * OnPopulateMesh later reads those same fields, maps data to local coordinates through the plot
 * rectangle that CacheRect computes, and adds the grid, the plot and the axes in that order.
 * Labels are pooled child objects taken in order on each refresh, and the pool is rebuilt by
 * scanning children for a fixed name prefix after a load or a disable.
 */
namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Utilities.TextRenderSystem;

    // Electric field laboratory charts as real vector graphics.
    [RequireComponent(typeof(CanvasRenderer))]
    public class FieldLabGraph : Graphic
    {
        /// <summary>
        /// None draws an empty mesh and hides every label; the other values each pick one drawing
        /// branch and one label branch.
        /// </summary>
        public enum Mode
        {
            None,
            Line,
            Curve,
            Bars
        }

        /// <summary>
        /// Division counts passed to NiceAxisMax. The grid and tick loops use a literal 5 instead,
        /// so ticks only land on the rounded steps while both stay 5.
        /// </summary>
        private const int Cols = 5;
        private const int Rows = 5;

        /// <summary>
        /// Insets from the rect edges to the plot area, in local units; CacheRect subtracts them to
        /// get the plot origin and size.
        /// </summary>
        [Header("Layout (RectTransform)")]
        public float marginLeft = 56f;
        public float marginBottom = 40f;
        public float marginTop = 22f;
        public float marginRight = 26f;

        [Header("Colors")]
        public Color axisColor = new Color(0.15f, 0.83f, 0.88f);
        public Color gridColor = new Color(0.07f, 0.20f, 0.37f);
        public Color lineColor = new Color(0.247f, 0.839f, 0.769f); // slate / teal accent
        public Color highlightColor = new Color(1f, 0.784f, 0.341f); // amber
        public Color mutedColor = new Color(0.56f, 0.64f, 0.76f);
        public Color barAColor = new Color(0.714f, 0.612f, 1f);
        public Color barBColor = new Color(1f, 0.784f, 0.341f);

        [Header("Line widths (pixels)")]
        public float axisWidth = 2.4f;
        public float gridWidth = 1f;
        public float plotWidth = 3.5f;
        /// <summary>
        /// Width of the highlighted overlay drawn on top of the plot line up to the current value.
        /// </summary>
        public float trailWidth = 7f;
        /// <summary>
        /// AddDashedLine steps by dashLength + dashGap, clamped to at least 1 unit so the loop
        /// always advances.
        /// </summary>
        public float dashLength = 7f;
        public float dashGap = 5f;
        public float pointSize = 16f;

        /// <summary>
        /// Number of straight pieces in a curve segment; DrawCurveSegment evaluates samples + 1
        /// points.
        /// </summary>
        [Range(16, 256)]
        public int samples = 120;

        [Header("Labels")]
        public bool showAxisNumbers = true;
        public float axisLabelFontSize = 14f;
        public float pointLabelFontSize = 15f;
        public Color axisLabelColor = new Color(0.49f, 0.57f, 0.72f);
        public float axisLabelPadX = 28f; // gap between a y label's right edge and the axis
        public float axisLabelPadY = 16f; // gap between an x label's top edge and the axis
        /// <summary>
        /// Added to a point's local position, so by default a point label sits 24 units above its
        /// marker.
        /// </summary>
        public Vector2 pointLabelOffset = new Vector2(0f, 24f);

        // Template for tick and point labels. Without it no labels are shown;
        // copies are pooled as children and reused on every refresh.
        public GameObject axisLabelPrefab;
        [Header("Axis titles")]
        public TMP_Text xAxisTitle;
        public TMP_Text yAxisTitle;

        private Mode _mode;
        /// <summary>
        /// Rounded axis maxima. They are always positive after NiceAxisMax, and data beyond them is
        /// pinned to the plot edge by DataToLocal.
        /// </summary>
        private double _maxX = 1, _maxY = 1;
        /// <summary>
        /// Power of ten shown in the axis titles and divided out of the tick values; 0 means plain
        /// values.
        /// </summary>
        private int _expX, _expY;
        /// <summary>
        /// Plot origin and size in local coordinates, recomputed by CacheRect before every mesh
        /// build and label refresh.
        /// </summary>
        private float _x0, _y0, _plotW, _plotH;

        // LINE: y = k x
        private double _slope;
        /// <summary>
        /// x value up to which the highlight trail is drawn; zero or negative draws no trail.
        /// </summary>
        private double _trailTo = -1;
        private readonly List<GraphPoint> _points = new List<GraphPoint>();
        /// <summary>
        /// A marked point; highlight selects highlightColor over mutedColor for its diamond, its
        /// dashed guides and its label.
        /// </summary>
        public struct GraphPoint { public double x, y; public string label; public bool highlight; public GraphPoint(double x, double y, string label, bool highlight) { this.x = x; this.y = y; this.label = label; this.highlight = highlight; } }

        // CURVE: E = kq / r^2 for r >= R (uniform sphere exterior)
        private double _kq;
        /// <summary>
        /// Below this radius CurveValue returns 0, which gives the flat part of the curve inside
        /// the sphere.
        /// </summary>
        private double _radius;
        /// <summary>
        /// Radius of the marker and its label; the marker's x is capped at the axis maximum.
        /// </summary>
        private double _rNow;
        private bool _curveTrail;

        // BAR: side-by-side magnitudes of two related quantities
        private double _barA, _barB;
        private string _barLabelA = "";
        private string _barLabelB = "";

        private string _xName = "x", _xUnit = "";
        private string _yName = "y", _yUnit = "";

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Every vertex gets this zero UV.
        /// </summary>
        private static readonly Vector2 UV = Vector2.zero;

        // A pooled label child and the raw text it last showed.
        private struct PooledLabel
        {
            public RectTransform Rect;
            public TMP_Text Text;
            public string Raw;
        }

        /// <summary>
        /// Marks pooled label children by name so EnsurePool and ClearGeneratedLabels can find them
        /// among the object's other children.
        /// </summary>
        private const string LabelPrefix = "FieldLabLabel_";
        private readonly List<PooledLabel> _labelPool = new List<PooledLabel>();
        /// <summary>
        /// Pool entries taken during the current refresh; entries from this index onward are hidden
        /// at the end of RefreshLabels.
        /// </summary>
        private int _labelsUsed;
        /// <summary>
        /// False makes the next EnsurePool rescan the children and rebuild the pool from them.
        /// </summary>
        private bool _poolReady;

        // ------------------------------------------------------------------
        // Public API
        // ------------------------------------------------------------------

        public void ShowLine(double slope, double xMax, string xName, string xUnit, string yName, string yUnit,
            IList<GraphPoint> points, double trailTo = -1)
        {
            // The slope is stored as a magnitude, so a negative slope draws the same rising line.
            _mode = Mode.Line;
            _slope = Math.Abs(slope);
            _maxX = NiceAxisMax(xMax, Cols);
            // y range comes from the line's height at the rounded x maximum. Example: xMax 3.7
            // rounds to 5, and slope 2 gives 10, which stays 10. The 1e-300 floor keeps a zero
            // slope away from the fallback of 5 and yields a tiny y range instead.
            _maxY = NiceAxisMax(Math.Max(_slope * _maxX, 1e-300), Rows);
            _trailTo = trailTo;
            _points.Clear();
            // Points are copied, so later changes to the caller's list don't affect the chart;
            // null leaves no points.
            if (points != null) _points.AddRange(points);
            SetAxes(xName, xUnit, yName, yUnit);
            Rebuild();
        }

        public void ShowCurve(double kq, double radius, double xMax, double rNow, bool trail,
            string xName, string xUnit, string yName, string yUnit)
        {
            _mode = Mode.Curve;
            // Negative charge and radius values are folded to magnitudes or zero before any
            // drawing math uses them.
            _kq = Math.Abs(kq);
            _radius = Math.Max(radius, 0);
            _rNow = Math.Max(rNow, 0);
            _curveTrail = trail;
            _maxX = NiceAxisMax(xMax, Cols);
            // The y range is sized to the field at the sphere surface, or at one tenth of the x
            // axis when the sphere is smaller, so a tiny radius doesn't make the range huge.
            // Example: kq 9, radius 0, xMax 3: x max 5, a = 0.5, field 36, y max 50.
            double a = Math.Max(_radius, _maxX * 0.1);
            _maxY = NiceAxisMax(Math.Max(_kq / (a * a), 1e-300), Rows);
            SetAxes(xName, xUnit, yName, yUnit);
            Rebuild();
        }

        public void ShowBars(double a, double b, string labelA, string labelB, string yName, string yUnit)
        {
            _mode = Mode.Bars;
            // Negative magnitudes become 0, so a negative bar draws nothing.
            _barA = Math.Max(a, 0);
            _barB = Math.Max(b, 0);
            _barLabelA = labelA;
            _barLabelB = labelB;
            // Bars are placed by plot width rather than data x, so the x range is fixed at 1 to
            // keep DataToLocal's division valid.
            _maxX = 1;
            // 15% headroom above the taller bar leaves room for its value label. Example: a 4, b 6
            // gives 6.9, which rounds to a y max of 10.
            _maxY = NiceAxisMax(Math.Max(Math.Max(_barA, _barB) * 1.15, 1e-300), Rows);
            SetAxes("", "", yName, yUnit);
            Rebuild();
        }

        public void Clear()
        {
            // Stored chart data is kept; only the mode changes, so the next Show call overwrites
            // it.
            _mode = Mode.None;
            SetVerticesDirty();
            HideAllLabels();
        }

        /// <summary>
        /// Exponents are derived here, so both axis maxima must already be final when this runs.
        /// </summary>
        private void SetAxes(string xName, string xUnit, string yName, string yUnit)
        {
            _xName = xName; _xUnit = xUnit; _yName = yName; _yUnit = yUnit;
            _expX = AxisExponent(_maxX);
            _expY = AxisExponent(_maxY);
            if (xAxisTitle)
            {
                // Bar charts have no x quantity, so the x title is hidden in that mode and shown
                // again for the others.
                xAxisTitle.gameObject.SetActive(_mode != Mode.Bars);
                // With exponent 0 the title is "name (unit)"; otherwise a superscript power-of-ten
                // factor goes before the unit.
                xAxisTitle.text = MultiLangText.Process(_expX == 0
                    ? _xName + " (" + _xUnit + ")"
                    : _xName + " (× 10<sup>" + _expX + "</sup> " + _xUnit + ")");
            }
            if (yAxisTitle)
            {
                yAxisTitle.text = MultiLangText.Process(_expY == 0
                    ? _yName + " (" + _yUnit + ")"
                    : _yName + " (× 10<sup>" + _expY + "</sup> " + _yUnit + ")");
            }
        }

        // Redraws the mesh and refreshes the pooled labels.
        private void Rebuild()
        {
            // SetVerticesDirty only schedules a mesh rebuild for the next canvas update, while the
            // labels are placed immediately.
            SetVerticesDirty(); RefreshLabels();
        }

        /// <summary>
        /// Rounds target / divisions up to 1, 2, 5 or 10 times a power of ten, then multiplies
        /// back, so every tick is a round number. Example: 37 over 5 gives 7.4, rounded up to 10,
        /// so the result is 50. Zero, negative, NaN or infinite targets return divisions, giving an
        /// axis of 0 to 5.
        /// </summary>
        private static double NiceAxisMax(double target, int divisions)
        {
            if (!(target > 0) || double.IsInfinity(target)) return divisions;
            double raw = target / divisions;
            double p = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double f = raw / p;
            double nice = f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10;
            return nice * p * divisions;
        }

        private static int AxisExponent(double max)
        {
            // Maxima from 0.05 up to just under 1000 print plain tick values; outside that range
            // the title carries a power-of-ten factor and ticks are divided by it, e.g. max 5000
            // gives exponent 3 and ticks 1, 2, 3, 4, 5.
            if (max >= 0.05 && max < 1000) return 0;
            // Example: max 0.02 gives floor(log10 0.02) = -2, so ticks are shown in hundredths.
            return (int)Math.Floor(Math.Log10(max));
        }

        // ------------------------------------------------------------------
        // Geometry
        // ------------------------------------------------------------------

        private void CacheRect()
        {
            Rect r = rectTransform.rect;
            _x0 = r.xMin + marginLeft;
            _y0 = r.yMin + marginBottom;
            _plotW = r.width - marginLeft - marginRight;
            _plotH = r.height - marginBottom - marginTop;
        }

        private Vector2 DataToLocal(double x, double y)
        {
            // Both fractions are clamped to [0, 1], with NaN treated as 0. Example: x 2.5 on an
            // axis of 5 with a plot width of 300 lands at _x0 + 150.
            double fx = Clamp01(x / _maxX), fy = Clamp01(y / _maxY);
            return new Vector2(_x0 + (float)fx * _plotW, _y0 + (float)fy * _plotH);
        }

        private static double Clamp01(double v) { return double.IsNaN(v) ? 0 : (v < 0 ? 0 : (v > 1 ? 1 : v)); }

        // ------------------------------------------------------------------
        // Mesh (Canvas)
        // ------------------------------------------------------------------

        private double CurveValue(double r)
        {
            // Returns 0 inside the sphere. The 1e-300 floor keeps r = 0 with radius 0 from
            // dividing by zero, and the result is then clamped by DataToLocal.
            if (r < _radius) return 0;
            return _kq / Math.Max(r * r, 1e-300);
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // The rect is cached even for None, so the label code and the mesh code agree on the
            // plot area.
            vh.Clear();
            CacheRect();
            if (_mode == Mode.None) return;

            // Later vertices draw over earlier ones, so the grid sits underneath and the axes on
            // top of the plot.
            DrawGrid(vh);
            switch (_mode)
            {
                case Mode.Line: DrawLineMode(vh); break;
                case Mode.Curve: DrawCurveMode(vh); break;
                case Mode.Bars: DrawBarsMode(vh); break;
            }
            DrawAxes(vh);
        }

        private void DrawLineMode(VertexHelper vh)
        {
            // k·x across the whole plot width
            AddLine(vh, DataToLocal(0, 0), DataToLocal(_maxX, _slope * _maxX), plotWidth, lineColor);
            // The trail is drawn over the full line from the origin to the current x, thicker and
            // in the highlight color.
            if (_trailTo > 0) AddLine(vh, DataToLocal(0, 0), DataToLocal(_trailTo, _slope * _trailTo), trailWidth, highlightColor);
            foreach (GraphPoint p in _points)
            {
                Color c = p.highlight ? highlightColor : mutedColor;
                Vector2 v = DataToLocal(p.x, p.y);
                // The guides are the point's color at 55% alpha, dropped from the point to each
                // axis.
                Color dashC = c;
                dashC.a = 0.55f;
                AddDashedLine(vh, DataToLocal(p.x, 0), v, gridWidth * 1.6f, dashC);
                AddDashedLine(vh, DataToLocal(0, p.y), v, gridWidth * 1.6f, dashC);
                AddDiamond(vh, v, pointSize, c);
            }
        }

        private void DrawCurveMode(VertexHelper vh)
        {
            // flat region inside the sphere
            if (_radius > 0)
                AddLine(vh, DataToLocal(0, 0), DataToLocal(Math.Min(_radius, _maxX), 0), plotWidth, lineColor);
            // Vertical jump at the sphere surface from 0 up to the surface field, capped at the
            // top of the plot.
            if (_radius > 0 && _radius < _maxX && _kq > 0)
                AddLine(vh, DataToLocal(_radius, 0), DataToLocal(_radius, Math.Min(CurveValue(_radius), _maxY)), plotWidth, lineColor);
            DrawCurveSegment(vh, _radius, _maxX, plotWidth, lineColor);
            // The trail covers only the exterior part between the surface and the current radius,
            // so it is skipped when the marker is inside the sphere.
            if (_curveTrail && _rNow > _radius)
                DrawCurveSegment(vh, _radius, Math.Min(_rNow, _maxX), trailWidth, highlightColor);

            // ye may exceed the y maximum; DataToLocal then pins the marker to the top edge, and
            // the horizontal guide uses the capped value.
            double ye = CurveValue(_rNow);
            Vector2 v = DataToLocal(Math.Min(_rNow, _maxX), ye);
            Color dashC = highlightColor;
            dashC.a = 0.55f;
            AddDashedLine(vh, DataToLocal(Math.Min(_rNow, _maxX), 0), v, gridWidth * 1.6f, dashC);
            AddDashedLine(vh, DataToLocal(0, Math.Min(ye, _maxY)), v, gridWidth * 1.6f, dashC);
            AddDiamond(vh, v, pointSize, highlightColor);
        }

        private void DrawCurveSegment(VertexHelper vh, double from, double to, float width, Color col)
        {
            if (_kq <= 0 || to <= from) return;
            // Sampling starts where kq / r² equals the y maximum, since the curve is off the top
            // of the plot before that. Example: kq 9, y max 50 gives r = 0.424. The 1e-6 floor
            // keeps r above zero.
            double lo = Math.Max(Math.Max(from, 1e-6), Math.Sqrt(_kq / _maxY));
            if (to <= lo) return;
            bool has = false;
            Vector2 prev = Vector2.zero;
            for (int k = 0; k <= samples; k++)
            {
                double r = lo + (to - lo) * k / samples;
                double e = CurveValue(r);
                // A sample above the top, with a small tolerance, breaks the polyline so that no
                // segment is drawn through the clipped region.
                if (e > _maxY * 1.0001) { has = false; continue; }
                Vector2 v = DataToLocal(r, e);
                if (has) AddLine(vh, prev, v, width, col);
                prev = v;
                has = true;
            }
        }

        private void DrawBarsMode(VertexHelper vh)
        {
            // Each bar takes 26% of the plot width, and the remaining 48% is split into three
            // equal gaps: left, middle and right. Example: plot width 300 gives bars of 78 at _x0
            // + 48 and _x0 + 174.
            float bw = _plotW * 0.26f;
            float groupGap = (_plotW - bw * 2) / 3;
            AddBar(vh, _x0 + groupGap, bw, _barA, barAColor);
            AddBar(vh, _x0 + groupGap * 2 + bw, bw, _barB, barBColor);
            // faint guide at the height of the first bar
            Vector2 topA = DataToLocal(0, _barA);
            Vector2 topB = new Vector2(_x0 + _plotW, topA.y);
            Color gc = barAColor;
            gc.a = 0.7f;
            AddDashedLine(vh, topA, topB, gridWidth * 1.6f, gc);
        }

        private void AddBar(VertexHelper vh, float x, float w, double value, Color col)
        {
            // Heights under half a unit are skipped, so a zero bar adds no vertices.
            float h = (float)Clamp01(value / _maxY) * _plotH;
            if (h < 0.5f) return;
            int quadStart = vh.currentVertCount;   // mesh is rebuilt every SetVerticesDirty
            vh.AddVert(new Vector3(x, _y0), col, UV);
            vh.AddVert(new Vector3(x, _y0 + h), col, UV);
            vh.AddVert(new Vector3(x + w, _y0 + h), col, UV);
            vh.AddVert(new Vector3(x + w, _y0), col, UV);
            vh.AddTriangle(quadStart, quadStart + 1, quadStart + 2);
            vh.AddTriangle(quadStart, quadStart + 2, quadStart + 3);
        }

        private void DrawGrid(VertexHelper vh)
        {
            // Bar charts get only horizontal grid lines. The lines at i = 1..5 leave index 0 to
            // the axes.
            if (_mode != Mode.Bars)
            {
                for (int i = 1; i <= 5; i++)
                {
                    double gx = _maxX * i / 5.0;
                    AddLine(vh, DataToLocal(gx, 0), DataToLocal(gx, _maxY), gridWidth, gridColor);
                }
            }
            for (int i = 1; i <= 5; i++)
            {
                double gy = _maxY * i / 5.0;
                AddLine(vh, DataToLocal(0, gy), DataToLocal(_maxX, gy), gridWidth, gridColor);
            }
        }

        private void DrawAxes(VertexHelper vh)
        {
            Vector2 o = DataToLocal(0, 0), ax = DataToLocal(_maxX, 0), ay = DataToLocal(0, _maxY);
            AddLine(vh, o, ax, axisWidth, axisColor);       // x axis
            AddLine(vh, o, ay, axisWidth, axisColor);       // y axis (left edge)
            // arrowheads
            AddTriangle(vh, ax, ax + new Vector2(-9, 4), ax + new Vector2(-9, -4), axisColor);
            AddTriangle(vh, ay, ay + new Vector2(-4, -9), ay + new Vector2(4, -9), axisColor);
        }

        /// <summary>
        /// Example: v 2000 with exp 3 prints "2". "0.##" keeps at most two decimals, and the
        /// invariant culture fixes the decimal point to '.'.
        /// </summary>
        private static string TickText(double v, int exp)
        {
            if (v == 0) return "0";
            double s = exp == 0 ? v : v / Math.Pow(10, exp);
            return s.ToString("0.##", Inv);
        }

        // ------------------------------------------------------------------
        // Axis labels: '0', 5 tick values per axis, per-point names.
        // ------------------------------------------------------------------

        private void RefreshLabels()
        {
            // Any label that is still visible is hidden when labels are off, there is no template,
            // or the mode is None.
            if (!showAxisNumbers || axisLabelPrefab == null || _mode == Mode.None)
            {
                HideAllLabels();
                return;
            }
            EnsurePool();
            // This can run before the next mesh build, for example right after a Show call or a
            // resize, so the rect is cached again here.
            CacheRect();
            // PlaceLabel takes pool entries in call order, so the same chart puts the same text in
            // the same entry, and the unchanged-text check can skip the reassignment.
            _labelsUsed = 0;

            if (_mode != Mode.Bars)
            {
                for (int i = 1; i <= 5; i++)
                {
                    double gx = _maxX * i / 5.0;
                    Vector2 p = DataToLocal(gx, 0);
                    // x tick labels are centered under their grid line, axisLabelPadY below the
                    // axis.
                    PlaceLabel(TickText(gx, _expX), new Vector2(p.x, p.y - axisLabelPadY), axisLabelColor, axisLabelFontSize);
                }
            }
            for (int i = 1; i <= 5; i++)
            {
                double gy = _maxY * i / 5.0;
                Vector2 p = DataToLocal(0, gy);
                PlaceLabel(TickText(gy, _expY), new Vector2(p.x - axisLabelPadX, p.y), axisLabelColor, axisLabelFontSize);
            }
            // origin
            {
                Vector2 o = DataToLocal(0, 0);
                // The origin label sits 18 units to the left of and below the origin.
                PlaceLabel("O", new Vector2(o.x - 18, o.y - axisLabelPadY), axisLabelColor, axisLabelFontSize);
            }

            switch (_mode)
            {
                case Mode.Line:
                    foreach (GraphPoint gp in _points)
                        if (!string.IsNullOrEmpty(gp.label)) PlaceLabel(gp.label, DataToLocal(gp.x, gp.y) + pointLabelOffset, gp.highlight ? highlightColor : mutedColor, pointLabelFontSize);
                    break;
                case Mode.Curve:
                {
                    double ye = CurveValue(_rNow);
                    // When the field is above the top of the plot, the marker is pinned at the
                    // top, and the label ends with an up arrow instead of the unit.
                    string eText = ye > _maxY
                        ? "E = " + ElectricFieldLab.Plain(ye) + " ↑"
                        : "E = " + ElectricFieldLab.Plain(ye) + " N/C";
                    PlaceLabel(eText, DataToLocal(Math.Min(_rNow, _maxX), ye) + pointLabelOffset, highlightColor, pointLabelFontSize);
                    break;
                }
                case Mode.Bars:
                {
                    // The same bar geometry as DrawBarsMode; the two calculations must change
                    // together, or the labels drift off the bars.
                    float bw = _plotW * 0.26f;
                    float groupGap = (_plotW - bw * 2) / 3;
                    float groupLabelX = _x0 + groupGap + bw * 0.5f, eqLabelX = _x0 + groupGap * 2 + bw * 1.5f;
                    PlaceLabel(_barLabelA, new Vector2(groupLabelX, _y0 - axisLabelPadY), axisLabelColor, axisLabelFontSize);
                    PlaceLabel(_barLabelB, new Vector2(eqLabelX, _y0 - axisLabelPadY), axisLabelColor, axisLabelFontSize);
                    // Value labels sit 14 units above each bar's top and carry the unit N.
                    PlaceLabel(ElectricFieldLab.Plain(_barA) + " N", new Vector2(groupLabelX, DataToLocal(0, _barA).y + 14), barAColor, pointLabelFontSize);
                    PlaceLabel(ElectricFieldLab.Plain(_barB) + " N", new Vector2(eqLabelX, DataToLocal(0, _barB).y + 14), barBColor, pointLabelFontSize);
                    break;
                }
            }

            // Hide pooled labels left over from a previous refresh.
            for (int i = _labelsUsed; i < _labelPool.Count; i++)
            {
                RectTransform rect = _labelPool[i].Rect;
                if (rect && rect.gameObject.activeSelf)
                    rect.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Once the pool is ready it is only pruned. Otherwise the children are rescanned, which is
        /// how labels survive a disable or a scene load without duplicates.
        /// </summary>
        private void EnsurePool()
        {
            if (_poolReady)
            {
                // Drop entries whose label objects were destroyed.
                for (int i = _labelPool.Count - 1; i >= 0; i--)
                    if (!_labelPool[i].Rect) _labelPool.RemoveAt(i);
                return;
            }

            _poolReady = true;
            _labelPool.Clear();
            _labelsUsed = 0;
            // Hides a template that lives in the scene so it isn't shown as a stray label.
            HideSceneTemplate();
            for (int c = 0; c < transform.childCount; c++)
            {
                RectTransform child = transform.GetChild(c) as RectTransform;
                if (!child || !child.name.StartsWith(LabelPrefix, StringComparison.Ordinal)) continue;
                // A template that happens to carry the prefix is never adopted, so it is never
                // moved or hidden as a pooled label.
                if (axisLabelPrefab && child.gameObject == axisLabelPrefab) continue;
                // Adopted entries have a null Raw, so their text is always reassigned the first
                // time they are used.
                _labelPool.Add(new PooledLabel { Rect = child, Text = child.GetComponentInChildren<TMP_Text>(true) });
                if (child.gameObject.activeSelf) child.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// When the pool is used up, a copy of the template is made, parented to this rect, and
        /// named with the prefix and a two-digit index so that a later rescan finds it.
        /// </summary>
        private void PlaceLabel(string text, Vector2 anchoredPos, Color color, float size)
        {
            PooledLabel entry;
            if (_labelsUsed < _labelPool.Count) entry = _labelPool[_labelsUsed];
            else
            {
                GameObject go = Instantiate(axisLabelPrefab, rectTransform);
                go.name = LabelPrefix + _labelPool.Count.ToString("00");
                if (!go.activeSelf) go.SetActive(true);
                RectTransform rt = go.GetComponent<RectTransform>();
                if (!rt) rt = go.AddComponent<RectTransform>();
                entry = new PooledLabel { Rect = rt, Text = go.GetComponentInChildren<TMP_Text>(true) };
                _labelPool.Add(entry);
            }
            // An entry whose object was destroyed still uses up a slot, which keeps later labels
            // on the same entries; its text is simply not shown.
            if (!entry.Rect) { _labelsUsed++; return; }

            if (!entry.Rect.gameObject.activeSelf)
                entry.Rect.gameObject.SetActive(true);
            entry.Rect.anchoredPosition = anchoredPos;

            if (entry.Text)
            {
                // Unchanged text is not reassigned, which avoids a re-layout.
                if (entry.Raw != text)
                {
                    entry.Raw = text;
                    entry.Text.text = MultiLangText.Process(text);
                    // PooledLabel is a struct, so the updated Raw has to be written back into the
                    // list, or the next refresh would compare against stale text.
                    _labelPool[_labelsUsed] = entry;
                }
                // Size and color are only assigned when they differ, which avoids dirtying the
                // text component on every refresh.
                if (!Mathf.Approximately(entry.Text.fontSize, size)) entry.Text.fontSize = size;
                if (entry.Text.color != color) entry.Text.color = color;
            }
            _labelsUsed++;
        }

        private void HideAllLabels()
        {
            // Only hides the labels; the pool is kept for reuse by the next refresh.
            for (int i = 0; i < _labelPool.Count; i++)
            {
                RectTransform r = _labelPool[i].Rect;
                if (r && r.gameObject.activeSelf) r.gameObject.SetActive(false);
            }
            _labelsUsed = 0;
        }

        /// <summary>
        /// Destroys, in play mode, only the labels this script generated. The
        /// label template itself is kept.
        /// </summary>
        public void ClearGeneratedLabels()
        {
            // The pool is marked ready and empty, so the next refresh makes fresh labels instead
            // of rescanning children that are about to be destroyed.
            _labelPool.Clear();
            _labelsUsed = 0;
            _poolReady = true;
            HideSceneTemplate();
            // Children are walked backwards. Outside play mode DestroyLabel does nothing, so the
            // labels stay as children and are adopted by a later rescan.
            for (int c = transform.childCount - 1; c >= 0; c--)
            {
                Transform child = transform.GetChild(c);
                if (!child || !child.name.StartsWith(LabelPrefix, StringComparison.Ordinal)) continue;
                if (axisLabelPrefab && child.gameObject == axisLabelPrefab) continue;
                DestroyLabel(child.gameObject);
            }
        }

        private void HideSceneTemplate()
        {
            // Only a scene template is hidden. A project prefab asset is never
            // mutated here.
            if (axisLabelPrefab && axisLabelPrefab.scene.IsValid() && axisLabelPrefab.activeSelf)
                axisLabelPrefab.SetActive(false);
        }

        private static void DestroyLabel(GameObject go)
        {
            if (!go) return;
            if (Application.isPlaying)
            {
                go.SetActive(false);
                Destroy(go);
            }
        }

        // ------------------------------------------------------------------
        // Vertex primitives
        // ------------------------------------------------------------------

        private static void AddLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            // Builds a quad around the segment by offsetting both ends half the width along the
            // perpendicular; the ends are square, not joined.
            Vector2 d = b - a;
            // Segments under about 0.001 units are dropped, which also keeps Normalize away from a
            // zero vector.
            if (d.sqrMagnitude < 1e-6f) return;
            d.Normalize();
            Vector2 n = new Vector2(-d.y, d.x) * (width * 0.5f);
            int q = vh.currentVertCount;
            vh.AddVert(a - n, col, UV);
            vh.AddVert(a + n, col, UV);
            vh.AddVert(b + n, col, UV);
            vh.AddVert(b - n, col, UV);
            vh.AddTriangle(q, q + 1, q + 2);
            vh.AddTriangle(q, q + 2, q + 3);
        }

        private void AddDashedLine(VertexHelper vh, Vector2 a, Vector2 b, float width, Color col)
        {
            // Example: length 30 with dash 7 and gap 5 gives dashes over 0-7, 12-19 and 24-30,
            // with the last one trimmed to the end.
            float len = Vector2.Distance(a, b);
            if (len < 0.01f) return;
            Vector2 d = (b - a) / len;
            float pitch = Mathf.Max(1, dashLength + dashGap);
            // Each dash is clamped to the end point, so no dash runs past b.
            for (float t = 0; t < len; t += pitch)
                AddLine(vh, a + d * t, a + d * Mathf.Min(t + dashLength, len), width, col);
        }

        private static void AddTriangle(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Color col)
        {
            int q = vh.currentVertCount;
            vh.AddVert(a, col, UV);
            vh.AddVert(b, col, UV);
            vh.AddVert(c, col, UV);
            vh.AddTriangle(q, q + 1, q + 2);
        }

        /// <summary>
        /// size is the tip-to-tip width; the four vertices are listed clockwise from the top and
        /// split into two triangles.
        /// </summary>
        private static void AddDiamond(VertexHelper vh, Vector2 p, float size, Color col)
        {
            float s = size * 0.5f;
            int q = vh.currentVertCount;
            vh.AddVert(p + new Vector2(0, s), col, UV);
            vh.AddVert(p + new Vector2(s, 0), col, UV);
            vh.AddVert(p + new Vector2(0, -s), col, UV);
            vh.AddVert(p + new Vector2(-s, 0), col, UV);
            vh.AddTriangle(q, q + 1, q + 2);
            vh.AddTriangle(q, q + 2, q + 3);
        }

        // ------------------------------------------------------------------
        // Lifecycle
        // ------------------------------------------------------------------

        protected override void Awake()
        {
            base.Awake();
            // The graph never takes pointer hits, so controls behind it stay clickable.
            raycastTarget = false;
            if (Application.isPlaying)
                ClearGeneratedLabels();
            else
                _poolReady = false;   // edit-time AddComponent, not a scene load
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Rescan the children for pooled labels on the next refresh.
            _poolReady = false;
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            // An inactive graph keeps its old label positions until it is refreshed again.
            if (!IsActive()) return;
            RefreshLabels();
        }
    }
}
