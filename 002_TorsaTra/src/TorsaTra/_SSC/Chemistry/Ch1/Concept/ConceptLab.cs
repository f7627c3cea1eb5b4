/*
 * Runs an interactive alloy-making furnace experiment. It builds a 3D furnace, crucible, metal
 * chunks and mould, a control panel with metal buttons, a temperature slider and cast, empty and
 * gold buttons, and an info pane of tables. The player selects up to two metals and raises the
 * temperature. Each frame UpdateAlchemy melts the selected chunks that are at or above their
 * melting point and grows a molten pool; once every selected chunk is molten, casting animates the
 * pool into the mould and AlchemyFinish shows the result chosen by AlloyOf. The parts share
 * _alSel, _alTemp, _alCastT (negative when not casting) and _alResult (negative when nothing is
 * shown); AlchemyClear resets them and AlchemyUI redraws the buttons and tips from them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch1.Concept
{
    [ExecuteAlways, DefaultExecutionOrder(1000)]
    public partial class ConceptLab : MonoBehaviour
    {
        /// <summary>
        /// The Range attribute limits the inspector value to 0 to 9.
        /// </summary>
        [Header("Part")]
        [Tooltip("Index into ConceptContent.PartObjects"), Range(0, 9)]
        public int part = 0;

        [SerializeField] private TMP_FontAsset banglaFont;
        [SerializeField, HideInInspector] private int buildVersion;
        const int BuildVersion = 1;
        bool _upgrade;
        /// <summary>
        /// NonSerialized keeps this flag out of Unity serialization, so it is not restored from
        /// saved scene or prefab data.
        /// </summary>
        [NonSerialized] bool _built;

        Camera _cam;
        Transform _stage, _view, _sky;
        int _tab;
        bool _paused;
        float _flashT, _lift;
        int _fitFrames;
        Vector2 _lastScreen;
        Vector2 _downPos;
        bool _down;

        Topic[] _table;

        // =====================================================================
        // Experiment state
        // =====================================================================
        const float RoomTemp = 25f;

        // --- refs ---
        Transform _alRoot, _alPool, _alIngot, _alFire;
        MeshRenderer _alPoolR, _alIngotR, _alFireGlowR;
        TextMeshPro _alTitle, _alIngotLabel;
        List<Pill> _alPills;
        Slider _alSlider;
        TextMeshProUGUI _alTempText, _alMsg;
        Pill _alCastBtn, _alEmpty, _alGold;
        Ask _alAsk;
        bool _alGoldTry;

        const int AcidStart = 12;
        const float PhLow = 1.6f, PhHigh = 3.6f;
        Transform _anRoot, _anBody, _anTablet;
        MeshRenderer _anLiquid, _anTabletR;
        TextMeshPro _anTitle;
        List<Pill> _anPills;
        Pill _anGo, _anAgain;
        TextMeshProUGUI _anName, _anEq, _anState;
        Meter _anPh;
        Ask _anAsk;
        int _anKind;
        int _anAcid;
        int _anTabs;
        int _anPending;

        // =====================================================================
        // Shared
        // =====================================================================
        const int SparkCount = 220;
        Transform _sparkRoot, _confettiRoot;
        int _sparkNext;
        Material _pMat, _nMat;
        TextMeshPro _result3D;
        RectTransform _gTag;
        TextMeshProUGUI _gTagText;

        Transform _hzRoot, _hzBottle;
        MeshRenderer _hzLiquid, _hzSignR, _hzSlotR;
        TextMeshPro _hzTitle, _hzName;
        RectTransform _hzGrid;
        TextMeshProUGUI _hzMsg;
        Pill _hzNext;
        int _hzIndex, _hzWrong, _hzScore;
        bool _hzSolved;
        float _hzShake;

        const string GenFolder = "Assets/TorsaTra/_SSC/Chemistry/Ch1/Chemistry Concept/Generated";
        bool _fresh, _sceneChanged;
        int _layer = -1;
        MaterialPropertyBlock _mpb;
        Mesh _starMesh;
        Color32[] _starCols;
        float[] _starPhase, _starSpeed, _starBase;
        const int MangoDays = 8;
        Transform _mgRoot, _mgFruit, _mgLeaf, _mgGasRoot;
        MeshRenderer _mgSkin, _mgBlush;
        TextMeshPro _mgTitle;
        Stepper _mgStep;
        SwitchRow _mgAuto, _mgEth;
        Meter[] _mgMeters;
        Ask _mgAsk;
        float _mgDay, _mgGasT;
        bool _mgRun, _mgEthOn;
        Transform _rsRoot, _rsRod, _rsCrystalRoot, _rsFrost;
        MeshRenderer _rsFrostR;
        BeakerKit _rsBeaker;
        ThermoKit _rsThermo;
        TextMeshPro _rsTitle, _rsScale;
        TextMeshProUGUI _rsBody, _rsMsg;
        RectTransform _rsGuessBox, _rsKitBox, _rsAddBox;
        List<Pill> _rsGuess, _rsKit;
        Pill _rsNext, _rsAdd, _rsRestart;
        Ask _rsAsk;
        List<List<TextMeshProUGUI>> _rsTable;
        int _rsStep, _rsAdds;
        Transform _sfRoot;
        Transform _sfFigure;
        MeshRenderer _sfRing;
        TextMeshPro _sfTitle;
        Meter _sfMeter;
        Ask _sfAsk;
        bool _sfReady;

        const string StageName = "Concept Stage";
        const string UiName = "Concept UI";
        const string SkyName = "Concept Sky";
        const string SutomFontPath = "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";
        RectTransform _uiRoot, _mid;
        ScrollRect _sideScroll, _inputScroll;
        TextMeshProUGUI _badge, _flash, _tip, _hint;
        RectTransform _titleBlock;
        TextMeshProUGUI _titleLine, _resultLine, _tagLine;

        /// <summary>
        /// The profile runs from the base centre out and up the outer wall to the rim at height
        /// 0.97, then back down the inner wall to an inner floor at 0.08, so the floor of the cup
        /// sits above the outer base.
        /// </summary>
        Mesh CrucibleMesh => Persist("mesh_alchemy_crucible", () => Lathe("Crucible", new[]
        {
            new Vector2(0f, 0f), new Vector2(0.32f, 0f), new Vector2(0.46f, 0.30f),
            new Vector2(0.52f, 0.9f), new Vector2(0.56f, 0.95f), new Vector2(0.50f, 0.97f),
            new Vector2(0.44f, 0.36f), new Vector2(0.28f, 0.08f), new Vector2(0f, 0.08f),
        }, 48));

        // --- upgrade reset (refs after Build) ---
        void ClearAlchemyRefs()
        {
            // The coal, flame and chunk lists are cleared rather than nulled because
            // BuildAlchemyStage appends to them; without Clear a rebuild would keep stale entries
            // alongside the new ones.
            _alRoot = _alPool = _alIngot = _alFire = null;
            _alPoolR = _alIngotR = _alFireGlowR = null;
            _alCoals.Clear(); _alFlames.Clear(); _alChunks.Clear();
            _alTitle = _alIngotLabel = null; _alPills = null; _alSlider = null;
            _alTempText = _alMsg = null; _alCastBtn = _alEmpty = _alGold = null; _alAsk = null;
        }

        // =====================================================================
        // Stage builders
        // =====================================================================

        void BuildAlchemyStage()
        {
            _alRoot = Node("Furnace Model", _view, true).transform;

            var furnace = Node("Furnace", _alRoot, false).transform;
            furnace.localPosition = new Vector3(0f, -1.6f, 0f);
            Box(furnace, "Brick Body", new Vector3(0, 0, 0), new Vector3(2.8f, 1.6f, 1.8f), Hex("7a3b2e"));
            Box(furnace, "Brick Rim", new Vector3(0, 0.85f, 0), new Vector3(3f, 0.16f, 2f), Hex("5c2b22"));
            Box(furnace, "Fire Door", new Vector3(0, -0.2f, -0.91f), new Vector3(1.1f, 0.7f, 0.04f),
                Hex("1a0d08"), Hex("ff6b00") * 0.6f);
            // The nine coals form a 3 by 3 grid: i % 3 picks the column at x = -0.9, 0 or 0.9,
            // with up to ±0.15 of random jitter, and i / 3 picks the row at z = -0.5, 0 or 0.5.
            // For example, i = 5 lands near x 0.9, z 0.
            for (int i = 0; i < 9; i++)
            {
                var p = new Vector3(-0.9f + (i % 3) * 0.9f + UnityEngine.Random.Range(-0.15f, 0.15f),
                                    1.0f, -0.5f + (i / 3) * 0.5f);
                _alCoals.Add(Orb(furnace, "Coal " + (i + 1), p, 0.2f, Hex("2b2b2b"), Color.black));
            }
            _alFire = Node("Fire", furnace, false).transform;
            // The three flames sit at x = -0.6, 0 and 0.6. UpdateAlchemy overwrites their scale,
            // height and colour every frame from the heat level.
            for (int i = 0; i < 3; i++)
            {
                var f = Part3D(_alFire, "Flame " + (i + 1), ConeMesh,
                    Unlit("alchemy_flame", Color.white, true), new Vector3(-0.6f + i * 0.6f, 1.35f, 0f),
                    new Vector3(0.35f, 0.7f, 0.35f), Hex("ff922b", 0.8f));
                _alFlames.Add(f);
            }
            var glow = Glow(_alFire, Hex("ff6b00", 0.9f), 3.2f, "Fire Glow");
            glow.localPosition = new Vector3(0, 1.3f, 0);
            _alFireGlowR = glow.GetComponent<MeshRenderer>();

            // crucible + molten pool
            Part3D(_alRoot, "Crucible", CrucibleMesh, Lit("alchemy_crucible", Color.white, 0.4f, 0.2f, Color.black),
                new Vector3(0f, -0.45f, 0f), new Vector3(1.8f, 1.5f, 1.8f), Hex("495057"));
            // The pool starts with the first metal's colour and stays hidden. UpdateAlchemy shows
            // it only once the melted amount passes 0.02.
            _alPoolR = Part3D(_alRoot, "Molten Pool", CylMesh, Lit("alchemy_pool", Color.white, 0.95f, 0.9f, Color.black),
                new Vector3(0f, 0.25f, 0f), new Vector3(1.5f, 0.08f, 1.5f), MetalCol[0]);
            _alPool = _alPoolR.transform;
            _alPool.gameObject.SetActive(false);

            // metal chunks laid out beside the crucible before being picked
            for (int i = 0; i < ConceptContent.Metals.Length; i++)
            {
                // The chunks stack down the left side, 1.05 apart from y = 1.6, so i = 2 sits at y
                // = -0.5. This position is stored as shelf, and AlchemyClear and UpdateAlchemy
                // return unselected chunks to it.
                var pos = new Vector3(-3.2f, 1.6f - i * 1.05f, 0f);
                var cube = Box(_alRoot, ConceptContent.Metals[i] + " Chunk", pos, new Vector3(0.62f, 0.38f, 0.42f), MetalCol[i]);
                // The label is parented to the chunk's parent, not the chunk, so it does not
                // shrink as the chunk melts. UpdateAlchemy keeps it 0.75 to the left of the shelf
                // position and hides it while the chunk is selected.
                var lab = Label(cube.transform.parent, ConceptContent.Metals[i], Hex("dbe4ff"), 2.2f, ConceptContent.Metals[i] + " Label");
                _alChunks.Add(new Chunk { t = cube.transform, r = cube, label = lab, shelf = pos });
            }

            // mould + ingot
            Box(_alRoot, "Mould", new Vector3(3.1f, -1.05f, 0f), new Vector3(1.5f, 0.3f, 0.9f), Hex("343a40"));
            // The ingot stays hidden until AlchemyFinish shows and tints it.
            _alIngotR = Box(_alRoot, "Ingot", new Vector3(3.1f, -0.72f, 0f), new Vector3(1.2f, 0.42f, 0.6f), MetalCol[0]);
            _alIngot = _alIngotR.transform;
            _alIngot.gameObject.SetActive(false);
            _alIngotLabel = Label(_alRoot, "", CLeaf, 2.4f, "Ingot Label");
            _alIngotLabel.transform.localPosition = new Vector3(3.1f, -0.05f, 0f);

            _alTitle = Label(_alRoot, "", CLabel, 3.4f, "Name Label");
            _alTitle.transform.localPosition = new Vector3(0f, 3.0f, 0f);
            _result3D = ResultLabel(_alRoot, 2.5f, 9f);
        }

        void BuildAlchemyControls(Transform content)
        {
            var pane = VBox(content, 10f, "Alchemy Panel");
            Section(pane, "দুটি ধাতু বাছুন");
            // Button indices match the indices of ConceptContent.Metals and _alChunks, so
            // AlchemyPick receives a chunk index directly.
            _alPills = PillFlow(pane, "Metal Buttons", ConceptContent.Metals.Length, 1, 16f, AlchemyPick);
            for (int i = 0; i < _alPills.Count; i++)
                SetPillText(_alPills[i], ConceptContent.Metals[i] + " · " + ConceptContent.MetalName[i]);

            Section(pane, "চুল্লির তাপমাত্রা");
            // The slider range from RoomTemp to 1200 matches the range UpdateAlchemy uses to turn
            // the temperature into a 0 to 1 heat level.
            _alTempText = SliderRow(pane, "আগুন বাড়ান", out _alSlider, RoomTemp, 1200f, Hex("ff922b"),
                v => { _alTemp = v; Done("l_heat"); AlchemyUI(); });

            var row = HBox(pane, 8f, TextAnchor.MiddleLeft, "Alchemy Actions");
            _alCastBtn = MakePill(row, "ছাঁচে ঢালুন", 0, AlchemyCast, 17f);
            // Emptying passes false, so the furnace keeps its current temperature.
            _alEmpty = MakePill(row, "খালি করুন", 1, () => AlchemyClear(false), 16f);
            _alGold = MakePill(pane, "সীসাকে সোনা বানানোর চেষ্টা", 2, AlchemyGold, 16f);

            NoteCard(pane, out _alMsg);
            _alAsk = MakeAsk(pane, "Alchemy Ask", ConceptContent.LQuiz, null);
            Pause(pane);
            _ctrlRoots[Part] = pane.gameObject;
        }

        void BuildAlchemyInfo(Transform content)
        {
            var panel = VBox(content, 12f, "Alchemy Info");
            InfoHeader(panel, "রসায়নের ইতিহাস", ConceptContent.PartTags[2], "আলকেমি থেকে আধুনিক রসায়ন");
            var secIntro = InfoBlock(panel, "Intro");
            InfoText(secIntro,
                "প্রাচীনকালে <b>আলকেমিস্টরা</b> সাধারণ ধাতুকে সোনায় রূপান্তরের চেষ্টা করতেন। " +
                "আরবি <b>আল-কিমিয়া</b> থেকে এসেছে আলকেমি, সেখান থেকে <b>কেমিস্ট্রি</b>। " +
                "সোনা তৈরি না হলেও তাঁদের পরীক্ষা থেকে পাতন, কেলাসন, ঊর্ধ্বপাতনের মতো পদ্ধতি এসেছে। " +
                "দুটি ধাতু গলিয়ে মেশালে তৈরি হয় <b>সংকর ধাতু</b>।",
                18f, CInk, "Body");
            Table(panel, "Alloy Table", "সংকর ধাতু", ConceptContent.LHead, ConceptContent.LRows, 1f);
            // Each row reads MetalName, Metals and MetalMelt at the same index, so all three
            // arrays need at least ConceptContent.Metals.Length entries.
            var melt = new string[ConceptContent.Metals.Length][];
            for (int i = 0; i < melt.Length; i++)
                melt[i] = new[] { ConceptContent.MetalName[i], ConceptContent.Metals[i], ConceptContent.Bn(ConceptContent.MetalMelt[i]) + "°C" };
            Table(panel, "Melting Table", "ধাতুর গলনাংক",
                new[] { "ধাতু", "প্রতীক", "গলনাংক" }, melt, 1.4f);
            PointCards(panel, ConceptContent.LPoints);
            ExampleCards(panel, ConceptContent.LExamples);
            _panes[Part] = panel.gameObject;
        }

        // =====================================================================
        // Experiment logic
        // =====================================================================

        void ResetAlchemy() { AskReset(_alAsk); AlchemyClear(true); }

        /// <summary>
        /// When cold is true, the temperature also returns to RoomTemp. Otherwise only the
        /// selection, the result and the chunks are reset, and the furnace stays hot.
        /// </summary>
        void AlchemyClear(bool cold)
        {
            _alSel.Clear();
            _alResult = -1;
            _alCastT = -1f;
            _alGoldTry = false;
            if (cold)
            {
                _alTemp = RoomTemp;
                // SetValueWithoutNotify avoids firing the slider callback, which would record a
                // heat step and redraw the UI in the middle of a reset.
                if (_alSlider) _alSlider.SetValueWithoutNotify(RoomTemp);
            }
            foreach (var ch in _alChunks)
            {
                ch.melt = 0f;
                ch.t.gameObject.SetActive(true);
                ch.t.localPosition = ch.shelf;
                ch.t.localScale = new Vector3(0.62f, 0.38f, 0.42f);
            }
            if (_alIngot) _alIngot.gameObject.SetActive(false);
            SetLabel(_alIngotLabel, "", CLeaf);
            if (_alPool) _alPool.gameObject.SetActive(false);
            Note(_alMsg, "", 0);
            AlchemyUI();
        }

        /// <summary>
        /// Picks are ignored during a cast. If a result is on display, the scene is cleared first,
        /// keeping the temperature, so the new pick starts a fresh batch.
        /// </summary>
        void AlchemyPick(int i)
        {
            if (_alCastT >= 0f) return;
            if (_alResult >= 0) AlchemyClear(false);
            Done("l_pick");
            _alGoldTry = false;
            // Clicking a selected metal removes it unless it has started melting. Clicking an
            // unselected metal adds it only while fewer than two are selected.
            if (_alSel.Contains(i))
            {
                if (_alChunks[i].melt > 0.01f) return; // can't take out a molten metal
                _alSel.Remove(i);
            }
            else
            {
                if (_alSel.Count >= 2) return;
                _alSel.Add(i);
            }
            AlchemyUI();
        }

        /// <summary>
        /// The scene is cleared and only index 3 is selected, so AlloyOf returns 13. The _alGoldTry
        /// flag then makes AlchemyFinish show the failed-transmutation message instead of the
        /// single-metal one.
        /// </summary>
        void AlchemyGold()
        {
            AlchemyClear(false);
            _alGoldTry = true;
            _alSel.Add(3);
            Done("l_gold");
            Note(_alMsg, "আলকেমিস্টরা বিশ্বাস করতেন <b>পরশপাথর</b> দিয়ে সীসা সোনা হবে। " +
                         "চুল্লি গরম করে দেখুন সীসার কী হয়।", 0);
            AlchemyUI();
        }

        /// <summary>
        /// An empty selection returns false. Otherwise every selected chunk must reach melt 0.99,
        /// so one half-melted chunk keeps casting unavailable.
        /// </summary>
        bool AlchemyMolten()
        {
            if (_alSel.Count == 0) return false;
            foreach (int i in _alSel) if (_alChunks[i].melt < 0.99f) return false;
            return true;
        }

        /// <summary>
        /// One metal gives 10 plus its index, so metal 2 alone returns 12. Pairs are checked
        /// regardless of order, and any other pair falls through to 3. Codes below 4 index
        /// AlloyCol, AlloyName and AlloyNote; codes of 10 or more index the metal arrays after
        /// subtracting 10.
        /// </summary>
        static int AlloyOf(List<int> sel)
        {
            bool Has(int m) => sel.Contains(m);
            if (sel.Count == 1) return 10 + sel[0];
            if (Has(0) && Has(1)) return 0;     // ব্রোঞ্জ
            if (Has(0) && Has(2)) return 1;     // পিতল
            if (Has(1) && Has(3)) return 2;     // সিন্ডার সমাধান
            return 3;                           // অদ্ভুত — সাধারণ ধাতু
        }

        void AlchemyCast()
        {
            // Casting needs every selected metal molten and no cast already running. Setting
            // _alCastT to 0 is what makes UpdateAlchemy start advancing the fly-over.
            if (!AlchemyMolten() || _alCastT >= 0f) return;
            Done("l_cast");
            _alCastT = 0f;
            AlchemyUI();
        }

        void AlchemyFinish()
        {
            int a = AlloyOf(_alSel);
            _alResult = a;
            // Setting _alCastT back below zero ends the fly-over. The pool logic in UpdateAlchemy
            // stays off while a result is shown.
            _alCastT = -1f;
            if (_alPool) _alPool.gameObject.SetActive(false);
            if (_alIngot)
            {
                _alIngot.gameObject.SetActive(true);
                // Single-metal codes map back to that metal's colour and alloy codes to AlloyCol.
                // The emission is 5% of the base colour, for a faint glow.
                Color col = a >= 10 ? (a == 13 ? MetalCol[3] : MetalCol[a - 10]) : AlloyCol[a];
                Tint(_alIngotR, col, col * 0.05f);
            }
            // The gold flag is checked before the code, because a gold attempt also yields 13 and
            // would otherwise get the plain single-metal message.
            if (_alGoldTry)
            {
                SetLabel(_alIngotLabel, "সীসা (Pb)", Hex("ff8a80"));
                Note(_alMsg, "<b>সোনা হয়নি!</b> সীসা গলে আবার সীসাই হলো। সীসা ও সোনা দুটিই মৌল; গলানো " +
                             "বা মেশানোয় এক মৌল অন্য মৌলে বদলায় না। আলকেমিস্টদের এই ব্যর্থতা থেকেই পরীক্ষানির্ভর " +
                             "রসায়ন শুরু।", 2);
                ShowFlash("সোনা হয়নি!", "রাসায়নিক বিক্রিয়ায় মৌল বদলায় না");
            }
            else if (a >= 10)
            {
                SetLabel(_alIngotLabel, ConceptContent.MetalName[a - 10], CLeaf);
                Note(_alMsg, "একটিমাত্র ধাতু গলিয়ে ঢাললে সেই ধাতুই থাকে। সংকর বানাতে দুটি ধাতু বাছুন।", 0);
            }
            else
            {
                SetLabel(_alIngotLabel, AlloyName[a], CLeaf);
                // Code 3 uses note style 0 and real alloys use style 1. Only code 0 adds the flash
                // and celebration.
                Note(_alMsg, AlloyNote[a], a == 3 ? 0 : 1);
                if (a == 0)
                {
                    ShowFlash("ব্রোঞ্জ তৈরি!", "কপার + টিন");
                    Celebrate(new Vector3(3.1f, -0.7f, 0));
                }
            }
            // The burst always plays at the mould position, whatever the result.
            Burst(new Vector3(3.1f, -0.7f, 0), Hex("ffd43b"), 30, 2.4f, 0.25f, 0.8f);
            AlchemyUI();
        }

        void AlchemyUI()
        {
            if (_alPills != null)
                for (int i = 0; i < _alPills.Count; i++)
                {
                    SetPillOn(_alPills[i], _alSel.Contains(i));
                    // A pill is disabled during a cast, or when two metals are already selected
                    // and this one is not. Selected metals stay clickable so they can be removed.
                    SetPillDisabled(_alPills[i], _alCastT >= 0f || (!_alSel.Contains(i) && _alSel.Count >= 2));
                }
            SetText(_alTempText, ConceptContent.Bn(Mathf.RoundToInt(_alTemp)) + "°C");
            SetPillDisabled(_alCastBtn, !AlchemyMolten() || _alCastT >= 0f || _alResult >= 0);

            var names = new List<string>();
            foreach (int i in _alSel) names.Add(ConceptContent.Metals[i]);
            // need is the highest melting point among the selected metals. For example, selecting
            // metals that melt at 1000 and 300 gives need = 1000, and the tip asks for that
            // temperature.
            int need = 0;
            foreach (int i in _alSel) need = Mathf.Max(need, ConceptContent.MetalMelt[i]);
            SetLabel(_alTitle, "চুল্লি " + ConceptContent.Bn(Mathf.RoundToInt(_alTemp)) + "°C" +
                               (names.Count > 0 ? " · " + string.Join(" + ", names) : ""), CLabel);

            // Tips are checked in order: nothing selected, then too cold for the hardest-to-melt
            // metal, then ready to cast. Once a result is shown, the tip is empty.
            string tip;
            if (_alSel.Count == 0) tip = "বাঁ পাশ থেকে দুটি ধাতু বাছুন। ধাতুগুলো ক্রুসিবলে চলে যাবে।";
            else if (_alTemp < need) tip = "সব ধাতু গলাতে অন্তত <b>" + ConceptContent.Bn(need) + "°C</b> লাগবে। তাপমাত্রা বাড়ান।";
            else if (AlchemyMolten() && _alResult < 0) tip = "সব ধাতু গলে মিশে গেছে। এবার <b>ছাঁচে ঢালুন</b>।";
            else tip = "";
            ShowTip(tip);
            UpdateBadge();
        }

        void UpdateAlchemy(float dt, float raw)
        {
            float t = Time.time;
            // The temperature becomes a 0 to 1 heat level. For example, 612.5°C gives (612.5 − 25)
            // / 1175 = 0.5.
            float heat = Mathf.InverseLerp(RoomTemp, 1200f, _alTemp);

            // furnace
            foreach (var c in _alCoals)
                Tint(c, Color.Lerp(Hex("2b2b2b"), Hex("ff6b00"), heat), Hex("ff6b00") * (heat * (1.2f + 0.3f * Mathf.Sin(t * 7f + c.transform.localPosition.x * 5f))));
            for (int i = 0; i < _alFlames.Count; i++)
            {
                var f = _alFlames[i];
                // Flames appear once heat passes 0.03, about 60°C.
                bool on = heat > 0.03f;
                f.gameObject.SetActive(on);
                if (on)
                {
                    // Height grows from 0.3 to 1.4 with heat and flickers by ±12%. The y position
                    // adds half the height so the flame base stays near 1.05.
                    float h = (0.3f + 1.1f * heat) * (1f + 0.12f * Mathf.Sin(t * (17f + i * 5f)));
                    f.transform.localScale = new Vector3(0.35f + 0.15f * heat, h, 0.35f + 0.15f * heat);
                    f.transform.localPosition = new Vector3(-0.6f + i * 0.6f, 1.05f + h * 0.5f, 0);
                    TintColor(f, Color.Lerp(Hex("ff922b", 0.7f), Hex("fff3bf", 0.85f), heat));
                }
            }
            if (_alFireGlowR) TintColor(_alFireGlowR, new Color(1f, 0.45f, 0.05f, 0.25f + 0.6f * heat));

            // chunks
            int inPot = 0;
            for (int i = 0; i < _alChunks.Count; i++)
            {
                var c = _alChunks[i];
                bool sel = _alSel.Contains(i);
                // inPot counts only selected chunks, in index order, so the first selected chunk
                // goes to x = -0.3 and the second to x = 0.3 inside the crucible.
                var target = sel ? new Vector3(-0.3f + 0.6f * inPot++, 1.12f, 0f) : c.shelf;
                // Melting advances at 0.6 per second, about 1.7 s to melt fully, and only while dt
                // is positive. Lowering the temperature stops further melting but never reduces
                // melt.
                if (sel && _alTemp >= ConceptContent.MetalMelt[i] && dt > 0f)
                    c.melt = Mathf.Min(1f, c.melt + dt * 0.6f);
                // The slide uses raw rather than dt, so chunks keep moving toward their target
                // even when dt is zero.
                c.t.localPosition = Vector3.Lerp(c.t.localPosition, target, raw * 4f);
                float g = 1f - c.melt;
                // As melt rises, the chunk flattens to at least 2% of its height and shrinks
                // overall to 60%. It is hidden from melt 0.995.
                c.t.localScale = new Vector3(0.62f, 0.38f * Mathf.Max(0.02f, g), 0.42f) * (0.6f + 0.4f * g);
                c.t.gameObject.SetActive(c.melt < 0.995f);
                Tint(c.r, Color.Lerp(MetalCol[i], Hex("ffa94d"), c.melt * 0.6f), Hex("ff6b00") * c.melt);
                if (c.label)
                {
                    c.label.gameObject.SetActive(!sel);
                    c.label.transform.localPosition = c.shelf + new Vector3(-0.75f, 0, 0);
                }
            }

            // pool
            float amount = 0f; Color mixC = Color.black;
            // amount adds up the melt fractions, and mixC is the melt-weighted colour sum. Two
            // fully melted metals give amount = 2.
            foreach (int i in _alSel)
            {
                amount += _alChunks[i].melt;
                mixC += MetalCol[i] * _alChunks[i].melt;
            }
            // The pool is sized here only before a cast and while no result is shown. During a
            // cast, the fly-over below controls it.
            if (_alPool && _alCastT < 0f && _alResult < 0)
            {
                bool show = amount > 0.02f;
                _alPool.gameObject.SetActive(show);
                if (show)
                {
                    // Two fully molten metals, outside a gold attempt, show the final alloy
                    // colour. Otherwise the colour is the weighted average; with one chunk half
                    // melted, that is simply its own colour.
                    Color res = _alSel.Count == 2 && AlchemyMolten() && !_alGoldTry ? AlloyCol[AlloyOf(_alSel)]
                              : mixC / Mathf.Max(0.01f, amount);
                    // With amount = 2, the pool is 0.21 thick and sits at y = 0.94, so it rises as
                    // more metal melts.
                    _alPool.localScale = new Vector3(1.55f, 0.05f + 0.08f * amount, 1.55f);
                    _alPool.localPosition = new Vector3(0f, 0.7f + 0.12f * amount, 0f);
                    Tint(_alPoolR, Color.Lerp(res, Hex("ffd8a8"), 0.35f + 0.1f * Mathf.Sin(t * 3f)), Hex("ff922b") * 1.1f);
                }
            }
            // casting flies the pool into the mould
            if (_alCastT >= 0f && dt > 0f)
            {
                _alCastT += dt;
                // The pool reaches the mould at 1.2 s. Finishing after 1.25 s lets at least one
                // frame show it fully in place.
                float k = Mathf.Clamp01(_alCastT / 1.2f);
                if (_alPool)
                {
                    _alPool.localPosition = Vector3.Lerp(new Vector3(0, 0.9f, 0), new Vector3(3.1f, -0.8f, 0), k);
                    _alPool.localScale = Vector3.Lerp(new Vector3(1.55f, 0.2f, 1.55f), new Vector3(1.1f, 0.3f, 0.55f), k);
                }
                if (_alCastT > 1.25f) AlchemyFinish();
            }

            // sparks off molten metal
            foreach (int i in _alSel)
            {
                // Sparks fire only while a chunk is partly melted, with a per-frame chance of raw
                // × 6 for each selected chunk.
                if (_alChunks[i].melt > 0f && _alChunks[i].melt < 1f && UnityEngine.Random.value < raw * 6f)
                    Spawn(new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), 1.1f, 0), Vector3.up * 1.2f,
                          Hex("ffa94d"), 0.12f, 0.7f, 0.96f);
            }

            // The UI is redrawn when the temperature has moved more than 1°C since the last
            // redraw. The early return skips the check below, because AlchemyUI has just synced
            // the cast button.
            if (_alPills != null && Mathf.Abs(_alTemp - _alLastUiTemp) > 1f)
            {
                _alLastUiTemp = _alTemp;
                AlchemyUI();
                return;
            }
            // Otherwise a redraw happens only when the cast button's state disagrees with the
            // castable state, such as on the frame the last chunk reaches 0.99 melt.
            if (_alCastBtn != null && _alCastBtn.button.interactable != (AlchemyMolten() && _alCastT < 0f && _alResult < 0))
                AlchemyUI();
        }

        /// <summary>
        /// The alloy name is added only for codes 0 to 3. Single-metal results (10 and up) show
        /// just the temperature.
        /// </summary>
        string AlchemyBadge()
        {
            return "চুল্লি · " + ConceptContent.Bn(Mathf.RoundToInt(_alTemp)) + "°C" +
                   (_alResult >= 0 && _alResult < 4 ? " · " + AlloyName[_alResult] : "");
        }
    }
}
