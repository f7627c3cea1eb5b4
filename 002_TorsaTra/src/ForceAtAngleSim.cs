/*
 * Simulates a block pulled across a flat surface by a force at an angle, with friction, and solves
 * for whichever quantity the mode dropdown marks unknown. Paired sliders and text fields write
 * mass, force, angle and μ into private fields and call RecalculateUnknown, which writes the
 * solved value back through UpdateInputSafe. Each frame Update gets forces from CalculatePhysics,
 * draws them, and during a run integrates velocity, moves the block and feeds the velocity graph.
 * Any code that writes to the UI must set _isUpdatingUI so the listeners don't re-enter the
 * solvers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
#region PhysicsModels

public class ForceAtAngleSim : MonoBehaviour
{
    [Header("--- Graph System ---")]
    public VelocityGraphUI2 velocityGraph;

    [Header("--- Setup References ---")]
    public Transform objectTransform;
    public Transform surfaceTransform; 
    /// <summary>
    /// Arrows are redrawn every frame from the object's position, at 0.03 world units per newton.
    /// </summary>
    public LineRenderer arrowGravity, arrowNormal, arrowFriction, arrowApplied, arrowNet;
    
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

    [Header("Pull Angle (θ) [Deg]")]
    public TMP_InputField inputAngle;
    public Slider sliderAngle;
    
    [Header("Static Friction (μs)")] 
    public TMP_InputField inputMu;
    public Slider sliderMu;

    [Header("--- Simulation Controls ---")]
    public Button simulateButton;
    public Button restartButton;
    public TextMeshProUGUI feedbackText;

    // --- INTERNAL STATE ---
    private float _F;      
    private float _theta; 
    private float _m = 5f;
    private float _mu = 0.5f; 
    private float _g = 9.81f;
    
    private float _currentVelocity;
    private float _currentAcceleration;

    private float _simTime = 0f;
    private bool _isSimulating = false;
    private Vector3 _initialPosition;
    /// <summary>
    /// Raised while code writes to sliders or inputs; the listeners and RecalculateUnknown return
    /// early while it is set.
    /// </summary>
    private bool _isUpdatingUI = false;

    void Start()
    {
        // Resets and the boundary distance check both measure from this captured start position.
        _initialPosition = objectTransform.position;
        simulateButton.onClick.AddListener(RunSimulation);
        restartButton.onClick.AddListener(ResetSimulation);
        problemMode.onValueChanged.AddListener(OnModeChanged);
        
        // Ranges must be set before the listeners are attached and before any solver runs, because
        // UpdateInputSafe clamps solved values to them.
        SetupSliderRange(sliderMass, 0.1f, 100f);
        SetupSliderRange(sliderForce, 0f, 200f);         
        SetupSliderRange(sliderAngle, -45f, 85f);
        SetupSliderRange(sliderMu, 0.01f, 0.99f);

        SetupBidirectional(inputMass, sliderMass, (val) => { _m = val; RecalculateUnknown(); });
        SetupBidirectional(inputForce, sliderForce, (val) => { _F = val; RecalculateUnknown(); });
        SetupBidirectional(inputAngle, sliderAngle, (val) => { _theta = val; RecalculateUnknown(); });
        SetupBidirectional(inputMu, sliderMu, (val) => { _mu = val; RecalculateUnknown(); });

        // Applies mode 0 (every field editable, nothing solved), then clears motion and the graph.
        OnModeChanged(0);
        ResetSimulation();
    }

    void Update()
    {
    // Compute physics based on _currentVelocity (GraphUI tracks velocity)
    CalculatePhysics(out Vector3 fGrav, out Vector3 fNorm, out Vector3 fFric, out Vector3 fAppVector, out Vector3 fNet, out float acceleration, out float fMaxStatic);
    UpdateVisuals(fGrav, fNorm, fFric, fAppVector, fNet);

    // Runs every frame, even with no run in progress, so the stats text follows the sliders live.
    float rad = _theta * Mathf.Deg2Rad;
    float fPush = _F * Mathf.Cos(rad);
    frictionStatsText.text = $"Horizontal Push: {fPush:F1}N | Max Friction: {fMaxStatic:F1}N";

        if (_isSimulating)
        {
            float dt = Time.deltaTime;
            _simTime += dt;
            
            // --- F = ma LOGIC ---
            _currentAcceleration = acceleration; 
            // The calculation already handled division by mass.
            
            float prevVelocity = _currentVelocity;
            _currentVelocity += _currentAcceleration * dt;
            // Friction cannot reverse the motion; crossing zero hands over to the static check.
            if (prevVelocity * _currentVelocity < 0f) _currentVelocity = 0f;
            // Directly update physics velocity; GraphUI will track it
            float displacement = _currentVelocity * dt;
            // Collision Check
            Vector3 moveDir = displacement >= 0 ? objectTransform.right : -objectTransform.right;
            // The ray starts at the object's centre, so it reaches a fixed 0.5 plus this frame's
            // step plus a 0.05 margin, catching a boundary before the step would pass through it.
            float checkDist = 0.5f + Mathf.Abs(displacement) + 0.05f;
            bool blocked = false;
            RaycastHit hit;
            if (Physics.Raycast(objectTransform.position, moveDir, out hit, checkDist) && hit.collider.CompareTag("Boundary"))
            {
                blocked = true;
                _isSimulating = false;
                _currentVelocity = 0f;
                _currentAcceleration = 0f;
            }

            // Translate uses local space here, the same axis as objectTransform.right used for the
            // ray.
            if (!blocked) objectTransform.Translate(Vector3.right * displacement);

            if (velocityGraph) { velocityGraph.UpdateLivePoint(_simTime, _currentVelocity); }
            liveStatsText.text = $"t: {_simTime:F1}s | a: {_currentAcceleration:F2} m/s²";

            // Ends the run once the block is more than 50 units from its start along x.
            if (Mathf.Abs(objectTransform.position.x - _initialPosition.x) > 50f) _isSimulating = false;
        }
    }
      /// <summary>
    /// Calculates forces acting on the object on a flat surface. The applied force `_F` is split
    /// into a horizontal push and a vertical lift, the normal force is mg minus the lift,
    /// and friction opposes the push along the surface.
    /// </summary>
    void CalculatePhysics(out Vector3 fGrav, out Vector3 fNorm, out Vector3 fFric, out Vector3 fAppVector, out Vector3 fNet, out float acceleration, out float fMaxStatic)
    {
        // Example: m=5, F=30, θ=30°, μ=0.5 gives push 25.98, lift 15, normal 34.05, limit 17.03;
        // the push exceeds the limit, so a = (25.98−17.03)/5 ≈ 1.79 m/s².
        float rad = _theta * Mathf.Deg2Rad;
        float fPush = _F * Mathf.Cos(rad);
        float fPull = _F * Mathf.Sin(rad);
        fAppVector = new Vector3(fPush, fPull, 0);
    fGrav = Vector3.down * (_m * _g);
    float forceNormal = _m * _g - fPull;
        // A lift larger than the weight would give a negative normal; clamping it to zero also
        // drops friction to zero.
        if (forceNormal < 0) forceNormal = 0;
        fNorm = Vector3.up * forceNormal;
    // Maximum static friction available when at rest
    fMaxStatic = _mu * forceNormal;
        float fFricMag = 0f;
        // Friction opposes the push while at rest and opposes the velocity while moving.
        float frictionDir = -Mathf.Sign(fPush); 
        if (Mathf.Abs(_currentVelocity) > 0.001f)
        {
            frictionDir = -Mathf.Sign(_currentVelocity);
            // While moving, friction uses the same μ·N as the static limit.
            fFricMag = fMaxStatic; 
            float netForce = fPush + (frictionDir * fFricMag);
            acceleration = netForce / _m; 
        }
        else
        {
            // The 0.01 N tolerance keeps a push equal to the limit, as the force and mass solvers
            // produce, from counting as a slip.
            if (Mathf.Abs(fPush) <= fMaxStatic + 0.01f)
            {
                // At rest under the limit, friction matches the push exactly, so the block stays
                // still.
                fFricMag = Mathf.Abs(fPush); acceleration = 0f;
            }
            else
            {
                fFricMag = fMaxStatic; 
                float netForce = fPush + (frictionDir * fFricMag);
                acceleration = netForce / _m;
            }
        }
        fFric = Vector3.right * (frictionDir * fFricMag);
        // The net arrow is horizontal only, m·a, since the vertical forces are assumed to balance.
        fNet = new Vector3(_m * acceleration, 0, 0); 
    }

    void RecalculateUnknown()
    {
        // Solver writes go through UpdateInputSafe, which raises the flag, so the listeners they
        // trigger end here rather than recursing.
        if (_isUpdatingUI) return;
        switch (problemMode.value)
        {
            case 1: SolveForMu(); break;
            case 2: SolveForForce(); break;
            case 3: SolveForMass(); break;
            case 4: SolveForTheta(); break;
            case 5: SolveForStaticFriction(); break;
            default: break;
        }
    }

    /// <summary>
    /// μ at which the push just equals the friction limit: |F cos θ| / (mg − F sin θ). Example:
    /// F=30, θ=30°, m=5 gives 25.98/34.05 ≈ 0.763. A normal force at or below 0.1 N leaves μ
    /// unchanged.
    /// </summary>
    void SolveForMu() 
    { 
        float rad = _theta * Mathf.Deg2Rad;
        float fPush = _F * Mathf.Cos(rad);
        float fPull = _F * Mathf.Sin(rad);
        float normal = _m * _g - fPull;
        if(normal <= 0.1f) return;
        float val = Mathf.Abs(fPush) / normal; 
        UpdateInputSafe(inputMu, sliderMu, val);
        _mu = val;
    }
    
    /// <summary>
    /// Solves F cos θ = μ(mg − F sin θ) for F: μmg / (cos θ + μ sin θ). Example: μ=0.5, m=5, θ=0
    /// gives 24.53 N.
    /// </summary>
    void SolveForForce() 
    { 
        float rad = _theta * Mathf.Deg2Rad;
        float numerator = _mu * _m * _g;
        float denominator = Mathf.Cos(rad) + (_mu * Mathf.Sin(rad));
        if (denominator <= 0.001f) return;
        float val = numerator / denominator;
        UpdateInputSafe(inputForce, sliderForce, val);
        _F = val;
    }

    /// <summary>
    /// The same balance solved for m: F(cos θ + μ sin θ)/(μg). Example: F=30, θ=0, μ=0.5 gives
    /// about 6.12 kg.
    /// </summary>
    void SolveForMass() 
    { 
        if (_mu <= 0.001f) return;
        float rad = _theta * Mathf.Deg2Rad;
        float denominator = Mathf.Cos(rad) + (_mu * Mathf.Sin(rad));
        float val = (_F * denominator) / (_mu * _g);
        UpdateInputSafe(inputMass, sliderMass, val);
        _m = val;
    }
    
    /// <summary>
    /// Rewrites cos θ + μ sin θ = μmg/F as √(1+μ²)·cos(θ − atan μ) and takes the root atan μ −
    /// acos(…). Example: μ=0.5, m=5, F=30 gives 26.57° − 43.0° ≈ −16.4°.
    /// </summary>
    void SolveForTheta() 
    { 
        if (_F <= 0.1f) return;
        float cosTheta = (_mu * _m * _g) / _F;
        float denominator = Mathf.Sqrt(1 + (_mu * _mu));
        float acosArg = cosTheta / denominator;

        // A ratio beyond ±1 means no angle reaches the limit; the angle field keeps its value.
        if (Mathf.Abs(acosArg) > 1) { feedbackText.text = "Impossible (Force too weak)"; return; }
        
        float term1 = Mathf.Atan(_mu);
        float term2 = Mathf.Acos(acosArg);
        float val = (term1 - term2) * Mathf.Rad2Deg;
        UpdateInputSafe(inputAngle, sliderAngle, val);
        _theta = val;
    }

    void SolveForStaticFriction()
    {
        // Compute components
        float rad = _theta * Mathf.Deg2Rad;
        float fPush = _F * Mathf.Cos(rad);
        float fPull = _F * Mathf.Sin(rad);
        float forceNormal = _m * _g - fPull;
        if (forceNormal < 0) forceNormal = 0;
        float fMaxStatic = _mu * forceNormal;

        float expected = Mathf.Abs(fPush);
        // Reported static friction is the push itself, capped at μN.
        float fsValue = expected <= fMaxStatic ? expected : fMaxStatic;
        feedbackText.text = $"Fs: {fsValue:F2}N (Limit: {fMaxStatic:F2}N)";
    }

    void RunSimulation()
    {
        _simTime = 0f;
        _currentVelocity = 0f;
        _currentAcceleration = 0f;
        ResetObjectPosition();
        ParseInputs();
        // Runs after parsing, so the field the current mode solves for is replaced by its computed
        // value before the run starts.
        RecalculateUnknown();

    // Predict acceleration to size the graph's velocity axis
    CalculatePhysics(out _, out _, out _, out _, out _, out float predictedAcc, out float _fMaxStatic);
        if (velocityGraph)
        {
            // A positive predicted acceleration sizes the axis to a·5, for example 1.79 gives
            // 8.95; zero or negative falls back to 10.
            float targetVel = predictedAcc > 0 ? predictedAcc * 5 : 10;
            velocityGraph.InitializeGraph(0f, targetVel, 5f);
        }
        // Mode 5 keeps its friction readout in the feedback text instead of replacing it.
        if (problemMode.value != 5) feedbackText.text = "Simulating...";
        _isSimulating = true;
    }

    void ResetSimulation()
    {
        _isSimulating = false;
        _simTime = 0f;
        _currentVelocity = 0f; 
        _currentAcceleration = 0f;
        ResetObjectPosition();
        feedbackText.text = "Ready";
        liveStatsText.text = "t: 0.0s";
        if (velocityGraph) velocityGraph.InitializeGraph(0f, 0f, 10f);
        RecalculateUnknown();
    }

    void ResetObjectPosition()
    {
        objectTransform.position = _initialPosition;
        objectTransform.rotation = Quaternion.identity;
    }

    void UpdateInputSafe(TMP_InputField input, Slider slider, float value)
    {
        _isUpdatingUI = true;
        // NaN or infinity becomes 0 before clamping, so the slider and text never show
        // non-numbers.
        if (float.IsNaN(value) || float.IsInfinity(value)) value = 0;
        if (value > slider.maxValue) value = slider.maxValue;
        if (value < slider.minValue) value = slider.minValue;
        slider.value = value;
        // The text shows the clamped value, which can differ from what the solver computed.
        input.text = value.ToString("F2"); 
        _isUpdatingUI = false;
    }

    void ParseInputs()
    {
        // A TryParse that fails writes 0 to the field, so bad text zeroes that parameter; mass is
        // held at the slider minimum instead.
        if (inputMass.interactable) { float.TryParse(inputMass.text, out _m); _m = Mathf.Max(_m, sliderMass.minValue); }
        // Locked fields hold the mode's unknown and are skipped; the solver fills them in.
        if (inputForce.interactable) float.TryParse(inputForce.text, out _F);
        if (inputAngle.interactable) float.TryParse(inputAngle.text, out _theta);
        if (inputMu.interactable) float.TryParse(inputMu.text, out _mu);
    }

    void OnModeChanged(int mode)
    {
        // Writing "?" into a locked field fires its text listener, which the flag silences.
        _isUpdatingUI = true;
        SetGroupInteractable(inputMass, sliderMass, true);
        SetGroupInteractable(inputForce, sliderForce, true);
        SetGroupInteractable(inputAngle, sliderAngle, true);
        SetGroupInteractable(inputMu, sliderMu, true);

        switch (mode)
        {
            case 0: feedbackText.text = "Free Simulation"; break; 
            // Each solving mode locks its unknown's input and slider; mode 5 leaves every field
            // editable and only reports.
            case 1: SetGroupInteractable(inputMu, sliderMu, false); inputMu.text = "?"; feedbackText.text = "Calculated Friction Coeff"; break;
            case 2: SetGroupInteractable(inputForce, sliderForce, false); inputForce.text = "?"; feedbackText.text = "Calculated Required Force"; break;
            case 3: SetGroupInteractable(inputMass, sliderMass, false); inputMass.text = "?"; feedbackText.text = "Calculated Max Mass"; break;
            case 4: SetGroupInteractable(inputAngle, sliderAngle, false); inputAngle.text = "?"; feedbackText.text = "Calculated Critical Angle"; break;
            case 5: feedbackText.text = "Calculating Static Friction..."; break;
        }
        _isUpdatingUI = false;
        RecalculateUnknown();
    }

    void UpdateVisuals(Vector3 g, Vector3 n, Vector3 f, Vector3 app, Vector3 net)
    {
        DrawArrow(arrowGravity, g); DrawArrow(arrowNormal, n); DrawArrow(arrowFriction, f);
        // The net arrow is pushed 0.1 toward the camera along z so it isn't hidden under the
        // applied or friction arrow.
        DrawArrow(arrowApplied, app); DrawArrow(arrowNet, net, new Vector3(0, 0, -0.1f));
    }

    void DrawArrow(LineRenderer lr, Vector3 vector, Vector3 offset = default)
    {
        if (lr == null) return;
        // Forces under 0.1 N are hidden by clearing the line's points.
        if (vector.magnitude < 0.1f) { lr.positionCount = 0; return; }
        float scale = 0.03f; 
        Vector3 start = objectTransform.position + offset;
        Vector3 end = start + (vector * scale);
        lr.positionCount = 2; lr.SetPosition(0, start); lr.SetPosition(1, end);
        lr.widthMultiplier = 1f; lr.startWidth = 0.08f; lr.endWidth = 0.15f;
    }

    static void SetupSliderRange(Slider s, float min, float max) { if (s == null) return; s.minValue = min; s.maxValue = max; }
    void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
    {
        // The text is left alone while the field has focus, so a slider update doesn't overwrite
        // what the user is typing.
        slider.onValueChanged.AddListener((val) => { if (_isUpdatingUI) return; onValueChange(val); if (!input.isFocused) input.text = val.ToString("F2"); });
        // The slider is set only when it differs by more than 0.01, because setting it re-fires
        // the slider listener and runs the callback again.
        input.onValueChanged.AddListener((text) => { if (_isUpdatingUI) return; if (float.TryParse(text, out float result)) { onValueChange(result); if (Mathf.Abs(slider.value - result) > 0.01f) slider.value = result; } });
    }
    static void SetGroupInteractable(TMP_InputField input, Slider slider, bool state) { if (input) input.interactable = state; if (slider) slider.interactable = state; }
}
#endregion
