/*
 * Builds and runs the two-metal electrode lab for the currently chosen left and right metals, then
 * takes the learner through guessing the anode, a reveal and a choice of balanced cell reaction.
 * GvBuild rebuilds the scene-level state (ions, floating tags, timers, wire off) whenever the pair
 * changes. Progress is kept per GvKey in _gvPick, _gvDone, _gvSolved, _gvOrder and _gvTried, so it
 * survives rebuilds and is only cleared by ResetGv. The refresh methods GvSign, GvText, GvAskUI,
 * GvRxUI and GvUI only read that state and are re-run after every change. A guess must exist
 * before the wire can toggle, and _gvDone must hold the key before reaction choices appear.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab : MonoBehaviour
    {
        /// <summary>
        /// Picks a random spawn point in an elliptical ring around one side's centre (-GvX for side
        /// 0, +GvX otherwise). The angle covers a full turn, the radius is 0.38–0.95, and z is
        /// squashed by 0.7, so points stay at least 0.38 from the centre line.
        /// </summary>
        private Vector3 GvRin(int side)
        {
            float cx = side == 0 ? -GvX : GvX;
            float a = Rnd(0f, 6.283f), r = Rnd(0.38f, 0.95f);
            return new Vector3(cx + Mathf.Cos(a) * r, Rnd(0.35f, 1.6f), Mathf.Sin(a) * r * 0.7f);
        }

        private void GvBuild()
        {
            // Everything made for the previous pair is destroyed first, including both the tag and
            // the electron object of each floating effect, so stale objects never outlive a
            // rebuild.
            ClearChildren(_gvIons);
            for (int s = 0; s < 2; s++) { _gvSide[s].Clear(); _gvAni[s].Clear(); _gvBrIn[s].Clear(); }
            _gvMv.Clear();
            foreach (var f in _gvFl) { if (f.l) Zap(f.l.gameObject); if (f.e) Zap(f.e.gameObject); }
            _gvFl.Clear();
            _gvDeps.Clear();
            // Zeroing these and forcing the wire off means every rebuild starts with an open
            // circuit, whatever state the last pair was left in.
            _gvP = _gvQ = _gvI = _gvTOn = 0f;
            _gvOn = false;

            for (int s = 0; s < 2; s++)
            {
                var m = s == 0 ? GvLm : GvRm;
                if (_gvRod[s]) { _gvRod[s].sharedMaterial = GvMetalMat(m); _gvRod[s].transform.localScale = new Vector3(0.42f, 2.9f, 0.16f); }
                if (_gvBk[s] != null) TintColor(_gvBk[s].liquid, Hex(ColorUtility.ToHtmlStringRGB(m.liq), m.liqA));

                // Each side gets seven ions built from m.k and three from m.ani, all parented
                // under _gvIons and scattered with GvRin for that side.
                for (int i = 0; i < 7; i++)
                {
                    var e = MakeIon(_gvIons, m.k, 2.6f);
                    e.t.localPosition = GvRin(s);
                    _gvSide[s].Add(e);
                }
                for (int i = 0; i < 3; i++)
                {
                    var e = MakeIon(_gvIons, m.ani, 2.6f);
                    e.t.localPosition = GvRin(s);
                    _gvAni[s].Add(e);
                }

                SetLabel(_gvSym[s], m.k, Color.white);
                SetLabel(_gvSalt[s], m.salt + " দ্রবণ", Hex("dee2e6"));
                // The imbalance labels are made fully transparent on each rebuild.
                if (_gvImb[s]) _gvImb[s].alpha = 0f;
            }

            // The imbalance texts are only filled when the metals differ, and GvAn and GvCa are
            // used as side indices into the two-element _gvImb array.
            if (!GvSame)
            {
                SetLabel(_gvImb[GvAn], "বাড়তি + আধান", Hex("ff8787"));
                SetLabel(_gvImb[GvCa], "বাড়তি − আধান", Hex("74c0fc"));
            }

            // The refreshes come after all ions and labels exist, and GvUI runs last because its
            // guide step depends on the same per-key sets the earlier refreshes read.
            Realize(_gvIons);
            GvSign();
            GvText();
            GvAskUI();
            GvRxUI();
            GvUI();
        }

        /// <summary>
        /// Labels both rods: "?" before the reveal; after it, anode or cathode with matching
        /// colours decided by GvAn, or a same-metal label for both rods when GvSame.
        /// </summary>
        private void GvSign()
        {
            bool done = _gvDone.Contains(GvKey);
            for (int s = 0; s < 2; s++)
            {
                string t = "?";
                Color c = Hex("ced4da");
                if (done && !GvSame)
                {
                    t = s == GvAn ? "অ্যানোড (−)" : "ক্যাথোড (+)";
                    c = s == GvAn ? Hex("ff8787") : Hex("74c0fc");
                }
                else if (done) t = "একই ধাতু";
                SetLabel(_gvPol[s], t, c);
            }
        }

        /// <summary>
        /// Gives the coefficients that balance electrons. Equal values give 1 and 1; otherwise the
        /// product is used, so a=2, c=1 gives l=2, x=1, y=2, and a=2, c=3 gives l=6, x=3, y=2.
        /// GvA.z and GvC.z must be non-zero.
        /// </summary>
        private void GvCoef(out int x, out int y)
        {
            int a = GvA.z, c = GvC.z;
            int l = a == c ? a : a * c;
            x = l / a;
            y = l / c;
        }

        /// <summary>
        /// Coefficient text: 1 or less prints nothing, so N(1) is "" and N(3) is "3".
        /// </summary>
        private static string N(int x) => x <= 1 ? "" : x.ToString();

        private string GvGood()
        {
            GvCoef(out int x, out int y);
            return N(x) + GvA.k + " + " + N(y) + GvIon(GvC) + " → " + N(x) + GvIon(GvA) + " + " + N(y) + GvC.k;
        }

        /// <summary>
        /// The array order matters: index 0 is the correct reaction, 1 swaps the direction, and 2
        /// has wrong coefficients. GvRxPick checks these original indices. When x equals y the flat
        /// option adds 2s so it never matches the good one; otherwise it drops all coefficients.
        /// </summary>
        private string[] GvRxOpts()
        {
            GvCoef(out int x, out int y);
            string good = GvGood();
            string swapped = N(y) + GvC.k + " + " + N(x) + GvIon(GvA) + " → " + N(y) + GvIon(GvC) + " + " + N(x) + GvA.k;
            string flat = x == y
                ? GvA.k + " + 2" + GvIon(GvC) + " → " + GvIon(GvA) + " + 2" + GvC.k
                : GvA.k + " + " + GvIon(GvC) + " → " + GvIon(GvA) + " + " + GvC.k;
            return new[] { good, swapped, flat };
        }

        private void GvText()
        {
            string key = GvKey;
            bool done = _gvDone.Contains(key);
            SetText(_gvNot, GvLm.k + " | " + GvIon(GvLm) + " ‖ " + GvIon(GvRm) + " | " + GvRm.k);
            // Half-reactions and the cell reaction stay hidden until the pair is revealed,
            // differs, and its reaction has been solved. A revealed same-metal pair shows "none"
            // instead of "?".
            if (!done || GvSame || !_gvSolved.Contains(key))
            {
                bool gray = GvSame && done;
                SetText(_gvAn, gray ? "নেই" : "?");
                SetText(_gvCa, gray ? "নেই" : "?");
                SetText(_gvCell, gray ? "কোনো বিক্রিয়া নেই (০ ভোল্ট)" : "?");
                return;
            }
            SetText(_gvAn, GvA.k + " → " + GvIon(GvA) + " + " + N(GvA.z) + "e<sup>−</sup>");
            SetText(_gvCa, GvIon(GvC) + " + " + N(GvC.z) + "e<sup>−</sup> → " + GvC.k);
            SetText(_gvCell, GvGood());
        }

        /// <summary>
        /// Correct answer index for the anode question: option 2 ("neither") when both metals
        /// match, otherwise the anode's side index, which lines up with option 0 (left) and 1
        /// (right).
        /// </summary>
        private int GvRight => GvSame ? 2 : GvAn;

        private void GvAskUI()
        {
            string key = GvKey;
            bool done = _gvDone.Contains(key);
            int pick = _gvPick.TryGetValue(key, out int p) ? p : -1;
            // The correct answer and the learner's pick are only passed in after the reveal;
            // before it, both are -1.
            ShowAsk(_gvAsk, "আগে অনুমান করুন",
                "<b>" + GvLm.n + " (" + GvLm.k + ")</b> আর <b>" + GvRm.n + " (" + GvRm.k + ")</b>: কোন দণ্ড অ্যানোড হবে?",
                new[] { "বাঁ দণ্ড (" + GvLm.k + ")", "ডান দণ্ড (" + GvRm.k + ")", "কোনোটাই না" },
                done ? GvRight : -1, done ? pick : -1);
            // Between guessing and revealing, the picked option stays highlighted and every button
            // is disabled, so the first guess is locked in.
            if (done || pick < 0 || _gvAsk == null) return;
            for (int i = 0; i < _gvAsk.opts.Count; i++)
            {
                SetPillOn(_gvAsk.opts[i], i == pick);
                if (_gvAsk.opts[i].button) _gvAsk.opts[i].button.interactable = false;
            }
        }

        private void GvPickOpt(int i)
        {
            string key = GvKey;
            // Only the first guess per pair counts; later clicks and clicks after the reveal are
            // ignored.
            if (_gvPick.ContainsKey(key) || _gvDone.Contains(key)) return;
            _gvPick[key] = i;
            GvAskUI();
            Note(_gvMsg, "অনুমান জমা হলো। এবার নিচের \"তার জুড়ে দিন\" বোতাম চাপুন।");
            GvUI();
        }

        private void GvReveal()
        {
            string key = GvKey;
            if (_gvDone.Contains(key)) return;
            _gvDone.Add(key);
            // A reveal without a prior guess still proceeds. had is false, so no right/wrong
            // prefix is shown and the note keeps level 1 instead of 2.
            bool had = _gvPick.TryGetValue(key, out int pick);
            bool ok = had && pick == GvRight;
            GvAskUI();
            GvSign();
            GvText();
            GvRxUI();
            string body;
            if (GvSame)
                body = "দুই দণ্ড একই ধাতু, তাই ইলেকট্রন ঠেলে দেওয়ার প্রবণতা সমান। কোনো দিকে প্রবাহ নেই, বাতি জ্বলে না।";
            else
                body = GvA.n + " (" + GvA.k + ") তড়িৎ রাসায়নিক সারিতে " + GvC.n + " (" + GvC.k + ")-এর ওপরে, মানে বেশি সক্রিয়। তাই " + GvA.k + " ইলেকট্রন ছেড়ে " + GvIon(GvA) + " হয়ে দ্রবণে যায় (অ্যানোড, জারণ), আর " + GvIon(GvC) + " সেই ইলেকট্রন নিয়ে " + GvC.k + " হয়ে দণ্ডে জমে (ক্যাথোড, বিজারণ)। সারিতে দুই ধাতু যত দূরে, ভোল্টেজ তত বেশি: এখানে প্রায় " + PowerContent.B1(GvVolt) + " ভোল্ট।";
            Note(_gvMsg, (had ? (ok ? "<b>ঠিক অনুমান!</b> " : "<b>অনুমান মেলেনি।</b> ") : "") + body, had && !ok ? 2 : 1);
            // Celebrates only a correct guess.
            if (ok) Celebrate(new Vector3(0, 1.2f, 0));
            GvUI();
        }

        private void GvRxUI()
        {
            if (_gvRxAsk == null) return;
            string key = GvKey;
            if (!_gvDone.Contains(key))
            {
                ShowAsk(_gvRxAsk, "নিজে সাজান", "আগে ওপরে অনুমান করে তার জুড়ুন, তারপর এখানে কোষ বিক্রিয়া সাজাবেন।", null, -1, -1);
                return;
            }
            if (GvSame)
            {
                ShowAsk(_gvRxAsk, "নিজে সাজান", "একই ধাতুর দুই দণ্ড: কোনো কোষ বিক্রিয়া নেই।", null, -1, -1);
                return;
            }
            string[] opts = GvRxOpts();
            // The three options are shuffled once per pair with a Fisher–Yates pass and stored.
            // Random.Range with ints excludes its maximum, so i+1 lets j equal i. Later refreshes
            // reuse the stored order, so choices don't jump around.
            if (!_gvOrder.TryGetValue(key, out int[] order))
            {
                order = new[] { 0, 1, 2 };
                for (int i = order.Length - 1; i > 0; i--)
                {
                    int j = Random.Range(0, i + 1), t = order[i];
                    order[i] = order[j];
                    order[j] = t;
                }
                _gvOrder[key] = order;
            }
            // The tried set is created in the same pass that stores the order, which is what lets
            // GvRxPick index _gvTried[key] directly.
            if (!_gvTried.TryGetValue(key, out HashSet<int> tried)) _gvTried[key] = tried = new HashSet<int>();
            bool solved = _gvSolved.Contains(key);
            var vis = new string[3];
            for (int i = 0; i < 3; i++) vis[i] = opts[order[i]];
            ShowAsk(_gvRxAsk, "নিজে সাজান", "দুই অর্ধবিক্রিয়া যোগ করলে <b>কোষ বিক্রিয়া</b> কোনটি হবে?", vis, -1, -1);
            for (int i = 0; i < 3 && i < _gvRxAsk.opts.Count; i++)
            {
                var p = _gvRxAsk.opts[i];
                int orig = order[i];
                SetPillOn(p, false);
                // Buttons stay clickable only until the reaction is solved and only for options
                // not yet tried. After solving, the correct one turns green and the rest are drawn
                // disabled.
                if (p.button) p.button.interactable = !solved && !tried.Contains(orig);
                if (solved && orig == 0) p.fill.color = Hex("2f9e44");
                else if (tried.Contains(orig) && orig != 0) p.fill.color = Hex("6b2027");
                SetPillDisabled(p, solved && orig != 0);
            }
        }

        private void GvRxPick(int i)
        {
            string key = GvKey;
            if (!_gvDone.Contains(key) || GvSame || _gvSolved.Contains(key)) return;
            // i is a visible position; order[i] maps it back to the original option index from
            // GvRxOpts.
            if (!_gvOrder.TryGetValue(key, out int[] order)) return;
            int orig = order[i];
            _gvTried[key].Add(orig);
            if (orig == 0)
            {
                _gvSolved.Add(key);
                GvCoef(out int x, out int y);
                // Adding the key to _gvSolved first is what lets GvText now print the
                // half-reactions and cell reaction.
                GvText();
                GvRxUI();
                // The message shows a coefficients clause only when either coefficient exceeds 1,
                // e.g. Zn/Cu with equal values reports that none were needed.
                Note(_gvRxMsg, "<b>ঠিক!</b> অ্যানোডে প্রতিটি " + GvA.k + " " + PowerContent.Bn(GvA.z) + "টি e<sup>−</sup> ছাড়ে, ক্যাথোডে প্রতিটি " + GvIon(GvC) + " " + PowerContent.Bn(GvC.z) + "টি e<sup>−</sup> নেয়। ইলেকট্রন সংখ্যা সমান করতে " + (x > 1 || y > 1 ? "সহগ " + PowerContent.Bn(x) + " আর " + PowerContent.Bn(y) + " লাগল" : "সহগ লাগেনি, দুই দিকেই সমান") + "। ডানে অর্ধবিক্রিয়াগুলো এখন দেখা যাচ্ছে।", 1);
                Celebrate(new Vector3(0, 1.2f, 0));
            }
            else
            {
                GvRxUI();
                // Original index 1 gets the wrong-direction hint and index 2 the electron-balance
                // hint.
                Note(_gvRxMsg,
                    orig == 1
                        ? "<b>উল্টো দিক!</b> এখানে কম সক্রিয় ধাতু ইলেকট্রন দিচ্ছে, কিন্তু আসলে বেশি সক্রিয় ধাতুই (অ্যানোড) ইলেকট্রন ছাড়ে। আবার চেষ্টা করুন।"
                        : "<b>ইলেকট্রন মেলেনি!</b> অ্যানোডে মোট যত e<sup>−</sup> ছাড়ে, ক্যাথোডে ঠিক তত e<sup>−</sup> নিতে হবে। চার্জও দুই দিকে সমান হতে হবে। আবার চেষ্টা করুন।", 2);
            }
        }

        private void GvSelect(int side, int m)
        {
            if (side == 0) _gvL = m; else _gvR = m;
            MarkChoice(_gvLPills, _gvL);
            MarkChoice(_gvRPills, _gvR);
            // Only the scene is rebuilt; per-pair progress in the keyed sets remains, so returning
            // to an earlier pair restores its revealed or solved state.
            GvBuild();
            Note(_gvMsg, "নতুন কোষ তৈরি। আগে অনুমান করুন কোন দণ্ড অ্যানোড হবে।");
            Note(_gvRxMsg, "");
            HideResult();
        }

        private void GvToggleWire()
        {
            string key = GvKey;
            // The wire cannot be toggled before a guess, unless the pair is already revealed.
            if (!_gvPick.ContainsKey(key) && !_gvDone.Contains(key))
            {
                Note(_gvMsg, "আগে বাঁয়ের প্রশ্নে অনুমান করুন: কোন দণ্ড অ্যানোড হবে?");
                return;
            }
            _gvOn = !_gvOn;
            // Each toggle restarts the wire-on timer from zero.
            _gvTOn = 0f;
            GvUI();
        }

        private void GvToggleBridge()
        {
            _gvBrOn = !_gvBrOn;
            if (_gvBridge) _gvBridge.gameObject.SetActive(_gvBrOn);
            // Plays a particle puff at a fixed point on the bridge whether it is added or removed.
            Burst(VP(_gvRoot, new Vector3(0, 3.45f, -0.55f)), Hex("f1f3f5"), 14, 1.4f, 0.12f, 0.5f);
            GvUI();
        }

        private void ResetGv()
        {
            // Unlike GvSelect, this clears every pair's progress and restores the default metals 1
            // and 5, which the message calls Zn and Cu.
            _gvPick.Clear();
            _gvDone.Clear();
            _gvSolved.Clear();
            _gvOrder.Clear();
            _gvTried.Clear();
            _gvL = 1;
            _gvR = 5;
            _gvBrOn = true;
            _gvFast = false;
            if (_gvBridge) _gvBridge.gameObject.SetActive(true);
            MarkChoice(_gvLPills, _gvL);
            MarkChoice(_gvRPills, _gvR);
            SetExtents(4.4f, 3.25f);
            SetTitle("দুই ধাতু, এক কোষ", Color.white);
            QRestart(_gvBrQ);
            GvBuild();
            Note(_gvMsg, "বাঁ আর ডান দণ্ডের ধাতু বেছে নিন। শুরুতে বইয়ের ড্যানিয়েল কোষ: Zn আর Cu।");
            Note(_gvRxMsg, "");
            Note(_gvBrMsg, "");
        }

        private void GvUI()
        {
            SetPillText(_gvSw, _gvOn ? "তার খুলে দিন" : "তার জুড়ে দিন");
            SetPillOn(_gvSw, _gvOn);
            SetPillText(_gvBrBtn, _gvBrOn ? "লবণ সেতু সরান" : "লবণ সেতু বসান");
            SetPillOn(_gvBrBtn, !_gvBrOn);
            SetPillText(_gvFastBtn, _gvFast ? "স্বাভাবিক গতি" : "দ্রুত চালান");
            SetPillOn(_gvFastBtn, _gvFast);
            ShowActions(_gvSw, _gvBrBtn, _gvFastBtn, _gvNew);

            string key = GvKey;
            string[] names = { "বাঁয়ে দুই দণ্ডের ধাতু বেছে নিন",
                "কোন দণ্ড অ্যানোড, অনুমান করুন", "\"তার জুড়ে দিন\" চাপুন",
                "কোষ বিক্রিয়া সাজান" };
            // The guide step follows progress: 1 with no guess, 2 after guessing but before the
            // reveal, 3 when revealed, different metals and unsolved, and 4 otherwise, including a
            // revealed same-metal pair.
            if (!_gvPick.ContainsKey(key) && !_gvDone.Contains(key))
            {
                Guide(names, 1);
                PointPanel(AskTargets(_gvAsk, 3));
            }
            else if (!_gvDone.Contains(key))
            {
                Guide(names, 2);
                Point(_gvSw);
            }
            else if (!GvSame && !_gvSolved.Contains(key))
            {
                Guide(names, 3);
                PointPanel(AskTargets(_gvRxAsk, 3));
            }
            else
            {
                Guide(names, 4);
                PointAll(null, _gvLBox, _gvRBox);
            }
            UpdateBadge();
        }

        private string GvBadge() => GvLm.k + " | " + GvRm.k + " · " + (_gvOn ? "তার জোড়া" : "তার খোলা");

        private void GvFloatText(int side, float x, float y, string txt)
        {
            if (side == 0)
            {
                // Each side is throttled separately to at most one effect per 1.5 units of _gvClk;
                // calls inside that window do nothing.
                if (_gvClk - _gvLastA < 1.5f) return;
                _gvLastA = _gvClk;
            }
            else
            {
                if (_gvClk - _gvLastC < 1.5f) return;
                _gvLastC = _gvClk;
            }
            var t = Tag3D(_gvRoot, txt, side == 0 ? Hex("ffc9c9") : Hex("a5d8ff"), 3.4f, new Vector3(x, y + 0.3f, 1.05f));
            t.fontStyle = FontStyles.Bold;
            _gvFl.Add(new GvFloat { l = t, y0 = y + 0.3f });
            var e = Glowing(_gvRoot, "Hop Electron", 0.07f, Hex("ffe066"), 1.6f);
            Vector3 app = new Vector3(x, y, 0.1f), dive = new Vector3(x, 3.25f, 0.1f);
            // The electron travels between the given point and height 3.25. Side 0 starts at the
            // point and rises; the other side starts high and descends to the point.
            _gvFl.Add(new GvFloat { e = e, a = side == 0 ? app : dive, b = side == 0 ? dive : app });
            e.transform.localPosition = side == 0 ? app : dive;
        }

        /// <summary>
        /// Random walk with damping: each step adds noise scaled by dt*0.6 and keeps 1−1.2·dt of
        /// the velocity, so dt=0.02 keeps 97.6%.
        /// </summary>
        private void GvWander(EIon m, float cx, float dt)
        {
            if (m == null || !m.t) return;
            Vector3 v = m.v + new Vector3(Rnd(-1, 1), Rnd(-1, 1), Rnd(-1, 1)) * (dt * 0.6f);
            v *= 1 - dt * 1.2f;
            Vector3 p = m.t.localPosition + v * dt;
            float lx = p.x - cx, rr = Mathf.Sqrt(lx * lx + (p.z / 0.7f) * (p.z / 0.7f));
            // Pulls the point back onto the ellipse of x-radius 1 and z-radius 0.7; lx=1.2, z=0
            // gives rr=1.2, so x lands at cx+1.
            if (rr > 1f) { p.x = cx + lx / rr; p.z /= rr; }
            // Pushes the point out of a small central box (|lx|<0.3, |z|<0.2) to x offset ±0.3 on
            // the side it was already on, then clamps height to 0.3–1.75.
            if (Mathf.Abs(lx) < 0.3f && Mathf.Abs(p.z) < 0.2f) p.x = cx + (lx < 0 ? -0.3f : 0.3f);
            p.y = Mathf.Clamp(p.y, 0.3f, 1.75f);
            m.v = v;
            m.t.localPosition = p;
        }

    }
}
