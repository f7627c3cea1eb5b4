/*
 * Builds the lab props: lathe-spun beaker, bottle, funnel and flask meshes, plus kits for a
 * beaker, thermometer and burner. The meshes are made once and reused through Persist keys. Each
 * profile is a list of points, with the first coordinate as the radius and the second as the
 * height, in a unit shape up to 0.5 wide and about 1 high. The kit builders assemble primitive
 * parts under one root, store the handles the kit needs, and then set a starting state through
 * Level, Set or SetBurner. Wave and Lerp3 are small shared helpers used by the animation code.
 */
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
    public partial class MatterLab
    {
        // ─────────────── custom meshes ───────────────
        // Shapes the built-in primitives cannot make, spun on a lathe from a profile.

        private Mesh BeakerMesh
        {
            get
            {
                // The profile closes at the axis along the base and flares at the rim past height
                // 1 to form a lip. It is spun with 64 segments.
                return Persist("mesh_bench_beaker", delegate()
                {
                    return Lathe("BenchBeaker", new Vector2[] {
                        new Vector2(0f, 0f), new Vector2(0.46f, 0f), new Vector2(0.50f, 0.04f),
                        new Vector2(0.50f, 1f), new Vector2(0.54f, 1.03f), new Vector2(0.55f, 1.05f),
                    }, 64);
                });
            }
        }

        // A beaker on the bench: glass with a liquid inside.
        // fill is the liquid level (0..1).
        private BeakerKit Beaker(Transform parent, string objName, Vector3 pos, float radius, float height, float fill)
        {
            // radius and height are stored on the kit before Level(fill) is called, and the liquid
            // cylinder starts at unit scale until then.
            BeakerKit k = new BeakerKit();
            k.radius = radius;
            k.height = height;
            k.root = Node(objName, parent, false).transform;
            k.root.localPosition = pos;
            k.liquid = Part3D(k.root, "Liquid", CylMesh, LiquidMat,
                Vector3.zero, Vector3.one, CWater, new Color());
            // The beaker profile is 0.5 in radius, so scaling by radius × 2 gives the requested
            // radius.
            k.glass = Part3D(k.root, "Glass", BeakerMesh, GlassMat,
                Vector3.zero, new Vector3(radius * 2f, height, radius * 2f), CGlassTint, new Color());
            k.Level(fill);
            return k;
        }

        // A glass thermometer: bulb, red column and five tick marks.
        private ThermoKit Thermometer(Transform parent, string objName, Vector3 pos, float length, float min, float max)
        {
            ThermoKit k = new ThermoKit();
            k.length = length;
            k.min = min;
            k.max = max;
            k.root = Node(objName, parent, false).transform;
            k.root.localPosition = pos;
            // The tube is centred at half its length, so it runs from the bulb at the origin up to
            // `length`.
            Part3D(k.root, "Tube", CylMesh, GlassMat,
                new Vector3(0f, length * 0.5f, 0f), new Vector3(0.13f, length, 0.13f), Hex("e9f2ff", 0.3f), new Color());
            Orb(k.root, "Bulb", Vector3.zero, 0.09f, Hex("e03131", 1f), Hex("e03131", 1f) * 0.6f);
            k.columnR = Part3D(k.root, "Column", CylMesh, SolidMat,
                Vector3.zero, Vector3.one, Hex("e03131", 1f), Hex("e03131", 1f) * 0.5f);
            k.column = k.columnR.transform;
            for (int i = 0; i <= 4; i++)
            {
                // Tick heights run from 0.08 to 0.98 of the length in quarter steps. For length 2
                // that gives 0.16, 0.61, 1.06, 1.51 and 1.96.
                Box(k.root, "Tick " + i, new Vector3(0.09f, length * (0.08f + 0.9f * i / 4f), 0f),
                    new Vector3(0.08f, 0.012f, 0.01f), Hex("dbe4ff", 1f), new Color());
            }
            k.label = Label(k.root, "", Hex("ffd6e2", 1f), 2.4f, "Temperature Label", false);
            k.label.transform.localPosition = new Vector3(0f, length + 0.35f, 0f);
            // The kit starts at its minimum reading.
            k.Set(min);
            return k;
        }

        // A bench burner: base, stem and a flame with a glow, starting off.
        private BurnerKit Burner(Transform parent, string objName, Vector3 pos)
        {
            BurnerKit k = new BurnerKit();
            k.root = Node(objName, parent, false).transform;
            k.root.localPosition = pos;
            Cyl(k.root, "Base", new Vector3(0f, 0.06f, 0f), 0.42f, 0.12f, Hex("343a40", 1f), new Color());
            Cyl(k.root, "Stem", new Vector3(0f, 0.42f, 0f), 0.1f, 0.62f, Hex("868e96", 1f), new Color());
            k.flameR = Part3D(k.root, "Flame", ConeMesh, Unlit("bench_flame", Color.white, true, null, true),
                new Vector3(0f, 0.95f, 0f), new Vector3(0.22f, 0.5f, 0.22f), Hex("4dabf7", 0.8f), new Color());
            k.flame = k.flameR.transform;
            k.glow = Glow(k.root, Hex("ff922b", 0.8f), 1.4f, "Flame Glow", false);
            k.glow.localPosition = new Vector3(0f, 0.95f, 0f);
            // Calling SetBurner with power 0 starts the burner unlit, with both the flame and the
            // glow hidden.
            SetBurner(k, 0f);
            return k;
        }

        // power 0..1: the flame grows, flickers and turns from orange to blue.
        private void SetBurner(BurnerKit k, float power)
        {
            // Returns early for a missing kit or a destroyed flame. The flicker reads Time.time,
            // so the flame animates only if this is called every frame.
            if (k == null || !k.flame)
                return;
            k.power = Mathf.Clamp01(power);
            bool lit = k.power > 0.01f;
            k.flame.gameObject.SetActive(lit);
            k.glow.gameObject.SetActive(lit);
            if (!lit)
                return;
            float flicker = 1f + 0.08f * Mathf.Sin(Time.time * 23f) + 0.05f * Mathf.Sin(Time.time * 37f);
            // Height goes from 0.25 at zero power to 0.70 at full power, then varies by up to ±13%
            // from flicker. At power 0.5 it is 0.475 × flicker, and the width is 0.22.
            float h = (0.25f + 0.45f * k.power) * flicker;
            k.flame.localScale = new Vector3(0.18f + 0.08f * k.power, h, 0.18f + 0.08f * k.power);
            // The flame's centre rises by half its height, so it grows upward from the stem top
            // instead of sinking into it.
            k.flame.localPosition = new Vector3(0f, 0.73f + h * 0.5f, 0f);
            TintColor(k.flameR, Color.Lerp(Hex("ffa94d", 0.85f), Hex("4dabf7", 0.85f), k.power));
            k.glow.localScale = Vector3.one * (0.8f + 1.1f * k.power);
        }

        private Mesh BottleMesh
        {
            get
            {
                return Persist("mesh_bench_bottle", delegate()
                {
                    // The profile is closed at both the base and the cap, and the shoulder narrows
                    // from 0.50 to a neck about 0.18–0.20 wide.
                    return Lathe("BenchBottle", new Vector2[] {
                        new Vector2(0f, 0f), new Vector2(0.46f, 0f), new Vector2(0.50f, 0.05f),
                        new Vector2(0.50f, 0.66f), new Vector2(0.42f, 0.78f), new Vector2(0.20f, 0.86f),
                        new Vector2(0.18f, 0.97f), new Vector2(0.20f, 1f), new Vector2(0f, 1f),
                    }, 48);
                });
            }
        }

        private Mesh FunnelMesh
        {
            get
            {
                return Persist("mesh_bench_funnel", delegate()
                {
                    // The profile starts at radius 0.07 instead of 0, which leaves the stem open
                    // at the bottom.
                    return Lathe("BenchFunnel", new Vector2[] {
                        new Vector2(0.07f, 0f), new Vector2(0.07f, 0.45f),
                        new Vector2(0.50f, 1f), new Vector2(0.52f, 1.02f),
                    }, 48);
                });
            }
        }

        private Mesh FlaskMesh
        {
            get
            {
                return Persist("mesh_bench_flask", delegate()
                {
                    // The profile has a wide base, a cone-shaped body narrowing to 0.17, and a
                    // straight neck with a slight lip.
                    return Lathe("BenchFlask", new Vector2[] {
                        new Vector2(0f, 0f), new Vector2(0.46f, 0f), new Vector2(0.50f, 0.06f),
                        new Vector2(0.20f, 0.72f), new Vector2(0.17f, 0.78f), new Vector2(0.17f, 1f),
                        new Vector2(0.20f, 1.02f),
                    }, 48);
                });
            }
        }

        // The bench slab with a lit front edge.
        private void BenchTop(Transform parent, Vector3 pos, Vector3 size)
        {
            Box(parent, "Bench Top", pos, size, Hex("2b3a67", 1f), new Color());
            // The edge strip is 0.08 tall and 0.06 deep. It hangs directly under the slab's bottom
            // face, and its front is flush with the slab's front face at -z.
            Box(parent, "Bench Edge", pos + new Vector3(0f, -size.y * 0.5f - 0.04f, -size.z * 0.5f + 0.03f),
                new Vector3(size.x, 0.08f, 0.06f), Hex("7fa6ff", 1f), Hex("7fa6ff", 1f) * 0.3f);
        }

        private static float Wave(float t, float speed, float amp, float phase = 0f)
        {
            return amp * Mathf.Sin(t * speed + phase);
        }

        // ─────────────── three-stop gradient ───────────────

        private static Color Lerp3(Color a, Color b, Color c, float t)
        {
            // The first half of t blends from a to b and the second half from b to c. For example,
            // t = 0.25 gives a colour halfway between a and b, and t = 0.75 gives one halfway
            // between b and c.
            return t < 0.5f ? Color.Lerp(a, b, t * 2f) : Color.Lerp(b, c, (t - 0.5f) * 2f);
        }
    }
}
