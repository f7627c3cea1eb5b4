/*
 * Drives the ionic-formula exercise: the learner picks one of five metals and one of five
 * non-metals, guesses the formula from a multiple-choice question, then watches an animation of
 * electron transfer. FoBuild derives the atom counts from the two valencies and plans every
 * electron hop into _foMoves. FoAskNew then builds the question. UpdateFo runs the phase machine
 * in _foPhase: 0 idle, 1 electrons fly, 2 ions resize, 3 ions close in, 4 done. FoPair, FoStart
 * and the reset button all refuse to act while _foPhase is 1 to 3, so a run is never rebuilt
 * halfway through.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab : MonoBehaviour
    {
        // ════════════════════════ ৭. আয়নিক যৌগের সংকেত ════════════════════════

        void FoSetAtom(FoAtom a, bool on, int z, string sym, Color c, int nE, int slots, Vector3 at)
        {
            // Unused atom slots are hidden and left unconfigured. Home is stored so phase 3 can
            // slide the atom relative to it.
            a.root.gameObject.SetActive(on);
            if (!on) return;
            a.home = at;
            a.root.localPosition = at;
            a.root.localRotation = Quaternion.identity;
            // Radius lookup is 1-based by atomic number, and a non-positive radius falls back to
            // 100. For example, a radius of 100 gives r = 0.3 + 100/560 ≈ 0.479, so the core
            // diameter is about 0.96.
            a.r = 0.3f + (TableContent.Radius[z - 1] > 0 ? TableContent.Radius[z - 1] : 100f) / 560f;
            a.core.localScale = Vector3.one * (a.r * 2f);
            Tint(a.coreR, c, c * 0.12f);
            float orbit = a.r + 0.34f;
            a.ring.localScale = Vector3.one * orbit;
            a.ring.gameObject.SetActive(true);
            a.slots = slots;
            // All eight slots are reset every time, including ones beyond the slot count, so a
            // previous pair's electrons, holes and blue tint do not linger. A slot below nE shows
            // an electron, any other valid slot shows a hole, and slots at or beyond the slot
            // count show neither.
            for (int s = 0; s < 8; s++)
            {
                bool valid = s < slots;
                a.has[s] = valid && s < nE;
                a.taken[s] = false;
                Vector3 p = valid ? FoSlot(s, slots, orbit) : Vector3.zero;
                a.e[s].localPosition = p;
                a.hole[s].localPosition = p;
                a.e[s].gameObject.SetActive(a.has[s]);
                a.hole[s].gameObject.SetActive(valid && !a.has[s]);
                Tint(a.eR[s], Hex("ffe066"), Hex("ffd43b") * 0.8f);
            }
            SetLabel(a.label, sym, Color.white);
            // The label sits just in front of the core's surface on the negative z side.
            a.label.transform.localPosition = new Vector3(0, 0, -a.r - 0.06f);
        }

        void FoBuild()
        {
            // Atom counts come from the crossed, reduced valencies. For valencies 2 and 1, g = 1
            // gives one metal and two non-metal atoms. For 3 and 2, it gives two metal and three
            // non-metal atoms. For 2 and 2, g = 2 gives one of each.
            int vm = FoVal(FoMetG[_foMi]), vn = FoVal(FoNonG[_foNi]);
            int g = Gcd(vm, vn);
            _foVM = vm; _foVN = vn;
            _foNM = vn / g; _foNN = vm / g;
            // The non-metal's outer-electron count is taken as its group minus 10, so group 17
            // gives 7. With 8 slots, that leaves 8 − 7 = 1 hole.
            int nonell = FoNonG[_foNi] - 10;
            for (int k = 0; k < 3; k++)
            {
                // This centres the n active atoms around y = 1.5 with a spacing of 2. For n = 3
                // that gives y = −0.5, 1.5 and 3.5; for n = 1 it gives y = 1.5.
                float y = 1.5f + (k - (_foNM - 1) * 0.5f) * 2f;
                // A metal atom gets exactly vm slots, all filled, so every outer electron is
                // something to give away. The non-metal colours are read five entries further into
                // FoHex.
                FoSetAtom(_foM[k], k < _foNM, FoMetZ[_foMi], FoMet[_foMi], Hex(FoHex[_foMi]), vm, vm, new Vector3(-2.5f, y, 0));
                y = 1.5f + (k - (_foNN - 1) * 0.5f) * 2f;
                FoSetAtom(_foN[k], k < _foNN, FoNonZ[_foNi], FoNon[_foNi], Hex(FoHex[5 + _foNi]), nonell, 8, new Vector3(2.5f, y, 0));
            }
            // The moves are planned greedily. Each metal electron, in order, goes to the lowest
            // free hole of the first non-metal atom that still has one. "taken" only reserves
            // holes during this planning, so FoFree does not hand out the same hole twice.
            _foMoves.Clear();
            int ni2 = 0;
            for (int mi = 0; mi < _foNM; mi++)
            {
                for (int e = 0; e < vm; e++)
                {
                    while (ni2 < _foNN && FoFree(_foN[ni2]) < 0) ni2++;
                    // Once every non-metal hole is reserved, the remaining electrons of this metal
                    // atom get no move. The outer loop still continues with the next metal atom.
                    if (ni2 >= _foNN) break;
                    int slot = FoFree(_foN[ni2]);
                    _foN[ni2].taken[slot] = true;
                    _foMoves.Add(new FoMove { a = mi, k = e, b = ni2, slot = slot });
                }
            }
            // The reservations are cleared once the plan is stored. The animation then reads slot
            // numbers only from _foMoves.
            for (int j = 0; j < _foNN; j++) for (int s = 0; s < 8; s++) _foN[j].taken[s] = false;
            // Rebuilding always returns to the idle phase with the flying electron and the big
            // formula label hidden. FoStart relies on this to replay after phase 4.
            _foPhase = 0; _foI = 0; _foT = 0;
            _foFly.gameObject.SetActive(false);
            _foBig.gameObject.SetActive(false);
            SetText(_foCap, TableContent.Bn(_foNM) + "টি " + FoMet[_foMi] + " পরমাণু (বাইরে " + TableContent.Bn(vm) + "টি e<sup>−</sup>) · "
                + TableContent.Bn(_foNN) + "টি " + FoNon[_foNi] + " পরমাণু (বাইরে " + TableContent.Bn(nonell) + "টি e<sup>−</sup>, খালি ঘর " + TableContent.Bn(vn) + "টি) · নেওয়া ইলেকট্রন নীল দেখাবে");
            SetExtents(4.6f, Mathf.Max(_foNM, _foNN) * 1f + 1.4f);
        }

        /// <summary>
        /// Returns the first slot within the atom's slot count that has neither an electron nor a
        /// reservation, or −1 when all are occupied.
        /// </summary>
        static int FoFree(FoAtom a)
        {
            for (int s = 0; s < a.slots; s++) if (!a.has[s] && !a.taken[s]) return s;
            return -1;
        }

        void FoAskNew()
        {
            // Charge superscripts omit the number 1, so a valency of 1 shows "+" and a valency of
            // 2 shows "2+".
            string fm = "<sup>" + (_foVM > 1 ? _foVM.ToString() : "") + "+</sup>";
            string fn = "<sup>" + (_foVN > 1 ? _foVN.ToString() : "") + "−</sup>";
            var truth = FoFormula(_foNM, _foNN);
            var pool = new List<string> { truth };
            // The distractors are tried in a fixed order. Duplicates of the true formula or of
            // each other are skipped, and the pool stops at three entries, which matches the
            // three-button ask built in BuildFoControls.
            foreach (string wrong in new[] { FoFormula(_foNN, _foNM), FoFormula(1, 1), FoFormula(2, 1), FoFormula(1, 2), FoFormula(3, 2), FoFormula(2, 3) })
                if (!pool.Contains(wrong) && pool.Count < 3) pool.Add(wrong);
            // The position of the right answer depends on the pair, not on chance. For the default
            // metal 2 and non-metal 1, (6 + 1) % 3 = 1, so the second button is correct. The other
            // slots take the wrong options in pool order.
            int correct = (_foMi * 3 + _foNi) % pool.Count;
            string[] opts = new string[pool.Count];
            int wi = 1;
            for (int k = 0; k < opts.Length; k++) opts[k] = k == correct ? pool[0] : pool[wi++];
            int vm = _foVM, vn = _foVN;
            // The question only counts as finished once the animation reaches phase 4. The after
            // step records each formula once, then reveals the criss-cross method and the list.
            _foQ = NewFlow(_foAsk, _foMsg, "এই জোড়ার সংকেত বের হলো! অন্য ধাতু বা অধাতু বেছে আরও যৌগ বানান।", FoUI,
                new Qs
                {
                    q = "<b>" + FoMet[_foMi] + "</b> (গ্রুপ " + TableContent.Bn(FoMetG[_foMi]) + ") আর <b>" + FoNon[_foNi] + "</b> (গ্রুপ " + TableContent.Bn(FoNonG[_foNi]) + ") মিলে যৌগ হলে সংকেত কী হবে?",
                    o = opts, c = correct,
                    how = "এবার \"ইলেকট্রন দেওয়া-নেওয়া দেখান\" চাপুন।",
                    chk = () => _foPhase == 4,
                    dock = () => new[] { _foGo },
                    ex = FoMet[_foMi] + "-এর বাইরে " + TableContent.Bn(vm) + "টি ইলেকট্রন: দিয়ে দিয়ে <b>" + FoMet[_foMi] + fm + "</b>। "
                        + FoNon[_foNi] + "-এর বাইরে " + TableContent.Bn(8 - vn) + "টি: আরও " + TableContent.Bn(vn) + "টি নিয়ে অষ্টক পূরণ করে <b>" + FoNon[_foNi] + fn + "</b>। "
                        + "মোট দেওয়া " + TableContent.Bn(_foNM) + "×" + TableContent.Bn(vm) + " = মোট নেওয়া " + TableContent.Bn(_foNN) + "×" + TableContent.Bn(vn) + " = " + TableContent.Bn(_foNM * vm) + "টি। তাই <b>" + truth + "</b> ("
                        + FoMetBn[_foMi] + " " + FoNonBn[_foNi] + ")।",
                    after = () =>
                    {
                        string s = FoFormula(_foNM, _foNN);
                        if (!_foMade.Contains(s)) _foMade.Add(s);
                        FoCrissCross(true);
                        FoListText();
                    }
                });
            QRestart(_foQ);
            // The method is hidden for each new question so it cannot give away the answer before
            // the guess.
            FoCrissCross(false);
        }

        void FoCrissCross(bool show)
        {
            if (!show) { SetText(_foCC, "<color=#AEB4D4>আগে নিজে অনুমান করুন, ইলেকট্রন দেওয়া-নেওয়া দেখার পর এখানে পদ্ধতিটা আসবে।</color>"); return; }
            int g = Gcd(_foVM, _foVN);
            string mm = FoMet[_foMi], nn = FoNon[_foNi];
            // The valencies are swapped into subscripts, then reduced by their gcd when it exceeds
            // 1. For example, 2 and 2 first give M₂N₂, which divided by 2 becomes the one-to-one
            // formula.
            string s = "<size=125%>" + mm + "<sup>" + TableContent.Bn(_foVM) + "</sup>  ×  " + nn + "<sup>" + TableContent.Bn(_foVN) + "</sup>  →  " + mm + "<sub>" + TableContent.Bn(_foVN) + "</sub>" + nn + "<sub>" + TableContent.Bn(_foVM) + "</sub>";
            s += g > 1 ? "  →  সরল করুন (" + TableContent.Bn(g) + " দিয়ে ভাগ)  →  " + FoFormula(_foNM, _foNN) : "  →  " + FoFormula(_foNM, _foNN);
            s += "</size>\nধাতুর যোজ্যতা অধাতুর নিচে, অধাতুর যোজ্যতা ধাতুর নিচে বসান। ১ লেখা হয় না।"
                + (g > 1 ? " দুটো সংখ্যাতেই সাধারণ গুণনীয়ক থাকলে ভাগ করে সরল করুন।" : "");
            SetText(_foCC, s);
        }
        void FoListText() => SetText(_foList, _foMade.Count == 0 ? "এখনো কিছু নেই" : string.Join("   ", _foMade));

        void FoPair(bool metal, int k)
        {
            // Changing the pair mid-animation is ignored. Otherwise FoBuild would reset atoms that
            // UpdateFo is still moving.
            if (_foPhase > 0 && _foPhase < 4) return;
            if (metal) _foMi = k; else _foNi = k;
            MarkChoice(_foMP, _foMi);
            MarkChoice(_foNP, _foNi);
            FoBuild();
            FoAskNew();
            Note(_foMsg, "নতুন জোড়া সাজানো হলো। আগে সংকেত অনুমান করুন।");
            FoUI();
        }

        void FoStart()
        {
            if (_foPhase > 0 && _foPhase < 4) return;
            // The animation stays locked until the current question has been answered, shown by
            // pick staying below zero.
            if (_foQ != null && !_foQ.Over && _foQ.pick < 0) { ShowResult("আগে বাঁয়ে সংকেতটা অনুমান করুন, তারপর দেখুন।", 2); return; }
            // After a finished run the atoms are ionised, shrunk and shifted, so they are rebuilt
            // before replaying.
            if (_foPhase == 4) FoBuild();
            _foPhase = 1; _foI = 0; _foT = 0;
            Note(_foMsg, FoMet[_foMi] + "-এর বাইরের ইলেকট্রন একে একে " + FoNon[_foNi] + "-এর খালি ঘরে যাচ্ছে...");
            FoUI();
        }

        void ResetFo()
        {
            _foMade.Clear();
            // The default pair is metal index 2 and non-metal index 1.
            _foMi = 2; _foNi = 1;
            MarkChoice(_foMP, _foMi); MarkChoice(_foNP, _foNi);
            FoBuild();
            FoAskNew();
            FoListText();
            Note(_foMsg, "ধাতু আর অধাতু বেছে নিন। আগে সংকেত অনুমান করুন, তারপর ইলেকট্রন দেওয়া-নেওয়া দেখুন।");
            SetTitle(TableContent.PartLabels[7], Color.white);
            FoUI();
        }

        void UpdateFo(float dt)
        {
            if (!_foRoot) return;
            QTick(_foQ, dt);
            // In the idle phase each atom wobbles on a sine offset by its index, with non-metals
            // offset by a further 3. In phase 4 the rotation is left as it last was.
            if (_foPhase == 0 || _foPhase == 4)
            {
                for (int k = 0; k < 3; k++)
                {
                    if (_foM[k] != null && _foPhase == 0) _foM[k].root.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(_clock * 0.6f + k) * 3.4f);
                    if (_foN[k] != null && _foPhase == 0) _foN[k].root.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(_clock * 0.6f + k + 3) * 3.4f);
                }
                return;
            }
            if (_foPhase == 1)
            {
                // When every planned move is done, both sides are relabelled as ions and the
                // learner moves to phase 2.
                if (_foI >= _foMoves.Count)
                {
                    _foPhase = 2; _foT = 0;
                    for (int k = 0; k < _foNM; k++) SetLabel(_foM[k].label, FoMet[_foMi] + "<sup>" + (_foVM > 1 ? _foVM.ToString() : "") + "+</sup>", Hex("ffd8a8"));
                    for (int k = 0; k < _foNN; k++) SetLabel(_foN[k].label, FoNon[_foNi] + "<sup>" + (_foVN > 1 ? _foVN.ToString() : "") + "−</sup>", Hex("a5d8ff"));
                    Note(_foMsg, "এখন " + FoMet[_foMi] + " ধনাত্মক আর " + FoNon[_foNi] + " ঋণাত্মক আয়ন: বিপরীত চার্জ পরস্পরকে টানছে...");
                    return;
                }
                FoMove mv = _foMoves[_foI];
                var a = _foM[mv.a];
                var bAt = _foN[mv.b];
                // _foT is 0 only on the first frame of each move. That frame hides the giving
                // electron and fixes the flight's start point.
                if (_foT == 0)
                {
                    a.e[mv.k].gameObject.SetActive(false);
                    _foP0 = a.root.localPosition + a.e[mv.k].localPosition;
                    _foFly.gameObject.SetActive(true);
                }
                // Each hop takes 0.75 s. The eased lerp gets an arc that peaks halfway, 0.9 up and
                // 0.6 toward negative z.
                _foT += dt / 0.75f;
                float u2 = Ease01(Mathf.Min(1f, _foT));
                Vector3 p1 = bAt.root.localPosition + bAt.hole[mv.slot].localPosition;
                _foFly.localPosition = Vector3.Lerp(_foP0, p1, u2) + new Vector3(0, Mathf.Sin(u2 * Mathf.PI) * 0.9f, -Mathf.Sin(u2 * Mathf.PI) * 0.6f);
                // On landing, the hole is replaced by an electron tinted blue to mark it as
                // received. Only then does the next move begin.
                if (_foT >= 1f)
                {
                    _foFly.gameObject.SetActive(false);
                    bAt.hole[mv.slot].gameObject.SetActive(false);
                    bAt.e[mv.slot].gameObject.SetActive(true);
                    Tint(bAt.eR[mv.slot], Hex("74c0fc"), Hex("4dabf7") * 0.9f);
                    Burst(FoOff + p1, Hex("74c0fc"), 8, 0.6f, 0.08f, 0.3f);
                    _foI++;
                    _foT = 0;
                }
                return;
            }
            if (_foPhase == 2)
            {
                // Over 1.2 s, metal cores shrink to 72% and non-metal cores grow to 115% of their
                // size. The metal ring disappears once 95% of that time has passed.
                _foT += dt / 1.2f;
                float u = Mathf.Min(1f, _foT);
                for (int k = 0; k < _foNM; k++)
                {
                    _foM[k].ring.gameObject.SetActive(u < 0.95f);
                    _foM[k].core.localScale = Vector3.one * (_foM[k].r * 2f * (1f - 0.28f * u));
                }
                for (int k = 0; k < _foNN; k++) _foN[k].core.localScale = Vector3.one * (_foN[k].r * 2f * (1f + 0.15f * u));
                if (u >= 1f) { _foPhase = 3; _foT = 0f; }
                return;
            }
            if (_foPhase == 3)
            {
                // Over 1.4 s each side slides 1.15 toward the centre, so x = ±2.5 becomes ±1.35.
                _foT += dt / 1.4f;
                float u = Ease01(Mathf.Min(1f, _foT));
                for (int k = 0; k < _foNM; k++) _foM[k].root.localPosition = _foM[k].home + new Vector3(u * 1.15f, 0, 0);
                for (int k = 0; k < _foNN; k++) _foN[k].root.localPosition = _foN[k].home - new Vector3(u * 1.15f, 0, 0);
                if (_foT >= 1f)
                {
                    _foPhase = 4;
                    string s = FoFormula(_foNM, _foNN);
                    _foBig.gameObject.SetActive(true);
                    SetLabel(_foBig, s, Hex("ffe066"));
                    // The formula is placed above the tallest column, for example at y = 1.5 + 2 +
                    // 0.5 = 4 when the larger side has two atoms.
                    _foBig.transform.localPosition = new Vector3(0, 1.5f + Mathf.Max(_foNM, _foNN) * 1f + 0.5f, 0);
                    Burst(FoOff + new Vector3(0, 1.5f, 0), Hex("ffe066"), 30, 2f, 0.15f, 0.6f);
                    SetText(_foCap, TableContent.Bn(_foNM) + "টি " + FoMet[_foMi] + " আয়ন + " + TableContent.Bn(_foNN) + "টি " + FoNon[_foNi] + " আয়ন: বিপরীত চার্জের আকর্ষণে আয়নিক যৌগ <b>" + s + "</b>");
                    // The net-charge note appears only on replays after the question is already
                    // over.
                    if (_foQ != null && _foQ.Over) Note(_foMsg, "আবার দেখানো হলো: <b>" + s + "</b>। মোট চার্জ (" + TableContent.Bn(_foNM) + "×" + TableContent.Bn(_foVM) + ") − (" + TableContent.Bn(_foNN) + "×" + TableContent.Bn(_foVN) + ") = ০, যৌগটি নিস্তড়িৎ।", 1);
                    FoUI();
                }
            }
        }

        void FoUI()
        {
            // Both buttons are locked while the animation runs in phases 1 to 3.
            bool busy = _foPhase > 0 && _foPhase < 4;
            ButtonState(_foGo, busy, busy);
            ButtonState(_foReset, false, busy);
            ShowActions(_foGo, _foReset);
            // Once the question is over, the guide instead points at the next metal choice,
            // wrapping from index 4 back to 0.
            if (_foQ != null && !_foQ.Over) QGuide(_foQ);
            else { Guide(new[] { "ধাতু ও অধাতু বেছে নিন", "সংকেত অনুমান করুন", "ইলেকট্রন দেওয়া-নেওয়া দেখুন" }, 0); PointAll(null, ChoiceAt(_foMP, (_foMi + 1) % 5)); }
            UpdateBadge();
        }
        string FoBadge() => FoMet[_foMi] + " + " + FoNon[_foNi] + (_foPhase == 4 ? " → " + FoFormula(_foNM, _foNN) : "");

        void BuildFoControls(Transform content)
        {
            var p = VBox(content, 10f, "Formula Panel");
            var (mn, nn) = (new string[5], new string[5]);
            for (int k = 0; k < 5; k++) { mn[k] = FoMet[k] + " (গ্রুপ " + TableContent.Bn(FoMetG[k]) + ")"; nn[k] = FoNon[k] + " (গ্রুপ " + TableContent.Bn(FoNonG[k]) + ")"; }
            _foMP = Choices(p, "ধাতু", mn, 15f, k => FoPair(true, k), out _);
            _foNP = Choices(p, "অধাতু", nn, 15f, k => FoPair(false, k), out _);
            _foAsk = MakeAsk(p, "Formula Ask", 3, k => QPick(_foQ, k));
            NoteCard(p, out _foMsg);
            Pause(p);
            _foGo = ActionButton("ইলেকট্রন দেওয়া-নেওয়া দেখান", FoStart);
            // Reset rebuilds the current pair without asking a new question, and it is ignored
            // mid-animation.
            _foReset = ActionButton("আবার সাজান", () => { if (_foPhase > 0 && _foPhase < 4) return; FoBuild(); Note(_foMsg, "আবার শুরুর অবস্থায়।"); FoUI(); });
            _ctrlRoots[7] = p.gameObject;
        }

        void BuildFoInfo(Transform content)
        {
            var p = VBox(content, 12f, "Formula Info");
            InfoHeader(p, "বাড়তি · গ্রুপ নম্বর থেকে যোজ্যতা", TableContent.PartTags[7], "সারণি দেখে আয়নিক যৌগের সংকেত লিখুন");
            var cap = InfoBlock(p, "Caption");
            _foCap = InfoText(cap, "", 15f, CInk, "Caption");
            var rule = Block(p, "Valency", "গ্রুপ থেকে যোজ্যতা");
            GridRow(rule, new[] { "গ্রুপ", "১", "২", "১৩", "১৫", "১৬", "১৭" }, true, out _);
            GridRow(rule, new[] { "বাইরের e<sup>−</sup>", "১", "২", "৩", "৫", "৬", "৭" }, false, out _);
            GridRow(rule, new[] { "কী করে", "১টি দেয়", "২টি দেয়", "৩টি দেয়", "৩টি নেয়", "২টি নেয়", "১টি নেয়" }, false, out _);
            GridRow(rule, new[] { "যোজ্যতা", "১", "২", "৩", "৩", "২", "১" }, false, out _);
            InfoText(rule, "ধাতু বাইরের ইলেকট্রন দিয়ে দেয়; অধাতু ৮ পূর্ণ করতে যতটা দরকার নেয়। <b>মোট দেওয়া = মোট নেওয়া।</b>", 15f, CInk, "Rule");
            var cc = Block(p, "Criss Cross", "আড়াআড়ি গুণ (ক্রিস-ক্রস) পদ্ধতি");
            _foCC = InfoText(cc, "", 16f, CInk, "Criss Cross");
            var made = Block(p, "Made", "আপনার বানানো যৌগ");
            _foList = InfoText(made, "", 17f, CGold, "List");
            Memo(p);
            _panes[7] = p.gameObject;
        }

        /// <summary>
        /// Drops the held references and clears the row list for the gr section, so none of them
        /// remain reachable through these fields.
        /// </summary>
        void ClearGrRefs()
        {
            _grRows.Clear();
            _grPills = null; _grAsk = null;
            _grLi = _grNa = _grK = _grNew = _grS1 = _grS2 = _grS3 = _grPow = _grLight = null;
            for (int k = 0; k < 3; k++) { _grQ[k] = null; _grBk[k] = null; _grFizz[k] = null; }
            _grKFlame = null; _grRx = _grWater = null; _grWaterFizz = null;
        }
    }
}
