/*
 * Builds the information pane and three-step quiz for the limestone and hydrochloric acid
 * experiment, and the electron configuration section: a 3D atom with a small periodic table, plus
 * a control panel for choosing Z, answering period and group, and forming an ion. Every change of
 * Z goes through CfSetZ, which clears the ion and answer state, redraws labels and refreshes
 * buttons through CfUI. CfAnswer compares the picked period and group with TableContent and
 * records solved elements in _cfSolved. CfMakeIon only sets pending electron counts and starts the
 * _cfIonT timer; each frame UpdateCf animates the electrons and calls CfIonDone, which commits
 * _cfIon. A _cfIonT of -1 means no ion animation is running.
 */
using UnityEngine;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic {
    // =========================================================================
    //  4.3(b) LIMESTONE + HCl → CO2 (flask with thistle funnel and delivery tube)
    //  4.4 electron configuration of a selected element + controls
    // =========================================================================

    public partial class TableLab : MonoBehaviour
    {
        void BuildLbInfo(Transform content)
        {
            // Pane 5's column is stored in _panes[5] at the end. _lbState is kept so other code
            // can rewrite the current-state line while the experiment runs.
            RectTransform col = VBox(content, 12, "CO2 Info");
            InfoHeader(col, "পরীক্ষণ · চিত্র ৪.০৩", TableContent.PartTags[5],
                "CaCO<sub>3</sub> + 2HCl → CaCl<sub>2</sub> + H<sub>2</sub>O + CO<sub>2</sub>");
            RectTransform bState = Block(col, "State", "এখন");
            _lbState = InfoText(bState, "", 15, CTeal, "State");
            RectTransform bF = Block(col, "Steps", "কার্যপদ্ধতি");
            InfoText(bF, "১. গোলতলী ফ্লাস্কে মার্বেলের টুকরো (CaCO<sub>3</sub>) নিন।\n২. থিসল ফানেল ও নির্গম নলসহ কর্ক লাগান।\n৩. নির্গম নলের মুখ গ্যাসজারের তলায় রাখুন।\n৪. ফানেল দিয়ে পানি ঢালুন, যাতে ফানেলের শেষ প্রান্ত ডুবে থাকে।\n৫. এবার লঘু HCl ঢালুন।\n<color=#FFC078>সতর্কতা: থিসল ফানেলের শেষ প্রান্ত সবসময় পানির নিচে ডুবে থাকবে; ফ্লাস্ক স্ট্যান্ডে আটকানো থাকবে।</color>", 15);
            RectTransform bT = Block(col, "Tests", "CO<sub>2</sub>-এর ধর্ম পরীক্ষা");
            InfoText(bT, "<b>রং:</b> বর্ণহীন গ্যাস\n<b>জ্বলন্ত কাঠি:</b> নিভে যায়, আগুন নেভাতে সাহায্য করে\n<b>চুনের পানি:</b> প্রথমে ঘোলা, বেশি CO<sub>2</sub>-তে আবার পরিষ্কার\nCa(OH)<sub>2</sub> + CO<sub>2</sub> → CaCO<sub>3</sub>↓ + H<sub>2</sub>O\nCaCO<sub>3</sub> + H<sub>2</sub>O + CO<sub>2</sub> → Ca(HCO<sub>3</sub>)<sub>2</sub> (দ্রবণীয়)",
                15);
            Memo(col);
            // Each Qs entry carries a question, its options, the index c of the correct option, a
            // hint, and a chk predicate that reports when the matching action is done. dock
            // returns the control to highlight. The first step counts as done once _lbFill passes
            // 0.9, the second when _lbOut is true, the third when _lbCleared is true.
            _lbQ = NewFlow(_lbAsk, _lbMsg,
                "CO<sub>2</sub>-এর সব পরীক্ষা শেষ! চাইলে ডিমের খোসা বা ভিনেগার দিয়ে আবার করুন।", LbUI,
                new Qs
                {
                    q = "গ্যাসজারের মুখ ওপরের দিকে খোলা রেখেও CO<sub>2</sub> জমা হয় কেন?",
                    o = new[] { "CO<sub>2</sub> বাতাসের চেয়ে ভারী, নিচে জমে", "CO<sub>2</sub> বাতাসের চেয়ে হালকা", "CO<sub>2</sub> পানিতে দ্রবীভূত হয় না" },
                    c = 0,
                    how = "ধাপগুলো করে গ্যাসজার ভরতে দেখুন।",
                    chk = () => _lbFill > 0.9f, dock = () => new[] { _lbNext },
                    ex = "CO<sub>2</sub>-এর আণবিক ভর ৪৪, বাতাসের গড় প্রায় ২৯। তাই ভারী CO<sub>2</sub> জারের তলায় জমে বাতাসকে ওপরে ঠেলে দেয় (ধূসর স্তরটা নিচ থেকে উঠছে)।"
                },
                new Qs
                {
                    q = "CO<sub>2</sub> ভরা গ্যাসজারে জ্বলন্ত কাঠি ধরলে কী হবে?",
                    o = new[] { "নিভে যাবে", "আরও জোরে জ্বলবে", "পপ শব্দ হবে" },
                    c = 0,
                    how = "\"জ্বলন্ত কাঠি ধরুন\" চাপুন।",
                    chk = () => _lbOut, dock = () => new[] { _lbSplintBtn },
                    ex = "নিভে গেল: CO<sub>2</sub> নিজে জ্বলে না, দহনেও সাহায্য করে না, আর ভারী বলে আগুনকে ঢেকে অক্সিজেন থেকে আলাদা করে দেয়। তাই অগ্নিনির্বাপক যন্ত্রে CO<sub>2</sub> ব্যবহার হয়।"
                },
                new Qs
                {
                    q = "চুনের পানিতে অনেক বেশি CO<sub>2</sub> চালালে ঘোলা ভাবের কী হবে?",
                    o = new[] { "আবার পরিষ্কার হয়ে যাবে", "আরও ঘোলা হবে" },
                    c = 0,
                    how = "\"চুনের পানিতে CO<sub>2</sub> চালান\" দুইবার চাপুন।",
                    chk = () => _lbCleared, dock = () => new[] { _lbLime },
                    ex = "প্রথমে Ca(OH)<sub>2</sub> + CO<sub>2</sub> → CaCO<sub>3</sub> (সাদা অধঃক্ষেপ), তাই ঘোলা। বেশি CO<sub>2</sub>-তে CaCO<sub>3</sub> + H<sub>2</sub>O + CO<sub>2</sub> → Ca(HCO<sub>3</sub>)<sub>2</sub>, যা দ্রবণীয়, তাই আবার পরিষ্কার।"
                });
            _panes[5] = col.gameObject;
        }

        /// <summary>
        /// Drops every cached reference to the configuration model and panel so a later build can
        /// fill them again. The lists are cleared rather than replaced, so holders of the same list
        /// objects see them empty.
        /// </summary>
        void ClearCfRefs()
        {
            _cfE.Clear(); _cfMini.Clear();
            _cfChips = _cfP = _cfG = null; _cfIonBtn = _cfMinus = _cfPlus = _cfCheck = null; _cfSlider = null;
            for (int k = 0; k < 4; k++) _cfRings[k] = null;
            for (int k = 0; k < 4; k++) _cfShellL[k] = null;
        }

        // atom model ------------------------------------------------------
        void BuildCfStage()
        {
            // The model hangs under _cfRoot at CfOff. The atom sits at CfAtomAt inside it, so
            // world-space effects elsewhere use CfOff + CfAtomAt.
            _cfRoot = Node("Configuration Model", _view).transform;
            _cfRoot.localPosition = CfOff;
            Transform atom = Node("Atom", _cfRoot).transform;
            atom.localPosition = CfAtomAt;
            _cfNucleus = Ball(atom, "Nucleus", 0.42f, () => Lit("cf_nucleus", Hex("e8590c"), 0.35f, 0, Hex("e8590c") * 0.15f)).transform;
            // The nucleus label is found again later by its name "Nucleus Label" under the
            // nucleus's parent, so renaming it would leave the charge text blank.
            Flat(Label(atom, "", Color.white, 2.6f, "Nucleus Label")).transform.localPosition = new Vector3(0, 0, -0.46f);
            // Four rings and labels are built, one per shell K to N. That is enough for Z up to
            // 36, the most the slider and CfSetZ allow. Each shell label sits 0.35 outside its
            // ring radius.
            for (int k = 0; k < 4; k++)
            {
                _cfRings[k] = Ring(atom, "Shell " + (k + 1), CfRing[k], 0.014f, Hex("5c7cfa"));
                FaceRing(_cfRings[k]);
                _cfShellL[k] = Flat(Label(atom, "", Hex("a5d8ff"), 1.9f, "Shell Label " + (k + 1)));
                _cfShellL[k].transform.localPosition = new Vector3(CfRing[k] + 0.35f, -0.2f, 0);
            }
            // Creates a fixed pool of CfPool electron balls up front. UpdateCf hands them out
            // shell by shell and hides the rest, so no objects are created per frame.
            for (int k = 0; k < CfPool; k++)
            {
                _cfE.Add(Electron(atom, "Electron", 0.085f, Hex("74c0fc")));
                _cfAng[k] = 0f;
            }
            _cfName = Flat(Label(atom, "", Hex("ffe066"), 4.6f, "Name"));
            _cfName.transform.localPosition = new Vector3(0, 3.1f, 0); _cfName.fontStyle = FontStyles.Bold;
            _cfConf3D = Flat(Label(atom, "", Hex("dee2e6"), 2.7f, "Configuration"));
            _cfConf3D.transform.localPosition = new Vector3(0, -3.0f, 0);
            _cfCharge = Flat(Label(atom, "", Hex("ff8787"), 3.2f, "Charge"));
            _cfCharge.transform.localPosition = new Vector3(2.2f, 2.4f, 0);
            // small periodic table = position of the selected element
            Transform mt = Node("Mini Table", _cfRoot).transform;
            mt.localPosition = new Vector3(2.9f, 0.2f, 0);
            // One tile for each element from 1 to 36, placed from TableContent.Pos. A tile at
            // column 9.5 and row 2.5 lands at the mini table's origin; columns are spaced 0.47
            // apart and rows 0.52 apart.
            for (int z = 1; z <= 36; z++)
            {
                TableContent.Pos(z, out int period, out int group, out float row, out float col);
                var t = MakeTile(mt, "Mini " + TableContent.Sym[z - 1], z,
                    new Vector3((col - 9.5f) * 0.47f, (2.5f - row) * 0.52f, 0), CatColor(z), 0, 0.46f);
                _cfMini.Add(t);
            }
            // Period label p is placed at height (2.5 - p) * 0.52, the same height as a tile whose
            // row is p, and to the left of the tiles.
            for (int p = 1; p <= 4; p++)
                AxisLabel(mt, TableContent.Bn(p), Hex("ff8787"), 1.9f, new Vector3(-4.35f, (2.5f - p) * 0.52f, 0));
            AxisLabel(mt, "সারণিতে অবস্থান", Hex("f1f3f5"), 2.6f, new Vector3(0, 1.95f, 0));
            Realize(_cfRoot.transform);
        }

        // ---- 4.4 group from the outer shell: s only (rule 1), s + p + 10 (rule 2),
        // s + d of the shell before (rule 3); helium is the exception.
        static int CfRuleGroup(int z, out int rule)
        {
            // Scans the orbital list, reading each name's first character as the shell number and
            // its second as s, p or d. It collects the outer s and p counts and the d count of the
            // shell below. The outer shell number is the number of occupied shells.
            int[] conf = TableContent.Conf(z);
            int per = TableContent.Shells(z).Length;
            int outerS = 0, outerP = 0, outerD = 0;
            for (int k = 0; k < TableContent.Orb.Length; k++)
            {
                int n = TableContent.Orb[k][0] - '0';
                char l = TableContent.Orb[k][1];
                if (n == per && l == 's') outerS = conf[k];
                if (n == per && l == 'p') outerP = conf[k];
                if (n == per - 1 && l == 'd') outerD = conf[k];
            }
            // Helium is checked first because its 1s2 would otherwise fall to rule 1 and give
            // group 2. The p test comes before the d test: with 4s2 4p1 and a full 3d10, the
            // result is 2 + 1 + 10 = 13, not 12. With 4s2 3d6 and no 4p, rule 3 gives 8. With only
            // 3s1, rule 1 gives 1.
            if (z == 2) { rule = 0; return 18; }
            if (outerP > 0) { rule = 2; return outerS + outerP + 10; }
            if (outerD > 0) { rule = 3; return outerS + outerD; }
            rule = 1;
            return outerS;
        }
        string CfRuleText(int z)
        {
            // Repeats the same orbital scan as CfRuleGroup only to get s, p and d for the printed
            // arithmetic. The group and rule number still come from CfRuleGroup, so the two must
            // stay consistent.
            int g = CfRuleGroup(z, out int rule);
            int per = TableContent.Shells(z).Length;
            // recompute the used s/p/d counts only for the description text
            int[] conf = TableContent.Conf(z);
            int s = 0, p = 0, d = 0;
            for (int k = 0; k < TableContent.Orb.Length; k++)
            {
                int n = TableContent.Orb[k][0] - '0';
                if (n == per && TableContent.Orb[k][1] == 's') s = conf[k];
                if (n == per && TableContent.Orb[k][1] == 'p') p = conf[k];
                if (n == per - 1 && TableContent.Orb[k][1] == 'd') d = conf[k];
            }
            string head = "সবচেয়ে বাইরের স্তর " + TableContent.Bn(per) + " → <b>পর্যায় " + TableContent.Bn(per) + "</b>\n";
            switch (rule)
            {
                case 0:
                    return head + "1s<sup>2</sup>: স্তর পূর্ণ, ধর্ম নিষ্ক্রিয় → <b>গ্রুপ ১৮</b> (ব্যতিক্রম)";
                case 1:
                    return head + "বাইরে শুধু s<sup>" + s + "</sup> (নিয়ম ১) → <b>গ্রুপ " + TableContent.Bn(g) + "</b>";
                case 2:
                    return head + "বাইরে s<sup>" + s + "</sup> p<sup>" + p + "</sup> (নিয়ম ২): " + TableContent.Bn(s) + " + " + TableContent.Bn(p) + " + ১০ = <b>গ্রুপ " + TableContent.Bn(g) + "</b>";
                // Rule 3 adds a note for Z 24 and 29, whose 4s holds one electron. For example,
                // with 4s1 3d5 the sum shown is 1 + 5 = 6.
                default:
                    return head + "বাইরে s<sup>" + s + "</sup>, আগের স্তরে d<sup>" + d + "</sup> (নিয়ম ৩): " + TableContent.Bn(s) + " + " + TableContent.Bn(d) + " = <b>গ্রুপ " + TableContent.Bn(g) + "</b>" + (z == 24 || z == 29 ? "\n<color=#FFD43B>ব্যতিক্রম: একটি 4s ইলেকট্রন 3d-তে গেছে (অর্ধপূর্ণ বা পূর্ণ d বেশি স্থিতিশীল)।</color>" : "");
            }
        }

        void CfSetZ(int z, bool fromSlider = false)
        {
            // Z is clamped to 1..36. The ion, any running ion animation and both answer picks are
            // reset, so changing element always abandons a half-formed ion.
            _cfZ = Mathf.Clamp(z, 1, 36); _cfIon = 0; _cfIonT = -1; _cfLeaving = _cfComing = 0; _cfPickP = _cfPickG = 0;
            // When the call came from the slider, its value is already right. Otherwise it is
            // moved without raising its change callback, which would call CfSetZ again.
            if (!fromSlider && _cfSlider && Mathf.RoundToInt(_cfSlider.value) != _cfZ) _cfSlider.SetValueWithoutNotify(_cfZ);
            SetText(_cfZText, TableContent.Bn(_cfZ) + " (" + TableContent.Sym[_cfZ - 1] + ")");
            // Seeds the electron angles with a 0.37 radian step per pool slot, so the new element
            // does not keep the old element's orbit phases.
            for (int k = 0; k < CfPool; k++) _cfAng[k] = k * 0.37f;
            CfDraw();
            bool solved = _cfSolved.Contains(_cfZ);
            bool prac = System.Array.IndexOf(CfPractice, _cfZ) >= 0;
            MarkChoice(_cfChips, System.Array.IndexOf(CfPractice, _cfZ));
            SetText(_cfAskQ, "<b>" + TableContent.Name[_cfZ - 1] + " (" + TableContent.Sym[_cfZ - 1] + ")</b> কোন পর্যায় আর কোন গ্রুপে?" + (solved ? "  <color=#8CE99A>সমাধান হয়েছে</color>" : ""));
            MarkChoice(_cfP, -1); MarkChoice(_cfG, -1);
            // For a practice element the rule explanation and the mini-table highlight stay hidden
            // until it is solved. Other elements show both at once.
            SetText(_cfRule, solved || !prac ? CfRuleText(_cfZ) : "আগে নিজে পর্যায় আর গ্রুপ বের করুন, তারপর এখানে নিয়মটা আসবে।");
            for (int k = 0; k < _cfMini.Count; k++)
            {
                var t = _cfMini[k];
                bool hl = t.z == _cfZ && (solved || !prac);
                TileLook(t, hl ? Hex("ffe066") : CatColor(t.z), false);
                t.liftTo = hl ? 0.35f : 0;
            }
            CfUI();
        }
        int[] CfShells()
        {
            // The shell array is cloned before the ion charge is applied to the last shell, so the
            // array returned by TableContent.Shells is never changed. For a charge of 2 with
            // shells 2, 8, 2, the result is 2, 8, 0.
            int[] sh = (int[])TableContent.Shells(_cfZ).Clone();
            if (_cfIon > 0) sh[sh.Length - 1] -= _cfIon;
            if (_cfIon < 0) sh[sh.Length - 1] += -_cfIon;
            return sh;
        }
        void CfDraw()
        {
            int n = TableContent.Shells(_cfZ).Length;
            // Only as many rings as the element has shells are shown. Rings that are missing are
            // skipped.
            for (int k = 0; k < 4; k++) if (_cfRings[k]) _cfRings[k].SetActive(k < n);
            var nl = _cfNucleus ? _cfNucleus.parent.Find("Nucleus Label") : null;
            if (nl) SetLabel(nl.GetComponent<TextMeshPro>(), "+" + TableContent.Bn(_cfZ), Color.white);
            SetLabel(_cfName, TableContent.Sym[_cfZ - 1] + "  " + TableContent.Name[_cfZ - 1], Hex("ffe066"));
            SetLabel(_cfConf3D, TableContent.ConfText(_cfZ, "ff8787"), Hex("dee2e6"));
            // Clears the charge label, which only CfIonDone fills.
            SetLabel(_cfCharge, "", Hex("ff8787"));
            SetText(_cfConf, TableContent.ConfText(_cfZ, "ff8787") + "\nশক্তিস্তরে: " + TableContent.ShellText(_cfZ) + "  (বাইরের স্তর লাল)");
        }
        void CfMakeIon()
        {
            // Ignored while an ion animation is running or once an ion exists. CfSetZ is the only
            // place in this section that clears _cfIon.
            if (_cfIonT >= 0 || _cfIon != 0) return;
            int group = TableContent.Group(_cfZ);
            if (group == 1 || group == 2 || group == 13)
            {
                if (_cfZ == 1)
                {
                    ShowResult("হাইড্রোজেন ১টি ইলেকট্রন ছেড়ে H<sup>+</sup> হতে পারে, তবে এটি অধাতু। ধাতুর উদাহরণ দেখতে Li, Na, Mg বা Al বেছে নিন।",
                        MsgLevel.Warning);
                    return;
                }
                // Groups 1 and 2 lose as many electrons as their group number, and group 13 loses
                // 3. Hydrogen returns earlier with a warning and starts no animation.
                _cfLeaving = group == 13 ? 3 : group;
            }
            else if (group >= 15 && group <= 17)
            {
                // Nonmetals gain enough electrons to reach 8 in the outer shell.
                _cfComing = 18 - group; // 15 → 3, 16 → 2, 17 → 1
            }
            else
            {
                ShowResult(group == 18
                    ? "নিষ্ক্রিয় গ্যাসের বাইরের স্তর পূর্ণ: ইলেকট্রন নেওয়া-দেওয়ার দরকার নেই, তাই আয়ন হয় না।"
                    : "এই মৌল (গ্রুপ " + TableContent.Bn(group) + ") সহজে একটি নির্দিষ্ট আয়ন হয় না। গ্রুপ ১, ২, ১৩ বা ১৫–১৭-এর মৌল বেছে নিন।", MsgLevel.Warning);
                return;
            }
            // Setting _cfIonT to 0 is what starts the animation in UpdateCf.
            _cfIonT = 0f; CfUI();
        }
        void CfIonDone()
        {
            // A positive _cfIon means electrons were lost and a negative one means electrons were
            // gained. Only one of _cfLeaving and _cfComing is nonzero here.
            _cfIon = _cfLeaving > 0 ? _cfLeaving : -_cfComing;
            // A magnitude of 1 omits the digit: Na gives a superscript "+", Mg gives "2+" and Cl
            // gives "−".
            string label = TableContent.Sym[_cfZ - 1] + "<sup>" + (Mathf.Abs(_cfIon) <= 1 ? "" : Mathf.Abs(_cfIon).ToString()) + (_cfIon > 0 ? "+" : "−") + "</sup>";
            SetLabel(_cfCharge, label,
                _cfIon > 0 ? Hex("ff8787") : Hex("74c0fc"));
            int group = TableContent.Group(_cfZ);
            if (_cfIon > 0)
                Note(_cfMsg, TableContent.Name[_cfZ - 1] + "-এর বাইরের স্তরে " + TableContent.Bn(_cfIon) + "টি ইলেকট্রন: ত্যাগ করে <b>ধনাত্মক আয়ন " + label + "</b> হলো (৪.৪)। এখন এর বিন্যাস নিকটতম নিষ্ক্রিয় গ্যাসের মতো। এই কারণেই গ্রুপ " + TableContent.Bn(group) + "-এর সব মৌল একই রকম আচরণ করে।", MsgLevel.Success);
            else
                Note(_cfMsg, TableContent.Name[_cfZ - 1] + "-এর বাইরে " + TableContent.Bn(8 + _cfIon) + "টি ইলেকট্রন: আরও " + TableContent.Bn(-_cfIon) + "টি নিয়ে <b>ঋণাত্মক আয়ন " + label + "</b> হলো, অষ্টক পূর্ণ (৪.৪)।", MsgLevel.Success);
            Burst(CfOff + CfAtomAt, _cfIon > 0 ? Hex("ff8787") : Hex("74c0fc"), 24, 2f, 0.1f, 0.5f);
            // Resetting the timer and the pending counts after _cfIon is set switches UpdateCf
            // from animating to showing the finished ion.
            _cfIonT = -1f; _cfComing = _cfLeaving = 0; CfUI();
        }
        void CfAnswer()
        {
            bool already = _cfSolved.Contains(_cfZ);
            // Picks are 1-based, so 0 means nothing has been chosen yet.
            if (_cfPickP == 0 || _cfPickG == 0) { ShowResult("আগে একটি পর্যায় আর একটি গ্রুপ বেছে নিন।", MsgLevel.Warning); return; }
            int period = TableContent.Period(_cfZ), group = TableContent.Group(_cfZ);
            if (_cfPickP == period && _cfPickG == group)
            {
                _cfSolved.Add(_cfZ);
                Note(_cfMsg, "<b>ঠিক!</b> " + TableContent.Name[_cfZ - 1] + ": পর্যায় " + TableContent.Bn(period) + ", গ্রুপ " + TableContent.Bn(group) + "।", MsgLevel.Success);
                // The celebration plays only the first time an element is solved. CfSetZ then
                // redraws, which shows the rule text and highlight now that the element is in
                // _cfSolved. It also clears the picks and any ion.
                if (!already) Celebrate(CfOff + new Vector3(2.9f, 0.5f, -0.5f));
                int z = _cfZ;
                CfSetZ(z);
            }
            else
                Note(_cfMsg, _cfPickP != period ? "পর্যায় মেলেনি: সবচেয়ে বাইরের স্তরের নম্বর দেখুন (বিন্যাসে লাল অংশ)।" : "গ্রুপ মেলেনি: বাইরের স্তরে কী আছে দেখুন। শুধু s হলে নিয়ম ১, s আর p হলে নিয়ম ২, আগের স্তরে d থাকলে নিয়ম ৩।", MsgLevel.Warning);
        }
        void ResetCf()
        {
            _cfSolved.Clear();
            // Restarts at Z 11 with no solved elements.
            CfSetZ(11);
            Note(_cfMsg, "বাঁয়ে পারমাণবিক সংখ্যা বদলান বা নিচের অনুশীলনের মৌল বেছে নিন। তারপর পর্যায় ও গ্রুপ বলুন।");
            SetExtents(7.4f, 3.6f);
            SetTitle(TableContent.PartLabels[2], Color.white);
            CfUI();
        }
        void UpdateCf(float dt)
        {
            // Nothing runs until BuildCfStage has created _cfRoot.
            if (!_cfRoot) return;
            StepTiles(_cfMini, dt);
            int[] sh = TableContent.Shells(_cfZ);
            int n = sh.Length;
            int used = 0;
            // lift is read before the timer advances. It reaches 1 at 1.4 s, and CfIonDone fires
            // after 1.6 s, so the electrons rest at their end positions for about 0.2 s.
            float lift = _cfIonT >= 0 ? Mathf.Clamp01(_cfIonT / 1.4f) : 0f;
            if (_cfIonT >= 0)
            {
                _cfIonT += dt;
                if (_cfIonT > 1.6f) CfIonDone();
            }
            for (int k = 0; k < n; k++)
            {
                int cell = sh[k];
                bool outer = k == n - 1;
                // For the outer shell only: leaveP counts electrons still animating away before
                // the ion is committed. leftG counts electrons already removed, and comeG counts
                // gained electrons, pending or committed. For Mg during the animation, leaveP is 2
                // and leftG is 0; afterwards leaveP is 0 and leftG is 2.
                int leaveP = outer && _cfIon == 0 ? _cfLeaving : 0;
                int leftG = outer ? Mathf.Max(0, _cfIon) : 0;
                int comeG = outer ? Mathf.Max(0, -_cfIon) + (_cfIon == 0 ? _cfComing : 0) : 0;
                // count is the number of electrons left on the ring and sets their even spacing.
                // It is kept at least 1 so the angle never divides by zero.
                int count = cell - leftG + comeG;
                float spin = (0.9f - k * 0.15f) * spinSpeed * 3f;
                // The shell label shows the shell's count after losing or gaining. With a charge
                // of -1 on an outer 7 it shows 8, and with a charge of 1 on an outer 1 it shows 0.
                if (_cfShellL[k]) SetLabel(_cfShellL[k],
                    "KLMN"[k] + " " + TableContent.Bn(cell - leftG + (outer && _cfIon < 0 ? -_cfIon : 0)),
                    Hex("a5d8ff"));
                // Walks the shell's own slots plus any gained slots, taking pool balls in order.
                // It stops once the pool runs out.
                for (int t = 0; t < cell + comeG && used < CfPool; t++, used++)
                {
                    Ball3 eb = _cfE[used];
                    if (eb == null || !eb.root) continue;
                    // Slots from cell - leftG up to cell are the lost electrons. Once the ion is
                    // committed they are hidden; while the animation is running they are instead
                    // drawn moving outward.
                    bool posStaying = t >= cell - leftG && t < cell;
                    bool posLeaving = t >= cell - leaveP && t < cell && _cfIonT >= 0;
                    bool negComing = t >= cell && _cfIon == 0 && _cfIonT >= 0;
                    if (posStaying && !posLeaving) { eb.root.gameObject.SetActive(false); continue; }
                    eb.root.gameObject.SetActive(true);
                    _cfAng[used] += dt * spin;
                    // ti skips the lost slots so that gained electrons, which come after cell,
                    // continue the spacing from cell - leftG.
                    int ti = t < cell - leftG ? t : t - leftG;
                    float raVis = _cfAng[used] * 0.15f + ti * Mathf.PI * 2f / Mathf.Max(1, count);
                    Vector3 p = new Vector3(Mathf.Cos(raVis) * CfRing[k], Mathf.Sin(raVis) * CfRing[k], 0);
                    // far is the same direction pushed out to radius 4.2 and 1 unit toward the
                    // camera. Leaving electrons move from the ring to far, and gained ones move
                    // from far to the ring.
                    Vector3 far = p.normalized * 4.2f + new Vector3(0, 0, -1.0f);
                    if (posLeaving) p = Vector3.Lerp(p, far, Smooth(lift));
                    else if (negComing) p = Vector3.Lerp(far, p, Smooth(lift));
                    eb.root.localPosition = p;
                    // Outer-shell electrons are tinted red, matching the red outer shell in the
                    // configuration text. Leaving electrons fade to 0.3 of their opacity as lift
                    // reaches 1.
                    ColorBall(eb, outer ? Hex("ff6b6b") : Hex("74c0fc"), posLeaving ? 1f - lift * 0.7f : 1);
                }
            }
            for (int k = n; k < 4; k++) if (_cfShellL[k]) SetLabel(_cfShellL[k], "", Hex("a5d8ff"));
            // Hides pool balls left over after all shells are filled, including ones used by an
            // earlier element with more electrons.
            for (; used < CfPool; used++) if (_cfE[used] != null && _cfE[used].root && _cfE[used].root.gameObject.activeSelf) _cfE[used].root.gameObject.SetActive(false);
            if (_cfNucleus) _cfNucleus.localRotation = Quaternion.Euler(0, _clock * 40f, 0);
        }

        void CfUI()
        {
            // While the ion animation runs, changing Z and making an ion are blocked, so CfSetZ
            // cannot reset state in the middle of the animation.
            bool working = _cfIonT >= 0;
            ButtonState(_cfIonBtn, _cfIon != 0, working || _cfIon != 0);
            ButtonState(_cfMinus, false, working || _cfZ <= 1);
            ButtonState(_cfPlus, false, working || _cfZ >= 36);
            ShowActions(_cfMinus, _cfPlus, _cfIonBtn, _cfCheck);
            bool prac = System.Array.IndexOf(CfPractice, _cfZ) >= 0;
            bool solved = _cfSolved.Contains(_cfZ);
            // The guide step is 0 for a non-practice element, 1 for an unsolved practice element
            // and 2 once it is solved.
            Guide(new[] { "পারমাণবিক সংখ্যা বা অনুশীলনের মৌল বেছে নিন", "পর্যায় ও গ্রুপ বেছে \"উত্তর যাচাই\" চাপুন", "\"আয়নে পরিণত করুন\" চাপুন" },
                !prac ? 0 : !solved ? 1 : 2);
            // For an unsolved practice element, the check button is highlighted once both picks
            // exist. Otherwise the first period pill is pointed at, then the first group pill.
            if (prac && !solved) PointAll(_cfPickP > 0 && _cfPickG > 0 ? new[] { _cfCheck } : null,
                _cfPickP == 0 ? new[] { ChoiceAt(_cfP, 0) } : _cfPickG == 0 ? new[] { ChoiceAt(_cfG, 0) } : null);
            else if (solved) PointAll(new[] { _cfIonBtn }, null);
            else PointAll(null, new[] { ChoiceAt(_cfChips, 0) });
            UpdateBadge();
        }
        string CfBadge() { return TableContent.Sym[_cfZ - 1] + " · " + TableContent.ShellText(_cfZ) + (_cfIon != 0 ? " · আয়ন" : ""); }

        void BuildCfControls(Transform content)
        {
            RectTransform col = VBox(content, 10, "Configuration Panel");
            // The slider callback passes fromSlider true so CfSetZ does not push the value back
            // into the slider.
            _cfZText = SliderRow(col, "পারমাণবিক সংখ্যা (Z)", out _cfSlider, 1, 36, Hex("ffd43b"), v =>
            {
                CfSetZ(Mathf.RoundToInt(v), true);
            });
            if (_cfSlider) _cfSlider.wholeNumbers = true;
            string[] nm = new string[CfPractice.Length];
            for (int k = 0; k < nm.Length; k++) nm[k] = TableContent.Bn(CfPractice[k]) + " (" + TableContent.Sym[CfPractice[k] - 1] + ")";
            // Chip index k maps to CfPractice[k], the same index CfSetZ uses to mark the chosen
            // chip.
            _cfChips = Choices(col, "অনুশীলনের মৌল", nm, 15, k => CfSetZ(CfPractice[k]), out _);
            RectTransform ansC = Card(col, "Answer", CAccentSoft, 12, new RectOffset(12, 12, 10, 12), 8);
            _cfAskQ = InfoText(ansC, "", 17, CInk, "Question");
            Section(ansC, "পর্যায়");
            // Pill index k is stored as pick k + 1, so 0 stays free to mean nothing is picked.
            _cfP = PillFlow(ansC, "Periods", 4, 1, 16, k => { _cfPickP = k + 1; MarkChoice(_cfP, k); CfUI(); });
            for (int k = 0; k < 4; k++) SetPillText(_cfP[k], TableContent.Bn(k + 1));
            Section(ansC, "গ্রুপ");
            _cfG = PillFlow(ansC, "Groups", 18, 1, 14, k => { _cfPickG = k + 1; MarkChoice(_cfG, k); CfUI(); });
            for (int k = 0; k < 18; k++) SetPillText(_cfG[k], TableContent.Bn(k + 1));
            NoteCard(col, out _cfMsg);
            Pause(col);
            // These buttons change Z by one, and CfSetZ clamps the result to 1..36. CfUI also
            // disables them at the ends of that range.
            _cfMinus = ActionButton("− ১টি ইলেকট্রন", () => CfSetZ(_cfZ - 1));
            _cfPlus = ActionButton("+ ১টি ইলেকট্রন যোগ করুন", () => CfSetZ(_cfZ + 1));
            _cfIonBtn = ActionButton("আয়নে পরিণত করুন", CfMakeIon);
            _cfCheck = ActionButton("উত্তর যাচাই করুন", CfAnswer);
            _ctrlRoots[2] = col.gameObject;
        }
    }
}
