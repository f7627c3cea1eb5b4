/*
 * Builds and runs the alloy tab of a mineral lab whose shapes and labels are made in code. The
 * pair buttons and the share slider set `_alPair` and `_alPct`, then call AlloysRestart to return
 * to the idle phase. The cast button moves `_alPhase` from 0 to 1; UpdateAlloys advances it each
 * frame by `_alT`, through melting (2.4 s) and pouring (1.8 s), and then calls AlloysFinish.
 * AlloysFinish sets phase 3 and reports the ratio matched at cast time in `_alMatch`. AlloysUI
 * repaints the buttons, texts, labels and tints from that shared state, while UpdateAlloys
 * animates the pellets, crucible, melt, stream, ingot and share bars.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    /// <summary>
    /// Chapter 10 — Minerals (থনিজ পদার্থ): an in-world lab built from procedural shapes
    /// and TMP labels, one tab per topic, each with its own self-check.
    /// </summary>
    [ExecuteAlways]
    [DefaultExecutionOrder(1000)]
    public partial class MineralLab : MonoBehaviour
    {
        #region Constants

        const string StageName = "Mineral Stage";
        const string UiName = "Mineral UI";
        const string SkyName = "Mineral Sky";
        const string GenFolder = "Assets/TorsaTra/_SSC/Chemistry/Ch10/Metals and Non-metals/Generated";
        const string SutomFontPath = "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";
        const int BuildVersion = 1;
        const int CnGrains = 18;
        const int SparkCount = 220;

        [Header("Part")]
        [Tooltip("Index into MineralContent.PartObjects"), Range(0, 9)]
        public int part;

        #endregion

        #region State

        [SerializeField] TMP_FontAsset banglaFont;
        /// <summary>
        /// Saved with the component but hidden in the Inspector, so it persists in the scene
        /// alongside the BuildVersion constant.
        /// </summary>
        [SerializeField, HideInInspector] int buildVersion;

        bool _upgrade;
        /// <summary>
        /// Unity does not serialize this field, so it reads false again after each load or script
        /// reload.
        /// </summary>
        [NonSerialized] bool _built;
        Camera _cam;
        Transform _stage;
        Transform _view;
        Transform _sky;
        int _tab;
        bool _paused;
        float _flashT;
        float _lift;
        int _fitFrames;
        Vector2 _lastScreen;
        Vector2 _downPos;
        bool _down;
        Topic[] _table;

        bool _fresh;
        bool _sceneChanged;
        int _layer;
        MaterialPropertyBlock _mpb;
        Mesh _starMesh;
        Color32[] _starCols;
        float[] _starPhase;
        float[] _starSpeed;
        float[] _starBase;

        bool _autoOk;
        Vector3 _autoC;
        Vector3 _autoCT;
        Vector2 _autoE;
        Vector2 _autoET;

        Transform _sparkRoot;
        Transform _confettiRoot;
        int _sparkNext;
        Material _pMat;
        Material _nMat;
        TextMeshPro _result3D;
        RectTransform _gTag;
        TextMeshProUGUI _gTagText;

        RectTransform _uiRoot;
        RectTransform _mid;
        ScrollRect _sideScroll;
        ScrollRect _inputScroll;
        TextMeshProUGUI _badge;
        TextMeshProUGUI _flash;
        TextMeshProUGUI _tip;
        TextMeshProUGUI _hint;
        RectTransform _titleBlock;
        TextMeshProUGUI _titleLine;
        TextMeshProUGUI _resultLine;
        TextMeshProUGUI _tagLine;

        #endregion

        #region Tab fields

        // Alloys
        Transform _alRoot;
        Transform _alCruc;
        Transform _alMelt;
        Transform _alPour;
        Transform _alIngot;
        Transform _alBarA;
        Transform _alBarB;
        MeshRenderer _alMeltR;
        MeshRenderer _alIngotR;
        MeshRenderer _alBarAR;
        MeshRenderer _alBarBR;
        BurnerKit _alBurner;
        TextMeshPro _alTitle;
        TextMeshPro _alIngotL;
        TextMeshPro _alBarL;
        List<Pill> _alPairs;
        Slider _alSlider;
        TextMeshProUGUI _alPctT;
        TextMeshProUGUI _alRead;
        TextMeshProUGUI _alMsg;
        Pill _alCast;
        Ask _alAsk;
        /// <summary>
        /// Index into MineralContent.Pairs; index 4 is the pair that gets a karat line and a 0%
        /// starting share.
        /// </summary>
        int _alPair;
        /// <summary>
        /// Cast progress: 0 idle, 1 melting, 2 pouring, 3 finished; only AlloysRestart, AlloysCast,
        /// UpdateAlloys and AlloysFinish change it.
        /// </summary>
        int _alPhase;
        /// <summary>
        /// Seconds spent in the current phase; UpdateAlloys sets it back to zero when phase 1 turns
        /// into phase 2.
        /// </summary>
        float _alT;

        // Concentration
        Transform _cnRoot;
        Transform _cnFroth;
        Transform _cnFlot;
        Transform _cnMag;
        Transform _cnHyd;
        Transform _cnWater;
        Transform _cnRollerR;
        TubeKit _cnTube;
        TextMeshPro _cnTitle;
        List<Pill> _cnModes;
        Pill _cnShake;
        Pill _cnOil;
        Pill _cnRun;
        Meter _cnPure;
        TextMeshProUGUI _cnMsg;
        Ask _cnAsk;
        int _cnMode;
        bool _cnOiled;
        bool _cnRunning;
        float _cnSep;
        float _cnRunT;

        // Corrosion
        Transform _crRoot;
        Transform _crExp;
        Transform _crProt;
        TextMeshPro _crTitle;
        TextMeshPro _crDayL;
        List<Pill> _crModes;
        List<Pill> _crGuess;
        List<Pill> _crCoat;
        Slider _crDays;
        TextMeshProUGUI _crDayT;
        TextMeshProUGUI _crMsg;
        RectTransform _crGuessBox;
        RectTransform _crCoatBox;
        Ask _crAsk;
        int _crMode;
        int _crCoatSel;
        float _crDay;
        bool _crRevealed;

        // Electrolysis
        Transform _elRoot;
        Transform _elAl;
        Transform _elCu;
        Transform _elPlate;
        Transform _elMelt;
        Transform _elSolid;
        Transform _elPool;
        Transform _elAnodeCu;
        Transform _elCathodeCu;
        Transform _elKey;
        List<Bubble> _elO2;
        MeshRenderer _elMeltR;
        TextMeshPro _elTitle;
        TextMeshPro _elTempL;
        List<Pill> _elModes;
        SwitchRow _elPower;
        SwitchRow _elCryo;
        Slider _elTempS;
        TextMeshProUGUI _elTempT;
        TextMeshProUGUI _elRead;
        TextMeshProUGUI _elMsg;
        RectTransform _elAlBox;
        Ask _elAsk;
        int _elMode;
        bool _elOn;
        bool _elCryoOn;
        bool _elWon;
        float _elK;

        // Ores
        Transform _orRoot;
        Transform _orLens;
        Transform _orIngot;
        MeshRenderer _orIngotR;
        TextMeshPro _orTitle;
        TextMeshPro _orIngotL;
        List<Pill> _orPick;
        List<Pill> _orYesNo;
        TextMeshProUGUI _orMsg;
        TextMeshProUGUI _orCount;
        RectTransform _orDecide;
        Ask _orAsk;
        int _orSel;
        float _orIngotT;

        // Extraction
        Transform _rxRoot;
        Transform _rxHalo;
        List<Bubble> _rxBubbles;
        Transform _rxGlow;
        Transform _rxSpark;
        BurnerKit _rxBurner;
        BurnerKit _rxBurner2;
        TextMeshPro _rxTitle;
        List<Pill> _rxMetals;
        List<Pill> _rxMethods;
        RectTransform _rxMethodCol;
        TextMeshProUGUI _rxMsg;
        TextMeshProUGUI _rxCount;
        Ask _rxAsk;
        float _rxT;

        // Plant process
        Transform _sfRoot;
        Transform _sfPlant;
        Transform _sfDemo;
        Transform _sfFire;
        Transform _sfCarbon;
        TubeKit _sfTube;
        TubeKit _sfProduct;
        MeshRenderer _sfFireR;
        MeshRenderer _sfCarbonR;
        MeshRenderer _sfSolid;
        List<Bubble> _sfFumes;
        TextMeshPro _sfTitle;
        TextMeshPro _sfStageL;
        List<Pill> _sfModes;
        List<Pill> _sfDemos;
        Pill _sfNext;
        Pill _sfAdd;
        SwitchRow _sfCat;
        Slider _sfTempS;
        TextMeshProUGUI _sfTempT;
        TextMeshProUGUI _sfRead;
        TextMeshProUGUI _sfMsg;
        RectTransform _sfPlantBox;
        RectTransform _sfDemoBox;
        Ask _sfAsk;
        int _sfMode;
        int _sfStage;
        int _sfDemoSel;
        bool _sfAdded;
        float _sfT;
        float _sfDemoT;

        #endregion

        #region Alloys

        /// <summary>
        /// The pair currently selected; `_alPair` must stay within MineralContent.Pairs or every
        /// alloy method throws.
        /// </summary>
        MineralContent.Pair AlCur => MineralContent.Pairs[_alPair];

        /// <summary>
        /// Gold share scaled to 24 parts: with `_alPct` 25 the result is 75 × 24 / 100 = 18, and
        /// with the snapped 8.33 it is about 22.0.
        /// </summary>
        float Karat => (100f - _alPct) * 24f / 100f;

        /// <summary>
        /// Returns the first alloy whose major and minor metals match the current pair and whose
        /// percentage lies within tolerance of `_alPct`, or -1 if there is none, so list order
        /// decides which alloy wins when ranges overlap.
        /// </summary>
        int AlFind()
        {
            MineralContent.Pair pair = AlCur;
            for (int i = 0; i < MineralContent.Alloys.Length; i++)
            {
                MineralContent.Alloy alloy = MineralContent.Alloys[i];
                if (alloy.major != pair.a || alloy.minor != pair.b) continue;
                // The tolerance is 8% of the target but at least 0.6 points: a 20% alloy accepts
                // 18.4 to 21.6, and a 5% alloy accepts 4.4 to 5.6.
                float tolerance = Mathf.Max(0.6f, alloy.pct * 0.08f);
                if (Mathf.Abs(_alPct - alloy.pct) <= tolerance) return i;
            }
            return -1;
        }

        /// <summary>
        /// Drops every alloy scene and UI reference so a rebuild starts empty; phase, pair and
        /// share values are left as they are.
        /// </summary>
        void ClearAlloysRefs()
        {
            _alRoot = _alCruc = _alMelt = _alPour = _alIngot = _alBarA = _alBarB = null;
            // The pellet lists are emptied rather than nulled, because BuildAlloysStage adds to
            // them directly and would otherwise keep destroyed transforms.
            _alPelletA.Clear();
            _alPelletB.Clear();
            _alMeltR = _alIngotR = _alBarAR = _alBarBR = null;
            _alBurner = null;
            _alTitle = _alIngotL = _alBarL = null;
            _alPairs = null;
            _alSlider = null;
            _alPctT = _alRead = _alMsg = null;
            _alCast = null;
            _alAsk = null;
        }

        /// <summary>
        /// Creates the static alloy scene under `_view`; parts whose placement or size depends on
        /// state start at zero or unit scale and are positioned every frame by UpdateAlloys.
        /// </summary>
        void BuildAlloysStage()
        {
            _alRoot = Node("Alloy Model", _view, true).transform;
            BenchTop(_alRoot, new Vector3(0f, -1.7f, 0f), new Vector3(7.6f, 0.16f, 2.2f));
            _alBurner = Burner(_alRoot, "Burner", new Vector3(-1.2f, -1.62f, 0f));

            _alCruc = Node("Crucible", _alRoot, false).transform;
            _alCruc.localPosition = new Vector3(-1.2f, -0.45f, 0f);
            Part3D(_alCruc, "Crucible Body", PanMesh, SolidMat, Vector3.zero, new Vector3(1.4f, 1.8f, 1.4f), Hex("f1e3d3", 1f), default);
            _alMeltR = Part3D(_alCruc, "Melt", CylMesh, SolidMat, new Vector3(0f, 0.12f, 0f), new Vector3(0.95f, 0.1f, 0.95f), Hex("ff922b", 1f), Hex("ff922b", 1f) * 0.7f);
            _alMelt = _alMeltR.transform;

            _alPour = Cyl(_alRoot, "Pour Stream", Vector3.zero, 0.05f, 1f, Hex("ff922b", 1f), Hex("ff922b", 1f) * 0.8f).transform;
            Box(_alRoot, "Mould", new Vector3(1f, -1.5f, 0f), new Vector3(1.3f, 0.25f, 0.7f), Hex("495057", 1f), default);
            _alIngotR = Ingot(_alRoot, "Ingot", new Vector3(1f, -1.36f, 0f), new Vector3(1.05f, 0.18f, 0.5f), Color.white);
            _alIngot = _alIngotR.transform;
            _alIngotL = Tag3D(_alRoot, "", new Vector3(1f, -0.95f, 0f), Hex("ffe066", 1f), 2.2f, "Ingot Label");

            // Ten pellets per metal are always made; UpdateAlloys shows only as many as the
            // current share calls for.
            for (int i = 0; i < 10; i++)
            {
                _alPelletA.Add(Orb(_alRoot, "Pellet A " + (i + 1), Vector3.zero, 0.09f, Color.white, default).transform);
                _alPelletB.Add(Orb(_alRoot, "Pellet B " + (i + 1), Vector3.zero, 0.09f, Color.white, default).transform);
            }

            // The two share bars start as unit cubes; UpdateAlloys scales and stacks them to the
            // current ratio.
            _alBarAR = Box(_alRoot, "Share A", Vector3.zero, Vector3.one, Color.white, default);
            _alBarA = _alBarAR.transform;
            _alBarBR = Box(_alRoot, "Share B", Vector3.zero, Vector3.one, Color.white, default);
            _alBarB = _alBarBR.transform;
            _alBarL = Tag3D(_alRoot, "", new Vector3(3f, 1.3f, 0f), CInk, 1.8f, "Share Label");

            _alTitle = Label(_alRoot, "", CLabel, 3.4f, "Name Label", false);
            _alTitle.transform.localPosition = new Vector3(0f, 2.1f, 0f);
            // The shared `_result3D` field is reassigned here, so it points to this tab's label
            // after this stage is built.
            _result3D = ResultLabel(_alRoot, 1.75f, 9f);
        }

        /// <summary>
        /// Builds the pair buttons, share slider, cast button, reading card, note and quiz, and
        /// registers the panel under Part so the tab switching can show it.
        /// </summary>
        void BuildAlloysControls(Transform content)
        {
            RectTransform panel = VBox(content, 10f, "Alloys Panel");
            Section(panel, "কোন দুটি মেশাবেন?");
            _alPairs = PillFlow(panel, "Pair Buttons", MineralContent.Pairs.Length, 1, 15f, i =>
            {
                Done("a_pair");
                _alPair = i;
                // Pair 4 starts with no second metal; every other pair starts at 20%.
                _alPct = i == 4 ? 0f : 20f;
                // The value is set without notify so the slider callback, which would round the
                // value and mark "a_pct" as done, does not run.
                if (_alSlider) _alSlider.SetValueWithoutNotify(_alPct);
                AlloysRestart();
            });
            for (int i = 0; i < MineralContent.Pairs.Length; i++)
                SetPillText(_alPairs[i], MineralContent.Pairs[i].a + " + " + MineralContent.Pairs[i].b);

            _alPctT = SliderRow(panel, "দ্বিতীয় উপাদানের ভাগ", out _alSlider, 0f, 40f, Hex("ffa94d", 1f), v =>
            {
                Done("a_pct");
                // Snaps to quarter steps: 13.37 becomes round(53.48) / 4 = 13.25.
                _alPct = Mathf.Round(v * 4f) / 4f;
                // Quarter steps can only give 8.25 or 8.5, so any value within 0.2 of 8.33 is
                // replaced by 8.33; that makes 22 karat reachable, since 91.67 × 24 / 100 ≈ 22.0.
                if (Mathf.Abs(v - 8.33f) < 0.2f) _alPct = 8.33f;
                AlloysRestart();
            });
            _alCast = MakePill(panel, "গলিয়ে ছাঁচে ঢালুন", 0, AlloysCast, 17f);

            RectTransform reading = Card(panel, "Reading", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 6f);
            SectionHeader(reading, "সংযুতি", "মোট ১০০%");
            _alRead = InfoText(reading, "", 16f, CInk, "Values");

            NoteCard(panel, out _alMsg);
            _alAsk = MakeAsk(panel, "Alloys Ask", MineralContent.AQuiz, null);
            Pause(panel);
            _ctrlRoots[Part] = panel.gameObject;
        }

        /// <summary>
        /// Builds the read-only theory pane for this tab (heading, intro, table, points and
        /// examples) and registers it under Part.
        /// </summary>
        void BuildAlloysInfo(Transform content)
        {
            RectTransform pane = VBox(content, 12f, "Alloys Info");
            InfoHeader(pane, "সংকর ধাতু", MineralContent.PartTags[4], "দুই ধাতু মিলে নতুন গুণ");
            RectTransform intro = InfoBlock(pane, "Intro");
            InfoText(intro, "একটি গলিত ধাতুর সাথে অন্য গলিত ধাতু বা অধাতু মিশিয়ে ঠান্ডা করলে যে কঠিন মিশ্রণ পাওয়া যায় তাকে <b>সংকর ধাতু</b> বলে। সংকরে একটি <b>প্রধান ধাতু</b> থাকে, তার নামেই সংকরের পরিচয়। খাঁটি ধাতুর চেয়ে সংকর সাধারণত বেশি শক্ত ও টেকসই।", 18f, CInk, "Body");
            Table(pane, "Alloy Table", "টেবিল ১০.০২: সংকর ধাতু ও ব্যবহার", MineralContent.AHead, MineralContent.ARows, 1f);
            PointCards(pane, MineralContent.APoints);
            ExampleCards(pane, MineralContent.AExamples);
            _panes[Part] = pane.gameObject;
        }

        /// <summary>
        /// Returns the tab to its default state of the first pair at 20% and clears the quiz,
        /// keeping the slider in step without firing its handler.
        /// </summary>
        void ResetAlloys()
        {
            AskReset(_alAsk);
            _alPair = 0;
            _alPct = 20f;
            if (_alSlider) _alSlider.SetValueWithoutNotify(_alPct);
            AlloysRestart();
        }

        /// <summary>
        /// Every change of pair or share comes through here, so a finished or running cast is
        /// dropped and the match is recomputed only at the next cast.
        /// </summary>
        void AlloysRestart()
        {
            _alPhase = 0;
            _alT = 0f;
            _alMatch = -1;
            Note(_alMsg, "", 0);
            AlloysUI();
        }

        void AlloysCast()
        {
            // Repeated presses during a cast are ignored. After phase 3 a press restarts the
            // run and casts again; the pair or slider handlers also call AlloysRestart.
            if (_alPhase == 3) AlloysRestart();
            if (_alPhase != 0) return;
            Done("a_cast");
            _alPhase = 1;
            _alT = 0f;
            // The match is fixed when the cast starts; this cannot go stale during a run, because
            // any later slider or pair change restarts the run.
            _alMatch = AlFind();
            AlloysUI();
        }

        /// <summary>
        /// Called by UpdateAlloys when pouring ends; on a match it names the alloy, its exact
        /// shares and uses, then flashes and celebrates near the mould.
        /// </summary>
        void AlloysFinish()
        {
            _alPhase = 3;
            MineralContent.Pair pair = AlCur;
            if (_alMatch >= 0)
            {
                MineralContent.Alloy alloy = MineralContent.Alloys[_alMatch];
                Note(_alMsg, "<b>" + alloy.name + " তৈরি হলো!</b> " + pair.aName + " " + MineralContent.Num(100f - _alPct, 2) + "% + " + pair.bName + " " + MineralContent.Num(_alPct, 2) + "%।<br>ব্যবহার: " + alloy.uses, 1);
                ShowFlash(alloy.name, pair.aName + "-এর সংকর ধাতু", 2.6f);
                Celebrate(new Vector3(1f, -1f, 0f));
            }
            else
            {
                // On a miss, lists every known ratio for this pair so the learner can aim for one;
                // if the pair has no alloys the list stays empty.
                string known = "";
                foreach (MineralContent.Alloy alloy in MineralContent.Alloys)
                {
                    if (alloy.major == pair.a && alloy.minor == pair.b)
                        known = known + (known.Length > 0 ? ", " : "") + alloy.name + " " + MineralContent.Num(alloy.pct, 2) + "%";
                }
                Note(_alMsg, "এটি কোনো পরিচিত সংকরের অনুপাত নয়। চেনা সংকরের জন্য " + pair.bName + "-এর ভাগ: " + known + "।", 2);
            }
            AlloysUI();
        }

        /// <summary>
        /// Repaints everything that depends on pair, share, phase and match; it is cheap enough to
        /// call after every state change.
        /// </summary>
        void AlloysUI()
        {
            MineralContent.Pair pair = AlCur;
            if (_alPairs != null)
                for (int i = 0; i < _alPairs.Count; i++) SetPillOn(_alPairs[i], i == _alPair);

            SetText(_alPctT, pair.bName + " " + MineralContent.Num(_alPct, 2) + "%");
            // The cast button is locked during melting and pouring. In phase 3 it becomes "make
            // again"; pressing it calls AlloysCast, which restarts and casts again.
            SetPillDisabled(_alCast, _alPhase == 1 || _alPhase == 2);
            SetPillText(_alCast, _alPhase == 3 ? "আবার বানান" : "গলিয়ে ছাঁচে ঢালুন");
            // The disabled state set above is false in phase 3 anyway; this line makes sure the
            // "make again" button is enabled.
            if (_alPhase == 3) SetPillDisabled(_alCast, false);

            SetText(_alRead, pair.aName + " (" + pair.a + "): <b>" + MineralContent.Num(100f - _alPct, 2) + "%</b><br>"
                + pair.bName + " (" + pair.b + "): <b>" + MineralContent.Num(_alPct, 2) + "%</b>"
                + (_alPair == 4 ? "<br>ক্যারেট = " + MineralContent.Num(100f - _alPct, 2) + " × ২৪ / ১০০ = <b>" + MineralContent.Num(Karat, 1) + " ক্যারেট</b>" : ""));

            // The ingot name appears only after finishing, and the label turns muted when no alloy
            // matched.
            string ingotName = _alPhase == 3 ? (_alMatch >= 0 ? MineralContent.Alloys[_alMatch].name : "অজানা সংকর") : "";
            SetLabel(_alIngotL, ingotName, _alMatch >= 0 ? Hex("ffe066", 1f) : CMuted);
            SetLabel(_alTitle, pair.aName + " + " + pair.bName, CLabel);
            SetLabel(_alBarL, pair.a + " " + MineralContent.Num(100f - _alPct, 1) + "% · " + pair.b + " " + MineralContent.Num(_alPct, 1) + "%", CInk);

            Color colA = Hex(pair.hexA, 1f);
            Color colB = Hex(pair.hexB, 1f);
            // Unmatched or unfinished ingots blend the two metal colours by share / 60: at 20% the
            // blend is a third of the way from A to B.
            Color ingot = _alMatch >= 0 && _alPhase == 3
                ? Hex(MineralContent.Alloys[_alMatch].hex, 1f)
                : Color.Lerp(colA, colB, Mathf.Clamp01(_alPct / 60f));
            if (_alIngotR) Tint(_alIngotR, ingot, ingot * 0.08f);

            for (int i = 0; i < _alPelletA.Count; i++)
            {
                if (_alPelletA[i]) Tint(_alPelletA[i].GetComponent<MeshRenderer>(), colA, colA * 0.1f);
                if (_alPelletB[i]) Tint(_alPelletB[i].GetComponent<MeshRenderer>(), colB, colB * 0.1f);
            }
            if (_alBarAR) Tint(_alBarAR, colA, colA * 0.1f);
            if (_alBarBR) Tint(_alBarBR, colB, colB * 0.1f);

            ShowTip(_alPhase == 0
                ? "স্লাইডার দিয়ে দ্বিতীয় উপাদানের ভাগ ঠিক করে গলিয়ে ঢালুন।"
                : _alPhase == 3
                    ? (_alPair == 4 ? "ক্যারেট যত কম, কপার তত বেশি, সোনা তত শক্ত।" : "সংকরের নাম হয় প্রধান ধাতুর নামে।")
                    : "গলানো হচ্ছে…");
            UpdateBadge();
        }

        /// <summary>
        /// Advances the cast timer and poses every animated part from the phase and `_alT`, so the
        /// scene can be rebuilt in any phase and still look right.
        /// </summary>
        void UpdateAlloys(float dt, float raw)
        {
            float t = Time.time;
            if (_alPhase == 1 || _alPhase == 2)
            {
                _alT += dt;
                // Melting lasts 2.4 s and pouring 1.8 s, so a full cast takes about 4.2 s before
                // AlloysFinish runs.
                if (_alPhase == 1 && _alT > 2.4f) { _alPhase = 2; _alT = 0f; }
                else if (_alPhase == 2 && _alT > 1.8f) AlloysFinish();
            }
            SetBurner(_alBurner, _alPhase == 1 ? 1f : _alPhase == 2 ? 0.5f : 0f);

            // One second-metal pellet per 10% (rounded), plus one for any share above zero, capped
            // at 5: 0% gives 0, 2% gives 1, 20% gives 3, 40% gives 5. The first metal gets the
            // rest of the 10.
            int countB = Mathf.Clamp(Mathf.RoundToInt(_alPct / 10f) + (_alPct > 0.01f ? 1 : 0), 0, 5);
            int countA = 10 - countB;
            // Drop progress runs from 0 to 1 over the first 1.4 s of melting and stays at 1
            // afterwards; it is 0 while idle.
            float drop = _alPhase == 1 ? Mathf.Clamp01(_alT / 1.4f) : _alPhase >= 2 ? 1f : 0f;

            void Pellets(List<Transform> list, int count, Vector3 heap)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    Transform pellet = list[i];
                    if (!pellet) continue;
                    // Pellets hide once drop reaches 0.99, so they disappear just after landing
                    // and stay hidden through pouring and the finished phase.
                    bool show = i < count && drop < 0.99f;
                    if (pellet.gameObject.activeSelf != show) pellet.gameObject.SetActive(show);
                    if (!show) continue;
                    // The heap is a grid four pellets wide: pellet 5 sits in column 1, row 1, that
                    // is 0.2 - 0.3 = -0.1 across and 0.09 + 0.16 = 0.25 up.
                    Vector3 from = heap + new Vector3(i % 4 * 0.2f - 0.3f, 0.09f + i / 4 * 0.16f, (i * 7 % 3 - 1) * 0.15f);
                    Vector3 to = new Vector3(-1.2f + (i * 5 % 5 - 2) * 0.12f, -0.2f, 0f);
                    // Each pellet starts 0.03 of drop later than the previous one; pellet 9
                    // reaches k = 1 at drop ≈ 0.977, just before the hide threshold, while the
                    // sine term raises each pellet into an arc that peaks halfway.
                    float k = Mathf.Clamp01(drop * 1.3f - i * 0.03f);
                    pellet.localPosition = Vector3.Lerp(from, to, k) + Vector3.up * Mathf.Sin(k * Mathf.PI) * 0.9f;
                }
            }
            Pellets(_alPelletA, countA, new Vector3(-3.2f, -1.62f, 0f));
            Pellets(_alPelletB, countB, new Vector3(-2.3f, -1.62f, 0f));

            if (_alCruc)
            {
                // During pouring the crucible tilts up to 70° at 0.9 s and back to upright at 1.8
                // s; it slides to the pour spot over the first 0.6 s and snaps back to rest in any
                // other phase.
                float tilt = _alPhase == 2 ? Mathf.Sin(Mathf.Clamp01(_alT / 1.8f) * Mathf.PI) * 70f : 0f;
                float move = _alPhase == 2 ? Mathf.Clamp01(_alT / 0.6f) : 0f;
                _alCruc.localPosition = Vector3.Lerp(new Vector3(-1.2f, -0.45f, 0f), new Vector3(0.15f, -0.2f, 0f), _alPhase == 2 ? Mathf.Min(1f, move) : 0f);
                _alCruc.localRotation = Quaternion.Euler(0f, 0f, -tilt);
            }

            if (_alMelt)
            {
                // The melt disk appears once half the pellets' drop is done, about 0.7 s into
                // melting, and its glow pulses between 0.3 and 0.9 of the base colour.
                bool molten = _alPhase >= 1 && _alPhase <= 2 && drop > 0.5f;
                _alMelt.gameObject.SetActive(molten);
                if (molten) Tint(_alMeltR, Hex("ff922b", 1f), Hex("ff922b", 1f) * (0.6f + 0.3f * Mathf.Sin(t * 6f)));
            }

            if (_alPour)
            {
                // The stream shows only from 0.6 s, when the crucible has finished sliding, until
                // 1.6 s of pouring; its position and scale are reapplied each frame.
                bool pouring = _alPhase == 2 && _alT > 0.6f && _alT < 1.6f;
                _alPour.gameObject.SetActive(pouring);
                _alPour.localPosition = new Vector3(0.9f, -0.85f, 0f);
                _alPour.localScale = new Vector3(0.1f, 1.1f, 0.1f);
            }

            if (_alIngot)
            {
                // The ingot fills from 0.8 s to 1.8 s of pouring, so at 1.3 s its height is 0.18 ×
                // 0.5 = 0.09; a 5% minimum height keeps the scale from reaching zero.
                float fill = _alPhase == 3 ? 1f : _alPhase == 2 ? Mathf.Clamp01((_alT - 0.8f) / 1f) : 0f;
                _alIngot.gameObject.SetActive(fill > 0.01f);
                _alIngot.localScale = new Vector3(1.05f, 0.18f * Mathf.Max(0.05f, fill), 0.5f);
                // While filling, the ingot glows orange and the glow fades as fill approaches 1;
                // the finished colour follows the same rule as AlloysUI.
                if (_alPhase == 2 && _alIngotR)
                    Tint(_alIngotR, Hex("ff922b", 1f), Hex("ff922b", 1f) * 0.6f * (1f - fill));
                if (_alPhase == 3 && _alIngotR)
                {
                    Color c = _alMatch >= 0
                        ? Hex(MineralContent.Alloys[_alMatch].hex, 1f)
                        : Color.Lerp(Hex(AlCur.hexA, 1f), Hex(AlCur.hexB, 1f), Mathf.Clamp01(_alPct / 60f));
                    Tint(_alIngotR, c, c * 0.08f);
                }
            }

            if (_alBarA && _alBarB)
            {
                // A fixed 2.6-unit column split by share: at 20% the second metal gets 0.52 and
                // the first 2.08, with A centred at -0.56 and B stacked on top at 0.74; B hides at
                // 0%.
                float hB = 2.6f * _alPct / 100f;
                float hA = 2.6f - hB;
                _alBarA.localScale = new Vector3(0.6f, Mathf.Max(0.01f, hA), 0.5f);
                _alBarA.localPosition = new Vector3(3f, -1.6f + hA * 0.5f, 0f);
                _alBarB.localScale = new Vector3(0.6f, Mathf.Max(0.01f, hB), 0.5f);
                _alBarB.localPosition = new Vector3(3f, -1.6f + hA + hB * 0.5f, 0f);
                _alBarB.gameObject.SetActive(hB > 0.005f);
            }
        }

        /// <summary>
        /// Short status line for the badge, adding the alloy name only after a successful cast.
        /// </summary>
        string AlloysBadge()
        {
            return AlCur.a + " + " + AlCur.b + " · " + MineralContent.Num(_alPct, 2) + "%"
                + (_alPhase == 3 && _alMatch >= 0 ? " · " + MineralContent.Alloys[_alMatch].name : "");
        }

        /// <summary>
        /// Chooses one hint in order: the slider until it has been used, then the cast button while
        /// idle, then another pair after a finish, then the quiz. Melting and pouring show no hint.
        /// </summary>
        void AlloysGuide()
        {
            if (_alPhase == 0 && !_gDone.Contains("a_pct"))
            {
                Hint("a_pct", null, _alSlider ? _alSlider.transform as RectTransform : null);
                return;
            }
            if (_alPhase == 0)
            {
                Hint("a_cast*", new[] { _alCast });
                return;
            }
            if (_alPhase == 3 && !_gDone.Contains("a_pair"))
            {
                Hint("a_pair", null, FlowOf(_alPairs));
                return;
            }
            if (_alPhase == 3 && !AskGuide(_alAsk))
            {
                Hint("none", null);
                return;
            }
            Hint("none", null);
        }

        #endregion
    }
}
