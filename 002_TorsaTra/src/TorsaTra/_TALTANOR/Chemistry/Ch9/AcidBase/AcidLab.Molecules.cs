/*
 * Builds ball-and-stick molecules from a fixed table of species and stages them inside a reactor
 * for a reaction animation. A species key goes through Spec and LayoutSp, which uses LayoutTree,
 * RootDirs, TetFill and AR to produce atom positions with parent indices. MkMol turns those
 * positions into atom and bond meshes. ReactorLoad parses the reaction's reactant and product
 * strings, builds the molecules, places them with Arrange and hides the products. ReactorPlay then
 * pairs each product atom with a reactant atom and records a Fly entry. ReactorLoad must run
 * before ReactorPlay, because ReactorPlay reads R.re and R.pr and ReactorReset needs R.rx.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    public partial class AcidLab : MonoBehaviour
    {
        // ---- species ----
        static Dictionary<string, Sp> Spec
        {
            // The table is built on first access and cached in _spec, so later reads return the
            // same dictionary without rebuilding it.
            get
            {
                if (_spec != null) return _spec;
                var d = new Dictionary<string, Sp>();
                // Def overwrites on a duplicate key. The bent and pyr flags only matter to
                // RootDirs, which reads them when the root has two or three children.
                void Def(string k, Nd t, bool bent, bool pyr) => d[k] = new Sp { t = t, bent = bent, pyr = pyr };

                Def("H2", N("H", N("H")), false, false);
                Def("O2", N("O", N("O")), false, false);
                Def("N2", N("N", N("N")), false, false);
                Def("Cl2", N("Cl", N("Cl")), false, false);
                Def("I2", N("I", N("I")), false, false);
                Def("HI", N("I", N("H")), false, false);
                Def("HCl", N("Cl", N("H")), false, false);
                Def("NO", N("N", N("O")), false, false);
                // Bent is set here so the root's two children take the V-shaped pair of directions
                // rather than a straight line.
                Def("H2O", N("O", N("H"), N("H")), true, false);
                Def("CO2", N("C", N("O"), N("O")), false, false);
                Def("CH4", N("C", N("H"), N("H"), N("H"), N("H")), false, false);
                // Pyr selects the PYR direction set over PL3 for a root with three children.
                Def("NH3", N("N", N("H"), N("H"), N("H")), false, true);
                Def("NaCl", N("Na", N("Cl")), false, false);
                Def("NaOH", N("O", N("Na"), N("H")), true, false);
                Def("MgO", N("Mg", N("O")), false, false);
                Def("Mg", N("Mg"), false, false);
                Def("CaO", N("Ca", N("O")), false, false);
                Def("CaCO3", N("C", N("O", N("Ca")), N("O"), N("O")), false, false);
                Def("PCl5", N("P", N("Cl"), N("Cl"), N("Cl"), N("Cl"), N("Cl")), false, false);
                Def("PCl3", N("P", N("Cl"), N("Cl"), N("Cl")), false, true);
                Def("FeCl2", N("Fe", N("Cl"), N("Cl")), false, false);
                Def("FeCl3", N("Fe", N("Cl"), N("Cl"), N("Cl")), false, false);
                Def("Zn", N("Zn"), false, false);
                Def("H2SO4", N("S", N("O", N("H")), N("O", N("H")), N("O"), N("O")), false, false);
                Def("ZnSO4", N("S", N("O", N("Zn")), N("O"), N("O"), N("O")), false, false);
                Def("AgNO3", N("N", N("O", N("Ag")), N("O"), N("O")), false, false);
                Def("AgCl", N("Ag", N("Cl")), false, false);
                Def("NaNO3", N("N", N("O", N("Na")), N("O"), N("O")), false, false);
                Def("FeSO4", N("S", N("O", N("Fe")), N("O"), N("O"), N("O")), false, false);
                Def("FeOH2", N("Fe", N("O", N("H")), N("O", N("H"))), false, false);
                Def("Na2SO4", N("S", N("O", N("Na")), N("O", N("Na")), N("O"), N("O")), false, false);
                Def("SiCl4", N("Si", N("Cl"), N("Cl"), N("Cl"), N("Cl")), false, false);
                Def("SiOH4", N("Si", N("O", N("H")), N("O", N("H")), N("O", N("H")), N("O", N("H"))), false, false);
                Def("CuSO4", N("S", N("O", N("Cu")), N("O"), N("O"), N("O")), false, false);
                Def("UREA", N("C", N("O"), N("N", N("H"), N("H")), N("N", N("H"), N("H"))), false, false);
                Def("SO2", N("S", N("O"), N("O")), true, false);
                Def("SO3", N("S", N("O"), N("O"), N("O")), false, false);
                Def("NO2", N("N", N("O"), N("O")), true, false);
                Def("H2CO3", N("C", N("O"), N("O", N("H")), N("O", N("H"))), false, false);
                Def("HNO3", N("N", N("O"), N("O"), N("O", N("H"))), false, false);
                Def("C2H4", N("C", N("C", N("H"), N("H")), N("H"), N("H")), false, false);
                Def("CH3Cl", N("C", N("H"), N("H"), N("H"), N("Cl")), false, false);
                Def("CaOH2", N("Ca", N("O", N("H")), N("O", N("H"))), false, false);
                Def("NaI", N("Na"), false, false);
                Def("OHI", N("O", N("H")), false, false);
                Def("ClI", N("Cl"), false, false);
                Def("NH4I", N("N", N("H"), N("H"), N("H"), N("H")), false, false);

                // Multi-part species skip t and the flags. Each entry of parts is laid out on its
                // own and shifted by the offs vector at the same index, so offs needs at least as
                // many entries as parts.
                d["NH4Cl"] = new Sp
                {
                    parts = new[] { N("N", N("H"), N("H"), N("H"), N("H")), N("Cl") },
                    offs = new[] { new Vector3(-0.6f, 0, 0), new Vector3(0.95f, 0, 0) },
                };
                d["CuSO45"] = new Sp
                {
                    parts = new[]
                    {
                        N("Cu",
                            N("O", N("S", N("O"), N("O"), N("O"))),
                            N("O", N("H"), N("H")),
                            N("O", N("H"), N("H")),
                            N("O", N("H"), N("H")),
                            N("O", N("H"), N("H"))),
                        N("O", N("H"), N("H")),
                    },
                    offs = new[] { Vector3.zero, new Vector3(0, -1.9f, 0.6f) },
                };
                d["NH4CNO"] = new Sp
                {
                    parts = new[] { N("N", N("H"), N("H"), N("H"), N("H")), N("C", N("N"), N("O")) },
                    offs = new[] { new Vector3(-0.75f, 0, 0), new Vector3(0.85f, 0, 0) },
                };
                // Poly has no tree, and LayoutSp generates its atoms directly.
                d["POLY"] = new Sp { poly = true };
                _spec = d;
                return d;
            }
        }

        // ---- periodic radii ----
        static float AR(string e)
        {
            // Radius per element symbol, used both for drawing spheres and for bond lengths. Any
            // symbol not listed, such as S, P or Fe, gets 0.32.
            switch (e)
            {
                case "H": return 0.17f;
                case "C": return 0.27f;
                case "N": return 0.26f;
                case "O": return 0.25f;
                case "Cl": return 0.33f;
                case "I": return 0.40f;
                case "Na": return 0.36f;
                case "Mg": return 0.33f;
                case "Ca": case "Ba": return 0.38f;
                case "Ag": return 0.34f;
                default: return 0.32f;
            }
        }

        // ---- shapes ----
        static Vector3[] RootDirs(int n, Sp d)
        {
            // Directions for the root's children, chosen by child count n. Deeper atoms use
            // TetFill instead.
            switch (n)
            {
                case 1: return new[] { Vector3.right };
                case 2: return d.bent
                    ? new[] { new Vector3(0.8f, -0.6f, 0), new Vector3(-0.8f, -0.6f, 0) }
                    : new[] { Vector3.right, Vector3.left };
                // The shared static direction arrays are cloned so callers never hold the static
                // instances.
                case 3: return (Vector3[])(d.pyr ? PYR : PL3).Clone();
                case 4: return (Vector3[])T4.Clone();
                // Five children use the three PL3 directions plus the two directions along the z
                // axis.
                case 5: return new[] { PL3[0], PL3[1], PL3[2], Vector3.forward, Vector3.back };
                // Six or more children get the six axis directions. For more than six children,
                // LayoutTree wraps with k % 6 and reuses them.
                default: return new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            }
        }

        /// <summary>
        /// Returns three unit directions that each make about 109.47° with u: a component of -1/3
        /// along u plus 0.9428 (sqrt(8/9)) spread around it, so 1/9 + 8/9 gives length 1.
        /// </summary>
        static Vector3[] TetFill(Vector3 u)
        {
            // Up is used as the helper axis unless u is nearly vertical, in which case right is
            // used, so the cross product does not collapse toward zero.
            var w = Vector3.Cross(u, Mathf.Abs(u.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
            var v = Vector3.Cross(u, w).normalized;
            const float ring = 0.9428f;                    // sin(70.53)
            var outd = new Vector3[3];
            for (int j = 0; j < 3; j++)
            {
                // Steps of 2.0944 rad (120°) space the three directions evenly around u.
                float a = j * 2.0944f;
                outd[j] = u * (-1f / 3f) + w * (ring * Mathf.Cos(a)) + v * (ring * Mathf.Sin(a));
            }
            return outd;
        }

        /// <summary>
        /// Depth-first walk that appends one entry per atom to outL. Each entry's pa is the
        /// absolute list index of its parent, or -1 for the root.
        /// </summary>
        static void LayoutTree(Nd t, Sp d, Vector3 off, List<LA> outL)
        {
            void Rec(Nd node, Vector3 pos, Vector3 back, int pi)
            {
                // The index is taken before the add, so it is this node's own slot and becomes the
                // pa of its children, even when outL already holds entries.
                int idx = outL.Count;
                outL.Add(new LA { e = node.e, p = pos, pa = pi });
                if (node.ch.Length == 0) return;
                // Non-root atoms pass the direction back toward their parent, so TetFill points
                // their children away from it. With more than three children, k % 3 reuses
                // directions.
                var dirs = pi < 0 ? RootDirs(node.ch.Length, d) : TetFill(back);
                for (int k = 0; k < node.ch.Length; k++)
                {
                    var ch = node.ch[k];
                    var u = dirs[k % dirs.Length];
                    // Bond length is 1.25 times the sum of both radii. For O–H this is (0.25 +
                    // 0.17) × 1.25 = 0.525.
                    float L = (AR(node.e) + AR(ch.e)) * 1.25f;
                    Rec(ch, pos + u * L, -u, idx);
                }
            }
            Rec(t, off, Vector3.zero, -1);
        }

        /// <summary>
        /// Spec[sp] throws KeyNotFoundException for an unknown key. The resulting list is always
        /// centred on the atoms' mean position.
        /// </summary>
        static List<LA> LayoutSp(string sp)
        {
            var d = Spec[sp];
            var L = new List<LA>();
            if (d.poly)
            {
                // The chain has 8 carbons spaced 0.75 apart, centred on x: m = 0 sits at (0 - 3.5)
                // × 0.75 = -2.625 and m = 7 at 2.625, alternating y = ±0.22.
                const int n = 8; const float bl = 0.75f;
                for (int m = 0; m < n; m++)
                {
                    float x = (m - (n - 1) / 2f) * bl, y = m % 2 == 1 ? 0.22f : -0.22f;
                    // Each carbon is followed by its two hydrogens, so carbon m sits at index 3m
                    // and bonds to the previous carbon at (m - 1) × 3.
                    L.Add(new LA { e = "C", p = new Vector3(x, y, 0), pa = m > 0 ? (m - 1) * 3 : -1 });
                    int ci = L.Count - 1;
                    for (int s = -1; s <= 1; s += 2)
                        L.Add(new LA { e = "H", p = new Vector3(x, y + (m % 2 == 1 ? 0.42f : -0.42f), s * 0.55f), pa = ci });
                }
            }
            else if (d.parts != null)
            {
                for (int i = 0; i < d.parts.Length; i++)
                {
                    int st = L.Count;
                    var sub = new List<LA>();
                    // Each part gets a fresh Sp, so bent and pyr are false for its root. Its local
                    // parent indices are then shifted by st to index into L.
                    LayoutTree(d.parts[i], new Sp(), d.offs[i], sub);
                    foreach (var a in sub)
                        L.Add(new LA { e = a.e, p = a.p, pa = a.pa < 0 ? -1 : a.pa + st });
                }
            }
            else
            {
                LayoutTree(d.t, d, Vector3.zero, L);
            }
            // Subtracting the centroid centres the molecule at its origin. Max(1, …) keeps an
            // empty list from dividing by zero.
            var c = Vector3.zero;
            foreach (var a in L) c += a.p;
            c /= Mathf.Max(1, L.Count);
            for (int i = 0; i < L.Count; i++) { var a = L[i]; a.p -= c; L[i] = a; }
            return L;
        }

        Material BondLight => Lit("bond_light", Hex("ced4da"), 0.7f, 0.3f, Color.black);

        // labelled atom — mesh + letters
        MeshRenderer AtomL(Transform parent, string sym, float r, out TextMeshPro label)
        {
            var a = Atom(parent, "Atom " + sym, sym, r);
            // The label is the Key of the newest _letters entry, read right after Atom runs. An
            // empty list yields null.
            label = _letters.Count > 0 ? _letters[_letters.Count - 1].Key : null;
            return a;
        }

        /// <summary>
        /// Atoms are created in layout order, so M.atoms[i] matches L[i]. Colours in cm replace
        /// ElColor for matching elements.
        /// </summary>
        Mol MkMol(Transform parent, string sp, Dictionary<string, Color> cm = null)
        {
            var L = LayoutSp(sp);
            var M = new Mol { sp = sp, g = Node("Mol " + sp, parent, false).transform };
            foreach (var a in L)
            {
                var r = Atom(M.g, "Atom " + a.e, a.e, AR(a.e));
                r.transform.localPosition = a.p;
                var c = ElColor(a.e);
                if (cm != null && cm.TryGetValue(a.e, out var o)) { c = o; Tint(r, c, c * 0.05f); }
                M.atoms.Add(new MolAtom { e = a.e, r = r, c = c });
            }
            // Each atom with a parent gets one cylinder of thickness 0.10 running from the
            // parent's position to its own.
            for (int i = 0; i < L.Count; i++)
                if (L[i].pa >= 0)
                {
                    var b = MeshObj(M.g, "Bond", CylMesh, BondLight, Vector3.one);
                    Rod(b.transform, L[L[i].pa].p, L[i].p, 0.10f);
                }
            float mx = 0;
            // M.rad is the farthest sphere surface from the centred origin. Arrange reads it as
            // the molecule's bounding radius.
            foreach (var a in L) mx = Mathf.Max(mx, a.p.magnitude + AR(a.e));
            M.rad = mx;
            return M;
        }

        /// <summary>
        /// Parses text like "H2:2,O2" into [(H2, 2), (O2, 1)]. Null or empty text gives an empty
        /// list, and a count that is not an integer makes int.Parse throw.
        /// </summary>
        static List<KeyValuePair<string, int>> ParseSp(string s)
        {
            var l = new List<KeyValuePair<string, int>>();
            if (string.IsNullOrEmpty(s)) return l;
            foreach (var part in s.Split(','))
            {
                var p = part.Split(':');
                l.Add(new KeyValuePair<string, int>(p[0].Trim(), p.Length > 1 ? int.Parse(p[1]) : 1));
            }
            return l;
        }

        Reactor MkReactor(Transform parent, float cx) =>
            new Reactor { root = Node("Reactor", parent, false).transform, cx = cx };

        static void ReactorClear(Reactor R)
        {
            ClearChildren(R.root);
            R.re.Clear();
            R.pr.Clear();
            R.fly.Clear();
            // Setting t to -1 together with clearing done and broke puts the reactor back into its
            // idle state before any load.
            R.t = -1;
            R.done = false;
            R.broke = false;
        }

        /// <summary>
        /// Lays out molecules in a near-square grid centred on x0. For n = 5, cols = ceil(sqrt 5) =
        /// 3 and rows = ceil(5/3) = 2.
        /// </summary>
        static void Arrange(Reactor R, List<Mol> list, float x0)
        {
            int n = list.Count;
            if (n == 0) return;
            int cols = Mathf.CeilToInt(Mathf.Sqrt(n));
            int rows = Mathf.CeilToInt(n / (float)cols);
            float rad = 0;
            foreach (var m in list) rad = Mathf.Max(rad, m.rad);
            float cell = 2 * rad + 0.5f;                        // spacing so ball-and-stick molecules never touch
            // Scale is capped at 1.5 and shrunk so the grid fits 4.2 wide and 3.8 tall. With rad
            // 1, cell = 2.5, and n = 5 gives min(4.2/7.5, 3.8/5) = 0.56.
            float S = Mathf.Min(1.5f, Mathf.Min(4.2f / (cols * cell), 3.8f / (rows * cell)));
            for (int i = 0; i < n; i++)
            {
                int col = i % cols, row = i / cols;
                var M = list[i];
                // Rows are stacked downward by negating the row offset. Cell spacing is multiplied
                // by S, the same factor applied to the molecule, so the gaps scale with it.
                M.g.localPosition = new Vector3(x0 + (col - (cols - 1) / 2f) * cell * S,
                                                -((row - (rows - 1) / 2f)) * cell * S, 0);
                M.g.localScale = Vector3.one * S;
                // Home records the placed position before the random tilt is applied.
                M.home = M.g.localPosition;
                M.g.localRotation = Quaternion.Euler(Rnd(-23, 23), Rnd(0, 360), Rnd(-17, 17));
            }
        }

        void ReactorLoad(Reactor R, Rx rx)
        {
            // Clears first, so every previous molecule, bond and Fly entry is gone before
            // rebuilding.
            ReactorClear(R);
            R.rx = rx;
            foreach (var g in ParseSp(rx.re))
                for (int i = 0; i < g.Value; i++) R.re.Add(MkMol(R.root, g.Key, rx.cre));
            foreach (var g in ParseSp(rx.pr))
                for (int i = 0; i < g.Value; i++) R.pr.Add(MkMol(R.root, g.Key, rx.cpr));
            float cx = R.cx;
            List<Mol> Even(List<Mol> l, int o)
            {
                var r = new List<Mol>();
                for (int i = o; i < l.Count; i += 2) r.Add(l[i]);
                return r;
            }
            // Merge alternates reactants to the left and right, at 0.3 beyond ±cx, with products
            // in the centre. A single reactant falls through to the default layout.
            if (rx.lay == "merge" && R.re.Count > 1)
            {
                Arrange(R, Even(R.re, 0), -cx - 0.3f);
                Arrange(R, Even(R.re, 1), cx + 0.3f);
                Arrange(R, R.pr, 0);
            }
            else if (rx.lay == "split" && R.pr.Count > 1)
            {
                // Split is the mirror of merge: reactants sit in the centre and alternate products
                // go to each side.
                Arrange(R, R.re, 0);
                Arrange(R, Even(R.pr, 0), -cx - 0.3f);
                Arrange(R, Even(R.pr, 1), cx + 0.3f);
            }
            else if (rx.lay == "same")
            {
                // Same stacks both grids on x = 0. The products are hidden below, so only the
                // reactants show.
                Arrange(R, R.re, 0);
                Arrange(R, R.pr, 0);
            }
            else
            {
                // Default layout puts reactants at -cx and products at +cx.
                Arrange(R, R.re, -cx);
                Arrange(R, R.pr, cx);
            }
            // Products stay built and placed but hidden, so ReactorPlay can still read their world
            // positions and scales as flight targets.
            foreach (var M in R.pr) M.g.gameObject.SetActive(false);
        }

        void ReactorReset(Reactor R)
        {
            // Reset rebuilds every molecule from the stored reaction and does nothing before the
            // first load.
            if (R.rx != null) ReactorLoad(R, R.rx);
        }

        // Animate from reactants → (break) → products.
        // Returns false if already playing.
        bool ReactorPlay(Reactor R)
        {
            if (R.Running) return false;
            // A finished run is rebuilt first, so the reactant atoms are back at their starting
            // positions.
            if (R.done) ReactorReset(R);
            var rem = new List<KeyValuePair<MolAtom, Vector3>>();
            var gIdx = new HashSet<int>();
            var gSc = new List<float>();
            // Scales are measured relative to the root's x scale. The 1e-4 floor avoids dividing
            // by zero.
            float rs = Mathf.Max(1e-4f, R.root.lossyScale.x);
            foreach (var m in R.re)
                foreach (var a in m.atoms)
                {
                    // Positions are converted into R.root's local space, the same space the new
                    // flying atoms are parented to.
                    rem.Add(new KeyValuePair<MolAtom, Vector3>(a, R.root.InverseTransformPoint(a.r.transform.position)));
                    gSc.Add(a.r.transform.lossyScale.x / rs);
                }
            R.fly.Clear();
            foreach (var pm in R.pr)
                foreach (var pa in pm.atoms)
                {
                    var to = R.root.InverseTransformPoint(pa.r.transform.position);
                    float ts = pa.r.transform.lossyScale.x / rs;
                    int bi = -1;
                    float bd = 1e9f;
                    // Matching is greedy in product order: each product atom takes the nearest
                    // reactant atom of the same element that is not yet used. Earlier product
                    // atoms therefore win ties and closer matches.
                    for (int i = 0; i < rem.Count; i++)
                    {
                        if (gIdx.Contains(i) || rem[i].Key.e != pa.e) continue;
                        float dd = (rem[i].Value - to).sqrMagnitude;
                        if (dd < bd) { bd = dd; bi = i; }
                    }
                    // Marking the index stops two product atoms from starting at the same reactant
                    // atom.
                    if (bi >= 0) gIdx.Add(bi);
                    // An unmatched product atom keeps its own colour and starts 3 units above its
                    // target at scale 0.02.
                    var c0 = bi >= 0 ? rem[bi].Key.c : pa.c;
                    var nr = AtomL(R.root, pa.e, ts * 0.5f, out var nl);
                    var f = new Fly
                    {
                        r = nr,
                        l = nl,
                        from = bi >= 0 ? rem[bi].Value : to + new Vector3(0, 3, 0),
                        to = to,
                        s0 = bi >= 0 ? gSc[bi] : 0.02f,
                        s1 = ts,
                        c0 = c0,
                        c1 = pa.c,
                    };
                    // The flying atom starts at the Fly record's start position and scale, tinted
                    // to its start colour.
                    nr.transform.localPosition = f.from;
                    nr.transform.localScale = Vector3.one * f.s0;
                    Tint(nr, c0, c0 * 0.05f);
                    // The atom and its label start hidden.
                    nr.gameObject.SetActive(false);
                    if (nl) nl.gameObject.SetActive(false);
                    R.fly.Add(f);
                }
            // Setting t to 0 marks the start of the run, and done and broke are cleared for the
            // new pass.
            R.t = 0;
            R.done = false;
            R.broke = false;
            return true;
        }

        // ---- tiny utils ----
        Vector3 VL(Transform t) => _view.InverseTransformPoint(t.position);
    }
}
