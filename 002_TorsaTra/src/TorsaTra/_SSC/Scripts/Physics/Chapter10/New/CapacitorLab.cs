/*
 * Runs an interactive capacitor lesson. A dropdown picks one of seven problems, slider and input
 * rows edit that problem's inputs, Solve derives capacitance, voltage, charge and energy, and
 * Refresh writes the question, given data, TeX solution steps and boxed result. A static load hook
 * adds the component to every object named "Capacitor and Capacitance" that lacks one and has no
 * wired CapacitorLabUI. Awake builds a stage from primitives once. Each Update turns elapsed play
 * time into progress _p, redraws either the plate circuit or the two-sphere setup, feeds the Q–V
 * graph, and pops the result panel when play ends. Stage pieces and labels follow a per-frame
 * protocol: whatever is drawn marks itself used, and everything else is hidden at the end of
 * ApplyStage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    /// <summary>
    /// Execution order 1000 makes this component's callbacks run after those of default-order
    /// components, so the UI objects that AutoWire looks up have done their own initialisation
    /// first.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    public class CapacitorLab : MonoBehaviour
    {
        // --- 1) Problem list & condition list --------------------------------

        private enum Kind { Charge, Discharge, Sphere }

        /// <summary>
        /// Definition of one control row: caption, unit, slider range and step, and the book value
        /// restored whenever the problem loads or is reset.
        /// </summary>
        private class Ctrl
        {
            public string label;
            public string unit;
            public float min;
            public float max;
            public float step;
            public double book;
            public double[] choices; // overrides the slider step; shown by index

            public Ctrl(string label, string unit, float min, float max, float step, double book)
            {
                this.label = label; this.unit = unit;
                this.min = min; this.max = max; this.step = step; this.book = book;
            }

            /// <summary>
            /// For choice controls the slider runs over indices, not values. For example, Kappas
            /// {1, 3.5, 6} gives a slider from 0 to 2 in steps of 1, while book still holds a value
            /// (1), not an index.
            /// </summary>
            public Ctrl(string label, string unit, double[] choices, double book)
            {
                this.label = label; this.unit = unit;
                this.choices = choices; this.book = book;
                min = 0; max = choices.Length - 1; step = 1;
            }
        }

        /// <summary>
        /// One selectable problem. key picks the branch in Solve, Question, Given, StepsTex,
        /// ResultTex and Answer. kind picks the animation and graph style. emphC allows the slope
        /// to be shown after a play. build switches to the lab plate geometry. compareR is the
        /// other sphere's radius in cm for the sphere comparison.
        /// </summary>
        private class Problem
        {
            public string key;
            public Kind kind;
            public bool emphC;
            public bool build;
            public double compareR;
            public string compareKey;
            public Ctrl[] ctrls;
        }

        /// <summary>
        /// Coulomb's constant k in N·m²/C² and vacuum permittivity ε0 in C²/(N·m²). Solve uses K
        /// for a sphere's C = r/k and V = kQ/r, and E0 for the lab's C = κε0A/d.
        /// </summary>
        private const double K = 9e9;
        private const double E0 = 8.85e-12;

        // Stage layout in web units: circuit rows, wire columns, plate gap,
        // switch ends and half battery width.
        private const float YC = 2.4f;
        private const float YB = 0.45f;
        private const float WL = -3.2f;
        private const float WR = 3.2f;
        /// <summary>
        /// Half the plate separation, in stage units, for the fixed problems. The lab replaces it
        /// with _gap + 0.05. S0 is the switch pivot and S1 the contact the lever closes onto.
        /// </summary>
        private const float PX = 0.66f;
        private const float S0 = -2.3f;
        private const float S1 = -1.7f;
        private const float BW = 0.75f;

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly Color Ink = new Color32(220, 232, 247, 255);   // #DCE8F7
        private static readonly Color Muted = new Color32(143, 163, 194, 255); // #8FA3C2
        private static readonly Color LabelBack = new Color(0.031f, 0.071f, 0.122f, 0.72f);
        private static readonly Color PlateGrey = new Color32(159, 176, 198, 255);
        private static readonly Color BatteryBody = new Color32(43, 58, 85, 255);   // web: #2B3A55
        private static readonly Color ElectronGlow = new Color32(0, 229, 255, 255); // web: #00E5FF
        private static readonly Color Gold = new Color32(255, 200, 87, 255);        // web: #FFC857

        /// <summary>
        /// Kappas and Materials are indexed together by _kappaIndex, so entry i of one must
        /// describe entry i of the other.
        /// </summary>
        private static readonly double[] Kappas = { 1, 3.5, 6 };
        private static readonly string[] Materials = { "বায়ু", "কাগজ", "কাচ" };

        /// <summary>
        /// Array order is the dropdown index order. The lab has four controls, which is the most
        /// any problem may have because _v holds four values and the rows are set up by index. Each
        /// book value is the starting value for its control.
        /// </summary>
        private static readonly Problem[] Problems =
        {
            new Problem { key = "122", kind = Kind.Charge, emphC = true,
                ctrls = new[] {
                    new Ctrl("প্রদত্ত বিভব, V", "V", 10f, 500f, 10f, 200),
                    new Ctrl("জমাকৃত চার্জ, Q", "C", 0.5f, 20f, 0.5f, 5) } },
            new Problem { key = "123", kind = Kind.Charge,
                ctrls = new[] {
                    new Ctrl("ধারকত্ব, C", "µF", 1f, 100f, 1f, 20),
                    new Ctrl("প্রদত্ত বিভব, V", "V", 1f, 50f, 1f, 10) } },
            new Problem { key = "124", kind = Kind.Discharge,
                ctrls = new[] {
                    new Ctrl("ধারকত্ব, C", "mF", 0.5f, 10f, 0.5f, 2),
                    new Ctrl("জমা চার্জ, Q", "C", 1f, 20f, 1f, 10) } },
            new Problem { key = "125", kind = Kind.Sphere, compareR = 50, compareKey = "১২৬",
                ctrls = new[] {
                    new Ctrl("গোলকের ব্যাসার্ধ, r", "cm", 1f, 100f, 1f, 8),
                    new Ctrl("পরীক্ষার জন্য দেওয়া চার্জ, Q", "nC", 1f, 50f, 1f, 10) } },
            new Problem { key = "126", kind = Kind.Sphere, compareR = 8, compareKey = "১২৫",
                ctrls = new[] {
                    new Ctrl("গোলকের ব্যাসার্ধ, r", "cm", 1f, 100f, 1f, 50),
                    new Ctrl("পরীক্ষার জন্য দেওয়া চার্জ, Q", "nC", 1f, 50f, 1f, 10) } },
            new Problem { key = "127", kind = Kind.Charge,
                ctrls = new[] {
                    new Ctrl("ধারকত্ব, C", "×10<sup>−6</sup> F", 1f, 20f, 0.5f, 4),
                    new Ctrl("ব্যাটারির বিভব, V", "V", 1f, 24f, 0.5f, 9) } },
            new Problem { key = "lab", kind = Kind.Charge, emphC = true, build = true,
                ctrls = new[] {
                    new Ctrl("পাতের ক্ষেত্রফল, A", "cm²", 25f, 400f, 5f, 100),
                    new Ctrl("পাত দুটির দূরত্ব, d", "mm", 0.5f, 5f, 0.1f, 1),
                    new Ctrl("দুই পাতের মাঝের মাধ্যম (বায়ু, কাগজ, কাচ)", "κ", Kappas, 1),
                    new Ctrl("ব্যাটারির বিভব, V", "V", 1f, 24f, 1f, 12) } },
        };

        /// <summary>
        /// Current value of each control, in the control's own unit, indexed like Current.ctrls.
        /// For a choice control it holds the chosen value, not the slider index.
        /// </summary>
        private readonly double[] _v = new double[4];
        private readonly List<Row> _rows = new List<Row>();
        /// <summary>
        /// -1 means no problem is loaded; Update does nothing until it changes. ResetToFirst sets
        /// it back to -1 so that OnModeChanged(0) is not rejected as a repeat.
        /// </summary>
        private int _mode = -1;
        /// <summary>
        /// Reference capacitance shown beside the lab capacitor. Solve resets it to NaN, and only
        /// the "lab" branch sets it, so the graph tests IsNaN to decide whether to draw a reference
        /// line.
        /// </summary>
        private double _cRef = double.NaN;
        private double _ratio = 1;

        // Solved values for the current problem.
        private double _c, _volt, _q, _w;
        /// <summary>
        /// Lab plate height and half-gap in stage units, derived from area and distance in Solve.
        /// </summary>
        private float _side, _gap;
        private int _kappaIndex;
        /// <summary>
        /// Sphere radius in metres, the comparison sphere's radius in metres, and that sphere's
        /// capacitance and potential for the same charge.
        /// </summary>
        private double _r, _rc, _cc, _vc;

        [Header("UI (found in this section when left empty)")]
        public TMP_Dropdown modeDropdown;
        [SerializeField] private TextMeshProUGUI exampleLabel;  // Math Show UI   (question text)
        [SerializeField] private TextMeshProUGUI panelInfoTxt;  // Data View       (given values)
        [SerializeField] private TEXDraw eq1ExplanationTxt;     // Panel Info Text (solution steps)
        [SerializeField] private TEXDraw eq1ResultTxt;          // Result TMPro    (final result)
        [SerializeField] private CapacitorGraph capacitorGraph;
        [SerializeField] private Image resultPanel;             // ResultPanel
        [SerializeField] private TextMeshProUGUI resultLabel;   // ResultPanel/ResultText
        public Button playButton;
        public Button resetButton;
        [Header("Scene (found by name when left empty: Q1 Object, QPrime)")]
        public Transform bigSphere;
        public Transform sourceSphere;

        private VerticalLayoutGroup _rowGroup;
        /// <summary>
        /// _rowHeight is measured once by FitRows. The two font sizes are the designer sizes
        /// captured in AutoWire before auto-sizing is turned off, and they become the upper bound
        /// for FitOnce.
        /// </summary>
        private float _rowHeight, _questionSize, _givenSize;

        // --- 2) Play, timing, demo values ------------------------------------

        [Range(10f, 48f)] public float labelFontPx = 22f;
        [SerializeField] private TMP_FontAsset worldLabelFont;
        [SerializeField] private Material arrowMaterial; // Lit recipe source; null -> found URP/Lit
        [Header("Colors (web lab)")]
        public Color positiveColor = new Color32(255, 94, 120, 255); // web: #FF5E78
        public Color negativeColor = new Color32(87, 166, 255, 255); // web: #57A6FF
        public Color fieldColor = new Color32(63, 214, 196, 255);    // web: #3FD6C4
        public Color electronColor = new Color32(127, 216, 255, 255); // web: #7FD8FF
        public Color wireColor = new Color32(216, 224, 234, 255);    // web: #D8E0EA
        public Color standColor = new Color32(201, 212, 227, 255);   // web: #C9D4E3
        public string colorProperty = "_BaseColor";                  // URP/Lit; Built-in Standard uses _Color
        [Range(0f, 10f)] public float bulbLightStrength = 4f;
        [Header("Stage")]
        [Range(0.008f, 0.06f)] public float labelTextSize = 0.024f;  // world labels on screen (smaller = smaller)
        [Range(0.4f, 1.2f)] public float stageScale = 0.9f;
        [Range(0.02f, 0.3f)] public float electronSize = 0.085f;

        [SerializeField] private float worldLabelSize = 3f;
        /// <summary>
        /// _playing is true while the animation runs. _playedOnce stays set after a play, so the
        /// stage keeps showing the end state; an edit or a load clears it. _graphDirty asks Update
        /// to redraw the graph once. _started keeps OnEnable from acting before Start has added the
        /// listeners.
        /// </summary>
        private bool _playing, _playedOnce, _graphDirty, _started;
        /// <summary>
        /// _playStart is the Time.time of the Play press. _p is the play progress from 0 to 1, and
        /// it is 1 whenever nothing is playing.
        /// </summary>
        private float _playStart, _p;

        [Header("Play Durations (seconds)")]
        public float capacitorDuration = 7f;
        public float sphereDuration = 6.5f;

        /// <summary>
        /// The clamp means _mode == -1 still resolves to the first problem, so code that runs
        /// before a load has a valid Problem to read.
        /// </summary>
        private Problem Current => Problems[Mathf.Clamp(_mode, 0, Problems.Length - 1)];

        // --- 3) Result popup and text sizing ---------------------------------

        [Header("Result Popup")]
        [SerializeField] private float popDuration = 0.35f;
        [SerializeField] private float popStartScale = 0.6f;
        [SerializeField] private Ease popEase = Ease.OutBack;
        private CanvasGroup _resCg;
        private RectTransform _resRt;
        private Sequence _resSeq;
        private const string SectionName = "Capacitor and Capacitance";
        /// <summary>
        /// TeX prefix placed before the rearranged formula in the solution steps.
        /// </summary>
        private const string Or = "\\text{or, }";

        // --- 4) Solve and synchronize UI -------------------------------------

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Hook()
        {
            // Removing before adding keeps the handler subscribed at most once, however many times
            // this hook runs.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            // Scenes that are already open at this point are attached directly instead of waiting
            // for a sceneLoaded event.
            for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
        }

        /// <summary>
        /// True when the object carries a CapacitorLabUI that reports itself wired; such objects
        /// are left for that component to drive.
        /// </summary>
        private static bool HandWired(Transform t)
        {
            var wired = t.GetComponent<CapacitorLabUI>();
            return wired && wired.IsWired;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode) { Attach(scene); }

        /// <summary>
        /// Searches every transform in the scene, inactive ones included. The GetComponent check
        /// keeps a second pass over the same scene, for example from both the loop in Hook and
        /// sceneLoaded, from adding a duplicate. On an inactive object, Unity runs the new
        /// component's Awake only once the object becomes active.
        /// </summary>
        private static void Attach(Scene scene)
        {
            if (!scene.isLoaded) return;
            foreach (var root in scene.GetRootGameObjects())
                foreach (var t in root.GetComponentsInChildren<Transform>(true))
                    if (t.name == SectionName && !t.GetComponent<CapacitorLab>() && !HandWired(t))
                    {
                        t.gameObject.AddComponent<CapacitorLab>();
                    }
        }

        /// <summary>
        /// Order matters. The colour property IDs and the camera must exist before BuildStage
        /// creates materials. AutoWire must run before BuildStage, which reads exampleLabel's font,
        /// the graph and the sphere transforms. CacheResultPanel needs the resultPanel that
        /// AutoWire found.
        /// </summary>
        private void Awake()
        {
            _mpb = new MaterialPropertyBlock();
            // Tints are written under both the configured colour property and the legacy "_Color",
            // so one property block colours both URP/Lit and Built-in materials.
            _colorId = Shader.PropertyToID(colorProperty);
            _legacyColorId = Shader.PropertyToID("_Color");
            _cam = Camera.main;
            AutoWire();
            BuildStage();
            CacheResultPanel();
        }

        /// <summary>
        /// Listeners are added once here, after AutoWire has filled _rows. The Reset button reuses
        /// LoadProblem, which restores book values without changing the problem. ResetToFirst runs
        /// last, so the first load already has every listener in place.
        /// </summary>
        private void Start()
        {
            SetButtonText(playButton, "Play");
            SetButtonText(resetButton, "Reset");
            playButton?.onClick.AddListener(StartPlay);
            resetButton?.onClick.AddListener(LoadProblem);
            modeDropdown?.onValueChanged.AddListener(OnModeChanged);
            for (int i = 0; i < _rows.Count; i++) SetupRow(i);
            _started = true;
            ResetToFirst();
        }

        /// <summary>
        /// OnEnable also runs before Start on first activation, when _started is still false. Later
        /// re-enables return the lesson to the first problem.
        /// </summary>
        private void OnEnable() { if (_started) ResetToFirst(); }

        /// <summary>
        /// Progress is elapsed time over the kind's duration, clamped to [0, 1]. For example, with
        /// capacitorDuration 7, 3.5 s after Play gives _p = 0.5. The 0.1 s floor avoids dividing by
        /// zero when a duration is set to 0.
        /// </summary>
        private void Update()
        {
            if (_mode < 0) return;

            _p = _playing
                ? Mathf.Clamp01((Time.time - _playStart) / Mathf.Max(Duration(), 0.1f))
                : 1f;

            if (_stageReady) ApplyStage();
            // While playing, the graph follows the animation every frame; otherwise it redraws
            // only after Refresh or FinishPlay mark it dirty.
            if (_playing || _graphDirty) { _graphDirty = false; UpdateGraph(); }
            // FinishPlay runs after the frame in which the stage was drawn at _p = 1, so the final
            // state is on screen before the result pops up.
            if (_playing && _p >= 1f) FinishPlay();
        }

        private void OnDisable()
        {
            // Kill(false) stops the pop tween where it is, without jumping to its end values.
            if (_resSeq != null) _resSeq.Kill(false);
        }

        private void OnDestroy()
        {
            // Destroys the runtime materials, meshes and textures registered through Own and
            // LabelRoot.
            foreach (var o in _owned) if (o) Destroy(o);
            _owned.Clear();
        }

        // ---------------------------------------------------------------------
        // Locate scene objects by (trimmed) name.
        // ---------------------------------------------------------------------

        private Transform FindDeep(string childName)
        {
            // Includes inactive children and skips this object itself. Names are compared after
            // trimming, and the first match in hierarchy order wins.
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t != transform && t.name.Trim() == childName) return t;
            return null;
        }

        private T FindIn<T>(string childName) where T : Component
        {
            var t = FindDeep(childName);
            return t ? t.GetComponent<T>() : null;
        }

        /// <summary>
        /// Looks only at the direct children of the named object and returns the first one that has
        /// T, or the last one when last is true.
        /// </summary>
        private T FindUnder<T>(string parentName, bool last = false) where T : Component
        {
            var parent = FindDeep(parentName);
            if (!parent) return null;
            T found = null;
            foreach (Transform t in parent)
            {
                var c = t.GetComponent<T>();
                if (!c) continue;
                found = c;
                if (!last) break;
            }
            return found;
        }

        /// <summary>
        /// Fills only the references left empty in the Inspector, so serialised assignments take
        /// precedence.
        /// </summary>
        private void AutoWire()
        {
            if (!modeDropdown) modeDropdown = GetComponentInChildren<TMP_Dropdown>(true);
            if (!capacitorGraph) capacitorGraph = GetComponentInChildren<CapacitorGraph>(true);
            if (!playButton) playButton = FindIn<Button>("PlayBtn");
            if (!resetButton) resetButton = FindIn<Button>("ResetBtn");
            if (!exampleLabel) exampleLabel = FindUnder<TextMeshProUGUI>("Math Show UI");
            if (!panelInfoTxt) panelInfoTxt = FindUnder<TextMeshProUGUI>("Data View");
            if (!eq1ExplanationTxt) eq1ExplanationTxt = FindIn<TEXDraw>("Panel Info Text");
            if (!eq1ResultTxt) eq1ResultTxt = FindUnder<TEXDraw>("Result Background");
            if (!resultPanel) resultPanel = FindIn<Image>("ResultPanel");
            if (!resultLabel) resultLabel = FindUnder<TextMeshProUGUI>("ResultPanel", true);
            if (!bigSphere) bigSphere = FindDeep("Q1 Object");
            if (!sourceSphere) sourceSphere = FindDeep("QPrime");

            if (exampleLabel)
            {
                // Auto-sizing is turned off here and its designer font size is kept, so FitOnce
                // can later shrink from that size just once per problem.
                exampleLabel.textWrappingMode = TextWrappingModes.Normal;
                exampleLabel.enableAutoSizing = false;
                _questionSize = exampleLabel.fontSize;
            }
            if (panelInfoTxt)
            {
                _givenSize = panelInfoTxt.fontSize;
                panelInfoTxt.enableAutoSizing = false;
            }

            // Rows come from the first VerticalLayoutGroup whose direct children each hold both a
            // Slider and a TMP_InputField. In each row, the first direct TMP text child becomes
            // the label and the second becomes the unit; a row without them still works, with no
            // caption.
            _rows.Clear();
            foreach (var group in GetComponentsInChildren<VerticalLayoutGroup>(true))
            {
                foreach (Transform t in group.transform)
                {
                    var slider = t.GetComponentInChildren<Slider>(true);
                    var input = t.GetComponentInChildren<TMP_InputField>(true);
                    if (!slider || !input) continue;
                    var row = new Row { root = t.gameObject, slider = slider, input = input };
                    foreach (Transform child in t)
                    {
                        var label = child.GetComponent<TextMeshProUGUI>();
                        if (!label) continue;
                        if (!row.label) row.label = label; else if (!row.unit) row.unit = label;
                    }
                    _rows.Add(row);
                }
                if (_rows.Count > 0) { _rowGroup = group; break; }
            }
        }

        // ---------------------------------------------------------------------
        // Controls and solver
        // ---------------------------------------------------------------------

        private static void SetButtonText(Button button, string text)
        {
            // Only the first TMP_Text under the button changes; a missing button or text is
            // ignored.
            var t = button ? button.GetComponentInChildren<TMP_Text>(true) : null;
            if (t) t.text = text;
        }

        /// <summary>
        /// SetValueWithoutNotify keeps the dropdown from firing OnModeChanged a second time.
        /// </summary>
        private void ResetToFirst()
        {
            // The dropdown's saved state may be any problem; start at the first.
            if (modeDropdown) modeDropdown.SetValueWithoutNotify(0);
            _mode = -1;
            OnModeChanged(0);
        }

        /// <summary>
        /// Out-of-range indices are clamped. Choosing the problem that is already loaded does
        /// nothing, so the user's edits survive.
        /// </summary>
        private void OnModeChanged(int mode)
        {
            mode = Mathf.Clamp(mode, 0, Problems.Length - 1);
            if (_mode == mode) return;
            _mode = mode;
            LoadProblem();
        }

        /// <summary>
        /// Writes the book values to _v, stops any play, shows only as many rows as the problem has
        /// controls, configures each row and then fills in the texts. The same path serves a
        /// problem change and the Reset button.
        /// </summary>
        private void LoadProblem()
        {
            var ctrls = Current.ctrls;
            for (int i = 0; i < ctrls.Length; i++) _v[i] = ctrls[i].book;

            _playing = false;
            _playedOnce = false;
            for (int i = 0; i < _rows.Count; i++)
            {
                var row = _rows[i];
                bool used = i < ctrls.Length;
                // SetActive is called only when the state differs, which avoids needless layout
                // rebuilds.
                if (row.root.activeSelf != used) row.root.SetActive(used);
                if (!used) continue;

                var c = ctrls[i];
                if (row.label) row.label.text = MultiLangText.Process(c.label);
                if (row.unit) row.unit.text = "[" + c.unit + "]";
                // Choice sliders snap to whole indices by themselves. Continuous sliders are
                // snapped to their step in the slider listener instead.
                row.slider.wholeNumbers = c.choices != null;
                row.slider.minValue = c.min;
                row.slider.maxValue = c.max;
                // A range change can clamp the slider and fire its listener, so the book value is
                // restored here.
                _v[i] = c.book;
                row.slider.SetValueWithoutNotify(SliderValue(c, _v[i]));
                SetInput(row.input, _v[i]);
            }
            FitRows(ctrls.Length);
            HideResultInstant();
            // Clearing raw forces the next ShowLabel call for every label to rebuild its text for
            // the new problem.
            if (_labels != null) foreach (var l in _labels) l.raw = null;

            Refresh();
            // Fitting runs after Refresh, because the auto-size pass measures the new question and
            // given texts.
            FitOnce(exampleLabel, _questionSize);
            FitOnce(panelInfoTxt, _givenSize);
        }

        /// <summary>
        /// For plain controls the value passes through unchanged. For choices it returns the index
        /// of the nearest choice, and a tie keeps the lower index. For example, v = 4 against {1,
        /// 3.5, 6} has distances 3, 0.5 and 2, so index 1.
        /// </summary>
        private static float SliderValue(Ctrl c, double v)
        {
            if (c.choices == null) return (float)v;
            int best = 0;
            for (int i = 1; i < c.choices.Length; i++)
                if (Math.Abs(c.choices[i] - v) < Math.Abs(c.choices[best] - v)) best = i;
            return best;
        }

        // Shrink once to each band's longest line, then freeze: the font
        // never changes again while that problem's text stays the same.
        private static void FitOnce(TMP_Text t, float baseSize)
        {
            // A missing text or an unknown base size (0 when AutoWire found no label) leaves the
            // font untouched.
            if (!t || baseSize <= 0) return;
            t.fontSizeMax = baseSize;
            t.fontSizeMin = baseSize * 0.45f;
            t.enableAutoSizing = true;
            // ForceMeshUpdate makes TMP run its auto-size pass immediately, so fontSize holds the
            // fitted size before auto-sizing is switched off again.
            t.ForceMeshUpdate();
            float size = t.fontSize;
            t.enableAutoSizing = false;
            // The extra 5% leaves margin. For example, base 40 allows sizes down to 18; if the fit
            // lands on 30, the frozen size is 28.5.
            t.fontSize = size * 0.95f;
        }

        /// <summary>
        /// Scales every row uniformly so that count rows fit the group's free height, clamped to
        /// [0.3, 1]. For example, 250 px free for 4 rows of 100 px gives 0.625.
        /// </summary>
        private void FitRows(int count)
        {
            if (!_rowGroup || count == 0) return;
            // The row height is measured once, as the tallest row before any scaling, so later
            // scaling does not feed back into the measurement.
            if (_rowHeight <= 0)
                foreach (var r in _rows) _rowHeight = Mathf.Max(_rowHeight, ((RectTransform)r.root.transform).rect.height);
            if (_rowHeight <= 0) return;

            // Active children that are not rows, such as headers, subtract their scaled heights.
            // Spacing is subtracted for the gaps between all active children.
            float available = ((RectTransform)_rowGroup.transform).rect.height - _rowGroup.padding.vertical;
            int used = 0;
            foreach (Transform child in _rowGroup.transform)
            {
                if (!child.gameObject.activeSelf) continue;
                used++;
                if (!_rows.Exists(r => r.root == child.gameObject))
                    available -= ((RectTransform)child)
                        .rect.height * child.localScale.y;
            }
            available -= _rowGroup.spacing * Mathf.Max(used - 1, 0);

            float s = Mathf.Clamp(available / (count * _rowHeight), 0.3f, 1f);
            // childScaleHeight makes the layout group honour the scale when it stacks the rows.
            _rowGroup.childScaleHeight = true;
            foreach (var r in _rows) r.root.transform.localScale = new Vector3(s, s, 1f);
        }

        /// <summary>
        /// Each listener captures the row index and reads Current when it fires, so the same
        /// listeners serve every problem. A row beyond the current problem's controls ignores its
        /// events.
        /// </summary>
        private void SetupRow(int index)
        {
            var row = _rows[index];
            row.slider.onValueChanged.AddListener(raw =>
            {
                var ctrls = Current.ctrls;
                if (index >= ctrls.Length) return;
                var c = ctrls[index];
                double v;
                // The raw slider value is rounded to an index and clamped into the choice list
                // before the choice value is looked up.
                if (c.choices != null) v = c.choices[Mathf.Clamp(Mathf.RoundToInt(raw), 0, c.choices.Length - 1)];
                else
                {
                    // Snaps to the step grid. For example, step 0.5 and raw 3.26 gives round(6.52)
                    // = 7, so 3.5. Rounding to 6 decimals removes float residue such as
                    // 0.30000000000000004 for step 0.1. The snapped value is written back to the
                    // slider without notifying.
                    v = c.step > 0 ? Math.Round(raw / c.step) * c.step : raw;
                    v = Math.Round(v, 6);
                    row.slider.SetValueWithoutNotify((float)v);
                }
                SetInput(row.input, v);
                OnValueEdited(index, v);
            });

            // Text is parsed with the invariant culture. Unparsable text is ignored and the
            // previous value stays. Choices snap to the nearest entry and plain values are clamped
            // to the range; the typed text itself is left until editing ends.
            row.input.onValueChanged.AddListener(text =>
            {
                var ctrls = Current.ctrls;
                if (index >= ctrls.Length) return;
                double v;
                if (!double.TryParse(text, NumberStyles.Float, Inv, out v)) return;
                var c = ctrls[index];
                if (c.choices != null)
                {
                    int best = (int)SliderValue(c, v);
                    v = c.choices[best];
                    row.slider.SetValueWithoutNotify(best);
                }
                else
                {
                    v = Math.Max(c.min, Math.Min(c.max, v));
                    row.slider.SetValueWithoutNotify((float)v);
                }
                OnValueEdited(index, v);
            });

            // On end of edit the field is rewritten from the stored value, so a clamped, snapped
            // or rejected entry shows the number actually in use.
            row.input.onEndEdit.AddListener(_ =>
            {
                if (index < Current.ctrls.Length) SetInput(row.input, _v[index]);
            });
        }

        /// <summary>
        /// Any edit cancels a running or finished play and hides the result, because the shown
        /// answer no longer matches the inputs.
        /// </summary>
        private void OnValueEdited(int index, double v)
        {
            _v[index] = v;
            _playing = false;
            _playedOnce = false;
            HideResultInstant();
            Refresh();
        }

        /// <summary>
        /// Zero prints as "0". Values from 0.001 up to but not including 100000 use up to four
        /// decimals. Anything else uses scientific notation, for example 0.0002 becomes "2e-4".
        /// Identical text is not rewritten, which leaves the caret alone while typing.
        /// </summary>
        private static void SetInput(TMP_InputField input, double v)
        {
            if (!input) return;
            double abs = Math.Abs(v);
            string text = abs == 0 ? "0"
                : abs >= 1e-3 && abs < 1e5 ? v.ToString("0.####", Inv)
                : v.ToString("0.###e+0", Inv);
            if (input.text == text) return;
            input.SetTextWithoutNotify(text);
            input.ForceLabelUpdate();
        }

        /// <summary>Compute the result and the values pinned to it.</summary>
        private void Solve()
        {
            // Reset first, so that only the lab branch leaves a reference capacitor and ratio
            // behind.
            _cRef = double.NaN;
            _ratio = 1;
            switch (Current.key)
            {
                // Book values: V = 200 V and Q = 5 C give C = 0.025 F and W = ½QV = 500 J.
                case "122": // C = Q / V
                    _volt = _v[0]; _q = _v[1];
                    _c = _q / _volt; _w = 0.5 * _q * _volt;
                    break;
                case "123": // W = ½CV²
                    // The input is in µF. Book values of 20 µF and 10 V give C = 2e-5 F, Q = 2e-4
                    // C and W = 1e-3 J.
                    _c = _v[0] * 1e-6; _volt = _v[1];
                    _q = _c * _volt; _w = 0.5 * _c * _volt * _volt;
                    break;
                case "124": // W = Q²/2C
                    // The input is in mF. Book values of 2 mF and 10 C give V = 5000 V and W = 100
                    // / 0.004 = 25000 J.
                    _c = _v[0] * 1e-3; _q = _v[1];
                    _volt = _q / _c; _w = _q * _q / (2 * _c);
                    break;
                case "127": // W = ½CV²
                    _c = _v[0] * 1e-6; _volt = _v[1];
                    _q = _c * _volt; _w = 0.5 * _c * _volt * _volt;
                    break;
                case "lab": // C = κ ε0 A / d ;  Q = CV
                {
                    // Area is converted from cm² to m² and distance from mm to m. The book values
                    // 100 cm², 1 mm and κ = 1 give C = 8.85e-12 × 0.01 / 0.001 = 8.85e-11 F, which
                    // equals _cRef, so the ratio starts at 1.
                    double a = _v[0] * 1e-4;
                    double d = _v[1] * 1e-3;
                    // _v[2] holds κ itself; the index is recovered by nearest match so that the
                    // material name lines up with it.
                    _kappaIndex = (int)SliderValue(Current.ctrls[2], _v[2]);
                    _volt = _v[3];
                    _c = _v[2] * E0 * a / d;
                    _q = _c * _volt; _w = 0.5 * _c * _volt * _volt;
                    _cRef = 8.85e-11; // shown for comparison: the starting capacitor
                    _ratio = _c / _cRef;
                    // Stage geometry from the inputs. 100 cm² gives a plate height of 0.12 × 10 =
                    // 1.2, and 1 mm gives a half-gap of 0.06 + 0.2 = 0.26.
                    _side = 0.12f * Mathf.Sqrt((float)_v[0]);
                    _gap = 0.06f + 0.2f * (float)_v[1];
                    break;
                }
                // Any other key, here 125 and 126, takes the sphere branch. For r = 8 cm, r = 0.08
                // m and C = 0.08 / 9e9 ≈ 8.9e-12 F; Q = 10 nC gives V = 9e9 × 1e-8 / 0.08 = 1125
                // V. The 50 cm comparison sphere with the same charge reaches 180 V.
                default: // 125 / 126: C = r / k
                    _r = _v[0] / 100;
                    _c = _r / K; _q = _v[1] * 1e-9;
                    _volt = K * _q / _r;
                    // pinned comparison: the other problem's radius
                    _rc = Current.compareR / 100;
                    _cc = _rc / K; _vc = K * _q / _rc;
                    break;
            }
        }

        // --- 7) Charging, discharging, and sphere animations -----------------

        /// <summary>RC charging across 12–92% of the play time.</summary>
        private static float ChargeCurve(float p)
        {
            // Maps p in [0.12, 0.92] onto u in [0, 1] and divides by 1 − e⁻⁵, so the curve ends at
            // exactly 1. For example, p = 0.52 gives u = 0.5 and about 0.924.
            float u = Mathf.Clamp01((p - 0.12f) / 0.8f);
            return (1f - Mathf.Exp(-5f * u)) / (1f - Mathf.Exp(-5f));
        }

        /// <summary>
        /// Current decays from 1 at the start of the charging window to e⁻⁵ ≈ 0.007 at its end, and
        /// it is zero outside the window, so no flow is drawn while the switch moves or after
        /// charging ends.
        /// </summary>
        private static float CurrentAt(float p)
        {
            float u = (p - 0.12f) / 0.8f;
            return u < 0f || u > 1f ? 0f : Mathf.Exp(-5f * u);
        }

        /// <summary>
        /// During the first 12% of play the switch eases shut. When idle, it shows closed only
        /// after a play.
        /// </summary>
        private float SwitchK()
        {
            if (!_playing) return _playedOnce ? 1f : 0f; // the start press shows it closing
            return Smooth(_p / 0.12f);
        }

        /// <summary>
        /// A discharge runs from full to empty and a charge from empty to full. When idle, the
        /// stage shows the start state before any play and the end state after one.
        /// </summary>
        private float Fill()
        {
            if (Current.kind == Kind.Discharge)
                return _playing ? 1f - ChargeCurve(_p) : (_playedOnce ? 0f : 1f);
            return _playing ? ChargeCurve(_p) : (_playedOnce ? 1f : 0f);
        }

        private float FlowK()
        {
            return _playing ? CurrentAt(_p) : 0f;
        }

        /// <summary>
        /// Linear from 10% to 90% of play. When idle it returns 1, so the sphere shows its full
        /// charge before a play as well as after one.
        /// </summary>
        private float SphereFill()
        {
            return _playing ? Mathf.Clamp01((_p - 0.1f) / 0.8f) : 1f;
        }

        // ---------------------------------------------------------------------
        // Phase text beside the apparatus.
        // ---------------------------------------------------------------------

        private string Phase()
        {
            // The thresholds match the animation windows: 0.12 and 0.92 for ChargeCurve, and 0.1
            // and 0.9 for SphereFill.
            float p = _p;
            switch (Current.kind)
            {
                case Kind.Discharge:
                    if (p < 0.12f) return "সুইচ অন: ধারক বাল্বের সাথে যুক্ত";
                    if (p < 0.55f) return "ধারক শক্তি সরবরাহ করছে, বাল্ব জ্বলছে";
                    if (p < 0.92f) return "চার্জ ও বিভব কমছে, আলো ম্লান";
                    return "ধারক খালি: পুরো শক্তি সরবরাহ শেষ";
                case Kind.Sphere:
                    if (p < 0.1f) return "চার্জ উৎস প্রস্তুত";
                    if (p < 0.9f) return "চার্জ যত বাড়ে, বিভবও তত বাড়ে (V ∝ Q)";
                    return "Q/V সবসময় একই = C = r/k";
                default:
                    if (p < 0.12f) return "সুইচ অন করা হচ্ছে";
                    if (p < 0.5f) return "ইলেকট্রন + পাত থেকে ব্যাটারি হয়ে − পাতে যাচ্ছে";
                    if (p < 0.92f) return "চার্জ বাড়ছে, প্রবাহ কমছে";
                    return "ধারকের বিভব = ব্যাটারির বিভব: চার্জ জমা শেষ";
            }
        }

        // --- 5) Step-by-step display -----------------------------------------

        private float Duration()
        {
            // Sphere problems use their own play length; charge and discharge share
            // capacitorDuration.
            return Current.kind == Kind.Sphere ? sphereDuration : capacitorDuration;
        }

        private static float Smooth(float x)
        {
            // Smoothstep 3x² − 2x³ on a clamped input. For example, x = 0.25 gives 0.15625 and x =
            // 0.5 gives 0.5.
            x = Mathf.Clamp01(x);
            return x * x * (3 - 2 * x);
        }

        private void StartPlay()
        {
            // Pressing Play during a play restarts it from zero. _playedOnce makes the end state
            // stay on screen once the play finishes.
            _playing = true;
            _playedOnce = true;
            _playStart = Time.time;
            HideResultInstant();
        }

        private void FinishPlay()
        {
            // The graph is marked dirty because showSlope depends on _playing being false, so it
            // has to redraw once more after play stops.
            _playing = false;
            _graphDirty = true;
            if (resultLabel) resultLabel.text = MultiLangText.Process(Answer());
            PopResult();
        }

        private void Refresh()
        {
            // Solve runs first, because every text builder below reads the fields it sets. The
            // graph redraw is left to the next Update.
            Solve();
            if (exampleLabel) exampleLabel.text = MultiLangText.Process(Question());
            if (panelInfoTxt) panelInfoTxt.text = MultiLangText.Process(Given());
            if (eq1ExplanationTxt) eq1ExplanationTxt.text = StepsTex();
            if (eq1ResultTxt) eq1ResultTxt.text = ResultTex();
            _graphDirty = true;
        }

        private static string N(double v)
        {
            // N gives plain-text numbers for TMP labels; T gives TeX numbers for TEXDraw. Both are
            // formatted by ElectricFieldLab.
            return ElectricFieldLab.Plain(v);
        }

        private static string T(double v)
        {
            return ElectricFieldLab.Tex(v);
        }

        // Value colours in the panel: A teal, B green, C yellow.
        private const string ColA = "4ECDC4", ColB = "5EE09B", ColC = "FFD93D";

        /// <summary>
        /// Wraps a TeX number in a colour so each input can be traced from the given data into the
        /// formula.
        /// </summary>
        private static string Var(string hex, double v)
        {
            return "\\color{" + hex + "}{" + T(v) + "}";
        }

        private static string Energy(double w)
        {
            // A millijoule equivalent is appended only for energies from 0.001 J up to but not
            // including 1 J.
            return N(w) + " J" + (w >= 1e-3 && w < 1 ? " = " + N(w * 1e3) + " mJ" : "");
        }

        private string Question()
        {
            // The question quotes the raw inputs in the units the controls use. The lab text reads
            // Materials[_kappaIndex], which Solve has set by then.
            switch (Current.key)
            {
                case "122":
                    return "একটি ধারককে " + N(_v[0]) + "V এ চার্জ করার ফলে " + N(_v[1]) + " কুলম্ব চার্জ জমা হলো। ধারকটির ধারকত্ব কত?";
                case "123":
                    return "একটা " + N(_v[0]) + "µF ক্যাপাসিটরে " + N(_v[1]) + " V বৈদ্যুতিক পটেনশিয়াল দেওয়া হয় তাহলে সেখানে কী পরিমাণ শক্তি সঞ্চিত থাকবে?";
                case "124":
                    return "একটি " + N(_v[0]) + "mF এর ধারকে " + N(_v[1]) + " C চার্জ জমা আছে। ধারকটি কী পরিমাণ শক্তি সরবরাহ করতে পারবে?";
                case "125":
                    return "একটি ধাতব গোলকের ব্যাসার্ধ " + N(_v[0]) + "cm। ধাতব গোলকটির ধারকত্ব নির্ণয় কর। [রা.বো. '২৫]";
                case "126":
                    return "একটি " + N(_v[0]) + "cm ব্যাসার্ধের গোলকের ধারকত্ব কত?";
                case "127":
                    return N(_v[0]) + " × 10<sup>−6</sup> F এর একটি ধারককে " + N(_v[1]) + " V ব্যাটারি দিয়ে চার্জিত করলে কি পরিমাণ শক্তি জমা হবে?";
                default:
                    return "নিজে একটি সমান্তরাল পাত ধারক বানাও: পাতের ক্ষেত্রফল " + N(_v[0]) + " cm², পাত দুটির দূরত্ব " + N(_v[1]) + " mm, মাঝে " + Materials[_kappaIndex] + "। একে " + N(_v[3]) + " V ব্যাটারিতে যুক্ত করলে ধারকত্ব, চার্জ ও শক্তি কত হবে?";
            }
        }

        private string Given()
        {
            // Lists each raw input beside its SI conversion from Solve, and ends with the unknown
            // to find.
            switch (Current.key)
            {
                case "122":
                    return "এখানে,\n"
                        + "প্রদত্ত বিভব, V = " + N(_volt) + " V\n"
                        + "চার্জের পরিমাণ, Q = " + N(_q) + " C\n"
                        + "ধারকত্ব, C = ?";
                case "123":
                    return "এখানে,\n"
                        + "ধারকত্ব, C = " + N(_v[0]) + " µF = " + N(_c) + " F\n"
                        + "প্রদত্ত বিভব, V = " + N(_volt) + " V\n"
                        + "শক্তি, W = ?";
                case "124":
                    return "এখানে,\n"
                        + "ধারকত্ব, C = " + N(_v[0]) + " mF = " + N(_c) + " F\n"
                        + "চার্জ, Q = " + N(_q) + " C\n"
                        + "শক্তি, W = ?";
                case "125":
                case "126":
                    return "এখানে,\n"
                        + "ব্যাসার্ধ, r = " + N(_v[0]) + " cm = " + N(_r) + " m\n"
                        + "কুলম্বের ধ্রুবক, k = 9 × 10<sup>9</sup> Nm²C⁻²\n"
                        + "ধারকত্ব, C = ?";
                case "127":
                    return "এখানে,\n"
                        + "ধারকত্ব, C = " + N(_c) + " F\n"
                        + "বিভব, V = " + N(_volt) + " V\n"
                        + "জমাকৃত শক্তি, W = ?";
                default:
                    return "এখানে,\n"
                        + "A = " + N(_v[0]) + " cm² = " + N(_v[0] * 1e-4) + " m²\n"
                        + "d = " + N(_v[1]) + " mm = " + N(_v[1] * 1e-3) + " m\n"
                        + "মাধ্যম: " + Materials[_kappaIndex] + ", κ = " + N(_v[2]) + "\n"
                        + "ε₀ = 8.85 × 10<sup>−12</sup> C²N⁻¹m⁻²\n"
                        + "V = " + N(_volt) + " V\n"
                        + "C, Q, W = ?";
            }
        }

        private string StepsTex()
        {
            // In these C# strings "\\\\" becomes the TeX line break \\. \quad indents each line,
            // and \hphantom lines up the equals signs under the first line's variable.
            switch (Current.key)
            {
                case "122":
                    return "\\quad V = \\frac{Q}{C} \\\\\\quad " + Or + "C = \\frac{Q}{V} \\\\\\quad C = \\frac{"
                        + Var(ColB, _q) + "\\ \\text{C}}{" + Var(ColA, _volt) + "\\ \\text{V}} \\\\\\quad \\hphantom{C} = "
                        + T(_c) + "\\ \\text{F}";
                case "123":
                case "127":
                    return "\\quad W = \\frac{1}{2} C V^2 \\\\\\quad \\hphantom{W} = \\frac{1}{2} \\times "
                        + Var(ColA, _c) + "\\ \\text{F} \\times (" + Var(ColB, _volt) + "\\ \\text{V})^2 \\\\\\quad \\hphantom{W} = "
                        + T(_w) + "\\ \\text{J}";
                case "124":
                    return "\\quad W = \\frac{1}{2} C V^2 \\\\\\quad \\hphantom{W} = \\frac{1}{2} C \\left(\\frac{Q}{C}\\right)^2 \\\\\\quad \\hphantom{W} = \\frac{Q^2}{2C} \\\\\\quad \\hphantom{W} = \\frac{("
                        + Var(ColB, _q) + ")^2}{2 \\times " + Var(ColA, _c) + "} \\\\\\quad \\hphantom{W} = "
                        + T(_w) + "\\ \\text{J}";
                case "125":
                case "126":
                    return "\\quad V = k \\frac{Q}{r} \\\\\\quad " + Or + "C = \\frac{Q}{V} = \\frac{r}{k} \\\\\\quad C = \\frac{"
                        + Var(ColA, _r) + "}{9 \\times 10^{9}} \\\\\\quad \\hphantom{C} = " + T(_c) + "\\ \\text{F}";
                default:
                    return "\\quad C = \\frac{\\kappa \\epsilon_0 A}{d} \\\\\\quad \\hphantom{C} = \\frac{"
                        + Var(ColC, _v[2]) + " \\times 8.85 \\times 10^{-12} \\times " + Var(ColA, _v[0] * 1e-4) + "}{"
                        + Var(ColB, _v[1] * 1e-3) + "} \\\\\\quad \\hphantom{C} = " + T(_c) + "\\ \\text{F} \\\\\\quad Q = CV = "
                        + T(_c) + " \\times " + T(_volt) + " \\\\\\quad \\hphantom{Q} = " + T(_q)
                        + "\\ \\text{C} \\\\\\quad W = \\frac{1}{2} C V^2 = " + T(_w) + "\\ \\text{J}";
            }
        }

        private string ResultTex()
        {
            // Problem 122, both sphere problems and the lab box a capacitance; the others box an
            // energy.
            switch (Current.key)
            {
                case "122":
                case "125":
                case "126":
                case "lab":
                    return "\\quad \\therefore \\boxed{C = " + T(_c) + "\\ \\text{F}}";
                default:
                    return "\\quad \\therefore \\boxed{W = " + T(_w) + "\\ \\text{J}}";
            }
        }

        private string Answer()
        {
            // Plain-text answer for the pop-up. The lab answer also reports _ratio, the number of
            // times larger than the reference capacitor.
            switch (Current.key)
            {
                case "122":
                    return "ধারকটির ধারকত্ব, C = " + N(_c) + " F";
                case "123":
                    return "জমাকৃত শক্তি, W = " + Energy(_w);
                case "124":
                    return "ধারকটি " + Energy(_w) + " শক্তি সরবরাহ করতে পারবে";
                case "125":
                case "126":
                    return "গোলকটির ধারকত্ব, C = " + N(_c) + " F";
                case "127":
                    return "ধারকে শক্তি জমা হবে " + Energy(_w);
                default:
                    return "তোমার ধারকের ধারকত্ব " + N(_c) + " F, যা শুরুর ধারকের " + N(_ratio) + " গুণ";
            }
        }

        private void UpdateGraph()
        {
            if (!capacitorGraph) return;

            // The defaults cover the capacitor case: charge in coulombs (qScale 1) and an x range
            // up to the final voltage.
            var qv = new CapacitorGraph.QV
            {
                qScale = 1, c = _c, vFinal = _volt, xNeed = _volt,
            };

            if (Current.kind == Kind.Sphere)
            {
                float fill = SphereFill();
                qv.title = "Q–V লেখচিত্র: ঢাল = C = r/k (বড় গোলকের ঢাল বেশি)";
                qv.yTitle = "Q (nC)";
                // The charge axis is in nC. The x range covers the higher of the two spheres'
                // potentials plus 5%. The comparison sphere's capacitance is drawn as the
                // reference slope.
                qv.qScale = 1e9;
                qv.vNow = _volt * fill;
                qv.xNeed = Math.Max(_volt, _vc) * 1.05;
                qv.yNeed = _q * 1.3;
                qv.refC = _cc;
                qv.refLabel = "তুলনা: r = " + N(Current.compareR) + " cm, C = " + N(_cc) + " F";
                qv.lineLabel = "এই গোলক: r = " + N(_v[0]) + " cm, C = " + N(_c) + " F";
            }
            else
            {
                bool discharge = Current.kind == Kind.Discharge;
                qv.title = discharge
                    ? "Q–V লেখচিত্র: নিরাবেশনে সরবরাহকৃত শক্তি = ক্ষেত্রফল"
                    : "Q–V লেখচিত্র: ঢাল = C, নিচের ক্ষেত্রফল = W";
                qv.yTitle = "Q (C)";
                // The graph's current voltage follows the same Fill as the stage. The y range is
                // widened to fit the reference capacitor's charge at the same voltage; without a
                // reference, refC is 0.
                qv.vNow = _volt * Fill();
                qv.yNeed = double.IsNaN(_cRef) ? _q : Math.Max(_q, _cRef * _volt);
                qv.discharge = discharge;
                qv.showArea = true;
                // The slope is shown only for problems that emphasise C, and only after a play has
                // finished.
                qv.showSlope = Current.emphC && !_playing && _playedOnce;
                qv.refC = double.IsNaN(_cRef) ? 0 : _cRef;
                qv.refLabel = "শুরুর ধারক";
            }

            capacitorGraph.ShowQV(qv);
        }

        // --- Result panel pop-up ---------------------------------------------------

        private void CacheResultPanel()
        {
            // A CanvasGroup is added if the panel has none. The panel is hidden through alpha and
            // then left active, so showing and hiding happen through alpha and raycast blocking
            // rather than the active state.
            if (!resultPanel) return;
            _resRt = resultPanel.rectTransform;
            _resCg = resultPanel.GetComponent<CanvasGroup>();
            if (!_resCg) _resCg = resultPanel.gameObject.AddComponent<CanvasGroup>();
            HideResultInstant();
            if (!resultPanel.gameObject.activeSelf) resultPanel.gameObject.SetActive(true);
        }

        private void HideResultInstant()
        {
            // Kills any pop in progress and puts the panel back at zero alpha and the start scale,
            // ready for the next pop.
            if (_resSeq != null) { _resSeq.Kill(false); _resSeq = null; }
            if (!_resCg) return;
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = false;
            _resRt.localScale = Vector3.one * popStartScale;
        }

        private void PopResult()
        {
            // Raycasts are enabled at once, while the tween grows the scale from popStartScale to
            // 1 and fades in over 60% of the same time. SetUpdate(true) runs it on unscaled time,
            // and SetLink ties its lifetime to this GameObject.
            if (!_resCg) return;
            if (_resSeq != null) _resSeq.Kill(false);
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = true;
            _resRt.localScale = Vector3.one * popStartScale;

            _resSeq = DOTween.Sequence()
                .Append(_resRt.DOScale(1f, popDuration).SetEase(popEase))
                .Join(_resCg.DOFade(1f, popDuration * 0.6f).SetEase(Ease.OutQuad))
                .SetUpdate(true)
                .SetLink(gameObject);
        }

        // Every stage object below is made here from Unity primitives: simple
        // building blocks, grey plates, and glowing charges.
        private Transform _root;
        /// <summary>
        /// World position of the stage's (0, 0), set in BuildStage. _floorY is the height the stand
        /// feet rest on.
        /// </summary>
        private Vector3 _origin;
        private float _floorY;
        private Mesh _ball;
        private Light _bulbLight;
        /// <summary>
        /// Bulb brightness from 0 to 1. ApplyStage clears it each frame, and only the discharge
        /// stage raises it.
        /// </summary>
        private float _bulbOn;

        private Camera _cam;
        private MaterialPropertyBlock _mpb;
        private int _colorId, _legacyColorId;
        private bool _stageReady;
        /// <summary>
        /// One screen label per Tag, indexed by the enum value.
        /// </summary>
        private StageLabel[] _labels;

        /// <summary>
        /// Seven wire segments and six joint balls for the capacitor circuit; StageCapacitor places
        /// each by index.
        /// </summary>
        private readonly Part[] _wires = new Part[7];
        private readonly Part[] _joints = new Part[6];
        private Part _lever, _plateL, _plateR, _energy, _slab;
        private Part _batBody, _batBand, _batNub;
        private Part _bulbBase, _bulbGlass, _bulbHalo, _bulbWireL, _bulbWireR;
        private Part _bigRod, _bigBase, _srcRod, _srcBase;
        private Part _tube, _fill, _dim, _tick1, _tick2;
        private Dots _dotsL, _dotsR, _electrons, _sphereDots, _packets;
        private readonly LabArrow[] _fieldArrows = new LabArrow[6];
        private readonly Part[] _fieldArrowParts = new Part[6];
        private LabArrow _eArrow;
        private Part _eArrowPart;
        private Material _energyMat, _slabMat, _glassMat, _haloMat;
        /// <summary>
        /// 72 unit directions spread over a sphere, used to place the surface charges on the big
        /// sphere.
        /// </summary>
        private Vector3[] _sphereDirs;

        private T Own<T>(T obj) where T : UnityEngine.Object
        {
            // Registers the object for destruction in OnDestroy and returns it unchanged, so
            // creation and registration fit in one expression. A null is not recorded.
            if (obj) _owned.Add(obj);
            return obj;
        }

        private Material BaseMaterial()
        {
            // The serialised arrowMaterial is the template when it is set. Otherwise a material is
            // made from the first shader found, stored back into arrowMaterial and reused.
            if (arrowMaterial) return arrowMaterial;
            Shader shader = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!shader) shader = LabShaders.Find("Standard");
            if (!shader) shader = LabShaders.Find("Universal Render Pipeline/Unlit");
            arrowMaterial = Own(new Material(shader));
            return arrowMaterial;
        }

        private Material SolidMaterial(Color c)
        {
            return SolidMaterial(c, 0.1f, 0.55f);
        }

        // A solid lit material with the given metallic and smoothness.
        private Material SolidMaterial(Color c, float metal, float smooth)
        {
            // Each call copies the template, so per-material colours never touch the template.
            // Both smoothness names are set, because URP/Lit reads _Smoothness and Standard reads
            // _Glossiness.
            Material mat = new Material(BaseMaterial());
            mat.enableInstancing = true;
            if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", metal);
            if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", smooth);
            if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", smooth);
            if (mat.HasProperty(_colorId)) mat.SetColor(_colorId, c);
            if (mat.HasProperty(_legacyColorId)) mat.SetColor(_legacyColorId, c);
            return Own(mat);
        }

        private static void SetEmission(Material mat, Color c)
        {
            // The emission keyword is enabled along with the colour. A realtime GI flag of None
            // keeps the emission out of global illumination.
            if (!mat || !mat.HasProperty("_EmissionColor")) return;
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor("_EmissionColor", c);
        }

        // A bright core under the lit shader.
        private Material GlowMaterial(Color c, float strength)
        {
            Material mat = SolidMaterial(c, 0f, 0.8f);
            SetEmission(mat, c * strength);
            return mat;
        }

        // Opaque surface switched to a blend: alpha for glass, additive for glow.
        private static void MakeTransparent(Material mat, bool additive)
        {
            // Each property is set only when the shader has it, so the same call works on Lit and
            // Unlit shaders. The keyword, render-type tag and render queue are changed alongside
            // the float properties.
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);            // Transparent
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f); // Additive / Alpha
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", 5f); // SrcAlpha
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", additive ? 1 : 10); // One : OneMinusSrcAlpha
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", 1f); // One
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", 10f);
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.renderQueue = (int)RenderQueue.Transparent;
        }

        // Clear double-sided glass, so inner pieces stay visible through it.
        private Material GlassMaterial(Color c, float smooth = 0.95f)
        {
            Material mat = SolidMaterial(c, 0f, smooth);
            // _Cull 0 draws both faces, so the far inside of the glass shows through the near
            // side.
            if (mat.HasProperty("_Cull")) mat.SetFloat("_Cull", 0f);
            MakeTransparent(mat, false);
            return mat;
        }

        // Bulb halo: additive and never depth-written, so the white
        // sphere filling its core reads through it.
        private Material HaloMaterial(Color c)
        {
            // Falls back to a sprite overlay material when URP/Unlit is missing. Its alpha starts
            // at 0, and StageCapacitor raises it with the bulb's brightness.
            Shader shader = LabShaders.Find("Universal Render Pipeline/Unlit");
            if (!shader) return OverlayMaterial(c);
            Material mat = new Material(shader);
            mat.enableInstancing = true;
            MakeTransparent(mat, true);
            if (mat.HasProperty(_colorId)) mat.SetColor(_colorId, c);
            return Own(mat);
        }

        // Sprite-style unlit material for translucent overlays.
        private Material OverlayMaterial(Color c)
        {
            // Falls back to a plain solid material when the sprite shader is missing.
            Shader shader = LabShaders.Find("Sprites/Default");
            if (!shader) return SolidMaterial(c);
            return Own(new Material(shader) { color = c });
        }

        // Shadows stay off on thin overlays.
        private static void Quiet(Renderer r)
        {
            r.shadowCastingMode = ShadowCastingMode.Off;
            r.receiveShadows = false;
        }

        // Solid opaque pieces cast shadows exactly like every other scene
        // model; transparent layers stay out of the shadow pass.
        private static void Shade(Renderer r, Material mat)
        {
            // Materials in the transparent queue or using a Sprites shader count as overlays, so
            // they neither cast nor receive shadows.
            bool overlay = mat && (mat.renderQueue >= (int)RenderQueue.Transparent
                || mat.shader.name.StartsWith("Sprites"));
            r.shadowCastingMode = overlay ? ShadowCastingMode.Off : ShadowCastingMode.On;
            r.receiveShadows = !overlay;
        }

        /// <summary>
        /// used is a per-frame flag. Use sets it, and ApplyStage deactivates any part still unused
        /// at the end of the frame and then clears the flag.
        /// </summary>
        private class Part { public GameObject go; public bool used; }

        private readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        private readonly List<Part> _parts = new List<Part>();

        /// <summary>
        /// Parts start inactive; the first Use activates them.
        /// </summary>
        private Part AddPart(GameObject go)
        {
            var p = new Part { go = go };
            _parts.Add(p);
            go.SetActive(false);
            return p;
        }

        /// <summary>
        /// DestroyImmediate removes the collider before the next physics step, since Destroy would
        /// only remove it at the end of the frame.
        /// </summary>
        private Part Primitive(PrimitiveType type, string partName, Material mat)
        {
            var go = GameObject.CreatePrimitive(type);
            go.name = partName;
            DestroyImmediate(go.GetComponent<Collider>());
            go.transform.SetParent(_root, false);
            var mr = go.GetComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            Shade(mr, mat);
            return AddPart(go);
        }

        // Low-poly sphere of unit diameter for the instanced charges.
        private static Mesh SphereMesh(int lon, int lat)
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            // Builds a (lat + 1) × (lon + 1) vertex grid with a duplicated seam. phi runs from the
            // top pole (0) to the bottom (π), and the 0.5 factor gives a unit diameter. With 14 ×
            // 9 this makes 150 vertices and 252 triangles.
            for (int la = 0; la <= lat; la++)
            {
                float phi = Mathf.PI * la / lat;
                for (int lo = 0; lo <= lon; lo++)
                {
                    float theta = 2 * Mathf.PI * lo / lon;
                    vertices.Add(new Vector3(
                        Mathf.Sin(phi) * Mathf.Cos(theta), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(theta)) * 0.5f);
                }
            }
            for (int la = 0; la < lat; la++)
                for (int lo = 0; lo < lon; lo++)
                {
                    // i0 is the vertex at (la, lo), and i1 is the same longitude one latitude row
                    // lower; each quad becomes two triangles.
                    int i0 = la * (lon + 1) + lo, i1 = i0 + lon + 1;
                    triangles.Add(i0); triangles.Add(i0 + 1); triangles.Add(i1);
                    triangles.Add(i1); triangles.Add(i0 + 1); triangles.Add(i1 + 1);
                }
            var m = new Mesh { name = "CapacitorBall" };
            m.SetVertices(vertices);
            m.SetTriangles(triangles, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// One instanced draw batch. SetDot fills spots each frame, and ShowDots packs the visible
        /// ones into matrices.
        /// </summary>
        private class Dots
        {
            public Part part;
            public Material mat;       // the core that glows
            public Material halo;      // its translucent soft rim (maybe null)
            public Vector4[] spots;    // xyz world position, w world radius
            public Matrix4x4[] matrices;
            public Matrix4x4[] haloMatrices;
            public int count;
        }

        /// <summary>
        /// The ball mesh is shared and created on first use. The GameObject carries no renderer and
        /// exists only as a Part for the used flag.
        /// </summary>
        private Dots MakeDots(string dotsName, int count, Material mat, Material halo = null)
        {
            if (!_ball) _ball = Own(SphereMesh(14, 9));
            mat.enableInstancing = true;
            var go = new GameObject(dotsName);
            go.transform.SetParent(_root, false);
            return new Dots
            {
                part = AddPart(go),
                mat = mat,
                halo = halo,
                count = count,
                spots = new Vector4[count],
                matrices = new Matrix4x4[count],
                haloMatrices = halo ? new Matrix4x4[count] : null
            };
        }

        // radius <= 0 hides the charge this frame
        private static void SetDot(Dots dots, int i, Vector3 c, float r)
        {
            dots.spots[i] = new Vector4(c.x, c.y, c.z, r);
        }

        /// <summary>
        /// Skips spots with zero radius and packs the rest to the front of the matrices. The core
        /// is drawn at diameter 2r and the halo at 3.4r. RenderMeshInstanced draws for a single
        /// frame, so the dots must be re-submitted every frame they should stay visible.
        /// </summary>
        private void ShowDots(Dots dots)
        {
            dots.part.used = true;
            int n = 0;
            for (int i = 0; i < dots.count; i++)
            {
                Vector4 spot = dots.spots[i];
                if (spot.w <= 0f) continue;
                Vector3 pos = new Vector3(spot.x, spot.y, spot.z);
                dots.matrices[n] = Matrix4x4.TRS(pos, Quaternion.identity, Vector3.one * (spot.w * 2f));
                if (dots.halo)
                    dots.haloMatrices[n] = Matrix4x4.TRS(pos, Quaternion.identity, Vector3.one * (spot.w * 3.4f));
                n++;
            }
            if (n == 0) return;
            // A 200-unit box around the stage origin serves as the culling bounds for every
            // instance.
            var bounds = new Bounds(_origin, Vector3.one * 200f);
            var rp = new RenderParams(dots.mat)
            {
                layer = gameObject.layer,
                shadowCastingMode = ShadowCastingMode.Off,
                receiveShadows = false,
                worldBounds = bounds,
            };
            Graphics.RenderMeshInstanced(rp, _ball, 0, dots.matrices, n);
            if (!dots.halo) return;
            var halo = new RenderParams(dots.halo)
            {
                layer = gameObject.layer,
                shadowCastingMode = ShadowCastingMode.Off,
                receiveShadows = false,
                worldBounds = bounds,
            };
            Graphics.RenderMeshInstanced(halo, _ball, 0, dots.haloMatrices, n);
        }

        // Arrow pieces: a cylinder shaft and a cone head under one LabArrow.
        private LabArrow BuildArrow(string arrowName, Material mat, Mesh cone,
            float thickness, float headThickness, float headLength, out Part part)
        {
            // The shaft is a Unity cylinder, 2 units tall, and the head is ConeMesh, 1 unit tall;
            // the model lengths tell LabArrow how to scale them. Thickness and head sizes are
            // multiplied by stageScale here, at build time.
            var go = new GameObject(arrowName);
            go.transform.SetParent(_root, false);
            var shaft = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            shaft.name = "Shaft";
            DestroyImmediate(shaft.GetComponent<Collider>());
            shaft.transform.SetParent(go.transform, false);
            var sr = shaft.GetComponent<MeshRenderer>();
            sr.sharedMaterial = mat;
            Quiet(sr);
            var headGo = new GameObject("Head");
            headGo.transform.SetParent(go.transform, false);
            headGo.AddComponent<MeshFilter>().sharedMesh = cone;
            var hr = headGo.AddComponent<MeshRenderer>();
            hr.sharedMaterial = mat;
            Quiet(hr);
            var arrow = go.AddComponent<LabArrow>();
            arrow.shaft = shaft.transform;
            arrow.head = headGo.transform;
            arrow.shaftModelLength = 2f;
            arrow.headModelLength = 1f;
            arrow.thickness = thickness * stageScale;
            arrow.headThickness = headThickness * stageScale;
            arrow.headLength = headLength * stageScale;
            arrow.colorProperty = colorProperty;
            part = AddPart(go);
            return arrow;
        }

        // A 16-sided cone on the vertical axis, apex up, unit height and base.
        private static Mesh ConeMesh()
        {
            // Vertex 0 is the apex and vertex 1 the base centre; vertices 2 to 17 form the rim.
            // Each side adds one slanted triangle to the apex and one base triangle, wound in the
            // opposite direction.
            var vertices = new List<Vector3>
            {
                new Vector3(0f, 0.5f, 0f),
                new Vector3(0f, -0.5f, 0f),
            };
            const int sides = 16;
            for (int i = 0; i < sides; i++)
            {
                float a = i * Mathf.PI * 2f / sides;
                vertices.Add(new Vector3(Mathf.Cos(a) * 0.5f, -0.5f, Mathf.Sin(a) * 0.5f));
            }
            var triangles = new List<int>();
            for (int i = 0; i < sides; i++)
            {
                int a = 2 + i, b = 2 + (i + 1) % sides;
                triangles.Add(0); triangles.Add(b); triangles.Add(a);
                triangles.Add(1); triangles.Add(a); triangles.Add(b);
            }
            var mesh = new Mesh { name = "CapacitorCone" };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Every piece is created once, inactive. ApplyStage places and activates the pieces it
        /// needs each frame.
        /// </summary>
        private void BuildStage()
        {
            _root = new GameObject("CapacitorLab_Auto").transform;
            _root.SetParent(transform, false);
            _root.SetPositionAndRotation(Vector3.zero, Quaternion.identity);

            var floor = FindDeep("Floor");
            var floorRenderer = floor ? floor.GetComponent<Renderer>() : null;
            var target = FindDeep("TargetPoint");
            // The stage is the web scene's x–y plane, standing above the
            // section's target marker.
            Vector3 anchor = target ? target.position + Vector3.up * 1.42f : transform.position;
            _origin = anchor - Vector3.up * (1.6f * stageScale);
            // Stands reach down to the top of the floor's bounds, or to the origin height when
            // there is no floor renderer.
            _floorY = floorRenderer ? floorRenderer.bounds.max.y : _origin.y;

            var plate = SolidMaterial(Color.white);
            var wire = SolidMaterial(new Color32(200, 30, 30, 255), 0, 0.55f);  // web Pt: #C81E1E
            var wireBack = SolidMaterial(new Color32(24, 24, 27, 255), 0, 0.5f); // web Cu: #18181B
            var stand = SolidMaterial(standColor, 0.75f, 0.7f);
            var chrome = SolidMaterial(Color.white, 0.9f, 0.78f);
            for (int i = 0; i < 7; i++)
                _wires[i] = Primitive(PrimitiveType.Cylinder, "Wire" + i, i == 1 || i == 5 || i == 6 ? wireBack : wire);
            for (int i = 0; i < 6; i++)
                _joints[i] = Primitive(PrimitiveType.Sphere, "Joint" + i,
                    SolidMaterial(new Color32(201, 212, 227, 255), 0.9f, 0.75f));
            _lever = Primitive(PrimitiveType.Cylinder, "Switch", SolidMaterial(Ink, 0.9f, 0.8f));
            _plateL = Primitive(PrimitiveType.Cube, "PlatePlus", chrome);
            _plateR = Primitive(PrimitiveType.Cube, "PlateMinus", chrome);
            _energyMat = OverlayMaterial(new Color(fieldColor.r, fieldColor.g, fieldColor.b, .1f));
            _energy = Primitive(PrimitiveType.Cube, "EnergyBox", _energyMat);
            // Lit glass: clear tint with glossy reflections.
            _slabMat = GlassMaterial(new Color(0.92f, 0.86f, 0.72f, 0.4f), 0.85f);
            _slab = Primitive(PrimitiveType.Cube, "Dielectric", _slabMat);
            _batBody = Primitive(PrimitiveType.Cylinder, "BatteryBody", SolidMaterial(BatteryBody, 0.7f, 0.7f));
            _batBand = Primitive(PrimitiveType.Cylinder, "BatteryBand", SolidMaterial(positiveColor, 0.4f, 0.7f));
            _batNub = Primitive(PrimitiveType.Cylinder, "BatteryNub", SolidMaterial(Ink, 1f, 0.85f));
            _bulbBase = Primitive(PrimitiveType.Cylinder, "BulbBase", stand);
            _glassMat = GlassMaterial(new Color(1f, 0.95f, 0.76f, 0.4f));
            _bulbGlass = Primitive(PrimitiveType.Sphere, "BulbGlass", _glassMat);
            _haloMat = HaloMaterial(new Color(1f, 0.84f, 0.43f, 0f));
            _bulbHalo = Primitive(PrimitiveType.Sphere, "BulbHalo", _haloMat);
            _bulbWireL = Primitive(PrimitiveType.Cylinder, "BulbWireL", wire);
            _bulbWireR = Primitive(PrimitiveType.Cylinder, "BulbWireR", wireBack);
            _bigRod = Primitive(PrimitiveType.Cylinder, "BigStandRod", stand);
            _bigBase = Primitive(PrimitiveType.Cylinder, "BigStandBase", stand);
            _srcRod = Primitive(PrimitiveType.Cylinder, "SourceStandRod", stand);
            _srcBase = Primitive(PrimitiveType.Cylinder, "SourceStandBase", stand);
            _tube = Primitive(PrimitiveType.Cylinder, "GaugeTube",
                GlassMaterial(new Color(1f, 1f, 1f, .14f)));
            _fill = Primitive(PrimitiveType.Cylinder, "GaugeFill", GlowMaterial(Gold, .5f));
            var dimM = SolidMaterial(Muted);
            _dim = Primitive(PrimitiveType.Cylinder, "RadiusLine", dimM);
            _tick1 = Primitive(PrimitiveType.Cylinder, "RadiusTick1", dimM);
            _tick2 = Primitive(PrimitiveType.Cylinder, "RadiusTick2", dimM);
            _dotsL = MakeDots("PlusCharges", 20, GlowMaterial(positiveColor, .9f),
                HaloMaterial(new Color(positiveColor.r, positiveColor.g, positiveColor.b, .22f)));
            _dotsR = MakeDots("MinusCharges", 20, GlowMaterial(negativeColor, .9f),
                HaloMaterial(new Color(negativeColor.r, negativeColor.g, negativeColor.b, .22f)));
            _electrons = MakeDots("Electrons", 20, GlowMaterial(ElectronGlow, 1.6f),
                HaloMaterial(new Color(ElectronGlow.r, ElectronGlow.g, ElectronGlow.b, .25f)));
            _sphereDots = MakeDots("SphereCharges", 72, GlowMaterial(new Color32(255, 225, 230, 255), .8f));
            _packets = MakeDots("ChargePackets", 7, GlowMaterial(Gold, 1.2f),
                HaloMaterial(new Color(1f, .78f, .34f, .25f)));

            _sphereDirs = new Vector3[72];
            for (int i = 0; i < _sphereDirs.Length; i++)
            {
                // Golden-angle spiral: y is spaced evenly from about +0.986 to −0.986, and each
                // point turns 2.39996 rad (about 137.5°) from the last, which spreads the 72
                // points nearly evenly.
                float y = 1f - 2f * (i + .5f) / _sphereDirs.Length;
                float r = Mathf.Sqrt(1f - y * y);
                float a = i * 2.39996f;
                _sphereDirs[i] = new Vector3(Mathf.Cos(a) * r, y, Mathf.Sin(a) * r);
            }

            var cone = Own(ConeMesh());
            for (int i = 0; i < _fieldArrows.Length; i++)
                _fieldArrows[i] = BuildArrow("FieldArrow" + i, plate, cone, .05f, .14f, .16f, out _fieldArrowParts[i]);
            _eArrow = BuildArrow("ElectronArrow", plate, cone, .1f, .28f, .32f, out _eArrowPart);

            // The scene's own in-world HUD is dropped; the screen labels
            // below replace it.
            if (bigSphere)
                foreach (var canvas in bigSphere.GetComponentsInChildren<Canvas>(true))
                    canvas.gameObject.SetActive(false);
            if (sourceSphere)
                foreach (var canvas in sourceSphere.GetComponentsInChildren<Canvas>(true))
                    canvas.gameObject.SetActive(false);
            // The section's own font stands in for world labels and the graph.
            if (!worldLabelFont && exampleLabel) worldLabelFont = exampleLabel.font;
            // The graph's prefab and axis texts get the same font as the stage labels.
            if (capacitorGraph && worldLabelFont)
                foreach (TMP_Text label in new[] { capacitorGraph.labelPrefab, capacitorGraph.titleText,
                    capacitorGraph.xAxisTitle, capacitorGraph.yAxisTitle })
                    if (label) label.font = worldLabelFont;

            var labelBack = OverlayMaterial(LabelBack);
            _labels = new StageLabel[(int)Tag.Count];
            for (int i = 0; i < _labels.Length; i++)
            {
                var tag = (Tag)i;
                bool plus = tag == Tag.BatPlus, minus = tag == Tag.BatMinus;
                // Battery signs are naked coloured text; the rest sit on a
                // dark rounded box, with the descriptive ones in regular weight.
                bool left = tag == Tag.Switch || tag == Tag.Energy || tag == Tag.Electron
                    || tag == Tag.Material || tag == Tag.Source || tag == Tag.Radius
                    || tag == Tag.GaugeName;
                // The battery signs are 1.4× size, the descriptive labels 0.92× and the others 1×.
                // Signs get no backing material, which gives them a clear box and an outline.
                float sizeMul = plus || minus ? 1.4f : left ? 0.92f : 1f;
                _labels[i] = BuildStageLabel(tag.ToString(), sizeMul, minus || plus ? null : labelBack);
                _labels[i].text.fontStyle = left ? FontStyles.Normal : FontStyles.Bold;
            }

            // The point light starts disabled; ApplyStage enables it only while the bulb is lit.
            var bulbLightGo = new GameObject("BulbLight");
            bulbLightGo.transform.SetParent(_root, false);
            _bulbLight = bulbLightGo.AddComponent<Light>();
            _bulbLight.type = LightType.Point;
            _bulbLight.color = new Color32(255, 210, 138, 255);
            _bulbLight.shadows = LightShadows.Soft;
            _bulbLight.shadowStrength = 0.7f;
            _bulbLight.renderMode = LightRenderMode.ForcePixel;
            _bulbLight.enabled = false;
            // Update draws the stage only after this flag is set.
            _stageReady = true;
        }

        /// <summary>
        /// raw caches the text that ShowLabel last set, and prefix, suffix and value cache what
        /// ShowValue last set. left is true for labels with a dark box and adds padding in
        /// SetLabelText.
        /// </summary>
        private class StageLabel
        {
            public RectTransform root;
            public Image box;
            public TextMeshProUGUI text;
            public string raw, prefix, suffix;
            public double value;
            public bool used, left;
        }

        [Header("Labels")]
        [SerializeField] private RectTransform labelUI;
        /// <summary>
        /// Cached label root and its canvas; LabelRoot resolves them once.
        /// </summary>
        private Transform _labelRoot;
        private Canvas _labelCanvas;
        private Sprite _roundFill;

        private static Sprite RoundSprite()
        {
            var tex = new Texture2D(32, 32, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            // Builds a 32×32 white alpha mask. Alpha is 10.5 minus the distance to the central
            // square from 10 to 22, clamped to [0, 1]. Inside the square it is 1, and it fades out
            // about 10 px away, which gives rounded corners. The 10 px border is used for
            // nine-slicing.
            var px = new Color[32 * 32];
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    float a = Mathf.Clamp((10f) - Vector2.Distance(
                        new Vector2(x + 0.5f, y + 0.5f),
                        new Vector2(Mathf.Clamp(x + 0.5f, 10f, 22f), Mathf.Clamp(y + 0.5f, 10f, 22f))) + 0.5f, 0f, 1f);
                    px[y * 32 + x] = new Color(1f, 1f, 1f, a);
                }
            tex.SetPixels(px);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
                new Vector4(10f, 10f, 10f, 10f));
        }

        private Transform LabelRoot()
        {
            // Resolved once and then cached; later calls return the same root.
            if (_labelRoot) return _labelRoot;
            if (labelUI) _labelRoot = labelUI;                                   // 1) serialised reference wins
            if (!_labelRoot) _labelRoot = SectionLabelUI.FindLabelUI(transform); // 2) "LabelUI" marker child
            if (!_labelRoot)                                                      // 3) compatibility fallback
            {
                var go = new GameObject("LabelUI", typeof(RectTransform));
                go.transform.SetParent(transform, false);
                _labelRoot = go.transform;
            }

            // Make an overlay canvas only when none is above the root.
            _labelCanvas = _labelRoot.GetComponentInParent<Canvas>(true);
            // When a canvas is above but the root is a plain Transform, a RectTransform is added
            // so that the cast below and the label layout work.
            if (_labelCanvas && !(_labelRoot is RectTransform))
            {
                var rt = _labelRoot.gameObject.AddComponent<RectTransform>();
                _labelRoot = rt.transform;
            }
            if (!_labelCanvas)
            {
                var go = _labelRoot.gameObject;
                _labelCanvas = go.AddComponent<Canvas>();
                _labelCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // An order of −5 draws the labels beneath overlay canvases at the default order 0.
                _labelCanvas.sortingOrder = -5;
                _labelRoot = go.transform;
                var scaler = go.AddComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // Scales the labels with the screen against a 1920×1080 reference, weighing width
                // and height equally.
                scaler.referenceResolution = new Vector2(1920, 1080);
                scaler.matchWidthOrHeight = 0.5f;
            }

            var rootRect = (RectTransform)_labelRoot;
            if (_labelCanvas.gameObject != _labelRoot.gameObject) // stretch the root over its canvas
            {
                rootRect.anchorMin = Vector2.zero;
                rootRect.anchorMax = Vector2.one;
                rootRect.offsetMin = rootRect.offsetMax = Vector2.zero;
            }

            // The rounded sprite is made here with the root, and its texture is registered for
            // destruction.
            _roundFill = RoundSprite();
            _owned.Add(_roundFill.texture);
            return _labelRoot;
        }

        // One screen label per tag, pooled; its text is set only on change.
        private StageLabel BuildStageLabel(string labelName, float sizeMul, Material backMat)
        {
            // Labels are centre-anchored, so PlaceLabel can set anchoredPosition as an offset from
            // the parent's centre.
            var parent = LabelRoot();
            var go = new GameObject("Label_" + labelName, typeof(RectTransform));
            go.layer = parent.gameObject.layer; // inherit the label root's layer
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            var box = go.AddComponent<Image>();
            box.sprite = _roundFill;
            box.type = Image.Type.Sliced;
            box.pixelsPerUnitMultiplier = 2.2f;
            // Only the presence of backMat matters; the box colour is the same dark tint as
            // LabelBack.
            box.color = backMat ? new Color(8f / 255, 18f / 255, 31f / 255, 0.72f) : Color.clear;
            box.raycastTarget = false;

            var textGo = new GameObject("Text", typeof(RectTransform)) { layer = go.layer };
            var textRt = (RectTransform)textGo.transform;
            textRt.SetParent(rt, false);
            textRt.anchorMin = Vector2.zero; textRt.anchorMax = Vector2.one;
            textRt.offsetMin = textRt.offsetMax = Vector2.zero;
            var text = textGo.AddComponent<TextMeshProUGUI>();
            var labelFont = panelInfoTxt ? panelInfoTxt.font : worldLabelFont;
            if (labelFont) text.font = labelFont;
            // For example, a battery sign at 22 px gets 22 × 1.4 × 1.1 ≈ 33.9, and a boxed
            // descriptive label gets 22 × 0.92 × 0.92 ≈ 18.6.
            text.fontSize = labelFontPx * sizeMul * (backMat ? 0.92f : 1.1f);
            text.alignment = TextAlignmentOptions.Center;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.raycastTarget = false;
            if (!backMat)
            {
                text.outlineWidth = 0.18f; // dark outline for naked labels
                text.outlineColor = new Color32(0, 0, 0, 191); // web 75% black
            }
            go.SetActive(false);
            return new StageLabel { root = rt, box = box, text = text, left = backMat };
        }

        // --- 10) Point mapping, marks, and rendering update ------------------

        private Vector3 W(float x, float y, float z = 0f)
        {
            // Maps stage (x, y, z) to world space around _origin, scaled by stageScale, with z
            // negated. For example, W(1, 2) at scale 0.9 is _origin + (0.9, 1.8, 0).
            return _origin + new Vector3(x, y, -z) * stageScale;
        }

        // ---------------------------------------------------------------------
        // Body placement for the scene's sphere models.
        // ---------------------------------------------------------------------

        private struct Body
        {
            public Vector3 localCenter; // mesh bounds centre, in local coordinates
            public float radius;        // current world radius
            public Transform mesh;      // the child whose localScale carries the size
            /// <summary>
            /// The body mesh's localScale and world radius when it was first measured; later sizes
            /// are set relative to these.
            /// </summary>
            public Vector3 baseScale;
            public float baseRadius;
        }

        /// <summary>
        /// _bodies measures each sphere model once. _tintCache skips re-applying a colour that has
        /// not changed.
        /// </summary>
        private readonly Dictionary<Transform, Body> _bodies = new Dictionary<Transform, Body>();
        private readonly Dictionary<Transform, Color> _tintCache = new Dictionary<Transform, Color>();

        /// <summary>
        /// On first use, picks the largest active mesh under the object by world x extent, skipping
        /// TMP text meshes. Without a mesh, the radius is half the object's x scale and nothing is
        /// rescaled. The result is cached for good, so later hierarchy changes are not picked up.
        /// </summary>
        private Body GetBody(Transform t)
        {
            Body body;
            if (_bodies.TryGetValue(t, out body)) return body;

            // Pick the largest mesh under the object as its visible body.
            body = new Body { localCenter = Vector3.zero, radius = t.lossyScale.x * 0.5f };
            float bestRadius = 0f;
            foreach (var mf in t.GetComponentsInChildren<MeshFilter>(true))
            {
                if (!mf.sharedMesh || mf.GetComponent<TMP_Text>()) continue;
                if (mf.transform != t && !mf.gameObject.activeSelf) continue;
                float r = mf.sharedMesh.bounds.extents.x * Mathf.Abs(mf.transform.lossyScale.x);
                if (r <= bestRadius) continue;
                bestRadius = r;
                body.radius = r;
                body.baseRadius = r;
                body.mesh = mf.transform;
                body.baseScale = mf.transform.localScale;
                body.localCenter = t.InverseTransformPoint(mf.transform.TransformPoint(mf.sharedMesh.bounds.center));
            }
            _bodies[t] = body;
            return body;
        }

        private void PlaceSphere(Transform t, Vector3 centre, float radius, Color color)
        {
            // The radius is given in stage units. The mesh is rescaled only when the radius
            // changes, then the object is moved so its mesh centre, not its pivot, lands on
            // centre.
            radius *= stageScale;
            // Scale the body mesh to the wanted radius, centre it, then tint it.
            var body = GetBody(t);
            if (body.mesh && body.baseRadius > 0 && !Mathf.Approximately(body.radius, radius))
            {
                body.mesh.localScale = body.baseScale * (radius / body.baseRadius);
                body.radius = radius;
                _bodies[t] = body;
            }
            t.position = centre - t.TransformVector(body.localCenter);
            Tint(t, color);
        }

        private void Tint(Transform t, Color c)
        {
            Color cached;
            // Skips the renderer walk when the colour matches the last one applied to this
            // transform.
            if (_tintCache.TryGetValue(t, out cached) && cached == c) return;
            _tintCache[t] = c;
            // Both shaders: URP/Lit reads `_BaseColor`, Built-in Standard reads
            // `_Color`. A per-renderer property block leaves the shared material alone.
            foreach (var r in t.GetComponentsInChildren<Renderer>(true))
            {
                if (r.GetComponent<TMP_Text>()) continue; // tints the mesh, never its text
                r.GetPropertyBlock(_mpb);
                _mpb.SetColor(_colorId, c);
                _mpb.SetColor(_legacyColorId, c);
                r.SetPropertyBlock(_mpb);
            }
        }

        /// <summary>
        /// Marks the part as drawn this frame and activates it if needed.
        /// </summary>
        private static Transform Use(Part part)
        {
            part.used = true;
            if (!part.go.activeSelf) part.go.SetActive(true);
            return part.go.transform;
        }

        // Unity's cylinders run 2 tall and 1 across along +Y, centred.
        private static void Cylinder(Part part, Vector3 from, Vector3 to, float radius)
        {
            var t = Use(part);
            var delta = to - from;
            float length = delta.magnitude;
            t.position = (from + to) * 0.5f;
            // A direction is set only for a non-zero length, which avoids normalising a zero
            // vector. The y scale is half the length because the primitive is 2 tall. The radius
            // here is already in world units.
            if (length > 1e-5f) t.up = delta / length;
            t.localScale = new Vector3(radius * 2f, Mathf.Max(length * 0.5f, 0.0005f), radius * 2f);
        }

        // Cubes of any size, but always axis-aligned in world space.
        private void Box(Part part, Vector3 centre, Vector3 size)
        {
            // The centre is already a world point, while the size is in stage units and gets
            // stageScale.
            var t = Use(part);
            t.position = centre;
            t.rotation = Quaternion.identity;
            t.localScale = size * stageScale;
        }

        private void Ball(Part part, Vector3 centre, float radius)
        {
            var t = Use(part);
            t.position = centre;
            // The radius is in stage units; the primitive sphere has unit diameter, hence radius ×
            // 2.
            t.localScale = Vector3.one * (radius * 2f * stageScale);
        }

        // A 2-D web segment drawn as a wire run.
        private void Segment(Part part, float ax, float ay, float bx, float by, float radius = 0.05f)
        {
            // Stage coordinates go through W; the radius is scaled here, because Cylinder takes
            // world units.
            Cylinder(part, W(ax, ay), W(bx, by), radius * stageScale);
        }

        // Rod from a small foot up to the sphere; feet sit on the desk.
        private void Stand(Part rod, Part foot, Vector3 centre, float radius)
        {
            // The rod runs from the floor to the sphere's underside and is skipped when the gap is
            // 0.05 or less. The foot is a disc 0.08 high.
            var top = centre + Vector3.down * (radius * stageScale);
            var bottom = new Vector3(centre.x, _floorY, centre.z);
            if (top.y - bottom.y > 0.05f)
                Cylinder(rod, bottom, top, 0.05f * stageScale);
            Cylinder(foot, bottom, bottom + Vector3.up * 0.08f, 0.375f * stageScale);
        }

        // Straight arrow drawn with LabArrow.
        private void Arrow(LabArrow arrow, Part part, Vector3 from, Vector3 dir, float length, Color color)
        {
            // Arrows of 0.03 stage units or less are skipped, and so are zero or negative lengths.
            if (length <= 0.03f) return;
            part.used = true;
            arrow.Set(from, dir, length * stageScale, color, null);
        }

        private static void SetMaterialColor(Material mat, Color c)
        {
            // Writes the material colour only when it changes.
            if (mat && mat.color != c) mat.color = c;
        }

        private static void SetActive(Transform t, bool on)
        {
            if (t && t.gameObject.activeSelf != on) t.gameObject.SetActive(on);
        }

        // --- Path and screen mapping -----------------------------------------

        private readonly List<Vector2> _path = new List<Vector2>();

        private Vector2 PathPoint(float u)
        {
            // Uniform arc length along the path polyline.
            float total = 0f;
            // Arc-length lookup along the polyline, with u clamped to [0, 1]. For example, path A
            // with pu = 0.66 has segment lengths 0.99, 0.6, 0.9, 1.95 and 2.45, a total of 6.89. u
            // = 0.5 targets 3.445, which falls 0.955 down the vertical run at x = WL, at y ≈
            // 1.445.
            for (int i = 1; i < _path.Count; i++) total += Vector2.Distance(_path[i - 1], _path[i]);
            float target = Mathf.Clamp01(u) * total;
            for (int i = 1; i < _path.Count; i++)
            {
                float d = Vector2.Distance(_path[i - 1], _path[i]);
                if (target <= d || i == _path.Count - 1)
                    return Vector2.Lerp(_path[i - 1], _path[i], d > 0f ? target / d : 0f);
                target -= d;
            }
            return _path[_path.Count - 1];
        }

        // World size per font unit that keeps a label at labelTextSize of the
        // screen height at the given position.
        private float ScreenScale(Vector3 pos, float fontSize)
        {
            // Depth along the camera's forward axis is floored at 0.5. Height is the visible
            // frustum height at that depth, or the fixed height for an orthographic camera, and
            // the result is scaled by labelTextSize over a tenth of the font size.
            float depth = Mathf.Max(Vector3.Dot(pos - _cam.transform.position, _cam.transform.forward), .5f);
            float height = _cam.orthographic ? _cam.orthographicSize * 2f
                : 2f * depth * Mathf.Tan(_cam.fieldOfView * .5f * Mathf.Deg2Rad);
            return height * labelTextSize / Mathf.Max(fontSize * .1f, .0001f);
        }

        private void ShowLabel(Tag tag, string text, Vector3 pos, Color color, int anchor = 0)
        {
            var l = _labels[(int)tag];
            // The text is rebuilt only when it changes. Clearing prefix makes a later ShowValue on
            // the same tag rebuild its text as well.
            if (l.raw != text)
            {
                l.prefix = null;
                SetLabelText(l, text);
            }
            PlaceLabel(l, pos, color, anchor);
        }

        // Prefix/suffix and number; the text is rebuilt only when one changes.
        private void ShowValue(Tag tag, string prefix, double value, string suffix, Vector3 pos, Color color, int anchor = 0)
        {
            var l = _labels[(int)tag];
            // The cached number is compared exactly, so any change in the value rebuilds the text.
            if (l.prefix != prefix || l.suffix != suffix || l.value != value)
            {
                l.prefix = prefix; l.suffix = suffix; l.value = value;
                SetLabelText(l, prefix + N(value) + suffix);
            }
            PlaceLabel(l, pos, color, anchor);
        }

        private void SetLabelText(StageLabel l, string text)
        {
            l.raw = text;
            l.text.text = MultiLangText.Process(text);
            l.text.ForceMeshUpdate();
            var pref = l.text.GetPreferredValues(l.text.text, 99999f, 99999f);
            // The box fits the text's preferred size. Boxed labels add padding proportional to the
            // font: at 22 px, m ≈ 1.69, adding about 23.7 px of width and 3.4 px of height.
            // Unboxed labels add 4 px of width.
            float m = labelFontPx / 13f;
            l.root.sizeDelta = new Vector2(pref.x + (l.left ? 14f * m : 4f), pref.y + (l.left ? 2f * m : 0f));
        }

        private void PlaceLabel(StageLabel l, Vector3 pos, Color color, int anchor)
        {
            Vector3 screen = _cam.WorldToScreenPoint(pos);
            // A point behind or almost on the camera plane is skipped, so the label stays unused
            // and is hidden at the end of the frame.
            if (screen.z <= .01f) return;
            l.used = true;
            if (!l.root.gameObject.activeSelf) l.root.gameObject.SetActive(true);
            if (l.text.color != color) l.text.color = color;
            // anchor 1 puts the label's left edge on the point, −1 its right edge, and 0 centres
            // it.
            l.root.pivot = new Vector2(anchor == 1 ? 0f : anchor == -1 ? 1f : .5f, 0.5f);

            // An overlay canvas converts points with a null camera. Rounding to whole units keeps
            // the text from shimmering as it moves.
            Camera cam = _labelCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _labelCanvas.worldCamera;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                (RectTransform)l.root.parent, screen, cam, out var local))
                l.root.anchoredPosition = new Vector2(Mathf.Round(local.x), Mathf.Round(local.y));
        }

        // --- The web stage's x–y coordinates map to metres. ------------------

        private void ApplyStage()
        {
            // The camera may be found late; without one nothing is drawn and the stage keeps its
            // previous state.
            if (!_cam) _cam = Camera.main;
            if (!_cam) return;

            bool sphere = Current.kind == Kind.Sphere;
            SetActive(bigSphere, sphere);
            SetActive(sourceSphere, sphere);

            // Cleared every frame, so the light goes out whenever the discharge stage is not
            // drawn.
            _bulbOn = 0f;
            if (sphere) StageSphere();
            else StageCapacitor();

            if (_bulbLight)
            {
                var lit = _bulbOn > .01f;
                if (_bulbLight.enabled != lit) _bulbLight.enabled = lit;
                if (lit)
                {
                    // The light sits at the centre of the bulb glass.
                    _bulbLight.transform.position = W(0f, 1.0699999f);
                    _bulbLight.intensity = bulbLightStrength * _bulbOn;
                    _bulbLight.range = 5f * stageScale;
                }
            }

            if (_playing)
            {
                // For spheres, the phase caption sits below the big sphere, whose size grows with
                // r. For example, r = 8 cm gives y = 1.7 − 0.104 − 1 = 0.596.
                var at = sphere ? W(0.6f, 1.7f - 1.3f * (float)(_v[0] / 100.0) - 1f) // below the big sphere
                    : W(0f, -0.7f);
                ShowLabel(Tag.Phase, Phase(), at, Ink, 0);
            }

            // Undrawn pieces get switched off for the next frame.
            foreach (var p in _parts)
            {
                // End-of-frame sweep: anything not drawn this frame is deactivated, and every flag
                // is cleared for the next frame.
                if (!p.used && p.go.activeSelf) p.go.SetActive(false);
                p.used = false;
            }
            foreach (var l in _labels)
            {
                if (!l.used && l.root.gameObject.activeSelf) l.root.gameObject.SetActive(false);
                l.used = false;
            }
        }

        // ---------------------------------------------------------------------
        // Parallel-plate cell.
        // ---------------------------------------------------------------------

        private void StageCapacitor()
        {
            // charge rises from 0 to 1 during either animation and sets the electron phase.
            // Voltage and charge scale linearly with fill, and energy with fill², because W grows
            // as V². For example, fill 0.5 shows a quarter of _w.
            bool discharge = Current.kind == Kind.Discharge;
            bool build = Current.build;
            float sk = SwitchK();
            float fill = Fill();
            float flow = FlowK();
            float charge = discharge ? 1f - fill : fill;
            double v = _volt * fill;
            double q = _q * fill;
            double w = _w * fill * fill;

            // The lab sizes the plates from its inputs; the book lab values give pu 0.31, plate
            // height 1.2 and depth 0.96. The fixed problems use pu 0.66, height 2 and depth 1.6.
            // cy is the plates' top edge.
            float pu = build ? _gap + .05f : PX;
            float pan = build ? _side : 2f;
            float len = build ? _side * .8f : 1.6f;
            float cy = YC + pan / 2;

            // The circuit: switch in the upper run, battery or bulb in the
            // lower one.
            Segment(_wires[0], -pu - .05f, YC, S1, YC);
            Segment(_wires[1], WR, YC, pu + .05f, YC);
            Segment(_wires[2], S0, YC, WL, YC);
            Segment(_wires[3], WL, YC, WL, YB);
            Segment(_wires[4], WL, YB, -BW, YB);   // battery lead
            Segment(_wires[5], BW, YB, WR, YB);    // battery lead
            Segment(_wires[6], WR, YB, WR, YC);
            Ball(_joints[0], W(WL, YC), .07f);
            Ball(_joints[1], W(WL, YB), .07f);
            Ball(_joints[2], W(WR, YB), .07f);
            Ball(_joints[3], W(WR, YC), .07f);
            Ball(_joints[4], W(S0, YC), .07f);
            Ball(_joints[5], W(S1, YC), .07f);

            // Switch: open tilts 0.6 rad, closed lies along the wire.
            float ang = (1f - sk) * .6f; // rad; 0 means closing toward the wire
            Segment(_lever, S0, YC, S0 + Mathf.Cos(ang) * 0.62f, YC + Mathf.Sin(ang) * 0.62f, .045f);
            ShowLabel(Tag.Switch, sk >= 1f ? "সুইচ (অন)" : "সুইচ (অফ)",
                W(-2f, 2.95f), Muted, 0);

            // Plates.
            Box(_plateL, W(-pu, YC), new Vector3(.1f, pan, len));
            Box(_plateR, W(pu, YC), new Vector3(.1f, pan, len));
            Tint(_plateL.go.transform, Color.Lerp(PlateGrey, positiveColor, .55f * fill));
            Tint(_plateR.go.transform, Color.Lerp(PlateGrey, negativeColor, .55f * fill));

            // Static charges follow the fill.
            int n = Mathf.RoundToInt(fill * 20);
            float colOff = .065f * Mathf.Min(1f, 0.45f + .3f * pan) * stageScale; // world radius
            for (int i = 0; i < 20; i++)
            {
                // The dots form a 5-row by 4-column grid over 80% of the plate height and 75% of
                // its depth, just inside each plate.
                int row = i / 4, col = i % 4;
                float y = YC + (row / 4f - .5f) * pan * .8f;
                float at = (col / 3f - .5f) * len * 0.75f;
                bool on = (i * 7) % 20 < n;
                SetDot(_dotsL, i, W(-pu + .12f, y, at), on ? colOff : 0f);
                SetDot(_dotsR, i, W(pu - .12f, y, at), on ? colOff : 0f);
            }
            ShowDots(_dotsL);
            ShowDots(_dotsR);

            // Cyan tint tracking the store: stronger with stored energy.
            double cb = _w > 0 ? w / _w : 0;
            Box(_energy, W(0f, YC), new Vector3(Mathf.Max(.05f, 2f * (pu - .12f)), pan * .92f, len * .9f));
            SetMaterialColor(_energyMat, new Color(fieldColor.r, fieldColor.g, fieldColor.b, .03f + .22f * (float)cb));

            // E arrows: a three-by-two grid from plus to minus.
            if (fill > .03f)
            {
                // Three rows by two columns of field arrows, each 2 × span long from plus to
                // minus. For very small lab gaps the span is negative; for example, d = 0.5 mm
                // gives pu = 0.21 and span = −0.03, and Arrow then skips them.
                float span = pu - .24f;
                for (int i = 0; i < _fieldArrows.Length; i++)
                {
                    int row = i / 2, col = i % 2;
                    Arrow(_fieldArrows[i], _fieldArrowParts[i], W(-span, YC + (row - 1) * pan * .3f, (col - .5f) * len * .44f),
                        Vector3.right, 2f * span, fieldColor);
                }
            }

            // Inserted dielectric (lab only).
            if (build && _v[2] > 1)
            {
                // The slab appears only for κ above 1; it takes a blue tint for κ above 4 and
                // amber otherwise.
                Box(_slab, W(0f, YC), new Vector3(Mathf.Max(.04f, 2f * (pu - .06f)), pan * .96f, len * .96f));
                SetMaterialColor(_slabMat, _v[2] > 4
                    ? new Color(.62f, .85f, 1f, .4f) : new Color(.92f, .86f, .72f, .4f));
                ShowLabel(Tag.Material, Materials[_kappaIndex] + " (κ ≈ " + N(_v[2]) + ")",
                    W(0f, YC - pan / 2 - .28f, len / 2 + .1f), Muted, 0);
            }

            // Bulb (discharge) or battery (charge).
            if (discharge)
            {
                // The 0.7 power brightens the dim tail of the current. For example, flow 0.1 gives
                // about 0.2.
                float pow = Mathf.Pow(flow, .7f);
                Segment(_bulbWireL, -BW, YB, -.16f, YB);
                Segment(_bulbWireR, .16f, YB, BW, YB);
                Cylinder(_bulbBase, W(0f, .37f), W(0f, .63f), .17f * stageScale);
                Ball(_bulbGlass, W(0f, 1.0699999f), .46f);
                SetMaterialColor(_glassMat, Color.Lerp(new Color(1f, .95f, .76f, .35f), new Color(1f, .85f, .4f, .8f), pow));
                SetEmission(_glassMat, new Color(1f, .78f, .34f) * (2f * pow));
                _bulbOn = pow;
                if (pow > .01f)
                {
                    Ball(_bulbHalo, W(0f, 1.0699999f), .85f);
                    SetMaterialColor(_haloMat, new Color(1f, .84f, .43f, .4f * pow));
                }
                // The bulb label shows the energy delivered so far, _w − w.
                ShowValue(Tag.Bulb, "বাল্ব · সরবরাহ ", _w - w, " J", W(0f, YB - .42f, .9f), Ink, 0);
            }
            else
            {
                // The battery lies along the lower row. The coloured band and the nub sit on its
                // left, positive end.
                Cylinder(_batBody, W(-.65f, YB), W(.65f, YB), .26f * stageScale);
                Cylinder(_batBand, W(-.625f, YB), W(-.275f, YB), .265f * stageScale);
                Cylinder(_batNub, W(-.76f, YB), W(-.64f, YB), .09f * stageScale);
                ShowValue(Tag.Battery, "ব্যাটারি · ", _volt, " V", W(0f, YB - .5f, .6f), Ink, 0);
                ShowLabel(Tag.BatPlus, "+", W(-.85f, .83f), positiveColor, 0);
                ShowLabel(Tag.BatMinus, "−", W(.85f, .83f), negativeColor, 0);
            }

            ShowValue(Tag.PlusQ, "+Q = ", q, " C", W(-pu - .85f, cy + .3f), positiveColor, 0);
            ShowLabel(Tag.MinusQ, "−Q", W(pu + .3f, cy + .3f), negativeColor, 0);
            ShowValue(Tag.Volt, "V = ", v, " V", W(0f, cy + 0.75f), Ink, 0);
            // The value column stays at x of at least 1.95, and moves right of wide lab plates.
            float side = Mathf.Max(1.95f, pu + 1.25f);
            ShowValue(Tag.Cap, Current.emphC && fill > .02f ? "C = Q/V = " : "C = ", _c, " F", W(side, 2.7f), Ink, 0);
            ShowValue(Tag.Energy, discharge ? "জমা শক্তি W = " : "সঞ্চিত শক্তি W = ", w, " J",
                W(side, 2.1000001f), fieldColor, 0);

            // Electron flow: 20 spots along the wire runs.
            if (flow > .03f)
            {
                int i = 0;
                if (discharge)
                {
                    SetPath(pu, 'D');
                    // charge × 3 moves the evenly spaced electrons around their path three times
                    // over the run. A discharge uses 20 on the full loop; a charge uses 10 on each
                    // half.
                    for (int k = 0; k < 20; k++) i = PlaceElectron(i, Mathf.Repeat(k / 20f + charge * 3f, 1f));
                }
                else
                {
                    SetPath(pu, 'A');
                    for (int k = 0; k < 10; k++) i = PlaceElectron(i, Mathf.Repeat(k / 10f + charge * 3f, 1f));
                    SetPath(pu, 'B');
                    for (int k = 0; k < 10; k++) i = PlaceElectron(i, Mathf.Repeat(k / 10f + charge * 3f, 1f));
                }
                // Unused electron slots get zero radius, so ShowDots skips them.
                for (int k = i; k < _electrons.count; k++) SetDot(_electrons, k, Vector3.zero, 0f);
                ShowDots(_electrons);

                // The direction arrow beside the left wire points up during a discharge and down
                // during a charge.
                Arrow(_eArrow, _eArrowPart, W(-3.6000001f, discharge ? .79999995f : 2.0500002f),
                    discharge ? Vector3.up : Vector3.down, 1.25f, electronColor);
                ShowLabel(Tag.Electron, "ইলেকট্রন প্রবাহ", W(-3.65f, 1.4250001f, .2f), electronColor, 0);
            }
        }

        private int PlaceElectron(int index, float u)
        {
            Vector2 p = PathPoint(u);
            Vector3 pos = W(p.x, p.y);
            // Nudge a touch toward the viewer so the glow paints over the wires.
            pos += (_cam.transform.position - pos).normalized * .12f;
            SetDot(_electrons, index, pos, electronSize * stageScale);
            return index + 1;
        }

        // Electron paths: A and B run from the plates to the battery ends
        // while charging; D runs the whole loop when discharging.
        private void SetPath(float pu, char which)
        {
            _path.Clear();
            // Points are listed in the direction of travel, because PathPoint walks them from
            // first to last. A runs from the left plate through the switch to the battery's left
            // end, B from the battery's right end round to the right plate, and D the whole loop
            // from the right plate to the left plate.
            switch (which)
            {
                case 'A':
                    _path.Add(new Vector2(-pu - .05f, YC));
                    _path.Add(new Vector2(S1, YC));
                    _path.Add(new Vector2(S0, YC));
                    _path.Add(new Vector2(WL, YC));
                    _path.Add(new Vector2(WL, YB));
                    _path.Add(new Vector2(-BW, YB));
                    break;
                case 'B':
                    _path.Add(new Vector2(BW, YB));
                    _path.Add(new Vector2(WR, YB));
                    _path.Add(new Vector2(WR, YC));
                    _path.Add(new Vector2(pu + .05f, YC));
                    break;
                default: // 'D' discharge: out the top and back through the load
                    _path.Add(new Vector2(pu + .05f, YC));
                    _path.Add(new Vector2(WR, YC));
                    _path.Add(new Vector2(WR, YB));
                    _path.Add(new Vector2(BW, YB));
                    _path.Add(new Vector2(-BW, YB));
                    _path.Add(new Vector2(WL, YB));
                    _path.Add(new Vector2(WL, YC));
                    _path.Add(new Vector2(S0, YC));
                    _path.Add(new Vector2(S1, YC));
                    _path.Add(new Vector2(-pu - .05f, YC));
                    break;
            }
        }

        // ---------------------------------------------------------------------
        // Radius and potential lab.
        // ---------------------------------------------------------------------

        private void StageSphere()
        {
            // growing is true only strictly inside the play window and controls the travelling
            // charge packets. unit is the sphere radius in stage units: 8 cm gives 0.404, 50 cm
            // gives 0.95 and 100 cm gives 1.6.
            float bk = SphereFill();
            bool growing = _playing && bk > 0f && bk < 1f;
            float unit = .3f + 1.3f * (float)(_v[0] / 100.0); // world units
            double q = _q * bk, v = _volt * bk;

            var big = W(0.6f, 2f);
            // The big sphere stays grey until it holds more than 1% of its charge.
            if (bigSphere) PlaceSphere(bigSphere, big, unit, bk > .01f ? positiveColor : Muted);
            Stand(_bigRod, _bigBase, big, unit);

            var src = W(-3.6f, 2f);
            if (sourceSphere) PlaceSphere(sourceSphere, src, .32f, positiveColor);
            Stand(_srcRod, _srcBase, src, .32f);

            // 37 and 72 share no factor, so exactly n surface dots light, scattered over the
            // sphere. They sit 0.03 outside its surface.
            int n = Mathf.RoundToInt(bk * _sphereDirs.Length);
            float dotRadius = .065f * (0.45f + .4f * unit) * stageScale;
            for (int i = 0; i < _sphereDirs.Length; i++)
            {
                bool on = (i * 37 % _sphereDirs.Length) < n;
                SetDot(_sphereDots, i, big + _sphereDirs[i] * ((unit + .03f) * stageScale), on ? dotRadius : 0f);
            }
            ShowDots(_sphereDots);

            if (growing)
            {
                for (int i = 0; i < _packets.count; i++)
                {
                    // Packets are evenly staggered and cycle every 1/1.1 s. Each follows a sine
                    // arc 1.1 high, from the source sphere's right edge (−3.6 + 0.32) to the big
                    // sphere's left edge.
                    float t = Mathf.Repeat(i / (float)_packets.count + Time.time * 1.1f, 1f);
                    float bx = -3.28f; // from the source sphere
                    float ex = 0.6f - unit;
                    SetDot(_packets, i, W(bx + (ex - bx) * t, 2f + Mathf.Sin(Mathf.PI * t) * 1.1f),
                        .08f * stageScale);
                }
                ShowDots(_packets);
            }

            // The gauge is full at the smaller sphere's potential.
            double cc = K * _q / Math.Min(_r, _rc);
            float level = Mathf.Clamp01((float)(v / cc));
            Cylinder(_tube, W(3.4f, 1f), W(3.4f, 3.4f), .22f * stageScale);
            Cylinder(_fill, W(3.4f, 1f), W(3.4f, 1f + Mathf.Max(.02f, 2.4f * level)), .17f * stageScale);

            // The radius dimension line runs from the centre's x to the sphere's edge, with end
            // ticks, just below the sphere.
            float rowTop = 2f - unit - .28f;
            Segment(_dim, 0.6f, rowTop, 0.6f + unit, rowTop, .02f);
            Segment(_tick1, 0.6f, rowTop - .11f, 0.6f, rowTop + .11f, .02f);
            Segment(_tick2, 0.6f + unit, rowTop - .11f, 0.6f + unit, rowTop + .11f, .02f);
            ShowLabel(Tag.Source, "চার্জ উৎস", W(-3.6f, 2.7f), Muted, 0);
            ShowValue(Tag.SphereQ, "Q = ", q * 1e9, " nC", W(0.6f, 2f + unit + 0.45f), positiveColor, 0);
            ShowValue(Tag.Radius, "r = ", _v[0], " cm", W(0.6f + unit / 2, rowTop - .3f), Muted, 0);
            ShowValue(Tag.GaugeV, "V = ", v, " V", W(3.4f, 3.75f), Ink, 0);
            ShowLabel(Tag.GaugeName, "বিভব", W(3.4f, .65f), Muted, 0);
            // C is given as a number only once some charge is shown; before that, only the
            // relation is displayed.
            if (q > 0)
                ShowValue(Tag.SphereC, "C = Q/V = ", _c, " F", W(0.6f, 2f + unit + .95f), Ink, 0);
            else
                ShowLabel(Tag.SphereC, "C = Q/V", W(0.6f, 2f + unit + .95f), Ink, 0);
        }

        private enum Tag
        {
            /// <summary>
            /// The order fixes each label's index in _labels, and Count sizes that array.
            /// </summary>
            Switch, PlusQ, MinusQ, Volt, Cap, Energy,
            Battery, BatPlus, BatMinus, Bulb, Electron, Material,
            Source, SphereQ, Radius, GaugeV, GaugeName, SphereC, Phase, Count
        }

        // --- Controls ----------------------------------------------------

        private class Row
        {
            /// <summary>
            /// One control row found by AutoWire. label and unit are optional, taken from the first
            /// and second TMP text children.
            /// </summary>
            public GameObject root;
            public Slider slider;
            public TMP_InputField input;
            public TextMeshProUGUI label;
            public TextMeshProUGUI unit;
        }
    }
}
