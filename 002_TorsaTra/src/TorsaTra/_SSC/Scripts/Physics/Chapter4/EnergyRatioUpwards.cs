/*
 * Animates a ball thrown straight up and reports the height x at which potential energy is n times
 * kinetic energy, or kinetic energy is n times potential energy. Start connects sliders, input
 * fields, the mode dropdown and the relation buttons so that each change lands in _m, _u or _n and
 * calls RefreshUI, which rebuilds the question text and the TeX derivation. RunSimulation and
 * ResetSimulation both compute the apex height, the clamped target and the physical time to reach
 * it. Update then moves the ball along x = ut − ½gt², and ApplyHeight turns each height into a
 * ball position, bar fills and energy readouts. When a run ends, the target appears in a popup
 * animated with DOTween.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TexDrawLib;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Scripts.Physics.Chapter4
{
    public class EnergyRatioUpwards : MonoBehaviour
    {
        /// <summary>
        /// Gravitational acceleration in m/s², used by every formula here; it matches the 9.8
        /// written literally into the TeX and panel text.
        /// </summary>
        private const float G = 9.8f;

        private const string ColM      = "FF6B6B";
        private const string ColU      = "4ECDC4";
        private const string ColN      = "FFA24C";   // amber — matches the n readout text
        private const string ColResult = "FFA500";

        [Header("Scene — Ball & Track")]
        public GameObject ballObject;

        [Header("UI — Energy Bars (Image, Image Type = Filled)")]
        [Tooltip("Fill Method / Fill Origin / Rotation যা ইন্সপেক্টরে সেট করা আছে সেটাই থাকবে")]
        public Image peBar;
        public Image keBar;

        [Header("UI — Mode")]
        public TMP_Dropdown modeDropdown;

        [Header("UI — Relation Buttons")]
        public Button relationPeButton;
        public Button relationKeButton;

        [Header("UI — Inputs")]
        public TMP_InputField inputM;
        public Slider         sliderM;
        public TMP_InputField inputU;
        public Slider         sliderU;
        public TMP_InputField inputN;
        public Slider         sliderN;

        [Header("UI — Text Panels")]
        [SerializeField] private TextMeshProUGUI exampleLabel;
        [SerializeField] private TextMeshProUGUI panelInfoTxt;
        [SerializeField] private TEXDraw eq1ExplanationTxt;
        [SerializeField] private TEXDraw eq1ResultTxt;
        [SerializeField] private TEXDraw eq2ExplanationTxt;
        [SerializeField] private TEXDraw eq2ResultTxt;

        [Header("UI — Live Readouts")]
        [SerializeField] private TextMeshProUGUI heightLabel;
        [SerializeField] private TextMeshProUGUI peLabel;
        [SerializeField] private TextMeshProUGUI keLabel;

        [Header("UI — Result Popup (DOTween)")]
        [SerializeField] private Image           resultPanel;
        [SerializeField] private TextMeshProUGUI resultLabel;
        [SerializeField] private float popDuration  = 0.35f;
        [SerializeField] private float popStartScale = 0.6f;
        [SerializeField] private Ease  popEase       = Ease.OutBack;

        [Header("UI — Buttons")]
        public Button playButton;
        public Button resetButton;

        [Header("Settings")]
        public float groundY = -1.6f;
        public float topY    = 3.4f;
        public float animationDuration = 2.2f;

        /// <summary>
        /// Time constant in seconds for easing the bar fills toward their targets; zero or less
        /// makes SetFill write the fills directly and turns SmoothFills off.
        /// </summary>
        public float fillSmooth = 0.08f;
        public Color relationOnColor  = new Color(0.16f, 0.8f, 0.76f, 1f);
        public Color relationOffColor = new Color(0.1f, 0.16f, 0.24f, 1f);

        private float _m;
        private float _u;
        private float _n;
        private bool  _peIsMultiple = true;   // true: E_p = (n)*E_k ; false: E_k = (n)*E_p

        /// <summary>
        /// Set by RunSimulation and ResetSimulation. _targetX always lies within [0, _maxH], and
        /// _timeToTarget is the physical flight time in seconds to reach it, not the on-screen
        /// duration.
        /// </summary>
        private float _maxH;
        private float _targetX;
        private float _timeToTarget;
        private float _currentY;
        /// <summary>
        /// Last height written to heightLabel; starting at float.MinValue makes sure the first
        /// ApplyHeight after a run writes the label.
        /// </summary>
        private float _lastDispH = float.MinValue;

        private float _simDuration;
        private float _currentTime;
        private bool  _isSimulating;
        private bool  _resultShown;

        private Transform _ballTr;

        /// <summary>
        /// Set by SetFill; SmoothFills eases the bars toward these values each frame.
        /// </summary>
        private float _peFillTarget;
        private float _keFillTarget;

        /// <summary>
        /// Starts at -1 so the first OnModeChanged call from Start always applies its preset, even
        /// when the dropdown value is 0.
        /// </summary>
        private int _activeMode = -1;

        /// <summary>
        /// Cached by CacheResultPanel; _resSeq holds the running pop sequence so that a new pop or
        /// a hide can kill it first.
        /// </summary>
        private CanvasGroup      _resCg;
        private RectTransform    _resRt;
        private Sequence         _resSeq;


        /// <summary>
        /// The bars are switched to Filled and emptied before any height is applied, and the popup
        /// is hidden from the first frame.
        /// </summary>
        private void Awake()
        {
            if (ballObject != null)
            {
                _ballTr = ballObject.transform;
            }
            PrepareFillImage(peBar);
            PrepareFillImage(keBar);
            CacheResultPanel();
        }

        /// <summary>
        /// On first enable Unity runs this before Start, so _u, _n and _m are still zero and the
        /// reset gives zero height and zero energies until Start applies the mode preset.
        /// </summary>
        private void OnEnable() => ResetSimulation();

        /// <summary>
        /// Stops a popup animation that is still running when the component is disabled.
        /// </summary>
        private void OnDisable()
        {
            _resSeq?.Kill();
        }

        /// <summary>
        /// Order matters here: slider ranges are set before the inputs are linked, and the mode
        /// preset comes last so its values fill the controls and trigger a full reset.
        /// </summary>
        private void Start()
        {
            playButton?.onClick.AddListener(RunSimulation);
            resetButton?.onClick.AddListener(ResetSimulation);
            modeDropdown?.onValueChanged.AddListener(OnModeChanged);

            relationPeButton?.onClick.AddListener(() => SetRelation(true));
            relationKeButton?.onClick.AddListener(() => SetRelation(false));

            SetupSliderRange(sliderM, 0f, 50f);
            SetupSliderRange(sliderU, 1f, 200f);
            SetupSliderRange(sliderN, 0.1f, 10f);

            // Keeping u at least 0.1 keeps MaxHeight above zero. Keeping n at least 0.01 means
            // ComputeTarget never reaches its zero guard. m may be zero, which only zeroes the
            // energy readouts, because no height depends on mass.
            SetupBidirectional(inputM, sliderM, val => { _m = val; RefreshUI(); });
            SetupBidirectional(inputU, sliderU, val => { _u = Mathf.Max(val, 0.1f); RefreshUI(); });
            SetupBidirectional(inputN, sliderN, val => { _n = Mathf.Max(val, 0.01f); RefreshUI(); });

            OnModeChanged(modeDropdown != null ? modeDropdown.value : 0);
        }

        /// <summary>
        /// The bars are smoothed every frame, even when no run is active, so fills keep settling
        /// after a reset or a slider change.
        /// </summary>
        private void Update()
        {
            SmoothFills();

            if (!_isSimulating) return;

            _currentTime += Time.deltaTime;
            // Real elapsed time is scaled onto the physical flight time, so every run lasts
            // _simDuration on screen whatever u is. Example: with u = 49 and a target of about
            // 81.667 m, _timeToTarget ≈ 2.113 s, so halfway through a 2.2 s animation tSec ≈ 1.057
            // s.
            var t01  = Mathf.Clamp01(_currentTime / _simDuration);
            var tSec = t01 * _timeToTarget;

            ApplyHeight(_u * tSec - 0.5f * G * tSec * tSec);

            // On the last frame the height snaps to _targetX, so float error in the kinematic
            // formula cannot leave the ball short of the target. _resultShown stops the popup from
            // firing twice.
            if (t01 >= 1f)
            {
                _isSimulating = false;
                ApplyHeight(_targetX);
                if (!_resultShown)
                {
                    _resultShown = true;
                    if (resultLabel)
                        resultLabel.text = "x = " + Num(_targetX) + " m";
                    PopResult();
                }
            }
        }

        /// <summary>
        /// A CanvasGroup is added when missing, because the fade and the raycast blocking go
        /// through it; the panel starts hidden.
        /// </summary>
        private void CacheResultPanel()
        {
            if (!resultPanel) return;
            _resRt = resultPanel.rectTransform;
            _resCg = resultPanel.GetComponent<CanvasGroup>();
            if (!_resCg) _resCg = resultPanel.gameObject.AddComponent<CanvasGroup>();
            HideResultInstant();
        }

        /// <summary>
        /// The hidden state is the same state PopResult animates from: transparent, not catching
        /// clicks, and shrunk to popStartScale.
        /// </summary>
        private void HideResultInstant()
        {
            _resSeq?.Kill();
            _resSeq = null;
            if (!_resCg) return;
            _resCg.alpha          = 0f;
            _resCg.blocksRaycasts = false;
            _resRt.localScale     = Vector3.one * popStartScale;
        }

        /// <summary>
        /// The previous sequence is killed before the popup restarts from transparent and shrunk,
        /// so repeated calls never stack tweens.
        /// </summary>
        private void PopResult()
        {
            if (!_resCg) return;
            _resSeq?.Kill();
            _resCg.alpha          = 0f;
            _resCg.blocksRaycasts = true;                
            _resRt.localScale     = Vector3.one * popStartScale;
            // Scale and fade run together, with the fade ending at 60% of popDuration.
            // SetUpdate(true) runs the sequence on unscaled time, and SetLink ties the tween's
            // life to this GameObject.
            _resSeq = DOTween.Sequence()
                .Append(_resRt.DOScale(1f, popDuration).SetEase(popEase))
                .Join(_resCg.DOFade(1f, popDuration * 0.6f).SetEase(Ease.OutQuad))
                .SetUpdate(true)
                .SetLink(gameObject);
        }

        /// <summary>
        /// Modes 0 and 1 use the potential-is-multiple relation and modes 2 and 3 the kinetic one;
        /// any other index falls back to m = 1, u = 30, n = 1. Choosing the mode that is already
        /// active does nothing.
        /// </summary>
        private void OnModeChanged(int mode)
        {
            if (_activeMode == mode) return;
            _activeMode = mode;

            switch (mode)
            {
                case 0: SetModeDefaults(1f,  49f,  2f,    peIsMultiple: true);  break;
                case 1: SetModeDefaults(2f,  49f,  1f/3f, peIsMultiple: true);  break;
                case 2: SetModeDefaults(1f,  40f,  3f,    peIsMultiple: false); break;
                case 3: SetModeDefaults(2f,  40f,  1f/4f, peIsMultiple: false); break;
                default: SetModeDefaults(1f, 30f,  1f,    peIsMultiple: true);  break;
            }
            ResetSimulation();
        }

        /// <summary>
        /// Pressing the relation that is already active is ignored. Otherwise the buttons are
        /// repainted and the run is reset, because the target formula changes.
        /// </summary>
        private void SetRelation(bool peIsMultiple)
        {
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

        /// <summary>
        /// The state shows only through the button's Image tint; a button without an Image is left
        /// unchanged.
        /// </summary>
        private void PaintButton(Button b, bool on)
        {
            if (!b) return;
            var img = b.GetComponent<Image>();
            if (img) img.color = on ? relationOnColor : relationOffColor;
        }

        /// <summary>
        /// Apex height of a vertical throw, from ½mu² = mgH; for u = 49 it is 2401 / 19.6 = 122.5
        /// m.
        /// </summary>
        private float MaxHeight() => _u * _u / (2f * G);

        // ঊর্ধ্বমুখী: E_p = n*E_k হলে x = n u² / [2g(n+1)]; E_k = n*E_p হলে x = u² / [2g(n+1)]
        private float ComputeTarget()
        {
            // Worked example for mode 0 (u = 49, n = 2, potential is the multiple): 2 × 2401 /
            // (19.6 × 3) ≈ 81.667 m. With m = 1, potential energy there is 800.3 J, twice the
            // remaining kinetic energy of 400.2 J. Mode 2 (u = 40, n = 3, kinetic is the multiple)
            // gives 1600 / 78.4 ≈ 20.408 m.
            if (_n <= 0f) return 0f;
            return _peIsMultiple
                ? _n * _u * _u / (2f * G * (_n + 1f))
                : _u * _u / (2f * G * (_n + 1f));
        }

        private float TimeToHeight(float x)
        {
            // Solves x = ut − ½gt² for t and keeps the smaller root, the time on the way up. With
            // u = 49 and x ≈ 81.667 the discriminant is about 800.3, so t ≈ (49 − 28.29) / 9.8 ≈
            // 2.113 s. When x is at or beyond the apex the discriminant is not positive, and the
            // apex time u / g is returned.
            var disc = _u * _u - 2f * G * x;
            return disc <= 0f ? _u / G : (_u - Mathf.Sqrt(disc)) / G;
        }

        private void RunSimulation()
        {
            _maxH         = MaxHeight();
            // Clamping to the apex keeps the target reachable, so TimeToHeight always gets a
            // height the throw actually reaches.
            _targetX      = Mathf.Clamp(ComputeTarget(), 0f, _maxH);
            _timeToTarget = TimeToHeight(_targetX);
            // A floor of 0.4 s keeps the division in Update away from zero and keeps the motion
            // visible.
            _simDuration  = Mathf.Max(animationDuration, 0.4f);

            // The ball goes back to the ground and the bars snap to their new targets, so a run
            // never eases from where the previous one stopped; the popup stays hidden until this
            // run ends.
            ApplyHeight(0f);
            SnapFills();
            _currentTime  = 0f;
            _lastDispH    = float.MinValue;
            _resultShown  = false;
            _isSimulating = true;

            if (resultLabel) resultLabel.text = string.Empty;
            HideResultInstant();
        }

        /// <summary>
        /// Computes the same derived values as RunSimulation, but the ball stays on the ground, and
        /// RefreshUI rebuilds the text panels because no run is active now.
        /// </summary>
        private void ResetSimulation()
        {
            _isSimulating = false;
            _currentTime  = 0f;
            _resultShown  = false;

            _maxH         = MaxHeight();
            _targetX      = Mathf.Clamp(ComputeTarget(), 0f, _maxH);
            _timeToTarget = TimeToHeight(_targetX);

            ApplyHeight(0f);
            SnapFills();
            if (resultLabel) resultLabel.text = string.Empty;
            HideResultInstant();
            RefreshUI();
        }

        /// <summary>
        /// Ball position, bars and readouts all come from one clamped height. Kinetic energy is the
        /// launch energy minus potential energy, floored at zero so clamping cannot show a negative
        /// value.
        /// </summary>
        private void ApplyHeight(float y)
        {
            _maxH      = MaxHeight();
            _currentY  = Mathf.Clamp(y, 0f, _maxH);

            var ke = 0.5f * _m * _u * _u;
            var pe = _m * G * _currentY;
            var ke2 = Mathf.Max(ke - pe, 0f);

            // Potential over launch energy is mgy / ½mu² = y / H, so this one fraction is both the
            // ball's share of the screen travel between groundY and topY and the potential bar
            // fill; the kinetic bar takes the rest. Example: y = 81.667 and H = 122.5 give 0.667
            // and 0.333. The apex always maps to topY, whatever u is.
            var frac = _maxH > 0.0001f ? _currentY / _maxH : 0f;
            if (_ballTr)
            {
                var p = _ballTr.position;
                // এই ব্লকে বল নিক্ষিপ্ত হয় উর্ধ্বে
                _ballTr.position = new Vector3(p.x, Mathf.Lerp(groundY, topY, frac), p.z);
            }

            SetFill(frac, 1f - frac);

            // The height label is rewritten only when the value rounded to centimetres changes by
            // more than 0.005, which avoids rebuilding text every frame while the ball barely
            // moves near the top. The energy labels update on every call.
            var rounded = Mathf.Round(_currentY * 100f) / 100f;
            if (Mathf.Abs(rounded - _lastDispH) > 0.005f)
            {
                _lastDispH = rounded;
                if (heightLabel) heightLabel.text = "x = " + Num(rounded) + " m";
            }
            if (peLabel) peLabel.text = "E<sub>p</sub> = " + Num2(pe)  + " J";
            if (keLabel) keLabel.text = "E<sub>k</sub> = " + Num2(ke2) + " J";
        }


        /// <summary>
        /// Forcing the Filled type makes fillAmount take effect, while the fill method and origin
        /// set in the inspector stay as they are.
        /// </summary>
        private void PrepareFillImage(Image img)
        {
            if (!img) return;
            if (img.type != Image.Type.Filled) img.type = Image.Type.Filled;
            img.fillAmount = 0f;
        }

        private void SetFill(float peFrac, float keFrac)
        {
            _peFillTarget = Mathf.Clamp01(peFrac);
            _keFillTarget = Mathf.Clamp01(keFrac);

            // With smoothing on, only the targets are stored and SmoothFills moves the bars; with
            // smoothing off, the bars jump now.
            if (fillSmooth > 0f)
                return;

            if (peBar) peBar.fillAmount = _peFillTarget;
            if (keBar) keBar.fillAmount = _keFillTarget;
        }

        private void SmoothFills()
        {
            if (fillSmooth <= 0f) return;
            // This easing factor does not depend on frame rate. With a 16 ms frame and fillSmooth
            // = 0.08, k = 1 − e^−0.2 ≈ 0.18, so the bar closes about 18% of the remaining gap in
            // that frame.
            var k = 1f - Mathf.Exp(-Time.deltaTime / Mathf.Max(fillSmooth, 0.0001f));
            if (peBar) peBar.fillAmount = Mathf.Lerp(peBar.fillAmount, _peFillTarget, k);
            if (keBar) keBar.fillAmount = Mathf.Lerp(keBar.fillAmount, _keFillTarget, k);
        }

        /// <summary>
        /// Used at run start and on reset so the bars show the new state at once instead of easing
        /// from the old one.
        /// </summary>
        private void SnapFills()
        {
            if (peBar) peBar.fillAmount = _peFillTarget;
            if (keBar) keBar.fillAmount = _keFillTarget;
        }


        /// <summary>
        /// The question text and relation buttons always update. The panel text and derivations
        /// stay unchanged while a run is active, or when the info panel or the first equation field
        /// is not assigned.
        /// </summary>
        private void RefreshUI()
        {
            UpdateExampleLabel();
            PaintRelationButtons();

            if (_isSimulating || panelInfoTxt == null || eq1ExplanationTxt == null)
                return;

            // Uses the same clamped target as RunSimulation, so the boxed answer matches the
            // popup.
            var target = Mathf.Clamp(ComputeTarget(), 0f, MaxHeight());

            var cm = Var(ColM, _m);
            // Var wraps each substituted value in a colour command, so u and n keep their own
            // colours in the second equation.
            var cu = Var(ColU, _u);
            var cn = Var(ColN, _n);   // amber — text readout-এর সাথে মিলিয়ে

            panelInfoTxt.text = MultiLangText.Process(
                  "ভর m = "          + Num(_m)
                + " kg \nআদিবেগ u = " + Num(_u)
                + " ms<sup>-1</sup> \n"
                + (_peIsMultiple
                    ? "বিভব শক্তি = " + Num(_n) + " × গতিশক্তি \n"
                    : "গতিশক্তি = "  + Num(_n) + " × বিভব শক্তি \n")
                + "অভিকর্ষজ ত্বরণ g = 9.8 ms<sup>-2</sup> \nনির্ণেয় উচ্চতা x = ?"
            );

            // Each relation gets its own derivation from E_p = mgx and E_k = ½mu² − mgx, then a
            // line with the values substituted and a boxed result. The backslashes are doubled
            // because these are ordinary C# string literals.
            if (_peIsMultiple)
            {
                eq1ExplanationTxt.text =
                    "\\quad \\mathbf{E_p = n\\,E_k} \\\\" +
                    "\\quad mgx = n \\left( \\tfrac{1}{2}mu^2 - mgx \\right) \\quad " +
                    "\\left[ \\begin{array}{l} E_p = mgx \\\\ E_k = \\tfrac{1}{2}mu^2 - mgx \\end{array} \\right. \\\\" +
                    "\\quad \\Rightarrow mgx + n\\,mgx = \\tfrac{1}{2}n\\,mu^2 \\\\" +
                    "\\quad \\Rightarrow gx(n+1) = \\tfrac{1}{2}n\\,u^2";

                eq1ResultTxt.text =
                    "\\quad \\therefore x = \\frac{n u^2}{2g(n+1)}";

                eq2ExplanationTxt.text =
                    "\\quad x = \\frac{" + cn + " \\times " + cu + "^2}" +
                    "{2 \\times 9.8 \\times (" + cn + " + 1)}";

                eq2ResultTxt.text =
                    "\\quad \\therefore \\boxed{x = " + Num(target) + "\\ \\text{m}}";
            }
            else
            {
                eq1ExplanationTxt.text =
                    "\\quad \\mathbf{E_k = n\\,E_p} \\\\" +
                    "\\quad \\tfrac{1}{2}mu^2 - mgx = n \\cdot mgx " +
                    "\\quad \\left[ \\begin{array}{l} E_p = mgx \\\\ E_k = \\tfrac{1}{2}mu^2 - mgx \\end{array} \\right. \\\\" +
                    "\\quad \\Rightarrow \\tfrac{1}{2}mu^2 = mgx(n+1) \\\\" +
                    "\\quad \\Rightarrow u^2 = 2gx(n+1)";

                eq1ResultTxt.text =
                    "\\quad \\therefore x = \\frac{u^2}{2g(n+1)}";

                eq2ExplanationTxt.text =
                    "\\quad x = \\frac{" + cu + "^2}" +
                    "{2 \\times 9.8 \\times (" + cn + " + 1)}";

                eq2ResultTxt.text =
                    "\\quad \\therefore \\boxed{x = " + Num(target) + "\\ \\text{m}}";
            }
            
            

            // The readouts are recomputed from the last applied height, so a parameter change
            // shows new energies at once without moving the ball.
            if (heightLabel) heightLabel.text = "x = " + Num(_currentY) + " m";
            if (peLabel)     peLabel.text     = "E<sub>p</sub> = " + Num2(_m * G * _currentY) + " J";
            if (keLabel)     keLabel.text     = "E<sub>k</sub> = " + Num2(Mathf.Max(0.5f * _m * _u * _u - _m * G * _currentY, 0f)) + " J";
        }
       /// <summary>
       /// Builds the question text from m, u and a word for n, and picks one of the two sentences
       /// according to the active relation.
       /// </summary>
       private void UpdateExampleLabel()
        {
            if (!exampleLabel) return;

            var ratio = RatioWord(_n);
            exampleLabel.text = MultiLangText.Process(
                  _peIsMultiple
                ? Num(_m) + " kg ভরের একটি বস্তুকে " + Num(_u) + " ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করলে ভূ-পৃষ্ঠ থেকে কত উচ্চতায় বিভব শক্তি গতিশক্তির " + ratio + " হবে?"
                : Num(_m) + " kg ভরের একটি বস্তুকে " + Num(_u) + " ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করলে ভূ-পৃষ্ঠ থেকে কত উচ্চতায় গতিশক্তি বিভব শক্তির " + ratio + " হবে?"
            );
        }

        // Bengali word for n, for example text only
        private static string RatioWord(float n)
        {
            // The fixed words are matched within a tolerance rather than by equality, because n
            // arrives as a float from a slider or typed text. One third allows 0.005, so a typed
            // 0.33 still maps to its word. Any other value falls back to the number followed by a
            // suffix.
            if (Mathf.Abs(n - 0.25f)   < 0.001f) return "এক-চতুর্থাংশ";
            if (Mathf.Abs(n - 1f/3f)   < 0.005f) return "এক-তৃতীয়াংশ";
            if (Mathf.Abs(n - 0.5f)    < 0.001f) return "অর্ধেক";
            if (Mathf.Abs(n - 1f)      < 0.001f) return "সমান";
            if (Mathf.Abs(n - 2f)      < 0.001f) return "দ্বিগুণ";
            if (Mathf.Abs(n - 3f)      < 0.001f) return "তিনগুণ";
            if (Mathf.Abs(n - 4f)      < 0.001f) return "চারগুণ";
            return Num(n) + " গুণ";
        }

        /// <summary>
        /// Num prints up to three decimals and drops trailing zeros (81.66667 → "81.667", 2 → "2");
        /// Num2 always prints two decimals (400.1667 → "400.17").
        /// </summary>
        private static string Num(float val)  => val.ToString("0.###");
        private static string Num2(float val) => val.ToString("0.00");

        //MATH colored variables helper

        private static string Var(string hex, float val)
        {
            // Produces a TeX colour command from the hex string and the value, formatted the same
            // way as Num.
            return "\\color{" + hex + "}{" + val.ToString("0.###") + "}";
        }

        // ================= UTILS =================

        private static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min; s.maxValue = max;
        }

        /// <summary>
        /// Links a slider and an input field both ways. Either side reports through onValueChange,
        /// and the WithoutNotify setters stop each side from re-triggering the other.
        /// </summary>
        private static void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
        {
            if (!slider || !input) return;

            slider.onValueChanged.AddListener(val =>
            {
                onValueChange(val);
                // The text is left alone while the user is typing in the field.
                if (!input.isFocused) input.SetTextWithoutNotify(val.ToString("0.###"));
            });

            input.onValueChanged.AddListener(text =>
            {
                // Text that does not parse, such as a partly typed number, is ignored. A typed
                // value outside the slider's range widens the range instead of being clamped, so
                // typing 250 for u raises the slider's maximum from 200 to 250.
                if (!float.TryParse(text, out float v)) return;
                if (v > slider.maxValue) slider.maxValue = v;
                if (v < slider.minValue) slider.minValue = v;
                slider.SetValueWithoutNotify(v);
                onValueChange(v);
            });

            // When editing ends, the text is reformatted into the same three-decimal form that the
            // slider writes.
            input.onEndEdit.AddListener(text =>
            {
                if (float.TryParse(text, out float v))
                    input.SetTextWithoutNotify(v.ToString("0.###"));
            });
        }

        /// <summary>
        /// The values go straight into the fields and the controls are set without notification, so
        /// RefreshUI does not run here; OnModeChanged calls ResetSimulation right after.
        /// </summary>
        private void SetModeDefaults(float m, float u, float n, bool peIsMultiple)
        {
            _m = m; _u = u; _n = n;
            _peIsMultiple = peIsMultiple;

            SetSafeUI(inputM, sliderM, m);
            SetSafeUI(inputU, sliderU, u);
            SetSafeUI(inputN, sliderN, n);

            PaintRelationButtons();
        }

        /// <summary>
        /// As in the input path of SetupBidirectional, a preset outside the slider's range widens
        /// that range, so the slider can show the value exactly.
        /// </summary>
        private static void SetSafeUI(TMP_InputField input, Slider slider, float value)
        {
            if (slider)
            {
                if (value > slider.maxValue) slider.maxValue = value;
                if (value < slider.minValue) slider.minValue = value;
                slider.SetValueWithoutNotify(value);
            }
            input?.SetTextWithoutNotify(value.ToString("0.###"));
        }
    }
}
