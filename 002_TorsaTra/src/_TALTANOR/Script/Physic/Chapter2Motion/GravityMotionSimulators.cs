/*
 * Runs a free-fall simulator: a dropdown picks which one of height, time or impact velocity is
 * known, the other two are solved with g = 9.8 and u = 0, and the object falls frame by frame
 * until the solved time is reached. The fields _h, _v and _t are the shared state. Input fields,
 * sliders, the TeX solution text, the velocity-time graph and the object's start height all read
 * these fields. While idle, every edit re-previews through OnIdleInputChanged. RunSimulation
 * validates and solves the values, then arms Update. Update moves the object and the graph marker,
 * and when the solved time is reached it starts the result pop. _suppressUI stops programmatic UI
 * writes from feeding back into the same fields.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using PhysicsSim;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace _TALTANOR.Script.Physic.Chapter2Motion
{
    // Vertical (free-fall) motion simulation:
    //   constant a = g, start at rest (v0 = 0), up is positive,
    //   h(t) = ½·g·t²  (no vertical launch offset), v(t) = g·t,
    //   v = √(2·g·h),  t = √(2·h / g).
    // Mode dropdown picks the KNOWN quantity; the other two are auto-solved
    // and filled into the UNKNOWN input + slider, shown as "?"/placeholder.
    // Result image pops (scale overshoot) when the simulation ends.
    public class GravityMotionSimulators : MonoBehaviour
    {
        [Header("--- Graph / Object ---")]
        public GraphRenderer velocityGraph;
        /// <summary>
        /// Only the y coordinate is ever changed; x and z stay at the values captured in Awake.
        /// </summary>
        public Transform objectTransform;
        /// <summary>
        /// World y where every fall ends, and the bottom end of the height-to-y mapping.
        /// </summary>
        public float groundY;

        /// <summary>
        /// World y used for the largest drawable height; heights are lerped from groundY up to this
        /// value.
        /// </summary>
        public float visualMaxY = 12f;

        /// <summary>
        /// Physical height in metres that maps to visualMaxY. With 200, a 122.5 m drop is placed
        /// 0.6125 of the way up, and any drop above 200 m is drawn at the top.
        /// </summary>
        public float physicalHeightForMaxY = 200f;

        [Header("--- Inputs ---")]
        // Dropdown: Height known / Time known / Velocity known
        public TMP_Dropdown problemMode;
        public TMP_InputField inputH;
        public TMP_InputField inputV;
        public TMP_InputField inputT;

        public Slider sliderH;
        public Slider sliderV;
        public Slider sliderT;

        [Header("--- Default Values (per mode) ---")]
        public float defaultH = 122.5f;
        public float defaultV = 49f;
        public float defaultT = 5f;

        [Tooltip("Placeholder shown in unknown fields")]
        public string unknownPlaceholder = "?";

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

        [Header("--- Result ---")]
        public Image resultImage;
        public TextMeshProUGUI resultBlText;
        public TextMeshProUGUI resultShowText;

        [Header("--- Simulation Controls ---")]
        public Button simulateButton;
        public Button restartButton;

        /// <summary>
        /// Used by the solver, the live motion and the TeX text alike, so changing it changes all
        /// three consistently.
        /// </summary>
        private const float G = 9.8f;
        private const float U = 0f; // start at rest (v0 = 0)

        // Fixed ms⁻¹ label everywhere (display only)
        private const string UnitVel = " ms<sup>-1</sup>";
        private const string TexVel  = "\\ \\text{ms}^{-1}";
        private const string TexSec  = "\\ \\text{s}";
        private const string TexDist = "\\ \\text{m}";

        /// <summary>
        /// Guards every parsed or solved value, because a float NaN or infinity would otherwise
        /// flow into the slider values and the object position.
        /// </summary>
        private static bool IsFinite(float x) => !float.IsNaN(x) && !float.IsInfinity(x);
        private static string F1(float x) => x.ToString("F1"); // 1 decimal
        private static string F2(float x) => x.ToString("F2"); // 2 decimals
        /// <summary>
        /// Drops trailing zeros for the result panel. For example, 5.00 becomes "5", 49.0 becomes
        /// "49" and 122.5 stays "122.5".
        /// </summary>
        private static string R(float x) => x.ToString("0.##"); // trimmed

        /// <summary>
        /// The current problem. The known member comes from the UI, and the other two are
        /// overwritten by SolveUnknowns or left over from an earlier mode.
        /// </summary>
        private float _h, _v, _t;

        // Elapsed simulation time. Reaching _t completes the simulation
        // and pops the result image.
        private float _currentTime;
        private bool _isSimulating;

        /// <summary>
        /// Captured once in Awake so that every repositioning keeps the object in the same vertical
        /// line.
        /// </summary>
        private float _startX;
        private float _startZ;

        /// <summary>
        /// Reused on each rebuild and cleared before the single OA segment is added, so the list
        /// never holds more than one entry.
        /// </summary>
        private readonly List<SegmentResult> _segments = new List<SegmentResult>();

        // Suppresses slider/input callbacks while we sync the UI from a script.
        private bool _suppressUI;

        // Result pop
        private Vector3 _resultBaseScale = Vector3.one;
        private Sequence _popSeq;
        private CanvasGroup _resultGroup;
        /// <summary>
        /// Set after the first capture so that a later call cannot record a mid-pop scale as the
        /// base scale.
        /// </summary>
        private bool _resultCached;

        /// <summary>
        /// Result-panel headers, each processed once in Awake and picked by mode in
        /// UpdateResultText.
        /// </summary>
        private string _lblTimeVel;
        private string _lblVelHeight;
        private string _lblTimeHeight;

        /// <summary>
        /// Falls back to mode 0 (height known) when no dropdown is assigned.
        /// </summary>
        private int Mode => problemMode ? problemMode.value : 0;

        /// <summary>
        /// Restores the defaults before any reset runs, so ShowKnown has positive values to display
        /// on the first OnModeChanged.
        /// </summary>
        private void Awake()
        {
            if (objectTransform)
            {
                _startX = objectTransform.position.x;
                _startZ = objectTransform.position.z;
            }

            _h = defaultH;
            _v = defaultV;
            _t = defaultT;

            _lblTimeVel    = MultiLangText.Process("সময় ও শেষবেগ");
            _lblVelHeight  = MultiLangText.Process("শেষবেগ ও উচ্চতা");
            _lblTimeHeight = MultiLangText.Process("সময় ও উচ্চতা");
            CacheResultImage();
        }

        /// <summary>
        /// Unity runs this before Start on the first activation, so ResetSimulation runs twice
        /// then. The second run happens after the slider ranges are set.
        /// </summary>
        private void OnEnable()
        {
            ResetSimulation();
        }

        private void OnDisable()
        {
            // Stops any running pop and puts back the base scale and alpha, so re-enabling never
            // starts from a half-grown image.
            KillPop();
            RestoreResultImageState();
        }

        private void Start()
        {
            // Listeners are added here and never removed, so repeated disable and enable cycles do
            // not stack them.
            simulateButton.onClick.AddListener(RunSimulation);
            restartButton.onClick.AddListener(ResetSimulation);
            problemMode.onValueChanged.AddListener(OnModeChanged);

            // Start ranges only. SetInputAndSlider widens them when a solved value falls outside.
            // For example, t = 30 solves to h = 4410, which raises sliderH's maximum above 500.
            SetupSliderRange(sliderH, 0f, 500f);
            SetupSliderRange(sliderV, 0f, 200f);
            SetupSliderRange(sliderT, 0f, 30f);

            // Each lambda writes only its own field and then re-previews. The other fields are not
            // re-solved until Simulate is pressed.
            SetupBidirectional(inputH, sliderH, (val) => { _h = val; OnIdleInputChanged(); });
            SetupBidirectional(inputV, sliderV, (val) => { _v = val; OnIdleInputChanged(); });
            SetupBidirectional(inputT, sliderT, (val) => { _t = val; OnIdleInputChanged(); });

            // Re-syncs the fields with the slider ranges that were just set.
            ResetSimulation();
        }

        // Only live-preview while idle. During/over simulation, ignore any
        // value changes (no result pop, no shift) until Restart is pressed.
        private void OnIdleInputChanged()
        {
            // Blocks input from rewriting the start height and the equations during a running or
            // finished fall. ResetSimulation or a mode change clears _isSimulating again.
            if (_isSimulating) return;
            // Definition / graph / equations follow input changes before simulating.
            // No result pop here — pop only at Simulate.
            SetResultImage(false);
            // Uses PreviewHeight here, because _h may still hold an old solved value while time or
            // velocity is the known input.
            SetObjectToStartHeight();
            UpdateEquationText(_t, _v, _h);
        }

        /// <summary>
        /// Locks fields, restores known defaults, shows unknown as "?".
        /// </summary>
        private void OnModeChanged(int mode)
        {
            // A problem mode change is a fresh start (like Restart): drop any
            // pop/simulation and resync the object so it never inherits a
            // stuck position / scale from the previous mode.
            _isSimulating = false;
            _currentTime = 0f;
            SetResultImage(false);

            // Setting the slider values and texts below fires their change events. Without this
            // flag those events would write the placeholder slider minimum back into _h, _v or _t.
            _suppressUI = true;

            switch (mode)
            {
                case 0: // Height known
                    ShowKnown(inputH, sliderH, ref _h, defaultH);
                    ShowUnknown(inputV, sliderV);
                    ShowUnknown(inputT, sliderT);
                    break;

                case 1: // Time known
                    ShowKnown(inputT, sliderT, ref _t, defaultT);
                    ShowUnknown(inputH, sliderH);
                    ShowUnknown(inputV, sliderV);
                    break;

                case 2: // Velocity known
                    ShowKnown(inputV, sliderV, ref _v, defaultV);
                    ShowUnknown(inputH, sliderH);
                    ShowUnknown(inputT, sliderT);
                    break;
            }

            // Cleared before the preview, so later user edits are handled normally again.
            _suppressUI = false;

            SetObjectToStartHeight();
            UpdateEquationText(_t, _v, _h);
        }

        private void ShowKnown(TMP_InputField input, Slider slider, ref float value, float fallback)
        {
            // Keeps a value carried over from a previous mode when it is positive and finite. For
            // example, after solving h = 122.5 in mode 0, switching to mode 1 shows the solved t
            // of 5 instead of the default.
            if (value <= 0f || !IsFinite(value)) value = fallback;

            SetGroupInteractable(input, slider, true);
            SetInputAndSlider(input, slider, value);
        }

        private void ShowUnknown(TMP_InputField input, Slider slider)
        {
            // Disabling interaction is what makes RunSimulation skip these fields, so the
            // placeholder text is never parsed.
            SetGroupInteractable(input, slider, false);

            // Reset the slider visually to its minimum value
            if (slider) slider.value = slider.minValue;

            // Text field placeholder setup
            if (input) input.text = unknownPlaceholder;
        }

        private float PreviewHeight()
        {
            // Derives the height from the value the current mode treats as known. For t = 5 this
            // gives 122.5, and for v = 49 it gives 2401 / 19.6 = 122.5.
            switch (Mode)
            {
                case 1:  return 0.5f * G * _t * _t;  // t known  -> h = ½gt²
                case 2:  return (_v * _v) / (2f * G); // v known -> h = v²/(2g)
                default: return _h;                  // h known
            }
        }

        // Fills the unknown(s) from the currently known values.
        private void SolveUnknowns()
        {
            // Mode 0 with h = 122.5 gives t = √(245 / 9.8) = 5 and v = √2401 = 49. A mode outside
            // 0–2 leaves all three values untouched.
            switch (Mode)
            {
                case 0: // height known -> solve t, v
                    _t = Mathf.Sqrt(2f * _h / G);          // t = sqrt(2h/g)
                    _v = Mathf.Sqrt(2f * G * _h);          // v = sqrt(2gh)
                    break;
                case 1: // time known -> solve h, v
                    _h = 0.5f * G * _t * _t;               // h = ½gt²
                    _v = G * _t;                            // v = gt (start at 0)
                    break;
                case 2: // velocity known -> solve t, h
                    _t = _v / G;                            // t = v/g
                    _h = (_v * _v) / (2f * G);              // h = v²/(2g)
                    break;
            }
        }

        private string Validate()
        {
            // Checks only the known quantity. Returns the warning text, or null when it passes or
            // when the mode matches no case.
            switch (Mode)
            {
                case 0: if (!IsFinite(_h) || _h <= 0) return "⚠ Height must be > 0!"; break;
                case 1: if (!IsFinite(_t) || _t <= 0) return "⚠ Time must be > 0!"; break;
                case 2: if (!IsFinite(_v) || _v <= 0) return "⚠ Velocity must be > 0!"; break;
            }
            return null;
        }

        private void BuildGraph(float U, float V, float T)
        {
            if (!velocityGraph) return;
            // A zero or non-finite duration cannot be plotted, so the graph is emptied instead of
            // given a degenerate segment.
            if (T <= 0f || !IsFinite(T)) { velocityGraph.Clear(); return; }

            _segments.Clear();
            // The start velocity passed in as U is used here, not the class constant of the same
            // name.
            _segments.Add(new SegmentResult { Segment = Segment.OA, U = U, V = V, T = T });
            velocityGraph.SetSegments(_segments, false);
            velocityGraph.HideMarker();
        }

        private void MoveGraphMarker(float time, float vel)
        {
            if (velocityGraph)
                velocityGraph.SetMarker(time, vel);
        }

        private float GetCalculatedVisualStartY()
        {
            // A running fall uses the solved _h so that the start point stays fixed. Idle previews
            // derive the height from whichever input is currently known.
            float currentHeight = _isSimulating ? _h : PreviewHeight();
            // Heights of zero or below clamp to the ground, and heights of 200 m or more clamp to
            // visualMaxY.
            float normalizedHeight = Mathf.Clamp01(currentHeight / physicalHeightForMaxY);
            return Mathf.Lerp(groundY, visualMaxY, normalizedHeight);
        }

        private void SetObjectToStartHeight()
        {
            if (!objectTransform) return;
            objectTransform.position = new Vector3(_startX, GetCalculatedVisualStartY(), _startZ);
        }

        private void SetObjectY(float y)
        {
            if (!objectTransform) return;
            objectTransform.position = new Vector3(_startX, y, _startZ);
        }

        private void RunSimulation()
        {
            // Pull typed values from whichever fields the user can edit.
            if (inputH.interactable) SafeParse(inputH.text, ref _h);
            if (inputV.interactable) SafeParse(inputV.text, ref _v);
            if (inputT.interactable) SafeParse(inputT.text, ref _t);

            // Clear previous result pop immediately (covers re-run / mid-run).
            SetResultImage(false);

            // Runs after parsing, so a typed zero, a negative number or unparsable text that left
            // an old value in place is judged here.
            string error = Validate();
            if (error != null)
            {
                _isSimulating = false;
                if (resultBlText) resultBlText.text = "";
                if (resultShowText) resultShowText.text = error;
                return;
            }

            // Only reached with a positive known value, so the square roots in mode 0 and the
            // division in mode 2 stay finite.
            SolveUnknowns();

            // Sync all fields/sliders to the full solved set so the user sees
            // every value that will actually be simulated.
            _suppressUI = true;
            // The known field is not rewritten, so the user's own typing stays as entered.
            // SetInputAndSlider may widen a slider to fit a solved value.
            switch (Mode)
            {
                case 0: // h known: show t, v
                    SetInputAndSlider(inputT, sliderT, _t);
                    SetInputAndSlider(inputV, sliderV, _v);
                    break;
                case 1: // t known: show h, v
                    SetInputAndSlider(inputH, sliderH, _h);
                    SetInputAndSlider(inputV, sliderV, _v);
                    break;
                case 2: // v known: show t, h
                    SetInputAndSlider(inputT, sliderT, _t);
                    SetInputAndSlider(inputH, sliderH, _h);
                    break;
            }
            _suppressUI = false;

            UpdateEquationText(_t, _v, _h);
            UpdateResultText();

            // Restarting from zero means pressing Simulate again mid-fall starts the fall over
            // from the top.
            _currentTime = 0f;
            _isSimulating = true;

            // Called after _isSimulating is set, so the start height comes from _h. This is the
            // same height Update lerps down from.
            SetObjectToStartHeight();
        }

        private void Update()
        {
            // Once the fall ends this stays false, so the object rests on the ground until a reset
            // or mode change.
            if (!_isSimulating) return;

            // Uses scaled delta time, while the result pop may use unscaled time (see
            // popUseUnscaledTime).
            _currentTime += Time.deltaTime;

            // Reaching the end is what makes the result image appear.
            if (_currentTime >= _t)
            {
                // This final frame snaps to the exact end values, so the last position, marker and
                // labels do not depend on how far the last frame overshot _t.
                _isSimulating = false;
                SetObjectY(groundY);
                MoveGraphMarker(_t, _v);
                UpdateLiveLabels(_t, _v);
                SetResultImage(true);
                return;
            }

            // Distance fallen uses the same ½gt² as the solver, so at t = _t it equals _h. For
            // example, with _h = 122.5 at 2.5 s the distance is 30.625 and the progress is 0.25.
            float currentT = _currentTime;
            float currentV = U + G * currentT;
            float currentS = U * currentT + 0.5f * G * currentT * currentT;
            float startY = GetCalculatedVisualStartY();
            float progress = _h > 0f ? Mathf.Clamp01(currentS / _h) : 1f;

            // The position falls quadratically in time, so the object visibly speeds up even
            // though the lerp itself is linear.
            SetObjectY(Mathf.Lerp(startY, groundY, progress));
            MoveGraphMarker(currentT, currentV);
            UpdateLiveLabels(currentT, currentV);
        }

        private void ResetSimulation()
        {
            // Clears the run before the mode resync, so OnModeChanged's start height uses the
            // preview height, not _h.
            _isSimulating = false;
            _currentTime = 0f;
            SetResultImage(false);

            // Without a dropdown there is no mode to restore, so only the object is repositioned.
            if (problemMode) OnModeChanged(problemMode.value);
            else SetObjectToStartHeight();
        }

        private void UpdateResultText()
        {
            string header;
            string values;
            // Lists only the two quantities that were solved. The default branch covers mode 2 and
            // any other value.
            switch (Mode)
            {
                case 0:
                    header = _lblTimeVel;
                    values = "t = " + R(_t) + " s\nv = " + R(_v) + UnitVel;
                    break;
                case 1:
                    header = _lblVelHeight;
                    values = "v = " + R(_v) + " ms<sup>-1</sup>\nh = " + R(_h) + " m";
                    break;
                default:
                    header = _lblTimeHeight;
                    values = "t = " + R(_t) + " s\nh = " + R(_h) + " m";
                    break;
            }

            if (resultBlText) resultBlText.text = header;
            if (resultShowText) resultShowText.text = values;
        }

        /// <summary>
        /// Writes the question and the step-by-step TeX solution for the
        /// current mode, then rebuilds the velocity-time graph.
        /// </summary>
        private void UpdateEquationText(float t, float v, float h)
        {
            // If any of the six TeX targets is missing, the whole method returns here. That also
            // skips the live-label reset and the graph rebuild.
            if (!vEquationExplanationTxt || !vResultTxt || !sEquationExplanationTxt || !sResultTxt || !v2EquationExplanationTxt || !v2ResultTxt) return;

            // Time and final velocity plotted on the graph; each mode
            // overwrites them with its solved values.
            float tNum = t;
            // Each mode solves from its own known parameter alone, so stale unknown arguments
            // never reach the text or the graph during an idle preview.
            float vNum = v;
            String gStr = F1(G);
            String uStr = F1(U);

            switch (Mode)
            {
                case 0:
                {
                    // Height known -> solve t, v
                    float tSol = Mathf.Sqrt(2f * h / G);
                    // Shows v both as u + g·t and as √(2gh). With h = 122.5 both give 49.0, so the
                    // two routes visibly agree.
                    float vGt = U + G * tSol;
                    float vSol = Mathf.Sqrt(2f * G * h);
                    tNum = tSol;
                    vNum = vSol;
                    SetQuestion($"একটি বস্তুকে {F2(h)} m উচ্চতা থেকে মুক্তভাবে ছেড়ে দিলে বস্তুটি কত সময় পর এবং কত বেগে ভূ-পৃষ্ঠে আঘাত করবে?");
                    
                    vEquationExplanationTxt.text = $"\\quad \\Rightarrow \\; \\mathbf{{v = u + gt}} \\\\" +
                        $"\\quad \\Rightarrow \\; v = {uStr} + {gStr} \\times {F2(tSol)}";
                    vResultTxt.text = $"\\quad \\Rightarrow \\; v = {F1(vGt)}{TexVel}";

                    sEquationExplanationTxt.text = $"\\quad \\Rightarrow \\; t = \\sqrt{{\\frac{{2h}}{{g}}}} \\\\" +
                        $"\\quad \\Rightarrow \\; t = \\sqrt{{\\frac{{2 \\times {F2(h)}}}{{{gStr}}}}}";
                    sResultTxt.text = $"\\quad \\Rightarrow \\; t = {F2(tSol)}{TexSec}";

                    v2EquationExplanationTxt.text = $"\\quad \\Rightarrow \\; v = \\sqrt{{2gh}} \\\\" +
                        $"\\quad \\Rightarrow \\; v = \\sqrt{{2 \\times {gStr} \\times {F2(h)}}}";
                    v2ResultTxt.text = $"\\quad \\Rightarrow \\; v = \\mathbf{{{F1(vSol)}{TexVel}}}";
                    break;
                }
                case 1:
                {
                    // Time known -> solve h, v
                    float vGt = U + G * t;
                    // With t = 5, sNum = 122.5 and vSol = √(2·9.8·122.5) = 49, which matches vGt.
                    float sNum = U * t + 0.5f * G * t * t;
                    float vSol = Mathf.Sqrt(2f * G * sNum);
                    tNum = t;
                    vNum = vGt;
                    SetQuestion($"একটি বস্তুকে মুক্তভাবে ছেড়ে দিলে বস্তুটি {F2(t)} s এ ভূ-পৃষ্ঠে আসলে বস্তুটি কত বেগে ভূ-পৃষ্ঠে আঘাত করবে এবং বস্তুটিকে কত উচ্চতা থেকে ছেড়ে দেওয়া হয়েছিল?");
                    
                    vEquationExplanationTxt.text = $"\\quad \\Rightarrow \\; v = u + gt \\\\" +
                        $"\\quad \\Rightarrow \\; v = {uStr} + {gStr} \\times {F2(t)}";
                    vResultTxt.text = $"\\quad \\Rightarrow \\; v = {F1(vGt)}{TexVel}";

                    sEquationExplanationTxt.text = $"\\quad \\Rightarrow \\; h = ut + \\frac{{1}}{{2}}gt^2 \\\\" +
                        $"\\quad \\Rightarrow \\; h = {uStr} \\times {F2(t)} + \\frac{{1}}{{2}} \\times {gStr} \\times {F2(t)}^2";
                    sResultTxt.text = $"\\quad \\Rightarrow \\; h = {F2(sNum)}{TexDist}";

                    v2EquationExplanationTxt.text = $"\\quad \\Rightarrow \\; v = \\sqrt{{2gh}} \\\\" +
                        $"\\quad \\Rightarrow \\; v = \\sqrt{{2 \\times {gStr} \\times {F2(sNum)}}}";
                    v2ResultTxt.text = $"\\quad \\Rightarrow \\; v = {F1(vSol)}{TexVel}";
                    break;
                }
                case 2:
                {
                    // Velocity known -> solve t, h
                    float tSol = v / G;
                    // With v = 49, tSol = 5 and sNum = 122.5. The last line gets the same height
                    // again directly from v²/(2g).
                    float sNum = U * tSol + 0.5f * G * tSol * tSol;
                    tNum = tSol;
                    vNum = v;
                    SetQuestion($"একটি বস্তুকে মুক্তভাবে ছেড়ে দিলে বস্তুটি {F2(v)} ms<sup>-1</sup> বেগে ভূ-পৃষ্ঠে আঘাত করে। বস্তুটিকে কত উচ্চতা থেকে ছাড়া হয়েছিল এবং কত সময় লেগেছিল?");
                    
                    vEquationExplanationTxt.text = $"\\quad \\Rightarrow \\; t = \\frac{{v}}{{g}} \\\\" +
                        $"\\quad \\Rightarrow \\; t = \\frac{{{F1(v)}}}{{{gStr}}}";
                    vResultTxt.text = $"\\quad \\Rightarrow \\; t = {F2(tSol)}{TexSec}";

                    sEquationExplanationTxt.text = $"\\quad \\Rightarrow \\; h = ut + \\frac{{1}}{{2}}gt^2 \\\\" +
                        $"\\quad \\Rightarrow \\; h = {uStr} \\times {F2(tSol)} + \\frac{{1}}{{2}} \\times {gStr} \\times {F2(tSol)}^2";
                    sResultTxt.text = $"\\quad \\Rightarrow \\; h = {F2(sNum)}{TexDist}";

                    v2EquationExplanationTxt.text = $"\\quad \\Rightarrow \\; h = \\frac{{v^2}}{{2g}} \\\\" +
                        $"\\quad \\Rightarrow \\; h = \\frac{{{F1(v)}^2}}{{2 \\times {gStr}}}";
                    v2ResultTxt.text = $"\\quad \\Rightarrow \\; h = {F2((v * v) / (2f * G))}{TexDist}";
                    break;
                }
            }

            // Live labels read zero before a fall, including right after RunSimulation, which
            // rewrites the text before arming Update.
            if (!_isSimulating) UpdateLiveLabels(0f, 0f);

            // Plain velocity vs time line (constant acceleration g = 9.8).
            BuildGraph(0f, vNum, tNum);
        }

        private void SetQuestion(string raw)
        {
            // The raw question is passed through MultiLangText.Process before display, as the
            // Awake labels are.
            if (mathText) mathText.text = MultiLangText.Process(raw);
        }

        private void UpdateLiveLabels(float t, float v)
        {
            // Both velocity labels share one string, so they always show the same value.
            string vStr = $"v = {v:F2}{UnitVel}";
            if (velocity)      velocity.text      = vStr;
            if (graphVelocity) graphVelocity.text = vStr;
            if (graphTime)     graphTime.text     = $"t = {t:F2} s";
        }

        // ----------------------------------------------------------------
        // Result image pop (grow bigger + overshoot)
        // ----------------------------------------------------------------
        [Header("--- Result Pop ---")]
        public float popDuration = 0.45f;
        /// <summary>
        /// Scale factor reached at the end of the first tween, relative to the cached base scale,
        /// before settling back to 1×.
        /// </summary>
        public float popOvershoot = 1.15f;   // bigger than base → "grow" then settle
        public float popStartScale = 0.4f;
        /// <summary>
        /// Passed to DOTween's SetUpdate, so with true the pop runs independently of
        /// Time.timeScale.
        /// </summary>
        public bool popUseUnscaledTime = true;

        private void CacheResultImage()
        {
            // Runs from Awake and again lazily from SetResultImage, so an image assigned later is
            // still cached on first use.
            if (_resultCached || !resultImage) return;
            _resultBaseScale = resultImage.transform.localScale;
            _resultGroup = resultImage.GetComponent<CanvasGroup>();
            // The fade always has a CanvasGroup to animate. One is added when the image does not
            // already have one.
            if (!_resultGroup) _resultGroup = resultImage.gameObject.AddComponent<CanvasGroup>();
            _resultCached = true;
        }

        private void KillPop()
        {
            // Guards against killing a tween that DOTween has already completed or destroyed; the
            // reference is dropped either way.
            if (_popSeq != null && _popSeq.IsActive()) _popSeq.Kill();
            _popSeq = null;
        }

        private void RestoreResultImageState()
        {
            if (!resultImage || !_resultCached) return;
            resultImage.transform.localScale = _resultBaseScale;
            // Alpha is forced back to 1, matching the end state of the fade, so a hidden image
            // shows normally if it is later enabled by other means.
            if (_resultGroup) _resultGroup.alpha = 1f;
        }

        private void SetResultImage(bool on)
        {
            if (!resultImage) return;
            CacheResultImage();
            // Killing first stops two pops from overlapping, and stops a half-run pop from
            // fighting the hide branch.
            KillPop();

            if (!on)
            {
                RestoreResultImageState();
                resultImage.gameObject.SetActive(false);
                return;
            }

            resultImage.gameObject.SetActive(true);
            Transform tr = resultImage.transform;
            // With popDuration 0.45, the grow takes 0.27 s, the fade runs 0.2025 s alongside it,
            // and the settle takes 0.18 s.
            float dur = Mathf.Max(0.05f, popDuration);

            // Scale and alpha are set before the sequence starts, so the first visible frame is
            // already small and transparent.
            tr.localScale = _resultBaseScale * Mathf.Max(0.01f, popStartScale);
            if (_resultGroup) _resultGroup.alpha = 0f;

            _popSeq = DOTween.Sequence();
            _popSeq.Append(tr.DOScale(_resultBaseScale * popOvershoot, dur * 0.6f).SetEase(Ease.OutBack));
            if (_resultGroup) _popSeq.Join(_resultGroup.DOFade(1f, dur * 0.45f));
            _popSeq.Append(tr.DOScale(_resultBaseScale, dur * 0.4f).SetEase(Ease.OutQuad));
            _popSeq.SetUpdate(popUseUnscaledTime);
            // Linking ties the tween's lifetime to the image's GameObject, so destroying the image
            // also ends the sequence.
            _popSeq.SetLink(resultImage.gameObject);
        }

        [ContextMenu("Test Show Result")]
        private void TestShowResult()
        {
            // Available from the component's context menu in the editor, to preview the pop
            // without running a fall.
            SetResultImage(true);
        }

        // ----------------------------------------------------------------
        // UI helpers
        // ----------------------------------------------------------------
        private static void SetGroupInteractable(TMP_InputField input, Slider slider, bool state)
        {
            // Locks the field and its slider together, so the user cannot edit a solved quantity
            // through either one.
            if (input) input.interactable = state;
            if (slider) slider.interactable = state;
        }

        private static void SetInputAndSlider(TMP_InputField input, Slider slider, float value)
        {
            // Non-finite values are skipped entirely, leaving both controls at their previous
            // state.
            if (!IsFinite(value)) return;

            if (input) input.text = value.ToString("F2");

            if (!slider) return;
            // The slider range only ever grows here. It is set back only by SetupSliderRange.
            if (value > slider.maxValue) slider.maxValue = value;
            if (value < slider.minValue) slider.minValue = value;
            slider.value = value;
        }

        private static void SafeParse(string text, ref float target)
        {
            // On a parse failure the target keeps its previous value, so bad text is caught later
            // by Validate or silently ignored.
            if (float.TryParse(text, out float v) && IsFinite(v)) target = v;
        }

        private static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            // Assigning min before max can clamp the slider's current value, but this happens
            // before ResetSimulation fills any values in.
            s.minValue = min;
            s.maxValue = max;
        }

        private void SetupBidirectional(TMP_InputField input, Slider slider, Action<float> onValueChange)
        {
            // Both controls are required. If either is missing, neither is wired up, so that
            // quantity cannot be edited.
            if (!slider || !input) return;

            slider.onValueChanged.AddListener((val) =>
            {
                // Writing the text below also fires the input field's own change listener, which
                // parses the text back and sets the slider under suppression.
                if (_suppressUI) return;
                onValueChange(val);
                if (!input.isFocused) input.text = val.ToString("F2");
            });

            input.onValueChanged.AddListener((text) =>
            {
                if (_suppressUI) return;
                if (!float.TryParse(text, out float val) || !IsFinite(val)) return;

                // The slider write is suppressed so its listener does not call onValueChange a
                // second time or overwrite the text while the user is typing.
                _suppressUI = true;
                SetInputAndSlider(null, slider, val);
                _suppressUI = false;

                onValueChange(val);
            });

            input.onEndEdit.AddListener((text) =>
            {
                if (_suppressUI) return;
                // Normalizes the text to two decimals only when editing ends, so partial input
                // such as "12." is not reformatted mid-typing.
                if (float.TryParse(text, out float val) && IsFinite(val)) input.text = val.ToString("F2");
            });
        }
    }
}
