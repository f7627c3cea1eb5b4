/*
 * Runs a one-dimensional constant-acceleration lesson built on v = u + at. The dropdown picks
 * which of u, v, a or t is unknown, and RunSimulation solves for it from the other three and
 * starts a run. Update then moves the car, spins the wheels, shifts the road and feeds the graph
 * each frame until t elapses. Each quantity has an input field and a slider linked both ways,
 * which keeps _u, _v, _a and _t in step with the control edited last. Start registers the button,
 * dropdown and link listeners before any UI input can drive the simulation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using _TALTANOR.Script.Physic.Chapter2Motion;

namespace _SSC.Script.Physic.Chapter2Motion
{
    public class EducationCarPhysic : MonoBehaviour
    {
        /// <summary>
        /// Fetched from this GameObject in Start. OnEnable checks it for null to tell the first
        /// enable, which Unity runs before Start, from later ones.
        /// </summary>
        private ISetableCinemachineCamera _cam;

        [Header("--- Graph System ---")] public VelocityGraphUI velocityGraph;
        
        [Header("--- Setup References ---")]
        public Transform carTransform;
        
        [Header("--- Car While---")]
        public Transform[] carWhileRotation;

        [Header("--- Infinite Road System ---")]
        public Transform road;
        /// <summary>
        /// Used only for the wheel spin: a wheel turns 360 degrees per 2πr of travel, which is
        /// about 2.2 m at 0.35.
        /// </summary>
        public float wheelRadius = 0.35f;
        /// <summary>
        /// How far the car may get ahead of or behind the road before the road is shifted by this
        /// same amount.
        /// </summary>
        public float roadSegmentLength = 10f; 
        public TextMeshProUGUI liveStatsText;
        public TextMeshProUGUI velocityLiveStatsText;

        [Header("--- UI Inputs ---")]
        public TMP_Dropdown problemMode;
        public TMP_InputField inputU;
        public TMP_InputField inputV;
        public TMP_InputField inputA;
        public TMP_InputField inputT;
        
        [Header("Formula")]
        public GameObject[] equations;

        [Header("--- UI Inputs (Sliders) ---")]
        public Slider sliderU;
        public Slider sliderV;
        public Slider sliderA;
        public Slider sliderT;

        [Header("--- Simulation Controls ---")]
        public Button simulateButton;
        public Button restartButton;
        public TextMeshProUGUI feedbackText;

        /// <summary>
        /// Written by the field and slider links and by RunSimulation, and read by Update during a
        /// run.
        /// </summary>
        private float _u, _v, _a, _t;
        private float _currentTime;
        private bool _isSimulating;

        private Vector3 _initialPosition;
        private Vector3 _roadInitialPosition;
        private Quaternion _camInitialRotation;

        /// <summary>
        /// On the first activation _cam is still null, so this reset is skipped and Start does its
        /// own reset. Later re-enables reset here.
        /// </summary>
        void OnEnable()
        {
            if (_cam == null) return;
            ResetSimulation();
        }

        void Start()
        {
            // Must be set before ResetSimulation below, because the reset calls into the camera.
            _cam = GetComponent<ISetableCinemachineCamera>();
            _initialPosition = carTransform.position;
            if (road != null)
            {
                _roadInitialPosition = road.position;
            }
            
            simulateButton.onClick.AddListener(RunSimulation);
            restartButton.onClick.AddListener(ResetSimulation);
            problemMode.onValueChanged.AddListener(OnModeChanged);
            
            // ResetSimulation repeats these ranges, which undoes any stretching done by the links.
            SetupSliderRange(sliderU, 0f, 100f);
            SetupSliderRange(sliderV, 0f, 100f);
            SetupSliderRange(sliderA, -20f, 20f);
            SetupSliderRange(sliderT, 0f, 30f);

            // Bidirectional Linking
            SetupBidirectional(inputU, sliderU, (val) => _u = val);
            SetupBidirectional(inputV, sliderV, (val) => _v = val);
            SetupBidirectional(inputA, sliderA, (val) => _a = val);
            SetupBidirectional(inputT, sliderT, (val) => _t = val);

            // Locks the v group for mode 0 and copies the slider values into the fields before the
            // reset applies its defaults.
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
        /// Couples one field to one slider. Dragging the slider stores the value and shows it with
        /// two decimals, unless the user is typing in that field. Typing a number stores it, widens
        /// the slider range to hold it, and moves the slider only when the two differ by more than
        /// 0.01. That tolerance stops the slider's own text update from setting the slider again
        /// and looping. Text that does not parse, such as "?", changes nothing.
        /// </summary>
        static void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
        {
            // 1. Slider -> Input & Logic
            slider.onValueChanged.AddListener((val) =>
            {
                onValueChange(val);
                if (!input.isFocused) input.text = val.ToString("F2");
            });

            // 2. Input -> Slider (Dynamic Bounds) & Logic
            input.onValueChanged.AddListener((text) =>
            {
                if (float.TryParse(text, out float val))
                {
                    onValueChange(val);
                    
                    // Stretch cound
                    if (val > slider.maxValue) slider.maxValue = val;
                    if (val < slider.minValue) slider.minValue = val;

                    if (Mathf.Abs(slider.value - val) > 0.01f)
                    {
                        slider.value = val;
                    }
                }
            });
            
            // 3. Format
            input.onEndEdit.AddListener((text) =>
            {
                if(float.TryParse(text, out float val))
                    input.text = val.ToString("F2");
            });
        }
        
        /// <summary>
        /// Widens the bounds first so that the assignment is not clamped. It is used to show solved
        /// results that may fall outside the default range, such as a = -25.
        /// </summary>
        static void SetSliderValueWithDynamicBounds(Slider slider, float value)
        {
            if (slider == null) return;
            
            if (value > slider.maxValue) slider.maxValue = value;
            if (value < slider.minValue) slider.minValue = value;
            
            slider.value = value;
        }

        /// <summary>
        /// Re-enables every group and copies each slider value into its field. It then disables the
        /// group of the chosen unknown and writes "?" there; "?" fails to parse, so it leaves the
        /// stored value untouched. Mode 0 hides all equation objects, and modes 1 to 3 show
        /// equations 0 to 2.
        /// </summary>
        void OnModeChanged(int mode)
        {
            SetGroupInteractable(inputU, sliderU, true);
            SetGroupInteractable(inputV, sliderV, true);
            SetGroupInteractable(inputA, sliderA, true);
            SetGroupInteractable(inputT, sliderT, true);
            
            inputU.text = sliderU.value.ToString("F2");
            inputV.text = sliderV.value.ToString("F2");
            inputA.text = sliderA.value.ToString("F2");
            inputT.text = sliderT.value.ToString("F2");
            
            switch (mode)
            {
                // v = u + at
                case 0:
                    SetGroupInteractable(inputV, sliderV, false);
                    inputV.text = "?";
                    EquationDeActive();
                    break;
                // a = (v - u) / t
                case 1:
                    SetGroupInteractable(inputA, sliderA, false);
                    inputA.text = "?";
                    SetEquation(0);
                    break;
                // t = (v - u) / a
                case 2:
                    SetGroupInteractable(inputT, sliderT, false);
                    inputT.text = "?";
                    SetEquation(1);
                    break;
                // u = v - at
                case 3:
                    SetGroupInteractable(inputU, sliderU, false);
                    inputU.text = "?";
                    SetEquation(2);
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
            // Every run starts from the recorded start positions with the clock at zero, even when
            // the solve below fails.
            _cam.SetupCamera(0);
            
            carTransform.position = _initialPosition;
            if (road != null) road.position = _roadInitialPosition;
            
            _currentTime = 0f;
            
            // Only enabled fields are parsed, so the "?" in the unknown's field is never read. A
            // parse failure stores 0, because TryParse writes 0 when it fails.
            if (inputU.interactable) float.TryParse(inputU.text, out _u);
            if (inputV.interactable) float.TryParse(inputV.text, out _v);
            if (inputA.interactable) float.TryParse(inputA.text, out _a);
            if (inputT.interactable) float.TryParse(inputT.text, out _t);

            // Example for mode 0: u = 0, a = 2, t = 10 gives v = 20. Writing the result into the
            // field fires its listener, which stores the two-decimal value again and moves the
            // slider.
            switch (problemMode.value)
            {
                case 0: // v = u + at
                    _v = _u + _a * _t;
                    feedbackText.text = $"Velocity v: {_v:F2} m/s";
                    inputV.text = _v.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderV, _v);
                    break;
                case 1: // a = (v - u) / t
                    // Returning here leaves _isSimulating false, so the car stays at the start.
                    if (_t <= 0) { feedbackText.text = "Time must be > 0"; return; }
                    _a = (_v - _u) / _t;
                    feedbackText.text = $"Acceleration a: {_a:F2} m/s²";
                    inputA.text = _a.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderA, _a);
                    break;
                case 2: // t = (v - u) / a
                    // Example: u = 10, v = 4, a = 2 gives t = -3. Update then stops after one
                    // frame, because the clock already exceeds t.
                    if (_a == 0) { feedbackText.text = "Accel is 0, cannot solve for t"; return; }
                    _t = (_v - _u) / _a;
                    feedbackText.text = $"Time t: {_t:F2} s";
                    inputT.text = _t.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderT, _t);
                    break;
                case 3: // u = v - at
                    _u = _v - _a * _t;
                    feedbackText.text = $"Initial Velocity u: {_u:F2} m/s";
                    inputU.text = _u.ToString("F2");
                    SetSliderValueWithDynamicBounds(sliderU, _u);
                    break;
            }
            if (velocityGraph != null)
            {
                // Sizes the graph from u, v and t before Update adds live points.
                velocityGraph.InitializeGraph(_u, _v, _t);
            }
            _isSimulating = true;
        }

        void Update()
        {
            if (!_isSimulating) return;

            _currentTime += Time.deltaTime;
            
            // Speed is recomputed from u and the elapsed time instead of being accumulated, so
            // uneven frame times do not build up in it.
            float currentVelocity = _u + _a * _currentTime;
            
            _cam.CameraRotateController(currentVelocity);
            
            if (velocityGraph) velocityGraph.UpdateLivePoint(_currentTime, currentVelocity);

            // Distance is a per-frame v·dt step along the car's own x axis.
            float distToMove = currentVelocity * Time.deltaTime;
            carTransform.Translate(new Vector3(distToMove, 0, 0));
            
            if (road)
            {
                // With 10 m segments, once the car is 10 m or more ahead of the road, the road
                // jumps forward 10 m. Negative velocity mirrors this. At most one shift happens
                // per frame.
                if (carTransform.position.x - road.position.x >= roadSegmentLength)
                {
                    road.position += new Vector3(roadSegmentLength, 0, 0);
                }
                else if (carTransform.position.x - road.position.x <= -roadSegmentLength)
                {
                    road.position -= new Vector3(roadSegmentLength, 0, 0);
                }
            }
			
            // Converts distance into degrees. Example: 2.2 m on a 0.35 m wheel is about one full
            // turn. Negative distance spins the wheel backward.
            float rotationAngle = (distToMove / (2 * Mathf.PI * wheelRadius)) * 360f;
            foreach (var wheel in carWhileRotation)
            {
                if(wheel)
                    wheel.Rotate(rotationAngle, 0, 0);
            }

            liveStatsText.text = $"Time t: {_currentTime:F1}s";
            velocityLiveStatsText.text = $"Velocity v: {currentVelocity:F1} m/s";

            // Checked after moving, so the last frame can run slightly past t.
            if (_currentTime >= _t) _isSimulating = false;
        }

        /// <summary>
        /// Stops any run and restores the defaults u = 0, v = 0, a = 0, t = 10. The fields are also
        /// set directly, because a slider already at the target value does not raise
        /// onValueChanged.
        /// </summary>
        void ResetSimulation()
        {
            _cam.SetupCamera(1);
            _isSimulating = false;
            _currentTime = 0f;
            carTransform.position = _initialPosition;
            
            if (road != null) road.position = _roadInitialPosition;
            foreach (var wheel in carWhileRotation)
            {
                if (wheel != null) wheel.localRotation = Quaternion.identity;
            }

            _u = 0f; _v = 0f; _a = 0f; _t = 10f;
            
            // Ranges are restored before values are set, so bounds stretched by earlier edits are
            // dropped.
            SetupSliderRange(sliderU, 0f, 100f);
            SetupSliderRange(sliderV, 0f, 100f);
            SetupSliderRange(sliderA, -20f, 20f);
            SetupSliderRange(sliderT, 0f, 30f);
            
            if (sliderU) sliderU.value = 0f;
            if (sliderV) sliderV.value = 0f;
            if (sliderA) sliderA.value = 0f;
            if (sliderT) sliderT.value = 10f;

            feedbackText.text = "Result...";
            liveStatsText.text = "Time t: 0.0s";
            velocityLiveStatsText.text = "Velocity v: 0.0";
            
            // Setting the sliders above rewrote every field, so this puts the lock and the "?"
            // back on the current unknown.
            OnModeChanged(problemMode.value);
            
            if (velocityGraph != null)
            {
                velocityGraph.InitializeGraph(0, 0, 10);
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
        void EquationDeActive()
        {
            foreach (var equation in equations)
                equation.gameObject.SetActive(false);
        }
    }
}
