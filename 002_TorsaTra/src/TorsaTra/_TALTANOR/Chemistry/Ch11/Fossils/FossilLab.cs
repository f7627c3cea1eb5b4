/*
 * Declares the inspector settings, the fixed colour palette, the direction tables and the per-tab
 * runtime state of a Unity MonoBehaviour, along with the small holder classes and structs that the
 * state is stored in. Colours are built once as static readonly values through Hex, and shader
 * property names are turned into integer IDs once. The arrays of control roots and panes are sized
 * by TabCount, giving one slot per tab index. Behaviour appears only in the holders: TubeKit and
 * BeakerKit size and place a liquid column from a fill fraction, and ThermoKit maps a temperature
 * onto a column length.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils {
    /// <summary>
    /// Chapter 11 (FOSSILS) - ONE simulator. Every concept of the unit is its own tab;
    /// the student moves between them without restarting.
    /// </summary>
    public partial class FossilLab : MonoBehaviour {
        /// <summary>
        /// The two background colours run from a lighter blue at the top to a near-black at the
        /// bottom. The Range attribute on starBrightness limits the inspector slider to 0 to 1.5,
        /// but code can still assign values outside that range.
        /// </summary>
        [Header("Background")] public Color backgroundTop = new Color(0.16f, 0.22f, 0.4f, 1f);
        public Color backgroundBottom = new Color(0.02f, 0.04f, 0.09f, 1f);
        [Range(0f, 1.5f)] public float starBrightness = 0.35f;

        [Header("Screen")] public float panelTop = 128f;
        public float panelBottom = 128f;
        public float panelSide = 24f, panelGap = 16f;
        public float leftPanelWidth = 360f, rightPanelWidth = 400f;
        public float bottomReserve = 170f;
        public float topReserve = 130f;
        public int canvasSortingOrder = 5;

        /// <summary>
        /// _fit starts at 1. _letters pairs a world-space TextMeshPro label with a Transform as
        /// key/value entries in a list rather than a dictionary, so the same label can appear more
        /// than once and the order of insertion is kept.
        /// </summary>
        float _fit = 1f;
        readonly List<KeyValuePair<TextMeshPro, Transform>> _letters = new List<KeyValuePair<TextMeshPro, Transform>>();
        [Tooltip("Measure the model and frame it automatically (Chapters 10-12).")]
        public bool autoFit = true;
        [Tooltip("Extra room around the measured model, as a fraction of its size.")]
        public float autoMargin = 0.08f;
        float _autoAt = -1f, _autoPoll = -1f;

        // ----------------------------------------------------- quizzes (every tab) ---
        readonly List<Ask> _asks = new List<Ask>();
        Quaternion _face = Quaternion.identity;
        [Header("Stage")]
        [Range(0.3f, 2f)] public float stageScale = 1f;
        public Vector3 stageOffset = Vector3.zero;
        [Range(0f, 80f)] public float viewTilt = 12f;
        public bool showStars = true;
        public bool showBackdrop = true;
        public bool addStageLights = true;
        [Range(0f, 4f)] public float lightIntensity = 1f;
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Range(0.05f, 1.5f)] public float spinSpeed = 0.25f;
        [Tooltip("Camera always turns and zooms around this section's Target")]
        public bool orbitAroundTarget = true;

        /// <summary>
        /// Several names share one hex value: CPink and CAccent, and also CPos, CBeta, CElectron
        /// and CIsoA. Recolouring one of these names leaves the others unchanged.
        /// </summary>
        static readonly Color CPink = Hex("f06aa8"), CPos = Hex("4dabf7"), CNeg = Hex("ff6b6b");
        static readonly Color CLeaf = Hex("8ce99a"), CLabel = Hex("ffd6e2");
        /// <summary>
        /// These are the four unit vectors toward alternate corners of a cube. Any two of them have
        /// a dot product of (1·-1 + 1·-1 + 1·1)/3 = -1/3, which puts them about 109.5° apart in a
        /// tetrahedral spread.
        /// </summary>
        static readonly Vector3[] T4 = {
            new Vector3(1, 1, 1).normalized, new Vector3(-1, -1, 1).normalized,
            new Vector3(-1, 1, -1).normalized, new Vector3(1, -1, -1).normalized };
        /// <summary>
        /// Three unit vectors in the XY plane, 120° apart. 0.866 is sin 60°, so (-0.5, ±0.866) sits
        /// at 120° and 240° from +X.
        /// </summary>
        static readonly Vector3[] PL3 = { new Vector3(1, 0, 0), new Vector3(-0.5f, .866f, 0), new Vector3(-0.5f, -.866f, 0) };
        /// <summary>
        /// Each vector has y = -0.33, so all three tilt below the XZ plane. Their XZ parts (0.94,
        /// 0) and (-0.47, ±0.82) lie about 120° apart around Y, and each length works out close to
        /// 1, for example 0.94² + 0.33² ≈ 0.99.
        /// </summary>
        static readonly Vector3[] PYR = { new Vector3(.94f, -.33f, 0), new Vector3(-.47f, -.33f, .82f), new Vector3(-.47f, -.33f, -.82f) };
        static readonly Color CRight = Hex("2f9e44"), CWrong = Hex("3a1c1c");
        /// <summary>
        /// The second argument to Hex differs between the two tints (0.16 and 0.42). CWater reuses
        /// the same hex code as CPos.
        /// </summary>
        static readonly Color CGlassTint = Hex("cfe6ff", 0.16f), CWater = Hex("4dabf7", 0.42f);
        static readonly string[] ConfettiCols = { "f06aa8", "ffd43b", "51cf66", "4dabf7", "ff922b" };
        float _cfGravity = 5f, _cfTerminal = 1.1f, _cfFlutter = 0.6f;

        // ------------------------------------------------------------ chapter look ---
        // One palette for every tab. Paint through these names so a chapter can be
        // re-themed from one place.
        static readonly Color CProton = Hex("e8365a"), CNeutron = Hex("aab3c5");
        static readonly Color CAlpha = Hex("ff9f43"), CBeta = Hex("4dabf7"), CGamma = Hex("8ce99a");
        static readonly Color CGold = Hex("ffd43b"), CHalo = Hex("ff9f1a");
        readonly List<Transform> _ffLayer = new List<Transform>(), _ffPlants = new List<Transform>(), _ffPlankton = new List<Transform>();
        readonly List<Vector3> _ffPlanktonHome = new List<Vector3>();
        readonly List<MeshRenderer> _ffLifeR = new List<MeshRenderer>();
        readonly List<Vapour> _fdVap = new List<Vapour>();
        readonly List<TubeKit> _fdCups = new List<TubeKit>();
        readonly List<MeshRenderer> _fdTrays = new List<MeshRenderer>();
        float _fgT = -1f, _fgLitT = -1f;
        /// <summary>
        /// _fgDone has exactly four flags and _usTried has six. Any index outside 0–3 or 0–5 throws
        /// IndexOutOfRangeException.
        /// </summary>
        readonly bool[] _fgDone = new bool[4];
        int _fdSel = 3;
        readonly List<Spark> _sparks = new List<Spark>();
        readonly List<Piece> _confetti = new List<Piece>();
        readonly List<Mote> _motes = new List<Mote>();
        /// <summary>
        /// Each RectTransform key maps to at most one Canvas and one halo Image. Calling Add with a
        /// key that is already present throws, whereas assigning through the indexer replaces the
        /// existing value.
        /// </summary>
        readonly Dictionary<RectTransform, Canvas> _gFront = new Dictionary<RectTransform, Canvas>();
        /// <summary>
        /// The HashSet fields hold each string only once, so repeating an Add with the same key
        /// changes nothing and returns false.
        /// </summary>
        readonly HashSet<string> _gDone = new HashSet<string>();
        readonly List<Pill> _gOn = new List<Pill>();
        readonly List<RectTransform> _gTargets = new List<RectTransform>();
        readonly Dictionary<RectTransform, Image> _gHalos = new Dictionary<RectTransform, Image>();
        readonly Vector3[] _gc1 = new Vector3[4], _gc2 = new Vector3[4];
        int _hcCount = 2;
        readonly List<SAtom> _hcAtoms = new List<SAtom>();
        readonly List<SBond> _hcBonds = new List<SBond>();
        readonly HashSet<string> _hcSeen = new HashSet<string>();
        /// <summary>
        /// The list is typed as the base UnityEngine.Object, so it can hold any kind of engine
        /// object in a single list.
        /// </summary>
        readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        /// <summary>
        /// _assets maps each string key to one object, and _occ maps each string key to one integer
        /// count.
        /// </summary>
        readonly Dictionary<string, UnityEngine.Object> _assets = new Dictionary<string, UnityEngine.Object>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        readonly List<Transform> _billboards = new List<Transform>();
        readonly List<StageLight> _lights = new List<StageLight>();
        readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();
        readonly List<Transform> _pmMono = new List<Transform>(), _pmLinks = new List<Transform>();
        readonly List<Vector3> _pmHome = new List<Vector3>();
        readonly Transform[] _pmGoods = new Transform[3];
        float _pmP = 1f, _pmTemp = 25f;
        readonly List<TabCard> _tabCards = new List<TabCard>();
        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        /// <summary>
        /// Both arrays are sized by the TabCount constant, so valid indices run from 0 to TabCount
        /// - 1 and every slot starts as null.
        /// </summary>
        readonly GameObject[] _ctrlRoots = new GameObject[TabCount], _panes = new GameObject[TabCount];
        int _usGasSel = 1;
        float _usT = -1f;
        readonly bool[] _usTried = new bool[6];
        readonly List<SAtom> _usAtoms = new List<SAtom>();
        readonly List<SBond> _usBonds = new List<SBond>();
        static readonly Color CCard = Hex("1c1a26"), CInk = Hex("ece8f4"), CMuted = Hex("a7b4d6");
        static readonly Color CLine = Hex("2e2a3c"), CAccent = Hex("f06aa8"), CAccentSoft = Hex("3a1f30");
        static readonly Color CStage = Hex("0d1b3e", 0.96f), CStageInk = Hex("dbe4ff");
        static readonly Color CGood = Hex("5fd394"), CBad = Hex("ff8a80");
        static readonly Color CInfoCard = Hex("15285a", 1f), CPanelCard = Hex("132554", 1f);
        static readonly Color CTeal = Hex("20c997", 1f), CYellow = Hex("ffd43b", 1f);
        static readonly Color CRim = Hex("7fa6ff", 0.24f), CDrop = new Color(0.01f, 0.02f, 0.07f, 0.60f);
        static readonly Color CardIdle = Hex("17295a", 1f), CardActive = Hex("3a1a52", 1f);
        static readonly Color CPause = Hex("1c3474", 1f);
        /// <summary>
        /// LCol and LSoft both have four entries at matching indices. Each LSoft colour is a dark
        /// shade of the LCol hue at the same index, for example 4dabf7 pairs with 16304f. Keep the
        /// two arrays the same length.
        /// </summary>
        static readonly Color[] LCol = { Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc") };
        static readonly Color[] LSoft = { Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350") };
        // The electron and the two isotopes.
        static readonly Color CElectron = Hex("4dabf7");
        static readonly Color CIsoA = Hex("4dabf7"), CIsoB = Hex("ff922b"), COrange = Hex("ffa94d");

        /// <summary>
        /// The IDs are looked up once at type load. _BaseColor is the colour property of the
        /// Universal Render Pipeline Lit shaders, _Color is the colour property of the built-in
        /// legacy shaders, and _EmissionColor is the emission tint.
        /// </summary>
        static readonly int ColorId = Shader.PropertyToID("_BaseColor");
        static readonly int LegacyColorId = Shader.PropertyToID("_Color");
        static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");

        // ================================================================= parts ======
        class TubeKit {
            public Transform root, liquid, layer;
            public MeshRenderer liquidR, layerR, glass;
            public float radius, height;
            /// <summary>
            /// The fraction is clamped to 0–1 and scaled to at most 90% of height, with the
            /// column's base lifted by radius × 0.6. For example, with height 2, radius 0.5 and f
            /// 0.5, h is 0.9, the column scales to (0.9, 0.9, 0.9) and its centre sits at 0.3 +
            /// 0.45 = 0.75. The column is hidden at or below 0.3% full, and the 0.001 floor keeps
            /// the scale from ever reaching zero.
            /// </summary>
            public void Level(float f) {
                if (!liquid) return;
                f = Mathf.Clamp01(f);
                float h = Mathf.Max(0.001f, height * 0.9f * f);
                liquid.localScale = new Vector3(radius * 1.8f, h, radius * 1.8f);
                liquid.localPosition = new Vector3(0f, radius * 0.6f + h * 0.5f, 0f);
                liquid.gameObject.SetActive(f > 0.003f);
            }
        }

        class Bubble { public Transform t; public float k, speed, phase, size; public Vector3 origin; }

        /// <summary>
        /// picked starts at -1, which is outside every valid index of list.
        /// </summary>
        sealed class Ask {
            public RectTransform card;
            public TextMeshProUGUI q, msg, count;
            public Pill next;
            public FossilContent.Quiz[] list;
            public readonly List<Pill> pills = new List<Pill>();
            public int index, solved, picked = -1;
            public bool revealed;
            public Action<int, bool> onAnswer;
            public string key;
        }

        class BeakerKit {
            public Transform root;
            public MeshRenderer glass, liquid;
            public float radius, height;
            /// <summary>
            /// This works like TubeKit.Level but fills up to 92% of height and widens the column to
            /// radius × 1.9, with its base 0.02 above the root. For example, with height 2 and f
            /// 0.5, h is 0.92 and the centre sits at 0.48. The column is hidden at or below 0.2%
            /// full.
            /// </summary>
            public void Level(float f) {
                if (!liquid) return;
                f = Mathf.Clamp01(f);
                float h = Mathf.Max(0.001f, height * 0.92f * f);
                liquid.transform.localScale = new Vector3(radius * 1.9f, h, radius * 1.9f);
                liquid.transform.localPosition = new Vector3(0f, h * 0.5f + 0.02f, 0f);
                liquid.gameObject.SetActive(f > 0.002f);
            }
        }

        class ThermoKit {
            public Transform root, column;
            public MeshRenderer columnR;
            public TextMeshPro label;
            public float length, min, max;
            /// <summary>
            /// InverseLerp clamps the temperature to 0–1 between min and max, so the column always
            /// spans 8% to 98% of length. For example, with min 0, max 100, 25 °C and length 2, k
            /// is 0.25 and len is 2 × (0.08 + 0.225) = 0.61, and the column's centre is placed at
            /// half its length so that its base stays at the origin.
            /// </summary>
            public void Set(float celsius) {
                if (!column) return;
                float k = Mathf.InverseLerp(min, max, celsius);
                float len = Mathf.Max(0.01f, length * (0.08f + 0.9f * k));
                column.localScale = new Vector3(0.05f, len, 0.05f);
                column.localPosition = new Vector3(0f, len * 0.5f, 0f);
            }
        }

        class BurnerKit {
            public Transform root, flame, glow;
            public MeshRenderer flameR;
            public float power;
        }

        /// <summary>
        /// Each atom Transform has a matching entry in home, but nothing in this class ties the
        /// lengths of atoms and home together.
        /// </summary>
        class RadModel {
            public Transform root;
            public MeshRenderer aura;
            public Transform glow;
            public readonly List<Transform> atoms = new List<Transform>(), bonds = new List<Transform>();
            public readonly List<Vector3> home = new List<Vector3>();
            public float ext;
        }

        class Vapour { public Transform t; public int f; public float k, x, z, speed; }

        class Spark {
            public Transform t; public MeshRenderer r;
            public Vector3 v; public float life, max, size, drag;
            public Color c;
        }

        class Piece {
            public Transform t; public MeshRenderer r;
            public Vector3 v, axis, size; public Quaternion rot;
            public float spin, phase, sway, life, max;
            public Color c; public bool spark;
        }

        class Meter { public RectTransform fill; public Image fillImg; public TextMeshProUGUI value; }

        // One nucleon (proton or neutron).
        class Nucleon { public MeshRenderer r; public Vector3 home; public float ph, flash; public bool p, gone; }

        class Mote { public Transform t; public MeshRenderer r; public Vector3 home, amp; public float ph, sp, size; public float a; public Color c; }

        class TabCard { public Image bg, stroke, glow, tagBg; public TextMeshProUGUI title, tag, sub, chevron; }

        class PauseButton { public Image icon; public TextMeshProUGUI label; }

        class SwitchRow { public Image track; public RectTransform knob; public TextMeshProUGUI state; }

        class Stepper { public TextMeshProUGUI value; public Pill minus, plus; }
        class Notation { public TextMeshProUGUI a, z, sym; }
        class Fact { public TextMeshProUGUI value; }

        class Ball3 { public Transform root; public MeshRenderer body; public Transform glow; public MeshRenderer glowR; public float size; }

        class Pill { public Button button; public Image fill, stroke; public TextMeshProUGUI label; public CanvasGroup group; public int style; }

        /// <summary>
        /// A tab is described by filling these delegate slots rather than by subclassing. Unless a
        /// tab overrides them, extent defaults to 3.8 by 3.2 and the mote colour defaults to a pale
        /// blue.
        /// </summary>
        sealed class Topic {
            public Action stage;
            public Action<Transform> controls, info;
            public Action reset;
            public Action<float, float> update;
            public Func<string> badge;
            public Func<TextMeshPro> title, tag;
            public Action guide;
            public Action<Vector2> click;
            public Action clear;
            public float tilt;
            public Vector2 extent = new Vector2(3.8f, 3.2f);
            public Color mote = new Color(0.65f, 0.85f, 1f);
        }

        /// <summary>
        /// SAtom and SBond are structs, so reading one from _hcAtoms or _usAtoms gives back a copy.
        /// To change an element, write the modified copy back into the list.
        /// </summary>
        struct SAtom { public string el; public Vector3 p; }
        struct SBond { public int a, b, order; }
        /// <summary>
        /// StageLight is a struct, so copying it copies local and strength, but the copy still
        /// refers to the same Light object.
        /// </summary>
        struct StageLight { public Light light; public float local, strength; }
    }
}
