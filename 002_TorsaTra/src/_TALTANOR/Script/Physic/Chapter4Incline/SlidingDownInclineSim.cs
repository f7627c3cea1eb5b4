/*
 * Simulates a block on an adjustable incline in one of four solve-for modes: the dropdown picks
 * which of applied force, acceleration or kinetic coefficient is computed from the rest, and locks
 * that field. Sliders and text fields are paired, so an edit in either one updates the shared
 * private values and reruns RecalculateUnknown. Every frame Update eases the surface to the slope
 * angle, rebuilds the force vectors and redraws the arrows. After the simulate button it also
 * integrates velocity from the stored acceleration, moves the block along the slope and feeds a
 * velocity graph. The _isUpdatingUI flag stops field writes made by code from feeding back into
 * the recalculation.
 */
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;

namespace _TALTANOR.Script.Physic.Chapter4Incline
{
    public class SlidingDownInclineSim : MonoBehaviour
    {
        [Header("--- Graph System ---")]
        public VelocityGraphUI2 velocityGraph;

        [Header("--- Setup References ---")]
        public Transform objectTransform;      // [A] Pivot
        public Transform surfaceTransform;     // [B] Controller

        public LineRenderer arrowGravity;      // W = mg
        public LineRenderer arrowNormal;       // N
        public LineRenderer arrowFriction;     // fk
        public LineRenderer arrowApplied;      // F (Optional)
        public LineRenderer arrowNet;          // F_net

        [Header("--- Live Stats ---")]
        public TextMeshProUGUI liveStatsText;      // a, t, v
        public TextMeshProUGUI frictionStatsText;  // fk
        

        [Header("--- UI Inputs ---")]
        public TMP_Dropdown problemMode; // 0:Find fk, 1:Find F, 2:Find a, 3:Find mu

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
        public TMP_InputField inputMu;    
        public Slider sliderMu;      

        [Header("Slope Angle (θ) [Deg]")]
        public TMP_InputField inputAngle; 
        public Slider sliderAngle;    

        [Header("--- Simulation Controls ---")]
        public Button simulateButton;
        public Button restartButton;
        public TextMeshProUGUI feedbackText;

        /// <summary>
        /// Working values read by both the physics and the solver. The defaults give a 10 kg block
        /// on a 30° slope with μk 0.2 and a target acceleration of -2 m/s², where negative means
        /// down-slope.
        /// </summary>
        private float _m = 10f;
        private float _F = 0f;      
        private float _a = -2f;     
        private float _mu = 0.2f;   
        private float _theta = 30f; 
        private float _g = 9.81f;

        private float _currentVelocity; 
        private bool _isSimulating;
        private float _simTime;
        /// <summary>
        /// Set while code writes to inputs or sliders; the listeners and RecalculateUnknown return
        /// early while it is true, so a solved value cannot trigger another solve.
        /// </summary>
        private bool _isUpdatingUI;

        /// <summary>
        /// Block position relative to the surface, restored on every reset and before each run.
        /// </summary>
        private Vector3 _initialLocalPosition; 

        void Start()
        {
            // The block becomes a child of the surface so its local X follows the tilt; SetParent
            // keeps its world position, and the local position recorded next becomes the reset
            // point.
            if (objectTransform.parent != surfaceTransform) 
                objectTransform.SetParent(surfaceTransform);
            
            _initialLocalPosition = objectTransform.localPosition;

            simulateButton.onClick.AddListener(RunSimulation);
            restartButton.onClick.AddListener(ResetSimulation);
            problemMode.onValueChanged.AddListener(OnModeChanged);

            // Ranges are set before any slider listener is attached, so any clamping they cause
            // cannot start a recalculation.
            SetupSliderRange(sliderMass, 0.1f, 100f);
            SetupSliderRange(sliderForce, -500f, 500f);
            SetupSliderRange(sliderAccel, -20f, 20f);
            SetupSliderRange(sliderMu, 0.01f, 1.5f);
            SetupSliderRange(sliderAngle, 0f, 85f); 

            SetupBidirectional(inputMass, sliderMass, (val) => { _m = val; RecalculateUnknown(); });
            SetupBidirectional(inputForce, sliderForce, (val) => { _F = val; RecalculateUnknown(); });
            SetupBidirectional(inputAccel, sliderAccel, (val) => { _a = val; RecalculateUnknown(); });
            SetupBidirectional(inputMu, sliderMu, (val) => { _mu = val; RecalculateUnknown(); });
            SetupBidirectional(inputAngle, sliderAngle, (val) => { _theta = val; RecalculateUnknown(); });

            // Mode 0 is applied first, so the locked field and the unknown are in place before
            // ResetSimulation, which also recalculates.
            OnModeChanged(0); 
            ResetSimulation();
        }

        void Update()
        {
            float dt = Time.deltaTime;

            // Slope Rotation
            Quaternion targetTilt = Quaternion.Euler(0, 0, _theta);
            // Each frame covers a fraction dt*10 of the remaining rotation, about 0.17 at 60 fps.
            // Quaternion.Lerp clamps that fraction to 1, so a long frame snaps straight to the
            // angle.
            surfaceTransform.rotation = Quaternion.Lerp(surfaceTransform.rotation, targetTilt, dt * 10f);

            // Visuals Update
            CalculatePhysics(out Vector3 fGravity, out Vector3 fNormal, out Vector3 fFric, out Vector3 fApp, out Vector3 fNet, out float fkMag);
            // Arrows and the friction label refresh every frame even when idle, so slider changes
            // show at once.
            UpdateVisuals(fGravity, fNormal, fFric, fApp, fNet);
            
            frictionStatsText.text = $"Fk: {fkMag:F1}N";

            // Simulation & Graphing
            if (_isSimulating)
            {
                _simTime += dt; // Track Time

                // Physics v = u + at
                _currentVelocity += _a * dt;
                // Explicit Euler step: velocity has just been updated from _a, and this frame's
                // distance uses the new velocity. For example, v = -2 at dt 0.02 gives a step of
                // -0.04.
                float moveStep = _currentVelocity * dt;
                Vector3 moveDir = (moveStep >= 0) ? objectTransform.right : -objectTransform.right;
                // The ray reaches a fixed 0.5 from the pivot, plus this frame's travel, plus a
                // 0.05 margin, so a Boundary the step would reach is hit before the block moves;
                // hits without that tag are ignored.
                float rayDis = 0.5f + Mathf.Abs(moveStep) + 0.05f;
                bool isBlocked = false;

                if (Physics.Raycast(objectTransform.position, moveDir, out RaycastHit hit, rayDis))
                {
                    if (hit.collider.CompareTag("Boundary"))
                    {
                        isBlocked = true;
                        _isSimulating = false;
                        _currentVelocity = 0;
                    }
                }

                // Translate works in the block's own space, so Vector3.right with a signed step
                // moves it along the same axis that moveDir tested.
                if (!isBlocked) objectTransform.Translate(Vector3.right * moveStep);

                // --- UPDATE GRAPH ---
                if (velocityGraph)
                {
                    // The point uses the same time and velocity as the stats line, including the
                    // zeroed velocity on the frame a Boundary stops the run.
                    velocityGraph.UpdateLivePoint(_simTime, _currentVelocity);
                }

                // Stats Display
                liveStatsText.text = $"t: {_simTime:F1}s | v: {_currentVelocity:F1}";

                // A second stop: once the block is more than 50 units from the surface origin
                // along local X, the run ends even without a Boundary.
                if (Mathf.Abs(objectTransform.localPosition.x) > 50f) _isSimulating = false;
            }
        }

        // --- Physics ---
        void CalculatePhysics(out Vector3 fGravity, out Vector3 fNormal, out Vector3 fFric, out Vector3 fApp, out Vector3 fNet, out float fkMag)
        {
            // Assumes the block slides down, so friction points up-slope at the full μk·N and adds
            // to F. With the defaults (m 10, θ 30°, μk 0.2, F 0): N = 84.96, fk = 16.99, parallel
            // weight = 49.05, so netX = -32.06 N, a down-slope acceleration of about 3.21 m/s².
            float thetaRad = _theta * Mathf.Deg2Rad;
            float nMag = _m * _g * Mathf.Cos(thetaRad);
            fkMag = _mu * nMag; 

            // Vectors (Local X is Up-Slope, Local Y is Up-Normal)
            fGravity = Vector3.down * (_m * _g);
            // Gravity points straight down in world space at full weight, while the other vectors
            // use the surface's current axes, which lag the target angle while the surface eases
            // toward it.
            fNormal  = surfaceTransform.up * nMag;
            fFric    = surfaceTransform.right * fkMag;
            fApp     = surfaceTransform.right * _F;

            // Net Force
            float gravParallel = _m * _g * Mathf.Sin(thetaRad);
            float netX = _F + fkMag - gravParallel;
            fNet = surfaceTransform.right * netX;
        }

        void RecalculateUnknown()
        {
            // Solves the same balance as CalculatePhysics, m·a = F + fk - m·g·sinθ, for whichever
            // quantity the mode marks as unknown. It writes the result back through
            // UpdateInputSafe so the field, slider and private value agree.
            if (_isUpdatingUI) return;
            
            int mode = problemMode.value;
            
            // Pre-calculate common parts: sliding logic
            // We assume object is sliding DOWN if force < gravity parallel
            float thetaRad = _theta * Mathf.Deg2Rad;
            float fk_val = _mu * _m * _g * Mathf.Cos(thetaRad);
            float w_parallel = _m * _g * Mathf.Sin(thetaRad);

            switch (mode)
            {
                case 0: // Find Fk (Kinetic Friction)
                    // Mode 0 computes acceleration exactly as mode 2 does and reports the friction
                    // magnitude only in the feedback text.
                    float resultFk = (_F + fk_val - w_parallel) / _m;
                    UpdateInputSafe(inputAccel, sliderAccel, resultFk);
                    _a = resultFk;
                    feedbackText.text = $"Fk = {fk_val:F1}N";
                    break;

                case 1: // Find Force (F)
                    // Formula: F = ma + Fk - W_para
                    float resultF = (_m * _a) - fk_val + w_parallel;
                    // With the defaults and a = -2: F = -20 - 16.99 + 49.05 = 12.06 N. A result
                    // beyond ±500 leaves the slider at its end while the text shows the full
                    // number.
                    UpdateInputSafe(inputForce, sliderForce, resultF);
                    _F = resultF;
                    feedbackText.text = $"Required F: {_F:F1}N";
                    break;

                case 2: // Find Acceleration
                    float resultA = (_F + fk_val - w_parallel) / _m;
                    UpdateInputSafe(inputAccel, sliderAccel, resultA);
                    _a = resultA;
                    feedbackText.text = $"Accel a: {_a:F2} m/s²";
                    break;

                case 3: // Find Mu
                    // Organize physics: (m*a) = F - Wpara + Uk*N
                    // => Uk = ( (m*a) - F + Wpara ) / N
                    float maTerm = _m * _a;
                    // With the defaults and F 0: numerator = -20 + 49.05 = 29.05 and N = 84.96, so
                    // μk ≈ 0.342.
                    float numerator = maTerm - _F + w_parallel;
                    float denominator = _m * _g * Mathf.Cos(thetaRad);
                    
                    // The bound is on N itself, so it depends on mass as well as angle: 0.1 kg at
                    // 85° gives N ≈ 0.086, which reports undefined and leaves μk unchanged.
                    if (denominator > 0.1f) // Avoid divide by zero at 90 deg
                    {
                        float result_mu = numerator / denominator;
                        if (result_mu < 0) result_mu = 0; // Friction magnitude can't be negative
                        
                        UpdateInputSafe(inputMu, sliderMu, result_mu);
                        _mu = result_mu;
                        feedbackText.text = $"Calc μk: {_mu:F3}";
                    }
                    else
                    {
                        feedbackText.text = "Undefined (Vertical)";
                    }
                    break;
            }
        }

        // --- Controls ---
        void RunSimulation()
        {
            // Order matters: the block returns to its start, typed values are read into the
            // fields, and the unknown is solved from them before velocity and graph are reset.
            ResetObjectPosition();
            ParseInputs();
            
            // Re-apply logic one last time to ensure consistency
            RecalculateUnknown();

            _simTime = 0;
            // With zero acceleration the block creeps down-slope at 0.01 units per second instead
            // of staying still.
            _currentVelocity = -0.01f; // Tiny nudge
            
            // Auto-scale Graph
            if(velocityGraph)
            {
                // The estimate is the speed reached after 5 s plus 2 of headroom: a = -3.21 gives
                // 18.05.
                float estimatedMaxV = Mathf.Abs(_a * 5f) + 2f; // Rough prediction for 5 sec
                velocityGraph.InitializeGraph(0, estimatedMaxV, 5f);
            }
            
            _isSimulating = true;
        }

        void ResetSimulation()
        {
            _isSimulating = false;
            _simTime = 0;
            _currentVelocity = 0;
            ResetObjectPosition();
            feedbackText.text = "Ready";
            liveStatsText.text = "t: 0.0s";
            
            if (velocityGraph) velocityGraph.InitializeGraph(0, 0, 10f);
            // Every mode from 0 to 3 writes feedbackText, so the Ready text set above is replaced
            // by the solved result.
            RecalculateUnknown(); 
        }

        void ResetObjectPosition()
        {
            if (objectTransform)
            {
                objectTransform.localPosition = _initialLocalPosition;
                // Local rotation is cleared so the block's X axis, used by Translate and the ray,
                // lines up with the slope again.
                objectTransform.localRotation = Quaternion.identity;
            }
        }

        void UpdateVisuals(Vector3 g, Vector3 n, Vector3 f, Vector3 app, Vector3 net)
        {
            DrawArrow(arrowGravity, g);
            DrawArrow(arrowNormal, n);
            DrawArrow(arrowFriction, f);
            DrawArrow(arrowApplied, app);
            // The net arrow is pushed 0.1 toward -Z so it does not lie on top of the friction and
            // applied arrows, which share the same slope axis.
            DrawArrow(arrowNet, net, new Vector3(0, 0, -0.1f)); 
        }
        
        void DrawArrow(LineRenderer lr, Vector3 vector, Vector3 offset = default)
        {
            if(lr == null) return;

            // Vectors under 0.1 N hide the arrow by clearing its points, as with zero applied
            // force or zero friction.
            if (vector.magnitude < 0.1f) { lr.positionCount = 0; return; }

            // 0.02 units per newton: the default weight of 98.1 N draws as a 1.96 unit arrow.
            float scale = 0.02f; 
            Vector3 start = objectTransform.position + offset;
            Vector3 end = start + (vector * scale);

            lr.positionCount = 2;
            lr.SetPosition(0, start);
            lr.SetPosition(1, end);

            lr.widthMultiplier = 1f;
            // Width tapers from 0.08 at the block to 0.15 at the tip.
            lr.startWidth = 0.08f; 
            lr.endWidth = 0.15f;
        }

        // --- Input Logic ---
        void OnModeChanged(int mode)
        {
            // The flag covers the "?" writes below so the input listeners do not parse them;
            // RecalculateUnknown runs only after the flag is cleared.
            _isUpdatingUI = true;

            // Reset all to editable first
            SetGroupInteractable(inputMass, sliderMass, true);
            SetGroupInteractable(inputForce, sliderForce, true);
            SetGroupInteractable(inputAccel, sliderAccel, true);
            SetGroupInteractable(inputMu, sliderMu, true);
            SetGroupInteractable(inputAngle, sliderAngle, true);

            switch (mode)
            {
                case 0: // Find Kinetic Friction
                    // Mode 0 locks the acceleration field but keeps its text, since its solved
                    // value lands there.
                    SetGroupInteractable(inputAccel, sliderAccel, false); 
                    feedbackText.text = "Calculating Fk (Kinetic Friction)";
                    break;
                case 1: // Find Force (Applied F)
                    SetGroupInteractable(inputForce, sliderForce, false);
                    inputForce.text = "?"; 
                    feedbackText.text = "Find Applied Force";
                    break;
                case 2: // Find Acceleration
                    SetGroupInteractable(inputAccel, sliderAccel, false);
                    inputAccel.text = "?"; 
                    feedbackText.text = "Find Acceleration";
                    break;
                case 3: // Find Mu
                    SetGroupInteractable(inputMu, sliderMu, false);
                    inputMu.text = "?"; 
                    feedbackText.text = "Find Kinetic Coeff";
                    break;
            }

            _isUpdatingUI = false;
            // For modes 1 to 3 the solve at once replaces the "?" with a number, except in mode 3
            // when N is too small to divide by.
            RecalculateUnknown();
        }

        void UpdateInputSafe(TMP_InputField input, Slider slider, float value)
        {
            _isUpdatingUI = true;
            
            // A NaN or infinite result is shown as 0 here; the caller still stores its own result
            // unchanged.
            if (float.IsNaN(value) || float.IsInfinity(value)) value = 0f;
            
            // Only the slider is clamped; the text keeps the exact value, so the two differ when
            // the solved value is out of range.
            if(value > slider.maxValue) slider.value = slider.maxValue;
            else if(value < slider.minValue) slider.value = slider.minValue;
            else slider.value = value;
            
            input.text = value.ToString("F2");

            _isUpdatingUI = false;
        }

        void ParseInputs()
        {
            // Only unlocked fields are read. float.TryParse leaves 0 on failure, so bad mass text
            // becomes the 0.1 slider minimum and any other bad text becomes 0; a "?" in a locked
            // field is never parsed.
            if (inputMass.interactable) { float.TryParse(inputMass.text, out _m); _m = Mathf.Max(_m, sliderMass.minValue); }
            if (inputForce.interactable) float.TryParse(inputForce.text, out _F);
            if (inputAccel.interactable) float.TryParse(inputAccel.text, out _a);
            if (inputMu.interactable) float.TryParse(inputMu.text, out _mu);
            if (inputAngle.interactable) float.TryParse(inputAngle.text, out _theta);
        }

        // --- Init Helpers ---
        static void SetupSliderRange(Slider s, float min, float max)
        {
            if (s == null) return;
            s.minValue = min;
            s.maxValue = max;
        }

        void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
        {
            // Slider to text: the text is not rewritten while its field has focus, so what the
            // user is typing is not overwritten.
            slider.onValueChanged.AddListener((val) =>
            {
                if (_isUpdatingUI) return;
                onValueChange(val);
                if (!input.isFocused) input.text = val.ToString("F2");
            });

            input.onValueChanged.AddListener((text) =>
            {
                if (_isUpdatingUI) return;
                // Text to slider: unparsable text is ignored, and the 0.01 tolerance avoids
                // pushing back a value the slider already holds. When the slider does move it may
                // clamp the number and fire its own listener, which calls the callback again with
                // the clamped value.
                if (float.TryParse(text, out float val))
                {
                    onValueChange(val);
                    if (Mathf.Abs(slider.value - val) > 0.01f) slider.value = val;
                }
            });
        }

        static void SetGroupInteractable(TMP_InputField input, Slider slider, bool state)
        {
            if (input) input.interactable = state;
            if (slider) slider.interactable = state;
        }
    }
}
