/*
 * Animates a body dropped from rest at height h and shows how its potential and kinetic energy
 * split while their sum stays m·g·h. A mode dropdown picks a textbook case: at release, after a
 * time, at a speed, after a fallen distance, at a height above ground, or at the ground.
 * ComputeTargetY turns the mode and the extra input x into a stopping height, and that height
 * drives both the worked equations in RefreshUI and the end point of the fall. Sliders and input
 * fields write mass, height and x into shared fields and call RefreshUI. Play runs a per-frame
 * fall in Update through ApplyHeight, which moves the ball, sets bar targets and live readouts;
 * when the fall ends a DOTween pop-up shows the total energy.
 */
using System;
using DG.Tweening;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._TALTANOR.Scripts.Physics.Chapter4
{
    /// <summary>
    /// Unity calls Awake, then OnEnable, then Start, so on first enable ResetSimulation runs while
    /// mass and height are still zero and draws an empty state until Start applies the mode
    /// defaults.
    /// </summary>
    public class EnergyConservationFalling : MonoBehaviour
    {
        /// <summary>
        /// Gravity in m/s²; mode 1 in ComputeTargetY uses the literal 4.9, which is half of this
        /// value.
        /// </summary>
        private const float G = 9.8f;
        /// <summary>
        /// Hex colours passed to Var so m, h and x keep the same colour in every TEXDraw equation.
        /// </summary>
        private const string ColM = "FF6B6B";
        private const string ColH = "4ECDC4";
        private const string ColX = "FFA24C";

        [Header("Scene — Ball & Track")]
        public GameObject ballObject;
        /// <summary>
        /// World Y of the ball at zero height and at full height h; ApplyHeight lerps between them
        /// by y/h, so the on-screen travel does not depend on h.
        /// </summary>
        public float groundY = -1.6f;
        public float topY = 3.4f;
        public Image peBar;
        public Image keBar;
        /// <summary>
        /// Time constant in seconds for the bar easing in SmoothFills; zero or less makes SetFill
        /// write the fills at once.
        /// </summary>
        public float fillSmooth = 0.08f;

        [Header("UI — Mode")]
        public TMP_Dropdown modeDropdown;

        [Header("UI — Inputs")]
        public TMP_InputField inputM;
        public Slider sliderM;
        public TMP_InputField inputH;
        public Slider sliderH;
        public TMP_InputField inputX;
        public Slider sliderX;
        public TextMeshProUGUI labelX;

        [Header("UI — Text Panels")]
        [SerializeField] private TextMeshProUGUI exampleLabel;
        [SerializeField] private TextMeshProUGUI panelInfoTxt;
        [SerializeField] private TEXDraw eq1ExplanationTxt;
        [SerializeField] private TEXDraw eq1ResultTxt;
        [SerializeField] private TEXDraw eq2ExplanationTxt;
        [SerializeField] private TEXDraw eq2ResultTxt;
        [SerializeField] private TEXDraw totalEnergy;

        [Header("UI — Live Readouts")]
        [SerializeField] private TextMeshProUGUI heightLabel;
        [SerializeField] private TextMeshProUGUI peLabel;
        [SerializeField] private TextMeshProUGUI keLabel;
        [SerializeField] private TextMeshProUGUI totalLabel;

        [Header("UI — Result Popup (DOTween)")]
        [SerializeField] private Image resultPanel;
        [SerializeField] private TextMeshProUGUI resultLabel;
        [SerializeField] private float popDuration = 0.35f;
        [SerializeField] private float popStartScale = 0.6f;
        [SerializeField] private Ease popEase = Ease.OutBack;

        [Header("UI — Buttons")]
        public Button playButton;
        public Button resetButton;
        /// <summary>
        /// Length of a fall that has distance to cover; RunSimulation never uses less than 0.4 s.
        /// </summary>
        public float animationDuration = 2.2f;

        private float _m;
        private float _h;
        private float _x;
        /// <summary>
        /// _targetY is the stopping height from ComputeTargetY and _currentY the clamped height
        /// last passed to ApplyHeight, both in metres within [0, _h].
        /// </summary>
        private float _targetY;
        private float _currentY;
        private float _simDuration;
        private float _currentTime;
        private bool _isSimulating;
        private bool _resultShown;
        /// <summary>
        /// Last rounded height written to heightLabel; MinValue forces the next ApplyHeight to
        /// write it.
        /// </summary>
        private float _lastDispY = float.MinValue;
        /// <summary>
        /// -1 matches no dropdown index, so the first OnModeChanged call from Start always passes
        /// its guard.
        /// </summary>
        private int _activeMode = -1;

        private Transform _ballTr;
        private float _peFillTarget;
        private float _keFillTarget;

        private CanvasGroup _resCg;
        private RectTransform _resRt;
        /// <summary>
        /// Running pop-up sequence, killed before each new pop and on disable so two never overlap.
        /// </summary>
        private Sequence _resSeq;

        private void Awake()
        {
            if (ballObject != null) _ballTr = ballObject.transform;
            PrepareFillImage(peBar);
            PrepareFillImage(keBar);
            CacheResultPanel();
        }

        private void OnEnable()
        {
            ResetSimulation();
        }

        private void OnDisable()
        {
            _resSeq?.Kill();
        }

        private void Start()
        {
            playButton?.onClick.AddListener(RunSimulation);
            resetButton?.onClick.AddListener(ResetSimulation);
            modeDropdown?.onValueChanged.AddListener(OnModeChanged);

            // These are only starting bounds; typed values or mode defaults outside them widen the
            // range in SetupBidirectional and SetSafeUI.
            SetupSliderRange(sliderM, 0.1f, 50f);
            SetupSliderRange(sliderH, 1f, 300f);
            SetupSliderRange(sliderX, 0f, 300f);

            // Callbacks floor the stored values (mass 0.01, height 0.1, x 0) without changing what
            // the slider or field shows, then rebuild the text.
            SetupBidirectional(inputM, sliderM, v => { _m = Mathf.Max(v, 0.01f); RefreshUI(); });
            SetupBidirectional(inputH, sliderH, v => { _h = Mathf.Max(v, 0.1f); RefreshUI(); });
            SetupBidirectional(inputX, sliderX, v => { _x = Mathf.Max(v, 0f); RefreshUI(); });

            // Applies the starting mode's defaults and resets; with no dropdown, mode 0 is used.
            OnModeChanged(modeDropdown != null ? modeDropdown.value : 0);
        }

        private void Update()
        {
            SmoothFills();
            if (!_isSimulating) return;

            // Eases the height as h − dist·t², the shape of a fall from rest; at t = 0.5 the ball
            // has covered a quarter of dist, e.g. 15 m of a 60 m drop.
            _currentTime += Time.deltaTime;
            float t = Mathf.Clamp01(_currentTime / _simDuration);
            float dist = _h - _targetY;
            ApplyHeight(_h - dist * t * t);

            // On the last frame the height snaps to the exact target so rounding in t leaves no
            // gap, and _resultShown keeps the pop-up from showing twice.
            if (t >= 1f)
            {
                _isSimulating = false;
                ApplyHeight(_targetY);
                if (!_resultShown)
                {
                    _resultShown = true;
                    if (resultLabel)
                        resultLabel.text = "E = " + Num2(_m * G * _h) + " J";
                    PopResult();
                }
            }
        }

        private void CacheResultPanel()
        {
            // Without a panel _resCg stays null, and both HideResultInstant and PopResult then
            // return early.
            if (!resultPanel) return;
            _resRt = resultPanel.rectTransform;
            _resCg = resultPanel.GetComponent<CanvasGroup>();
            // A CanvasGroup is added if missing so alpha and raycast blocking can be driven.
            if (!_resCg) _resCg = resultPanel.gameObject.AddComponent<CanvasGroup>();
            HideResultInstant();
        }

        private void HideResultInstant()
        {
            if (_resSeq != null) { _resSeq.Kill(); _resSeq = null; }
            if (!_resCg) return;
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = false;
            _resRt.localScale = Vector3.one * popStartScale;
        }

        private void PopResult()
        {
            if (!_resCg) return;
            if (_resSeq != null) { _resSeq.Kill(); _resSeq = null; }

            _resCg.alpha = 0f;
            // Raycasts are blocked while the panel is shown; HideResultInstant turns this off
            // again.
            _resCg.blocksRaycasts = true;
            _resRt.localScale = Vector3.one * popStartScale;

            // Scale and fade start together, with the fade finishing at 60% of popDuration;
            // SetUpdate(true) runs on unscaled time so a zero timeScale does not stall it, and
            // SetLink kills it when this GameObject is destroyed.
            _resSeq = DOTween.Sequence()
                .Append(_resRt.DOScale(1f, popDuration).SetEase(popEase))
                .Join(_resCg.DOFade(1f, popDuration * 0.6f).SetEase(Ease.OutQuad))
                .SetUpdate(true)
                .SetLink(gameObject);
        }

        private void OnModeChanged(int mode)
        {
            // Re-selecting the same mode keeps the user's inputs; any change restores m = 1 kg, h
            // = 60 m and the mode's preset x.
            if (_activeMode == mode) return;
            _activeMode = mode;

            _m = 1f;
            _h = 60f;

            switch (mode)
            {
                case 1:
                    _x = 1f;
                    SetXField(true, "সময় t (s)");
                    break;
                case 2:
                    // A speed of 19.6 m/s is reached after a 19.6 m drop, so with h = 60 the
                    // default target is 40.4 m.
                    _x = 19.6f;
                    SetXField(true, "বেগ v (ms⁻¹)");
                    break;
                case 3:
                    _x = 40f;
                    SetXField(true, "পতিত দূরত্ব (m)");
                    break;
                case 4:
                    _x = 10f;
                    SetXField(true, "ভূ-পৃষ্ঠ থেকে উচ্চতা (m)");
                    break;
                // Mode 0 and any index without its own case hide the x controls and set x to 0.
                default:
                    _x = 0f;
                    SetXField(false, string.Empty);
                    break;
            }

            // Writes without firing listeners, so RefreshUI runs once through ResetSimulation
            // instead of once per control.
            SetSafeUI(inputM, sliderM, _m);
            SetSafeUI(inputH, sliderH, _h);
            SetSafeUI(inputX, sliderX, _x);

            ResetSimulation();
        }

        private void SetXField(bool on, string caption)
        {
            SetGroupActive(inputX, sliderX, on);
            if (labelX)
            {
                labelX.gameObject.SetActive(on);
                if (on) labelX.text = MultiLangText.Process(caption);
            }
        }

        /// <summary>
        /// Maps the mode and x to the height in metres being asked about, clamped to [0, h]. With h
        /// = 60: mode 1 with t = 1 gives 60 − 4.9 = 55.1, and t = 4 gives 60 − 78.4, clamped to 0;
        /// mode 2 with v = 19.6 gives 60 − 384.16/19.6 = 40.4; mode 3 with x = 40 gives 20; mode 4
        /// with x = 10 gives 10.
        /// </summary>
        private float ComputeTargetY()
        {
            switch (_activeMode)
            {
                case 1: return Mathf.Clamp(_h - 4.9f * _x * _x, 0f, _h);
                case 2: return Mathf.Clamp(_h - _x * _x / (2f * G), 0f, _h);
                case 3: return Mathf.Clamp(_h - _x, 0f, _h);
                case 4: return Mathf.Clamp(_x, 0f, _h);
                // Mode 5 is the ground case; mode 0 and other indices fall through to h, meaning
                // no fall.
                case 5: return 0f;
                default: return _h;
            }
        }

        private void RunSimulation()
        {
            _targetY = ComputeTargetY();
            // When start and target coincide, as in mode 0, a short 0.5 s run still completes and
            // shows the pop-up.
            _simDuration = Mathf.Abs(_h - _targetY) < 0.01f ? 0.5f : Mathf.Max(animationDuration, 0.4f);
            // Puts the ball back at the top and snaps the bars so each run starts from full
            // potential energy instead of easing up from the last state.
            ApplyHeight(_h);
            SnapFills();
            _currentTime = 0f;
            // Forces the height label to refresh on the first frame.
            _lastDispY = float.MinValue;
            _resultShown = false;
            _isSimulating = true;

            if (resultLabel) resultLabel.text = string.Empty;
            HideResultInstant();
        }

        private void ResetSimulation()
        {
            _isSimulating = false;
            _currentTime = 0f;
            _resultShown = false;
            // Recomputed because the mode or inputs may have changed since the last run; the ball
            // itself goes back to h, not to the target.
            _targetY = ComputeTargetY();
            ApplyHeight(_h);
            SnapFills();

            if (resultLabel) resultLabel.text = string.Empty;
            HideResultInstant();

            RefreshUI();
        }

        /// <summary>
        /// Clamps y into [0, h] and derives both energies from it, so their sum is always m·g·h:
        /// with m = 1, h = 60 and y = 20, Ep = 196 J and Ek = 392 J. The same height fraction
        /// places the ball between groundY and topY and sets the bar targets.
        /// </summary>
        private void ApplyHeight(float y)
        {
            _currentY = Mathf.Clamp(y, 0f, _h);

            float pe = _m * G * _currentY;
            float ke = _m * G * (_h - _currentY);
            // Guards the division when h is near zero, as on the first OnEnable before Start sets
            // h.
            float ratio = _h > 0.0001f ? _currentY / _h : 0f;

            if (_ballTr)
            {
                var p = _ballTr.position;
                _ballTr.position = new Vector3(p.x, Mathf.Lerp(groundY, topY, ratio), p.z);
            }
            SetFill(ratio, 1f - ratio);

            // The label changes only when the height rounded to centimetres moves, which avoids
            // building a string every frame.
            float dispY = Mathf.Round(_currentY * 100f) / 100f;
            if (Mathf.Abs(dispY - _lastDispY) > 0.005f)
            {
                _lastDispY = dispY;
                if (heightLabel) heightLabel.text = "y = " + Num(dispY) + " m";
            }

            if (peLabel) peLabel.text = "E<sub>p</sub> = " + Num2(pe) + " J";
            if (keLabel) keLabel.text = "E<sub>k</sub> = " + Num2(ke) + " J";
            if (totalLabel) totalLabel.text = "E = " + Num2(pe + ke) + " J";
        }

        private void PrepareFillImage(Image img)
        {
            if (!img) return;
            // fillAmount only takes effect on Filled images, so the type is forced.
            if (img.type != Image.Type.Filled) img.type = Image.Type.Filled;
            img.fillAmount = 0f;
        }

        private void SetFill(float peFrac, float keFrac)
        {
            _peFillTarget = Mathf.Clamp01(peFrac);
            _keFillTarget = Mathf.Clamp01(keFrac);
            // With smoothing off the bars are written here directly, since SmoothFills returns at
            // once.
            if (fillSmooth <= 0f)
            {
                if (peBar) peBar.fillAmount = _peFillTarget;
                if (keBar) keBar.fillAmount = _keFillTarget;
            }
        }

        private void SmoothFills()
        {
            if (fillSmooth <= 0f) return;
            // Frame-rate independent exponential approach with k = 1 − e^(−dt/fillSmooth); with dt
            // = 0.016 s and fillSmooth = 0.08 s, about 0.18 of the remaining gap closes each
            // frame.
            float k = 1f - Mathf.Exp(-Time.deltaTime / Mathf.Max(fillSmooth, 0.0001f));
            if (peBar) peBar.fillAmount = Mathf.Lerp(peBar.fillAmount, _peFillTarget, k);
            if (keBar) keBar.fillAmount = Mathf.Lerp(keBar.fillAmount, _keFillTarget, k);
        }

        private void SnapFills()
        {
            // Jumps the bars to the current targets, so callers must run ApplyHeight first to set
            // them.
            if (peBar) peBar.fillAmount = _peFillTarget;
            if (keBar) keBar.fillAmount = _keFillTarget;
        }

        /// <summary>
        /// Rebuilds the question, the given-values panel, the worked equations and the live
        /// readouts from the current inputs.
        /// </summary>
        private void RefreshUI()
        {
            UpdateExampleLabel();
            // The example question updates at any time, but the equation panels stay frozen during
            // a run and also need panelInfoTxt and eq1ExplanationTxt.
            if (_isSimulating || !panelInfoTxt || !eq1ExplanationTxt) return;

            // Energies are worked at the mode's target height, not the ball's current height, so
            // the equations show the answer before Play.
            float y = ComputeTargetY();
            float pe = _m * G * y;
            float ke = _m * G * (_h - y);
            float e = _m * G * _h;

            string mc = Var(ColM, _m);
            string hc = Var(ColH, _h);
            string xc = Var(ColX, _x);

            panelInfoTxt.text = MultiLangText.Process(
                "ভর m = " + Num(_m) + " kg \n" +
                "আদিবেগ u = 0 ms<sup>-1</sup> \n" +
                "উচ্চতা h = " + Num(_h) + " m \n" +
                ExtraInfoLine() +
                "অভিকর্ষজ ত্বরণ g = 9.8 ms<sup>-2</sup> \n" +
                "E<sub>p</sub> = ?  E<sub>k</sub> = ?  E = ?");

            // Each case writes TEXDraw source; doubled backslashes become single ones in the
            // string, so "\\\\" ends a TEX line.
            switch (_activeMode)
            {
                case 0:
                    eq1ExplanationTxt.text =
                        "\\quad \\mathbf{E_p = mgh} \\\\" +
                        "\\quad E_p = " + mc + " \\times 9.8 \\times " + hc;
                    eq2ExplanationTxt.text =
                        "\\quad \\mathbf{E_k = \\frac{1}{2}mu^2} \\quad [u = 0] \\\\" +
                        "\\quad E_k = \\frac{1}{2} \\times " + mc + " \\times (0)^2";
                    break;

                case 1:
                    eq1ExplanationTxt.text =
                        "\\quad x = ut + \\tfrac{1}{2}gt^2 = \\frac{1}{2}gt^2 \\quad [u = 0] \\\\" +
                        "\\quad \\mathbf{E_p = mg\\left(h - \\frac{1}{2}gt^2\\right)} \\\\" +
                        "\\quad E_p = " + mc + " \\times 9.8 \\times \\left(" + hc + " - \\frac{1}{2} \\times 9.8 \\times " + xc + "^2 \\right)";
                    eq2ExplanationTxt.text =
                        "\\quad v = u + gt = gt \\\\" +
                        "\\quad \\mathbf{E_k = \\frac{1}{2}m(gt)^2} \\\\" +
                        "\\quad E_k = \\frac{1}{2} \\times " + mc + " \\times (9.8 \\times " + xc + ")^2";
                    break;

                case 2:
                    eq1ExplanationTxt.text =
                        "\\quad v^2 = u^2 + 2gh_1 \\Rightarrow h_1 = \\frac{v^2}{2g} \\\\" +
                        "\\quad \\mathbf{E_p = mg\\left(h - \\frac{v^2}{2g}\\right)} \\\\" +
                        "\\quad E_p = " + mc + " \\times 9.8 \\times \\left(" + hc + " - \\frac{" + xc + "^2}{2 \\times 9.8} \\right)";
                    eq2ExplanationTxt.text =
                        "\\quad \\mathbf{E_k = \\frac{1}{2}mv^2} \\\\" +
                        "\\quad E_k = \\frac{1}{2} \\times " + mc + " \\times " + xc + "^2";
                    break;

                case 3:
                    eq1ExplanationTxt.text =
                        "\\quad \\mathbf{E_p = mg(h - h_2)} \\\\" +
                        "\\quad E_p = " + mc + " \\times 9.8 \\times \\left(" + hc + " - " + xc + " \\right)";
                    eq2ExplanationTxt.text =
                        "\\quad v_1^2 = u^2 + 2gh_2 = 2gh_2 \\\\" +
                        "\\quad \\mathbf{E_k = \\frac{1}{2}mv_1^2 = mgh_2} \\\\" +
                        "\\quad E_k = " + mc + " \\times 9.8 \\times " + xc;
                    break;

                case 4:
                    eq1ExplanationTxt.text =
                        "\\quad \\mathbf{E_p = mgh'} \\\\" +
                        "\\quad E_p = " + mc + " \\times 9.8 \\times " + xc;
                    eq2ExplanationTxt.text =
                        "\\quad h_3 = h - h' = " + hc + " - " + xc + " \\\\" +
                        "\\quad \\mathbf{E_k = \\frac{1}{2}m(2gh_3) = mgh_3} \\\\" +
                        "\\quad E_k = " + mc + " \\times 9.8 \\times " + Num(_h - y);
                    break;

                // Covers mode 5 and any other index without its own case.
                default:
                    eq1ExplanationTxt.text =
                        "\\quad \\mathbf{E_p = mg \\times 0} \\quad [\\text{উচ্চতা} = 0] \\\\" +
                        "\\quad E_p = 0";
                    eq2ExplanationTxt.text =
                        "\\quad v^2 = u^2 + 2gh = 2gh \\\\" +
                        "\\quad \\mathbf{E_k = \\frac{1}{2}m(2gh) = mgh} \\\\" +
                        "\\quad E_k = " + mc + " \\times 9.8 \\times " + hc;
                    break;
            }

            eq1ResultTxt.text = "\\quad \\therefore \\boxed{E_p = " + Num2(pe) + "\\ \\text{J}}";
            eq2ResultTxt.text = "\\quad \\therefore \\boxed{E_k = " + Num2(ke) + "\\ \\text{J}}";

            if (totalEnergy)
                totalEnergy.text =
                    "\\quad \\mathbf{E = E_p + E_k} \\\\" +
                    "\\quad E = \\left( " + Num2(pe) + " + " + Num2(ke) + " \\right)\\ \\text{J} \\\\";

            // Live readouts use the ball's current height, while the total shows m·g·h.
            if (heightLabel) heightLabel.text = "y = " + Num(_currentY) + " m";
            if (peLabel) peLabel.text = "E<sub>p</sub> = " + Num2(_m * G * _currentY) + " J";
            if (keLabel) keLabel.text = "E<sub>k</sub> = " + Num2(_m * G * (_h - _currentY)) + " J";
            if (totalLabel) totalLabel.text = "E = " + Num2(e) + " J";
        }

        /// <summary>
        /// Adds the line giving x for modes 1 to 4; other modes add nothing.
        /// </summary>
        private string ExtraInfoLine()
        {
            switch (_activeMode)
            {
                case 1: return "সময় t = " + Num(_x) + " s \n";
                case 2: return "বেগ v = " + Num(_x) + " ms<sup>-1</sup> \n";
                case 3: return "পতিত দূরত্ব h<sub>2</sub> = " + Num(_x) + " m \n";
                case 4: return "ভূ-পৃষ্ঠ থেকে উচ্চতা h' = " + Num(_x) + " m \n";
                default: return string.Empty;
            }
        }

        private void UpdateExampleLabel()
        {
            if (!exampleLabel) return;

            // Values show up to three decimals, with trailing zeros dropped.
            string m = Num(_m), h = Num(_h), x = Num(_x);
            string text;

            switch (_activeMode)
            {
                case 0:
                    text = m + " kg ভরের একটি বস্তুকে " + h + " m উচ্চতা থেকে ছেড়ে দেওয়া হলো। ছেড়ে দেওয়ার মুহূর্তে বস্তুটির বিভব শক্তি, গতিশক্তি ও মোট শক্তি কত?";
                    break;
                case 1:
                    text = m + " kg ভরের একটি বস্তুকে " + h + " m উচ্চতা থেকে ছেড়ে দেওয়ার " + x + " s পরে বস্তুটির বিভব শক্তি, গতিশক্তি ও মোট শক্তি কত?";
                    break;
                case 2:
                    text = m + " kg ভরের একটি বস্তুকে " + h + " m উচ্চতা থেকে ছেড়ে দিলে বেগ যখন " + x + " ms<sup>-1</sup> হয়, তখন বিভব শক্তি, গতিশক্তি ও মোট শক্তি কত?";
                    break;
                case 3:
                    text = m + " kg ভরের একটি বস্তুকে " + h + " m উচ্চতা থেকে ছেড়ে দিলে " + x + " m নেমে আসার পর বিভব শক্তি, গতিশক্তি ও মোট শক্তি কত?";
                    break;
                case 4:
                    text = m + " kg ভরের একটি বস্তুকে " + h + " m উচ্চতা থেকে ছেড়ে দিলে ভূ-পৃষ্ঠ থেকে " + x + " m উচ্চতায় বিভব শক্তি, গতিশক্তি ও মোট শক্তি কত?";
                    break;
                default:
                    text = m + " kg ভরের একটি বস্তুকে " + h + " m উচ্চতা থেকে ছেড়ে দিলে ভূ-পৃষ্ঠ স্পর্শ করার ঠিক আগমুহূর্তে বিভব শক্তি, গতিশক্তি ও মোট শক্তি কত?";
                    break;
            }

            // Text goes through MultiLangText.Process before display, the same as the info panel
            // and the x caption.
            exampleLabel.text = MultiLangText.Process(text);
        }

        /// <summary>
        /// Num trims to at most three decimals (2.5 gives "2.5"), while Num2 always shows two (2.5
        /// gives "2.50"); both format with the current culture.
        /// </summary>
        private static string Num(float val) => val.ToString("0.###");
        private static string Num2(float val) => val.ToString("0.00");

        /// <summary>
        /// Wraps a value in a TEXDraw colour command, so mass 1 with ColM becomes a \color block
        /// around "1".
        /// </summary>
        private static string Var(string hex, float val) =>
            "\\color{" + hex + "}{" + val.ToString("0.###") + "}";

        /// <summary>
        /// Toggles the parent of each control so a label or frame sharing that parent hides with
        /// it; a control without a parent is toggled itself.
        /// </summary>
        private static void SetGroupActive(TMP_InputField input, Slider slider, bool state)
        {
            if (input != null)
            {
                var p = input.transform.parent;
                (p != null ? p.gameObject : input.gameObject).SetActive(state);
            }
            if (slider == null) return;
            var q = slider.transform.parent;
            (q != null ? q.gameObject : slider.gameObject).SetActive(state);
        }

        private static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }

        /// <summary>
        /// Links a slider and an input field both ways; each path calls onValueChange once per
        /// change.
        /// </summary>
        private static void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
        {
            if (!slider || !input) return;

            slider.onValueChanged.AddListener(val =>
            {
                onValueChange(val);
                // A focused field is left alone so text being typed is not replaced mid-edit.
                if (!input.isFocused) input.SetTextWithoutNotify(val.ToString("0.###"));
            });

            input.onValueChanged.AddListener(text =>
            {
                // Partial or invalid text such as "-" or an empty field fails to parse and is
                // ignored until it becomes a number.
                if (!float.TryParse(text, out float val)) return;
                // The slider range widens to fit typed values, and SetValueWithoutNotify keeps the
                // slider listener from firing back into this handler.
                if (val > slider.maxValue) slider.maxValue = val;
                if (val < slider.minValue) slider.minValue = val;
                slider.SetValueWithoutNotify(val);
                onValueChange(val);
            });

            input.onEndEdit.AddListener(text =>
            {
                // On leaving the field, the text is normalised to the same three-decimal form the
                // slider writes.
                if (float.TryParse(text, out float val))
                    input.SetTextWithoutNotify(val.ToString("0.###"));
            });
        }

        /// <summary>
        /// Sets a value from code without firing either listener, widening the slider range first
        /// so the value is not clamped.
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
