using System;
using _SSC.Script.Physic.Chapter2Motion;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _TALTANOR.Script.Physic.Chapter2Motion
{
    /// <summary>
    /// Same car and road scene, solving one unknown of s = u * t + a * t² / 2 from the other three.
    /// </summary>
    public class EducationCarDistanceTimePhysic : MonoBehaviour
    {
        private ISetableCinemachineCamera _cam;
        [Header("--- Graph System ---")]
        public VelocityGraphUI velocityGraph;
        
        [Header("--- Setup References ---")]
        public Transform carTransform;
        
        [Header("--- Car Wheels ---")]
        public Transform[] carWhileRotation;
        public float wheelRadius = 0.35f;

        [Header("--- Infinite Road System ---")]
        public Transform road;
        public float roadSegmentLength = 10f;
        public TextMeshProUGUI liveStatsText;
        public TextMeshProUGUI velocityLiveStatsText;
        [Header("--- UI Inputs ---")]
        public TMP_Dropdown problemMode;
        public TMP_InputField inputS;
        public TMP_InputField inputU;
        public TMP_InputField inputA;
        public TMP_InputField inputT; 
        [Header("--- UI Inputs (Sliders) ---")]
        public Slider sliderS;
        public Slider sliderU;
        public Slider sliderA;
        public Slider sliderT; 
        [Header("Formula")]
        public GameObject[] equations;

        [Header("--- Simulation Controls ---")]
        public Button simulateButton;
        public Button restartButton;
        public TextMeshProUGUI feedbackText;

        private float _s, _u, _a, _t;
        private float _currentTime;
        private bool _isSimulating = false;

        private Vector3 _initialPosition;
        private Vector3 _roadInitialPosition;
        private Quaternion _camInitialRotation;
        // Resets the simulation whenever this component is re-activated.
        void OnEnable()
        {
            // Skips the first enable, which comes before Start has found the camera and recorded
            // the start positions.
            if (_cam == null) return;
            ResetSimulation();
        }
        // Setup references, UI listeners and initial vehicle/camera state for the simulation.
        // Assigns initial positions, acquires the camera-setting component, registers UI listeners (simulate, restart, mode), configures slider ranges, binds inputs to sliders, sets the initial mode and resets the simulation visuals/state.
        void Start()
        {
            _initialPosition = carTransform.position;
            if (road != null) _roadInitialPosition = road.position;
            _cam = GetComponent<ISetableCinemachineCamera>();
            simulateButton.onClick.AddListener(RunSimulation);
            restartButton.onClick.AddListener(ResetSimulation);
            problemMode.onValueChanged.AddListener(OnModeChanged);
            SetupSliderRange(sliderS, 0f, 500f);
            SetupSliderRange(sliderU, 0f, 50f);
            // Only acceleration is allowed below zero by default, so the car can slow down or
            // reverse.
            SetupSliderRange(sliderA, -20f, 20f);
            SetupSliderRange(sliderT, 0f, 30f);


            SetupBidirectional(inputS, sliderS, (val) => _s = val);
            SetupBidirectional(inputU, sliderU, (val) => _u = val);
            SetupBidirectional(inputA, sliderA, (val) => _a = val);
            SetupBidirectional(inputT, sliderT, (val) => _t = val);
            OnModeChanged(0);
            ResetSimulation();
        }

        /// <summary>
        /// Sets the minimum and maximum numeric range for a UI Slider.
        /// This configures the Slider's minValue and maxValue so the slider's handle can move only between the specified min and max bounds.
        /// </summary>
        static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }

        /// <summary>
        /// Creates bidirectional synchronization between a TMP_InputField and a Slider so input/slider values drive the given setter and remain in sync.
        /// </summary>
        /// <param name="input">The TMP_InputField to keep in sync; updated when the slider or a successful parse occurs, and updated on submit.</param>
        /// <param name="slider">The Slider to keep in sync; its value and (when needed) min/max bounds are updated from the input.</param>
        /// <param name="onValueChange">Called with the new numeric value whenever a valid number arrives from either the slider or the input field; used to propagate the value to your model.</param>
        static void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
        {
            // Text written here fires the input's handler, which stops because the slider is
            // already within 0.01.
            slider.onValueChanged.AddListener((val) =>
            {
                onValueChange(val);
                if (!input.isFocused) input.text = val.ToString("F2");
            });

            input.onValueChanged.AddListener((text) =>
            {
                // A "?" or partial number fails to parse and leaves the value and slider
                // unchanged.
                if (float.TryParse(text, out float val))
                {
                    onValueChange(val);
                    // Widens the range before setting the value so the slider does not clamp a
                    // typed number.
                    if (val > slider.maxValue) slider.maxValue = val;
                    if (val < slider.minValue) slider.minValue = val;
                    if (Mathf.Abs(slider.value - val) > 0.01f) slider.value = val;
                }
            });
            
            input.onEndEdit.AddListener((text) =>
            {
                if (float.TryParse(text, out float val)) input.text = val.ToString("F2");
            });
        }

        /// <summary>
        /// Sets a Slider's value while dynamically expanding its min/max bounds if the value lies outside the current range.
        /// </summary>
        /// <param name="slider">Slider whose value and bounds will be adjusted; if null, the method does nothing.</param>
        /// <param name="value">Value to assign to the slider; if greater than the slider's maxValue the max is raised to this value, if less than minValue the min is lowered to this value.</param>
        static void SetSliderValueWithDynamicBounds(Slider slider, float value)
        {
            if (slider == null) return;
            if (value > slider.maxValue) slider.maxValue = value;
            if (value < slider.minValue) slider.minValue = value;
            slider.value = value;
        }

        /// <summary>
        /// Updates the UI to match the selected problem mode: sets the equation image and
        /// enables/disables specific input fields and sliders so only the relevant variables are editable.
        /// </summary>
        /// <param name="mode">Problem mode index (0..3). Mode meanings: 0 = solve S, 1 = solve U, 2 = solve A, 3 = solve T.</param>
        void OnModeChanged(int mode)
        {
            // All pairs unlock and refill from their sliders so the previous unknown's "?" is
            // cleared.
            SetGroupInteractable(inputS, sliderS, true);
            SetGroupInteractable(inputU, sliderU, true);
            SetGroupInteractable(inputA, sliderA, true);
            SetGroupInteractable(inputT, sliderT, true);
            
            inputS.text = sliderS.value.ToString("F2");
            inputU.text = sliderU.value.ToString("F2");
            inputA.text = sliderA.value.ToString("F2");
            inputT.text = sliderT.value.ToString("F2");
            
            // - @formatter:off
            // - Manual formatting disabled because this switch block uses indentation-aligned case labels for readability. 
            switch (mode)
            {
                // Modes 1 and 2 both show equation 1, and equation 2 is never shown.
                case 0: SetGroupInteractable(inputS, sliderS, false); inputS.text = "?"; SetEquation(0); break;
                case 1: SetGroupInteractable(inputU, sliderU, false); inputU.text = "?"; SetEquation(1); break;
                case 2: SetGroupInteractable(inputA, sliderA, false); inputA.text = "?"; SetEquation(1); break;
                case 3: SetGroupInteractable(inputT, sliderT, false); inputT.text = "?"; SetEquation(3); break;
            }
            // - @formatter:on
        }
        /// <summary>
        /// Enables or disables interaction for paired UI inputs: a TMP_InputField and its corresponding Slider.
        /// </summary>
        /// <param name="input">TMP_InputField to update (may be null).</param>
        /// <param name="slider">Slider to update (may be null).</param>
        /// <param name="state">True to enable interaction; false to disable.</param>
        static void SetGroupInteractable(TMP_InputField input, Slider slider, bool state)
        {
            if (input) input.interactable = state;
            if (slider) slider.interactable = state;
        }

        /// <summary>
        /// Initializes and launches a physics simulation based on the selected problem mode and entered kinematic variables.
        /// Places the car and road at their starting positions, refreshes inputs from UI, solves for the unknown variable
        /// (distance s, initial velocity u, acceleration a, or time t), updates the UI fields and slider bounds with
        /// results, initializes the velocity graph and starts the real-time simulation loop. Specific modes return early without
        /// starting the simulation when prerequisites are not met (for example, time t not greater than 0 for modes
        /// that solve for u or a, or invalid/non-physical quadratic solution for mode solving t).
        /// </summary>
        void RunSimulation()
        {
            carTransform.position = _initialPosition; 
            if (road != null) road.position = _roadInitialPosition;
            
            _cam.SetupCamera(0);
            _currentTime = 0f;
            // Only editable fields are parsed; a failed parse writes 0 into the target field.
            if (inputS.interactable) float.TryParse(inputS.text, out _s);
            if (inputU.interactable) float.TryParse(inputU.text, out _u);
            if (inputA.interactable) float.TryParse(inputA.text, out _a);
            if (inputT.interactable) float.TryParse(inputT.text, out _t);
            int mode = problemMode.value;
            // - @formatter:off
            // - Manual formatting disabled because this switch block uses indentation-aligned case labels for readability. 
            switch (mode)
            {
                case 0:
                    // Example: u = 5, a = 10, t = 5 gives 25 + 125 = 150 m.
                    _s = (_u * _t) + (0.5f * _a * _t * _t);
                    feedbackText.text = $"Distance s: {_s:F2} m";
                    inputS.text = _s.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderS, _s);
                    break;

                case 1:
                    if (_t <= 0) { feedbackText.text = "Time must be > 0"; return; }
                    // Example: s = 150, a = 10, t = 5 gives (150 - 125) / 5 = 5 m/s.
                    _u = (_s - (0.5f * _a * _t * _t)) / _t;
                    feedbackText.text = $"Initial Vel u: {_u:F2} m/s";
                    inputU.text = _u.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderU, _u);
                    break;

                case 2:
                    if (_t <= 0) { feedbackText.text = "Time must be > 0"; return; }
                    // Example: s = 150, u = 5, t = 5 gives 2 * 125 / 25 = 10 m/s².
                    _a = 2 * (_s - (_u * _t)) / (_t * _t);
                    feedbackText.text = $"Accel a: {_a:F2} m/s²";
                    inputA.text = _a.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderA, _a);
                    break;

                case 3:
                    // With near-zero acceleration the quadratic's 2A divisor goes to zero, so the
                    // linear form s / u is used.
                    if (Mathf.Abs(_a) < 0.001f) 
                    {
                        if (_u == 0) { feedbackText.text = "u=0 & a=0, cannot move"; return; }
                        // A negative s over u gives a negative t; this branch does not check for
                        // it.
                        _t = _s / _u;
                    }
                    else
                    {
                        float A = 0.5f * _a;
                        float B = _u;
                        float C = -_s;
                        // Solves a/2 * t² + u * t - s = 0; for u = 5, a = 10, s = 150 the
                        // discriminant is 25 + 3000 = 3025.
                        float delta = (B * B) - (4 * A * C); 
                    
                        if (delta < 0) { feedbackText.text = "No real solution (Discriminant < 0)"; return; }
                    
                        float t1 = (-B + Mathf.Sqrt(delta)) / (2 * A);
                        float t2 = (-B - Mathf.Sqrt(delta)) / (2 * A);
                        // The smaller non-negative root is the first time the car reaches s; the
                        // example above gives roots 5 and -6, so t = 5.
                        if (t1 >= 0 && t2 >= 0)
                            _t = Mathf.Min(t1, t2);
                        else if (t1 >= 0)
                            _t = t1;
                        else if (t2 >= 0)
                            _t = t2;
                        else
                        {
                            feedbackText.text = "Time is negative";
                            return;
                        }
                    }

                    feedbackText.text = $"Time t: {_t:F2} s";
                    inputT.text = _t.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderT, _t);
                    break;
            }
            // - @formatter:on
            
            float finalVel = _u + (_a * _t);
            if (velocityGraph != null) velocityGraph.InitializeGraph(_u, finalVel, _t);

            _isSimulating = true;
        }

        /// <summary>
        /// Advances the simulation by one frame: updates time and current velocity, refreshes the UI and live graph,
        /// rotates the camera and car wheels according to current velocity, moves the car forward, and wraps the road
        /// tile when the car travels a full segment to create an infinite scrolling road.
        /// </summary>
        void Update()
        {
            if (!_isSimulating) return;
            _currentTime += Time.deltaTime;
            // Unlike u = 5 and a = 10, a negative a can make this change sign and drive the car
            // backward.
            float currentVel = _u + (_a * _currentTime);
            
            _cam.CameraRotateController(currentVel);
            if (velocityGraph) velocityGraph.UpdateLivePoint(_currentTime, currentVel);

            float distMovedThisFrame = currentVel * Time.deltaTime;
            carTransform.Translate(new Vector3(distMovedThisFrame, 0, 0));

            //? --- Infinite Road & Wheel Rotation...
            if (road)
            {
                // The backward check handles a car reversed by negative acceleration.
                if (carTransform.position.x - road.position.x >= roadSegmentLength)
                    road.position += new Vector3(roadSegmentLength, 0, 0);

                else if (carTransform.position.x - road.position.x <= -roadSegmentLength)
                    road.position -= new Vector3(roadSegmentLength, 0, 0);
            }

            // The wheel angle follows signed distance, so the wheels turn backward when velocity
            // is negative.
            float rotationAmount = (distMovedThisFrame / (2 * Mathf.PI * wheelRadius)) * 360f;
            foreach (Transform wheel in carWhileRotation) if (wheel) wheel.Rotate(rotationAmount, 0f, 0f);
            //? ---

            liveStatsText.text = $"Time t: {_currentTime:F1}s"; //- Update stats display
            velocityLiveStatsText.text = $"Velocity v: {currentVel:F1} m/s";

            //- Stop Condition
            if (_currentTime >= _t) _isSimulating = false;
        }

        /// <summary>
        /// Reset the simulation state and visuals to their initial configuration.
        /// </summary>
        void ResetSimulation()
        {
            _isSimulating = false;
            _currentTime = 0f;
            carTransform.position = _initialPosition;
            _cam.SetupCamera(1);
            if (road != null) road.position = _roadInitialPosition;

            foreach (Transform wheel in carWhileRotation)
            {
                if (wheel != null) wheel.localRotation = Quaternion.identity;
            }

            // Defaults give s = 5 * 5 + 0.5 * 10 * 25 = 150, but s starts at 0 until it is solved
            // or entered.
            _u = 5f; _a = 10f; _t = 5f;
            _s = 0f; 

            SetupSliderRange(sliderS, 0f, 500f);
            SetupSliderRange(sliderU, 0f, 50f);
            SetupSliderRange(sliderA, -20f, 20f);
            SetupSliderRange(sliderT, 0f, 30f);

            if (sliderS) sliderS.value = 0f; 
            if (sliderU) sliderU.value = 5f;
            if (sliderA) sliderA.value = 10f;
            if (sliderT) sliderT.value = 5f;

            feedbackText.text = "Result...";
            liveStatsText.text = $"Time t: 0.0s";
            velocityLiveStatsText.text = $"Velocity v: 5.0";
            OnModeChanged(problemMode.value);
            // The start graph uses the defaults u = 5 and t = 5, with the final speed 5 + 10 * 5 =
            // 55.
            if (velocityGraph != null) velocityGraph.InitializeGraph(5f, 5f + (10f * 5f), 5f);
        }
        /// <summary>
        /// Activate the equation GameObject at the given index and deactivate all others.
        /// Index must be between 0 and equations.Length - 1; out-of-range values are ignored.
        /// </summary>
        /// <param name="mode">Index of the equation to activate.</param>
        private void  SetEquation(int mode)
        {
            if (mode < 0 || mode >= equations.Length) return;
            for (int i = 0; i < equations.Length; i++) equations[i].gameObject.SetActive(i == mode);
        }
    }
}
