/*
 * Animates a mass on a spring in simple harmonic motion and plots its displacement over time.
 * Sliders hold mass, spring constant and amplitude; any slider change runs UpdatePhysics, which
 * copies the values into m, k and A, mirrors them into the text fields, computes ω = √(k/m) and
 * the period, and writes both as TEXDraw formulas. Each running frame, Update advances the clock,
 * takes A·cos(ωt), moves the block, stretches the spring and extends the graph. Typed input is
 * clamped onto a slider, so it reaches the physics through that slider's listener, and OnEnable
 * restores the defaults every time the object is enabled.
 */
using System.Collections.Generic;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _TALTANOR.Script.Physic.chapter09SoundAndWave
{
    public class SHMSimulation : MonoBehaviour
    {
        // --------------------------------------------------------
        // INSPECTOR SETTINGS
        // --------------------------------------------------------
        [Header("Objects")]
        public Transform spring;
        public Transform massBlock;
        public LineRenderer graphLine;

        [Header("UI Controls")]
        public Slider massSlider;
        public Slider kSlider;
        public Slider ampSlider;
        public Button toggleButton;

        [Header("UI Input Fields")]
        public TMP_InputField massInput;
        public TMP_InputField kInput;
        public TMP_InputField ampInput;

        [Header("UI Text Display")]
        public TEXDraw omegaCalculation;
        public TEXDraw omegaResultText;
        public TEXDraw tCalculation;
        public TEXDraw tResultText;

        public Sprite playIcon;
        public Sprite pauseIcon;

        // --------------------------------------------------------
        // PHYSICS CONSTANTS & DEFAULTS
        // --------------------------------------------------------
        // Default values for reset
        private const float DefaultM = 2.0f;
        private const float DefaultK = 50.0f;
        private const float DefaultA = 1.0f;

        // --------------------------------------------------------
        // VARIABLES
        // --------------------------------------------------------
        private float m;
        private float k;
        private float A;

        /// <summary>
        /// Phase is _omega * _t, where _t counts only time spent running since the last reset.
        /// </summary>
        private float _omega;
        private float _t;
        private bool _isRunning = true;
        private readonly List<Vector3> _graphPoints = new List<Vector3>();
        /// <summary>
        /// Graph points scroll left at this many units per second.
        /// </summary>
        private readonly float _graphSpeed = 2.0f;
        private readonly float _graphXStart = 4f;
        /// <summary>
        /// Distance of the block's rest position below the spring's pivot; it is also the graph's
        /// zero line.
        /// </summary>
        public float equilibriumOffset = 6.0f;

        private TMP_Text toggleButtontext;
        private Image toggleButtonSprite;

        [Header("Visual Settings (New)")]
        public float springThickness = 1.0f;
        public float springLengthMultiplier = 0.2f;

        // --------------------------------------------------------
        // UNITY METHODS
        // --------------------------------------------------------
        void Awake()
        {
            // These ranges are the bounds OnInputChanged clamps to, and the 0.5 mass minimum keeps
            // k / m finite.
            massSlider.minValue = 0.5f;
            massSlider.maxValue = 10f;
            kSlider.minValue = 10f;
            kSlider.maxValue = 100f;
            ampSlider.minValue = 0.1f;
            ampSlider.maxValue = 1f;

            // Slider Listeners
            massSlider.onValueChanged.AddListener((a) => UpdatePhysics());
            kSlider.onValueChanged.AddListener((a) => UpdatePhysics());
            ampSlider.onValueChanged.AddListener((a) => UpdatePhysics());

            // Input Field Listeners (Two-way binding setup)
            if (massInput != null)
                massInput.onEndEdit.AddListener((val) => OnInputChanged(val, massSlider));
            if (kInput != null)
                kInput.onEndEdit.AddListener((val) => OnInputChanged(val, kSlider));
            if (ampInput != null)
                ampInput.onEndEdit.AddListener((val) => OnInputChanged(val, ampSlider));

            toggleButton.onClick.AddListener(ToggleSimulation);
        }

        void OnEnable()
        {
            ResetSimulation();
        }

        void Start()
        {
            // GetComponentsInChildren also searches the button's own GameObject; the code takes
            // the second Image it finds.
            toggleButtontext = toggleButton.GetComponentsInChildren<TMP_Text>()[0];
            toggleButtonSprite = toggleButton.GetComponentsInChildren<Image>()[1];
        }

        void Update()
        {
            // Normal Running Logic
            if (!_isRunning) return;
            _t += Time.deltaTime;
            // At _t = 0 this equals A, so the motion starts at full positive displacement.
            float displacement = A * Mathf.Cos(_omega * _t);
            ApplyPhysicsVisuals(displacement);
            DrawGraph(displacement);
        }

        // --------------------------------------------------------
        // LOGIC
        // --------------------------------------------------------

        void ApplyPhysicsVisuals(float displacement, bool snapMassScale = false)
        {
            // 1. Calculate (Calculate Raw Y first)
            float yPos = spring.position.y - equilibriumOffset + displacement;
            
            // 2. Clamp (Stop before hitting the block)
            if (yPos > spring.position.y - 0.5f)
                yPos = spring.position.y - 0.5f;

            // 3. Apply
            massBlock.position = new Vector3(spring.position.x, yPos, spring.position.z);
        
            UpdateSpringVisuals();
            UpdateMassScale(snapMassScale);
        }

        void UpdateSpringVisuals()
        {
            // No clamp needed here because massBlock.position is already clamped.
            
            float length = spring.position.y - massBlock.position.y;
            // The 0.1 floor keeps the spring's Y scale positive. Example: a 6-unit gap with
            // multiplier 0.2 gives a scale of 1.2.
            length = Mathf.Max(0.1f, length);

            float yScale = length * springLengthMultiplier;
            Vector3 newScale = new Vector3(springThickness, yScale, springThickness);

            spring.localScale = newScale;
        }

        void UpdatePhysics()
        {
            m = massSlider.value;
            k = kSlider.value;
            A = ampSlider.value;
            // SetTextWithoutNotify updates the fields without raising their events.
            if (massInput != null) massInput.SetTextWithoutNotify(m.ToString("F2"));
            if (kInput != null) kInput.SetTextWithoutNotify(k.ToString("F2"));
            if (ampInput != null) ampInput.SetTextWithoutNotify(A.ToString("F2"));
            // Example: m = 2, k = 50 gives ω = √25 = 5 rad/s and T = 2π/5 ≈ 1.26 s.
            _omega = Mathf.Sqrt(k / m);
            float period = 2 * Mathf.PI / _omega;

            #region color
            string cString = "#00FFFF";
            string mString = "#FF3333";
            string resultString = "#00FF66";

            string kString = k.ToString("F2");
            string mStr = m.ToString("F2");
            string omegaStr = _omega.ToString("F2");
            string periodStr = period.ToString("F2");
            // Doubled braces print literal braces, giving TEXDraw markup such as
            // \color{#00FFFF}{50.00}.
            string colorK = $"\\color{{{cString}}}{{{kString}}}";
            string colorM = $"\\color{{{mString}}}{{{mStr}}}";
            string colorOmega = $"\\color{{{resultString}}}{{{omegaStr}}}";
            string colorPeriod = $"\\color{{{resultString}}}{{{periodStr}}}";
            #endregion

            #region MathText
            if (omegaCalculation)
                omegaCalculation.text = $"ω = \\sqrt{{\\frac{{{colorK}}}{{{colorM}}}}}";
            if (omegaResultText)
                omegaResultText.text = $"ω = {colorOmega} rad/s";

            if (tCalculation)
                tCalculation.text = $"T = 2\\pi\\sqrt{{\\frac{{{colorM}}}{{{colorK}}}}}";

            if (tResultText)
                tResultText.text = $"T = {colorPeriod} sec";
            #endregion
        }

        void OnInputChanged(string input, Slider targetSlider)
        {
            if (float.TryParse(input, out float val))
            {
                // Out-of-range input is pulled to the slider's limits; for example, 200 typed for
                // k becomes 100.
                val = Mathf.Clamp(val, targetSlider.minValue, targetSlider.maxValue);
                targetSlider.value = val;
                // Physics update happens automatically via the Slider's ValueChanged event
            }
            else
            {
                // Invalid input, revert text
                UpdatePhysics();
            }
        }

        void UpdateMassScale(bool snap = false)
        {
            // Block size grows with mass: m = 0.5 gives 1.025, m = 2 gives 1.1 and m = 10 gives
            // 1.5.
            float baseScale = 1f + (m / 10f) * 0.5f;
            Vector3 targetScale = new Vector3(baseScale, baseScale, baseScale);

            // Without snap, the block eases toward its target size by a fraction deltaTime × 5 per
            // frame.
            massBlock.localScale =
                snap
                    ? targetScale
                    : Vector3.Lerp(massBlock.localScale, targetScale, Time.deltaTime * 5f);
        }

        void DrawGraph(float displacement)
        {
            // Every stored point moves left before the newest sample is added at x = 0.
            for (int i = 0; i < _graphPoints.Count; i++)
            {
                var p = _graphPoints[i];
                p.x -= Time.deltaTime * _graphSpeed;
                _graphPoints[i] = p;
            }

            _graphPoints.Add(new Vector3(0, displacement, 0));
            // At most one point is removed per frame, once it has travelled past −10, which at
            // speed 2 is about five seconds of history.
            if (_graphPoints.Count > 0 && _graphPoints[0].x < -10f)
                _graphPoints.RemoveAt(0);

            graphLine.positionCount = _graphPoints.Count;

            float yOffset = spring.position.y - equilibriumOffset;

            for (int i = 0; i < _graphPoints.Count; i++)
            {
                // The x shift of 4 + 5 puts the newest point at 9 and the oldest near −1. The y
                // value is the unclamped block height.
                var localPoint = new Vector3(_graphXStart + _graphPoints[i].x + 5f,
                    yOffset + _graphPoints[i].y, 0);
                graphLine.SetPosition(i, localPoint);
            }
        }

        void ToggleSimulation()
        {
            _isRunning = !_isRunning;
            if (toggleButton == null)
                return;
            // These references are filled in Start.
            toggleButtontext.text = _isRunning ? "pause" : "play";
            toggleButtonSprite.sprite = _isRunning ? pauseIcon : playIcon;
        }

        void ResetSimulation()
        {
            // 1. Reset Time and State
            _t = 0f;
            _isRunning = true;

            // 2. Clear Graph History
            _graphPoints.Clear();
            if (graphLine != null)
                graphLine.positionCount = 0;

            // 3. Reset Sliders to Defaults
            massSlider.value = DefaultM;
            kSlider.value = DefaultK;
            ampSlider.value = DefaultA;

            // Runs the update directly as well, so m, k, A and _omega are set even when the
            // sliders already held the defaults and raised no event.
            UpdatePhysics();

            // 4. Force update visuals immediately to "snap" to start position
            // x = A * cos(0) = A
            float displacement = A * Mathf.Cos(_omega * _t);
            // Snapping sets the block's size at once instead of easing it from its previous scale.
            ApplyPhysicsVisuals(displacement, snapMassScale: true);
        }
    }
}
