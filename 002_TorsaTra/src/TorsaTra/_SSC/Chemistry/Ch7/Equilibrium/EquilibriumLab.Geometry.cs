/*
 * Builds the lab's visual scene pieces: text labels, glowing rings, line and trail renderers,
 * point lights, a gradient backdrop dome with a twinkling star field, and procedural meshes and a
 * glow texture. The creator methods share one pattern: call Node, read _fresh straight after it,
 * and apply one-time setup only when that flag is set. Each creator also registers what it made in
 * shared lists. FaceCamera, UpdateWidths and UpdateLights later walk _billboards, _widths and
 * _lights to turn labels toward the camera and rescale line widths and lights by the stage scale.
 * The static builders return new meshes or a texture, several of which are handed to Persist under
 * string keys built from their parameters.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityEngine.UI;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch7.Equilibrium
{
    public partial class EquilibriumLab : MonoBehaviour
    {
        /// <summary>
        /// Style, font and text are applied only to a freshly made label, so calling this again
        /// with a different text or color leaves an existing label unchanged; use SetLabel to
        /// change those.
        /// </summary>
        TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            // _fresh is captured right after Node, before any other call can change it, because it
            // describes this node.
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
                // The text box scales with font size: size 2 gives a 12 by 2.4 rect, and with
                // NoWrap plus Overflow longer text simply spills past it.
                t.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                t.text = P(text);
                var mr = t.GetComponent<MeshRenderer>();
                if (mr) mr.shadowCastingMode = ShadowCastingMode.Off;
            }
            // Every label joins _billboards so FaceCamera keeps it turned toward the camera.
            _billboards.Add(go.transform);
            return t;
        }

        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            // The Unity bool check returns early for both a null and a destroyed label.
            if (!t) return;
            t.text = P(text);
            t.color = c;
        }

        // ================= geometry =================
        GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            // fresh must be read here, because the following Node call for the glow child runs
            // after it and this flag must describe the ring itself.
            var go = Node(objName, parent, keep); bool fresh = _fresh;
            var f = Get<MeshFilter>(go); var mr = Get<MeshRenderer>(go);
            var glow = Node("Ring Glow", go.transform, keep);
            var gf = Get<MeshFilter>(glow); var gmr = Get<MeshRenderer>(glow);
            // An existing ring returns as is, so new r, thick or c values have no effect on it.
            if (!fresh) return go;
            // The key encodes radius in thousandths and thickness in ten-thousandths, so r = 1.25
            // and thick = 0.02 give "1250_200".
            string key = Mathf.RoundToInt(r * 1000).ToString() + "_" + Mathf.RoundToInt(thick * 10000).ToString();
            // A 360-segment, 12-sided tube gives 361 × 12 = 4332 vertices.
            f.sharedMesh = Persist("mesh_tube_" + key, () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            // The glow is the same ring path with a tube 4.5 times thicker and fewer sides, drawn
            // around the solid ring.
            gf.sharedMesh = Persist("mesh_tubeglow_" + key, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            // Glow alpha is 0.16 × glowStrength clamped to 0..1: strength 3 gives 0.48, and
            // anything from 6.25 up gives full opacity.
            gmr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            gmr.shadowCastingMode = ShadowCastingMode.Off; gmr.receiveShadows = false;
            return go;
        }

        LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            var go = Node(objName, parent, keep); bool fresh = _fresh;
            var lr = Get<LineRenderer>(go);
            if (fresh)
            {
                // Local space means positions written later are relative to this object, so the
                // line moves and scales with its parent.
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4;
                lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View;
                lr.shadowCastingMode = ShadowCastingMode.Off; lr.receiveShadows = false;
                // The line starts empty; callers must set positionCount and positions before
                // anything draws.
                lr.positionCount = 0;
            }
            // Only the base width is stored here; the visible width is set later by UpdateWidths
            // as width × stage scale.
            _widths.Add(new KeyValuePair<Component, float>(lr, width));
            return lr;
        }

        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // Freshness is judged by whether a TrailRenderer already existed before Get, not by
            // _fresh, since no Node is created here.
            bool fresh = !go.GetComponent<TrailRenderer>();
            var tr = Get<TrailRenderer>(go);
            if (fresh)
            {
                tr.sharedMaterial = LineMat;
                tr.time = 0.45f; tr.minVertexDistance = 0.01f;
                // Width tapers from full at the head to zero at the tail, and alpha fades from 0.7
                // to 0 over the same 0.45 s life.
                tr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                var grad = new Gradient();
                grad.SetKeys(new[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) }, new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                tr.colorGradient = grad;
                tr.numCapVertices = 4;
                tr.alignment = LineAlignment.View;
                tr.shadowCastingMode = ShadowCastingMode.Off; tr.receiveShadows = false;
            }
            // Trails emit only in play mode, so edit-mode rebuilds leave no streaks.
            tr.emitting = Application.isPlaying;
            _widths.Add(new KeyValuePair<Component, float>(tr, width));
            return tr;
        }

        // ---- building blocks ----
        void BuildBackdrop(Transform parent)
        {
            var bg = Node("Backdrop", parent, keep: true); bool fresh = _fresh;
            var mf = Get<MeshFilter>(bg); var mr = Get<MeshRenderer>(bg);
            // Materials and scale are reapplied for a new node or when _upgrade is set, while the
            // dome mesh below is reassigned on every call.
            bool needMats = fresh || _upgrade;
            if (needMats)
            {
                // The sphere mesh has radius 0.5, so scale 260 gives a dome of radius 130 that
                // encloses the stars placed 70 to 120 units out.
                bg.transform.localScale = Vector3.one * 260f;
                // Render queue 2990 sits just below Unity's default transparent queue of 3000.
                mr.sharedMaterial = Persist("mat_backdrop_gradient", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990 });
                mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            }
            var topC = backgroundTop;
            var botC = backgroundBottom;
            // The mesh key includes both colors, so changing backgroundTop or backgroundBottom
            // selects a different dome mesh.
            mf.sharedMesh = Persist("mesh_dome_" + Key(topC) + "_" + Key(botC), () => GradientDome(topC, botC));
            bg.SetActive(showBackdrop);

            var starsGo = Node("Stars", parent, keep: true); bool starsFresh = _fresh;
            var smf = Get<MeshFilter>(starsGo); var smr = Get<MeshRenderer>(starsGo);
            if (starsFresh)
            {
                smr.sharedMaterial = Persist("mat_stars", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoStars", mainTexture = GlowTex });
                smr.shadowCastingMode = ShadowCastingMode.Off; smr.receiveShadows = false;
            }
            // The star mesh and its per-star arrays are rebuilt on every call, while the stars
            // material is set only for a new node.
            BuildStarMesh();
            smf.sharedMesh = _starMesh;
            starsGo.SetActive(showStars);
        }

        void BuildStarMesh()
        {
            // 650 stars at 4 vertices each give 2600 vertices and 3900 triangle indices.
            const int n = 650;
            // A fixed seed repeats the same random sequence, so each rebuild places the stars
            // identically.
            var rnd = new System.Random(23);
            var v = new Vector3[n * 4]; var uv = new Vector2[n * 4]; var tri = new int[n * 6];
            _starCols = new Color32[n * 4];
            _starPhase = new float[n]; _starSpeed = new float[n]; _starBase = new float[n];
            for (int i = 0; i < n; i++)
            {
                float a = (float)rnd.NextDouble() * Mathf.PI * 2f;
                // Taking acos of a uniform value in -1..1 spreads the polar angle so stars cover
                // the sphere evenly instead of bunching at the poles.
                float b = Mathf.Acos(2f * (float)rnd.NextDouble() - 1f);
                float d = 70f + (float)rnd.NextDouble() * 50f;
                var c = new Vector3(Mathf.Sin(b) * Mathf.Cos(a), Mathf.Cos(b), Mathf.Sin(b) * Mathf.Sin(a)) * d;
                // Each star quad faces the origin; a fallback axis replaces up when the normal is
                // nearly vertical, otherwise the cross product would approach zero.
                var n3 = -c.normalized;
                var up = Mathf.Abs(n3.y) < 0.9f ? Vector3.up : Vector3.right;
                var r = Vector3.Cross(n3, up).normalized;
                var u = Vector3.Cross(n3, r);
                float s = rnd.NextDouble() < 0.08 ? 0.55f + (float)rnd.NextDouble() * 0.35f : 0.18f + (float)rnd.NextDouble() * 0.22f; // mostly tiny pinpricks, a few bright ones
                // Corners run bottom-left, top-left, top-right, bottom-right, matching the UVs and
                // the two triangles below.
                v[i * 4] = c - r * s - u * s; v[i * 4 + 1] = c - r * s + u * s; v[i * 4 + 2] = c + r * s + u * s; v[i * 4 + 3] = c + r * s - u * s;
                uv[i * 4] = new Vector2(0, 0); uv[i * 4 + 1] = new Vector2(0, 1); uv[i * 4 + 2] = new Vector2(1, 1); uv[i * 4 + 3] = new Vector2(1, 0);
                tri[i * 6] = i * 4; tri[i * 6 + 1] = i * 4 + 1; tri[i * 6 + 2] = i * 4 + 2; tri[i * 6 + 3] = i * 4; tri[i * 6 + 4] = i * 4 + 2; tri[i * 6 + 5] = i * 4 + 3;
                _starPhase[i] = (float)rnd.NextDouble() * Mathf.PI * 2f;
                _starSpeed[i] = 0.6f + (float)rnd.NextDouble() * 2.6f;      // rad/s (~0.1 → 0.5 Hz)
                _starBase[i] = 0.35f + (float)rnd.NextDouble() * 0.65f;     // some stars are dimmer, some bright
            }
            // Vertex colors are not set here; TwinkleStars(0) fills them so the mesh is complete
            // before the first frame.
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = v; _starMesh.uv = uv; _starMesh.triangles = tri;
            _starMesh.RecalculateBounds();
            TwinkleStars(0f);
        }

        void TwinkleStars(float time)
        {
            // Returns until BuildStarMesh has created both the mesh and the color array.
            if (!_starMesh || _starCols == null) return;
            var tints = StarTints;
            for (int i = 0; i < _starPhase.Length; i++)
            {
                // s runs 0..1; with base 0.8 the alpha peaks at 0.8 × starBrightness when s = 1
                // and drops to 0.2 × starBrightness when s = 0.
                float s = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                float b = _starBase[i] * (0.25f + 0.75f * s * s) * starBrightness; // dim when low, bright near the peak
                // Tints cycle by star index, so StarTints needs at least three entries.
                var tint = tints[i % 3];
                var col = new Color32((byte)(tint.r * 255), (byte)(tint.g * 255), (byte)(tint.b * 255), (byte)(Mathf.Clamp01(b) * 255));
                // All four corners share one color so each quad fades as a whole.
                _starCols[i * 4] = _starCols[i * 4 + 1] = _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = col;
            }
            _starMesh.colors32 = _starCols;
        }

        void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            var go = Node(objName, parent, keep: true); bool fresh = _fresh;
            var l = Get<Light>(go);
            if (fresh)
            {
                // Position and light settings apply only to a new light, but its distance from the
                // parent's origin is read on every call.
                go.transform.localPosition = pos;
                l.type = LightType.Point; l.color = c; l.shadows = LightShadows.None;
            }
            // intensity/range scale with the stage (~ scale²).
            _lights.Add(new StageLight { light = l, local = go.transform.localPosition.magnitude, strength = strength });
        }

        void UpdateWidths(float scale)
        {
            foreach (var kv in _widths)
            {
                // Each type test also checks the Unity bool, so destroyed renderers are skipped
                // instead of throwing.
                if (kv.Key is TrailRenderer t && t) t.widthMultiplier = kv.Value * scale;
                else if (kv.Key is LineRenderer lr && lr) lr.widthMultiplier = kv.Value * scale;
            }
        }

        void UpdateLights(float scale)
        {
            foreach (var sl in _lights)
            {
                if (!sl.light) continue;
                // d is the light's scaled distance from the stage origin, floored at 0.01: local 2
                // at scale 1.5 gives d = 3, range 9 and intensity strength × lightIntensity × 9.
                float d = Mathf.Max(0.01f, sl.local * scale);
                sl.light.range = d * 3f;
                sl.light.intensity = sl.strength * lightIntensity * d * d;
            }
        }

        void FaceCamera()
        {
            var cam = Cam;
            if (!cam) return;
            var rot = cam.transform.rotation;
            // The loop walks backward so RemoveAt on destroyed entries does not skip the next
            // item.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                var t = _billboards[i];
                if (!t) { _billboards.RemoveAt(i); continue; }
                // Inactive labels are left alone; they snap to the camera once they become active
                // again.
                if (t.gameObject.activeInHierarchy) t.rotation = rot;
            }
        }

        // ---- mesh builders ----
        static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            // The grid holds (lat + 1) × (lon + 1) vertices, with the seam column duplicated so U
            // runs fully from 0 to 1; 96 × 64 gives 6305.
            var v = new Vector3[(lat + 1) * (lon + 1)]; var n = new Vector3[v.Length]; var uv = new Vector2[v.Length];
            // Points lie on a sphere of radius 0.5; inside flips only the normals here, and the
            // winding is flipped below.
            for (int y = 0; y <= lat; y++) for (int x = 0; x <= lon; x++) { float u = (float)x / lon, w = (float)y / lat, ph = w * Mathf.PI, th = u * Mathf.PI * 2f; var p = new Vector3(Mathf.Sin(ph) * Mathf.Cos(th), Mathf.Cos(ph), Mathf.Sin(ph) * Mathf.Sin(th)); int i = y * (lon + 1) + x; v[i] = p * 0.5f; n[i] = inside ? -p : p; uv[i] = new Vector2(u, 1f - w); }
            var tris = new List<int>(lat * lon * 6);
            // The reversed index order for inside makes the faces visible from within the sphere.
            for (int y = 0; y < lat; y++) for (int x = 0; x < lon; x++) { int a = y * (lon + 1) + x, b = a + lon + 1; if (inside) { tris.Add(a); tris.Add(b); tris.Add(a + 1); tris.Add(b); tris.Add(b + 1); tris.Add(a + 1); } else { tris.Add(a); tris.Add(a + 1); tris.Add(b); tris.Add(b); tris.Add(a + 1); tris.Add(b + 1); } }
            var m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = v, normals = n, uv = uv };
            // Tangents are computed after vertices, normals and UVs are all set, since they depend
            // on them.
            m.SetTriangles(tris, 0); m.RecalculateTangents(); m.RecalculateBounds();
            return m;
        }

        static Mesh GradientDome(Color top, Color bottom)
        {
            var m = BuildSphere(96, 64, inside: true);
            var v = m.vertices; var c = new Color[v.Length];
            // y spans -0.5..0.5, so t spans 0.075..0.925 before the smootherstep curve; at the
            // horizon y = 0 gives t = 0.5, the brightened midpoint color, while the bottom pole
            // gets about 0.004, almost pure bottom.
            for (int i = 0; i < v.Length; i++) { float t = Mathf.Clamp01(v[i].y * 0.85f + 0.5f); t = t * t * t * (t * (t * 6 - 15) + 10); var mid = Color.Lerp(bottom, top, 0.55f) * 1.08f; c[i] = t < 0.5f ? Color.Lerp(bottom, mid, t * 2f) : Color.Lerp(mid, top, (t - 0.5f) * 2f); c[i].a = 1f; }
            m.colors = c; m.name = "IsoGradientDome";
            return m;
        }

        /// <summary>
        /// A unit quad centered on the origin in the XY plane, using the same corner order as the
        /// star quads.
        /// </summary>
        static Mesh BuildQuad()
        {
            var m = new Mesh { name = "IsoQuad" };
            m.vertices = new[] { new Vector3(-.5f, -.5f), new Vector3(-.5f, .5f), new Vector3(.5f, .5f), new Vector3(.5f, -.5f) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        static Mesh BuildCone()
        {
            const int sides = 24;
            var verts = new List<Vector3>(); var tris = new List<int>();
            for (int i = 0; i < sides; i++)
            {
                float a = i / (float)sides * Mathf.PI * 2f, b = (i + 1) / (float)sides * Mathf.PI * 2f;
                var p0 = new Vector3(Mathf.Cos(a) * 0.5f, 0f, Mathf.Sin(a) * 0.5f);
                var p1 = new Vector3(Mathf.Cos(b) * 0.5f, 0f, Mathf.Sin(b) * 0.5f);
                var pt = new Vector3(0f, 1f, 0f);
                int i0 = verts.Count;
                // Side and base triangles each get their own vertices, so RecalculateNormals gives
                // flat faceted shading rather than smoothed edges.
                verts.Add(p0); verts.Add(pt); verts.Add(p1);
                tris.Add(i0); tris.Add(i0 + 1); tris.Add(i0 + 2);
                i0 = verts.Count;
                verts.Add(p0); verts.Add(p1); verts.Add(Vector3.zero);
                tris.Add(i0); tris.Add(i0 + 1); tris.Add(i0 + 2);
            }
            var mesh = new Mesh { name = "IsoCone" };
            mesh.SetVertices(verts); mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals(); mesh.RecalculateBounds();
            return mesh;
        }

        static Mesh RoundBox(float w, float h, float d, float r)
        {
            var verts = new List<Vector3>();
            var normals = new List<Vector3>();
            var tris = new List<int>();
            // half is the inner box the corners round around; it stays non-negative only while r
            // is at most half of each of w, h and d.
            var half = new Vector3(w * .5f - r, h * .5f - r, d * .5f - r);
            var axes = new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            const int seg = 24;
            foreach (var n in axes)
            {
                // For the six unit axes, this permutation plus the cross product yields two axes
                // spanning the face: for right, u is forward and m is down.
                var u = new Vector3(n.y, n.z, n.x); var m = Vector3.Cross(n, u);
                int baseIdx = verts.Count;
                for (int j = 0; j <= seg; j++) for (int i = 0; i <= seg; i++)
                    {
                        var p = n + u * (j / (float)seg * 2f - 1f) + m * (i / (float)seg * 2f - 1f);
                        var bp = new Vector3(p.x * (w * .5f), p.y * (h * .5f), p.z * (d * .5f));
                        // Clamping to the inner box and pushing out by r along the offset rounds
                        // the edges and corners; flat-face points have a zero offset and keep the
                        // face normal n.
                        var c = new Vector3(Mathf.Clamp(bp.x, -half.x, half.x), Mathf.Clamp(bp.y, -half.y, half.y), Mathf.Clamp(bp.z, -half.z, half.z));
                        var out2 = bp - c; var no = out2.sqrMagnitude > 1e-8f ? out2.normalized : n;
                        verts.Add(c + no * r); normals.Add(no);
                    }
                for (int j = 0; j < seg; j++) for (int i = 0; i < seg; i++)
                    {
                        int r0 = baseIdx + j * (seg + 1) + i;
                        tris.Add(r0); tris.Add(r0 + seg + 1); tris.Add(r0 + 1);
                        tris.Add(r0 + 1); tris.Add(r0 + seg + 1); tris.Add(r0 + seg + 2);
                    }
            }
            var mesh = new Mesh { name = "IsoGlassBox", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            mesh.SetVertices(verts); mesh.SetNormals(normals); mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoGlow" };
            var cols = new Color[size * size];
            float c = (size - 1) * .5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // d is the distance from the center normalized by the half-width, so corner
                    // pixels past the inscribed circle clamp to 1 and get zero alpha.
                    float d = Mathf.Clamp01(Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c);
                    // The 2.2 power makes a soft falloff: with size 64, a pixel 15.75 from center
                    // has d = 0.5 and alpha about 0.22.
                    float a = Mathf.Pow(1f - d, 2.2f);
                    cols[y * size + x] = new Color(1f, 1f, 1f, a);
                }
            tex.SetPixels(cols);
            // The texture is uploaded without mipmaps and stays readable on the CPU.
            tex.Apply(false, false);
            return tex;
        }

        static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            // Row j = seg repeats the angle of row 0, closing the loop with its own vertices: seg
            // 360 and 12 sides give 4332.
            var verts = new Vector3[(seg + 1) * sides];
            var norms = new Vector3[verts.Length];
            for (int j = 0; j <= seg; j++)
            {
                float a = j / (float)seg * Mathf.PI * 2f;
                var center = new Vector3(rx * Mathf.Cos(a), 0f, rz * Mathf.Sin(a));
                var tang = new Vector3(-rx * Mathf.Sin(a), 0f, rz * Mathf.Cos(a));
                // The cross product of up with the ellipse tangent gives the in-plane outward
                // direction, which with up spans each cross-section circle.
                tang = Vector3.Cross(Vector3.up, tang.normalized); var tG = tang.normalized;
                for (int i = 0; i < sides; i++)
                {
                    float b = i / (float)sides * Mathf.PI * 2f;
                    var rad = Vector3.up * Mathf.Cos(b) + tG * Mathf.Sin(b);
                    verts[j * sides + i] = center + rad * thick;
                    norms[j * sides + i] = rad;
                }
            }
            var tris = new List<int>(seg * sides * 6);
            for (int j = 0; j < seg; j++) for (int i = 0; i < sides; i++)
                {
                    // (i + 1) % sides wraps the last side back to the first, closing each
                    // cross-section without extra vertices.
                    int a = j * sides + i, b = j * sides + (i + 1) % sides, c = a + sides, d = b + sides;
                    tris.Add(a); tris.Add(c); tris.Add(b); tris.Add(b); tris.Add(c); tris.Add(d);
                }
            var mesh = new Mesh { name = "IsoRing", vertices = verts, normals = norms };
            mesh.SetTriangles(tris, 0); mesh.RecalculateBounds();
            return mesh;
        }
        void ClearPanelRefs()
        {
            // Nulls out the cached panel references and empties their collections so a later panel
            // build does not reuse stale entries.
            _eqModes = _eqRxPills = null; _eqGuideText.Clear(); _eqGuideDot.Clear(); _eqChDot.Clear(); _eqChState.Clear(); _eqConcLegend.Clear();
            _eqBook.Clear(); _eqBookGo.Clear(); _eqAsk = null; _eqCatSw = null; _eqYield = null;
            _bHeat = _bCool = _bPress = _bRel = _bAddA = _bAddC = _fAddA = _fAddC = _fReset = null;
        }
    }
}
