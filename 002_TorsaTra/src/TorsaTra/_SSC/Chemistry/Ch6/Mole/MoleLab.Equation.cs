/*
 * Drives two lab views, the mass-composition / empirical-formula view and the equation-balancing
 * view, on the same MoleLab class. For each view, the ...UI method rebuilds panel text and 3D
 * labels from the current state and runs after every button press. The Update... method eases the
 * 3D models toward that state each frame. Composition state lives in the _cp fields, and the
 * chosen sample comes from CpCur with its molar mass from CpMass. Equation state lives in the _eq
 * fields. EquationLoad resets coefficients and molecules before calling EquationUI, which uses
 * EqBalanced for both the atom check and the pan masses.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch6.Mole
{
    public partial class MoleLab : MonoBehaviour
    {
        /// <summary>
        /// Rebuilds the whole composition panel from _cpMode (0 mass percent, 1 empirical formula
        /// in steps, 2 molecular formula from a chosen multiple), _cpStage and _cpUserK, then
        /// refreshes the column labels, title, tip and badge.
        /// </summary>
        private void CompositionUI()
        {
            MoleContent.Sample sm = CpCur; float M = CpMass;
            // Three mode pills are assumed, so the loop lights only the one matching _cpMode.
            if (_cpModes != null) for (int i = 0; i < 3; i++) SetPillOn(_cpModes[i], i == _cpMode);
            if (_cpSamples != null) for (int i = 0; i < _cpSamples.Count; i++) SetPillOn(_cpSamples[i], i == _cpSample);
            // The step row only matters in mode 1 and the multiple row only in mode 2, so each is
            // hidden in the other modes.
            if (_cpStepRow) _cpStepRow.gameObject.SetActive(_cpMode == 1);
            if (_cpKRow)    _cpKRow.gameObject.SetActive(_cpMode == 2);
            // শেষ ধাপে "পরের ধাপ" নিষ্ক্রিয়
            SetPillDisabled(_cpStep, _cpStage >= 3);
            if (_cpK != null) SetText(_cpK.value, MoleContent.Bn(_cpUserK));

            StringBuilder b = new StringBuilder();
            if (_cpMode == 0) // গঠনশতকরা
            {
                // Mass percent of each element is count × atomic mass / M × 100. For example, with
                // n = 2, ar = 1.0 and M = 18.0, the element line shows 2.0 and 11.11%.
                b.Append("<b>" + sm.name + " (" + Formula(sm.f) + ")</b>, M = " + MoleContent.Num(M, 1) + " গ্রাম/মোল");
                for (int e = 0; e < sm.el.Length; e++)
                    b.Append("<br>" + sm.el[e] + ": " + MoleContent.Bn(sm.n[e]) + " × " + MoleContent.Num(sm.ar[e], 1) + " = " + MoleContent.Num(sm.n[e] * sm.ar[e], 1)
                             + " → <b>" + MoleContent.Num(sm.n[e] * sm.ar[e] / M * 100f, 2) + "%</b>");
                b.Append("<br><size=85%>পরমাণুর সংখ্যার অনুপাত আর ভরের অনুপাত এক নয়।</size>");
            }
            else if (_cpMode == 1) // স্থূল সংকেত, ধাপে ধাপে
            {
                // Moles per 100 g of compound are mass percent divided by atomic mass. This
                // simplifies to n × 100 / M, so the ratios keep the formula's atom proportions;
                // least holds the smallest value for step 3.
                float[] mol = new float[sm.el.Length]; float least = float.MaxValue;
                for (int e = 0; e < sm.el.Length; e++) { mol[e] = sm.n[e] * sm.ar[e] / M * 100f / sm.ar[e]; least = Mathf.Min(least, mol[e]); }
                b.Append("<b>১.</b> ১০০ গ্রাম যৌগ ধরি: ");
                for (int e = 0; e < sm.el.Length; e++) b.Append((e > 0 ? ", " : "") + sm.el[e] + " = " + MoleContent.Num(sm.n[e] * sm.ar[e] / M * 100f, 2) + " গ্রাম");
                // Each later step is appended only once _cpStage reaches it, so the text grows by
                // one line per press of the step button up to stage 3.
                if (_cpStage >= 1)
                {
                    b.Append("<br><b>২.</b> মোল = ভর / পারমাণবিক ভর: ");
                    for (int e = 0; e < sm.el.Length; e++) b.Append((e > 0 ? ", " : "") + sm.el[e] + " = " + MoleContent.Num(mol[e], 3));
                }
                if (_cpStage >= 2)
                {
                    b.Append("<br><b>৩.</b> ক্ষুদ্রতম (" + MoleContent.Num(least, 3) + ") দিয়ে ভাগ: ");
                    for (int e = 0; e < sm.el.Length; e++) b.Append((e > 0 ? " : " : "") + MoleContent.Num(mol[e] / least, 2));
                }
                if (_cpStage >= 3)
                {
                    b.Append("<br><b>৪.</b> পূর্ণসংখ্যার অনুপাত ");
                    // The whole-number ratio shown comes from the sample's stored counts divided
                    // by sm.k, not from rounding the decimal ratios above.
                    for (int e = 0; e < sm.el.Length; e++) b.Append((e > 0 ? " : " : "") + MoleContent.Bn(sm.n[e] / sm.k));
                    b.Append(" → স্থূল সংকেত <b>" + Formula(sm.emp) + "</b>");
                }
            }
            else // স্থূল সংকেতের গুণিতক থেকে আণবিক সংকেত
            {
                // The empirical unit's mass is the molar mass split into k equal parts. For
                // example, M = 180 with k = 6 gives 30.0.
                float empM = M / sm.k;
                b.Append("স্থূল সংকেত <b>" + Formula(sm.emp) + "</b>, এর ভর = " + MoleContent.Num(empM, 1));
                b.Append("<br>যৌগের মোলার ভর = <b>" + MoleContent.Num(M, 1) + "</b>");
                // The user's trial formula and its mass use _cpUserK, so the shown mass equals M
                // only when the user's multiple matches sm.k.
                b.Append("<br>তোমার সংকেত: (" + Formula(sm.emp) + ")<sub>" + MoleContent.Bn(_cpUserK) + "</sub> = " + Formula(CpEmpWithK(_cpUserK)) + ", ভর " + MoleContent.Num(empM * _cpUserK, 1));
            }
            SetText(_cpText, b.ToString());

            SetLabel(_cpTitle, sm.name + " · " + MoleContent.SModes[_cpMode], CLabel);
            // The big formula shows the user's trial formula in mode 2 and the (empirical)ₖ form
            // after the last step in mode 1; in every other case it shows the plain molecular
            // formula.
            string pic = _cpMode == 2 ? Formula(CpEmpWithK(_cpUserK)) : (_cpMode == 1 && _cpStage >= 3 ? "(" + Formula(sm.emp) + ")<sub>" + MoleContent.Bn(sm.k) + "</sub>" : Formula(sm.f));
            SetLabel(_cpFormula, pic, (_cpMode == 2 && _cpWin) ? CGood : Hex("ffe066"));

            // Up to three column segments exist; segments for element slots the sample lacks are
            // hidden, and the rest get that element's colour and its mass percent to one decimal.
            for (int i = 0; i < 3; i++)
            {
                bool on = i < sm.el.Length;
                if (_cpSeg[i]) _cpSeg[i].gameObject.SetActive(on);
                if (_cpSegL[i]) _cpSegL[i].gameObject.SetActive(on);
                if (!on) continue;
                Color c = ElColor(sm.el[i]);
                Tint(_cpSeg[i].GetComponent<MeshRenderer>(), c, c * 0.18f);
                SetLabel(_cpSegL[i], sm.el[i] + " " + MoleContent.Num(sm.n[i] * sm.ar[i] / M * 100f, 1) + "%", CInk);
            }

            // One tip per mode, indexed by _cpMode; the mode-1 tip counts steps from 1 while
            // _cpStage counts from 0.
            string[] tips = new string[]
            {
                "ডানের স্তম্ভে প্রতিটি রঙের উচ্চতা = ওই মৌলের <b>ভরের</b> শতাংশ।",
                _cpStage < 3 ? "ধাপ " + MoleContent.Bn(_cpStage + 1) + " / ৪: \"পরের ধাপ\" চাপুন।" : "অণুটি " + MoleContent.Bn(sm.k) + "টি সমান " + Formula(sm.emp) + " ভাগে ভাগ হলো।",
                "গুণিতক বদলে " + Formula(sm.emp) + " এককের সংখ্যা মেলান, তারপর মিলিয়ে দেখুন।"
            };
            ShowTip(tips[_cpMode]); UpdateBadge();
        }

        /// <summary>
        /// Per-frame animation: raw is used as the easing step for every Lerp and MoveTowards here,
        /// and dt only advances _cpSpin.
        /// </summary>
        private void UpdateComposition(float dt, float raw)
        {
            float t = Time.time; MoleContent.Sample sm = CpCur;
            // Mode 2 lays out the user's chosen number of units; the other modes lay out the
            // sample's true multiple.
            int k = _cpMode == 2 ? _cpUserK : sm.k;
            // শেষ ধাপে বা গুণিতক মোডে এককগুলো আলাদা হয়ে সরে যায়
            float want = _cpMode == 1 && _cpStage >= 3 || _cpMode == 2 ? 1f : 0f;
            // _cpSplit eases between 0 and 1 at 1.5 per unit of raw, widening the spacing between
            // units as it rises.
            _cpSplit = Mathf.MoveTowards(_cpSplit, want, raw * 1.5f);
            int atoms = CpUnitAtoms().Count;
            // Spacing grows with the square root of the atoms per unit. For example, 5 atoms give
            // ceil(√5) = 3 and 0.3 × 3 + 0.1 = 1.0, multiplied by 0.98 when joined and 1.45 when
            // fully split.
            float spacing = (0.3f * Mathf.CeilToInt(Mathf.Sqrt(atoms)) + 0.1f) * Mathf.Lerp(0.98f, 1.45f, _cpSplit);
            // Units per row: k up to 3 stays on one row, 4 uses 2 per row, 5 or 6 use 3, and
            // anything larger uses 4.
            int per = k <= 3 ? k : k <= 4 ? 2 : k <= 6 ? 3 : 4;
            for (int i = 0; i < _cpUnits.Count; i++)
            {
                Transform u = _cpUnits[i]; if (!u) continue;
                // Only the first k pooled units are shown; the active flag is touched only when it
                // changes.
                bool on = i < k; if (u.gameObject.activeSelf != on) u.gameObject.SetActive(on);
                if (!on) continue;
                Vector3 p = Slot(i, k, per, spacing, Vector3.zero);
                // Positions move a fraction of the way to their slot each frame rather than
                // snapping.
                u.localPosition = Vector3.Lerp(u.localPosition, p, raw * 6f);
                u.localRotation = Quaternion.Euler(0f, Wave(t, 0.8f, 12f, i), 0f);
            }
            if (_cpAtoms) // পুরো মডেলটা স্তম্ভের উচ্চতার মধ্যে আঁটিয়ে রাখি
            {
                // Row count is k divided by units per row, rounded up. For example, k = 5 with per
                // = 3 gives 2 rows and a width of 3 × spacing.
                int lines = Mathf.CeilToInt(k / (float)Mathf.Max(1, per));
                float width = Mathf.Max(per, lines) * spacing;
                // Scales the model down only, never up, so its widest extent fits within TowerH.
                // 0.1 is the smallest width used.
                float fit = Mathf.Min(1f, TowerH / Mathf.Max(0.1f, width));
                _cpAtoms.localScale = Vector3.one * Mathf.Lerp(_cpAtoms.localScale.x, fit, raw * 4f);
                _cpSpin += dt * 15f;
                _cpAtoms.localRotation = Quaternion.Euler(0f, Wave(t, 0.4f, 20f, 0f), 0f);
            }
            if (_cpHalo)
            {
                // গুণিতক মিললে বা স্থূল সংকেতের শেষ ধাপে আলোকিত হয়
                bool show = (_cpMode == 2 && _cpWin) || (_cpMode == 1 && _cpStage >= 3);
                if (_cpHalo.gameObject.activeSelf != show) _cpHalo.gameObject.SetActive(show);
                // The halo sits on the first unit and pulses between scale 1.1 and 1.3.
                if (show && _cpUnits.Count > 0 && _cpUnits[0]) { _cpHalo.position = _cpUnits[0].position; _cpHalo.localScale = Vector3.one * (1.2f + 0.1f * Mathf.Sin(t * 3f)); }
            }

            // কলাম: প্রতিটি মৌলের উচ্চতা তার ভর অনুপাতে
            float cy = 0.06f;
            for (int i = 0; i < 3 && i < _cpSeg.Count; i++)
            {
                if (i >= sm.el.Length || !_cpSeg[i]) continue;
                // part is the element's mass fraction, so the full stack of segments approaches
                // TowerH.
                float part = sm.n[i] * sm.ar[i] / CpMass;
                // A floor of 0.02 keeps a very light element's segment visible.
                float hh = Mathf.Max(0.02f, TowerH * part);
                hh = Mathf.Lerp(_cpSeg[i].localScale.y, hh, raw * 5f);
                _cpSeg[i].localScale = new Vector3(0.84f, hh, 0.84f);
                // Each segment is centred at half its height above the current top, and cy then
                // moves up by its height so the next segment sits on it.
                _cpSeg[i].localPosition = new Vector3(0f, cy + hh * 0.5f, 0f);
                if (_cpSegL[i]) _cpSegL[i].transform.localPosition = new Vector3(-0.95f, cy + hh * 0.5f, 0f);
                cy += hh;
            }
        }
        private string CompositionBadge() =>
            Formula(CpCur.f) + " · " + MoleContent.SModes[_cpMode];

        /// <summary>
        /// Picks one hint in priority order: an unfinished step sequence, then an unsolved
        /// multiple, then an untried mode switch, and finally the ask widget's own guide, falling
        /// back to no hint.
        /// </summary>
        private void CompositionGuide()
        {
            if (_cpMode == 1 && _cpStage < 3) Hint(_gDone.Contains("s_step") ? "s_step2*" : "s_step", new[] { _cpStep });
            else if (_cpMode == 2 && !_cpWin) { if (_gDone.Contains("s_k")) Hint("s_check*", new[] { _cpCheck }); else Hint("s_k*", null, _cpK != null ? RowOf(_cpK) : null); }
            else if (!_gDone.Contains("s_mode")) Hint("s_mode", null, FlowOf(_cpModes));
            else if (!AskGuide(_cpAsk)) Hint("none", null);
        }

        private MoleContent.Reaction EqCur => MoleContent.Reactions[_eqR];
        /// <summary>
        /// In ratio mode (1) the reaction's stored balanced coefficients are used; otherwise the
        /// user's coefficients in _eqC are used.
        /// </summary>
        private int EqCoef(int i) => _eqMode != 1 ? _eqC[i] : EqCur.ok[i];

        /// <summary>
        /// Drops every reference into the equation view's scene and panel objects so later
        /// refreshes find nulls instead of stale objects; _eqC and the other state values are left
        /// as they are.
        /// </summary>
        private void ClearEquationRefs()
        {
            _eqRoot = _eqBeam = _eqHoldL = _eqHoldR = null;
            for (int i = 0; i < 2; i++) { _eqPan[i] = null; _eqRod[i] = null; }
            _eqMols.Clear();
            _eqTitle = _eqSign = _eqMassL = _eqMassR = null;
            _eqModes = _eqRx = _eqGiven = null;
            _eqCoef.Clear(); _eqCoefName.Clear(); _eqTable = null;
            _eqBalBox = _eqRatioBox = null; _eqAmt = null; _eqRead = _eqMsg = null; _eqAsk = null;
        }

        // বিক্রিয়ার সব মৌল, প্রথম যে ক্রমে দেখা যায়
        private static List<string> EqElements(MoleContent.Reaction r)
        {
            List<string> e = new List<string>();
            // Elements are listed in order of first appearance across all species, with duplicates
            // skipped.
            foreach (MoleContent.Species s in r.sp) foreach (string a in s.atoms) if (!e.Contains(a)) e.Add(a);
            return e;
        }
        /// <summary>
        /// Counts atoms of one element in a species; the atoms list repeats a symbol once per atom.
        /// </summary>
        private static int Count(MoleContent.Species sp, string el)
        {
            int n = 0;
            foreach (string a in sp.atoms) if (a == el) n++;
            return n;
        }

        /// <summary>
        /// Builds the balance scale (stand, beam, two hanging pans with holders and labels) under
        /// _view, then fills the pans via EqBuildMolecules.
        /// </summary>
        private void BuildEquationStage()
        {
            _eqRoot = Node("Equation Model", _view, true).transform;
            Box(_eqRoot, "Stand Base", new Vector3(0f, -1.75f, 0f), new Vector3(1.6f, 0.14f, 0.9f), Hex("343a40"));
            Cyl(_eqRoot, "Stand Post", new Vector3(0f, -0.72f, 0f), 0.08f, 2f, Hex("adb5bd"));
            _eqBeam = Node("Beam", _eqRoot).transform; _eqBeam.localPosition = new Vector3(0f, 0.30f, 0f);
            Box(_eqBeam, "Beam Bar", Vector3.zero, new Vector3(5.2f, 0.1f, 0.12f), Hex("ced4da"));
            Orb(_eqBeam, "Pivot", Vector3.zero, 0.13f, Hex("ffd43b"), Hex("ffd43b") * 0.3f);
            for (int i = 0; i < 2; i++)
            {
                _eqRod[i] = Cyl(_eqRoot, "Hanger " + (i + 1), Vector3.zero, 0.02f, 1f, Hex("868e96")).transform;
                Transform pan = Node(i == 0 ? "Left Pan" : "Right Pan", _eqRoot).transform;
                Cyl(pan, "Dish", Vector3.zero, 1.35f, 0.05f, Hex("dee2e6", 0.85f));
                _eqPan[i] = pan;
            }
            _eqHoldL = Node("Reactants", _eqPan[0]).transform; _eqHoldR = Node("Products", _eqPan[1]).transform;
            Label(_eqPan[0], "বিক্রিয়ক", CMuted, 1.9f, "Side Label").transform.localPosition = new Vector3(0f, -0.30f, 0f);
            Label(_eqPan[1], "উৎপাদ", CMuted, 1.9f, "Side Label").transform.localPosition = new Vector3(0f, -0.30f, 0f);
            _eqMassL = Label(_eqPan[0], "", Hex("ffe066"), 2.1f, "Mass Label"); _eqMassL.transform.localPosition = new Vector3(0f, -0.62f, 0f);
            _eqMassR = Label(_eqPan[1], "", Hex("ffe066"), 2.1f, "Mass Label"); _eqMassR.transform.localPosition = new Vector3(0f, -0.62f, 0f);
            _eqSign = Label(_eqRoot, "", CInk, 4f, "Sign"); _eqSign.transform.localPosition = new Vector3(0f, 1.0f, 0f);
            _eqTitle = Label(_eqRoot, "", CLabel, 3.4f, "Name Label"); _eqTitle.transform.localPosition = new Vector3(0f, 2.3f, 0f);
            _result3D = ResultLabel(_eqRoot, 1.9f, 9f);
            EqBuildMolecules();
        }

        // বাঁ থালায় বিক্রিয়ক, ডান থালায় উৎপাদ; প্রতিটি পদার্থের ৬টি অণু বানিয়ে রাখা হয়
        private void EqBuildMolecules()
        {
            // Destroys the previous reaction's molecules before the list is cleared and rebuilt.
            foreach (List<Transform> old in _eqMols) foreach (Transform m in old) if (m) Zap(m.gameObject);
            _eqMols.Clear();
            // Molecule creation is skipped when the pan holders have not been built.
            if (!_eqHoldL || !_eqHoldR) return;
            MoleContent.Reaction r = EqCur;
            for (int s = 0; s < r.sp.Length; s++)
            {
                List<Transform> mols = new List<Transform>();
                float size = MolSize(r.sp[s].atoms);
                // Larger molecules are drawn smaller, and the 0.18 floor caps the scale at 0.36 /
                // 0.18 = 2.
                float scale = 0.36f / Mathf.Max(0.18f, size);
                for (int i = 0; i < 6; i++)
                    mols.Add(Molecule(s < r.split ? _eqHoldL : _eqHoldR, r.sp[s].f + " " + (i + 1), r.sp[s].atoms, scale, Vector3.zero));
                _eqMols.Add(mols);
            }
        }

        private void BuildEquationControls(Transform content)
        {
            RectTransform a = VBox(content, 10f, "Equation Panel");
            _eqModes = PillFlow(a, "Mode Buttons", 2, 1, 16f, i => { Done("e_mode"); _eqMode = i; EquationUI(); });
            for (int i = 0; i < 2; i++) SetPillText(_eqModes[i], MoleContent.EModes[i]);

            Section(a, "বিক্রিয়া বেছে নিন");
            _eqRx = PillFlow(a, "Reaction Buttons", MoleContent.Reactions.Length, 1, 15f, i => { Done("e_rx"); EquationLoad(i); });
            for (int i = 0; i < MoleContent.Reactions.Length; i++) SetPillText(_eqRx[i], MoleContent.Reactions[i].name);

            _eqBalBox = VBox(a, 8f, "Balance Box");
            for (int i = 0; i < 4; i++) // ৪টা সবসময় বানিয়ে রাখি; বিক্রিয়ায় পদ কম হলে বাকিগুলো লুকানো থাকে
            {
                // k copies i so that each stepper's lambdas keep their own row index instead of
                // sharing the loop variable.
                int k = i; RectTransform row = VBox(_eqBalBox, 2f, "Coefficient " + (i + 1));
                _eqCoefName.Add(Txt(row, "", 15, CMuted, FontStyles.Bold, TextAlignmentOptions.Left, "Species"));
                _eqCoef.Add(MakeStepper(row, "সহগ", () => EqSet(k, _eqC[k] - 1), () => EqSet(k, _eqC[k] + 1)));
            }
            // The atom table has three rows, and EquationUI hides rows beyond the reaction's
            // element count.
            _eqTable = Table(_eqBalBox, "Atom Table", "পরমাণু গণনা", new[] { "মৌল", "বাম পাশ", "ডান পাশ" },
                new[] { new[] { "", "", "" }, new[] { "", "", "" }, new[] { "", "", "" } }, 1f);

            _eqRatioBox = VBox(a, 8f, "Ratio Box");
            Section(_eqRatioBox, "কোন পদার্থের মোল জানা?");
            // Four given-substance pills match the four coefficient rows; EquationUI hides those
            // beyond the species count.
            _eqGiven = PillFlow(_eqRatioBox, "Given Buttons", 4, 1, 15f, i => { Done("e_given"); _eqGivenIdx = i; EquationUI(); });
            // The known amount moves in 0.5 mol steps, within EqAmount's range.
            _eqAmt = MakeStepper(_eqRatioBox, "মোল", () => EqAmount(-0.5f), () => EqAmount(0.5f));
            RectTransform rd = Card(_eqRatioBox, "Ratio Reading", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 6f);
            SectionHeader(rd, "মোল ও ভর", "সহগ = মোল অনুপাত");
            _eqRead = InfoText(rd, "", 16, CInk, "Values");
            NoteCard(a, out _eqMsg);

            _eqAsk = MakeAsk(a, "Equation Ask", MoleContent.EQuiz, null);
            // Registers this panel as the controls root for Part.
            Pause(a); _ctrlRoots[Part] = a.gameObject;
        }

        private void BuildEquationInfo(Transform content)
        {
            RectTransform a = VBox(content, 12f, "Equation Info");
            InfoHeader(a, "রাসায়নিক সমীকরণ", MoleContent.PartTags[4], "সমতা মানে পরমাণুর হিসাব মেলানো");
            RectTransform intro = InfoBlock(a, "Intro");
            InfoText(intro, "রাসায়নিক বিক্রিয়ায় পরমাণু তৈরি বা ধ্বংস হয় না, শুধু নতুনভাবে জোড়া লাগে। তাই সমীকরণের দুই পাশে প্রতিটি মৌলের <b>পরমাণু সংখ্যা সমান</b> হতে হয়। সমতা করতে শুধু <b>সহগ</b> বদলানো যায়, <b>সংকেতের সূচক</b> কখনো নয়। সমতাযুক্ত সমীকরণের সহগগুলোই বিক্রিয়ক ও উৎপাদের <b>মোল অনুপাত</b>।", 18, CInk, "Body");
            PointCards(a, MoleContent.EPoints); ExampleCards(a, MoleContent.EExamples);
            _panes[Part] = a.gameObject;
        }

        private void ResetEquation()
        {
            // Clears the quiz, returns to balancing mode and reloads the first reaction.
            AskReset(_eqAsk); _eqMode = 0; EquationLoad(0);
        }

        private void EquationLoad(int r)
        {
            // The index is clamped into the reaction list, and all coefficients restart at 1.
            _eqR = Mathf.Clamp(r, 0, MoleContent.Reactions.Length - 1);
            for (int i = 0; i < _eqC.Length; i++) _eqC[i] = 1;
            // Resetting _eqWon lets the success message and flash appear again for the new
            // reaction.
            _eqGivenIdx = 0; _eqMoles = 2f; _eqWon = false; Note(_eqMsg, "", 0);
            EqBuildMolecules(); EquationUI();
        }
        /// <summary>
        /// Coefficient edits are ignored outside balancing mode and are held to 1–6, matching the
        /// stepper limits set in EquationUI.
        /// </summary>
        private void EqSet(int i, int v) { if (_eqMode != 0) return; Done("e_coef"); _eqC[i] = Mathf.Clamp(v, 1, 6); EquationUI(); }
        /// <summary>
        /// The known amount is held between 0.5 and 10 mol.
        /// </summary>
        private void EqAmount(float d) { _eqMoles = Mathf.Clamp(_eqMoles + d, 0.5f, 10f); Done("e_amt"); EquationUI(); }

        /// <summary>
        /// Returns whether every element has equal atom counts on both sides, and always outputs
        /// the coefficient-weighted molar masses of each side.
        /// </summary>
        private bool EqBalanced(out float massL, out float massR)
        {
            MoleContent.Reaction r = EqCur;
            massL = massR = 0f;
            // Masses are summed before the element check, so massL and massR are filled even when
            // the method returns false early.
            for (int i = 0; i < r.sp.Length; i++)
                if (i < r.split) massL += EqCoef(i) * r.sp[i].M; else massR += EqCoef(i) * r.sp[i].M;
            foreach (string el in EqElements(r))
            {
                int l = 0, rr = 0;
                for (int i = 0; i < r.sp.Length; i++)
                    if (i < r.split) l += EqCoef(i) * Count(r.sp[i], el); else rr += EqCoef(i) * Count(r.sp[i], el);
                // The first element whose sides differ ends the check.
                if (l != rr) return false;
            }
            return true;
        }

        private string EqText()
        {
            MoleContent.Reaction r = EqCur;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < r.sp.Length; i++)
            {
                // r.split marks the first product, so an arrow goes before it and a plus before
                // every other term. For example, split = 2 with four species gives A + B → C + D.
                if (i > 0) sb.Append(i == r.split ? " → " : " + ");
                sb.Append(MoleContent.Term(EqCoef(i), r.sp[i].f));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Refreshes the whole equation view: pills, coefficient rows, atom table, ratio reading,
        /// message, 3D labels, tip and badge.
        /// </summary>
        private void EquationUI()
        {
            MoleContent.Reaction r = EqCur;
            bool ok = EqBalanced(out float massL, out float massR);

            if (_eqModes != null) for (int i = 0; i < 2; i++) SetPillOn(_eqModes[i], i == _eqMode);
            if (_eqRx != null) for (int i = 0; i < _eqRx.Count; i++) SetPillOn(_eqRx[i], i == _eqR);
            if (_eqBalBox) _eqBalBox.gameObject.SetActive(_eqMode == 0);
            if (_eqRatioBox) _eqRatioBox.gameObject.SetActive(_eqMode == 1);

            for (int i = 0; i < _eqCoef.Count; i++)
            {
                bool on = i < r.sp.Length;
                // Walks three levels up from the stepper's value text to show or hide the whole
                // coefficient row.
                _eqCoef[i].value.transform.parent.parent.parent.gameObject.SetActive(on);
                if (!on) continue;
                SetText(_eqCoefName[i], (i < r.split ? "বিক্রিয়ক: " : "উৎপাদ: ") + Formula(r.sp[i].f));
                SetText(_eqCoef[i].value, MoleContent.Bn(_eqC[i]));
                SetPillDisabled(_eqCoef[i].minus, _eqC[i] <= 1); SetPillDisabled(_eqCoef[i].plus, _eqC[i] >= 6);
            }

            List<string> els = EqElements(r);
            if (_eqTable != null) for (int i = 0; i < _eqTable.Count; i++)
            {
                List<TextMeshProUGUI> row = _eqTable[i];
                bool on = i < els.Count; row[0].transform.parent.gameObject.SetActive(on);
                if (!on) continue;
                int l = 0, rr = 0;
                for (int k = 0; k < r.sp.Length; k++)
                    if (k < r.split) l += _eqC[k] * Count(r.sp[k], els[i]); else rr += _eqC[k] * Count(r.sp[k], els[i]);
                // Both counts turn green when they match and red when they differ.
                string col = l == rr ? "#8ce99a" : "#ff8a80";
                SetText(row[0], els[i]); SetText(row[1], "<color=" + col + ">" + MoleContent.Bn(l) + "</color>"); SetText(row[2], "<color=" + col + ">" + MoleContent.Bn(rr) + "</color>");
            }

            if (_eqGiven != null) for (int i = 0; i < _eqGiven.Count; i++)
            {
                bool on = i < r.sp.Length; _eqGiven[i].button.gameObject.SetActive(on);
                if (!on) continue;
                SetPillText(_eqGiven[i], Formula(r.sp[i].f)); SetPillOn(_eqGiven[i], i == _eqGivenIdx);
            }
            if (_eqAmt != null) SetText(_eqAmt.value, MoleContent.Num(_eqMoles));

            if (_eqMode == 1) // সহগ = মোলের অনুপাত: একটার মোল দিলে বাকিগুলো বেরিয়ে আসে
            {
                // The given index is clamped because a newly loaded reaction may have fewer
                // species than the last one.
                int g = Mathf.Clamp(_eqGivenIdx, 0, r.sp.Length - 1);
                // s is moles per unit of coefficient. For example, 3 mol of a species with
                // coefficient 2 gives s = 1.5, so a species with coefficient 1 gets 1.5 mol and
                // its mass is moles × M.
                float s = _eqMoles / r.ok[g];
                StringBuilder sb = new StringBuilder();
                sb.Append("<b>" + EqText() + "</b>");
                for (int i = 0; i < r.sp.Length; i++)
                {
                    float n = s * r.ok[i];
                    sb.Append("<br>" + Formula(r.sp[i].f) + ": " + MoleContent.Num(n, 2) + " মোল = " + MoleContent.Num(n * r.sp[i].M, 2) + " গ্রাম");
                }
                SetText(_eqRead, sb.ToString());
                Note(_eqMsg, MoleContent.Num(_eqMoles) + " মোল " + Formula(r.sp[g].f) + " দেওয়া আছে। সহগের অনুপাতে বাকিগুলো বের হলো; দুই পাশের মোট ভর সমান।");
            }
            else if (ok && !_eqWon)
            {
                // _eqWon latches the first balanced state so the flash and celebration do not
                // repeat on every refresh. canon is true only when each coefficient equals the
                // stored balanced one, so a balanced multiple such as double every coefficient
                // gets the simplify message instead.
                _eqWon = true; bool canon = true; for (int i = 0; i < r.sp.Length; i++) canon &= _eqC[i] == r.ok[i];
                Note(_eqMsg, canon ? "<b>সমতা হয়েছে!</b> প্রতিটি মৌলের পরমাণু দুই পাশে সমান, তাই দাঁড়িপাল্লাও সমান।" : "<b>সমতা ঠিক আছে</b>, তবে সহগগুলোকে আরও সরল পূর্ণসংখ্যায় লেখা যায়।", 1);
                // Flash and celebration effects run only in play mode.
                if (Application.isPlaying) { ShowFlash("সমতা হয়েছে!", EqText(), 2.4f); Celebrate(new Vector3(0f, 1f, 0f)); }
            }
            else if (!ok)
            {
                // Unbalancing clears the latch, so balancing again celebrates again.
                _eqWon = false;
                Note(_eqMsg, "লাল সংখ্যাগুলো মেলেনি। সহগ বদলান; সংকেতের ছোট সংখ্যা (সূচক) বদলানো যাবে না।");
            }

            SetLabel(_eqTitle, EqText(), CLabel);
            // The sign between the pans follows the atom check, not the pan masses.
            SetLabel(_eqSign, ok ? "=" : "সমান নয়", ok ? CGood : CBad);
            SetLabel(_eqMassL, MoleContent.Num(massL) + " গ্রাম", Hex("ffe066"));
            SetLabel(_eqMassR, MoleContent.Num(massR) + " গ্রাম", Hex("ffe066"));

            ShowTip(_eqMode == 0 ? "দুই পাশে প্রতিটি মৌলের পরমাণু গুনুন। সমান হলে পাল্লা সমান হবে।" : "সমতাযুক্ত সমীকরণের সহগ = মোলের অনুপাত।");
            UpdateBadge();
        }
    }
}
