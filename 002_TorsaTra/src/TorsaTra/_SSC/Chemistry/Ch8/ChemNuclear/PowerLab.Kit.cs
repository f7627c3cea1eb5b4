/*
 * Holds the shared fields, constants and short forwarding overloads of the PowerLab lab. Each
 * overload calls a fuller signature of the same name with default trailing values. Most
 * declarations are state for the lab's models and its UI, camera and light references. StepKeySpot
 * keeps the key spotlight's range tied to a world-scale factor. BuildApStage puts the fuel cell
 * and glucose meter models under one offset root, and ClearApRefs empties the references that
 * stage fills.
 */
using System.Collections.Generic;
using Script.NewInputSystem;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    // The fields and values that the lab's pieces use.
    public partial class PowerLab
    {
        // Which of the four parts this lab shows (the menu sets it on the component).
        public int part;
        [SerializeField] int buildVersion;
        [SerializeField] TMP_FontAsset banglaFont;

        const string StageName = "Power Stage", UiName = "Power UI", SkyName = "Power Sky";
        const float CaptionY = 124f;
        const int SparkCount = 220;
        /// <summary>
        /// Static, so one table is shared by every PowerLab instance and outlives any single one of
        /// them.
        /// </summary>
        static Dictionary<string, Sp> _spec;
        // The shape table that AddSpec fills.
        struct SpecTable { public Dictionary<string, Sp> d; }

        // The calls that leave out trailing values get the plain defaults.
        void Note(TextMeshProUGUI t, string s) => Note(t, s, 0);
        /// <summary>
        /// Lit, Glass and Tint give Color.black as their trailing colour, so only callers that need
        /// a non-black extra colour use the long form.
        /// </summary>
        Material Lit(string key, Color c, float smooth, float metal = 0f) => Lit(key, c, smooth, metal, Color.black);
        Material Glass(string key, Color c, float smooth) => Glass(key, c, smooth, Color.black);
        Material Unlit(string key, Color c, bool additive = false) => Unlit(key, c, additive, null);
        static float Matte(float smooth) => Matte(smooth, 0f);
        /// <summary>
        /// The three short Solid forms give Vector3.zero, Vector3.one and Quaternion.identity for
        /// whatever placement the caller leaves out: no offset, unit scale and no rotation.
        /// </summary>
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat) => Solid(parent, objName, mesh, mat, Vector3.zero, Vector3.one, Quaternion.identity);
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos) => Solid(parent, objName, mesh, mat, pos, Vector3.one, Quaternion.identity);
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale) => Solid(parent, objName, mesh, mat, pos, scale, Quaternion.identity);
        MeshRenderer Cyl(Transform parent, string objName, Material mat, Vector3 pos, Vector3 scale) => Cyl(parent, objName, mat, pos, scale, Quaternion.identity);
        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat) => MeshObj(parent, objName, mesh, mat, Vector3.one);
        void Rod(Transform t, Vector3 a, Vector3 b) => Rod(t, a, b, 0.09f);
        static Mesh Lathe(string meshName, Vector2[] prof) => Lathe(meshName, prof, 48);
        void Tint(Renderer r, Color c) => Tint(r, c, Color.black);
        void Depth(Image img) => Depth(img, 0);
        /// <summary>
        /// A new empty array is built on every call and passed as the trailing argument.
        /// </summary>
        void MarkMulti(List<Pill> pills, HashSet<int> chosen, bool revealed) => MarkMulti(pills, chosen, revealed, new int[0]);
        /// <summary>
        /// The options argument is null, and both trailing ints are -1.
        /// </summary>
        void ShowAsk(Ask a, string eyebrow, string q) => ShowAsk(a, eyebrow, q, null, -1, -1);
        void ShowAsk(Ask a, string eyebrow, string q, string[] opts) => ShowAsk(a, eyebrow, q, opts, -1, -1);
        // The info texts that name their size, colour and object.
        TextMeshProUGUI InfoText(Transform parent, string text, float fontSize = 16f, Color? ccol = null, string font = "Text")
            => InfoText(parent, text, fontSize, ccol ?? CInk, font);

        // Keeps the key spotlight's reach and strength in step with the world scale, as the
        // fx lights beside it are.
        void StepKeySpot(float world)
        {
            // Unity's bool test on a destroyed or never-assigned Light is false, so this skips
            // both cases.
            if (!_keySpot) return;
            // The range grows with both the spotlight's distance and the world factor. For
            // example, a KeySpotPos of length 5 with world 2 gives 5 × 1.6 × 2 = 16.
            _keySpot.range = KeySpotPos.magnitude * 1.6f * world;
            // Outside play mode the spot gets zero intensity. While playing it is twice
            // lightIntensity.
            _keySpot.intensity = Application.isPlaying ? 2f * lightIntensity : 0f;
        }

        // ---------- APPLICATIONS STAGE (part 2): the fuel cell and the glucose meter ----------
        private void BuildApStage()
        {
            // The applications root is parented to the view and moved by ApOff. The fuel cell and
            // glucose meter builders that follow then share that offset.
            _apRoot = Node("Applications Model", _view).transform;
            _apRoot.localPosition = ApOff;
            BuildFcStage();
            BuildGlStage();
            // Realize runs on the root only after both models exist, so it covers everything under
            // it.
            Realize(_apRoot);
        }

        private void ClearApRefs()
        {
            // These lists are emptied in place and the list objects are kept. On the next line,
            // _apModes is set to null instead.
            _fcList.Clear(); _fcDots.Clear(); _fcDotS.Clear(); _glHex.Clear(); _glEs.Clear(); _glReads.Clear();
            _apModes = null;
            _fcAsk = _glAsk = null;
            // These Pill fields are set to null with chained assignment, in the same way as the
            // Ask and QFlow pairs around them.
            _fcO2Btn = _fcResetBtn = _glDrop = _glStrip = null;
            _fcQ = _glQ = null;
        }

        // Sizes and places of the models: the reactor core's width, the galvanic half-cells' x,
        // the dry cell's battery x, the reactor core's height (the control rods' length), the fuel
        // cell's anode x, the cut-away shell's open arc, and the fuel cell's cathode x.
        const float ChW = 3.4f, GvX = 2.3f, DrX = -2.4f, ChH = 2.6f, FcAnX = 1.1f, DrA0 = 120f, DrA1 = 420f, FcCaX = 0.62f;

        bool _fresh, _drOn, _ldRev, _gvOn, _thStir, _ldDry, _drFast, _paused, _gvFast, _chHad, _upgrade, _built;
        bool _fuRepel, _fuFused, _thStirUsed, _gMute, _gPending, _drPickedZn, _fiDone, _chSeen, _chWon, _sceneChanged;
        bool _down, _thRanHalf, _thRunStir, _thRunNoStir, _gClosed;
        RectTransform _resultBox, _gTag, _mid, _uiRoot, _titleBlock, _actionBar, _chCtrl, _thCtrl, _fcCtrl, _fuCtrl;
        RectTransform _glCtrl, _ledCtrl, _glInfo, _thInfo, _fcInfo, _fiInfo, _chInfo, _fiCtrl, _fuInfo, _ledInfo, _drPartBox;
        RectTransform _gvLBox, _gvRBox, _ledStepBox;
        Transform _view, _glFinger, _fiU, _thSpoon, _drCut, _glRoot, _fuD, _fuT, _fuHe, _gvBridge, _fiIn, _thRod;
        Transform _stage, _ldStream, _ldWires, _glLensIn, _ldLed, _fiBa, _fiKr, _ldPaper, _drFull, _chRoot, _nkRoot;
        Transform _gvIons, _gvRoot, _fiFlash, _glStripT, _drRoot, _drSwArm, _fuN, _fiRoot, _fuRoot, _thRoot, _lbRoot;
        Transform _fcProp, _fcRoot, _glDropT, _chTurb, _fuPlasma, _ledRoot, _fcFan, _fcParts, _drGlow, _chBulbGlow;
        Transform _chGlow, _gvGlow, _sky, _ldGlow, _thPile, _confettiRoot, _chSteamAt, _sparkRoot, _drLeaks, _thSpecks;
        Transform _apRoot, _fcCupWater;
        int _thState, _tab, _fiState, _glState, _chCount, _fuState, _chFisNow, _fcHPool, _fcWater, _glECnt;
        int _fcOPool, _chFisPrev, _puffNext, _fitFrames, _gScrollFrames, _sparkNext, _thRow, _glRow, _layer;
        int _gCur, _lbMode, _nkMode, _apMode;
        float _fiT, _drU, _gvP, _gvI, _gvQ, _fcI, _clock, _chPow, _thD, _fuT0, _glT, _chStable, _resultT, _gvClk;
        float _thTime, _thStirT, _gvTOn, _flashT, _glHexLeft, _glSpawnT, _drAcc, _chSec, _chHistT, _chAcc;
        float _ldT, _ldAcc, _thAnimT, _thSampleT, _thAcc, _fcSpawnH, _fcSpawnO, _fcAcc, _gvAcc, _chTurbA, _fcAng;
        float _drClk, _drWireLen, _ldWireLen, _fcWireLen, _gvWireLen, _glEPathLen;
        CanvasGroup _resultGroup;
        QFlow _fuQ, _fiQ, _drQ, _ldQ, _chQ, _nhQ, _caQ, _fcQ, _glQ, _gvBrQ;
        MaterialPropertyBlock _mpb;
        TextMeshPro _title3D, _glScreen, _result3D, _fiULab, _fuMsg3D, _fiOutLab, _fiEnergy, _drV3D, _gvVolt3D, _thGraphMax;
        TextMeshPro _glECount, _chCountTag, _fuTemp3D, _thPileTag, _fcRpm, _fcWaterTag, _ldPolTag, _gvBrLabel, _fiBaLab;
        TextMeshPro _fiKrLab, _fuDLab, _fuTLab;
        List<Nucleon> _fiUN, _fuDN, _fuTN;
        LineRenderer _thGraph, _chGraph;
        TextMeshProUGUI _gTagText, _thMsg, _gvMsg, _resultLine, _hint, _ldMsg, _tip, _titleLine, _drMsg, _fuMsg, _gvRxMsg;
        TextMeshProUGUI _glMsg, _gTitle, _fiMsg, _chMsg, _flash, _drPartMsg, _gvAn, _gvCa, _gvCell, _gvBrMsg, _thRealMsg;
        TextMeshProUGUI _fcMsg, _result, _gvNot, _badge, _thIntro, _chSlVal, _fuSlVal, _thSlVal, _fcSlVal, _glSlVal;
        Ask _gvAsk, _gvRxAsk, _drAsk, _fiAsk, _chAsk, _fuAsk, _gvBrAsk, _ldAsk, _fcAsk, _glAsk, _lbNhAsk;
        Ask _lbCaAsk, _thAsk;
        Pill _thAdd, _ldRevBtn, _thStirBtn, _drSw, _chShoot, _gvSw, _drFastBtn, _chModBtn, _fuGo, _gvBrBtn;
        Pill _ldDryBtn, _thNew, _ldNext, _fiShoot, _gvFastBtn, _fcO2Btn, _glDrop, _drViewBtn, _glStrip, _drNew;
        Pill _chReset, _gvNew, _ldReset, _fcResetBtn, _fiAgain;
        Vessel _thBk, _fcCupVessel;
        Mesh _starMesh;
        Image _resultBg, _resultStroke;
        List<Pill> _nkModes, _drPartPills, _gvLPills, _gvRPills, _lbModes, _ldStepPills, _apModes;
        Slider _thSlider, _glSlider, _chSlider, _fuSlider, _fcSlider;
        Color32[] _starCols;
        List<Vector3> _drWire, _ldWire, _fcWire, _glEPath, _gvWire;
        GameObject _gCard;
        Material _nMat, _pMat;
        Vector3 _thSpoonHome, _ldPaperHome, _thGraphO, _chGraphO, _glFingerHome, _glFingerTouch;
        Camera _cam;
        CameraPanner _pan;
        CinemachinePositionComposer _composer;
        Stepper _thSm, _thS0, _thS1;
        float[] _starPhase, _starSpeed, _starBase;
        MeshRenderer _drZn, _drBulb, _chBulb, _gvBulb, _chWater, _ldDome, _thPileR, _ldPaperR, _drSwLever, _drFil;
        MeshRenderer _gvFil;
        ScrollRect _inputScroll, _sideScroll;
        Thermo _thThermo;
        Pill[] _gPendDock;
        RectTransform[] _gPendPanel;
        Meter _drMV, _drMZn, _drMMn, _chMN, _chMK, _chMP, _chMS, _fcMI, _fcMH, _fcMW, _gvMV, _gvM1, _gvM2;
        Meter _gvMQa, _gvMQc, _gvMI;
        Light _keySpot;
        Vector2 _lastScreen, _downPos;
    }
}

// Pieces name these namespaces in a using; nothing else declares them.
namespace CBP.Core { }
namespace CBP.Quiz { }
namespace TorsaTra.Core.SimpleBootstrap { }
namespace TorsaTra.Nav { }
namespace TorsaTra._SSC.SublimeText { }
namespace TorsaTra._SSC.AnimationSystem { }
