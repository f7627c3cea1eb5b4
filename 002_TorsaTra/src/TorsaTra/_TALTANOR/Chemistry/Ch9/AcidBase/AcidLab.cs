/*
 * Builds the 3D lab props for an acid–base scene out of primitives: flask liquid, reagent and
 * dropper bottles, pipettes, a retort stand and clamp, a tube rack, a burner, a tripod, a pH
 * chart, a pH meter and conductivity cells. Bubbles and droplets use pools of spheres that are
 * created inactive. The Step methods advance them by a frame's dt, and the Clear methods switch
 * them all off again. Each cell from MakeCell is added to the shared _cells list, and
 * ClearCellRefs empties that list. VP converts points into the frame of _view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    public partial class AcidLab : MonoBehaviour
    {
        // ---------------------------------------------------------- reusable parts

        /// <summary>A liquid volume that ACTUALLY dips into the glass — the old flasks
        /// were solid blocks with straight sides through the conical walls.</summary>
        void SetFlask(Flask f, float h, Color c)
        {
            // Nothing happens for a null flask or one with no liquid renderer, so callers may pass
            // flasks that were never built.
            if (f == null || !f.liquid) return;
            // The mesh is rebuilt only when the height moves more than 0.012 from the last rebuilt
            // height. For example, 0.50 to 0.51 keeps the old mesh and 0.50 to 0.52 rebuilds it.
            // Because f.h changes only on a rebuild, slow drift still triggers a rebuild once it
            // adds up past the threshold.
            if (Mathf.Abs(h - f.h) > 0.012f)
            {
                f.h = h;
                // The old mesh goes to Zap before f.mesh is overwritten, because after the
                // assignment this code holds no other reference to it.
                if (f.mesh) Zap(f.mesh);
                f.mesh = Own(FlaskLiquidMesh(h));
                // The filter gets the same mesh that is stored on f.mesh, so the next rebuild
                // hands exactly this one to Zap.
                f.liquidMf.sharedMesh = f.mesh;
            }
            // Visibility is set on every call, even without a rebuild. Heights of 0.05 or less
            // hide the liquid so an emptied flask shows no sliver.
            f.liquid.gameObject.SetActive(h > 0.05f);
            // f.col caches the last tint, so TintColor runs only when the colour actually changes.
            if (f.col != c) { f.col = c; TintColor(f.liquid, c); }
        }

        /// <summary>A stoppered reagent bottle with a tinted liquid and a paper label.</summary>
        Transform ReagentBottle(Transform R, string nm, string label, Color liq,
            Vector3 at, float scale = 1f)
        {
            // The bottle root is parented under R, and the scale argument resizes every part below
            // it uniformly.
            var b = Node(nm, R).transform;
            b.localPosition = at;
            b.localScale = Vector3.one * scale;
            // The profile runs from the base centre up the outside (radius 0.45) to the 1.70 lip,
            // then back down the inside (radius 0.40) to an inner floor at 0.10, giving a wall
            // 0.05 thick.
            Vector2[] prof =
            {
                new Vector2(0, 0), new Vector2(.42f, 0), new Vector2(.45f, .08f),
                new Vector2(.45f, 1.10f), new Vector2(.20f, 1.45f), new Vector2(.16f, 1.70f),
                new Vector2(.14f, 1.70f), new Vector2(.14f, 1.46f), new Vector2(.4f, 1.10f),
                new Vector2(.4f, .10f), new Vector2(0, .10f),
            };
            // The mesh is produced through Persist under a fixed key, so every reagent bottle
            // passes the same key and profile.
            Solid(b, "Glass", Persist("mesh_reagent_bottle", () => Lathe("Bottle", prof, 48)),
                Glass("amber_glass", Hex("e8f1ff", .28f), .85f), Vector3.zero, Vector3.one,
                Quaternion.identity, false);
            // level sits just under the 1.10 shoulder so the glass body still shows below
            var lm = Solid(b, "Liquid", CylMesh, RealWater, new Vector3(0, 0.55f, 0),
                new Vector3(0.78f, 0.90f, 0.78f), Quaternion.identity, false);
            // Every bottle shares the RealWater material, and the per-bottle colour comes only
            // from this tint.
            TintColor(lm, liq);
            // The label's 0.915 width is just over twice the 0.45 glass radius, so the paper band
            // sits on the outside of the glass at the liquid's height.
            Solid(b, "Label", CylMesh, PaperWhite, new Vector3(0, .62f, 0),
                new Vector3(0.915f, .46f, 0.915f), Quaternion.identity, false);
            Solid(b, "Stopper", CylMesh, Rubber, new Vector3(0, 1.8f, 0),
                new Vector3(.30f, .24f, .30f), Quaternion.identity, false);
            var t = Label(b, label, Hex("212529", 1f), 2.4f, "Label Text", false);
            // The text sits at the label's height, 0.62, and at z = -0.47, just in front of the
            // 0.45 outer radius on the -z side.
            t.transform.localPosition = new Vector3(0, .62f, -.47f);
            t.fontStyle = FontStyles.Bold;
            NoOutline(t);
            return b;
        }

        /// <summary>Pipette bottles (dropper bottles on the real bench).</summary>
        Transform DropperBottle(Transform R, string nm, string label, Color liq, Vector3 at)
        {
            // Same build as ReagentBottle but smaller and with no scale parameter; the root keeps
            // its default scale.
            var b = Node(nm, R).transform;
            b.localPosition = at;
            // Outer radius 0.32 and inner radius 0.28 give a 0.04 wall. The neck narrows to
            // 0.10–0.12 and the lip is at 1.10.
            Vector2[] prof =
            {
                new Vector2(0, 0), new Vector2(.30f, 0), new Vector2(.32f, .06f),
                new Vector2(.32f, .8f), new Vector2(.14f, 1.02f), new Vector2(.12f, 1.10f),
                new Vector2(.10f, 1.10f), new Vector2(.10f, 1.02f), new Vector2(.28f, .8f
                ), new Vector2(.28f, .08f), new Vector2(0, .08f),
            };
            Solid(b, "Glass", Persist("mesh_dropper_bottle", () => Lathe("DropperBottle", prof, 40)),
                Glass("brown_glass", Hex("8a5a2b", .55f), .85f), Vector3.zero, Vector3.one,
                Quaternion.identity, false);
            var lm = Solid(b, "Liquid", CylMesh, RealWater, new Vector3(0, 0.38f, 0),
                new Vector3(0.54f, 0.60f, 0.54f), Quaternion.identity, false);
            TintColor(lm, liq);
            // the dropper: a squeeze teat just inside the neck mouth
            Solid(b, "Pipette Collar", CylMesh, PlasticDark, new Vector3(0, 1.14f, 0),
                new Vector3(.26f, .10f, .26f), Quaternion.identity, false);
            // The teat material is supplied through a lambda rather than built here.
            var teat = Ball(b, "Teat", .13f, () => Lit("teat_red", Hex("c0392b", 1f), .3f),
                false);
            // The squeeze bulb sits above the collar at 1.14 and is stretched taller than it is
            // wide.
            teat.transform.localPosition = new Vector3(0, 1.32f, 0);
            teat.transform.localScale = new Vector3(.24f, .36f, .24f);
            Solid(b, "Label", CylMesh, PaperWhite, new Vector3(0, .42f, 0),
                new Vector3(0.645f, .36f, 0.645f), Quaternion.identity, false);
            // A smaller font (1.7 against 2.4) fits the narrower label; z = -0.34 puts it just
            // outside the 0.32 radius.
            var t = Label(b, label, Hex("212529", 1f), 1.7f, "Label Text", false);
            t.transform.localPosition = new Vector3(0, .42f, -.34f);
            t.fontStyle = FontStyles.Bold;
            NoOutline(t);
            return b;
        }

        /// <summary>A real bench pipette: glass stem, teat bulb, tip.</summary>
        Transform Pipette(Transform R, string nm, Color liq)
        {
            var b = Node(nm, R).transform;
            // The pipette profile runs from the tip at -0.95 up the 0.07-radius stem to 0.35, then
            // back down the inside to -0.90, so the glass is open at the top.
            Solid(b, "Glass", Persist("mesh_pipette", () => Lathe("Pipette", new[]
            {
                new Vector2(0, -0.95f), new Vector2(.025f, -0.95f), new Vector2(.07f, -.55f),
                new Vector2(.07f, .35f), new Vector2(.055f, .35f), new Vector2(.055f, -.50f),
                new Vector2(.012f, -.90f), new Vector2(0, -.90f),
            }, 28)), Glass("pipette_glass", Hex("ffffff", .30f), .9f),
                Vector3.zero, Vector3.one, Quaternion.identity, false);
            // The liquid column is centred low in the stem at -0.35, where a drawn-up sample would
            // sit.
            var lm = Solid(b, "Liquid", CylMesh, RealWater, new Vector3(0, -.35f, 0),
                new Vector3(0.10f, 0.35f, 0.10f), Quaternion.identity, false);
            TintColor(lm, liq);
            var teat = Ball(b, "Teat", .1f, () => Lit("teat_red", Hex("c0392b", 1f), .3f),
                false);
            // The teat sits at 0.5, above the glass, which ends at 0.35.
            teat.transform.localPosition = new Vector3(0, .5f, 0);
            teat.transform.localScale = new Vector3(.17f, .30f, .17f);
            return b;
        }

        /// <summary>Retort stand with a boss head + clamp arm (any height).</summary>
        Transform RetortStand(Transform R, Vector3 at, float rodH)
        {
            var s = Node("Retort Stand", R).transform;
            s.localPosition = at;
            Box(s, "Base", IronStand, new Vector3(0, .06f, 0), new Vector3(1.6f, .12f, 1.1f));
            // The rod stands at x = -0.5, z = 0.25. Clamp uses the same hard-coded x and z, so
            // moving the rod here means changing Clamp too.
            Cyl(s, "Rod", Chrome, new Vector3(-.5f, rodH * .5f + .1f, .25f),
                new Vector3(.08f, rodH, .08f), Quaternion.identity);
            return s;
        }

        /// <summary>Clamp arm + jaw on a stand's rod at height y.</summary>
        void Clamp(Transform stand, float y, float reach)
        {
            // The boss head is placed on the rod's axis at height y. The stand must come from
            // RetortStand for this to line up.
            Box(stand, "Boss Head", IronStand, new Vector3(-.5f, y, .25f),
                new Vector3(.2f, .2f, .2f));
            // The arm is turned 90° about z to lie along +x and is centred half the reach from the
            // rod, so it spans from the rod to the jaw at -0.5 + reach.
            Cyl(stand, "Clamp Arm", Chrome, new Vector3(-.5f + reach * .5f, y, .25f),
                new Vector3(.06f, reach, .06f),
                Quaternion.Euler(0, 0, 90));
            Box(stand, "Clamp Jaw", Cork, new Vector3(-.5f + reach, y, .25f),
                new Vector3(.12f, .22f, .28f));
        }

        /// <summary>A wooden test-tube rack.</summary>
        void TubeRack(Transform R, Vector3 at, int n, float gap)
        {
            // Each slot takes gap, plus a 0.4 margin. For example, n = 5 and gap = 0.5 give a rack
            // length of 2.9.
            float len = gap * n + .4f;
            // The wood material is requested under a fixed key on every call.
            var wood = Lit("rack_wood", Hex("b07a45", 1f), 0.25f, 0f, Color.black);
            Box(R, "Rack Base", wood, at + new Vector3(0, .05f, 0), new Vector3(len, .10f, .9f));
            Box(R, "Rack Top", wood, at + new Vector3(0, 1.25f, 0), new Vector3(len, .08f, .9f));
            // s takes the values -1 and 1, making two side panels each inset 0.05 from the rack
            // ends.
            for (int s = -1; s <= 1; s += 2)
                Box(R, "Rack Side", wood, at + new Vector3(s * (len * .5f - .05f), .65f, 0),
                    new Vector3(.10f, 1.20f, .9f));
        }

        /// <summary>A Bunsen burner with its flame.</summary>
        Flame Burner(Transform R, Vector3 at)
        {
            var b = Node("Burner", R).transform;
            b.localPosition = at;
            Solid(b, "Burner Base", Persist("mesh_burner_base", () => Lathe("BurnerBase",
                new[] { new Vector2(0, 0), new Vector2(.42f, 0), new Vector2(.42f, .06f),
                    new Vector2(.18f, .16f), new Vector2(0, .16f) }, 40)),
                IronStand, Vector3.zero, Vector3.one, Quaternion.identity, false);
            Cyl(b, "Burner Tube", Chrome, new Vector3(0, .6f, 0), new Vector3(.14f, .9f, .14f),
                Quaternion.identity);
            Cyl(b, "Air Collar", IronStand, new Vector3(0, .3f, 0), new Vector3(.18f, .12f, .18f),
                Quaternion.identity);
            // The returned flame starts at 1.08, just above the tube top. Callers control the
            // flame through this return value, not through the burner transform.
            return MakeFlame(b, "Flame", new Vector3(0, 1.08f, 0), .75f);
        }

        /// <summary>Tripod with a wire-gauze top.</summary>
        void Tripod(Transform R, Vector3 at, float h)
        {
            var t = Node("Tripod", R).transform;
            t.localPosition = at;
            for (int i = 0; i < 3; i++)
            {
                // The three legs are spaced 120° apart.
                float a = i * 120f * Mathf.Deg2Rad;
                // The feet lie on a circle of radius 0.95 and the tops on one of radius 0.7, so
                // each leg leans inward.
                var foot = new Vector3(Mathf.Cos(a) * 0.95f, 0f, Mathf.Sin(a) * 0.95f);
                var top = new Vector3(Mathf.Cos(a) * 0.7f, h, Mathf.Sin(a) * 0.7f);
                // Each leg is centred on the midpoint of foot and top and scaled in y to their
                // distance. Its rotation then turns local up onto the foot-to-top direction.
                var leg = Cyl(t, "Leg", IronStand, (foot + top) * 0.5f,
                    new Vector3(0.06f, (top - foot).magnitude, 0.06f), Quaternion.identity);
                leg.transform.localRotation = Quaternion.FromToRotation(Vector3.up, top - foot);
            }
            // The ring's 0.72 radius roughly meets the 0.7-radius leg tops at height h.
            Torus(t, "Ring", 0.72f, 0.035f, IronStand,
                new Vector3(0, h, 0), Quaternion.identity);
            // The gauze is raised 0.04 above the ring, and its centre patch another 0.015, so the
            // flat boxes never share a plane.
            Box(t, "Gauze", Lit("gauze", Hex("6c757d", 1f), 0.4f, 0.6f, Color.black),
                new Vector3(0, h + .04f, 0), new Vector3(1.6f, .02f, 1.6f));
            Box(t, "Gauze Centre", Lit("gauze_centre", Hex("dee2e6", 1f), .2f),
                new Vector3(0, h + .055f, 0), new Vector3(.8f, .012f, .8f));
        }

        /// <summary>Continuous bubbling (boiling water): multiple bubbles in flight at
        /// once.</summary>
        Fizz MakeFizz(Transform parent, int n, float size)
        {
            // The Fizz keeps three lists that stay parallel by index: transforms b, speeds v and
            // active flags on.
            var f = new Fizz { root = Node("Bubbles", parent).transform, size = size };
            for (int i = 0; i < n; i++)
            {
                var r = Ball(f.root, "Bubble", size, () => BubbleMat, false);
                // Every bubble starts hidden; StepFizz places and shows it when it is launched.
                r.gameObject.SetActive(false);
                f.b.Add(r.transform); f.v.Add(0); f.on.Add(false);
            }
            return f;
        }

        void StepFizz(Fizz f, float dt)
        {
            if (f == null || !f.root) return;
            // acc collects spawn credit at rate bubbles per second. With rate = 4 and dt = 0.1,
            // acc grows by 0.4, so about one bubble launches every 0.25 s. With rate at zero
            // nothing ever launches.
            f.acc += dt * f.rate;
            for (int i = 0; i < f.b.Count; i++)
            {
                var s = f.b[i];
                if (!s) continue;
                if (!f.on[i])
                {
                    // Each launch spends one unit of credit, so one frame can launch several idle
                    // slots when acc ≥ 2.
                    if (f.acc >= 1f)
                    {
                        f.acc -= 1f;
                        f.on[i] = true;
                        // The square root of a uniform value spreads bubbles evenly over the disc
                        // of radius f.radius instead of bunching them at the centre.
                        float th = Rnd(0, Mathf.PI * 2), rr = Mathf.Sqrt(UnityEngine.Random.value) * f.radius;
                        s.localPosition = f.origin + new Vector3(Mathf.Cos(th) * rr, 0, Mathf.Sin(th) * rr);
                        // Each launch picks a random size between 0.5 and 1.4 times f.size and a
                        // rise speed between 0.5 and 1.1.
                        s.localScale = Vector3.one * (f.size * Rnd(0.5f, 1.4f));
                        f.v[i] = Rnd(0.5f, 1.1f); s.gameObject.SetActive(true);
                    }
                }
                else
                {
                    var p = s.localPosition;
                    p.y += f.v[i] * dt;
                    // The sideways wobble is phase-shifted by index i, so bubbles don't sway in
                    // step.
                    p.x += Mathf.Sin(Time.time * 9f + i) * dt * 0.05f;
                    s.localPosition = p;
                    // The scale grows by a factor each frame. At dt = 0.02 that is ×1.005 per
                    // frame, about 28% per second.
                    s.localScale *= 1f + dt * 0.25f;
                    // A bubble that reaches f.top is hidden and its slot becomes free for reuse.
                    if (p.y >= f.top) { f.on[i] = false; s.gameObject.SetActive(false); }
                }
            }
            // The credit is capped at 3, so while every slot is busy it can't pile up and fire a
            // burst of bubbles later.
            if (f.acc > 3f) f.acc = 3f;
        }

        static void ClearFizz(Fizz f)
        {
            if (f == null) return;
            // Zeroing rate stops new launches until a caller sets rate again. Positions are left
            // as they are, because each launch resets them.
            f.rate = 0f; f.acc = 0f;
            for (int i = 0; i < f.b.Count; i++)
            {
                f.on[i] = false;
                if (f.b[i]) f.b[i].gameObject.SetActive(false);
            }
        }

        /// <summary>A dripping-out teat: droplets that free-fall through the air.</summary>
        Drops MakeDrops(Transform parent, int n, float size = 0.045f)
        {
            // The Drops keeps parallel lists: renderers d, heights y and fall speeds v.
            var d = new Drops();
            for (int i = 0; i < n; i++)
            {
                var r = Ball(parent, "Drop", size, () => RealWater, false);
                // A y scale of 2.6 against 2 gives each drop a slightly elongated shape.
                r.transform.localScale = new Vector3(size * 2, size * 2.6f, size * 2);
                r.gameObject.SetActive(false);
                d.d.Add(r); d.y.Add(0); d.v.Add(0);
            }
            return d;
        }

        /// <summary>Launch one droplet from the teat; returns true if a slot was free.</summary>
        bool DropOne(Drops dr, Color c)
        {
            // Returns false when every slot is in flight, so the caller can tell that this drop
            // was not launched.
            if (dr == null) return false;
            for (int i = 0; i < dr.d.Count; i++)
            {
                // The first inactive slot is reused; null entries are skipped.
                if (!dr.d[i] || dr.d[i].gameObject.activeSelf) continue;
                dr.d[i].transform.localPosition = dr.from;
                // The height restarts at from.y with zero speed, and the tint is reapplied, since
                // a slot may last have carried another colour.
                dr.y[i] = dr.from.y; dr.v[i] = 0f;
                TintColor(dr.d[i], c);
                dr.d[i].gameObject.SetActive(true);
                return true;
            }
            return false;
        }

        void StepDrops(Drops dr, float dt)
        {
            if (dr == null) return;
            for (int i = 0; i < dr.d.Count; i++)
            {
                var r = dr.d[i];
                if (!r || !r.gameObject.activeSelf) continue;
                // Simple Euler free fall at 9.8 per second squared. At dt = 0.02 the first frame
                // gives v = 0.196 and a drop of about 0.0039.
                dr.v[i] += 9.8f * dt;
                dr.y[i] -= dr.v[i] * dt;
                // x and z stay at dr.from; only the height changes.
                var p = dr.from; p.y = dr.y[i];
                r.transform.localPosition = p;
                // On reaching floor the drop hides and land fires once for that drop.
                if (dr.y[i] <= dr.floor)
                {
                    r.gameObject.SetActive(false);
                    dr.land?.Invoke();
                }
            }
        }

        static void ClearDrops(Drops dr)
        {
            if (dr == null) return;
            // Heights and speeds are not reset here; DropOne resets them on the next launch.
            foreach (var r in dr.d) if (r) r.gameObject.SetActive(false);
        }

        /// <summary>Universal indicator chart in 3D: 15 colour tiles, pH 0–14.</summary>
        Transform PhChart(Transform R, Vector3 at, float w, out List<Transform> tiles)
        {
            var chart = Node("pH Chart", R).transform;
            chart.localPosition = at;
            Box(chart, "Card", PaperWhite, new Vector3(0, 0, .03f), new Vector3(w + 0.3f, .95f, .04f));
            tiles = new List<Transform>();
            // Fifteen tiles share the width. For w = 3, tw = 0.2, tile 0 is centred at -1.4 and
            // tile 14 at 1.4.
            float tw = w / 15f;
            for (int i = 0; i <= 14; i++)
            {
                float x = -w * 0.5f + tw * (i + .5f);
                // Each tile gets its own material key by index, coloured with PhColor(i). The
                // tiles are returned so callers can find them by pH.
                var tile = Box(chart, "Tile " + i, Lit("ph_tile_" + i, PhColor(i), 0.3f),
                    new Vector3(x, 0.10f, 0), new Vector3(tw * 0.9f, .42f, .03f));
                tiles.Add(tile.transform);
                // The text under each tile comes from AcidContent.Bn(i), placed 0.04 in front of
                // the tiles.
                NoOutline(Tag3D(chart, AcidContent.Bn(i), Hex("212529", 1f), 2.2f,
                    new Vector3(x, -.28f, -.04f)));
            }
            return chart;
        }

        /// <summary>A bench pH meter: body with an LCD, keys, a reading label and a
        /// separate probe with a glass bulb.</summary>
        TextMeshPro Meter3D(Transform R, string nm, Vector3 at, string unit, out Transform probeTip)
        {
            var b = Node(nm, R).transform;
            b.localPosition = at;
            Box(b, "Body", Lit("meter_body", Hex("dfe3e8", 1f), 0.45f),
                new Vector3(0, 0.32f, 0), new Vector3(1.5f, 0.64f, 1.0f));
            Box(b, "Face", PlasticDark, new Vector3(0, .42f, -.505f), new Vector3(1.28f, .42f, .02f));
            Box(b, "LCD", Lit("lcd_green", Hex("b9d7a8", 1f), .2f, 0, Hex("9fc58c", 1f) * .35f),
                new Vector3(0, .44f, -.52f), new Vector3(1.08f, .30f, .01f));
            for (int i = 0; i < 3; i++)
                Cyl(b, "Key", Lit("meter_key", Hex("495057", 1f), 0.35f), new Vector3(-0.35f + i * 0.35f, .66f, -.25f),
                    new Vector3(.16f, .04f, .16f), Quaternion.identity);
            // The reading starts empty. Callers write the value through the returned TextMeshPro.
            var reading = Label(b, "", Hex("1b2a12", 1f), 4.2f, "Reading", false); // LCD digits: NO outline
            Flat(reading);
            reading.transform.localPosition = new Vector3(0, .44f, -.54f);
            reading.fontStyle = FontStyles.Bold;
            NoOutline(reading);
            var u = Flat(Label(b, unit, Hex("343a40", 1f), 2f, "Unit", false));
            u.transform.localPosition = new Vector3(0, .12f, -.52f);
            NoOutline(u);
            // The probe is parented to R, not to the meter body, so it can be moved into a vessel
            // on its own. It is handed back through probeTip.
            probeTip = Node("Probe", R).transform;
            Solid(probeTip, "Probe Body", CylMesh, Lit("probe_body", Hex("212529", 1f), .4f),
                new Vector3(0, .9f, 0), new Vector3(0.16f, 1.40f, 0.16f), Quaternion.identity, false);
            Solid(probeTip, "Probe Bulb", CylMesh, Glass("probe_glass", Hex("e7f5ff", .45f), .9f),
                new Vector3(0, .1f, 0), new Vector3(0.13f, 0.22f, 0.13f), Quaternion.identity, false);
            return reading;
        }

        /// <summary>
        /// Empties the list that each MakeCell call appends to.
        /// </summary>
        void ClearCellRefs() => _cells.Clear();

        // --------------------------------------------------------- conductivity cell

        Material Graphite => Lit("graphite", Hex("2b2f36", 1f), 0.38f, 0.25f, Color.black);

        /// <summary>Bright, light platinum for the electrodes.</summary>
        Material Platinum => Lit("platinum", Hex("dee2e6", 1f), 0.82f, 0.9f, Color.black);

        /// <summary>
        /// Each of these materials calls Lit with a fixed key whenever it is accessed.
        /// </summary>
        Material WireRed => Lit("wire_red", Hex("b02020", 1f), .55f, .3f, Color.black);
        Material WireBlack => Lit("wire_black", Hex("26292e", 1f), .5f, .3f, Color.black);
        Material Bench => Lit("lab_bench", Hex("5b3d24", 1f), 0.42f, 0f, Color.black);
        Material Porcelain => Lit("porcelain", Hex("f1f3f5", 1f), 0.78f, 0f, Color.black);

        /// <summary>A crucible (도가니): a lathed porcelain dish whose wall flares out
        /// to a thin lip.</summary>
        Mesh CrucibleMesh => Persist("mesh_crucible", () => Lathe("Crucible", new[]
        {
            new Vector2(0, 0), new Vector2(1.07f, 0), new Vector2(1.30f, 2.08f),
            new Vector2(1.24f, 2.08f), new Vector2(1.01f, 0.10f), new Vector2(0, 0.10f),
        }, 72));

        /// <summary>World position of <paramref name="local"/> of
        /// <paramref name="t"/>, expressed in the View's (setup) frame.</summary>
        Vector3 VP(Transform t, Vector3 local) => _view.InverseTransformPoint(t.TransformPoint(local));

        /// <summary>One conductivity cell: beaker (weak) or crucible (molten, strong) with
        /// two electrodes, a battery, wires, and free ion/electron particles.</summary>
        ECell MakeCell(Transform parent, string objName, bool crucible, bool low, float R,
            float liqH, float ex, Color liq, Material elMat)
        {
            // The ECell records its root, its radius R, the electrode offset ex and whether it
            // uses the low layout.
            var c = new ECell { g = Node(objName, parent).transform, R = R, ex = ex, low = low };
            Transform g = c.g;
            if (crucible)
            {
                // The crucible profile's rim radius is 1.30, so scaling x and z by R/1.3 makes the
                // rim radius equal R.
                Solid(g, "Crucible", CrucibleMesh, Porcelain, Vector3.zero,
                    new Vector3(R / 1.3f, 1f, R / 1.3f), Quaternion.identity, false);
                // The molten fill spans from 0.1 to the fixed liqTop of 1.61. Its cylinder is
                // centred at 0.855 with a height of 1.51.
                c.liqTop = 1.61f;
                c.melt = Solid(g, "Molten Salt", CylMesh,
                    Glass("molten_salt", Hex("ff922b", .62f), .92f, Hex("ff6b00", 1f) * .9f),
                    new Vector3(0, .1f + (c.liqTop - .1f) * .5f, 0), new Vector3(R * 1.66f, c.liqTop - .1f,
                    R * 1.66f), Quaternion.identity, false);
                var mg = Glow(g, Hex("ff922b", .6f), 3.6f, "Melt Glow", false);
                mg.localPosition = new Vector3(0, c.liqTop * .7f, .4f);
            }
            else
            {
                // The beaker scale is R/1.66, and the liquid is passed as a fraction of 3.2·sc.
                // For example, R = 1.66 gives sc = 1, and liqH = 1.6 gives 0.5.
                float sc = R / 1.66f;
                c.beaker = MakeBeaker(g, "Beaker", sc, liqH / (3.2f * sc), liq);
                c.liqTop = 0.08f + liqH;
            }
            // Uniform electrode rod, dipped to the cell bottom, same length regardless
            // of the solution's resting level.
            c.eY0 = 0.30f;
            // The low layout uses short 0.9 electrodes with the battery below at -0.95. Otherwise
            // electrodes are 2.75 long and the battery sits above at 4.15.
            c.eH = low ? 0.9f : 2.75f;
            c.BY = low ? -0.95f : 4.15f;
            c.labY = low ? 3.95f : 3.35f; // charge labels hover ABOVE the wires
            for (int side = 0; side < 2; side++)
            {
                // Side 0 is at -ex and side 1 at +ex. The wire and polarity loops below use the
                // same index-to-side mapping.
                float cx = (side == 0 ? -1f : 1f) * ex;
                var p = new Vector3(cx, c.eY0 + c.eH * .5f, 0);
                // The crucible gets slightly thinner round rods; the beaker gets flat plates 0.18
                // deep.
                c.els[side] = crucible
                    ? Cyl(g, "Electrode", elMat, p, new Vector3(c.eW * .9f, c.eH, c.eW * .9f),
                        Quaternion.identity)
                    : Box(g, "Electrode", elMat, p, new Vector3(c.eW, c.eH, 0.18f));
            }
            // battery: blue case with a gold band, 9 V
            c.battery = Node("Battery", g).transform;
            c.battery.localPosition = new Vector3(0, c.BY, 0);
            Box(c.battery, "Case", Lit("battery_case", Hex("1d2a44", 1f), .55f, .2f, Color.black), Vector3.zero,
                new Vector3(1.3f, .62f, .62f));
            Box(c.battery, "Band", Lit("battery_band", Hex("e8b923", 1f), .7f, .6f, Color.black),
                new Vector3(0, 0, 0), new Vector3(.42f, .64f, .64f));
            Tag3D(c.battery, "৯V", Hex("1d2a44", 1f), 2.6f, new Vector3(0, 0, -.34f));
            for (int side = 0; side < 2; side++)
            {
                float tx = (side == 0 ? -1f : 1f) * 0.72f;
                Cyl(c.battery, "Terminal", Steel, new Vector3(tx, 0, 0), new Vector3(.16f, .14f, .16f),
                    Quaternion.Euler(0, 0, 90));
                // Both terminal tags start as "+". SetPol(c) is called once the cell is built.
                c.term[side] = Tag3D(c.battery, "+", Color.white, 5f, new Vector3((side == 0 ? -1f : 1f) * .4f, .52f, 0));
            }
            // wire: electrode TOP -> outside shoulder -> battery terminal. Raised cells
            // get crocodile clips on the electrode tops.
            float yTop = c.ET;
            // l0 and l1 collect the cable points for the left and right sides.
            var l0 = new List<Vector3>();
            var l1 = new List<Vector3>();
            for (int side = 0; side < 2; side++)
            {
                float s = side == 0 ? -1f : 1f;
                float cx = s * ex, endX = s * 0.8f;
                float yE = low ? -1f : 1f;
                // In raised cells the wire starts 0.38 above the electrode top, clear of the clip
                // that Clip adds at yTop + 0.05.
                var el = new Vector3(cx, yTop + (low ? 0f : 0.38f), 0);
                // The control points run from the electrode top, out to a shoulder, near the
                // battery, then to the terminal end at ±0.8. yE flips the route downward when the
                // battery sits below.
                var arr = Cable(g, side == 0 ? WireRed : WireBlack, 0.055f, new[]
                {
                    el, new Vector3(cx * 1.3f, el.y + yE * .45f, 0.12f),
                    new Vector3(endX * 1.45f, c.BY + yE * -.05f, 0.08f),
                    new Vector3(endX, c.BY, 0),
                });
                (side == 0 ? l0 : l1).AddRange(arr);
                if (!low) Clip(g, new Vector3(cx, yTop + .05f, 0), side == 0);
            }
            // The left path plus the reversed right path forms one polyline: left electrode,
            // through the battery, right electrode.
            var wp = new List<Vector3>(l0);
            for (int i = l1.Count - 1; i >= 0; i--) wp.Add(l1[i]);
            c.wire = wp.ToArray();
            // Along is called at distance 0 only to get the total length wlen.
            Along(c.wire, 0, out float wlen);
            // electron particles animated along the wire polyline
            for (int i = 0; i < 12; i++)
            {
                // Twelve electrons are spaced evenly along the wire. For wlen = 6 their distances
                // are 0, 0.5, … 5.5.
                c.dots.Add(Glowing(g, "Electron", 0.06f, Hex("ffd43b", 1f), 1.4f));
                c.dotS.Add(i / 12f * wlen);
            }
            c.eLab = Tag3D(g, "e<sup>−</sup>", Hex("ffe066", 1f), 3.4f, Vector3.zero);
            // polarity signs mark the ELECTRODES, so they belong at their height (not at
            // the battery's) and clear of the wire clips hanging off the electrode tops
            for (int side = 0; side < 2; side++)
                c.pol[side] = Tag3D(g, "", Color.white, 4.4f,
                    new Vector3((side == 0 ? -1f : 1f) * (ex + .95f), c.labY, 0));
            c.ions = Node("Ions", g).transform;
            c.fx = Node("Cell FX", g).transform;
            // Thirty-six bubbles are pooled hidden under Cell FX; where a MeshFilter exists, its
            // mesh is swapped for AtomMesh.
            for (int i = 0; i < 36; i++)
            {
                var bub = Ball(c.fx, "Bubble", 0.5f, () => Glass("bubble_glass", Hex("ffffff", .7f), .96f), false);
                var mf = bub.GetComponent<MeshFilter>();
                if (mf) mf.sharedMesh = AtomMesh;
                bub.gameObject.SetActive(false);
                c.bubs.Add(new EBub { m = bub });
            }
            // The shadow patch under the cell scales with R, and the battery gets its own.
            ShadowBlob(g, new Vector3(0, 0.012f, 0), R * 2.6f, R * 2.2f);
            ShadowBlob(c.battery, new Vector3(0, -.3f, 0), 1.8f, 1.1f);
            SetPol(c);
            // The cell is registered in _cells after SetPol. ClearCellRefs removes these
            // references.
            _cells.Add(c);
            return c;
        }

        // A labelled bar: fill is scaled by SetMeter, value shows its reading.
        class Meter { public RectTransform fill; public UnityEngine.UI.Image fillImg; public TMPro.TextMeshProUGUI value; }
    }
}
