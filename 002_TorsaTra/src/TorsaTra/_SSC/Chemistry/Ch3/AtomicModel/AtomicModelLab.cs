/*
 * Builds the side control panel for whichever of four atomic-model parts is selected, out of uGUI
 * cards, switches, pause buttons and info rows. BuildModePanels picks one panel builder by part;
 * each builder stacks widgets in a vertical box, keeps references to the texts and pills it will
 * update later, and records its box in _ctrlRoots. Each widget helper gets or creates its objects
 * and applies layout and styling only when _fresh reports a new object, so existing objects keep
 * their values. Click listeners are attached on every build. Pause buttons from every panel share
 * one _paused flag and are redrawn together by UpdatePauseUI.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch3.AtomicModel
{
    [ExecuteAlways]
    [DefaultExecutionOrder(1000)]
    public partial class AtomicModelLab : MonoBehaviour
    {
        /// <summary>
        /// Selects which panel BuildModePanels builds; values outside 1–3 fall through to the
        /// limits panel, and the Range attribute keeps the Inspector value in 0–3.
        /// </summary>
        [Header("Part")]
        [Tooltip("0 রাদারফোর্ড মডেল, 1 রাদারফোর্ডের সীমাবদ্ধতা, 2 বোর মডেল, 3 বোর মডেলের সাফল্য ও সীমাবদ্ধতা")]
        [Range(0, 3)] public int part;
        [SerializeField] TMP_FontAsset banglaFont;

        /// <summary>
        /// Serialized but hidden from the Inspector, so it persists with the scene without being
        /// edited by hand.
        /// </summary>
        [SerializeField, HideInInspector] int textVersion;
        const string StageName = "Atomic Model Stage";
        const string UiName = "Atomic Model UI";
        const string GenFolder = "Assets/TorsaTra/_SSC/Chemistry/Ch3/Atomic model/Generated";

        /// <summary>
        /// Read right after UiRect or HBox calls; when true, the helpers below apply first-time
        /// layout and styling to the object just obtained.
        /// </summary>
        bool _fresh;
        /// <summary>
        /// Set by RemoveChildren whenever an object is deleted, so a later step can tell the scene
        /// was edited.
        /// </summary>
        bool _sceneChanged;
        int _layer, _colorId, _legacyColorId;
        bool _paused;
        SwitchRow _tTrail, _tAuto, _tReal;
        Ch3Guide _guide;

        const string StarsName = "Stars";

        Mode _mode;
        /// <summary>
        /// NonSerialized, so it is not saved with the scene and starts false again whenever the
        /// object is reloaded.
        /// </summary>
        [System.NonSerialized] bool _built;
        Camera _cam;
        GameObject _stars;
        Transform _stage, _view, _spin;
        Transform _groupA, _groupB, _groupC, _groupD;
        float _tilt, _tiltGoal, _camPitch;
        int _fitFrames;
        Transform _nucleus, _sun, _sunGlow;
        TextMeshPro _nucLabel, _eLabel;
        Transform _dNucH, _dNucHe;       // হাইড্রোজেন ও হিলিয়ামের নিউক্লিয়াস
        Transform _dS, _dM, _dE;
        Transform _qMark;                // "?" চিহ্ন
        Electron _dSe, _me1, _me2;
        LineRenderer _repel;
        TextMeshProUGUI _dCapT, _dCap;
        TextMeshProUGUI _fsLo, _fsMid, _fsHi, _fsStat;
        RectTransform _fsRt;
        Slider _fsSlider;
        Texture2D _fsTex;
        Color[] _fsPx;
        /// <summary>
        /// Index of the active limits view, 0 to 2, matching the three cards LimitPanel creates.
        /// </summary>
        int _dView;
        float _dTime;
        float _dsR, _dsAng, _dsT;
        BState _dsState;
        Photon _dsIn, _dsOut;
        Vector3 _dsStart;
        GameObject _limitCtrl, _limitPane;
        const float LadW = 300f, LadH = 250f;
        const int SpecW = 680, SpecH = 112;
        RectTransform _mid, _quiz, _uiRoot;
        ScrollRect _sideScroll;
        TextMeshProUGUI _badge, _flash;
        TextMeshProUGUI _bJump, _specNote, _fR, _fE, _fMsg;
        TextMeshProUGUI _bNow, _bL, _bR, _bV;
        Pill _quizTab, _rAtom, _rSolar, _rPause, _fRun, _bAuto, _bReal, _bPause;
        RectTransform _ladder;
        RectTransform _specRt;
        Texture2D _specTex;
        Color32[] _specPx;
        bool _optionFresh;
        Material _bNucMat;
        Color _bNucBase;
        Electron _fe;
        LineRenderer _path;
        int _trailN;
        bool _fallRunning, _fallDone;
        float _fallAng, _emitT;
        Transform _ringRoot;
        Electron _ce;
        bool _solar, _realScale, _ruthPaused, _bohrPaused, _auto;
        bool _hasJump;
        float _autoT, _ruthT;
        float _br, _bang, _bt;
        BState _bState;
        ColorInfo _ci;
        Photon _inPhoton, _outPhoton;
        Vector3 _pStart;

        const float EllA = 4.2f;

        const int FsW = 680, FsH = 150;
        const float RefDistance = 13.6f;
        const int NMax = 5;
        const float StartR = 6f;
        const int TrailMax = 900;

        /// <summary>
        /// Each builder writes its box into the _ctrlRoots slot with the same number as its case,
        /// so case 0 fills slot 0 and the default case fills slot 3.
        /// </summary>
        void BuildModePanels(Transform content)
        {
            switch (Part)
            {
                case 0: RuthPanel(content); break;
                case 1: FallPanel(content); break;
                case 2: BohrPanel(content); break;
                default: LimitPanel(content); break;
            }
        }

        /// <summary>
        /// The atom and solar-comparison cards call SetSolar with false and true, and are kept in
        /// _rAtom and _rSolar so their on state can be shown.
        /// </summary>
        void RuthPanel(Transform content)
        {
            RectTransform box = VBox(content, 10f, "Rutherford Panel");
            Section(box, "দৃশ্য মোড ও তুলনা");
            RectTransform row = ModeRow(box);
            _rAtom = ModeCard(row, "পরমাণু", 20, () => SetSolar(false));
            _rSolar = ModeCard(row, "সৌরজগৎ তুলনা", 21, () => SetSolar(true));
            // Drops any switch rows and speed rows already in this box, since this panel has
            // neither; the same box may already hold them from an earlier build.
            RemoveChildren(box, "Switch Row");
            RemoveChildren(box, "Speed Row");
            Pause(box);
            RectTransform card = InfoCard(box, "কণা ও চার্জের হিসাব");
            InfoRow(card, Hex("e53950", 1f), "প্রোটন", "৬টি · +৬", Hex("ff8a9a", 1f));
            InfoRow(card, Hex("9aa3b5", 1f), "নিউট্রন", "৬টি · ০", Hex("c3cada", 1f));
            InfoRow(card, Hex("4dabf7", 1f), "ইলেকট্রন", "৬টি · -৬", Hex("8cc8ff", 1f));
            Rule(card, new Color(1f, 1f, 1f, 0.08f), 1f);
            // Color.clear gives this total row a zero-size dot (see InfoRow), so its label starts
            // without a colored marker.
            InfoRow(card, Color.clear, "<b>মোট চার্জ</b>", "<b>০ (নিরপেক্ষ)</b>", CGood);
            _ctrlRoots[0] = box.gameObject;
        }

        /// <summary>
        /// _fRun starts the fall through RunFall and the second card resets it. _fR, _fE and _fMsg
        /// keep the value texts so the electron's radius, energy and message can be updated while
        /// it falls.
        /// </summary>
        void FallPanel(Transform content)
        {
            RectTransform box = VBox(content, 10f, "Collapse Panel");
            Section(box, "পরীক্ষা চালান");
            RectTransform row = ModeRow(box);
            _fRun = ModeCard(row, "ইলেকট্রন ছেড়ে দাও", 26, RunFall);
            ModeCard(row, "আবার শুরু", 22, ResetFall);
            RemoveChildren(box, "Speed Row");
            Pause(box);
            RectTransform card = InfoCard(box, "ইলেকট্রনের অবস্থা");
            _fR = InfoRow(card, Hex("74c0fc", 1f), "কক্ষপথের ব্যাসার্ধ", "১০০%", Hex("8cc8ff", 1f));
            _fE = InfoRow(card, Hex("ffd43b", 1f), "ইলেকট্রনের শক্তি", "পূর্ণ", Hex("ffe066", 1f));
            Rule(card, new Color(1f, 1f, 1f, 0.08f), 1f);
            _fMsg = InfoNote(card, "ঘুরতে ঘুরতে আলো ছাড়ছে");
            _ctrlRoots[1] = box.gameObject;
        }

        void BohrPanel(Transform content)
        {
            RectTransform box = VBox(content, 10f, "Bohr Panel");
            Section(box, "ইলেকট্রন পাঠাও");
            RectTransform flow = Flow(box, 8f, 8f);
            // Makes one level button for n = 1 to 5, the same count as NMax.
            for (int n = 1; n <= 5; n++)
            {
                // A copy is needed because the lambda would otherwise capture the single loop
                // variable, so every button would see its final value of 6 instead of its own
                // level.
                int lv = n;
                _levelBtns.Add(MakePill(flow, Shell[n] + " (n=" + Bn(n) + ")", 1, () => LevelButton(lv), 17f));
            }
            // Switch returns a SwitchRow that is kept, so ToggleAuto and ToggleReal can later move
            // its knob with SetSwitch.
            _tAuto = Switch(box, "নিজে নিজে চলুক", ToggleAuto);
            _tReal = Switch(box, "আসল অনুপাতে দেখাও", ToggleReal);
            RemoveChildren(box, "Speed Row");
            Pause(box);
            RectTransform card = InfoCard(box, "শক্তিস্তরের হিসাব");
            // InfoStack returns the value text, so the current level, angular momentum, radius and
            // velocity can be rewritten as the electron changes level.
            _bNow = InfoStack(card, "বর্তমান শক্তিস্তর", "n = ১ (K)", Hex("f06aa8", 1f));
            _bL = InfoStack(card, "কৌণিক ভরবেগ mvr = nh/2π", "", Hex("8cc8ff", 1f));
            _bR = InfoStack(card, "কক্ষপথের ব্যাসার্ধ r", "", Hex("b6f0c8", 1f));
            _bV = InfoStack(card, "ইলেকট্রনের বেগ v", "", Hex("ffe066", 1f));
            _ctrlRoots[2] = box.gameObject;
        }

        void LimitPanel(Transform content)
        {
            RectTransform box = VBox(content, 10f, "Bohr Limits Panel");
            Section(box, "দৃশ্য মোড ও তুলনা");
            RectTransform row = ModeRow(box);
            // Every view card is added to _dBtns in view order, indices 0, 1, 2, so the card list
            // index matches the value passed to SetDView.
            _dBtns.Add(ModeCard(row, AtomicModelContent.LimitViews[0], 23, () => SetDView(0)));
            _dBtns.Add(ModeCard(row, AtomicModelContent.LimitViews[1], 24, () => SetDView(1)));
            row = ModeRow(box);
            _dBtns.Add(ModeCard(row, AtomicModelContent.LimitViews[2], 25, () => SetDView(2)));
            RemoveChildren(box, "Speed Row");
            Pause(box);
            RectTransform card = InfoCard(box, AtomicModelContent.LimitCapTitles[0]);
            // InfoCard names its title text "Heading", so this finds the caption title created
            // just above; the null-conditional leaves _dCapT null if that child is missing.
            _dCapT = card.Find("Heading")?.GetComponent<TextMeshProUGUI>();
            _dCap = InfoNote(card, AtomicModelContent.LimitCaps[0]);
            _limitCtrl = box.gameObject;
            _ctrlRoots[3] = _limitCtrl;
        }

        /// <summary>
        /// Deletes every direct child named objName, not just the first. Walking from the last
        /// index down keeps the indices still to visit valid even if removal shifts later siblings
        /// down.
        /// </summary>
        void RemoveChildren(Transform parent, string objName)
        {
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                if (parent.GetChild(i).name == objName)
                {
                    Zap(parent.GetChild(i).gameObject);
                    _sceneChanged = true;
                }
            }
        }

        /// <summary>
        /// Force-expand is set only on a newly made row, so each mode card shares the row width
        /// equally and grows to the tallest card's height.
        /// </summary>
        RectTransform ModeRow(Transform parent)
        {
            RectTransform row = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                HorizontalLayoutGroup h = row.GetComponent<HorizontalLayoutGroup>();
                h.childForceExpandWidth = true;
                h.childForceExpandHeight = true;
            }
            return row;
        }

        /// <summary>
        /// Builds a clickable card with an icon above a bold label and returns it as a Pill with
        /// style 3, starting in the off state.
        /// </summary>
        Pill ModeCard(Transform parent, string text, int icon, UnityAction onClick)
        {
            RectTransform rt = UiRect("Mode Card", parent, true);
            // Copied now because the icon's UiRect call below also reads _fresh; the button setup
            // at the end must follow the card's own state, not the icon's.
            bool fresh = _fresh;
            Image fill = Get<Image>(rt.gameObject);
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 2.6666667f;
                Flex(rt.gameObject, 1f);
                VerticalLayoutGroup v = Get<VerticalLayoutGroup>(rt.gameObject);
                v.padding = new RectOffset(10, 10, 12, 12);
                v.spacing = 6f;
                v.childAlignment = TextAnchor.MiddleCenter;
                v.childControlWidth = v.childControlHeight = true;
                v.childForceExpandWidth = true;
                v.childForceExpandHeight = false;
            }
            Image stroke = StrokeChild(rt, new Color(1f, 1f, 1f, 0.08f), 12f);
            RectTransform iconRt = UiRect("Icon", rt, true);
            bool iconFresh = _fresh;
            Image iconImg = Get<Image>(iconRt.gameObject);
            if (iconFresh)
            {
                LayoutElement le = Get<LayoutElement>(iconRt.gameObject);
                le.preferredHeight = le.minHeight = 34f;
                // The icon sprite is requested under a key built from the icon number, so cards
                // with the same icon number ask for the same "sprite_icon_N" key.
                iconImg.sprite = PersistSprite("sprite_icon_" + icon, () => AtomicModelIcons.Paint(icon, CInk, 96), 0f);
                iconImg.preserveAspect = true;
                iconImg.raycastTarget = false;
            }
            TextMeshProUGUI label = Txt(rt, text, 16f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            Button btn = Get<Button>(rt.gameObject);
            if (fresh)
            {
                btn.targetGraphic = fill;
                ColorBlock cb = btn.colors;
                // Channels above 1, together with colorMultiplier 1.3, make hover brighten the
                // fill and press darken it relative to its base color.
                cb.highlightedColor = new Color(1.1f, 1.1f, 1.15f);
                cb.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                cb.colorMultiplier = 1.3f;
                cb.fadeDuration = 0.15f;
                btn.colors = cb;
                // Mode None keeps keyboard and gamepad navigation from moving selection onto the
                // card.
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Added outside the fresh check, so the click handler is attached on every build,
            // whether the object is new or existing.
            btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(rt.gameObject);
            Pill pill = new Pill { button = btn, fill = fill, stroke = stroke, label = label, group = Get<CanvasGroup>(rt.gameObject), style = 3 };
            SetPillOn(pill, false);
            return pill;
        }

        /// <summary>
        /// Builds a row with a label, an on/off state text and a sliding knob track; the returned
        /// SwitchRow holds the parts SetSwitch changes, and it starts off.
        /// </summary>
        SwitchRow Switch(Transform parent, string text, UnityAction onClick)
        {
            RectTransform rt = UiRect("Switch Row", parent, true);
            bool fresh = _fresh;
            Image bg = Get<Image>(rt.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 2.6666667f;
                bg.color = CPanelCard;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(rt.gameObject);
                h.padding = new RectOffset(14, 12, 10, 10);
                h.spacing = 10f;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }
            StrokeChild(rt, new Color(1f, 1f, 1f, 0.06f), 12f);
            TextMeshProUGUI label = Txt(rt, text, 17f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(label.gameObject, 1f);
            TextMeshProUGUI state = Txt(rt, "চালু", 14f, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) state.textWrappingMode = TextWrappingModes.NoWrap;
            RectTransform trackRt = UiRect("Track", rt, true);
            bool trackFresh = _fresh;
            Image track = Get<Image>(trackRt.gameObject);
            if (trackFresh)
            {
                LayoutElement le = Get<LayoutElement>(trackRt.gameObject);
                le.preferredWidth = le.minWidth = 46f;
                le.preferredHeight = le.minHeight = 26f;
                track.sprite = Round;
                track.type = Image.Type.Sliced;
                track.pixelsPerUnitMultiplier = 2.4615386f;
                track.raycastTarget = false;
            }
            RectTransform knob = UiRect("Knob", trackRt, true);
            bool knobFresh = _fresh;
            Image knobImg = Get<Image>(knob.gameObject);
            if (knobFresh)
            {
                // The knob is anchored to the track's left middle, so its x position is measured
                // from the left edge; SetSwitch moves it between two x values.
                knob.anchorMin = knob.anchorMax = new Vector2(0f, 0.5f);
                knob.pivot = new Vector2(0.5f, 0.5f);
                knob.sizeDelta = new Vector2(20f, 20f);
                knobImg.sprite = Round;
                knobImg.color = Color.white;
                knobImg.raycastTarget = false;
            }
            Button btn = Get<Button>(rt.gameObject);
            if (fresh)
            {
                btn.targetGraphic = bg;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            btn.onClick.AddListener(onClick);
            SwitchRow sw = new SwitchRow { track = track, knob = knob, state = state };
            SetSwitch(sw, false);
            return sw;
        }

        /// <summary>
        /// Does nothing for a null row or one whose track is gone. With a 46-wide track and 20-wide
        /// knob, x = 13 puts the knob at 3 to 23 and x = 33 at 23 to 43, leaving a 3-unit margin on
        /// the matching side.
        /// </summary>
        static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || !s.track) return;
            s.track.color = on ? CGreen : Hex("3a3f55", 1f);
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            if (s.state)
            {
                s.state.text = P(on ? "চালু" : "বন্ধ");
                s.state.color = on ? CGreen : CMuted;
            }
        }

        /// <summary>
        /// Builds one pill per entry in Speeds, in array order, and stores the list in _speedRows
        /// so SetSpeed can highlight the chosen speed in every row.
        /// </summary>
        void SpeedRow(Transform parent)
        {
            RectTransform row = HBox(parent, 6f, TextAnchor.MiddleLeft, "Speed Row");
            TextMeshProUGUI label = Txt(row, "সিমুলেশন গতি", 16f, Fade(CStageInk, 0.75f), FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(label.gameObject, 1f);
            List<Pill> pills = new List<Pill>();
            for (int i = 0; i < Speeds.Length; i++)
            {
                int k = i;
                // Labels are chosen only by comparison with 1: any value below 1 reads "0.5x", any
                // above 1 reads "2x", and exactly 1 reads "1x".
                string txt = Speeds[i] < 1f ? "0.5x" : Speeds[i] > 1f ? "2x" : "1x";
                pills.Add(MakePill(row, txt, 1, () => SetSpeed(Speeds[k]), 15f));
            }
            _speedRows.Add(pills);
        }

        /// <summary>
        /// Stores the new speed, then turns on in every speed row the pill whose Speeds entry is
        /// approximately equal to s. This relies on each row's pill list having the same length and
        /// order as Speeds, as SpeedRow builds them.
        /// </summary>
        void SetSpeed(float s)
        {
            _speed = s;
            foreach (List<Pill> row in _speedRows)
                for (int i = 0; i < row.Count; i++)
                    SetPillOn(row[i], Mathf.Approximately(Speeds[i], s));
        }

        /// <summary>
        /// Every panel adds its own pause button, and each is recorded in _pauseBtns so
        /// UpdatePauseUI can update all of them together.
        /// </summary>
        void Pause(Transform parent)
        {
            RectTransform rt = UiRect("Pause Button", parent, true);
            bool fresh = _fresh;
            Image bg = Get<Image>(rt.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 2.6666667f;
                bg.color = Hex("1d2232", 1f);
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(rt.gameObject);
                h.padding = new RectOffset(14, 14, 11, 11);
                h.spacing = 10f;
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }
            StrokeChild(rt, new Color(1f, 1f, 1f, 0.1f), 12f);
            RectTransform iconRt = UiRect("Icon", rt, true);
            bool iconFresh = _fresh;
            Image icon = Get<Image>(iconRt.gameObject);
            if (iconFresh)
            {
                LayoutElement le = Get<LayoutElement>(iconRt.gameObject);
                le.preferredHeight = le.minHeight = 20f;
                le.preferredWidth = le.minWidth = 20f;
                icon.preserveAspect = true;
                icon.raycastTarget = false;
            }
            // Created with the running-state label; the icon sprite is left unset here and is
            // filled in when UpdatePauseUI runs.
            TextMeshProUGUI label = Txt(rt, "থামাও", 18f, CInk, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (_fresh) label.textWrappingMode = TextWrappingModes.NoWrap;
            Button btn = Get<Button>(rt.gameObject);
            if (fresh)
            {
                btn.targetGraphic = bg;
                ColorBlock cb = btn.colors;
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cb.colorMultiplier = 1.3f;
                cb.fadeDuration = 0.12f;
                btn.colors = cb;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            btn.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(rt.gameObject);
            _pauseBtns.Add(new PauseButton { icon = icon, label = label });
        }

        /// <summary>
        /// Flips the one shared pause flag and redraws every pause button, so the buttons on
        /// different panels stay in step.
        /// </summary>
        void TogglePause()
        {
            _paused = !_paused;
            UpdatePauseUI();
        }

        void UpdatePauseUI()
        {
            // The icon shows the action a click will take: the play icon while paused and the
            // pause icon while running. Both sprites are requested on every call through
            // PersistSprite.
            Sprite pauseIcon = PersistSprite("sprite_icon_27", () => AtomicModelIcons.Paint(27, Color.white, 96), 0f);
            Sprite playIcon = PersistSprite("sprite_icon_28", () => AtomicModelIcons.Paint(28, Color.white, 96), 0f);
            foreach (PauseButton pb in _pauseBtns)
            {
                if (pb.icon) pb.icon.sprite = _paused ? playIcon : pauseIcon;
                if (pb.label) pb.label.text = P(_paused ? "চালাও" : "থামাও");
            }
        }

        /// <summary>
        /// Trails are shown only when the switch is on and the solar comparison is off, so turning
        /// trails on while in solar view hides them until that view is left.
        /// </summary>
        void ToggleTrails()
        {
            _trailsOn = !_trailsOn;
            SetSwitch(_tTrail, _trailsOn);
            foreach (Orbit o in _orbits)
                foreach (Electron e in o.electrons)
                    ShowTrail(e, _trailsOn && !_solar);
        }

        /// <summary>
        /// Returns the card itself rather than its title, so callers can add InfoRow, InfoNote or
        /// InfoStack children under the "Heading" text.
        /// </summary>
        RectTransform InfoCard(Transform parent, string title)
        {
            RectTransform rt = UiRect("Info Card", parent, true);
            bool fresh = _fresh;
            Image bg = Get<Image>(rt.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 2.6666667f;
                bg.color = CPanelCard;
                VLayout(rt, 8f, new RectOffset(14, 14, 12, 14)).childAlignment = TextAnchor.UpperLeft;
            }
            StrokeChild(rt, new Color(1f, 1f, 1f, 0.06f), 12f);
            Txt(rt, title, 15f, Fade(CStageInk, 0.6f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
            return rt;
        }

        /// <summary>
        /// Returns only the value text so the caller can update the number later while the label
        /// stays fixed.
        /// </summary>
        TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            RectTransform row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");
            RectTransform dotRt = UiRect("Dot", row, true);
            bool fresh = _fresh;
            Image dotImg = Get<Image>(dotRt.gameObject);
            if (fresh)
            {
                LayoutElement le = Get<LayoutElement>(dotRt.gameObject);
                // A dot with zero alpha gets a zero-size layout slot. For example, the Color.clear
                // total row in RuthPanel has no visible dot, while a colored dot takes 12 by 12.
                float size = dot.a > 0f ? 12f : 0f;
                le.preferredHeight = le.minHeight = size;
                le.preferredWidth = le.minWidth = size;
                dotImg.sprite = Round;
                dotImg.color = dot;
                dotImg.raycastTarget = false;
            }
            TextMeshProUGUI labelTxt = Txt(row, label, 17f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(labelTxt.gameObject, 1f);
            TextMeshProUGUI valueTxt = Txt(row, value, 17f, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) valueTxt.textWrappingMode = TextWrappingModes.NoWrap;
            return valueTxt;
        }
    }
}
