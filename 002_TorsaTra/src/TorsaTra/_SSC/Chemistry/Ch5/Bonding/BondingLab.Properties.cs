/*
 * Runs the three property experiments of the bonding lab (melting point, solubility and
 * conduction) and builds the side panels that host them. `_prMode` chooses the experiment: 0 is
 * melting, 1 is solubility, 2 is conduction. Slider, pill and action-button callbacks change the
 * shared `_pr*` state. `UpdateProp` animates that state every frame and, when a timer runs out or
 * a beaker condition is met, writes results into `_prRes`. `PropTable` then copies those results
 * into the grid rows built by `BuildPropInfo`.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3;
using Mathf = UnityEngine.Mathf;

namespace TorsaTra._SSC.Chemistry.Ch5.Bonding
{
    /// <summary>
    /// অধ্যায় ৫.১২ · আয়নিক ও সমযোজী যৌগের বৈশিষ্ট্য — তিনটি পরীক্ষা।
    /// ১) গলনাঙ্ক: তাপ দিয়ে লবণের (আয়নিক) আর ন্যাপথলিনের (সমযোজী) তফাত দেখুন
    /// ২) দ্রাব্যতা: কোনটা পানিতে গলে
    /// ৩) বিদ্যুৎ: কঠিন, বিশুদ্ধ পানি আর দ্রবণে বাল্ব জ্বলে কি না
    /// </summary>
    public partial class BondingLab
    {
        #region Props checks
        /// <summary>
        /// Grades the answer question of the solubility and conduction modes against a fixed
        /// correct set. The melting mode has no question, and each mode is graded only once.
        /// Solubility expects options 0 and 1 together, and conduction expects option 1 alone.
        /// `SetEquals` ignores order, but an extra pick makes the answer wrong.
        /// </summary>
        void PropCheck()
        {
            if (_prMode == 0 || _prDone[_prMode]) return;
            HashSet<int> need = _prMode == 1 ? new HashSet<int> { 0, 1 } : new HashSet<int> { 1 };
            bool ok = need.SetEquals(_prChosen[_prMode]);
            // The mode is marked done before the feedback is shown, so pressing check again
            // returns early.
            _prDone[_prMode] = true;
            if (_prMode == 1)
            {
                Note(_prMsg, (ok ? "<b>ঠিক!</b> " : "<b>প্রায়!</b> ") +
                    "লবণ আর চিনি গলে যায়, ন্যাপথলিন নয়। এবার একটি একটি করে পানিতে দিয়ে দেখুন।", ok ? 1 : 2);
            }
            else
            {
                Note(_prMsg, (ok ? "<b>ঠিক!</b> " : "<b>প্রায়!</b> ") +
                    "শুধু লবণ-পানিতে জ্বলবে। \"পানি + লবণ\"-এ সুইচ অন রেখে চামচে চামচে লবণ দিয়ে দেখুন।", ok ? 1 : 2);
            }
            PropAsk();
        }

        /// <summary>state at T</summary>
        static string Phase(float T, float mp, float bp)
        {
            // Vapour is tested before liquid so that a temperature above both thresholds is not
            // reported as liquid. Both comparisons are inclusive: at exactly 801 salt is already
            // liquid.
            if (T >= bp) return "বাষ্প";
            if (T >= mp) return "তরল";
            return "কঠিন";
        }
        #endregion

        #region Props mode 1 — melting points
        string PropMpCap()
        {
            // The caption shows the rounded temperature, but the phases use the unrounded `_prT`.
            // So 800.6 shows as 801 while salt still reads solid.
            int v = Mathf.RoundToInt(_prT);
            return "তাপমাত্রা " + BondingContent.Bn(v) + "°C · লবণ: <b>" + Phase(_prT, 801f, 1413f) +
                   "</b> · ন্যাপথলিন: <b>" + Phase(_prT, 80f, 218f) + "</b>";
        }
        /// <summary>
        /// Slider callback. Each milestone key is added to `_prEv`, and its message runs only when
        /// that add reports a new key, so each one fires once until `PropAgain` clears the set. A
        /// jump from 20 to 1000 in one step runs all three blocks in order: 80, 218, 801.
        /// </summary>
        void OnTemp(float v)
        {
            _prT = v;
            SetText(_prTv, BondingContent.Bn(Mathf.RoundToInt(v)) + "°C");
            ShowTip(PropMpCap());
            if (_prT >= 80f && _prEv.Add("n80"))
            {
                _prRes["mpC"] = "নিম্ন (ন্যাপথলিন ৮০°C)"; PropTable();
                Note(_prMsg, "<b>ন্যাপথলিন গলে গেল!</b> মাত্র ৮০°C-এ, অণুর মাঝের টান দুর্বল। " +
                    "লবণ এখনো শক্ত কঠিন! আরও বাড়ান।", 1);
                Burst(new Vector3(2.3f, -0.4f, 0), Hex("e9ecef"), 20, 1.6f, 0.22f, 0.6f);
            }
            if (_prT >= 218f && _prEv.Add("n218"))
                Note(_prMsg, "<b>ন্যাপথলিন ফুটছে!</b> ২১৮°C-এ বাষ্প হয়ে উড়ে যাচ্ছে।", 0);
            if (_prT >= 801f && _prEv.Add("s801"))
            {
                _prRes["mpI"] = "উচ্চ (লবণ ৮০১°C)"; PropTable();
                Note(_prMsg, "<b>লবণ গলতে লাগল ৮০১°C!</b> ন্যাপথলিনের ১০ গুণ। আয়নিক যৌগের গলনাঙ্ক ও " +
                    "স্ফুটনাঙ্ক (লবণ ১৪১৩°C) অনেক বেশি।", 1);
                Burst(new Vector3(-2.3f, -0.4f, 0), CGold, 30, 2.0f, 0.26f, 0.8f);
                Celebrate(Vector3.zero);
            }
        }
        #endregion

        #region Props mode 2 — solubility
        /// <summary>
        /// Selects substance `i` and puts it back above the water. `_prSolT = -1` means "not
        /// dropped yet", which keeps `UpdateProp` from timing the dissolve.
        /// </summary>
        void LoadSol(int i)
        {
            _prSol = i;
            if (_prSolPills != null) for (int k = 0; k < _prSolPills.Count; k++) SetPillOn(_prSolPills[k], k == i);
            BeakerLoad(_prBK, Sol[i], false, false, false);
            _prBK.el.gameObject.SetActive(false);
            _prSolT = -1f;
            SetPillDisabled(_prDrop, false);
            ShowTip(Sol[i].n + " পানির ওপরে। \"পানিতে দিন\" চাপুন।");
            PropActions();
        }
        void PropDrop()
        {
            // Ignored outside solubility mode, and ignored once dropped (`_prSolT >= 0`), so a
            // second press can't restart the two-second timer.
            if (_prMode != 1 || _prSolT >= 0f) return;
            BeakerDrop(_prBK);
            SetPillDisabled(_prDrop, true);
            _prSolT = 0f;
            PropGuide();
        }
        #endregion

        #region Props mode 3 — conduction
        /// <summary>
        /// Sets up conduction condition `i`: 0 is a solid salt lump, 1 is pure water, 2 is a sugar
        /// solution.
        /// </summary>
        void LoadCond(int i)
        {
            _prCond = i;
            if (_prCondPills != null) for (int k = 0; k < _prCondPills.Count; k++) SetPillOn(_prCondPills[k], k == i);
            if (i == 0) BeakerLoad(_prBK, Sol[0], true, false, false);        // a solid LUMP of salt
            else if (i == 1) BeakerLoad(_prBK, Sol[0], false, true, false);   // bare water
            else BeakerLoad(_prBK, Sol[1], false, false, true);               // a sugar solution
            _prBK.el.gameObject.SetActive(true);
            _prSpoons = 0;
            // -1 can never equal a real ion count, so the first on-frame in `UpdateProp` always
            // refreshes the tip.
            _prLastIons = -1;
            // Cancels any pending switch result from the previous condition. `_prLit` is reset so
            // the bulb-lights message can fire again.
            _prSwT = -1f;
            _prLit = false;
            ShowTip(i == 1 ? "বিশুদ্ধ পানি। সুইচ অন করুন, তারপর চামচে চামচে লবণ দিন।"
                           : CondNames[i] + " · দুই পাত ব্যাটারি আর বাল্বের সাথে যুক্ত। সুইচ অন করুন।");
            PropActions();
        }
        void PropSpoon()
        {
            // Salt can be spooned only into the pure-water condition of conduction mode, at most
            // five spoons.
            if (_prMode != 2 || _prCond != 1 || _prSpoons >= 5) return;
            BeakerSpoon(_prBK, Sol[0]);
            _prSpoons++;
            if (!_prBK.on) Note(_prMsg, "লবণ দিলেন। সুইচ অন করলে বাল্ব কেমন জ্বলে দেখুন।", 0);
            PropActions();
        }
        void PropSwitch()
        {
            if (_prMode != 2) return;
            _prBK.on = !_prBK.on;                   // the off instant costs nothing, so no lag for it
            // Turning on arms a 1.2 s delay before `PropSwitchResult` runs. Turning off sets -1,
            // which cancels a pending result.
            _prSwT = _prBK.on ? 1.2f : -1f;
            PropActions();
        }
        /// <summary>
        /// Called from `UpdateProp` when the switch delay expires, and only while the switch is
        /// still on. Conditions 0 and 2 count as done here. The water condition counts as done only
        /// when ions appear in `UpdateProp`.
        /// </summary>
        void PropSwitchResult()
        {
            if (!_prBK.on) return;
            if (_prCond != 1) _prCondDone.Add(_prCond);
            if (_prCond == 1)
            {
                if (BeakerIons(_prBK) == 0)
                    Note(_prMsg, "জ্বলল না! এখনো শুধু বিশুদ্ধ পানি, আয়ন নেই। এবার \"এক চামচ লবণ\" দিন।", 2);
            }
            else if (_prCond == 0)
            {
                // Written only if absent, so it never replaces the "conducts in solution" result
                // that the water test stores under the same key.
                if (!_prRes.ContainsKey("condI")) _prRes["condI"] = "কঠিন অবস্থায় চলে না";
                Note(_prMsg, "জ্বলল না! কঠিন লবণে আয়ন আছে, কিন্তু কেলাসে আটকানো, নড়তে পারে না।", 2);
            }
            else
            {
                _prRes["condC"] = "চলে না";
                Note(_prMsg, "জ্বলল না! চিনি পানিতে গলেছে, কিন্তু অণু হিসেবে। কোনো আয়ন নেই, তাই আধান বইবার কেউ নেই।", 2);
            }
            PropTable();
        }

        /// <summary>
        /// Row `r` pairs the ionic key `ks[r]` with the covalent key `kc[r]`. The rows are melting,
        /// solubility and conduction. A missing key shows a placeholder. The loop is bounded by
        /// `_prRows.Count` too, so it is harmless before the info panel has built its rows.
        /// </summary>
        void PropTable()
        {
            PropGuide();
            string[] ks = { "mpI", "solI", "condI" }, kc = { "mpC", "solC", "condC" };
            for (int r = 0; r < _prRows.Count && r < 3; r++)
            {
                string v;
                SetText(_prRows[r][1], _prRes.TryGetValue(ks[r], out v) ? v : Q("?"));
                SetText(_prRows[r][2], _prRes.TryGetValue(kc[r], out v) ? v : Q("?"));
            }
        }
        #endregion

        #region Props UI
        void BuildPropControls(Transform content)
        {
            var cv = VBox(content, 10f, "Properties Panel");
            Section(cv, "পরীক্ষা বাছুন");
            var box = VBox(cv, 8f, "Mode Cards"); _prModes = new List<Pill>();
            // `ix` is a per-iteration copy. A C# for-loop variable is shared by all iterations, so
            // capturing `i` directly would make every card call `SetPropMode(3)`.
            for (int i = 0; i < 3; i++) { int ix = i; _prModes.Add(ModeCard(box, BondingContent.PModes[i], -1, () => SetPropMode(ix))); }

            // pane 0: melting points
            var m = Card(cv, "Temperature Card", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 8f);
            // The slider spans 20–1000 °C. That reaches naphthalene's 80 and 218 and salt's 801,
            // but not salt's 1413 boiling point.
            _prTv = SliderRow(m, "তাপমাত্রা", out _prTemp, 20f, 1000f, Hex("ff6b6b"), OnTemp);
            SetText(_prTv, "২০°C");
            _prMpCtl = m.gameObject;

            // pane 1: solubility
            var s = Card(cv, "Substance Card", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 8f);
            Section(s, "পদার্থ বাছুন");
            _prSolPills = PillFlow(s, "Substance Buttons", 3, 1, 18f, LoadSol);
            for (int i = 0; i < 3; i++) SetPillText(_prSolPills[i], Sol[i].n);
            _prSolCtl = s.gameObject;

            // pane 2: conduction (what to test)
            var d = Card(cv, "Condition Card", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 8f);
            Section(d, "কী পরীক্ষা করবেন");
            _prCondPills = PillFlow(d, "Condition Buttons", 3, 1, 18f, LoadCond);
            for (int i = 0; i < 3; i++) SetPillText(_prCondPills[i], CondNames[i]);
            _prCondCtl = d.gameObject;

            // the shared question
            var q = Card(cv, "Ask Card", CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            _prQ = InfoText(q, "", 16f, CInk, "Question");
            _prOpts = PillFlow(q, "Answer Buttons", 3, 0, 17f, PropAnswer);
            _prCheck = MakePill(q, "মিলিয়ে দেখুন", 0, PropCheck, 17f);
            SetPillOn(_prCheck, true);
            NoteCard(cv, out _prMsg);
            Pause(cv);
            // The action buttons are created here once for all three modes. `PropActions` is
            // called after each state change elsewhere in this panel's code.
            _prDrop = ActionButton("পানিতে দিন", PropDrop);
            _prSw = ActionButton("সুইচ অন", PropSwitch);
            _prSpoon = ActionButton("এক চামচ লবণ", PropSpoon);
            _prAgain = ActionButton("আবার শুরু", PropAgain);
            // Slot 2 of `_ctrlRoots` and of `_panes` (in `BuildPropInfo`) holds this part's
            // controls and info.
            _ctrlRoots[2] = cv.gameObject;
        }

        void BuildPropInfo(Transform content)
        {
            var cv = VBox(content, 12f, "Properties Info");
            InfoHeader(cv, "৫.১২ · আয়নিক ও সমযোজী যৌগের বৈশিষ্ট্য", BondingContent.PartTags[2], "তিনটি পরীক্ষায় দুই রকম আচরণ");
            for (int i = 0; i < 3; i++)
            {
                var ib = InfoBlock(cv, "Intro " + (i + 1));
                InfoText(ib, BondingContent.PBody[i], 18f, CInk, "Body");
                _prBodies[i] = ib.gameObject;
            }
            var res = Block(cv, "Results", "ফলাফল");
            GridRow(res, new[] { "পরীক্ষা", "আয়নিক (লবণ)", "সমযোজী" }, true, out _);
            // Cleared first so that rebuilding the panel replaces the rows instead of appending a
            // second set that `PropTable` would ignore.
            _prRows.Clear();
            string[] rw = { "গলনাঙ্ক", "দ্রাব্যতা (পানিতে)", "বিদ্যুৎ পরিবাহিতা" };
            for (int i = 0; i < 3; i++) { List<TextMeshProUGUI> r; GridRow(res, new[] { rw[i], "?", "?" }, false, out r); _prRows.Add(r); }
            _panes[2] = cv.gameObject;
        }
        #endregion

        #region Props update
        void UpdateProp(float dt)
        {
            // Nothing to animate until the beaker exists.
            if (_prBK == null) return;
            float t = Time.time;
            if (_prMode == 0)
            {
                if (dt <= 0f) return;                // editor / idle
                // Frame-rate-independent smoothing factor. At dt = 0.016 it is about 0.039, and at
                // dt = 0.1 it is about 0.22.
                float blend = 1f - Mathf.Exp(-dt * 2.5f);
                // Plate heat ramps from 0 at 20 °C to 1 at 720 °C. For example, 370 °C gives 0.5,
                // so the colour blends 30% toward hot and the emission is scaled by 0.7.
                float heat = Mathf.Min(1f, (_prT - 20f) / 700f);
                Tint(_prPlate, Color.Lerp(Hex("495057"), Hex("c92a2a"), heat * 0.6f), Hex("ff2200") * (heat * 1.4f));
                // `melt` and `vap` scale the solid jitter. Salt's amplitude grows from 0.012
                // toward 0.047 as it nears 801. Naphthalene's amplitude is already at its maximum
                // of 0.065 by 80.
                float melt = _prT / 801f, vap = _prT / 80f;
                foreach (var g in _prSalt)
                {
                    Vector3 dest = _prT >= 801f
                        ? g.liq + new Vector3(Mathf.Sin(t * 1.3f + g.ph) * 0.12f, 0f, Mathf.Cos(t * 1.1f + g.ph) * 0.12f)
                        : g.home + new Vector3(Mathf.Sin(t * 23f + g.ph), Mathf.Sin(t * 19f + g.ph * 2f), Mathf.Sin(t * 17f + g.ph * 3f)) * (0.012f + 0.035f * Mathf.Min(1f, melt));
                    // Above melting, salt drifts to its liquid spot with the time-based blend.
                    // Below melting, a fixed 0.6 per frame keeps the vibration tight around
                    // `home`.
                    g.m.localPosition = Vector3.Lerp(g.m.localPosition, dest, _prT >= 801f ? blend * 0.5f : 0.6f);
                }
                foreach (var g in _prNaph)
                {
                    Vector3 dest;
                    if (_prT >= 218f)
                        dest = g.gas + new Vector3(Mathf.Sin(t + g.ph) * 0.30f, Mathf.Sin(t * 0.7f + g.ph) * 0.30f, 0f);
                    else if (_prT >= 80f)
                        dest = g.liq + new Vector3(Mathf.Sin(t * 1.5f + g.ph) * 0.15f, 0f, Mathf.Cos(t * 1.2f + g.ph) * 0.15f);
                    else
                        dest = g.home + new Vector3(Mathf.Sin(t * 21f + g.ph), Mathf.Sin(t * 18f + g.ph * 2f), Mathf.Sin(t * 15f + g.ph * 3f)) * (0.015f + 0.05f * Mathf.Min(1f, vap));
                    g.m.localPosition = Vector3.Lerp(g.m.localPosition, dest, _prT >= 80f ? blend * 0.6f : 0.6f);
                    // Spin rate is in radians per second, converted to degrees. It is fast once
                    // melted and barely moving when solid.
                    g.m.Rotate(0f, dt * (_prT >= 80f ? 1.2f : 0.05f) * Mathf.Rad2Deg, 0f, Space.Self);
                    // Gas molecules shrink as they rise. For example, y = 2.25 gives 1 − 1.75/3.5
                    // = 0.5. The scale is clamped between 0.25 and 1.
                    float sc = _prT >= 218f ? Mathf.Clamp(1f - (g.m.localPosition.y - 0.5f) / 3.5f, 0.25f, 1f) : 1f;
                    g.m.localScale = Vector3.one * sc;
                }
                return;
            }
            BeakerUpdate(_prBK, dt, t);              // dissolving / electrolysis visuals
            // Counts down the switch delay. `PropSwitchResult` runs on the frame it crosses zero,
            // then the timer sits at or below zero and stays idle.
            if (_prSwT > 0f && dt > 0f) { _prSwT -= dt; if (_prSwT <= 0f) PropSwitchResult(); }
            if (_prMode == 2 && _prCond == 1 && _prBK.on)
            {
                int cnt = BeakerIons(_prBK);
                // Only reacts when the ion count changes, so the tip and notes aren't rebuilt
                // every frame.
                if (cnt != _prLastIons)
                {
                    _prLastIons = cnt;
                    // Brightness starts at 15% for any ions and rises 2.5% per ion. For example,
                    // 10 ions give 40%, and 34 or more give 100%. Zero ions give 0%.
                    int pct = cnt > 0 ? Mathf.RoundToInt(Mathf.Min(1f, 0.15f + cnt / 40f) * 100f) : 0;
                    ShowTip("চামচ " + BondingContent.Bn(_prSpoons) + " · মুক্ত আয়ন " + BondingContent.Bn(cnt) + " · বাল্বের উজ্জ্বলতা <color=#FFD43B><b>" + BondingContent.Bn(pct) + "%</b></color>");
                    if (cnt > 0 && !_prLit)
                    {
                        _prLit = true;
                        _prCondDone.Add(1);
                        // Overwrites the solid-lump text in `condI` with the combined "solution
                        // yes, solid no" result.
                        _prRes["condI"] = "দ্রবণে চলে, কঠিনে নয়"; PropTable();
                        Note(_prMsg, "<b>বাল্ব জ্বলল!</b> লবণ গলে আয়ন মুক্ত হলো: Na<sup>+</sup> যাচ্ছে − পাতে, " +
                            "Cl<sup>−</sup> যাচ্ছে + পাতে। আরও চামচ দিলে আরও উজ্জ্বল হবে।", 1);
                    }
                    if (cnt >= 40 && _prSpoons >= 5)
                        Note(_prMsg, "যত বেশি আয়ন, তত বেশি বিদ্যুৎ, তত উজ্জ্বল বাল্ব!", 1);
                }
            }
            // The rest runs only after a drop in solubility mode. -1 marks both "not dropped" and
            // "finished".
            if (_prSolT < 0f || _prMode != 1 || dt <= 0f) return;
            _prSolT += dt;
            var k = Sol[_prSol];
            // Substances flagged as non-dissolving resolve after 2 s of waiting.
            if (_prSolT > 2f && !k.dis)
            {
                _prSolT = -1f;
                _prSolDone.Add(_prSol);
                // Set only if absent, so it doesn't replace the sugar-exception text.
                if (!_prRes.ContainsKey("solC")) _prRes["solC"] = "সাধারণত হয় না";
                PropTable();
                Note(_prMsg, "ন্যাপথলিন গলল না, যেমন ছিল তেমনই পড়ে রইল। পানির সাথে এর " +
                    "কোনো আকর্ষণ নেই।", 2);
                ShowTip("ন্যাপথলিন: দ্রবীভূত হয়নি");
                return;
            }
            // Dissolving substances resolve when the beaker reports everything dissolved, with no
            // time limit. Index 0 fills the ionic column and any other index fills the covalent
            // column.
            if (k.dis && BeakerDissolvedAll(_prBK))
            {
                _prSolT = -1f;
                _prSolDone.Add(_prSol);
                if (_prSol == 0)
                {
                    _prRes["solI"] = "দ্রবীভূত হয়";
                    Note(_prMsg, "<b>লবণ পুরো গলে গেল!</b> দেখুন, প্রতিটি আয়নের চারপাশে পানির অণু: " +
                        "Na<sup>+</sup>-এর দিকে O প্রান্ত, Cl<sup>−</sup>-এর দিকে H প্রান্ত।", 1);
                }
                else
                {
                    _prRes["solC"] = "সাধারণত হয় না (চিনি ব্যতিক্রম)";
                    Note(_prMsg, "<b>চিনিও গলে গেল!</b> চিনি সমযোজী, কিন্তু এর অণুতে পোলার অংশ আছে, " +
                        "তাই পানি টেনে নেয়। এটি ব্যতিক্রম।", 1);
                }
                PropTable();
                ShowTip(k.n + ": পুরো দ্রবীভূত");
            }
        }
        #endregion

        /// <summary>
        /// Restarts only the current mode's demo. Results already in `_prRes` stay in the table.
        /// </summary>
        void PropAgain()
        {
            if (_prMode == 0)
            {
                _prT = 20f;
                // `SetValueWithoutNotify` moves the slider back without calling `OnTemp`, so no
                // milestone logic runs during the reset.
                if (_prTemp) _prTemp.SetValueWithoutNotify(20f);
                SetText(_prTv, "২০°C");
                // Clearing the event keys lets the 80, 218 and 801 messages fire again on the next
                // heating.
                _prEv.Clear();
                foreach (var g in _prSalt) g.m.localPosition = g.home;
                foreach (var g in _prNaph) { g.m.localPosition = g.home; g.m.localScale = Vector3.one; }
                ShowTip(PropMpCap());
                return;
            }
            if (_prMode == 1) LoadSol(_prSol);
            else LoadCond(_prCond);
        }

        string PropBadge()
        {
            return "পরীক্ষা · " + BondingContent.PModes[_prMode];
        }

        // ---------- theme ----------
        Sprite Round { get { return PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f); } }
        Sprite Bevel { get { return PersistSprite("sprite_bevel", BevelTexture, 34f); } }
        Sprite CardGlow { get { return PersistSprite("sprite_card_glow", CardGlowTexture, 0f); } }
        Sprite StrokeSprite(float mult)
        {
            // The cache key uses the multiplier in hundredths. For example, 1.5 becomes
            // "sprite_stroke_150" with a border of min(12, 2.25) = 2.25. Multipliers that round to
            // the same hundredth share one sprite.
            int m = Mathf.RoundToInt(mult * 100f);
            return PersistSprite("sprite_stroke_" + m, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);
        }
        Sprite IconSprite(int id)
        {
            return PersistSprite("sprite_icon_" + id, () =>
                TorsaTra._SSC.Chemistry.Ch3.Radioactive.RadioactiveIcons.Paint(id, CInk, 96), 0f);
        }

        #region UI
        /// <summary>
        /// Builds or reuses the overlay canvas, then the safe area, the middle model area and both
        /// side panels. `_fresh` is copied right after each `UiRect` call so that the one-time
        /// setup applies only to that newly made object.
        /// </summary>
        void BuildUI()
        {
            var root = UiRect(UiName, transform, true);
            bool fresh = _fresh; _uiRoot = root;
            var canvas = Get<Canvas>(root.gameObject);
            var scaler = Get<CanvasScaler>(root.gameObject);
            Get<GraphicRaycaster>(root.gameObject);
            if (fresh)
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = canvasSortingOrder;
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                // 0.5 weighs screen width and height equally against the 1920×1080 reference.
                scaler.matchWidthOrHeight = 0.5f;
            }
            var safe = UiRect("Safe Area", root, true);
            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);
            _mid = UiRect("Model Area", safe, true); // gap between the side panels; the props live here
            // The model area is inset by each panel's width plus the gap, so the 3D props sit in
            // the space between the panels.
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);
            BuildOverlay();
            BuildInput(safe);
            BuildSide(safe);
        }

        void BuildInput(RectTransform safe)
        {
            var panel = UiRect("Input Panel", safe, true);
            bool f = _fresh;
            var img = Get<Image>(panel.gameObject);
            if (f)
            {
                // Anchored to the left edge at full height with a left pivot, so `sizeDelta.x`
                // alone sets its width.
                panel.anchorMin = new Vector2(0f, 0f); panel.anchorMax = new Vector2(0f, 1f);
                panel.pivot = new Vector2(0f, 0.5f);
                panel.sizeDelta = new Vector2(leftPanelWidth, 0);
                panel.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2f;
                img.color = CStage;
                Depth(img);
            }
            Ch3Layout.PlacePanel(panel, 60f); StrokeChild(panel, Fade(CRim, 1.5f), 16f);
            var content = MakeScroll(panel, out _inputScroll, new RectOffset(16, 16, 16, 18), 12f);
            var badge = UiRect("Badge", content, true); bool ba = _fresh;
            var bi = Get<Image>(badge.gameObject);
            if (ba)
            {
                bi.sprite = Round; bi.type = Image.Type.Sliced; bi.pixelsPerUnitMultiplier = 3.2f;
                bi.color = new Color(1f, 1f, 1f, 0.06f);
                // The badge image ignores raycasts, so clicks pass through to the controls beneath
                // it.
                bi.raycastTarget = false;
                var h = Get<HorizontalLayoutGroup>(badge.gameObject);
                h.padding = new RectOffset(12, 12, 6, 6); h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = true; h.childForceExpandHeight = false;
                Get<LayoutElement>(badge.gameObject).minHeight = 40f;
            }
            _badge = Txt(badge, "", 17f, CStageInk, FontStyles.Normal, TextAlignmentOptions.Left, "Text");
            Rule(content, new Color(1f, 1f, 1f, 0.1f));
            BuildControls(content);
        }

        void BuildSide(RectTransform safe)
        {
            var panel = UiRect("Information Panel", safe, true);
            bool f = _fresh;
            var img = Get<Image>(panel.gameObject);
            if (f)
            {
                // Mirror of the input panel, pinned to the right edge with a right pivot.
                panel.anchorMin = new Vector2(1f, 0f); panel.anchorMax = new Vector2(1f, 1f);
                panel.pivot = new Vector2(1f, 0.5f);
                panel.sizeDelta = new Vector2(rightPanelWidth, 0);
                panel.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2f;
                img.color = CStage;
                Depth(img);
            }
            Ch3Layout.PlacePanel(panel, -50f); StrokeChild(panel, Fade(CRim, 1.5f), 16f);
            var content = MakeScroll(panel, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);
            BuildInfo(content);
        }
        #endregion
    }
}
