/*
 * AcidLab's nested records, inspector settings, per-topic state, the static tables its topics
 * read, and the pooled sparks, motes and confetti. The static constructor fills the tables once,
 * before the class is first used. Sparks and confetti are pools: BuildSparks and BuildConfetti
 * make fixed sets of hidden objects, Spawn, Burst and Celebrate reuse them, and StepSparks and
 * StepConfetti advance them by the frame's dt. A pooled item counts as live only while its life is
 * positive; the step methods skip every other item, and ClearSparks and ClearConfetti zero all
 * lives and hide the objects.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    // The lab's nested types, fields and helpers that its other files share.
    public partial class AcidLab
    {
        class Flask
        {
            public Transform g;
            public MeshRenderer liquid;
            public MeshFilter liquidMf;
            public Mesh mesh;
            public Color col;
            public float h = -1;
        }

        class Fizz
        {
            public readonly List<Transform> b = new List<Transform>();
            public readonly List<float> v = new List<float>();
            public readonly List<bool> on = new List<bool>();
            public Transform root;
            public Vector3 origin;
            public float radius;
            public float top;
            public float rate;
            public float acc;
            public float size = 0.05f;
        }

        class Drops
        {
            public readonly List<MeshRenderer> d = new List<MeshRenderer>();
            public readonly List<float> y = new List<float>();
            public readonly List<float> v = new List<float>();
            public Vector3 from;
            public float floor;
            public Action land;
        }

        class HwTube
        {
            public Vessel v;
            public Vector3 home;
            public Transform foam;
            public Transform scum;
            public Transform ppt;
            public Fizz fizz;
            public float hard;
            public int soap;
            public float foamAmt;
            public float scumAmt;
            public float pptAmt;
            public float foamShow;
            public float scumShow;
            public bool boiled;
            public bool soda;
        }

        struct IonDef
        {
            public string t;
            public Color c;
            public float r;
        }

        class EIon
        {
            public Transform t;
            public MeshRenderer b;
            public string k;
            public int q;
            public float r;
            public Vector3 v;
            public Mol mol;
            public float born = 1f;
        }

        class EBub
        {
            public MeshRenderer m;
            public float v;
            public int side;
            public bool on;
            public Action<Vector3> cb;
        }

        class EAnim
        {
            public Vector3 a;
            public Vector3 b;
            public MeshRenderer e;
            public TextMeshPro l;
            public Vector3 c;
            public float u;
            public float y0;
        }

        class ECell
        {
            public readonly MeshRenderer[] els = new MeshRenderer[2];
            public readonly List<EIon> list = new List<EIon>();
            public readonly List<EBub> bubs = new List<EBub>();
            public readonly List<EAnim> anims = new List<EAnim>();
            /// <summary>
            /// Both slots start at -9 rather than 0.
            /// </summary>
            public readonly float[] last = new float[2] { -9f, -9f };
            public readonly List<MeshRenderer> dots = new List<MeshRenderer>();
            public readonly List<float> dotS = new List<float>();
            public readonly TextMeshPro[] pol = new TextMeshPro[2];
            public readonly TextMeshPro[] term = new TextMeshPro[2];
            public Transform g;
            public Transform ions;
            public Transform fx;
            public Transform battery;
            public Vessel beaker;
            public MeshRenderer melt;
            public bool low;
            public bool on;
            public bool rev;
            public float I;
            public float clk;
            public Vector3[] wire;
            public TextMeshPro eLab;
            public float ex = 0.85f;
            public float R = 1.5f;
            public float liqTop = 1.9f;
            public float eY0 = 0.3f;
            public float eH = 2.75f;
            public float BY = 4.15f;
            public float pull = 1.6f;
            public float eW = 0.3f;
            public float labY = 3.35f;
            public float spd = 1f;
            public Func<int, EIon, bool> dis;
            public Func<int, float> bubTop;
            public Func<float, float> yTop;
            /// <summary>
            /// AX and CX swap sides with rev. With the default ex of 0.85, AX is -0.85 and CX is
            /// 0.85; with rev set, AX is 0.85 and CX is -0.85.
            /// </summary>
            public float AX => rev ? ex : -ex;
            public float CX => rev ? -ex : ex;
            /// <summary>
            /// With the defaults, ET is 0.3 when low is set and 0.3 + 2.75 = 3.05 otherwise.
            /// </summary>
            public float ET => low ? eY0 : eY0 + eH;
        }

        class Nucleon
        {
            public MeshRenderer r;
            public Vector3 home;
            public bool p;
            public bool gone;
            public float ph;
            public float flash;
        }

        class Qs
        {
            public string q;
            public string how;
            public string ex;
            public string[] o;
            public int c;
            public Func<bool> chk;
            public Action after;
            public Func<Pill[]> dock;
            public Func<RectTransform[]> panel;
            public float wait = 3.5f;
        }

        /// <summary>
        /// The same question-walk record as the energy lab's. Over and Cur require list to be set,
        /// and once i reaches list.Length, Cur gives null instead of an out-of-range index.
        /// </summary>
        class QFlow
        {
            public Ask ask;
            public TextMeshProUGUI msg;
            public Qs[] list;
            public string fin;
            public int i;
            public bool rev;
            public float tA;
            public float tWait;
            public Action changed;
            public int pick = -1;
            public bool Over => i >= list.Length;
            public Qs Cur => Over ? null : list[i];
        }

        class Puff
        {
            public MeshRenderer r;
            public Vector3 v;
            public float life;
            public float max;
            public float size;
            public float drag;
            public float grow;
            public Color c;
            public bool on;
        }

        class GuideRow
        {
            public GameObject go;
            public Image bg;
            public Image badge;
            public TextMeshProUGUI num;
            public TextMeshProUGUI text;
        }

        // Short forms the lab's builders call: unscaled, unrotated.
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos)
            => Solid(parent, objName, mesh, mat, pos, Vector3.one, Quaternion.identity);

        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale)
            => Solid(parent, objName, mesh, mat, pos, scale, Quaternion.identity);

        /// <summary>
        /// Passes Quaternion.identity, so the torus takes its orientation from the parent alone.
        /// </summary>
        MeshRenderer Torus(Transform p, string nm, float r, float thick, Material mat, Vector3 pos)
            => Torus(p, nm, r, thick, mat, pos, Quaternion.identity);

        class Spark
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 v;
            public float life;
            public float max;
            public float size;
            public float drag;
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
            public float spin;
            public float phase;
            public float sway;
            public float max;
            public Vector3 size;
            public bool spark;
            public Quaternion rot;
        }

        class Mote
        {
            public Transform t;
            public MeshRenderer r;
            public Vector3 home;
            public Vector3 amp;
            public float ph;
            public float sp;
            public float a;
            public Color c;
        }

        // ---- inspector settings ----
        [Header("Stage"), Range(0.3f, 2f)]
        public float stageScale = 1f;
        public Vector3 stageOffset = Vector3.zero;
        public bool showBackdrop = true;
        public bool addStageLights = true;
        [Range(0f, 4f)] public float lightIntensity = 1f;
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Range(0.05f, 1.5f)] public float spinSpeed = 0.3f;
        [Tooltip("Camera always turns and zooms around this section's Target")]
        public bool orbitAroundTarget = true;

        [Header("Background")]
        public Color backgroundTop = new Color(0.16f, 0.13f, 0.38f, 1f);
        public Color backgroundBottom = new Color(0.01f, 0.012f, 0.05f, 1f);
        [Range(0f, 1.5f)] public float starBrightness = 0.45f;

        [Header("Result")]
        [Range(1f, 15f)] public float resultSeconds = 5f;

        [Header("Screen")]
        public float panelTop = 128f;
        public float panelBottom = 128f;
        public float panelSide = 24f;
        public float panelGap = 16f;
        public float leftPanelWidth = 360f;
        public float rightPanelWidth = 400f;
        public float bottomReserve = 210f;
        public float topReserve = 120f;
        /// <summary>
        /// The canvas sorting order decides whether this canvas draws above or below other canvases
        /// that share a sorting layer.
        /// </summary>
        public int canvasSortingOrder = 5;

        // ---- the stage, the built objects and the panels ----
        float _fit = 1f;
        Quaternion _face = Quaternion.identity;
        /// <summary>
        /// The starting half-width and half-height, 4.4 and 3.
        /// </summary>
        float _hw = 4.4f, _hh = 3f;
        readonly List<Object> _owned = new List<Object>();
        readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        readonly Dictionary<int, Mesh> _rocks = new Dictionary<int, Mesh>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        readonly List<Transform> _billboards = new List<Transform>();
        readonly List<KeyValuePair<TextMeshPro, Transform>> _letters = new List<KeyValuePair<TextMeshPro, Transform>>();
        readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();
        readonly List<StageLight> _lights = new List<StageLight>();
        readonly List<FxLight> _fxLights = new List<FxLight>();
        readonly List<Spark> _sparks = new List<Spark>();
        readonly List<Piece> _confetti = new List<Piece>();
        readonly List<Mote> _motes = new List<Mote>();
        readonly List<Puff> _puffs = new List<Puff>();
        readonly List<ECell> _cells = new List<ECell>();
        readonly List<TabCard> _tabCards = new List<TabCard>();
        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        readonly List<Pill> _actions = new List<Pill>();
        /// <summary>
        /// One slot per tab, sized by TabCount.
        /// </summary>
        readonly GameObject[] _panes = new GameObject[TabCount];
        readonly GameObject[] _ctrlRoots = new GameObject[TabCount];
        string _tipText;
        /// <summary>
        /// Celebrate sets these from the content extents and StepConfetti reads them. They stay 0
        /// until Celebrate runs, but a paper piece only moves while its life is positive, and only
        /// Celebrate makes it positive, so the zero values are never used for motion.
        /// </summary>
        float _cfGravity, _cfTerminal, _cfFlutter;

        // ---- guide ----
        string[] _gSteps = new string[0];
        readonly HashSet<string> _gDone = new HashSet<string>();
        readonly List<GuideRow> _gRows = new List<GuideRow>();
        readonly List<Pill> _gOn = new List<Pill>();
        readonly List<RectTransform> _gTargets = new List<RectTransform>();
        readonly List<RectTransform> _gTagTargets = new List<RectTransform>();
        readonly Dictionary<RectTransform, Image> _gHalos = new Dictionary<RectTransform, Image>();

        // ---- indicators, strong and weak acids ----
        readonly Vessel[] _idBk = new Vessel[5];
        readonly Transform[] _idHot = new Transform[5];
        readonly Color[] _idLiq = new Color[5];
        readonly bool[] _idDropped = new bool[5];
        readonly bool[,] _idDone = new bool[5, 4];
        readonly string[,] _idSeen = new string[5, 4];
        readonly List<Transform> _idLaid = new List<Transform>();
        readonly List<List<TextMeshProUGUI>> _idRows = new List<List<TextMeshProUGUI>>();
        /// <summary>
        /// Starts at -1, which is outside the 0–4 sample range.
        /// </summary>
        int _idAnimS = -1;
        readonly Vessel[] _isBk = new Vessel[2];
        readonly MeshRenderer[] _isBulb = new MeshRenderer[2];
        readonly MeshRenderer[] _isFil = new MeshRenderer[2];
        readonly Transform[] _isGlow = new Transform[2];
        readonly Transform[] _isZoomG = new Transform[2];
        readonly List<Transform>[] _isParts = { new List<Transform>(), new List<Transform>() };
        readonly List<Vector3>[] _isVel = { new List<Vector3>(), new List<Vector3>() };

        // ---- pH ----
        readonly Vessel[] _phBk = new Vessel[2];
        readonly bool[] _phDiluted = new bool[6];
        readonly List<Transform> _phTiles = new List<Transform>();
        readonly List<MeshRenderer> _phDots = new List<MeshRenderer>();
        readonly List<List<TextMeshProUGUI>> _phRows = new List<List<TextMeshProUGUI>>();
        /// <summary>
        /// Starts at 7, the neutral point of the pH scale.
        /// </summary>
        float _phShown = 7f;

        // ---- titration ----
        readonly bool[] _ntDoneAcid = new bool[3];
        readonly bool[] _ntRowSet = new bool[5];
        readonly List<List<TextMeshProUGUI>> _ntRows = new List<List<TextMeshProUGUI>>();
        readonly List<Vector3> _ntPts = new List<Vector3>();
        /// <summary>
        /// Starts at -1, below any real volume.
        /// </summary>
        float _ntEndV = -1f;

        // ---- gases ----
        readonly Transform[] _gsPiece = new Transform[5];
        readonly Transform[] _gsHot = new Transform[5];
        readonly List<List<TextMeshProUGUI>> _gsRows = new List<List<TextMeshProUGUI>>();
        /// <summary>
        /// Both start at -1, outside any piece index or time.
        /// </summary>
        int _gsIn = -1;
        float _gsDropT = -1f;

        // ---- hard water ----
        readonly HwTube[] _hwT = new HwTube[3];
        readonly Transform[] _hwHot = new Transform[3];
        readonly List<List<TextMeshProUGUI>> _hwRows = new List<List<TextMeshProUGUI>>();
        int _hwShakeK = -1;

        // ---- safe water ----
        readonly Vessel[] _swBk = new Vessel[4];
        readonly Fizz[] _swFizz = new Fizz[4];
        readonly Transform[] _swHot = new Transform[4];
        readonly MeshRenderer[] _swSed = new MeshRenderer[4];
        readonly float[] _swPh = new float[4], _swTds = new float[4], _swAs = new float[4], _swTurb = new float[4];
        readonly int[] _swCol = new int[4];
        readonly bool[] _swBoiled = new bool[4], _swDidM = new bool[4], _swDidA = new bool[4], _swDidB = new bool[4];
        readonly List<Transform> _swBugs = new List<Transform>();
        readonly List<Vector3> _swBugV = new List<Vector3>();
        readonly List<List<TextMeshProUGUI>> _swRows = new List<List<TextMeshProUGUI>>();

        // ---- tables: the samples, substances and waters of each topic ----
        static Color TkPink => Hex("f783ac");
        static Color TkGreen => Hex("69db7c");
        static Color TkCyan => Hex("66d9e8");

        // Bench x of the pH beakers: the acid side left of the bench centre, the base side right.
        static float PhBar(float v) => -2f * v;
        /// <summary>
        /// Examples: PhBar(2) gives -4 and PhBarR(12) gives 5. At neutral pH, PhBar(7) would be -14
        /// while PhBarR(7) is 0.
        /// </summary>
        static float PhBarR(float v) => v - 7f;

        /// <summary>
        /// The radius is premultiplied by scale: r = 0.3 with scale = 0.5 stores 0.15.
        /// </summary>
        static IonDef Ion(string t, Color c, float scale, float r, string key) => new IonDef { t = t, c = c, r = r * scale };

        /// <summary>
        /// A static constructor runs once, before AcidLab's statics or first instance are used, so
        /// every table below is filled before any topic builds.
        /// </summary>
        static AcidLab()
        {
            // Four alternate corners of a cube, normalised to unit length. Each pair is the same
            // distance apart, giving tetrahedral directions.
            T4 = new[] { new Vector3(1, 1, 1).normalized, new Vector3(-1, -1, 1).normalized,
                new Vector3(-1, 1, -1).normalized, new Vector3(1, -1, -1).normalized };
            // Three unit vectors 120° apart in the XY plane (cos 120° = -0.5, sin 120° ≈ 0.866).
            PL3 = new[] { new Vector3(1, 0, 0), new Vector3(-0.5f, .866f, 0), new Vector3(-0.5f, -.866f, 0) };
            // Three near-unit directions 120° apart around the y axis (azimuths 0°, 120° and
            // 240°), each tipped down by -0.33 in y, giving a pyramid-shaped spread.
            PYR = new[] { new Vector3(.94f, -.33f, 0), new Vector3(-.47f, -.33f, .82f), new Vector3(-.47f, -.33f, -.82f) };
            // BuildConfetti reads this list cyclically with i % 5.
            ConfettiCols = new[] { "f06aa8", "ffd43b", "51cf66", "4dabf7", "ff922b" };
            CProton = Hex("e8365a"); CNeutron = Hex("aab3c5");
            CAlpha = Hex("ff9f43"); CBeta = Hex("4dabf7"); CGamma = Hex("8ce99a");
            CHalo = Hex("ffb300");
            GCorners = new Vector3[4]; GCorners2 = new Vector3[4];
            CRim = Hex("c4b5fd", 0.2f);
            CDrop = new Color(0.01f, 0.02f, 0.07f, 0.6f);
            CardIdle = Hex("141a35"); CardActive = Hex("2e2463"); CPause = Hex("2a2560");
            LCol = new[] { Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc") };
            LSoft = new[] { Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350") };
            CElectron = Hex("4dabf7");
            CIsoA = Hex("4dabf7"); CIsoB = Hex("ff922b"); COrange = Hex("ffa94d");
            CGold = Hex("ffd43b"); CInner = Hex("7a8aa8");
            ColorId = Shader.PropertyToID("_BaseColor");
            LegacyColorId = Shader.PropertyToID("_Color");
            EmissionId = Shader.PropertyToID("_EmissionColor");

            // Each topic's bench sits where the titration bench does; only one is built at a time.
            GsOff = HwOff = IdOff = SwOff = NtOff;

            // Gases: 0 magnesium, 1 zinc, 2 copper, 3 marble chips, 4 baking soda (GsMakePiece's
            // order); gas 1 is H2, 2 is CO2, 0 none.
            GsTubeA = new Vector3(0.6f, 0f, 0.2f);
            GsTubeB = new Vector3(2.4f, 0f, 0.2f);
            GsNames = new[] { "ম্যাগনেসিয়াম ফিতা", "দস্তার দানা", "তামার টুকরা", "মার্বেল (CaCO<sub>3</sub>)", "খাবার সোডা (NaHCO<sub>3</sub>)" };
            GsShort = new[] { "Mg", "Zn", "Cu", "CaCO₃", "NaHCO₃" };
            // Rate and gas follow the same five-piece order: copper's rate of 0 and gas 0 pair
            // with its no-reaction equation, while marble and soda give gas 2.
            GsRate = new[] { 1f, 0.45f, 0f, 0.6f, 1f };
            GsGas = new[] { 1, 1, 0, 2, 2 };
            GsEq = new[]
            {
                "Mg + 2HCl → MgCl<sub>2</sub> + H<sub>2</sub>↑",
                "Zn + 2HCl → ZnCl<sub>2</sub> + H<sub>2</sub>↑",
                "Cu + HCl → বিক্রিয়া হয় না",
                "CaCO<sub>3</sub> + 2HCl → CaCl<sub>2</sub> + H<sub>2</sub>O + CO<sub>2</sub>↑",
                "NaHCO<sub>3</sub> + HCl → NaCl + H<sub>2</sub>O + CO<sub>2</sub>↑"
            };

            // Hard water: 0 soft, 1 temporarily hard, 2 permanently hard.
            HwBoilAt = new Vector3(1.2f, 0.12f, 0.3f);
            HwNames = new[] { "মৃদু পানি", "অস্থায়ী খর পানি", "স্থায়ী খর পানি" };
            HwTag = new[] { "মৃদু", "অস্থায়ী খর", "স্থায়ী খর" };
            HwKind = new[] { "মৃদু", "অস্থায়ী খরতা", "স্থায়ী খরতা" };
            HwSalt = new[] { "Ca<sup>2+</sup>/Mg<sup>2+</sup> নেই", "Ca(HCO<sub>3</sub>)<sub>2</sub>, Mg(HCO<sub>3</sub>)<sub>2</sub>", "CaSO<sub>4</sub>, MgCl<sub>2</sub>" };

            // Indicators: the samples in IdBase's order, their pH, and the indicators in IdColor's order.
            IdSamples = new[] { "লেবুর রস", "ভিনেগার", "বিশুদ্ধ পানি", "সাবান পানি", "চুনের পানি" };
            // The first two values are below 7, water is at 7, and the last two are above it, so
            // the samples run from acidic to basic in display order.
            IdPh = new[] { 2.4f, 2.9f, 7f, 10f, 12.4f };
            IdInds = new[] { "নীল লিটমাস", "লাল লিটমাস", "ফেনলফথালিন", "মিথাইল অরেঞ্জ" };
            LitBlue = Hex("4c6ef5"); LitRed = Hex("e03131");

            // Safe water: 0 tube well (arsenic), 1 pond (turbid, germs), 2 coastal (salt), 3 bottled.
            SwNames = new[] { "নলকূপের পানি", "পুকুরের পানি", "উপকূলের পানি", "বোতলের পানি" };
            SwShort = new[] { "নলকূপ", "পুকুর", "উপকূল", "বোতল" };
            SwTreats = new[] { "ফোটানো", "ফিটকিরি", "ক্লোরিন", "আর্সেনিক ফিল্টার" };
            // The starting readings for each source, one entry per SwNames index; the bottled
            // sample (index 3) starts with no arsenic, colour or turbidity.
            SwPh0 = new[] { 7.2f, 7.6f, 7.9f, 7f };
            SwTds0 = new[] { 420f, 300f, 1800f, 120f };
            SwAs0 = new[] { 0.2f, 0.005f, 0.01f, 0f };
            SwCol0 = new[] { 0, 40, 0, 0 };
            SwTurb0 = new[] { 0f, 0.8f, 0f, 0f };
        }

        // ---- parts the topics share ----
        Transform Sph(Transform parent, string objName, float r, Material mat)
            => Ball(parent, objName, r, () => mat, false).transform;

        /// <summary>
        /// Adds a block titled "মনে রাখুন" to the pane and fills it with AcidContent.Memo at size
        /// 16.
        /// </summary>
        void Memo(Transform pane)
        {
            RectTransform m = Block(pane, "Memo", "মনে রাখুন");
            InfoText(m, AcidContent.Memo, 16f, CInk, "Body");
        }

        /// <summary>
        /// Works out each electrode's role as (k == 0) XOR rev. Unreversed, electrode 0 is the
        /// anode (+, red) and electrode 1 the cathode (−, blue); setting rev swaps both the pole
        /// label and the terminal sign.
        /// </summary>
        void SetPol(ECell c)
        {
            for (int k = 0; k < 2; k++)
            {
                bool an = (k == 0) != c.rev;
                SetLabel(c.pol[k], an ? "অ্যানোড (+)" : "ক্যাথোড (−)", an ? Hex("ff8787", 1f) : Hex("74c0fc", 1f));
                SetLabel(c.term[k], an ? "+" : "−", an ? Hex("ff8787", 1f) : Hex("74c0fc", 1f));
            }
        }

        /// <summary>
        /// Returns if the light is missing or destroyed. The distance is floored at 0.01 so range
        /// and intensity never reach 0. With |KeySpotPos| = 5 and world = 0.8, d = 4, giving a
        /// range of 12 and an intensity of 16 × lightIntensity.
        /// </summary>
        void StepKeySpot(float world)
        {
            if (!_keySpot) return;
            float d = Mathf.Max(0.01f, KeySpotPos.magnitude * world);
            _keySpot.range = d * 3.0f;
            _keySpot.intensity = lightIntensity * d * d;
        }

        /// <summary>
        /// Spreads a points inside a ball. Directions come from a golden-angle spiral over the
        /// sphere, and each radius is R times the cube root of a golden-ratio fraction in [0,1),
        /// which fills the volume rather than bunching points at the centre. R grows with the cube
        /// root of the count: a = 8 with r0 = 1 gives R = 1.15 × 2 = 2.3. A single point sits at
        /// the origin, and a = 0 returns an empty list without dividing by zero.
        /// </summary>
        static List<Vector3> Slots(int a, float r0)
        {
            var v = new List<Vector3>();
            float R = r0 * 1.15f * Mathf.Pow(Mathf.Max(a, 1), 1f / 3f);
            for (int i = 0; i < a; i++)
            {
                float phi = Mathf.Acos(1f - 2f * (i + 0.5f) / a);
                float th = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i;
                float rr = a == 1 ? 0f : R * Mathf.Pow(Mathf.Repeat((i + 0.5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                v.Add(rr * new Vector3(Mathf.Sin(phi) * Mathf.Cos(th), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(th)));
            }
            return v;
        }

        // ---- sparks, motes and confetti ----
        Material SparkMat => Unlit("spark_white", Color.white, true, GlowTex, true);

        /// <summary>
        /// Makes SparkCount hidden quads up front. Each one is added to both _billboards and
        /// _sparks, so Spawn never creates objects during play.
        /// </summary>
        void BuildSparks()
        {
            _sparkRoot = Node("Sparks", _view, false).transform;
            for (int i = 0; i < SparkCount; i++)
            {
                var o = Node("Spark", _sparkRoot, false);
                var f = Get<MeshFilter>(o); var r = Get<MeshRenderer>(o);
                f.sharedMesh = QuadMesh; r.sharedMaterial = SparkMat;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; r.receiveShadows = false;
                o.SetActive(false);
                _billboards.Add(o.transform);
                _sparks.Add(new Spark { t = o.transform, r = r });
            }
        }

        /// <summary>
        /// Does nothing outside play mode or with no pool built. The index wraps round-robin, so
        /// when every spark is live the one at _sparkNext is overwritten. Life is floored at 0.05
        /// so that StepSparks never divides by a max of 0.
        /// </summary>
        void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            if (_sparks.Count == 0 || !Application.isPlaying) return;
            var s = _sparks[_sparkNext]; _sparkNext = (_sparkNext + 1) % _sparks.Count;
            s.t.gameObject.SetActive(true); s.t.localPosition = local; s.t.localScale = Vector3.one * size;
            s.v = vel; s.c = c; s.size = size; s.life = s.max = Mathf.Max(0.05f, life); s.drag = drag;
            TintColor(s.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        /// <summary>
        /// Each spark gets a random direction at 40–100% of speed and 60–100% of life.
        /// </summary>
        void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            for (int i = 0; i < n; i++)
                Spawn(local, UnityEngine.Random.onUnitSphere * (speed * UnityEngine.Random.Range(0.4f, 1f)), c, size, life * UnityEngine.Random.Range(0.6f, 1f));
        }

        /// <summary>
        /// Drag is applied per 1/60 s, so the slowdown does not depend on frame rate: at the
        /// default 0.96 and dt = 1/30, velocity is multiplied by 0.96² ≈ 0.92. As life runs out,
        /// scale shrinks from 100% to 40% and alpha falls to 0, then the spark is hidden.
        /// </summary>
        void StepSparks(float dt)
        {
            if (dt <= 0f) return;
            foreach (var s in _sparks)
            {
                if (s.life <= 0f) continue;
                s.life -= dt;
                if (s.life <= 0f) { s.t.gameObject.SetActive(false); continue; }
                s.t.localPosition += s.v * dt;
                s.v *= Mathf.Pow(s.drag, dt * 60f);
                float k = s.life / s.max;
                s.t.localScale = Vector3.one * (s.size * (0.4f + 0.6f * k));
                TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(k * glowStrength)));
            }
        }

        /// <summary>
        /// The s.t check skips sparks whose objects have already been destroyed.
        /// </summary>
        void ClearSparks()
        {
            foreach (var s in _sparks) { s.life = 0f; if (s.t) s.t.gameObject.SetActive(false); }
        }

        /// <summary>
        /// Takes absolute time, not dt, so each mote's position is a pure function of t. Offsets on
        /// the three axes use different frequencies so the path does not repeat simply, and the
        /// flicker factor 0.55 ± 0.45 swings alpha between 10% and 100% of m.a × glowStrength.
        /// </summary>
        void StepMotes(float t)
        {
            foreach (var m in _motes)
            {
                if (!m.t) continue;
                float u = t * m.sp + m.ph;
                m.t.localPosition = m.home + new Vector3(Mathf.Sin(u) * m.amp.x, Mathf.Sin(u * 0.7f + 1.3f) * m.amp.y,
                    Mathf.Cos(u * 0.9f) * m.amp.z);
                float a = 0.55f + 0.45f * Mathf.Sin(u * 3.1f);
                TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * a * glowStrength));
            }
        }

        /// <summary>
        /// Two variants, each with its own Persist key. The HasProperty checks let the material
        /// work on shaders that lack smoothness, metallic or cull settings, and _Cull = 0 turns
        /// culling off so both faces of the paper show.
        /// </summary>
        Material ConfettiPaper(bool foil)
        {
            return Persist(foil ? "mat_confetti_foil" : "mat_confetti_paper", () =>
            {
                var mm = LitBase();
                mm.name = foil ? "ConfettiFoil" : "ConfettiPaper";
                SetColor(mm, Color.white);
                if (mm.HasProperty("_Smoothness")) mm.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
                if (mm.HasProperty("_Metallic")) mm.SetFloat("_Metallic", foil ? 0.75f : 0f);
                if (mm.HasProperty("_Cull")) mm.SetFloat("_Cull", 0f);
                mm.doubleSidedGI = true;
                return mm;
            });
        }

        /// <summary>
        /// Builds 56 paper pieces and then 10 glints, 66 pieces in all. Every fifth paper (i % 5 ==
        /// 0) is foil, alternating gold and silver: i = 0 is gold, 5 is silver, 10 is gold. Glints
        /// 0, 3, 6 and 9 are warm, and the rest are white.
        /// </summary>
        void BuildConfetti()
        {
            _confettiRoot = Node("Confetti FX", _view, false).transform;
            for (int i = 0; i < 56; i++)
            {
                var c = Hex(ConfettiCols[i % ConfettiCols.Length], 1f);
                bool foil = i % 5 == 0;
                if (foil) c = i % 2 == 0 ? Hex("f2c94c", 1f) : Hex("e3e8ef", 1f);
                var o = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one, false);
                o.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                o.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = o.transform, r = o, c = c });
            }
            for (int i = 0; i < 10; i++)
            {
                var c = i % 3 == 0 ? Hex("ffe9a8", 1f) : Color.white;
                var o = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one, false);
                o.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                o.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = o.transform, r = o, c = c, spark = true });
            }
        }

        // The celebration rains from the top of the content area, whatever point it is given.
        void Celebrate(Vector3 at)
        {
            if (!Application.isPlaying) return;
            // Extents are floored at 1 so a tiny or empty content area still gives visible motion.
            // With halfH = 3, gravity is 3.3, terminal speed is 1.26 and the source sits at y =
            // 2.46.
            ContentExtents(out float halfW, out float halfH);
            halfW = Mathf.Max(1f, halfW);
            halfH = Mathf.Max(1f, halfH);
            float big = Mathf.Max(halfW, halfH);
            _cfGravity = halfH * 1.1f;
            _cfTerminal = halfH * 0.42f;
            _cfFlutter = halfW * 0.060f;
            Vector3 src = new Vector3(0f, halfH * 0.82f, 0f);
            foreach (var p in _confetti)
            {
                p.t.gameObject.SetActive(true);
                p.t.localPosition = src + UnityEngine.Random.insideUnitSphere * big * 0.04f;
                // Glints shoot outward in every direction and last 0.4–0.7 s. Paper is thrown
                // sideways up to ±1.05 × halfW and upward, spins at 240–620°/s in a random
                // direction, and lasts 3.4–4.6 s.
                if (p.spark)
                {
                    p.v = UnityEngine.Random.onUnitSphere * big * (0.25f + UnityEngine.Random.value * 0.35f);
                    p.max = p.life = 0.4f + UnityEngine.Random.value * 0.3f;
                    p.size = Vector3.one * (big * (0.070f + UnityEngine.Random.value * 0.050f));
                    p.t.localScale = p.size;
                }
                else
                {
                    p.v = new Vector3(UnityEngine.Random.Range(-1f, 1f) * halfW * 1.05f, UnityEngine.Random.Range(0.15f, 0.90f) * halfH * 0.9f,
                                      UnityEngine.Random.Range(-0.4f, 0.4f) * big * 0.20f);
                    p.axis = UnityEngine.Random.onUnitSphere;
                    p.spin = UnityEngine.Random.Range(240f, 620f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
                    p.phase = UnityEngine.Random.value * 6.283f;
                    p.sway = 0.5f + UnityEngine.Random.value;
                    p.max = p.life = 3.4f + UnityEngine.Random.value * 1.2f;
                    float w = big * (0.024f + UnityEngine.Random.value * 0.012f);
                    p.size = new Vector3(w, w * (0.5f + UnityEngine.Random.value * 0.2f), 1f);
                    p.rot = UnityEngine.Random.rotation;
                    p.t.localRotation = p.rot;
                    p.t.localScale = p.size;
                    Tint(p.r, p.c, p.c * 0.08f);
                }
            }
        }

        /// <summary>
        /// Horizontal drag is exponential (e^(-1.3·dt)), so it does not depend on frame rate.
        /// Gravity only acts on y.
        /// </summary>
        void StepConfetti(float dt)
        {
            if (dt <= 0f) return;
            float drag = Mathf.Exp(-dt * 1.3f);
            foreach (var p in _confetti)
            {
                if (p.life <= 0f) continue;
                p.life -= dt;
                if (p.spark)
                {
                    p.t.localPosition += p.v * dt;
                    p.v *= Mathf.Exp(-dt * 4f);
                    float k = Mathf.Clamp01(p.life / p.max);
                    p.t.localScale = p.size * (0.3f + 0.7f * k);
                    TintColor(p.r, new Color(p.c.r, p.c.g, p.c.b, k * k * glowStrength));
                    if (p.life <= 0f) p.t.gameObject.SetActive(false);
                    continue;
                }
                p.v.y -= _cfGravity * dt;
                p.v.x *= drag; p.v.z *= drag;
                // Falling faster than terminal speed is eased back toward the limit at rate 5/s
                // rather than clamped, so pieces do not snap to a fixed speed.
                if (p.v.y < -_cfTerminal)
                    p.v.y = Mathf.Lerp(p.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
                p.phase += dt * (2.6f + p.sway * 1.6f);
                var flut = new Vector3(Mathf.Cos(p.phase), 0f, Mathf.Sin(p.phase * 0.8f)) * (p.sway * _cfFlutter);
                // Flutter is scaled by how close the fall is to terminal speed. A rising piece has
                // positive v.y, which clamps to 0, so it does not sway until it falls.
                p.t.localPosition += (p.v + flut * Mathf.Clamp01(-p.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;
                p.rot = Quaternion.AngleAxis(p.spin * dt, p.axis) * p.rot;
                p.t.localRotation = p.rot;
                // Pieces shrink smoothly to nothing over their last 0.7 s, then are hidden once
                // life reaches 0.
                float fade = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.life / 0.7f));
                p.t.localScale = new Vector3(p.size.x * fade, p.size.y * fade, 1f);
                if (p.life <= 0f) p.t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Zeroing life stops StepConfetti from moving the pieces, and the p.t check skips
        /// destroyed objects.
        /// </summary>
        void ClearConfetti()
        {
            foreach (var p in _confetti) { p.life = 0f; if (p.t) p.t.gameObject.SetActive(false); }
        }
    }
}
