using System;
using _SSC.Script.Physic.Chapter2Motion;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _TALTANOR.Script.Physic.Chapter2Motion
{
    /// <summary>
    /// Drives a car along a looping road for t seconds under constant acceleration, solving one
    /// unknown of s = (u + v) / 2 * t from the other three entered values.
    /// </summary>
    public class EducationCarDistancePhysic : MonoBehaviour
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
        public TMP_InputField inputU;
        public TMP_InputField inputV;
        public TMP_InputField inputS;
        public TMP_InputField inputT; 
        [Header("Formula")]
        public GameObject[] equations;
        [Header("--- UI Inputs (Sliders) ---")]
        public Slider sliderU;
        public Slider sliderV;
        public Slider sliderS;
        public Slider sliderT; 

        [Header("--- Simulation Controls ---")]
        public Button simulateButton;
        public Button restartButton;
        public TextMeshProUGUI feedbackText;

        private float _u, _v, _s, _t;
        private float _calculatedAccel;
        private float _currentTime;
        private bool _isSimulating = false;

        private Vector3 _initialPosition;
        private Vector3 _roadInitialPosition;
        private Quaternion _camInitialRotation;
        // Resets the simulation whenever the object is re-enabled.
        void OnEnable()
        {
            // Before Start runs there is no camera and no recorded start position, so the first
            // enable is skipped and Start does the reset itself.
            if (_cam == null) return;
            ResetSimulation();
        }
        // Called on the frame when a script is enabled, just before any of the Update methods is called the first time.
        // Sets up UI listeners, assigns reference values and configures the initial vehicle/camera state.
        void Start()
        {
            // Fetched first because OnEnable uses it as the flag that Start has already run.
            _cam = GetComponent<ISetableCinemachineCamera>();
            _initialPosition = carTransform.position;
            if (road != null) _roadInitialPosition = road.position;
            simulateButton.onClick.AddListener(RunSimulation);
            restartButton.onClick.AddListener(ResetSimulation);
            problemMode.onValueChanged.AddListener(OnModeChanged);
            SetupSliderRange(sliderU, 0f, 50f);
            SetupSliderRange(sliderV, 0f, 50f);
            SetupSliderRange(sliderS, 0f, 500f);
            SetupSliderRange(sliderT, 0f, 30f);


            // Each pair writes into its own backing field, so the fields follow the UI
            // continuously and not only when a run starts.
            SetupBidirectional(inputU, sliderU, (val) => _u = val);
            SetupBidirectional(inputV, sliderV, (val) => _v = val);
            SetupBidirectional(inputS, sliderS, (val) => _s = val);
            SetupBidirectional(inputT, sliderT, (val) => _t = val);
            // Mode 0 sets up the fields before the reset, which then applies the dropdown's
            // current mode again.
            OnModeChanged(0);
            ResetSimulation();
            // Runs after the reset, whose mode handler has just shown one equation, so on start
            // every equation is hidden until the mode changes.
            EquationDeActive();
        }

        /// <summary>
        /// Sets the minimum and maximum values for a UI Slider.
        /// </summary>

        static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }

        /// <summary>
        /// Binds a UI InputField and Slider together so they can update each other while keeping the input field in sync with two-way data flow.
        /// This sets up two-way data binding between a TMP_InputField and a Slider: typing text into the input field updates the slider and the bound
        /// value via the provided action, dragging the slider updates the input field text and invokes the value change action. The input updates
        /// the slider's min/max range when needed and it avoids snapping the input field text while the input field is focused.
        /// </summary>
        /// "input" is the TMP_InputField to sync
        /// "slider" is the UI Slider to sync (two-way)
        /// "onValueChange" is an action invoked when the bound value changes

        static void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
        {
            // Setting input.text here fires the input's own change handler, which then finds the
            // slider already within 0.01 of the value and stops, so the two never loop.
            slider.onValueChanged.AddListener((val) =>
            {
                onValueChange(val);
                // While the user is typing, the text is left alone so a half-typed number is not
                // replaced.
                if (!input.isFocused) input.text = val.ToString("F2");
            });

            input.onValueChanged.AddListener((text) =>
            {
                // Text that is not a number, including "?" or an empty box, leaves the bound value
                // and the slider as they were.
                if (float.TryParse(text, out float val))
                {
                    onValueChange(val);
                    // A typed value outside the range widens the slider, because the slider would
                    // otherwise clamp it and report a different number back.
                    if (val > slider.maxValue) slider.maxValue = val;
                    if (val < slider.minValue) slider.minValue = val;
                    // The 0.01 tolerance absorbs the F2 rounding of text written by the slider, so
                    // a drag is not pushed back to the rounded value.
                    if (Mathf.Abs(slider.value - val) > 0.01f) slider.value = val;
                }
            });

            input.onEndEdit.AddListener((text) =>
            {
                // Tidies the text to two decimals only when editing ends, so the value is not
                // reformatted mid-typing.
                if (float.TryParse(text, out float val)) input.text = val.ToString("F2");
            });
        }

        /// <summary>
        /// Safely sets a Slider's value while updating its min/max bounds.
        /// If the provided value exceeds the Slider's current maximum, the max is raised to that value.
        /// If the provided value is less than the current minimum, the min is lowered to that value.
        /// This guarantees the slider accepts the value without throwing and keeps its range coherent.
        /// </summary>
        /// <param name="value">The new value to assign to the Slider; if out of range it will update the corresponding min/max.</param>
        static void SetSliderValueWithDynamicBounds(Slider slider, float value)
        {
            // Bounds are widened before the value is set because the slider clamps to its range; a
            // computed u of 60 would otherwise be shown as 50.
            if (slider == null) return;
            if (value > slider.maxValue) slider.maxValue = value;
            if (value < slider.minValue) slider.minValue = value;
            slider.value = value;
        }

        /// <summary>
        /// Updates the formula display and enables/disables the input fields and sliders so only the variables used by the selected problem mode are editable.
        /// </summary>
        /// <param name="mode">Problem mode index selecting the unknown variable: 0 = s = (u+v)/2*t (s locked),
        /// 1 = u = 2*s/t - v (u locked),  2 = v = 2*s/t - u (v locked), 3 = t = 2*s/(u+v) (t locked), others leave all editable.</param>
        void OnModeChanged(int mode)
        {
            // Every pair is unlocked and refilled from its slider first, so the field locked by
            // the previous mode does not stay showing "?".
            SetGroupInteractable(inputU, sliderU, true);
            SetGroupInteractable(inputV, sliderV, true);
            SetGroupInteractable(inputS, sliderS, true);
            SetGroupInteractable(inputT, sliderT, true);
            
            inputU.text = sliderU.value.ToString("F2");
            inputV.text = sliderV.value.ToString("F2");
            inputS.text = sliderS.value.ToString("F2");
            inputT.text = sliderT.value.ToString("F2");
            // - @formatter:off
            // - Manual formatting disabled because this switch block uses indentation-aligned case labels for readability. 
            switch (mode)
            {
                // The equation indexes do not follow mode order: mode 0 shows equation 3, and
                // modes 1 to 3 show equations 0 to 2.
                case 0: SetGroupInteractable(inputS, sliderS, false); inputS.text = "?"; SetEquation(3); break;
                case 1: SetGroupInteractable(inputU, sliderU, false); inputU.text = "?"; SetEquation(0); break;
                case 2: SetGroupInteractable(inputV, sliderV, false); inputV.text = "?"; SetEquation(1); break;
                case 3: SetGroupInteractable(inputT, sliderT, false); inputT.text = "?"; SetEquation(2); break;
            }
            // - @formatter:on
        }

        /// <summary>
        /// Enables or disables interaction for a paired TMP_InputField and Slider.
        /// Applies the provided state to the input field and slider if each exists.
        /// </summary>
        /// <param name="input">TMP_InputField to affect; if null or missing it's skipped.</param>
        /// <param name="slider">Slider to affect; if null or missing it's skipped.</param>
        /// <param name="state">True to enable interaction for the provided components; false to disable.</param>
        static void SetGroupInteractable(TMP_InputField input, Slider slider, bool state)
        {
            if (input) input.interactable = state;
            if (slider) slider.interactable = state;
        }

        /// <summary>
        /// Initializes the simulation state from the selected problem mode and slider/input fields, prepares visuals/UI, and begins movement.
        /// Resets the car and road to their starting positions, updates and synchronizes UI slider bounds, solves the selected kinematic equation (S, U, V or T),
        /// initializes the velocity graph with the computed parameters, and enables the update loop that simulates motion.
        /// Returns without starting if the prerequisites of the selected mode are not met (e.g., positive time when required).
        /// </summary>
        void RunSimulation()
        {
            carTransform.position = _initialPosition; 
            if (road != null) road.position = _roadInitialPosition;
            _currentTime = 0f;
            _cam.SetupCamera(0);
            // Locked fields hold "?", so only editable ones are read; if parsing fails, TryParse
            // writes 0 into the field.
            if (inputU.interactable) float.TryParse(inputU.text, out _u);
            if (inputV.interactable) float.TryParse(inputV.text, out _v);
            if (inputS.interactable) float.TryParse(inputS.text, out _s);
            if (inputT.interactable) float.TryParse(inputT.text, out _t);
            int mode = problemMode.value;
            switch (mode)
            {
                case 0: // Solving for S = (U + V) / 2 * T
                    // Example: u = 10, v = 20, t = 10 gives s = 15 * 10 = 150 m.
                    _s =  (_u + _v)/2 * _t;
                    feedbackText.text = $"Distance s: {_s:F2} m";
                    inputS.text = _s.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderS, _s);
                    break;

                case 1: // Solving for U
                    // Checked before dividing, which also covers a time of 0 entered with the
                    // slider.
                    if (_t <= 0) { feedbackText.text = "Time must be > 0"; return; }
                    // Example: s = 150, t = 10, v = 20 gives u = 30 - 20 = 10 m/s.
                    _u = (2 * _s / _t) - _v;
                    feedbackText.text = $"Initial Vel u: {_u:F2} m/s";
                    inputU.text = _u.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderU, _u);
                    break;

                case 2: // Solving for V
                    if (_t <= 0) { feedbackText.text = "Time must be > 0"; return; }
                    _v = (2 * _s / _t) - _u;
                    feedbackText.text = $"Final Vel v: {_v:F2} m/s";
                    inputV.text = _v.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderV, _v);
                    break;

                case 3: // Solving for T
                    float denominator = _u + _v;
                    // u + v near zero means no net distance at any time, so t cannot be found; the
                    // threshold also rules out a huge t from a tiny sum.
                    if (Mathf.Abs(denominator) < 0.001f) { feedbackText.text = "Sum of velocities is 0"; return; }
                    // Example: s = 150, u = 10, v = 20 gives t = 300 / 30 = 10 s.
                    _t = (2f * _s) / denominator;
                    feedbackText.text = $"Time t: {_t:F2} s";
                    inputT.text = _t.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderT, _t);
                    break;
            }

            // - calculated for graph
            if (_t > 0) _calculatedAccel = (_v - _u) / _t;
            else _calculatedAccel = 0;
            // A run stopped by any of the early returns above skips this line and leaves
            // _isSimulating unchanged.
            if (velocityGraph != null) velocityGraph.InitializeGraph(_u, _v, _t);

            _isSimulating = true;
        }

        /// <summary>
        /// Updates the simulation per-frame: advances simulation time, computes the car's current velocity,
        /// drives the graph's live point and camera follow, moves the car forward, wraps the road tile
        /// to create an infinite road illusion, and rotates the car wheels based on traveled distance.
        /// It updates simulation time, computes the current velocity (calculated acceleration), updates the live velocity graph point and camera controller,
        /// translates the car forward by the traveled distance, wraps the road tile when the car moves beyond segment boundaries, rotates the wheels according to
        /// traveled distance and wheel circumference, updates on-screen time and velocity text, and ends simulation when simulation time reaches target time.
        /// </summary>

        void Update()
        {
            if (!_isSimulating) return;
            _currentTime += Time.deltaTime;
            // Velocity grows linearly from u; with u = 10, v = 20, t = 10 the acceleration is 1,
            // so at 4 s the car moves at 14 m/s.
            float currentVel = _u + (_calculatedAccel * _currentTime);

            if (velocityGraph) velocityGraph.UpdateLivePoint(_currentTime, currentVel); // - draw live graph
            _cam.CameraRotateController(currentVel); // - setup camera while running

            // Per-frame step v * dt; at 14 m/s and 0.02 s per frame that is 0.28 m.
            float distMovedThisFrame = currentVel * Time.deltaTime;
            carTransform.Translate(new Vector3(distMovedThisFrame, 0, 0));

            //? --- Infinite Road & Wheel Rotation...
            if (road)
            {
                // The road moves one segment at a time toward the car, so it stays under the car
                // at any speed that covers under one segment per frame.
                if (carTransform.position.x - road.position.x >= roadSegmentLength)
                    road.position += new Vector3(roadSegmentLength, 0, 0);

                else if (carTransform.position.x - road.position.x <= -roadSegmentLength)
                    road.position -= new Vector3(roadSegmentLength, 0, 0);
            }

            // One wheel turn per circumference travelled: radius 0.35 gives about 2.2 m, so 0.28 m
            // turns the wheel about 46 degrees.
            float rotationAmount = (distMovedThisFrame / (2 * Mathf.PI * wheelRadius)) * 360f;
            foreach (Transform wheel in carWhileRotation) if (wheel) wheel.Rotate(rotationAmount, 0f, 0f);
            //? ---

            liveStatsText.text = $"Time t: {_currentTime:F1}s"; //- Update stats display
            velocityLiveStatsText.text = $"Velocity v: {currentVel:F1} m/s";

            //- Stop Condition
            if (_currentTime >= _t) _isSimulating = false;
        }

        /// <summary>
        /// Reset the simulation state and related UI to the starting configuration.
        /// </summary>
        void ResetSimulation()
        {
            _isSimulating = false;
            _currentTime = 0f;
            // Camera setup 1 is used on reset and setup 0 when a run starts.
            _cam.SetupCamera(1);
            carTransform.position = _initialPosition;
            if (road != null) road.position = _roadInitialPosition;

            foreach (Transform wheel in carWhileRotation)
            {
                if (wheel != null) wheel.localRotation = Quaternion.identity;
            }

            // These defaults agree with each other: (10 + 20) / 2 * 10 = 150.
            _u = 10f; _v = 20f; _s = 150f; _t = 10f;

            SetupSliderRange(sliderU, 0f, 50f);
            SetupSliderRange(sliderV, 0f, 50f);
            SetupSliderRange(sliderS, 0f, 500f);
            SetupSliderRange(sliderT, 0f, 30f);

            if (sliderU) sliderU.value = 10f;
            if (sliderV) sliderV.value = 20f;
            // The s slider starts at 150 so its change event keeps _s at 150.
            if (sliderS) sliderS.value = 150f;
            if (sliderT) sliderT.value = 10f;

            feedbackText.text = "Result...";
            liveStatsText.text = $"Time t: 0.0s";
            velocityLiveStatsText.text = $"Velocity v: 10.0";
            // Applied after the slider values so the refilled fields show the reset numbers and
            // the unknown shows "?".
            OnModeChanged(problemMode.value);
            if (velocityGraph != null) velocityGraph.InitializeGraph(0, 0, 10);
        }

        /// <summary>
        /// Activates the equation GameObject at the given index and hides all others.
        /// </summary>
        /// <param name="mode">Index of the equation to display; must be between 0 and equations.Length - 1 inclusive. If out of range, no change is made.</param>

        private void  SetEquation(int mode)
        {
            if (mode < 0 || mode >= equations.Length) return;
            for (int i = 0; i < equations.Length; i++) equations[i].gameObject.SetActive(i == mode);
        }

        /// <summary>Deactivates all GameObjects referenced in the equations array.</summary>

        private void EquationDeActive()
        {
            foreach (var equation in equations) equation.gameObject.SetActive(false);
        }
    }
}
