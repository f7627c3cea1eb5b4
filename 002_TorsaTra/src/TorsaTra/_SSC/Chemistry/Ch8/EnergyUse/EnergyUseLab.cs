/*
 * Holds the state and data tables of a four-tab chemistry scene component that runs in edit mode
 * and play mode, and builds the acid-rain landscape for the fourth tab. The fields are grouped by
 * tab, and parallel static arrays are matched by index: years with ppm values and labels, reaction
 * rows with their questions, and fuels with their attributes. BuildAgStage builds in a fixed
 * order: the acid landscape under _view, then a reactor whose completion callback is AcRxDone,
 * then the greenhouse. ClearAgRefs empties the per-tab collections and nulls the references that
 * this build fills in. CapMesh is a pure static helper that turns a radius and an angle into a
 * spherical-cap mesh.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    /// <summary>
    /// ৮ম অধ্যায় — এসএসসি রসায়ন।
    /// শক্তির ব্যবহার: (১) রাসায়নিক থেকে বিদ্যুৎ, (২) তাপ গতিতে → তাপ ইঞ্জিন, সালোকসংশ্লেষণ,
    /// (৩) জ্বালানি + বিশুদ্ধতা, (৪) অম্ল বৃষ্টি + গ্রিনহাউস। এক ইউনিটি সিন, ৪ ট্যাব।
    /// </summary>
    [ExecuteAlways]
    [DefaultExecutionOrder(1000)]
    public partial class EnergyUseLab : MonoBehaviour
    {
        /// <summary>
        /// The Range attribute limits the Inspector value to 0..3, which matches the four entries
        /// of TabCount and PartObjects.
        /// </summary>
        [Header("Part")]
        [Tooltip("0 রাসায়নিক থেকে বিদ্যুৎ, 1 তাপ ইঞ্জিন ও সালোকসংশ্লেষণ, 2 জ্বালানি ও বিশুদ্ধতা, 3 এসিড বৃষ্টি ও গ্রিনহাউস")]
        [Range(0, 3)] public int part = 0;
        [SerializeField] TMP_FontAsset banglaFont;
        /// <summary>
        /// It is serialized but hidden, so its value is saved with the scene and cannot be edited
        /// in the Inspector. BuildVersion beside it is a compile-time constant.
        /// </summary>
        [SerializeField, HideInInspector] int buildVersion;
        const int BuildVersion = 1;
        bool _upgrade;

        const string StageName = "Use Stage", UiName = "Use UI", SkyName = "Use Sky";
        const string SutomFontPath = "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";
        const int TabCount = 4;

        // ===================== সাধারণ =====================
        [System.NonSerialized] bool _built;
        Camera _cam; Transform _stage, _view, _sky;
        int _tab; bool _paused; float _flashT, _clock;
        int _fitFrames; Vector2 _lastScreen;
        Vector2 _downPos; bool _down;
        const int SparkCount = 220;
        Transform _sparkRoot, _confettiRoot;
        int _sparkNext;
        /// <summary>
        /// The colour strings have no leading '#'. This is the same form that Hex takes elsewhere
        /// in this class, for example Hex("e0a807", 1f).
        /// </summary>
        static readonly string[] ConfettiCols = { "ffe066", "74c0fc", "ff8787", "69db7c", "faa2c1", "b197fc", "ffa94d" };
        /// <summary>
        /// The array is created with an explicit length of TabCount and an initializer, so the
        /// compiler rejects any list that does not have exactly four paths. Index n is the object
        /// path for tab n.
        /// </summary>
        public static readonly string[] PartObjects = new string[TabCount]
        {
            "Curated/Use Lab Curated/Part 0",
            "Curated/Use Lab Curated/Part 1",
            "Curated/Use Lab Curated/Part 2",
            "Curated/Use Lab Curated/Part 3",
        };
        Script.NewInputSystem.CameraPanner _pan;
        Unity.Cinemachine.CinemachinePositionComposer _composer;
        /// <summary>
        /// Only these two colours are set inline. The other static readonly colours declared in
        /// this class get no initializer here.
        /// </summary>
        static readonly Color CGold = Hex("e0a807", 1f), CInner = Hex("222c33", 1f);
        static readonly Color CPink, CPos, CNeg, CLeaf, CLabel;
        static readonly Vector3[] T4, PL3, PYR;
        static readonly Color CProton, CNeutron, CAlpha, CBeta, CGamma;
        Material _pMat, _nMat;
        TextMeshPro _result3D;
        int _puffNext;

        // গাইড
        const int GuideRows = 5;
        RectTransform _gTag; TextMeshProUGUI _gTagText, _gTitle;
        int _gCur; bool _gMute;
        GameObject _gCard;
        bool _gClosed, _gPending;
        Pill[] _gPendDock;
        RectTransform[] _gPendPanel;
        static readonly Color CHalo;
        static readonly Vector3[] GCorners, GCorners2;
        int _gScrollFrames;

        // বিল্ড ও রেন্ডার
        const string GenFolder = "Assets/TorsaTra/_SSC/Chemistry/Ch8/Use of chemical energy/Generated";
        bool _fresh, _sceneChanged;
        int _layer;
        MaterialPropertyBlock _mpb;
        static readonly int ColorId, LegacyColorId, EmissionId;
        Mesh _starMesh;
        Color32[] _starCols;
        float[] _starPhase, _starSpeed, _starBase;
        static readonly Color[] StarTints;
        MeshRenderer _enPistonR;
        Transform _grClouds;
        static Dictionary<string, Sp> _spec;

        // UI
        static readonly Color CCard, CInk, CMuted, CLine, CAccent, CAccentSoft, CStage, CStageInk, CGood, CBad,
            CInfoCard, CPanelCard, CTeal, CYellow, CRim, CDrop, CardIdle, CardActive, CPause;
        static readonly Color[] LCol, LSoft;
        RectTransform _uiRoot, _mid, _resultBox, _actionBar;
        Image _resultBg, _resultStroke;
        CanvasGroup _resultGroup;
        TextMeshProUGUI _result, _titleLine, _resultLine;
        RectTransform _titleBlock;
        TextMeshPro _title3D;
        float _resultT;
        ScrollRect _sideScroll, _inputScroll;
        TextMeshProUGUI _badge, _flash, _tip, _hint;
        static readonly Color CElectron, CIsoA, CIsoB, COrange;

        // ===================== ৪ ▸ এসিড বৃষ্টি ও গ্রিনহাউস =====================
        static readonly Vector3 AcOff = new Vector3(28f, 0f, 10f), GrOff = new Vector3(0f, 0f, 12f);
        /// <summary>
        /// AcChim and AcCloud are in the landscape's local space. AcChim is where all three gas
        /// labels are placed, and AcCloud is where the cloud group sits.
        /// </summary>
        static readonly Vector3 AcChim = new Vector3(-3.7f, 3.86f, -1.5f), AcCloud = new Vector3(0.6f, 4.1f, 0f);
        static readonly Vector3 GrSun = new Vector3(-3.8f, 1.5f, 0f);
        const float GrER = 1.6f, GrAR = 2.15f;

        /// <summary>
        /// Each reaction row holds an equation, an explanation, a question and its answer options.
        /// The re and pr strings list species as comma-separated name:count pairs, such as
        /// "SO2:2,O2:1,H2O:2". The n and x properties are read-only aliases for eq and rs. No entry
        /// sets lay, so it stays null.
        /// </summary>
        struct AcRx { public string eq; public string rs; public string q, re, pr, lay; public string[] o; public string n => eq; public string x => rs; }
        /// <summary>
        /// There are three reaction rows. In each row, the first option names the acid that the
        /// row's explanation ends with: sulfuric, sulfuric, then nitric. The first two rows share
        /// the same re and pr strings; the third uses "N2:1,O2:1" and "NO:2".
        /// </summary>
        static readonly AcRx[] AcRxs =
        {
            new AcRx { eq = "S(s) + O<sub>2</sub>(g) → SO<sub>2</sub>(g)", rs = "কারখানার চিমনি থেকে নির্গত গন্ধক (S) পুড়ে সালফার ডাইঅক্সাইড (SO<sub>2</sub>) তৈরি হয়।\nSO<sub>2</sub> বাতাসের জলীয় বাষ্প (H<sub>2</sub>O) ও অক্সিজেনের (O<sub>2</sub>) সাথে বিক্রিয়া করে সালফিউরিক এসিড (H<sub>2</sub>SO<sub>4</sub>) তৈরি করে।\nAtmospheric:-\nSO<sub>2</sub>(g) + O<sub>2</sub>(g) + H<sub>2</sub>O(g) → H<sub>2</sub>SO<sub>4</sub>(aq) (Acid rain)", q = "এই গ্যাস বৃষ্টির পানিতে মিশে কোন এসিড হয়?", o = new[] { "সালফিউরিক এসিড (H<sub>2</sub>SO<sub>4</sub>)", "নাইট্রিক এসিড (HNO<sub>3</sub>)", "কার্বনিক এসিড (H<sub>2</sub>CO<sub>3</sub>)" }, re = "SO2:2,O2:1,H2O:2", pr = "H2SO4:2" },
            new AcRx { eq = "4FeS<sub>2</sub>(s) + 11O<sub>2</sub>(g) → 2Fe<sub>2</sub>O<sub>3</sub>(s) + 8SO<sub>2</sub>(g)", rs = "FeS<sub>2</sub> বায়ুর অক্সিজেন (O<sub>2</sub>) এর সাথে বিক্রিয়া করে SO<sub>2</sub> তৈরি করে।\nSO<sub>2</sub> পানির সাথে বিক্রিয়া করে সালফিউরিক এসিড (H<sub>2</sub>SO<sub>4</sub>) তৈরি করে।", q = "এখানে তৈরি SO<sub>2</sub> পানিতে মিশে কোন এসিড হয়?", o = new[] { "সালফিউরিক এসিড (H<sub>2</sub>SO<sub>4</sub>)", "নাইট্রিক এসিড (HNO<sub>3</sub>)", "কার্বনিক এসিড (H<sub>2</sub>CO<sub>3</sub>)" }, re = "SO2:2,O2:1,H2O:2", pr = "H2SO4:2" },
            new AcRx { eq = "N<sub>2</sub>(g) + O<sub>2</sub>(g) → 2NO(g)", rs = "বায়ুতে থাকা অক্সিজেন (O<sub>2</sub>) ও নাইট্রোজেন (N<sub>2</sub>) চুল্লিতে দহনের সময় NO তৈরি করে।\nNO বায়ুতে অক্সিজেন (O<sub>2</sub>) এর সাথে বিক্রিয়া করে NO<sub>2</sub> তৈরি করে।\nNO<sub>2</sub> পানির সাথে বিক্রিয়া করে নাইট্রিক এসিড (HNO<sub>3</sub>) তৈরি করে।", q = "এই NO থেকে শেষে কোন এসিড হয়?", o = new[] { "নাইট্রিক এসিড (HNO<sub>3</sub>)", "সালফিউরিক এসিড (H<sub>2</sub>SO<sub>4</sub>)", "কার্বনিক এসিড (H<sub>2</sub>CO<sub>3</sub>)" }, re = "N2:1,O2:1", pr = "NO:2" },
        };
        Transform _acLand, _acRxRoot, _grRoot, _acCar, _grEarth, _grCapN, _grCapS;
        MeshRenderer _grAtm, _grCapNR, _grCapSR; Material _grIce;
        Reactor _acR;
        /// <summary>
        /// _agMode starts at 0, which makes that value the mode selected when the component is
        /// first created.
        /// </summary>
        int _agMode = 0, _acRi; float _acYr, _acAcc; bool _acClean;
        float _grSpT, _grAcc; bool _grNone;
        QFlow _acQ, _grQ;
        Ask _agAsk; TextMeshProUGUI _agMsg;
        TextMeshProUGUI _acEText, _grCText, _acEq, _acList;
        Slider _acESlider, _grCSlider;
        List<Pill> _agModes, _acRxPills, _grYearPills;
        RectTransform _acEBox, _acRxBox, _grInBox, _acLandInfo, _acRxInfo, _grInfo, _acSmog;
        Pill _acFF, _acCleanBtn, _acReset, _acPlay, _grUp, _grDown, _grNoneBtn;

        // ===================== ৩ ▸ জ্বালানি ও বিশুদ্ধতা =====================
        static readonly Vector3 FuOff = new Vector3(36f, 0f, 12f);
        /// <summary>
        /// GrYears, GrPpm and GrYearName are parallel and must stay the same length. For example,
        /// index 1 pairs the year 1990 with 345 and with its Bangla label. The years run from
        /// newest to oldest.
        /// </summary>
        static readonly int[] GrYears = { 2025, 1990, 1950, 1850 };
        static readonly int[] GrPpm = { 430, 345, 305, 285 };
        static readonly string[] GrYearName = { "২০২৫", "১৯৯০", "১৯৫০", "১৮৫০" };
        /// <summary>
        /// Fields left out of an initializer keep the struct defaults. The coal row sets no note,
        /// cor, unburn or lc, so those are null, and its t is 0. The n and sn properties both
        /// return fuel, and f returns eq.
        /// </summary>
        struct FuData { public string fuel, eq, note, cor, unburn; public float h, t; public string k, fi, lc; public float y, S, N, H, soot, hg; public int g; public bool ren; public string n => fuel; public string sn => fuel; public string f => eq; }
        /// <summary>
        /// There are eight fuel rows. Only ethanol, wood and glucose set ren to true. The g values
        /// take only 0, 1 or 2, and the rows are grouped by them: methane and hydrogen 0; petrol,
        /// ethanol and kerosene 1; coal, wood and glucose 2.
        /// </summary>
        static readonly FuData[] FuFuels = new FuData[]
        {
            new FuData { fuel = "মিথেন", eq = "CH<sub>4</sub>(g) + 2O<sub>2</sub>(g) → CO<sub>2</sub>(g) + 2H<sub>2</sub>O(l)   ΔH = –890 kJ/mol", note = "প্রাকৃতিক গ্যাস (PNG) — সস্তা, স্বচ্ছ নীল শিখা; বারনার/চুলা/রান্নায় ও CNG হিসেবে ব্যবহার হয়। \nMethane is the simplest hydrocarbon burns with a clean, transparent blue flame in burners, stoves and cooking, and also as CNG.।", cor = "fu_ng", unburn = "fu_ng2", h = 890, t = 10.2f, k = "ch4", fi = "2CH<sub>4</sub> + 3O<sub>2</sub> → 2CO + 4H<sub>2</sub>O", y = 0.9f, H = 1f, soot = 0.1f, hg = 55.6f, g = 0 },
            new FuData { fuel = "পেট্রোল", eq = "C<sub>8</sub>H<sub>18</sub>(l) + 12.5O<sub>2</sub>(g) → 8CO<sub>2</sub>(g) + 9H<sub>2</sub>O(l)   ΔH = –5100 kJ/mol", note = "তরল অকটেন — পেট্রল গাড়ি ও জেনারেটরের শক্তি; C₈ গোটা ইউনিট একসাথে পোড়ে। \nLiquid octane — fuels petrol cars and generators; the whole C₈ unit burns together。", cor = "fu_petrol", unburn = "fu_petrol2", h = 5100, t = 7.0f, k = "oct", fi = "2C<sub>8</sub>H<sub>18</sub> + 17O<sub>2</sub> → 16CO + 18H<sub>2</sub>O", lc = "f7b267", y = 0.9f, S = 0.15f, N = 0.05f, H = 0.7f, soot = 0.4f, hg = 47f, g = 1 },
            new FuData { fuel = "কয়লা", eq = "C(s) + O<sub>2</sub>(g) → CO<sub>2</sub>(g)   ΔH = –394 kJ/mol", h = 394, k = "coal", fi = "2C + O<sub>2</sub> → 2CO", y = 0.25f, S = 0.5f, N = 0.3f, H = 0.2f, soot = 0.8f, hg = 32.8f, g = 2 },
            new FuData { fuel = "এথানল", eq = "C<sub>2</sub>H<sub>5</sub>OH(l) + 3O<sub>2</sub>(g) → 2CO<sub>2</sub>(g) + 3H<sub>2</sub>O(l)   ΔH = –1370 kJ/mol", note = "উদ্ভিদ-উৎস তরল — E85 গাড়ি, জীবাণু-নাশক/ওষুধ। \nPlant-based liquid travels in E85 cars and serves as a sterilizer/medicine.", cor = "fu_ethanol", unburn = "fu_ethanol2", h = 1370, t = 7.6f, k = "eth", fi = "C<sub>2</sub>H<sub>5</sub>OH + 2O<sub>2</sub> → 2CO + 3H<sub>2</sub>O", lc = "e7f5ff", y = 0.9f, H = 0.6f, soot = 0.15f, hg = 29.8f, g = 1, ren = true },
            new FuData { fuel = "কেরোসিন", eq = "C<sub>12</sub>H<sub>26</sub>(l) + 18.5O<sub>2</sub>(g) → 12CO<sub>2</sub>(g) + 13H<sub>2</sub>O(l)   ΔH ≈ –6060 kJ/mol", note = "ভারী জন্য হলুদ শিখা, কালো ধোঁয়া ও ঝুল; পূর্ণ দহনে CO₂ ও পানি।\nHeavier fuel, so the flame is yellow and it makes black smoke/soot; complete burning gives CO₂ and water", cor = "fu_kero", unburn = "fu_kero2", h = 6060, t = 5.4f, k = "kero", fi = "2C<sub>12</sub>H<sub>26</sub> + 25O<sub>2</sub> → 24CO + 26H<sub>2</sub>O", lc = "ffe8a1", y = 0.9f, S = 0.3f, N = 0.05f, H = 0.7f, soot = 0.7f, hg = 35.6f, g = 1 },
            new FuData { fuel = "হাইড্রোজেন", eq = "2H<sub>2</sub>(g) + O<sub>2</sub>(g) → 2H<sub>2</sub>O(g)   ΔH = –572 kJ/mol", note = "শুধু জলীয় বাষ্প বের হয়, CO₂ হয় না — পরিচ্ছন্ন জ্বালানি, ফুয়েল সেল গাড়ি; তবে অল্প অংশ NO<sub>x</sub> হয়।\nOnly water vapor is released not CO₂ a clean fuel for fuel-cell cars, though a small part forms NO<sub>x</sub>", cor = "fu_hydro", unburn = "", h = 286, t = 8.8f, k = "h2", fi = "2H<sub>2</sub> + O<sub>2</sub> → 2H<sub>2</sub>O", y = 0.9f, H = 1f, hg = 143f, g = 0 },
            new FuData { fuel = "লাকডি GK", eq = "C<sub>6</sub>H<sub>12</sub>O<sub>6</sub>(s) + 6O<sub>2</sub>(g) → 6CO<sub>2</sub>(g) + 6H<sub>2</sub>O(l)   ΔH = –2800 kJ/mol", note = "সেলুলোজ (C₆) — গাছ থেকে আসা, গ্রামীণ রান্না ও তাপ।\nCellulose (C₆) comes from trees and used for rural cooking and warmth", cor = "fu_wood", unburn = "fu_wood2", h = 2800, t = 4.9f, k = "wood", fi = "C<sub>6</sub>H<sub>12</sub>O<sub>6</sub> + 3O<sub>2</sub> → 6CO + 6H<sub>2</sub>O", y = 0.25f, S = 0.05f, N = 0.1f, H = 0.4f, soot = 0.6f, hg = 15.6f, g = 2, ren = true },
            new FuData { fuel = "গ্লুকোজ", eq = "C<sub>6</sub>H<sub>12</sub>O<sub>6</sub>(s) + 6O<sub>2</sub>(g) → 6CO<sub>2</sub>(g) + 6H<sub>2</sub>O(l)   ΔH = –2800 kJ/mol", note = "একই কাঠামো — উদ্ভিদের খাদ্য থেকে তৈরি, শেষ ফল CO₂+পানি।\nਈ Same structure - made from plant food, ending with CO₂ and water。", cor = "fu_glucose", unburn = "fu_glucose2", h = 2800, t = 2.0f, k = "glu", fi = "C<sub>6</sub>H<sub>12</sub>O<sub>6</sub> + 3O<sub>2</sub> → 6CO + 6H<sub>2</sub>O", y = 0.25f, H = 0.4f, soot = 0.3f, hg = 15.6f, g = 2, ren = true },
        };
        static readonly string[] FuGas, FuGasName, FuGasCol;
        Transform _fuRoot, _fuFlame, _fuFlameGlow;
        MeshRenderer _fuOuter, _fuInner, _fuLiquid;
        int _fuCur; float _fuTSel, _fuAcc, _fuSpc, _fuLogT; bool _fuPure;
        QFlow _fuQ;
        Ask _fuAsk; TextMeshProUGUI _fuMsg, _fuAirText;
        Slider _fuAirSlider;
        List<Pill> _fuPills;
        Pill _fuLess, _fuMore, _fuPureBtn;
        RectTransform _fuTable;

        // ===================== ২ ▸ ইঞ্জিন ও সালোকসংশ্লেষণ =====================
        const float EnCX = -1.8f, EnCY = -0.8f, EnCR = 1.0f, EnLR = 2.4f;
        /// <summary>
        /// All three engine fuels use the same liq value of 15 and set rich to true. They differ
        /// only in label, colour and explanatory text.
        /// </summary>
        static readonly EnFuel[] EnFuels = new EnFuel[]
        {
            new EnFuel { label = "পেট্রল", col = "f7b267", liq = 15f, rich = true,   q = "সিলিন্ডারে পেট্রল ঢুকিয়ে জ্বালালে পিস্টন সরে গিয়ে গাড়ির চাকা ঘোরে — \nC₈H₁₈(l) → C₈H₁₈(g) → C₈H₁₈ + O₂ → CO₂ + H₂O\nImage। ৪-স্ট্রোক থেকে কাজ মেলে — ১ম স্ট্রোকে ভরা, ২য়-তে সংকোচন, ৩য়-তে আগুন, ৪র্থ-তে ধোঁয়া বের — এইভাবে চলে।" },
            new EnFuel { label = "স্বাভাবিক গ্যাস", col = "ffd43b", liq = 15f, rich = true,   q = "গ্যাস পুরোটা ভরা যায় কিন্তু তরলের মতো ভর-দ্বারা বেশি থাকে না; জ্বালালে পিস্টন ঘোরে: IV→I: চুষে ভরা → II: সংকোচন → III: আগুন → IV: ধোঁয়া বের।" },
            new EnFuel { label = "সিলিঞ্জন গ্যাস", col = "ff922b", liq = 15f, rich = true,   q = "দাহ্য গ্যাস, পিস্টনের ভেতরের ঘর ভরার পর আক্রান্ত হলে ৪ স্ট্রোকে কাজ করে; শিখা একটু ঝলকে/লাল-হলুদ ধোঁয়া হয়।" },
        };
        static readonly string[] EnStroke;

        /// <summary>
        /// EnSankName, EnSankVal and EnSankCol are parallel by index. The values 30, 50 and 20 add
        /// up to 100, so each entry reads as a share of one hundred.
        /// </summary>
        static readonly string[] EnSankName = { "কর্মে রূপান্তর (কাজ)", "ইঞ্জিন থেকে তাপ (চুমফা)", "পরিবেশে তাপ ঝরে যায় (অনাবশ্যক)" };
        static readonly int[] EnSankVal = { 30, 50, 20 };
        static readonly string[] EnSankCol = { "f7b267", "ff8787", "ced4da" };
        Transform _enRoot, _phRoot, _enPiston, _enRod, _enFly, _enPin, _enWheel, _enSpark, _enHeadGlow;
        MeshRenderer _enGas; int _epMode, _enFi, _enStrokes; float _enTh, _enOm, _enAng, _enBurn, _enPrev, _enAcc, _enSparkA;
        bool _enSank;
        QFlow _enQ, _phQ;
        Ask _epAsk; TextMeshProUGUI _epMsg, _enEq, _enEqNote, _enThText, _phLText, _phCText, _enSankNote;
        Slider _enThSlider, _phLSlider, _phCSlider;
        List<Pill> _epModes, _enFuelPills;
        RectTransform _enFuelBox, _enThBox, _phInBox, _enInfo, _phInfo;
        Pill _enDown, _enUp, _phLightBtn, _phWaterBtn, _phEatBtn;
        Transform _phFruit, _phFruitLabel;
        MeshRenderer _phSun;
        Transform _phSunGlow;
        float _phSp, _phSc, _phSw, _phTDark, _phEatT, _phAcc;
        bool _phAte;
        int _phNP, _phNC, _phNW, _phG0, _phUsed, _phO2, _phStore;
        float _phStoreF;
        static readonly Vector3 PhSunPos = new Vector3(20.85f, 1.95f, 4.72f);

        TextMeshProUGUI _phTblNote;
        static readonly int[] PhTblOpts = { 6, 12, 30, 60, 180, 480 };
        static readonly int[] PhTblRight = { 3, 2, 4 };
        const float CaptionY = 124f;
        /// <summary>
        /// The engine and photosynthesis offsets share x = 66 and are 22 units apart along z, which
        /// is 34 minus 12.
        /// </summary>
        static readonly Vector3 EnOff = new Vector3(66f, 0f, 12f), PhOff = new Vector3(66f, 0f, 34f);

        // ===================== ১ ▸ রাসায়নিক থেকে বিদ্যুৎ =====================
        static readonly string[] CeMatchQ = {
            "[LATEX]Zn_{(s)} → Zn²⁺_{(aq)} + 2e⁻[/LATEX] (destination — cell 1)",
            "Electron flow in the wire",
            "[LATEX]Cu²⁺_{(aq)} + 2e⁻ → Cu_{(s)}[/LATEX] (destination — cell 2)",
        };
        /// <summary>
        /// CeMatchO holds one row per question in CeMatchQ, each with three option strings.
        /// CeMatchR likewise holds one three-int row per question, so all three outer arrays must
        /// keep the same question count.
        /// </summary>
        static readonly string[][] CeMatchO = {
            new string[] { "Cu(s)  →  Cu²⁺(aq) + 2e⁻", "Zn(s)  →  Zn²⁺(aq) + 2e⁻", "Cu²⁺(aq) + 2e⁻  →  Cu(s)" },
            new string[] { "round and round the wire", "Zn → ZnSO₄(aq) directly", "Cu²⁺ comes from SO₄²⁻" },
            new string[] { "Cu(s)  →  Cu²⁺(aq) + 2e⁻", "Cu²⁺(aq) + 2e⁻  →  Cu(s)", "Zn²⁺(aq) + 2Cu(s) → Zn(s) + 2Cu²⁺(aq)" },
        };
        static readonly int[][] CeMatchR = { new int[] { 1, 2, 0 }, new int[] { 1, 0, 2 }, new int[] { 1, 0, 2 } };
        static readonly string[] CeMatchX = {
            "উদ্দীপক A — গ্যালভ্যানিক (ড্যানিয়েল) কোষ ও বৈদ্যুতিক বাতি\nুদ্দিপক B — তড়িৎ বিশ্লেষণ কোষ থেকে তামা ধাতু\nExtra and more self-made or found examples will be added soon . Stay in touch _Nilo\nStay in touch image",
        };
        static readonly Vector3 CeOff = new Vector3(55f, 0f, 14f);
        /// <summary>
        /// The four wire points trace a loop: up from y 2.42 to 3.78 at x = -3, across to x = 0,
        /// then down to y 2.74. All points stay at z = -0.9.
        /// </summary>
        static readonly Vector3[] CeWire = { new Vector3(-3f, 2.42f, -0.9f), new Vector3(-3f, 3.78f, -0.9f), new Vector3(0f, 3.78f, -0.9f), new Vector3(0f, 2.74f, -0.9f) };
        /// <summary>
        /// The six bridge points form two three-point arcs at z = -0.6. The lower arc dips to y 0.2
        /// between x = -2.3 and 2.3, and the upper arc rises to y 5 across the same span.
        /// </summary>
        static readonly Vector3[] CeBridge = { new Vector3(-2.3f, 2.5f, -0.6f), new Vector3(0f, 0.2f, -0.6f), new Vector3(2.3f, 2.5f, -0.6f), new Vector3(-2.3f, 3.55f, -0.6f), new Vector3(0f, 5f, -0.6f), new Vector3(2.3f, 3.55f, -0.6f) };
        Transform _ceRoot, _ceZn, _ceCu, _ceBridgeMid, _ceBulbT;
        Vessel _ceL, _ceR;
        MeshRenderer _ceBridge, _ceBulb, _ceFil;
        Transform _ceGlow; TextMeshPro _ceBridgeLabel, _ceELabel, _ceArrow;
        Transform _ceIonRoot;
        bool _ceOn, _ceFast; float _ceP, _ceI, _ceTOn, _ceAcc;
        QFlow _ceQ;
        Ask _ceAsk; TextMeshProUGUI _ceMsg;
        Pill _ceSw, _ceBrBtn, _ceFastBtn;

        /// <summary>
        /// Clears the collections in place rather than replacing them, so the same list objects are
        /// filled again on the next build. It also nulls the reactor, flows, ask panel and pill
        /// references, and resets _grCapA to -1.
        /// </summary>
        void ClearAgRefs()
        {
            _acFish.Clear();
            _acCrowns.Clear();
            _acCloud.Clear();
            _acDrops.Clear();
            _acTags.Clear();
            _grCo2.Clear();
            _grWig.Clear();
            _grPh.Clear();
            _acMeters.Clear();
            _grMeters.Clear();
            _acR = null;
            // A chained assignment sets both question flows to null in one statement.
            _acQ = _grQ = null;
            _agAsk = null;
            _agModes = _acRxPills = _grYearPills = null;
            _acFF = _acCleanBtn = _acReset = _acPlay = _grUp = _grDown = _grNoneBtn = null;
            _grCapA = -1f;
        }

        /// <summary>
        /// The acid landscape is built first, then a reactor root is created under _view and given
        /// a reactor at 2.4. The greenhouse is built last.
        /// </summary>
        void BuildAgStage()
        {
            BuildAcidLand();
            _acRxRoot = Node("Acid Reactions", _view, false).transform;
            _acR = MkReactor(_acRxRoot, 2.4f);
            // The completion callback is attached right after MkReactor returns, so AcRxDone is
            // wired before any later code drives the reactor.
            _acR.onDone = AcRxDone;
            BuildGreenhouse();
        }

        /// <summary>
        /// Everything in the landscape is parented to one root at AcOff, tilted 16° around x. Later
        /// positions in this method are therefore local to that tilted frame.
        /// </summary>
        void BuildAcidLand()
        {
            _acLand = Node("Acid Rain Model", _view, false).transform;
            _acLand.localPosition = AcOff;
            _acLand.localRotation = Quaternion.Euler(16f, 0f, 0f);
            Transform land = _acLand;
            // The ground box is 0.3 tall and centred at y -0.15, so its top face sits at y 0. That
            // is the height the trees and road are placed on.
            Box(land, "Ground", Lit("ground", Hex("2b8a3e", 1f), 0.1f, 0f, Color.black), new Vector3(0f, -0.15f, 0f), new Vector3(13f, 0.3f, 7f));
            // The lake bed and the lake share the centre (2.8, 0.9) and the same 4.2 by 2.94
            // footprint. The bed sits at y -0.12, just below the water disc at y 0.05.
            Cyl(land, "Lake Bed", Lit("lake_bed", Hex("5c4a32", 1f), 0.05f, 0f, Color.black), new Vector3(2.8f, -0.12f, 0.9f), new Vector3(4.2f, 0.05f, 2.94f), Quaternion.identity);
            MeshRenderer lake = Cyl(land, "Lake", RealWater, new Vector3(2.8f, 0.05f, 0.9f), new Vector3(4.2f, 0.36f, 2.94f), Quaternion.identity);
            // The tint uses alpha 0.55, so the lake water is drawn half transparent.
            TintColor(lake, Hex("1c7ed6", 0.55f));

            // One material is created and handed to every fish body and tail through the lambda
            // and the Solid call.
            Material fishMat = Lit("fish", Hex("ff922b", 1f), 0.6f, 0f, Hex("ff6b00", 1f) * 0.3f);
            // The eight fish are given evenly spaced starting angles of i / 8 × 2π. For example, i
            // = 2 gives π/2 and i = 4 gives π. Each fish also gets random r and s values from
            // Rnd(0.5, 1.6) and Rnd(0.4, 0.8).
            for (int i = 0; i < 8; i++)
            {
                Transform fish = Node("Fish", land, false).transform;
                this.Ball(fish, "Body", 0.5f, () => fishMat, false).transform.localScale = new Vector3(0.4f, 0.18f, 0.14f);
                // The tail cone is rotated -90° about z and set 0.3 behind the body along local x.
                Solid(fish, "Tail", ConeMesh, fishMat, new Vector3(-0.3f, 0f, 0f), new Vector3(0.16f, 0.14f, 0.16f), Quaternion.Euler(0f, 0f, -90f), false);
                _acFish.Add(new Fish { t = fish, a = i / 8f * Mathf.PI * 2f, r = Rnd(0.5f, 1.6f), s = Rnd(0.4f, 0.8f) });
            }

            // Each row of the table is an (x, z) pair on the ground. GetLength(0) gives the row
            // count, which is nine, so adding a row adds a tree with no other change needed.
            float[,] trees = { { -5.2f, -1.8f }, { -4.4f, 1.6f }, { -2.6f, -2.4f }, { -1.4f, 1.9f }, { 0f, -2.6f }, { -5.6f, 0.3f }, { 1.2f, -2.2f }, { 5.4f, -1.8f }, { 5.6f, 1.6f } };
            for (int i = 0; i < trees.GetLength(0); i++)
            {
                Transform tree = Node("Tree", land, false).transform;
                tree.localPosition = new Vector3(trees[i, 0], 0f, trees[i, 1]);
                Cyl(tree, "Trunk", Lit("trunk", Hex("7c5a3a", 1f), 0.2f, 0f, Color.black), new Vector3(0f, 0.45f, 0f), new Vector3(0.2f, 0.9f, 0.2f), Quaternion.identity);
                MeshRenderer crown = this.Ball(tree, "Crown", 0.55f, () => Lit("crown", Hex("37b24d", 1f), 0.2f, 0f, Color.black), false);
                crown.transform.localPosition = new Vector3(0f, 1.2f, 0f);
                // The crown renderers are kept in _acCrowns so other code in the class can reach
                // them by index.
                _acCrowns.Add(crown);
            }

            Box(land, "Factory", Lit("factory", Hex("868e96", 1f), 0.3f, 0.2f, Color.black), new Vector3(-3.6f, 0.6f, -1.2f), new Vector3(1.8f, 1.2f, 1.3f));
            Box(land, "Roof", Lit("roof", Hex("495057", 1f), 0.3f, 0.2f, Color.black), new Vector3(-3.6f, 1.26f, -1.2f), new Vector3(1.9f, 0.12f, 1.4f));
            Cyl(land, "Chimney", Lit("chimney_red", Hex("c92a2a", 1f), 0.3f, 0f, Color.black), new Vector3(-3.1f, 2.3f, -1.5f), new Vector3(0.52f, 2.5f, 0.52f), Quaternion.identity);
            // The road is a flat 9 by 0.7 strip only 0.02 tall, centred at y 0.01, so it rests on
            // the ground's top face.
            Box(land, "Road", Lit("road", Hex("343a40", 1f), 0.3f, 0f, Color.black), new Vector3(-1.5f, 0.01f, 2.5f), new Vector3(9f, 0.02f, 0.7f));

            // The car is a separate node with a body and a glass cabin, and it is stored in
            // _acCar.
            _acCar = Node("Car", land, false).transform;
            Box(_acCar, "Body", Lit("car", Hex("4dabf7", 1f), 0.7f, 0.4f, Color.black), new Vector3(0f, 0.25f, 0f), new Vector3(0.8f, 0.3f, 0.42f));
            Box(_acCar, "Cabin", Glass("car_glass", Hex("a5d8ff", 0.7f), 0.9f, Color.black), new Vector3(-0.05f, 0.48f, 0f), new Vector3(0.45f, 0.2f, 0.38f));

            Tag3D(land, "কারখানা", Hex("dee2e6", 1f), 3.2f, new Vector3(-3.6f, 1.65f, -0.4f));
            Tag3D(land, "হ্রদ", Hex("a5d8ff", 1f), 3.2f, new Vector3(2.8f, 0.6f, 2.6f));

            Transform cloud = Node("Cloud", land, false).transform;
            cloud.localPosition = AcCloud;
            // Each row is x, y and z relative to the cloud node, followed by a puff size. The
            // table has seven rows.
            float[,] puffs = { { 0f, 0f, 0f, 0.9f }, { 0.9f, 0.1f, 0.2f, 0.75f }, { -0.9f, 0.05f, -0.1f, 0.8f }, { 1.7f, -0.1f, 0f, 0.6f }, { -1.7f, -0.1f, 0.1f, 0.55f }, { 0.4f, 0.45f, 0f, 0.65f }, { -0.5f, 0.4f, 0.1f, 0.6f } };
            // A single cloud material is shared by every puff through the lambda.
            Material cm = Glass("cloud", Hex("f1f3f5", 0.9f), 0.1f, Color.black);
            for (int i = 0; i < puffs.GetLength(0); i++)
            {
                MeshRenderer puff = this.Ball(cloud, "Puff", puffs[i, 3], () => cm, false);
                puff.transform.localPosition = new Vector3(puffs[i, 0], puffs[i, 1], puffs[i, 2]);
                _acCloud.Add(puff);
            }

            // A single rain material is shared by all 80 drop cylinders.
            Material rain = Unlit("rain", Hex("9ecbff", 0.7f), false, null, true);
            for (int i = 0; i < 80; i++)
            {
                MeshRenderer drop = Cyl(land, "Rain", rain, Vector3.zero, new Vector3(0.025f, 0.25f, 0.025f), Quaternion.identity);
                // Each drop is created at the origin and records its transform, its renderer,
                // random x/y/z values from the Rnd bounds (-0.6..3.6, 0..3.8, -0.8..1.8) and a
                // random v from Rnd(5, 7).
                _acDrops.Add(new Drop { t = drop.transform, r = drop, x = Rnd(-0.6f, 3.6f), y = Rnd(0f, 3.8f), z = Rnd(-0.8f, 1.8f), v = Rnd(5f, 7f) });
            }

            // The gases and gasCols arrays are parallel. All three labels are created at the same
            // point, AcChim, and kept in _acTags.
            string[] gases = { "SO<sub>2</sub>", "NO<sub>2</sub>", "CO<sub>2</sub>" };
            string[] gasCols = { "ffd43b", "ff8787", "ced4da" };
            for (int i = 0; i < 3; i++)
                _acTags.Add(Tag3D(land, gases[i], Hex(gasCols[i], 1f), 4.4f, AcChim));
        }

        /// <summary>
        /// Builds a spherical cap of radius r, measured from the top pole (0, r, 0) down to polar
        /// angle a in radians. For example, a = π/2 gives a hemisphere whose rim is at y 0. The
        /// grid has (10 + 1) × (48 + 1) = 539 vertices, which is well under the 16-bit index limit,
        /// and 10 × 48 × 2 = 960 triangles.
        /// </summary>
        static Mesh CapMesh(float r, float a)
        {
            const int Rings = 10, Segs = 48;
            var verts = new List<Vector3>();
            var tris = new List<int>();
            for (int i = 0; i <= Rings; i++)
            {
                // The polar angle steps evenly from 0 at the pole to a at the last ring. With a =
                // π/2, ring 5 sits at π/4.
                float th = a * i / Rings;
                for (int j = 0; j <= Segs; j++)
                {
                    // The loop runs j up to and including Segs. The last column, at ph = 2π,
                    // repeats the position of the first, so every ring has Segs + 1 vertices and
                    // the index math stays rectangular.
                    float ph = j / (float)Segs * Mathf.PI * 2f;
                    // These are standard spherical coordinates with y as the polar axis. Sin(th)
                    // sets how far a ring reaches out from the axis, and Cos(th) sets its height.
                    verts.Add(new Vector3(r * Mathf.Sin(th) * Mathf.Cos(ph), r * Mathf.Cos(th), r * Mathf.Sin(th) * Mathf.Sin(ph)));
                }
            }
            for (int i = 0; i < Rings; i++)
            {
                for (int j = 0; j < Segs; j++)
                {
                    // v0 is vertex j on ring i, and v1 is the same column on the next ring. For
                    // example, i = 0 and j = 0 give v0 = 0 and v1 = 49.
                    int v0 = i * (Segs + 1) + j;
                    int v1 = v0 + Segs + 1;
                    // Each grid cell is split into two triangles that use the same winding order,
                    // so all faces of the cap point the same way.
                    tris.Add(v0); tris.Add(v0 + 1); tris.Add(v1);
                    tris.Add(v0 + 1); tris.Add(v1 + 1); tris.Add(v1);
                }
            }
            var mesh = new Mesh { name = "IceCap" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            // Normals are recalculated from the triangles, and bounds are recalculated from the
            // vertices, after both have been set.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
