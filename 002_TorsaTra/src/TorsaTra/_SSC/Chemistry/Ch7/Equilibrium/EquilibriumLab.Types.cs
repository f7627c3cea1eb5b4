/*
 * Holds the equilibrium lab component's state and data shapes. Readonly collections track spawned
 * effects, guide rows, highlighted UI targets, loaded assets, and the running reaction's
 * molecules, history and log. Small nested classes and structs group the transforms, renderers and
 * numbers for each visual or simulated item. Because the collection fields are readonly, every
 * change goes through the same instances rather than replacing them. Public fields form the
 * inspector surface, with Range attributes bounding their sliders, and the one static helper
 * registers a species shape into a table passed by reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Equilibrium
{
    public partial class EquilibriumLab : MonoBehaviour
    {
        readonly List<KeyValuePair<TextMeshPro, Transform>> _letters = new List<KeyValuePair<TextMeshPro, Transform>>();
        readonly List<Spark> _sparks = new List<Spark>();
        readonly List<Piece> _confetti = new List<Piece>();
        readonly List<Mote> _motes = new List<Mote>();
        /// <summary>
        /// These three tuning values are private and not serialized, so the inspector cannot change
        /// them; they start at 5, 1.1 and 0.6.
        /// </summary>
        float _cfGravity = 5f, _cfTerminal = 1.1f, _cfFlutter = 0.6f;
        readonly List<GuideRow> _gRows = new List<GuideRow>();
        readonly List<Pill> _gOn = new List<Pill>();
        readonly List<RectTransform> _gTargets = new List<RectTransform>();
        /// <summary>
        /// Keys are unique, so each target has at most one halo image.
        /// </summary>
        readonly Dictionary<RectTransform, Image> _gHalos = new Dictionary<RectTransform, Image>();
        /// <summary>
        /// Starts as an empty array rather than null, so length checks and loops over it work
        /// before any steps are assigned.
        /// </summary>
        string[] _gSteps = new string[0];
        /// <summary>
        /// HashSet semantics: adding a string that is already present has no effect, so repeating
        /// the same entry counts once.
        /// </summary>
        readonly HashSet<string> _gDone = new HashSet<string>();
        bool _gTagShown = true;
        readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        readonly Dictionary<string, UnityEngine.Object> _assets = new Dictionary<string, UnityEngine.Object>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        readonly List<Transform> _billboards = new List<Transform>();
        readonly List<StageLight> _lights = new List<StageLight>();
        readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();
        readonly List<TextMeshProUGUI> _eqGuideText = new List<TextMeshProUGUI>();
        readonly List<Image> _eqGuideDot = new List<Image>();
        readonly List<Image> _eqChDot = new List<Image>();
        readonly List<TextMeshProUGUI> _eqChState = new List<TextMeshProUGUI>();
        readonly List<TextMeshProUGUI> _eqConcLegend = new List<TextMeshProUGUI>();
        readonly List<List<TextMeshProUGUI>> _eqBook = new List<List<TextMeshProUGUI>>();
        readonly List<GameObject> _eqBookGo = new List<GameObject>();
        readonly List<MeshRenderer> _eqCoils = new List<MeshRenderer>();
        readonly List<MeshRenderer> _eqFrost = new List<MeshRenderer>();
        readonly List<TextMeshPro> _eqDial = new List<TextMeshPro>();
        readonly List<EMol> _eqM = new List<EMol>();
        /// <summary>
        /// Stacks of Mol instances grouped by a string key; each stack hands back the most recently
        /// pushed instance first.
        /// </summary>
        readonly Dictionary<string, Stack<Mol>> _eqPool = new Dictionary<string, Stack<Mol>>();
        readonly List<Vector3> _eqQ = new List<Vector3>();
        /// <summary>
        /// Sample is a struct, but its n field is an array reference, so copies of a Sample share
        /// one array unless a new array is assigned.
        /// </summary>
        readonly List<Sample> _eqHist = new List<Sample>();
        readonly List<int> _eqMarks = new List<int>();
        readonly List<string[]> _eqLog = new List<string[]>();
        readonly HashSet<string> _eqGDone = new HashSet<string>();
        readonly Dictionary<string, int> _eqFirst = new Dictionary<string, int>();
        /// <summary>
        /// Starts on the first entry of Rxs; EqRx is a class, so this field shares that instance
        /// and any edit made through it changes the table entry too.
        /// </summary>
        EqRx _rx = Rxs[0];
        /// <summary>
        /// Holds three floats, all zero until code sets them.
        /// </summary>
        float[] _n = new float[3];
        float _vol = 1f;
        /// <summary>
        /// _H and _hv both start at 3.2.
        /// </summary>
        float _H = 3.2f;
        float _hv = 3.2f;
        float _pVal = 50f;
        /// <summary>
        /// Value type: a copy read from a list or array is independent, so changed fields must be
        /// written back to the element.
        /// </summary>
        struct LA { public string e; public Vector3 p; public int pa; }

        /// <summary>
        /// Plain data for one reaction. None of the array fields are created here, so they stay
        /// null until an initializer supplies them.
        /// </summary>
        class EqRx
        {
            public string k, f, chip;
            public string[] sp, lab, col;
            public int[] nu;
            public float[] refN, n0;
            public float K0, Tb, Ts, P0;
            public bool exo, haze;
        }

        readonly List<EMol> _eqHave = new List<EMol>();
        readonly List<Pill> _actions = new List<Pill>();
        readonly List<TabCard> _tabCards = new List<TabCard>();
        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();

        // ---------------- actions + switching -----------------
        readonly GameObject[] _ctrlRoots = new GameObject[1], _panes = new GameObject[1];
        string _tipText = "";

        class Ball3 { public Transform root; public MeshRenderer body, glowR; public Transform glow; public float size; }

        struct SpecTable { public Dictionary<string, Sp> d; }

        /// <summary>
        /// e and ch cannot be reassigned after construction. The constructor stores the passed
        /// array itself, so its elements can still change, and ch is null if the caller passes
        /// null.
        /// </summary>
        class Nd
        {
            public readonly string e;
            public readonly Nd[] ch;

            public Nd(string e, Nd[] ch)
            {
                this.e = e;
                this.ch = ch;
            }
        }

        /// <summary>
        /// AddSpec sets only t, bent and pyr. A shape registered that way keeps poly false and
        /// parts and offs null.
        /// </summary>
        class Sp
        {
            public Nd t;
            public bool bent, pyr, poly;
            public Nd[] parts;
            public Vector3[] offs;
        }


        /// <summary>
        /// The atoms list is created with each Mol and cannot be replaced, only filled or cleared.
        /// </summary>
        class Mol
        {
            public Transform g;
            public string sp;
            public readonly List<MolAtom> atoms = new List<MolAtom>();
            public float rad, fy;
            public Vector3 home;
            public bool fall;
        }

        class MolAtom
        {
            public string e;
            public MeshRenderer r;
            public Color c;
        }

        class Fly
        {
            public MeshRenderer r;
            public TextMeshPro l;
            public Vector3 from, to;
            public Color c0, c1;
            public float s0, s1;
        }

        class Rx
        {
            /// <summary>
            /// lay defaults to "swap" when an initializer leaves it out.
            /// </summary>
            public string re, pr, lay = "swap", ppt = "";
            public Dictionary<string, Color> cre, cpr;
        }

        class Reactor
        {
            public Transform root;
            public Rx rx;
            /// <summary>
            /// t starts at -1, which Running reads as not started. Running is true only when t is
            /// zero or more and done is false: t = 0.4 with done false is running, while t = 0.4
            /// with done true is not.
            /// </summary>
            public float cx, t = -1f;
            public bool Running => t >= 0 && !done;
            public bool done, broke;
            /// <summary>
            /// Both molecule lists are created with the reactor and are readonly, so they are
            /// filled and emptied in place.
            /// </summary>
            public readonly List<Mol> re = new List<Mol>(), pr = new List<Mol>();
            public readonly List<Fly> fly = new List<Fly>();
            public Action onDone;
        }

        class Spark
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v;
            public float life, max, size, drag;
            public Color c;
        }

        class Piece
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v;
            public float life;
            public Color c;
            public Vector3 axis;
            public float spin, phase, sway, max;
            public Vector3 size;
            public bool spark;
            public Quaternion rot;
        }

        class Mote
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 home, amp;
            public float ph, sp, size, a;
            public Color c;
        }

        class Meter
        {
            public RectTransform fill;
            public Image fillImg;
            public TextMeshProUGUI value;
        }
        class Nucleon
        {
            public MeshRenderer r;
            public Vector3 home;
            public bool p, gone;
            public float ph, flash;
        }

        // One held molecule: model and current velocity.
        class EMol { public Mol m; public Vector3 v; }
        class Watch { public string d; public int pred; public float xi0, t; }

        struct Sample
        {
            public float rf, rb;
            public float[] n;
        }

        /// <summary>
        /// Stored by value in _lights. A List indexer returns a copy whose fields cannot be
        /// assigned, so an update must replace the whole element.
        /// </summary>
        struct StageLight
        {
            public Light light;
            public float local, strength;
        }

        class Ask
        {
            public RectTransform card;
            public TextMeshProUGUI eyebrow, q;
            public List<Pill> opts;
        }

        class Vessel
        {
            public Transform g;
            public MeshRenderer liquid, top;
            public float r, h;
        }
        class Flame
        {
            public Transform root, outer, core;
            public MeshRenderer ro, rc;
            public float on, target, size;
        }

        class Thermo
        {
            public Transform g, merc;
            public TextMeshPro label;
            /// <summary>
            /// The thermometer value starts at 25 until code sets it.
            /// </summary>
            public float value = 25f;
        }
        class Pill
        {
            public Button button;
            public Image fill, stroke;
            public TextMeshProUGUI label;
            public CanvasGroup group;
            public int style;
        }
        class TabCard
        {
            public Image bg, stroke, glow, tagBg;
            public TextMeshProUGUI title, tag, sub, chevron;
        }
        class PauseButton
        {
            public Image icon;
            public TextMeshProUGUI label;
        }
        class SwitchRow
        {
            public Image track;
            public RectTransform knob;
            public TextMeshProUGUI state;
        }
        class Stepper
        {
            public TextMeshProUGUI value;
            public Pill minus, plus;
        }

        class GuideRow
        {
            public GameObject go;
            public Image bg, badge;
            public TextMeshProUGUI num, text;
        }

        class Notation
        {
            public TextMeshProUGUI a, z, sym;
        }
        class Fact
        {
            public TextMeshProUGUI value;
        }

        // ---------------- inspector -----------------
        [Header("Stage")]
        [Range(0.3f, 2f)] public float stageScale = 1f;
        public Vector3 stageOffset = Vector3.zero;
        public bool showStars = true, showBackdrop = true;
        public bool addStageLights = true;
        [Range(0f, 4f)] public float lightIntensity = 1f;
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Range(0.05f, 1.5f)] public float spinSpeed = 0.3f;
        [Tooltip("Camera always turns and zooms around this section's Target")]
        public bool orbitAroundTarget = true;

        [Tooltip("How fast the reaction runs")]
        [Range(0.25f, 3f)] public float simulationSpeed = 1f;

        [Tooltip("Size of each molecule inside the vessel")]
        [Range(0.4f, 1.2f)] public float moleculeScale = 0.72f;

        /// <summary>
        /// The inspector slider spans 10 to 60, and the default sits at the upper bound.
        /// </summary>
        [Tooltip("Most molecules of one kind shown inside the vessel")]
        [Range(10, 60)] public int maxMolecules = 60;

        [Tooltip("How fast molecules fly around")]
        [Range(0.2f, 3f)] public float moleculeSpeed = 1.1f;

        public bool showGoldenAtom = true, showReactionFlashes = true;

        [Tooltip("Brown colour of NO2 gas")]
        public Color no2Haze = new Color(0.6f, 0.2f, 0.07f, 1f);
        [Range(0f, 1f)] public float hazeStrength = 0.75f;

        [Header("Challenge")]
        [Range(10, 90)] public float challengeYield = 50f;
        [Range(1, 20)] public float challengeSeconds = 5f;
        [Header("Background")]
        public Color backgroundTop = new Color(0.16f, 0.13f, 0.38f, 1f);
        public Color backgroundBottom = new Color(0.01f, 0.012f, 0.05f, 1f);
        [Range(0f, 1.5f)] public float starBrightness = 0.45f;

        [Header("Result")]
        [Range(1, 15)] public float resultSeconds = 5f;

        [Header("Screen")]
        public float panelTop = 128f;
        public float panelBottom = 128f, panelSide = 24f, panelGap = 16f;
        public float leftPanelWidth = 360f, rightPanelWidth = 400f;
        public float bottomReserve = 210f, topReserve = 120f;
        public int canvasSortingOrder = 5;
        /// <summary>
        /// _fit starts at 1 and _face at the identity rotation, both neutral values before any
        /// update.
        /// </summary>
        float _fit = 1f;
        Quaternion _face = Quaternion.identity;
        /// <summary>
        /// Both half-extents start at 3.4.
        /// </summary>
        float _hw = 3.4f, _hh = 3.4f;

        /// <summary>
        /// Writes through the dictionary indexer, so a second call with the same key replaces the
        /// earlier Sp instead of throwing as Add would. The table's d must already be non-null, or
        /// the write throws a NullReferenceException. When the optional flags are omitted, bent and
        /// pyr are false.
        /// </summary>
        static void AddSpec(string k, Nd t, [Optional, DefaultParameterValue(false)] bool bent, [Optional, DefaultParameterValue(false)] bool pyr, ref SpecTable a) { a.d[k] = new Sp { t = t, bent = bent, pyr = pyr }; }
    }
}
