/*
 * Drives an interactive work-and-energy lesson with four modes, each solving a motion problem for
 * force, displacement and work W = F·s and animating a model across the scene. Input fields and
 * sliders write into a six-slot parameter array, and each change marks the UI dirty; LateUpdate
 * then re-solves and redraws labels, graph, question and TEX derivations once per frame while no
 * run is active. Choosing a mode swaps the visible scene and parameter rows, loads that mode's
 * defaults, solves them as a baseline for the graph, and resets. The simulate button solves again,
 * then Update advances time to the solved duration, after which a DOTween popup shows the work
 * value.
 */
using System;
using System.Globalization;
using System.Text;
using DG.Tweening;
using PhysicsSim;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._TALTANOR.Scripts.Physics.Chapter4
{
    /// <summary>
    /// Unity refuses a second instance of this component on the same GameObject.
    /// </summary>
    [DisallowMultipleComponent]
    public class WorkEnergyPower : MonoBehaviour
    {
        #region Constants

        // g = 9.8

        private const float G = 9.8f;


        // Equation colours

        private const string ColM = "#38BDF8";
        private const string ColU = "#22C35D";
        private const string ColV = "#FF4C00";
        private const string ColS = "#DFFF00";
        private const string ColT = "#F97316";
        /// <summary>
        /// Used for the constant lift speed in the ConstantLift S = Vt step.
        /// </summary>
        private const string ColVc = "#00EDFD";
        /// <summary>
        /// White marks values that Solve derived, such as the acceleration and, in some modes, the
        /// displacement, rather than values the user typed.
        /// </summary>
        private const string ColResult = "#FFFFFF";


        // shape of the result line

        private const string FmtVelocity = "v = {0:1} ms<sup>-1</sup>";
        /// <summary>
        /// {0:1} is the TMP_Text.SetText placeholder for the float argument with one decimal place,
        /// so 12.345 prints as 12.3; SetLabel supplies the value.
        /// </summary>
        private const string FmtDistance = "s = {0:1} m";
        private const string FmtForce = "F = {0:1} N";
        private const string FmtMass = "m = {0:1} kg";
        private const string FmtWork = "W = {0:1} J";

        /// <summary>
        /// Invariant culture keeps the decimal point a dot for both formatting and parsing,
        /// whatever the device locale; TryParse relies on this after swapping commas.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;


        // sliders

        private static readonly float[] SliderMax = { 100f, 100f, 100f, 500f, 60f, 100f };


        // value of a slider on entering a mode (m, u, v, s, t, v)

        private static readonly float[][] ModeDefaults =
        {
            new float[] { 10f, 0f, 0f, 50f, 5f, 0f },
            new float[] { 1f, 5f, 25f, 0f, 5f, 0f },
            new float[] { 10f, 10f, 30f, 50f, 0f, 0f },
            new float[] { 10f, 0f, 0f, 0f, 10f, 10f },
        };


        // indices of the six parameter rows

        private const int PM = 0;
        private const int PU = 1;
        private const int PV = 2;
        private const int PS = 3;
        private const int PT = 4;
        private const int PVc = 5;

        /// <summary>
        /// Length of _vals, _defs, _rows, SliderMax and each row of ModeDefaults and
        /// ModeVisibleParams; the indices PM to PVc must stay below it.
        /// </summary>
        private const int ParamCount = 6;


        // (m, u, v, s, t, v)

        private static readonly bool[][] ModeVisibleParams =
        {
            new[] { true, false, false, true, true, false },
            new[] { true, true, true, false, true, false },
            new[] { true, true, true, true, false, false },
            new[] { true, false, false, false, true, true },
        };

        /// <summary>
        /// Badges, titles and formulas are indexed by Mode, so all three arrays keep the order
        /// ConstantForce, VelocityChange, DistanceGain, ConstantLift.
        /// </summary>
        private static readonly string[] TabBadges = { "ক", "খ", "গ", "ঘ" };

        private static readonly string[] TabTitles =
        {
            "ধ্রুব বলে ঠেলা", "বেগ পরিবর্তন", "দূরত্বে বেগ বৃদ্ধি", "সমবেগে উত্তোলন"
        };

        private static readonly string[] TabFormulas = { "W = F·s", "W = ½m(v²−u²)", "v² = u² + 2as", "W = mgh" };

        #endregion


        #region Types

        /// <summary>
        /// The integer values double as dropdown indices, tab indices, GetScene indices and row
        /// indices into ModeDefaults and ModeVisibleParams.
        /// </summary>
        private enum Mode
        {
            ConstantForce = 0, // W = F·s
            VelocityChange = 1, //  W = ½m(v² − u²)
            DistanceGain = 2, // W = m·a·s, as = (v² − u²)/2
            ConstantLift = 3 // W = m g s , s = V t
        }

        /// <summary>
        /// Pair of objects shown together for one mode; ApplySceneVisibility activates both for the
        /// selected mode and deactivates them for the rest.
        /// </summary>
        [Serializable]
        public struct ModeScene
        {
            public GameObject model;

            public GameObject background;
        }

        /// <summary>
        /// Widgets of one mode tab; any field may be left unassigned because every use null-checks
        /// it.
        /// </summary>
        [Serializable]
        public struct ModeTab
        {
            public Button button;

            public Image background;

            public TMP_Text badgeText;

            public Image badgeBackground;

            public TMP_Text titleText;

            public TMP_Text formulaText;
        }

        /// <summary>
        /// Input field and slider for one parameter, plus the objects SetRowActive toggles to hide
        /// the whole row; built by MakeRow.
        /// </summary>
        private struct ParamRow
        {
            public TMP_InputField Input;
            public Slider Slider;
            public GameObject InputRow;
            public GameObject SliderRow;
        }

        /// <summary>
        /// Output of Solve for one set of inputs; when Valid is false, Solve returns early and the
        /// numeric fields are left at zero.
        /// </summary>
        private struct Solution
        {
            /// <summary>
            /// U is the start speed and VEnd the final speed; A is acceleration, F force, S
            /// displacement, T duration, W work. U stays 0 in ConstantForce because that case never
            /// sets it.
            /// </summary>
            public float U, VEnd, A, F, S, T, W;
            public bool Valid;
        }

        #endregion


        #region Inspector

        /// <summary>
        /// One scene per mode in GetScene order: cube for 0, velocity for 1, distance for 2, box
        /// for 3.
        /// </summary>
        [Header("--- Scenes ---")] [FormerlySerializedAs("carScene")]
        public ModeScene cubeScene;

        [FormerlySerializedAs("ballScene")] public ModeScene velocityScene;

        [FormerlySerializedAs("trainScene")] public ModeScene distanceScene;

        public ModeScene boxScene;


        /// <summary>
        /// World X span the model crosses in modes 0 to 2; AnimateActiveObject maps the 0..1
        /// progress ratio onto it, independent of the solved metres.
        /// </summary>
        [Header("--- Motion ---")] public float visualStartX = -8f;

        public float visualEndX = 8f;

        /// <summary>
        /// Y span used instead in ConstantLift mode.
        /// </summary>
        public float boxStartY = -2f;

        public float boxEndY = 2f;

        [Header("--- Mode Selection ---")] public TMP_Dropdown modeDropdown;

        /// <summary>
        /// Indexed by mode; SetupModeTabs wires at most as many entries as TabTitles has, while
        /// RefreshModeTabs colours every entry.
        /// </summary>
        public ModeTab[] modeTabs = new ModeTab[4];

        /// <summary>
        /// When false, tab texts keep whatever the scene set; buttons are still wired.
        /// </summary>
        public bool fillTabTextsFromScript = true;

        /// <summary>
        /// The selected tab uses the light background; RefreshModeTabs also swaps these colours for
        /// the badge so it contrasts with its tab.
        /// </summary>
        public Color tabSelectedBg = new Color(0.949f, 0.960f, 0.937f);

        public Color tabSelectedTitle = new Color(0.078f, 0.121f, 0.098f);

        public Color tabSelectedFormula = new Color(0.055f, 0.415f, 0.360f);

        public Color tabNormalBg = new Color(0.086f, 0.125f, 0.109f);

        public Color tabNormalTitle = new Color(0.905f, 0.933f, 0.913f);

        public Color tabNormalFormula = new Color(0.290f, 0.870f, 0.500f);

        [Header("--- Inputs ---")] public TMP_InputField inputM;

        public Slider sliderM;

        public TMP_InputField inputU;

        public Slider sliderU;

        public TMP_InputField inputV;

        public Slider sliderV;

        public TMP_InputField inputS;

        public Slider sliderS;

        public TMP_InputField inputT;

        public Slider sliderT;

        public TMP_InputField inputVconst;

        public Slider sliderVconst;

        [Header("--- Texts ---")] [SerializeField]
        private TextMeshProUGUI exampleLabel;

        /// <summary>
        /// panelInfoTxt holds the main work derivation, eq1ExplanationTxt the supporting kinematics
        /// step, and eq2ResultTxt the boxed final W.
        /// </summary>
        [SerializeField] private TEXDraw panelInfoTxt;
        [SerializeField] private TEXDraw eq1ExplanationTxt;
        [SerializeField] private TEXDraw eq1ResultTxt;
        [SerializeField] private TEXDraw eq2ResultTxt;

        [SerializeField] private TextMeshProUGUI distanceLabel;
        [SerializeField] private TextMeshProUGUI forceLabel;
        [SerializeField] private TextMeshProUGUI forceLabelModel;
        [SerializeField] private TextMeshProUGUI massUILabel;
        [SerializeField] private TextMeshProUGUI velocityLabel;
        [SerializeField] private TextMeshProUGUI velocityLabelModel;
        [SerializeField] private TextMeshProUGUI velocityLabelModel3;
        [SerializeField] private TextMeshProUGUI massLabel;

        /// <summary>
        /// Force–displacement graph; RunSimulation and RefreshUI give it the current F and S, and
        /// its progress follows the displacement.
        /// </summary>
        [Header("--- Graph (F–s) ---")] [SerializeField] private BallGraph graph;

        /// <summary>
        /// Allows the baseline from the mode defaults to be drawn for comparison once the user has
        /// changed a value.
        /// </summary>
        [SerializeField] private bool showBaselineOnGraph = true;

        [Header("--- Simulation Controls ---")] public Button simulateButton;

        public Button restartButton;

        [Header("--- Result Panel Popup (DOTween) ---")]
        [SerializeField] private TextMeshProUGUI resultLabel; // work value text

        [SerializeField] private Image resultPanel; // the panel

        /// <summary>
        /// The popup scales from resultPopStartScale to 1 over this duration while fading in over
        /// 60% of it.
        /// </summary>
        [SerializeField] private float resultPopDuration = 0.35f;

        [SerializeField] private float resultPopStartScale = 0.6f;

        [SerializeField] private Ease resultPopEase = Ease.OutBack;

        #endregion


        #region State

        /// <summary>
        /// Current parameter values indexed by PM to PVc; all six are reset to the mode defaults on
        /// every mode change.
        /// </summary>
        private readonly float[] _vals = new float[ParamCount];

        /// <summary>
        /// Values loaded on entering the mode; NearlySameAsDefaults compares _vals against these to
        /// decide whether the baseline is worth showing.
        /// </summary>
        private readonly float[] _defs = new float[ParamCount];

        /// <summary>
        /// Built in Awake, so BindParam and OnModeChanged must not run before Awake.
        /// </summary>
        private ParamRow[] _rows;

        /// <summary>
        /// -1 means no mode yet. OnModeChanged skips the reload when the requested mode equals
        /// this, so ForceModeZero sets it to -1 to force a full reload.
        /// </summary>
        private int _activeMode = -1;

        /// <summary>
        /// World position of each mode's model, captured once in Awake; the animation holds the
        /// unanimated axes at these values.
        /// </summary>
        private readonly Vector3[] _homePos = new Vector3[4];


        // cube, velocity, distance, box

        private Solution _sol, _base;

        /// <summary>
        /// True in ConstantLift, where the model moves on Y instead of X.
        /// </summary>
        private bool _isLift;

        private bool _isSimulating;

        /// <summary>
        /// Set by SetParam and consumed by LateUpdate, so several edits in one frame cause a single
        /// RefreshUI.
        /// </summary>
        private bool _uiDirty;

        /// <summary>
        /// Unity runs OnEnable before Start, so this guard stops the first enable from selecting a
        /// mode before listeners are bound; Start does that instead.
        /// </summary>
        private bool _started;


        // animation
        private float _time;

        /// <summary>
        /// Last rounded velocity written to the labels; UpdateLiveReadouts compares against it to
        /// skip unchanged text.
        /// </summary>
        private float _lastShownVel;

        private float _lastShownDist;

        /// <summary>
        /// Transform of the visible mode's model, or null when that scene has none, in which case
        /// nothing is animated.
        /// </summary>
        private Transform _activeTransform;

        /// <summary>
        /// Ensures home positions are read only once, before any animation has moved the models.
        /// </summary>
        private bool _homeCaptured;


        // result popup
        private CanvasGroup _resultCg;

        private RectTransform _resultRt;

        /// <summary>
        /// Running popup tween; it is killed before a new one starts, on hide and on disable.
        /// </summary>
        private Sequence _resultSeq;

        /// <summary>
        /// True once the result has been shown for the current run; HideResultPanelInstant clears
        /// it, and SetParam uses it to remove an outdated result.
        /// </summary>
        private bool _resultShown;

        /// <summary>
        /// Buffer reused for the TEX strings in RefreshEquations, so a refresh does not allocate a
        /// new builder.
        /// </summary>
        private readonly StringBuilder _sb = new StringBuilder(512);

        #endregion


        #region Readable parameter names

        /// <summary>
        /// Shorthand reads of _vals, so the formulas read as m, u, v, s, t and Vc.
        /// </summary>
        private float M => _vals[PM];

        private float U => _vals[PU];

        private float V => _vals[PV];

        private float S => _vals[PS];

        private float T => _vals[PT];

        private float Vc => _vals[PVc];

        #endregion


        #region Unity

        /// <summary>
        /// Rows are built in P-index order, which BindParam, SliderMax and the mode tables depend
        /// on. Home positions are captured here, before any mode change can move a model.
        /// </summary>
        private void Awake()
        {
            _rows = new[]
            {
                MakeRow(inputM, sliderM),
                MakeRow(inputU, sliderU),
                MakeRow(inputV, sliderV),
                MakeRow(inputS, sliderS),
                MakeRow(inputT, sliderT),
                MakeRow(inputVconst, sliderVconst),
            };

            CaptureHomePositions();
            CacheResultPanel();
        }

        private void Start()
        {
            if (simulateButton != null) simulateButton.onClick.AddListener(RunSimulation);

            if (restartButton != null) restartButton.onClick.AddListener(ResetSimulation);

            if (modeDropdown != null) modeDropdown.onValueChanged.AddListener(OnModeChanged);

            // Each binding uses the rows built in Awake, and its listeners capture the row index.
            for (int i = 0; i < ParamCount; i++) BindParam(i);

            SetupModeTabs();

            if (graph != null) graph.SetAxisTitles("সরণ s (m)".Process(), "বল F (N)".Process());

            // Setting _started before ForceModeZero lets later OnEnable calls reset to mode 0;
            // this first call loads the mode 0 defaults and refreshes all UI.
            _started = true;

            ForceModeZero();
        }

        private void OnEnable()
        {
            // Each re-enable returns to mode 0 with its defaults instead of resuming the previous
            // values.
            if (_started) ForceModeZero();
        }

        private void OnDisable()
        {
            // Stops the run so nothing resumes mid-animation on re-enable, and kills the popup
            // tween.
            _isSimulating = false;

            _resultSeq?.Kill();

            _resultSeq = null;
        }

        private void Update()
        {
            if (_isSimulating) TickSimulation(Time.deltaTime);
        }

        private void LateUpdate()
        {
            // The redraw is deferred while simulating because RefreshUI resets the distance label
            // and graph progress, which would fight the animation.
            if (!_uiDirty || _isSimulating) return;

            _uiDirty = false;

            RefreshUI();
        }

        #endregion


        #region Calculation

        /// <summary>
        /// Validates per mode, fills the kinematic quantities, then derives force and work the same
        /// way for every mode. Mass must be positive or the result is invalid whatever the mode.
        /// With defaults, ConstantForce m=10, s=50, t=5 gives a=4, VEnd=20, F=40, W=2000 J;
        /// ConstantLift m=10, vc=10, t=10 gives S=100, F=98, W=9800 J.
        /// </summary>
        private static Solution Solve(Mode mode, float m, float u, float v, float s, float t, float vc)
        {
            var sol = new Solution { Valid = m > 0f };
            if (!sol.Valid) return sol;

            switch (mode)
            {
                case Mode.ConstantForce:
                {
                    // Zero time would divide by zero, and zero distance means no motion, so both
                    // are rejected.
                    if (t <= 0f || s <= 0f)
                    {
                        sol.Valid = false;
                        return sol;
                    }

                    // s = ut + ½at² , u = 0  ->  a = 2s / t²

                    sol.A = 2f * s / (t * t);
                    sol.S = s;
                    sol.T = t;
                    // Starting from rest, the final speed is a·t; with a=4 and t=5 that is 20 m/s.
                    sol.VEnd = sol.A * t;

                    break;
                }
                case Mode.VelocityChange:
                {
                    // Speed must rise and time must be positive; equal or falling speeds would
                    // give a zero or negative acceleration and are rejected.
                    if (t <= 0f || v <= u)
                    {
                        sol.Valid = false;
                        return sol;
                    }

                    // a = (v−u)/t , s = (u+v)/2 · t

                    sol.U = u;
                    sol.VEnd = v;
                    // Defaults u=5, v=25, t=5 give a=4 and S=(5+25)/2·5=75, so with m=1, F=4 and
                    // W=300 J.
                    sol.A = (v - u) / t;
                    sol.S = (u + v) * 0.5f * t;
                    sol.T = t;

                    break;
                }
                case Mode.DistanceGain:
                {
                    // s>0 avoids dividing by zero, and v>u keeps a positive so that T=(v−u)/a
                    // stays finite and positive.
                    if (s <= 0f || v <= u)
                    {
                        sol.Valid = false;
                        return sol;
                    }

                    // as = (v² − u²)/2 ; t = (v−u)/a

                    sol.U = u;
                    sol.VEnd = v;
                    // From v²=u²+2as, defaults u=10, v=30, s=50 give a=800/100=8 and T=20/8=2.5 s;
                    // with m=10, F=80 and W=4000 J.
                    sol.A = (v * v - u * u) / (2f * s);
                    sol.S = s;
                    sol.T = (v - u) / sol.A;

                    break;
                }
                case Mode.ConstantLift:
                {
                    // At constant speed A stays 0, so DisplacementAt grows linearly as vc·t up to
                    // S.
                    if (t <= 0f || vc <= 0f)
                    {
                        sol.Valid = false;
                        return sol;
                    }

                    // W = mgS , S = V t

                    sol.U = vc;
                    sol.VEnd = vc;
                    sol.S = vc * t;
                    sol.T = t;

                    break;
                }
            }

            // The lift works against gravity at constant speed, so the force is the weight m·G;
            // the other modes use F=m·a.
            sol.F = mode == Mode.ConstantLift ? m * G : m * sol.A;

            sol.W = sol.F * sol.S;

            return sol;
        }

        private Solution SolveCurrent() => Solve((Mode)_activeMode, M, U, V, S, T, Vc);

        /// <summary>
        /// Position s=ut+½at², clamped to 0..S so that overshoot on the final frame never passes
        /// the solved distance; an invalid solution reports 0.
        /// </summary>
        private static float DisplacementAt(in Solution sol, float time)
        {
            if (!sol.Valid) return 0f;

            return Mathf.Clamp(sol.U * time + 0.5f * sol.A * time * time, 0f, sol.S);
        }

        /// <summary>
        /// Speed u+at, capped at VEnd; in ConstantForce U is 0, so this is just A·t.
        /// </summary>
        private static float VelocityAt(in Solution sol, float time)
        {
            if (!sol.Valid) return 0f;

            return Mathf.Min(sol.U + sol.A * time, sol.VEnd);
        }

        #endregion


        #region Simulation

        /// <summary>
        /// Ignores the press when no mode exists yet or the inputs are invalid, leaving the current
        /// state untouched. Otherwise it resets graph, model, time and labels, then sets
        /// _isSimulating so Update starts ticking.
        /// </summary>
        private void RunSimulation()
        {
            if (_activeMode < 0) return;

            _sol = SolveCurrent();
            if (!_sol.Valid) return;


            HideResultPanelInstant();

            if (graph != null)
            {
                // The baseline comes from _base, solved at mode entry, and is drawn only when
                // ShouldShowBaseline allows.
                graph.SetForceDisplacement(_sol.F, _sol.S);
                graph.SetBaseline(_base.F, _base.S, ShouldShowBaseline());
                graph.SetProgress(0f);
            }


            PlaceAtStart();

            _time = 0f;
            // Sentinels no rounded reading can equal, so the first tick always writes both labels.
            _lastShownVel = -999f;
            _lastShownDist = -999f;

            SetVelocityLabels(_sol.U);
            SetLabel(distanceLabel, FmtDistance, 0f);
            ClearLabel(resultLabel);
            HideResultPanelInstant();

            // Clears pending edits so LateUpdate does not redraw over the run's labels once the
            // run ends.
            _uiDirty = false;
            _isSimulating = true;
        }

        /// <summary>
        /// Advances the clock by frame time and snaps it to T on the last frame, so the final
        /// position, labels and graph show exactly S and VEnd. The popup fires once per run,
        /// guarded by _resultShown.
        /// </summary>
        private void TickSimulation(float dt)
        {
            _time += dt;

            bool done = _time >= _sol.T;
            if (done) _time = _sol.T;

            float distance = DisplacementAt(_sol, _time);

            // The animation uses the fraction of S covered, so short and long runs cross the same
            // screen span. At t=2.5 s in the ConstantForce default, s=½·4·6.25=12.5 m, giving a
            // ratio of 0.25.
            AnimateActiveObject(_sol.S > 0f ? distance / _sol.S : 0f);

            UpdateLiveReadouts(_time, distance);

            if (graph != null) graph.SetProgress(distance);

            if (!done) return;


            // Ticking stops before the final snap, so a later edit or refresh starts from a
            // finished state.
            _isSimulating = false;

            SetVelocityLabels(_sol.VEnd);
            SetLabel(distanceLabel, FmtDistance, _sol.S);
            if (graph != null) graph.SetProgress(_sol.S);

            if (_resultShown) return;

            _resultShown = true;

            SetLabel(resultLabel, FmtWork, _sol.W);

            PopResultPanel();
        }

        /// <summary>
        /// Stops the run, returns the model to its start, hides the result and marker, and redraws
        /// the UI at once instead of waiting for LateUpdate.
        /// </summary>
        private void ResetSimulation()
        {
            _isSimulating = false;
            _time = 0f;

            ClearLabel(resultLabel);
            HideResultPanelInstant();
            PlaceAtStart();

            if (graph != null) graph.HideMarker();

            _uiDirty = false;

            RefreshUI();
        }

        private void UpdateLiveReadouts(float time, float distance)
        {
            // Rounds to one decimal, so 3.46 becomes 3.5, and writes the labels only when the
            // rounded value changes, avoiding a text rebuild every frame.
            float vShown = Mathf.Round(VelocityAt(_sol, time) * 10f) * 0.1f;
            if (!Mathf.Approximately(vShown, _lastShownVel))
            {
                _lastShownVel = vShown;
                SetVelocityLabels(vShown);
            }

            float dShown = Mathf.Round(distance * 10f) * 0.1f;
            if (!Mathf.Approximately(dShown, _lastShownDist))
            {
                _lastShownDist = dShown;
                SetLabel(distanceLabel, FmtDistance, dShown);
            }
        }

        /// <summary>
        /// Maps 0..1 progress onto the scene span. Lift moves on Y between boxStartY and boxEndY,
        /// keeping home X and Z; the other modes move on X between visualStartX and visualEndX,
        /// keeping home Y and Z.
        /// </summary>
        private void AnimateActiveObject(float ratio)
        {
            if (_activeTransform == null) return;

            Vector3 h = ActiveHome;

            ratio = Mathf.Clamp01(ratio);

            _activeTransform.position = _isLift
                ? new Vector3(h.x, Mathf.Lerp(boxStartY, boxEndY, ratio), h.z)
                : new Vector3(Mathf.Lerp(visualStartX, visualEndX, ratio), h.y, h.z);
        }

        private void PlaceAtStart() => AnimateActiveObject(0f);

        #endregion


        #region Mode

        /// <summary>
        /// The clamp lets this be read while _activeMode is still -1, falling back to mode 0's
        /// home.
        /// </summary>
        private Vector3 ActiveHome =>
            _homePos[Mathf.Clamp(_activeMode, 0, _homePos.Length - 1)];

        /// <summary>
        /// A missing model records the origin; the flag turns repeated calls into no-ops.
        /// </summary>
        private void CaptureHomePositions()
        {
            if (_homeCaptured) return;
            _homeCaptured = true;


            for (int i = 0; i < _homePos.Length; i++)
            {
                GameObject model = GetScene(i).model;

                _homePos[i] = model != null ? model.transform.position : Vector3.zero;
            }
        }

        /// <summary>
        /// Checks all six slots, including hidden ones, which OnModeChanged also set to their
        /// defaults.
        /// </summary>
        private bool NearlySameAsDefaults()
        {
            for (int i = 0; i < ParamCount; i++)
                if (!Mathf.Approximately(_vals[i], _defs[i]))
                    return false;

            return true;
        }

        /// <summary>
        /// The baseline appears only when enabled, solvable and the user has moved away from the
        /// defaults; otherwise it would lie on the current line.
        /// </summary>
        private bool ShouldShowBaseline() =>
            showBaselineOnGraph && _base.Valid && !NearlySameAsDefaults();

        /// <summary>
        /// Updates the dropdown without firing its event, then clears _activeMode so OnModeChanged
        /// cannot skip the mode 0 reload.
        /// </summary>
        private void ForceModeZero()
        {
            if (modeDropdown != null)
                modeDropdown.SetValueWithoutNotify((int)Mode.ConstantForce);

            _activeMode = -1;

            OnModeChanged((int)Mode.ConstantForce);
        }

        /// <summary>
        /// Entry point for the tab buttons and other callers; the dropdown is set silently so
        /// OnModeChanged runs once, not twice.
        /// </summary>
        public void SelectMode(int mode)
        {
            if (modeDropdown != null)
                modeDropdown.SetValueWithoutNotify(mode);

            OnModeChanged(mode);
        }

        /// <summary>
        /// Out-of-range indices are clamped to 0..3. Tabs are recoloured even when the mode is
        /// unchanged, but the rest runs only on a real change.
        /// </summary>
        private void OnModeChanged(int mode)
        {
            mode = Mathf.Clamp(mode, 0, ModeDefaults.Length - 1);


            RefreshModeTabs(mode);

            if (_activeMode == mode) return;

            _activeMode = mode;
            _isLift = mode == (int)Mode.ConstantLift;


            // Shows only the chosen mode's model and background.
            for (int i = 0; i < 4; i++)
                ApplySceneVisibility(GetScene(i), i == mode);
            GameObject model = GetScene(mode).model;
            _activeTransform = model != null ? model.transform : null;

            bool[] shown = ModeVisibleParams[mode];
            float[] def = ModeDefaults[mode];

            // Every slot, shown or hidden, gets the mode default in both _vals and _defs, and its
            // widgets are updated without firing listeners, so SetParam is not triggered.
            for (int i = 0; i < ParamCount; i++)
            {
                SetRowActive(_rows[i], shown[i]);

                _vals[i] = _defs[i] = def[i];

                SetRowValueSilently(_rows[i], def[i]);
            }


            // The solution for the defaults is kept in _base for graph comparison until the next
            // mode change; ResetSimulation then recomputes _sol and redraws.
            _base = SolveCurrent();

            ResetSimulation();
        }

        /// <summary>
        /// Unknown indices return an empty scene whose objects are null, which callers treat as
        /// having no model.
        /// </summary>
        private ModeScene GetScene(int mode)
        {
            switch (mode)
            {
                case 0: return cubeScene;
                case 1: return velocityScene;
                case 2: return distanceScene;
                case 3: return boxScene;
                default: return default;
            }
        }

        /// <summary>
        /// Checks activeSelf first, so SetActive is called only when the state actually changes.
        /// </summary>
        private static void ApplySceneVisibility(ModeScene scene, bool visible)
        {
            if (scene.model != null && scene.model.activeSelf != visible)
                scene.model.SetActive(visible);

            if (scene.background != null && scene.background.activeSelf != visible)
                scene.background.SetActive(visible);
        }

        private void SetupModeTabs()
        {
            if (modeTabs == null) return;

            int count = Mathf.Min(modeTabs.Length, TabTitles.Length);

            for (int i = 0; i < count; i++)
            {
                ModeTab tab = modeTabs[i];

                if (fillTabTextsFromScript)
                {
                    if (tab.badgeText != null)
                        tab.badgeText.text = TabBadges[i].Process();

                    if (tab.titleText != null)
                        tab.titleText.text = TabTitles[i].Process();

                    if (tab.formulaText != null)
                        tab.formulaText.text = TabFormulas[i];
                }

                if (tab.button != null)
                {
                    // Copy of i for the closure; a for-loop variable is shared across iterations,
                    // so capturing it directly would make every tab select the value left after
                    // the loop.
                    int index = i;

                    tab.button.onClick.AddListener(() => SelectMode(index));
                }
            }
        }

        /// <summary>
        /// The selected tab gets the light background with a dark title and an inverted badge; the
        /// others get the reverse.
        /// </summary>
        private void RefreshModeTabs(int active)
        {
            if (modeTabs == null) return;

            for (int i = 0; i < modeTabs.Length; i++)
            {
                ModeTab tab = modeTabs[i];

                bool sel = i == active;

                if (tab.background != null)
                    tab.background.color = sel ? tabSelectedBg : tabNormalBg;

                if (tab.badgeBackground != null)
                    tab.badgeBackground.color = sel ? tabNormalBg : tabSelectedBg;

                if (tab.badgeText != null)
                    tab.badgeText.color = sel ? tabSelectedBg : tabNormalTitle;

                if (tab.titleText != null)
                    tab.titleText.color = sel ? tabSelectedTitle : tabNormalTitle;

                if (tab.formulaText != null)
                    tab.formulaText.color = sel ? tabSelectedFormula : tabNormalFormula;
            }
        }

        #endregion


        #region Inputs

        /// <summary>
        /// The row objects are the input's and slider's parents when present, so hiding a row also
        /// hides labels sharing that parent; without a parent, the widget itself is toggled.
        /// </summary>
        private static ParamRow MakeRow(TMP_InputField input, Slider slider)
        {
            return new ParamRow
            {
                Input = input,
                Slider = slider,
                InputRow = input != null
                    ? (input.transform.parent != null
                        ? input.transform.parent.gameObject
                        : input.gameObject)
                    : null,
                SliderRow = slider != null
                    ? (slider.transform.parent != null
                        ? slider.transform.parent.gameObject
                        : slider.gameObject)
                    : null
            };
        }

        /// <summary>
        /// Each slider starts with the range 0..SliderMax[index]; typed values can widen it later
        /// in OnInputChanged.
        /// </summary>
        private void BindParam(int index)
        {
            ParamRow row = _rows[index];

            if (row.Slider != null)
            {
                row.Slider.minValue = 0f;

                row.Slider.maxValue = SliderMax[index];

                row.Slider.onValueChanged.AddListener(v => OnSliderChanged(index, v));
            }

            if (row.Input != null)
            {
                row.Input.onValueChanged.AddListener(t => OnInputChanged(index, t));

                row.Input.onEndEdit.AddListener(t => OnInputEndEdit(index, t));
            }
        }

        /// <summary>
        /// Mirrors the slider into the field as invariant two-decimal text, unless the field is
        /// focused, so typing is not overwritten mid-edit.
        /// </summary>
        private void OnSliderChanged(int index, float value)
        {
            TMP_InputField input = _rows[index].Input;

            if (input != null && !input.isFocused)
                input.SetTextWithoutNotify(value.ToString("F2", Inv));

            SetParam(index, value);
        }

        /// <summary>
        /// Text that does not parse, including an empty field, leaves the value unchanged until the
        /// edit ends.
        /// </summary>
        private void OnInputChanged(int index, string text)
        {
            if (!TryParse(text, out float value)) return;

            Slider slider = _rows[index].Slider;

            if (slider != null)
            {
                // extend the range so a big typed number isn't clamped

                if (value > slider.maxValue) slider.maxValue = value;

                if (value < slider.minValue) slider.minValue = value;

                // The silent set keeps OnSliderChanged from rewriting the text the user is typing.
                slider.SetValueWithoutNotify(value);
            }

            SetParam(index, value);
        }

        /// <summary>
        /// When the field loses focus, the text is normalized to two decimals, or the current value
        /// is restored if the text could not be parsed; 7 becomes 7.00.
        /// </summary>
        private void OnInputEndEdit(int index, string text)
        {
            TMP_InputField input = _rows[index].Input;

            if (input == null) return;

            float value = TryParse(text, out float parsed)
                ? parsed
                : _vals[index];

            input.SetTextWithoutNotify(value.ToString("F2", Inv));
        }

        /// <summary>
        /// Near-equal values are ignored, so silent widget syncing causes no redundant work. An
        /// edit during a run aborts it and returns the model to the start, and any result on screen
        /// is removed as outdated.
        /// </summary>
        private void SetParam(int index, float value)
        {
            if (Mathf.Approximately(_vals[index], value)) return;

            _vals[index] = value;


            if (_isSimulating)
            {
                _isSimulating = false;
                PlaceAtStart();
            }


            if (_resultShown)
            {
                ClearLabel(resultLabel);
                HideResultPanelInstant();
            }

            _uiDirty = true;
        }

        /// <summary>
        /// Accepts a comma as the decimal separator by swapping it for a dot, so 2,5 parses as 2.5;
        /// null or empty text fails with value 0.
        /// </summary>
        private static bool TryParse(string text, out float value)
        {
            if (string.IsNullOrEmpty(text))
            {
                value = 0f;
                return false;
            }

            return float.TryParse(text.Replace(',', '.'),
                NumberStyles.Float, Inv, out value);
        }

        private static void SetRowActive(in ParamRow row, bool state)
        {
            if (row.InputRow != null && row.InputRow.activeSelf != state)
                row.InputRow.SetActive(state);

            if (row.SliderRow != null && row.SliderRow.activeSelf != state)
                row.SliderRow.SetActive(state);
        }

        /// <summary>
        /// Used when loading defaults; it writes both widgets without invoking their change
        /// listeners.
        /// </summary>
        private static void SetRowValueSilently(in ParamRow row, float value)
        {
            if (row.Slider != null) row.Slider.SetValueWithoutNotify(value);

            if (row.Input != null) row.Input.SetTextWithoutNotify(value.ToString("F2", Inv));
        }

        #endregion


        #region Display

        /// <summary>
        /// Re-solves with the current values and redraws every display. Invalid input clears the
        /// force labels, shows zero speed, leaves the graph line as it was and hides the baseline.
        /// </summary>
        private void RefreshUI()
        {
            if (_activeMode < 0) return;

            _sol = SolveCurrent();

            SetLabel(massUILabel, FmtMass, M);
            SetLabel(massLabel, FmtMass, M);


            if (_sol.Valid)
            {
                SetLabel(forceLabel, FmtForce, _sol.F);
                SetLabel(forceLabelModel, FmtForce, _sol.F);
            }
            else
            {
                ClearLabel(forceLabel);
                ClearLabel(forceLabelModel);
            }

            // Before a run, the speed shown is the starting speed U, and the distance resets to 0.
            SetVelocityLabels(_sol.Valid ? _sol.U : 0f);
            SetLabel(distanceLabel, FmtDistance, 0f);


            if (graph != null)
            {
                if (_sol.Valid) graph.SetForceDisplacement(_sol.F, _sol.S);

                graph.SetBaseline(_base.F, _base.S, _sol.Valid && ShouldShowBaseline());

                graph.SetProgress(0f);
            }

            RefreshQuestion();

            RefreshEquations();
        }

        /// <summary>
        /// Builds the worded problem for the current mode from the current values, each with one
        /// decimal; the default branch serves ConstantLift.
        /// </summary>
        private void RefreshQuestion()
        {
            if (exampleLabel == null) return;

            string text;
            switch ((Mode)_activeMode)
            {
                case Mode.ConstantForce:
                    text = Num(M) + " kg ভরের একটি স্থির বস্তুর উপর স্থির মানের বল প্রয়োগ করায় এটি "
                           + Num(T) + " s এ " + Num(S) + " m দূরত্ব অতিক্রম করে। বস্তুটির কাজের মান কত?";
                    break;
                case Mode.VelocityChange:
                    text = Num(M) + " kg ভরের কোনো বস্তুর বেগ " + Num(T) + " s এ "
                           + Num(U) + " ms<sup>-1</sup> থেকে " + Num(V)
                           + " ms<sup>-1</sup> হয়। এই বেগ পরিবর্তনে বস্তুটিতে কাজের পরিমাণ নির্ণয় করো।";
                    break;
                case Mode.DistanceGain:
                    text = Num(M) + " kg ভরের একটি বস্তু " + Num(U) + " ms<sup>-1</sup> থেকে "
                           + Num(S) + " m যাওয়ার পর বেগের মান " + Num(V)
                           + " ms<sup>-1</sup> হলে বস্তুটি কী পরিমাণ কাজ সম্পন্ন করে?";
                    break;
                default:
                    text = Num(M) + " kg ভরের বস্তুর উপর সমান বল প্রয়োগে " + Num(Vc)
                           + " ms<sup>-1</sup> সমবেগে চলতে থাকলে " + Num(T)
                           + " s পর কৃতকাজ কত? (g = 9.8 ms<sup>-1</sup>)";
                    break;
            }
            exampleLabel.text = text.Process();
        }

        /// <summary>
        /// Writes the main derivation into panelInfoTxt, then the supporting kinematics into
        /// eq1ExplanationTxt and the boxed work into eq2ResultTxt. The first panel is written even
        /// for invalid input; in that case the second shows a prompt and both result texts are
        /// emptied.
        /// </summary>
        private void RefreshEquations()
        {
            if (panelInfoTxt == null || eq1ExplanationTxt == null) return;

            var sb = _sb;
            sb.Clear();

            switch ((Mode)_activeMode)
            {
                case Mode.ConstantForce:
                    sb.Append("\\textbf{W = FS} \\\\ ")
                        .Append("\\Rightarrow \\textbf{W = mas} \\quad [\\because F = ma] \\\\ ")
                        .Append("\\Rightarrow \\mathbf{W = m \\times a \\times S} \\\\ ")
                        .Append("\\Rightarrow W = ");
                    // AppendVal wraps a value as {\color{hex}x.x}; with m=10 this emits
                    // {\color{#38BDF8}10.0}.
                    AppendVal(sb, ColM, M).Append(" \\times ");
                    AppendVal(sb, ColResult, _sol.A).Append(" \\times ");
                    AppendVal(sb, ColS, S);
                    break;
                case Mode.VelocityChange:
                    sb.Append("\\textbf{W = FS} \\\\ ")
                        .Append("\\Rightarrow \\textbf{W = mas} \\quad [\\because F = ma] \\\\ ")
                        .Append("\\Rightarrow \\mathbf{W = mas} \\\\ ")
                        .Append("\\Rightarrow W = ");
                    AppendVal(sb, ColM, M).Append(" \\times ");
                    AppendVal(sb, ColResult, _sol.A).Append(" \\times ");
                    AppendVal(sb, ColResult, _sol.S).Append(" \\\\ ");

                    break;
                case Mode.DistanceGain:
                    sb.Append("\\textbf{W = mas} \\\\ ")
                        .Append("\\Rightarrow \\mathbf{W = m \\times as} \\\\ ")
                        .Append("\\Rightarrow W = ");
                    AppendVal(sb, ColM, M).Append(" \\times ");
                    // Work here is m times the product as, with no separate acceleration; with
                    // m=10, u=10 and v=30 that is 10 × 400 = 4000.
                    AppendVal(sb, ColResult, AsProduct());
                    break;
                case Mode.ConstantLift:
                    sb.Append("\\textbf{W = FS} \\\\ ")
                        .Append("\\Rightarrow \\textbf{W = mgS} \\quad [\\because F = mg] \\\\ ")
                        .Append("\\Rightarrow \\mathbf{W = mgS} \\\\ ")
                        .Append("\\Rightarrow W = ");
                    // Gravity is written as the literal 9.8, matching G.
                    AppendVal(sb, ColM, M).Append(" \\times 9.8 \\times ");
                    AppendVal(sb, ColResult, _sol.S);
                    break;
            }

            panelInfoTxt.text = sb.ToString();

            if (!_sol.Valid)
            {
                eq1ExplanationTxt.text = "\\quad \\text{মান ঠিক করো}";

                SetTex(eq1ResultTxt, string.Empty);
                SetTex(eq2ResultTxt, string.Empty);

                return;
            }

            sb.Clear();
            switch ((Mode)_activeMode)
            {
                case Mode.ConstantForce:
                    sb.Append("\\quad \\mathbf{S = ut + \\frac{1}{2}at^2} \\\\ ")
                        .Append("\\quad \\Rightarrow \\mathbf{a = \\frac{2S}{t^2}} \\quad [\\because u = 0] \\\\ ")
                        .Append("\\quad \\Rightarrow a = \\frac{2 \\times ");
                    AppendVal(sb, ColS, S).Append("}{");
                    AppendVal(sb, ColT, T).Append("^2}\\\\");
                    sb.Append("\\quad \\therefore a = ");
                    // Acceleration is shown with two decimals, unlike the one-decimal values from
                    // AppendVal.
                    AppendNum(sb, _sol.A, "F2").Append(" \\text{ ms}^{-2}");
                    break;
                case Mode.VelocityChange:
                    sb.Append("\\quad \\mathbf{a = \\frac{v - u}{t}} \\\\ ")
                        .Append("\\quad \\Rightarrow a = \\frac{");
                    AppendVal(sb, ColV, V).Append(" - ");
                    AppendVal(sb, ColU, U).Append("}{");
                    AppendVal(sb, ColT, T).Append("} \\\\");
                    sb.Append(" \\quad \\therefore a = ");
                    AppendNum(sb, _sol.A, "F2").Append(" \\text{ ms}^{-2}\\\\");

                    sb.Append("\\quad \\mathbf{S = \\frac{u+v}{2}t} \\\\ ")
                        .Append("\\quad \\Rightarrow S = \\frac{");
                    AppendVal(sb, ColU, U).Append(" + ");
                    AppendVal(sb, ColV, V).Append("}{2} \\times ");
                    AppendVal(sb, ColT, T).Append(" \\\\");
                    sb.Append("\\quad \\therefore S = ");
                    AppendNum(sb, _sol.S, "F1").Append(" \\text{ m}");
                    break;
                case Mode.DistanceGain:
                    sb.Append("\\quad \\mathbf{v^2 = u^2 + 2as} \\\\ ")
                        .Append("\\quad \\Rightarrow as = \\dfrac{v^2 - u^2}{2} \\\\ ")
                        .Append("\\quad \\Rightarrow as = \\dfrac{");
                    AppendVal(sb, ColV, V).Append("^2 - ");
                    AppendVal(sb, ColU, U).Append("^2}{2} \\\\");
                    sb.Append("\\quad \\therefore as = ");
                    AppendNum(sb, AsProduct(), "F1");
                    break;
                case Mode.ConstantLift:

                    sb.Append("\\quad \\text{সমবেগ} \\\\")
                        .Append("\\quad \\Rightarrow \\mathbf{S = Vt} \\\\")
                        .Append("\\quad \\Rightarrow S = ");
                    AppendVal(sb, ColVc, Vc).Append(" \\times ");
                    AppendVal(sb, ColT, T).Append(" \\\\");
                    sb.Append("\\quad \\therefore S = ");
                    AppendNum(sb, _sol.S, "F1").Append(" \\text{ m}");
                    break;
            }

            eq1ExplanationTxt.text = sb.ToString();


            if (eq2ResultTxt != null)
            {
                sb.Clear().Append("\\quad \\boxed{W = ");
                AppendNum(sb, _sol.W, "F1").Append(" \\text{ J}}");
                eq2ResultTxt.text = sb.ToString();
            }
        }

        /// <summary>
        /// The product a·s from v²=u²+2as; it does not depend on s, so it can be shown without
        /// dividing.
        /// </summary>
        private float AsProduct() => (V * V - U * U) * 0.5f;

        /// <summary>
        /// All three velocity labels always show the same value.
        /// </summary>
        private void SetVelocityLabels(float v)
        {
            SetLabel(velocityLabel, FmtVelocity, v);
            SetLabel(velocityLabelModel, FmtVelocity, v);
            SetLabel(velocityLabelModel3, FmtVelocity, v);
        }

        #endregion


        #region Result panel popup

        /// <summary>
        /// Adds a CanvasGroup if the panel lacks one, so alpha and raycast blocking can be
        /// animated, then starts hidden. With no panel assigned, the popup methods do nothing.
        /// </summary>
        private void CacheResultPanel()
        {
            if (!resultPanel) return;

            _resultRt = resultPanel.rectTransform;

            _resultCg = resultPanel.GetComponent<CanvasGroup>();

            if (!_resultCg) _resultCg = resultPanel.gameObject.AddComponent<CanvasGroup>();

            HideResultPanelInstant();
        }

        /// <summary>
        /// Clears _resultShown and kills the tween even when no panel exists, so the run's
        /// once-per-run check still resets.
        /// </summary>
        private void HideResultPanelInstant()
        {
            _resultSeq?.Kill();

            _resultSeq = null;

            _resultShown = false;

            if (!_resultCg) return;

            _resultCg.alpha = 0f;

            _resultCg.blocksRaycasts = false;

            _resultRt.localScale = Vector3.one * resultPopStartScale;
        }

        /// <summary>
        /// Resets to transparent and small, then scales to 1 with the chosen ease while fading in
        /// over 60% of the time. SetUpdate(true) runs it on unscaled time, so a zero timescale does
        /// not freeze it, and SetLink ties its lifetime to this GameObject.
        /// </summary>
        private void PopResultPanel()
        {
            if (!_resultCg) return;

            _resultSeq?.Kill();

            _resultCg.alpha = 0f;

            _resultCg.blocksRaycasts = true;

            _resultRt.localScale = Vector3.one * resultPopStartScale;

            _resultSeq = DOTween.Sequence()
                .Append(_resultRt.DOScale(1f, resultPopDuration).SetEase(resultPopEase))
                .Join(_resultCg.DOFade(1f, resultPopDuration * 0.6f).SetEase(Ease.OutQuad))
                .SetUpdate(true)
                .SetLink(gameObject);
        }

        #endregion


        #region Text helpers

        /// <summary>
        /// One-decimal invariant text, used in the worded question.
        /// </summary>
        private static string Num(float v) => v.ToString("F1", Inv);


        private static StringBuilder AppendNum(StringBuilder sb, float v, string format) =>
            sb.Append(v.ToString(format, Inv));


        private static StringBuilder AppendVal(StringBuilder sb, string hex, float v) =>
            sb.Append("{\\color{").Append(hex).Append('}')
                .Append(v.ToString("F1", Inv)).Append('}');


        /// <summary>
        /// Does nothing for a missing label; otherwise the format's {0:1} placeholder receives the
        /// value.
        /// </summary>
        private static void SetLabel(TMP_Text label, string format, float value)
        {
            if (label != null) label.SetText(format, value);
        }

        private static void ClearLabel(TMP_Text label)
        {
            if (label != null) label.SetText(string.Empty);
        }

        private static void SetTex(TEXDraw tex, string s)
        {
            if (tex != null) tex.text = s;
        }

        #endregion
    }
}
