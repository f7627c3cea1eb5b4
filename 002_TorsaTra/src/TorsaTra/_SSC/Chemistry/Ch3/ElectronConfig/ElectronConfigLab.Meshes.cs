using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElectronConfig
{
    public partial class ElectronConfigLab : MonoBehaviour
    {
        // ================================================================== Shared builders

        /// <summary>
        /// Local-space line renderer under its own child node. Settings are
        /// applied only when the node is new; the width is registered so
        /// UpdateWidths can rescale it every frame.
        /// </summary>
        private LineRenderer Line(
            Transform parent, string objName, Color c, float width, bool keep = true)
        {
            var node = Node(objName, parent, keep);
            // _fresh describes the node that the last Node call returned, so it must be read
            // before any other Node call overwrites it.
            bool fresh = _fresh;
            var lr = Get<LineRenderer>(node);
            if (fresh)
            {
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4;
                lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View;
                lr.shadowCastingMode = ShadowCastingMode.Off;
                lr.receiveShadows = false;
                lr.positionCount = 0;
            }
            // The width is registered on every call, whether the node is new or kept. Repeated
            // builds therefore add further entries, and UpdateWidths applies the same width to
            // each one.
            _widths.Add(new KeyValuePair<Component, float>(lr, width));
            return lr;
        }

        /// <summary>Comet trail (3D lines always face the camera).</summary>
        private TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // kept trails are reused whole: only a new trail is set up
            bool skipInit = go.GetComponent<TrailRenderer>() != null;
            var t = Get<TrailRenderer>(go);
            if (!skipInit)
            {
                t.sharedMaterial = LineMat;
                t.time = 0.45f;
                t.minVertexDistance = 0.01f;
                t.widthCurve = new AnimationCurve(
                    new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                var grad = new Gradient();
                grad.SetKeys(
                    new[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                    new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                t.colorGradient = grad;
                t.numCapVertices = 4;
                t.alignment = LineAlignment.View;
                t.shadowCastingMode = ShadowCastingMode.Off;
                t.receiveShadows = false;
            }
            // The trail emits only in play mode, so no trail builds up while editing.
            t.emitting = Application.isPlaying;
            _widths.Add(new KeyValuePair<Component, float>(t, width));
            return t;
        }

        // ================================================================== Environment: night space

        /// <summary>
        /// Night-sky stage: a 260-unit dome mesh with a dark unlit material,
        /// and a star mesh textured with the glow sprite. Either can be
        /// switched off with showBackdrop / showStars.
        /// </summary>
        private void BuildBackdrop(Transform parent)
        {
            var dome = Node("Backdrop", parent, true);
            bool fresh = _fresh;
            var df = Get<MeshFilter>(dome);
            var dr = Get<MeshRenderer>(dome);
            // The dome is set up again on an upgrade pass as well as on a new node. The stars get
            // no such upgrade step.
            if (fresh || _upgrade)
            {
                dome.transform.localScale = Vector3.one * 260f;
                df.sharedMesh = DomeMesh;
                dr.sharedMaterial = Persist(
                    "mat_backdrop_nofog", () => new Material(LabShaders.Find("Sprites/Default"))
                    {
                        name = "ConfigBackdrop",
                        color = Hex("010205"),
                        renderQueue = 2990,
                    });
                dr.shadowCastingMode = ShadowCastingMode.Off;
                dr.receiveShadows = false;
            }
            dome.SetActive(showBackdrop);

            var stars = Node("Stars", parent, true);
            bool freshStars = _fresh;
            var sf = Get<MeshFilter>(stars);
            var sr = Get<MeshRenderer>(stars);
            if (freshStars)
            {
                sr.sharedMaterial = Persist(
                    "mat_stars", () => new Material(LabShaders.Find("Sprites/Default"))
                    {
                        name = "ConfigStars",
                        mainTexture = GlowTex,
                    });
                sr.shadowCastingMode = ShadowCastingMode.Off;
                sr.receiveShadows = false;
            }
            // The star mesh is rebuilt on every build, even for a kept node. It has a fixed seed,
            // so the same sky comes back each time.
            BuildStarMesh();
            sf.sharedMesh = _starMesh;
            stars.SetActive(showStars);
        }

        /// <summary>
        /// 650 quads scattered over a shell 70–120 units out, centred at the
        /// origin. A slice of them are bright and large so a few stars read
        /// as bright objects rather than dust. Fixed seed: the same sky every
        /// run. Vertex colours are kept as an array; TwinkleStars rewrites
        /// them and uploads them with one mesh.colors32 call.
        /// </summary>
        private void BuildStarMesh()
        {
            const int starCount = 650;
            var rnd = new System.Random(23);
            var verts = new Vector3[starCount * 4];
            var uvs = new Vector2[starCount * 4];
            var tris = new int[starCount * 6];
            _starCols = new Color32[starCount * 4];
            _starPhase = new float[starCount];
            _starSpeed = new float[starCount];
            _starBase = new float[starCount];
            for (int i = 0; i < starCount; i++)
            {
                // point on the sphere: uniform in azimuth, uniform in cos(polar)
                float az = (float)(rnd.NextDouble() * Mathf.PI * 2.0);
                // Taking acos of a value uniform in [-1, 1] spreads points evenly over the
                // sphere's area. A polar angle drawn uniformly would crowd the points at the
                // poles.
                float po = Mathf.Acos(2f * (float)rnd.NextDouble() - 1f);
                float rad = 70f + (float)rnd.NextDouble() * 50f;
                var dir = new Vector3(
                    Mathf.Sin(po) * Mathf.Cos(az),
                    Mathf.Cos(po),
                    Mathf.Sin(po) * Mathf.Sin(az));
                var pos = dir * rad;

                // quad facing the centre
                var toCentre = -dir.normalized;
                var up = toCentre;
                // Crossing with a nearly parallel vector gives a near-zero result, so
                // Vector3.right is swapped in near the poles (|y| ≥ 0.9).
                var helper = Mathf.Abs(up.y) < 0.9f ? Vector3.up : Vector3.right;
                var rgt = Vector3.Cross(up, helper).normalized;
                var fwd = Vector3.Cross(toCentre, rgt);
                // About 8% of the stars get a half-size of 0.55–0.9. The rest get 0.18–0.4.
                float half = rnd.NextDouble() < 0.08
                    ? 0.55f + (float)rnd.NextDouble() * 0.35f
                    : 0.18f + (float)rnd.NextDouble() * 0.22f;

                int v = i * 4;
                verts[v] = pos - rgt * half - fwd * half;
                verts[v + 1] = pos - rgt * half + fwd * half;
                verts[v + 2] = pos + rgt * half + fwd * half;
                verts[v + 3] = pos + rgt * half - fwd * half;
                uvs[v] = new Vector2(0f, 0f);
                uvs[v + 1] = new Vector2(0f, 1f);
                uvs[v + 2] = new Vector2(1f, 1f);
                uvs[v + 3] = new Vector2(1f, 0f);
                tris[i * 6] = v;
                tris[i * 6 + 1] = v + 1;
                tris[i * 6 + 2] = v + 2;
                tris[i * 6 + 3] = v;
                tris[i * 6 + 4] = v + 2;
                tris[i * 6 + 5] = v + 3;

                _starPhase[i] = (float)rnd.NextDouble() * Mathf.PI * 2f;
                _starSpeed[i] = 0.6f + (float)rnd.NextDouble() * 2.6f;
                // _starBase in [0.35, 1] caps each star's peak alpha. TwinkleStars scales it down
                // to no less than a quarter of that cap.
                _starBase[i] = 0.35f + (float)rnd.NextDouble() * 0.65f;
            }
            _starMesh = Own(new Mesh { name = "ConfigStars" });
            _starMesh.vertices = verts;
            _starMesh.uv = uvs;
            _starMesh.triangles = tris;
            _starMesh.RecalculateBounds();
            // Colours are written once at time 0 so the mesh has vertex colours before the first
            // twinkle update.
            TwinkleStars(0f);
        }

        /// <summary>
        /// Rewrite star colours for the given time: each star fades on a sine
        /// built from its own phase and frequency, so the field never pulses
        /// in unison. The colour is one of three tints, the alpha carries the
        /// brightness.
        /// </summary>
        private void TwinkleStars(float time)
        {
            if (!_starMesh || _starCols == null) return;
            var tints = new[]
            {
                new Color(0.75f, 0.82f, 1f),  // blue white
                new Color(1f, 0.95f, 0.85f),  // warm yellow white
                new Color(0.9f, 0.92f, 1f),   // white
            };
            for (int i = 0; i < _starPhase.Length; i++)
            {
                float s = 0.5f + 0.5f *
                          Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                // Squaring s keeps the stars dim for longer and makes the peaks short. For
                // example, at s = 0.5 the factor is 0.25 + 0.75·0.25 ≈ 0.44 of the base.
                float frac = _starBase[i] * (0.25f + 0.75f * s * s);
                // The tint is chosen by index (i % 3), not at random, so each star keeps its
                // colour from frame to frame.
                var tint = tints[i % tints.Length];
                var c = new Color32(
                    (byte)(tint.r * 255f), (byte)(tint.g * 255f),
                    (byte)(tint.b * 255f),
                    (byte)(Mathf.Clamp01(frac) * 255f));
                _starCols[i * 4] = _starCols[i * 4 + 1] =
                    _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = c;
            }
            _starMesh.colors32 = _starCols;
        }

        /// <summary>
        /// Point light without shadows. Position and colour are set only on a
        /// new node; the registry keeps each source's local distance and
        /// strength for UpdateLights.
        /// </summary>
        private void AddLight(Transform parent, string objName,
            Vector3 pos, Color c, float strength)
        {
            var node = Node(objName, parent, true);
            bool fresh = _fresh;
            var lt = Get<Light>(node);
            if (fresh)
            {
                node.transform.localPosition = pos;
                lt.type = LightType.Point;
                lt.color = c;
                lt.shadows = LightShadows.None;
            }
            _lights.Add(new StageLight
            {
                light = lt, local = node.transform.localPosition.magnitude,
                strength = strength,
            });
        }

        /// <summary>
        /// Apply a global scale on top of every registered line and trail
        /// width. Touches only the renderer fields; destroyed renderers are
        /// skipped.
        /// </summary>
        private void UpdateWidths(float scale)
        {
            foreach (var kv in _widths)
            {
                if (kv.Key is TrailRenderer tr && tr)
                    tr.widthMultiplier = kv.Value * scale;
                else if (kv.Key is LineRenderer lr && lr)
                    lr.widthMultiplier = kv.Value * scale;
            }
        }

        /// <summary>
        /// Live light falloff: range and intensity scale in step with the view
        /// size. Mirrors UpdateWidths, registration-list pattern, touches only
        /// Light fields.
        /// </summary>
        private void UpdateLights(float scale)
        {
            foreach (var sl in _lights)
            {
                if (!sl.light) continue;
                // The 0.01 floor keeps range and intensity above zero for a light that sits at the
                // origin or at a tiny scale.
                float scaled = Mathf.Max(0.01f, sl.local * scale);
                sl.light.range = scaled * 3f;
                // Intensity grows with the square of the scaled distance, which offsets
                // inverse-square falloff. For example, doubling the scale gives twice the range
                // and four times the intensity.
                sl.light.intensity = sl.strength * lightIntensity * scaled * scaled;
            }
        }

        // ================================================================== Billboards

        /// <summary>
        /// Copies the camera rotation onto every active billboard. Destroyed
        /// entries are removed as they are found; inactive ones are skipped.
        /// </summary>
        private void FaceCamera()
        {
            Camera cam = Cam;
            if (!cam) return;
            Quaternion cr = cam.transform.rotation;
            // The loop walks backwards so RemoveAt does not shift entries that have not been
            // visited yet.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                Transform b = _billboards[i];
                if (!b) { _billboards.RemoveAt(i); continue; }
                if (!b.gameObject.activeInHierarchy) continue;
                b.rotation = cr;
            }
        }

        // ================================================================== Mesh builders

        /// <summary>
        /// Latitude/longitude sphere of diameter 1 with normals, UVs and
        /// tangents. With <paramref name="inside"/> the winding and normals are
        /// flipped, so it can serve as a dome seen from within.
        /// </summary>
        private static Mesh BuildSphere(int lon, int lat, bool inside = false)
        {
            // Each ring gets lon + 1 vertices so the seam column has its own UVs (u = 0 and u =
            // 1). lat + 1 rows include both poles.
            var verts = new Vector3[(lat + 1) * (lon + 1)];
            var norms = new Vector3[verts.Length];
            var uvs = new Vector2[verts.Length];
            for (int i = 0; i <= lat; i++)
            {
                float v = (float)i / lat;
                float po = v * Mathf.PI;
                for (int j = 0; j <= lon; j++)
                {
                    float u = (float)j / lon;
                    float az = u * Mathf.PI * 2f;
                    var n = new Vector3(
                        Mathf.Sin(po) * Mathf.Cos(az),
                        Mathf.Cos(po),
                        Mathf.Sin(po) * Mathf.Sin(az));
                    int idx = i * (lon + 1) + j;
                    verts[idx] = n * 0.5f;
                    // inside-out: same geometry, flipped winding + normals
                    norms[idx] = inside ? -n : n;
                    uvs[idx] = new Vector2(u, 1f - v);
                }
            }
            // Pole quads collapse into degenerate triangles. This is harmless for rendering.
            var tris = new List<int>(lat * lon * 6);
            for (int i = 0; i < lat; i++)
            {
                for (int j = 0; j < lon; j++)
                {
                    int q = i * (lon + 1) + j;
                    int next = q + lon + 1;
                    if (inside)
                    {
                        tris.Add(q); tris.Add(next); tris.Add(q + 1);
                        tris.Add(next); tris.Add(next + 1); tris.Add(q + 1);
                    }
                    else
                    {
                        tris.Add(q); tris.Add(q + 1); tris.Add(next);
                        tris.Add(next); tris.Add(q + 1); tris.Add(next + 1);
                    }
                }
            }
            var mesh = new Mesh { name = inside ? "ConfigDome" : "ConfigSphere", vertices = verts, normals = norms, uv = uvs };
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>A unit XY quad with 0..1 UVs.</summary>
        private static Mesh BuildQuad()
        {
            var mesh = new Mesh { name = "ConfigQuad" };
            mesh.vertices = new[]
            {
                new Vector3(-0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f),
                new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f),
            };
            mesh.uv = new[]
            {
                new Vector2(0f, 0f), new Vector2(0f, 1f),
                new Vector2(1f, 1f), new Vector2(1f, 0f),
            };
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// A 24-sided cone: base ⌀1 at y=0, tip at (0,1,0), with a lateral
        /// surface and a base fan.
        /// </summary>
        private static Mesh BuildCone()
        {
            const int sides = 24;
            var v = new List<Vector3>();
            var tris = new List<int>();
            for (int i = 0; i < sides; i++)
            {
                float t0 = (float)i / sides * Mathf.PI * 2f;
                float t1 = (float)(i + 1) / sides * Mathf.PI * 2f;
                var p0 = new Vector3(Mathf.Cos(t0) * 0.5f, 0f, Mathf.Sin(t0) * 0.5f);
                var p1 = new Vector3(Mathf.Cos(t1) * 0.5f, 0f, Mathf.Sin(t1) * 0.5f);
                var tip = new Vector3(0f, 1f, 0f);
                int a = v.Count;
                v.Add(p0); v.Add(tip); v.Add(p1);
                tris.Add(a); tris.Add(a + 1); tris.Add(a + 2);
                a = v.Count;
                v.Add(p0); v.Add(p1); v.Add(Vector3.zero);
                tris.Add(a); tris.Add(a + 1); tris.Add(a + 2);
            }
            var m = new Mesh { name = "ConfigCone" };
            m.SetVertices(v); m.SetTriangles(tris, 0);
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Rounded box of size w×h×d with corner radius r: each of the six
        /// faces is a 24×24 grid, every grid point is clamped into the inner
        /// box and pushed out by r along the offset direction.
        /// </summary>
        private static Mesh RoundBox(float w, float h, float d, float r)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tris = new List<int>();
            // If r is larger than half of any dimension, inner goes negative on that axis.
            var inner = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);
            var dirs = new[]
            {
                Vector3.right, Vector3.left, Vector3.up,
                Vector3.down, Vector3.forward, Vector3.back,
            };
            int seg = 24;
            foreach (var cd in dirs)
            {
                // Swizzling the face direction gives an axis that lies in the face. For example,
                // right (1,0,0) becomes (0,0,1). Crossing the two gives the second axis in the
                // face.
                var u = new Vector3(cd.y, cd.z, cd.x);
                var vv = Vector3.Cross(cd, u);
                int baseIdx = verts.Count;
                for (int ax = 0; ax <= seg; ax++)
                    for (int ay = 0; ay <= seg; ay++)
                    {
                        // grid point on the unit cube face, scaled to the box
                        var gp = cd
                            + u * ((float)ax / seg * 2f - 1f)
                            + vv * ((float)ay / seg * 2f - 1f);
                        var q = new Vector3(
                            gp.x * (w * 0.5f), gp.y * (h * 0.5f), gp.z * (d * 0.5f));
                        // clamp into the inner box, then push out by r; one
                        // normalize gives the push direction AND the normal
                        var c = new Vector3(
                            Mathf.Clamp(q.x, -inner.x, inner.x),
                            Mathf.Clamp(q.y, -inner.y, inner.y),
                            Mathf.Clamp(q.z, -inner.z, inner.z));
                        var delta = q - c;
                        // On the flat centre of a face the delta is zero, so the face direction is
                        // used as the normal.
                        var nrm = delta.sqrMagnitude > 1e-8f ? delta.normalized : cd;
                        verts.Add(c + nrm * r);
                        norms.Add(nrm);
                    }
                for (int ax = 0; ax < seg; ax++)
                    for (int ay = 0; ay < seg; ay++)
                    {
                        int i = baseIdx + ax * (seg + 1) + ay;
                        tris.Add(i); tris.Add(i + seg + 1); tris.Add(i + 1);
                        tris.Add(i + 1); tris.Add(i + seg + 1); tris.Add(i + seg + 2);
                    }
            }
            var m = new Mesh
            {
                name = "ConfigGlassBox",
                indexFormat = IndexFormat.UInt32,
            };
            m.SetVertices(verts);
            m.SetNormals(norms);
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Soft white round sprite, alpha = (1 - dist/radius)^2.2, clamped,
        /// bilinear, without mipmaps.
        /// </summary>
        private static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "ConfigGlow",
            };
            var px = new Color[size * size];
            // c is the pixel centre. Dividing by it makes dist 1 at the edge midpoints, so corners
            // fall to alpha 0.
            float c = (size - 1) * 0.5f;
            for (int j = 0; j < size; j++)
            {
                for (int i = 0; i < size; i++)
                {
                    float dist = Mathf.Sqrt((i - c) * (i - c) + (j - c) * (j - c)) / c;
                    float a = Mathf.Clamp01(1f - dist);
                    // The exponent of 2.2 makes a soft falloff. At half radius, alpha = 0.5^2.2 ≈
                    // 0.22.
                    a = Mathf.Pow(a, 2.2f);
                    px[j * size + i] = new Color(1f, 1f, 1f, a);
                }
            }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Round tube along an elliptical loop in the XZ plane: rx radius
        /// along X, rz along Z, thick the tube radius.
        /// </summary>
        private static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            var verts = new Vector3[(seg + 1) * sides];
            var norms = new Vector3[verts.Length];
            for (int i = 0; i <= seg; i++)
            {
                float t = (float)i / seg * Mathf.PI * 2f;
                // elliptical spine; frame: up is Y, side is perpendicular to
                // the loop's XZ tangent
                var o = new Vector3(rx * Mathf.Cos(t), 0f, rz * Mathf.Sin(t));
                var tng = new Vector3(-rx * Mathf.Sin(t), 0f, rz * Mathf.Cos(t));
                // Up crossed with the loop tangent gives the outward side vector. Rings are built
                // from up and side, so the tube cross-section stays circular even on an ellipse.
                tng = Vector3.Cross(Vector3.up, tng.normalized);
                var s = tng.normalized;
                for (int j = 0; j < sides; j++)
                {
                    float a = (float)j / sides * Mathf.PI * 2f;
                    var nrm = Vector3.up * Mathf.Cos(a) + s * Mathf.Sin(a);
                    verts[i * sides + j] = o + nrm * thick;
                    norms[i * sides + j] = nrm;
                }
            }
            var tris = new List<int>(seg * sides * 6);
            for (int i = 0; i < seg; i++)
                for (int j = 0; j < sides; j++)
                {
                    // The modulo wraps the last side back to the first, so each ring closes. The
                    // loop closes because ring seg repeats ring 0 (t = 2π).
                    int q = i * sides + j, qn = i * sides + (j + 1) % sides,
                        q1 = q + sides, q1n = qn + sides;
                    tris.Add(q); tris.Add(q1); tris.Add(qn);
                    tris.Add(qn); tris.Add(q1); tris.Add(q1n);
                }
            var mesh = new Mesh { name = "ConfigRing", vertices = verts, normals = norms };
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        // ---- Real-spherical-harmonic orbital meshes ----

        /// <summary>
        /// Scaled real spherical harmonic Y_lm for a unit direction, with y
        /// as the polar axis.
        /// </summary>
        private static float RealY(int l, int m, Vector3 d)
        {
            float x = d.x, y = d.y, z = d.z;
            switch (l)
            {
                case 0:
                    return 0.6f;                       // s
                case 1:
                    // The index m picks the axis directly: 0 gives x, 1 gives y, and anything else
                    // gives z.
                    return m switch { 0 => x, 1 => y, _ => z };
                case 2:
                    switch (m)
                    {
                        case 0: return 1.6f * x * y;               // d_xy
                        case 1: return 1.6f * y * z;               // d_yz
                        case 2: return 1.6f * x * z;               // d_xz
                        case 3: return 0.8f * (x * x - z * z);     // d_x2-y2
                        default: return 0.55f * (3f * y * y - 1f); // d_z2
                    }
                default:
                    switch (m)
                    {
                        case 0: return 1.1f * y * (5f * y * y - 3f);          // f_y3
                        case 1: return 1.2f * x * (5f * y * y - 1f);          // f_xz2
                        case 2: return 1.2f * z * (5f * y * y - 1f);          // f_yz2
                        case 3: return 2.6f * y * (x * x - z * z);            // f_z(x2-y2)
                        case 4: return 5.2f * x * y * z;                      // f_xyz
                        case 5: return 1.5f * x * (x * x - 3f * z * z);       // f_x(x2-3z2)
                        default: return 1.5f * z * (3f * x * x - z * z);      // f_z(3x2-z2)
                    }
            }
        }

        /// <summary>
        /// Lobe surface for one real Y_lm: radius |Y|/2 over a 48×72 grid
        /// (s is a plain sphere). Quads whose corner values sum to zero or
        /// more go to submesh 0, the rest to submesh 1, so each phase gets
        /// its own material.
        /// </summary>
        private static Mesh OrbitalMesh(int l, int m)
        {
            const int nLat = 48, nLon = 72;
            var verts = new Vector3[(nLat + 1) * (nLon + 1)];
            var val = new float[verts.Length];
            for (int i = 0; i <= nLat; i++)
            {
                float th = (float)i / nLat * Mathf.PI;          // polar 0..pi
                for (int j = 0; j <= nLon; j++)
                {
                    float ph = (float)j / nLon * Mathf.PI * 2f; // azimuth 0..2pi
                    var dir = new Vector3(
                        Mathf.Sin(th) * Mathf.Cos(ph),
                        Mathf.Cos(th),
                        Mathf.Sin(th) * Mathf.Sin(ph));
                    float v = RealY(l, m, dir);
                    int idx = i * (nLon + 1) + j;
                    val[idx] = v;
                    // The l == 0 value is ignored for radius and replaced with a fixed 0.5, giving
                    // a plain sphere of diameter 1. Other shells use |Y|/2, so the lobe shape
                    // follows the harmonic.
                    float mag = (l == 0) ? 0.5f : Mathf.Abs(v) * 0.5f;
                    verts[idx] = dir * mag;
                }
            }
            var pos = new List<int>();
            var neg = new List<int>();
            for (int i = 0; i < nLat; i++)
                for (int j = 0; j < nLon; j++)
                {
                    int a = i * (nLon + 1) + j, b = a + 1, c = a + nLon + 1, d = c + 1;
                    // The phase of a whole quad comes from the sign of the sum of its four
                    // corners. Quads that straddle a node go to whichever sign dominates.
                    bool samePhase = val[a] + val[b] + val[c] + val[d] >= 0f;
                    var dst = samePhase ? pos : neg;
                    dst.Add(a); dst.Add(b); dst.Add(c);
                    dst.Add(c); dst.Add(b); dst.Add(d);
                }
            var mesh = new Mesh { name = $"Orbital_{l}_{m}", subMeshCount = 2, vertices = verts };
            mesh.SetTriangles(pos, 0);
            mesh.SetTriangles(neg, 1);
            // Normals are computed over both submeshes together because they share vertices.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // ====================================================== 3D n+l Order Chart
        //
        // Every orbital is a live 3D object arranged at its position in the
        // n+l energy-order diagram.

        /// <summary>
        /// Chart position of an orbital: one column per l, one row per n,
        /// rows running downward.
        /// </summary>
        private static Vector3 ChartPos(int n, int l) =>
            new Vector3(-2.85f + l * 1.9f, 4.2f - (n - 1) * 1.2f, 0f);

        /// <summary>
        /// Builds the energy-order chart: one diagonal arrow with a cone head
        /// per n+l group, one glass sphere with halo and label per orbital,
        /// the ascending-energy sequence, and the runner electron with its
        /// trail.
        /// </summary>
        private void BuildOrder()
        {
            _orderRoot = Node("Energy Order", _view, true).transform;
            _cells.Clear();
            _diags.Clear();

            // distinct sums of n+l, in chart order — one arrow per group
            var sums = new List<int>();
            for (int i = 0; i < Chart.GetLength(0); i++)
            {
                int s = Chart[i, 0] + Chart[i, 1];
                if (!sums.Contains(s))
                    sums.Add(s);
            }

            var arrows = Node("Arrows", _orderRoot, true).transform;
            foreach (int s in sums)
            {
                // tail before the lowest-n cell of the group, head past the
                // highest-n cell
                int lo = 99, loL = 0, hi = 0, hiL = 0;
                for (int i = 0; i < Chart.GetLength(0); i++)
                {
                    int n = Chart[i, 0], l = Chart[i, 1];
                    if (n + l != s) continue;
                    if (n < lo) { lo = n; loL = l; }
                    if (n > hi) { hi = n; hiL = l; }
                }
                var a = ChartPos(lo, loL);
                var b = ChartPos(hi, hiL);
                var dir = (b - a).normalized;
                // With a single cell, a and b coincide and (b - a).normalized is the zero vector.
                // A fixed down-left direction stands in so the line has length and the cone can
                // still be rotated.
                if (lo == hi) dir = new Vector3(-0.85f, -0.53f, 0f); // single cell in the group
                var tail = a - dir * 0.75f + new Vector3(0f, 0f, 0.15f);
                // With lo == hi the head is placed past a instead of b, though both are the same
                // point. The 0.15 z offset keeps the arrow behind the spheres, which sit at z = 0.
                var head = (lo == hi ? a : b) + dir * 0.55f + new Vector3(0f, 0f, 0.15f);

                var diag = new Diag
                {
                    sum = s,
                    line = Line(arrows, $"Arrow {s}", new Color(1f, 1f, 1f, 0.25f), 0.045f),
                };
                diag.line.positionCount = 2;
                diag.line.SetPosition(0, tail);
                diag.line.SetPosition(1, head);

                // 3D cone head, tip at the arrowhead end
                diag.head = MeshObj(arrows, $"Head {s}", ConeMesh,
                    Lit("arrow_head", Hex("c9d6ff"), 0.6f, 0f, Hex("c9d6ff") * 0.3f),
                    new Vector3(0.2f, 0.3f, 0.2f));
                diag.head.transform.localPosition = head;
                // The cone mesh points along +Y, so rotating +Y onto dir aims its tip along the
                // arrow.
                diag.head.transform.localRotation =
                    Quaternion.FromToRotation(Vector3.up, dir);
                _diags.Add(diag);
            }

            // one orbital per (n,l), arranged on the chart
            for (int i = 0; i < Chart.GetLength(0); i++)
            {
                int n = Chart[i, 0], l = Chart[i, 1];
                var cell = new ChartCell { n = n, l = l };
                // "spdf"[l] requires l to be in 0..3. A higher l would index past the string.
                cell.root = Node($"Orbital {n}{"spdf"[l]}", _orderRoot, true).transform;
                if (_fresh)
                    cell.root.localPosition = ChartPos(n, l);

                // glass sphere tinted by sub-shell colour
                int ll = l;
                cell.ball = Ball(cell.root, "Sphere", 0.48f,
                    () => Glass($"chart_{"spdf"[ll]}", Fade(LCol[ll], 0.55f),
                        0.92f, LCol[ll] * 0.25f));
                cell.halo = Glow(cell.root, Color.white, 2.4f, "Halo");
                cell.haloR = cell.halo.GetComponent<MeshRenderer>();
                cell.label = Label(cell.root, $"{n}{"spdf"[l]}", Color.white, 4.6f, "Label");
                if (_fresh)
                    cell.label.transform.localPosition = new Vector3(0f, 0f, -0.55f); // toward camera

                _cells.Add(cell);
            }

            // ascending energy — what the check/reveal passes walk along
            _seq.Clear();
            _seq.AddRange(_cells);
            // This is the Madelung order: lower n+l comes first, and on a tie lower n comes first.
            // For example, 4s (4+0 = 4) comes before 3d (3+2 = 5), and 3d comes before 4p (4+1 =
            // 5, n = 4).
            _seq.Sort((x, y) =>
            {
                if (x.n + x.l == y.n + y.l) return x.n.CompareTo(y.n);
                return (x.n + x.l).CompareTo(y.n + y.l);
            });

            // glowing 3D runner for the sequence demo
            _runner = Electron(_orderRoot, "Runner", 0.2f, Hex("ffd43b"));
            Trail(_runner.root.gameObject, Hex("ffd43b"), 0.25f);
        }

        /// <summary>
        /// Repaint every chart cell and diagonal arrow. States: 0 empty,
        /// 1 filled, 2 accent. A cell with a pending wrong flash is painted
        /// red on top of its state. The arrow of the group the sequence is
        /// currently on turns accent, the others stay pale.
        /// </summary>
        private void PaintCells()
        {
            foreach (var cell in _cells)
            {
                var c = LCol[cell.l];
                Color ball, haloC, belt;
                switch (cell.state)
                {
                    case 1: // filled
                        var acc = Color.Lerp(c, CAccent, 0.45f);
                        ball = Fade(acc, 0.75f);
                        haloC = c * 0.45f;
                        belt = Fade(CAccent, 0.25f);
                        break;
                    case 2: // accent
                        ball = Fade(CAccent, 0.9f);
                        haloC = CAccent * 0.9f;
                        belt = Fade(CAccent, 0.85f);
                        break;
                    default: // empty
                        ball = Fade(c, 0.45f);
                        haloC = c * 0.18f;
                        belt = new Color(c.r, c.g, c.b, 0.12f);
                        break;
                }
                // The wrong flash overrides the state colours for as long as wrong stays positive.
                if (cell.wrong > 0f)
                {
                    // transient flash on top of any state tint
                    ball = Fade(CBad, 0.9f);
                    haloC = CBad * 0.8f;
                    belt = Fade(CBad, 0.8f);
                }
                Tint(cell.ball, ball, haloC);
                TintColor(cell.haloR, belt);
            }

            foreach (var d in _diags)
            {
                // highlight the arrow whose group the sequence is stepping through
                bool active = _chI > 0 && _chI <= _seq.Count
                    && _seq[_chI - 1].n + _seq[_chI - 1].l == d.sum && _chI > 0;
                var lineC = active ? CAccent : new Color(0.79f, 0.84f, 1f, 0.3f);
                if (d.line) d.line.startColor = d.line.endColor = lineC;
                if (d.head) Tint(d.head,
                    active ? CAccent : Hex("c9d6ff", 0.6f),
                    active ? CAccent * 0.8f : Hex("c9d6ff") * 0.2f);
            }
        }

        /// <summary>
        /// Reset the chart's play/game state and every cell, park and hide the
        /// runner, restore the sequence text, info text and button faces, then
        /// repaint.
        /// </summary>
        private void ChartReset()
        {
            _chPlay = false;
            _chGame = false;
            _chI = 0;
            _chT = 0f;
            _gMiss = 0;
            // wrong-cell flashes reset with the rest
            foreach (var c in _cells) { c.state = 0; c.wrong = 0f; }
            if (_runner != null)
            {
                // The runner is parked up and to the left of 1s, where the sequence starts.
                _runner.root.localPosition = ChartPos(1, 0)
                    + new Vector3(-1.4f, 0.6f, -0.3f);
                _runner.root.gameObject.SetActive(false);
            }
            SetText(_seqText, SeqString(_seq.Count, " < "));
            SetText(_cellInfo, "3D ছকের যেকোনো অরবিটালে চাপলে তার n + l হিসাব দেখাবে।");
            SetPillText(_chPlayBtn, "তীর ধরে ক্রম দেখান"); SetPillOn(_chPlayBtn, false);
            SetPillOn(_chGameBtn, false);
            PaintCells();
        }
    }
}
