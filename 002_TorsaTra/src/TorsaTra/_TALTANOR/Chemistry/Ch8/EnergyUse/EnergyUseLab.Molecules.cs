/*
 * Builds 3D ball-and-stick molecules for the energy-use lab and places them in reactor groups. A
 * lazily built table maps each species key to either one atom tree, several trees placed at fixed
 * offsets, or a flag for a generated chain. LayoutSp turns an entry into a flat atom list with
 * parent indices, centred on the origin. MkMol creates spheres and bond cylinders from that list
 * and records a bounding radius, which Arrange uses to size a grid. ReactorLoad parses a
 * reaction's reactant and product strings, builds and arranges the molecules and hides the
 * products, while ReactorClear and ReactorReset tear down or rebuild that state.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    public partial class EnergyUseLab : MonoBehaviour
    {
        /// <summary>
        /// Species table built on first access and then reused from _spec. Each key maps to one Sp:
        /// a single tree t with optional bent/pyr shape flags, a parts/offs pair of separate trees,
        /// or poly for the generated chain.
        /// </summary>
        static Dictionary<string, Sp> Spec
        {
            get
            {
                if (_spec != null) return _spec;
                var d = new Dictionary<string, Sp>();
                // Every leaf shares this one empty child array, so a leaf is simply a node whose
                // ch.Length is 0.
                var E = System.Array.Empty<Nd>();
                Nd L(string e) => N(e, E);
                // Put overwrites on a duplicate key, so a later entry for the same species wins.
                void Put(string k, Nd t, bool bent = false, bool pyr = false) => d[k] = new Sp { t = t, bent = bent, pyr = pyr };

                // The first N argument is the atom the others bond to; nested N calls give the
                // chains, e.g. the two O–H arms of H2SO4 hang off S.
                Put("H2", N("H", new[] { L("H") }));
                Put("O2", N("O", new[] { L("O") }));
                Put("N2", N("N", new[] { L("N") }));
                Put("Cl2", N("Cl", new[] { L("Cl") }));
                Put("I2", N("I", new[] { L("I") }));
                Put("HI", N("I", new[] { L("H") }));
                Put("HCl", N("Cl", new[] { L("H") }));
                Put("NO", N("N", new[] { L("O") }));
                Put("H2O", N("O", new[] { L("H"), L("H") }), true);
                Put("CO2", N("C", new[] { L("O"), L("O") }));
                Put("CH4", N("C", new[] { L("H"), L("H"), L("H"), L("H") }));
                Put("NH3", N("N", new[] { L("H"), L("H"), L("H") }), false, true);
                Put("NaCl", N("Na", new[] { L("Cl") }));
                Put("NaOH", N("O", new[] { L("Na"), L("H") }), true);
                Put("MgO", N("Mg", new[] { L("O") }));
                Put("Mg", L("Mg"));
                Put("CaO", N("Ca", new[] { L("O") }));
                Put("CaCO3", N("C", new[] { N("O", new[] { L("Ca") }), L("O"), L("O") }));
                Put("PCl5", N("P", new[] { L("Cl"), L("Cl"), L("Cl"), L("Cl"), L("Cl") }));
                Put("PCl3", N("P", new[] { L("Cl"), L("Cl"), L("Cl") }), false, true);
                Put("FeCl2", N("Fe", new[] { L("Cl"), L("Cl") }));
                Put("FeCl3", N("Fe", new[] { L("Cl"), L("Cl"), L("Cl") }));
                Put("Zn", L("Zn"));
                Put("H2SO4", N("S", new[] { N("O", new[] { L("H") }), N("O", new[] { L("H") }), L("O"), L("O") }));
                Put("ZnSO4", N("S", new[] { N("O", new[] { L("Zn") }), L("O"), L("O"), L("O") }));
                Put("AgNO3", N("N", new[] { N("O", new[] { L("Ag") }), L("O"), L("O") }));
                Put("AgCl", N("Ag", new[] { L("Cl") }));
                Put("NaNO3", N("N", new[] { N("O", new[] { L("Na") }), L("O"), L("O") }));
                Put("FeSO4", N("S", new[] { N("O", new[] { L("Fe") }), L("O"), L("O"), L("O") }));
                Put("FeOH2", N("Fe", new[] { N("O", new[] { L("H") }), N("O", new[] { L("H") }) }));
                Put("Na2SO4", N("S", new[] { N("O", new[] { L("Na") }), N("O", new[] { L("Na") }), L("O"), L("O") }));
                Put("SiCl4", N("Si", new[] { L("Cl"), L("Cl"), L("Cl"), L("Cl") }));
                Put("SiOH4", N("Si", new[] { N("O", new[] { L("H") }), N("O", new[] { L("H") }), N("O", new[] { L("H") }), N("O", new[] { L("H") }) }));
                Put("CuSO4", N("S", new[] { N("O", new[] { L("Cu") }), L("O"), L("O"), L("O") }));
                Put("UREA", N("C", new[] { L("O"), N("N", new[] { L("H"), L("H") }), N("N", new[] { L("H"), L("H") }) }));
                Put("SO2", N("S", new[] { L("O"), L("O") }), true);
                Put("SO3", N("S", new[] { L("O"), L("O"), L("O") }));
                Put("NO2", N("N", new[] { L("O"), L("O") }), true);
                Put("H2CO3", N("C", new[] { L("O"), N("O", new[] { L("H") }), N("O", new[] { L("H") }) }));
                Put("HNO3", N("N", new[] { L("O"), L("O"), N("O", new[] { L("H") }) }));
                Put("C2H4", N("C", new[] { N("C", new[] { L("H"), L("H") }), L("H"), L("H") }));
                Put("CH3Cl", N("C", new[] { L("H"), L("H"), L("H"), L("Cl") }));
                Put("CaOH2", N("Ca", new[] { N("O", new[] { L("H") }), N("O", new[] { L("H") }) }));
                Put("NaI", L("Na"));
                Put("OHI", N("O", new[] { L("H") }));
                Put("ClI", L("Cl"));
                Put("NH4I", N("N", new[] { L("H"), L("H"), L("H"), L("H") }));

                // Multi-part entries are laid out one tree per part, each shifted by the matching
                // offs vector, and no bond is drawn between parts; offs needs at least as many
                // entries as parts.
                d["NH4Cl"] = new Sp
                {
                    parts = new[] { N("N", new[] { L("H"), L("H"), L("H"), L("H") }), L("Cl") },
                    offs = new[] { new Vector3(-0.6f, 0, 0), new Vector3(0.95f, 0, 0) }
                };
                d["CuSO45"] = new Sp
                {
                    parts = new[]
                    {
                        N("Cu", new[]
                        {
                            N("O", new[] { N("S", new[] { L("O"), L("O"), L("O") }) }),
                            N("O", new[] { L("H"), L("H") }), N("O", new[] { L("H"), L("H") }),
                            N("O", new[] { L("H"), L("H") }), N("O", new[] { L("H"), L("H") })
                        }),
                        N("O", new[] { L("H"), L("H") })
                    },
                    offs = new[] { Vector3.zero, new Vector3(0, -1.9f, 0.6f) }
                };
                d["NH4CNO"] = new Sp
                {
                    parts = new[] { N("N", new[] { L("H"), L("H"), L("H"), L("H") }), N("C", new[] { L("N"), L("O") }) },
                    offs = new[] { new Vector3(-0.75f, 0, 0), new Vector3(0.85f, 0, 0) }
                };
                // POLY has no tree; LayoutSp recognises the flag and generates the chain itself.
                d["POLY"] = new Sp { poly = true };
                _spec = d;
                return d;
            }
        }

        /// <summary>
        /// Sphere radius per element symbol, also used for bond lengths and the bounding radius;
        /// any symbol not listed gets 0.32.
        /// </summary>
        static float AR(string e)
        {
            switch (e)
            {
                case "H": return 0.17f;
                case "C": return 0.27f;
                case "N": return 0.26f;
                case "O": return 0.25f;
                case "Cl": return 0.33f;
                case "I": return 0.4f;
                case "Na": return 0.36f;
                case "Mg": return 0.33f;
                case "Ca":
                case "Ba": return 0.38f;
                case "Ag": return 0.34f;
                default: return 0.32f;
            }
        }

        /// <summary>
        /// Material given to every bond cylinder that MkMol creates.
        /// </summary>
        Material BondLight => Lit("bond_light", Hex("ced4da", 1), 0.7f, .3f, Color.black);

        /// <summary>
        /// Directions for the children of a tree's root, chosen by child count; bent and pyr only
        /// matter for two and three children.
        /// </summary>
        static Vector3[] RootDirs(int n, Sp d)
        {
            switch (n)
            {
                case 1: return new[] { Vector3.right };
                case 2: return d.bent ? new[] { new Vector3(.8f, -.6f, 0), new Vector3(-0.8f, -.6f, 0) } : new[] { Vector3.right, Vector3.left };
                // Clone hands the caller its own copy rather than the shared static array.
                case 3: return (Vector3[])(d.pyr ? PYR : PL3).Clone();
                case 4: return (Vector3[])T4.Clone();
                case 5: return new[] { PL3[0], PL3[1], PL3[2], Vector3.forward, Vector3.back };
                // Six or more children use the six axis directions; LayoutTree wraps the index for
                // any beyond six.
                default: return new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            }
        }

        // Outward directions for children hanging off an atom holding a bond toward u: equal angles to
        // u and between siblings.
        static Vector3[] TetFill(Vector3 u)
        {
            // Any axis not parallel to u would do; up is swapped for right when u is nearly
            // vertical so the cross product does not collapse toward zero.
            var cr = Vector3.Cross(u, Mathf.Abs(u.y) < .9f ? Vector3.up : Vector3.right).normalized;
            var cr2 = Vector3.Cross(u, cr).normalized;
            var d = new Vector3[3];
            for (int i = 0; i < 3; i++)
            {
                float a = i * 2.0944f;
                // The -1/3 component along u gives each direction the tetrahedral angle to u, and
                // 0.9428 (the square root of 8/9) keeps the result unit length; steps of 2.0944
                // rad (120°) spread the three around u.
                d[i] = u * (-1f / 3) + cr * (0.9428f * Mathf.Cos(a)) + cr2 * (0.9428f * Mathf.Sin(a));
            }
            return d;
        }

        /// <summary>
        /// Depth-first walk that appends each atom to outL with pa set to its parent's index in
        /// outL, or -1 for the root, so a parent always comes before its children.
        /// </summary>
        static void LayoutTree(Nd t, Sp d, Vector3 off, List<LA> outL)
        {
            void Rec(Nd node, Vector3 pos, Vector3 back, int pi)
            {
                // The index is taken before the Add, so it is this node's own position in outL,
                // which its children store as pa.
                int me = outL.Count;
                outL.Add(new LA { e = node.e, p = pos, pa = pi });
                if (node.ch.Length == 0) return;
                // Only the root uses RootDirs; deeper atoms fan out by TetFill around back, the
                // direction pointing toward their parent.
                var u = pi < 0 ? RootDirs(node.ch.Length, d) : TetFill(back);
                for (int i = 0; i < node.ch.Length; i++)
                {
                    var c = node.ch[i];
                    // TetFill yields three directions, so a non-root atom with more than three
                    // children reuses them by index modulo.
                    var dir = u[i % u.Length];
                    // Bond length is 1.25 times the summed radii: O–H gives (0.25 + 0.17) × 1.25 =
                    // 0.525.
                    float bl = (AR(node.e) + AR(c.e)) * 1.25f;
                    Rec(c, pos + dir * bl, -dir, me);
                }
            }

            // The root's back vector is never read, since the root goes through RootDirs.
            Rec(t, off, Vector3.zero, -1);
        }

        /// <summary>
        /// Converts a species key into a centred atom list; an unknown key makes the dictionary
        /// lookup throw KeyNotFoundException.
        /// </summary>
        static List<LA> LayoutSp(string sp)
        {
            var d = Spec[sp];
            var L = new List<LA>();
            if (d.poly)
            {
                // zig-zag chain
                for (int i = 0; i < 8; i++)
                {
                    float x = (i - 3.5f) * 0.75f, y = i % 2 == 1 ? 0.22f : -0.22f;
                    // Each carbon is followed by its two hydrogens, so carbon i sits at index 3i
                    // and bonds to carbon i−1 at 3(i−1); the eight carbons span x from −2.625 to
                    // 2.625.
                    L.Add(new LA { e = "C", p = new Vector3(x, y, 0), pa = i > 0 ? (i - 1) * 3 : -1 });
                    int ci = L.Count - 1;
                    for (int s = -1; s <= 1; s += 2)
                        L.Add(new LA { e = "H", p = new Vector3(x, y + (i % 2 == 1 ? .42f : -.42f), s * .55f), pa = ci });
                }
            }
            else if (d.parts != null)
            {
                for (int k = 0; k < d.parts.Length; k++)
                {
                    int b = L.Count;
                    var g = new List<LA>();
                    // Parts are laid out with a fresh Sp, so bent and pyr flags never apply to
                    // multi-part species.
                    LayoutTree(d.parts[k], new Sp(), d.offs[k], g);
                    // Parent indices are local to the part, so they are shifted by the part's
                    // start index b; part roots keep −1 and get no bond.
                    foreach (var a in g) L.Add(new LA { e = a.e, p = a.p, pa = a.pa < 0 ? -1 : a.pa + b });
                }
            }
            else
            {
                LayoutTree(d.t, d, Vector3.zero, L);
            }
            // centre every built geometry
            var c = Vector3.zero;
            foreach (var a in L) c += a.p;
            // Max(1, …) keeps an empty list from dividing by zero; the loop below then has nothing
            // to shift.
            c /= Mathf.Max(1, L.Count);
            for (int i = 0; i < L.Count; i++) { var a = L[i]; a.p -= c; L[i] = a; }
            return L;
        }

        /// <summary>
        /// Builds one atom sphere and returns as label the key of the newest entry in _letters, or
        /// null when that list is empty.
        /// </summary>
        MeshRenderer AtomL(Transform parent, string sym, float r, out TextMeshPro label)
        {
            var m = Atom(parent, "Atom " + sym, sym, r, false);
            label = _letters.Count > 0 ? _letters[^1].Key : null;
            return m;
        }

        /// <summary>
        /// Instantiates a species under parent: one sphere per atom from LayoutSp, then bond rods,
        /// then the bounding radius.
        /// </summary>
        Mol MkMol(Transform parent, string sp, Dictionary<string, Color> cm = null)
        {
            var L = LayoutSp(sp);
            var m = new Mol { sp = sp, g = Node("Mol " + sp, parent, false).transform };
            foreach (var a in L)
            {
                var col = ElColor(a.e);
                var r = Atom(m.g, "Atom " + a.e, a.e, AR(a.e), false);
                r.transform.localPosition = a.p;
                // An optional colour map overrides the element colour per symbol; the recorded
                // colour c follows the override.
                if (cm != null && cm.TryGetValue(a.e, out var c)) { col = c; Tint(r, c, c * .05f); }
                m.atoms.Add(new MolAtom { e = a.e, r = r, c = col });
            }

            // One bond per atom that has a parent, drawn from the parent's position to the atom's,
            // so a tree of n atoms gets n−1 bonds.
            for (int i = 0; i < L.Count; i++)
                if (L[i].pa >= 0)
                {
                    var b = MeshObj(m.g, "Bond", CylMesh, BondLight, Vector3.one, false);
                    Rod(b.transform, L[L[i].pa].p, L[i].p, .1f);
                }

            // Largest centre distance plus that atom's radius; Arrange uses it to space molecules.
            float rad = 0;
            foreach (var a in L) rad = Mathf.Max(rad, a.p.magnitude + AR(a.e));
            m.rad = rad;
            return m;
        }

        /// <summary>
        /// Parses "H2:2, O2" into [(H2, 2), (O2, 1)]; a missing count means 1, a non-numeric count
        /// throws from int.Parse, and null or empty input yields an empty list.
        /// </summary>
        static List<KeyValuePair<string, int>> ParseSp(string s)
        {
            var l = new List<KeyValuePair<string, int>>();
            if (string.IsNullOrEmpty(s)) return l;
            foreach (var p in s.Split(','))
            {
                var q = p.Split(':');
                l.Add(new KeyValuePair<string, int>(q[0].Trim(), q.Length > 1 ? int.Parse(q[1]) : 1));
            }

            return l;
        }

        /// <summary>
        /// Only creates the empty root and stores cx, the horizontal offset later used to separate
        /// molecule groups.
        /// </summary>
        Reactor MkReactor(Transform parent, float cx)
        {
            var root = Node("Reactor", parent, false).transform;
            return new Reactor { root = root, cx = cx };
        }

        /// <summary>
        /// Destroys every built molecule under the root and resets the lists, the timer t to −1 and
        /// the done/broke flags.
        /// </summary>
        static void ReactorClear(Reactor R)
        {
            ClearChildren(R.root);
            R.re.Clear();
            R.pr.Clear();
            R.fly.Clear();
            R.t = -1;
            R.done = R.broke = false;
        }

        /// <summary>
        /// Lays out molecules in a near-square grid centred on x0.
        /// </summary>
        static void Arrange(Reactor R, List<Mol> list, float x0)
        {
            int n = list.Count;
            if (n == 0) return;
            // Five molecules give 3 columns and 2 rows.
            int cols = Mathf.CeilToInt(Mathf.Sqrt(n)), rows = Mathf.CeilToInt(n / (float)cols);
            float mx = 0;
            foreach (var m in list) mx = Mathf.Max(mx, m.rad);
            // Scale k fits the grid within 4.2 wide and 3.8 tall, capped at 1.5; two molecules of
            // radius 0.6 give stride 1.7 and k = min(1.5, 1.235, 2.235) = 1.235.
            float stride = 2 * mx + 0.5f, k = Mathf.Min(1.5f, Mathf.Min(4.2f / (cols * stride), 3.8f / (rows * stride)));
            for (int i = 0; i < n; i++)
            {
                int c = i % cols, r = i / cols;
                var m = list[i];
                m.g.localPosition = new Vector3(x0 + (c - (cols - 1) / 2f) * stride * k, -(r - (rows - 1) / 2f) * stride * k, 0);
                m.g.localScale = Vector3.one * k;
                // home keeps the arranged position, read after the scale is set.
                m.home = m.g.localPosition;
                m.g.localRotation = Quaternion.Euler(Rnd(-23, 23), Rnd(0, 360), Rnd(-17, 17));
            }
        }

        /// <summary>
        /// Rebuilds the reactor from a reaction: clears it, creates each species as many times as
        /// its count, then places the groups by rx.lay.
        /// </summary>
        void ReactorLoad(Reactor R, Rx rx)
        {
            ReactorClear(R);
            R.rx = rx;
            foreach (var p in ParseSp(rx.re)) for (int i = 0; i < p.Value; i++) R.re.Add(MkMol(R.root, p.Key, rx.cre));
            foreach (var p in ParseSp(rx.pr)) for (int i = 0; i < p.Value; i++) R.pr.Add(MkMol(R.root, p.Key, rx.cpr));
            float cx = R.cx;
            // Takes every second molecule from index k, so reactants 0 and 2 of three go to one
            // side and 1 to the other.
            List<Mol> Even(List<Mol> i, int k) { var j = new List<Mol>(); for (int l = k; l < i.Count; l += 2) j.Add(i[l]); return j; }
            // Merge and split need more than one molecule in the split list; otherwise they fall
            // through to the default left/right placement.
            if (rx.lay == "merge" && R.re.Count > 1)
            {
                Arrange(R, Even(R.re, 0), -cx - .3f);
                Arrange(R, Even(R.re, 1), cx + .3f);
                Arrange(R, R.pr, 0);
            }
            else if (rx.lay == "split" && R.pr.Count > 1)
            {
                Arrange(R, R.re, 0);
                Arrange(R, Even(R.pr, 0), -cx - .3f);
                Arrange(R, Even(R.pr, 1), cx + .3f);
            }
            else if (rx.lay == "same") { Arrange(R, R.re, 0); Arrange(R, R.pr, 0); }
            else { Arrange(R, R.re, -cx); Arrange(R, R.pr, cx); }
            // Products start hidden, so only reactants show after loading.
            foreach (var m in R.pr) m.g.gameObject.SetActive(false);
        }

        /// <summary>
        /// Rebuilds from the stored reaction, which also draws fresh rotations; with no reaction
        /// loaded it does nothing.
        /// </summary>
        void ReactorReset(Reactor R)
        {
            if (R.rx != null) ReactorLoad(R, R.rx);
        }
    }
}
