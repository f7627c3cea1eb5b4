/*
 * Runs an interactive P = F / A demonstration in which mass, force, pressure and shape dimensions
 * are edited through paired sliders and text fields, and the calc mode decides whether pressure,
 * force or area is solved from the rest. Start wires each slider/field pair through
 * SetupBidirectional into callbacks that store the value and call RecalculateUnknown.
 * RecalculateUnknown solves the unknown, writes it back through UpdateInputSafe and rebuilds the
 * worked-math text lines. The _isUpdatingUI flag is shared by these paths so that code writing to
 * a slider or field does not re-enter the callbacks. Every frame, Update recomputes area from the
 * stored dimensions and drives the 3D block, platform colour, gauge needle and panel pop scale
 * from the same fields.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System; 

public class PressureSim : MonoBehaviour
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
    public TMPro.TextMeshPro gaugeText;
    /// <summary>
    /// Upper end of the pressure slider and the value at which the gauge needle and platform colour
    /// saturate; larger pressures still compute but show as full red and -90°.
    /// </summary>
    public float maxPressureLimit = 500f; 

    [Header("--- UI Logic ---")]
    public TMP_Dropdown shapeDropdown;
    public TMP_Dropdown calcModeDropdown; // 0: Find P, 1: Find F, 2: Find Area
    public TextMeshProUGUI formulaText;   // Legacy single-line text (optional)
    public TextMeshProUGUI feedbackText;

    [Header("--- Derivation Math Lines (DYNAMIC) ---")]
    public ModeMathLines[] modeMath = new ModeMathLines[3];
    /// <summary>
    /// When false, Sup, Box and Frac fall back to plain forms such as "^2" and "[ ... ]" instead of
    /// TextMeshPro tags.
    /// </summary>
    public bool useRichText = true;

    [Serializable]
    public class MathLine
    {
        public string note;
        /// <summary>
        /// Receives one derived equation string; a null target is skipped on refresh.
        /// </summary>
        public TMP_Text target;
    }

    [Serializable]
    public class ModeMathLines
    {
        public GameObject panel;
        public string modeName = "Find P";
        /// <summary>
        /// Filled by position: line i gets the i-th string from the mode's builder, and surplus
        /// lines are blanked.
        /// </summary>
        public MathLine[] lines;
    }

    [Header("--- Sliders: Mass/Force ---")]
    public GameObject groupMassForce;
    public TMP_InputField inputMass;
    public Slider sliderMass;
    
    public TMP_InputField inputForce;
    public Slider sliderForce;

    [Header("--- Sliders: Dimensions (Area) ---")]
    public GameObject groupDim1; // Radius or Side
    public TextMeshProUGUI labelDim1;
    public TMP_InputField inputDim1;
    public Slider sliderDim1;

    public GameObject groupDim2; // Only for Rect
    public TextMeshProUGUI labelDim2;
    public TMP_InputField inputDim2;
    public Slider sliderDim2;
    
    public TextMeshProUGUI areaTextDisplay;
    
    [Header("--- Slider: Pressure ---")]
    public GameObject groupPressure;
    public TMP_InputField inputPressure;
    public Slider sliderPressure;

    // --- Core Physics State ---
    private float _m = 10f;
    private float _F = 98.1f;
    private float _P;
    private float _A = 1.0f;
    private float _d1 = 1.0f; // Radius for Cyl, Side/Length for Cube
    private float _d2 = 1.0f; // Width for Rect
    
    private const float _g = 9.81f;
    /// <summary>
    /// While set, the slider/field listeners and RecalculateUnknown return early, so a value pushed
    /// into a control by code does not start another solve.
    /// </summary>
    private bool _isUpdatingUI = false;

    // --- Math panel pop animation ---
    private float _popIntensity;
    private GameObject _activeMathPanel;

    void Start()
    {
        // 1. Setup Slider Ranges
        SetupSliderRange(sliderMass, 1, 200);
        SetupSliderRange(sliderForce, 10, 2000);
        SetupSliderRange(sliderDim1, 0.1f, 5f);
        SetupSliderRange(sliderDim2, 0.1f, 5f);
        // The pressure slider range follows maxPressureLimit, so changing that field also changes
        // how far the slider goes.
        SetupSliderRange(sliderPressure, 0, maxPressureLimit);

        // 2. Setup Dropdowns
        shapeDropdown.onValueChanged.AddListener(OnShapeChanged);
        calcModeDropdown.onValueChanged.AddListener(OnModeChanged);

        // 3. Setup Bidirectional Updates (F = mg logic)
        
        // Inputs
        SetupBidirectional(inputMass, sliderMass, (v) => {
            _m = v;
            _F = _m * _g;
            UpdateInputSafe(inputForce, sliderForce, _F);
            RecalculateUnknown();
        });

        SetupBidirectional(inputForce, sliderForce, (v) => {
            _F = v;
            // The inverse direction: a force of 490.5 N gives a mass of 50 kg.
            _m = _F / _g;
            UpdateInputSafe(inputMass, sliderMass, _m);
            RecalculateUnknown();
        });

        SetupBidirectional(inputDim1, sliderDim1, (v) => { _d1 = v; RecalculateUnknown(); });
        SetupBidirectional(inputDim2, sliderDim2, (v) => { _d2 = v; RecalculateUnknown(); });
        
        SetupBidirectional(inputPressure, sliderPressure, (v) => {
            _P = v;
            RecalculateUnknown();
        });

        // 4. Initial Run
        OnShapeChanged(0);
        OnModeChanged(0);
    }

    void Update()
    {
        // Area follows the stored dimensions each frame, so visuals and the area readout track
        // dimension edits even when no solve runs.
        CalculateAreaInternal();
        Update3DVisuals();
        UpdateMeter();
        UpdateMathPopAnimation();
    }

    void UpdateMathPopAnimation()
    {
        if (!_activeMathPanel) return;

        if (_popIntensity > 0.001f)
        {
            // Exponential decay: at 60 fps the lerp factor is about 0.25, so intensity goes 1,
            // 0.75, 0.56 and scale goes 1.06, 1.045, 1.034 until intensity drops below 0.001.
            _popIntensity = Mathf.Lerp(_popIntensity, 0f, Time.deltaTime * 15f);
            float s = 1f + _popIntensity * 0.06f;
            _activeMathPanel.transform.localScale = new Vector3(s, s, 1f);
            return;
        }

        // Once the pop fades, the scale snaps to exactly one, removing any lerp residue.
        _activeMathPanel.transform.localScale = Vector3.one;
    }

    void CalculateAreaInternal()
    {
        int shape = shapeDropdown.value;
        // Shape 0 is a square, 1 a rectangle and 2 a circle with _d1 as radius (r = 0.5 gives
        // about 0.785 m²); any other value leaves _A unchanged.
        switch (shape)
        {
            case 0: _A = _d1 * _d1; break;          // Square
            case 1: _A = _d1 * _d2; break;          // Rect
            case 2: _A = Mathf.PI * (_d1 * _d1); break; // Circle
        }

        if (areaTextDisplay) areaTextDisplay.text = $"Area: {_A:F2} m²";
    }

    void RecalculateUnknown()
    {
        if (_isUpdatingUI) return;
        CalculateAreaInternal();
        int mode = calcModeDropdown.value;

        switch (mode)
        {
            case 0: // Find Pressure
                // The 0.0001 m² floor avoids dividing by a near-zero area; below it, _P keeps its
                // last value and only the message changes.
                if (_A > 0.0001f)
                {
                    _P = _F / _A;
                    UpdateInputSafe(inputPressure, sliderPressure, _P);
                }
                
                if(feedbackText)
                    feedbackText.text = (_A > 0.0001f) 
                        ? $"Pressure (P) = {SciOrFix(_P, "Pa")}" 
                        : "Area is too small to calculate pressure.";
                break;

            case 1: // Find Force
                // Uses the pressure held from the pressure controls: 200 Pa on 0.5 m² gives 100 N
                // and a mass of about 10.19 kg.
                _F = _P * _A;
                _m = _F / _g;
                UpdateInputSafe(inputForce, sliderForce, _F);
                UpdateInputSafe(inputMass, sliderMass, _m);
                
                if(feedbackText)
                    feedbackText.text = $"Force (F) = {SciOrFix(_F, "N")}";
                break;

            case 2: // Find Area
                // With F = 98.1 N and P = 200 Pa, newA = 0.4905 m²; a square then gets side
                // √0.4905 ≈ 0.700 m and a circle radius √(0.4905/π) ≈ 0.395 m.
                if (_P > 0.001f)
                {
                    float newA = _F / _P;
                    _A = newA;

                    // Sync dimensions from Area
                    int shape = shapeDropdown.value;
                    if (shape == 0) // Square
                    {
                        _d1 = Mathf.Sqrt(newA);
                        UpdateInputSafe(inputDim1, sliderDim1, _d1);
                    }
                    else if (shape == 1) // Rect (Assume Square)
                    {
                        // Area alone cannot fix two sides, so both sides are set to √A.
                        _d1 = Mathf.Sqrt(newA);
                        _d2 = _d1;
                        UpdateInputSafe(inputDim1, sliderDim1, _d1);
                        UpdateInputSafe(inputDim2, sliderDim2, _d2);
                    }
                    else // Circle
                    {
                        _d1 = Mathf.Sqrt(newA / Mathf.PI);
                        UpdateInputSafe(inputDim1, sliderDim1, _d1);
                    }
                    
                    // _A is recomputed from the dimensions just stored, so the shown area is the
                    // one those dimensions imply.
                    CalculateAreaInternal(); // Update _A based on new dims
                    
                    if(feedbackText)
                        feedbackText.text = $"Area (A) = {SciOrFix(_A, "m²")}";
                }
                else
                {
                    if(feedbackText) feedbackText.text = "Pressure is too small to calculate area.";
                }
                break;
        }

        // Both text outputs are rebuilt after every solve, including when the solve was skipped
        // for too small an area or pressure.
        UpdateLegacyFormulaLine(mode);
        RefreshMathLines(mode);
    }

    void UpdateLegacyFormulaLine(int mode)
    {
        if (formulaText == null) return;
        string areaLine = GetAreaFormulaLine();
        switch (mode)
        {
            case 0:
                formulaText.text = $"{areaLine}\nP = F / A = {_F:F2} / {_A:F2} = {_P:F2} Pa";
                break;
            case 1:
                formulaText.text = $"{areaLine}\nF = P × A = {_P:F2} × {_A:F2} = {_F:F2} N\nm = F / g = {_F:F2} / {_g:F2} = {_m:F2} kg";
                break;
            case 2:
                formulaText.text = $"A = F / P = {_F:F2} / {_P:F2} = {_A:F2} m²\n{areaLine}";
                break;
        }
    }

    void RefreshMathLines(int mode)
    {
        // Only the panel whose index equals mode is activated; the others are hidden and their
        // scale reset so an unfinished pop does not persist.
        for (int m = 0; m < modeMath.Length; m++)
        {
            if (modeMath[m] == null || modeMath[m].panel == null) continue;
            bool on = (m == mode);
            modeMath[m].panel.SetActive(on);
            if (on) _activeMathPanel = modeMath[m].panel;
            else modeMath[m].panel.transform.localScale = Vector3.one;
        }

        _popIntensity = 1f;

        if (mode < 0 || mode >= modeMath.Length || modeMath[mode] == null) return;

        string[] values;
        switch (mode)
        {
            case 0: values = BuildPressureMath(); break;
            case 1: values = BuildForceMath(); break;
            case 2: values = BuildAreaMath(); break;
            // An unknown mode yields no strings, so every configured line is cleared.
            default: values = new string[0]; break;
        }

        var lines = modeMath[mode].lines;
        if (lines == null) return;
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i] == null || lines[i].target == null) continue;
            lines[i].target.text = i < values.Length ? values[i] : "";
        }
    }

    string[] BuildPressureMath()
    {
        // P is recomputed from F and A for the boxed result; below the area floor it shows 0.
        float p = (_A > 0.0001f) ? _F / _A : 0f;
        return new[]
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
            Box("P = " + Fix(p) + " Pa")
        };
    }

    string[] BuildForceMath()
    {
        // The force is derived here as P·A rather than read from _F, and the mass follows from it.
        float fCalc = _P * _A;
        float mCalc = fCalc / _g;
        return new[]
        {
            Eq("P = " + Fix(_P) + " Pa"),
            DimensionGivens(),
            Eq("g = " + Fix(_g) + " m/s" + Sup("2")),
            AreaSymbolic(),
            AreaSubstituted(),
            Frac("P", "F", "A"),
            Eq("P·A = (F/A)·A  " + Arrow() + "  F = P·A"),
            Eq("F = " + Fix(_P) + " Pa × " + Fix(_A) + " m" + Sup("2")),
            Eq("F = " + Fix(fCalc) + " N"),
            Eq("m = F/g = " + Fix(fCalc) + " / " + Fix(_g) + " = " + Fix(mCalc) + " kg"),
            Box("F = " + Fix(fCalc) + " N   (m ≈ " + Fix(mCalc) + " kg)")
        };
    }

    string[] BuildAreaMath()
    {
        // The raw F / P area is shown before the shape's dimension is solved; Max(0, …) keeps the
        // square roots defined if force is negative.
        float aCalc = (_P > 0.001f) ? _F / _P : 0f;
        int shape = shapeDropdown.value;
        string rearrangeA, solveDim;
        switch (shape)
        {
            case 0:
                rearrangeA = "Square: A = d" + Sup("2") + "  " + Arrow() + "  d = √A";
                solveDim = "d = √" + Fix(aCalc) + " = " + Fix(Mathf.Sqrt(Mathf.Max(0f, aCalc))) + " m";
                break;
            case 1:
                rearrangeA = "Rect (L = W): A = L·W  " + Arrow() + "  L = W = √A";
                solveDim = "L = W = √" + Fix(aCalc) + " = " + Fix(Mathf.Sqrt(Mathf.Max(0f, aCalc))) + " m";
                break;
            default:
                rearrangeA = "Circle: A = πr" + Sup("2") + "  " + Arrow() + "  r = √(A/π)";
                solveDim = "r = √(" + Fix(aCalc) + "/π) = " + Fix(Mathf.Sqrt(Mathf.Max(0f, aCalc) / Mathf.PI)) + " m";
                break;
        }

        return new[]
        {
            Eq("F = " + Fix(_F) + " N"),
            Eq("m = " + Fix(_m) + " kg"),
            Eq("P = " + Fix(_P) + " Pa"),
            Frac("P", "F", "A"),
            Eq("P·A = F  " + Arrow() + "  A = F/P"),
            FracVal("A", Fix(_F) + " N", Fix(_P) + " Pa"),
            Eq("A = " + Fix(aCalc) + " m" + Sup("2")),
            Eq(rearrangeA),
            Eq(solveDim),
            Box("A = " + Fix(aCalc) + " m" + Sup("2"))
        };
    }

    /// <summary>
    /// Shapes other than 0 or 1 fall through to the circle form, using _d1 as radius.
    /// </summary>
    string DimensionGivens()
    {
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
            case 0: return Eq("A = (" + Fix(_d1) + " m)" + Sup("2") + " = " + Fix(_A) + " m" + Sup("2"));
            case 1: return Eq("A = " + Fix(_d1) + " m × " + Fix(_d2) + " m = " + Fix(_A) + " m" + Sup("2"));
            default: return Eq("A = π · (" + Fix(_d1) + " m)" + Sup("2") + " = " + Fix(_A) + " m" + Sup("2"));
        }
    }

    /// <summary>
    /// Up to three decimals with trailing zeros dropped: 98.1 stays "98.1", 0.12345 becomes
    /// "0.123", and 10 becomes "10".
    /// </summary>
    static string Fix(float v) { return v.ToString("0.###"); }

    /// <summary>
    /// Identity wrapper; each equation string passes through unchanged.
    /// </summary>
    string Eq(string s) { return s; }

    string Sup(string s)
    {
        if (!useRichText) return "^" + s;
        return "<sup>" + s + "</sup>";
    }

    string Arrow() { return "⟹"; }

    string Frac(string lhs, string num, string den)
    {
        // The rich-text and plain variants differ only in the spaces around the slash.
        if (!useRichText)
            return lhs + " = " + num + " / " + den;
        return lhs + " = " + num + "/" + den;
    }

    string FracVal(string lhs, string num, string den)
    {
        return lhs + " = " + num + " / " + den;
    }

    string Box(string s)
    {
        if (!useRichText) return "[ " + s + " ]";
        // Emphatic box around the result line (TMP)
        return "<b>┃ " + s + " ┃</b>";
    }

    void Update3DVisuals()
    {
        int shape = shapeDropdown.value;
        bool isCyl = (shape == 2);
        // Uses the cylinder mesh for shape 2 and the cube mesh for any other shape.
        objMeshFilter.mesh = isCyl ? meshCylinder : meshCube; 
        
        //thickness based on mass (to convey mass physically)
        float h = Mathf.Clamp(_m * 0.05f, 0.2f, 10f);
        
        // Thickness h is 5% of the mass, clamped to 0.2..10: 10 kg gives 0.5, and 200 kg or more
        // gives 10.
        Vector3 scale = Vector3.one;
        if (shape == 0) scale = new Vector3(_d1, h, _d1);
        else if (shape == 1) scale = new Vector3(_d1, h, _d2);
        else scale = new Vector3(_d1 * 2f, h / 2f, _d1 * 2f); // Cyl diam
        
        physicsObject.localScale = scale;
        // The cylinder's y scale was halved, so doubling it back makes both branches yield h;
        // raising by h/2 puts the base at the parent's origin.
        float visualH = isCyl ? scale.y * 2 : scale.y;
        physicsObject.localPosition = new Vector3(0, visualH / 2f, 0);
        
        // Color Lerp: Green -> Red based on Pressure
        if(platformRenderer)
        {
            // Uses the same pressure ratio as the gauge: 250 Pa out of 500 gives an even green–red
            // mix.
            float t = Mathf.Clamp01(_P / maxPressureLimit);
            platformRenderer.material.color = Color.Lerp(Color.green, Color.red, t);
        }
    }
    
    void UpdateMeter()
    {
        if (gaugeNeedle == null) return;
        // Map 0-MaxPressure to Rotation +90 to -90 (Z-axis)
        float t = Mathf.Clamp01(_P / maxPressureLimit);
        // 0 Pa points the needle to +90° and maxPressureLimit to -90°; 250 of 500 gives 0°.
        gaugeNeedle.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(90f, -90f, t));
        
        if(gaugeText)
            gaugeText.text = $"{_P:F0} Pa"; 
    }

    void OnShapeChanged(int val)
    {
        // Only the rectangle uses a second dimension, so groupDim2 is shown for index 1 and hidden
        // otherwise.
        bool isRect = (val == 1);
        SetGroupInteractable(groupDim2, isRect);
        
        if (labelDim1) {
             if (val == 0) labelDim1.text = "Side Length, L (Meter)";
             else if (val == 1) { 
                 labelDim1.text = "Length"; 
                 if(labelDim2) labelDim2.text = "cÖ¯’"; 
             }
             else labelDim1.text = "Radius";
        }
        
        // Re-solves with the current mode so the unknown reflects the new area formula.
        RecalculateUnknown();
    }

    void OnModeChanged(int val)
    {
        // The guard covers the group switching and is released before the solve, since
        // RecalculateUnknown would otherwise return early.
        _isUpdatingUI = true;
        // All groups are shown first and then the one holding the mode's unknown is hidden, so no
        // input stays hidden from a previous mode.
        SetGroupInteractable(groupMassForce, true);
        SetGroupInteractable(groupPressure, true);
        SetGroupInteractable(groupDim1, true);
        
        switch(val)
        {
            case 0: // Find Pressure
                SetGroupInteractable(groupPressure, false);
                break;
            case 1: // Find Force
                SetGroupInteractable(groupMassForce, false);
                break;
            case 2: // Find Area
                SetGroupInteractable(groupDim1, false);
                SetGroupInteractable(groupDim2, false);
                break;
        }
        
        // Re-sync shape visibility
        if (val != 2) SetGroupInteractable(groupDim2, shapeDropdown.value == 1);
        
        _isUpdatingUI = false;
        RecalculateUnknown();
    }

    void SetGroupInteractable(GameObject group, bool state)
    {
        // Shows or hides the whole group through SetActive; a null group is ignored.
        if (group != null) group.SetActive(state);
    }

    // --- Slider/Input Sync Utilities ---

    void UpdateInputSafe(TMP_InputField input, Slider slider, float value)
    {
        // The guard makes the slider and field listeners ignore the writes below.
        _isUpdatingUI = true;
        
        // Safety: NaN/Inf check
        if (float.IsNaN(value) || float.IsInfinity(value)) value = 0;
        
        // Auto-expand slider range if value exceeds it
        if (slider && value > slider.maxValue) slider.maxValue = value * 1.5f;
        // Only the upper bound grows: a 2500 N force on the 2000 N slider raises the maximum to
        // 3750. Values below the minimum are clamped by the slider, while the field shows the raw
        // value to two decimals.
        if (slider) slider.value = value;
        
        if (input) input.text = value.ToString("F2");
        _isUpdatingUI = false;
    }

    static void SetupSliderRange(Slider s, float min, float max)
    {
        // A null slider is ignored, so an unwired control does not stop Start.
        if (s != null)
        {
            s.minValue = min;
            s.maxValue = max;
        }
    }

    void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
    {
        // Both controls must exist; otherwise the pair gets no listeners and its state field
        // changes only through solves.
        if (slider == null || input == null) return;

        slider.onValueChanged.AddListener((val) => {
            if (_isUpdatingUI) return;
            onValueChange(val);
            // The dragged value is mirrored into the field unless the user is typing in it.
            if (!input.isFocused) input.text = val.ToString("F2");
        });

        input.onValueChanged.AddListener((text) => {
            if (_isUpdatingUI) return;
            // Text that does not parse under the current culture, such as an empty field or a lone
            // minus sign, is ignored so partial typing keeps the values. A parsed value moves the
            // slider under the guard so the slider listener does not rerun the callback.
            if (float.TryParse(text, out float val))
            {
                onValueChange(val);
                _isUpdatingUI = true;
                slider.value = val; 
                _isUpdatingUI = false;
            }
        });
    }

    string GetAreaFormulaLine()
    {
        // Uses F2 throughout; an unknown shape index prints only the area.
        switch(shapeDropdown.value)
        {
            case 0: return $"A = d² = {_d1:F2}² = {_A:F2} m²";
            case 1: return $"A = L×W = {_d1:F2}×{_d2:F2} = {_A:F2} m²";
            case 2: return $"A = πr² = π×{_d1:F2}² = {_A:F2} m²";
            default: return $"A = {_A:F2} m²";
        }
    }

    /// <summary>Avoid absurd 0.##### readouts. Use scientific if magnitude is extreme.</summary>
    static string SciOrFix(float v, string unit)
    {
        float av = Mathf.Abs(v);
        // Zero is excluded and prints "0.00"; 2000000 Pa prints "2E+6 Pa", 0.0005 prints "5E-4",
        // and 1234567 prints "1.235E+6".
        if (av != 0f && (av >= 1e6f || av <= 1e-3f))
            return $"{v:0.###E+0} {unit}";
        return $"{v:F2} {unit}";
    }
}
