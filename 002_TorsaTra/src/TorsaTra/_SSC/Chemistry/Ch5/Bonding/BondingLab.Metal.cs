/*
 * Builds procedural meshes and a glow texture in code, animates them each frame, and lays out the
 * copper-bonding experiment with its lattice view, hammer test and guided checklist. BuildStarMesh
 * fills the star arrays that TwinkleStars rewrites on every call, so it must run first.
 * UpdateWidths and UpdateLights rescale registered renderers and lights from stored base values,
 * and FaceCamera keeps billboards turned toward the camera. For the metal stage, BuildMetalStage
 * creates the node tree once and BuildHammerSlabs refills the slabs. MetalAnswer, Mark and the
 * reset methods change _mtAsked, _mtChk and the toggles, then call MetalUI to redraw labels,
 * checklist and guide pointer.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Action = System.Action;
using Random = System.Random;
namespace TorsaTra._SSC.Chemistry.Ch5.Bonding
{
    public partial class BondingLab : MonoBehaviour
    {
        /// <summary>
        /// Makes 650 quads on a shell around the origin, each with four vertices, six indices and
        /// its own twinkle parameters. The count 650 appears in every array size and in the loop,
        /// so all of them must change together. The closing TwinkleStars(0) call fills vertex
        /// colors before the first frame.
        /// </summary>
        private void BuildStarMesh()
        {
            var rnd = new Random(23); // fixed seed: stars never "swim"

            var vs = new Vector3[650 * 4];
            var uv = new Vector2[650 * 4];
            var tr = new int[650 * 6];
            _starCols = new Color32[650 * 4];
            _starPhase = new float[650];
            _starSpeed = new float[650];
            _starBase = new float[650];

            for (int s = 0; s < 650; s++)
            {
                // uniform on a far sphere
                float a = (float)rnd.NextDouble() * Mathf.PI * 2f;
                // Taking acos of a uniform value in [-1,1] makes the cosine of the polar angle
                // uniform, which spreads points evenly instead of bunching them at the poles.
                float b = Mathf.Acos(2f * (float)rnd.NextDouble() - 1f);
                // Radius falls between 70 and 120, so stars sit at different depths.
                float R = 70f + (float)rnd.NextDouble() * 50f;
                Vector3 center = new Vector3(Mathf.Sin(b) * Mathf.Cos(a), Mathf.Cos(b), Mathf.Sin(b) * Mathf.Sin(a)) * R;
                Vector3 toward = (-center).normalized;
                Vector3 n = toward; // camera-facing quad
                // Up serves as the helper axis unless the normal is nearly vertical, where the
                // cross product would shrink toward zero. A star straight overhead has n=(0,-1,0)
                // and |y|=1, so right is used instead.
                Vector3 t = Vector3.Cross(n, Mathf.Abs(n.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                // t and bi are perpendicular unit vectors in the quad's plane, so each quad is a
                // square with side 2*hs.
                Vector3 bi = Vector3.Cross(toward, t);
                // faint dust + occasional bright star
                float bigStar = rnd.NextDouble() < 0.08 ? (0.55f + (float)rnd.NextDouble() * 0.35f) : (0.18f + (float)rnd.NextDouble() * 0.22f);
                // hs is the half side: about 8% of stars get 0.55–0.90 and the rest 0.18–0.40.
                float hs = bigStar;
                // Corner order (-t,-bi), (-t,+bi), (+t,+bi), (+t,-bi) matches the UVs (0,0),
                // (0,1), (1,1), (1,0) on the next line.
                vs[s * 4] = center - t * hs - bi * hs;
                vs[s * 4 + 1] = center - t * hs + bi * hs;
                vs[s * 4 + 2] = center + t * hs + bi * hs;
                vs[s * 4 + 3] = center + t * hs - bi * hs;
                uv[s * 4] = new Vector2(0, 0); uv[s * 4 + 1] = new Vector2(0, 1); uv[s * 4 + 2] = new Vector2(1, 1); uv[s * 4 + 3] = new Vector2(1, 0);
                // Triangles (0,1,2) and (0,2,3) of each quad, offset by s*4 vertices and stored at
                // s*6 indices.
                tr[s * 6] = s * 4; tr[s * 6 + 1] = s * 4 + 1; tr[s * 6 + 2] = s * 4 + 2; tr[s * 6 + 3] = s * 4; tr[s * 6 + 4] = s * 4 + 2; tr[s * 6 + 5] = s * 4 + 3;
                // Phase ranges 0..2π, speed 0.6..3.2 and base brightness 0.35..1.0. TwinkleStars
                // reads all three.
                _starPhase[s] = (float)rnd.NextDouble() * Mathf.PI * 2f;
                _starSpeed[s] = 0.6f + (float)rnd.NextDouble() * 2.6f;
                _starBase[s] = 0.35f + (float)rnd.NextDouble() * 0.65f;
            }
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = vs; _starMesh.uv = uv; _starMesh.triangles = tr;
            // Bounds come from the vertices just set, so culling covers the whole shell.
            _starMesh.RecalculateBounds();
            TwinkleStars(0f);
        }

        /// <summary>
        /// Only alpha changes over time. Example: with _starBase 0.8 and starBrightness 1, alpha
        /// runs from 0.2 when pulse is 0 up to 0.8 when pulse is 1.
        /// </summary>
        private void TwinkleStars(float time)
        {
            // _starCols is allocated only in BuildStarMesh, so this return covers calls made
            // before it ran or after the mesh was destroyed.
            if (!_starMesh || _starCols == null) return;
            Color[] pal = { new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.9f, 0.92f, 1f) };
            for (int s = 0; s < _starPhase.Length; s++)
            {
                // pulse stays in [0,1]. Squaring it on the next line keeps stars dim for longer
                // and makes them flash briefly.
                float pulse = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[s] + _starPhase[s]);
                // The 0.25 floor keeps a star from fading out completely.
                float bright = _starBase[s] * (0.25f + 0.75f * pulse * pulse) * starBrightness;
                // Each star keeps a fixed tint, chosen from the three palette entries by its
                // index.
                Color tint = pal[s % 3];
                // Clamp01 keeps alpha within 0..255 when starBrightness pushes bright above 1.
                Color32 c = new Color32((byte)(tint.r * 255), (byte)(tint.g * 255), (byte)(tint.b * 255), (byte)(Mathf.Clamp01(bright) * 255));
                _starCols[s * 4] = _starCols[s * 4 + 1] = _starCols[s * 4 + 2] = _starCols[s * 4 + 3] = c;
            }
            // Assigning the array again pushes the changed colors to the mesh. Editing _starCols
            // alone does not.
            _starMesh.colors32 = _starCols;
        }

        /// <summary>
        /// Only a newly created node gets a position, a point-light type, a color and no shadows. A
        /// reused node keeps its settings. _fresh is read right after Node and before Get runs.
        /// Every call adds a StageLight entry.
        /// </summary>
        private void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            GameObject lo = Node(objName, parent, true);
            bool fresh = _fresh;
            Light lt = Get<Light>(lo);
            if (fresh)
            {
                lo.transform.localPosition = pos;
                lt.type = LightType.Point;
                lt.color = c;
                lt.shadows = LightShadows.None;
            }
            // local is the light's distance from its parent's origin at registration, whether the
            // position was just set or already existed.
            _lights.Add(new StageLight { light = lt, local = lo.transform.localPosition.magnitude, strength = strength });
        }

        /// <summary>
        /// Each entry holds a base width, and the new width is base*scale. Example: base 0.04 at
        /// scale 2.5 gives 0.1. Destroyed components are skipped but stay in _widths.
        /// </summary>
        private void UpdateWidths(float scale)
        {
            foreach (KeyValuePair<Component, float> kv in _widths)
            {
                TrailRenderer tr = kv.Key as TrailRenderer;
                // The as-cast gives null for components of another type, and the bool test catches
                // destroyed ones. continue stops a trail from also being tested as a line.
                if (tr != null && tr) { tr.widthMultiplier = kv.Value * scale; continue; }
                LineRenderer lr = kv.Key as LineRenderer;
                if (lr != null && lr) lr.widthMultiplier = kv.Value * scale;
            }
        }

        /// <summary>
        /// Range grows linearly and intensity with the square of the scaled distance. Destroyed
        /// lights are skipped.
        /// </summary>
        private void UpdateLights(float scale)
        {
            foreach (StageLight l in _lights)
            {
                if (!l.light) continue;
                // Example: local 2 at scale 1.5 gives dist 3, so range is 9 and intensity is
                // strength*lightIntensity*9. The 0.01 floor keeps both above zero for a light at
                // the origin or at scale 0.
                float dist = Mathf.Max(0.01f, l.local * scale);
                l.light.range = dist * 3f;                                      // range ~ d
                l.light.intensity = l.strength * lightIntensity * dist * dist; // intensity ~ d²
            }
        }

        // billboards always square up to the camera
        private void FaceCamera()
        {
            // Every billboard copies the camera's rotation rather than looking at its position, so
            // all of them share one orientation.
            Camera cam = Cam;
            if (!cam) return;
            Quaternion r = cam.transform.rotation;
            // Going backwards lets RemoveAt drop destroyed entries without skipping the next one.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                Transform t = _billboards[i];
                if (!t) { _billboards.RemoveAt(i); continue; }
                // Inactive billboards stay in the list but are not rotated.
                if (t.gameObject.activeInHierarchy) t.rotation = r;
            }
        }
        /// <summary>
        /// UV sphere of radius 0.5 with (lat+1)*(lon+1) vertices. Column x=lon repeats the
        /// positions of x=0, so u can reach 1 at the seam. Example: 96×64 gives 6305 vertices and
        /// 36864 indices. inside flips both normals and winding, so the mesh is seen from within.
        /// </summary>
        private static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            var verts = new Vector3[(lat + 1) * (lon + 1)];
            var norms = new Vector3[verts.Length];
            var uv = new Vector2[verts.Length];
            for (int y = 0; y <= lat; y++)
            {
                float fy = (float)y / lat;
                float pitch = fy * Mathf.PI; // 0 at top
                for (int x = 0; x <= lon; x++)
                {
                    float fx = (float)x / lon;
                    float yaw = fx * Mathf.PI * 2f;
                    Vector3 dir = new Vector3(Mathf.Sin(pitch) * Mathf.Cos(yaw), Mathf.Cos(pitch), Mathf.Sin(pitch) * Mathf.Sin(yaw));
                    int k = y * (lon + 1) + x;
                    verts[k] = dir * 0.5f;
                    norms[k] = inside ? -dir : dir;
                    // v is 1-fy, so the top ring (pitch 0) has v=1.
                    uv[k] = new Vector2(fx, 1f - fy);
                }
            }
            var tris = new List<int>(lat * lon * 6);
            for (int y = 0; y < lat; y++)
                for (int x = 0; x < lon; x++)
                {
                    // p1 is the same column one ring further down. Each cell becomes two
                    // triangles.
                    int p0 = y * (lon + 1) + x, p1 = p0 + lon + 1;
                    // The inside branch swaps the winding, so the faces point inward and survive
                    // back-face culling when viewed from the center.
                    if (inside) { tris.Add(p0); tris.Add(p1); tris.Add(p0 + 1); tris.Add(p1); tris.Add(p1 + 1); tris.Add(p0 + 1); }
                    else { tris.Add(p0); tris.Add(p0 + 1); tris.Add(p1); tris.Add(p1); tris.Add(p0 + 1); tris.Add(p1 + 1); }
                }
            var m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = verts, normals = norms, uv = uv };
            m.SetTriangles(tris, 0);
            // Tangents are computed from the normals and UVs already assigned above.
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        // vertical gradient: bottom → brightened mid → top
        private static Mesh GradientDome(Color top, Color bottom)
        {
            // Vertex y lies in [-0.5,0.5] and maps to t in [0.075,0.925]. Smootherstep then turns
            // y=0.5 into about 0.998 (almost the top color) and y=0 into exactly 0.5 (the mid
            // color).
            Mesh m = BuildSphere(96, 64, true);
            Vector3[] v = m.vertices;
            var cols = new Color[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                float t = Mathf.Clamp01(v[i].y * 0.85f + 0.5f);
                t = t * t * t * (t * (t * 6f - 15f) + 10f); // smootherstep
                // mid sits 55% of the way toward top and is 8% brighter, so its channels can
                // exceed 1.
                Color mid = Color.Lerp(bottom, top, 0.55f) * 1.08f;
                cols[i] = t < 0.5f ? Color.Lerp(bottom, mid, t * 2f) : Color.Lerp(mid, top, (t - 0.5f) * 2f);
                // Alpha is reset because multiplying by 1.08 also scales it, to 1.08 for opaque
                // inputs.
                cols[i].a = 1f;
            }
            m.colors = cols;
            m.name = "IsoGradientDome";
            return m;
        }

        private static Mesh BuildQuad()
        {
            // Unit quad in the XY plane centered at the origin, with the same corner, UV and
            // triangle order as each star quad.
            Mesh m = new Mesh { name = "IsoQuad" };
            m.vertices = new[] { new Vector3(-0.5f, -0.5f), new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f), new Vector3(0.5f, -0.5f) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        // unit cone
        private static Mesh BuildCone()
        {
            // Base of radius 0.5 on y=0 with the tip at (0,1,0). Each of the 24 segments adds a
            // side triangle and a base triangle with their own vertices (144 in total), so
            // RecalculateNormals gives flat facets.
            var v = new List<Vector3>();
            var t = new List<int>();
            const int seg = 24;
            for (int i = 0; i < seg; i++)
            {
                float a0 = (float)i / seg * Mathf.PI * 2f, a1 = (float)(i + 1) / seg * Mathf.PI * 2f;
                Vector3 p0 = new Vector3(Mathf.Cos(a0) * 0.5f, 0f, Mathf.Sin(a0) * 0.5f);
                Vector3 p1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0f, Mathf.Sin(a1) * 0.5f);
                Vector3 tip = new Vector3(0, 1, 0);
                // b records the first index of the triangle before its three vertices are added.
                int b = v.Count; v.Add(p0); v.Add(tip); v.Add(p1); t.Add(b); t.Add(b + 1); t.Add(b + 2);
                b = v.Count; v.Add(p0); v.Add(p1); v.Add(Vector3.zero); t.Add(b); t.Add(b + 1); t.Add(b + 2);
            }
            Mesh m = new Mesh { name = "IsoCone" };
            m.SetVertices(v); m.SetTriangles(t, 0);
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        // rounded box
        private static Mesh RoundBox(float w, float h, float d, float r)
        {
            // Each face grid point is scaled onto the box, clamped into an inner box shrunk by r,
            // and pushed back out by r along the clamp offset. Faces stay flat while edges and
            // corners become rounded with radius r. There are 6×25×25 = 3750 vertices, and seam
            // vertices repeat between faces.
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tris = new List<int>();
            // -inner stays at or below inner only when r is at most half of the smallest of w, h
            // and d.
            Vector3 inner = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);
            Vector3[] faces = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            int div = 24;
            foreach (Vector3 n in faces)
            {
                // Rotating n's components gives an axis perpendicular to it, and v = n×u completes
                // the face basis. Example: n=right gives u=(0,0,1) and v=(0,-1,0).
                Vector3 u = new Vector3(n.y, n.z, n.x);
                Vector3 v = Vector3.Cross(n, u);
                int vi = verts.Count;
                for (int y = 0; y <= div; y++)
                    for (int x = 0; x <= div; x++)
                    {
                        // pt lies on the face of the cube [-1,1]³. The next line scales it to the
                        // requested half sizes.
                        Vector3 pt = n + u * ((y / (float)div) * 2f - 1f) + v * ((x / (float)div) * 2f - 1f);
                        Vector3 sp = new Vector3(pt.x * (w * 0.5f), pt.y * (h * 0.5f), pt.z * (d * 0.5f));
                        Vector3 core = new Vector3(Mathf.Clamp(sp.x, -inner.x, inner.x), Mathf.Clamp(sp.y, -inner.y, inner.y), Mathf.Clamp(sp.z, -inner.z, inner.z));
                        // Points in a face's flat center equal their core, so the offset is zero
                        // and the face normal is used.
                        Vector3 nrm = (sp - core).sqrMagnitude > 1e-8f ? (sp - core).normalized : n;
                        // Example: w=2 and r=0.2 give inner.x=0.8. sp.x=1 clamps to 0.8 and then
                        // moves out to x=1.0, back on the surface.
                        verts.Add(core + nrm * r);
                        norms.Add(nrm);
                    }
                for (int y = 0; y < div; y++)
                    for (int x = 0; x < div; x++)
                    {
                        int p = vi + y * (div + 1) + x;
                        // p+div+1 is the same column in the next row of this face's grid.
                        tris.Add(p); tris.Add(p + div + 1); tris.Add(p + 1);
                        tris.Add(p + 1); tris.Add(p + div + 1); tris.Add(p + div + 2);
                    }
            }
            // UInt32 indices lift the 65535-vertex limit of the default 16-bit format.
            Mesh m = new Mesh { name = "IsoGlassBox", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(verts); m.SetNormals(norms); m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        // soft radial light-blob
        private static Texture2D BuildGlowTexture(int size)
        {
            // White texels whose alpha drops from 1 at the center to 0 at distance c. Corners lie
            // beyond c and clamp to 0. Example: size 64 gives c=31.5, and a texel 15.75 away has
            // d=0.5 and alpha 0.5^2.2 ≈ 0.22.
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoGlow" };
            var px = new Color[size * size];
            float c = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float d = Mathf.Clamp01(Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c);
                    float a = Mathf.Pow(1f - d, 2.2f);
                    px[y * size + x] = new Color(1f, 1f, 1f, a);
                }
            tex.SetPixels(px);
            // Uploads the pixels without generating mipmaps and keeps the texture readable.
            tex.Apply(false, false);
            return tex;
        }

        // elliptical tube; rx,rz = half axes, thick = tube radius
        private static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            // Ring sections follow an ellipse in the XZ plane, each a circle of radius thick with
            // sides vertices. Section seg repeats section 0, which closes the loop. Example: seg
            // 64 and sides 12 give 780 vertices.
            var v = new Vector3[(seg + 1) * sides];
            var n = new Vector3[v.Length];
            for (int i = 0; i <= seg; i++)
            {
                float a = (float)i / seg * Mathf.PI * 2f;
                Vector3 center = new Vector3(rx * Mathf.Cos(a), 0f, rz * Mathf.Sin(a));
                // Derivative of the ellipse. When rx equals rz it is perpendicular to the radius.
                Vector3 tangent = new Vector3(-rx * Mathf.Sin(a), 0f, rz * Mathf.Cos(a));
                // up×tangent lies flat in the plane and points outward. At a=0 the tangent is
                // (0,0,rz), which gives (1,0,0).
                Vector3 normal = Vector3.Cross(Vector3.up, tangent.normalized).normalized;
                Vector3 bn = normal;
                for (int j = 0; j < sides; j++)
                {
                    float b = (float)j / sides * Mathf.PI * 2f;
                    // The section circle is spanned by up and the outward direction, so it stays
                    // perpendicular to the path. dir is a unit vector and doubles as the normal.
                    Vector3 dir = Vector3.up * Mathf.Cos(b) + bn * Mathf.Sin(b);
                    v[i * sides + j] = center + dir * thick;
                    n[i * sides + j] = dir;
                }
            }
            var tris = new List<int>(seg * sides * 6);
            for (int i = 0; i < seg; i++)
                for (int j = 0; j < sides; j++)
                {
                    // (j+1)%sides joins the last side to the first. b0 and b1 are the matching
                    // vertices of the next section.
                    int a0 = i * sides + j, a1 = i * sides + (j + 1) % sides;
                    int b0 = a0 + sides, b1 = a1 + sides;
                    tris.Add(a0); tris.Add(b0); tris.Add(a1); tris.Add(a1); tris.Add(b0); tris.Add(b1);
                }
            Mesh m = new Mesh { name = "IsoRing", vertices = v, normals = n };
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        private void ClearMetalRefs()
        {
            // Only empties lists and drops fields. The GameObjects they point to are left in
            // place.
            _mtK.Clear(); _mtE.Clear(); _mtMK.Clear(); _mtII.Clear(); _mtHE.Clear();
            _mtOpts = null;
            _mtReset = null;
            _mtBatBtn = _mtHeatBtn = _mtHamBtn = null;
        }

        /// <summary>
        /// Evaluated on every read. It is passed into Ball as a lambda.
        /// </summary>
        private Material CopperMat => Lit("copper_kernel", Hex("d9773a", 1f), 0.75f, 0.7f, Color.black);

        private void BuildMetalStage()
        {
            // ----- Lattice mode -----
            _mtRoot = Node("Metal Model", _view, true).transform;
            // The lattice has 7×3×3 = 63 kernels, 90 free electrons, battery plates and a flame.
            // The hammer scene is built inactive, and its slabs stay empty until BuildHammerSlabs
            // fills them.
            _mtLat = Node("Lattice", _mtRoot, false).transform;
            for (int x = 0; x < 7; x++)
                for (int y = 0; y < 3; y++)
                    for (int z = 0; z < 3; z++)
                    {
                        // Centered on the origin: x runs from -3*SP to 3*SP, and y and z from -SP
                        // to SP.
                        Vector3 p = new Vector3((x - 3f) * SP, (y - 1f) * SP, (z - 1f) * SP);
                        Transform t = Node("Kernel", _mtLat, false).transform;
                        t.localPosition = p;
                        MeshRenderer m = Ball(t, "Core", 0.22f, () => CopperMat, false);
                        PlusLabel(t, m.transform, Color.white, 5f);
                        // i stores the x column (0–6) and ph a random value in [0,6).
                        _mtK.Add(new Kernel { m = m, home = p, i = x, ph = Rnd(0f, 6f) });
                    }
            for (int i = 0; i < 90; i++)
            {
                Ball3 b = Electron(_mtLat, "Free Electron", 0.055f, Hex("74c0fc", 1f), false);
                ColorBall(b, Hex("74c0fc", 1f), 1.3f);
                // Electrons start anywhere within ±BX, ±BY and ±BZ, moving in a random direction
                // at speed 0.8.
                b.root.localPosition = new Vector3(Rnd(-BX, BX), Rnd(-BY, BY), Rnd(-BZ, BZ));
                _mtE.Add(new Drift { m = b.root, v = RndV(-1f, 1f).normalized * 0.8f });
            }
            _mtPlates = Node("Battery Plates", _mtLat, false).transform;
            // s takes only the values -1 and 1, putting the minus plate at -(BX+0.3) and the plus
            // plate at +(BX+0.3).
            for (int s = -1; s <= 1; s += 2)
            {
                Solid(_mtPlates, s < 0 ? "Minus" : "Plus", BoxMesh,
                    Lit(s < 0 ? "plate_minus" : "plate_plus", s < 0 ? Hex("1c7ed6", 1f) : Hex("e03131", 1f), 0.6f, 0.5f, Color.black),
                    new Vector3(s * (BX + 0.3f), 0f, 0f), new Vector3(0.12f, 2.6f, 2.6f), Quaternion.identity, false);
                TextMeshPro lt = Label(_mtPlates, s < 0 ? "−" : "+", Color.white, 9f, "Sign", false);
                lt.fontStyle = FontStyles.Bold;
                lt.transform.localPosition = new Vector3(s * (BX + 0.3f), 1.7f, 0f);
            }
            _mtFlame = Glow(_mtLat, Hex("ff6b00", 1f), 2.5f, "Flame", false).GetComponent<MeshRenderer>();
            _mtFlame.transform.localPosition = new Vector3(-BX - 0.2f, -BY, 0f);
            TintColor(_mtFlame, new Color(1f, 0.42f, 0f, 0f));
            // ----- Hammer mode -----
            _mtHam = Node("Hammer Test", _mtRoot, false).transform;
            Material anvil = Lit("anvil", Hex("343a40", 1f), 0.6f, 0.7f, Color.black);
            // twin anvils, one per sample
            foreach (float anvilX in new[] { -2.4f, 2.4f })
                Solid(_mtHam, "Anvil", BoxMesh, anvil, new Vector3(anvilX, -1.08f, 0f), new Vector3(3.6f, 0.3f, 1.6f), Quaternion.identity, false);
            // Each hammer hangs 2.2 above the slab and anvil at the same x, ±2.4.
            _mtHamM = MakeHammer(-2.4f);
            _mtHamI = MakeHammer(2.4f);
            _mtSlabM = Node("Copper Slab", _mtHam, false).transform; _mtSlabM.localPosition = new Vector3(-2.4f, 0f, 0f);
            _mtSlabI = Node("Salt Slab", _mtHam, false).transform; _mtSlabI.localPosition = new Vector3(2.4f, 0f, 0f);
            Label(_mtHam, "তামা (ধাতু)", Hex("ffc078", 1f), 4.2f, "Copper Label", false).transform.localPosition = new Vector3(-2.4f, -1.65f, 0f);
            Label(_mtHam, "লবণের কেলাস", Hex("d0bfff", 1f), 4.2f, "Salt Label", false).transform.localPosition = new Vector3(2.4f, -1.65f, 0f);
            // Starts in lattice mode. MetalMode switches between the two scenes.
            _mtHam.gameObject.SetActive(false);
            _result3D = ResultLabel(_mtRoot, 2.8f, 9f);
        }

        /// <summary>
        /// The text is parented to parent and paired in _letters with the ball transform it belongs
        /// to. text defaults to "+".
        /// </summary>
        private void PlusLabel(Transform parent, Transform ball, Color c, float size, string text = "+")
        {
            TextMeshPro t = Label(parent, text, c, size, "Charge", false);
            t.fontStyle = FontStyles.Bold;
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(t, ball));
        }

        private Transform MakeHammer(float x)
        {
            // The head sits at the hammer's origin with the handle centered 1 unit above it. The
            // hammer itself is placed 2.2 above the slab line.
            Transform h = Node("Hammer", _mtHam, false).transform;
            Solid(h, "Head", BoxMesh, Lit("hammer_head", Hex("adb5bd", 1f), 0.85f, 0.8f, Hex("495057", 1f) * 0.4f), Vector3.zero, new Vector3(1f, 0.45f, 0.7f), Quaternion.identity, false);
            Solid(h, "Handle", CylMesh, Lit("hammer_handle", Hex("8d5524", 1f), 0.2f, 0f, Color.black), new Vector3(0f, 1f, 0f), new Vector3(0.14f, 1.6f, 0.14f), Quaternion.identity, false);
            h.localPosition = new Vector3(x, 2.2f, 0f);
            return h;
        }

        private void BuildHammerSlabs()
        {
            // Removes the previous slab contents and resets the hit count, hit time and shattered
            // flag, so each call starts a fresh test.
            ClearChildren(_mtSlabM);
            ClearChildren(_mtSlabI);
            _mtMK.Clear(); _mtII.Clear(); _mtHE.Clear();
            _mtHits = 0; _mtHitT = -1f; _mtShattered = false;
            // copper: kernels embedded in a drifting electron sea
            for (int x = 0; x < 5; x++)
                for (int y = 0; y < 3; y++)
                    for (int z = 0; z < 2; z++)
                    {
                        // 5×3×2 = 30 positions: x from -2*HS to 2*HS, y from -HS to HS, z ±0.5*HS.
                        // A copper kernel and a salt ion share each position.
                        Vector3 p = new Vector3((x - 2) * HS, (y - 1) * HS, (z - 0.5f) * HS);
                        Transform t = Node("Kernel", _mtSlabM, false).transform;
                        t.localPosition = p;
                        MeshRenderer m = Ball(t, "Core", 0.2f, () => CopperMat, false);
                        PlusLabel(t, m.transform, Color.white, 4.6f);
                        _mtMK.Add(new Drift { m = t, p = p });
                        // salt: alternating Na+ and Cl− ions at the same positions
                        bool ni = (x + y + z) % 2 == 0;
                        // The parity of x+y+z alternates along every axis, giving a checkerboard.
                        // Example: (0,0,0) is Na+ and (1,0,0) is Cl−.
                        Transform it = Node(ni ? "Na+" : "Cl-", _mtSlabI, false).transform;
                        it.localPosition = p;
                        // sy is declared inside the loop, so each lambda captures its own symbol.
                        string sy = ni ? "Na" : "Cl";
                        MeshRenderer im = Ball(it, "Ion", ni ? 0.15f : 0.24f, () => ElMat(sy), false);
                        PlusLabel(it, im.transform, ni ? Hex("a5d8ff", 1f) : Hex("ffc9c9", 1f), 5f, ni ? "+" : "−");
                        _mtII.Add(new Drift { m = it, p = p });
                    }
            for (int i = 0; i < 34; i++)
            {
                Ball3 b = Electron(_mtSlabM, "Free Electron", 0.05f, Hex("74c0fc", 1f), false);
                ColorBall(b, Hex("74c0fc", 1f), 1.3f);
                // The 34 electrons start within ±1.4, ±0.7 and ±0.4 of the slab center.
                b.root.localPosition = new Vector3(Rnd(-1.4f, 1.4f), Rnd(-0.7f, 0.7f), Rnd(-0.4f, 0.4f));
                _mtHE.Add(new Drift { m = b.root, v = RndV(-1f, 1f).normalized * 0.7f });
            }
            // Puts both hammers back at their raised start positions.
            _mtHamM.localPosition = new Vector3(-2.4f, 2.2f, 0f);
            _mtHamI.localPosition = new Vector3(2.4f, 2.2f, 0f);
        }

        private void ResetMetal()
        {
            // Also clears the quiz answer and checklist. MetalReset calls MetalUI, and it runs
            // again after the note is set.
            _mtChk.Clear(); _mtAsked = false; _mtPick = -1;
            MetalReset();
            Note(_mtMsg, "আগে অনুমান করুন, তারপর পরীক্ষা করুন।", 0);
            MetalUI();
        }

        private void MetalReset()
        {
            _mtBat = _mtHeat = false;
            // Has as many entries as the lattice has x columns.
            for (int i = 0; i < 7; i++) _mtTc[i] = 0f;
            // Runs after _mtBat is cleared, so the plates are hidden.
            MetalMode(false);
            SetTitle("তামার ধাতব বন্ধন", Hex("ffc078", 1f));
            ResultTo3D("", 0); HideResult();
            ShowTip("ধনাত্মক শাঁস আর তাদের মাঝে মুক্ত ইলেকট্রন");
            MetalUI();
        }

        private void MetalMode(bool ham)
        {
            // Exactly one of the hammer scene and the lattice is active. The plates show only with
            // the battery on and the lattice in view.
            _mtHam.gameObject.SetActive(ham);
            _mtLat.gameObject.SetActive(!ham);
            _mtPlates.gameObject.SetActive(_mtBat && !ham);
        }

        private void MetalUI()
        {
            ShowActions(new[] { _mtBatBtn, _mtHeatBtn, _mtHamBtn, _mtReset });
            // Hammer mode is read from the node's own active flag. The null check covers calls
            // made before BuildMetalStage.
            bool ham = _mtHam && _mtHam.gameObject.activeSelf;
            SetPillText(_mtBatBtn, _mtBat ? "ব্যাটারি খুলুন" : "ব্যাটারি লাগান");
            SetPillText(_mtHeatBtn, _mtHeat ? "তাপ বন্ধ করুন" : "এক প্রান্তে তাপ দিন");
            SetPillText(_mtHamBtn, ham ? "আবার বাড়ি দিন" : "হাতুড়ি মারুন");
            SetText(_mtQ, "<b>আগে অনুমান করুন:</b> তামার তারে বিদ্যুৎ চলে কীসের জন্য?");
            MarkPills(_mtOpts, _mtAsked, 0, _mtPick);
            SetCheck(_mtCBat, "bat"); SetCheck(_mtCHeat, "heat"); SetCheck(_mtCHam, "ham");
            string[] steps = { "বাম প্যানেলের প্রশ্নের উত্তর দিন", "\"ব্যাটারি লাগান\" চাপুন", "\"এক প্রান্তে তাপ দিন\" চাপুন", "\"হাতুড়ি মারুন\", তারপর ৩ বার বাড়ি দিন" };
            // The guide step is the first unfinished item in the order answer, bat, heat, ham,
            // with 4 once all are done. If that step's toggle is already on while the lattice
            // shows, PointAll is used instead of pointing at the button.
            if (!_mtAsked) { Guide(steps, 0); PointPanel(_mtQ ? (RectTransform)_mtQ.transform.parent : null); }
            else if (!_mtChk.Contains("bat")) { Guide(steps, 1); if (_mtBat && !ham) PointAll(); else Point(_mtBatBtn); }
            else if (!_mtChk.Contains("heat")) { Guide(steps, 2); if (_mtHeat && !ham) PointAll(); else Point(_mtHeatBtn); }
            else if (!_mtChk.Contains("ham")) { Guide(steps, 3); Point(_mtHamBtn); }
            else { Guide(steps, 4); PointAll(); }
            UpdateBadge();
        }

        private void SetCheck(TextMeshProUGUI t, string k)
        {
            // Returns early when the checklist label is missing.
            if (!t) return;
            bool done = _mtChk.Contains(k);
            SetText(t, done ? "হয়েছে" : "বাকি");
            t.color = done ? CGood : CMuted;
        }

        private void MetalAnswer(int i)
        {
            // Only the first answer counts. Option 0 is correct and gets note tone 1, and any
            // other option gets tone 2.
            if (_mtAsked) return;
            _mtAsked = true; _mtPick = i;
            Note(_mtMsg, (i == 0 ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> ") + "শাঁসগুলো জায়গায় থাকে, শুধু সঞ্চরণশীল ইলেকট্রন ছুটে বিদ্যুৎ বয়ে নেয়। \"ব্যাটারি লাগান\" চেপে দেখুন।", i == 0 ? 1 : 2);
            MetalUI();
        }

        private void Mark(string k)
        {
            // HashSet.Add returns false for a repeated key, so repeated marks neither redraw the
            // UI nor celebrate again. With the keys bat, heat and ham, the celebration fires once,
            // when the third distinct key arrives.
            if (!_mtChk.Add(k)) return;
            MetalUI();
            if (_mtChk.Count == 3)
            {
                Note(_mtMsg, "<b>তিনটি পরীক্ষাই শেষ!</b> সবকিছুর মূলে সঞ্চরণশীল ইলেকট্রন।", 1);
                Celebrate(Vector3.zero);
            }
        }
    }
}
