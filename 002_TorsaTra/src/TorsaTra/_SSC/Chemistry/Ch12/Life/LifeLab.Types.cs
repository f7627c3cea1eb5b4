/*
 * Holds the shared constants, small helper types and per-topic state fields that the other parts
 * of the LifeLab MonoBehaviour read and write. Colours are built once from hex strings through
 * Hex, and fixed direction tables supply bond geometry for molecule models. The helper classes are
 * mostly plain holders of scene references. TubeKit, BeakerKit and ThermoKit also turn a fill
 * fraction or a temperature into a scale and position for a child transform. The public fields
 * with Range, Header and Tooltip attributes set the stage, background and screen layout from the
 * Inspector.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch12.Life
{
    public partial class LifeLab : MonoBehaviour
    {
        static readonly Color CPink   = Hex("f06aa8");
        static readonly Color CPos    = Hex("4dabf7");
        static readonly Color CNeg    = Hex("ff6b6b");
        static readonly Color CLeaf   = Hex("8ce99a");
        static readonly Color CLabel  = Hex("ffd6e2");
        /// <summary>
        /// Four unit vectors whose pairwise dot products are all -1/3, the tetrahedral angle of
        /// about 109.5°. For example, (1,1,1)·(-1,-1,1) = -1, divided by 3 after normalising.
        /// </summary>
        static readonly Vector3[] T4  = { new Vector3(1, 1, 1).normalized, new Vector3(-1, -1, 1).normalized, new Vector3(-1, 1, -1).normalized, new Vector3(1, -1, -1).normalized };
        /// <summary>
        /// Three unit vectors 120° apart in the XY plane; 0.866 is sin 60°, so each vector has
        /// length 1.
        /// </summary>
        static readonly Vector3[] PL3 = { new Vector3(1, 0, 0), new Vector3(-0.5f, 0.866f, 0), new Vector3(-0.5f, -0.866f, 0) };
        /// <summary>
        /// Three vectors share y = -0.33, so they lean below the horizontal while their x/z parts
        /// sit 120° apart, giving a pyramid shape. Each has length of about 0.996, close to but not
        /// exactly 1.
        /// </summary>
        static readonly Vector3[] PYR = new Vector3[] { new Vector3(0.94f, -0.33f, 0f), new Vector3(-0.47f, -0.33f, 0.82f), new Vector3(-0.47f, -0.33f, -0.82f) };
        static readonly Color CRight  = Hex("2f9e44");
        static readonly Color CWrong  = Hex("3a1c1c");
        static readonly Color CGlassTint = Hex("cfe6ff", 0.16f);
        static readonly Color CWater  = Hex("4dabf7", 0.42f);
        static readonly Vector3 ClOilAt = new Vector3(0f, -0.95f, 0f);
        static readonly string[] ConfettiCols = { "f06aa8", "ffd43b", "51cf66", "4dabf7", "ff922b" };

        /// <summary>
        /// Holds a tube's transforms and renderers plus its radius and height, which Level uses to
        /// size the liquid.
        /// </summary>
        class TubeKit { public Transform root, liquid, layer; public MeshRenderer liquidR, layerR, glass; public float radius, height;
            /// <summary>
            /// Level clamps f to 0..1 and maps it to a liquid height of up to 90% of height. The
            /// 0.001 floor keeps the scale from reaching zero. It returns at once if liquid is
            /// missing or destroyed.
            /// </summary>
            public void Level(float f) { if (!liquid) return; f = Mathf.Clamp01(f); float L = Mathf.Max(0.001f, height * 0.9f * f);
                // The column is centred at L/2 above a base at 0.6×radius, so its bottom stays
                // fixed as it grows. With height 2 and f 0.5, L = 0.9 and the centre is at 0.6r +
                // 0.45. The liquid is hidden at fill 0.003 or below.
                liquid.localScale = new Vector3(radius * 1.8f, L, radius * 1.8f); liquid.localPosition = new Vector3(0f, radius * 0.6f + L * 0.5f, 0f); liquid.gameObject.SetActive(f > 0.003f); } }
        class Bubble { public Transform t; public float k, speed, phase, size; public Vector3 origin; }

        class RadModel {
            public Transform root, glow;
            public MeshRenderer aura;
            public List<Transform> atoms = new List<Transform>();
            public List<Transform> bonds = new List<Transform>();
            public List<Vector3> home = new List<Vector3>();
            public float ext;
        }
        struct SAtom { public string el; public Vector3 p; }
        struct SBond { public int a, b, order; }
        static readonly Color CProton = Hex("e8365a"), CNeutron = Hex("aab3c5");
        static readonly Color CAlpha = Hex("ff9f43"), CBeta = Hex("4dabf7"), CGamma = Hex("8ce99a");
        static readonly Color CHalo  = Hex("ff9f1a");
        /// <summary>
        /// Quiz card state: picked is -1 until a pill is chosen, index points into list, and
        /// onAnswer receives an int and a bool.
        /// </summary>
        class Ask {
            public RectTransform card; public Pill next;
            public TextMeshProUGUI q, msg, count;
            public List<Pill> pills = new List<Pill>();
            public int picked = -1; public LifeContent.Quiz[] list; public int index, solved;
            public bool revealed; public System.Action<int, bool> onAnswer; public string key;
        }
        readonly List<Ask> _asks = new List<Ask>();

        readonly List<MeshRenderer> _agLeaves = new List<MeshRenderer>();
        readonly List<Transform> _agGrains = new List<Transform>();
        int _agLast = -1;
        float _agDrop = -1f;

        /// <summary>
        /// Three scene slots, the same length as _blDone, so both can be indexed by the same 0..2
        /// value.
        /// </summary>
        readonly Transform[] _blScene = new Transform[3];
        readonly List<MeshRenderer> _blDirt = new List<MeshRenderer>();
        readonly List<Transform> _blGerms = new List<Transform>();
        readonly List<Transform> _blOxy = new List<Transform>(), _blDrops = new List<Transform>();
        float _blT = -1f;
        readonly bool[] _blDone = new bool[3];

        /// <summary>
        /// Like TubeKit.Level, but it fills up to 92% of height, starts the base 0.02 above the
        /// root, and is 1.9×radius wide. It scales the liquid through the renderer's transform and
        /// hides it at fill 0.002 or below.
        /// </summary>
        class BeakerKit { public Transform root; public MeshRenderer glass, liquid; public float radius, height;
            public void Level(float f) { if (!liquid) return; f = Mathf.Clamp01(f); float L = Mathf.Max(0.001f, height * 0.92f * f);
                liquid.transform.localScale = new Vector3(radius * 1.9f, L, radius * 1.9f);
                liquid.transform.localPosition = new Vector3(0f, L * 0.5f + 0.02f, 0f); liquid.gameObject.SetActive(f > 0.002f); } }
        /// <summary>
        /// Set maps celsius into min..max with InverseLerp, which clamps, so readings outside the
        /// range pin the column at its ends. Unity returns 0 when min equals max.
        /// </summary>
        class ThermoKit { public Transform root, column; public MeshRenderer columnR; public TextMeshPro label; public float length, min, max;
            public void Set(float celsius) { if (!column) return; float f = Mathf.InverseLerp(min, max, celsius);
                // The column spans 8% to 98% of length, so it stays visible even at min. With min
                // 0, max 100 and 50 °C, f is 0.5 and L is 0.53×length.
                float L = Mathf.Max(0.01f, length * (0.08f + 0.9f * f));
                column.localScale = new Vector3(0.05f, L, 0.05f); column.localPosition = new Vector3(0f, L * 0.5f, 0f); } }
        class BurnerKit { public Transform root, flame, glow; public MeshRenderer flameR; public float power; }
        class Surf { public Transform t; public Vector3 p, home; public float ph; }
        readonly List<Surf> _clMol = new List<Surf>();
        readonly List<Transform> _clScum = new List<Transform>();

        class Spark { public Transform t; public MeshRenderer r; public Vector3 v; public float life, max, size, drag; public Color c; }
        readonly List<Spark> _sparks = new List<Spark>();

        class Piece { public Transform t; public MeshRenderer r; public Vector3 v; public float life; public Color c;
            public Vector3 axis; public float spin, phase, sway, max; public Vector3 size; public bool spark; public Quaternion rot; }
        readonly List<Piece> _confetti = new List<Piece>();
        /// <summary>
        /// These are not readonly, so confetti fall and flutter can be changed while running.
        /// </summary>
        float _cfGravity = 5.0f, _cfTerminal = 1.1f, _cfFlutter = 0.6f;

        readonly Dictionary<RectTransform, Canvas> _gFront = new Dictionary<RectTransform, Canvas>();
        readonly HashSet<string> _gDone = new HashSet<string>();
        readonly List<Pill> _gOn = new List<Pill>();
        readonly List<RectTransform> _gTargets = new List<RectTransform>();
        readonly Dictionary<RectTransform, UnityEngine.UI.Image> _gHalos = new Dictionary<RectTransform, UnityEngine.UI.Image>();
        /// <summary>
        /// Each is sized to four, the count that RectTransform.GetWorldCorners needs.
        /// </summary>
        readonly Vector3[] _gc1 = new Vector3[4], _gc2 = new Vector3[4];

        class Mote { public Transform t; public MeshRenderer r; public Vector3 home, amp; public float ph, sp, size, a; public Color c; }
        readonly List<Mote> _motes = new List<Mote>();

        class Ball3 { public Transform root, glow; public MeshRenderer body, glowR; public float size; }

        readonly List<Object> _owned = new List<Object>();
        readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        /// <summary>
        /// Range only limits the Inspector slider; assigning a value from code is not clamped.
        /// </summary>
        [Header("Stage")]
        [Range(0.3f, 2f)] public float stageScale = 1f;
        [Range(0f, 80f)] public float viewTilt = 12f;
        public Vector3 stageOffset = Vector3.zero;
        public bool showStars = true, showBackdrop = true, addStageLights = true;
        [Range(0f, 4f)] public float lightIntensity = 1f;
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Range(0.05f, 1.5f)] public float spinSpeed = 0.25f;
        [Tooltip("Camera always turns and zooms around this section's Target")]
        public bool orbitAroundTarget = true;

        [Tooltip("Measure the model and frame it automatically (Chapters 10-12).")]
        public bool autoFit = true;
        [Tooltip("Extra room around the measured model, as a fraction of its size.")]
        public float autoMargin = 0.08f;
        float _autoAt = -1f;
        float _autoPoll = -1f;

        [Header("Background")]
        public Color backgroundTop = new Color(0.16f, 0.22f, 0.40f, 1f);
        public Color backgroundBottom = new Color(0.02f, 0.04f, 0.09f, 1f);
        [Range(0f, 1.5f)] public float starBrightness = 0.35f;

        [Header("Screen")]
        public float panelTop = 128f;
        public float panelBottom = 128f;
        public float panelSide = 24f;
        public float panelGap = 16f;
        public float leftPanelWidth = 360f;
        public float rightPanelWidth = 400f;
        public float bottomReserve = 170f;
        public float topReserve = 130f;
        public int canvasSortingOrder = 5;

        float _fit = 1f;
        Quaternion _face = Quaternion.identity;

        struct StageLight { public Light light; public float local, strength; }
        readonly List<StageLight> _lights = new List<StageLight>();

        /// <summary>
        /// Property IDs are looked up once. _BaseColor is the colour on URP/HDRP Lit and _Color on
        /// legacy built-in shaders, so a colour can be set on either family.
        /// </summary>
        static readonly int ColorId = Shader.PropertyToID("_BaseColor");
        static readonly int LegacyColorId = Shader.PropertyToID("_Color");
        static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");

        static readonly Color CCard = Hex("1c1a26"), CInk = Hex("ece8f4"), CMuted = Hex("a7b4d6");
        static readonly Color CLine = Hex("2e2a3c"), CAccent = Hex("f06aa8"), CAccentSoft = Hex("3a1f30");
        static readonly Color CStage = Hex("0d1b3e", 0.96f), CStageInk = Hex("dbe4ff");
        static readonly Color CGood = Hex("5fd394"), CBad = Hex("ff8a80");
        static readonly Color CInfoCard = Hex("15285a"), CPanelCard = Hex("132554");
        static readonly Color CTeal = Hex("20c997"), CYellow = Hex("ffd43b"), CRim = Hex("7fa6ff", 0.24f);
        static readonly Color CDrop = new Color(0.01f, 0.02f, 0.07f, 0.6f);
        static readonly Color CardIdle = Hex("17295a"), CardActive = Hex("3a1a52");
        static readonly Color CPause = Hex("1c3474");
        /// <summary>
        /// LCol and LSoft both hold four entries, a bright colour and a dark colour in matching
        /// order.
        /// </summary>
        static readonly Color[] LCol = { Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc") };
        static readonly Color[] LSoft = { Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350") };
        static readonly Color CElectron = Hex("4dabf7");
        static readonly Color CIsoA = Hex("4dabf7"), CIsoB = Hex("ff922b");
        static readonly Color COrange = Hex("ffa94d");

        class TabCard
        {
            public Image bg, stroke, glow, tagBg;
            public TextMeshProUGUI title, tag, sub, chevron;
        }

        class Pill
        {
            public Button button;
            public Image fill, stroke;
            public TextMeshProUGUI label;
            public CanvasGroup group;
            public int style;
        }

        class PauseButton
        {
            public Image icon;
            public TextMeshProUGUI label;
        }

        /// <summary>
        /// Bundles one topic's callbacks: building the stage, filling control and info panels under
        /// a Transform, resetting, per-frame update with two floats, click handling with a Vector2,
        /// and clearing. Extent defaults to 3.8 × 3.2.
        /// </summary>
        class Topic
        {
            public System.Action stage;
            public System.Action<Transform> controls;
            public System.Action<Transform> info;
            public System.Action reset;
            public System.Action<float, float> update;
            public System.Func<string> badge;
            public System.Func<TextMeshPro> title;
            public System.Func<TextMeshPro> tag;
            public System.Action guide;
            public System.Action<Vector2> click;
            public System.Action clear;
            public float tilt;
            public Vector2 extent = new Vector2(3.8f, 3.2f);
            public Color mote = new Color(0.65f, 0.85f, 1f);
        }

        readonly List<Transform> _bkCrystals = new List<Transform>();
        readonly Transform[] _bkBatter = new Transform[3];
        readonly List<Bubble>[] _bkGas = new List<Bubble>[3];
        float _bkT = -1f;

        // --- food preservation ---
        readonly List<Transform> _fpMold = new List<Transform>();
        readonly List<MeshRenderer> _fpMango = new List<MeshRenderer>();
        readonly List<Transform> _fpBottles = new List<Transform>();
        readonly List<Transform> _fpRings = new List<Transform>();
        /// <summary>
        /// Six integer state slots, all starting at 0.
        /// </summary>
        readonly int[] _fpState = new int[6];

        readonly List<Transform> _spCurds = new List<Transform>();
        float _spPhT = -1f;

        readonly List<TabCard> _tabCards = new List<TabCard>();
        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        /// <summary>
        /// One slot per tab, sized by TabCount, matching _panes.
        /// </summary>
        readonly GameObject[] _ctrlRoots = new GameObject[TabCount];
        readonly GameObject[] _panes = new GameObject[TabCount];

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
            public TextMeshProUGUI a, z, sym;
        }

        class Fact
        {
            public TextMeshProUGUI value;
        }

        /// <summary>
        /// Per-particle state: home is its rest position, and p, gone, ph and flash are flags and
        /// timers read by the nucleus code.
        /// </summary>
        class Nucleon
        {
            public MeshRenderer r;
            public Vector3 home;
            public bool p, gone;
            public float ph;
            public float flash;
        }

        static readonly Color CGold = Hex("ffd43b");

        readonly List<Transform> _billboards = new List<Transform>();
        /// <summary>
        /// Pairs each 3D label with a Transform.
        /// </summary>
        readonly List<KeyValuePair<TextMeshPro, Transform>> _letters = new List<KeyValuePair<TextMeshPro, Transform>>();
        /// <summary>
        /// Pairs each UI component with a float width.
        /// </summary>
        readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();
    }
}
