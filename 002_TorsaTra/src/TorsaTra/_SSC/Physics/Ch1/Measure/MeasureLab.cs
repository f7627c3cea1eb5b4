/*
 * Holds the shared state of a partial MonoBehaviour that builds a measurement lab scene, plus
 * helpers that make some of its props. ElColor and ElRad feed Atom, which makes a sphere and a
 * symbol label and records the pair in _letters; PlaceLetters later reads that list and pulls each
 * label toward the camera. Fixed-name Lit and Glass materials, Persist-cached meshes and Lathe
 * profiles give the bench, torus and conical-flask geometry. ExecuteAlways makes Unity run the
 * component in edit mode as well as play mode, and DefaultExecutionOrder(1000) runs its callbacks
 * after scripts with a lower order.
 */
using System;
using System.Collections.Generic;
using Script.NewInputSystem;
using UnityEngine;
using UnityEngine.UI;
using Unity.Cinemachine;
using TMPro;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    [ExecuteAlways, DefaultExecutionOrder(1000)]
    public partial class MeasureLab : MonoBehaviour
    {
        #region State
        private static readonly Color CPink = Hex("e8a0b0");
        private static readonly Color CPos = Hex("ff4d6d");
        private static readonly Color CNeg = Hex("4dabf7");
        private static readonly Color CLeaf = Hex("63e6be");
        private static readonly Color CLabel = new Color(0.15f, 0.10f, 0.40f);
        private static readonly Vector3[] T4 = MeasureLab.ProTetra();
        /// <summary>
        /// Four unit directions that all lie in the XZ plane: +Z, -Z, +X, -X.
        /// </summary>
        private static readonly Vector3[] PL3 = new[]{
            new Vector3(0,0,1),new Vector3(0,0,-1),new Vector3(1,0,0),new Vector3(-1,0,0)};
        /// <summary>
        /// Six unit directions: straight up, straight down, and four normalized diagonals that each
        /// point downward toward one (±X, ±Z) corner.
        /// </summary>
        private static readonly Vector3[] PYR = new[]{
            new Vector3(0,1,0),new Vector3(0,-1,0),new Vector3(1,-1,1).normalized,new Vector3(-1,-1,1).normalized,
            new Vector3(1,-1,-1).normalized,new Vector3(-1,-1,-1).normalized};

        // ---- Flask constants ----
        private const float FkR = 1f, FkCone = 1.7f, FkNeck = 0.32f, FkTop = 2.45f, FkWall = 0.035f;

        public bool showStars;

        // =========================== Part 3: Caliper ===========================
        static readonly string[] CaObjName = {
            "কাচের বিকার ১০০ mL","কাচের টেস্টটিউব","কাগজের বাক্স",
            "ধাতব মুদ্রা","বোতল", "রাবার বল"
        };
        /// <summary>
        /// Parallel to CaObjName: both arrays have six entries, so one object index picks a name
        /// and the matching thing to measure.
        /// </summary>
        static readonly string[] CaObjWhat = {
            "বাইরের ব্যাস","টিউবের ব্যাস","বাক্সের প্রস্থ","মুদ্রার ব্যাস",
            "বোতলের বাইরের ব্যাস ও কণ্ঠ","বলের ব্যাস"
        };
        /// <summary>
        /// CaDimName and CaDimSym are paired by index and have three entries each, so "Outer
        /// diameter" goes with "D", "Tube depth" with "d" and "Rim width" with "w".
        /// </summary>
        static readonly string[] CaDimName = { "Outer diameter", "Tube depth", "Rim width" };
        static readonly string[] CaDimSym = { "D", "d", "w" };
        // ---- Part 3: actual calipers model ----
        const float CaObjY = -28f;
        Transform _caRoot, _caCal, _caSlider, _caMarks, _caRoller, _caGrip, _caHintV, _caHintM, _caPed;
        Transform _caBoxBody, _caBoxFace, _caCoinBody, _caBallBody, _caPencilBody;
        TextMeshPro _caBrand, _caBrandSub;
        int _caObjI, _caDim, _caE10, _caM, _caV;
        int _caDragJ0; float _caDragAcc; bool _caZero, _caTeacher, _caChecked, _caCheckedOk, _caZeroRecorded;
        bool _caDragOn;
        List<List<TextMeshProUGUI>> _caRows;
        List<Pill> _caObjPills, _caDimPills;
        RectTransform _caDimBox;
        Spin _caSpM, _caSpV;
        TextMeshProUGUI _caFormula, _caMsg, _caCap, _caVol;
        Pill _caMinus1, _caMinus01, _caPlus01, _caPlus1, _caCheckBtn, _caRecordBtn;
        SwitchRow _caHintSw, _caZeroSw, _caTeachSw, _caMagSw;
        Ask _caAsk; QFlow _caQ;

        /// <summary>
        /// Static, so every MeasureLab instance shares this one dictionary.
        /// </summary>
        static readonly Dictionary<string, IonDef> Ions = new Dictionary<string, IonDef>();

        // =========================== Spark & Confetti ===========================
        const int SparkCount = 220;
        Transform _sparkRoot, _confettiRoot;
        int _sparkNext;
        Material _pMat, _nMat;
        static readonly string[] ConfettiCols = { "f06595", "ffd43b", "69db7c", "74c0fc", "b197fc", "91a7ff" };
        TextMeshPro _result3D;
        static readonly Color CProton = Hex("d9602b"), CNeutron = Hex("a3ad37"),
                              CAlpha = Hex("cc5de8"), CBeta = Hex("4dabf7"), CGamma = Hex("ffd43b");

        // ---- Combined puff FX (one-shot) ----
        int _puffNext;

        // =========================== Guide card ===========================
        const int GuideRows = 5;
        RectTransform _gTag;
        TextMeshProUGUI _gTagText, _gTitle;
        int _gCur;
        bool _gMute;
        GameObject _gCard;
        bool _gClosed;
        bool _gPending;
        Pill[] _gPendDock;
        RectTransform[] _gPendPanel;

        static readonly Color CHalo = Hex("4dabf7");
        int _gScrollFrames;

        /// <summary>
        /// Static four-slot arrays, so every instance shares the same two buffers instead of
        /// allocating new ones.
        /// </summary>
        static readonly Vector3[] GCorners = new Vector3[4];
        static readonly Vector3[] GCorners2 = new Vector3[4];

        // =========================== asset generator ===========================
        const string GenFolder = "Assets/TorsaTra/_SSC/Physics/Ch1/Generated";
        bool _fresh, _sceneChanged, _bake;
        int _layer;

        MaterialPropertyBlock _mpb;
        /// <summary>
        /// Shader.PropertyToID turns each property name into an int once, so later material or
        /// property-block calls can pass the int instead of hashing the string every time.
        /// </summary>
        static readonly int ColorId = Shader.PropertyToID("_Color");
        static readonly int LegacyColorId = Shader.PropertyToID("_BaseColor");
        static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
        Mesh _starMesh;
        Color32[] _starCols;
        float[] _starPhase, _starSpeed, _starBase;
        /// <summary>
        /// A HashSet keeps each asset object at most once, however often it is added.
        /// </summary>
        static readonly HashSet<UnityEngine.Object> s_newAssets = new HashSet<UnityEngine.Object>();
        static readonly Dictionary<int, KeyValuePair<string, string>> s_lastText =
                    new Dictionary<int, KeyValuePair<string, string>>();
        static readonly Color[] StarTints = {
            new Color(1f,1f,1f), new Color(0.83f,0.89f,1f), new Color(1f,0.96f,0.90f),
            new Color(1f,0.84f,0.74f), new Color(0.76f,0.86f,1f), new Color(1f,0.90f,0.66f)
        };

        // =========================== Ambient Overhaul ===========================
        static readonly Vector3 KeySpotPos = new Vector3(7.2f, 14.8f, -2.4f);
        static readonly Vector3 TopSoftPos = new Vector3(0f, 17.5f, 0f);
        static readonly Vector3 BackRimPos = new Vector3(-9f, 11.5f, 9.5f);
        static readonly Vector3 TableLightPos = new Vector3(0f, 2.6f, 14.5f);
        Light _keySpot, _topSoft, _backRim, _tableLight;
        [Tooltip("Scene-er kuasha (fog). Chalu thakle dure-r table ar model andhokar dekhay")]
        public bool sceneFog = false;
        ReflectionProbe _probe;
        int _probeIn = -1;

        // =========================== Part 4: Ruler & Parallax ===========================
        static readonly string[] RuEyeName = { "ঠিক উপরে থেকে", "চোখটা একটু সরিয়ে নিলাম", "যেমনটা অনুমান করেছিলাম" };
        static readonly string[] RuUncName = { "কাঁপা হাত", "রে-র দূরত্ব ভাবলেশহীন ভার্নিয়ারের (±১ mm)", "cl,mm", "৫০ টাকার নোট" };
        Transform _ruRoot, _ruRuler, _ruRod, _ruGrip, _ruRodBody, _ruCmMarks, _ruMmMarks;
        Transform _ruEye, _ruSight;
        TextMeshPro _ruUnit;
        int _ruMode, _ruValue, _ruDragS0;
        float _ruDragAcc;
        bool _ruTeacher, _ruDragOn;
        bool _ruSawParallax, _ruOkCm, _ruOkMm;
        List<List<TextMeshProUGUI>> _ruRows;
        List<Pill> _ruModePills, _ruUncPills, _ruEyePills;
        Spin _ruSpin;
        TextMeshProUGUI _ruMsg, _ruCap, _ruLine;
        Pill _ruLeft, _ruRight, _ruEyeBtn, _ruCheckBtn, _ruNewBtn;
        SwitchRow _ruTeachSw, _ruMagSw;
        Ask _ruAsk;
        QFlow _ruQ;

        static readonly string[] SgObjName = { "ধাতব তার", "কাগজ", "মুদ্রা", "ছোট বল" };
        static readonly string[] SgObjWhat = { "ব্যাস", "পুরুত্ব", "ব্যাস", "ব্যাস" };

        // =========================== Part 5: Screw gauge ===========================
        const float SgZ0 = 40f, SgMax = 22f, SgSleeveR = 4.2f, SgThimbleR = 5.6f;
        Transform _sgRoot, _sgGauge, _sgSpindle, _sgThimble, _sgHandle, _sgHintL, _sgHintC, _sgWire;
        Transform _sgPaper, _sgCoin, _sgBall;               // the three objects it measures
        int _sgObjI;
        /// <summary>
        /// For example, L = 3 and C = 25 give (3 + 0.25) × 100 = 325.
        /// </summary>
        int _sgE100, _sgL, _sgC;                            // e100 = (L + C*0.01)*100 mm
        float _sgDragAcc, _sgClickT;
        int _sgClicks;
        bool _sgZero, _sgTeacher, _sgCheckedOk, _sgAuto, _sgRevSeen, _sgRatchetUsed;
        bool _sgDragOn;
        int _sgDragG0;
        List<List<TextMeshProUGUI>> _sgRows;
        List<Pill> _sgObjPills;
        Spin _sgSpL, _sgSpC;
        TextMeshProUGUI _sgFormula, _sgMsg, _sgCap, _sgAvg;
        Pill _sgRatchetBtn, _sgMinus1, _sgPlus1, _sgPlusRev, _sgCheckBtn, _sgRecordBtn;
        SwitchRow _sgHintSw, _sgZeroSw, _sgTeachSw, _sgMagSw;
        Ask _sgAsk;
        QFlow _sgQ;

        static Dictionary<string, Sp> _spec;

        // =========================== Part 2: SI ladder ===========================
        const float SiTlGap = 0.62f;
        Transform _siRoot, _siWheel, _siStairs, _siLadder, _siTimeline, _siTrack;
        Transform _siSelRing, _siArrow, _siLadderSel;
        TextMeshPro _siArrowTag, _siEventTag, _siLadderTitle;
        int _siMode, _siUnit, _siQty, _siLadderQ, _siEvent;
        float _siTrackX, _siAutoT;
        bool _siAuto, _siConvKm, _siSawBose;
        List<Pill> _siModePills, _siUnitPills, _siFromPills, _siToPills, _siQtyPills;
        List<Pill> _siLadderPills, _siEraPills;
        Spin _siSpin;
        TextMeshProUGUI _siMsg, _siConv, _siUnitHead, _siUnitBody, _siEventHead, _siEventBody;
        TextMeshProUGUI _siLadderBody;
        Pill _siPrev, _siNext, _siConvert, _siSwap, _siPlay;
        Ask _siAsk;
        QFlow _siQ;

        static readonly string[] SiQtyUnit = { "m", "g", "s", "m/s", "N", "J" };

        // =========================== Magnifier ===========================
        RectTransform _magBox;
        RawImage _magImg;
        TextMeshProUGUI _magCap;
        Camera _magCam;
        RenderTexture _magRT;

        // =========================== Drag & click ===========================
        Action<Vector2, Vector2> _dragMove;
        Action _dragEnd;
        bool _dragging;
        Vector2 _dragStart, _dragLast;
        bool _dragStrict;
        AudioSource _audio;
        AudioClip _clickClip;
        float _lastClick;

        // =========================== UI palette & layout ===========================
        static readonly Color CCard, CInk, CMuted, CLine, CAccent, CAccentSoft, CStage, CStageInk, CGood, CBad,
                              CInfoCard, CPanelCard, CTeal, CYellow, CRim, CDrop, CardIdle, CardActive, CPause, COnAccent;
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
        RectTransform _inputViewport;
        const float ActionCell = 52f, ActionGap = 10f, ActionPad = 14f, CaptionY = 124f;
        static readonly Color CElectron, CIsoA, CIsoB, COrange;
        const string StageName = "Measure Stage";
        const string UiName = "Measure UI";
        const string SkyName = "Measure Sky";
        const string SutomFontPath = "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";
        const int TabCount = 5;

        #endregion

        #region Inspector
        /// <summary>
        /// Range(0, 4) limits part to five values, one for each entry of PartObjects and matching
        /// TabCount.
        /// </summary>
        [Header("Part")]
        [Tooltip("0 স্লাইড ক্যালিপার্স, 1 স্ক্রু-গজ, 2 স্কেলে পরিমাপ ও ত্রুটি, 3 SI একক ও উপসর্গ, 4 পদার্থবিজ্ঞানের ক্রমবিকাশ")]
        [Range(0, 4)] public int part = 0;
        [Tooltip("চালু করলে ক্যালিপার্স, স্ক্রু-গজ ও স্কেলে ক্যামেরা একদম স্থির। বন্ধ থাকলে ক্যামেরা ঘোরে, শুধু যন্ত্রের অংশ ধরে টানার সময় ঘোরে না")]
        public bool freezeCameraOnInstruments = true;

        [Header("Clean Screen")]
        [Tooltip("মডেলের ওপরে বড় শিরোনাম")] public bool showTitle = false;
        [Tooltip("মডেলের নিচে নির্দেশনার লেখা")] public bool showTipBar = false;
        [Tooltip("একদম নিচের ছোট সাহায্য লেখা")] public bool showHint = false;
        [Tooltip("ডান প্যানেলে পরীক্ষণ নম্বর, ট্যাগ আর বর্ণনা লাইন")] public bool showInfoExtras = false;
        [Tooltip("Show the 'helper green mark' and 'zero error' switches in the left panel")] public bool showExtraSwitches = false;

        [Header("Clean Look")]
        [Tooltip("Age onuman kore tarpor jachai (prediction) proshno dekhabe")] public bool showPredictions = false;
        [Tooltip("Bam panel-e 'ekhon ki korben' dhap card dekhabe")] public bool showGuideCard = false;

        [SerializeField] TMP_FontAsset banglaFont;
        /// <summary>
        /// buildVersion is saved with the scene but hidden in the inspector, while BuildVersion is
        /// a compile-time constant, so the two can differ between a saved scene and the current
        /// code.
        /// </summary>
        [SerializeField, HideInInspector] int buildVersion;
        const int BuildVersion = 22;
        bool _upgrade;

        // --- built state ---
        public static readonly string[] PartObjects = { "Vernier calipers", "Screw gauge", "Metre scale", "SI units", "Timeline of physics" };
        /// <summary>
        /// NonSerialized keeps Unity from saving this flag, so it starts false again after the
        /// scene or the scripts reload.
        /// </summary>
        [NonSerialized] bool _built;
        Camera _cam;
        Transform _stage, _view, _sky;
        int _tab;
        bool _paused;
        float _flashT;
        int _fitFrames;

        Vector2 _lastScreen;
        Vector2 _downPos; bool _down;

        [Tooltip("কম শক্তির পিসিতেও হালকা মোড চালাতে চাইলে চালু করুন")]
        public bool liteOnDesktop = false;       // opt-in: desktop fallback for very low-end PCs
        bool _lite, _panWarned;
        float _clock;
        CameraPanner _pan;
        CinemachinePositionComposer _composer;
        static readonly Color CGold, CInner;
        #endregion

        #region Atoms
        /// <summary>
        /// Maps an element symbol to its display colour. The match is exact and case-sensitive, so
        /// "h" or an unknown symbol gets the default colour. A null string also reaches default,
        /// because a C# string switch sends null there.
        /// </summary>
        static Color ElColor(string s)
        {
            switch (s)
            {
                case "H": return Hex("f1f3f5");
                case "Li": return Hex("cc5de8");
                case "Be": return Hex("94d82d");
                case "B": return Hex("ffc078");
                case "C": return Hex("5c636a");
                case "N": return Hex("4dabf7");
                case "O": return Hex("ff4d6d");
                case "F": return Hex("8ce99a");
                case "Ne": return Hex("ffc9c9");
                case "Na": return Hex("b197fc");
                case "Mg": return Hex("63e6be");
                case "Al": return Hex("c0c8d4");
                case "Si": return Hex("e0c097");
                case "P": return Hex("ffa94d");
                case "S": return Hex("ffd43b");
                case "Cl": return Hex("51cf66");
                case "Ar": return Hex("d0bfff");
                case "K": return Hex("9775fa");
                case "Ca": return Hex("dee2e6");
                case "He": return Hex("c3fae8");
                case "Kr": return Hex("a5d8ff");
                case "Xe": return Hex("91a7ff");
                case "Rn": return Hex("e599f7");
                case "Fe": return Hex("e8590c");
                case "Cu": return Hex("d9773a");
                case "Zn": return Hex("9fb3c8");
                case "Ag": return Hex("e9ecef");
                case "Pb": return Hex("7d8590");
                case "I": return Hex("9c36b5");
                case "Mn": return Hex("9775fa");
                case "Cr": return Hex("51cf66");
                case "Ba": return Hex("63e6be");
                default: return Hex("adb5bd");
            }
        }

        /// <summary>
        /// Gives sphere radii in three sizes. H is smallest at 0.3, F is 0.4, C, N, O and B are
        /// 0.42, and every other symbol, unknown ones included, gets 0.55.
        /// </summary>
        static float ElRad(string s)
        {
            switch (s)
            {
                case "H": return 0.3f;
                case "C":
                case "N":
                case "O":
                case "B": return 0.42f;
                case "F": return 0.4f;
                default: return 0.55f;
            }
        }

        /// <summary>
        /// Builds a per-symbol material named "atom_" plus the symbol. The six metals Ag, Al, Fe,
        /// Cu, Zn and Pb get 0.84 and 0.85 as Lit's third and fourth arguments, against 0.8 and
        /// 0.04 for the rest. The last argument is the element colour scaled to 4%.
        /// </summary>
        Material ElMat(string s)
        {
            Color col = ElColor(s);
            bool metal = s == "Ag" || s == "Al" || s == "Fe" || s == "Cu" || s == "Zn" || s == "Pb";
            return Lit("atom_" + s, col, metal ? 0.84f : 0.8f, metal ? 0.85f : 0.04f, col * 0.04f);
        }

        Material BondMat { get { return Lit("bond_dark", Hex("3a4656"), 0.6f, 0.1f, Color.black); } }

        /// <summary>
        /// Makes an atom sphere and its symbol label. Ball receives the material as a factory, and
        /// the scale is set to the diameter r × 2, so a radius-0.42 carbon gets scale 0.84. The
        /// mesh is replaced with AtomMesh only when it differs. The label is recorded in _letters
        /// next to the ball transform, and PlaceLetters uses that pair on each later call.
        /// </summary>
        MeshRenderer Atom(Transform parent, string objName, string sym, float r, bool keep = false)
        {
            MeshRenderer ball = Ball(parent, objName, r, () => ElMat(sym), keep);
            ball.transform.localScale = Vector3.one * (r * 2f);
            MeshFilter mf = ball.GetComponent<MeshFilter>();
            if (mf && mf.sharedMesh != AtomMesh) mf.sharedMesh = AtomMesh;

            Color col = ElColor(sym);
            // This is a weighted brightness of the colour with weights 0.3, 0.59 and 0.11. Pure
            // white scores 1.0, which is above 0.72, so its label uses the dark ink; colours at or
            // below 0.72 get white text.
            bool bright = col.r * 0.3f + col.g * 0.59f + col.b * 0.11f > 0.72f;
            // Two-letter symbols get a smaller size factor so they fit on the ball. For r = 0.55,
            // "Na" is sized 4.29, while a one-letter symbol at the same radius would be 5.06.
            TextMeshPro letter = Label(parent, sym, bright ? Hex("1b2430") : Color.white,
                                       r * (sym.Length > 1 ? 7.8f : 9.2f), objName + " Symbol", false);
            letter.fontStyle = FontStyles.Bold;
            letter.transform.localPosition = ball.transform.localPosition;
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(letter, ball.transform));
            return ball;
        }

        /// <summary>
        /// Moves each recorded label onto the line from its ball's centre toward the camera and
        /// leaves its rotation alone. It returns at once when Cam gives no camera.
        /// </summary>
        void PlaceLetters()
        {
            Camera cam = Cam;
            if (!cam) return;
            Vector3 eye = cam.transform.position;
            // The loop runs backwards so RemoveAt does not shift entries that have not yet been
            // visited.
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                TextMeshPro letter = _letters[i].Key;
                Transform ball = _letters[i].Value;
                // Unity's overloaded bool is false for a destroyed object, so pairs whose label or
                // ball was destroyed are removed from the list for good. Inactive ones are only
                // skipped and are placed again once they become active.
                if (!letter || !ball) { _letters.RemoveAt(i); continue; }
                if (!letter.gameObject.activeInHierarchy) continue;
                Vector3 centre = ball.position;
                // Atom scales the ball by its diameter, so half of lossyScale.x is the world
                // radius. With an unscaled parent and r = 0.42, this gives 0.42, and the label
                // sits 0.483 from the centre, just outside the surface on the camera side.
                float radius = ball.lossyScale.x * 0.5f;
                letter.transform.position = centre + (eye - centre).normalized * (radius * 1.15f);
            }
        }

        /// <summary>
        /// Makes a cylinder at unit scale with the bond material, then passes both endpoints and
        /// the thickness to Rod to place it.
        /// </summary>
        Transform Bond(Transform parent, Vector3 a, Vector3 b, float thick, bool keep = false)
        {
            MeshRenderer mr = MeshObj(parent, "Bond", CylMesh, BondMat, Vector3.one, keep);
            Rod(mr.transform, a, b, thick);
            return mr.transform;
        }
        #endregion

        #region Build pipeline
        /// <summary>
        /// Each of these getters calls Lit again on every access, with a fixed name and fixed
        /// values.
        /// </summary>
        Material TileTop { get { return Lit("bench_tile", Hex("e9ecef"), 0.35f, 0f, Color.black); } }
        Material TileGrout { get { return Lit("bench_grout", Hex("adb5bd"), 0.2f, 0f, Color.black); } }
        Material Rubber { get { return Lit("rubber_dark", Hex("2b2d31"), 0.3f, 0f, Color.black); } }
        Material Cork { get { return Lit("cork", Hex("b08150"), 0.15f, 0f, Color.black); } }
        Material PaperWhite { get { return Lit("paper_white", Hex("f8f9fa"), 0.15f, 0f, Color.black); } }
        Material PlasticWhite { get { return Lit("plastic_white", Hex("f1f3f5"), 0.45f, 0f, Color.black); } }
        Material PlasticDark { get { return Lit("plastic_dark", Hex("343a40"), 0.4f, 0f, Color.black); } }
        Material IronStand { get { return Lit("iron_stand", Hex("495057"), 0.5f, 0.8f, Color.black); } }
        Material Chrome { get { return Lit("chrome_rod", Hex("ced4da"), 0.8f, 0.9f, Color.black); } }

        // ---- Soap film → bubble foam prop ----
        Material BubbleMat { get { return Glass("gas_bubble", Hex("ffffff", 0.32f), 0.95f, Color.black); } }
        Material FoamMat { get { return Lit("soap_foam", Hex("fbfbfb", 1f), 0.3f, 0f, Hex("ffffff", 1f) * 0.06f); } }

        /// <summary>
        /// Builds a tiled bench centred on at. The top slab's upper face lands exactly at at.y
        /// (-0.03 + 0.06 / 2 = 0). It is 0.08 narrower and shallower than the 0.32-tall body below
        /// it, leaving a 0.04 lip on each side.
        /// </summary>
        private void LabBench(Transform R, float w, float d, Vector3 at)
        {
            Box(R, "Bench Body", Bench, at + new Vector3(0, -0.20f, 0), new Vector3(w, 0.32f, d));
            Box(R, "Bench Top", TileTop, at + new Vector3(0, -0.03f, 0), new Vector3(w - 0.08f, 0.06f, d - 0.08f));
            // Sets the number of tile columns to about one per 1.1 units of width, with at least
            // 2, and puts a grout line between each pair of columns. For w = 4.4, gx = 4, so lines
            // fall at x = -1.1, 0 and 1.1. For w = 1, the minimum gives one line at the centre.
            int gx = Mathf.Max(2, Mathf.RoundToInt(w / 1.1f));
            for (int k = 1; k < gx; k++)
            {
                float x = -w * 0.5f + w * k / gx;
                // Grout is centred 0.001 above the top face and is 0.012 tall, so it stands 0.007
                // proud of the tiles and stays visible.
                Box(R, "Grout", TileGrout, at + new Vector3(x, 0.001f, 0), new Vector3(0.025f, 0.012f, d - 0.10f));
            }
            // One lengthwise grout line runs along X through the bench centre. When gx is even it
            // crosses the middle column line at x = 0.
            Box(R, "Grout", TileGrout, at + new Vector3(0, 0.001f, 0), new Vector3(w - 0.10f, 0.012f, 0.025f));
            BenchCabinet(R, w, d, at);
        }

        #endregion

        #region Torus

        /// <summary>
        /// Convenience overload that uses no rotation.
        /// </summary>
        MeshRenderer Torus(Transform p, string nm, float r, float thick, Material mat, Vector3 pos) => Torus(p, nm, r, thick, mat, pos, Quaternion.identity);
        MeshRenderer Torus(Transform p, string nm, float r, float thick, Material mat, Vector3 pos, Quaternion rot)
        {
            // The persist key stores the radius in thousandths and the thickness in
            // ten-thousandths. So r = 0.5 and thick = 0.04 give "mesh_torus_500_400", and any tori
            // whose sizes round to the same key share one mesh.
            string tag = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            Mesh m = Persist("mesh_torus_" + tag, () => TubeMesh(r, r, thick, 96, 12));
            return Solid(p, nm, m, mat, pos, Vector3.one, rot);
        }

        #endregion

        #region কোনিক্যাল ফ্লাস্ক

        /// <summary>
        /// The lathe profile is one closed outline of (radius, height) points. It goes out along
        /// the base, up the cone to the neck and out to the lip at FkTop. It then comes back down
        /// the inside at radius 0.285 and along the inner cone to the inner floor at FkWall, which
        /// gives the glass its wall thickness. The outline is turned through 72 segments and stored
        /// under one fixed persist key.
        /// </summary>
        Mesh FlaskGlassMesh => Persist("mesh_conical_flask", () =>
        {
            // (radius, height) profile
            var pts = new List<Vector2>
            {
                new Vector2(0f,       0f),
                new Vector2(0.92f,    0f),      new Vector2(FkR,      0.08f),
                new Vector2(FkNeck,   FkCone),  new Vector2(FkNeck,   2.39f),
                new Vector2(0.37f,    2.43f),   new Vector2(0.36f,    FkTop),
                new Vector2(0.285f,   FkTop),   new Vector2(0.285f,   1.72f),
                new Vector2(0.965f,   0.1f),    new Vector2(0.9f, FkWall),
                new Vector2(0f,       FkWall)
            };
            return Lathe("ConicalFlask", pts.ToArray(), 72);
        });

        /// <summary>
        /// Gives the radius of the liquid at height y, just inside the glass. At or above FkCone
        /// the value is 0.275, a little inside the 0.285 inner neck. Below that it falls linearly
        /// from 0.945 at y = 0.06 to 0.275 at y = 1.7. For example, y = 0.88 gives t = 0.82 / 1.64
        /// = 0.5, so the radius is 0.61. Heights under 0.06 are clamped to 0.945.
        /// </summary>
        static float FlaskRadiusAt(float y)
        {
            if (y >= FkCone) return 0.275f;
            return Mathf.Lerp(0.945f, 0.275f, Mathf.Clamp01((y - 0.06f) / (FkCone - 0.06f)));
        }

        /// <summary>
        /// Builds the liquid as a lathed solid of height h. The clamp keeps the top between 0.06
        /// and 2.25, below the 2.45 lip. The profile starts on the axis at 0.038, just above the
        /// 0.035 inner floor. It then takes nine evenly spaced samples up to h that follow
        /// FlaskRadiusAt, and returns to the axis at h to close the surface. Unlike FlaskGlassMesh,
        /// it does not go through Persist.
        /// </summary>
        private static Mesh FlaskLiquidMesh(float h)
        {
            h = Mathf.Clamp(h, 0.06f, 2.25f);
            List<Vector2> pts = new List<Vector2>();
            pts.Add(new Vector2(0, 0.038f));
            for (int i = 0; i <= 8; i++)
            {
                float y = Mathf.Lerp(0.038f, h, i / 8f);
                pts.Add(new Vector2(FlaskRadiusAt(y), y));
            }
            pts.Add(new Vector2(0, h));
            return Lathe("FlaskLiquid", pts.ToArray(), 48);
        }
        #endregion
    }
}
