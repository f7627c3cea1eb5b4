/*
 * Simulates a block resting on or sliding down a tilted surface, and solves for normal force,
 * slope angle, static coefficient or mass depending on the dropdown mode. Start links each input
 * field to its slider through SetupBidirectional. Those callbacks write the physics fields and
 * call RecalculateUnknown, which runs the solver for the current mode; the solver writes its
 * result back through UpdateInputSafe. The shared _isUpdatingUI flag stops these writes from
 * re-entering the listeners. Each frame Update eases the surface toward _theta, recomputes forces,
 * redraws the arrows and, after RunSimulation, moves the block along the slope.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System; 

public class InclineStaticSim : MonoBehaviour
{
    // ==========================================
    // 1. References
    // ==========================================
    [Header("--- Visuals ---")]
    public Transform objectTransform; 
    public Transform surfaceTransform; 
    public VelocityGraphUI2 velocityGraph; 
    
    // Vector Arrows
    public LineRenderer arrowGravity;
    public LineRenderer arrowNormal;
    public LineRenderer arrowFriction;
    public LineRenderer arrowNet;

    [Header("--- Live Stats ---")]
    public TextMeshProUGUI liveStatsText; 
    public TextMeshProUGUI formulaText;   

    [Header("--- UI Inputs ---")]
    public TMP_Dropdown problemMode; 

    [Header("Mass (m) [kg]")]
    public TMP_InputField inputMass;
    public Slider sliderMass; 

    [Header("Slope Angle (θ) [Deg]")]
    public TMP_InputField inputAngle;
    public Slider sliderAngle; 

    [Header("Static Coeff (μs)")]
    public TMP_InputField inputMu;
    public Slider sliderMu; 
    
    [Header("Normal Reaction (R) [N]")]
    public TMP_InputField inputR;
    public Slider sliderR; 

    [Header("Friction Force (Fs) [N]")]
    public TMP_InputField inputFs;
    public Slider sliderFs; 

    [Header("--- Simulation Controls ---")]
    public Button simulateButton; 
    public Button restartButton;   
    public TextMeshProUGUI feedbackText; 

    // ==========================================
    // 2. Physics State
    // ==========================================
    private float _m = 10f, _theta = 30f, _mu = 0.5f, _g = 9.81f;
    /// <summary>
    /// _R is set only by the normal-force input in mode 3 and is read by SolveForMassFromR.
    /// </summary>
    private float _R, _Fs;
    
    private float _currentVelocity = 0f;
    private float _currentAcceleration = 0f;
    private float _simTime = 0f;
    private bool _isSimulating = false;
    
    private Vector3 _initialLocalPosition;
    /// <summary>
    /// Set while code writes to fields, sliders or interactable states, so the listeners and
    /// RecalculateUnknown return early instead of looping back.
    /// </summary>
    private bool _isUpdatingUI = false;

    // ==========================================
    // 3. Unity Lifecycle & UI Setup
    // ==========================================
    void Start()
    {
        // Parenting logic
        if (objectTransform.parent != surfaceTransform) 
            objectTransform.SetParent(surfaceTransform);
        
        // Parenting comes first, so this stored position and the local x range checked in Update
        // are both measured along the slope, and tilting the surface carries the block with it.
        _initialLocalPosition = objectTransform.localPosition;

        // Button Listeners
        simulateButton.onClick.AddListener(RunSimulation);
        restartButton.onClick.AddListener(ResetSimulation);
        problemMode.onValueChanged.AddListener(OnModeChanged);

        // --- Bidirectional Setup ---
        SetupSliderRange(sliderMass, 0.1f, 100f);
        SetupSliderRange(sliderAngle, 0f, 89f); // ปรับความชันสูงสุดเป็น 89 เพื่อป้องกันการหารด้วยศูนย์ (tan 90 = Infinity)
        SetupSliderRange(sliderMu, 0.01f, 2f);
        SetupSliderRange(sliderR, 0f, 1000f);
        SetupSliderRange(sliderFs, 0f, 1000f);

        SetupBidirectional(inputMass, sliderMass, (val) => { _m = val; RecalculateUnknown(); });
        SetupBidirectional(inputAngle, sliderAngle, (val) => { _theta = val; RecalculateUnknown(); });
        SetupBidirectional(inputMu, sliderMu, (val) => { _mu = val; RecalculateUnknown(); });
        SetupBidirectional(inputR, sliderR, (val) => { 
            // The R field only drives a result in mode 3, the one mode in which OnModeChanged
            // leaves it editable; in the other modes it shows output from UpdateDependentSliders.
            if (problemMode.value == 3) { _R = val; SolveForMassFromR(); }
        });

        // OnModeChanged(0) sets which groups can be edited; ResetSimulation then clears motion,
        // puts the block back at its start and refreshes the solved fields.
        OnModeChanged(0);
        ResetSimulation();
    }

    void Update()
    {
        float dt = Time.deltaTime;

        // 1. Smooth Rotation
        Quaternion targetRot = Quaternion.Euler(0, 0, _theta);
        // Lerping by dt*10 eases the tilt in instead of snapping it: at 60 fps about a sixth of
        // the remaining gap closes each frame. The forces use _theta directly, so for a few frames
        // they can lead the visible tilt.
        surfaceTransform.rotation = Quaternion.Lerp(surfaceTransform.rotation, targetRot, dt * 10f);

        // 2. Physics Calc
        Vector3 fGrav, fNorm, fFric, fNet;
        float accel;
        CalculatePhysics(out fGrav, out fNorm, out fFric, out fNet, out accel);

        // 3. Visuals
        UpdateVisuals(fGrav, fNorm, fFric, fNet);

        // 4. Live Stats 
        float rad = _theta * Mathf.Deg2Rad;
        // These readouts use the same formulas as CalculatePhysics: m = 10, θ = 30° and μ = 0.5
        // show R: 85.0N | Fs(max): 42.5N.
        float normalForce = _m * _g * Mathf.Cos(rad);
        float maxStatic = _mu * normalForce;

        liveStatsText.text = $"R: {normalForce:F1}N | Fs(max): {maxStatic:F1}N";

        // 5. Simulation Movement
        if (_isSimulating)
        {
            _simTime += dt;
            _currentAcceleration = accel; 
            // Velocity is updated first, and the new velocity then moves the block in this same
            // frame.
            _currentVelocity += _currentAcceleration * dt;
            
            // Translate works in the object's own space. Its local rotation is reset to identity
            // under the tilted surface, so local right runs along the slope, and a negative
            // acceleration slides the block toward local -x.
            objectTransform.Translate(Vector3.right * (_currentVelocity * dt));

            // Motion stops once the block is more than 0.4 local units from the surface origin.
            // Velocity is not cleared here.
            if (objectTransform.localPosition.x < -0.4f || objectTransform.localPosition.x > 0.4f)
                _isSimulating = false; 

            if (velocityGraph) velocityGraph.UpdateLivePoint(_simTime, _currentVelocity);
        }
    }

    // ==========================================
    // 4. Physics Logic
    // ==========================================
    private void CalculatePhysics(out Vector3 fGrav, out Vector3 fNorm, out Vector3 fFric, out Vector3 fNet, out float acceleration)
    {
        // Positive means up the slope along the surface's right axis: the down-slope gravity
        // component enters as -mathFs, and friction on a block at rest acts in the positive
        // direction.
        float thetaRad = _theta * Mathf.Deg2Rad;

        float mathR = _m * _g * Mathf.Cos(thetaRad);
        float mathFs = _m * _g * Mathf.Sin(thetaRad);

        fGrav = Vector3.down * (_m * _g);
        fNorm = surfaceTransform.up * mathR; 

        float maxStatic = _mu * mathR;
        float actualFriction = 0f;

        // While the block moves, friction takes its full value μR and opposes the velocity, so _mu
        // also serves as the sliding coefficient.
        if (Mathf.Abs(_currentVelocity) > 0.001f)
        {
            actualFriction = maxStatic;
            float dir = -Mathf.Sign(_currentVelocity);
            acceleration = (-mathFs + (dir * actualFriction)) / _m;
        }
        else
        {
            // At rest, friction matches the pull exactly as long as it can: with θ = 20°, m = 10
            // and μ = 0.5, the 33.55 N needed is within the 46.09 N available, so a = 0.
            if (mathFs <= maxStatic)
            {
                actualFriction = mathFs;
                acceleration = 0f;
            }
            else
            {
                // When the pull exceeds the limit, friction stops at μR and the block starts down
                // the slope: the defaults give (-49.05 + 42.48) / 10 = -0.66 m/s².
                actualFriction = maxStatic;
                float net = -mathFs + actualFriction;
                acceleration = net / _m;
            }
        }

        // The friction arrow lies along the surface's right axis with the magnitude chosen above,
        // and the net vector is the sum of the three drawn forces.
        fFric = surfaceTransform.right * actualFriction;
        fNet = fGrav + fNorm + fFric;
    }

    // ==========================================
    // 5. Mode Solvers
    // ==========================================
    private void RecalculateUnknown()
    {
        if (_isUpdatingUI) return;

        switch (problemMode.value)
        {
            case 0: // Find R, Fs
                UpdateDependentSliders();
                break;
            case 1: // Find theta
                SolveForCriticalAngle();
                break;
            case 2: // Find mu_s
                SolveForCriticalMu();
                break;
            // In mode 3 mass is solved only from the R field's own listener, so changes to other
            // parameters leave mass as it is.
            case 3: // Find m
                break;
        }
    }

    private void UpdateDependentSliders()
    {
        float rad = _theta * Mathf.Deg2Rad;
        float normal = _m * _g * Mathf.Cos(rad);
        float frictionMax = _mu * normal;
        
        // แสดงผล 2 ทศนิยมเสมอ
        UpdateInputSafe(inputR, sliderR, normal);
        UpdateInputSafe(inputFs, sliderFs, frictionMax);

        formulaText.text = $"R = mg cos({_theta:F0}°) = {normal:F1}N";
        
        // The block slips when the down-slope pull mg sinθ exceeds μ mg cosθ, which is the same as
        // tanθ > μ.
        if (_m * _g * Mathf.Sin(rad) > frictionMax)
             feedbackText.text = "Status: SLIPPING!";
        else
             feedbackText.text = "Status: STABLE";
    }

    private void SolveForCriticalAngle()
    {
        // Angle of repose: slipping starts where tanθ = μ, so μ = 0.5 gives 26.57°.
        float critAngle = Mathf.Atan(_mu) * Mathf.Rad2Deg;
        
        UpdateInputSafe(inputAngle, sliderAngle, critAngle);
        // _theta is assigned by hand because the guard inside UpdateInputSafe stops the slider
        // listener from setting it. UpdateDependentSliders then uses the new angle, and the two
        // lines below replace its status text.
        _theta = critAngle;
        
        UpdateDependentSliders();
        feedbackText.text = $"Critical Angle: {critAngle:F1}°";
        formulaText.text = "θ = tan⁻¹(μ)";
    }

    private void SolveForCriticalMu()
    {
        // This inverts the angle case: θ = 30° needs μ = tan 30° = 0.577. Close to 89° the tangent
        // passes the slider's maximum of 2, so the field shows 2.00 while _mu keeps the unclamped
        // value.
        float minMu = Mathf.Tan(_theta * Mathf.Deg2Rad);
        
        UpdateInputSafe(inputMu, sliderMu, minMu);
        _mu = minMu;
        
        UpdateDependentSliders();
        feedbackText.text = $"Min Static μ: {minMu:F2}";
        formulaText.text = "μ = tan(θ)";
    }

    private void SolveForMassFromR()
    {
        float rad = _theta * Mathf.Deg2Rad;
        float cosTheta = Mathf.Cos(rad);

        // A cosine below 0.01 means θ is above about 89.4°; the method then returns and changes
        // nothing.
        if (cosTheta < 0.01f) return; 

        // This rearranges R = mg cosθ: R = 84.96 N at 30° gives 84.96 / (9.81 × 0.866) = 10 kg.
        float calcMass = _R / (_g * cosTheta);
        
        UpdateInputSafe(inputMass, sliderMass, calcMass);
        _m = calcMass;

        // The Fs field shows the maximum static friction μR, for example 0.5 × 84.96 = 42.48 N.
        float maxFs = _mu * _R;
        UpdateInputSafe(inputFs, sliderFs, maxFs);
        
        feedbackText.text = $"Mass needed: {_m:F2} kg";
        formulaText.text = "m = R / (g cos θ)";
    }

    // ==========================================
    // 6. Simulation Control
    // ==========================================
    private void RunSimulation()
    {
        // Clearing velocity before the run makes CalculatePhysics take the at-rest branch on the
        // first frame, so a stable setup stays still.
        _simTime = 0;
        _currentVelocity = 0;
        _currentAcceleration = 0;
        ResetObjectPosition();
        if(velocityGraph) velocityGraph.InitializeGraph(0, 10f, 5f);
        _isSimulating = true;
    }

    private void ResetSimulation()
    {
        _isSimulating = false;
        _simTime = 0;
        _currentVelocity = 0;
        _currentAcceleration = 0;
        ResetObjectPosition();
        RecalculateUnknown(); 
    }

    private void ResetObjectPosition()
    {
        if (objectTransform)
        {
            objectTransform.localPosition = _initialLocalPosition;
            objectTransform.localRotation = Quaternion.identity;
        }
    }

    // ==========================================
    // 7. UI Helpers & Visuals
    // ==========================================
    private void OnModeChanged(int mode)
    {
        // The flag stays set while interactable states change. Every group is first unlocked
        // except R and Fs, which are outputs by default, and then the case locks the unknown for
        // the chosen mode.
        _isUpdatingUI = true;
        SetGroupInteractable(inputMass, sliderMass, true);
        SetGroupInteractable(inputAngle, sliderAngle, true);
        SetGroupInteractable(inputMu, sliderMu, true);
        SetGroupInteractable(inputR, sliderR, false); 
        SetGroupInteractable(inputFs, sliderFs, false);

        switch (mode)
        {
            case 0: feedbackText.text = "Adjust Slope & Mass"; break;
            case 1: SetGroupInteractable(inputAngle, sliderAngle, false); feedbackText.text = "Calculating Angle of Repose"; break;
            case 2: SetGroupInteractable(inputMu, sliderMu, false); feedbackText.text = "Calculating Min Friction Coeff"; break;
            case 3: SetGroupInteractable(inputMass, sliderMass, false); SetGroupInteractable(inputR, sliderR, true); feedbackText.text = "Set Normal Force (R)"; break;
        }
        _isUpdatingUI = false;
        // This runs only after the flag is cleared, because RecalculateUnknown returns at once
        // while it is set.
        RecalculateUnknown();
    }

    private void UpdateVisuals(Vector3 g, Vector3 n, Vector3 f, Vector3 net)
    {
        DrawArrow(arrowGravity, g);
        DrawArrow(arrowNormal, n);
        DrawArrow(arrowFriction, f);
        // The net arrow is shifted 0.1 along -z, so it does not lie exactly on the other arrows
        // drawn from the same point.
        DrawArrow(arrowNet, net, new Vector3(0, 0, -0.1f));
    }

    private void DrawArrow(LineRenderer lr, Vector3 vector, Vector3 offset = default)
    {
        if (lr == null) return;
        // Vectors under 0.1 N hide their line by clearing its points, for example zero friction on
        // a flat surface.
        if (vector.magnitude < 0.1f) { lr.positionCount = 0; return; }

        // The scale is 0.02 world units per newton: the 98.1 N weight of a 10 kg block draws 1.96
        // units long.
        float scale = 0.02f; 
        Vector3 start = objectTransform.position + offset;
        Vector3 end = start + (vector * scale);
        
        lr.positionCount = 2;
        lr.SetPosition(0, start);
        lr.SetPosition(1, end);
        lr.widthMultiplier = 1f; 
        lr.startWidth = 0.08f; 
        lr.endWidth = 0.15f;  
    }

    private void UpdateInputSafe(TMP_InputField input, Slider slider, float value)
    {
        _isUpdatingUI = true;

        // NaN or infinity, such as the tangent of 90°, becomes 0, and the value is then clamped so
        // the field and the slider show the same number.
        if(float.IsNaN(value) || float.IsInfinity(value)) value = 0;
        if (value > slider.maxValue) value = slider.maxValue; 
        if (value < slider.minValue) value = slider.minValue;

        slider.value = value;
        // บังคับแสดงทศนิยม 2 ตำแหน่งเสมอ
        input.text = value.ToString("F2"); 
        _isUpdatingUI = false;
    }

    private static void SetupSliderRange(Slider s, float min, float max)
    {
        if (s == null) return;
        s.minValue = min;
        s.maxValue = max;
    }

    private void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
    {
        // A slider change runs the callback and then copies the value into the field, unless the
        // user is typing there and would lose the text being entered.
        slider.onValueChanged.AddListener((val) => {
            if (_isUpdatingUI) return;

            onValueChange(val);

            if (!input.isFocused)
                input.text = val.ToString("F2"); // บังคับ 2 ทศนิยมเมื่อปรับ Slider
        });

        input.onValueChanged.AddListener((text) => {
            if (_isUpdatingUI) return;

            // Partial text, such as an empty field or a lone minus sign, fails to parse and is
            // ignored until it becomes a number.
            if (!float.TryParse(text, out float val)) return;
            onValueChange(val);

            // Setting the slider fires its own listener, so the callback runs a second time with
            // the slider's clamped value; the 0.01 tolerance skips this when the two already
            // agree.
            if (Mathf.Abs(slider.value - val) > 0.01f)
                slider.value = val;
        });
    }

    private static void SetGroupInteractable(TMP_InputField input, Slider slider, bool state)
    {
        if (input) input.interactable = state;
        if (slider) slider.interactable = state;
    }
}
