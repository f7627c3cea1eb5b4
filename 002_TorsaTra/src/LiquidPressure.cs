/*
 * Simulates hydrostatic pressure in a square or cylindrical jar and lets the user solve P = ρgh
 * for pressure, liquid height or density, whichever the dropdown picks. Slider and text-field
 * pairs are bound by BindSliderInput and write into the private fields. CalculatePhysics then
 * solves for the chosen output, writes the result back through UpdateInputSafe and rebuilds the
 * two TeX breakdown panels. UpdateGeometry resizes the jar and liquid and sets _calculatedArea,
 * which the physics and panels read, so geometry has to be refreshed before physics whenever
 * width, shape or height changes. Holding the pour or drain button changes the liquid height a
 * little each frame in Update. The _isUpdatingUI flag keeps writes made by the code from
 * re-entering the change listeners.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TexDrawLib;
using System.Text;

public class LiquidPressure : MonoBehaviour
{
    [Header("--- Anchors ---")]
    public Transform spawnAnchor;
    public Transform pourOrigin;

    [Header("--- Jar Objects ---")]
    public Transform jarRectParent;
    public Transform jarCylParent;

    [Header("--- Liquid Visuals ---")]
    public Transform liquidVisual;
    public MeshFilter liquidMeshFilter;
    public Renderer liquidRenderer;
    public Mesh meshCube;
    public Mesh meshCylinder;

    // Dimensions
    private float _dimWidth = 1.0f;
    /// <summary>
    /// _dimWidth is the side of the square base or the diameter of the cylinder; both values hold
    /// until the width or height slider first fires.
    /// </summary>
    private float _jarHeight = 3.0f;

    [Header("--- Indicators ---")]
    public Transform waterLevelIndicator;
    public TextMeshPro textIndicator;
    [Header("--- Animation ---")]
    public LineRenderer pourStream;
    public GameObject waterPourSpriteObj;
    [Header("--- 3D Labels ---")]
    public TextMeshPro area3DText;
    [Header("--- UI: Controls ---")]
    public Button btnRect;
    public Button btnCyl;
    public Button btnPour;
    public Button btnDrain;

    [Header("--- UI: Dimensions ---")]
    public Slider sliderWidth;
    public Slider sliderHeight;
    public TextMeshProUGUI dimValueText;

    [Header("--- UI: Physics Inputs ---")]
    public TMP_Dropdown calcModeDropdown;

    [Header("--- Sliders (Inputs/Outputs) ---")]
    public Slider sliderDensity;
    public TMP_InputField inputDensity;
    public Slider sliderLiquidHeight;
    public TMP_InputField inputLiquidHeight;
    public Slider sliderPressure;
    public TMP_InputField inputPressure;

    // Physics & Math
    private int _currentShape;
    /// <summary>
    /// Units are kg/m³ for density, metres for liquid height (kept within 0.._jarHeight) and
    /// pascals for pressure.
    /// </summary>
    private float _density = 1000f;
    private float _liquidH;
    private float _pressure;
    private const float _g = 9.81f;

    // Intermediate Calculations
    private float _calculatedArea;
    private float _calculatedMass;
    private float _calculatedForce;
    private StringBuilder _mathSb = new StringBuilder();
    /// <summary>
    /// Set around writes made by the code so the listeners added in BindSliderInput return early
    /// instead of feeding values back into the model.
    /// </summary>
    private bool _isUpdatingUI = false;

    [Header("--- TEXDraw Math Panels (Split into 2) ---")]
    public TEXDraw texPanelPart1;
    public TEXDraw texPanelPart2;

    [Header("--- Hold Pour/Drain Settings ---")]
    public float pourRateMetersPerSecond = 0.8f;
    public float drainRateMetersPerSecond = 0.8f;

    public Color colorLowDensity = new Color(0.4f, 0.8f, 1f, 0.8f);
    public Color colorHighDensity = new Color(0.1f, 0.1f, 0.6f, 0.9f);
    /// <summary>
    /// The liquid's bottom sits this far above spawnAnchor, both in UpdateGeometry and at the end
    /// point of the pour stream.
    /// </summary>
    private const float GLASS_THICKNESS = 0.05f;
    /// <summary>
    /// Each pointer-down handler clears the other flag, so pouring and draining never run in the
    /// same frame.
    /// </summary>
    private bool _holdPour = false;
    private bool _holdDrain = false;

    /// <summary>
    /// Starts continuous filling, which Update applies each frame until OnPourPointerUp.
    /// </summary>
    public void OnPourPointerDown()
    {
        _holdPour = true;
        _holdDrain = false;
        StartHoldFx(true);
    }

    public void OnPourPointerUp()
    {
        _holdPour = false;
        StopHoldFx();
    }

    public void OnDrainPointerDown()
    {
        _holdDrain = true;
        _holdPour = false;
        // Passing false shows no effect, since StartHoldFx only enables visuals for filling.
        StartHoldFx(false);
    }

    public void OnDrainPointerUp()
    {
        _holdDrain = false;
        StopHoldFx();
    }

    void Start()
    {
        if (spawnAnchor == null) spawnAnchor = transform;

        // Ranges are set before any listener is added; the density range also bounds the colour
        // mapping and the solved density.
        SetupSlider(sliderWidth, 0.5f, 3.0f);
        SetupSlider(sliderHeight, 1.0f, 5.0f);
        SetupSlider(sliderDensity, 500f, 2000f);
        SetupSlider(sliderLiquidHeight, 0f, 5.0f);
        SetupSlider(sliderPressure, 0f, 100000f);

        if (pourStream) pourStream.enabled = false;
        if (waterPourSpriteObj) waterPourSpriteObj.SetActive(false);

        btnRect.onClick.AddListener(() => SetShape(0));
        btnCyl.onClick.AddListener(() => SetShape(1));

        sliderWidth.onValueChanged.AddListener(v => { _dimWidth = v; UpdateGeometry(); CalculatePhysics(); });
        sliderHeight.onValueChanged.AddListener(v => { 
            _jarHeight = v; 
            // Keeps the height slider from going above the jar; UpdateInputSafe can later raise
            // this max again when a computed height exceeds it.
            sliderLiquidHeight.maxValue = _jarHeight;
            UpdateGeometry(); 
            CalculatePhysics(); 
        });

        BindSliderInput(sliderDensity, inputDensity, v => {
            // In the solved-for mode this control is read-only (see UpdateUIState), and this
            // return also drops any change that still arrives.
            if (calcModeDropdown.value == 2) return; // Ignore if we are calculating Density
            _density = v; 
            UpdateLiquidColor();
            CalculatePhysics(); 
        });

        BindSliderInput(sliderLiquidHeight, inputLiquidHeight, v => { 
            if (calcModeDropdown.value == 1) return; // Ignore if we are calculating Liquid Height
            // Typed or slid heights above the jar are cut down, e.g. 4.2 in a 3 m jar becomes 3.
            _liquidH = Mathf.Clamp(v, 0, _jarHeight); 
            UpdateGeometry(); 
            CalculatePhysics(); 
        }, "F2");
        
        BindSliderInput(sliderPressure, inputPressure, v => { 
            if (calcModeDropdown.value == 0) return; // Ignore if we are calculating Pressure
            _pressure = v; 
            CalculatePhysics(); 
        });

        // Changing mode switches which controls are read-only and immediately recomputes the new
        // output from the other two values.
        calcModeDropdown.onValueChanged.AddListener(v => { 
            UpdateUIState();
            CalculatePhysics(); 
        });

        // SetShape already runs geometry and physics; they run again after the height is forced to
        // zero and the UI state is applied.
        SetShape(0);
        _liquidH = 0; 
        UpdateUIState();
        UpdateGeometry();
        CalculatePhysics();
    }

    void Update()
    {
        if (area3DText && spawnAnchor)
        {
            var p = spawnAnchor.position;
            // Keeps the area label 0.6 m beyond the jar's right wall, e.g. width 2 puts it 1.6 m
            // right of the anchor.
            p.x += (_dimWidth / 2) + 0.6f;
            p.y += 0.2f;
            area3DText.transform.position = p;
            area3DText.text = $"Area (A)\n{_calculatedArea:F2} m²";
        }

        if (_holdPour || _holdDrain)
        {
            // At 0.8 m/s and 60 fps this adds about 0.013 m per frame, so filling a 3 m jar from
            // empty takes 3.75 s.
            if (_holdPour) _liquidH += pourRateMetersPerSecond * Time.deltaTime;
            else _liquidH -= drainRateMetersPerSecond * Time.deltaTime;

            _liquidH = Mathf.Clamp(_liquidH, 0, _jarHeight);
            UpdateGeometry();
            // The new height is pushed to the UI without firing listeners; then physics recomputes
            // the output for the current mode.
            UpdateInputSafe(inputLiquidHeight, sliderLiquidHeight, _liquidH, "F2");
            CalculatePhysics();

            if (_holdPour && pourStream && pourOrigin)
            {
                pourStream.SetPosition(0, pourOrigin.position);
                // The stream ends at the current liquid surface, so it shortens as the jar fills.
                float surface = spawnAnchor.position.y + GLASS_THICKNESS + _liquidH;
                pourStream.SetPosition(1, new Vector3(spawnAnchor.position.x, surface, spawnAnchor.position.z));
            }
        }
    }

    void UpdateGeometry()
    {
        if (jarRectParent) jarRectParent.gameObject.SetActive(_currentShape == 0);
        if (jarCylParent) jarCylParent.gameObject.SetActive(_currentShape == 1);

        var anchorPos = spawnAnchor.position;
        // The jar parent is centred half its height above the anchor so that its bottom rests on
        // the anchor.
        anchorPos.y += _jarHeight / 2;

        if (_currentShape == 0) // Rectangular / Square
        {
            // Square base, e.g. width 2 gives 4 m².
            _calculatedArea = _dimWidth * _dimWidth;
            jarRectParent.localScale = new Vector3(_dimWidth, _jarHeight, _dimWidth);
            jarRectParent.position = anchorPos;
            liquidMeshFilter.mesh = meshCube;
        }
        else // Cylinder
        {
            float r = _dimWidth / 2f;
            // Width acts as the diameter, e.g. width 2 gives r = 1 and an area of about 3.1416 m².
            _calculatedArea = Mathf.PI * r * r;
            // The Y scale is half the rectangular case; Unity's built-in cylinder is two units
            // tall, so with that mesh the height still comes out as _jarHeight.
            jarCylParent.localScale = new Vector3(_dimWidth, _jarHeight / 2f, _dimWidth);
            jarCylParent.position = anchorPos;
            liquidMeshFilter.mesh = meshCylinder;
        }

        // The liquid is drawn at 90% of the width so it sits inside the walls; this is visual
        // only, since the area still uses the full width.
        float innerWidth = _dimWidth * 0.9f;
        // The mesh is centred, so its centre goes half the liquid height above the glass bottom,
        // e.g. h = 1 gives 0.55 above the anchor.
        float liquidCenterY = GLASS_THICKNESS + (_liquidH / 2);

        var liquidPos = spawnAnchor.position;
        liquidPos.y += liquidCenterY;

        if (_currentShape == 0)
            liquidVisual.localScale = new Vector3(innerWidth, _liquidH, innerWidth);
        else
            liquidVisual.localScale = new Vector3(innerWidth, _liquidH / 2f, innerWidth);

        liquidVisual.position = liquidPos;

        if (waterLevelIndicator)
        {
            float surfaceY = spawnAnchor.position.y + GLASS_THICKNESS + _liquidH;
            float offsetX = spawnAnchor.position.x + (_dimWidth / 2) + 0.2f;
            waterLevelIndicator.position = new Vector3(offsetX, surfaceY, spawnAnchor.position.z);
        }

        if (textIndicator)
        {
            // Converts m³ to litres, e.g. 4 m² × 0.5 m = 2 m³, shown as "2000 L".
            float volumeL = _calculatedArea * _liquidH * 1000f;
            textIndicator.text = $"{volumeL:F0} L\n({_liquidH:F2}m)";
        }

        dimValueText.text = $"Width: {_dimWidth:F1}m | Jar H: {_jarHeight:F1}m";
    }

    void UpdateLiquidColor()
    {
        if (liquidRenderer)
        {
            // Maps the density range to 0..1, e.g. 1250 gives 0.5; values outside the range clamp
            // to the end colours.
            float ratio = Mathf.InverseLerp(500f, 2000f, _density);
            liquidRenderer.material.color = Color.Lerp(colorLowDensity, colorHighDensity, ratio);
        }
    }

    void CalculatePhysics()
    {
        int mode = calcModeDropdown.value;

        if (mode == 0) // Calc Pressure: P = ρ * g * h
        {
            _pressure = _density * _g * _liquidH;
            UpdateInputSafe(inputPressure, sliderPressure, _pressure);
        }
        else if (mode == 1) // Calc Liquid Height: h = P / (ρ * g)
        {
            if (_density > 0)
            {
                // E.g. P = 9810 and ρ = 1000 give h = 1 m; a larger pressure fills the jar to the
                // top while _pressure keeps the entered value.
                _liquidH = Mathf.Clamp(_pressure / (_density * _g), 0, _jarHeight);
                UpdateGeometry();
                UpdateInputSafe(inputLiquidHeight, sliderLiquidHeight, _liquidH, "F2");
            }
        }
        else if (mode == 2) // Calc Density: ρ = P / (g * h)
        {
            // Below 1 cm of liquid the density is not recomputed and keeps its previous value.
            if (_liquidH > 0.01f) // Prevent divide by zero if height is 0
            {
                // E.g. P = 9810 and h = 0.5 give 2000; P = 20000 and h = 0.5 give about 4077,
                // which is clamped to 2000.
                _density = Mathf.Clamp(_pressure / (_g * _liquidH), sliderDensity.minValue, sliderDensity.maxValue);
                UpdateLiquidColor();
                UpdateInputSafe(inputDensity, sliderDensity, _density);
            }
        }

        // Optional: Calculate Force (F) for bonus info
        float volume = _calculatedArea * _liquidH;
        _calculatedMass = _density * volume;
        _calculatedForce = _calculatedMass * _g;

        BuildMathBreakdownTeX();
    }

    void BuildMathBreakdownTeX()
    {
        float volume = _calculatedArea * _liquidH;
        int mode = calcModeDropdown.value;
        
        // --- Panel 1: Left Box (Geometry, Volume, Mass) ---
        _mathSb.Length = 0;
        _mathSb.AppendLine(@"\color{#5DADE2}{\text{1. Base Area (A)}} \\");
        
        if (_currentShape == 0) // Rect
        {
            _mathSb.AppendLine(@"A = w \times w = " + TexNum(_dimWidth) + @" \times " + TexNum(_dimWidth) + @" \\");
        }
        else // Cylinder
        {
            float r = _dimWidth/2f;
            // π is printed as 3.1416 while the area itself uses Mathf.PI.
            _mathSb.AppendLine(@"A = \pi \times r^2 = 3.1416 \times (" + TexNum(r) + @")^2 \\");
        }
        _mathSb.AppendLine(@"\mathbf{A = " + TexNum(_calculatedArea) + @" \text{ m}^2} \\[15pt]");

        _mathSb.AppendLine(@"\color{#5DADE2}{\text{2. Liquid Volume (V)}} \\");
        _mathSb.AppendLine(@"V = A \times h = " + TexNum(_calculatedArea) + @" \times " + TexNum(_liquidH) + @" \\");
        _mathSb.AppendLine(@"\mathbf{V = " + TexNum(volume) + @" \text{ m}^3} \\[15pt]");

        _mathSb.AppendLine(@"\color{#5DADE2}{\text{3. Liquid Mass (m)}} \\");
        _mathSb.AppendLine(@"m = \rho \times V = " + TexNum(_density) + @" \times " + TexNum(volume) + @" \\");
        _mathSb.AppendLine(@"\color{#2ECC71}{\mathbf{m = " + TexNum(_calculatedMass) + @" \text{ kg}}}");

        if (texPanelPart1 != null) texPanelPart1.text = _mathSb.ToString();

        // --- Panel 2: Right Box (Pressure, Force) ---
        _mathSb.Length = 0;
        
        if (mode == 0) // Calc Pressure
        {
            _mathSb.AppendLine(@"\color{#FF851B}{\text{4. Liquid Pressure (P)}} \\");
            _mathSb.AppendLine(@"P = \rho \times g \times h \\");
            _mathSb.AppendLine(@"P = " + TexNum(_density) + @" \times " + TexNum(_g) + @" \times " + TexNum(_liquidH) + @" \\");
            _mathSb.AppendLine(@"\color{#FFD700}{\mathbf{P = " + TexNum(_pressure) + @" \text{ Pa}}} \\[15pt]");
        }
        else if (mode == 1) // Calc Height
        {
            _mathSb.AppendLine(@"\color{#FF851B}{\text{4. Liquid Height (h)}} \\");
            // In these verbatim strings the doubled braces are literal TeX groups, not escapes.
            _mathSb.AppendLine(@"h = \frac{{P}}{{\rho \times g}} \\[10pt]");
            _mathSb.AppendLine(@"h = \frac{" + TexNum(_pressure) + @"}{" + TexNum(_density) + @" \times " + TexNum(_g) + @"} \\[10pt]");
            _mathSb.AppendLine(@"\color{#FFD700}{\mathbf{h = " + TexNum(_liquidH) + @" \text{ m}}} \\[15pt]");
        }
        else if (mode == 2) // Calc Density
        {
            _mathSb.AppendLine(@"\color{#FF851B}{\text{4. Liquid Density (}\rho\text{)}} \\");
            _mathSb.AppendLine(@"\rho = \frac{{P}}{{g \times h}} \\[10pt]");
            _mathSb.AppendLine(@"\rho = \frac{" + TexNum(_pressure) + @"}{" + TexNum(_g) + @" \times " + TexNum(_liquidH) + @"} \\[10pt]");
            _mathSb.AppendLine(@"\color{#FFD700}{\mathbf{\rho = " + TexNum(_density) + @" \text{ kg/m}^3}} \\[15pt]");
        }

        // Force is P × A; when mode 1 clamps the height, this can differ from the mass × g
        // computed in CalculatePhysics.
        float force = _pressure * _calculatedArea;
        _mathSb.AppendLine(@"\color{#5DADE2}{\text{5. Force on Base (F)}} \\");
        _mathSb.AppendLine(@"F = P \times A \\");
        _mathSb.AppendLine(@"F = " + TexNum(_pressure) + @" \times " + TexNum(_calculatedArea) + @" \\");
        _mathSb.AppendLine(@"\color{#2ECC71}{\mathbf{F = " + TexNum(force) + @" \text{ N}}}");

        if (texPanelPart2 != null) texPanelPart2.text = _mathSb.ToString();
    }

    static string TexNum(float v)
    {
        // NaN, infinity and zero all print as "0"; otherwise at most four decimals remain, e.g.
        // 3.14159 prints "3.1416" and 2.5 prints "2.5".
        if (float.IsNaN(v) || float.IsInfinity(v) || v == 0) return "0";
        return v.ToString("0.####");
    }

    /// <summary>
    /// Geometry runs first so _calculatedArea matches the new shape before physics and the panels
    /// read it.
    /// </summary>
    void SetShape(int shapeIndex)
    {
        _currentShape = shapeIndex;
        UpdateGeometry();
        CalculatePhysics();
    }

    /// <summary>
    /// Each mode makes its output read-only; in mode 1 the pour and drain buttons are disabled too,
    /// since height is computed there.
    /// </summary>
    void UpdateUIState()
    {
        int mode = calcModeDropdown.value;
        
        // 0 = Calc Pressure (Pressure is Output)
        sliderPressure.interactable = (mode != 0);
        inputPressure.interactable = (mode != 0);

        // 1 = Calc Height (Liquid Height is Output)
        sliderLiquidHeight.interactable = (mode != 1);
        inputLiquidHeight.interactable = (mode != 1);
        btnPour.interactable = (mode != 1);
        btnDrain.interactable = (mode != 1);

        // 2 = Calc Density (Density is Output)
        sliderDensity.interactable = (mode != 2);
        inputDensity.interactable = (mode != 2);
    }

    void SetupSlider(Slider s, float min, float max)
    {
        if (s) { s.minValue = min; s.maxValue = max; }
    }

    /// <summary>
    /// Writes a computed value without firing events; NaN becomes 0, and a value above the slider
    /// max raises the max to 1.2× that value (120000 Pa gives 144000). The max is never lowered
    /// again.
    /// </summary>
    void UpdateInputSafe(TMP_InputField input, Slider slider, float value, string format = "F0")
    {
        _isUpdatingUI = true;
        if (float.IsNaN(value)) value = 0;
        if (value > slider.maxValue) slider.maxValue = value * 1.2f;
        slider.SetValueWithoutNotify(value);
        if (input != null) input.SetTextWithoutNotify(value.ToString(format));
        _isUpdatingUI = false;
    }

    /// <summary>
    /// Two-way binding in which each side updates the other silently and then calls onChanged once;
    /// nothing is bound if either control is missing.
    /// </summary>
    void BindSliderInput(Slider slider, TMP_InputField input, System.Action<float> onChanged, string format = "F0")
    {
        if (!slider || !input) return;
        slider.onValueChanged.AddListener((v) => {
            if (_isUpdatingUI) return;
            _isUpdatingUI = true;
            input.SetTextWithoutNotify(v.ToString(format));
            _isUpdatingUI = false;
            onChanged?.Invoke(v);
        });

        input.onValueChanged.AddListener((txt) => {
            if (_isUpdatingUI) return;
            // Text that does not parse, such as an empty field, is ignored; parsing follows the
            // current culture.
            if (!float.TryParse(txt, out float v)) return;
            // The value passed on is clamped to the slider range, while the field keeps the text
            // as typed.
            v = Mathf.Clamp(v, slider.minValue, slider.maxValue);
            _isUpdatingUI = true;
            slider.SetValueWithoutNotify(v);
            _isUpdatingUI = false;
            onChanged?.Invoke(v);
        });
    }

    void StartHoldFx(bool filling)
    {
        if (filling)
        {
            if (pourStream) pourStream.enabled = true;
            if (waterPourSpriteObj) waterPourSpriteObj.SetActive(true);
        }
    }

    /// <summary>
    /// Called on release of either button, so it also clears the visuals after draining, where none
    /// were shown.
    /// </summary>
    void StopHoldFx()
    {
        if (pourStream) pourStream.enabled = false;
        if (waterPourSpriteObj) waterPourSpriteObj.SetActive(false);
    }
}
