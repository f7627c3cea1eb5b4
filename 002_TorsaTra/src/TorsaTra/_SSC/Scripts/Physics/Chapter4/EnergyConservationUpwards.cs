/*
 * Animates a body thrown straight up with g = 9.8 and shows its potential and kinetic energy
 * sharing a constant total. Start wires the buttons, the dropdown and the slider/input pairs, then
 * OnModeChanged loads default values for the chosen question type. ResetSimulation recomputes the
 * target height, puts the ball on the ground and redraws the TEXDraw working. RunSimulation starts
 * playback in Update, which advances along the real rising path up to the target and passes each
 * height to ApplyHeight to move the ball and update the bars and labels. When playback ends, a
 * DOTween sequence pops up the total energy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TexDrawLib;
using Utilities.TextRenderSystem;
using DG.Tweening;
using System;

namespace TorsaTra._SSC.Scripts.Physics.Chapter4 {
    public class EnergyConservationUpwards : MonoBehaviour {
        /// <summary>
        /// Gravitational acceleration in m/s². The equation strings below write 9.8 as a literal,
        /// so changing this alone makes the displayed working disagree with the computed results.
        /// </summary>
        private const float G = 9.8f;

        // Live variable colour tags — TEXDraw uses \color{HEX}{...}.
        private const string ColM = "FF6B6B";  // red    — mass     m
        private const string ColU = "4ECDC4";  // teal   — velocity u
        private const string ColX = "FFA24C";  // orange — input-x

        // ==========================================
        // 1. ইউনিটি ইন্সপেক্টর ভেরিয়েবল
        // ==========================================
        [Header("Scene — Ball & Track")]
        public GameObject ballObject;

        [Header("UI — Energy Bars (Image, Image Type = Filled)")]
        [Tooltip("Fill Method / Fill Origin / Rotation যা ইন্সপেক্টরে সেট করা আছে সেটাই থাকবে")]
        public Image peBar;
        public Image keBar;

        [Header("UI — Mode")]
        public TMP_Dropdown modeDropdown;   // 0=খাড়া  1=t-সময়  2=v-বেগ  3=h-উচ্চতা  4=সর্বোচ্চ

        [Header("UI — Inputs")]
        public TMP_InputField inputM;       public Slider sliderM;
        public TMP_InputField inputU;       public Slider sliderU;
        [Tooltip("তৃতীয় ইনপুট — মোড অনুযায়ী সময় / বেগ / উচ্চতা")]
        public TMP_InputField inputX;       public Slider sliderX;   // তৃতীয় ইনপুট
        public TextMeshProUGUI labelX;                               // তৃতীয় ইনপুটের নাম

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
        /// <summary>
        /// The scale tween runs for popDuration, and the fade finishes in 60% of that time.
        /// </summary>
        [SerializeField] private float popDuration = 0.35f;
        [SerializeField] private float popStartScale = 0.6f;
        [SerializeField] private Ease popEase = Ease.OutBack;

        [Header("UI — Buttons")]
        public Button playButton;
        public Button resetButton;

        /// <summary>
        /// The ball's world Y is lerped between groundY and topY by the height fraction, so it
        /// reaches topY at u²/2g for every u. For example, u = 49 gives 122.5 m.
        /// </summary>
        public float groundY = -1.6f;         // মাটির world-Y
        public float topY = 3.4f;           // শীর্ষের world-Y
        public float animationDuration = 2.2f;
        /// <summary>
        /// Time constant in seconds for the exponential easing in SmoothFills.
        /// </summary>
        public float fillSmooth = 0.08f;    // 0 = তাৎক্ষণিক, >0 = মসৃণ

        /// <summary>
        /// Last height written to heightLabel. MinValue makes the next ApplyHeight rewrite it.
        /// </summary>
        float _lastDispY = float.MinValue;
        /// <summary>
        /// Starts at -1 so the first OnModeChanged call passes its same-mode check even for mode 0.
        /// </summary>
        int _activeMode = -1;

        float _m;
        float _u;
        float _x;
        float _maxH;
        /// <summary>
        /// Height where playback stops, from ComputeTargetY.
        /// </summary>
        float _targetY;
        /// <summary>
        /// Physical rising time to _targetY, found by TimeToHeight.
        /// </summary>
        float _timeToTarget;
        float _currentY;
        /// <summary>
        /// Real seconds the playback takes. It is unrelated to _timeToTarget.
        /// </summary>
        float _simDuration;
        float _currentTime;
        bool _isSimulating;
        /// <summary>
        /// Makes the popup fire once per run.
        /// </summary>
        bool _resultShown;

        Transform _ballTr;
        /// <summary>
        /// Fill targets that SmoothFills eases toward every frame, or that SnapFills applies at
        /// once.
        /// </summary>
        float _peFillTarget;
        float _keFillTarget;

        // DOTween cache — popup panel
        CanvasGroup _resCg;
        RectTransform _resRt;
        Sequence _resSeq;

        // ==========================================
        // 2. ইনিশিয়ালাইজেশন (Awake)
        // ==========================================
        void Awake() {
            // With no ball, ApplyHeight skips moving it but still drives the bars and labels.
            if (ballObject != null) _ballTr = ballObject.transform;

            PrepareFillImage(peBar);
            PrepareFillImage(keBar);

            // ফলাফল প্যানেল DOTween-এর জন্য প্রস্তুত করো
            CacheResultPanel();
        }

        /// <summary>
        /// On first enable this runs after Awake and before Start, while _m and _u are still 0.
        /// MaxHeight is then 0, frac falls to 0, and the bars read 0 and 1 until Start loads the
        /// defaults.
        /// </summary>
        void OnEnable() {
            // বর্তমান মোড অনুযায়ী সিমুলেশন রিসেট করো
            ResetSimulation();
        }

        /// <summary>
        /// Stops a running popup tween while the object is inactive.
        /// </summary>
        void OnDisable() {
            _resSeq?.Kill();
        }

        void Start() {
            // Start runs once per component, so these listeners are not added again when the
            // object is re-enabled.
            playButton?.onClick.AddListener(RunSimulation);
            resetButton?.onClick.AddListener(ResetSimulation);
            modeDropdown?.onValueChanged.AddListener(OnModeChanged);

            // স্লাইডারগুলোর সীমা সেট করো
            SetupSliderRange(sliderM, 0.1f, 50.0f);
            SetupSliderRange(sliderU, 1.0f, 200.0f);
            // One range is shared by time, speed and height, whichever the mode uses.
            SetupSliderRange(sliderX, 0.0f, 300.0f);

            // ---- দ্বিমুখী বাইন্ডিং: স্লাইডার ⟷ ইনপুট ফিল্ড ----
            SetupBidirectional(inputM, sliderM, (v) => { _m = Mathf.Max(v, 0.01f); RefreshUI(); });
            SetupBidirectional(inputU, sliderU, (v) => { _u = Mathf.Max(v, 0.1f); RefreshUI(); });
            SetupBidirectional(inputX, sliderX, (v) => { _x = Mathf.Max(v, 0f); RefreshUI(); });

            // প্রাথমিক ডিফল্ট অবস্থা ঠিক করো — m=1, u=49
            OnModeChanged(modeDropdown != null ? modeDropdown.value : 0);
        }

        // ==========================================
        // 3. গেমলুপ — ফিল স্মুথিং ও এনিমেশন অ্যাপ্লাই
        // ==========================================
        void Update() {
            // Runs every frame, even when idle, so bar easing continues after playback stops.
            SmoothFills();

            if (!_isSimulating) return;

            // f is the share of the playback elapsed, and t maps it to physical time. Example with
            // u = 49 in mode 4: the target is 122.5 m reached at 5 s. At f = 0.5, t = 2.5, so y =
            // 122.5 − 30.625 = 91.875 m. Time runs linearly, so the ball visibly slows near the
            // top.
            _currentTime += Time.deltaTime;
            float f = Mathf.Clamp01(_currentTime / _simDuration);
            float t = f * _timeToTarget;
            ApplyHeight(_u * t - 0.5f * G * t * t);

            if (f >= 1f) {
                _isSimulating = false;
                // Places the ball exactly on the target rather than on the formula's float result.
                ApplyHeight(_targetY);

                if (!_resultShown) {
                    _resultShown = true;
                    if (resultLabel)
                        resultLabel.text = "E = " + Num2(0.5f * _m * _u * _u) + " J";
                    PopResult();
                }
            }
        }

        // ==========================================
        // 3B. DOTween ফলাফল পপআপ
        // ==========================================
        private void CacheResultPanel() {
            // Without a panel, _resCg stays null, and HideResultInstant and PopResult return at
            // once.
            if (!resultPanel) return;
            _resRt = resultPanel.rectTransform;
            _resCg = resultPanel.GetComponent<CanvasGroup>();
            // A CanvasGroup is needed for the fade and for switching raycast blocking.
            if (!_resCg) _resCg = resultPanel.gameObject.AddComponent<CanvasGroup>();
            HideResultInstant();
        }

        private void HideResultInstant() {
            // Kills any running pop first, so it cannot overwrite the hidden state on later
            // frames.
            _resSeq?.Kill();
            _resSeq = null;
            if (!_resCg) return;
            _resCg.alpha = 0f;
            // The hidden panel stops intercepting clicks. PopResult turns blocking back on.
            _resCg.blocksRaycasts = false;
            _resRt.localScale = Vector3.one * popStartScale;
        }

        private void PopResult() {
            if (!_resCg) return;
            _resSeq?.Kill();
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = true;
            _resRt.localScale = Vector3.one * popStartScale;

            // Scales up from popStartScale with popEase while fading in. SetUpdate(true) uses
            // unscaled time, so the pop plays even when Time.timeScale is 0. SetLink kills the
            // sequence if this GameObject is destroyed.
            _resSeq = DOTween.Sequence()
                .Append(_resRt.DOScale(1f, popDuration).SetEase(popEase))
                .Join(_resCg.DOFade(1f, popDuration * 0.6f).SetEase(Ease.OutQuad))
                .SetUpdate(true)
                .SetLink(gameObject);
        }

        // ==========================================
        // 4. মোড পরিবর্তন ও স্লাইডার/ইনপুট কন্ট্রোল
        // ==========================================
        private void OnModeChanged(int mode) {
            // _activeMode একই থাকলে সব রিসেট করো না
            // নইলে সেট করা m/u ভ্যালু হারায়
            if (_activeMode == mode) return;
            // A real mode change discards the user's m, u and x and restores 1 kg and 49 m/s.
            _activeMode = mode;

            _m = 1f;
            _u = 49f;

            // Default third inputs with u = 49: mode 1, t = 1 s gives 49 − 4.9 = 44.1 m. Mode 2, v
            // = 29.4 gives (2401 − 864.36)/19.6 = 78.4 m. Mode 3 is 100 m, below the 122.5 m peak.
            // Other modes hide the third input and use 0.
            switch (mode) {
                case 1: _x = 1f;   SetXField(true,  "সময় t (s)"); break;
                case 2: _x = 29.4f; SetXField(true,  "বেগ v (ms⁻¹)"); break;
                case 3: _x = 100f;  SetXField(true,  "ভূ-পৃষ্ঠ থেকে উচ্চতা (m)"); break;
                default: _x = 0f;   SetXField(false, string.Empty); break;
            }

            // The fields are assigned first because SetSafeUI writes silently and never calls the
            // binding callbacks. ResetSimulation then refreshes the UI once.
            SetSafeUI(inputM, sliderM, _m);
            SetSafeUI(inputU, sliderU, _u);
            SetSafeUI(inputX, sliderX, _x);

            ResetSimulation();
        }

        private void SetXField(bool on, string caption) {
            // Hides or shows the parent rows of the input and slider, not just the controls.
            SetGroupActive(inputX, sliderX, on);
            if (labelX) {
                labelX.gameObject.SetActive(on);
                // The caption is only rewritten when shown, so a hidden label keeps its old text.
                if (on)
                    labelX.text = MultiLangText.Process(caption);
            }
        }

        // ==========================================
        // 5. ন্যূনতম প্রয়োজনীয় গাণিতিক ক্যালকুলেশন
        //    (এনিমেশনের ক্ষমতা সীমা নির্ধারণ করতে)
        // ==========================================
        private float MaxHeight() => _u * _u / (2f * G);

        /// <summary>
        /// Returns the height the playback should reach for the current mode, clamped to [0,
        /// u²/2g]. Mode 1 uses y = ut − ½gt²; with u = 49 and t = 12 this gives 588 − 705.6 =
        /// −117.6, clamped to 0. Mode 2 uses (u² − v²)/2g, which is negative and clamped to 0 when
        /// v &gt; u. Mode 3 caps the typed height at the peak.
        /// </summary>
        private float ComputeTargetY() {
            float max = MaxHeight();
            switch (_activeMode) {
                case 1: return Mathf.Clamp(_u * _x - 0.5f * G * _x * _x,    0f, max);
                case 2: return Mathf.Clamp((_u * _u - _x * _x) / (2f * G),  0f, max);
                case 3: return Mathf.Clamp(_x,                               0f, max);
                case 4: return max;
                default: return 0f;
            }
        }

        // y থেকে আরোহনের সময় উল্টে বের করা — y = u·t − ½gt² → t = (u − √(u² − 2gy)) / g
        private float TimeToHeight(float y) {
            // The smaller root of y = ut − ½gt² is the rising time. Example: u = 49 and y = 44.1
            // give disc = 1536.64, √ = 39.2, t = 0.98/0.98 = 1 s. At or above the peak, disc ≤ 0
            // and the apex time u/g is returned.
            float disc = _u * _u - 2f * G * y;
            if (disc <= 0f) return _u / G;
            return (_u - Mathf.Sqrt(disc)) / G;
        }

        // ==========================================
        // ৬. সিমুলেশন রানার
        // ==========================================
        private void RunSimulation() {
            _maxH = MaxHeight();
            _targetY = ComputeTargetY();
            _timeToTarget = TimeToHeight(_targetY);
            // A target under 1 cm, as in mode 0, plays for 0.5 s with _timeToTarget = 0, so the
            // ball stays on the ground. Otherwise playback takes animationDuration, with a 0.4 s
            // floor so Update's division never uses zero.
            _simDuration = _targetY < 0.01f ? 0.5f : Mathf.Max(animationDuration, 0.4f);

            ApplyHeight(0f);
            SnapFills();

            _currentTime = 0f;
            // Makes the first frame of the run rewrite the height label.
            _lastDispY = float.MinValue;
            _resultShown = false;
            _isSimulating = true;

            if (resultLabel) resultLabel.text = string.Empty;
            // Clears a popup left from the previous run. RefreshUI is not called, so the worked
            // equations keep their values during playback.
            HideResultInstant();
        }

        /// <summary>
        /// Called from OnEnable, the reset button and OnModeChanged. It stops playback and shows
        /// the ground state with the bars snapped, unlike RunSimulation, which starts playback.
        /// </summary>
        private void ResetSimulation() {
            _isSimulating = false;
            _currentTime = 0f;
            _resultShown = false;

            _maxH = MaxHeight();
            _targetY = ComputeTargetY();
            _timeToTarget = TimeToHeight(_targetY);

            ApplyHeight(0f);
            SnapFills();

            if (resultLabel) resultLabel.text = string.Empty;
            HideResultInstant();
            RefreshUI();
        }

        // ==========================================
        // ৭. উচ্চতা → বলের অবস্থান + বার + ইউআই অ্যাপ্লাই
        // ==========================================
        private void ApplyHeight(float y) {
            // Recomputed on every call because _u can change between calls.
            _maxH = MaxHeight();
            _currentY = Mathf.Clamp(y, 0f, _maxH);

            // keJ is the launch total ½mu². peN = mgy is the potential part, and peJ is what
            // remains, i.e. the kinetic part, floored at 0. Example: m = 1, u = 49, y = 44.1 gives
            // 1200.5, 432.18 and 768.32 J.
            float keJ = 0.5f * _m * _u * _u;
            float peN = _m * G * _currentY;
            float peJ = Mathf.Max(keJ - peN, 0f);

            // Share of the peak height reached, in [0, 1]. A zero peak gives 0 rather than
            // dividing by zero.
            float frac = _maxH > 0.0001f ? _currentY / _maxH : 0f;

            // ---- ওয়ার্ল্ড ট্র্যাকের উপর বল উঠা / নামা ----
            if (_ballTr) {
                Vector3 p = _ballTr.position;
                // Only Y is driven; the ball keeps its X and Z.
                _ballTr.position = new Vector3(p.x, Mathf.Lerp(groundY, topY, frac), p.z);
            }

            // ---- ফিল বার ----
            SetFill(frac, 1f - frac);

            // ---- লাইভ পড়া + ডিস্প্লের ক্ষুদ্র পরিবর্তনে লেবেল আপডেট ----
            float dispY = Mathf.Round(_currentY * 100f) / 100f;
            if (Mathf.Abs(dispY - _lastDispY) > 0.005f) {
                _lastDispY = dispY;
                if (heightLabel) heightLabel.text = $"y = {Num(dispY)} m";
            }
            if (peLabel) peLabel.text = $"E<sub>p</sub> = {Num2(peN)} J";
            if (keLabel) keLabel.text = $"E<sub>k</sub> = {Num2(peJ)} J";
            if (totalLabel) totalLabel.text = $"E = {Num2(peN + peJ)} J";
        }

        // ==========================================
        // ৮. বার হেলপার — FILL ইমেজ + দুটোর যোগ = ১
        // ==========================================
        private void PrepareFillImage(Image img) {
            if (!img) return;
            // fillAmount has no visible effect unless the image type is Filled.
            if (img.type != Image.Type.Filled)
                img.type = Image.Type.Filled;
            img.fillAmount = 0f;
        }

        private void SetFill(float peFrac, float keFrac) {
            _peFillTarget = Mathf.Clamp01(peFrac);
            _keFillTarget = Mathf.Clamp01(keFrac);
            // With smoothing, only the targets are stored and SmoothFills moves the bars. With
            // fillSmooth 0, the bars are set here directly.
            if (fillSmooth > 0f) return;
            if (peBar) peBar.fillAmount = _peFillTarget;
            if (keBar) keBar.fillAmount = _keFillTarget;
        }

        private void SmoothFills() {
            if (fillSmooth <= 0f) return;
            // k = 1 − e^(−dt/τ) makes the easing independent of frame rate. With τ = 0.08 and dt =
            // 1/60, k ≈ 0.19, so about 19% of the gap closes each frame and about 63% after 0.08
            // s.
            float k = 1f - Mathf.Exp(-Time.deltaTime / Mathf.Max(fillSmooth, 0.0001f));
            if (peBar) peBar.fillAmount = Mathf.Lerp(peBar.fillAmount, _peFillTarget, k);
            if (keBar) keBar.fillAmount = Mathf.Lerp(keBar.fillAmount, _keFillTarget, k);
        }

        /// <summary>
        /// Used by run and reset so the bars jump to the new state instead of easing from the old
        /// one.
        /// </summary>
        private void SnapFills() {
            if (peBar) peBar.fillAmount = _peFillTarget;
            if (keBar) keBar.fillAmount = _keFillTarget;
        }

        // ==========================================
        // ৯. ইউআই আপডেট — সমীকরণ ও লেবেল
        // ==========================================
        private void RefreshUI() {
            // The question text updates even during playback; the panels below do not.
            UpdateExampleLabel();

            // সিমুলেশন চলাকালীন বা UI সেট না থাকলে বের হও।
            if (_isSimulating || panelInfoTxt == null || eq1ExplanationTxt == null) return;

            // The boxed results use the mode's target state, not the ball's current height.
            // Example, mode 3 defaults: h = 100 gives E_p = 980 and E_k = 1200.5 − 980 = 220.5 J.
            float targetY = ComputeTargetY();
            float keJ = 0.5f * _m * _u * _u;
            float peN = _m * G * targetY;
            float peJ = Mathf.Max(keJ - peN, 0f);
            // Each live number is wrapped in a TEXDraw colour tag: red for m, teal for u, orange
            // for x.
            string vM = Var(ColM, _m), vU = Var(ColU, _u), vX = Var(ColX, _x);

            // ExtraInfoLine inserts the third given value, with its own newline, only for modes
            // 1–3.
            panelInfoTxt.text = MultiLangText.Process($"ভর m = {Num(_m)} kg \nনিক্ষেপণ বেগ u = {Num(_u)} ms<sup>-1</sup> \n{ExtraInfoLine()}অভিকর্ষজ ত্বরণ g = 9.8 ms<sup>-2</sup> \nE<sub>p</sub> = ?  E<sub>k</sub> = ?  E = ?");

            // The plain strings keep single TeX braces. The $-interpolated strings must write {{
            // and }} for literal braces, so a brace added to one of them has to be doubled.
            switch (_activeMode) {
                case 0:
                    eq1ExplanationTxt.text = "\\quad \\mathbf{E_p = mg \\times 0} \\quad [\\text{উচ্চতা} = 0] \\\\" + "\\quad E_p = 0";
                    eq2ExplanationTxt.text = "\\quad \\mathbf{E_k = \\frac{1}{2}mu^2} \\\\" + $"\\quad E_k = \\frac{{1}}{{2}} \\times {vM} \\times {vU}^2";
                    break;
                case 1:
                    eq1ExplanationTxt.text = "\\quad h_1 = ut_1 - \\frac{1}{2}gt_1^2 \\\\" +
                                             "\\quad \\mathbf{E_p = mg\\left(ut_1 - \\frac{1}{2}gt_1^2\\right)} \\\\" +
                                             $"\\quad E_p = {vM} \\times 9.8 \\times \\left({vU} \\times {vX} - \\frac{{1}}{{2}} \\times 9.8 \\times {vX}^2 \\right)";
                    eq2ExplanationTxt.text = "\\quad v_1 = u - gt_1 \\\\" +
                                             "\\quad \\mathbf{E_k = \\frac{1}{2}m(u - gt_1)^2} \\\\" +
                                             $"\\quad E_k = \\frac{{1}}{{2}} \\times {vM} \\times \\left({vU} - 9.8 \\times {vX}\\right)^2";
                    break;
                case 2:
                    eq1ExplanationTxt.text = "\\quad v_2^2 = u^2 - 2gh_2 \\Rightarrow h_2 = \\frac{u^2 - v_2^2}{2g} \\\\" +
                                             $"\\quad \\mathbf{{E_p = mg \\times \\frac{{u^2 - v_2^2}}{{2g}} = \\frac{{m}}{{2}}\\left(u^2 - v_2^2\\right)}} \\\\" +
                                             $"\\quad E_p = \\frac{{{vM}}}{{2}}\\left({vU}^2 - {vX}^2\\right)";
                    eq2ExplanationTxt.text = "\\quad \\mathbf{E_k = \\frac{1}{2}mv_2^2} \\\\" +
                                             $"\\quad E_k = \\frac{{1}}{{2}} \\times {vM} \\times {vX}^2";
                    break;
                case 3:
                    eq1ExplanationTxt.text = "\\quad \\mathbf{E_p = mgh_3} \\\\" +
                                             $"\\quad E_p = {vM} \\times 9.8 \\times {vX}";
                    eq2ExplanationTxt.text = "\\quad v_3^2 = u^2 - 2gh_3 \\\\" +
                                             "\\quad \\mathbf{E_k = \\frac{1}{2}m\\left(u^2 - 2gh_3\\right)} \\\\" +
                                             $"\\quad E_k = \\frac{{1}}{{2}} \\times {vM} \\times \\left({vU}^2 - 2 \\times 9.8 \\times {vX}\\right)";
                    break;
                default:
                    eq1ExplanationTxt.text = "\\quad v^2 = u^2 - 2gh \\Rightarrow 0 = u^2 - 2gh \\quad [v = 0] \\\\" +
                                             "\\quad \\Rightarrow h = \\frac{u^2}{2g} \\\\" +
                                             "\\quad \\mathbf{E_p = mg \\times \\frac{u^2}{2g} = \\frac{1}{2}mu^2} \\\\" +
                                             $"\\quad E_p = \\frac{{1}}{{2}} \\times {vM} \\times {vU}^2";
                    eq2ExplanationTxt.text = "\\quad \\mathbf{E_k = \\frac{1}{2}mv^2} \\quad [v = 0] \\\\" +
                                             $"\\quad E_k = \\frac{{1}}{{2}} \\times {vM} \\times (0)^2";
                    break;
            }

            // The boxed numbers come from the computed values above, not from evaluating the TeX
            // expression shown beside them.
            eq1ResultTxt.text = "\\quad \\therefore \\boxed{E_p = " + Num2(peN) + "\\ \\text{J}}";
            eq2ResultTxt.text = "\\quad \\therefore \\boxed{E_k = " + Num2(peJ) + "\\ \\text{J}}";

            if (totalEnergy) {
                // Shows E_p + E_k and boxes ½mu², which are equal whenever the target lies within
                // the peak height.
                totalEnergy.text = "\\quad \\mathbf{E = E_p + E_k} \\\\" +
                                   "\\quad E = \\left( " + Num2(peN) + " + " + Num2(peJ) + " \\right)\\ \\text{J} \\\\" +
                                   "\\quad \\therefore \\boxed{E = " + Num2(keJ) + "\\ \\text{J}}";
            }

            // The live readouts reflect the ball's current height, which is ground level after a
            // reset. The total always shows ½mu².
            if (heightLabel) heightLabel.text = $"y = {Num(_currentY)} m";
            if (peLabel) peLabel.text = $"E<sub>p</sub> = {Num2(_m * G * _currentY)} J";
            if (keLabel) keLabel.text = $"E<sub>k</sub> = {Num2(Mathf.Max(keJ - _m * G * _currentY, 0f))} J";
            if (totalLabel) totalLabel.text = $"E = {Num2(keJ)} J";
        }

        /// <summary>
        /// Modes 0 and 4 have no third given value, so they return nothing and add no empty line.
        /// </summary>
        private string ExtraInfoLine() {
            switch (_activeMode) {
                case 1: return $"সময় t<sub>1</sub> = {Num(_x)} s \n";
                case 2: return $"বেগ v<sub>2</sub> = {Num(_x)} ms<sup>-1</sup> \n";
                case 3: return $"উচ্চতা h<sub>3</sub> = {Num(_x)} m \n";
                default: return string.Empty;
            }
        }

        private void UpdateExampleLabel() {
            if (!exampleLabel) return;

            // Up to three decimals, trailing zeros dropped.
            string pM = Num(_m), pU = Num(_u), pX = Num(_x);
            string result;
            switch (_activeMode) {
                case 0:
                    result = $"{pM} kg ভরের একটি বস্তুকে {pU} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করা হলো। নিক্ষেপের মুহূর্তে বিভব শক্তি, গতিশক্তি ও মোট শক্তি কত?";
                    break;
                case 1:
                    result = $"{pM} kg ভরের একটি বস্তুকে {pU} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করলে {pX} s পরে বিভব শক্তি, গতিশক্তি ও মোট শক্তি কত?";
                    break;
                case 2:
                    result = $"{pM} kg ভরের একটি বস্তুকে {pU} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করলে বেগের মান যখন {pX} ms<sup>-1</sup>, তখন বিভব শক্তি, গতিশক্তি ও মোট শক্তি কত?";
                    break;
                case 3:
                    result = $"{pM} kg ভরের একটি বস্তুকে {pU} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করলে ভূ-পৃষ্ঠ থেকে {pX} m উচ্চতায় বিভব শক্তি, গতিশক্তি ও মোট শক্তি কত?";
                    break;
                default: // মোড ৪
                    result = $"{pM} kg ভরের একটি বস্তুকে {pU} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করলে সর্বোচ্চ উচ্চতায় বিভব শক্তি, গতিশক্তি ও মোট শক্তি কত?";
                    break;
            }

            // The question text goes through MultiLangText.Process, like the other Bengali
            // strings.
            exampleLabel.text = MultiLangText.Process(result);
        }

        // ==========================================
        // ১০. ভ্যালু ফর্ম্যাটার
        // ==========================================
        static string Num(float val) => val.ToString("0.###");   // সাধারণ সংখ্যা
        /// <summary>
        /// Always two decimals, e.g. 1200.5 → "1200.50". Like float.TryParse in the bindings, these
        /// formatters use the current culture's decimal separator.
        /// </summary>
        static string Num2(float val) => val.ToString("0.00");    // শক্তি সংখ্যা

        // TEXDraw — \color{HEX}{TEXT}
        static string Var(string hex, float val) => $"\\color{{{hex}}}{{{Num(val)}}}";

        // ==========================================
        // ১১. ইউআই বাইন্ডার (দ্বিমুখী)
        // ==========================================

        static void SetGroupActive(TMP_InputField input, Slider slider, bool state) {
            // Falls back to the field itself when it has no parent. If the input and slider share
            // a parent, both calls act on that same object.
            if (input != null) {
                var host = input.transform.parent;
                (host != null ? host.gameObject : input.gameObject).SetActive(state);
            }
            if (slider == null) return;
            var hostS = slider.transform.parent;
            (hostS != null ? hostS.gameObject : slider.gameObject).SetActive(state);
        }

        /// <summary>
        /// A missing slider is skipped and keeps its own range.
        /// </summary>
        static void SetupSliderRange(Slider s, float min, float max) {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }

        static void SetupBidirectional(
            TMP_InputField input, Slider slider, Action<float> onValueChange) {

            // Both controls are required; if either is missing, no binding is made and only mode
            // defaults set the value.
            if (!slider || !input) return;

            // স্লাইডার → ইনপুট ফিল্ড
            slider.onValueChanged.AddListener(val => {
                // The value is reported first, then mirrored into the field unless the user is
                // typing in it. SetTextWithoutNotify keeps the input listener below from firing
                // again.
                onValueChange(val);
                if (!input.isFocused)
                    input.SetTextWithoutNotify(val.ToString("0.###"));
            });

            // ইনপুট ফিল্ড → স্লাইডার  (তাৎক্ষণিক, টাইপ করতেই)
            input.onValueChanged.AddListener(text => {
                // Partial or empty text such as "" or "-" fails to parse and leaves the value
                // unchanged.
                if (!float.TryParse(text, out float val)) return;

                // প্রয়োজনে স্লাইডারের সীমা বাড়াও
                if (val > slider.maxValue) slider.maxValue = val;
                if (val < slider.minValue) slider.minValue = val;

                // The range is widened first so the slider does not clamp the typed value. The
                // silent set stops the slider's own listener from calling onValueChange a second
                // time.
                slider.SetValueWithoutNotify(val);
                onValueChange(val);
            });

            // শেষে ফর্ম্যাট
            input.onEndEdit.AddListener(text => {
                // Normalises the text once editing ends, e.g. "2.50000" becomes "2.5".
                if (float.TryParse(text, out float val))
                    input.SetTextWithoutNotify(val.ToString("0.###"));
            });
        }

        /// <summary>
        /// Sets both controls without firing any listener, widening the slider range if needed. The
        /// caller must store the backing field itself, as OnModeChanged does.
        /// </summary>
        static void SetSafeUI(TMP_InputField input, Slider slider, float value) {
            if (slider) {

                if (value > slider.maxValue) slider.maxValue = value;
                if (value < slider.minValue) slider.minValue = value;
                slider.SetValueWithoutNotify(value);
            }
            input?.SetTextWithoutNotify(value.ToString("0.###"));
        }
    }
}
