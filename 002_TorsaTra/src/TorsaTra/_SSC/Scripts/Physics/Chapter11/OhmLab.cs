/*
 * Runs an interactive Ohm's-law lab. Each preset problem copies its given values into a
 * key-to-number table, and sliders, input fields and a click-opened popup edit that table. Every
 * edit re-solves the problem and rewrites the question, the given data, the TEXDraw working and
 * the boxed result. Each frame, Update advances a 0-to-1 play fraction, then ApplyStage places a
 * code-built circuit or conductor from pooled parts, draws instanced spheres, moves screen-space
 * labels and feeds the graph. At the end of the frame it hides every pooled part and label that
 * was not placed. Awake must build everything before Start wires listeners and loads the first
 * problem.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utilities.TextRenderSystem;
using TorsaTra._SSC.Scripts.Physics.Chapter10.New;
using TorsaTra._SSC.Scripts.Physics.Chapter11.New;
using TorsaTra._SSC.Scripts.Physics.StaticElectricity;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    // Ohm's law and series combination lab.
    //
    // Seven chapter problems (6, 7, 10-14). The last one puts two to four
    // resistances in series, and the voltmeter can be moved to any two nodes.
    //
    // The same relation appears in every problem, only the unknown moves:
    //
    //      I  =  V / R  =  Q / t  =  ne / t     and     R  =  R1 + R2 + ...
    //
    // Every UI piece is found automatically and the apparatus is built in code.
    [DefaultExecutionOrder(1000)]
    public class OhmLab : MonoBehaviour
    {
        private enum Kind
        {
            OhmI,
            OhmR,
            Charge,
            ChargeI,
            Electron,
            Series
        }

        /// <summary>
        /// One editable quantity. key indexes the value table _v, label and unit are shown on the
        /// row, and min, max and step bound the slider, the typed value and the popup's plus and
        /// minus buttons.
        /// </summary>
        private class Ctrl
        {
            public string key, label, unit;
            public float min, max, step;

            public Ctrl(string key, string label, string unit, float min, float max, float step)
            {
                this.key = key; this.label = label; this.unit = unit;
                this.min = min; this.max = max; this.step = step;
            }
        }

        /// <summary>
        /// A preset problem. book holds its starting values keyed like the controls, kind picks the
        /// solver and the stage, and duration is the length of one play run in seconds.
        /// </summary>
        private class Problem
        {
            public string id;
            public Kind kind;
            public float duration;
            public Dictionary<string, double> book;
        }

        /// <summary>
        /// A slider row found under the first VerticalLayoutGroup that has them. Rows are matched
        /// to controls by position, so row r edits _ctrls[r] and rows beyond the control count are
        /// hidden.
        /// </summary>
        private class Row
        {
            public GameObject root;
            public Slider slider;
            public TMP_InputField input;
            public TextMeshProUGUI label, unit;
        }

        // Many small spheres, drawn from one shared mesh with
        // Graphics.RenderMeshInstanced instead of one GameObject each.
        private class Part { public GameObject go; public bool used; }
        /// <summary>
        /// spots holds each sphere as centre xyz plus radius in w, and a radius of zero or less
        /// skips that slot. matrices and haloMatrices are refilled from spots on every draw, so
        /// only spots needs setting between frames. count is fixed at creation.
        /// </summary>
        private class Dots
        {
            public Material mat;
            public Material halo;       // null = no halo pass
            public Vector4[] spots;
            public Matrix4x4[] matrices;
            public Matrix4x4[] haloMatrices;
            public int count;
            public float haloScale;
        }

        /// <summary>
        /// A pooled screen-space label. raw caches the last text and colour so the mesh is rebuilt
        /// only on change, and used marks it as shown this frame for the end-of-frame hide sweep.
        /// </summary>
        private class StageLabel
        {
            public RectTransform root;
            public Image box, edge;
            public TextMeshProUGUI text;
            public LabelLook look;
            public string raw;
            public bool used;
        }

        /// <summary>
        /// A pooled analogue meter. The tick mesh, unit text and end-value texts are null when the
        /// two-argument MakeMeter builds it alone, and PlaceMeter stops after the needle in that
        /// case.
        /// </summary>
        private class Meter
        {
            public Part body, face, ring, needle, ticks;
            public Part unitText, lowText, highText;
            public string unit;
            public Material ringMat;
        }

        /// <summary>
        /// Each resistor owns its material, so its highlight emission does not spread to others,
        /// and each band has its own material because its colour changes with the resistance.
        /// </summary>
        private class Resistor
        {
            public Part body, endA, endB;
            public Material mat;
            public Part[] bands;
        }

        /// <summary>
        /// size and subSize are multipliers: size scales labelFontPx, subSize scales the second and
        /// later lines, and pad is in 13-pixel units that ShowLabel rescales to the current font
        /// size.
        /// </summary>
        private struct LabelLook
        {
            public Color back;
            public Color border;
            public Color sub;
            public Color light;
            public float size;
            public float subSize;
            public Vector2 pad;
        }

        // ---------- chapter problems ----------
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Elementary charge in coulombs. The Electron problem multiplies the electron count by it
        /// to get Q.
        /// </summary>
        private const double E = 1.6e-19;   // ইলেকট্রনের চার্জ
        private const float YW = 0.15f;      // wire height. Every conducting part uses it so they meet.

        /// <summary>
        /// The stage-plane rectangle the circuit loop runs round. Resistors and the bulb sit on the
        /// ZT side, and the switch, battery and fuse sit on the ZB side. Node letters in series
        /// mode are spaced evenly from XL to XR.
        /// </summary>
        private const float XL = -4f, XR = 4f, ZT = -1.6f, ZB = 1.6f;
        /// <summary>
        /// One letter per node. With N resistors, nodes 0 to N are used, so the five letters cover
        /// the maximum of four resistors.
        /// </summary>
        private static readonly string Nodes = "ABCDE";

        // ---------- palette ----------
        const string ColA = "4ECDC4"; // teal   — Q / A / 1 / first term
        const string ColB = "5EE09B"; // green  — t / B / 2 / second term
        const string ColC = "FFD93D"; // yellow — V / C / 3 / third term

        private static readonly Color Ink = new Color32(220, 232, 247, 255);
        private static readonly Color Muted = new Color32(143, 163, 194, 255);
        private static readonly Color Field = new Color32(63, 214, 196, 255);
        private static readonly Color Pos = new Color32(255, 94, 120, 255);
        private static readonly Color Force = new Color32(255, 200, 87, 255);
        private static readonly Color Elec = new Color32(127, 216, 255, 255);
        private static readonly Color Cur = new Color32(255, 164, 92, 255);
        private static readonly Color Purple = new Color32(182, 156, 255, 255);
        private static readonly Color WireCol = new Color32(216, 224, 234, 255);
        private static readonly Color LabelBack = new Color(0.031f, 0.071f, 0.122f, 0.72f);
        private static readonly Color ElectronGlow = new Color32(0, 229, 255, 255);   // #00E5FF

        // standard carbon resistor colour bands
        private static readonly Color[] BandColors =
        {
            new Color32(17, 17, 17, 255),    // 0
            new Color32(139, 69, 19, 255),   // 1
            new Color32(224, 32, 32, 255),   // 2
            new Color32(255, 140, 0, 255),   // 3
            new Color32(255, 224, 0, 255),   // 4
            new Color32(16, 160, 64, 255),   // 5
            new Color32(32, 96, 255, 255),   // 6
            new Color32(138, 43, 226, 255),  // 7
            new Color32(136, 136, 136, 255), // 8
            new Color32(244, 244, 244, 255)  // 9
        };

        private static readonly Color Gold = new Color32(212, 175, 55, 255);
        private static readonly Color Silver = new Color32(192, 192, 192, 255);

        /// <summary>
        /// Problem 14 lists R3 and R4 although N starts at 2, so raising the count shows ready
        /// values. With N = 2, LoadProblem pulls the default probes back onto nodes 1 and 2.
        /// </summary>
        private static readonly Problem[] Problems = new Problem[]
        {
            new Problem { id = "6", kind = Kind.OhmI, duration = 6f,
                book = new Dictionary<string, double> { {"V", 10}, {"R", 2}, {"F", 10} } },
            new Problem { id = "7", kind = Kind.OhmR, duration = 6f,
                book = new Dictionary<string, double> { {"V", 6}, {"I", 7}, {"F", 10} } },
            new Problem { id = "10", kind = Kind.Charge, duration = 6.5f,
                book = new Dictionary<string, double> { {"I", 3}, {"t", 12} } },
            new Problem { id = "11", kind = Kind.Charge, duration = 6.5f,
                book = new Dictionary<string, double> { {"I", 3.5}, {"t", 1} } },
            new Problem { id = "12", kind = Kind.Electron, duration = 6.5f,
                book = new Dictionary<string, double> { {"N", 90}, {"t", 10} } },
            new Problem { id = "13", kind = Kind.ChargeI, duration = 6.5f,
                book = new Dictionary<string, double> { {"Q", 360}, {"t", 2} } },
            new Problem { id = "14", kind = Kind.Series, duration = 7f,
                book = new Dictionary<string, double>
                    { {"N", 2}, {"R1", 10}, {"R2", 10}, {"R3", 5}, {"R4", 10}, {"V", 16} } }
        };

        // ---------- inspector ----------
        [SerializeField] private TextMeshProUGUI exampleLabel;       // Math Show UI
        [SerializeField] private TextMeshProUGUI panelInfoTxt;       // Data View
        [SerializeField] private TEXDraw eq1ExplanationTxt;   // Panel Info Text
        [SerializeField] private TEXDraw eq1ResultTxt;        // Result Background
        [SerializeField] private Image resultPanel;           // ResultPanel
        [SerializeField] private TextMeshProUGUI resultLabel;        // ResultPanel's last text child
        [SerializeField] private TMP_FontAsset worldLabelFont;
        [SerializeField] private Material baseMaterial;       // optional base for every generated material
        private VerticalLayoutGroup _rowGroup;
        [SerializeField] private RectTransform labelUI; // hosts this lab's stage labels when set

        /// <summary>
        /// Tallest authored row height, measured on the first FitRows call and then reused as the
        /// uncompacted height.
        /// </summary>
        private float _rowHeight;
        /// <summary>
        /// Authored font sizes of the question and the given-data texts, read in AutoWire. FitOnce
        /// shrinks from these after every problem load.
        /// </summary>
        private float _questionSize, _givenSize;
        /// <summary>
        /// Because SelectProblem ignores a request for the already-loaded index, ResetToFirst sets
        /// this back to -1 to force a reload of problem 0.
        /// </summary>
        private int _mode = -1;                  // -1 until a problem is loaded
        private bool _switchOn = true, _fuseOk = true;
        /// <summary>
        /// One of the keys AmmeterSpot understands: left, right, topL, topR, botL or botR. Anything
        /// else lands on the right side.
        /// </summary>
        private string _ammeter = "right";
        /// <summary>
        /// Node indices, 0 to N, either order. Solve, the texts and the stage always use the
        /// smaller one as the start and the larger as the end.
        /// </summary>
        private int _probeA = 2, _probeB = 3;    // the series voltmeter's two probes
        private int _pick = -1;                              // first probe of the new pair
        /// <summary>
        /// Resistances and their voltage drops for the current series problem, rebuilt by Solve.
        /// Phase and the stage use _res.Count as the resistor count.
        /// </summary>
        private readonly List<double> _res = new List<double>();
        private readonly List<double> _drop = new List<double>();
        private bool _playing;
        private bool _started;
        private float _playStart;
        private float _p;                        // 0..1, how far this run has got
        /// <summary>
        /// Grows each frame while current flows. PathPoint and the conductor view wrap it, so it
        /// can grow without bound.
        /// </summary>
        private float _flow;                     // how far the electrons have travelled
        /// <summary>
        /// Solved results shared by the texts, the graph and the stage. Solve refreshes them on
        /// each Refresh, and values not used by the current kind keep their old numbers.
        /// </summary>
        private double _i, _r, _volt, _q, _t, _ne, _rs, _vp;
        /// <summary>
        /// Current value of each control, keyed like Ctrl.key. Every solver and text reads from
        /// here, so each key used by the current kind must exist before Solve runs.
        /// </summary>
        private readonly Dictionary<string, double> _v = new Dictionary<string, double>();
        private readonly List<Ctrl> _ctrls = new List<Ctrl>();
        private readonly List<Row> _rows = new List<Row>();
        [Header("Stage")]
        [Range(0.008f, 0.06f)]
        public float labelTextSize = 0.022f;
        [Range(0.4f, 2f)] public float stageScale = 1.2f;
        [Range(0.02f, 0.3f)] public float electronSize = 0.06f;
        [SerializeField] private float worldLabelSize = 3f;
        [Range(-40f, 40f)] public float stageYaw = -16f;
        [Range(0f, 10f)] public float idleSway = 2.5f;
        [Range(0f, 4f)] public float glowStrength = 1.6f;
        public string colorProperty = "_BaseColor";

        [Header("Labels")]
        [Range(10f, 48f)] public float labelFontPx = 22f;

        private Camera _cam;
        private int _colorId;
        private int _legacyColorId;
        private Transform _stage;
        private Vector3 _look;
        private bool _stageReady;

        // labels, pool-backed
        private StageLabel[] _labels;
        private int _labelCount;
        private Transform _labelRoot;
        private Canvas _labelCanvas;
        private Sprite _roundFill;
        private Sprite _roundEdge;
        /// <summary>
        /// Distance from the row's top to the label's local y, taken once from the first row while
        /// it still has its authored layout. A negative value means it has not been read yet.
        /// </summary>
        private float _labelTop = -1;   // read once from the first row
        /// <summary>
        /// Authored anchored y of each slider and input, stored the first time a row is compacted,
        /// so repeated compaction always shifts from the original position instead of piling up.
        /// </summary>
        private readonly Dictionary<RectTransform, float> _rowY = new Dictionary<RectTransform, float>();

        // meshes
        private Mesh _cone, _torus, _thinTorus;

        // apparatus, built once and reused
        private Part _batBody, _batBand, _batNub, _batLegA, _batLegB;
        private Part _swBase, _swPostA, _swPostB, _lever, _knob;
        private Part _fuseGlass, _fuseCapA, _fuseCapB, _fuseWire, _fuseBrokenA, _fuseBrokenB;
        private Dots _sparks;
        private Part _bulbSock, _bulbGlass, _bulbHalo;
        private Material _glassMat, _haloMat, _knobMat, _filamentMat;
        private Meter _amm, _vm, _vmS;
        private Dots _electrons;
        private Part _curShaft, _curHead, _eShaft, _eHead;
        private Part _clockTickPart;
        private Part[] _clockNums;
        private Part _tube, _rimA, _rimB, _xsRing, _xsDisc, _clockFace, _clockRim, _clockHand;
        private Dots _ions, _condElectrons, _condNear;
        private Vector2[] _condSpots;
        private float[] _condJitter;
        private Material _discMat;
        private readonly Dictionary<Color, Material> _solids = new Dictionary<Color, Material>();
        /// <summary>
        /// Meshes, materials and textures created at run time. OnDestroy destroys each one still
        /// alive.
        /// </summary>
        private readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();

        // pooled pieces
        private readonly List<Part> _parts = new List<Part>();
        /// <summary>
        /// Maps a label key to its slot in _labels. Each key gets exactly one StageLabel, created
        /// on first use.
        /// </summary>
        private readonly Dictionary<string, int> _labelIndex = new Dictionary<string, int>();
        /// <summary>
        /// Fixed pools sized for the largest layout: six wires in the Ohm view, five node posts for
        /// four resistors, and eight voltmeter leads, four per voltmeter.
        /// </summary>
        private readonly Part[] _wires = new Part[6];
        private readonly Part[] _joints = new Part[4];
        private readonly Resistor[] _resistors = new Resistor[4];
        private readonly Part[] _filament = new Part[6];
        private readonly Part[] _leads = new Part[8];
        private readonly Part[] _nodePosts = new Part[5];
        private readonly Part[] _nodeTops = new Part[5];
        private readonly List<Vector2> _path = new List<Vector2>();

        // the popup and how it lays itself out once the scene is running
        private Canvas _canvas;
        private RectTransform _popRt;
        private TextMeshProUGUI _popTitle, _popUnit;
        private TMP_InputField _popInput;
        private GameObject _popDel;
        private string _sel;
        private float _popUnitSize;
        private bool _circuitView = true;

        // result panel pop animation
        [Header("Result Popup")]
        [SerializeField] private float popDuration = 0.35f;
        [SerializeField] private float popStartScale = 0.6f;
        [SerializeField] private Ease popEase = Ease.OutBack;
        private CanvasGroup _resCg;
        private RectTransform _resRt;
        private Sequence _resSeq;

        // ================================================================
        // Section attachment
        // ----------------------------------------------------------------
        // After every scene load the lab attaches itself to each object
        // named SectionName, active or not, that does not have one yet.
        // ================================================================
        private const string SectionName = "Ohm's Law and Series Combination";

        /// <summary>
        /// Runs once after the first scene loads, attaches to the sections already in every loaded
        /// scene, and subscribes to later loads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Hook()
        {
            // Removing before adding keeps a single subscription if this runs more than once.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode) => Attach(scene);

        /// <summary>
        /// Searches every transform under every root, inactive ones included, and adds one lab to
        /// each object whose name equals SectionName and that has none yet.
        /// </summary>
        private static void Attach(Scene scene)
        {
            if (!scene.isLoaded) return;
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                // true = inactive sections still get one attached
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                    if (t.name == SectionName && !t.GetComponent<OhmLab>())
                        t.gameObject.AddComponent<OhmLab>();
            }
        }
        // ================================================================
        // Lifecycle
        // ================================================================
        private void Awake()
        {
            // The color ids must exist before BuildStage, because every generated material is
            // coloured through SetColor.
            _colorId = Shader.PropertyToID(colorProperty);
            _legacyColorId = Shader.PropertyToID("_Color");
            _cam = Camera.main;
            // AutoWire runs first: BuildStage falls back to exampleLabel's font, and
            // CacheResultPanel needs resultPanel found.
            AutoWire();
            SetupGraph();
            BuildStage();
            CacheResultPanel();
        }

        /// <summary>
        /// Listeners are hooked here rather than in Awake. ResetToFirst then loads problem 0 and
        /// marks the lab started, so later re-enables reload from the start.
        /// </summary>
        private void Start()
        {
            // Take over from the graph card's own script rather than competing with it.
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
                if (mb && mb.GetType().Name == "ForceFieldSpawnerArrow")
                {
                    mb.enabled = false;
                    Transform h = transform.Find("ForceFieldArrowHolder");
                    if (h) h.gameObject.SetActive(false);
                }

            SetButtonText(playButton, "Play");
            SetButtonText(resetButton, "Reset");

            if (playButton) playButton.onClick.AddListener(StartPlay);
            if (resetButton) resetButton.onClick.AddListener(LoadProblem);
            if (modeDropdown) modeDropdown.onValueChanged.AddListener(OnDropdown);

            // Each row gets listeners that capture its own index, so they keep working after
            // ApplyRows hides or reuses rows.
            for (int i = 0; i < _rows.Count; i++) SetupRow(i);

            _started = true;
            ResetToFirst();
        }

        /// <summary>
        /// Before Start has run, Start does the first load itself, so this only resets on later
        /// re-enables.
        /// </summary>
        private void OnEnable()
        {
            if (_started) ResetToFirst();
        }

        private void Update()
        {
            if (_mode < 0) return;
            // While not playing, _p is 1, so every timing function below returns its finished
            // state. The duration is floored at 0.1 s so the division stays finite.
            _p = _playing ? Mathf.Clamp01((Time.time - _playStart) / Mathf.Max(Current.duration, 0.1f)) : 1f;
            if (_stageReady)
            {
                HandleClick();
                ApplyStage();
            }
            // Checked after ApplyStage so the last frame of a run is drawn at the full fraction
            // before the result pops.
            if (_playing && _p >= 1f) FinishPlay();
        }

        private void OnDisable()
        {
            ClosePop();
            _resSeq?.Kill();
        }

        /// <summary>
        /// Stage GameObjects are children of this object's hierarchy; only the separately created
        /// assets in _owned need explicit destruction.
        /// </summary>
        private void OnDestroy()
        {
            foreach (UnityEngine.Object o in _owned)
                if (o) Destroy(o);
            _owned.Clear();
        }

        [Header("UI (found in this section when left empty)")]
        public TMP_Dropdown modeDropdown;
        public Button playButton;
        public Button resetButton;

        /// <summary>
        /// Depth-first search over all descendants, inactive ones included, that skips this object
        /// itself and ignores surrounding spaces in names. It returns the first match or null.
        /// </summary>
        private Transform FindDeep(string childName)
        {
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                if (t != transform && t.name.Trim() == childName) return t;
            return null;
        }

        private T FindIn<T>(string childName) where T : Component
        {
            Transform t = FindDeep(childName);
            return t ? t.GetComponent<T>() : null;
        }

        // A component on a direct child of the named object: the first one, or the last one.
        private T FindUnder<T>(string parentName, bool last = false) where T : Component
        {
            Transform parent = FindDeep(parentName);
            if (!parent) return null;
            T found = null;
            foreach (Transform child in parent)
            {
                T c = child.GetComponent<T>();
                if (!c) continue;
                found = c;
                if (!last) break;
            }
            return found;
        }

        /// <summary>
        /// Each inspector reference left empty is looked up by its child's name. References already
        /// assigned are kept.
        /// </summary>
        private void AutoWire()
        {
            if (!modeDropdown) modeDropdown = GetComponentInChildren<TMP_Dropdown>(true);
            if (!playButton) playButton = FindIn<Button>("PlayBtn");
            if (!resetButton) resetButton = FindIn<Button>("ResetBtn");

            if (!exampleLabel) exampleLabel = FindUnder<TextMeshProUGUI>("Math Show UI");
            if (!panelInfoTxt) panelInfoTxt = FindUnder<TextMeshProUGUI>("Data View");
            if (!eq1ExplanationTxt) eq1ExplanationTxt = FindIn<TEXDraw>("Panel Info Text");
            if (!eq1ResultTxt) eq1ResultTxt = FindUnder<TEXDraw>("Result Background");
            if (!resultPanel) resultPanel = FindIn<Image>("ResultPanel");
            if (!resultLabel) resultLabel = FindUnder<TextMeshProUGUI>("ResultPanel", last: true);

            // The question wraps; both panels remember their authored size so FitOnce can start from it.
            if (exampleLabel) { exampleLabel.textWrappingMode = TextWrappingModes.Normal; exampleLabel.enableAutoSizing = false; _questionSize = exampleLabel.fontSize; }
            if (panelInfoTxt) { _givenSize = panelInfoTxt.fontSize; panelInfoTxt.enableAutoSizing = false; }

            // Takes rows from the first VerticalLayoutGroup, in hierarchy order, that has at least
            // one child with both a Slider and a TMP_InputField under it. Children missing either
            // one are skipped.
            _rows.Clear();
            foreach (VerticalLayoutGroup group in GetComponentsInChildren<VerticalLayoutGroup>(true))
            {
                foreach (Transform child in group.transform)
                {
                    var slider = child.GetComponentInChildren<Slider>(true);
                    var input = child.GetComponentInChildren<TMP_InputField>(true);
                    if (!slider || !input) continue;
                    var row = new Row { root = child.gameObject, slider = slider, input = input };
                    // The first text child is the name, the second the unit.
                    foreach (Transform t in child)
                    {
                        var tmp = t.GetComponent<TextMeshProUGUI>();
                        if (!tmp) continue;
                        if (!row.label) row.label = tmp;
                        else if (!row.unit) row.unit = tmp;
                    }
                    _rows.Add(row);
                }
                // Stops at the first group that yielded rows. That group is the one FitRows later
                // sizes against.
                if (_rows.Count != 0) { _rowGroup = group; break; }
            }
        }

        /// <summary>
        /// Replaces the text of the first TMP_Text under the button, inactive ones included. It
        /// does nothing for a missing button or a button without text.
        /// </summary>
        private static void SetButtonText(Button button, string text)
        {
            var tmp = button ? button.GetComponentInChildren<TMP_Text>(true) : null;
            if (!tmp) return;
            tmp.text = text;
        }

        // With eight dropdown entries, two of them open the same problem;
        // otherwise options map to problems one to one.
        private int ProblemForOption(int option)
        {
            // Without a dropdown the option count is taken as the problem count, so options map to
            // problems one to one.
            int count = modeDropdown ? modeDropdown.options.Count : Problems.Length;
            // For example, options 3 and 4 both open index 3, problem 11, and option 7 opens index
            // 6, problem 14. Option values are clamped to 0 to 7 first.
            if (count == 8) return new[] { 0, 1, 2, 3, 3, 4, 5, 6 }[Mathf.Clamp(option, 0, 7)];
            return Mathf.Clamp(option, 0, Problems.Length - 1);
        }

        /// <summary>
        /// Sets the dropdown back to its first entry without firing OnDropdown.
        /// </summary>
        private void ResetToFirst()
        {
            if (modeDropdown) modeDropdown.SetValueWithoutNotify(0);
            _mode = -1;
            SelectProblem(0);
        }

        private void OnDropdown(int option)
        {
            SelectProblem(ProblemForOption(option));
        }

        /// <summary>
        /// The clamp keeps this usable while _mode is -1, when it returns the first problem.
        /// </summary>
        private Problem Current =>
            Problems[Mathf.Clamp(_mode, 0, Problems.Length - 1)];

        /// <summary>
        /// Reloading only when the index changes keeps the dropdown from discarding edits when the
        /// same problem is chosen again. The Reset button calls LoadProblem directly to get a
        /// forced reload.
        /// </summary>
        private void SelectProblem(int index)
        {
            index = Mathf.Clamp(index, 0, Problems.Length - 1);
            if (_mode == index) return;
            _mode = index;
            LoadProblem();
        }

        /// <summary>
        /// Restores the book values and every interactive state: switch closed, fuse intact,
        /// ammeter on the right, probes reset, popup closed and result hidden. Then it rebuilds the
        /// rows and texts.
        /// </summary>
        private void LoadProblem()
        {
            _v.Clear();
            // Copies values rather than sharing the static dictionary, so edits never change the
            // preset.
            foreach (var kv in Current.book) _v[kv.Key] = kv.Value;
            _playing = false; _flow = 0f;
            _switchOn = true; _fuseOk = true;
            _ammeter = "right";
            // default probes, pulled back onto the last two nodes when there are fewer
            _probeA = 2; _probeB = 3;
            // Example: problem 14 starts with N = 2, so the default probes 2 and 3 exceed the last
            // node and become 1 and 2.
            if (_v.TryGetValue("N", out double nv) && Current.kind == Kind.Series && _probeB > nv)
            { _probeA = (int)nv - 1; _probeB = (int)nv; }
            _pick = -1;
            ClosePop();
            HideResultInstant();
            // Clearing the cached text forces every pooled label to rebuild with the new problem's
            // numbers.
            if (_labels != null) for (int i = 0; i < _labelCount; i++) _labels[i].raw = null;
            ApplyRows();
            Refresh();
            // after the text is in place, so the new text decides the size
            FitOnce(exampleLabel, _questionSize);
            FitOnce(panelInfoTxt, _givenSize);
        }

        /// <summary>
        /// Rebuilds the control list for the current kind. The order here is the row order, and
        /// _ctrls[0] is what a click on the conductor tube edits.
        /// </summary>
        private void BuildCtrls()
        {
            _ctrls.Clear();
            var k = Current.kind;
            if (k == Kind.OhmI)
            {
                _ctrls.Add(new Ctrl("V", "বিভব পার্থক্য, V", "V", 1, 24, 1));
                _ctrls.Add(new Ctrl("R", "রোধ, R", "Ω", 0.5f, 20, 0.5f));
                _ctrls.Add(new Ctrl("F", "ফিউজের সীমা", "A", 1, 15, 0.5f));
            }
            else if (k == Kind.OhmR)
            {
                _ctrls.Add(new Ctrl("V", "বিভব পার্থক্য, V", "V", 1, 24, 1));
                _ctrls.Add(new Ctrl("I", "তড়িৎ প্রবাহ, I", "A", 0.5f, 15, 0.5f));
                _ctrls.Add(new Ctrl("F", "ফিউজের সীমা", "A", 1, 15, 0.5f));
            }
            else if (k == Kind.Charge)
            {
                _ctrls.Add(new Ctrl("I", "তড়িৎ প্রবাহ, I", "A", 0.5f, 10, 0.5f));
                _ctrls.Add(new Ctrl("t", "সময়, t", "min", 0.5f, 30, 0.5f));
            }
            else if (k == Kind.Electron)
            {
                _ctrls.Add(new Ctrl("N", "ইলেকট্রন সংখ্যা, n", "× 10⁸", 10, 200, 10));
                _ctrls.Add(new Ctrl("t", "সময়, t", "s", 1, 60, 1));
            }
            else if (k == Kind.ChargeI)
            {
                _ctrls.Add(new Ctrl("Q", "প্রবাহিত চার্জ, Q", "C", 10, 1000, 10));
                _ctrls.Add(new Ctrl("t", "সময়, t", "min", 0.5f, 10, 0.5f));
            }
            else
            {
                _ctrls.Add(new Ctrl("N", "রোধের সংখ্যা", "টি", 2, 4, 1));
                // Reads the resistor count from _v, so N must already be present. One resistance
                // control is added per resistor, named by the two node letters it joins.
                int n = (int)_v["N"];
                for (int a = 0; a < n; a++)
                    _ctrls.Add(new Ctrl("R" + (a + 1), Nodes[a] + "" + Nodes[a + 1] + " রোধ, R" + Sub(a + 1), "Ω", 1, 30, 1));
                _ctrls.Add(new Ctrl("V", "ব্যাটারির বিভব", "V", 1, 30, 1));
            }
        }

        /// <summary>
        /// Subscript digit for a resistor number. Any number other than 1, 2 or 3 gets the
        /// subscript four.
        /// </summary>
        private static string Sub(int i)
        {
            switch (i) { case 1: return "₁"; case 2: return "₂"; case 3: return "₃"; default: return "₄"; }
        }

        /// <summary>
        /// Shows one row per control and hides the rest. It sets each slider's range and shows the
        /// stored value without firing listeners.
        /// </summary>
        private void ApplyRows()
        {
            BuildCtrls();
            for (int r = 0; r < _rows.Count; r++)
            {
                Row row = _rows[r];
                bool use = r < _ctrls.Count;
                if (row.root.activeSelf != use) row.root.SetActive(use);
                if (!use) continue;
                Ctrl c = _ctrls[r];
                // name and unit share the label; the separate unit text is hidden
                if (row.label) row.label.text = MultiLangText.Process(c.label + " [" + c.unit + "]");
                if (row.unit && row.unit.gameObject.activeSelf) row.unit.gameObject.SetActive(false);
                row.slider.wholeNumbers = false;
                // Remembered before the range changes: moving min or max can make the slider fire
                // its listener, which would round and store a clamped value under this key.
                double keep = _v[c.key];
                row.slider.minValue = c.min;
                row.slider.maxValue = c.max;
                // A range that clamps the slider fires onValueChanged: the problem's own value stands.
                _v[c.key] = keep;
                row.slider.SetValueWithoutNotify((float)_v[c.key]);
                SetInput(row.input, _v[c.key]);
            }
            // fit the visible rows into the group's height
            FitRows(_ctrls.Count);
            LayoutLabels();
        }

        // Every visible row label gets one common size, shrunk so that the longest
        // one fits between the input box's left edge and the row's right edge.
        private void LayoutLabels()
        {
            // Needs a first row with a label, because the base font size, colour and vertical
            // offset are all read from it.
            if (_rows.Count == 0 || !_rows[0].label) return;
            Row first = _rows[0];
            RectTransform rowRt = (RectTransform)first.root.transform;
            // _labelTop < 0 means not yet read. The three values are captured once and never
            // refreshed, so later layout changes do not feed back into them.
            if (_labelTop < 0)
            {
                // read once, from the one that is still laid out the way it was authored
                _labelBase = first.label.fontSize;
                _labelColor = first.label.color;
                _labelTop = rowRt.rect.yMax - first.label.rectTransform.localPosition.y;
            }

            float size = _labelBase;
            float w = 0;
            for (int i = 0; i < _rows.Count && i < _ctrls.Count; i++)
            {
                Row row = _rows[i];
                if (!row.label) continue;
                RectTransform rt = (RectTransform)row.root.transform;
                var txRt = (RectTransform)row.input.transform;
                // Left edge of the input box in the row's local space: its centre-referenced
                // position minus the width share left of its pivot.
                float x = txRt.localPosition.x - txRt.rect.width * txRt.pivot.x;
                // from the input's left edge to the row's right edge, less a margin
                w = rt.rect.xMax - 6f - x;

                var tmp = row.label;
                tmp.rectTransform.anchorMin = tmp.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                tmp.rectTransform.pivot = new Vector2(0f, 0.5f);
                tmp.rectTransform.sizeDelta = new Vector2(w, Mathf.Max(tmp.rectTransform.sizeDelta.y, _labelBase * 1.3f));
                tmp.rectTransform.localPosition = new Vector3(x, rt.rect.yMax - _labelTop, 0);
                tmp.enableAutoSizing = false;
                tmp.textWrappingMode = TextWrappingModes.NoWrap;
                tmp.overflowMode = TextOverflowModes.Ellipsis;
                tmp.alignment = TextAlignmentOptions.MidlineLeft;
                tmp.color = _labelColor;
                tmp.fontSize = _labelBase;

                // Width the label would need on one line at the base size. The huge limits keep it
                // from wrapping.
                float need = tmp.GetPreferredValues(tmp.text, 99999, 999).x;
                // The size shrinks in proportion to the overflow, and the smallest result across
                // all rows wins. Example: base 24, space 200, need 300 gives 16; then ×0.98 gives
                // 15.68, above the floor of 13.2.
                if (need > w && need > 0) size = Mathf.Min(size, _labelBase * w / need);
            }
            // a little smaller still, for rounding, but never below 55% of the authored size
            size = Mathf.Max(size * 0.98f, _labelBase * 0.55f);
            for (int i = 0; i < _rows.Count && i < _ctrls.Count; i++)
                if (_rows[i].label) _rows[i].label.fontSize = size;
        }

        private float _labelBase;
        private Color _labelColor;

        /// <summary>
        /// Lets TextMeshPro find a size between 45% and 100% of baseSize that fits the current
        /// text. It reads that size back, then turns auto-sizing off and fixes the font at 95% of
        /// it. It does nothing for a missing text or a non-positive base.
        /// </summary>
        private static void FitOnce(TMP_Text t, float baseSize)
        {
            if (!t || baseSize <= 0) return;
            t.fontSizeMax = baseSize;
            t.fontSizeMin = baseSize * 0.45f;   // never below this
            t.enableAutoSizing = true;
            t.ForceMeshUpdate();
            float fit = t.fontSize;
            t.enableAutoSizing = false;         // freeze the fitted size
            t.fontSize = fit * 0.95f;           // with a little margin
        }

        // Scales the rows down when they do not fit the group's height.
        private void FitRows(int count)
        {
            // The tallest row is measured once, from the rows as authored, and every later call
            // reuses it.
            if (!_rowGroup || count == 0) return;
            if (_rowHeight <= 0)
                foreach (Row row in _rows)
                    _rowHeight = Mathf.Max(_rowHeight, ((RectTransform)row.root.transform).rect.height);
            if (_rowHeight <= 0) return;

            // Available height: the group's height less its padding, less each active child that
            // is not a row (at its scaled height), less the spacing between all active children.
            float avail = ((RectTransform)_rowGroup.transform).rect.height - _rowGroup.padding.vertical;
            int gaps = 0;
            foreach (Transform child in _rowGroup.transform)
                if (child.gameObject.activeSelf)
                {
                    gaps++;
                    if (_rows.Exists(r => r.root == child.gameObject)) continue;
                    var rt = (RectTransform)child;
                    avail -= rt.rect.height * child.localScale.y;
                }
            avail -= _rowGroup.spacing * Mathf.Max(gaps - 1, 0);
            // Compact mode starts when the rows at full height would not fit. Example: four rows
            // of 100 in 300 units of space.
            bool compact = count * _rowHeight > avail;

            // compact each row before scaling so the slider and label stay where they belong
            float rowHeight = _rowHeight;
            foreach (Row row in _rows)
                rowHeight = Mathf.Min(rowHeight, CompactRow(row, compact));
            // Any remaining overflow is taken up by a uniform scale between 0.3 and 1. Example:
            // compact rows of 70 with count 4 in 300 units gives 300/280, clamped to 1.
            float scale = Mathf.Clamp(avail / (count * rowHeight), 0.3f, 1f);
            _rowGroup.childScaleHeight = true;
            foreach (Row row in _rows) row.root.transform.localScale = new Vector3(scale, scale, 1);
        }

        // In compact mode the slider and the input box move up to just under the
        // label, and the row becomes only as tall as that needs.
        private float CompactRow(Row row, bool compact)
        {
            // The row's sliders and inputs are moved from their stored original y, so calling this
            // with compact false puts them back. It returns the height the row ends up with.
            var rt = (RectTransform)row.root.transform;
            var slRt = (RectTransform)row.slider.transform;
            var inRt = (RectTransform)row.input.transform;
            // Captures each element's authored y on first sight. Later calls never overwrite it.
            if (!_rowY.ContainsKey(slRt)) _rowY[slRt] = slRt.anchoredPosition.y;
            if (!_rowY.ContainsKey(inRt)) _rowY[inRt] = inRt.anchoredPosition.y;

            float shift = 0, height = _rowHeight;
            if (compact && row.label)
            {
                // how far down from the row's top the label reaches
                float labelTop = (_labelTop > 0 ? _labelTop : _rowHeight * 0.5f - row.label.rectTransform.localPosition.y)
                               + (_labelBase > 0 ? _labelBase * 0.65f : row.label.rectTransform.rect.height * 0.5f);
                // the input box's top and bottom, measured down from the row's top
                float inTop = -_rowY[inRt] - inRt.rect.height * 0.5f;
                float inBot = -_rowY[inRt] + inRt.rect.height * 0.5f;

                // Shift up by the gap between the label's bottom and the input's top, less 2 units
                // of spacing and never downward. The row then shrinks to the input's new bottom
                // plus 4 units, never beyond the authored height.
                shift = Mathf.Max(0, inTop - labelTop - 2);
                height = Mathf.Min(_rowHeight, inBot - shift + 4);
            }

            slRt.anchoredPosition = new Vector2(slRt.anchoredPosition.x, _rowY[slRt] + shift);
            inRt.anchoredPosition = new Vector2(inRt.anchoredPosition.x, _rowY[inRt] + shift);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            return height;
        }

        /// <summary>
        /// The listeners check the index against the current control count because hidden rows keep
        /// their listeners when a problem has fewer controls.
        /// </summary>
        private void SetupRow(int index)
        {
            Row row = _rows[index];
            row.slider.onValueChanged.AddListener(raw =>
            {
                if (index >= _ctrls.Count) return;
                Ctrl c = _ctrls[index];
                // Snaps to the control's step, then to 6 decimals to remove float noise. Example:
                // raw 7.3 with step 0.5 gives round(14.6) = 15, so 7.5.
                double v = c.step > 0 ? Math.Round(raw / c.step) * c.step : raw;
                v = Math.Round(v, 6);
                row.slider.SetValueWithoutNotify((float)v);
                SetInput(row.input, v);
                OnValueEdited(c.key, v);
            });
            row.input.onValueChanged.AddListener(text =>
            {
                if (index >= _ctrls.Count) return;
                // Only an invariant-culture number is accepted; partial input such as "-" or "1e"
                // is ignored until it parses. The typed text itself is left alone while typing.
                if (!Double.TryParse(text, NumberStyles.Float, Inv, out double v)) return;
                Ctrl c = _ctrls[index];
                v = Math.Max(c.min, Math.Min(c.max, v));
                row.slider.SetValueWithoutNotify((float)v);
                OnValueEdited(c.key, v);
            });
            // When editing ends, the field is rewritten with the stored, clamped value, so an
            // out-of-range entry shows its clamped result.
            row.input.onEndEdit.AddListener(_ =>
            {
                if (index < _ctrls.Count) SetInput(row.input, _v[_ctrls[index].key]);
            });
        }

        /// <summary>
        /// Every value change funnels through here: it stores the value, stops any running play,
        /// hides the result, re-solves and refreshes the texts.
        /// </summary>
        private void OnValueEdited(string key, double v)
        {
            _v[key] = v;
            _playing = false;
            HideResultInstant();

            // a new resistor count rebuilds the rows and keeps the probes on existing nodes
            if (key == "N" && Current.kind == Kind.Series)
            {
                // The count is rounded and stored as a whole number. Probes beyond the last node
                // move onto it; if both land on the same node they become the last two. Example:
                // probes 3 and 4 with N dropping to 2 both become 2, so they reset to 1 and 2.
                int n = (int)Math.Round(v);
                _v["N"] = n;
                if (_probeA > n) _probeA = n;
                if (_probeB > n) _probeB = n;
                if (_probeA == _probeB) { _probeA = n - 1; _probeB = n; }
                _pick = -1;
                ApplyRows();
            }
            Refresh();
            if (_sel == key && _popInput && !_popInput.isFocused) SetInput(_popInput, _v[key]);

            // A blown fuse is restored as soon as an edit brings the steady current back within
            // the fuse rating.
            if (Current.kind == Kind.OhmI || Current.kind == Kind.OhmR)
                if (_i <= _v["F"]) _fuseOk = true;
        }

        /// <summary>
        /// Formats a value the same way for every input. Zero prints as "0", magnitudes from 0.001
        /// up to but not including 100000 print with up to four decimals, and others use exponent
        /// form, e.g. 123456 becomes "1.235e+5".
        /// </summary>
        private static void SetInput(TMP_InputField input, double v)
        {
            if (!input) return;
            // very large or very small values use exponent notation
            double a = Math.Abs(v);
            string s = a == 0 ? "0" : (a >= 0.001 && a < 1e5)
                ? v.ToString("0.####", Inv) : v.ToString("0.###e+0", Inv);
            if (input.text == s) return;
            input.SetTextWithoutNotify(s);
            input.ForceLabelUpdate();
        }

        // ================================================================
        // Solving
        // ================================================================
        private void Solve()
        {
            // Each kind reads its givens from _v and derives the rest. Time controls in minutes
            // are turned into seconds here, e.g. problem 10: 3 A for 12 min gives 720 s and Q =
            // 2160 C.
            switch (Current.kind)
            {
                case Kind.OhmI:
                    _volt = _v["V"];
                    _r = _v["R"];
                    _i = _volt / _r;
                    break;
                case Kind.OhmR:
                    _volt = _v["V"];
                    _i = _v["I"];
                    _r = _volt / _i;
                    break;
                case Kind.Charge:
                    _i = _v["I"];
                    _t = _v["t"] * 60.0;
                    _q = _i * _t;
                    break;
                case Kind.ChargeI:
                    _q = _v["Q"];
                    _t = _v["t"] * 60.0;
                    _i = _q / _t;
                    break;
                case Kind.Electron:
                    // The slider counts in units of 10⁸ electrons. Example, problem 12: 90 gives 9
                    // × 10⁹ electrons, Q = 1.44 × 10⁻⁹ C, and over 10 s I = 1.44 × 10⁻¹⁰ A.
                    _ne = _v["N"] * 1e8;
                    _t = _v["t"];
                    _q = _ne * E;
                    _i = _q / _t;
                    break;
                default:   // Kind.Series
                    int n = (int)_v["N"];
                    _res.Clear();
                    for (int a = 0; a < n; a++) _res.Add(_v["R" + (a + 1)]);
                    _rs = 0;
                    foreach (double r in _res) _rs += r;
                    _volt = _v["V"];
                    _i = _volt / _rs;
                    _drop.Clear();
                    foreach (double r in _res) _drop.Add(_i * r);
                    int a1 = Math.Min(_probeA, _probeB), a2 = Math.Max(_probeA, _probeB);
                    double sum = 0;
                    for (int a = a1; a < a2; a++) sum += _res[a];
                    _vp = _i * sum;
                    break;
            }
        }

        // Smoothstep, and the switch/ramp timing of the animations
        private static float Smooth(float x) => x <= 0 ? 0 : x >= 1 ? 1 : x * x * (3 - 2 * x);

        /// <summary>
        /// Fraction of the switch closing: 0 when open, 1 when idle, and while playing it eases
        /// from 0 to 1 over the first 12% of the run.
        /// </summary>
        private float OhmSwitch() => !_switchOn ? 0f : !_playing ? 1f : Smooth(_p / 0.12f);
        /// <summary>
        /// Voltage ramp from 12% to 85% of the run. Before the start the smoothstep clamps to 0,
        /// and after the end to 1.
        /// </summary>
        private float OhmRamp() => !_playing ? 1f : Smooth((_p - 0.12f) / 0.73f);
        /// <summary>
        /// Linear fraction of elapsed time for the conductor view, rising from 10% to 92% of the
        /// run.
        /// </summary>
        private float TimeK() => !_playing ? 1f : Mathf.Clamp01((_p - 0.1f) / 0.82f);

        // series timing: the switch first, then one voltage drop per resistor
        private float SeriesSwitch() => !_switchOn ? 0f : !_playing ? 1f : Smooth(_p / 0.15f);
        /// <summary>
        /// Drop i eases in over its own equal slice of 0.20 to 0.92. For n = 2, drop 0 runs from
        /// 0.20 to 0.56 and drop 1 from 0.56 to 0.92, the same boundaries Phase uses.
        /// </summary>
        private float SeriesDrop(int i, int n) =>
            !_playing ? 1f : Smooth((_p - (0.20f + 0.72f * i / n)) / (0.72f / n));

        // ================================================================
        // Playing
        // ================================================================
        private void StartPlay()
        {
            // Restarting play resets the electron travel and hides any result still shown from a
            // previous run.
            _playing = true;
            _playStart = Time.time;
            _flow = 0f;
            HideResultInstant();
        }

        /// <summary>
        /// Called once from Update when the fraction reaches 1. The result text is set before the
        /// panel is animated in.
        /// </summary>
        private void FinishPlay()
        {
            _playing = false;
            ResultPanelText.Show(resultPanel, resultLabel, AnswerTitle(), AnswerValue());
            PopResult();
        }

        /// <summary>
        /// Chooses the caption for the current stage of a run from _p, using the same boundaries as
        /// the timing functions, so the caption changes as each animation stage starts.
        /// </summary>
        private string Phase()
        {
            float u = _p;
            switch (Current.kind)
            {
                case Kind.OhmI:
                    if (u < 0.12f) return "সুইচ অন: বর্তনী সম্পূর্ণ হলো";
                    if (u < 0.85f) return "ব্যাটারির বিভব 0 থেকে বাড়ছে, প্রবাহও সমানুপাতে বাড়ছে";
                    return "এই বিভবে প্রবাহ স্থির";
                case Kind.OhmR:
                    if (u < 0.12f) return "সুইচ অন: বাতি জ্বলছে";
                    if (u < 0.85f) return "বিভব বাড়ছে, প্রবাহও বাড়ছে; অনুপাত V/I স্থির";
                    return "V/I = রোধ";
                case Kind.Electron:
                    if (u < 0.10f) return "প্রস্থচ্ছেদে ইলেকট্রন গোনা শুরু";
                    if (u < 0.92f) return "ইলেকট্রন গোনা হচ্ছে: চার্জ = সংখ্যা × e";
                    return "I = Q/t";
                case Kind.ChargeI:
                    if (u < 0.10f) return "প্রস্থচ্ছেদে ঘড়ি চালু";
                    if (u < 0.92f) return "চার্জ জমা হচ্ছে, সময় চলছে";
                    return "প্রতি সেকেন্ডে কত চার্জ গেল = I";
                case Kind.Charge:
                    if (u < 0.10f) return "প্রস্থচ্ছেদে ঘড়ি চালু";
                    if (u < 0.92f) return "প্রতি সেকেন্ডে I কুলম্ব চার্জ প্রস্থচ্ছেদ পার হচ্ছে";
                    return "মোট চার্জ Q = It";
                default:   // Kind.Series
                    // For the series kind, each resistor's caption holds until its drop slice
                    // ends, and after 0.92 the final caption shows.
                    int n = _res.Count;
                    if (u < 0.20f) return "সুইচ অন: সব রোধে একই প্রবাহ";
                    for (int a = 0; a < n; a++)
                        if (u < 0.20f + 0.72f * (a + 1) / n) return Nodes[a] + "" + Nodes[a + 1] + " রোধে বিভব পতন";
                    return "সব পতনের যোগফল = ব্যাটারির বিভব";
            }
        }

        // ================================================================
        // Text
        // ================================================================
        private void Refresh()
        {
            // Solve runs first because every text below reads the solved fields.
            Solve();
            if (exampleLabel) exampleLabel.text = MultiLangText.Process(Question());
            if (panelInfoTxt) panelInfoTxt.text = MultiLangText.Process(Given());
            if (eq1ExplanationTxt) eq1ExplanationTxt.text = StepsTex();
            if (eq1ResultTxt) eq1ResultTxt.text = ResultTex();
        }

        /// <summary>
        /// Formats a number for TextMeshPro. NaN and infinities show "-", and near-zero shows "0".
        /// Exponents from −2 to 4 print plainly with up to three decimals; others become a mantissa
        /// with a &lt;sup&gt; exponent.
        /// </summary>
        private static string N(double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v)) return "-";
            if (Math.Abs(v) < 1e-300) return "0";

            // keep pedagogically simple values as-is (e.g. 240 C)
            // because scientific notation makes mathematically straightforward
            // problems harder to follow.
            int raw = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            // Example: 2160 has exponent 3 and prints as "2160"; 1.44e-9 has exponent −9 and
            // becomes "1.44 × 10<sup>-9</sup>".
            if (raw >= -2 && raw <= 4) return v.ToString("0.###", Inv);
            
            double m = v / Math.Pow(10, raw);
            // When rounding to two decimals would give a mantissa of 10, the exponent moves up
            // one. Example: 9.996e6 becomes mantissa 0.9996, printed "1", with exponent 7.
            if (Math.Abs(Math.Round(m, 2)) >= 10) { raw++; m = v / Math.Pow(10, raw); }
            return m.ToString("0.##", Inv) + " × 10<sup>" + raw + "</sup>";
        }

        /// <summary>
        /// Same rules as N, but the exponent is written as TeX for TEXDraw.
        /// </summary>
        private static string T(double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v)) return "-";
            if (Math.Abs(v) < 1e-300) return "0";
            int raw = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            if (raw >= -2 && raw <= 4) return v.ToString("0.###", Inv);
            double m = v / Math.Pow(10, raw);
            if (Math.Abs(Math.Round(m, 2)) >= 10) { raw++; m = v / Math.Pow(10, raw); }
            return m.ToString("0.##", Inv) + " \\times 10^{" + raw + "}";
        }

        /// <summary>
        /// Wraps a formatted number in a TEXDraw colour command so it matches the colour of its
        /// term elsewhere.
        /// </summary>
        private static string Var(string hex, double v) =>
            "\\color{" + hex + "}{" + T(v) + "}";

        private const string Or = "\\text{or, }";

        // The two probed nodes, in order.
        private string ProbeName => Nodes[Math.Min(_probeA, _probeB)] + "" + Nodes[Math.Max(_probeA, _probeB)];

        /// <summary>
        /// The question text, chosen by problem id, so problems 10 and 11 share a kind but keep
        /// their own wording. Values come from the solved fields or straight from _v when the given
        /// is in minutes.
        /// </summary>
        private string Question()
        {
            switch (Current.id)
            {
                case "6":
                    return "কোন তারের প্রান্তদ্বয়ের বিভব পার্থক্য " + N(_volt)
                         + " V এবং রোধ " + N(_r) + " Ω হলে এর মধ্যে দিয়ে কি পরিমাণ তড়িৎ প্রবাহ চলবে?";
                case "7":
                    return "একটি বাতির ফিলামেন্টের দুই প্রান্তের বিভব পার্থক্য " + N(_volt)
                         + " V। এর মধ্য দিয়ে " + N(_i) + " A তড়িৎ প্রবাহিত হলে রোধ কত হবে?";
                case "10":
                    return "কোনো পরিবাহীর মধ্য দিয়ে " + N(_i) + " A বিদ্যুৎ প্রবাহমাত্রা "
                         + N(_v["t"]) + " minute সময় ধরে প্রবাহিত হলে, সঞ্চালিত চার্জের পরিমাণ নির্ণয় করো।";
                case "11":
                    return "কোনো ধাতব পরিবাহীর মধ্য দিয়ে " + N(_i) + " A অপরিবর্তনশীল তড়িৎ প্রবাহ চলছে, "
                         + N(_v["t"]) + " মিনিট এর যেকোনো প্রস্থচ্ছেদের মধ্য দিয়ে কী পরিমাণ চার্জ স্থানান্তরিত হবে তা নির্ণয় করো।";
                case "12":
                    return N(_t) + " সেকেন্ডে একটি তারের কোনো এক অংশের মধ্যদিয়ে "
                         + N(_v["N"]) + "×10⁸ টি ইলেকট্রন প্রবাহিত হলে তারে তড়িৎ প্রবাহমাত্রা নির্ণয় করো।";
                case "13":
                    return "একটি রোধকের মধ্যদিয়ে প্রতি " + N(_v["t"]) + " মিনিটে "
                         + N(_q) + "C চার্জ প্রবাহিত হলে এর তড়িৎ প্রবাহ কত?";
                default:   // "14"
                    // Lists every resistance in the chain, comma-separated, each with its Ω sign.
                    string rs = "";
                    for (int i = 0; i < _res.Count; i++) rs += (i > 0 ? ", " : "") + N(_res[i]) + "Ω";
                    return "চিত্রে " + rs + " রোধ শ্রেণী সমবায়ে " + N(_volt) + "V ব্যাটারির সাথে যুক্ত। "
                         + Nodes[Math.Min(_probeA, _probeB)] + " ও " + Nodes[Math.Max(_probeA, _probeB)] + " এর বিভব পার্থক্য নির্ণয় কর। [চ.বো. '১৫]";
            }
        }

        // The "এখানে" block above the working, as plain text with <sup> and <sub> tags.
        private string Given()
        {
            switch (Current.kind)
            {
                case Kind.OhmI:
                    return "এখানে,\nবিভব পার্থক্য, V = " + N(_volt) + " V\nরোধ, R = " + N(_r) + " Ω\nতড়িৎ প্রবাহ, I = ?";
                case Kind.OhmR:
                    return "এখানে,\nতড়িৎপ্রবাহ, I = " + N(_i) + " A\nবিভব পার্থক্য, V = " + N(_volt) + " V\nরোধ, R = ?";
                case Kind.Charge:
                    return "এখানে,\nতড়িৎ প্রবাহ, I = " + N(_i) + " A\nসময়, t = " + N(_v["t"]) + " min = " + N(_t) + " s\nচার্জ, Q = ?";
                case Kind.ChargeI:
                    return "এখানে,\nপ্রবাহিত চার্জ, Q = " + N(_q) + " C\nসময়, t = " + N(_v["t"]) + " min = " + N(_t) + " s\nতড়িৎ প্রবাহ, I = ?";
                case Kind.Electron:
                    return "এখানে,\nএকটি ইলেকট্রনের চার্জ, e = 1.6 × 10<sup>−19</sup> C\n"
                         + "ইলেকট্রন সংখ্যা, n = " + N(_v["N"]) + " × 10<sup>8</sup>\nসময়, t = " + N(_t) + " s\nতড়িৎ প্রবাহ, I = ?";
                default:
                    // Rₛ here is the sum from Solve, and the unknown is named by the two probed
                    // node letters.
                    return "এখানে,\nতুল্য রোধ, Rₛ = " + N(_rs) + " Ω\nতড়িৎ বিভব, V = " + N(_volt) + " V\n"
                         + "V<sub>" + ProbeName + "</sub> = ?";
            }
        }

        // Working, as TEXDraw markup.
        private string StepsTex()
        {
            switch (Current.kind)
            {
                case Kind.OhmI:
                    return "\\quad I = \\frac{V}{R} \\\\"
                         + "\\quad \\hphantom{I} = \\frac{" + Var(ColA, _volt) + "}{" + Var(ColB, _r) + "} \\\\"
                         + "\\quad \\hphantom{I} = " + T(_i) + "\\ \\text{A}";
                case Kind.OhmR:
                    return "\\quad V = IR \\\\"
                         + "\\quad \\text{or, }R = \\frac{V}{I} \\\\"
                         + "\\quad R = \\frac{" + Var(ColA, _volt) + "}{" + Var(ColB, _i) + "} \\\\"
                         + "\\quad \\hphantom{R} = " + T(_r) + "\\ \\Omega";
                case Kind.Charge:
                    return "\\quad Q = It \\\\"
                         + "\\quad \\hphantom{Q} = " + Var(ColA, _i) + "\\ \\text{A} \\times " + Var(ColB, _t) + "\\ \\text{s} \\\\"
                         + "\\quad \\hphantom{Q} = " + T(_q) + "\\ \\text{C}";
                case Kind.ChargeI:
                    return "\\quad Q = It \\\\"
                         + "\\quad \\text{or, }I = \\frac{Q}{t} \\\\"
                         + "\\quad I = \\frac{" + Var(ColA, _q) + "\\ \\text{C}}{" + Var(ColB, _t) + "\\ \\text{s}} \\\\"
                         + "\\quad \\hphantom{I} = " + T(_i) + "\\ \\text{A}";
                case Kind.Electron:
                    return "\\quad Q = ne = " + Var(ColA, _v["N"]) + " \\times 10^{8} \\times 1.6 \\times 10^{-19} \\\\"
                         + "\\quad \\hphantom{Q} = " + T(_q) + "\\ \\text{C} \\\\"
                         + "\\quad I = \\frac{Q}{t} = \\frac{" + T(_q) + "}{" + Var(ColB, _t) + "} \\\\"
                         + "\\quad \\hphantom{I} = " + T(_i) + "\\ \\text{A}";
                default:
                    // The resistors alternate between the first and second palette colours in the
                    // sum.
                    string rs = "";
                    for (int i = 0; i < _res.Count; i++)
                        rs += (i > 0 ? " + " : "") + Var(i % 2 == 0 ? ColA : ColB, _res[i]);
                    // seg lists only the resistances between the probes and gets parentheses when
                    // there is more than one, so the product reads I × (R2 + R3).
                    int a1 = Math.Min(_probeA, _probeB), a2 = Math.Max(_probeA, _probeB);
                    string seg = "";
                    for (int a = a1; a < a2; a++) seg += (a > a1 ? " + " : "") + T(_res[a]);
                    if (a2 - a1 > 1) seg = "(" + seg + ")";
                    string pn = ProbeName;
                    return "\\quad R_s = " + rs + " = " + T(_rs) + "\\ \\Omega \\\\"
                         + "\\quad I = \\frac{V}{R_s} = \\frac{" + Var(ColC, _volt) + "}{" + T(_rs) + "} = " + T(_i) + "\\ \\text{A} \\\\"
                         + "\\quad V_{" + pn + "} = IR_{" + pn + "} = " + T(_i) + " \\times " + seg + " \\\\"
                         + "\\quad \\hphantom{V_{" + pn + "}} = " + T(_vp) + "\\ \\text{V}";
            }
        }

        /// <summary>
        /// OhmI, ChargeI and Electron all answer with a current, so they share the default branch.
        /// </summary>
        private string ResultTex()
        {
            switch (Current.kind)
            {
                case Kind.OhmR:
                    return "\\quad \\therefore \\boxed{R = " + T(_r) + "\\ \\Omega}";
                case Kind.Charge:
                    return "\\quad \\therefore \\boxed{Q = " + T(_q) + "\\ \\text{C}}";
                case Kind.Series:
                    return "\\quad \\therefore \\boxed{V_{" + ProbeName + "} = " + T(_vp) + "\\ \\text{V}}";
                default:
                    return "\\quad \\therefore \\boxed{I = " + T(_i) + "\\ \\text{A}}";
            }
        }

        // Title and value for the result panel.
        private string AnswerTitle()
        {
            // Problem 10 and problem 11 share the Charge kind, so the id picks between the two
            // titles.
            switch (Current.kind)
            {
                case Kind.OhmI: return "তড়িৎ প্রবাহ";
                case Kind.OhmR: return "ফিলামেন্টের রোধ";
                case Kind.Charge: return Current.id == "10" ? "সঞ্চালিত চার্জের পরিমাণ" : "চার্জের পরিমাণ";
                case Kind.ChargeI: case Kind.Electron: return "তড়িৎ প্রবাহমাত্রা";
                default: return Nodes[Math.Min(_probeA, _probeB)] + " ও " + Nodes[Math.Max(_probeA, _probeB)] + " এর বিভব পার্থক্য";
            }
        }

        private string AnswerValue()
        {
            switch (Current.kind)
            {
                case Kind.OhmR: return N(_r) + " Ω";
                case Kind.Charge: return N(_q) + " C";
                case Kind.Series: return N(_vp) + " V";
                default: return N(_i) + " A";
            }
        }

        // ================================================================
        // Graph
        // ================================================================
        private CurrentGraph _graph;

        /// <summary>
        /// Replaces a ForceDistanceGraph found under the section: it disables it, hides its marker
        /// and any in-scene axis label template, and adds a CurrentGraph stretched over the same
        /// rectangle.
        /// </summary>
        private void SetupGraph()
        {
            // Without an existing graph nothing is built and _graph stays null, which UpdateGraph
            // checks every frame.
            var old = GetComponentInChildren<ForceDistanceGraph>(true);
            if (!old) return;
            old.enabled = false;
            if (old.markerDot) old.markerDot.gameObject.SetActive(false);
            if (old.axisLabelPrefab && old.axisLabelPrefab.scene.IsValid())
            {
                old.axisLabelPrefab.SetActive(false);
            }

            var go = new GameObject("CurrentGraph", typeof(RectTransform));
            go.layer = old.gameObject.layer;
            var rt = (RectTransform)go.transform;
            rt.SetParent(old.transform, false);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            // Placed as the second child when possible, so it draws above the first child and
            // below later ones.
            rt.SetSiblingIndex(Mathf.Min(1, old.transform.childCount - 1));

            _graph = go.AddComponent<CurrentGraph>();
            _graph.raycastTarget = false;
            _graph.marginLeft = 60;
            _graph.marginBottom = 40;
            _graph.marginTop = 30;
            _graph.marginRight = 24;
            _graph.xAxisTitle = old.xAxisTitle;
            _graph.yAxisTitle = old.yAxisTitle;
            _graph.labelPrefab = old.xAxisTitle;
            if (old.xAxisTitle)
                _graph.labelFontSize = Mathf.Max(12f, old.xAxisTitle.fontSize * 0.8f);

            // The title copy needs the old x-axis title as its template; without one the graph
            // gets no title text.
            if (!old.xAxisTitle) return;
            var title = Instantiate(old.xAxisTitle, old.transform);
            title.name = "Graph Title";
            var trt = title.rectTransform;
            trt.anchorMin = new Vector2(0, 1);
            trt.anchorMax = new Vector2(1, 1);
            trt.pivot = new Vector2(0.5f, 1);
            trt.localRotation = Quaternion.identity;
            trt.anchoredPosition = new Vector2(0, -2);
            trt.sizeDelta = new Vector2(-20, 26);
            title.alignment = TextAlignmentOptions.Center;
            title.enableAutoSizing = false;
            title.textWrappingMode = TextWrappingModes.NoWrap;
            title.fontSize = _graph.labelFontSize;
            _graph.titleText = title;
        }

        /// <summary>
        /// Sends the current state to the graph every frame, so the live point follows the same
        /// timing as the stage.
        /// </summary>
        private void UpdateGraph()
        {
            if (!_graph || !_graph.isActiveAndEnabled) return;
            switch (Current.kind)
            {
                case Kind.OhmI: case Kind.OhmR:
                {
                    // The plotted point is the ramped current and voltage, and it stays at the
                    // origin until the switch is nearly closed, the fuse is intact and the reading
                    // is within the fuse rating.
                    float sw = OhmSwitch(), ramp = OhmRamp();
                    double reading = _i * ramp;
                    bool lit = sw > 0.95f && _fuseOk && reading <= _v["F"];
                    double px = lit ? reading : 0;
                    _graph.ShowLine(new CurrentGraph.LineView
                    {
                        title = "V–I লেখচিত্র: ঢাল = V/I = R",
                        xTitle = "I (অ্যাম্পিয়ার)", yTitle = "V (ভোল্ট)",
                        xEnd = _i, yEnd = _volt,
                        xNow = px, yNow = lit ? _volt * ramp : 0,
                        xNeed = _i, yNeed = _volt,
                        slopeLabel = "R = V/I = " + N(_r) + " Ω",
                        pointLabel = lit ? "(" + N(px) + " A, " + N(_volt * ramp) + " V)" : ""
                    });
                    break;
                }
                case Kind.Series:
                {
                    int n = _res.Count;
                    bool on = SeriesSwitch() > 0.95f;
                    // Node potentials from the battery end down: pot[0] = V and each step
                    // subtracts that resistor's drop. Values under 1e-9 in magnitude snap to 0.
                    // Example: 16 V with drops 8 and 8 gives 16, 8, 0.
                    double[] pot = new double[n + 1];
                    float[] rev = new float[n];
                    pot[0] = _volt;
                    for (int i = 0; i < n; i++)
                    {
                        double e = pot[i] - _drop[i];
                        pot[i + 1] = Math.Abs(e) < 1e-9 ? 0 : e;
                        rev[i] = SeriesDrop(i, n);
                    }
                    _graph.ShowStairs(new CurrentGraph.StairView
                    {
                        title = "বর্তনী বরাবর বিভব (" + Nodes[n] + "-কে 0 V ধরে)",
                        V = _volt, potentials = pot, reveal = rev, on = on,
                        p1 = _probeA, p2 = _probeB, Vp = _vp
                    });
                    break;
                }
                default:
                {
                    // The Charge and ChargeI and Electron kinds share the Q–t line, with the live
                    // point moving along it at the conductor view's time fraction.
                    float k = TimeK();
                    bool toCoulomb = Current.kind == Kind.Charge;
                    _graph.ShowLine(new CurrentGraph.LineView
                    {
                        title = toCoulomb ? "Q–t লেখচিত্র: সরলরেখা, ঢাল = I" : "Q–t লেখচিত্র: ঢাল = Q/t = I",
                        xTitle = "t (সেকেন্ড)", yTitle = "Q (কুলম্ব)",
                        xEnd = _t, yEnd = _q,
                        xNow = _t * k, yNow = _q * k,
                        xNeed = _t, yNeed = _q,
                        slopeLabel = "I = " + N(_i) + " A (প্রতি সেকেন্ডে " + N(_i) + " C)",
                        pointLabel = "(" + N(_t * k) + " s, " + N(_q * k) + " C)"
                    });
                    break;
                }
            }
        }

        // ================================================================
        // Result popup
        // ================================================================
        private void CacheResultPanel()
        {
            // Without a result panel the popup animation is disabled: _resCg stays null and every
            // later call returns early.
            if (!resultPanel) return;
            _resRt = resultPanel.rectTransform;
            _resCg = resultPanel.GetComponent<CanvasGroup>();

            // A CanvasGroup is added when missing, so fading and click-blocking work on any panel.
            if (!_resCg) _resCg = resultPanel.gameObject.AddComponent<CanvasGroup>();

            HideResultInstant();


            // The panel stays active while hidden; its visibility is controlled by the group's
            // alpha from here on.
            if (!resultPanel.gameObject.activeSelf) resultPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// Kills any running pop tween first, so a tween cannot reopen the panel after it has been
        /// hidden.
        /// </summary>
        private void HideResultInstant()
        {
            _resSeq?.Kill();
            _resSeq = null;
            if (!_resCg) return;
            _resCg.alpha = 0;
            _resCg.blocksRaycasts = false;
            _resRt.localScale = Vector3.one * popStartScale;
        }

        /// <summary>
        /// Makes the panel clickable at once, then scales it from popStartScale to full size and
        /// fades it in over 60% of that time.
        /// </summary>
        private void PopResult()
        {
            if (!_resCg) return;
            _resSeq?.Kill();
            _resCg.alpha = 0;
            _resCg.blocksRaycasts = true;
            _resRt.localScale = Vector3.one * popStartScale;
            // SetUpdate(true) runs the tween on unscaled time, and SetLink ties it to this
            // GameObject so the tween is killed with it.
            _resSeq = DOTween.Sequence().SetUpdate(true).SetLink(gameObject)
                .Append(_resRt.DOScale(1f, popDuration).SetEase(popEase))
                .Join(DOTweenModuleUI.DOFade(_resCg, 1f, popDuration * 0.6f).SetEase(Ease.OutQuad));
        }

        // ================================================================
        // Materials and parts
        // ================================================================
        private T Own<T>(T obj) where T : UnityEngine.Object
        {
            // Records the asset for destruction in OnDestroy and returns it unchanged, so creation
            // and ownership fit in one expression.
            if (obj) _owned.Add(obj);
            return obj;
        }

        // The URP lit shader first, then the built-in Standard one, then URP unlit.
        private Material BaseMaterial()
        {
            // The first shader found becomes the shared template, cached in baseMaterial. A
            // material assigned in the inspector is used as the template instead.
            if (baseMaterial) return baseMaterial;
            Shader s = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!s) s = LabShaders.Find("Standard");
            if (!s) s = LabShaders.Find("Universal Render Pipeline/Unlit");
            return baseMaterial = Own(new Material(s));
        }

        /// <summary>
        /// Copies the template, enables instancing for the instanced sphere draws, and sets
        /// metallic and smoothness under both the URP and the built-in property names, whichever
        /// exist.
        /// </summary>
        private Material NewLit(Color c, float metal, float smooth)
        {
            var m = new Material(BaseMaterial()) { enableInstancing = true };
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smooth);
            SetColor(m, c);
            return Own(m);
        }

        // A finish keyed on its own numbers, so the same paint at a different shine
        // is a different cached material.
        private Material Solid(Color c) => Shiny(c, 0.1f, 0.55f);

        /// <summary>
        /// Cached materials are shared by every part that asks for the same colour and finish, so
        /// they must never be recoloured at run time; UniqueSolid is for parts that are.
        /// </summary>
        private Material Shiny(Color c, float metal, float smooth)
        {
            // The finish is packed into the alpha of the dictionary key. Example: metal 0.9 and
            // smoothness 0.78 on an opaque colour give a key alpha of 1 + 9 + 78 = 88.
            Color key = new Color(c.r, c.g, c.b, c.a + metal * 10 + smooth * 100);
            if (_solids.TryGetValue(key, out Material m)) return m;
            m = NewLit(c, metal, smooth);
            _solids[key] = m;
            return m;
        }

        // For anything about to be given its own colour
        private Material UniqueSolid(Color c) => NewLit(c, 0.1f, 0.55f);

        /// <summary>
        /// A lit material with its own colour times strength as emission. Strength 0 gives no glow,
        /// which the bulb filament starts with.
        /// </summary>
        private Material Glow(Color c, float strength)
        {
            Material m = NewLit(c, 0, 0.8f);
            SetEmission(m, c * strength);
            return m;
        }

        // Turns on emission without baking it into global illumination.
        private static void SetEmission(Material mat, Color c)
        {
            // Materials without an emission property are left unchanged.
            if (!mat || !mat.HasProperty("_EmissionColor")) return;
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor("_EmissionColor", c);
        }

        // Switches a URP material to transparent, with alpha or additive blending.
        private static void MakeTransparent(Material mat, bool additive)
        {
            // Sets the URP surface type to transparent and the blend mode to additive or alpha,
            // then the matching blend factors. Depth writes are turned off and the material moves
            // to the transparent queue.
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1);
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2 : 0);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", (float)(additive ? BlendMode.One : BlendMode.OneMinusSrcAlpha));
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.renderQueue = (int)RenderQueue.Transparent;
        }

        // Transparent, double-sided and smooth.
        private Material Glass(Color c, float smooth = 0.95f)
        {
            // Culling is turned off so the inside faces of tubes and bulbs also draw.
            Material m = NewLit(c, 0f, smooth);
            if (m.HasProperty("_Cull")) m.SetFloat("_Cull", (float)CullMode.Off);
            MakeTransparent(m, additive: false);
            return m;
        }

        // A soft additive glow
        private Material Halo(Color c)
        {
            // Falls back to Overlay when URP Unlit is missing, and Overlay in turn falls back to
            // Glass when Sprites/Default is missing.
            Shader s = LabShaders.Find("Universal Render Pipeline/Unlit");
            if (!s) return Overlay(c);
            var m = new Material(s) { enableInstancing = true };
            MakeTransparent(m, additive: true);
            SetColor(m, c);
            return Own(m);
        }
        // Writes both the configured colour property and _Color
        private void SetColor(Material mat, Color c)
        {
            // Writes both the configured colour property and _Color, so the same call works with
            // URP and built-in shaders.
            if (!mat) return;
            if (mat.HasProperty(_colorId)) mat.SetColor(_colorId, c);
            if (mat.HasProperty(_legacyColorId)) mat.SetColor(_legacyColorId, c);
        }

        private Material Overlay(Color c)
        {
            Shader s = LabShaders.Find("Sprites/Default");
            if (!s) return Glass(c);
            return Own(new Material(s) { color = c });
        }

        // No shadows cast or received.
        private static void Quiet(Renderer r)
        {
            r.shadowCastingMode = ShadowCastingMode.Off;
            r.receiveShadows = false;
        }

        // Opaque parts cast and receive shadows; transparent ones do neither.
        private static void Shade(Renderer r, Material mat)
        {
            // Uses the render queue set by MakeTransparent to decide, so glass and halos never
            // cast shadows.
            bool clear = mat && mat.renderQueue >= (int)RenderQueue.Transparent;
            r.shadowCastingMode = clear ? ShadowCastingMode.Off : ShadowCastingMode.On;
            r.receiveShadows = !clear;
        }

        /// <summary>
        /// Every part starts hidden and registered in _parts. It only appears in a frame where a
        /// placement helper marks it used.
        /// </summary>
        private Part AddPart(GameObject go)
        {
            var p = new Part { go = go };
            _parts.Add(p);
            go.SetActive(false);
            return p;
        }

        /// <summary>
        /// A Unity primitive parented to the stage with its collider removed at once; clicks are
        /// found by plane intersection in HandleClick, not by physics.
        /// </summary>
        private Part Prim(PrimitiveType type, string partName, Material mat)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            go.name = partName;
            DestroyImmediate(go.GetComponent<Collider>());
            go.transform.SetParent(_stage, false);
            MeshRenderer mr = go.GetComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            Shade(mr, mat);
            return AddPart(go);
        }

        /// <summary>
        /// A part for a generated mesh, shaded by the same rule as primitives.
        /// </summary>
        private Part MeshPartOf(string partName, Mesh mesh, Material mat)
        {
            GameObject go = new GameObject(partName);
            go.transform.SetParent(_stage, false);
            var mf = go.AddComponent<MeshFilter>();
            mf.sharedMesh = mesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            Shade(mr, mat);
            return AddPart(go);
        }

        /// <summary>
        /// A latitude-longitude sphere with diameter 1, matching the unit sphere primitive, so a
        /// radius r is drawn at scale 2r. It has (lat + 1) × (lon + 1) vertices.
        /// </summary>
        private static Mesh SphereMesh(int lon, int lat)
        {
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();
            for (int i = 0; i <= lat; i++)
            {
                float theta = Mathf.PI * i / lat;
                for (int j = 0; j <= lon; j++)
                {
                    float phi = Mathf.PI * 2 * j / lon;
                    verts.Add(new Vector3(
                        Mathf.Sin(theta) * Mathf.Cos(phi),
                        Mathf.Cos(theta),
                        Mathf.Sin(theta) * Mathf.Sin(phi)) * 0.5f);
                }
            }
            for (int i = 0; i < lat; i++)
                for (int j = 0; j < lon; j++)
                {
                    // a is a vertex on ring i and b the vertex below it on ring i + 1; each grid
                    // cell becomes two triangles.
                    int a = i * (lon + 1) + j, b = a + lon + 1;
                    tris.Add(a); tris.Add(a + 1); tris.Add(b);
                    tris.Add(b); tris.Add(a + 1); tris.Add(b + 1);
                }
            Mesh m = new Mesh { name = "OhmBall" };
            m.SetVertices(verts);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// The sphere mesh is built once and shared by every Dots set. Instancing is switched on
        /// for both the body material and the halo material, since both are drawn with
        /// RenderMeshInstanced.
        /// </summary>
        private Dots MakeDots(string dotsName, int count, Material mat, Material halo = null, float haloScale = 1.8f)
        {
            // Only the body material gets instancing enabled here; the halo materials come from
            // Halo, which enables it itself.
            if (!_ball) _ball = Own(SphereMesh(14, 9));
            mat.enableInstancing = true;
            return new Dots
            {
                mat = mat,
                halo = halo,
                haloScale = haloScale,
                count = count,
                spots = new Vector4[count],
                matrices = new Matrix4x4[count],
                haloMatrices = halo ? new Matrix4x4[count] : null
            };
        }

        /// <summary>
        /// Writes centre and radius into one slot. A radius of 0 hides the slot in the next draw.
        /// </summary>
        private static void SetDot(Dots dots, int i, Vector3 c, float r) => dots.spots[i] = new Vector4(c.x, c.y, c.z, r);

        /// <summary>
        /// Packs the visible slots to the front of the matrix arrays in the stage's world
        /// transform, then draws them in one instanced call, plus one more for halos. It must be
        /// called each frame the spheres should show.
        /// </summary>
        private void ShowDots(Dots dots)
        {
            Matrix4x4 stage = _stage.localToWorldMatrix;
            int n = 0;
            for (int i = 0; i < dots.count; i++)
            {
                Vector4 s = dots.spots[i];
                if (s.w <= 0) continue;   // an unused slot is recorded as no radius
                Vector3 c = new Vector3(s.x, s.y, s.z);
                // The mesh has diameter 1, so scaling by twice the radius gives the requested
                // size.
                dots.matrices[n] = stage * Matrix4x4.TRS(c, Quaternion.identity, Vector3.one * (s.w * 2));
                if (dots.halo) dots.haloMatrices[n] =
                    stage * Matrix4x4.TRS(c, Quaternion.identity, Vector3.one * (s.w * 2 * dots.haloScale));
                n++;
            }
            if (n == 0) return;
            // A fixed 60-unit box around the stage serves as the culling bounds for the whole set.
            var bounds = new Bounds(_stage.position, Vector3.one * 60);
            var rp = new RenderParams(dots.mat)
            {
                layer = gameObject.layer,
                shadowCastingMode = ShadowCastingMode.Off,
                receiveShadows = false,
                worldBounds = bounds
            };
            Graphics.RenderMeshInstanced(rp, _ball, 0, dots.matrices, n);
            if (!dots.halo) return;
            var rp2 = new RenderParams(dots.halo)
            {
                layer = gameObject.layer,
                shadowCastingMode = ShadowCastingMode.Off,
                receiveShadows = false,
                worldBounds = bounds
            };
            Graphics.RenderMeshInstanced(rp2, _ball, 0, dots.haloMatrices, n);
        }

        /// <summary>
        /// A 16-sided cone of height 1 and base radius 0.5, centred on the origin. Vertex 0 is the
        /// apex and vertex 1 is the centre of the base.
        /// </summary>
        private static Mesh ConeMesh()
        {
            // Unity's cylinder primitive is 2 units tall, so Seg halves the length for its y
            // scale; this cone is 1 unit tall and is scaled directly.
            List<Vector3> verts = new List<Vector3> { new Vector3(0, 0.5f, 0), new Vector3(0, -0.5f, 0) };
            List<int> tris = new List<int>();
            for (int i = 0; i < 16; i++)
            {
                float a = i * Mathf.PI * 2 / 16;
                verts.Add(new Vector3(Mathf.Cos(a) * 0.5f, -0.5f, Mathf.Sin(a) * 0.5f));
            }
            for (int i = 0; i < 16; i++)
            {
                int a = 2 + i, b = 2 + (i + 1) % 16;
                tris.Add(0); tris.Add(b); tris.Add(a);
                tris.Add(1); tris.Add(a); tris.Add(b);
            }
            Mesh m = new Mesh { name = "OhmCone" };
            m.SetVertices(verts);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// A ring in the XZ plane. radius is the distance from the centre to the middle of the
        /// tube, and tube is the tube's own radius. Segments wrap round with modulo, so the last
        /// ring joins the first.
        /// </summary>
        private static Mesh TorusMesh(float radius, float tube, int segments, int sides)
        {
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();
            for (int i = 0; i < segments; i++)
            {
                float u = i * Mathf.PI * 2 / segments;
                Vector3 dir = new Vector3(Mathf.Cos(u), 0, Mathf.Sin(u));
                for (int j = 0; j < sides; j++)
                {
                    float v = j * Mathf.PI * 2 / sides;
                    // Each vertex is pushed out from the ring's centre line by tube × cos(v) and
                    // up by tube × sin(v).
                    verts.Add(dir * (radius + tube * Mathf.Cos(v)) + Vector3.up * (tube * Mathf.Sin(v)));
                }
            }
            for (int i = 0; i < segments; i++)
            {
                int i2 = (i + 1) % segments;
                for (int j = 0; j < sides; j++)
                {
                    int j2 = (j + 1) % sides;
                    int a = i * sides + j, b = i2 * sides + j, c = i2 * sides + j2, d = i * sides + j2;
                    tris.Add(a); tris.Add(c); tris.Add(b);
                    tris.Add(a); tris.Add(d); tris.Add(c);
                }
            }
            Mesh m = new Mesh { name = "OhmRing" };
            m.SetVertices(verts);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// A flat fan of radius 0.5 in the XZ plane. Scaled by 1.8 it fills the 0.9-radius tube,
        /// matching the rims.
        /// </summary>
        private static Mesh DiscMesh(int segments)
        {
            List<Vector3> verts = new List<Vector3> { Vector3.zero };
            List<int> tris = new List<int>();
            for (int i = 0; i < segments; i++)
            {
                float a = i * Mathf.PI * 2 / segments;
                verts.Add(new Vector3(Mathf.Cos(a) * 0.5f, 0, Mathf.Sin(a) * 0.5f));
            }
            for (int i = 0; i < segments; i++)
            {
                tris.Add(0); tris.Add(1 + i); tris.Add(1 + (i + 1) % segments);
            }
            Mesh m = new Mesh { name = "OhmDisc" };
            m.SetVertices(verts);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        // The dial spans 1.8 radians, centred on the face's forward direction.
        private static Vector3 DialDir(float frac)
        {
            // Converts a fraction of full scale to a direction on the dial face: 0 gives the left
            // end, at 0.9 rad, and 1 gives the right end, at −0.9 rad. PlaceMeter's needle
            // rotation uses the same angle.
            float a = 0.9f - 1.8f * frac;
            return new Vector3(-Mathf.Sin(a), 0, Mathf.Cos(a));
        }

        /// <summary>
        /// A flat quad from radius r0 to r1 along dir, width wide, with triangles on both sides.
        /// </summary>
        private static void TickQuad(List<Vector3> verts, List<int> tris, Vector3 dir, float r0, float r1, float width)
        {
            // Perpendicular to dir in the XZ plane, half the width long.
            Vector3 side = new Vector3(dir.z, 0, -dir.x) * (width * 0.5f);
            int b = verts.Count;
            verts.Add(dir * r0 - side); verts.Add(dir * r0 + side);
            verts.Add(dir * r1 + side); verts.Add(dir * r1 - side);
            tris.Add(b); tris.Add(b + 1); tris.Add(b + 2);
            tris.Add(b); tris.Add(b + 2); tris.Add(b + 3);
            // and the back, so it shows from below too
            tris.Add(b); tris.Add(b + 2); tris.Add(b + 1);
            tris.Add(b); tris.Add(b + 3); tris.Add(b + 2);
        }

        // Ticks lie flat on the face, with every normal pointing up.
        private static Mesh TickMesh(bool dial)
        {
            // The dial version has 21 ticks, with longer and wider majors at 0, 5, 10, 15 and 20.
            // The clock version has 60, with a major every fifth.
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();

            if (dial)
                for (int i = 0; i <= 20; i++)
                {
                    bool major = i % 5 == 0;
                    TickQuad(verts, tris, DialDir(i / 20f), major ? 0.15f : 0.18f, 0.215f, major ? 0.012f : 0.007f);
                }
            else
                for (int j = 0; j < 60; j++)
                {
                    bool major = j % 5 == 0;
                    float a = j * Mathf.PI * 2 / 60;
                    TickQuad(verts, tris, new Vector3(Mathf.Sin(a), 0, Mathf.Cos(a)), major ? 0.36f : 0.415f, 0.46f, major ? 0.022f : 0.01f);
                }

            Mesh m = new Mesh { name = dial ? "OhmDialTicks" : "OhmClockTicks" };
            m.SetVertices(verts);
            m.SetTriangles(tris, 0);
            var norms = new Vector3[verts.Count];
            for (int k = 0; k < norms.Length; k++) norms[k] = Vector3.up;
            m.normals = norms;
            m.RecalculateBounds();
            return m;
        }

        // Flat text lying on a dial or the clock face.
        private Part FaceText(string textName, float size)
        {
            // A world-space TextMeshPro part with empty text. PlaceFaceText later fills and
            // orients it.
            var go = new GameObject(textName);
            go.transform.SetParent(_stage, false);
            var tmp = go.AddComponent<TextMeshPro>();
            tmp.fontSize = size;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.color = new Color32(26, 38, 58, 255);
            tmp.fontStyle = FontStyles.Bold;
            tmp.rectTransform.sizeDelta = new Vector2(0.5f, 0.15f);
            tmp.text = string.Empty;
            return AddPart(go);
        }

        // ================================================================
        // Stage
        // ================================================================
        private Mesh _ball, _dialTicks, _clockTicks;

        // ================================================================
        // Stage building
        // ----------------------------------------------------------------
        // Every part is built once here and afterwards only placed and
        // shown. Parts not placed in a frame are hidden at its end.
        // ================================================================
        private static Vector3 L(float x, float y, float z) => new Vector3(x, y, -z);

        private void BuildStage()
        {
            // The stage is parented to a TargetPoint descendant when one exists, otherwise to this
            // object. PlaceStage then sets its rotation, scale and position relative to that
            // parent every frame.
            _stage = new GameObject("OhmLab_Auto").transform;
            var target = FindDeep("TargetPoint");
            _stage.SetParent(target ? target : transform, false);
            // The point in the parent's space that PlaceStage keeps each view's pivot on.
            _look = Vector3.up * 1.42f;

            _cone = Own(ConeMesh());
            // _torus, radius 0.5, is for the conductor rims and the clock rim. _thinTorus, radius
            // 0.25, is for the meter faces' 0.24 radius.
            _torus = Own(TorusMesh(0.5f, 0.025f, 48, 8));
            _thinTorus = Own(TorusMesh(0.25f, 0.035f, 32, 8));

            // One shared copper material for wires, joints and battery legs.
            var wireMat = Shiny(new Color32(232, 154, 92, 255), 0.9f, 0.78f);
            for (int i = 0; i < _wires.Length; i++)
                _wires[i] = Prim(PrimitiveType.Cylinder, "Wire" + i, wireMat);
            for (int i = 0; i < _joints.Length; i++)
                _joints[i] = Prim(PrimitiveType.Sphere, "Joint" + i, wireMat);

            _batBody = Prim(PrimitiveType.Cylinder, "BatteryBody", Shiny(new Color32(43, 58, 85, 255), 0.7f, 0.7f));
            _batBand = Prim(PrimitiveType.Cylinder, "BatteryBand", Shiny(Pos, 0.4f, 0.7f));
            _batNub = Prim(PrimitiveType.Cylinder, "BatteryNub", Shiny(Ink, 1f, 0.85f));
            _batLegA = Prim(PrimitiveType.Cylinder, "BatteryLegA", wireMat);
            _batLegB = Prim(PrimitiveType.Cylinder, "BatteryLegB", wireMat);

            var post = Shiny(new Color32(201, 212, 227, 255), 1f, 0.8f);
            _swBase = Prim(PrimitiveType.Cube, "SwitchBase", Solid(new Color32(29, 44, 69, 255)));
            _swPostA = Prim(PrimitiveType.Cylinder, "SwitchPostA", post);
            _swPostB = Prim(PrimitiveType.Cylinder, "SwitchPostB", post);
            _lever = Prim(PrimitiveType.Cylinder, "SwitchLever", Shiny(Ink, 1f, 0.85f));
            _knobMat = UniqueSolid(Field);
            _knob = Prim(PrimitiveType.Sphere, "SwitchKnob", _knobMat);

            _fuseGlass = Prim(PrimitiveType.Cylinder, "FuseGlass",
                Glass(new Color(0.81f, 0.91f, 1f, 0.3f), 0.95f));
            _fuseCapA = Prim(PrimitiveType.Cylinder, "FuseCapA", post);
            _fuseCapB = Prim(PrimitiveType.Cylinder, "FuseCapB", post);
            _fuseWire = Prim(PrimitiveType.Cylinder, "FuseWire", Glow(Force, 0.8f));
            var brokenMat = Solid(new Color32(51, 51, 51, 255));
            _fuseBrokenA = Prim(PrimitiveType.Cylinder, "FuseBrokenA", brokenMat);
            _fuseBrokenB = Prim(PrimitiveType.Cylinder, "FuseBrokenB", brokenMat);
            // Eight spark spheres, placed only while the fuse is blown.
            _sparks = MakeDots("FuseSparks", 8, Glow(new Color32(255, 122, 80, 255), 2.5f),
                Halo(new Color(1f, 0.48f, 0.31f, 0.35f)), 1.8f);

            // Four resistors are prebuilt, enough for the largest series chain; the Ohm view uses
            // only the first.
            for (int i = 0; i < _resistors.Length; i++) _resistors[i] = MakeResistor(i);

            _bulbSock = Prim(PrimitiveType.Cylinder, "BulbSocket", post);
            _glassMat = Glass(new Color(1f, 0.95f, 0.76f, 0.35f));
            _bulbGlass = Prim(PrimitiveType.Sphere, "BulbGlass", _glassMat);
            _haloMat = Halo(new Color(1f, 0.84f, 0.43f, 0.0f));
            _bulbHalo = Prim(PrimitiveType.Sphere, "BulbHalo", _haloMat);
            _filamentMat = Glow(new Color32(138, 138, 138, 255), 0);

            for (int i = 0; i < _filament.Length; i++)
                _filament[i] = Prim(PrimitiveType.Cylinder, "Filament" + i, _filamentMat);

            // Each meter has its own parts and label: the ammeter is shared by both circuit views,
            // one voltmeter serves the Ohm view and one the series view.
            _amm = MakeMeter("Ammeter", Field, "A");
            _vm = MakeMeter("Voltmeter", Force, "V");
            _vmS = MakeMeter("SeriesVoltmeter", Purple, "V");

            // Leads 0 to 3 belong to the Ohm voltmeter and take its colour; leads 4 to 7 belong to
            // the series voltmeter.
            for (int i = 0; i < _leads.Length; i++)
                _leads[i] = Prim(PrimitiveType.Cylinder, "Lead" + i, Shiny(i < 4 ? Force : Purple, 0.2f, 0.7f));

            // Node posts and tops each get their own material because StageSeries recolours them
            // one by one.
            for (int i = 0; i < 5; i++)
            {
                _nodePosts[i] = Prim(PrimitiveType.Cylinder, "NodePost" + i, UniqueSolid(Ink));
                _nodeTops[i] = Prim(PrimitiveType.Sphere, "NodeTop" + i, UniqueSolid(Ink));
            }

            // 26 slots, more than the 22 or 24 that FlowElectrons fills, so the extra slots are
            // hidden with radius 0.
            _electrons = MakeDots("Electrons", 26, Glow(ElectronGlow, glowStrength),
                Halo(new Color(0f, 0.9f, 1f, 0.28f)), 1.8f);
            _curShaft = Prim(PrimitiveType.Cylinder, "CurrentArrow", Glow(Cur, 0.35f));
            _curHead = MeshPartOf("CurrentArrowHead", _cone, Glow(Cur, 0.35f));
            _eShaft = Prim(PrimitiveType.Cylinder, "ElectronArrow", Glow(Elec, 0.35f));
            _eHead = MeshPartOf("ElectronArrowHead", _cone, Glow(Elec, 0.35f));

            // the conductor view: a glass tube with rims and a marked cross-section
            _tube = Prim(PrimitiveType.Cylinder, "Conductor", Glass(new Color(0.9f, 0.6f, 0.35f, 0.16f)));
            var rim = Shiny(new Color32(233, 168, 122, 255), 1f, 0.85f);
            _rimA = MeshPartOf("ConductorRimA", _torus, rim);
            _rimB = MeshPartOf("ConductorRimB", _torus, rim);
            _xsRing = MeshPartOf("CrossSection", _torus, Glow(Force, 0.9f));
            _discMat = Halo(new Color(1f, 0.78f, 0.34f, 0.12f));
            _xsDisc = MeshPartOf("CrossSectionDisc", Own(DiscMesh(48)), _discMat);

            // No halo array is allocated for the ions, since they pass no halo material.
            _ions = MakeDots("Ions", 90, Shiny(new Color32(255, 143, 122, 255), 0.5f, 0.85f), null); // lattice ions, small

            _condElectrons = MakeDots("ConductionElectrons", 60, Glow(ElectronGlow, glowStrength),
                Halo(new Color(0f, 0.9f, 1f, 0.22f)));
            _condNear = MakeDots("CrossingElectrons", 60, Glow(Color.white, glowStrength),
                Halo(new Color(1f, 0.95f, 0.6f, 0.4f)), haloScale: 2.2f);
            // Fixed scatter of conduction electrons over the tube's cross-section. The
            // golden-angle step and the square-root radius spread them fairly evenly, and every
            // radius stays under 0.75, inside the 0.9 tube.
            _condSpots = new Vector2[60];
            _condJitter = new float[60];
            for (int i = 0; i < 60; i++)
            {
                // spot.x is the height, around the tube axis at y = 1, and spot.y is the stage z.
                // The jitter below staggers each electron by up to 0.02 of the tube length.
                float a = i * 2.399f % (Mathf.PI * 2), rr = 0.75f * Mathf.Sqrt((i * 0.618f) % 1f);
                _condSpots[i] = new Vector2(1.0f + Mathf.Sin(a) * rr, Mathf.Cos(a) * rr);
                _condJitter[i] = (i * 37 % 11) / 11f * 0.02f;
            }

            // 90 ions form 15 columns along the tube, 0.6 apart from x = −4.2, on six rings around
            // the axis. Every odd-numbered ion sits closer in, at 40% of the radius.
            for (int i = 0; i < 90; i++)
            {
                int col = i % 15, tier = (i / 15) % 6;
                float a = tier * Mathf.PI * 2 / 6, spread = (i % 2 == 1) ? 0.4f : 1f;
                SetDot(_ions, i, L(-4.2f + col * 0.6f, 1f + Mathf.Sin(a) * 0.5f * spread,
                    Mathf.Cos(a) * 0.5f * spread), 0.06f);
            }

            _clockFace = Prim(PrimitiveType.Cylinder, "ClockFace", Shiny(new Color32(242, 245, 250, 255), 0f, 0.9f));
            _clockRim = MeshPartOf("ClockRim", _torus, Shiny(Field, 0.9f, 0.85f));
            var hand = Solid(new Color32(14, 26, 46, 255));
            _clockHand = Prim(PrimitiveType.Cube, "ClockHand", hand);
            _clockTicks = Own(TickMesh(false));
            _clockTickPart = MeshPartOf("ClockTicks", _clockTicks, Solid(new Color32(26, 38, 58, 255)));

            // Four numbers, for the quarter marks of the clock face.
            _clockNums = new Part[4];
            for (int i = 0; i < 4; i++) _clockNums[i] = FaceText("ClockNumber" + i, 0.9f);

            if (!worldLabelFont && exampleLabel) worldLabelFont = exampleLabel.font;

            // Room for 40 labels to start with; GetLabel doubles the array when it fills. Setting
            // _stageReady lets Update start placing the stage.
            _labels = new StageLabel[40];
            _stageReady = true;
        }

        /// <summary>
        /// The circuit views rotate about a point near the middle of the loop, and the conductor
        /// view about the tube's axis. The pivot is kept on _look at any tilt, yaw or scale.
        /// </summary>
        private void PlaceStage(bool circuit)
        {
            _circuitView = circuit;

            // the circuit views and the conductor view each have their own tilt
            float tilt = circuit ? -40.6f : -26f;

            // stage-local point that is kept at the look point
            Vector3 pivot = circuit ? L(0f, 0f, -0.7f) : L(0f, 0.8f, 0f);

            // The conductor view turns 1.3 times the configured yaw. The slow sine sway has a
            // period of about 18 seconds.
            float yaw = (circuit ? stageYaw : stageYaw * 1.3f)
                      + idleSway * Mathf.Sin(Time.time * 0.35f);

            var rot = Quaternion.Euler(tilt, yaw, 0f);
            _stage.localRotation = rot;
            _stage.localScale = Vector3.one * stageScale;
            // Puts the rotated, scaled pivot exactly at _look.
            _stage.localPosition = _look - rot * pivot * stageScale;
        }

        // ---------- pool helpers ----------
        private static Transform Use(Part part)
        {
            // Every placement helper calls this, so anything placed in a frame is marked used and
            // survives that frame's hide sweep in ApplyStage.
            part.used = true;
            if (!part.go.activeSelf) part.go.SetActive(true);
            return part.go.transform;
        }

        private static void Seg(Part part, Vector3 a, Vector3 b, float radius)
        {
            // Lays a unit cylinder primitive between two stage points.
            var t = Use(part);
            Vector3 d = b - a;
            float len = d.magnitude;
            t.localPosition = (a + b) * 0.5f;
            t.localRotation = len > 1e-5f ? Quaternion.FromToRotation(Vector3.up, d / len) : Quaternion.identity;
            // The cylinder primitive is 2 units tall, so half the length is the y scale. A tiny
            // minimum keeps zero-length segments from having a zero scale.
            t.localScale = new Vector3(radius * 2, Mathf.Max(len * 0.5f, 0.0005f), radius * 2);
        }

        private static void Box(Part part, Vector3 centre, Vector3 size, Quaternion rot)
        {
            var t = Use(part);
            t.localPosition = centre;
            t.localRotation = rot;
            t.localScale = size;
        }

        /// <summary>
        /// The sphere primitive has diameter 1, so the scale is twice the radius.
        /// </summary>
        private static void Ball(Part part, Vector3 centre, float radius)
        {
            var t = Use(part);
            t.localPosition = centre;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one * radius * 2f;
        }

        // Uniform scale, for the ring and disc meshes.
        private static void Ring(Part part, Vector3 centre, float scale, Quaternion rot)
        {
            // Ring and disc meshes are built at their final proportions, so they only take a
            // uniform scale.
            var t = Use(part);
            t.localPosition = centre;
            t.localRotation = rot;
            t.localScale = Vector3.one * scale;
        }

        private void Arrow(Part shaft, Part head, Vector3 a, Vector3 b)
        {
            // Arrows shorter than 0.05 are not drawn, and nothing is marked used, so the sweep
            // hides them.
            Vector3 d = b - a;
            float len = d.magnitude;
            if (len < 0.05f) return;
            Vector3 dir = d / len;
            // The shaft stops 0.32 short of the tip. The 0.32-tall cone is centred 0.16 past the
            // shaft end, so its apex lands on b.
            float el = Mathf.Max(0.01f, len - 0.32f);
            Seg(shaft, a, a + dir * el, 0.045f);
            var t = Use(head);
            t.localPosition = a + dir * (el + 0.16f);
            t.localRotation = Quaternion.FromToRotation(Vector3.up, dir);
            t.localScale = new Vector3(0.26f, 0.32f, 0.26f);
        }

        // An analogue meter. The ticks are a mesh on the face (TickMesh), the needle
        // pivots about the face's centre so it stays on it at every angle, and the
        // two end values and the unit are their own text, laid on the dial.
        private void PlaceMeter(Meter m, float x, float z, double read, double max)
        {
            // The case sits on the floor with its top at 0.5, the face cylinder stands from 0.5 to
            // 0.54, and the ring lies on top of the face.
            Box(m.body, L(x, 0.25f, z), new Vector3(0.9f, 0.5f, 0.62f), Quaternion.identity);
            // the face is a short upright cylinder on top of the case
            Seg(m.face, L(x, 0.5f, z), L(x, 0.54f, z), 0.24f);
            Ring(m.ring, L(x, 0.54f, z), 1f, Quaternion.identity);

            // The needle's fraction of full scale is clamped to 0 to 1, and a non-positive maximum
            // leaves it at 0.
            float f = max > 0 ? Mathf.Clamp01((float)(read / max)) : 0f;
            float a = Mathf.Rad2Deg * (0.9f - 1.8f * f); // degrees about Y
            Transform t = Use(m.needle);
            // Rotating forward by −a about Y points the needle along DialDir for the same
            // fraction, so it lines up with the tick marks.
            Quaternion rot = Quaternion.Euler(0, -a, 0);
            t.localRotation = rot;
            // The 0.2-long needle is pushed half its length along its own direction, so one end
            // sits on the pivot.
            t.localPosition = L(x, 0.56f, z) + rot * new Vector3(0, 0, 0.1f);
            t.localScale = new Vector3(0.02f, 0.02f, 0.2f);

            // Meters built without ticks stop here, with no dial texts.
            if (m.ticks == null) return;
            Vector3 face = L(x, 0.543f, z);
            Transform tk = Use(m.ticks);
            tk.localPosition = face;
            tk.localRotation = Quaternion.identity;
            tk.localScale = Vector3.one;

            // unit below the pivot; end values at the ends of the arc
            PlaceFaceText(m.unitText, face + new Vector3(0, 0.001f, -0.1f), m.unit);
            PlaceFaceText(m.lowText, face + DialDir(0f) * 0.115f + new Vector3(0, 0.001f, 0f), "0");
            // The full-scale value is printed with no decimals from 10 up and one decimal below
            // that, e.g. 10 gives "10" and 2.5 gives "2.5".
            PlaceFaceText(m.highText, face + DialDir(1f) * 0.115f + new Vector3(0, 0.001f, 0f), Short(max));
        }

        /// <summary>
        /// Turned 90° about X so the text lies flat on the face. The mesh is reassigned only when
        /// the string changes.
        /// </summary>
        private static void PlaceFaceText(Part part, Vector3 local, string text)
        {
            var t = Use(part);
            t.localPosition = local;
            t.localRotation = Quaternion.Euler(90, 0, 0); // lies flat on the face
            t.localScale = Vector3.one;
            var tmp = part.go.GetComponent<TextMeshPro>();
            if (tmp.text != text) tmp.text = text;
        }

        private static string Short(double v) =>
            v.ToString(v >= 10 ? "0" : "0.#", Inv);

        // A meter with a tick mesh, a unit and end values on its dial.
        private Meter MakeMeter(string meterName, Color ring, string unit)
        {
            // one tick mesh shared by every dial
            if (!_dialTicks) _dialTicks = Own(TickMesh(dial: true));
            // Builds the plain meter first, then adds the shared tick mesh and the three face
            // texts.
            var m = MakeMeter(meterName, ring);
            m.unit = unit;
            m.ticks = MeshPartOf(meterName + "Ticks", _dialTicks, Solid(new Color32(26, 38, 58, 255)));
            m.unitText = FaceText(meterName + "Unit", 0.9f);
            m.lowText = FaceText(meterName + "Low", 0.55f);
            m.highText = FaceText(meterName + "High", 0.55f);
            return m;
        }

        // Case, face, coloured ring and needle.
        private Meter MakeMeter(string meterName, Color ring)
        {
            // Each meter's ring material comes from Shiny, so meters that share a colour share the
            // ring material.
            var m = new Meter
            {
                body = Prim(PrimitiveType.Cube, meterName + "Body", Shiny(new Color32(26, 38, 58, 255), 0.6f, 0.75f)),
                face = Prim(PrimitiveType.Cylinder, meterName + "Face", Shiny(new Color32(242, 245, 250, 255), 0f, 0.9f)),
                ringMat = Shiny(ring, 0.8f, 0.8f),
                needle = Prim(PrimitiveType.Cube, meterName + "Needle", Solid(new Color32(255, 59, 59, 255)))
            };
            m.ring = MeshPartOf(meterName + "Ring", _thinTorus, m.ringMat);
            return m;
        }

        // A resistor built like the real part: a cylinder body, two end caps
        // and four colour bands, whose colours follow the resistance.
        private Resistor MakeResistor(int index)
        {
            // One material for body and caps, owned by this resistor alone, so its highlight does
            // not reach the others.
            Material m = NewLit(new Color32(217, 195, 154, 255), 0f, 0.45f);
            var r = new Resistor
            {
                body = Prim(PrimitiveType.Cylinder, "Resistor" + index, m),
                endA = Prim(PrimitiveType.Sphere, "ResistorEndA" + index, m),
                endB = Prim(PrimitiveType.Sphere, "ResistorEndB" + index, m),
                bands = new Part[4],
                mat = m
            };
            for (int i = 0; i < 4; i++)
                r.bands[i] = Prim(PrimitiveType.Cylinder, "Band" + index + "_" + i, UniqueSolid(Color.black));
            return r;
        }

        /// <summary>
        /// The digit is clamped to 0 to 9, so larger multipliers show as white.
        /// </summary>
        private Color BandColor(int index) => BandColors[Mathf.Clamp(index, 0, 9)];

        /// <summary>
        /// Lays the resistor between two node positions, glows it when its value is selected in the
        /// popup, and colours four bands from the resistance.
        /// </summary>
        private void PlaceResistor(Resistor r, float x1, float x2, double ohms, bool selected)
        {
            // Emission is set on every call, so deselecting clears the highlight on the next
            // frame.
            SetEmission(r.mat, selected ? new Color(0.3f, 0.3f, 0.3f) : Color.black);

            // the body's length follows the gap between the two nodes, capped
            float depth = Mathf.Min(1.25f, (x2 - x1) * 0.62f);
            // Body length is 62% of the gap between the nodes, capped at 1.25. Example: four
            // resistors are 2 apart and get 1.24; two resistors, or the Ohm view's 2.3 gap, get
            // the cap.
            float c = (x1 + x2) * 0.5f;
            Seg(r.body, L(c - depth / 2, YW, ZT), L(c + depth / 2, YW, ZT), 0.21f);

            Vector3 end = new Vector3(0.253f, 0.46f, 0.46f);
            Box(r.endA, L(c - depth / 2, YW, ZT), end, Quaternion.identity);
            Box(r.endB, L(c + depth / 2, YW, ZT), end, Quaternion.identity);
            // bands: two digits, multiplier, gold tolerance
            int exp = (int)Math.Floor(Math.Log10(Math.Max(ohms, 1e-6))) - 1;
            // The value is split into two significant digits and a power of ten. Example: 10 Ω
            // gives 10 and 0, so the bands are brown, black, black, gold; 0.5 Ω gives 50 and −2,
            // so green, black, silver, gold.
            int mant = (int)Math.Round(ohms / Math.Pow(10, exp));
            // Rounding can reach three digits. Example: 9.96 Ω gives 99.6, which rounds to 100, so
            // this becomes 10 with the exponent raised to 0.
            if (mant >= 100) { mant = (int)Math.Round(mant / 10.0); exp++; }
            Color[] c4 =
            {
                BandColor(mant / 10),
                BandColor(mant % 10),
                exp >= 0 ? BandColor(Mathf.Min(9, exp)) : (exp == -1 ? Gold : Silver),
                Gold
            };
            // Positions as fractions of body length: three bands grouped on one side and the
            // tolerance band alone on the other.
            float[] offs = { -0.3f, -0.15f, 0f, 0.3f };
            for (int i = 0; i < 4; i++)
            {
                float bx = c + offs[i] * depth;
                Seg(r.bands[i], L(bx - 0.035f, YW, ZT), L(bx + 0.035f, YW, ZT), 0.218f);
                SetColor(r.bands[i].go.GetComponent<MeshRenderer>().sharedMaterial, c4[i]);
            }
        }

        /// <summary>
        /// Draws the base, two posts and a lever hinged on the left post. The lever lies flat onto
        /// the right post when closed and lifts 0.75 rad when open. The knob turns red when open.
        /// </summary>
        private void PlaceSwitch(float sx)
        {
            Box(_swBase, L(sx, 0.04f, ZB), new Vector3(0.95f, 0.08f, 0.42f), Quaternion.identity);
            Seg(_swPostA, L(sx - 0.3f, 0.05f, ZB), L(sx - 0.3f, 0.25f, ZB), 0.07f);
            Seg(_swPostB, L(sx + 0.3f, 0.05f, ZB), L(sx + 0.3f, 0.25f, ZB), 0.07f);

            float a = _switchOn ? 0f : 0.75f;
            var pivot = L(sx - 0.3f, 0.23f, ZB);
            var tip = pivot + new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0) * 0.66f;
            Seg(_lever, pivot, tip, 0.04f);
            Ball(_knob, tip, 0.07f);
            SetColor(_knobMat, _switchOn ? Field : Pos);

            ShowLabel("sw", _switchOn ? "সুইচ অন" : "সুইচ অফ", L(sx, 0.05f, 2.35f), _switchOn ? Field : Pos, 0.92f);
        }

        private void PlaceBattery(string label)
        {
            // Fixed geometry on the ZB side. The legs drop to wire height at x = −0.92 and x =
            // 0.8; those are the ends of the electron path in SetCircuitPath.
            Seg(_batBody, L(-0.75f, 0.36f, ZB), L(0.75f, 0.36f, ZB), 0.32f);
            Seg(_batBand, L(-0.745f, 0.36f, ZB), L(-0.295f, 0.36f, ZB), 0.325f);
            Seg(_batNub, L(-0.89f, 0.36f, ZB), L(-0.75f, 0.36f, ZB), 0.1f);
            Seg(_batLegA, L(-0.92f, 0.36f, ZB), L(-0.92f, YW, ZB), 0.055f);
            Seg(_batLegB, L(0.8f, 0.36f, ZB), L(0.8f, YW, ZB), 0.055f);
            ShowLabel("bat", label, L(0f, 0.05f, 2.45f), Ink, 1f);
        }

        // coords holds four numbers per wire: x and z of one end, then of the other.
        // Joints round off the four corners.
        private void PlaceWires(int count, float[] coords)
        {
            // count must not exceed six, and coords must hold four numbers per wire.
            for (int i = 0; i < count; i++)
                Seg(_wires[i], L(coords[i * 4], YW, coords[i * 4 + 1]),
                    L(coords[i * 4 + 2], YW, coords[i * 4 + 3]), 0.055f);

            // The joint spheres are always placed at the four loop corners, whatever the wire
            // count.
            Ball(_joints[0], L(XL, YW, ZT), 0.08f);
            Ball(_joints[1], L(XR, YW, ZT), 0.08f);
            Ball(_joints[2], L(XL, YW, ZB), 0.08f);
            Ball(_joints[3], L(XR, YW, ZB), 0.08f);
        }

        // the electron path round the loop, from one battery end to the other
        private void SetCircuitPath()
        {
            // The points run from the battery's right leg round the right side, along the resistor
            // side and back along the left side, to just beside the left leg.
            _path.Clear();
            _path.Add(new Vector2(0.8f, ZB));
            _path.Add(new Vector2(XR, ZB));
            _path.Add(new Vector2(XR, ZT));
            _path.Add(new Vector2(XL, ZT));
            _path.Add(new Vector2(XL, ZB));
            _path.Add(new Vector2(-0.8f, ZB));
        }

        /// <summary>
        /// Walks the polyline to the point at fraction u of its total length, wrapping u into 0 to
        /// 1 first. Example: this path is 20.8 long, so u = 0.5 is 10.4 along, halfway across the
        /// 8-long ZT side.
        /// </summary>
        private Vector2 PathPoint(float u)
        {
            float total = 0;
            for (int i = 1; i < _path.Count; i++) total += Vector2.Distance(_path[i - 1], _path[i]);
            float want = Mathf.Repeat(u, 1f) * total;
            for (int i = 1; i < _path.Count; i++)
            {
                float seg = Vector2.Distance(_path[i - 1], _path[i]);
                // The last segment also takes any leftover length from rounding, so the walk
                // always returns a point on the path.
                if (want <= seg || i == _path.Count - 1)
                    return Vector2.Lerp(_path[i - 1], _path[i], seg > 0 ? want / seg : 0f);
                want -= seg;
            }
            return _path[_path.Count - 1];
        }

        // Evenly spaced electrons along the path, lifted a little toward the camera.
        private void FlowElectrons(int count)
        {
            // Spaces count electrons evenly round the loop, shifted together by _flow, and hides
            // the unused slots. It then draws them.
            SetCircuitPath();
            // A 0.1 offset toward the camera, in stage space, keeps the electrons drawn in front
            // of the wire they ride on.
            Vector3 lift = _stage.InverseTransformDirection(_cam.transform.position - _stage.position).normalized * 0.1f;

            for (int i = 0; i < _electrons.count; i++)
            {
                if (i >= count) { SetDot(_electrons, i, Vector3.zero, 0f); continue; }
                Vector2 p = PathPoint(((float)i / count) + _flow);
                SetDot(_electrons, i, L(p.x, YW, p.y) + lift, electronSize);
            }
            ShowDots(_electrons);
        }

        // ================================================================
        // Labels
        // ----------------------------------------------------------------
        // Screen-space UI labels placed over points on the stage.
        // ================================================================
        private static Color Hex(uint rgb, float alpha = 1f) => new Color(
            ((rgb >> 16) & 0xff) / 255f, ((rgb >> 8) & 0xff) / 255f, (rgb & 0xff) / 255f, alpha);

        /// <summary>
        /// The shared base look: a dark fill at the given alpha, a pale grey-blue for second lines,
        /// a near-white light tone and 7 by 1 padding. Border is left clear unless set later.
        /// </summary>
        private static LabelLook Lbl(float alpha, float size) => new LabelLook
        {
            back = new Color(0.03137255f, 0.07058824f, 0.12156863f, alpha), sub = Hex(0x9FB3D1), light = Hex(0xDCE8F7),
            size = size, subSize = 0.85f, pad = new Vector2(7, 1)
        };

        // Every label shares one translucent rounded fill; the phase label
        // is a little larger and also gets an edge.
        private static LabelLook LookFor(string key, float sizeMul)
        {
            // Looks are chosen by key: the phase caption is larger with an edge and more padding,
            // node letters have no fill, and other labels with a size multiplier below 1 are
            // slightly smaller.
            if (key == "phase")
            {
                var strong = Lbl(0.82f, 14f / 13f);
                strong.border = Hex(0x2A3E63);
                strong.pad = new Vector2(10, 4);
                return strong;
            }
            // Node letters: no fill, a little larger.
            if (key.Length == 2 && key[0] == 'n' && char.IsDigit(key[1])) return Lbl(0f, 15f / 13f);
            // The size is 1 for every other label at a multiplier of 1 or more.
            return Lbl(0.72f, sizeMul < 1 ? 12f / 13f : 1f);
        }

        // A 32px rounded square for sliced images, filled or as an outline ring.
        private static Sprite RoundSprite(bool ring)
        {
            // A 32-pixel texture whose corners are quarter circles of radius 10, sliced with
            // 10-pixel borders, so only the corners keep their shape when stretched.
            const int n = 32;
            var tex = new Texture2D(n, n, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            var px = new Color[n * n];
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    // Each texel's distance is taken to the nearest point of the inner square from
                    // 10 to 22, so texels inside it or beside an edge have distance 0, and only
                    // corner texels curve.
                    float cx = Mathf.Clamp(x + 0.5f, 10, n - 10), cy = Mathf.Clamp(y + 0.5f, 10, n - 10);
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(cx, cy));
                    // one texel of anti-aliasing either side of the curve
                    float shape = Mathf.Clamp01(10 - d + 0.5f);
                    // The ring variant keeps the shape but clears everything more than about 8.4
                    // in from the edge, leaving a band about one and a half texels wide.
                    float a = ring ? shape * (1 - Mathf.Clamp01(8.4f - d + 0.5f)) : shape;
                    px[y * n + x] = new Color(1, 1, 1, a);
                }
            tex.SetPixels(px);
            tex.Apply();
            // 100 pixels per unit with a full-rect mesh; the last argument is the slicing border.
            return Sprite.Create(tex, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), 100,
                0, SpriteMeshType.FullRect, new Vector4(10, 10, 10, 10));
        }

        /// <summary>
        /// Resolves the label root once. It looks for labelUI, then an existing LabelUI child, then
        /// creates one, and makes sure it is a RectTransform under some Canvas.
        /// </summary>
        private Transform LabelRoot()
        {
            // Later calls return the cached root, so the canvas and sprites below are set up only
            // once.
            if (_labelRoot) return _labelRoot;

            if (labelUI) _labelRoot = labelUI;

            // an existing LabelUI child
            if (!_labelRoot)
                foreach (Transform t in GetComponentsInChildren<Transform>(true))
                    if (t != transform && t.name.Trim() == "LabelUI") { _labelRoot = t; break; }
            // A new root is a child of this object, inheriting its layer and canvas if any.
            if (!_labelRoot)
            {
                var root = new GameObject("LabelUI", typeof(RectTransform));
                root.transform.SetParent(transform, false);
                _labelRoot = root.transform;
            }

            // the labels need a RectTransform root under a Canvas
            if (!(_labelRoot is RectTransform))
            {
                // The labels need a RectTransform to position in, so a plain Transform root gets
                // one as a new child.
                var wrap = new GameObject("LabelCanvas", typeof(RectTransform));
                wrap.transform.SetParent(_labelRoot, false);
                _labelRoot = wrap.transform;
            }
            // the canvas above the root if there is one, otherwise a new overlay canvas
            _labelCanvas = _labelRoot.GetComponentInParent<Canvas>();
            // With no canvas above the root, it becomes its own overlay canvas, drawn behind other
            // overlays at order −5 and scaled to a 1920 by 1080 reference.
            if (!_labelCanvas)
            {
                _labelCanvas = _labelRoot.gameObject.AddComponent<Canvas>();
                _labelCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                _labelCanvas.sortingOrder = -5;
                var s = _labelRoot.gameObject.AddComponent<CanvasScaler>();
                s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                s.referenceResolution = new Vector2(1920, 1080);
                s.matchWidthOrHeight = 0.5f;
            }
            // a root below its canvas is stretched over it
            var rt = (RectTransform)_labelRoot;
            // A root under a separate canvas is stretched over its parent, so label positions
            // taken in the parent's rectangle match the screen.
            if (_labelCanvas.gameObject != _labelRoot.gameObject)
            { rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.offsetMin = rt.offsetMax = Vector2.zero; }

            // The fill and edge sprites are built here, once, and their textures are destroyed in
            // OnDestroy.
            _roundFill = RoundSprite(ring: false);
            _roundEdge = RoundSprite(ring: true);
            _owned.Add(_roundFill.texture);
            _owned.Add(_roundEdge.texture);
            return _labelRoot;
        }

        // Labels are created on first use and pooled by key.
        private StageLabel GetLabel(string key, float sizeMul, bool background)
        {
            // A label's look, fill and edge are fixed when it is first created. A later call with
            // another size or background setting returns the same label unchanged.
            if (_labelIndex.TryGetValue(key, out int found)) return _labels[found];

            Transform root = LabelRoot();
            var look = LookFor(key, sizeMul);
            // Without a background the fill is cleared, and the text gets an outline further down
            // so it stays readable.
            if (!background)
            {
                look.back = Color.clear;
                look.border = Color.clear;
            }

            var go = new GameObject("Label_" + key, typeof(RectTransform));
            go.layer = root.gameObject.layer;
            var chrome = (RectTransform)go.transform;
            chrome.SetParent(root, false);
            chrome.anchorMin = chrome.anchorMax = new Vector2(0.5f, 0.5f);
            chrome.pivot = new Vector2(0.5f, 0.5f);

            // a rounded fill behind the text
            var fill = go.AddComponent<Image>();
            fill.sprite = _roundFill;
            fill.type = Image.Type.Sliced;
            fill.pixelsPerUnitMultiplier = 2.2f;
            fill.color = look.back;
            fill.raycastTarget = false;

            Image border = null;
            if (look.border.a > 0)
            {
                var bardGo = new GameObject("Edge", typeof(RectTransform));
                bardGo.layer = go.layer;
                var bardRt = (RectTransform)bardGo.transform;
                bardRt.SetParent(chrome, false);
                bardRt.anchorMin = Vector2.zero;
                bardRt.anchorMax = Vector2.one;
                bardRt.offsetMin = bardRt.offsetMax = Vector2.zero;
                border = bardGo.AddComponent<Image>();
                border.sprite = _roundEdge;
                border.type = Image.Type.Sliced;
                border.pixelsPerUnitMultiplier = 2.2f;
                border.color = look.border;
                border.raycastTarget = false;
            }

            // the text stretches over the fill
            var textGo = new GameObject("Text", typeof(RectTransform));
            textGo.layer = go.layer;
            var textRt = (RectTransform)textGo.transform;
            textRt.SetParent(chrome, false);
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            textRt.offsetMin = textRt.offsetMax = Vector2.zero;

            var text = textGo.AddComponent<TextMeshProUGUI>();
            // Uses the given-data panel's font when there is one, otherwise worldLabelFont.
            var font = panelInfoTxt ? panelInfoTxt.font : worldLabelFont;
            if (font) text.font = font;
            text.fontSize = labelFontPx * look.size;
            text.fontStyle = FontStyles.Bold;
            text.alignment = TextAlignmentOptions.Center;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.raycastTarget = false;
            text.lineSpacing = -10;
            if (!background)
            {
                text.outlineWidth = 0.18f;
                text.outlineColor = new Color(0, 0, 0, 0.75f);
            }

            var label = new StageLabel { root = chrome, box = fill, edge = border, text = text, look = look };
            go.SetActive(false);
            // The array doubles when full, so the count of labels is not capped.
            if (_labelCount >= _labels.Length) Array.Resize(ref _labels, _labels.Length * 2);
            _labels[_labelCount] = label;
            _labelIndex[key] = _labelCount++;
            return label;
        }

        // '\n' starts a smaller second line in the look's sub colour
        private static string Rich(string text, Color main, LabelLook look)
        {
            // The first line is in the given colour. Every later line is smaller and in the look's
            // sub colour, and each line passes through MultiLangText.Process separately.
            string[] lines = text.Split('\n');
            string first = "<color=#" + ColorUtility.ToHtmlStringRGB(main) + ">" + MultiLangText.Process(lines[0]) + "</color>";
            for (int i = 1; i < lines.Length; i++)
                first += "\n<size=" + Mathf.RoundToInt(look.subSize * 100) + "%><color=#"
                      + ColorUtility.ToHtmlStringRGB(look.sub) + ">" + MultiLangText.Process(lines[i]) + "</color></size>";
            return first;
        }

        /// <summary>
        /// Shows, updates and positions the pooled label for key over a stage point. Labels not
        /// shown in a frame are hidden by ApplyStage.
        /// </summary>
        private void ShowLabel(string key, string text, Vector3 local, Color color, float sizeMul, bool background = true)
        {
            StageLabel lb = GetLabel(key, sizeMul, background);
            Vector3 world = _stage.TransformPoint(local);
            Vector3 screen = _cam.WorldToScreenPoint(world);
            // Returning here leaves the label unmarked, so the frame's sweep hides it.
            if (screen.z <= 0.01f) return; // behind the camera

            // rebuild the text only when it or its colour changes
            string raw = text + "#" + ColorUtility.ToHtmlStringRGBA(color);
            // Example: "R = 2 Ω" in white is cached as that text plus "#FFFFFFFF", and the mesh
            // and fill size are rebuilt only when either part changes.
            if (lb.raw != raw)
            {
                lb.raw = raw;
                lb.text.text = Rich(text, color, lb.look);
                lb.text.ForceMeshUpdate();
                // size the fill to the text plus padding
                Vector2 vals = lb.text.GetPreferredValues(lb.text.text, 99999, 99999);
                // Padding is given in 13-pixel units and grows with labelFontPx.
                Vector2 pad = lb.look.pad * (labelFontPx / 13f);
                lb.root.sizeDelta = new Vector2(vals.x + pad.x * 2, vals.y + pad.y * 2);
            }
            lb.used = true;
            if (!lb.root.gameObject.activeSelf) lb.root.gameObject.SetActive(true);

            // null for an overlay canvas, the canvas's own camera otherwise
            Camera cam = _labelCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _labelCanvas.worldCamera;
            // Screen position to the parent's local space, rounded to whole pixels.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)lb.root.parent, screen, cam, out Vector2 p))
                lb.root.anchoredPosition = new Vector2(Mathf.Round(p.x), Mathf.Round(p.y));
        }

        // ================================================================
        // Input
        // ================================================================
        private bool PlaneHit(Ray ray, float y, out float x, out float z)
        {
            // Intersects a ray with the stage's horizontal plane at height y, in stage space. It
            // fails for rays parallel to the plane or pointing away from it.
            x = z = 0;
            Vector3 o = _stage.InverseTransformPoint(ray.origin);
            Vector3 d = _stage.InverseTransformDirection(ray.direction);
            if (Mathf.Abs(d.y) < 1e-5f) return false;
            float t = (y - o.y) / d.y;
            if (t < 0) return false;
            Vector3 p = o + d * t;
            x = p.x;
            // z is negated back to the convention of L, so hit coordinates compare directly with
            // the layout numbers.
            z = -p.z;
            return true;
        }

        private Vector2 _pressAt;
        private bool _pressed;

        // A short click or tap on the stage that did not start over UI.
        // It toggles the switch, replaces the fuse, opens a value popup,
        // picks voltmeter probes or moves the ammeter.
        private void HandleClick()
        {
            // Runs each frame. A click counts only if the press did not start over UI and the
            // release is within 12 pixels of the press.
            if (!_cam) return;

            if (Input.GetMouseButtonDown(0))
            {
                // Without an event system every press counts. Otherwise the pointer, and the first
                // touch if any, must be off UI.
                _pressed = EventSystem.current == null || (!EventSystem.current.IsPointerOverGameObject()
                    && (Input.touchCount <= 0 || !EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId)));
                _pressAt = Input.mousePosition;
            }

            if (!Input.GetMouseButtonUp(0) || !_pressed) return;
            _pressed = false;
            if (((Vector2)Input.mousePosition - _pressAt).magnitude > 12f) return;

            Vector2 screen = Input.mousePosition;
            Ray ray = _cam.ScreenPointToRay(screen);

            // conductor view: the clock edits the time, the tube the first value
            if (!_circuitView)
            {
                // In the conductor view, a hit within 0.75 of the clock centre at floor level
                // edits t; a hit on the tube's slab at height 1 edits the first control. Anything
                // else closes the popup.
                if (PlaneHit(ray, 0.1f, out float fx, out float fz) && new Vector2(fx - 3.3f, fz - 1.9f).magnitude < 0.75f)
                { OpenPop("t", screen); return; }
                if (PlaneHit(ray, 1f, out float nx, out float nz) && Mathf.Abs(nx) < 4.6f && Mathf.Abs(nz) < 1f)
                { OpenPop(_ctrls.Count > 0 ? _ctrls[0].key : "I", screen); return; }
                ClosePop();
                return;
            }

            // The circuit tests run in order, and the first match returns: bulb, switch, fuse,
            // battery, then series nodes and resistors or the Ohm resistor, and finally ammeter
            // spots.
            bool series = Current.kind == Kind.Series;

            // the bulb in the filament problem
            if (!series && Current.kind == Kind.OhmR && PlaneHit(ray, 0.93f, out float ox, out float oz)
                && new Vector2(ox, oz - ZT).magnitude < 0.6f) { OpenPop("I", screen); return; }

            // Every remaining target is tested on the plane at wire height.
            if (!PlaneHit(ray, YW, out float hx, out float hz))
            {
                ClosePop();
                return;
            }

            // the switch
            float swX = series ? -2.8f : -2.4f;
            // The switch is at −2.8 in the series layout and −2.4 in the Ohm layout, matching the
            // PlaceSwitch calls.
            if (Mathf.Abs(hx - swX) < 0.55f && Mathf.Abs(hz - ZB) < 0.45f)
            {
                _switchOn = !_switchOn;
                ClosePop();
                Refresh();
                return;
            }

            // Clicking the fuse replaces it. The current is not checked here, so StageOhm blows it
            // again next frame if the current is still over the rating.
            if (!series && Mathf.Abs(hx - 2.4f) < 0.5f && Mathf.Abs(hz - ZB) < 0.35f)
            {
                _fuseOk = true;
                ClosePop();
                return;
            }

            // The battery area opens the voltage popup.
            if (hx > -1.05f && hx < 0.95f && Mathf.Abs(hz - ZB) < 0.5f)
            {
                OpenPop("V", screen);
                return;
            }

            if (series)
            {
                // Nodes are tested before resistors, so a click near a node picks a probe rather
                // than opening a resistance.
                int n = _res.Count;
                for (int i = 0; i <= n; i++)
                {
                    // Same node spacing as StageSeries: for n = 2, the nodes are at −4, 0 and 4.
                    float nx = XL + (XR - XL) * i / n;
                    if (new Vector2(hx - nx, hz - ZT).magnitude <= 0.4f)
                    {
                        // First click stores a pending probe; a second click on another node sets
                        // the pair and re-solves; a second click on the same node cancels.
                        ClosePop();
                        if (_pick < 0) { _pick = i; return; }          // first probe
                        if (_pick != i) { _probeA = _pick; _probeB = i; _pick = -1; Refresh(); return; }
                        _pick = -1; return;                            // same probe twice cancels
                    }
                }
                for (int i = 0; i < n; i++)
                {
                    float x1 = XL + (XR - XL) * i / n, x2 = XL + (XR - XL) * (i + 1) / n;
                    // The hit area is the body's half-length plus 0.1 either side, using the same
                    // length rule as PlaceResistor.
                    float depth = Mathf.Min(1.25f, (x2 - x1) * 0.62f) * 0.5f + 0.1f;
                    if (Mathf.Abs(hx - (x1 + x2) * 0.5f) > depth || Mathf.Abs(hz - ZT) > 0.35f) continue;
                    OpenPop("R" + (i + 1), screen);
                    return;
                }
            }
            else if (Current.kind == Kind.OhmI && Mathf.Abs(hx) < 0.85f && Mathf.Abs(hz - ZT) < 0.35f)
            {
                OpenPop("R", screen);
                return;
            }

            // A click that matched nothing above closes the popup and may move the ammeter. The
            // top spots exist only in the Ohm view and the bottom spots only in the series view.
            ClosePop();
            if (Mathf.Abs(hx - XL) < 0.3f && Mathf.Abs(hz) < 1.3f) _ammeter = "left";
            else if (Mathf.Abs(hx - XR) < 0.3f && Mathf.Abs(hz) < 1.3f) _ammeter = "right";
            else if (!series && Mathf.Abs(hz - ZT) < 0.3f && hx > -3.5f && hx < -1.4f) _ammeter = "topL";
            else if (!series && Mathf.Abs(hz - ZT) < 0.3f && hx > 1.4f && hx < 3.5f) _ammeter = "topR";
            else if (series && Mathf.Abs(hz - ZB) < 0.3f && hx > -2.1f && hx < -1f) _ammeter = "botL";
            else if (series && Mathf.Abs(hz - ZB) < 0.3f && hx > 1.2f && hx < 3.5f) _ammeter = "botR";
        }

        // ================================================================
        // Popup
        // ----------------------------------------------------------------
        // Every size is derived from one unit taken from the canvas height.
        // ================================================================
        private static RectTransform UIBox(string boxName, Transform parent, float x, float y, float w, float h, Color? bg)
        {
            // A RectTransform anchored and pivoted at the top-left of its parent. An Image is
            // added only when a background colour is given.
            var go = new GameObject(boxName, typeof(RectTransform));
            go.layer = parent.gameObject.layer;
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            // anchored and pivoted at the top left; y grows downward
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta = new Vector2(w, h);
            if (bg.HasValue) go.AddComponent<Image>().color = bg.Value;
            return rt;
        }

        /// <summary>
        /// Stretches over the parent, inset horizontally by inset and vertically by 30% of it.
        /// </summary>
        private static RectTransform Fill(RectTransform rt, float inset)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(inset, inset * 0.3f);
            rt.offsetMax = new Vector2(-inset, -inset * 0.3f);
            return rt;
        }

        /// <summary>
        /// A single-line label in the ink colour that cuts off long text with an ellipsis and
        /// ignores clicks.
        /// </summary>
        private static TextMeshProUGUI UIText(RectTransform rt, TMP_FontAsset font, float size,
            TextAlignmentOptions align)
        {
            var tmp = rt.gameObject.AddComponent<TextMeshProUGUI>();
            if (font) tmp.font = font;
            tmp.fontSize = size;
            tmp.alignment = align;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.overflowMode = TextOverflowModes.Ellipsis;
            tmp.color = Ink;
            tmp.raycastTarget = false;
            return tmp;
        }

        /// <summary>
        /// A filled box with a Button and a centred text child that covers it.
        /// </summary>
        private Button UIButton(string buttonName, Transform parent, float x, float y, float w, float h, Color bg, Color fg,
            TMP_FontAsset font, string text, float size)
        {
            var box = UIBox(buttonName, parent, x, y, w, h, bg);
            var b = box.gameObject.AddComponent<Button>();
            b.targetGraphic = box.GetComponent<Image>();
            var label = UIText(Fill(UIBox("Text", box, 0, 0, w, h, null), 0), font, size, TextAlignmentOptions.Center);
            label.text = text;
            label.color = fg;
            return b;
        }

        /// <summary>
        /// Builds the value popup once, on the root canvas above the play button or the question
        /// text. It does nothing if neither exists or no canvas is found.
        /// </summary>
        private void BuildPop()
        {
            Component host = playButton ? (Component)playButton : exampleLabel;
            if (!host) return;
            _canvas = host.GetComponentInParent<Canvas>();
            if (!_canvas) return;
            // The root canvas is used so the popup can be placed anywhere on screen.
            _canvas = _canvas.rootCanvas;

            TMP_FontAsset font = exampleLabel ? exampleLabel.font : null;
            var play = playButton ? playButton.GetComponentInChildren<TMP_Text>(true) : null;
            // The play button's font is preferred for the value, buttons and close mark, with the
            // question font as fallback.
            TMP_FontAsset bengali = play ? play.font : font;

            var sheet = (RectTransform)_canvas.transform;
            // Every size is a multiple of u. Example: a 1080-high canvas gives u = 81, a popup 421
            // wide and controls 29 high; u is kept between 40 and 140.
            float u = Mathf.Clamp(sheet.rect.height * 0.075f, 40f, 140f); // one design unit

            float pad = u * 0.2f;
            float w = u * 5.2f;
            float control = u * 0.36f; // every label and button here

            _popUnitSize = control;
            var fill = new Color(0.055f, 0.102f, 0.18f, 0.97f);
            var trough = new Color(0.07f, 0.13f, 0.227f, 1f);

            // Starts 2.2u tall; OpenPop sets the real height each time it opens.
            _popRt = UIBox("OhmValuePopup", sheet, 0, 0, w, u * 2.2f, fill);
            // Re-anchored at the canvas centre, so anchoredPosition is the top-left corner
            // measured from the centre.
            _popRt.anchorMin = _popRt.anchorMax = new Vector2(0.5f, 0.5f);

            var shadow = _popRt.gameObject.AddComponent<Outline>();
            shadow.effectColor = Field;
            shadow.effectDistance = new Vector2(2, -2);

            _popTitle = UIText(UIBox("Title", _popRt, pad, pad, w - u * 0.7f - pad * 2, u * 0.6f, null),
                font, control, TextAlignmentOptions.Left);
            _popTitle.fontStyle = FontStyles.Bold;

            UIButton("Close", _popRt, w - u * 0.7f - pad * 0.5f, pad * 0.5f, u * 0.7f, u * 0.7f,
                new Color(0, 0, 0, 0), Muted, bengali, "x", control * 1.2f).onClick.AddListener(ClosePop);

            // The second row, below the title.
            float row = pad * 2 + u * 0.6f;
            UIButton("Minus", _popRt, pad, row, u * 0.85f, u * 0.85f, trough, Ink, bengali, "-",
                control * 1.4f).onClick.AddListener(() => StepPop(-1));

            UIButton("Plus", _popRt, w - pad - u * 0.85f, row, u * 0.85f, u * 0.85f, trough, Ink, bengali, "+",
                control * 1.4f).onClick.AddListener(() => StepPop(1));

            // The value box starts after the minus button and takes 62% of the width left between
            // the buttons; the unit takes the rest.
            float vx = pad * 2 + u * 0.85f, vw = (w - vx * 2) * 0.62f;

            var box = UIBox("Value", _popRt, vx, row, vw, u * 0.85f, new Color(0.03f, 0.07f, 0.12f, 1f));
            var view = Fill(UIBox("Text Area", box, 0, 0, 0, 0, null), pad * 0.6f);
            // Clips the text to the padded area.
            view.gameObject.AddComponent<RectMask2D>();
            var vtxt = UIText(Fill(UIBox("Text", view, 0, 0, 0, 0, null), 0), bengali, control * 1.1f,
                TextAlignmentOptions.Right);
            vtxt.fontStyle = FontStyles.Bold;

            // The object is inactive while the input field is added and set up, so the field first
            // activates with its viewport, text component and graphic already assigned.
            box.gameObject.SetActive(false);
            _popInput = box.gameObject.AddComponent<TMP_InputField>();
            _popInput.textViewport = view;
            _popInput.textComponent = vtxt;
            _popInput.targetGraphic = box.GetComponent<Image>();
            // Restricts typing to decimal numbers. OnPopTyped still parses with the invariant
            // culture.
            _popInput.contentType = TMP_InputField.ContentType.DecimalNumber;

            if (bengali) _popInput.fontAsset = bengali;
            _popInput.pointSize = control * 1.1f;
            _popInput.caretColor = Field;
            box.gameObject.SetActive(true);
            _popInput.onValueChanged.AddListener(OnPopTyped);
            // When editing ends, the field shows the stored value again, which is clamped and
            // rounded.
            _popInput.onEndEdit.AddListener(_ =>
            {
                if (_sel != null && _v.ContainsKey(_sel)) SetInput(_popInput, _v[_sel]);
            });

            var unit = UIText(UIBox("Unit", _popRt, vx + vw + pad * 0.5f, row, (w - vx * 2) * 0.38f - pad * 0.5f, u * 0.85f, null),
                font, control, TextAlignmentOptions.Left);
            _popUnit = unit;

            // The remove button is shown by OpenPop only for a series resistance when more than
            // two resistors remain.
            var del = UIButton("Remove", _popRt, pad, row + u * 0.85f + pad, w - pad * 2, u * 0.6f,
                new Color(0, 0, 0, 0), new Color32(255, 122, 112, 255), font, MultiLangText.Process("এই রোধ বাদ দাও"), control * 0.9f);
            del.onClick.AddListener(RemoveSelected);
            var delShadow = del.gameObject.AddComponent<Outline>();
            delShadow.effectColor = new Color32(255, 122, 112, 255);
            delShadow.effectDistance = new Vector2(1.5f, -1.5f);
            _popDel = del.gameObject;

            // Built hidden; OpenPop shows it.
            _popRt.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns −1 for a key that is not a control of the current problem.
        /// </summary>
        private int CtrlIndex(string key) => _ctrls.FindIndex(c => c.key == key);

        /// <summary>
        /// Opens the popup for one control next to the click point. Keys that are not controls of
        /// the current problem are ignored, so a target for another kind does nothing.
        /// </summary>
        private void OpenPop(string key, Vector2 screen)
        {
            int i = CtrlIndex(key);
            if (i < 0) return;
            if (!_popRt) BuildPop();
            if (!_popRt) return;

            _sel = key;
            Ctrl c = _ctrls[i];
            _popTitle.text = MultiLangText.Process(c.label);
            _popUnit.text = MultiLangText.Process(c.unit);
            SetInput(_popInput, _v[key]);

            // The remove row appears only for a series resistance while more than two remain,
            // matching RemoveSelected's own limit.
            bool multi = Current.kind == Kind.Series && key.StartsWith("R") && _res.Count > 2;
            _popDel.SetActive(multi);
            // u is recovered from the popup's width, fixed at 5.2u when it was built, so the
            // height uses the same unit.
            float u = _popRt.sizeDelta.x / 5.2f;
            float pad = u * 0.2f;
            // Height: three paddings, the title and value rows, plus the remove row when it is
            // shown.
            _popRt.sizeDelta = new Vector2(_popRt.sizeDelta.x,
                pad * 3 + u * 1.45f + (multi ? u * 0.6f + pad : 0));

            var sheet = (RectTransform)_canvas.transform;
            Camera cam = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(sheet, screen, cam, out Vector2 at);

            // A click in the upper 55% of the screen puts the popup below the point; a lower click
            // puts it above.
            bool bottom = screen.y > Screen.height * 0.45f;
            Vector2 size = _popRt.sizeDelta;
            Vector2 half = sheet.rect.size * 0.5f;
            // Centred on the click horizontally, then kept 6 units inside the canvas edges.
            float px = Mathf.Clamp(at.x - size.x * 0.5f, -half.x + 6, half.x - size.x - 6);
            // Since the position is the top edge, below means the top sits half a unit under the
            // point; above means the top is a full height plus half a unit over it.
            float py = bottom ? at.y - u * 0.5f : at.y + u * 0.5f + size.y;
            // Keeps the whole box, bottom included, 6 units inside the canvas vertically.
            py = Mathf.Clamp(py, -half.y + size.y + 6, half.y - 6);

            _popRt.anchoredPosition = new Vector2(px, py);
            _popRt.gameObject.SetActive(true);
            _popRt.SetAsLastSibling();
        }

        /// <summary>
        /// Clearing _sel also clears any resistor highlight on the next frame, since PlaceResistor
        /// compares against it.
        /// </summary>
        private void ClosePop()
        {
            _sel = null;
            if (_popRt && _popRt.gameObject.activeSelf) _popRt.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clamps the value to the control's range, mirrors it onto the matching row without firing
        /// the row's listeners, and then applies it like any other edit. writeBack also refreshes
        /// the popup's own field; typed input is left untouched while typing.
        /// </summary>
        private void ApplyPop(double v, bool writeBack)
        {
            int i = CtrlIndex(_sel);
            if (i < 0) return;
            Ctrl c = _ctrls[i];
            v = Math.Max(c.min, Math.Min(c.max, v));
            // Row i matches control i. A control without a row still gets the value.
            Row row = i < _rows.Count ? _rows[i] : null;
            if (row != null)
            {
                row.slider.SetValueWithoutNotify((float)v);
                SetInput(row.input, v);
            }
            if (writeBack) SetInput(_popInput, v);
            OnValueEdited(c.key, v);
        }

        /// <summary>
        /// Adds one step and snaps the result to the step grid. Example: 7.3 plus one step of 0.5
        /// gives 7.8, which snaps to 8.0.
        /// </summary>
        private void StepPop(int dir)
        {
            int i = CtrlIndex(_sel);
            if (i < 0) return;
            Ctrl c = _ctrls[i];
            double step = _v[c.key] + dir * c.step;
            double v = Math.Round(step / c.step) * c.step;
            ApplyPop(Math.Round(v, 6), true);
        }

        /// <summary>
        /// Ignores text that does not parse, so partial entries wait until they form a number.
        /// </summary>
        private void OnPopTyped(string text)
        {
            if (_sel == null) return;
            if (!double.TryParse(text, NumberStyles.Float, Inv, out double v)) return;
            ApplyPop(v, false);
        }

        /// <summary>
        /// Removes resistor k by moving R(k+1) onward down one place, then lowers the count.
        /// Example: removing R2 of four gives R2 = old R3 and R3 = old R4, and N becomes 3.
        /// </summary>
        private void RemoveSelected()
        {
            if (_sel == null || !_sel.StartsWith("R")) return;
            if (!int.TryParse(_sel.Substring(1), out int removed)) return;
            int n = (int)_v["N"];
            if (n <= 2) return;
            for (int i = removed; i < n; i++)
                _v["R" + i] = _v["R" + (i + 1)];

            ClosePop();
            // Going through OnValueEdited clamps the probes to the shorter chain and rebuilds the
            // rows.
            OnValueEdited("N", n - 1);
        }

        /// <summary>
        /// Stage-plane x and z for each ammeter key; any unknown key falls back to the right side.
        /// </summary>
        private static Vector2 AmmeterSpot(string key)
        {
            switch (key)
            {
                case "left": return new Vector2(XL, 0f);
                case "topL": return new Vector2(XL + 1.5f, ZT);
                case "topR": return new Vector2(XR - 1.5f, ZT);
                case "botL": return new Vector2(-1.6f, ZB);
                case "botR": return new Vector2(XR - 1.6f, ZB);
                default: return new Vector2(XR, 0f);
            }
        }

        // ================================================================
        // Apply
        // ================================================================
        private void ApplyStage()
        {
            // Camera.main is looked up again while it is missing. Without a camera nothing is
            // placed, so nothing is hidden either.
            if (!_cam) _cam = Camera.main;
            if (!_cam) return;

            // Both Ohm kinds and the series kind use the circuit tilt and pivot; the other three
            // kinds use the conductor view.
            bool ohmView = Current.kind == Kind.OhmI || Current.kind == Kind.OhmR
                           || Current.kind == Kind.Series;
            PlaceStage(ohmView);

            // Exactly one builder runs per frame, and parts of the other views are left unmarked
            // and get hidden below.
            if (Current.kind == Kind.Series) StageSeries();
            else if (ohmView) StageOhm();
            else StageConductor();

            // After the builders, which can blow the fuse this frame, so the graph sees the
            // updated state.
            UpdateGraph();

            // The phase caption only shows during a run; when play stops it is no longer marked
            // and disappears.
            if (_playing)
                ShowLabel("phase", Phase(),
                    ohmView ? L(0f, 0.05f, 3.2f) : L(0f, 0f, 2.7f), Ink, 1f);

            // The end-of-frame sweep: parts and labels not placed this frame are deactivated, and
            // every flag is reset for the next frame.
            foreach (Part p in _parts)
            {
                if (!p.used && p.go.activeSelf) p.go.SetActive(false);
                p.used = false;
            }
            for (int i = 0; i < _labelCount; i++)
            {
                if (!_labels[i].used && _labels[i].root.gameObject.activeSelf) _labels[i].root.gameObject.SetActive(false);
                _labels[i].used = false;
            }
        }
        /// <summary>
        /// Lays out the single-element circuit: wires, switch, fuse, battery, a bulb in problem 7
        /// or a resistor in problem 6, an ammeter, a voltmeter with leads, and moving electrons
        /// while current flows.
        /// </summary>
        private void StageOhm()
        {
            bool mOhm = Current.kind == Kind.OhmR;
            float onF = OhmSwitch(), ramp = OhmRamp();
            // The shown current follows the voltage ramp, so it rises with the battery reading
            // during a run.
            double i = _i * ramp;

            double maxA = _v["F"];
            // Once the switch is nearly closed, a current above the fuse rating blows it. Example:
            // 24 V across 2 Ω ramps toward 12 A and blows a 10 A fuse once the ramp passes about
            // 0.83.
            if (onF > 0.95f && i > maxA) _fuseOk = false;
            // Current flows only while the switch is nearly closed and the fuse is intact;
            // otherwise the meters read zero.
            bool lit = onF > 0.95f && _fuseOk;
            double iShow = lit ? i : 0;
            double vShow = _volt * ramp;

            // Six wires: the top, left and right sides, and three bottom runs that leave gaps for
            // the switch and the fuse.
            PlaceWires(6, new[] { XL, ZT, XR, ZT, XL, ZT, XL, ZB, XR, ZT, XR, ZB, XL, ZB, -2.7f, ZB, -2.1f, ZB, 2.03f, ZB, 2.77f, ZB, XR, ZB });
            PlaceSwitch(-2.4f);

            Seg(_fuseGlass, L(2.09f, YW, ZB), L(2.71f, YW, ZB), 0.16f);
            Seg(_fuseCapA, L(1.97f, YW, ZB), L(2.09f, YW, ZB), 0.17f);
            Seg(_fuseCapB, L(2.71f, YW, ZB), L(2.83f, YW, ZB), 0.17f);
            // An intact fuse shows one glowing wire; a blown one shows two dark pieces and sparks
            // circling the gap.
            if (_fuseOk) Seg(_fuseWire, L(2.09f, YW, ZB), L(2.71f, YW, ZB), 0.018f);
            else
            {
                Seg(_fuseBrokenA, L(2.1f, 0.12f, ZB), L(2.3f, 0.21f, ZB), 0.018f);
                Seg(_fuseBrokenB, L(2.5f, 0.09f, ZB), L(2.7f, 0.18f, ZB), 0.018f);
                // Each spark circles the gap and blinks on its own phase: it is hidden, with
                // radius 0, whenever its fast sine is below −0.2.
                float burst = Time.time * 4f;
                for (int n = 0; n < _sparks.count; n++)
                {
                    float a = n * 0.8f + burst;
                    bool show = Mathf.Sin(Time.time * 20 + n * 2.3f) > -0.2f;
                    SetDot(_sparks, n, L(2.4f + Mathf.Cos(a) * 0.18f, 0.2f + Mathf.Sin(a * 1.3f) * 0.12f,
                        ZB + Mathf.Sin(a) * 0.12f), show ? 0.03f : 0f);
                }
                ShowDots(_sparks);
            }
            ShowLabel("fuse", _fuseOk ? "ফিউজ " + N(maxA) + " A" : "ফিউজ গলে গেছে! ক্লিক করে বদলাও",
                L(2.4f, 0.05f, 2.35f), _fuseOk ? Muted : Pos, 0.92f);

            PlaceBattery("ব্যাটারি · " + N(vShow) + " V");

            if (mOhm)
            {
                // Brightness is the current over 10 A, clamped; e.g. 7 A gives 70%. A dark bulb
                // keeps a pale glass colour and no halo.
                float glow = Mathf.Clamp01((float)(iShow / 10));
                Seg(_bulbSock, L(0, YW, ZT), L(0f, 0.51f, ZT), 0.22f);
                Ball(_bulbGlass, L(0f, 0.93f, ZT), 0.5f);
                SetColor(_glassMat, new Color(1, 0.95f - 0.1f * glow, 0.76f - 0.36f * glow, 0.3f + 0.3f * glow));
                SetEmission(_glassMat, new Color(1, 0.8f, 0.4f) * glow * 0.8f);
                // Below 2% brightness the halo is not placed, so the sweep hides it.
                if (glow > 0.02f)
                {
                    Ball(_bulbHalo, L(0f, 0.93f, ZT), 0.7f + 0.6f * glow);
                    SetColor(_haloMat, new Color(1f, 0.84f, 0.43f, 0.22f * glow));
                }
                SetColor(_filamentMat, glow > 0.02f ? (Color)new Color32(255, 210, 122, 255) : (Color)new Color32(138, 138, 138, 255));
                SetEmission(_filamentMat, new Color(1, 0.82f, 0.48f) * glow * 3f);
                // Six segments zigzag across 0.44 units, alternating 0.06 above and below the bulb
                // centre.
                for (int s = 0; s < _filament.Length; s++)
                {
                    float x0 = -0.22f + 0.44f * s / 6, x1 = -0.22f + 0.44f * (s + 1) / 6;
                    Seg(_filament[s], L(x0, 0.93f + (s % 2 == 0 ? -0.06f : 0.06f), ZT), L(x1, 0.93f + (s % 2 == 0 ? 0.06f : -0.06f), ZT), 0.018f);
                }
                ShowLabel("el", "ফিলামেন্ট · R = " + N(_r) + " Ω", L(0f, 0.1f, -0.7f), glow > 0.02f ? Force : Ink, 1f);
                ShowLabel("bright", glow > 0.02f ? "উজ্জ্বলতা " + Mathf.RoundToInt(glow * 100) + "%" : "বাতি নেভা",
                    L(0f, 0.1f, -0.35f), glow > 0.02f ? Force : Muted, 0.92f);
            }
            else
            {
                PlaceResistor(_resistors[0], -1.15f, 1.15f, _r, _sel == "R");
                ShowLabel("el", "R = " + N(_r) + " Ω", L(0f, 0.1f, -0.85f), Ink, 1f);
            }

            // The ammeter's full scale is the fuse rating, with a floor of 1 A, so the needle
            // reaches the end just as the fuse would blow.
            Vector2 amPos = AmmeterSpot(_ammeter);
            PlaceMeter(_amm, amPos.x, amPos.y, iShow, Math.Max(1, maxA));
            ShowLabel("amm", "A · " + N(iShow) + " A", L(amPos.x, 1f, amPos.y), Field, 1f);

            // voltmeter leads run to either side of the bulb or the resistor
            float skew = mOhm ? 0.45f : 1f;
            // The voltmeter's full scale is fixed at 24 V, the top of the voltage slider. Its
            // leads run to points closer in for the bulb than for the resistor.
            PlaceMeter(_vm, 0, -3.5f, lit ? vShow : 0, 24);
            Seg(_leads[0], L(-0.45f, 0.25f, -3.5f), L(-skew, 0.25f, -3.5f), 0.025f);
            Seg(_leads[1], L(-skew, 0.25f, -3.5f), L(-skew, YW, -1.65f), 0.025f);
            Seg(_leads[2], L(0.45f, 0.25f, -3.5f), L(skew, 0.25f, -3.5f), 0.025f);
            Seg(_leads[3], L(skew, 0.25f, -3.5f), L(skew, YW, -1.65f), 0.025f);
            ShowLabel("vm", "V · " + N(lit ? vShow : 0) + " V", L(0f, 1.05f, -3.5f), Force, 1f);

            // Electrons travel faster in proportion to the shown current.
            if (lit)
            {
                _flow += (float)(iShow * 0.05) * Time.deltaTime;
                FlowElectrons(22);
                Arrow(_curShaft, _curHead, L(XL - 0.45f, YW, 1f), L(XL - 0.45f, YW, -1f));
                ShowLabel("cur", "প্রচলিত প্রবাহ", L(XL - 0.5f, 0.1f, 1.35f), Cur, 0.92f);
            }
        }

        /// <summary>
        /// Lays out the series chain: resistors spaced evenly across the ZT side, node posts that
        /// show and pick the probes, a voltmeter across the probed nodes, an ammeter, and flowing
        /// electrons once the switch closes.
        /// </summary>
        private void StageSeries()
        {
            int n = _res.Count;
            float onF = SeriesSwitch();
            bool lit = onF > 0.95f;

            // Five wires: the three sides and two bottom runs, leaving a gap for the switch.
            PlaceWires(5, new[] { XL, ZT, XR, ZT, XL, ZT, XL, ZB, XR, ZT, XR, ZB, XL, ZB, -3.1f, ZB, -2.5f, ZB, XR, ZB });
            PlaceSwitch(-2.8f);
            PlaceBattery(N(_volt) + " V");

            for (int i = 0; i < n; i++)
            {
                // Resistor i sits between nodes i and i + 1. The x positions match the hit tests
                // in HandleClick.
                float x1 = XL + (XR - XL) * i / n, x2 = XL + (XR - XL) * (i + 1) / n;
                PlaceResistor(_resistors[i], x1, x2, _res[i], _sel == "R" + (i + 1));
                ShowLabel("r" + i, N(_res[i]) + " Ω", L((x1 + x2) / 2, 0.62f, ZT), Ink, 1f);
                // Each drop label appears once its slice of the run starts, and its value grows
                // with that slice's fraction.
                float drop = SeriesDrop(i, n);
                if (lit && drop > 0)
                    ShowLabel("d" + i, N(_drop[i] * drop) + " V পতন", L((x1 + x2) / 2, 0.05f, -1f), Muted, 0.92f);
            }

            // node posts; the probed and the picked ones are highlighted
            int a1 = Math.Min(_probeA, _probeB), a2 = Math.Max(_probeA, _probeB);
            for (int i = 0; i <= n; i++)
            {
                float nx = XL + (XR - XL) * i / n;
                // Probed nodes and the pending pick are purple. The pick also pulses in size so
                // the second click is prompted.
                bool hit = i == _probeA || i == _probeB || i == _pick;
                Seg(_nodePosts[i], L(nx, 0, ZT), L(nx, 0.34f, ZT), 0.1f);
                float h = _pick == i ? 1.5f + 0.2f * Mathf.Sin(Time.time * 8f) : hit ? 1.25f : 1f;
                Ball(_nodeTops[i], L(nx, 0.36f, ZT), 0.12f * h);
                // Recolouring works per node because each post and top has a material from
                // UniqueSolid.
                SetColor(_nodePosts[i].go.GetComponent<MeshRenderer>().sharedMaterial, hit ? Purple : Ink);
                SetColor(_nodeTops[i].go.GetComponent<MeshRenderer>().sharedMaterial, hit ? Purple : Ink);
                ShowLabel("n" + i, Nodes[i].ToString(), L(nx, 0.72f, ZT), hit ? Purple : Ink, 1.15f, background: false);
            }

            // The series voltmeter sits midway between the probed nodes, with its leads running
            // from its sides up to their posts.
            float x1b = XL + (XR - XL) * a1 / n, x2b = XL + (XR - XL) * a2 / n;
            float mx = (x1b + x2b) / 2;
            // Full scale is the battery voltage, with a floor of 1, since no pair of probes can
            // read more.
            PlaceMeter(_vmS, mx, -3.4f, lit ? _vp : 0, Math.Max(1, _volt));
            Seg(_leads[4], L(mx - 0.45f, 0.25f, -3.4f), L(x1b, 0.25f, -3.4f), 0.025f);
            Seg(_leads[5], L(x1b, 0.25f, -3.4f), L(x1b, 0.36f, -1.65f), 0.025f);
            Seg(_leads[6], L(mx + 0.45f, 0.25f, -3.4f), L(x2b, 0.25f, -3.4f), 0.025f);
            Seg(_leads[7], L(x2b, 0.25f, -3.4f), L(x2b, 0.36f, -1.65f), 0.025f);
            ShowLabel("vm", "V(" + Nodes[a1] + "" + Nodes[a2] + ") = " + N(lit ? _vp : 0) + " V", L(mx, 1.05f, -3.4f), Purple, 1f);

            // The top spots from the Ohm view are not offered in this layout, so they fall back to
            // the right side.
            Vector2 amPos = AmmeterSpot(_ammeter.StartsWith("top") ? "right" : _ammeter);
            double amShown = lit ? _i : 0;
            // Full scale is 1.5 times the current, with a floor of 0.5, so the steady reading sits
            // at two thirds.
            PlaceMeter(_amm, amPos.x, amPos.y, amShown, Math.Max(0.5, _i * 1.5));
            ShowLabel("amm", "A · " + N(amShown) + " A", L(amPos.x, 1f, amPos.y), Field, 1f);

            ShowLabel("rs", "Rₛ = " + N(_rs) + " Ω", L(0f, 0.05f, 0f), Muted, 1f);
            if (_pick >= 0)
                ShowLabel("hint", "ভোল্টমিটারের দ্বিতীয় প্রান্তের জন্য আরেকটি বিন্দুতে ক্লিক করো",
                    L(0f, 0.05f, -4.2f), Purple, 0.92f);

            if (lit)
            {
                // Electron speed scales with the current and eases in with the switch.
                _flow += (float)(_i * 0.15 * onF) * Time.deltaTime;
                FlowElectrons(24);
                Arrow(_curShaft, _curHead, L(XL - 0.45f, YW, 1f), L(XL - 0.45f, YW, -1f));
            }
        }

        // The conductor view: a glass tube with a marked cross-section, drifting
        // electrons that light up while crossing it, a clock, and arrows for the
        // electron flow and the conventional current.
        private void StageConductor()
        {
            // Draws the conductor: glass tube, rims, a pulsing cross-section, the ion lattice,
            // drifting electrons, a clock and direction arrows. The counters are scaled by the
            // run's time fraction.
            bool mE = Current.kind == Kind.Electron;
            float k = TimeK();                 // 0 at start, 1 at end
            double t = _t * k, q = _q * k;     // grows with the clock

            // The tube's 0.9 radius matches the 0.5-radius torus and disc scaled by 1.8.
            Seg(_tube, L(-4.5f, 1f, 0f), L(4.5f, 1f, 0f), 0.9f);

            Quaternion lie = Quaternion.Euler(0, 0, 90); // rings face along the tube
            // Rotating 90° about Z turns the XZ-plane rings upright, so they face along the tube's
            // x axis.
            Ring(_rimA, L(-4.5f, 1f, 0f), 1.8f, lie);
            Ring(_rimB, L(4.5f, 1f, 0f), 1.8f, lie);

            Ring(_xsRing, L(0f, 1f, 0f), 1.84f, lie);
            // The cross-section disc pulses all the time and brightens further in the middle of a
            // run.
            float pulse = 0.1f + 0.08f * Mathf.Sin(Time.time * 6f) + (_playing && k > 0 && k < 1 ? 0.08f : 0f);
            SetColor(_discMat, new Color(1f, 0.78f, 0.34f, pulse));
            Ring(_xsDisc, L(0f, 1f, 0f), 1.8f, lie);

            ShowDots(_ions);

            // While playing, electrons move only between 10% and 92% of the run, faster with the
            // current up to 10 A; e.g. 3 A gives 0.18 per second. Idle, they drift at 0.08.
            float rate = _playing ? (_p > 0.1f && _p < 0.92f ? 0.12f + 0.02f * Mathf.Min(10, (float)_i) : 0f) : 0.08f;
            _flow += rate * Time.deltaTime;
            for (int n = 0; n < _condJitter.Length; n++)
            {
                // Subtracting the travel moves the electrons toward −x, the direction of the
                // electron-flow arrow.
                float along = Mathf.Repeat(n / (float)_condJitter.Length + _condJitter[n] - _flow, 1f);
                float x = Mathf.Lerp(-4.4f, 4.4f, along);
                // Within 0.18 of the cross-section an electron is drawn only in the brighter,
                // larger set, and hidden from the normal set.
                bool crossing = Mathf.Abs(x) < 0.18f;
                Vector2 p = _condSpots[n];
                Vector3 c = L(x, p.x, p.y);
                SetDot(_condElectrons, n, c, crossing ? 0f : electronSize * 0.7f);
                SetDot(_condNear, n, c, crossing ? electronSize * 1.2f : 0f);
            }
            ShowDots(_condElectrons);
            ShowDots(_condNear);

            // the clock
            Seg(_clockFace, L(3.3f, 0.02f, 1.9f), L(3.3f, 0.1f, 1.9f), 0.5f);
            // The clock rim, a 0.5-radius torus at scale 1, sits on the edge of the 0.5-radius
            // face.
            Ring(_clockRim, L(3.3f, 0.1f, 1.9f), 1f, Quaternion.identity);

            Transform tk = Use(_clockTickPart);
            tk.localPosition = L(3.3f, 0.103f, 1.9f);
            tk.localRotation = Quaternion.identity;
            tk.localScale = Vector3.one;
            // numbers 0, 15, 30 and 45
            for (int n = 0; n < 4; n++)
            {
                // Quarter marks at 0°, 90°, 180° and 270°, each 0.27 from the centre.
                float a = n * Mathf.PI * 0.5f;
                PlaceFaceText(_clockNums[n],
                    L(3.3f, 0.104f, 1.9f) + new Vector3(Mathf.Sin(a), 0, Mathf.Cos(a)) * 0.27f,
                    (n * 15).ToString());
            }

            // one turn per minute, between one and six turns over the run
            float turns = k * Mathf.Min(6, Mathf.Max(1, (float)(_t / 60)));
            // One turn per minute of the given time, clamped to 1 to 6 turns. Example: problem
            // 13's 120 s gives 2 turns, and problem 10's 720 s is held at 6.
            Quaternion halfTurn = Quaternion.Euler(0, turns * 360, 0);
            Vector3 clockC = L(3.3f, 0.12f, 1.9f);
            // The hand is offset half its 0.4 length along its direction, so it turns about the
            // clock centre.
            Box(_clockHand, clockC + halfTurn * new Vector3(0, 0, 0.2f), new Vector3(0.04f, 0.03f, 0.4f), halfTurn);

            // Electron flow points toward −x and conventional current toward +x, opposite
            // directions on either side of the cross-section.
            Arrow(_eShaft, _eHead, L(-1.2f, 0.02f, 1.55f), L(-3.6f, 0.02f, 1.55f));
            Arrow(_curShaft, _curHead, L(1.2f, 0.02f, 1.55f), L(3f, 0.02f, 1.55f));

            ShowLabel("ea", "ইলেকট্রন প্রবাহ", L(-2.4f, 0.02f, 2f), Elec, 0.92f);
            ShowLabel("ca", "প্রচলিত তড়িৎ প্রবাহ (I)", L(1.8f, 0.02f, 2f), Cur, 0.92f);
            ShowLabel("xs", "প্রস্থচ্ছেদ", L(0f, 2.15f, 0f), Force, 1f);
            // The electron problem counts electrons, with a second line for their charge; the
            // charge problems count coulombs.
            ShowLabel("cnt", mE ? "পার হওয়া ইলেকট্রন: " + N(_ne * k) : "পার হওয়া চার্জ: " + N(q) + " C", L(0f, 0f, -1.3f), Field, 1f);
            if (mE) ShowLabel("cntq", "চার্জ = " + N(q) + " C", L(0f, 0f, -1.75f), Field, 0.92f);
            ShowLabel("clk", "সময়: " + N(t) + " s", L(3.3f, 0.75f, 1.9f), Ink, 0.92f);
            ShowLabel("iv", "I = " + N(_i) + " A (প্রতি সেকেন্ডে " + N(_i) + " C)", L(0f, 2.65f, 0f), Cur, 1f);
        }
    }
}
