/*
 * Declares the shared state and fixed tables of the ElectroLab partial class: static colors, ion
 * and substance tables, direction sets, shader property ids, inspector settings, empty
 * per-instance collections and small nested data types. Static readonly members are built once
 * when the type is initialized and are shared by every ElectroLab instance. The readonly
 * collections belong to one instance, and readonly fixes only the reference, so their contents can
 * still grow and shrink. The nested types are plain field holders, apart from IonDef's constructor
 * and ECell's computed positions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using DG.Tweening;
using TorsaTra._SSC.Core;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    public partial class ElectroLab : MonoBehaviour
    {
        /// <summary>
        /// Each entry pairs a TextMeshPro with a Transform; the list starts empty.
        /// </summary>
        readonly List<KeyValuePair<TextMeshPro, Transform>> _letters = new List<KeyValuePair<TextMeshPro, Transform>>();
        readonly List<ECell> _cells = new List<ECell>();
        /// <summary>
        /// These are static readonly, so Hex runs once per color when the type is initialized, not
        /// once per frame or per instance.
        /// </summary>
        static readonly Color CPink = Hex("f06aa8"), CPos = Hex("4dabf7"), CNeg = Hex("ff6b6b"), CLeaf = Hex("8ce99a"), CLabel = Hex("ffe8d6");
        /// <summary>
        /// Four unit vectors toward alternating corners of a cube, (1,1,1), (-1,-1,1), (-1,1,-1)
        /// and (1,-1,-1), which are the vertices of a regular tetrahedron around the origin.
        /// </summary>
        static readonly Vector3[] T4 = { Vector3.one.normalized, new Vector3(-1, -1, 1).normalized, new Vector3(-1, 1, -1).normalized, (Vector3.right - Vector3.up - Vector3.forward).normalized };
        /// <summary>
        /// Three unit vectors in the XY plane 120 degrees apart, since 0.866 is about sin 60 and
        /// -0.5 is cos 120.
        /// </summary>
        static readonly Vector3[] PL3 = { Vector3.right, new Vector3(-0.5f, 0.866f, 0), new Vector3(-0.5f, -0.866f, 0) };
        /// <summary>
        /// Three directions 120 degrees apart around the Y axis, each tilted below the XZ plane by
        /// the same -0.33 in y; each has length about 0.996, so they are close to unit length.
        /// </summary>
        static readonly Vector3[] PYR = { new Vector3(0.94f, -0.33f, 0), new Vector3(-0.47f, -0.33f, 0.82f), new Vector3(-0.47f, -0.33f, -0.82f) };
        static readonly Color CElectron = Hex("4dabf7"), COrange = Hex("ffa94d"), CIsoA = Hex("4dabf7"), CIsoB = Hex("ff922b");

		#region content dictionaries

		/// <summary>
		/// Keyed by short ion codes that CdSubs reuses in its ions arrays, so a key used there must
		/// exist here. Each IonDef holds rich-text label markup, a hex color string that the
		/// constructor turns into a Color, a signed integer charge (Cu is 2, SO4 is -2) and a float
		/// r.
		/// </summary>
		static readonly Dictionary<string, IonDef> Ions = new Dictionary<string, IonDef>
        {
            { "Na", new IonDef("Na<sup>+</sup>", "b197fc", 1, .14f) }, { "Cl", new IonDef("Cl<sup>−</sup>", "69db7c", -1, .18f) },
            { "H", new IonDef("H<sup>+</sup>", "f1f3f5", 1, .10f) }, { "OH", new IonDef("OH<sup>−</sup>", "ff8787", -1, .14f) },
            { "Ag", new IonDef("Ag<sup>+</sup>", "e9ecef", 1, .14f) }, { "NO3", new IonDef("NO<sub>3</sub><sup>−</sup>", "4dabf7", -1, .16f) },
            { "Cu", new IonDef("Cu<sup>2+</sup>", "339af0", 2, .14f) }, { "SO4", new IonDef("SO<sub>4</sub><sup>2−</sup>", "fab005", -2, .18f) },
            { "Fe", new IonDef("Fe<sup>2+</sup>", "8ce99a", 2, .14f) }, { "NH4", new IonDef("NH<sub>4</sub><sup>+</sup>", "66d9e8", 1, .15f) },
            { "Ac", new IonDef("CH<sub>3</sub>COO<sup>−</sup>", "ffa94d", -1, .17f) },
        };
        /// <summary>
        /// These three offsets are static and shared by every instance.
        /// </summary>
        static readonly Vector3 CdOff = new Vector3(.5f, -2.65f, 0), CdZoomOff = new Vector3(0, -.85f, 0), CdBulb = new Vector3(1.85f, 5f, 0);
        /// <summary>
        /// Each entry sets k, n, ty, car, cls and x, plus optional fields. ty is "bar", "lat",
        /// "cru" or "bk" in the shown rows. Where ions is set, nums has the same length and pairs
        /// position by position, for example Na with 7 and Cl with 7. Every ions key appears in the
        /// Ions dictionary. L holds 1, 0.95, 0.85, 0.30 or 0 across the rows. Fields a row leaves
        /// out keep their defaults: null strings and arrays, a zero Color and zero numbers.
        /// </summary>
        static readonly CdSub[] CdSubs =
        {
            new CdSub { k = "cu", n = "তামার তার", ty = "bar", col = Hex("d9773a"), L = 1f, car = "ইলেকট্রন", cls = "ইলেকট্রনীয় পরিবাহী",
                x = "তামার ভেতরে ধাতব বন্ধনের মুক্ত ইলেকট্রন চলে বিদ্যুৎ বয়। তামার কোনো রাসায়নিক পরিবর্তন হয় না, এটা ইলেকট্রনীয় পরিবাহী।" },
            new CdSub { k = "gr", n = "গ্রাফাইট দণ্ড", ty = "bar", col = Hex("3d4148"), L = .85f, car = "ইলেকট্রন", cls = "ইলেকট্রনীয় পরিবাহী",
                x = "গ্রাফাইট অধাতু হলেও এতে মুক্ত ইলেকট্রন আছে, তাই ইলেকট্রনীয় পরিবাহী। এজন্যই তড়িৎ বিশ্লেষণে গ্রাফাইট দণ্ড তড়িৎদ্বার হিসেবে ব্যবহার হয়।" },
            new CdSub { k = "nacls", n = "কঠিন NaCl", ty = "lat", L = 0f, car = "কিছুই না", cls = "অপরিবাহী (কঠিন অবস্থায়)",
                x = "কঠিন NaCl-এ আয়ন আছে, কিন্তু জালকে আটকে থাকে; শুধু জায়গায় কাঁপে, সরতে পারে না। তাই বিদ্যুৎ যায় না।" },
            new CdSub { k = "nacll", n = "গলিত NaCl", ty = "cru", L = 1f, ions = new[] { "Na", "Cl" }, nums = new[] { 7, 7 }, car = "আয়ন", cls = "তীব্র তড়িৎ বিশ্লেষ্য",
                x = "গলালে জালক ভেঙে আয়ন মুক্ত হয়: Na<sup>+</sup> যায় − দণ্ডে, Cl<sup>−</sup> যায় + দণ্ডে। আয়ন চলেই বিদ্যুৎ বয়, সাথে দণ্ডে রাসায়নিক পরিবর্তন হয় (পরের সেকশনে দেখুন)।" },
            new CdSub { k = "naclaq", n = "NaCl দ্রবণ", ty = "bk", liq = Hex("d0ebff", .30f), L = .95f, ions = new[] { "Na", "Cl" }, nums = new[] { 6, 6 }, w = 4, car = "আয়ন", cls = "তীব্র তড়িৎ বিশ্লেষ্য",
                x = "পানিতে দ্রবীভূত হলেও আয়নগুলো মুক্ত হয়ে চলতে পারে। NaCl তীব্র তড়িৎ বিশ্লেষ্য: দ্রবণে প্রায় সবটুকু আয়ন হয়ে থাকে।" },
            new CdSub { k = "h2so4", n = "লঘু H<sub>2</sub>SO<sub>4</sub>", ty = "bk", liq = Hex("e3fafc", .30f), L = .95f, ions = new[] { "H", "SO4" }, nums = new[] { 8, 4 }, w = 4, car = "আয়ন", cls = "তীব্র তড়িৎ বিশ্লেষ্য",
                x = "সালফিউরিক এসিড সমযোজী যৌগ, কিন্তু পানিতে আয়নিত হয়ে H<sup>+</sup> আর SO<sub>4</sub><sup>2−</sup> দেয়। তাই তীব্র তড়িৎ বিশ্লেষ্য।" },
            new CdSub { k = "ac", n = "ভিনেগার (CH<sub>3</sub>COOH)", ty = "bk", liq = Hex("fff9db", .30f), L = .30f, ions = new[] { "H", "Ac" }, nums = new[] { 1, 1 }, w = 2, mt = "CH<sub>3</sub>COOH", mc = Hex("ffa94d"), mn = 6, car = "অল্প আয়ন", cls = "মৃদু তড়িৎ বিশ্লেষ্য",
                x = "ইথানয়িক এসিডের খুব অল্প অণু আয়নিত হয়, বেশিরভাগ অক্ষত থাকে। আয়ন কম, তাই বাতি মৃদু। এটা মৃদু তড়িৎ বিশ্লেষ্য।" },
            new CdSub { k = "nh4oh", n = "NH<sub>4</sub>OH দ্রবণ", ty = "bk", liq = Hex("e6fcf5", .30f), L = .30f, ions = new[] { "NH4", "OH" }, nums = new[] { 1, 1 }, w = 2, mt = "NH<sub>4</sub>OH", mc = Hex("66d9e8"), mn = 6, car = "অল্প আয়ন", cls = "মৃদু তড়িৎ বিশ্লেষ্য",
                x = "অ্যামোনিয়াম হাইড্রোক্সাইডও খুব অল্প আয়নিত হয়, তাই মৃদু তড়িৎ বিশ্লেষ্য।" },
            new CdSub { k = "sugar", n = "চিনির দ্রবণ", ty = "bk", liq = Hex("fff4e6", .30f), L = 0f, mt = "C<sub>12</sub>H<sub>22</sub>O<sub>11</sub>", mc = Hex("f1f3f5"), mn = 5, w = 3, car = "কিছুই না", cls = "অপরিবাহী",
                x = "চিনি পানিতে দ্রবীভূত হয় ঠিকই, কিন্তু অণু হিসেবেই থাকে, আয়ন তৈরি করে না। তাই চিনির দ্রবণ অপরিবাহী। দ্রবীভূত হলেই তড়িৎ বিশ্লেষ্য হয় না!" },
            new CdSub { k = "water", n = "বিশুদ্ধ পানি", ty = "bk", liq = Hex("d0ebff", .30f), L = 0f, w = 7, car = "প্রায় কিছুই না", cls = "অপরিবাহী (প্রায়)",
                x = "বিশুদ্ধ পানি খুবই সামান্য আয়নিত হয় (প্রায় ৫৫ কোটি অণুর মধ্যে ১টি), তাই বাতি জ্বলে না। কলের পানিতে দ্রবীভূত লবণ থাকে বলে তা কিছুটা পরিবাহী।" },
        };
        /// <summary>
        /// Three fixed option strings.
        /// </summary>
        static readonly string[] CdOpts = { "উজ্জ্বল জ্বলবে", "মিটমিট করে জ্বলবে", "জ্বলবে না" };
        readonly List<Spark> _sparks = new List<Spark>();
        readonly List<Piece> _confetti = new List<Piece>();
        readonly List<Mote> _motes = new List<Mote>();
        static readonly string[] ConfettiCols = { "a78bfa", "ffd43b", "51cf66", "4dabf7", "ff922b" };
        /// <summary>
        /// Unlike the static tables, these three values are plain instance fields, so they can
        /// change at runtime.
        /// </summary>
        float _cfGravity = 5f, _cfTerminal = 1.1f, _cfFlutter = 0.6f;

        readonly List<Puff> _puffs = new List<Puff>();
		#endregion

		#region guide

		/// <summary>
		/// Instance collections for the guide region; all start empty.
		/// </summary>
		readonly List<GuideRow> _gRows = new List<GuideRow>();
        readonly List<Pill> _gOn = new List<Pill>();
        readonly List<RectTransform> _gTargets = new List<RectTransform>();
        readonly Dictionary<RectTransform, Image> _gHalos = new Dictionary<RectTransform, Image>();
        /// <summary>
        /// Starts as a zero-length array rather than null, so code can read its Length before any
        /// steps are assigned.
        /// </summary>
        string[] _gSteps = new string[0];
        readonly HashSet<string> _gDone = new HashSet<string>();
        readonly List<RectTransform> _gTagTargets = new List<RectTransform>();
        /// <summary>
        /// Each array has four slots, the number of corners that RectTransform.GetWorldCorners
        /// fills. Being static, both buffers are shared by every instance.
        /// </summary>
        static readonly Vector3[] GCorners = new Vector3[4], GCorners2 = new Vector3[4];
		#endregion

		#region runtime data

		/// <summary>
		/// Starts empty and holds UnityEngine.Object references, which the alias on the last using
		/// line picks over System.Object.
		/// </summary>
		readonly List<Object> _owned = new List<Object>();
        readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        readonly List<Transform> _billboards = new List<Transform>();
        readonly List<StageLight> _lights = new List<StageLight>();
        /// <summary>
        /// Pairs each Component with a float.
        /// </summary>
        readonly List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();
        readonly List<FxLight> _fxLights = new List<FxLight>();
        /// <summary>
        /// Maps an int key to a Mesh; starts empty.
        /// </summary>
        readonly Dictionary<int, Mesh> _rocks = new Dictionary<int, Mesh>();
        /// <summary>
        /// Cached ids for the "_BaseColor", "_Color" and "_EmissionColor" material properties, so
        /// setting them by id skips the string lookup on each call.
        /// </summary>
        static readonly int ColorId = Shader.PropertyToID("_BaseColor"), LegacyColorId = Shader.PropertyToID("_Color"), EmissionId = Shader.PropertyToID("_EmissionColor");
        /// <summary>
        /// Matches an opening sup or sub tag directly followed by a closing font tag, and captures
        /// the tag name in group 1.
        /// </summary>
        static readonly Regex FontInSup = new Regex("<(sup|sub)></font>");
        static readonly Color[] StarTints = { new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.9f, 0.92f, 1f) };
        /// <summary>
        /// A fixed world position shared by every instance.
        /// </summary>
        static readonly Vector3 KeySpotPos = new Vector3(2.6f, 9.5f, -7.5f);
		#endregion

		#region exam mode

		readonly List<NaDrop> _moDrops = new List<NaDrop>();
        readonly List<Meter> _moMeters = new List<Meter>();
        /// <summary>
        /// Instance values with default 90, 1 and 1, mutable because they are not readonly.
        /// </summary>
        float _brCv = 90f, _brM = 1f, _brPCl = 1f;
        /// <summary>
        /// Fixed offsets shared by every instance.
        /// </summary>
        static readonly Vector3 MoOff = new Vector3(0f, -1.55f, 0f), BrOff = new Vector3(0f, -1.9f, 0f);

		#endregion


		#region inspector & layout

		/// <summary>
		/// Range only limits the Inspector slider; code can still assign these fields values
		/// outside the range.
		/// </summary>
		[Header("Stage")]
        [Range(0.3f, 2f)] public float stageScale = 1f;
        public Vector3 stageOffset = Vector3.zero;
        public bool showStars = true;
        public bool showBackdrop = true;
        public bool addStageLights = true;
        [Range(0f, 4f)] public float lightIntensity = 1f;
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Range(0.05f, 1.5f)] public float spinSpeed = 0.3f;
        /// <summary>
        /// The tooltip describes the flag; the shown code only declares it with default true.
        /// </summary>
        [Tooltip("Camera always turns and zooms around this section's Target")] public bool orbitAroundTarget = true;
        [Header("Background")] public Color backgroundTop = new Color(0.16f, 0.13f, 0.38f);
        public Color backgroundBottom = new Color(0.010f, 0.012f, 0.050f);
        [Range(0, 1.5f)] public float starBrightness = 0.45f;
        [Header("Result")][Range(1f, 15f)] public float resultSeconds = 5f;

        /// <summary>
        /// Public, so the Inspector can override these defaults per scene object.
        /// </summary>
        [Header("Screen")] public float panelTop = 128f, panelBottom = 128f, panelSide = 24f, panelGap = 16f;
        public float leftPanelWidth = 360f, rightPanelWidth = 400f, bottomReserve = 210, topReserve = 120f;
        public int canvasSortingOrder = 5;

        /// <summary>
        /// Instance state with defaults 1, identity, 4.4 and 3.
        /// </summary>
        float _fit = 1f;
        Quaternion _face = Quaternion.identity;
        float _hw = 4.4f, _hh = 3f;
		#endregion

		#region colors

		/// <summary>
		/// Some colors pass a second argument to Hex and others do not.
		/// </summary>
		static readonly Color CStage = Hex("0b0f22", .94f), CStageInk = Hex("e6e8f7"), CGood = Hex("5fd394"), CBad = Hex("ff8a80"),
          CInfoCard = Hex("141a36"), CPanelCard = Hex("11162d"), CTeal = Hex("e9c46a"), CYellow = Hex("ffd43b", 1f);
        static readonly Color CCard = Hex("151a33"), CInk = Hex("f4f2fb"), CMuted = Hex("aeb4d4"), CLine = Hex("2c3150"), CAccent = Hex("a78bfa"), CAccentSoft = Hex("251f45");
        static readonly Color CRim = Hex("c4b5fd", .2f), CDrop = new Color(.01f, .02f, .07f, .6f),
          CardIdle = Hex("141a35"), CardActive = Hex("2e2463"), CPause = Hex("2a2560");
        /// <summary>
        /// LCol and LSoft both have four entries, so the same index can select one from each.
        /// </summary>
        static readonly Color[] LCol = { Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc") };
        static readonly Color[] LSoft = { Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350") };
        static readonly Color CProton = Hex("e8365a"), CNeutron = Hex("aab3c5"), CAlpha = Hex("ff9f43"), CBeta = Hex("4dabf7"), CGamma = Hex("8ce99a"), CHalo = Hex("ffb300");
        static readonly Vector3 UsOff = new Vector3(0, -1.95f, 0);
        static readonly Vector3 WaOff = new Vector3(0, -1.25f, 0);
        static readonly Color CGold = Hex("ffd43b"), CInner = Hex("7a8aa8");
        static readonly Vector3 SeOff = new Vector3(0f, -1.2f, 0f);
        /// <summary>
        /// Thirteen rows of four strings: key, rich-text ion label, hex color and product text. The
        /// order is the usual reactivity series, with H between Pb and Cu, and the H row is the
        /// only one whose product text differs from its key.
        /// </summary>
        static readonly string[][] SeCat = {
            new[]{"Li","Li<sup>+</sup>","ff8787","Li"}, new[]{"K","K<sup>+</sup>","da77f2","K"}, new[]{"Na","Na<sup>+</sup>","b197fc","Na"},
            new[]{"Mg","Mg<sup>2+</sup>","dee2e6","Mg"}, new[]{"Al","Al<sup>3+</sup>","ced4da","Al"}, new[]{"Zn","Zn<sup>2+</sup>","a5b4c4","Zn"},
            new[]{"Fe","Fe<sup>2+</sup>","8ce99a","Fe"}, new[]{"Sn","Sn<sup>2+</sup>","adb5bd","Sn"}, new[]{"Pb","Pb<sup>2+</sup>","868e96","Pb"},
            new[]{"H","H<sup>+</sup>","f8f9fa","H<sub>2</sub>"}, new[]{"Cu","Cu<sup>2+</sup>","339af0","Cu"}, new[]{"Ag","Ag<sup>+</sup>","e9ecef","Ag"},
            new[]{"Au","Au<sup>3+</sup>","fab005","Au"} };
        /// <summary>
        /// Six rows in the same four-column layout as SeCat; the NO3 and SO4 rows use a dash as
        /// their product text.
        /// </summary>
        static readonly string[][] SeAn = {
            new[]{"NO3","NO<sub>3</sub><sup>−</sup>","4dabf7","—"}, new[]{"SO4","SO<sub>4</sub><sup>2−</sup>","fab005","—"},
            new[]{"Cl","Cl<sup>−</sup>","69db7c","Cl<sub>2</sub>"}, new[]{"Br","Br<sup>−</sup>","e8590c","Br<sub>2</sub>"},
            new[]{"I","I<sup>−</sup>","9775fa","I<sub>2</sub>"}, new[]{"OH","OH<sup>−</sup>","ff8787","O<sub>2</sub>"} };
        readonly List<SeNode> _seNodes = new List<SeNode>();
        readonly List<SeNode> _seSel = new List<SeNode>();
        /// <summary>
        /// A field initializer cannot reach instance members, so NewRounds must be static and runs
        /// once for each new instance.
        /// </summary>
        SeRound[] _seRounds = NewRounds();
        /// <summary>
        /// Starts at -1, which is not a valid index into _seRounds.
        /// </summary>
        int _seRi = -1;

        /// <summary>
        /// Four entries, the same count as the _ctrlRoots and _panes arrays.
        /// </summary>
        static readonly string[] PartObjects = { "Conductor and Electrolyte", "Electrolysis of Sodium Chloride", "Electrolysis of Water and Series", "Uses of Electrolysis" };
		#endregion

		#region runtime components

		/// <summary>
		/// Two-slot arrays, so valid indices are 0 and 1.
		/// </summary>
		readonly Transform[] _cdProbe = new Transform[2], _cdTip = new Transform[2];
        readonly List<EIon> _cdParts = new List<EIon>();
        readonly List<MeshRenderer> _cdEDots = new List<MeshRenderer>();
        readonly List<Vector3> _cdLat = new List<Vector3>();
        readonly List<Transform> _cdLatT = new List<Transform>();
        /// <summary>
        /// Instance values starting at 1 and 2.6.
        /// </summary>
        float _cdYb = 1f, _cdY = 2.6f;
        readonly Dictionary<string, int> _cdPick = new Dictionary<string, int>();
        readonly HashSet<string> _cdDone = new HashSet<string>();
        readonly List<List<TextMeshProUGUI>> _cdRows = new List<List<TextMeshProUGUI>>();
        /// <summary>
        /// Starts at -1, which is not a valid list index.
        /// </summary>
        int _cdGvPick = -1;
        /// <summary>
        /// Groups a fill RectTransform, its Image and a value label.
        /// </summary>
        class Meter { public RectTransform fill; public Image fillImg; public TextMeshProUGUI value; }
        /// <summary>
        /// One declaration creates two separate empty lists.
        /// </summary>
        readonly List<Meter> _plMeters = new List<Meter>(), _rfMeters = new List<Meter>();
        readonly List<Pill> _actions = new List<Pill>();
        readonly List<TabCard> _tabCards = new List<TabCard>();
        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        bool _usSpoonC = true;
        float _usAgM = 1f, _usSpM = 1f, _usAgI = 1f, _usAnM = 1f;
        float _usCath = .3f;
        /// <summary>
        /// Both arrays have four slots, matching the four PartObjects entries.
        /// </summary>
        readonly GameObject[] _ctrlRoots = new GameObject[4];
        readonly GameObject[] _panes = new GameObject[4];
        string _tipText = "";
        readonly List<Transform> _usSpecks = new List<Transform>();
        /// <summary>
        /// Two separate Vector3 lists in one declaration; with _usSpecks and _usSpeckFall they form
        /// four lists that start empty.
        /// </summary>
        readonly List<Vector3> _usSpeckBase = new List<Vector3>(), _usSpeckTgt = new List<Vector3>();
        readonly List<bool> _usSpeckFall = new List<bool>();
        /// <summary>
        /// Two slots each, indices 0 and 1.
        /// </summary>
        readonly MeshRenderer[] _waWater = new MeshRenderer[2], _waGas = new MeshRenderer[2];
        readonly List<Meter> _waMeters = new List<Meter>();
		#endregion

		#region data types

		/// <summary>
		/// A struct, so it is copied whenever it is read from the Ions dictionary; changing a copy
		/// leaves the stored entry unchanged.
		/// </summary>
		struct IonDef
        {
            /// <summary>
            /// t holds rich-text label markup, c the converted color, q the signed charge and r a
            /// float.
            /// </summary>
            public string t; public Color c; public int q; public float r;
            public IonDef(string t, string c, int q, float r) { this.t = t; this.c = Hex(c); this.q = q; this.r = r; }
        }
        /// <summary>
        /// born starts at 1; the other fields keep their defaults until set.
        /// </summary>
        class EIon { public Transform t; public MeshRenderer b; public string k; public int q; public float r; public Vector3 v; public Mol mol; public float born = 1f; }
        /// <summary>
        /// cb is an optional callback that takes a Vector3; it stays null unless assigned.
        /// </summary>
        class EBub { public MeshRenderer m; public float v; public int side; public bool on; public Action<Vector3> cb; }
        /// <summary>
        /// Holds three points a, b and c plus two floats.
        /// </summary>
        class EAnim { public MeshRenderer e; public TextMeshPro l; public Vector3 a, b, c; public float u, y0; }
        /// <summary>
        /// State for one cell: transforms, electrodes, flags, callbacks and collections. The layout
        /// floats have defaults here.
        /// </summary>
        class ECell
        {
            public Transform g, ions, fx, battery; public Vessel beaker; public MeshRenderer melt;
            public bool low, on, rev; public float I, clk; public Vector3[] wire; public TextMeshPro eLab;
            public Func<int, EIon, bool> dis; public Func<int, float> bubTop; public Func<float, float> yTop;
            /// <summary>
            /// With the default ex of 0.85, AX is -0.85 when rev is false and 0.85 when rev is
            /// true; CX is always its negation, so setting rev swaps the two sides.
            /// </summary>
            public float AX => rev ? ex : -ex;
            public float CX => rev ? -ex : ex;
            /// <summary>
            /// With the defaults eY0 0.3 and eH 2.75, ET is 0.3 when low is true and 3.05
            /// otherwise.
            /// </summary>
            public float ET => low ? eY0 : eY0 + eH;
            /// <summary>
            /// Two slots, each holding a MeshRenderer.
            /// </summary>
            public readonly MeshRenderer[] els = new MeshRenderer[2];
            public float ex = .85f, R = 1.5f, liqTop = 1.9f, eY0 = .3f, eH = 2.75f, BY = 4.15f, pull = 1.6f, eW = .3f, labY = 3.35f, spd = 1f;
            public readonly List<EIon> list = new List<EIon>();
            public readonly List<EBub> bubs = new List<EBub>();
            public readonly List<EAnim> anims = new List<EAnim>();
            /// <summary>
            /// Both entries start at -9, far below any non-negative time or value.
            /// </summary>
            public readonly float[] last = { -9f, -9f };
            public readonly List<MeshRenderer> dots = new List<MeshRenderer>();
            public readonly List<float> dotS = new List<float>();
            /// <summary>
            /// Two-slot arrays, indices 0 and 1.
            /// </summary>
            public readonly TextMeshPro[] pol = new TextMeshPro[2], term = new TextMeshPro[2];
        }
        /// <summary>
        /// Plain data holder for one CdSubs row; fields the row does not set keep their default
        /// values.
        /// </summary>
        class CdSub { public string k, n, ty, car, cls, x, mt; public Color col, liq; public float L; public string[] ions; public int[] nums; public Color mc; public int mn, w; }
        class Spark { public Transform t; public MeshRenderer r; public Vector3 v; public float life, max, size, drag; public Color c; }
        class Piece
        {
            public Transform t; public MeshRenderer r; public Vector3 v; public float life; public Color c; public Vector3 axis;
            public float spin, phase, sway, max; public Vector3 size; public bool spark; public Quaternion rot;
        }
        class Nucleon { public MeshRenderer r; public Vector3 home; public bool p, gone; public float ph, flash; }
        class Mote { public Transform t; public MeshRenderer r; public Vector3 home, amp; public float ph, sp, size, a; public Color c; }
        /// <summary>
        /// wait defaults to 3.5; the delegates and arrays are null unless a question sets them.
        /// </summary>
        class Qs
        {
            public string q, how, ex; public string[] o; public int c;
            public Func<bool> chk; public Action after; public Func<Pill[]> dock; public Func<RectTransform[]> panel;
            public float wait = 3.5f;
        }
		#endregion
	}
}
