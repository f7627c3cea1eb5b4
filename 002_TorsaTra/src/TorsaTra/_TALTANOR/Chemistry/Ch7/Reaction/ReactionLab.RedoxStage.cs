/*
 * Builds and drives two lab views. One is a reaction-rate panel with test tubes, a temperature
 * slider and meters. The other is a redox stage with two modes: electrons shuttling between two
 * atoms, and a balance where oxidation numbers are weighed as cubes. Button and click handlers
 * change state, then call RateUI or RedoxUI, which pick the current guide step from that state and
 * point at the next control. In redox mode 0 a prediction (RdPick) must come before RdSend moves
 * electrons from _rdEA into in-flight shots; RdArrive moves each landed shot into _rdEB. In mode
 * 1, OnStep changes x, OnCubes redraws both pans and the equation, and OnCheck records a solved
 * compound.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
#pragma warning disable CS0169, CS0414, CS8618
    public partial class ReactionLab : MonoBehaviour
    {
        /// <summary>
        /// Picks the guide step by testing conditions in order; the first unmet one wins. In mode 0
        /// that order is: question unanswered, tube 2 without vinegar, tube 4 without vinegar, all
        /// done.
        /// </summary>
        void RateUI()
        {
            if (_rtMode == 0)
            {
                ShowActions(_rtV2, _rtV4, _rtReset);
                var s = new[] { "ওপরের প্রশ্নের উত্তর দিন", "২ নম্বরে ভিনেগার দিন", "৪ নম্বরে ভিনেগার দিন", "\"কণার চোখে\" কার্ডে যান" };
                // The Count checks keep the index inside _rtT when it holds fewer entries; a
                // vinegar pill is disabled once its tube already has vinegar.
                SetPillDisabled(_rtV2, _rtT.Count > 1 && _rtT[1].vin);
                SetPillDisabled(_rtV4, _rtT.Count > 3 && _rtT[3].vin);
                // A negative _rtPick[0] means no answer has been recorded for mode 0, so the ask
                // card's four options are pointed at.
                if (_rtPick[0] < 0) { Guide(s, 0); PointPanel(AskTargets(_rtAsk, 4)); }
                else if (!_rtT[1].vin) { Guide(s, 1); Point(_rtV2); }
                else if (!_rtT[3].vin) { Guide(s, 2); Point(_rtV4); }
                else
                {
                    Guide(s, 3);
                    // With _rtAll set, it points at the second mode button, or at null when fewer
                    // than two mode buttons exist; otherwise all pointers are cleared.
                    if (_rtAll) PointPanel(_rtModes != null && _rtModes.Count > 1 ? _rtModes[1].button.transform as RectTransform : null);
                    else PointAll(null, null);
                }
            }
            else
            {
                ShowActions(_rtCold, _rtHot, _rtPReset);
                var s = new[] { "ওপরের প্রশ্নের উত্তর দিন", "\"গরম করুন\" চেপে ৭৫°C-এর ওপরে নিন", "মিটার দেখুন, তারপর \"আবার শুরু\"" };
                // The particle mode keeps its answer in _rtPick[1]. After that, the hot button is
                // pointed at until the integer temperature reaches 75, and only then the meter
                // box.
                if (_rtPick[1] < 0) { Guide(s, 0); PointPanel(AskTargets(_rtAsk, 3)); }
                else if (_rtTemp < 75) { Guide(s, 1); Point(_rtHot); }
                else { Guide(s, 2); PointPanel(_rtMeterBox); }
            }
            UpdateBadge();
        }

        /// <summary>
        /// In mode 0 the badge shows a fixed label; in mode 1 it appends the current temperature
        /// formatted by ReactionContent.Bn.
        /// </summary>
        string RateBadge()
        { return _rtMode == 0 ? "অনুসন্ধান: চার টেস্টটিউব" : "কণার চোখে · " + ReactionContent.Bn(_rtTemp) + "°C"; }

        /// <summary>
        /// Creates the rate controls and stores them in the _rt fields that RateUI and the handlers
        /// read; the panel root is registered in slot 5 of _ctrlRoots.
        /// </summary>
        void BuildRateControls(Transform content)
        {
            var c = VBox(content, 10, "Rate Panel");
            _rtModes = Modes(c, new[] { "অনুসন্ধান: চার টেস্টটিউব", "কেন? কণার চোখে দেখুন" }, SetRtMode);

            _rtTempBox = VBox(c, 6, "Temperature");
            // The slider spans 5 to 95 and its value is rounded before SetTemp, so SetTemp only
            // receives whole degrees.
            _rtTempVal = SliderRow(_rtTempBox, "তাপমাত্রা", out _rtSlider, 5f, 95f, Hex("a78bfa"), v => SetTemp(Mathf.RoundToInt(v)));
            _rtAsk = MakeAsk(c, "Ask Card", 4, RtPickQ);
            NoteCard(c, out _rtMsg);

            var pan = Card(c, "Key Card", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 6);
            Section(pan, "রং চিনুন");
            InfoRow(pan, Hex("a5d8ff"), "১, ২: ঠান্ডা পানি", "", CInk);
            InfoRow(pan, Hex("ffc9c9"), "৩, ৪: গরম পানি", "", CInk);
            InfoRow(pan, Hex("8ce99a"), "সবুজ বার: CO<sub>2</sub> তৈরি", "", CInk);

            // All six action buttons are created here; ShowActions in RateUI decides which three
            // appear for the current mode.
            Pause(c);
            _rtV2 = ActionButton("২ নম্বরে ভিনেগার", () => AddVin(1));
            _rtV4 = ActionButton("৪ নম্বরে ভিনেগার", () => AddVin(3));
            // Each reset runs its own reset and then RateUI, so the guide and pointer follow the
            // cleared state at once.
            _rtReset = ActionButton("আবার শুরু", () => { RReset(); RateUI(); });
            // Cold and hot each move the temperature by 15 from its current value, for example 50
            // becomes 35 or 65 before SetTemp handles it.
            _rtCold = ActionButton("ঠান্ডা করুন", () => SetTemp(_rtTemp - 15));
            _rtHot = ActionButton("গরম করুন", () => SetTemp(_rtTemp + 15));
            _rtPReset = ActionButton("আবার শুরু", () => { PtReset(); RateUI(); });
            _ctrlRoots[5] = c.gameObject;
        }

        /// <summary>
        /// Builds the info pane that matches the rate controls. It holds an intro text, one
        /// question line per ReactionContent.RtQ entry, the collision and success meters, and a
        /// factor list. It is registered in slot 5 of _panes.
        /// </summary>
        void BuildRateInfo(Transform content)
        {
            var c = VBox(content, 12, "Rate Info");
            InfoHeader(c, "৭.৫ · বিক্রিয়ার হার", ReactionContent.PartTags[5], "গরমে বিক্রিয়া দ্রুত হয় কেন?");
            var intro = InfoBlock(c, "Intro");
            _rtBody = InfoText(intro, "<b>বিক্রিয়ার হার:</b> একক সময়ে যে পরিমাণ বিক্রিয়ক উৎপাদে পরিণত হয়। AgCl-এর অধঃক্ষেপ পড়ে ১ সেকেন্ডেরও কমে, লোহার সেতুতে মরিচা পড়তে লাগে বহু দিন।", 18, CInk, "Body");

            _rtQaBox = Block(c, "Book Questions", "বইয়ের প্রশ্নের উত্তর (পরীক্ষা করলে পূরণ হবে)");
            // Clearing first means a rebuild does not keep stale text entries; the lines start
            // empty and are filled elsewhere.
            _rtQa.Clear();
            for (int i = 0; i < ReactionContent.RtQ.Length; i++) _rtQa.Add(InfoText(_rtQaBox, "", 16, CInk, "Item"));

            // _rtMeterBox is the target RateUI points at in the last particle-mode step.
            _rtMeterBox = Block(c, "Per Second", "প্রতি সেকেন্ডে");
            _rtMc = MakeMeter(_rtMeterBox, "সংঘর্ষ", Hex("4dabf7"));
            _rtMs = MakeMeter(_rtMeterBox, "সফল বিক্রিয়া", Hex("8ce99a"));

            var f = Block(c, "Factors", "হার বাড়ায় যা");
            PointCards(f, new[] { "তাপমাত্রা বাড়ালে কণা দ্রুত ছোটে", "ঘনমাত্রা বাড়ালে সংঘর্ষ বেশি হয়", "গুঁড়া করলে পৃষ্ঠতল বাড়ে", "প্রভাবক দিলে কম শক্তিতেই বিক্রিয়া ঘটে" });
            _panes[5] = c.gameObject;
        }

        /// <summary>
        /// Nulls or empties every redox reference and list so a rebuild starts from empty
        /// collections instead of appending to the old ones.
        /// </summary>
        void ClearRedoxRefs()
        {
            _rdA = _rdB = null; _rdEA.Clear(); _rdEB.Clear(); _rdShots.Clear();
            _rdPans.Clear(); _rdStrings.Clear(); _rdStacks.Clear();
            _rdModes = _rdPairPills = _rdOnPills = null; _rdAsk = null; _rdEqLines.Clear(); _rdRows.Clear();
            _rdSend = _rdReset = _rdMinus = _rdPlus = _rdCheck = null;
        }

        // ---------- View 2: oxidation–reduction ----------
        void BuildRedoxStage()
        {
            // The root holds one subtree per mode: _rdE for the electron shuttle and _rdO for the
            // balance. SetRdMode shows only one of them.
            _rdRoot = Node("Redox Model", _view, true).transform;
            _rdE = Node("Electron Transfer", _rdRoot, false).transform;
            _rdO = Node("Balance", _rdRoot, false).transform;

            var dark = Lit("balance_dark", Hex("495057"), 0.65f, 0.7f);
            Solid(_rdO, "Stand", CylMesh, Steel, new Vector3(0, -1.1f, 0), new Vector3(0.18f, 2.6f, 0.18f), Quaternion.identity);
            Solid(_rdO, "Foot", CylMesh, dark, new Vector3(0, -2.42f, 0), new Vector3(1.8f, 0.15f, 1.8f), Quaternion.identity);
            Ball(_rdO, "Pivot", 0.16f, () => Lit("brass", Hex("d9a441"), 0.8f, 0.85f)).transform.localPosition = new Vector3(0, 0.2f, 0);
            _rdBeam = Node("Beam", _rdO, false).transform;
            _rdBeam.localPosition = new Vector3(0, 0.2f, 0);
            Solid(_rdBeam, "Bar", BoxMesh, Lit("beam_steel", Hex("ced4da"), 0.85f, 0.8f), Vector3.zero, new Vector3(5.4f, 0.12f, 0.18f), Quaternion.identity);
            var brass = Lit("pan_brass", Hex("d9a441"), 0.75f, 0.85f);
            // s takes only -1 and then 1, so index 0 of _rdPans, _rdStrings and _rdStacks is the
            // left (positive) pan and index 1 the right (negative) pan; OnCubes depends on that
            // order.
            for (int s = -1; s <= 1; s += 2)
            {
                var pan = Node(s < 0 ? "Left Pan" : "Right Pan", _rdO, false).transform;
                Solid(pan, "Dish", PanMesh, brass, new Vector3(0, -0.1f, 0), new Vector3(2.2f, 1.2f, 2.2f), Quaternion.identity);
                // The string is parented to _rdO rather than the pan and starts at unit scale, so
                // its placement is set elsewhere.
                var str = Solid(_rdO, "String", CylMesh, Lit("string", Hex("adb5bd"), 0.4f, 0.2f), Vector3.zero, Vector3.one, Quaternion.identity).transform;
                var stack = Node("Stack", pan, false).transform;
                var lbl = Label(pan, s < 0 ? "ধনাত্মক (+)" : "ঋণাত্মক (−)", s < 0 ? Hex("a5d8ff") : Hex("ffc9c9"), 3.6f, "Side", false);
                lbl.fontStyle = FontStyles.Bold;
                lbl.transform.localPosition = new Vector3(0, -0.55f, 0);
                _rdPans.Add(pan); _rdStrings.Add(str); _rdStacks.Add(stack);
            }
            _result3D = ResultLabel(_rdRoot, 2.8f, 8);
        }

        /// <summary>
        /// Clears predictions, solved compounds and finished pairs, sets both indices back to 0,
        /// refreshes the table, then enters mode 0, which loads pair 0.
        /// </summary>
        void ResetRedox()
        {
            _rdPick.Clear(); _rdSolved.Clear(); _rdPairsDone.Clear(); _rdPi = 0; _rdOi = 0;
            OnTable();
            SetRdMode(0);
        }

        /// <summary>
        /// Switching mode keeps _rdPi and _rdOi, so the newly shown mode reloads whatever item it
        /// last had. Panel boxes are null-checked because this can run before they exist.
        /// </summary>
        void SetRdMode(int m)
        {
            _rdMode = m;
            MarkModes(_rdModes, m);
            _rdE.gameObject.SetActive(m == 0);
            _rdO.gameObject.SetActive(m == 1);
            if (_rdPairBox) _rdPairBox.gameObject.SetActive(m == 0);
            if (_rdOnBox) _rdOnBox.gameObject.SetActive(m == 1);
            if (_rdEqBox) _rdEqBox.gameObject.SetActive(m == 0);
            if (_rdOnEqBox) _rdOnEqBox.gameObject.SetActive(m == 1);
            if (_rdTableBox) _rdTableBox.gameObject.SetActive(m == 1);
            SetText(_rdBody, m == 0
                ? "ইলেকট্রন <b>ত্যাগ</b> করলে <b>জারণ</b> (জারণ সংখ্যা বাড়ে), ইলেকট্রন <b>গ্রহণ</b> করলে <b>বিজারণ</b> (জারণ সংখ্যা কমে)। যে ইলেকট্রন দেয় সে <b>বিজারক</b>, যে নেয় সে <b>জারক</b>। দুটো একসাথে ঘটে।"
                : "নিরপেক্ষ যৌগে সব জারণ সংখ্যার যোগফল <b>০</b>, আয়নে যোগফল = <b>আয়নের আধান</b>। দাঁড়িপাল্লার বাম পাল্লায় ধনাত্মক, ডান পাল্লায় ঋণাত্মক। x বদলে পাল্লা সমান করুন।");
            HideResult(); ResultTo3D("", 0);
            // Each mode sets its own view extents before loading its current item.
            if (m == 0) { SetExtents(3.6f, 2.4f); RdLoad(_rdPi); }
            else { SetExtents(3.8f, 2.9f); OnLoad(_rdOi); }
        }

        // ----- view 2, mode 0: equation, named components, electron shuttle
        RAtom MkRAtom(string sym, float x, float r)
        {
            // Atoms are created under _rdE, so ClearChildren(_rdE) in RdLoad removes them along
            // with the electrons.
            var a = new RAtom { sym = sym, g = Node("Atom " + sym, _rdE, false).transform };
            a.g.localPosition = new Vector3(x, 0, 0);
            a.m = Atom(a.g, "Core", sym, r);
            return a;
        }

        void OnLabel(RAtom a, int v)
        {
            // Any previous label is destroyed first, so at most one oxidation label sits above an
            // atom. Its colour follows the sign: positive, negative or zero.
            if (a.on) Zap(a.on.gameObject);
            a.on = Label(a.g, "জারণ সংখ্যা " + ReactionContent.On(v), v > 0 ? Hex("a5d8ff") : v < 0 ? Hex("ffc9c9") : Hex("e9ecef"), 4.6f, "Oxidation", false);
            a.on.fontStyle = FontStyles.Bold;
            a.on.transform.localPosition = new Vector3(0, 1.35f, 0);
        }

        /// <summary>
        /// Loads pair i and resets the transfer state; -1 in _rdEqT means the equation writing has
        /// not started, and RdArrive sets it to 0 on completion. Atom A gets p.n electrons in
        /// _rdEA.
        /// </summary>
        void RdLoad(int i)
        {
            _rdPi = i;
            var p = PR[i];
            ClearChildren(_rdE);
            _rdEA.Clear(); _rdEB.Clear(); _rdShots.Clear();
            _rdSent = 0; _rdDone = false; _rdEqT = -1; _rdEqShown = 0;
            _rdA = MkRAtom(p.a, -2.2f, p.ra0);
            _rdB = MkRAtom(p.b, 2.2f, p.rb0);
            OnLabel(_rdA, p.a0);
            OnLabel(_rdB, p.b0);
            for (int k = 0; k < p.n; k++) { var uE = Electron(_rdE, "Electron", 0.11f, CPink); ColorBall(uE, CPink, 1.2f); _rdEA.Add(uE); }
            MarkChoice(_rdPairPills, i);
            // Only the first equation line gets the placeholder; the rest are blanked.
            for (int k = 0; k < _rdEqLines.Count; k++) SetText(_rdEqLines[k], k == 0 ? Q("এখনো কিছু হয়নি") : "");
            SetTitle(p.f);
            ShowTip("<b>" + p.f + "</b> · গোলাপি বিন্দু = " + p.a + "-এর বাইরের ইলেকট্রন");
            Note(_rdMsg, "আগে অনুমান করুন, তারপর ইলেকট্রন পাঠান।");
            RdAsk();
            RedoxUI();
        }

        void RdAsk()
        {
            if (_rdMode == 0)
            {
                var p = PR[_rdPi];
                // predicted is -1 when this pair has no pick yet. Option 0, p.a, is passed as the
                // correct answer.
                int pk; var predicted = _rdPick.TryGetValue(_rdPi, out pk) ? pk : -1;
                ShowAsk(_rdAsk, "আগে অনুমান করুন",
                    "<b>" + p.f + "</b>: কে <b>জারিত</b> হবে, মানে ইলেকট্রন ত্যাগ করবে?",
                    new[] { p.a, p.b }, 0, predicted);
            }
            else
            {
                var c = ON[_rdOi];
                // Mode 1 shows no options; its heading changes once the current compound is in
                // _rdSolved.
                ShowAsk(_rdAsk, _rdSolved.Contains(_rdOi) ? "সমাধান হয়েছে" : "নিজে বের করুন",
                    "<b>" + c.f + "</b>-এ <b>" + c.x + "</b>-এর জারণ সংখ্যা কত? x বদলে দাঁড়িপাল্লা সমান করুন, তারপর \"মিলিয়ে দেখুন\"।",
                    new string[0], -1, -1);
            }
        }

        /// <summary>
        /// Only the first answer for each pair counts, and only in mode 0; index 0 (atom A) is
        /// correct.
        /// </summary>
        void RdPick(int i)
        {
            if (_rdMode != 0 || _rdPick.ContainsKey(_rdPi)) return;
            _rdPick[_rdPi] = i;
            var p = PR[_rdPi];
            bool _ok = i == 0;
            RdAsk();
            Note(_rdMsg, (_ok ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> ") + p.a + " ইলেকট্রন দেবে। এবার নিজে পাঠান, জারণ সংখ্যা কীভাবে বদলায় দেখুন।", _ok ? 1 : 2);
            RedoxUI();
        }

        /// <summary>
        /// Guards run in order: a prediction is required, only one shot may fly at a time, and no
        /// more than p.n electrons may leave. A's number rises as each electron leaves; with a0 = 0
        /// and n = 2 it goes 0, then +1, then +2.
        /// </summary>
        void RdSend()
        {
            var p = PR[_rdPi];
            if (!_rdPick.ContainsKey(_rdPi)) { Note(_rdMsg, "আগে বাম প্যানেলের প্রশ্নের উত্তর দিন।", 2); return; }
            if (_rdShots.Count > 0) return; // still in flight
            if (_rdSent >= p.n) { Note(_rdMsg, p.a + "-এর দেওয়ার মতো আর ইলেকট্রন নেই। \"আবার শুরু\" চাপুন।", 2); return; }
            // The last electron in _rdEA is the one sent, whichever one was clicked.
            var uE = _rdEA[_rdEA.Count - 1];
            _rdEA.RemoveAt(_rdEA.Count - 1);
            _rdSent++;
            OnLabel(_rdA, p.a0 + _rdSent);
            _rdShots.Add(new Shot { b = uE, from = uE.root.localPosition, t = 0 });
            Note(_rdMsg, p.a + " একটি ইলেকট্রন দিল: জারণ সংখ্যা " + ReactionContent.On(p.a0 + _rdSent - 1) + " → " + ReactionContent.On(p.a0 + _rdSent) + " (বাড়ল = <b>জারণ</b>)।", 0);
            RedoxUI();
        }

        /// <summary>
        /// Runs when a shot lands. B's number drops by the count received, so with b0 = 0 and n = 2
        /// it goes -1, then -2. Completion needs both counters at p.n, which only the last landing
        /// meets.
        /// </summary>
        void RdArrive(Shot s)
        {
            var p = PR[_rdPi];
            _rdEB.Add(s.b);
            OnLabel(_rdB, p.b0 - _rdEB.Count);
            Burst(VL(_rdB.g), Hex("8ce99a"), 10, 1.2f, 0.12f, 0.4f);
            if (_rdSent == p.n && _rdEB.Count == p.n)
            {
                _rdDone = true;
                _rdPairsDone.Add(_rdPi);
                _rdA.tag = Label(_rdA.g, "জারিত · বিজারক", Hex("a5d8ff"), 5, "Role", false);
                _rdA.tag.transform.localPosition = new Vector3(0, -1.35f, 0);
                _rdB.tag = Label(_rdB.g, "বিজারিত · জারক", Hex("ffc9c9"), 5, "Role", false);
                _rdB.tag.transform.localPosition = new Vector3(0, -1.35f, 0);
                _rdA.tag.fontStyle = _rdB.tag.fontStyle = FontStyles.Bold;
                _rdEqT = 0; _rdEqShown = 0; // start the completed equation writing on
                // Lines are blanked so the timed writing-on started by _rdEqT begins from empty.
                for (int k = 0; k < _rdEqLines.Count; k++) SetText(_rdEqLines[k], "");
                SetTitle(p.f + " · জারণ-বিজারণ সম্পূর্ণ", Hex("8ce99a"));
                Note(_rdMsg, "<b>জারণ-বিজারণ সম্পূর্ণ!</b> " + p.a + ": " + ReactionContent.On(p.a0) + " → " + ReactionContent.On(p.a0 + p.n) + " (বাড়ল, জারণ, তাই " + p.a + " <b>বিজারক</b>)। " + p.b + ": " + ReactionContent.On(p.b0) + " → " + ReactionContent.On(p.b0 - p.n) + " (কমল, বিজারণ, তাই " + p.b + " <b>জারক</b>)। একজন না নিলে অন্যজন দিতেও পারত না: দুটো একসাথে ঘটে।", 1);
                Celebrate(Vector3.zero);
            }
            else Note(_rdMsg, p.b + " নিল: জারণ সংখ্যা কমল (<b>বিজারণ</b>)। আরও " + ReactionContent.Bn(p.n - _rdSent) + "টি পাঠান।", 0);
            RedoxUI();
        }

        /// <summary>
        /// Only mode 0 responds. A hit on any electron still at A sends one electron through
        /// RdSend, with all its guards.
        /// </summary>
        void RedoxClick(Vector2 pos)
        {
            if (_rdMode != 0) return;
            var o = new List<Transform>();
            foreach (var uE in _rdEA) o.Add(uE.root);
            if (Pick(pos, o) >= 0) RdSend();
        }

        // ----- view 2, mode 1: oxidation numbers on a balance, changing x
        // until both pans are equal
        void OnLoad(int i)
        {
            // x resets to 0 each time a compound is chosen. The known-values note lists each ke/ko
            // pair and adds the ion charge only when q is nonzero.
            _rdOi = i;
            _rdX = 0;
            MarkChoice(_rdOnPills, i);
            var c = ON[i];
            var known = "";
            for (int k = 0; k < c.ke.Length; k++) known += (k > 0 ? ", " : "") + c.ke[k] + " = " + ReactionContent.On(c.ko[k]);
            if (c.q != 0) known += ", আয়নের আধান " + ReactionContent.On(c.q);
            Note(_rdMsg, "জানা মান: " + known + "।");
            OnCubes();
            RdAsk();
            RedoxUI();
        }

        // the weight on each side of the balance
        void OnSums(out int left, out int right)
        {
            // Positive known numbers weigh on the left and others on the right, each times its
            // atom count kn; x times nx goes by its sign. The charge goes on the opposite side, so
            // the pans match exactly when sum(ko·kn) + x·nx equals q. Example: ko = -2, kn = 3, nx
            // = 1, q = -2 puts 6 on the right and 2 on the left, and x = 4 balances at 6 and 6.
            var c = ON[_rdOi];
            left = right = 0;
            for (int k = 0; k < c.ke.Length; k++)
            {
                int n = Mathf.Abs(c.ko[k]) * c.kn[k];
                if (c.ko[k] > 0) left += n; else right += n;
            }
            int xn = Mathf.Abs(_rdX) * c.nx;
            if (_rdX > 0) left += xn; else right += xn;
            if (c.q < 0) left += -c.q;
            if (c.q > 0) right += c.q;
        }

        void OnCubes()
        {
            string Term(int v, int n) { return "(" + (v > 0 ? "+" : "−") + ReactionContent.Bn(Mathf.Abs(v)) + ")×" + ReactionContent.Bn(n); }
            var c = ON[_rdOi];
            // physical cubes — the known components, then (+/−)x·n, then the charge
            var left = new List<KeyValuePair<Color, bool>>();
            var right = new List<KeyValuePair<Color, bool>>();
            // One cube per unit of weight, built by the same rules as OnSums, so the cube counts
            // on each side equal lt and rt.
            for (int k = 0; k < c.ke.Length; k++)
            {
                int n = Mathf.Abs(c.ko[k]) * c.kn[k];
                for (int i = 0; i < n; i++) (c.ko[k] > 0 ? left : right).Add(new KeyValuePair<Color, bool>(ElColor(c.ke[k]), false));
            }
            // The x cubes carry the true flag, which selects a separate material name with a
            // yellow emission.
            for (int i = 0; i < Mathf.Abs(_rdX) * c.nx; i++) (_rdX > 0 ? left : right).Add(new KeyValuePair<Color, bool>(ElColor(c.x), true));
            // The charge adds grey cubes, on the left for a negative ion.
            for (int i = 0; i < Mathf.Abs(c.q); i++) (c.q < 0 ? left : right).Add(new KeyValuePair<Color, bool>(Hex("868e96"), false));
            for (int s = 0; s < 2; s++)
            {
                var st = _rdStacks[s];
                ClearChildren(st);
                var list = s == 0 ? left : right;
                for (int i = 0; i < list.Count; i++)
                {
                    var col = list[i].Key;
                    bool isX = list[i].Value;
                    // Cubes stack in rows of five, with columns centred from -2 to 2. For example,
                    // i = 7 sits in column 0 of row 1, at x = 0 and y = 0.12 + 0.27 = 0.39.
                    var cube = Solid(st, "Cube", BoxMesh, Lit(isX ? "cube_x_" + Key(col) : "cube_" + Key(col), col, 0.55f, 0.1f, isX ? Hex("ffd43b") * 0.45f : Color.black),
                        new Vector3((i % 5 - 2) * 0.27f, 0.12f + (i / 5) * 0.27f, 0), Vector3.one * 0.24f, Quaternion.identity);
                    cube.name = isX ? "X Cube" : "Cube";
                }
            }
            // running equation, and how the two pans compare
            int lt, rt;
            OnSums(out lt, out rt);
            var parts = new List<string>();
            for (int k = 0; k < c.ke.Length; k++) parts.Add(Term(c.ko[k], c.kn[k]));
            // The x term goes after the first known term, or first when there are no known terms.
            parts.Insert(Mathf.Min(1, parts.Count), "<color=#A78BFA><b>(" + (_rdX > 0 ? "+" : _rdX < 0 ? "−" : "") + ReactionContent.Bn(Mathf.Abs(_rdX)) + ")</b></color>×" + ReactionContent.Bn(c.nx));
            // The signed sum uses the same terms as the pans, so the check mark appears exactly
            // when the tip says both pans are equal.
            int sum = _rdX * c.nx;
            for (int k = 0; k < c.ke.Length; k++) sum += c.ko[k] * c.kn[k];
            var equation = string.Join(" + ", parts) + " = " + ReactionContent.Bn(sum) + (sum == c.q ? " = " : " ≠ ") + ReactionContent.Bn(c.q) + (c.q != 0 ? " (আধান)" : "") + (sum == c.q ? " <color=#8CE99A>✓</color>" : "");
            SetText(_rdOnEq, equation);
            SetTitle(c.f + " · " + c.x + " = x = " + ReactionContent.On(_rdX));
            ShowTip("বাম পাল্লায় " + ReactionContent.Bn(lt) + ", ডান পাল্লায় " + ReactionContent.Bn(rt) + (lt == rt ? " · <color=#8CE99A><b>সমান!</b></color>" : ""));
        }

        void OnStep(int d)
        {
            // x stays within -4 to 8 however many times the buttons are pressed.
            _rdX = Mathf.Clamp(_rdX + d, -4, 8);
            OnCubes();
            RedoxUI();
        }

        void OnCheck()
        {
            var c = ON[_rdOi];
            // Only the exact answer counts. On success the compound is marked solved, and the
            // table and ask card are refreshed.
            if (_rdX == c.ans)
            {
                _rdSolved.Add(_rdOi);
                OnTable();
                RdAsk();
                Burst(new Vector3(0, 0.5f, 0), Hex("8ce99a"), 30, 2.4f, 0.18f, 0.8f);
                Celebrate(Vector3.zero);
                // The remark about an average value is added only when x is S with two atoms and
                // an answer of 2.
                Note(_rdMsg, "<b>ঠিক!</b> " + c.f + "-এ " + c.x + "-এর জারণ সংখ্যা <b>" + ReactionContent.On(c.ans) + "</b>। দাঁড়িপাল্লা সমান মানে সব জারণ সংখ্যার যোগফল " + (c.q != 0 ? "আধানের সমান" : "শূন্য") + "।" + (c.ans == 2 && c.nx == 2 && c.x == "S" ? " (এখানে দুটি S-এর গড় মান ধরা হয়েছে।)" : ""), 1);
            }
            else
            {
                int l, r;
                OnSums(out l, out r);
                // Lowering x moves weight from left to right, so a heavier left pan gets the
                // advice to decrease x.
                Note(_rdMsg, "<b>এখনো সমান হয়নি।</b> বামে " + ReactionContent.Bn(l) + ", ডানে " + ReactionContent.Bn(r) + "। " + (l > r ? "বাম দিক ভারী, x কমান।" : "ডান দিক ভারী, x বাড়ান।"), 2);
            }
            RedoxUI();
        }

        void OnTable()
        {
            // Fills column 2 of each row; the loop stops at whichever of the row list and ON is
            // shorter.
            for (int i = 0; i < _rdRows.Count && i < ON.Length; i++) SetText(_rdRows[i][2], _rdSolved.Contains(i) ? "<color=#8CE99A><b>" + ReactionContent.On(ON[i].ans) + "</b></color>" : Q("?"));
        }

        void RedoxUI()
        {
            // Mode 0 follows the steps predict, send, keep sending, then choose another pair. The
            // next pair pill wraps with modulo, so after the last pair it points back to pair 0.
            if (_rdMode == 0)
            {
                ShowActions(_rdSend, _rdReset);
                var s = new[] { "ওপরের প্রশ্নের উত্তর দিন", "\"ইলেকট্রন পাঠান\" চাপুন", "সব ইলেকট্রন পাঠান", "অন্য বিক্রিয়া বাছুন" };
                if (!_rdPick.ContainsKey(_rdPi)) { Guide(s, 0); PointPanel(AskTargets(_rdAsk, 2)); }
                else if (!_rdDone)
                {
                    Guide(s, _rdSent == 0 ? 1 : 2);
                    // While a shot is in flight no pointer is shown, because RdSend ignores
                    // presses until it lands.
                    if (_rdShots.Count > 0) PointAll(null, null); else Point(_rdSend);
                }
                else { Guide(s, 3); PointPanel(ChoiceAt(_rdPairPills, (_rdPi + 1) % PR.Length)); }
            }
            else
            {
                ShowActions(_rdMinus, _rdPlus, _rdCheck);
                SetPillText(_rdMinus, "x কমান (−)");
                SetPillText(_rdPlus, "x বাড়ান (+)");
                var s = new[] { "x বাড়িয়ে বা কমিয়ে পাল্লা সমান করুন", "\"মিলিয়ে দেখুন\" চাপুন", "পরের যৌগ বাছুন" };
                int l, r;
                OnSums(out l, out r);
                // Mode 1 checks solved first, then pan balance, pointing at the minus button when
                // the left pan is heavier.
                if (_rdSolved.Contains(_rdOi)) { Guide(s, 2); PointPanel(ChoiceAt(_rdOnPills, (_rdOi + 1) % ON.Length)); }
                else if (l != r) { Guide(s, 0); Point(l > r ? _rdMinus : _rdPlus); }
                else { Guide(s, 1); Point(_rdCheck); }
            }
            UpdateBadge();
        }
    }
}
