/*
 * Simulates a body thrown straight up under constant gravity G = 9.8, in four problem modes that
 * each fix two of initial velocity u, velocity v, height h and time t and solve for the other two.
 * While no run is active, edits to the input fields and sliders write into the shared _u/_v/_h/_t
 * fields and refresh the worked-equation text and velocity graph. RunSimulation parses the
 * editable fields, solves the unknowns, writes them back and validates them, then Update animates
 * the object and the graph marker until _t. The _suppressUI and _isSimulating flags gate every
 * listener. Awake must run first because it creates the two popup panels that the other methods
 * call without null checks.
 */
using DG.Tweening;
using PhysicsSim;
using System;
using System.Collections.Generic;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter2
{
    /// <summary>
    /// Component that ties the dropdown, inputs, sliders, TEXDraw equation panels, velocity graph
    /// and popups to a single kinematics state held in _u, _v, _h and _t.
    /// </summary>
    public class UpwardMoving : MonoBehaviour
    {
        [Header("--- Graph System ---")]
        public GraphRenderer velocityGraph;

        [Header("--- Setup References ---")]
        public Transform objectTransform;
        /// <summary>
        /// World Y used as physical height 0, and the place the object is reset to between runs.
        /// </summary>
        public float groundY;

        [Header("--- Visual Scale ---")]
        public float visualMaxY = 12f;
        public float physicalHeightForMaxY = 200f;

        [Header("--- UI Inputs ---")]
        public TMP_Dropdown problemMode;
        /// <summary>
        /// Each input field is paired with the slider of the same letter in Start, and the dropdown
        /// mode decides which pairs are editable.
        /// </summary>
        public TMP_InputField inputU, inputH, inputV, inputT;

        [Header("--- UI Inputs (Sliders) ---")]
        public Slider sliderU;
        public Slider sliderH;
        public Slider sliderV;
        public Slider sliderT;

        [Header("--- Popup Animation (DOTween) ---")]
        public float popDuration = 0.45f;
        public float popOvershoot = 1.15f;
        public float popStartScale = 0.4f;
        public bool popUseUnscaledTime = true;

        [Header("--- Equations ---")]
        [SerializeField] private TEXDraw vEquationExplanationTxt;
        [SerializeField] private TEXDraw sEquationExplanationTxt;
        [SerializeField] private TEXDraw v2EquationExplanationTxt;
        [SerializeField] private TEXDraw vResultTxt;
        [SerializeField] private TEXDraw sResultTxt;
        [SerializeField] private TEXDraw v2ResultTxt;

        [Header("--- Labels ---")]
        [SerializeField] private TextMeshProUGUI velocity;
        [SerializeField] private TextMeshProUGUI graphVelocity;
        [SerializeField] private TextMeshProUGUI graphTime;
        [SerializeField] private TextMeshProUGUI mathText;

        [Header("--- Validity Popup ---")]
        [SerializeField] private TextMeshProUGUI validityDataShowText;
        [SerializeField] private Image validityBgImage;

        [Header("--- Result Panel ---")]
        public Image resultImage;
        public TextMeshProUGUI resultBlText;
        public TextMeshProUGUI resultShowText;

        [Header("--- Simulation Controls ---")]
        public Button simulateButton;
        public Button restartButton;
        /// <summary>
        /// Fallback for v in modes 1 and 2, where ShowKnown accepts zero for v because the body can
        /// be momentarily at rest.
        /// </summary>
        public float defaultV;

        [Header("--- Text ---")]
        public string unknownPlaceholder = "?";
        public string infinityText = "∞";
        public string undefinedText = "N/A";

        [Header("--- Default Values ---")]
        public float defaultU = 49f;
        public float defaultH = 122.5f;
        public float defaultT = 5f;

        /// <summary>
        /// Gravitational acceleration in m/s², with upward taken as positive velocity.
        /// </summary>
        private const float G = 9.8f;

        /// <summary>
        /// UnitVel is TextMeshPro rich text for labels, and the Tex* constants are TeX fragments
        /// appended inside TEXDraw results.
        /// </summary>
        private const string UnitVel = " ms<sup>-1</sup>";
        private const string TexVel = "\\ \\text{ms}^{-1}";
        private const string TexSec = "\\ \\text{s}";
        private const string TexDist = "\\ \\text{m}";

        /// <summary>
        /// Current problem state, shared by the solver, the equation text, the animation and the
        /// slider/input listeners.
        /// </summary>
        private float _h, _v, _u, _t;
        private float _currentTime;
        private bool _isSimulating;
        /// <summary>
        /// Set while code writes into inputs or sliders, so that their change listeners return
        /// early and do not feed the writes back into the state or into OnIdleInputChanged.
        /// </summary>
        private bool _suppressUI;
        /// <summary>
        /// Cached in Awake so that SetObjectY can move the object only along Y and keep its
        /// original X and Z.
        /// </summary>
        private float _startX, _startZ;

        private PopPanel _validityPop;
        private PopPanel _resultPop;

        /// <summary>
        /// Reused by BuildGraph on every call to avoid allocating a new list, and cleared first
        /// each time.
        /// </summary>
        private readonly List<SegmentResult> _segments = new List<SegmentResult>();

        private string _lblVelHeight;
        private string _lblTimeHeight;
        private string _lblInitVelTime;
        private string _lblInitVelVel;

        /// <summary>
        /// Dropdown index that selects the known pair: 0 = u,t; 1 = u,v; 2 = h,v; 3 = t,h. It falls
        /// back to 0 when no dropdown is assigned.
        /// </summary>
        private int Mode => problemMode ? problemMode.value : 0;

        private static bool IsFinite(float x) => !float.IsNaN(x) && !float.IsInfinity(x);

        /// <summary>
        /// Formats a number for TEXDraw markup, turning NaN and infinities into TeX words and
        /// symbols so that a division by zero still renders instead of showing raw "NaN".
        /// </summary>
        private static string Tex(float x, string format = "F2")
        {
            if (float.IsNaN(x)) return "\\text{undefined}";
            if (float.IsPositiveInfinity(x)) return "\\infty";
            if (float.IsNegativeInfinity(x)) return "-\\infty";
            return x.ToString(format);
        }

        /// <summary>
        /// Same as Tex, but for plain TextMeshPro text, using the inspector strings for undefined
        /// and infinite values.
        /// </summary>
        private string Plain(float x, string format = "F2")
        {
            if (float.IsNaN(x)) return undefinedText;
            if (float.IsPositiveInfinity(x)) return infinityText;
            if (float.IsNegativeInfinity(x)) return "-" + infinityText;
            return x.ToString(format);
        }

        /// <summary>
        /// Compact result format that drops trailing zeros, e.g. 122.5 gives "122.5" and 49 gives
        /// "49".
        /// </summary>
        private string R(float x) => Plain(x, "0.##");

        /// <summary>
        /// Creating the PopPanels here also hides both popups at once, because the PopPanel
        /// constructor deactivates its image. The four result titles are processed once here and
        /// reused by UpdateResultText.
        /// </summary>
        private void Awake()
        {
            if (objectTransform)
            {
                _startX = objectTransform.position.x;
                _startZ = objectTransform.position.z;
            }
            _u = defaultU; _h = defaultH; _v = defaultV; _t = defaultT;

            _validityPop = new PopPanel(validityBgImage, this);
            _resultPop = new PopPanel(resultImage, this);

            _lblVelHeight = Utilities.TextRenderSystem.MultiLangText.Process("বেগ ও উচ্চতা");
            _lblTimeHeight = Utilities.TextRenderSystem.MultiLangText.Process("সময় ও উচ্চতা");
            _lblInitVelTime = Utilities.TextRenderSystem.MultiLangText.Process("আদিবেগ ও সময়");
            _lblInitVelVel = Utilities.TextRenderSystem.MultiLangText.Process("আদিবেগ ও বেগ");
        }

        /// <summary>
        /// Runs after Awake and before Start on the first enable, so the state is reset before any
        /// listener has been registered; Start then resets again.
        /// </summary>
        private void OnEnable() => ResetSimulation();

        private void OnDisable()
        {
            // Stops any running popup tween and restores scale and alpha, so a panel disabled
            // mid-animation is not left shrunk or transparent.
            _validityPop?.KillAndRestore();
            _resultPop?.KillAndRestore();
        }

        private void Start()
        {
            simulateButton.onClick.AddListener(RunSimulation);
            restartButton.onClick.AddListener(ResetSimulation);
            problemMode.onValueChanged.AddListener(OnModeChanged);

            // Initial ranges only; SetInputAndSlider later widens them to fit solved values, and
            // ResetSimulation does not narrow them again.
            SetupSliderRange(sliderU, 0f, 200f);
            SetupSliderRange(sliderH, 0f, 500f);
            SetupSliderRange(sliderV, 0f, 200f);
            SetupSliderRange(sliderT, 0.1f, 30f);

            // Each pair writes its value into the matching state field, then refreshes the idle
            // preview.
            SetupBidirectional(inputU, sliderU, val => { _u = val; OnIdleInputChanged(); });
            SetupBidirectional(inputH, sliderH, val => { _h = val; OnIdleInputChanged(); });
            SetupBidirectional(inputV, sliderV, val => { _v = val; OnIdleInputChanged(); });
            SetupBidirectional(inputT, sliderT, val => { _t = val; OnIdleInputChanged(); });

            ResetSimulation();
        }

        /// <summary>
        /// Live preview for edits made while no run is active: hides both popups, puts the object
        /// on the ground and recomputes the equations and the graph from the current fields.
        /// </summary>
        private void OnIdleInputChanged()
        {
            if (_isSimulating) return;
            _resultPop.Hide();
            _validityPop.Hide();
            SetObjectToGroundPosition();
            UpdateEquationText(_t, _v, _h, _u);
        }

        /// <summary>
        /// Reconfigures the UI for a mode by enabling the two known pairs, filling them with valid
        /// values and blanking the two unknown pairs, then redraws the preview once.
        /// </summary>
        private void OnModeChanged(int mode)
        {
            _isSimulating = false;
            _currentTime = 0;
            _resultPop.Hide();
            ShowValidity(null);

            // Suppression keeps the slider and input writes below from triggering
            // OnIdleInputChanged once per control.
            _suppressUI = true;
            switch (mode)
            {
                case 0:
                    ShowKnown(inputU, sliderU, ref _u, defaultU);
                    ShowKnown(inputT, sliderT, ref _t, defaultT);
                    ShowUnknown(inputV, sliderV);
                    ShowUnknown(inputH, sliderH);
                    break;
                case 1:
                    ShowKnown(inputU, sliderU, ref _u, defaultU);
                    ShowKnown(inputV, sliderV, ref _v, defaultV, true);
                    ShowUnknown(inputT, sliderT);
                    ShowUnknown(inputH, sliderH);
                    break;
                case 2:
                    ShowKnown(inputH, sliderH, ref _h, defaultH);
                    ShowKnown(inputV, sliderV, ref _v, defaultV, true);
                    ShowUnknown(inputU, sliderU);
                    ShowUnknown(inputT, sliderT);
                    break;
                case 3:
                    ShowKnown(inputT, sliderT, ref _t, defaultT);
                    ShowKnown(inputH, sliderH, ref _h, defaultH);
                    ShowUnknown(inputU, sliderU);
                    ShowUnknown(inputV, sliderV);
                    break;
            }
            _suppressUI = false;

            SetObjectToGroundPosition();
            UpdateEquationText(_t, _v, _h, _u);
        }

        /// <summary>
        /// Enables a known pair and shows its value, first replacing a NaN, infinite or negative
        /// value (or zero, unless allowZero is set) with the fallback. For example, a v of -9.8
        /// left by a previous run is replaced by defaultV when switching to mode 1.
        /// </summary>
        private void ShowKnown(TMP_InputField input, Slider slider, ref float value, float fallback, bool allowZero = false)
        {
            if (!IsFinite(value) || value < 0f || (!allowZero && value <= 0f)) value = fallback;
            SetGroupInteractable(input, slider, true);
            SetInputAndSlider(input, slider, value);
        }

        /// <summary>
        /// Unknown pairs are disabled, and RunSimulation only parses interactable inputs, so the
        /// placeholder text here is never parsed into the state.
        /// </summary>
        private void ShowUnknown(TMP_InputField input, Slider slider)
        {
            SetGroupInteractable(input, slider, false);
            if (slider) slider.value = slider.minValue;
            if (input) input.text = unknownPlaceholder;
        }

        /// <summary>
        /// Passing null clears the message and hides the popup; any other string is processed and
        /// shown.
        /// </summary>
        private void ShowValidity(string problem)
        {
            if (validityDataShowText)
                validityDataShowText.text = problem == null ? "" : Utilities.TextRenderSystem.MultiLangText.Process(problem);
            if (problem == null) _validityPop.Hide();
            else _validityPop.Show();
        }

        /// <summary>
        /// Plots speed against time. If the body is still rising (v ≥ 0) there is one segment; if
        /// it has passed the peak the plot splits at the peak time. Non-finite inputs or t ≤ 0
        /// clear the graph instead.
        /// </summary>
        private void BuildGraph(float u, float v, float t)
        {
            if (!velocityGraph) return;
            if (!IsFinite(u) || !IsFinite(v) || !IsFinite(t) || t <= 0f) { velocityGraph.Clear(); return; }
            _segments.Clear();
            if (v >= 0f)
            {
                _segments.Add(new SegmentResult { Segment = Segment.OA, U = u, V = v, T = t });
            }
            else
            {
                // Peak time u/G is clamped into [0, t]. Example: u = 49, t = 6 gives v = -9.8, so
                // tPeak = 5, OA runs 49→0 over 5 s and AB runs 0→9.8 over 1 s. AB stores speed,
                // which is why the marker also uses |v|.
                float tPeak = Mathf.Clamp(u / G, 0f, t);
                _segments.Add(new SegmentResult { Segment = Segment.OA, U = u, V = 0f, T = tPeak });
                _segments.Add(new SegmentResult { Segment = Segment.AB, U = 0f, V = -v, T = t - tPeak });
            }
            velocityGraph.SetSegments(_segments, showLabels: true);
            velocityGraph.HideMarker();
        }

        private void ClearGraph()
        {
            if (velocityGraph) velocityGraph.Clear();
        }

        /// <summary>
        /// Skips non-finite values so the marker never receives NaN; it uses the absolute velocity
        /// to match the speed segments built in BuildGraph.
        /// </summary>
        private void MoveGraphMarker(float time, float vel)
        {
            if (!velocityGraph) return;
            if (!IsFinite(time) || !IsFinite(vel)) return;
            velocityGraph.SetMarker(time, Mathf.Abs(vel));
        }

        private void SetObjectToGroundPosition() => SetObjectY(groundY);

        private void SetObjectY(float y)
        {
            if (objectTransform)
                objectTransform.position = new Vector3(_startX, y, _startZ);
        }

        /// <summary>
        /// Maps physical height to world Y. Example: with groundY 0, visualMaxY 12 and
        /// physicalHeightForMaxY 200, a height of 122.5 gives t = 0.6125 and a world Y of 7.35. NaN
        /// and infinite heights sit on the ground.
        /// </summary>
        private float PhysicalToVisualY(float physicalY)
        {
            if (!IsFinite(physicalY)) return groundY;
            float t = Mathf.Clamp01(physicalY / physicalHeightForMaxY);
            return Mathf.Lerp(groundY, visualMaxY, t);
        }

        /// <summary>
        /// Fills the two unknowns of the current mode in place from the two knowns, using the
        /// constant-acceleration equations. With the defaults, every mode resolves to u = 49, v =
        /// 0, t = 5, h = 122.5.
        /// </summary>
        private void SolveUnknowns()
        {
            switch (Mode)
            {
                case 0:
                    _v = _u - G * _t;
                    _h = _u * _t - 0.5f * G * _t * _t;
                    break;
                case 1:
                    _t = (_u - _v) / G;
                    _h = (_u * _u - _v * _v) / (2f * G);
                    break;
                case 2:
                    // Mode 2 takes the positive root for u. The result is NaN when v² + 2Gh is
                    // negative, which ValidateResult then reports.
                    _u = Mathf.Sqrt(_v * _v + 2f * G * _h);
                    _t = (_u - _v) / G;
                    break;
                case 3:
                    // Mode 3 rearranges h = ut - ½Gt² for u, so t = 0 gives an infinite u;
                    // ValidateResult turns this into its infinity message.
                    _u = _h / _t + (G * _t) / 2f;
                    _v = _u - G * _t;
                    break;
            }
        }

        /// <summary>
        /// Pushes the solved unknowns into their disabled controls with the listeners suppressed,
        /// so the writes do not re-enter OnIdleInputChanged.
        /// </summary>
        private void WriteUnknownsToUI()
        {
            _suppressUI = true;
            switch (Mode)
            {
                case 0:
                    SetInputAndSlider(inputV, sliderV, _v);
                    SetInputAndSlider(inputH, sliderH, _h);
                    break;
                case 1:
                    SetInputAndSlider(inputT, sliderT, _t);
                    SetInputAndSlider(inputH, sliderH, _h);
                    break;
                case 2:
                    SetInputAndSlider(inputU, sliderU, _u);
                    SetInputAndSlider(inputT, sliderT, _t);
                    break;
                case 3:
                    SetInputAndSlider(inputU, sliderU, _u);
                    SetInputAndSlider(inputV, sliderV, _v);
                    break;
            }
            _suppressUI = false;
        }

        /// <summary>
        /// Handles the simulate button. It parses the editable fields, solves, shows the results
        /// and equations, then either reports a validation problem and resets, or starts the
        /// animation that Update advances.
        /// </summary>
        private void RunSimulation()
        {
            // A field that fails to parse leaves its state value unchanged, so the previous value
            // is used silently.
            if (inputU.interactable) SafeParse(inputU.text, ref _u);
            if (inputH.interactable) SafeParse(inputH.text, ref _h);
            if (inputV.interactable) SafeParse(inputV.text, ref _v);
            if (inputT.interactable) SafeParse(inputT.text, ref _t);

            _resultPop.Hide();
            SolveUnknowns();
            WriteUnknownsToUI();
            UpdateEquationText(_t, _v, _h, _u);

            // Validation runs after the UI has been updated, so an invalid solve still shows its
            // numbers and equations next to the message.
            string problem = ValidateResult();
            if (problem != null)
            {
                _isSimulating = false;
                _currentTime = 0;
                ClearGraph();
                SetObjectToGroundPosition();
                ShowValidity(problem);
                return;
            }

            ShowValidity(null);
            UpdateResultText();
            BuildGraph(_u, _v, _t);

            // Each animation starts from the ground at time 0; Update takes over from the next
            // frame.
            SetObjectToGroundPosition();
            _currentTime = 0;
            _isSimulating = true;
        }

        /// <summary>
        /// Returns the first problem found, or null when the state can be animated. The checks run
        /// in order: non-finite values (infinity, e.g. from t = 0 in mode 3, is told apart from
        /// NaN), then t ≤ 0, negative h, and u ≤ 0.
        /// </summary>
        private string ValidateResult()
        {
            if (!IsFinite(_t) || !IsFinite(_u) || !IsFinite(_v) || !IsFinite(_h))
            {
                if (float.IsInfinity(_t) || float.IsInfinity(_u) || float.IsInfinity(_v) || float.IsInfinity(_h))
                    return $"ফলাফল = {infinityText}  t = 0 দিলে ভাগ করা যায় না। t > 0 দিন।";
                return "ফলাফল অনির্ধারিত। ইনপুট মানগুলো চেক করুন।";
            }
            if (_t <= 0f) return "t অবশ্যই 0 এর চেয়ে বড় হতে হবে।";
            if (_h < 0f) return "h নেগেটিভ, অবজেক্ট উপরে উঠবে না। u অথবা t এর মান কমিয়ে দিন।";
            if (_u <= 0f) return "u অবশ্যই 0 এর চেয়ে বড় হতে হবে।";
            return null;
        }

        /// <summary>
        /// Advances the run by scaled frame time and places the object at height ut - ½Gt², clamped
        /// at 0, with the marker and labels following. On the frame the clock reaches _t it snaps
        /// to the exact end state and shows the result popup.
        /// </summary>
        private void Update()
        {
            if (!_isSimulating) return;
            // Guards against a state that changed after the run started, so the loop can never run
            // without an end.
            if (!IsFinite(_t) || _t <= 0f) { _isSimulating = false; return; }

            _currentTime += Time.deltaTime;

            if (_currentTime >= _t)
            {
                _isSimulating = false;
                // The end height is computed from _u and _t instead of reading _h, so the
                // animation ends on the same curve it followed.
                float finalY = Mathf.Max(0f, _u * _t - 0.5f * G * _t * _t);
                SetObjectY(PhysicalToVisualY(finalY));
                MoveGraphMarker(_t, _v);
                UpdateLiveLabels(_t, _v);
                _resultPop.Show();
                return;
            }

            float t = _currentTime;
            float physicalY = Mathf.Max(0f, _u * t - 0.5f * G * t * t);
            SetObjectY(PhysicalToVisualY(physicalY));

            float currentV = _u - G * t;
            MoveGraphMarker(t, currentV);
            UpdateLiveLabels(t, currentV);
        }

        /// <summary>
        /// Stops any run, hides the popups and reapplies the current mode, which restores valid
        /// known values and blanks the unknowns.
        /// </summary>
        private void ResetSimulation()
        {
            _isSimulating = false;
            _currentTime = 0;
            _resultPop?.Hide();
            ShowValidity(null);
            if (problemMode) OnModeChanged(problemMode.value);
            SetObjectToGroundPosition();
        }

        /// <summary>
        /// Fills the result popup with the current mode's two solved quantities and its title; any
        /// mode other than 0–2 falls to the u,v layout.
        /// </summary>
        private void UpdateResultText()
        {
            string title, body;
            switch (Mode)
            {
                case 0:
                    title = _lblVelHeight;
                    body = "v = " + R(_v) + UnitVel + "\nh = " + R(_h) + " m";
                    break;
                case 1:
                    title = _lblTimeHeight;
                    body = "t = " + R(_t) + " s\nh = " + R(_h) + " m";
                    break;
                case 2:
                    title = _lblInitVelTime;
                    body = "u = " + R(_u) + UnitVel + "\nt = " + R(_t) + " s";
                    break;
                default:
                    title = _lblInitVelVel;
                    body = "u = " + R(_u) + UnitVel + "\nv = " + R(_v) + UnitVel;
                    break;
            }
            if (resultBlText) resultBlText.text = title;
            if (resultShowText) resultShowText.text = body;
        }

        /// <summary>
        /// Rebuilds the question text and the three TEXDraw step panels for the current mode,
        /// deriving every unknown locally from that mode's two knowns only. Stale values in the
        /// unknown fields therefore never appear. Returns early if any panel is missing.
        /// </summary>
        private void UpdateEquationText(float t, float v, float h, float u)
        {
            if (!vEquationExplanationTxt || !vResultTxt || !sEquationExplanationTxt || !sResultTxt ||
                !v2EquationExplanationTxt || !v2ResultTxt) return;

            // a, b and c gather the full u, v, t set for the graph; each case overwrites the ones
            // it derived.
            float a = u, b = v, c = t;
            string gStr = Tex(G, "F1");

            switch (Mode)
            {
                case 0:
                    {
                        float vCalc = u - G * t;
                        float sCalc = u * t - 0.5f * G * t * t;
                        // The third panel in modes 0 and 3 derives an already-shown quantity again
                        // through a different equation as a check. With the defaults, h = (49² -
                        // 0²)/19.6 = 122.5, the same as the second panel.
                        float v2Calc = (u * u - vCalc * vCalc) / (2f * G);
                        b = vCalc;

                        SetQuestion($"{u.ToString("F2")} ms<sup>-1</sup> বেগে একটি বস্তুকে উপরের দিকে নিক্ষেপ করা হলো। নিক্ষেপের {t.ToString("F2")} s পরে বস্তুর বেগ এবং উচ্চতা নির্ণয় কর।");

                        vEquationExplanationTxt.text =
                            "\\quad \\Rightarrow \\; \\mathbf{v = u - gt} \\\\" +
                            "\\quad \\Rightarrow \\; v = " + Tex(u, "F1") + " - " + gStr + " \\times " + Tex(t, "F2");
                        vResultTxt.text = "\\quad \\Rightarrow \\; v = " + Tex(vCalc, "F2") + TexVel;

                        sEquationExplanationTxt.text =
                            "\\quad \\Rightarrow \\; \\mathbf{h = ut - \\frac{1}{2}gt^2} \\\\" +
                            "\\quad \\Rightarrow \\; h = " + Tex(u, "F1") + " \\times " + Tex(t, "F2") + " - \\frac{1}{2} \\times " + gStr + " \\times " + Tex(t, "F2") + "^2";
                        sResultTxt.text = "\\quad \\Rightarrow \\; h = " + Tex(sCalc, "F2") + TexDist;

                        v2EquationExplanationTxt.text =
                            "\\quad \\Rightarrow \\; \\mathbf{h = \\frac{u^2 - v^2}{2g}} \\\\" +
                            "\\quad \\Rightarrow \\; h = \\frac{" + Tex(u, "F1") + "^2 - " + Tex(vCalc, "F2") + "^2}{2 \\times " + gStr + "}";
                        v2ResultTxt.text = "\\quad h = " + Tex(v2Calc, "F2") + TexDist;
                        break;
                    }
                case 1:
                    {
                        float tCalc = (u - v) / G;
                        float sCalc = u * tCalc - 0.5f * G * tCalc * tCalc;
                        float v2Calc = (u * u - v * v) / (2f * G);
                        c = tCalc;

                        SetQuestion($"{u.ToString("F2")} ms<sup>-1</sup> বেগে একটি বস্তুকে উপরের দিকে নিক্ষেপ করা হলো। বেগ {v.ToString("F2")} ms<sup>-1</sup> হলে সময় ও উচ্চতা নির্ণয় কর।");

                        vEquationExplanationTxt.text =
                            "\\quad \\Rightarrow \\; \\mathbf{t = \\frac{u - v}{g}} \\\\" +
                            "\\quad \\Rightarrow \\; t = \\frac{" + Tex(u, "F1") + " - " + Tex(v, "F1") + "}{" + gStr + "}";
                        vResultTxt.text = "\\quad \\Rightarrow \\; t = " + Tex(tCalc, "F2") + TexSec;

                        sEquationExplanationTxt.text =
                            "\\quad \\Rightarrow \\; \\mathbf{h = ut - \\frac{1}{2}gt^2} \\\\" +
                            "\\quad \\Rightarrow \\; h = " + Tex(u, "F1") + " \\times " + Tex(tCalc, "F2") + " - \\frac{1}{2} \\times " + gStr + " \\times " + Tex(tCalc, "F2") + "^2";
                        sResultTxt.text = "\\quad \\Rightarrow \\; h = " + Tex(sCalc, "F2") + TexDist;

                        v2EquationExplanationTxt.text =
                            "\\quad \\Rightarrow \\; \\mathbf{h = \\frac{u^2 - v^2}{2g}} \\\\" +
                            "\\quad \\Rightarrow \\; h = \\frac{" + Tex(u, "F1") + "^2 - " + Tex(v, "F1") + "^2}{2 \\times " + gStr + "}";
                        v2ResultTxt.text = "\\quad h = " + Tex(v2Calc, "F2") + TexDist;
                        break;
                    }
                case 2:
                    {
                        float uCalc = Mathf.Sqrt(v * v + 2f * G * h);
                        float tCalc = (uCalc - v) / G;
                        float sCalc = uCalc * tCalc - 0.5f * G * tCalc * tCalc;
                        a = uCalc; c = tCalc;

                        SetQuestion($"একটি বস্তুকে এমনভাবে উপরের দিকে নিক্ষেপ করা হলো যে {h.ToString("F2")} m উচ্চতায় এর বেগ {v.ToString("F2")} ms<sup>-1</sup> হয়। আদিবেগ এবং সময় নির্ণয় কর।");

                        vEquationExplanationTxt.text =
                            "\\quad \\Rightarrow \\; \\mathbf{u = \\sqrt{v^2 + 2gh}} \\\\" +
                            "\\quad \\Rightarrow \\; u = \\sqrt{" + Tex(v, "F1") + "^2 + 2 \\times " + gStr + " \\times " + Tex(h, "F2") + "}";
                        vResultTxt.text = "\\quad \\Rightarrow \\; u = " + Tex(uCalc, "F2") + TexVel;

                        sEquationExplanationTxt.text =
                            "\\quad \\Rightarrow \\; \\mathbf{t = \\frac{u - v}{g}} \\\\" +
                            "\\quad \\Rightarrow \\; t = \\frac{" + Tex(uCalc, "F2") + " - " + Tex(v, "F1") + "}{" + gStr + "}";
                        sResultTxt.text = "\\quad \\Rightarrow \\; t = " + Tex(tCalc, "F2") + TexSec;

                        v2EquationExplanationTxt.text =
                            "\\quad \\Rightarrow \\; \\mathbf{h = ut - \\frac{1}{2}gt^2} \\\\" +
                            "\\quad \\Rightarrow \\; h = " + Tex(uCalc, "F2") + " \\times " + Tex(tCalc, "F2") + " - \\frac{1}{2} \\times " + gStr + " \\times " + Tex(tCalc, "F2") + "^2";
                        v2ResultTxt.text = "\\quad h = " + Tex(sCalc, "F2") + TexDist;
                        break;
                    }
                case 3:
                    {
                        float uCalc = h / t + (G * t) / 2f;
                        float vCalc = uCalc - G * t;
                        float final2 = Mathf.Sqrt(vCalc * vCalc + 2f * G * h);
                        a = uCalc; b = vCalc;

                        SetQuestion($"একটি বস্তুকে উপরের দিকে নিক্ষেপ করার {t.ToString("F2")} s পর এর উচ্চতা {h.ToString("F2")} m হয়। আদিবেগ এবং ঐ সময়ের বেগ নির্ণয় কর।");

                        vEquationExplanationTxt.text =
                            "\\quad \\Rightarrow \\; \\mathbf{v = u - gt} \\\\" +
                            "\\quad \\Rightarrow \\; v = " + Tex(uCalc, "F2") + " - " + gStr + " \\times " + Tex(t, "F2");
                        vResultTxt.text = "\\quad \\Rightarrow \\; v = " + Tex(vCalc, "F2") + TexVel;

                        sEquationExplanationTxt.text =
                            "\\quad \\Rightarrow \\; \\mathbf{u = \\frac{h}{t} + \\frac{gt}{2}} \\\\" +
                            "\\quad \\Rightarrow \\; u = \\frac{" + Tex(h, "F2") + "}{" + Tex(t, "F2") + "} + \\frac{" + gStr + " \\times " + Tex(t, "F2") + "}{2}";
                        sResultTxt.text = "\\quad \\Rightarrow \\; u = " + Tex(uCalc, "F2") + TexVel;

                        v2EquationExplanationTxt.text =
                            "\\quad \\Rightarrow \\; \\mathbf{u = \\sqrt{v^2 + 2gh}} \\\\" +
                            "\\quad \\Rightarrow \\; u = \\sqrt{" + Tex(vCalc, "F2") + "^2 + 2 \\times " + gStr + " \\times " + Tex(h, "F2") + "}";
                        v2ResultTxt.text = "\\quad u = " + Tex(final2, "F2") + TexVel;
                        break;
                    }
            }

            // While idle, the live labels show the state at launch: t = 0 with velocity u.
            if (!_isSimulating) UpdateLiveLabels(0f, u);
            // Redraws the graph from the locally derived values, so the idle preview matches the
            // shown equations.
            BuildGraph(a, b, c);
        }

        private void SetQuestion(string raw)
        {
            if (mathText)
                mathText.text = Utilities.TextRenderSystem.MultiLangText.Process(raw);
        }

        /// <summary>
        /// Writes the same velocity text to both the object label and the graph label, so the two
        /// always agree.
        /// </summary>
        private void UpdateLiveLabels(float t, float v)
        {
            string velocityText = "v = " + Plain(v, "F2") + UnitVel;
            if (velocity) velocity.text = velocityText;
            if (graphVelocity) graphVelocity.text = velocityText;
            if (graphTime) graphTime.text = "t = " + Plain(t, "F2") + " s";
        }

        /// <summary>
        /// Editor-only shortcut for checking the result popup animation.
        /// </summary>
        [ContextMenu("Test Show Result")]
        private void TestShowResult() => _resultPop.Show();

        private static void SetGroupInteractable(TMP_InputField input, Slider slider, bool state)
        {
            if (input) input.interactable = state;
            if (slider) slider.interactable = state;
        }

        /// <summary>
        /// Shows the value in the field and moves the slider, widening the slider's range when
        /// needed. For example, a solved u of 250 raises sliderU's maximum from 200 to 250.
        /// Non-finite values only update the text.
        /// </summary>
        private void SetInputAndSlider(TMP_InputField input, Slider slider, float value)
        {
            if (input) input.text = Plain(value, "F2");
            if (!slider || !IsFinite(value)) return;
            if (value > slider.maxValue) slider.maxValue = value;
            if (value < slider.minValue) slider.minValue = value;
            slider.value = value;
        }

        /// <summary>
        /// Keeps the previous target on parse failure or a non-finite result. The parse uses the
        /// current culture's number format.
        /// </summary>
        private static void SafeParse(string text, ref float target)
        {
            if (float.TryParse(text, out float parsed) && IsFinite(parsed)) target = parsed;
        }

        private static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }

        /// <summary>
        /// Links an input and a slider in both directions. Slider drags update the state and the
        /// text, unless the user is typing in the field. Typed numbers update the state and move
        /// the slider. On end of edit the text is reformatted to two decimals.
        /// </summary>
        private void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
        {
            if (!slider || !input) return;

            slider.onValueChanged.AddListener((val) =>
            {
                if (_suppressUI) return;
                onValueChange(val);
                // Skipping the focused field avoids rewriting text the user is still typing.
                if (!input.isFocused) input.text = Plain(val, "F2");
            });

            input.onValueChanged.AddListener((text) =>
            {
                if (_suppressUI) return;
                if (!float.TryParse(text, out float val) || !IsFinite(val)) return;
                // Suppression stops the slider listener from firing while the slider is moved, so
                // the value is applied once, through the call below.
                _suppressUI = true;
                SetInputAndSlider(null, slider, val);
                _suppressUI = false;
                onValueChange(val);
            });

            // Normalises a committed entry, e.g. "49" becomes "49.00"; text that does not parse is
            // left as typed.
            input.onEndEdit.AddListener((text) =>
            {
                if (_suppressUI) return;
                if (float.TryParse(text, out float val) && IsFinite(val)) input.text = val.ToString("F2");
            });
        }

        /// <summary>
        /// Shows and hides an Image with a scale-and-fade popup tween. It keeps at most one
        /// sequence alive and restores the base scale and alpha whenever it stops one.
        /// </summary>
        private class PopPanel
        {
            private readonly Image _image;
            private readonly UpwardMoving _owner;
            private readonly CanvasGroup _group;
            private Sequence _seq;
            private readonly Vector3 _baseScale = Vector3.one;

            public PopPanel(Image image, UpwardMoving owner)
            {
                _image = image;
                _owner = owner;
                if (!_image) return;
                // The base scale is captured once, so later pops always return to the panel's
                // starting scale. A CanvasGroup is added if missing so that the fade has something
                // to act on.
                _baseScale = _image.transform.localScale;
                _group = _image.GetComponent<CanvasGroup>();
                if (!_group) _group = _image.gameObject.AddComponent<CanvasGroup>();
                _image.gameObject.SetActive(false);
            }

            /// <summary>
            /// Restarts the pop from the beginning. With the default duration of 0.45, the panel
            /// grows from 0.4× to 1.15× with OutBack over 0.27 s while fading in over about 0.2 s,
            /// then settles to 1× over 0.18 s.
            /// </summary>
            public void Show()
            {
                if (!_image) return;
                Kill();
                _image.gameObject.SetActive(true);

                Transform t = _image.transform;
                // Lower bounds keep a zero duration or zero start scale from producing an
                // invisible or instant pop.
                float dur = Mathf.Max(0.05f, _owner.popDuration);

                t.localScale = _baseScale * Mathf.Max(0.01f, _owner.popStartScale);
                if (_group) _group.alpha = 0f;

                _seq = DOTween.Sequence();
                _seq.Append(t.DOScale(_baseScale * _owner.popOvershoot, dur * 0.6f).SetEase(Ease.OutBack));
                if (_group) _seq.Join(_group.DOFade(1f, dur * 0.45f));
                _seq.Append(t.DOScale(_baseScale, dur * 0.4f).SetEase(Ease.OutQuad));
                // With unscaled time the pop still plays when the time scale is 0; linking the
                // tween to the image's GameObject ties the tween's lifetime to that object.
                _seq.SetUpdate(_owner.popUseUnscaledTime);
                _seq.SetLink(_image.gameObject);
            }

            public void Hide()
            {
                if (!_image) return;
                KillAndRestore();
                _image.gameObject.SetActive(false);
            }

            /// <summary>
            /// Used both by Hide and by OnDisable, so a panel interrupted mid-tween is left at full
            /// size and opacity for its next Show.
            /// </summary>
            public void KillAndRestore()
            {
                Kill();
                if (!_image) return;
                _image.transform.localScale = _baseScale;
                if (_group) _group.alpha = 1f;
            }

            /// <summary>
            /// Only kills a sequence that is still active, then drops the reference either way.
            /// </summary>
            private void Kill()
            {
                if (_seq != null && _seq.IsActive()) _seq.Kill();
                _seq = null;
            }
        }
    }
}
