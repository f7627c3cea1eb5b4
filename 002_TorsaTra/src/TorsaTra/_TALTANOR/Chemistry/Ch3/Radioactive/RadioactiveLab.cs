/*
 * Builds the lab's procedural visuals: glowing rings, view-facing lines and trails, a gradient sky
 * dome with twinkling stars, point lights, and the meshes and glow texture they use. The builder
 * methods get or create a child through Node and read _fresh right after it, so one-time setup
 * runs only on a newly made object. Line, Trail and AddLight record base widths and light
 * distances in _widths and _lights on every call. UpdateWidths and UpdateLights later rescale
 * those stored values by a stage scale. TwinkleStars rewrites only the star mesh colours, so
 * BuildStarMesh must have run first.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    public partial class RadioactiveLab : MonoBehaviour
    {
        GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            // _fresh is copied into a local right after this Node call and before the glow Node
            // call below, so the tube's own flag is what decides whether setup runs.
            GameObject root = Node(objName, parent, keep);
            bool fresh = _fresh;
            MeshFilter tubeFilter = Get<MeshFilter>(root);
            MeshRenderer tubeRenderer = Get<MeshRenderer>(root);
            GameObject glow = Node("Ring Glow", root.transform, keep);
            MeshFilter glowFilter = Get<MeshFilter>(glow);
            MeshRenderer glowRenderer = Get<MeshRenderer>(glow);
            // On an existing ring, meshes and materials are left as they are and both children are
            // returned unchanged.
            if (!fresh) return root;

            // The key rounds radius to thousandths and thickness to ten-thousandths, so r = 0.5
            // and thick = 0.02 give "500_200". Rings of equal size therefore request the same
            // persisted tube and glow meshes.
            string key = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            // 360 segments around the ring and 12 sides per cross-section give 361 × 12 = 4332
            // vertices.
            tubeFilter.sharedMesh = Persist("mesh_tube_" + key, () => TubeMesh(r, r, thick, 360, 12));
            tubeRenderer.sharedMaterial = RingMat(c);
            tubeRenderer.shadowCastingMode = ShadowCastingMode.Off;
            tubeRenderer.receiveShadows = false;

            // The glow is a coarser tube 4.5 times as thick around the same circle, drawn as a
            // soft halo around the solid tube.
            glowFilter.sharedMesh = Persist("mesh_tubeglow_" + key, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            // Glow alpha is 0.16 × glowStrength clamped to 0–1, so glowStrength 2 gives 0.32 and
            // anything from 6.25 upward gives full opacity.
            glowRenderer.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            glowRenderer.shadowCastingMode = ShadowCastingMode.Off;
            glowRenderer.receiveShadows = false;
            return root;
        }

        LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            LineRenderer lr = Get<LineRenderer>(go);
            // Appearance is set only on a new object, so edits made to an existing line are kept.
            if (fresh)
            {
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4;
                lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View;  // đệm luôn mặt vào máy → luôn thấy
                lr.shadowCastingMode = ShadowCastingMode.Off;
                lr.receiveShadows = false;
                // Points start empty; callers fill positions later in local space.
                lr.positionCount = 0;
            }
            // The base width is recorded on every call, fresh or not, so UpdateWidths can rescale
            // this line's widthMultiplier.
            _widths.Add(new KeyValuePair<Component, float>(lr, width));
            return lr;
        }

        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // Freshness is tested before Get, because after Get the component exists either way.
            bool fresh = !go.GetComponent<TrailRenderer>();
            TrailRenderer tr = Get<TrailRenderer>(go);
            if (fresh)
            {
                tr.sharedMaterial = LineMat;
                tr.time = 0.45f;
                tr.minVertexDistance = 0.01f;
                // The width tapers from full at the head to zero at the tail, and alpha fades from
                // 0.7 to 0 over the 0.45 s lifetime.
                tr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                Gradient g = new Gradient();
                g.SetKeys(new GradientColorKey[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                          new GradientAlphaKey[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                tr.colorGradient = g;
                tr.numCapVertices = 4;
                tr.alignment = LineAlignment.View;
                tr.shadowCastingMode = ShadowCastingMode.Off;
                tr.receiveShadows = false;
            }
            // Set on every call, not only when fresh, so a trail built in edit mode stops emitting
            // and one built during play starts.
            tr.emitting = Application.isPlaying;    // vệt chạy khi bấm Play
            _widths.Add(new KeyValuePair<Component, float>(tr, width));
            return tr;
        }

        // ---------------- Background ----------------
        void BuildBackdrop(Transform parent)
        {
            GameObject badge = Node("Backdrop", parent, true);
            bool bFresh = _fresh;
            MeshFilter bFilter = Get<MeshFilter>(badge);
            MeshRenderer bRenderer = Get<MeshRenderer>(badge);
            // Material and scale are reapplied when _upgrade is set even on an existing backdrop.
            // The mesh below is reassigned on every call.
            if (bFresh || _upgrade)
            {
                // The dome mesh has diameter 1, so a scale of 260 gives radius 130, which lies
                // outside the 70–120 distance band the stars use.
                badge.transform.localScale = Vector3.one * 260f;
                bRenderer.sharedMaterial = Persist("mat_backdrop_gradient", () => new Material(LabShaders.Find("Sprites/Default"))
                {
                    name = "IsoBackdropGradient",
                    color = Color.white,
                    renderQueue = 2990
                });
                bRenderer.shadowCastingMode = ShadowCastingMode.Off;
                bRenderer.receiveShadows = false;
            }
            Color dTop = backgroundTop, dBottom = backgroundBottom;
            // The mesh key is built from both colours, so changing backgroundTop or
            // backgroundBottom selects or creates a different dome instead of reusing the old one.
            bFilter.sharedMesh = Persist("mesh_dome_" + Key(dTop) + "_" + Key(dBottom), () => GradientDome(dTop, dBottom));
            badge.SetActive(showBackdrop);
            
            GameObject starBadge = Node("Stars", parent, true);
            bool sFresh = _fresh;
            MeshFilter sFilter = Get<MeshFilter>(starBadge);
            MeshRenderer sRenderer = Get<MeshRenderer>(starBadge);
            if (sFresh)
            {
                sRenderer.sharedMaterial = Persist("mat_stars", () => new Material(LabShaders.Find("Sprites/Default"))
                {
                    name = "IsoStars",
                    mainTexture = GlowTex
                });
                sRenderer.shadowCastingMode = ShadowCastingMode.Off;
                sRenderer.receiveShadows = false;
            }
            // The star mesh is rebuilt on every backdrop build, not only when fresh, and assigned
            // afterward.
            BuildStarMesh(); // 650 điểm, đã nhấp nháy theo thời gian
            sFilter.sharedMesh = _starMesh;
            starBadge.SetActive(showStars);
        }

        void BuildStarMesh()
        {
            // The fixed seed gives the same star layout on every rebuild.
            System.Random rng = new System.Random(23);
            // Each star is one quad: 4 vertices, 4 UVs and 6 triangle indices. The per-star arrays
            // hold phase, speed and base brightness for TwinkleStars.
            Vector3[] v = new Vector3[650 * 4];
            Vector2[] uv = new Vector2[650 * 4];
            int[] tri = new int[650 * 6];
            _starCols = new Color32[650 * 4];
            _starPhase = new float[650];
            _starSpeed = new float[650];
            _starBase = new float[650];
            for (int i = 0; i < 650; i++)
            {
                float az = (float)rng.NextDouble() * Mathf.PI * 2f;
                // Taking acos of a uniform value in −1..1 spreads the stars evenly over the sphere
                // instead of bunching them at the poles.
                float el = Mathf.Acos(2f * (float)rng.NextDouble() - 1f);
                // Distance is 70–120, so the stars form a thick shell around the origin.
                float d = 70f + (float)rng.NextDouble() * 50f;
                Vector3 center = new Vector3(Mathf.Sin(el) * Mathf.Cos(az), Mathf.Cos(el), Mathf.Sin(el) * Mathf.Sin(az)) * d;
                // camera-facing quad (nhìn từ tâm quay a: quad vuông góc hướng về a)
                Vector3 toWorldCenter = (-center).normalized;
                Vector3 ss = toWorldCenter;
                // Near the poles the view direction is almost parallel to up, and their cross
                // product would collapse. Switching to right keeps rgt well defined.
                Vector3 up0 = Mathf.Abs(ss.y) < 0.9f ? Vector3.up : Vector3.right;
                Vector3 rgt = Vector3.Cross(ss, up0).normalized;
                Vector3 up = Vector3.Cross(toWorldCenter, rgt);
                // About 8% of stars get a half-width of 0.55–0.9; the rest get 0.18–0.40.
                float hw = rng.NextDouble() < 0.08 ? 0.55f + (float)rng.NextDouble() * 0.35f : 0.18f + (float)rng.NextDouble() * 0.22f;
                v[i * 4] = center - rgt * hw - up * hw;
                v[i * 4 + 1] = center - rgt * hw + up * hw;
                v[i * 4 + 2] = center + rgt * hw + up * hw;
                v[i * 4 + 3] = center + rgt * hw - up * hw;
                // Every quad uses the full 0–1 UV square, so each star samples the whole radial
                // glow texture.
                uv[i * 4] = new Vector2(0, 0); uv[i * 4 + 1] = new Vector2(0, 1); uv[i * 4 + 2] = new Vector2(1, 1); uv[i * 4 + 3] = new Vector2(1, 0);
                tri[i * 6] = i * 4; tri[i * 6 + 1] = i * 4 + 1; tri[i * 6 + 2] = i * 4 + 2;
                tri[i * 6 + 3] = i * 4; tri[i * 6 + 4] = i * 4 + 2; tri[i * 6 + 5] = i * 4 + 3;
                _starPhase[i] = (float)rng.NextDouble() * Mathf.PI * 2f;
                // Twinkle speed is 0.6–3.2 radians per second, and base brightness is 0.35–1.0.
                _starSpeed[i] = 0.6f + (float)rng.NextDouble() * 2.6f;
                _starBase[i] = 0.35f + (float)rng.NextDouble() * 0.65f;
            }
            _starMesh = Own(new UnityEngine.Mesh { name = "IsoStars" });
            _starMesh.vertices = v;
            _starMesh.uv = uv;
            _starMesh.triangles = tri;
            // Bounds come from the vertices, so the whole shell is treated as one block around the
            // origin.
            _starMesh.RecalculateBounds();                 // vũ trụ bao toàn phía trước-sau
            // Fills vertex colours for time zero, so the stars have colours even before any
            // per-frame twinkle call.
            TwinkleStars(0f);
        }

        void TwinkleStars(float time)
        {
            // This returns early until BuildStarMesh has created both the mesh and the colour
            // buffer.
            if (!_starMesh || _starCols == null) return;
            Color[] tints = { new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.9f, 0.92f, 1f) };
            for (int i = 0; i < _starPhase.Length; i++)
            {
                // pulse kiểu ngôi sao (gamma trên hình sin: tắt hẳn rồi bùng lên)
                float s = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                // s runs 0–1, so the factor 0.25 + 0.75·s² moves between 0.25 and 1. A star with
                // base 0.8 and starBrightness 1 therefore pulses between 0.2 and 0.8 alpha.
                float br = _starBase[i] * (0.25f + 0.75f * s * s) * starBrightness;
                // The three tints repeat by star index, so each star keeps one tint.
                Color tint = tints[i % 3];
                Color32 c = new Color32((byte)(tint.r * 255), (byte)(tint.g * 255), (byte)(tint.b * 255), (byte)(Mathf.Clamp01(br) * 255));
                // All four corners of a quad get the same colour, so each star fades as one unit.
                _starCols[i * 4] = _starCols[i * 4 + 1] = _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = c;
            }
            // The whole colour array is uploaded again each call.
            _starMesh.colors32 = _starCols;
        }

        // ---------------- Lights ----------------
        void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            GameObject go = Node(objName, parent, true);
            bool fresh = _fresh;
            Light l = Get<Light>(go);
            if (fresh)
            {
                // Position, type and colour are set only on a new light. The distance recorded
                // below comes from whatever local position the object currently has.
                go.transform.localPosition = pos;
                l.type = LightType.Point;
                l.color = c;
                l.shadows = LightShadows.None;
            }
            // local stores the light's distance from the parent origin, which UpdateLights
            // multiplies by the stage scale.
            _lights.Add(new StageLight { light = l, local = go.transform.localPosition.magnitude, strength = strength });
        }

        // ---------------- Auto widths / range ----------------
        void UpdateWidths(float scale)
        {
            foreach (KeyValuePair<Component, float> kv in _widths)
            {
                // The extra truthiness check skips components that have been destroyed but are
                // still listed. A stored width of 0.02 at scale 5 becomes a multiplier of 0.1.
                if (kv.Key is TrailRenderer tr && tr) tr.widthMultiplier = kv.Value * scale;
                else if (kv.Key is LineRenderer lr && lr) lr.widthMultiplier = kv.Value * scale;
            }
        }

        void UpdateLights(float scale)
        {
            foreach (StageLight st in _lights)
            {
                if (!st.light) continue;
                // The distance is floored at 0.01, so a light at the origin or a zero scale still
                // gets a positive range.
                float dist = Mathf.Max(0.01f, st.local * scale);
                st.light.range = dist * 3f;
                // Intensity grows with the square of the scaled distance, so a light farther from
                // the centre is boosted. A light at local distance 2 and scale 1.5 gets dist 3,
                // range 9, and intensity strength × lightIntensity × 9.
                st.light.intensity = st.strength * lightIntensity * dist * dist;
            }
        }

        // ---------------- Billboards ----------------
        void FaceCamera()
        {
            Camera cam = Cam;
            if (!cam) return;
            Quaternion rot = cam.transform.rotation;
            // The loop walks backward so RemoveAt does not skip the entry after a removed one.
            // Destroyed transforms are dropped from the list, while inactive ones are kept but not
            // rotated.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                Transform t = _billboards[i];
                if (!t) { _billboards.RemoveAt(i); continue; }
                // Copying the camera's rotation keeps each billboard parallel to the view plane
                // rather than aimed at the camera position.
                if (t.gameObject.activeInHierarchy) t.rotation = rot;
            }
        }

        // ---------------- Procedural meshes ----------------
        // Cầu UV mặt ngoài, hoặc vỏ trong với faces quay vào tâm — biến quả cầu thành
        // BẦU TRỜI màu liên tục (không lộ mép tứ giác như gradient 4 góc Canvas).
        static UnityEngine.Mesh BuildSphere(int lon, int lat, bool inside)
        {
            // Each row has lon + 1 vertices, so the seam column is duplicated and U runs fully
            // from 0 to 1. For 96 × 64 this gives 97 × 65 = 6305 vertices.
            Vector3[] v = new Vector3[(lat + 1) * (lon + 1)];
            Vector3[] n = new Vector3[v.Length];
            Vector2[] uv = new Vector2[v.Length];
            for (int y = 0; y <= lat; y++)
            {
                float ty = (float)y / lat;
                float ta = ty * Mathf.PI;
                for (int x = 0; x <= lon; x++)
                {
                    float tx = (float)x / lon;
                    float phi = tx * Mathf.PI * 2f;
                    Vector3 p = new Vector3(Mathf.Sin(ta) * Mathf.Cos(phi), Mathf.Cos(ta), Mathf.Sin(ta) * Mathf.Sin(phi));
                    int idx = y * (lon + 1) + x;
                    // The radius is 0.5, so the sphere has unit diameter and its size comes from
                    // the transform scale.
                    v[idx] = p * 0.5f;
                    n[idx] = inside ? -p : p;
                    uv[idx] = new Vector2(tx, 1f - ty);
                }
            }
            List<int> tri = new List<int>(lat * lon * 6);
            for (int y = 0; y < lat; y++)
            {
                for (int x = 0; x < lon; x++)
                {
                    int i = y * (lon + 1) + x;
                    int j = i + lon + 1;
                    // The inside shell reverses triangle winding and flips normals, so its faces
                    // are seen from the centre.
                    if (inside)
                    {
                        tri.Add(i); tri.Add(j); tri.Add(i + 1);
                        tri.Add(j); tri.Add(j + 1); tri.Add(i + 1);
                    }
                    else
                    {
                        tri.Add(i); tri.Add(i + 1); tri.Add(j);
                        tri.Add(j); tri.Add(i + 1); tri.Add(j + 1);
                    }
                }
            }
            UnityEngine.Mesh m = new UnityEngine.Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = v, normals = n, uv = uv };
            m.SetTriangles(tri, 0);
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        static UnityEngine.Mesh GradientDome(Color top, Color bottom)
        {
            // The dome's vertices lie between y = −0.5 and 0.5, since BuildSphere uses radius 0.5.
            UnityEngine.Mesh m = BuildSphere(96, 64, true);
            Vector3[] vs = m.vertices;
            Color[] cols = new Color[vs.Length];
            for (int i = 0; i < vs.Length; i++)
            {
                // trộn mượt theo zenith (smoothstep + bước trung gian) → không có
                // dải băng giữa chân trời và đỉnh
                float t = Mathf.Clamp01(vs[i].y * DnaRad + 0.5f);
                // This is smootherstep, 6t⁵ − 15t⁴ + 10t³. It keeps 0, 0.5 and 1 fixed and
                // flattens the curve at both ends.
                t = t * t * t * (t * (t * 6f - 15f) + 10f);
                // The midpoint colour lies 55% of the way toward the top colour and is brightened
                // by 8%.
                Color mid = Color.Lerp(bottom, top, 0.55f) * 1.08f;
                // The two halves blend bottom to mid and mid to top, so t = 0.25 lands halfway
                // between bottom and mid.
                cols[i] = t < 0.5f ? Color.Lerp(bottom, mid, t * 2f) : Color.Lerp(mid, top, (t - 0.5f) * 2f);
                // Alpha is forced to 1 because the 1.08 brightening also scales the alpha channel.
                cols[i].a = 1f;
            }
            m.colors = cols;
            m.name = "IsoGradientDome";
            return m;
        }

        static UnityEngine.Mesh BuildQuad()
        {
            UnityEngine.Mesh m = new UnityEngine.Mesh { name = "IsoQuad" };
            // This is a unit quad centred in the XY plane. Its clockwise winding seen from −Z
            // makes that side the front face.
            m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f)};
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        static UnityEngine.Mesh BuildCone()
        {
            List<Vector3> v = new List<Vector3>();
            List<int> t = new List<int>();
            // Each of the 24 slices gets its own side and base triangles with unshared vertices,
            // so RecalculateNormals gives flat facets. The base has radius 0.5 at y = 0 and the
            // apex is at y = 1.
            int seg = 24;
            for (int i = 0; i < seg; i++)
            {
                float a0 = i / (float)seg * Mathf.PI * 2f;
                float a1 = (i + 1) / (float)seg * Mathf.PI * 2f;
                Vector3 b0 = new Vector3(Mathf.Cos(a0) * 0.5f, 0, Mathf.Sin(a0) * 0.5f);
                Vector3 b1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0, Mathf.Sin(a1) * 0.5f);
                Vector3 apex = new Vector3(0, 1, 0);
                int vi = v.Count;
                v.Add(b0); v.Add(apex); v.Add(b1);
                t.Add(vi); t.Add(vi + 1); t.Add(vi + 2);
                vi = v.Count;
                v.Add(b0); v.Add(b1); v.Add(Vector3.zero);
                t.Add(vi); t.Add(vi + 1); t.Add(vi + 2);
            }
            UnityEngine.Mesh m = new UnityEngine.Mesh { name = "IsoCone" };
            m.SetVertices(v); m.SetTriangles(t, 0);
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        static UnityEngine.Mesh RoundBox(float w, float h, float d, float r)
        {
            List<Vector3> verts = new List<Vector3>();
            List<Vector3> nrms = new List<Vector3>();
            List<int> tris = new List<int>();
            // inner is the box shrunk by r on every side, and it stays non-negative when r is at
            // most half the smallest side. For w = 2, h = 1, d = 1 and r = 0.1 it is (0.9, 0.4,
            // 0.4).
            Vector3 inner = new Vector3((w * 0.5f - r), (h * 0.5f - r), (d * 0.5f - r));
            Vector3[] faces = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            int seg = 24;
            foreach (Vector3 fdir in faces)
            {
                // Swizzling the face direction gives a perpendicular axis, and the cross product
                // gives the third. Together they span a 25 × 25 grid on each cube face.
                Vector3 a = new Vector3(fdir.y, fdir.z, fdir.x);
                Vector3 bb = Vector3.Cross(fdir, a);
                int baseIdx = verts.Count;
                for (int i = 0; i <= seg; i++)
                    for (int j = 0; j <= seg; j++)
                    {
                        Vector3 p = fdir + a * (i / (float)seg * 2 - 1) + bb * (j / (float)seg * 2 - 1);
                        Vector3 pos = new Vector3(p.x * (w * 0.5f), p.y * (h * 0.5f), p.z * (d * 0.5f));
                        Vector3 inner2 = new Vector3(
                            Mathf.Clamp(pos.x, -inner.x, inner.x),
                            Mathf.Clamp(pos.y, -inner.y, inner.y),
                            Mathf.Clamp(pos.z, -inner.z, inner.z));
                        // Each grid point is clamped into the inner box and pushed out by r along
                        // the direction from that clamped point. Flat regions stay on the face,
                        // while edges and corners become quarter-cylinders and eighth-spheres.
                        Vector3 dir = pos - inner2;
                        // When r is 0 the offset can vanish, so the face direction is used as the
                        // normal.
                        Vector3 nrm = dir.sqrMagnitude > 1e-8f ? dir.normalized : fdir;
                        verts.Add(inner2 + nrm * r);
                        nrms.Add(nrm);
                    }
                for (int i = 0; i < seg; i++)
                    for (int j = 0; j < seg; j++)
                    {
                        int idx = baseIdx + i * (seg + 1) + j;
                        tris.Add(idx); tris.Add(idx + seg + 1); tris.Add(idx + 1);
                        tris.Add(idx + 1); tris.Add(idx + seg + 1); tris.Add(idx + seg + 2);
                    }
            }
            // Six faces of 625 vertices give 3750 vertices.
            UnityEngine.Mesh mesh = new UnityEngine.Mesh { name = "IsoGlassBox", indexFormat = IndexFormat.UInt32 };
            mesh.SetVertices(verts); mesh.SetNormals(nrms); mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        static Texture2D BuildGlowTexture(int size)
        {
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false) 
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoGlow"
            };
            
            Color[] px = new Color[size * size];
            // c is the pixel centre, so distance is normalised to 1 at the middle of each edge and
            // clamped to 1 toward the corners.
            float c = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float dist = Mathf.Clamp01(Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c);
                // Alpha falls as (1 − dist)^2.2, so a pixel halfway out has about 0.22 alpha. The
                // colour is white, so the material colour sets the tint.
                float a = Mathf.Pow(1f - dist, 2.2f);
                px[y * size + x] = new Color(1, 1, 1, a);
            }
            // Apply is called without mipmaps and leaves the pixel data readable.
            tex.SetPixels(px); tex.Apply(false, false);
            return tex;
        }

        // ---------------- Mesh procedural ----------------
        static UnityEngine.Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            // There are seg + 1 cross-sections because the last one duplicates the first at the
            // seam. That is why the triangle loop below wraps around the sides with a modulo but
            // not around the ring.
            Vector3[] v = new Vector3[(seg + 1) * sides];
            Vector3[] n = new Vector3[(seg + 1) * sides];
            for (int i = 0; i <= seg; i++)
            {
                float a = i / (float)seg * Mathf.PI * 2f;
                // The centre line is an ellipse in the XZ plane with radii rx and rz; Ring passes
                // equal values, which makes a circle.
                Vector3 center = new Vector3(rx * Mathf.Cos(a), 0, rz * Mathf.Sin(a));
                Vector3 dir = new Vector3(-rx * Mathf.Sin(a), 0, rz * Mathf.Cos(a));
                // The tangent's cross product with up gives the outward direction. Each
                // cross-section is a circle of radius thick spanned by up and that outward
                // direction.
                Vector3 side = Vector3.Cross(Vector3.up, dir.normalized);
                Vector3 y = side.normalized;
                for (int j = 0; j < sides; j++)
                {
                    float b = j / (float)sides * Mathf.PI * 2f;
                    Vector3 normal = Vector3.up * Mathf.Cos(b) + y * Mathf.Sin(b);
                    v[i * sides + j] = center + normal * thick;
                    n[i * sides + j] = normal;
                }
            }
            List<int> t = new List<int>(seg * sides * 6);
            for (int i = 0; i < seg; i++)
                for (int j = 0; j < sides; j++)
                {
                    int a = i * sides + j;
                    int b = i * sides + (j + 1) % sides;
                    int c = a + sides;
                    int d = b + sides;
                    t.Add(a); t.Add(c); t.Add(b);
                    t.Add(b); t.Add(c); t.Add(d);
                }
            // The mesh has no UVs, only positions and normals.
            UnityEngine.Mesh m = new UnityEngine.Mesh { name = "IsoRing", vertices = v, normals = n };
            m.SetTriangles(t, 0);
            m.RecalculateBounds();
            return m;
        }

        void ClearMedRefs()
        {
            // Empties every listed collection and drops _zonePills, so nothing from a previous
            // build stays referenced through these fields.
            _spine.Clear(); _marks.Clear(); _markLabels.Clear();
            _cells.Clear(); _cellSize.Clear(); _cellU.Clear(); _travel.Clear();
            _blood.Clear();
            _medCards.Clear();
            _zonePills = null;
        }
    }
}
