/*
 * Interactive worked examples for six electric-potential problems: each problem's slider values
 * feed closed-form solutions, which then drive the question and solution text, a bar or field
 * graph, and a built-in 3D stage. Awake wires the UI and builds every stage object once. Every
 * edit goes through OnValueEdited and Refresh: Solve fills the per-problem result fields, and the
 * text builders, UpdateGraph and the Stage* methods only read them. Update turns play time into a
 * 0–1 progress value _p. Progress windows read through G move the stage step by step, and
 * FinishPlay shows the answer popup when _p reaches 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    /// <summary>
    /// অধ্যায় ১০ - স্থির তড়িৎ বিভব ও তড়িৎ বিভব শক্তি -
    /// গাণিতিক সমস্যার বিশ্লেষণ
    /// </summary>
    [DefaultExecutionOrder(1000)]
    public class ElectricPotentialLab : MonoBehaviour
    {
        /// <summary>
        /// Coulomb constant in N·m²/C². Solve, StepsTex and the potential and force formulas all
        /// share this one value.
        /// </summary>
        private const double K = 9.0e9;
        /// <summary>
        /// Stage height at which sphere centres sit. BuildStage lowers the origin by Y * stageScale
        /// from sphere A's height, so W(x, Y) lands level with that sphere's centre.
        /// </summary>
        private const float Y = 1.8f;

        [Header("Colors (web lab)")]
        public Color positiveColor = new Color32(255, 94, 120, 255);  //--pos  #FF5E78
        public Color negativeColor = new Color32(87, 166, 255, 255);  //--neg  #57A6FF
        public Color neutralColor  = new Color32(143, 163, 194, 255); //--muted
        public Color forceColor    = new Color32(255, 200, 87, 255);  //--accent #FFC857
        public Color fieldColor    = new Color32(63, 214, 196, 255);  //--field  #3FD6C4
        public Color electronColor = new Color32(127, 216, 255, 255); //--electron #7FD8FF
        public Color currentColor  = new Color32(255, 158, 107, 255); //--line   #FF9E6B
        public Color wireColor     = new Color32(216, 224, 234, 255); //--text2
        public Color standColor    = new Color32(201, 212, 227, 255);
        /// <summary>
        /// Shader colour property that Tint and SolidMaterial write. The legacy "_Color" is written
        /// too, so either kind of shader picks up the tint.
        /// </summary>
        public string colorProperty = "_BaseColor";

        [Header("Stage")]
        [Tooltip("Label text height as a fraction of the screen height")]
        [Range(0.008f, 0.06f)] public float labelTextSize = 0.024f;
        /// <summary>
        /// Multiplies every stage offset in W, and also sphere radii, arrow sizes and gauge widths,
        /// so the whole stage shrinks or grows about the origin.
        /// </summary>
        [Range(0.4f, 1f)] public float stageScale = 0.7f;
        /// <summary>
        /// Half-extent of each electron octahedron before stageScale is applied.
        /// </summary>
        [Range(0.02f, 0.3f)] public float electronSize = 0.1f;
        [SerializeField] private float worldLabelSize = 3.0f;
        [Range(0f, 8f)] public float keyLightStrength = 3f;
        [Range(10f, 48f)] public float labelFontPx = 22f;

        [Header("Play Durations (seconds)")]
        public float flowDuration = 6f;
        public float midDuration = 5.5f;
        public float touchDuration = 6.5f;
        public float neutralDuration = 6.5f;

        [Header("Result Popup")]
        [SerializeField] private float popDuration = 0.35f;
        [SerializeField] private float popStartScale = 0.6f;
        [SerializeField] private Ease popEase = Ease.OutBack;

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly Color Ink = new Color32(220, 232, 247, 255);
        private static readonly Color Muted = new Color32(143, 163, 194, 255);
        private static readonly Color LabelBack = new Color(0.031f, 0.071f, 0.122f, 0.72f);
        private const string ColA = "4ECDC4";
        private const string ColB = "5EE09B";
        private const string ColC = "FFD93D";
        private static readonly Color ElectronGlow = new Color32(0, 229, 255, 255);
        private static readonly Color BarGold = new Color32(255, 200, 87, 255);
        private static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");

        private enum Kind { Flow, Mid, Touch, Neutral }

        /// <summary>
        /// One slider row's setup: label text, unit, slider range, snapping step, and the book
        /// value that LoadProblem restores.
        /// </summary>
        private class Ctrl
        {
            public string label;
            public string unit;
            public float min, max, step;
            public double book;

            public Ctrl(string label, string unit, float min, float max, float step, double book)
            {
                this.label = label;
                this.unit = unit;
                this.min = min;
                this.max = max;
                this.step = step;
                this.book = book;
            }
        }

        /// <summary>
        /// The id selects the formulas and text in Solve and the text builders; the kind selects
        /// the stage, graph, duration and result layout. The order of ctrls fixes each value's
        /// index in _v.
        /// </summary>
        private class Problem
        {
            public int id;
            public Kind kind;
            public Ctrl[] ctrls;
        }

        /// <summary>
        /// Dropdown index N opens Problems[N]. Each problem's controls, in order, fill _v[0], _v[1]
        /// and so on, and Solve reads them by those indices. Reordering a control means changing
        /// every _v index for that id.
        /// </summary>
        private static readonly Problem[] Problems =
        {
            new Problem
            {
                // Flow problem: potentials come from work over charge. With the book values, V of
                // q₂ is 25/30 ≈ 0.833 V and V of q₁ is 15/40 = 0.375 V.
                id = 116,
                kind = Kind.Flow,
                ctrls = new[]
                {
                    new Ctrl("q₁ বস্তুর চার্জ", "C", 1f, 100f, 1f, 30),
                    new Ctrl("q₂ বস্তুর চার্জ", "C", 1f, 100f, 1f, 40),
                    new Ctrl("q₁-কে q₂-এর ক্ষেত্রে আনতে কাজ, W₁", "J", 0f, 100f, 1f, 25),
                    new Ctrl("q₂-কে q₁-এর ক্ষেত্রে আনতে কাজ, W₂", "J", 0f, 100f, 1f, 15)
                }
            },
            new Problem
            {
                id = 117,
                kind = Kind.Flow,
                ctrls = new[]
                {
                    new Ctrl("অসীম থেকে আনা চার্জ, q", "C", 1f, 20f, 1f, 5),
                    new Ctrl("১ম বস্তুর ক্ষেত্রে আনতে কাজ, W₁", "J", 0f, 600f, 10f, 200),
                    new Ctrl("২য় বস্তুর ক্ষেত্রে আনতে কাজ, W₂", "J", 0f, 600f, 10f, 300)
                }
            },
            new Problem
            {
                id = 118,
                kind = Kind.Flow,
                ctrls = new[]
                {
                    new Ctrl("A বস্তুর চার্জ, q<sub>A</sub>", "C", 1f, 100f, 1f, 50),
                    new Ctrl("মধ্যবর্তী দূরত্ব, r", "m", 1f, 20f, 0.5f, 5),
                    new Ctrl("মধ্যবর্তী বল, F", "N", 1e10f, 1e12f, 1e10f, 3.6e11)
                }
            },
            new Problem
            {
                id = 119,
                kind = Kind.Mid,
                ctrls = new[]
                {
                    new Ctrl("A গোলকের ব্যাসার্ধ, r<sub>A</sub>", "m", 0.05f, 1f, 0.05f, 0.15),
                    new Ctrl("A গোলকের বিভব, V<sub>A</sub>", "V", 1f, 50f, 1f, 12),
                    new Ctrl("B গোলকের ব্যাসার্ধ, r<sub>B</sub>", "m", 0.05f, 1f, 0.05f, 0.5),
                    new Ctrl("B গোলকের বিভব, V<sub>B</sub>", "V", 1f, 50f, 1f, 18),
                    new Ctrl("কেন্দ্রদ্বয়ের দূরত্ব", "m", 2f, 10f, 0.5f, 4),
                    new Ctrl("মধ্যবিন্দুর চার্জ, Q<sub>C</sub>", "C", 1f, 20f, 1f, 5)
                }
            },
            new Problem
            {
                id = 120,
                kind = Kind.Touch,
                ctrls = new[]
                {
                    new Ctrl("A গোলকের চার্জ, q₁", "C", -50f, 50f, 1f, -10),
                    new Ctrl("B গোলকের চার্জ, q₂", "C", -50f, 50f, 1f, 31),
                    new Ctrl("A গোলকের ব্যাসার্ধ, r₁", "cm", 1f, 10f, 0.5f, 3),
                    new Ctrl("B গোলকের ব্যাসার্ধ, r₂", "cm", 1f, 10f, 0.5f, 4),
                    new Ctrl("পৃষ্ঠ থেকে পৃষ্ঠের দূরত্ব", "m", 1f, 10f, 0.5f, 4)
                }
            },
            new Problem
            {
                id = 121,
                kind = Kind.Neutral,
                ctrls = new[]
                {
                    new Ctrl("P গোলকের চার্জ, q<sub>P</sub>", "C", -100f, 100f, 1f, 70),
                    new Ctrl("Q গোলকের চার্জ, q<sub>Q</sub>", "C", -100f, 100f, 1f, -30),
                    new Ctrl("কেন্দ্রদ্বয়ের দূরত্ব", "m", 0.5f, 5f, 0.1f, 1)
                }
            }
        };

        /// <summary>
        /// The serialized UI references below are filled by AutoWire when left empty in the
        /// inspector.
        /// </summary>
        [SerializeField] private TextMeshProUGUI exampleLabel;
        [SerializeField] private TextMeshProUGUI panelInfoTxt;
        [SerializeField] private TexDrawLib.TEXDraw eq1ExplanationTxt;
        [SerializeField] private TexDrawLib.TEXDraw eq1ResultTxt;
        [SerializeField] private PotentialGraph graph;
        [SerializeField] private Image resultPanel;
        [SerializeField] private TextMeshProUGUI resultLabel;

        [Header("UI (found in this section when left empty)")]
        public TMP_Dropdown modeDropdown;
        public Button playButton;
        public Button resetButton;

        [Header("Scene (found by name when left empty: Q1 Object, Q2 Object)")]
        public Transform sphereA;
        public Transform sphereB;

        [SerializeField] private TMP_FontAsset worldLabelFont;
        [SerializeField] private Material arrowMaterial;
        [SerializeField] private RectTransform labelUI;
        /// <summary>
        /// Created lazily by the first BuildStageLabel call. Every stage label goes through it.
        /// </summary>
        private SectionLabelUI _labelUi;

        /// <summary>
        /// One control row found under the row layout group. Label is its first direct text child
        /// and unit its second.
        /// </summary>
        private class Row
        {
            public GameObject root;
            public Slider slider;
            public TMP_InputField input;
            public TextMeshProUGUI label;
            public TextMeshProUGUI unit;
        }

        /// <summary>
        /// Current control values, indexed as in Current.ctrls. Six slots match the largest control
        /// list, the one with six controls.
        /// </summary>
        private readonly double[] _v = new double[6];
        private readonly List<Row> _rows = new List<Row>();
        private VerticalLayoutGroup _rowGroup;
        private float _questionSize;
        /// <summary>
        /// Tallest row height, measured once by FitRows and then reused, because row scaling
        /// changes later measurements.
        /// </summary>
        private float _rowHeight;
        /// <summary>
        /// -1 means no problem has loaded yet. Update skips its work until then, and ResetToFirst
        /// sets it back so OnModeChanged(0) is not ignored.
        /// </summary>
        private int _mode = -1;
        /// <summary>
        /// _playing is true during the animation and _playedOnce stays true after it until the next
        /// edit or load; G and the Stage* methods pick start or end states from the pair.
        /// _graphDirty asks Update for one graph redraw.
        /// </summary>
        private bool _playing, _playedOnce, _graphDirty;
        /// <summary>
        /// _playStart is the Time.time at which play began. _p is progress from 0 to 1, and it is
        /// held at 1 while not playing.
        /// </summary>
        private float _playStart, _p;

        // flow problems
        private double _va, _vb, _qa, _qb;
        /// <summary>
        /// Display names for A and B, their TeX subscripts, and _inA/_inB, each a name plus an
        /// opened size tag that StageFlow closes through its " C&lt;/size&gt;" suffix.
        /// </summary>
        private string _nameA, _nameB, _texA, _texB, _inA, _inB;
        /// <summary>
        /// +1 means electrons move A→B (A is at lower potential), -1 means B→A, and 0 means the
        /// potentials are equal.
        /// </summary>
        private int _dir;
        /// <summary>
        /// When set, Answer adds the charge each body ends with after joining. Only problem 118
        /// sets it.
        /// </summary>
        private bool _common;

        // midpoint problem
        private double _QA, _QB, _fac, _fbc, _net;
        /// <summary>
        /// True when the net force on the midpoint charge is within a relative 1e-9 of zero.
        /// </summary>
        private bool _eq;

        // touch problem
        private double _d, _f0, _f1, _Q1, _Q2;

        // neutral point problem
        private double? _x0, _x1, _shift;
        /// <summary>
        /// Charge on each sphere after touching; it is half the total.
        /// </summary>
        private double _each;

         //stage
        private readonly Dictionary<Transform, Body> _bodies = new Dictionary<Transform, Body>();
        /// <summary>
        /// Last colour tinted per transform, so Tint skips the renderer loop when the colour is
        /// unchanged.
        /// </summary>
        private readonly Dictionary<Transform, Color> _tintCache = new Dictionary<Transform, Color>();
        private Camera _cam;
        /// <summary>
        /// One shared property block for per-renderer tints, so tints never create new material
        /// instances.
        /// </summary>
        private MaterialPropertyBlock _mpb;
        private int _colorId, _legacyColorId;
        private Transform _root;
        private Vector3 _origin;
        private float _floorY;
        /// <summary>
        /// Set at the end of BuildStage; Update does not call ApplyStage before then.
        /// </summary>
        private bool _stageReady;

        /// <summary>
        /// Materials, meshes and other runtime objects made here. OnDestroy destroys them.
        /// </summary>
        private readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        private Material _glowFill;
        /// <summary>
        /// Stage-level parts hidden by ApplyStage's sweep unless Use marked them during the frame.
        /// </summary>
        private readonly List<Part> _parts = new List<Part>();

        /// <summary>
        /// Three arrow slots, indexed 0–2 by the Stage* methods; arrow 2 shows the net force and
        /// the shift.
        /// </summary>
        private readonly Part[] _arrowParts = new Part[3];
        private readonly LabArrow[] _arrows = new LabArrow[3];
        private StageLabel[] _labels;
        private Part _sphereC, _rodA, _baseA, _rodB, _baseB, _wire, _electrons;
        private Part _tubeA, _fillA, _tubeB, _fillB, _axis, _flash, _markA, _markA2;
        private Material _markMatA, _markMatA2;
        private Mesh _electronMesh;
        private Vector3[] _electronVerts;
        /// <summary>
        /// Must match BuildStage's hard-coded 16 octahedra and 96 vertices, because Electrons
        /// writes six vertices per electron into _electronVerts.
        /// </summary>
        private const int ElectronCount = 16;

        /// <summary>
        /// Wrapper for a stage object. The used flag is set by Use or Arrow and cleared each frame
        /// by ApplyStage.
        /// </summary>
        private class Part
        {
            public GameObject go;
            public bool used;
        }

        /// <summary>
        /// The prefix, suffix and value cache the last text so ShowValue skips rewriting it. Left
        /// records whether the label was built with a background.
        /// </summary>
        private class StageLabel
        {
            public SectionLabelUI.Item ui;
            public string prefix, suffix;
            public double value;
            public bool used, left;
        }

        /// <summary>
        /// Cached geometry of a sphere transform. baseScale and baseRadius are the bead mesh's
        /// original scale and radius; PlaceSphere rescales from them.
        /// </summary>
        private struct Body
        {
            public Vector3 localCenter;
            public float radius;
            public Transform mesh;
            public Vector3 baseScale;
            public float baseRadius;
        }

        /// <summary>Labels shown by the stage; each one indexes <see cref="_labels"/>.</summary>
        private enum Tag
        {
            NameA, NameB, VoltA, VoltB, LowA, LowB,
            Electron, Current, Hint,
            ChargeA, ChargeB, HalfA, HalfB, MidCharge,
            ForceAC, ForceBC, Net, Balance,
            RadiusA, RadiusB,
            Force,
            Gap,
            Distance,
            MarkA, MarkA2,
            Shift,
            /// <summary>
            /// Not a label: its value equals the number of tags and sizes the _labels array.
            /// </summary>
            Count
        }

        //background
        private Camera _bgCam;
        private CameraClearFlags _bgOldFlags;
        private Color _bgOldColor;

        //result
        private CanvasGroup _resCg;
        private RectTransform _resRt;
        private Sequence _resSeq;
        private bool _started;

        /// <summary>
        /// Clamped so the -1 start state still reads the first problem instead of indexing out of
        /// range.
        /// </summary>
        private Problem Current => Problems[Mathf.Clamp(_mode, 0, Problems.Length - 1)];

        // ------------------------------------------------------------- unity

        private void Awake()
        {
            // AutoWire must run before BuildStage, because the stage places the spheres it finds
            // and takes its label font from exampleLabel. CacheResultPanel comes last so the popup
            // starts hidden.
            _mpb = new MaterialPropertyBlock();
            _colorId = Shader.PropertyToID(colorProperty);
            _legacyColorId = Shader.PropertyToID("_Color");
            _cam = Camera.main;
            AutoWire();
            BuildStage();
            CacheResultPanel();
            if (graph != null && worldLabelFont != null) graph.labelFont = worldLabelFont;
        }

        private void Start()
        {
            // Listeners are attached here, after Awake has found the buttons, dropdown and rows.
            // Reset reloads the current problem's book values. Each row gets its listeners before
            // the first problem loads.
            SetButtonText(playButton, "Play");
            SetButtonText(resetButton, "Reset");
            playButton?.onClick.AddListener(StartPlay);
            resetButton?.onClick.AddListener(LoadProblem);
            modeDropdown?.onValueChanged.AddListener(OnModeChanged);
            for (var i = 0; i < _rows.Count; i++) SetupRow(i);
            _started = true;
            ResetToFirst();
        }

        private void Update()
        {
            // Order matters: _p is computed first and the stage drawn from it, the graph redrawn
            // if needed, and FinishPlay runs after the final frame at _p = 1 so the end state is
            // drawn before the popup. Example: flowDuration 6 and 3 s elapsed gives _p = 0.5.
            if (_mode < 0) return;
            _p = _playing
                ? Mathf.Clamp01((Time.time - _playStart) / Mathf.Max(Duration(), 0.1f))
                : 1f;
            if (_stageReady) ApplyStage();
            if (_playing || _graphDirty)
            {
                _graphDirty = false;
                UpdateGraph();
            }
            if (_playing && _p >= 1f) FinishPlay();
        }

        private void OnDisable()
        {
            // Stops the popup tween without jumping it to its end state.
            _resSeq?.Kill(false);
        }

        private void OnDestroy()
        {
            // Unity objects report false once destroyed, so objects already gone are skipped.
            foreach (var o in _owned)
            {
                if (o) Destroy(o);
            }
            _owned.Clear();
        }

        private Transform FindDeep(string childName)
        {
            // Searches all descendants, inactive ones included, in hierarchy order, and returns
            // the first whose trimmed name matches exactly; the component's own transform is
            // excluded.
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                if (t != transform && t.name.Trim() == childName) return t;
            }
            return null;
        }

        private T FindIn<T>(string childName) where T : Component
        {
            var t = FindDeep(childName);
            return t ? t.GetComponent<T>() : null;
        }

        private T FindUnder<T>(string parentName, bool last = false) where T : Component
        {
            // Looks only at the direct children of the named object. The first match wins, or the
            // last when last is true; the result label uses that to skip earlier text children.
            var p = FindDeep(parentName);
            if (!p) return null;
            T found = null;
            foreach (Transform child in p)
            {
                var c = child.GetComponent<T>();
                if (c)
                {
                    found = c;
                    if (!last) break;
                }
            }
            return found;
        }

        [ContextMenu("Auto Wire UI (this section)")]
        private void AutoWire()
        {
            // Each reference is looked up only when still empty, so inspector assignments win.
            if (!modeDropdown) modeDropdown = GetComponentInChildren<TMP_Dropdown>(true);
            if (!graph) graph = GetComponentInChildren<PotentialGraph>(true);
            if (!playButton) playButton = FindIn<Button>("PlayBtn");
            if (!resetButton) resetButton = FindIn<Button>("ResetBtn");
            if (!exampleLabel) exampleLabel = FindUnder<TextMeshProUGUI>("Math Show UI");
            if (!panelInfoTxt) panelInfoTxt = FindUnder<TextMeshProUGUI>("Data View");
            if (!eq1ExplanationTxt) eq1ExplanationTxt = FindIn<TexDrawLib.TEXDraw>("Panel Info Text");
            if (!eq1ResultTxt) eq1ResultTxt = FindUnder<TexDrawLib.TEXDraw>("Result Background");
            if (!resultPanel) resultPanel = FindIn<Image>("ResultPanel");
            if (!resultLabel) resultLabel = FindUnder<TextMeshProUGUI>("ResultPanel", true);
            if (!sphereA) sphereA = FindDeep("Q1 Object");
            if (!sphereB) sphereB = FindDeep("Q2 Object");

            // Its font size is saved as the largest size FitQuestion may use later.
            if (exampleLabel)
            {
                exampleLabel.textWrappingMode = TextWrappingModes.Normal;
                exampleLabel.enableAutoSizing = false;
                _questionSize = exampleLabel.fontSize;
            }

            _rows.Clear();
            // The first layout group whose direct children hold both a slider and an input field
            // becomes the row group. Groups without such children are skipped.
            foreach (var group in GetComponentsInChildren<VerticalLayoutGroup>(true))
            {
                foreach (Transform child in group.transform)
                {
                    var slider = child.GetComponentInChildren<Slider>(true);
                    var input = child.GetComponentInChildren<TMP_InputField>(true);
                    if (!slider || !input) continue;
                    var row = new Row { root = child.gameObject, slider = slider, input = input };
                    foreach (Transform part in child)
                    {
                        var text = part.GetComponent<TextMeshProUGUI>();
                        if (!text) continue;
                        if (!row.label) row.label = text;
                        else if (!row.unit) row.unit = text;
                    }
                    _rows.Add(row);
                }
                if (_rows.Count == 0) continue;
                _rowGroup = group;
                break;
            }
        }

        private void OnEnable()
        {
            // OnEnable runs before Start on first enable, so the guard leaves the first load to
            // Start; later re-enables start again from the first problem.
            if (_started) ResetToFirst();
        }

        private void ResetToFirst()
        {
            // The dropdown is set without notifying, so the only load comes from the explicit
            // OnModeChanged(0) call.
            if (modeDropdown) modeDropdown.SetValueWithoutNotify(0);
            _mode = -1;
            OnModeChanged(0);
        }

        private void OnModeChanged(int mode)
        {
            // Reselecting the loaded problem does nothing. Resetting to its book values goes
            // through the Reset button's LoadProblem call.
            mode = Mathf.Clamp(mode, 0, Problems.Length - 1);
            if (_mode == mode) return;
            _mode = mode;
            LoadProblem();
        }

        private void LoadProblem()
        {
            // Values are restored before rows change. Only as many rows are shown as the problem
            // has controls, and FitRows then scales them into the panel. Refresh runs before
            // FitQuestion so the question text is the one being fitted.
            for (var i = 0; i < Current.ctrls.Length; i++) _v[i] = Current.ctrls[i].book;
            _playing = false;
            _playedOnce = false;
            for (var i = 0; i < _rows.Count; i++)
            {
                var row = _rows[i];
                var on = i < Current.ctrls.Length;
                if (row.root.activeSelf != on) row.root.SetActive(on);
                if (!on) continue;
                var ctrl = Current.ctrls[i];
                if (row.label) row.label.text = Utilities.TextRenderSystem.MultiLangText.Process(ctrl.label);
                if (row.unit) row.unit.text = "[" + ctrl.unit + "]";
                // Continuous values are allowed; the slider listener does its own step snapping,
                // which also handles fractional steps such as 0.05.
                row.slider.wholeNumbers = false;
                row.slider.minValue = ctrl.min;
                row.slider.maxValue = ctrl.max;
                // A range change can clamp the slider and fire its listener, so the book value is
                // restored here.
                _v[i] = ctrl.book;
                row.slider.SetValueWithoutNotify((float)_v[i]);
                SetInput(row.input, _v[i]);
            }
            FitRows(Current.ctrls.Length);
            HideResultInstant();
            _labelUi?.Resize();
            Refresh();
            FitQuestion();
        }

        private void FitQuestion()
        {
            // Auto-sizing runs once to find the largest size that fits between 45% and 100% of the
            // saved size. That size, reduced by 5%, is then fixed so later text changes do not
            // resize it.
            if (!exampleLabel || _questionSize <= 0f) return;
            exampleLabel.fontSizeMax = _questionSize;
            exampleLabel.fontSizeMin = _questionSize * 0.45f;
            exampleLabel.enableAutoSizing = true;
            exampleLabel.ForceMeshUpdate();
            var fit = exampleLabel.fontSize;
            exampleLabel.enableAutoSizing = false;
            exampleLabel.fontSize = fit * 0.95f;
        }

        private void FitRows(int count)
        {
            // The space left for rows is the group height minus padding, the heights of other
            // active children, and the spacing between active children. Example: 300 units
            // available, six rows of 60 units gives a scale of 300/360 ≈ 0.83. The scale is
            // clamped to 0.3–1, and childScaleHeight makes the layout use the scaled heights.
            if (!_rowGroup || count == 0) return;
            if (_rowHeight <= 0f)
            {
                foreach (var row in _rows) _rowHeight = Mathf.Max(_rowHeight, ((RectTransform)row.root.transform).rect.height);
            }
            if (_rowHeight <= 0f) return;
            var available = ((RectTransform)_rowGroup.transform).rect.height - _rowGroup.padding.vertical;
            var active = 0;
            foreach (Transform child in _rowGroup.transform)
            {
                if (!child.gameObject.activeSelf) continue;
                active++;
                if (_rows.Exists(r => r.root == child.gameObject)) continue;
                available -= ((RectTransform)child).rect.height * child.localScale.y;
            }
            available -= _rowGroup.spacing * Mathf.Max(active - 1, 0);
            var scale = Mathf.Clamp(available / (count * _rowHeight), 0.3f, 1f);
            _rowGroup.childScaleHeight = true;
            foreach (var row in _rows) row.root.transform.localScale = new Vector3(scale, scale, 1f);
        }

        private void SetupRow(int index)
        {
            // Each listener captures its row index and ignores events for rows beyond the current
            // problem's controls.
            var row = _rows[index];
            row.slider.onValueChanged.AddListener(raw =>
            {
                var ctrl = Current.ctrls;
                if (index >= ctrl.Length) return;
                var step = ctrl[index].step;
                // Snaps to the control's step, then rounds to six decimals to remove float noise.
                // Example: raw 3.37 with step 0.5 gives Round(6.74) = 7, so 3.5. Math.Round uses
                // banker's rounding, so an exact half goes to the even multiple.
                double v = step > 0f ? Math.Round(raw / step) * step : raw;
                v = Math.Round(v, 6);
                row.slider.SetValueWithoutNotify((float)v);
                SetInput(row.input, v);
                OnValueEdited(index, v);
            });

            row.input.onValueChanged.AddListener(text =>
            {
                var ctrl = Current.ctrls;
                if (index >= ctrl.Length) return;
                double v;
                // Text that does not parse is ignored. Valid text is clamped to the control's
                // range but not snapped to its step, and the field is left as typed so editing is
                // not disturbed.
                if (!double.TryParse(text, NumberStyles.Float, Inv, out v)) return;
                v = Math.Max(ctrl[index].min, Math.Min(ctrl[index].max, v));
                row.slider.SetValueWithoutNotify((float)v);
                OnValueEdited(index, v);
            });

            row.input.onEndEdit.AddListener(_ =>
            {
                // When editing ends, the field is rewritten in the standard format of the stored
                // value, which may differ from what was typed after clamping.
                if (index < Current.ctrls.Length) SetInput(row.input, _v[index]);
            });
        }

        private void OnValueEdited(int index, double v)
        {
            // Any edit cancels play and the answer popup, so the stage returns to its pre-play
            // state with the new values.
            _v[index] = v;
            _playing = false;
            _playedOnce = false;
            HideResultInstant();
            Refresh();
        }

        private static void SetInput(TMP_InputField input, double v)
        {
            // Zero prints as "0". Magnitudes from 0.001 up to 1e5 print with up to four decimals,
            // and the rest in exponent form; for example 3.6e11 becomes "3.6e+11". The text is
            // rewritten only when it changes.
            if (!input) return;
            var a = Math.Abs(v);
            var text = a == 0 ? "0"
                : a >= 0.001 && a < 1e5 ? v.ToString("0.####", Inv) : v.ToString("0.###e+0", Inv);
            if (input.text == text) return;
            input.SetTextWithoutNotify(text);
            input.ForceLabelUpdate();
        }

        //where the combined field of q1 and q2 is zero

        private static double? NeutralPoint(double q1, double q2, double d)
        {
            // Returns the distance from q1 along the line toward q2, or null when either charge is
            // zero or opposite charges have equal magnitude. Like signs put the point between
            // them, at d·√|q1|/(√|q1|+√|q2|). Unlike signs put it outside, beyond the smaller
            // charge. Example: 70, -30, d = 1 gives 1 + 1/(√70/√30 − 1) ≈ 2.896 m, past q2; a
            // negative result lies on q1's far side.
            if (q1 == 0 || q2 == 0) return null;
            var ra = Math.Sqrt(Math.Abs(q1));
            var rb = Math.Sqrt(Math.Abs(q2));
            if (q1 * q2 > 0) return d * ra / (ra + rb);
            if (Math.Abs(ra - rb) < 1e-12) return null;
            return ra > rb ? d + d / (ra / rb - 1) : -d / (rb / ra - 1);
        }

        //solve
        private void Solve()
        {
            // Every case reads _v by the control order in Problems and writes only the fields its
            // kind uses; the flow direction is then derived for Flow problems.
            switch (Current.id)
            {
                case 116:
                {
                    _vb = _v[2] / _v[0];
                    _va = _v[3] / _v[1];
                    _qa = _v[0];
                    _qb = _v[1];
                    _nameA = "q₁";
                    _nameB = "q₂";
                    _texA = "q_1";
                    _texB = "q_2";
                    _common = false;
                    break;
                }
                case 117:
                {
                    // Both potentials divide by the same test charge. The body charges are fixed
                    // at the values printed in the question text. Book values: 200/5 = 40 V and
                    // 300/5 = 60 V.
                    _va = _v[1] / _v[0];
                    _vb = _v[2] / _v[0];
                    _qa = 200;
                    _qb = 400;
                    _nameA = "১ম বস্তু";
                    _nameB = "২য় বস্তু";
                    _texA = "1";
                    _texB = "2";
                    _common = false;
                    break;
                }
                case 118:
                {
                    _qa = _v[0];
                    // q_B comes from Coulomb's law solved for the second charge. Book values:
                    // 3.6e11·25/(9e9·50) = 20 C, so V_A = 9e10 V and V_B = 3.6e10 V, and electrons
                    // flow B→A.
                    _qb = _v[2] * _v[1] * _v[1] / (K * _v[0]);
                    _va = K * _qa / _v[1];
                    _vb = K * _qb / _v[1];
                    _nameA = "A";
                    _nameB = "B";
                    _texA = "A";
                    _texB = "B";
                    _common = true;
                    break;
                }
                case 119:
                {
                    // Sphere charges come from Q = V·r/k, and each force acts over half the centre
                    // distance. Book values: Q_A = 2e-10 C, Q_B = 1e-9 C, F_AC = 2.25 N, F_BC =
                    // 11.25 N, net 9 N.
                    var d = _v[4] / 2;
                    _QA = _v[1] * _v[0] / K;
                    _QB = _v[3] * _v[2] / K;
                    _fac = K * _QA * _v[5] / (d * d);
                    _fbc = K * _QB * _v[5] / (d * d);
                    _net = _fbc - _fac;
                    _eq = Math.Abs(_net) < 1e-9 * Math.Max(_fac, _fbc);
                    break;
                }
                case 120:
                {
                    // Radii are entered in cm and converted to m. The centre distance adds both
                    // radii to the surface gap. Book values: d = 4.07 m, F ≈ -1.684e11 N before
                    // touching, and 9 C and 12 C after, giving F′ ≈ 5.87e10 N.
                    var rA = _v[2] / 100;
                    var rB = _v[3] / 100;
                    var qc = _v[0] + _v[1];
                    _d = rA + _v[4] + rB;
                    _f0 = K * _v[0] * _v[1] / (_d * _d);
                    // after touching, the charge splits in proportion to the radii
                    _Q1 = qc * rA / (rA + rB);
                    _Q2 = qc * rB / (rA + rB);
                    _f1 = K * _Q1 * _Q2 / (_d * _d);
                    break;
                }
                default:
                {
                    _x0 = NeutralPoint(_v[0], _v[1], _v[2]);
                    //touching the two spheres and moving them back apart
                    _each = (_v[0] + _v[1]) / 2;
                    // Equal shared charges put the new neutral point at the midpoint; zero total
                    // charge leaves none. Book values: each = 20 C, x′ = 0.5 m, shift ≈ |2.896 −
                    // 0.5| ≈ 2.396 m.
                    _x1 = _each == 0 ? (double?)null : _v[2] / 2;
                    _shift = _x0.HasValue && _x1.HasValue ? Math.Abs(_x0.Value - _x1.Value) : (double?)null;
                    break;
                }
            }

            if (Current.kind != Kind.Flow) return;
            // The tolerance is relative to the larger potential, with a floor of 1, so tiny float
            // differences count as equal potentials. Electrons move from the lower potential to
            // the higher.
            _dir = Math.Abs(_va - _vb) < 1e-12 * Math.Max(Math.Max(Math.Abs(_va), Math.Abs(_vb)), 1)
                ? 0 : _va < _vb ? 1 : -1;
            _inA = _nameA + "\n<size=75%>";
            _inB = _nameB + "\n<size=75%>";
        }

        private static string N(double v)
        {
            // Plain-text number format, taken from ElectricFieldLab.
            return ElectricFieldLab.Plain(v);
        }

        private static string T(double v)
        {
            // TeX number format, taken from ElectricFieldLab.
            return ElectricFieldLab.Tex(v);
        }

        private static string S(double v)
        {
            // Adds "+" only to positive values; zero and negatives get no added sign.
            return (v > 0 ? "+" : "") + N(v);
        }

        //question
        private string Question()
        {
            // The question text embeds the live _v values, so it changes with each slider edit;
            // fixed numbers in the text are not controls.
            switch (Current.id)
            {
                case 116:
                    return "q₁ (" + N(_v[0]) + " C) ও q₂ (" + N(_v[1]) + " C) ধনাত্মকভাবে আহিত দুটো বস্তুকে পরস্পর হতে 20 m দূরত্বে স্থাপন করা হলো। q₁ বস্তুকে q₂ এর তড়িৎক্ষেত্রে এবং q₂ বস্তুকে q₁ এর তড়িৎক্ষেত্রে আনতে যথাক্রমে " + N(_v[2]) + " J এবং " + N(_v[3]) + " J কাজ সম্পন্ন করতে হয়। q₁ ও q₂ কে পরিবাহী তার দ্বারা সংযুক্ত করলে ইলেকট্রনের প্রবাহ কেমন হবে? গাণিতিক যুক্তি দাও। [য.বো. '১৫]";
                case 117:
                    return "200C ও 400C আধানের দুটি বস্তুকে পরস্পর হতে 10m দূরত্বে স্থাপন করা হলো। অসীম হতে +" + N(_v[0]) + "C আধানকে প্রথম ও দ্বিতীয় বস্তুর তড়িৎক্ষেত্রে আনতে কৃতকাজ যথাক্রমে " + N(_v[1]) + "J ও " + N(_v[2]) + "J। বস্তুদ্বয়কে পরিবাহী তার দ্বারা যুক্ত করলে ইলেকট্রন প্রবাহের দিক কেমন হবে? [য.বো. '১৭]";
                case 118:
                    return "A ও B বস্তুদ্বয় একই আকৃতির এবং একই উপাদান দ্বারা গঠিত। A-এর চার্জ +" + N(_v[0]) + " C, মধ্যবর্তী দূরত্ব " + N(_v[1]) + " m, F = " + N(_v[2]) + " N, C = 9 × 10<sup>9</sup> Nm²C⁻²। 'A' ও 'B' বস্তুকে পরিবাহী তার দ্বারা যুক্ত করলে ইলেকট্রনের প্রবাহ কোন দিকে যাবে বিশ্লেষণ কর। [ব.বো. '১৯]";
                case 119:
                    return N(_v[0]) + "m ও " + N(_v[2]) + "m ব্যাসার্ধের দুইটি চার্জিত গোলকের বিভব " + N(_v[1]) + "V ও " + N(_v[3]) + "V। এদের কেন্দ্রের মধ্যবর্তী দূরত্ব " + N(_v[4]) + "m। গোলকদ্বয়ের কেন্দ্র সংযোজক রেখার মধ্যবিন্দুতে " + N(_v[5]) + "C আধান স্থাপন করলে সেটি সাম্যাবস্থায় থাকবে কি? গাণিতিকভাবে বিশ্লেষণ কর। [চ.বো. '২৫]";
                case 120:
                    return "ব্যাসার্ধ " + N(_v[2]) + "cm ও " + N(_v[3]) + "cm এর দুটি গোলক A (" + S(_v[0]) + "C) ও B (" + S(_v[1]) + "C), মাঝে " + N(_v[4]) + " m ফাঁকা। A ও B গোলকদ্বয় স্পর্শ করে যথাস্থানে রেখে দিলে এদের মধ্যকার বলের কী পরিবর্তন হবে? বিশ্লেষণপূর্বক মতামত দাও। [সি.বো. '২০]";
                default:
                    return "P ও Q একই উপাদান দ্বারা গঠিত সমান ব্যাসার্ধের গোলক (" + S(_v[0]) + " C ও " + S(_v[1]) + " C), কেন্দ্রদ্বয়ের দূরত্ব " + N(_v[2]) + " m। চার্জদ্বয় স্পর্শ করিয়ে পূর্বের অবস্থায় রেখে দিলে চার্জদ্বয়ের সংযোগরেখা বরাবর নিরপেক্ষ বিন্দুর অবস্থান পূর্বের তুলনায় কীরূপ পরিবর্তন হবে? [চ.বো. '২৪]";
            }
        }

        //given
        private string Given()
        {
            // The given-data block. Problem 120 reads _d, so Solve must run before this.
            switch (Current.id)
            {
                case 116:
                    return "এখানে,\nকাজ, W₁ = " + N(_v[2]) + " J\nকাজ, W₂ = " + N(_v[3]) + " J\nq₁ = " + N(_v[0]) + " C\nq₂ = " + N(_v[1]) + " C\nq₁ ও q₂ বস্তুর বিভব = ?";
                case 117:
                    return "এখানে,\nআধান, q = +" + N(_v[0]) + " C\nকাজ, W₁ = " + N(_v[1]) + " J\nকাজ, W₂ = " + N(_v[2]) + " J\nতড়িৎ বিভব, V₁ ও V₂ = ?";
                case 118:
                    return "এখানে,\nধ্রুবক, C = 9 × 10<sup>9</sup> Nm²C⁻²\nq<sub>A</sub> = +" + N(_v[0]) + " C\nদূরত্ব, r = " + N(_v[1]) + " m\nবল, F = " + N(_v[2]) + " N\nV<sub>A</sub>, q<sub>B</sub>, V<sub>B</sub> = ?";
                case 119:
                    return "এখানে,\nr<sub>A</sub> = " + N(_v[0]) + " m, V<sub>A</sub> = " + N(_v[1]) + " V\nr<sub>B</sub> = " + N(_v[2]) + " m, V<sub>B</sub> = " + N(_v[3]) + " V\nQ<sub>C</sub> = " + N(_v[5]) + " C\nদূরত্ব, d = " + N(_v[4]) + "/2 = " + N(_v[4] / 2) + " m\nF<sub>AC</sub> = F<sub>BC</sub> কি?";
                case 120:
                    return "এখানে,\nq₁ = " + S(_v[0]) + " C, q₂ = " + S(_v[1]) + " C\nr₁ = " + N(_v[2]) + " cm = " + N(_v[2] / 100) + " m\nr₂ = " + N(_v[3]) + " cm = " + N(_v[3] / 100) + " m\nd = " + N(_v[2] / 100) + " + " + N(_v[4]) + " + " + N(_v[3] / 100) + " = " + N(_d) + " m\nস্পর্শের আগে ও পরে F = ?";
                default:
                    return "এখানে,\nq<sub>P</sub> = " + S(_v[0]) + " C\nq<sub>Q</sub> = " + S(_v[1]) + " C\nকেন্দ্রদ্বয়ের দূরত্ব = " + N(_v[2]) + " m\nk = 9 × 10<sup>9</sup> Nm²C⁻²\nনিরপেক্ষ বিন্দুর সরণ = ?";
            }
        }

        //steps
        private string StepsTex()
        {
            // Each step shows the formula, the substituted values coloured through Var, and the
            // solved result from Solve's fields.
            switch (Current.id)
            {
                case 116:
                    return
                        "\\quad V = \\frac{W}{q} \\\\" +
                        "\\quad V_{q_2} = \\frac{W_1}{q_1} = \\frac{" + Var(ColC, _v[2]) + "\\ \\text{J}}{" + Var(ColA, _v[0]) + "\\ \\text{C}} = " + T(_vb) + "\\ \\text{V} \\\\" +
                        "\\quad V_{q_1} = \\frac{W_2}{q_2} = \\frac{" + Var(ColC, _v[3]) + "\\ \\text{J}}{" + Var(ColB, _v[1]) + "\\ \\text{C}} = " + T(_va) + "\\ \\text{V}";
                case 117:
                    return
                        "\\quad V = \\frac{W}{q} \\\\" +
                        "\\quad V_1 = \\frac{W_1}{q} = \\frac{" + Var(ColB, _v[1]) + "\\ \\text{J}}{" + Var(ColA, _v[0]) + "\\ \\text{C}} = " + T(_va) + "\\ \\text{V} \\\\" +
                        "\\quad V_2 = \\frac{W_2}{q} = \\frac{" + Var(ColC, _v[2]) + "\\ \\text{J}}{" + Var(ColA, _v[0]) + "\\ \\text{C}} = " + T(_vb) + "\\ \\text{V}";
                case 118:
                    return
                        "\\quad V_A = C \\frac{q_A}{r} = 9 \\times 10^{9} \\times \\frac{" + Var(ColA, _v[0]) + "}{" + Var(ColB, _v[1]) + "} = " + T(_va) + "\\ \\text{V} \\\\" +
                        "\\quad q_B = \\frac{F r^2}{C q_A} = \\frac{" + Var(ColC, _v[2]) + " \\times " + Var(ColB, _v[1]) + "^2}{9 \\times 10^{9} \\times " + Var(ColA, _v[0]) + "} = " + T(_qb) + "\\ \\text{C} \\\\" +
                        "\\quad V_B = C \\frac{q_B}{r} = 9 \\times 10^{9} \\times \\frac{" + T(_qb) + "}{" + Var(ColB, _v[1]) + "} = " + T(_vb) + "\\ \\text{V}";
                case 119:
                    return
                        "\\quad Q_A = \\frac{V_A r_A}{k} = " + T(_QA) + "\\ \\text{C}, \\quad Q_B = \\frac{V_B r_B}{k} = " + T(_QB) + "\\ \\text{C} \\\\" +
                        "\\quad F_{AC} = k \\frac{Q_A Q_C}{d^2} = 9 \\times 10^{9} \\times \\frac{" + T(_QA) + " \\times " + Var(ColC, _v[5]) + "}{" + T(_v[4] / 2) + "^2} = " + T(_fac) + "\\ \\text{N} \\\\" +
                        "\\quad F_{BC} = k \\frac{Q_B Q_C}{d^2} = 9 \\times 10^{9} \\times \\frac{" + T(_QB) + " \\times " + Var(ColC, _v[5]) + "}{" + T(_v[4] / 2) + "^2} = " + T(_fbc) + "\\ \\text{N}";
                case 120:
                    return
                        "\\quad F = k \\frac{q_1 q_2}{d^2} = 9 \\times 10^{9} \\times \\frac{(" + Var(ColA, _v[0]) + ") \\times (" + Var(ColB, _v[1]) + ")}{(" + T(_d) + ")^2} = " + T(_f0) + "\\ \\text{N} \\\\" +
                        "\\quad Q_1 + Q_2 = " + T(_v[0] + _v[1]) + "\\ \\text{C}, \\quad \\frac{Q_1}{Q_2} = \\frac{r_1}{r_2} = \\frac{" + T(_v[2]) + "}{" + T(_v[3]) + "} \\\\" +
                        "\\quad Q_1 = " + T(_Q1) + "\\ \\text{C}, \\quad Q_2 = " + T(_Q2) + "\\ \\text{C} \\\\" +
                        "\\quad F' = 9 \\times 10^{9} \\times \\frac{" + T(_Q1) + " \\times " + T(_Q2) + "}{(" + T(_d) + ")^2} = " + T(_f1) + "\\ \\text{N}";
                default:
                    var d = _v[2];
                    string balance;
                    if (!_x0.HasValue) balance = "\\quad E_P + E_Q \\neq 0 \\\\";
                    else if (_v[0] * _v[1] < 0)
                    {
                        // Equation for opposite charges. Despite their names, aSmall holds the
                        // larger magnitude and aBig the smaller, and x is measured beyond the
                        // smaller charge. With 70 and -30 over 1 m: x = 1/(√(70/30) − 1) ≈ 1.896
                        // m, which is _x0 − d.
                        var big = Math.Abs(_v[0]) > Math.Abs(_v[1]);
                        var aBig = big ? Math.Abs(_v[1]) : Math.Abs(_v[0]);
                        var aSmall = big ? Math.Abs(_v[0]) : Math.Abs(_v[1]);
                        var x = big ? _x0.Value - d : -_x0.Value;
                        balance = "\\quad \\frac{" + T(aSmall) + "}{(" + T(d) + " + x)^2} = \\frac{" + T(aBig) + "}{x^2} \\Rightarrow x = \\frac{" + T(d) + "}{\\sqrt{" + T(aSmall) + "/" + T(aBig) + "} - 1} = " + T(x) + "\\ \\text{m} \\\\";
                    }
                    else balance = "\\quad \\frac{x}{" + T(d) + " - x} = \\sqrt{\\frac{" + T(Math.Abs(_v[0])) + "}{" + T(Math.Abs(_v[1])) + "}} \\Rightarrow x = " + T(_x0.Value) + "\\ \\text{m} \\\\";
                    return balance + "\\quad Q_P = Q_Q = \\frac{" + Var(ColA, _v[0]) + " + (" + Var(ColB, _v[1]) + ")}{2} = " + T(_each) + "\\ \\text{C} \\\\" +
                        (_x1.HasValue ? "\\quad x' = \\frac{d}{2} = " + T(_x1.Value) + "\\ \\text{m}" : "\\quad E = 0");
            }
        }

        private static string ForceKind(double f)
        {
            // Sign convention of the force products: a negative value means attraction, positive
            // repulsion, and zero means no force.
            return f < 0 ? "আকর্ষণ" : f > 0 ? "বিকর্ষণ" : "কোনো বল নেই";
        }

        private static string Var(string hex, double v)
        {
            // Wraps a value in a TeX colour command so given inputs stand out in the steps.
            return "\\color{" + hex + "}{" + T(v) + "}";
        }

        //result
        private string ResultTex()
        {
            // The boxed result follows the same branches as Answer, keyed on the problem kind.
            switch (Current.kind)
            {
                case Kind.Flow:
                    return _dir == 0
                        ? "\\quad \\therefore \\boxed{V_{" + _texA + "} = V_{" + _texB + "}}"
                        : _dir > 0
                            ? "\\quad \\therefore \\boxed{e^{-}: " + _texA + " \\rightarrow " + _texB + "}"
                            : "\\quad \\therefore \\boxed{e^{-}: " + _texB + " \\rightarrow " + _texA + "}";
                case Kind.Mid:
                    return _eq ? "\\quad \\therefore \\boxed{F_{AC} = F_{BC}}" : "\\quad \\therefore \\boxed{F_{AC} \\neq F_{BC}}";
                case Kind.Touch:
                    return "\\quad \\therefore \\boxed{F' = " + T(_f1) + "\\ \\text{N}}";
                default:
                    return _shift.HasValue ? "\\quad \\therefore \\boxed{AA' = " + T(_shift.Value) + "\\ \\text{m}}" : "\\quad \\therefore \\boxed{-}";
            }
        }

         //answer
        private string Answer()
        {
            switch (Current.kind)
            {
                case Kind.Flow:
                {
                    var a = _dir == 0
                        ? "বিভব সমান, তাই কোনো ইলেকট্রন প্রবাহ হবে না।"
                        : _dir > 0
                            ? "ইলেকট্রন " + _nameA + " থেকে " + _nameB + "-এর দিকে যাবে।"
                            : "ইলেকট্রন " + _nameB + " থেকে " + _nameA + "-এর দিকে যাবে।";
                    // Joined bodies end with equal shares of the total. With 118's book values:
                    // (50 + 20)/2 = 35 C.
                    return _common ? a + " যুক্ত করার পর প্রতিটিতে " + N((_qa + _qb) / 2) + " C।" : a;
                }
                case Kind.Mid:
                    return _eq
                        ? "মধ্যবিন্দুতে চার্জটি সাম্যাবস্থায় থাকবে।"
                        : "মধ্যবিন্দুতে চার্জটি সাম্যাবস্থায় থাকবে না। লব্ধি বল " + N(Math.Abs(_net)) + " N, " + (_net > 0 ? "A" : "B") + " গোলকের দিকে।";
                case Kind.Touch:
                    return "স্পর্শের আগে " + N(Math.Abs(_f0)) + " N " + ForceKind(_f0) + "; পরে " + N(Math.Abs(_f1)) + " N " + ForceKind(_f1) + "।";
                default:
                    return _shift.HasValue ? "নিরপেক্ষ বিন্দু " + N(_shift.Value) + " m সরে দুই গোলকের মধ্যবিন্দুতে আসবে।" : "এই মানে নিরপেক্ষ বিন্দুর সরণ নির্ণয় করা যায় না।";
            }
        }

        //playback

        /// <summary>How long the current problem plays, in seconds.</summary>
        private float Duration()
        {
            switch (Current.kind)
            {
                case Kind.Mid: return midDuration;
                case Kind.Touch: return touchDuration;
                case Kind.Neutral: return neutralDuration;
                default: return flowDuration;
            }
        }

        private static float Smooth(float x)
        {
            // Smoothstep 3x² − 2x³ on the clamped input, so each animation window starts and ends
            // at zero speed.
            x = Mathf.Clamp01(x);
            return x * x * (3f - 2f * x);
        }

        /// <summary>How far the animation has travelled over [<paramref name="a"/>, <paramref name="b"/>].</summary>
        private float G(float a, float b)
        {
            // While playing, this maps _p inside [a, b] onto an eased 0–1; for example G(0.3, 1)
            // at _p = 0.65 is Smooth(0.5) = 0.5. When not playing, it returns the end state after
            // a play. Before any play it returns the start state, except for Mid problems, which
            // show fully at once.
            return _playing ? Smooth((_p - a) / (b - a)) : _playedOnce || Current.kind == Kind.Mid ? 1f : 0f;
        }

        private void StartPlay()
        {
            // Play always restarts from zero, and any shown answer is hidden.
            _playing = true;
            _playedOnce = true;
            _playStart = Time.time;
            HideResultInstant();
        }

        private void FinishPlay()
        {
            // _graphDirty forces one last graph redraw at the end state, since Update only redraws
            // every frame while playing.
            _playing = false;
            _graphDirty = true;
            if (resultLabel) resultLabel.text = Utilities.TextRenderSystem.MultiLangText.Process(Answer());
            PopResult();
        }

        private static void SetButtonText(Button button, string text)
        {
            // Looks in the button's children, inactive ones included, so buttons without a label
            // are skipped.
            var label = button ? button.GetComponentInChildren<TMP_Text>(true) : null;
            if (label) label.text = text;
        }

        private void Refresh()
        {
            // Solve runs first because every text builder reads its fields. Marking the graph
            // dirty lets the next Update redraw it once.
            Solve();
            if (exampleLabel) exampleLabel.text = Utilities.TextRenderSystem.MultiLangText.Process(Question());
            if (panelInfoTxt) panelInfoTxt.text = Utilities.TextRenderSystem.MultiLangText.Process(Given());
            if (eq1ExplanationTxt) eq1ExplanationTxt.text = StepsTex();
            if (eq1ResultTxt) eq1ResultTxt.text = ResultTex();
            _graphDirty = true;
        }

        //graph
        private void UpdateGraph()
        {
            if (!graph) return;
            switch (Current.kind)
            {
                case Kind.Flow:
                {
                    var flow = G(0.3f, 1f);
                    // The bars slide from their own potentials to the shared mean as flow rises.
                    // With 116's book values they meet at (0.375 + 0.833)/2 ≈ 0.604 V. The mean
                    // reference line appears only once flow has begun.
                    var max = Math.Max(Math.Abs(_va), Math.Abs(_vb));
                    var mid = (_va + _vb) / 2;
                    var shownA = _va + (mid - _va) * flow;
                    var shownB = _vb + (mid - _vb) * flow;

                    _barNames[0] = _nameA;
                    _barNames[1] = _nameB;
                    _barValues[0] = shownA;
                    _barValues[1] = shownB;
                    _barColors[0] = _va < _vb ? negativeColor : positiveColor;
                    _barColors[1] = _vb < _va ? negativeColor : positiveColor;
                    _barTags[0] = _barTags[1] = null;

                    graph.ShowBars("বিভবের তুলনা (তার যুক্ত করলে সমান হয়)",
                        _barNames, _barValues, _barColors, max * 1.15, false, "V (ভোল্ট)",
                        flow > 0f ? mid : double.NaN, "সমান বিভব", _barTags, 2);
                    break;
                }
                case Kind.Mid:
                {
                    // Both force bars grow in the 0.25–0.6 window and the net bar in 0.6–0.8,
                    // matching the stage arrows' timing.
                    var seam = G(0.25f, 0.6f);
                    var bal = G(0.6f, 0.8f);
                    _barNames[0] = "F<sub>AC</sub> (B-এর দিকে)";
                    _barNames[1] = "F<sub>BC</sub> (A-এর দিকে)";
                    _barNames[2] = "লব্ধি";
                    _barValues[0] = _fac * seam;
                    _barValues[1] = _fbc * seam;
                    _barValues[2] = Math.Abs(_net) * bal;
                    _barColors[0] = BarGold;
                    _barColors[1] = fieldColor;
                    _barColors[2] = Muted;
                    _barTags[0] = _barTags[1] = _barTags[2] = null;

                    graph.ShowBars("মধ্যবিন্দুর চার্জের উপর দুই বল",
                        _barNames, _barValues, _barColors, Math.Max(_fac, _fbc) * 1.15, false, "F (N)", double.NaN, null, _barTags, 3);
                    break;
                }
                case Kind.Touch:
                {
                    _barNames[0] = "স্পর্শের আগে";
                    _barNames[1] = "স্পর্শের পরে";
                    _barValues[0] = Math.Abs(_f0);
                    // The before-touch bar stays full; the after-touch bar grows in the 0.5–0.8
                    // window, after the charges have been shared on the stage.
                    _barValues[1] = Math.Abs(_f1) * G(0.5f, 0.8f);
                    _barColors[0] = fieldColor;
                    _barColors[1] = BarGold;
                    _barTags[0] = ForceKind(_f0);
                    _barTags[1] = ForceKind(_f1);
                    graph.ShowBars("স্পর্শের আগে ও পরে বল",
                        _barNames, _barValues, _barColors, Math.Max(Math.Abs(_f0), Math.Abs(_f1)) * 1.15, false, "|F| (N)", double.NaN, null, _barTags, 2);
                    break;
                }
                default:
                {
                    var d = _v[2];
                    // The graph's x range is the same one StageNeutral uses, so graph markers and
                    // stage markers line up.
                    NeutralRange(out var lo, out var hi);
                    //resting marks reveal once the move has finished
                    var show = _playing ? _p >= 0.55f : _playedOnce;
                    _charges.Clear();
                    _charges.Add(new PotentialGraph.Marker(0, Muted, "P"));
                    _charges.Add(new PotentialGraph.Marker(d, Muted, "Q"));
                    _marks.Clear();
                    if (_x0.HasValue) _marks.Add(new PotentialGraph.Marker(_x0.Value, BarGold, "A"));
                    if (show && _x1.HasValue) _marks.Add(new PotentialGraph.Marker(_x1.Value, fieldColor, "A′"));

                    graph.ShowField("সংযোগরেখা বরাবর তড়িৎ প্রাবল্য E(x)", "x (m, P থেকে)", "E (লগ স্কেল)",
                        d, _v[0], _v[1], show ? Muted : BarGold,
                        show,
                        show && _each != 0, _each, fieldColor,
                        lo, hi, _charges, _marks);
                    break;
                }
            }
        }

        private void NeutralRange(out double lo, out double hi)
        {
            // The range spans both spheres and every neutral point that exists, padded by 35% of d
            // on each side. Book values: 0 to 2.896 becomes -0.35 to about 3.246.
            var d = _v[2];
            lo = 0;
            hi = d;
            if (_x0.HasValue)
            {
                lo = Math.Min(lo, _x0.Value);
                hi = Math.Max(hi, _x0.Value);
            }
            if (_x1.HasValue)
            {
                lo = Math.Min(lo, _x1.Value);
                hi = Math.Max(hi, _x1.Value);
            }
            lo -= 0.35 * d;
            hi += 0.35 * d;
        }

        //result popup

        private void CacheResultPanel()
        {
            // A CanvasGroup is added if missing so alpha can hide the panel. The panel is then
            // activated while transparent and click-through, which leaves it ready for PopResult
            // to tween.
            if (!resultPanel) return;
            _resRt = resultPanel.rectTransform;
            _resCg = resultPanel.GetComponent<CanvasGroup>();
            if (!_resCg) _resCg = resultPanel.gameObject.AddComponent<CanvasGroup>();
            HideResultInstant();
            if (!resultPanel.gameObject.activeSelf) resultPanel.gameObject.SetActive(true);
        }

        private void HideResultInstant()
        {
            // The tween is killed first, so a running pop cannot bring the panel back after it is
            // hidden.
            _resSeq?.Kill(false);
            _resSeq = null;
            if (!_resCg) return;
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = false;
            _resRt.localScale = Vector3.one * popStartScale;
        }

        private void PopResult()
        {
            // Clicks are enabled at once while the panel scales up from popStartScale and fades
            // in. SetLink kills the sequence if this GameObject is destroyed.
            if (!_resCg) return;
            _resSeq?.Kill(false);
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = true;
            _resRt.localScale = Vector3.one * popStartScale;
            // SetUpdate(true): the popup animates independently of Time.timeScale
            _resSeq = DOTween.Sequence()
                .Append(_resRt.DOScale(1f, popDuration).SetEase(popEase))
                .Join(_resCg.DOFade(1f, popDuration * 0.6f).SetEase(Ease.OutQuad))
                .SetUpdate(true)
                .SetLink(gameObject);
        }

        // stage: spheres, stands, wire, gauges, arrows, markers, labels, lights

        private T Own<T>(T obj) where T : UnityEngine.Object
        {
            // Null objects are passed through without being registered.
            if (obj) _owned.Add(obj);
            return obj;
        }

        private Material BaseMaterial()
        {
            // Falls back through lit, standard and unlit shaders. The material made is stored in
            // arrowMaterial, so later calls reuse it as the template.
            if (arrowMaterial) return arrowMaterial;
            var shader = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!shader) shader = LabShaders.Find("Standard");
            if (!shader) shader = LabShaders.Find("Universal Render Pipeline/Unlit");
            arrowMaterial = Own(new Material(shader));
            return arrowMaterial;
        }

        /// <summary>Matte stage material.</summary>
        private Material SolidMaterial(Color c) { return SolidMaterial(c, 0.1f, 0.55f); }

        /// <summary>
        /// Each call copies the template, so stage materials never share state. Both URP and legacy
        /// smoothness and colour properties are set where present.
        /// </summary>
        private Material SolidMaterial(Color c, float metal, float smooth)
        {
            var m = new Material(BaseMaterial()) { enableInstancing = true };
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smooth);
            if (m.HasProperty(_colorId)) m.SetColor(_colorId, c);
            if (m.HasProperty(_legacyColorId)) m.SetColor(_legacyColorId, c);
            return Own(m);
        }

        //emission
        private static void SetEmission(Material mat, Color c)
        {
            // Does nothing when the shader has no emission property. Turning the keyword on and
            // clearing the GI flags makes the colour show in real time.
            if (!mat || !mat.HasProperty("_EmissionColor")) return;
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor("_EmissionColor", c);
        }

        private Material GlowMaterial(Color c, float strength)
        {
            // The colour is scaled by strength into emission, so values above 1 make the material
            // glow.
            var m = SolidMaterial(c, 0f, 0.8f);
            SetEmission(m, c * strength);
            return m;
        }

        /// <summary>Turns a material into standard alpha-blended transparency.</summary>
        private static void MakeTransparent(Material mat)
        {
            // Sets the URP surface type and blend properties where present. Queue 3000 is the
            // transparent queue, which Shade tests to turn shadows off.
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", (float)UnityEngine.Rendering.BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.renderQueue = 3000;
        }

        /// <summary>Clear, double-sided surface for the gauge tubes.</summary>
        private Material GlassMaterial(Color c)
        {
            // Culling off lets the back of the tube show through its front, so the fill looks
            // enclosed.
            var m = SolidMaterial(c, 0f, 0.96f);
            if (m.HasProperty("_Cull")) m.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Off);
            MakeTransparent(m);
            return m;
        }

        /// <summary>Unlit sprite material; null when the shader is absent.</summary>
        private Material OverlayMaterial(Color c)
        {
            // Returns null when the sprite shader is missing, so callers fall back to a solid
            // material.
            var shader = LabShaders.Find("Sprites/Default");
            return shader ? Own(new Material(shader) { color = c }) : null;
        }

        private static void Quiet(Renderer r)
        {
            // Used for parts that should neither cast nor catch shadows, such as arrows and
            // electrons.
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
        }

        /// <summary>Opaque renderers cast and receive shadows; transparent and sprite ones do neither.</summary>
        private static void Shade(Renderer r, Material mat)
        {
            // overlays and clear surfaces show through, so they cannot block the light
            var open = mat && (mat.renderQueue >= 3000 || mat.shader.name.StartsWith("Sprites"));
            r.shadowCastingMode = open ? UnityEngine.Rendering.ShadowCastingMode.Off
                : UnityEngine.Rendering.ShadowCastingMode.On;
            r.receiveShadows = !open;
        }

        private void AddLight(string lightName, LightType type, Vector3 pos, Vector3 aim, Color c, float intensity, float range, float angle, bool shadows)
        {
            // The rotation is set only when aim differs from pos, because LookRotation needs a
            // non-zero direction.
            var go = new GameObject(lightName);
            go.transform.SetParent(_root, false);
            go.transform.position = pos;
            if (aim != pos) go.transform.rotation = Quaternion.LookRotation(aim - pos);
            var l = go.AddComponent<Light>();
            l.type = type;
            l.color = c;
            l.intensity = intensity;
            l.range = range;
            if (type == LightType.Spot)
            {
                l.spotAngle = angle;
                l.innerSpotAngle = angle * 0.55f;
            }
            l.shadows = shadows ? LightShadows.Soft : LightShadows.None;
            l.shadowStrength = 0.75f;
            l.renderMode = LightRenderMode.ForcePixel;
        }

        private static void DressSphere(Transform sphere, Material mat)
        {
            // TextMeshPro 3D text also uses MeshRenderer, so text renderers are skipped to keep
            // their font material.
            foreach (var r in sphere.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (r.GetComponent<TMP_Text>()) continue;
                r.sharedMaterial = mat;
                Shade(r, mat);
            }
        }

        /// <summary>Registers a part for the per-frame visibility sweep, starting hidden.</summary>
        private Part AddPart(GameObject go)
        {
            // Parts start inactive and appear only in frames where a Stage* method calls Use on
            // them.
            var part = new Part { go = go };
            _parts.Add(part);
            go.SetActive(false);
            return part;
        }

        private Part Primitive(PrimitiveType type, string partName, Material mat)
        {
            // The collider is removed immediately so it never exists for physics.
            var go = GameObject.CreatePrimitive(type);
            go.name = partName;
            DestroyImmediate(go.GetComponent<Collider>());
            go.transform.SetParent(_root, false);
            var mr = go.GetComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            Shade(mr, mat);
            return AddPart(go);
        }

        private Part MeshPart(string partName, Mesh mesh, Material mat, Transform parent = null)
        {
            // A parented mesh returns null, so callers do not get a sweep entry for it.
            var go = new GameObject(partName);
            go.transform.SetParent(parent ? parent : _root, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            Quiet(mr);
            // parented meshes follow their owner and toggle with it, so only stage-level parts are tracked
            return parent ? null : AddPart(go);
        }

        /// <summary>A fallback sphere, kept out of the part list the sweep hides.</summary>
        private Transform OwnSphere(string sphereName, Material mat)
        {
            // Taken back out of _parts so the sweep never hides the fallback spheres; PlaceSphere
            // moves them each frame.
            var part = Primitive(PrimitiveType.Sphere, sphereName, mat);
            _parts.Remove(part);
            return part.go.transform;
        }

        private void BuildStage()
        {
            // All generated objects hang under one root so they move and deactivate together.
            _root = new GameObject("ElectricPotentialLab_Auto").transform;
            _root.SetParent(transform, false);
            _root.SetPositionAndRotation(Vector3.zero, Quaternion.identity);

            var floor = FindDeep("Floor");
            var floorRenderer = floor ? floor.GetComponent<Renderer>() : null;
            var target = FindDeep("TargetPoint");

            // Stage height comes from sphere A's centre, or from the floor top plus Y, or from Y
            // alone. Example: a height of 2.0 with stageScale 0.7 puts the origin at y = 0.74, so
            // W(0, Y) lands back at 2.0.
            var height = sphereA ? Center(sphereA).y
                : floorRenderer ? floorRenderer.bounds.max.y + Y : Y;
            var centre = sphereA && sphereB ? (Center(sphereA) + Center(sphereB)) * 0.5f
                : target ? target.position : transform.position;
            _origin = new Vector3(centre.x, height - Y * stageScale, sphereA ? Center(sphereA).z : centre.z);
            _floorY = floorRenderer ? floorRenderer.bounds.max.y : _origin.y;

            // materials
            var matte = SolidMaterial(Color.white, 0.2f, 0.7f);
            var stand = SolidMaterial(standColor, 0.9f, 0.78f);
            var foot = SolidMaterial(new Color(0.16f, 0.18f, 0.22f), 0.35f, 0.6f);
            var beadMat = SolidMaterial(Color.white, 0.55f, 0.88f);
            SetEmission(beadMat, new Color(0.06f, 0.06f, 0.06f));

            // Spheres missing from the scene are replaced by generated ones, so the stage always
            // has two.
            if (!sphereA) sphereA = OwnSphere("SphereA", matte);
            if (!sphereB) sphereB = OwnSphere("SphereB", matte);

            //assigned spheres may carry their own world labels; hide them
            foreach (var c in sphereA.GetComponentsInChildren<Canvas>(true)) c.gameObject.SetActive(false);
            foreach (var c in sphereB.GetComponentsInChildren<Canvas>(true)) c.gameObject.SetActive(false);
            sphereA.gameObject.SetActive(true);
            sphereB.gameObject.SetActive(true);
            DressSphere(sphereA, beadMat);
            DressSphere(sphereB, beadMat);

            //hide the section's placeholder cylinder
            foreach (Transform child in transform)
            {
                if (child.name == "Cylinder" && child.GetComponent<MeshRenderer>()) child.gameObject.SetActive(false);
            }

            _sphereC = Primitive(PrimitiveType.Sphere, "SphereC", matte);
            // The bead material replaces matte on the test charge so it looks like the two main
            // spheres.
            var cRenderer = _sphereC.go.GetComponent<MeshRenderer>();
            cRenderer.sharedMaterial = beadMat;

            _rodA = Primitive(PrimitiveType.Cylinder, "StandRodA", stand);
            _baseA = Primitive(PrimitiveType.Cylinder, "StandBaseA", foot);
            _rodB = Primitive(PrimitiveType.Cylinder, "StandRodB", stand);
            _baseB = Primitive(PrimitiveType.Cylinder, "StandBaseB", foot);
            _wire = Primitive(PrimitiveType.Cylinder, "Wire", SolidMaterial(wireColor, 0.95f, 0.72f));
            _axis = Primitive(PrimitiveType.Cylinder, "Axis", SolidMaterial(Muted));

            //potential gauges
            var glass = GlassMaterial(new Color(0.8f, 0.9f, 1f, 0.16f));
            _tubeA = Primitive(PrimitiveType.Cylinder, "GaugeTubeA", glass);
            _tubeB = Primitive(PrimitiveType.Cylinder, "GaugeTubeB", glass);
            _glowFill = GlowMaterial(Color.white, 0.35f);
            _fillA = Primitive(PrimitiveType.Cylinder, "GaugeFillA", _glowFill);
            _fillB = Primitive(PrimitiveType.Cylinder, "GaugeFillB", _glowFill);

            var unlit = OverlayMaterial(new Color(1f, 1f, 1f, 0.7f));
            var flashMat = unlit ? unlit : matte;
            _flash = Primitive(PrimitiveType.Sphere, "TouchFlash", flashMat);

            //electrons: one glowing mesh of small octahedra
            _electronVerts = new Vector3[96];
            // Each electron owns six vertices, and the index list adds 24 indices, eight
            // triangles, per electron, offset by i·6. Vertex positions are written every frame in
            // Electrons.
            var tris = new int[16 * 24];
            var dir = new[] { 0, 2, 4, 4, 2, 1, 1, 2, 5, 5, 2, 0, 0, 4, 3, 4, 1, 3, 1, 5, 3, 5, 0, 3 };
            for (var i = 0; i < 16; i++)
            {
                for (var j = 0; j < 24; j++) tris[i * 24 + j] = i * 6 + dir[j];
            }
            _electronMesh = Own(new Mesh { name = "Electrons" });
            _electronMesh.MarkDynamic();
            _electronMesh.vertices = _electronVerts;
            _electronMesh.triangles = tris;
            // The bounds are fixed and large because the vertices move each frame without
            // recalculating them, and the mesh must stay on screen.
            _electronMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 200f);
            _electrons = MeshPart("Electrons", _electronMesh, GlowMaterial(ElectronGlow, 2.2f));

            var cone = Own(ConeMesh());
            for (var i = 0; i < _arrows.Length; i++)
            {
                _arrows[i] = BuildArrow("Arrow" + (i + 1), matte, cone);
                _arrowParts[i] = AddPart(_arrows[i].gameObject);
            }

            //markers
            var marker = Own(TorusMesh(0.32f, 0.04f, 36, 8));
            _markMatA = OverlayMaterial(forceColor);
            _markMatA2 = OverlayMaterial(fieldColor);
            _markA = BuildMarker("MarkerA", _markMatA ? _markMatA : SolidMaterial(forceColor), marker);
            _markA2 = BuildMarker("MarkerA2", _markMatA2 ? _markMatA2 : SolidMaterial(fieldColor), marker);

            if (!worldLabelFont && exampleLabel) worldLabelFont = exampleLabel.font;
            _labels = new StageLabel[(int)Tag.Count];
            var back = OverlayMaterial(LabelBack);
            // Name labels are larger and get no background; side notes are smaller. All labels are
            // bold except side notes and charge labels.
            for (var i = 0; i < _labels.Length; i++)
            {
                var tag = (Tag)i;
                var prominent = tag == Tag.NameA || tag == Tag.NameB;
                var side = tag == Tag.LowA || tag == Tag.LowB || tag == Tag.Current || tag == Tag.Hint
                    || tag == Tag.HalfA || tag == Tag.HalfB || tag == Tag.MidCharge || tag == Tag.RadiusA
                    || tag == Tag.RadiusB || tag == Tag.Gap || tag == Tag.Distance;
                var charge = tag == Tag.ChargeA || tag == Tag.ChargeB;
                _labels[i] = BuildStageLabel(tag.ToString(), prominent ? 1.15f : side ? 0.92f : 1f, prominent ? null : back);
                _labels[i].ui.text.fontStyle = side || charge ? FontStyles.Normal : FontStyles.Bold;
            }

            //lights: a shadow-casting key from above the front and a cool rim
            var aim = W(0f, Y, 0f);
            AddLight("KeyLight", LightType.Spot, W(-2.5f, 8.3f, 3.5f), aim,
                new Color(1f, 0.96f, 0.9f), keyLightStrength, 30f, 75f, true);
            AddLight("RimLight", LightType.Point, W(3.5f, 4.8f, -3f), aim,
                new Color(0.62f, 0.75f, 1f), keyLightStrength * 0.45f, 14f, 0f, false);

            _stageReady = true;
        }

        private LabArrow BuildArrow(string arrowName, Material mat, Mesh cone)
        {
            // The model lengths match the sources: the built-in cylinder is 2 units long and
            // ConeMesh is 1 unit tall. LabArrow receives them with its sizes.
            var go = new GameObject(arrowName);
            go.transform.SetParent(_root, false);

            var shaft = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            shaft.name = "Shaft";
            DestroyImmediate(shaft.GetComponent<Collider>());
            shaft.transform.SetParent(go.transform, false);
            var shaftMr = shaft.GetComponent<MeshRenderer>();
            shaftMr.sharedMaterial = mat;
            Quiet(shaftMr);

            var head = new GameObject("Head");
            head.transform.SetParent(go.transform, false);
            head.AddComponent<MeshFilter>().sharedMesh = cone;
            var headMr = head.AddComponent<MeshRenderer>();
            headMr.sharedMaterial = mat;
            Quiet(headMr);

            var arrow = go.AddComponent<LabArrow>();
            arrow.shaft = shaft.transform;
            arrow.head = head.transform;
            arrow.shaftModelLength = 2f;
            arrow.headModelLength = 1f;
            // the arrow sizes follow the stage scale
            arrow.thickness = 0.12f * stageScale;
            arrow.headThickness = 0.34f * stageScale;
            arrow.headLength = 0.42f * stageScale;
            arrow.colorProperty = colorProperty;
            return arrow;
        }

        private Part BuildMarker(string markerName, Material mat, Mesh torus)
        {
            // The post is scaled once here. Marker then scales the whole group by stageScale and
            // recolours the shared material.
            var go = new GameObject(markerName);
            go.transform.SetParent(_root, false);

            var post = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            post.name = "Post";
            DestroyImmediate(post.GetComponent<Collider>());
            post.transform.SetParent(go.transform, false);
            post.transform.localScale = new Vector3(0.06f, 0.8f, 0.06f);
            var postMr = post.GetComponent<MeshRenderer>();
            postMr.sharedMaterial = mat;
            Quiet(postMr);

            MeshPart("Ring", torus, mat, go.transform);
            return AddPart(go);
        }

        //meshes

        /// <summary>Apex-up cone of unit height and unit diameter, used for arrowheads.</summary>
        private static Mesh ConeMesh()
        {
            // Vertex 0 is the apex and vertex 1 the base centre, followed by 20 rim points. Each
            // rim segment adds one side triangle and one base triangle, wound in opposite
            // directions.
            const int n = 20;
            var verts = new List<Vector3> { new Vector3(0f, 0.5f, 0f), new Vector3(0f, -0.5f, 0f) };
            for (var i = 0; i < n; i++)
            {
                var a = i * Mathf.PI * 2f / n;
                verts.Add(new Vector3(Mathf.Cos(a) * 0.5f, -0.5f, Mathf.Sin(a) * 0.5f));
            }
            var tris = new List<int>();
            for (var i = 0; i < n; i++)
            {
                var a = 2 + i;
                var b = 2 + (i + 1) % n;
                tris.Add(0); tris.Add(b); tris.Add(a);
                tris.Add(1); tris.Add(a); tris.Add(b);
            }
            var mesh = new Mesh { name = "PotentialCone" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>Torus lying in the YZ plane (ring normal along X).</summary>
        private static Mesh TorusMesh(float radius, float tube, int segments, int sides)
        {
            // Vertices form a segments × sides grid, and the modulo wrap joins the last ring and
            // side to the first. For 36 × 8 that gives 288 vertices and 576 triangles.
            var verts = new List<Vector3>();
            var tris = new List<int>();
            for (var i = 0; i < segments; i++)
            {
                var a = i * Mathf.PI * 2f / segments;
                var ring = new Vector3(0f, Mathf.Cos(a), Mathf.Sin(a));
                for (var j = 0; j < sides; j++)
                {
                    var b = j * Mathf.PI * 2f / sides;
                    verts.Add(ring * (radius + tube * Mathf.Cos(b)) + Vector3.right * (tube * Mathf.Sin(b)));
                }
            }
            for (var i = 0; i < segments; i++)
            {
                var i1 = (i + 1) % segments;
                for (var j = 0; j < sides; j++)
                {
                    var j1 = (j + 1) % sides;
                    var a = i * sides + j;
                    var b = i1 * sides + j;
                    var c = i1 * sides + j1;
                    var d = i * sides + j1;
                    tris.Add(a); tris.Add(b); tris.Add(c);
                    tris.Add(a); tris.Add(c); tris.Add(d);
                }
            }
            var mesh = new Mesh { name = "PotentialRing" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        private StageLabel BuildStageLabel(string labelName, float sizeMul, Material backMat)
        {
            // The label UI is created on the first call and shared by all labels.
            if (_labelUi == null)
            {
                _labelUi = new SectionLabelUI(transform, labelUI)
                {
                    fontPx = labelFontPx,
                    font = worldLabelFont
                };
            }
            return new StageLabel
            {
                ui = _labelUi.Build(labelName, sizeMul, backMat != null, false),
                left = backMat != null
            };
        }

        //stage position

        /// <summary>A point in stage units: x from the left end of the axis, y height above the stand tops, z to the camera.</summary>
        private Vector3 W(float x, float y, float z = 0f)
        {
            // z is negated, so a positive z argument moves toward the viewer side. Every offset is
            // multiplied by stageScale about the origin.
            return _origin + new Vector3(x, y, -z) * stageScale;
        }

        /// <summary>A sphere's centre and visual radius.</summary>
        private Body GetBody(Transform t)
        {
            // Computed once per transform and cached. The radius falls back to half the
            // transform's x scale when no mesh is found. Inactive child meshes are skipped, but
            // the root's own mesh counts even if its object is inactive.
            if (_bodies.TryGetValue(t, out var body)) return body;
            body = new Body { localCenter = Vector3.zero, radius = t.lossyScale.x * 0.5f };
            var best = 0f;
            // text meshes are skipped; the widest active mesh is the bead
            foreach (var mf in t.GetComponentsInChildren<MeshFilter>(true))
            {
                if (!mf.sharedMesh || mf.GetComponent<TMP_Text>()) continue;
                if (mf.transform != t && !mf.gameObject.activeSelf) continue;
                var r = mf.sharedMesh.bounds.extents.x * Mathf.Abs(mf.transform.lossyScale.x);
                if (r <= best) continue;
                best = r;
                body.radius = r;
                body.baseRadius = r;
                body.mesh = mf.transform;
                body.baseScale = mf.transform.localScale;
                body.localCenter = t.InverseTransformPoint(mf.transform.TransformPoint(mf.sharedMesh.bounds.center));
            }
            _bodies[t] = body;
            return body;
        }

        private Vector3 Center(Transform t)
        {
            // World position of the bead's visual centre, which may sit off the transform's pivot.
            return t.TransformPoint(GetBody(t).localCenter);
        }

        /// <summary>Places a sphere so the visible bead's centre lies at <paramref name="centre"/>.</summary>
        private void PlaceSphere(Transform t, Vector3 centre, float radius, double charge)
        {
            // Example: a target radius of 0.85 with stageScale 0.7 is 0.595. If the bead was 0.5,
            // its mesh scale becomes baseScale × 1.19. The transform is then offset so the bead
            // centre, not the pivot, lands on centre.
            radius *= stageScale;
            var body = GetBody(t);
            // resize through the bead mesh's own scale
            if (body.mesh && body.baseRadius > 0 && !Mathf.Approximately(body.radius, radius))
            {
                body.mesh.localScale = body.baseScale * (radius / body.baseRadius);
                body.radius = radius;
                _bodies[t] = body;
            }
            t.position = centre - t.TransformVector(body.localCenter);
            // The colour follows the sign of the charge, so spheres recolour as shown charges
            // cross zero during the animation.
            Tint(t, charge > 0 ? positiveColor : charge < 0 ? negativeColor : neutralColor);
        }

        private void Tint(Transform t, Color c)
        {
            // Emission is tinted too. The gauge fill uses a stronger 0.35 factor, so it glows,
            // while other emissive parts get 0.08.
            if (_tintCache.TryGetValue(t, out var cached) && cached == c) return;
            _tintCache[t] = c;
            foreach (var r in t.GetComponentsInChildren<Renderer>(true))
            {
                if (r.GetComponent<TMP_Text>()) continue;
                r.GetPropertyBlock(_mpb);
                _mpb.SetColor(_colorId, c);
                _mpb.SetColor(_legacyColorId, c);
                var mat = r.sharedMaterial;
                if (mat && mat.IsKeywordEnabled("_EMISSION")) _mpb.SetColor(EmissionId, c * (mat == _glowFill ? 0.35f : 0.08f));
                r.SetPropertyBlock(_mpb);
            }
        }

        //part helpers

        private static Transform Use(Part part)
        {
            // Marks the part as used this frame so the sweep keeps it, and activates it only when
            // needed.
            part.used = true;
            if (!part.go.activeSelf) part.go.SetActive(true);
            return part.go.transform;
        }

        /// <summary>Axis-pointed cylinder from <paramref name="from"/> to <paramref name="to"/>.</summary>
        private static void Cylinder(Part part, Vector3 from, Vector3 to, float radius)
        {
            // The length is halved for y scale because the built-in cylinder is 2 units long. A
            // tiny floor keeps the scale non-zero, and the orientation stays unchanged for a
            // near-zero axis.
            var t = Use(part);
            var axis = to - from;
            var length = axis.magnitude;
            t.position = (from + to) * 0.5f;
            if (length > 1e-5f) t.up = axis / length;
            // the built-in cylinder is 2 units long and 1 unit wide
            t.localScale = new Vector3(radius * 2f, Mathf.Max(length * 0.5f, 0.0005f), radius * 2f);
        }

        /// <summary>A rod standing on the floor under a sphere's centre.</summary>
        private void Stand(Part rod, Part foot, Vector3 centre, float radius)
        {
            // The rod starts under the sphere's bottom and is drawn only when at least 0.05 units
            // separate it from the floor. The foot is 0.1 tall with radius 0.4.
            var top = centre + Vector3.down * (radius * stageScale);
            var bottom = new Vector3(centre.x, _floorY, centre.z);
            if (top.y - bottom.y > 0.05f) Cylinder(rod, bottom, top, 0.05f);
            Cylinder(foot, bottom, bottom + Vector3.up * 0.1f, 0.4f);
        }

        /// <summary>One potential gauge: a glass tube and a glowing fill inside it.</summary>
        private void Gauge(Part tube, Part fill, float x, float yBase, float fraction, Color color)
        {
            // Tubes are 2.2 stage units tall. The fill height is fraction × 2.2, clamped to 0–1
            // first, with a 0.02 floor so an empty gauge still shows.
            const float H = 2.2f;
            var span = stageScale;
            Cylinder(tube, W(x, yBase), W(x, yBase + H), 0.22f * span);
            var height = Mathf.Max(0.02f, H * Mathf.Clamp01(fraction));
            Cylinder(fill, W(x, yBase), W(x, yBase + height), 0.17f * span);
            Tint(fill.go.transform, color);
        }

        private void Arrow(int index, Vector3 from, Vector3 dir, float length, Color color)
        {
            // Arrows of 0.03 or less are not marked used, so the sweep hides that slot for the
            // frame.
            if (length <= 0.03f) return;
            _arrowParts[index].used = true;
            _arrows[index].Set(from, dir, length * stageScale, color, null);
        }

        private void Marker(Part marker, Material mat, Vector3 pos, Color color, float alpha)
        {
            // The marker's material is shared by its post and ring, so changing its colour and
            // alpha recolours both. It is written only on change.
            var t = Use(marker);
            t.position = pos;
            t.localScale = Vector3.one * stageScale;
            if (!mat) return;
            color.a = alpha;
            if (mat.color != color) mat.color = color;
        }

        /// <summary>Moving spots travelling from <paramref name="from"/> to <paramref name="to"/>, <paramref name="dir"/> 1 or -1, as one glowing mesh.</summary>
        private void Electrons(Vector3 from, Vector3 to, int dir)
        {
            // Each electron sits at a fixed phase i/16 along the segment and wraps with Repeat, so
            // one trip takes about 3.1 s. A negative dir runs them backward. The offset toward the
            // camera keeps them in front of the wire.
            Use(_electrons);
            var span = electronSize * stageScale;
            var side = (_cam.transform.position - from).normalized * 0.12f;
            var t = Time.time * 0.32f * dir;
            for (var i = 0; i < ElectronCount; i++)
            {
                var e = Vector3.Lerp(from, to, Mathf.Repeat(t + i / (float)ElectronCount, 1f)) + side;
                var j = i * 6;
                _electronVerts[j] = e + Vector3.right * span;
                _electronVerts[j + 1] = e - Vector3.right * span;
                _electronVerts[j + 2] = e + Vector3.up * span;
                _electronVerts[j + 3] = e - Vector3.up * span;
                _electronVerts[j + 4] = e + Vector3.forward * span;
                _electronVerts[j + 5] = e - Vector3.forward * span;
            }
            _electronMesh.vertices = _electronVerts;
        }

        /// <summary>World scale that holds a label at <see cref="labelTextSize"/> of the screen height.</summary>
        private float ScreenScale(Vector3 pos, float fontSize)
        {
            // The visible height at the label's depth, or the orthographic height, is multiplied
            // by labelTextSize. The depth floor of 0.5 avoids near-zero or behind-camera depths.
            var depth = Mathf.Max(Vector3.Dot(pos - _cam.transform.position, _cam.transform.forward), 0.5f);
            var screenHeight = _cam.orthographic ? _cam.orthographicSize * 2f
                : 2f * depth * Mathf.Tan(_cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            return screenHeight * labelTextSize / Mathf.Max(fontSize * 0.1f, 0.0001f);
        }

        private void ShowLabel(Tag tag, string text, Vector3 pos, Color color)
        {
            // The prefix is cleared so that a later ShowValue on this tag rewrites its text.
            var label = _labels[(int)tag];
            label.prefix = null;
            _labelUi.SetText(label.ui, text, true);
            PlaceLabel(label, pos, color);
        }

        /// <summary>A label holding a number, rewritten only when its prefix, value or suffix changes.</summary>
        private void ShowValue(Tag tag, string prefix, double value, string suffix, Vector3 pos, Color color)
        {
            // Comparing the cached parts avoids reformatting and resetting label text every frame
            // for unchanged values.
            var label = _labels[(int)tag];
            if (label.prefix != prefix || label.suffix != suffix || label.value != value)
            {
                label.prefix = prefix;
                label.suffix = suffix;
                label.value = value;
                _labelUi.SetText(label.ui, prefix + N(value) + suffix, true);
            }
            PlaceLabel(label, pos, color);
        }

        private void PlaceLabel(StageLabel label, Vector3 pos, Color color)
        {
            // Marks the label used so the sweep at the end of ApplyStage does not hide it.
            label.used = true;
            _labelUi.Place(label.ui, _cam, pos, color, label.left ? 1 : 0);
        }

        /// <summary>A point just over the sphere, on the camera's side.</summary>
        private Vector3 OnSphere(Vector3 centre, float radius)
        {
            // Offsetting toward the camera keeps the label in front of the bead at any view angle.
            return centre + (_cam.transform.position - centre).normalized * (radius * stageScale + 0.05f);
        }

        //applying

        private void ApplyStage()
        {
            // A Stage* method marks what it shows with used flags. The two loops then hide every
            // part and label that were not marked this frame and clear all flags. Adding stage
            // content means calling Use, Arrow, ShowLabel or ShowValue each frame.
            if (!_cam) _cam = Camera.main;
            if (!_cam) return;
            switch (Current.kind)
            {
                case Kind.Flow:
                    StageFlow();
                    break;
                case Kind.Mid:
                    StageMid();
                    break;
                case Kind.Touch:
                    StageTouch();
                    break;
                default:
                    StageNeutral();
                    break;
            }
            foreach (var p in _parts)
            {
                if (!p.used && p.go.activeSelf) p.go.SetActive(false);
                p.used = false;
            }
            foreach (var l in _labels)
            {
                if (!l.used) SectionLabelUI.Hide(l.ui);
                l.used = false;
            }
        }

        //two spheres joined by a wire; electrons flow until both potentials are equal

        private void StageFlow()
        {
            // The wire grows over 0–0.25 and the potentials equalise over 0.3–1. Scale is the
            // larger potential magnitude, which gauge fills divide by; it becomes 1 for two zero
            // potentials to avoid dividing by zero.
            var link = G(0f, 0.25f);
            var flow = G(0.3f, 1f);
            var scale = Math.Max(Math.Abs(_va), Math.Abs(_vb));
            if (scale <= 0) scale = 1;

            var mid = (_va + _vb) / 2;
            var shownA = _va + (mid - _va) * flow;
            var shownB = _vb + (mid - _vb) * flow;

            var spanE = stageScale;
            var leftC = W(-3.2f, Y);
            var rightC = W(3.2f, Y);
            PlaceSphere(sphereA, leftC, 0.85f, 1);
            PlaceSphere(sphereB, rightC, 0.85f, 1);
            Stand(_rodA, _baseA, leftC, 0.85f);
            Stand(_rodB, _baseB, rightC, 0.85f);

            ShowValue(Tag.NameA, _inA, _qa, " C</size>", OnSphere(leftC, 0.85f), Color.white);
            ShowValue(Tag.NameB, _inB, _qb, " C</size>", OnSphere(rightC, 0.85f), Color.white);

            // the wire grows from A to B
            if (link > 0f)
            {
                var a = W(-2.35f, Y);
                var b = W(2.35f, Y);
                Cylinder(_wire, a, Vector3.Lerp(a, b, link), 0.06f * spanE);

                // electron flow above the wire, conventional current below it
                if (link >= 1f && _dir != 0)
                {
                    // Electrons appear only after a play, while the arrows and labels show
                    // whenever the wire is complete and the potentials differ.
                    if (_playing || _playedOnce) Electrons(a, b, _dir);
                    var over = W(-_dir * 1.1f, 2.55f, 0f);
                    this.Arrow(0, over, Vector3.right * _dir, 2.2f, electronColor);
                    ShowLabel(Tag.Electron, "ইলেকট্রন প্রবাহ (e⁻)", W(0f, 2.95f, 0f), electronColor);

                    var under = W(_dir * 1.1f, 1.05f, 0f);
                    this.Arrow(1, under, Vector3.left * _dir, 2.2f, currentColor);
                    ShowLabel(Tag.Current, "প্রচলিত তড়িৎ প্রবাহ", W(0f, 0.65f, 0f), currentColor);
                }
            }
            else ShowLabel(Tag.Hint, "Play চাপলে পরিবাহী তার দিয়ে যুক্ত হবে", W(0f, 0.55f, 0f), Muted);

            //potential gauges: each fill follows the sphere's shown potential
            Gauge(_tubeA, _fillA, -3.2f, 3, (float)(Math.Abs(shownA) / scale), _va < _vb ? negativeColor : positiveColor);
            Gauge(_tubeB, _fillB, 3.2f, 3, (float)(Math.Abs(shownB) / scale), _vb < _va ? negativeColor : positiveColor);

            // At the end of a joined-body problem both labels show the mean. During play they
            // count toward it. Otherwise the sphere's own potential is shown.
            var common = _common && flow >= 1f;
            var ticking = _playing && flow > 0.02f;
            ShowValue(Tag.VoltA, "V = ", common ? mid : ticking ? shownA : _va, " V", W(-3.2f, 5.55f, 0f), Ink);
            ShowValue(Tag.VoltB, "V = ", common ? mid : ticking ? shownB : _vb, " V", W(3.2f, 5.55f, 0f), Ink);

            if (_dir != 0)
            {
                ShowLabel(Tag.LowA, _va < _vb ? "নিম্ন বিভব" : "উচ্চ বিভব", W(-3.2f, 0.35f, 0.9f), Muted);
                ShowLabel(Tag.LowB, _vb < _va ? "নিম্ন বিভব" : "উচ্চ বিভব", W(3.2f, 0.35f, 0.9f), Muted);
            }
        }

        //two charged spheres and a test charge at the midpoint

        private void StageMid()
        {
            // Drawn radii are 0.35 plus 0.85 times each radius over the larger one. Book values: A
            // = 0.35 + 0.85·0.3 = 0.605 and B = 1.2. Gauges show each potential over the larger
            // one, so 12/18 ≈ 0.67 and 1.
            var r1 = Mathf.Max((float)_v[0], (float)_v[2]);
            var r1a = 0.35f + 0.85f * (float)_v[0] / r1;
            var r1b = 0.35f + 0.85f * (float)_v[2] / r1;

            var big = Mathf.Max((float)_v[1], (float)_v[3]);
            Vector3 leftC = W(-3.6f, Y), rightC = W(3.6f, Y);
            PlaceSphere(sphereA, leftC, r1a, 1);
            PlaceSphere(sphereB, rightC, r1b, 1);
            Stand(_rodA, _baseA, leftC, r1a);
            Stand(_rodB, _baseB, rightC, r1b);
            ShowLabel(Tag.NameA, "A", OnSphere(leftC, r1a), Color.white);
            ShowLabel(Tag.NameB, "B", OnSphere(rightC, r1b), Color.white);

            // gauges: height = V / max V
            Gauge(_tubeA, _fillA, -3.6f, Y + r1a + 0.35f, (float)_v[1] / big, positiveColor);
            Gauge(_tubeB, _fillB, 3.6f, Y + r1b + 0.35f, (float)_v[3] / big, positiveColor);
            ShowValue(Tag.VoltA, "", _v[1], " V", W(-3.6f, Y + r1a + 2.9f, 0f), Ink);
            ShowValue(Tag.VoltB, "", _v[3], " V", W(3.6f, Y + r1b + 2.9f, 0f), Ink);

            ShowValue(Tag.ChargeA, "Q<sub>A</sub> = ", _QA, " C", W(-3.6f, 0.35f, 1f), Muted);
            ShowValue(Tag.ChargeB, "Q<sub>B</sub> = ", _QB, " C", W(3.6f, 0.35f, 1f), Muted);

            // axis between the centres, each half labelled
            Cylinder(_axis, leftC, rightC, 0.02f);
            ShowValue(Tag.HalfA, "", _v[4] / 2, " m", W(-1.8f, 1.45f, 0f), Muted);
            ShowValue(Tag.HalfB, "", _v[4] / 2, " m", W(1.8f, 1.45f, 0f), Muted);

            var seam = G(0f, 0.25f);
            var force = G(0.25f, 0.6f);
            var balance = G(0.6f, 0.8f);
            var net = G(0.8f, 1f);

            // Before the test charge appears, only the spheres, gauges and axis are drawn.
            if (seam <= 0f) return;
            var maxF = Math.Max(_fac, _fbc);
            if (maxF <= 0) maxF = 1;
            var towardA = _net > 0 ? -1 : 1;  //A is on the left
            // The test charge sinks from 1.5 units above the midline onto it. Without balance it
            // then shifts up to 0.6 units toward the side of the stronger push.
            var sinkY = Y + (1f - seam) * 1.5f;  //the middle charge sinks onto the midline
            var shift = _eq ? 0f : towardA * net * 0.6f;
            var c = W(shift, sinkY, 0);

            // the test charge between the two along the line
            PlaceSphere(Use(_sphereC), c, 0.22f, 1);
            ShowValue(Tag.MidCharge, "C · ", _v[5], " C", W(shift, sinkY - 0.5f, 0f), Ink);

            if (force > 0f)
            {
                var fA = 2.6f * (float)(_fac / maxF) * force;
                var fB = 2.6f * (float)(_fbc / maxF) * force;
                this.Arrow(0, W(shift + 0.25f, sinkY + 0.35f, 0f), Vector3.right, fA, forceColor);
                ShowValue(Tag.ForceAC, "F<sub>AC</sub> = ", _fac, " N", W(shift + 0.25f + fA, sinkY + 0.7f, 0f), forceColor);
                this.Arrow(1, W(shift - 0.25f, sinkY + 0.35f, 0f), Vector3.left, fB, fieldColor);
                ShowValue(Tag.ForceBC, "F<sub>BC</sub> = ", _fbc, " N", W(shift - 0.25f - fB, sinkY + 0.7f, 0f), fieldColor);
            }

            if (balance > 0f && !_eq)
            {
                this.Arrow(2, W(shift, sinkY + 1.25f, 0f), Vector3.right * towardA, 2.6f * (float)(Math.Abs(_net) / maxF) * balance, Color.white);
                ShowValue(Tag.Net, "লব্ধি = ", Math.Abs(_net), " N", W(shift, sinkY + 1.65f, 0f), Color.white);
            }

            if (!_playing) ShowLabel(Tag.Balance, _eq ? "সাম্যাবস্থা" : "সাম্যাবস্থায় নেই", W(0f, 0.25f, 1.2f), _eq ? fieldColor : forceColor);
        }

        private void StageTouch()
        {
            // Approach rises over 0–0.3 and falls over 0.5–0.8, so the spheres meet and return.
            // Charge sharing happens over 0.3–0.5, while they touch.
            var approach = G(0f, 0.3f) * (1f - G(0.5f, 0.8f));
            var charge = G(0.3f, 0.5f);

            // drawn radius grows with the real radius
            var rA = 0.25f + 0.09f * (float)_v[2];
            var rB = 0.25f + 0.09f * (float)_v[3];

            // Centres move from ±3.6 to -rA and +rB, so the surfaces meet at 0. Book example: rA =
            // 0.25 + 0.09·3 = 0.52.
            var sep = -3.6f + (-rA - -3.6f) * approach;
            var oppo = 3.6f + (rB - 3.6f) * approach;
            var shownQa = _v[0] + (_Q1 - _v[0]) * charge;
            var shownQb = _v[1] + (_Q2 - _v[1]) * charge;

            var leftC = W(sep, Y);
            var rightC = W(oppo, Y);
            PlaceSphere(sphereA, leftC, rA, shownQa);
            PlaceSphere(sphereB, rightC, rB, shownQb);
            Stand(_rodA, _baseA, leftC, rA);
            Stand(_rodB, _baseB, rightC, rB);

            ShowLabel(Tag.NameA, "A", OnSphere(leftC, rA), Color.white);
            ShowLabel(Tag.NameB, "B", OnSphere(rightC, rB), Color.white);
            ShowValue(Tag.ChargeA, shownQa > 0 ? "+" : "", shownQa, " C", W(sep, Y + rA + 0.45f, 0f), Ink);
            ShowValue(Tag.ChargeB, shownQb > 0 ? "+" : "", shownQb, " C", W(oppo, Y + rB + 0.45f, 0f), Ink);
            ShowValue(Tag.RadiusA, "r = ", _v[2], " cm", W(sep, 0.35f, 1f), Muted);
            ShowValue(Tag.RadiusB, "r = ", _v[3], " cm", W(oppo, 0.35f, 1f), Muted);

            // a flash as they meet
            if (approach > 0.97f)
            {
                var flash = Use(_flash);
                flash.position = W(0f, Y, 0f);
                flash.localScale = Vector3.one * (0.5f * stageScale * (1f + 0.4f * Mathf.Sin(Time.time * 12.5f)));
            }

            var lateF = _playing ? _p >= 0.5f : _playedOnce;
            var forceVal = lateF ? _f1 : _f0;
            // Force arrows show the before-touch force until 0.5 and the after-touch force from
            // then on, but they are hidden while the spheres are together.
            var arrowing = !_playing || _p < 0.28f || _p > 0.8f;  //hidden while the spheres are in contact

            if (arrowing)
            {
                var fMax = Math.Max(Math.Abs(_f0), Math.Abs(_f1));
                if (fMax <= 0) fMax = 1;
                // arrow length follows |F|
                var len = 0.5f + 2f * (float)(Math.Abs(forceVal) / fMax);
                var attract = forceVal < 0;
                var col = attract ? fieldColor : forceColor;

                if (forceVal != 0)
                {
                    // attraction points inward, repulsion outward
                    this.Arrow(0, W(sep + (attract ? rA : -rA) + (attract ? 0.1f : -0.1f), Y), attract ? Vector3.right : Vector3.left, len, col);
                    this.Arrow(1, W(oppo + (attract ? -rB : rB) + (attract ? -0.1f : 0.1f), Y), attract ? Vector3.left : Vector3.right, len, col);

                    ShowValue(Tag.Force, lateF ? attract ? "স্পর্শের পরে · আকর্ষণ: " : "স্পর্শের পরে · বিকর্ষণ: " : attract ? "স্পর্শের আগে · আকর্ষণ: " : "স্পর্শের আগে · বিকর্ষণ: ",
                        Math.Abs(forceVal), " N", W(0f, 3.4f, 0f), col);
                }
                else ShowLabel(Tag.Force, lateF ? "স্পর্শের পরে · বল নেই" : "স্পর্শের আগে · বল নেই", W(0f, 3.4f, 0f), col);
            }

            if (approach < 0.05f)
            {
                // The gap dimension appears only while the spheres are nearly at rest apart.
                Cylinder(_axis, W(-3.6f + rA, 0.6f), W(3.6f - rB, 0.6f), 0.02f);
                ShowValue(Tag.Gap, "কেন্দ্রদ্বয়ের দূরত্ব ", _d, " m", W(0f, 0.3f, 0f), Muted);
            }
        }

        private void StageNeutral()
        {
            var d = _v[2];
            NeutralRange(out var lo, out var hi);

            // Maps a distance from P in [lo, hi] onto stage x from -5 to 5. Book values: P lands
            // at about -4.03, Q at -1.25, A at 4.03 and A′ at -2.64.
            float PosX(double s)
            {
                return -5f + 10f * (float)((s - lo) / (hi - lo));
            }

            Cylinder(_axis, W(-5.5f, Y), W(5.5f, Y), 0.02f);

            //touch, then slide apart
            var sl = G(0.3f, 0.42f) * (1f - G(0.42f, 0.55f));
            var apart = G(0.38f, 0.46f);
            var baseX = PosX(0);
            var sepX = PosX(d);
            var gap = sepX + (baseX + 0.95f - sepX) * sl;
            var shownQa = _v[0] + (_each - _v[0]) * apart;
            var shownQb = _v[1] + (_each - _v[1]) * apart;

            var a = W(baseX, Y);
            var b = W(gap, Y);
            PlaceSphere(sphereA, a, 0.45f, shownQa);
            PlaceSphere(sphereB, b, 0.45f, shownQb);
            Stand(_rodA, _baseA, a, 0.45f);
            Stand(_rodB, _baseB, b, 0.45f);
            ShowLabel(Tag.NameA, "P", OnSphere(a, 0.45f), Color.white);
            ShowLabel(Tag.NameB, "Q", OnSphere(b, 0.45f), Color.white);

            ShowValue(Tag.ChargeA, shownQa > 0 ? "+" : "", shownQa, " C", W(baseX, 2.6f, 0f), Ink);
            ShowValue(Tag.ChargeB, shownQb > 0 ? "+" : "", shownQb, " C", W(gap, 2.6f, 0f), Ink);
            ShowValue(Tag.Distance, "", d, " m", W((baseX + sepX) * 0.5f, 1.35f, 0f), Muted);

            // A′ travels from A's place to its own over 0.55–0.9. Until then, with no A, it starts
            // where it ends.
            var shownPos = G(0.55f, 0.9f);

            // the two fields point in opposite directions at the neutral point
            var lateX = _playing ? _p >= 0.55f : _playedOnce;
            if (_x0.HasValue)
            {
                var x0 = PosX(_x0.Value);
                // After the touch, A stays as a faint marker and its opposing field arrows
                // disappear.
                Marker(_markA, _markMatA, W(x0, Y), forceColor, lateX ? 0.3f : 0.95f);
                ShowLabel(Tag.MarkA, "A · E = 0", W(x0, 2.95f, 0f), forceColor);
                if (!lateX)
                {
                    this.Arrow(0, W(x0, 2.05f, 0f), Vector3.right, 0.8f, positiveColor);
                    this.Arrow(1, W(x0, 1.55f, 0f), Vector3.left, 0.8f, negativeColor);
                }
            }

            if (lateX && _x1.HasValue)
            {
                var x1 = PosX(_x1.Value);
                var pos = _x0.HasValue ? PosX(_x0.Value) : x1;
                var traveled = _playing ? pos + (x1 - pos) * shownPos : x1;
                Marker(_markA2, _markMatA2, W(traveled, Y), fieldColor, 0.95f);
                ShowLabel(Tag.MarkA2, "A′", W(traveled, 2.95f, 0f), fieldColor);

                if (_x0.HasValue && _shift.HasValue)
                {
                    // shift arrow from A to A′
                    if (!_playing || shownPos >= 1f)
                    {
                        var traveledX = x1 - pos;
                        this.Arrow(2, W(pos, 0.5f, 0f), traveledX >= 0 ? Vector3.right : Vector3.left, Mathf.Abs(traveledX), Color.white);
                        ShowValue(Tag.Shift, "সরণ AA′ = ", _shift.Value, " m", W((pos + x1) * 0.5f, 0.85f, 0f), Color.white);
                    }
                }
            }
        }

        //graph buffers

        private readonly double[] _barValues = new double[3];
        private readonly Color[] _barColors = new Color[3];
        private readonly string[] _barTags = new string[3];
        private readonly string[] _barNames = new string[3];
        private readonly List<PotentialGraph.Marker> _marks = new List<PotentialGraph.Marker>();
        private readonly List<PotentialGraph.Marker> _charges = new List<PotentialGraph.Marker>();
    }
}
