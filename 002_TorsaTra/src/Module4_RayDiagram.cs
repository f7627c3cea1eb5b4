using UnityEngine;
using UnityEngine.UI; 
using TMPro;
using TexDrawLib; // For rendering beautiful LaTeX formulas via TEXDraw

/// <summary>
/// Module 4: Interactive Ray Diagrams
/// Visualizes light ray optics for spherical mirrors, automatically deriving image parameters
/// using the mirror equation: 1/v + 1/u = 1/f.
/// </summary>
public class Module4_RayDiagram : MonoBehaviour
{
    [Header("--- Objects ---")]
    public Transform objectArrow;   // The arrow representing the object: AB
    public Transform imageArrow;    // The arrow representing the image: A'B'
    public Transform mirrorVisual;  // The visual scale of the mirror vertex: P
    public Transform focusPointVis; // Focus point F visual node
    public Transform centerPointVis;// Center of curvature C visual node

    [Header("--- Rays (LineRenderers) ---")]
    public LineRenderer rayParallel; // Ray 1: Parallel to principal axis
    public LineRenderer rayFocus;    // Ray 2: Passing through F (or extending to F)
    public LineRenderer rayCenter;   // Ray 3: Passing through C (reflects back on itself)

    [Header("--- UI ---")]
    public Slider sliderFocalLen;   // Focal length control slider (1 - 5) f
    public Slider sliderObjectDist; // Object distance control slider (1.5 - 10)
    public TMP_Dropdown mirrorType; // Dropdown: Concave index = 0, Convex index = 1

    [Header("--- Math Display ---")]
    public TEXDraw formulaDisplay;      // TEXDraw component to display the mirror equation
    public TextMeshProUGUI propertiesText; // Displays Real/Inverted or Virtual/Erect properties

    // Physics State Variables
    private float u, f, v, hi;  // u = Object Dist, f = Focal Len, v = Image Dist, hi = Image Height
    private float ho = 2f;      // Fixed Object Height (2 cm)

    void Start()
    {
        // Configure slider ranges
        SetupSlider(sliderFocalLen, 1f, 5f);
        SetupSlider(sliderObjectDist, 1.5f, 10f);
        
        // Attach event listeners to trigger recalculations when inputs change
        sliderFocalLen.onValueChanged.AddListener((val) => Recalculate());
        sliderObjectDist.onValueChanged.AddListener((val) => Recalculate());
        mirrorType.onValueChanged.AddListener((val) => Recalculate());
        
        Recalculate();
    }

    // Public setter method for object distance
    public void SetObjectDistance(float dist)
    {
        // Setting value fires onValueChanged, so Recalculate runs once there and once again below.
        sliderObjectDist.value = Mathf.Clamp(dist, 1.5f, 10f);
        Recalculate();
    }

    void Recalculate()
    {
        // 1. Read state configurations
        bool isConcave = (mirrorType.value == 0);
        float rawF = sliderFocalLen.value;
        float rawU = sliderObjectDist.value;

        // Object to the left of the vertex (negative u), and concave gives negative f.
        u = -rawU; // Standard Convention: Object distance u is always negative (left of vertex)
        f = isConcave ? -rawF : rawF; // Concave = Negative f, Convex = Positive f

        // 2. Optical calculations: 1/f = 1/v + 1/u  => v = f*u / (u-f)
        if (Mathf.Abs(u - f) < 0.01f) {
            v = 1000f; // Parallel rays converge at infinity
        } else {
            // Example: f = -2 and u = -6 give v = 12 / -4 = -3, so M = -0.5 and hi = -1, a real,
            // inverted, half-size image.
            v = (f * u) / (u - f);
        }
        
        // 3. Linear Magnification Calculations: M = -v/u = hi/ho
        float M = -v / u;
        hi = M * ho;

        // 4. Render scene objects
        UpdateScene(isConcave);
        UpdateMath();
    }

    void UpdateScene(bool isConcave)
    {
        // Object AB
        // Base sits on principal axis, positioned at x=u, height = ho/2
        objectArrow.localPosition = new Vector3(u, ho / 2f, 0);
        objectArrow.localScale = new Vector3(1, ho, 1);

        // Image A'B'
        // Base sits at x=v, height = |hi|/2. If hi < 0 (real image), it flips by 180 degrees.
        imageArrow.localPosition = new Vector3(v, hi / 2f, 0);
        imageArrow.localScale = new Vector3(1, Mathf.Abs(hi), 1);
        // A negative hi is drawn upside down at absolute height; localPosition y of hi/2 keeps it
        // centered below the axis.
        imageArrow.localRotation = hi < 0 ? Quaternion.Euler(0, 0, 180) : Quaternion.identity;

        // Dynamic visualization opacity for virtual images (semi-transparent)
        SetAlpha(imageArrow, v > 0 ? 0.5f : 1.0f);

        // Focus and Center node positions
        focusPointVis.localPosition = new Vector3(f, 0, 0);
        // C is placed at 2f, which is R under f = R/2.
        centerPointVis.localPosition = new Vector3(2f * f, 0, 0);

        // Flip mirror surface depending on curvature orientation
        mirrorVisual.localScale = new Vector3(isConcave ? 0.5f : -0.5f, 4, 1);

        // --- Update Ray Geometries ---
        Vector3 headTip = new Vector3(u, ho, 0); // Tip of object arrow head
        Vector3 hitVertex = new Vector3(0, ho, 0); // Ray 1 reflection vertex on mirror
        Vector3 imgTip = new Vector3(v, hi, 0);  // Tip of image arrow head

        // Ray 1: Incident parallel to principal axis -> Reflects through F (or extends from F for convex)
        rayParallel.SetPosition(0, headTip);
        rayParallel.SetPosition(1, hitVertex);
        // This third point is replaced right after by DrawRay on line 782, so only the DrawRay
        // result is shown.
        rayParallel.SetPosition(2, isConcave ? hitVertex + (new Vector3(f, 0, 0) - hitVertex).normalized * 15f : imgTip);

        // Dynamically draw intersecting extension lines to form image A'B' using ray tracing references
        DrawRay(rayParallel, headTip, new Vector3(0, ho, 0), imgTip);

        // Ray 2: Incident passes through Focus F (or heads for F on virtual extension) -> Reflects parallel
        DrawRay(rayFocus, headTip, new Vector3(0, hi, 0), imgTip);

        // Ray 3: Incident through Center of curvature C (u = R) -> Reflects straight back (along the normal)
        DrawRay(rayCenter, headTip, new Vector3(0,0,0), imgTip);
    }

    // Incident Point -> Reflection Vertex -> Reflected Path intersection
    void DrawRay(LineRenderer lr, Vector3 start, Vector3 mid, Vector3 end)
    {
        // The outgoing segment is aimed at the image tip (or directly away from it when the image
        // lies behind the mirror) and drawn 20 units past the mid point.
        Vector3 dir = end.x > 0 ? (mid - end).normalized : (end - mid).normalized;
        lr.SetPosition(0, start);
        lr.SetPosition(1, mid);
        lr.SetPosition(2, mid + dir * 20f);
    }

    void UpdateMath()
    {
        // Display LaTeX Mirror Equation using TexDrawLib tags (e.g. $ ... $)
        string latex = $@"$\frac1{{v}} + \frac1{{u}} = \frac1{{f}}$" + "\n" +
                       $@"$\frac1{{v}} + \frac1{{{u:F1}}} = \frac1{{{f:F1}}}$" + "\n" +
                       $@"$v = {v:F2} cm$";
        
        formulaDisplay.text = latex;

        // Display Image Properties
        string prop1 = v > 0 ? "Virtual & Erect" : "Real & Inverted";
        // A |hi| equal to ho (u = 2f) reads as "Diminished".
        string prop2 = Mathf.Abs(hi) > ho ? "Magnified" : "Diminished";
        propertiesText.text = $"{prop1}, {prop2}";
    }

    void SetAlpha(Transform t, float a)
    {
        SpriteRenderer sr = t.GetComponentInChildren<SpriteRenderer>();
        if (sr) {
            Color c = sr.color;
            c.a = a;
            sr.color = c;
        }
    }

    void SetupSlider(Slider s, float min, float max)
    {
        s.minValue = min;
        s.maxValue = max;
    }
}
