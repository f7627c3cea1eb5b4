/*
 * Animates a ball thrown straight up and works out its kinetic energy at one chosen point of the
 * climb, for five problem modes picked from a dropdown: at a given speed, after a given time, at a
 * given height, at half the peak height, or at launch. Start wires each slider and input pair to a
 * backing field and to RefreshUI, then OnModeChanged shows the inputs that mode needs, loads its
 * default numbers and resets. RunSimulation turns the inputs into a target height, speed, time and
 * Ek, and Update plays the climb over a fixed duration before popping up the Ek panel with
 * DOTween. RefreshUI rebuilds the question text and the TEXDraw worked solution from the same
 * fields whenever no animation is running.
 */
using DG.Tweening;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter4
{
    public class KineticEnergyUpwards : MonoBehaviour
    {

        /// <summary>
        /// Gravitational acceleration in m/s², used by every height, speed and time formula below
        /// and shown as 9.8 in the TEX text.
        /// </summary>
        private const float G = 9.8f;
        /// <summary>
        /// Colour codes passed to TEXDraw's \color command by Var, one per input symbol plus one
        /// for derived results.
        /// </summary>
        private const string ColM = "FF6B6B";
        private const string ColU = "4ECDC4";
        private const string ColV = "B084CC";
        private const string ColT = "FFD93D";
        private const string ColH = "95E1D3";
        private const string ColResult = "FFA500";

        public GameObject ballObject;
        public float ballX = 0f;
        public float ballZ = 0f;
        public float groundY = -3f;
        public float peakY = 3f;
        public LineRenderer heightRuler;
        public bool showVisualAids = false;

        [Header("UI — Mode")]
        public TMP_Dropdown modeDropdown;

        [Header("UI — Inputs")]
        public TMP_InputField inputM;
        public Slider sliderM;
        public TMP_InputField inputU;
        public Slider sliderU;
        public TMP_InputField inputV;
        public Slider sliderV;
        public TMP_InputField inputT;
        public Slider sliderT;
        public TMP_InputField inputH;
        public Slider sliderH;

        [Header("UI — Text Panels")]
        [SerializeField] private TextMeshProUGUI exampleLabel;
        [SerializeField] private TextMeshProUGUI panelInfoTxt;
        [SerializeField] private TEXDraw eq1ExplanationTxt;
        [SerializeField] private TEXDraw eq1ResultTxt;
        [SerializeField] private TEXDraw eq2ExplanationTxt;
        [SerializeField] private TEXDraw eq2ResultTxt;

        [Header("UI — Live Readouts")]
        [SerializeField] private TextMeshProUGUI heightLabel;
        [SerializeField] private TextMeshProUGUI ekLabel;
        [SerializeField] private Image ekPanel;
        [SerializeField] private TextMeshProUGUI timeLabel;

        [Header("UI — EK Panel Popup (DOTween)")]
        [SerializeField] private float ekPopDuration = 0.35f;
        [SerializeField] private float ekPopStartScale = 0.6f;
        [SerializeField] private Ease ekPopEase = Ease.OutBack;

        [Header("UI — Buttons")]
        public Button simulateButton;
        public Button restartButton;

        public float animationDuration = 2.5f;

        /// <summary>
        /// Current input values (mass, launch speed, speed, time, height), written by the slider
        /// and input listeners and by SetModeDefaults.
        /// </summary>
        private float _m, _u, _v, _t, _h;
        private float _ek;
        /// <summary>
        /// Physics results shared between RunSimulation or ResetSimulation, which write them, and
        /// the animation and readout methods, which read them each frame.
        /// </summary>
        private float _physicsMaxH;
        private float _physicsMeasureH;
        private float _physicsMeasureV;
        private float _physicsTimeToMeasure;
        private float _simDuration;
        private float _currentTime;
        private bool _isSimulating;
        private bool _ekShown;
        /// <summary>
        /// float.MinValue makes the first readout comparison after a run always differ, so each
        /// label is written on the first animated frame.
        /// </summary>
        private float _lastDispH = float.MinValue;
        private float _lastDispT = float.MinValue;
        private float _lastDispV = float.MinValue;
        /// <summary>
        /// Starts at -1 so the first OnModeChanged call from Start is never skipped by its
        /// same-mode guard.
        /// </summary>
        private int _activeMode = -1;

        private Transform _ballTr;

        private CanvasGroup _ekCg;
        private RectTransform _ekRt;
        private Sequence _ekSeq;


        private void Awake()
        {
            // Cached once; every ball move later checks this reference and does nothing if no ball
            // was assigned.
            if (ballObject != null)
                _ballTr = ballObject.transform;
            if (heightRuler != null)
                heightRuler.enabled = showVisualAids;
            CacheEkPanel();
        }

        private void OnEnable()
        {
            // Unity runs OnEnable before Start, so on first enable _activeMode is still -1 and _u
            // is 0, giving a zero preview height and the default text branch in RefreshUI.
            ResetSimulation();
        }

        private void OnDisable()
        {
            // Stops a running pop-up tween so it does not keep animating the panel while the
            // component is disabled.
            _ekSeq?.Kill();
        }

        private void Start()
        {
            simulateButton?.onClick.AddListener(RunSimulation);
            restartButton?.onClick.AddListener(ResetSimulation);
            modeDropdown?.onValueChanged.AddListener(OnModeChanged);

            SetupSliderRange(sliderM, 0f, 100f);
            SetupSliderRange(sliderU, 0f, 200f);
            SetupSliderRange(sliderV, 0f, 200f);
            SetupSliderRange(sliderT, 0f, 60f);
            SetupSliderRange(sliderH, 0f, 500f);

            SetupBidirectional(inputM, sliderM, val => { _m = val; RefreshUI(); });
            SetupBidirectional(inputU, sliderU, val => { _u = val; RefreshUI(); });
            SetupBidirectional(inputV, sliderV, val => { _v = val; RefreshUI(); });
            SetupBidirectional(inputT, sliderT, val => { _t = val; RefreshUI(); });
            SetupBidirectional(inputH, sliderH, val => { _h = val; RefreshUI(); });

            // Applies the dropdown's current mode, or mode 0 without a dropdown, which loads
            // defaults, sets input visibility and resets the scene.
            OnModeChanged(modeDropdown != null ? modeDropdown.value : 0);
        }

        private void Update()
        {
            if (!_isSimulating)
                return;
            // Animation time is wall-clock time; ratio maps it onto the physics time, so every run
            // lasts _simDuration whatever the real flight time is.
            _currentTime += Time.deltaTime;
            float ratio = Mathf.Clamp01(_currentTime / _simDuration);
            AnimateBall(ratio);
            UpdateLiveReadouts(ratio);

            if (ratio >= 1f)
            {
                _isSimulating = false;
                // Snaps to the exact target height at the end so the ball rests where the formulas
                // put it.
                SetBallToHeight(_physicsMeasureH);

                // _ekShown keeps the final label and pop-up from repeating on later frames; the
                // pop-up is only played when an Ek label is assigned.
                if (!_ekShown && ekLabel)
                {
                    ekLabel.text = $"E<sub>k</sub> = {_ek} J";
                    _ekShown = true;
                    PopEkPanel();
                }
            }
        }

        #region EK Panel Popup (DOTween)

        /// <summary>
        /// Keeps a CanvasGroup on the Ek panel, adding one if missing, so it can be faded and its
        /// raycasts toggled, then hides it at once.
        /// </summary>
        private void CacheEkPanel()
        {
            if (!ekPanel)
                return;

            _ekRt = ekPanel.rectTransform;
            _ekCg = ekPanel.GetComponent<CanvasGroup>();
            if (!_ekCg)
                _ekCg = ekPanel.gameObject.AddComponent<CanvasGroup>();

            HideEkPanelInstant();
        }

        private void HideEkPanelInstant()
        {
            _ekSeq?.Kill();
            _ekSeq = null;

            // _ekRt is set together with _ekCg in CacheEkPanel, so this check also covers the
            // scale write below.
            if (!_ekCg)
                return;

            _ekCg.alpha = 0f;
            _ekCg.blocksRaycasts = false;
            _ekRt.localScale = Vector3.one * ekPopStartScale;
        }

        /// <summary>
        /// Grows the panel from ekPopStartScale to full size while fading it in; the fade takes 60%
        /// of the scale time, so with the defaults it ends after 0.21 s of a 0.35 s pop.
        /// </summary>
        private void PopEkPanel()
        {
            if (!_ekCg)
                return;

            // Kills any earlier pop so two sequences never drive the same panel.
            _ekSeq?.Kill();

            _ekCg.alpha = 0f;
            _ekCg.blocksRaycasts = true;
            _ekRt.localScale = Vector3.one * ekPopStartScale;

            // SetUpdate(true) runs the tween independent of Time.timeScale, and SetLink ties its
            // lifetime to this GameObject.
            _ekSeq = DOTween.Sequence()
                .Append(_ekRt.DOScale(1f, ekPopDuration).SetEase(ekPopEase))
                .Join(_ekCg.DOFade(1f, ekPopDuration * 0.6f).SetEase(Ease.OutQuad))
                .SetUpdate(true)
                .SetLink(gameObject);
        }

        #endregion

        #region Mode & Setup

        /// <summary>
        /// Ignores a repeat of the active mode; otherwise shows all input groups, hides those the
        /// mode does not use, loads its default numbers and resets the simulation.
        /// </summary>
        private void OnModeChanged(int mode)
        {
            if (_activeMode == mode)
                return;
            _activeMode = mode;

            SetGroupActive(inputM, sliderM, true);
            SetGroupActive(inputU, sliderU, true);
            SetGroupActive(inputV, sliderV, true);
            SetGroupActive(inputT, sliderT, true);
            SetGroupActive(inputH, sliderH, true);

            switch (mode)
            {
                // Mode 0: mass, launch speed and the speed at which to measure. Defaults give Ek =
                // ½ × 3 × 19.6² = 576.24 J.
                case 0:
                    SetGroupActive(inputT, sliderT, false);
                    SetGroupActive(inputH, sliderH, false);

                    SetModeDefaults(3f, 39.2f, 19.6f, 0f, 0f);
                    break;

                // Mode 1: mass, launch speed and elapsed time. Defaults give v = 49 − 9.8 × 2 =
                // 29.4 m/s and Ek = 432.18 J.
                case 1:
                    SetGroupActive(inputV, sliderV, false);
                    SetGroupActive(inputH, sliderH, false);

                    SetModeDefaults(1f, 49f, 0f, 2f, 0f);
                    break;

                // Mode 2: mass, launch speed and height. Defaults give v² = 49² − 2 × 9.8 × 50 =
                // 1421 and Ek = 1421 J.
                case 2:
                    SetGroupActive(inputV, sliderV, false);
                    SetGroupActive(inputT, sliderT, false);

                    SetModeDefaults(2f, 49f, 0f, 0f, 50f);
                    break;

                // Mode 3: half the peak height, so only mass and launch speed are needed. Defaults
                // give H = 122.5 m, h = 61.25 m and Ek = ¼ × 2 × 49² = 1200.5 J.
                case 3:
                    SetGroupActive(inputV, sliderV, false);
                    SetGroupActive(inputT, sliderT, false);
                    SetGroupActive(inputH, sliderH, false);

                    SetModeDefaults(2f, 49f, 0f, 0f, 0f);
                    break;

                // Mode 4: at the moment of launch, where v equals u, so Ek = ½ × 2 × 39.2² =
                // 1536.64 J.
                case 4:
                    SetGroupActive(inputV, sliderV, false);
                    SetGroupActive(inputT, sliderT, false);
                    SetGroupActive(inputH, sliderH, false);

                    SetModeDefaults(2f, 39.2f, 0f, 0f, 0f);
                    break;
            }

            // SetModeDefaults writes without firing listeners, so this reset is what redraws the
            // text and places the ball for the new mode.
            ResetSimulation();
        }

        private void RunSimulation()
        {
            // Peak height H = u²/2g, also the top of the world-space mapping in MapHeightToWorldY.
            _physicsMaxH = (_u * _u) / (2f * G);

            switch (_activeMode)
            {
                case 0:
                    // The measuring speed is capped at u, since speed only falls on the way up;
                    // with the defaults h = (39.2² − 19.6²)/19.6 = 58.8 m, reached after (39.2 −
                    // 19.6)/9.8 = 2 s.
                    float measureV = Mathf.Min(_v, _u);
                    _physicsMeasureV = measureV;
                    _physicsMeasureH = Mathf.Max((_u * _u - measureV * measureV) / (2f * G), 0f);
                    _physicsTimeToMeasure = (_u - measureV) / G;
                    break;

                case 1:
                    // Time is capped at u/g, the moment of the peak, so speed and height never
                    // pass beyond the top of the climb.
                    float measureT = Mathf.Min(_t, _u / G);
                    _physicsTimeToMeasure = measureT;
                    _physicsMeasureH = Mathf.Max(_u * measureT - 0.5f * G * measureT * measureT, 0f);
                    _physicsMeasureV = Mathf.Max(_u - G * measureT, 0f);
                    break;

                case 2:
                    // Heights above the peak are capped at H; the rising-branch time is then found
                    // by TimeToHeight.
                    _physicsMeasureH = Mathf.Min(_h, _physicsMaxH);
                    _physicsMeasureV = Mathf.Sqrt(Mathf.Max(_u * _u - 2f * G * _physicsMeasureH, 0f));
                    _physicsTimeToMeasure = TimeToHeight(_physicsMeasureH);
                    break;

                case 3:
                    _physicsMeasureH = _physicsMaxH * 0.5f;
                    _physicsMeasureV = Mathf.Sqrt(Mathf.Max(_u * _u - 2f * G * _physicsMeasureH, 0f));
                    _physicsTimeToMeasure = TimeToHeight(_physicsMeasureH);
                    break;

                case 4:
                    _physicsMeasureH = 0f;
                    _physicsMeasureV = _u;
                    _physicsTimeToMeasure = 0f;
                    break;
            }

            // Ek = ½mv², computed once per run and shown on the label when the animation ends.
            _ek = 0.5f * _m * _physicsMeasureV * _physicsMeasureV;

            // When the target is reached almost at once, as in mode 4 where the time is 0, the run
            // lasts 0.5 s; otherwise animationDuration with a 0.5 s floor.
            _simDuration = _physicsTimeToMeasure <= 0.01f ? 0.5f : Mathf.Max(animationDuration, 0.5f);

            // Reset of the ball, the readout sentinels and the labels, so a second run starts from
            // the ground with fresh text.
            PlaceAtStart();
            _currentTime = 0f;
            _lastDispH = float.MinValue;
            _lastDispT = float.MinValue;
            _lastDispV = float.MinValue;
            _ekShown = false;
            _isSimulating = true;

            if (ekLabel) ekLabel.text = string.Empty;
            if (heightLabel) heightLabel.text = "h =  0 m";
            if (timeLabel) timeLabel.text = "t = 0 s";
            HideEkPanelInstant();
        }

        /// <summary>
        /// Solves h = ut − ½gt² for the earlier root, t = (u − √(u² − 2gh))/g. For u = 49 and h =
        /// 50 this gives (49 − 37.70)/9.8 ≈ 1.15 s; a height above the peak returns the peak time
        /// u/g.
        /// </summary>
        private float TimeToHeight(float targetH)
        {
            float inner = _u * _u - 2f * G * targetH;
            if (inner < 0f)
                return _u / G;
            return (_u - Mathf.Sqrt(inner)) / G;
        }

        /// <summary>
        /// Stops any animation, recomputes the target height and speed for the current inputs, puts
        /// the ball on the ground, clears the labels, hides the Ek panel and redraws the text.
        /// </summary>
        private void ResetSimulation()
        {
            _isSimulating = false;
            _currentTime = 0f;
            _ekShown = false;
            _physicsMaxH = (_u * _u) / (2f * G);
            _physicsMeasureH = ComputeMeasureHeightPreview();
            _physicsMeasureV = Mathf.Sqrt(Mathf.Max(_u * _u - 2f * G * _physicsMeasureH, 0f));

            PlaceAtStart();

            if (heightLabel) heightLabel.text = "h =  0 m";
            if (ekLabel) ekLabel.text = string.Empty;
            if (timeLabel) timeLabel.text = "t = 0 s";
            HideEkPanelInstant();

            RefreshUI();
        }

        /// <summary>
        /// Gives the same target height RunSimulation would work out for the current mode, without
        /// starting a run; an unknown mode, such as -1 before the first mode change, gives 0.
        /// </summary>
        private float ComputeMeasureHeightPreview()
        {
            float fullH = (_u * _u) / (2f * G);
            switch (_activeMode)
            {
                case 0:
                    return Mathf.Max((_u * _u - Mathf.Min(_v, _u) * Mathf.Min(_v, _u)) / (2f * G), 0f);

                case 1:
                    float t = Mathf.Min(_t, _u / G);
                    return Mathf.Max(_u * t - 0.5f * G * t * t, 0f);

                case 2:
                    return Mathf.Min(_h, fullH);

                case 3:
                    return fullH * 0.5f;

                case 4:
                    return 0f;

                default:
                    return 0f;
            }
        }

        /// <summary>
        /// Height after ratio × the time to the target, from h = ut − ½gt², kept between 0 and the
        /// target height so the ball never overshoots it.
        /// </summary>
        private float GetPhysicsHeightAt(float ratio)
        {
            if (_u <= 0.01f)
                return 0f;
            float t = ratio * _physicsTimeToMeasure;
            float h = _u * t - 0.5f * G * t * t;
            return Mathf.Min(Mathf.Max(h, 0f), _physicsMeasureH);
        }

        /// <summary>
        /// Speed v = u − gt at the same scaled time, never below zero.
        /// </summary>
        private float GetPhysicsVelocityAt(float ratio)
        {
            if (_u <= 0.01f)
                return 0f;
            float t = ratio * _physicsTimeToMeasure;
            return Mathf.Max(_u - G * t, 0f);
        }

        #endregion

        #region Ball Animation

        private void AnimateBall(float ratio)
        {
            if (!_ballTr)
                return;
            float physH = GetPhysicsHeightAt(ratio);
            SetBallToHeight(physH);
        }

        /// <summary>
        /// Keeps the ball's current x and z and changes only its height.
        /// </summary>
        private void SetBallToHeight(float physH)
        {
            if (!_ballTr)
                return;
            float wy = MapHeightToWorldY(physH);
            _ballTr.position = new Vector3(ballObject.transform.position.x, wy, ballObject.transform.position.z);
            UpdateHeightRuler(wy);
        }

        /// <summary>
        /// Maps physical height linearly from [0, H] to [groundY, peakY]. With H = 78.4 m, a target
        /// of 58.8 m and the default -3 to 3 range: 58.8/78.4 = 0.75, giving y = 1.5. The 0.01
        /// floor avoids dividing by zero when u is 0.
        /// </summary>
        private float MapHeightToWorldY(float physH)
        {
            float maxH = Mathf.Max(_physicsMaxH, 0.01f);
            float t = Mathf.Clamp01(physH / maxH);
            return Mathf.Lerp(groundY, peakY, t);
        }

        private void PlaceAtStart()
        {
            if (!_ballTr)
                return;
            _ballTr.position = new Vector3(ballObject.transform.position.x, groundY, ballObject.transform.position.z);
            UpdateHeightRuler(groundY);
        }

        private void UpdateHeightRuler(float currentY)
        {
            if (!heightRuler)
                return;
            heightRuler.enabled = showVisualAids;
            if (!showVisualAids)
                return;
            heightRuler.SetPosition(0, new Vector3(ballX + .7f, groundY, ballZ));
            heightRuler.SetPosition(1, new Vector3(ballX + .7f, currentY, ballZ));
        }

        #endregion

        #region Live Readouts

        /// <summary>
        /// Values are rounded to one decimal and a label is written only when its rounded value
        /// changes, so the text is not rebuilt every frame.
        /// </summary>
        private void UpdateLiveReadouts(float ratio)
        {
            float dh = GetPhysicsHeightAt(ratio);
            float dv = GetPhysicsVelocityAt(ratio);
            // Shown time is physics time from launch, not the wall-clock time of the animation.
            float dt = ratio * _physicsTimeToMeasure;

            float roundedH = Mathf.Round(dh * 10f) / 10f;
            float roundedV = Mathf.Round(dv * 10f) / 10f;
            float roundedT = Mathf.Round(dt * 10f) / 10f;

            if (Mathf.Abs(roundedH - _lastDispH) > 0.05f)
            {
                _lastDispH = roundedH;
                if (heightLabel)
                    heightLabel.text = $"h = {roundedH} m";
            }

            if (Mathf.Abs(roundedV - _lastDispV) > 0.05f)
                _lastDispV = roundedV;

            if (!(Mathf.Abs(roundedT - _lastDispT) > 0.01f))
                return;
            _lastDispT = roundedT;
            if (timeLabel)
                timeLabel.text = $"t = {roundedT} s";
        }

        #endregion

        #region UI Refresh

        /// <summary>
        /// The question label is always refreshed, but the solution panels wait until no animation
        /// is running and need the info and first equation panels to be assigned.
        /// </summary>
        private void RefreshUI()
        {
            UpdateExampleLabel();

            if (_isSimulating || panelInfoTxt == null || eq1ExplanationTxt == null)
                return;

            string vM = Var(ColM, _m);
            string vU = Var(ColU, _u);
            string vV = Var(ColV, _v);
            string vT = Var(ColT, _t);
            string vH = Var(ColH, _h);

            // Given-data summary for the mode, in Bengali, passed through MultiLangText.Process;
            // mode -1 falls to the last branch.
            panelInfoTxt.text = Utilities.TextRenderSystem.MultiLangText.Process(_activeMode switch
            {
                0 => "ভর m = " + _m + "kg " +
                     "\nনিক্ষেপের বেগ u= " + _u + "ms<sup>-1</sup> " +
                     "\nসরবর্তী বেগ v=" + _v + "ms<sup>-1</sup> " +
                     "\nঅভিকর্ষজ ত্বরণ  g = 9.8 ms<sup>-2</sup>",

                1 => "ভর m = " + _m + "kg " +
                     "\nআদিবেগ u= " + _u + "ms<sup>-1</sup> " +
                     "\nসময় t=" + _t + "s" +
                     "\nঅভিকর্ষজ ত্বরণ  g = 9.8 ms<sup>-2</sup>",

                2 => "ভর m = " + _m + "kg " +
                     "\nআদিবেগ u= " + _u + "ms<sup>-1</sup> " +
                     "\nউচ্চতা h = " + _h + "m " +
                     "\nঅভিকর্ষজ ত্বরণ  g = 9.8 ms<sup>-2</sup>",

                3 => "ভর m = " + _m + "kg " +
                     "\nআদিবেগ u= " + _u + "ms<sup>-1</sup> " +
                     "\nসর্বোচ্চ উচ্চতা H, সেখানে v = 0 " +
                     "\nঅভিকর্ষজ ত্বরণ  g = 9.8 ms<sup>-2</sup>",

                _ => "ভর m = " + _m + "kg " +
                     "\nআদিবেগ u= " + _u + "ms<sup>-1</sup> " +
                     "\nঅভিকর্ষজ ত্বরণ  g = 9.8 ms<sup>-2</sup>"
            });

            switch (_activeMode)
            {
                case 0:
                {
                    // Uses _v exactly as entered for the worked answer.
                    float ek0 = 0.5f * _m * _v * _v;
                    eq1ExplanationTxt.text =
                        "\\quad " +
                        "\\mathbf{E_k = \\frac{1}{2}mv^2}" +
                        " \\\\" +
                        "\\quad " +
                        $"E_k = \\tfrac{{1}}{{2}} \\times {vM} \\times {vV}^2";
                    eq1ResultTxt.text =
                        "\\quad \\therefore \\boxed{E_k = " + Num(ek0) + "\\ \\text{J}}";
                    eq2ExplanationTxt.text = string.Empty;
                    eq2ResultTxt.text = string.Empty;
                    break;
                }

                case 1:
                {
                    // Speed after t seconds, floored at zero like GetPhysicsVelocityAt; the result
                    // is shown in the result colour in the second equation.
                    float v1 = Mathf.Max(_u - G * _t, 0f);
                    float ek1 = 0.5f * _m * v1 * v1;
                    string rv1 = Var(ColResult, v1);
                    eq1ExplanationTxt.text =
                        "\\quad " +
                        "\\mathbf{v = u - gt}" +
                        " \\\\" +
                        "\\quad " +
                        $"v = {vU} - 9.8 \\times {vT}";
                    eq1ResultTxt.text =
                        "\\quad \\therefore v = " + Num(v1) + "\\ \\text{ms}^{-1}";
                    eq2ExplanationTxt.text =
                        "\\quad " +
                        "\\mathbf{E_k = \\frac{1}{2}mv^2}" +
                        " \\\\" +
                        "\\quad " +
                        $"E_k = \\tfrac{{1}}{{2}} \\times {vM} \\times {rv1}^2";
                    eq2ResultTxt.text =
                        "\\quad \\therefore \\boxed{E_k = " + Num(ek1) + "\\ \\text{J}}";
                    break;
                }

                case 2:
                {
                    float hMax2 = (_u * _u) / (2f * G);
                    float dH2 = Mathf.Min(_h, hMax2);
                    // v22 already holds v², so Ek is ½m × v22 with no further squaring; e.g. 0.5 ×
                    // 2 × 1421 = 1421 J.
                    float v22 = Mathf.Max(_u * _u - 2f * G * dH2, 0f);
                    float ek2 = 0.5f * _m * v22;
                    string rv2 = Var(ColResult, v22);
                    eq1ExplanationTxt.text =
                        "\\quad " +
                        "\\mathbf{v^2 = u^2 - 2gh}" +
                        " \\\\" +
                        "\\quad " +
                        $"v^2 = {vU}^2 - 2 \\times 9.8 \\times {vH}";
                    eq1ResultTxt.text =
                        "\\quad \\therefore v^2 = " + Num(v22) + "\\ \\text{m}^2\\text{s}^{-2}";
                    eq2ExplanationTxt.text =
                        "\\quad " +
                        "\\mathbf{E_k = \\frac{1}{2}mv^2 = \\frac{1}{2}m(u^2 - 2gh)}" +
                        " \\\\" +
                        "\\quad " +
                        $"E_k = \\tfrac{{1}}{{2}} \\times {vM} \\times {rv2}";
                    eq2ResultTxt.text =
                        "\\quad \\therefore \\boxed{E_k = " + Num(ek2) + "\\ \\text{J}}";
                    break;
                }

                case 3:
                {
                    float H3 = (_u * _u) / (2f * G);
                    float h3 = H3 / 2f;
                    // Closed form ¼mu², equal to ½m(u² − 2g·H/2); for m = 2 and u = 49 it gives
                    // 1200.5 J, the same as the animated run.
                    float ek3 = 0.25f * _m * _u * _u;
                    string rh3 = Var(ColResult, h3);
                    eq1ExplanationTxt.text =
                        "\\quad " +
                        "H = \\frac{u^2}{2g} \\quad [\\because v = 0]" +
                        " \\\\" +
                        "\\quad " +
                        "\\Rightarrow h = \\frac{H}{2} = \\frac{u^2}{4g}" +
                        " \\\\" +
                        "\\quad " +
                        $"\\Rightarrow h = \\frac{{{vU}^2}}{{4 \\times 9.8}}";
                    eq1ResultTxt.text =
                        "\\quad \\therefore h = " + Num(h3) + "\\ \\text{m}";
                    eq2ExplanationTxt.text =
                        "\\quad " +
                        "\\mathbf{E_k = \\frac{1}{2}m(u^2 - 2gh)}" +
                        " \\\\" +
                        "\\quad " +
                        "E_k = \\tfrac{1}{2}m\\left(u^2 - \\frac{u^2}{2}\\right) = \\tfrac{1}{4}mu^2" +
                        " \\\\" +
                        "\\quad " +
                        $"E_k = \\tfrac{{1}}{{4}} \\times {vM} \\times {vU}^2 \\quad [h = {rh3}]";
                    eq2ResultTxt.text =
                        "\\quad \\therefore \\boxed{E_k = " + Num(ek3) + "\\ \\text{J}}";
                    break;
                }

                case 4:
                {
                    // At launch v = u, so this is ½mu²; for m = 2 and u = 39.2 it gives 1536.64 J.
                    float ek4 = 0.5f * _m * _u * _u;
                    eq1ExplanationTxt.text =
                        "\\quad " +
                        "\\mathbf{E_k = \\frac{1}{2}mu^2}" +
                        " \\\\" +
                        "\\quad " +
                        "[\\because v = u]" +
                        " \\\\" +
                        "\\quad " +
                        $"E_k = \\tfrac{{1}}{{2}} \\times {vM} \\times {vU}^2";
                    eq1ResultTxt.text =
                        "\\quad \\therefore \\boxed{E_k = " + Num(ek4) + "\\ \\text{J}}";
                    eq2ExplanationTxt.text = string.Empty;
                    eq2ResultTxt.text = string.Empty;
                    break;
                }
            }
        }

        /// <summary>
        /// Formats with at most two decimals and no trailing zeros, e.g. 39.2 becomes "39.2" and
        /// 1.153 becomes "1.15".
        /// </summary>
        private static string Num(float val)
        {
            return val.ToString("0.##");
        }

        /// <summary>
        /// Wraps a number, formatted as in Num, in a TEXDraw \color command with the given colour
        /// code.
        /// </summary>
        private static string Var(string hex, float val)
        {
            return "\\color{" + hex + "}{" + val.ToString("0.##") + "}";
        }

        private static string Sym(string hex, string sym)
        {
            return "\\color{" + hex + "}{" + sym + "}";
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Toggles the control's parent when it has one, so a label sharing that parent hides with
        /// it; otherwise toggles the control itself. Null controls are skipped.
        /// </summary>
        private static void SetGroupActive(TMP_InputField input, Slider slider, bool state)
        {
            if (input != null)
            {
                Transform parent = input.transform.parent;
                ((parent != null) ? parent.gameObject : input.gameObject).SetActive(state);
            }

            if (slider == null)
                return;

            Transform sliderParent = slider.transform.parent;
            ((sliderParent != null) ? sliderParent.gameObject : slider.gameObject).SetActive(state);
        }

        private static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s)
                return;
            s.minValue = min;
            s.maxValue = max;
        }

        /// <summary>
        /// Links one slider and one input field to a single value callback; does nothing unless
        /// both are assigned.
        /// </summary>
        private static void SetupBidirectional(TMP_InputField input, Slider slider, System.Action<float> onValueChange)
        {
            if (!slider || !input)
                return;

            slider.onValueChanged.AddListener(val =>
            {
                onValueChange(val);
                // Text is rewritten only when the field is not focused, so dragging the slider
                // never overwrites what the user is typing.
                if (!input.isFocused)
                    input.SetTextWithoutNotify(val.ToString("0.##"));
            });

            // Typed values outside the slider range widen the range instead of being clamped; e.g.
            // typing 250 for a launch speed raises that slider's max from 200 to 250. Text that
            // does not parse is ignored.
            input.onValueChanged.AddListener(text =>
            {
                if (!float.TryParse(text, out var val))
                    return;
                if (val > slider.maxValue)
                    slider.maxValue = val;
                if (val < slider.minValue)
                    slider.minValue = val;
                // Set without notify so the slider listener does not run the callback a second
                // time and rewrite the text mid-typing.
                slider.SetValueWithoutNotify(val);
                onValueChange(val);
            });

            // Tidies the text to the same two-decimal format once editing ends.
            input.onEndEdit.AddListener(text =>
            {
                if (!float.TryParse(text, out var val))
                    return;
                input.SetTextWithoutNotify(val.ToString("0.##"));
            });
        }

        /// <summary>
        /// Writes the backing fields first, then the controls without firing listeners, so
        /// RefreshUI does not run once per field; the caller redraws afterwards.
        /// </summary>
        private void SetModeDefaults(float m, float u, float v, float t, float h)
        {
            _m = m;
            _u = u;
            _v = v;
            _t = t;
            _h = h;

            SetSafeUI(inputM, sliderM, m);
            SetSafeUI(inputU, sliderU, u);
            SetSafeUI(inputV, sliderV, v);
            SetSafeUI(inputT, sliderT, t);
            SetSafeUI(inputH, sliderH, h);
        }

        private static void SetSafeUI(TMP_InputField input, Slider slider, float value)
        {
            slider?.SetValueWithoutNotify(value);
            input?.SetTextWithoutNotify(value.ToString("0.##"));
        }

        /// <summary>
        /// Writes the word problem for the current mode in Bengali from the current values
        /// formatted by Num; an unknown mode writes an empty string.
        /// </summary>
        private void UpdateExampleLabel()
        {
            if (!exampleLabel)
                return;
            
            string sM = Num(_m);
            string sU = Num(_u);
            string sT = Num(_t);
            string sV = Num(_v);
            string sH = Num(_h);

            exampleLabel.text = Utilities.TextRenderSystem.MultiLangText.Process(_activeMode switch
            {
                0 => $"{sM} kg ভরের একটি বস্তুকে {sU} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করা হলো। বস্তুটির বেগের মান যখন {sV} ms<sup>-1</sup> তখন গতিশক্তি কত?",
                1 => $"{sM} kg ভরের একটি বস্তুকে {sU} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করলে {sT} s পর বস্তুটির গতিশক্তি কত?",
                2 => $"{sM} kg ভরের একটি বস্তুকে {sU} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করা হলো। বস্তুটি যখন {sH} m উচ্চতায় উঠবে তখন এর গতিশক্তি কত?",
                3 => $"{sM} kg ভরের একটি বস্তুকে {sU} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করলে সর্বোচ্চ উচ্চতার অর্ধেক উচ্চতায় বস্তুটির গতিশক্তি কত?",
                4 => $"{sM} kg ভরের একটি বস্তুকে {sU} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করা হলো। নিক্ষেপের মুহূর্তে বস্তুটির গতিশক্তি কত?",
                _ => string.Empty
            });
        }

        #endregion

    }
}
