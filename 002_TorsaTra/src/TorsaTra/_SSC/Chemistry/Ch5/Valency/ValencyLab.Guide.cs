/*
 * Builds and runs the chemical-formula page of a valency lab: a slowly turning 3D cluster of atom
 * and group models, a reverse quiz that asks for an element's valency from a finished formula, the
 * panel controls for both modes, and an on-screen guide that points at the next control to press.
 * In build mode BuildScene fills the cluster from the unit counts `_ua` and `_ub`, and in reverse
 * mode LoadReverse, RevAnswer and RevScene do the same from the current Reverses entry. Both
 * scenes add models through Unit, then Arrange records a home per model in `_cluHome`, and
 * UpdateFormula eases the models toward those homes each frame. The guide path runs RefreshGuide,
 * then Hint, then AddTarget, with StepGuide animating the result; `_gDone` holds finished guide
 * keys and is filled both here and by control callbacks.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch5.Valency
{
    public partial class ValencyLab : MonoBehaviour
    {
        // ---------------- 3D আপগ্রেড: শারীরিক আণবিক মডেল ----------------
        Transform Unit(string sym, bool rad, int q, int vShown, bool cov, string text, Color textCol)
        {
            // A group model (`rad`) comes from RadGroup at half scale with its label height fixed
            // at 2.7. A single atom gets a sphere of radius ElRad(sym), and its label sits 0.45
            // above that radius. For example, r = 1.2 puts the label at 1.65.
            Transform t;
            float top;
            if (rad)
            {
                // The group root is parented to `_clu`, so clearing or rotating the cluster also
                // affects this model.
                t = RadGroup(_clu, sym, q, false).root;
                t.localScale = Vector3.one * 0.5f;
                top = 2.7f;
            }
            else
            {
                t = Node(sym, _clu, false).transform;
                float r = ElRad(sym);
                Atom(t, sym, sym, r, false);
                // Only non-covalent atoms get the halo, tinted by the sign of `q`; covalent atoms
                // show no charge tint at all.
                if (!cov)
                {
                    // কোনো শেল বানানো হয় না: একটি "হ্যালো" হালকাভাবে আলো বদলায়।
                    Glow(t, q > 0 ? Hex("4DABF7", 0.3f) : Hex("FF6B6B", 0.3f), 1.8f, "Halo", false);
                }
                top = r + 0.45f;
            }
            // চার্জ / সূত্র-সংখ্যা: মডেলটির ঠিক উপরে ভেসে
            TextMeshPro lbl = Label(t, text, textCol, rad ? 7f : 3.6f, "Charge", false);
            // The label is lifted straight up to `top` so it floats over the model however the
            // model is turned.
            lbl.transform.localPosition = new Vector3(0f, top, 0f);
            lbl.fontStyle = FontStyles.Bold;
            return t;
        }

        // বৃত্তাকার বিন্যাস, লাইভ টার্গেটে
        const float CluSpacing = 2.2f;
        /// <summary>
        /// Spaces `n` models evenly around a circle in the XZ plane. The radius is 1.1 for one or
        /// two models and 1 + 0.32·n otherwise, so five models give a radius of 2.6, or 5.72 once
        /// scaled by CluSpacing.
        /// </summary>
        void Arrange()
        {
            int n = _cluUnits.Count;
            // Making the radius grow with `n` keeps neighbouring models from overlapping as the
            // count rises.
            float ring = n <= 2 ? 1.1f : 1f + n * 0.32f;
            for (int i = 0; i < n; i++)
            {
                float a = (float)i / n * Mathf.PI * 2f;
                Vector3 h = new Vector3(Mathf.Cos(a) * ring, 0f, Mathf.Sin(a) * ring);
                // Homes are appended, not replaced, so `_cluHome[i]` lines up with `_cluUnits[i]`
                // only if both lists start empty before each build.
                _cluHome.Add(h);
                // Each model is placed at its home times CluSpacing, while the unscaled home is
                // what gets stored; UpdateFormula then eases toward the stored value.
                _cluUnits[i].localPosition = h * CluSpacing;
            }
        }

        /// <summary>
        /// Redraws the build-mode cluster from the chosen positive and negative parts and their
        /// counts, then sets the balance label and the tip. It returns at once while `_fRoot` is
        /// unset.
        /// </summary>
        void BuildScene()
        {
            if (!_fRoot) return;
            // Clearing first lets repeated calls replace the old models instead of stacking new
            // ones on top.
            ClearCluster();
            ValencyContent.Ion pi = PIon, ni = NIon;
            int a = _ua, b = _ub;
            // উপাদানগুলো ক্লাস্টারে এক একটা করে যোগ হয়,
            // হিসাবটি চার্জ সমতার (যৌগ নিরপেক্ষ)।
            while (a > 0 || b > 0)
            {
                // The post-decrement tests the old count, so each side adds exactly its count of
                // models. The two sides alternate until the shorter runs out: `_ua` = 2 and `_ub`
                // = 3 give the order +, −, +, −, −.
                if (a-- > 0)
                    _cluUnits.Add(Unit(pi.rad ? pi.key : pi.s, pi.rad, +1, pi.v, pi.cov,
                        pi.cov ? "" : "+" + ValencyContent.Bn(pi.v), Hex("A5D8FF")));
                if (b-- > 0)
                    _cluUnits.Add(Unit(ni.rad ? ni.key : ni.s, ni.rad, -1, ni.v, pi.cov,
                        pi.cov ? "" : "−" + ValencyContent.Bn(ni.v), Hex("FFC9C9")));
            }
            Arrange();
            // Neutrality is checked on total charge, count times valency. For example, 2 × 3 = 6
            // on one side against 3 × 2 = 6 on the other is equal.
            int pt = _ua * pi.v, nt = _ub * ni.v;
            bool neutral = pt == nt;
            SetLabel(_balLabel,
                neutral
                    ? "আধান সমান"
                    : "+" + ValencyContent.Bn(pt) + " আর −" + ValencyContent.Bn(nt) + ", সমান নয়",
                neutral ? CLeaf : Hex("FF8787"));
            // For covalent pairs the tip says the numbers are only being matched; otherwise it
            // spells out both products and whether they balance.
            ShowTip(pi.cov
                ? ValencyContent.Sub(pi.s) + " আর " + ValencyContent.Sub(ni.s)
                  + " আসলে অণু গঠন করে। এখানে শুধু সংখ্যা মেলানোর জন্য আলাদা করে দেখানো।"
                : "মোট ধনাত্মক আধান " + ValencyContent.Bn(_ua) + " × " + ValencyContent.Bn(pi.v) + " = <b>+" + ValencyContent.Bn(pt)
                  + "</b> · মোট ঋণাত্মক " + ValencyContent.Bn(_ub) + " × " + ValencyContent.Bn(ni.v) + " = <b>−" + ValencyContent.Bn(nt)
                  + "</b> → " + (neutral
                      ? "<b><color=#8CE99A>সমান, যৌগ নিরপেক্ষ</color></b>"
                      : "<b><color=#FF8787>সমান নয়</color></b>"));
        }

        // =================================================================
        //   5) উলটো ধাঁধা:  x  ,  X  →  XY
        // =================================================================
        ValencyContent.Reverse RV => ValencyContent.Reverses[_rvi];

        /// <summary>
        /// Maps an element symbol to its Bengali name for the quiz text; any symbol not listed is
        /// returned unchanged.
        /// </summary>
        static string XName(string x)
        {
            switch (x)
            {
                case "Fe": return "আয়রন";
                case "Cu": return "কপার";
                case "Pb": return "লেড";
                case "Al": return "অ্যালুমিনিয়াম";
                case "Na": return "সোডিয়াম";
                case "C":  return "কার্বন";
                case "S":  return "সালফার";
                case "P":  return "ফসফরাস";
                case "Ca": return "ক্যালসিয়াম";
                default:   return x;
            }
        }

        /// <summary>
        /// Selects quiz entry `i` after clamping it into the Reverses range, so an out-of-range
        /// pill index still loads the nearest entry. It then resets the reveal state and redraws
        /// both the panel and the scene.
        /// </summary>
        void LoadReverse(int i)
        {
            _rvi = Mathf.Clamp(i, 0, ValencyContent.Reverses.Length - 1);
            // `_rvAns = -1` matches no option value from 1 to 6, so no option shows as a wrong
            // pick until the user answers.
            _rvRev = false; _rvAns = -1;
            Note(_rvMsg, "আগে অনুমান করুন।", 0);
            RevUI(); RevScene();
        }

        /// <summary>
        /// Syncs the reverse-mode panel with the current entry: it marks the chosen formula pill,
        /// writes the question, and sets the six answer pills.
        /// </summary>
        void RevUI()
        {
            ValencyContent.Reverse r = RV;
            if (_rvPills != null)
                for (int k = 0; k < _rvPills.Count; k++)
                    SetPillOn(_rvPills[k], k == _rvi);
            SetText(_rvQ, "<b><size=125%>" + ValencyContent.Sub(r.f) + "</size></b> যৌগে " + ValencyContent.Sub(r.y)
                + "-এর যোজনী " + ValencyContent.Bn(r.yv) + "। তাহলে <b>" + XName(r.x) + " (" + r.x + ")</b>-এর যোজনী কত?");
            if (_rvOpts != null)
                for (int k = 0; k < _rvOpts.Count; k++)
                {
                    // Answer pill `k` stands for valency `k + 1`, matching the callback wired in
                    // BuildFormulaControls.
                    int val = k + 1;
                    SetPillOn(_rvOpts[k], false);
                    SetPillDisabled(_rvOpts[k], _rvRev);
                    // After the reveal every option is disabled, the correct one is recoloured,
                    // and a wrong pick gets a second colour. Because of the `else`, a correct pick
                    // shows only the correct colour.
                    if (_rvRev)
                    {
                        if (val == r.V) _rvOpts[k].fill.color = Hex("2F9E44");
                        else if (val == _rvAns) _rvOpts[k].fill.color = Hex("3A1C1C");
                    }
                }
            UpdateBadge();
        }

        /// <summary>
        /// Records one answer for the current entry, builds the worked explanation, and redraws.
        /// Later clicks are ignored until LoadReverse clears `_rvRev`.
        /// </summary>
        void RevAnswer(int n)
        {
            // The guide key is added before the early return, so any click on an option completes
            // that guide step.
            _gDone.Add("f5");
            if (_rvRev) return;
            ValencyContent.Reverse r = RV;
            bool ok = n == r.V;
            _rvAns = n; _rvRev = true;
            // The other side's total valency is `b × yv`, and spreading it over `a` atoms of `x`
            // gives the answer. For example, a = 2, b = 3, yv = 2 gives a total of 6, and 6 ÷ 2 =
            // 3.
            int total = r.b * r.yv;
            string yn = ValencyContent.Sub(r.y);
            string note = (ok ? "<b>ঠিক!</b> " : "<b>হয়নি, উত্তর " + ValencyContent.Bn(r.V) + "।</b> ")
                + ValencyContent.Bn(r.b) + "টি " + yn + ", প্রতিটির যোজনী " + ValencyContent.Bn(r.yv)
                + " → মোট " + ValencyContent.Bn(r.b) + " × " + ValencyContent.Bn(r.yv) + " = <b>"
                + ValencyContent.Bn(total) + "</b>। এই " + ValencyContent.Bn(total) + " ভাগ হয় "
                + ValencyContent.Bn(r.a) + "টি " + r.x + "-এর মধ্যে → " + ValencyContent.Bn(total) + " ÷ "
                + ValencyContent.Bn(r.a) + " = <b>" + ValencyContent.Bn(r.V) + "</b>।";
            // একই উপাদান ভিন্ন যৌগে ভিন্ন যোজনী নিলে তা দেখানো হয়।
            var shown = new List<int>();
            // Collects each distinct valency that the same element takes in other quiz entries. An
            // empty list adds no note.
            foreach (var o in ValencyContent.Reverses)
                if (o.x == r.x && o.V != r.V && !shown.Contains(o.V)) shown.Add(o.V);
            if (shown.Count > 0)
            {
                string first = "";
                for (int k = 0; k < shown.Count; k++) first += (k > 0 ? ", " : "") + ValencyContent.Bn(shown[k]);
                note += " লক্ষ করুন: অন্য যৌগে " + r.x + "-এর যোজনী " + first
                    + "। একে বলে <b>পরিবর্তনশীল যোজনী</b>।";
            }
            // The entry's optional extra tip is appended only when it is non-empty.
            if (!string.IsNullOrEmpty(r.tip))
                note += " (" + ValencyContent.Sub(r.f) + " = " + r.tip + ")";
            Note(_rvMsg, note, ok ? 1 : 2);
            // The particle burst and celebration play only for a correct answer.
            if (ok)
            {
                Burst(Vector3.zero, CLeaf, 36, 3f, 0.3f, 1f);
                Celebrate(Vector3.zero);
            }
            RevUI(); RevScene();
        }

        /// <summary>
        /// Draws the quiz cluster: `a` models of `x` and `b` models of `y`, added in alternation as
        /// in BuildScene. Until the reveal, the `x` models are labelled "?" in a highlight colour.
        /// </summary>
        void RevScene()
        {
            if (!_fRoot) return;
            ClearCluster();
            ValencyContent.Reverse r = RV;
            int total = r.b * r.yv;
            // Any `y` longer than two characters is treated as a multi-atom group and built with
            // RadGroup rather than as a single atom.
            bool yPoly = r.y.Length > 2;
            int na = r.a, nb = r.b;
            while (na > 0 || nb > 0)
            {
                if (na-- > 0)
                    _cluUnits.Add(Unit(r.x, false, +1, r.V, r.cov,
                        _rvRev ? (r.cov ? ValencyContent.Bn(r.V) : "+" + ValencyContent.Bn(r.V)) : "?",
                        _rvRev ? Hex("A5D8FF") : Hex("FFD43B")));
                if (nb-- > 0)
                    _cluUnits.Add(Unit(r.y, yPoly, -1, r.yv, r.cov,
                        (r.cov ? "" : "−") + ValencyContent.Bn(r.yv), Hex("FFC9C9")));
            }
            Arrange();
            // After the reveal the label shows both sides as equal, either as a product equation
            // for covalent entries or as matching + and − charge totals.
            SetLabel(_balLabel,
                _rvRev
                    ? (r.cov ? "হাত মিলল: " + ValencyContent.Bn(r.a) + "×" + ValencyContent.Bn(r.V) + " = " + ValencyContent.Bn(r.b) + "×" + ValencyContent.Bn(r.yv) : "+" + ValencyContent.Bn(total) + " = −" + ValencyContent.Bn(total))
                    : r.x + "-এর যোজনী = ?",
                _rvRev ? CLeaf : CYellow);
            ShowTip(_rvRev
                ? ValencyContent.Bn(r.a) + "টি " + r.x + " × " + ValencyContent.Bn(r.V) + " = <b>" + ValencyContent.Bn(total)
                  + "</b> · " + ValencyContent.Bn(r.b) + "টি " + ValencyContent.Sub(r.y) + " × " + ValencyContent.Bn(r.yv)
                  + " = <b>" + ValencyContent.Bn(total) + "</b> → দুই দিক সমান"
                : "হলুদ <b>?</b> লেখা গোলাগুলো " + r.x + "। অন্য দিকের মোট যোজনী গুনে বের করুন।");
        }

        /// <summary>
        /// Called each frame with the frame's delta time. It turns the whole cluster at 0.25 rad/s
        /// and spins each model on its own axis at 0.5 rad/s.
        /// </summary>
        void UpdateFormula(float dt, float raw)
        {
            if (_clu) _clu.Rotate(0f, dt * 0.25f * Mathf.Rad2Deg, 0f, Space.Self);
            // `k = 1 − e^(−4·dt)` gives easing that does not depend on frame rate. At dt = 1/60, k
            // is about 0.064, so each model covers about 6.4% of the remaining distance per frame.
            float k = 1f - Mathf.Exp(-dt * 4f);
            for (int i = 0; i < _cluUnits.Count; i++)
            {
                Transform t = _cluUnits[i];
                // Destroyed models are skipped, but indexing `_cluHome` by `i` still relies on
                // both lists having the same length.
                if (!t) continue;
                t.localPosition = Vector3.Lerp(t.localPosition, _cluHome[i], k);
                t.Rotate(0f, dt * 0.5f * Mathf.Rad2Deg, 0f, Space.Self);
            }
        }
        /// <summary>
        /// Badge text for the current mode: the formula built from `_ua` and `_ub` in mode 0, or
        /// the current quiz formula in mode 1.
        /// </summary>
        string FormulaBadge() =>
            _fMode == 0
                ? "যোজনী থেকে সংকেত · " + FStr(_ua, _ub)
                : "সংকেত থেকে যোজনী · " + ValencyContent.Sub(RV.f);

        /// <summary>
        /// Builds the left panel for this page: a mode switch, then one container per mode. Each
        /// pill group records a guide key when pressed. The whole column is stored in
        /// `_ctrlRoots[3]`.
        /// </summary>
        void BuildFormulaControls(Transform content)
        {
            var col = VBox(content, 10f, "Formula Panel");
            var modeRow = ModeRow(col);
            _fm0 = ModeCard(modeRow, "যোজনী থেকে সংকেত", -1, () => SetFMode(0));
            _fm1 = ModeCard(modeRow, "সংকেত থেকে যোজনী", -1, () => SetFMode(1));

            _fBuildRoot = VBox(col, 10f, "Build Mode").gameObject;
            Section((RectTransform)_fBuildRoot.transform, "ধনাত্মক অংশ");
            // Pressing a positive-part pill completes guide key "f4", the last step of the
            // build-mode tour in RefreshGuide.
            _posPills = PillFlow((RectTransform)_fBuildRoot.transform, "Positive Buttons", ValencyContent.Pos.Length, 1, 17f, i =>
            {
                _gDone.Add("f4");
                PickPos(i);
            });
            // Each pill shows the part's formula with its valency as a superscript.
            for (int i = 0; i < ValencyContent.Pos.Length; i++)
                SetPillText(_posPills[i], ValencyContent.Sub(ValencyContent.Pos[i].s)
                    + "<sup>" + ValencyContent.Pos[i].v + "</sup>");
            Section((RectTransform)_fBuildRoot.transform, "ঋণাত্মক অংশ");
            _negPills = PillFlow((RectTransform)_fBuildRoot.transform, "Negative Buttons", ValencyContent.Neg.Length, 1, 17f, PickNeg);
            for (int i = 0; i < ValencyContent.Neg.Length; i++)
                SetPillText(_negPills[i], ValencyContent.Sub(ValencyContent.Neg[i].s)
                    + "<sup>" + ValencyContent.Neg[i].v + "</sup>");
            var qF = Card((RectTransform)_fBuildRoot.transform, "Ask Card", CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            _fQ = InfoText(qF, "", 16f, CInk, "Question");
            // Both steppers call Step, with `true` for the positive count and `false` for the
            // negative count, and −1 or +1 for the change.
            _stA = MakeStepper((RectTransform)_fBuildRoot.transform, "", () => Step(true, -1), () => Step(true, 1));
            _stB = MakeStepper((RectTransform)_fBuildRoot.transform, "", () => Step(false, -1), () => Step(false, 1));
            _fPrev = Big((RectTransform)_fBuildRoot.transform, "", 30f, Color.white, "Preview");
            var chk = ModeRow((RectTransform)_fBuildRoot.transform);
            _fCheck = MakePill(chk, "মিলিয়ে দেখুন", 0, CheckFormula, 17f);
            _fShow = MakePill(chk, "ধাপে ধাপে দেখান", 1, ShowSteps, 17f);
            NoteCard((RectTransform)_fBuildRoot.transform, out _fMsg);
            _fSteps = InfoCard((RectTransform)_fBuildRoot.transform, "ক্রস-গুণের ধাপ");
            _fStepsText = InfoText(_fSteps, "", 17f, CInk, "Steps");

            _fRevRoot = VBox(col, 10f, "Reverse Mode").gameObject;
            Section((RectTransform)_fRevRoot.transform, "সংকেত বাছুন");
            // Choosing a formula completes guide key "f6" before loading that entry.
            _rvPills = PillFlow((RectTransform)_fRevRoot.transform, "Formula Buttons", ValencyContent.Reverses.Length, 1, 17f, i =>
            {
                _gDone.Add("f6");
                LoadReverse(i);
            });
            for (int i = 0; i < ValencyContent.Reverses.Length; i++)
                SetPillText(_rvPills[i], ValencyContent.Sub(ValencyContent.Reverses[i].f));
            var qR = Card((RectTransform)_fRevRoot.transform, "Ask Card", CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            _rvQ = InfoText(qR, "", 16f, CInk, "Question");
            // Six answer pills pass `i + 1`, so the choices are valencies 1 to 6.
            _rvOpts = PillFlow(qR, "Answer Buttons", 6, 0, 18f, i => RevAnswer(i + 1));
            for (int i = 0; i < 6; i++) SetPillText(_rvOpts[i], ValencyContent.Bn(i + 1));
            NoteCard((RectTransform)_fRevRoot.transform, out _rvMsg);
            Pause(col);
            _ctrlRoots[3] = col.gameObject;
        }

        // =================================================================
        //   ডানে: পর্যালোচনা
        // =================================================================
        void BuildFormulaInfo(Transform content)
        {
            // Builds the right-hand review pane for this page, with the header, the
            // formula-writing rules and the worked examples, and stores it in `_panes[3]`.
            var col = VBox(content, 12f, "Formula Info");
            InfoHeader(col, "রাসায়নিক সংকেত", ValencyContent.PartTags[3], "যোজনী আড়াআড়ি বদলে সংকেত লিখুন");
            var rules = Block(col, "Rules", "সংকেত লেখার নিয়ম");
            PointCards(rules, ValencyContent.Rules);
            ExampleCards(col, ValencyContent.FExamples);
            _panes[3] = col.gameObject;
        }

        // =====================================================================
        //   ধাপে ধাপে গাইড
    // =====================================================================
    void ClearGuideRefs()
    {
        // Empties every guide cache and clears the saved control references, so the guide cannot
        // later touch controls from an earlier build.
        _gOn.Clear(); _gTargets.Clear(); _gHalos.Clear(); _gFront.Clear();
        _gTag = null; _gTagText = null; _fShow = _fCheck = _rNh4 = null;
    }

    /// <summary>
    /// Returns the container of a pill group by taking the parent of the first pill's button, so
    /// the guide can frame the whole group. It returns null for a null or empty list.
    /// </summary>
    static RectTransform FlowOf(List<Pill> pills)
        => pills != null && pills.Count > 0 && pills[0].button
            ? pills[0].button.transform.parent as RectTransform : null;

    /// <summary>
    /// Returns a stepper's row through its minus button's parent, or null if the stepper or the
    /// button is missing.
    /// </summary>
    static RectTransform RowOf(Stepper s)
        => s != null && s.minus != null && s.minus.button
            ? s.minus.button.transform.parent as RectTransform : null;

    /// <summary>
    /// Creates the floating "press here" tag under `_uiRoot`. Its pivot is bottom-centre, so the
    /// position StepGuide sets becomes the tag's bottom edge.
    /// </summary>
    void BuildGuideTag()
    {
        _gTag = UiRect("Guide Tag", _uiRoot, false);
        var img = Get<Image>(_gTag.gameObject);
        img.sprite = Round;
        img.type = Image.Type.Sliced;
        img.pixelsPerUnitMultiplier = 56f / 24.5f;
        img.color = CGold;
        img.raycastTarget = false;
        _gTag.pivot = new Vector2(0.5f, 0f);
        _gTag.anchorMin = _gTag.anchorMax = new Vector2(0.5f, 0f);
        var lay = Get<HorizontalLayoutGroup>(_gTag.gameObject);
        lay.padding = new RectOffset(12, 12, 2, 4);
        lay.childControlWidth = true;
        lay.childControlHeight = false;
        lay.childForceExpandWidth = lay.childForceExpandHeight = false;
        lay.childAlignment = TextAnchor.MiddleCenter;
        // The tag's width follows its text, while its height stays fixed at 30.
        var fit = Get<ContentSizeFitter>(_gTag.gameObject);
        fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        fit.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
        _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30f);

        _gTagText = Txt(_gTag, "এখানে চাপুন", 15f, Hex("2B1D00"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
        _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
        _gTagText.lineSpacing = 0f;
        _gTagText.margin = Vector4.zero;
        _gTagText.alignment = TextAlignmentOptions.Midline;
        _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30f);

        var cv = Get<Canvas>(_gTag.gameObject);
        cv.overrideSorting = true;
        // Sorting one above the lifted controls (+30 in AddTarget) keeps the tag drawn over the
        // highlighted controls. It starts hidden until Hint finds a target.
        cv.sortingOrder = canvasSortingOrder + 31;
        _gTag.gameObject.SetActive(false);
    }

    /// <summary>
    /// Marks a guide step as done and re-evaluates at once so the next hint appears.
    /// </summary>
    void Done(string key) { _gDone.Add(key); RefreshGuide(); }

    /// <summary>
    /// Picks the next guide step for the current tab and page state. It does nothing until
    /// BuildGuideTag has made the tag.
    /// </summary>
    void RefreshGuide()
    {
        if (!_gTag) return;
        // Per-page ordered tours: each workspace page walks its controls in order.
        switch (_tab)
        {
            case 0:
                if (!_shRev) Hint("v1", null, FlowOf(_v1Pills));
                else if (!_shRev2) Hint("v2", null, FlowOf(_v2Pills));
                else Hint("z", null, FlowOf(_zPills));
                break;
            case 1: // stage by stage
                if (_yStage == 1) Hint("y1", null, FlowOf(_yOpts));
                else if (_yStage == 2) Hint("y2", new[] { _yGo });
                else if (_yStage == 3) Hint("y3", null, FlowOf(_yOpts));
                else Hint("y4", null, _yPills.Count > 0 && _yPills[0].button
                    ? _yPills[0].button.transform.parent as RectTransform : null);
                break;
            case 2:
                if (!_rRev) Hint("r1", null, FlowOf(_rOpts));
                else if (!_gDone.Contains("r2")) Hint("r2", new[] { _rNh4 });
                else Hint("r3", null, FlowOf(_rPills));
                break;
            // Any other tab uses the formula tour. Reverse mode alternates between the answer
            // options and the formula pills, while build mode runs steppers, then check, then
            // step-by-step, then positive parts.
            default:
                if (_fMode == 1)
                {
                    if (!_rvRev) Hint("f5", null, FlowOf(_rvOpts));
                    else Hint("f6", null, FlowOf(_rvPills));
                }
                else if (!_gDone.Contains("f1")) Hint("f1", null, RowOf(_stA), RowOf(_stB));
                else if (!_gDone.Contains("f2")) Hint("f2", new[] { _fCheck });
                else if (!_gDone.Contains("f3")) Hint("f3", new[] { _fShow });
                else Hint("f4", null, FlowOf(_posPills));
                break;
        }
    }

    /// <summary>Clears every prior highlight (pill state, scale, halo and
    /// sort override), then highlights `pills` and `rects`: a halo, a
    /// sorting override and a scroll into view.</summary>
    void Hint(string key, Pill[] pills, params RectTransform[] rects)
    {
        // Each earlier highlight is undone first so that only the new step's controls stay lit.
        foreach (var p in _gOn)
            if (p != null && p.button)
            {
                SetPillOn(p, false);
                p.button.transform.localScale = Vector3.one;
            }
        _gOn.Clear();
        foreach (var t in _gTargets)
            if (t)
            {
                if (t.GetComponent<Button>()) t.localScale = Vector3.one;
                if (_gHalos.TryGetValue(t, out var halo) && halo) halo.gameObject.SetActive(false);
                if (_gFront.TryGetValue(t, out var c) && c) c.overrideSorting = false;
            }
        _gTargets.Clear();

        // A completed hint, or edit mode, hides the tag.
        if (_gDone.Contains(key) || !Application.isPlaying)
        {
            if (_gTag) _gTag.gameObject.SetActive(false);
            return;
        }
        if (pills != null)
            foreach (var p in pills)
                if (p != null && p.button && p.button.gameObject.activeInHierarchy)
                {
                    SetPillOn(p, true);
                    _gOn.Add(p);
                    AddTarget((RectTransform)p.button.transform);
                }
        if (rects != null)
            foreach (var r in rects)
                if (r && r.gameObject.activeInHierarchy) AddTarget(r);
        if (!_gTag) return;
        _gTag.gameObject.SetActive(_gTargets.Count > 0);
        _gTag.SetAsLastSibling();
        if (_gTargets.Count > 0) ScrollIntoView(_gTargets[0]);
        // The tag points at the first step; when several controls are lit,
        // it says pick one of them rather than implying there is one button.
        bool multi = _gTargets.Count > 1 || (rects != null && rects.Length > 0 && pills == null && key != "f1");
        if (_gTagText) SetText(_gTagText, multi ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
    }

    /// <summary>
    /// Adds a control to the lit set, creating its halo once and caching it in `_gHalos` for reuse.
    /// </summary>
    void AddTarget(RectTransform t)
    {
        _gTargets.Add(t);
        // The halo is a frame: a stroke sprite with raycast off, so it never
        // paints over the control.
        if (!_gHalos.TryGetValue(t, out var halo) || !halo)
        {
            var hr = UiRect("Guide Halo", t, false);
            halo = Get<Image>(hr.gameObject);
            hr.anchorMin = Vector2.zero;
            hr.anchorMax = Vector2.one;
            hr.pivot = new Vector2(0.5f, 0.5f);
            // The halo extends 7 units past each edge. With `ignoreLayout` set, the parent's
            // layout group does not move or resize it.
            hr.offsetMin = new Vector2(-7f, -7f);
            hr.offsetMax = new Vector2(7f, 7f);
            Get<LayoutElement>(hr.gameObject).ignoreLayout = true;
            halo.sprite = StrokeSprite(4f);
            halo.type = Image.Type.Sliced;
            halo.pixelsPerUnitMultiplier = 2f;
            halo.color = CHalo;
            halo.raycastTarget = false;
            _gHalos[t] = halo;
        }

        halo.gameObject.SetActive(true);
        halo.transform.SetAsLastSibling();
        // Lift the control's own canvas (or add one) so the highlight draws
        // above its background and its siblings; restored in Hint.
        if (!_gFront.TryGetValue(t, out var cv) || !cv)
        {
            cv = t.GetComponent<Canvas>();
            if (!cv)
            {
                // A new nested canvas also gets a GraphicRaycaster so the control still receives
                // clicks while its sorting is overridden.
                cv = t.gameObject.AddComponent<Canvas>();
                t.gameObject.AddComponent<GraphicRaycaster>();
            }
            _gFront[t] = cv;
        }
        cv.overrideSorting = true;
        // +30 draws the control above its neighbours but below the tag at +31.
        cv.sortingOrder = canvasSortingOrder + 30;
    }

    /// <summary>Scrolls the parent scroll view just far enough that the
    /// target, with room for the tag, lies inside the viewport.</summary>
    void ScrollIntoView(RectTransform t)
    {
        // Does nothing unless the target sits inside a ScrollRect that has both a viewport and
        // content.
        var scroll = t.GetComponentInParent<ScrollRect>();
        if (!scroll || !scroll.viewport || !scroll.content) return;
        // Forcing a canvas update makes the corner positions reflect the current layout.
        Canvas.ForceUpdateCanvases();
        scroll.viewport.GetWorldCorners(_gc1);
        t.GetWorldCorners(_gc2);
        // The 46-unit clearance, scaled to world units, leaves room for the tag above the target.
        float clear = 46f * (_uiRoot ? _uiRoot.lossyScale.y : 1f);
        float delta = 0f;
        // Corners 0 and 1 are bottom-left and top-left. If the viewport top is at 500, the target
        // top at 480 and the clearance 46, then 526 exceeds 500, delta is −26, and the content
        // moves down by 26.
        if (_gc2[1].y + clear > _gc1[1].y) delta = _gc1[1].y - (_gc2[1].y + clear);
        else if (_gc2[0].y - clear < _gc1[0].y) delta = _gc1[0].y - (_gc2[0].y - clear);
        if (Mathf.Approximately(delta, 0f)) return;
        scroll.StopMovement();
        var cp = scroll.content.position;
        scroll.content.position = new Vector3(cp.x, cp.y + delta, cp.z);
        // Clamping afterwards keeps the scroll position within its 0–1 range after the direct
        // move.
        scroll.verticalNormalizedPosition = Mathf.Clamp01(scroll.verticalNormalizedPosition);
    }

    /// <summary>
    /// Animates the current highlight each frame and keeps the tag above the lit controls. It uses
    /// unscaled time, so the pulse continues when the time scale is zero.
    /// </summary>
    void StepGuide()
    {
        if (_gTargets.Count == 0) return;
        // `pulse` swings between 0 and 1. It drives halo alpha from 0.7 to 1.0 and pill scale from
        // 1.00 to 1.05.
        float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 5.5f);
        foreach (var t in _gTargets)
            if (t && _gHalos.TryGetValue(t, out var halo) && halo)
                halo.color = new Color(CHalo.r, CHalo.g, CHalo.b, 0.7f + 0.3f * pulse);
        foreach (var p in _gOn)
            if (p != null && p.button)
                p.button.transform.localScale = Vector3.one * (1f + 0.05f * pulse);
        if (!_gTag) return;
        var first = _gTargets[0];
        // When the first target is destroyed or hidden the tag hides too, and it shows again on a
        // later frame once that target is active.
        if (!first || !first.gameObject.activeInHierarchy)
        {
            _gTag.gameObject.SetActive(false);
            return;
        }
        else if (!_gTag.gameObject.activeSelf)
            _gTag.gameObject.SetActive(true);
        var last = _gTargets[_gTargets.Count - 1] ? _gTargets[_gTargets.Count - 1] : first;
        first.GetWorldCorners(_gc1);
        last.GetWorldCorners(_gc2);
        // The tag centres over the span from the first target's top-left corner to the last
        // target's top-right corner, then bobs 6 to 11 scaled units above it.
        Vector3 mid = new Vector3((_gc1[1].x + _gc2[2].x) * 0.5f, _gc1[1].y, 0f);
        float s = _uiRoot ? _uiRoot.lossyScale.y : 1f;
        _gTag.position = mid + Vector3.up * ((6f + 5f * pulse) * s);
    }

    /// <summary>
    /// Empties the caches and references for the other pages' controls, in the same way
    /// ClearGuideRefs does for the guide.
    /// </summary>
    void ClearHandRefs()
    {
        _stubs.Clear(); _partners.Clear();
        _yPills.Clear(); _yPillIdx.Clear(); _yOpts = null; _yGo = null; _mLat = _mMax = _mAct = null;
    }

    /// <summary>
    /// The clamp keeps any `_yi` inside the Compounds range, so an out-of-range index reads the
    /// first or last compound.
    /// </summary>
    ValencyContent.Compound Y => ValencyContent.Compounds[Mathf.Clamp(_yi, 0, ValencyContent.Compounds.Length - 1)];
}
}
