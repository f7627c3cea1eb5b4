/*
 * Builds and manages electrolysis cells, molten in a crucible or aqueous in a beaker, each with
 * two electrodes, a 9-V battery, wires and moving electrons. `MakeCell` creates the parts and a
 * pool of inactive bubbles, sets the pole labels through `SetPol` and registers the cell in
 * `_cells`. The ion helpers add particles to the cell's `ions` node and its `list`, place them at
 * random points in the liquid with `RPos`, and recycle or destroy them. `ClearCell` empties a
 * cell's particles, bubbles and animations and leaves the cell itself intact.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    // পরীক্ষণ ১.১৩ + ১.১৪ — তড়িৎ বিশ্লেষণ (তাপীয় ও জলীয় দ্রবণ)
    public partial class MeasureLab
    {
        /// <summary>
        /// Only forgets the registered cells; their GameObjects are not destroyed here.
        /// </summary>
        void ClearCellRefs()
        {
            _cells.Clear();
        }

        Material Graphite => Lit("graphite", Hex("2b2f36"), 0.38f, 0.25f);
        Material Platinum => Lit("platinum", Hex("dee2e6"), 0.82f, 0.9f);
        Material WireRed => Lit("wire_red", Hex("b02020"), 0.55f, 0.3f);
        Material WireBlack => Lit("wire_black", Hex("26292e"), 0.5f, 0.3f);
        Material Bench => LitTex("lab_bench_wood", Hex("8a6040"), 0.42f, WoodTex, Vector2.one);
        Material Porcelain => Lit("porcelain", Hex("f1f3f5"), 0.78f, 0f);
        /// <summary>
        /// The lathe profile runs from the base out to a 1.30-radius rim at height 2.08, then back
        /// down an inner wall to a 0.1-high floor; it is revolved in 72 segments and stored under
        /// one key.
        /// </summary>
        Mesh CrucibleMesh => Persist("mesh_crucible", () => Lathe("Crucible",
                    new[] { new Vector2(0, 0), new Vector2(1.07f, 0), new Vector2(1.30f, 2.08f),
                            new Vector2(1.24f, 2.08f), new Vector2(1.01f, 0.1f), new Vector2(0, 0.1f) }, 72));

        // local position of a child, in the view's frame
        Vector3 VP(Transform t, Vector3 local) => _view.InverseTransformPoint(t.TransformPoint(local));

        // one cell (molten or aqueous)
        ECell MakeCell(Transform parent, string objName, bool crucible, bool low, float R, float liqH, float ex,
                       Color liq, Material elMat)
        {
            var d = new ECell { g = Node(objName, parent).transform, R = R, ex = ex, low = low };
            Transform g = d.g;
            if (crucible)
            {
                // Scaling by R/1.30 makes the rim radius equal R while the height stays unchanged.
                Solid(g, "Crucible", CrucibleMesh, Porcelain, Vector3.zero, new Vector3(R / 1.30f, 1f, R / 1.30f));
                d.liqTop = 1.61f;
                // The melt cylinder spans from the crucible floor at 0.1 up to `liqTop`, so it is
                // centred halfway between them.
                d.melt = Solid(g, "Molten Salt", CylMesh, Glass("molten_salt", Hex("ff922b", 0.62f), .92f, Hex("ff6b00") * .9f),
                          new Vector3(0f, 0.1f + (d.liqTop - 0.1f) * 0.5f, 0f),
                          new Vector3(R * 1.66f, d.liqTop - 0.1f, R * 1.66f));
                Glow(g, Hex("ff922b", .6f), 3.6f, "Melt Glow").localPosition = new Vector3(0f, d.liqTop * 0.7f, 0.4f);
            }
            else
            {
                float s = R / 1.66f;
                d.beaker = MakeBeaker(g, "Beaker", s, liqH / (3.2f * s), liq);
                // The liquid surface sits 0.08 above the base plus the requested liquid height.
                d.liqTop = 0.08f + liqH;
            }
            d.eY0 = 0.3f;
            // Low cells get short electrodes and a battery below them; tall cells put the battery
            // above.
            d.eH = low ? 0.90f : 2.75f;
            d.BY = low ? -0.95f : 4.15f;                  // battery, below a low cell
            d.labY = low ? 3.95f : 3.35f;                 // pole labels
            for (int s = 0; s < 2; s++)
            {
                // Side 0 is the left electrode at −ex and side 1 the right at +ex; crucibles get
                // rods, beakers flat plates.
                float x = (s == 0 ? -1f : 1f) * ex;
                var ep = new Vector3(x, d.eY0 + d.eH * 0.5f, 0f);
                d.els[s] = crucible
                    ? Cyl(g, "Electrode", elMat, ep, new Vector3(d.eW * 0.9f, d.eH, d.eW * 0.9f))
                    : Box(g, "Electrode", elMat, ep, new Vector3(d.eW, d.eH, 0.18f));
            }
            // 9-V battery, wires and electrons
            d.battery = Node("Battery", g).transform;
            d.battery.localPosition = new Vector3(0f, d.BY, 0f);
            var dark = Lit("battery_case", Hex("1d2a44"), .55f, .2f);
            Box(d.battery, "Case", dark, Vector3.zero, new Vector3(1.30f, 0.62f, 0.62f));
            Box(d.battery, "Band", Lit("battery_band", Hex("e8b923"), .7f, .6f), new Vector3(0f, 0f, 0f), new Vector3(.42f, .64f, .64f));
            Tag3D(d.battery, "৯V", Hex("1d2a44"), 2.6f, new Vector3(0f, 0f, -.34f));
            for (int s = 0; s < 2; s++)
            {                           // equal-sized metal caps, like a battery's
                float px = (s == 0 ? -1f : 1f) * .72f;
                Cyl(d.battery, "Terminal", Steel, new Vector3(px, 0, 0), new Vector3(.16f, .14f, .16f), Quaternion.Euler(0, 0, 90));
                // These terminal labels start as "+" and are rewritten by `SetPol` before the
                // method returns.
                d.term[s] = Tag3D(d.battery, "+", Color.white, 5f, new Vector3((s == 0 ? -1f : 1f) * .40f, .52f, 0f));
            }
            float ET = d.ET;
            var el = new List<Vector3>[2];
            for (int s = 0; s < 2; s++)
            {
                float k = s == 0 ? -1f : 1f;
                float wx = k * ex, tx = k * 0.8f;
                float flip = low ? -1f : 1f;         // a low cell's wires bend down to the battery
                // Each wire starts at the electrode top (0.38 higher on tall cells), bows outward,
                // and ends at x = ±0.8 beside the battery caps at ±0.72.
                var p = new Vector3(wx, ET + (low ? 0f : 0.38f), 0f);
                el[s] = Cable(g, s == 0 ? WireRed : WireBlack, 0.055f, new[]
                {
                    p,
                    new Vector3(wx * 1.3f, p.y + flip * 0.45f, 0.12f),
                    new Vector3(tx * 1.45f, d.BY + flip * -0.05f, 0.08f),
                    new Vector3(tx, d.BY, 0f),
                });
                if (!low) Clip(g, new Vector3(wx, ET + 0.05f, 0f), s == 0);
            }
            // one closed loop: down the + wire, through the internal battery, back up the − wire
            var pth = new List<Vector3>(el[0]);
            // The second wire is appended in reverse, so the path runs continuously out one
            // terminal and back into the other.
            for (int i = el[1].Count - 1; i >= 0; i--) pth.Add(el[1][i]);
            d.wire = pth.ToArray();
            Along(d.wire, 0f, out float L);
            // The 12 electrons are spaced evenly by arc length; for a loop of length 6 they start
            // at 0, 0.5, … 5.5.
            for (int i = 0; i < 12; i++)
            {
                d.dots.Add(Glowing(g, "Electron", 0.06f, Hex("ffd43b"), 1.4f));
                d.dotS.Add(i / 12f * L);
            }
            d.eLab = Tag3D(g, "e<sup>−</sup>", Hex("ffe066"), 3.4f, Vector3.zero);
            for (int s = 0; s < 2; s++)
                d.pol[s] = Tag3D(g, "", Color.white, 4.4f, new Vector3((s == 0 ? -1f : 1f) * (ex + 0.95f), d.labY, 0f));
            d.ions = Node("Ions", g).transform;           // ions + water + solute blobs (rebuilt wholesale)
            d.fx = Node("Cell FX", g).transform;          // pooled bubbles
            // 36 bubbles are made once and kept inactive, so gas effects reuse them instead of
            // creating objects.
            for (int s = 0; s < 36; s++)
            {
                MeshRenderer b = Ball(d.fx, "Bubble", 0.5f, () => Glass("bubble_glass", Hex("ffffff", .7f), .96f), false);
                MeshFilter bmf = b.GetComponent<MeshFilter>(); if (bmf) bmf.sharedMesh = AtomMesh;   // smooth gas sphere
                b.gameObject.SetActive(false);
                d.bubs.Add(new EBub { m = b });
            }
            ShadowBlob(g, new Vector3(0, 0.012f, 0), R * 2.6f, R * 2.2f);     // cell footprint
            ShadowBlob(d.battery, new Vector3(0f, -0.30f, 0f), 1.8f, 1.1f);   // battery
            SetPol(d);
            _cells.Add(d);
            return d;
        }

        void SetPol(ECell c)
        {                            // labels swap when the direction is reversed
            for (int s = 0; s < 2; s++)
            {
                // Unreversed, the left electrode is the anode; when `rev` is set, the labels and
                // battery terminals swap sides.
                bool positive = (s == 0) != c.rev;
                SetLabel(c.pol[s], positive ? "অ্যানোড (+)" : "ক্যাথোড (−)",
                         positive ? Hex("ff8787") : Hex("74c0fc"));
                SetLabel(c.term[s], positive ? "+" : "−", positive ? Hex("ff8787") : Hex("74c0fc"));
            }
        }

        Vector3 RPos(ECell c)
        {
            // The square root of a uniform value spreads points evenly over a disc of radius 0.8R,
            // squashed to 60% in depth. Height runs from 0.35 to 0.25 below the liquid top.
            float t = Rnd(0f, 6.283f);
            float d = Mathf.Sqrt(Random.value) * c.R * 0.8f;
            return new Vector3(Mathf.Cos(t) * d, 0.35f + Random.value * (c.liqTop - 0.6f), Mathf.Sin(t) * d * 0.6f);
        }

        EIon MakeIon(Transform parent, string k, float labelSize)
        {
            IonDef d = Ions[k];
            float r = d.r * 1.55f;
            var t = Node("Ion " + k, parent).transform;
            MeshRenderer b = Ball(t, "Core", r, () => Lit("ion_" + k, d.c, .9f, 0.05f, d.c * .06f));
            b.transform.localScale = Vector3.one * (r * 2f);        // bigger ball, smaller label
            MeshFilter mf = b.GetComponent<MeshFilter>();
            if (mf) mf.sharedMesh = AtomMesh;
            CastShadow(b);
            // The colour's weighted brightness (0.30, 0.59, 0.11) decides between dark and white
            // label text.
            bool light = d.c.r * .30f + d.c.g * .59f + d.c.b * .11f > .72f;
            // Rich-text tags are stripped so only visible characters count. Longer labels get a
            // smaller font: 5.2r for more than three characters, 6.4r for three, 7.8r otherwise.
            int len = Regex.Replace(d.t, "<[^>]+>", "").Length;
            var lb = Label(t, d.t, light ? Hex("1b2430") : Color.white, r * (len > 3 ? 5.2f : len > 2 ? 6.4f : 7.8f),
                          "Ion Label");
            lb.fontStyle = FontStyles.Bold;
            lb.transform.localPosition = Vector3.zero;           // centred on the ball
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(lb, b.transform));   // keep it face the camera
            return new EIon { t = t, b = b, k = k, q = d.q, r = r };
        }

        EIon AddIon(ECell c, string k, Vector3? at = null)
        {
            EIon m = MakeIon(c.ions, k, 3.2f);
            m.t.localPosition = at ?? RPos(c);
            // `born` is zeroed for every new ion, so its age starts fresh.
            m.born = 0f;
            c.list.Add(m);
            return m;
        }

        EIon AddWater(ECell c)
        {
            Mol w = MkMol(c.ions, "H2O", null);
            w.g.localScale = Vector3.one * 0.30f;
            w.g.localPosition = RPos(c);
            // Water is charge-neutral and tagged "W", so `CountIons` can tell it apart from ions.
            var m = new EIon { t = w.g, k = "W", q = 0, r = .15f, mol = w };
            c.list.Add(m);
            return m;
        }

        // solute molecule blob: a few atoms and a label
        EIon AddBlob(Transform parent, string text, Color col, int n, float labelSize)
        {
            var g = Node("Molecule", parent).transform;
            Material mat = Lit("blob_" + Key(col), col, .55f, 0f, col * .08f);
            for (int i = 0; i < n; i++)
            {
                MeshRenderer atom = Ball(g, "Atom", 0.09f, () => mat);
                MeshFilter mf = atom.GetComponent<MeshFilter>(); if (mf) mf.sharedMesh = AtomMesh;
                // Different angle rates for the sine and cosine scatter the n atoms into a small
                // cluster within about 0.1 of the centre.
                atom.transform.localPosition = new Vector3(Mathf.Cos(i * 2.4f) * 0.10f, Mathf.Sin(i * 1.7f) * 0.08f,
                                                           Mathf.Sin(i * 2.4f) * 0.10f);
            }
            Label(g, text, Hex("ced4da"), labelSize, "Molecule Label").transform.localPosition = new Vector3(0, 0.27f, 0);
            return new EIon { t = g, k = "M", q = 0, r = .15f };
        }

        void Recycle(ECell c, EIon m)
        {               // reborn at a random spot in the liquid
            // Reuses the same object at a fresh spot with zero velocity and age, so nothing is
            // destroyed.
            m.t.localPosition = RPos(c); m.v = Vector3.zero; m.born = 0f;
        }

        void RemoveIon(ECell c, EIon m)
        {
            // The entry leaves the list even if its object is already gone; destruction happens
            // only when the transform still exists.
            c.list.Remove(m); if (m.t) Zap(m.t.gameObject);
        }

        static int CountIons(ECell c, string k)
        {
            int n = 0;
            foreach (EIon m in c.list)
                if (m.k == k) n++;
            return n;
        }

        void ClearCell(ECell c)
        {
            if (c == null) return;
            // The `list` is cleared right after, so entries never point at removed objects.
            ClearChildren(c.ions);                       // instantly, so repeats never pile up
            c.list.Clear();
            // Bubbles stay in the pool and are only switched off.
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
            // Both sides' `last` values are reset to −9.
            c.last[0] = c.last[1] = -9f;
        }
    }
}
