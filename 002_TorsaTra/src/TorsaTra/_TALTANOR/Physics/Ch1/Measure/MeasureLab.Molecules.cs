/*
 * Builds small 3D molecule models and plays reactions with them. A lazily built table maps formula
 * keys to atom trees, LayoutTree and LayoutSp turn a tree into centred atom positions with parent
 * links, and MkMol makes atom spheres and bond rods from that layout. ReactorLoad parses a
 * reaction's reactant and product strings, makes one molecule per count, arranges the groups in
 * grids and hides the products. ReactorPlay then pairs each product atom with the nearest
 * unclaimed reactant atom of the same element and records one Fly entry per product atom.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Physics.Ch1.Measure {
    public partial class MeasureLab : MonoBehaviour {

        // ==================== 虛擬分子 ====================
        /// <summary>常見元素外觀：半徑（示意）。</summary>
        static float AR(string e) => e switch {
            "H" => 0.17f, "C" => 0.27f, "N" => 0.26f,
            "O" => 0.25f, "Cl" => 0.33f, "I" => 0.40f, "Na" => 0.36f,
            "Mg" => 0.33f, "Ca" or "Ba" => 0.38f, "Ag" => 0.34f,
            _ => 0.32f
        };

        // ==================== 分子佈局（以「根」描述；共價看角度，離子型看三軸） ====================
        static Vector3[] RootDirs(int n, Sp d) {
            // The switch is keyed on the root's child count and returns bond directions. Counts of
            // six or more get the six axis directions, and LayoutTree wraps any extra children
            // with k % dirs.Length.
            switch (n) {
                case 1: return new[] { Vector3.right };
                // Each bent direction has length 1. Their dot product is -0.64 + 0.36 = -0.28,
                // which gives an angle of about 106° between the two bonds.
                case 2: return d.bent
                    ? new[] { new Vector3(0.8f, -0.6f, 0), new Vector3(-0.8f, -0.6f, 0) }
                    : new[] { Vector3.right, Vector3.left };
                // Clone hands out a copy, so a caller that changes the result leaves PYR and PL3
                // as they were.
                case 3: return (Vector3[])(d.pyr ? PYR : PL3).Clone();
                case 4: return (Vector3[])T4.Clone();
                // Five children use the three PL3 directions plus the two z-axis directions.
                case 5: return new[] { PL3[0], PL3[1], PL3[2], Vector3.forward, Vector3.back };
                default: return new[] {
                    Vector3.right, Vector3.left, Vector3.up,
                    Vector3.down, Vector3.forward, Vector3.back };
            }
        }
        /// <summary>第 2、3 個孫（四面體夾角）。</summary>
        static Vector3[] TetFill(Vector3 u) {
            // The reference axis switches to right when u is nearly vertical. Crossing u with an
            // almost parallel axis would give a near-zero vector that cannot be normalized.
            Vector3 a = Vector3.Cross(u,
                Mathf.Abs(u.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
            // b is perpendicular to both u and a, so u, a and b act as an orthogonal frame.
            Vector3 b = Vector3.Cross(u, a).normalized;
            var o = new Vector3[3];
            for (int k = 0; k < 3; k++) {
                // 2.0944 is about 2π/3, which spaces the three directions 120° apart around u.
                float ang = k * 2.0944f;
                // -1/3 along u plus 0.9428 (about √(8/9)) across it gives a unit vector whose dot
                // product with u is -1/3. That is the tetrahedral angle of about 109.5° to the
                // bond back to the parent.
                o[k] = u * (-1f / 3f) + a * (0.9428f * Mathf.Cos(ang))
                                      + b * (0.9428f * Mathf.Sin(ang));
            }
            return o;
        }
        /// <summary>
        /// Appends atoms depth-first in pre-order, so a parent always comes before its children.
        /// Each pa holds the parent's index in outL, or -1 for the root.
        /// </summary>
        static void LayoutTree(Nd t, Sp d, Vector3 off, List<LA> outL) {
            void Rec(Nd node, Vector3 pos, Vector3 back, int pi) {
                // The index is taken before the Add call so the children below can point back to
                // this atom.
                int myIdx = outL.Count;
                outL.Add(new LA { e = node.e, p = pos, pa = pi });
                int n = node.ch.Length;
                if (n == 0) return;
                // Only the root uses the species' bent and pyr flags. Deeper nodes get at most
                // three directions from TetFill, so a fourth child reuses the first direction.
                var dirs = pi < 0 ? RootDirs(n, d) : TetFill(back);
                for (int k = 0; k < n; k++) {
                    var ch = node.ch[k];
                    var u = dirs[k % dirs.Length];
                    // Example: O to H gives (0.25 + 0.17) * 1.25 = 0.525.
                    float dist = (AR(node.e) + AR(ch.e)) * 1.25f;  // 鍵長（示意）
                    // -u is the direction from the child back to this atom, and TetFill builds the
                    // child's own bonds around it.
                    Rec(ch, pos + u * dist, -u, myIdx);
                }
            }
            // The root's zero back vector is never used, because pi < 0 selects RootDirs.
            Rec(t, off, Vector3.zero, -1);
        }

        // ==================== 化學式 → 虛擬分子 ====================
        /// <summary>已收錄物種的結構（名稱沿用化學式）。</summary>
        static Dictionary<string, Sp> Spec {
            // The dictionary is built on the first read and kept in _spec. Later reads return the
            // same instance.
            get {
                if (_spec != null) return _spec;
                var s = new Dictionary<string, Sp>();
                // Writing through the indexer means a repeated key replaces the earlier entry
                // instead of throwing.
                void AddSpec(string key, Nd tree, bool bent = false, bool pyr = false) => s[key] = new Sp { t = tree, bent = bent, pyr = pyr };

                // 單質
                AddSpec("H2",   N("H", N("H")));
                AddSpec("O2",   N("O", N("O")));
                AddSpec("N2",   N("N", N("N")));
                AddSpec("Cl2",  N("Cl", N("Cl")));
                AddSpec("I2",   N("I", N("I")));

                // 二元化合物
                AddSpec("HI",   N("I", N("H")));                      // 直線
                AddSpec("HCl",  N("Cl", N("H")));
                AddSpec("NO",   N("N", N("O")));
                // bent matters only when the root has exactly two children.
                AddSpec("H2O",  N("O", N("H"), N("H")), bent: true);  // V 字
                AddSpec("CO2",  N("C", N("O"), N("O")));              // 直線
                AddSpec("CH4",  N("C", N("H"), N("H"), N("H"), N("H")));
                // pyr matters only when the root has exactly three children, where it selects PYR
                // over PL3.
                AddSpec("NH3",  N("N", N("H"), N("H"), N("H")), pyr: true);
                AddSpec("NaCl", N("Na", N("Cl")));                    // 離子鍵
                AddSpec("NaOH", N("O", N("Na"), N("H")), bent: true);
                AddSpec("MgO",  N("Mg", N("O")));
                AddSpec("Mg",   N("Mg"));
                AddSpec("CaO",  N("Ca", N("O")));
                AddSpec("CaCO3",N("C", N("O", N("Ca")), N("O"), N("O")));

                // 多原子
                AddSpec("PCl5", N("P", N("Cl"), N("Cl"), N("Cl"), N("Cl"), N("Cl")));  // 三角雙錐
                AddSpec("PCl3", N("P", N("Cl"), N("Cl"), N("Cl")), pyr: true);
                AddSpec("FeCl2",N("Fe", N("Cl"), N("Cl")));
                AddSpec("FeCl3",N("Fe", N("Cl"), N("Cl"), N("Cl")));
                AddSpec("Zn",   N("Zn"));
                // The H atoms hang off second-level O nodes, so they are placed by TetFill rather
                // than by RootDirs.
                AddSpec("H2SO4",N("S", N("O", N("H")), N("O", N("H")), N("O"), N("O")));
                AddSpec("ZnSO4",N("S", N("O", N("Zn")), N("O"), N("O"), N("O")));
                AddSpec("AgNO3",N("N", N("O", N("Ag")), N("O"), N("O")));
                AddSpec("AgCl", N("Ag", N("Cl")));                    // 離子鍵
                AddSpec("NaNO3",N("N", N("O", N("Na")), N("O"), N("O")));
                AddSpec("FeSO4",N("S", N("O", N("Fe")), N("O"), N("O"), N("O")));
                AddSpec("FeOH2",N("Fe", N("O", N("H")), N("O", N("H"))));
                AddSpec("Na2SO4",N("S", N("O", N("Na")), N("O", N("Na")), N("O"), N("O")));
                AddSpec("SiCl4",N("Si", N("Cl"), N("Cl"), N("Cl"), N("Cl")));   // 正四面體
                AddSpec("SiOH4",N("Si", N("O", N("H")), N("O", N("H")), N("O", N("H")), N("O", N("H"))));
                AddSpec("CuSO4",N("S", N("O", N("Cu")), N("O"), N("O"), N("O")));
                AddSpec("UREA", N("C", N("O"), N("N", N("H"), N("H")), N("N", N("H"), N("H"))));  // CO(NH2)2
                AddSpec("SO2",  N("S", N("O"), N("O")), bent: true);
                AddSpec("SO3",  N("S", N("O"), N("O"), N("O")));
                AddSpec("NO2",  N("N", N("O"), N("O")), bent: true);
                AddSpec("H2CO3",N("C", N("O"), N("O", N("H")), N("O", N("H"))));  // 碳酸
                AddSpec("HNO3", N("N", N("O"), N("O"), N("O", N("H"))));
                AddSpec("C2H4", N("C", N("C", N("H"), N("H")), N("H"), N("H")));
                AddSpec("CH3Cl",N("C", N("H"), N("H"), N("H"), N("Cl")));          // 正四面體
                AddSpec("CaOH2",N("Ca", N("O", N("H")), N("O", N("H"))));

                AddSpec("NaI",  N("Na"));
                AddSpec("OHI",  N("O", N("H")));
                AddSpec("ClI",  N("Cl"));
                AddSpec("NH4I", N("N", N("H"), N("H"), N("H"), N("H")));
                // Multi-part species give each part its own tree and offset. offs must be at least
                // as long as parts, because LayoutSp indexes it in step.
                s["NH4Cl"] = new Sp { parts = new[] { N("N", N("H"), N("H"), N("H"), N("H")), N("Cl") },
                    offs = new[] { new Vector3(-0.6f, 0, 0), new Vector3(0.95f, 0, 0) } };
                // The Cu root has five children, so its bonds follow the five-direction case of
                // RootDirs.
                s["CuSO45"] = new Sp {   // 膽礬：5H2O 掛在硫酸銅上（四方平面 + 外圍水合）
                    parts = new[] { N("Cu", N("O", N("S", N("O"), N("O"), N("O"))), N("O", N("H"), N("H")),
                        N("O", N("H"), N("H")), N("O", N("H"), N("H")), N("O", N("H"), N("H"))), N("O", N("H"), N("H")) },
                    offs = new[] { Vector3.zero, new Vector3(0, -1.9f, 0.6f) } };
                s["NH4CNO"] = new Sp {      // 氰酸銨
                    parts = new[] { N("N", N("H"), N("H"), N("H"), N("H")), N("C", N("N"), N("O")) },
                    offs = new[] { new Vector3(-0.75f, 0, 0), new Vector3(0.85f, 0, 0) } };
                // No tree is stored here; LayoutSp builds this chain itself from the poly flag.
                s["POLY"] = new Sp { poly = true };   // 合成高分子：聚乙烯長鏈
                _spec = s; return s;
            }
        }

        /// <summary>
        /// Indexing Spec throws KeyNotFoundException for any key not in the table.
        /// </summary>
        static List<LA> LayoutSp(string sp) {
            var S = Spec[sp]; var lst = new List<LA>();
            if (S.poly) {        // 鏈狀烴（乙烯/聚乙烯示意）：碳鏈交錯、每碳兩氫
                // Eight carbons sit at x = (i - 3.5) * 0.75, which runs from -2.625 to 2.625. y
                // alternates between ±0.22 to make a zigzag.
                for (int i = 0; i < 8; i++) {
                    float x = (i - 3.5f) * 0.75f, z = i % 2 == 1 ? 0.22f : -0.22f;
                    // Every carbon adds three entries (itself and two H), so the previous carbon
                    // sits at index (i - 1) * 3.
                    lst.Add(new LA { e = "C", p = new Vector3(x, z, 0), pa = i > 0 ? (i - 1) * 3 : -1 });
                    int me = lst.Count - 1;
                    // k = -1 and 1 put the two H atoms at z = ±0.55. They are pushed a further
                    // 0.42 in y, in the same direction as their carbon's offset.
                    for (int k = -1; k <= 1; k += 2) lst.Add(new LA { e = "H", pa = me,
                        p = new Vector3(x, z + (i % 2 == 1 ? 0.42f : -0.42f), k * 0.55f) });
                }
            } else if (S.parts != null) {
                for (int i = 0; i < S.parts.Length; i++) {
                    // mark shifts a part's local parent indices to indices in lst.
                    int mark = lst.Count;
                    // A fresh Sp leaves bent and pyr false, so each part's root uses the default
                    // directions.
                    var tl = new List<LA>(); LayoutTree(S.parts[i], new Sp(), S.offs[i], tl);
                    foreach (var a in tl) lst.Add(new LA { e = a.e, p = a.p,
                        pa = a.pa < 0 ? -1 : a.pa + mark });
                }
            } else LayoutTree(S.t, S, Vector3.zero, lst);
            var c = Vector3.zero;
            // Subtracting the centroid centres the molecule on its origin. Mathf.Max(1, …) keeps
            // an empty list from dividing by zero.
            foreach (var a in lst) c += a.p; c /= Mathf.Max(1, lst.Count);
            for (int i = 0; i < lst.Count; i++) { var t = lst[i]; t.p -= c; lst[i] = t; }
            return lst;
        }
        Material BondLight => Lit("bond_light", Hex("ced4da", 1f), 0.7f, 0.3f, Color.black);

        // ==================== 原子符號 ====================
        /// <summary>反應編輯用：原子 + 元素符號。</summary>
        MeshRenderer AtomL(Transform parent, string sym, float r, out TextMeshPro label) {
            // The returned label is whichever entry is last in _letters after Atom runs, or null
            // when the list is empty.
            var m = Atom(parent, "Atom " + sym, sym, r, false);
            label = _letters.Count > 0 ? _letters[^1].Key : null;
            return m;
        }

        // ==================== 表現層：一次反應裝在一支「反應瓶」裡 ====================
        Mol MkMol(Transform parent, string sp, Dictionary<string, Color> cm = null) {
            var A = LayoutSp(sp);
            var m = new Mol { sp = sp, g = Node("Mol " + sp, parent, false).transform };
            foreach (var a in A) {
                var ar = Atom(m.g, "Atom " + a.e, a.e, AR(a.e), false);
                ar.transform.localPosition = a.p;
                Color c = ElColor(a.e);
                // Colours from cm replace the element colour and are also applied as a tint, with
                // emission at 5% of that colour.
                if (cm != null && cm.TryGetValue(a.e, out var c2)) { c = c2; Tint(ar, c, c * 0.05f); }
                m.atoms.Add(new MolAtom { e = a.e, r = ar, c = c });
            }
            // Each atom that has a parent gets one rod of radius 0.1, running from the parent's
            // position to its own.
            for (int i = 0; i < A.Count; i++) if (A[i].pa >= 0) {
                var bz = MeshObj(m.g, "Bond", CylMesh, BondLight, Vector3.one, false);
                Rod(bz.transform, A[A[i].pa].p, A[i].p, 0.1f);
            }
            // rad is the farthest atom surface from the centred origin. Arrange uses it to space
            // the molecules.
            float rad = 0; foreach (var a in A) rad = Mathf.Max(rad, a.p.magnitude + AR(a.e));
            m.rad = rad;
            return m;
        }

        /// <summary>
        /// Parses "key:count" pairs separated by commas, and a missing count means 1. Example:
        /// "H2:2, O2" gives (H2, 2) and (O2, 1). int.Parse throws on a count that is not a number.
        /// </summary>
        static List<KeyValuePair<string, int>> ParseSp(string s) {
            var r = new List<KeyValuePair<string, int>>();
            if (string.IsNullOrEmpty(s)) return r;
            foreach (var p in s.Split(',')) {
                var kv = p.Split(':'); r.Add(new KeyValuePair<string, int>(kv[0].Trim(), kv.Length > 1 ? int.Parse(kv[1]) : 1));
            }
            return r;
        }

        Reactor MkReactor(Transform parent, float cx) =>
            new Reactor { root = Node("Reactor", parent, false).transform, cx = cx };
        /// <summary>
        /// Destroys the reactor's children and empties the reactant, product and fly lists, so
        /// ReactorLoad starts from a blank reactor.
        /// </summary>
        static void ReactorClear(Reactor R) {
            ClearChildren(R.root);
            R.re.Clear(); R.pr.Clear(); R.fly.Clear();
            R.t = -1; R.done = false; R.broke = false;
        }
        static void Arrange(Reactor R, List<Mol> list, float x0) {
            int n = list.Count; if (n == 0) return;
            // Example: n = 5 gives cols = ceil(2.24) = 3 and rows = ceil(5 / 3) = 2.
            int cols = Mathf.CeilToInt(Mathf.Sqrt(n)), rows = Mathf.CeilToInt((float)n / cols);
            float rad = 0; foreach (var m in list) rad = Mathf.Max(rad, m.rad);
            // The spacing is the widest molecule's diameter plus a 0.5 gap, and it is shared by
            // every cell.
            float sp = 2 * rad + 0.5f;
            // Scale shrinks the grid so its width fits within 4.2 and its height within 3.8,
            // and never enlarges beyond 1.5. Example: rad 0.6 gives spacing 1.7; with 2 rows,
            // height limits fit to 3.8 / 3.4 ≈ 1.12.
            float fit = Mathf.Min(1.5f, Mathf.Min(4.2f / (cols * sp), 3.8f / (rows * sp)));
            for (int i = 0; i < n; i++) {
                int c = i % cols, rr = i / cols; var m = list[i];
                // Columns are centred on x0, and row 0 sits at the top because of the negated y.
                m.g.localPosition = new Vector3(x0 + (c - (cols - 1) / 2f) * sp * fit,
                    -(rr - (rows - 1) / 2f) * sp * fit, 0);
                m.g.localScale = Vector3.one * fit;
                // home keeps the arranged position so other code can return the molecule to it.
                m.home = m.g.localPosition;
                m.g.localRotation = Quaternion.Euler(Rnd(-23, 23), Rnd(0, 360), Rnd(-17, 17));
            }
        }
        void ReactorLoad(Reactor R, Rx rx) {
            // 從第 o 個起每隔一個取一個
            static List<Mol> Even(List<Mol> l, int o) { var r = new List<Mol>(); for (int i = o; i < l.Count; i += 2) r.Add(l[i]); return r; }
            ReactorClear(R); R.rx = rx;
            // Each species is created as many times as its count.
            foreach (var kv in ParseSp(rx.re)) for (int i = 0; i < kv.Value; i++)
                R.re.Add(MkMol(R.root, kv.Key, rx.cre));
            foreach (var kv in ParseSp(rx.pr)) for (int i = 0; i < kv.Value; i++)
                R.pr.Add(MkMol(R.root, kv.Key, rx.cpr));
            float x = R.cx;
            // With "merge", reactants alternate between a left and a right group and products sit
            // in the centre; "split" is the mirror image. "same" stacks both groups at the centre.
            // Otherwise reactants go to -cx and products to +cx.
            if (rx.lay == "merge" && R.re.Count > 1) { Arrange(R, Even(R.re, 0), -x - .3f); Arrange(R, Even(R.re, 1), x + .3f); Arrange(R, R.pr, 0); }
            else if (rx.lay == "split" && R.pr.Count > 1) { Arrange(R, R.re, 0); Arrange(R, Even(R.pr, 0), -x - .3f); Arrange(R, Even(R.pr, 1), x + .3f); }
            else if (rx.lay == "same") { Arrange(R, R.re, 0); Arrange(R, R.pr, 0); }
            else { Arrange(R, R.re, -x); Arrange(R, R.pr, x); }
            foreach (var m in R.pr) m.g.gameObject.SetActive(false);   // 生成物到反應那一刻才出生
        }
        /// <summary>
        /// Does nothing until a reaction has been loaded.
        /// </summary>
        void ReactorReset(Reactor R) { if (R.rx != null) ReactorLoad(R, R.rx); }

        /// <summary>播放一次：反應物原子逐一對應飛進產物的位置。</summary>
        bool ReactorPlay(Reactor R) {
            // Returns false and changes nothing while a run is in progress.
            if (R.Running) return false;
            // A finished reactor is reloaded first, so the reactant atoms start from their
            // arranged positions again.
            if (R.done) ReactorReset(R);
            // 穿針引線：先把反應物原子 & 產物坑位置定好，再逐一對應飛進去。
            var reA = new List<KeyValuePair<MolAtom, Vector3>>();
            var taken = new HashSet<int>();
            var reScale = new List<float>();   // 反應物原子原半徑（合體進產物用；產物原子可能更小）
            // Scales are divided by the root's world scale to make them root-relative. The 0.0001
            // floor prevents division by zero.
            float s = Mathf.Max(0.0001f, R.root.lossyScale.x);
            foreach (var m in R.re) foreach (var a in m.atoms) {
                // Positions are converted into root-local space so that reactant and product atoms
                // can be compared.
                reA.Add(new KeyValuePair<MolAtom, Vector3>(a, R.root.InverseTransformPoint(a.r.transform.position)));
                reScale.Add(a.r.transform.lossyScale.x / s);
            }

            R.fly.Clear();
            foreach (var m in R.pr) foreach (var a in m.atoms) {
                var tgt = R.root.InverseTransformPoint(a.r.transform.position);
                float ts = a.r.transform.lossyScale.x / s;
                int best = -1; float bd = 1e9f;
                // The matching is greedy and in product order: each product atom takes the nearest
                // unclaimed reactant atom of the same element. An earlier product atom can
                // therefore claim a reactant atom that a later one would have matched more
                // closely.
                for (int i = 0; i < reA.Count; i++) if (!taken.Contains(i) && reA[i].Key.e == a.e) {
                    float d = (reA[i].Value - tgt).sqrMagnitude; if (d < bd) { bd = d; best = i; }
                }
                // A product atom with no match starts 3 units above its target at scale 0.02 and
                // keeps its own colour.
                if (best >= 0) taken.Add(best);
                var c = best >= 0 ? reA[best].Key.c : a.c;
                // A fresh atom with a label does the flying, and the product atom itself is left
                // in place.
                var col = AtomL(R.root, a.e, ts * 0.5f, out var tmp);
                var f = new Fly { r = col, l = tmp, to = tgt, c1 = a.c, c0 = c, s1 = ts,
                    from = best >= 0 ? reA[best].Value : tgt + new Vector3(0, 3, 0),
                    s0 = best >= 0 ? reScale[best] : 0.02f };
                col.transform.localPosition = f.from; col.transform.localScale = Vector3.one * f.s0;
                // The flying atom and its label stay hidden until the animation shows them.
                Tint(col, c, c * 0.05f); col.gameObject.SetActive(false);
                if (tmp) tmp.gameObject.SetActive(false);
                R.fly.Add(f);
            }
            // Setting t to 0 marks the start of a run.
            R.t = 0; R.done = false; R.broke = false;
            return true;
        }

        /// <summary>
        /// Gives a transform's world position in _view's local space.
        /// </summary>
        Vector3 VL(Transform t) => _view.InverseTransformPoint(t.position);   // 局部座標→排版座標
    }
}
