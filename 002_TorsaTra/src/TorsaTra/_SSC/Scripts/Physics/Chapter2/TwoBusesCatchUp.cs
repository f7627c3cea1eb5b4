/*
 * Simulates two buses that start together from the same point, each with its own initial speed and
 * constant acceleration, and shows when and where they draw level again. The four parameters live
 * in private fields and are fed by paired input fields and sliders. Every edit rewrites the
 * TEXDraw equation panels and, while idle, the distance-time graph and live labels. RunSimulation
 * parses the inputs, solves t = 2(u₂ − u₁)/(a₁ − a₂) and S, and validates them. It then either
 * shows a message or starts a run that Update advances frame by frame, ending with both buses
 * snapped to the end and a popped-in result image. The _suppressUI flag stops programmatic writes
 * to the controls from re-entering the change handlers.
 */
using System;
using DG.Tweening;
using Utilities.TextRenderSystem;
using PhysicsSim;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter2
{
    /// <summary>
    /// Unity calls Awake, then OnEnable, then Start, so the defaults are applied once before the
    /// listeners exist and once again after Start wires them.
    /// </summary>
    public class TwoBusesCatchUp : MonoBehaviour
    {
        [Header("--- Graph System ---")]
        public TwoBusDistanceTimeGraph distanceGraph;

        [Header("--- Object Transforms ---")]
        public Transform bus1Transform;
        public Transform bus2Transform;

        /// <summary>
        /// Physical distance is mapped onto the X span from visualStartX to visualEndX, where the
        /// catch-up distance lands exactly on visualEndX; each bus keeps its own fixed Y lane.
        /// </summary>
        [Header("--- Visual Scale ---")]
        public float visualStartX = -8f;
        public float visualEndX = 8f;
        public float bus1VisualY = 1f;
        public float bus2VisualY = -1f;

        [Header("=== BUS 1 PANEL ===")]
        public TMP_InputField bus1InputU;
        public Slider bus1SliderU;
        public TMP_InputField bus1InputA;
        public Slider bus1SliderA;

        [Header("=== BUS 2 PANEL ===")]
        public TMP_InputField bus2InputU;
        public Slider bus2SliderU;
        public TMP_InputField bus2InputA;
        public Slider bus2SliderA;

        [Header("--- Default Values ---")]
        public float defaultU1 = 5f;
        public float defaultA1 = 3f;
        public float defaultU2 = 10f;
        public float defaultA2 = 2f;

        /// <summary>
        /// Plain uses these markers, which also get written into the input fields by
        /// SetInputAndSlider.
        /// </summary>
        public string infinityText = "∞";       // when t is infinite
        public string undefinedText = "N/A";    // when t is NaN

        [Header("=== RESULT PANEL (2 Equations) ===")]
        [Tooltip("Equation 1:  t = 2(u₂ - u₁) / (a₁ - a₂)")]
        [SerializeField] private TexDrawLib.TEXDraw eq1ExplanationTxt;
        [SerializeField] private TexDrawLib.TEXDraw eq1ResultTxt;

        [Tooltip("Equation 2:  S = u₁t + ½a₁t²")]
        [SerializeField] private TexDrawLib.TEXDraw eq2ExplanationTxt;
        [SerializeField] private TexDrawLib.TEXDraw eq2ResultTxt;

        [Header("--- Live Labels ---")]
        [SerializeField] private TextMeshProUGUI bus1VelocityLabel;
        [SerializeField] private TextMeshProUGUI bus2VelocityLabel;
        [SerializeField] private TextMeshProUGUI timeLabel;
        [SerializeField] private TextMeshProUGUI displasmentLabel;
        [SerializeField] private TextMeshProUGUI catchUpLabel;

        [SerializeField] private Image catchUpImage;

        /// <summary>
        /// The pop runs over popDuration (at least 0.05 s). It scales from popStartScale up to
        /// popOvershoot times the base scale, then settles back to the base scale.
        /// </summary>
        public float popDuration = 0.45f;

        public float popOvershoot = 1.15f;

        public float popStartScale = 0.4f;

        public bool popUseUnscaledTime = true;

        [SerializeField] private TextMeshProUGUI mathText;

        [Header("--- Simulation Controls ---")]
        public Button simulateButton;
        public Button restartButton;

        // State
        private float _u1, _a1;
        private float _u2, _a2;
        /// <summary>
        /// Set only by RunSimulation. It may be ±∞ or NaN when the accelerations are equal, and
        /// PhysicalToVisualX divides by _catchDist.
        /// </summary>
        private float _catchTime;
        private float _catchDist;
        /// <summary>
        /// Seconds elapsed in the current run, advanced by Time.deltaTime in Update.
        /// </summary>
        private float _currentTime;
        private bool _isSimulating;
        private float _uiUpdateTimer = 0f;
        private const float UiUpdateInterval = 0.1f;

        /// <summary> Sequence handle so we can kill / restart the pop animation. </summary>
        private Sequence? _popSeq;

        /// <summary> Optional CanvasGroup on the catch‑up image (auto‑managed). </summary>
        private CanvasGroup? _catchUpGroup;

        /// <summary> Cached scale set at edit/Awake time so the pop never inflates the prefab. </summary>
        private Vector3 _catchUpBaseScale = Vector3.one;

        /// <summary>
        /// True while code writes to the inputs or sliders, so the listeners from
        /// SetupBidirectional ignore those writes instead of treating them as user edits.
        /// </summary>
        private bool _suppressUI;

        // ---------- helpers ----------
        private static bool IsFinite(float x) => !float.IsNaN(x) && !float.IsInfinity(x);

        /// <summary>Safe TEX string for a possibly Infinity / NaN float.</summary>
        private static string Tex(float x, string format = "F2")
        {
            // Produces TeX markup for the equation panels, so non-finite values render as symbols
            // rather than "NaN" or "Infinity".
            if (float.IsNaN(x)) return @"\text{undefined}";
            if (float.IsPositiveInfinity(x)) return @"\infty";
            if (float.IsNegativeInfinity(x)) return @"-\infty";
            return x.ToString(format);
        }

        /// <summary>Plain string for UI labels / message boxes.</summary>
        private string Plain(float x, string format = "F2")
        {
            // Shares Tex's layout but returns the inspector-configured strings for labels and
            // input fields.
            if (float.IsNaN(x)) return undefinedText;
            if (float.IsPositiveInfinity(x)) return infinityText;
            if (float.IsNegativeInfinity(x)) return "-" + infinityText;
            return x.ToString(format);
        }

        // ---------- Unity lifecycle ----------
        private void Awake()
        {
            // Seeds the state before OnEnable's ApplyDefaults, so that method sees finite values
            // on the first enable.
            _u1 = defaultU1; _a1 = defaultA1;
            _u2 = defaultU2; _a2 = defaultA2;
            // The base scale has to be captured before any pop runs, otherwise a mid-animation
            // scale could become the rest scale.
            CacheCatchUpImage();
        }

        private void OnEnable()
        {
            // Re-syncs the controls and previews with the current values each time the object is
            // re-enabled.
            ApplyDefaults();
        }

        private void OnDisable()
        {
            // Stops any running pop and restores the full scale and alpha, so a later enable does
            // not show a half-finished animation.
            KillPop();
            RestoreCatchUpImageState();
        }

        private void Start()
        {
            simulateButton.onClick.AddListener(RunSimulation);
            restartButton.onClick.AddListener(ResetSimulation);

            // slider ranges (0..100 / 0..20 — covers default values comfortably)
            SetupSliderRange(bus1SliderU, 0f, 100f);
            SetupSliderRange(bus1SliderA, 0f, 20f);
            SetupSliderRange(bus2SliderU, 0f, 100f);
            SetupSliderRange(bus2SliderA, 0f, 20f);

            // Each edit stops a running simulation and puts both buses back at the start before
            // the text and preview refresh. The preview is skipped while running, so clearing the
            // flag first lets it rebuild.
            SetupBidirectional(bus1InputU, bus1SliderU, val => { _u1 = val; if (_isSimulating) { _isSimulating = false; PlaceBothAtStart(); } UpdateResultText(); RefreshIdlePreview(); });
            SetupBidirectional(bus1InputA, bus1SliderA, val => { _a1 = val; if (_isSimulating) { _isSimulating = false; PlaceBothAtStart(); } UpdateResultText(); RefreshIdlePreview(); });
            SetupBidirectional(bus2InputU, bus2SliderU, val => { _u2 = val; if (_isSimulating) { _isSimulating = false; PlaceBothAtStart(); } UpdateResultText(); RefreshIdlePreview(); });
            SetupBidirectional(bus2InputA, bus2SliderA, val => { _a2 = val; if (_isSimulating) { _isSimulating = false; PlaceBothAtStart(); } UpdateResultText(); RefreshIdlePreview(); });

            ApplyDefaults();
            ResetSimulation();
        }

        private void ApplyDefaults()
        {
            // The four SetInputAndSlider calls below fire onValueChanged on the controls, and the
            // suppress flag keeps those events from calling the per-bus handlers.
            _suppressUI = true;

            // Only invalid values are replaced. A negative speed such as −3 falls back to
            // defaultU1, while a valid user value of 7 is kept.
            if (!IsFinite(_u1) || _u1 < 0) _u1 = defaultU1;
            if (!IsFinite(_a1) || _a1 < 0) _a1 = defaultA1;
            if (!IsFinite(_u2) || _u2 < 0) _u2 = defaultU2;
            if (!IsFinite(_a2) || _a2 < 0) _a2 = defaultA2;

            SetInputAndSlider(bus1InputU, bus1SliderU, _u1);
            SetInputAndSlider(bus1InputA, bus1SliderA, _a1);
            SetInputAndSlider(bus2InputU, bus2SliderU, _u2);
            SetInputAndSlider(bus2InputA, bus2SliderA, _a2);

            _suppressUI = false;

            UpdateResultText();
            RefreshIdlePreview();
        }

        /// <summary>Update everything except the running simulation.</summary>
        private void RefreshIdlePreview()
        {
            // During a run, Update owns the labels and graph marker, so the idle preview must not
            // overwrite them.
            if (_isSimulating) return;
            // The idle state shows t = 0 with each bus at its initial speed.
            UpdateLiveLabels(0f, _u1, _u2);
            BuildGraph();
            MoveGraphMarker(0f);
        }

        // =======================================================
        // LIVE LABELS
        // =======================================================
        private void UpdateLiveLabels(float t, float v1, float v2)
        {
            if (bus1VelocityLabel)
                bus1VelocityLabel.text = "v = " + Plain(v1, "F1") + " ms<sup>-1</sup>";
            if (bus2VelocityLabel)
                bus2VelocityLabel.text = "v = " + Plain(v2, "F1") + " ms<sup>-1</sup>";
            if (timeLabel)
                timeLabel.text = "t = " + Plain(t, "F1") + " s";
        }

        // =======================================================
        // GRAPH
        // =======================================================
        private void BuildGraph()
        {
            if (!distanceGraph) return;
            // The graph receives all four parameters and builds its curves from them.
            distanceGraph.SetData(_u1, _a1, _u2, _a2);
        }

        private void ClearGraph()
        {
            if (distanceGraph) distanceGraph.Clear();
        }

        private void MoveGraphMarker(float time)
        {
            if (!distanceGraph) return;
            // A NaN or infinite time would put the marker off the plot, so the previous position
            // stays instead.
            if (!IsFinite(time)) return; // keep last good marker on NaN/Inf
            distanceGraph.SetMarker(time);
        }

        // =======================================================
        // CATCH-UP IMAGE  (single visibility controller — only visible after the calc)
        // =======================================================
        private void CacheCatchUpImage()
        {
            if (!catchUpImage) return;
            _catchUpBaseScale = catchUpImage.transform.localScale;
            _catchUpGroup     = catchUpImage.GetComponent<CanvasGroup>();
            if (!_catchUpGroup)
                _catchUpGroup = catchUpImage.gameObject.AddComponent<CanvasGroup>();
        }

        private void KillPop()
        {
            // The handle is cleared even when the sequence has already finished, so later checks
            // treat it as gone.
            if (_popSeq != null && _popSeq.IsActive()) _popSeq.Kill();
            _popSeq = null;
        }

        private void RestoreCatchUpImageState()
        {
            if (!catchUpImage) return;
            catchUpImage.transform.localScale = _catchUpBaseScale;
            if (_catchUpGroup) _catchUpGroup.alpha = 1f;
        }

        private void SetCatchUpImage(bool on)
        {
            if (!catchUpImage) return;
            // Any running pop is killed first, so a new one or a hide never fights an older tween
            // over scale or alpha.
            KillPop();

            if (!on)
            {
                // Scale and alpha are restored before hiding, so the next time the image shows it
                // starts from known values.
                RestoreCatchUpImageState();
                catchUpImage.gameObject.SetActive(false);
                return;
            }

            catchUpImage.gameObject.SetActive(true);
            var rt   = catchUpImage.transform;
            // With the default 0.45 s, the rise takes 0.27 s, the fade runs over the first 0.2025
            // s alongside it, and the settle takes 0.18 s.
            var dur  = Mathf.Max(0.05f, popDuration);

            // Force a clean starting transform so the pop never compounds with previous overshoot.
            rt.localScale = _catchUpBaseScale * Mathf.Max(0.01f, popStartScale);
            if (_catchUpGroup) _catchUpGroup.alpha = 0f;

            _popSeq = DOTween.Sequence();
            _popSeq.Append(rt.DOScale(_catchUpBaseScale * popOvershoot, dur * 0.6f).SetEase(Ease.OutBack));
            if (_catchUpGroup)
                _popSeq.Join(_catchUpGroup.DOFade(1f, dur * 0.45f));
            _popSeq.Append(rt.DOScale(_catchUpBaseScale, dur * 0.4f).SetEase(Ease.OutQuad));
            // When popUseUnscaledTime is true the pop ignores Time.timeScale, so it still plays
            // when the game is paused.
            _popSeq.SetUpdate(popUseUnscaledTime);
            // Linking ties the sequence's lifetime to the image's GameObject, so DOTween kills it
            // when that object is destroyed.
            _popSeq.SetLink(catchUpImage.gameObject);
        }

        // =======================================================
        // SIMULATION LOGIC
        // =======================================================
        private void RunSimulation()
        {
            // Text that fails to parse, or parses to NaN or infinity, leaves the stored value
            // unchanged.
            SafeParse(bus1InputU.text, ref _u1);
            SafeParse(bus1InputA.text, ref _a1);
            SafeParse(bus2InputU.text, ref _u2);
            SafeParse(bus2InputA.text, ref _a2);

            // Direct math — DIVISION BY ZERO ALLOWED (no epsilon).
            // a₁ - a₂ = 0   →  t = 2(u₂-u₁)/0  =  ±∞  or  0/0 = NaN
            float denum = _a1 - _a2;
            float num   = _u2 - _u1;
            // With the defaults, t = 2(10 − 5)/(3 − 2) = 10 s.
            _catchTime = 2f * num / denum;

            // Continuing the example, S = 5·10 + ½·3·10² = 200 m; bus 2 also covers 10·10 +
            // ½·2·10² = 200 m, which confirms the meeting point.
            _catchDist = _u1 * _catchTime + 0.5f * _a1 * _catchTime * _catchTime;

            // Push final values back into the panel
            _suppressUI = true;
            SetInputAndSlider(bus1InputU, bus1SliderU, _u1);
            SetInputAndSlider(bus1InputA, bus1SliderA, _a1);
            SetInputAndSlider(bus2InputU, bus2SliderU, _u2);
            SetInputAndSlider(bus2InputA, bus2SliderA, _a2);
            _suppressUI = false;

            UpdateResultText();

            // The result text is already written before validation, so the equations show even
            // invalid inputs such as ∞ or undefined.
            var errorMsg = ValidateResult();
            if (errorMsg != null)
            {
                _isSimulating = false;
                _currentTime  = 0f;
                // On failure the graph is cleared rather than rebuilt, and the buses are held at
                // the start.
                ClearGraph();
                PlaceBothAtStart();
                UpdateLiveLabels(0f, _u1, _u2);

                // CATCH-UP UI shows the failure message (final state)
                SetCatchUpImage(true);
                if (catchUpLabel) catchUpLabel.text = MultiLangText.Process(errorMsg);
                return;
            }

            // valid → build graph + start animation
            BuildGraph();
            PlaceBothAtStart();
            _currentTime = 0f;
            _isSimulating = true;
            MoveGraphMarker(0f);
            UpdateLiveLabels(0f, _u1, _u2);

            // CATCH-UP UI is hidden while running — text and image both cleared
            SetCatchUpImage(false);
            if (catchUpLabel) catchUpLabel.text = "";
        }

        /// <summary>
        /// Catch-up message when the inputs or the math are unusable; null when valid.
        /// </summary>
        private string ValidateResult()
        {
            // The checks run in order, and the first failing one decides the message. Equal
            // accelerations, for example 2 and 2, stop here before the ±∞ or NaN time is examined.
            if (_a1 - _a2 <= 0)
            {
                return "প্রথম বাস এর ত্বরণ অবশ্যই দ্বিতীয় বাস এর চেয়ে বেশি হতে হবে। \n Bus1 > Bus2";
            }

            // This check applies only when a₁ > a₂; for example u₁ = 10 with u₂ = 5 is rejected
            // here.
            if (_u2 - _u1 <= 0)
            {
                return "দ্বিতীয় বাসটির প্রাথমিক বেগ অবশ্যই প্রথম বাসটির  এর চেয়ে বেশি হতে হবে! \n Bus 2 > Bus 1!";
            }

            // Infinity gets its own message; anything else non-finite falls to the
            // undefined-result message.
            if (!IsFinite(_catchTime) || !IsFinite(_catchDist))
            {
                if (float.IsInfinity(_catchTime) || float.IsInfinity(_catchDist))
                    return " ফলাফল = " + infinityText + "  a₁ ও a₂ একই মান। পার্থক্য বাড়াতে থাকুন।";
                return "ফলাফল অনির্ধারিত ইনপুট চেক।";
            }

            if (_catchTime <= 0)
                return " ধরার সময় ০ মান যাচাই .";

            return null;
        }

        private void Update()
        {
            // The remaining checks run only while a run started by RunSimulation is active.
            if (!_isSimulating) return;

            // A non-finite or non-positive catch time would never end the run normally, so the run
            // stops instead of animating forever.
            if (!IsFinite(_catchTime) || _catchTime <= 0f)
            {
                // Recovery net
                _isSimulating = false;
                return;
            }

            _currentTime += Time.deltaTime;

            // -------- REACHED CATCH-UP TIME ----------
            if (_currentTime >= _catchTime)
            {
                _isSimulating = false;

                // Visual: both at same X (graph overlap visual)
                float finalVisX = PhysicalToVisualX(_catchDist);
                if (bus1Transform) bus1Transform.position = new Vector3(finalVisX, bus1VisualY, bus1Transform.position.z);
                if (bus2Transform) bus2Transform.position = new Vector3(finalVisX, bus2VisualY, bus2Transform.position.z);

                // Final velocities / distance
                float fV1 = _u1 + _a1 * _catchTime;
                float fV2 = _u2 + _a2 * _catchTime;

                // Lock graph marker at the catch-up instant
                MoveGraphMarker(_catchTime);
                UpdateLiveLabels(_catchTime, fV1, fV2);

                // CATCH-UP UI: results appear (text + visibility image)
                SetCatchUpImage(true);
                if (catchUpLabel)
                    catchUpLabel.text =
                        MultiLangText.Process("Time     = " + Plain(_catchTime) + " s\n" +
                        "Distance = " + Plain(_catchDist, "F1") + " m");
                return;
            }

            // -------- NORMAL ANIMATION ----------
            float t = _currentTime;
            // At t = 5 s with the defaults, bus 1 is at 62.5 m and bus 2 at 75 m. On the 200 m
            // scale that maps to X = −3 and X = −2.
            float physS1 = _u1 * t + 0.5f * _a1 * t * t;
            float physS2 = _u2 * t + 0.5f * _a2 * t * t;

            if (bus1Transform) bus1Transform.position = new Vector3(PhysicalToVisualX(physS1), bus1VisualY, bus1Transform.position.z);
            if (bus2Transform) bus2Transform.position = new Vector3(PhysicalToVisualX(physS2), bus2VisualY, bus2Transform.position.z);

            float curV1 = _u1 + _a1 * t;
            float curV2 = _u2 + _a2 * t;

            MoveGraphMarker(t);
            UpdateLiveLabels(t, curV1, curV2);
        }

        private void ResetSimulation()
        {
            // Stopping first means Update leaves the buses alone once they are moved back to the
            // start.
            _isSimulating = false;
            _currentTime  = 0f;

            PlaceBothAtStart();

            // Hide CATCH-UP UI on reset
            if (catchUpLabel) catchUpLabel.text = "";
            SetCatchUpImage(false);

            // ApplyDefaults keeps the current valid inputs, so a reset returns the buses and the
            // UI to time zero without discarding the user's parameters.
            ApplyDefaults();
            RefreshIdlePreview();
        }

        // =======================================================
        // RESULT TEXT  (Two equations + final answers, TEXDraw)
        // =======================================================
        private void UpdateResultText()
        {
            // Everything here, including the problem statement and the displacement label, is
            // skipped when the first equation field is unassigned.
            if (!eq1ExplanationTxt) return;

            float num   = _a1 - _a2;
            float denum = _u2 - _u1;
            // The formula matches the one in RunSimulation, but the values are computed fresh from
            // the current fields on every edit, so the equations update before Simulate is
            // pressed.
            float t     = 2f * denum / num;
            float dist  = _u1 * t + 0.5f * _a1 * t * t;

            if (mathText)
                mathText.text =
                    MultiLangText.Process("দুইটি গাড়ির আদিবেগ যথাক্রমে " + _u1.ToString("F2") +
                             " ms<sup>-1</sup> এবং " + _u2.ToString("F2") +
                             " ms<sup>-1</sup>। গাড়ি দুইটির ত্বরণ যথাক্রমে " + _a1.ToString("F2") +
                             " ms<sup>-2</sup> এবং " + _a2.ToString("F2") +
                             " ms<sup>-2</sup>। গাড়ি দুটি একটি প্রতিযোগিতায় একই সরল পথে," +
                             " একই সময় এবং একই স্থানে চলছে। গাড়ি দুইটি কত সময়, অতিক্রান্ত পথ নির্ণয় এবং কত দূরত্ব অতিক্রম করবে।");

            // ===== Equation 1 =====  t = 2(u₂ - u₁) / (a₁ - a₂)
            eq1ExplanationTxt.text =
                @"\quad \Rightarrow \; " + @"\mathbf{t = \frac{2(u_2 - u_1)}{a_1 - a_2}} \\" +
                @"\quad \Rightarrow \; t = \frac{2(" + Tex(_u2, "F1") + @" - " + Tex(_u1, "F1") + @")}{" +
                                                              Tex(_a1, "F1") + @" - " + Tex(_a2, "F1") + "}";
            // Tex keeps the boxed answer readable when t is ±∞ or undefined.
            eq1ResultTxt.text =
                @"\quad  \; " + @"\boxed{t = " + Tex(t, "F2") + @"\ \text{s}}";

            // ===== Equation 2 =====  S = u₁·t + ½·a₁·t²
            eq2ExplanationTxt.text =
                @"\quad \Rightarrow \; " + @"\mathbf{S = u_1 t + \frac{1}{2} a_1 t^2} \\" +
                @"\quad \Rightarrow \; S = " + Tex(_u1, "F1") + @" \times " + Tex(t, "F2") +
                @" + \frac{1}{2} \times " + Tex(_a1, "F1") + @" \times " + Tex(t, "F2") + "^2";
            eq2ResultTxt.text =
                @"\quad \; "  + @"\boxed{S = " + Tex(dist, "F1") + @"\ \text{m}}";

            // The displacement label uses float.ToString directly, so non-finite values show
            // .NET's own text rather than the configured markers.
            displasmentLabel.text = "S = " + dist.ToString("F2") + "m";
        }

        // ---------- Visualization helpers ----------
        private float PhysicalToVisualX(float physS)
        {
            // Without a positive, finite catch-up distance there is no scale, so every position
            // falls back to the start.
            if (!IsFinite(physS) || !IsFinite(_catchDist) || _catchDist <= 0f)
                return visualStartX;
            // Mathf.Lerp clamps its fraction to 0–1, so a distance beyond _catchDist never moves a
            // bus past visualEndX.
            float normalizedProg = physS / _catchDist;
            return Mathf.Lerp(visualStartX, visualEndX, normalizedProg);
        }

        private void PlaceBothAtStart()
        {
            if (bus1Transform) bus1Transform.position = new Vector3(visualStartX, bus1VisualY, bus1Transform.position.z);
            if (bus2Transform) bus2Transform.position = new Vector3(visualStartX, bus2VisualY, bus2Transform.position.z);
        }

        // ---------- Input + slider helpers ----------
        private void SetInputAndSlider(TMP_InputField input, Slider slider, float value)
        {
            // A null input is allowed, which lets callers update only the slider.
            if (input) input.text = Plain(value, "F2");

            if (!slider) return;
            // Don't try to expand slider range for Infinity / NaN
            if (!IsFinite(value)) return;

            // The slider range only grows to fit a value and never shrinks; for example, entering
            // 150 on a 0–100 slider moves its max to 150.
            if (value > slider.maxValue) slider.maxValue = value;
            if (value < slider.minValue) slider.minValue = value;
            slider.value = value;
        }

        private static void SafeParse(string text, ref float target)
        {
            // The value is accepted only if it parses to a finite number.
            if (float.TryParse(text, out float parsed) && !float.IsNaN(parsed) && !float.IsInfinity(parsed))
                target = parsed;
        }

        private static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }

        private void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
        {
            // If either control is unassigned, neither side gets listeners.
            if (!slider || !input) return;

            slider.onValueChanged.AddListener(val =>
            {
                if (_suppressUI) return;
                onValueChange(val);
                // A focused input is not rewritten, so dragging the slider never replaces text the
                // user is still typing.
                if (!input.isFocused) input.text = Plain(val, "F2");
            });

            input.onValueChanged.AddListener(text =>
            {
                if (_suppressUI) return;
                // Partial text such as "-" or "" does not parse, so it is ignored until it forms a
                // number.
                if (float.TryParse(text, out float val) && !float.IsNaN(val) && !float.IsInfinity(val))
                {
                    onValueChange(val);
                    // The call passes a null input so the text being typed stays untouched, and it
                    // may widen the slider range to fit the typed value.
                    SetInputAndSlider(null, slider, val);
                }
            });

            input.onEndEdit.AddListener(text =>
            {
                if (_suppressUI) return;
                // When editing ends, valid text is reformatted to two decimals; invalid text is
                // left as typed.
                if (float.TryParse(text, out float val) && !float.IsNaN(val) && !float.IsInfinity(val))
                    input.text = val.ToString("F2");
            });
        }
    }
}
