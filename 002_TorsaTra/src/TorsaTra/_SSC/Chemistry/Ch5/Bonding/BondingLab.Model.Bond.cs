/*
 * Simulates two parts of a bonding lab: a beaker where a substance lump falls into water, breaks
 * into parts and can light a bulb, and a covalent exercise where two atoms share electron pairs
 * until both shells are full. Each Beaker holds its own lumps, parts, water level and glow.
 * BeakerLoad or BeakerSpoon builds lumps, BeakerDrop starts them falling, and BeakerUpdate
 * advances them every frame. Lump phases run 0 waiting, 1 falling, 2 resting and dissolving, 3
 * finished; BeakerUpdate leaves phase 4, the dry solid, alone. For the covalent part, LoadCov
 * builds the atoms, CovShare sets the pair count and arms _cvEvalT, CovEval judges the shells, and
 * CovSetView switches to the ball-and-stick model.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch5.Bonding
{
    public partial class BondingLab
    {
        // ---------------------------------------------------------- beaker model
        private void SetBulb(Beaker B, float v)
        {
            // glowV keeps the brightness so BeakerUpdate can ease from it next frame. The glow
            // sphere scales from 1.2 at v = 0 to 2.8 at v = 1.
            B.glowV = v;
            Tint(B.bulb, Hex("fff9db", 0.45f + 0.4f * v), Hex("ffd43b", 1f) * (v * 2.6f));
            TintColor(B.bulbGlow, new Color(1f, 0.83f, 0.23f, v * 0.9f * glowStrength));
            B.bulbGlow.transform.localScale = Vector3.one * (1.2f + 1.6f * v);
        }
        private void BeakerClear(Beaker B)
        {
            // Unity's bool test on m skips parts whose objects are already destroyed. Both lists
            // are emptied afterwards, so the beaker holds no stale references.
            foreach (var b in B.parts)
            {
                if (b.m)
                {
                    Zap(b.m.gameObject);
                }
            }
            foreach (var l in B.lumps)
            {
                if (l.L)
                {
                    Zap(l.L.gameObject);
                }
            }
            B.parts.Clear();
            B.lumps.Clear();
        }
        /// <summary>
        /// An ionic kind builds an n×n×n checkerboard of cations and anions. A non-ionic kind
        /// always builds a 2×2×2 block of three-ball molecules and ignores n. Every piece is stored
        /// as a BPart that points back to its lump, which is how the dissolve step picks parts
        /// belonging to one lump. floatY is the resting height: 2.48 for floating kinds, 0.36 (the
        /// floor) for all others.
        /// </summary>
        private BLump MkLump(Beaker B, Kind kind, int n, float y0, int phase)
        {
            Transform L = Node("Lump", B.g, false).transform;
            var lp = new BLump { L = L, kind = kind, phase = phase, floatY = kind.flt ? 2.48f : 0.36f };
            B.lumps.Add(lp);
            if (kind.ionic)
            {
                int n3 = n;
                // c centres the grid on the lump. For n = 3, c = 1, so the offsets are -1, 0 and
                // 1, times 0.21.
                float c = (n3 - 1) / 2f;
                for (int x = 0; x < n3; x++)
                {
                    for (int y = 0; y < n3; y++)
                    {
                        for (int z = 0; z < n3; z++)
                        {
                            // Even coordinate sums become cations. For n = 3 this gives 14 cations
                            // and 13 anions; for n = 2 it gives 4 of each.
                            bool cat = (x + y + z) % 2 == 0;
                            Transform w = Node(cat ? "Cation" : "Anion", L, false).transform;
                            w.localPosition = new Vector3((x - c) * 0.21f, (y - c) * 0.21f, (z - c) * 0.21f);
                            Color col = cat ? kind.cat : kind.an;
                            Ball(w, "Ion", cat ? 0.075f : 0.105f, () => Lit("ion_" + Key(col), col, 0.6f, 0.1f, col * 0.08f), false);
                            B.parts.Add(new BPart { m = w, ion = cat ? 1 : -1, lp = lp });
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        for (int k = 0; k < 2; k++)
                        {
                            Transform M = Node("Molecule", L, false).transform;
                            Color col = kind.col;
                            for (int q = 0; q < 3; q++)
                            {
                                MeshRenderer p = Ball(M, "Part", 0.075f, () => Lit("mol_" + Key(col), col, 0.5f, 0.05f, col * 0.05f), false);
                                // q × 2.09 rad is about 120°, so the three balls sit evenly on a
                                // circle of radius 0.08.
                                p.transform.localPosition = new Vector3(Mathf.Cos(q * 2.09f) * 0.08f, Mathf.Sin(q * 2.09f) * 0.08f, 0f);
                            }
                            // Molecule centres sit at ±0.135 on each axis.
                            M.localPosition = new Vector3((i - 0.5f) * 0.27f, (j - 0.5f) * 0.27f, (k - 0.5f) * 0.27f);
                            M.localRotation = Quaternion.Euler(Rnd(0f, 170f), Rnd(0f, 170f), 0f);
                            B.parts.Add(new BPart { m = M, ion = 0, lp = lp });
                        }
                    }
                }
            }
            // The horizontal placement is random within ±0.3. BeakerLoad recentres x and z
            // afterwards, but BeakerSpoon keeps the random offset.
            L.localPosition = new Vector3(Rnd(-0.3f, 0.3f), y0, Rnd(-0.3f, 0.3f));
            return lp;
        }
        /// <summary>
        /// Resets the beaker to full water, power off and bulb dark, hiding the water and the
        /// wmRoot objects for a dry solid. An empty request or a null kind stops after the reset. A
        /// solid or pre-dissolved lump is placed on the floor at 0.36; any other lump waits at 4.2
        /// in phase 0 until BeakerDrop.
        /// </summary>
        private void BeakerLoad(Beaker B, Kind kind, bool solid = false, bool empty = false, bool dissolved = false)
        {
            BeakerClear(B);
            B.kind = kind;
            B.on = false;
            BeakerLevel(B, 1f);
            B.wet = !solid;
            B.water.gameObject.SetActive(B.wet);
            B.wmRoot.gameObject.SetActive(B.wet);
            TintColor(B.water, WaterBase);
            SetBulb(B, 0f);
            if (empty || kind == null)
            {
                return;
            }
            // Phase 4 is used for a solid. BeakerDrop and BeakerUpdate only act on phases 0 to 2,
            // so a solid lump never falls or dissolves.
            BLump lp = MkLump(B, kind, 3, (solid || dissolved) ? 0.36f : 4.2f, solid ? 4 : 0);
            lp.L.localPosition = new Vector3(0f, lp.L.localPosition.y, 0f);
            // The pre-dissolved state frees every part at once at InBeaker(1f) positions and marks
            // the lump finished, so no dissolve animation plays.
            if (dissolved)
            {
                foreach (var part in B.parts)
                {
                    FreePart(B, part, true);
                }
                lp.phase = 3;
            }
        }
        /// <summary>
        /// Adds a smaller lump (n = 2) on top of whatever is already in the beaker, without
        /// clearing it. The lump starts in phase 1, so it falls on the next update with no
        /// BeakerDrop call. B.kind takes the new kind, which drives the water tint.
        /// </summary>
        private void BeakerSpoon(Beaker B, Kind kind)
        {
            B.kind = kind;
            MkLump(B, kind, 2, 4.2f, 1);
        }
        /// <summary>
        /// Only lumps still waiting in phase 0 are released; lumps already falling, resting or
        /// solid are left as they are.
        /// </summary>
        private static void BeakerDrop(Beaker B)
        {
            foreach (var l in B.lumps)
            {
                if (l.phase == 0)
                {
                    l.phase = 1;
                }
            }
        }
        private static void BeakerLevel(Beaker B, float f)
        {
            B.level = f;
            // The height is floored at 0.02 so the water mesh never collapses to zero scale. The
            // centre stays at half height above a 0.09 base; for example f = 0.5 gives height
            // 1.225 and centre y 0.7025.
            B.water.transform.localScale = new Vector3(3.3f, 2.45f * Mathf.Max(0.02f, f), 3.3f);
            B.water.transform.localPosition = new Vector3(0f, 0.09f + 2.45f * f / 2f, 0f);
        }
        /// <summary>
        /// Detaches a part from its lump and reparents it to the beaker, keeping its world
        /// position; the instant mode jumps it to InBeaker(1f) instead. It starts with a random
        /// velocity, mostly upward. Charged parts get three water molecules, each an O with two H.
        /// </summary>
        private void FreePart(Beaker B, BPart p, bool instant)
        {
            Vector3 wp = p.m.position;
            p.m.SetParent(B.g, true);
            p.m.localRotation = Quaternion.identity;
            p.m.localScale = Vector3.one;
            p.m.localPosition = instant ? InBeaker(1f) : B.g.InverseTransformPoint(wp);
            p.free = true;
            // The y range of -0.2 to 1 makes most freed parts rise at first.
            p.v = new Vector3(Rnd(-1f, 1f), Rnd(-0.2f, 1f), Rnd(-1f, 1f)) * 0.5f;
            if (p.ion == 0)
            {
                return;
            }
            Vector3[] dirs = { new Vector3(1f, 0f, 0f), new Vector3(-0.5f, 0.85f, 0f), new Vector3(-0.5f, -0.4f, 0.8f) };
            bool cat = p.ion > 0;
            foreach (var d in dirs)
            {
                Transform h = Node("Hydration", p.m, false).transform;
                // Hydration water sits 0.2 from a cation and 0.26 from an anion.
                h.localPosition = d.normalized * (cat ? 0.2f : 0.26f);
                // The up axis is d for a cation and -d for an anion. The H balls sit at local +y,
                // so they point away from cations and toward anions, with the O toward the cation.
                h.localRotation = Quaternion.LookRotation(Vector3.forward, cat ? d : -d);
                Ball(h, "O", 0.04f, () => Lit("mini_o", Hex("ff4d6d", 1f), 0.6f, 0.05f, Color.black), false);
                for (int side = -1; side <= 1; side += 2)
                {
                    MeshRenderer hh = Ball(h, "H", 0.028f, () => Lit("mini_h", Hex("f1f3f5", 1f), 0.6f, 0.05f, Color.black), false);
                    hh.transform.localPosition = new Vector3(side * 0.045f, 0.06f, 0f);
                }
            }
        }
        /// <summary>
        /// Counts freed parts; the water tint uses this as the dissolved fraction.
        /// </summary>
        private static int BeakerFree(Beaker B)
        {
            int n = 0;
            foreach (var p in B.parts)
            {
                if (p.free)
                {
                    n++;
                }
            }
            return n;
        }
        private static int BeakerIons(Beaker B)
        {
            // A dry beaker has no ions in solution, so neither the bulb nor the current markers
            // can respond.
            if (!B.wet)
            {
                return 0;
            }
            int n = 0;
            foreach (var p in B.parts)
            {
                // Only charged, freed and active parts count; neutral molecules never carry
                // current.
                if (p.free && p.ion != 0 && p.m.gameObject.activeSelf)
                {
                    n++;
                }
            }
            return n;
        }
        private static bool BeakerDissolvedAll(Beaker B)
        {
            // An empty beaker reports false, so having no lump is not treated as fully dissolved.
            if (B.parts.Count == 0)
            {
                return false;
            }
            foreach (var p in B.parts)
            {
                if (!p.free)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Walks along a polyline by arc length, with u from 0 to 1. Example: points (0,0,0),
        /// (1,0,0), (1,2,0) have a total length of 3. For u = 0.5, d = 1.5; the first segment takes
        /// 1, leaving 0.5 of the second, which gives (1,0.5,0). A u past the end returns the last
        /// point.
        /// </summary>
        private static Vector3 PathAt(Vector3[] P, float u)
        {
            float total = 0f;
            for (int i = 1; i < P.Length; i++)
            {
                total += (P[i] - P[i - 1]).magnitude;
            }
            float d = u * total;
            for (int i = 1; i < P.Length; i++)
            {
                float s = (P[i] - P[i - 1]).magnitude;
                if (d <= s)
                {
                    return Vector3.Lerp(P[i - 1], P[i], d / s);
                }
                d -= s;
            }
            return P[P.Length - 1];
        }
        private void BeakerUpdate(Beaker B, float dt, float t)
        {
            // A zero or negative dt (for example while paused) freezes the whole beaker, including
            // its timers.
            if (dt <= 0f)
            {
                return;
            }
            // This is the water surface minus a 0.15 margin; level 1 gives 2.35.
            float hSurf = 0.05f + 2.45f * B.level - 0.15f;
            // The wm objects drift by a small random walk. They are clamped to radius 1.45 and
            // kept between the floor and the surface, and hidden once the level drops to 0.08 or
            // below. Max(0.26, hSurf) keeps the clamp range valid even when the water is very low.
            foreach (Transform wr in B.wm)
            {
                Vector3 p = wr.localPosition + RndV(-1f, 1f) * (dt * 0.6f);
                Vector2 h = new Vector2(p.x, p.z);
                float r = h.magnitude;
                if (r > 1.45f)
                {
                    p.x *= 1.45f / r;
                    p.z *= 1.45f / r;
                }
                p.y = Mathf.Clamp(p.y, 0.25f, Mathf.Max(0.26f, hSurf));
                wr.localPosition = p;
                wr.Rotate(dt * 40f, dt * 30f, 0f, Space.Self);
                wr.gameObject.SetActive(B.level > 0.08f);
            }
            foreach (var lp in B.lumps)
            {
                Transform L = lp.L;
                Kind k = lp.kind;
                // A falling lump drops at 3.2 units per second. A floating kind stops at floatY
                // only when there is water; anything else lands on the floor. Both cases enter
                // phase 2 and wait 0.6 s before dissolving starts.
                if (lp.phase == 1)
                {
                    Vector3 q = L.localPosition;
                    q.y -= dt * 3.2f;
                    if (k.flt && B.wet && q.y <= lp.floatY)
                    {
                        q.y = lp.floatY;
                        lp.phase = 2;
                        lp.tNext = t + 0.6f;
                    }
                    else if (q.y <= 0.36f)
                    {
                        q.y = 0.36f;
                        lp.phase = 2;
                        lp.tNext = t + 0.6f;
                    }
                    L.localPosition = q;
                }
                // Converting 0.2 rad/s to degrees per second gives a slow, steady spin to every
                // lump.
                L.Rotate(0f, dt * 0.2f * Mathf.Rad2Deg, 0f, Space.Self);
                if (k.flt && lp.phase == 2)
                {
                    L.localPosition = new Vector3(L.localPosition.x, lp.floatY + 0.03f * Mathf.Sin(t * 2f), L.localPosition.z);
                }
                // Dissolving requires a dissolvable kind and water. Every 0.1 s it frees the bound
                // part of this lump farthest from the lump centre, so the lump wears away from the
                // outside in. The ±0.05 jitter breaks ties between parts at equal distance at
                // random. When no bound part is left, the lump moves to phase 3.
                if (lp.phase == 2 && k.dis && B.wet && t > lp.tNext)
                {
                    BPart best = null;
                    float bd = -1f;
                    foreach (var p in B.parts)
                    {
                        if (!p.free && p.lp == lp)
                        {
                            float d = p.m.localPosition.magnitude + Rnd(-0.05f, 0.05f);
                            if (d > bd)
                            {
                                bd = d;
                                best = p;
                            }
                        }
                    }
                    if (best != null)
                    {
                        FreePart(B, best, false);
                        lp.tNext = t + 0.1f;
                    }
                    else
                    {
                        lp.phase = 3;
                    }
                }
            }
            // Ions migrate only while the power is on and at least one free ion exists.
            bool dispersing = B.on && BeakerIons(B) > 0;
            foreach (var p in B.parts)
            {
                if (!p.free)
                {
                    continue;
                }
                // Each free part gets random acceleration and exponential damping; after one
                // second the velocity has fallen to about 0.30 of its value.
                p.v += RndV(-1f, 1f) * (dt * 2.2f);
                p.v *= Mathf.Exp(-dt * 1.2f);
                if (dispersing && p.ion != 0)
                {
                    // The push is opposite to the charge: cations (ion 1) drift toward -x and
                    // anions toward +x.
                    p.v.x += -p.ion * dt * 1.6f;
                }
                Vector3 q = p.m.localPosition + p.v * dt;
                Vector2 h = new Vector2(q.x, q.z);
                float r = h.magnitude;
                float maxr = 1.42f;
                // Hitting the wall at radius 1.42 pulls the part back inside and reverses its
                // horizontal velocity at half speed.
                if (r > maxr)
                {
                    q.x *= maxr / r;
                    q.z *= maxr / r;
                    p.v.x *= -0.5f;
                    p.v.z *= -0.5f;
                }
                // The floor and the surface both reflect the vertical velocity, keeping parts
                // inside the water.
                if (q.y < 0.25f)
                {
                    q.y = 0.25f;
                    p.v.y = Mathf.Abs(p.v.y);
                }
                float ysurf = Mathf.Max(0.26f, hSurf);
                if (q.y > ysurf)
                {
                    q.y = ysurf;
                    p.v.y = -Mathf.Abs(p.v.y);
                }
                // Once a migrating ion passes |x| = 0.9 on its own side, it is pinned there:
                // cations at -0.9, anions at +0.9. It then stops moving horizontally, which
                // collects the ions at the two sides.
                if (dispersing && p.ion != 0 && Mathf.Abs(q.x) > 0.9f && Mathf.Sign(q.x) == -p.ion)
                {
                    q.x = -p.ion * 0.9f;
                    p.v.x = 0f;
                }
                p.m.localPosition = q;
                p.m.Rotate(0f, dt * Mathf.Rad2Deg, 0f, Space.Self);
            }
            if (B.kind != null && B.kind.tinted)
            {
                // The tint follows the freed fraction. For example, f = 0.5 gives a colour halfway
                // to the kind's tint with alpha 0.41.
                float f = B.parts.Count > 0 ? (float)BeakerFree(B) / B.parts.Count : 0f;
                Color c = Color.Lerp(WaterBase, B.kind.tint, f);
                c.a = 0.16f + 0.3f * f;
                TintColor(B.water, c);
            }
            // Glow target is 0.15 plus ions/40, capped at 1; 10 ions give 0.4, and 34 or more give
            // full brightness. The easing factor Min(1, 3·dt) moves about 5% of the way per frame
            // at 60 fps.
            float target = dispersing ? Mathf.Min(1f, 0.15f + BeakerIons(B) / 40f) : 0f;
            SetBulb(B, B.glowV + (target - B.glowV) * Mathf.Min(1f, dt * 3f));
            // Dots show only with the power on and the electrode object active. The first six
            // follow path B.lp and the rest follow B.rp. Their positions du advance only while
            // dispersing, faster as the bulb brightens, and wrap modulo 1 so PathAt always gets a
            // value in [0,1).
            for (int i = 0; i < B.dots.Count; i++)
            {
                var dot = B.dots[i];
                dot.root.gameObject.SetActive(B.on && B.el.gameObject.activeSelf);
                if (dispersing)
                {
                    B.du[i] = (B.du[i] + dt * (0.08f + 0.25f * B.glowV)) % 1f;
                }
                dot.root.localPosition = PathAt(i < 6 ? B.lp : B.rp, B.du[i]);
            }
        }

        // ------------------------------------------------------ covalent bonding
        private void ClearCovRefs()
        {
            // Drops the covalent atoms, pills and button references. CovUI and LoadCov check
            // _cvPills for null, so those calls skip the pills afterwards.
            _cvA = _cvB = null;
            _cvPills = null;
            _cvP1 = _cvP2 = _cvP3 = _cvSep = _cvViewBtn = null;
            _cvRows.Clear();
        }
        /// <summary>
        /// The covalent molecule currently selected by _cvI.
        /// </summary>
        private CovMol CMC { get { return CM[_cvI]; } }
        /// <summary>
        /// Outer-shell electron count: H 1, N 5, O 6, and 7 for any other symbol.
        /// </summary>
        private static int Val(string e)
        {
            switch (e)
            {
                case "H":
                    return 1;
                case "N":
                    return 5;
                case "O":
                    return 6;
                default:
                    return 7;
            }
        }
        /// <summary>
        /// Inner-shell electron counts per shell: none for H, two shells (2 and 8) for Cl, and one
        /// shell of 2 for every other symbol.
        /// </summary>
        private static int[] Inner(string e)
        {
            switch (e)
            {
                case "H":
                    return new int[0];
                case "Cl":
                    return new int[] { 2, 8 };
                default:
                    return new int[] { 2 };
            }
        }
        private static float RingR(string e)
        {
            return e == "H" ? 0.8f : 1.2f;
        }
        /// <summary>
        /// H is full at exactly 2 and every other element at exactly 8, so a count above 8 is
        /// reported as not full.
        /// </summary>
        private static bool FullCount(string e, int c)
        {
            return e == "H" ? c == 2 : c == 8;
        }
        /// <summary>
        /// The Shells group holds the electron-shell diagram and the Molecule group holds the
        /// ball-and-stick model. CovSetView keeps only one of them active.
        /// </summary>
        private void BuildCovStage()
        {
            _cvRoot = Node("Covalent Model", _view, true).transform;
            _cvGrp = Node("Shells", _cvRoot, false).transform;
            _cvBall = Node("Molecule", _cvRoot, false).transform;
            _result3D = ResultLabel(_cvRoot, 2.6f, 8f);
        }
        /// <summary>
        /// The valence electrons are parented to _cvGrp, not to the atom, so CovLayout can place
        /// them anywhere between the two atoms. E and et are parallel lists: et[i] is the target
        /// position for electron E[i].
        /// </summary>
        private CAtom MkCAtom(string e, Color col)
        {
            var X = new CAtom { e = e, col = col };
            X.g = Node("Atom " + e, _cvGrp, false).transform;
            MeshRenderer nucleus = Ball(X.g, "Nucleus", e == "H" ? 0.17f : 0.24f, () => ElMat(e), false);
            bool small = e == "H";
            TextMeshPro sym = Label(X.g, e, small ? Hex("1d1a2b", 1f) : Color.white, e == "H" ? 3f : 3.4f, "Symbol", false);
            sym.fontStyle = FontStyles.Bold;
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(sym, nucleus.transform));
            int[] innerList = Inner(e);
            for (int ii = 0; ii < innerList.Length; ii++)
            {
                // Inner shells sit at radii 0.42, 0.68 and so on.
                float rr = 0.42f + ii * 0.26f;
                Ring(X.g, "Inner Shell", rr, 0.01f, Hex("5c6b8a", 0.35f), false).transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                for (int j = 0; j < innerList[ii]; j++)
                {
                    // The electrons are spaced evenly around the ring, and each shell is rotated
                    // by ii radians so the shells do not line up.
                    float u = j / (float)innerList[ii] * Mathf.PI * 2f + ii;
                    Ball3 inner = Electron(X.g, "Inner Electron", 0.05f, CInner, false);
                    ColorBall(inner, CInner, 0.35f);
                    inner.root.localPosition = new Vector3(rr * Mathf.Cos(u), rr * Mathf.Sin(u), 0f);
                }
            }
            Ring(X.g, "Outer Shell", RingR(e), 0.022f, new Color(col.r, col.g, col.b, 0.65f), false).transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            int val = Val(e);
            for (int i = 0; i < val; i++)
            {
                Ball3 o = Electron(_cvGrp, "Electron", 0.1f, col, false);
                ColorBall(o, col, 0.9f);
                X.E.Add(o);
                X.et.Add(Vector3.zero);
            }
            return X;
        }
        /// <summary>
        /// Forgets every solved molecule, refreshes the table to question marks and returns to the
        /// first molecule.
        /// </summary>
        private void ResetCov()
        {
            _cvFound.Clear();
            CovTable();
            LoadCov(0);
        }
        /// <summary>
        /// The index is clamped into CM. Both atoms are rebuilt before CovLayout, which writes into
        /// their et lists. Pair count 0 and _cvEvalT = -1 mean nothing is shared and no evaluation
        /// is pending.
        /// </summary>
        private void LoadCov(int i)
        {
            _cvI = Mathf.Clamp(i, 0, CM.Length - 1);
            var m = CMC;
            ClearChildren(_cvGrp);
            _cvA = MkCAtom(m.a, CPink);
            _cvB = MkCAtom(m.b, CPos);
            _cvK = 0;
            _cvOk = false;
            _cvSeen = false;
            _cvEvalT = -1f;
            CovLayout(true);
            CovSetView(false);
            if (_cvPills != null)
            {
                for (int pi = 0; pi < _cvPills.Count; pi++)
                {
                    SetPillOn(_cvPills[pi], pi == _cvI);
                }
            }
            SetTitle(BondingContent.Sub(m.f), Color.white);
            ResultTo3D("", 0);
            HideResult();
            SetText(_cvQ, "<b>নিজে চেষ্টা করুন:</b> " + BondingContent.Sub(m.f) + ": দুটি পরমাণু কয় জোড়া ইলেকট্রন ভাগ করলে দুজনেরই " + (m.a == "H" && m.b == "H" ? "২টি (দ্বিত্ব)" : "অষ্টক (H হলে ২)") + " পূর্ণ হবে? নিচের বোতামে চেষ্টা করুন।");
            Note(_cvMsg, m.a + "-এর বাইরে " + BondingContent.Bn(Val(m.a)) + "টি, " + m.b + "-এর বাইরে " + BondingContent.Bn(Val(m.b)) + "টি ইলেকট্রন। ভাগ করার আগে কেউই পূর্ণ নয়।", 0);
            ShowTip("আলাদা অবস্থায়: কারো অষ্টক পূর্ণ নয়");
            CovUI();
        }
        /// <summary>
        /// Refreshes the pill labels and the guide step. Step 0 lasts until the sharing is correct,
        /// with the pointer hidden while an evaluation is pending (_cvEvalT &gt; 0). Step 1 lasts
        /// until the molecule view has been seen. Step 2 points at the next molecule's pill,
        /// wrapping to the first.
        /// </summary>
        private void CovUI()
        {
            ShowActions(_cvP1, _cvP2, _cvP3, _cvSep, _cvViewBtn);
            SetPillText(_cvViewBtn, _cvView ? "শক্তিস্তর দেখুন" : "অণুর মডেল");
            SetPillDisabled(_cvViewBtn, !_cvOk);
            SetPillText(_cvP1, _cvK == 1 ? "১ জোড়া (এখন)" : "১ জোড়া");
            SetPillText(_cvP2, _cvK == 2 ? "২ জোড়া (এখন)" : "২ জোড়া");
            SetPillText(_cvP3, _cvK == 3 ? "৩ জোড়া (এখন)" : "৩ জোড়া");
            string[] steps = { "১, ২ বা ৩ জোড়া চাপুন, যতক্ষণ না দুজনেই পূর্ণ হয়", "\"অণুর মডেল\" চাপুন", "বাম দিক থেকে পরের অণু বাছুন" };
            if (!_cvOk)
            {
                Guide(steps, 0);
                if (_cvEvalT > 0f)
                {
                    PointAll(null, null);
                }
                else
                {
                    Point(_cvP1, _cvP2, _cvP3);
                }
            }
            else if (!_cvSeen)
            {
                Guide(steps, 1);
                Point(_cvViewBtn);
            }
            else
            {
                Guide(steps, 2);
                PointPanel(_cvPills != null && _cvPills.Count > 0 ? (RectTransform)_cvPills[(_cvI + 1) % _cvPills.Count].button.transform : null);
            }
            UpdateBadge();
        }
        /// <summary>
        /// With nothing shared, the atoms stand ra + rb + 1.1 apart, with electrons evenly around
        /// each ring; A's run counterclockwise from the top and B's clockwise. When sharing, the
        /// centre distance d = ra + rb - 0.95 makes the rings overlap. The shared pairs are stacked
        /// at 0.34 spacing on the line through the rings' intersection points, and the rest are
        /// placed by CovSide.
        /// </summary>
        private void CovLayout(bool instant)
        {
            var m = CMC;
            float ra = RingR(m.a);
            float rb = RingR(m.b);
            int va = Val(m.a);
            int vb = Val(m.b);
            if (_cvK == 0)
            {
                float gap = ra + rb + 1.1f;
                _cvA.tgt = new Vector3(-gap / 2f, 0f, 0f);
                _cvB.tgt = new Vector3(gap / 2f, 0f, 0f);
                for (int i = 0; i < va; i++)
                {
                    float a = Mathf.PI / 2f + i * 2f * Mathf.PI / va;
                    _cvA.et[i] = _cvA.tgt + new Vector3(ra * Mathf.Cos(a), ra * Mathf.Sin(a), 0f);
                }
                for (int i = 0; i < vb; i++)
                {
                    float a = Mathf.PI / 2f - i * 2f * Mathf.PI / vb;
                    _cvB.et[i] = _cvB.tgt + new Vector3(rb * Mathf.Cos(a), rb * Mathf.Sin(a), 0f);
                }
            }
            else
            {
                float d = ra + rb - 0.95f;
                _cvA.tgt = new Vector3(-d / 2f, 0f, 0f);
                _cvB.tgt = new Vector3(d / 2f, 0f, 0f);
                // xm is the distance from A's centre to where the two circles intersect. For
                // Cl–Cl, d = 1.45 and xm = 0.725, so xmid = 0, the midpoint; for equal radii it is
                // always the midpoint.
                float xm = (d * d + ra * ra - rb * rb) / (2f * d);
                float xmid = (-d / 2f) + xm;
                for (int i = 0; i < _cvK; i++)
                {
                    float y = (i - (_cvK - 1) / 2f) * 0.34f;
                    // Each atom's first _cvK electrons are the shared ones, with A's half 0.09
                    // left of the line and B's half 0.09 right.
                    _cvA.et[i] = new Vector3(xmid - 0.09f, y, 0f);
                    _cvB.et[i] = new Vector3(xmid + 0.09f, y, 0f);
                }
                CovSide(_cvA, _cvK, ra, va - _cvK, false);
                CovSide(_cvB, _cvK, rb, vb - _cvK, true);
            }
            // Only the instant mode moves objects here; otherwise only the targets change.
            if (instant)
            {
                foreach (var X in new CAtom[] { _cvA, _cvB })
                {
                    X.g.localPosition = X.tgt;
                    for (int s = 0; s < X.E.Count; s++)
                    {
                        X.E[s].root.localPosition = X.et[s];
                    }
                }
            }
            // Count labels describe the previous evaluation, so they are removed whenever the
            // layout changes.
            foreach (var X in new CAtom[] { _cvA, _cvB })
            {
                if (X.cnt)
                {
                    Zap(X.cnt.gameObject);
                    X.cnt = null;
                }
            }
        }
        /// <summary>
        /// Places n lone electrons in pairs on the far side of the ring. The row centres spread
        /// evenly from 110° to 250°, a single row sits at 180°, and partners are offset by ±9°.
        /// mirror turns each angle d into 180 − d for the right-hand atom. Example: n = 6 gives
        /// three rows at 110°, 180° and 250°; n = 5 leaves the last row with one electron. start
        /// skips past the shared electrons.
        /// </summary>
        private static void CovSide(CAtom X, int start, float r, int n, bool mirror)
        {
            if (n <= 0)
            {
                return;
            }
            int m = Mathf.CeilToInt(n / 2f);
            int c = 0;
            for (int row = 0; row < m; row++)
            {
                float mid = m == 1 ? 180f : 110f + row * (250f - 110f) / (m - 1);
                int take = Mathf.Min(2, n - c);
                for (int cell = 0; cell < take; cell++)
                {
                    float dd = take == 2 ? (cell > 0 ? 9f : -9f) : 0f;
                    float d = mid + dd;
                    if (mirror)
                    {
                        d = 180f - d;
                    }
                    float a = d * Mathf.Deg2Rad;
                    X.et[start + c] = X.tgt + new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), 0f);
                    c++;
                }
            }
        }
        /// <summary>
        /// Rejects more pairs than the atom with fewer outer electrons has, so H can share at most
        /// one pair. Otherwise it sets the pair count, returns to the shell view and sets _cvEvalT
        /// to 0.9, which CovUI treats as an evaluation pending.
        /// </summary>
        private void CovShare(int n)
        {
            var m = CMC;
            int va = Val(m.a);
            int vb = Val(m.b);
            if (n > Mathf.Min(va, vb))
            {
                string who = va < vb ? m.a : m.b;
                Note(_cvMsg, who + "-এর বাইরে মাত্র " + BondingContent.Bn(Mathf.Min(va, vb)) + "টি ইলেকট্রন, " + BondingContent.Bn(n) + " জোড়া বানাতে পারবে না!", 2);
                return;
            }
            _cvK = n;
            _cvOk = false;
            CovLayout(false);
            CovSetView(false);
            _cvEvalT = 0.9f;
            CovUI();
        }
        /// <summary>
        /// Returns to no sharing and cancels any pending evaluation by setting _cvEvalT to -1.
        /// </summary>
        private void CovSeparate()
        {
            _cvK = 0;
            _cvOk = false;
            _cvEvalT = -1f;
            CovLayout(false);
            CovSetView(false);
            ShowTip("আলাদা অবস্থায়: কারো অষ্টক পূর্ণ নয়");
            CovUI();
        }
        private void CovEval()
        {
            var m = CMC;
            // Each shared pair counts for both atoms, so an atom's total is its own outer
            // electrons plus the pair count. For N–N with 3 pairs, 5 + 3 = 8, so both are full;
            // for O–O, 1 pair gives 7 and 3 pairs give 9.
            int fa = Val(m.a) + _cvK;
            int fb = Val(m.b) + _cvK;
            bool fullA = FullCount(m.a, fa);
            bool fullB = FullCount(m.b, fb);
            var pairs = new KeyValuePair<CAtom, int>[] { new KeyValuePair<CAtom, int>(_cvA, fa), new KeyValuePair<CAtom, int>(_cvB, fb) };
            foreach (var kv in pairs)
            {
                var X = kv.Key;
                bool full = FullCount(X.e, kv.Value);
                X.cnt = Label(X.g, BondingContent.Bn(kv.Value) + "টি " + (full ? "পূর্ণ" : "অপূর্ণ"), full ? Hex("8ce99a", 1f) : Hex("ff8787", 1f), 4.2f, "Count", false);
                X.cnt.fontStyle = FontStyles.Bold;
                // The count label sits 0.45 above the outer ring.
                X.cnt.transform.localPosition = new Vector3(0f, RingR(X.e) + 0.45f, 0f);
            }
            ShowTip(BondingContent.Bn(_cvK) + " জোড়া শেয়ার → " + m.a + ": " + BondingContent.Bn(fa) + "টি · " + m.b + ": " + BondingContent.Bn(fb) + "টি");
            // Success records the pair count under the molecule's key, which CovTable reads, and
            // unlocks the molecule view.
            if (fullA && fullB)
            {
                _cvOk = true;
                _cvFound[m.k] = _cvK;
                CovTable();
                Note(_cvMsg, "<b>দারুণ!</b> " + BondingContent.Bn(_cvK) + " জোড়া শেয়ার করে দুজনেই পূর্ণ। এটি <b>" + BondName[_cvK] + "বন্ধন</b>: <b>" + m.line + "</b>। \"অণুর মডেল\" চেপে দেখুন।", 1);
                Burst(Vector3.zero, CLeaf, 30, 2.4f, 0.24f, 0.8f);
                Celebrate(Vector3.zero);
            }
            else
            {
                // notA and notB are true only when an atom is below its target. If neither is, the
                // count must be over the target, so the message asks for fewer pairs. who names A
                // when A is not full, otherwise B.
                bool notA = !fullA && fa < (m.a == "H" ? 2 : 8);
                bool notB = !fullB && fb < (m.b == "H" ? 2 : 8);
                string who = !fullA ? m.a : m.b;
                int cnt = !fullA ? fa : fb;
                Note(_cvMsg, (notA || notB ? "এখনো পূর্ণ হয়নি (" + who + "-এর " + BondingContent.Bn(cnt) + "টি)। আরও জোড়া লাগবে।" : "বেশি হয়ে গেল! " + who + "-এর " + BondingContent.Bn(cnt) + "টি, ৮-এর বেশি হয় না। কম জোড়া চেষ্টা করুন।"), 2);
            }
            CovUI();
        }
        private void CovSetView(bool v)
        {
            // The molecule view can only turn on after a correct answer. Opening it sets _cvSeen,
            // which moves CovUI to its last step.
            _cvView = v && _cvOk;
            if (_cvView)
            {
                _cvSeen = true;
            }
            _cvGrp.gameObject.SetActive(!_cvView);
            _cvBall.gameObject.SetActive(_cvView);
            // The ball-and-stick model is rebuilt from scratch each time it is shown, so it always
            // matches the current pair count.
            ClearChildren(_cvBall);
            if (!_cvView)
            {
                return;
            }
            var m = CMC;
            float ra = ElRad(m.a) * 1.5f;
            float rb = ElRad(m.b) * 1.5f;
            // The gap is 95% of the summed radii, so the two balls overlap slightly. One stick is
            // drawn per shared pair, spaced 0.2 apart vertically.
            float gap = (ra + rb) * 0.95f;
            Atom(_cvBall, "Atom A", m.a, ra, false).transform.localPosition = new Vector3(-gap / 2f, 0f, 0f);
            Atom(_cvBall, "Atom B", m.b, rb, false).transform.localPosition = new Vector3(gap / 2f, 0f, 0f);
            for (int i = 0; i < _cvK; i++)
            {
                float y = (i - (_cvK - 1) / 2f) * 0.2f;
                Bond(_cvBall, new Vector3(-gap / 2f, y, 0f), new Vector3(gap / 2f, y, 0f), 0.1f, false);
            }
            TextMeshPro miniLine = Label(_cvBall, m.line, Color.white, 6f, "Line", false);
            miniLine.fontStyle = FontStyles.Bold;
            miniLine.transform.localPosition = new Vector3(0f, 1.5f, 0f);
            ShowTip("<b>" + BondingContent.Sub(m.f) + "</b>: " + BondingContent.Bn(_cvK) + "টি রেখা = " + BondName[_cvK] + "বন্ধন");
        }
        private void CovToggleView()
        {
            // The view cannot be toggled until the sharing is correct.
            if (!_cvOk)
            {
                Note(_cvMsg, "আগে সঠিক সংখ্যক জোড়া শেয়ার করে অণু বানান।", 2);
                return;
            }
            CovSetView(!_cvView);
            CovUI();
        }
        /// <summary>
        /// Row i matches molecule CM[i]; the loop stops at the shorter of the two. Columns 1 to 3
        /// show the pair count, the bond name and the line formula, or "?" until the molecule is
        /// solved.
        /// </summary>
        private void CovTable()
        {
            for (int i = 0; i < _cvRows.Count && i < CM.Length; i++)
            {
                var row = _cvRows[i];
                int pairs;
                bool done = _cvFound.TryGetValue(CM[i].k, out pairs);
                SetText(row[1], done ? BondingContent.Bn(pairs) : Q("?"));
                SetText(row[2], done ? BondName[pairs] + "বন্ধন" : Q("?"));
                SetText(row[3], done ? CM[i].line : Q("?"));
            }
        }
    }
}
