/*
 * Builds the procedural meshes, glow texture, lights and shadow helpers for the electrolysis lab,
 * and lays out two stages: a molten-salt crucible heated by a burner, and a brine cell. Each
 * stage's cell gets a discharge callback (MoDis or BrDis) in its dis field, which decides whether
 * an ion reaching an electrode is consumed. Each callback then updates that stage's counters and
 * spawns bubbles, bursts or sodium drops. A balance counter per stage, kept within -2..2, stops
 * one electrode from running more than two discharges ahead of the other. The Fill methods reset
 * ions and counters. Fx lights registered by AddFxLight are re-evaluated on every StepFxLights
 * call, and the Clear methods drop cached references before a rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    public partial class ElectroLab : MonoBehaviour
    {
        /// <summary>Unit cone of radius 0.5: base disc at y = 0, apex at y = 1.</summary>
        static Mesh BuildCone()
        {
            // Each segment adds six unshared vertices (three for the side, three for the base), so
            // 24 segments give 144 vertices and 48 triangles; because no vertex is shared,
            // RecalculateNormals yields flat faceted shading.
            const int seg = 24;
            var verts = new List<Vector3>();
            var tris = new List<int>();
            var apex = new Vector3(0f, 1f, 0f);
            for (var i = 0; i < seg; i++)
            {
                // Segment i spans angles i/24 and (i+1)/24 of a full turn; for example, i = 6
                // starts at π/2, giving p1 = (0, 0, 0.5).
                var a1 = (float)i / seg * Mathf.PI * 2f;
                var a2 = (float)(i + 1) / seg * Mathf.PI * 2f;
                var p1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0f, Mathf.Sin(a1) * 0.5f);
                var p2 = new Vector3(Mathf.Cos(a2) * 0.5f, 0f, Mathf.Sin(a2) * 0.5f);
                var i0 = verts.Count;
                verts.Add(p1);
                verts.Add(apex);
                verts.Add(p2);
                // The order p1, apex, p2 makes the side triangle face outward under Unity's
                // clockwise front-face winding; for i = 0 its normal points roughly along +X.
                tris.Add(i0);
                tris.Add(i0 + 1);
                tris.Add(i0 + 2);
                // base disc
                i0 = verts.Count;
                verts.Add(p1);
                verts.Add(p2);
                verts.Add(Vector3.zero);
                // The order p1, p2, centre makes the base triangle face down (−Y), away from the
                // apex.
                tris.Add(i0);
                tris.Add(i0 + 1);
                tris.Add(i0 + 2);
            }
            var m = new Mesh { name = "IsoCone" };
            m.SetVertices(verts);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        // ---------- meshes ----------
        /// <summary>Width×height×depth box with all edges rounded by radius r and
        /// outward smooth normals.</summary>
        static Mesh RoundBox(float w, float h, float d, float r)
        {
            // Each face is a (div+1)×(div+1) grid, so 625 vertices per face and 3750 in total,
            // plus 24×24×2 triangles per face.
            const int div = 24;
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tris = new List<int>();
            // the core box the surface is offset from by r
            var e = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);
            // six faces: outward axis plus the two grid axes
            Vector3[] ax = { Vector3.right, Vector3.left, Vector3.up, Vector3.down,
                             Vector3.forward, Vector3.back };
            foreach (var n in ax)
            {
                // u is n with its components rotated, so it is perpendicular to n, and v = n × u
                // completes the frame; for n = right, u = forward and v = down.
                var u = new Vector3(n.y, n.z, n.x);
                var v = Vector3.Cross(n, u);
                var i0 = verts.Count;
                for (var i = 0; i <= div; i++)
                {
                    for (var j = 0; j <= div; j++)
                    {
                        // the grid point → box-surface position → clamp onto the
                        // core box: faces, edges and corners all fall out of the
                        // same construction
                        var sp = n + u * ((float)i / div * 2f - 1f) + v * ((float)j / div * 2f - 1f);
                        var s = new Vector3(sp.x * (w * 0.5f), sp.y * (h * 0.5f), sp.z * (d * 0.5f));
                        var cl = new Vector3(Mathf.Clamp(s.x, -e.x, e.x),
                                             Mathf.Clamp(s.y, -e.y, e.y),
                                             Mathf.Clamp(s.z, -e.z, e.z));
                        var delta = s - cl;
                        // delta is zero only when s already lies on the core box, which happens
                        // when r is 0; falling back to the face axis then gives a plain sharp box.
                        var outward = delta.sqrMagnitude > 1e-8f ? delta.normalized : n;
                        verts.Add(cl + outward * r);
                        norms.Add(outward);
                    }
                }
                for (var i = 0; i < div; i++)
                {
                    for (var j = 0; j < div; j++)
                    {
                        // a is the grid vertex at row i and column j; adding div+1 steps to the
                        // next row, so each quad splits into two triangles over a, a+1, a+div+1
                        // and a+div+2.
                        var a = i0 + i * (div + 1) + j;
                        tris.Add(a);
                        tris.Add(a + div + 1);
                        tris.Add(a + 1);
                        tris.Add(a + 1);
                        tris.Add(a + div + 1);
                        tris.Add(a + div + 2);
                    }
                }
            }
            var m = new Mesh { name = "IsoGlassBox", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(verts);
            m.SetNormals(norms);
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>White radial falloff texture: alpha fades from the centre to the edge.</summary>
        static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoGlow",
            };
            var px = new Color[size * size];
            // c is the pixel centre; for size 64, c = 31.5. Distances are divided by c so that r
            // reaches 1 at the inscribed circle and is clamped there, leaving the corners fully
            // transparent.
            var c = (size - 1) * 0.5f;
            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    var r = Mathf.Clamp01(Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c);
                    // Worked value: pixel (31, 31) of a 64 texture has r ≈ 0.022 and alpha ≈ 0.95,
                    // while pixel (0, 31) has r clamped to 1 and alpha 0; the 2.2 power makes the
                    // fall-off steeper near the rim.
                    px[y * size + x] = new Color(1f, 1f, 1f, Mathf.Pow(1f - r, 2.2f));
                }
            }
            tex.SetPixels(px);
            // Passing makeNoLongerReadable false keeps the pixel data on the CPU, so the texture
            // can still be read or written after upload.
            tex.Apply(updateMipmaps: false, makeNoLongerReadable: false);
            return tex;
        }

        /// <summary>Tube with <paramref name="sides"/> faces swept along a closed ellipse
        /// in the XZ plane with radii rx and rz; normals point outward from the tube axis.</summary>
        static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            // There are seg+1 rings because the last ring at angle 2π repeats the first position,
            // so the ellipse closes without wrapping indices; for example, seg 48 with 10 sides
            // gives 490 vertices.
            var verts = new Vector3[(seg + 1) * sides];
            var norms = new Vector3[verts.Length];
            for (var i = 0; i <= seg; i++)
            {
                var a = (float)i / seg * Mathf.PI * 2f;
                var pos = new Vector3(rx * Mathf.Cos(a), 0f, rz * Mathf.Sin(a));
                // t is the derivative of pos with respect to a; at a = 0 it is (0, 0, rz), and up
                // × t then gives (1, 0, 0), pointing out of the ellipse at (rx, 0, 0).
                var t = new Vector3(-rx * Mathf.Sin(a), 0f, rz * Mathf.Cos(a));
                // Up × tangent lies in the XZ plane and points out of the ellipse, so each
                // cross-section circle spans up and this in-plane normal.
                var n0 = Vector3.Cross(Vector3.up, t.normalized);
                var n = n0.normalized;
                for (var j = 0; j < sides; j++)
                {
                    var aj = (float)j / sides * Mathf.PI * 2f;
                    // The cross-section angle starts at straight up for j = 0 and reaches the
                    // outward in-plane direction at a quarter turn; the unit dir doubles as the
                    // vertex normal.
                    var dir = Vector3.up * Mathf.Cos(aj) + n * Mathf.Sin(aj);
                    verts[i * sides + j] = pos + dir * thick;
                    norms[i * sides + j] = dir;
                }
            }

            var idx = new List<int>(seg * sides * 6);
            for (var i = 0; i < seg; i++)
            {
                for (var j = 0; j < sides; j++)
                {
                    var a = i * sides + j;
                    // The modulo wraps the last side back to side 0 around the cross-section,
                    // because each ring stores only sides vertices with no duplicate seam.
                    var b = i * sides + (j + 1) % sides;
                    var c = a + sides;
                    var d = b + sides;
                    idx.Add(a);
                    idx.Add(c);
                    idx.Add(b);
                    idx.Add(b);
                    idx.Add(c);
                    idx.Add(d);
                }
            }
            var m = new Mesh { name = "IsoRing", vertices = verts, normals = norms };
            m.SetTriangles(idx, 0);
            m.RecalculateBounds();
            return m;
        }

        // ---------- local light rig ----------
        /// <summary>Warm overhead spotlight aimed at the bench centre, casting soft shadows.</summary>
        void AddKeySpot()
        {
            var go = Node("Key Spot", _view);
            go.transform.localPosition = KeySpotPos;
            // The spot sits at KeySpotPos in _view's local space and faces the point (0, 0.8, 0).
            go.transform.localRotation = Quaternion.LookRotation(new Vector3(0, 0.8f, 0) - KeySpotPos, Vector3.up);
            var k = Get<Light>(go);
            k.type = LightType.Spot;
            k.spotAngle = 78f;
            k.innerSpotAngle = 46f;
            k.color = Hex("fff2df");
            k.shadows = LightShadows.Soft;
            k.shadowStrength = 0.72f;
            k.shadowBias = 0.04f;
            k.shadowNormalBias = 0.3f;
            k.renderMode = LightRenderMode.ForcePixel;
            // The light is kept in _keySpot; StepFxLights passes control to StepKeySpot before
            // updating the fx lights.
            _keySpot = k;
        }

        /// <summary>Makes every opaque mesh renderer under root cast and receive shadows.
        /// Transparent materials are left alone.</summary>
        static void Realize(Transform root)
        {
            if (!root) return;
            // The true argument includes inactive children, so objects that are hidden now also
            // get the shadow settings.
            foreach (var r in root.GetComponentsInChildren<MeshRenderer>(true)) CastShadow(r);
        }

        static void CastShadow(MeshRenderer r)
        {
            if (!r) return;
            var m = r.sharedMaterial;
            // Render queue 2500 is the upper end of Unity's opaque range; materials at or above
            // it, and renderers with no shared material, are left unchanged.
            if (!m || m.renderQueue >= 2500) return;
            r.shadowCastingMode = ShadowCastingMode.On;
            r.receiveShadows = true;
        }

        // ---------- primitives ----------
        /// <summary>Lays a tube cable through the points, caps both ends with steel plugs
        /// and returns 31 samples along its centre line.</summary>
        System.Collections.Generic.List<Vector3> Cable(Transform parent, Material mat, float radius,
            params Vector3[] pts)
        {
            // The tube uses 24 segments per control point and 10 sides; the mesh is passed through
            // Own.
            var mesh = Own(TubeAlong(pts, radius, radius, 24 * pts.Length, 10, false));
            // The part is created with shadow off, and CastShadow then switches shadows on only if
            // mat is opaque (queue below 2500).
            CastShadow(Solid(parent, "Cable", mesh, mat, Vector3.zero, Vector3.one,
                Quaternion.identity, shadow: false));
            var path = new System.Collections.Generic.List<Vector3>();
            // There are 31 samples at t = 0, 1/30, …, 1, so the first and last entries are the
            // spline's ends.
            for (var i = 0; i <= 30; i++) path.Add(Spline(pts, i / 30f, false));
            // Slightly bigger than the wire so the metal reads at the ends.
            var plug = Lit("plug_steel", Hex("ced4da"), 0.85f, 0.9f);
            // The first and last control points each get a plug; with a single point, both plugs
            // share one spot. The lambda returns the same plug material for both.
            foreach (var p in new[] { pts[0], pts[pts.Length - 1] })
                Ball(parent, "Cable End", radius * 1.5f, () => plug).transform.localPosition = p;
            return path;
        }

        /// <summary>Crocodile clip at <paramref name="top"/>: two toothed steel jaws, a spring
        /// and a red or black sleeve.</summary>
        void Clip(Transform parent, Vector3 top, bool red)
        {
            var steel = Lit("clip_steel", Hex("ced4da"), 0.85f, 0.9f);
            var sleeve = Lit(red ? "sleeve_red" : "sleeve_black", red ? Hex("c92a2a") : Hex("212529"),
                0.45f);
            var g = Node("Crocodile Clip", parent).transform;
            g.localPosition = top;
            // side takes only the values −1 and 1, mirroring the jaws across Z at ±0.13 and
            // tilting them ±8° about X so that they close toward each other.
            for (var side = -1; side <= 1; side += 2)
            {
                var jaw = Box(g, "Jaw", steel, new Vector3(0, -0.05f, side * 0.13f),
                    new Vector3(0.36f, 0.3f, 0.05f));
                jaw.transform.localRotation = Quaternion.Euler(side * 8f, 0, 0);
                // Four teeth per jaw sit at x = −0.12, −0.04, 0.04 and 0.12 along the jaw's lower
                // edge.
                for (var i = 0; i < 4; i++)
                    Box(g, "Tooth", steel, new Vector3(-0.12f + i * 0.08f, -0.2f, side * 0.1f),
                        new Vector3(0.03f, 0.05f, 0.03f));
            }
            // A 90° turn about X lays the cylinder's Y axis along Z, so the spring spans the gap
            // between the two jaws.
            Cyl(g, "Spring", Lit("spring_steel", Hex("868e96"), 0.7f, 0.9f),
                new Vector3(0, 0.12f, 0), new Vector3(0.08f, 0.32f, 0.08f), Quaternion.Euler(90, 0, 0));
            Cyl(g, "Sleeve", sleeve, new Vector3(0, 0.26f, 0), new Vector3(0.24f, 0.3f, 0.24f),
                Quaternion.identity);
        }

        /// <summary>Adds eight graduation marks to the vessel, labels every second one
        /// in mL, and adds the meniscus disc.</summary>
        /// <param name="scale">Size multiplier for the marks and labels.</param>
        void Graduate(Vessel v, float scale)
        {
            // This does nothing for a null vessel or one whose root object is gone.
            if (v == null || !v.g) return;
            var tick = Unlit("grad_mark", Hex("ffffff", 0.75f), false, null, true);
            // The marks and labels all sit at the same angle around the wall (0.42 rad), and the
            // marks are rotated by the same angle so that they stay tangent there.
            var rot = Quaternion.Euler(0, 0.42f * Mathf.Rad2Deg, 0);
            // The radius is 3.5 % larger than the vessel's, so the marks sit just outside the
            // glass rather than inside it.
            var rr = v.r * 1.035f;
            for (var i = 1; i <= 8; i++)
            {
                // Marks climb in steps of a tenth of the height from 0.08, so i = 8 lands at 0.08
                // + 0.8h; even marks are long and labelled with i × 50 (100, 200, 300, 400).
                var y = 0.08f + v.h * 0.1f * i;
                var longMark = i % 2 == 0;
                var lw = (longMark ? 0.32f : 0.18f) * scale;
                Solid(v.g, "Graduation", BoxMesh, tick, new Vector3(Mathf.Sin(-0.42f) * rr, y, -Mathf.Cos(-0.42f) * rr), new Vector3(lw, 0.016f, 0.006f), rot, shadow: false);
                if (longMark)
                    Tag3D(v.g, ElectroContent.Bn(i * 50), Hex("ffffff", 0.8f), 1.9f * scale,
                        new Vector3(Mathf.Sin(-0.42f) * rr + 0.32f * scale, y,
                            -Mathf.Cos(-0.42f) * rr - 0.02f));
            }
            // The unit label sits above the top mark, at 0.92 of the height.
            Tag3D(v.g, "mL", Hex("ffffff", 0.8f), 2f * scale,
                new Vector3(Mathf.Sin(-0.42f) * rr + 0.25f * scale, 0.08f + v.h * 0.92f,
                    -Mathf.Cos(-0.42f) * rr - 0.02f));
            // The meniscus is made only here, so SetLevel is re-applied with the current level now
            // that v.top exists.
            v.top = Solid(v.g, "Meniscus", CylMesh, Glass("liquid_surface", Hex("ffffff", 0.16f), 0.98f), Vector3.zero, Vector3.one, Quaternion.identity, shadow: false);
            SetLevel(v, v.level);
        }

        /// <summary>Now and then spawns an orange or yellow ember rising from the
        /// cell's liquid surface.</summary>
        void Embers(ECell c, float dt)
        {
            // The spawn chance per call is dt × 7; at 60 fps that is about 0.117 per frame, or
            // roughly seven embers a second, and any dt of 1/7 s or more spawns every call.
            if (c == null || dt <= 0 || Random.value > dt * 7f) return;
            // Embers start 0.05 above the liquid, at x in −1..1 and z in −0.5..0.5 in the cell's
            // local space.
            var p = new Vector3(Rnd(-1f, 1f), c.liqTop + 0.05f, Rnd(-0.5f, 0.5f));
            Spawn(VP(c.g, p), new Vector3(Rnd(-0.15f, 0.15f), Rnd(0.5f, 1.1f), 0),
                Random.value < 0.5f ? Hex("ff922b") : Hex("ffd43b"), 0.07f, 1.2f, 0.985f);
        }

        // ---------- dynamic local light rigs ----------
        /// <summary>Registers a point light whose power and colour are read every frame.</summary>
        void AddFxLight(Transform parent, Vector3 pos, float range,
            System.Func<float> power, System.Func<Color> color)
        {
            var go = Node("Fx Light", parent);
            go.transform.localPosition = pos;
            var l = Get<Light>(go);
            l.type = LightType.Point;
            l.shadows = LightShadows.None;
            l.renderMode = LightRenderMode.ForcePixel;
            // The light starts dark; its range, intensity and colour are set only by StepFxLights,
            // from the stored delegates.
            l.intensity = 0;
            _fxLights.Add(new FxLight { l = l, range = range, power = power, color = color });
        }

        /// <summary>Updates every registered fx light: range scaled by world, intensity
        /// from its power; destroyed lights are dropped from the list.</summary>
        void StepFxLights(float world)
        {
            StepKeySpot(world);
            // The loop runs backward so that RemoveAt does not skip the entry that slides into the
            // freed slot.
            for (var i = _fxLights.Count - 1; i >= 0; i--)
            {
                var f = _fxLights[i];
                if (!f.l)
                {
                    _fxLights.RemoveAt(i);
                    continue;
                }
                // lights stay dark outside play mode
                var p = Application.isPlaying ? Mathf.Max(0f, f.power()) : 0f;
                // Lights below a power of 0.01, or on inactive objects, are disabled and skip the
                // rest of the update, keeping their last range and colour.
                f.l.enabled = p > 0.01f && f.l.gameObject.activeInHierarchy;
                if (!f.l.enabled) continue;
                f.l.range = f.range * world;
                // Worked value: the burner's power of 1.76–2.2 times lightIntensity gives its
                // intensity, and its range is 6 × world.
                f.l.intensity = p * lightIntensity;
                // A null colour delegate keeps whatever colour the light already has.
                if (f.color != null) f.l.color = f.color();
            }
        }

        // ---------- contact shadows ----------
        /// <summary>Black, soft-edged unlit material for contact shadows.</summary>
        Material ShadowMat => Unlit("shadow_blob", new Color(0f, 0f, 0f, 0.6f), false, GlowTex, true);

        /// <summary>Flat soft shadow decal lying under an object.</summary>
        void ShadowBlob(Transform parent, Vector3 pos, float w, float d)
        {
            // The quad is turned 90° about X to lie flat, so its Y scale (d) becomes depth along
            // Z.
            Solid(parent, "Contact Shadow", QuadMesh, ShadowMat, pos, new Vector3(w, d, 1), Quaternion.Euler(90, 0, 0), shadow: false);
        }

        // ---------- rocks ----------
        /// <summary>A lumpy copy of the atom mesh: each vertex pushed along its radius by
        /// two octaves of Perlin noise. Cached per seed and amount.</summary>
        Mesh RockMesh(int seed, float amount)
        {
            // Worked key: seed 3 with amount 0.25 gives 325; keys stay distinct only while amount
            // × 100 rounds below 100 and seeds are non-negative.
            int key = seed * 100 + Mathf.RoundToInt(amount * 100f);
            // The truthiness check rebuilds a cached mesh that has since been destroyed.
            if (_rocks.TryGetValue(key, out var cached) && cached) return cached;
            var src = AtomMesh;
            var verts = src.vertices; // always a full copy — the source stays intact
            var off = new Vector3(seed * 3.17f, seed * 1.91f, seed * 2.53f);
            for (var i = 0; i < verts.Length; i++)
            {
                // Noise is sampled on the unit direction, so the bump pattern depends only on
                // direction and the seed offset, not on the source mesh's size.
                var p = verts[i].normalized;
                var n = Mathf.PerlinNoise(p.x * 2.1f + off.x, p.y * 2.1f + off.y) * 0.6f
                      + Mathf.PerlinNoise(p.z * 3.7f + off.z, p.x * 3.7f + off.y) * 0.4f;
                // With the weights 0.6 and 0.4, n stays near 0..1, and 0.5 leaves a vertex
                // unchanged; for example, n = 1 with amount 0.2 pushes it out by 20 %.
                verts[i] *= 1f + (n - 0.5f) * 2f * amount;
            }
            var m = Own(new Mesh { name = "Rock" + seed });
            m.vertices = verts;
            // The triangles and UVs are reused unchanged, so only the positions and the
            // recalculated normals differ from AtomMesh.
            m.triangles = src.triangles;
            m.uv = src.uv;
            m.RecalculateNormals();
            m.RecalculateBounds();
            _rocks[key] = m;
            return m;
        }

        void SetMesh(Renderer r, Mesh m)
        {
            if (!r) return;
            // Renderers without a MeshFilter are silently skipped.
            var mf = r.GetComponent<MeshFilter>();
            if (mf) mf.sharedMesh = m;
        }

        // ---------- rebuilds ----------
        void ClearRealRefs()
        {
            _fxLights.Clear();
            // Emptying the rock cache makes the next RockMesh call build a new mesh for every key.
            _rocks.Clear();
            _keySpot = null;
        }

        void ClearSaRefs()
        {
            // Both stages' pooled drops, meters and UI references are dropped together, so this
            // must run before BuildSaStage refills them.
            _moDrops.Clear();
            _moMeters.Clear();
            _moQ = _brQ = null;
            _saAsk = null;
            _saModes = _saSpeed = null;
            _moSw = _moRev = _moLitBtn = _brSw = _brPhBtn = _brHgBtn = null;
            _moC = _brC = null;
            _moFlame = null;
        }

        /// <summary>Builds the molten-salt and brine stages: benches, burner, tripod,
        /// cells, sodium drops, litmus strip and the pink glows.</summary>
        void BuildSaStage()
        {
            // ---------- A · MOLTEN NaCl ----------
            _moRoot = Node("Molten Model", _view).transform;
            _moRoot.localPosition = MoOff;
            var ma = _moRoot;
            // The bench top is at −1.21 (centre −1.32, half of 0.22), which is where the burner
            // base's bottom and the tripod feet at −1.2 rest.
            Box(ma, "Bench", Bench, new Vector3(0, -1.32f, 0), new Vector3(6.4f, 0.22f, 3.2f));
            ShadowBlob(ma, new Vector3(0, -1.2f, 0), 2.6f, 2.2f);
            Cyl(ma, "Burner", Lit("burner_steel", Hex("495057"), 0.7f, 0.85f), new Vector3(0, -0.76f, 0), new Vector3(0.5f, 0.9f, 0.5f), Quaternion.identity);
            Cyl(ma, "Burner Base", Lit("burner_steel", Hex("495057"), 0.7f, 0.85f),
                new Vector3(0, -1.17f, 0), new Vector3(0.95f, 0.08f, 0.95f), Quaternion.identity);
            _moFlame = MakeFlame(ma, "Flame", new Vector3(0, -0.28f, 0), 1.5f);
            _moFlame.target = 1;
            // The flame light's power flickers between 2.2 × 0.8 = 1.76 and 2.2 at 19 rad/s of
            // _clock.
            AddFxLight(ma, new Vector3(0, 0.2f, -0.6f), 6f,
                () => 2.2f * (0.9f + 0.1f * Mathf.Sin(_clock * 19f)),
                () => Hex("ffa94d"));
            var ring = Ring(ma, "Tripod Ring", 1.3f, 0.045f, Hex("868e96"));
            ring.transform.localPosition = new Vector3(0, 0.02f, 0);
            ring.transform.localRotation = Quaternion.Euler(90, 0, 0);
            for (var i = 0; i < 3; i++)
            {
                // 2.094 is close to 2π/3, which puts the three legs about 120° apart; each runs
                // from the ring radius of 1.3 out to 1.65 at the bench top.
                var ang = i * 2.094f + 0.5f;
                var a = new Vector3(Mathf.Cos(ang) * 1.3f, 0.02f, Mathf.Sin(ang) * 1.3f);
                var b = new Vector3(Mathf.Cos(ang) * 1.65f, -1.2f, Mathf.Sin(ang) * 1.65f);
                Rods(ma, "Tripod Leg", Steel, 0.07f, new[] { a, b });
            }
            _moC = MakeCell(ma, "Molten Cell", crucible: true, low: false, R: 1.5f,
                liqH: 0f, ex: 0.78f, Color.white, Graphite);
            // The callback MoDis is stored in dis, so this cell's electrode discharges route
            // through it.
            _moC.pull = 1.3f;
            _moC.dis = MoDis;
            // Thirty sodium drops are pooled inactive here; MoDis reuses them in turn rather than
            // creating new objects.
            for (var i = 0; i < 30; i++)
            {
                var d = Ball(_moC.g, "Sodium Drop", 0.08f,
                    () => Lit("sodium_metal", Hex("f1f3f5"), 0.88f, 0.9f, Hex("495057") * 0.3f));
                var mf = d.GetComponent<MeshFilter>();
                if (mf) mf.sharedMesh = AtomMesh;
                d.gameObject.SetActive(false);
                _moDrops.Add(new NaDrop { r = d });
            }
            // The litmus strip and its label are created at the origin and placed elsewhere.
            _moLit = Box(_moC.g, "Litmus",
                Lit("litmus_paper", Color.white, 0.1f), Vector3.zero, new Vector3(0.14f, 0.7f, 0.03f));
            _moLitLab = Tag3D(_moC.g, "ভেজা লিটমাস", Hex("a5d8ff"), 3.4f,
                Vector3.zero);

            // ---------- B · AQUEOUS NaCl ----------
            _brRoot = Node("Brine Model", _view).transform;
            _brRoot.localPosition = BrOff;
            Box(_brRoot, "Bench", Bench, new Vector3(0, -0.12f, 0), new Vector3(6.4f, 0.22f, 3.2f));
            _brC = MakeCell(_brRoot, "Brine Cell", crucible: false, low: false, R: 1.6f,
                liqH: 2f, ex: 0.85f, Hex("d0ebff", 0.25f), Platinum);
            // BrDis becomes this cell's discharge callback in the same way.
            _brC.pull = 1.8f;
            _brC.dis = BrDis;
            _brPink = Glow(_brC.g, Hex("f783ac"), 2.6f, "Pink");
            _brPink2 = Glow(_brC.g, Hex("f06595"), 1.6f, "Pink 2");
        }

        // ---------- discharges ----------
        /// <summary>Molten cell discharge: Cl⁻ at the anode (every second one releases a
        /// Cl₂ bubble), Na⁺ at the cathode (a sodium drop appears). The balance counter
        /// keeps the two electrodes in step.</summary>
        bool MoDis(int side, EIon m)
        {
            var c = _moC;
            var at = m.t.localPosition;
            // The anode accepts Cl only while _moBal is below 2, and the cathode accepts Na only
            // while it is above −2. For example, three Cl arrivals in a row from 0 step the
            // balance to 1 and then 2, and the third is refused (false) until a Na discharge
            // brings it back to 1.
            if (side == 0 && m.k == "Cl" && _moBal < 2)
            {
                _moBal++;
                CellEvent(c, 0, at, "Cl<sup>−</sup> → Cl + e<sup>−</sup>");
                Recycle(c, m);
                _moNe++;
                _moClP++;
                Burst(VP(c.g, at), Hex("ffe066"), 4, 0.5f, 0.08f, 0.3f);
                // _moClP counts discharged Cl atoms in pairs, so every second one emits a bubble;
                // _moCl2 increases only when the bubble's callback fires.
                if (_moClP >= 2)
                {
                    _moClP = 0;
                    Bubble(c, 0, Hex("c0eb75"), 0.12f, p =>
                    {
                        _moCl2++;
                        // a green cloud rises from the surface
                        for (var i = 0; i < 3; i++)
                            PuffAt(VP(c.g, p), new Vector3(Rnd(-0.2f, 0.2f), Rnd(0.5f, 0.9f), Rnd(-0.2f, 0.2f)),
                                Hex("c0eb75", 0.45f), 0.22f, 1.8f, 0.99f, 1.8f);
                    });
                }
                return true;
            }
            if (side == 1 && m.k == "Na" && _moBal > -2)
            {
                _moBal--;
                CellEvent(c, 1, at, "Na<sup>+</sup> + e<sup>−</sup> → Na");
                Recycle(c, m);
                _moNe++;
                _moNa++;
                Burst(VP(c.g, at), Hex("ffe066"), 4, 0.5f, 0.08f, 0.3f);
                // the metal forms at the cathode as a drop that then drifts off
                if (_moDrops.Count > 0)
                {
                    var d = _moDrops[_moDropNext];
                    // Drops are reused in turn; with 30 pooled, the 31st sodium atom moves drop 0
                    // again, so at most 30 are visible.
                    _moDropNext = (_moDropNext + 1) % _moDrops.Count;
                    d.on = true;
                    // The drop's target x moves from c.CX toward zero by 0.25–0.75; for example,
                    // CX = 0.9 gives tx in 0.15..0.65.
                    d.tx = c.CX + (c.CX > 0 ? -1f : 1f) * Rnd(0.25f, 0.75f);
                    d.tz = Rnd(-0.4f, 0.4f);
                    d.r.transform.localPosition = at;
                    d.r.gameObject.SetActive(true);
                }
                return true;
            }
            // Returning false leaves the ion untouched, which happens for wrong ions, wrong sides,
            // or when the balance limit is reached.
            return false;
        }

        bool BrDis(int side, EIon m)
        {
            var c = _brC;
            var at = m.t.localPosition;
            if (side == 0)
            {
                // Cl⁻ is taken with probability _brPCl, otherwise OH⁻
                if (m.k == "Cl" && _brBal < 2 && Random.value < _brPCl)
                {
                    _brBal++;
                    CellEvent(c, 0, at, "Cl<sup>−</sup> → Cl + e<sup>−</sup>");
                    Recycle(c, m);
                    // every second discharged Cl⁻ releases a Cl₂ bubble
                    _brClP++;
                    if (_brClP >= 2)
                    {
                        _brClP = 0;
                        Bubble(c, 0, Hex("c0eb75"), 0.1f, p =>
                        {
                            _brCl2++;
                            PuffAt(VP(c.g, p), new Vector3(Rnd(-0.1f, 0.1f), Rnd(0.4f, 0.7f), 0),
                                Hex("c0eb75", 0.35f), 0.16f, 1.4f, 0.99f, 1.6f);
                        });
                    }
                    Burst(VP(c.g, at), Hex("ffe066"), 3, 0.4f, 0.07f, 0.25f);
                    return true;
                }
                if (m.k == "OH" && _brBal < 2 && Random.value < 1f - _brPCl)
                {
                    _brBal++;
                    CellEvent(c, 0, at, "4OH<sup>−</sup> → O<sub>2</sub> + 2H<sub>2</sub>O + 4e<sup>−</sup>");
                    Recycle(c, m);
                    _brOhP++;
                    // Four OH discharges make one O₂ bubble, matching the four electrons in the
                    // shown equation.
                    if (_brOhP >= 4)
                    {
                        _brOhP = 0;
                        Bubble(c, 0, Hex("e7f5ff"), 0.09f, p => { _brO2++; });
                    }
                    Burst(VP(c.g, at), Hex("ffe066"), 3, 0.4f, 0.07f, 0.25f);
                    return true;
                }
                return false;
            }
            // side 1
            if (_brHg)
            {
                // In the _brHg mode, the cathode takes Na instead of H; the atoms only increase
                // _brNaAm, with no bubble and no added OH.
                if (m.k != "Na" || _brBal <= -2) return false;
                _brBal--;
                CellEvent(c, 1, at, "Na<sup>+</sup> + e<sup>−</sup> → Na");
                Recycle(c, m);
                _brNaAm++;
                Burst(VP(c.g, at), Hex("dee2e6"), 5, 0.5f, 0.08f, 0.35f);
                return true;
            }
            if (m.k != "H" || _brBal <= -2) return false;
            _brBal--;
            CellEvent(c, 1, at, "H<sup>+</sup> + e<sup>−</sup> → H");
            Recycle(c, m);
            _brHP++;
            // As at the anode, every second H produces one H₂ bubble, and _brH2 increases when it
            // is released.
            if (_brHP >= 2)
            {
                _brHP = 0;
                Bubble(c, 1, Hex("f8f9fa"), 0.09f, p => { _brH2++; });
            }
            _brNaoh++;
            // Each H discharge increases _brNaoh and adds an OH near the cathode (0.4 from CX
            // toward zero), but only while fewer than 9 OH are present.
            if (CountIons(c, "OH") < 9)
                AddIon(c, "OH", new Vector3(c.CX + (c.CX > 0 ? -0.4f : 0.4f), Rnd(0.4f, 1.6f), Rnd(-0.4f, 0.4f)));
            Burst(VP(c.g, at), Hex("ffe066"), 3, 0.4f, 0.07f, 0.25f);
            return true;
        }

        // ---------- per-model presets ----------
        /// <summary>Resets the melt: six Na⁺ and six Cl⁻, sodium drops hidden,
        /// counters zeroed.</summary>
        void MoFill()
        {
            ClearCell(_moC);
            for (var i = 0; i < 6; i++)
            {
                // Six of each ion keep the melt neutral at the start.
                AddIon(_moC, "Na");
                AddIon(_moC, "Cl");
            }
            foreach (var d in _moDrops)
            {
                d.on = false;
                if (d.r) d.r.gameObject.SetActive(false);
            }
            // The drop pool and all counters are reset, so the anode and cathode start level at a
            // balance of 0.
            _moCl2 = _moNa = _moNe = _moClP = _moBal = 0;
            _moNaR = _moClR = 0;
        }

        /// <summary>Sets the brine cell's Na⁺ and Cl⁻ counts from the concentration
        /// value (2..9 ions per species).</summary>
        void BrCounts()
        {
            // The target per species is round(2 + 7 × _brCv / 100): 0 gives 2, 50 gives 6 (round
            // half to even of 5.5) and 100 gives 9.
            var targ = Mathf.RoundToInt(2f + 7f * _brCv / 100f);
            foreach (var kind in new[] { "Na", "Cl" })
            {
                var have = new List<EIon>();
                foreach (var m in _brC.list) if (m.k == kind) have.Add(m);
                while (have.Count > targ)
                {
                    // The newest ions in list order are removed first, one at a time, until the
                    // count matches the target.
                    RemoveIon(_brC, have[have.Count - 1]);
                    have.RemoveAt(have.Count - 1);
                }
                while (have.Count < targ) have.Add(AddIon(_brC, kind));
            }
        }

        /// <summary>Fresh brine cell: salt ions, four H⁺, two OH⁻, four water
        /// molecules, counters zeroed.</summary>
        void BrFill()
        {
            ClearCell(_brC);
            // Because the cell was just cleared, BrCounts only adds ions here, giving equal Na and
            // Cl counts.
            BrCounts();
            for (var i = 0; i < 4; i++) AddIon(_brC, "H");
            for (var i = 0; i < 2; i++) AddIon(_brC, "OH");
            for (var i = 0; i < 4; i++) AddWater(_brC);
            _brH2 = _brCl2 = _brO2 = _brNaAm = _brNaoh = _brHP = _brClP = _brOhP = _brBal = 0;
        }
    }
}
