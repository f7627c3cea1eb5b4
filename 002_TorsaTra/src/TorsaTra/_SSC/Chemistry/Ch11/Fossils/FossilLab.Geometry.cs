/*
 * Builds and updates the fossil lab's 3D stage and the polymerisation experiment. BuildBackdrop
 * sets up a gradient dome and a starfield; BuildStarMesh fills per-star arrays that TwinkleStars
 * turns into vertex colours on each call. AddLight records lights, and stage widths are kept in
 * _widths, so UpdateLights and UpdateWidths can rescale both for a new world scale. Static
 * builders make spheres, domes, quads, cones, rounded boxes, tube rings and a glow texture.
 * MolLayout positions molecules for Molecule, MolSize and PmBuild. The polymer panel's callbacks
 * write _pmSel, _pmP and _pmTemp, then rebuild monomers or restart through PmBuild and
 * PolymerRestart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    public partial class FossilLab : MonoBehaviour
    {
        #region Stage — backdrop, stars

        /// <summary>
        /// Builds two nodes under parent, a backdrop dome and a star quad mesh. Material, scale and
        /// shadow settings run only on a fresh or upgraded node. Mesh assignment and visibility are
        /// reapplied on every call, so a colour or show-flag change takes effect when the method
        /// runs again.
        /// </summary>
        void BuildBackdrop(Transform parent)
        {
            // Whole-sphere shell inside, vertical gradient.
            var go = Node("Backdrop", parent, true);
            // Read straight after Node, so the flag reflects that Node call.
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // A scale of 260 on the unit-diameter dome gives a radius of 130, outside the star
            // shell's outer radius of 120. Queue 2990 sits just below Unity's Transparent queue of
            // 3000.
            if (fresh || _upgrade) { go.transform.localScale = Vector3.one * 260f; mr.sharedMaterial = Persist("mat_backdrop_gradient", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990 }); mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false; }
            Color top = backgroundTop, bot = backgroundBottom;
            // The persist key includes both colours, so new backdrop colours produce and cache a
            // new dome instead of reusing the old mesh.
            mf.sharedMesh = Persist(("mesh_dome_" + Key(top) + "_" + Key(bot)), () => GradientDome(top, bot));
            go.SetActive(showBackdrop);

            // Twinkling starfield — one small inward-facing quad per star,
            // vertex colours carrying each star's current twinkle.
            var stars = Node("Stars", parent, true);
            // The flag is captured again because the second Node call may set it differently from
            // the backdrop's.
            bool freshS = _fresh;
            var smf = Get<MeshFilter>(stars);
            var smr = Get<MeshRenderer>(stars);
            // Unlike the backdrop, the star material is set only when the node is fresh, not when
            // _upgrade is set.
            if (freshS) { smr.sharedMaterial = Persist("mat_stars", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoStars", mainTexture = GlowTex }); smr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; smr.receiveShadows = false; }
            BuildStarMesh();
            smf.sharedMesh = _starMesh;
            stars.SetActive(showStars);
        }

        /// <summary>
        /// Each call allocates a new mesh and new per-star arrays. TwinkleStars reads these arrays
        /// on later calls.
        /// </summary>
        void BuildStarMesh()
        {
            // A fixed seed gives the same sky layout on every build.
            var rng = new System.Random(23);
            // 650 stars give 2600 vertices and 3900 triangle indices, four corners and two
            // triangles per star.
            int n = 650;
            var verts = new Vector3[n * 4];
            var uv = new Vector2[n * 4];
            var tris = new int[n * 6];
            _starCols = new Color32[n * 4];
            _starPhase = new float[n]; _starSpeed = new float[n]; _starBase = new float[n];
            for (int i = 0; i < n; i++)
            {
                // Random point on a big shell.
                float th = (float)rng.NextDouble() * Mathf.PI * 2f, ph = Mathf.Acos(2f * (float)rng.NextDouble() - 1f);
                // Stars sit between radius 70 and 120, so the shell has depth.
                float rad = 70f + (float)rng.NextDouble() * 50f;
                var c = new Vector3(Mathf.Sin(ph) * Mathf.Cos(th), Mathf.Cos(ph), Mathf.Sin(ph) * Mathf.Sin(th)) * rad;
                var fwd = -c.normalized;
                // When the star direction is nearly vertical (|y| ≥ 0.9), X is used instead of up,
                // so the cross product does not collapse toward zero.
                var right = Vector3.Cross(fwd, Mathf.Abs(fwd.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                var up = Vector3.Cross(fwd, right);
                // s is the half-width of the quad. About 8% of stars are large, 0.55 to 0.90; the
                // rest are 0.18 to 0.40.
                float s = rng.NextDouble() < 0.08 ? 0.55f + (float)rng.NextDouble() * 0.35f : 0.18f + (float)rng.NextDouble() * 0.22f;
                verts[i * 4] = c - right * s - up * s; verts[i * 4 + 1] = c - right * s + up * s;
                verts[i * 4 + 2] = c + right * s + up * s; verts[i * 4 + 3] = c + right * s - up * s;
                uv[i * 4] = new Vector2(0, 0); uv[i * 4 + 1] = new Vector2(0, 1); uv[i * 4 + 2] = new Vector2(1, 1); uv[i * 4 + 3] = new Vector2(1, 0);
                tris[i * 6] = i * 4; tris[i * 6 + 1] = i * 4 + 1; tris[i * 6 + 2] = i * 4 + 2;
                tris[i * 6 + 3] = i * 4; tris[i * 6 + 4] = i * 4 + 2; tris[i * 6 + 5] = i * 4 + 3;
                // The random phase keeps stars from pulsing in step.
                _starPhase[i] = (float)rng.NextDouble() * Mathf.PI * 2f;
                _starSpeed[i] = 0.6f + (float)rng.NextDouble() * 2.6f;  // twinkle rate
                _starBase[i] = 0.35f + (float)rng.NextDouble() * 0.65f;  // star brightness
            }
            // The mesh is created and filled before TwinkleStars runs, because that method returns
            // early while _starMesh is missing.
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = verts; _starMesh.uv = uv; _starMesh.triangles = tris;
            _starMesh.RecalculateBounds();
            // Writes the first colour buffer at time 0, so stars have colours before any
            // frame-time update.
            TwinkleStars(0f);
        }

        // Per-star sine twinkle, cheap enough to run every frame — only the
        // vertex colour buffer is touched.
        void TwinkleStars(float time)
        {
            // Returns early until BuildStarMesh has run.
            if (!_starMesh || _starCols == null) return;
            // Cool -> warm star colour palette, deterministic per star.
            var pal = new[] { new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.9f, 0.92f, 1f) };
            for (int i = 0; i < _starPhase.Length; i++)
            {
                // tw runs from 0 to 1. Squaring it in the next line keeps a star dim for longer
                // than it stays bright.
                float tw = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                // With base 0.8 and starBrightness 1, brightness runs from 0.8×0.25 = 0.2 at tw 0
                // up to 0.8 at tw 1. The clamp below limits alpha when starBrightness pushes it
                // above 1.
                float bri = _starBase[i] * (0.25f + 0.75f * tw * tw) * starBrightness;
                // Colour is chosen by index modulo 3, so a star keeps its palette entry on every
                // call.
                var c = pal[i % 3];
                var col = new Color32((byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255), (byte)(Mathf.Clamp01(bri) * 255));
                _starCols[i * 4] = _starCols[i * 4 + 1] = _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = col;
            }
            // Reassigning the whole colours32 array uploads the changed colours. The vertex
            // positions are never rewritten.
            _starMesh.colors32 = _starCols;
        }
        #endregion

        #region Shared stage helpers

        /// <summary>
        /// The light's settings are written only on a fresh node, but every call adds it to
        /// _lights. Each call therefore adds one more entry.
        /// </summary>
        void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            var go = Node(objName, parent, true);
            bool fresh = _fresh;
            var lt = Get<Light>(go);
            // Shadows are turned off for these point lights.
            if (fresh) { go.transform.localPosition = pos; lt.type = LightType.Point; lt.color = c; lt.shadows = LightShadows.None; }
            // Cache the local distance; UpdateLights scales it.
            _lights.Add(new StageLight { light = lt, local = go.transform.localPosition.magnitude, strength = strength });
        }

        // Device size follows the world-scale slider; these are authored at
        // scale 1.
        void UpdateWidths(float scale)
        {
            // _widths maps each Trail or Line renderer to its width at scale 1.
            foreach (var kv in _widths)
            {
                // The Unity boolean test skips renderers that have been destroyed but are still
                // keys in the map.
                if (kv.Key is TrailRenderer tr && tr) tr.widthMultiplier = kv.Value * scale;
                else if (kv.Key is LineRenderer lr && lr) lr.widthMultiplier = kv.Value * scale;
            }
        }

        /// <summary>
        /// Rescales each recorded light for the current world scale.
        /// </summary>
        void UpdateLights(float scale)
        {
            foreach (var sl in _lights)
            {
                if (!sl.light) continue;
                // The floor of 0.01 avoids a zero range and zero intensity at scale 0.
                float d = Mathf.Max(0.01f, sl.local * scale);
                // Range is three times the scaled distance, and intensity grows with its square.
                // For local 2 and scale 0.5, d = 1, so range is 3 and intensity is strength ×
                // lightIntensity.
                sl.light.range = d * 3f; sl.light.intensity = sl.strength * lightIntensity * d * d;
            }
        }

        // Labels (and photo sprites) face the camera every frame, whatever
        // the host's view rotation. Pruned as labels get destroyed.
        void FaceCamera()
        {
            // Does nothing when no camera is available.
            var cam = Cam;
            if (!cam) return;
            var face = cam.transform.rotation;
            // Iterates backwards so that RemoveAt does not shift the next element past the loop.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                var t = _billboards[i];
                if (!t) { _billboards.RemoveAt(i); continue; }
                // Inactive billboards stay in the list but are not rotated.
                if (t.gameObject.activeInHierarchy) t.rotation = face;
            }
        }
        #endregion

        #region Shared geometry / colour

        // Whole polar grid sphere of unit diameter; inside flips normals and winding.
        static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            // The seam column and both pole rows are duplicated so that u runs fully from 0 to 1.
            // For example, lon 96 and lat 64 give 97 × 65 = 6305 vertices.
            int vc = (lat + 1) * (lon + 1);
            var v = new Vector3[vc]; var n = new Vector3[vc]; var u = new Vector2[vc];
            for (int y = 0; y <= lat; y++)
            {
                float v0 = y / (float)lat, vr = v0 * Mathf.PI;
                for (int x = 0; x <= lon; x++)
                {
                    float u0 = x / (float)lon, ur = u0 * Mathf.PI * 2f;
                    var dir = new Vector3(Mathf.Sin(vr) * Mathf.Cos(ur), Mathf.Cos(vr), Mathf.Sin(vr) * Mathf.Sin(ur));
                    int i = y * (lon + 1) + x;
                    // A radius of 0.5 gives unit diameter. V is flipped so that the top pole gets
                    // v = 1.
                    v[i] = dir * 0.5f; n[i] = inside ? -dir : dir; u[i] = new Vector2(u0, 1f - v0);
                }
            }
            var t = new List<int>(lat * lon * 6);
            for (int y = 0; y < lat; y++)
                for (int x = 0; x < lon; x++)
                {
                    // b is the vertex directly below a in the next latitude row, one row stride
                    // (lon+1) further on.
                    int a = y * (lon + 1) + x, b = a + lon + 1;
                    // The inside variant reverses each triangle's order, so front faces point
                    // toward the centre.
                    if (inside) { t.Add(a); t.Add(b); t.Add(a + 1); t.Add(b); t.Add(b + 1); t.Add(a + 1); }
                    else { t.Add(a); t.Add(a + 1); t.Add(b); t.Add(b); t.Add(a + 1); t.Add(b + 1); }
                }
            var m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = v, normals = n, uv = u };
            m.SetTriangles(t, 0);
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        // Inside-out sphere with vertex colours: bottom -> horizon -> top.
        static Mesh GradientDome(Color top, Color bottom)
        {
            // 96 × 64 segments keep the colour gradient smooth across the large scaled dome.
            var m = BuildSphere(96, 64, true);
            var v = m.vertices; var c = new Color[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                // Local y lies in [-0.5,0.5], so t spans about 0.075 to 0.925 and never reaches
                // the pure end colours.
                float t = Mathf.Clamp01(v[i].y * 0.85f + 0.5f);
                // Smootherstep, 6t⁵ − 15t⁴ + 10t³: it flattens the change near both ends of the
                // range.
                t = t * t * t * (t * (t * 6f - 15f) + 10f);
                // The horizon colour is 55% of the way toward top and brightened 8%. At t = 0.5
                // both branches return this mid colour, so the gradient is continuous.
                var mid = Color.Lerp(bottom, top, 0.55f) * 1.08f;
                c[i] = t < 0.5f ? Color.Lerp(bottom, mid, t * 2f) : Color.Lerp(mid, top, (t - 0.5f) * 2f);
                // Multiplying the colour by 1.08 also scales alpha, so alpha is reset to opaque
                // here.
                c[i].a = 1f;
            }
            m.colors = c;
            m.name = "IsoGradientDome";
            return m;
        }

        // Unit quad, faces -Z, filling +/-0.5 (sprite convention).
        static Mesh BuildQuad()
        {
            var m = new Mesh { name = "IsoQuad" };
            m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        // Closed cone: apex (0,1,0), base disc of unit diameter on y=0.
        static Mesh BuildCone()
        {
            // Each of the 24 segments gets its own three side vertices and three base vertices,
            // 144 in all. No vertices are shared, so RecalculateNormals produces flat facets.
            var v = new List<Vector3>(); var t = new List<int>();
            const int seg = 24;
            for (int i = 0; i < seg; i++)
            {
                float a0 = i / (float)seg * Mathf.PI * 2f, a1 = (i + 1) / (float)seg * Mathf.PI * 2f;
                var p0 = new Vector3(Mathf.Cos(a0) * 0.5f, 0, Mathf.Sin(a0) * 0.5f);
                var p1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0, Mathf.Sin(a1) * 0.5f);
                var apex = new Vector3(0, 1, 0);
                // Side triangle from the rim edge to the apex.
                int b = v.Count; v.Add(p0); v.Add(apex); v.Add(p1);
                t.Add(b); t.Add(b + 1); t.Add(b + 2);
                // Base triangle from the rim edge to the centre of the disc.
                b = v.Count; v.Add(p0); v.Add(p1); v.Add(Vector3.zero);
                t.Add(b); t.Add(b + 1); t.Add(b + 2);
            }
            var m = new Mesh { name = "IsoCone" };
            m.SetVertices(v); m.SetTriangles(t, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        // Rounded-corner box of size w x h x d with corner radius r.
        static Mesh RoundBox(float w, float h, float d, float r)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var t = new List<int>();
            // hs is the half-size of the inner core, reduced by r on every axis. With r larger
            // than a half-dimension, the clamp bounds in that axis are reversed.
            var hs = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);
            // Per-axis face grids spanning [-1,1]; outward pushes land only within
            // radius r of the inner core, giving flat walls plus quarter-cylinder
            // edges and sphere octants at the corners.
            var axes = new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            const int seg = 24;
            foreach (var aDir in axes)
            {
                // Cycling aDir's components gives a perpendicular axis, and the cross product
                // gives the third. Together they span the face's grid.
                var bDir = new Vector3(aDir.y, aDir.z, aDir.x);
                var cDir = Vector3.Cross(aDir, bDir);
                // Each face holds (seg+1)² = 625 vertices, so six faces give 3750.
                int b0 = v.Count;
                for (int i = 0; i <= seg; i++)
                    for (int j = 0; j <= seg; j++)
                    {
                        // fpt lies on the cube surface in [-1,1]. The next line scales it to the
                        // box's half-extents.
                        var fpt = aDir + bDir * (i / (float)seg * 2f - 1f) + cDir * (j / (float)seg * 2f - 1f);
                        var p = new Vector3(fpt.x * w * 0.5f, fpt.y * h * 0.5f, fpt.z * d * 0.5f);
                        // Clamping to the core and then pushing out by r along the remainder
                        // rounds the corners. For a 2×2×2 box with r 0.2, the corner (1,1,1)
                        // becomes about (0.915,0.915,0.915), while (1,0.5,0) stays put.
                        var rc = new Vector3(Mathf.Clamp(p.x, -hs.x, hs.x), Mathf.Clamp(p.y, -hs.y, hs.y), Mathf.Clamp(p.z, -hs.z, hs.z));
                        var dlt = p - rc;
                        // When the point lies inside the core (for example r = 0), the remainder
                        // is zero and the face axis is used as the normal.
                        var nm = dlt.sqrMagnitude > 1e-8f ? dlt.normalized : aDir;
                        v.Add(rc + nm * r); n.Add(nm);
                    }
                for (int i = 0; i < seg; i++)
                    for (int j = 0; j < seg; j++)
                    {
                        int a = b0 + i * (seg + 1) + j;
                        t.Add(a); t.Add(a + seg + 1); t.Add(a + 1);
                        t.Add(a + 1); t.Add(a + seg + 1); t.Add(a + seg + 2);
                    }
            }
            var m = new Mesh { name = "IsoGlassBox", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(t, 0);
            m.RecalculateBounds();
            return m;
        }

        // Soft white radial falloff, alpha = (1 - d)^2.2.
        static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoGlow" };
            var px = new Color[size * size];
            // c is the pixel-space centre. For size 64 it is 31.5, which falls between pixels.
            float c = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // Distance is normalised by the centre offset and clamped, so the corners
                    // outside the inscribed circle get alpha 0.
                    float d = Mathf.Clamp01(Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c);
                    float a = Mathf.Pow(1f - d, 2.2f);
                    px[y * size + x] = new Color(1, 1, 1, a);
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        // Elliptical tube ring in the XZ plane: radii rx/rz, tube radius thick.
        static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            // The ring at s = seg repeats the position of s = 0, closing the loop with a separate
            // seam.
            int vc = (seg + 1) * sides;
            var v = new Vector3[vc]; var n = new Vector3[vc];
            for (int s = 0; s <= seg; s++)
            {
                float th = s / (float)seg * Mathf.PI * 2f;
                var centre = new Vector3(rx * Mathf.Cos(th), 0f, rz * Mathf.Sin(th));
                var tang = new Vector3(-rx * Mathf.Sin(th), 0f, rz * Mathf.Cos(th));
                // Up crossed with the tangent points away from the ring's centre in the XZ plane.
                // For example, at th = 0 this gives +X.
                tang = Vector3.Cross(Vector3.up, tang.normalized); // outward
                var side = tang.normalized;
                for (int k = 0; k < sides; k++)
                {
                    float ph = k / (float)sides * Mathf.PI * 2f;
                    // The tube's cross-section circle lies in the plane spanned by up and the
                    // outward direction.
                    var nrm = Vector3.up * Mathf.Cos(ph) + side * Mathf.Sin(ph);
                    v[s * sides + k] = centre + nrm * thick;
                    n[s * sides + k] = nrm;
                }
            }
            var tri = new List<int>(seg * sides * 6);
            for (int s = 0; s < seg; s++)
                for (int k = 0; k < sides; k++)
                {
                    // (k+1) % sides wraps the last side back to the first, closing the tube around
                    // its cross-section.
                    int a = s * sides + k, an = s * sides + (k + 1) % sides;
                    int b = a + sides, bn = an + sides;
                    tri.Add(a); tri.Add(b); tri.Add(an);
                    tri.Add(an); tri.Add(b); tri.Add(bn);
                }
            var m = new Mesh { name = "IsoRing", vertices = v, normals = n };
            m.SetTriangles(tri, 0);
            m.RecalculateBounds();
            return m;
        }

        // Layout around atom 0 at the origin: diatomics side by side,
        // triatomics linear or bent, larger molecules pyramidal or tetrahedral.
        static Vector3[] MolLayout(IList<string> atoms)
        {
            int n = atoms.Count;
            var pos = new Vector3[n];
            // With zero or one atoms, every position stays at the origin.
            if (n <= 1) return pos;
            float bond = ElRad(atoms[0]) * 0.55f;
            // A pair is centred on the origin, so atom 0 is not at the origin in this case. The
            // gap is 42% of the two radii summed.
            if (n == 2)
            {
                float gap = (ElRad(atoms[0]) + ElRad(atoms[1])) * 0.42f;
                pos[0] = new Vector3(-gap * 0.5f, 0, 0); pos[1] = new Vector3(gap * 0.5f, 0, 0);
            }
            else
                for (int i = 1; i < n; i++)
                {
                    // Each outer atom sits at 55% of the central atom's radius plus 45% of its
                    // own.
                    float r = bond + ElRad(atoms[i]) * 0.45f;
                    Vector3 d;
                    if (n == 3)
                    {
                        // Linear when carbon is central, bent otherwise.
                        bool carbonVariant = atoms[0] == "C";
                        // For the bent case, the two atoms sit 52° either side of straight down,
                        // about 104° apart. The angle is unused when the central atom is C, which
                        // places the atoms on ±X.
                        float th = (carbonVariant ? 90f : 52f) * Mathf.Deg2Rad * (i == 1 ? -1 : 1);
                        d = carbonVariant ? new Vector3(i == 1 ? -1 : 1, 0, 0) : new Vector3(Mathf.Sin(th), -Mathf.Cos(th), 0);
                    }
                    else if (n == 4) d = PYR[(i - 1) % 3];
                    else d = T4[(i - 1) % 4];
                    // For n == 4, i runs 1 to 3, so each of the three PYR directions is used once.
                    pos[i] = d * r;
                }
            return pos;
        }

        Transform Molecule(Transform parent, string objName, IList<string> atoms, float scale, Vector3 pos)
        {
            // Scale applies to the whole molecule root, so MolLayout's offsets and the atom sizes
            // scale together.
            var root = Node(objName, parent, false).transform;
            root.localPosition = pos; root.localScale = Vector3.one * scale;
            var lay = MolLayout(atoms);
            for (int i = 0; i < atoms.Count; i++)
            {
                var c = ElColor(atoms[i]);
                // Child names take the form "element index". MolGlow reads the element back from
                // the first word, so this naming must be kept.
                Orb(root, atoms[i] + " " + (i + 1), lay[i], ElRad(atoms[i]) * 0.5f, c, c * 0.12f);
            }
            return root;
        }

        static float MolSize(IList<string> atoms)
        {
            var lay = MolLayout(atoms);
            float s = 0;
            // Returns the distance from the origin to the farthest atom's outer edge. It uses the
            // same half-radius that Molecule passes to Orb.
            for (int i = 0; i < atoms.Count; i++) s = Mathf.Max(s, lay[i].magnitude + ElRad(atoms[i]) * 0.5f);
            return s;
        }

        /// <summary>
        /// The caller's field is nulled even when the object has already been destroyed.
        /// </summary>
        static void Wipe(ref Transform t) { if (t) Zap(t.gameObject); t = null; }

        // i-th of count, laid out in rows of up to `cols` around `centre`,
        // spaced `gap` apart. Last row centred if short.
        static Vector3 Slot(int i, int count, int cols, float gap, Vector3 centre)
        {
            // Columns are clamped to between 1 and count. For a count of 0, cols becomes 1 and
            // rows becomes 0.
            cols = Mathf.Max(1, Mathf.Min(cols, count));
            int rows = Mathf.CeilToInt((float)count / cols);
            // With count 5 and cols 3, i = 4 gives column 1 and row 1. The last row holds 2 items,
            // so x = 0.5 gap and y = −0.5 gap.
            int c = i % cols, r = i / cols;
            int inRow = (r == rows - 1) ? count - r * cols : cols;
            float x = (c - (inRow - 1) * 0.5f) * gap;
            float y = ((rows - 1) * 0.5f - r) * gap;
            return centre + new Vector3(x, y, 0);
        }

        void MolGlow(Transform mol, float k)
        {
            if (!mol) return;
            foreach (var mr in mol.GetComponentsInChildren<MeshRenderer>(true))
            {
                // Recovers the element from the child's name, as set by Molecule. Emission rises
                // by k over the base level of 0.12.
                var c = ElColor(mr.gameObject.name.Split(' ')[0]);
                Tint(mr, c, c * (0.12f + k));
            }
        }

        static string Formula(string f) => FossilContent.F(f);
        #endregion

        #region Polymerisation stage

        // Pressure and temperature must both sit inside the chosen monomer's window.
        bool PmOk => _pmP >= FossilContent.Monomers[_pmSel].pMin && _pmP <= FossilContent.Monomers[_pmSel].pMax
                  && _pmTemp >= FossilContent.Monomers[_pmSel].tMin && _pmTemp <= FossilContent.Monomers[_pmSel].tMax;

        /// <summary>
        /// Only nulls references and empties lists; it destroys nothing. _pmGoods keeps its three
        /// slots.
        /// </summary>
        void ClearPolymerRefs()
        {
            _pmRoot = _pmReactor = _pmHold =  _pmProduct = null;
            _pmMono.Clear(); _pmHome.Clear(); _pmLinks.Clear();
            // The three slots match the bag, rope and pipe indices set in BuildPolymerStage.
            for (int i = 0; i < 3; i++) _pmGoods[i] = null;
            _pmTitle = _pmGauge = null;
            _pmPick = null; _pmPS = _pmTS = null; _pmPT = _pmTT = _pmRead = _pmMsg = null; _pmGo = null; _pmAsk = null;
        }

        void BuildPolymerStage()
        {
            // Builds the bench, the reactor, the gauge, nine chain links, three product models and
            // the labels under one root.
            _pmRoot = Node("Polymer Model", _view, true).transform;
            BenchTop(_pmRoot, new Vector3(0, -1.7f, 0), new Vector3(7.4f, 0.16f, 2.2f));

            _pmReactor = Part3D(_pmRoot, "Reactor", CylMesh, GlassMat, new Vector3(-0.4f, -0.3f, 0), new Vector3(5.4f, 2.6f, 1.6f), Hex("cfe6ff", 0.14f)).transform;
            Box(_pmRoot, "Reactor Base", new Vector3(-0.4f, -1.6f, 0), new Vector3(5.6f, 0.12f, 1.7f), Hex("495057"));
            _pmGauge = Tag3D(_pmRoot, "", new Vector3(-0.4f, 1.3f, 0), Hex("ffd8a8"), 2f, "Gauge");

            // The nine links are created at the origin with unit length. Their placement is
            // handled elsewhere.
            for (int i = 0; i < 9; i++) _pmLinks.Add(Cyl(_pmRoot, "Link " + (i + 1), Vector3.zero, 0.04f, 1f, Hex("ffe066"), Hex("ffe066") * 0.4f).transform);

            _pmProduct = Node("Products", _pmRoot, false).transform; _pmProduct.localPosition = new Vector3(3.2f, -1.6f, 0);
            var bag = Node("Bag", _pmProduct, false).transform;
            Box(bag, "Bag Body", new Vector3(0, 0.55f, 0), new Vector3(0.8f, 1.0f, 0.05f), Hex("f8f9fa", 0.75f));
            Ring(bag, "Bag Handle", 0.18f, 0.03f, Hex("f8f9fa"), false).transform.localPosition = new Vector3(0, 1.15f, 0);
            // Indices 0, 1 and 2 hold the bag, rope and pipe respectively.
            _pmGoods[0] = bag;
            var rope = Node("Rope", _pmProduct, false).transform;
            for (int i = 0; i < 3; i++) Ring(rope, "Coil " + (i + 1), 0.35f, 0.06f, Hex("ffa94d"), false).transform.localPosition = new Vector3(0, 0.1f + i * 0.12f, 0);
            _pmGoods[1] = rope;
            var pipe = Node("Pipe", _pmProduct, false).transform;
            // A 90° turn about Z lays the pipe on its side.
            Part3D(pipe, "Pipe Body", CylMesh, SolidMat, new Vector3(0, 0.2f, 0), new Vector3(0.35f, 1.3f, 0.35f), Hex("dee2e6")).transform.localRotation = Quaternion.Euler(0, 0, 90);
            _pmGoods[2] = pipe;
            _pmTitle = Label(_pmRoot, "", CLabel, 3.4f, "Name Label", false); _pmTitle.transform.localPosition = new Vector3(0, 2.1f, 0);
            _result3D = ResultLabel(_pmRoot, 1.75f, 9f);
        }

        // Scatter one batch of small ball-and-stick monomers. Monomer choice
        // decides the structure: propene has three carbons, chloroethene
        // swaps the last atom for Cl.
        void PmBuild()
        {
            // The old batch is removed first, so rebuilding never stacks monomers. Positions and
            // the monomer list stay parallel.
            Wipe(ref _pmHold); _pmMono.Clear(); _pmHome.Clear();
            // Without a stage, the lists are left empty.
            if (!_pmRoot) return;
            _pmHold = Node("Monomers", _pmRoot, false).transform;
            var atoms = new List<SAtom>();
            var bonds = new List<SBond>();
            // Selection 1 uses three carbons; any other selection uses two.
            Hydrocarbon(_pmSel == 1 ? 3 : 2, 2, atoms, bonds);   // propene vs ethene
            // Selection 2 swaps the last atom for Cl and places it 10% farther out.
            if (_pmSel == 2) { var la = atoms[atoms.Count - 1]; la.el = "Cl"; la.p *= 1.1f; atoms[atoms.Count - 1] = la; }
            for (int i = 0; i < PmCount; i++)
            {
                // Five monomers per row, 1.1 apart, with small random jitter. For example, i = 7
                // lands near (−0.4, 0.3).
                var p = new Vector3(-2.6f + (i % 5) * 1.1f + UnityEngine.Random.Range(-0.2f, 0.2f), -0.8f + (i / 5) * 1.1f + UnityEngine.Random.Range(-0.15f, 0.15f), UnityEngine.Random.Range(-0.3f, 0.3f));
                _pmMono.Add(BallStick(_pmHold, "Monomer " + (i + 1), atoms, bonds, 0.32f, p));
                // The home position is stored to match the monomer added just before it.
                _pmHome.Add(p);
            }
        }
        #endregion

        #region Polymerisation panel

        void BuildPolymerControls(Transform content)
        {
            var col = VBox(content, 10f, "Polymer Panel");

            // Monomer choice first.
            Section(col, "মনোমার বেছে নিন");
            // Picking a monomer rebuilds the batch before restarting, so the restart sees the new
            // structure.
            _pmPick = PillFlow(col, "Monomer Buttons", FossilContent.Monomers.Length, 1, 15f, i => { Done("p_pick"); _pmSel = i; PmBuild(); PolymerRestart(); });
            for (int i = 0; i < FossilContent.Monomers.Length; i++) SetPillText(_pmPick[i], FossilContent.Monomers[i].name);

            // Pressure and temperature are independent. Either one outside the
            // chosen monomer's window cancels polymerisation.
            _pmPT = SliderRow(col, "চাপ", out _pmPS, 1f, 1200f, Hex("74c0fc"), v => { Done("p_cond"); _pmP = Mathf.Round(v / 10f) * 10f; if (_pmP < 1) _pmP = 1; PolymerRestart(); });
            // Pressure, above, rounds to the nearest 10 with a floor of 1 (a drag to 4 rounds to 0
            // and is raised to 1). Temperature snaps to the nearest 5. Both then restart the run.
            _pmTT = SliderRow(col, "তাপমাত্রা", out _pmTS, 20f, 300f, Hex("ff922b"), v => { Done("p_cond"); _pmTemp = Mathf.Round(v / 5f) * 5f; PolymerRestart(); });

            // Action
            _pmGo = MakePill(col, "পলিমারকরণ শুরু করুন", 0, PolymerGo, 17f);

            // Reading + feedback
            var rd = Card(col, "Reading", CPanelCard, 12, new RectOffset(12, 12, PmCount, 12), 6); SectionHeader(rd, "মনোমার থেকে পলিমার", "");
            _pmRead = InfoText(rd, "", 16, CInk, "Values");
            NoteCard(col, out _pmMsg);
            // The quiz is built from FossilContent.PQuiz.
            _pmAsk = MakeAsk(col, "Polymer Ask", FossilContent.PQuiz, null);
            Pause(col);
            // Registers this column as the control root for this part of the lab.
            _ctrlRoots[Part] = col.gameObject;
        }
        #endregion
    }
}
