/*
 * Runs the electrochemical-series race animation, builds the water-electrolysis controls and info
 * pane, supplies reusable UI builders (stepper, slider, mass/atomic notation, fact card, chip
 * flow, note card) and handles the component lifecycle. A static hook scans every loaded scene,
 * and each later one, for transforms whose trimmed name is in PartObjects and that have a "Target"
 * child, and adds an ElectroLab to each with its part index. OnEnable then syncs the part, builds
 * the UI and opens the tab in that order, and OnDestroy destroys everything in _owned. In the
 * builders, layout and style settings are applied only when _fresh is set, while listeners and
 * returned handles are wired on every call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Script.NewInputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    public partial class ElectroLab : MonoBehaviour
    {
        /// <summary>
        /// Advances the race clock by dt and slides both ion objects from from[k] toward to[k] with
        /// an eased factor. The winner moves at 0.6 per unit of time capped at 1, so it arrives at
        /// t ≈ 1.67. The loser moves at 0.42 capped at 0.7, so it stalls 70% of the way. At t = 1
        /// the factors are 0.6 and 0.42; at t = 2 they are 1 and 0.7.
        /// </summary>
        void UpdateSeries(float dt)
        {
            SeRace r = _seRace;
            // Stops when no race is running, or when either ion object is missing or destroyed,
            // since Unity objects test false once destroyed.
            if (r == null || !r.ga || !r.gb) return;
            r.t += dt;
            for (int k = 0; k < 2; k++)
            {
                SeNode n = k == 0 ? r.a : r.b;
                Transform tr = k == 0 ? r.ga : r.gb;
                bool u = n == r.w;
                float cap = u ? 1f : 0.7f;
                float f = Mathf.Min(cap, r.t * (u ? 0.6f : 0.42f));
                tr.localPosition = Vector3.Lerp(r.from[k], r.to[k], Ease01(Mathf.Min(1f, f)));
                // Once the race is finished, the loser shrinks by 0.5 scale per unit of time down
                // to a floor of 0.6, so from scale 1 it takes 0.8 to settle.
                if (!u && r.fin) tr.localScale = Vector3.one * Mathf.Max(0.6f, tr.localScale.x - dt * 0.5f);
            }
            // This test equals the winner's factor reaching 1. Because r.fin is set right after,
            // the burst, tint, label and callback below run only once per race.
            if (r.fin || r.t * 0.6f < 1f) return;
            r.fin = true;
            Transform win = r.w == r.a ? r.ga : r.gb;
            Burst(SeOff + win.localPosition, Hex("ffe066"), 22, 1.6f, 0.15f, 0.6f);
            Transform core = win.Find("Core");
            if (core) Tint(core.GetComponent<MeshRenderer>(), Hex("ffe066"), Hex("ffe066") * 0.8f);
            // A product of "—" marks an ion that is not discharged; it gets a fixed message in a
            // smaller label (3.8 rather than 5).
            bool nope = r.w.p == "—";
            // The label sits 1.05 units to the left of a cation winner or to the right of an anion
            // winner, 0.3 forward, coloured by the winner's ion kind.
            Tag3D(_seRaceRoot, nope ? "চার্জমুক্ত হয় না" : r.w.p,
                  r.w.cat ? Hex("ffe066") : Hex("c0eb75"), nope ? 3.8f : 5f,
                  win.localPosition + new Vector3(r.w.cat ? -1.05f : 1.05f, 0f, 0.3f)).fontStyle = FontStyles.Bold;
            // The optional callback runs after the finish visuals, and WaUI then refreshes the
            // panel so it reflects the finished race.
            r.cb?.Invoke();
            WaUI();
        }

        // ---------------------------------------------------------------
        // ৮.৩.২ · WATER — electrolysis of acidified water, gas tests,
        //   and the electrochemical-series race between two ions
        // ---------------------------------------------------------------
        void BuildWaControls(Transform content)
        {
            RectTransform col = VBox(content, 10f, "Water Panel");
            // Two modes, the diagram and the series race; the picked index goes to SetWaMode.
            _waModes = Modes(col, new[] { "পানির তড়িৎ বিশ্লেষণ", "কে আগে চার্জমুক্ত?" }, SetWaMode);

            // ---- diagram controls ----
            _waInBox = VBox(col, 8f, "Water Inputs");
            _waDropText = SliderRow(_waInBox, "H<sub>2</sub>SO<sub>4</sub> ফোঁটা", out _waSlider,
                                    0f, 10f, Hex("74c0fc"), WaSetDrops);
            if (_waSlider) _waSlider.wholeNumbers = true;
            // The speed choice is written only when the water-circuit state _waC exists, so
            // picking a speed before it is created is ignored.
            SpeedChoices(_waInBox, s => { if (_waC != null) _waC.spd = s; }, out _waSpeed);

            // ---- series chips ----
            _seInBox = VBox(col, 8f, "Series Inputs");
            Section(_seInBox, "বইয়ের উদাহরণ বাছুন");
            // Seven example chips; SeRoundStart receives the zero-based index, while the labels
            // are numbered from one.
            _seChips = PillFlow(_seInBox, "Examples", 7, 1, 16f, SeRoundStart);
            for (int e = 0; e < 7; e++) SetPillText(_seChips[e], "উদাহরণ " + ElectroContent.Bn(e + 1));

            _waAsk = MakeAsk(col, "Ask Card", 3, WaPickOpt);
            NoteCard(col, out _waMsg);
            Pause(col);

            _waSw = ActionButton("ব্যাটারি চালু করুন", WaToggle);
            _waTh = ActionButton("H<sub>2</sub> নলে জ্বলন্ত কাঠি", WaTestH);
            _waTo = ActionButton("O<sub>2</sub> নলে নিভু-নিভু কাঠি", WaTestO);
            _waRefill = ActionButton("নল আবার ভরুন", WaRefill);
            _seConcBtn = ActionButton("Cl<sup>−</sup> খুব ঘন: বন্ধ", () => SeSetConc(!_seConc));
            // Clears the ion selection, its highlight and any running race. It resets the round
            // index and asks UI only if a round was active (_seRi >= 0), then refreshes.
            _seClearBtn = ActionButton("বাছাই মুছে দিন", () =>
            {
                _seSel.Clear(); SeHighlight(); SeClearRace();
                if (_seRi >= 0) { _seRi = -1; SeAskUI(); }
                WaUI();
            });

            // ---- question bank — check reads activity STATE only ----
            _waQ = NewFlow(_waAsk, _waMsg, "সব অনুমান যাচাই শেষ! ফোঁটা কমবেশি করে দেখুন, গ্যাস তৈরির হার কীভাবে বদলায়।", WaUI, new[]
            {
                new Qs {
                    // Each question's chk polls live activity state rather than the chosen option.
                    // This one is satisfied when the battery is on, no drops are added and _waTOn
                    // exceeds 3. The next one needs _waHv ≥ 0.4, and the third only needs the
                    // hydrogen test to have been run.
                    q = "এসিড না দিয়ে শুধু বিশুদ্ধ পানিতে ব্যাটারি চালু করলে কী হবে?",
                    o = new[] { "প্রায় কিছুই হবে না", "অনেক গ্যাস তৈরি হবে", "পানি গরম হয়ে ফুটবে" }, c = 0,
                    how = "ফোঁটা ০ রেখে \"ব্যাটারি চালু করুন\"।",
                    chk = () => _waC.on && _waDrops == 0 && _waTOn > 3f,
                    dock = () => new[] { _waSw },
                    ex = "বিশুদ্ধ পানিতে আয়ন প্রায় নেই, তাই বিদ্যুৎ প্রায় চলে না। সার্কিট পূর্ণ করতে তরলের ভেতর আয়ন চলতে হয়। এবার বাঁয়ের স্লাইডারে কয়েক ফোঁটা H<sub>2</sub>SO<sub>4</sub> দিন।" },
                new Qs {
                    q = "কয়েক ফোঁটা H<sub>2</sub>SO<sub>4</sub> দিলে কোন নলে বেশি গ্যাস জমবে?",
                    o = new[] { "ক্যাথোডের নলে (H<sub>2</sub>), প্রায় দ্বিগুণ", "অ্যানোডের নলে (O<sub>2</sub>), প্রায় দ্বিগুণ", "দুই নলে সমান" }, c = 0,
                    how = "বাঁয়ে ফোঁটা ৪-৫ দিয়ে ব্যাটারি চালু রাখুন, দুই নলের পানির তল দেখুন।",
                    chk = () => _waHv >= 0.4f,
                    dock = () => !_waC.on ? new[] { _waSw } : null,
                    panel = () => _waDrops != 0 ? null : new[] { _waInBox },
                    ex = "প্রতি ৪টি ইলেকট্রনে ২টি H<sub>2</sub> অণু কিন্তু ১টি O<sub>2</sub> অণু তৈরি হয়। গ্যাসের আয়তন অণুর সংখ্যার সমানুপাতিক, তাই H<sub>2</sub> : O<sub>2</sub> = ২ : ১, পানির সংকেত H<sub>2</sub>O-এর সাথে মিলে যায়। H<sub>2</sub>SO<sub>4</sub> খরচ হয় না, শুধু আয়ন জুগিয়ে পরিবাহিতা বাড়ায়।" },
                new Qs {
                    q = "হাইড্রোজেনের নলের মুখে জ্বলন্ত কাঠি ধরলে কী হবে?",
                    o = new[] { "পপ শব্দ করে জ্বলে উঠবে", "কাঠি নিভে যাবে, কিছু হবে না", "কাঠি আরও উজ্জ্বল হবে" }, c = 0,
                    how = "\"H<sub>2</sub> নলে জ্বলন্ত কাঠি\" চাপুন।",
                    chk = () => _waHTested,
                    dock = () => new[] { _waTh },
                    ex = "হাইড্রোজেন জ্বলে পপ শব্দ হয়। অন্যদিকে অক্সিজেন নিজে জ্বলে না, কিন্তু নিভু-নিভু কাঠিকে আবার জ্বালিয়ে দেয়। \"O<sub>2</sub> নলে নিভু-নিভু কাঠি\" চেপেও দেখুন।" },
            });
            // Slot 2 matches PartTags[2] and _panes[2], so this part's controls and info pane
            // share one index.
            _ctrlRoots[2] = col.gameObject;
        }

        // ---- equations, gas meters and the series examples ----
        void BuildWaInfo(Transform content)
        {
            RectTransform col = VBox(content, 12f, "Water Info");
            InfoHeader(col, "৮.৩.২ · Water · Electrochemical series", ElectroContent.PartTags[2], "পানির তড়িৎ বিশ্লেষণ ও তড়িৎ রাসায়নিক সারি");
            _waInfo = VBox(col, 12f, "Water Blocks");
            RectTransform wh = InfoBlock(_waInfo, "Intro");
            InfoText(wh, "<b>পানি ভেঙে হাইড্রোজেন আর অক্সিজেন</b>", 19f, CGold, "Title");
            InfoText(wh, "প্লাটিনামের দুটি তড়িৎদ্বারের ওপর পানিভর্তি দুটি নল উল্টে রাখা। পানি খুব সামান্য আয়নিত হয়, তাই <b>বিশুদ্ধ পানি প্রায় বিদ্যুৎ অপরিবাহী</b>। কয়েক ফোঁটা সালফিউরিক এসিড দিলে আয়ন বাড়ে, বিদ্যুৎ চলে।\n<color=#FFD43B>4H<sub>2</sub>O ⇌ 4H<sup>+</sup> + 4OH<sup>−</sup></color>", 16f, CInk, "Body");

            RectTransform g = Block(_waInfo, "Gas", "দুই নলের গ্যাস");
            InfoText(g, "<color=#FF8787><b>অ্যানোড (+) · জারণ</b></color>\n4OH<sup>−</sup> → O<sub>2</sub> + 2H<sub>2</sub>O + 4e<sup>−</sup>\n<color=#74C0FC><b>ক্যাথোড (−) · বিজারণ</b></color>\n4H<sup>+</sup> + 4e<sup>−</sup> → 2H<sub>2</sub>", 16f, CInk, "Body");
            // Clearing first keeps a rebuild from stacking duplicate meters. Adding in this order
            // gives O₂, H₂ and current the indices 0, 1 and 2.
            _waMeters.Clear();
            _waMeters.Add(MakeMeter(g, "O<sub>2</sub> আয়তন", Hex("ff8787")));
            _waMeters.Add(MakeMeter(g, "H<sub>2</sub> আয়তন", Hex("a5d8ff")));
            _waMeters.Add(MakeMeter(g, "বিদ্যুৎ প্রবাহ", Hex("ffd43b")));

            _seInfo = VBox(col, 12f, "Series Blocks");
            RectTransform se = InfoBlock(_seInfo, "Intro");
            InfoText(se, "<b>দুই আয়নের দৌড়: কে আগে চার্জমুক্ত হবে?</b>", 19f, CGold, "Title");
            InfoText(se, "সারিতে <b>যে আয়ন নিচে</b>, সে আগে চার্জমুক্ত হয়। ক্যাটায়নের সারিতে নিচের আয়ন আগে ইলেকট্রন নেয় (বিজারিত হয়), অ্যানায়নের সারিতে নিচের আয়ন আগে ইলেকট্রন ছাড়ে (জারিত হয়)। ক্যাটায়ন সারিতে ওপরের ধাতু বেশি সক্রিয়।", 16f, CInk, "Body");
            RectTransform ex = Block(_seInfo, "Examples", "বইয়ের উদাহরণ");
            // The example list starts empty and is filled in elsewhere through _seList.
            _seList = InfoText(ex, "", 16f, CInk, "List");
            InfoText(ex, "সবগুলো শেষ হলে সারির যেকোনো দুটি আয়ন নিজে বেছে দেখুন।", 14f, CMuted, "Hint");
            Memo(col);
            _panes[2] = col.gameObject;
        }
        /// <summary>
        /// Lays out a minus button, a centred label-over-value column and a plus button in one row.
        /// The column is given flex 1, so it takes the width left after the two fixed 54×50
        /// buttons. The returned Stepper exposes the value text and both pills so callers can
        /// update or disable them.
        /// </summary>
        Stepper MakeStepper(Transform parent, string label, UnityAction dec, UnityAction inc)
        {
            RectTransform r = UiRect("Stepper", parent, true);
            Image bg = Get<Image>(r.gameObject);
            if (_fresh) { bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 40f / 15f; bg.color = CPanelCard;
                HorizontalLayoutGroup g = Get<HorizontalLayoutGroup>(r.gameObject); g.padding = new RectOffset(8, 8, 8, 8); g.spacing = 8f; g.childAlignment = TextAnchor.MiddleCenter;
                g.childControlWidth = g.childControlHeight = true; g.childForceExpandWidth = g.childForceExpandHeight = false; Depth(bg, 1); }
            StrokeChild(r, CRim, 12f);

            Pill bm = MakePill(r, "−", 1, dec, 26f); SizeButton(bm, 54f, 50f);
            RectTransform col = VBox(r, 0f, "Value Column");
            if (_fresh) { Flex(col.gameObject, 1f);
                col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter; }
            TextMeshProUGUI tx = Txt(col, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
            if (_fresh) tx.lineSpacing = 0f;
            TextMeshProUGUI vl = Txt(col, "0", 27f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
            if (_fresh) vl.lineSpacing = 0f;
            Pill bp = MakePill(r, "+", 1, inc, 26f); SizeButton(bp, 54f, 50f);
            return new Stepper { value = vl, minus = bm, plus = bp };
        }
        /// <summary>
        /// Pins the button's min and preferred size to the same values and zeroes flexible width,
        /// so the row's layout group cannot stretch or squeeze it. It does nothing for a missing
        /// pill or button.
        /// </summary>
        static void SizeButton(Pill p, float w, float h)
        {
            if (p == null || !p.button) return;
            LayoutElement l = Get<LayoutElement>(p.button.gameObject);
            l.minWidth = l.preferredWidth = w;
            l.minHeight = l.preferredHeight = h; l.flexibleWidth = 0f;
        }

        // ---------------------------------------------------------------
        //  SLIDER — a recessed track with a bright filled section and a
        //  round handle lifted on a soft shadow. The handle travels inside
        //  an inset so it stays clear of both ends. Values snap to whole
        //  numbers.
        // ---------------------------------------------------------------
        Slider MakeSlider(Transform parent, string objName, float min, float max, Color fill,
                          UnityAction<float> onChange)
        {
            // The root is held at 40 px tall; the track, fill and handle are all centred
            // vertically inside it.
            RectTransform rt = UiRect(objName, parent, true);
            if (_fresh) { LayoutElement le = Get<LayoutElement>(rt.gameObject);
                le.minHeight = le.preferredHeight = 40f; }
            // BACKGROUND · a recessed track
            RectTransform bgR = UiRect("Background", rt, true);
            Image bg = Get<Image>(bgR.gameObject);
            if (_fresh) { bgR.anchorMin = new Vector2(0f, .5f); bgR.anchorMax = new Vector2(1f, .5f);
                bgR.pivot = new Vector2(.5f, .5f);
                bgR.sizeDelta = new Vector2(0f, 12f);
                bgR.anchoredPosition = Vector2.zero;
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 40f / 7.5f;
                bg.color = new Color(1f, 1f, 1f, 0.12f); }
            // FILL AREA
            RectTransform area = UiRect("Fill Area", rt, true);
            if (_fresh) { area.anchorMin = new Vector2(0f, .5f); area.anchorMax = new Vector2(1f, .5f);
                area.pivot = new Vector2(.5f, .5f);
                // Width -14 with a -7 shift keeps the left edge flush and pulls the right edge in
                // by 14. On a 300 px slider the fill area spans 286 px, matching the 14 px handle
                // inset on that side.
                area.sizeDelta = new Vector2(-14f, 12f);
                area.anchoredPosition = new Vector2(-7f, 0f); }
            RectTransform fillR = UiRect("Fill", area, true);
            Image fillImg = Get<Image>(fillR.gameObject);
            // The extra 14 px of width makes the rounded fill reach past its computed edge, so its
            // end sits under the handle rather than short of it.
            if (_fresh) { fillR.sizeDelta = new Vector2(14f, 0f);
                fillImg.sprite = Round; fillImg.type = Image.Type.Sliced;
                fillImg.pixelsPerUnitMultiplier = 40f / 7.5f;
                fillImg.color = fill; fillImg.raycastTarget = false; }
            // HANDLE SLIDE AREA · the handle travels inside this inset
            RectTransform slide = UiRect("Handle Slide Area", rt, true);
            // Insetting the handle's travel by 14 px on each side, half of its 28 px width, keeps
            // the handle inside the track at both min and max.
            if (_fresh) Stretch(slide, 14f, 0f, 14f, 0f);
            // HANDLE · round, ringed in the fill colour, lifted on a soft shadow
            RectTransform hRT = UiRect("Handle", slide, true);
            Image hImg = Get<Image>(hRT.gameObject);
            if (_fresh) { hRT.sizeDelta = new Vector2(28f, 0f);
                hImg.sprite = Round; hImg.color = Color.white;
                Shadow lift = hImg.gameObject.AddComponent<Shadow>();
                lift.effectColor = CDrop; lift.effectDistance = new Vector2(0f, -2f); }
            if (_fresh) {
                StrokeChild(hRT, fill, 14f); }

            Slider sl = Get<Slider>(rt.gameObject);
            if (_fresh) { sl.fillRect = fillR; sl.handleRect = hRT;
                sl.targetGraphic = hImg; sl.direction = Slider.Direction.LeftToRight;
                sl.minValue = min; sl.maxValue = max;
                sl.wholeNumbers = true;
                // With navigation off, keyboard or gamepad focus never lands on the slider, so
                // arrow keys cannot change its value.
                sl.navigation = new Navigation { mode = Navigation.Mode.None }; }
            // The listener is added on every call, including when the slider already exists.
            sl.onValueChanged.AddListener(onChange);
            return sl;
        }

        // ---- mass number over atomic number, beside the element symbol ----
        Notation MakeNotation(Transform parent, float size)
        {
            RectTransform row = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            // Negative spacing of 12% of the symbol size pulls the two numbers together. For size
            // 50 they are 21 pt with -6 spacing, stacked right-aligned against the symbol.
            RectTransform nums = VBox(row, -size * .12f, "Numbers");
            if (_fresh) nums.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            TextMeshProUGUI a = Txt(nums, "1", size * .42f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Mass Number");
            TextMeshProUGUI z = Txt(nums, "1", size * .42f, CProton, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Atomic Number");
            TextMeshProUGUI s = Txt(row, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
            if (_fresh) { a.lineSpacing = z.lineSpacing = s.lineSpacing = 0f;
                a.textWrappingMode = z.textWrappingMode = s.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Notation { a = a, z = z, sym = s };
        }

        /// <summary>
        /// The argument order is atomic number, then mass number, while the top text is the mass
        /// number. Missing texts are skipped, and a null Notation is ignored.
        /// </summary>
        static void SetNotation(Notation n, int z, int a, string sym)
        {
            if (n == null) return;
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }

        // ---------------------------------------------------------------
        //  DATUM CARD — a tinted panel card: a pale caption over a big
        //  bold value.
        // ---------------------------------------------------------------
        Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            RectTransform r = UiRect("Fact", parent, true);
            Image bg = Get<Image>(r.gameObject);
            // The multiplier 3.2 sets how tightly the rounded sprite's corners scale on this card.
            if (_fresh) { bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 3.2f;
                bg.color = new Color(1f, 1f, 1f, .05f); bg.raycastTarget = false;
                VLayout(r, 2f, new RectOffset(10, 8, 8, 8)).childAlignment = TextAnchor.UpperLeft;
                Flex(r.gameObject, 1f); }
            StrokeChild(r, CRim, 10f);
            TextMeshProUGUI k = Txt(r, label, 14f, CMuted, FontStyles.Normal,
                                    TextAlignmentOptions.TopLeft, "Label");
            // Label spacing is also applied on an upgrade pass, and the label text is rewritten on
            // every call, so existing cards pick up new captions.
            if (_fresh || _upgrade) k.lineSpacing = 6f;
            k.text = P(label);
            TextMeshProUGUI v = Txt(r, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh) { v.lineSpacing = 0f;
                v.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Fact { value = v };
        }


        // ---- rounded choice chips in a wrapping flow: race starters / example pickers ----
        List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size,
                            Action<int> click)
        {
            RectTransform f = Flow(parent, 7f, 7f, objName);
            List<Pill> p = new List<Pill>();
            // Copying k into idx gives each lambda its own value. Capturing k directly would share
            // one loop variable, and every chip would report count.
            for (int k = 0; k < count; k++) { int idx = k; p.Add(MakePill(f, "", style, () => click(idx), size)); }
            return p;
        }
        TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            TextMeshProUGUI t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }
        RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            RectTransform card = Card(parent, "Note Card", CAccentSoft, 12f,
                new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(card, "", 18f, CInk, "Note");
            return card;
        }
        /// <summary>
        /// Formats with at most four decimals and an invariant "." separator, regardless of the
        /// device's locale: 0.12345 becomes "0.1235" and 2 becomes "2".
        /// </summary>
        static string Pct(double v) { return v.ToString("0.####", CultureInfo.InvariantCulture); }
        public static string[] PartLabels { get { return ElectroContent.PartLabels; } }
        /// <summary>
        /// Runs once after the first scene loads. Removing the handler before adding it prevents a
        /// double subscription, and the loop covers scenes that are already loaded.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Hook()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded; SceneManager.sceneLoaded += OnSceneLoaded;
            for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
        }
        /// <summary>
        /// Returns -1 for a null transform or one without a direct child named "Target". Otherwise
        /// it returns the position of the trimmed name in PartObjects, which is also -1 when the
        /// name is absent.
        /// </summary>
        public static int PartOf(Transform t)
        {
            if (!t || !t.Find("Target")) return -1;
            return Array.IndexOf(PartObjects, t.name.Trim());
        }
        static void OnSceneLoaded(Scene scene, LoadSceneMode mode) { Attach(scene); }
        static void Attach(Scene scene)
        {
            if (!scene.isLoaded) return;
            // Inactive objects are included in the search, and objects that already carry an
            // ElectroLab are skipped, so repeated scans add no duplicates.
            foreach (GameObject r in scene.GetRootGameObjects())
                foreach (Transform t in r.GetComponentsInChildren<Transform>(true))
                {
                    int p = PartOf(t);
                    if (p >= 0 && !t.GetComponent<ElectroLab>())
                        t.gameObject.AddComponent<ElectroLab>().part = p;
                }
        }
        Camera Cam
        {
            get
            {
                // Re-reads Camera.main whenever the cached camera is destroyed or disabled, so a
                // camera swap is picked up on the next access.
                if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main;
                return _cam;
            }
        }
        void Awake()
        {
            // In play mode only, and only when orbiting is requested, the panner is switched to
            // rotate around the screen centre.
            if (!Application.isPlaying) return;
            CameraPanner panner = GetComponent<CameraPanner>();
            if (panner && orbitAroundTarget) panner.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
        }
        void OnEnable()
        {
            // The part is synced before building, so EnsureBuilt and OpenTab work with the index
            // taken from the object's current name.
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }
        void SyncPart()
        {
            int p = PartOf(transform);
            if (p >= 0) part = p;
        }
        void DeferredEnable()
        {
            // An edit-mode counterpart of OnEnable. It bails out if the component has been
            // destroyed or disabled in the meantime, or if play mode is running.
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }
        void OnDisable()
        {
            // Only clears the flash and result overlays, and only in play mode after the UI has
            // been built.
            if (!_uiRoot || !Application.isPlaying) return;
            HideFlash();
            HideResult();
        }
        void OnDestroy()
        {
            // Destroys every still-alive owned object and resets _built, so a later EnsureBuilt
            // starts from scratch.
            foreach (UnityEngine.Object o in _owned) if (o) Zap(o);
            _owned.Clear();
            _built = false;
        }
        static void Zap(UnityEngine.Object o)
        {
            if (!o) return;
            // Destroy is deferred and works only in play mode; in edit mode the object must be
            // removed with DestroyImmediate.
            if (Application.isPlaying) Destroy(o); else DestroyImmediate(o);
        }
        void ResolveFont()
        {
            // An assigned font is kept. Otherwise the first loaded TMP font asset whose name
            // contains the given substring is used, and banglaFont stays null if none matches.
            if (banglaFont) return;
            foreach (TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                if (f && f.name.Contains("SUTOM")) { banglaFont = f; break; }
        }
    }
}
