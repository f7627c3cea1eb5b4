/*
 * Builds and runs the electrolysis cells of the periodic-table lab, either a molten-salt crucible
 * or a beaker, each with two electrodes, a battery, a wire and a pool of bubbles. MakeCell
 * assembles the scene objects into an ECell and registers it in _cells, and the Add* helpers fill
 * the cell's list with ions, water and neutral molecules. StepCell advances one cell per frame on
 * its own speed-scaled clock. It drifts the particles, pulls charged ones toward the electrodes
 * while the cell is on, and hands arrivals to the cell's dis callback. That callback can then call
 * CellEvent, Bubble, Recycle or RemoveIon, and ClearCell resets a cell between runs.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab : MonoBehaviour
    {
        /// <summary>
        /// R is the vessel radius that later bounds ion motion, ex is each electrode's distance
        /// from the centre, and low flips the layout so the battery sits below the cell.
        /// </summary>
        ECell MakeCell(Transform parent, string objName, bool crucible, bool low, float R, float liqH, float ex, Color liq, Material elMat)
        {
            var c = new ECell { g = Node(objName, parent).transform, R = R, ex = ex, low = low };
            Transform g = c.g;
            if (crucible)
            {
                // Mesh and material calls go only through the shared scene helpers, so every part
                // is parented under the cell node g and moves with it.
                Solid(g, "Crucible", CrucibleMesh, Porcelain, Vector3.zero, new Vector3(R / 1.3f, 1f, R / 1.3f));
                c.liqTop = 1.61f;
                // The molten slab spans from y = 0.1 up to liqTop, so its centre is at the
                // midpoint and its height is liqTop − 0.1; with liqTop = 1.61 that gives centre
                // 0.855 and height 1.51.
                c.melt = Solid(g, "Molten Salt", CylMesh, Glass("molten_salt", Hex("ff922b", 0.6f), 0.92f, Hex("ff6b00", 1f) * 0.9f), new Vector3(0f, 0.1f + (c.liqTop - 0.1f) * 0.5f, 0f), new Vector3(R * 1.66f, c.liqTop - 0.1f, R * 1.66f));
                Glow(g, Hex("ff922b", 0.6f), 3.6f, "Melt Glow").localPosition = new Vector3(0f, c.liqTop * 0.7f, 0.4f);
            }
            else
            {
                // Beaker scale follows the radius, so R = 1.66 gives unit scale; the fill fraction
                // is liqH divided by the scaled beaker height 3.2·s.
                float s = R / 1.66f;
                c.beaker = MakeBeaker(g, "Beaker", s, liqH / (3.2f * s), liq);
                c.liqTop = 0.08f + liqH;
            }
            // eY0 and eH define the electrode's vertical band, which StepCell also uses as the
            // zone where ions collide with or discharge at an electrode.
            c.eY0 = 0.3f;
            c.eH = low ? 0.9f : 2.75f;
            c.BY = low ? -0.95f : 4.15f;
            c.labY = low ? 3.95f : 3.35f;
            // Index 0 is the left electrode at −ex and index 1 the right one at +ex; this
            // left/right indexing is shared by pol, term, cable and SetPol.
            for (int k = 0; k < 2; k++)
            {
                float x = (k == 0 ? -1f : 1f) * ex;
                var p = new Vector3(x, c.eY0 + c.eH * 0.5f, 0f);
                c.els[k] = crucible
                    ? Cyl(g, "Electrode", elMat, p, new Vector3(c.eW * 0.9f, c.eH, c.eW * 0.9f))
                    : Box(g, "Electrode", elMat, p, new Vector3(c.eW, c.eH, 0.18f));
            }
            Transform bt = c.battery = Node("Battery", g).transform;
            bt.localPosition = new Vector3(0f, c.BY, 0f);
            Box(bt, "Case", Lit("battery_case", Hex("1d2a44", 1f), 0.55f, 0.2f, Color.black), Vector3.zero, new Vector3(1.3f, 0.6f, 0.6f));
            Box(bt, "Band", Lit("battery_band", Hex("e8b923", 1f), 0.7f, 0.6f, Color.black), new Vector3(0f, 0f, 0f), new Vector3(0.42f, 0.64f, 0.64f));
            Tag3D(bt, "৯V", Hex("1d2a44", 1f), 2.6f, new Vector3(0f, 0f, -0.34f));
            for (int k = 0; k < 2; k++)
            {
                float x = (k == 0 ? -1f : 1f) * 0.72f;
                Cyl(bt, "Terminal", Steel, new Vector3(x, 0f, 0f), new Vector3(0.16f, 0.14f, 0.16f), Quaternion.Euler(0f, 0f, 90f));
                // Terminal labels start as "+" and are immediately relabelled by SetPol according
                // to c.rev.
                c.term[k] = Tag3D(bt, "+", Color.white, 5f, new Vector3((k == 0 ? -1f : 1f) * 0.4f, 0.52f, 0f));
            }
            float terminalY = c.ET;
            var cable = new List<Vector3>[2];
            for (int k = 0; k < 2; k++)
            {
                float sgn = k == 0 ? -1f : 1f;
                float x = sgn * ex;
                float bx = sgn * 0.8f;
                // The sign of z bends the cable up or down so it heads toward a battery above or
                // below the cell.
                float z = low ? -1f : 1f;
                var p0 = new Vector3(x, terminalY + (low ? 0f : 0.38f), 0f);
                cable[k] = Cable(g, k == 0 ? WireRed : WireBlack, 0.055f, p0,
                    new Vector3(x * 1.3f, p0.y + z * 0.45f, 0.12f),
                    new Vector3(bx * 1.45f, c.BY + z * -0.05f, 0.08f), new Vector3(bx, c.BY, 0f));
                if (!low) Clip(g, new Vector3(x, terminalY + 0.05f, 0f), k == 0);
            }
            // The wire runs from electrode 0 down cable 0 to the battery, then back along cable 1
            // reversed up to electrode 1, so a single arc-length parameter covers the whole loop.
            var path = new List<Vector3>(cable[0]);
            for (int k = cable[1].Count - 1; k >= 0; k--) path.Add(cable[1][k]);
            c.wire = path.ToArray();
            // Along is called here only to get the total wire length, which spaces the 12 electron
            // dots evenly; a 6-unit wire puts them 0.5 apart.
            Along(c.wire, 0f, out float len);
            for (int k = 0; k < 12; k++)
            {
                c.dots.Add(Glowing(g, "Electron", 0.06f, Hex("ffd43b", 1f), 1.4f));
                c.dotS.Add((float)k / 12f * len);
            }
            c.eLab = Tag3D(g, "e<sup>−</sup>", Hex("ffe066", 1f), 3.4f);
            for (int k = 0; k < 2; k++)
                c.pol[k] = Tag3D(g, "", Color.white, 4.4f, new Vector3((k == 0 ? -1f : 1f) * (ex + 0.95f), c.labY, 0f));
            c.ions = Node("Ions", g).transform;
            c.fx = Node("Cell FX", g).transform;
            // The 36 bubble spheres are created once and hidden; Bubble reuses inactive ones
            // instead of spawning new objects, so at most 36 can rise at once.
            for (int k = 0; k < 36; k++)
            {
                var b = Ball(c.fx, "Bubble", 0.5f, () => Glass("bubble_glass", Hex("ffffff", 0.7f), 0.96f, Color.black));
                var mf = b.GetComponent<MeshFilter>();
                if (mf) mf.sharedMesh = AtomMesh;
                b.gameObject.SetActive(false);
                c.bubs.Add(new EBub { m = b });
            }
            ShadowBlob(g, new Vector3(0f, 0.012f, 0f), R * 2.6f, R * 2.2f);
            ShadowBlob(bt, new Vector3(0f, -0.3f, 0f), 1.8f, 1.1f);
            SetPol(c);
            _cells.Add(c);
            return c;
        }

        /// <summary>
        /// Side k counts as the anode when k is 0 and the cell is not reversed, or when k is 1 and
        /// it is reversed. The electrode label and the battery terminal are recoloured together,
        /// red for anode and blue for cathode.
        /// </summary>
        void SetPol(ECell c)
        {
            for (int k = 0; k < 2; k++)
            {
                bool an = (k == 0) != c.rev;
                SetLabel(c.pol[k], an ? "অ্যানোড (+)" : "ক্যাথোড (−)", an ? Hex("ff8787", 1f) : Hex("74c0fc", 1f));
                SetLabel(c.term[k], an ? "+" : "−", an ? Hex("ff8787", 1f) : Hex("74c0fc", 1f));
            }
        }

        /// <summary>
        /// Returns a random point inside the liquid. The square root of the random value spreads
        /// points evenly over the disc's area rather than bunching them at the centre. Depth is
        /// squashed by 0.6 to match the elliptical bound in StepCell, and height falls between 0.35
        /// and liqTop − 0.25.
        /// </summary>
        Vector3 RPos(ECell c)
        {
            float a = Rnd(0f, 6.283f);
            float rm = Mathf.Sqrt(UnityEngine.Random.value) * c.R * 0.8f;
            return new Vector3(Mathf.Cos(a) * rm, 0.35f + UnityEngine.Random.value * (c.liqTop - 0.6f), Mathf.Sin(a) * rm * 0.6f);
        }

        /// <summary>
        /// Core radius is the definition's radius scaled by 1.55.
        /// </summary>
        EIon MakeIon(Transform parent, string k, float labelSize)
        {
            IonDef d = Ions[k];
            float rr = d.r * 1.55f;
            var root = Node("Ion " + k, parent).transform;
            MeshRenderer m = Ball(root, "Core", rr, () => Lit("ion_" + k, d.c, 0.9f, 0.05f, d.c * 0.06f));
            m.transform.localScale = Vector3.one * (rr * 2f);
            var mf = m.GetComponent<MeshFilter>();
            if (mf) mf.sharedMesh = AtomMesh;
            CastShadow(m);
            // The perceived brightness of the ion colour picks the label colour, dark text on
            // light ions and white on dark ones.
            bool tx = (d.c.r * 0.3f + d.c.g * 0.59f + d.c.b * 0.11f) > 0.72f;
            // Markup tags are stripped so only visible characters set the text size. More than 3
            // characters uses 5.2·rr, exactly 3 uses 6.4·rr, and fewer uses 7.8·rr.
            int n = Regex.Replace(d.t, "<[^>]+>", "").Length;
            var lab = Label(root, d.t, tx ? Hex("1b2430", 1f) : Color.white, rr * (n > 3 ? 5.2f : (n > 2 ? 6.4f : 7.8f)), "Ion Label");
            lab.fontStyle = FontStyles.Bold;
            lab.transform.localPosition = Vector3.zero;
            // The label is recorded with the core transform it belongs to in _letters.
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(lab, m.transform));
            return new EIon { t = root, b = m, k = k, q = d.q, r = rr };
        }

        EIon AddIon(ECell c, string k, Vector3? at = null)
        {
            EIon m = MakeIon(c.ions, k, 3.2f);
            m.t.localPosition = at ?? RPos(c);
            // born = 0 makes StepCell grow the ion from zero scale to full size over about a third
            // of a second.
            m.born = 0f;
            c.list.Add(m);
            return m;
        }

        EIon AddWater(ECell c)
        {
            Mol mol = MkMol(c.ions, "H2O");
            // Water keeps this fixed scale, because StepCell only grows objects that have no mol.
            // Its mol also makes StepCell spin it slowly.
            mol.g.localScale = Vector3.one * 0.3f;
            mol.g.localPosition = RPos(c);
            var e = new EIon { t = mol.g, k = "W", q = 0, r = 0.15f, mol = mol };
            c.list.Add(e);
            return e;
        }

        /// <summary>
        /// Builds a neutral cluster of n small atoms with a text label above it, placed on a small
        /// Lissajous-like pattern by index. It is not added to any cell's list here, and with q = 0
        /// it would never be pulled toward an electrode.
        /// </summary>
        EIon AddBlob(Transform parent, string text, Color col, int n, float labelSize)
        {
            Transform root = Node("Molecule", parent).transform;
            Material mat = Lit("blob_" + Key(col), col, 0.55f, 0f, col * 0.08f);
            for (int k = 0; k < n; k++)
            {
                var ball = Ball(root, "Atom", 0.09f, () => mat);
                var mf = ball.GetComponent<MeshFilter>();
                if (mf) mf.sharedMesh = AtomMesh;
                ball.transform.localPosition = new Vector3(Mathf.Cos(k * 2.4f) * 0.1f, Mathf.Sin(k * 2.2f) * 0.08f, Mathf.Sin(k * 2.4f) * 0.1f);
            }
            Label(root, text, Hex("ced4da", 1f), labelSize, "Molecule Label").transform.localPosition = new Vector3(0f, 0.27f, 0f);
            return new EIon { t = root, k = "M", q = 0, r = 0.15f };
        }

        /// <summary>
        /// Respawns a particle at a new random spot with zero velocity and replays its grow-in,
        /// instead of destroying and rebuilding it.
        /// </summary>
        void Recycle(ECell c, EIon m)
        {
            m.t.localPosition = RPos(c);
            m.v = Vector3.zero;
            m.born = 0f;
        }

        void RemoveIon(ECell c, EIon m)
        {
            c.list.Remove(m);
            if (m.t) Zap(m.t.gameObject);
        }

        static int CountIons(ECell c, string k)
        {
            int n = 0;
            foreach (EIon m in c.list) if (m.k == k) n++;
            return n;
        }

        /// <summary>
        /// Destroys all particles and running hop or label animations and hides every pooled
        /// bubble, without destroying the bubble spheres.
        /// </summary>
        void ClearCell(ECell c)
        {
            if (c == null) return;
            ClearChildren(c.ions);
            c.list.Clear();
            foreach (EBub b in c.bubs)
            {
                b.on = false;
                if (b.m) b.m.gameObject.SetActive(false);
            }
            foreach (EAnim a in c.anims)
            {
                if (a.e) Zap(a.e.gameObject);
                if (a.l) Zap(a.l.gameObject);
            }
            c.anims.Clear();
            // Setting last far into the past lets the next CellEvent on either side play without
            // waiting for the throttle interval.
            c.last[0] = c.last[1] = -9f;
        }

        void CellEvent(ECell c, int side, Vector3 pos, string txt)
        {
            // Events on each side are throttled by the cell clock: at least 0.9 s apart when the
            // speed is below 1, otherwise 1.6 s.
            if (c.clk - c.last[side] < (c.spd < 1f ? 0.9f : 1.6f)) return;
            c.last[side] = c.clk;
            float x = side == 0 ? c.AX : c.CX;
            // The inner point sits 0.17 inside the electrode face toward the centre, at the
            // particle's height.
            float inX = x + (x < 0f ? 0.17f : -0.17f);
            var term = new Vector3(x, c.ET, 0f);
            var inElec = new Vector3(inX, pos.y, pos.z);
            var dot = Glowing(c.g, "Hop Electron", 0.07f, Hex("ffe066", 1f), 1.6f);
            var e = new EAnim { e = dot };
            // On side 0 the electron travels from the particle into the electrode and up to the
            // terminal. On side 1 it goes the opposite way, from the terminal down to the
            // particle.
            if (side == 0) { e.a = pos; e.b = inElec; e.c = term; }
            else { e.a = term; e.b = inElec; e.c = pos; }
            dot.transform.localPosition = e.a;
            c.anims.Add(e);
            TextMeshPro lab = Tag3D(c.g, txt, side == 0 ? Hex("ffc9c9", 1f) : Hex("a5d8ff", 1f), 3.6f,
                new Vector3(x + (x < 0f ? 0.95f : -0.95f), pos.y + 0.35f, 0.55f));
            lab.fontStyle = FontStyles.Bold;
            c.anims.Add(new EAnim { l = lab, y0 = lab.transform.localPosition.y });
        }

        /// <summary>
        /// Takes the first free pooled bubble; when all 36 are rising the request is silently
        /// dropped and cb never runs. When it reaches the surface, cb receives its final position.
        /// </summary>
        void Bubble(ECell c, int side, Color col, float size, Action<Vector3> cb)
        {
            EBub b = null;
            foreach (EBub s in c.bubs) if (!s.on) { b = s; break; }
            if (b == null || !b.m) return;
            float x = side == 0 ? c.AX : c.CX;
            b.on = true;
            b.side = side;
            b.cb = cb;
            b.v = Rnd(0.7f, 1.1f);
            // The bubble starts just inside the face of the chosen electrode, somewhere in the
            // lower 90% of the electrode's height.
            b.m.transform.localPosition = new Vector3(x + (x < 0f ? 1f : -1f) * 0.21f + Rnd(-0.05f, 0.05f), c.eY0 + UnityEngine.Random.value * c.eH * 0.9f, Rnd(-0.08f, 0.08f));
            b.m.transform.localScale = Vector3.one * (size * 2f);
            Tint(b.m, Fade(col, 0.75f), col * 0.25f);
            b.m.gameObject.SetActive(true);
        }

        void StepCell(ECell c, float dt)
        {
            if (c == null || !c.g) return;
            // Everything below runs in cell time, so the speed choice scales motion, animation and
            // the CellEvent throttle alike.
            dt *= c.spd;
            c.clk += dt;
            float mul = c.rev ? -1f : 1f;
            // The list is walked backwards so entries can be removed during the loop.
            for (int k = c.anims.Count - 1; k >= 0; k--)
            {
                EAnim a = c.anims[k];
                if (a.e)
                {
                    a.u += dt * 1.1f;
                    float t = Mathf.Min(1f, a.u);
                    // The hop has two legs: the first half of u lerps a→b and the second half b→c,
                    // so it lasts about 0.9 s of cell time.
                    a.e.transform.localPosition = t < 0.5f ? Vector3.Lerp(a.a, a.b, t * 2f) : Vector3.Lerp(a.b, a.c, (t - 0.5f) * 2f);
                    if (a.u >= 1f) { Zap(a.e.gameObject); c.anims.RemoveAt(k); }
                }
                else if (a.l)
                {
                    a.u += dt * 0.55f;
                    Vector3 p = a.l.transform.localPosition;
                    p.y = a.y0 + a.u * 0.4f;
                    a.l.transform.localPosition = p;
                    // The label rises 0.4 over its life, is fully opaque until u = 0.7, then fades
                    // linearly to zero at u = 1.
                    a.l.alpha = a.u < 0.7f ? 1f : Mathf.Max(0f, 1f - (a.u - 0.7f) / 0.3f);
                    if (a.u >= 1f) { Zap(a.l.gameObject); c.anims.RemoveAt(k); }
                }
                else c.anims.RemoveAt(k);
            }
            bool on = c.I > 0.02f;
            for (int k = 0; k < c.dots.Count; k++)
            {
                // Dots advance along the wire in proportion to the current I, and run backwards
                // when the cell is reversed.
                c.dotS[k] += dt * 1.7f * c.I * mul;
                c.dots[k].transform.localPosition = Along(c.wire, c.dotS[k], out _);
                c.dots[k].gameObject.SetActive(on);
            }
            if (c.eLab)
            {
                c.eLab.gameObject.SetActive(on);
                c.eLab.transform.localPosition = new Vector3(-c.ex - 0.32f, (c.ET + c.BY) * 0.5f, 0f);
            }
            float anX = c.AX, catX = c.CX, bound = c.R * 0.82f;
            // Walking backwards and rechecking the count guards against dis removing this or other
            // entries mid-loop.
            for (int k = c.list.Count - 1; k >= 0; k--)
            {
                if (k >= c.list.Count) continue;
                EIon m = c.list[k];
                if (!m.t) continue;
                if (m.born < 1f)
                {
                    m.born = Mathf.Min(1f, m.born + dt * 3f);
                    if (m.mol == null) m.t.localScale = Vector3.one * Smooth(m.born);
                }
                var v = m.v;
                // Each step adds a random kick, then drag and a speed cap are applied. Attracted
                // ions get a cap of 0.6 instead of 0.3.
                v += new Vector3(Rnd(-1f, 1f), Rnd(-1f, 1f), Rnd(-1f, 1f)) * (dt * 1.2f);
                if (c.on && m.q != 0)
                {
                    float tx = m.q > 0 ? catX : anX;
                    // Positive ions are pushed toward the cathode x and negative ones toward the
                    // anode x, at a strength of pull·I.
                    v.x += Mathf.Sign(tx - m.t.localPosition.x) * dt * c.pull * c.I;
                }
                v *= 1f - dt * 1.6f;
                float cap = c.on && m.q != 0 ? 0.6f : 0.3f;
                if (v.magnitude > cap) v = v.normalized * cap;
                var np = m.t.localPosition + v * dt;
                // The ellipse test uses z/0.6, matching RPos. Outside the bound the point is
                // scaled back onto the ellipse and the horizontal velocity is reversed at half
                // strength.
                float rr = Mathf.Sqrt(np.x * np.x + np.z / 0.6f * (np.z / 0.6f));
                if (rr > bound)
                {
                    float s = bound / rr;
                    np.x *= s;
                    np.z *= s;
                    v.x *= -0.5f;
                    v.z *= -0.5f;
                }
                // The ceiling follows yTop when the cell supplies one, otherwise the flat liquid
                // top, and sits 0.18 below it.
                float yc = (c.yTop != null ? c.yTop(np.x) : c.liqTop) - 0.18f;
                if (np.y < 0.3f) { np.y = 0.3f; v.y = Mathf.Abs(v.y); }
                if (np.y > yc) { np.y = yc; v.y = -Mathf.Abs(v.y); }
                bool zOk = np.y > c.eY0 - 0.05f && np.y < c.eY0 + c.eH + 0.1f;
                float[] poles = { -c.ex, c.ex };
                for (int q = 0; q < poles.Length; q++)
                {
                    float ax = poles[q];
                    // An attracted ion skips the collision push from its target electrode so it
                    // can get close enough to discharge. The other electrode still keeps it at
                    // least 0.27 away.
                    if (c.on && m.q != 0 && Mathf.Approximately(ax, m.q > 0 ? catX : anX)) continue;
                    if (zOk && Mathf.Abs(np.x - ax) < 0.27f) { np.x = ax + (np.x < ax ? -0.27f : 0.27f); v.x *= -0.3f; }
                }
                m.v = v;
                m.t.localPosition = np;
                if (m.mol != null) m.t.Rotate(0f, dt * 40f, 0f, Space.Self);
                if (c.on && m.q != 0 && c.dis != null && c.I > 0f)
                {
                    float tx = m.q > 0 ? catX : anX;
                    // Side 1 is passed for cations reaching the cathode and 0 for anions reaching
                    // the anode. The ion must be within 0.34 horizontally and inside the
                    // electrode's height band.
                    if (Mathf.Abs(np.x - tx) < 0.34f && zOk) c.dis(m.q > 0 ? 1 : 0, m);
                }
            }
            foreach (EBub b in c.bubs)
            {
                if (!b.on || !b.m) continue;
                var p = b.m.transform.localPosition;
                p.y += b.v * dt;
                p.x += Mathf.Sin(c.clk * 6f + b.v * 10f) * 0.002f;
                b.m.transform.localPosition = p;
                // Bubbles pop at the per-side surface from bubTop when given, otherwise at liqTop;
                // the pooled sphere is hidden before the callback runs.
                float top = c.bubTop != null ? c.bubTop(b.side) : c.liqTop;
                if (p.y >= top)
                {
                    b.on = false;
                    b.m.gameObject.SetActive(false);
                    b.cb?.Invoke(p);
                }
            }
        }

        void SpeedChoices(Transform root, Action<float> set, out List<Pill> pills)
        {
            float[] spd = { 0.3f, 1f, 2.5f };
            List<Pill> ps = null;
            // The click handler reads ps when clicked, after Choices has returned and ps has been
            // assigned.
            ps = Choices(root, "গতি", new[] { "ধীরগতি", "স্বাভাবিক", "দ্রুত" }, 17f, k =>
            {
                MarkChoice(ps, k);
                set(spd[k]);
            }, out _);
            // Only the middle pill is marked here; set is called only when a pill is clicked.
            MarkChoice(ps, 1);
            pills = ps;
        }

        void Memo(Transform pane)
        {
            // Adds a reminder block stating how an element's period and group are read from its
            // outer electron shell.
            RectTransform m = Block(pane, "Memo", "মনে রাখুন");
            InfoText(m, "<b>পর্যায়</b> = সবচেয়ে বাইরের শক্তিস্তরের নম্বর। <b>গ্রুপ</b> = বাইরের স্তরের ইলেকট্রন থেকে (s হলে s, s+p হলে s+p+১০, s+d হলে s+d)।\n<color=#AEB4D4>একই গ্রুপের মৌলের বাইরের স্তরে ইলেকট্রন সংখ্যা সমান, তাই এদের ধর্মও একই রকম।</color>", 16f, CInk, "Body");
        }

        /// <summary>
        /// Drops the references to the lab's UI controls and effects by setting each one to null.
        /// </summary>
        void ClearLbRefs()
        {
            _lbSrcPills = _lbAcidPills = _lbWaterPills = null;
            _lbAsk = null;
            _lbNext = _lbLook = _lbSplintBtn = _lbLime = _lbReset = null;
            _lbQ = null;
            _lbFizz = _lbLimeFizz = null;
            _lbSplintFlame = null;
        }
    }
}
