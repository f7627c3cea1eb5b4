using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _SSC.Script.Physic.Chapter4Work_Energy_Power
{
    /// <summary>
    /// Vertical throw lesson: height, velocity and energies are computed in closed form from
    /// elapsed time, so scrubbing or pausing needs no integration state.
    /// </summary>
    public class EnergyConservation : MonoBehaviour
    {
        [Header("Default Settings")] [SerializeField]
        private float defaultMass = 5f; // Default Mass

        [SerializeField] private float defaultVelocity = 30f; // Default Velocity

        /// <summary>
        /// Overwritten from the sliders by UpdateSettings before any use.
        /// </summary>
        private float _mass = 2f;
        private float _v0 = 15f;

        [Header("Scene Objects")] public Transform ball;
        public Transform markerC;
        public Transform markerB;

        [Header("Data Display")] public TMP_Text heightText;
        public TMP_Text velocityText;
        public TMP_Text epText;
        public TMP_Text ekText;
        public TMP_Text totalText;
        public TMP_Text maxHeightInfoText;

        [Header("UI Components")] public Slider massSlider;
        public Slider velocitySlider;
        public TMP_Text playBtnText;

        [SerializeField] private Image btnImage;
        [SerializeField] private Sprite playSprite;
        [SerializeField] private Sprite pauseSprite;

        [Header("Input")] public TMP_InputField massInputField;
        public TMP_InputField velocityInputField;

        public TMP_Text statusText;

        [Header("Energy Bars (Images set to Filled)")]
        public Image epBarImage;

        public Image ekBarImage;

        [Header("Buttons")] public Button throwButton;
        public Button resetButton;

        // Color Settings
        [SerializeField] private string cLabel = "#ffbb00";
        [SerializeField] private string cVal = "#00ffcc";
        [SerializeField] private string cTot = "#1e90ff";

        private const float G = 9.8f;
        private float _currentT;
        private bool _isSimulating;
        /// <summary>
        /// World units per real metre is fixed by the divide-by-5 in the position formulas, not by
        /// this radius.
        /// </summary>
        private const float BallRadius = 0.5f;
        private float _maxH;
        private float _totalEnergy;
        private bool _isPlaying;
        private bool _isDraggingSlider;
        private float _totalFlightTime;

        private void OnEnable()
        {
            // Restore Default Values
            if (massSlider != null)
            {
                massSlider.value = defaultMass;
            }

            if (velocitySlider != null)
            {
                velocitySlider.value = defaultVelocity;
            }

            // Runs before Start on first enable, so UI fields must already be assigned here;
            // listeners are not yet attached, so the slider writes above do not trigger
            // UpdateSettings.
            ResetSimulation();
        }

        private void Start()
        {
            // 1. Setup Buttons
            throwButton.onClick.RemoveAllListeners();
            resetButton.onClick.RemoveAllListeners();
            throwButton.onClick.AddListener(TogglePlay);
            resetButton.onClick.AddListener(ResetSimulation);

            // 2. Setup Sliders
            massSlider.onValueChanged.AddListener(_ => UpdateSettings());
            velocitySlider.onValueChanged.AddListener(_ => UpdateSettings());

            massInputField.onEndEdit.AddListener((val) => OnInputValueChanged(val, massSlider));
            velocityInputField.onEndEdit.AddListener((val) => OnInputValueChanged(val, velocitySlider));

            // Setup initial state
            UpdateSettings();
        }

        private void TogglePlay()
        {
            // If play is pressed, and it is at the end, reset it to 0 first
            if (!_isPlaying && _currentT >= _totalFlightTime)
            {
                _currentT = 0f;
            }

            _isPlaying = !_isPlaying;
            UpdatePlayButtonText();

            // Lock sliders when playing, unlock when paused
            ToggleInteractivity(!_isPlaying);
        }

        private void UpdatePlayButtonText()
        {
            if (playBtnText)
            {
                playBtnText.text = _isPlaying ? " Pause" : " Play";
            }

            if (btnImage)
            {
                btnImage.sprite = _isPlaying ? pauseSprite : playSprite;
            }
        }

        // Main Update Loop
        private void Update()
        {
            if (!_isPlaying)
            {
                return;
            }

            _currentT += Time.deltaTime;

            CalculatePhysicsAtTime(_currentT);

            // Check if the ball returned to the ground (t greater than total flight time)
            if (!(_currentT >= _totalFlightTime))
            {
                return;
            }

            // Reached the end
            _currentT = _totalFlightTime; // Cap it
            _isPlaying = false;
            UpdatePlayButtonText();
            ToggleInteractivity(true); // Unlock sliders

            // Snap ball to exact ground
            CalculatePhysicsAtTime(_totalFlightTime);
        }

        // Extracted logic to calculate position at specific time
        private void CalculatePhysicsAtTime(float t)
        {
            // Negative time would give negative height and a speed above v0.
            if (t < 0f)
            {
                t = 0f;
            }

            // kinematic equation: vt = v0 - g * t
            float currentV = _v0 - G * t;

            // kinematic equation: h = v0 * t - 0.5 * g * t^2
            // Using 4.9f as the coefficient (0.5 * 9.8)
            float currentH = _v0 * t - 4.9f * t * t;

            // Clamp height to 0 so the ball doesn't go through the floor visually
            if (currentH < 0f)
            {
                currentH = 0f;
            }

            // Update Visuals
            ball.position = new Vector3(
                ball.position.x,
                currentH / 5f + 0.1f,
                ball.position.z
            );

            UpdateDashboard(currentH, currentV);
        }

        private void OnInputValueChanged(string value, Slider targetSlider)
        {
            if (_isPlaying)
            {
                return;
            }

            // Parsing uses the current culture, so a comma or dot decimal is accepted only per the
            // device locale.
            if (float.TryParse(value, out float result))
            {
                // Clamp value to be safe within slider range
                result = Mathf.Clamp(result, targetSlider.minValue, targetSlider.maxValue);
                // Setting the slider fires onValueChanged, which calls UpdateSettings and rewrites
                // the field with the rounded value.
                targetSlider.value = result;
            }
            else
            {
                // If user typed invalid text (letters), revert to current slider value
                UpdateSettings();
            }
        }

        private void UpdateSettings()
        {
            // Returning here keeps mass and v0 fixed during a throw, so energy stays conserved
            // across a run.
            if (_isPlaying)
            {
                return;
            }

            // 1. Get Values from Sliders
            _mass = massSlider.value;
            _v0 = velocitySlider.value;

            // 2. Update Input Fields (Display Rounded Values)
            if (massInputField != null)
            {
                massInputField.text = _mass.ToString("F1"); // Display 1 decimal (e.g., 2.0)
            }

            if (velocityInputField != null)
            {
                velocityInputField.text = _v0.ToString("F0"); // Display integer (e.g., 15)
            }

            // Physics Calculations
            _maxH = _v0 * _v0 / (2 * G);
            // All energy is kinetic at launch height, so this total is the sum the bars are
            // measured against.
            _totalEnergy = 0.5f * _mass * _v0 * _v0;
            _totalFlightTime = 2 * _v0 / G; // Time to go up and come down

            // Update UI Labels
            if (maxHeightInfoText != null)
            {
                maxHeightInfoText.text = $"<color={cLabel}>{_maxH:F2} m</color>";
            }

            // Update Markers
            if (markerC != null)
            {
                markerC.position = new Vector3(0, _maxH / 5f + 0.1f, 0);
            }

            if (markerB != null)
            {
                // Marker B sits at half the maximum height, where Ep and Ek are equal.
                markerB.position = new Vector3(0, (_maxH / 2f) / 5f + 0.1f, 0);
            }

            // --- Crucial: Reset to T=0 whenever slider moves ---
            _currentT = 0f;
            CalculatePhysicsAtTime(0);
        }

        private void UpdateDashboard(float h, float v)
        {
            // Calculate Energies
            float currentEp = _mass * G * h;
            float currentEk = 0.5f * _mass * v * v;

            // Handling Edge Case: If h is basically 0 (at start or landing),
            // Ek should be Total Energy, Ep should be 0.
            if (h <= 0.01f)
            {
                currentEp = 0;
                currentEk = _totalEnergy;
            }

            // ==============================================================
            // UPDATE UI TEXT FORMULAS (Colored & Rounded)
            // ==============================================================

            // 1. Height Display
            heightText.text = $"(x): <color={cVal}><b>{h:F2} m</b></color>";

            // 2. Velocity Display
            velocityText.text = $"(v): <color={cVal}><b>{Mathf.Abs(v):F2} m/s</b></color>";


            // 3. Potential Energy Formula: Ep = m * g * h
            epText.text =
                $"(Ep = mgx): {_mass:F1} * {G} * {h:F2} =>>{Mathf.Round(currentEp)} J";

            // 4. Kinetic Energy Formula: Ek = 0.5 * m * v^2
            // Note: Velocity (v) might be negative when falling, so we use Mathf.Abs(v) for squaring, or just v*v
            float vAbs = Mathf.Abs(v);
            ekText.text =
                $"(Ek = ½mv²): 0.5 * {_mass:F1} * ({vAbs:F2})² => {Mathf.Round(currentEk)} J";


            // 5. Total Energy
            totalText.text =
                $"(E = Ep + Ek): {Mathf.Round(currentEp)} + {Mathf.Round(currentEk)} => <color={cTot}><b>{Mathf.Round(_totalEnergy)} J</b></color>";

            // ==============================================================
            // UPDATE BARS
            // ==============================================================
            if (_totalEnergy > 0)
            {
                epBarImage.fillAmount = currentEp / _totalEnergy;
                ekBarImage.fillAmount = currentEk / _totalEnergy;
            }

            // 6. Heaight Status Logic
            UpdateStatusText(h);
        }

        private void UpdateStatusText(float h)
        {
            if (!statusText)
            {
                return;
            }

            // Threshlods
            if (h <= 0.2f)
            {
                statusText.text = "Ae\u00af’vb: (f~wg - m‡e\u00a9v”P MwZkw\u00b3)";
                statusText.color = new Color(0.2f, 1f, 0.5f); // greenish
            }
            else if (h >= _maxH - 0.5f)
            {
                statusText.text = "Ae\u00af’vb: (m‡e\u00a9v”P D”PZv - m‡e\u00a9v”P wefe kw\u00b3)";
                statusText.color = new Color(1f, 0.3f, 0.3f); // reddish
            }
            else
            {
                statusText.text = "Ae\u00af’vb: (gvSc_)";
                statusText.color = new Color(0f, 0.9f, 1f); // cyan
            }
        }

        private void ResetSimulation()
        {
            _isPlaying = false;
            _currentT = 0f;

            // Unlock sliders immediately
            ToggleInteractivity(true);

            UpdateSettings();
            UpdatePlayButtonText();
        }

        private void ToggleInteractivity(bool interactable)
        {
            massSlider.interactable = interactable;
            velocitySlider.interactable = interactable;

            if (massInputField != null)
            {
                massInputField.interactable = interactable;
            }

            if (velocityInputField != null)
            {
                velocityInputField.interactable = interactable;
            }
        }
    }
}
