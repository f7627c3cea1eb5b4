/*
 * Runs a Unity lab scene about energy: a ball is dropped from a height h, and the scene finds the
 * height x where potential energy Ep and kinetic energy Ek stand in a chosen ratio n. Sliders,
 * text inputs, mode buttons and a dropdown of preset examples all write into initialHeight,
 * multiplierN and mode. Each change then goes through RecalculateAndRefresh, which derives
 * targetHeight and redraws the marker, the labels, the proof text and the energy bars. Play starts
 * a coroutine that lifts the ball from the ground to h, pauses, then lets it fall on a free-fall
 * curve until it stops at x. The isSimulating and simulationRoutine fields are shared by every
 * handler, so any input change first stops a running animation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TexDrawLib;
using System.Collections.Generic;

namespace PhysicsLab.Energy
{
    [DisallowMultipleComponent]
    [AddComponentMenu("Physics Lab/Energy/Potential & Kinetic Energy Simulator")]
    public sealed class EnergySimulationController : MonoBehaviour
    {
        /// <summary>
        /// Lowest allowed drop height, in meters; it is also the minimum of the height slider.
        /// </summary>
        private const float MinHeight = 1f;
        /// <summary>
        /// Floor for n, mass and gravity, so that the n + 1 denominator and the division by gravity
        /// in the fall time never reach zero.
        /// </summary>
        private const float MinMultiplier = 0.0001f;

        /// <summary>
        /// Chooses which energy is the multiple: Ep = n·Ek or Ek = n·Ep. It switches both the
        /// formula in CalculateTargetHeight and the wording of every readout.
        /// </summary>
        [SerializeField] private EnergyProblemMode mode = EnergyProblemMode.PotentialIsNTimeKinetic;

        [Header("Simulation Input")]
        [Min(MinHeight)]
        [SerializeField] private float initialHeight = 50f;

        [Min(MinMultiplier)]
        [SerializeField] private float multiplierN = 2f;

        [Header("Physics Constants")]
        [Min(MinMultiplier)]
        [SerializeField] private float massKg = 1f;

        [Min(MinMultiplier)]
        [SerializeField] private float gravity = 9.80f;

        [Header("3D Scene References")]
        [Tooltip("3D ball/object that will move.")]
        [SerializeField] private Transform ball;

        [Tooltip("World position for ground / 0 meter height.")]
        [SerializeField] private Transform groundPoint;

        [Tooltip("World position for full h height. This controls visual top, not the math value.")]
        [SerializeField] private Transform topPoint;

        [Tooltip("Optional dashed/line marker object that shows target x height.")]
        [SerializeField] private Transform targetHeightMarker;

        [Header("Animation")]
        [Min(0.05f)]
        [SerializeField] private float riseDuration = 1.15f;

        [Min(0f)]
        [SerializeField] private float pauseAtTop = 0.25f;

        [Tooltip("Higher value makes falling animation faster while keeping physics curve shape.")]
        [Min(0.1f)]
        [SerializeField] private float fallSpeedMultiplier = 1.25f;

        /// <summary>
        /// Maps rise progress from 0 to 1 onto a height fraction from 0 to 1. When it is null,
        /// SmoothStep is used instead.
        /// </summary>
        [SerializeField] private AnimationCurve riseCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [Header("Problem Type UI")]
        [SerializeField] private Button epEqualsNTimesEkButton;
        [SerializeField] private Button ekEqualsNTimesEpButton;

        [Header("Input UI")]
        [SerializeField] private Slider heightSlider;
        [SerializeField] private TMP_InputField heightInput;
        [SerializeField] private Slider multiplierSlider;
        [SerializeField] private TMP_InputField multiplierInput;
        [SerializeField] private TMP_Dropdown examplesDropdown;

        [Header("Control UI")]
        [SerializeField] private Button playButton;
        [SerializeField] private Button resetButton;
        [SerializeField] private Button proofOpenButton;
        [SerializeField] private Button proofCloseButton;

        [Header("Readout UI")]
        [SerializeField] private TEXDraw conditionText;
        [SerializeField] private TEXDraw formulaText;
        [SerializeField] private TEXDraw targetHeightText;
        [SerializeField] private TextMeshProUGUI currentHeightText;
        [SerializeField] private TEXDraw potentialEnergyText;
        [SerializeField] private TEXDraw kineticEnergyText;
        [SerializeField] private TextMeshProUGUI statusText;
        [SerializeField] private TextMeshProUGUI proofText;
        [SerializeField] private TextMeshProUGUI proofHeightText;
        [SerializeField] private TextMeshProUGUI buildResultText;
        [SerializeField] private TextMeshProUGUI heightText;
        /// <summary>
        /// Receives a question text that is rebuilt from the current h and n on every energy
        /// refresh.
        /// </summary>
        [SerializeField] private TextMeshProUGUI bengaliQuestionText;
        


        [Header("Energy Bars")]
        [SerializeField] private Image potentialEnergyBar;
        [SerializeField] private Image kineticEnergyBar;

        [Header("Panels")]
        [SerializeField] private CanvasGroup proofPanel;
        /// <summary>
        /// When true, every input change puts the ball back on the ground. Picking a preset example
        /// always does this, whatever the setting.
        /// </summary>
        [SerializeField] private bool resetBallToGroundWhenInputChanges = true;
        [SerializeField] private Color activeModeColor = new Color(0.12f, 0.38f, 0.95f, 1f);
        [SerializeField] private Color inactiveModeColor = new Color(0.94f, 0.96f, 0.98f, 1f);
        [SerializeField] private Color activeModeTextColor = Color.white;
        [SerializeField] private Color inactiveModeTextColor = new Color(0.22f, 0.28f, 0.36f, 1f);
        /// <summary>
        /// Fade time for the proof panel, in unscaled seconds.
        /// </summary>
        [SerializeField, Min(0.01f)] private float panelFadeDuration = 0.12f;

        [Header("Notebook Examples")]
        [SerializeField] private List<EnergyNotebookExample> examples = new List<EnergyNotebookExample>();

        /// <summary>
        /// Handle of the running rise-and-fall coroutine, so it can be stopped; it is null when
        /// nothing is playing.
        /// </summary>
        private Coroutine simulationRoutine;
        /// <summary>
        /// Handle of the running proof-panel fade, so a new open or close can cancel it before
        /// starting its own fade.
        /// </summary>
        private Coroutine proofPanelRoutine;
        /// <summary>
        /// True from the first frame of SimulationSequence until it finishes or is stopped. While
        /// true, inputs are locked and a second Play is ignored.
        /// </summary>
        private bool isSimulating;
        /// <summary>
        /// Cached x in meters from CalculateTargetHeight. The marker, the readouts and the fall's
        /// stopping point all read it.
        /// </summary>
        private float targetHeight;

        public float InitialHeight => initialHeight;
        public float MultiplierN => multiplierN;
        public EnergyProblemMode Mode => mode;
        public float TargetHeight => targetHeight;
        public bool IsSimulating => isSimulating;

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor, so a new component
        /// starts with the preset examples.
        /// </summary>
        private void Reset()
        {
            LoadDefaultExamplesIfEmpty();
        }

        private void Awake()
        {
            // Examples must exist before ConfigureExampleDropdown below builds the dropdown
            // options from them.
            LoadDefaultExamplesIfEmpty();
            ClampInputValues();
            ConfigureSliders();
            ConfigureExampleDropdown();
            // Hides the proof panel instantly, with no fade, so it is not visible on the first
            // frame.
            SetProofPanelVisible(false, true);
        }

        private void OnEnable()
        {
            AddListeners();

            // A run that OnDisable cut off starts again from the ground.
            if (isSimulating)
            {
                simulationRoutine = StartCoroutine(SimulationSequence());
            }
        }

        private void Start()
        {
            // Start runs after every Awake and OnEnable. Controls are filled with the current
            // values first, then every derived readout is drawn.
            SyncUIWithoutNotify();
            RecalculateAndRefresh(resetBall: resetBallToGroundWhenInputChanges);
        }

        private void OnDisable()
        {
            RemoveListeners();

            // Deactivating the object ends its coroutines; the run is stopped here and isSimulating
            // kept, so OnEnable starts it again.
            if (isSimulating && simulationRoutine != null)
            {
                StopCoroutine(simulationRoutine);
            }
        }

        private void OnValidate()
        {
            ClampInputValues();

            // Important:
            // Do not call RecalculateAndRefresh() here.
            // OnValidate cannot move scene objects like the ball in a reliable runtime way,
            // and it can cause errors when values change while playing.
            if (!Application.isPlaying)
            {
                // Only in edit mode, targetHeight follows Inspector edits here, so the
                // TargetHeight property matches; in Play mode the next RecalculateAndRefresh
                // updates it.
                targetHeight = CalculateTargetHeight();
            }
        }

        /// <summary>
        /// Wires each assigned control to its handler. Null references are skipped, so any control
        /// may be left out of the scene.
        /// </summary>
        private void AddListeners()
        {
            if (epEqualsNTimesEkButton != null)
            {
                epEqualsNTimesEkButton.onClick.AddListener(SetModePotentialIsNTimeKinetic);
            }

            if (ekEqualsNTimesEpButton != null)
            {
                ekEqualsNTimesEpButton.onClick.AddListener(SetModeKineticIsNTimePotential);
            }

            if (heightSlider != null)
            {
                heightSlider.onValueChanged.AddListener(OnHeightSliderChanged);
            }

            if (multiplierSlider != null)
            {
                multiplierSlider.onValueChanged.AddListener(OnMultiplierSliderChanged);
            }

            if (heightInput != null)
            {
                heightInput.onEndEdit.AddListener(OnHeightInputEdited);
            }

            if (multiplierInput != null)
            {
                multiplierInput.onEndEdit.AddListener(OnMultiplierInputEdited);
            }

            if (examplesDropdown != null)
            {
                examplesDropdown.onValueChanged.AddListener(OnExampleSelected);
            }

            if (playButton != null)
            {
                playButton.onClick.AddListener(PlaySimulation);
            }

            if (resetButton != null)
            {
                resetButton.onClick.AddListener(ResetBallToGround);
            }

            if (proofOpenButton != null)
            {
                proofOpenButton.onClick.AddListener(OpenProofPanel);
            }

            if (proofCloseButton != null)
            {
                proofCloseButton.onClick.AddListener(CloseProofPanel);
            }
        }

        /// <summary>
        /// Removes exactly the handlers AddListeners added, so disabling and re-enabling does not
        /// leave two copies of a listener on a control.
        /// </summary>
        private void RemoveListeners()
        {
            if (epEqualsNTimesEkButton != null)
            {
                epEqualsNTimesEkButton.onClick.RemoveListener(SetModePotentialIsNTimeKinetic);
            }

            if (ekEqualsNTimesEpButton != null)
            {
                ekEqualsNTimesEpButton.onClick.RemoveListener(SetModeKineticIsNTimePotential);
            }

            if (heightSlider != null)
            {
                heightSlider.onValueChanged.RemoveListener(OnHeightSliderChanged);
            }

            if (multiplierSlider != null)
            {
                multiplierSlider.onValueChanged.RemoveListener(OnMultiplierSliderChanged);
            }

            if (heightInput != null)
            {
                heightInput.onEndEdit.RemoveListener(OnHeightInputEdited);
            }

            if (multiplierInput != null)
            {
                multiplierInput.onEndEdit.RemoveListener(OnMultiplierInputEdited);
            }

            if (examplesDropdown != null)
            {
                examplesDropdown.onValueChanged.RemoveListener(OnExampleSelected);
            }

            if (playButton != null)
            {
                playButton.onClick.RemoveListener(PlaySimulation);
            }

            if (resetButton != null)
            {
                resetButton.onClick.RemoveListener(ResetBallToGround);
            }

            if (proofOpenButton != null)
            {
                proofOpenButton.onClick.RemoveListener(OpenProofPanel);
            }

            if (proofCloseButton != null)
            {
                proofCloseButton.onClick.RemoveListener(CloseProofPanel);
            }
        }

        private void ConfigureSliders()
        {
            if (heightSlider != null)
            {
                heightSlider.minValue = MinHeight;
                // The slider tops out at 200 m, or higher when the starting h is larger. Whole
                // numbers only, so the slider moves in 1 m steps.
                heightSlider.maxValue = Mathf.Max(200f, initialHeight);
                heightSlider.wholeNumbers = true;
            }

            if (multiplierSlider != null)
            {
                multiplierSlider.minValue = 0.1f;
                // Range starts at 0.1 and reaches at least 10; values below 0.1 can only come from
                // a typed value or a preset.
                multiplierSlider.maxValue = Mathf.Max(10f, multiplierN);
                multiplierSlider.wholeNumbers = false;
            }
        }

        private void ConfigureExampleDropdown()
        {
            if (examplesDropdown == null)
            {
                return;
            }

            // Options are rebuilt from the examples list in order, so option i selects examples[i]
            // in OnExampleSelected.
            examplesDropdown.ClearOptions();

            List<string> options = new List<string>();

            for (int i = 0; i < examples.Count; i++)
            {
                EnergyNotebookExample example = examples[i];
                // A null subtitle becomes an empty option label, so AddOptions never receives
                // null.
                options.Add(example.subtitle ?? "");
            }

            examplesDropdown.AddOptions(options);
            // Selects the first entry without raising onValueChanged, so building the list does
            // not apply example 0.
            examplesDropdown.SetValueWithoutNotify(0);
        }

        /// <summary>
        /// Fills the list with notebook-style practice questions when the list is empty.
        /// </summary>
        private void LoadDefaultExamplesIfEmpty()
        {
            // A list that already has entries is kept as is, so examples set in the Inspector are
            // never overwritten.
            if (examples != null && examples.Count > 0)
            {
                return;
            }

            // Presets use both modes and include fractional multipliers (1/3 and 0.5), which
            // exercise the decimal formatting and parsing paths.
            examples = new List<EnergyNotebookExample>
            {
                new EnergyNotebookExample
                {
                    title = "Example 1",
                    subtitle = "wefekw³ MwZkw³i KZ¸Y",                bengaliQuestion = "উপর থেকে ছেড়ে দিলে কত উচ্চতায় বিভব শক্তি গতি শক্তির 2 গুন হবে?",

                    mode = EnergyProblemMode.PotentialIsNTimeKinetic,
                    height = 20f,
                    multiplier = 2f
                },

                new EnergyNotebookExample
                {
                    title = "Example 2",
                    subtitle = "wefekw³ MwZkw³i Ask n‡e",
                    bengaliQuestion = "50m উপর থেকে ছেড়ে দিলে কত উচ্চতায় বিভব শক্তি গতি শক্তির ১/৩ অংশ হবে?",

                    mode = EnergyProblemMode.PotentialIsNTimeKinetic,
                    height = 50f,
                    multiplier = 1f / 3f
                },

                new EnergyNotebookExample
                {
                    title = "Example 3",
                    subtitle = "MwZkw³ wefekw³i KZ¸Y",              bengaliQuestion = "উপর থেকে ছেড়ে দিলে কত উচ্চতায় গতি শক্তি বিভব শক্তির ৪ গুন হবে?",

                    mode = EnergyProblemMode.KineticIsNTimePotential,
                    height = 40f,
                    multiplier = 4f
                },

                new EnergyNotebookExample
                {
                    title = "Example 4",
                    subtitle = "MwZkw³ wefekw³i A‡a©K",
                    bengaliQuestion = "30m উপর থেকে ছেড়ে দিলে কত উচ্চতায় গতি শক্তি বিভব শক্তির অর্ধেক হবে?",

                    mode = EnergyProblemMode.KineticIsNTimePotential,
                    height = 30f,
                    multiplier = 0.5f
                }
            };
        }

        private void ClampInputValues()
        {
            // Keeps every value at or above its floor, so the later divisions by initialHeight, by
            // gravity and by n + 1 stay finite and positive.
            initialHeight = Mathf.Max(MinHeight, initialHeight);
            multiplierN = Mathf.Max(MinMultiplier, multiplierN);
            massKg = Mathf.Max(MinMultiplier, massKg);
            gravity = Mathf.Max(MinMultiplier, gravity);
        }

        private void SetModePotentialIsNTimeKinetic()
        {
            // The animation reads initialHeight and targetHeight every frame, so it is stopped
            // before the mode changes them.
            if (isSimulating)
            {
                StopSimulationAndReset();
            }

            mode = EnergyProblemMode.PotentialIsNTimeKinetic;
            RecalculateAndRefresh(resetBall: resetBallToGroundWhenInputChanges);
        }

        private void SetModeKineticIsNTimePotential()
        {
            if (isSimulating)
            {
                StopSimulationAndReset();
            }

            mode = EnergyProblemMode.KineticIsNTimePotential;
            RecalculateAndRefresh(resetBall: resetBallToGroundWhenInputChanges);
        }

        private void OnHeightSliderChanged(float value)
        {
            if (isSimulating)
            {
                StopSimulationAndReset();
            }

            // Slider values are clamped the same way as typed ones, then written back to the text
            // field so both controls show the same number.
            initialHeight = Mathf.Max(MinHeight, value);
            SyncUIWithoutNotify();
            RecalculateAndRefresh(resetBall: resetBallToGroundWhenInputChanges);
        }

        private void OnMultiplierSliderChanged(float value)
        {
            if (isSimulating)
            {
                StopSimulationAndReset();
            }

            multiplierN = Mathf.Max(MinMultiplier, value);
            SyncUIWithoutNotify();
            RecalculateAndRefresh(resetBall: resetBallToGroundWhenInputChanges);
        }

        private void OnHeightInputEdited(string value)
        {
            if (isSimulating)
            {
                StopSimulationAndReset();
            }

            // Text that cannot be parsed leaves h unchanged, and the field is then rewritten from
            // the stored value by SyncUIWithoutNotify.
            initialHeight = ParsePositiveFloat(value, initialHeight, MinHeight);
            SyncUIWithoutNotify();
            RecalculateAndRefresh(resetBall: resetBallToGroundWhenInputChanges);
        }

        private void OnMultiplierInputEdited(string value)
        {
            if (isSimulating)
            {
                StopSimulationAndReset();
            }

            // The field shows n rounded, for example "0.33x" for 1/3. Submitting that unchanged
            // text would otherwise replace 1/3 with 0.33, so text that matches the display is
            // ignored.
            if (value != FormatNumber(multiplierN) + "x")
            {
                multiplierN = ParsePositiveFloat(value, multiplierN, MinMultiplier);
            }
            SyncUIWithoutNotify();
            RecalculateAndRefresh(resetBall: resetBallToGroundWhenInputChanges);
        }

        /// <summary>
        /// Accepts text such as "50 m" or "2x". Every m and x is removed, ignoring case, then the
        /// rest is parsed. Blank or unparsable text returns the fallback, and a parsed value below
        /// minValue is raised to it, so "-5" becomes minValue.
        /// </summary>
        private static float ParsePositiveFloat(string rawValue, float fallback, float minValue)
        {
            if (string.IsNullOrWhiteSpace(rawValue))
            {
                return fallback;
            }

            string cleanValue = rawValue
                .Replace("m", string.Empty, System.StringComparison.OrdinalIgnoreCase)
                .Replace("x", string.Empty, System.StringComparison.OrdinalIgnoreCase)
                .Trim();

            // TryParse without a format provider uses the current culture, the same culture
            // FormatNumber uses to write these fields.
            if (!float.TryParse(cleanValue, out float parsed))
            {
                return fallback;
            }

            return Mathf.Max(minValue, parsed);
        }

        private void OnExampleSelected(int index)
        {
            // An empty list or an index out of range leaves all state unchanged and does not stop
            // a running animation.
            if (examples == null || examples.Count == 0)
            {
                return;
            }

            if (index < 0 || index >= examples.Count)
            {
                return;
            }

            if (isSimulating)
            {
                StopSimulationAndReset();
            }

            EnergyNotebookExample example = examples[index];

            mode = example.mode;
            // Preset values go through the same floors as user input.
            initialHeight = Mathf.Max(MinHeight, example.height);
            multiplierN = Mathf.Max(MinMultiplier, example.multiplier);

            SyncUIWithoutNotify();
            RecalculateAndRefresh(resetBall: true);
        }

        /// <summary>
        /// Writes the model values into the controls with the WithoutNotify setters, so the
        /// handlers are not called again and no feedback loop starts.
        /// </summary>
        private void SyncUIWithoutNotify()
        {
            if (heightSlider != null)
            {
                // A slider clamps any value above its maximum, so the maximum is raised first.
                // Otherwise a typed 500 m would show as 200 on the slider.
                if (heightSlider.maxValue < initialHeight)
                {
                    heightSlider.maxValue = initialHeight;
                }

                heightSlider.SetValueWithoutNotify(initialHeight);
            }

            if (multiplierSlider != null)
            {
                if (multiplierSlider.maxValue < multiplierN)
                {
                    multiplierSlider.maxValue = multiplierN;
                }

                multiplierSlider.SetValueWithoutNotify(multiplierN);
            }

            if (heightInput != null)
            {
                heightInput.SetTextWithoutNotify(FormatNumber(initialHeight) + " m");
            }

            if (multiplierInput != null)
            {
                multiplierInput.SetTextWithoutNotify(FormatNumber(multiplierN) + "x");
            }
        }

        /// <summary>
        /// The single refresh path after any input change. Clamping comes first, and targetHeight
        /// is computed before the marker and readouts that read it.
        /// </summary>
        private void RecalculateAndRefresh(bool resetBall)
        {
            ClampInputValues();

            targetHeight = CalculateTargetHeight();

            UpdateModeButtons();
            UpdateTargetMarker();
            UpdateStaticReadouts();
            // With no animation running, the readouts show the energies at the answer height x.
            UpdateEnergyReadouts(targetHeight, useTargetLabel: true);

            if (resetBall)
            {
                ResetBallToGround();
            }
        }

        /// <summary>
        /// From Ep = m·g·x and Ek = m·g·(h − x), where mg cancels. For Ep = n·Ek, x = n·h/(n+1):
        /// with h = 20 and n = 2, x = 40/3 ≈ 13.33. For Ek = n·Ep, x = h/(n+1): with h = 40 and n =
        /// 4, x = 8.
        /// </summary>
        private float CalculateTargetHeight()
        {
            if (mode == EnergyProblemMode.PotentialIsNTimeKinetic)
            {
                return (multiplierN * initialHeight) / (multiplierN + 1f);
            }

            return initialHeight / (multiplierN + 1f);
        }

        private void UpdateModeButtons()
        {
            SetButtonVisual(epEqualsNTimesEkButton, mode == EnergyProblemMode.PotentialIsNTimeKinetic);
            SetButtonVisual(ekEqualsNTimesEpButton, mode == EnergyProblemMode.KineticIsNTimePotential);
        }

        /// <summary>
        /// Colors the button background and the first text label found among its children to show
        /// whether its mode is selected.
        /// </summary>
        private void SetButtonVisual(Button button, bool active)
        {
            if (button == null)
            {
                return;
            }

            if (button.targetGraphic != null)
            {
                button.targetGraphic.color = active ? activeModeColor : inactiveModeColor;
            }

            TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>();

            if (label != null)
            {
                label.color = active ? activeModeTextColor : inactiveModeTextColor;
            }
        }

        /// <summary>
        /// Rebuilds every text that depends only on h, n and mode, not on where the ball is, so it
        /// runs once per input change and not every frame.
        /// </summary>
        private void UpdateStaticReadouts()
        {
            string condition = mode == EnergyProblemMode.PotentialIsNTimeKinetic
                ? "Ep = " + FormatNumber(multiplierN) + " × Ek"
                : "Ek = " + FormatNumber(multiplierN) + " × Ep";

            string symbolicFormula = mode == EnergyProblemMode.PotentialIsNTimeKinetic
                ? "x = " + FormatNumber(multiplierN) + "h / (" + FormatNumber(multiplierN) + " + 1)"
                : "x = h / (" + FormatNumber(multiplierN) + " + 1)";

            if (conditionText != null)
            {
                conditionText.text = condition;
            }

            if (formulaText != null)
            {
                formulaText.text = symbolicFormula;
            }

            if (targetHeightText != null)
            {
                targetHeightText.text = "x = " + FormatNumber(targetHeight) + " m";
            }
            if (proofText != null)
            {
                proofText.text = BuildProofText();
            }
            if(proofHeightText != null)
            {
                proofHeightText.text = BuildProofTextHeight();
            }
            if(heightText != null)
            {
                heightText.text = "Initial Height: " + FormatNumber(initialHeight) + " m";
            }
            if(buildResultText != null)
            {
                buildResultText.text = BuildResultText();
            }
        }

        private void UpdateEnergyReadouts(float currentHeight, bool useTargetLabel)
        {
            // Both energies come from height alone, with the ball taken as released at rest from
            // h, so Ep + Ek is always m·g·h. For example, m = 1, g = 9.8, h = 20 and height 13.33
            // give Ep ≈ 130.67 J and Ek ≈ 65.33 J.
            float clampedHeight = Mathf.Clamp(currentHeight, 0f, initialHeight);

            float potentialEnergy = massKg * gravity * clampedHeight;
            float kineticEnergy = massKg * gravity * (initialHeight - clampedHeight);

            if (currentHeightText != null)
            {
                string heightLabel = useTargetLabel
                    ? "Target Height"
                    : "Current Height";

                currentHeightText.text = heightLabel + ": " + FormatNumber(clampedHeight) + " m";
            }

            if (potentialEnergyText != null)
            {
                potentialEnergyText.text = "Ep = " + FormatNumber(potentialEnergy) + " J";
            }

            if (kineticEnergyText != null)
            {
                kineticEnergyText.text = "Ek = " + FormatNumber(kineticEnergy) + " J";
            }

            if (potentialEnergyBar != null)
            {
                // The two fill amounts are complementary fractions of h and always add up to 1.
                potentialEnergyBar.fillAmount = Mathf.Clamp01(clampedHeight / initialHeight);
            }

            if (kineticEnergyBar != null)
            {
                kineticEnergyBar.fillAmount = Mathf.Clamp01((initialHeight - clampedHeight) / initialHeight);
            }

            if (bengaliQuestionText != null)
            {
                // Rebuilt on every call, so during an animation the question text is rewritten
                // each frame.
                bengaliQuestionText.text = GenerateBengaliQuestion();
            }
        }
        /// <summary>
        /// Returns a step-by-step algebra derivation of x for the current mode, with n filled in,
        /// using TextMeshPro color tags to highlight Ep, Ek, the step headings and the result.
        /// </summary>
        private string BuildProofText()
        {
            string n = FormatNumber(multiplierN);

            string epColor = "#6b9df0";
            string ekColor = "#f59e0b";
            string resultColor = "#3bcd8c";
            string stepColor = "#8ca1ae";

            if(mode == EnergyProblemMode.PotentialIsNTimeKinetic)
            {
                return "Given: <color=" + epColor + ">Ep</color> = " + n +
                       " × <color=" + ekColor + ">Ek</color>" +

                       "\n\n<color=" + stepColor + ">1. Substitute the formulas: </color>" +
                       "\nmgx = " + n + " × mg(h - x)" +

                       "\n\n<color=" + stepColor + ">2. Cancel mg from both sides: </color>" +
                       "\nx = " + n + "(h - x)   [mg cancel]" +

                       "\n\n<color=" + stepColor + ">3. Multiply out the bracket: </color>" +
                       "\nx = " + n + "h - " + n + "x" +

                       "\n\n<color=" + stepColor + ">4. Move x terms to the left side: </color>" +
                       "\nx + " + n + "x = " + n + "h" +

                       "\n\n<color=" + stepColor + ">5. Factor out x: </color>" +
                       "\nx(1 + " + n + ") = " + n + "h" +

                       "\n\n<color=" + stepColor + ">6. Solve for x: </color>" +
                       "\n<color=" + resultColor + ">x = " + n + "h / (" + n + " + 1)</color>" +

                       "\n\n";
            }

            return "Given: <color=" + ekColor + ">Ek</color> = " + n +
                   " × <color=" + epColor + ">Ep</color>" +

                   "\n\n<color=" + stepColor + ">1. Substitute the formulas: </color>" +
                   "\nmg(h - x) = " + n + " × mgx" +

                   "\n\n<color=" + stepColor + ">2. Cancel mg from both sides: </color>" +
                   "\nh - x = " + n + "x   [mg cancel]" +

                   "\n\n<color=" + stepColor + ">3. Move x to the right side: </color>" +
                   "\nh = " + n + "x + x" +

                   "\n\n<color=" + stepColor + ">4. Factor out x: </color>" +
                   "\nh = x(" + n + " + 1)" +

                   "\n\n<color=" + stepColor + ">5. Solve for x: </color>" +
                   "\n<color=" + resultColor + ">x = h / (" + n + " + 1)</color>" +

                   "\n\n";
        }
        /// <summary>
        /// The height string uses FormatNumber with no space before "m", unlike the input field,
        /// which uses "50 m".
        /// </summary>
        private string BuildProofTextHeight() 
        {
            string h = FormatNumber(initialHeight);

            return "h = " + h + "m";
        }
        /// <summary>
        /// Both branches give the same value of x; only the label differs by mode.
        /// </summary>
        private string BuildResultText()
        {
            string x = FormatNumber(targetHeight);

            if(mode == EnergyProblemMode.PotentialIsNTimeKinetic)
            {
                return "Final: x = " + x + " m\n";
            }

            return "Final Answer:   x = " + x + " m\n";
        }
        /// <summary>
        /// Fills in the formatted h and n, and picks the order of the two energy terms by mode.
        /// </summary>
        private string GenerateBengaliQuestion()
        {
            string h = FormatNumber(initialHeight);
            string n = FormatNumber(multiplierN);

            if(mode == EnergyProblemMode.PotentialIsNTimeKinetic)
            {
                return h + " wgUvi Dci †_‡K †Q‡o w`‡j KZ " +
                       "D”PZvq wefe kw³ MwZ kw³i " + n +
                       " ¸b n‡e?";
            }

            return h + " wgUvi Dci †_‡K †Q‡o w`‡j KZ " +
                   "D”PZvq MwZ kw³ wefe kw³i " + n +
                   " ¸b n‡e?";
        }

        private void PlaySimulation()
        {
            // All three transforms are needed to place the ball. Without them, only the status and
            // a console warning appear, and nothing is animated.
            if (ball == null || groundPoint == null || topPoint == null)
            {
                SetStatus("Assign Ball, GroundPoint, TopPoint.");
                Debug.LogWarning("EnergySimulationController: ball, groundPoint, and topPoint are required.", this);
                return;
            }

            // Ignores Play while a run is active, so two coroutines never move the ball at the
            // same time.
            if (isSimulating)
            {
                return;
            }

            simulationRoutine = StartCoroutine(SimulationSequence());
        }

        private IEnumerator SimulationSequence()
        {
            isSimulating = true;
            // Locks every input and mode control for the run, so h, n and x cannot change under
            // the animation.
            SetButtonsInteractable(false);

            SetStatus("Ball rises from ground to h...");

            float elapsed = 0f;

            while (elapsed < riseDuration)
            {
                elapsed += Time.deltaTime;

                float normalized = Mathf.Clamp01(elapsed / riseDuration);
                // For example, with riseDuration 1.15, a frame at elapsed 0.575 gives normalized
                // 0.5. The default EaseInOut curve returns 0.5 there, which puts the ball at h/2.
                float eased = riseCurve != null ? riseCurve.Evaluate(normalized) : Mathf.SmoothStep(0f, 1f, normalized);
                float currentPhysicsHeight = Mathf.Lerp(0f, initialHeight, eased);

                MoveBallToHeight(currentPhysicsHeight);
                UpdateEnergyReadouts(currentPhysicsHeight, useTargetLabel: false);

                yield return null;
            }

            // Snaps to exactly h after the loop, whatever value the curve ends on.
            MoveBallToHeight(initialHeight);
            UpdateEnergyReadouts(initialHeight, useTargetLabel: false);

            if (pauseAtTop > 0f)
            {
                SetStatus("Top height h reached. Now the ball will fall...");
                yield return new WaitForSeconds(pauseAtTop);
            }

            SetStatus("Ball is falling and will stop at math result x height...");

            // The distance from h down to x; it is floored at zero, so the square root below never
            // gets a negative input.
            float fallDistance = Mathf.Max(0f, initialHeight - targetHeight);

            // Time calculated from s = 1/2 g t^2, so the physics curve is preserved.
            float physicsFallTime = Mathf.Sqrt((2f * fallDistance) / gravity);
            // For example, h = 20 and x ≈ 13.33 give a 6.67 m drop. That takes sqrt(2·6.67/9.8) ≈
            // 1.17 s of physics time, or about 0.93 s at the default multiplier of 1.25. The 0.05
            // s floor keeps a zero-length fall from ending before its first frame.
            float visualFallTime = Mathf.Max(0.05f, physicsFallTime / fallSpeedMultiplier);

            elapsed = 0f;

            while (elapsed < visualFallTime)
            {
                elapsed += Time.deltaTime;

                // Keeps the same t² relation between displacement and elapsed time.
                float playbackSeconds = elapsed * fallSpeedMultiplier;
                float displacementFromTop = 0.5f * gravity * playbackSeconds * playbackSeconds;

                // The lower clamp stops the ball at x even when a long frame would carry it past
                // that point.
                float currentPhysicsHeight = Mathf.Clamp(
                    initialHeight - displacementFromTop,
                    targetHeight,
                    initialHeight
                );

                MoveBallToHeight(currentPhysicsHeight);
                UpdateEnergyReadouts(currentPhysicsHeight, useTargetLabel: false);

                yield return null;
            }

            MoveBallToHeight(targetHeight);
            // The final readout uses the target label, so it matches the idle display for the same
            // x.
            UpdateEnergyReadouts(targetHeight, useTargetLabel: true);

            SetStatus("Complete: Ball x = " + FormatNumber(targetHeight) + "m Stopped at height.");

            // Clearing the flag and the handle here means a run that finished needs no
            // StopSimulationAndReset before the next Play.
            isSimulating = false;
            simulationRoutine = null;
            SetButtonsInteractable(true);
        }

        /// <summary>
        /// The ball goes to the ground, but the readouts show the energies at x, which is the same
        /// idle display that RecalculateAndRefresh produces.
        /// </summary>
        private void ResetBallToGround()
        {
            if (isSimulating)
            {
                StopSimulationAndReset();
            }

            MoveBallToHeight(0f);
            UpdateEnergyReadouts(targetHeight, useTargetLabel: true);
            SetStatus("Ready. Pressing Play will cause the ball to rise from the ground, then stop at x height.");
        }

        /// <summary>
        /// Stops the coroutine and unlocks the controls but leaves the ball where it is; callers
        /// move or reset it afterwards.
        /// </summary>
        private void StopSimulationAndReset()
        {
            if (simulationRoutine != null)
            {
                StopCoroutine(simulationRoutine);
                simulationRoutine = null;
            }

            isSimulating = false;
            SetButtonsInteractable(true);
        }

        /// <summary>
        /// The proof open and close buttons are not in this list, so the proof panel stays usable
        /// during a run.
        /// </summary>
        private void SetButtonsInteractable(bool interactable)
        {
            if (playButton != null)
            {
                playButton.interactable = interactable;
            }

            if (resetButton != null)
            {
                resetButton.interactable = interactable;
            }

            if (epEqualsNTimesEkButton != null)
            {
                epEqualsNTimesEkButton.interactable = interactable;
            }

            if (ekEqualsNTimesEpButton != null)
            {
                ekEqualsNTimesEpButton.interactable = interactable;
            }

            if (heightSlider != null)
            {
                heightSlider.interactable = interactable;
            }

            if (multiplierSlider != null)
            {
                multiplierSlider.interactable = interactable;
            }

            if (heightInput != null)
            {
                heightInput.interactable = interactable;
            }

            if (multiplierInput != null)
            {
                multiplierInput.interactable = interactable;
            }

            if (examplesDropdown != null)
            {
                examplesDropdown.interactable = interactable;
            }
        }

        private void MoveBallToHeight(float heightMeters)
        {
            if (ball == null || groundPoint == null || topPoint == null)
            {
                return;
            }

            ball.position = HeightToWorldPosition(heightMeters);
        }

        /// <summary>
        /// Maps meters linearly onto the segment from groundPoint to topPoint, clamped to that
        /// segment. For example, h = 50 and 12.5 m give a point a quarter of the way up.
        /// </summary>
        private Vector3 HeightToWorldPosition(float heightMeters)
        {
            float normalizedHeight = initialHeight <= 0f
                ? 0f
                : Mathf.Clamp01(heightMeters / initialHeight);

            return Vector3.Lerp(groundPoint.position, topPoint.position, normalizedHeight);
        }

        private void UpdateTargetMarker()
        {
            if (targetHeightMarker == null || groundPoint == null || topPoint == null)
            {
                return;
            }

            targetHeightMarker.position = HeightToWorldPosition(targetHeight);
        }

        private void SetStatus(string message)
        {
            if (statusText != null)
            {
                statusText.text = message;
            }
        }

        private void OpenProofPanel()
        {
            SetProofPanelVisible(true, instant: false);
        }

        private void CloseProofPanel()
        {
            SetProofPanelVisible(false, instant: false);
        }

        private void SetProofPanelVisible(bool visible, bool instant)
        {
            if (proofPanel == null)
            {
                return;
            }

            // Cancels any fade still running, so two coroutines never write the panel's alpha at
            // the same time.
            if (proofPanelRoutine != null)
            {
                StopCoroutine(proofPanelRoutine);
                proofPanelRoutine = null;
            }

            if (instant)
            {
                proofPanel.alpha = visible ? 1f : 0f;
                proofPanel.interactable = visible;
                proofPanel.blocksRaycasts = visible;
                return;
            }

            proofPanelRoutine = StartCoroutine(FadeCanvasGroup(proofPanel, visible));
        }

        /// <summary>
        /// Input flags are set before the fade starts, so an opening panel takes clicks at once and
        /// a closing one stops blocking at once. Alpha starts from its current value, so reversing
        /// in mid-fade continues from there. Unscaled time keeps the fade running when timeScale is
        /// 0.
        /// </summary>
        private IEnumerator FadeCanvasGroup(CanvasGroup group, bool visible)
        {
            group.interactable = visible;
            group.blocksRaycasts = visible;

            float startAlpha = group.alpha;
            float endAlpha = visible ? 1f : 0f;
            float elapsed = 0f;

            while (elapsed < panelFadeDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(elapsed / panelFadeDuration);
                group.alpha = Mathf.Lerp(startAlpha, endAlpha, t);
                yield return null;
            }

            // Sets the exact end alpha and clears the handle, so the next SetProofPanelVisible
            // finds no running fade.
            group.alpha = endAlpha;
            group.interactable = visible;
            group.blocksRaycasts = visible;
            proofPanelRoutine = null;
        }

        /// <summary>
        /// Values within 0.0001 of a whole number print as integers, so 2.0000001 becomes "2". Any
        /// other value prints with at most two decimals in the current culture, so 13.333 becomes
        /// "13.33" and 0.5 becomes "0.5".
        /// </summary>
        private static string FormatNumber(float value)
        {
            if (Mathf.Abs(value - Mathf.Round(value)) < 0.0001f)
            {
                return Mathf.RoundToInt(value).ToString();
            }

            return value.ToString("0.##");
        }

        private void OnDrawGizmosSelected()
        {
            if (groundPoint == null || topPoint == null)
            {
                return;
            }

            Gizmos.color = Color.gray;
            Gizmos.DrawLine(groundPoint.position, topPoint.position);
            Gizmos.DrawWireSphere(groundPoint.position, 0.08f);
            Gizmos.DrawWireSphere(topPoint.position, 0.08f);

            // Outside Play mode, x is recomputed from the Inspector values, so the cyan preview
            // follows edits at once.
            float previewTargetHeight = Application.isPlaying ? targetHeight : CalculateTargetHeight();

            Vector3 previewTargetPos = Vector3.Lerp(
                groundPoint.position,
                topPoint.position,
                Mathf.Clamp01(previewTargetHeight / Mathf.Max(MinHeight, initialHeight))
            );

            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(previewTargetPos, 0.12f);
            Gizmos.DrawLine(previewTargetPos + Vector3.left * 0.5f, previewTargetPos + Vector3.right * 0.5f);
        }
    }
}
