/*
 * Runs an interactive pressure lesson built on P = F/A. A calc-mode dropdown picks whether
 * pressure, force or area is solved, and a shape dropdown picks square, rectangle or circle for
 * the area. Each slider/input pair writes into shared private fields through a callback, and every
 * change funnels into RecalculateUnknown. That method solves the chosen unknown, pushes results
 * back into the controls and rebuilds both derivation texts. A shared _isUpdatingUI flag keeps
 * those programmatic control writes from re-entering the callbacks, while Update redraws the 3D
 * object, platform colour and gauge every frame from the same fields.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PressureSim3 : MonoBehaviour
{
    [Header("--- Visualization Objects ---")]
    public Transform physicsObject;
    public Renderer platformRenderer;
    public MeshFilter objMeshFilter;

    [Header("--- Meshes ---")]
    public Mesh meshCube;
    public Mesh meshCylinder;

    [Header("--- Pressure Gauge ---")]
    public RectTransform gaugeNeedle;
    public TextMeshPro gaugeText;
    /// <summary>
    /// Full-scale value for the pressure slider's initial range, the gauge needle and the platform
    /// colour; pressures at or above it pin the needle and colour at their end points.
    /// </summary>
    public float maxPressureLimit = 500f;

    [Header("--- UI Logic ---")]
    public TMP_Dropdown shapeDropdown;
    public TMP_Dropdown calcModeDropdown;
    public TextMeshProUGUI formulaText;
    public TextMeshProUGUI feedbackText;

    [Header("--- Sliders: Mass/Force ---")]
    public GameObject groupMassForce;
    public TMP_InputField inputMass; public Slider sliderMass;
    public TMP_InputField inputForce; public Slider sliderForce;

    [Header("--- Sliders: Dimensions (Area) ---")]
    public GameObject groupDim1;
    public TextMeshProUGUI labelDim1; // Changes: Side, Radius, Length...
    public TMP_InputField inputDim1; public Slider sliderDim1;
    
    public GameObject groupDim2;
    public TextMeshProUGUI labelDim2; // Changes: Width...
    public TMP_InputField inputDim2; public Slider sliderDim2;

    public TextMeshProUGUI areaTextDisplay;

    [Header("--- Slider: Pressure ---")]
    public GameObject groupPressure;
    public TMP_InputField inputPressure; public Slider sliderPressure;

    // Variables
    private float _m = 10f, _F = 98.1f, _A = 1f, _P = 0f;
    /// <summary>
    /// _d1 is read as side (square), length (rectangle) or radius (circle); _d2 is only used as the
    /// rectangle's width.
    /// </summary>
    private float _d1 = 1f, _d2 = 1f; // d1/d2 are dynamic
    private const float _g = 9.81f;
    /// <summary>
    /// Raised while code writes to sliders or inputs, so their change listeners and
    /// RecalculateUnknown return early instead of looping back into each other.
    /// </summary>
    private bool _isUpdatingUI = false;

    // --- Derivation Math Lines (DYNAMIC) ---
    // Each mode (dropdown calcModeDropdown: 0=Find P, 1=Find F, 2=Find A) owns its own panel
    // with its own list of math lines. When the mode switches, the script:
    //   1) Hides every other mode's panel and shows THIS mode's panel.
    //   2) Writes the current equations into THIS mode's lines (computed from the current values).
    // Bangla labels are SEPARATE STATIC TMP on your canvas,
    // so the script never has to translate Bangla - it fills in the math between your set labels.
    [System.Serializable]
    public class MathLine
    {
        [Tooltip("Optional id to help you keep track in the Inspector. Not used by logic.")]
        public string note;
        [Tooltip("The dynamic math text component the script writes into. Assign your math/English font to THIS in the Inspector.")]
        public TMP_Text target;
    }

    [System.Serializable]
    public class ModeMathLines
    {
        public string modeName = "Find P";
        [Tooltip("Whole panel for this mode (shown only when this mode is active).")]
        public GameObject panel;
        [Tooltip("Math output lines, in the same order the script emits them.")]
        public MathLine[] lines;
    }

    [Header("--- Derivation Math Lines (DYNAMIC) ---")]
    [Tooltip("One entry per calc mode (index 0 = Find P, 1 = Find F, 2 = Find A). Each holds the math output components the script writes into. Bangla labels live as separate STATIC components in the scene.")]
    public ModeMathLines[] modeMath = new ModeMathLines[3];
    [Tooltip("If true, equations are rendered as TMP rich text (fractions as a/b, x² superscripts, etc). If false, plain ASCII math is written.")]
    public bool useRichText = true;

    /// <summary>
    /// Slider ranges are set before listeners are attached, and the two init calls come last so
    /// labels, interactable groups and the first solve happen without waiting for a dropdown event.
    /// </summary>
    void Start()
    {
        // 1. Setup Limits
        SetupSliderRange(sliderMass, 1f, 200f);
        SetupSliderRange(sliderForce, 10f, 2000f);
        SetupSliderRange(sliderDim1, 0.1f, 5f);
        SetupSliderRange(sliderDim2, 0.1f, 5f);
        SetupSliderRange(sliderPressure, 0f, maxPressureLimit);

        // 2. Setup Listeners
        shapeDropdown.onValueChanged.AddListener(OnShapeChanged);
        calcModeDropdown.onValueChanged.AddListener(OnModeChanged);

        // Mass and force stay coupled by F = m·g: moving mass to 20 kg sets force to 196.2 N in
        // the force controls, and a force change divides by g the other way, before the unknown is
        // re-solved.
        SetupBidirectional(inputMass, sliderMass, (v) => { _m = v; _F = _m * _g; UpdateInputSafe(inputForce, sliderForce, _F); RecalculateUnknown(); });
        SetupBidirectional(inputForce, sliderForce, (v) => { _F = v; _m = _F / _g; UpdateInputSafe(inputMass, sliderMass, _m); RecalculateUnknown(); });
        
        SetupBidirectional(inputDim1, sliderDim1, (v) => { _d1 = v; RecalculateUnknown(); });
        SetupBidirectional(inputDim2, sliderDim2, (v) => { _d2 = v; RecalculateUnknown(); });
        
        SetupBidirectional(inputPressure, sliderPressure, (v) => { _P = v; RecalculateUnknown(); });

        // 3. Init State
        OnShapeChanged(0); 
        OnModeChanged(0);
    }

    /// <summary>
    /// Area, visuals and gauge are refreshed every frame from the shared fields, whether or not any
    /// control changed.
    /// </summary>
    void Update()
    {
        CalculateAreaInternal();
        Update3DVisuals();
        UpdateMeter();
    }

    // ── MATH & LOGIC ──
    void CalculateAreaInternal()
    {
        // Shape index 0 is square, 1 rectangle, 2 circle; any other value leaves _A at its
        // previous value.
        int shape = shapeDropdown.value;
        switch (shape)
        {
            case 0: // Square -> A = d1 * d1
                _A = _d1 * _d1; break;
            case 1: // Rect -> A = d1 * d2
                _A = _d1 * _d2; break;
            case 2: // Circle -> A = pi * r^2 (d1 is r)
                _A = Mathf.PI * (_d1 * _d1); break;
        }
        if (areaTextDisplay) areaTextDisplay.text = $"Area: {_A:F2} m²";
    }

    void RecalculateUnknown()
    {
        // Returns at once while a control write is in progress, so the solve does not run in the
        // middle of an update.
        if (_isUpdatingUI) return;
        CalculateAreaInternal();

        int mode = calcModeDropdown.value;
        switch (mode)
        {
            case 0: // Find Pressure: P = F/A
                // Below 0.0001 m² the pressure is left unchanged rather than divided by a
                // near-zero area, and the feedback line reports the problem instead.
                if (_A > 0.0001f) {
                    _P = _F / _A;
                    UpdateInputSafe(inputPressure, sliderPressure, _P);
                }
                if (feedbackText) feedbackText.text = (_A > 0.0001f) ? $"Pressure (P) = {SciOrFix(_P, "Pa")}" : "Area is too small to calculate pressure.";
                break;

            case 1: // Find Force: F = P * A (and Mass F = mg)
                // Example: P = 100 Pa on 2 m² gives F = 200 N and m ≈ 20.39 kg, both written back
                // to their controls.
                _F = _P * _A;
                _m = _F / _g;
                UpdateInputSafe(inputForce, sliderForce, _F);
                UpdateInputSafe(inputMass, sliderMass, _m);
                if (feedbackText) feedbackText.text = $"Force (F) = {SciOrFix(_F, "N")}";
                break;
            case 2: // Find Area: A = F/P
                // Pressure must exceed 0.001 Pa; the solved area is then turned back into
                // dimensions for the current shape. Example: F = 98.1 N and P = 49.05 Pa give A =
                // 2 m², so a square side of about 1.414 m or a circle radius of about 0.798 m.
                if (_P > 0.001f) {
                    float calculatedArea = _F / _P;
                    _A = calculatedArea;
                    
                    int shape = shapeDropdown.value;
                    if (shape == 0) { // Square: Area = d1^2 -> d1 = sqrt(A)
                        _d1 = Mathf.Sqrt(calculatedArea);
                        UpdateInputSafe(inputDim1, sliderDim1, _d1);
                    } else if (shape == 1) { // Rect: Assume Square/Equal dims for calc, or could solve d1 if d2 known
                        // With only the area known, the rectangle is solved as a square, so length
                        // and width are both set to √A.
                        _d1 = Mathf.Sqrt(calculatedArea);
                        _d2 = _d1; // Making square for simplicity in "Find Area" without other known
                        UpdateInputSafe(inputDim1, sliderDim1, _d1);
                        UpdateInputSafe(inputDim2, sliderDim2, _d2);
                    } else { // Circle: Area = pi * r^2 -> r = sqrt(A/pi)
                        _d1 = Mathf.Sqrt(calculatedArea / Mathf.PI);
                        UpdateInputSafe(inputDim1, sliderDim1, _d1);
                    }
                    // Recomputes _A from the dimensions just written, keeping _A and the area text
                    // in line with the shape formula.
                    CalculateAreaInternal();
                    if (feedbackText) feedbackText.text = $"Area (A) = {SciOrFix(_A, "m²")}";
                } else {
                    if (feedbackText) feedbackText.text = "Pressure is too small to calculate area.";
                }
                break;
        }

        // Both text outputs are refreshed on every path, including the too-small cases, so they
        // always show the current field values.
        UpdateLegacyFormulaLine(mode);
        RefreshMathLines(mode);
    }

    // Back-compat: keep the old single FormulaText in sync (optional, harmless if unused).
    void UpdateLegacyFormulaLine(int mode)
    {
        // Values are shown with two decimals; in find-area mode the area line comes after A = F /
        // P, in the other modes it comes before the main equation.
        if (formulaText == null) return;
        string areaFormulaStr = GetAreaFormulaLine();
        switch (mode)
        {
            case 0:
                formulaText.text = string.Format("{0}\nP = F / A = {1:F2} / {2:F2} = {3:F2} Pa",
                    areaFormulaStr, _F, _A, _P);
                break;
            case 1:
                formulaText.text = string.Format("{0}\nF = P × A = {1:F2} × {2:F2} = {3:F2} N\nm = F / g = {4:F2} / {5:F2} = {6:F2} kg",
                    areaFormulaStr, _P, _A, _F, _F, _g, _m);
                break;
            case 2:
                formulaText.text = string.Format("A = F / P = {0:F2} / {1:F2} = {2:F2} m²\n{3}",
                    _F, _P, _A, areaFormulaStr);
                break;
        }
    }

    // ---------- Dynamic math panel: each mode owns and fills its own panel ----------
    void RefreshMathLines(int mode)
    {
        // 1) Visibility: show ONLY this mode's panel, hide all others.
        for (int i = 0; i < modeMath.Length; i++)
        {
            // Every assigned panel is toggled first, so among the assigned ones only the active
            // mode's panel stays visible.
            if (modeMath[i] != null && modeMath[i].panel != null)
                modeMath[i].panel.SetActive(i == mode);
        }

        // A mode outside the array or with a null entry stops here, after the panels were hidden.
        if (mode < 0 || mode >= modeMath.Length || modeMath[mode] == null) return;

        // 2) Compute this mode's equations with current values.
        string[] eqs;
        switch (mode)
        {
            case 0: eqs = BuildPressureMath(); break;
            case 1: eqs = BuildForceMath();    break;
            case 2: eqs = BuildAreaMath();     break;
            default: eqs = new string[0];      break;
        }

        // 3) Write into this mode's lines.
        MathLine[] refs = modeMath[mode].lines;
        if (refs == null) return;

        // Slots are filled by position: slot i gets equation i, and slots past the equation count
        // are cleared to an empty string; null slots or targets are skipped but still use up their
        // index.
        for (int i = 0; i < refs.Length; i++)
        {
            if (refs[i] == null || refs[i].target == null) continue;
            refs[i].target.text = (i < eqs.Length) ? eqs[i] : "";
        }

        // A count mismatch only logs a warning: 12 slots against the 10 pressure-mode equations
        // leaves the last two blank, while 8 slots drops the last two equations.
        if (refs.Length != eqs.Length)
        {
            Debug.LogWarning($"[PressureSim] Mode '{modeMath[mode].modeName}': "
                + $"{refs.Length} math line slots but {eqs.Length} equations emitted. "
                + "Add/remove MathLine slots so they match 1:1 with your Bangla labels.");
        }
    }

    // ---------- Equation builders (one per mode) ----------

    string[] BuildPressureMath()
    {
        // Pressure is recomputed from F/A rather than read from _P, and shows 0 when the area is
        // under 0.0001 m²; this mode emits 10 lines in a fixed order that the MathLine slots must
        // follow.
        float pNow = (_A > 0.0001f) ? (_F / _A) : 0f;
        return new string[]
        {
            Eq("F = " + Fix(_F) + " N"),
            Eq("m = " + Fix(_m) + " kg"),
            DimensionGivens(),
            Eq("g = " + Fix(_g) + " m/s" + Sup("2")),
            AreaSymbolic(),
            AreaSubstituted(),
            Eq("F = m·g = " + Fix(_m) + " × " + Fix(_g) + " = " + Fix(_m * _g) + " N"),
            Frac("P", "F", "A"),
            FracVal("P", Fix(_F) + " N", Fix(_A) + " m" + Sup("2")),
            Box("P = " + Fix(pNow) + " Pa"),
        };
    }

    string[] BuildForceMath()
    {
        // Force and mass are recomputed from P·A here rather than read from _F and _m; this mode
        // emits 11 lines.
        float fNow = _P * _A;
        float mNow = fNow / _g;
        return new string[]
        {
            Eq("P = " + Fix(_P) + " Pa"),
            DimensionGivens(),
            Eq("g = " + Fix(_g) + " m/s" + Sup("2")),
            AreaSymbolic(),
            AreaSubstituted(),
            Frac("P", "F", "A"),
            Eq("P·A = (F/A)·A  " + Arrow() + "  F = P·A"),
            Eq("F = " + Fix(_P) + " Pa × " + Fix(_A) + " m" + Sup("2")),
            Eq("F = " + Fix(fNow) + " N"),
            Eq("m = F/g = " + Fix(fNow) + " / " + Fix(_g) + " = " + Fix(mNow) + " kg"),
            Box("F = " + Fix(fNow) + " N   (m ≈ " + Fix(mNow) + " kg)"),
        };
    }

    string[] BuildAreaMath()
    {
        // Area uses F/P, with 0 as the fallback at or below 0.001 Pa, and the square roots clamp
        // the area to at least 0. This mode emits 10 lines, the last three depending on the shape.
        float aNow = (_P > 0.001f) ? (_F / _P) : 0f;
        int shape = shapeDropdown.value;
        string eq1;
        string eq2;
        switch (shape)
        {
            case 0:
                eq1 = "Square: A = d" + Sup("2") + "  " + Arrow() + "  d = √A";
                eq2 = "d = √" + Fix(aNow) + " = " + Fix(Mathf.Sqrt(Mathf.Max(0f, aNow))) + " m";
                break;
            case 1:
                eq1 = "Rect (L = W): A = L·W  " + Arrow() + "  L = W = √A";
                eq2 = "L = W = √" + Fix(aNow) + " = " + Fix(Mathf.Sqrt(Mathf.Max(0f, aNow))) + " m";
                break;
            default:
                eq1 = "Circle: A = πr" + Sup("2") + "  " + Arrow() + "  r = √(A/π)";
                eq2 = "r = √(" + Fix(aNow) + "/π) = " + Fix(Mathf.Sqrt(Mathf.Max(0f, aNow) / Mathf.PI)) + " m";
                break;
        }

        return new string[]
        {
            Eq("F = " + Fix(_F) + " N"),
            Eq("m = " + Fix(_m) + " kg"),
            Eq("P = " + Fix(_P) + " Pa"),
            Frac("P", "F", "A"),
            Eq("P·A = F  " + Arrow() + "  A = F/P"),
            FracVal("A", Fix(_F) + " N", Fix(_P) + " Pa"),
            Eq("A = " + Fix(aNow) + " m" + Sup("2")),
            Eq(eq1),
            Eq(eq2),
            Box("A = " + Fix(aNow) + " m" + Sup("2")),
        };
    }

    // ---------- Math-building helpers (one place to tweak notation) ----------

    string DimensionGivens()
    {
        // Each shape helper switches the same way: 0 square, 1 rectangle, and any other value is
        // treated as a circle.
        switch (shapeDropdown.value)
        {
            case 0: return Eq("d = " + Fix(_d1) + " m");
            case 1: return Eq("L = " + Fix(_d1) + " m,  W = " + Fix(_d2) + " m");
            default: return Eq("r = " + Fix(_d1) + " m");
        }
    }

    string AreaSymbolic()
    {
        switch (shapeDropdown.value)
        {
            case 0: return Eq("A = d" + Sup("2"));
            case 1: return Eq("A = L · W");
            default: return Eq("A = πr" + Sup("2"));
        }
    }

    string AreaSubstituted()
    {
        switch (shapeDropdown.value)
        {
            // Substitutes the current _d1/_d2 and the last computed _A: a 1.5 m square shows A =
            // (1.5 m)² = 2.25 m², written with ^2 when rich text is off.
            case 0: return Eq("A = (" + Fix(_d1) + " m)" + Sup("2") + " = " + Fix(_A) + " m" + Sup("2"));
            case 1: return Eq("A = " + Fix(_d1) + " m × " + Fix(_d2) + " m = " + Fix(_A) + " m" + Sup("2"));
            default: return Eq("A = π · (" + Fix(_d1) + " m)" + Sup("2") + " = " + Fix(_A) + " m" + Sup("2"));
        }
    }

    /// <summary>
    /// Prints up to three decimals and drops trailing zeros: 98.1f prints 98.1, 1.41421f prints
    /// 1.414 and 2f prints 2.
    /// </summary>
    static string Fix(float v) { return v.ToString("0.###"); }

    // Identity-with-notation wrapper. Right now it just hands the string back, but having it
    // as a single place means if you later decide to wrap each Bangla label (e.g. make some
    // bold) or color the formulas, you only need to edit this method.
    string Eq(string s) { return s; }

    string Sup(string s)
    {
        // Plain mode writes a caret, so m² becomes m^2; rich mode uses TMP's sup tag.
        if (!useRichText) return "^" + s;
        return "<sup>" + s + "</sup>";
    }

    string Arrow() { return "⟹"; }

    string Frac(string lhs, string num, string den)
    {
        // The rich and plain forms differ only in the spacing around the slash.
        if (!useRichText) return lhs + " = " + num + " / " + den;
        return lhs + " = " + num + "/" + den;  // Plain "/" stands in for the formal fraction bar
    }

    string FracVal(string lhs, string num, string den)
    {
        // Unlike Frac, ignores useRichText and always puts spaces around the slash.
        return lhs + " = " + num + " / " + den;
    }

    string Box(string s)
    {
        // Marks the final result with square brackets in plain mode, or in bold between vertical
        // bars in rich mode.
        if (!useRichText) return "[ " + s + " ]";
        return "<b>┃ " + s + " ┃</b>";
    }

    void Update3DVisuals()
    {
        int shape = shapeDropdown.value;
        bool isCyl = (shape == 2);
        // Circle uses the cylinder mesh; square and rectangle share the cube mesh, scaled per
        // axis.
        objMeshFilter.mesh = isCyl ? meshCylinder : meshCube;
        // Height grows by 0.05 per kg, clamped to 0.2–10: 10 kg gives 0.5, and 2 kg hits the 0.2
        // floor.
        float h = Mathf.Clamp(_m * 0.05f, 0.2f, 10f);
        Vector3 s = Vector3.one;
        if (shape == 0) s = new Vector3(_d1, h, _d1);
        else if (shape == 1) s = new Vector3(_d1, h, _d2);
        else { float d = _d1 * 2; s = new Vector3(d, h/2, d); }
        physicsObject.localScale = s;
        // The cylinder's y scale is halved and its size doubled back here, so both kinds end at
        // local y = h/2, which is 0.25 for 10 kg.
        float size = isCyl ? s.y*2 : s.y;
        physicsObject.localPosition = new Vector3(0, size/2, 0);
        
        if (platformRenderer) {
            // Colour runs from green at 0 Pa to red at maxPressureLimit and is clamped, so higher
            // pressures stay red.
            float r = Mathf.Clamp01(_P / maxPressureLimit);
            platformRenderer.material.color = Color.Lerp(Color.green, Color.red, r);        }
    }

    void UpdateMeter()
    {
        if (gaugeNeedle == null) return;
        float r = Mathf.Clamp01(_P / maxPressureLimit);
        // The needle maps 0 Pa to +90° and maxPressureLimit to −90°; 250 Pa with the default 500
        // limit gives 0°.
        gaugeNeedle.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(90, -90, r));
        if (gaugeText) gaugeText.text = string.Format("{0:F0} Pa", _P);
    }

    // ── UI HELPERS ──

    void OnShapeChanged(int val)
    {
        // Only the rectangle (1) has a second dimension, so the width group is enabled only for
        // it.
        bool hasDim2 = (val == 1);
        SetGroupInteractable(groupDim2, hasDim2);
        if (labelDim1)
        {
            if (val == 0) labelDim1.text = "Side Length, L (Meter)";
            else if (val == 1) { labelDim1.text = "Length"; if(labelDim2) labelDim2.text="Width"; }
            else labelDim1.text = "Radius";
        }
        RecalculateUnknown();
    }

    void OnModeChanged(int val)
    {
        // The guard is raised while groups are toggled and cleared before the final re-solve, so
        // RecalculateUnknown runs once at the end.
        _isUpdatingUI = true;
        // Default enabled
        SetGroupInteractable(groupMassForce, true);
        SetGroupInteractable(groupPressure, true);
        SetGroupInteractable(groupDim1, true);

        // Disable the inputs of the quantity being solved for
        switch (val)
        {
            case 0: // Find Pressure (P) -> disable P
                SetGroupInteractable(groupPressure, false);
                break;
            case 1: // Find Force (F) -> disable F (Mass)
                SetGroupInteractable(groupMassForce, false);
                break;
            // Both dimension groups are disabled because the dimensions become outputs here; in
            // the other modes the width group is re-enabled afterwards only for rectangles.
            case 2: // Find Area (A) -> disable Area (Dims)
                SetGroupInteractable(groupDim1, false);
                SetGroupInteractable(groupDim2, false);
                break;
        }
        
        // If we disabled Dim1, Dim2 logic should follow or stay consistent with shape
        if (val != 2) SetGroupInteractable(groupDim2, shapeDropdown.value == 1);

        _isUpdatingUI = false;
        RecalculateUnknown();
    }

    void SetGroupInteractable(GameObject group, bool state)
    {
        // A null group is ignored, a missing CanvasGroup is added on first use, and a disabled
        // group is drawn at half opacity.
        if (!group) return;
        // Dim the group visually, not just block input, for better UX
        var cg = group.GetComponent<CanvasGroup>();
        if (!cg) cg = group.AddComponent<CanvasGroup>();
        cg.interactable = state;
        cg.alpha = state ? 1f : 0.5f; // Visual feedback
    }

    void UpdateInputSafe(TMP_InputField input, Slider slider, float value)
    {
        // Raises the guard so the listeners from SetupBidirectional ignore this write, then lowers
        // it at the end whatever its earlier state.
        _isUpdatingUI = true;
        // NaN or infinite results, such as those from dividing by zero, are shown as 0.
        if (float.IsNaN(value) || float.IsInfinity(value)) value = 0;
        
        // Auto expand slider max if needed
        if (slider && value > slider.maxValue) slider.maxValue = value * 1.5f;
        
        // A value above the slider maximum first raises the maximum to 1.5 times the value, so 800
        // on a 500-max slider lifts it to 1200 and the slider does not clamp the value down.
        if (slider) slider.value = value;
        if (input) input.text = value.ToString("F2");
        _isUpdatingUI = false;
    }

    /// <summary>
    /// Null sliders are skipped.
    /// </summary>
    static void SetupSliderRange(Slider s, float min, float max) { if(s) { s.minValue=min; s.maxValue=max; } }

    void SetupBidirectional(TMP_InputField input, Slider slider, System.Action<float> onValueChange)
    {
        if(!slider || !input) return;
        // A slider change calls the callback and mirrors two-decimal text into the field, except
        // while the field has focus, so typing is not overwritten.
        slider.onValueChanged.AddListener(val => { if(!_isUpdatingUI) { onValueChange(val); if(!input.isFocused) input.text = val.ToString("F2");} });
        // Text that does not parse as a float is ignored; a parsed value calls the callback and
        // then moves the slider.
        input.onValueChanged.AddListener(text => { if(!_isUpdatingUI && float.TryParse(text, out float v)) { onValueChange(v); slider.value = v; } });
    }
    
    string GetAreaFormulaLine()
    {
        // Uses two decimals and ² symbols whatever useRichText says; an unknown shape shows only
        // the area.
        switch (shapeDropdown.value)
        {
            case 0: return $"A = d² = {_d1:F2}² = {_A:F2} m²";
            case 1: return $"A = L×W = {_d1:F2}×{_d2:F2} = {_A:F2} m²";
            case 2: return $"A = πr² = π×{_d1:F2}² = {_A:F2} m²";
            default: return $"A = {_A:F2} m²";
        }
    }

    static string SciOrFix(float v, string unit)
    {
        // Magnitudes of at least 1,000,000 or at most 0.001 switch to scientific notation, so
        // 2500000 prints 2.5E+6; exactly 0 stays fixed as 0.00.
        float a = Mathf.Abs(v);
        // Use scientific notation for very large/small values
        if (a != 0f && (a >= 1000000f || a <= 0.001f))
            return $"{v:0.###E+0} {unit}";
        return $"{v:F2} {unit}"; // Normal fixed point
    }
}
