/*
 * Builds and shows the molecule for the isotope-mass challenge. It scores the molecule's total
 * mass against the current target, turns atom counts into a bonded graph, and places the atoms in
 * 3D. It drives pooled atom and bond objects, animates them each frame, and answers clicks on
 * atoms. LayoutMolecule reads the `_mol` counts and fills `_mGraph` through BuildGraph, then
 * Geometry or FloatLayout fills the positions. BuildSticks turns `_mGraph` into `_sticks` before
 * PlaceBonds uses them, and `_mGoal`, `_mPop` and `_mAtomType` are written per pool slot.
 * UpdateMolecule then eases each slot toward `_mGoal` and re-places the bonds every frame.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.Isotope
{
    public partial class IsotopeLab : MonoBehaviour
    {
        /// <summary>
        /// Compares the molecule's mass total with the current challenge target and updates the
        /// status, score and highlight colours; `met` stays false while the molecule is empty.
        /// </summary>
        void ChallengeUI(float total)
        {
            var c = IsotopeContent.Challenges[_ci];
            SetText(_cTarget, IsotopeContent.Num(c.m, 1));
            bool met = false;
            if (_mol.Count == 0) SetText(_cStat, "বাম পাশের পরমাণুতে চেপে শুরু করুন।");
            else
            {
                // The difference is rounded to one decimal before the test, so a total within
                // about 0.05 of the target counts as a match: target 18.0 and total 18.04 give
                // round(0.4)/10 = 0. A total of 17.0 gives d = -1.0 and the "still short" message.
                float d = Mathf.Round((total - c.m) * 10f) / 10f;
                if (Mathf.Abs(d) < 0.01f)
                {
                    met = true;
                    // `_cDone` makes each target count toward `_cWin` and flash only once, even
                    // though this runs on every update while the match holds.
                    if (!_cDone)
                    {
                        _cDone = true; _cWin++;
                        if (Application.isPlaying) ShowFlash("মিলে গেছে!", "চেনা অণু: " + c.answer, 2.6f);
                    }
                    SetText(_cStat, "<color=#5FD394>মিলে গেছে!</color> বাস্তবে এই ভরের চেনা অণু: " + c.answer);
                }
                else SetText(_cStat, d < 0 ? "এখন " + IsotopeContent.Num(total, 1) + ", আরও " + IsotopeContent.Num(-d, 1) + " বাকি।"
                    : "এখন " + IsotopeContent.Num(total, 1) + ", " + IsotopeContent.Num(d, 1) + " বেশি হয়ে গেছে।");
            }
            // The score line stays empty until the first win.
            SetText(_cScore, _cWin > 0 ? "পেরেছেন " + IsotopeContent.Bn(_cWin) + "টি" : "");
            if (_chalStroke) _chalStroke.color = met ? CGood : CAccent;
            if (_cTarget) _cTarget.color = met ? CGood : CAccent;
        }

        void NewChallenge()
        {
            // Random.Range with ints excludes its maximum, so the offset is 1 to Length-1 and the
            // same challenge does not come up twice in a row. With 5 challenges and `_ci` = 2,
            // offsets 1..4 give 3, 4, 0 or 1.
            _ci = (_ci + 1 + Random.Range(0, IsotopeContent.Challenges.Length - 1))
                  % IsotopeContent.Challenges.Length;
            _cDone = false;
            if (_clueGo) _clueGo.SetActive(false); // a fresh target, the old clue is not for it
            // Each new target starts from an empty molecule.
            _mol.Clear();
            RenderMolecule(false);
        }

        void ShowClue()
        {
            if (!_clueGo) return;
            _clueGo.SetActive(true);
            SetText(_cClue, "ইঙ্গিত: " + IsotopeContent.Challenges[_ci].clue);
        }

        /// <summary>
        /// Expands the atom counts into one entry per atom and builds a bond graph. It lays out the
        /// atoms as a bonded molecule or a loose floating cloud, then syncs the pooled atom
        /// objects. With `pop` in play mode, newly shown atoms fly in and grow instead of appearing
        /// in place.
        /// </summary>
        void LayoutMolecule(bool pop)
        {
            // One list entry per atom, in the enumeration order of `_mol`; {C:1, H:4} becomes one
            // carbon index followed by four hydrogen indices. Pool slot i shows types[i].
            var types = new List<int>();
            foreach (var kv in _mol)
            {
                int ai = IsotopeContent.AtomIndex(kv.Key);
                for (int k = 0; k < kv.Value; k++) types.Add(ai);
            }
            // If there are more atoms than the pool holds, the rest are left out
            // instead of breaking.
            int n = Mathf.Min(types.Count, AtomPool);
            var pos = new Vector3[n];
            _mGraph.Clear();
            _molWhy = "";
            _molValid = true;
            _molFloat = false;
            // With zero or one atom there are no bonds to find; a single atom stays at the origin
            // because the new array is zeroed.
            if (types.Count > 1)
            {
                int[] val;
                _molValid = BuildGraph(types, types.Count, _mGraph, out val, out _molWhy);
                // A valid graph with atoms past the pool limit still falls to the floating layout,
                // since its bonds would refer to atoms that have no object.
                if (_molValid && types.Count <= AtomPool)
                {
                    Geometry(types, n, val, pos);
                }
                else
                {
                    // Not a formula that makes chemical sense, but still worth
                    // showing, to compare against a real one.
                    _mGraph.Clear();      // would arrange everything around wrongly bonded atoms
                    _molFloat = true;
                    FloatLayout(n, pos);
                }
            }

            BuildSticks();

            // How much space it needs, to scale to fit the bracket.
            float extent = 0.5f;
            for (int i = 0; i < n; i++) extent = Mathf.Max(extent, pos[i].magnitude + AtomR(types[i]));
            // Scale to fit: an extent of 4.8 gives 3.6 / 4.8 = 0.75, while anything within 3.6
            // keeps scale 1.
            _molFitGoal = Mathf.Min(1f, 3.6f / extent);
            // The scale jumps straight to its goal in the editor or without pop; otherwise
            // UpdateMolecule eases `_molFit` toward it.
            if (!Application.isPlaying || !pop) _molFit = _molFitGoal;

            for (int i = 0; i < _mAtoms.Count; i++)
            {
                var a = _mAtoms[i];
                if (i >= n) { if (a.gameObject.activeSelf) a.gameObject.SetActive(false); continue; }
                int t = types[i];
                // A slot counts as already shown only if it was active and held the same element;
                // a slot that changes element is treated as new.
                bool wasOn = a.gameObject.activeSelf && _mAtomType[i] == t;
                a.gameObject.SetActive(true);
                // The material is only reassigned when the element changed or the slot was off, so
                // unchanged atoms keep theirs.
                if (_mAtomType[i] != t || a.sharedMaterial == null || !wasOn) a.sharedMaterial = AtomMat(t);
                if (i < _mLabels.Count && _mLabels[i])
                {
                    string s = IsotopeContent.MolAtoms[t].sym;
                    var l = _mLabels[i];
                    if (TMP_Settings.defaultFontAsset && l.font != TMP_Settings.defaultFontAsset) l.font = TMP_Settings.defaultFontAsset;
                    l.fontStyle = FontStyles.Bold;
                    l.text = s;
                    // H, S and Cl labels get the darker text colour; every other symbol is white.
                    l.color = s == "H" || s == "S" || s == "Cl" ? Hex("1b2430", 1f) : Color.white;
                    // Two-letter symbols such as Cl or Na get a smaller font so they fit the
                    // sphere.
                    l.fontSize = s.Length > 1 ? 4f : 4.8f;
                }
                _mAtomType[i] = t;
                _mGoal[i] = pos[i];

                // New atoms start 2.5 units away in a random direction at zero scale;
                // UpdateMolecule moves them to `_mGoal` and grows them while `_mPop` counts down.
                if (!wasOn && pop && Application.isPlaying)
                {
                    _mPop[i] = 1f;
                    a.transform.localPosition = pos[i] + Random.onUnitSphere * 2.5f;
                    a.transform.localScale = Vector3.zero;
                }
                else
                {
                    _mPop[i] = 0f;
                    // In play mode, an atom that was already shown keeps its current position, so
                    // UpdateMolecule slides it to the new goal instead of snapping.
                    if (!Application.isPlaying || !wasOn) a.transform.localPosition = pos[i];
                    a.transform.localScale = Vector3.one * (AtomR(t) * 2f);
                }
            }
            // One bond object per stick; a double bond uses two objects, and pool objects past the
            // stick count are hidden.
            for (int i = 0; i < _mBonds.Count; i++) _mBonds[i].gameObject.SetActive(i < _sticks.Count);
            PlaceBonds();

            if (_molGroup) _molGroup.localScale = Vector3.one * _molFit;
            // Tells how many atoms were left out, for example 2 when the molecule has AtomPool + 2
            // atoms.
            SetLabel(_molMore, types.Count > AtomPool ? "আরও " + IsotopeContent.Bn(types.Count - AtomPool) + "টি পরমাণু…" : "", Hex("a7b4d6", 1f));
        }

        // Valence electrons, used to work out how many lone pairs an atom
        // still has once its bonds are placed.
        static int ValenceElectrons(string s)
        {
            switch (s)
            {
                case "C": return 4; case "N": return 5; case "O": return 6; case "S": return 6;
                default: return 1; // the rest all bond singly to one neighbour
            }
        }

        // S's valence is not fixed the way the others are, so it is passed in
        // and several values are tried.
        static int BaseValence(string s, int sv)
        {
            switch (s)
            {
                // Only sulfur's valence varies; BuildGraph passes 2, 4 or 6 in turn.
                case "C": return 4; case "N": return 3; case "O": return 2; case "S": return sv;
                default: return 1;
            }
        }

        // Whether these atoms can be bonded into one connected molecule, and
        // which bonds it would take.
        static bool BuildGraph(List<int> types, int n, List<MBond> outBonds, out int[] val, out string why)
        {
            // On failure `why` carries the first reason found and `val` stays all zeros; on
            // success `val` holds the valences used.
            why = "";
            val = new int[n];

            bool hasS = false, hasO = false;
            for (int i = 0; i < n; i++) { string s = IsotopeContent.MolAtoms[types[i]].sym; hasS |= s == "S"; hasO |= s == "O"; }
            // With oxygen present, sulfur tries its higher valences first (6, then 4, then 2);
            // without oxygen it tries 2 first. The first valence that builds a full graph wins.
            int[] svs = !hasS ? new[] { 2 } : hasO ? new[] { 6, 4, 2 } : new[] { 2, 4, 6 };

            string fail = null;
            foreach (int sv in svs)
            {
                int[] v = new int[n];
                int total = 0;
                for (int i = 0; i < n; i++) { v[i] = BaseValence(IsotopeContent.MolAtoms[types[i]].sym, sv); total += v[i]; }
                // Every bond uses one valence unit at each end, so an odd sum cannot work: C with
                // three H sums to 4 + 3 = 7.
                if (total % 2 == 1) { if (fail == null) fail = "সব পরমাণুর যোজ্যতার যোগফল বিজোড় (" + IsotopeContent.Bn(total) + "), তাই সব বন্ধন জোড়া মেলে না।"; continue; }
                // Joining n atoms needs at least n-1 bonds, so at least 2(n-1) valence units.
                // Water has 1 + 1 + 2 = 4, which meets 2 × 2 exactly.
                if (total < 2 * (n - 1)) { if (fail == null) fail = "যোজ্যতা কম: " + IsotopeContent.Bn(n) + "টি পরমাণু একসাথে জুড়তে যোজ্যতার যোগফল কমপক্ষে " + IsotopeContent.Bn(2 * (n - 1)) + " লাগে, আছে " + IsotopeContent.Bn(total) + "।"; continue; }

                // Strategies 0, 1 and 2 differ only in how single-valence atoms pick their partner
                // inside TryBuild.
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    outBonds.Clear();
                    if (TryBuild(types, v, n, attempt, outBonds)) { val = v; return true; }
                }
                // Only the first failure is kept, so the message explains the first valence choice
                // tried.
                if (fail == null) fail = "যোজ্যতা অনুযায়ী সব পরমাণুকে একসাথে জোড়া যায় না।";
            }
            outBonds.Clear();
            why = fail ?? "";
            return false;
        }

        // Where an element stands in the preference list, so that an element
        // not on the list is the least preferred option rather than out of
        // bounds.
        static int PrefRank(string[] pref, string s)
        {
            // Position in the list is the rank, so a lower rank is preferred; an absent element
            // ranks after every listed one.
            int i = System.Array.IndexOf(pref, s);
            return i >= 0 ? i : pref.Length;
        }

        /// <summary>
        /// Builds bonds in three stages and succeeds only if every atom's valence is used exactly.
        /// First it builds a tree of the atoms with valence 2 or more. Then it hangs each
        /// single-valence atom on that tree. Last, it repeatedly upgrades bonds to double or triple
        /// and adds extra bonds between heavy atoms that both have free valence.
        /// </summary>
        static bool TryBuild(List<int> types, int[] val, int n, int strategy, List<MBond> bonds)
        {
            // `f` is the free valence left per atom; it is a copy, so `val` keeps the full
            // valences for Geometry.
            int[] f = (int[])val.Clone();
            var heavy = new List<int>();
            var hyd = new List<int>();
            // Atoms with valence 1 never join `connected`, so after the start they can only bond
            // to heavy atoms, never to each other.
            for (int i = 0; i < n; i++) { if (val[i] >= 2) heavy.Add(i); else hyd.Add(i); }
            if (heavy.Count == 0)
            {
                // Two lone hydrogens still join: H2.
                if (n != 2) return false;
                // Any pair of single-valence atoms joins this way, not only two hydrogens.
                bonds.Add(new MBond { a = 0, b = 1, order = 1 });
                return true;
            }

            // Highest valence first, then by index on ties, so the root is the most bonded-capable
            // atom and the order is repeatable.
            heavy.Sort((x, y) => val[y] != val[x] ? val[y].CompareTo(val[x]) : x.CompareTo(y));
            var connected = new List<int> { heavy[0] };
            int lastC = IsotopeContent.MolAtoms[types[heavy[0]]].sym == "C" ? heavy[0] : -1;
            for (int h = 1; h < heavy.Count; h++)
            {
                int i = heavy[h];
                string s = IsotopeContent.MolAtoms[types[i]].sym;
                int best = -1, bestScore = int.MinValue;
                foreach (int j in connected)
                {
                    if (f[j] <= 0) continue;
                    string js = IsotopeContent.MolAtoms[types[j]].sym;
                    // The score favours partners with more free valence (10 per unit) and mixing
                    // elements (+6). Joining a C with 3 free to a new O scores 36, while another O
                    // with 1 free scores 10 + 0 - 40 = -30.
                    int sc = f[j] * 10;
                    if (js != s) sc += 6;
                    if (s == "O" && js == "O") sc -= 40; // no O-O termini in these molecules
                    // A bonus of 60 outranks every other score term, so a new C attaches to the C
                    // placed just before it whenever that C still has free valence.
                    if (s == "C" && j == lastC) sc += 60; // chain runs in reading order
                    if (sc > bestScore) { bestScore = sc; best = j; }
                }
                // No connected atom has free valence left, so this heavy atom cannot join and the
                // attempt fails.
                if (best < 0) return false;
                bonds.Add(new MBond { a = best, b = i, order = 1 });
                f[best]--; f[i]--;
                connected.Add(i);
                if (s == "C") lastC = i;
            }

            foreach (int h in hyd)
            {
                // Hydrogen uses HPrefAlt only on strategy 1; other single-valence atoms always use
                // XPref.
                var pref = IsotopeContent.MolAtoms[types[h]].sym == "H"
                    ? (strategy == 1 ? HPrefAlt : HPref) : XPref;
                int best = -1, bestKey = int.MaxValue;
                foreach (int j in connected)
                {
                    if (f[j] <= 0) continue;
                    string s = IsotopeContent.MolAtoms[types[j]].sym;
                    // Strategy 2 ignores the element and picks the most free valence. The others
                    // let the preference rank dominate (100 per rank step) and break ties toward
                    // more free valence, keeping the earlier atom on an exact tie.
                    int key = strategy == 2 ? -f[j] : PrefRank(pref, s) * 100 - f[j];
                    if (key < bestKey) { bestKey = key; best = j; }
                }
                if (best < 0) return false;
                bonds.Add(new MBond { a = best, b = h, order = 1 });
                f[best]--; f[h]--;
            }

            // Each pass first soaks up free valence with multiple bonds. Only if two unbonded
            // heavy atoms are both still free does it add a bond between them, closing a ring. The
            // 200 cap bounds the loop.
            for (int pass = 0; pass < 200; pass++)
            {
                Upgrade(bonds, f);
                int a1 = -1, a2 = -1;
                // Takes the first pair in heavy-list order and stops the outer loop as soon as one
                // is found.
                for (int h = 0; h < heavy.Count && a1 < 0; h++)
                    for (int g = h + 1; g < heavy.Count; g++)
                    {
                        int i = heavy[h], o = heavy[g];
                        if (f[i] > 0 && f[o] > 0 && !Bonded(bonds, i, o)) { a1 = i; a2 = o; break; }
                    }
                if (a1 < 0) break;
                bonds.Add(new MBond { a = a1, b = a2, order = 1 });
                f[a1]--; f[a2]--;
            }
            // Leftover free valence means this strategy could not use all bonds, so the caller
            // tries the next one.
            foreach (int free in f) if (free != 0) return false;
            return true;
        }

        /// <summary>
        /// Checks for a bond in either direction.
        /// </summary>
        static bool Bonded(List<MBond> bonds, int x, int y)
        {
            foreach (var b in bonds) if ((b.a == x && b.b == y) || (b.a == y && b.b == x)) return true;
            return false;
        }

        // Turns single bonds into doubles and triples while both ends still have
        // free valence, to use up the whole budget. Done repeatedly rather than
        // in one pass so that making one bond a double does not block a
        // neighbouring bond from becoming one too.
        static void Upgrade(List<MBond> bonds, int[] f)
        {
            // Greedy by combined free valence. In CO2 after single bonds, C has 2 free and each O
            // has 1, so the first C–O bond has pool 3 and becomes double, leaving C with 1. The
            // second C–O then has pool 2 and also becomes double. A bond is never raised past
            // triple.
            while (true)
            {
                int besti = -1, bestPool = 0;
                for (int i = 0; i < bonds.Count; i++)
                {
                    var b = bonds[i];
                    if (b.order >= 3) continue;
                    if (f[b.a] <= 0 || f[b.b] <= 0) continue;
                    int pool = f[b.a] + f[b.b];
                    if (pool > bestPool) { bestPool = pool; besti = i; }
                }
                if (besti < 0) return;
                var m = bonds[besti];
                m.order++;
                bonds[besti] = m;
                f[m.a]--; f[m.b]--;
            }
        }

        /// <summary>
        /// Unit directions for d bonds plus lone pairs: a line for 2, a flat triangle for 3, a
        /// tetrahedron for 4, a trigonal bipyramid for 5 and an octahedron for 6. Larger counts are
        /// spread evenly over a sphere.
        /// </summary>
        static Vector3[] Ideal(int d)
        {
            switch (d)
            {
                case 1: return new[] { Vector3.right };
                case 2: return new[] { Vector3.right, Vector3.left };
                case 3:
                    var tri = new Vector3[3];
                    for (int k = 0; k < 3; k++) { float a = k * 120f * Mathf.Deg2Rad; tri[k] = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f); }
                    return tri;
                case 4:
                    float s = 1f / Mathf.Sqrt(3f);
                    return new[] { new Vector3(s, s, s), new Vector3(-s, -s, s), new Vector3(-s, s, -s), new Vector3(s, -s, -s) };
                case 5:
                    var p = new Vector3[5]; p[0] = Vector3.up; p[1] = Vector3.down;
                    for (int k = 0; k < 3; k++) { float a = k * 120f * Mathf.Deg2Rad; p[k + 2] = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)); }
                    return p;
                case 6: return new[] { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back };
                default:
                    var fib = new Vector3[d];
                    for (int k = 0; k < d; k++)
                    {
                        // Golden-angle spiral: evenly spaced heights in cos(theta) with a steady
                        // twist in phi give a near-uniform spread for any d.
                        float theta = Mathf.Acos(1f - 2f * (k + .5f) / d);
                        float phi = Mathf.PI * (1f + Mathf.Sqrt(5f)) * k;
                        fib[k] = new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi));
                    }
                    return fib;
            }
        }

        /// <summary>
        /// Sum of both radii plus a 0.6 gap, shortened by 0.05 per extra bond order; a double
        /// bond's gap is 0.55 and a triple's is 0.5.
        /// </summary>
        static float BondLen(List<int> types, int a, int b, int order)
        { return AtomR(types[a]) + AtomR(types[b]) + 0.6f - 0.05f * (order - 1); }

        /// <summary>
        /// Places atoms by breadth-first search from the most connected atom, giving each one ideal
        /// directions for its bonds and lone pairs. It then relaxes the result with springs on
        /// bonds and repulsion between unbonded atoms, and finally centres it on the mean position.
        /// </summary>
        void Geometry(List<int> types, int n, int[] val, Vector3[] pos)
        {
            var adj = new List<int>[n];
            var bondOf = new Dictionary<long, int>();
            for (int i = 0; i < n; i++) adj[i] = new List<int>();
            // Bond order keyed by a*1000+b in both directions; this key is unique only while atom
            // indices stay below 1000.
            foreach (var b in _mGraph) { adj[b.a].Add(b.b); adj[b.b].Add(b.a); bondOf[(long)b.a * 1000 + b.b] = b.order; bondOf[(long)b.b * 1000 + b.a] = b.order; }
            int start = 0;
            // The root is the atom with the most neighbours, the lowest index on ties.
            for (int i = 1; i < n; i++) if (adj[i].Count > adj[start].Count) start = i;
            var done = new bool[n];
            var fromParent = new int[n];
            for (int i = 0; i < n; i++) fromParent[i] = -1;
            var queue = new Queue<int>();
            pos[start] = Vector3.zero; done[start] = true; queue.Enqueue(start);
            // Seeded from atom and bond counts, so the same molecule gets the same layout every
            // time it is built.
            var rnd = new System.Random(n * 31 + _mGraph.Count);
            while (queue.Count > 0)
            {
                int atom = queue.Dequeue();
                string s = IsotopeContent.MolAtoms[types[atom]].sym;
                // H, Na and Cl only ever take one bond, so they get no
                // lone-pair directions; the others reserve one per lone pair.
                int freeVal = (s == "H" || s == "Na" || s == "Cl" ? 0 : Mathf.Max(0, (ValenceElectrons(s) - val[atom]) / 2));
                // Domains are neighbours plus lone pairs. Oxygen in water has (6 - 2) / 2 = 2 lone
                // pairs plus 2 bonds, giving 4 tetrahedral directions and a bent shape; carbon
                // with valence 4 has no lone pairs.
                var dirs = Ideal(Mathf.Max(adj[atom].Count + freeVal, 1));
                var align = Quaternion.identity;
                int first = 0;
                if (fromParent[atom] >= 0)// keeps outgoing bonds, oriented to match the parent's
                {
                    var inward = (pos[fromParent[atom]] - pos[atom]).normalized;
                    // Turns direction 0 to point back at the parent so that bond is reused. It
                    // then twists about that axis by 47° per atom index so neighbouring branches
                    // do not all line up.
                    align = Quaternion.AngleAxis(atom * 47f, inward) * Quaternion.FromToRotation(dirs[0], inward);
                    first = 1;
                }
                int k = first;
                foreach (int nb in adj[atom])
                {
                    if (done[nb]) continue;
                    Vector3 dir;
                    if (k < dirs.Length) dir = align * dirs[k];
                    else { dir = new Vector3((float)(rnd.NextDouble() - .5), (float)(rnd.NextDouble() - .5), (float)(rnd.NextDouble() - .5)); }
                    k++;
                    pos[nb] = pos[atom] + dir.normalized * BondLen(types, atom, nb, bondOf[(long)atom * 1000 + nb]);
                    done[nb] = true; fromParent[nb] = atom;
                    queue.Enqueue(nb);
                }
            }
            // 160 rounds of relaxation fix what the tree placement got wrong, such as ring bonds
            // and crowding between branches.
            for (int iter = 0; iter < 160; iter++)
            {
                foreach (var b in _mGraph)
                {
                    var d = pos[b.b] - pos[b.a];
                    float mag = Mathf.Max(0.0001f, d.magnitude);
                    // Each bond spring corrects a quarter of its length error per round, split
                    // between both ends. A bond 0.4 too long moves each end 0.1 toward the other.
                    var push = d / mag * ((mag - BondLen(types, b.a, b.b, b.order)) * 0.25f);
                    pos[b.a] += push; pos[b.b] -= push;
                }
                for (int i = 0; i < n; i++)
                    for (int j = i + 1; j < n; j++)
                    {
                        // Bonded pairs are left to the spring step; only unbonded pairs closer
                        // than their radii plus 0.3 push apart, by 30% of the overlap.
                        if (bondOf.ContainsKey((long)i * 1000 + j)) continue;
                        var d = pos[j] - pos[i];
                        float mag = d.magnitude;
                        float rep = AtomR(types[i]) + AtomR(types[j]) + 0.3f;
                        if (mag >= rep) continue;
                        // Two atoms at the same point have no direction to separate along, so a
                        // seeded random one is used.
                        if (mag < 0.0001f) { d = new Vector3((float)(rnd.NextDouble() - .5), (float)(rnd.NextDouble() - .5), (float)(rnd.NextDouble() - .5)); mag = Mathf.Max(0.0001f, d.magnitude); }
                        var push = d / mag * ((rep - mag) * 0.3f);
                        pos[i] -= push; pos[j] += push;
                    }
            }
            // Centring on the mean position makes the group rotate around the molecule's middle.
            var center = Vector3.zero;
            for (int i = 0; i < n; i++) center += pos[i];
            center /= n;
            for (int i = 0; i < n; i++) pos[i] -= center;
        }

        /// <summary>
        /// Spreads n atoms on a golden-angle spiral over a sphere whose radius grows with sqrt(n)
        /// and never drops below 1.6: 9 atoms give 0.82 × 3 = 2.46.
        /// </summary>
        static void FloatLayout(int n, Vector3[] pos)
        {
            float r = Mathf.Max(1.6f, 0.82f * Mathf.Sqrt(n));
            for (int k = 0; k < n; k++)
            {
                float theta = Mathf.Acos(1f - 2f * (k + .5f) / n);
                float phi = Mathf.PI * (1f + Mathf.Sqrt(5f)) * k;
                pos[k] = new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi)) * r;
            }
        }

        /// <summary>
        /// One stick per unit of bond order, so a double bond gives two sticks with j = 0 and 1 and
        /// k = 2; PlaceBonds uses j and k to spread them side by side.
        /// </summary>
        void BuildSticks()
        {
            _sticks.Clear();
            foreach (var b in _mGraph)
                for (int k = 0; k < b.order; k++) _sticks.Add(new Stick { a = b.a, b = b.b, j = k, k = b.order });
        }

        /// <summary>
        /// Positions each bond object between the current positions of its two atoms, so bonds
        /// follow atoms while they animate. Sticks past the bond pool are not drawn.
        /// </summary>
        void PlaceBonds()
        {
            for (int i = 0; i < _sticks.Count && i < _mBonds.Count; i++)
            {
                var st = _sticks[i];
                var pa = _mAtoms[st.a].transform.localPosition;
                var pb = _mAtoms[st.b].transform.localPosition;
                var o = _mBonds[i].transform;
                var d = pb - pa;
                float len = d.magnitude;
                if (len < 0.0001f) { o.localScale = Vector3.zero; continue; }
                var axis = d / len;
                var per = Vector3.Cross(axis, Vector3.up);
                // If the bond runs nearly along the up axis, the cross with up is too short to
                // use, so the right axis gives the sideways direction instead.
                if (per.sqrMagnitude < 0.01f) per = Vector3.Cross(axis, Vector3.right);
                per.Normalize();
                float thick = st.k == 1 ? 0.2f : 0.12f;
                // Sideways offset 0.21 × (j - (k-1)/2) centres the sticks on the bond line: ±0.105
                // for a double, and -0.21, 0, 0.21 for a triple. Multiple sticks are also thinner.
                o.localPosition = (pa + pb) * 0.5f + per * (0.21f * (st.j - (st.k - 1) * 0.5f));
                o.localRotation = Quaternion.FromToRotation(Vector3.up, axis);
                o.localScale = new Vector3(thick, len, thick);
            }
        }

        /// <summary>
        /// Per-frame animation: atoms ease toward their goals, float mode adds a wobble, popping
        /// atoms grow, bonds are re-placed, and the group scales and turns. `raw` drives the easing
        /// and pop, while `dt` drives the spin.
        /// </summary>
        void UpdateMolecule(float dt, float raw)
        {
            // Exponential easing that is steady across frame rates: raw = 1/60 closes about 9.5%
            // of the remaining gap per frame.
            float t = 1f - Mathf.Exp(-raw * 6f);
            float now = Time.time;
            for (int i = 0; i < _mAtoms.Count; i++)
            {
                var a = _mAtoms[i];
                if (!a.gameObject.activeSelf) continue;
                var target = _mGoal[i];
                if (_molFloat)
                {
                    target += new Vector3(Mathf.Sin(now * 1.3f + i * 1.7f), Mathf.Sin(now * 1.1f + i * 2.3f), Mathf.Cos(now * 0.9f + i * 1.1f)) * 0.12f;
                }
                a.transform.localPosition = Vector3.Lerp(a.transform.localPosition, target, t);
                if (_mPop[i] <= 0f) continue;
                // The pop runs from 1 to 0 at 2.2 per unit of raw time, about 0.45 in total.
                _mPop[i] = Mathf.Max(0f, _mPop[i] - raw * 2.2f);
                float k = 1f - _mPop[i];
                // With k = 1 - pop, scale grows with 1.6k while a sine bulge adds up to 25%. At k
                // = 0.625 it reaches about 1.23× full size, and it ends at exactly full size at k
                // = 1 since sin(π) = 0.
                a.transform.localScale = Vector3.one * (AtomR(_mAtomType[i]) * 2f) * (1f + 0.25f * Mathf.Sin(k * Mathf.PI)) * Mathf.Clamp01(k * 1.6f);
            }
            PlaceBonds();
            // Same easing rate as atom positions, so a change in fit settles together with the
            // layout.
            _molFit = Mathf.Lerp(_molFit, _molFitGoal, 1f - Mathf.Exp(-raw * 6f));
            if (_molGroup)
            {
                _molGroup.localScale = Vector3.one * _molFit;
                // Spins on the y axis; the tilt drops out while no time passes.
                _molYaw += dt * 12f;
                float m = dt > 0f ? 1f : 0f;
                _molGroup.localRotation = Quaternion.Euler(Mathf.Sin(now * .31f) * 16f * m, _molYaw, Mathf.Sin(now * .23f + 1f) * 8f * m);
            }
        }

        // The label faces the camera, so it is placed along the ray to it.
        void PlaceAtomLabels()
        {
            Camera cam = Cam;
            if (!cam) return;
            Vector3 eye = cam.transform.position;
            for (int i = 0; i < _mLabels.Count && i < _mAtoms.Count; i++)
            {
                var lab = _mLabels[i];
                var at = _mAtoms[i];
                if (!lab || !at || !at.gameObject.activeInHierarchy) continue;
                Vector3 p = at.transform.position;
                // Half the world scale is taken as the sphere radius; the label sits 2% beyond it
                // on the camera-facing side so the sphere does not hide it.
                float r = at.transform.lossyScale.x * 0.5f;
                lab.transform.position = p + (eye - p).normalized * (r * 1.02f);
            }
        }


        /// <summary>
        /// Finds the active atom whose on-screen disc contains the click, preferring the nearest
        /// centre when discs overlap, and flashes its symbol, name and mass.
        /// </summary>
        void MoleculeClick(Vector2 screen)
        {
            Camera cam = Cam;
            if (!cam) return;
            int best = -1;
            float bestD = float.MaxValue;
            for (int i = 0; i < _mAtoms.Count; i++)
            {
                var a = _mAtoms[i];
                if (!a.gameObject.activeInHierarchy) continue;
                Vector3 sp = cam.WorldToScreenPoint(a.transform.position);
                // Atoms behind the camera project with z ≤ 0 and are skipped.
                if (sp.z <= 0f) continue;
                Vector3 edge = cam.WorldToScreenPoint(a.transform.position + cam.transform.right * a.transform.lossyScale.x * 0.5f);
                // The disc radius is the screen distance from centre to a point on the atom's
                // edge, at least 12 pixels, so small or distant atoms stay clickable.
                float rad = Mathf.Max(12f, ((Vector2)edge - (Vector2)sp).magnitude);
                float d = ((Vector2)sp - screen).magnitude;
                if (d > rad) continue;
                if (d < bestD) { bestD = d; best = i; }
            }
            if (best < 0) return;
            var info = IsotopeContent.MolAtoms[_mAtomType[best]];
            ShowFlash(info.sym + " · " + info.name, "আপেক্ষিক পারমাণবিক ভর " + IsotopeContent.Num(info.mass, 1), 2.4f);
        }

        void ResetMolecule()
        {
            // Back to the most basic model rather than to the challenge the
            // user may have been mid-solving.
            _ci = 0; _cDone = false; if (_clueGo) _clueGo.SetActive(false);
            // The spin angle restarts from zero so the preset appears in its unrotated pose.
            _molYaw = 0f;
            if (_molGroup) _molGroup.localRotation = Quaternion.identity;
            ApplyPreset(5);
        }
    }
}
