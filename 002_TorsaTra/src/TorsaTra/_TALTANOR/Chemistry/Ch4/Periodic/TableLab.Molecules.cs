/*
 * Builds 3D ball-and-stick molecules from a table of species trees and stages reactions between
 * them. Spec lazily fills a cached dictionary from species key to an atom tree, a multi-part list
 * or a polymer flag. LayoutSp flattens one entry into positioned atoms with parent indices:
 * RootDirs spreads the root's children and TetFill spreads deeper ones, then the result is centred
 * on the mean position. MkMol turns that list into spheres and bond rods. ReactorLoad parses
 * "key:count" strings into reactant and product molecules, grids them by layout mode and hides the
 * products; ReactorPlay then creates one flying atom per product atom, each starting from a
 * matched reactant atom, and sets the reactor clock to zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using DG.Tweening;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab : MonoBehaviour
    {
        // ═══════ MOLECULE + REACTION ENGINE (NCERT: reactions are bonds breaking & forming) ═══════
        static Dictionary<string, Sp> Spec
        {
            // Built on first read and cached in _spec, so every later read returns the same
            // dictionary; new species are added only by editing this getter.
            get
            {
                if (_spec != null) return _spec;
                var d = new Dictionary<string, Sp>();
                // Assigning through d[k] means a repeated key overwrites the earlier entry instead
                // of throwing. bent only matters for a root with two children and pyr only for a
                // root with three, because RootDirs reads them nowhere else.
                void Add(string k, Nd t, bool bent = false, bool pyr = false) => d[k] = new Sp { t = t, bent = bent, pyr = pyr };
                // diatomic & simple molecules
                Add("H2", N("H", N("H"))); Add("O2", N("O", N("O"))); Add("N2", N("N", N("N")));
                Add("Cl2", N("Cl", N("Cl"))); Add("I2", N("I", N("I")));
                Add("HI", N("I", N("H"))); Add("HCl", N("Cl", N("H"))); Add("NO", N("N", N("O")));
                // bent picks the two down-tilted root slots (0.8,-0.6,0) and (-0.8,-0.6,0) instead
                // of a straight right/left line.
                Add("H2O", N("O", N("H"), N("H")), bent: true);
                Add("CO2", N("C", N("O"), N("O")));
                Add("CH4", N("C", N("H"), N("H"), N("H"), N("H")));
                Add("NH3", N("N", N("H"), N("H"), N("H")), pyr: true);
                Add("NaCl", N("Na", N("Cl"))); Add("NaOH", N("O", N("Na"), N("H")), bent: true);
                Add("MgO", N("Mg", N("O"))); Add("Mg", N("Mg")); Add("CaO", N("Ca", N("O")));
                // Ca hangs off one O rather than the C, so its direction comes from TetFill around
                // that O, not from the root fan.
                Add("CaCO3", N("C", N("O", N("Ca")), N("O"), N("O")));
                // Lakhmir Singh Ch.5 §5.13 — chemical families & new composites
                Add("PCl5", N("P", N("Cl"), N("Cl"), N("Cl"), N("Cl"), N("Cl")));
                Add("PCl3", N("P", N("Cl"), N("Cl"), N("Cl")), pyr: true);   // lone pair acts like a neck
                Add("FeCl2", N("Fe", N("Cl"), N("Cl")));
                Add("FeCl3", N("Fe", N("Cl"), N("Cl"), N("Cl")));
                Add("Zn", N("Zn"));
                Add("H2SO4", N("S", N("O", N("H")), N("O", N("H")), N("O"), N("O")));
                Add("ZnSO4", N("S", N("O", N("Zn")), N("O"), N("O"), N("O")));
                Add("AgNO3", N("N", N("O", N("Ag")), N("O"), N("O")));
                Add("AgCl", N("Ag", N("Cl")));
                Add("NaNO3", N("N", N("O", N("Na")), N("O"), N("O")));
                Add("FeSO4", N("S", N("O", N("Fe")), N("O"), N("O"), N("O")));
                Add("FeOH2", N("Fe", N("O", N("H")), N("O", N("H"))));
                Add("Na2SO4", N("S", N("O", N("Na")), N("O", N("Na")), N("O"), N("O")));
                Add("SiCl4", N("Si", N("Cl"), N("Cl"), N("Cl"), N("Cl")));
                Add("SiOH4", N("Si", N("O", N("H")), N("O", N("H")), N("O", N("H")), N("O", N("H"))));
                Add("CuSO4", N("S", N("O", N("Cu")), N("O"), N("O"), N("O")));
                Add("UREA", N("C", N("O"), N("N", N("H"), N("H")), N("N", N("H"), N("H"))));   // CO(NH2)2
                Add("SO2", N("S", N("O"), N("O")), bent: true);
                Add("SO3", N("S", N("O"), N("O"), N("O")));
                Add("NO2", N("N", N("O"), N("O")), bent: true);   // red-brown, bent (~120°)
                Add("H2CO3", N("C", N("O"), N("O", N("H")), N("O", N("H"))));
                Add("HNO3", N("N", N("O"), N("O"), N("O", N("H"))));
                Add("C2H4", N("C", N("C", N("H"), N("H")), N("H"), N("H")));
                Add("CH3Cl", N("C", N("H"), N("H"), N("H"), N("Cl")));
                Add("CaOH2", N("Ca", N("O", N("H")), N("O", N("H"))));
                // Lakhmir Singh Ch.4 §4.10 v/iv — dot-and-cross reactions
                Add("NaI", N("Na")); Add("OHI", N("O", N("H"))); Add("ClI", N("Cl"));
                Add("NH4I", N("N", N("H"), N("H"), N("H"), N("H")));             // NH3 + HI -> ammonium iodide (white fumes)
                // Entries with parts leave t unset; LayoutSp lays out each part on its own and
                // shifts it by the offs entry at the same index, so the two arrays must have the
                // same length.
                d["NH4Cl"] = new Sp {                                           // NH3 + HCl -> ammonium chloride
                    parts = new[] { N("N", N("H"), N("H"), N("H"), N("H")), N("Cl") },
                    offs = new[] { new Vector3(-0.6f, 0, 0), new Vector3(0.95f, 0, 0) } };
                d["CuSO45"] = new Sp {                                          // CuSO4.5H2O — blue vitriol (o/va)
                    parts = new[] { N("Cu", N("O", N("S", N("O"), N("O"), N("O"))), N("O", N("H"), N("H")), N("O", N("H"), N("H")),
                                    N("O", N("H"), N("H")), N("O", N("H"), N("H"))), N("O", N("H"), N("H")) },
                    offs = new[] { Vector3.zero, new Vector3(0, -1.9f, 0.6f) } };
                d["NH4CNO"] = new Sp {                                          // ammonium cyanate (x)
                    parts = new[] { N("N", N("H"), N("H"), N("H"), N("H")), N("C", N("N"), N("O")) },
                    offs = new[] { new Vector3(-0.75f, 0, 0), new Vector3(LbBulb, 0, 0) } };
                // poly entries carry no tree; LayoutSp generates a fixed eight-carbon zigzag for
                // them instead.
                d["POLY"] = new Sp { poly = true };                              // polythene [-CH2-CH2-]n
                _spec = d;
                return d;
            }
        }
        /// <summary>
        /// Radius per element, with 0.35 for anything unlisted (S, Fe, Cu, Zn, …). LayoutTree sets
        /// bond length to (AR(a)+AR(b))*1.25, e.g. O–H = (0.25+0.17)*1.25 = 0.525.
        /// </summary>
        static float AR(string e) => e switch
        {
            "H" => 0.17f, "C" => 0.27f, "N" => 0.26f, "O" => 0.25f, "Cl" => 0.33f,
            "I" => 0.40f, "Na" => 0.36f, "Mg" => 0.33f, "Ca" or "Ba" => 0.38f, "Ag" => 0.34f,
            _ => 0.35f,
        };
        /// <summary>Base slot directions: angle & lone-pair logic reshape the radial fan.</summary>
        static Vector3[] RootDirs(int n, Sp d) => n switch
        {
            1 => new[] { Vector3.right },
            2 => d.bent ? new[] { new Vector3(0.8f, -0.6f, 0), new Vector3(-0.8f, -0.6f, 0) } : new[] { Vector3.right, Vector3.left },
            3 => (Vector3[])(d.pyr ? PYR : PL3).Clone(),
            4 => (Vector3[])T4.Clone(),
            5 => new[] { PL3[0], PL3[1], PL3[2], Vector3.forward, Vector3.back },
            _ => new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back },
        };
        /// <summary>Tetrahedral slots around a continuation (NH3 back, H2O sides, clouds).</summary>
        static Vector3[] TetFill(Vector3 u)
        {
            // w is any unit vector perpendicular to u; the reference axis switches to right when u
            // is nearly vertical, so the cross product never collapses toward zero.
            Vector3 w = Vector3.Cross(u, Mathf.Abs(u.y) < 0.9f ? Vector3.up : Vector3.right).normalized,
                    x = Vector3.Cross(u, w).normalized;
            var f = new Vector3[3];
            // Each slot has -1/3 along u and 0.9428 (≈√(8/9)) across it, making it unit length at
            // about 109.5° from u; steps of 2.0944 rad (120°) spread the three slots evenly around
            // u.
            for (int i = 0; i < 3; i++) { float a = i * 2.0944f; f[i] = u * (-1f / 3f) + w * (0.9428f * Mathf.Cos(a)) + x * (0.9428f * Mathf.Sin(a)); }
            return f;
        }
        /// <summary>Angle-aware layout: every slot direction comes from geometry, laws or lone pairs.</summary>
        static void LayoutTree(Nd t, Sp d, Vector3 off, List<LA> outL)
        {
            // Each node is appended before its children, so a parent's index in outL is always
            // lower than any of its children's.
            void Rec(Nd node, Vector3 pos, Vector3 back, int pi)
            {
                int idx = outL.Count;
                outL.Add(new LA { e = node.e, p = pos, pa = pi });
                if (node.ch.Length == 0) return;
                // Only the root (pi < 0) uses RootDirs and the Sp flags; every deeper atom takes
                // tetrahedral slots around the bond back to its parent, and the index wraps with i
                // % fan.Length.
                Vector3[] fan = pi < 0 ? RootDirs(node.ch.Length, d) : TetFill(back);
                for (int i = 0; i < node.ch.Length; i++)
                {
                    Nd c = node.ch[i];
                    Vector3 dir = fan[i % fan.Length];
                    float bond = (AR(node.e) + AR(c.e)) * 1.25f;
                    // -dir points from the child back to this atom, which is what TetFill fans the
                    // grandchildren away from.
                    Rec(c, pos + dir * bond, -dir, idx);
                }
            }
            Rec(t, off, Vector3.zero, -1);
        }
        static List<LA> LayoutSp(string sp)
        {
            // The indexer throws KeyNotFoundException for an unknown species key.
            Sp d = Spec[sp];
            var lay = new List<LA>();
            if (d.poly)
            {
                for (int i = 0; i < 8; i++)
                {
                    // x runs from -2.625 to 2.625 in steps of 0.75, and y alternates ±0.22 to form
                    // the zigzag.
                    float x = (i - 3.5f) * 0.75f, y = (i % 2 == 1) ? 0.22f : -0.22f;
                    // Each carbon adds three entries (C, H, H), so the previous carbon sits at
                    // index (i-1)*3; for i = 2 the parent is index 3.
                    lay.Add(new LA { e = "C", p = new Vector3(x, y, 0), pa = i > 0 ? (i - 1) * 3 : -1 });
                    int c = lay.Count - 1;
                    for (int s = -1; s <= 1; s += 2)
                        lay.Add(new LA { e = "H", p = new Vector3(x, y + ((i % 2 == 1) ? 0.42f : -0.42f), s * 0.55f), pa = c });
                }
            }
            else if (d.parts != null)
            {
                for (int i = 0; i < d.parts.Length; i++)
                {
                    int b = lay.Count;
                    var s = new List<LA>();
                    // Parts get a default Sp, so bent and pyr are off for them, and each is placed
                    // at its own offset.
                    LayoutTree(d.parts[i], new Sp(), d.offs[i], s);
                    // Local parent indices are shifted by b, the count before this part, so they
                    // point into the merged list; roots stay -1.
                    foreach (LA l in s) lay.Add(new LA { e = l.e, p = l.p, pa = l.pa < 0 ? -1 : l.pa + b });
                }
            }
            else LayoutTree(d.t, d, Vector3.zero, lay);
            Vector3 com = Vector3.zero;
            foreach (LA l in lay) com += l.p;
            // Unweighted mean of atom positions; Max(1, …) keeps an empty layout from dividing by
            // zero.
            com /= Mathf.Max(1, lay.Count);
            for (int i = 0; i < lay.Count; i++) { LA l = lay[i]; l.p -= com; lay[i] = l; }
            return lay;
        }
        Material BondLight => Lit("bond_light", Hex("ced4da"), 0.7f, 0.3f);
        /// <summary>
        /// Expects Atom to append its label to _letters, and returns that last entry's key, or null
        /// when the list is empty.
        /// </summary>
        MeshRenderer AtomL(Transform parent, string sym, float r, out TextMeshPro label)
        {
            var m = Atom(parent, "Atom " + sym, sym, r, false);
            label = _letters.Count > 0 ? _letters[_letters.Count - 1].Key : null;
            return m;
        }
        Mol MkMol(Transform parent, string sp, Dictionary<string, Color> cm = null)
        {
            var lv = LayoutSp(sp);
            var m = new Mol { sp = sp, g = Node("Mol " + sp, parent, false).transform };
            for (int i = 0; i < lv.Count; i++)
            {
                var l = lv[i];
                var mr = Atom(m.g, "Atom " + l.e, l.e, AR(l.e), false);
                mr.transform.localPosition = l.p;
                Color c = ElColor(l.e);
                // A colour-map entry for the element replaces the default element colour and also
                // re-tints the sphere.
                if (cm != null && cm.TryGetValue(l.e, out var oc)) { c = oc; Tint(mr, c, c * 0.05f); }
                m.atoms.Add(new MolAtom { e = l.e, r = mr, c = c });
            }
            for (int i = 0; i < lv.Count; i++)
            {
                // Roots get no rod; every other atom gets exactly one rod to its parent, so rods =
                // atoms − roots.
                if (lv[i].pa < 0) continue;
                var rod = MeshObj(m.g, "Bond", CylMesh, BondLight, Vector3.one, false);
                Rod(rod.transform, lv[lv[i].pa].p, lv[i].p, 0.10f);    // uniform giant-model bonds
            }
            // Radius of a sphere about the centred origin that encloses every atom; Arrange uses
            // it to space molecules.
            float rr = 0f; foreach (var l in lv) rr = Mathf.Max(rr, l.p.magnitude + AR(l.e));
            m.rad = rr; return m;
        }
        /// <summary>
        /// "H2:2, O2" parses to (H2,2),(O2,1); a missing count means 1, and int.Parse throws on a
        /// non-numeric count.
        /// </summary>
        static List<KeyValuePair<string, int>> ParseSp(string s)
        {
            var o = new List<KeyValuePair<string, int>>();
            if (string.IsNullOrEmpty(s)) return o;
            foreach (string part in s.Split(','))
            { var sc = part.Split(':'); o.Add(new KeyValuePair<string, int>(sc[0].Trim(), sc.Length > 1 ? int.Parse(sc[1]) : 1)); }
            return o;
        }
        Reactor MkReactor(Transform parent, float cx)
        { var R = new Reactor { root = Node("Reactor", parent, false).transform, cx = cx }; return R; }
        static void ReactorClear(Reactor R)
        {
            ClearChildren(R.root); R.re.Clear(); R.pr.Clear(); R.fly.Clear();
            // t = -1 marks no playback; ReactorPlay sets it to 0.
            R.t = -1; R.done = false; R.broke = false;
        }
        static void Arrange(Reactor R, List<Mol> list, float x0)
        {
            int count = list.Count; if (count == 0) return;
            // Near-square grid: 5 molecules give cols = 3 and rows = 2.
            int cols = Mathf.CeilToInt(Mathf.Sqrt(count)), rows = Mathf.CeilToInt(count / (float)cols);
            float rad = 0; foreach (Mol m in list) rad = Mathf.Max(rad, m.rad);
            float pitch = 2 * rad + 0.5f;
            // Scale fits the grid into about 4.2 × 3.8 units, capped at 1.5; with rad 0.8 (pitch
            // 2.1) and a 3×2 grid, min(4.2/6.3, 3.8/4.2) gives s ≈ 0.667.
            float s = Mathf.Min(1.5f, Mathf.Min(4.2f / (cols * pitch), 3.8f / (rows * pitch)));   // max zoom
            for (int i = 0; i < count; i++)
            {
                int c = i % cols, rr = i / cols; Mol m = list[i];
                // Columns centre on x0 and rows on y = 0, with the first row at the top.
                m.g.localPosition = new Vector3(x0 + (c - (cols - 1) / 2f) * pitch * s, -(rr - (rows - 1) / 2f) * pitch * s, 0);
                // home stores the grid position; the random tilt on the next line does not change
                // it.
                m.g.localScale = Vector3.one * s; m.home = m.g.localPosition;
                m.g.localRotation = Quaternion.Euler(Rnd(-23, 23), Rnd(0, 360), Rnd(-17, 17));   // chaos, not grid
            }
        }
        void ReactorLoad(Reactor R, Rx rx)   // reactants float, products begin out of the world
        {
            ReactorClear(R); R.rx = rx;
            // One molecule per unit of count, tinted by the reaction's reactant colour map.
            foreach (var ph in ParseSp(rx.re)) for (int i = 0; i < ph.Value; i++) R.re.Add(MkMol(R.root, ph.Key, rx.cre));
            foreach (var ph in ParseSp(rx.pr)) for (int i = 0; i < ph.Value; i++) R.pr.Add(MkMol(R.root, ph.Key, rx.cpr));
            float bx = R.cx;
            // Takes every second molecule from index k: k = 0 gives 0, 2, 4…, k = 1 gives 1, 3….
            List<Mol> Even(List<Mol> i, int k) { var o = new List<Mol>(); for (int j = k; j < i.Count; j += 2) o.Add(i[j]); return o; }
            // merge needs two or more reactants, and split needs two or more products; with fewer,
            // the default left/right layout is used.
            if (rx.lay == "merge" && R.re.Count > 1)
            { Arrange(R, Even(R.re, 0), -bx - 0.3f); Arrange(R, Even(R.re, 1), bx + 0.3f); Arrange(R, R.pr, 0); }
            else if (rx.lay == "split" && R.pr.Count > 1)
            { Arrange(R, R.re, 0); Arrange(R, Even(R.pr, 0), -bx - 0.3f); Arrange(R, Even(R.pr, 1), bx + 0.3f); }
            else if (rx.lay == "same")
            { Arrange(R, R.re, 0); Arrange(R, R.pr, 0); }
            else { Arrange(R, R.re, -bx); Arrange(R, R.pr, bx); }
            // Products stay hidden but keep their positions, which ReactorPlay reads as the
            // targets for the flying atoms.
            foreach (Mol m in R.pr) m.g.gameObject.SetActive(false);
        }
        void ReactorReset(Reactor R) { if (R.rx != null) ReactorLoad(R, R.rx); }
        bool ReactorPlay(Reactor R)
        {
            // Refuses to start while a run is in progress; a finished run is reloaded first, so
            // reactants are back in place.
            if (R.Running) return false;
            if (R.done) ReactorReset(R);
            var olds = new List<KeyValuePair<MolAtom, Vector3>>();
            var taken = new HashSet<int>();
            var olr = new List<float>();
            // Scales are measured relative to the root's scale; the floor of 0.0001 stops a
            // division by zero.
            float rs = Mathf.Max(0.0001f, R.root.lossyScale.x);
            foreach (Mol m in R.re) foreach (MolAtom a in m.atoms)
            { olds.Add(new KeyValuePair<MolAtom, Vector3>(a, R.root.InverseTransformPoint(a.r.transform.position))); olr.Add(a.r.transform.lossyScale.x / rs); }
            R.fly.Clear();
            foreach (Mol m in R.pr) foreach (MolAtom a in m.atoms)
            {
                Vector3 to = R.root.InverseTransformPoint(a.r.transform.position);
                float tr = a.r.transform.lossyScale.x / rs;
                // Greedy matching in product order: each atom claims the nearest unclaimed
                // reactant atom of the same element, so earlier product atoms get first pick.
                int slot = -1; float best = 1e9f;            // same element, nearest free slot -> smooth flow
                for (int i = 0; i < olds.Count; i++)
                {
                    if (taken.Contains(i) || olds[i].Key.e != a.e) continue;
                    float d2 = (olds[i].Value - to).sqrMagnitude;
                    if (d2 < best) { best = d2; slot = i; }
                }
                if (slot >= 0) taken.Add(slot);
                // same-element Re atom: tint-only change, recolour in place (persistence)
                Color c0 = slot >= 0 ? olds[slot].Key.c : a.c;
                var r = AtomL(R.root, a.e, tr * 0.5f, out TextMeshPro lab);
                var fly = new Fly {
                    r = r, l = lab, to = to, c0 = c0, c1 = a.c,
                    s1 = tr, from = slot >= 0 ? olds[slot].Value : to + new Vector3(0, 3f, 0),
                    s0 = slot >= 0 ? olr[slot] : 0.02f
                };
                r.transform.localPosition = fly.from;
                r.transform.localScale = Vector3.one * fly.s0;
                Tint(r, c0, c0 * 0.05f);
                // The sphere and its label start hidden; R.fly holds everything needed to move
                // them from from/s0/c0 to to/s1/c1.
                r.gameObject.SetActive(false);
                if (lab) lab.gameObject.SetActive(false);
                R.fly.Add(fly);
            }
            R.t = 0f; R.done = false; R.broke = false;
            return true;
        }
        /// <summary>
        /// Expresses a transform's world position in _view's local space.
        /// </summary>
        Vector3 VL(Transform t) => _view.InverseTransformPoint(t.position);
    }
}
