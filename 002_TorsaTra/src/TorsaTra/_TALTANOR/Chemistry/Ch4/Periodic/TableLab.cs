/*
 * Builds laboratory apparatus as child objects of a given transform, from turned profiles, boxes,
 * cylinders and balls, and drives two pooled effects: rising bubbles and falling drops. Flasks,
 * bubbles and drops return handle objects (Flask, Fizz, Drops) that the caller keeps and later
 * passes to SetFlask, StepFizz/ClearFizz and DropOne/StepDrops/ClearDrops; each Make method must
 * run before its Step or Clear partners. The Step methods take a time delta and only move objects
 * that the Make methods pre-created and hid. Meshes go through Persist under fixed or size-derived
 * keys, so instances of one kind share a key. VP maps points into the _view transform's space.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab : MonoBehaviour
    {
        MeshRenderer Torus(Transform p, string nm, float r, float thick, Material mat, Vector3 pos, Quaternion rot)
        {
            // The Persist key encodes radius to 1/1000 and thickness to 1/10000, so each distinct
            // size gets its own key: the tripod ring (r 0.72, thick 0.05) gives
            // "mesh_torus_720_500". Radii closer together than 0.0005 round to the same key and
            // share one entry.
            string k = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            return Solid(p, nm, Persist("mesh_torus_" + k, () => TubeMesh(r, r, thick, 96, 12)), mat, pos, Vector3.one, rot, false);
        }

        Mesh FlaskGlassMesh => Persist("mesh_conical_flask", () =>
        {
            // Profile points are (distance from the axis, height), as FlaskLiquidMesh's use of
            // FlaskRadiusAt shows. The outline runs out from the axis along the base, up the cone
            // to the neck and lip, then back down the inside wall to close on the axis at FkWall,
            // giving the glass a thickness.
            List<Vector2> prof = new List<Vector2>
            {
                new Vector2(0f, 0f), new Vector2(0.92f, 0f),
                new Vector2(1.0f, 0.08f),
                new Vector2(FkNeck, FkCone),
                new Vector2(FkNeck, 2.39f),
                // real lip: flares out, turns down, forms a rim, comes back
                new Vector2(0.37f, 2.43f),
                new Vector2(0.36f, FkTop), new Vector2(0.285f, FkTop),
                new Vector2(0.285f, 1.72f),
                new Vector2(0.965f, 0.10f),
                // solid again underneath - a real flask is walled, the base is NOT open
                new Vector2(0.90f, FkWall), new Vector2(0f, FkWall),
            };
            return Lathe("ConicalFlask", prof.ToArray(), 72);
        });

        static float FlaskRadiusAt(float y)
        {
            // Above FkCone the inside is the constant neck radius 0.275. Below it, the radius
            // narrows linearly from 0.945 at y 0.06 to 0.275 at FkCone, so halfway between them it
            // is 0.61. Clamp01 holds anything under 0.06 at 0.945.
            return (y >= FkCone) ? 0.275f : Mathf.Lerp(0.945f, 0.275f, Mathf.Clamp01((y - 0.06f) / (FkCone - 0.06f)));
        }

        static Mesh FlaskLiquidMesh(float h)
        {
            // The clamp keeps the surface between just above the inner floor and below the lip, so
            // a level of 0 still produces a thin disc. SetFlask hides that disc by deactivating
            // the object below 0.05.
            h = Mathf.Clamp(h, 0.06f, 2.25f);
            List<Vector2> prof = new List<Vector2>();
            prof.Add(new Vector2(0f, 0.038f));
            // follow the inner wall so the liquid fills the cone
            for (int i = 0; i <= 8; i++)
            {
                // Nine samples from 0.038 up to h trace the inner wall. For h 0.6 they are 0.07025
                // apart, and each takes its radius from FlaskRadiusAt, so the liquid narrows with
                // the cone.
                float y = Mathf.Lerp(0.038f, h, i / 8f);
                prof.Add(new Vector2(FlaskRadiusAt(y), y));
            }
            prof.Add(new Vector2(0f, h));
            return Lathe("FlaskLiquid", prof.ToArray(), 48);
        }

        Flask MakeFlask(Transform parent, string nm, Vector3 at, float scale, Color liquid)
        {
            Flask f = new Flask { g = Node(nm, parent, false).transform };
            f.g.localPosition = at;
            f.g.localScale = Vector3.one * scale;
            Solid(f.g, "Glass", FlaskGlassMesh, RealGlass, Vector3.zero, Vector3.one, Quaternion.identity, false);
            // Liquid starts with no mesh. SetFlask below assigns one whenever the level differs
            // from f.h by more than its threshold.
            f.liquid = Solid(f.g, "Liquid", null, RealWater, Vector3.zero, Vector3.one, Quaternion.identity, false);
            f.liquidMf = f.liquid.GetComponent<MeshFilter>();

            // graduation marks on the flask's own glass
            Material gm = Unlit("grad_mark", Hex("ffffff", 0.75f), false);
            for (int k = 1; k <= 3; k++)
            {
                // The three marks sit at heights FkNeck, 2·FkNeck and 3·FkNeck. Their radius
                // follows the outer cone from 1 at the base to FkNeck at FkCone, plus 0.004 so
                // they sit just proud of the glass on its front (negative z) side.
                float y = FkNeck * k;
                float r = Mathf.Lerp(1f, FkNeck, y / FkCone) + 0.004f;
                Solid(f.g, "Graduation", BoxMesh, gm, new Vector3(0f, y, -r), new Vector3(0.26f, 0.014f, 0.006f),
                    Quaternion.Euler(-Mathf.Atan2(0.68f, FkCone) * Mathf.Rad2Deg, 0f, 0f), false);
            }
            SetFlask(f, 0.6f, liquid);
            return f;
        }

        void SetFlask(Flask f, float h, Color c)
        {
            // A destroyed liquid renderer is treated like a missing flask, so calls after teardown
            // do nothing.
            if (f == null || !f.liquid)
            {
                return;
            }
            // rebuild the fluid profile whenever the level changes materially
            if (Mathf.Abs(h - f.h) > 0.012f)
            {
                f.h = h;
                // The previous mesh is handed to Zap before its replacement is created, so
                // repeated level changes do not keep old meshes attached to the flask.
                if (f.mesh) { Zap(f.mesh); }
                f.mesh = Own(FlaskLiquidMesh(h));
                f.liquidMf.sharedMesh = f.mesh;
            }
            f.liquid.gameObject.SetActive(h > 0.05f);
            // Re-tinting happens only when the colour actually changes, so calling SetFlask every
            // frame with the same colour costs only the comparison.
            if (f.col != c)
            {
                f.col = c;
                TintColor(f.liquid, c);
            }
        }

        Transform ReagentBottle(Transform R, string nm, string label, Color liq, Vector3 at, float scale = 1f)
        {
            Transform b = Node(nm, R, false).transform;
            b.localPosition = at;
            b.localScale = Vector3.one * scale;

            // The bottle profile climbs the outside to the mouth at height 1.7, then comes back
            // down the inside, with a base 0.1 thick. The Persist key is fixed, so bottles with
            // different labels or scales all pass the same key.
            Vector2[] prof = new[]
            {
                new Vector2(0f, 0f), new Vector2(0.42f, 0f), new Vector2(0.45f, 0.08f),
                new Vector2(0.45f, 1.1f), new Vector2(0.20f, 1.45f), new Vector2(0.16f, 1.7f),
                new Vector2(0.14f, 1.7f), new Vector2(0.14f, 1.46f),
                new Vector2(0.40f, 1.1f), new Vector2(0.40f, 0.1f), new Vector2(0f, 0.1f),
            };
            Solid(b, "Glass", Persist("mesh_reagent_bottle", () => Lathe("Bottle", prof, 48)),
                Glass("amber_glass", Hex("e8f1ff", 0.28f), LbBulb, Color.black), Vector3.zero, Vector3.one, Quaternion.identity, false);
            MeshRenderer liqR = Solid(b, "Liquid", CylMesh, RealWater, new Vector3(0f, 0.55f, 0f), new Vector3(0.78f, 0.9f, 0.78f), Quaternion.identity, false);
            TintColor(liqR, liq);

            // the label wraps the glass - a cylinder around the belly
            Solid(b, "Label", CylMesh, PaperWhite, new Vector3(0f, PxTilt, 0f), new Vector3(0.915f, 0.46f, 0.915f), Quaternion.identity, false);
            Solid(b, "Stopper", CylMesh, Rubber, new Vector3(0f, 1.8f, 0f), new Vector3(0.3f, 0.24f, 0.30f), Quaternion.identity, false);
            // The text sits at the label band's height, at z −0.47, in front of the label
            // cylinder. Every label shares the same bold style and no outline.
            TextMeshPro t = Label(b, label, Hex("212529", 1f), 2.4f, "Label Text", false);
            t.transform.localPosition = new Vector3(0f, PxTilt, -0.47f);
            t.fontStyle = FontStyles.Bold;
            NoOutline(t);
            return b;
        }

        Transform DropperBottle(Transform R, string nm, string label, Color liq, Vector3 at)
        {
            Transform b = Node(nm, R, false).transform;
            b.localPosition = at;
            // The dropper bottle has the same shape scheme as the reagent bottle but is smaller
            // and has no scale parameter. Its mouth ring is 0.02 thick, at radius 0.10 to 0.12.
            Vector2[] prof = new[]
            {
                new Vector2(0f, 0f), new Vector2(0.30f, 0f), new Vector2(0.35f, 0.06f),
                new Vector2(0.35f, 0.8f),
                new Vector2(0.14f, 1.02f), new Vector2(0.12f, 1.1f),
                new Vector2(0.10f, 1.1f), new Vector2(0.10f, 1.02f),
                new Vector2(0.28f, 0.8f), new Vector2(0.28f, 0.08f), new Vector2(0f, 0.08f),
            };
            Solid(b, "Glass", Persist("mesh_dropper_bottle", () => Lathe("DropperBottle", prof, 36)),
                Glass("brown_glass", Hex("8a5a2b", 0.55f), LbBulb, Color.black), Vector3.zero, Vector3.one, Quaternion.identity, false);
            MeshRenderer liqR = Solid(b, "Liquid", CylMesh, RealWater, new Vector3(0f, 0.38f, 0f), new Vector3(0.54f, 0.6f, 0.54f), Quaternion.identity, false);
            TintColor(liqR, liq);
            Solid(b, "Pipette Collar", CylMesh, PlasticDark, new Vector3(0f, 1.14f, 0f), new Vector3(0.26f, 0.1f, 0.26f), Quaternion.identity, false);
            Component teat = Ball(b, "Teat", 0.13f, () => Lit("teat_red", Hex("c0392b", 1f), 0.3f, 0f, Color.black), false);
            teat.transform.localPosition = new Vector3(0f, 1.32f, 0f);
            // The non-uniform scale stretches the ball vertically into the rubber bulb shape above
            // the collar.
            teat.transform.localScale = new Vector3(0.24f, 0.36f, 0.24f);

            Solid(b, "Label", CylMesh, PaperWhite, new Vector3(0f, 0.42f, 0f), new Vector3(0.645f, 0.36f, 0.645f), Quaternion.identity, false);
            TextMeshPro t = Label(b, label, Hex("212529", 1f), 1.7f, "Label Text", false);
            t.transform.localPosition = new Vector3(0f, 0.42f, -0.34f);
            t.fontStyle = FontStyles.Bold;
            NoOutline(t);
            return b;
        }

        Transform Pipette(Transform R, string nm, Color liq)
        {
            Transform p = Node(nm, R, false).transform;
            // The profile runs from the tip at −0.95 up to the top at 0.35 and back down the
            // inside to −0.9, so the tip is the narrowest point and the pipette hangs with its tip
            // below its own origin.
            Vector2[] prof = new[]
            {
                new Vector2(0f, -0.95f), new Vector2(0.025f, -0.95f),
                new Vector2(0.07f, -0.55f), new Vector2(0.07f, 0.35f), new Vector2(0.055f, 0.35f),
                new Vector2(0.055f, -0.5f), new Vector2(0.012f, -0.9f), new Vector2(0f, -0.9f),
            };
            Solid(p, "Glass", Persist("mesh_pipette", () => Lathe("Pipette", prof, 28)),
                Glass("pipette_glass", Hex("ffffff", 0.3f), 0.9f, Color.black), Vector3.zero, Vector3.one, Quaternion.identity, false);
            MeshRenderer liqR = Solid(p, "Liquid", CylMesh, RealWater, new Vector3(0f, -0.35f, 0f), new Vector3(0.1f, 0.35f, 0.1f), Quaternion.identity, false);
            TintColor(liqR, liq);
            Component teat = Ball(p, "Teat", 0.1f, () => Lit("teat_red", Hex("c0392b", 1f), 0.3f, 0f, Color.black), false);
            teat.transform.localPosition = new Vector3(0f, 0.5f, 0f);
            teat.transform.localScale = new Vector3(0.17f, 0.3f, 0.17f);
            return p;
        }

        Transform RetortStand(Transform R, Vector3 at, float rodH)
        {
            Transform st = Node("Retort Stand", R, false).transform;
            st.localPosition = at;
            Box(st, "Base", IronStand, new Vector3(0f, 0.06f, 0f), new Vector3(1.6f, 0.12f, 1.1f));
            // the rod rises from the base
            Cyl(st, "Rod", Chrome, new Vector3(-0.5f, rodH * 0.5f + 0.1f, 0.25f), new Vector3(0.08f, rodH, 0.08f), Quaternion.identity);
            return st;
        }

        void Clamp(Transform stand, float y, float reach = 1f)
        {
            Box(stand, "Boss Head", IronStand, new Vector3(-0.5f, y, 0.25f), new Vector3(0.2f, 0.2f, 0.2f));
            // The arm is rotated 90° about z to lie along x, centred halfway between the rod and
            // the jaw. With reach 1 its centre is at x 0 and the jaw at x 0.5.
            Cyl(stand, "Clamp Arm", Chrome, new Vector3(-0.5f + reach * 0.5f, y, 0.25f), new Vector3(0.06f, reach, 0.06f), Quaternion.Euler(0f, 0f, 90f));
            Box(stand, "Clamp Jaw", Cork, new Vector3(-0.5f + reach, y, 0.25f), new Vector3(0.12f, 0.22f, 0.28f));
        }

        void TubeRack(Transform R, Vector3 at, int n, float gap)
        {
            // The width allows one gap per slot plus 0.4 of margin. Five slots 0.3 apart give w
            // 1.9, which puts the side boards at x ±0.9. The parts are placed directly under R,
            // offset by at, with no node of their own.
            float w = gap * n + 0.4f;
            Material wood = Lit("rack_wood", Hex("b07a45", 1f), 0.25f, 0f, Color.black);
            Box(R, "Rack Base", wood, at + new Vector3(0f, 0.05f, 0f), new Vector3(w, 0.1f, 0.9f));
            Box(R, "Rack Top", wood, at + new Vector3(0f, 1.25f, 0f), new Vector3(w, 0.08f, 0.9f));
            for (int s = -1; s <= 1; s += 2)
            {
                Box(R, "Rack Side", wood, at + new Vector3(s * (w * 0.5f - 0.05f), 0.65f, 0f), new Vector3(0.1f, 1.2f, 0.9f));
            }
        }

        Flame Burner(Transform R, Vector3 at)
        {
            Transform b = Node("Burner", R, false).transform;
            b.localPosition = at;
            Solid(b, "Burner Base", Persist("mesh_burner_base", () => Lathe("BurnerBase", new[]
            {
                new Vector2(0f, 0f), new Vector2(0.42f, 0f), new Vector2(0.42f, 0.06f),
                new Vector2(0.18f, 0.16f), new Vector2(0f, 0.16f),
            }, 36)), IronStand, Vector3.zero, Vector3.one, Quaternion.identity, false);
            Cyl(b, "Burner Tube", Chrome, new Vector3(0f, 0.6f, 0f), new Vector3(0.14f, 0.9f, 0.14f), Quaternion.identity);
            Cyl(b, "Air Collar", IronStand, new Vector3(0f, 0.30f, 0f), new Vector3(0.18f, 0.12f, 0.18f), Quaternion.identity);
            // The caller gets the Flame handle rather than the burner transform, which stays
            // reachable as the flame's parent.
            return MakeFlame(b, "Flame", new Vector3(0f, 1.08f, 0f), 0.75f);
        }

        void Tripod(Transform R, Vector3 at, float h)
        {
            Transform t = Node("Tripod", R, false).transform;
            t.localPosition = at;
            for (int i = 0; i < 3; i++)
            {
                // The legs are spaced 120° apart. Each runs from radius 0.95 on the ground to 0.70
                // at height h, leaning inward. The cylinder is centred at the midpoint, its length
                // is the distance between the ends, and it is turned from vertical onto that
                // direction. With h 1 a leg is about 1.031 long.
                float a = i * 120f * Mathf.Deg2Rad;
                Vector3 b0 = new Vector3(Mathf.Cos(a) * 0.95f, 0f, Mathf.Sin(a) * 0.95f);
                Vector3 t0 = new Vector3(Mathf.Cos(a) * 0.70f, h, Mathf.Sin(a) * 0.70f);
                Cyl(t, "Leg", IronStand, (b0 + t0) * 0.5f, new Vector3(0.06f, (t0 - b0).magnitude, 0.06f), Quaternion.identity).transform.localRotation =
                    Quaternion.FromToRotation(Vector3.up, t0 - b0);
            }
            // the ring is a torus
            Torus(t, "Ring", 0.72f, 0.05f, IronStand, new Vector3(0f, h, 0f), Quaternion.identity);
            // two-tone gauze: a dark plane across the ring and a smaller pale centre on it
            Box(t, "Gauze", Lit("gauze", Hex("6c757d", 1f), 0.4f, 0.6f, Color.black),
                new Vector3(0f, h + 0.04f, 0f), new Vector3(1.6f, 0.02f, 1.6f));
            Box(t, "Gauze Centre", Lit("gauze_centre", Hex("dee2e6", 1f), 0.2f, 0f, Color.black),
                new Vector3(0f, h + 0.055f, 0f), new Vector3(0.8f, 0.012f, 0.8f));
        }

        Fizz MakeFizz(Transform parent, int n, float size)
        {
            // Every bubble is created up front and hidden. The b, v and on lists run in parallel
            // by index: transform, rise speed, in flight. Origin, radius, top and rate are not set
            // here and must be assigned before StepFizz gives useful motion.
            Fizz f = new Fizz { root = Node("Bubbles", parent, false).transform, size = size };
            for (int i = 0; i < n; i++)
            {
                MeshRenderer b = Ball(f.root, "Bubble", size, () => BubbleMat, false);
                b.gameObject.SetActive(false);
                f.b.Add(b.transform);
                f.v.Add(0f);
                f.on.Add(false);
            }
            return f;
        }

        void StepFizz(Fizz f, float dt)
        {
            if (f == null || !f.root)
            {
                return;
            }
            // acc counts owed bubbles at rate per second, and each release spends 1. At rate 10
            // and dt 0.02 it gains 0.2 per frame, so a bubble leaves about every fifth frame while
            // hidden bubbles remain.
            f.acc += dt * f.rate;
            for (int i = 0; i < f.b.Count; i++)
            {
                Transform b = f.b[i];
                if (!b)
                {
                    continue;
                }
                if (!f.on[i])
                {
                    // release from a random point over the liquid's radius, at a random size and speed
                    if (f.acc >= 1f)
                    {
                        f.acc -= 1f;
                        f.on[i] = true;
                        float ang = Rnd(0f, Mathf.PI * 2f);
                        float rr = Mathf.Sqrt(Random.value) * f.radius;   // sqrt - uniform over the AREA, no middle clump
                        b.localPosition = f.origin + new Vector3(Mathf.Cos(ang) * rr, 0f, Mathf.Sin(ang) * rr);
                        b.localScale = Vector3.one * (f.size * Rnd(0.5f, 1.4f));
                        f.v[i] = Rnd(0.5f, 1.1f);
                        b.gameObject.SetActive(true);
                    }
                }
                else
                {
                    Vector3 p = b.localPosition;
                    p.y += f.v[i] * dt;
                    // The sideways wobble is offset by the index so neighbouring bubbles sway out
                    // of step. Growth compounds at about 25% per second of flight.
                    p.x += Mathf.Sin(Time.time * 9f + i) * dt * 0.05f;
                    b.localPosition = p;
                    b.localScale *= (1f + dt * 0.25f);
                    if (p.y >= f.top)
                    {
                        f.on[i] = false;
                        b.gameObject.SetActive(false);
                    }
                }
            }
            // While every bubble is in flight acc keeps growing. The cap of 3 limits the burst
            // released once bubbles free up.
            if (f.acc > 3f)
            {
                f.acc = 3f;
            }
        }

        static void ClearFizz(Fizz f)
        {
            if (f == null) { return; }
            // With rate at 0, StepFizz adds nothing to acc, so no bubble reappears until a caller
            // sets a new rate.
            f.rate = 0f;
            f.acc = 0f;
            for (int i = 0; i < f.b.Count; i++)
            {
                f.on[i] = false;
                if (f.b[i]) { f.b[i].gameObject.SetActive(false); }
            }
        }

        Drops MakeDrops(Transform parent, int n, float size)
        {
            Drops d = new Drops();
            for (int i = 0; i < n; i++)
            {
                // drops use the water material; each one is tinted when it is released
                MeshRenderer drop = Ball(parent, "Drop", size, () => RealWater, false);
                // A drop is 2.6/2 = 1.3 times taller than it is wide, on top of Ball's own size.
                drop.transform.localScale = new Vector3(size * 2f, size * 2.6f, size * 2f);
                drop.gameObject.SetActive(false);
                d.d.Add(drop);
                d.y.Add(0f);
                d.v.Add(0f);
            }
            return d;
        }

        bool DropOne(Drops dr, Color c)
        {
            if (dr == null)
            {
                return false;
            }
            // DropOne takes the first hidden drop in list order and restarts it at rest at
            // dr.from. It returns false when every drop is already falling, so callers can tell a
            // request was dropped.
            for (int i = 0; i < dr.d.Count; i++)
            {
                if (dr.d[i] && !dr.d[i].gameObject.activeSelf)
                {
                    dr.d[i].transform.localPosition = dr.from;
                    dr.y[i] = dr.from.y;
                    dr.v[i] = 0f;
                    TintColor(dr.d[i], c);
                    dr.d[i].gameObject.SetActive(true);
                    return true;
                }
            }
            return false;
        }

        void StepDrops(Drops dr, float dt)
        {
            if (dr == null)
            {
                return;
            }
            for (int i = 0; i < dr.d.Count; i++)
            {
                MeshRenderer d = dr.d[i];
                if (!d || !d.gameObject.activeSelf)
                {
                    continue;
                }
                // The velocity is updated before the position (9.8 units/s²), so the first frame
                // already moves. At dt 0.02, v becomes 0.196 and the drop falls 0.00392. x and z
                // stay at dr.from, so drops fall straight down.
                dr.v[i] += 9.8f * dt;
                dr.y[i] -= dr.v[i] * dt;
                Vector3 p = dr.from;
                p.y = dr.y[i];
                d.transform.localPosition = p;
                // Each drop that reaches the floor is hidden and invokes land once, so a caller
                // can count arrivals.
                if (dr.y[i] <= dr.floor)
                {
                    d.gameObject.SetActive(false);
                    dr.land?.Invoke();
                }
            }
        }

        static void ClearDrops(Drops dr)
        {
            if (dr == null)
            {
                return;
            }
            // Only visibility is reset here. DropOne rewrites position, y and v on every release,
            // so stale values do not carry over.
            foreach (MeshRenderer d in dr.d)
            {
                if (d)
                {
                    d.gameObject.SetActive(false);
                }
            }
        }

        Transform PhChart(Transform R, Vector3 at, float w, out List<Transform> tiles)
        {
            Transform ch = Node("pH Chart", R, false).transform;
            ch.localPosition = at;
            Box(ch, "Card", PaperWhite, new Vector3(0f, 0f, 0.03f), new Vector3(w + 0.3f, 0.95f, 0.04f));
            tiles = new List<Transform>();
            // The width is split into 15 equal tiles for values 0 to 14, each centred in its slot.
            // With w 3 the tiles are 0.2 wide, and tile 0 sits at x −1.4 and tile 14 at 1.4. The
            // tiles are drawn at 90% width to leave gaps.
            float tile = w / 15f;
            for (int i = 0; i <= 14; i++)
            {
                float x = -w * 0.5f + tile * (i + 0.5f);
                MeshRenderer r = Box(ch, "Tile " + i, Lit("ph_tile_" + i, PhColor(i), 0.3f, 0f, Color.black),
                    new Vector3(x, 0.1f, 0f), new Vector3(tile * 0.9f, 0.42f, 0.03f));
                // tiles is filled in order, so an index in the list equals the tile's value.
                tiles.Add(r.transform);
                NoOutline(Tag3D(ch, TableContent.Bn(i), Hex("212529", 1f), 2.2f, new Vector3(x, -0.28f, -0.04f)));
            }
            return ch;
        }

        TextMeshPro Meter3D(Transform R, string nm, Vector3 at, string unit, out Transform probeTip)
        {
            Transform m = Node(nm, R, false).transform;
            m.localPosition = at;
            Box(m, "Body", Lit("meter_body", Hex("dfe3e8", 1f), 0.45f, 0f, Color.black), new Vector3(0f, 0.32f, 0f), new Vector3(1.5f, 0.64f, 1f));
            Box(m, "Face", PlasticDark, new Vector3(0f, 0.42f, -0.505f), new Vector3(1.28f, 0.42f, 0.02f));
            Box(m, "LCD", Lit("lcd_green", Hex("b9d7a8", 1f), 0.2f, 0f, Hex("9fc58c", 1f) * 0.35f), new Vector3(0f, 0.44f, -0.52f), new Vector3(1.08f, 0.3f, 0.01f));
            for (int i = 0; i < 3; i++)
            {
                Cyl(m, "Key", Lit("meter_key", Hex("495057", 1f), 0.35f, 0f, Color.black), new Vector3(-0.35f + i * 0.35f, 0.66f, -0.25f), new Vector3(0.16f, 0.04f, 0.16f), Quaternion.identity);
            }
            // The readout starts empty and is returned so the caller can write readings into it.
            TextMeshPro readout = Flat(Label(m, "", Hex("1b2a12", 1f), 4.2f, "Reading", false));
            readout.transform.localPosition = new Vector3(0f, 0.44f, -0.54f);
            readout.fontStyle = FontStyles.Bold;
            NoOutline(readout);
            TextMeshPro u = Flat(Label(m, unit, Hex("343a40", 1f), 2f, "Unit", false));
            u.transform.localPosition = new Vector3(0f, 0.12f, -0.52f);
            NoOutline(u);

            // The probe is parented to R, not to the meter body, so moving it leaves the meter in
            // place. The caller receives it through probeTip.
            probeTip = Node("Probe", R, false).transform;
            Solid(probeTip, "Probe Body", CylMesh, Lit("probe_body", Hex("212529", 1f), 0.4f, 0f, Color.black), new Vector3(0f, 0.9f, 0f), new Vector3(0.16f, 1.4f, 0.16f), Quaternion.identity, false);
            Solid(probeTip, "Probe Bulb", CylMesh, Glass("probe_glass", Hex("e7f5ff", 0.45f), 0.9f, Color.black), new Vector3(0f, 0.1f, 0f), new Vector3(0.13f, 0.22f, 0.13f), Quaternion.identity, false);
            return readout;
        }

        void ClearCellRefs()
        {
            _cells.Clear();
        }

        Material Graphite => Lit("graphite", Hex("2b2f36", 1f), 0.38f, 0.25f, Color.black);

        Material Platinum => Lit("platinum", Hex("dee2e6", 1f), 0.82f, 0.9f, Color.black);

        Material WireRed => Lit("wire_red", Hex("b02020", 1f), 0.55f, 0.3f, Color.black);

        Material WireBlack => Lit("wire_black", Hex("26292e", 1f), 0.5f, 0.3f, Color.black);

        // the dark grain-stained bench wood
        Material Bench => LitTex("lab_bench_wood", Hex("8a6040", 1f), 0.42f, WoodTex, Vector2.one);

        Material Porcelain => Lit("porcelain", Hex("f1f3f5", 1f), 0.78f, 0f, Color.black);

        /// <summary>
        /// The crucible wall flares from radius 1.07 at the base to 1.30 at the rim at height 2.08.
        /// It is 0.06 thick at the rim, and the floor is 0.10 thick.
        /// </summary>
        Mesh CrucibleMesh => Persist("mesh_crucible", () => Lathe("Crucible", new[]
        {
            new Vector2(0f, 0f), new Vector2(1.07f, 0f), new Vector2(1.30f, 2.08f),
            new Vector2(1.24f, 2.08f), new Vector2(1.01f, 0.10f), new Vector2(0f, 0.10f),
        }, 72));

        Vector3 VP(Transform t, Vector3 local)
        {
            // Converts a point given in t's local space into _view's local space by going through
            // world space. A point at t's origin returns t's position as seen from _view.
            return _view.InverseTransformPoint(t.TransformPoint(local));
        }
    }
}
