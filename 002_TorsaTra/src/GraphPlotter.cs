/*
 * Draws a temperature-over-time curve as a custom UI mesh, with gridlines, axes, a marker on the
 * newest sample, and text labels around the plot. Callers push samples with PlotPoint and clear
 * them with ResetGraph. Both mark the vertices dirty, so OnPopulateMesh rebuilds every quad from
 * the stored samples and the current rect. Labels are created once in Start as child text objects,
 * each with a normalized position plus a pixel offset, and they are re-placed whenever the rect
 * changes size.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// Temperature ↔ Time graph drawn as UI mesh lines, with readable axis labels
/// and emphasised 0/100°C gridlines for the melting & boiling plateaus.
/// </summary>
[RequireComponent(typeof(CanvasRenderer))]
public class GraphPlotter : Graphic
{
    // ---- Data axes (what the simulation plots into) ----
    [Header("--- Axes (data range) ---")]
    public float maxTime = 40f;
    public float minTemp = -20f;
    public float maxTemp = 120f;

    // ---- Style ----
    [Header("--- Style ---")]
    public float lineThickness = 5f;
    public float gridThickness = 1.5f;
    public Color heatingColor = new Color(1f, 0.45f, 0.3f);
    public Color coolingColor = new Color(0.4f, 0.7f, 1f);
    public Color gridColor = new Color(1f, 1f, 1f, 0.10f);
    public Color axisColor = new Color(1f, 1f, 1f, 0.45f);
    public Color plateauColor = new Color(1f, 0.82f, 0.30f, 0.55f);
    public Color markerColor = Color.white;
    public float gridStepTime = 5f;
    public float gridStepTemp = 20f;
    public float sampleInterval = 0.06f;

    // ---- Labels ----
    [Header("--- Labels ---")]
    public bool createLabels = true;
    public TMP_FontAsset labelFont;
    public float labelSize = 16f;
    public string meltLabel = "Melting · গলন (latent heat)";
    public string boilLabel = "Boiling · স্ফুটন (latent heat)";

    /// <summary>
    /// Samples in data units (x in seconds, y in °C), kept in the order pushed. The curve joins
    /// each entry to the next.
    /// </summary>
    private readonly List<Vector2> data = new List<Vector2>();
    private Color lineColor;
    /// <summary>
    /// Normalized position (0–1 of the rect) plus a pixel offset per label, so LayoutLabels can
    /// re-place it after a resize.
    /// </summary>
    private struct Lbl { public RectTransform rt; public Vector2 norm; public Vector2 off; }
    private readonly List<Lbl> labels = new List<Lbl>();
    private bool labelsBuilt;

    protected override void OnEnable()
    {
        base.OnEnable();
        lineColor = heatingColor;
        raycastTarget = false;
        color = Color.white;
    }

    void Start()
    {
        if (createLabels && !labelsBuilt) BuildLabels();
        LayoutLabels();
    }

    public void PlotPoint(float time, float temp)
    {
        // Samples past the time axis are dropped rather than clipped, so the curve stops at the
        // right edge.
        if (time > maxTime) return;

        temp = Mathf.Clamp(temp, minTemp, maxTemp);

        // Moves the newest sample forward while it is within the interval of the point before it;
        // e.g. at interval 0.06, with a point at 1.00, samples at 1.03 then 1.05 leave one point at 1.05.
        if (data.Count > 1 && (time - data[data.Count - 2].x) < sampleInterval)
            data[data.Count - 1] = new Vector2(time, temp);
        else
            data.Add(new Vector2(time, temp));

        SetVerticesDirty();
    }

    public void ResetGraph(bool isHeating)
    {
        data.Clear();
        lineColor = isHeating ? heatingColor : coolingColor;
        SetVerticesDirty();
    }

    // ---------------- Drawing ----------------
    private Vector2 ToLocal(Vector2 d, Rect r)
    {
        // Maps a data point to rect-local space. With maxTime 40 and a range of -20 to 120, the
        // point (10 s, 50 °C) lands at 25% of the width and (50 + 20) / 140 = 50% of the height.
        float nx = Mathf.Clamp01(d.x / maxTime);
        float ny = Mathf.Clamp01((d.y - minTemp) / (maxTemp - minTemp));

        return new Vector2(r.xMin + nx * r.width, r.yMin + ny * r.height);
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // The whole mesh is rebuilt on each call, so every element is re-added below in the order
        // grid, axes, curve, marker.
        vh.Clear();
        Rect r = rectTransform.rect;

        // vertical gridlines (time)
        for (float t = 0; t <= maxTime + 0.001f; t += gridStepTime)
        {
            float x = r.xMin + Mathf.Clamp01(t / maxTime) * r.width;
            AddLine(vh, new Vector2(x, r.yMin), new Vector2(x, r.yMax), gridThickness, gridColor);
        }

        // horizontal gridlines (temperature) + emphasise 0 and 100
        for (float tc = minTemp; tc <= maxTemp + 0.001f; tc += gridStepTemp)
        {
            float y = r.yMin + Mathf.Clamp01((tc - minTemp) / (maxTemp - minTemp)) * r.height;
            // Emphasis only applies where a gridline lands within 0.01 of 0 or 100. With -20 and a
            // step of 20, those are the second and seventh lines.
            bool emph = Mathf.Abs(tc) < 0.01f || Mathf.Abs(tc - 100f) < 0.01f;
            AddLine(vh, new Vector2(r.xMin, y), new Vector2(r.xMax, y),
                    emph ? gridThickness * 2.2f : gridThickness,
                    emph ? plateauColor : gridColor);
        }

        // axes
        AddLine(vh, new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMin), gridThickness * 2f, axisColor);
        AddLine(vh, new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), gridThickness * 2f, axisColor);

        // curve
        for (int i = 1; i < data.Count; i++)
            AddLine(vh, ToLocal(data[i - 1], r), ToLocal(data[i], r), lineThickness, lineColor);

        // live marker at the newest point
        if (data.Count > 0)
            AddDot(vh, ToLocal(data[data.Count - 1], r), lineThickness * 1.7f, markerColor);
    }

    /// <summary>
    /// Builds a thick segment as a quad offset by half the thickness along the perpendicular. From
    /// (0,0) to (10,0) at thickness 4, the corners are (0,-2), (0,2), (10,2) and (10,-2).
    /// Near-zero-length segments are skipped because they have no direction to normalize.
    /// </summary>
    private void AddLine(VertexHelper vh, Vector2 a, Vector2 b, float thick, Color col)
    {
        Vector2 dir = (b - a);

        if (dir.sqrMagnitude < 1e-6f) return;

        dir.Normalize();

        Vector2 n = new Vector2(-dir.y, dir.x) * (thick * 0.5f);

        int s = vh.currentVertCount;
        AddVert(vh, a - n, col);
        AddVert(vh, a + n, col);
        AddVert(vh, b + n, col);
        AddVert(vh, b - n, col);
        vh.AddTriangle(s, s + 1, s + 2);
        vh.AddTriangle(s, s + 2, s + 3);
    }

    /// <summary>
    /// Draws an axis-aligned square of side size centred on c. The marker uses 1.7 times the line
    /// thickness, which is 8.5 with the default of 5.
    /// </summary>
    private void AddDot(VertexHelper vh, Vector2 c, float size, Color col)
    {
        float h = size * 0.5f;

        int s = vh.currentVertCount;
        AddVert(vh, c + new Vector2(-h, -h), col);
        AddVert(vh, c + new Vector2(-h, h), col);
        AddVert(vh, c + new Vector2(h, h), col);
        AddVert(vh, c + new Vector2(h, -h), col);
        vh.AddTriangle(s, s + 1, s + 2);
        vh.AddTriangle(s, s + 2, s + 3);
    }

    private void AddVert(VertexHelper vh, Vector2 pos, Color col)
    {
        UIVertex v = UIVertex.simpleVert;
        v.color = col;
        v.position = pos;
        // Every vertex samples the texture's centre, so the drawn colour comes from the vertex
        // colour passed in.
        v.uv0 = new Vector4(0.5f, 0.5f, 0, 0);
        vh.AddVert(v);
    }

    // ---------------- Labels ----------------
    private void BuildLabels()
    {
        labelsBuilt = true;

        // Y axis (temperature)
        AddLabel(string.Format("{0:0}°C", maxTemp), new Vector2(0f, 1f), new Vector2(-6f, 0f),
                 new Vector2(1f, .5f), TextAlignmentOptions.Right);
        // The text and heights of the 100 °C and 0 °C labels are fixed from the data range at
        // build time. With -20 to 120, they sit at 120/140 ≈ 0.857 and 20/140 ≈ 0.143 of the
        // height.
        AddLabel("100°C", new Vector2(0f, (100 - minTemp) / (maxTemp - minTemp)), new Vector2(-6f, 0f),
                 new Vector2(1f, .5f), TextAlignmentOptions.Right);
        AddLabel("0°C", new Vector2(0f, (0 - minTemp) / (maxTemp - minTemp)), new Vector2(-6f, 0f),
                 new Vector2(1f, .5f), TextAlignmentOptions.Right);
        AddLabel(string.Format("{0:0}°C", minTemp), new Vector2(0f, 0f), new Vector2(-6f, 0f),
                 new Vector2(1f, .5f), TextAlignmentOptions.Right);

        // X axis (time)
        AddLabel("0s", new Vector2(0f, 0f), new Vector2(0f, -6f), new Vector2(.5f, 1f), TextAlignmentOptions.Center);
        AddLabel(string.Format("{0:0}s", maxTime / 2f), new Vector2(.5f, 0f), new Vector2(0f, -6f),
                 new Vector2(.5f, 1f), TextAlignmentOptions.Center);
        AddLabel(string.Format("{0:0}s", maxTime), new Vector2(1f, 0f), new Vector2(0f, -6f),
                 new Vector2(.5f, 1f), TextAlignmentOptions.Center);

        // Phase-change callouts on the plateaus
        TextMeshProUGUI f = AddLabel(meltLabel, new Vector2(.04f, (0 - minTemp) / (maxTemp - minTemp)),
                                     new Vector2(6f, 12f), new Vector2(0f, .5f), TextAlignmentOptions.Left);
        TextMeshProUGUI b = AddLabel(boilLabel, new Vector2(.04f, (100 - minTemp) / (maxTemp - minTemp)),
                                     new Vector2(6f, 12f), new Vector2(0f, .5f), TextAlignmentOptions.Left);
        f.color = plateauColor;
        b.color = plateauColor;
    }

    private TextMeshProUGUI AddLabel(string text, Vector2 norm, Vector2 off, Vector2 pivot, TextAlignmentOptions align)
    {
        GameObject go = new GameObject("lbl", typeof(RectTransform));
        go.transform.SetParent(transform, false);
        var t = go.AddComponent<TextMeshProUGUI>();

        if (labelFont) t.font = labelFont;

        t.fontSize = labelSize;
        t.alignment = align;
        t.text = text;
        t.color = new Color(0.85f, 0.9f, 0.96f);
        t.raycastTarget = false;
        t.enableWordWrapping = false;

        RectTransform rt = t.rectTransform;
        // Anchoring at the rect's bottom-left corner makes anchoredPosition an offset from the
        // plot's origin, which LayoutLabels relies on.
        rt.anchorMin = rt.anchorMax = new Vector2(0, 0);
        rt.pivot = pivot;
        rt.sizeDelta = new Vector2(200f, 24f);

        labels.Add(new Lbl { rt = rt, norm = norm, off = off });
        return t;
    }

    private void LayoutLabels()
    {
        Rect r = rectTransform.rect;

        foreach (var l in labels)
        {
            // With a 300 px tall rect, the 100 °C label at normalized y 0.857 goes to about 257 px
            // up, and its offset moves it 6 px left of the axis.
            l.rt.anchoredPosition = new Vector2(l.norm.x * r.width + l.off.x, l.norm.y * r.height + l.off.y);
        }
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        // Labels may not exist yet when this fires, hence the flag. The mesh is redrawn either way
        // because gridline positions depend on the rect size.
        if (labelsBuilt) LayoutLabels();
        SetVerticesDirty();
    }
}
