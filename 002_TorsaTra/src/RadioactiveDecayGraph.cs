/*
 * Builds a static plot of N = N0·e^(−λt) out of LineRenderer child objects and TextMesh labels,
 * then reveals the curve over time. Start fixes λ from halfLife, precomputes every curve point,
 * and creates the axes, ticks, optional grid and labels once. Update only changes how many of the
 * precomputed points the curve line shows. Time maps to x through timeScale and amount maps to y
 * through valueScale, both offset from origin.
 */
using UnityEngine;

///
/// Constructs a realistic exponential decay graph using LineRenderers.
/// Includes axes, ticks, grid lines, and labels.
/// Animates the curve drawing in Play mode.
///
public class RadioactiveDecayGraph : MonoBehaviour
{
    [Header("Decay Parameters")]
    public float initialAmount = 1.0f;
    public float halfLife = 5.0f;
    public float totalTime = 30.0f;
    public int samples = 200;

    [Header("Graph Layout")]
    public Vector3 origin = Vector3.zero;
    public float timeScale = 1f;       // units per second
    public float valueScale = 5f;      // units per unit of amount
    public float tickLength = 0.2f;
    public int timeTicks = 6;
    public int valueTicks = 5;
    public bool drawGrid = true;

    [Header("Appearance")]
    public Color axisColor = Color.white;
    public Color gridColor = new Color(1f, 1f, 1f, 0.2f);
    public Color tickColor = Color.gray;
    public Color curveColor = Color.green;
    public float lineWidth = 0.05f;
    public Font labelFont;             // optional (TextMesh font)

    [Header("Animation")]
    public bool animate = true;
    public float animationSpeed = 1f;

    // internal
    private LineRenderer curveLine;
    /// <summary>
    /// Decay constant ln 2 / halfLife; it is set in Start and read by GenerateCurvePoints.
    /// </summary>
    private float lambda;
    /// <summary>
    /// Animation clock scaled by animationSpeed; it keeps growing, but Update clamps its ratio to
    /// totalTime at 1.
    /// </summary>
    private float elapsed = 0f;
    private Vector3[] curvePoints;

    void Start()
    {
        // Mathf.Max keeps the divisor positive when halfLife is zero or negative. With halfLife 5,
        // λ ≈ 0.1386, so the amount halves by t = 5. This must run before GenerateCurvePoints,
        // which reads lambda.
        lambda = Mathf.Log(2f) / Mathf.Max(halfLife, 1e-6f);
        GenerateCurvePoints();
        DrawAxes();
        if (drawGrid) DrawGridLines();
        DrawAxisLabels();

        // Created after the axes with no points; Update fills it every frame.
        curveLine = CreateLineRenderer("DecayCurve", curveColor, lineWidth);
        curveLine.positionCount = 0;
    }

    void Update()
    {
        if (!animate)
        {
            // Without animation, the full precomputed curve is pushed every frame.
            curveLine.positionCount = samples;
            curveLine.SetPositions(curvePoints);
            return;
        }

        elapsed += Time.deltaTime * animationSpeed;
        float t = Mathf.Clamp01(elapsed / totalTime);
        int visibleCount = Mathf.FloorToInt(t * samples);
        // A floor of two points keeps a visible segment from the first frame. Example: totalTime
        // 30, animationSpeed 1 and elapsed 15 give t 0.5, which shows 100 of 200 samples.
        visibleCount = Mathf.Clamp(visibleCount, 2, samples);

        curveLine.positionCount = visibleCount;
        for (int i = 0; i < visibleCount; i++)
            curveLine.SetPosition(i, curvePoints[i]);
    }

    //
    // === Construction methods ===
    //

    void GenerateCurvePoints()
    {
        curvePoints = new Vector3[samples];
        for (int i = 0; i < samples; i++)
        {
            // Samples are spread evenly with both ends included: with samples 200 and totalTime
            // 30, i = 0 gives t = 0 and i = 199 gives t = 30.
            float t = (float)i / (samples - 1) * totalTime;
            float amount = initialAmount * Mathf.Exp(-lambda * t);
            float x = origin.x + (t * timeScale);
            float y = origin.y + (amount * valueScale);
            curvePoints[i] = new Vector3(x, y, origin.z);
        }
    }

    void DrawAxes()
    {
        // X Axis
        Vector3 xStart = origin;
        Vector3 xEnd = origin + new Vector3(totalTime * timeScale, 0, 0);
        var xAxis = CreateLineRenderer("XAxis", axisColor, lineWidth);
        xAxis.positionCount = 2;
        xAxis.SetPosition(0, xStart);
        xAxis.SetPosition(1, xEnd);

        // Y Axis
        Vector3 yStart = origin;
        Vector3 yEnd = origin + new Vector3(0, initialAmount * valueScale, 0);
        var yAxis = CreateLineRenderer("YAxis", axisColor, lineWidth);
        yAxis.positionCount = 2;
        yAxis.SetPosition(0, yStart);
        yAxis.SetPosition(1, yEnd);

        DrawXTicks();
        DrawYTicks();
    }

    void DrawXTicks()
    {
        // The inclusive bound draws timeTicks + 1 ticks. With 6 ticks over 30 s, the labels read
        // 0.0, 5.0 … 30.0 and sit 0.5 units below the axis.
        for (int i = 0; i <= timeTicks; i++)
        {
            float t = (float)i / timeTicks * totalTime;
            float x = origin.x + t * timeScale;
            Vector3 start = new Vector3(x, origin.y - tickLength * 0.5f, origin.z);
            Vector3 end = new Vector3(x, origin.y + tickLength * 0.5f, origin.z);
            CreateTickLine("TickX_" + i, start, end);
            CreateLabel($"{t:0.0}", new Vector3(x, origin.y - 0.5f, origin.z), 0.25f);
        }
    }

    void DrawYTicks()
    {
        for (int i = 0; i <= valueTicks; i++)
        {
            float value = (float)i / valueTicks * initialAmount;
            float y = origin.y + value * valueScale;
            Vector3 start = new Vector3(origin.x - tickLength * 0.5f, y, origin.z);
            Vector3 end = new Vector3(origin.x + tickLength * 0.5f, y, origin.z);
            CreateTickLine("TickY_" + i, start, end);
            // Tick values are fractions of initialAmount shown as percentages. With initialAmount
            // 1 and 5 ticks, the labels read 0%, 20% … 100% and sit 1 unit left of the axis.
            CreateLabel($"{value*100:0}% ", new Vector3(origin.x - 1f, y, origin.z), 0.25f);
        }
    }

    void DrawGridLines()
    {
        // Only interior lines are drawn and both ends are skipped: timeTicks 6 gives 5 vertical
        // lines, each spanning the full height of the y axis.
        for (int i = 1; i < timeTicks; i++)
        {
            float t = (float)i / timeTicks * totalTime;
            float x = origin.x + t * timeScale;
            Vector3 start = new Vector3(x, origin.y, origin.z);
            Vector3 end = new Vector3(x, origin.y + initialAmount * valueScale, origin.z);
            CreateLineRenderer($"GridX_{i}", gridColor, 0.01f, start, end);
        }

        // The same interior-only rule applies to the horizontal lines, each spanning the full
        // length of the x axis.
        for (int i = 1; i < valueTicks; i++)
        {
            float value = (float)i / valueTicks * initialAmount;
            float y = origin.y + value * valueScale;
            Vector3 start = new Vector3(origin.x, y, origin.z);
            Vector3 end = new Vector3(origin.x + totalTime * timeScale, y, origin.z);
            CreateLineRenderer($"GridY_{i}", gridColor, 0.01f, start, end);
        }
    }

    void DrawAxisLabels()
    {
        CreateLabel("Time →", origin + new Vector3(totalTime * timeScale * 0.5f, -1f, 0), 0.4f);
        // Sits 2.5 units left of origin at half of valueScale, which is the y-axis midpoint when
        // initialAmount is 1.
        CreateLabel("Remaining Atoms ↑", origin + new Vector3(-2.5f, valueScale * 0.5f, 0), 0.4f);
    }

    //
    // === Helpers ===
    //

    LineRenderer CreateLineRenderer(string name, Color color, float width)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = this.transform;
        LineRenderer lr = go.AddComponent<LineRenderer>();
        // Each line gets its own material instance from the Sprites/Default shader, so colours can
        // differ per line.
        lr.material = new Material(Shader.Find("Sprites/Default"));
        lr.startColor = lr.endColor = color;
        lr.widthMultiplier = width;
        // Positions are in world space, so points computed from origin are used as they are, not
        // offset by this object's transform.
        lr.useWorldSpace = true;
        return lr;
    }

    void CreateLineRenderer(string name, Color color, float width, Vector3 start, Vector3 end)
    {
        // Two-point segment used for the ticks and grid lines.
        LineRenderer lr = CreateLineRenderer(name, color, width);
        lr.positionCount = 2;
        lr.SetPosition(0, start);
        lr.SetPosition(1, end);
    }

    void CreateTickLine(string name, Vector3 start, Vector3 end)
    {
        CreateLineRenderer(name, tickColor, 0.025f, start, end);
    }

    void CreateLabel(string text, Vector3 position, float size)
    {
        GameObject labelObj = new GameObject("Label_" + text);
        labelObj.transform.parent = this.transform;
        labelObj.transform.position = position;
        TextMesh tm = labelObj.AddComponent<TextMesh>();
        tm.text = text;
        // fontSize fixes the glyph resolution, while characterSize, taken from size, scales the
        // label in the world.
        tm.fontSize = 48;
        tm.characterSize = size;
        tm.anchor = TextAnchor.MiddleCenter;
        tm.color = Color.white;
        if (labelFont) tm.font = labelFont;
    }
}
