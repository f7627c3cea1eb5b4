/*
 * Simulates straight-line motion under a fixed gravitational acceleration for the v = u + gt
 * exercise. The dropdown picks which of final velocity v, initial velocity u or time t is unknown.
 * OnModeChanged locks that input pair and shows "?". RunSimulation reads the other fields, solves
 * for the unknown and writes the answer back. A run then moves the object in Update from the
 * stored start position, feeding time and velocity to the graph and stats text until t is reached.
 * SetupBidirectional keeps each input field and its slider in step, with listeners that write into
 * _u, _v or _t.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _TALTANOR.Script.Physic.Chapter2Motion
{
    public class GravityMotionSimulator : MonoBehaviour
    {
        [Header("--- Graph System ---")]
        public VelocityGraphUI velocityGraph;

        [Header("--- Setup References ---")]
        public Transform objectTransform;

        [Header("--- Live Stats ---")] 
        public TextMeshProUGUI liveStatsText;
        public TextMeshProUGUI velocityLiveStatsText;

        [Header("--- UI Inputs ---")]
        public TMP_Dropdown problemMode;
        public TMP_InputField inputV;
        public TMP_InputField inputU;
        public TMP_InputField inputG;
        public TMP_InputField inputT;

        [Header("--- UI Inputs (Sliders) ---")]
        public Slider sliderV;
        public Slider sliderU;
        public Slider sliderG;
        public Slider sliderT;

        [Header("--- Simulation Controls ---")]
        public Button simulateButton;
        public Button restartButton;
        public TextMeshProUGUI feedbackText;

        /// <summary>
        /// Final velocity, initial velocity and duration. Slider and input listeners and
        /// RunSimulation write them, and Update reads them each frame.
        /// </summary>
        private float _v;
        private float _u;
        private float _t;
        /// <summary>
        /// The formulas use this constant, but Update's displacement uses a literal 4.9, so
        /// changing G alone changes velocities and not positions.
        /// </summary>
        private const float G = 9.8f;
        private float _g;
        private float _currentTime;
        private bool _isSimulating;
        private Vector3 _initialPosition;
        /// <summary>
        /// Captures the start position before OnEnable's reset moves the object back to it; Start
        /// captures it again.
        /// </summary>
        private void Awake()
        {
            _initialPosition = objectTransform.position;
        }

        private void OnEnable()
        {
            ResetSimulation();
        }

        private void Start()
        {
            _initialPosition = objectTransform.position;

            simulateButton.onClick.AddListener(RunSimulation);
            restartButton.onClick.AddListener(ResetSimulation);
            problemMode.onValueChanged.AddListener(OnModeChanged);

            // Initial slider limits; SetInputAndSlider can widen them later when a value falls
            // outside.
            SetupSliderRange(sliderV, -100, 100f);
            SetupSliderRange(sliderU, -100, 100f);
            SetupSliderRange(sliderT, 0, 30f);
            if (inputG)
            {
                inputG.text = G.ToString("F2");
                inputG.interactable = false;
            }
            if (sliderG)
            {
                sliderG.minValue = -20;
                sliderG.maxValue = 20;
                sliderG.value = G;
                sliderG.interactable = false;
            }
            
            // Each lambda binds one pair to its backing field, so moving a slider or typing a
            // number updates _v, _u or _t directly.
            SetupBidirectional(inputV, sliderV, (val) => _v = val);
            SetupBidirectional(inputU, sliderU, (val) => _u = val);
            SetupBidirectional(inputT, sliderT, (val) => _t = val);

            // Seeds the defaults. Each call fires the listeners registered above, so _u, _t and _v
            // also take these values; without the earlier registration the fields would stay at
            // zero.
            SetInputAndSlider(inputU, sliderU, 0);
            SetInputAndSlider(inputT, sliderT, 5);
            SetInputAndSlider(inputV, sliderV, -49);
            
            // Mode 0 locks v and replaces its text with "?". That text fails to parse, so _v keeps
            // -49 until a run overwrites it.
            OnModeChanged(0);
            ResetSimulation();
        }

        private void OnModeChanged(int mode)
        {
            SetGroupInteractable(inputV, sliderV, true);
            SetGroupInteractable(inputU, sliderU, true);
            SetGroupInteractable(inputT, sliderT, true);

            // All groups are unlocked first so that only the chosen unknown ends up locked; any
            // other mode leaves all three editable.
            switch (mode)
            {
                case 0: // Find v
                    SetGroupInteractable(inputV, sliderV, false);
                    inputV.text = "?";
                    feedbackText.text = "Find v (v = u + gt)";
                    break;
                case 1: // Find u
                    SetGroupInteractable(inputU, sliderU, false);
                    inputU.text = "?";
                    feedbackText.text = "Find u (u = v - gt)";
                    break;
                case 2: // Find t
                    SetGroupInteractable(inputT, sliderT, false);
                    inputT.text = "?";
                    feedbackText.text = "Find t (t = (v - u) / g)";
                    break;
                default:
                    break;
            }
        }

        private void RunSimulation()
        {
            // Only editable fields are read, so the locked unknown's "?" is skipped. Text that
            // fails to parse sets the value to 0.
            if (inputU.interactable) float.TryParse(inputU.text, out _u);
            if (inputV.interactable) float.TryParse(inputV.text, out _v);
            if (inputT.interactable) float.TryParse(inputT.text, out _t);
            
            switch (problemMode.value)
            {
                case 0: 
                    // With u = 0 and t = 5: v = 0 + 9.8 × 5 = 49 m/s.
                    _v = _u + G * _t;
                    SetInputAndSlider(inputV, sliderV, _v);
                    feedbackText.text = $"Result v: {_v:F2} m/s";
                    break;
                case 1: 
                    // With v = 49 and t = 5: u = 49 − 49 = 0 m/s.
                    _u = _v - G * _t;
                    SetInputAndSlider(inputU, sliderU, _u);
                    feedbackText.text = $"Result u: {_u:F2} m/s";
                    break;
                case 2: 
                    // When v equals u, t is 0 and Update ends the run on its first frame.
                    _t = (_v - _u) / G;
                    // When v is below u the formula gives negative time: no run reaches v, so none
                    // starts. For example, u = 0 and v = -49 give -5 s.
                    if (_t < 0) { _isSimulating = false; feedbackText.text = "Time is negative"; return; }
                    SetInputAndSlider(inputT, sliderT, _t);
                    feedbackText.text = $"Result t: {_t:F2} s";
                    break;
            }
            if (velocityGraph != null)
            {
                velocityGraph.InitializeGraph(_u,_v,_t);
            }
            // Restarts from the stored position and zero time, so a second run replays from the
            // start instead of continuing.
            objectTransform.position = _initialPosition;
            _currentTime = 0f;
            _isSimulating = true;
        }

        private void Update()
        {
            if (!_isSimulating) return; 

            _currentTime += Time.deltaTime;

            // Velocity at the elapsed time; for example, u = 0 after 2 s gives 19.6 m/s.
            float currentV = _u + G * _currentTime;
            // 4.9 is half of 9.8, giving u·t + ½·g·t²; with u = 0 and t = 2 the offset is 19.6.
            float currentY_Displacement = (_u * _currentTime) + (4.9f * _currentTime * _currentTime);

            Vector3 newPos = _initialPosition;
            newPos.y += currentY_Displacement;
            // Height is held at a floor of 0.5 in world units.
            if (newPos.y < 0.5f) newPos.y = 0.5f; 

            objectTransform.position = newPos;

            if (velocityGraph)
            {
                velocityGraph.UpdateLivePoint(_currentTime,currentV);
            }

            // 4. Update Live Stats UI
            liveStatsText.text = $"Time t: {_currentTime:F2}s";
            velocityLiveStatsText.text = $"Velocity v: {currentV:F2} m/s";
            // 5. Check for finish
            if (_currentTime >= _t)
            {
                _isSimulating = false; // Stop updating
                // The last frame usually steps past _t, so the object is snapped to the exact
                // position at _t; u = 0 and t = 5 give 122.5 above the start.
                float finalY = (_u * _t) + (4.9f * _t * _t);
                Vector3 finalPos = _initialPosition;
                finalPos.y += finalY;
                if (finalPos.y < 0.5f) finalPos.y = 0.5f;
                objectTransform.position = finalPos;
            }
        }

        private void ResetSimulation()
        {
            // Stops the run, returns the object to its start and clears the stats. OnModeChanged
            // then restores the "?" that a finished run replaced with its result.
            _isSimulating = false;
            _currentTime = 0f;
            objectTransform.position = _initialPosition;
            
            // Reset UI
            liveStatsText.text = "Time t: 0.0s";
            velocityLiveStatsText.text = "Velocity v: 0.0 m/s";
            
            OnModeChanged(problemMode.value);
            
            if (velocityGraph != null)
            {
                // Reinitialises the graph with zero u, v and t.
                velocityGraph.InitializeGraph(0,0,0);
            }
        }
        
        /// <summary>
        /// Helper to toggle visual clarity (dim the locked inputs)
        /// </summary>
        private static void SetGroupInteractable(TMP_InputField input, Slider slider, bool state)
        {
            if (input) input.interactable = state;
            if (slider) slider.interactable = state;
        }

        /// <summary>
        /// Updates Input Field text and moves Slider Knob
        /// </summary>
        private static void SetInputAndSlider(TMP_InputField input, Slider slider, float value)
        {
            if (input) input.text = value.ToString("F2");
            
            if (slider)
            {
                // Out-of-range values widen the range instead of being clamped; v = 150 raises the
                // maximum from 100 to 150.
                if (value > slider.maxValue) slider.maxValue = value;
                if (value < slider.minValue) slider.minValue = value;
                
                // Setting the value fires the slider's listeners, which pass it to the bound
                // field.
                slider.value = value;
            }
        }
        
        /// <summary>
        /// Sets slider limits. (e.g. Min -30 to Max 30)
        /// </summary>
        private static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }
        
        /// <summary>
        /// Links an InputField and a Slider together.
        /// When slider moves -> Update Text.
        /// When text changes -> Move Slider.
        /// </summary>
        private static void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
        {
            if (!slider || !input) return;

            slider.onValueChanged.AddListener(val => 
            {
                onValueChange(val); 
                // Skipped while the field has focus. Typing moves the slider through the listener
                // below, and reformatting here would rewrite the text being entered.
                if (!input.isFocused) input.text = val.ToString("F2");
            });
            
            input.onValueChanged.AddListener(text => 
            {
                // Partial or placeholder text such as "-" or "?" is ignored and leaves the stored
                // value unchanged.
                if (!float.TryParse(text, out float val)) return;

                onValueChange(val); 
                // Passing null moves only the slider and leaves the text as typed.
                SetInputAndSlider(null, slider, val);
            });
            // When editing ends, the text is normalised to two decimals; "3" becomes "3.00".
            input.onEndEdit.AddListener(text =>
            {
                if (float.TryParse(text, out var val))
                {
                    input.text = val.ToString("F2");
                }
            });
        }
    }
}
