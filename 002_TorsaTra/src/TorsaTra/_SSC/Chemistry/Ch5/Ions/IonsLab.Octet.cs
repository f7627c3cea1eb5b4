/*
 * Runs the octet part: LoadOctet builds a central atom at the origin with its partners parked
 * outward, plus electron dots whose positions are closures over each partner's join progress j.
 * The learner first guesses from OctetChoices, and OctetAnswer records one guess per molecule.
 * OctetJoin sets every partner moving, UpdateOctet advances j each frame, and PlaceOctet
 * re-evaluates every atom and electron position. When the last partner lands, OctetDone counts
 * electrons with OCount, fills that molecule's table row and shows the result. OctetUI redraws
 * pills, the question and the guide after each step, and the builders at the end create the panels
 * whose references these methods share.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch5.Ions
{
    // Part 1 (অষ্টক ও দুই): a central atom and its partners come together; each bond is one
    // electron from each side, shared. Counting the electrons round each atom shows who reaches
    // eight (two for H) and who does not (BeCl2, BF3). Also the noble gas and formula parts'
    // text panel and reference clearing that the builders call.
    public partial class IonsLab
    {
        /// <summary>
        /// Answer pill values. OctetUI finds the correct pill by looking up the molecule's fin
        /// here, and OctetAnswer compares the chosen pill index against it.
        /// </summary>
        static readonly int[] OctetChoices = { 2, 4, 6, 8 };

        // Outer-shell electrons of the atoms the octet part uses.
        static int OValence(string e) => e switch
        {
            "H" => 1, "Be" => 2, "B" => 3, "C" => 4, "N" => 5, "O" => 6, "F" => 7, "Cl" => 7, _ => 0,
        };

        /// <summary>
        /// The molecule currently loaded; the clamp in LoadOctet keeps _oi in range.
        /// </summary>
        OMol OX => OMols[_oi];

        void ClearStructRefs()
        {
            _sAtoms.Clear(); _sBonds.Clear(); _steppers.Clear();
            _mPills = null; _morphBtn = null; _sCheck = null; _sAsk = null;
        }

        /// <summary>
        /// BuildOctetInfo refills _oCells and _oRows in molecule order, so clearing them here keeps
        /// their indices aligned with OMols when the panels are rebuilt.
        /// </summary>
        void ClearOctetRefs()
        {
            _oAtoms.Clear(); _oEls.Clear(); _oParts.Clear(); _oCells.Clear(); _oRows.Clear();
            _oMolPills = _oOpts = null; _oJoin = null;
        }

        /// <summary>
        /// Creates the 3D root, the Molecule group that LoadOctet empties and refills, the formula
        /// label and the result label.
        /// </summary>
        void BuildOctetStage()
        {
            _oRoot = Node("Octet Model", _view, true).transform;
            _oGrp = Node("Molecule", _oRoot, false).transform;
            _oName = Label(_oRoot, "", CLabel, 4.4f, "Name Label", false);
            _oName.transform.localPosition = new Vector3(0f, 3.75f, 0f);
            _result3D = ResultLabel(_oRoot, 3.05f, 8.6f);
        }

        /// <summary>
        /// Forgets every guess and every completed molecule, then puts "?" back in each table row
        /// from column 1 on, since column 0 keeps the formula. It then opens molecule index 1.
        /// </summary>
        void ResetOctet()
        {
            _oPicked.Clear(); _oFull.Clear();
            for (int i = 0; i < _oCells.Count; i++)
                for (int c = 1; c < _oCells[i].Count; c++) SetText(_oCells[i][c], "?");
            LoadOctet(1);
        }

        /// <summary>
        /// Shell ring radius is the element radius plus 0.45. Partners are placed from these radii
        /// so that neighbouring rings end up 0.1 apart.
        /// </summary>
        float ORing(string e) => ElRad(e) + 0.45f;

        void LoadOctet(int i)
        {
            // Clamping lets callers pass any index. Each load clears the group and the
            // per-molecule state, but not _oPicked or _oFull, so a guess or a finished row
            // survives reloading the same molecule.
            _oi = Mathf.Clamp(i, 0, OMols.Length - 1);
            var m = OX;
            ClearChildren(_oGrp);
            _oAtoms.Clear(); _oEls.Clear(); _oParts.Clear();
            _oSel = -1; _oLastN = -1; _oFinished = false;

            var center = OAtomAt(m.c, Vector3.zero);
            float rc = center.r;
            for (int k = 0; k < m.p.Length; k++)
            {
                float a = m.ang[k] * Mathf.Deg2Rad;
                var dir = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
                float rp = ORing(m.p[k]);
                // Each partner starts at far, 2.2 beyond contact along its angle. It is lerped to
                // home, where the two shell rings sit 0.1 apart, as its j goes from 0 to 1.
                Vector3 home = dir * (rc + rp + 0.1f), far = dir * (rc + rp + 2.2f);
                var at = OAtomAt(m.p[k], far);
                _oParts.Add(new OPart { P = at, home = home, far = far, j = 0f, go = false });
            }

            // Central electrons: the first one per partner goes to that bond, the rest stay put.
            int nc = OValence(m.c);
            // Electrons are spaced evenly from 90°: with nc 3 (B) they sit at 90°, 210° and 330°.
            // Slot e pairs with partner e, so B with three F sends all three to bonds, while N
            // with three H keeps two on the ring.
            for (int e = 0; e < nc; e++)
            {
                int slot = e;
                float a0 = (90f + slot * 360f / nc) * Mathf.Deg2Rad;
                var ring = new Vector3(Mathf.Cos(a0), Mathf.Sin(a0), 0f) * rc;
                if (slot < _oParts.Count)
                {
                    var part = _oParts[slot];
                    // The closure captures this iteration's ring and part. PlaceOctet re-evaluates
                    // it every frame, so the electron slides toward the central side (-1) of that
                    // bond as part.j rises.
                    AddOEl(CPink, () => Vector3.Lerp(ring, BondPoint(part, -1f), Smooth(part.j)));
                }
                else AddOEl(CPink, () => ring);
            }
            // Partner electrons: the first one joins the bond, the others ring the partner.
            for (int k = 0; k < _oParts.Count; k++)
            {
                var part = _oParts[k];
                int np = OValence(part.P.e);
                for (int e = 0; e < np; e++)
                {
                    float a0 = (90f + e * 360f / np) * Mathf.Deg2Rad;
                    var off = new Vector3(Mathf.Cos(a0), Mathf.Sin(a0), 0f) * part.P.r;
                    // Only electron 0 moves, to the +1 side of the bond. The rest are offsets from
                    // the partner's live position, so they travel with the partner from far to
                    // home.
                    if (e == 0) AddOEl(CPos, () => Vector3.Lerp(part.P.g.localPosition + off, BondPoint(part, 1f), Smooth(part.j)));
                    else AddOEl(CPos, () => part.P.g.localPosition + off);
                }
            }

            SetLabel(_oName, IonsContent.Sub(m.f), CLabel);
            // Clears the 3D result text and hides the result until OctetDone. PlaceOctet(0) then
            // puts everything at its j = 0 position before the first frame.
            ResultTo3D("", 0);
            HideResult();
            Note(_oMsg, "আগে অনুমান করুন, তারপর \"জোড়া লাগান\" চাপুন।");
            ShowTip("<b>" + IonsContent.Sub(m.f) + "</b>: কেন্দ্রে " + m.c + " (" + IonsContent.Bn(nc) + "টি বাইরের ইলেকট্রন)");
            PlaceOctet(0f);
            OctetUI();
        }

        /// <summary>
        /// Makes an atom under the Molecule group with a white shell ring. ringGlow stays null when
        /// the ring has no "Ring Glow" child. Atoms are appended to _oAtoms, so index 0 is the
        /// centre and index k + 1 is partner k.
        /// </summary>
        OAtom OAtomAt(string e, Vector3 pos)
        {
            var g = Node(e + " Atom", _oGrp, false).transform;
            g.localPosition = pos;
            Atom(g, e, e, ElRad(e));
            float r = ORing(e);
            var go = Ring(g, "Shell", r, 0.02f, Color.white, false);
            var at = new OAtom { e = e, g = g, r = r, col = ElColor(e), ring = go.GetComponent<MeshRenderer>() };
            var gl = go.transform.Find("Ring Glow");
            at.ringGlow = gl ? gl.GetComponent<MeshRenderer>() : null;
            _oAtoms.Add(at);
            return at;
        }

        void AddOEl(Color c, System.Func<Vector3> fn)
        {
            var b = Electron(_oGrp, "Electron", 0.11f, c, false);
            _oEls.Add(new OEl { b = b, col = c, fn = fn });
        }

        // The shared pair sits on the bond, a little to either side of it.
        static Vector3 BondPoint(OPart part, float side)
        {
            // The central atom sits at the origin, so half the partner's position is the bond
            // midpoint. Crossing with forward gives the in-plane normal, and side ±1 moves the dot
            // 0.12 either way so the two shared electrons sit apart.
            Vector3 mid = part.P.g.localPosition * 0.5f;
            Vector3 n = Vector3.Cross(part.P.g.localPosition, Vector3.forward).normalized;
            return mid + n * (0.12f * side);
        }

        // Electrons round atom a: its own, plus one from each partner it has fully joined.
        int OCount(int a)
        {
            // Out-of-range indices count 0. The centre gains one electron per partner whose j is
            // at 1, and a partner gains one from its own bond. CH4 gives 4 + 4 = 8 for C and 1 + 1
            // = 2 for each H; BF3 gives 3 + 3 = 6 for B.
            if (a < 0 || a >= _oAtoms.Count) return 0;
            int n = OValence(_oAtoms[a].e);
            if (a == 0) { foreach (var p in _oParts) if (p.j >= 1f) n++; }
            else if (_oParts[a - 1].j >= 1f) n++;
            return n;
        }

        void OctetAnswer(int i)
        {
            var m = OX;
            // Only the first guess per molecule key counts; later taps return without changing the
            // note or the table.
            if (_oPicked.ContainsKey(m.k)) return;
            _oPicked[m.k] = i;
            bool ok = OctetChoices[i] == m.fin;
            Note(_oMsg, (ok ? "<b>ঠিক!</b> " : "<b>হয়নি, উত্তর " + IonsContent.Bn(m.fin) + "টি।</b> ")
                + "এবার \"জোড়া লাগান\" চেপে গুনে দেখুন।", ok ? 1 : 2);
            OctetUI();
        }

        void OctetJoin()
        {
            // The first partner's go flag stands for all of them, because this method sets every
            // flag together. A molecule without partners does nothing here.
            if (_oParts.Count == 0 || _oParts[0].go) return;
            foreach (var p in _oParts) p.go = true;
            OctetUI();
        }

        void OctetDone()
        {
            var m = OX;
            _oFinished = true;
            _oFull.Add(m.k);
            // outer is the first partner's count, or the centre's count when there are no
            // partners. An H centre always gets the two-electron rule text, but rule also needs c
            // to be 2 before it counts as stable.
            int c = OCount(0);
            int outer = _oAtoms.Count > 1 ? OCount(1) : c;
            bool rule = c == 8 || (m.c == "H" && c == 2);
            string ruleText = m.c == "H" ? "দুই-এর নিয়ম" : c == 8 ? "অষ্টক পূর্ণ" : "অষ্টক হয়নি";
            // The guard covers a molecule that has no table row. Cells 1 to 3 are the centre, side
            // and rule columns.
            if (_oi < _oCells.Count)
            {
                var cells = _oCells[_oi];
                SetText(cells[1], IonsContent.Bn(c));
                SetText(cells[2], IonsContent.Bn(outer));
                SetText(cells[3], ruleText);
            }
            string s = m.c + "-এর চারপাশে " + IonsContent.Bn(c) + "টি ইলেকট্রন · " + ruleText;
            Note(_oMsg, (rule ? "<b>স্থিতিশীল!</b> " : "<b>ব্যতিক্রম!</b> ") + s
                + (rule ? "" : "। তবু জোড়ায় জোড়ায় আছে, তাই দুই-এর নিয়ম মানে।"), rule ? 1 : 2);
            ShowResult(s, rule ? 1 : 2);
            if (rule) Celebrate(Vector3.zero);
            OctetUI();
        }

        void OctetClick(Vector2 pos)
        {
            var t = new List<Transform>();
            foreach (var a in _oAtoms) t.Add(a.g);
            // Pick returns the tapped atom's index in _oAtoms order. A miss gives a negative
            // value, which clears the selection and shows no tip.
            _oSel = Pick(pos, t);
            // _oSelT sets the phase of the selection pulse that PlaceOctet reads.
            _oSelT = Time.time;
            if (_oSel < 0) return;
            var at = _oAtoms[_oSel];
            int n = OCount(_oSel);
            _oLastN = n;
            ShowTip("<b>" + IonsContent.ElName(at.e) + " (" + at.e + ")</b>: চারপাশে <b>" + IonsContent.Bn(n) + "টি</b> ইলেকট্রন");
        }

        void PlaceOctet(float t)
        {
            // Partners are placed first, so the electron closures that read partner positions see
            // this frame's values.
            foreach (var p in _oParts)
                if (p.P.g) p.P.g.localPosition = Vector3.Lerp(p.far, p.home, Smooth(p.j));
            foreach (var el in _oEls)
                if (el.b != null && el.b.root) el.b.root.localPosition = el.fn();
            for (int i = 0; i < _oAtoms.Count; i++)
            {
                var a = _oAtoms[i];
                bool sel = i == _oSel;
                // The selected ring is gold. After finishing, the centre turns leaf for 8
                // electrons or an H centre, and CNeg otherwise; all other rings are white. The
                // pulse swings from 0.3 to 0.9 from the selection time, or stays at 0.4, and is
                // then scaled by glowStrength and clamped.
                Color c = sel ? CGold : (i == 0 && _oFinished ? (OCount(0) == 8 || a.e == "H" ? CLeaf : CNeg) : Color.white);
                float pulse = sel ? 0.6f + 0.3f * Mathf.Sin((t - _oSelT) * 6f) : 0.4f;
                TintColor(a.ring, new Color(c.r, c.g, c.b, 0.85f));
                TintColor(a.ringGlow, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.3f * pulse * glowStrength)));
            }
        }

        void UpdateOctet(float dt, float raw)
        {
            bool moving = false;
            foreach (var p in _oParts)
                if (p.go && p.j < 1f) { p.j = Mathf.Min(1f, p.j + dt * 0.8f); moving = true; }
            PlaceOctet(Time.time);
            if (moving && _oParts.TrueForAll(p => p.j >= 1f) && !_oFinished) OctetDone();
        }

        /// <summary>
        /// The electron count appears only once the molecule has been finished.
        /// </summary>
        string OctetBadge() => "অণু · " + IonsContent.Sub(OX.f) + (_oFull.Contains(OX.k) ? " · " + IonsContent.Bn(OCount(0)) + "টি" : "");

        void OctetUI()
        {
            var m = OX;
            if (_oMolPills != null) for (int i = 0; i < _oMolPills.Count; i++) SetPillOn(_oMolPills[i], i == _oi);
            // Rows are indexed like OMols; the faint white fill marks the rows that are not
            // current.
            for (int i = 0; i < _oRows.Count; i++) if (_oRows[i]) _oRows[i].color = i == _oi ? CAccentSoft : new Color(1f, 1f, 1f, 0.03f);
            SetText(_oQ, "<b>আগে অনুমান করুন:</b> জোড়া লাগলে " + m.c + "-এর চারপাশে কয়টি ইলেকট্রন থাকবে?");
            bool picked = _oPicked.ContainsKey(m.k);
            MarkPills(_oOpts, picked, System.Array.IndexOf(OctetChoices, m.fin), picked ? _oPicked[m.k] : -1);
            if (_oJoin != null) SetPillDisabled(_oJoin, _oParts.Count > 0 && _oParts[0].go);
            string[] g = { "বাম প্যানেলের প্রশ্নের উত্তর দিন", "\"জোড়া লাগান\" চাপুন", "বাম দিক থেকে অন্য অণু বাছুন" };
            // The guide step follows state: no guess yet, then guessed but not joined, then
            // finished, which points at the next molecule pill.
            if (!picked) { Guide(g, 0); PointPanel(ParentRect(_oQ)); }
            else if (!_oFinished) { Guide(g, 1); Point(_oJoin); }
            else { Guide(g, 2); PointPanel(NextPill(_oMolPills, _oi)); }
            UpdateBadge();
        }

        void BuildOctetControls(Transform content)
        {
            var p = VBox(content, 10, "Octet Panel");
            Section(p, "অণু বাছুন");
            // The pill index goes straight to LoadOctet, so pills must be in OMols order.
            _oMolPills = PillFlow(p, "Molecule Buttons", OMols.Length, 1, 17, LoadOctet);
            for (int i = 0; i < OMols.Length; i++) SetPillText(_oMolPills[i], IonsContent.Sub(OMols[i].f));
            var ask = Card(p, "Ask Card", CAccentSoft, 12, new RectOffset(12, 12, 10, 12));
            _oQ = InfoText(ask, "", 16, CInk, "Question");
            _oOpts = PillFlow(ask, "Answer Buttons", OctetChoices.Length, 0, 18, OctetAnswer);
            for (int i = 0; i < OctetChoices.Length; i++) SetPillText(_oOpts[i], IonsContent.Bn(OctetChoices[i]) + "টি");
            NoteCard(p, out _oMsg);
            Pause(p);
            _oJoin = ActionButton("জোড়া লাগান", OctetJoin);
            // Reloads the same molecule; the guess stored in _oPicked is kept.
            var again = ActionButton("আবার শুরু", () => LoadOctet(_oi));
            ShowActions(_oJoin, again);
            _ctrlRoots[1] = p.gameObject;
        }

        void BuildOctetInfo(Transform content)
        {
            var p = VBox(content, 12, "Octet Info");
            InfoHeader(p, IonsContent.OEyebrow, IonsContent.PartTags[1], IonsContent.OTitle);
            var intro = InfoBlock(p, "Intro");
            InfoText(intro, IonsContent.OBody, 18, CInk, "Body");
            var tbl = Block(p, "Octet Table", "কার চারপাশে কয়টি");
            GridRow(tbl, new[] { "অণু", "কেন্দ্রে", "পাশে", "নিয়ম" }, true, null, out _, out _);
            for (int i = 0; i < OMols.Length; i++)
            {
                int k = i;
                // k is a per-iteration copy, so each row's click loads its own molecule. The
                // header row's cells are discarded, so _oCells[i] belongs to OMols[i].
                GridRow(tbl, new[] { IonsContent.Sub(OMols[i].f), "?", "?", "?" }, false, () => LoadOctet(k), out var cells, out var bg);
                _oCells.Add(cells); _oRows.Add(bg);
            }
            InfoText(tbl, IonsContent.OTableNote, 14, CMuted, "Note");
            ExampleCards(p, IonsContent.OExamples);
            _panes[1] = p.gameObject;
        }

        void BuildNobleInfo(Transform content)
        {
            var p = VBox(content, 12, "Noble Info");
            InfoHeader(p, IonsContent.NEyebrow, IonsContent.PartTags[2], IonsContent.NTitle);
            var intro = InfoBlock(p, "Intro");
            InfoText(intro, IonsContent.NBody, 18, CInk, "Body");
            var tbl = Block(p, "Noble Table", "সর্বশেষ স্তরে কয়টি");
            GridRow(tbl, new[] { "মৌল", "স্তর", "বিন্যাস", "অবস্থা" }, true, null, out _, out _);
            for (int i = 0; i < NB.Length; i++)
            {
                int k = i;
                // Shells are joined with commas. Each row loads its own noble gas entry through
                // LoadNoble, and _nRows tracks the row backgrounds.
                GridRow(tbl, new[] { NB[i].s, string.Join(", ", NB[i].sh), NB[i].cfg, NB[i].hi }, false, () => LoadNoble(k), out _, out var bg);
                _nRows.Add(bg);
            }
            ExampleCards(p, IonsContent.NExamples);
            _panes[2] = p.gameObject;
        }
    }
}
