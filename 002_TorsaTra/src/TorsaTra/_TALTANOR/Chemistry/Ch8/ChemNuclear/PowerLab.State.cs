/*
 * Holds the shared state of the PowerLab behaviour and a few small helpers. It keeps fields,
 * lookup tables and tuning values for each lab section: galvanic cell, dry cell, fuel cell,
 * glucose meter, nuclear reactions, LED cell, salt thermometer, fission and chain reaction. It
 * also holds the inspector settings, the colour palette and the small nested classes that hold
 * per-object animation data. MarkPills and MarkMulti restyle answer pills for single-choice and
 * multi-choice questions, before and after the answer is revealed. The class runs in Edit mode too
 * (ExecuteAlways), and DefaultExecutionOrder(1000) makes its callbacks run after scripts left at
 * the default order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using EventTrigger = UnityEngine.EventSystems.EventTrigger;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    /// <summary>
    /// Lab stage: Galvanic cell, dry cell, fuel cell and glucose meter,
    /// nuclear reactions and an electricity virtual lab.
    /// </summary>
    [ExecuteAlways, DefaultExecutionOrder(1000)]
    public partial class PowerLab : MonoBehaviour
    {
        /// <summary>
        /// Restyles a single-choice answer row. Every pill is first switched off. Once revealed,
        /// every pill except the right one and the picked one is disabled, and all buttons stop
        /// taking clicks. Example with four pills, right = 2 and picked = 0: pill 0 gets the
        /// wrong-answer fill, pill 2 gets the right-answer fill, and pills 1 and 3 are disabled.
        /// Passing picked = -1 matches no index, so only the right pill keeps its enabled look.
        /// </summary>
        void MarkPills(List<Pill> pills, bool revealed, int right, int picked)
        {
            // A null list is a no-op, so callers can pass a row that has not been built.
            if (pills == null) { return; }
            for (int i = 0; i < pills.Count; i++)
            {
                SetPillOn(pills[i], false);
                // Before reveal this passes false, so pills disabled by an earlier reveal become
                // usable again.
                SetPillDisabled(pills[i], revealed && i != right && i != picked);
                if (pills[i].button) { pills[i].button.interactable = !revealed; }
                // The right index is tested first, so when picked equals right the pill shows only
                // the right-answer colour.
                if (revealed)
                {
                    if (i == right) { pills[i].fill.color = Hex("2f9e44"); }
                    else if (i == picked) { pills[i].fill.color = Hex("6b2027"); }
                }
            }
        }

        /// <summary>
        /// Multi-choice variant of MarkPills. chosen must not be null, because Contains is called
        /// on it for every pill. Before reveal, a pill shows as on when its index is in chosen.
        /// After reveal, the on state is cleared, every index in right gets the right-answer fill
        /// whether chosen or not, chosen indices outside right get the wrong-answer fill, and
        /// unchosen wrong pills fade to alpha 0.4.
        /// </summary>
        void MarkMulti(List<Pill> pills, HashSet<int> chosen, bool revealed, ICollection<int> right)
        {
            if (pills == null) { return; }
            for (int i = 0; i < pills.Count; i++)
            {
                bool on = chosen.Contains(i);
                // The on highlight is suppressed once revealed, so the result colours are not
                // mixed with the selection style.
                SetPillOn(pills[i], on && !revealed);
                SetPillDisabled(pills[i], false);
                if (pills[i].button) { pills[i].button.interactable = !revealed; }
                if (revealed)
                {
                    // Right answers are marked even if the learner missed them, which shows the
                    // full answer set.
                    if (right.Contains(i)) { pills[i].fill.color = Hex("2f9e44"); }
                    else if (on) { pills[i].fill.color = Hex("6b2027"); }
                    else { pills[i].group.alpha = 0.4f; }
                }
            }
        }

        /// <summary>
        /// Wraps text in a TextMeshPro rich-text colour tag, giving it the fixed highlight tint
        /// used for quoted terms.
        /// </summary>
        static string Q(string s) { return "<color=#A9CFC9>" + s + "</color>"; }

        // ================= FUEL CELL =================
        readonly List<FcP> _fcList = new List<FcP>();
        readonly List<MeshRenderer> _fcDots = new List<MeshRenderer>();
        readonly List<float> _fcDotS = new List<float>();
        float _fcH2 = 0.7f;
        bool _fcO2 = true;

        // ================= GLUCOSE METER =================
        readonly List<GlHex> _glHex = new List<GlHex>();
        readonly List<GlE> _glEs = new List<GlE>();
        int _glGlu = 100;
        readonly List<int> _glReads = new List<int>();
        readonly List<List<TextMeshProUGUI>> _glRows = new List<List<TextMeshProUGUI>>();

        readonly List<KeyValuePair<TextMeshPro, Transform>> _letters = new List<KeyValuePair<TextMeshPro, Transform>>();
        readonly List<ECell> _cells = new List<ECell>();

        // ================= DRY CELL =================
        readonly List<Transform> _drHot = new List<Transform>();
        readonly List<TextMeshPro> _drTags = new List<TextMeshPro>();
        readonly List<MeshRenderer> _drGrains = new List<MeshRenderer>();
        readonly List<MeshRenderer> _drLeak = new List<MeshRenderer>();
        readonly List<MeshRenderer> _drDots = new List<MeshRenderer>();
        readonly List<float> _drDotS = new List<float>();
        bool _drCutOn = true;
        /// <summary>
        /// -1 lies outside the six-entry DrPartNames range, so it can stand for no part selected.
        /// </summary>
        int _drSel = -1;

        /// <summary>
        /// Section offsets such as DrOff, GvOff, LbOff, NkOff and ApOff each shift their section's
        /// content down by a fixed amount of about 2.3 to 2.75 units.
        /// </summary>
        static readonly Vector3 DrOff = new Vector3(0f, -2.45f, 0f);
        /// <summary>
        /// Six part labels. They share their index with DrPartInfo, which also has six entries.
        /// </summary>
        static readonly string[] DrPartNames = { "পিতলের টুপি (+)", "কার্বন দণ্ড", "কাই (পেস্ট)", "দস্তার কৌটা", "বাইরের মোড়ক", "নিচের প্লেট (−)" };
        /// <summary>
        /// Rich-text descriptions that use TextMeshPro &lt;b&gt;, &lt;sub&gt; and &lt;sup&gt; tags,
        /// one for each entry of DrPartNames and in the same order.
        /// </summary>
        static readonly string[] DrPartInfo = {
            "<b>পিতলের টুপি:</b> কার্বন দণ্ডের মাথায় লাগানো, এটাই ব্যাটারির <b>ধনাত্মক (+) প্রান্ত</b>। টর্চের বাতির মাঝের বিন্দু এখানে লাগে।",
            "<b>কার্বন দণ্ড (ক্যাথোড, +):</b> নিজে বিক্রিয়ায় খরচ হয় না, শুধু ইলেকট্রন পৌঁছে দেয়। এর চারপাশে MnO<sub>2</sub> আর NH<sub>4</sub><sup>+</sup> ইলেকট্রন নিয়ে বিজারিত হয়।",
            "<b>কাই (পেস্ট):</b> MnO<sub>2</sub>, NH<sub>4</sub>Cl, ZnCl<sub>2</sub>, কার্বনের গুঁড়া আর অল্প পানির ঘন মিশ্রণ। তরল নেই বলে উল্টে ধরলেও কিছু পড়ে না: তাই নাম <b>ড্রাই সেল</b>।",
            "<b>দস্তার কৌটা (অ্যানোড, −):</b> নিজেই জারিত হয়: Zn → Zn<sup>2+</sup> + 2e<sup>−</sup>। ব্যবহারের সাথে সাথে কৌটা পাতলা হয়, অনেক পুরনো হলে ফুটো হয়ে কাই বেরিয়ে আসে।",
            "<b>বাইরের মোড়ক:</b> কাগজ বা প্লাস্টিকের আবরণ, ভেতরের দস্তাকে আলাদা রাখে আর লেখা থাকে: ১.৫ ভোল্ট।",
            "<b>নিচের প্লেট:</b> দস্তার কৌটার সাথে লাগানো ধাতব প্লেট, এটাই ব্যাটারির <b>ঋণাত্মক (−) প্রান্ত</b>। টর্চের স্প্রিং এখানে চাপ দেয়।"
        };

        // ================= NUCLEAR REACTIONS =================
        readonly List<Spark> _sparks = new List<Spark>();
        readonly List<Piece> _confetti = new List<Piece>();
        readonly List<Mote> _motes = new List<Mote>();
        /// <summary>
        /// Five hex colours for confetti pieces. Hex converts them when needed, so this table stays
        /// as strings.
        /// </summary>
        static readonly string[] ConfettiCols = { "a78bfa", "ffd43b", "51cf66", "4dabf7", "ff922b" };
        float _cfGravity = 5f, _cfTerminal = 1.1f, _cfFlutter = 0.6f;
        readonly List<Puff> _puffs = new List<Puff>();
        static readonly Color CProton = Hex("e8365a"), CNeutron = Hex("aab3c5");
        static readonly Color CAlpha = Hex("ff9f43"), CBeta = Hex("4dabf7"), CGamma = Hex("8ce99a");

        // ================= GALVANIC CELL =================
        readonly Vessel[] _gvBk = new Vessel[2];
        readonly MeshRenderer[] _gvRod = new MeshRenderer[2];
        readonly TextMeshPro[] _gvSym = new TextMeshPro[2];
        readonly TextMeshPro[] _gvSalt = new TextMeshPro[2];
        readonly TextMeshPro[] _gvPol = new TextMeshPro[2];
        readonly TextMeshPro[] _gvImb = new TextMeshPro[2];
        static readonly Vector3 GvOff = new Vector3(0f, -2.75f, 0f);
        readonly List<MeshRenderer> _gvDots = new List<MeshRenderer>();
        readonly List<float> _gvDotS = new List<float>();
        /// <summary>
        /// Seven metal half-cells. Each has k, the symbol key, which is also a key in Ions. It has
        /// z, the ion charge, and e, its standard reduction potential in volts, ordered from Mg at
        /// -2.37 up to Ag at 0.80. It also has rod and solution colours, a solution alpha and the
        /// salt's rich-text formula. ani names the salt's anion and is also an Ions key (SO4 or
        /// NO3).
        /// </summary>
        static readonly GvMetal[] GvMetals = {
            new GvMetal { k = "Mg", n = "ম্যাগনেসিয়াম", z = 2, e = -2.37f, rod = Hex("e9ecef"), liq = Hex("f8f9fa"), liqA = 0.14f, salt = "MgSO<sub>4</sub>", ani = "SO4" },
            new GvMetal { k = "Zn", n = "জিংক",          z = 2, e = -0.76f, rod = Hex("9fb3c8"), liq = Hex("f1f3f5"), liqA = 0.14f, salt = "ZnSO<sub>4</sub>", ani = "SO4" },
            new GvMetal { k = "Fe", n = "লোহা",          z = 2, e = -0.44f, rod = Hex("868e96"), liq = Hex("8ce99a"), liqA = 0.28f, salt = "FeSO<sub>4</sub>", ani = "SO4" },
            new GvMetal { k = "Ni", n = "নিকেল",         z = 2, e = -0.25f, rod = Hex("b5b8a8"), liq = Hex("51cf66"), liqA = 0.38f, salt = "NiSO<sub>4</sub>", ani = "SO4" },
            new GvMetal { k = "Pb", n = "সিসা",          z = 2, e = -0.13f, rod = Hex("6c757d"), liq = Hex("f1f3f5"), liqA = 0.14f, salt = "Pb(NO<sub>3</sub>)<sub>2</sub>", ani = "NO3" },
            new GvMetal { k = "Cu", n = "কপার",          z = 2, e =  0.34f, rod = Hex("d9773a"), liq = Hex("1c7ed6"), liqA = 0.55f, salt = "CuSO<sub>4</sub>", ani = "SO4" },
            new GvMetal { k = "Ag", n = "সিলভার",        z = 1, e =  0.80f, rod = Hex("dee2e6"), liq = Hex("f8f9fa"), liqA = 0.14f, salt = "AgNO<sub>3</sub>", ani = "NO3" },
        };
        /// <summary>
        /// Indices into GvMetals: index 1 is Zn and index 5 is Cu. Their potentials, -0.76 and
        /// 0.34, differ by 1.10 V.
        /// </summary>
        int _gvL = 1, _gvR = 5; // Zn on the left, Cu on the right
        static readonly Color CHalo = Hex("ffb300");
        bool _gvBrOn = true;
        readonly List<Vector3> _gvBrPath = new List<Vector3>();
        readonly List<EIon> _gvBrIons = new List<EIon>();
        readonly List<float> _gvBrS = new List<float>();
        float _gvLastA = -9f, _gvLastC = -9f;
        readonly List<EIon>[] _gvSide = { new List<EIon>(), new List<EIon>() }; // ions in each beaker
        readonly List<EIon>[] _gvAni = { new List<EIon>(), new List<EIon>() }; // anions per side
        readonly List<EIon>[] _gvBrIn = { new List<EIon>(), new List<EIon>() }; // ions riding the bridge into each side
        readonly List<GvMove> _gvMv = new List<GvMove>();
        readonly List<GvFloat> _gvFl = new List<GvFloat>();
        readonly List<Transform> _gvDeps = new List<Transform>();
        /// <summary>
        /// These dictionaries and sets are keyed by string, so each key keeps its own pick, done,
        /// solved, order and tried state independently.
        /// </summary>
        readonly Dictionary<string, int> _gvPick = new Dictionary<string, int>();
        readonly HashSet<string> _gvDone = new HashSet<string>();
        readonly HashSet<string> _gvSolved = new HashSet<string>();
        readonly Dictionary<string, int[]> _gvOrder = new Dictionary<string, int[]>();
        readonly Dictionary<string, HashSet<int>> _gvTried = new Dictionary<string, HashSet<int>>();
        /// <summary>
        /// Static four-element buffers, so the same two arrays are shared by every PowerLab
        /// instance.
        /// </summary>
        static readonly Vector3[] GCorners = new Vector3[4];
        static readonly Vector3[] GCorners2 = new Vector3[4];
        /// <summary>
        /// Shader.PropertyToID caches integer IDs, so colour writes avoid hashing the property name
        /// on each call. _BaseColor is the URP Lit colour and _Color is the built-in pipeline's
        /// colour property.
        /// </summary>
        static readonly int ColorId = Shader.PropertyToID("_BaseColor");
        static readonly int LegacyColorId = Shader.PropertyToID("_Color");
        static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
        readonly List<GuideRow> _gRows = new List<GuideRow>();
        readonly List<Pill> _gOn = new List<Pill>();
        readonly List<RectTransform> _gTargets = new List<RectTransform>();
        readonly Dictionary<RectTransform, Image> _gHalos = new Dictionary<RectTransform, Image>();
        string[] _gSteps = new string[0];
        readonly HashSet<string> _gDone = new HashSet<string>();
        readonly List<RectTransform> _gTagTargets = new List<RectTransform>();
        readonly List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        readonly Dictionary<string, UnityEngine.Object> _assets = new Dictionary<string, UnityEngine.Object>();
        readonly Dictionary<string, int> _occ = new Dictionary<string, int>();
        readonly List<Transform> _billboards = new List<Transform>();
        readonly List<StageLight> _lights = new List<StageLight>();
        readonly List<KeyValuePair<UnityEngine.Component, float>> _widths = new List<KeyValuePair<UnityEngine.Component, float>>();

        /// <summary>
        /// Stores an Sp built from t, bent and pyr in a.d under key k. bent and pyr default to
        /// false when omitted, and a is passed by ref.
        /// </summary>
        static void AddSpec(string k, Nd t, [Optional, DefaultParameterValue(false)] bool bent, [Optional, DefaultParameterValue(false)] bool pyr, ref SpecTable a) { a.d[k] = new Sp { t = t, bent = bent, pyr = pyr }; }

        // ================= LED CELL =================
        static readonly Vector3 LbOff = new Vector3(0f, -2.3f, 0f);
        /// <summary>
        /// Six build-step captions. _ldDone holds one flag for each of them, so the two arrays must
        /// stay the same length.
        /// </summary>
        static readonly string[] LedSteps = {
            "১. বাঁ বিকারে ZnSO₄ দ্রবণ ঢালুন",
            "২. ZnSO₄-এ দস্তার পাত ডোবান",
            "৩. ডান বিকারে CuSO₄ দ্রবণ ঢালুন",
            "৪. CuSO₄-এ কপারের পাত ডোবান",
            "৫. ভেজা কাগজের সেতু দিন",
            "৬. তার দিয়ে LED জুড়ুন"
        };
        readonly Vessel[] _ldBk = new Vessel[2];
        readonly Transform[] _ldBottle = new Transform[2];
        readonly Transform[] _ldStrip = new Transform[2]; // zinc and copper strips
        readonly Vector3[] _ldStripHome = new Vector3[2];
        readonly Vector3[] _ldStripIn = new Vector3[2];
        readonly Quaternion[] _ldStripRot = new Quaternion[2];
        readonly List<MeshRenderer> _ldDots = new List<MeshRenderer>();
        readonly List<float> _ldDotS = new List<float>();
        readonly bool[] _ldDone = new bool[6]; // one per build step
        int _ldAnim = -1;

        // ================= SALT THERMOMETER =================
        static readonly Salt[] Salts = {
            new Salt { k = "NH4Cl", n = "অ্যামোনিয়াম ক্লোরাইড", f = "NH<sub>4</sub>Cl", M = 53.49f, H = 14780f, sgn = -1, c = Hex("f8f9fa") },
            new Salt { k = "CaO", n = "চুন (ক্যালসিয়াম অক্সাইড)", f = "CaO", M = 56.08f, H = 65200f, sgn = 1, c = Hex("e9e3d5") },
        };
        static readonly Vector3 KeySpotPos = new Vector3(2.6f, 9.5f, -7.5f);
        readonly List<Transform> _thSpeckList = new List<Transform>();
        readonly List<Vector2> _thPts = new List<Vector2>();
        /// <summary>
        /// Starting values for the salt thermometer: sample mass 10, start temperature 25 and _thRm
        /// 10.
        /// </summary>
        float _thMass = 10f;
        float _thT0 = 25f;
        int _thRm = 10;
        float _thR0 = 25f, _thR1 = 19f;
        readonly List<List<TextMeshProUGUI>> _thRows = new List<List<TextMeshProUGUI>>();

        // ================= FISSION =================
        readonly Transform[] _fiOut = new Transform[3];
        readonly Vector3[] _fiOutV = new Vector3[3];

        // ================= CHAIN REACTION =================
        readonly List<NkN> _chN = new List<NkN>();
        readonly List<NkFuel> _chFuel = new List<NkFuel>();
        static readonly Vector3 NkOff = new Vector3(0f, -2.5f, 0f);
        /// <summary>
        /// _chRods and _chRodX both hold five entries, sized for the same five rods.
        /// </summary>
        readonly Transform[] _chRods = new Transform[5];
        readonly float[] _chRodX = new float[5];
        /// <summary>
        /// A fixed 90-slot float history buffer for the chain-reaction section.
        /// </summary>
        readonly float[] _chHist = new float[90];
        float _chRod = 0.5f, _chK = 1f;
        static readonly Vector3 ChCore = new Vector3(-1.55f, 2.25f, 0f);
        bool _chMod = true;

        float _fuTemp = 0.3f;
        readonly List<NkN> _fuSparks = new List<NkN>();
        readonly List<Vector3> _chPend = new List<Vector3>();
        readonly List<FxLight> _fxLights = new List<FxLight>();
        readonly Dictionary<int, Mesh> _rocks = new Dictionary<int, Mesh>();

        readonly List<Pill> _actions = new List<Pill>();
        readonly List<TabCard> _tabCards = new List<TabCard>();
        readonly List<PauseButton> _pauseBtns = new List<PauseButton>();
        /// <summary>
        /// _ctrlRoots and _panes both have five slots, the same count as the five section names in
        /// PartObjects.
        /// </summary>
        readonly GameObject[] _ctrlRoots = new GameObject[5];
        readonly GameObject[] _panes = new GameObject[5];

        string _tipText = "";

        static readonly Vector3 ApOff = new Vector3(0f, -2.4f, 0f);
        static readonly Color CPink = Hex("f06aa8"), CPos = Hex("4dabf7"), CNeg = Hex("ff6b6b"), CLeaf = Hex("8ce99a"), CLabel = Hex("ffe8d6");
        /// <summary>
        /// Four unit vectors to alternate corners of a cube, which are tetrahedral directions. The
        /// dot product of the first two is (1·-1 + 1·-1 + 1·1)/3 = -1/3, an angle of about 109.5
        /// degrees.
        /// </summary>
        static readonly Vector3[] T4 = { new Vector3(1f, 1f, 1f).normalized, new Vector3(-1f, -1f, 1f).normalized, new Vector3(-1f, 1f, -1f).normalized, new Vector3(1f, -1f, -1f).normalized };
        /// <summary>
        /// Three unit vectors in the XY plane, 120 degrees apart (0.866 ≈ √3/2), giving a trigonal
        /// planar layout.
        /// </summary>
        static readonly Vector3[] PL3 = { new Vector3(1f, 0f, 0f), new Vector3(-0.5f, 0.866f, 0f), new Vector3(-0.5f, -0.866f, 0f) };
        /// <summary>
        /// Three roughly unit vectors that tilt down by y = -0.33, for a pyramidal layout. The dot
        /// product of the first two is -0.4418 + 0.1089 ≈ -0.333, so they are also about 109.5
        /// degrees apart.
        /// </summary>
        static readonly Vector3[] PYR = { new Vector3(0.94f, -0.33f, 0f), new Vector3(-0.47f, -0.33f, 0.82f), new Vector3(-0.47f, -0.33f, -0.82f) };

        /// <summary>
        /// Ion display data: t is the rich-text label, c is the colour converted once from hex in
        /// the constructor, q is the signed charge and r is the radius.
        /// </summary>
        struct IonDef { public string t; public Color c; public int q; public float r; public IonDef(string t, string c, int q, float r) { this.t = t; this.c = Hex(c); this.q = q; this.r = r; } }
        /// <summary>
        /// Ion table keyed by short symbol. The keys cover every k and ani used in GvMetals, and
        /// each charge matches the metal's z, for example Ag at +1 and Cu at +2.
        /// </summary>
        static readonly Dictionary<string, IonDef> Ions = new Dictionary<string, IonDef> {
            { "Na", new IonDef("Na<sup>+</sup>", "b197fc", 1, 0.140f) },
            { "Cl", new IonDef("Cl<sup>−</sup>", "69db7c", -1, 0.180f) },
            { "H",  new IonDef("H<sup>+</sup>", "f1f3f5", 1, 0.100f) },
            { "OH", new IonDef("OH<sup>−</sup>", "ff8787", -1, 0.140f) },
            { "Ag", new IonDef("Ag<sup>+</sup>", "e9ecef", 1, 0.140f) },
            { "NO3",new IonDef("NO<sub>3</sub><sup>−</sup>", "4dabf7", -1, 0.160f) },
            { "Cu", new IonDef("Cu<sup>2+</sup>", "339af0", 2, 0.140f) },
            { "SO4",new IonDef("SO<sub>4</sub><sup>2−</sup>", "fab005", -2, 0.180f) },
            { "Fe", new IonDef("Fe<sup>2+</sup>", "8ce99a", 2, 0.140f) },
            { "NH4",new IonDef("NH<sub>4</sub><sup>+</sup>", "66d9e8", 1, 0.150f) },
            { "Ac", new IonDef("CH<sub>3</sub>COO<sup>−</sup>", "ffa94d", -1, 0.170f) },
            { "Mg", new IonDef("Mg<sup>2+</sup>", "e9ecef", 2, 0.140f) },
            { "Zn", new IonDef("Zn<sup>2+</sup>", "a5b4c4", 2, 0.140f) },
            { "Ni", new IonDef("Ni<sup>2+</sup>", "69db7c", 2, 0.140f) },
            { "Pb", new IonDef("Pb<sup>2+</sup>", "adb5bd", 2, 0.150f) },
            { "K",  new IonDef("K<sup>+</sup>", "b197fc", 1, 0.140f) },
            { "Ca", new IonDef("Ca<sup>2+</sup>", "dee2e6", 2, 0.150f) },
        };

        // ===================================================================
        // STAGE
        // ===================================================================
        [Header("Stage"), Range(0.3f, 2f)]
        public float stageScale = 1f;
        public Vector3 stageOffset = Vector3.zero;
        public bool showStars = true;
        public bool showBackdrop = true;
        public bool addStageLights = true;
        [Range(0f, 4f)] public float lightIntensity = 1f;
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Range(0.05f, 1.5f)] public float spinSpeed = 0.3f;
        /// <summary>
        /// When set, the camera turns and zooms around the current section's target.
        /// </summary>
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
        public int canvasSortingOrder = 5;

        float _fit = 1f;
        Quaternion _face = Quaternion.identity;
        float _hw = 4.4f, _hh = 3f;

        // ================= PALETTE =================
        static readonly Color[] StarTints = { new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.9f, 0.92f, 1f) };
        static readonly Color CCard = Hex("151a33"), CInk = Hex("f4f2fb"), CMuted = Hex("aeb4d4"), CLine = Hex("2c3150");
        static readonly Color CAccent = Hex("a78bfa"), CAccentSoft = Hex("251f45");
        static readonly Color CStage = Hex("0b0f22", 0.94f), CStageInk = Hex("e6e8f7");
        static readonly Color CGood = Hex("5fd394"), CBad = Hex("ff8a80");
        static readonly Color CInfoCard = Hex("141a36"), CPanelCard = Hex("11162d");
        static readonly Color CTeal = Hex("e9c46a"), CYellow = Hex("ffd43b");
        static readonly Color CRim = Hex("c4b5fd", 0.2f);
        static readonly Color CDrop = new Color(0.01f, 0.02f, 0.07f, 0.6f);
        static readonly Color CardIdle = Hex("141a35"), CardActive = Hex("2e2463"), CPause = Hex("2a2560");
        /// <summary>
        /// LCol and LSoft each hold four colours, so an index below four is valid in both.
        /// </summary>
        static readonly Color[] LCol = { Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc") };
        static readonly Color[] LSoft = { Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350") };
        static readonly Color CElectron = Hex("4dabf7");
        static readonly Color CIsoA = Hex("4dabf7"), CIsoB = Hex("ff922b");
        static readonly Color COrange = Hex("ffa94d");
        /// <summary>
        /// Display names of the five lab sections, in tab order.
        /// </summary>
        static readonly string[] PartObjects = { "Galvanic Cell", "Dry Cell", "Fuel Cell and Glucose Meter", "Nuclear Reactions", "Electricity Virtual Lab" };
        static readonly Color CGold = Hex("ffd43b");
        static readonly Color CInner = Hex("7a8aa8");

        /// <summary>
        /// One moving fuel-cell particle: its transform, a kind code, the target it moves to,
        /// speed, remaining life, and a flag to hold it in place.
        /// </summary>
        class FcP
        {
            public Transform t;
            public int kind;
            public Vector3 to;
            public float sp;
            public float life;
            public bool wait;
        }

        /// <summary>
        /// One glucose-meter hexagon, with vertical speed, flash timer and a finished flag.
        /// </summary>
        class GlHex
        {
            public Transform t;
            public float vy;
            public float flash;
            public bool done;
        }

        class GlE
        {
            public Transform t;
            public float s;
        }

        /// <summary>
        /// One rendered ion. k is the Ions key, q and r are copied charge and radius, v is the
        /// velocity, and born starts at 1.
        /// </summary>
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

        /// <summary>
        /// One bubble with its renderer, speed, side index, active flag, and cb, a callback that
        /// receives a Vector3 position.
        /// </summary>
        class EBub
        {
            public MeshRenderer m;
            public float v;
            public int side;
            public bool on;
            public Action<Vector3> cb;
        }

        /// <summary>
        /// An animated item with a mesh and a text label, three anchor points a, b and c, a
        /// parameter u, and a stored start height y0.
        /// </summary>
        class EAnim
        {
            public MeshRenderer e;
            public TextMeshPro l;
            public Vector3 a, b, c;
            public float u;
            public float y0;
        }

        partial class ECell
        {
            /// <summary>
            /// Scene roots and behaviour for one electrolysis-style cell. dis, bubTop and yTop are
            /// delegates the cell is configured with.
            /// </summary>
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
            public Func<int, EIon, bool> dis;
            public Func<int, float> bubTop;
            public Func<float, float> yTop;
            /// <summary>
            /// AX and CX mirror each other about x = 0. With ex = 1 and rev false, AX is -1 and CX
            /// is 1. Setting rev swaps them.
            /// </summary>
            public float AX { get { return rev ? ex : -ex; } }
            public float CX { get { return rev ? -ex : ex; } }
            /// <summary>
            /// The electrode top sits at eY0 when low is set and at eY0 + eH otherwise.
            /// </summary>
            public float ET { get { return low ? eY0 : eY0 + eH; } }
        }
    }
}
