/*
 * Runs a chemistry lesson with three modes that share one root: a reaction-type guessing game, a
 * titration, and a precipitation demo. SetTyMode shows one stage and fills the side panel. In the
 * game, TyPick first stores a product guess in _tyPred. After the reactor calls TypesDone, it
 * stores a type answer in _tyAns and counts correct types in _tyGot, which TyScore turns into
 * chips and a total. The titration counts landed drops in _tyNd to derive pH, colour and
 * temperature. The precipitation demo uses the PP entry at _tyPk and adds flakes for each landed
 * drop, up to eight.
 */
using UnityEngine; using UnityEngine.UI; using TMPro; using System; using System.Collections.Generic;
using Collections = System.Collections; using IE = System.Collections.IEnumerator;
namespace TorsaTra._SSC.Chemistry.Ch7.Reaction {
public partial class ReactionLab : MonoBehaviour {
    #region 10 reaction types
    /// <summary>
    /// Built once and cached in _tyRx. Each T call takes a type index, the display equation,
    /// reactant and product count strings, an explanation, and three product options. The first
    /// option must be the correct one, because TyPick treats a chosen value of 0 as right and
    /// quotes po[0] when the guess is wrong. The list has 14 entries, and several share a type
    /// index.
    /// </summary>
    static TyRx[] TyList { get { if (_tyRx != null) return _tyRx;
        var a = new[] {
            T(0, "N<sub>2</sub> + 3H<sub>2</sub> → 2NH<sub>3</sub>", "N2:1,H2:3", "NH3:2",
                "দুটি পদার্থ জুড়ে একটি উৎপাদ। শুধু মৌল জুড়ে যৌগ হলো বলে এটা সংশ্লেষণও।",
                new[]{"2NH<sub>3</sub>", "N<sub>2</sub>H<sub>6</sub>", "2N + 6H"}),
            T(1, "PCl<sub>5</sub> —তাপ→ PCl<sub>3</sub> + Cl<sub>2</sub>", "PCl5:1", "PCl3:1,Cl2:1", "একটি যৌগ ভেঙে দুটি পদার্থ।",
                new[]{"PCl<sub>3</sub> + Cl<sub>2</sub>", "P + 5Cl", "PCl<sub>4</sub> + Cl"}),
            T(2, "Zn + H<sub>2</sub>SO<sub>4</sub> → ZnSO<sub>4</sub> + H<sub>2</sub>", "Zn:1,H2SO4:1", "ZnSO4:1,H2:1",
                "বেশি সক্রিয় Zn এসিডের H-কে সরিয়ে তার জায়গা নিল।", new[]{"ZnSO<sub>4</sub> + H<sub>2</sub>", "ZnH<sub>2</sub> + SO<sub>4</sub>", "কিছুই হবে না"}),
            T(3, "CH<sub>4</sub> + 2O<sub>2</sub> → CO<sub>2</sub> + 2H<sub>2</sub>O + তাপ", "CH4:1,O2:2", "CO2:1,H2O:2",
                "অক্সিজেনে পুড়ে অক্সাইড আর তাপ: দহন। রান্নার গ্যাসে এটাই ঘটে।", new[]{"CO<sub>2</sub> + 2H<sub>2</sub>O", "C + 2H<sub>2</sub> + 2O<sub>2</sub>", "CH<sub>4</sub>O<sub>4</sub>"}),
            T(4, "HCl + NaOH → NaCl + H<sub>2</sub>O", "HCl:1,NaOH:1", "NaCl:1,H2O:1", "এসিড আর ক্ষার মিলে লবণ আর পানি। আসল বিক্রিয়া H<sup>+</sup> + OH<sup>−</sup> → H<sub>2</sub>O।", new[]{"NaCl + H<sub>2</sub>O", "NaO + H<sub>2</sub>Cl", "কিছুই হবে না"}),
            T(5, "NaCl + AgNO<sub>3</sub> → AgCl↓ + NaNO<sub>3</sub>", "NaCl:1,AgNO3:1", "AgCl:1,NaNO3:1",
                "AgCl পানিতে অদ্রবণীয়, তাই তলায় পড়ে গেল (↓)।", new[]{"AgCl↓ + NaNO<sub>3</sub>", "AgNa + ClNO<sub>3</sub>", "কিছুই হবে না"}),
            T(0, "2FeCl<sub>2</sub> + Cl<sub>2</sub> → 2FeCl<sub>3</sub>", "FeCl2:2,Cl2:1", "FeCl3:2", "দুই পদার্থ জুড়ে একটি উৎপাদ। Fe-এর জারণ সংখ্যা +২ থেকে +৩ হলো।",
                new[]{"2FeCl<sub>3</sub>", "2Fe + 3Cl<sub>2</sub>", "2FeCl<sub>4</sub>"}),
            T(1, "2H<sub>2</sub>O —তড়িৎ→ 2H<sub>2</sub> + O<sub>2</sub>", "H2O:2", "H2:2,O2:1", "পানি ভেঙে হাইড্রোজেন আর অক্সিজেন: তড়িৎ বিশ্লেষণে বিয়োজন।",
                new[]{"2H<sub>2</sub> + O<sub>2</sub>", "H<sub>2</sub>O<sub>2</sub> + H<sub>2</sub>", "4H + 2O"}),
            T(3, "2Mg + O<sub>2</sub> → 2MgO + তাপ", "Mg:2,O2:1", "MgO:2", "ম্যাগনেসিয়াম উজ্জ্বল আলোয় পুড়ে অক্সাইড হয়।",
                new[]{"2MgO", "MgO<sub>2</sub> + Mg", "Mg<sub>2</sub>O"}),
            T(5, "FeSO<sub>4</sub> + 2NaOH → Fe(OH)<sub>2</sub>↓ + Na<sub>2</sub>SO<sub>4</sub>", "FeSO4:1,NaOH:2", "FeOH2:1,Na2SO4:1",
                "সবুজ Fe(OH)<sub>2</sub> অধঃক্ষেপ তলায় জমে।", new[]{"Fe(OH)<sub>2</sub>↓ + Na<sub>2</sub>SO<sub>4</sub>", "FeNa<sub>2</sub> + SO<sub>4</sub>(OH)<sub>2</sub>", "কিছুই হবে না"}),
            T(6, "SiCl<sub>4</sub> + 4H<sub>2</sub>O → Si(OH)<sub>4</sub> + 4HCl", "SiCl4:1,H2O:4", "SiOH4:1,HCl:4",
                "পানি নিজেই বিক্রিয়ক হয়ে যৌগকে ভেঙে দিল: আর্দ্র বিশ্লেষণ।", new[]{"Si(OH)<sub>4</sub> + 4HCl", "SiO<sub>2</sub> + 4HCl + H<sub>2</sub>", "SiH<sub>4</sub> + 4HOCl"}),
            T(7, "CuSO<sub>4</sub> + 5H<sub>2</sub>O → CuSO<sub>4</sub>·5H<sub>2</sub>O", "CuSO4:1,H2O:5", "CuSO45:1",
                "সাদা CuSO<sub>4</sub> পানির অণু নিয়ে নীল কেলাস (তুঁতে)। ইলেকট্রন আদান-প্রদান হয় না।",
                new[]{"CuSO<sub>4</sub>·5H<sub>2</sub>O (নীল)", "Cu(OH)<sub>2</sub> + H<sub>2</sub>SO<sub>4</sub>", "CuO + SO<sub>3</sub> + 5H<sub>2</sub>O"}),
            T(8, "NH<sub>4</sub>CNO —তাপ→ H<sub>2</sub>N-CO-NH<sub>2</sub>", "NH4CNO:1", "UREA:1",
                "আণবিক সংকেত একই (CH<sub>4</sub>N<sub>2</sub>O), শুধু সাজানো বদলালো: অ্যামোনিয়াম সায়ানেট থেকে ইউরিয়া।",
                new[]{"H<sub>2</sub>N-CO-NH<sub>2</sub> (ইউরিয়া)", "NH<sub>3</sub> + HCNO", "N<sub>2</sub> + CH<sub>4</sub>O"}),
            T(9, "n(CH<sub>2</sub>=CH<sub>2</sub>) → (−CH<sub>2</sub>−CH<sub>2</sub>−)<sub>n</sub>", "C2H4:4", "POLY:1",
                "ছোট ছোট ইথিলিন (মনোমার) জুড়ে লম্বা পলিথিন (পলিমার)। পলিথিন ব্যাগ এটাই।",
                new[]{"(−CH<sub>2</sub>−CH<sub>2</sub>−)<sub>n</sub>", "4C + 8H<sub>2</sub>", "C<sub>2</sub>H<sub>6</sub> + C<sub>2</sub>H<sub>2</sub>"}),
        };
        // These positions refer to the array order above. Index 5 is the silver chloride reaction,
        // 9 is the iron hydroxide one, and 11 is the copper sulfate hydrate. Reordering the list
        // means these indices must move with it.
        a[5].ppt = "AgCl"; a[9].ppt = "FeOH2";
        // Gives Cu one colour on the reactant side and another on the product side, so the reactor
        // can show the colour change for the hydrate.
        a[11].cre = new() { ["Cu"] = Hex("f1f3f5", 1f) }; a[11].cpr = new() { ["Cu"] = Hex("1c7ed6", 1f) };
        _tyRx = a; return a; } }
    // type-specific state (clear on rebuild)
    void ClearTypesRefs() { _tyR = null; _tyFlame = null; _tyBk = _tyTube = null; _tyIons.Clear(); _tyFallD.Clear(); _tyFallP.Clear(); _tyFlakes.Clear();
        _tyModes = _tyPptPills = null; _tyAsk = null; _tyChipBg.Clear(); _tyChipText.Clear(); _tyPReset = null; _tyPlay = _tyNext = _tyDrop1 = _tyDrop5 = _tyTReset = _tyPDrop1 = null; }

    /// <summary>
    /// Builds three sibling stages under _tyRoot: the reactor game, the titration beaker and the
    /// precipitation tube. SetTyMode keeps exactly one of them active. The reactor's onDone is
    /// wired to TypesDone, which is how the game learns that a run has finished.
    /// </summary>
    void BuildTypesStage() {
        _tyRoot = Node("Types Model", _view, true).transform;
        _tyGame = Node("Reaction Game", _tyRoot).transform;
        _tyR = MkReactor(_tyGame, 2.5f); _tyR.onDone = TypesDone;
        _tyFlame = MakeFlame(_tyGame, "Flame", new Vector3(0, -1.9f, 0), 3.2f);
        // titration
        _tyTit = Node("Titration", _tyRoot).transform;
        _tyBk = MakeBeaker(_tyTit, "Beaker", 0.75f, 0.6f, Hex("4263eb", 0.32f));
        _tyBk.g.localPosition = new Vector3(0, -1.8f, 0);
        _tyDrop = MakeDropper(_tyTit, new Vector3(0, 1.9f, 0));
        _tyLitR = Solid(_tyTit, "Litmus", BoxMesh, Lit("litmus", Color.white, .15f), new Vector3(.75f, -1.0f, .35f), new Vector3(.45f, 1.6f, .02f), Quaternion.Euler(0, 0, 8.6f));
        _tyLitmus = _tyLitR.transform;
        // precipitation
        _tyPpt = Node("Precipitation", _tyRoot).transform;
        _tyTube = MakeTube(_tyPpt, "Test Tube", 0.65f, Hex("e7f5ff", 0.3f));
        _tyTube.g.localPosition = new Vector3(0, -2f, 0);
        Solid(_tyPpt, "Clamp", BoxMesh, Steel, new Vector3(0, 0.9f, -0.5f), new Vector3(1.1f, 0.12f, 0.12f));
        _tyPDrop = MakeDropper(_tyPpt, new Vector3(0, 1.8f, 0));
        _tyBed = Solid(_tyPpt, "Precipitate", CylMesh, Lit("ppt_white", Color.white, .1f), new Vector3(0, -1.95f, 0), new Vector3(0.7f, 0.001f, 0.7f));
        _result3D = ResultLabel(_tyRoot, 2.8f, 8f);
    }
    /// <summary>
    /// Wipes all progress: guesses, answers, per-mode picks, the per-type counters and both
    /// indices. TyScore runs before SetTyMode so the chips are already cleared when mode 0 reloads
    /// reaction 0.
    /// </summary>
    void ResetTypes() { _tyPred.Clear(); _tyAns.Clear(); _tyPickQ.Clear(); for (int i = 0; i < _tyGot.Length; i++) _tyGot[i] = 0; _tyRi = 0; _tyPk = 0; TyScore(); SetTyMode(0); }

    /// <summary>
    /// Mode 0 is the game, 1 the titration and 2 the precipitation. The stage roots, the optional
    /// panels, the body text and the camera extents all switch together. Any earlier result label
    /// is hidden first.
    /// </summary>
    void SetTyMode(int m) {
        _tyMode = m;
        MarkModes(_tyModes, m);
        _tyGame.gameObject.SetActive(m == 0); _tyTit.gameObject.SetActive(m == 1); _tyPpt.gameObject.SetActive(m == 2);
        if (_tyPptBox) _tyPptBox.gameObject.SetActive(m == 2); if (_tyEqBox) _tyEqBox.gameObject.SetActive(m == 0); if (_tyScoreBox) _tyScoreBox.gameObject.SetActive(m == 0);
        SetText(_tyBody, m == 0 ? "প্রতিটি বিক্রিয়ায় আগে অনুমান করুন কী উৎপন্ন হবে। তারপর বিক্রিয়া চালিয়ে দেখুন পরমাণুগুলো কীভাবে নতুন অণু বানায়, শেষে ধরন বলুন।"
            : m == 1 ? "বিকারে NaOH দ্রবণ আর নীল লিটমাস। ফোঁটায় ফোঁটায় HCl দিন। ঠিক যখন রং বদলাবে, তখন দ্রবণ প্রশমিত: <b>H<sup>+</sup> + OH<sup>−</sup> → H<sub>2</sub>O</b>। প্রশমনে তাপও উৎপন্ন হয়।"
            : "দুটি দ্রবণীয় যৌগ মেশালে যদি অদ্রবণীয় কঠিন উৎপাদ তৈরি হয়, তা তলায় জমে: এটাই <b>অধঃক্ষেপ</b> (↓)।");
        HideResult(); ResultTo3D("", 0);
        switch (m) {
            // Mode 0 reloads the current _tyRi rather than the first reaction, so switching modes
            // keeps the player's place. Modes 1 and 2 rebuild their scenes from scratch.
            case 0: SetExtents(4.7f, 2.6f); TyLoad(_tyRi); break;
            case 1: SetExtents(2.4f, 2.5f); TReset(); Note(_tyMsg, "আগে অনুমান করুন, তারপর ফোঁটা দিন।"); TyAsk(); TypesUI(); break;
            default: SetExtents(2.2f, 2.5f); PReset(); Note(_tyMsg, "আগে অনুমান করুন, তারপর ফোঁটা দিন।"); TyAsk(); TypesUI(); break;
        }
    }

    // reactant side of the equation, cut at the arrow or the condition mark
    static string ReEq(TyRx r) { int a = r.eq.IndexOf('→'); int b = r.eq.IndexOf('—'); if (b >= 0 && (a < 0 || b < a)) a = b; return a > 0 ? r.eq.Substring(0, a).Trim() : r.eq; }

    /// <summary>
    /// Wraps the index so that -1 becomes 13 and 14 becomes 0, which lets the previous and next
    /// buttons cycle. Only indices from -14 upward wrap correctly.
    /// </summary>
    void TyLoad(int i) {
        _tyRi = (i + TyList.Length) % TyList.Length;
        var r = TyList[_tyRi];
        // The layout comes from the reaction's type through TyLay. The precipitate key and colour
        // overrides are copied from the TyRx entry.
        ReactorLoad(_tyR, new Rx { re = r.re, pr = r.pr, lay = TyLay[r.ty], ppt = r.ppt, cre = r.cre, cpr = r.cpr });
        _tyFlame.target = 0f;
        // The full equation stays hidden behind a question mark until a product guess for this
        // reaction has been recorded.
        SetText(_tyEq, _tyPred.ContainsKey(_tyRi) ? r.eq : ReEq(r) + " → <color=#AEB4D4>?</color>");
        SetTitle(ReEq(r) + " → ?", Color.white);
        ShowTip("বিক্রিয়ক: " + ReEq(r) + " · " + ReactionContent.Bn(_tyRi + 1) + "/" + ReactionContent.Bn(TyList.Length));
        Note(_tyMsg, _tyPred.ContainsKey(_tyRi) ? "\"বিক্রিয়া চালান\" চেপে দেখুন, তারপর ধরন বলুন।" : "আগে অনুমান করুন, কী উৎপন্ন হবে?");
        TyAsk(); TypesUI();
    }

    /// <summary>
    /// Rotates the three product options by reaction index. For _tyRi 4 it yields {1,2,0}, so the
    /// correct po[0] appears third. TyPick maps the clicked slot back through the same array.
    /// </summary>
    int[] TyOrder { get { return new[] { _tyRi % 3, (1 + _tyRi) % 3, (2 + _tyRi) % 3 }; } } // predict options, rotated per reaction
    /// <summary>
    /// Example: for i 2, whose type is 2, k starts at 7 and steps by 3 mod 10 through 7, 0 and 3,
    /// giving {0,2,3,7}. A step of 3 mod 10 visits every value from 0 to 9, so four distinct types
    /// are found well inside the 40-step cap. The result is sorted, so the slot of the correct type
    /// varies.
    /// </summary>
    int[] TyOpts(int i) { // correct type + decoys, sorted
        int r = TyList[i].ty;
        var set = new List<int> { r };
        int k = (i * 3 + 1) % 10, g = 0;
        while (set.Count < 4 && g++ < 40) { if (!set.Contains(k)) set.Add(k); k = (k + 3) % 10; }
        set.Sort(); return set.ToArray();
    }
    /// <summary>
    /// Mode 0 has three stages, read from state. With no guess, the product options are shown. With
    /// a guess but no finished run and no answer, a prompt appears with no options. Otherwise the
    /// type options are shown, with the correct slot and any earlier answer slot, or -1.
    /// </summary>
    void TyAsk() {
        if (_tyMode == 0) {
            var r = TyList[_tyRi];
            if (!_tyPred.ContainsKey(_tyRi)) {
                var o = TyOrder; var opts = new string[3];
                for (int i = 0; i < 3; i++) opts[i] = r.po[o[i]];
                ShowAsk(_tyAsk, "আগে অনুমান করুন", "<b>" + ReEq(r) + "</b> থেকে কী উৎপন্ন হবে?", opts);
            } else if (!_tyR.done && !_tyAns.ContainsKey(_tyRi)) {
                ShowAsk(_tyAsk, "এবার দেখুন", "বিক্রিয়াটা চালিয়ে দেখুন, তারপর ধরন বলবেন।", System.Array.Empty<string>());
            } else {
                var o = TyOpts(_tyRi); var labels = new string[o.Length];
                for (int i = 0; i < o.Length; i++) labels[i] = TyNames[o[i]];
                int corr = Array.IndexOf(o, r.ty);
                ShowAsk(_tyAsk, "ধরন বলুন", "এটা কোন ধরনের বিক্রিয়া?", labels, corr, _tyAns.TryGetValue(_tyRi, out var a) ? Array.IndexOf(o, a) : -1);
            }
            return;
        }
        // _tyPickQ is keyed by mode, so the titration and the precipitation each keep one guess
        // until ResetTypes. In both quizzes option 1 is marked correct.
        int q = _tyPickQ.TryGetValue(_tyMode, out var pq) ? pq : -1;
        if (_tyMode == 1) ShowAsk(_tyAsk, "আগে অনুমান করুন", "নীল লিটমাস কখন লাল হবে?", new[] { "প্রথম ফোঁটাতেই", "সব NaOH প্রশমিত হলে", "কখনো না" }, 1, q);
        else ShowAsk(_tyAsk, "আগে অনুমান করুন", "ড্রপার থেকে ফোঁটা দিলে কী দেখবেন?", new[] { "দ্রবণ স্বচ্ছই থাকবে", "কঠিন কণা তলায় জমবে", "বুদবুদ উঠবে" }, 1, q);
    }
    /// <summary>
    /// j is the clicked option slot. In modes 1 and 2 only the first pick counts. In mode 0 a click
    /// is a product guess until one exists. After that it is a type answer, accepted only once the
    /// reactor is done and only once per reaction.
    /// </summary>
    void TyPick(int j) {
        if (_tyMode != 0) {
            if (_tyPickQ.ContainsKey(_tyMode)) return;
            _tyPickQ[_tyMode] = j; bool ok = j == 1;
            TyAsk(); Note(_tyMsg, (ok ? "<b>ঠিক অনুমান!</b> " : "<b>দেখা যাক!</b> ") + "এবার ফোঁটা দিন।", ok ? 1 : 0); TypesUI(); return;
        }
        var r = TyList[_tyRi];
        if (!_tyPred.ContainsKey(_tyRi)) { int v = TyOrder[j]; _tyPred[_tyRi] = v; SetText(_tyEq, r.eq);
            Note(_tyMsg, (v == 0 ? "<b>ঠিক অনুমান!</b> " : "<b>হয়নি, উৎপাদ " + r.po[0] + "।</b> ") + "এবার \"বিক্রিয়া চালান\" চেপে দেখুন পরমাণুগুলো কীভাবে সাজায়।", v == 0 ? 1 : 2);
            TyAsk(); TypesUI(); return;
        }
        if (!_tyR.done || _tyAns.ContainsKey(_tyRi)) return;
        // The slot is mapped back through the same TyOpts list that TyAsk displayed, so both must
        // stay deterministic for a given index.
        int ty = TyOpts(_tyRi)[j]; _tyAns[_tyRi] = ty; bool right = ty == r.ty;
        // _tyGot counts correct answers per type. A type can be counted more than once, because
        // several reactions share it.
        if (right) _tyGot[r.ty]++;
        TyAsk(); TyScore();
        Note(_tyMsg, (right ? "<b>ঠিক!</b> " : "<b>হয়নি, এটা " + TyNames[r.ty] + "।</b> ") + r.x + " " + Q("(" + TyClass[r.ty] + ")") + " \"পরের বিক্রিয়া\" চাপুন।",
            right ? 1 : 2);
        if (right) Celebrate(Vector3.zero);
        TypesUI();
    }
    /// <summary>
    /// Running requires a prior product guess. If ReactorPlay refuses to start, nothing else
    /// changes.
    /// </summary>
    void TyPlay() { if (!_tyPred.ContainsKey(_tyRi)) { Note(_tyMsg, "আগে বাম প্যানেলে অনুমান করুন, কী উৎপন্ন হবে।", 2); return; }
        if (!ReactorPlay(_tyR)) return;
        // Type 3 is the type of the two burning reactions, methane and magnesium. Only it raises
        // the flame target. TypesDone lowers it again.
        if (TyList[_tyRi].ty == 3) _tyFlame.target = 1f;
        ShowTip("বন্ধন ভাঙছে, পরমাণুগুলো নতুন করে সাজছে...");
        TyAsk(); TypesUI();
    }
    /// <summary>
    /// Reactor completion callback. Because _tyR.done is now set, the TyAsk call here moves the
    /// panel on to the type question.
    /// </summary>
    void TypesDone() { var r = TyList[_tyRi]; _tyFlame.target = 0f;
        SetTitle(r.eq, Hex("8ce99a", 1f));
        ShowTip("<b>" + Cue[TyLay[r.ty]] + "</b>" + (r.ppt.Length > 0 ? " · ↓ অধঃক্ষেপ তলায় পড়ছে" : "") + (r.ty == 3 ? " · তাপ বেরোল" : ""));
        TyAsk(); TypesUI();
    }
    /// <summary>
    /// Chips are limited to the first ten and to the chips that exist. A chip is marked once its
    /// type has at least one correct answer. The total compares correct answers with answered
    /// reactions and reports completion when all 14 have an answer.
    /// </summary>
    void TyScore() {
        for (int i = 0; i < _tyChipBg.Count && i < 10; i++) {
            bool d = _tyGot[i] > 0;
            _tyChipBg[i].color = d ? Fade(CGood, 0.22f) : new Color(1, 1, 1, 0.06f); _tyChipText[i].color = d ? CGood : CMuted;
            SetText(_tyChipText[i], TyNames[i] + (d ? " ✓" : ""));
        }
        int t = _tyAns.Count, c = 0; foreach (var kv in _tyAns) if (TyList[kv.Key].ty == kv.Value) c++;
        SetText(_tyTotal, "মোট " + ReactionContent.Bn(c) + "/" + ReactionContent.Bn(t) + " ঠিক" + (t == TyList.Length ? " · সব শেষ!" : ""));
    }

    // ---- titration ----
    void TReset() {
        // Destroys every ion sphere with its label and every drop still falling, then sets the
        // drop count to zero. The base then gets 20 OH− and 20 Na+. Each landed drop removes one
        // OH−, so the colour changes exactly at the 20th drop.
        foreach (var f in _tyIons) { if (f.l) Zap(f.l.gameObject); if (f.m) Zap(f.m.gameObject); }
        _tyIons.Clear();
        foreach (var t in _tyFallD) if (t) Zap(t.gameObject);
        _tyFallD.Clear(); _tyNd = 0;
        for (int i = 0; i < 20; i++) { AddIon("OH", "OH<sup>−</sup>", Hex("ff4d6d", 1f), .09f); AddIon("Na", "Na<sup>+</sup>", ElColor("Na"), .1f); }
        TUpd();
    }
    /// <summary>
    /// The label is taken as the last entry of _letters, so this depends on Ion having just
    /// appended the label for this ion. Ions are placed at random in the lower part of the beaker,
    /// with a random drift scaled to 0.4.
    /// </summary>
    void AddIon(string k, string text, Color c, float r) { var m = Ion(_tyTit, text, c, r); var l = _letters[_letters.Count - 1].Key; m.transform.localPosition = new Vector3(Rnd(-.95f, .95f), Rnd(-1.6f, -.55f), Rnd(-.75f, .75f)); _tyIons.Add(new FloatIon { k = k, m = m, l = l, v = RndV(-1f, 1f) * .4f }); }
    /// <summary>
    /// Excess base or acid is divided by the total volume. At 10 drops, 14 + log10(0.1·10/30) ≈
    /// 12.5. At 20 drops the value is 7. At 22, −log10(0.1·2/42) ≈ 2.3.
    /// </summary>
    float TPh { get { return _tyNd == 20 ? 7f : _tyNd < 20 ? 14f + Mathf.Log10(.1f * (20 - _tyNd) / (20f + _tyNd)) : -Mathf.Log10(.1f * (_tyNd - 20) / (20f + _tyNd)); } }
    void TUpd() {
        // Above 8.2 is blue, above 5 is purple, otherwise red. With TPh this makes 19 drops
        // (≈11.4) blue, exactly 20 purple and 21 (≈2.6) red, so purple lasts for one drop only.
        float p = TPh; Color c = p > 8.2f ? Hex("4263eb", 1f) : p > 5f ? Hex("9c36b5", 1f) : Hex("e03131", 1f);
        Tint(_tyLitR, c, Color.black); TintColor(_tyBk.liquid, new Color(c.r, c.g, c.b, 0.32f));
        // Temperature rises linearly from 25 to 28.2 over the first 20 drops and then stays flat.
        float tp = 25 + 3.2f * Mathf.Min(_tyNd, 20) / 20f;
        string what = p > 8.2f ? "নীল (ক্ষার)" : p > 5f ? "বেগুনি (প্রায় নিরপেক্ষ)" : "লাল (এসিড)";
        SetTitle("NaOH + HCl · লিটমাস " + what, p > 8.2f ? Hex("74c0fc", 1f) : p > 5f ? Hex("d0bfff", 1f) : Hex("ff8787", 1f));
        ShowTip("ফোঁটা: <b>" + ReactionContent.Bn(_tyNd) + "</b> · pH ≈ " + ReactionContent.Bn(p, "0.0") + " · " + ReactionContent.Bn(tp, "0.0") + "°C · লিটমাস: <b>" + what + "</b>");
    }
    /// <summary>
    /// Spawns n drops stacked 0.35 apart above the beaker and adds them to _tyFallD. Their landing
    /// is handled elsewhere, so _tyNd changes only in TLanded.
    /// </summary>
    void TDrop(int n) { for (int i = 0; i < n; i++) { var d = Ball(_tyTit, "Drop", .07f, () => Glass("drop", Hex("dee2e6", .7f), .95f)); d.transform.localPosition = new Vector3(0f, 1.05f + i * .35f, 0f); _tyFallD.Add(d.transform); } }
    /// <summary>
    /// Each landed drop adds one Cl− and removes the first remaining OH− with a burst. Once no OH−
    /// is left, an H+ is added instead. Na+ is never touched.
    /// </summary>
    void TLanded() { _tyNd++; AddIon("Cl", "Cl<sup>−</sup>", ElColor("Cl"), .11f);
        FloatIon OH = null; foreach (var f in _tyIons) if (f.k == "OH") { OH = f; break; }
        if (OH != null) { Burst(VL(OH.m.transform), Hex("74c0fc", 1f), 8, 1f, .1f, .4f); if (OH.l) Zap(OH.l.gameObject); Zap(OH.m.gameObject); _tyIons.Remove(OH); }
        else AddIon("H", "H<sup>+</sup>", Hex("f1f3f5", 1f), .07f);
        TUpd();
        // The messages fire only on the exact 20th and 21st drops, so later drops only update the
        // readout.
        if (_tyNd == 20) { Note(_tyMsg, "<b>রং বদলালো! দ্রবণ প্রশমিত।</b> সব OH<sup>−</sup> শেষ, প্রতিটি H<sup>+</sup> একটি OH<sup>−</sup>-এর সাথে পানি হয়েছে। Na<sup>+</sup> আর Cl<sup>−</sup> কিছুই করেনি, এরা <b>দর্শক আয়ন</b>। তাপমাত্রাও বেড়েছে: প্রশমন তাপোৎপাদী।", 1); Celebrate(Vector3.zero); }
        else if (_tyNd == 21) Note(_tyMsg, "<b>এখন এসিড বেশি হয়ে গেল</b>, লিটমাস লাল। ঠিক যে ফোঁটায় রং বদলায়, সেখানেই থামতে হয়।", 2);
        TypesUI();
    }

    // ---- precipitation ----
    void PReset() {
        // Clears the flakes and falling drops and resets the drop count. It then restores the tube
        // colour and flattens the precipitate bed to the selected PP entry.
        foreach (var f in _tyFlakes) if (f.t) Zap(f.t.gameObject); _tyFlakes.Clear();
        foreach (var t in _tyFallP) if (t) Zap(t.gameObject); _tyFallP.Clear(); _tyPd = 0;
        var k = PP[_tyPk];
        TintColor(_tyTube.liquid, k.sol); Tint(_tyBed, k.pc); _tyBed.transform.localScale = new Vector3(0.7f, 0.001f, 0.7f); _tyBed.transform.localPosition = new Vector3(0, -1.95f, 0);
        MarkChoice(_tyPptPills, _tyPk);
        // The name is split on '+' into the tube solution and the dropper solution. If there is no
        // '+', the dropper part is empty.
        var a = k.n.Split('+'); SetTitle(k.n, Color.white);
        ShowTip("টেস্টটিউবে " + a[0].Trim() + " দ্রবণ · ড্রপারে " + (a.Length > 1 ? a[1].Trim() : ""));
    }
    /// <summary>
    /// Selects a PP entry by index and rebuilds the tube. The caller must pass a valid index.
    /// </summary>
    void PLoad(int i) { _tyPk = i; PReset(); TypesUI(); }
    void PDrop() { var d = Ball(_tyPpt, "Drop", .06f, () => Glass("drop", Hex("dee2e6", .7f), .95f)); d.transform.localPosition = new Vector3(0, .95f, 0); _tyFallP.Add(d.transform); }
    /// <summary>
    /// Every landed drop is counted, but only the first eight make flakes, 14 each, so at most 112
    /// flakes appear. The material is keyed by colour.
    /// </summary>
    void PLand() {
        _tyPd++; var k = PP[_tyPk];
        if (_tyPd > 8) { ShowTip("আর নতুন অধঃক্ষেপ হচ্ছে না: বিক্রিয়ক শেষ"); return; }
        var m = Lit("flake_" + Key(k.pc), k.pc, .1f);
        for (int i = 0; i < 14; i++) { var f = Solid(_tyPpt, "Flake", BoxMesh, m, new Vector3(Rnd(-.28f, .28f), .05f - UnityEngine.Random.value * .3f, Rnd(-.28f, .28f)), new Vector3(.05f, .03f, .05f), UnityEngine.Random.rotation); _tyFlakes.Add(new Flake { t = f.transform, v = Rnd(0.15f, .35f) }); }
        SetTitle(k.eq, Hex("8ce99a", 1f));
        ShowTip("ফোঁটা " + ReactionContent.Bn(_tyPd) + " · কণা তৈরি হয়ে তলায় নামছে");
        // The note appears only on the second drop and is not repeated after that.
        if (_tyPd == 2) { Note(_tyMsg, "<b>অধঃক্ষেপ তৈরি হলো!</b> দেখুন, " + k.pn + "-এর কণা তৈরি হয়ে ধীরে ধীরে তলায় নামছে।", 1); TypesUI(); }
    }
    #endregion
}
}
