/*
 * Builds the lab scene's look in code: procedural meshes, a radial glow texture, spot, key and
 * effect lights, shadow settings, lit materials and a reflection probe. Static builders return new
 * Mesh objects from vertex math alone. Instance helpers attach lights under _view and keep them in
 * fields, so the Step methods can retune range and intensity each call from a world scale. Effect
 * lights live in _fxLights and rock meshes in _rocks; ClearRealRefs empties both and drops the
 * light fields. BuildRoom measures the renderers already under _view, so it belongs after the
 * scene geometry exists.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    public partial class MeasureLab : MonoBehaviour
    {
        /// <summary>
        /// Makes a UV sphere of radius 0.5 with lat rings and lon segments. Each row holds lon+1
        /// vertices, so the seam column is duplicated and u can reach exactly 1. With inside set,
        /// normals and winding are flipped so the faces are seen from within.
        /// </summary>
        static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            var v = new Vector3[(lat + 1) * (lon + 1)];
            var n = new Vector3[v.Length];
            var uv = new Vector2[v.Length];
            for (int j = 0; j <= lat; j++)
            {
                // theta runs from 0 at the top pole (y = cos 0 = 1) to PI at the bottom pole.
                float t = (float)j / lat, theta = t * Mathf.PI;
                for (int i = 0; i <= lon; i++)
                {
                    float u = (float)i / lon, phi = u * Mathf.PI * 2f;
                    Vector3 d = new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi));
                    // Row-major index: with lon = 96 each row holds 97 vertices, so vertex (j=2,
                    // i=5) is 2*97+5 = 199.
                    int index = j * (lon + 1) + i;
                    v[index] = d * 0.5f;
                    n[index] = inside ? -d : d;
                    // v is flipped so the top pole lands on v = 1.
                    uv[index] = new Vector2(u, 1f - t);
                }
            }
            var tr = new List<int>(lat * lon * 6);
            for (int j = 0; j < lat; j++)
                for (int i = 0; i < lon; i++)
                {
                    // b is the same column one row further down; each a, a+1, b, b+1 cell becomes
                    // two triangles.
                    int a = j * (lon + 1) + i, b = a + lon + 1;
                    // The inside branch lists the same corners in reverse order, which turns the
                    // front faces inward.
                    if (inside) { tr.Add(a); tr.Add(b); tr.Add(a + 1); tr.Add(b); tr.Add(b + 1); tr.Add(a + 1); }
                    else { tr.Add(a); tr.Add(a + 1); tr.Add(b); tr.Add(b); tr.Add(a + 1); tr.Add(b + 1); }
                }
            var mesh = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = v, normals = n, uv = uv };
            mesh.SetTriangles(tr, 0);
            // Tangents are derived from the normals and UVs assigned above, so those must be set
            // first.
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Tints a 96x64 inward sphere by height, blending bottom into a brightened middle and then
        /// into top.
        /// </summary>
        static Mesh GradientDome(Color top, Color bottom)
        {
            var mesh = BuildSphere(96, 64, true);
            var v = mesh.vertices;
            var cols = new Color[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                // Vertex y spans -0.5..0.5, so k goes from 0.075 at the bottom pole through 0.5 at
                // the equator to 0.925 at the top.
                float k = Mathf.Clamp01(v[i].y * 0.85f + 0.5f);
                // Reshapes k with a fifth-degree polynomial whose constant term comes from
                // ActionGap.
                k = k * k * k * (k * (k * 6f - 15f) + ActionGap);
                // The middle colour sits 55% of the way toward top and is scaled by 1.08, which
                // also scales alpha.
                Color mid = Color.Lerp(bottom, top, 0.55f) * 1.08f;
                // Each half of k is stretched to 0..1: k = 0.25 gives Lerp(bottom, mid, 0.5), and
                // k = 0.75 gives Lerp(mid, top, 0.5).
                cols[i] = k < 0.5f ? Color.Lerp(bottom, mid, k * 2f) : Color.Lerp(mid, top, (k - 0.5f) * 2f);
                // Alpha is reset because the 1.08 scale on mid can push it above 1.
                cols[i].a = 1f;
            }
            mesh.colors = cols;
            mesh.name = "IsoGradientDome";
            return mesh;
        }

        /// <summary>
        /// Unit quad in the XY plane centred on the origin; the 0,1,2 and 0,2,3 winding is
        /// clockwise when seen from negative z.
        /// </summary>
        static Mesh BuildQuad()
        {
            var m = new Mesh { name = "IsoQuad" };
            m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Cone with base radius 0.5 on y = 0 and apex at y = 1, in 24 wedges. Each wedge adds
        /// three side and three base vertices of its own, 144 in total. Because none are shared,
        /// RecalculateNormals gives flat, faceted shading.
        /// </summary>
        static Mesh BuildCone()
        {
            var v = new List<Vector3>();
            var tr = new List<int>();
            const int seg = 24;
            for (int i = 0; i < seg; i++)
            {
                float a0 = i / (float)seg * Mathf.PI * 2f, a1 = (i + 1) / (float)seg * Mathf.PI * 2f;
                Vector3 p0 = new Vector3(Mathf.Cos(a0) * 0.5f, 0f, Mathf.Sin(a0) * 0.5f);
                Vector3 p1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0f, Mathf.Sin(a1) * 0.5f);
                Vector3 apex = new Vector3(0f, 1f, 0f); // หน่วย 1 = สูง h
                int i0 = v.Count;
                v.Add(p0); v.Add(apex); v.Add(p1); tr.Add(i0); tr.Add(i0 + 1); tr.Add(i0 + 2);
                int i1 = v.Count;
                // The base triangle fans to the origin in the order p0, p1, centre, which faces
                // the opposite way from the side triangle p0, apex, p1.
                v.Add(p0); v.Add(p1); v.Add(Vector3.zero); tr.Add(i1); tr.Add(i1 + 1); tr.Add(i1 + 2);
            }
            var m = new Mesh { name = "IsoCone" };
            m.SetVertices(v);
            m.SetTriangles(tr, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        // แท่นแก้วขอบมน
        static Mesh RoundBox(float w, float h, float d, float r)
        {
            // Each of the six cube faces becomes a 25x25 vertex grid, 3750 vertices in all. Every
            // grid point is scaled to w, h, d, clamped to an inner box shrunk by r on each side,
            // then pushed out by r along the direction from the clamped point. Flat areas stay
            // flat, and edges and corners become quarter-round.
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tris = new List<int>();
            // Half extents of the inner core; for example w = 2 and r = 0.2 gives 0.8 on x.
            Vector3 half = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);
            Vector3[] faces = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            const int n = 24;
            foreach (var axis in faces)
            {
                // Rotating the components of a unit axis gives a perpendicular: right (1,0,0)
                // yields u = (0,0,1), and the cross product supplies the third direction.
                Vector3 u = new Vector3(axis.y, axis.z, axis.x);
                Vector3 v2 = Vector3.Cross(axis, u);
                int baseIndex = verts.Count;
                for (int j = 0; j <= n; j++)
                    for (int i = 0; i <= n; i++)
                    {
                        // p sweeps the cube face at axis from -1 to 1 along both tangent
                        // directions.
                        Vector3 p = axis + u * ((float)j / n * 2f - 1f) + v2 * ((float)i / n * 2f - 1f);
                        Vector3 q = new Vector3(p.x * (w * 0.5f), p.y * (h * 0.5f), p.z * (d * 0.5f));
                        Vector3 clamped = new Vector3(Mathf.Clamp(q.x, -half.x, half.x), Mathf.Clamp(q.y, -half.y, half.y), Mathf.Clamp(q.z, -half.z, half.z));
                        Vector3 along = q - clamped;
                        // Points inside the flat region are not moved by the clamp, so along is
                        // near zero and the face axis serves as the normal.
                        Vector3 normal = along.sqrMagnitude > 1e-8f ? along.normalized : axis;
                        verts.Add(clamped + normal * r);
                        norms.Add(normal);
                    }
                for (int j = 0; j < n; j++)
                    for (int i = 0; i < n; i++)
                    {
                        int a = baseIndex + j * (n + 1) + i;
                        tris.Add(a); tris.Add(a + n + 1); tris.Add(a + 1);
                        tris.Add(a + 1); tris.Add(a + n + 1); tris.Add(a + n + 2);
                    }
            }
            // 32-bit indices are requested, so the index buffer isn't limited to 65535 vertices.
            var mesh = new Mesh { name = "IsoGlassBox", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            mesh.SetVertices(verts);
            mesh.SetNormals(norms);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Square white texture whose alpha falls off radially from the centre. dist is 1 at the
        /// edge midpoints and clamps to 1 toward the corners, where alpha is 0. For example dist
        /// 0.5 gives alpha 0.5^2.2, about 0.22.
        /// </summary>
        static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoGlow"
            };
            var px = new Color[size * size];
            float c = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float dist = Mathf.Clamp01(Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c);
                    float alpha = Mathf.Pow(1f - dist, 2.2f);
                    px[y * size + x] = new Color(1f, 1f, 1f, alpha);
                }
            tex.SetPixels(px);
            // No mipmaps are built (the texture was created without a mip chain), and the pixels
            // stay readable.
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Ring tube around an ellipse with radii rx and rz in the XZ plane, with a round
        /// cross-section of radius thick made of sides vertices. seg+1 rings are generated, so the
        /// last ring repeats the first position and the seam needs no index wrap. No UVs are set.
        /// </summary>
        static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            var v = new Vector3[(seg + 1) * sides];
            var n = new Vector3[v.Length];
            for (int i = 0; i <= seg; i++)
            {
                float ang = (float)i / seg * Mathf.PI * 2f;
                Vector3 center = new Vector3(rx * Mathf.Cos(ang), 0f, rz * Mathf.Sin(ang));
                // Tangent is the derivative of center with respect to ang.
                Vector3 tangent = new Vector3(-rx * Mathf.Sin(ang), 0f, rz * Mathf.Cos(ang));
                // up crossed with the tangent points away from the ellipse centre: at ang 0 the
                // tangent is +z and outward is +x.
                Vector3 outward = Vector3.Cross(Vector3.up, tangent.normalized).normalized;
                for (int k = 0; k < sides; k++)
                {
                    float around = (float)k / sides * Mathf.PI * 2f;
                    // k = 0 points straight up; the cross-section circle lies in the plane of up
                    // and outward.
                    Vector3 dir = Vector3.up * Mathf.Cos(around) + outward * Mathf.Sin(around);
                    v[i * sides + k] = center + dir * thick;
                    n[i * sides + k] = dir;
                }
            }
            var tr = new List<int>(seg * sides * 6);
            for (int i = 0; i < seg; i++)
                for (int k = 0; k < sides; k++)
                {
                    // (k+1) % sides closes each cross-section; c and d are the matching vertices
                    // on the next ring.
                    int a = i * sides + k, b = i * sides + (k + 1) % sides, c = a + sides, d = b + sides;
                    tr.Add(a); tr.Add(c); tr.Add(b);
                    tr.Add(b); tr.Add(c); tr.Add(d);
                }
            var mesh = new Mesh { name = "IsoRing", vertices = v, normals = n };
            mesh.SetTriangles(tr, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Three shadowless spots; the table light aims at (0,-2,0.5), and the other two use
        /// SoftSpot's default aim point.
        /// </summary>
        void AddSoftLights()
        {
            _topSoft = SoftSpot("Soft Top Light", TopSoftPos, 110f);
            _backRim = SoftSpot("Back Rim Light", BackRimPos, 90f);
            _tableLight = SoftSpot("Table Light", TableLightPos, 100f, new Vector3(0f, -2f, 0.5f));
        }

        /// <summary>
        /// Places a spot at pos in _view's local space and turns it toward aim, or (0,0.8,0) when
        /// aim is null. The inner cone is half the outer angle.
        /// </summary>
        Light SoftSpot(string objName, Vector3 pos, float angle, Vector3? aim = null)
        {
            var go = Node(objName, _view, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = Quaternion.LookRotation((aim ?? new Vector3(0f, 0.8f, 0f)) - pos, Vector3.up);
            var l = Get<Light>(go);
            l.type = LightType.Spot;
            l.spotAngle = angle;
            l.innerSpotAngle = angle * 0.5f;
            l.shadows = LightShadows.None;
            l.renderMode = LightRenderMode.ForcePixel;
            return l;
        }

        /// <summary>
        /// Range and intensity grow with the light's distance from _view's origin times world. The
        /// dist*dist factor offsets inverse-square falloff: pos magnitude 5 with world 2 gives dist
        /// 10, range 24 and intensity strength*lightIntensity*100. A missing or destroyed light is
        /// ignored, and strength 0 or below turns the light off.
        /// </summary>
        void StepSoftLight(Light l, Vector3 pos, bool on, float strength, Color c, float world)
        {
            if (!l) return;
            l.enabled = on && strength > 0f;
            float dist = pos.magnitude * world;
            l.range = dist * 2.4f;
            l.color = c;
            l.intensity = strength * lightIntensity * dist * dist;
        }

        /// <summary>
        /// Sets the background, ambient palette and soft-light toggles in one call; other code
        /// reads these fields.
        /// </summary>
        void PremiumLook()
        {
            backgroundTop = new Color(0.055f, 0.094f, 0.176f, 1f);
            backgroundBottom = new Color(0.024f, 0.043f, 0.086f, 1f);
            ambientSky = new Color(0.6f, 0.63f, 0.68f, 1f);
            ambientEquator = new Color(0.37f, 0.38f, 0.4f, 1f);
            ambientGround = new Color(0.17f, 0.15f, 0.14f, 1f);
            softTopLight = true;
            backRimLight = true;
        }

        /// <summary>
        /// The one shadow-casting spot, aimed at (0,0.8,0) and kept in _keySpot for StepKeySpot.
        /// </summary>
        void AddKeySpot()
        {
            var go = Node("Key Spot", _view, false);
            go.transform.localPosition = KeySpotPos;
            go.transform.localRotation = Quaternion.LookRotation(new Vector3(0f, 0.8f, 0f) - KeySpotPos, Vector3.up);
            var l = Get<Light>(go);
            l.type = LightType.Spot;
            l.spotAngle = 96f;
            l.innerSpotAngle = 60f;
            l.color = Hex("fff2df", 1f);
            l.shadows = LightShadows.Soft;
            l.shadowStrength = 0.8f;
            l.shadowBias = 0.04f;
            l.shadowNormalBias = 0.3f;
            l.renderMode = LightRenderMode.ForcePixel;
            _keySpot = l;
        }

        /// <summary>
        /// Includes inactive children, so renderers hidden at this point also get shadow settings.
        /// </summary>
        static void Realize(Transform root)
        {
            if (!root) return;
            foreach (var r in root.GetComponentsInChildren<MeshRenderer>(true))
                CastShadow(r);
        }

        static void CastShadow(MeshRenderer r)
        {
            if (!r) return;
            var mat = r.sharedMaterial;
            // Materials at render queue 2500 or above, past Unity's opaque geometry range, keep
            // their shadow settings, so transparent layers are not turned into shadow casters.
            if (!mat || mat.renderQueue >= 2500) return;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            r.receiveShadows = true;
        }

        /// <summary>
        /// Builds a tube along pts with 24 segments per control point and steel balls at both ends.
        /// It returns 31 points sampled from Spline at evenly spaced parameters 0 to 1. pts must
        /// hold at least one point, because the ends are read from pts[0] and the last element.
        /// </summary>
        List<Vector3> Cable(Transform parent, Material mat, float radius, params Vector3[] pts)
        {
            var mesh = this.Own<Mesh>(TubeAlong(pts, radius, radius, 24 * pts.Length, 10, false));
            CastShadow(Solid(parent, "Cable", mesh, mat, Vector3.zero, Vector3.one, Quaternion.identity, false));
            var path = new List<Vector3>();
            for (int i = 0; i <= 30; i++)
                path.Add(Spline(pts, i / 30f, false));
            var plug = Lit("plug_steel", Hex("ced4da", 1f), 0.85f, 0.9f, Color.black);
            foreach (var end in new[] { pts[0], pts[pts.Length - 1] })
                this.Ball(parent, "Cable End", radius * 1.5f, () => plug, false).transform.localPosition = end;
            return path;
        }

        /// <summary>
        /// Two mirrored jaws at z = ±0.13, tilted ±8 degrees, each with four teeth, plus a spring
        /// and a sleeve coloured by red.
        /// </summary>
        void Clip(Transform parent, Vector3 top, bool red)
        {
            var steel = Lit("clip_steel", Hex("ced4da", 1f), 0.85f, 0.9f, Color.black);
            var sleeve = Lit(red ? "sleeve_red" : "sleeve_black", red ? Hex("c92a2a", 1f) : Hex("212529", 1f), 0.45f, 0f, Color.black);
            var clip = Node("Crocodile Clip", parent, false).transform;
            clip.localPosition = top;
            for (int side = -1; side <= 1; side += 2)
            {
                Box(clip, "Jaw", steel, new Vector3(0f, -0.05f, side * 0.13f), new Vector3(0.36f, 0.3f, 0.05f)).transform.localRotation = Quaternion.Euler(side * 8f, 0f, 0f);
                for (int t = 0; t < 4; t++)
                    Box(clip, "Tooth", steel, new Vector3(-0.12f + t * 0.08f, -0.2f, side * 0.1f), new Vector3(0.03f, 0.05f, 0.03f));
            }
            Cyl(clip, "Spring", Lit("spring_steel", Hex("868e96", 1f), 0.7f, 0.9f, Color.black), new Vector3(0f, 0.12f, 0f), new Vector3(0.08f, 0.32f, 0.08f), Quaternion.Euler(90f, 0f, 0f));
            Cyl(clip, "Sleeve", sleeve, new Vector3(0f, 0.26f, 0f), new Vector3(0.24f, 0.3f, 0.24f), Quaternion.identity);
        }

        /// <summary>
        /// Adds eight marks on v.g at y = 0.08 + v.h*0.1*i, placed at angle -0.42 radians and
        /// radius v.r*1.035. Even i are major: longer and labelled i*50, giving 100, 200, 300 and
        /// 400. Returns early when v is null or v.g is unset.
        /// </summary>
        void Graduate(Vessel v, float scale)
        {
            if (v == null || !v.g) return;
            var mark = Unlit("grad_mark", Hex("ffffff", 0.75f), false, null, true);
            var rot = Quaternion.Euler(0f, 24.064226f, 0f);
            float rr = v.r * 1.035f;
            for (int i = 1; i <= 8; i++)
            {
                float y = 0.08f + v.h * 0.1f * i;
                bool major = i % 2 == 0;
                float len = (major ? 0.32f : 0.18f) * scale;
                Solid(v.g, "Graduation", BoxMesh, mark, new Vector3(Mathf.Sin(-0.42f) * rr, y, -Mathf.Cos(-0.42f) * rr), new Vector3(len, 0.016f, 0.006f), rot, false);
                if (major)
                    Tag3D(v.g, MeasureContent.Bn(i * 50), Hex("ffffff", 0.8f), 1.9f * scale, new Vector3(Mathf.Sin(-0.42f) * rr + 0.32f * scale, y, -Mathf.Cos(-0.42f) * rr - 0.02f));
            }
            Tag3D(v.g, "mL", Hex("ffffff", 0.8f), 2f * scale, new Vector3(Mathf.Sin(-0.42f) * rr + 0.25f * scale, 0.08f + v.h * 0.92f, -Mathf.Cos(-0.42f) * rr - 0.02f));
            // v.top is assigned before SetLevel runs with the vessel's current level.
            v.top = Solid(v.g, "Meniscus", CylMesh, Glass("liquid_surface", Hex("ffffff", 0.16f), 0.98f, Color.black), Vector3.zero, Vector3.one, Quaternion.identity, false);
            SetLevel(v, v.level);
        }

        /// <summary>
        /// Spawns at most one ember per call, with chance dt*7: at dt = 1/60 that is about 0.117,
        /// roughly seven per second at any frame rate while dt*7 stays below 1.
        /// </summary>
        void Embers(ECell c, float dt)
        {
            if (c == null || dt <= 0f || Random.value > dt * 7f) return;
            var local = new Vector3(Rnd(-1f, 1f), c.liqTop + 0.05f, Rnd(-0.5f, 0.5f));
            Spawn(VP(c.g, local), new Vector3(Rnd(-0.15f, 0.15f), Rnd(0.5f, 1.1f), 0f), Random.value < 0.5f ? Hex("ff922b", 1f) : Hex("ffd43b", 1f), 0.07f, 1.2f, 0.985f);
        }

        /// <summary>
        /// Point light that starts at intensity 0; its power and colour delegates are called on
        /// every StepFxLights.
        /// </summary>
        void AddFxLight(Transform parent, Vector3 pos, float range, System.Func<float> power, System.Func<Color> color)
        {
            var go = Node("Fx Light", parent, false);
            go.transform.localPosition = pos;
            var l = Get<Light>(go);
            l.type = LightType.Point;
            l.shadows = LightShadows.None;
            l.renderMode = LightRenderMode.ForcePixel;
            l.intensity = 0f;
            _fxLights.Add(new FxLight { l = l, range = range, power = power, color = color });
        }

        void StepFxLights(float world)
        {
            StepKeySpot(world);
            // Walks backwards so RemoveAt doesn't shift entries that are still to be visited.
            for (int i = _fxLights.Count - 1; i >= 0; i--)
            {
                var fx = _fxLights[i];
                if (!fx.l)
                {
                    _fxLights.RemoveAt(i);
                    continue;
                }
                // Outside play mode the power is forced to 0, so every effect light stays off in
                // the editor.
                float p = Application.isPlaying ? Mathf.Max(0f, fx.power()) : 0f;
                // A light counts as off below 0.01 power or while its object is inactive in the
                // hierarchy.
                fx.l.enabled = p > 0.01f && fx.l.gameObject.activeInHierarchy;
                if (!fx.l.enabled) continue;
                fx.l.range = fx.range * world;
                fx.l.intensity = p * lightIntensity;
                // The colour delegate is optional; when it is null the light keeps its last
                // colour.
                if (fx.color != null)
                    fx.l.color = fx.color();
            }
        }

        /// <summary>
        /// Black at 0.6 alpha, masked by the glow texture, gives a soft dark blob.
        /// </summary>
        Material ShadowMat => Unlit("shadow_blob", new Color(0f, 0f, 0f, 0.6f), false, GlowTex, true);

        void ShadowBlob(Transform parent, Vector3 pos, float w, float d)
        {
            // Rotating 90° about x lays the quad flat, so w spans x and d spans the horizontal
            // depth.
            Solid(parent, "Contact Shadow", QuadMesh, ShadowMat, pos, new Vector3(w, d, 1f), Quaternion.Euler(90f, 0f, 0f), false);
        }

        /// <summary>
        /// Deforms the vertices of AtomMesh with two Perlin layers and caches the result by key.
        /// For example seed 2 and amount 0.35 give key 235. A cached mesh is reused unless it has
        /// been destroyed.
        /// </summary>
        Mesh RockMesh(int seed, float amount)
        {
            int key = seed * 100 + Mathf.RoundToInt(amount * 100f);
            Mesh cached;
            if (_rocks.TryGetValue(key, out cached) && cached) return cached;
            var src = AtomMesh;
            var v = src.vertices;
            // The seed shifts the noise sample point, so each seed yields a different shape.
            var off = new Vector3(seed * 3.17f, seed * 1.91f, seed * 2.53f);
            for (int i = 0; i < v.Length; i++)
            {
                Vector3 dir = v[i].normalized;
                float noise = Mathf.PerlinNoise(dir.x * 2.1f + off.x, dir.y * 2.1f + off.y) * 0.6f + Mathf.PerlinNoise(dir.z * 3.7f + off.z, dir.x * 3.7f + off.y) * 0.4f;
                // Each vertex scales radially by 1 + (noise-0.5)*2*amount: noise 0.75 with amount
                // 0.2 gives 1.1.
                v[i] = v[i] * (1f + (noise - 0.5f) * 2f * amount);
            }
            var mesh = this.Own<Mesh>(new Mesh { name = "Rock" + seed.ToString() });
            mesh.vertices = v;
            mesh.triangles = src.triangles;
            mesh.uv = src.uv;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            _rocks[key] = mesh;
            return mesh;
        }

        /// <summary>
        /// Swaps the shared mesh on the renderer's MeshFilter; does nothing if either is missing.
        /// </summary>
        void SetMesh(Renderer r, Mesh m)
        {
            if (!r) return;
            var mf = r.GetComponent<MeshFilter>();
            if (mf) mf.sharedMesh = m;
        }

        /// <summary>
        /// Forgets cached lights and rocks without destroying them.
        /// </summary>
        void ClearRealRefs()
        {
            _fxLights.Clear();
            _rocks.Clear();
            _keySpot = null;
            _topSoft = null;
            _backRim = null;
            _tableLight = null;
        }

        /// <summary>
        /// Each texture property hands Persist a key and a factory for a 256-pixel NoiseTexture.
        /// </summary>
        Texture2D WoodTex => this.Persist<Texture2D>("tex_wood", () => NoiseTexture("Wood", 256, 5, 2, 18, 1f, new Color(1f, 0.86f, 0.7f), new Color(0.62f, 0.45f, 0.3f), true));

        Texture2D SlateTex => this.Persist<Texture2D>("tex_slate", () => NoiseTexture("Slate", 256, 3, 8, 8, 0.35f, new Color(1f, 1f, 1f), new Color(0.72f, 0.74f, 0.78f), false));

        Texture2D SpeckleTex => this.Persist<Texture2D>("tex_speckle", () => NoiseTexture("Speckle", 256, 17, 24, 24, 0.12f, Color.white, new Color(0.86f, 0.86f, 0.86f), false));

        Material CabinetMat => LitTex("lab_cabinet", Hex("cfd4da", 1f), 0.4f, SpeckleTex, Vector2.one);

        Material Plinth => Lit("cabinet_plinth", Hex("2b2d31", 1f), 0.25f, 0f, Color.black);

        Material Handle => Lit("cabinet_handle", Hex("b8bec6", 1f), 0.7f, 0.85f, Color.black);

        /// <summary>
        /// Sets both property name pairs, _BaseMap/_Smoothness and _MainTex/_Glossiness, when the
        /// material has them. This lets it work with whichever shader LitBase supplies. Metallic is
        /// fixed at 0, and emission is set only when glow is given.
        /// </summary>
        Material LitTex(string key, Color c, float smooth, Texture2D tex, Vector2 tiling, Color? glow = null)
        {
            return this.Persist<Material>("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", Matte(smooth, 0f));
                if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", Matte(smooth, 0f));
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                if (tex)
                {
                    if (m.HasProperty("_BaseMap"))
                    {
                        m.SetTexture("_BaseMap", tex);
                        m.SetTextureScale("_BaseMap", tiling);
                    }
                    if (m.HasProperty("_MainTex"))
                    {
                        m.SetTexture("_MainTex", tex);
                        m.SetTextureScale("_MainTex", tiling);
                    }
                }
                if (glow.HasValue) SetEmission(m, glow.Value);
                return m;
            });
        }

        /// <summary>
        /// Computes the bounding box of every mesh renderer under _view, in _view's local space, by
        /// transforming all eight corners of each mesh's bounds. Text meshes and shadow-blob
        /// materials are skipped. If nothing is found, a 12x6x6 box is used. A realtime probe is
        /// then placed 2 units toward negative z from the box centre, at its mid height.
        /// </summary>
        void BuildRoom()
        {
            if (!_view) return;
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            // max starts at -MaxValue, so the first corner sets both limits.
            var max = -min;
            bool any = false;
            foreach (var r in _view.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (!r || r.GetComponent<TMP_Text>()) continue;
                var mf = r.GetComponent<MeshFilter>();
                if (!mf || !mf.sharedMesh) continue;
                var mat = r.sharedMaterial;
                // Only materials queued at 3000 or above whose name starts with "shadow", such as
                // shadow_blob, are left out.
                if (mat && mat.renderQueue >= 3000 && mat.name.StartsWith("shadow")) continue;
                Bounds b = mf.sharedMesh.bounds;
                for (int i = 0; i < 8; i++)
                {
                    // Bits 0, 1 and 2 of i pick min or max per axis: i = 5 (binary 101) gives
                    // max.x, min.y, max.z.
                    var corner = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);
                    var p = _view.InverseTransformPoint(r.transform.TransformPoint(corner));
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
                any = true;
            }
            if (!any)
            {
                min = new Vector3(-6f, -3f, -3f);
                max = new Vector3(6f, 3f, 3f);
            }
            if (reflectionProbe)
            {
                var go = Node("Room Reflections", _view, false);
                go.transform.localPosition = new Vector3(0f, (min.y + max.y) * 0.5f, (min.z + max.z) * 0.5f - 2f);
                _probe = Get<ReflectionProbe>(go);
                _probe.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;
                // ViaScripting means the probe renders only when code asks for it.
                _probe.refreshMode = UnityEngine.Rendering.ReflectionProbeRefreshMode.ViaScripting;
                _probe.timeSlicingMode = UnityEngine.Rendering.ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
                _probe.resolution = 128;
                _probe.hdr = true;
                // A 2000-unit box places the whole scene inside the probe's influence, and box
                // projection is turned off.
                _probe.size = Vector3.one * 2000f;
                _probe.boxProjection = false;
                _probe.importance = 2;
                _probe.intensity = 1f;
                _probe.clearFlags = UnityEngine.Rendering.ReflectionProbeClearFlags.SolidColor;
                _probe.backgroundColor = Color.Lerp(backgroundTop, backgroundBottom, 0.5f);
                // Layer 5 is left out of what the probe renders.
                _probe.cullingMask = ~(1 << 5);
                _probe.nearClipPlane = 0.05f;
                _probe.farClipPlane = 1000f;
                _probeIn = 4;
            }
        }
    }
}
