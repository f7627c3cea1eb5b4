/*
 * Runs in both edit and play mode and holds the references and state for several lab stages, while
 * this code builds and runs the potted-soil stage and some shared lab props. The soil stage is
 * built in three pieces: a 3D model, a control panel and an info pane. ResetAgri or AgriRestart
 * then seeds its state, the add buttons change the target pH and nitrogen, and AgriUI refreshes
 * the text and pills. Each frame, UpdateAgri eases the displayed pH and animates the plant,
 * leaves, soil and falling grains, and AgriGuide picks hints from the same state. The shared
 * helpers build test tubes, a rack, bubble pools that StepBubbles animates, and ball-and-stick
 * molecules from atom and bond lists.
 */
using System;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch12.Life {
    [ExecuteAlways]
    [DefaultExecutionOrder(1000)]
    public partial class LifeLab : MonoBehaviour {

        Transform _agRoot, _agPlant, _agStem, _agScoop;
        MeshRenderer _agSoil;
        TextMeshPro _agTitle;
        /// <summary>
        /// _agSoils holds two soil pills; _agAdds holds three add pills in the order AgriAdd's
        /// switch uses.
        /// </summary>
        List<Pill> _agSoils, _agAdds;
        Meter _agPh, _agN, _agHealth;
        TextMeshProUGUI _agRead, _agMsg;
        Ask _agAsk;
        /// <summary>
        /// Indexes LifeContent.ASoil and ASoilPh and picks which soil pill is lit.
        /// </summary>
        int _agSoilSel;
        /// <summary>
        /// _agPhV is the target pH the buttons change, and _agPhShown trails it so the meter and
        /// soil tint ease instead of jumping. _agGrow runs from 0 to 1 and scales the plant height.
        /// </summary>
        float _agPhV, _agPhShown, _agNV, _agGrow;
        /// <summary>
        /// Latches on the first healthy state, so the celebration fires once per restart.
        /// </summary>
        bool _agWon;

        bool _autoOk;
        Vector3 _autoC, _autoCT;
        Vector2 _autoE, _autoET;

        Transform _blRoot, _blPour;
        TextMeshPro _blTitle;
        List<Pill> _blPick;
        Pill _blGo;
        TextMeshProUGUI _blRead, _blMsg;
        Ask _blAsk;
        int _blSel;

        const int ClSoap = 18;
        Transform _clRoot, _clOil, _clCloth, _clFoam;
        MeshRenderer _clOilR;
        TextMeshPro _clTitle;
        List<Pill> _clAgent, _clWater;
        Pill _clAdd, _clRub;
        Meter _clLather, _clClean;
        TextMeshProUGUI _clMsg;
        Ask _clAsk;
        int _clA, _clW, _clPhase;
        float _clT;

        const int SparkCount = 220;
        Transform _sparkRoot, _confettiRoot;
        int _sparkNext;
        Material _pMat, _nMat;
        TextMeshPro _result3D;
        RectTransform _gTag;
        TextMeshProUGUI _gTagText;

        const string GenFolder = "Assets/TorsaTra/_SSC/Chemistry/Ch12/Chemistry in Our Lives/Generated";
        bool _fresh;
        bool _sceneChanged;
        int _layer;
        MaterialPropertyBlock _mpb;
        Mesh _starMesh;
        Color32[] _starCols;
        float[] _starPhase, _starSpeed, _starBase;

        Transform _bkRoot, _bkSalt, _bkCake, _bkSea, _bkSun, _bkHeap, _bkDoor;
        MeshRenderer _bkOvenGlow;
        TextMeshPro _bkTitle;
        List<Pill> _bkModes;
        Slider _bkDays;
        TextMeshProUGUI _bkDayT, _bkRead, _bkMsg;
        RectTransform _bkSaltBox;
        Pill _bkHarvest, _bkOven;
        Ask _bkAsk;
        int _bkMode;
        float _bkDay;
        bool _bkCollected;

        Transform _fpRoot, _fpJars, _fpShelf;
        TextMeshPro _fpTitle, _fpDayL;
        List<Pill> _fpModes, _fpPick, _fpYesNo;
        Slider _fpDays;
        TextMeshProUGUI _fpDayT, _fpMsg, _fpCount;
        RectTransform _fpJarBox, _fpSortBox, _fpDecide;
        Ask _fpAsk;
        int _fpMode, _fpSel;
        float _fpDay;
        bool _fpRotShown;

        Transform _spRoot, _spMix, _spLayer, _spRod, _spCake, _spBowl;
        MeshRenderer _spMixR, _spLayerR, _spPh;
        BurnerKit _spBurner;
        List<Bubble> _spSteam;
        TextMeshPro _spTitle;
        Pill _spNext, _spTest;
        TextMeshProUGUI _spRead, _spMsg;
        Ask _spAsk;
        int _spStep;
        float _spT;

        RectTransform _uiRoot, _mid;
        ScrollRect _sideScroll, _inputScroll;
        TextMeshProUGUI _badge, _flash, _tip, _hint;
        RectTransform _titleBlock;
        TextMeshProUGUI _titleLine, _resultLine, _tagLine;

        const string StageName = "Life Stage";
        const string UiName = "Life UI";
        const string SkyName = "Life Sky";
        const string SutomFontPath = "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";

        [Header("Part")]
        [Tooltip("Index into LifeContent.PartObjects")]
        [Range(0, 9)]
        public int part;
        [SerializeField] TMP_FontAsset banglaFont;
        [SerializeField, HideInInspector] int buildVersion;
        const int BuildVersion = 1;
        bool _upgrade;
        /// <summary>
        /// Unity does not save this field with the scene.
        /// </summary>
        [NonSerialized] bool _built;

        Camera _cam;
        Transform _stage, _view, _sky;
        int _tab;
        bool _paused;
        float _flashT;
        float _lift;
        int _fitFrames;
        Vector2 _lastScreen;
        Vector2 _downPos;
        bool _down;
        Topic[] _table;

        // --- agriculture --------------------------------------------------------

        bool AgHealthy => _agPhV >= 6f && _agPhV <= 7.5f && _agNV >= 0.7f;

        /// <summary>
        /// Drops every reference into the stage's objects and UI, so the null checks in UpdateAgri
        /// and AgriUI skip that work. The leaf and grain lists are emptied, not replaced.
        /// </summary>
        void ClearAgriRefs() {
            _agRoot = _agPlant = _agStem = _agScoop = null;
            _agLeaves.Clear();
            _agGrains.Clear();
            _agSoil = null;
            _agTitle = null;
            _agSoils = _agAdds = null;
            _agPh = _agN = _agHealth = null;
            _agRead = _agMsg = null;
            _agAsk = null;
        }

        /// <summary>
        /// Builds the pot model under _view: a bench, the pot and rim, a thin soil disc whose tint
        /// tracks pH, and a Plant node placed at the soil surface whose scale grows the stem and
        /// leaves.
        /// </summary>
        void BuildAgriStage() {
            _agRoot = Node("Agri Model", _view, true).transform;
            BenchTop(_agRoot, new Vector3(0, -1.7f, 0), new Vector3(7.4f, 0.16f, 2.2f));
            Cyl(_agRoot, "Pot", new Vector3(0, -1.15f, 0), 1.5f, 0.95f, Hex("c0603a"), default);
            Cyl(_agRoot, "Pot Rim", new Vector3(0, -0.68f, 0), 1.62f, 0.12f, Hex("a84f2c"), default);
            _agSoil = Cyl(_agRoot, "Soil", new Vector3(0, -0.66f, 0), 1.42f, 0.06f, Hex("6b4423"), default);
            _agPlant = Node("Plant", _agRoot, true).transform;
            _agPlant.localPosition = new Vector3(0, -0.64f, 0);
            _agStem = Cyl(_agPlant, "Stem", new Vector3(0, 0.6f, 0), 0.08f, 1.2f, Hex("5c940d"), default).transform;
            // Six leaves alternate right and left, rising from y 0.35 to 1.2 in steps of 0.17,
            // each tilted 25 degrees toward its own side.
            for (int i = 0; i < 6; i++) {
                float side = i % 2 == 0 ? 1f : -1f;
                float y = 0.35f + i * 0.17f;
                var leaf = Part3D(_agPlant, "Leaf " + (i + 1), SphereMesh, SolidMat, new Vector3(side * 0.28f, y, 0), new Vector3(0.5f, 0.12f, 0.24f), Hex("82c91e"), default);
                leaf.transform.localRotation = Quaternion.Euler(0, 0, side * 25f);
                _agLeaves.Add(leaf);
            }
            // The grain node starts inactive; UpdateAgri shows it only during the fall that
            // follows an add.
            _agScoop = Node("Grains", _agRoot, false).transform;
            for (int i = 0; i < 24; i++)
                _agGrains.Add(Orb(_agScoop, "Grain " + (i + 1), Vector3.zero, 0.05f, Hex("f8f9fa"), default).transform);
            _agTitle = Label(_agRoot, "", CLabel, 3.4f, "Name Label", false);
            _agTitle.transform.localPosition = new Vector3(0, 2.1f, 0);
            // Assigns the shared _result3D field to a label under this stage's root.
            _result3D = ResultLabel(_agRoot, 1.7f, 9f);
        }

        void BuildAgriControls(Transform content) {
            var p = VBox(content, 10, "Agri Panel");
            Section(p, "মাটি");
            // Picking a soil marks the guide step, then restarts with that soil's starting pH and
            // discards any earlier additions.
            _agSoils = PillFlow(p, "Soil Buttons", 2, 1, 16, i => { Done("a_soil"); _agSoilSel = i; AgriRestart(); });
            for (int k = 0; k < 2; k++) SetPillText(_agSoils[k], LifeContent.ASoil[k]);
            Section(p, "মাটিতে যোগ করুন");
            // Pill index i goes straight to AgriAdd: 0 raises pH, 1 lowers pH and adds some
            // nitrogen, 2 adds nitrogen only.
            _agAdds = PillFlow(p, "Add Buttons", 3, 1, 15, AgriAdd);
            for (int k = 0; k < 3; k++) SetPillText(_agAdds[k], LifeContent.AAdd[k]);
            var meters = Card(p, "Meters", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 8);
            _agPh = MakeMeter(meters, "মাটির pH", Hex("ffd43b"));
            _agN = MakeMeter(meters, "নাইট্রোজেন", Hex("74c0fc"));
            _agHealth = MakeMeter(meters, "গাছের স্বাস্থ্য", Hex("69db7c"));
            var pr = Card(p, "Reading", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 6);
            SectionHeader(pr, "বিক্রিয়া", "");
            _agRead = InfoText(pr, "", 16, CInk, "Values");
            NoteCard(p, out _agMsg);
            _agAsk = MakeAsk(p, "Agri Ask", LifeContent.AQuiz, null);
            Pause(p);
            // Stored under Part, the same slot BuildAgriInfo uses for its pane.
            _ctrlRoots[Part] = p.gameObject;
        }

        void BuildAgriInfo(Transform content) {
            var b = VBox(content, 12, "Agri Info");
            InfoHeader(b, "কৃষি ও শিল্পে রসায়ন", LifeContent.PartTags[5], "মাটির pH ঠিক থাকলে ফসল ভালো");
            var intro = InfoBlock(b, "Intro");
            InfoText(intro, "মাটিতে H<sup>+</sup> বেড়ে গেলে মাটি <b>অম্লীয়</b> হয়; তখন <b>চুনাপাথর</b> দিয়ে অম্লত্ব কমানো হয়। মাটিতে ক্ষার বেড়ে গেলে <b>অ্যামোনিয়াম সালফেট</b> দিয়ে ক্ষারের পরিমাণ কমানো হয়। আর <b>ইউরিয়া</b> সার থেকে গাছ প্রয়োজনীয় নাইট্রোজেন পায়, কারণ উদ্ভিদ বাতাস থেকে সরাসরি N<sub>2</sub> নিতে পারে না।", 18, CInk, "Body");
            PointCards(b, LifeContent.APoints);
            ExampleCards(b, LifeContent.AExamples);
            _panes[Part] = b.gameObject;
        }

        /// <summary>
        /// A full reset clears the quiz and returns to the first soil, where AgriRestart seeds pH
        /// from ASoilPh[0].
        /// </summary>
        void ResetAgri() {
            AskReset(_agAsk);
            _agSoilSel = 0;
            AgriRestart();
        }

        void AgriRestart() {
            // Target and displayed pH are set together, so the meter does not animate from the
            // previous soil's value.
            _agPhV = _agPhShown = LifeContent.ASoilPh[_agSoilSel];
            // Nitrogen starts at 0.2, below the 0.7 that AgHealthy needs, so nitrogen must be
            // added before the plant can count as healthy.
            _agNV = 0.2f;
            _agGrow = 0f;
            // _agLast of -1 means nothing has been added yet: no add pill is lit and the prompt
            // text shows. _agDrop of -1 keeps the grain fall hidden.
            _agLast = -1;
            _agDrop = -1f;
            _agWon = false;
            Note(_agMsg, "", 0);
            AgriUI();
        }

        void AgriAdd(int i) {
            // Either pH fix counts as the same guide step.
            Done(i == 2 ? "a_urea" : "a_fix");
            _agLast = i;
            // Restarts the grain-fall clock that UpdateAgri advances.
            _agDrop = 0f;
            switch (i) {
                case 0:
                    // Limestone is still applied when pH is already 7.5 or higher; the note only
                    // warns.
                    if (_agPhV >= 7.5f) Note(_agMsg, "মাটি অম্লীয় নয়, চুন দিলে ক্ষারত্ব আরও বাড়বে!", 2);
                    else Note(_agMsg, "চুনাপাথর মাটির H<sup>+</sup> সরিয়ে দিচ্ছে, pH বাড়ছে।", 0);
                    // Each dose adds 0.6, capped at 10. For example, from 5.0 one dose gives 5.6
                    // and a second gives 6.2, inside the healthy band.
                    _agPhV = Mathf.Min(10f, _agPhV + 0.6f);
                    break;
                case 1:
                    if (_agPhV <= 6f) Note(_agMsg, "মাটি ক্ষারীয় নয়, অ্যামোনিয়াম সালফেট অম্লত্ব আরও বাড়াবে!", 2);
                    else Note(_agMsg, "অ্যামোনিয়াম সালফেট ক্ষারত্ব কমাচ্ছে; গাছ কিছু N-ও পাচ্ছে।", 0);
                    // Lowers pH by 0.6 down to a floor of 3, and adds 0.15 nitrogen capped at 1.
                    _agPhV = Mathf.Max(3f, _agPhV - 0.6f);
                    _agNV = Mathf.Min(1f, _agNV + 0.15f);
                    break;
                default:
                    // Urea adds 0.25 nitrogen, capped at 1. From the starting 0.2, three doses
                    // reach 0.95, past the 0.7 threshold.
                    _agNV = Mathf.Min(1f, _agNV + 0.25f);
                    Note(_agMsg, _agNV >= 1f ? "নাইট্রোজেন যথেষ্ট। অতিরিক্ত ইউরিয়া অপচয় ও দূষণ ঘটায়।" : "ইউরিয়া ভেঙে NH<sub>4</sub><sup>+</sup> হচ্ছে, গাছ নাইট্রোজেন পাচ্ছে।", _agNV >= 1f ? 2 : 0);
                    break;
            }
            // The win check runs after every dose but fires only once per restart, and it replaces
            // the dose note with the success note.
            if (AgHealthy && !_agWon) {
                _agWon = true;
                Note(_agMsg, "<b>চমৎকার!</b> pH " + LifeContent.Num(_agPhV, 1) + " ও যথেষ্ট নাইট্রোজেন; গাছ সতেজ হয়ে বড় হচ্ছে।", 1);
                ShowFlash("ফসল সতেজ!", "pH ৬ থেকে ৭.৫ আর পর্যাপ্ত N", 2.4f);
                Celebrate(new Vector3(0, 0.4f, 0));
            }
            AgriUI();
        }

        /// <summary>
        /// Refreshes everything derived from state except the animated parts. The pill lists are
        /// null-checked, so this can run before the panel exists.
        /// </summary>
        void AgriUI() {
            if (_agSoils != null)
                for (int i = 0; i < 2; i++) SetPillOn(_agSoils[i], i == _agSoilSel);
            if (_agAdds != null)
                for (int i = 0; i < 3; i++) SetPillOn(_agAdds[i], i == _agLast);
            float ph = _agPhV;
            // The categories use AgHealthy's bounds: below 6, above 7.5, otherwise suitable, so
            // exactly 7.5 counts as suitable.
            string kind = ph < 6f ? "অম্লীয়" : ph > 7.5f ? "ক্ষারীয়" : "উপযুক্ত";
            SetText(_agRead, "pH <b>" + LifeContent.Num(ph, 1) + "</b> (" + kind + ")"
                  + (_agLast >= 0 ? "<br>" + LifeContent.AAddEq[_agLast] : "<br>মাটির pH ও নাইট্রোজেন ঠিক করুন।"));
            SetLabel(_agTitle, LifeContent.ASoil[_agSoilSel] + " · pH " + LifeContent.Num(ph, 1), AgHealthy ? CLeaf : CLabel);
            ShowTip(_agWon ? "ফসলের জন্য মাটির pH প্রায় নিরপেক্ষ হওয়া ভালো।"
                  : _agSoilSel == 0 ? "অম্লীয় মাটির pH বাড়াতে কী দেবেন?" : "ক্ষারীয় মাটির pH কমাতে কী দেবেন?");
            UpdateBadge();
        }

        /// <summary>
        /// dt drives growth and the grain fall and is checked for zero so both freeze, while raw
        /// drives the pH easing regardless.
        /// </summary>
        void UpdateAgri(float dt, float raw) {
            float t = Time.time;
            // Displayed pH moves at most 1.5 units per unit of raw, so one 0.6 dose needs 0.4 of
            // raw to catch up.
            _agPhShown = Mathf.MoveTowards(_agPhShown, _agPhV, raw * 1.5f);
            // off is the distance outside the 6 to 7.5 band, and zero inside it.
            float off = _agPhShown < 6f ? 6f - _agPhShown : _agPhShown > 7.5f ? _agPhShown - 7.5f : 0f;
            // Health multiplies a pH factor, which reaches zero 2.5 units outside the band, by a
            // nitrogen factor from 0.3 to 1. For example, pH 4.75 and N 0.2 give 0.5 × 0.44 =
            // 0.22, the lowest label band.
            float health = (1f - Mathf.Clamp01(off / 2.5f)) * Mathf.Clamp01(0.3f + _agNV * 0.7f);
            // The meter maps pH 3 to 10 onto 0 to 1, the same range AgriAdd clamps to.
            SetMeter(_agPh, Mathf.InverseLerp(3f, 10f, _agPhShown), LifeContent.Num(_agPhShown, 1));
            SetMeter(_agN, _agNV, _agNV >= 0.7f ? "যথেষ্ট" : "কম");
            SetMeter(_agHealth, health, health > 0.8f ? "সতেজ" : health > 0.45f ? "দুর্বল" : "হলুদ হয়ে যাচ্ছে");
            // Growth rises toward 1 only while AgHealthy holds and shrinks back otherwise, at 0.4
            // per second of dt, so a full grow takes 2.5 seconds.
            if (dt > 0f) _agGrow = Mathf.MoveTowards(_agGrow, AgHealthy ? 1f : 0f, dt * 0.4f);

            if (_agPlant) {
                // Height scale runs from 0.75 to 1.2 with growth. The plant leans up to 12 degrees
                // as health falls, plus a 2 degree sway.
                float sy = 0.75f + 0.45f * _agGrow;
                _agPlant.localScale = new Vector3(1f, sy, 1f);
                _agPlant.localRotation = Quaternion.Euler(0, 0, (1f - health) * 12f + Mathf.Sin(t * 1.2f) * 2f);
            }
            Color leafC = Color.Lerp(Hex("d9a43b"), Hex("51cf66"), health);
            foreach (var leaf in _agLeaves)
                if (leaf) Tint(leaf, leafC, Color.black);
            if (_agSoil) {
                // Soil tint changes only outside the band: acidic soil blends over pH 6 down to 4,
                // and alkaline soil over 7.5 up to 9.5.
                Color soilC = _agPhShown < 6f ? Color.Lerp(Hex("8d4a2a"), Hex("6b4423"), Mathf.InverseLerp(4f, 6f, _agPhShown))
                            : _agPhShown > 7.5f ? Color.Lerp(Hex("6b4423"), Hex("a39a8a"), Mathf.InverseLerp(7.5f, 9.5f, _agPhShown))
                            : Hex("6b4423");
                Tint(_agSoil, soilC, Color.black);
            }

            // The fall clock advances only after an add has set it to 0, and not while dt is zero.
            // Grains are visible for its first 1.2 seconds.
            if (_agDrop >= 0f && dt > 0f) _agDrop += dt;
            bool falling = _agDrop >= 0f && _agDrop < 1.2f;
            if (_agScoop) _agScoop.gameObject.SetActive(falling);
            if (!falling) return;
            Color grainC = _agLast == 0 ? Hex("e9ecef") : _agLast == 1 ? Hex("f8f9fa") : Hex("ffffff");
            for (int i = 0; i < _agGrains.Count; i++) {
                var g = _agGrains[i];
                if (!g) continue;
                // Grains fall in 8 groups staggered by 0.05, each taking about 0.71 s. For
                // example, grain 9 is in group 1 and starts once drop passes about 0.036.
                float k = Mathf.Clamp01(_agDrop * 1.4f - i % 8 * 0.05f);
                // The 2.39 radian angle step and the fractional part of i × 0.37 scatter the
                // grains. For example, grain 3 sits at radius 0.2 + 0.9 × 0.11, about 0.3, with
                // depth squashed to 60 percent.
                float ang = i * 2.39f;
                float rad = 0.2f + 0.9f * (i * 0.37f % 1f);
                g.localPosition = new Vector3(Mathf.Cos(ang) * rad, Mathf.Lerp(1.4f, -0.6f, k), Mathf.Sin(ang) * rad * 0.6f);
                if (i == 0 && g.GetComponent<MeshRenderer>()) Tint(g.GetComponent<MeshRenderer>(), grainC, Color.black);
            }
        }

        /// <summary>
        /// The badge uses the target pH, not the eased display value.
        /// </summary>
        string AgriBadge() {
            return "pH " + LifeContent.Num(_agPhV, 1) + (AgHealthy ? " · সতেজ" : "");
        }

        /// <summary>
        /// After a win on the first soil, the hint points at the second soil pill. After a win on
        /// the second, it defers to the quiz guide and clears the hint when AskGuide returns false.
        /// </summary>
        void AgriGuide() {
            if (_agWon) {
                if (_agSoilSel == 0) { Hint("a_soil2*", new[] { _agSoils[1] }); return; }
                if (!AskGuide(_agAsk)) Hint("none", null);
                return;
            }
            // Only the sign of fix is used: any out-of-band pH highlights all three add pills,
            // leaving the learner to choose the right one.
            int fix = _agPhV < 6f ? 0 : _agPhV > 7.5f ? 1 : -1;
            if (fix >= 0) {
                // The hint key switches to its second form once the first fix step is in _gDone.
                Hint(_gDone.Contains("a_fix") ? "a_fix2" : "a_fix", _agAdds.ToArray());
                return;
            }
            Hint(_gDone.Contains("a_urea") ? "a_urea2*" : "a_urea", new[] { _agAdds[2] });
        }

        // --- common lab pieces ----------------------------------------------------

        Mesh TestTubeMesh => Persist<Mesh>("mesh_common_testtube", () => {
            // The profile is in unit space. It starts on the axis, a quarter circle of radius 0.5
            // forms the round bottom up to (0.5, 0.5), then a straight wall rises to height 1 and
            // a small lip flares out to 0.56.
            var profile = new List<Vector2> { new Vector2(0f, 0f) };
            for (int i = 1; i <= 8; i++) {
                float a = i / 8f * Mathf.PI * 0.5f;
                profile.Add(new Vector2(Mathf.Sin(a) * 0.5f, 0.5f - Mathf.Cos(a) * 0.5f));
            }
            profile.Add(new Vector2(0.5f, 1f));
            profile.Add(new Vector2(0.56f, 1.02f));
            return Lathe("CommonTestTube", profile.ToArray(), 40);
        });

        /// <summary>
        /// Scaling the unit glass mesh by (2r, h, 2r) turns the profile's 0.5 radius into r and its
        /// unit height into h. The liquid is a separate cylinder whose level kit.Level sets from
        /// fill.
        /// </summary>
        TubeKit TestTube(Transform parent, string objName, Vector3 pos, float r, float h, Color liquid, float fill) {
            var kit = new TubeKit { radius = r, height = h };
            kit.root = Node(objName, parent, false).transform;
            kit.root.localPosition = pos;
            kit.liquidR = Part3D(kit.root, "Liquid", CylMesh, LiquidMat, Vector3.zero, Vector3.one, liquid, default);
            kit.liquid = kit.liquidR.transform;
            kit.glass = Part3D(kit.root, "Glass", TestTubeMesh, GlassMat, Vector3.zero, new Vector3(r * 2f, h, r * 2f), CGlassTint, default);
            kit.Level(fill);
            return kit;
        }

        void TubeColor(TubeKit k, Color c) {
            // The kit is null-checked, and the emission is a faint 8 percent of the liquid color.
            if (k != null && k.liquidR) Tint(k.liquidR, c, c * 0.08f);
        }

        /// <summary>
        /// The legs are inset 0.05 from each end and are 0.75 tall, centered at 0.38 so they span
        /// from base to top.
        /// </summary>
        void Rack(Transform parent, Vector3 pos, float width) {
            Box(parent, "Rack Base", pos, new Vector3(width, 0.08f, 0.6f), Hex("8d5a2b"), default);
            Box(parent, "Rack Top", pos + new Vector3(0, 0.75f, 0), new Vector3(width, 0.06f, 0.6f), Hex("a0703c"), default);
            Box(parent, "Rack Leg L", pos + new Vector3(-width * 0.5f + 0.05f, 0.38f, 0), new Vector3(0.06f, 0.75f, 0.5f), Hex("8d5a2b"), default);
            Box(parent, "Rack Leg R", pos + new Vector3(width * 0.5f - 0.05f, 0.38f, 0), new Vector3(0.06f, 0.75f, 0.5f), Hex("8d5a2b"), default);
        }

        /// <summary>
        /// Creates a pool of inactive orbs with a random start progress, a speed from 0.6 to 1.2
        /// and a random wobble phase, so once shown they rise out of step. The size is stored
        /// doubled for the scale StepBubbles applies.
        /// </summary>
        List<Bubble> Bubbles(Transform parent, string objName, int count, float size, Color c) {
            var list = new List<Bubble>();
            for (int i = 0; i < count; i++) {
                var r = Orb(parent, objName + " " + (i + 1), Vector3.zero, size, c, c * 0.25f);
                list.Add(new Bubble { t = r.transform, k = UnityEngine.Random.value, speed = UnityEngine.Random.Range(0.6f, 1.2f), phase = UnityEngine.Random.value * 6f, size = size * 2f });
                r.gameObject.SetActive(false);
            }
            return list;
        }

        /// <summary>
        /// Advances each bubble in the pool, or hides them all when on is false. The active flag is
        /// set only when it changes.
        /// </summary>
        static void StepBubbles(List<Bubble> list, bool on, Vector3 from, float spread, float rise, float dt, float rate = 1f) {
            if (list == null) return;
            for (int i = 0; i < list.Count; i++) {
                var b = list[i];
                if (!b.t) continue;
                if (b.t.gameObject.activeSelf != on) b.t.gameObject.SetActive(on);
                if (!on) continue;
                // Progress k runs from 0 to 1 per rise. At speed 1 and rate 1 it gains 0.6 per
                // second, so a cycle lasts about 1.7 s.
                b.k += dt * b.speed * rate * 0.6f;
                if (b.k > 1f) {
                    // Wrapping keeps the overshoot and picks a new start point within spread
                    // sideways and half of spread in depth.
                    b.k -= 1f;
                    b.origin = new Vector3(UnityEngine.Random.Range(-spread, spread), 0f, UnityEngine.Random.Range(-spread, spread) * 0.5f);
                }
                // Each bubble rises by rise over a cycle with a 0.03 sideways wobble, and grows
                // from 0.6 to 1.15 of its size.
                b.t.localPosition = from + b.origin + new Vector3(Mathf.Sin(b.phase + b.k * 9f) * 0.03f, b.k * rise, 0f);
                b.t.localScale = Vector3.one * b.size * Mathf.Lerp(0.6f, 1.15f, b.k);
            }
        }

        /// <summary>
        /// Builds a molecule under a scaled root: one orb per atom at its position, then one to
        /// three cylinders per bond between atom indices a and b.
        /// </summary>
        Transform BallStick(Transform parent, string objName, IList<SAtom> atoms, IList<SBond> bonds, float scale, Vector3 pos) {
            var root = Node(objName, parent, false).transform;
            root.localPosition = pos;
            root.localScale = Vector3.one * scale;
            for (int i = 0; i < atoms.Count; i++) {
                string el = atoms[i].el;
                Color c = ElColor(el);
                // Hydrogen uses radius 0.17, Cl, Br and Na use 0.3, and every other element uses
                // 0.25.
                float rad = el == "H" ? 0.17f : el == "Cl" || el == "Br" || el == "Na" ? 0.3f : 0.25f;
                Orb(root, el + " " + (i + 1), atoms[i].p, rad, c, c * 0.12f);
            }
            foreach (var bond in bonds) {
                Vector3 from = atoms[bond.a].p;
                Vector3 to = atoms[bond.b].p;
                Vector3 dir = (to - from).normalized;
                // side is perpendicular to the bond and spreads multiple bond lines apart. A bond
                // along forward makes the cross product vanish, so up is used instead.
                Vector3 side = Vector3.Cross(dir, Vector3.forward);
                if (side.sqrMagnitude < 0.0001f) side = Vector3.Cross(dir, Vector3.up);
                side = side.normalized * 0.075f;
                // Order is clamped to 1 to 3 and the offsets are centered. A double bond sits at
                // ±0.06, and a triple at -0.12, 0 and 0.12.
                int n = Mathf.Clamp(bond.order, 1, 3);
                for (int j = 0; j < n; j++) {
                    Vector3 off = n == 1 ? Vector3.zero : side * (j - (n - 1) * 0.5f) * 1.6f;
                    // Each cylinder spans the full bond length, is centered at the midpoint plus
                    // its offset, and is turned from its up axis onto the bond direction.
                    Cyl(root, "Bond", (from + to) * 0.5f + off, 0.035f, (to - from).magnitude, Hex("ced4da"), default)
                        .transform.localRotation = Quaternion.FromToRotation(Vector3.up, dir);
                }
            }
            return root;
        }
    }
}
