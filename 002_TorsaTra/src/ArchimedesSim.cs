using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Drives an object on a spring scale through a chosen submersion fraction and shows weight in air,
/// buoyant force and apparent weight. Each reading is recomputed from the private fields in
/// UpdateSim, so any change to a field must be followed by a call to it.
/// </summary>
public class ArchimedesSim : MonoBehaviour
{
    [Header("--- Scene Objects ---")]
    public Transform tankWater;          // Main Tank
    public Transform displacementWater;  // Overflow Visualization
    public Transform physicsObject;      // The Main Sphere/Cube
    public Transform springScale;        // The Red Needle
    public LineRenderer stringLine;      // The String connecting Scale to Sphere

    [Header("--- FBD Arrows ---")]
    public LineRenderer arrowGravity;    // Red
    public LineRenderer arrowBuoyancy;   // Blue
    public LineRenderer arrowTension;    // Black

    [Header("--- UI: Inputs ---")]
    public TMP_Dropdown fluidTypeDropdown; 
    public TMP_Dropdown objMatDropdown;
    
    [Header("--- Control Sliders ---")]
    public Slider sliderSubmersion;      // 0 to 1 (0 to 100%)
    public TextMeshProUGUI textSubmersion;
    
    public Slider sliderObjVolume;
    public TMP_InputField inputObjVolume; 

    public Slider sliderFluidDensity;
    public TMP_InputField inputFluidDensity; 

    [Header("--- Readings (The Science) ---")]
    public TextMeshProUGUI txtWeightAir;
    public TextMeshProUGUI txtWeightApparent;
    public TextMeshProUGUI txtBuoyantForce;
    public TextMeshProUGUI txtDisplacedWeight;
    public TextMeshProUGUI txtConclusion;

    // --- Internal Variables ---
    private float _rhoFluid = 1000f; // Density of Fluid (kg/m³)
    private float _rhoObj = 2000f;   // Density of Object
    private float _volObj = 1.0f;    // Volume of Object (m³)
    /// <summary>
    /// Read as a fraction, so 0.5 means half the volume is under the surface and the label shows
    /// 50%.
    /// </summary>
    private float _percentSubmerged = 0f; // 0.0 to 1.0

    private float _baseWaterHeight = 2.0f; // Initial height of water
    /// <summary>
    /// Converts displaced volume to rise height. For example, 2 m³ displaced gives a rise of 0.2.
    /// </summary>
    private float _tankArea = 10.0f; // Area of Tank (10m x 1m) represents m²

    private const float _g = 9.81f;
    /// <summary>
    /// Set while code writes to a slider or input field, so that their listeners do not feed the
    /// value back in and rerun the simulation halfway through.
    /// </summary>
    private bool _isUpdatingUI = false;

    // --- 1. INITIALIZATION ---
    void Start()
    {
        // Setup Sliders
        SetupSlider(sliderObjVolume, 0.5f, 5.0f); 
        // The fluid presets of 900, 1000 and 1400 all fall inside this range, so pushing them into
        // the slider does not clamp them.
        SetupSlider(sliderFluidDensity, 500f, 2000f); 
        SetupSlider(sliderSubmersion, 0f, 1f);

        // Listeners
        sliderSubmersion.onValueChanged.AddListener((float v) => { _percentSubmerged = v; UpdateSim(); });

        SetupBidirectional(inputObjVolume, sliderObjVolume, (float v) => { _volObj = v; UpdateSim(); });
        SetupBidirectional(inputFluidDensity, sliderFluidDensity, (float v) => { _rhoFluid = v; UpdateSim(); });

        fluidTypeDropdown.onValueChanged.AddListener(OnFluidChanged);
        objMatDropdown.onValueChanged.AddListener(OnMaterialChanged);

        // Initial Calls
        OnFluidChanged(0); // Water
        OnMaterialChanged(0); // Wood
        UpdateSim();
    }

    void Update()
    {
        // CONSTRAINT: String ALWAYS connects Spring to Object
        // Needle (Spring) -> Object (Top)
        if (stringLine != null && springScale != null && physicsObject != null)
        {
            // Runs every frame rather than in UpdateSim, so the string stays attached even if the
            // object moves by some other route.
            stringLine.SetPosition(0, springScale.position);
            stringLine.SetPosition(1, physicsObject.position);
        }
    }

    // --- 2. THE PHYSICS ENGINE ---
    private void UpdateSim()
    {
        // 1. Calculate Forces
        float massObj = _rhoObj * _volObj;
        // Example with the defaults: 2000 × 1 × 9.81 gives 19620 N.
        float weightAir = massObj * _g;
        
        // Volume of fluid displaced (based on submersion %)
        float vDisplaced = _volObj * _percentSubmerged;
        
        // Archimedes Principle: FB = ρf * Vdisp * g
        float forceBuoyancy = _rhoFluid * vDisplaced * _g;
        
        // Apparent Weight = Weight_Air - FB
        float tension = weightAir - forceBuoyancy;
        
        // Weight of displaced water
        float waterDisplaced = forceBuoyancy; // Numerically same in SI units (N)

        // 2. Visual Scaling (Volume -> Scale)
        float newSize = Mathf.Pow(_volObj, 1f / 3f);
        physicsObject.localScale = Vector3.one * newSize;

        // 3. VISUAL BOBBING LOGIC (Percentage Based)
        // We calculate Y position directly from Percentage, NOT from Fluid Density.
        // 0% Submersion -> Object Bottom at Water Surface
        // 100% Submersion -> Object Top at Water Surface
        
        float tankBottomY = tankWater.position.y;
        // Treats the tank's position as the bottom and half the base height as the surface. The
        // same expression is repeated at line 140, so both must change together.
        float currentWaterLevel = tankBottomY + _baseWaterHeight / 2f;
        
        // Target Y for Object CENTER
        // If 0%: Center = Water + (Size/2)
        // If 100%: Center = Water - (Size/2)
        float yTop = currentWaterLevel + (newSize / 2f);
        float yBottom = currentWaterLevel - (newSize / 2f);
        
        // At 0 the object sits with its bottom on the surface, and at 1 with its top on the
        // surface. Fluid density plays no part in this.
        float targetY = Mathf.Lerp(yTop, yBottom, _percentSubmerged);
        
        // X and Z are always set to 0, so the object is placed at the world origin line whatever
        // the tank's position is.
        physicsObject.position = new Vector3(0, targetY, 0);

        // 4. Displacement Visual (Water Level Rise)
        // Area of tank approx 10m²
        float riseHeight = vDisplaced / _tankArea; // Rise = Vol / Area
        
        if (displacementWater != null)
        {
            displacementWater.localScale = new Vector3(tankWater.localScale.x, riseHeight, tankWater.localScale.z);
            
            // Start at the water surface
            float startY = tankBottomY + _baseWaterHeight / 2f;
            // Offset by half the height because a scaled object grows around its center, so this
            // keeps its bottom on the surface.
            displacementWater.position = new Vector3(tankWater.position.x, startY + (riseHeight / 2f), tankWater.position.z);
        }

        // 5. Update Physics Arrows
        DrawArrow(arrowGravity, physicsObject.position, Vector3.down * Mathf.Clamp(weightAir * 0.05f, 0.5f, 3f));
        DrawArrow(arrowBuoyancy, physicsObject.position + (Vector3.down * newSize / 2f), Vector3.up * Mathf.Clamp(forceBuoyancy * 0.05f, 0f, 3f));
        
        // Tension Logic for Arrow
        float visualTension = Mathf.Max(0, tension); // Don't show negative tension
        // The tension arrow starts at the top face, where the string attaches. When buoyancy
        // exceeds weight, the tension is zero and DrawArrow hides the arrow.
        DrawArrow(arrowTension, physicsObject.position + (Vector3.up * newSize / 2f), Vector3.up * Mathf.Clamp(visualTension * 0.05f, 0f, 3f));

        // 6. Update UI Text
        textSubmersion.text = $"†Wvev‡bvi cwigvb: {_percentSubmerged * 100f:F0}%";

        txtWeightAir.text = $"Avmj IRb: {weightAir:F1} wbDUb";
        
        // "AvcvZ IRb" (Apparent Weight) = Avmj IRb - cøeZv, clamped at 0
        float apparentWeight = Mathf.Max(0, weightAir - forceBuoyancy);
        txtWeightApparent.text = $"AvcvZ IRb: {apparentWeight:F1} wbDUb";
        
        txtBuoyantForce.text = $"cøeZv: {forceBuoyancy:F1} wbDUb";
        txtDisplacedWeight.text = $"nviv‡bv IRb:{waterDisplaced:F1} wbDUb";
        
        // State Analysis
        if (Mathf.Abs(forceBuoyancy - waterDisplaced) < 0.1f) 
        {
             txtConclusion.text = "cÖgvwbZt cøeZv = nviv‡bv IRb/AcmvwiZ cvwbi IRb";
        }
        else
        {
            txtConclusion.text = "wnmve Pj‡Q...";
        }
    }

    // --- 3. HELPER FUNCTIONS ---
    private void OnFluidChanged(int index)
    {
        // Any index other than 0 to 2 leaves the density unchanged but still resyncs the controls
        // and reruns the simulation.
        switch (index)
        {
            case 0: _rhoFluid = 1000f; ChangeWaterColor(new Color(0, 0.5f, 1f, 0.4f)); break; // Water
            case 1: _rhoFluid = 900f; ChangeWaterColor(new Color(1f, 0.9f, 0.1f, 0.6f)); break; // Oil
            case 2: _rhoFluid = 1400f; ChangeWaterColor(new Color(1f, 0.6f, 0f, 0.8f)); break; // Syrup
        }
        // Keep the input field in sync
        UpdateInputSafe(inputFluidDensity, sliderFluidDensity, _rhoFluid);
        UpdateSim();
    }

    private void OnMaterialChanged(int index)
    {
        switch (index)
        {
            case 0: _rhoObj = 1900f; ChangeObjColor(Color.red); break; // Wood
            case 1: _rhoObj = 700f; ChangeObjColor(new Color(0.6f, 0.3f, 0f)); break; // Wax/Foam
            case 2: _rhoObj = 19300f; ChangeObjColor(Color.yellow); break; // Gold
        }
        // The object material has no input field, so no resync is needed here, unlike for the
        // fluid.
        UpdateSim();
    }

    private void ChangeWaterColor(Color c)
    {
        if (tankWater) tankWater.GetComponent<Renderer>().material.color = c;
        // The displaced layer is drawn at half the fluid's brightness and almost opaque, so it
        // stands apart from the tank.
        if (displacementWater) displacementWater.GetComponent<Renderer>().material.color = new Color(c.r * 0.5f, c.g * 0.5f, c.b * 0.5f, 0.9f);
    }

    private void ChangeObjColor(Color c)
    {
        if (physicsObject) physicsObject.GetComponent<Renderer>().material.color = c;
    }

    private void DrawArrow(LineRenderer lr, Vector3 start, Vector3 dirVec)
    {
        if (!lr) return;
        // Arrows shorter than 0.1 are hidden entirely instead of being drawn as a stub.
        if (dirVec.magnitude < 0.1f) { lr.positionCount = 0; return; }
        lr.positionCount = 2;
        lr.SetPosition(0, start);
        lr.SetPosition(1, start + dirVec);
        lr.startWidth = 0.1f;
        lr.endWidth = 0.25f;
    }

    // --- UI SETUP HELPERS ---
    private void SetupSlider(Slider s, float min, float max)
    {
        if (!s) return;
        s.minValue = min;
        s.maxValue = max;
    }

    private void SetupBidirectional(TMP_InputField input, Slider slider, System.Action<float> onValueChange)
    {
        slider.onValueChanged.AddListener((float val) => {
            if (_isUpdatingUI) return;
            onValueChange.Invoke(val);
            // Skipped while the user is typing, so the field is not overwritten under the cursor.
            if (!input.isFocused) input.text = val.ToString("F1");
        });

        input.onValueChanged.AddListener((string text) => {
            if (_isUpdatingUI) return;
            // Text that fails to parse, such as an empty field or a lone minus sign, is ignored.
            // Parsing follows the current culture.
            if (float.TryParse(text, out float result))
            {
                onValueChange.Invoke(result);
                // This assignment clamps the value to the slider's range, but the callback has
                // already received the unclamped value.
                slider.value = result;
            }
        });
    }
    // Helper to update UI safely from code
    private void UpdateInputSafe(TMP_InputField input, Slider slider, float value)
    {
        _isUpdatingUI = true;
        slider.value = value;
        input.text = value.ToString("F1"); // Updates visual text
        _isUpdatingUI = false;
    }
}
