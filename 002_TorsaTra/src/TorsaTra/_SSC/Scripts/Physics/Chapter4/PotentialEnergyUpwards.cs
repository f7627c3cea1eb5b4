/*
 * Simulates a ball thrown straight up and computes its potential energy mgh for one of five
 * problem setups picked from a dropdown. Input fields and sliders are bound both ways and write
 * into the shared _m, _u, _v, _t and _h fields, and each change calls RefreshUI to rebuild the
 * question text and the TEXDraw worked solution. RunSimulation fixes the target height, the
 * physics time to reach it and Ep. Update then advances a normalised ratio each frame, which
 * drives the ball position, the ruler and the h and t readouts. When the ratio reaches 1, the ball
 * is snapped to the target and the Ep panel pops in with a DOTween sequence. ResetSimulation and
 * mode changes put everything back at ground level.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using TexDrawLib;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Scripts.Physics.Chapter4
{
    /// <summary>
    /// Chapter 4 — Potential Energy of an object thrown upward.
    ///
    /// 5 problem modes (dropdown at index 0–4):
    ///   0 — m, u, t known  →  h = ut − ½gt²,  Ep = mgh
    ///   1 — m, u     known →  maxH = u²/2g,    Ep = mgh
    ///   2 — m, u     known →  h = u²/4g,        Ep = mgh
    ///   3 — m, h     known →  Ep = mgh directly
    ///   4 — m, u, v  known →  h = (u²−v²)/2g,  Ep = mgh
    ///
    /// UI per mode: shows only the inputs needed for that mode.
    /// Animation: ball rises from groundY to peakY while height & time readouts update.
    /// On animation end: Ep value pops in via DOTween scale-pop + fade.
    /// </summary>
    public class PotentialEnergyUpwards : MonoBehaviour
    {
        // ── Constants ─────────────────────────────────────────────────────────

        private const float G = 9.8f;

        // Colour-coded TEXDraw math equation variables
        private const string ColM = "FF6B6B"; // Red for Mass
        private const string ColU = "4ECDC4"; // Cyan for Velocity (u)
        private const string ColV = "B084CC"; // Purple for Final Velocity (v)
        private const string ColT = "FFD93D"; // Yellow for Time (t)
        private const string ColH = "95E1D3"; // Green for Height (h)
        private const string ColResult = "FFA500"; // Orange for calculated results

        // ── Scene references ──────────────────────────────────────────────────

        public GameObject ballObject;
        /// <summary>
        /// Used only for the height ruler's x and z, offset by 0.7; the ball itself keeps the x and
        /// z of its current transform.
        /// </summary>
        public float ballX;
        public float ballZ;
        public LineRenderer heightRuler;
        /// <summary>
        /// Read again on every ruler update, so toggling it at runtime shows or hides the ruler on
        /// the next ball move.
        /// </summary>
        public bool showVisualAids;

        [Header("UI — Mode")]
        public TMP_Dropdown modeDropdown;

        [Header("UI — Inputs")]
        public TMP_InputField inputM; public Slider sliderM;
        public TMP_InputField inputU; public Slider sliderU;
        public TMP_InputField inputV; public Slider sliderV;
        public TMP_InputField inputT; public Slider sliderT;
        public TMP_InputField inputH; public Slider sliderH;

        [Header("UI — Text Panels")]
        [SerializeField] private TextMeshProUGUI exampleLabel;
        [SerializeField] private TextMeshProUGUI panelInfoTxt;
        [SerializeField] private TEXDraw eq1ExplanationTxt;
        [SerializeField] private TEXDraw eq1ResultTxt;
        [SerializeField] private TEXDraw eq2ExplanationTxt;
        [SerializeField] private TEXDraw eq2ResultTxt;

        [Header("UI — Live Readouts")]
        [SerializeField] private TextMeshProUGUI heightLabel;
        [SerializeField] private TextMeshProUGUI epLabel;
        [SerializeField] private Image epPanel;
        [SerializeField] private TextMeshProUGUI timeLabel;

        [Header("UI — Buttons")]
        public Button simulateButton;
        public Button restartButton;

        [Header("UI — EP Panel Popup (DOTween)")]
        [SerializeField] private float epPopDuration = 0.35f;
        [SerializeField] private float epPopStartScale = 0.6f;
        [SerializeField] private Ease epPopEase = Ease.OutBack;

        // ── Y positions ───────────────────────────────────────────────────────
        public float groundY = -3f;
        public float peakY = 3f;

        // ── Runtime values ────────────────────────────────────────────────────

        private float _m, _u, _v, _t, _h, _ep;
        /// <summary>
        /// Peak height u²/2g of the current throw. MapHeightToWorldY scales every displayed height
        /// against it, so the peak lands on peakY.
        /// </summary>
        private float _physicsMaxH;
        /// <summary>
        /// Height the animation ends at and the height the final Ep is computed from; in modes 3
        /// and 4 it is capped at the peak.
        /// </summary>
        private float _physicsMeasureH;
        /// <summary>
        /// Physics seconds needed to reach the target height; the fixed-length animation is
        /// stretched over this span for the time readout.
        /// </summary>
        private float _physicsTimeToMeasure;

        /// <summary>
        /// Last rounded values written to the labels. float.MinValue makes the first comparison in
        /// UpdateLiveReadouts differ, so the first frame writes both texts.
        /// </summary>
        private float _lastDispH = float.MinValue;
        private float _lastDispT = float.MinValue;

        // ── Animation ─────────────────────────────────────────────────────────

        public float animationDuration = 2.5f;
        /// <summary>
        /// Real seconds the animation lasts, independent of the physics time it represents.
        /// </summary>
        private float _simDuration;
        private float _currentTime;
        private bool _isSimulating;
        /// <summary>
        /// Guards the end-of-animation block so the Ep text and pop happen once per run.
        /// </summary>
        private bool _epShown;

        // ── Mode‐change guard ─────────────────────────────────────────────────

        private int _activeMode = -1;

        // ── Runtime (cached) ──────────────────────────────────────────────────

        private Transform _ballTr;
        private CanvasGroup _epCg;
        private RectTransform _epRt;
        /// <summary>
        /// Running pop-in tween. It is killed before a new pop, on hide and on disable, so two
        /// sequences never drive the panel at once.
        /// </summary>
        private Sequence _epSeq;

        // ── Unity lifecycle ───────────────────────────────────────────────────

        private void Awake()
        {
            // Awake runs before OnEnable, so the transform and Ep panel are cached before
            // OnEnable's ResetSimulation places the ball and hides the panel.
            if (ballObject != null) _ballTr = ballObject.transform;
            if (heightRuler != null) heightRuler.enabled = showVisualAids;
            CacheEpPanel();
        }

        /// <summary>
        /// On the first enable this runs before Start while _activeMode is still -1. The height
        /// preview is then 0 and no equations are filled until Start's OnModeChanged loads a real
        /// mode.
        /// </summary>
        private void OnEnable() { ResetSimulation(); }

        private void OnDisable()
        {
            // Stops the pop tween if the object is disabled mid-animation.
            _epSeq?.Kill();
        }

        private void Start()
        {
            simulateButton?.onClick.AddListener(RunSimulation);
            restartButton?.onClick.AddListener(ResetSimulation);
            modeDropdown?.onValueChanged.AddListener(OnModeChanged);

            // Starting slider ranges; SetupBidirectional widens them when a value outside them is
            // typed.
            SetupSliderRange(sliderM, 0f, 100f);
            SetupSliderRange(sliderU, 0f, 200f);
            SetupSliderRange(sliderV, 0f, 200f);
            SetupSliderRange(sliderT, 0f, 60f);
            SetupSliderRange(sliderH, 0f, 500f);

            // Each binding stores the parsed value in its field and rebuilds the text, which is
            // how RefreshUI learns of edits.
            SetupBidirectional(inputM, sliderM, val => { _m = val; RefreshUI(); });
            SetupBidirectional(inputU, sliderU, val => { _u = val; RefreshUI(); });
            SetupBidirectional(inputV, sliderV, val => { _v = val; RefreshUI(); });
            SetupBidirectional(inputT, sliderT, val => { _t = val; RefreshUI(); });
            SetupBidirectional(inputH, sliderH, val => { _h = val; RefreshUI(); });

            // Because _activeMode starts at -1, this first call always passes the same-mode guard
            // and applies the defaults for the dropdown's current value.
            OnModeChanged(modeDropdown != null ? modeDropdown.value : 0);
        }

        private void Update()
        {
            if (!_isSimulating) return;

            _currentTime += Time.deltaTime;
            // The clamp holds the last frame at exactly 1 even when deltaTime overshoots;
            // _simDuration is at least 0.5, so there is no division by zero.
            float ratio = Mathf.Clamp01(_currentTime / _simDuration);

            AnimateBall(ratio);
            UpdateLiveReadouts(ratio);

            if (ratio >= 1f)
            {
                _isSimulating = false;
                // Ends the run with the ball on the target height computed by RunSimulation.
                SetBallToHeight(_physicsMeasureH);

                // If epLabel is not assigned, the panel never pops; _epShown stops a repeat if
                // this block is reached again.
                if (_epShown || epLabel == null) return;
                epLabel.text = $"E<sub>p</sub> = {Num(_ep)} J";
                _epShown = true;
                PopEpPanel();
            }
        }

        // ── EP panel (DOTween) ────────────────────────────────────────────────

        private void CacheEpPanel()
        {
            if (epPanel == null) return;
            _epRt = epPanel.rectTransform;
            // Reuses an existing CanvasGroup or adds one, so alpha and raycast blocking can be
            // driven on the Image's object.
            _epCg = epPanel.GetComponent<CanvasGroup>();
            if (_epCg == null) _epCg = epPanel.gameObject.AddComponent<CanvasGroup>();
            HideEpPanelInstant();
        }

        private void HideEpPanelInstant()
        {
            _epSeq?.Kill(); _epSeq = null;
            if (_epCg == null) return;
            _epCg.alpha = 0f;
            _epCg.blocksRaycasts = false;
            // Resetting the scale here makes the next pop start from epPopStartScale, e.g. 0.6,
            // rather than full size.
            _epRt.localScale = Vector3.one * epPopStartScale;
        }

        private void PopEpPanel()
        {
            if (_epCg == null) return;
            _epSeq?.Kill();

            _epCg.alpha = 0f;
            // Raycasts are enabled only while shown; HideEpPanelInstant turns them off so the
            // invisible panel does not catch clicks.
            _epCg.blocksRaycasts = true;
            _epRt.localScale = Vector3.one * epPopStartScale;

            // Scale and fade start together, and the fade takes 60% of the time, 0.21 s of the
            // default 0.35 s. SetUpdate(true) makes the tween ignore Time.timeScale, and SetLink
            // ties its life to this GameObject.
            _epSeq = DOTween.Sequence()
                .Append(_epRt.DOScale(1f, epPopDuration).SetEase(epPopEase))
                .Join(_epCg.DOFade(1f, epPopDuration * 0.6f).SetEase(Ease.OutQuad))
                .SetUpdate(true)
                .SetLink(gameObject);
        }

        // ── Mode change ───────────────────────────────────────────────────────

        private void OnModeChanged(int mode)
        {
            // Re-selecting the current mode returns early, so it keeps the typed values instead of
            // reloading the defaults.
            if (_activeMode == mode) return;
            _activeMode = mode;

            // Reset visibility to default state (all visible)
            SetGroupActive(inputM, sliderM, true);
            SetGroupActive(inputU, sliderU, true);
            SetGroupActive(inputV, sliderV, true);
            SetGroupActive(inputT, sliderT, true);
            SetGroupActive(inputH, sliderH, true);

            // Each case hides the rows its formula does not use and loads default values;
            // SetModeDefaults takes them in the order m, u, v, t, h.
            switch (mode)
            {
                case 0:
                    SetGroupActive(inputV, sliderV, false);
                    SetGroupActive(inputH, sliderH, false);
                    // Defaults give h = 40×2 − ½×9.8×4 = 60.4 m and Ep = 2×9.8×60.4 = 1183.84 J.
                    SetModeDefaults(2f, 40f, 0f, 2f, 0f);
                    break;
                case 1:
                    SetGroupActive(inputV, sliderV, false);
                    SetGroupActive(inputT, sliderT, false);
                    SetGroupActive(inputH, sliderH, false);
                    // u = 49 gives a peak of 2401/19.6 = 122.5 m reached at 5 s, so Ep =
                    // 2×9.8×122.5 = 2401 J.
                    SetModeDefaults(2f, 49f, 0f, 0f, 0f);
                    break;
                case 2:
                    SetGroupActive(inputV, sliderV, false);
                    SetGroupActive(inputT, sliderT, false);
                    SetGroupActive(inputH, sliderH, false);
                    // Same inputs as mode 1; half of the 122.5 m peak is 61.25 m, giving Ep =
                    // 2×9.8×61.25 = 1200.5 J.
                    SetModeDefaults(2f, 49f, 0f, 0f, 0f);
                    break;
                case 3:
                    SetGroupActive(inputV, sliderV, false);
                    SetGroupActive(inputT, sliderT, false);
                    // The u row stays in use here: u sets the 122.5 m peak that caps the animated
                    // height. 80 m gives Ep = 3×9.8×80 = 2352 J.
                    SetModeDefaults(3f, 49f, 0f, 0f, 80f);
                    break;
                case 4:
                    SetGroupActive(inputT, sliderT, false);
                    SetGroupActive(inputH, sliderH, false);
                    // With v = 19.6, h = (2401 − 384.16)/19.6 = 102.9 m, reached after (49 −
                    // 19.6)/9.8 = 3 s, so Ep = 3×9.8×102.9 = 3025.26 J.
                    SetModeDefaults(3f, 49f, 19.6f, 0f, 0f);
                    break;
            }

            // The defaults were set without notifications, so this reset places the ball, clears
            // the readouts and rebuilds the text for the new mode.
            ResetSimulation();
        }

        // ── Simulation ────────────────────────────────────────────────────────

        private void RunSimulation()
        {
            // The peak comes first because modes 1 to 4 derive or cap their target from it, and
            // MapHeightToWorldY scales against it.
            _physicsMaxH = _u * _u / (2f * G);

            switch (_activeMode)
            {
                case 0:
                    float t0 = _t;
                    // t0 is the time as typed, so past the peak the formula follows the fall.
                    // For example u = 40 and t = 5 gives h = 200 − 122.5 = 77.5 m on the way down.
                    _physicsMeasureH = Mathf.Max(_u * t0 - 0.5f * G * t0 * t0, 0f);
                    _physicsTimeToMeasure = t0;
                    break;
                case 1:
                    _physicsMeasureH = _physicsMaxH;
                    // Time to the top, from v = u − gt with v = 0; 49/9.8 = 5 s.
                    _physicsTimeToMeasure = _u / G;
                    break;
                case 2:
                    _physicsMeasureH = _physicsMaxH * 0.5f;
                    // TimeToHeight gives the time on the way up, about 1.46 s for 61.25 m at u =
                    // 49.
                    _physicsTimeToMeasure = TimeToHeight(_physicsMeasureH);
                    break;
                case 3:
                    // A typed h above the peak is capped to the peak for the animation and for the
                    // Ep shown at the end.
                    _physicsMeasureH = Mathf.Min(_h, _physicsMaxH);
                    _physicsTimeToMeasure = TimeToHeight(_physicsMeasureH);
                    break;
                case 4:
                    // Max with 0 covers v greater than u, where the formula goes negative; the
                    // result is then capped at the peak.
                    float hTgt = Mathf.Max((_u * _u - _v * _v) / (2f * G), 0f);
                    _physicsMeasureH = Mathf.Min(hTgt, _physicsMaxH);
                    // Time from v = u − gt solved for t.
                    _physicsTimeToMeasure = (_u - _v) / G;
                    break;
            }

            // Ep is fixed here for the whole run, so input edits during the animation do not
            // change the value popped at the end.
            _ep = _m * G * _physicsMeasureH;
            // The animation length is never below 0.5 s, whatever the inspector value.
            _simDuration = Mathf.Max(animationDuration, 0.5f);

            PlaceAtStart();
            _currentTime = 0f;
            // Resetting to float.MinValue forces the first readout frame to write both labels.
            _lastDispH = float.MinValue;
            _lastDispT = float.MinValue;
            _epShown = false;
            _isSimulating = true;

            if (epLabel) epLabel.text = string.Empty;
            if (heightLabel) heightLabel.text = $"h = 0 m";
            if (timeLabel) timeLabel.text = $" t = 0 s";
            // Also kills any pop still running from a previous run.
            HideEpPanelInstant();
        }

        /// <summary>
        /// Solves h = ut − ½gt² for t and takes the smaller root, the time on the way up. For u =
        /// 49 and h = 61.25, disc = 2401 − 1200.5 = 1200.5, √disc ≈ 34.65, so t ≈ (49 − 34.65)/9.8
        /// ≈ 1.46 s.
        /// </summary>
        private float TimeToHeight(float targetH)
        {
            float disc = _u * _u - 2f * G * targetH;
            // A target above the peak makes the discriminant negative, and the peak time u/g is
            // returned instead.
            if (disc < 0f) return _u / G;
            return (_u - Mathf.Sqrt(disc)) / G;
        }

        private void ResetSimulation()
        {
            _isSimulating = false;
            _currentTime = 0f;
            _epShown = false;

            // Recomputed so the world-height mapping matches the current u even before a run.
            _physicsMaxH = _u * _u / (2f * G);
            // Target height from the current inputs, computed without starting the animation.
            _physicsMeasureH = ComputeMeasureHeightPreview();

            PlaceAtStart();

            if (heightLabel) heightLabel.text = $"h = 0 m";
            if (epLabel) epLabel.text = string.Empty;
            if (timeLabel) timeLabel.text = $" t = 0 s";
            HideEpPanelInstant();

            // The simulation flag was cleared above, so RefreshUI's idle guard lets the equations
            // rebuild.
            RefreshUI();
        }

        /// <summary>
        /// Picks the target height the same way RunSimulation does, without times or Ep. The
        /// default branch returns 0 for mode -1 before Start.
        /// </summary>
        private float ComputeMeasureHeightPreview()
        {
            float maxH = _u * _u / (2f * G);
            switch (_activeMode)
            {
                case 0:
                    float t = _t;
                    return Mathf.Max(_u * t - 0.5f * G * t * t, 0f);
                case 1: return maxH;
                case 2: return maxH * 0.5f;
                case 3: return Mathf.Min(_h, maxH);
                case 4: return Mathf.Min(Mathf.Max((_u * _u - _v * _v) / (2f * G), 0f), maxH);
                default: return 0f;
            }
        }

        private float GetPhysicsHeightAt(float ratio)
        {
            // With u near zero the ball does not rise, so it stays on the ground.
            if (_u <= 0.01f) return 0f;
            // Maps animation progress onto physics time: ratio 0.5 with a 5 s target time
            // evaluates the curve at 2.5 s.
            float tSim = ratio * _physicsTimeToMeasure;
            // Clamped below at the ground and above at the target height. A path that rises past
            // the target, as in mode 0 with t past the peak, holds at the target instead of
            // overshooting.
            return Mathf.Min(Mathf.Max(_u * tSim - 0.5f * G * tSim * tSim, 0f), _physicsMeasureH);
        }

        private void AnimateBall(float ratio)
        {
            if (!_ballTr) return;
            SetBallToHeight(GetPhysicsHeightAt(ratio));
        }

        private void SetBallToHeight(float physH)
        {
            if (!_ballTr) return;
            float worldY = MapHeightToWorldY(physH);
            // Only y changes; x and z keep the ball's current position.
            _ballTr.position = new Vector3(ballObject.transform.position.x, worldY, ballObject.transform.position.z);
            UpdateHeightRuler(worldY);
        }

        private float MapHeightToWorldY(float physH)
        {
            // The 0.01 floor avoids dividing by zero when u is 0.
            float safeMaxH = Mathf.Max(_physicsMaxH, 0.01f);
            float fraction = Mathf.Clamp01(physH / safeMaxH);
            // Linear map: with groundY −3 and peakY 3, half the peak height lands at y = 0.
            return Mathf.Lerp(groundY, peakY, fraction);
        }

        private void PlaceAtStart()
        {
            if (!_ballTr) return;
            _ballTr.position = new Vector3(ballObject.transform.position.x, groundY, ballObject.transform.position.z);
            UpdateHeightRuler(groundY);
        }

        private void UpdateHeightRuler(float currentY)
        {
            if (!heightRuler) return;
            heightRuler.enabled = showVisualAids;
            if (!showVisualAids) return;
            heightRuler.SetPosition(0, new Vector3(ballX + 0.7f, groundY, ballZ));
            heightRuler.SetPosition(1, new Vector3(ballX + 0.7f, currentY, ballZ));
        }

        private void UpdateLiveReadouts(float ratio)
        {
            float currentH = GetPhysicsHeightAt(ratio);
            float currentT = ratio * _physicsTimeToMeasure;

            // Rounds to one decimal, e.g. 60.43 becomes 60.4.
            float roundedH = Mathf.Round(currentH * 10f) / 10f;
            float roundedT = Mathf.Round(currentT * 10f) / 10f;

            // Text is rewritten only when the rounded value changes, which avoids a string rebuild
            // every frame. Both thresholds are below the 0.1 step, so any change of the rounded
            // value passes.
            if (Mathf.Abs(roundedH - _lastDispH) > 0.05f)
            {
                _lastDispH = roundedH;
                if (heightLabel) heightLabel.text = $"h = {roundedH} m";
            }

            if (Mathf.Abs(roundedT - _lastDispT) > 0.01f)
            {
                _lastDispT = roundedT;
                if (timeLabel) timeLabel.text = $"t = {roundedT} s";
            }
        }

        // ── UI ────────────────────────────────────────────────────────────────

        private void RefreshUI()
        {
            // The question sentence is rebuilt even during a run; only the worked solution below
            // is held.
            UpdateExampleLabel();

            // GUARD: Only update the static math display text when the simulation engine is idle
            if (_isSimulating || panelInfoTxt == null || eq1ExplanationTxt == null) return;

            // Var wraps each number in a TEXDraw colour command, so each quantity keeps its own
            // colour in the equations.
            string mStr = Var(ColM, _m);
            string uStr = Var(ColU, _u);
            string vStr = Var(ColV, _v);
            string tStr = Var(ColT, _t);
            string hStr = Var(ColH, _h);

            // Lists the given values for the mode; the default branch serves mode 4 and also the
            // initial -1.
            panelInfoTxt.text = MultiLangText.Process(_activeMode switch
            {
                0 => $"ভর m = {_m}kg \nআদিবেগ u= {_u}ms<sup>-1</sup> \nসময় t={_t}s\nঅভিকর্ষজ ত্বরণ  G = 9.8 ms<sup>-2</sup>",
                1 => $"ভর m = {_m}kg \nআদিবেগ u= {_u}ms<sup>-1</sup> \nঅভিকর্ষজ ত্বরণ  G = 9.8 ms<sup>-2</sup>",
                2 => $"ভর m = {_m}kg \nআদিবেগ u= {_u}ms<sup>-1</sup> \nঅভিকর্ষজ ত্বরণ  G = 9.8 ms<sup>-2</sup>",
                3 => $"ভর m = {_m}kg \nউচ্চতা h = {_h}m \nঅভিকর্ষজ ত্বরণ  G = 9.8 ms<sup>-2</sup>",
                _ => $"ভর m = {_m}kg \nআদিবেগ u= {_u}ms<sup>-1</sup> \nশেষবেগ v={_v}ms<sup>-1</sup> \nঅভিকর্ষজ ত্বরণ  G = 9.8 ms<sup>-2</sup>"
            });

            // In these strings, doubled braces emit literal braces, and a doubled backslash pair
            // emits a TEXDraw line break. Each case computes its own h and Ep from the current
            // fields, not from the last run.
            switch (_activeMode)
            {
                case 0:
                    // Here t is used as typed, the same as in RunSimulation.
                    float hMode0 = Mathf.Max(_u * _t - 0.5f * G * _t * _t, 0f);
                    float epMode0 = _m * G * hMode0;
                    string resStr6 = Var(ColResult, hMode0);

                    eq1ExplanationTxt.text = $"\\quad \\mathbf{{h = ut - \\frac{{1}}{{2}}gt^2}} \\\\\\quad h = {uStr} \\times {tStr} - \\tfrac{{1}}{{2}} \\times 9.8 \\times {tStr}^2";
                    eq1ResultTxt.text = $"\\quad h = {Num(hMode0)}\\ \\text{{m}}";

                    eq2ExplanationTxt.text = $"\\quad \\mathbf{{E_p = mgh}} \\\\\\quad E_p = {mStr} \\times 9.8 \\times {resStr6}";
                    eq2ResultTxt.text = $"\\quad \\therefore \\boxed{{E_p = {Num(epMode0)}\\ \\text{{J}}}}";
                    break;

                case 1:
                    // Same peak formula as RunSimulation, recomputed from the live u.
                    float maxH1 = _u * _u / (2f * G);
                    float epMode1 = _m * G * maxH1;
                    string resStr1 = Var(ColResult, maxH1);

                    eq1ExplanationTxt.text = $"\\quad \\mathbf{{v^2 = u^2 - 2gh}} \\\\\\quad 0 = u^2 - 2gh \\quad [\\because v = 0] \\\\\\quad \\Rightarrow h = \\frac{{u^2}}{{2g}} = \\frac{{{uStr}^2}}{{2 \\times 9.8}}";
                    eq1ResultTxt.text = $"\\quad \\therefore h = {Num(maxH1)}\\ \\text{{m}}";

                    eq2ExplanationTxt.text = $"\\quad \\mathbf{{E_p = mgh}} \\\\\\quad E_p = {mStr} \\times 9.8 \\times {resStr1}";
                    eq2ResultTxt.text = $"\\quad \\therefore \\boxed{{E_p = {Num(epMode1)}\\ \\text{{J}}}}";
                    break;

                case 2:
                    float halfH = _u * _u / (2f * G) * 0.5f;
                    float epMode2 = _m * G * halfH;
                    string resStr2 = Var(ColResult, halfH);

                    eq1ExplanationTxt.text = $"\\quad  H = \\frac{{u^2}}{{2g}} \\\\\\quad \\Rightarrow h = \\frac{{H}}{{2}} = \\frac{{u^2}}{{4g}} \\\\\\quad \\Rightarrow h = \\frac{{{uStr}^2}}{{4 \\times 9.8}}";
                    eq1ResultTxt.text = $"\\quad \\therefore h = {Num(halfH)}\\ \\text{{m}}";

                    eq2ExplanationTxt.text = $"\\quad \\mathbf{{E_p = mgh}} \\\\\\quad E_p = {mStr} \\times 9.8 \\times {resStr2}";
                    eq2ResultTxt.text = $"\\quad \\therefore \\boxed{{E_p = {Num(epMode2)}\\ \\text{{J}}}}";
                    break;

                case 3:
                    // Uses the typed h directly, with no cap at the peak.
                    float epMode3 = _m * G * _h;

                    eq1ExplanationTxt.text = $"\\quad \\mathbf{{E_p = mgh}} \\\\\\quad E_p = {mStr} \\times 9.8 \\times {hStr}";
                    eq1ResultTxt.text = $"\\quad \\therefore \\boxed {{E_p = {Num(epMode3)}\\ \\text{{J}}}}";

                    // Mode 3 needs one equation, so the second pair is cleared.
                    eq2ExplanationTxt.text = string.Empty;
                    eq2ResultTxt.text = string.Empty;
                    break;

                case 4:
                    // Floors at 0 when v exceeds u, as RunSimulation does.
                    float hMode4 = Mathf.Max((_u * _u - _v * _v) / (2f * G), 0f);
                    float epMode4 = _m * G * hMode4;
                    string resStr4 = Var(ColResult, hMode4);

                    eq1ExplanationTxt.text = $"\\quad \\mathbf{{v^2 = u^2 - 2gh}} \\\\\\quad \\Rightarrow h = \\frac{{u^2 - v^2}}{{2g}} \\\\\\quad \\Rightarrow h = \\frac{{{uStr}^2 - {vStr}^2}}{{2 \\times 9.8}}";
                    eq1ResultTxt.text = $"\\quad \\therefore h = {Num(hMode4)}\\ \\text{{m}}";

                    eq2ExplanationTxt.text = $"\\quad \\mathbf{{E_p = mgh}} \\\\\\quad E_p = {mStr} \\times 9.8 \\times {resStr4}";
                    eq2ResultTxt.text = $"\\quad \\therefore \\boxed{{E_p = {Num(epMode4)}\\ \\text{{J}}}}";
                    break;
            }
        }

        private static string Num(float val)
        {
            // Up to two decimals with trailing zeros dropped: 122.5 stays 122.5, 2401.0 becomes
            // 2401, and 1183.844 becomes 1183.84.
            return val.ToString("0.##");
        }

        private static string Var(string hex, float val)
        {
            // Formats the value like Num and wraps it in a TEXDraw colour command with the given
            // hex.
            return $"\\color{{{hex}}}{{{val.ToString("0.##")}}}";
        }

        private static string Sym(string hex, string sym)
        {
            return $"\\color{{{hex}}}{{{sym}}}";
        }

        private static void SetGroupActive(TMP_InputField input, Slider slider, bool state)
        {
            if (input != null)
            {
                // Toggles the parent so the row's other children hide along with the field; a
                // field with no parent is toggled itself.
                Transform p = input.transform.parent;
                (p != null ? p.gameObject : input.gameObject).SetActive(state);
            }
            if (slider == null) return;
            Transform sp = slider.transform.parent;
            (sp != null ? sp.gameObject : slider.gameObject).SetActive(state);
        }

        private static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }

        /// <summary>
        /// Binds an input field and a slider both ways.
        /// Typed values outside the slider's range widen the range instead of being clamped.
        /// </summary>
        private static void SetupBidirectional(TMP_InputField input, Slider slider, System.Action<float> onValueChange)
        {
            if (!slider || !input) return;

            slider.onValueChanged.AddListener(val =>
            {
                onValueChange(val);
                // Skips rewriting the text while the field is focused, so typing is not
                // overwritten mid-edit.
                if (!input.isFocused)
                    input.SetTextWithoutNotify(val.ToString("0.##"));
            });

            input.onValueChanged.AddListener(text =>
            {
                // Partial input such as a lone minus sign fails to parse and is ignored until it
                // becomes a number.
                if (!float.TryParse(text, out float val)) return;

                // Expand the slider range if the user types a value outside it
                if (val > slider.maxValue) slider.maxValue = val;
                if (val < slider.minValue) slider.minValue = val;

                // Set the slider value directly without forcing the UI clamping limits
                slider.SetValueWithoutNotify(val);
                // Unlike the slider path, this leaves the text as typed; onEndEdit reformats it.
                onValueChange(val);
            });

            input.onEndEdit.AddListener(text =>
            {
                // Normalises the text when editing ends, e.g. 2.500 becomes 2.5.
                if (float.TryParse(text, out float val))
                    input.SetTextWithoutNotify(val.ToString("0.##"));
            });
        }

        private void SetModeDefaults(float m, float u, float v, float t, float h)
        {
            // The fields are written directly because the control updates below send no
            // notifications that would copy them.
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
            // The without-notify setters keep the SetupBidirectional listeners, and so RefreshUI,
            // from firing once per field. The slider still clamps the value to its current range.
            slider?.SetValueWithoutNotify(value);
            input?.SetTextWithoutNotify(value.ToString("0.##"));
        }

        private void UpdateExampleLabel()
        {
            if (!exampleLabel) return;

            string mStr = Num(_m);
            string uStr = Num(_u);
            string tStr = Num(_t);
            string vStr = Num(_v);
            string hStr = Num(_h);

            // Builds the question text from the current values; any mode outside 0 to 4, such as
            // the initial -1, gives an empty string.
            exampleLabel.text = MultiLangText.Process(_activeMode switch
            {
                0 => $"{mStr} kg ভরের একটি বস্তুকে {uStr} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করলে {tStr} s পর বিভব শক্তি কত?",
                1 => $"{mStr} kg ভরের একটি বস্তুকে {uStr} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করলে সর্বোচ্চ উচ্চতায় বিভব শক্তি কত?",
                2 => $"{mStr} kg ভরের একটি বস্তুকে {uStr} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করলে সর্বোচ্চ উচ্চতার অর্ধেক উচ্চতায় বিভব শক্তি কত?",
                3 => $"{mStr} kg ভরের একটি বস্তুকে {uStr} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করলে {hStr} m উচ্চতায় বস্তুর বিভব শক্তি কত?",
                4 => $"{mStr} kg ভরের একটি বস্তুকে {uStr} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করা হলে বস্তুটির বেগের মান যখন {vStr} ms<sup>-1</sup> তখন বিভব শক্তি কত?",
                _ => string.Empty
            });
        }
    }
}
