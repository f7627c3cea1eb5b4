/*
 * A Unity component that simulates hydrostatic pressure in a rectangular or cylindrical jar,
 * linking liquid density, liquid height and base pressure through P = ρgh and showing base area,
 * volume, mass and force. The calc-mode dropdown picks the unknown: value 0 computes pressure, 1
 * computes height from pressure, and any other value computes density. UpdateUIState locks the
 * controls for that unknown. Slider/input pairs bound in Start write private fields, call
 * UpdateGeometry to rescale the jar and liquid, then call Solve or SolveReverse, which end in
 * CalculateStats and BuildMathBreakdown. Holding pour or drain changes the height each frame in
 * Update, and code-driven control writes go through UpdateInputSafe so listeners don't re-solve in
 * a loop.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Handlers write a private field, then redraw; UpdateGeometry must run before CalculateStats
/// whenever size or shape changes, because only UpdateGeometry refreshes _calculatedArea.
/// </summary>
public class LiquidPressureSim1 : MonoBehaviour
{
    [Header("--- Anchors ---")]
    public Transform spawnAnchor; // จุดวาง
    public Transform pourOrigin;  // จุดเริ่มน้ำไหล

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

    [Header("--- 3D Labels ---")]
    public TextMeshPro area3DText; 

    [Header("--- UI: Controls ---")]
    public Button btnRect, btnCyl, btnPour, btnDrain;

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

    [Header("--- Results ---")]
    public TextMeshProUGUI resultText; 
    public TextMeshProUGUI statsText;  
    
    [Header("--- Live Math Breakdown ---")]
    public TextMeshProUGUI mathPanelText; // แผงของคิดเลข (ทีละขั้นตอน)

    // Internal States
    private int _currentShape = 0; 
    /// <summary>
    /// Side length of the square base or diameter of the cylinder, in metres, kept within 0.5–3 by
    /// the width slider.
    /// </summary>
    private float _dimWidth = 1.0f;
    /// <summary>
    /// Upper clamp for _liquidH in every path that changes it.
    /// </summary>
    private float _jarHeight = 3.0f;
    private float _liquidH = 0f;
    /// <summary>
    /// In kg/m³, with pressure in Pa; with these defaults a 2 m column gives 1000 × 9.81 × 2 =
    /// 19620 Pa.
    /// </summary>
    private float _density = 1000f;
    private float _pressure = 0f;
    private const float _g = 9.81f;

    /// <summary>
    /// Ends of the density colour ramp: 500 kg/m³ maps to the first colour and 2000 to the second.
    /// </summary>
    public Color colorLowDensity = new Color(0.4f, 0.8f, 1f, 0.8f);
    public Color colorHighDensity = new Color(0.1f, 0.1f, 0.6f, 0.9f);

    // Calculated Stats
    private float _calculatedArea = 0f;
    /// <summary>
    /// Mass is ρ × A × h and force is mass × g; only CalculateStats refreshes them.
    /// </summary>
    private float _calculatedMass = 0f;
    private float _calculatedForce = 0f; 

    private bool _isAnimating = false;
    /// <summary>
    /// Raised while code writes to sliders or input fields, so their change listeners return early
    /// instead of solving again.
    /// </summary>
    private bool _isUpdatingUI = false; 

    // StringBuilder สำหรับสร้างข้อความคิดเลข (ลดการ allocation ของ string)
    private readonly StringBuilder _mathSb = new StringBuilder(2048);

    /// <summary>
    /// At 0.8 m/s, holding pour for 2 s raises the liquid 1.6 m, capped at the jar height.
    /// </summary>
    [Header("--- Hold Pour/Drain Settings ---")]
    public float pourRateMetersPerSecond = 0.8f;  
    public float drainRateMetersPerSecond = 0.8f;

    /// <summary>
    /// Thickness of the jar floor; the liquid bottom, stream end and level marker sit this far
    /// above spawnAnchor.
    /// </summary>
    private const float GLASS_THICKNESS = 0.05f; 

    /// <summary>
    /// Each pointer-down clears the other flag, so Update runs at most one of pour or drain.
    /// </summary>
    private bool _holdPour;
    private bool _holdDrain;
    
    // Hold Logic Methods
    public void OnPourPointerDown()
    {
        _holdPour = true;
        _holdDrain = false;
        // Only pouring shows the stream effects; StartHoldFx does nothing for a drain.
        StartHoldFx(true);
    }

    public void OnPourPointerUp()
    {
        _holdPour = false;
        // Releasing either button hides the stream effects, whichever was held.
        StopHoldFx();
    }

    public void OnDrainPointerDown()
    {
        _holdDrain = true;
        _holdPour = false;
        StartHoldFx(false);
    }

    public void OnDrainPointerUp()
    {
        _holdDrain = false;
        StopHoldFx();
    }

    void Start()
    {
        // Falls back to this object's transform, since the jar, liquid and labels are all
        // positioned from spawnAnchor.
        if (spawnAnchor == null) spawnAnchor = transform;
        
        // Ranges are set before any listener is added, so value clamping caused by a new range
        // runs no handler.
        SetupSlider(sliderWidth, 0.5f, 3.0f);
        SetupSlider(sliderHeight, 1.0f, 5.0f);
        SetupSlider(sliderDensity, 500f, 2000f);
        SetupSlider(sliderLiquidHeight, 0f, 5.0f); 
        SetupSlider(sliderPressure, 0f, 50000f);

        if (pourStream) pourStream.enabled = false;
        if (waterPourSpriteObj) waterPourSpriteObj.SetActive(false);

        btnRect.onClick.AddListener(() => SetShape(0));
        btnCyl.onClick.AddListener(() => SetShape(1));

        // Width changes the base area, so geometry is rebuilt before solving.
        sliderWidth.onValueChanged.AddListener((v) => { _dimWidth = v; UpdateGeometry(); Solve(); });
        sliderHeight.onValueChanged.AddListener((v) => 
        { 
            _jarHeight = v; 
            // Keeps the liquid-height slider from reaching past the new jar height.
            sliderLiquidHeight.maxValue = _jarHeight; 
            UpdateGeometry(); 
            Solve(); 
        });

        // Ignored in mode 2, where density is the result; in mode 1 a new density recomputes
        // height from the fixed pressure.
        BindSliderInput(sliderDensity, inputDensity, v =>
        {
            if (calcModeDropdown.value == 2) return;
            _density = v;
            UpdateLiquidColor();
            if (calcModeDropdown.value == 0) Solve(); else SolveReverse();
        });

        // Dropped in mode 1, where height is the result; in mode 2 a new height recomputes density
        // from the pressure.
        BindSliderInput(sliderLiquidHeight, inputLiquidHeight, v =>
        {
            if (calcModeDropdown.value == 1) return;
            _liquidH = Mathf.Clamp(v, 0f, _jarHeight);
            UpdateGeometry(); 
            if (calcModeDropdown.value == 0) Solve(); else SolveReverse();
        }, "F2");

        BindSliderInput(sliderPressure, inputPressure, v =>
        {
            // Pressure is an input only in modes 1 and 2.
            if (calcModeDropdown.value == 0) return;
            _pressure = v;
            SolveReverse();
        });

        // Interactable states change first, then the re-solve; Solve recomputes pressure only in
        // mode 0 and otherwise only refreshes stats.
        calcModeDropdown.onValueChanged.AddListener((v) => 
        {
            UpdateUIState();
            Solve(); 
        });

        // SetShape already rebuilds geometry and solves; the calls after it draw the jar for a
        // zero liquid height.
        SetShape(0); 
        _liquidH = 0f;
        UpdateUIState();

        UpdateGeometry(); 
        CalculateStats();
    }

    void Update()
    {
        // Update 3D Label
        if (area3DText && spawnAnchor)
        {
            // Puts the area label 0.6 m beyond the jar's right wall and 0.2 m up.
            Vector3 labelPos = spawnAnchor.position;
            labelPos.x += (_dimWidth / 2f) + 0.6f; 
            labelPos.y += 0.2f;
            area3DText.transform.position = labelPos;
            area3DText.text = $"Area (A)\n{_calculatedArea:F2} m²";
        }

        // --- Hold Pour (เมื่อกดค้าง เติมน้ำ) ---
        if (_holdPour)
        {
            // At 60 frames per second each frame adds about 0.8 / 60 ≈ 0.013 m.
            _liquidH += pourRateMetersPerSecond * Time.deltaTime;
            _liquidH = Mathf.Clamp(_liquidH, 0f, _jarHeight);

            UpdateGeometry();
            UpdateInputSafe(inputLiquidHeight, sliderLiquidHeight, _liquidH, "F2");

            // While holding, pressure follows ρgh from the new height in every mode, even where
            // pressure is normally an input.
            _pressure = _density * _g * _liquidH;
            UpdateInputSafe(inputPressure, sliderPressure, _pressure);

            if (calcModeDropdown.value == 0) Solve();
            else CalculateStats();

            // อัปเดตลำน้ำ
            if (pourStream && pourOrigin)
            {
                pourStream.SetPosition(0, pourOrigin.position);
                // The stream ends at the liquid surface, so it shortens as the jar fills.
                float surfaceY = spawnAnchor.position.y + GLASS_THICKNESS + _liquidH;
                Vector3 waterSurfacePos = new Vector3(spawnAnchor.position.x, surfaceY, spawnAnchor.position.z);
                pourStream.SetPosition(1, waterSurfacePos);
            }
        }
        else if (_holdDrain)
        {
            _liquidH -= drainRateMetersPerSecond * Time.deltaTime;
            _liquidH = Mathf.Clamp(_liquidH, 0f, _jarHeight);

            UpdateGeometry();
            UpdateInputSafe(inputLiquidHeight, sliderLiquidHeight, _liquidH, "F2");

            _pressure = _density * _g * _liquidH;
            UpdateInputSafe(inputPressure, sliderPressure, _pressure);

            if (calcModeDropdown.value == 0) Solve();
            else CalculateStats();
        }
    }

    // Geometry Logic
    void UpdateGeometry()
    {
        if (jarRectParent) jarRectParent.gameObject.SetActive(_currentShape == 0);
        if (jarCylParent) jarCylParent.gameObject.SetActive(_currentShape == 1);

        // Centring the jar half its height above the anchor puts its bottom on spawnAnchor when
        // the mesh pivot is at its centre.
        Vector3 basePos = spawnAnchor.position;
        basePos.y += _jarHeight / 2f;

        if (_currentShape == 0)
        {
            // Width 2 gives a 4 m² square base.
            _calculatedArea = _dimWidth * _dimWidth;
            jarRectParent.localScale = new Vector3(_dimWidth, _jarHeight, _dimWidth);
            jarRectParent.position = basePos;
            liquidMeshFilter.mesh = meshCube;
        }
        else
        {
            // Width 2 gives r = 1 and A = π ≈ 3.1416 m².
            float r = _dimWidth / 2f;
            _calculatedArea = Mathf.PI * r * r;
            // Halving the y scale makes a mesh two units tall, like Unity's built-in cylinder, as
            // tall as _jarHeight; the liquid cylinder below is halved the same way.
            jarCylParent.localScale = new Vector3(_dimWidth, _jarHeight / 2f, _dimWidth); 
            jarCylParent.position = basePos;
            liquidMeshFilter.mesh = meshCylinder;
        }

        // The liquid is drawn at 90% of the jar width so it stays inside the walls, while area and
        // volume still use the full width.
        float liquidInnerWidth = _dimWidth * 0.9f; 
        // The centre sits half the liquid height above the floor, so a height of 0 flattens the
        // liquid onto the floor.
        float liquidCenterHeight = GLASS_THICKNESS + (_liquidH / 2f); 
        
        Vector3 liquidPos = spawnAnchor.position;
        liquidPos.y += liquidCenterHeight;

        if (_currentShape == 0) liquidVisual.localScale = new Vector3(liquidInnerWidth, _liquidH, liquidInnerWidth);
        else liquidVisual.localScale = new Vector3(liquidInnerWidth, _liquidH / 2f, liquidInnerWidth); 

        liquidVisual.position = liquidPos;

        if (waterLevelIndicator)
        {
            // The marker follows the liquid surface, 0.2 m outside the right wall.
            float topWaterY = spawnAnchor.position.y + GLASS_THICKNESS + _liquidH;
            float sideX = spawnAnchor.position.x + (_dimWidth/2f) + 0.2f;
            waterLevelIndicator.position = new Vector3(sideX, topWaterY, spawnAnchor.position.z);
        }
        if (textIndicator)
        {
            // 1 m³ is 1000 L, so 4 m² at 0.5 m shows 2000 L.
            float volumeLiters = _calculatedArea * _liquidH * 1000f;
            textIndicator.text = $"{volumeLiters:F0} L\n({_liquidH:F2}m)";
        }
        dimValueText.text = $"Width: {_dimWidth:F1}m | Jar H: {_jarHeight:F1}m";
    }

    void UpdateLiquidColor()
    {
        if (liquidRenderer)
        {
            // InverseLerp clamps to 0–1, so 1250 kg/m³ gives t = 0.5 and densities outside
            // 500–2000 use the end colours.
            float t = Mathf.InverseLerp(500f, 2000f, _density);
            // Renderer.material gives this renderer its own material instance, so objects sharing
            // the material keep their colour.
            liquidRenderer.material.color = Color.Lerp(colorLowDensity, colorHighDensity, t);
        }
    }

    void Solve()
    {
        // Skipped while code is writing to controls, so echoes of those writes can't start a
        // nested solve.
        if (_isUpdatingUI) return;

        // For example, 1000 kg/m³ at 2 m gives 19620 Pa, which is pushed into the pressure slider
        // and field.
        if (calcModeDropdown.value == 0) 
        {
            _pressure = _density * _g * _liquidH;
            UpdateInputSafe(inputPressure, sliderPressure, _pressure);
            resultText.text = $"Pressure = {_pressure:F0} Pa";
        }

        CalculateStats();
    }

    /// <summary>
    /// Solves P = ρgh for the quantity the mode marks as unknown and writes the result into its
    /// control; in mode 0 it only refreshes stats.
    /// </summary>
    void SolveReverse()
    {
        int mode = calcModeDropdown.value;

        if (mode == 1)
        {
            if (_density > 0)
            {
                // 19620 Pa at 1000 kg/m³ gives h = 2 m; 50000 Pa in a 3 m jar needs about 5.1 m
                // and is clamped to 3.
                float req_h = _pressure / (_density * _g);
                _liquidH = Mathf.Clamp(req_h, 0f, _jarHeight);
                UpdateGeometry();
                UpdateInputSafe(inputLiquidHeight, sliderLiquidHeight, _liquidH, "F2");
                resultText.text = $"Height = {_liquidH:F2} m";
            }
        }
        else if (mode == 2) 
        {
            // Heights of 0.01 m or less leave density unchanged, keeping the division away from
            // zero.
            if (_liquidH > 0.01f) 
            {
                float req_rho = _pressure / (_g * _liquidH);
                // Limited to the density slider's 500–2000 range; 19620 Pa at 2 m gives 1000.
                _density = Mathf.Clamp(req_rho, 500f, 2000f);
                UpdateLiquidColor();
                UpdateInputSafe(inputDensity, sliderDensity, _density);
                resultText.text = $"Density = {_density:F0} kg/m³";
            }
        }
        CalculateStats();
    }

    /// <summary>
    /// The force here is the liquid's weight, ρ × A × h × g, which equals P × A when pressure is
    /// ρgh.
    /// </summary>
    void CalculateStats()
    {
        float volume = _calculatedArea * _liquidH; 
        _calculatedMass = _density * volume;
        _calculatedForce = _calculatedMass * _g;
        statsText.text = $"Density: {_density:F0} | Height: {_liquidH:F2}m\nForce on Base: {_calculatedForce:F0}N";

        BuildMathBreakdown();
    }

    // แสดงผลการคำนวณเป็นขั้นตอน [1]→[5] โดยเน้นค่าที่กำลังหา
    void BuildMathBreakdown()
    {
        if (mathPanelText == null) return;

        int mode    = calcModeDropdown.value;
        float vol   = _calculatedArea * _liquidH;
        string shape = _currentShape == 0 ? "Rectangle" : "Cylinder";

        // Setting Length to 0 empties the shared builder but keeps its capacity.
        _mathSb.Length = 0;
        var sb = _mathSb;

        sb.AppendLine("<b><color=#FFD700>━━ LIVE CALCULATION ━━</color></b>");
        sb.AppendLine($"<size=85%><color=#AAAAAA>g = {_g:F2} m/s²  |  shape: {shape}</color></size>");
        sb.AppendLine();

        sb.AppendLine("<b>[1] Base Area</b>");
        if (_currentShape == 0)
        {
            sb.AppendLine("   A = l × w");
            sb.AppendLine($"   A = {_dimWidth:F2} × {_dimWidth:F2}");
        }
        else
        {
            float r = _dimWidth / 2f;
            sb.AppendLine("   A = π × r²");
            sb.AppendLine($"   A = π × ({r:F2})²");
            // The printed constant is rounded, while _calculatedArea uses Mathf.PI.
            sb.AppendLine($"   A = 3.1416 × {r * r:F4}");
        }
        sb.AppendLine($"   <color=#2ECC71>A = {_calculatedArea:F4} m²</color>");
        sb.AppendLine();

        sb.AppendLine("<b>[2] Liquid Volume</b>");
        sb.AppendLine("   V = A × h");
        sb.AppendLine($"   V = {_calculatedArea:F4} × {_liquidH:F2}");
        sb.AppendLine($"   <color=#2ECC71>V = {vol:F4} m³</color>");
        sb.AppendLine();

        sb.AppendLine("<b>[3] Liquid Mass</b>");
        sb.AppendLine("   m = ρ × V");
        sb.AppendLine($"   m = {_density:F0} × {vol:F4}");
        sb.AppendLine($"   <color=#2ECC71>m = {_calculatedMass:F2} kg</color>");
        sb.AppendLine();

        // Step 4 shows the unknown: 0 for pressure, 1 for height, and any other value for density.
        if (mode == 0) 
        {
            sb.AppendLine("<b><color=#FF851B>[4] Pressure at Base ◄ SOLVING</color></b>");
            sb.AppendLine("   P = ρ × g × h");
            sb.AppendLine($"   P = {_density:F0} × {_g:F2} × {_liquidH:F2}");
            sb.AppendLine($"   P = {_density * _g:F2} × {_liquidH:F2}");
            sb.AppendLine($"   <color=#FF851B><b>P = {_pressure:F2} Pa</b></color>");
        }
        else if (mode == 1) 
        {
            sb.AppendLine("<b><color=#FF851B>[4] Liquid Height ◄ SOLVING</color></b>");
            sb.AppendLine("   Start:    P = ρ × g × h");
            sb.AppendLine("   Rearrange: h = P / (ρ × g)");
            if (_density > 0)
            {
                sb.AppendLine($"   h = {_pressure:F2} / ({_density:F0} × {_g:F2})");
                sb.AppendLine($"   h = {_pressure:F2} / {_density * _g:F2}");
                sb.AppendLine($"   <color=#FF851B><b>h = {_liquidH:F2} m</b></color>");
            }
            else sb.AppendLine("   <color=#FF6B6B>ρ must be &gt; 0 to solve for h</color>");
        }
        else 
        {
            sb.AppendLine("<b><color=#FF851B>[4] Density ◄ SOLVING</color></b>");
            sb.AppendLine("   Start:    P = ρ × g × h");
            sb.AppendLine("   Rearrange: ρ = P / (g × h)");
            if (_liquidH > 0.01f)
            {
                sb.AppendLine($"   ρ = {_pressure:F2} / ({_g:F2} × {_liquidH:F2})");
                sb.AppendLine($"   ρ = {_pressure:F2} / {_g * _liquidH:F4}");
                sb.AppendLine($"   <color=#FF851B><b>ρ = {_density:F2} kg/m³</b></color>");
            }
            else sb.AppendLine("   <color=#FF6B6B>h must be &gt; 0 to solve for ρ</color>");
        }
        sb.AppendLine();

        // Step 5 uses P × A while the check line shows m × g from CalculateStats; they match when
        // pressure equals ρgh but not after a clamp in SolveReverse, as in the 50000 Pa example.
        float force = _pressure * _calculatedArea;
        sb.AppendLine("<b>[5] Force on Base</b>");
        sb.AppendLine("   F = P × A");
        sb.AppendLine($"   F = {_pressure:F2} × {_calculatedArea:F4}");
        sb.AppendLine($"   <color=#2ECC71>F = {force:F2} N</color>");

        sb.AppendLine();
        sb.AppendLine($"<size=85%><i><color=#AAAAAA>Check via F = m × g:  {_calculatedMass:F2} × {_g:F2} = {_calculatedForce:F2} N</color></i></size>");

        mathPanelText.text = sb.ToString();
    }

    /// <summary>
    /// A new shape changes the area formula, so geometry is rebuilt before the re-solve.
    /// </summary>
    void SetShape(int shapeIndex) { _currentShape = shapeIndex; UpdateGeometry(); Solve(); }

    /// <summary>
    /// Moves the height 0.5 m up or down over one second, interpolating toward a target clamped to
    /// the jar, with pour and drain buttons disabled until it ends.
    /// </summary>
    IEnumerator WaterAnimRoutine(bool filling)
    {
        _isAnimating = true;
        btnPour.interactable = false; btnDrain.interactable = false;

        if (filling) { if (pourStream) pourStream.enabled = true; if (waterPourSpriteObj) waterPourSpriteObj.SetActive(true); }

        float addAmount = 0.5f; 
        // At 2.8 m in a 3 m jar a fill targets 3 m, not 3.3 m.
        float targetH = filling ? Mathf.Min(_liquidH + addAmount, _jarHeight) : Mathf.Max(_liquidH - addAmount, 0f);
        float startH = _liquidH; float duration = 1.0f; float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            // Mathf.Lerp clamps t, so the last frame, where elapsed can pass the duration, lands
            // exactly on the target.
            _liquidH = Mathf.Lerp(startH, targetH, t);
            
            UpdateGeometry();
            UpdateInputSafe(inputLiquidHeight, sliderLiquidHeight, _liquidH, "F2");

            // Mode 1 recomputes pressure from height here; in mode 2 only geometry and the height
            // control change, leaving density and stats as they were.
            if (calcModeDropdown.value == 0) Solve();
            else if (calcModeDropdown.value == 1) { _pressure = _density * _g * _liquidH; UpdateInputSafe(inputPressure, sliderPressure, _pressure); CalculateStats(); }

            // อัปเดตลำน้ำใน Coroutine นี้ ให้ยืดลงถึงผิวน้ำ
            if (filling && pourStream && pourOrigin)
            {
                pourStream.SetPosition(0, pourOrigin.position); 
                
                // ระดับความสูงของปลายลำน้ำจะตรงกับผิวหน้าน้ำพอดี
                float surfaceY = spawnAnchor.position.y + GLASS_THICKNESS + _liquidH;
                Vector3 waterSurfacePos = new Vector3(spawnAnchor.position.x, surfaceY, spawnAnchor.position.z);
                pourStream.SetPosition(1, waterSurfacePos);
            }
            yield return null;
        }

        if (pourStream) pourStream.enabled = false; 
        if (waterPourSpriteObj) waterPourSpriteObj.SetActive(false);
        _isAnimating = false; btnPour.interactable = true; btnDrain.interactable = true;
    }

    void UpdateUIState()
    {
        // Each mode locks the controls of its unknown, and mode 1 also locks pour and drain
        // because height is then derived from pressure.
        int mode = calcModeDropdown.value; _isUpdatingUI = true;
        sliderPressure.interactable = (mode != 0); inputPressure.interactable = (mode != 0);
        sliderLiquidHeight.interactable = (mode != 1); inputLiquidHeight.interactable = (mode != 1);
        btnPour.interactable = (mode != 1); btnDrain.interactable = (mode != 1); 
        sliderDensity.interactable = (mode != 2); inputDensity.interactable = (mode != 2);
        _isUpdatingUI = false;
    }

    // --- Utils Defense ---
    void SetupSlider(Slider s, float min, float max) { if (s) { s.minValue = min; s.maxValue = max; } }
    
    /// <summary>
    /// Writes a computed value into a slider and its field with _isUpdatingUI raised, so neither
    /// control's listener runs the solver again.
    /// </summary>
    void UpdateInputSafe(TMP_InputField input, Slider slider, float value, string format = "F0")
    {
        _isUpdatingUI = true;
        if (float.IsNaN(value)) value = 0f;
        // Only the maximum grows: 60000 Pa against a 50000 max raises the max to 72000, then sets
        // the value to 60000.
        if (value > slider.maxValue) slider.maxValue = value * 1.2f;
        // Assigning value fires onValueChanged, and the bound listener returns because the flag is
        // set.
        slider.value = value;
        // Text is written in the caller's format, the one the field's binding uses (F0 unless given).
        input.text = value.ToString(format);
        _isUpdatingUI = false;
    }

    // --- ผูก Slider ↔ Input Field ให้ค่าตรงกันเสมอ ---
    // - Slider.onValueChanged: อัปเดต input.text พร้อม callback (ยิง Solve ทันที)
    // - InputField.onValueChanged: parse + clamp + อัปเดต slider.value (NoNotify เพื่อกันวน)
    void BindSliderInput(Slider slider, TMP_InputField input, System.Action<float> onChanged, string format = "F0")
    {
        // Without both controls nothing is bound, so that value has no UI path.
        if (!slider || !input) return;

        // Slider → Input (เติม format)
        slider.onValueChanged.AddListener(v =>
        {
            if (_isUpdatingUI) return;
            _isUpdatingUI = true;
            // SetTextWithoutNotify keeps the field's listener silent, so the callback runs once
            // with the slider value.
            input.SetTextWithoutNotify(v.ToString(format));
            _isUpdatingUI = false;
            onChanged?.Invoke(v);
        });

        // Input → Slider (parse + clamp)
        input.onValueChanged.AddListener(txt =>
        {
            if (_isUpdatingUI) return;
            if (!float.TryParse(txt, out float val)) return; // กัน user พิมพ์ค้าง (เช่น "-")
            // Typed values are clamped to the slider range before use, so 9000 typed for density
            // becomes 2000.
            val = Mathf.Clamp(val, slider.minValue, slider.maxValue);
            _isUpdatingUI = true;
            // SetValueWithoutNotify keeps the slider listener from echoing into the field or
            // calling onChanged twice.
            slider.SetValueWithoutNotify(val);
            _isUpdatingUI = false;
            onChanged?.Invoke(val);
        });
    }

    // จัดการตอนเริ่มกดค้าง (hold)
    void StartHoldFx(bool filling)
    {
        if (filling)
        {
            if (pourStream) pourStream.enabled = true;
            if (waterPourSpriteObj) waterPourSpriteObj.SetActive(true);
        }
    }

    // ปิดเอฟเฟกต์เมื่อปล่อยนิ้ว
    void StopHoldFx()
    {
        if (pourStream) pourStream.enabled = false;
        if (waterPourSpriteObj) waterPourSpriteObj.SetActive(false);
    }
}
