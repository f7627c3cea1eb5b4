/*
 * Demonstrates the work–energy theorem with a ball pushed along the x axis by a constant force.
 * Mass, force and start speed come from sliders mirrored by input fields. UpdateInputs copies them
 * into fields, derives the acceleration and resets distance and speed so the blackboard previews
 * the start state. RunSimulation locks the controls and lets Update integrate speed and distance
 * each frame until 20 m, rewriting the equations and redrawing the force arrow and distance line.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _SSC.Script.Physic.Chapter4Work_Energy_Power
{
    public class WorkEnergyDerivation : MonoBehaviour
    {
        [Header("Initial Configuration")] [SerializeField]
        private float defaultMass = 2f;

        [SerializeField] private float defaultForce = 10f;
        [SerializeField] private float defaultV0;

        private float _mass = 2f;
        private float _force = 10f;
        private float _v0;

        [Header("3D Objects")] public Transform ball;
        public LineRenderer forceArrow;
        public LineRenderer distance;
        public GameObject stratPointBall;
        public GameObject arrowEndPoint;

        [Header("Value Setup")] public TMP_Text massValueShowText;
        public TMP_Text forceValueShowText;
        public TMP_Text distanceValueShowText;

        [Header("UI - Controls")] public Slider sliderMass;
        public Slider sliderForce;
        public Slider sliderV0;

        public Button btnRun;
        public Button btnReset;

        [Header("UI - Labels (Input Values)")] public TMP_InputField lblMass;
        public TMP_InputField lblForce;
        public TMP_InputField lblV0;

        [Header("UI - Blackboard Equations")] public TMP_Text eqWorkDef;

        public TMP_Text eqNewton;
        public TMP_Text eqMotion;
        public TMP_Text eqTheorem;
        public TMP_Text eqFinal;
        public TMP_Text eqMomentum;

        // Sims Variables
        private float _currentV;
        private float _currentS; // S
        private float _acceleration;
        private bool _isRunning;
        private Vector3 _startPos;


        /// <summary>
        /// Captures the ball's scene position once, before OnEnable first runs, so every reset and
        /// re-enable returns the ball to the same spot.
        /// </summary>
        private void Awake()
        {
            _startPos = ball.position;
        }

        private void OnEnable()
        {
            // Restore Default Values
            if (sliderMass != null)
            {
                // On the first enable the slider listeners added in Start do not exist yet, so
                // UpdateInputs is called explicitly below. On later enables, each of these
                // assignments also runs UpdateInputs through those listeners.
                sliderMass.value = defaultMass;
            }

            if (sliderForce != null)
            {
                sliderForce.value = defaultForce;
            }

            if (sliderV0 != null)
            {
                sliderV0.value = defaultV0;
            }

            // Reset Simulation State Variables
            _isRunning = false;
            _currentS = 0f;
            _currentV = defaultV0;

            // Restore Ball Position
            if (ball != null)
            {
                ball.position = _startPos;
            }

            // Hide physics visualizers initially
            if (stratPointBall != null)
            {
                stratPointBall.gameObject.SetActive(false);
            }

            // Sync UI
            UpdateInputs();
            UpdateBlackboard();
            ToggleInteractivity(true);

            Debug.Log("Script Enabled: Default Values Restored");
        }

        private void Start()
        {
            SetupLineRenderers();

            sliderMass.onValueChanged.AddListener(_ => UpdateInputs());
            sliderForce.onValueChanged.AddListener(_ => UpdateInputs());
            sliderV0.onValueChanged.AddListener(_ => UpdateInputs());

            // Input Field Listeners (On Enter or Deselect)
            lblMass.onEndEdit.AddListener((val) => OnInputValueChanged(val, sliderMass));
            lblForce.onEndEdit.AddListener((val) => OnInputValueChanged(val, sliderForce));
            lblV0.onEndEdit.AddListener((val) => OnInputValueChanged(val, sliderV0));

            btnRun.onClick.AddListener(RunSimulation);
            btnReset.onClick.AddListener(ResetSimulation);
        }

        private void Update()
        {
            // 1. Visual Updates (Running Lines)
            if (_isRunning || (forceArrow && forceArrow.enabled))
            {
                // The arrow and distance line are redrawn while a run is active or while the force
                // arrow renderer is enabled, so they keep tracking the ball after it stops.
                DrawVisuals();
            }

            // 2. Physics Calculation
            if (!_isRunning)
            {
                return;
            }

            // Time
            float dt = Time.deltaTime;

            // Velocity
            _currentV += _acceleration * dt;

            // Distance
            float distThisFrame = _currentV * dt;
            // Speed is advanced before the step is taken from it, so each frame moves at the
            // updated speed. With 10 N on 2 kg, a is 5 m/s²; starting from rest with dt 0.02 s,
            // the speed becomes 0.1 m/s and the ball moves 0.002 m.
            _currentS += distThisFrame;

            // Transform
            ball.position += Vector3.right * distThisFrame;

            // Blackboard
            UpdateBlackboard();

            // Stop after explicit distance
            if (_currentS > 20f)
            {
                // The run ends once the distance passes 20 m, possibly overshooting by one frame's
                // step. The controls stay locked until ResetSimulation unlocks them.
                _isRunning = false;
            }
        }

        // Call back Logic
        private void OnInputValueChanged(string value, Slider targetSlider)
        {
            if (_isRunning)
            {
                return;
            }

            // Try converting text to float
            if (float.TryParse(value, out float result))
            {
                // Clamp result between slider's min and max limits
                result = Mathf.Clamp(result, targetSlider.minValue, targetSlider.maxValue);

                // Update the slider (triggers the UpdateInputs of sliders)
                targetSlider.value = result;
            }
            else
            {
                // If input is invalid (e.g., user typed letters), revert to current slider value
                UpdateInputs();
            }
        }

        private void DrawVisuals()
        {
            // Force Arrow
            if (forceArrow)
            {
                // Arrow length is 0.05 units per newton, so 10 N draws a 0.5-unit arrow to the
                // right of the ball.
                float arrowLen = _force * 0.05f;
                Vector3 start = ball.position;
                Vector3 end = ball.position + Vector3.right * arrowLen;

                SetupLineRenderer(forceArrow, start, end);

                if (arrowEndPoint)
                {
                    arrowEndPoint.transform.position = end;
                    // SetActive is called only when the wanted state differs; the arrow tip is
                    // hidden for forces of 0.1 N or less.
                    if (arrowEndPoint.activeSelf != (_force > 0.1f))
                    {
                        arrowEndPoint.SetActive(_force > 0.1f);
                    }
                }
            }

            // Distance Line (Base to Current Pos)
            if (!distance)
            {
                return;
            }

            SetupLineRenderer(distance, _startPos, ball.position);
        }

        // When Slider is Changed
        private void UpdateInputs()
        {
            // Ignored during a run so slider events cannot change mass, force or start speed
            // partway through.
            if (_isRunning)
            {
                return;
            }

            _mass = sliderMass.value;
            _force = sliderForce.value;
            _v0 = sliderV0.value;

            TextValueSetup(_mass, _force);

            // Visual Scaling
            ball.localScale = Vector3.one * (0.5f + _mass * 0.05f);
            // Ball scale is 0.5 plus 0.05 per kilogram, so 2 kg gives 0.6. The start-point marker
            // copies this scale so both look the same size.
            stratPointBall.transform.localScale = ball.localScale;

            // Update InputField Visual Text
            lblMass.text = $"{_mass:F2}";
            lblForce.text = $"{_force:F2}";
            lblV0.text = $"{_v0:F2}";

            // Recalculate Blackboard immediately (Preview Mode)
            _acceleration = _force / _mass;
            // Distance and speed go back to their starting values so the blackboard shows zero
            // work before a run; 10 N on 2 kg previews a = 5 m/s².
            _currentS = 0;
            _currentV = _v0;

            DrawVisuals(); // To Refresh the Line
            UpdateBlackboard();
        }

        private void RunSimulation()
        {
            // Each run starts from the captured start position with the current slider values,
            // whatever the previous run left behind.
            _isRunning = true;

            // Recalc Physics on Start
            _acceleration = _force / _mass;
            _currentV = _v0;
            _currentS = 0f;
            ball.position = _startPos;

            // Dissable button while running
            ToggleInteractivity(false);

            // Activate physics visualizers
            stratPointBall.gameObject.SetActive(true);
        }

        private void ResetSimulation()
        {
            // The running flag is cleared first because UpdateInputs, called at the end, does
            // nothing during a run. UpdateInputs then reloads the slider values and sets the speed
            // again.
            _isRunning = false;
            ball.position = _startPos;
            _currentS = 0;
            _currentV = _v0;

            // Hide physics visualizers on Reset
            stratPointBall.gameObject.SetActive(false);

            // Clear Line
            distance.SetPosition(0, _startPos);
            // Both line points are collapsed onto the start position so no distance segment stays
            // visible.
            distance.SetPosition(1, _startPos);

            // Enable controls again
            ToggleInteractivity(true);

            UpdateInputs();
        }

        private void ToggleInteractivity(bool interactable)
        {
            sliderMass.interactable = interactable;
            sliderForce.interactable = interactable;
            sliderV0.interactable = interactable;

            lblMass.interactable = interactable;
            lblForce.interactable = interactable;
            lblV0.interactable = interactable;
        }

        private void UpdateBlackboard()
        {
            // A. Work Definition
            float work = _force * _currentS;
            // Work is force times the integrated distance: 10 N over 10 m shows W = 100 J.
            eqWorkDef.text = $"W = F x s\n" +
                             $"W = {_force:F2} x <color=#00ff00>{_currentS:F2}</color>\n" +
                             $"<b>W = {work:F2} J</b>";

            // Distance Update: s
            distanceValueShowText.text = $"{_currentS:F2} m";

            // B. Newton
            eqNewton.text = $"F = ma  =>  a = {_force:F2}/{_mass:F2}\n" +
                            $"<b>a = {_acceleration:F2} m/s²</b>";

            // C. Motion
            eqMotion.text = $"2as = v² - v₀²\n\n" +
                            $"as = (v² - v₀²) / 2";

            // D. Theorem
            float kJ = 0.5f * _mass * _currentV * _currentV;
            // k0 uses the start speed and kJ the current speed, and their difference is compared
            // with the work above. From rest with 2 kg and 10 N, the speed at 10 m is 10 m/s, so
            // ΔK = 100 J. W agrees closely with ΔK, but the per-frame stepping leaves it slightly
            // larger.
            float k0 = 0.5f * _mass * _v0 * _v0;
            eqTheorem.text = $"W = ½mv² - ½mv₀²\n" +
                             $"W = ½({_mass:F2})({_currentV:F2})² - ½({_mass:F2})({_v0:F2})²";

            // E. Final Result
            float deltaK = kJ - k0;
            eqFinal.text = $"Calc Work: <b>{work:F2} J</b>\n" +
                           $"Δ Kinetic Energy: <b>{deltaK:F2} J</b>";

            // F. Momentum & Kinetic Formula: p = mv -> Ek = p^2 / 2m
            float p = _mass * _currentV;
            // p²/2m equals ½mv² algebraically, so this reaches the same value as kJ by another
            // route.
            float kMom = p * p / (2 * _mass);
            eqMomentum.text = $"p = mv = {p:F2}\n" +
                              $"Ek = p²/2m = <b>{kMom:F2} J</b>";
        }

        private void SetupLineRenderers()
        {
            if (forceArrow != null)
            {
                // World space is needed because DrawVisuals passes world positions to SetPosition.
                forceArrow.useWorldSpace = true;
            }

            if (distance != null)
            {
                distance.useWorldSpace = true;
            }
        }

        private static void SetupLineRenderer(LineRenderer lr, Vector3 startWidth, Vector3 endWidth)
        {
            if (!lr)
            {
                return;
            }

            // Writes the two given vectors as the line's first and second points and skips a
            // missing renderer.
            lr.SetPosition(0, startWidth);
            lr.SetPosition(1, endWidth);
        }

        private void TextValueSetup(float mass, float force)
        {
            massValueShowText.text = $"m = {mass:F2}kg";
            forceValueShowText.text = $"F = {force:F2}N";
        }
    }
}
