/*
 * Shared kit for every part of the TableLab: inspector settings, layout constants, the per-part
 * state fields, and helpers that build meshes, materials, scene nodes and UI rows. Meshes,
 * textures, sprites and materials are made lazily through Persist or PersistSprite, cached in
 * _assets under a string key, and handed to Own so they are flagged DontSave and listed in _owned.
 * Scene nodes go through Make, which finds a kept child again by name and by how often that name
 * was asked for under the same parent, and reports through _fresh whether the caller must set the
 * node up. Per-object colours go through one shared MaterialPropertyBlock, so the cached shared
 * materials stay unchanged. Atom labels are registered in _letters and moved toward the camera by
 * PlaceLetters.
 */
using System;
using System.Collections.Generic;
using TorsaTra._SSC.Chemistry.Ch3;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Utilities.TextRenderSystem;
using Object = UnityEngine.Object;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    // The TableLab settings, constants, fields and the scene, material and UI helpers that its
    // pieces call.
    public partial class TableLab
    {
        // ─── Part selector and scene settings ───────────────────────────────
        // 0 ইতিহাস · 1 সারণি · 2 বিন্যাস · 3 প্রবণতা · 4 গ্রুপ · 5 CO2 ল্যাব · 6 শিখা · 7 সংকেত · 8 গোয়েন্দা
        [Header("Part")]
        [Range(0, 8)] public int part = 1;
        [SerializeField] TMP_FontAsset banglaFont;
        [SerializeField, HideInInspector] int buildVersion;
        [SerializeField, HideInInspector] int pxVersion;

        [Header("Stage")]
        [Range(0.3f, 2f)] public float stageScale = 1f;
        public Vector3 stageOffset = Vector3.zero;
        public bool showStars = true;
        public bool showBackdrop = true;
        public bool addStageLights = true;
        /// <summary>
        /// StepKeySpot sets the key spotlight to 1.2 times this value, so the default of 1 gives an
        /// intensity of 1.2.
        /// </summary>
        [Range(0f, 4f)] public float lightIntensity = 1f;
        /// <summary>
        /// Glow multiplies a halo colour's alpha by 0.85 times this and clamps to 1. An alpha of
        /// 0.75 gives 0.6375 at strength 1, and at strength 3 it would be 1.9125, which is clamped
        /// to 1.
        /// </summary>
        [Range(0f, 3f)] public float glowStrength = 1f;
        [Range(0.05f, 1.5f)] public float spinSpeed = 0.25f;
        [Range(0f, 3f)] public float atomSpin = 0.6f;
        public bool orbitAroundTarget = true;

        [Header("Scene light")]
        public bool tuneSceneLight = true;
        public Color ambientSky = new Color(0.600f, 0.660f, 0.800f, 1f);
        public Color ambientEquator = new Color(0.320f, 0.330f, 0.400f, 1f);
        public Color ambientGround = new Color(0.100f, 0.063f, 0.125f, 1f);
        public bool reflectionProbe = true;
        [Range(0f, 1f)] public float reflectionStrength = 0.6f;

        [Header("Background")]
        public Color backgroundTop = new Color(0.16f, 0.22f, 0.40f, 1f);
        public Color backgroundBottom = new Color(0.02f, 0.04f, 0.09f, 1f);
        [Range(0f, 1.5f)] public float starBrightness = 0.35f;

        [Header("Result")]
        [Range(1f, 15f)] public float resultSeconds = 5f;

        [Header("Screen")]
        public float panelTop = 128f;
        public float panelBottom = 128f;
        public float panelSide = 24f;
        public float panelGap = 16f;
        public float leftPanelWidth = 360f;
        public float rightPanelWidth = 400f;
        /// <summary>
        /// In canvas units. FitToFreeArea and CenterOnModelArea multiply it by the UI root's
        /// lossyScale.x (floored at 0.1) to get pixels, keeping it in step with canvas scaling.
        /// </summary>
        public float bottomReserve = 210f;
        /// <summary>
        /// Scaled to pixels in the same way as bottomReserve and taken off the top of the free
        /// area.
        /// </summary>
        public float topReserve = 120f;
        public int canvasSortingOrder = 5;

        [Header("Periodic table")]
        public float tableMarginLeft = 24f;
        public float tableMarginRight = 24f;
        [Range(0f, 0.5f)] public float tileHoverScale = 0.12f;
        [Range(0f, 10f)] public float tileShadow = 4f;
        [Range(0f, 1f)] public float tileSmooth = 0.12f;
        public bool pointerLight = true;

        const string StageName = "Table Stage";
        const string UiName = "Table UI";
        const string SkyName = "Table Sky";
        const int SparkCount = 220;
        const float CaptionY = 124f;
        // Electron pool of the configuration model (Z up to 36).
        const int CfPool = 36;
        // Conical flask: cone height, neck radius (of a unit base), top ring, wall thickness.
        const float FkCone = 2.2f, FkNeck = 0.35f, FkTop = 2.45f, FkWall = 0.05f;
        // Round-bottom flask of the CO2 lab: bulb radius and neck top.
        const float LbBulb = 0.9f, LbNeckTop = 1.9f;
        const float PxTilt = 0.6f;

        // Result tone: the ints ShowResult takes (0 neutral, 1 good, 2 fault).
        enum MsgLevel { Info = 0, Success = 1, Warning = 2 }
        /// <summary>
        /// Both wrappers cast the enum to the int overloads. The enum's numeric values must stay 0,
        /// 1 and 2 to match what ShowResult and Note expect.
        /// </summary>
        void ShowResult(string s, MsgLevel level) => ShowResult(s, (int)level);
        void Note(TextMeshProUGUI t, string s, MsgLevel level) => Note(t, s, (int)level);

        /// <summary>
        /// Created on first use by Tint or TintColor and reused for every renderer. Each use first
        /// reads the renderer's current block into it, so properties set earlier on that renderer
        /// are kept.
        /// </summary>
        MaterialPropertyBlock _mpb;

        // ─── Fields of the pieces ───────────────────────────────────────────
        RectTransform _actionBar;
        List<Pill> _actions = new List<Pill>();
        /// <summary>
        /// Cache for Persist and PersistSprite. Keys carry a prefix, such as "mesh_", "tex_" or
        /// "mat_", followed by the caller's name, so different kinds of asset cannot collide.
        /// </summary>
        Dictionary<string, UnityEngine.Object> _assets = new Dictionary<string, UnityEngine.Object>();
        TextMeshProUGUI _badge;
        bool _bake;
        List<Transform> _billboards = new List<Transform>();
        bool _built;
        Camera _cam;
        List<ECell> _cells = new List<ECell>();
        /// <summary>
        /// One angle slot per pooled electron, sized by CfPool.
        /// </summary>
        float[] _cfAng = new float[CfPool];
        TextMeshProUGUI _cfAskQ;
        TextMeshPro _cfCharge;
        Pill _cfCheck;
        List<Pill> _cfChips = new List<Pill>();
        int _cfComing;
        TextMeshProUGUI _cfConf;
        TextMeshPro _cfConf3D;
        List<Ball3> _cfE = new List<Ball3>();
        float _cfFlutter;
        List<Pill> _cfG = new List<Pill>();
        float _cfGravity;
        int _cfIon;
        Pill _cfIonBtn;
        float _cfIonT;
        int _cfLeaving;
        List<Tile> _cfMini = new List<Tile>();
        Pill _cfMinus;
        TextMeshProUGUI _cfMsg;
        TextMeshPro _cfName;
        Transform _cfNucleus;
        List<Pill> _cfP = new List<Pill>();
        int _cfPickG;
        int _cfPickP;
        Pill _cfPlus;
        GameObject[] _cfRings = new GameObject[4];
        Transform _cfRoot;
        TextMeshProUGUI _cfRule;
        TextMeshPro[] _cfShellL = new TextMeshPro[4];
        Slider _cfSlider;
        HashSet<int> _cfSolved = new HashSet<int>();
        float _cfTerminal;
        int _cfZ;
        TextMeshProUGUI _cfZText;
        float _clock;
        List<Piece> _confetti = new List<Piece>();
        Transform _confettiRoot;
        /// <summary>
        /// One slot per part, matching the 0..8 range of part.
        /// </summary>
        GameObject[] _ctrlRoots = new GameObject[9];
        bool _down;
        Vector2 _downPos;
        Pill _dtAgain;
        bool _dtAll;
        TextMeshProUGUI _dtClues;
        TextMeshProUGUI _dtHead;
        int _dtI;
        TextMeshProUGUI _dtList;
        Pill _dtMore;
        TextMeshProUGUI _dtMsg;
        float _dtNextT;
        Transform _dtRoot;
        int _dtShown;
        Pill _dtSkip;
        /// <summary>
        /// Sized from DtPuzzles, so it always holds one entry per puzzle.
        /// </summary>
        int[] _dtSolved = new int[DtPuzzles.Length];
        int _dtStars;
        List<Tile> _dtTiles = new List<Tile>();
        int _dtTries;
        bool _dtWait;
        Quaternion _face;
        float _fit;
        int _fitFrames;
        System.Action _flArrive;
        Ask _flAsk;
        bool _flBusy;
        TextMeshProUGUI _flCap;
        bool _flClean;
        Pill _flCleanBtn;
        Pill _flCoBtn;
        bool _flCobalt;
        Transform _flCobaltGlass;
        Pill _flDip;
        Transform[] _flDish = new Transform[9];
        Transform _flE;
        Flame _flFlame;
        float _flHeat;
        Pill _flHeatBtn;
        int _flHot;
        float _flJump;
        int _flLoad;
        bool _flMixHot;
        TextMeshProUGUI _flMsg;
        List<Vector3> _flPath = new List<Vector3>();
        int _flPathI;
        float _flPathT;
        Transform _flPhoton;
        MeshRenderer _flPhotonR;
        int _flPick;
        List<Pill> _flPills = new List<Pill>();
        QFlow _flQ;
        int _flResidue;
        Transform _flRoot;
        List<List<TextMeshProUGUI>> _flRows = new List<List<TextMeshProUGUI>>();
        bool _flSawCobaltMix;
        HashSet<int> _flSeen = new HashSet<int>();
        Transform _flSel;
        Transform _flTip;
        MeshRenderer _flTipR;
        QFlow _flUQ;
        Pill _flUnkBtn;
        int _flUnknown;
        Transform _flWire;
        TextMeshProUGUI _flash;
        float _flashT;
        Ask _foAsk;
        TextMeshPro _foBig;
        TextMeshProUGUI _foCC;
        TextMeshProUGUI _foCap;
        Transform _foFly;
        Pill _foGo;
        int _foI;
        TextMeshProUGUI _foList;
        FoAtom[] _foM = new FoAtom[3];
        List<Pill> _foMP = new List<Pill>();
        List<string> _foMade = new List<string>();
        int _foMi;
        List<FoMove> _foMoves = new List<FoMove>();
        TextMeshProUGUI _foMsg;
        FoAtom[] _foN = new FoAtom[3];
        int _foNM;
        int _foNN;
        List<Pill> _foNP = new List<Pill>();
        int _foNi;
        Vector3 _foP0;
        int _foPhase;
        QFlow _foQ;
        Pill _foReset;
        Transform _foRoot;
        float _foT;
        int _foVM;
        int _foVN;
        bool _fresh;
        List<FxLight> _fxLights = new List<FxLight>();
        GameObject _gCard;
        bool _gClosed;
        int _gCur;
        HashSet<string> _gDone = new HashSet<string>();
        Dictionary<RectTransform, Image> _gHalos = new Dictionary<RectTransform, Image>();
        bool _gMute;
        List<Pill> _gOn = new List<Pill>();
        Pill[] _gPendDock;
        RectTransform[] _gPendPanel;
        bool _gPending;
        List<GuideRow> _gRows = new List<GuideRow>();
        int _gScrollFrames;
        string[] _gSteps;
        RectTransform _gTag;
        List<RectTransform> _gTagTargets = new List<RectTransform>();
        TextMeshProUGUI _gTagText;
        List<RectTransform> _gTargets = new List<RectTransform>();
        TextMeshProUGUI _gTitle;
        Ask _grAsk;
        Vessel[] _grBk = new Vessel[3];
        TextMeshProUGUI _grBody;
        RectTransform _grBook;
        Transform _grChips;
        MeshRenderer[] _grCoinR = new MeshRenderer[3];
        MeshRenderer[] _grCore = new MeshRenderer[5];
        bool[,] _grDone = new bool[4, 3];
        Fizz[] _grFizz = new Fizz[3];
        Transform _grFlash;
        MeshRenderer _grFlashR;
        float _grFlashT;
        int _grHi;
        Transform[] _grJar = new Transform[4];
        Transform _grJarSel;
        Pill _grK;
        Flame _grKFlame;
        Pill _grLi;
        Pill _grLight;
        Transform _grLitmus;
        MeshRenderer _grLitmusR;
        int _grMode;
        TextMeshProUGUI _grMsg;
        Pill _grNa;
        Pill _grNew;
        Transform[] _grPiece = new Transform[3];
        List<Pill> _grPills = new List<Pill>();
        float[] _grPink = new float[3];
        Pill _grPow;
        float _grPowT;
        bool _grPower;
        QFlow[] _grQ = new QFlow[3];
        float _grRed;
        Transform _grRoot;
        List<List<TextMeshProUGUI>> _grRows = new List<List<TextMeshProUGUI>>();
        Vessel _grRx;
        Pill _grS1;
        Pill _grS2;
        Pill _grS3;
        bool _grSawBr;
        Transform[] _grSet = new Transform[3];
        bool _grShine;
        float _grShineT;
        int[] _grState = new int[3];
        int _grStep;
        float[] _grT = new float[3];
        Transform[] _grTubeGlow = new Transform[5];
        Vessel _grWater;
        Fizz _grWaterFizz;
        float _hh;
        TextMeshProUGUI _hint;
        Ask _hsAsk;
        Transform[] _hsBoards = new Transform[5];
        TextMeshProUGUI _hsBody;
        Pill _hsByMass;
        Pill _hsByZ;
        Pill _hsCheck;
        List<Tile> _hsLav = new List<Tile>();
        int[] _hsLavIn = new int[7];
        bool _hsLavOk;
        bool _hsMassOrder;
        List<Tile> _hsMen = new List<Tile>();
        Vector3 _hsMetalAt;
        int _hsMode;
        List<Tile> _hsMos = new List<Tile>();
        int _hsMosOrder;
        TextMeshProUGUI _hsMsg;
        List<Tile> _hsNew = new List<Tile>();
        Vector3 _hsNonAt;
        List<Pill> _hsPills = new List<Pill>();
        int _hsPlay;
        Pill _hsPlayBtn;
        float _hsPlayT;
        bool _hsPlayed;
        QFlow[] _hsQ = new QFlow[5];
        Transform _hsRoot;
        Pill _hsShuffle;
        List<Tile> _hsTri = new List<Tile>();
        TextMeshPro[] _hsTriEq = new TextMeshPro[3];
        float _hw;
        ScrollRect _inputScroll;
        Light _keySpot;
        Vector2 _lastScreen;
        int _layer;
        int _lbAcidK;
        List<Pill> _lbAcidPills = new List<Pill>();
        Ask _lbAsk;
        Flame _lbBurner;
        Transform _lbChips;
        bool _lbCleared;
        Transform _lbCork;
        float _lbFill;
        Fizz _lbFizz;
        Transform _lbGasLayer;
        Transform _lbJar;
        bool _lbJarIn;
        bool _lbLeak;
        float _lbLeft;
        float _lbLevel;
        float _lbLevelTo;
        Pill _lbLime;
        Fizz _lbLimeFizz;
        MeshRenderer _lbLimeLiq;
        int _lbLimeStage;
        float _lbLimeT;
        MeshRenderer _lbLiquid;
        Pill _lbLook;
        bool _lbLooked;
        bool _lbLow;
        float _lbMilk;
        float _lbMilkTo;
        TextMeshProUGUI _lbMsg;
        Pill _lbNext;
        bool _lbOut;
        QFlow _lbQ;
        Pill _lbReset;
        Transform _lbRoot;
        Transform _lbSplint;
        Pill _lbSplintBtn;
        Flame _lbSplintFlame;
        Vector3 _lbSplintHome;
        int _lbSplintStage;
        float _lbSplintT;
        int _lbSrc;
        List<Pill> _lbSrcPills = new List<Pill>();
        TextMeshProUGUI _lbState;
        int _lbStep;
        List<Pill> _lbWaterPills = new List<Pill>();
        List<KeyValuePair<TextMeshPro, Transform>> _letters = new List<KeyValuePair<TextMeshPro, Transform>>();
        List<StageLight> _lights = new List<StageLight>();
        bool _lite;
        RectTransform _mid;
        List<Mote> _motes = new List<Mote>();
        Material _nMat;
        /// <summary>
        /// Per parent-and-name request counter that Make uses to pick the n-th kept child with that
        /// name.
        /// </summary>
        Dictionary<string, int> _occ = new Dictionary<string, int>();
        /// <summary>
        /// Every object passed through Own is listed here.
        /// </summary>
        List<UnityEngine.Object> _owned = new List<UnityEngine.Object>();
        Material _pMat;
        /// <summary>
        /// One pane per part. BuildHsInfo fills slot 0.
        /// </summary>
        GameObject[] _panes = new GameObject[9];
        List<PauseButton> _pauseBtns = new List<PauseButton>();
        bool _paused;
        Pill _ppArrow;
        Transform _ppArrows;
        bool _ppArrowsOn;
        Ask _ppAsk;
        TextMeshProUGUI _ppCap;
        List<PpCell> _ppCells = new List<PpCell>();
        TextMeshPro _ppColTag;
        Transform _ppE;
        int[] _ppHide;
        TextMeshProUGUI _ppInfo;
        Pill _ppIon;
        Vector3 _ppIonA;
        float _ppIonT;
        TextMeshPro _ppIonTag;
        TextMeshProUGUI _ppMsg;
        List<Pill> _ppPills = new List<Pill>();
        int _ppProp;
        QFlow _ppQ;
        Transform _ppRoot;
        TextMeshPro _ppRowTag;
        int _ppSel;
        ReflectionProbe _probe;
        int _probeIn;
        int _puffNext;
        List<Puff> _puffs = new List<Puff>();
        RectTransform _px;
        Image _pxBig;
        TextMeshProUGUI _pxBigBn;
        TextMeshProUGUI _pxBigEn;
        TextMeshProUGUI _pxBigMass;
        TextMeshProUGUI _pxBigNum;
        TextMeshProUGUI _pxBigSym;
        string _pxCat;
        TextMeshProUGUI _pxConf;
        RectTransform _pxDetail;
        CanvasGroup _pxDetailCg;
        int _pxDotCount;
        List<Vector3> _pxDotOrbit = new List<Vector3>();
        List<Image> _pxDots = new List<Image>();
        List<TextMeshProUGUI> _pxFactL = new List<TextMeshProUGUI>();
        List<TextMeshProUGUI> _pxFactV = new List<TextMeshProUGUI>();
        List<int> _pxFound = new List<int>();
        RectTransform _pxGrad;
        Image _pxGradImg;
        TextMeshProUGUI _pxGradMax;
        TextMeshProUGUI _pxGradMid;
        TextMeshProUGUI _pxGradMin;
        RectTransform _pxGrid;
        List<Image> _pxHeads = new List<Image>();
        int _pxHlG;
        int _pxHlP;
        int _pxHov;
        List<PxLeg> _pxLeg = new List<PxLeg>();
        RectTransform _pxLegRt;
        Vector2 _pxLight;
        Vector2 _pxLightGoal;
        float _pxLightOn;
        int _pxMode;
        List<Pill> _pxModes = new List<Pill>();
        RectTransform _pxModesRt;
        Image _pxNuc;
        TextMeshProUGUI _pxNucZ;
        RectTransform _pxPlaneBack;
        RectTransform _pxPlaneFront;
        float _pxPop;
        List<Image> _pxRings = new List<Image>();
        TMP_InputField _pxSearch;
        int _pxSel;
        TextMeshProUGUI _pxShells;
        int _pxShown;
        bool _pxSnap;
        float _pxSpin;
        Image _pxSpot;
        TextMeshProUGUI _pxStat;
        float _pxT;
        Slider _pxTemp;
        RectTransform _pxTempRow;
        TextMeshProUGUI _pxTempV;
        List<PxTile> _pxTiles = new List<PxTile>();
        TextMeshProUGUI _pxUnknown;
        Image _pxUnknownSw;
        bool _pxWave;
        Slider _pxYear;
        RectTransform _pxYearRow;
        TextMeshProUGUI _pxYearV;
        int _pxYr;
        TextMeshProUGUI _result;
        TextMeshPro _result3D;
        Image _resultBg;
        RectTransform _resultBox;
        CanvasGroup _resultGroup;
        TextMeshProUGUI _resultLine;
        Image _resultStroke;
        float _resultT;
        Dictionary<int, Mesh> _rocks = new Dictionary<int, Mesh>();
        bool _sceneChanged;
        ScrollRect _sideScroll;
        Transform _sky;
        int _sparkNext;
        Transform _sparkRoot;
        List<Spark> _sparks = new List<Spark>();
        /// <summary>
        /// Static, so every TableLab instance shares this dictionary.
        /// </summary>
        static Dictionary<string, Sp> _spec = new Dictionary<string, Sp>();
        Transform _stage;
        float[] _starBase;
        Color32[] _starCols;
        Mesh _starMesh;
        float[] _starPhase;
        float[] _starSpeed;
        int _tab;
        List<TabCard> _tabCards = new List<TabCard>();
        Transform _tbRoot;
        TextMeshProUGUI _tip;
        string _tipText;
        TextMeshPro _title3D;
        RectTransform _titleBlock;
        TextMeshProUGUI _titleLine;
        RectTransform _uiRoot;
        bool _upgrade;
        Transform _view;
        List<KeyValuePair<Component, float>> _widths = new List<KeyValuePair<Component, float>>();
        // ─── Meshes and materials ───────────────────────────────────────────
        Mesh SphereMesh => Persist("mesh_sphere", () => BuildSphere(32, 20, false));
        /// <summary>
        /// Same sphere builder as SphereMesh at a finer 64 × 40 tessellation, cached under its own
        /// key.
        /// </summary>
        Mesh AtomMesh => Persist("mesh_atom", () => BuildSphere(64, 40, false));
        Mesh QuadMesh => Persist("mesh_quad", BuildQuad);
        Mesh ConeMesh => Persist("mesh_cone", BuildCone);
        Mesh BoxMesh => Persist("mesh_box", () => RoundBox(1f, 1f, 1f, 0.04f));
        /// <summary>
        /// The profile runs from the axis out to radius 0.5 at y = -0.5, up the wall, and back to
        /// the axis at y = 0.5. The result is a unit-high, unit-wide cylinder with both ends
        /// capped. Lathe's normal rule makes the bottom face down (0, -1), the wall face outward
        /// (1, 0) and the top face up (0, 1).
        /// </summary>
        Mesh CylMesh => Persist("mesh_cyl", () => Lathe("Cylinder", new[]
        {
            new Vector2(0f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 0.5f),
        }, 32));
        Texture2D GlowTex => Persist("tex_glow", () => BuildGlowTexture(64));
        /// <summary>
        /// Uses the Sprites/Default shader and is cached once under "mat_line".
        /// </summary>
        Material LineMat => Persist("mat_line", () => new Material(LabShaders.Find("Sprites/Default")) { name = "TableLine" });

        /// <summary>
        /// These go through Lit's cache, so the colour, smoothness and metal given here only count
        /// on the first request for each key.
        /// </summary>
        Material Rubber => Lit("rubber_dark", Hex("2b2d31"), 0.3f, 0f);
        Material Cork => Lit("cork", Hex("b08150"), 0.15f, 0f);
        Material PaperWhite => Lit("paper_white", Hex("f8f9fa"), 0.15f, 0f);
        Material PlasticDark => Lit("plastic_dark", Hex("343a40"), 0.4f, 0f);
        Material IronStand => Lit("iron_stand", Hex("495057"), 0.5f, 0.8f);
        Material BubbleMat => Glass("gas_bubble", Hex("ffffff", 0.32f), 0.95f, Color.black);
        Material Chrome => Lit("chrome_rod", Hex("ced4da"), 0.8f, 0.9f);

        /// <summary>
        /// Prefers the URP Lit shader and falls back to Standard when LabShaders.Find returns
        /// nothing for it.
        /// </summary>
        static Material LitBase()
        {
            Shader sh = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!sh) sh = LabShaders.Find("Standard");
            return new Material(sh);
        }

        /// <summary>
        /// Writes the colour to both colour properties the material has, so one call works
        /// whichever of the two its shader uses. A null material is ignored.
        /// </summary>
        static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        /// <summary>
        /// Does nothing if the shader has no emission property. Otherwise it turns the emission
        /// keyword on even for the default black colour, and it sets the GI flags to None.
        /// </summary>
        static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty(EmissionId)) return;
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }

        /// <summary>
        /// Puts the material into transparent surface mode for URP-style shaders. Alpha mode blends
        /// SrcAlpha with OneMinusSrcAlpha. Additive mode sets _Blend to 2 and the destination
        /// factor to One, so overlapping glows brighten. Depth writes are turned off, and the
        /// material moves to the Transparent render queue (3000) so it draws after opaque objects.
        /// </summary>
        static void MakeTransparent(Material mat, bool additive = false)
        {
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", (float)(additive ? BlendMode.One : BlendMode.OneMinusSrcAlpha));
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.renderQueue = (int)RenderQueue.Transparent;
        }

        // Surfaces read a little less glossy than asked; metals keep more of their sheen.
        static float Matte(float smooth, float metal = 0f)
            => metal > 0.5f ? Mathf.Min(smooth * 0.62f, 0.52f) : Mathf.Min(smooth * 0.5f, 0.45f);

        /// <summary>
        /// Glass smoothness is capped at 0.80. For example, BubbleMat asks for 0.95 and gets 0.80.
        /// </summary>
        static float GlassSmooth(float smooth) => Mathf.Min(smooth, 0.80f);

        // A cached material keeps its first caller's smoothness; a later caller's value is applied.
        static Material Smooth(Material m, float smooth)
        {
            // Writes to the cached shared material. Every user of that cache key therefore sees
            // the most recently requested smoothness.
            if (!m || !m.HasProperty("_Smoothness") || Mathf.Approximately(m.GetFloat("_Smoothness"), smooth)) return m;
            m.SetFloat("_Smoothness", smooth);
            return m;
        }

        /// <summary>
        /// Cached under "mat_" + key, so c, smooth, metal and emission only shape the first
        /// material built for that key. Smoothness goes through Matte: the electron material asks
        /// for 0.92 with metal 0.05 and gets min(0.46, 0.45) = 0.45.
        /// </summary>
        Material Lit(string key, Color c, float smooth, float metal = 0f, Color emission = default)
        {
            return Persist("mat_" + key, () =>
            {
                Material m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", Matte(smooth, metal));
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
                SetEmission(m, emission);
                return m;
            });
        }

        /// <summary>
        /// Unlike Lit, it re-applies smoothness on every call through Smooth. A later caller with
        /// the same key but a different smoothness changes the shared material.
        /// </summary>
        Material Glass(string key, Color c, float smooth = 0.9f, Color emission = default)
        {
            return Smooth(Persist("mat_" + key, () =>
            {
                Material m = LitBase();
                m.name = key;
                MakeTransparent(m);
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", GlassSmooth(smooth));
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                SetEmission(m, emission);
                return m;
            }), GlassSmooth(smooth));
        }

        /// <summary>
        /// Uses the URP Unlit shader with no fallback. The texture is assigned to both _BaseMap and
        /// _MainTex when present, and transparent mode is on unless the caller turns it off.
        /// </summary>
        Material Unlit(string key, Color c, bool additive, Texture tex = null, bool transparent = true)
        {
            return Persist("mat_" + key, () =>
            {
                Material m = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = key };
                if (transparent) MakeTransparent(m, additive);
                if (tex)
                {
                    if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
                }
                SetColor(m, c);
                return m;
            });
        }

        /// <summary>
        /// The key carries the colour's RGBA hex. Each distinct colour, alpha included, therefore
        /// gets its own cached material, and a change to glowStrength produces new halo keys.
        /// </summary>
        Material Halo(Color c) => Unlit("halo_" + Key(c), c, true, GlowTex);
        Material RingMat(Color c) => Unlit("ring_" + Key(c), c, false, null);
        Material RingGlowMat(Color c) => Unlit("ringglow_" + Key(c), c, true, null);

        /// <summary>
        /// Overrides colour and emission on this renderer only, through the shared property block.
        /// The shared material asset stays as it is.
        /// </summary>
        void Tint(Renderer r, Color c, Color emission)
        {
            if (!r) return;
            _mpb ??= new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// Like Tint, but leaves whatever emission the renderer's block already holds.
        /// </summary>
        void TintColor(Renderer r, Color c)
        {
            if (!r) return;
            _mpb ??= new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            r.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// Returns the cached sprite while it is still alive. Otherwise it builds the texture,
        /// creates a centre-pivot sprite at 100 pixels per unit with an equal border on all four
        /// sides for slicing, and owns both objects. Only the sprite is stored in _assets.
        /// </summary>
        Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border = 0f)
        {
            if (_assets.TryGetValue(key, out Object o) && o is Sprite sp && sp) return sp;
            Texture2D tex = Own(makeTex());
            Sprite s = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            s.name = key;
            _assets[key] = Own(s);
            return s;
        }

        // ─── Scene nodes ────────────────────────────────────────────────────
        // A kept node is found again by name and occurrence on a rebuild; an unkept one is made anew
        // and marked DontSave. _fresh says whether the object was just made.
        GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // The key is the parent's instance ID plus the name. idx is how many times this name
            // was already requested under this parent during the counts held in _occ.
            string key = parent.GetInstanceID() + "/" + objName;
            _occ.TryGetValue(key, out int idx);
            _occ[key] = idx + 1;
            // Only kept children are searched, and DontSave ones are skipped. The idx-th match is
            // returned, so the third request for "Row" under one parent gets the third kept child
            // named Row.
            if (keep)
            {
                int seen = 0;
                foreach (Transform child in parent)
                {
                    if (child.name != objName || (child.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    if (seen++ == idx) { _fresh = false; return child.gameObject; }
                }
            }
            GameObject go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            // Layer 5 is Unity's built-in UI layer. World objects go on _layer.
            go.layer = ui ? 5 : _layer;
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            // Only new kept objects mark the scene as changed. DontSave ones never do.
            if (keep) _sceneChanged = true;
            _fresh = true;
            return go;
        }

        /// <summary>
        /// Adds the component only if the object lacks one, so calling it on a reused node never
        /// creates duplicates.
        /// </summary>
        static T Get<T>(GameObject go) where T : Component
        {
            T c = go.GetComponent<T>();
            return c ? c : go.AddComponent<T>();
        }

        GameObject Node(string objName, Transform parent, bool keep = true) => Make(objName, parent, false, keep);

        /// <summary>
        /// On a reused node the renderer is returned without touching scale, mesh or material, so
        /// the node's existing state is left as it is. Because scale is compared with default, an
        /// explicit Vector3.zero also gives a scale of one.
        /// </summary>
        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat, Vector3 scale = default, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool made = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (!made) return mr;
            go.transform.localScale = scale == default ? Vector3.one : scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        /// <summary>
        /// The material comes through a callback, so Lit or Glass is only consulted when the node
        /// is new. SphereMesh has a diameter of 1, which is why the scale is twice the radius.
        /// </summary>
        MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool made = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (!made) return mr;
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        // A billboarded glow quad.
        Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool made = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (made)
            {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                // Example: a glow colour with alpha 0.75 at glowStrength 1 gets a halo alpha of
                // 0.6375.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            _billboards.Add(go.transform);
            return go.transform;
        }

        // An electron sphere with a soft glow around it.
        Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            // The glow quad is 6.5 times the radius across. ColorBall runs on every call, so the
            // colour is applied to reused electrons as well as new ones.
            Transform node = Node(objName, parent, keep).transform;
            MeshRenderer body = Ball(node, "Body", radius, () => Lit("electron", Hex("4dabf7"), 0.92f, 0.05f, Hex("1c7ed6") * 0.9f), keep);
            Transform glow = Glow(node, Hex("ffffff", 0.75f), radius * 6.5f, "Glow", keep);
            var b = new Ball3 { root = node, body = body, glow = glow, glowR = glow.GetComponent<MeshRenderer>(), size = radius };
            ColorBall(b, c, 1f);
            return b;
        }

        // Calls that leave out the rotation (and scale, position) place the part upright, unscaled, at the origin.
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos)
            => Solid(parent, objName, mesh, mat, pos, Vector3.one, Quaternion.identity);
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale)
            => Solid(parent, objName, mesh, mat, pos, scale, Quaternion.identity);
        MeshRenderer Cyl(Transform parent, string objName, Material mat, Vector3 pos, Vector3 scale)
            => Cyl(parent, objName, mat, pos, scale, Quaternion.identity);
        MeshRenderer Torus(Transform p, string nm, float r, float thick, Material mat)
            => Torus(p, nm, r, thick, mat, Vector3.zero, Quaternion.identity);
        TextMeshPro Tag3D(Transform parent, string text, Color c, float size) => Tag3D(parent, text, c, size, Vector3.zero);
        TextMeshProUGUI InfoText(Transform parent, string text, float size) => InfoText(parent, text, size, CInk);

        /// <summary>
        /// For the six listed metals the values passed are 0.5 metallic and 0.74 smoothness. Matte
        /// only takes its metal branch above 0.5, so these still get 0.74 × 0.5 = 0.37. Non-metals
        /// get 0.58 × 0.5 = 0.29. Emission is 6% of the element tint.
        /// </summary>
        Material ElMat(string s)
        {
            Color c = ElColor(s);
            bool metal = s is "Ag" or "Al" or "Fe" or "Cu" or "Zn" or "Pb";
            return Lit("atom_" + s, c, metal ? 0.74f : 0.58f, metal ? 0.5f : 0.05f, c * 0.06f);
        }

        // A surface of revolution: the (radius, height) profile turned round the Y axis.
        static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            // Each profile segment becomes its own band of seg + 1 vertex pairs; the seam vertex
            // appears at both 0 and 2π. Normals are flat within a band and not shared between
            // bands, so corners stay sharp. CylMesh's 4 points at 32 segments give 3 × 33 × 2 =
            // 198 vertices and 3 × 32 × 2 = 192 triangles.
            var V = new List<Vector3>();
            var N = new List<Vector3>();
            var T = new List<int>();
            for (int i = 0; i < prof.Length - 1; i++)
            {
                Vector2 a = prof[i], b = prof[i + 1];
                Vector2 d = b - a;
                // Outward normal in the (r, y) plane.
                Vector2 n = new Vector2(d.y, -d.x).normalized;

                int p0 = V.Count;
                for (int s = 0; s <= seg; s++)
                {
                    float th = s / (float)seg * Mathf.PI * 2f;
                    float c = Mathf.Cos(th);
                    float sn = Mathf.Sin(th);
                    V.Add(new Vector3(a.x * c, a.y, a.x * sn));
                    V.Add(new Vector3(b.x * c, b.y, b.x * sn));
                    Vector3 nn = new Vector3(n.x * c, n.y, n.x * sn);
                    N.Add(nn);
                    N.Add(nn);
                }
                for (int s = 0; s < seg; s++)
                {
                    int i0 = p0 + s * 2;
                    int i1 = i0 + 2;
                    // Two triangles per quad between neighbouring angles. Their winding goes with
                    // the outward normal above.
                    T.Add(i0); T.Add(i0 + 1); T.Add(i1 + 1);
                    T.Add(i0); T.Add(i1 + 1); T.Add(i1);
                }
            }
            Mesh m = new Mesh { name = meshName };
            m.SetVertices(V);
            m.SetNormals(N);
            m.SetTriangles(T, 0);
            m.RecalculateBounds();
            return m;
        }

        // Part 0's text panel: the step being shown (HsBody follows the chosen scientist).
        void BuildHsInfo(Transform content)
        {
            // Sets up part 0's pane: the body text starts on the first HsBody entry, and the pane
            // is stored in _panes[0] so the part switcher can show or hide it.
            var c = VBox(content, 12, "History Info");
            InfoHeader(c, TableContent.HsEyebrow, TableContent.PartTags[0], TableContent.HsTitle);
            var b = InfoBlock(c, "Intro");
            _hsBody = InfoText(b, TableContent.HsBody[0], 17, CInk, "Body");
            Memo(c);
            _panes[0] = c.gameObject;

            // One guess a scientist, checked on that scientist's board (as the groups part does).
            string allDone = "এই ধাপের প্রশ্ন শেষ! বাঁয়ে পরের বিজ্ঞানী বেছে নিন।";
            // One question flow per scientist board, indexed the same way as _hsBoards. Each chk
            // lambda reads the board's state fields when it is evaluated, not when it is built.
            _hsQ[0] = NewFlow(_hsAsk, _hsMsg, allDone, HsUI, new Qs
            {
                q = "ল্যাভয়সিয়ে মৌলগুলোকে কোন দুই ভাগে ভাগ করেছিলেন?",
                o = new[] { "ধাতু ও অধাতু", "কঠিন ও তরল", "ভারী ও হালকা" },
                c = 0,
                how = "টাইলগুলো দুই ঝুড়িতে সাজিয়ে \"মিলিয়ে দেখুন\" চাপুন।",
                chk = () => _hsLavOk,
                dock = () => new[] { _hsCheck },
                ex = "ধাতু আর অধাতু: এই প্রথম মৌলগুলোকে ধর্ম দেখে ভাগ করা হলো।"
            });
            _hsQ[1] = NewFlow(_hsAsk, _hsMsg, allDone, HsUI, new Qs
            {
                q = "ত্রয়ীর মাঝের মৌলের ভর দুই পাশের দুটি ভরের গড়ের তুলনায় কেমন?",
                o = new[] { "প্রায় সমান", "প্রায় দ্বিগুণ", "প্রায় অর্ধেক" },
                c = 0,
                how = "একটি সারির মাঝের টাইলে চাপ দিন।",
                chk = () => _hsTriEq[0] && _hsTriEq[0].text.Length > 0 || _hsTriEq[1] && _hsTriEq[1].text.Length > 0 || _hsTriEq[2] && _hsTriEq[2].text.Length > 0,
                ex = "প্রতিটি ত্রয়ীতে মাঝের মৌলের ভর দুই পাশের ভরের গড়ের প্রায় সমান।"
            });
            _hsQ[2] = NewFlow(_hsAsk, _hsMsg, allDone, HsUI, new Qs
            {
                q = "ভর অনুযায়ী সাজালে Li-এর মতো ধর্ম কোন মৌলের?",
                o = new[] { "অষ্টম মৌল Na", "পরের মৌল Be", "দশম মৌল Mg" },
                c = 0,
                how = "\"পরপর বাজান\" চাপুন।",
                chk = () => _hsPlayed,
                dock = () => new[] { _hsPlayBtn },
                ex = "সুর ঘুরে ফিরে আসে: Li-এর অষ্টম Na, Na-এর অষ্টম K।"
            });
            // The check needs at least five Mendeleev tiles and a pop on tile 1 or tile 4.
            _hsQ[3] = NewFlow(_hsAsk, _hsMsg, allDone, HsUI, new Qs
            {
                q = "মেন্ডেলিফ সারণিতে ফাঁকা ঘর রেখেছিলেন কেন?",
                o = new[] { "তখনো অনাবিষ্কৃত মৌলের জন্য", "ভুল করে", "নিষ্ক্রিয় গ্যাসের জন্য" },
                c = 0,
                how = "ফাঁকা ঘরে চাপ দিন।",
                chk = () => _hsMen.Count > 4 && (_hsMen[1].pop > 0f || _hsMen[4].pop > 0f),
                ex = "ফাঁকা ঘরের মৌলগুলো পরে আবিষ্কৃত হয়ে তাঁর অনুমানের সাথে মিলে যায়।"
            });
            // Passes only once the atomic-number order has been applied and mass order is off.
            _hsQ[4] = NewFlow(_hsAsk, _hsMsg, allDone, HsUI, new Qs
            {
                q = "মোসলে মৌলগুলো কী অনুযায়ী সাজালেন?",
                o = new[] { "পারমাণবিক সংখ্যা", "পারমাণবিক ভর", "আবিষ্কারের সাল" },
                c = 0,
                how = "\"পারমাণবিক সংখ্যা অনুযায়ী সাজান\" চাপুন।",
                chk = () => _hsMosOrder > 0 && !_hsMassOrder,
                dock = () => new[] { _hsByZ },
                ex = "ভর অনুযায়ী সাজালে দুটি মৌল ভুল গ্রুপে পড়ে; পারমাণবিক সংখ্যা অনুযায়ী সাজালে সব ঠিক জায়গায় বসে।"
            });
        }

        // A wooden bench with a tiled top at 'at', w wide and d deep.
        void LabBench(Transform R, float w, float d, Vector3 at)
        {
            // The body is 0.32 high centred 0.2 below 'at', so it spans -0.36 to -0.04. The
            // 0.06-thick top sits at -0.03, spans -0.06 to 0 and is inset 0.04 on each side, so
            // its surface is level with 'at'. The shadow sits just under the body at -0.37.
            Box(R, "Bench Body", Bench, at + new Vector3(0f, -0.2f, 0f), new Vector3(w, 0.32f, d));
            Box(R, "Bench Top", Lit("bench_tile", Hex("e9ecef"), 0.35f, 0f), at + new Vector3(0f, -0.03f, 0f), new Vector3(w - 0.08f, 0.06f, d - 0.08f));
            ShadowBlob(R, at + new Vector3(0f, -0.37f, 0f), w * 1.1f, d * 1.25f);
        }

        // The key spotlight follows the lab's light setting and the stage's world scale.
        void StepKeySpot(float world)
        {
            if (!_keySpot) return;
            _keySpot.intensity = 1.2f * lightIntensity;
            // The range grows with the stage's world scale but has a floor: a scale under 0.1
            // still gives a range of 3.
            _keySpot.range = 30f * Mathf.Max(0.1f, world);
        }

        /// <summary>
        /// Works out _fit, the stage scale that fits the content into the screen area the UI panels
        /// leave free, and _face, a camera-facing rotation turned only about the vertical axis.
        /// </summary>
        private void FitToFreeArea(Camera cam)
        {
            Transform ct = cam.transform;
            Vector3 c = _stage.position;
            float d = Mathf.Max(0.05f, Vector3.Dot(c - ct.position, ct.forward));
            Vector3 f = Vector3.ProjectOnPlane(ct.forward, Vector3.up);
            // When the camera looks almost straight up or down, the flattened forward vector has a
            // squared length of 1e-4 or less. In that case the full forward and the camera's up
            // are used instead.
            _face = f.sqrMagnitude > 1e-4f ? Quaternion.LookRotation(f.normalized, Vector3.up) : Quaternion.LookRotation(ct.forward, ct.up);
            Rect pr = cam.pixelRect;
            float left = pr.xMin, right = pr.xMax, bottom = pr.yMin, top = pr.yMax;
            // Forces the canvas layout to update first, so FreeRect reads current panel sizes. If
            // FreeRect fails, the camera's whole pixel rect is used.
            Canvas.ForceUpdateCanvases();
            if (Ch3Layout.FreeRect(_mid, out Rect free)) { left = free.xMin; right = free.xMax; bottom = free.yMin; top = free.yMax; }
            float freeW = Mathf.Max(50f, right - left);
            float reserve = bottomReserve * (_uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f);
            float topR = topReserve * (_uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f);
            float freeH = Mathf.Max(50f, top - bottom - reserve - topR - 20f);
            // For an orthographic camera this makes d × tan equal the orthographic size, so the
            // same formula below serves both projections.
            float tan = cam.orthographic ? cam.orthographicSize / d : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // World units per screen pixel at the stage's depth. At fov 60°, d = 10 and a pixel
            // height of 1080, this is 10 × 0.577 / 540 ≈ 0.0107.
            float freeHalfW = d * tan / (pr.height * 0.5f);
            ContentExtents(out float hw, out float hh);
            // Takes the smaller of the height and width fits, then leaves a 6% margin. With 0.0107
            // units per pixel, a free height of 600 px, hh = 2, a free width of 800 px and hw = 5,
            // the two fits are 1.60 and 0.855, so _fit ≈ 0.804.
            _fit = Mathf.Min(freeH * 0.5f * freeHalfW / hh, freeW * 0.5f * freeHalfW / hw) * 0.94f;
        }

        /// <summary>
        /// Hides the 3D title and copies its text and colour onto the UI title line. It writes only
        /// values that differ, so unchanged frames touch nothing.
        /// </summary>
        private void MirrorTitle()
        {
            if (!_title3D || !_titleLine) return;
            if (_title3D.gameObject.activeSelf) _title3D.gameObject.SetActive(false);
            if (_titleLine.text != _title3D.text) _titleLine.text = _title3D.text;
            if (_titleLine.color != _title3D.color) _titleLine.color = _title3D.color;
        }

        /// <summary>
        /// Moves the Cinemachine composer's screen position so the camera target sits at the centre
        /// of the free model area, between the bottom and top reserves. Offsets are fractions of
        /// the screen from its centre.
        /// </summary>
        private void CenterOnModelArea()
        {
            if (!Ch3Layout.FreeRect(_mid, out Rect r)) return;
            float w = Screen.width, h = Screen.height;
            if (w < 1f || h < 1f) return;
            Script.NewInputSystem.CameraPanner p = GetComponent<Script.NewInputSystem.CameraPanner>();
            Unity.Cinemachine.CinemachineCamera vcam = p ? p.cam : null;
            if (!vcam) return;
            Unity.Cinemachine.CinemachinePositionComposer pc = vcam.GetComponent<Unity.Cinemachine.CinemachinePositionComposer>();
            if (!pc) return;
            float btnW = _uiRoot ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float bottom = r.yMin + bottomReserve * btnW;
            float top = r.yMax - topReserve * btnW;
            // If the reserves leave a band under 20 px tall, the whole free rect is used instead.
            if (top - bottom < 20f) { bottom = r.yMin; top = r.yMax; }
            // Horizontal example: a free-area centre at x = 1100 on a 1920 px screen gives 1100 /
            // 1920 - 0.5 ≈ 0.073. The vertical value is mirrored because screen pixels count
            // upward while the composer's value increases downward.
            Vector2 want = new Vector2(r.center.x / w - 0.5f, 0.5f - ((bottom + top) * 0.5f) / h);
            Unity.Cinemachine.ScreenComposerSettings s = pc.Composition;
            // Skips the write when the change is under 1e-4 in length, so a steady layout does not
            // reassign the composition every frame.
            if ((s.ScreenPosition - want).sqrMagnitude < 1e-8f) return;
            s.ScreenPosition = want;
            pc.Composition = s;
        }

        /// <summary>
        /// Returns (-9999, -9999) when there is no camera or the point is behind it, which places
        /// such points far off-screen.
        /// </summary>
        private Vector2 ToScreen(Vector3 world)
        {
            Camera cam = Cam;
            if (!cam) return new Vector2(-9999f, -9999f);
            Vector3 sp = cam.WorldToScreenPoint(world);
            return sp.z < 0f ? new Vector2(-9999f, -9999f) : new Vector2(sp.x, sp.y);
        }

        private void GridRow(Transform parent, string[] cells, bool header, out List<TextMeshProUGUI> list)
        {
            RectTransform row = UiRect(header ? "Header" : "Row", parent, true);
            // Txt calls below overwrite _fresh, so the row's own fresh flag is captured here. The
            // later _fresh check refers to each cell.
            bool fresh = _fresh;
            Image bg = Get<Image>(row.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 3.5555556f;
                // Header rows get a fully transparent background. Body rows get a faint white
                // tint.
                bg.color = header ? new Color(0f, 0f, 0f, 0f) : new Color(1f, 1f, 1f, 0.03f);
                bg.raycastTarget = false;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(row.gameObject);
                h.padding = new RectOffset(6, 6, 6, 6);
                h.spacing = 4f;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = true;
                h.childForceExpandHeight = false;
            }
            list = new List<TextMeshProUGUI>();
            for (int i = 0; i < cells.Length; i++)
            {
                // Headers use 13 pt muted bold text. In body rows the first column is 15 pt bold
                // white and the others are 14 pt regular.
                TextMeshProUGUI t = Txt(row, cells[i], header ? 13f : (i == 0 ? 15f : 14f),
                    header ? CMuted : (i == 0 ? Color.white : CStageInk),
                    header || i == 0 ? FontStyles.Bold : FontStyles.Normal,
                    TextAlignmentOptions.Midline, "Cell");
                if (_fresh)
                {
                    t.lineSpacing = 0f;
                    // The first column gets a flex weight of 1.4 against 1 for the rest, so it
                    // takes a wider share of the row.
                    Flex(t.gameObject, i == 0 ? 1.4f : 1f);
                }
                list.Add(t);
            }
        }

        /// <summary>
        /// Calls Unity's float Range, which can return either end of the range.
        /// </summary>
        private static float Rnd(float a, float b) { return UnityEngine.Random.Range(a, b); }

        private static Vector3 RndV(float a, float b) { return new Vector3(Rnd(a, b), Rnd(a, b), Rnd(a, b)); }

        /// <summary>
        /// Clears every pill's on state. Before the answer is revealed all pills stay enabled.
        /// After the reveal every pill other than the right one and the picked one is disabled, the
        /// right pill turns green and a wrong pick turns dark red. When picked equals right, only
        /// the green applies.
        /// </summary>
        private void MarkPills(List<Pill> pills, bool revealed, int right, int picked)
        {
            if (pills == null) return;
            for (int i = 0; i < pills.Count; i++)
            {
                SetPillOn(pills[i], false);
                SetPillDisabled(pills[i], revealed && i != right && i != picked);
                if (revealed)
                {
                    if (i == right) pills[i].fill.color = Hex("2f9e44");
                    else if (i == picked) pills[i].fill.color = Hex("6b2027");
                }
            }
        }

        /// <summary>
        /// Passes null through unchanged. Any live object is flagged DontSave, so it never goes
        /// into the saved scene, and it is recorded in _owned.
        /// </summary>
        private T Own<T>(T obj) where T : Object
        {
            if (!obj) return obj;
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        /// <summary>
        /// The alpha argument always replaces any alpha in the hex string. For example,
        /// Hex("ffffff", 0.32f) is white at 32% opacity.
        /// </summary>
        private static Color Hex(string h, float a = 1)
        {
            ColorUtility.TryParseHtmlString("#" + h, out var c);
            c.a = a;
            return c;
        }

        /// <summary>
        /// Scales the existing alpha rather than replacing it: 0.8 faded by 0.5 gives 0.4.
        /// </summary>
        private static Color Fade(Color c, float a)
        {
            c.a *= a;
            return c;
        }

        /// <summary>
        /// An eight-character RGBA hex string, used to build material cache keys.
        /// </summary>
        private static string Key(Color c) => ColorUtility.ToHtmlStringRGBA(c);

        private static string P(string s) => MultiLangText.Process(s);

        /// <summary>
        /// A cached entry is reused only if it has the requested type and has not been destroyed,
        /// using Unity's null check on objects. Otherwise a new one is made, owned, and stored over
        /// the old entry.
        /// </summary>
        private T Persist<T>(string key, Func<T> make) where T : Object
        {
            if (_assets.TryGetValue(key, out var got) && got is T hit && hit) return hit;
            var o = Own(make());
            _assets[key] = o;
            return o;
        }

        /// <summary>
        /// Children are collected into a list before any are removed, so the transform is not
        /// enumerated while its children change. Each one is deactivated first so it stops showing
        /// at once.
        /// </summary>
        static void ClearChildren(Transform t)
        {
            if (!t) return;
            var zaps = new List<GameObject>();
            foreach (Transform c in t) zaps.Add(c.gameObject);
            for (int i = 0; i < zaps.Count; i++)
            {
                zaps[i].SetActive(false);
                Zap(zaps[i]);
            }
        }

        /// <summary>
        /// Quadratic ease-in-out: 0.25 maps to 0.125, 0.5 to 0.5 and 0.75 to 0.875. This overload
        /// takes only a float and is unrelated to Smooth(Material, float).
        /// </summary>
        static float Smooth(float t) { return t < .5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) * .5f; }

        // Element tints.
        static Color ElColor(string s) => s switch
        {
            "H" => Hex("f1f3f5"),
            "Li" => Hex("cc5de8"),
            "Be" => Hex("94d82d"),
            "B" => Hex("ffc078"),
            "C" => Hex("5c636a"),
            "N" => Hex("4dabf7"),
            "O" => Hex("ff4d6d"),
            "F" => Hex("8ce99a"),
            "Ne" => Hex("ffc9c9"),
            "Na" => Hex("b197fc"),
            "Mg" => Hex("63e6be"),
            "Al" => Hex("c0c8d4"),
            "Si" => Hex("e0c097"),
            "P" => Hex("ffa94d"),
            "S" => Hex("ffd43b"),
            "Cl" => Hex("51cf66"),
            "Ar" => Hex("d0bfff"),
            "K" => Hex("9775fa"),
            "Ca" => Hex("dee2e6"),
            "He" => Hex("c3fae8"),
            "Kr" => Hex("a5d8ff"),
            "Xe" => Hex("91a7ff"),
            "Rn" => Hex("e599f7"),
            "Fe" => Hex("e8590c"),
            "Cu" => Hex("d9773a"),
            "Zn" => Hex("9fb3c8"),
            "Ag" => Hex("e9ecef"),
            "Pb" => Hex("7d8590"),
            _ => Hex("adb5bd"),
        };

        // Atom = element-coloured ball + its symbol label, tracked in _letters.
        MeshRenderer Atom(Transform parent, string objName, string sym, float r,
                          bool keep = false)
        {
            // keep defaults to false, so atoms are DontSave and rebuilt each time. The scale is
            // set again after Ball because a reused node would otherwise keep its old size.
            MeshRenderer m = Ball(parent, objName, r, () => ElMat(sym), keep);
            m.transform.localScale = Vector3.one * (r * 2f);
            Color lc = ElColor(sym);
            // Perceived brightness from the 0.30 / 0.59 / 0.11 weights. Above 0.72 the label is
            // dark: H (f1f3f5) scores about 0.95 and gets dark text, while C (5c636a) scores about
            // 0.38 and gets white. Two-letter symbols use a smaller size factor so they fit the
            // ball.
            bool darkIsh = lc.r * 0.30f + lc.g * 0.59f + lc.b * 0.11f > 0.72f;
            TextMeshPro t = Label(parent, sym, darkIsh ? Hex("1b2430") : Color.white,
                                  r * (sym.Length > 1 ? 7.8f : 9.2f),
                                  objName + " Symbol", false);
            t.fontStyle = FontStyles.Bold;
            t.transform.localPosition = m.transform.localPosition;
            // Registers the label with its atom so PlaceLetters can move it each time it runs.
            _letters.Add(new(t, m.transform));
            return m;
        }

        // Keep each tracked letter on the camera side of its atom.
        void PlaceLetters()
        {
            Camera c = Cam;
            if (!c) return;
            Vector3 camPos = c.transform.position;
            // Runs backwards so RemoveAt does not skip the next pair. Pairs whose label or atom
            // has been destroyed are dropped.
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                TextMeshPro t = _letters[i].Key;
                Transform a = _letters[i].Value;
                if (!t || !a) { _letters.RemoveAt(i); continue; }
                if (!t.gameObject.activeInHierarchy) continue;
                Vector3 ap = a.position;
                // Ball scales a unit-diameter sphere, so half of lossyScale.x is the atom's world
                // radius. The label sits 1.15 radii out toward the camera: an atom of radius 0.2
                // has its label 0.23 from its centre.
                float rr = a.lossyScale.x * 0.5f;
                t.transform.position = ap + (camPos - ap).normalized * (rr * 1.15f);
            }
        }
    }
}
