/*
 * Defines the molecules for the 5.5 molecular and structural formula model and drives the
 * interactive stage built from them. Mol turns a few heavy atoms into a full MolDef by placing
 * hydrogens in 3D and in a flat drawing, centring both layouts and counting elements. LoadMol
 * spawns atom balls and bond cylinders for entry _mi of Mols. The stepper, check and morph
 * handlers update shared state (_ua answers, _sSolved keys, morph target _mT and its eased value
 * _mt) and then refresh the panel through StructUI. UpdateStruct eases _mt and the spin each
 * frame, and PlaceStruct blends every ball and rod between the two layouts. BuildUI sets up the
 * overlay canvas, safe area and model area, then builds the left input panel with its badge.
 */
namespace TorsaTra._SSC.Chemistry.Ch5.Ions
{
    using System;
    using System.Collections.Generic;
    using TorsaTra._SSC.Chemistry.Ch3;
    using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using static TorsaTra._SSC.Chemistry.Ch5.Ions.IonsContent;

    public partial class IonsLab : MonoBehaviour
    {
        /// <summary>
        /// Builds a MolDef from heavy atoms hv and bonds b, where each b entry is {index, index,
        /// order} into hv. Heavy 2D coordinates are scaled by 1.25. Then each heavy atom with h
        /// &gt; 0 gets h hydrogens, each joined to it by a single bond. The 3D direction of each
        /// hydrogen comes from TetFill over that atom's existing bond directions. Its flat position
        /// comes from explicit h2 points or from the first free letters of its direction sequence.
        /// </summary>
        static MolDef Mol(string k, string nm, string note, string sf, bool iso, Heavy[] hv, int[][] b)
        {
            var m = new MolDef { k = k, nm = nm, note = note, sf = sf, iso = iso };
            foreach (var h in hv) m.A.Add(new MolAtom { e = h.e, p3 = h.p, p2 = new Vector3(h.p2.x * 1.25f, h.p2.y * 1.25f, 0) });
            foreach (var t in b) m.B.Add(new Vector3Int(t[0], t[1], t[2]));
            for (int i = 0; i < hv.Length; i++)
            {
                var p = hv[i];
                // Atoms with no hydrogens, such as every atom of CO2, are skipped. Their bonds
                // must come fully from b.
                if (p.h <= 0) continue;
                var u = new List<Vector3>();
                var o = new List<Vector2>();
                // Only bonds already in m.B are scanned. Hydrogens added for earlier atoms are
                // bonded to those atoms, so they never count as neighbours here.
                foreach (var q in m.B)
                    if (q.x == i || q.y == i)
                    {
                        int j = q.x == i ? q.y : q.x;
                        u.Add((m.A[j].p3 - m.A[i].p3).normalized);
                        o.Add(((Vector2)(m.A[j].p2 - m.A[i].p2)).normalized);
                    }
                Vector3[] d = TetFill(u);
                // A letter is kept only if the D2 direction for it has a dot product of 0.7 or
                // less with every existing 2D bond direction. For the middle propane carbon, the
                // neighbours lie straight left and right of it, so two of the four letters stay
                // free for its two hydrogens.
                string seq = string.IsNullOrEmpty(p.ord) ? "udlr" : p.ord;
                var free = new List<char>();
                foreach (char c in seq)
                {
                    bool taken = false;
                    foreach (var v in o) taken |= Vector2.Dot(v, D2(c)) > 0.7f;
                    if (!taken) free.Add(c);
                }
                // With h2 null, free must hold at least h letters, and d at least h directions,
                // because both are indexed by k2 directly. Ammonia supplies "lrd" so its three
                // hydrogens take those slots in that order.
                for (int k2 = 0; k2 < p.h; k2++)
                {
                    Vector3 pos3 = m.A[i].p3 + d[k2] * 1.02f;
                    // h2 points are absolute drawing coordinates, not offsets from the atom, and
                    // are scaled by 1.25 like heavy atoms. Water's O at (0, 0.45) and hydrogens at
                    // (±0.8, −0.5) become (0, 0.5625) and (±1, −0.625) before centring.
                    Vector3 pos2 = p.h2 != null
                        ? new Vector3(p.h2[k2].x * 1.25f, p.h2[k2].y * 1.25f, 0)
                        : m.A[i].p2 + (Vector3)D2(free[k2]) * 1.25f;
                    m.A.Add(new MolAtom { e = "H", p3 = pos3, p2 = pos2 });
                    m.B.Add(new Vector3Int(i, m.A.Count - 1, 1));
                }
            }
            // Both layouts are shifted so their centroid sits at the group origin. This keeps
            // rotation about Y and the morph centred on the molecule.
            Vector3 c3 = Vector3.zero;
            foreach (var a in m.A) c3 += a.p3;
            c3 /= m.A.Count;
            Vector3 c2 = Vector3.zero;
            foreach (var a in m.A) c2 += a.p2;
            c2 /= m.A.Count;
            foreach (var a in m.A) { a.p3 -= c3; a.p2 -= new Vector3(c2.x, c2.y, 0); }
            // TryGetValue leaves v at 0 for a first sighting, so each element's count starts from
            // zero.
            foreach (var a in m.A) { m.cnt.TryGetValue(a.e, out var v); m.cnt[a.e] = v + 1; }
            // Elements are written in CountEls order, with the count only when it is above 1.
            // Counts C=3 and H=8 give C3 and H8. Elements missing from CountEls are left out of
            // the formula and out of els.
            string raw = "";
            foreach (var e in CountEls)
                if (m.cnt.ContainsKey(e)) { m.els.Add(e); raw += e + (m.cnt[e] > 1 ? m.cnt[e].ToString() : ""); }
            // The ammonia formula is forced to this exact order, whatever CountEls order would
            // produce.
            if (k == "NH3") raw = "NH3";
            m.mf = Sub(raw);
            return m;
        }
        /// <summary>
        /// Packs one heavy atom: its 3D position, its flat position before scaling, its hydrogen
        /// count h, an optional direction-letter order and optional explicit flat hydrogen points.
        /// </summary>
        static Heavy H(string e, float x, float y, float z, float x2, float y2, int h, string ord = null,
            Vector2[] h2 = null)
            => new Heavy { e = e, p = new Vector3(x, y, z), p2 = new Vector2(x2, y2), h = h, ord = ord, h2 = h2 };
        /// <summary>
        /// Each bond triple is {heavy index, heavy index, order}. CO2 uses order 2 on both bonds
        /// and no hydrogens. EtOH and DME both total C2, O1 and six hydrogens (3+2+1 and 3+0+3),
        /// which is why both carry iso = true.
        /// </summary>
        static List<MolDef> MakeMols() => new List<MolDef>
        {
            Mol("CH4", "মিথেন",  "প্রাকৃতিক গ্যাসের প্রধান উপাদান।",
                "<mspace=0.62em>    H\n    |\nH - C - H\n    |\n    H",
                false, new[] { H("C", 0f, 0f, 0f, 0f, 0f, 4) }, Array.Empty<int[]>()),
            Mol("H2O",  "পানি", "",
                "<mspace=0.62em>  O\n / \\\nH   H", false,
                new[] { H("O",0f,0f,0f, 0f,0.45f, 2, h2:new[]{ new Vector2(-.8f,-.5f), new Vector2(.8f,-.5f) }) },
                Array.Empty<int[]>()),
            Mol("C3H8", "প্রোপেন", "রান্নার LPG সিলিন্ডারের গ্যাস।",
                "<mspace=0.62em>    H   H   H\n    |   |   |\nH - C - C - C - H\n    |   |   |\n    H   H   H",
                false, new[] { H("C", -1.27f, -.42f, 0f, -1.3f, 0f, 3), H("C", 0f, .42f, 0f, 0f, 0f, 2), H("C", 1.27f, -.42f, 0f, 1.3f, 0f, 3) },
                new[] { new[] { 0, 1, 1 }, new[] { 1, 2, 1 } }),
            Mol("NH3",  "অ্যামোনিয়া",
                "ইউরিয়া সার তৈরিতে লাগে।",
                "<mspace=0.62em>H - N - H\n    |\n    H",
                false, new[] { H("N", 0f, 0f, 0f, 0f, 0f, 3, "lrd") }, Array.Empty<int[]>()),
            Mol("C2H6", "ইথেন", "",
                "<mspace=0.62em>    H   H\n    |   |\nH - C - C - H\n    |   |\n    H   H",
                false, new[] { H("C", -.75f, 0f, 0f, -.65f, 0f, 3), H("C", .75f, 0f, 0f, .65f, 0f, 3) }, new[] { new[] { 0, 1, 1 } }),
            Mol("CO2",  "কার্বন ডাই-অক্সাইড",
                "এখানে প্রতিটি \"=\" দুটি বন্ধন।",
                "<mspace=0.62em>O = C = O",
                false, new[] { H("O", -1.2f, 0f, 0f, -1.2f, 0f, 0), H("C", 0f, 0f, 0f, 0f, 0f, 0), H("O", 1.2f, 0f, 0f, 1.2f, 0f, 0) },
                new[] { new[] { 0, 1, 2 }, new[] { 1, 2, 2 } }),
            Mol("EtOH", "ইথানল", "তরল, স্পিরিট ও হ্যান্ড স্যানিটাইজারে থাকে।",
                "<mspace=0.62em>    H   H\n    |   |\nH - C - C - O - H\n    |   |\n    H   H",
                true, new[] { H("C", -1.27f, -.42f, 0f, -1.3f, 0f, 3), H("C", 0f, .42f, 0f, 0f, 0f, 2), H("O", 1.2f, -.35f, 0f, 1.3f, 0f, 1, "r") },
                new[] { new[] { 0, 1, 1 }, new[] { 1, 2, 1 } }),
            Mol("DME",  "ডাইমিথাইল ইথার", "গ্যাস, ধর্ম ইথানল থেকে পুরো আলাদা।",
                "<mspace=0.62em>    H       H\n    |       |\nH - C - O - C - H\n    |       |\n    H       H",
                true, new[] { H("C", -1.2f, -.4f, 0f, -1.3f, 0f, 3), H("O", 0f, .4f, 0f, 0f, 0f, 0), H("C", 1.2f, -.4f, 0f, 1.3f, 0f, 3) },
                new[] { new[] { 0, 1, 1 }, new[] { 1, 2, 1 } }),
        };

        // শুধু ৫.৫ অধ্যায়ের গাঠনিক ও আণবিক সংকেত মডেলটি দেখায়।
        #region ৫.৫ গাঠনিক মডেল

        // ── ৫.৫: গাঠনিক ও আণবিক সংকেত ─────────────────────────────────────────
        static string MolChip(MolDef m)
            => (m.iso ? Sub("C2H6O") : m.mf) + " <size=75%>" + m.nm + "</size>";
        /// <summary>
        /// _sRoot holds the name label and result label. _sGrp holds only the atoms and bonds, so
        /// LoadMol can empty it and PlaceStruct can spin it without moving the labels.
        /// </summary>
        void BuildStructStage()
        {
            _sRoot = Node("Molecule Model", _view, true).transform;
            _sGrp = Node("Molecule", _sRoot, false).transform;
            _sName = Label(_sRoot, "", CLabel, 4.2f, "Name Label", false);
            _sName.transform.localPosition = new Vector3(0f, 3.75f, 0f);
            _result3D = ResultLabel(_sRoot, 3.05f, 8.6f);
        }
        /// <summary>
        /// Forgets every solved molecule, snaps the morph back to the 3D layout (0) with no easing,
        /// and loads the entry at index 2 of Mols.
        /// </summary>
        void ResetStruct()
        {
            _sSolved.Clear();
            _mT = _mt = 0f;
            LoadMol(2);
        }
        void LoadMol(int i)
        {
            // Out-of-range indices are clamped rather than rejected. Everything from the previous
            // molecule is discarded and the selection, highlight and guide flags start over.
            _mi = Mathf.Clamp(i, 0, Mols.Count - 1);
            ClearChildren(_sGrp);
            _sAtoms.Clear();
            _sBonds.Clear();
            _sSel = -1;
            _hlE = null;
            _sTouched = false;
            _sMorphSeen = false;
            var m = M;
            foreach (var a in m.A)
            {
                // Each ball is 5% larger than ElRad. Its glow starts fully transparent and only
                // shows when PlaceStruct gives it a pulse.
                float r = ElRad(a.e) * 1.05f;
                var ball = Atom(_sGrp, a.e, a.e, r);
                // অণু মডেল বারবার তৈরি ও ধ্বংস হয়, তাই আলোকবলয়ও তার সাথেই যাবে।
                Transform gl = Glow(ball.transform, Hex("f06aa8", .9f), 2.6f, "Pick Glow", false);
                var gm = gl.GetComponent<MeshRenderer>();
                TintColor(gm, new Color(1, 1, 1, 0));
                _sAtoms.Add(new SAtom { a = a, m = ball, r = r, glow = gl, glowR = gm });
            }
            foreach (var b in m.B)
            {
                var sb = new SBond { i = b.x, j = b.y, o = b.z };
                // A bond of order n gets n cylinders, so a CO2 double bond owns two rods that
                // PlaceStruct draws side by side.
                for (int k = 0; k < b.z; k++)
                    sb.cs.Add(MeshObj(_sGrp, "Bond", CylMesh, BondMat, Vector3.one));
                _sBonds.Add(sb);
            }
            _ua.Clear();
            // Every stepper starts at 1, the same lower bound StepCount clamps to, for each
            // element present.
            foreach (var e in m.els) _ua[e] = 1;
            SetLabel(_sName, m.nm + " অণু", CLabel);
            ResultTo3D("", 0);
            HideResult();
            Note(_mMsg, "মডেল ঘুরিয়ে গুনুন। কঠিন লাগলে নিচের \"গাঠনিক সংকেত দেখান\" চাপুন, সমতলে গোনা সহজ।");
            ShowTip($"<b>{m.nm}</b> অণু" + (string.IsNullOrEmpty(m.note) ? "" : " · " + m.note));
            StructUI();
            // _mt is not reset, so a new molecule appears in whichever layout, 3D or flat, is
            // current.
            PlaceStruct(0f);
        }
        void StructUI()
        {
            var m = M;
            // The formulas stay hidden as "?" and the steppers are disabled until this molecule's
            // key is in _sSolved.
            bool done = _sSolved.Contains(m.k);
            if (_mPills != null)
                for (int i = 0; i < _mPills.Count; i++)
                    SetPillOn(_mPills[i], i == _mi);
            SetText(_mQ, $"<b>আগে গুনে বলুন:</b> {m.nm} অণুতে কোন মৌলের কয়টি পরমাণু? "
                + "(কালো C · সাদা H · লাল O · নীল N)");
            foreach (var e in CountEls)
                if (_steppers.TryGetValue(e, out var st) && st != null && st.value)
                {
                    bool on = m.els.Contains(e);
                    // The stepper row is the grandparent of its value text. Hiding it removes
                    // steppers for elements this molecule lacks.
                    st.value.transform.parent.parent.gameObject.SetActive(on);
                    if (on) { SetText(st.value, Bn(_ua[e])); SetPillDisabled(st.minus, done); SetPillDisabled(st.plus, done); }
                }
            SetText(_mMf, done ? m.mf : "?");
            SetText(_mSf, done ? m.sf : "?");
            // The label follows the target _mT, not the eased _mt, so it flips at once when
            // toggled.
            if (_morphBtn != null) SetPillText(_morphBtn, _mT > .5f ? "3D আকার দেখান" : "গাঠনিক সংকেত দেখান");
            if (_morphBtn != null) SetPillOn(_morphBtn, true);
            StructGuide();
            UpdateBadge();
        }
        // ── গাঠনিক মডেলের নির্দেশিকা: শুধু বর্তমান পর্যায়ের লাইনটি উজ্জ্বল হয় ──
        void StructGuide()
        {
            var lines = new[] { "+ আর − চেপে প্রতিটি মৌলের পরমাণু গুনুন", "\"মিলিয়ে দেখুন\" চাপুন", "\"গাঠনিক সংকেত দেখান\" চাপুন", "বাম দিক থেকে অন্য অণু বাছুন" };
            if (!_sSolved.Contains(M.k))
            {
                Guide(lines, _sTouched ? 1 : 0);
                if (_sTouched) Point(_sCheck); else PointPanel(_sAsk);
                return;
            }
            if (!_sMorphSeen)
            {
                Guide(lines, 2);
                Point(_morphBtn);
                return;
            }
            Guide(lines, 3);
            PointPanel(NextPill(_mPills, _mi));
        }
        void StepCount(string e, int d)
        {
            // Presses are ignored for elements not in the molecule and after it is solved. Answers
            // stay in the range 1 to 12.
            if (!_ua.ContainsKey(e) || _sSolved.Contains(M.k)) return;
            _ua[e] = Mathf.Clamp(_ua[e] + d, 1, 12);
            _sTouched = true;
            StructUI();
        }
        void CheckCount()
        {
            var m = M;
            if (_sSolved.Contains(m.k)) return;
            var bad = new List<string>();
            // Every element present must match exactly. bad keeps els order, so the first mismatch
            // is the one highlighted.
            foreach (var e in m.els) if (_ua[e] != m.cnt[e]) bad.Add(e);
            if (bad.Count == 0)
            {
                _sSolved.Add(m.k);
                string msg = "";
                // For the two C2H6O molecules, the message changes once both EtOH and DME are
                // solved.
                if (m.iso)
                    msg = _sSolved.Contains("EtOH") && _sSolved.Contains("DME")
                        ? " দেখুন: দুটিরই আণবিক সংকেত C<sub>2</sub>H<sub>6</sub>O, কিন্তু গঠন আলাদা, তাই পদার্থও আলাদা!"
                        : " এবার অন্য C<sub>2</sub>H<sub>6</sub>O-টিও গুনে দেখুন।";
                Note(_mMsg, $"<b>ঠিক! আণবিক সংকেত {m.mf}।</b> এবার \"গাঠনিক সংকেত দেখান\" চাপুন।" + msg, 1);
                Burst(Vector3.zero, CLeaf, 34, 2.6f, .3f, .9f); Celebrate(Vector3.zero);
            }
            else
            {
                // PlaceStruct makes every atom of this element pulse for 3 seconds after _hlT.
                _hlE = bad[0];
                _hlT = Time.time;
                Note(_mMsg, $"<b>{string.Join(", ", bad)}-এর সংখ্যা মেলেনি।</b> 3D-তে এখন সব {bad[0]} জ্বলছে, আবার গুনুন।", 2);
            }
            StructUI();
        }
        void ToggleMorph()
        {
            // Only the target flips between 0 (3D) and 1 (flat). UpdateStruct eases _mt toward it
            // over the following frames.
            _mT = _mT > .5f ? 0f : 1f;
            if (_sSolved.Contains(M.k)) _sMorphSeen = true;
            if (_mT > .5f)
                ShowTip("<b>গাঠনিক সংকেত:</b> প্রতিটি রেখা একটি বন্ধন। কোনো পরমাণুতে চাপ দিয়ে তার রেখা গুনুন।");
            else
                ShowTip($"<b>{M.nm}</b> অণু" + (string.IsNullOrEmpty(M.note) ? "" : " · " + M.note));
            StructUI();
        }
        void StructClick(Vector2 pos)
        {
            var t = new List<Transform>();
            // The list matches _sAtoms index for index, with null for destroyed balls, so Pick's
            // result indexes _sAtoms directly. A negative result clears the selection.
            foreach (var a in _sAtoms) t.Add(a.m ? a.m.transform : null);
            int i = Pick(pos, t);
            _sSel = i;
            if (i < 0) return;
            var at = _sAtoms[i];
            int bonds = 0; bool dbl = false;
            // Lines are summed by bond order, so the CO2 carbon, with two order-2 bonds, reports 4
            // lines and notes the double bond.
            foreach (var s in _sBonds)
                if (s.i == i || s.j == i) { bonds += s.o; dbl |= s.o == 2; }
            ShowTip($"<b>{IonsContent.ElName(at.a.e)} ({at.a.e})</b>: মোট <b>{Bn(bonds)}টি রেখা</b>"
                + (dbl ? " (দ্বিবন্ধন = দুটি রেখা)" : "") + $" → যোজনী {Bn(bonds)}");
        }
        /// <summary>
        /// t drives only the pulses. The layout blend comes from Smooth(_mt), where 0 is the 3D
        /// layout and 1 the flat drawing.
        /// </summary>
        void PlaceStruct(float t)
        {
            float k = Smooth(_mt);
            if (_sGrp) _sGrp.localRotation = Quaternion.Euler(0, _rotY * Mathf.Rad2Deg, 0);
            for (int q = 0; q < _sAtoms.Count; q++)
            {
                var a = _sAtoms[q];
                if (!a.m) continue;
                a.m.transform.localPosition = Vector3.Lerp(a.a.p3, a.a.p2, k);
                // Balls shrink to 82% of their radius in the flat drawing.
                float r = a.r * Mathf.Lerp(1f, .82f, k);
                a.m.transform.localScale = Vector3.one * (r * 2f);
                // A selected atom pulses between 0.35 and 0.85. A highlighted element pulses
                // between 0.25 and 0.85 for 3 seconds. Every other glow has zero alpha.
                float pulse = _sSel == q ? .6f + .25f * Mathf.Sin(t * 6f)
                    : (_hlE == a.a.e && t - _hlT < 3f) ? .55f + .3f * Mathf.Sin(t * 8f) : 0f;
                TintColor(a.glowR, new Color(1f, .42f, .66f, pulse * glowStrength));
            }
            foreach (var b in _sBonds)
            {
                if (b.i >= _sAtoms.Count || b.j >= _sAtoms.Count) continue;
                Vector3 p1 = _sAtoms[b.i].m.transform.localPosition;
                Vector3 p2 = _sAtoms[b.j].m.transform.localPosition;
                bool sel = _sSel == b.i || _sSel == b.j;
                // অণু চ্যাপ্টা বা 3D হলে দ্বিবন্ধন দুটো রেখা দিয়ে আলাদা দেখায়।
                float th = Mathf.Lerp(.15f, .08f, k);
                // The offset is perpendicular to the bond within the XY plane. A bond along Z
                // gives a near-zero cross product, so up is used instead.
                Vector3 off = Vector3.Cross(p2 - p1, Vector3.forward);
                if (off.sqrMagnitude < 1e-4f) off = Vector3.up;
                // Single bonds get no offset. The two rods of a double bond sit at ±(0.1 + 0.05k),
                // from 0.1 in 3D to 0.15 when flat.
                off = off.normalized * (b.o == 2 ? .1f + .05f * k : 0);
                for (int i = 0; i < b.cs.Count; i++)
                {
                    Vector3 w = b.o == 2 ? off * (i == 0 ? -1 : 1) : Vector3.zero;
                    Rod(b.cs[i].transform, p1 + w, p2 + w, th);
                    // Unselected bonds are dark in 3D and light once the drawing is past halfway
                    // flat. Only bonds touching the selected atom get the pink pulsing emission.
                    Tint(b.cs[i],
                        sel ? CPink : (k > .5f ? Hex("dee2e6", 1f) : Hex("3a4656", 1f)),
                        // নির্বাচিত বন্ধন একটু জ্বলবে, গোটা মডেল নয়।
                        sel ? CPink * (1.1f + .4f * Mathf.Sin(t * 6f)) : Color.black);
                }
            }
        }
        void UpdateStruct(float dt, float raw)
        {
            float t = Time.time;
            // Exponential easing that does not depend on frame rate. At dt = 1/60, k ≈ 0.052, so
            // _mt covers about 5% of the remaining gap per frame. It snaps once the gap is under
            // 0.002.
            float k = 1 - Mathf.Exp(-dt * 3.2f);
            _mt += (_mT - _mt) * k;
            if (Mathf.Abs(_mT - _mt) < .002f) _mt = _mT;
            // When flat, _rotY is wrapped into [−π, π) and decays toward 0 by the same factor, so
            // the drawing turns to face front the short way round. In 3D it spins at 1.4 ×
            // spinSpeed radians per second.
            if (_mT > .5f)
            {
                _rotY = Mathf.Repeat(_rotY + Mathf.PI, Mathf.PI * 2) - Mathf.PI;
                _rotY *= 1 - k;
            }
            else _rotY += dt * spinSpeed * 1.4f;
            PlaceStruct(t);
        }
        /// <summary>
        /// The molecular formula is appended only after the current molecule is solved.
        /// </summary>
        string StructBadge() => "অণু · " + M.nm + (_sSolved.Contains(M.k) ? " · " + M.mf : "");
        void BuildStructControls(Transform content)
        {
            var p = VBox(content, 10, "Structure Panel");
            Section(p, "অণু বাছুন");
            // Each pill passes its index to LoadMol. The chip text uses MolChip, so both iso
            // molecules show the shared C2H6O.
            _mPills = PillFlow(p, "Molecule Buttons", Mols.Count, 1, 17, LoadMol);
            for (int i = 0; i < Mols.Count; i++) SetPillText(_mPills[i], MolChip(Mols[i]));
            var ask = Card(p, "Ask Card", CAccentSoft, 12, new RectOffset(12, 12, 10, 12));
            _sAsk = ask;
            _mQ = InfoText(ask, "", 16, CInk, "Question");
            foreach (var e in CountEls)
            {
                // el gives each stepper's callbacks their own element to pass to StepCount.
                string el = e;
                _steppers[e] = MakeStepper(ask, e + " পরমাণু", () => StepCount(el, -1), () => StepCount(el, 1));
            }
            NoteCard(p, out _mMsg);
            Pause(p);
            _morphBtn = ActionButton("গাঠনিক সংকেত দেখান", ToggleMorph);
            _sCheck = ActionButton("মিলিয়ে দেখুন", CheckCount);
            ShowActions(_morphBtn, _sCheck);
            // This panel fills slot 0 of _ctrlRoots, and BuildStructInfo fills slot 0 of _panes.
            _ctrlRoots[0] = p.gameObject;
        }
        void BuildStructInfo(Transform content)
        {
            var p = VBox(content, 12, "Structure Info");
            InfoHeader(p, "৫.৫ · আণবিক ও গাঠনিক সংকেত", IonsContent.PartTags[0],
                "কয়টি পরমাণু, আর কে কার সাথে যুক্ত");
            var intro = InfoBlock(p, "Intro");
            InfoText(intro, "<b>আণবিক সংকেত</b> বলে অণুতে কোন মৌলের কয়টি পরমাণু আছে, যেমন প্রোপেন C"
                + "<sub>3</sub>H<sub>8</sub>। <b>গাঠনিক সংকেত</b> বলে পরমাণুগুলো কীভাবে সাজানো আর কে কার সাথে "
                + "যুক্ত। প্রতিটি রেখা (−) একটি বন্ধন।", 18, CInk, "Body");
            var f = Block(p, "Two Formulas", "এই অণুর দুই রকম সংকেত");
            InfoText(f, "আণবিক সংকেত", 14, CMuted, "Label");
            _mMf = Big(f, "?", 34, Color.white, "Molecular Formula");
            InfoText(f, "গাঠনিক সংকেত", 14, CMuted, "Label");
            var stCard = Card(f, "Structural Card", Hex("0d1b3e", 1f), 10, new RectOffset(12, 12, 10, 10), 4);
            _mSf = Txt(stCard, "?", 20, CStageInk, FontStyles.Bold,
                TextAlignmentOptions.TopLeft, "Structural Formula");
            // These text settings are applied only when _fresh is true, so existing values are
            // left as they are otherwise.
            if (_fresh)
            {
                _mSf.lineSpacing = -10;
                // প্যানেলের বাইরে আধখাওয়া করে ছাঁটা ছবির রেখাচিত্র আর দেখা যাবে না।
                _mSf.textWrappingMode = TextWrappingModes.NoWrap;
            }
            InfoText(f, "গুনে ঠিক উত্তর দিলে দুটি সংকেতই খুলবে। 3D-তে কোনো C-তে চাপ দিলে দেখবেন তার ঠিক ৪টি রেখা।",
                14, CMuted, "Note");
            ExampleCards(p, SExamples);
            _panes[0] = p.gameObject;
        }
        #endregion

        /// <summary>
        /// Each sprite is requested from PersistSprite under a fixed key, with a builder for its
        /// texture and a number, 34 or 0, passed alongside.
        /// </summary>
        Sprite Round => PersistSprite("sprite_round", () => RoundTexture(32), 34);
        Sprite Bevel => PersistSprite("sprite_bevel", () => BevelTexture(), 34);
        Sprite CardGlow => PersistSprite("sprite_card_glow", () => CardGlowTexture(), 0);
        Sprite StrokeSprite(float mult)
        {
            // The key is mult rounded to hundredths, so 1.5 gives "sprite_stroke_150". The ring
            // width is 1.5 × mult capped at 12, so mult 10 gets 12, not 15.
            int key = Mathf.RoundToInt(mult * 100);
            return PersistSprite("sprite_stroke_" + key, () => RoundTexture(32, Mathf.Min(12, 1.5f * mult)), 34);
        }

        Sprite IconSprite(int id) => PersistSprite("sprite_icon_" + id, () => RadioactiveIcons.Paint(id, CInk, 96), 0);

        // ── UI ───────────────────────────────────────────────────────────────────
        void BuildUI()
        {
            var ui = UiRect(UiName, transform, true);
            bool fresh = _fresh;
            _uiRoot = ui;
            var canvas = Get<Canvas>(ui.gameObject);
            var scaler = Get<CanvasScaler>(ui.gameObject);
            Get<GraphicRaycaster>(ui.gameObject);
            // Canvas and scaler settings are written only when _fresh is true. The 0.5 match
            // blends width and height scaling equally against 1920×1080.
            if (fresh)
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = canvasSortingOrder;
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920, 1080);
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                scaler.matchWidthOrHeight = .5f;
            }
            var safe = UiRect("Safe Area", ui, true);
            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);
            _mid = UiRect("Model Area", safe, true);
            // The model area sits between the left and right panels, each inset by panelGap.
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0, rightPanelWidth + panelGap, 0);
            BuildOverlay();
            // The overlay is built first, then the left input panel, then the side panel, all
            // inside the safe area.
            BuildInput(safe);
            BuildSide(safe);
        }
        void BuildInput(RectTransform safe)
        {
            var p = UiRect("Input Panel", safe, true);
            bool fresh = _fresh;
            var img = Get<Image>(p.gameObject);
            if (fresh)
            {
                // Anchored to the left edge at full height, with width leftPanelWidth, the same
                // width the model area reserves on its left.
                p.anchorMin = new Vector2(0, 0);
                p.anchorMax = new Vector2(0, 1);
                p.pivot = new Vector2(0, .5f);
                p.sizeDelta = new Vector2(leftPanelWidth, 0);
                p.anchoredPosition = Vector2.zero;
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 2;
                img.color = CStage;
                Depth(img, 0);
            }
            // PlacePanel runs on every build, not only when _fresh is true.
            Ch3Layout.PlacePanel(p, 60f);
            StrokeChild(p, Fade(CRim, 1.5f), 16f);
            var content = MakeScroll(p, out _inputScroll, new RectOffset(16, 16, 16, 18), 12);
            var badge = UiRect("Badge", content, true);
            bool freshB = _fresh;
            var ib = Get<Image>(badge.gameObject);
            if (freshB)
            {
                ib.sprite = Round;
                ib.type = Image.Type.Sliced;
                ib.pixelsPerUnitMultiplier = 3.2f;
                ib.color = new Color(1f, 1f, 1f, .06f);
                ib.raycastTarget = false;
                var hb = Get<HorizontalLayoutGroup>(badge.gameObject);
                hb.padding = new RectOffset(12, 12, 6, 6);
                hb.childAlignment = TextAnchor.MiddleLeft;
                hb.childControlWidth = hb.childControlHeight = true;
                hb.childForceExpandWidth = true;
                hb.childForceExpandHeight = false;
                Get<LayoutElement>(badge.gameObject).minHeight = 40;
            }
            // _badge is the text line that sits at the top of the scroll content, above the rule
            // and the controls.
            _badge = Txt(badge, "", 17, CStageInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
            Rule(content, new Color(1, 1, 1, .10f));
            BuildControls(content);
        }
    }
}
