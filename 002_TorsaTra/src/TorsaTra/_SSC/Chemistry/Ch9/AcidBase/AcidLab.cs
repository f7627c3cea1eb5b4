/*
 * Holds the shared state of an acid and base chemistry lab scene component, along with the helpers
 * that build its 3D props. The state covers palette and UI colours, geometry constants, and
 * per-segment fields for the six lesson segments chosen by `part`. The helpers build
 * element-coloured atoms with camera-facing symbol labels, bonds, a tiled bench, tori and a lathed
 * conical flask with its liquid. The flask constants FkR, FkCone, FkNeck, FkTop and FkWall are
 * shared by the glass profile, the liquid radius function and the graduation placement, so
 * changing one moves all three. Atom records each label in _letters, and PlaceLetters later
 * repositions those labels every time it runs. ExecuteAlways makes the component run in edit mode
 * too, and DefaultExecutionOrder(1000) orders its Unity callbacks after scripts with lower order
 * values.
 */
using System;
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Script.NewInputSystem;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    [ExecuteAlways, DefaultExecutionOrder(1000)]
    public partial class AcidLab : MonoBehaviour
    {
        // ---- Palette ---------------------------------------------------

        static readonly Color CPink = Hex("f513e4", 1f), CPos = Hex("ff6b6b", 1f);
        static readonly Color CNeg = Hex("4dabf7", 1f), CLeaf = Hex("37b24d", 1f);
        static readonly Color CLabel = Hex("dee2e6", 1f);
        static readonly Vector3[] T4, PL3, PYR;
        // Conical flask profile (local units).
        const float FkR = 1f, FkCone = 1.7f, FkNeck = 0.32f, FkTop = 2.45f, FkWall = 0.035f;

        // ---- Ion models, for the tester's readout --------
        static readonly Dictionary<string, IonDef> Ions = new()
        {
            ["hp"] = Ion("H⁺", CPink, 1f, 0.020f, "hp"),
            ["oh"] = Ion("OH⁻", CNeg, 1f, 0.21f, "oh"),
            ["cl"] = Ion("Cl⁻", CPos, 1f, 0.13f, "cl"),
            ["na"] = Ion("Na⁺", CLeaf, 1f, 0.17f, "na"),
            ["ca"] = Ion("Ca²⁺", new Color(1, .85f, .25f), 1f, 0.12f, "ca"),
        };

        // ---- Particle tools --------------------------------------------
        const int SparkCount = 220;
        Transform _sparkRoot, _confettiRoot;
        int _sparkNext;
        static readonly string[] ConfettiCols;
        static readonly Color CProton, CNeutron, CAlpha, CBeta, CGamma;
        Material _pMat, _nMat;
        TMPro.TextMeshPro _result3D;
        int _puffNext;

        // ---- Part 3: gas tests ------------------------------------------
        static readonly Vector3 GsOff;
        const float GsTubeS = 0.6f;
        static readonly Vector3 GsTubeA, GsTubeB;
        static readonly string[] GsNames, GsShort;
        static readonly float[] GsRate;
        static readonly int[] GsGas;
        static readonly string[] GsEq;
        Transform _gsRoot, _gsDelivery, _gsSplint, _gsSel;
        Vessel _gsA, _gsB;
        Fizz _gsFizzA, _gsFizzB;
        Flame _gsSplintFlame, _gsBurner;
        TMPro.TextMeshPro _gsPop, _gsEq3D;
        int _gsPick;
        int _gsSplintStage;
        float _gsLeft;
        float _gsGasAmt;
        float _gsMilk;
        float _gsSplintT;
        float _gsPopT;
        float _gsQuietT;
        bool _gsH2Lime;
        bool _gsRoute;
        bool _gsPopped;
        bool _gsOut;
        bool _gsMilky;
        bool _gsCuQuiet;
        List<Pill> _gsPills;
        RectTransform _gsBox;
        Ask _gsAsk;
        TextMeshProUGUI _gsMsg, _gsEqUi;
        Pill _gsAdd, _gsSplintBtn, _gsLime, _gsFresh;
        Meter _gsMGas, _gsMLeft;
        QFlow _gsQ;
        Vector3 _gsSplintHome, _gsMouth;

        // ---- Guide -------------------------------------------------------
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
        static readonly Color CHalo;
        static readonly Vector3[] GCorners, GCorners2;
        int _gScrollFrames;

        // ---- Part 4: hard water and soap --------------------------------
        static readonly Vector3 HwOff;
        const float HwTubeS = 0.6f;
        const float HwLevel = 0.36f;
        static readonly Vector3 HwBoilAt;
        static readonly string[] HwNames, HwTag, HwKind, HwSalt;
        Transform _hwRoot, _hwSel;
        Drops _hwDrops;
        Flame _hwFlame;
        int _hwPick;
        int _hwBoilStage;
        float _hwBoilT;
        float _hwShakeT;
        bool _hwScumSeen;
        bool _hwBoilFoam;
        bool _hwSodaFoam;
        List<Pill> _hwPills;
        RectTransform _hwBox;
        Ask _hwAsk;
        TextMeshProUGUI _hwMsg, _hwNow;
        Pill _hwSoapBtn, _hwShakeBtn, _hwBoilBtn, _hwSodaBtn, _hwFresh;
        Meter _hwMIon, _hwMSoap;
        QFlow _hwQ;

        // ---- Part 0: acid or alkali? ------------------------------------
        static readonly Vector3 IdOff;
        static readonly string[] IdSamples;
        static readonly float[] IdPh;
        static readonly string[] IdInds;
        static readonly Color LitBlue, LitRed;
        Transform _idRoot, _idLab, _idStrong;
        int _idMode;
        int _idSample;
        int _idInd;
        MeshRenderer _idSel;
        Transform _idPip, _idStripG;
        MeshRenderer _idStripWet, _idStripDry;
        Vector3 _idPipHome, _idBlueHome, _idRedHome;
        Drops _idDrops;
        int _idAnimI;
        float _idT;
        Color _idFrom, _idTo;
        List<Pill> _idModes, _idSamplePills, _idIndPills;
        RectTransform _idSampleBox, _idIndBox;
        RectTransform _idCtrl0, _idCtrl1, _idInfo0, _idInfo1;
        Ask _idAsk, _isAsk;
        TextMeshProUGUI _idMsg, _isMsg;
        Pill _idTest, _idFresh, _isSw, _isZoom;
        QFlow _idQ, _isQ;
        Transform _isSwArm;
        bool _isOn;
        bool _isZoomOn;
        bool _isWasOn;
        float _isK;
        Meter _isM0, _isM1, _isI0, _isI1;

        // ---- Neutralization flask model (world metres) ------------------
        static readonly Vector3 NtOff = new Vector3(6.8f, 1.240f, 4.30f);
        /// <summary>
        /// The burette heights rise in the order NtTip 1.90, NtCock 2.25, NtFifty 2.60, NtZero
        /// 5.60, NtTopY 5.95, so the NtZero mark sits 3.00 units above the NtFifty mark.
        /// </summary>
        const float NtBx = 0.1f;
        const float NtBz = 0.55f;
        const float NtTip = 1.90f;
        const float NtCock = 2.25f;
        const float NtZero = 5.60f;
        const float NtFifty = 2.60f;
        const float NtTopY = 5.95f;
        const float NtFlaskScale = 0.72f;
        /// <summary>
        /// Read as mL and mol/L, these two values give an acid sample of 20 × 0.1 = 2 mmol.
        /// </summary>
        const float NtAcidMl = 20f;
        const float NtConc = 0.1f;
        /// <summary>
        /// There are three entries, so any index into this array stays within 0 to 2.
        /// </summary>
        static readonly string[] NtAcids = { "HCl", "H₂SO₄", "CH₃COOH" };
        Transform _ntRoot, _ntBurLiq, _ntKey, _ntGraphRoot;
        Flask _ntFlask;
        Drops _ntDrops;

        LineRenderer _ntCurve;
        TMPro.TextMeshPro _ntRead3D, _ntPh3D;
        int _ntAcid;        // index into NtAcids
        int _ntQueue;
        float _ntVb;
        float _ntFlash;
        float _ntAcc;
        float _ntSwirl;
        float _ntSampleT;
        bool _ntOpen;
        bool _ntOver;
        bool _ntEndShown;
        List<Pill> _ntPills;
        RectTransform _ntBox;
        Ask _ntAsk;
        TextMeshProUGUI _ntMsg, _ntCalc;
        Pill _ntDropBtn, _ntMlBtn, _ntCockBtn, _ntAgain;
        Meter _ntMH, _ntMPh;
        QFlow _ntQ;


        // ---- UI colours -------------------------------------------------
        static readonly Color CCard = new Color(0.14f, 0.17f, 0.22f, 0.94f);
        static readonly Color CInk = new Color(1f, 0.99f, 0.94f, 1f);
        static readonly Color CMuted = new Color(0.82f, 0.87f, 0.95f, 0.96f);
        static readonly Color CLine = new Color(0.38f, 0.45f, 0.55f, 0.85f);
        static readonly Color CAccent = new Color(0.2f, 0.78f, 0.95f, 1f);
        static readonly Color CAccentSoft = new Color(0.2f, 0.78f, 0.95f, 0.22f);
        static readonly Color CStage = new Color(1, 1, 1, 1f);
        static readonly Color CStageInk = new Color(0.12f, 0.13f, 0.16f);
        static readonly Color CGood = new Color(0.3f, 0.85f, 0.6f, 1f);
        static readonly Color CBad = new Color(1f, 0.5f, 0.62f, 1f);
        static readonly Color CInfoCard = new Color(0.17f, 0.22f, 0.30f, 0.95f);
        static readonly Color CPanelCard = new Color(0.10f, 0.14f, 0.22f, 0.96f);
        /// <summary>
        /// Holds the same RGBA values as CAccent.
        /// </summary>
        static readonly Color CTeal = new Color(0.2f, 0.78f, 0.95f, 1f);
        static readonly Color CYellow = Hex("fcc419", 1f);
        static readonly Color CRim, CDrop, CardIdle, CardActive, CPause;
        static readonly Color[] LCol, LSoft;

        // ---- UI ------------------------------------------------------------
        RectTransform _uiRoot, _mid, _resultBox, _actionBar;
        Image _resultBg, _resultStroke;
        CanvasGroup _resultGroup;
        TextMeshProUGUI _result, _titleLine, _resultLine;
        RectTransform _titleBlock;
        TMPro.TextMeshPro _title3D;
        float _resultT;
        ScrollRect _sideScroll, _inputScroll;
        TextMeshProUGUI _badge, _flash, _tip, _hint;
        const float CaptionY = 124f;

        // ---- Part 5: safe water ------------------------------------------
        static readonly Vector3 SwOff;
        const float SwBkS = 0.38f;
        const float SwBkLevel = 0.6f;
        static readonly string[] SwNames, SwShort, SwTreats;
        static readonly float[] SwPh0, SwTds0, SwAs0;
        static readonly int[] SwCol0;
        static readonly float[] SwTurb0;
        Transform _swRoot, _swSel, _swProbe, _swStrip, _swZoom, _swBugRoot;
        MeshRenderer _swStripTip;
        TMPro.TextMeshPro _swLcd, _swUnit, _swZoomTag;
        int _swPick;
        int _swTreat;
        int _swAct;
        int _swActK;
        float _swT;
        bool _swAsSeen;
        bool _swPondClean;
        bool _swBoilAs;
        Vector3 _swProbeHome, _swStripHome;
        List<Pill> _swPills, _swTreatPills;
        RectTransform _swBox, _swTreatBox;
        Ask _swAsk;
        TextMeshProUGUI _swMsg, _swNow;
        Pill _swMeterBtn, _swKitBtn, _swMicBtn, _swTreatBtn, _swFresh;
        QFlow _swQ;

        static readonly Color CElectron, CIsoA, CIsoB, COrange;

        #region Fields
        /// <summary>
        /// These three names also appear, in the same order, in PartObjects below.
        /// </summary>
        const string StageName = "Acid Stage";
        const string UiName = "Acid UI";
        const string SkyName = "Acid Sky";
        const string SutomFontPath = "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";
        const int TabCount = 6;

        public bool showStars = false;

        // ---- Part switch (lesson segments; one scene, tabs per segment) ---
        [Header("Part"), Tooltip("0 এসিড না ক্ষার, 1 pH, 2 প্রশমন, 3 গ্যাস, 4 খর পানি ও সাবান, 5 নিরাপদ পানি"), Range(0, 5)]
        public int part = 0;

        /// <summary>
        /// Serialized with the scene even though it is private, so the assigned font asset survives
        /// reloads.
        /// </summary>
        [SerializeField] TMP_FontAsset banglaFont;
        /// <summary>
        /// Serialized but hidden in the inspector, so the stored value persists with the scene
        /// independently of the BuildVersion constant.
        /// </summary>
        [SerializeField, HideInInspector] int buildVersion;
        const int BuildVersion = 5;
        bool _upgrade;

        const string GenFolder = "Assets/TorsaTra/_SSC/Chemistry/Ch9/Generated";

        /// <summary>
        /// Marked NonSerialized, so Unity never saves it and it returns to false whenever the
        /// component is deserialized or scripts reload.
        /// </summary>
        [NonSerialized] bool _built;
        bool _fresh;
        bool _sceneChanged;
        bool _bake;
        int _layer;
        Camera _cam;
        Transform _stage, _view, _sky;
        int _tab;
        bool _paused;
        float _flashT;
        int _fitFrames;
        Vector2 _lastScreen, _downPos;
        bool _down;
        /// <summary>
        /// Public static copy of the StageName, UiName and SkyName strings, readable without an
        /// instance.
        /// </summary>
        public static readonly string[] PartObjects = { "Acid Stage", "Acid UI", "Acid Sky" };
        bool _lite;
        float _clock;
        CameraPanner _pan;
        CinemachinePositionComposer _composer;
        static readonly Color CGold, CInner;

        MaterialPropertyBlock _mpb;
        static readonly int ColorId, LegacyColorId, EmissionId;

        Mesh _starMesh;
        Color32[] _starCols;
        float[] _starPhase, _starSpeed, _starBase;

        /// <summary>
        /// Static, so one set is shared by every AcidLab instance and lives for the whole app
        /// domain.
        /// </summary>
        static readonly HashSet<Object> s_newAssets = new();
        static readonly Dictionary<int, KeyValuePair<string,string>> s_lastText = new();

        /// <summary>
        /// Five tints, indexed 0 to 4.
        /// </summary>
        static readonly Color[] StarTints = {
            new Color(1.0f, 0.96f, 0.85f), new Color(0.82f, 0.88f, 1.0f),
            new Color(0.88f, 0.8f,  1.0f), new Color(0.8f,  0.95f, 1.0f), new Color(1f,  0.84f, 0.92f)
        };

        static readonly Vector3 KeySpotPos = new Vector3(1.4f, 6.5f, -1.2f);
        Light _keySpot;


        // ---- Part 1: pH scale ----------------------------------------------

        static readonly Vector3 PhOff = NtOff + new Vector3(3.25f, 0f, 0.45f);
        /// <summary>
        /// Water's ionic product, so [H⁺]·[OH⁻] = 1e-14; for example, [H⁺] = 0.1 gives [OH⁻] =
        /// 1e-13.
        /// </summary>
        const float Kw = 1e-14f;
        /// <summary>
        /// The fifth argument runs +1, 0, −1 for HCl, NaCl and NaOH, with all three sharing 0.1 for
        /// the two float arguments.
        /// </summary>
        static readonly PhSample[] PhSamples = {
            new PhSample("HCl", TkPink, 0.1f, 0.1f, 1, false),
            new PhSample("NaCl", TkGreen, 0.1f, 0.1f, 0, false),
            new PhSample("NaOH", TkCyan, 0.1f, 0.1f, -1, false)
        };
        Transform _phRoot, _phProbe, _phPip, _phWash, _phStream, _phPointer, _phChart;
        MeshRenderer _phPipLiq, _phStreamR;
        TextMeshPro _phLcd;
        int _phS, _phN, _phCur;
        bool _phInd, _phMeasured;
        float _phT, _phPointerX;
        int _phAnim;
        Vector3 _phPipHome, _phProbeHome;
        Drops _phDrops;
        int _phMaxN;
        List<Pill> _phPills;
        RectTransform _phBox;
        Ask _phAsk;
        TextMeshProUGUI _phMsg;
        Pill _phMeasure, _phIndBtn, _phDilute, _phNew;
        Meter _phMH, _phMOH;
        QFlow _phQ;

        /// <summary>
        /// The first four positions pass through PhBar and the last four through PhBarR. The two
        /// groups are listed in ascending input order, 0.35 to 3.5 and then 8.0 to 10.3.
        /// </summary>
        static readonly float[] PhBkX = {
            AcidLab.PhBar(0.35f), AcidLab.PhBar(1.05f), AcidLab.PhBar(1.4f), AcidLab.PhBar(3.5f),
            AcidLab.PhBarR(8.0f), AcidLab.PhBarR(9.4f), AcidLab.PhBarR(9.7f), AcidLab.PhBarR(10.3f)
        };

        /// <summary>
        /// Static and not readonly, so the dictionary is shared across instances and can be
        /// replaced at runtime.
        /// </summary>
        static Dictionary<string, Sp> _spec;

        #endregion


        #region Materials + primitives
        /// <summary>
        /// Exact, case-sensitive symbol match. Any unlisted symbol, including null, falls to the
        /// discard arm and gets its default colour.
        /// </summary>
        static Color ElColor(string s) => s switch
        {
            "H" => Hex("f1f3f5",1), "Li" => Hex("cc5de8",1), "Be" => Hex("94d82d",1), "B" => Hex("ffc078",1),
            "C" => Hex("5c636a",1), "N" => Hex("4dabf7",1), "O" => Hex("ff4d6d",1), "F" => Hex("8ce99a",1),
            "Ne" => Hex("ffc9c9",1), "Na" => Hex("b197fc",1), "Mg" => Hex("63e6be",1), "Al" => Hex("c0c8d4",1),
            "Si" => Hex("e0c097",1), "P" => Hex("ffa94d",1), "S" => Hex("ffd43b",1), "Cl" => Hex("51cf66",1),
            "Ar" => Hex("d0bfff",1), "K" => Hex("9775fa",1), "Ca" => Hex("dee2e6",1), "He" => Hex("c3fae8",1),
            "Kr" => Hex("a5d8ff",1), "Xe" => Hex("91a7ff",1), "Rn" => Hex("e599f7",1),
            "Fe" => Hex("e8590c",1), "Cu" => Hex("d9773a",1), "Zn" => Hex("9fb3c8",1), "Ag" => Hex("e9ecef",1),
            "Pb" => Hex("7d8590",1), "I" => Hex("9c36b5",1), "Mn" => Hex("9775fa",1), "Cr" => Hex("51cf66",1),
            "Ba" => Hex("63e6be",1),
            _ => Hex("adb5bd",1)
        };

        /// <summary>
        /// Radii used for atoms: H 0.3, B/C/N/O 0.42, F 0.4, and every other symbol 0.55.
        /// </summary>
        static float ElRad(string s) => s switch { "H" => .3f, "C" or "N" or "O" or "B" => .42f, "F" => .4f, _ => .55f };

        /// <summary>
        /// The material name is "atom_" plus the symbol, so each symbol asks for its own named
        /// material.
        /// </summary>
        Material ElMat(string s)
        {
            var c = ElColor(s);
            // The six metals listed get 0.84 and 0.85 as the numeric Lit arguments instead of 0.8
            // and 0.04. Every atom gets an extra colour argument of 4% of its base colour.
            bool met = s is "Ag" or "Al" or "Fe" or "Cu" or "Zn" or "Pb";
            return Lit("atom_" + s, c, met ? .84f : .8f, met ? .85f : .04f, c * .04f);
        }
        /// <summary>
        /// An expression-bodied property, so each read calls Lit again with the same "bond_dark"
        /// name.
        /// </summary>
        Material BondMat => Lit("bond_dark", Hex("3a4656", 1f), 0.6f, 0.1f);

        /// <summary>
        /// Builds a coloured sphere plus a bold symbol label, and registers the pair in _letters so
        /// PlaceLetters can keep the label in front of the sphere.
        /// </summary>
        MeshRenderer Atom(Transform parent, string objName, string sym, float r, bool keep = false)
        {
            var o = Ball(parent, objName, r, () => ElMat(sym), keep);
            // The scale is the diameter, r·2, so the sphere mesh is treated as one unit across;
            // for example, r = 0.42 gives a scale of 0.84.
            o.transform.localScale = Vector3.one * (r * 2f);
            var mf = o.GetComponent<MeshFilter>(); if (mf && mf.sharedMesh != AtomMesh) mf.sharedMesh = AtomMesh;
            var lc = ElColor(sym);
            // This is a luma test. White scores 1.0 and gets dark ink, while pure blue scores only
            // 0.11 and gets white ink.
            bool dkL = lc.r * 0.3f + lc.g * 0.59f + lc.b * 0.11f > 0.72f;
            // Two-letter symbols use a smaller size factor to fit the ball. For "C" at r = 0.42
            // the size is 3.864; for "Na" at r = 0.55 it is 4.29.
            var t = Label(parent, sym, dkL ? Hex("1b2430", 1f) : Color.white, r * (sym.Length > 1 ? 7.8f : 9.2f), objName + " Symbol", false);
            // The label starts at the sphere's centre. PlaceLetters later pushes it out toward the
            // camera.
            t.fontStyle = FontStyles.Bold; t.transform.localPosition = o.transform.localPosition;
            _letters.Add(new(t, o.transform));
            return o;
        }

        /// <summary>
        /// Moves each registered label to the point on its sphere that faces the active camera, so
        /// the label reads on top of the ball from any view.
        /// </summary>
        void PlaceLetters()
        {
            Camera c = Cam;
            if (!c) return;
            Vector3 camPos = c.transform.position;
            // Walks backwards so RemoveAt does not shift entries that are still to be visited.
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                TextMeshPro t = _letters[i].Key; Transform tr = _letters[i].Value;
                // Entries whose label or sphere has been destroyed are dropped for good. Inactive
                // ones are only skipped and stay registered.
                if (!t || !tr) { _letters.RemoveAt(i); continue; }
                if (!t.gameObject.activeInHierarchy) continue;
                Vector3 p = tr.position;
                // Half the world-space x scale is the sphere's world radius, because Atom scales
                // by diameter. A sphere of scale 1 under a unit parent gives rad = 0.5.
                float rad = tr.lossyScale.x * 0.5f;
                // Puts the label 1.15 radii from the centre along the direction to the camera,
                // just outside the surface; with rad 0.5 that is 0.575. If the camera sits at the
                // centre, normalized yields zero and the label stays at the centre.
                t.transform.position = p + (camPos - p).normalized * (rad * 1.15f);
            }
        }

        /// <summary>
        /// The cylinder is created at unit scale, and Rod is then given the two endpoints and the
        /// thickness to lay it along the segment.
        /// </summary>
        Transform Bond(Transform parent, Vector3 a, Vector3 b, float thick, bool keep = false)
        {
            var o = MeshObj(parent, "Bond", CylMesh, BondMat, Vector3.one, keep);
            Rod(o.transform, a, b, thick);
            return o.transform;
        }

        // ---- Lab bench ------------------------------------------------------
        Material TileTop => Lit("bench_tile", Hex("e9ecef", 1f), 0.35f, 0f);
        Material TileGrout => Lit("bench_grout", Hex("adb5bd", 1f), 0.2f, 0f);
        Material Rubber => Lit("rubber_dark", Hex("2b2d31", 1f), 0.3f, 0f);
        Material Cork => Lit("cork", Hex("b08150", 1f), 0.15f, 0f);
        Material PaperWhite => Lit("paper_white", Hex("f8f9fa", 1f), 0.15f, 0f);
        Material PlasticWhite => Lit("plastic_white", Hex("f1f3f5", 1f), 0.45f, 0f);
        Material PlasticDark => Lit("plastic_dark", Hex("343a40", 1f), 0.4f, 0f);
        Material IronStand => Lit("iron_stand", Hex("495057", 1f), 0.5f, 0.8f);
        Material Chrome => Lit("chrome_rod", Hex("ced4da", 1f), 0.8f, 0.9f);
        Material BubbleMat => Glass("gas_bubble", Hex("ffffff", 0.32f), 0.95f, Color.black);
        Material FoamMat => Lit("soap_foam", Hex("fbfbfb", 1f), 0.3f, 0f, Hex("ffffff", 1f) * 0.06f);

        /// <summary>
        /// Adds four things at `at`: a body box, a tile top, grout lines and a shadow. The top box
        /// spans −0.06 to 0 in height, so its upper face lies level with at.y.
        /// </summary>
        void LabBench(Transform R, float w, float d, Vector3 at)
        {
            // The body spans −0.36 to −0.04 in height, sitting just under the top, which is inset
            // by 0.08 on both width and depth.
            Box(R, "Bench Body", Bench, at + new Vector3(0f, -0.2f, 0f), new Vector3(w, 0.32f, d));
            Box(R, "Bench Top", TileTop, at + new Vector3(0f, -0.03f, 0f), new Vector3(w - 0.08f, 0.06f, d - 0.08f));
            // Tile count is about one per 1.1 units of width, with at least 2. For example, w =
            // 4.4 gives 4 tiles with grout at x = −1.1, 0 and 1.1, while w = 1 rounds to 1 and is
            // raised to 2, giving one line at x = 0.
            int tiles = Mathf.Max(2, Mathf.RoundToInt(w / 1.1f));
            for (int i = 1; i < tiles; i++)
            {
                float x = -w * 0.5f + w * i / tiles;
                Box(R, "Grout", TileGrout, at + new Vector3(x, 0.001f, 0f), new Vector3(0.025f, 0.012f, d - 0.1f));
            }
            // A single lengthwise grout line runs along x at the bench's centre depth.
            Box(R, "Grout", TileGrout, at + new Vector3(0f, 0.001f, 0f), new Vector3(w - 0.1f, 0.012f, 0.025f));
            // Sits at −0.37, just under the body's bottom face at −0.36, and spreads 10% wider and
            // 25% deeper than the bench.
            ShadowBlob(R, at + new Vector3(0f, -0.37f, 0f), w * 1.1f, d * 1.25f);
        }

        /// <summary>
        /// Builds the torus mesh through Persist under a name derived from its size, then places it
        /// with the given material, position and rotation.
        /// </summary>
        MeshRenderer Torus(Transform p, string nm, float r, float thick, Material mat, Vector3 pos, Quaternion rot)
        {
            // Radius is keyed in thousandths and thickness in ten-thousandths. For example, r =
            // 0.25 and thick = 0.02 give "250_200", and sizes that round to the same key share one
            // mesh name.
            string key = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            return Solid(p, nm, Persist<Mesh>("mesh_torus_" + key, () => TubeMesh(r, r, thick, 96, 12)),
                         mat, pos, Vector3.one, rot, false);
        }

        // ---- Conical flask ---------------------------------------------------
        Mesh FlaskGlassMesh => Persist<Mesh>("mesh_conical_flask", () =>
        {
            // The closed wall profile runs from the bottom centre out and up the cone to the neck
            // and lip, then back down the inside to the centre at height FkWall. The outer neck at
            // 0.32 and the inner neck at 0.285 differ by 0.035, which equals FkWall.
            var profile = new List<Vector2>
            {
                new Vector2(0f, 0f),
                new Vector2(0.92f, 0f),
                new Vector2(FkR, 0.08f),
                new Vector2(FkNeck, FkCone),
                new Vector2(FkNeck, 2.39f),
                new Vector2(0.37f, 2.43f),
                new Vector2(0.36f, FkTop),
                new Vector2(0.285f, FkTop),
                new Vector2(0.285f, 1.72f),
                new Vector2(0.965f, 0.1f),
                new Vector2(0.9f, FkWall),
                new Vector2(0f, FkWall),
            };
            // Revolves the profile into 72 segments.
            return Lathe("ConicalFlask", profile.ToArray(), 72);
        });

        /// <summary>
        /// Returns the liquid's radius at height y, slightly inside the glass. It is constant at
        /// 0.275 in the neck, below the inner neck at 0.285, and interpolates linearly down the
        /// cone. For example, y = 0.88 gives t = 0.5 and a radius of 0.61.
        /// </summary>
        static float FlaskRadiusAt(float y) =>
            y >= FkCone ? 0.275f : Mathf.Lerp(0.945f, 0.275f, Mathf.Clamp01((y - 0.06f) / (FkCone - 0.06f)));

        static Mesh FlaskLiquidMesh(float h)
        {
            // The clamp keeps the surface between a thin film and 2.25, which is below the 2.45
            // rim.
            h = Mathf.Clamp(h, 0.06f, 2.25f);
            // Starts on the axis at 0.038, just above the 0.035 inner bottom, so the liquid never
            // overlaps the glass floor.
            var profile = new List<Vector2> { new Vector2(0f, 0.038f) };
            // Nine samples follow the tapering wall. For h = 0.6 they are spaced 0.07025 apart.
            for (int i = 0; i <= 8; i++)
            {
                float y = Mathf.Lerp(0.038f, h, i / 8f);
                profile.Add(new Vector2(FlaskRadiusAt(y), y));
            }
            // Closing back to the axis at h gives the liquid a flat top surface.
            profile.Add(new Vector2(0f, h));
            return Lathe("FlaskLiquid", profile.ToArray(), 48);
        }

        /// <summary>
        /// Builds the flask under its own node, so `scale` shrinks the glass, liquid and marks
        /// together in the flask's local units.
        /// </summary>
        Flask MakeFlask(Transform parent, string nm, Vector3 at, float scale, Color liquid)
        {
            var f = new Flask { g = Node(nm, parent, false).transform };
            f.g.localPosition = at;
            f.g.localScale = Vector3.one * scale;
            Solid(f.g, "Glass", FlaskGlassMesh, RealGlass, Vector3.zero, Vector3.one, Quaternion.identity, false);
            // The liquid renderer starts without a mesh, and its MeshFilter is stored so later
            // fill changes can swap the mesh.
            f.liquid = Solid(f.g, "Liquid", null, RealWater, Vector3.zero, Vector3.one, Quaternion.identity, false);
            f.liquidMf = f.liquid.GetComponent<MeshFilter>();
            var mark = Unlit("grad_mark", Hex("ffffff", 0.75f), false, null, true);
            for (int i = 1; i <= 3; i++)
            {
                // Marks sit at heights 0.32, 0.64 and 0.96, all low on the cone.
                float y = 0.32f * i;
                // Offsets each mark from the outer cone surface by 0.004 on the −z side. At y =
                // 0.32 the cone radius is about 0.872, giving z ≈ 0.876.
                float z = Mathf.Lerp(FkR, FkNeck, y / FkCone) + 0.004f;
                // Tilts each mark by atan2(0.68, 1.7), about 21.8°. Here 0.68 is FkR minus FkNeck,
                // so the tilt matches the cone's slope.
                Solid(f.g, "Graduation", BoxMesh, mark, new Vector3(0f, y, -z), new Vector3(0.26f, 0.014f, 0.006f),
                      Quaternion.Euler(-Mathf.Atan2(0.68f, FkCone) * Mathf.Rad2Deg, 0f, 0f), false);
            }
            // SetFlask receives a starting fill of 0.6 and the requested liquid colour before the
            // flask is returned.
            SetFlask(f, 0.6f, liquid);
            return f;
        }
        #endregion
    }
}
