/*
 * Simulates an object dropped from height h and finds the height x at which potential energy is n
 * times kinetic energy, or kinetic energy is n times potential energy. Paired slider and input
 * widgets write mass, height and ratio into shared fields, and each change calls RefreshUI to
 * rebuild the problem text and the TeX derivation. Play starts an Update-driven fall in which
 * ApplyHeight moves the ball, sets the bar targets and updates the readouts until the DOTween
 * result popup appears. Awake caches references, OnEnable resets, and Start wires the listeners
 * before applying the dropdown's mode.
 */
using System;
using DG.Tweening;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter4
{
    public class EnergyRatioFalling : MonoBehaviour
    {
        [Header("Scene — Ball & Track")]
        public GameObject ballObject;
        /// <summary>
        /// World Y of the ball at physical height 0 and at height h. ApplyHeight lerps between them
        /// by currentY/h, so the on-screen travel does not depend on h. For example, h = 20 and y =
        /// 10 give Y = 0.9.
        /// </summary>
        public float groundY = -1.6f;
        public float topY = 3.4f;

        [Header("UI — Energy Bars (Image, Image Type = Filled)")]
        [Tooltip("Fill Method / Fill Origin / Rotation যা ইন্সপেক্টরে সেট করা আছে সেটাই থাকবে")]
        public Image peBar;
        public Image keBar;
        /// <summary>
        /// Time constant in seconds for the exponential bar smoothing in SmoothFills. A value of
        /// zero or less makes SetFill write fillAmount directly.
        /// </summary>
        public float fillSmooth = 0.08f;

        [Header("UI — Mode")]
        public TMP_Dropdown modeDropdown;

        [Header("UI — Relation Buttons")]
        public Button relationPeButton;
        public Button relationKeButton;
        /// <summary>
        /// Colour given to the Image of whichever relation button matches _peIsMultiple; the other
        /// button gets the off colour.
        /// </summary>
        public Color relationOnColor = new Color(0.16f, 0.8f, 0.76f, 1f);
        public Color relationOffColor = new Color(0.1f, 0.16f, 0.24f, 1f);

        [Header("UI — Inputs")]
        public TMP_InputField inputM;
        /// <summary>
        /// Ranges are set in Start, and typed values outside the range widen the slider rather than
        /// being clamped.
        /// </summary>
        public Slider sliderM;
        public TMP_InputField inputH;
        public Slider sliderH;
        public TMP_InputField inputN;
        public Slider sliderN;

        [Header("UI — Text Panels")]
        [SerializeField] private TextMeshProUGUI exampleLabel;   // প্রাথমিক ছক
        [SerializeField] private TextMeshProUGUI panelInfoTxt;   // উপাত্ত
        [SerializeField] private TEXDraw eq1ExplanationTxt;
        [SerializeField] private TEXDraw eq1ResultTxt;
        [SerializeField] private TEXDraw eq2ExplanationTxt;
        [SerializeField] private TEXDraw eq2ResultTxt;

        [Header("UI — Live Readouts")]
        [SerializeField] private TextMeshProUGUI heightLabel;
        [SerializeField] private TextMeshProUGUI peLabel;
        [SerializeField] private TextMeshProUGUI keLabel;

        [Header("UI — Result Popup (DOTween)")]
        [SerializeField] private Image resultPanel; // CanvasGroup দিয়ে fade হবে
        [SerializeField] private TextMeshProUGUI resultLabel;
        [SerializeField] private float popDuration = 0.35f;
        [SerializeField] private float popStartScale = 0.6f;
        [SerializeField] private Ease popEase = Ease.OutBack;

        [Header("UI — Buttons")]
        public Button playButton;
        public Button resetButton;

        [Header("Simulation")]
        public float animationDuration = 2.2f;

        private const float G = 9.8f;

        // shared values ALWAYS in SI
        private float _m;
        /// <summary>
        /// Drop height in metres, and the upper clamp for both the current height and the target.
        /// </summary>
        private float _h;
        private float _n;
        /// <summary>
        /// Height x where the chosen energy relation holds, always clamped to [0, _h].
        /// </summary>
        private float _targetX;
        /// <summary>
        /// Current physical height of the ball, written only by ApplyHeight.
        /// </summary>
        private float _currentY;
        private float _simDuration;
        private float _currentTime;
        /// <summary>
        /// Gates the animation step in Update and stops RefreshUI from rewriting the panels
        /// mid-run.
        /// </summary>
        private bool _isSimulating;
        /// <summary>
        /// Makes the popup fire once per run, even if Update reaches t = 1 again.
        /// </summary>
        private bool _resultShown;
        /// <summary>
        /// True means Ep = n·Ek, false means Ek = n·Ep.
        /// </summary>
        private bool _peIsMultiple = true;   // মোড অনুযায়ী রিসেট হয়

        // Scene refs
        private Transform _ballTr;
        /// <summary>
        /// Last height printed to heightLabel. MinValue forces the next ApplyHeight call to print.
        /// </summary>
        private float _lastDispH = float.MinValue;
        /// <summary>
        /// Starts at -1 so the first OnModeChanged call, even for mode 0, is not skipped by its
        /// guard.
        /// </summary>
        private int _activeMode = -1;

        // smoothing targets
        private float _peFillTarget;
        private float _keFillTarget;

        // Result popup refs
        private CanvasGroup _resCg;
        private RectTransform _resRt;
        private Sequence _resSeq;

        /// <summary>
        /// Runs before OnEnable's reset, so the ball transform, the Filled bars and the hidden
        /// popup exist when ResetSimulation first touches them.
        /// </summary>
        private void Awake()
        {
            if (ballObject != null) _ballTr = ballObject.transform;
            PrepareFillImage(peBar);
            PrepareFillImage(keBar);
            CacheResultPanel();
        }

        /// <summary>
        /// On the first enable this runs before Start, while _m, _h and _n are still zero, so every
        /// height clamps to zero until a mode is applied.
        /// </summary>
        private void OnEnable()
        {
            ResetSimulation();
        }

        private void OnDisable()
        {
            _resSeq?.Kill();
        }

        // ============================================================
        //  INIT
        // ============================================================
        private void Start()
        {
            playButton?.onClick.AddListener(RunSimulation);
            resetButton?.onClick.AddListener(ResetSimulation);
            modeDropdown?.onValueChanged.AddListener(OnModeChanged);
            relationPeButton?.onClick.AddListener(() => SetRelation(true));
            relationKeButton?.onClick.AddListener(() => SetRelation(false));

            // PLAY/RESET button-এর fancy DOTween press feedback লাগানো
            ButtonFX.Attach(playButton);
            ButtonFX.Attach(resetButton);

            SetupSliderRange(sliderM, 0f, 50f);
            SetupSliderRange(sliderH, 1f, 200f);
            SetupSliderRange(sliderN, 0.1f, 10f);

            // Each callback stores its value and refreshes the text. h is floored at 0.1 and n at
            // 0.01, which keeps n+1 and the y/h fraction well defined; m is stored as given.
            SetupBidirectional(inputM, sliderM, v => { _m = v; RefreshUI(); });
            SetupBidirectional(inputH, sliderH, v => { _h = Mathf.Max(v, 0.1f); RefreshUI(); });
            SetupBidirectional(inputN, sliderN, v => { _n = Mathf.Max(v, 0.01f); RefreshUI(); });

            // Loads the preset values into the fields and widgets for the dropdown's current
            // selection, then resets.
            OnModeChanged(modeDropdown != null ? modeDropdown.value : 0);
        }

        // ============================================================
        //  UPDATE
        // ============================================================
        private void Update()
        {
            // Smoothing runs every frame, so the bars keep easing toward their targets even when
            // no run is active.
            SmoothFills();
            if (!_isSimulating) return;

            _currentTime += Time.deltaTime;
            // Clamp01 makes the last frame land exactly on t = 1 even if deltaTime overshoots.
            float t = Mathf.Clamp01(_currentTime / _simDuration);
            // ease-in quad
            float eased = t * t;
            // Height is h − (h − x)·t², so the ball starts slowly and speeds up. For example, h =
            // 20, x = 13.333 and t = 0.5 give 20 − 6.667·0.25 = 18.333 m.
            ApplyHeight(_h - (_h - _targetX) * eased);

            if (t >= 1f)
            {
                _isSimulating = false;
                // Snaps to exactly x so the final readouts match the boxed answer.
                ApplyHeight(_targetX);
                if (!_resultShown)
                {
                    _resultShown = true;
                    if (resultLabel) resultLabel.text = "x = " + Num(_targetX) + " m";
                    PopResult();
                }
            }
        }

        // ============================================================
        //  RESULT POPUP ANIMATION (DOTween)
        // ============================================================
        private void CacheResultPanel()
        {
            // Adds a CanvasGroup when the panel has none, so alpha and raycast blocking can be
            // driven from code.
            if (!resultPanel) return;
            _resRt = resultPanel.rectTransform;
            _resCg = resultPanel.GetComponent<CanvasGroup>();
            if (!_resCg) _resCg = resultPanel.gameObject.AddComponent<CanvasGroup>();
            HideResultInstant();
        }

        private void HideResultInstant()
        {
            // Kills a running pop sequence so it cannot fade the panel back in after it has been
            // hidden.
            _resSeq?.Kill(); _resSeq = null;
            if (!_resCg) return;
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = false;
            _resRt.localScale = Vector3.one * popStartScale;
        }

        private void PopResult()
        {
            if (!_resCg) return;
            _resSeq?.Kill();
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = true;
            // Restarts from the shrunken, transparent state so every pop plays in full.
            _resRt.localScale = Vector3.one * popStartScale;

            // Scale and fade start together, with the fade taking 60% of the scale time (0.35 s
            // gives 0.21 s). SetUpdate(true) uses unscaled time, and SetLink ties the tween's
            // lifetime to this GameObject.
            _resSeq = DOTween.Sequence()
                .Append(_resRt.DOScale(1f, popDuration).SetEase(popEase))
                .Join(_resCg.DOFade(1f, popDuration * 0.6f).SetEase(Ease.OutQuad))
                .SetUpdate(true)
                .SetLink(gameObject);
        }

        // ============================================================
        //  MODE / RELATION
        // ============================================================
        private void OnModeChanged(int mode)
        {
            // Re-selecting the active mode does nothing, so it does not wipe values the user has
            // typed.
            if (_activeMode == mode) return;
            _activeMode = mode;
            switch (mode)
            {
                // Each preset gives mass, height, n and relation. Mode 0 yields x = 2·20/3 =
                // 13.333 m, and mode 1 yields (1/3)·50/(4/3) = 12.5 m.
                case 0: SetModeDefaults(2f, 20f, 2f, true); break;          // Ep = 2·Ek
                case 1: SetModeDefaults(2f, 50f, 1f / 3f, true); break;     // Ep = (1/3)·Ek
                // Kinetic-multiple presets use x = h/(n+1). Mode 2 gives 40/5 = 8 m, and mode 3
                // gives 30/1.5 = 20 m.
                case 2: SetModeDefaults(1f, 40f, 4f, false); break;         // Ek = 4·Ep
                case 3: SetModeDefaults(1f, 30f, 0.5f, false); break;       // Ek = 0.5·Ep
                default: SetModeDefaults(2f, 25f, 1f, true); break;         // Ep = Ek
            }
            // SetModeDefaults writes the widgets silently, so the reset here is what recomputes
            // the target and the text.
            ResetSimulation();
        }

        private void SetRelation(bool peIsMultiple)
        {
            // Ignores a click on the relation that is already active.
            if (_peIsMultiple == peIsMultiple) return;
            _peIsMultiple = peIsMultiple;
            PaintRelationButtons();
            ResetSimulation();
        }

        private void PaintRelationButtons()
        {
            PaintButton(relationPeButton, _peIsMultiple);
            PaintButton(relationKeButton, !_peIsMultiple);
        }

        private void PaintButton(Button b, bool on)
        {
            if (!b) return;
            var img = b.GetComponent<Image>();
            if (img) img.color = on ? relationOnColor : relationOffColor;
        }

        // ============================================================
        //  PHYSICS
        // ============================================================
        private float ComputeTarget()
        {
            // With n ≤ 0 there is no valid split, so the target falls to ground level.
            if (_n <= 0f) return 0f;
            // Ep = n·Ek → x = n·h/(n+1) ; Ek = n·Ep → x = h/(n+1)
            return _peIsMultiple ? (_n * _h / (_n + 1f)) : (_h / (_n + 1f));
        }

        private void RunSimulation()
        {
            // The run duration is floored at 0.4 s so the fall never finishes almost instantly.
            _targetX = Mathf.Clamp(ComputeTarget(), 0f, _h);
            _simDuration = Mathf.Max(animationDuration, 0.4f);
            ApplyHeight(_h);         // always start from top
            SnapFills();             // fresh bars, every run animates from scratch
            _currentTime = 0f;
            // Forces the height label to print on the first frame of the run.
            _lastDispH = float.MinValue;
            _resultShown = false;
            _isSimulating = true;
            if (resultLabel) resultLabel.text = string.Empty;
            HideResultInstant();   // start the run hidden so the pop-animation shows
        }

        /// <summary>
        /// Stops any run, recomputes the target, puts the ball back at the top, snaps the bars,
        /// hides the popup and rebuilds the text. It follows every mode or relation change.
        /// </summary>
        private void ResetSimulation()
        {
            _isSimulating = false;
            _currentTime = 0f;
            _resultShown = false;
            _targetX = Mathf.Clamp(ComputeTarget(), 0f, _h);
            ApplyHeight(_h);
            SnapFills();
            if (resultLabel) resultLabel.text = string.Empty;
            HideResultInstant();
            RefreshUI();
        }

        /// <summary>
        /// Ep = m·g·y and Ek = m·g·(h−y), so their sum is always m·g·h. For example, m = 2, h = 20
        /// and y = 5 give Ep = 98 J, Ek = 294 J and fraction 0.25, so the bars target 0.25 and
        /// 0.75.
        /// </summary>
        private void ApplyHeight(float y)
        {
            _currentY = Mathf.Clamp(y, 0f, _h);
            float pe = _m * G * _currentY;
            float ke = _m * G * (_h - _currentY);
            // Guards the division when h is near zero.
            float total = _h > 0.0001f ? _currentY / _h : 0f;

            if (_ballTr)
            {
                var p = _ballTr.position;
                _ballTr.position = new Vector3(p.x, Mathf.Lerp(groundY, topY, total), p.z);
            }

            SetFill(total, 1f - total);

            // Only update text when the 0.01 m value changes
            float dispH = Mathf.Round(_currentY * 100f) / 100f;
            // A threshold of half a centimetre means only a changed rounded value rewrites the
            // label.
            if (Mathf.Abs(dispH - _lastDispH) > 0.005f)
            {
                _lastDispH = dispH;
                if (heightLabel) heightLabel.text = "h = " + Num(dispH) + " m";
            }
            if (peLabel) peLabel.text = "E<sub>p</sub> = " + Num2(pe) + " J";
            if (keLabel) keLabel.text = "E<sub>k</sub> = " + Num2(ke) + " J";
        }

        // ============================================================
        //  BARS  (Image Type = Filled, fillAmount 0..1)
        // ============================================================
        private void PrepareFillImage(Image img)
        {
            // Forces the Filled type and an empty bar.
            if (!img) return;
            if (img.type != Image.Type.Filled) img.type = Image.Type.Filled;
            // NOTE: Fill Method / Origin / Rotation are taken from the inspector as-is
            img.fillAmount = 0f;
        }

        /// <summary>
        /// Only stores targets while smoothing is on; SmoothFills or SnapFills then moves the bars.
        /// </summary>
        private void SetFill(float peFrac, float keFrac)
        {
            _peFillTarget = Mathf.Clamp01(peFrac);
            _keFillTarget = Mathf.Clamp01(keFrac);
            if (fillSmooth <= 0f)
            {
                if (peBar) peBar.fillAmount = _peFillTarget;
                if (keBar) keBar.fillAmount = _keFillTarget;
            }
        }

        private void SmoothFills()
        {
            if (fillSmooth <= 0f) return;
            // The factor 1 − e^(−dt/τ) keeps the smoothing independent of frame rate. With dt =
            // 0.016 and τ = 0.08 it is about 0.181 per frame.
            float lerp = 1f - Mathf.Exp(-Time.deltaTime / Mathf.Max(fillSmooth, 0.0001f));
            if (peBar) peBar.fillAmount = Mathf.Lerp(peBar.fillAmount, _peFillTarget, lerp);
            if (keBar) keBar.fillAmount = Mathf.Lerp(keBar.fillAmount, _keFillTarget, lerp);
        }

        /// <summary>
        /// Jumps the bars to the targets that ApplyHeight has just set, so a reset or a new run
        /// does not animate from the previous run's fill.
        /// </summary>
        private void SnapFills()
        {
            if (peBar) peBar.fillAmount = _peFillTarget;
            if (keBar) keBar.fillAmount = _keFillTarget;
        }

        // ============================================================
        //  TEXT
        // ============================================================
        private void RefreshUI()
        {
            // The problem sentence and button colours always update, but the data and derivation
            // panels are left alone during a run or when the panels are not assigned.
            UpdateExampleLabel();
            PaintRelationButtons();
            if (_isSimulating || panelInfoTxt == null || eq1ExplanationTxt == null) return;

            // The same clamped target the simulation uses, so the boxed answer matches the final
            // ball height.
            float xMeters = Mathf.Clamp(ComputeTarget(), 0f, _h);

            // Values are wrapped in TeX colour tags so the substituted numbers stand out in the
            // equation.
            string vh = Var(ColH, _h);               // উচ্চতা
            string vn = Var(ColN, _n);               // গুণিতক

            // ---- উপাত্ত ----
            panelInfoTxt.text = Utilities.TextRenderSystem.MultiLangText.Process(
                "ভর m = " + Num(_m) + " kg \n" +
                "উচ্চতা h = " + Num(_h) + " m \n" +
                (_peIsMultiple ? "বিভব শক্তি = " + Num(_n) + " × গতিশক্তি \n"
                               : "গতিশক্তি = " + Num(_n) + " × বিভব শক্তি \n") +
                "অভিকর্ষজ ত্বরণ g = 9.8 ms<sup>-2</sup> \n" +
                "নির্ণেয় উচ্চতা x = ?");

            // ---- ধাপ ১ ও ২ mode অনুযায়ী ----
            if (_peIsMultiple)
            {
                // Symbolic derivation that cancels mg from both sides and isolates x; eq2 then
                // substitutes the actual values.
                eq1ExplanationTxt.text =
                    "\\quad E_p = n \\cdot E_k \\\\" +
                    "\\quad mgx = n \\cdot mg(h-x)  \\\\" +
                    "\\quad \\Rightarrow x = n(h-x) \\\\" +
                    "\\quad \\Rightarrow x(1+n) = nh \\\\" +
                    "\\quad \\therefore x = \\frac{nh}{n+1}";

                eq2ExplanationTxt.text = "\\quad x = \\frac{" + vn + " \\times " + vh + "}{" + vn + " + 1}";
                eq2ResultTxt.text = "\\quad \\therefore \\boxed{x = " + Num(xMeters) + "\\ \\text{m}}";
            }
            else
            {
                eq1ExplanationTxt.text =
                    "\\quad E_k = n \\cdot E_p \\\\" +
                    "\\quad \\Rightarrow mg(h-x) = n \\cdot mgx \\\\" +
                    "\\quad \\Rightarrow h - x = nx \\\\" +
                    "\\quad \\Rightarrow h = x(n+1) \\\\" +
                    "\\quad \\therefore x = \\frac{h}{n+1}";

                eq2ExplanationTxt.text = "\\quad x = \\frac{" + vh + "}{" + vn + " + 1}";
                eq2ResultTxt.text = "\\quad \\therefore \\boxed{x = " + Num(xMeters) + "\\ \\text{m}}";
            }

            // ---- Scene readouts (idle: show current-state values) ----
            if (heightLabel) heightLabel.text = "h = " + Num(_currentY) + " m";
            if (peLabel) peLabel.text = "E<sub>p</sub> = " + Num2(_m * G * _currentY) + " J";
            if (keLabel) keLabel.text = "E<sub>k</sub> = " + Num2(_m * G * (_h - _currentY)) + " J";
        }

        private void UpdateExampleLabel()
        {
            if (!exampleLabel) return;
            // Picks the ratio phrase for the question text from the current n.
            string rw = RatioWord(_n);
            exampleLabel.text = Utilities.TextRenderSystem.MultiLangText.Process(_peIsMultiple
                ? Num(_m) + " kg ভরের একটি বস্তুকে " + Num(_h) + " m উচ্চতা থেকে ছেড়ে দিলে ভূ-পৃষ্ঠ থেকে কত উচ্চতায় বিভব শক্তি গতিশক্তির " + rw + " হবে?"
                : Num(_m) + " kg ভরের একটি বস্তুকে " + Num(_h) + " m উচ্চতা থেকে ছেড়ে দিলে ভূ-পৃষ্ঠ থেকে কত উচ্চতায় গতিশক্তি বিভব শক্তির " + rw + " হবে?");
        }

        /// <summary>
        /// Returns a fixed word for n near 0.5, 1/3, 0.25, 1, 2, 3 or 4, and otherwise the number
        /// plus a suffix. The 1/3 case uses a wider tolerance, so a typed 0.33 (off by 0.0033)
        /// still matches.
        /// </summary>
        private static string RatioWord(float n)
        {
            if (Mathf.Abs(n - 0.5f) < 0.001f) return "অর্ধেক";
            if (Mathf.Abs(n - 1f / 3f) < 0.005f) return "এক-তৃতীয়াংশ";
            if (Mathf.Abs(n - 0.25f) < 0.001f) return "এক-চতুর্থাংশ";
            if (Mathf.Abs(n - 1f) < 0.001f) return "সমান";
            if (Mathf.Abs(n - 2f) < 0.001f) return "দ্বিগুণ";
            if (Mathf.Abs(n - 3f) < 0.001f) return "তিনগুণ";
            if (Mathf.Abs(n - 4f) < 0.001f) return "চারগুণ";
            return Num(n) + " গুণ";
        }

        // ============================================================
        //  FORMAT (TexDraw syntax)
        // ============================================================
        private const string ColM = "FF6B6B";
        /// <summary>
        /// Hex colours handed to Var for height and ratio values in the TeX equations.
        /// </summary>
        private const string ColH = "4ECDC4";
        private const string ColN = "FFA24C";
        private const string ColResult = "FFA500";

        /// <summary>
        /// Up to three decimals with trailing zeros dropped: 13.3333 becomes "13.333" and 2 becomes
        /// "2". ToString without a culture uses the current culture's decimal separator.
        /// </summary>
        private static string Num(float val) { return val.ToString("0.###"); }
        /// <summary>
        /// Always two decimals, used for the energy readouts in joules.
        /// </summary>
        private static string Num2(float val) { return val.ToString("0.00"); }

        private static string Var(string hex, float val)
        {
            return "\\color{" + hex + "}{" + val.ToString("0.###") + "}";
        }

        // ============================================================
        //  UI GLUE (Slider <-> InputField)
        // ============================================================
        private static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }

        /// <summary>
        /// A slider change runs the callback and mirrors the text. A typed value widens the
        /// slider's range if needed, moves the slider silently and runs the callback. Ending the
        /// edit reformats the text.
        /// </summary>
        private static void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
        {
            if (!slider || !input) return;

            slider.onValueChanged.AddListener(val =>
            {
                onValueChange(val);
                // Leaves the text untouched while the field has focus, so the slider does not
                // overwrite what the user is typing.
                if (!input.isFocused) input.SetTextWithoutNotify(val.ToString("0.###"));
            });

            input.onValueChanged.AddListener(text =>
            {
                // Partial input that does not parse, such as an empty string or a lone minus sign,
                // is ignored until it becomes a number.
                if (!float.TryParse(text, out float val)) return;
                if (val > slider.maxValue) slider.maxValue = val;
                if (val < slider.minValue) slider.minValue = val;
                // Setting the slider without notify stops its listener from running the callback a
                // second time and reformatting the field mid-typing.
                slider.SetValueWithoutNotify(val);
                onValueChange(val);
            });

            // ইনপুট Enter/ফোকাস ছাড়লেই format ঠিক করে দেখায়; typing-এর সময় শুধু mid-input থাকে
            input.onEndEdit.AddListener(text =>
            {
                if (float.TryParse(text, out float val))
                    input.SetTextWithoutNotify(val.ToString("0.###"));
            });
        }

        /// <summary>
        /// Writes the fields directly and the widgets without notify, so no callbacks or resets
        /// fire here; the caller must reset afterwards.
        /// </summary>
        private void SetModeDefaults(float m, float h, float n, bool peIsMultiple)
        {
            _m = m; _h = h; _n = n; _peIsMultiple = peIsMultiple;
            SetSafeUI(inputM, sliderM, m);
            SetSafeUI(inputH, sliderH, h);
            SetSafeUI(inputN, sliderN, n);
            PaintRelationButtons();
        }

        private static void SetSafeUI(TMP_InputField input, Slider slider, float value)
        {
            if (slider)
            {
                // Widens the slider range instead of clamping, so the preset value is kept
                // exactly.
                if (value > slider.maxValue) slider.maxValue = value;
                if (value < slider.minValue) slider.minValue = value;
                slider.SetValueWithoutNotify(value);
            }
            input?.SetTextWithoutNotify(value.ToString("0.###"));
        }
    }
}
