/*
 * Builds ball-and-stick molecule models from a lazily built table keyed by species string, and
 * stages reactions between them. LayoutSp turns a table entry into a flat list of atom positions
 * with parent indices, centred on their mean, and MkMol turns that list into atom spheres and bond
 * rods. ReactorLoad parses reactant and product strings, builds every molecule, arranges them in
 * grids according to the reaction's layout mode and hides the products. ReactorPlay then pairs
 * each product atom with the nearest unused reactant atom of the same element, records start and
 * end position, scale and colour in entries added to R.fly, and sets R.t to 0.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab
    {
        // ═══════ MOLECULE SPEC + LAYOUT ═══════════════════════════════════════════════════
        static Dictionary<string, Sp> Spec { get {
            // The dictionary is built once and cached in _spec, so every later access returns that
            // same instance.
            if (_spec != null) return _spec;
            var s = new Dictionary<string, Sp>();
            // ---------- neutral molecules ----------
            void M(string key, Nd tree, bool bent = false, bool pyr = false)
                => s[key] = new Sp { t = tree, bent = bent, pyr = pyr };
            // M assigns through the indexer, so a repeated key replaces the earlier entry instead
            // of throwing. The outer symbol is the root atom, and the order of its children
            // decides which RootDirs direction each bond takes.
            M("H2",  N("H", N("H")));
            M("O2",  N("O", N("O")));
            M("N2",  N("N", N("N")));
            M("Cl2", N("Cl", N("Cl")));
            M("I2",  N("I", N("I")));
            M("HI",  N("I", N("H")));
            M("HCl", N("Cl", N("H")));
            M("NO",  N("N", N("O")));
            // With two children on the root, bent makes RootDirs use the two downward-angled
            // directions instead of a straight line. With three children, pyr selects PYR instead
            // of PL3.
            M("H2O", N("O", N("H"), N("H")), bent: true);
            M("CO2", N("C", N("O"), N("O")));
            M("CH4", N("C", N("H"), N("H"), N("H"), N("H")));
            M("NH3", N("N", N("H"), N("H"), N("H")), pyr: true);
            M("NaCl", N("Na", N("Cl")));
            M("NaOH", N("O", N("Na"), N("H")), bent: true);
            M("MgO",  N("Mg", N("O")));
            M("Mg",   N("Mg"));
            M("CaO",  N("Ca", N("O")));
            // Nested children are placed by TetFill, pointing away from their parent, so the Ca
            // here hangs off one oxygen rather than off the carbon.
            M("CaCO3", N("C", N("O", N("Ca")), N("O"), N("O")));
            M("PCl5", N("P", N("Cl"), N("Cl"), N("Cl"), N("Cl"), N("Cl")));
            M("PCl3", N("P", N("Cl"), N("Cl"), N("Cl")), pyr: true);
            M("FeCl2", N("Fe", N("Cl"), N("Cl")));
            M("FeCl3", N("Fe", N("Cl"), N("Cl"), N("Cl")));
            M("Zn",    N("Zn"));
            M("H2SO4",  N("S", N("O", N("H")), N("O", N("H")), N("O"), N("O")));
            M("ZnSO4",  N("S", N("O", N("Zn")), N("O"), N("O"), N("O")));
            M("AgNO3",  N("N", N("O", N("Ag")), N("O"), N("O")));
            M("AgCl",   N("Ag", N("Cl")));
            M("NaNO3",  N("N", N("O", N("Na")), N("O"), N("O")));
            M("FeSO4",  N("S", N("O", N("Fe")), N("O"), N("O"), N("O")));
            M("FeOH2",  N("Fe", N("O", N("H")), N("O", N("H"))));
            M("Na2SO4", N("S", N("O", N("Na")), N("O", N("Na")), N("O"), N("O")));
            M("SiCl4",  N("Si", N("Cl"), N("Cl"), N("Cl"), N("Cl")));
            M("SiOH4",  N("Si", N("O", N("H")), N("O", N("H")), N("O", N("H")), N("O", N("H"))));
            M("CuSO4",  N("S", N("O", N("Cu")), N("O"), N("O"), N("O")));
            M("UREA",   N("C", N("O"), N("N", N("H"), N("H")), N("N", N("H"), N("H"))));
            M("SO2", N("S", N("O"), N("O")), bent: true);
            M("SO3", N("S", N("O"), N("O"), N("O")));
            M("NO2", N("N", N("O"), N("O")), bent: true);
            M("H2CO3", N("C", N("O"), N("O", N("H")), N("O", N("H"))));
            M("HNO3",  N("N", N("O"), N("O"), N("O", N("H"))));
            // The root carbon has three children and so takes PL3; the second carbon's two
            // hydrogens are placed by TetFill around the C–C bond.
            M("C2H4",  N("C", N("C", N("H"), N("H")), N("H"), N("H")));   // skeletal, trigonal
            M("CH3Cl", N("C", N("H"), N("H"), N("H"), N("Cl")));
            M("CaOH2", N("Ca", N("O", N("H")), N("O", N("H"))));
            // Single-node entries yield a one-atom layout with no bonds.
            M("NaI", N("Na"));
            M("OHI", N("O", N("H")));
            M("ClI", N("Cl"));
            M("NH4I", N("N", N("H"), N("H"), N("H"), N("H")));
            // multi-part complexes: atom centres along +x, each part offset
            s["NH4Cl"] = new Sp {
                parts = new[] { N("N", N("H"), N("H"), N("H"), N("H")), N("Cl") },
                offs  = new[] { new Vector3(-0.6f, 0, 0), new Vector3(0.95f, 0, 0) } };
            // CuSO4·5H₂O — 4 waters on the copper, the fifth offset below
            s["CuSO45"] = new Sp {
                parts = new[] { N("Cu", N("O", N("S", N("O"), N("O"), N("O"))),
                                        N("O", N("H"), N("H")), N("O", N("H"), N("H")), N("O", N("H"), N("H")), N("O", N("H"), N("H"))),
                                N("O", N("H"), N("H")) },
                offs  = new[] { Vector3.zero, new Vector3(0, -1.9f, 0.6f) } };
            s["NH4CNO"] = new Sp {  // ammonium + isocyanate
                parts = new[] { N("N", N("H"), N("H"), N("H"), N("H")),
                                N("C", N("N"), N("O")) },
                offs  = new[] { new Vector3(-0.75f, 0, 0), new Vector3(0.85f, 0, 0) } };
            // polymer sentinel — procedural chain, laid out in LayoutSp
            s["POLY"] = new Sp { poly = true };
            return _spec = s; } }
        /// <summary>
        /// Radius per element symbol, with 0.32 for anything not listed. It also sets bond length
        /// in LayoutTree: C–H = (0.27 + 0.17) × 1.25 = 0.55.
        /// </summary>
        static float AR(string e) => e switch {
            "H" => 0.17f, "C" => 0.27f, "N" => 0.26f, "O" => 0.25f, "Cl" => 0.33f, "I" => 0.40f,
            "Na" => 0.36f, "Mg" => 0.33f, "Ca" => 0.38f, "Ba" => 0.38f, "Ag" => 0.34f, _ => 0.32f };
        /// <summary>
        /// Five children give three in-plane directions plus forward and back. Six or more get the
        /// six axis directions, and LayoutTree wraps with i % dirs.Length, so extra children reuse
        /// directions. The shared PYR, PL3 and T4 arrays are cloned before being returned.
        /// </summary>
        static Vector3[] RootDirs(int n, Sp d) {    // bond directions for the root atom's bonds
            if (n == 1) return new[] { Vector3.right };
            if (n == 2) return d.bent ? new[] { new Vector3(.8f, -.6f, 0), new Vector3(-.8f, -.6f, 0) } : new[] { Vector3.right, Vector3.left };
            if (n == 3) return (Vector3[])(d.pyr ? PYR : PL3).Clone();
            if (n == 4) return (Vector3[])T4.Clone();
            if (n == 5) return new[] { PL3[0], PL3[1], PL3[2], Vector3.forward, Vector3.back };
            return new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
        }
        /// <summary>
        /// u points back toward the parent. The three results each have −1/3 along u and 0.9428
        /// across it at 120° (2.0944 rad) steps. Since (1/3)² + 0.9428² ≈ 1, they are unit vectors
        /// about 109.5° from the parent bond.
        /// </summary>
        static Vector3[] TetFill(Vector3 u) {       // fill directions after one bond: away from parent
            // Crossing with up fails when u is nearly vertical, so right is used instead to keep a
            // usable perpendicular basis a, b.
            Vector3 a = Vector3.Cross(u, Mathf.Abs(u.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
            Vector3 b = Vector3.Cross(u, a).normalized;
            var o = new Vector3[3];
            for (int i = 0; i < 3; i++) { float th = i * 2.0944f;
                o[i] = u * -1f/3f + a * (0.9428f * Mathf.Cos(th)) + b * (0.9428f * Mathf.Sin(th)); }
            return o;
        }
        /// <summary>
        /// Depth-first: each atom is appended before its children, so every pa index points to an
        /// earlier entry and the root gets −1. Only the root uses RootDirs; every other atom fans
        /// its children out with TetFill from the direction back to its parent.
        /// </summary>
        static void LayoutTree(Nd t, Sp d, Vector3 off, List<LA> outL) {
            void Rec(Nd node, Vector3 pos, Vector3 back, int pi) {
                int me = outL.Count; outL.Add(new LA { e = node.e, p = pos, pa = pi });
                if (node.ch.Length == 0) return;
                var dirs = pi < 0 ? RootDirs(node.ch.Length, d) : TetFill(back);
                for (int i = 0; i < node.ch.Length; i++) {
                    var c = node.ch[i]; Vector3 u = dirs[i % dirs.Length];
                    float len = (AR(node.e) + AR(c.e)) * 1.25f;
                    Rec(c, pos + u * len, -u, me);
                }
            }
            Rec(t, off, Vector3.zero, -1);
        }
        /// <summary>
        /// Three cases: the procedural chain, multi-part entries laid out piece by piece, or a
        /// single tree. All of them are recentred at the end.
        /// </summary>
        static List<LA> LayoutSp(string sp) {
            var d = Spec[sp]; var o = new List<LA>();
            // Eight carbons with x from −2.625 to 2.625 in 0.75 steps and y alternating ±0.22.
            // Each carbon is followed by its two hydrogens, so carbon i sits at index 3i, which is
            // why its parent is (i−1)*3.
            if (d.poly) {                                   // zigzag carbon backbone, two H per carbon
                for (int i = 0; i < 8; i++) {
                    float x = (i - 3.5f) * 0.75f, y = i % 2 == 1 ? .22f : -.22f;
                    o.Add(new LA { e = "C", p = new Vector3(x, y, 0), pa = i > 0 ? (i-1)*3 : -1 });
                    int ci = o.Count - 1;
                    for (int k = -1; k <= 1; k += 2) o.Add(new LA { e = "H", p = new Vector3(x, y + (i%2==1 ? .42f : -.42f), k*.55f), pa = ci }); }
            } else if (d.parts != null) {
                for (int p = 0; p < d.parts.Length; p++) {
                    int b = o.Count; var tmp = new List<LA>();
                    // Each part gets a fresh Sp, not the entry's own flags. Parent indices are
                    // shifted by b, the count before this part, so they point into the combined
                    // list, and each part's root keeps −1.
                    LayoutTree(d.parts[p], new Sp(), d.offs[p], tmp);
                    foreach (var a in tmp) o.Add(new LA { e = a.e, p = a.p, pa = a.pa < 0 ? -1 : a.pa + b });
                }
            } else LayoutTree(d.t, d, Vector3.zero, o);
            // Centroid of all atoms; Max(1, …) avoids dividing by zero on an empty list.
            var c = Vector3.zero; foreach (var a in o) c += a.p; c /= Mathf.Max(1, o.Count);
            // Shifting by the centroid puts the molecule's origin at its mean atom position.
            // MkMol's radius and Arrange's spacing are measured from that point.
            for (int i = 0; i < o.Count; i++) { var a = o[i]; a.p -= c; o[i] = a; }
            return o;
        }

        // ═══════ ATOMS / BONDS / MOLECULES ═══════════════════════════════════════════════
        Material BondLight => Lit("bond_light", Hex("ced4da"), .7f, .3f, Color.black);
        MeshRenderer AtomL(Transform parent, string sym, float r, out TextMeshPro label) {
            // The label is the most recent entry in _letters after Atom runs, or null when that
            // list is empty.
            var a = Atom(parent, "Atom " + sym, sym, r); label = _letters.Count > 0 ? _letters[^1].Key : null; return a; }
        Mol MkMol(Transform parent, string sp, Dictionary<string, Color> cm = null) {
            var L = LayoutSp(sp); var m = new Mol { sp = sp, g = Node("Mol " + sp, parent).transform };
            foreach (var a in L) {
                var r = Atom(m.g, "Atom " + a.e, a.e, AR(a.e)); r.transform.localPosition = a.p;
                // An entry in cm replaces the element colour and tints the sphere. The chosen
                // colour is stored either way and later becomes a flying atom's colour.
                var c = ElColor(a.e); if (cm != null && cm.TryGetValue(a.e, out var cc)) { c = cc; Tint(r, c, c*.05f); }
                m.atoms.Add(new MolAtom { e = a.e, r = r, c = c }); }
            // One rod per non-root atom, from its parent's position to its own.
            for (int i = 0; i < L.Count; i++)
                if (L[i].pa >= 0) { var bnd = MeshObj(m.g, "Bond", CylMesh, BondLight); Rod(bnd.transform, L[L[i].pa].p, L[i].p); }
            // Bounding radius from the origin: the farthest atom centre plus that atom's radius.
            float rad = 0; foreach (var a in L) { var k = a; rad = Mathf.Max(rad, k.p.magnitude + AR(k.e)); }
            m.rad = rad;
            return m;
        }

        // ═══════ REACTOR ══════════════════════════════════════════════════════════════════
        static List<KeyValuePair<string, int>> ParseSp(string s) {
            // "H2O:2, O2" gives (H2O, 2) and (O2, 1). Null or empty input gives an empty list; a
            // non-numeric count makes int.Parse throw.
            var o = new List<KeyValuePair<string,int>>(); if (string.IsNullOrEmpty(s)) return o;
            foreach (var it in s.Split(',')) { var kv = it.Trim().Split(':'); o.Add(new KeyValuePair<string, int>(kv[0].Trim(), kv.Length > 1 ? int.Parse(kv[1]) : 1)); } return o; }
        Reactor MkReactor(Transform parent, float cx) =>
            new Reactor { root = Node("Reactor", parent).transform, cx = cx };
        static void ReactorClear(Reactor R) {
            ClearChildren(R.root);
            R.re.Clear(); R.pr.Clear(); R.fly.Clear(); R.t = -1; R.done = false; R.broke = false; }
        static void Arrange(Reactor R, List<Mol> list, float x0) {
            int n = list.Count; if (n == 0) return;
            // Near-square grid: for n = 5, cols = 3 and rows = 2.
            int cols = Mathf.CeilToInt(Mathf.Sqrt(n)), rows = Mathf.CeilToInt((float)n / cols);
            float rad = 0f; foreach (var m in list) rad = Mathf.Max(rad, m.rad);
            float gap = 2f * rad + .5f;
            // Spacing comes from the largest molecule, and the grid is scaled to fit 4.2 × 3.8,
            // capped at 1.5. With rad 0.5, gap = 1.5, and cols 3, rows 2 give sc = min(4.2/4.5,
            // 3.8/3) ≈ 0.93.
            float sc = Mathf.Min(1.50f, Mathf.Min(4.2f / (cols * gap), 3.8f / (rows * gap)));
            for (int i = 0; i < n; i++) {
                int c = i % cols, rw = i / cols; var m = list[i];
                // The grid is centred on x0, with row 0 at the top; home keeps this spot.
                m.g.localPosition = new Vector3(x0 + (c - (cols - 1) / 2f) * gap * sc, -(rw - (rows - 1) / 2f) * gap * sc, 0f);
                m.g.localScale = Vector3.one * sc; m.home = m.g.localPosition;
                m.g.localRotation = Quaternion.Euler(Rnd(-23f, 23f), Rnd(0f, 360f), Rnd(-17f, 17f)); } }
        void ReactorLoad(Reactor R, Rx rx) {
            ReactorClear(R); R.rx = rx;
            foreach (var kv in ParseSp(rx.re)) for (int i = 0; i < kv.Value; i++) R.re.Add(MkMol(R.root, kv.Key, rx.cre));
            foreach (var kv in ParseSp(rx.pr)) for (int i = 0; i < kv.Value; i++) R.pr.Add(MkMol(R.root, kv.Key, rx.cpr));
            float sd = R.cx;
            // Picks every second molecule starting at index k, splitting a list into two
            // alternating halves.
            List<Mol> Even(List<Mol> l, int k) { var o = new List<Mol>(); for (int i = k; i < l.Count; i += 2) o.Add(l[i]); return o; }
            // Merge puts alternate reactants left and right with products in the middle, split
            // does the reverse, and same overlays both at the centre. The default puts reactants
            // at −cx and products at +cx.
            if (rx.lay == "merge" && R.re.Count > 1) { Arrange(R, Even(R.re,0), -sd-.30f); Arrange(R, Even(R.re,1), sd+.30f); Arrange(R, R.pr, 0f); }
            else if (rx.lay == "split" && R.pr.Count > 1) { Arrange(R, R.re, 0f); Arrange(R, Even(R.pr,0), -sd-.30f); Arrange(R, Even(R.pr,1), sd+.30f); }
            else if (rx.lay == "same") { Arrange(R, R.re, 0f); Arrange(R, R.pr, 0f); }
            else { Arrange(R, R.re, -sd); Arrange(R, R.pr, sd); }
            // Products stay in place but hidden; their positions are the targets ReactorPlay
            // reads.
            foreach (var m in R.pr) m.g.gameObject.SetActive(false); }
        void ReactorReset(Reactor R) { if (R.rx != null) ReactorLoad(R, R.rx); }
        bool ReactorPlay(Reactor R) {
            // A finished reaction is rebuilt from R.rx before replaying.
            if (R.Running) return false; if (R.done) ReactorReset(R);
            var src = new List<KeyValuePair<MolAtom, Vector3>>(); var taken = new HashSet<int>(); var shSrc = new List<float>();
            // Scales are taken relative to the root's scale, guarded against zero.
            float rs0 = Mathf.Max(1e-4f, R.root.lossyScale.x);
            foreach (var m in R.re) foreach (var a in m.atoms) { src.Add(new KeyValuePair<MolAtom, Vector3>(a, R.root.InverseTransformPoint(a.r.transform.position))); shSrc.Add(a.r.transform.lossyScale.x / rs0); }
            R.fly.Clear();
            foreach (var m in R.pr) foreach (var a in m.atoms) {
                var tgt = R.root.InverseTransformPoint(a.r.transform.position);
                float shT = a.r.transform.lossyScale.x / rs0;
                int best = -1; float bd = 1e9f;
                // Greedy matching in product order: each reactant atom of the same element is used
                // at most once via taken.
                for (int i = 0; i < src.Count; i++) { if (taken.Contains(i)) continue; if (src[i].Key.e != a.e) continue;
                    var dd = (src[i].Value - tgt).sqrMagnitude; if (dd < bd) { bd = dd; best = i; } }
                if (best >= 0) taken.Add(best);
                Color c0 = best >= 0 ? src[best].Key.c : a.c;
                var h = AtomL(R.root, a.e, shT * .5f, out var lb);
                // An unmatched product atom starts 3 units above its target at scale 0.02, in its
                // own colour.
                var f = new Fly { r = h, l = lb, to = tgt, c1 = a.c, c0 = c0, s1 = shT, @from = best >= 0 ? src[best].Value : tgt + new Vector3(0, 3.0f, 0), s0 = best >= 0 ? shSrc[best] : .02f };
                h.transform.localPosition = f.@from; h.transform.localScale = Vector3.one * f.s0; Tint(h, c0, c0*.05f);
                h.gameObject.SetActive(false); if (lb) lb.gameObject.SetActive(false); R.fly.Add(f); }
            R.t = 0; R.done = false; R.broke = false;
            return true; }
        /// <summary>
        /// World position of t expressed in _view's local space.
        /// </summary>
        Vector3 VL(Transform t) => _view.InverseTransformPoint(t.position);
    }
}
