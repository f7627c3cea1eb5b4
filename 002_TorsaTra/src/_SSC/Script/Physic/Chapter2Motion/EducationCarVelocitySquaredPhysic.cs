/*
 * Runs a constant-acceleration lesson built on v² = u² + 2as. The dropdown picks which of u, v, a
 * or s is unknown. RunSimulation solves for it, derives a run duration t from the results, and
 * Update drives the car, wheels, road and graph each frame until t elapses. Each of the four
 * quantities is tied both ways to an input field and a slider, so the stored values follow
 * whichever control changed last. ResetSimulation restores positions, slider ranges and the
 * defaults u = 20, v = 0, a = 1.5, s = 75.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using _TALTANOR.Script.Physic.Chapter2Motion;

namespace _SSC.Script.Physic.Chapter2Motion
{
    public class EducationCarVelocitySquaredPhysic : MonoBehaviour
    {
        /// <summary>
        /// Fetched in Start. OnEnable uses its null state to skip the first enable, which Unity
        /// runs before Start.
        /// </summary>
        private ISetableCinemachineCamera _cam;

        [Header("--- Graph System ---")] public VelocityGraphUI velocityGraph;
        
        [Header("--- Setup References ---")]
        public Transform carTransform;

        [Header("--- Car Wheels ---")]
        public Transform[] carWhileRotation;

        [Header("--- Infinite Road System ---")]
        public Transform road;
        public float wheelRadius = 0.35f;
        public float roadSegmentLength = 10f; 
        public TextMeshProUGUI liveStatsText;
        public TextMeshProUGUI velocityLiveStatsText;

        [Header("--- UI Inputs ---")]
        public TMP_Dropdown problemMode;
        public TMP_InputField inputU;
        public TMP_InputField inputV;
        public TMP_InputField inputA;
        public TMP_InputField inputS;

        [Header("Formula")]
        public GameObject[] equations;

        [Header("--- UI Inputs (Sliders) ---")]
        public Slider sliderU;
        public Slider sliderV;
        public Slider sliderA;
        public Slider sliderS;

        [Header("--- Simulation Controls ---")]
        public Button simulateButton;
        public Button restartButton;
        public TextMeshProUGUI feedbackText;

        /// <summary>
        /// _t is not an input: RunSimulation derives it from the other values, and Update stops the
        /// run when the clock reaches it.
        /// </summary>
        private float _u, _v, _a, _s, _t;
        private float _currentTime;
        private bool _isSimulating;

        private Vector3 _initialPosition;
        private Vector3 _roadInitialPosition;
        private Quaternion _camInitialRotation;

        /// <summary>
        /// Skipped on first activation; on later re-enables it restores the defaults.
        /// </summary>
        void OnEnable()
        {
            if (_cam == null) return;
            ResetSimulation();
        }

        void Start()
        {
            // Recorded before anything moves. RunSimulation and ResetSimulation return the car and
            // road to these positions.
            _initialPosition = carTransform.position;
            if (road != null)
            {
                _roadInitialPosition = road.position;
            }
            
            _cam = GetComponent<ISetableCinemachineCamera>();
            
            simulateButton.onClick.AddListener(RunSimulation);
            restartButton.onClick.AddListener(ResetSimulation);
            problemMode.onValueChanged.AddListener(OnModeChanged);
            
            // ResetSimulation repeats these ranges to drop any bounds the links have stretched.
            SetupSliderRange(sliderU, 0f, 50f);
            SetupSliderRange(sliderV, 0f, 60f);
            SetupSliderRange(sliderA, -20f, 20f);
            SetupSliderRange(sliderS, 0f, 500f);

            // Bidirectional Linking
            SetupBidirectional(inputU, sliderU, (val) => _u = val);
            SetupBidirectional(inputV, sliderV, (val) => _v = val);
            SetupBidirectional(inputA, sliderA, (val) => _a = val);
            SetupBidirectional(inputS, sliderS, (val) => _s = val);

            OnModeChanged(0);
            ResetSimulation();
        }
        
        static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }

        /// <summary>
        /// Dragging the slider stores the value and shows it with two decimals unless the field is
        /// being typed in. Typing a parsable number stores it, stretches the bounds and moves the
        /// slider only when they differ by more than 0.01, which keeps the two listeners from
        /// looping. Unparsable text such as "?" is ignored.
        /// </summary>
        static void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
        {
            // Slider -> Logic/Text & Dynamic Stretch
            slider.onValueChanged.AddListener((val) =>
            {
                onValueChange(val);
                if (!input.isFocused) input.text = val.ToString("F2");
            });

            // Text -> Logic/Slider Value & Dynamic Stretch
            input.onValueChanged.AddListener((text) =>
            {
                if (float.TryParse(text, out float val))
                {
                    onValueChange(val);
                    
                    // Stretch bounds if out of range
                    if (val > slider.maxValue) slider.maxValue = val;
                    if (val < slider.minValue) slider.minValue = val;

                    if (Mathf.Abs(slider.value - val) > 0.01f)
                    {
                        slider.value = val;
                    }
                }
            });

            // Format text
            input.onEndEdit.AddListener((text) =>
            {
                if (float.TryParse(text, out float val))
                    input.text = val.ToString("F2");
            });
        }
        
            /// <summary>
            /// Widening the bounds before assigning keeps a solved value from being clamped, for
            /// example s = 700 against a 500 maximum.
            /// </summary>
            static void SetSliderValueWithDynamicBounds(Slider slider, float value)
        {
            if (slider == null) return;
            
            if (value > slider.maxValue) slider.maxValue = value;
            if (value < slider.minValue) slider.minValue = value;
            
            slider.value = value;
        }

        /// <summary>
        /// Modes 0 to 3 each lock one group, mark it with "?", and show the equation at the same
        /// index. No mode hides all equations.
        /// </summary>
        void OnModeChanged(int mode)
        {
            SetGroupInteractable(inputU, sliderU, true);
            SetGroupInteractable(inputV, sliderV, true);
            SetGroupInteractable(inputA, sliderA, true);
            SetGroupInteractable(inputS, sliderS, true);

            inputU.text = sliderU.value.ToString("F2");
            inputV.text = sliderV.value.ToString("F2");
            inputA.text = sliderA.value.ToString("F2");
            inputS.text = sliderS.value.ToString("F2");


            switch (mode)
            {
                // 1: v = sqrt(u^2 + 2as)
                case 0:
                    SetGroupInteractable(inputV, sliderV, false);
                    inputV.text = "?";
                    SetEquation(0);
                    break;
                // 2: u = sqrt(v^2 - 2as)
                case 1:
                    SetGroupInteractable(inputU, sliderU, false);
                    inputU.text = "?";
                    SetEquation(1);
                    break;
                // 3: a = (v^2 - u^2) / 2s
                case 2:
                    SetGroupInteractable(inputA, sliderA, false);
                    inputA.text = "?";
                    SetEquation(2);
                    break;
                // 4: s = (v^2 - u^2) / 2a
                case 3:
                    SetGroupInteractable(inputS, sliderS, false);
                    inputS.text = "?";
                    SetEquation(3);
                    break;
            }
        }
        
        static void SetGroupInteractable(TMP_InputField input, Slider slider, bool state)
        {
            if (input) input.interactable = state;
            if (slider) slider.interactable = state;
        }

        // --- Simulation & Logic ---
        void RunSimulation()
        {
            // The car and road go back to the start before solving, so a refused solve leaves them
            // there with no run started.
            carTransform.position = _initialPosition;
            if (road != null) road.position = _roadInitialPosition;
            
            _cam.SetupCamera(0);
            _currentTime = 0f;
            
            // Only enabled fields are parsed. A parse failure stores 0, because TryParse writes 0
            // when it fails.
            if (inputU.interactable) float.TryParse(inputU.text, out _u);
            if (inputV.interactable) float.TryParse(inputV.text, out _v);
            if (inputA.interactable) float.TryParse(inputA.text, out _a);
            if (inputS.interactable) float.TryParse(inputS.text, out _s);

            var currentMode = problemMode.value;

			switch (currentMode)
            {
                // With the defaults u = 20, a = 1.5, s = 75: 400 + 225 = 625, so v = 25. A
                // negative sum has no real root, so the run is refused.
                case 0: // v = sqrt(u^2 + 2as)
                    float valV = (_u * _u) + (2 * _a * _s);
                    if (valV < 0) { feedbackText.text = "Error: v² < 0"; return; }
                    _v = Mathf.Sqrt(valV);
                    feedbackText.text = $"Final Vel v: {_v:F2} m/s";
                    inputV.text = _v.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderV, _v);
                    break;
                // Example: v = 25, a = 1.5, s = 75 gives 625 − 225 = 400, so u = 20. Only the
                // positive root is taken.
                case 1: // u = sqrt(v^2 - 2as)
                    float valU = (_v * _v) - (2 * _a * _s);
                    if (valU < 0) { feedbackText.text = "Error: u² < 0"; return; }
                    _u = Mathf.Sqrt(valU);
                    feedbackText.text = $"Initial Vel u: {_u:F2} m/s";
                    inputU.text = _u.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderU, _u);
                    break;
                case 2: // a = (v^2 - u^2) / 2s
                    // Prevents division by zero in 2s.
                    if (_s == 0) { feedbackText.text = "Distance is 0"; return; }
                    _a = (_v * _v - _u * _u) / (2 * _s);
                    feedbackText.text = $"Accel a: {_a:F2} m/s²";
                    inputA.text = _a.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderA, _a);
                    break;
                case 3: // s = (v^2 - u^2) / 2a
                    // Prevents division by zero in 2a.
                    if (_a == 0) { feedbackText.text = "Accel is 0 (use v=u)"; return; }
                    _s = (_v * _v - _u * _u) / (2 * _a);
                    feedbackText.text = $"Distance s: {_s:F2} m";
                    inputS.text = _s.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderS, _s);
                    break;
            }
            // The duration comes from v = u + at. With the defaults, (25 − 20) / 1.5 ≈ 3.33 s. For
            // near-zero a it falls back to s / u, for example 75 / 20 = 3.75 s, and to 0 when u is
            // not positive.
            if (Mathf.Abs(_a) > 0.001f)
            {
                _t = (_v - _u) / _a;
            }
            else
            {
                _t = (_u > 0) ? (_s / _u) : 0;
            }
            
            // Example: u = 20, v = 10, a = 2 gives -5, which becomes a 5 s run.
            _t = Mathf.Abs(_t);
            
            if (velocityGraph != null)
            {
                velocityGraph.InitializeGraph(_u, _v, _t);
            }

            _isSimulating = true;
        }

        void Update()
        {
            if (!_isSimulating) return;

            _currentTime += Time.deltaTime;
            
            // Only u and a drive the motion. The solved v and s are not read while the car moves.
            float currentVelocity = _u + _a * _currentTime;

            _cam.CameraRotateController(currentVelocity);
            
            if (velocityGraph) velocityGraph.UpdateLivePoint(_currentTime, currentVelocity);

            // Per-frame v·dt step along the car's own x axis.
            float distToMove = currentVelocity * Time.deltaTime;
            carTransform.Translate(new Vector3(distToMove, 0, 0));
			
            if (road)
            {
                // Once the car is a full segment ahead of or behind the road, the road shifts by
                // one segment, at most once per frame.
                if (carTransform.position.x - road.position.x >= roadSegmentLength)
                {
                    road.position += new Vector3(roadSegmentLength, 0, 0);
                }
                else if (carTransform.position.x - road.position.x <= -roadSegmentLength)
                {
                    road.position -= new Vector3(roadSegmentLength, 0, 0);
                }
            }
			
            // Converts distance into degrees using the wheel circumference. A negative distance
            // spins the wheel backward.
            float rotationAngle = (distToMove / (2 * Mathf.PI * wheelRadius)) * 360f;
            foreach (var wheel in carWhileRotation)
            {
                if(wheel)
                    wheel.Rotate(rotationAngle, 0, 0);
            }

            liveStatsText.text = $"Time t: {_currentTime:F1}s";
            velocityLiveStatsText.text = $"Velocity v: {currentVelocity:F1} m/s";

            // Checked after moving, so the final frame may pass t slightly.
            if(_currentTime >= _t)_isSimulating = false;
        }

        /// <summary>
        /// Sets the fields directly as well as through the sliders, because a slider already at the
        /// target value raises no onValueChanged. The graph is given fixed values of 20, 25 and 5
        /// rather than values taken from the stored fields.
        /// </summary>
        void ResetSimulation()
        {
            _isSimulating = false;
            _currentTime = 0f;
            carTransform.position = _initialPosition;
            
            if (road != null) road.position = _roadInitialPosition;
            _cam.SetupCamera(1);
            
            foreach (var wheel in carWhileRotation)
            {
                if (wheel != null) wheel.localRotation = Quaternion.identity;
            }

            _u = 20f; _v = 0f; _a = 1.5f; _s = 75f;
            
            SetupSliderRange(sliderU, 0f, 50f);
            SetupSliderRange(sliderV, 0f, 60f);
            SetupSliderRange(sliderA, -20f, 20f);
            SetupSliderRange(sliderS, 0f, 500f);

            if (sliderU) sliderU.value = 20f;
            if (sliderV) sliderV.value = 0f;
            if (sliderA) sliderA.value = 1.5f;
            if (sliderS) sliderS.value = 75f;

            feedbackText.text = "Result...";
            liveStatsText.text = "Time t: 0.0s";
            velocityLiveStatsText.text = "Velocity v: 20.0";
            
            // Setting the slider values above rewrote every field, so this re-locks the current
            // unknown and restores its "?".
            OnModeChanged(problemMode.value);
            
            if (velocityGraph != null)
            {
                velocityGraph.InitializeGraph(20f, 25f, 5f);
            }
        }
        
        /// <summary>
        /// Shows only the equation at this index and hides the rest. An index out of range leaves
        /// all of them unchanged.
        /// </summary>
        void SetEquation(int mode)
        {
            if (mode < 0 || mode >= equations.Length) return;
            
            for (var i = 0; i < equations.Length; i++)
                equations[i].gameObject.SetActive(i == mode);
        }
    }
}
