/*
 * Builds ball-and-stick molecule models and the NaCl electrolysis info pane. A lazily filled table
 * maps formula keys to atom trees, multi-part groups or a polymer flag. LayoutSp turns a key into
 * a flat atom list with positions and parent indices, centred on the origin. MkMol creates spheres
 * and bond rods from that list and records a bounding radius, which Arrange uses to scale
 * molecules into a grid. BuildSaInfo creates the molten and brine text blocks and keeps their
 * empty fields and meters for later filling.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis {
    public partial class ElectroLab : MonoBehaviour
    {
        // ---------------- species model ----------------

        static Nd N(string e, params Nd[] ch) => new Nd(e, ch);
        /// <summary>
        /// Built on the first read and cached in _spec. In each tree, N's first argument is an atom
        /// and its children bond to it. The bent and pyr flags only change the directions around
        /// the root atom.
        /// </summary>
        static Dictionary<string, Sp> Spec {
            get {
                if (_spec != null) return _spec;
                var d = new Dictionary<string, Sp>();
                // Assigning through the indexer means a repeated key replaces the earlier entry
                // instead of throwing.
                void S(string f, Nd t, bool bent = false, bool pyr = false) => d[f] = new Sp { t = t, bent = bent, pyr = pyr };
                S("H2", N("H", N("H")));
                S("O2", N("O", N("O")));
                S("N2", N("N", N("N")));
                S("Cl2", N("Cl", N("Cl")));
                S("I2", N("I", N("I")));
                S("HI", N("I", N("H")));
                S("HCl", N("Cl", N("H")));
                S("NO", N("N", N("O")));
                S("H2O", N("O", N("H"), N("H")), bent: true);
                S("CO2", N("C", N("O"), N("O")));
                S("CH4", N("C", N("H"), N("H"), N("H"), N("H")));
                S("NH3", N("N", N("H"), N("H"), N("H")), pyr: true);
                S("NaCl", N("Na", N("Cl")));
                S("NaOH", N("O", N("Na"), N("H")), bent: true);
                S("MgO", N("Mg", N("O")));
                S("Mg", N("Mg"));
                S("CaO", N("Ca", N("O")));
                // Ca hangs off one of the oxygens, not off carbon, so it sits one bond beyond an
                // O.
                S("CaCO3", N("C", N("O", N("Ca")), N("O"), N("O")));
                S("PCl5", N("P", N("Cl"), N("Cl"), N("Cl"), N("Cl"), N("Cl")));
                S("PCl3", N("P", N("Cl"), N("Cl"), N("Cl")), pyr: true);
                S("FeCl2", N("Fe", N("Cl"), N("Cl")));
                S("FeCl3", N("Fe", N("Cl"), N("Cl"), N("Cl")));
                S("Zn", N("Zn"));
                S("H2SO4", N("S", N("O", N("H")), N("O", N("H")), N("O"), N("O")));
                S("ZnSO4", N("S", N("O", N("Zn")), N("O"), N("O"), N("O")));
                S("AgNO3", N("N", N("O", N("Ag")), N("O"), N("O")));
                S("AgCl", N("Ag", N("Cl")));
                S("NaNO3", N("N", N("O", N("Na")), N("O"), N("O")));
                S("FeSO4", N("S", N("O", N("Fe")), N("O"), N("O"), N("O")));
                S("FeOH2", N("Fe", N("O", N("H")), N("O", N("H"))));
                S("Na2SO4", N("S", N("O", N("Na")), N("O", N("Na")), N("O"), N("O")));
                S("SiCl4", N("Si", N("Cl"), N("Cl"), N("Cl"), N("Cl")));
                S("SiOH4", N("Si", N("O", N("H")), N("O", N("H")), N("O", N("H")), N("O", N("H"))));
                S("CuSO4", N("S", N("O", N("Cu")), N("O"), N("O"), N("O")));
                S("UREA", N("C", N("O"), N("N", N("H"), N("H")), N("N", N("H"), N("H"))));
                S("SO2", N("S", N("O"), N("O")), bent: true);
                S("SO3", N("S", N("O"), N("O"), N("O")));
                S("NO2", N("N", N("O"), N("O")), bent: true);
                S("H2CO3", N("C", N("O"), N("O", N("H")), N("O", N("H"))));
                S("HNO3", N("N", N("O"), N("O"), N("O", N("H"))));
                S("C2H4", N("C", N("C", N("H"), N("H")), N("H"), N("H")));
                S("CH3Cl", N("C", N("H"), N("H"), N("H"), N("Cl")));
                S("CaOH2", N("Ca", N("O", N("H")), N("O", N("H"))));
                // Keys such as NaI, OHI, ClI and NH4I hold a single atom or fragment rather than
                // the whole formula.
                S("NaI", N("Na"));
                S("OHI", N("O", N("H")));
                S("ClI", N("Cl"));
                S("NH4I", N("N", N("H"), N("H"), N("H"), N("H")));
                // A multi-part entry lays out each tree on its own with default flags, then shifts
                // it by the offs vector at the same index, so offs needs at least as many entries
                // as parts.
                d["NH4Cl"] = new Sp { parts = new[] { N("N", N("H"), N("H"), N("H"), N("H")), N("Cl") }, offs = new[] { new Vector3(-0.6f, 0, 0), new Vector3(0.95f, 0, 0) } };
                // Cu has six children here (the sulfate oxygen and five waters), so RootDirs falls
                // through to its six-axis case. A seventh water is a separate part offset below
                // and behind.
                d["CuSO45"] = new Sp { parts = new[] { N("Cu", N("O", N("S", N("O"), N("O"), N("O"))), N("O", N("H"), N("H")), N("O", N("H"), N("H")), N("O", N("H"), N("H")), N("O", N("H"), N("H")), N("O", N("H"), N("H"))), N("O", N("H"), N("H")) }, offs = new[] { Vector3.zero, new Vector3(0, -1.9f, 0.6f) } };
                d["NH4CNO"] = new Sp { parts = new[] { N("N", N("H"), N("H"), N("H"), N("H")), N("C", N("N"), N("O")) }, offs = new[] { new Vector3(-0.75f, 0, 0), new Vector3(0.85f, 0, 0) } };
                d["POLY"] = new Sp { poly = true };
                _spec = d;
                return d;
            }
        }

        /// <summary>
        /// Gives the sphere radius for an element symbol, with 0.32 for any symbol not listed. The
        /// same value also sets bond lengths in LayoutTree.
        /// </summary>
        static float AR(string e) {
            switch (e) {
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

        /// <summary>
        /// Picks unit directions for the root's children by child count. The shared PYR, PL3 and T4
        /// arrays are cloned so callers never alter them. Five children give three in-plane
        /// directions plus forward and back. Six or more use the six axes, and extra children wrap
        /// around through k % dirs.Length.
        /// </summary>
        static Vector3[] RootDirs(int n, Sp d) {
            switch (n) {
                case 1: return new[] { Vector3.right };
                case 2: return d.bent ? new[] { new Vector3(0.8f, -0.6f, 0), new Vector3(-0.8f, -0.6f, 0) } : new[] { Vector3.right, Vector3.left };
                case 3: return (Vector3[])(d.pyr ? PYR : PL3).Clone();
                case 4: return (Vector3[])T4.Clone();
                case 5: return new[] { PL3[0], PL3[1], PL3[2], Vector3.forward, Vector3.back };
                default: return new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            }
        }

        /// <summary>
        /// u is the direction back toward the parent. Each result has a component of -1/3 along u
        /// and 0.9428 (about √(8/9)) across it, so for a unit u the results are unit vectors near
        /// 109.5° from u and from each other. The helper axis switches to right when u is nearly
        /// vertical, which keeps the cross product from collapsing to zero.
        /// </summary>
        static Vector3[] TetFill(Vector3 u) {
            var a = Vector3.Cross(u, Mathf.Abs(u.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
            var b = Vector3.Cross(u, a).normalized; var o = new Vector3[3];
            for (int i = 0; i < 3; i++) { float th = i * 2f * Mathf.PI / 3f; o[i] = u * -1f / 3f + a * (0.9428f * Mathf.Cos(th)) + b * (0.9428f * Mathf.Sin(th)); }
            return o;
        }

        /// <summary>
        /// Adds atoms depth-first, each before its children, so a parent index pa is always smaller
        /// than the child's own index.
        /// </summary>
        static void LayoutTree(Nd t, Sp d, Vector3 off, List<LA> outL) {
            void Rec(Nd node, Vector3 pos, Vector3 back, int pi) {
                int self = outL.Count;
                outL.Add(new LA { e = node.e, p = pos, pa = pi });
                if (node.ch.Length == 0) return;
                // Only the root (pi < 0) uses the species flags. Deeper atoms spread their
                // children tetrahedrally away from the bond they came in on, and only three slots
                // exist before wrapping.
                var dirs = pi < 0 ? RootDirs(node.ch.Length, d) : TetFill(back);
                for (int k = 0; k < node.ch.Length; k++) {
                    var c = node.ch[k]; var u = dirs[k % dirs.Length];
                    // Bond length is the sum of the two radii times 1.25. For O–H that is (0.25 +
                    // 0.17) × 1.25 = 0.525.
                    float L = (AR(node.e) + AR(c.e)) * 1.25f;
                    Rec(c, pos + u * L, -u, self);
                }
            }
            // The root has no parent, so its back vector is never read.
            Rec(t, off, Vector3.zero, -1);
        }

        /// <summary>
        /// Indexing Spec with a key it lacks throws KeyNotFoundException.
        /// </summary>
        static List<LA> LayoutSp(string sp) {
            var d = Spec[sp]; var list = new List<LA>();
            if (d.poly) {
                // 8 carbons zigzag in the XY plane, two hydrogens on each carbon.
                for (int i = 0; i < 8; i++) {
                    // Carbons are spaced 0.75 apart and centred on x, so i = 0 gives -2.625 and i
                    // = 7 gives 2.625. Odd carbons sit at +0.22 and even ones at -0.22.
                    float x = (i - 3.5f) * 0.75f, y = (i % 2 == 1) ? 0.22f : -0.22f;
                    // Each carbon is followed by its two hydrogens, so carbon i sits at index 3i
                    // and its predecessor at (i-1)*3.
                    list.Add(new LA { e = "C", p = new Vector3(x, y, 0), pa = i > 0 ? (i - 1) * 3 : -1 });
                    int ci = list.Count - 1;
                    // Hydrogens go further out on the same side as their carbon's offset, one at z
                    // = -0.55 and one at z = +0.55.
                    for (int s = -1; s <= 1; s += 2) list.Add(new LA { e = "H", p = new Vector3(x, y + ((i % 2 == 1) ? 0.42f : -0.42f), s * 0.55f), pa = ci });
                }
            } else if (d.parts != null) {
                for (int p = 0; p < d.parts.Length; p++) {
                    // Each part's parent indices start from zero, so they are shifted by the count
                    // already in the combined list. Roots stay at -1.
                    int off = list.Count;
                    var tmp = new List<LA>(); LayoutTree(d.parts[p], new Sp(), d.offs[p], tmp);
                    foreach (var a in tmp) list.Add(new LA { e = a.e, p = a.p, pa = a.pa < 0 ? -1 : a.pa + off });
                }
            } else LayoutTree(d.t, d, Vector3.zero, list);
            // Subtracting the mean position centres the model. Mathf.Max(1, …) avoids dividing by
            // zero on an empty list.
            var c0 = Vector3.zero; foreach (var a in list) c0 += a.p; c0 /= Mathf.Max(1, list.Count);
            for (int i = 0; i < list.Count; i++) { var a = list[i]; a.p -= c0; list[i] = a; }
            return list;
        }

        Material BondLight => Lit("bond_light", Hex("ced4da"), 0.7f);

        // ---------------- molecule actor ----------------

        MeshRenderer AtomL(Transform parent, string sym, float r, out TextMeshPro label) {
            // Returns as the label the key of the newest _letters entry, or null when _letters is
            // empty.
            var a = Atom(parent, "Atom " + sym, sym, r); label = _letters.Count > 0 ? _letters[_letters.Count - 1].Key : null; return a;
        }

        Mol MkMol(Transform parent, string sp, Dictionary<string, Color> cm = null) {
            var layout = LayoutSp(sp);
            var m = new Mol { sp = sp, g = Node("Mol " + sp, parent).transform };
            foreach (var a in layout) {
                var r = Atom(m.g, "Atom " + a.e, a.e, AR(a.e));
                r.transform.localPosition = a.p;
                var c = ElColor(a.e);
                // A colour from cm replaces the element colour and tints the sphere. The stored
                // MolAtom colour is whichever one was used.
                if (cm != null && cm.TryGetValue(a.e, out var c2)) { c = c2; Tint(r, c, c * 0.05f); }
                m.atoms.Add(new MolAtom { e = a.e, r = r, c = c });
            }
            for (int k = 0; k < layout.Count; k++) {
                // Atoms with a negative parent index are roots and get no bond. Every other atom
                // gets one rod to its parent, so multi-part species stay as separate, unbonded
                // pieces.
                if (layout[k].pa < 0) continue;
                var b = MeshObj(m.g, "Bond", CylMesh, BondLight).transform;
                Rod(b, layout[layout[k].pa].p, layout[k].p, 0.10f);
            }
            // rad is the furthest atom surface from the centre in local, unscaled units. Arrange
            // uses it to size grid cells.
            float rad = 0; foreach (var a in layout) rad = Mathf.Max(rad, a.p.magnitude + AR(a.e));
            m.rad = rad;
            return m;
        }

        /// <summary>
        /// Reads comma-separated key:count pairs, with a missing count meaning 1. For example,
        /// "H2:2, O2" gives (H2, 2) and (O2, 1). Null or empty input gives an empty list, and a
        /// non-numeric count makes int.Parse throw.
        /// </summary>
        static List<KeyValuePair<string, int>> ParseSp(string s) {
            var r = new List<KeyValuePair<string, int>>();
            if (string.IsNullOrEmpty(s)) return r;
            foreach (var p in s.Split(',')) { var a = p.Split(':'); r.Add(new KeyValuePair<string, int>(a[0].Trim(), a.Length > 1 ? int.Parse(a[1]) : 1)); }
            return r;
        }

        Reactor MkReactor(Transform parent, float cx) => new Reactor { root = Node("Reactor", parent).transform, cx = cx };
        /// <summary>
        /// Removes the reactor's child objects, empties its three lists, sets t back to -1 and
        /// clears both flags.
        /// </summary>
        static void ReactorClear(Reactor R) { ClearChildren(R.root); R.re.Clear(); R.pr.Clear(); R.fly.Clear(); R.t = -1; R.done = false; R.broke = false; }

        /// <summary>
        /// Uses a near-square grid. For n = 5, cols = 3 and rows = 2. With the largest rad at 1,
        /// cell = 2.5 and f = min(1.5, 4.2/7.5, 3.8/5) = 0.56, so the grid fits a 4.2 by 3.8 area
        /// and is never scaled above 1.5.
        /// </summary>
        static void Arrange(Reactor R, List<Mol> list, float x0) {
            int n = list.Count; if (n == 0) return;
            int cols = Mathf.CeilToInt(Mathf.Sqrt(n)), rows = Mathf.CeilToInt((float)n / cols);
            float rad = 0; foreach (var m in list) rad = Mathf.Max(rad, m.rad);
            float cell = 2 * rad + 0.5f; float f = Mathf.Min(1.5f, Mathf.Min(4.2f / (cols * cell), 3.8f / (rows * cell)));
            for (int i = 0; i < n; i++) {
                int c = i % cols, r = i / cols; var m = list[i];
                // Grid cells are centred on x0 and on y = 0, and rows grow downward through the
                // negated y.
                m.g.localPosition = new Vector2(x0 + (c - (cols - 1) / 2f) * cell * f, -(r - (rows - 1) / 2f) * cell * f);
                // home keeps the grid slot after scaling, and the random tilt is applied
                // afterwards.
                m.g.localScale = Vector3.one * f; m.home = m.g.localPosition;
                m.g.localRotation = Quaternion.Euler(Rnd(-23, 23), Rnd(0, 360), Rnd(-17, 17));
            }
        }


        /// <summary>
        /// Builds pane 1 with two sibling groups, molten and brine, under one header. The fields
        /// created with empty text are stored so other code can fill them later.
        /// </summary>
        void BuildSaInfo(Transform content) {
            var v = VBox(content, 12, "Salt Info");
            InfoHeader(v, "৮.৩.২ · Electrolysis of NaCl", ElectroContent.PartTags[1], "সোডিয়াম ক্লোরাইডের তড়িৎ বিশ্লেষণ");

            _moInfo = VBox(v, 12, "Molten Blocks");
            {
                var b = InfoBlock(_moInfo, "Intro");
                InfoText(b, "<b>২NaCl(l) → ২Na(s) + Cl<sub>2</sub>(g)</b>", 19, CGold, "Equation");
                InfoText(b, "চিনামাটির পাত্রে গলিত NaCl, তাতে দুটি গ্রাফাইট দণ্ড। ব্যাটারির <b>ধনাত্মক প্রান্তে যুক্ত দণ্ড অ্যানোড</b>, <b>ঋণাত্মক প্রান্তে যুক্ত দণ্ড ক্যাথোড</b>। অ্যানোড টানে ঋণাত্মক আয়ন (অ্যানায়ন), ক্যাথোড টানে ধনাত্মক আয়ন (ক্যাটায়ন)।", 17, CInk, "Body");
                var c = Block(_moInfo, "Rods", "দুই দণ্ডে যা ঘটছে");
                InfoText(c, "<color=#FF8787><b>অ্যানোড (+) · জারণ:</b></color> Cl<sup>−</sup> → ½Cl<sub>2</sub> + e<sup>−</sup>\n<color=#74C0FC><b>ক্যাথোড (−) · বিজারণ:</b></color> Na<sup>+</sup> + e<sup>−</sup> → Na", 17, CInk, "Body");
                // The list is cleared first, so rebuilding the pane does not pile up meters. They
                // are added in the order Cl2, Na, then electrons.
                _moMeters.Clear();
                _moMeters.Add(MakeMeter(c, "তৈরি Cl<sub>2</sub> অণু", Hex("c0eb75")));
                _moMeters.Add(MakeMeter(c, "তৈরি Na পরমাণু", Hex("ced4da")));
                _moMeters.Add(MakeMeter(c, "তারে যাওয়া e<sup>−</sup>", Hex("ffd43b")));
                _moRatio = InfoText(c, "", 14, CMuted, "Ratio");
                var d = Block(_moInfo, "Litmus", "লিটমাস দিয়ে ক্লোরিন শনাক্ত");
                InfoText(d, "ক্লোরিন পানির সাথে বিক্রিয়া করে এসিড বানায়, তাই ভেজা নীল লিটমাস লাল হয়:\n<color=#FFD43B>Cl<sub>2</sub> + H<sub>2</sub>O → HCl + HOCl</color>", 16, CInk, "Body");
            }

            // The brine group keeps separate equation and note fields for the anode and cathode,
            // plus one more field, _brLeftT.
            _brInfo = VBox(v, 12, "Brine Blocks");
            {
                var b = InfoBlock(_brInfo, "Intro");
                InfoText(b, "<b>দ্রবণে আয়ন বেশি, কে চার্জমুক্ত হবে?</b>", 19, CGold, "Title");
                InfoText(b, "গাঢ় NaCl দ্রবণে <b>Na<sup>+</sup>, Cl<sup>−</sup></b> তো আছেই, পানির সামান্য আয়নিত অংশ থেকে <b>H<sup>+</sup>, OH<sup>−</sup></b>-ও আছে। ক্যাথোডে যায় Na<sup>+</sup> আর H<sup>+</sup>, অ্যানোডে যায় Cl<sup>−</sup> আর OH<sup>−</sup>। কে চার্জমুক্ত হবে তা নির্ভর করে তিনটি বিষয়ে: <b>সারিতে অবস্থান</b>, <b>ঘনমাত্রা</b>, আর <b>তড়িৎদ্বারের প্রকৃতি</b>।\n<color=#FFD43B>NaCl → Na<sup>+</sup> + Cl<sup>−</sup>    H<sub>2</sub>O ⇌ H<sup>+</sup> + OH<sup>−</sup></color>", 16, CInk, "Body");
                var c = Block(_brInfo, "Now", "এখন যা ঘটছে");
                InfoText(c, "<color=#FF8787><b>অ্যানোড (+)</b></color>", 16, CInk, "Anode");
                _brAn = InfoText(c, "", 17, CGold, "Anode Eq");
                _brAnX = InfoText(c, "", 14, CMuted, "Anode Note");
                InfoText(c, "<color=#74C0FC><b>ক্যাথোড (−)</b></color>", 16, CInk, "Cathode");
                _brCa = InfoText(c, "", 17, CGold, "Cathode Eq");
                _brCaX = InfoText(c, "", 14, CMuted, "Cathode Note");
                _brLeftT = InfoText(c, "", 16, CInk, "Left");
            }

            Memo(v);
            // The pane is stored in slot 1 of _panes, the same index used for the part tag in the
            // header.
            _panes[1] = v.gameObject;
        }

    }
}
