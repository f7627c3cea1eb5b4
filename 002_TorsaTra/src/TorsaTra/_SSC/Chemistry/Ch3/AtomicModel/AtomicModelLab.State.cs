/*
 * Holds the inspector settings, colour palette, lookup tables and runtime state of the
 * AtomicModelLab partial class, plus helpers that write numbers with Bengali digits for
 * TextMeshPro text. The Stage and Screen fields are Unity-serialized values set in the inspector;
 * everything else is private to the class. The nested classes and structs each bundle the Unity
 * references behind one electron, orbit, photon, button, quiz or tab card. The readonly lists and
 * dictionaries collect those bundles so other parts of the class can reach them. Number text built
 * here goes through Bn, directly or via F and Sci, so these helpers always output Bengali digits.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.AtomicModel
{
    public partial class AtomicModelLab : MonoBehaviour
    {
        // ------------------------------------------------------------------
        [Header("Stage")]
        [Range(0.2f, 2f)] public float stageScale = 0.6f;
        public Vector3 stageOffset = Vector3.zero;
        public bool tiltTowardCamera = true;
        public bool spinRutherford = true;
        public bool showStars = true;
        public bool addStageLights = true;
        [Range(0f, 4f)] public float lightIntensity = 1f;
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Tooltip("Camera always turns and zooms around this section's Target")]
        public bool orbitAroundTarget = true;

        [Header("Screen")]
        public float panelTop = 128f;
        public float panelBottom = 128f;
        public float panelSide = 24f;
        public float panelGap = 16f;
        public float leftPanelWidth = 340f;
        public float rightPanelWidth = 380f;
        public int canvasSortingOrder = 5;

        static readonly Color CPanelCard = Hex("132554"), CGreen = Hex("2fbf71");
        /// <summary>
        /// Playback speed multipliers; _speed starts at 1, the middle entry.
        /// </summary>
        static readonly float[] Speeds = { 0.5f, 1f, 2f };
        static readonly Color CInfoCard = Hex("15285a"), CTeal = Hex("20c997"), CYellow = Hex("ffd43b");
        static readonly string[] RuthTags = { "মহাকর্ষ", "টান", "আকার", "পরীক্ষা" };
        static readonly string[] FallTags = { "শক্তি ক্ষয়", "ঘূর্ণি", "প্রমাণ" };
        static readonly string[] BohrTags = { "স্তর", "ধাপ", "কোয়ান্টাম", "বর্ণালি", "প্রতিপ্রভা", "রং" };
        static readonly string[] LimitTags = { "বিকর্ষণ", "যন্ত্র", "উপবৃত্ত", "বিজ্ঞান" };
        /// <summary>
        /// Four wavelength values, listed longest first.
        /// </summary>
        static readonly float[] Balmer = { 656.28f, 486.13f, 434.05f, 410.17f };
        // Fine-structure satellites: relative wavelength offset (nm) and relative brightness.
        static readonly float[,] Fine = { { -0.0068f, 1f }, { -0.0041f, 0.45f }, { 0.0034f, 0.35f }, { 0.0072f, 0.85f } };

        /// <summary>
        /// Three camera positions, all at x = 0; the last sits higher and farther back than the
        /// other two.
        /// </summary>
        static readonly Vector3[] LimitCams = {
            new(0, 7.0f, 8.0f),
            new(0, 6.0f, 8.0f),
            new(0, 11.0f, 10.0f)
        };

        /// <summary>
        /// Four section names, the same count as the Mode values and the four slots of _ctrlRoots
        /// and _panes.
        /// </summary>
        public static readonly string[] PartObjects = { "Rutherford model", "Rutherford's limitations",
                                                         "Bohr Model", "Successes and Limitations of the Bohr Model" };

        // ---- palette ----
        static readonly Color CCard = Hex("1c1a26"), CInk = Hex("ece8f4"), CMuted = Hex("a7b4d6"),
                              CLine = Hex("2e2a3c"), CAccent = Hex("f06aa8"), CAccentSoft = Hex("3a1f30");
        // deep-blue presentation stage
        static readonly Color CStage = Hex("0d1b3e", 0.96f), CStageInk = Hex("dbe4ff"),
                              CGood = Hex("5fd394"), CBad = Hex("ff8a80"), CRim = Hex("7fa6ff", 0.24f);
        static readonly Color CardIdle = Hex("17295a"), CardActive = Hex("3a1a52");
        /// <summary>
        /// Index 0 is empty so a level number n reads directly as Shell[n]: 1 gives K and 5 gives
        /// O, while a level above 5 is outside the array.
        /// </summary>
        static readonly string[] Shell = { "", "K", "L", "M", "N", "O" };
        /// <summary>
        /// Invariant culture keeps '.' as the decimal point and produces ASCII digits for Bn to
        /// swap, whatever the device locale.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// The current level and both transition endpoints start at level 1.
        /// </summary>
        int _bn = 1, _from = 1, _to = 1;
        static readonly Color[] PlanetCols = { Hex("3a86ff"), Hex("ff7043"), Hex("8d6e63"),
                                                Hex("26c6da"), Hex("fdd835"), Hex("ab47bc") };

        // ---- Bengali number formatting ----
        static string Bn(string s)
        {
            // Capacity equals the input length because each character maps to exactly one
            // character.
            var sb = new StringBuilder(s.Length);
            foreach (char ch in s)
                sb.Append(ch >= '0' && ch <= '9' ? (char)('০' + (ch - '0')) : ch);
            return sb.ToString();
        }

        static string Bn(int v) => Bn(v.ToString(Inv));

        /// <summary>
        /// Formats fixed-point with the given number of decimals and then converts the digits:
        /// F(3.14159, 2) gives "৩.১৪".
        /// </summary>
        static string F(double v, int digits) => Bn(v.ToString("F" + digits, Inv));

        static string Sci(double x, int digits = 2)
        {
            // The exponent is the floor of log10 of the magnitude: for 6.63e-34, log10 is about
            // -33.18, so exp is -34.
            int exp = (int)System.Math.Floor(System.Math.Log10(System.Math.Abs(x)));
            // The mantissa is x divided by 10^exp, here 6.63. The exponent is drawn smaller and
            // raised using TextMeshPro size and voffset tags, giving ৬.৬৩ × ১০ with -৩৪ as a
            // superscript.
            return F(x / System.Math.Pow(10d, exp), digits) + " × ১০<size=78%><voffset=0.48em>" + Bn(exp) + "</voffset></size>";
        }

        // ---- per-model state ----
        bool _trailsOn = true;
        float _speed = 1f;
        enum BState { Idle, Absorb, Jump }
        enum Mode { Ruth, Fall, Bohr, Limit }

        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        class PauseButton { public Image icon; public TextMeshProUGUI label; }

        readonly List<List<Pill>> _speedRows = new List<List<Pill>>();
        class SwitchRow { public Image track; public RectTransform knob; public TextMeshProUGUI state; }

        // ---- stage objects ----
        class Electron { public Transform root; public MeshRenderer body; public Material mat; public Color baseColor, baseEmission; public Transform glow, core; public TrailRenderer trail; public float glowSize; }
        class Orbit { public Transform group; public float a, b, speed, phase; public readonly List<Electron> electrons = new List<Electron>(); }
        class Photon { public Transform root; public Vector3 dir; public float life; }
        class EllipseOrbit { public float e, b, m, w; public Transform el; }

        // ---- controls ----
        class Pill { public Button button; public Image fill, stroke; public TextMeshProUGUI label; public CanvasGroup group; public int style; }
        class QuizCard { public TextMeshProUGUI why; public readonly List<Pill> options = new List<Pill>(); }
        class TabCard { public Image bg, stroke, glow, tagBg; public TextMeshProUGUI title, tag, sub, chevron; }

        struct ColorInfo { public Color color; public string hex, name; public bool vis; }
        struct FrontLabel { public Transform label, anchor; }
        struct StageLight { public Light light; public float local, strength; }

        readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        readonly Dictionary<string, UnityEngine.Object> _assets = new Dictionary<string, UnityEngine.Object>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        readonly List<Transform> _billboards = new List<Transform>();
        readonly List<Orbit> _orbits = new List<Orbit>();
        readonly List<FrontLabel> _frontLabels = new List<FrontLabel>();
        readonly List<StageLight> _lights = new List<StageLight>();
        readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();
        readonly List<EllipseOrbit> _eOrb = new List<EllipseOrbit>();
        readonly List<Pill> _dBtns = new List<Pill>();
        readonly List<TextMeshProUGUI> _fsLabels = new List<TextMeshProUGUI>();
        /// <summary>
        /// These start at level 3, unlike _bn, _from and _to, which start at 1.
        /// </summary>
        int _dsN = 3, _dsFrom = 3, _dsTo = 3;
        readonly List<Pill> _tabs = new List<Pill>();
        readonly List<Pill> _levelBtns = new List<Pill>();
        readonly List<QuizCard> _quizCards = new List<QuizCard>();
        /// <summary>
        /// Both arrays have exactly four slots, the same count as PartObjects.
        /// </summary>
        readonly GameObject[] _ctrlRoots = new GameObject[4];
        readonly GameObject[] _panes = new GameObject[4];
        readonly List<TextMeshProUGUI> _specLabels = new List<TextMeshProUGUI>();
        readonly List<TabCard> _tabCards = new List<TabCard>();
        float _bNucGlow = 0.6f;
        /// <summary>
        /// The length is fixed at 900, which caps how many trail points the buffer can hold.
        /// </summary>
        readonly Vector3[] _trailPts = new Vector3[900];
        float _fallR = 6f;
        readonly List<Photon> _fallPhotons = new List<Photon>();
        float _ceGlowK = 1f;

        /// <summary>
        /// One recorded emission: its wavelength, its colour info, and the levels it went from and
        /// to.
        /// </summary>
        struct Emitted { public float lam; public ColorInfo ci; public int from, to; }
        readonly List<Emitted> _emitted = new List<Emitted>();

        // shell-transition rings and their level labels
        readonly List<MeshRenderer> _shellRings = new List<MeshRenderer>();
        readonly List<TextMeshPro> _shellLabels = new List<TextMeshPro>();

        float _zoom = 1f, _zoomGoal = 1f, _fit = 1f;

        // ---- screen ----
        readonly HashSet<TMP_Text> _sizedTexts = new HashSet<TMP_Text>();
    }
}
