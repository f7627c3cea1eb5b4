/*
 * Drives and builds the redox section of the reaction lab, and supplies the molecule-building
 * helpers the lab shares. UpdateRedox runs each frame in one of two modes: mode 1 tilts a balance
 * beam from the oxidation-number sums, and otherwise it animates electrons moving between two
 * atoms. It also reveals half-reaction lines over time. Spec, LayoutTree and LayoutSp turn a
 * species key into centred atom positions with parent links, which MkMol then turns into spheres
 * and bonds. The Build methods create the controls panel and the info pane and register them under
 * slot 2 in _ctrlRoots and _panes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    public partial class ReactionLab
    {
        // ------------------------------------------------------------------ motion

        void UpdateRedox(float dt)
        {
            // Orbit angles come from the shared lab clock, not from dt, so electrons keep a steady
            // phase between frames.
            float tt = _clock;

            // Mode 1 is the oxidation-number balance; it returns early so none of the electron
            // animation below runs.
            if (_rdMode == 1)
            {
                OnSums(out int a, out int b);
                // Each unit of difference between the two sums tilts the beam by 0.045 rad. For
                // example, a−b = 3 gives 0.135 rad, and any difference of 8 or more hits the ±0.32
                // cap.
                float target = Mathf.Clamp((a - b) * 0.045f, -0.32f, 0.32f);
                // Eases toward the target instead of snapping; at dt = 0.02 the tilt covers 6% of
                // the gap per frame, and Min stops a long frame from overshooting.
                _rdTilt += (target - _rdTilt) * Mathf.Min(1f, dt * 3f);
                _rdBeam.localRotation = Quaternion.Euler(0f, 0f, _rdTilt * Mathf.Rad2Deg);
                for (int i = 0; i < 2; i++)
                {
                    // Beam ends sit at ±2.6 in beam space and are taken to world space so that
                    // they follow the tilt.
                    Vector3 w = _rdBeam.TransformPoint(new Vector3(i == 0 ? -2.6f : 2.6f, 0, 0));
                    Vector3 ow = _rdO.InverseTransformPoint(w);
                    // Pans are only moved, not rotated, so they hang level 1.15 below each beam
                    // end while the beam tilts.
                    _rdPans[i].localPosition = ow - new Vector3(0, 1.15f, 0);
                    // The string runs from just above the pan (+0.02) up to the beam end.
                    Rod(_rdStrings[i], _rdPans[i].localPosition + new Vector3(0, 0.02f, 0), ow, 0.03f);
                }
                return;
            }

            // Electron mode needs both atoms built; until then only the balance logic above can
            // run.
            if (_rdA == null || _rdB == null) return;
            var pr = PR[_rdPi];
            // Fraction of A's transferable electrons already sent, and below, the fraction B now
            // holds; both are 0..1 when counts stay within pr.n.
            float oax = (float)_rdSent / pr.n;
            float obx = (float)_rdEB.Count / pr.n;
            // Each radius is interpolated between the pair's start and end radii, so atoms visibly
            // shrink or grow as electrons move.
            float raA = Mathf.Lerp(pr.ra0, pr.ra1, oax);
            float rbB = Mathf.Lerp(pr.rb0, pr.rb1, obx);
            // Scale is twice the radius because the scale is the sphere's diameter.
            _rdA.m.transform.localScale = Vector3.one * (raA * 2f);
            _rdB.m.transform.localScale = Vector3.one * (rbB * 2f);

            for (int i = 0; i < _rdEA.Count; i++)
            {
                // Adding i·π puts a second electron on the opposite side of the same orbit.
                float ang = tt * 1.6f + i * Mathf.PI;
                float rr = raA + 0.35f;
                // The orbit runs 0.35 outside the atom surface; the unequal 0.6 and 0.8 factors on
                // y and z make it a tilted ellipse around the atom's x position.
                _rdEA[i].root.localPosition = new Vector3(_rdA.g.localPosition.x + rr * Mathf.Cos(ang), rr * Mathf.Sin(ang) * 0.6f, rr * Mathf.Sin(ang) * 0.8f);
            }
            for (int i = 0; i < _rdEB.Count; i++)
            {
                // B's electrons orbit in the opposite direction at a slightly slower rate.
                float ang = -tt * 1.4f + i * Mathf.PI;
                float rr = rbB + 0.35f;
                _rdEB[i].root.localPosition = new Vector3(_rdB.g.localPosition.x + rr * Mathf.Cos(ang), rr * Mathf.Sin(ang) * 0.6f, rr * Mathf.Sin(ang) * 0.8f);
            }

            // Iterates backwards so RemoveAt on arrival does not skip the next shot.
            for (int i = _rdShots.Count - 1; i >= 0; i--)
            {
                var s = _rdShots[i];
                // At 1.2 per second a shot reaches B in about 0.83 s.
                s.t += dt * 1.2f;
                float u = Mathf.Clamp01(s.t);
                // The target is recomputed each frame from B's current radius, so shots land on
                // B's orbit even as B grows.
                Vector3 to = _rdB.g.localPosition + new Vector3(-rbB - 0.35f, 0, 0);
                // The control point is raised 1.3 above the midpoint, which makes the flight an
                // arc.
                Vector3 mid = Vector3.Lerp(s.from, to, 0.5f) + new Vector3(0, 1.3f, 0);
                // Quadratic Bézier: u = 0 gives from, u = 1 gives to, and u = 0.5 gives 0.25·from
                // + 0.5·mid + 0.25·to.
                s.b.root.localPosition = s.from * ((1 - u) * (1 - u)) + mid * (2 * u * (1 - u)) + to * (u * u);
                // The trail particle is skipped when dt is zero, so nothing piles up while paused.
                if (dt > 0) Spawn(VL(s.b.root), Vector3.zero, CPink, 0.12f, 0.35f, 0.96f);
                // The shot is removed before RdArrive is called, so the arrival handler sees the
                // shot list without it.
                if (u >= 1f) { _rdShots.RemoveAt(i); RdArrive(s); }
            }

            // A negative _rdEqT means no reveal is in progress.
            if (_rdEqT >= 0f)
            {
                _rdEqT += dt;
                // One line shows immediately and one more every 0.45 s: t = 0 → 1, t = 0.45 → 2, t
                // = 0.9 → 3, capped at the pair's line count.
                int want = Mathf.Min(pr.eq.Length, Mathf.FloorToInt(_rdEqT / 0.45f) + 1);
                // Also bounded by the three pre-built text lines, so it never indexes past
                // _rdEqLines.
                while (_rdEqShown < want && _rdEqShown < _rdEqLines.Count)
                {
                    // Each line is numbered with ReactionContent.Bn of its 1-based position.
                    SetText(_rdEqLines[_rdEqShown], ReactionContent.Bn(_rdEqShown + 1) + ". " + pr.eq[_rdEqShown]);
                    _rdEqShown++;
                }
                if (_rdEqShown >= pr.eq.Length) _rdEqT = -1f;
            }
        }

        string RedoxBadge()
        {
            // Mode 0 names the current reaction pair's two species; any other mode names the
            // selected compound.
            return _rdMode == 0 ? "ইলেকট্রন আদান-প্রদান · " + PR[_rdPi].a + " ও " + PR[_rdPi].b
                                : "জারণ সংখ্যা · " + ON[_rdOi].f;
        }

        // ------------------------------------------------------------------ UI

        void BuildRedoxControls(Transform content)
        {
            // Panel children are stacked in order: mode switch, pair pills, compound pills, ask
            // card, note and key card.
            var rc = VBox(content, 10f, "Redox Panel");
            _rdModes = Modes(rc, new[] { "ইলেকট্রন দেওয়া-নেওয়া", "জারণ সংখ্যা বের করুন" }, SetRdMode);

            var pairs = new string[PR.Length];
            for (int i = 0; i < PR.Length; i++) pairs[i] = PR[i].f;
            // Pill index i matches PR[i], and RdLoad receives that index.
            _rdPairPills = Choices(rc, "বিক্রিয়া বাছুন", pairs, 17f, RdLoad, out _rdPairBox);
            var cmps = new string[ON.Length];
            for (int i = 0; i < ON.Length; i++) cmps[i] = ON[i].f;
            // Compound pills follow the order of ON, so OnLoad's index points into ON.
            _rdOnPills = Choices(rc, "যৌগ বা আয়ন বাছুন", cmps, 18f, OnLoad, out _rdOnBox);

            _rdAsk = MakeAsk(rc, "Ask Card", 2, RdPick);
            NoteCard(rc, out _rdMsg);

            var key = Card(rc, "Key Card", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 6f);
            Section(key, "মনে রাখুন");
            // The legend colours pair electron loss with a rising number and electron gain with a
            // falling one.
            InfoRow(key, Hex("a5d8ff", 1f), "ইলেকট্রন ত্যাগ = জারণ", "সংখ্যা বাড়ে", CInk);
            InfoRow(key, Hex("ffc9c9", 1f), "ইলেকট্রন গ্রহণ = বিজারণ", "সংখ্যা কমে", CInk);

            Pause(rc);
            _rdSend = ActionButton("ইলেকট্রন পাঠান", () => RdSend());
            // Reset reloads the current pair index, which restarts that pair's animation.
            _rdReset = ActionButton("আবার শুরু", () => RdLoad(_rdPi));
            _rdMinus = ActionButton("x কমান (−)", () => OnStep(-1));
            _rdPlus = ActionButton("x বাড়ান (+)", () => OnStep(1));
            _rdCheck = ActionButton("মিলিয়ে দেখুন", OnCheck);

            // Slot 2 ties this panel to the same section as _panes[2] and PartTags[2].
            _ctrlRoots[2] = rc.gameObject;
        }

        void BuildRedoxInfo(Transform content)
        {
            var box = VBox(content, 12f, "Redox Info");
            InfoHeader(box, "৭.২.৩ · জারণ-বিজারণ ও জারণ সংখ্যা", ReactionContent.PartTags[2], "যে দেয় সে জারিত, যে নেয় সে বিজারিত");

            var intro = InfoBlock(box, "Intro");
            _rdBody = InfoText(intro, "ইলেকট্রন <b>ত্যাগ</b> করলে <b>জারণ</b> (জারণ সংখ্যা বাড়ে), ইলেকট্রন <b>গ্রহণ</b> করলে <b>বিজারণ</b> (জারণ সংখ্যা কমে)। যে ইলেকট্রন দেয় সে <b>বিজারক</b>, যে নেয় সে <b>জারক</b>। দুটো একসাথে ঘটে।", 18f, CInk, "Body");

            _rdEqBox = Block(box, "Half Reactions", "অর্ধবিক্রিয়া (নিজে করলে লেখা হবে)");
            // The list is cleared first, so rebuilding the pane does not keep stale line
            // references.
            _rdEqLines.Clear();
            // Exactly three empty lines are made; UpdateRedox fills them in order.
            for (int i = 0; i < 3; i++) _rdEqLines.Add(InfoText(_rdEqBox, "", 18f, CInk, "Line"));

            _rdOnEqBox = Block(box, "Equation", "যোগফলের হিসাব");
            _rdOnEq = InfoText(_rdOnEqBox, "", 18f, CInk, "Equation");

            _rdTableBox = Block(box, "Solved Table", "একক কাজের খাতা");
            GridRow(_rdTableBox, new[] { "যৌগ", "মৌল", "জারণ সংখ্যা" }, true, out _);
            _rdRows.Clear();
            // Adds one row per ON entry in ON's order, so _rdRows[i] belongs to ON[i]; the third
            // cell starts as "?".
            foreach (var o in ON)
            {
                GridRow(_rdTableBox, new[] { o.f, o.x, "?" }, false, out var cells);
                _rdRows.Add(cells);
            }

            var nx = Block(box, "Next Question", "পরের প্রশ্ন");
            InfoText(nx, "সংযোজন, বিয়োজন, প্রতিস্থাপন, দহন: এগুলোর সবই জারণ-বিজারণ। আর কোন বিক্রিয়ায় ইলেকট্রন আদান-প্রদান হয় না? "
                + "\"বিক্রিয়ার প্রকার\" অংশে দেখুন।", 17f, CMuted, "Body");

            // Registered under slot 2, like the controls panel.
            _panes[2] = box.gameObject;
        }

        // ============================================================== M O L E C U L E S

        static Nd N(string e, params Nd[] ch) { return new Nd(e, ch); }

        /// <summary>
        /// Built on first access and cached in _spec; later reads return the same dictionary. Each
        /// tree's root element is the central atom and its children bond to it; an unknown key
        /// makes the indexer throw.
        /// </summary>
        static Dictionary<string, Sp> Spec
        {
            get
            {
                if (_spec != null) return _spec;
                var C = new Dictionary<string, Sp>();
                // bent and pyr only affect the directions of the root's children (see RootDirs).
                void Mo(string k, Nd t, bool bent = false, bool pyr = false) => C[k] = new Sp { t = t, bent = bent, pyr = pyr };
                Mo("H2", N("H", N("H")));
                Mo("O2", N("O", N("O")));
                Mo("N2", N("N", N("N")));
                Mo("Cl2", N("Cl", N("Cl")));
                Mo("I2", N("I", N("I")));
                Mo("HI", N("I", N("H")));
                Mo("HCl", N("Cl", N("H")));
                Mo("NO", N("N", N("O")));
                Mo("H2O", N("O", N("H"), N("H")), bent: true);
                Mo("CO2", N("C", N("O"), N("O")));
                Mo("CH4", N("C", N("H"), N("H"), N("H"), N("H")));
                Mo("NH3", N("N", N("H"), N("H"), N("H")), pyr: true);
                Mo("NaCl", N("Na", N("Cl")));
                Mo("NaOH", N("O", N("Na"), N("H")), bent: true);
                Mo("MgO", N("Mg", N("O")));
                Mo("Mg", N("Mg"));
                Mo("CaO", N("Ca", N("O")));
                Mo("CaCO3", N("C", N("O", N("Ca")), N("O"), N("O")));
                Mo("PCl5", N("P", N("Cl"), N("Cl"), N("Cl"), N("Cl"), N("Cl")));
                Mo("PCl3", N("P", N("Cl"), N("Cl"), N("Cl")), pyr: true);
                Mo("FeCl2", N("Fe", N("Cl"), N("Cl")));
                Mo("FeCl3", N("Fe", N("Cl"), N("Cl"), N("Cl")));
                Mo("Zn", N("Zn"));
                Mo("H2SO4", N("S", N("O", N("H")), N("O", N("H")), N("O"), N("O")));
                Mo("ZnSO4", N("S", N("O", N("Zn")), N("O"), N("O"), N("O")));
                Mo("AgNO3", N("N", N("O", N("Ag")), N("O"), N("O")));
                Mo("AgCl", N("Ag", N("Cl")));
                Mo("NaNO3", N("N", N("O", N("Na")), N("O"), N("O")));
                Mo("FeSO4", N("S", N("O", N("Fe")), N("O"), N("O"), N("O")));
                Mo("FeOH2", N("Fe", N("O", N("H")), N("O", N("H"))));
                Mo("Na2SO4", N("S", N("O", N("Na")), N("O", N("Na")), N("O"), N("O")));
                Mo("SiCl4", N("Si", N("Cl"), N("Cl"), N("Cl"), N("Cl")));
                Mo("SiOH4", N("Si", N("O", N("H")), N("O", N("H")), N("O", N("H")), N("O", N("H"))));
                Mo("CuSO4", N("S", N("O", N("Cu")), N("O"), N("O"), N("O")));
                Mo("UREA", N("C", N("O"), N("N", N("H"), N("H")), N("N", N("H"), N("H"))));
                Mo("C2H4", N("C", N("C", N("H"), N("H")), N("H"), N("H")));
                // Multi-part species list separate trees in parts, each placed at the matching
                // offs entry; parts are not bonded to each other.
                C["CuSO45"] = new Sp
                {
                    parts = new[] { N("Cu", N("O", N("S", N("O"), N("O"), N("O"))), N("O", N("H"), N("H")), N("O", N("H"), N("H")), N("O", N("H"), N("H")), N("O", N("H"), N("H"))), N("O", N("H"), N("H")) },
                    offs = new[] { Vector3.zero, new Vector3(0, -1.9f, 0.6f) }
                };
                C["NH4CNO"] = new Sp
                {
                    parts = new[] { N("N", N("H"), N("H"), N("H"), N("H")), N("C", N("N"), N("O")) },
                    offs = new[] { new Vector3(-0.75f, 0, 0), new Vector3(0.85f, 0, 0) }
                };
                // POLY has no tree; LayoutSp builds a fixed chain for it.
                C["POLY"] = new Sp { poly = true };
                _spec = C;
                return C;
            }
        }

        // Display radius per element
        static float AR(string e)
        {
            // Radii are in scene units and also set bond lengths in LayoutTree; any element not
            // listed gets 0.32.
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
                case "Ca": case "Ba": return 0.38f;
                case "Ag": return 0.34f;
                default: return 0.32f;
            }
        }

        /// <summary>
        /// Picks directions for the root's children by count; counts above 6 reuse the six axes
        /// cyclically in LayoutTree. Clone returns copies so the shared static arrays are not
        /// exposed.
        /// </summary>
        static Vector3[] RootDirs(int n, Sp d)
        {
            switch (n)
            {
                case 1: return new[] { Vector3.right };
                case 2: return d.bent ? new[] { new Vector3(0.8f, -0.6f, 0), new Vector3(-0.8f, -0.6f, 0) } : new[] { Vector3.right, Vector3.left };
                case 3: return (Vector3[])(d.pyr ? PYR : PL3).Clone();
                case 4: return (Vector3[])T4.Clone();
                case 5: return new[] { PL3[0], PL3[1], PL3[2], Vector3.forward, Vector3.back };
                default: return new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            }
        }

        // Three tetrahedral directions around the bond back to the parent
        static Vector3[] TetFill(Vector3 u)
        {
            // Up is swapped for right when u is nearly vertical, so the cross product does not
            // shrink toward zero.
            Vector3 a = Vector3.Cross(u, Mathf.Abs(u.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
            Vector3 b = Vector3.Cross(u, a).normalized;
            var d = new Vector3[3];
            for (int k = 0; k < 3; k++)
            {
                // Steps of 2.0944 rad (120°) spread the three directions evenly around u.
                float an = k * 2.0944f;
                // Each result has length sqrt(1/9 + 0.9428²) ≈ 1 and a dot product of −1/3 with u,
                // about 109.5°.
                d[k] = u * (-1f / 3f) + a * (0.9428f * Mathf.Cos(an)) + b * (0.9428f * Mathf.Sin(an));
            }
            return d;
        }

        /// <summary>
        /// Appends atoms depth-first: a parent always comes before its children, and pa holds the
        /// parent's index in outL.
        /// </summary>
        static void LayoutTree(Nd t, Sp d, Vector3 off, List<LA> outL)
        {
            void Rec(Nd node, Vector3 pos, Vector3 back, int pi)
            {
                int me = outL.Count;
                outL.Add(new LA { e = node.e, p = pos, pa = pi });
                int k = node.ch.Length;
                if (k == 0) return;
                // Only the root uses the species shape; deeper atoms fan out tetrahedrally away
                // from the bond back to their parent.
                Vector3[] dirs = pi < 0 ? RootDirs(k, d) : TetFill(back);
                for (int i = 0; i < k; i++)
                {
                    var c = node.ch[i];
                    Vector3 u = dirs[i % dirs.Length];
                    // Bond length is 1.25 times the summed radii; for O–H that is (0.25 + 0.17) ×
                    // 1.25 = 0.525.
                    float len = (AR(node.e) + AR(c.e)) * 1.25f;
                    Rec(c, pos + u * len, -u, me);
                }
            }
            Rec(t, off, Vector3.zero, -1);
        }

        // Layout a species into centered atoms
        static List<LA> LayoutSp(string sp)
        {
            var d = Spec[sp];
            var l = new List<LA>();
            if (d.poly)
            {
                // Eight carbons, each followed by its two hydrogens, so carbon i sits at index 3i;
                // pa = (i−1)·3 bonds it to the previous carbon.
                for (int i = 0; i < 8; i++)
                {
                    // x runs from −2.625 to 2.625 in 0.75 steps while y alternates ±0.22, which
                    // gives a zigzag chain.
                    float x = (i - 3.5f) * 0.75f;
                    float y = i % 2 == 1 ? 0.22f : -0.22f;
                    l.Add(new LA { e = "C", p = new Vector3(x, y, 0), pa = i > 0 ? (i - 1) * 3 : -1 });
                    int ci = l.Count - 1;
                    for (int s = -1; s <= 1; s += 2)
                        l.Add(new LA { e = "H", p = new Vector3(x, y + (i % 2 == 1 ? 0.42f : -0.42f), s * 0.55f), pa = ci });
                }
            }
            else if (d.parts != null)
            {
                for (int q = 0; q < d.parts.Length; q++)
                {
                    int baseI = l.Count;
                    var sub = new List<LA>();
                    // A default Sp is used, so parts ignore bent and pyr; parent indices are
                    // shifted by baseI into the combined list.
                    LayoutTree(d.parts[q], new Sp(), d.offs[q], sub);
                    foreach (var a in sub)
                        l.Add(new LA { e = a.e, p = a.p, pa = a.pa < 0 ? -1 : a.pa + baseI });
                }
            }
            else
            {
                LayoutTree(d.t, d, Vector3.zero, l);
            }
            Vector3 cen = Vector3.zero;
            foreach (var a in l) cen += a.p;
            // Max(1, …) avoids dividing by zero; an empty list keeps a zero centre.
            cen /= Mathf.Max(1, l.Count);
            // Subtracting the mean position centres the molecule on its own origin.
            for (int i = 0; i < l.Count; i++) { var a = l[i]; a.p -= cen; l[i] = a; }
            return l;
        }

        Material BondLight { get { return Lit("bond_light", Hex("ced4da", 1f), 0.7f, 0.3f, Color.black); } }

        MeshRenderer AtomL(Transform parent, string sym, float r, out TextMeshPro label)
        {
            var m = Atom(parent, "Atom " + sym, sym, r, false);
            // Reads the newest _letters key, which is this atom's label only if Atom added one; an
            // empty list gives null.
            label = _letters.Count > 0 ? _letters[_letters.Count - 1].Key : null;
            return m;
        }

        Mol MkMol(Transform parent, string sp, Dictionary<string, Color> cm = null)
        {
            var la = LayoutSp(sp);
            var m = new Mol { sp = sp, g = Node("Mol " + sp, parent, false).transform };
            foreach (var a in la)
            {
                var r = Atom(m.g, "Atom " + a.e, a.e, AR(a.e), false);
                r.transform.localPosition = a.p;
                Color c = ElColor(a.e);
                // A colour override also sets a faint emission at 5% of that colour.
                if (cm != null && cm.TryGetValue(a.e, out var oc)) { c = oc; Tint(r, c, c * 0.05f); }
                m.atoms.Add(new MolAtom { e = a.e, r = r, c = c });
            }
            // One bond per atom with a parent, running from the parent's position to the atom's.
            for (int i = 0; i < la.Count; i++)
                if (la[i].pa >= 0)
                {
                    var bd = MeshObj(m.g, "Bond", CylMesh, BondLight, Vector3.one, false);
                    Rod(bd.transform, la[la[i].pa].p, la[i].p, 0.10f);
                }
            float mx = 0f;
            // rad is the furthest atom surface from the centre, usable as a bounding radius.
            foreach (var a in la) mx = Mathf.Max(mx, a.p.magnitude + AR(a.e));
            m.rad = mx;
            return m;
        }

        /// <summary>
        /// Parses "key:count" items separated by commas; for example "H2:2, O2" gives (H2, 2) and
        /// (O2, 1). Null or empty input gives an empty list, and a non-numeric count makes
        /// int.Parse throw.
        /// </summary>
        static List<KeyValuePair<string, int>> ParseSp(string s)
        {
            var l = new List<KeyValuePair<string, int>>();
            if (string.IsNullOrEmpty(s)) return l;
            foreach (var tk in s.Split(','))
            {
                var p = tk.Split(':');
                l.Add(new KeyValuePair<string, int>(p[0].Trim(), p.Length > 1 ? int.Parse(p[1]) : 1));
            }
            return l;
        }

        Reactor MkReactor(Transform parent, float cx)
        {
            // cx is stored with the new root; the root's own position is not changed here.
            return new Reactor { root = Node("Reactor", parent, false).transform, cx = cx };
        }

        static void ReactorClear(Reactor R)
        {
            // Destroys the built objects and then empties the lists, marks the reactor as not
            // running (t = −1), and clears its done and broke flags.
            ClearChildren(R.root);
            R.re.Clear(); R.pr.Clear(); R.fly.Clear();
            R.t = -1f; R.done = false; R.broke = false;
        }
    }
}
