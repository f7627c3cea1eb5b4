using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    public partial class EnergyUseLab
    {
        /// <summary>
        /// Returns false and changes nothing while a run is in progress; a finished run is reset
        /// first so it can be replayed.
        /// </summary>
        bool ReactorPlay(Reactor R)
        {
            if (R.Running) return false;
            if (R.done) ReactorReset(R);

            // Products start at the reactant positions (mass-conserving
            // "rearrangement") and slide to their own. Each product atom takes the
            // nearest unused same-element reactant atom; one with no match comes in
            // from above, grown from a speck.
            var pool                                = new List<KeyValuePair<MolAtom, Vector3>>();
            var used                                = new HashSet<int>();
            var origin = new List<float>();
            // Clamped above zero so the size divisions below never divide by zero when the root is
            // scaled to nothing.
            var step                                = Mathf.Max(0.0001f, R.root.lossyScale.x);   // world -> drawn (local) diameter
            foreach (var m in R.re)
                foreach (var a in m.atoms)
                {
                    pool.Add(new KeyValuePair<MolAtom, Vector3>(a, R.root.InverseTransformPoint(a.r.transform.position)));
                    // Stored in the same order as pool, so origin[i] is the drawn size of pool[i].
                    origin.Add(a.r.transform.lossyScale.x / step);
                }

            R.fly.Clear();
            foreach (var m in R.pr)
                foreach (var a in m.atoms)
                {
                    var toL = R.root.InverseTransformPoint(a.r.transform.position);
                    var toS = a.r.transform.lossyScale.x / step;   // its real drawn size, world-scale agnostic
                    int pick = -1; float best = 1e9f;
                    for (int i = 0; i < pool.Count; i++)
                    {
                        // Matching is by element only, and an atom already claimed is skipped, so
                        // two product atoms never start from the same reactant atom.
                        if (used.Contains(i) || pool[i].Key.e != a.e) continue;
                        float d = (pool[i].Value - toL).sqrMagnitude;
                        if (d < best) { best = d; pick = i; }
                    }
                    // With no same-element atom left, pick stays -1 and the atom enters 3 units
                    // above its target at a 0.02 speck, in its own colour.
                    if (pick >= 0) used.Add(pick);
                    var from   = pick >= 0 ? pool[pick].Value : toL + new Vector3(0, 3, 0);
                    var s0     = pick >= 0 ? origin[pick] : 0.02f;               // where it came from, for growing
                    var c0     = pick >= 0 ? pool[pick].Key.c : a.c;             // ...and its colour

                    // Drawn as loose atom + its label, the same parts a molecule is made
                    // of in the rest of the lab.
                    var part = AtomL(R.root, a.e, toS * 0.5f, out var lab);
                    var fly  = new Fly { r = part, l = lab, from = from, to = toL, s0 = s0, s1 = toS, c0 = c0, c1 = a.c };
                    part.transform.localPosition = from;
                    part.transform.localScale    = Vector3.one * fly.s0;
                    Tint(part, c0, c0 * 0.05f);
                    // Kept hidden until the bonds snap, so only the reactant molecules show during
                    // the hold.
                    part.gameObject.SetActive(false);
                    if (lab) lab.gameObject.SetActive(false);
                    R.fly.Add(fly);
                }

            // Clearing broke lets the snap step run once more for this play.
            R.t = 0f; R.done = false;  R.broke = false;
            return true;
        }

        // World position in the view's own space.
        Vector3 VL(Transform t) => _view.InverseTransformPoint(t.position);

        void ReactorUpdate(Reactor R, float dt)
        {
            // With no reaction assigned the reactor does nothing at all, not even the idle spin.
            if (R.rx == null) return;
            if (!R.Running)
            {
                foreach (var m in R.re) Idle(m, dt);
                foreach (var m in R.pr) Idle(m, dt);
                return;
            }

            R.t += dt;
            float tt = R.t;

            // 1) Hold: the reactants shake harder and harder where they sit.
            if (tt < 0.8f)
            {
                foreach (var m in R.re)
                    m.g.localPosition = m.home + RndV(-1f, 1f) * (0.05f * tt / 0.8f);
                return;
            }

            // 2) Bonds snap: the reactant molecules come apart at their own places,
            //    revealing the atoms that then travel to make the products. Only one
            //    set of atoms is drawn at a time, which is what reads as "it changed".
            if (!R.broke)
            {
                // Set first so the bursts and visibility swap happen on one frame only, not on
                // every frame of the flight.
                R.broke = true;
                foreach (var m in R.re)
                {
                    Burst(VL(m.g), Hex("ffd43b"), 8, 1.2f, 0.12f, 0.4f);
                    m.g.gameObject.SetActive(false);
                }
                foreach (var f in R.fly)
                {
                    f.r.gameObject.SetActive(true);
                    if (f.l) f.l.gameObject.SetActive(true);
                }
            }

            // 3) Each atom arcs to its own product position, tinting from the
            //    reactant's colour into the product's on the way.
            if (tt < 2.6f)
            {
                // k reaches 1 once 1.6 seconds have passed after the hold; if that is under 1.8 s
                // the atoms wait at their targets until 2.6 s.
                float k = Smooth(Mathf.Clamp01((tt - 0.8f) / 1.6f));
                foreach (var f in R.fly)
                {
                    var mid                             = Vector3.Lerp(f.from, f.to, 0.5f) + new Vector3(0, 1.1f, 0);
                    // Quadratic Bezier through a control point 1.1 above the midpoint; at k = 0.5
                    // the atom is 0.55 above the straight line.
                    f.r.transform.localPosition         = f.from * ((1 - k) * (1 - k)) + mid * (2 * k * (1 - k)) + f.to * (k * k);
                    var c                               = Color.Lerp(f.c0, f.c1, k);
                    Tint(f.r, c, c * 0.05f);
                    f.r.transform.localScale = Vector3.one * Mathf.Lerp(f.s0, f.s1, k);
                }
                return;
            }

            // 4) The new bonds click in, the products slide down and join the mix.
            foreach (var f in R.fly)
            {
                if (f.l) Zap(f.l.gameObject);
                if (f.r) Zap(f.r.gameObject);
            }
            // Cleared after the flying parts are destroyed so a later reset or play sees no stale
            // entries.
            R.fly.Clear();
            // Spaces are turned into commas before parsing, so both separators in ppt are read
            // alike.
            var made                                 = ParseSp(R.rx.ppt.Replace(' ', ','));
            foreach (var m in R.pr)
            {
                m.g.gameObject.SetActive(true);
                Burst(VL(m.g), Hex("8ce99a"), 10, 1.4f, 0.12f, 0.5f);
                foreach (var a in made)
                    if (a.Key == m.sp) { m.fall = true; m.fy = -1.9f; }
            }
            // Only reached after 2.6 s; done stops Running so the next frames go to the idle
            // branch.
            R.done = true;
            R.onDone?.Invoke();
        }

        void Idle(Mol m, float dt)
        {
            // Hidden molecules, such as reactants after the snap, neither fall nor spin.
            if (!m.g || !m.g.gameObject.activeSelf) return;
            if (m.fall)
            {
                var p = m.g.localPosition;
                // Moves a fraction of the remaining distance each frame (1.5 per second, capped at
                // all of it), so it slows as it nears fy and never overshoots.
                p.y += (m.fy - p.y) * Mathf.Min(1f, dt * 1.5f);
                m.g.localPosition = p;
                return;
            }
            // Spins about the world up axis, so the spin stays vertical however the molecule is
            // tilted.
            m.g.Rotate(0, dt * spinSpeed * Mathf.Rad2Deg, 0, Space.World);
        }
    }
}
