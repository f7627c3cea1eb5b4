/*
 * Simulates a block pulled across level ground by a force angled above the horizontal against
 * kinetic friction, and solves for acceleration, force, mass or kinetic coefficient depending on
 * the dropdown mode. SetupBidirectional links each field to its slider and writes the physics
 * fields. RecalculateUnknown then runs a solver, which writes its result back through
 * UpdateInputSafe under the shared _isUpdatingUI guard. Each frame Update draws the force arrows
 * from CalculateForces. After RunSimulation it integrates velocity from the stored acceleration
 * _a, stops at colliders tagged Boundary and plots the velocity on the graph.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System; 

public class KineticFrictionSim : MonoBehaviour
{
    // ==========================================
    // 1. References
    // ==========================================
    [Header("--- Graph System ---")]
    public VelocityGraphUI2 velocityGraph;

    [Header("--- Setup References ---")]
    public Transform objectTransform;       
    public Transform surfaceTransform;     
    public LineRenderer arrowGravity;      
    public LineRenderer arrowNormal;       
    public LineRenderer arrowFriction;     
    public LineRenderer arrowApplied;       
    public LineRenderer arrowNet;

    [Header("--- Live Stats ---")]
    public TextMeshProUGUI liveStatsText; 
    public TextMeshProUGUI frictionStatsText;    

    [Header("--- UI Inputs ---")]
    public TMP_Dropdown problemMode;
    
    [Header("Mass (m) [kg]")]
    public TMP_InputField inputMass;
    public Slider sliderMass; 

    [Header("Applied Force (F) [N]")]
    public TMP_InputField inputForce;
    public Slider sliderForce; 

    [Header("Acceleration (a) [m/s²]")]
    public TMP_InputField inputAccel;
    public Slider sliderAccel; 

    [Header("Kinetic Coeff (μk)")]
    public TMP_InputField inputMuK;
    public Slider sliderMuK; 

    [Header("Pull Angle (θ) [Deg]")]
    public TMP_InputField inputAngle;
    public Slider sliderAngle; 

    [Header("--- Simulation Controls ---")]
    public Button simulateButton; 
    public Button restartButton;   
    public TextMeshProUGUI feedbackText; 

    // ==========================================
    // 2. Physics State
    // ==========================================
    private float _m = 10f, _F = 50f, _a = 0f, _theta = 0f, _muK = 0.3f, _g = 9.81f;
    
    private float _currentVelocity = 0f;
    private float _simTime = 0f;
    private bool _isSimulating = false;
    /// <summary>
    /// This world position is captured in Start; it is used to restore the block and to measure the
    /// 100-unit travel limit.
    /// </summary>
    private Vector3 _initialPosition; 
    /// <summary>
    /// Set while code writes to fields or changes modes, so the listeners and RecalculateUnknown
    /// return early.
    /// </summary>
    private bool _isUpdatingUI = false;

    // ==========================================
    // 3. Unity Lifecycle
    // ==========================================
    void Start()
    {
        _initialPosition = objectTransform.position;
        
        simulateButton.onClick.AddListener(RunSimulation);
        restartButton.onClick.AddListener(ResetSimulation);
        problemMode.onValueChanged.AddListener(OnModeChanged);

        // --- Bidirectional Setup ---
        SetupSliderRange(sliderMass, 0.1f, 100f);
        SetupSliderRange(sliderForce, 0f, 500f);
        SetupSliderRange(sliderAccel, 0f, 20f);
        SetupSliderRange(sliderMuK, 0.01f, 1.5f);
        SetupSliderRange(sliderAngle, 0f, 60f);

        SetupBidirectional(inputMass, sliderMass, (val) => { _m = val; RecalculateUnknown(); });
        SetupBidirectional(inputForce, sliderForce, (val) => { _F = val; RecalculateUnknown(); });
        SetupBidirectional(inputAccel, sliderAccel, (val) => { _a = val; RecalculateUnknown(); });
        SetupBidirectional(inputMuK, sliderMuK, (val) => { _muK = val; RecalculateUnknown(); });
        SetupBidirectional(inputAngle, sliderAngle, (val) => { _theta = val; RecalculateUnknown(); });

        // Mode 0 locks the acceleration field before the first solve; ResetSimulation then clears
        // the run state and fills in the solved value.
        OnModeChanged(0); 
        ResetSimulation(); 
    }

    void Update()
    {
        Vector3 fGrav, fNorm, fFric, fApp, fNet;
        float fkMag;
        // Forces are recomputed each frame for the arrows and the fk readout, but the motion below
        // uses _a, the value in the acceleration field, and not this net force.
        CalculateForces(out fGrav, out fNorm, out fFric, out fApp, out fNet, out fkMag);

        UpdateVisuals(fGrav, fNorm, fFric, fApp, fNet);

        frictionStatsText.text = $"Kinetic Friction (fk): {fkMag:F2} N";

        if (_isSimulating)
        {
            float dt = Time.deltaTime;
            _simTime += dt;
            
            // With constant acceleration, velocity after t seconds is a·t, so a = 2.06 gives 10.3
            // m/s at 5 s.
            _currentVelocity += _a * dt; 
            
            float moveAmt = _currentVelocity * dt;
            Vector3 moveDir = objectTransform.right;
            // The ray reaches 0.55 units past the block's position plus this frame's step, so a
            // Boundary collider in that range is found before the block moves into it.
            float rayLen = ( 0.5f + Mathf.Abs(moveAmt) ) + 0.05f; 
            
            bool hitWall = false;
            // A hit on a collider without the Boundary tag leaves the motion unchanged.
            if (Physics.Raycast(objectTransform.position, moveDir, out RaycastHit hit, rayLen))
            {
                if (hit.collider.CompareTag("Boundary"))
                {
                    hitWall = true;
                    _isSimulating = false;
                    _currentVelocity = 0f;
                }
            }

            // On the frame the run stops, the step is skipped so the block stays short of the
            // boundary.
            if (!hitWall)
            {
                objectTransform.Translate(Vector3.right * moveAmt);
            }

            if (velocityGraph) velocityGraph.UpdateLivePoint(_simTime, _currentVelocity);
            
            liveStatsText.text = $"t: {_simTime:F1}s | a: {_a:F2} m/s²";
            
            // A run also ends once the block is more than 100 world units from its start along x.
            if (Mathf.Abs(objectTransform.position.x - _initialPosition.x) > 100f)
                _isSimulating = false; 
        }
    }

    // ==========================================
    // 4. Physics Logic
    // ==========================================
    private void CalculateForces(out Vector3 fGrav, out Vector3 fNorm, out Vector3 fFric, out Vector3 fApp, out Vector3 fNet, out float fkMag)
    {
        // The pull splits into fx along the floor and fy lifting the block. Lifting lowers the
        // normal force, which is floored at 0 once F sinθ exceeds mg. For example, F = 50, θ = 30°
        // and m = 10 give fx = 43.30, fy = 25, N = 73.1, and fk = 21.93 at μk = 0.3.
        float thetaRad = _theta * Mathf.Deg2Rad;
        float fx = _F * Mathf.Cos(thetaRad);
        float fy = _F * Mathf.Sin(thetaRad);

        float N = (_m * _g) - fy;
        if (N < 0) N = 0; 

        fkMag = _muK * N;

        fGrav = Vector3.down * (_m * _g);
        fNorm = Vector3.up * N;
        // Friction is drawn pointing left, against the positive x direction in which the block
        // moves.
        fFric = Vector3.left * fkMag; 
        fApp = new Vector3(fx, fy, 0);

        // Only a horizontal net force is drawn, because vertical forces are treated as balanced:
        // the example above gives 43.30 - 21.93 = 21.37 N.
        float netX = fx - fkMag;
        fNet = Vector3.right * netX; 
    }

    private void RecalculateUnknown()
    {
        if (_isUpdatingUI) return;

        switch (problemMode.value)
        {
            case 0: // Find Acceleration (a)
                SolveForAcceleration();
                break;
            case 1: // Find Force (F)
                SolveForForce();
                break;
            case 2: // Find Mass (m)
                SolveForMass();
                break;
            case 3: // Find Friction Coeff (μk)
                SolveForMuK();
                break;
            // Mode 4 reports fk and also fills in acceleration, the field that is locked in this
            // mode.
            case 4: // Find Kinetic Friction Force (fk)
                CalculateFkDisplay();
                break;
        }
    }

    private void SolveForAcceleration()
    {
        float thetaRad = _theta * Mathf.Deg2Rad;
        float fx = _F * Mathf.Cos(thetaRad);
        float fy = _F * Mathf.Sin(thetaRad);
        
        float N = (_m * _g) - fy;
        if (N < 0) N = 0;
        float fk = _muK * N;
        
        // For example, F=50, theta=0, m=10, mu=0.3 gives fk = 29.43 and a = (50 - 29.43) / 10 =
        // 2.06 m/s². A pull weaker than the friction leaves the block at rest, so a negative
        // result is floored at 0.
        float calcAccel = Mathf.Max(0f, (fx - fk) / _m);
        
        UpdateInputSafe(inputAccel, sliderAccel, calcAccel);
        _a = calcAccel;

        feedbackText.text = $"Calculated a: {_a:F2} m/s²";
    }

    private void SolveForForce()
    {
        float thetaRad = _theta * Mathf.Deg2Rad;
        
        // Solved from F cosθ - μk(mg - F sinθ) = ma, which gives F = m(a + μk g) / (cosθ + μk
        // sinθ); a denominator that is near zero or negative leaves F unchanged.
        float denom = Mathf.Cos(thetaRad) + (_muK * Mathf.Sin(thetaRad));
        if (denom < 0.001f) return; 

        // Example: m = 10, a = 2, μk = 0.3 and θ = 0 give 10 × (2 + 2.943) / 1 = 49.43 N.
        float calcForce = (_m * (_a + (_muK * _g))) / denom;
        
        UpdateInputSafe(inputForce, sliderForce, calcForce);
        _F = calcForce;
        feedbackText.text = $"Req. Force: {_F:F1} N";
    }

    private void SolveForMass()
    {
        float thetaRad = _theta * Mathf.Deg2Rad;
        // The same equation solved for m gives m = F(cosθ + μk sinθ) / (a + μk g): F = 50, θ = 0,
        // μk = 0.3 and a = 2 give 50 / 4.943 = 10.12 kg.
        float num = _F * (Mathf.Cos(thetaRad) + (_muK * Mathf.Sin(thetaRad)));
        float denom = _a + (_muK * _g);
        
        if (denom < 0.001f) return;

        float calcMass = num / denom;
        UpdateInputSafe(inputMass, sliderMass, calcMass);
        _m = calcMass;
        feedbackText.text = $"Calculated Mass: {_m:F2} kg";
    }

    private void SolveForMuK()
    {
        float thetaRad = _theta * Mathf.Deg2Rad;
        float fx = _F * Mathf.Cos(thetaRad);
        float fy = _F * Mathf.Sin(thetaRad);
        float N = (_m * _g) - fy;

        // A normal force at or below 0.1 N would leave almost nothing to divide by, so only a
        // message is shown and μk is unchanged.
        if (N <= 0.1f)
        {
             feedbackText.text = "Flying / No Normal Force"; return;
        }

        // Friction is whatever horizontal pull is left after producing m·a: F = 50, m = 10, a = 2
        // and θ = 0 give (50 - 20) / 98.1 = 0.306.
        float netFric = fx - (_m * _a);
        
        float calcMuK = netFric / N;
        // A negative result means the pull alone cannot reach the requested acceleration; it is
        // shown as 0.
        if (calcMuK < 0) calcMuK = 0; 
        
        UpdateInputSafe(inputMuK, sliderMuK, calcMuK);
        _muK = calcMuK;
        feedbackText.text = $"Calc μk: {_muK:F3}";
    }

    private void CalculateFkDisplay()
    {
        float thetaRad = _theta * Mathf.Deg2Rad;
        // This normal force matches the one in CalculateForces, so this fk agrees with the live
        // readout.
        float N = (_m * _g) - (_F * Mathf.Sin(thetaRad));
        if(N < 0) N = 0; // Ensure N doesn't go negative
        
        float fk = _muK * N;
        // SolveForAcceleration fills the locked acceleration field and writes its own feedback,
        // which the next line then replaces with the friction value.
        SolveForAcceleration(); 

        feedbackText.text = $"Kinetic Friction Fk = {fk:F1} N";
    }

    // ==========================================
    // 5. Simulation Control
    // ==========================================
    private void RunSimulation()
    {
        ResetObjectPosition(); 
        _simTime = 0f;
        _currentVelocity = 0f;
        // Only editable fields are read. The locked unknown holds a solved number or "?", and
        // RecalculateUnknown on the next line recomputes it from the parsed inputs.
        ParseInputs(); 
        RecalculateUnknown(); 

        if(velocityGraph) 
        {
            // The graph bound is the speed reached after 5 s at constant a, so a = 2.06 gives
            // 10.3; with zero acceleration it falls back to 10.
            float maxV = (_a > 0) ? _a * 5f : 10f;
            velocityGraph.InitializeGraph(0f, maxV, 5f);
        }

        _isSimulating = true;
    }

    private void ResetSimulation()
    {
        _isSimulating = false;
        _simTime = 0;
        _currentVelocity = 0;
        ResetObjectPosition();
        
        // "Ready" is usually replaced at once, because each solver that completes in
        // RecalculateUnknown writes its own feedback.
        feedbackText.text = "Ready";
        liveStatsText.text = "t: 0.0s";

        if(velocityGraph) velocityGraph.InitializeGraph(0, 0, 10);
        RecalculateUnknown();
    }
    
    private void ResetObjectPosition()
    {
        objectTransform.position = _initialPosition;
        objectTransform.rotation = Quaternion.identity;
    }

    private void UpdateInputSafe(TMP_InputField input, Slider slider, float value)
    {
        _isUpdatingUI = true;
        
        if(float.IsNaN(value) || float.IsInfinity(value)) value = 0;
        // Only the slider is clamped and the field's text keeps the full value, so a solved force
        // of 620 N reads 620.00 while the slider sits at 500. NaN or infinity is shown as 0.
        if (value > slider.maxValue) slider.value = slider.maxValue; 
        else if (value < slider.minValue) slider.value = slider.minValue;
        else slider.value = value;

        input.text = value.ToString("F2"); // บังคับ 2 ตำแหน่ง
        _isUpdatingUI = false;
    }

    private void ParseInputs()
    {
        // A read is skipped when its field is locked or its text fails to parse, leaving the
        // previous value in place.
        if (inputMass.interactable && float.TryParse(inputMass.text, out float m)) _m = m;
        if (inputForce.interactable && float.TryParse(inputForce.text, out float f)) _F = f;
        if (inputAccel.interactable && float.TryParse(inputAccel.text, out float a)) _a = a;
        if (inputMuK.interactable && float.TryParse(inputMuK.text, out float muK)) _muK = muK;
        if (inputAngle.interactable && float.TryParse(inputAngle.text, out float theta)) _theta = theta;
    }

    // ==========================================
    // 6. UI & Visuals
    // ==========================================
    private void OnModeChanged(int mode)
    {
        // The flag stays set while groups are unlocked and the unknown's text is set to "?", so
        // those writes never reach the listeners. RecalculateUnknown runs only after the flag is
        // cleared.
        _isUpdatingUI = true;

        SetGroupInteractable(inputMass, sliderMass, true);
        SetGroupInteractable(inputForce, sliderForce, true);
        SetGroupInteractable(inputAccel, sliderAccel, true);
        SetGroupInteractable(inputMuK, sliderMuK, true);
        SetGroupInteractable(inputAngle, sliderAngle, true);

        switch(mode)
        {
            case 0:
                SetGroupInteractable(inputAccel, sliderAccel, false);
                inputAccel.text = "?";
                feedbackText.text = "Find Acceleration"; 
                break;

            case 1:
                SetGroupInteractable(inputForce, sliderForce, false);
                inputForce.text = "?";
                feedbackText.text = "Find Required Force";
                break;

            case 2:
                SetGroupInteractable(inputMass, sliderMass, false);
                inputMass.text = "?";
                feedbackText.text = "Find Mass";
                break;

            case 3:
                SetGroupInteractable(inputMuK, sliderMuK, false);
                inputMuK.text = "?";
                feedbackText.text = "Find Kinetic Coeff";
                break;
                
            case 4:
                // Mode 4 locks the acceleration field, as mode 0 does, because CalculateFkDisplay
                // solves for it.
                SetGroupInteractable(inputAccel, sliderAccel, false);
                inputAccel.text = "?";
                feedbackText.text = "Calculating Fk";
                break;
        }

        _isUpdatingUI = false;
        RecalculateUnknown();
    }

    private void UpdateVisuals(Vector3 g, Vector3 n, Vector3 f, Vector3 app, Vector3 net)
    {
        DrawArrow(arrowGravity, g);
        DrawArrow(arrowNormal, n);
        DrawArrow(arrowFriction, f);
        DrawArrow(arrowApplied, app);
        // The net arrow is shifted 0.1 along -z, so it does not lie exactly on the other arrows
        // drawn from the same point.
        DrawArrow(arrowNet, net, new Vector3(0, 0, -0.1f));
    }

    private void DrawArrow(LineRenderer lr, Vector3 vector, Vector3 offset = default)
    {
        if (lr == null) return;
        // Vectors under 0.1 N hide their line by clearing its points.
        if (vector.magnitude < 0.1f) { lr.positionCount = 0; return; }

        // The scale is 0.03 world units per newton: the 98.1 N weight of a 10 kg block draws 2.94
        // units long.
        float scale = 0.03f;
        Vector3 start = objectTransform.position + offset; 
        Vector3 end = start + (vector * scale);

        lr.positionCount = 2;
        lr.SetPosition(0, start);
        lr.SetPosition(1, end);
        lr.widthMultiplier = 1f;
        lr.startWidth = 0.08f; 
        lr.endWidth = 0.15f;   
    }

    private static void SetupSliderRange(Slider s, float min, float max)
    {
        if (s == null) return;
        s.minValue = min;
        s.maxValue = max;
    }

    private void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
    {
        // โค้ดส่วนนี้ยังคงทำงาน ทำให้เมื่อ slider เคลื่อน จะอัปเดต text ให้เป็น 2 ทศนิยม
        slider.onValueChanged.AddListener((val) => {
            if (_isUpdatingUI) return;
            onValueChange(val);
            // The value is not copied into the field while the user is typing in it, which would
            // overwrite the text being entered.
            if (!input.isFocused)
                input.text = val.ToString("F2"); // Slider -> Text: 2 ทศนิยม
        });

        input.onValueChanged.AddListener((text) => {
            if (_isUpdatingUI) return;
            // Partial text, such as an empty field or a lone minus sign, is ignored until it
            // parses.
            if (!float.TryParse(text, out float val)) return;
            onValueChange(val);
            // Setting the slider fires its own listener, so the callback runs again with the
            // slider's clamped value; the 0.01 tolerance skips this when the two already agree.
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
