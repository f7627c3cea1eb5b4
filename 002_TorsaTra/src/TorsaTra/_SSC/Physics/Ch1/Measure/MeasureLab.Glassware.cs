/*
 * Builds the lab's glassware and bench apparatus as child transforms, using the class's shared
 * builders (Node, Solid, Box, Cyl, Ball, Lathe). Turned and prism meshes go through Persist under
 * fixed string keys with a factory lambda, so every builder using a key shares one mesh. A Flask
 * keeps its liquid mesh and last height so SetFlask can resize it later. Fizz and Drops are pools
 * of hidden spheres made up front; the caller fills in their spawn settings, steps them every
 * frame with StepFizz or StepDrops, and hides them with ClearFizz or ClearDrops. The file also
 * builds the vernier calipers' scale meshes and resets the calipers panel's references.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    public partial class MeasureLab : MonoBehaviour
    {
        // ── One flask: glass body, liquid and graduation marks ──
        /// <param name="liquid">Tint of the solution sitting inside.</param>
        Flask MakeFlask(Transform parent, string nm, Vector3 at, float scale, Color liquid)
        {
            Flask f = new Flask();
            f.g = Node(nm, parent, false).transform;
            f.g.localPosition = at;
            f.g.localScale = Vector3.one * scale;
            Solid(f.g, "Glass", FlaskGlassMesh, RealGlass, Vector3.zero, Vector3.one);
            // The liquid starts with no mesh; the SetFlask call at the end builds it through the
            // same path later resizes use.
            f.liquid = Solid(f.g, "Liquid", null, RealWater, Vector3.zero, Vector3.one);
            f.liquidMf = f.liquid.GetComponent<MeshFilter>();
            // Graduation marks up the cone.
            Material mk = Unlit("grad_mark", Hex("ffffff", 0.75f), false, null, true);
            for (int i = 1; i <= 3; i++)
            {
                // Marks sit at one, two and three neck-heights. The radius is interpolated
                // linearly from 1 at the base toward FkNeck at FkCone, matching the cone. For
                // example, if FkNeck were 0.3 and FkCone 1.2, mark 2 would sit at y 0.6 with
                // radius 0.65 + 0.004. Lerp clamps, so a mark above FkCone keeps the neck radius.
                float sy = FkNeck * i;
                float rr = Mathf.Lerp(1f, FkNeck, sy / FkCone) + 0.004f;
                // Each mark goes on the −z face. It is tilted back by the cone's slope angle, atan
                // of the radius drop over the cone height, so it lies flat on the slanted wall.
                // The extra 0.004 keeps it just outside the glass.
                Solid(f.g, "Graduation", BoxMesh, mk,
                    new Vector3(0, sy, -rr), new Vector3(0.26f, 0.014f, 0.006f),
                    Quaternion.Euler(-Mathf.Atan2(1f - FkNeck, FkCone) * Mathf.Rad2Deg, 0, 0),
                    false);
            }
            SetFlask(f, 0.6f, liquid);
            return f;
        }

        /// <summary>Re-size one flask's liquid (cached mesh) and set its colour + visibility.</summary>
        void SetFlask(Flask f, float h, Color c)
        {
            if (f == null || !f.liquid) return;
            // The mesh is rebuilt only when the height moves by more than 0.012, and the old mesh
            // is passed to Zap first. Skipped changes leave f.h at the old value, so slow drift
            // still triggers a rebuild: starting from 0.600, a value of 0.610 keeps the mesh and
            // 0.613 rebuilds it.
            if (Mathf.Abs(h - f.h) > 0.012f)
            {
                f.h = h;
                if (f.mesh) Zap(f.mesh);
                f.mesh = Own(FlaskLiquidMesh(h));
                f.liquidMf.sharedMesh = f.mesh;
            }
            // Visibility follows the requested height, not the cached one. Anything at or below
            // 0.05 hides the liquid but keeps its mesh.
            f.liquid.gameObject.SetActive(h > 0.05f);
            // The tint is reapplied only when the colour differs from the cached one.
            if (f.col != c) { f.col = c; TintColor(f.liquid, c); }
        }

        // ── Labelled containers ──
        /// Shared reagent-bottle shape.
        Transform ReagentBottle(Transform R, string nm, string label, Color liq, Vector3 at, float scale = 1f)
        {
            Transform b = Node(nm, R, false).transform;
            b.localPosition = at;
            b.localScale = Vector3.one * scale;
            // The profile runs from the axis along the floor, up the outer wall at radius 0.45 and
            // over the shoulder to the lip at 1.7. It then comes back down the inner wall at
            // radius 0.4 to an inner floor at 0.1, which gives the glass its thickness.
            Vector2[] prof = {
                new Vector2(0f, 0f), new Vector2(0.42f, 0f), new Vector2(0.45f, 0.08f),
                new Vector2(0.45f, 1.1f), new Vector2(0.2f, 1.45f),
                new Vector2(0.16f, 1.7f), new Vector2(0.14f, 1.7f), new Vector2(0.14f, 1.46f),
                new Vector2(0.4f, 1.1f), new Vector2(0.4f, 0.1f), new Vector2(0f, 0.1f),
            };
            // Under the shared key, every reagent bottle reuses one lathed mesh.
            Solid(b, "Glass", Persist<Mesh>("mesh_reagent_bottle", () => Lathe("Bottle", prof, 48)),
                Glass("amber_glass", Hex("e8f1ff", 0.28f), 0.85f), Vector3.zero, Vector3.one);
            MeshRenderer liquid = Solid(b, "Liquid", CylMesh, RealWater, new Vector3(0, 0.55f, 0), new Vector3(0.78f, 0.9f, 0.78f));
            TintColor(liquid, liq);
            Solid(b, "Label", CylMesh, PaperWhite, new Vector3(0f, 0.62f, 0f), new Vector3(0.915f, 0.46f, 0.915f));
            Solid(b, "Stopper", CylMesh, Rubber, new Vector3(0, 1.8f, 0), new Vector3(0.3f, 0.24f, 0.3f));
            TextMeshPro txt = Label(b, label, Hex("212529", 1f), 2.4f, "Label Text", false);
            // At z −0.47 the text sits just beyond the outer wall radius of 0.45, on the front of
            // the label band.
            txt.transform.localPosition = new Vector3(0f, 0.62f, -0.47f);
            txt.fontStyle = FontStyles.Bold;
            NoOutline(txt);                  // TMP outline thickens at scale → jaggies
            return b;
        }

        /// Dropper bottle: turned brown-glass body, collar, teat.
        Transform DropperBottle(Transform R, string nm, string label, Color liq, Vector3 at)
        {
            Transform b = Node(nm, R, false).transform;
            b.localPosition = at;
            // Same layout as the reagent bottle: the outer wall is at radius 0.32 and the inner
            // wall at 0.28, with the neck topping out at 1.1.
            Vector2[] prof = {
                new Vector2(0f, 0f), new Vector2(0.3f, 0f), new Vector2(0.32f, 0.06f),
                new Vector2(0.32f, 0.8f), new Vector2(0.14f, 1.02f), new Vector2(0.12f, 1.1f), new Vector2(0.1f, 1.1f), new Vector2(0.1f, 1.02f),
                new Vector2(0.28f, 0.8f), new Vector2(0.28f, 0.08f), new Vector2(0f, 0.08f),
            };
            Solid(b, "Glass", Persist<Mesh>("mesh_dropper_bottle", () => Lathe("DropperBottle", prof, 40)),
                Glass("brown_glass", Hex("8a5a2b", 0.55f), 0.85f), Vector3.zero, Vector3.one);
            MeshRenderer liquid = Solid(b, "Liquid", CylMesh, RealWater, new Vector3(0, 0.38f, 0), new Vector3(0.54f, 0.6f, 0.54f));
            TintColor(liquid, liq);
            Solid(b, "Pipette Collar", CylMesh, PlasticDark, new Vector3(0, 1.14f, 0), new Vector3(0.26f, 0.1f, 0.26f));
            Component teat = Ball(b, "Teat", 0.13f, () => Lit("teat_red", Hex("c0392b", 1f), 0.3f));
            teat.transform.localPosition = new Vector3(0, 1.32f, 0); teat.transform.localScale = new Vector3(0.24f, 0.36f, 0.24f);
            // Short label band.
            Solid(b, "Label", CylMesh, PaperWhite, new Vector3(0f, 0.42f, 0f), new Vector3(0.645f, 0.36f, 0.645f));
            TextMeshPro txt = Label(b, label, Hex("212529", 1f), 1.7f, "Label Text", false);
            // z −0.34 puts the text just outside the 0.32 outer wall.
            txt.transform.localPosition = new Vector3(0, 0.42f, -0.34f); txt.fontStyle = FontStyles.Bold;
            NoOutline(txt);
            return b;
        }

        /// Glass transfer pipette with a red rubber teat.
        Transform Pipette(Transform R, string nm, Color liq)
        {
            Transform p = Node(nm, R, false).transform;
            // The profile runs from a narrow tip at −0.95 up to an open top at 0.35. The outer
            // radius is 0.07 and the inner radius 0.055.
            Solid(p, "Glass", Persist<Mesh>("mesh_pipette", () => Lathe("Pipette", new[] {
                new Vector2(0f, -0.95f), new Vector2(0.025f, -0.95f), new Vector2(0.07f, -0.55f),
                new Vector2(0.07f, 0.35f), new Vector2(0.055f, 0.35f), new Vector2(0.055f, -0.5f),
                new Vector2(0.012f, -0.9f), new Vector2(0f, -0.9f) }, 28)),
                Glass("pipette_glass", Hex("ffffff", 0.3f), 0.9f), Vector3.zero, Vector3.one);
            MeshRenderer liquid = Solid(p, "Liquid", CylMesh, RealWater, new Vector3(0, -0.35f, 0), new Vector3(0.1f, 0.35f, 0.1f));
            TintColor(liquid, liq);
            Component teat = Ball(p, "Teat", 0.1f, () => Lit("teat_red", Hex("c0392b", 1f), 0.3f));
            // The teat sits at 0.5, above the glass's open top at 0.35.
            teat.transform.localPosition = new Vector3(0, 0.5f, 0); teat.transform.localScale = new Vector3(0.17f, 0.3f, 0.17f);
            return p;
        }

        /// Heavy-base retort stand with its rod.
        Transform RetortStand(Transform R, Vector3 at, float rodH)
        {
            Transform s = Node("Retort Stand", R, false).transform;
            s.localPosition = at;
            Box(s, "Base", IronStand, new Vector3(0f, 0.06f, 0f), new Vector3(1.6f, 0.12f, 1.1f));
            // The rod stands at x −0.5, z 0.25 on the base. Clamp uses the same x and z so its
            // boss head lands on this rod.
            Cyl(s, "Rod", Chrome, new Vector3(-0.5f, rodH * 0.5f + 0.1f, 0.25f), new Vector3(0.08f, rodH, 0.08f), Quaternion.identity);
            return s;
        }

        /// Retort clamp: boss head + arm + cork jaw.
        void Clamp(Transform stand, float y, float reach)
        {
            Box(stand, "Boss Head", IronStand, new Vector3(-0.5f, y, 0.25f), new Vector3(0.2f, 0.2f, 0.2f));
            // Rotated 90° about z, the arm lies along x. Centring it at half the reach makes it
            // span from the rod out to −0.5 + reach, where the jaw goes. For example, with reach 1
            // the arm is centred at 0 and the jaw sits at 0.5.
            Cyl(stand, "Clamp Arm", Chrome, new Vector3(-0.5f + reach * 0.5f, y, 0.25f), new Vector3(0.06f, reach, 0.06f), Quaternion.Euler(0, 0, 90f));
            Box(stand, "Clamp Jaw", Cork, new Vector3(-0.5f + reach, y, 0.25f), new Vector3(0.12f, 0.22f, 0.28f));
        }

        /// Wooden test-tube rack sized for one row of `n` tubes along x — base,
        /// top bar, two side bars.
        void TubeRack(Transform R, Vector3 at, int n, float gap)
        {
            // Parts are added straight under R, offset by `at`, rather than grouped under a node.
            // The length allows one gap per tube plus 0.4: n = 5 and gap = 0.5 give 2.9.
            float len = gap * n + 0.4f;
            Material wood = Lit("rack_wood", Hex("b07a45", 1f), 0.25f);
            Box(R, "Rack Base", wood, at + new Vector3(0, 0.05f, 0), new Vector3(len, 0.1f, 0.9f));
            Box(R, "Rack Top", wood, at + new Vector3(0, 1.25f, 0), new Vector3(len, 0.08f, 0.9f));
            // The loop runs for side −1 and +1 only. Each side bar sits 0.05 in from the end, half
            // its 0.1 width; with len 2.9 the bars are at x ±1.4.
            for (int side = -1; side <= 1; side += 2)
                Box(R, "Rack Side", wood, at + new Vector3(side * (len * 0.5f - 0.05f), 0.65f, 0),
                    new Vector3(0.1f, 1.2f, 0.9f));
        }

        /// Bunsen burner with air collar and flame.
        Flame Burner(Transform R, Vector3 at)
        {
            Transform b = Node("Burner", R, false).transform;
            b.localPosition = at;
            Solid(b, "Burner Base", Persist<Mesh>("mesh_burner_base", () => Lathe("BurnerBase", new[] {
                new Vector2(0,0), new Vector2(0.42f,0), new Vector2(0.42f,0.06f), new Vector2(0.18f,0.16f), new Vector2(0,0.16f) }, 40)),
                IronStand, Vector3.zero, Vector3.one);
            Cyl(b, "Burner Tube", Chrome, new Vector3(0, 0.6f, 0), new Vector3(0.14f, 0.9f, 0.14f), Quaternion.identity);
            Cyl(b, "Air Collar", IronStand, new Vector3(0, 0.3f, 0), new Vector3(0.18f, 0.12f, 0.18f), Quaternion.identity);
            // The flame from MakeFlame is the result, so the caller drives the flame rather than
            // the burner body.
            return MakeFlame(b, "Flame", new Vector3(0, 1.08f, 0), 0.75f);
        }

        /// Three-leg tripod with wire gauze under the beaker.
        void Tripod(Transform R, Vector3 at, float h)
        {
            Transform t = Node("Tripod", R, false).transform;
            t.localPosition = at;
            for (int i = 0; i < 3; i++)
            {
                // Legs are spaced at 0°, 120° and 240°. Each runs from a foot at radius 0.95 on
                // the floor up to radius 0.7 at height h.
                float a = i * 120f * Mathf.Deg2Rad;
                Vector3 footOut = new Vector3(Mathf.Cos(a) * 0.95f, 0f, Mathf.Sin(a) * 0.95f);
                Vector3 topIn = new Vector3(Mathf.Cos(a) * 0.7f, h, Mathf.Sin(a) * 0.7f);
                // The cylinder is centred on the leg's midpoint and is as long as the leg. For
                // example, with h = 1 the horizontal run is 0.25 and the length is √1.0625 ≈ 1.03.
                MeshRenderer leg = Cyl(t, "Leg", IronStand, (footOut + topIn) * 0.5f,
                    new Vector3(0.06f, (topIn - footOut).magnitude, 0.06f), Quaternion.identity);
                // This replaces the identity rotation passed above, turning the cylinder's up axis
                // onto the foot-to-top direction.
                leg.transform.localRotation = Quaternion.FromToRotation(Vector3.up, topIn - footOut);
            }
            // The ring's 0.72 radius lines up with the 0.7 leg tops.
            Torus(t, "Ring", 0.72f, 0.035f, IronStand, new Vector3(0, h, 0));
            Box(t, "Gauze", Lit("gauze", Hex("6c757d", 1f), 0.4f, 0.6f), new Vector3(0, h + 0.04f, 0), new Vector3(1.6f, 0.02f, 1.6f));
            // Brighter centre patch on the gauze.
            Box(t, "Gauze Centre", Lit("gauze_centre", Hex("dee2e6", 1f), 0.2f, 0f),
                new Vector3(0, h + 0.055f, 0), new Vector3(0.8f, 0.012f, 0.8f));
        }

        // ── Fizz: tiny bubble specks rising while a reaction runs ──
        /// Pool of scaled specks parked on `root`, each with its own life so they
        /// stream instead of batching. Call `StepFizz` every frame.
        Fizz MakeFizz(Transform parent, int n, float size)
        {
            // The lists b, v and on are parallel and indexed together, all starting hidden, still
            // and off. Rate, origin, radius and top are not set here; the caller supplies them
            // before stepping.
            Fizz f = new Fizz();
            f.root = Node("Bubbles", parent, false).transform;
            f.size = size;
            for (int i = 0; i < n; i++)
            {
                MeshRenderer m = Ball(f.root, "Bubble", size, () => BubbleMat);
                m.gameObject.SetActive(false);
                f.b.Add(m.transform); f.v.Add(0f); f.on.Add(false);
            }
            return f;
        }

        void StepFizz(Fizz f, float dt)
        {
            if (f == null || !f.root) return;
            // The rate acts as bubbles per second. acc gathers rate × dt, and each whole unit
            // releases one idle bubble: rate 20 at dt 0.05 adds 1, so one bubble starts. When
            // every bubble is busy, the unspent units wait in acc.
            f.acc += dt * f.rate;
            for (int i = 0; i < f.b.Count; i++)
            {
                Transform t = f.b[i];
                if (!t) continue;
                if (!f.on[i])
                {
                    if (f.acc < 1f) continue;
                    f.acc -= 1f;
                    f.on[i] = true;
                    // Start spread across the surface, not stacked at the middle.
                    float ang = Rnd(0f, Mathf.PI * 2f);
                    // Taking the square root of a uniform value spreads starts evenly over the
                    // disc's area instead of crowding them at the centre.
                    float rad = Mathf.Sqrt(Random.value) * f.radius;
                    t.localPosition = f.origin + new Vector3(Mathf.Cos(ang) * rad, 0f, Mathf.Sin(ang) * rad);
                    t.localScale = Vector3.one * (f.size * Rnd(0.5f, 1.4f));
                    // Each bubble gets its own rise speed and starting size, so the stream does
                    // not move in lockstep.
                    f.v[i] = Rnd(0.5f, 1.1f);
                    t.gameObject.SetActive(true);
                }
                else
                {
                    Vector3 p = t.localPosition;
                    p.y += f.v[i] * dt;
                    // Adding the index to the phase keeps neighbouring bubbles from swaying in
                    // step.
                    p.x += Mathf.Sin(Time.time * 9f + i) * dt * 0.05f;
                    t.localPosition = p;
                    // Bubbles grow by about 25% per second as they rise.
                    t.localScale *= 1f + dt * 0.25f;
                    // On reaching top, a bubble turns off. Its slot can be reused on a later pass
                    // once acc allows.
                    if (p.y >= f.top)
                    {
                        f.on[i] = false;
                        t.gameObject.SetActive(false);
                    }
                }
            }
            // The cap means at most three bubbles can launch at once after a backlog.
            if (f.acc > 3f) f.acc = 3f;         // no runaway backlog after a rate drop
        }

        static void ClearFizz(Fizz f)
        {
            if (f == null) return;
            // With rate at zero, StepFizz releases nothing more until the caller sets a rate
            // again.
            f.rate = 0f; f.acc = 0f;
            for (int i = 0; i < f.b.Count; i++)
            {
                f.on[i] = false;
                if (f.b[i]) f.b[i].gameObject.SetActive(false);
            }
        }

        // ── Drops falling from the burette / cap so a volume change reads
        // as a fall, not a level snapping ──
        Drops MakeDrops(Transform parent, int n, float size)
        {
            // The lists d, y and v are parallel. from, floor and land are left for the caller to
            // set.
            Drops d = new Drops();
            for (int i = 0; i < n; i++)
            {
                MeshRenderer m = Ball(parent, "Drop", size, () => RealWater);
                // This overrides the scale Ball set, making each drop 2.6 tall against 2 wide so
                // it reads as elongated.
                m.transform.localScale = new Vector3(size * 2f, size * 2.6f, size * 2f);
                m.gameObject.SetActive(false);
                d.d.Add(m); d.y.Add(0f); d.v.Add(0f);
            }
            return d;
        }

        /// Release one drop of `c` falling from `from`; returns false if all few are mid-air.
        bool DropOne(Drops dr, Color c)
        {
            if (dr == null) return false;
            for (int i = 0; i < dr.d.Count; i++)
            {
                MeshRenderer m = dr.d[i];
                // The first hidden drop in the pool is reused. A drop still falling is active and
                // skipped, so a false result means the caller must wait for one to land.
                if (!m || m.gameObject.activeSelf) continue;
                m.transform.localPosition = dr.from;
                // Each drop restarts at rest at from's height. StepDrops keeps from's x and z, so
                // drops fall straight down.
                dr.y[i] = dr.from.y; dr.v[i] = 0f;
                TintColor(m, c);
                m.gameObject.SetActive(true);
                return true;
            }
            return false;
        }

        /// Gravity-accelerate the falling drops; fire `dr.land` when one reaches the surface.
        void StepDrops(Drops dr, float dt)
        {
            if (dr == null) return;
            for (int i = 0; i < dr.d.Count; i++)
            {
                MeshRenderer m = dr.d[i];
                if (!m || !m.gameObject.activeSelf) continue;
                // Speed is updated before position, with 9.8 as gravity. At dt 0.02 the first step
                // gives v 0.196 and a drop of about 0.004.
                dr.v[i] += 9.8f * dt;
                dr.y[i] -= dr.v[i] * dt;
                Vector3 p = dr.from; p.y = dr.y[i];
                m.transform.localPosition = p;
                // A landed drop is hidden before land fires. If several land in one frame, land
                // fires once per drop.
                if (dr.y[i] <= dr.floor)
                {
                    m.gameObject.SetActive(false);
                    dr.land?.Invoke();
                }
            }
        }

        static void ClearDrops(Drops dr)
        {
            if (dr == null) return;
            // Drops are hidden without invoking land, so cleared drops never count as landed.
            foreach (MeshRenderer m in dr.d)
                if (m) m.gameObject.SetActive(false);
        }

        /// Universal pH chart: a row of coloured tiles 0–14 over a numeral row —
        /// colour plus number, never colour alone.
        Transform PhChart(Transform R, Vector3 at, float w, out List<Transform> tiles)
        {
            Transform n = Node("pH Chart", R, false).transform;
            n.localPosition = at;
            Box(n, "Card", PaperWhite, new Vector3(0, 0, 0.03f), new Vector3(w + 0.3f, 0.95f, 0.04f));
            tiles = new List<Transform>();
            // Fifteen tiles (0 to 14) share the width, each centred in its slot. For example, w =
            // 3 gives tiles 0.2 wide, with tile 0 at x −1.4 and tile 14 at x 1.4. Tiles are drawn
            // at 0.9 of the slot, leaving gaps.
            float tw = w / 15f;
            for (int i = 0; i <= 14; i++)
            {
                float x = -w * 0.5f + tw * (i + 0.5f);
                MeshRenderer t = Box(n, "Tile " + i, Lit("ph_tile_" + i, PhColor(i), 0.3f), new Vector3(x, 0.1f, 0f), new Vector3(tw * 0.9f, 0.42f, 0.03f));
                // Tiles are handed back through `tiles` in pH order, so index i is the tile for pH
                // i.
                tiles.Add(t.transform);
                var number = Tag3D(n, MeasureContent.Bn(i), Hex("212529", 1f), 2.2f,
                    new Vector3(x, -0.28f, -0.04f));
                NoOutline(number);   // TMP outline thickens at scale → jaggies on a 3-D rule
            }
            return n;
        }

        /// Digital meter body with a live LCD (a child, so script writes it).
        /// `unit` is the screen legend. Returns the LCD; the probe comes back
        /// through `probeTip`.
        TextMeshPro Meter3D(Transform R, string nm, Vector3 at, string unit, out Transform probeTip)
        {
            Transform m = Node(nm, R, false).transform;
            m.localPosition = at;
            Box(m, "Body", Lit("meter_body", Hex("dfe3e8", 1f), 0.45f), new Vector3(0, 0.32f, 0), new Vector3(1.5f, 0.64f, 1f));
            Box(m, "Face", PlasticDark, new Vector3(0, 0.42f, -0.505f), new Vector3(1.28f, 0.42f, 0.02f));
            Box(m, "LCD", Lit("lcd_green", Hex("b9d7a8", 1f), 0.2f, 0, Hex("9fc58c", 1f) * 0.35f), new Vector3(0, 0.44f, -0.52f), new Vector3(1.08f, 0.3f, 0.01f));
            for (int i = 0; i < 3; i++)
                Cyl(m, "Key", Lit("meter_key", Hex("495057", 1f), 0.35f), new Vector3(-0.35f + i * 0.35f, 0.66f, -0.25f), new Vector3(0.16f, 0.04f, 0.16f), Quaternion.identity);
            // The LCD text starts empty; it is returned so the caller can write readings into it.
            TextMeshPro lcd = Flat(Label(m, "", Hex("1b2a12", 1f), 4.2f, "Reading", false));
            lcd.transform.localPosition = new Vector3(0f, 0.44f, -0.54f);
            lcd.fontStyle = FontStyles.Bold;
            NoOutline(lcd);
            // Unit legend printed under the keys, readable from the front.
            TextMeshPro legend = Flat(Label(m, unit, Hex("343a40", 1f), 2f, "Unit", false));
            legend.transform.localPosition = new Vector3(0f, 0.12f, -0.52f);
            NoOutline(legend);
            // The probe: body and glass bulb.
            probeTip = Node("Probe", R, false).transform;
            Solid(probeTip, "Probe Body", CylMesh, Lit("probe_body", Hex("212529", 1f), 0.4f), new Vector3(0, 0.9f, 0), new Vector3(0.16f, 1.4f, 0.16f));
            Solid(probeTip, "Probe Bulb", CylMesh, Glass("probe_glass", Hex("e7f5ff", 0.45f), 0.9f), new Vector3(0, 0.1f, 0), new Vector3(0.13f, 0.22f, 0.13f));
            return lcd;
        }

        // ── Forget every reference into the calipers panel ──
        void ClearCaRefs()
        {
            // Fields are set to null so nothing keeps pointing into a rebuilt or discarded panel.
            _caRows = null; _caObjPills = _caDimPills = null; _caDimBox = null;
            _caSpM = _caSpV = null;
            _caMinus1 = _caMinus01 = _caPlus01 = _caPlus1 = _caCheckBtn = _caRecordBtn = null;
            _caHintSw = _caZeroSw = _caTeachSw = _caMagSw = null;
            _caAsk = null; _caQ = null;
            // The array is cleared in place, keeping its length. _caObjs must already exist, since
            // Array.Clear throws on null.
            System.Array.Clear(_caObjs, 0, _caObjs.Length);
        }

        // ── Vernier calipers: meshes and parts ──

        /// Rectangle as a four-corner polygon.
        static Vector2[] RectPoly(float x0, float y0, float x1, float y1)
        {
            // Corners come in the order (x0,y0), (x1,y0), (x1,y1), (x0,y1).
            return new[] { new Vector2(x0, y0), new Vector2(x1, y0), new Vector2(x1, y1), new Vector2(x0, y1) };
        }

        /// One calipers prism mesh, built once under its key.
        Mesh CaMesh(string key, Vector2[] poly, float z0, float z1)
        {
            // The key is prefixed with "mesh_ca_". Since each mesh is built once per key, a key
            // must not be reused for a different polygon.
            return Persist<Mesh>("mesh_ca_" + key, () => Prism("Calipers " + key, poly, z0, z1));
        }

        MeshRenderer Part3(Transform parent, string objName, Mesh mesh, Material mat,
            Vector3 pos = default, Quaternion? rot = null)
        {
            // default(Quaternion) is all zeros, not identity. The rotation is therefore nullable
            // and falls back to identity here.
            return Solid(parent, objName, mesh, mat, pos, Vector3.one, rot ?? Quaternion.identity);
        }

        /// Main scale: millimetre ticks, longer 5 mm and 10 mm marks over 0–150 mm.
        Mesh CaMainScaleMesh
        {
            get
            {
                return Persist<Mesh>("mesh_ca_main_scale", () =>
                {
                    List<Rect> rects = new List<Rect>();
                    for (int mm = 0; mm <= 150; mm++)
                    {
                        // The 10-mm test must come first, because every multiple of 10 is also a
                        // multiple of 5. Heights are 6.0 every 10 mm, 4.6 every 5 mm, and 3.2
                        // otherwise.
                        float h = mm % 10 == 0 ? 6.0f : mm % 5 == 0 ? 4.6f : 3.2f;
                        // Each tick is 0.16 wide and centred on its millimetre. It rises from y 6,
                        // giving 151 ticks from 0 to 150.
                        rects.Add(new Rect(mm - 0.08f, 6f, 0.16f, h));
                    }
                    return Strokes("Calipers Main Scale", rects, -2.04f);
                });
            }
        }

        /// The sliding jaw's vernier: eleven strokes 0.9 mm apart.
        Mesh CaVernierMesh
        {
            get
            {
                return Persist<Mesh>("mesh_ca_vernier_scale", () =>
                {
                    List<Rect> rects = new List<Rect>();
                    for (int division = 0; division <= 10; division++)
                    {
                        float h = division % 5 == 0 ? 4.2f : 3.0f;
                        // Ten divisions span 9 mm, so each falls 0.1 mm short of a main-scale
                        // millimetre. Division 3 sits at 2.7, 0.3 short of mark 3. Strokes hang
                        // down from y 6 to meet the main-scale ticks rising from y 6, and
                        // divisions 0, 5 and 10 are longer.
                        rects.Add(new Rect(division * 0.9f - 0.07f, 6f - h, 0.14f, h));
                    }
                    return Strokes("Calipers Vernier Scale", rects, -2.64f);
                });
            }
        }
    }
}
