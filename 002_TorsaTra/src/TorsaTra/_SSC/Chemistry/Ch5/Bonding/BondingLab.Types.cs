/*
 * Holds the inspector settings and private runtime state for a partial MonoBehaviour. Alongside
 * them are nested holder classes and structs for effects, the 3D stage, UI widgets and per-section
 * data. Each section (ionic, covalent, metallic, properties, lab) keeps its own lists,
 * dictionaries and marker fields here, while the methods that fill and read them sit in other
 * parts of the class. Two helpers close the file: MarkMulti sets the look of a row of multi-choice
 * pills, and Tick and Q build TextMeshPro rich-text strings for result rows.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch5.Bonding
{
    public partial class BondingLab : MonoBehaviour
    {
        [Header("Stage")]
        [Range(0.3f, 2f)] public float stageScale = 1f;
        public Vector3 stageOffset = Vector3.zero;
        public bool showStars = true;
        public bool showBackdrop = true;
        public bool addStageLights = true;
        [Range(0f, 4f)] public float lightIntensity = 1f;
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Range(0.05f, 1.5f)] public float spinSpeed = 0.25f;
        /// <summary>
        /// The tooltip text appears in the Unity inspector when hovering over orbitAroundTarget. It
        /// has no effect at runtime.
        /// </summary>
        [Tooltip("Camera always turns and zooms around this section's Target")]
        public bool orbitAroundTarget = true;
        [Header("Background")]
        public Color backgroundTop = new Color(0.16f, 0.22f, 0.40f);
        public Color backgroundBottom = new Color(0.02f, 0.04f, 0.09f);
        [Range(0f, 1.5f)] public float starBrightness = 0.35f;
        [Header("Result")]
        [Range(1f, 15f)] public float resultSeconds = 5f;
        // ── screen layout ──────────────────────────────────────────────────
        [Header("Screen")]
        public float panelTop = 128f;
        public float panelBottom = 128f;
        public float panelSide = 24f;
        public float panelGap = 16f;
        public float leftPanelWidth = 360f;
        public float rightPanelWidth = 400f;
        public float bottomReserve = 210f;
        public float topReserve = 120f;
        public int canvasSortingOrder = 5;
        /// <summary>
        /// _fit starts at 1 rather than 0, so it is a neutral factor until code elsewhere sets it.
        /// </summary>
        float _fit = 1f;
        Quaternion _face = Quaternion.identity;
        float _cvEvalT = -1;
        /// <summary>
        /// readonly fixes only the reference: the dictionary is built once with the component, and
        /// its contents can still be added to and cleared.
        /// </summary>
        readonly Dictionary<string, int> _cvFound = new Dictionary<string, int>();
        readonly List<List<TMPro.TextMeshProUGUI>> _cvRows = new List<List<TMPro.TextMeshProUGUI>>();
        /// <summary>
        /// Spark is a class, so each entry in _sparks is a shared reference. Changing a field on an
        /// element taken from the list updates it in place, without writing it back.
        /// </summary>
        class Spark
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v;
            public float life, max, size, drag;
            public Color c;
        }
        /// <summary>
        /// Piece carries both motion data (velocity, spin axis and rate, sway) and a spark flag, so
        /// a single _confetti list can hold two kinds of pieces.
        /// </summary>
        class Piece
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v, axis;
            public Quaternion rot;
            public Color c;
            public float life, spin, phase, sway, max;
            public Vector3 size;
            public bool spark;
        }
        // Gravity / terminal speed / flutter for the confetti shower.
        float _cfGravity = 5f;
        float _cfTerminal = 1.1f;
        float _cfFlutter = 0.6f;
        /// <summary>
        /// The effect lists are readonly and created when the field is initialised, so they are
        /// never null, even before any effect has spawned.
        /// </summary>
        readonly List<Spark> _sparks = new List<Spark>();
        readonly List<Piece> _confetti = new List<Piece>();
        readonly List<Mote> _motes = new List<Mote>();
        readonly List<GuideRow> _gRows = new List<GuideRow>();
        readonly List<Pill> _gOn = new List<Pill>();
        readonly List<RectTransform> _gTargets = new List<RectTransform>();
        readonly Dictionary<RectTransform, Image> _gHalos = new Dictionary<RectTransform, Image>();
        /// <summary>
        /// _gSteps starts as an empty array, not null, so Length and foreach work before the guide
        /// steps are assigned.
        /// </summary>
        string[] _gSteps = new string[0];
        readonly HashSet<string> _gDone = new HashSet<string>();
        // ── Ionic ───────────────────────────────────────────────────────────
        readonly List<IAtom> _ioNons = new List<IAtom>();
        readonly List<IProj> _ioProj = new List<IProj>();
        readonly List<LatIon> _ioIons = new List<LatIon>();
        readonly Dictionary<string, int> _ioPicked = new Dictionary<string, int>();
        int _ioSel = -1;
        float _ioDoneT = -1f;
        readonly List<string> _ioEq = new List<string>();
        /// <summary>
        /// With no using System, Object here resolves to UnityEngine.Object. This list can
        /// therefore hold assets, components and GameObjects alike.
        /// </summary>
        readonly List<Object> _owned = new List<Object>();
        readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        readonly List<Transform> _billboards = new List<Transform>();
        readonly List<StageLight> _lights = new List<StageLight>();
        /// <summary>
        /// A list of pairs, not a dictionary keyed by Component, so the same component can appear
        /// more than once, and entries keep the order they were added.
        /// </summary>
        readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        // ── Metallic ────────────────────────────────────────────────────────────
        class Kernel
        {
            /// <summary>
            /// Kernel keeps a renderer with a rest position (home), an int i and a float ph. These
            /// are plain public fields with no validation.
            /// </summary>
            public MeshRenderer m;
            public Vector3 home;
            public int i;
            public float ph;
        }
        /// <summary>
        /// Drift is shared by four lists (_mtE, _mtMK, _mtII, _mtHE). Each holds the same
        /// transform, v and p shape for a different group.
        /// </summary>
        class Drift
        {
            public Transform m;
            public Vector3 v, p;
        }
        readonly List<Kernel> _mtK = new List<Kernel>();
        readonly List<Drift> _mtE = new List<Drift>();
        readonly List<Drift> _mtMK = new List<Drift>();
        readonly List<Drift> _mtII = new List<Drift>();
        readonly List<Drift> _mtHE = new List<Drift>();
        /// <summary>
        /// Fixed length of seven with every element starting at 0. An index outside 0–6 throws
        /// IndexOutOfRangeException.
        /// </summary>
        readonly float[] _mtTc = new float[7];
        int _mtPick = -1;
        float _mtHitT = -1f;
        readonly HashSet<string> _mtChk = new HashSet<string>();
        float _mtBatMark = -1f;
        // ── Properties ──────────────────────────────────────────────────
        class Grain
        {
            public Transform m;
            public Vector3 home, liq, gas;
            public float ph;
        }
        readonly List<Grain> _prSalt = new List<Grain>();
        readonly List<Grain> _prNaph = new List<Grain>();
        int _prLastIons = -1;
        float _prT = 20f;
        float _prSwT = -1f, _prSolT = -1f;
        /// <summary>
        /// The three flags, the three HashSets in _prChosen and the three slots in _prBodies all
        /// have length 3. Code that indexes one with a value from another stays in range only for
        /// indexes 0–2.
        /// </summary>
        readonly bool[] _prDone = { false, false, false };
        int _prPick = -1;
        /// <summary>
        /// Each slot gets its own HashSet instance, so a choice recorded for one index does not
        /// show up in the others.
        /// </summary>
        readonly HashSet<int>[] _prChosen =
        {
            new HashSet<int>(), new HashSet<int>(), new HashSet<int>()
        };
        readonly HashSet<string> _prEv = new HashSet<string>();
        readonly Dictionary<string, string> _prRes = new Dictionary<string, string>();
        /// <summary>
        /// Array slots start as null until code assigns a GameObject. Readers should null-check a
        /// slot before using it.
        /// </summary>
        readonly GameObject[] _prBodies = new GameObject[3];
        readonly List<List<TMPro.TextMeshProUGUI>> _prRows = new List<List<TMPro.TextMeshProUGUI>>();
        readonly HashSet<int> _prSolDone = new HashSet<int>();
        readonly HashSet<int> _prCondDone = new HashSet<int>();
        readonly List<Pill> _actions = new List<Pill>();
        readonly List<TabCard> _tabCards = new List<TabCard>();
        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        /// <summary>
        /// Both five-slot arrays start with null entries. Unity's overloaded null check also treats
        /// a destroyed GameObject as null.
        /// </summary>
        readonly GameObject[] _ctrlRoots = new GameObject[5];
        readonly GameObject[] _panes = new GameObject[5];
        string _tipText = "";
        // ── Lab ─────────────────────────────────────────────────────────────
        int _lbDis = -1;
        int _lbBulb = -1;
        int _lbCPick = -1;
        float _lbSwT = -1f;
        bool _lbSalt = true;
        /// <summary>
        /// Each LabRec value is a class instance, so updating a record fetched from _lbR changes
        /// the stored record directly.
        /// </summary>
        readonly Dictionary<string, LabRec> _lbR = new Dictionary<string, LabRec>();
        readonly List<Crystal> _lbCR = new List<Crystal>();
        readonly HashSet<string> _lbEv = new HashSet<string>();
        readonly List<List<TMPro.TextMeshProUGUI>> _lbRows = new List<List<TMPro.TextMeshProUGUI>>();
        class Nucleon
        {
            public MeshRenderer r;
            public Vector3 home;
            public bool p, gone;
            public float ph, flash;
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
        // ── guide panel rows ──
        class GuideRow
        {
            public GameObject go;
            public Image bg, badge;
            public TextMeshProUGUI num, text;
        }
        class IAtom
        {
            /// <summary>
            /// z, need and got are ints that default to 0. The lists below are readonly and created
            /// inline, so every new IAtom starts with empty, non-null lists.
            /// </summary>
            public int z, need, got;
            public bool metal;
            public Transform g;
            public Vector3 tgt;
            public TextMeshPro ql;
            public MeshRenderer au;
            public readonly List<int> ek = new List<int>();
            public readonly List<Color> ec = new List<Color>();
            public readonly List<Ball3> eb = new List<Ball3>();
            public readonly List<GameObject> rings = new List<GameObject>();
        }
        class IProj
        {
            public Ball3 b;
            public Vector3 from;
            public IAtom tg;
            public float t;
        }
        class LatIon
        {
            public MeshRenderer m;
            public Transform glow;
            public Vector3 home;
            public bool cat, inner;
            public float d, r;
        }
        // ── Covalent ────────────────────────────────────────────────────────
        class CAtom
        {
            public string e;
            public Transform g;
            public readonly List<Ball3> E = new List<Ball3>();
            public Color col;
            public readonly List<Vector3> et = new List<Vector3>();
            public Vector3 tgt;
            public TextMeshPro cnt;
        }
        class Ball3
        {
            public Transform root;
            public MeshRenderer body;
            public Transform glow;
            public MeshRenderer glowR;
            public float size;
        }
        class Kind
        {
            public string k, n, f;
            public bool ionic, dis, flt, tinted;
            public Color cat, an, col, tint;
        }
        class RadModel
        {
            public Transform root;
            public MeshRenderer aura;
            public Transform glow;
            public readonly List<Transform> atoms = new List<Transform>();
            public readonly List<Transform> bonds = new List<Transform>();
            public readonly List<Vector3> home = new List<Vector3>();
            public float ext;
        }
        class BPart
        {
            public Transform m;
            public int ion;
            public bool free;
            public Vector3 v;
            public BLump lp;
        }
        class BLump
        {
            public Transform L;
            public Kind kind;
            public int phase;
            public float tNext;
            public float floatY;
        }
        class Beaker
        {
            /// <summary>
            /// A new Beaker starts with wet true and level 1. The lp and rp arrays stay null until
            /// assigned.
            /// </summary>
            public Transform g, el, wmRoot;
            public MeshRenderer water, bulb, bulbGlow;
            public readonly List<Transform> wm = new List<Transform>();
            public readonly List<BPart> parts = new List<BPart>();
            public readonly List<BLump> lumps = new List<BLump>();
            public bool wet = true;
            public float level = 1f;
            public readonly List<Ball3> dots = new List<Ball3>();
            public readonly List<float> du = new List<float>();
            public Vector3[] lp, rp;
            public bool on;
            public Kind kind;
            public float glowV;
        }
        /// <summary>
        /// Pill bundles the button, its fill and stroke images, label and CanvasGroup. MarkMulti
        /// uses the fill and group fields, so both must be set before a revealed pass.
        /// </summary>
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
        // ── switch & stepper widgets ────────────────────────────────────────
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
        class Notation
        {
            public TextMeshProUGUI a;
            public TextMeshProUGUI z;
            public TextMeshProUGUI sym;
        }
        // ── panel facts ─────────────────────────────────────────────────────
        class Fact
        {
            public TextMeshProUGUI value;
        }
        class Crystal
        {
            public Transform m;
            public float s0, y, max, el;
        }
        class LabRec
        {
            public bool ans, ok;
            /// <summary>
            /// dis and bulb start at -1 instead of the int default of 0, so a new LabRec does not
            /// hold index 0.
            /// </summary>
            public int dis = -1, bulb = -1;
        }
        /// <summary>
        /// CovMol, IonPair and StageLight are structs. Reading one from a List indexer returns a
        /// copy, so a changed field has to be written back to the list to last.
        /// </summary>
        struct CovMol
        {
            public string k, a, b, f, line;
            public int ans;
        }
        struct IonPair
        {
            public string k, f, nm;
            public int m, give;
            public int[] n;
            public float rc, ra;
        }
        /// <summary>
        /// A StageLight pairs a Light with two floats, local and strength. Because it is a struct,
        /// changes made inside a foreach over _lights are not saved.
        /// </summary>
        struct StageLight
        {
            public Light light;
            public float local;
            public float strength;
        }
        /// <summary>
        /// For each pill i, chosen decides the selected look only while the answer is hidden. Every
        /// pill is re-enabled, but its button is made non-interactive once revealed. On reveal, an
        /// index in right gets one fill colour, a chosen index not in right gets another, and the
        /// rest fade to alpha 0.4. Example: four pills, right = {1}, chosen = {1, 2}, revealed
        /// gives pill 1 the first colour, pill 2 the second, and pills 0 and 3 faded.
        /// </summary>
        void MarkMulti(List<Pill> pills, HashSet<int> chosen, bool revealed, ICollection<int> right)
        {
            // Only pills is null-checked. chosen must be non-null for any non-empty list, and
            // right is read only when revealed is true.
            if (pills == null) return;
            for (int i = 0; i < pills.Count; i++)
            {
                bool c = chosen.Contains(i);
                SetPillOn(pills[i], c && !revealed);
                SetPillDisabled(pills[i], false);
                // Unity's bool conversion on the button skips pills whose button is missing or
                // destroyed.
                if (pills[i].button) pills[i].button.interactable = !revealed;
                if (revealed)
                {
                    // right is checked before c, so a pill that was both chosen and correct gets
                    // the first colour.
                    if (right.Contains(i)) pills[i].fill.color = Hex("2f9e44");
                    else if (c) pills[i].fill.color = Hex("6b2027");
                    else pills[i].group.alpha = 0.4f;
                }
            }
        }
        // result rows: strict ঠিক/ভুল verdict and a muted question line.
        static string Tick(bool ok) { return ok ? "<color=#8CE99A><b>ঠিক</b></color>" : "<color=#FF8A80><b>ভুল</b></color>"; }
        /// <summary>
        /// s is inserted without escaping, so any rich-text tags it contains are parsed by
        /// TextMeshPro inside the colour span.
        /// </summary>
        static string Q(string s) { return "<color=#A7B4D6>" + s + "</color>"; }
        /// <summary>
        /// Each pair links a TextMeshPro label to a Transform. Being a list, it allows repeated
        /// labels and keeps insertion order.
        /// </summary>
        readonly List<KeyValuePair<TextMeshPro, Transform>> _letters = new List<KeyValuePair<TextMeshPro, Transform>>();
    }
}
