/*
 * Runs the ionic-bonding stage as a small state machine over shared fields: `LoadIonic` builds one
 * metal and one or two nonmetal `IAtom`s from the current `IonPair`, and the learner must answer a
 * guess before `IonicSend` will launch electrons. `UpdateIonic` flies each electron along a curve
 * and hands it to `IonicArrive`, which calls `IonicFinish` once the metal has given `pr.give`
 * electrons and every nonmetal has its `need`. `IonicFinish` sets `_ioDoneT` to zero, which starts
 * the timed equation reveal, the ion drift and the attraction glow. When the pair has a positive
 * `rc`, `ShowLattice` replaces the atoms with a 4×4×4 crystal whose ions can be selected to count
 * neighbours. `IonicUI` and `IonicGuide` re-read all of this state after each change.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch5.Bonding
{
    /// <summary>
    /// Chapter 5 · Chemical Bonding · Ionic bonding.
    ///
    /// A metal atom and one or two nonmetal atoms are drawn shell by shell
    /// around a red nucleus; the outermost shell is highlighted. The learner
    /// first guesses who gives how many electrons, then sends the metal's outer
    /// electrons across one at a time. Once every nonmetal is full the equation
    /// is written line by line, the ions get their charges and drift together.
    /// Where the compound has a crystal, it can be opened to count the six
    /// oppositely charged neighbours around an inner ion.
    /// </summary>
    public partial class BondingLab : MonoBehaviour
    {
        // ---- one charged atom ----------------------------------------------
        IAtom MkIAtom(int z, Vector3 pos, bool metal)
        {
            // The target position starts at the spawn position, so the atom does not drift until
            // `IonicFinish` assigns a new `tgt`.
            IAtom a = new IAtom { z = z, metal = metal, tgt = pos };
            a.g = Node("Atom " + BondingContent.Sym[z], _ioGrp).transform;
            a.g.localPosition = pos;
            // The nucleus ball is registered with its symbol label in `_letters`, so other code
            // can relate each label to its nucleus transform.
            var bl = Ball(a.g, "Nucleus", 0.26f, () => Lit("nucleus", Hex("e8365a"), 0.72f, 0.10f, Hex("a0102a") * 0.9f));
            var label = Label(a.g, BondingContent.Sym[z], Color.white, 3.6f, "Symbol");
            label.fontStyle = FontStyles.Bold;
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(label, bl.transform));

            // `ek` holds one shell index per electron and `ec` holds the matching colour at the
            // same index. Every later step relies on these two lists staying in step, and
            // `RenderIAtom` builds `eb` in the same order.
            var shells = ShellsOf(z);
            for (int k = 0; k < shells.Count; k++)
                for (int i = 0; i < shells[k]; i++)
                {
                    a.ek.Add(k);
                    // Only the last shell gets the highlight colour: pink for the metal, `CPos`
                    // for a nonmetal. Inner shells get `CInner`.
                    a.ec.Add(k == shells.Count - 1 ? (metal ? CPink : CPos) : CInner);
                }
            // How many electrons the outer shell lacks up to eight (hydrogen: one).
            a.need = z == 1 ? 1 : 8 - shells[shells.Count - 1];
            // The aura stays hidden until `IonicFinish` switches it on, tints it and scales it to
            // the outer shell.
            a.au = Glow(a.g, Hex("ffffff", 0.5f), 1f, "Ion Aura").GetComponent<MeshRenderer>();
            a.au.gameObject.SetActive(false);
            RenderIAtom(a);
            return a;
        }

        void RenderIAtom(IAtom a)
        {
            // Rebuilds the atom's visuals from scratch. It destroys the old rings and electron
            // balls, then creates one ring per distinct shell present in `ek` and one ball per
            // entry. It must run after every change to `ek`/`ec`, because `eb` indices must match
            // `ek` indices for clicks and sends.
            foreach (var r in a.rings)
                if (r) Zap(r);
            a.rings.Clear();
            foreach (var b in a.eb)
                if (b != null && b.root) Zap(b.root.gameObject);
            a.eb.Clear();
            int outer = OuterK(a);
            bool cap = IsFull(a);

            // Collects distinct shells in order of first appearance, so each shell gets one ring
            // however many electrons it holds.
            var grps = new List<int>();
            foreach (int k in a.ek)
                if (!grps.Contains(k)) grps.Add(k);
            foreach (int k in grps)
            {
                bool o = k == outer;
                // The outer ring is thicker and changes colour once `IsFull` reports the atom
                // complete. Inner rings are drawn thin and faint.
                Color rc = o ? (cap ? Hex("ffd43b", 0.8f) : Hex("f8a5c8", 0.75f)) : Hex("5c6b8a", 0.35f);
                var ring = Ring(a.g, "Shell " + k, RS(k), o ? 0.022f : 0.012f, rc);
                ring.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                a.rings.Add(ring);
            }
            for (int i = 0; i < a.ek.Count; i++)
            {
                bool o2 = a.ek[i] == outer;
                var ev = Electron(a.g, "Electron", o2 ? 0.12f : 0.07f, a.ec[i]);
                ColorBall(ev, a.ec[i], o2 ? 1.2f : 0.45f);
                a.eb.Add(ev);
            }
            // Places the new balls at once, using the current time, so they do not flash at the
            // origin before the next update.
            PlaceIElectrons(a, Time.time);
        }

        // place by (shell, index within that shell)
        void PlaceIElectrons(IAtom a, float t)
        {
            // First pass: counts electrons per shell. With 8 electrons on shell 1, `cnt[1]` is 8,
            // so those electrons are spaced 2π/8 apart.
            var cnt = new Dictionary<int, int>();
            foreach (int k in a.ek)
            {
                int c;
                cnt[k] = cnt.TryGetValue(k, out c) ? c + 1 : 1;
            }
            var run = new Dictionary<int, int>();
            // The bound also checks `eb.Count`, so a mismatch between `ek` and `eb` stops
            // placement early instead of indexing past the ball list.
            for (int i = 0; i < a.ek.Count && i < a.eb.Count; i++)
            {
                int k = a.ek[i];
                int ix;
                // `run` gives each electron its position within its shell. `TryGetValue` leaves
                // `ix` at 0 for the first electron of a shell.
                run.TryGetValue(k, out ix);
                run[k] = ix + 1;
                // The angle is the spin (slower on outer shells via 0.7/(k+1), reversed for
                // nonmetals), plus the even spacing, plus a phase of k radians per shell. Example:
                // t=0, shell 1, ix=2 of 8 gives π/2 + 1 ≈ 2.57 rad at radius RS(1).
                float p = t * (0.7f / (k + 1)) * (a.metal ? 1f : -1f) + Mathf.PI * 2f * ix / cnt[k] + k;
                a.eb[i].root.localPosition = new Vector3(RS(k) * Mathf.Cos(p), RS(k) * Mathf.Sin(p), 0f);
            }
        }

        // ---- stage: IONIC ---------------------------------------------------
        // A metal that gives electrons becomes a positive ion; the nonmetal that
        // takes them becomes a negative ion. A scene holds as many nonmetal atoms
        // as its formula needs.
        void ResetIonic()
        {
            // Forgets every recorded guess. `LoadIonic` alone keeps `_ioPicked`, so a pair already
            // answered stays answered when revisited.
            _ioPicked.Clear();
            LoadIonic(0);
        }

        void LoadIonic(int i)
        {
            // Clamps out-of-range indices to the first or last pair instead of throwing.
            _ioPi = Mathf.Clamp(i, 0, IP.Length - 1);
            IonPair pr = IPC;
            ClearChildren(_ioGrp);
            _ioProj.Clear();
            _ioNons.Clear();
            _ioSent = 0;
            // A negative `_ioDoneT` means "not finished". `UpdateEq`, `UpdateIonic`, the lattice
            // button and the guide all test its sign.
            _ioDoneT = -1f;
            _ioEq.Clear();
            _ioCounted = false;
            ShowLattice(false);
            if (pr.n.Length == 1)
            {
                // one metal, one nonmetal, side by side
                _ioMetal = MkIAtom(pr.m, new Vector3(-2.7f, 0f, 0f), true);
                _ioNons.Add(MkIAtom(pr.n[0], new Vector3(2.7f, 0f, 0f), false));
            }
            else
            {
                // one metal, two nonmetals, an AB2 compound: a fan, roomy enough for captions
                _ioMetal = MkIAtom(pr.m, new Vector3(-2.4f, 0f, 0f), true);
                _ioNons.Add(MkIAtom(pr.n[0], new Vector3(2.6f, 1.85f, 0f), false));
                _ioNons.Add(MkIAtom(pr.n[1], new Vector3(2.6f, -1.85f, 0f), false));
            }
            // Zero alpha hides the attraction glow until `UpdateIonic` starts fading it in after
            // completion.
            TintColor(_ioAttr, new Color(1f, 0.83f, 0.23f, 0f));
            SetTitle(BondingContent.Sub(pr.f) + " · " + pr.nm, Color.white);
            ResultTo3D("", 0);
            HideResult();
            UpdateEq();
            ShowTip(BondingContent.Sym[pr.m] + " (ধাতু) আর "
                    + BondingContent.Sym[pr.n[0]] + " (অধাতু)। গোলাপি = ধাতুর "
                    + "বাইরের ইলেকট্রন, নীল = অধাতুর।");
            Note(_ioMsg, "আগে অনুমান করুন।");
            IonicUI();
        }

        void IonicUI()
        {
            // Refreshes every ionic control from the current state. It is called after any state
            // change, so the pills, buttons and guide never need separate updates.
            IonPair pr = IPC;
            string m = BondingContent.Sym[pr.m], a = BondingContent.Sym[pr.n[0]];
            if (_ioPills != null)
                for (int i = 0; i < _ioPills.Count; i++)
                    SetPillOn(_ioPills[i], i == _ioPi);
            SetText(_ioQ, "<b>আগে অনুমান করুন:</b> " + BondingContent.Sub(pr.f) + " তৈরিতে কে কয়টি ইলেকট্রন দেবে?");
            if (_ioOpts != null)
            {
                // Option index 1 always carries the correct count (the metal gives `pr.give`),
                // which is why `IonicAnswer` treats `i == 1` as right. Option 2 shows the wrong
                // count: 2 when `give` is 1, otherwise 1.
                SetPillText(_ioOpts[0], a + " দেবে ১টি");
                SetPillText(_ioOpts[1], m + " দেবে " + BondingContent.Bn(pr.give) + "টি");
                SetPillText(_ioOpts[2], m + " দেবে " + BondingContent.Bn(pr.give == 1 ? 2 : 1) + "টি");
            }
            // Answers are keyed by the pair's `k`, so each compound keeps its own recorded choice.
            bool picked = _ioPicked.ContainsKey(pr.k);
            MarkPills(_ioOpts, picked, 1, picked ? _ioPicked[pr.k] : -1);

            SetPillText(_ioLatBtn, _ioLatOn ? "পরমাণু দেখুন" : "কেলাস দেখুন");
            // The lattice button works only after completion and only for pairs with a positive
            // cation radius `rc`, matching the guard in `ToggleLattice`.
            SetPillDisabled(_ioLatBtn, _ioDoneT < 0f || pr.rc <= 0f);
            SetPillDisabled(_ioSend, _ioLatOn);
            if (_ioLatOn) ShowActions(_ioLatBtn, _ioInner, _ioAgain);
            else ShowActions(_ioSend, _ioLatBtn, _ioAgain);
            IonicGuide(picked);
            UpdateBadge();
        }

        void IonicGuide(bool answered)
        {
            // Picks the current step from the state, in order: unanswered, not yet finished, no
            // crystal, crystal not opened, neighbours not yet counted, all done. Pairs without a
            // crystal use a three-step list, so their final step is index 2.
            bool lat = IPC.rc > 0f;
            string[] t = lat
                ? new[] { "বাম প্যানেলের প্রশ্নের উত্তর দিন", "\"ইলেকট্রন পাঠান\" চাপুন, যৌগ তৈরি না হওয়া পর্যন্ত", "\"কেলাস দেখুন\" চাপুন", "\"ভেতরের একটি আয়ন\" চাপুন, প্রতিবেশী গুনুন", "বাম দিক থেকে অন্য যৌগ বাছুন" }
                : new[] { "বাম প্যানেলের প্রশ্নের উত্তর দিন", "\"ইলেকট্রন পাঠান\" চাপুন, যৌগ তৈরি না হওয়া পর্যন্ত", "বাম দিক থেকে অন্য যৌগ বাছুন" };
            // Points at the pill after the current one, wrapping to the first, as the "try another
            // compound" target.
            var tog = _ioPills != null && _ioPills.Count > 0 ? (RectTransform)_ioPills[(_ioPi + 1) % _ioPills.Count].button.transform : null;
            if (!answered) { Guide(t, 0); PointPanel(_ioQ ? (RectTransform)_ioQ.transform.parent : null); return; }
            if (_ioDoneT < 0f) { Guide(t, 1); Point(_ioSend); return; }
            if (!lat) { Guide(t, 2); PointPanel(tog); return; }           // no crystal: show the other compounds
            if (!_ioLatOn && !_ioCounted) { Guide(t, 2); Point(_ioLatBtn); return; }
            if (_ioLatOn && !_ioCounted) { Guide(t, 3); Point(_ioInner); return; }
            Guide(t, 4);
            PointPanel(tog);
        }

        void IonicAnswer(int i)
        {
            IonPair pr = IPC;
            // Only the first answer per pair counts. Later clicks are ignored until `ResetIonic`
            // clears the record.
            if (_ioPicked.ContainsKey(pr.k)) return;
            _ioPicked[pr.k] = i;
            bool ok = i == 1;
            Note(_ioMsg, (ok ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> ") + "ধাতু " + BondingContent.Sym[pr.m]
                        + " দেয়, অধাতু " + BondingContent.Sym[pr.n[0]]
                        + " নেয়। এবার নিজে পাঠান: গোলাপি ইলেকট্রনে চাপ দিন বা \"ইলেকট্রন পাঠান\" চাপুন।",
                        ok ? 1 : 2);
            if (ok) Burst(Vector3.zero, CLeaf, 24, 2.2f, 0.28f, 0.8f);
            IonicUI();
        }

        void IonicSend(int idx)                       // idx = a particle of the metal, or -1 for auto
        {
            IonPair pr = IPC;
            // Sending is blocked while the lattice is shown, before any atom exists, and until the
            // guess is answered.
            if (_ioLatOn || _ioMetal == null) return;
            if (!_ioPicked.ContainsKey(pr.k))
            {
                Note(_ioMsg, "আগে বাম দিকের প্রশ্নের উত্তর দিন।", 2);
                return;
            }
            // Only one electron may be in flight at a time. A new send waits for `IonicArrive` to
            // empty `_ioProj`.
            if (_ioProj.Count > 0) return;

            IAtom to = null;
            // Fills nonmetals in list order, so with two nonmetals the first must be full before
            // the second receives anything.
            foreach (IAtom a in _ioNons)
                if (a.got < a.need) { to = a; break; }
            // `got` counts electrons sent, not arrived. A full set, or the metal's quota
            // `pr.give`, triggers a short shake and a message instead of a send.
            if (to == null || _ioSent >= pr.give)
            {
                _ioShake = 0.5f;                      // every nonmetal is already full
                Note(_ioMsg, BondingContent.Sym[pr.m] + BondingContent.Charge(pr.give)
                            + " এখন নিষ্ক্রিয় গ্যাসের মতো পূর্ণ, আর দেবে না।", 2);
                return;
            }

            int outer = OuterK(_ioMetal), pick = -1;
            // A clicked index must point at an outer-shell electron. With no valid index (for
            // example -1), the highest-indexed outer electron is taken.
            if (idx >= 0 && idx < _ioMetal.ek.Count)
            {
                if (_ioMetal.ek[idx] != outer) { Note(_ioMsg, "শুধু বাইরের স্তরের (গোলাপি) ইলেকট্রন যায়।", 2); return; }
                pick = idx;
            }
            else
                for (int i = _ioMetal.ek.Count - 1; i >= 0; i--)      // the last outer electron
                    if (_ioMetal.ek[i] == outer) { pick = i; break; }
            if (pick < 0) return;

            // The start point is read before `RemoveAt` and `RenderIAtom`, because the rebuild
            // destroys the ball at `pick` and shifts later indices.
            Vector3 from = _ioMetal.g.localPosition + _ioMetal.eb[pick].root.localPosition;
            _ioMetal.ek.RemoveAt(pick);
            _ioMetal.ec.RemoveAt(pick);
            RenderIAtom(_ioMetal);
            _ioSent++;
            // The target's `got` is raised at launch, but its `ek` only grows in `IonicArrive`, so
            // the ring count changes when the electron lands.
            to.got++;

            var b = Electron(_ioGrp, "Flying Electron", 0.13f, CPink);
            ColorBall(b, CPink, 1.6f);
            b.root.localPosition = from;
            _ioProj.Add(new IProj { b = b, from = from, tg = to });
        }

        void IonicArrive(IProj p)
        {
            IAtom a = p.tg;
            // The arriving electron joins the shell returned by `OuterK` and is pink, so the
            // gained electrons stay distinguishable on the nonmetal.
            a.ek.Add(OuterK(a));
            a.ec.Add(CPink);
            RenderIAtom(a);
            // Positions inside `_ioGrp` are rotated by the group's rotation so the burst, spawned
            // outside the group, lines up with the wobbling atoms.
            Burst(_ioGrp.localRotation * p.b.root.localPosition, CPink, 14, 1.4f, 0.2f, 0.5f);
            Zap(p.b.root.gameObject);

            IonPair pr = IPC;
            ShowTip(BondingContent.Sym[pr.m] + " দিল " + BondingContent.Bn(_ioSent) + "টি · "
                    + BondingContent.Sym[a.z] + "-এর বাইরে এখন " + BondingContent.Bn(OuterN(a)) + "টি"
                    + (IsFull(a) ? " <color=#FFD43B><b>পূর্ণ!</b></color>" : ""));

            // Every nonmetal must have exactly its `need`, and the metal must have sent exactly
            // `give`. The non-short-circuit `&` evaluates both sides.
            bool done = true;
            foreach (IAtom t in _ioNons) done &= t.got == t.need;
            if (_ioSent == pr.give & done) IonicFinish();
            else Note(_ioMsg, "ভালো! আরও " + BondingContent.Bn(pr.give - _ioSent) + "টি পাঠান।", 0);
        }

        void IonicFinish()
        {
            IonPair pr = IPC;
            // Setting zero starts the finished phase. `UpdateIonic` then advances it each frame to
            // time the equation lines and the glow.
            _ioDoneT = 0f;
            string m = BondingContent.Sym[pr.m];
            int give = pr.give;
            string a = BondingContent.Sym[pr.n[0]];
            int take = _ioNons[0].need;             // what one nonmetal atom takes
            bool two = _ioNons.Count > 1;           // two nonmetal atoms
            _ioEq.Clear();
            // Line one shows the metal losing `give` electrons, written without a coefficient when
            // it is 1. Line two shows one nonmetal gaining `take`, with an extra caption when
            // there are two nonmetals. Line three combines the ions with a coefficient of 2 in
            // that case.
            _ioEq.Add(m + " → " + m + BondingContent.Charge(give) + " + "
                     + (give > 1 ? give.ToString() : "") + "e<sup>−</sup>");
            _ioEq.Add(a + " + " + (take > 1 ? take.ToString() : "") + "e<sup>−</sup> → "
                     + a + BondingContent.Charge(-take) + (two ? "  (দুটি Cl-এ একটি করে)" : ""));
            _ioEq.Add(m + BondingContent.Charge(give) + " + " + (two ? "2" : "") + a
                     + BondingContent.Charge(-take) + " → " + BondingContent.Sub(pr.f));
            UpdateEq();

            var all = new List<IAtom> { _ioMetal };
            all.AddRange(_ioNons);
            foreach (IAtom t in all)
            {
                // Each ion's charge is +give for the metal and −need for each nonmetal. For `give`
                // 2 with two nonmetals needing 1 each, the charges balance to zero.
                int chg = t.metal ? give : -t.need;
                t.ql = Label(t.g, BondingContent.Sym[t.z] + BondingContent.Charge(chg),
                             chg > 0 ? Hex("a5d8ff") : Hex("ffc9c9"), 6f, "Ion Label");
                t.ql.fontStyle = FontStyles.Bold;
                t.ql.transform.localPosition = new Vector3(0f, RS(OuterK(t)) + 0.55f, 0f);
                t.au.gameObject.SetActive(true);
                t.au.transform.localScale = Vector3.one * (RS(OuterK(t)) * 3.2f);
                TintColor(t.au, chg > 0 ? Fade(CPos, 0.3f) : Fade(CNeg, 0.3f));
            }

            // Target centres: the ions move together until their outer shells
            // nearly touch; two nonmetals fan out above and below the metal.
            float rm = RS(OuterK(_ioMetal));
            if (!two)                                 // a 1:1 pair: level, side by side
            {
                // Places centres so the outer rings end 0.2 apart, split evenly about x=0. With
                // outer radii 1.0 and 1.2, dist is 2.4, so the targets are −1.2 and +1.2.
                float dist = rm + RS(OuterK(_ioNons[0])) + 0.2f;
                _ioMetal.tgt = new Vector3(-dist / 2f, 0f, 0f);
                _ioNons[0].tgt = new Vector3(dist / 2f, 0f, 0f);
            }
            else                                      // two nonmetals: one above, one below
            {
                for (int i = 0; i < _ioNons.Count; i++)
                {
                    IAtom o = _ioNons[i];
                    float d = rm + RS(OuterK(o)) + 0.2f;
                    // The two nonmetals sit at +0.75 and −0.75 rad around the metal at x=−1.2.
                    // With d=2.4 that gives about (0.56, ±1.64).
                    float a2 = (i > 0 ? -1f : 1f) * 0.75f;
                    o.tgt = new Vector3(-1.2f + d * Mathf.Cos(a2), d * Mathf.Sin(a2), 0f);
                }
                _ioMetal.tgt = new Vector3(-1.2f, 0f, 0f);
            }
            Note(_ioMsg, "<b>" + BondingContent.Sub(pr.f) + " তৈরি!</b> " + m + BondingContent.Charge(give)
                        + " আর " + a + BondingContent.Charge(-take)
                        + " দুটিই এখন পূর্ণ। বিপরীত আধান, তাই একে অপরকে টেনে কাছে আসছে।"
                        + (pr.rc > 0f ? " \"কেলাস দেখুন\" চাপুন।" : ""), 1);
            Burst(Vector3.zero, CGold, 36, 2.6f, 0.3f, 1f);
            Celebrate(Vector3.zero);
            IonicUI();
        }

        void UpdateEq()
        {
            if (!_ioEqText) return;
            if (_ioEq.Count == 0) { SetText(_ioEqText, Q("এখনো কিছু হয়নি")); return; }
            // Before completion every stored line is shown. After it, the lines appear one per 0.5
            // s: `_ioDoneT` 0 shows 1 line, 0.5 shows 2, and 1.0 shows 3.
            int n = _ioDoneT < 0f
                ? _ioEq.Count
                : Mathf.Clamp(1 + Mathf.FloorToInt(_ioDoneT / 0.5f), 1, _ioEq.Count);
            var s = "";
            for (int i = 0; i < n; i++)
                s += (i > 0 ? "\n" : "") + BondingContent.Bn(i + 1) + ".  " + _ioEq[i];
            SetText(_ioEqText, s);
        }

        // ---- the lattice ----------------------------------------------------
        void ShowLattice(bool on)
        {
            // Turning the lattice on hides the atom group and attraction glow. Either way the old
            // crystal and selection are discarded, so each opening rebuilds it.
            _ioLatOn = on;
            _ioGrp.gameObject.SetActive(!on);
            _ioAttr.gameObject.SetActive(!on);
            ClearChildren(_ioLat);
            _ioIons.Clear();
            _ioSel = -1;
            if (!on) return;

            IonPair pr = IPC;
            const int N = 4;                       // 64 ions
            for (int x = 0; x < N; x++)
                for (int y = 0; y < N; y++)
                    for (int z = 0; z < N; z++)
                    {
                        bool metal = (x + y + z) % 2 == 0;      // cations and anions alternate
                        string sy = metal ? BondingContent.Sym[pr.m] : BondingContent.Sym[pr.n[0]];
                        var m = Ball(_ioLat, sy, metal ? pr.rc : pr.ra, () => ElMat(sy));
                        // Grid points run −1.23, −0.41, 0.41, 1.23 on each axis, centring the
                        // 4-step grid on the origin with spacing 0.82.
                        var home = new Vector3((x - 1.5f) * 0.82f, (y - 1.5f) * 0.82f, (z - 1.5f) * 0.82f);
                        // Each ion starts displaced upward and sideways, then `UpdateIonic`
                        // settles it onto `home`.
                        m.transform.localPosition = home + new Vector3(Rnd(-6f, 6f), Rnd(4f, 8f), Rnd(-4f, 4f));
                        var gl = Glow(m.transform, Hex("ffd43b", 0.9f), 2.6f, "Glow");
                        gl.gameObject.SetActive(false);
                        // `inner` marks the eight ions with every coordinate 1 or 2, which are the
                        // only ones with a neighbour on all six sides. The delay `d` grows with
                        // x+y+z plus jitter, so the crystal assembles from one corner outward.
                        _ioIons.Add(new LatIon
                        {
                            m = m, glow = gl, home = home, cat = metal, r = metal ? pr.rc : pr.ra,
                            inner = x >= 1 && x <= 2 && y >= 1 && y <= 2 && z >= 1 && z <= 2,
                            d = (x + y + z) * 0.06f + Rnd(0f, 0.15f),
                        });
                    }
            _ioLat.localRotation = Quaternion.Euler(28.64789f, 34.37747f, 0f);
            string ca = BondingContent.Sym[pr.m] + BondingContent.Charge(pr.give);
            string a = BondingContent.Sym[pr.n[0]] + BondingContent.Charge(-_ioNons[0].need);
            ShowTip("<b>" + BondingContent.Sub(pr.f) + "-এর কেলাস:</b> প্রতিটি " + ca
                    + "-এর চারপাশে ৬টি " + a + ", প্রতিটি " + a + "-এর চারপাশে ৬টি " + ca
                    + "। যেকোনো আয়নে চাপ দিয়ে গুনে দেখুন।");
            Note(_ioMsg, "কেলাসের কোনো আয়নে চাপ দিন, বা \"ভেতরের একটি আয়ন\" চাপুন। তার প্রতিবেশীরা জ্বলে উঠবে।", 0);
        }

        void ToggleLattice()
        {
            // The same guard as the disabled button, so a click that slips through cannot open a
            // crystal before completion or for a pair without one.
            if (_ioDoneT < 0f || IPC.rc <= 0f) return;
            ShowLattice(!_ioLatOn);
            if (!_ioLatOn) ShowTip(BondingContent.Sub(IPC.f) + ": বিপরীত আধানের আয়ন একে অপরকে টেনে ধরেছে");
            IonicUI();
        }

        void SelectIon(int i)
        {
            if (i < 0 || i >= _ioIons.Count) return;
            _ioSel = i;
            LatIon s = _ioIons[i];
            IonPair pr = IPC;
            // Its neighbours are the ions one lattice step (0.82) away.
            var nb = new List<LatIon>();
            foreach (LatIon t in _ioIons)
                if (Mathf.Abs((t.home - s.home).magnitude - 0.82f) < 0.05f) nb.Add(t);

            string ca = BondingContent.Sym[pr.m] + BondingContent.Charge(pr.give);
            string a = BondingContent.Sym[pr.n[0]] + BondingContent.Charge(-_ioNons[0].need);
            string c = s.cat ? ca : a, o = s.cat ? a : ca;
            foreach (LatIon t in _ioIons)
            {
                bool on = t == s || nb.Contains(t);
                // The selected ion and its neighbours are shown at full diameter (twice `r`).
                // Every other ion shrinks to 45% and dims to 30% colour.
                t.m.transform.localScale = Vector3.one * (t.r * 2f * (on ? 1f : 0.45f));
                Color col = ElColor(t.cat ? BondingContent.Sym[pr.m] : BondingContent.Sym[pr.n[0]]);
                Tint(t.m, on ? col : col * 0.3f, on ? col * 0.15f : Color.black);
                t.glow.gameObject.SetActive(t == s || nb.Contains(t));
                t.glow.localScale = Vector3.one * (t == s ? 2.6f : 1.6f);
            }
            ShowTip("এই <b>" + c + "</b>-এর চারপাশে <b>" + BondingContent.Bn(nb.Count)
                    + "টি " + o + "</b>" + (nb.Count < 6
                        ? " · এটি কেলাসের কিনারায়, তাই কম। \"ভেতরের একটি আয়ন\" চাপুন।"
                        : " · ওপর, নিচে, ডানে, বামে, সামনে, পেছনে: চারদিক থেকে টান!"));
            if (nb.Count == 6)
            {
                Note(_ioMsg, "<b>ঠিক ৬টি!</b> প্রতিটি আয়ন ৬ দিক থেকে বিপরীত আধানের টান পায়। "
                           + "তাই লবণের কেলাস এত শক্ত।", 1);
                // The first six-neighbour selection marks counting done and refreshes the UI, so
                // the guide moves to its last step. Repeat selections skip the refresh.
                if (!_ioCounted) { _ioCounted = true; IonicUI(); }
            }
        }

        void UnselectIon()
        {
            _ioSel = -1;
            IonPair pr = IPC;
            foreach (LatIon t in _ioIons)
            {
                t.m.transform.localScale = Vector3.one * (t.r * 2f);
                Color col = ElColor(t.cat ? BondingContent.Sym[pr.m] : BondingContent.Sym[pr.n[0]]);
                Tint(t.m, col, col * 0.06f);
                t.glow.gameObject.SetActive(false);
            }
        }

        void InnerIon()
        {
            var list = new List<int>();
            // Chooses at random among the eight inner ions, so the selection always shows six
            // neighbours.
            for (int i = 0; i < _ioIons.Count; i++) if (_ioIons[i].inner) list.Add(i);
            if (list.Count > 0) SelectIon(list[UnityEngine.Random.Range(0, list.Count)]);
        }

        void IonicClick(Vector2 pos)
        {
            if (_ioLatOn)
            {
                var hs = new List<Transform>();
                foreach (LatIon t in _ioIons) hs.Add(t.m.transform);
                int li = Pick(pos, hs);
                if (li >= 0) SelectIon(li);
                else if (_ioSel >= 0) UnselectIon();
                return;
            }
            if (_ioMetal == null) return;
            var all = new List<Transform>();
            // Metal electron transforms come first and in `eb` order, so a hit below `nM` is
            // directly the metal electron index that `IonicSend` expects.
            foreach (Ball3 b in _ioMetal.eb) all.Add(b.root);
            int nM = all.Count;
            foreach (IAtom a in _ioNons) foreach (Ball3 b in a.eb) all.Add(b.root);
            int hit = Pick(pos, all);
            if (hit < 0) return;
            // A hit at or beyond `nM` is a nonmetal electron, which only gets an explanatory
            // message.
            if (hit < nM) IonicSend(hit);
            else Note(_ioMsg, BondingContent.Sym[IPC.n[0]] + " অধাতু, ইলেকট্রন দিতে চায় না, নিতে চায়।", 2);
        }

        void UpdateIonic(float dt)
        {
            if (_ioMetal == null) return;
            float t = Time.time;
            _ioShake = Mathf.Max(0f, _ioShake - dt);
            // A slow wobble about two axes. The amplitudes are in radians (0.08 and 0.25),
            // converted to degrees.
            _ioGrp.localRotation = Quaternion.Euler(0.08f * Mathf.Sin(t * 0.27f) * Mathf.Rad2Deg,
                                                   0.25f * Mathf.Sin(t * 0.35f) * Mathf.Rad2Deg, 0f);
            // The shake set by a refused send decays linearly, jittering the group on x with
            // amplitude 0.06 × remaining shake.
            _ioGrp.localPosition = new Vector3(_ioShake > 0f ? Mathf.Sin(t * 60f) * 0.06f * _ioShake : 0f, 0f, 0f);
            var atoms = new List<IAtom> { _ioMetal };
            atoms.AddRange(_ioNons);
            foreach (IAtom a in atoms)
            {
                PlaceIElectrons(a, t);
                if (_ioDoneT < 0f || dt <= 0f) continue;
                // The `1 − e^(−1.6·dt)` factor makes the approach to `tgt` frame-rate independent.
                // At dt=0.02 each frame closes about 3.1% of the gap.
                a.g.localPosition = Vector3.Lerp(a.g.localPosition, a.tgt, 1f - Mathf.Exp(-dt * 1.6f));
                if (a.au) TintColor(a.au, a.metal ? Fade(CPos, 0.3f + 0.12f * Mathf.Sin(t * 3f))
                                              : Fade(CNeg, 0.3f + 0.12f * Mathf.Sin(t * 3f)));
            }

            if (_ioDoneT >= 0f)
            {
                // `UpdateEq` runs only when a 0.5 s boundary is crossed and fewer than three have
                // passed, so the text is not rebuilt every frame.
                int before = Mathf.FloorToInt(_ioDoneT / 0.5f);
                _ioDoneT += dt;
                if (Mathf.FloorToInt(_ioDoneT / 0.5f) != before && before < 3) UpdateEq();
                // The attraction glow sits midway between the metal and the first nonmetal.
                Vector3 mid = (_ioMetal.g.localPosition + _ioNons[0].g.localPosition) * 0.5f;
                _ioAttr.transform.localPosition = _ioGrp.localRotation * mid;
                // Alpha ramps up over 1.8 s to a 0.9 cap, pulses between 0.2 and 1.0 of that, and
                // is scaled by `glowStrength`.
                TintColor(_ioAttr, new Color(1f, 0.83f, 0.23f,
                    Mathf.Min(0.9f, _ioDoneT * 0.5f) * (0.6f + 0.4f * Mathf.Sin(t * 5f)) * glowStrength));
            }

            // Iterates backwards so `RemoveAt` inside the loop does not skip the next projectile.
            for (int i = _ioProj.Count - 1; i >= 0; i--)
            {
                IProj p = _ioProj[i];
                // `p.t` grows at 1.1 per second, so each flight takes about 0.91 s before `u`
                // reaches 1.
                p.t += dt * 1.1f;
                IAtom a = p.tg;
                // The landing point is the left edge of the target's outer ring, recomputed each
                // frame so it follows the atom.
                Vector3 rl = a.g.localPosition + new Vector3(-RS(OuterK(a)), 0f, 0f);
                Vector3 via = Vector3.Lerp(p.from, rl, 0.5f) + new Vector3(0f, 1.4f, 0f);
                float u = Mathf.Min(1f, p.t);
                // A quadratic Bézier from the start to the landing point, with a control point 1.4
                // above their midpoint, giving an arc.
                p.b.root.localPosition = p.from * ((1f - u) * (1f - u)) + via * (2f * u * (1f - u)) + rl * (u * u);
                if (UnityEngine.Random.value < 0.5f)
                    Spawn(_ioGrp.localRotation * p.b.root.localPosition, Vector3.zero, CPink, 0.18f, 0.35f, 0.96f);
                // The projectile is removed before `IonicArrive`, so the empty `_ioProj` already
                // allows the next send when arrival messages run.
                if (u >= 1f) { _ioProj.RemoveAt(i); IonicArrive(p); }
            }

            if (!_ioLatOn) return;
            foreach (LatIon s in _ioIons)
            {
                // Each ion waits out its delay `d`, then eases to `home` at rate 4.
                s.d -= dt;
                if (s.d < 0f)
                    s.m.transform.localPosition = Vector3.Lerp(s.m.transform.localPosition, s.home, 1f - Mathf.Exp(-dt * 4f));
            }
            _ioLat.Rotate(0f, dt * 0.25f * Mathf.Rad2Deg, 0f, Space.Self);
        }

        string IonicBadge()
        {
            // Builds the compound formula and name shown in the badge for the current pair.
            return "যৌগ · " + BondingContent.Sub(IPC.f) + " · " + IPC.nm;
        }
    }
}
