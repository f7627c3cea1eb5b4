/*
 * Builds procedural meshes, a glow texture and lab props such as cables, clips and graduated
 * vessels, then builds and runs the pH-scale stage. BuildPhStage creates the bench, beakers,
 * meter, chart, wash bottle and pipette, and stores them in fields that the other methods read
 * later. The state they share is the sample index _phS, the dilution count _phN, the indicator
 * flag _phInd and the animation state _phAnim. PhPick and ResetPh call PhFresh to restore a fresh
 * analyte. PhMeasure, PhIndicator and PhDiluteGo each start a nonzero _phAnim state and refuse to
 * run while another is active. PhLog turns PhOf's computed pH into table text, a chart dot and
 * meter bars.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    public partial class AcidLab : MonoBehaviour
    {
        static Mesh BuildCone()
        {
            // Each triangle gets its own three vertices, so RecalculateNormals yields flat face
            // normals and the cone looks faceted rather than smoothed.
            var v = new List<Vector3>();
            var tri = new List<int>();
            int n = 24;
            for (int i = 0; i < n; i++)
            {
                // Angles a and b bound one of 24 wedges, each 15 degrees wide, around a base of
                // radius 0.5 at y = 0, with the apex at y = 1.
                float a = i / (float)n * Mathf.PI * 2f;
                float b = (i + 1) / (float)n * Mathf.PI * 2f;
                var p0 = new Vector3(Mathf.Cos(a) * 0.5f, 0f, Mathf.Sin(a) * 0.5f);
                var p1 = new Vector3(Mathf.Cos(b) * 0.5f, 0f, Mathf.Sin(b) * 0.5f);
                var apex = new Vector3(0f, 1f, 0f);
                int i0 = v.Count; v.Add(p0); v.Add(apex); v.Add(p1);
                tri.Add(i0); tri.Add(i0 + 1); tri.Add(i0 + 2);
                // The base triangle winds p0, p1, centre, the reverse of the side's p0, apex, p1
                // order, so it faces away from the side surface.
                i0 = v.Count; v.Add(p0); v.Add(p1); v.Add(Vector3.zero);
                tri.Add(i0); tri.Add(i0 + 1); tri.Add(i0 + 2);
            }
            var mesh = new Mesh { name = "IsoCone" };
            mesh.SetVertices(v); mesh.SetTriangles(tri, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds();
            return mesh;
        }

        // ---- shared glassware construction ----
        static Mesh RoundBox(float w, float h, float d, float r)
        {
            var v = new List<Vector3>();
            var nm = new List<Vector3>();
            var tri = new List<int>();
            // Face grid over the w×h×d cuboid with rounded corners.
            var hc = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);
            var dirs = new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            int seg = 24;
            foreach (var dir in dirs)
            {
                // Rotating the components of an axis unit vector gives another axis perpendicular
                // to it (right gives forward), and t completes the face's 2D frame.
                var u = new Vector3(dir.y, dir.z, dir.x);            // cross(n,u) ⟂ n, and |u| = 1
                var t = Vector3.Cross(dir, u);
                int i0 = v.Count;
                for (int a = 0; a <= seg; a++)
                    for (int b = 0; b <= seg; b++)
                    {
                        // st sweeps the cube face from -1 to 1 along u and t. It is scaled to the
                        // half-extents, clamped onto the inner box, then pushed out by r along the
                        // clamped offset, which rounds the edges and corners.
                        var st = dir + u * ((a / (float)seg) * 2f - 1f) + t * ((b / (float)seg) * 2f - 1f);
                        var p = new Vector3(st.x * (w * 0.5f), st.y * (h * 0.5f), st.z * (d * 0.5f));
                        var q = new Vector3(
                            Mathf.Clamp(p.x, -hc.x, hc.x), Mathf.Clamp(p.y, -hc.y, hc.y), Mathf.Clamp(p.z, -hc.z, hc.z));
                        var rel = p - q;
                        // On the flat middle of a face the clamp changes nothing, so rel is zero
                        // and the face direction is used as the normal.
                        var nrm = rel.sqrMagnitude > 1e-8f ? rel.normalized : dir;
                        v.Add(q + nrm * r);
                        nm.Add(nrm);
                    }
                for (int a = 0; a < seg; a++)
                    for (int b = 0; b < seg; b++)
                    {
                        // Vertices are stored row by row with seg + 1 per row, so v0 + seg + 1 is
                        // the vertex directly below v0 in the next row.
                        int v0 = i0 + a * (seg + 1) + b;
                        tri.Add(v0); tri.Add(v0 + seg + 1); tri.Add(v0 + 1);
                        tri.Add(v0 + 1); tri.Add(v0 + seg + 1); tri.Add(v0 + seg + 2);
                    }
            }
            var mesh = new Mesh { name = "IsoGlassBox", indexFormat = IndexFormat.UInt32 };
            mesh.SetVertices(v); mesh.SetNormals(nm); mesh.SetTriangles(tri, 0);
            mesh.RecalculateBounds();
            return mesh;
        }
        static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoGlow" };
            var px = new Color[size * size];
            float c = (size - 1) * 0.5f;
            for (int z = 0; z < size; z++)
                for (int x = 0; x < size; x++)
                {
                    // t is the pixel's distance from the centre as a fraction of the radius,
                    // clamped so corners outside the circle get alpha 0.
                    float t = Mathf.Clamp01(Mathf.Sqrt((x - c) * (x - c) + (z - c) * (z - c)) / c);
                    // For example, the centre pixel has alpha 1, while halfway out (t = 0.5) alpha
                    // is 0.5^2.2, about 0.22.
                    float f = Mathf.Pow(1 - t, 2.2f);          // soft, no hard rim
                    px[z * size + x] = new Color(1, 1, 1, f);
                }
            tex.SetPixels(px);
            // No mipmaps are recalculated, and the texture stays readable.
            tex.Apply(false, false);
            return tex;
        }
        // An elliptical ring tube of the given thickness.
        static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            // There are seg + 1 rings of vertices, so the last ring repeats the first at the seam
            // and the UVless normals stay continuous.
            var v = new Vector3[(seg + 1) * sides];
            var nm = new Vector3[v.Length];
            for (int i = 0; i <= seg; i++)
            {
                float th = i / (float)seg * Mathf.PI * 2f;
                var c = new Vector3(rx * Mathf.Cos(th), 0, rz * Mathf.Sin(th));
                // This is the derivative of the ellipse point c with respect to th, that is, the
                // ring's tangent.
                var tdir = new Vector3(-rx * Mathf.Sin(th), 0, rz * Mathf.Cos(th));
                // Crossing world up with the tangent gives the outward direction in the ring
                // plane. The cross-section circle is built from up and that direction.
                tdir = Vector3.Cross(Vector3.up, tdir.normalized);
                var bin = tdir.normalized;                       // local ring frame: world-up ⊥ tangent
                for (int s = 0; s < sides; s++)
                {
                    float ang = s / (float)sides * Mathf.PI * 2f;
                    // n sweeps the cross-section circle in the plane of world up and the outward
                    // direction; it serves as both the offset direction and the normal.
                    var n = Vector3.up * Mathf.Cos(ang) + bin * Mathf.Sin(ang);
                    v[i * sides + s] = c + n * thick;
                    nm[i * sides + s] = n;
                }
            }
            var tri = new List<int>(seg * sides * 6);
            for (int i = 0; i < seg; i++)
                for (int s = 0; s < sides; s++)
                {
                    // a and c are neighbours around the current ring; e and g are the same two
                    // sides on the next ring, and the modulo wraps the last side back to side 0.
                    int a = i * sides + s, c = i * sides + (s + 1) % sides, e = a + sides, g = c + sides;
                    tri.Add(a); tri.Add(e); tri.Add(c); tri.Add(c); tri.Add(e); tri.Add(g);
                }
            var m = new Mesh { name = "IsoRing", vertices = v, normals = nm };
            m.SetTriangles(tri, 0);
            m.RecalculateBounds();
            return m;
        }

        // One key spot for the whole bench, casting soft shadows.
        void AddKeySpot()
        {
            var n = Node("Key Spot", _view, false);
            n.transform.localPosition = KeySpotPos;
            // The spot aims from KeySpotPos toward a point 0.8 above the local origin.
            n.transform.localRotation = Quaternion.LookRotation(new Vector3(0f, .8f, 0f) - KeySpotPos, Vector3.up);
            var l = Get<Light>(n);
            l.type = LightType.Spot; l.spotAngle = 78f; l.innerSpotAngle = 46f;
            l.color = Hex("fff2df", 1f); l.shadows = LightShadows.Soft; l.shadowStrength = .72f;
            l.shadowBias = 0.04f; l.shadowNormalBias = 0.3f; l.renderMode = LightRenderMode.ForcePixel;
            _keySpot = l;
        }

        // Applies CastShadow to every renderer under root.
        static void Realize(Transform root)
        {
            if (!root) return;
            foreach (var r in root.GetComponentsInChildren<MeshRenderer>(true)) CastShadow(r);
        }
        static void CastShadow(MeshRenderer r)
        {
            if (!r) return;
            var m = r.sharedMaterial;
            // Queues of 2500 and above hold transparent materials in Unity, so only opaque
            // renderers get shadows turned on. A renderer without a material is skipped.
            if (!m || m.renderQueue >= 2500) return;            // opaque only: glass neither shadows nor receives
            r.shadowCastingMode = ShadowCastingMode.On;
            r.receiveShadows = true;
        }

        // A flexible tube through the given points, with a steel plug at each end.
        List<Vector3> Cable(Transform parent, Material mat, float radius, params Vector3[] pts)
        {
            // The tube is built with 24 segments per control point; pts must hold at least one
            // point because pts[0] is read for the first plug.
            var mesh = Own(TubeAlong(pts, radius, radius, 24 * pts.Length));
            var tube = Solid(parent, "Cable", mesh, mat, Vector3.zero, Vector3.one, Quaternion.identity, false);
            CastShadow(tube);                                   // in the scene, a tube among glassware — it throws a shadow too
            var spine = new List<Vector3>();
            // Returns 31 evenly spaced spline samples (t = 0 to 1) so callers can follow the
            // cable's path.
            for (int i = 0; i <= 30; i++) spine.Add(Spline(pts, i / 30f));
            // One plug material is made and the lambda hands that same instance to both end balls.
            var plug = Lit("plug_steel", Hex("ced4da", 1f), 0.85f, .9f, Color.black);
            foreach (var end in new[] { pts[0], pts[pts.Length - 1] })
                Ball(parent, "Cable End", radius * 1.5f, () => plug).transform.localPosition = end;
            return spine;
        }

        // A crocodile clip on a current lead, placed at `top`.
        void Clip(Transform parent, Vector3 top, bool red)
        {
            var metal = Lit("clip_steel", Hex("ced4da", 1f), 0.85f, .9f, Color.black);
            var cover = Lit(red ? "sleeve_red" : "sleeve_black", red ? Hex("c92a2a", 1f) : Hex("212529", 1f), 0.45f);
            var c = Node("Crocodile Clip", parent, false).transform;
            c.localPosition = top;
            // side takes only -1 and 1, mirroring each jaw to z = ±0.13 and tilting them 8 degrees
            // in opposite directions.
            for (int side = -1; side <= 1; side += 2)
            {
                var jaw = Box(c, "Jaw", metal, new Vector3(0, -.05f, side * .13f), new Vector3(0.36f, .30f, .05f));
                jaw.transform.localRotation = Quaternion.Euler(side * 8f, 0, 0);
                for (int t = 0; t < 4; t++)                     // grip teeth facing inward
                    Box(c, "Tooth", metal, new Vector3(-.12f + t * .08f, -.2f, side * .10f), new Vector3(.03f, .05f, .03f));
            }
            Cyl(c, "Spring", Lit("spring_steel", Hex("868e96", 1f), .7f, .9f, Color.black),
                new Vector3(0, .12f, 0), new Vector3(.08f, 0.32f, .08f), Quaternion.Euler(90, 0, 0));
            Cyl(c, "Sleeve", cover, new Vector3(0, .26f, 0), new Vector3(.24f, .3f, .24f), Quaternion.identity);
        }

        // Graduation marks with mL labels on a vessel, plus its meniscus surface.
        void Graduate(Vessel v, float scale)
        {
            if (v == null || !v.g) return;
            var mark = Unlit("grad_mark", Hex("ffffff", .75f), false);
            // 24.064226 degrees is 0.42 radians, so the marks turn to match the -0.42 rad position
            // around the vessel where they are placed.
            var tiltL = Quaternion.Euler(0, 24.064226f, 0);
            // The radius is taken 3.5% beyond the vessel radius so the marks sit just outside the
            // wall.
            float R = v.r * 1.035f;
            for (int i = 1; i <= 8; i++)
            {
                // Marks rise by a tenth of the vessel height each, from 0.08 + 0.1h up to 0.08 +
                // 0.8h.
                float level = 0.08f + v.h * 0.1f * i;
                bool marked = i % 2 == 0;
                float w = (marked ? 0.32f : 0.18f) * scale;
                Solid(v.g, "Graduation", BoxMesh, mark, new Vector3(Mathf.Sin(-.42f) * R, level, -Mathf.Cos(-.42f) * R),
                    new Vector3(w, .016f, .006f), tiltL, false);
                // Only even marks are long and get a number, i * 50: 100 at i = 2 up to 400 at i =
                // 8. The text is shifted 0.32 * scale to the side of the mark.
                if (marked) Tag3D(v.g, AcidContent.Bn(i * 50), Hex("ffffff", .8f), 1.90f * scale, new Vector3(Mathf.Sin(-.42f) * R + 0.32f * scale, level, -Mathf.Cos(-.42f) * R - .02f));
            }
            Tag3D(v.g, "mL", Hex("ffffff", .8f), 2.0f * scale, new Vector3(Mathf.Sin(-.42f) * R + .25f * scale, .08f + v.h * .92f, -Mathf.Cos(-.42f) * R - .02f));
            v.top = Solid(v.g, "Meniscus", CylMesh, Glass("liquid_surface", Hex("ffffff", .16f)), Vector3.zero, Vector3.one, Quaternion.identity, false);
            // Calling SetLevel right after creating the meniscus places it at the vessel's current
            // level.
            SetLevel(v, v.level);
        }

        void Embers(ECell c, float dt)
        {
            // An ember spawns when a random value is at most dt * 7, which is about 7 per second
            // on average. At dt = 1/60 the chance in one frame is about 0.117.
            if (c == null || dt <= 0 || UnityEngine.Random.value > dt * 7f) return;
            // The start point is just above the liquid top, spread across -1..1 in x and -0.5..0.5
            // in z in the cell's local space.
            var local = new Vector3(Rnd(-1f, 1f), c.liqTop + 0.05f, Rnd(-.5f, .5f));
            Spawn(VP(c.g, local), new Vector3(Rnd(-.15f, .15f), Rnd(.5f, 1.1f), 0),
                UnityEngine.Random.value < 0.5f ? Hex("ff922b", 1f) : Hex("ffd43b", 1f), .07f, 1.2f, .985f);
        }

        // ===================== BLOCK 1 · THE pH SCALE =====================
        // An analyte in beaker A, universal indicator, then distilled water added step by step;
        // the pH is read on the meter and the colour chart and logged per dilution.
        static string[] PhNames
        {
            get
            {
                // A new array is built on every read, listing the sample names in PhSamples order.
                var n = new string[PhSamples.Length];
                for (int i = 0; i < n.Length; i++) n[i] = PhSamples[i].n;
                return n;
            }
        }

        static float PhOf(int s, int n)
        {
            // c is the starting concentration divided by 10 for each of the n dilutions, so n = 2
            // gives one hundredth.
            var b = PhSamples[s]; double c = b.c / Math.Pow(10.0, n), H;
            switch (b.kind)
            {
                // Any kind not listed, kind 2 included, is treated as neutral at 1e-7.
                default: H = 1e-7; break;
                // This is the positive root of H² − cH − Kw = 0, which counts water's own ions. It
                // keeps H at or above √Kw, so a diluted strong acid never passes neutral; at c =
                // 0.1 it gives about 0.1, or pH 1.
                case 0: H = c / 2.0 + Math.Sqrt(c * c / 4.0 + Kw); break;
                // r is the positive root of r² + k r − k c = 0, the ion amount from a weak acid
                // with constant k. It is then combined with water exactly as in the strong-acid
                // case.
                case 1: { double r = (-b.k + Math.Sqrt(b.k * b.k + 4 * b.k * c)) / 2.0; H = r / 2.0 + Math.Sqrt(r * r / 4.0 + Kw); break; }
                // The same root r stands for hydroxide from a weak base, and H is found from Kw
                // divided by the water-corrected hydroxide.
                case 3: { double r = (-b.k + Math.Sqrt(b.k * b.k + 4 * b.k * c)) / 2.0; H = Kw / (r / 2.0 + Math.Sqrt(r * r / 4.0 + Kw)); break; }
                // This mirrors the strong acid: w is the water-corrected hydroxide, so a diluted
                // base never drops below neutral.
                case 4: { double w = c / 2.0 + Math.Sqrt(c * c / 4.0 + Kw); H = Kw / w; break; }
            }
            return (float)-Math.Log10(H);
        }

        void ClearPhRefs()
        {
            // This empties the lists and nulls the references, so code that checks them sees
            // nothing rather than objects from an earlier build.
            _phTiles.Clear(); _phDots.Clear(); _phRows.Clear();
            _phPills = null; _phAsk = null;
            _phMeasure = _phIndBtn = _phDilute = _phNew = null;
            _phQ = null; _phDrops = null;
        }

        void BuildPhStage()
        {
            _phRoot = Node("pH Model", _view, false).transform;
            _phRoot.localPosition = PhOff;
            var R = _phRoot;
            // Children are placed in _phRoot's local space, offset by PhOff under _view, so all
            // positions below are relative to the stage.
            LabBench(R, 9.8f, 4.4f, Vector3.zero);

            // Two beakers: the analyte (A) and the diluted solution (B).
            for (int i = 0; i < 2; i++)
            {
                _phBk[i] = MakeBeaker(R, i == 0 ? "Beaker A" : "Beaker B", 0.55f, 0f, Hex("e7f5ff", .2f));
                _phBk[i].g.localPosition = new Vector3(PhBkX[i], 0f, -.4f);
                // The blob sits just above the bench (y = 0.005) under each beaker.
                ShadowBlob(R, new Vector3(_phBk[i].g.localPosition.x, .005f, -.4f), 1.4f, 1.4f);
                Tag3D(R, i == 0 ? "বিকার ক" : "বিকার খ", Hex("e9ecef", 1f), 2.8f, new Vector3(_phBk[i].g.localPosition.x, .45f, -1.75f));
            }

            // pH meter with its probe and cable.
            _phLcd = Meter3D(R, "pH Meter", new Vector3(3.3f, 0f, -.3f), "pH মিটার", out _phProbe);
            // This is where PhFresh returns the probe.
            _phProbeHome = new Vector3(2.15f, 2.2f, -.2f);
            _phProbe.localPosition = _phProbeHome;
            var cableMat = Lit("probe_cable", Hex("212529", 1f), 0.4f);
            Cable(R, cableMat, 0.03f, new Vector3(3.3f, .6f, .2f), new Vector3(2.9f, 2.9f, .4f), new Vector3(2.2f, 3.6f, 0f));

            // The universal-indicator colour strip on two legs, with a pointer.
            _phChart = PhChart(R, new Vector3(-.4f, 2.60f, 1.75f), 6.6f, out var tiles);
            // The tiles are kept in _phTiles for later use, while the chart transform lives in
            // _phChart.
            _phTiles.AddRange(tiles);
            for (int side = -1; side <= 1; side += 2)
                Cyl(R, "Chart Leg", Chrome, new Vector3(-.4f + side * 3.2f, 1.1f, 1.8f), new Vector3(.06f, 2.2f, .06f), Quaternion.identity);
            _phPointer = Node("pH Pointer", _phChart, false).transform;
            // The cone mesh points up, so the 180-degree turn about X makes the arrow point down
            // at the strip.
            Solid(_phPointer, "Arrow", ConeMesh, Lit("pointer_gold", Hex("f2c94c", 1f), 0.4f, .5f, Hex("f2c94c", 1f) * .25f),
                Vector3.zero, new Vector3(.22f, .3f, .22f), Quaternion.Euler(180, 0, 0), false);
            _phPointer.localPosition = new Vector3(0, .62f, -0.05f);
            // Marks left on the strip as the experiment progresses.
            for (int i = 0; i < 6; i++)
            {
                var dot = Glowing(_phChart, "Reading Dot", .06f, Hex("ffffff", 1f), .3f);
                dot.gameObject.SetActive(false);
                _phDots.Add(dot);
            }
            Tag3D(R, "সার্বজনীন নির্দেশকের রং", Hex("ced4da", 1f), 2.60f, new Vector3(-.4f, 3.3f, 1.7f));

            // Distilled water — the bottle and a pouring stream.
            _phWash = Node("Wash Bottle", R, false).transform;
            _phWash.localPosition = new Vector3(-4.1f, 0f, -.1f);
            // Persist with a fixed key keeps the lathed bottle mesh keyed under that name instead
            // of building a new one each time.
            Solid(_phWash, "Body", Persist("mesh_wash_bottle", () => Lathe("WashBottle", new[] {
                new Vector2(0, 0), new Vector2(.42f, 0), new Vector2(.45f, .08f), new Vector2(.45f, 1.30f),
                new Vector2(.30f, 1.55f), new Vector2(.15f, 1.62f), new Vector2(0, 1.62f) }, 40)),
                Lit("wash_bottle", Hex("f1f3f5", 1f), 0.4f), Vector3.zero, Vector3.one, Quaternion.identity, false);
            var wname = RealWater;
            var spout = Solid(_phWash, "Water", CylMesh, wname, new Vector3(0, 0.55f, 0), new Vector3(.82f, 1, .82f), Quaternion.identity, false);
            TintColor(spout, Hex("e7f5ff", .25f));
            Solid(_phWash, "Cap", CylMesh, Lit("wash_cap", Hex("1971c2", 1f), 0.4f), new Vector3(0, 1.7f, 0), new Vector3(0.34f, 0.2f, 0.34f), Quaternion.identity, false);
            Cable(_phWash, Lit("wash_nozzle", Hex("e9ecef", 1f), 0.4f), 0.025f,
                new Vector3(0, 1.78f, 0), new Vector3(.05f, 2.2f, 0), new Vector3(.35f, 2.4f, 0), new Vector3(.6f, 2.25f, 0));
            Tag3D(R, "পাতিত পানি", Hex("e9ecef", 1f), 2.60f, new Vector3(-4.1f, .45f, -1.5f));
            // The indicator bottle stands at (-3.4, 0, 1.25); PhIndicator puts the pipette right
            // above this spot.
            DropperBottle(R, "Universal Indicator", "সার্বজনীন নির্দেশক", Hex("40c057", .8f), new Vector3(-3.4f, 0, 1.25f));

            // A small stream of the distilled water, hidden until poured.
            _phStream = Node("Water Stream", R, false).transform;
            _phStreamR = Solid(_phStream, "Stream", CylMesh, wname, new Vector3(0, -.5f, 0), Vector3.one, Quaternion.identity, false);
            TintColor(_phStreamR, Hex("e7f5ff", .55f));
            _phStream.gameObject.SetActive(false);

            // The transfer pipette, parked above the bench and hidden until needed.
            _phPip = Pipette(R, "Transfer Pipette", Hex("ffffff", .3f));
            // The Liquid child is optional; later tinting checks _phPipLiq for null.
            _phPipLiq = _phPip.Find("Liquid") ? _phPip.Find("Liquid").GetComponent<MeshRenderer>() : null;
            _phPipHome = new Vector3(-1.1f, 2.60f, -1.1f);
            _phPip.localPosition = _phPipHome;
            _phPip.gameObject.SetActive(false);

            _phDrops = MakeDrops(R, 6);
            // This runs last so that every opaque renderer created above gets shadows.
            Realize(R);
        }

        float PhNow => PhOf(_phS, _phN);

        // Liquid colour at this dilution — the universal indicator's own hue, or the analyte.
        Color PhLiquid(int s, int n, bool ind)
        {
            if (ind)
            {
                // The colour follows the indicator at the computed pH. Alpha fades from 0.82 at n
                // = 0 to 0.55 at n = 5 as the solution thins.
                var c = PhColor(PhOf(s, n)); return new Color(c.r, c.g, c.b, Mathf.Lerp(0.82f, .55f, n / 5f));
            }
            Color b = PhSamples[s].col, w = Hex("e7f5ff", .2f);
            // Without indicator, the sample colour blends toward pale water by 45% per dilution: n
            // = 1 is 45% water, n = 2 is 90%, and from n = 3 on it is fully water.
            return Color.Lerp(b, w, Mathf.Clamp01(n * .45f));
        }

        void PhPick(int k)
        {
            // Picking is ignored while any animation state is active, so a running step can't act
            // on a switched sample.
            if (_phAnim != 0) return;
            _phS = k;
            MarkChoice(_phPills, k);
            PhFresh();
            PhUI();
        }

        // A fresh analyte in beaker A.
        void PhFresh()
        {
            // Indicator, measurement and dilution state go back to the start, and _phShown returns
            // to neutral 7.
            _phN = 0; _phCur = 0; _phInd = false; _phMeasured = false;
            _phShown = 7f; _phMaxN = 0;
            SetLevel(_phBk[0], 0.62f); TintColor(_phBk[0].liquid, PhLiquid(_phS, 0, false));
            // Beaker B is emptied and hidden; only beaker A holds liquid, filled to 0.62.
            SetLevel(_phBk[1], 0f); _phBk[1].liquid.gameObject.SetActive(false);
            _phBk[0].liquid.gameObject.SetActive(true);
            if (_phProbe) _phProbe.localPosition = _phProbeHome;
            foreach (var d in _phDots) if (d) d.gameObject.SetActive(false);
            // Only columns 1 to 3 of each row are blanked; column 0 is left as it is.
            for (int i = 0; i < _phRows.Count; i++) { SetText(_phRows[i][1], "–"); SetText(_phRows[i][2], "–"); SetText(_phRows[i][3], "–"); }
            SetLabel(_phLcd, "– –", Hex("1b2a12", 1f));
            Note(_phMsg, "<b>" + PhSamples[_phS].n + "</b> বিকার ক-তে নেওয়া হলো। এবার \"pH মাপুন\" চাপুন।");
        }

        void ResetPh()
        {
            // _phAnim is forced to 0 here, unlike PhPick, so a reset also abandons a running
            // animation.
            _phS = 0; _phAnim = 0;
            for (int i = 0; i < _phDiluted.Length; i++) _phDiluted[i] = false;
            MarkChoice(_phPills, 0);
            ClearDrops(_phDrops);
            if (_phPip) _phPip.gameObject.SetActive(false);
            if (_phStream) _phStream.gameObject.SetActive(false);
            PhFresh();
            SetExtents(5.1f, 3.1f); SetTitle("pH মাপি, পানি মিশিয়ে দেখি", Color.white);
            QRestart(_phQ);
            PhUI();
        }

        // The point above beaker i where pours land.
        Vector3 PhTop(int i) => _phBk[i].g.localPosition + new Vector3(0, 1.76f, 0);

        /// <summary>
        /// Starts animation state 1 with its timer _phT at zero, unless another state is running.
        /// </summary>
        void PhMeasure() { if (_phAnim != 0) return; _phAnim = 1; _phT = 0; PhUI(); }

        void PhIndicator()
        {
            // The indicator can be added only once per fresh sample, since PhFresh clears _phInd.
            if (_phAnim != 0 || _phInd) return;
            _phAnim = 3; _phT = 0;
            // The pipette starts just above the indicator dropper bottle, and gets the same green
            // tint.
            _phPip.localPosition = new Vector3(-3.4f, 1.90f, 1.25f);
            _phPip.gameObject.SetActive(true);
            if (_phPipLiq) TintColor(_phPipLiq, Hex("40c057", .8f));
            PhUI();
        }

        void PhDiluteGo()
        {
            // Dilution stops after five steps, which matches the six table rows and dots for n = 0
            // to 5.
            if (_phAnim != 0 || _phN >= 5) return;
            _phAnim = 2; _phT = 0;
            _phPip.localPosition = _phPipHome;
            _phPip.gameObject.SetActive(true);
            // The pipette takes the current liquid colour, so it matches what is being drawn out
            // of the beaker.
            if (_phPipLiq) TintColor(_phPipLiq, PhLiquid(_phS, _phN, _phInd));
            PhUI();
        }

        void PhLog()
        {
            float p = PhNow;
            // Rows and dots are only written while _phN is in range, so shorter lists never cause
            // an out-of-range index.
            if (_phN < _phRows.Count)
            {
                double c = PhSamples[_phS].c / Math.Pow(10.0, _phN);
                // Kind 2, the neutral case in PhOf, has no meaningful concentration, so it shows a
                // dash. Others show c formatted like 1.0E-3.
                SetText(_phRows[_phN][1], PhSamples[_phS].kind == 2 ? "–" : AcidContent.Bn(c.ToString("0.0E+0", CultureInfo.InvariantCulture)));
                SetText(_phRows[_phN][2], AcidContent.B2(p));
                // The third column is [H+] taken back from the rounded-off pH as 10^−p.
                SetText(_phRows[_phN][3], AcidContent.Bn(Math.Pow(10.0, -p).ToString("0.0E+0", CultureInfo.InvariantCulture)));
            }
            if (_phN < _phDots.Count && _phDots[_phN])
            {
                var dot = _phDots[_phN]; dot.gameObject.SetActive(true);
                dot.transform.localPosition = new Vector3(PhChartX(p), .42f, -0.06f);
                Tint(dot, Color.white, Color.white * .3f);
            }
            _phMaxN = Mathf.Max(_phMaxN, _phN);
            // The H+ bar is (14 − p)/14 of full and the OH− bar the rest. For example, p = 3 gives
            // 0.79 and 0.21, with labels 10^−3 and 10^−11.
            float fr = Mathf.Clamp01((14f - p) / 14f);
            SetMeter(_phMH, fr, "10<sup>−" + AcidContent.B1(p) + "</sup>");
            SetMeter(_phMOH, 1f - fr, "10<sup>−" + AcidContent.B1(14f - p) + "</sup>");
        }

        // Position along the chart strip for a pH value.
        static float PhChartX(float ph) => -3.3f + 0.44f * (Mathf.Clamp(ph, 0f, 14f) + .5f);
    }
}
