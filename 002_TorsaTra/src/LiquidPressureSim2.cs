/*
 * Simulates hydrostatic pressure in a square-based box or a cylinder, keeping liquid height h,
 * density ρ and base pressure P consistent through P = ρgh. Slider and field edits reach
 * BindSliderInput callbacks, which call Solve (P from ρ and h) or SolveReverse (h or ρ from P,
 * chosen by the dropdown mode). Both solvers end in CalculateStats, which refreshes mass, force
 * and the math panel. UpdateGeometry rescales the jar and liquid objects and recomputes the base
 * area that those stats use. The shared _isUpdatingUI flag mutes listeners while code writes to
 * controls, and FixedUpdate drives hold-to-pour and hold-to-drain.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System;

public class LiquidPressureSim2 : MonoBehaviour
{
[Header("--- Anchors ---")]
    public Transform spawnAnchor; 
    public Transform pourOrigin;       // Source point for pour stream
    
    [Header("--- Jar Objects ---")]
    public Transform jarRectParent;    
    public Transform jarCylParent;     
    
    [Header("--- Liquid Visuals ---")]
    public Transform liquidVisual; 
    public MeshFilter liquidMeshFilter; 
    public Renderer liquidRenderer;
    public Mesh meshCube;
    public Mesh meshCylinder;
    
    [Header("--- Indicators ---")]
    public Transform waterLevelIndicator; 
    public TextMeshPro textIndicator;     
    
    [Header("--- Animation ---")]
    public LineRenderer pourStream;       
    public GameObject waterPourSpriteObj;
    /// <summary>
    /// Both colors are blended by density in UpdateLiquidColor, the low one at 500 kg/m³ and the
    /// high one at 2000 kg/m³.
    /// </summary>
    public Color colorLowDensity = new Color(0.4f, 0.8f, 1f, 0.8f);
    public Color colorHighDensity = new Color(0.1f, 0.1f, 0.6f, 0.9f);
    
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

   [Header("--- UI: Physics Inputs (dropdown optional) ---")]
    [Tooltip("If null or disabled, the sim runs in pure forward mode (always compute P from rho and h).")]
    public TMP_Dropdown calcModeDropdown;

    [Header("--- Sliders (Inputs/Outputs) ---")]
    public Slider sliderDensity; 
    public TMP_InputField inputDensity;
    
    public Slider sliderLiquidHeight; 
    public TMP_InputField inputLiquidHeight;
    
    public Slider sliderPressure; 
    public TMP_InputField inputPressure;
    
    [Header("--- Results ---")]
    public TextMeshProUGUI resultText; 
    public TextMeshProUGUI statsText;  

    [Header("--- Live Math Breakdown ---")]
    [Tooltip("REQUIRED for the step-by-step display. Wire a TextMeshProUGUI with Rich Text enabled.")]
    public TextMeshProUGUI mathPanelText;     

    [Header("--- Hold Pour/Drain Settings ---")]
    public float pourRateMetersPerSecond = 0.8f;
    public float drainRateMetersPerSecond = 0.8f;

    // Geometry Vars
    private int _currentShape; 
    private float _dimWidth = 1f; 
    private float _jarHeight = 3f; 
    /// <summary>
    /// Liquid height in metres; pour, drain, slider input and reverse solving clamp it to
    /// 0.._jarHeight.
    /// </summary>
    private float _liquidH = 0;    
    
    // Physics State
    private float _density = 1000f; 
    private float _pressure = 0f;
    private const float _g = 9.81f; 
    
    // Stats
    private float _calculatedArea;
    private float _calculatedMass;
    private float _calculatedForce;

    // Animation State
    private bool _isAnimating = false;
    /// <summary>
    /// Set while code itself writes to sliders or fields, so the value-changed events this raises
    /// are ignored by the bound listeners and by Solve instead of re-entering the solver.
    /// </summary>
    private bool _isUpdatingUI = false; 
    /// <summary>
    /// Offset of the liquid floor above spawnAnchor, shared by the liquid mesh, the level marker
    /// and the pour stream end so all three agree on the surface height.
    /// </summary>
    private const float GLASS_THICKNESS = 0.05f; 
    
    // Hold-to-pour/drain state
    private bool _holdPour = false;
    private bool _holdDrain = false;
 
    // UI Triggers for Hold-to-Pour/Drain (wire these to EventTriggers on btnPour/btnDrain)
    public void OnPourPointerDown() { _holdPour = true; _holdDrain = false; StartHoldFx(true); }
    public void OnPourPointerUp()   { _holdPour = false; StopHoldFx(); }
    public void OnDrainPointerDown(){ _holdDrain = true; _holdPour = false; StartHoldFx(false); }
    public void OnDrainPointerUp()  { _holdDrain = false; StopHoldFx(); }
 
    // Defensive: if dropdown isn't wired, behave as forward-only
    private int Mode => (calcModeDropdown != null && calcModeDropdown.gameObject.activeInHierarchy)
                        ? calcModeDropdown.value
                        : 0;
 
    void Awake()
    {
        // All geometry and label placement is offset from spawnAnchor, so it falls back to this
        // object.
        if (spawnAnchor == null) spawnAnchor = this.transform;
        
        // Sanity-warn if math panel is unwired -- the whole breakdown depends on it
        if (mathPanelText == null)
        {
            Debug.LogWarning("[LiquidPressureSim] mathPanelText is not assigned -- step-by-step working will not display. Wire a TextMeshProUGUI in the Inspector.");
        }
        
        // The liquid-height maximum later follows the jar height slider, and UpdateInputSafe may
        // raise the pressure maximum.
        SetupSlider(sliderWidth, 0.5f, 3.0f);
        SetupSlider(sliderHeight, 1.0f, 5.0f);
        SetupSlider(sliderDensity, 500f, 2000f);
        SetupSlider(sliderLiquidHeight, 0f, 5f); 
        SetupSlider(sliderPressure, 0f, 50000f); 

        if (pourStream) pourStream.enabled = false;
        if (waterPourSpriteObj) waterPourSpriteObj.SetActive(false);

        // These buttons and the width, jar height and liquid height sliders are used without null
        // checks, so they must be wired in the Inspector.
        btnRect.onClick.AddListener(() => SetShape(0));
        btnCyl.onClick.AddListener(() => SetShape(1));

        sliderWidth.onValueChanged.AddListener((v) => { _dimWidth = v; UpdateGeometry(); Solve(); });
        sliderHeight.onValueChanged.AddListener((v) => {
            _jarHeight = v;
            sliderLiquidHeight.maxValue = _jarHeight; 
            UpdateGeometry();
            Solve();
        });

        BindSliderInput(sliderDensity, inputDensity, v =>
        {
            // Each listener ignores its own quantity in the mode where that quantity is the
            // output: density in mode 2, height in mode 1, pressure in mode 0.
            if (Mode == 2) return;
            _density = v;
            UpdateLiquidColor();
            Solve();
        }, "F0");

        BindSliderInput(sliderLiquidHeight, inputLiquidHeight, v =>
        {
            if (Mode == 1) return;
            // Clamping to _jarHeight matters for typed values, which BindSliderInput only clamps
            // to the slider's own limits.
            _liquidH = Mathf.Clamp(v, 0f, _jarHeight);
            UpdateGeometry();
            Solve();
        }, "F2");

        BindSliderInput(sliderPressure, inputPressure, v =>
        {
            if (Mode == 0) return;
            _pressure = v;
            SolveReverse();
        }, "F0");

        if (calcModeDropdown != null)
        {
            // Switching mode refreshes which controls are editable, then recomputes; in mode 0
            // this sets P back to ρgh.
            calcModeDropdown.onValueChanged.AddListener((v) =>
            {
                UpdateUIState();
                Solve();
            });
        }
// Starts with the box shape and an empty jar, so P begins at 0.
SetShape(0); 
        _liquidH = 0f;
        UpdateUIState();
        UpdateGeometry();
        Solve();
    }

    void FixedUpdate()
    {
        // The area label follows the jar's right edge: half the width plus 0.6 m to the side, and
        // 0.2 m up.
        if (area3DText && spawnAnchor)
        {
            Vector3 lbl = spawnAnchor.position;
            lbl.x += (_dimWidth / 2f) + 0.6f;
            lbl.y += 0.2f; 
            
            area3DText.transform.position = lbl;
            area3DText.text = $"Area (A)\n{_calculatedArea:F2} m²";
        }

        // Hold-to-pour
        if (_holdPour)
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the level moves at the
            // set rate in metres per second.
            _liquidH += pourRateMetersPerSecond * Time.deltaTime;
            _liquidH = Mathf.Clamp(_liquidH, 0f, _jarHeight);
            UpdateGeometry();
            UpdateInputSafe(inputLiquidHeight, sliderLiquidHeight, _liquidH);

            // Pressure is recomputed forward here whatever the mode, so the displayed P always
            // follows the moving level.
            _pressure = _density * _g * _liquidH;
            UpdateInputSafe(inputPressure, sliderPressure, _pressure);

            if (resultText) resultText.text = $"Pressure = {_pressure:F0} Pa";
            CalculateStats();
            UpdatePourStreamPosition();
        }
        // Hold-to-drain
        else if (_holdDrain)
        {
            // Drain mirrors pour but does not move the pour stream.
            _liquidH -= drainRateMetersPerSecond * Time.deltaTime;
            _liquidH = Mathf.Clamp(_liquidH, 0f, _jarHeight);
            UpdateGeometry();
            UpdateInputSafe(inputLiquidHeight, sliderLiquidHeight, _liquidH);

            _pressure = _density * _g * _liquidH;
            UpdateInputSafe(inputPressure, sliderPressure, _pressure);

            if (resultText) resultText.text = $"Pressure = {_pressure:F0} Pa";
            CalculateStats();
        }

        // Rebuilt every fixed step so the panel tracks the values even when no control changed.
        BuildMathBreakdown();
    }
    
    void UpdatePourStreamPosition()
    {
        if (pourStream && pourOrigin)
        {
            // The stream runs from the pour origin straight to the liquid surface above the jar's
            // centre, at floor offset plus h.
            pourStream.SetPosition(0, pourOrigin.position);
            float waterSurfaceY = spawnAnchor.position.y + GLASS_THICKNESS + _liquidH;
            pourStream.SetPosition(1, new Vector3(spawnAnchor.position.x, waterSurfaceY, spawnAnchor.position.z));
        }
    }
    
    void UpdateGeometry()
    {
        if (jarRectParent) jarRectParent.gameObject.SetActive(_currentShape == 0);
        if (jarCylParent) jarCylParent.gameObject.SetActive(_currentShape == 1);

        Vector3 jarPos = spawnAnchor.position;
        // Jar objects are centred on their pivot, so lifting them by half the jar height puts the
        // base on spawnAnchor.
        jarPos.y += _jarHeight / 2f; 

        float liquidWidth;
        float liquidScaleH;
        Vector3 liquidPos;

        if (_currentShape == 0) 
        {
            // The box base is square, with width used for both sides: width 2 gives A = 4 m².
            _calculatedArea = _dimWidth * _dimWidth;
            jarRectParent.localScale = new Vector3(_dimWidth, _jarHeight, _dimWidth);
            jarRectParent.position = jarPos;
            liquidMeshFilter.mesh = meshCube;
        }
        else 
        {
            float r = _dimWidth / 2f;
            // Width is the diameter: width 2 gives r = 1 and A ≈ 3.1416 m².
            _calculatedArea = Mathf.PI * r * r;
            // Halving the y scale makes a cylinder mesh 2 units tall, like Unity's built-in one,
            // stand _jarHeight tall.
            jarCylParent.localScale = new Vector3(_dimWidth, _jarHeight / 2f, _dimWidth);
            jarCylParent.position = jarPos;
            liquidMeshFilter.mesh = meshCylinder;
        }

        // Liquid is drawn at 90% of the jar width so it sits inside the walls.
        liquidWidth = _dimWidth * 0.9f;
        // This is the y offset of the liquid's centre, not a scale. The mesh is centred, so
        // raising it by half its height plus the glass thickness puts its bottom on the floor: for
        // h = 2 the centre is at 1.05 and the top at 2.05.
        float liquidVisualScaleY = GLASS_THICKNESS + (_liquidH / 2f);
        liquidPos = spawnAnchor.position;
        liquidPos.y += liquidVisualScaleY;

        // The cube scale equals h directly; the cylinder uses h/2 for the same 2-unit mesh height
        // as the jar.
        if (_currentShape == 0) liquidVisual.localScale = new Vector3(liquidWidth, _liquidH, liquidWidth);
        else liquidVisual.localScale = new Vector3(liquidWidth, _liquidH / 2f, liquidWidth);
        
        liquidVisual.position = liquidPos;

        if (waterLevelIndicator)
        {
            // The marker sits at the liquid surface, 0.2 m to the right of the jar wall.
            float indicatorY = spawnAnchor.position.y + GLASS_THICKNESS + _liquidH;
            float indicatorX = spawnAnchor.position.x + (_dimWidth / 2f) + 0.2f;
            waterLevelIndicator.position = new Vector3(indicatorX, indicatorY, spawnAnchor.position.z);
        }

        if (textIndicator)
        {
            // 1 m³ is 1000 L, so a 1 m box holding 2 m of liquid reads 2000 L.
            float vol = _calculatedArea * _liquidH * 1000f; 
            textIndicator.text = $"{vol:F0} L\n({_liquidH:F2}m)";
        }

        if (dimValueText) dimValueText.text = $"Width: {_dimWidth:F1}m | Jar H: {_jarHeight:F1}m";
    }
    
    void UpdateLiquidColor()
    {
        if (liquidRenderer)
        {
            // t runs from 0 at 500 kg/m³ to 1 at 2000 and is clamped outside that range, so ρ =
            // 1000 gives t ≈ 0.33. Renderer.material gives this renderer its own material
            // instance.
            float t = Mathf.InverseLerp(500, 2000, _density);
            liquidRenderer.material.color = Color.Lerp(colorLowDensity, colorHighDensity, t);
        }
    }

private void Solve()
    {
        // Returns early while code is writing to controls, so programmatic slider updates do not
        // start a second solve.
        if (_isUpdatingUI) return;
        // Only forward mode recomputes P, while modes 1 and 2 treat P as an input and only refresh
        // the stats. For example, ρ = 1000 and h = 2 give P = 19620 Pa.
        if (Mode == 0)
        {
            _pressure = _density * _g * _liquidH;
            UpdateInputSafe(inputPressure, sliderPressure, _pressure);
            if (resultText) resultText.text = $"Pressure = {_pressure:F0} Pa";
        }
        CalculateStats();
    }

    private void SolveReverse()
    {
        if (Mode == 1)
        {
            // Guards the division by ρg.
            if (_density > 0.0f)
            {
                // P = 19620 with ρ = 1000 gives h = 2. A P needing more than _jarHeight is cut to
                // the jar height, so ρgh can then be less than the entered P.
                float hNeeded = _pressure / (_density * _g);
                _liquidH = Mathf.Clamp(hNeeded, 0f, _jarHeight);
                UpdateGeometry();
                UpdateInputSafe(inputLiquidHeight, sliderLiquidHeight, _liquidH);
                if (resultText) resultText.text = $"Height = {_liquidH:F2} m";
            }
        }
        else if (Mode == 2)
        {
            // Below 1 cm the division by gh grows very large, so density is left unchanged.
            if (_liquidH > 0.01f)
            {
                // P = 19620 with h = 2 gives ρ = 1000. P = 50000 with h = 1 asks for about 5097,
                // which is clamped to 2000.
                float rhoNeeded = _pressure / (_g * _liquidH);
                _density = Mathf.Clamp(rhoNeeded, 500f, 2000f); // clamp so slider stays in range
                UpdateLiquidColor();
                UpdateInputSafe(inputDensity, sliderDensity, _density);
                if (resultText) resultText.text = $"Density = {_density:F0} kg/m³";
            }
        }
        CalculateStats();
    }

    private void CalculateStats()
    {
        // Mass is ρ·A·h and force is m·g, which equals P·A whenever P = ρgh.
        float vol = _calculatedArea * _liquidH;
        _calculatedMass = _density * vol;
        _calculatedForce = _calculatedMass * _g; 

        if (statsText)
        {
            statsText.text = $"Density: {_density:F0} | Height: {_liquidH:F2}m\n" +
                             $"Force on Base: {_calculatedForce:F0}N";
        }

        // Both solvers end here, so the math panel is rebuilt after each change.
        BuildMathBreakdown();
    }
    
    private void SetShape(int shapeIndex)
    {
        _currentShape = shapeIndex;
        UpdateGeometry();
        Solve();
    }
    
    /// <summary>
    /// Animates a fixed 0.5 m pour or drain over one second, clamped to the jar, with both buttons
    /// disabled until it ends. Filling from 2.8 m in a 3 m jar targets 3.0 m.
    /// </summary>
    private IEnumerator WaterAnimRoutine(bool filling)
    {
        _isAnimating = true;
        btnPour.interactable = false;
        btnDrain.interactable = false;

        if (filling)
        {
            if (pourStream) pourStream.enabled = true;
            if (waterPourSpriteObj) waterPourSpriteObj.SetActive(true);
        }
        
        float delta = 0.5f; 
        float targetH = filling ? Mathf.Min(_liquidH + delta, _jarHeight) : Mathf.Max(_liquidH - delta, 0f);
        float startH = _liquidH;
        float duration = 1.0f;
        float elapsed = 0;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // t can pass 1 on the last frame; Mathf.Lerp clamps it, so the level lands exactly on
            // targetH.
            float t = elapsed / duration;
            
            _liquidH = Mathf.Lerp(startH, targetH, t);
            UpdateGeometry();
            UpdateInputSafe(inputLiquidHeight, sliderLiquidHeight, _liquidH);
            
            _pressure = _density * _g * _liquidH;
            UpdateInputSafe(inputPressure, sliderPressure, _pressure);
            
            CalculateStats();
            
            if (filling) UpdatePourStreamPosition();

            // Yielding null resumes the loop on the next frame.
            yield return null;
        }

        if (pourStream) pourStream.enabled = false;
        if (waterPourSpriteObj) waterPourSpriteObj.SetActive(false);

        _isAnimating = false;
        btnPour.interactable = true;
        btnDrain.interactable = true;
    }

    private void UpdateUIState()
    {
        int mode = Mode;
        _isUpdatingUI = true;

        // Each mode locks its output quantity: pressure in mode 0, height in mode 1, density in
        // mode 2. Pour and drain stay available in all modes.
        if (sliderPressure) sliderPressure.interactable = (mode != 0);
        if (inputPressure)  inputPressure.interactable  = (mode != 0);

        if (sliderLiquidHeight) sliderLiquidHeight.interactable = (mode != 1);
        if (inputLiquidHeight)  inputLiquidHeight.interactable  = (mode != 1);

        if (btnPour)  btnPour.interactable  = true;
        if (btnDrain) btnDrain.interactable = true;

        if (sliderDensity) sliderDensity.interactable = (mode != 2);
        if (inputDensity)  inputDensity.interactable  = (mode != 2);

        _isUpdatingUI = false;
    }
    
    private void SetupSlider(Slider s, float min, float max) { 
        if (s) { s.minValue = min; s.maxValue = max; }
    }

    /// <summary>
    /// Writes a computed value to a slider and field with _isUpdatingUI raised, so their
    /// value-changed listeners do nothing.
    /// </summary>
    private void UpdateInputSafe(TMP_InputField input, Slider slider, float value) { 
        _isUpdatingUI = true;
        if (float.IsNaN(value)) value = 0;
        
        // Grows the slider range to 1.2 times an out-of-range value so the handle can still show
        // it. ρ = 2000 and h = 5 give P = 98100, which lifts the 50000 pressure maximum to 117720.
        if (slider && value > slider.maxValue) { 
            slider.maxValue = value * 1.2f; 
        }
        if (slider) slider.value = value;
        
        // F0 writes every field as a whole number, unlike the per-field formats used by
        // BindSliderInput.
        if (input) input.text = value.ToString("F0");
        _isUpdatingUI = false;
    }
    
    private void BindSliderInput(Slider slider, TMP_InputField input, Action<float> onChanged, string format = "F0")
    {
        // Both controls are needed; if either is missing, neither gets a listener and onChanged
        // never runs.
        if (slider == null || input == null) return;

        UnityEngine.Events.UnityAction<float> onSliderValueChanged = null;
        UnityEngine.Events.UnityAction<string> onInputValueChanged = null;

        // A slider drag copies the value into the field in the given format without raising the
        // field's event, then passes it to the callback.
        onSliderValueChanged = (v) =>
        {
            if (_isUpdatingUI) return;
            _isUpdatingUI = true;
            input.SetTextWithoutNotify(v.ToString(format));
            _isUpdatingUI = false;
            onChanged?.Invoke(v);
        };

        onInputValueChanged = (txt) =>
        {
            if (_isUpdatingUI) return;

            // Text that does not parse, such as an empty field during editing, is ignored;
            // float.TryParse uses the current culture's number format.
            if (!float.TryParse(txt, out var val)) return;
            // Typed values are clamped to the slider range before the slider is moved silently and
            // the callback runs. With the default pressure range, 9000 stays 9000 but 60000
            // becomes 50000.
            val = Mathf.Clamp(val, slider.minValue, slider.maxValue);

            _isUpdatingUI = true;
            slider.SetValueWithoutNotify(val);
            _isUpdatingUI = false;
            onChanged?.Invoke(val);
        };

        slider.onValueChanged.AddListener(onSliderValueChanged);
        input.onValueChanged.AddListener(onInputValueChanged);
    }
    
    // Visual FX helpers for hold actions
    private void StartHoldFx(bool filling)
    {
        // Only pouring shows the stream; draining has no effect objects.
        if (filling)
        {
            if (pourStream) pourStream.enabled = true;
            if (waterPourSpriteObj) waterPourSpriteObj.SetActive(true);
        }
    }
    
    private void StopHoldFx()
    {
        // Switches both effects off for either button.
        if (pourStream) pourStream.enabled = false;
        if (waterPourSpriteObj) waterPourSpriteObj.SetActive(false);
    }

    // ====================================================================
    //  MATH BREAKDOWN — P = ρgh, A = πr²/w·l, V = Ah, m = ρV, F = PA
    //  Reverse: h = P/(ρg), ρ = P/(gh) | direction by Mode.
    // ====================================================================
    private readonly System.Text.StringBuilder _mathSb = new System.Text.StringBuilder(2048);

    /// <summary>
    /// Builds the rich-text worked solution from the stored fields without recomputing area or
    /// mass, so it shows what UpdateGeometry and CalculateStats last produced.
    /// </summary>
    private void BuildMathBreakdown()
    {
        if (mathPanelText == null) return;

        float area      = _calculatedArea;
        float vol       = area * _liquidH;
        float l         = _dimWidth;
        string shapeStr = (_currentShape == 0) ? "Rectangle" : "Cylinder";

        // Clearing Length reuses the builder's buffer instead of allocating a new one, which
        // matters because this runs every fixed step.
        _mathSb.Length = 0;
        var sb = _mathSb;

        sb.AppendLine("<b><color=#FFD700>━━━ LIVE CALCULATIONS ━━━</color></b>");
        sb.AppendLine($"<size=85%><color=#AAAAAA>g = {_g:F2} m/s²   |   shape: {shapeStr}</color></size>");
        sb.AppendLine($"<size=85%><color=#AAAAAA>Inputs:  ρ = {_density:F0} kg/m³,  h = {_liquidH:F2} m,  P = {_pressure:F0} Pa</color></size>");
        sb.AppendLine();

        // ---- [1] Base area ------------------------------------------------
        sb.AppendLine("<b><color=#5DADE2>[1] Base Area (A)</color></b>");
        if (_currentShape == 0)
        {
            sb.AppendLine("   A = l × w");
            // Shows the width for both sides, matching the square base in UpdateGeometry.
            sb.AppendLine($"   A = {l:F2} × {l:F2}");
        }
        else
        {
            float r = l / 2f;
            sb.AppendLine("   A = π × r²");
            sb.AppendLine($"   A = π × ({r:F2})²");
            // π is shown to four places only for display; the area line below uses the Mathf.PI
            // result stored by UpdateGeometry.
            sb.AppendLine($"   A = 3.1416 × {r * r:F4}");
        }
        sb.AppendLine($"   <color=#2ECC71>A = {area:F4} m²</color>");
        sb.AppendLine();

        // ---- [2] Volume ---------------------------------------------------
        sb.AppendLine("<b><color=#5DADE2>[2] Liquid Volume (V)</color></b>");
        sb.AppendLine("   V = A × h");
        sb.AppendLine($"   V = {area:F4} × {_liquidH:F2}");
        sb.AppendLine($"   <color=#2ECC71>V = {vol:F4} m³</color>");
        sb.AppendLine();

        // ---- [3] Mass -----------------------------------------------------
        sb.AppendLine("<b><color=#5DADE2>[3] Liquid Mass (m)</color></b>");
        sb.AppendLine("   m = ρ × V");
        sb.AppendLine($"   m = {_density:F0} × {vol:F4}");
        sb.AppendLine($"   <color=#2ECC71>m = {_calculatedMass:F2} kg</color>");
        sb.AppendLine();

        // ---- [4] Pressure -------------------------------------------------
        sb.AppendLine("<b><color=#FF851B>[4] Pressure at Base (P)</color></b>");
        sb.AppendLine("   P = ρ × g × h");
        sb.AppendLine($"   P = {_density:F0} × {_g:F2} × {_liquidH:F2}");
        sb.AppendLine($"   P = {_density * _g:F2} × {_liquidH:F2}");
        // Shows the stored _pressure rather than a fresh ρgh, so in the reverse modes this is the
        // entered value.
        sb.AppendLine($"   <color=#FF851B><b>P = {_pressure:F2} Pa</b></color>");
        sb.AppendLine();

        // ---- [5] Reverse: solve h from P and ρ ---------------------------
        sb.AppendLine("<b><color=#FF851B>[5] Liquid Height (h) — from P, ρ</color></b>");
        sb.AppendLine("   Rearrange:  h = P / (ρ × g)");
        // Steps 5 and 6 always run on the current P, ρ and h, whatever the mode; in forward mode
        // they simply give back the current h and ρ.
        if (_density > 0.0f)
        {
            sb.AppendLine($"   h = {_pressure:F2} / ({_density:F0} × {_g:F2})");
            sb.AppendLine($"   h = {_pressure:F2} / {_density * _g:F2}");
            float hSolved = _pressure / (_density * _g);
            sb.AppendLine($"   <color=#FF851B><b>h = {hSolved:F4} m</b></color>");
        }
        else
        {
            sb.AppendLine($"   <color=#FF6B6B>(ρ must be &gt; 0)</color>");
        }
        sb.AppendLine();

        // ---- [6] Reverse: solve ρ from P and h ---------------------------
        sb.AppendLine("<b><color=#FF851B>[6] Density (ρ) — from P, h</color></b>");
        sb.AppendLine("   Rearrange:  ρ = P / (g × h)");
        if (_liquidH > 0.01f)
        {
            sb.AppendLine($"   ρ = {_pressure:F2} / ({_g:F2} × {_liquidH:F2})");
            sb.AppendLine($"   ρ = {_pressure:F2} / {_g * _liquidH:F4}");
            float rhoSolved = _pressure / (_g * _liquidH);
            sb.AppendLine($"   <color=#FF851B><b>ρ = {rhoSolved:F2} kg/m³</b></color>");
        }
        else
        {
            sb.AppendLine($"   <color=#FF6B6B>(h must be &gt; 0)</color>");
        }
        sb.AppendLine();

        // ---- [7] Force (consistency check: equals m·g) -------------------
        float fByArea = _pressure * area;
        sb.AppendLine("<b><color=#5DADE2>[7] Force on Base (F)</color></b>");
        sb.AppendLine("   F = P × A");
        sb.AppendLine($"   F = {_pressure:F2} × {area:F4}");
        sb.AppendLine($"   <color=#2ECC71>F = {fByArea:F2} N</color>");
        sb.AppendLine();
        sb.AppendLine($"<size=85%><i><color=#AAAAAA>" +
                      $"Verify via F = m × g:  {_calculatedMass:F2} × {_g:F2} = {_calculatedForce:F2} N" +
                      $"</color></i></size>");

        mathPanelText.text = sb.ToString();
    }
}
