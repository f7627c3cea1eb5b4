/*
 * Builds and updates the lab's visual pieces: text labels, glowing rings, lines and trails, a
 * gradient backdrop dome with a twinkling star field, point lights, procedural meshes, a glow
 * texture and sphere-based molecules. Builders fetch a reusable node through Node and set up its
 * components only when `_fresh` reports a new node, so a reused node keeps its earlier settings.
 * Labels, lines, trails and lights are added to `_billboards`, `_widths` and `_lights` on every
 * call, and FaceCamera, UpdateWidths and UpdateLights later walk those lists to follow the camera
 * and the current scale. BuildStarMesh fills the per-star arrays that TwinkleStars then reads to
 * recolour the star mesh over time.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    public partial class MineralLab : MonoBehaviour
    {
        // ---- label maker -----------------------------------------------------

        TextMeshPro Label(Transform parent, string text, Color c, float size,
            string objName = "Label", bool keep = true)
        {
            // The `_fresh` flag is copied into a local straight after Node, before any other call
            // runs, so the setup below happens only on a newly made node.
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var t = Get<TextMeshPro>(go);
            if (fresh)
            {
                if (banglaFont) t.font = banglaFont;
                t.fontSize = size;
                t.alignment = TextAlignmentOptions.Center;
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.overflowMode = TextOverflowModes.Overflow;
                t.color = c;
                // The text box grows with font size: a size of 2 gives a 12 by 2.4 rect, wide
                // enough for a short label that does not wrap.
                t.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                t.text = P(text);
                var mr = t.GetComponent<MeshRenderer>();
                if (mr) mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            // Added on every call, fresh or reused, so FaceCamera turns this label toward the
            // camera.
            _billboards.Add(go.transform);
            return t;
        }

        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            // A null or destroyed label is skipped, so callers can pass a field that was never
            // built.
            if (!t) return;
            t.text = P(text);
            t.color = c;
        }

        // ---- rings and lines ---------------------------------------------------

        GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            // The flag is captured before the second Node call for the glow child, so it refers to
            // the outer ring node and not the child.
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            var gz = Node("Ring Glow", go.transform, keep);
            var gf = Get<MeshFilter>(gz);
            var gr = Get<MeshRenderer>(gz);
            // A reused ring returns with its mesh and materials as they were; colour or size
            // changes do not reach an existing node.
            if (!fresh) return go;

            // The cache key rounds radius to thousandths and thickness to ten-thousandths, so r =
            // 0.5 and thick = 0.02 give "500_200", and rings of equal size share one persisted
            // mesh.
            string q = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            mf.sharedMesh = Persist("mesh_tube_" + q, () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            // The glow is the same path with a tube 4.5 times thicker and fewer sides, drawn as a
            // soft halo around the core ring.
            gf.sharedMesh = Persist("mesh_tubeglow_" + q, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            // Halo alpha is 0.16 times glowStrength, clamped to 0–1, so glowStrength 3 gives 0.48
            // and anything from 6.25 up reaches full opacity.
            gr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            gr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            gr.receiveShadows = false;
            return go;
        }

        LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var lr = Get<LineRenderer>(go);
            if (fresh)
            {
                // Positions are local, so the line moves and scales with its parent.
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4;
                lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                lr.receiveShadows = false;
                lr.positionCount = 0;
            }
            // The base width is stored, not applied here; UpdateWidths multiplies it by the
            // current scale.
            _widths.Add(new KeyValuePair<Component, float>(lr, width));
            return lr;
        }

        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // Freshness is judged by whether a TrailRenderer already existed before Get, since
            // this method makes no node of its own.
            bool fresh = !go.GetComponent<TrailRenderer>();
            var tr = Get<TrailRenderer>(go);
            if (fresh)
            {
                tr.sharedMaterial = LineMat;
                tr.time = 0.45f;
                tr.minVertexDistance = 0.01f;
                // The trail narrows from full width at its head to zero at its tail, and its alpha
                // fades from 0.7 to 0 over the 0.45 s lifetime.
                tr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                var g = new Gradient();
                g.SetKeys(new[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                    new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                tr.colorGradient = g;
                tr.numCapVertices = 4;
                tr.alignment = LineAlignment.View;
                tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                tr.receiveShadows = false;
            }
            // Trails emit only in play mode, so moving objects in the editor leaves no streaks.
            tr.emitting = Application.isPlaying;
            _widths.Add(new KeyValuePair<Component, float>(tr, width));
            return tr;
        }

        // ---- backdrop --------------------------------------------------------

        void BuildBackdrop(Transform parent)
        {
            var dome = Node("Backdrop", parent, true);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(dome);
            var mr = Get<MeshRenderer>(dome);
            // The material is set up on a new dome and again when `_upgrade` is set, so an older
            // existing dome can be brought up to date.
            if (fresh || _upgrade)
            {
                dome.transform.localScale = Vector3.one * 260f;
                mr.sharedMaterial = Persist("mat_backdrop_gradient", () =>
                    new Material(LabShaders.Find("Sprites/Default"))
                    { name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990 });
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            Color top = backgroundTop, bottom = backgroundBottom;
            // The dome mesh is reassigned on every call and keyed by both colours, so changing
            // backgroundTop or backgroundBottom picks up a different persisted mesh.
            mf.sharedMesh = Persist("mesh_dome_" + Key(top) + "_" + Key(bottom),
                () => GradientDome(top, bottom));
            dome.SetActive(showBackdrop);

            var stars = Node("Stars", parent, true);
            bool sFresh = _fresh;
            var sf = Get<MeshFilter>(stars);
            var sr = Get<MeshRenderer>(stars);
            if (sFresh)
            {
                sr.sharedMaterial = Persist("mat_stars", () =>
                    new Material(LabShaders.Find("Sprites/Default"))
                    { name = "IsoStars", mainTexture = GlowTex });
                sr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                sr.receiveShadows = false;
            }
            // The star mesh is rebuilt on every call; its fixed seed places the stars the same way
            // each time.
            BuildStarMesh();
            sf.sharedMesh = _starMesh;
            stars.SetActive(showStars);
        }

        void BuildStarMesh()
        {
            // Seed 23 makes the star layout, sizes and twinkle rates repeat across rebuilds.
            var rng = new System.Random(23);
            const int count = 650;
            // Each star is a quad of 4 vertices and 6 indices, so 650 stars need 2600 vertices and
            // 3900 indices.
            const int total = count * 4;
            var v = new Vector3[total];
            var uv = new Vector2[total];
            var idx = new int[count * 6];
            _starCols = new Color32[total];
            _starPhase = new float[count];
            _starSpeed = new float[count];
            _starBase = new float[count];
            for (int i = 0; i < count; i++)
            {
                float theta = (float)rng.NextDouble() * Mathf.PI * 2f;
                // Taking acos of a uniform value in −1..1 spreads stars evenly over the sphere
                // instead of bunching them at the poles.
                float phi = Mathf.Acos(2f * (float)rng.NextDouble() - 1f);
                // Stars sit 70 to 120 units out, inside the backdrop dome, which is scaled to 260.
                float dist = 70f + (float)rng.NextDouble() * 50f;
                var p = new Vector3(Mathf.Sin(phi) * Mathf.Cos(theta), Mathf.Cos(phi),
                    Mathf.Sin(phi) * Mathf.Sin(theta)) * dist;
                var away = -p.normalized;
                // The quad's side axis is built from world up unless the star is near a pole,
                // where up would be almost parallel to the view direction and the cross product
                // would collapse.
                Vector3 u = Vector3.Cross(away, Mathf.Abs(away.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                Vector3 w = Vector3.Cross(away, u);
                // A few stars are noticeably larger than the rest.
                float size = rng.NextDouble() < 0.08 ? 0.55f + (float)rng.NextDouble() * 0.35f
                    : 0.18f + (float)rng.NextDouble() * 0.22f;
                // The four corners go round the star's centre, with u and w as the quad's in-plane
                // axes and size as the half-width.
                v[i * 4 + 0] = p - u * size - w * size;
                v[i * 4 + 1] = p - u * size + w * size;
                v[i * 4 + 2] = p + u * size + w * size;
                v[i * 4 + 3] = p + u * size - w * size;
                uv[i * 4 + 0] = new Vector2(0, 0);
                uv[i * 4 + 1] = new Vector2(0, 1);
                uv[i * 4 + 2] = new Vector2(1, 1);
                uv[i * 4 + 3] = new Vector2(1, 0);
                // Two triangles per quad, (0,1,2) and (0,2,3), offset by 4 for each star.
                idx[i * 6 + 0] = i * 4; idx[i * 6 + 1] = i * 4 + 1; idx[i * 6 + 2] = i * 4 + 2;
                idx[i * 6 + 3] = i * 4; idx[i * 6 + 4] = i * 4 + 2; idx[i * 6 + 5] = i * 4 + 3;
                // Each star twinkles at its own rate and phase.
                _starPhase[i] = (float)rng.NextDouble() * Mathf.PI * 2f;
                _starSpeed[i] = 0.6f + (float)rng.NextDouble() * 2.6f;
                _starBase[i] = 0.35f + (float)rng.NextDouble() * 0.65f;
            }
            // Own is handed the new mesh before use, and the result becomes the shared `_starMesh`
            // that TwinkleStars recolours.
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = v;
            _starMesh.uv = uv;
            _starMesh.triangles = idx;
            _starMesh.RecalculateBounds();
            // The colours are filled once at time zero so the mesh is never shown without vertex
            // colours.
            TwinkleStars(0f);
        }

        // Opacity animated by a sine wave on each star.
        void TwinkleStars(float time)
        {
            // Nothing happens until BuildStarMesh has made the mesh and its arrays.
            if (!_starMesh || _starCols == null) return;
            Color[] tint = { new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.9f, 0.92f, 1f) };
            for (int i = 0; i < _starPhase.Length; i++)
            {
                // raw runs 0 to 1; squaring it keeps stars dim most of the cycle with short bright
                // peaks.
                float raw = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                // With base 0.8 and starBrightness 1, brightness ranges from 0.8 × 0.25 = 0.2 at
                // raw 0 up to 0.8 at raw 1.
                float bri = _starBase[i] * (0.25f + 0.75f * raw * raw) * starBrightness;
                // Stars cycle through three tints by index, so every third star shares a colour.
                Color t = tint[i % tint.Length];
                Color32 c = new Color32((byte)(t.r * 255f), (byte)(t.g * 255f), (byte)(t.b * 255f),
                    (byte)(Mathf.Clamp01(bri) * 255f));
                // All four corners of a star's quad get one colour, so each star is evenly tinted.
                _starCols[i * 4] = _starCols[i * 4 + 1] = _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = c;
            }
            _starMesh.colors32 = _starCols;
        }

        // ---- lighting --------------------------------------------------------

        void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            var go = Node(objName, parent, true);
            bool fresh = _fresh;
            var L = Get<Light>(go);
            if (fresh)
            {
                // Position and light settings are set only on a new node; a reused light keeps
                // where it was.
                go.transform.localPosition = pos;
                L.type = LightType.Point;
                L.color = c;
                L.shadows = LightShadows.None;
            }
            _lights.Add(new StageLight
            {
                light = L,
                local = go.transform.localPosition.magnitude,
                strength = strength
            });
        }

        void UpdateWidths(float scale)
        {
            foreach (var pair in _widths)
            {
                // Destroyed renderers fail the Unity null check and are skipped but left in the
                // list.
                if (pair.Key is TrailRenderer tr && tr)
                    tr.widthMultiplier = pair.Value * scale;
                else if (pair.Key is LineRenderer lr && lr)
                    lr.widthMultiplier = pair.Value * scale;
            }
        }

        void UpdateLights(float scale)
        {
            foreach (var sl in _lights)
            {
                if (!sl.light) continue;
                // Point-light strength scales with the square of the distance.
                float local = Mathf.Max(0.01f, sl.local * scale);
                // With local 2 and scale 1.5 the distance is 3, giving a range of 9 and an
                // intensity of strength × lightIntensity × 9.
                sl.light.range = local * 3f;
                sl.light.intensity = sl.strength * lightIntensity * local * local;
            }
        }

        /// <summary>Turn every billboarded label to face the camera.</summary>
        void FaceCamera()
        {
            // Labels are left as they are when there is no camera.
            var cam = Cam;
            if (!cam) return;
            var rot = cam.transform.rotation;
            // Walk backwards so a missing piece can be removed from the list straight away.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                var t = _billboards[i];
                if (!t)
                {
                    _billboards.RemoveAt(i);
                    continue;
                }
                // Inactive labels stay in the list but are not turned until they are shown again.
                if (t.gameObject.activeInHierarchy) t.rotation = rot;
            }
        }

        // ---- meshes ----------------------------------------------------------

        static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            // The grid holds one extra row and column so the seam and poles have their own
            // vertices with matching UVs; 96 × 64 segments give 97 × 65 = 6305 vertices.
            var v = new Vector3[(lat + 1) * (lon + 1)];
            var n = new Vector3[v.Length];
            var u = new Vector2[v.Length];
            for (int y = 0; y <= lat; y++)
            {
                float fy = (float)y / lat;
                float ang = fy * Mathf.PI;
                for (int x = 0; x <= lon; x++)
                {
                    float fx = (float)x / lon;
                    float lo = fx * Mathf.PI * 2f;
                    var p = new Vector3(Mathf.Sin(ang) * Mathf.Cos(lo),
                                        Mathf.Cos(ang),
                                        Mathf.Sin(ang) * Mathf.Sin(lo));
                    int i = y * (lon + 1) + x;
                    // Positions are halved for a unit-diameter sphere; inside domes get inward
                    // normals and V is flipped so row 0 maps to the top of the texture.
                    v[i] = p * 0.5f; n[i] = inside ? -p : p; u[i] = new Vector2(fx, 1f - fy);
                }
            }
            var tris = new List<int>(lat * lon * 6);
            for (int y = 0; y < lat; y++)
                for (int x = 0; x < lon; x++)
                {
                    int a = y * (lon + 1) + x, b = a + (lon + 1);
                    // Inside domes reverse the triangle winding so their faces point toward the
                    // centre and can be seen from within.
                    if (inside)
                    {
                        tris.Add(a); tris.Add(b); tris.Add(a + 1);
                        tris.Add(b); tris.Add(b + 1); tris.Add(a + 1);
                    }
                    else
                    {
                        tris.Add(a); tris.Add(a + 1); tris.Add(b);
                        tris.Add(b); tris.Add(a + 1); tris.Add(b + 1);
                    }
                }
            var m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = v, normals = n, uv = u };
            m.SetTriangles(tris, 0);
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        static Mesh GradientDome(Color top, Color bottom)
        {
            // The dome is an inside-facing sphere, so its colours are seen from the lab in the
            // middle.
            var m = BuildSphere(96, 64, true);
            var v = m.vertices;
            var c = new Color[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                // The middle of the lab stays brighter than the top and foot.
                float t = Mathf.Clamp01(v[i].y * 0.85f + 0.5f);
                // Smootherstep (6t⁵ − 15t⁴ + 10t³) flattens the ends of the blend; at y = 0, t is
                // 0.5 and the vertex gets exactly the middle colour.
                t = t * t * t * (t * (t * 6f - 15f) + 10f);
                // The middle colour is 55% of the way from bottom to top and brightened by 8%,
                // which is what lifts the band around the horizon.
                Color mid = Color.Lerp(bottom, top, 0.55f) * 1.08f;
                c[i] = t < 0.5f ? Color.Lerp(bottom, mid, t * 2f) : Color.Lerp(mid, top, (t - 0.5f) * 2f);
                c[i].a = 1f;
            }
            m.colors = c;
            m.name = "IsoGradientDome";
            return m;
        }

        static Mesh BuildQuad()
        {
            // A unit quad centred on the origin in the XY plane, facing along Z.
            var m = new Mesh { name = "IsoQuad" };
            m.vertices = new[]
            {
                new Vector3(-0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0),
                new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0)
            };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        static Mesh BuildCone()
        {
            var v = new List<Vector3>();
            var t = new List<int>();
            int seg = 24;
            for (int i = 0; i < seg; i++)
            {
                float a0 = i / (float)seg * Mathf.PI * 2f;
                float a1 = (i + 1) / (float)seg * Mathf.PI * 2f;
                var p0 = new Vector3(Mathf.Cos(a0) * 0.5f, 0f, Mathf.Sin(a0) * 0.5f);
                var p1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0f, Mathf.Sin(a1) * 0.5f);
                var apex = new Vector3(0f, 1f, 0f);
                int b = v.Count;
                // Every triangle has its own vertices, so RecalculateNormals gives flat shading
                // and hard edges instead of smoothed ones.
                v.Add(p0); v.Add(apex); v.Add(p1);
                t.Add(b); t.Add(b + 1); t.Add(b + 2);
                b = v.Count;
                v.Add(p0); v.Add(p1); v.Add(Vector3.zero);
                t.Add(b); t.Add(b + 1); t.Add(b + 2);
            }
            var m = new Mesh { name = "IsoCone" };
            m.SetVertices(v);
            m.SetTriangles(t, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        static Mesh RoundBox(float w, float h, float d, float r)
        {
            var v = new List<Vector3>();
            var n = new List<Vector3>();
            var t = new List<int>();
            // c is the half-size of the inner box whose corners the rounding radius wraps around;
            // with w = 2 and r = 0.2, c.x is 0.8.
            var c = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);
            Vector3[] dirs =
            {
                Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back
            };
            int segs = 24;
            foreach (var dir in dirs)
            {
                // u is dir with its components rotated, and w2 is the third axis, so each face
                // gets two in-plane directions.
                var u = new Vector3(dir.y, dir.z, dir.x);
                var w2 = Vector3.Cross(dir, u);
                int baseIdx = v.Count;
                for (int j = 0; j <= segs; j++)
                    for (int i = 0; i <= segs; i++)
                    {
                        // Each face is a (segs + 1)² grid on the unit cube face, with coordinates
                        // −1..1 along both in-plane axes.
                        var p = dir + u * (j / (float)segs * 2f - 1f) + w2 * (i / (float)segs * 2f - 1f);
                        var pp = new Vector3(p.x * (w * 0.5f), p.y * (h * 0.5f), p.z * (d * 0.5f));
                        // Clamping to the inner box and pushing out by r along the offset gives
                        // flat faces, rounded edges and spherical corners from one rule.
                        var core = new Vector3(Mathf.Clamp(pp.x, -c.x, c.x), Mathf.Clamp(pp.y, -c.y, c.y),
                                               Mathf.Clamp(pp.z, -c.z, c.z));
                        var off = pp - core;
                        // If a point lands inside the inner box the offset is zero and has no
                        // direction, so the face direction is used as its normal instead.
                        var nn = off.sqrMagnitude > 1e-8f ? off.normalized : dir;
                        v.Add(core + nn * r); n.Add(nn);
                    }
                for (int j = 0; j < segs; j++)
                    for (int i = 0; i < segs; i++)
                    {
                        int a = baseIdx + j * (segs + 1) + i;
                        t.Add(a); t.Add(a + segs + 1); t.Add(a + 1);
                        t.Add(a + 1); t.Add(a + segs + 1); t.Add(a + segs + 2);
                    }
            }
            // Six faces of 25 × 25 vertices give 3750 vertices; the index format is set to 32
            // bits.
            var m = new Mesh { name = "IsoGlassBox", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(t, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>A soft white glow that fades to transparent toward its edge.</summary>
        static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoGlow" };
            var px = new Color[size * size];
            // max is the distance from the centre to an edge pixel; a size of 64 gives 31.5.
            float max = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // Distance is normalised so the edge is 1, and corners beyond it clamp to 1
                    // and become fully transparent.
                    float d = Mathf.Clamp01(Mathf.Sqrt((x - max) * (x - max) + (y - max) * (y - max)) / max);
                    // Alpha falls off as (1 − d)^2.2, so at half distance it is about 0.22.
                    float a = Mathf.Pow(1f - d, 2.2f);
                    px[y * size + x] = new Color(1f, 1f, 1f, a);
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>A tube that runs along an ellipse in the XZ plane.</summary>
        static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            // seg + 1 rings are made so the last ring repeats the first, closing the loop without
            // wrapping indices along the path.
            var v = new Vector3[(seg + 1) * sides];
            var n = new Vector3[v.Length];
            for (int i = 0; i <= seg; i++)
            {
                float a = (i / (float)seg) * Mathf.PI * 2f;
                Vector3 center = new Vector3(rx * Mathf.Cos(a), 0f, rz * Mathf.Sin(a));
                // The tangent comes from the ellipse's derivative; for a circle (rx = rz) it is
                // just the direction of travel.
                Vector3 tangent = new Vector3(-rx * Mathf.Sin(a), 0f, rz * Mathf.Cos(a)).normalized;
                Vector3 axis = Vector3.Cross(Vector3.up, tangent).normalized;
                for (int j = 0; j < sides; j++)
                {
                    float b = (j / (float)sides) * Mathf.PI * 2f;
                    // The cross-section circle lies in the plane of world up and the horizontal
                    // axis across the path, so the tube is round no matter where it is on the
                    // ellipse.
                    Vector3 dirLocal = (Vector3.up * Mathf.Cos(b) + axis * Mathf.Sin(b));
                    v[i * sides + j] = center + dirLocal * thick;
                    n[i * sides + j] = dirLocal;
                }
            }
            var tris = new List<int>(seg * sides * 6);
            for (int i = 0; i < seg; i++)
                for (int j = 0; j < sides; j++)
                {
                    // Around the tube the side index wraps with modulo, so the last side joins
                    // back to the first.
                    int a = i * sides + j, a2 = i * sides + (j + 1) % sides;
                    int b = a + sides, b2 = a2 + sides;
                    tris.Add(a); tris.Add(b); tris.Add(a2);
                    tris.Add(a2); tris.Add(b); tris.Add(b2);
                }
            var m = new Mesh { name = "IsoRing", vertices = v, normals = n };
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        // ---- molecules -------------------------------------------------------

        /// <summary>Atom centres for a molecule, one per symbol in order: first is the
        /// centre, the rest orbit it.</summary>
        static Vector3[] MolLayout(IList<string> atoms)
        {
            int n = atoms.Count;
            var p = new Vector3[n];
            // One atom or none sits at the origin; no layout is needed.
            if (n <= 1) return p;

            // The distance to each atom scales with each element's radius, so
            // molecules arrange themselves from what they are made of.
            float centre = ElRad(atoms[0]) * 0.55f;

            if (n == 2)
            {
                // A two-atom molecule is centred between its atoms, with the bond length at 0.42
                // times the sum of their radii.
                float d = (ElRad(atoms[0]) + ElRad(atoms[1])) * 0.42f;
                p[0] = new Vector3(-d * 0.5f, 0f, 0f);
                p[1] = new Vector3(d * 0.5f, 0f, 0f);
                return p;
            }

            for (int i = 1; i < n; i++)
            {
                // Each outer atom sits at the centre atom's scaled radius plus its own, so larger
                // atoms are placed farther out.
                float r = centre + ElRad(atoms[i]) * 0.45f;
                Vector3 dir;
                if (n == 3)
                {
                    // Carbon: a line; anything else: the familiar water angle.
                    bool lin = atoms[0] == "C";
                    // For a non-carbon centre the two atoms are ±52° from straight down, about
                    // 104° apart.
                    float a = (lin ? 90f : 52f) * Mathf.Deg2Rad * (i == 1 ? -1 : 1);
                    dir = lin ? new Vector3(i == 1 ? -1 : 1, 0f, 0f)
                              : new Vector3(Mathf.Sin(a), -Mathf.Cos(a), 0f);
                }
                else if (n == 4)
                {
                    // With four atoms the three outer ones take the PYR directions in order.
                    dir = PYR[(i - 1) % 3];
                }
                else
                {
                    // From five atoms up the outer ones cycle through four T4 directions, so a
                    // sixth outer atom reuses the first direction.
                    dir = T4[(i - 1) % 4];
                }
                p[i] = dir * r;
            }
            return p;
        }

        /// <summary>One molecule: a sphere for each atom of the parsed formula, arranged by
        /// MolLayout. Nothing is hand-placed per molecule.</summary>
        Transform Molecule(Transform parent, string objName, IList<string> atoms, float scale, Vector3 pos)
        {
            // The molecule root is made with keep false, and its position and scale are set on
            // every call.
            var t = Node(objName, parent, false).transform;
            t.localPosition = pos;
            t.localScale = Vector3.one * scale;
            var p = MolLayout(atoms);
            for (int i = 0; i < atoms.Count; i++)
            {
                Color c = ElColor(atoms[i]);
                // Each atom is named as its symbol, a space and a 1-based index, like "O 1";
                // MolGlow depends on this to read the symbol back.
                Orb(t, atoms[i] + " " + (i + 1), p[i], ElRad(atoms[i]) * 0.5f, c, c * 0.12f);
            }
            return t;
        }

        static float MolSize(IList<string> atoms)
        {
            var p = MolLayout(atoms);
            float r = 0f;
            for (int i = 0; i < atoms.Count; i++)
                r = Mathf.Max(r, p[i].magnitude + ElRad(atoms[i]) * 0.5f);
            return r;
        }

        // ---- reusable-node helpers ---------------------------------------

        /// <summary>Destroys a node that is no longer part of the build.</summary>
        static void Wipe(ref Transform t)
        {
            // Passed by ref so the caller's own field is cleared along with the destroyed object.
            if (t) Zap(t.gameObject);
            t = null;
        }

        /// <summary>Position of item i in a grid whose short last row stays centred.</summary>
        static Vector3 Slot(int i, int count, int cols, float gap, Vector3 centre)
        {
            // Columns are clamped to 1..count, so a count of 0 still gives one column and no
            // division by zero.
            cols = Mathf.Max(1, Mathf.Min(cols, count));
            int rows = Mathf.CeilToInt(count / (float)cols);
            int col = i % cols, row = i / cols;
            // Only the last row can be short; it counts its own items so they are centred rather
            // than left-aligned.
            int inRow = (row == rows - 1) ? count - row * cols : cols;
            // With count 5 and 3 columns, item 3 starts the second row of 2, so x = −0.5 gap and y
            // = −0.5 gap.
            float x = (col - (inRow - 1) * 0.5f) * gap;
            float y = ((rows - 1) * 0.5f - row) * gap;
            return centre + new Vector3(x, y, 0f);
        }

        /// <summary>Lights up every atom of a molecule at once, for when one of its names
        /// is picked.</summary>
        void MolGlow(Transform mol, float k)
        {
            if (!mol) return;
            // The true argument includes inactive atoms, so hidden ones are recoloured too.
            foreach (var mr in mol.GetComponentsInChildren<MeshRenderer>(true))
            {
                // The element symbol is read from the atom's name up to its first space, matching
                // the names Molecule gives.
                Color c = ElColor(mr.gameObject.name.Split(' ')[0]);
                Tint(mr, c, c * (0.12f + k));
            }
        }

        /// <summary>Formula text as MineralContent formats it.</summary>
        static string Formula(string f) => MineralContent.F(f);

        // ---- ore hunt --------------------------------------------------------

        /// <summary>Drops every stored reference to the rocks and controls of the ore hunt.</summary>
        void ClearOresRefs()
        {
            // Lists are cleared rather than replaced, so any other holder of the same list objects
            // sees them emptied.
            _orRoot = _orLens = _orIngot = null;
            _orRocks.Clear();
            _orHome.Clear();
            _orCrust.Clear();
            _orIngotR = null;
            _orTitle = _orIngotL = null;
            _orPick = _orYesNo = null;
            _orMsg = _orCount = null;
            _orDecide = null;
            _orAsk = null;
        }
    }
}
