/*
 * Backs the reaction lab's six parts with shared state and data: component fields, colour and
 * geometry constants, the fixed tables each part reads, short overloads of common helpers, and
 * atom building with camera-facing letters. It also holds the change stage, which switches between
 * a water model driven by a temperature slider and a methane burn played by a reactor. Each mode
 * switch resets the guess, title, tip and note. UpdateRate runs either the test-tube view or the
 * particle box, which counts collisions and successful ones over a two-second window for two
 * meters.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Script.NewInputSystem;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    /// <summary>
    /// The fields, tables and helpers that the lab's pieces use, and the change stage (part 0) and
    /// the rate update (part 5) that the pieces call.
    /// </summary>
    public partial class ReactionLab
    {
        // Which of the six parts this lab shows (the chapter menu sets it on the component).
        public int part;
        [SerializeField] int buildVersion;
        [SerializeField] TMP_FontAsset banglaFont;

        const string StageName = "Reaction Stage", UiName = "Reaction UI", SkyName = "Reaction Sky";
        const float CaptionY = 124f;
        const int SparkCount = 220;
        /// <summary>
        /// One English name per part, in the same order as ReactionContent.PartLabels.
        /// </summary>
        public static readonly string[] PartObjects =
            { "Physical and chemical change", "Direction and heat", "Redox", "Reaction types", "Reactions in life", "Reaction rate" };

        /// <summary>
        /// Ids are looked up once: _BaseColor for URP shaders, _Color for legacy built-in ones,
        /// _EmissionColor for the emission tint.
        /// </summary>
        static readonly int ColorId = Shader.PropertyToID("_BaseColor");
        static readonly int LegacyColorId = Shader.PropertyToID("_Color");
        static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
        static readonly Color CCard = Hex("151a33"), CInk = Hex("f4f2fb"), CMuted = Hex("aeb4d4"), CLine = Hex("2c3150");
        static readonly Color CAccent = Hex("a78bfa"), CAccentSoft = Hex("251f45");
        static readonly Color CStage = Hex("0b0f22", 0.94f), CStageInk = Hex("e6e8f7");
        static readonly Color CGood = Hex("5fd394"), CBad = Hex("ff8a80");
        static readonly Color CInfoCard = Hex("141a36"), CPanelCard = Hex("11162d");
        static readonly Color CTeal = Hex("e9c46a"), CRim = Hex("c4b5fd", 0.2f);
        static readonly Color CDrop = new Color(0.01f, 0.02f, 0.07f, 0.6f);
        static readonly Color CardIdle = Hex("141a35"), CardActive = Hex("2e2463"), CPause = Hex("2a2560");
        static readonly Color CProton = Hex("e8365a"), CNeutron = Hex("aab3c5"), CHalo = Hex("ffb300");
        static readonly Color CPink = Hex("f1a7b4"), CLabel = Hex("342025"), CGold = Hex("e6c170");
        static readonly Color CHot = Hex("ff6b6b"), CCold = Hex("74c0fc");
        static readonly Color[] StarTints = { new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.9f, 0.92f, 1f) };
        static readonly Vector3[] GCorners = new Vector3[4], GCorners2 = new Vector3[4];
        /// <summary>
        /// T4 points to alternate corners of a cube, the four tetrahedral directions, each of
        /// length √3 rather than 1.
        /// </summary>
        static readonly Vector3[] T4 = { new Vector3(1, 1, 1), new Vector3(-1, -1, 1), new Vector3(-1, 1, -1), new Vector3(1, -1, -1) };
        /// <summary>
        /// Three unit vectors 120° apart in the XY plane.
        /// </summary>
        static readonly Vector3[] PL3 = { new Vector3(1, 0, 0), new Vector3(-0.5f, 0.866f, 0), new Vector3(-0.5f, -0.866f, 0) };
        /// <summary>
        /// Straight up, then three vectors that share y −0.33 and are spaced 120° apart around the
        /// Y axis.
        /// </summary>
        static readonly Vector3[] PYR = { new Vector3(0, 1, 0), new Vector3(0.94f, -0.33f, 0), new Vector3(-0.47f, -0.33f, 0.82f), new Vector3(-0.47f, -0.33f, -0.82f) };

        // Icon ids of the painted concept icons that this lab names.
        static class Ch7Icon { internal const int Compass = 13; }

        // The closed box of the direction part, and the particle box of the rate part.
        const float BH = 3.4f, BD = 2.6f;
        /// <summary>
        /// Half-extents of the particle box: RateParticles keeps particles within ±PB on each axis
        /// and respawns them inside it.
        /// </summary>
        static readonly Vector3 PB = new Vector3(2.9f, 1.9f, 1.1f);

        static readonly string[] ChModeNames = { "ভৌত পরিবর্তন", "রাসায়নিক পরিবর্তন" };
        static readonly string[] DrScen = { "H<sub>2</sub> + I<sub>2</sub> (বদ্ধ পাত্র)", "HI থেকে শুরু (বদ্ধ পাত্র)", "CaCO<sub>3</sub> (খোলা পাত্র)" };
        // Species counted in the direction box, in the order of the graph's colours.
        static readonly string[] DrKeys = { "H2", "I2", "HI", "CaCO3", "CaO", "CO2" };
        /// <summary>
        /// DrCols[i] is the colour for DrKeys[i].
        /// </summary>
        static readonly string[] DrCols = { "f1f3f5", "cc5de8", "ffa94d", "dee2e6", "ffe066", "868e96" };

        // The reaction types, indexed by TyRx.ty.
        static readonly string[] TyNames = { "সংযোজন", "বিয়োজন", "প্রতিস্থাপন", "দহন", "প্রশমন", "অধঃক্ষেপণ", "আর্দ্র বিশ্লেষণ", "পানিযোজন", "সমাণুকরণ", "পলিমারকরণ" };
        /// <summary>
        /// TyNames, TyClass and TyLay run in parallel by type. The first four types are marked
        /// redox and the other six not, and each TyLay value is a key of Cue.
        /// </summary>
        static readonly string[] TyClass = { "জারণ-বিজারণ", "জারণ-বিজারণ", "জারণ-বিজারণ", "জারণ-বিজারণ", "জারণ-বিজারণ নয়", "জারণ-বিজারণ নয়", "জারণ-বিজারণ নয়", "জারণ-বিজারণ নয়", "জারণ-বিজারণ নয়", "জারণ-বিজারণ নয়" };
        static readonly string[] TyLay = { "merge", "split", "swap", "swap", "swap", "swap", "swap", "merge", "swap", "merge" };
        static readonly Dictionary<string, string> Cue = new Dictionary<string, string>
        {
            ["merge"] = "অণুগুলো জুড়ে যাচ্ছে", ["split"] = "অণু ভেঙে যাচ্ছে", ["swap"] = "পরমাণু অদলবদল হচ্ছে", ["same"] = "অণু একই থাকছে"
        };

        static readonly AcidCase[] AC =
        {
            new AcidCase { n = "পাকস্থলীর এসিড (HCl)", it = "অ্যান্টাসিড", eq = "Mg(OH)<sub>2</sub> + 2HCl → MgCl<sub>2</sub> + 2H<sub>2</sub>O", ph0 = 1.5f, step = 1.1f },
            new AcidCase { n = "মৌমাছির হুল (এসিড)", it = "খাবার সোডা", eq = "NaHCO<sub>3</sub> + H<sup>+</sup> → Na<sup>+</sup> + H<sub>2</sub>O + CO<sub>2</sub>", ph0 = 3f, step = 0.8f },
            new AcidCase { n = "এসিডিক মাটি", it = "চুন", eq = "CaO + 2H<sup>+</sup> → Ca<sup>2+</sup> + H<sub>2</sub>O", ph0 = 4.5f, step = 0.5f },
        };
        /// <summary>
        /// re and pr use the same species:count form as the Rx loaded in SetChMode; dh is negative
        /// exactly where ex is true (−890 and −92 against 178).
        /// </summary>
        static readonly HeatRx[] HT =
        {
            new HeatRx { n = "মিথেনের দহন", note = "রান্নার গ্যাস", re = "CH4:1,O2:2", pr = "CO2:1,H2O:2", dh = -890f, ex = true },
            new HeatRx { n = "অ্যামোনিয়া তৈরি", note = "হেবার পদ্ধতি", re = "N2:1,H2:3", pr = "NH3:2", dh = -92f, ex = true },
            new HeatRx { n = "চুনাপাথর ভাঙা", note = "CaCO<sub>3</sub> → CaO + CO<sub>2</sub>", re = "CaCO3:1", pr = "CaO:1,CO2:1", dh = 178f, ex = false },
        };
        /// <summary>
        /// n equals the electron count written in each pair's half-equations: 1 for Na, 2 for Mg
        /// and for Zn.
        /// </summary>
        static readonly RedoxPair[] PR =
        {
            new RedoxPair { a = "Na", b = "Cl", f = "NaCl", n = 1, a0 = 0, b0 = 0, ra0 = 0.62f, ra1 = 0.38f, rb0 = 0.42f, rb1 = 0.6f,
                eq = new[] { "Na → Na<sup>+</sup> + e<sup>−</sup> (জারণ)", "Cl + e<sup>−</sup> → Cl<sup>−</sup> (বিজারণ)", "Na + Cl → NaCl" } },
            new RedoxPair { a = "Mg", b = "O", f = "MgO", n = 2, a0 = 0, b0 = 0, ra0 = 0.6f, ra1 = 0.36f, rb0 = 0.4f, rb1 = 0.56f,
                eq = new[] { "Mg → Mg<sup>2+</sup> + 2e<sup>−</sup> (জারণ)", "O + 2e<sup>−</sup> → O<sup>2−</sup> (বিজারণ)", "Mg + O → MgO" } },
            new RedoxPair { a = "Zn", b = "Cu", f = "Zn + Cu<sup>2+</sup>", n = 2, a0 = 0, b0 = 2, ra0 = 0.55f, ra1 = 0.4f, rb0 = 0.36f, rb1 = 0.52f,
                eq = new[] { "Zn → Zn<sup>2+</sup> + 2e<sup>−</sup> (জারণ)", "Cu<sup>2+</sup> + 2e<sup>−</sup> → Cu (বিজারণ)", "Zn + CuSO<sub>4</sub> → ZnSO<sub>4</sub> + Cu" } },
        };
        /// <summary>
        /// Each row satisfies nx·ans + Σ ko·kn = q. For H2SO4: 6 + (1·2 − 2·4) = 0; for K2Cr2O7:
        /// 2·6 + (1·2 − 2·7) = 0; for SO4 2−: 6 − 8 = −2.
        /// </summary>
        static readonly OxCase[] ON =
        {
            new OxCase { f = "H<sub>2</sub>SO<sub>4</sub>", x = "S", nx = 1, q = 0, ans = 6, ke = new[] { "H", "O" }, ko = new[] { 1, -2 }, kn = new[] { 2, 4 } },
            new OxCase { f = "KMnO<sub>4</sub>", x = "Mn", nx = 1, q = 0, ans = 7, ke = new[] { "K", "O" }, ko = new[] { 1, -2 }, kn = new[] { 1, 4 } },
            new OxCase { f = "NH<sub>3</sub>", x = "N", nx = 1, q = 0, ans = -3, ke = new[] { "H" }, ko = new[] { 1 }, kn = new[] { 3 } },
            new OxCase { f = "SO<sub>4</sub><sup>2−</sup>", x = "S", nx = 1, q = -2, ans = 6, ke = new[] { "O" }, ko = new[] { -2 }, kn = new[] { 4 } },
            new OxCase { f = "K<sub>2</sub>Cr<sub>2</sub>O<sub>7</sub>", x = "Cr", nx = 2, q = 0, ans = 6, ke = new[] { "K", "O" }, ko = new[] { 1, -2 }, kn = new[] { 2, 7 } },
        };
        /// <summary>
        /// sol is a translucent colour (alpha 0.35) and pc an opaque one for each case.
        /// </summary>
        static readonly PptCase[] PP =
        {
            new PptCase { n = "AgNO<sub>3</sub> + NaCl", eq = "AgNO<sub>3</sub> + NaCl → AgCl↓ + NaNO<sub>3</sub>", pn = "AgCl (সাদা)", sol = Hex("e7f5ff", 0.35f), pc = Hex("f8f9fa") },
            new PptCase { n = "FeSO<sub>4</sub> + NaOH", eq = "FeSO<sub>4</sub> + 2NaOH → Fe(OH)<sub>2</sub>↓ + Na<sub>2</sub>SO<sub>4</sub>", pn = "Fe(OH)<sub>2</sub> (সবুজ)", sol = Hex("d3f9d8", 0.35f), pc = Hex("69db7c") },
            new PptCase { n = "CuSO<sub>4</sub> + NaOH", eq = "CuSO<sub>4</sub> + 2NaOH → Cu(OH)<sub>2</sub>↓ + Na<sub>2</sub>SO<sub>4</sub>", pn = "Cu(OH)<sub>2</sub> (নীল)", sol = Hex("a5d8ff", 0.35f), pc = Hex("339af0") },
        };
        /// <summary>
        /// k is a short key per material; n, x and c hold its name, explanation and colour.
        /// </summary>
        static readonly NailKind[] NL =
        {
            new NailKind { k = "bare", n = "খোলা লোহা", x = "বাতাস আর পানিতে মরিচা পড়ে", c = Hex("adb5bd") },
            new NailKind { k = "paint", n = "রং করা লোহা", x = "রং বাতাস আর পানি আটকায়", c = Hex("4dabf7") },
            new NailKind { k = "oil", n = "তেল মাখানো লোহা", x = "তেলের স্তর পানি আটকায়", c = Hex("e9c46a") },
            new NailKind { k = "al", n = "অ্যালুমিনিয়াম", x = "নিজের অক্সাইড স্তরই রক্ষা করে", c = Hex("ced4da") },
            new NailKind { k = "cu", n = "তামা", x = "ধীরে একটু কালচে হয়", c = Hex("d9773a") },
        };

        // Build and run state of the lab and its parts.
        bool _fresh, _lfRustChecked, _paused, _lfAcidMsg, _built, _upgrade, _drHeatDone, _down, _lfRustMsg, _lfTapped, _gMute, _rtAll, _rdDone, _sceneChanged, _chFired, _gClosed, _rtHotMsg;
        RectTransform _resultBox, _gTag, _mid, _titleBlock, _uiRoot, _actionBar, _drGraphBox, _rtMeterBox, _rdTableBox, _drEnergyBox, _tyScoreBox, _lfDayBox, _rtTempBox, _rtQaBox, _rdEqBox, _rdOnEqBox, _tyEqBox, _chCountBox, _chSliderBox, _lfEqBox;
        int _tyRi, _drSc, _rdPi, _drHi, _tyNd, _lfAk, _rdX, _rdOi, _rdSent, _rdEqShown, _sgI, _tab, _tyPd, _tyPk, _lfAdd, _fitFrames, _sgS, _drFwd, _drBwd, _sparkNext, _layer, _sgN, _gCur;
        Transform _view, _stage, _rdO, _drBox, _tyPpt, _tyTit, _lfAcid, _rtTubes, _rdE, _rdBeam, _drHeat, _tyRoot, _sky, _lfRoot, _lfRust, _rdRoot, _drRoot, _rtRoot, _rtParts, _tyGame, _drMols, _drAura, _confettiRoot, _rtPartRoot, _lfArrow, _drLid, _sparkRoot, _tyDrop, _tyPDrop;
        float _resultT, _clock, _flashT, _drRun, _drAcc, _rdTilt;
        CanvasGroup _resultGroup;
        ReactionGraph _drEnergy, _drGraph;
        Reactor _drR, _tyR;
        RAtom _rdB, _rdA;
        MaterialPropertyBlock _mpb;
        TextMeshProUGUI _tyMsg, _rdMsg, _lfMsg, _gTagText, _drMsg, _hint, _resultLine, _tip, _titleLine, _gTitle, _rtMsg, _flash, _drDhText, _lfEq, _result, _sgQ, _sgScore, _drReText, _drPrText, _tyEq, _badge, _lfBody, _rtTempVal, _rtBody, _rdBody, _rdOnEq, _chMsg, _sgMsg, _drBody, _drEnergyCap, _lfDayVal, _tyBody, _tyTotal, _chTempVal, _chBody;
        TextMeshPro _title3D, _result3D;
        Pill _lfCheck, _sgP, _lfAddBtn, _rtV2, _rtV4, _rdMinus, _rdPlus, _drPlay, _tyPlay, _lfPlus5, _rtHot, _rdSend, _rdCheck, _chFire, _tyNext, _tyDrop1, _tyDrop5, _tyPDrop1, _lfRReset, _lfAReset, _rtReset, _rtCold, _rtPReset, _rdReset, _sgC, _chHot, _drHReset, _drRestart, _tyTReset, _tyPReset, _chCold, _chReset;
        Ask _tyAsk, _lfAsk, _chAsk, _drAsk, _rtAsk, _rdAsk;
        Mesh _starMesh;
        Image _resultBg, _resultStroke;
        Color32[] _starCols;
        List<Pill> _lfModes, _rtModes, _tyModes, _lfAcPills, _rdPairPills, _rdOnPills, _chModes, _drScPills, _drHtPills, _tyPptPills, _rdModes, _drModes;
        Thermo _drTh;
        Flame _tyFlame, _drFlame;
        MeshRenderer _tyBed, _tyLitR;
        Slider _lfSlider, _rtSlider, _chSlider;
        GameObject _gCard;
        CameraPanner _pan;
        CinemachinePositionComposer _composer;
        float[] _starPhase, _starSpeed, _starBase;
        Vessel _lfBk, _tyBk, _tyTube;
        Camera _cam;
        ScrollRect _inputScroll, _sideScroll;
        RectTransform _lfAcBox, _rdPairBox, _rdOnBox, _drScBox, _drHtBox, _tyPptBox;
        Material _pMat, _nMat;
        Meter _rtMc, _rtMs;
        Vector2 _lastScreen, _downPos;
        int _lfDay, _tyMode, _lfMode, _rtMode, _drMode, _rdMode, _chMode;
        Reactor _chR;
        Flame _chFlame;
        MeshRenderer _drAuraR, _chPlate, _chHeatR;
        Transform _tyLitmus, _chRoot;
        /// <summary>
        /// Static, so every ReactionLab instance shares the same type table and species table.
        /// </summary>
        static TyRx[] _tyRx;
        static Dictionary<string, Sp> _spec;

        // The change stage's two groups: the water on the hot plate (physical change) and the
        // methane burner (chemical change).
        Transform _chWater, _chBurn;

        // Calls in the shorter forms the pieces use.
        Material Lit(string key, Color c, float smooth, float metal = 0f) => Lit(key, c, smooth, metal, Color.black);
        /// <summary>
        /// The short forms pass fixed defaults to the full overloads. Lit and Glass get black
        /// emission, pills font size 17, and ShowAsk −1 for both the right answer and the pick.
        /// Note gets tone 0 and SetTitle white.
        /// </summary>
        Material Glass(string key, Color c, float smooth = 0.95f) => Glass(key, c, smooth, Color.black);
        Pill MakePill(Transform parent, string text, int style, UnityAction onClick) => MakePill(parent, text, style, onClick, 17f);
        DMol DrAdd(string sp, Vector3 pos) => DrAdd(sp, pos, false);
        void Note(TextMeshProUGUI t, string s) => Note(t, s, 0);
        void ShowAsk(Ask a, string eyebrow, string q, string[] opts) => ShowAsk(a, eyebrow, q, opts, -1, -1);
        void Tint(Renderer r, Color c) => Tint(r, c, Color.black);
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale)
            => Solid(parent, objName, mesh, mat, pos, scale, Quaternion.identity);
        static void Flex(GameObject go) => Flex(go, 1f);
        void SetTitle(string s) => SetTitle(s, Color.white);

        /// <summary>
        /// Any symbol not listed falls back to one shared colour.
        /// </summary>
        static Color ElColor(string s)
        {
            switch (s)
            {
                case "H": return Hex("f1f3f5");
                case "C": return Hex("5c636a");
                case "N": return Hex("4dabf7");
                case "O": return Hex("ff4d6d");
                case "Na": return Hex("b197fc");
                case "Mg": return Hex("63e6be");
                case "Al": return Hex("c0c8d4");
                case "Si": return Hex("e0c097");
                case "P": return Hex("ffa94d");
                case "S": return Hex("ffd43b");
                case "Cl": return Hex("51cf66");
                case "K": return Hex("9775fa");
                case "Ca": return Hex("dee2e6");
                case "Fe": return Hex("e8590c");
                case "Cu": return Hex("d9773a");
                case "Zn": return Hex("9fb3c8");
                case "Ag": return Hex("e9ecef");
                case "I": return Hex("9c36b5");
                case "Mn": return Hex("9775fa");
                case "Cr": return Hex("51cf66");
                default: return Hex("adb5bd");
            }
        }

        /// <summary>
        /// Builds the atom ball and its symbol label side by side under parent. The label starts at
        /// the ball's position and is registered in _letters, so PlaceLetters can move it to the
        /// camera side afterward.
        /// </summary>
        MeshRenderer Atom(Transform parent, string objName, string sym, float r, bool keep = false)
        {
            var c = ElColor(sym);
            bool metal = sym == "Ag" || sym == "Al" || sym == "Fe" || sym == "Cu" || sym == "Zn";
            // Ag, Al, Fe, Cu and Zn get smoothness 0.84 and metallic 0.85, all others 0.8 and
            // 0.04; every atom of one element passes the same "atom_" + sym key.
            var m = Ball(parent, objName, r, () => Lit("atom_" + sym, c, metal ? 0.84f : 0.8f, metal ? 0.85f : 0.04f, c * 0.04f), keep);
            // Brightness uses weights 0.3, 0.59 and 0.11: above 0.72 the letter is dark, otherwise
            // white.
            bool lightAtom = c.r * 0.3f + c.g * 0.59f + c.b * 0.11f > 0.72f;
            // Two-letter symbols get 7.8 × r instead of 9.2 × r: with r 0.3 that is 2.34 against
            // 2.76.
            var t = Label(parent, sym, lightAtom ? Hex("1b2430") : Color.white, r * (sym.Length > 1 ? 7.8f : 9.2f), objName + " Symbol");
            t.fontStyle = FontStyles.Bold;
            t.transform.localPosition = m.transform.localPosition;
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(t, m.transform));
            return m;
        }

        // Keeps each atom's letter on the camera side of its atom.
        void PlaceLetters()
        {
            var cam = Cam;
            if (!cam) return;
            var at = cam.transform.position;
            // Walks backward so removing a destroyed pair does not skip the next entry.
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                var t = _letters[i].Key;
                var a = _letters[i].Value;
                if (!t || !a) { _letters.RemoveAt(i); continue; }
                if (!t.gameObject.activeInHierarchy) continue;
                var p = a.position;
                // Half the atom's world X scale serves as its radius, and the letter sits 1.15
                // radii from the centre toward the camera: lossyScale 0.4 puts it 0.23 out.
                float r = a.lossyScale.x * 0.5f;
                t.transform.position = p + (at - p).normalized * (r * 1.15f);
            }
        }

        // ==== part 0: physical and chemical change ====
        void ClearChangeRefs()
        {
            // Empties the water and count lists and nulls every change-stage reference, so a
            // rebuild holds none of the old objects.
            _chW.Clear(); _chCount.Clear();
            _chR = null; _chFlame = null; _chPlate = _chHeatR = null; _chWater = _chBurn = _chRoot = null;
            _chModes = null; _chAsk = null; _chCold = _chHot = _chFire = _chReset = null;
        }

        void BuildChangeStage()
        {
            _chRoot = Node("Change Model", _view, true).transform;
            // ১) ভৌত পরিবর্তন: হট প্লেটের ওপর পানির অণু
            _chWater = Node("Water", _chRoot, false).transform;
            _chPlate = Solid(_chWater, "Hot Plate", CylMesh, Steel, new Vector3(0f, -1.6f, 0f), new Vector3(4.6f, 0.12f, 3f), Quaternion.identity);
            _chHeatR = Glow(_chWater, Hex("ff6b2b"), 6f, "Heat Glow", false).GetComponent<MeshRenderer>();
            _chHeatR.transform.localPosition = new Vector3(0f, -1.4f, 0f);
            for (int i = 0; i < 12; i++)
            {
                // Ice is a 4 x 3 lattice; the liquid and gas targets start at random places.
                var m = MkMol(_chWater, "H2O");
                // Four columns and three rows: i = 5 gives column 1, row 1, home (−0.4, −0.3, 0),
                // and the lattice spans x −1.2..1.2 and y −0.9..0.3.
                var home = new Vector3(-1.2f + (i % 4) * 0.8f, -0.9f + (i / 4) * 0.6f, 0f);
                m.g.localPosition = home;
                // liq is a random spot low in the water layer and v a random unit direction,
                // stored in _chW with the molecule and its home.
                _chW.Add(new WaterMol { m = m, home = home, liq = new Vector3(Rnd(-1.8f, 1.8f), -1.1f, Rnd(-1f, 1f)), v = Random.onUnitSphere });
            }
            // ২) রাসায়নিক পরিবর্তন: মিথেনের দহন
            _chBurn = Node("Burn", _chRoot, false).transform;
            // ChangeDone is set as the reactor's callback for when it finishes.
            _chR = MkReactor(_chBurn, 2.2f);
            _chR.onDone = ChangeDone;
            _chFlame = MakeFlame(_chBurn, "Flame", new Vector3(0f, -1.9f, 0f), 2.2f);
            _result3D = ResultLabel(_chRoot, 2.8f, 8f);
        }

        void ResetChange()
        {
            // −1 means no guess yet for that mode; ChangePick accepts a guess only while it is −1.
            _chPick[0] = _chPick[1] = -1; _chFired = false;
            // Starts at −20 °C, the bottom of the slider, so the water begins as ice.
            _chT = -20;
            _sgI = 0; _sgS = 0;
            // SetChMode runs after _chT is set, so the water view is drawn at −20 °C.
            SetChMode(0);
            SortDraw();
        }

        void SetChMode(int m)
        {
            _chMode = m;
            MarkModes(_chModes, m);
            // Only one stage group is active at a time, and the temperature slider belongs to the
            // water view.
            _chWater.gameObject.SetActive(m == 0);
            _chBurn.gameObject.SetActive(m == 1);
            if (_chSliderBox) _chSliderBox.gameObject.SetActive(m == 0);
            // Any earlier result is cleared before the new mode's title and note are written.
            HideResult(); ResultTo3D("", 0);
            if (m == 0)
            {
                SetExtents(3.4f, 2.4f);
                // user false redraws the temperature without the steam note, even when _chT is
                // already 100 or more.
                ChangeTemp(_chT, false);
                Note(_chMsg, "তাপমাত্রা বদলে দেখুন: বরফ, পানি আর বাষ্প, সবই কি একই অণু?");
            }
            else
            {
                SetExtents(4.2f, 2.6f);
                // Methane and oxygen are loaded again every time mode 1 is entered.
                ReactorLoad(_chR, new Rx { re = "CH4:1,O2:2", pr = "CO2:1,H2O:2" });
                _chFired = false; _chFlame.target = 0f; ChangeCount(false);
                SetTitle("CH<sub>4</sub> + 2O<sub>2</sub> → ?", Color.white);
                ShowTip("মিথেন আর অক্সিজেন · \"আগুন দিন\" চাপুন");
                Note(_chMsg, "আগে অনুমান করুন, তারপর আগুন দিন।");
            }
            ChangeAsk(); ChangeUI();
        }

        void ChangeAsk()
        {
            // Option 0 is passed as the right answer in both modes, together with the stored pick
            // for the current mode (−1 when none).
            if (_chMode == 0)
                ShowAsk(_chAsk, "আগে অনুমান করুন", "বরফ গলে পানি, পানি ফুটে বাষ্প হলে H<sub>2</sub>O অণুর কী হয়?",
                    new[] { "অণু একই থাকে, শুধু অবস্থা বদলায়", "নতুন অণু তৈরি হয়", "অণু ভেঙে পরমাণু হয়" }, 0, _chPick[0]);
            else
                ShowAsk(_chAsk, "আগে অনুমান করুন", "মিথেন পোড়ালে কী হয়?",
                    new[] { "নতুন পদার্থ তৈরি হয় (CO<sub>2</sub>, H<sub>2</sub>O)", "শুধু অবস্থা বদলায়", "পরমাণু হারিয়ে যায়" }, 0, _chPick[1]);
        }

        void ChangePick(int i)
        {
            // One guess per mode; the right answer is the first option in both.
            if (_chPick[_chMode] >= 0) return;
            _chPick[_chMode] = i;
            bool ok = i == 0;
            // ShowAsk is called again so the question shows the pick just stored.
            ChangeAsk();
            // A right guess is shown as solved with tone 1; a wrong one stays a guidance line with
            // the next instruction.
            Note(_chMsg, (ok ? "<b>ঠিক অনুমান!</b> " : "<b>দেখা যাক!</b> ") + (_chMode == 0 ? "\"গরম করুন\" চেপে তাপ বাড়ান।" : "\"আগুন দিন\" চাপুন।"), ok ? 1 : 0);
            ChangeUI();
        }

        void ChangeTemp(int v, bool user)
        {
            // The slider's range: -20 to 120 °C. Below 0 ice, below 100 water, from 100 steam.
            _chT = Mathf.Clamp(v, -20, 120);
            // SetValueWithoutNotify moves the slider without firing its change event, so a call
            // that came from that event does not loop back here.
            if (_chSlider) _chSlider.SetValueWithoutNotify(_chT);
            SetText(_chTempVal, ReactionContent.Bn(_chT) + "°C");
            string state = _chT < 0 ? "বরফ (কঠিন)" : _chT < 100 ? "পানি (তরল)" : "বাষ্প (গ্যাস)";
            // The title colour runs from CCold at −20 °C to CHot at 120 °C: 50 °C gives (50 + 20)
            // / 140 = 0.5.
            SetTitle("H<sub>2</sub>O · " + state, Color.Lerp(CCold, CHot, (_chT + 20f) / 140f));
            ShowTip(state + " · অণু সেই H<sub>2</sub>O-ই");
            // Only a user change to 100 °C or more gives the solved note; redraws from SetChMode
            // pass user false.
            if (user && _chT >= 100)
                Note(_chMsg, "<b>পানি বাষ্প হলো!</b> অণুগুলো দূরে দূরে ছুটছে, কিন্তু প্রতিটি এখনো H<sub>2</sub>O। নতুন পদার্থ তৈরি হয়নি: এটা ভৌত পরিবর্তন।", 1);
            ChangeUI();
        }

        void ChangeFire()
        {
            // Returns at once while the reactor is running, so repeated presses do not restart a
            // burn.
            if (_chR.Running) return;
            // The fired flag is cleared and ChangeCount gets false before the reactor plays.
            _chFired = false; ChangeCount(false);
            ReactorPlay(_chR);
            _chFlame.target = 1f;
            ShowTip("বন্ধন ভাঙছে, নতুন বন্ধন গড়ছে...");
            ChangeUI();
        }

        void ChangeReset()
        {
            ReactorReset(_chR); _chR.t = -1f;
            _chFired = false; _chFlame.target = 0f; ChangeCount(false);
            HideResult(); ResultTo3D("", 0);
            SetTitle("CH<sub>4</sub> + 2O<sub>2</sub> → ?", Color.white);
            Note(_chMsg, "আবার \"আগুন দিন\" চাপুন।");
            ChangeUI();
        }

        // ==== part 5: reaction rate ====
        void UpdateRate(float dt)
        {
            // _rtMode 0 runs the test tubes; any other value runs the particle box.
            if (_rtMode == 0) RateTubes(dt);
            else RateParticles(dt);
        }

        void RateTubes(float dt)
        {
            // One clock value drives every steam puff this frame.
            float t = _clock;
            foreach (var o in _rtT)
            {
                // Only tubes with vinegar and reactant left react; bubbles and steam still move in
                // the others.
                if (o.vin && o.rem > 0f)
                {
                    // Hot water makes the soda and vinegar react about four times as fast.
                    float r = Mathf.Min(o.rem, (o.hot ? 0.4f : 0.1f) * dt);
                    // r never exceeds rem, and what is used moves into made: at dt 0.02 a hot tube
                    // uses 0.008, a cold one 0.002.
                    o.rem -= r; o.made += r;
                    // o.next counts down to the next bubble, reset to 0.08 s in a hot tube and 0.3
                    // s in a cold one.
                    o.next -= dt;
                    if (o.next <= 0f)
                    {
                        var b = Ball(o.v.g, "Bubble", 0.06f, () => Lit("bubble", Hex("ffffff", 0.6f), 0.9f), false).transform;
                        b.localPosition = new Vector3(Rnd(-0.15f, 0.15f), 0.3f, 0f);
                        o.bub.Add(b);
                        o.next = o.hot ? 0.08f : 0.3f;
                    }
                    GasLabel(o);
                }
                // Bubbles rise 1.6 units a second and are removed above y 3; the walk runs
                // backward so removals do not skip entries.
                for (int i = o.bub.Count - 1; i >= 0; i--)
                {
                    var b = o.bub[i];
                    if (!b) { o.bub.RemoveAt(i); continue; }
                    b.localPosition += Vector3.up * (dt * 1.6f);
                    if (b.localPosition.y > 3f) { Zap(b.gameObject); o.bub.RemoveAt(i); }
                }
                for (int j = 0; j < o.steam.Count; j++)
                {
                    if (!o.steam[j]) continue;
                    // f cycles from 0 to 1 every two seconds, offset a third per puff. Each puff
                    // rises from y 3.2 to 4.4 while its alpha falls from 0.4 × glowStrength to 0,
                    // then starts again at the bottom.
                    float f = (t * 0.5f + j / 3f) % 1f;
                    o.steam[j].localPosition = new Vector3(Mathf.Sin(t + j) * 0.15f, 3.2f + f * 1.2f, 0f);
                    TintColor(o.steamR[j], new Color(1f, 1f, 1f, (1f - f) * 0.4f * glowStrength));
                }
            }
            // Fires once, when the tubes at indices 1 and 3 both have vinegar and are used up;
            // Count > 3 keeps index 3 in range.
            if (!_rtAll && _rtT.Count > 3 && _rtT[1].vin && _rtT[3].vin && _rtT[1].rem <= 0f && _rtT[3].rem <= 0f)
            {
                _rtAll = true; QaDraw();
                Note(_rtMsg, "<b>দেখলেন?</b> গরম পানির ৪ নম্বরে বুদবুদ অনেক দ্রুত উঠল। তাপমাত্রা বাড়লে বিক্রিয়ার হার বাড়ে।", 1);
                RateUI();
            }
        }

        void RateParticles(float dt)
        {
            // Speed grows with temperature; a collision reacts only if it is hard enough, and the
            // share of such collisions grows with temperature (5 °C: 5%, 95 °C: 55%).
            float speed = 0.6f + _rtTemp / 40f;
            // The speed factor above is 0.725 at 5 °C and 2.975 at 95 °C.
            float chance = 0.05f + 0.5f * (_rtTemp - 5f) / 90f;
            foreach (var p in _rtP)
            {
                if (!p.t) continue;
                var pos = p.t.localPosition + p.v * (speed * dt);
                for (int a = 0; a < 3; a++)
                {
                    // On each axis, a particle past a wall is put back on it and its velocity
                    // there is turned inward, so it bounces off instead of leaving the box.
                    if (pos[a] > PB[a]) { pos[a] = PB[a]; var v = p.v; v[a] = -Mathf.Abs(v[a]); p.v = v; }
                    if (pos[a] < -PB[a]) { pos[a] = -PB[a]; var v = p.v; v[a] = Mathf.Abs(v[a]); p.v = v; }
                }
                p.t.localPosition = pos;
                // cd is a cooldown that ticks down every frame; a particle joins a new collision
                // only once it is at zero or below.
                p.cd -= dt;
            }
            for (int i = 0; i < _rtP.Count; i++)
            {
                var p = _rtP[i];
                // Only acid particles start a check, each pairing with the first non-acid particle
                // within 0.3; the break gives each acid at most one partner per frame.
                if (!p.acid || p.cd > 0f || !p.t) continue;
                for (int j = 0; j < _rtP.Count; j++)
                {
                    var q = _rtP[j];
                    if (q.acid || q.cd > 0f || !q.t) continue;
                    if ((p.t.localPosition - q.t.localPosition).sqrMagnitude > 0.3f * 0.3f) continue;
                    // Every touch counts as a collision whether it reacts or not; both particles
                    // wait 0.4 s and swap velocities.
                    _rtColl.Add(new Vector2(_clock, 0f));
                    p.cd = q.cd = 0.4f;
                    var pv = p.v; p.v = q.v; q.v = pv;
                    if (Random.value < chance)
                    {
                        _rtSucc.Add(new Vector2(_clock, 1f));
                        // The new gas ball appears midway between the two particles.
                        var g = Ball(_rtPartRoot, "CO2", 0.1f, () => Lit("p_gas", Hex("8ce99a"), 0.7f, 0.05f, Hex("8ce99a") * 0.3f), false);
                        g.transform.localPosition = (p.t.localPosition + q.t.localPosition) * 0.5f;
                        _rtGas.Add(new KeyValuePair<Transform, MeshRenderer>(g.transform, g));
                        // The pair is used up; fresh acid and soda come in at random places.
                        p.t.localPosition = new Vector3(Rnd(-PB.x, PB.x), Rnd(-PB.y, PB.y), Rnd(-PB.z, PB.z));
                        q.t.localPosition = new Vector3(Rnd(-PB.x, PB.x), Rnd(-PB.y, PB.y), Rnd(-PB.z, PB.z));
                    }
                    break;
                }
            }
            for (int i = _rtGas.Count - 1; i >= 0; i--)
            {
                var g = _rtGas[i].Key;
                if (!g) { _rtGas.RemoveAt(i); continue; }
                // Gas rises 1.2 units a second and is removed once it passes the box top at PB.y.
                g.localPosition += Vector3.up * (dt * 1.2f);
                if (g.localPosition.y > PB.y) { Zap(g.gameObject); _rtGas.RemoveAt(i); }
            }
            // The meters count the last two seconds.
            _rtColl.RemoveAll(c => c.x < _clock - 2f);
            _rtSucc.RemoveAll(c => c.x < _clock - 2f);
            // The bars fill at 30 collisions or 15 reactions in the window; SetMeter clamps larger
            // ratios, while the shown number keeps the true count.
            SetMeter(_rtMc, _rtColl.Count / 30f, ReactionContent.Bn(_rtColl.Count));
            SetMeter(_rtMs, _rtSucc.Count / 15f, ReactionContent.Bn(_rtSucc.Count));
        }
    }
}
