/*
 * Runs two lab pages of a partial class. The first is a "life" page with two modes: nails that age
 * along a day slider, and an acid that is neutralised by adding antacid. The second is the setup
 * of a reaction-rate page with a four-tube rack and a particle box. Controls such as sliders,
 * action buttons and ask-card picks change fields like _lfDay, _lfChosen, _lfAdd and _rtPick, and
 * each handler then calls LifeUI or RateUI to move the step guide and pointer. In acid mode, AAdd
 * sets a target pH _lfPhT and UpdateLife eases the shown _lfPh toward it every frame.
 * BuildRateStage creates the rate scene once; ResetRate and SetRtMode then switch between its tube
 * and particle groups.
 */
namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    using System.Collections.Generic;
    using UnityEngine;
    using TMPro;

    public partial class ReactionLab
    {
        // ---------- day slider ----------
        void SetDay(int d, bool user)
        {
            // Clamped to 0..30, the same range given to the slider in BuildLifeControls, so the +5
            // button cannot push past the slider's end.
            _lfDay = Mathf.Clamp(d, 0, 30);
            // Without notify, a change that came from a button or reset moves the slider without
            // firing its callback, which would call SetDay again.
            if (_lfSlider) _lfSlider.SetValueWithoutNotify(_lfDay);
            SetText(_lfDayVal, ReactionContent.Bn(_lfDay) + " দিন");
            string look;
            foreach (var t in _nails)
            {
                // Only "bare", "al" and "cu" age; any other kind keeps its base colour. Al reaches
                // its full 35% blend by day 1.5, and Cu reaches its full 40% blend by day 5.
                var k = t.s.k;
                Color cl;
                if (k == "bare")
                {
                    // f reaches 1 at day 18, so day 9 gives f = 0.5 and a half-way colour blend.
                    float f = Mathf.Min(1f, _lfDay / 18f);
                    cl = Color.Lerp(t.s.c, Hex("7a2e0e", 1f), f);
                    // Flakes are shown in list order; with 8 flakes and f = 0.5, n = 4 and only
                    // the first four are active.
                    int n = Mathf.RoundToInt(t.flakes.Count * f);
                    for (int i = 0; i < t.flakes.Count; i++) t.flakes[i].gameObject.SetActive(i < n);
                }
                else if (k == "al") cl = Color.Lerp(t.s.c, Hex("f1f3f5", 1f), Mathf.Min(1f, _lfDay / 1.5f) * 0.35f);
                else if (k == "cu") cl = Color.Lerp(t.s.c, Hex("5c3317", 1f), Mathf.Min(1f, _lfDay / 5f) * 0.4f);
                else cl = t.s.c;
                // Every renderer of the nail gets the same tint, so the head and shaft change
                // together.
                foreach (var r in t.parts) Tint(r, cl, Color.black);
            }
            // Day 0–1, day 2–9 and day 10 or later each get a different label; the title colour
            // switches at the same day-10 boundary.
            look = _lfDay < 2 ? "চকচকে" : _lfDay < 10 ? "মরিচা ধরছে" : "মরিচায় ক্ষয়";
            SetTitle(ReactionContent.Bn(_lfDay) + " দিন পর · খোলা লোহা: " + look, _lfDay < 10 ? Color.white : Hex("ff8787", 1f));
            ShowTip(ReactionContent.Bn(_lfDay) + " দিন পর · খোলা লোহা: <b>" + look + "</b> · বাকিগুলো সুরক্ষিত");
            // Fires only for user moves at day 20 or later, and the flag keeps it to one showing;
            // reset passes user = false so it never triggers this.
            if (user && _lfDay >= 20 && !_lfRustMsg)
            {
                _lfRustMsg = true;
                Note(_lfMsg, "<b>শুধু খোলা লোহায় মরিচা পড়ল!</b> রং, তেল আর দস্তা বাতাস-পানিকে আটকেছে। Al আর Cu-তে পাতলা অক্সাইড স্তর পড়ে থেমে গেছে। যেকোনো পেরেকে চাপ দিয়ে কারণ জানুন।", 1);
            }
            // The guide depends on _lfDay: day 20 is where step 1 gives way to step 2, so it must
            // be redrawn after every day change.
            LifeUI();
        }

        // ---------- life: ask ----------
        void LfAsk()
        {
            // Rust mode is a multi-select over the names in NL; acid mode is a single choice whose
            // state lives in _lfAcidPick.
            if (_lfMode == 0)
            {
                var names = new string[NL.Length];
                for (int i = 0; i < NL.Length; i++) names[i] = NL[i].n;
                ShowAsk(_lfAsk, _lfRustChecked ? "উত্তর মিলেছে" : "আগে অনুমান করুন",
                    "৩০ দিন পর কোনগুলোতে মরিচা পড়ে ক্ষয় হবে? সব বেছে নিয়ে \"মিলিয়ে দেখুন\" চাপুন।",
                    names, -1, -1);
                // The correct set is {0} alone, which matches the test in LfCheck.
                MarkMulti(_lfAsk.opts, _lfChosen, _lfRustChecked, new[] { 0 });
            }
            else
            {
                // Option 0 is the one LfPick treats as the right guess when it chooses the note
                // style.
                ShowAsk(_lfAsk, "আগে অনুমান করুন",
                    "এসিডে ক্ষার (এন্টাসিড বা চুন) দিলে কী হবে?",
                    new[] { "প্রশমিত হয়ে জ্বালা কমবে", "আরও এসিড হবে", "কিছুই হবে না" }, 0, _lfAcidPick);
            }
            // The check button is shown only in rust mode, and only until the guess has been
            // checked.
            if (_lfCheck != null && _lfCheck.button)
                _lfCheck.button.gameObject.SetActive(_lfMode == 0 && !_lfRustChecked);
        }
        /// <summary>
        /// In rust mode a tap toggles: Remove fails when the index is absent, so the index is added
        /// instead, and a second tap deselects it. Picks are frozen once checked.
        /// </summary>
        void LfPick(int i)
        {
            if (_lfMode == 0)
            {
                if (_lfRustChecked) return;
                if (!_lfChosen.Remove(i)) _lfChosen.Add(i);
                LfAsk(); LifeUI();
                return;
            }
            // In acid mode the first pick sticks; later taps are ignored.
            if (_lfAcidPick >= 0) return;
            _lfAcidPick = i;
            LfAsk();
            Note(_lfMsg, (i == 0 ? "<b>ঠিক অনুমান!</b> " : "<b>দেখা যাক!</b> ") + "নিচের বোতাম চেপে একটু একটু করে দিন।", i == 0 ? 1 : 0);
            LifeUI();
        }
        /// <summary>
        /// Needs at least one chosen nail, then locks the answer. It counts as right only for
        /// exactly {0}, so picking {0, 2} still shows the "let's see" note.
        /// </summary>
        void LfCheck()
        {
            if (_lfRustChecked) return;
            if (_lfChosen.Count == 0) { Note(_lfMsg, "আগে অন্তত একটি পেরেক বেছে নিন।", 2); return; }
            _lfRustChecked = true;
            bool ok = _lfChosen.Count == 1 && _lfChosen.Contains(0);
            LfAsk();
            Note(_lfMsg, (ok ? "<b>ঠিক অনুমান!</b> " : "<b>দেখা যাক!</b> ") + "এবার \"+৫ দিন\" চেপে বা স্লাইডার টেনে দেখুন।", ok ? 1 : 0);
            LifeUI();
        }
        /// <summary>
        /// Works only in rust mode. The shaft list is built in _nails order so the index returned
        /// by Pick maps straight back to _nails.
        /// </summary>
        void LifeClick(Vector2 pos)
        {
            if (_lfMode != 0) return;
            var sh = new System.Collections.Generic.List<Transform>();
            foreach (var t in _nails) sh.Add(t.shaft);
            int k = Pick(pos, sh);
            if (k < 0) return;
            // Setting _lfTapped is what moves LifeUI from guide step 2 to step 3.
            _lfTapped = true;
            // The bare nail (index 0) gets note style 2; the others get style 1.
            Note(_lfMsg, "<b>" + _nails[k].s.n + ":</b> " + _nails[k].s.x, k == 0 ? 2 : 1);
            LifeUI();
        }

        // ---------- life: acid ----------
        void AReset()
        {
            // Destroys every dropped tablet and restarts the count. The current and target pH are
            // both set to the acid's ph0, so nothing eases in afterwards.
            foreach (var tb in _lfTabs) if (tb.t) Zap(tb.t.gameObject);
            _lfTabs.Clear(); _lfAdd = 0;
            // _lfLastPh = -1 is more than 0.05 away from any pH, so the next UpdateLife redraws
            // the caption anyway.
            _lfPh = _lfPhT = AC[_lfAk].ph0; _lfLastPh = -1;
            MarkChoice(_lfAcPills, _lfAk);
            SetPillText(_lfAddBtn, "+ " + AC[_lfAk].it);
            SetText(_lfEq, AC[_lfAk].eq);
            ACap();
        }
        /// <summary>
        /// Clears _lfAcidMsg so the neutralised message can fire again for the newly chosen acid.
        /// </summary>
        void ALoad(int i) { _lfAk = i; _lfAcidMsg = false; AReset(); LifeUI(); }
        void ACap()
        {
            // Maps the pH gap below 7 onto 0..8: pH 1.5 gives 8 ("too much"), pH 4 gives
            // round(4.36) = 4 ("moderate"), pH 7 gives 0. pH above 7 is clamped to 0.
            int pills = Mathf.Max(0, Mathf.RoundToInt((7f - _lfPh) / 5.5f * 8f));
            string v = pills == 0 ? "<color=#8CE99A>নেই ✓</color>" : pills > 5 ? "<color=#FF8787>অনেক বেশি</color>" : pills > 2 ? "<color=#FFA94D>মাঝারি</color>" : "<color=#FFE066>সামান্য</color>";
            // The title colour blends across pH 1.5 to 7, and InverseLerp keeps it inside that
            // span.
            SetTitle(AC[_lfAk].n + " · pH ≈ " + ReactionContent.Bn(_lfPh, "0.0"), Color.Lerp(Hex("ff8787", 1f), Hex("8ce99a", 1f), Mathf.InverseLerp(1.5f, 7f, _lfPh)));
            ShowTip("pH ≈ " + ReactionContent.Bn(_lfPh, "0.0") + " · জ্বালা: <b>" + v + "</b>");
        }
        void AAdd()
        {
            // Capped at 5 additions; past that only a note is shown.
            if (_lfAdd >= 5) { Note(_lfMsg, "আর দেওয়ার দরকার নেই, দ্রবণ এখন নিরপেক্ষ।"); return; }
            _lfAdd++;
            // Odd-numbered additions drop a tablet and even ones a lime ball, so additions 1, 3
            // and 5 are tablets.
            bool tab = _lfAdd % 2 == 1;
            var m = Lit("tablet", Hex("f8f9fa", 1f), 0.2f, 0f, Color.black);
            var t = tab
                ? Solid(_lfAcid, "Tablet", CylMesh, m, Vector3.zero, new Vector3(.44f, .08f, .44f), Quaternion.identity, false)
                : Ball(_lfAcid, "Lime", .14f, () => m, false);
            // Spawned above at y = 1.4; UpdateLife makes it fall.
            t.transform.localPosition = new Vector3(-.6f + Rnd(-.4f, .4f), 1.4f, Rnd(-.3f, .3f));
            _lfTabs.Add(new Tablet { t = t.transform });
            // The target grows linearly and is capped at 7. For example, with ph0 = 2 and step =
            // 1, three additions give a target of 5.
            _lfPhT = Mathf.Min(7f, AC[_lfAk].ph0 + AC[_lfAk].step * _lfAdd);
            LifeUI();
        }

        // ---------- guides ----------
        void LifeUI()
        {
            // Rust mode picks its guide step from progress: 0 before checking, 1 while day < 20, 2
            // until a nail is tapped, and 3 after that.
            if (_lfMode == 0)
            {
                ShowActions(_lfPlus5, _lfRReset);
                string[] steps = {
                    "পেরেক বেছে \"মিলিয়ে দেখুন\" চাপুন",
                    "\"+৫ দিন\" চেপে দিন বাড়ান",
                    "যেকোনো পেরেকে চাপ দিন",
                    "\"এসিডের জ্বালা\" কার্ডে যান"
                };
                if (!_lfRustChecked)
                {
                    Guide(steps, 0);
                    // Points at the check button once anything is chosen; otherwise it points at
                    // the answer options.
                    if (_lfChosen.Count > 0 && _lfCheck != null && _lfCheck.button) PointPanel((RectTransform)_lfCheck.button.transform);
                    else PointPanel(AskTargets(_lfAsk, 6));
                }
                else if (_lfDay < 20)
                {
                    Guide(steps, 1);
                    Point(_lfPlus5);
                }
                else if (!_lfTapped)
                {
                    Guide(steps, 2);
                    PointAll(null, null);
                }
                else
                {
                    Guide(steps, 3);
                    // Points at the second mode button to lead on to acid mode, or at nothing if
                    // the modes are missing.
                    PointPanel(_lfModes != null && _lfModes.Count > 1 ? (RectTransform)_lfModes[1].button.transform : null);
                }
            }
            else
            {
                ShowActions(_lfAddBtn, _lfAReset);
                string[] steps = {
                    "ওপরের প্রশ্নের উত্তর দিন",
                    "নিচের বোতাম চেপে একটু একটু করে দিন",
                    "অন্য উদাহরণ বাছুন"
                };
                // Acid mode uses step 0 before a guess and step 1 until the neutralised message;
                // after that it points at the next acid pill, wrapping to the first after the
                // last.
                if (_lfAcidPick < 0)
                {
                    Guide(steps, 0);
                    PointPanel(AskTargets(_lfAsk, 3));
                }
                else if (!_lfAcidMsg)
                {
                    Guide(steps, 1);
                    Point(_lfAddBtn);
                }
                else
                {
                    Guide(steps, 2);
                    PointPanel(ChoiceAt(_lfAcPills, (_lfAk + 1) % AC.Length));
                }
            }
            UpdateBadge();
        }

        /// <summary>
        /// Per-frame animation, for acid mode only. The loop runs backwards so RemoveAt does not
        /// skip an entry when a destroyed tablet is dropped.
        /// </summary>
        void UpdateLife(float dt)
        {
            if (_lfMode == 0) return;
            for (int i = _lfTabs.Count - 1; i >= 0; i--)
            {
                var tb = _lfTabs[i];
                if (!tb.t) { _lfTabs.RemoveAt(i); continue; }
                // A tablet falls with speed rising by 3 per second until y = -1.45, then shrinks
                // by 40% of its size per second. Below y = -0.4 it falls at a quarter of its speed
                // and spawns bubbles about 6 times per second on average.
                if (tb.t.localPosition.y > -1.45f)
                {
                    tb.v += dt * 3f;
                    float drag = tb.t.localPosition.y < -.4f ? .25f : 1f;
                    tb.t.localPosition += Vector3.down * (tb.v * dt * drag);
                    if (drag < 1f && dt > 0 && Random.value < dt * 6f)
                        Spawn(_view.InverseTransformPoint(tb.t.position),
                            new Vector3(Rnd(-.1f, .1f), .6f, 0), Hex("e7f5ff", 1f), .06f, .6f, .96f);
                }
                else tb.t.localScale *= 1f - dt * .4f;
                tb.t.Rotate(0, dt * 57f, 0, Space.Self);
            }
            // Exponential easing closes the fraction dt*0.8 of the remaining gap each frame, about
            // 1.3% at 60 fps; Min keeps a long frame from overshooting.
            _lfPh += (_lfPhT - _lfPh) * Mathf.Min(1f, dt * .8f);
            var c = PhColor(_lfPh);
            TintColor(_lfBk.liquid, new Color(c.r, c.g, c.b, .42f));
            // The arrow's height is linear in pH: pH 7 puts it at -1.2 + 1.26 = 0.06.
            _lfArrow.localPosition = new Vector3(-.35f, -1.2f + _lfPh * .18f, 0);
            // The caption strings are rebuilt only after the pH has moved more than 0.05, not on
            // every frame.
            if (Mathf.Abs(_lfPh - _lfLastPh) > .05f) { _lfLastPh = _lfPh; ACap(); }
            // Fires once, when the target has reached 5 and the eased value has passed 4.9. It
            // refreshes the guide so step 2 is shown.
            if (_lfPhT >= 5f && _lfPh > 4.9f && !_lfAcidMsg)
            {
                _lfAcidMsg = true;
                Note(_lfMsg, "<b>জ্বালা কমে গেছে!</b> ক্ষার এসিডকে প্রশমিত করেছে: " + AC[_lfAk].eq + "। (ওষুধ সবসময় ডাক্তারের পরামর্শে খাবেন।)", 1);
                Celebrate(Vector3.zero);
                LifeUI();
            }
        }

        // ---------- life badge ----------
        string LifeBadge()
        {
            // The badge text follows the current mode: the day count in rust mode, the chosen
            // acid's name otherwise.
            return _lfMode == 0 ? "মরিচা ও তার প্রতিরোধ · " + ReactionContent.Bn(_lfDay) + " দিন" : "এসিডের জ্বালা কমানো · " + AC[_lfAk].n;
        }

        // ---------- UI: life ----------
        void BuildLifeControls(Transform content)
        {
            // Slot 4 of _ctrlRoots pairs with _panes[4] and PartTags[4] in BuildLifeInfo.
            var box = VBox(content, 10f, "Life Panel");
            _lfModes = Modes(box, new[] { "মরিচা ও তার প্রতিরোধ", "এসিডের জ্বালা কমানো" }, SetLfMode);

            _lfDayBox = VBox(box, 6f, "Days");
            // The slider gives floats; rounding keeps _lfDay whole, and user = true lets the rust
            // message fire.
            _lfDayVal = SliderRow(_lfDayBox, "কত দিন পর", out _lfSlider, 0f, 30f, Hex("a78bfa", 1f), v => SetDay(Mathf.RoundToInt(v), true));

            var names = new string[AC.Length];
            for (int i = 0; i < AC.Length; i++) names[i] = AC[i].n;
            _lfAcPills = Choices(box, "উদাহরণ বাছুন", names, 17f, ALoad, out _lfAcBox);

            _lfAsk = MakeAsk(box, "Ask Card", 6, LfPick);
            // The check pill sits inside the ask card, so it shows and hides with that card.
            _lfCheck = MakePill(_lfAsk.card, "মিলিয়ে দেখুন", 0, LfCheck, 17f);
            NoteCard(box, out _lfMsg);
            Pause(box);
            // Repeated presses stop at 30 because SetDay clamps the day.
            _lfPlus5 = ActionButton("+৫ দিন", () => SetDay(_lfDay + 5, true));
            _lfRReset = ActionButton("আবার শুরু", () => { SetDay(0, false); LifeUI(); });
            _lfAddBtn = ActionButton("+ এন্টাসিড দিন", AAdd);
            // Clears the message flag but keeps _lfAcidPick, so the guess is not asked again.
            _lfAReset = ActionButton("আবার শুরু", () => { _lfAcidMsg = false; AReset(); LifeUI(); });
            _ctrlRoots[4] = box.gameObject;
        }
        /// <summary>
        /// Static text pane. It keeps _lfEq so AReset can swap in the chosen acid's equation.
        /// </summary>
        void BuildLifeInfo(Transform content)
        {
            var box = VBox(content, 12f, "Life Info");
            InfoHeader(box, "৭.৪ · বাস্তব জীবনে রাসায়নিক বিক্রিয়া", ReactionContent.PartTags[4], "মরিচা থামান, জ্বালা কমান");
            var p0 = InfoBlock(box, "Intro");
            _lfBody = InfoText(p0, "লোহা বাতাসের <b>অক্সিজেন</b> আর <b>জলীয় বাষ্পের</b> সাথে বিক্রিয়া করে মরিচা (Fe<sub>2</sub>O<sub>3</sub>·nH<sub>2</sub>O) তৈরি করে। মরিচা ঝাঁঝরা, তাই ভেতরেও বাতাস ঢুকে পুরোটা নষ্ট করে। Al আর Cu-এর ওপর পাতলা অক্সাইড স্তর পড়ে, যা নিজেই ভেতরের ধাতুকে রক্ষা করে।", 18f, CInk, "Body");
            _lfEqBox = Block(box, "Equation", "বিক্রিয়া");
            _lfEq = Big(_lfEqBox, "2Fe + 1.5O<sub>2</sub> + 3H<sub>2</sub>O → 2Fe(OH)<sub>3</sub> → Fe<sub>2</sub>O<sub>3</sub>·nH<sub>2</sub>O", 19f, Color.white, "Equation");
            var p1 = Block(box, "Protect", "মরিচা ঠেকানোর উপায়");
            PointCards(p1, new[] { "রং করা: বাতাস আর পানি আটকায়", "তেল বা গ্রিজ মাখানো: সুচ, যন্ত্রাংশ", "গ্যালভানাইজিং: জিংকের প্রলেপ, টিনের চাল", "Al, Cu: নিজের অক্সাইড স্তরই রক্ষা করে" });
            var p2 = Block(box, "Next Question", "পরের প্রশ্ন");
            InfoText(p2, "মরিচা পড়তে লাগে অনেক দিন, অথচ আতশবাজি ঘটে নিমেষে। বিক্রিয়ার গতি কীসে বাড়ে? \"বিক্রিয়ার হার\" অংশে দেখুন।", 17f, CMuted, "Body");
            _panes[4] = box.gameObject;
        }

        // ---------- rate: stage ----------
        void ClearRateRefs()
        {
            // Only drops the references and empties the lists; no objects are destroyed here.
            _rtT.Clear(); _rtP.Clear(); _rtGas.Clear();
            _rtModes = null; _rtQa.Clear(); _rtMc = _rtMs = null; _rtAsk = null;
            _rtV2 = _rtV4 = _rtReset = _rtCold = _rtHot = _rtPReset = null;
        }
        void BuildRateStage()
        {
            // The rate scene hangs under one root, with tube and particle groups that SetRtMode
            // toggles.
            _rtRoot = Node("Rate Model", _view, true).transform;
            // ---- tube mode ----
            _rtTubes = Node("Test Tubes", _rtRoot).transform;
            Solid(_rtTubes, "Rack Base", BoxMesh, Wood, new Vector3(0, -2.2f, 0), new Vector3(7.4f, .14f, 1.3f), Quaternion.identity, false);
            for (int side = -1; side <= 1; side += 2)
                Solid(_rtTubes, "Rack Rail", BoxMesh, Wood, new Vector3(0, -0.9f, side * .5f), new Vector3(7.4f, .1f, .12f), Quaternion.identity, false);
            for (int sx = -1; sx <= 1; sx += 2)
                for (int sz = -1; sz <= 1; sz += 2)
                    Solid(_rtTubes, "Rack Post", BoxMesh, Wood, new Vector3(sx * 3.62f, -1.55f, sz * .5f), new Vector3(.12f, 1.3f, .12f), Quaternion.identity, false);
            var barBg = Lit("gas_bar_bg", Hex("1b2a2c", 1f), .3f, 0, Color.black);
            var barFill = Lit("gas_bar_fill", Hex("8ce99a", 1f), .5f, 0, Hex("8ce99a", 1f) * .5f);
            // Tubes sit at x = -2.55, -0.85, 0.85 and 2.55. Indices 0–1 are cold, and 2–3 are hot
            // with three steam glows each.
            for (int i = 0; i < 4; i++)
            {
                bool hot = i >= 2;
                var o = new RTube { n = i + 1, hot = hot };
                o.v = MakeTube(_rtTubes, "Tube " + (i + 1), .55f, hot ? Hex("ffc9c9", .35f) : Hex("a5d8ff", .35f));
                o.v.g.localPosition = new Vector3(-2.55f + i * 1.7f, -2.13f, 0);
                var nm = Label(o.v.g, ReactionContent.Bn(i + 1) + " · " + (hot ? "গরম" : "ঠান্ডা"), hot ? Hex("ffc9c9", 1f) : Hex("a5d8ff", 1f), 3.6f, "Name");
                nm.fontStyle = FontStyles.Bold;
                nm.transform.localPosition = new Vector3(0, 3.8f, 0);
                // gas formation bar
                Solid(o.v.g, "Gas Bar", BoxMesh, barBg, new Vector3(0, -.42f, .7f), new Vector3(1.2f, .14f, .06f), Quaternion.identity, false);
                // The fill starts almost zero-wide at the bar's left edge (-0.6); GasLabel grows
                // it.
                o.fill = Solid(o.v.g, "Gas Fill", BoxMesh, barFill, new Vector3(-0.6f, -.42f, .74f), new Vector3(.001f, .12f, .06f), Quaternion.identity, false).transform;
                o.gas = Label(o.v.g, "", Hex("8ce99a", 1f), 3, "Gas"); o.gas.transform.localPosition = new Vector3(0, -.72f, .7f);
                if (hot)
                    for (int j = 0; j < 3; j++)
                    {
                        var s = Glow(o.v.g, Hex("ffffff", .5f), .6f, "Steam");
                        o.steam.Add(s);
                        o.steamR.Add(s.GetComponent<MeshRenderer>());
                    }
                _rtT.Add(o);
            }
            // ---- particle mode ----
            _rtParts = Node("Particles", _rtRoot).transform;
            // The edges outline PB, the same bounds that PtReset places particles in.
            BoxEdges(_rtParts, PB, Hex("9fe6dc", .55f), .025f);
            _rtPartRoot = Node("Particle Set", _rtParts).transform;
            _result3D = ResultLabel(_rtRoot, 2.8f, 8f);
        }
        void ResetRate()
        {
            // -1 marks "no pick yet" in each mode's slot. Temperature restarts at 20.
            _rtPick[0] = _rtPick[1] = -1; _rtTemp = 20; _rtHotMsg = false;
            if (_rtSlider) _rtSlider.SetValueWithoutNotify(_rtTemp);
            RReset(); SetRtMode(0);
        }
        /// <summary>
        /// Mode 0 shows the tubes and the Q&amp;A box; mode 1 shows the particles, the temperature
        /// box and the meters.
        /// </summary>
        void SetRtMode(int m)
        {
            _rtMode = m;
            MarkModes(_rtModes, m);
            _rtTubes.gameObject.SetActive(m == 0);
            _rtParts.gameObject.SetActive(m == 1);
            if (_rtTempBox) _rtTempBox.gameObject.SetActive(m == 1);
            if (_rtQaBox) _rtQaBox.gameObject.SetActive(m == 0);
            if (_rtMeterBox) _rtMeterBox.gameObject.SetActive(m == 1);
            SetText(_rtBody,
                "<b>বিক্রিয়ার হার:</b> একক সময়ে যে পরিমাণ বিক্রিয়ক উৎপাদে পরিণত হয়। AgCl-এর অধঃক্ষেপ পড়ে ১ সেকেন্ডেরও কমে, লোহার সেতুতে মরিচা পড়তে লাগে বহু দিন।" +
                (m == 0 ? "\n" + Q("টেস্টটিউবে আছে কাপড় কাচা সোডা (Na<sub>2</sub>CO<sub>3</sub>)। ১ ও ২-এ ঠান্ডা পানি, ৩ ও ৪-এ গরম পানি।") : ""));
            HideResult(); ResultTo3D("", 0);
            if (m == 0)
            {
                SetExtents(4.2f, 3f);
                SetTitle("চার টেস্টটিউবে সোডা", Color.white);
                ShowTip("সবগুলোতে সোডা (Na<sub>2</sub>CO<sub>3</sub>) · ১, ২ ঠান্ডা পানি · ৩, ৪ গরম পানি");
                Note(_rtMsg, "আগে অনুমান করুন।");
            }
            else
            {
                SetExtents(3.2f, 2.2f);
                // Entering particle mode respawns the particles and reapplies the current
                // temperature.
                PtReset(); SetTemp(_rtTemp);
                Note(_rtMsg, "লাল = এসিডের কণা, সাদা = সোডার কণা। ধাক্কা লাগলেই বিক্রিয়া হয় না, যথেষ্ট জোরে লাগতে হয়।");
            }
            RtAsk(); RateUI();
        }
        void RtAsk()
        {
            // The correct indices passed here (3, which is tube 4, and 0) match the check in
            // RtPickQ.
            if (_rtMode == 0) ShowAsk(_rtAsk, "আগে অনুমান করুন", "ভিনেগার দিলে কোন টেস্টটিউবে সবচেয়ে বেশি বুদবুদ উঠবে?", new[] { "১", "২", "৩", "৪" }, 3, _rtPick[0]);
            else ShowAsk(_rtAsk, "আগে অনুমান করুন", "তাপমাত্রা বাড়ালে কণাদের সংঘর্ষের কী হবে?", new[] { "বেশিবার আর জোরে হবে", "কমে যাবে", "একই থাকবে" }, 0, _rtPick[1]);
        }
        /// <summary>
        /// Each mode has its own slot, and the first pick per slot is final.
        /// </summary>
        void RtPickQ(int i)
        {
            if (_rtPick[_rtMode] >= 0) return;
            _rtPick[_rtMode] = i;
            bool ok = _rtMode == 0 ? i == 3 : i == 0;
            RtAsk();
            Note(_rtMsg, (ok ? "<b>ঠিক অনুমান!</b> " : "<b>দেখা যাক!</b> ") + (_rtMode == 0 ? "বইয়ের মতো ২ আর ৪ নম্বরে ভিনেগার দিন। ১ আর ৩ শুধু পানি, তুলনার জন্য।" : "\"গরম করুন\" চেপে তাপমাত্রা বাড়িয়ে মিটার দেখুন।"), ok ? 1 : 0);
            RateUI();
        }
        /// <summary>
        /// made runs from 0 to 1 and is shown as a percent. The bar width is 1.2*made, and the
        /// centre -0.6 + f/2 keeps the left edge fixed: made 0.5 gives f = 0.6, spanning -0.6..0.
        /// </summary>
        void GasLabel(RTube o)
        {
            SetLabel(o.gas, o.vin ? "CO<sub>2</sub> " + ReactionContent.Bn(Mathf.RoundToInt(o.made * 100)) + "%" : "শুধু পানি", o.vin ? Hex("8ce99a", 1f) : Hex("adb5bd", 1f));
            // A floor of .001 keeps the scale from being zero.
            float f = Mathf.Max(.001f, 1.2f * o.made);
            o.fill.localScale = new Vector3(f, .12f, .06f); o.fill.localPosition = new Vector3(-0.6f + f * .5f, -.42f, .74f);
        }
        /// <summary>
        /// Runs once per tube; later calls return early. The burst point is the tube mouth,
        /// converted to view space.
        /// </summary>
        void AddVin(int i)
        {
            var o = _rtT[i];
            if (o.vin) return;
            o.vin = true; o.rem = 1;
            TintColor(o.v.liquid, o.hot ? Hex("ffd8a8", .38f) : Hex("d0ebff", .38f));
            Burst(_view.InverseTransformPoint(o.v.g.TransformPoint(new Vector3(0, 3.5f, 0))), Color.white, 12, 1f, .1f, .4f);
            GasLabel(o); RateUI();
        }
        /// <summary>
        /// Restores every tube's water colour and destroys its bubbles; _rtAll = false hides the
        /// answers again.
        /// </summary>
        void RReset()
        {
            foreach (var o in _rtT)
            {
                o.vin = false; o.rem = o.made = 0;
                foreach (var b in o.bub) if (b) Zap(b.gameObject);
                o.bub.Clear();
                TintColor(o.v.liquid, o.hot ? Hex("ffc9c9", .35f) : Hex("a5d8ff", .35f));
                GasLabel(o);
            }
            _rtAll = false; QaDraw();
        }
        void QaDraw()
        {
            // Bounded by both counts, so a mismatch between labels and questions cannot index past
            // either array.
            for (int i = 0; i < _rtQa.Count && i < ReactionContent.RtQ.Length; i++)
                SetText(_rtQa[i], ReactionContent.Bn(i + 1) + ". " + ReactionContent.RtQ[i] + "\n<color=#8CE99A><b>" + (_rtAll ? ReactionContent.RtA[i] : "?") + "</b></color>");
        }

        // ---------- rate: particles ----------
        void SetTemp(int v)
        {
            // Clamped to 5..95; the title colour fraction is (T-5)/90, so 50 °C gives 0.5.
            _rtTemp = Mathf.Clamp(v, 5, 95);
            if (_rtSlider) _rtSlider.SetValueWithoutNotify(_rtTemp);
            SetText(_rtTempVal, ReactionContent.Bn(_rtTemp) + "°C");
            SetTitle("কণার চোখে · " + ReactionContent.Bn(_rtTemp) + "°C", Color.Lerp(Hex("74c0fc", 1f), Hex("ff8787", 1f), (_rtTemp - 5f) / 90f));
            RateUI();
        }
        void PtReset()
        {
            // Destroys the old particles and gas objects before respawning.
            foreach (var p in _rtP) if (p.t) Zap(p.t.gameObject);
            _rtP.Clear();
            foreach (var g in _rtGas) if (g.Key) Zap(g.Key.gameObject);
            _rtGas.Clear(); _rtColl.Clear(); _rtSucc.Clear();
            const int N = 44;
            // Odd indices are acid, so the 44 particles split 22 and 22. Each gets a random spot
            // in ±PB and a random unit direction.
            for (int i = 0; i < N; i++)
            {
                bool acid = i % 2 == 1;
                var mr = acid
                    ? Ball(_rtPartRoot, "Acid", .13f, () => Lit("p_acid", Hex("ff6b6b", 1f), .7f, .05f, Hex("ff6b6b", 1f) * .3f), false)
                    : Ball(_rtPartRoot, "Soda", .17f, () => Lit("p_soda", Hex("e9ecef", 1f), .7f, .05f, Color.black), false);
                mr.transform.localPosition = new Vector3(Rnd(-PB.x, PB.x), Rnd(-PB.y, PB.y), Rnd(-PB.z, PB.z));
                _rtP.Add(new Ptc { t = mr.transform, acid = acid, v = Random.onUnitSphere });
            }
            // Both meters restart at zero to match the empty collision lists.
            SetMeter(_rtMc, 0, "০");
            SetMeter(_rtMs, 0, "০");
        }
    }
}
