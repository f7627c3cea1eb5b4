/*
 * Runs the bond-energy calculator, in which the learner breaks a reaction's old bonds one by one
 * (stage 1), then forms the new ones (stage 2), and finally answers ΔH = B1 − B2 questions (stage
 * 3). Taps and the next button go through CcTap, which either asks for the bond's energy or, for a
 * key already answered, goes straight to CcApply. CcApply adds to the B1/B2 totals and the step
 * list, moves atoms, and advances the stage. CcPickAns moves the question state _ccQ through 1
 * (bond value), 2 (final ΔH), 3 (link question) and 4 (done). CcUI and the graphs redraw from this
 * shared state after each change, while UpdateCalc animates every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using DG.Tweening;


namespace TorsaTra._SSC.Chemistry.Ch8.Energy
{
    public partial class ChemEnergyLab
    {
        /// <summary>
        /// Bolds and colours gold each table row whose bond key appears among this reaction's
        /// broken or formed bonds, and mutes the rest; the loop stops at the shorter of the row
        /// list and BeKeys.
        /// </summary>
        private void CcTable() {
            var act = new HashSet<string>();
            foreach (var b in _ccBrk) act.Add(b.key);
            foreach (var b in _ccFrm) act.Add(b.key);
            for (int i = 0; i < _ccTable.Count && i < BeKeys.Length; i++) {
                bool on = act.Contains(BeKeys[i]);
                SetText(_ccTable[i], (on ? "<b>" : "") + BeKeys[i] + "  " + EnergyContent.Bn(BeVals[i]) + (on ? "</b>" : ""));
                _ccTable[i].color = on ? CGold : CMuted;
            }
        }

        /// <summary>
        /// Lists the bonds still to be handled in the current stage: unfinished breaks in stage 1,
        /// unfinished forms in stage 2, and an empty list in any other stage.
        /// </summary>
        private List<CBond> CcActive() {
            var a = new List<CBond>();
            if (_ccStage == 1) foreach (var b in _ccBrk) if (!b.done) a.Add(b);
            if (_ccStage == 2) foreach (var b in _ccFrm) if (!b.done) a.Add(b);
            return a;
        }

        /// <summary>
        /// Hit-tests the first cylinder of each active bond, using null for a bond with no
        /// cylinders, so the index Pick returns lines up with the list from CcActive.
        /// </summary>
        private void CalcClick(Vector2 pos) {
            var a = CcActive();
            var bonds = new List<Transform>();
            foreach (var b in a) bonds.Add(b.cs.Count > 0 ? b.cs[0].transform : null);
            int k = Pick(pos, bonds);
            if (k >= 0) CcTap(a[k]);
        }

        /// <summary>
        /// In stage 3 the button loads the next reaction, wrapping to the first after the last.
        /// Otherwise it does nothing while a bond question is open, or taps the first unfinished
        /// bond of the stage.
        /// </summary>
        private void CcNextBond() {
            if (_ccStage == 3) { CcLoad((_ccI + 1) % CcRx.Length); return; }
            if (_ccPending != null) return;
            var act = CcActive();
            if (act.Count > 0) CcTap(act[0]);
        }

        /// <summary>
        /// A bond key answered correctly once is applied at once from then on. Otherwise this opens
        /// a three-choice question built from b.v and two other distinct table values, sorted
        /// ascending.
        /// </summary>
        private void CcTap(CBond b) {
            if (b == null || b.done) return;
            if (_ccKnown.Contains(b.key)) { CcApply(b); return; }
            _ccPending = b;
            _ccQ = 1;
            var nice = new List<int>();
            foreach (int v in BeVals) if (v != b.v && !nice.Contains(v)) nice.Add(v);
            // Distractor picks are deterministic from b.v. For example, with 10 candidate values
            // and b.v = 413, w1 is index 2891 % 10 = 1 and w2 is index 5374 % 10 = 4. If both land
            // on the same value, w2 moves to the next index.
            int w1 = nice[(b.v * 7) % nice.Count];
            int w2 = nice[(b.v * 13 + 5) % nice.Count];
            if (w2 == w1) w2 = nice[(b.v * 13 + 6) % nice.Count];
            var set = new List<int> { b.v, w1, w2 };
            set.Sort();
            for (int i = 0; i < 3; i++) _ccOpts[i] = set[i];
            // After sorting, the correct option can sit at any of the three positions, so its
            // index is found again here.
            _ccRight = set.IndexOf(b.v);
            string[] labs = new string[3];
            for (int i = 0; i < 3; i++) labs[i] = EnergyContent.Bn(_ccOpts[i]) + " kJ/mol";
            ShowAsk(_ccAsk, "প্রশ্ন", "<b>" + b.key + "</b> বন্ধনের শক্তি কত? ডানের টেবিল ৮.০১ দেখুন।", labs, _ccRight);
            ShowTip((_ccStage == 1 ? "ভাঙবে: " : "গড়বে: ") + "<b>" + b.key + "</b> · বাম প্যানেলে মান বেছে নিন");
            CcUI();
        }

        /// <summary>
        /// Handles a pick on the ask card, and what a pick means depends on _ccQ.
        /// </summary>
        private void CcPickAns(int i) {
            if (_ccQ == 1 && _ccPending != null) {
                // A correct value remembers the key so that later taps on the same bond type skip
                // the question, then applies the bond. A wrong pick disables only that option and
                // leaves the question open.
                if (i == _ccRight) {
                    _ccKnown.Add(_ccPending.key);
                    var b = _ccPending;
                    _ccPending = null;
                    _ccQ = 0;
                    CcApply(b);
                } else if (i < _ccAsk.opts.Count) {
                    var pill = _ccAsk.opts[i];
                    SetPillDisabled(pill, true);
                    if (pill.button) pill.button.interactable = false;
                    pill.fill.color = Hex("6b2027");
                    Note(_ccMsg, "<b>হয়নি।</b> ডানের টেবিলে <b>" + _ccPending.key + "</b> খুঁজে দেখুন।", 2);
                }
                return;
            }
            // Final ΔH question. The right answer is always option 0, because CcFinalOpts puts B1
            // − B2 first.
            if (_ccQ == 2) {
                int dh = _ccB1 - _ccB2;
                bool okc = i == 0;
                var rx = CcRx[_ccI];
                ShowAsk(_ccAsk, "শেষ প্রশ্ন", "B<sub>1</sub> = " + EnergyContent.Bn(_ccB1) + ", " +
                    "B<sub>2</sub> = " + EnergyContent.Bn(_ccB2) + "। এই বিক্রিয়ার ΔH কত?",
                    CcFinalOpts(), 0, i);
                string fb = (okc ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> ") + "ΔH = B<sub>1</sub> − B<sub>2</sub> = " +
                    EnergyContent.Bn(_ccB1) + " − " + EnergyContent.Bn(_ccB2) + " = <b>" + EnergyContent.Kj(dh) + " kJ/mol</b>। " +
                    (dh < 0 ? "ভাঙতে যত লাগল, গড়তে তার চেয়ে বেশি বেরোল: <b>তাপোৎপাদী</b>।" : "ভাঙতে বেশি লাগল, গড়ায় কম বেরোল: <b>তাপহারী</b>।");
                if (!float.IsNaN(rx.meas)) fb += " (মেপে পাওয়া মান " + EnergyContent.Kj(rx.meas) + " kJ/mol। টেবিলের বন্ধন শক্তিগুলো গড় মান, তাই হিসাব একটু আলাদা হয়।)";
                if (rx.nh3) fb += " সপ্তম অধ্যায়ের হেবার বিক্রিয়ার −৯২ kJ-এর সাথে মিলে গেল!";
                fb += CcCompare(dh);
                // Stores the result per reaction and method, for example "2:0", so CcCompare can
                // later check it against the other method for the same reaction.
                _ccRes[_ccI + ":" + _ccMeth] = dh;
                _ccQ = 3;
                CcLinkGraph(true);
                SetTitle("ΔH = " + EnergyContent.Kj(dh) + " kJ/mol · " + (dh < 0 ? "তাপোৎপাদী" : "তাপহারী"), dh < 0 ? Hex("ff8787") : Hex("74c0fc"));
                Note(_ccMsg, fb, okc ? 1 : 2);
                if (okc) Celebrate(new Vector3(0, 0.8f, 0));
                // Right after the ΔH answer the card is replaced with the H1/H2 link question,
                // answered through the _ccQ == 3 branch.
                CcLinkAsk();
                CcUI();
                return;
            }
            // Link question answered. Option 0 (reactants higher) is right when ΔH is negative,
            // otherwise option 1. _ccQ becomes 4, after which picks do nothing.
            if (_ccQ == 3) {
                int dh = _ccB1 - _ccB2;
                int right = dh < 0 ? 0 : 1;
                ShowAsk(_ccAsk, "যোগসূত্র", "ΔH = B<sub>1</sub> − B<sub>2</sub> = " + EnergyContent.Kj(dh) +
                    "। ΔH = H<sub>2</sub> − H<sub>1</sub> ধরলে কোনটি বড়?",
                    new[] { "H<sub>1</sub> (বিক্রিয়ক) বড়", "H<sub>2</sub> (উৎপাদ) বড়" }, right, i);
                _ccQ = 4;
                Note(_ccMsg, (i == right ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> ") +
                    (dh < 0 ? "ΔH ঋণাত্মক মানে H<sub>2</sub> − H<sub>1</sub> ঋণাত্মক, অর্থাৎ <b>H<sub>1</sub> > H<sub>2</sub></b>। বিক্রিয়কের বেশি শক্তি ছিল, বাড়তিটা তাপ হয়ে বেরিয়েছে।" :
                        "ΔH ধনাত্মক মানে H<sub>2</sub> − H<sub>1</sub> ধনাত্মক, অর্থাৎ <b>H<sub>2</sub> > H<sub>1</sub></b>। উৎপাদে বেশি শক্তি জমেছে, সেটা বাইরে থেকে নিতে হয়েছে।") +
                    " ডানের \"দুই সূত্র আসলে একই কথা\" চিত্রটি দেখুন।", i == right ? 1 : 2);
                CcUI();
            }
        }

        /// <summary>
        /// Offers the correct ΔH, its sign-flipped value and the sum B1 + B2. For example, B1 =
        /// 2000 and B2 = 2200 give −200, 200 and 4200.
        /// </summary>
        private string[] CcFinalOpts() {
            int dh = _ccB1 - _ccB2;
            return new[] { EnergyContent.Kj(dh) + " kJ/mol", EnergyContent.Kj(-dh) + " kJ/mol", EnergyContent.Kj(_ccB1 + _ccB2) + " kJ/mol" };
        }

        /// <summary>
        /// Looks up the same reaction's result under the other method, 1 − _ccMeth. If it is
        /// missing, this invites a retry only when _ccKeepCount is positive. If it is present, it
        /// reports a differing value or explains why the two results match.
        /// </summary>
        private string CcCompare(float dh) {
            int other = 1 - _ccMeth;
            float o;
            if (!_ccRes.TryGetValue(_ccI + ":" + other, out o)) {
                if (_ccKeepCount > 0)
                    return "\nএবার ওপরের <b>" + CcMethod[other] + "</b> বেছে আবার করুন। B<sub>1</sub> আর B<sub>2</sub> বদলাবে, ΔH কি বদলাবে? আগে অনুমান করুন!";
                return "";
            }
            if (!Mathf.Approximately(o, dh))
                return "\n" + CcMethod[other] + "-এ এসেছিল " + EnergyContent.Kj(o) + "।";
            return "\n" + CcMethod[other] + "-এও ΔH = " + EnergyContent.Kj(o) +
                   " এসেছিল: <b>একই!</b> যে বন্ধন ভেঙে আবার একই বন্ধন গড়ে, তার শক্তি B<sub>1</sub>-এ যোগ হয়, B<sub>2</sub>-তেও যোগ হয়, বিয়োগে কেটে যায়।";
        }

        /// <summary>
        /// Same link question as the _ccQ == 3 branch, shown with no pick marked.
        /// </summary>
        private void CcLinkAsk() {
            int dh = _ccB1 - _ccB2;
            ShowAsk(_ccAsk, "যোগসূত্র", "ΔH = B<sub>1</sub> − B<sub>2</sub> = " + EnergyContent.Kj(dh) +
                "। ΔH = H<sub>2</sub> − H<sub>1</sub> ধরলে কোনটি বড়?",
                new[] { "H<sub>1</sub> (বিক্রিয়ক) বড়", "H<sub>2</sub> (উৎপাদ) বড়" }, dh < 0 ? 0 : 1);
        }

        /// <summary>
        /// Clears any open question. A bond is applied only when its kind matches the stage (1 =
        /// break in stage 1, 2 = form in stage 2); any other pair only refreshes the UI.
        /// </summary>
        private void CcApply(CBond b) {
            _ccPending = null;
            _ccQ = 0;
            Vector3 mid = (_ccAtoms[b.a].t.localPosition + _ccAtoms[b.b].t.localPosition) * 0.5f;
            if (_ccStage == 1 && b.kind == 1) {
                b.done = true;
                _ccB1 += b.v;
                // Breaks go into the step list as positive amounts and forms as negative, which
                // gives the staircase its up and down steps in CcGraph.
                _ccSteps.Add(b.v);
                _ccStepKeys.Add(b.key);
                foreach (var z in b.cs) z.gameObject.SetActive(false);
                Burst(CcView(mid), CPink);
                ShowTip("<b>" + b.key + "</b> ভাঙল: শক্তি <b>দিতে</b> হলো " + EnergyContent.Bn(b.v) + " kJ/mol · B<sub>1</sub> = " + EnergyContent.Bn(_ccB1));
                bool all = true;
                foreach (var x in _ccBrk) all &= x.done;
                // Once the last break is done, the atoms of broken bonds drift to their spread
                // positions and the ghost cylinders of the bonds to form are shown.
                if (all) {
                    _ccStage = 2;
                    foreach (var x in _ccBrk) {
                        _ccAtoms[x.a].tgt = _ccAtoms[x.a].spread;
                        _ccAtoms[x.b].tgt = _ccAtoms[x.b].spread;
                    }
                    foreach (var f in _ccFrm) foreach (var z in f.cs) z.gameObject.SetActive(true);
                    SetTitle("সব ভাঙা শেষ! B<sub>1</sub> = " + EnergyContent.Bn(_ccB1) + " kJ", CPink);
                    Note(_ccMsg, "সব পুরোনো বন্ধন ভাঙা হলো, মোট দিতে হলো <b>B<sub>1</sub> = " + EnergyContent.Bn(_ccB1) + " kJ</b>। এবার সবুজ ভূত-বন্ধনে চাপ দিয়ে নতুন বন্ধন গড়ুন।", 1);
                }
            } else if (_ccStage == 2 && b.kind == 2) {
                b.done = true;
                _ccB2 += b.v;
                _ccSteps.Add(-b.v);
                _ccStepKeys.Add(b.key);
                foreach (var z in b.cs) z.sharedMaterial = BondLight;
                // Builds an undirected graph from kept bonds and formed bonds, this one included
                // since it is already marked done. It then walks it depth-first from atom b.a, so
                // the whole fragment that now holds together moves to its product positions as one
                // unit.
                var adj = new Dictionary<int, List<int>>();
                void Link(int p, int q) { if (!adj.TryGetValue(p, out var l)) adj[p] = l = new List<int>(); l.Add(q); }
                foreach (var k in _ccKept) { Link(k.a, k.b); Link(k.b, k.a); }
                foreach (var f in _ccFrm) if (f.done) { Link(f.a, f.b); Link(f.b, f.a); }
                var seen = new HashSet<int> { b.a };
                var st = new Stack<int>();
                st.Push(b.a);
                while (st.Count > 0) {
                    int at = st.Pop();
                    if (adj.TryGetValue(at, out var nb))
                        foreach (int n2 in nb) if (seen.Add(n2)) st.Push(n2);
                }
                foreach (int k in seen) _ccAtoms[k].tgt = _ccAtoms[k].pp;
                Burst(CcView((_ccAtoms[b.a].pp + _ccAtoms[b.b].pp) * 0.5f), Hex("51cf66"));
                ShowTip("<b>" + b.key + "</b> গড়ল: শক্তি <b>বেরোল</b> " + EnergyContent.Bn(b.v) + " kJ/mol · B<sub>2</sub> = " + EnergyContent.Bn(_ccB2));
                bool all = true;
                foreach (var x in _ccFrm) all &= x.done;
                // After the last bond is formed, all atoms settle to product positions and _ccQ =
                // 2 opens the final ΔH question.
                if (all) {
                    _ccStage = 3;
                    foreach (var x in _ccAtoms) x.tgt = x.pp;
                    SetTitle("সব গড়া শেষ! B<sub>2</sub> = " + EnergyContent.Bn(_ccB2) + " kJ", Hex("8ce99a"));
                    _ccQ = 2;
                    ShowAsk(_ccAsk, "শেষ প্রশ্ন", "B<sub>1</sub> = " + EnergyContent.Bn(_ccB1) + ", B<sub>2</sub> = " + EnergyContent.Bn(_ccB2) + "। এই বিক্রিয়ার ΔH কত?",
                        CcFinalOpts(), 0);
                    Note(_ccMsg, "সব নতুন বন্ধন গড়া হলো, মোট বেরোল <b>B<sub>2</sub> = " + EnergyContent.Bn(_ccB2) + " kJ</b>। এবার বাম প্যানেলে ΔH বেছে নিন।", 0);
                }
            }
            CcUI();
        }
        /// <summary>
        /// Converts a point from the molecule model's local space into _view's local space, for
        /// placing burst effects.
        /// </summary>
        private Vector3 CcView(Vector3 local) { return _view.InverseTransformPoint(_ccModel.TransformPoint(local)); }

        /// <summary>
        /// The idle instruction card, with no options, shows only when no question is open and the
        /// reaction is not yet in stage 3.
        /// </summary>
        private void CcUI() {
            if (_ccQ == 0 && _ccStage < 3)
                ShowAsk(_ccAsk, "কী করবেন", _ccStage == 1
                    ? "জ্বলতে থাকা গোলাপি বন্ধনে চাপ দিন, বা নিচের \"পরের বন্ধন ভাঙুন\" বোতাম চাপুন।"
                    : "সবুজ ভূত-বন্ধনে চাপ দিন, বা নিচের \"পরের বন্ধন গড়ুন\" বোতাম চাপুন।", new string[0], -1);
            ShowActions(new[] { _ccNext, _ccReset });
            SetPillText(_ccNext, _ccStage == 1 ? "পরের বন্ধন ভাঙুন" : (_ccStage == 2 ? "পরের বন্ধন গড়ুন" : "পরের বিক্রিয়া"));
            var sc = new[] { CPink, Hex("8ce99a"), CGold };
            // Colours the three step labels: steps already done use CGood, the current step is
            // bold in its own colour (pink, green or gold), and later steps are muted.
            for (int i = 0; i < 3; i++) {
                if (!_ccStepText[i]) continue;
                int mine = i + 1;
                _ccStepText[i].color = mine < _ccStage ? CGood : (mine == _ccStage ? sc[i] : CMuted);
                _ccStepText[i].fontStyle = mine == _ccStage ? FontStyles.Bold : FontStyles.Normal;
            }
            // Meters are scaled to 3500, so B1 = 1750 fills half the bar.
            SetMeter(_ccM1, _ccB1 / 3500f, EnergyContent.Bn(_ccB1));
            SetMeter(_ccM2, _ccB2 / 3500f, EnergyContent.Bn(_ccB2));
            CcGraph();
            string[] tgs = { "গোলাপি বন্ধন ভাঙুন (B<sub>1</sub>)", "সবুজ বন্ধন গড়ুন (B<sub>2</sub>)", "ΔH = B<sub>1</sub> − B<sub>2</sub> হিসাব করুন" };
            // Points the learner at the ask options while a question is open. Otherwise it points
            // at the next button before stage 3, or at the link box once the stage-3 questions are
            // done.
            if (_ccQ == 1) PointPanel(AskTargets(_ccAsk, 3));
            else if (_ccStage < 3) Point(_ccNext);
            else if (_ccQ == 2 || _ccQ == 3) PointPanel(AskTargets(_ccAsk, 3));
            else PointPanel(new RectTransform[] { _ccLinkBox });
            // Guide index 3 lies past the three step texts and is used only after the link
            // question has been answered.
            Guide(tgs, (_ccStage == 3 && _ccQ >= 4) ? 3 : _ccStage - 1);
            UpdateBadge();
        }

        /// <summary>
        /// Draws the running energy staircase. Each step has a flat lead at the current level and a
        /// vertical riser, pink for breaking and green for forming, and a tail ends at the net
        /// level.
        /// </summary>
        private void CcGraph() {
            if (!_ccGraph) return;
            _ccGraph.series.Clear();
            _ccGraph.arrows.Clear();
            // Y reads hi and lo when called, so the widening in the scan below also applies to the
            // range it uses. hi starts at max(B1, 600), lo at 0, and both grow to cover every
            // running total, plus 8% headroom on hi.
            float run = 0f, hi = Mathf.Max(_ccB1, 600f), lo = 0f;
            float Y(float v) => 0.06f + (v - lo) / Mathf.Max(1f, hi - lo) * 0.86f;
            // For example, steps +400, +400, −500, −500 peak at 800 and end at −200. That gives hi
            // = 864 and lo = −200, so the zero line sits at about 0.06 + 200/1064 × 0.86 ≈ 0.22.
            foreach (int d in _ccSteps) { run += d; hi = Mathf.Max(hi, run); lo = Mathf.Min(lo, run); }
            hi *= 1.08f;
            int n = _ccSteps.Count + 1;
            // n counts steps plus one, so each step gets at most 0.14 of the width and all of them
            // fit within 0.82. Each step advances x by only half its width.
            float width = Mathf.Min(0.14f, 0.82f / Mathf.Max(1, n)), x0 = 0.02f;
            var z = new EnergyGraph.Series { color = new Color(1, 1, 1, 0.25f), width = 1.5f };
            z.points.Add(new Vector2(0, Y(0))); z.points.Add(new Vector2(1, Y(0)));
            _ccGraph.series.Add(z);
            run = 0f;
            foreach (int d in _ccSteps) {
                var lead = new EnergyGraph.Series { color = CInk, width = 2.5f };
                lead.points.Add(new Vector2(x0, Y(run))); lead.points.Add(new Vector2(x0 + width * 0.5f, Y(run)));
                _ccGraph.series.Add(lead);
                float pre = run;
                run += d;
                var riser = new EnergyGraph.Series { color = d > 0 ? CPink : Hex("40c057"), width = 3.5f };
                riser.points.Add(new Vector2(x0 + width * 0.5f, Y(pre)));
                riser.points.Add(new Vector2(x0 + width * 0.5f, Y(run)));
                _ccGraph.series.Add(riser);
                x0 += width * 0.5f;
            }
            var tail = new EnergyGraph.Series { color = CInk, width = 3f };
            tail.points.Add(new Vector2(x0, Y(run))); tail.points.Add(new Vector2(Mathf.Min(0.96f, x0 + 0.12f), Y(run)));
            _ccGraph.series.Add(tail);
            int dh = _ccB1 - _ccB2;
            // The net ΔH arrow appears only in stage 3 and only when ΔH is nonzero: red pointing
            // down for negative, blue for positive.
            if (_ccStage == 3 && Mathf.Abs(dh) > 0.5f)
                _ccGraph.arrows.Add(new EnergyGraph.Arrow {
                    from = new Vector2(0.97f, Y(0)), to = new Vector2(0.97f, Y(run)),
                    color = dh < 0 ? Hex("ff6b6b") : Hex("4dabf7")
                });
            // The marker dot is set outside the 0–1 plotting range.
            _ccGraph.dot = new Vector2(-1, -1);
            _ccGraph.Refresh();
            if (_ccDhText) {
                SetText(_ccDhText, _ccStage == 3 ? "ΔH = " + EnergyContent.Kj(dh) : "");
                _ccDhText.color = dh < 0 ? Hex("ff8787") : Hex("74c0fc");
                // The ΔH label sits beside the arrow, halfway between zero and the final level,
                // and is empty before stage 3.
                PlaceText(_ccGraph, _ccDhText, new Vector2(0.95f, (Y(0) + Y(run)) * 0.5f), new Vector2(-8, 0), TextAlignmentOptions.MidlineRight);
            }
        }

        /// <summary>
        /// Draws the three-level picture: reactants at 0, free atoms at B1, products at B1 − B2.
        /// Until the reaction is finished (fin false) it uses sample values 600 and 700 and leaves
        /// the numbers out of the text.
        /// </summary>
        private void CcLinkGraph(bool fin) {
            if (!_ccLink) return;
            float h1 = fin ? _ccB1 : 600f, h2 = fin ? _ccB2 : 700f;
            // The range always contains both zero and the product level, and top is at least 1, so
            // the divisor in Y stays positive.
            float top = Mathf.Max(h1, 1f), lo = Mathf.Min(0f, h1 - h2);
            float Y(float v) => 0.08f + (v - lo) / Mathf.Max(1f, top - lo) * 0.80f;
            void Flat(float x0, float x1, float y, Color c, float w) {
                var s = new EnergyGraph.Series { color = c, width = w };
                s.points.Add(new Vector2(x0, y)); s.points.Add(new Vector2(x1, y));
                _ccLink.series.Add(s);
            }
            _ccLink.series.Clear();
            _ccLink.arrows.Clear();
            Flat(0.02f, 0.30f, Y(0), CInk, 3f);
            Flat(0.34f, 0.64f, Y(h1), Fade(CInk, 0.6f), 2.5f);
            Flat(0.68f, 0.96f, Y(h1 - h2), CInk, 3f);
            Flat(0.30f, 0.99f, Y(0), new Color(1, 1, 1, 0.22f), 1.5f);
            _ccLink.arrows.Add(new EnergyGraph.Arrow { from = new Vector2(0.32f, Y(0)), to = new Vector2(0.32f, Y(h1)), color = CPink });
            _ccLink.arrows.Add(new EnergyGraph.Arrow { from = new Vector2(0.66f, Y(h1)), to = new Vector2(0.66f, Y(h1 - h2)), color = Hex("40c057") });
            // The net arrow is drawn only when the levels differ by more than 1, red for a drop
            // and blue for a rise.
            if (Mathf.Abs(h1 - h2) > 1f)
                _ccLink.arrows.Add(new EnergyGraph.Arrow {
                    from = new Vector2(0.98f, Y(0)), to = new Vector2(0.98f, Y(h1 - h2)),
                    color = h1 - h2 < 0 ? Hex("ff6b6b") : Hex("4dabf7")
                });
            _ccLink.dot = new Vector2(-1, -1);
            _ccLink.Refresh();
            SetText(_ccLinkText,
                "বিক্রিয়ক (H<sub>1</sub>) থেকে সব বন্ধন ভাঙলে শক্তি <b>B<sub>1</sub></b> বাড়ে, পরমাণুগুলো মুক্ত হয়। " +
                "তারপর নতুন বন্ধন গড়লে <b>B<sub>2</sub></b> বেরিয়ে যায়, উৎপাদ (H<sub>2</sub>) পাই। তাই " +
                "H<sub>2</sub> = H<sub>1</sub> + B<sub>1</sub> − B<sub>2</sub>, অর্থাৎ <b>ΔH = H<sub>2</sub> − H<sub>1</sub> = B<sub>1</sub> − B<sub>2</sub></b>।" +
                (fin ? " এই বিক্রিয়ায়: " + EnergyContent.Bn(_ccB1) + " − " + EnergyContent.Bn(_ccB2) + " = <b>" + EnergyContent.Kj(_ccB1 - _ccB2) + " kJ</b>।" : " (বিক্রিয়া শেষ করলে আসল সংখ্যা বসবে।)"));
        }

        private string CalcBadge() { return "বন্ধন শক্তি · " + (_ccMeth == 0 ? "পদ্ধতি ১" : "পদ্ধতি ২") + " · B<sub>1</sub> " + EnergyContent.Bn(_ccB1) + " · B<sub>2</sub> " + EnergyContent.Bn(_ccB2); }

        /// <summary>
        /// k = 1 − e^(−3·dt) makes the smoothing independent of frame rate; at 60 fps k ≈ 0.049 per
        /// frame. The model sways ±14° about the vertical axis over a period of about 21 s.
        /// </summary>
        private void UpdateCalc(float dt) {
            float t = _clock;
            float k = 1f - Mathf.Exp(-dt * 3f);
            foreach (var a in _ccAtoms) if (a.t) a.t.localPosition = Vector3.Lerp(a.t.localPosition, a.tgt, k);
            if (_ccModel) _ccModel.localRotation = Quaternion.Euler(0, 14f * Mathf.Sin(t * 0.3f), 0);
            foreach (var b in _ccKept) CcPlace(b, 0.18f);
            foreach (var b in _ccBrk) {
                if (b.done) continue;
                CcPlace(b, 0.18f);
                // Unbroken bonds pulse between 0.2 and 1.0 glow during stage 1 and stay dim at 0.2
                // afterwards. The bond being asked about is boosted 1.6×.
                float mul = _ccStage == 1 ? 0.6f + 0.4f * Mathf.Sin(t * 6f) : 0.2f;
                float boost = _ccPending == b ? 1.6f : 1f;
                foreach (var g in b.cs) Tint(g, CPink, CPink * (mul * boost * glowStrength));
            }
            // Form bonds are skipped while their first cylinder is hidden, which is until stage 2
            // begins. Unformed ghosts are thinner and pulse in alpha from 0.05 to 0.55, plus 0.3
            // while asked about.
            foreach (var b in _ccFrm) {
                if (b.cs.Count == 0 || !b.cs[0].gameObject.activeSelf) continue;
                CcPlace(b, b.done ? 0.18f : 0.13f);
                if (!b.done) {
                    float a = 0.3f + 0.25f * Mathf.Sin(t * 6f) + (_ccPending == b ? 0.3f : 0f);
                    foreach (var g in b.cs) TintColor(g, new Color(0.32f, 0.81f, 0.4f, a));
                }
            }
        }

        /// <summary>
        /// Spreads a multiple bond's cylinders side by side, 0.15 apart and centred on the
        /// atom-to-atom line. Two cylinders sit at ±0.075; three sit at −0.15, 0 and +0.15.
        /// </summary>
        private void CcPlace(CBond b, float thick) {
            Vector3 p = _ccAtoms[b.a].t.localPosition, q = _ccAtoms[b.b].t.localPosition;
            // The side direction is perpendicular to the bond within the screen plane. It falls
            // back to up when the bond points along z or its atoms coincide.
            Vector3 side = Vector3.Cross(q - p, Vector3.forward);
            if (side.sqrMagnitude < 0.0001f) side = Vector3.up;
            side = side.normalized * 0.15f;
            for (int i = 0; i < b.cs.Count; i++) {
                Vector3 off = side * (i - (b.cs.Count - 1) / 2f);
                Rod(b.cs[i].transform, p + off, q + off, thick);
            }
        }

        /// <summary>
        /// Builds the calculator's control panel: method switch, reaction list (book reactions
        /// tagged), a three-option ask card wired to CcPickAns, a note card, and next and reset
        /// buttons. Reset reloads the current reaction.
        /// </summary>
        private void BuildCalcControls(Transform content) {
            var calc = VBox(content, 10f, "Calc Panel");
            string[] ms = { "পদ্ধতি ১: শুধু যে বন্ধন বদলায়", "পদ্ধতি ২: সব ভেঙে আবার গড়া" };
            _ccModes = Modes(calc, ms, SetCcMethod);
            var names = new string[CcRx.Length];
            for (int k = 0; k < names.Length; k++) names[k] = CcRx[k].eq + (CcRx[k].book ? " <size=75%>(বই)</size>" : "");
            _ccRxPills = Choices(calc, "বিক্রিয়া বাছুন", names, 16f, CcLoad, out _ccRxBox);
            _ccAsk = MakeAsk(calc, "Ask Card", 3, CcPickAns);
            NoteCard(calc, out _ccMsg);
            Pause(calc);
            _ccNext = ActionButton("পরের বন্ধন ভাঙুন", () => CcNextBond());
            _ccReset = ActionButton("আবার শুরু", () => CcLoad(_ccI));
            _ctrlRoots[3] = calc.gameObject;
        }
    }
}
