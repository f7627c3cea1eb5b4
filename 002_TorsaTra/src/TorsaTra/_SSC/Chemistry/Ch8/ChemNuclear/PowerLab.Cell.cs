/*
 * Builds and animates the 3D electrochemical cells of the power lab: element-coloured atoms with
 * symbol labels, bonds, a crucible or beaker holding two electrodes, a battery, wires with moving
 * electron dots, ions and bubbles. MakeCell assembles an ECell, registers it in _cells and returns
 * it. StepCell must then be called each frame with a delta time to advance that cell's clock, hop
 * animations, wire dots, ion drift and bubble pool. Ions enter through AddIon or AddWater, and the
 * cell's optional callbacks (dis, yTop, bubTop) let other code react when a charged ion reaches
 * its target electrode, or shape the liquid surface. Atom and MakeIon append label/host pairs to
 * the shared _letters list, which PlaceLetters uses to pull every label toward the camera.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UI = UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab : MonoBehaviour
    {
        /// <summary>
        /// Only empties the list; the cell GameObjects themselves are left in the scene.
        /// </summary>
        private void ClearCellRefs() => _cells.Clear();

        /// <summary>
        /// Symbols are matched case-sensitively, and anything not listed gets the default colour.
        /// Some pairs share a colour on purpose of the table as written: K and Mn, Cl and Cr, Mg
        /// and Ba.
        /// </summary>
        private static Color ElColor(string s)
        {
            switch (s)
            {
                case "H": return Hex("F1F3F5");
                case "Li": return Hex("CC5DE8");
                case "Be": return Hex("94D82D");
                case "B": return Hex("FFC078");
                case "C": return Hex("5C636A");
                case "N": return Hex("4DABF7");
                case "O": return Hex("FF4D6D");
                case "F": return Hex("8CE99A");
                case "Ne": return Hex("FFC9C9");
                case "Na": return Hex("B197FC");
                case "Mg": return Hex("63E6BE");
                case "Al": return Hex("C0C8D4");
                case "Si": return Hex("E0C097");
                case "P": return Hex("FFA94D");
                case "S": return Hex("FFD43B");
                case "Cl": return Hex("51CF66");
                case "Ar": return Hex("D0BFFF");
                case "K": return Hex("9775FA");
                case "Ca": return Hex("DEE2E6");
                case "He": return Hex("C3FAE8");
                case "Kr": return Hex("A5D8FF");
                case "Xe": return Hex("91A7FF");
                case "Rn": return Hex("E599F7");
                case "Fe": return Hex("E8590C");
                case "Cu": return Hex("D9773A");
                case "Zn": return Hex("9FB3C8");
                case "Ag": return Hex("E9ECEF");
                case "Pb": return Hex("7D8590");
                case "I": return Hex("9C36B5");
                case "Mn": return Hex("9775FA");
                case "Cr": return Hex("51CF66");
                case "Ba": return Hex("63E6BE");
                default: return Hex("ADB5BD");
            }
        }

        /// <summary>
        /// Radius used for a sphere of the given symbol: 0.30 for H, 0.42 for B/C/N/O, 0.40 for F
        /// and 0.55 for every other symbol.
        /// </summary>
        private static float ElRad(string s)
        {
            switch (s)
            {
                case "H": return 0.30f;
                case "C": case "N": case "O": case "B": return 0.42f;
                case "F": return 0.40f;
                default: return 0.55f;
            }
        }

        /// <summary>
        /// The material is requested from Lit under the key "atom_" plus the symbol. The six listed
        /// metals get 0.84 and 0.85 as Lit's third and fourth arguments instead of 0.80 and 0.04,
        /// and every atom passes its own colour scaled by 0.04 as the last argument.
        /// </summary>
        private Material ElMat(string s)
        {
            Color c = ElColor(s);
            bool met = s == "Ag" || s == "Al" || s == "Fe" || s == "Cu" || s == "Zn" || s == "Pb";
            return Lit("atom_" + s, c, met ? 0.84f : 0.80f, met ? 0.85f : 0.04f, c * 0.04f);
        }

        // গাঢ় স্লেট-ধূসর বন্ড ·
        private Material BondMat => Lit("bond_dark", Hex("3A4656"), 0.6f, 0.10f);

        private MeshRenderer Atom(Transform parent, string objName, string sym, float r, bool keep = false)
        {
            // Ball receives a material factory rather than a material, so ElMat only runs if Ball
            // needs it.
            MeshRenderer m = Ball(parent, objName, r, () => ElMat(sym), keep);
            // The sphere's scale is forced to the diameter 2r. PlaceLetters relies on this when it
            // reads the radius back as lossyScale.x * 0.5.
            m.transform.localScale = Vector3.one * (r * 2f);
            MeshFilter mf = m.GetComponent<MeshFilter>();
            if (mf && mf.sharedMesh != AtomMesh) mf.sharedMesh = AtomMesh;
            Color c = ElColor(sym);
            // Perceived brightness uses the 0.30/0.59/0.11 channel weights; above 0.72 the label
            // switches to dark ink. A colour with all channels near 0.95 scores about 0.95 and
            // gets dark text, while a mid-grey near 0.4 scores 0.4 and stays white.
            bool dark = c.r * 0.30f + c.g * 0.59f + c.b * 0.11f > 0.72f;
            // Two-letter symbols get a smaller font so they still fit on the ball: for r = 0.55,
            // "Na" gets 4.29 and "K" gets 5.06.
            TextMeshPro t = Label(parent, sym, dark ? Hex("1B2430") : Color.white, r * (sym.Length > 1 ? 7.8f : 9.2f),
                objName + " Symbol");
            t.fontStyle = FontStyles.Bold;
            t.transform.localPosition = m.transform.localPosition;
            // Registering the pair hands the label to PlaceLetters, which moves it each call
            // regardless of the local position set just above.
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(t, m.transform));
            return m;
        }

        /// <summary>
        /// Walks _letters backwards so RemoveAt does not skip entries. Pairs whose label or host
        /// was destroyed are purged. Inactive ones are kept but not moved.
        /// </summary>
        private void PlaceLetters()
        {
            Camera cam = Cam;
            if (!cam) return;
            Vector3 cp = cam.transform.position;
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                TMP_Text t = _letters[i].Key;
                Transform host = _letters[i].Value;
                if (!t || !host) { _letters.RemoveAt(i); continue; }
                if (!t.gameObject.activeInHierarchy) continue;
                Vector3 c = host.position;
                float rr = host.lossyScale.x * 0.5f;
                // Places the label on the line from the sphere centre toward the camera, just
                // outside the surface. A host with lossyScale.x 0.84 has radius 0.42, so the text
                // sits 0.483 units in front of the centre.
                t.transform.position = c + (cp - c).normalized * (rr * 1.15f);
            }
        }

        private Transform Bond(Transform parent, Vector3 a, Vector3 b, float thick, bool keep = false)
        {
            // Rod then stretches and orients the cylinder between points a and b with the given
            // thickness.
            MeshRenderer m = MeshObj(parent, "Bond", CylMesh, BondMat, Vector3.one, keep);
            Rod(m.transform, a, b, thick);
            return m.transform;
        }

        /// <summary>
        /// Each material property calls Lit on every access under its own fixed key.
        /// </summary>
        private Material Graphite => Lit("graphite", Hex("2B2F36"), 0.38f, 0.25f);
        private Material Platinum => Lit("platinum", Hex("DEE2E6"), 0.82f, 0.9f);
        private Material WireRed => Lit("wire_red", Hex("B02020"), 0.55f, 0.3f);
        private Material WireBlack => Lit("wire_black", Hex("26292E"), 0.5f, 0.3f);
        private Material Bench => Lit("lab_bench", Hex("5B3D24"), 0.42f, 0f);
        private Material Porcelain => Lit("porcelain", Hex("F1F3F5"), 0.78f, 0f);
        /// <summary>
        /// The six profile points run out along the base, up to height 2.08 at radius 1.3, across a
        /// 0.06 rim, back down the inner wall to 0.1 and in to the axis. The result is stored with
        /// Persist under "mesh_crucible".
        /// </summary>
        private Mesh CrucibleMesh => Persist("mesh_crucible", () => Lathe("Crucible", new[]
        {
            new Vector2(0f, 0f), new Vector2(1.07f, 0f), new Vector2(1.3f, 2.08f), new Vector2(1.24f, 2.08f),
            new Vector2(1.01f, 0.1f), new Vector2(0f, 0.1f)
        }, 72));

        /// <summary>
        /// Converts a point local to t into _view's local space by going through world space.
        /// </summary>
        private Vector3 VP(Transform t, Vector3 local) => _view.InverseTransformPoint(t.TransformPoint(local));

        /// <summary>
        /// Builds one complete cell under a new node, fills the ECell record, sets the polarity
        /// labels and appends the cell to _cells. crucible selects a porcelain crucible with molten
        /// salt; otherwise a beaker is used. low puts short electrodes above the battery instead of
        /// tall electrodes below it.
        /// </summary>
        private ECell MakeCell(Transform parent, string objName, bool crucible, bool low, float R, float liqH,
            float ex, Color liq, Material elMat)
        {
            ECell c = new ECell { g = Node(objName, parent).transform, R = R, ex = ex, low = low };
            Transform g = c.g;
            if (crucible)
            {
                // The profile's widest radius is 1.3, so scaling x and z by R/1.3 makes the rim
                // radius equal R.
                Solid(g, "Crucible", CrucibleMesh, Porcelain, Vector3.zero, new Vector3(R / 1.3f, 1f, R / 1.3f));
                c.liqTop = 1.61f;
                // The melt cylinder spans from 0.1 up to liqTop: a height of 1.51 centred at
                // 0.855, with a width of R * 1.66.
                c.melt = Solid(g, "Molten Salt", CylMesh,
                    Glass("molten_salt", Hex("FF922B", 0.62f), 0.92f, Hex("FF6B00") * 0.9f),
                    new Vector3(0f, 0.1f + (c.liqTop - 0.1f) * 0.5f, 0f),
                    new Vector3(R * 1.66f, c.liqTop - 0.1f, R * 1.66f));
                Glow(g, Hex("FF922B", 0.6f), 3.6f, "Melt Glow").localPosition = new Vector3(0f, c.liqTop * 0.7f, 0.4f);
            }
            else
            {
                float k = R / 1.66f;
                c.beaker = MakeBeaker(g, "Beaker", k, liqH / (3.2f * k), liq);
                // The liquid surface is liqH above the beaker floor offset of 0.08. Ions are kept
                // below this surface in RPos and StepCell.
                c.liqTop = 0.08f + liqH;
            }
            // ইলেকট্রোড ·
            c.eY0 = 0.30f;
            // In low layout the electrodes are 0.9 tall and the battery sits below the cell at
            // -0.95. Otherwise they are 2.75 tall and the battery hangs above at 4.15.
            c.eH = low ? 0.9f : 2.75f;
            c.BY = low ? -0.95f : 4.15f;
            c.labY = low ? 3.95f : 3.35f;
            for (int s = 0; s < 2; s++)
            {
                // Side 0 is always at -ex and side 1 at +ex. The same convention is used by
                // SetPol, CellEvent and StepCell.
                float sx = (s == 0 ? -1f : 1f) * ex;
                Vector3 p = new Vector3(sx, c.eY0 + c.eH * 0.5f, 0f);
                // Crucible electrodes are round rods; beaker electrodes are flat plates 0.18 deep.
                // eW comes from the ECell defaults.
                c.els[s] = crucible
                    ? Cyl(g, "Electrode", elMat, p, new Vector3(c.eW * 0.9f, c.eH, c.eW * 0.9f))
                    : Box(g, "Electrode", elMat, p, new Vector3(c.eW, c.eH, 0.18f));
            }
            c.battery = Node("Battery", g).transform;
            c.battery.localPosition = new Vector3(0f, c.BY, 0f);
            Box(c.battery, "Case", Lit("battery_case", Hex("1D2A44"), 0.55f, 0.2f), Vector3.zero, new Vector3(1.3f, 0.62f * 1f, 0.62f));
            Box(c.battery, "Band", Lit("battery_band", Hex("E8B923"), 0.7f, 0.6f), new Vector3(0f, 0f, 0f),
                new Vector3(0.42f, 0.64f, 0.64f));
            Tag3D(c.battery, "৯V", Hex("1D2A44"), 2.6f, new Vector3(0f, 0f, -0.34f));
            for (int t = 0; t < 2; t++)
            {
                float tx = (t == 0 ? -1f : 1f) * 0.72f;
                Cyl(c.battery, "Terminal", Steel, new Vector3(tx, 0f, 0f), new Vector3(0.16f, 0.14f, 0.16f),
                    Quaternion.Euler(0f, 0f, 90f));
                // Terminal signs are placeholders; SetPol overwrites both text and colour.
                c.term[t] = Tag3D(c.battery, "+", Color.white, 5f, new Vector3((t == 0 ? -1f : 1f) * 0.4f, 0.52f, 0f));
            }
            float ET = c.ET;
            List<Vector3>[] wp = new List<Vector3>[2];
            for (int s = 0; s < 2; s++)
            {
                float sgn = s == 0 ? -1f : 1f;
                float elX = sgn * ex;
                float ax = sgn * 0.8f;
                // side flips the wire's bulge so it curves toward wherever the battery is, up for
                // the tall layout and down for the low one.
                float side = low ? -1f : 1f;
                // In the tall layout the wire starts 0.38 above the electrode top, leaving room
                // for the clip added below.
                Vector3 top = new Vector3(elX, ET + (low ? 0f : 0.38f), 0f);
                wp[s] = Cable(g, s == 0 ? WireRed : WireBlack, 0.055f, new[]
                {
                    top,
                    new Vector3(elX * 1.3f, top.y + side * 0.45f, 0.12f),
                    new Vector3(ax * 1.45f, c.BY + side * -0.05f, 0.08f),
                    new Vector3(ax, c.BY, 0f)
                });
                if (!low) Clip(g, new Vector3(elX, ET + 0.05f, 0f), s == 0);
            }
            // The second wire's points are appended in reverse. This gives one path from electrode
            // 0 to the battery and on to electrode 1, along which the electron dots travel.
            List<Vector3> seq = new List<Vector3>(wp[0]);
            for (int i = wp[1].Count - 1; i >= 0; i--) seq.Add(wp[1][i]);
            c.wire = seq.ToArray();
            // Called at distance 0 only to get the path's total length.
            Along(c.wire, 0f, out float len);
            // Twelve dots start evenly spaced: on a path of length 6 they sit at 0, 0.5, 1.0 and
            // so on up to 5.5.
            for (int d = 0; d < 12; d++)
            {
                c.dots.Add(Glowing(g, "Electron", 0.060f, Hex("FFD43B"), 1.4f));
                c.dotS.Add(d / 12f * len);
            }
            // eLab starts at the origin; StepCell repositions and shows it only while current
            // flows.
            c.eLab = Tag3D(g, "e<sup>−</sup>", Hex("FFE066"), 3.4f, Vector3.zero);
            for (int s = 0; s < 2; s++)
                c.pol[s] = Tag3D(g, "", Color.white, 4.4f, new Vector3((s == 0 ? -1f : 1f) * (ex + 0.95f), c.labY, 0f));
            c.ions = Node("Ions", g).transform;
            c.fx = Node("Cell FX", g).transform;
            // A fixed pool of 36 inactive bubbles. Bubble only reuses these, so no more than 36
            // can be visible at once.
            for (int i = 0; i < 36; i++)
            {
                MeshRenderer mr = Ball(c.fx, "Bubble", 0.5f, () => Glass("bubble_glass", Hex("FFFFFF", 0.7f), 0.96f, Color.black));
                MeshFilter mflt = mr.GetComponent<MeshFilter>(); if (mflt) mflt.sharedMesh = AtomMesh;
                mr.gameObject.SetActive(false);
                c.bubs.Add(new EBub { m = mr });
            }
            ShadowBlob(g, new Vector3(0f, 0.012f, 0f), R * 2.6f, R * 2.2f);
            ShadowBlob(c.battery, new Vector3(0f, -0.3f, 0f), 1.8f, 1.1f);
            SetPol(c);
            _cells.Add(c);
            return c;
        }

        /// <summary>
        /// anode is true when side 0 is not reversed or side 1 is reversed. With rev false, side 0
        /// is the anode and side 1 the cathode; setting rev swaps both the electrode labels and the
        /// battery terminal signs.
        /// </summary>
        private void SetPol(ECell c)
        {
            for (int s = 0; s < 2; s++)
            {
                bool anode = !((s == 0) == c.rev);
                SetLabel(c.pol[s], anode ? "অ্যানোড (+)" : "ক্যাথোড (−)", anode ? Hex("FF8787") : Hex("74C0FC"));
                SetLabel(c.term[s], anode ? "+" : "−", anode ? Hex("FF8787") : Hex("74C0FC"));
            }
        }

        /// <summary>
        /// Random spot inside the liquid. The angle is uniform, and taking the square root of the
        /// radius draws gives uniform density over the disc of radius 0.8R. z is squashed by 0.6,
        /// matching the elliptical wall test in StepCell. y lies between 0.35 and liqTop - 0.25, so
        /// with liqTop 1.61 it spans 0.35 to 1.36.
        /// </summary>
        private Vector3 RPos(ECell c)
        {
            float a = Rnd(0f, 6.283f);
            float rr = Mathf.Sqrt(UnityEngine.Random.value) * c.R * 0.8f;
            return new Vector3(Mathf.Cos(a) * rr, 0.35f + UnityEngine.Random.value * (c.liqTop - 0.6f), Mathf.Sin(a) * rr * 0.6f);
        }

        private EIon MakeIon(Transform parent, string k, float labelSize)
        {
            IonDef d = Ions[k];
            // The ion's drawn radius is 1.55 times the definition's r. That value is also stored
            // in the returned EIon.
            float r = d.r * 1.55f;
            GameObject go = Node("Ion " + k, parent);
            Transform g = go.transform;
            MeshRenderer m = Ball(g, "Core", r, () => Lit("ion_" + k, d.c, 0.9f, 0.05f, d.c * 0.06f));
            m.transform.localScale = Vector3.one * (r * 2f);
            MeshFilter mf = m.GetComponent<MeshFilter>();
            if (mf) mf.sharedMesh = AtomMesh;
            CastShadow(m);
            bool dark = d.c.r * 0.3f + d.c.g * 0.59f + d.c.b * 0.11f > 0.72f;
            // Rich-text tags are stripped only to measure visible length. The label itself keeps
            // them, so a text like "Cl<sup>−</sup>" counts as 3 characters and gets size 6.4r.
            string vis = Regex.Replace(d.t, "<[^>]+>", "");
            TextMeshPro t = Label(g, d.t, dark ? Hex("1B2430") : Color.white,
                r * (vis.Length > 3 ? 5.2f : vis.Length > 2 ? 6.4f : 7.8f), "Ion Label");
            t.fontStyle = FontStyles.Bold;
            t.transform.localPosition = Vector3.zero;
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(t, m.transform));
            return new EIon { t = g, b = m, k = k, q = d.q, r = r };
        }

        /// <summary>
        /// at overrides the random position. born 0 makes StepCell grow the ion from zero scale.
        /// </summary>
        private EIon AddIon(ECell c, string k, Vector3? at = null)
        {
            EIon m = MakeIon(c.ions, k, 3.2f);
            m.t.localPosition = at ?? RPos(c);
            m.born = 0f;
            c.list.Add(m);
            return m;
        }

        /// <summary>
        /// Water is neutral, with q 0, so StepCell never pulls it toward an electrode. Because mol
        /// is set, StepCell spins it and leaves its 0.3 scale alone.
        /// </summary>
        private EIon AddWater(ECell c)
        {
            Mol mol = MkMol(c.ions, "H2O", null);
            mol.g.localScale = Vector3.one * 0.3f;
            mol.g.localPosition = RPos(c);
            EIon m = new EIon { t = mol.g, k = "W", q = 0, r = 0.15f, mol = mol };
            c.list.Add(m);
            return m;
        }

        /// <summary>
        /// The n balls are spread at fixed offsets from cos/sin of i*2.4 and i*1.7, so the same n
        /// always gives the same shape. The returned EIon is not added to any cell list; the caller
        /// decides where it goes.
        /// </summary>
        private EIon AddBlob(Transform parent, string text, Color col, int n, float labelSize)
        {
            Transform g = Node("Molecule", parent).transform;
            Material mat = Lit("blob_" + Key(col), col, 0.55f, 0f, col * 0.08f);
            for (int i = 0; i < n; i++)
            {
                MeshRenderer mr = Ball(g, "Atom", 0.09f, () => mat);
                MeshFilter mf = mr.GetComponent<MeshFilter>(); if (mf) mf.sharedMesh = AtomMesh;
                mr.transform.localPosition = new Vector3(
                    Mathf.Cos(i * 2.4f) * 0.1f, Mathf.Sin(i * 1.7f) * 0.08f, Mathf.Sin(i * 2.4f) * 0.1f);
            }
            TMP_Text lb = Label(g, text, Hex("CED4DA"), labelSize, "Molecule Label");
            lb.transform.localPosition = new Vector3(0f, 0.27f, 0f);
            return new EIon { t = g, k = "M", q = 0, r = 0.15f };
        }

        /// <summary>
        /// Reuses an ion instead of destroying it: it reappears at a random spot, at rest, and
        /// regrows from zero scale.
        /// </summary>
        private void Recycle(ECell c, EIon m)
        {
            m.t.localPosition = RPos(c);
            m.v = Vector3.zero;
            m.born = 0f;
        }

        private void RemoveIon(ECell c, EIon m)
        {
            c.list.Remove(m);
            if (m.t) Zap(m.t.gameObject);
        }

        private static int CountIons(ECell c, string k)
        {
            int n = 0;
            foreach (EIon m in c.list) if (m.k == k) n++;
            return n;
        }

        /// <summary>
        /// Destroys ions and animation objects but only deactivates bubbles, keeping the pool.
        /// Resetting last to -9 lets the next CellEvent on either side pass its cooldown
        /// immediately.
        /// </summary>
        private void ClearCell(ECell c)
        {
            if (c == null) return;
            ClearChildren(c.ions);
            c.list.Clear();
            foreach (EBub b in c.bubs) { b.on = false; if (b.m) b.m.gameObject.SetActive(false); }
            foreach (EAnim a in c.anims)
            {
                if (a.e) Zap(a.e.gameObject);
                if (a.l) Zap(a.l.gameObject);
            }
            c.anims.Clear();
            c.last[0] = c.last[1] = -9f;
        }

        private void CellEvent(ECell c, int side, Vector3 pos, string txt)
        {
            // Per-side cooldown in cell-clock time: 0.9 when running below normal speed, otherwise
            // 1.6. Events arriving sooner are dropped.
            if (c.clk - c.last[side] < (c.spd < 1f ? 0.9f : 1.6f)) return;
            c.last[side] = c.clk;
            float ex = side == 0 ? c.AX : c.CX;
            // en is 0.17 inside the electrode, on the solution side.
            float en = ex + (ex < 0 ? 0.17f : -0.17f);
            Vector3 elt = new Vector3(ex, c.ET, 0f);
            Vector3 enr = new Vector3(en, pos.y, pos.z);
            MeshRenderer e = Glowing(c.g, "Hop Electron", 0.07f, Hex("FFE066"), 1.6f);
            EAnim a = new EAnim { e = e };
            // On side 0 the hop electron goes from the ion position to the electrode face and up
            // to the wire top. On side 1 it travels the reverse route, into the solution.
            if (side == 0) { a.a = pos; a.b = enr; a.c = elt; } else { a.a = elt; a.b = enr; a.c = pos; }
            e.transform.localPosition = a.a;
            c.anims.Add(a);
            TextMeshPro l = Tag3D(c.g, txt, side == 0 ? Hex("FFC9C9") : Hex("A5D8FF"), 3.6f,
                new Vector3(ex + (ex < 0 ? 0.95f : -0.95f), pos.y + 0.35f, 0.55f));
            l.fontStyle = FontStyles.Bold;
            // The floating label is a separate EAnim entry so it can outlive the electron hop; y0
            // is its start height for the rise.
            c.anims.Add(new EAnim { l = l, y0 = l.transform.localPosition.y });
        }

        /// <summary>
        /// Takes the first idle bubble from the pool. If all 36 are busy the request is silently
        /// dropped and cb never runs.
        /// </summary>
        private void Bubble(ECell c, int side, Color col, float size, Action<Vector3> cb)
        {
            EBub b = null;
            foreach (EBub x in c.bubs) if (!x.on) { b = x; break; }
            if (b == null || !b.m) return;
            float ex = side == 0 ? c.AX : c.CX;
            b.on = true;
            b.side = side;
            b.cb = cb;
            b.v = Rnd(0.7f, 1.1f);
            // The bubble starts 0.21 inside the electrode, at a random height within the lower 90%
            // of its length.
            b.m.transform.localPosition = new Vector3(ex + (ex < 0 ? 1f : -1f) * 0.21f + Rnd(-0.05f, 0.05f),
                c.eY0 + UnityEngine.Random.value * c.eH * 0.9f, Rnd(-0.08f, 0.08f));
            b.m.transform.localScale = Vector3.one * (size * 2f);
            Tint(b.m, Fade(col, 0.75f), col * 0.25f);
            b.m.gameObject.SetActive(true);
        }

        /// <summary>
        /// Advances one cell by dt scaled by its speed. All timers here run on this scaled clock.
        /// </summary>
        private void StepCell(ECell c, float dt)
        {
            if (c == null || !c.g) return;
            dt *= c.spd;
            c.clk += dt;
            float sgn = c.rev ? -1f : 1f;
            for (int i = c.anims.Count - 1; i >= 0; i--)
            {
                EAnim a = c.anims[i];
                if (a.e)
                {
                    // The hop takes about 0.91 cell-seconds: the first half of u moves a→b, the
                    // second half b→c.
                    a.u += dt * 1.1f;
                    float t = Mathf.Min(1f, a.u);
                    a.e.transform.localPosition = t < 0.5f
                        ? Vector3.Lerp(a.a, a.b, t * 2f)
                        : Vector3.Lerp(a.b, a.c, (t - 0.5f) * 2f);
                    if (a.u >= 1f) { Zap(a.e.gameObject); c.anims.RemoveAt(i); }
                }
                else if (a.l)
                {
                    a.u += dt * 0.55f;
                    Vector3 p = a.l.transform.localPosition;
                    p.y = a.y0 + a.u * 0.4f;
                    a.l.transform.localPosition = p;
                    // The label rises 0.4 over its life and stays opaque until u reaches 0.7, then
                    // fades linearly; at u = 0.85 alpha is 0.5.
                    a.l.alpha = a.u < 0.7f ? 1f : Mathf.Max(0f, 1f - (a.u - 0.7f) / 0.3f);
                    if (a.u >= 1f) { Zap(a.l.gameObject); c.anims.RemoveAt(i); }
                }
                else c.anims.RemoveAt(i);
            }
            // Current below 0.02 counts as none, and the dots and e⁻ label are hidden.
            bool hasCur = c.I > 0.02f;
            for (int i = 0; i < c.dots.Count; i++)
            {
                // Dot speed is proportional to current, and rev reverses the direction along the
                // wire.
                c.dotS[i] += dt * 1.7f * c.I * sgn;
                c.dots[i].transform.localPosition = Along(c.wire, c.dotS[i], out _);
                c.dots[i].gameObject.SetActive(hasCur);
            }
            if (c.eLab)
            {
                c.eLab.gameObject.SetActive(hasCur);
                // The e⁻ label sits just outside the left electrode, halfway between the wire top
                // and the battery height.
                c.eLab.transform.localPosition = new Vector3(-c.ex - 0.32f,
                    (c.ET + c.BY) * 0.5f, 0f);
            }
            float AX = c.AX, CX = c.CX;
            float bMaxR = c.R * 0.82f;
            for (int k = c.list.Count - 1; k >= 0; k--)
            {
                // c.dis is called inside this loop and may remove ions, so k can point past the
                // end of the list.
                if (k >= c.list.Count) continue;
                EIon m = c.list[k];
                if (!m.t) continue;
                // born reaches 1 after about 0.33 cell-seconds. Molecules skip the scale ramp so
                // their fixed scale is kept.
                if (m.born < 1f) { m.born = Mathf.Min(1f, m.born + dt * 3f); if (m.mol == null) m.t.localScale = Vector3.one * Smooth(m.born); }

                Vector3 vv = m.v;
                vv += new Vector3(Rnd(-1f, 1f), Rnd(-1f, 1f), Rnd(-1f, 1f)) * (dt * 1.2f);
                if (c.on && m.q != 0)
                {
                    float targ = m.q > 0 ? CX : AX;
                    // Positive ions are pushed toward CX and negative ions toward AX, with a push
                    // proportional to pull times current.
                    vv.x += Mathf.Sign(targ - m.t.localPosition.x) * dt * c.pull * c.I;
                }
                vv *= 1f - dt * 1.6f;
                // Speed is capped at 0.6 for ions being pulled and 0.30 for everything else.
                float vmax = c.on && m.q != 0 ? 0.6f : 0.30f;
                if (vv.magnitude > vmax) vv = vv.normalized * vmax;
                Vector3 p = m.t.localPosition + vv * dt;
                // Distance is measured with z divided by 0.6, so the wall is an ellipse. An ion
                // outside it is pulled back onto it and its horizontal velocity is reversed and
                // halved.
                float r = Mathf.Sqrt(p.x * p.x + (p.z / 0.6f) * (p.z / 0.6f));
                if (r > bMaxR) { float f = bMaxR / r; p.x *= f; p.z *= f; vv.x *= -0.5f; vv.z *= -0.5f; }
                // yTop, when set, gives a surface height per x position; otherwise the flat liqTop
                // is used, always minus a 0.18 margin.
                float top = (c.yTop != null ? c.yTop(p.x) : c.liqTop) - 0.18f;
                if (p.y < 0.30f) { p.y = 0.30f; vv.y = Mathf.Abs(vv.y); }
                if (p.y > top) { p.y = top; vv.y = -Mathf.Abs(vv.y); }
                // side is true only within the electrodes' vertical band; outside it the
                // electrodes do not block ions.
                bool side = p.y > c.eY0 - 0.05f && p.y < c.eY0 + c.eH + 0.1f;
                foreach (float ex in new[] { -c.ex, c.ex })
                {
                    // While running, an ion is not pushed away from its own target electrode, so
                    // it can get close enough to discharge.
                    if (c.on && m.q != 0) { float t = m.q > 0 ? CX : AX; if (Mathf.Approximately(ex, t)) continue; }
                    if (!side) continue;
                    if (Mathf.Abs(p.x - ex) < 0.27f) { p.x = ex + (p.x < ex ? -0.27f : 0.27f); vv.x *= -0.3f; }
                }
                m.v = vv;
                m.t.localPosition = p;
                if (m.mol != null) m.t.Rotate(0f, dt * 40f, 0f, Space.Self);
                if (c.on && m.q != 0 && c.dis != null && c.I > 0f)
                {
                    float tx = m.q > 0 ? CX : AX;
                    // An ion within 0.34 of its target electrode, inside the band, triggers dis
                    // with 1 for a positive ion and 0 for a negative one.
                    if (Mathf.Abs(p.x - tx) < 0.34f && side) c.dis(m.q > 0 ? 1 : 0, m);
                }
            }
            foreach (EBub b in c.bubs)
            {
                if (!b.on || !b.m) continue;
                Vector3 p = b.m.transform.localPosition;
                p.y += b.v * dt;
                p.x += Mathf.Sin(c.clk * 6f + b.v * 10f) * 0.002f;
                b.m.transform.localPosition = p;
                float top = c.bubTop != null ? c.bubTop(b.side) : c.liqTop;
                // on is cleared before cb runs, so the callback can immediately reuse this same
                // bubble.
                if (p.y >= top)
                {
                    b.on = false;
                    b.m.gameObject.SetActive(false);
                    b.cb?.Invoke(p);
                }
            }
        }

        /// <summary>
        /// The three options map to speeds 0.3, 1 and 2.5. list is captured by the click handler
        /// and is assigned before any click can occur.
        /// </summary>
        private void SpeedChoices(Transform root, Action<float> set, out List<Pill> pills)
        {
            float[] spd = { 0.3f, 1f, 2.5f };
            List<Pill> list = null;
            pills = list = Choices(root, "গতি", new[] { "ধীরগতি", "স্বাভাবিক", "দ্রুত" }, 17f, k =>
            {
                MarkChoice(list, k);
                set(spd[k]);
            }, out _);
            // Only highlights the middle option; set is not called here, so the current speed is
            // left as it is.
            MarkChoice(list, 1);
        }

        /// <summary>
        /// Adds a titled block holding a fixed rich-text note about electrode reactions and
        /// electron and ion flow.
        /// </summary>
        private void Memo(Transform pane)
        {
            RectTransform blk = Block(pane, "Memo", "মনে রাখুন");
            InfoText(blk,
                "<b>অ্যানোডে জারণ</b> (ইলেকট্রন ছাড়ে), <b>ক্যাথোডে বিজারণ</b> (ইলেকট্রন নেয়)। গ্যালভানিক কোষে অ্যানোড <b>ঋণাত্মক (−)</b>, ক্যাথোড <b>ধনাত্মক (+)</b>।\n" +
                "<color=#AEB4D4>ইলেকট্রন বাইরের তার দিয়ে অ্যানোড থেকে ক্যাথোডে যায়, আর আয়ন চলে দ্রবণ ও লবণ সেতুর ভেতর দিয়ে।</color>",
                16f, CInk, "Body");
        }

        /// <summary>
        /// Drops references only: lists are emptied and fields nulled, and no GameObjects are
        /// destroyed.
        /// </summary>
        private void ClearDrRefs()
        {
            _drHot.Clear();
            _drTags.Clear();
            _drGrains.Clear();
            _drLeak.Clear();
            _drDots.Clear();
            _drDotS.Clear();
            _drPartPills = null;
            _drAsk = null;
            _drNew = _drSw = _drFastBtn = _drViewBtn = null;
            _drQ = null;
        }
    }
}
