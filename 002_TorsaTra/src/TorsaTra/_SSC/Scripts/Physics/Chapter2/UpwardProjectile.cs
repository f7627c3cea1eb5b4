/*
 * Simulates a ball thrown straight up under g = 9.8. The dropdown picks which one of initial speed
 * u, maximum height H or round-trip time T is known, and the other two are solved from it. Each
 * input field is linked to a slider by listeners that write into the shared fields _u, _H and _T.
 * The _suppressUI flag silences those listeners while code writes values itself. Any edit
 * refreshes the question, the derivation text and a preview velocity graph; Simulate parses the
 * known field, solves, validates, and starts Update, which moves the object and the graph marker
 * until T has passed and then pops up the result panel.
 */
using System.Collections.Generic;
using DG.Tweening;
using PhysicsSim;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Scripts.Physics.Chapter2
{
    /// <summary>
    /// Chapter 2 - Question 4 (খাড়া ঊর্ধ্বমুখী নিক্ষেপ):
    ///     u = 49 m/s (initial velocity, upward),
    ///     Max Height H = u^2 / 2g,
    ///     Time to rise = u / g ,  Time to fall = u / g,
    ///     Total time to return = 2u / g = T,
    ///     t_max = u / g = time taken to achieve maximum height.
    /// 
    ///   - Three input/slider pairs (u / H / T), only the known one is editable per mode.
    ///   - Animates the object and draws its own velocity graph.
    /// </summary>
    public class UpwardProjectile : MonoBehaviour
    {
        // =====================================================================
        //  Inspector - Graph
        // =====================================================================
        [Header("--- Graph System ---")]
        public GraphRenderer velocityGraph;

        // =====================================================================
        //  Inspector - Simulation
        // =====================================================================
        [Header("--- Visual Scale ---")]
        public float visualMaxY = 12f;
        /// <summary>
        /// Heights from 0 up to this many metres map linearly onto groundY..visualMaxY, and taller
        /// heights are clamped at the top. With the default 200 m, H = 122.5 m puts the peak 61.25%
        /// of the way up.
        /// </summary>
        public float physicalHeightForMaxY = 200f;

        [Header("--- Setup References ---")]
        public Transform objectTransform;
        /// <summary>
        /// The world Y where the object sits at launch and after landing; it is also the lower end
        /// of the visual height mapping.
        /// </summary>
        public float groundY;

        // =====================================================================
        //  Inspector - UI
        // =====================================================================
        [Header("--- UI Inputs ---")]
        public TMP_Dropdown problemMode;          // 0 = find H & T, 1 = find u & H, 2 = find u & T

        /// <summary>
        /// Each field is both input and output: in every mode one is editable, and the other two
        /// show the values solved on Simulate.
        /// </summary>
        public TMP_InputField inputU;             // Initial velocity (m/s)
        public TMP_InputField inputH;             // Max height (m)
        public TMP_InputField inputT;             // Total time to return (s)

        /// <summary>
        /// Each slider is paired with the matching input field by SetupBidirectional. Start sets
        /// their initial ranges, and SetInputAndSlider widens a range whenever a value falls
        /// outside it.
        /// </summary>
        [Header("--- UI Inputs (Sliders) ---")]
        public Slider sliderU;
        public Slider sliderH;
        public Slider sliderT;

        /// <summary>
        /// The content of the three derivation steps depends on the mode: step 1 is H in mode 0 and
        /// u in modes 1 and 2.
        /// </summary>
        [Header("--- Equation Display ---")]
        [SerializeField] private TEXDraw eq1ExplanationTxt; // Equation 1
        [SerializeField] private TEXDraw eq2ExplanationTxt; // Equation 2
        [SerializeField] private TEXDraw eq3ExplanationTxt; // Equation 3
        [SerializeField] private TEXDraw eq1ResultTxt;      // Result of equation 1
        [SerializeField] private TEXDraw eq2ResultTxt;      // Result of equation 2
        [SerializeField] private TEXDraw eq3ResultTxt;      // Result of equation 3

        /// <summary>
        /// velocityLabel and graphVelocity always receive the same text from UpdateLiveLabels.
        /// </summary>
        [Header("--- Labels ---")]
        [SerializeField] private TextMeshProUGUI velocityLabel;     // UI: v = ...
        [SerializeField] private TextMeshProUGUI graphVelocity;     // Graph: v = ...
        [SerializeField] private TextMeshProUGUI graphTime;        // Graph: t = ...
        [SerializeField] private TextMeshProUGUI mathText;         // Question text

        /// <summary>
        /// ShowValidity shows this popup when ValidateResult returns a message. Its Image is driven
        /// by a PopPanel.
        /// </summary>
        [Header("--- Validity Popup ---")]
        [SerializeField] private TextMeshProUGUI validityDataShowText;   // Reason text
        [SerializeField] private Image validityBgImage; // Popup background panel

        /// <summary>
        /// This panel pops up only when an animation run reaches T, or from the TestShowResult
        /// context menu.
        /// </summary>
        [Header("--- Result Panel ---")]
        public Image resultImage;
        public TextMeshProUGUI resultBlText;      // Title
        public TextMeshProUGUI resultShowText;    // Values + t_max

        /// <summary>
        /// PopPanel reads these on every Show, so an edit takes effect on the next popup.
        /// popDuration is floored at 0.05 s and popStartScale at 0.01.
        /// </summary>
        [Header("--- Popup Animation (DOTween) ---")]
        public float popDuration = 0.45f;
        public float popOvershoot = 1.15f;
        public float popStartScale = 0.4f;
        /// <summary>
        /// When true, the popup tweens ignore Time.timeScale.
        /// </summary>
        public bool popUseUnscaledTime = true;

        [Header("--- Simulation Controls ---")]
        public Button simulateButton;
        public Button restartButton;

        /// <summary>
        /// ShowKnown uses a default only when the value carried in the field is not finite or not
        /// positive. Dropdown value 0 uses defaultU, 1 uses defaultT and 2 uses defaultH. All three
        /// describe the same throw: u = 49 gives H = 122.5 and T = 2·49/9.8 = 10.
        /// </summary>
        [Header("--- Default Values (per mode) ---")]
        public float defaultU = 49f;      // Mode 1: known, find H & T
        public float defaultH = 122.5f;   // Mode 3: known, find u & T  (u=49 -> H=49^2/19.6=122.5)
        public float defaultT = 10f;       // Mode 2: known, find u & H

        /// <summary>
        /// Plain substitutes undefinedText and infinityText for NaN and infinities.
        /// unknownPlaceholder fills the locked fields after a mode change until a run writes
        /// numbers into them.
        /// </summary>
        [Header("--- Text ---")]
        public string undefinedText = "N/A";
        public string unknownPlaceholder = "?";
        public string infinityText = "∞";

        // =====================================================================
        //  Constants
        // =====================================================================
        private const float G = 9.8f;
        /// <summary>
        /// UnitVel is TextMeshPro rich text. The Tex* suffixes are TEXDraw LaTeX, where "\ "
        /// inserts a space before the unit.
        /// </summary>
        private const string UnitVel = " ms<sup>-1</sup>";
        private const string TexVel = "\\ \\text{ms}^{-1}";
        private const string TexSec = "\\ \\text{s}";
        private const string TexDist = "\\ \\text{m}";

        // =====================================================================
        //  Simulation state
        // =====================================================================
        private float _u;        // Initial velocity
        /// <summary>
        /// These fields are shared by the slider and input callbacks, SolveUnknowns, the equation
        /// text and the animation. In each mode SolveUnknowns overwrites the two that are not the
        /// known one.
        /// </summary>
        private float _H;        // Maximum height
        private float _T;        // Total time to return
        /// <summary>
        /// Only SolveUnknowns assigns this, and only RunSimulation calls SolveUnknowns.
        /// </summary>
        private float _tmax;     // Time to reach max height = u/g

        /// <summary>
        /// Seconds elapsed in the current run. Update advances it only while _isSimulating is true.
        /// </summary>
        private float _currentTime;
        private bool _isSimulating;
        /// <summary>
        /// While true, the listeners installed by SetupBidirectional return at once, so values
        /// written by code don't feed back into _u, _H or _T. Every writer sets it to true and back
        /// to false around its writes.
        /// </summary>
        private bool _suppressUI;

        /// <summary>
        /// These are captured in Awake, so the object only ever moves along Y.
        /// </summary>
        private float _startX;
        private float _startZ;

        /// <summary>
        /// BuildGraph reuses this list and clears it before adding the two phases.
        /// </summary>
        private readonly List<SegmentResult> _segments = new List<SegmentResult>();

        private PopPanel _validityPop;
        private PopPanel _resultPop;

        /// <summary>
        /// A missing dropdown is treated as mode 0.
        /// </summary>
        private int Mode => problemMode ? problemMode.value : 0;

        // Cached raw localized text per dropdown mode (multi-lang done once).
        private string _lblMode0;
        private string _lblMode1;
        private string _lblMode2;

        // =====================================================================
        //  Number helpers
        // =====================================================================
        private static bool IsFinite(float x) { return !float.IsNaN(x) && !float.IsInfinity(x); }

        /// <summary>
        /// Formats a number for TEXDraw: NaN and infinities become LaTeX words or symbols, and any
        /// other value uses the given .NET format. For example, Tex(9.8f, "F1") gives "9.8".
        /// </summary>
        private static string Tex(float x, string format = "F2")
        {
            if (float.IsNaN(x)) return "\\text{undefined}";
            if (float.IsPositiveInfinity(x)) return "\\infty";
            if (float.IsNegativeInfinity(x)) return "-\\infty";
            return x.ToString(format);
        }

        /// <summary>
        /// Works like Tex but uses the inspector strings for TextMeshPro. +∞ gives infinityText,
        /// and −∞ gives "-" followed by infinityText.
        /// </summary>
        private string Plain(float x, string format = "F2")
        {
            if (float.IsNaN(x)) return undefinedText;
            if (float.IsPositiveInfinity(x)) return infinityText;
            if (float.IsNegativeInfinity(x)) return "-" + infinityText;
            return x.ToString(format);
        }

        /// <summary>
        /// Gives a compact number for the result panel. "0.##" drops trailing zeros, so 122.5 shows
        /// as "122.5" and 10 as "10", where the F2 default would give "10.00".
        /// </summary>
        private string R(float x) { return Plain(x, "0.##"); }

        // =====================================================================
        //  Lifecycle
        // =====================================================================
        private void Awake()
        {
            // The position is cached before anything moves the object, because PlaceObjectAtGround
            // and Update rebuild the position from these two values.
            if (objectTransform)
            {
                _startX = objectTransform.position.x;
                _startZ = objectTransform.position.z;
            }

            // Awake runs before OnEnable, and OnEnable already calls ResetSimulation, so the
            // fields and both popups must exist by then.
            _u = defaultU;
            _H = defaultH;
            _T = defaultT;

            // Constructing a PopPanel deactivates its image, so both popups start hidden.
            _validityPop = new PopPanel(validityBgImage, this);
            _resultPop = new PopPanel(resultImage, this);

            // Multi-language conditions: process each possible mode title ONCE here,
            // so the per-frame UpdateResultText never re-processes the language.
            _lblMode0 = MultiLangText.Process("সর্বোচ্চ উচ্চতা ও সময়");
            _lblMode1 = MultiLangText.Process("আদিবেগ ও সর্বোচ্চ উচ্চতা");
            _lblMode2 = MultiLangText.Process("আদিবেগ ও সময়");
        }

        private void OnEnable()
        {
            // On the first enable this runs before Start has added any listeners. Later enables
            // stop any run and rebuild the input state for the current mode.
            ResetSimulation();
        }

        private void OnDisable()
        {
            // Stops any popup tween and restores base scale and full alpha, without changing
            // whether the panel is active.
            _validityPop?.KillAndRestore();
            _resultPop?.KillAndRestore();
        }

        private void Start()
        {
            // Listeners are added only here, and Unity calls Start once per component, so
            // disabling and re-enabling doesn't add them twice.
            simulateButton.onClick.AddListener(RunSimulation);
            restartButton.onClick.AddListener(ResetSimulation);
            problemMode.onValueChanged.AddListener(OnModeChanged);

            // Slider ranges
            SetupSliderRange(sliderU, 0f, 200f);
            SetupSliderRange(sliderH, 0f, 500f);
            SetupSliderRange(sliderT, 0f, 50f);

            // Each callback stores the new number in its field and refreshes the preview. None of
            // them fire while _suppressUI is set.
            SetupBidirectional(inputU, sliderU, val =>
            {
                _u = val;
                OnIdleInputChanged();
            });
            SetupBidirectional(inputH, sliderH, val =>
            {
                _H = val;
                OnIdleInputChanged();
            });
            SetupBidirectional(inputT, sliderT, val =>
            {
                _T = val;
                OnIdleInputChanged();
            });

            // This runs again now that the listeners exist. The mode setup inside it writes UI
            // values under _suppressUI, so the new listeners stay silent.
            ResetSimulation();
        }

        private void OnIdleInputChanged()
        {
            // During a run, edits are still stored in the fields, but the popups and equation text
            // are left alone.
            if (_isSimulating) return;
            // Both popups are hidden because their content describes the values from before the
            // edit.
            _resultPop.Hide();
            _validityPop.Hide();
            UpdateEquationText();
        }

        private void OnModeChanged(int mode)
        {
            // Clearing the flag stops Update from moving the object on the next frame.
            _isSimulating = false;
            _currentTime = 0f;

            _resultPop.Hide();
            ShowValidity(null);
            PlaceObjectAtGround();

            // Without suppression, ShowUnknown pushing sliders to minValue would fire the
            // listeners and overwrite the fields with 0.
            _suppressUI = true;
            switch (mode)
            {
                case 0: // find H and T, given u
                    // The known value is whatever the field already holds, including one solved in
                    // another mode. After a mode 2 run with H = 122.5, switching to mode 0 shows u
                    // = 49.00 rather than defaultU.
                    ShowKnown(inputU, sliderU, ref _u, defaultU);
                    ShowUnknown(inputH, sliderH);
                    ShowUnknown(inputT, sliderT);
                    break;
                case 1: // find u and H, given T
                    ShowKnown(inputT, sliderT, ref _T, defaultT);
                    ShowUnknown(inputU, sliderU);
                    ShowUnknown(inputH, sliderH);
                    break;
                case 2: // find u and T, given H
                    ShowKnown(inputH, sliderH, ref _H, defaultH);
                    ShowUnknown(inputU, sliderU);
                    ShowUnknown(inputT, sliderT);
                    break;
            }
            _suppressUI = false;

            // Refreshes the question, the derivations and the graph preview for the known value
            // now shown.
            UpdateEquationText();
        }

        private void ShowKnown(TMP_InputField input, Slider slider, ref float value, float fallback)
        {
            // A non-finite or non-positive value falls back to the default; for example, a u of 0
            // in mode 0 becomes defaultU.
            if (!IsFinite(value) || value <= 0f) value = fallback;
            SetGroupInteractable(input, slider, true);
            SetInputAndSlider(input, slider, value);
        }

        private void ShowUnknown(TMP_InputField input, Slider slider)
        {
            SetGroupInteractable(input, slider, false);
            // Only the UI is cleared. The field keeps its last value until SolveUnknowns
            // overwrites it on the next run.
            if (slider) slider.value = slider.minValue;
            if (input) input.text = unknownPlaceholder;
        }

        private void ShowValidity(string problem)
        {
            // null clears the text and hides the popup. Any other string is passed through
            // MultiLangText and shown with the pop animation.
            if (validityDataShowText)
                validityDataShowText.text = problem == null ? "" : MultiLangText.Process(problem);

            if (problem == null) _validityPop.Hide();
            else _validityPop.Show();
        }

        // =====================================================================
        //  PopPanel (DOTween): scale-up with overshoot + fade-in.
        // =====================================================================
        private class PopPanel
        {
            /// <summary>
            /// Wraps one popup Image. Show plays a scale-and-fade sequence, while Hide and
            /// KillAndRestore stop it and restore base scale and alpha. The owner is kept so each
            /// Show reads the current pop settings.
            /// </summary>
            private readonly Image _image;
            private readonly UpwardProjectile _owner;
            private readonly CanvasGroup _group;
            private Sequence _seq;
            /// <summary>
            /// This stays unit scale when no image is given; otherwise the constructor replaces it
            /// with the image's own scale.
            /// </summary>
            private readonly Vector3 _baseScale = Vector3.one;

            public PopPanel(Image image, UpwardProjectile owner)
            {
                _image = image;
                _owner = owner;
                if (!_image) return;

                _baseScale = _image.transform.localScale;

                _group = _image.GetComponent<CanvasGroup>();
                // A CanvasGroup is added when the image lacks one, so the fade covers the whole
                // panel and its children.
                if (!_group) _group = _image.gameObject.AddComponent<CanvasGroup>();

                _image.gameObject.SetActive(false);
            }

            public void Show()
            {
                if (!_image) return;
                // Killing first lets Show restart from the start scale even if an earlier pop is
                // still playing.
                Kill();
                _image.gameObject.SetActive(true);

                Transform t = _image.transform;
                float dur = Mathf.Max(0.05f, _owner.popDuration);
                t.localScale = _baseScale * Mathf.Max(0.01f, _owner.popStartScale);
                if (_group) _group.alpha = 0f;

                // With the defaults (0.45 s, overshoot 1.15, start 0.4), scale goes 0.4→1.15 over
                // 0.27 s with OutBack. Alpha goes 0→1 over the first 0.2025 s, and scale then
                // settles 1.15→1 over 0.18 s.
                _seq = DOTween.Sequence();
                _seq.Append(t.DOScale(_baseScale * _owner.popOvershoot, dur * 0.6f).SetEase(Ease.OutBack));
                if (_group) _seq.Join(_group.DOFade(1f, dur * 0.45f));
                _seq.Append(t.DOScale(_baseScale, dur * 0.4f).SetEase(Ease.OutQuad));

                _seq.SetUpdate(_owner.popUseUnscaledTime);
                // Linking ties the sequence to the image's GameObject, so DOTween kills it if that
                // object is destroyed.
                _seq.SetLink(_image.gameObject);
            }

            public void Hide()
            {
                if (!_image) return;
                // Restoring scale and alpha before deactivating means the panel starts from its
                // base state the next time it is shown.
                KillAndRestore();
                _image.gameObject.SetActive(false);
            }

            public void KillAndRestore()
            {
                Kill();
                if (!_image) return;
                _image.transform.localScale = _baseScale;
                if (_group) _group.alpha = 1f;
            }

            private void Kill()
            {
                // Kill is called only on a sequence DOTween still reports active. The reference is
                // dropped either way, so a later Kill does nothing.
                if (_seq != null && _seq.IsActive()) _seq.Kill();
                _seq = null;
            }
        }

        // =====================================================================
        //  Graph — Speed graph: falls from u to 0 over [0, t_max],
        //  rises from 0 back to u over [t_max, T_total].
        // =====================================================================
        private void BuildGraph(float u, float tPeak, float total)
        {
            // Any non-finite input, or a non-positive u or total, clears the graph instead of
            // drawing it.
            if (!velocityGraph) return;
            if (!IsFinite(u) || !IsFinite(tPeak) || !IsFinite(total) || total <= 0f || u <= 0f)
            {
                velocityGraph.Clear();
                return;
            }
            // Clamping keeps the second phase's duration from going negative. Normally tPeak is
            // half the total, for example 5 s of 10 s.
            tPeak = Mathf.Clamp(tPeak, 0f, total);

            // Both segments are speed magnitudes: u→0 over tPeak seconds, then 0→u for the rest.
            // This matches the absolute value that MoveGraphMarker plots.
            _segments.Clear();
            // Ascending phase: v from u to 0 over [0, t_max]
            _segments.Add(new SegmentResult { Segment = Segment.OA, U = u, V = 0f, T = tPeak });
            // Descending phase: speed from 0 back to u over [t_max, T_total]
            _segments.Add(new SegmentResult { Segment = Segment.AB, U = 0f, V = u, T = total - tPeak });

            velocityGraph.SetSegments(_segments, true);
            // The marker stays hidden until the first Update of a run places it.
            velocityGraph.HideMarker();
        }

        private void ClearGraph()
        {
            if (velocityGraph) velocityGraph.Clear();
        }

        private void MoveGraphMarker(float time, float vel)
        {
            if (!velocityGraph) return;
            if (!IsFinite(time) || !IsFinite(vel)) return;
            // Negative velocity while falling is plotted as its magnitude. For u = 49 at t = 7 s,
            // v = −19.6 is plotted at 19.6.
            velocityGraph.SetMarker(time, Mathf.Abs(vel));
        }

        // =====================================================================
        //  Maps physical height (m) to a visual Y in Unity world space.
        // =====================================================================
        private float PhysicalToVisualY(float physicalY)
        {
            // A non-finite height puts the object on the ground.
            if (!IsFinite(physicalY)) return groundY;
            // With groundY 0, visualMaxY 12 and physicalHeightForMaxY 200, a height of 100 m
            // normalizes to 0.5 and gives Y = 6. Heights below 0 or above 200 m are clamped.
            float normalized = Mathf.Clamp01(physicalY / physicalHeightForMaxY);
            return Mathf.Lerp(groundY, visualMaxY, normalized);
        }

        private void PlaceObjectAtGround()
        {
            if (objectTransform)
                objectTransform.position = new Vector3(_startX, groundY, _startZ);
        }

        // =====================================================================
        //  Physics: Vertical projectile motion (upward launch)
        //
        //    H = u²/2g,   u = sqrt(2gH)
        //    t_rise = u/g, t_fall = u/g → T (total) = 2u/g
        //    t_max = u/g (time to max height)
        //    v = u - gt (during rise), v = 0 (at max height)
        // =====================================================================
        private void SolveUnknowns()
        {
            // Each case derives two values from the one the user entered. Mode 0 with u = 49 gives
            // H = 2401/19.6 = 122.5 and T = 98/9.8 = 10. Mode 1 with T = 10 gives u = 49. Mode 2
            // with H = 122.5 gives u = √2401 = 49 and T = 10.
            switch (Mode)
            {
                case 0: // find H and T, given u
                    _H = _u * _u / (2f * G);
                    _T = 2f * _u / G;
                    break;

                case 1: // find u and H, given T
                    _u = _T * G / 2f;
                    _H = _u * _u / (2f * G);
                    break;

                case 2: // find u and T, given H
                    // A negative H puts a negative number under the square root. The result is
                    // NaN, which ValidateResult reports as undefined.
                    _u = Mathf.Sqrt(2f * G * _H);
                    _T = 2f * _u / G;
                    break;
            }

            // In every mode this equals T/2; for example, 49/9.8 = 5 s.
            _tmax = _u / G; // Time to max height
        }

        private void WriteUnknownsToUI()
        {
            // Suppressed so that writing solved values into the sliders doesn't reach
            // OnIdleInputChanged.
            _suppressUI = true;
            switch (Mode)
            {
                case 0:
                    SetInputAndSlider(inputH, sliderH, _H);
                    SetInputAndSlider(inputT, sliderT, _T);
                    break;
                case 1:
                    SetInputAndSlider(inputU, sliderU, _u);
                    SetInputAndSlider(inputH, sliderH, _H);
                    break;
                case 2:
                    SetInputAndSlider(inputU, sliderU, _u);
                    SetInputAndSlider(inputT, sliderT, _T);
                    break;
            }
            _suppressUI = false;
        }

        // =====================================================================
        //  Simulation
        // =====================================================================
        private void RunSimulation()
        {
            // Only the editable field is parsed. Unparsable or non-finite text leaves that field
            // at the last value the listeners stored.
            if (inputU.interactable) SafeParse(inputU.text, ref _u);
            if (inputH.interactable) SafeParse(inputH.text, ref _H);
            if (inputT.interactable) SafeParse(inputT.text, ref _T);

            // Solving, displaying and only then validating means an invalid input still shows its
            // solved numbers and derivation next to the message.
            _resultPop.Hide();
            SolveUnknowns();
            WriteUnknownsToUI();
            UpdateEquationText();

            // null means the solved set is valid; any other value is the message for the validity
            // popup.
            string problem = ValidateResult();
            if (problem != null)
            {
                // An invalid result stops any run and clears the graph that UpdateEquationText has
                // just drawn.
                _isSimulating = false;
                _currentTime = 0f;
                ClearGraph();
                PlaceObjectAtGround();
                ShowValidity(problem);
                return;
            }

            ShowValidity(null);
            UpdateResultText();

            // Rebuilds the graph from the solved fields, replacing the preview.
            BuildGraph(_u, _tmax, _T);
            PlaceObjectAtGround();

            // Update moves the object from the next frame on.
            _currentTime = 0f;
            _isSimulating = true;
        }

        private string ValidateResult()
        {
            // Infinity is checked before NaN so that overflow gets its own message. For example, u
            // = 1e20 in mode 0 overflows u² and makes H infinite.
            if (!IsFinite(_u) || !IsFinite(_H) || !IsFinite(_T) || !IsFinite(_tmax))
            {
                if (float.IsInfinity(_u) || float.IsInfinity(_H) || float.IsInfinity(_T) || float.IsInfinity(_tmax))
                    return "ফলাফল = " + infinityText + ", ইনপুট মান অনেক বড়। ছোট মান দিন।";
                return "ফলাফল অনির্ধারিত। ইনপুট মানগুলো চেক করুন।";
            }
            // The checks run in the order u, T, H, so only the first failure is shown. In mode 1,
            // T = 0 gives u = 0, so the u message appears.
            if (_u <= 0f) return "u অবশ্যই 0 এর চেয়ে বড় হতে হবে।";
            if (_T <= 0f) return "T অবশ্যই 0 এর চেয়ে বড় হতে হবে।";
            if (_H <= 0f) return "H অবশ্যই 0 এর চেয়ে বড় হতে হবে।";
            return null;
        }

        private void Update()
        {
            if (!_isSimulating) return;

            // Stops the run if T is no longer usable as an end time.
            if (!IsFinite(_T) || _T <= 0f)
            {
                _isSimulating = false;
                return;
            }

            // The run advances with scaled Time.deltaTime, unlike the popups, which may use
            // unscaled time.
            _currentTime += Time.deltaTime;

            // Once elapsed time reaches T, the object is grounded and the marker and labels show
            // the landing state, v = −u (for example −49.00), before the result popup shows.
            if (_currentTime >= _T)
            {
                _isSimulating = false;
                PlaceObjectAtGround();
                MoveGraphMarker(_T, -_u);
                UpdateLiveLabels(_T, -_u);
                _resultPop.Show();
                return;
            }

            float t = _currentTime;
            // Height follows s = ut − ½gt², floored at 0 so float error near T can't sink the
            // object below ground. For u = 49 at t = 2, s = 98 − 19.6 = 78.4 m.
            float height = Mathf.Max(0f, _u * t - 0.5f * G * t * t);

            if (objectTransform)
                objectTransform.position = new Vector3(_startX, PhysicalToVisualY(height), _startZ);

            // Velocity is positive while rising, zero at t = u/g and negative while falling. At t
            // = 2, v = 49 − 19.6 = 29.4.
            float vel = _u - G * t; // v = u - gt

            MoveGraphMarker(t, vel);
            UpdateLiveLabels(t, vel);
        }

        private void ResetSimulation()
        {
            _isSimulating = false;
            _currentTime = 0f;

            _resultPop?.Hide();
            ShowValidity(null);
            PlaceObjectAtGround();

            // Without a dropdown, the inputs and equation text are left as they are.
            if (problemMode)
                OnModeChanged(problemMode.value);
        }

        // =====================================================================
        //  Result text
        // =====================================================================
        private void UpdateResultText()
        {
            string title, vals;
            // R trims trailing zeros, so u = 49 shows t max as "5 s".
            string tmaxLine = "t<sub>max</sub> = " + R(_tmax) + " s";

            // Each title and set of lines matches what that mode solved. Mode 0 with u = 49 shows
            // H = 122.5 m, T = 10 s and t max = 5 s.
            switch (Mode)
            {
                case 0:
                    title = _lblMode0;
                    vals = "H = " + R(_H) + " m\nT = " + R(_T) + " s\n" + tmaxLine;
                    break;
                case 1:
                    title = _lblMode1;
                    vals = "u = " + R(_u) + " ms<sup>-1</sup>\nH = " + R(_H) + " m\n" + tmaxLine;
                    break;
                // default covers mode 2 and any other dropdown value.
                default:
                    title = _lblMode2;
                    vals = "u = " + R(_u) + " ms<sup>-1</sup>\nT = " + R(_T) + " s\n" + tmaxLine;
                    break;
            }

            if (resultBlText) resultBlText.text = title;
            if (resultShowText) resultShowText.text = vals;
        }

        // =====================================================================
        //  Equation and question text
        // =====================================================================
        private void UpdateEquationText()
        {
            // If any of the six TEXDraw targets is missing, this returns early, which also skips
            // the label and graph refresh at the end.
            if (!eq1ExplanationTxt || !eq1ResultTxt || !eq2ExplanationTxt || !eq2ResultTxt || !eq3ExplanationTxt || !eq3ResultTxt) return;

            // These carry each mode's u, t max and total time to the preview graph after the
            // switch.
            float curVel = _u;
            float simTime = 0f;  // Time to max height
            float resTime = 0f;  // Total time

            string gText = Tex(G, "F1");

            switch (Mode)
            {
                case 0: // Find H and T, given u
                    {
                        // Values are recomputed locally from the known field rather than read from
                        // the solved fields, so the preview follows edits made before a run.
                        float hCalc = _u * _u / (2f * G);
                        float tCalc = 2f * _u / G;
                        float tmaxCalc = _u / G;

                        resTime = tCalc;
                        curVel = _u;
                        simTime = tmaxCalc;

                        SetQuestion($"একটি বস্তুকে {_u:F2} ms<sup>-1</sup> বেগে খাড়া উপরের দিকে নিক্ষেপ করলে সর্বোচ্চ উচ্চতা কত? সর্বোচ্চ উচ্চতায় উঠতে কত সময় লাগবে? এবং কত সময় পর ভূ-পৃষ্ঠে ফিরে আসবে?");

                        // In the interpolated strings, doubled braces produce literal LaTeX
                        // braces. For u = 49, the second line reads H = \frac{49.0^2}{2 \times
                        // 9.8}.
                        eq1ExplanationTxt.text = $"\\quad \\Rightarrow \\; \\mathbf{{H = \\frac{{u^2}}{{2g}}}} \\\\\\quad \\Rightarrow \\; H = \\frac{{{Tex(_u, "F1")}^2}}{{2 \\times {gText}}}";
                        eq1ResultTxt.text = $"\\quad \\Rightarrow \\; H = {Tex(hCalc, "F2")}{TexDist}";

                        eq2ExplanationTxt.text = $"\\quad \\Rightarrow \\; \\mathbf{{T = \\frac{{2u}}{{g}}}} \\\\\\quad \\Rightarrow \\; T = \\frac{{2 \\times {Tex(_u, "F1")}}}{{{gText}}}";
                        eq2ResultTxt.text = $"\\quad \\Rightarrow \\; T = {Tex(tCalc, "F2")}{TexSec}";

                        eq3ExplanationTxt.text = $"\\quad \\Rightarrow \\; \\mathbf{{t_{{max}} = \\frac{{u}}{{g}}}} \\\\\\quad \\Rightarrow \\; t_{{max}} = \\frac{{{Tex(_u, "F1")}}}{{{gText}}}";
                        eq3ResultTxt.text = $"\\quad \\Rightarrow \\; t_{{max}} = {Tex(tmaxCalc, "F2")}{TexSec}";
                        break;
                    }

                case 1: // Find u and H, given T
                    {
                        float uCalc = _T * G / 2f;
                        float hCalc = uCalc * uCalc / (2f * G);
                        // T/2 equals u/g here: T = 10 gives u = 49 and t max = 5 either way.
                        float tmaxCalc = _T / 2f;

                        resTime = _T;
                        curVel = uCalc;
                        simTime = tmaxCalc;

                        SetQuestion($"একটি বস্তুর উপরে ওঠা ও নিচে নামার মোট সময় {_T:F2} s হলে আদিবেগ এবং সর্বোচ্চ উচ্চতা নির্ণয় কর।");

                        eq1ExplanationTxt.text = $"\\quad \\Rightarrow \\; \\mathbf{{u = \\frac{{Tg}}{{2}}}} \\\\\\quad \\Rightarrow \\; u = \\frac{{{Tex(_T, "F1")} \\times {gText}}}{{2}}";
                        eq1ResultTxt.text = $"\\quad \\Rightarrow \\; u = {Tex(uCalc, "F2")}{TexVel}";

                        eq2ExplanationTxt.text = $"\\quad \\Rightarrow \\; \\mathbf{{H = \\frac{{u^2}}{{2g}}}} \\\\\\quad \\Rightarrow \\; H = \\frac{{{Tex(uCalc, "F2")}^2}}{{2 \\times {gText}}}";
                        eq2ResultTxt.text = $"\\quad \\Rightarrow \\; H = {Tex(hCalc, "F2")}{TexDist}";

                        eq3ExplanationTxt.text = $"\\quad \\Rightarrow \\; \\mathbf{{t_{{max}} = \\frac{{T}}{{2}}}} \\\\\\quad \\Rightarrow \\; t_{{max}} = \\frac{{{Tex(_T, "F2")}}}{{2}}";
                        eq3ResultTxt.text = $"\\quad \\Rightarrow \\; t_{{max}} = {Tex(tmaxCalc, "F2")}{TexSec}";
                        break;
                    }

                case 2: // Find u and T, given H
                    {
                        // As in SolveUnknowns, a negative H yields NaN, and Tex renders it as
                        // \text{undefined}.
                        float uCalc = Mathf.Sqrt(2f * G * _H);
                        float tCalc = 2f * uCalc / G;
                        float tmaxCalc = uCalc / G;

                        resTime = tCalc;
                        curVel = uCalc;
                        simTime = tmaxCalc;

                        SetQuestion($"একটি বস্তুকে ভূমি থেকে ঊর্ধ্বমুখে নিক্ষেপের ফলে বস্তুটি সর্বোচ্চ {_H:F2} m উচ্চতায় উঠল। বস্তুটির আদিবেগ কত? এবং কত সময় পর মাটিতে ফিরে আসবে?");

                        eq1ExplanationTxt.text = $"\\quad \\Rightarrow \\; \\mathbf{{u = \\sqrt{{2gH}}}} \\\\\\quad \\Rightarrow \\; u = \\sqrt{{2 \\times {gText} \\times {Tex(_H, "F2")}}}";
                        eq1ResultTxt.text = $"\\quad \\Rightarrow \\; u = {Tex(uCalc, "F2")}{TexVel}";

                        eq2ExplanationTxt.text = $"\\quad \\Rightarrow \\; \\mathbf{{T = \\frac{{2u}}{{g}}}} \\\\\\quad \\Rightarrow \\; T = \\frac{{2 \\times {Tex(uCalc, "F2")}}}{{{gText}}}";
                        eq2ResultTxt.text = $"\\quad \\Rightarrow \\; T = {Tex(tCalc, "F2")}{TexSec}";

                        eq3ExplanationTxt.text = $"\\quad \\Rightarrow \\; \\mathbf{{t_{{max}} = \\frac{{u}}{{g}}}} \\\\\\quad \\Rightarrow \\; t_{{max}} = \\frac{{{Tex(uCalc, "F2")}}}{{{gText}}}";
                        eq3ResultTxt.text = $"\\quad \\Rightarrow \\; t_{{max}} = {Tex(tmaxCalc, "F2")}{TexSec}";
                        break;
                    }
            }

            // During a run Update owns the live labels, so they are reset to t = 0 only when idle.
            if (!_isSimulating) UpdateLiveLabels(0f, curVel);
            // The preview uses the same values a run would. BuildGraph clears the graph if any of
            // them is non-finite or not positive.
            BuildGraph(curVel, simTime, resTime);
        }

        private void SetQuestion(string raw)
        {
            // Question strings pass through MultiLangText before display.
            if (mathText) mathText.text = MultiLangText.Process(raw);
        }

        private void UpdateLiveLabels(float t, float v)
        {
            // Plain keeps undefined or infinite velocities readable in both labels.
            string velStr = "v = " + Plain(v, "F2") + UnitVel;
            if (velocityLabel) velocityLabel.text = velStr;
            if (graphVelocity) graphVelocity.text = velStr;
            if (graphTime) graphTime.text = "t = " + Plain(t, "F2") + " s";
        }

        /// <summary>
        /// Lets the result popup be played from the component's context menu in the editor.
        /// </summary>
        [ContextMenu("Test Show Result")]
        private void TestShowResult()
        {
            _resultPop.Show();
        }

        // =====================================================================
        //  UI helpers
        // =====================================================================
        private static void SetGroupInteractable(TMP_InputField input, Slider slider, bool state)
        {
            if (input) input.interactable = state;
            if (slider) slider.interactable = state;
        }

        private void SetInputAndSlider(TMP_InputField input, Slider slider, float value)
        {
            // The text is written even for a non-finite value, showing undefinedText or
            // infinityText, but the slider is then left unchanged.
            if (input) input.text = Plain(value, "F2");
            if (!slider || !IsFinite(value)) return;
            // A slider range grows to fit the value and is never shrunk back. For example, u = 200
            // in mode 0 gives H ≈ 2040.82, which widens sliderH beyond 500.
            if (value > slider.maxValue) slider.maxValue = value;
            if (value < slider.minValue) slider.minValue = value;
            slider.value = value;
        }

        private static void SafeParse(string text, ref float target)
        {
            // On a failed parse the target is unchanged, so a bad entry keeps the previous value.
            if (float.TryParse(text, out float val) && IsFinite(val)) target = val;
        }

        private static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }

        /// <summary>
        /// Links one input and slider so that editing either updates the other and reports the
        /// number through onValueChange. Nothing is wired when either one is missing.
        /// </summary>
        private void SetupBidirectional(TMP_InputField input, Slider slider, System.Action<float> onValueChange)
        {
            if (!slider || !input) return;

            slider.onValueChanged.AddListener(val =>
            {
                if (_suppressUI) return;
                onValueChange(val);
                // The text isn't rewritten while the user is typing in the field, so a partial
                // entry and the caret position stay as they are.
                if (!input.isFocused) input.text = Plain(val, "F2");
            });

            input.onValueChanged.AddListener(text =>
            {
                if (_suppressUI) return;
                // Partial entries such as "" or "-" fail to parse and are ignored until they form
                // a number.
                if (!float.TryParse(text, out float val) || !IsFinite(val)) return;
                // Suppression around the slider write stops the slider listener from writing the
                // value back into the field's text while the user is typing.
                _suppressUI = true;
                SetInputAndSlider(null, slider, val);
                _suppressUI = false;
                onValueChange(val);
            });

            input.onEndEdit.AddListener(text =>
            {
                if (_suppressUI) return;
                if (!float.TryParse(text, out float val) || !IsFinite(val)) return;
                // When editing ends, the text is reformatted to two decimals; for example, "49"
                // becomes "49.00".
                input.text = val.ToString("F2");
            });
        }
    }
}
