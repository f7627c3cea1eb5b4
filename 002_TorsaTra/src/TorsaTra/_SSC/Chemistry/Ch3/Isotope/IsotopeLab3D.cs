/*
 * Builds the lab's 3D scenery and the molecule-builder view: a gradient backdrop dome, a star
 * field, point lights, billboards and the procedural meshes and glow texture they use. The star
 * field shares per-star phase, speed and base arrays between BuildStarMesh, which fills them, and
 * TwinkleStars, which turns them into vertex alpha, so TwinkleStars does nothing until a mesh has
 * been built. UpdateLights and UpdateWidths rescale the registered lights and line or trail widths
 * from one scale factor. The molecule is kept as an ordered list of symbol and count pairs in
 * _mol. AddAtom, ClearMol and ApplyPreset change that list and then call RenderMolecule, which
 * refreshes the rows, the mass-share bar, the sum, the preset highlight and the verdict text from
 * it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static TorsaTra._SSC.Chemistry.Ch3.Isotope.IsotopeContent;

namespace TorsaTra._SSC.Chemistry.Ch3.Isotope
{
public partial class IsotopeLab : MonoBehaviour
    {
        // ------------------------------------------------------------ scene parts
        void BuildBackdrop(Transform parent)
        {
            GameObject g = Node("Backdrop", parent);
            // The flag is copied straight after Node and before the Get calls. Scale, material and
            // shadow setup run only when it or _upgrade is set, while the mesh and the active
            // state are assigned on every call.
            bool created = _fresh;
            MeshFilter mf = Get<MeshFilter>(g);
            MeshRenderer mr = Get<MeshRenderer>(g);
            if (created || _upgrade)
            {
                // BuildSphere meshes have radius 0.5, so a scale of 260 gives a dome of radius
                // 130, outside the star shell at 70 to 120.
                g.transform.localScale = Vector3.one * 260f;
                // A queue of 2990 draws after opaque geometry (2000) and just before Unity's
                // default transparent queue (3000).
                mr.sharedMaterial = Persist("mat_backdrop_gradient", () => new Material(LabShaders.Find("Sprites/Default"))
                { name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990 });
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            Color top = backgroundTop, bottom = backgroundBottom;
            // The key string contains both colours, so changing backgroundTop or backgroundBottom
            // requests a different key and a dome built with the new gradient.
            mf.sharedMesh = Persist("mesh_dome_" + Key(top) + "_" + Key(bottom), () => GradientDome(top, bottom));
            g.SetActive(showBackdrop);

            GameObject g2 = Node("Stars", parent);
            bool created2 = _fresh;
            MeshFilter smf = Get<MeshFilter>(g2);
            MeshRenderer smr = Get<MeshRenderer>(g2);
            // Unlike the backdrop, the star material and shadow settings depend only on the
            // created flag, not on _upgrade.
            if (created2)
            {
                smr.sharedMaterial = Persist("mat_stars", () => new Material(LabShaders.Find("Sprites/Default"))
                { name = "IsoStars", mainTexture = GlowTex });
                smr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                smr.receiveShadows = false;
            }
            // The star field is CPU-animated here (not by a shader).
            // One quad per star keeps all star pixels in ONE mesh.
            BuildStarMesh();
            smf.sharedMesh = _starMesh;
            g2.SetActive(showStars);
        }

        /// <summary>All stars in ONE mesh = ONE draw call for the whole sky.
        /// CPU twinkle = alpha rewrite of 650 star quads per frame.</summary>
        void BuildStarMesh()
        {
            // The fixed seed gives the same star positions, sizes and twinkle parameters on every
            // build.
            var rng = new System.Random(23);
            const int n = 650;
            var verts = new Vector3[n * 4];
            var uvs = new Vector2[n * 4];
            var tris = new int[n * 6];
            _starCols = new Color32[n * 4];
            _starPhase = new float[n]; _starSpeed = new float[n]; _starBase = new float[n];
            for (int i = 0; i < n; i++)
            {
                // A uniform azimuth, plus a polar angle from the arccosine of a uniform value in
                // -1..1, spreads the stars evenly over the sphere rather than bunching them at the
                // poles.
                float a = (float)rng.NextDouble() * 2f * Mathf.PI, b = Mathf.Acos(2f * (float)rng.NextDouble() - 1f);
                // Stars sit at a random radius between 70 and 120, which gives the shell some
                // depth.
                float rad = 70f + (float)rng.NextDouble() * 50f;
                Vector3 p = new Vector3(Mathf.Sin(b) * Mathf.Cos(a), Mathf.Cos(b), Mathf.Sin(b) * Mathf.Sin(a)) * rad;
                // Each quad faces the origin. When the direction is near vertical (|y| >= 0.9),
                // the helper axis switches from up to right so the cross product does not collapse
                // to zero.
                Vector3 n2 = -p.normalized;
                Vector3 right = Vector3.Cross(n2, Mathf.Abs(n2.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                Vector3 up = Vector3.Cross(n2, right);
                // Mostly pinpricks, with a sparse population of larger soft glows.
                float half = rng.NextDouble() < 0.08 ? 0.55f + (float)rng.NextDouble() * 0.35f : 0.18f + (float)rng.NextDouble() * 0.22f;
                // The corners run bottom-left, top-left, top-right, bottom-right to match the UVs
                // below, and they form the triangles (0,1,2) and (0,2,3) of each quad.
                verts[i * 4]     = p - right * half - up * half;
                verts[i * 4 + 1] = p - right * half + up * half;
                verts[i * 4 + 2] = p + right * half + up * half;
                verts[i * 4 + 3] = p + right * half - up * half;
                uvs[i * 4] = new Vector2(0, 0); uvs[i * 4 + 1] = new Vector2(0, 1);
                uvs[i * 4 + 2] = new Vector2(1, 1); uvs[i * 4 + 3] = new Vector2(1, 0);
                tris[i * 6] = i * 4; tris[i * 6 + 1] = i * 4 + 1; tris[i * 6 + 2] = i * 4 + 2;
                tris[i * 6 + 3] = i * 4; tris[i * 6 + 4] = i * 4 + 2; tris[i * 6 + 5] = i * 4 + 3;
                // Phase is 0 to 2π, speed is 0.6 to 3.2 radians per second of time and base
                // brightness is 0.35 to 1.0, one value of each per star.
                _starPhase[i] = (float)rng.NextDouble() * 2f * Mathf.PI;
                _starSpeed[i] = 0.6f + (float)rng.NextDouble() * 2.6f;
                _starBase[i] = 0.35f + (float)rng.NextDouble() * 0.65f;
            }
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = verts; _starMesh.uv = uvs; _starMesh.triangles = tris;
            _starMesh.RecalculateBounds();
            // Writes the first set of vertex colours so the mesh has alpha before any frame
            // update.
            TwinkleStars(0f);
        }

        /// <summary>Slow organic per-star twinkle (independent sine phases),
        /// with a quadratic falloff so nothing pops in or out.</summary>
        void TwinkleStars(float time)
        {
            // Returns quietly if the mesh has been destroyed or the arrays were never built.
            if (!_starMesh || _starCols == null) return;
            // The three tints are cycled by star index, so a star's hue never changes and only its
            // alpha animates.
            var warm = new[] { new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.9f, 0.92f, 1f) };
            for (int i = 0; i < _starPhase.Length; i++)
            {
                // s lies in 0..1. Squaring it keeps brightness between 25% and 100% of the base,
                // so a star dims but never vanishes. For example, base 0.8 with starBrightness 1
                // gives 0.2 at s = 0 and 0.8 at s = 1.
                float s = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                float v = _starBase[i] * (0.25f + 0.75f * s * s) * starBrightness;
                Color32 c = new Color32((byte)(warm[i % 3].r * 255), (byte)(warm[i % 3].g * 255),
                                        (byte)(warm[i % 3].b * 255), (byte)(Mathf.Clamp01(v) * 255));
                // All four corners of a quad get the same colour, so each star fades as a whole.
                _starCols[i * 4] = _starCols[i * 4 + 1] = _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = c;
            }
            // The whole colour array is uploaded again on each call.
            _starMesh.colors32 = _starCols;
        }

        /// <summary>
        /// Position, type and colour are set only when the node is created. A StageLight entry is
        /// added on every call, with its distance from the parent taken from the transform as it
        /// stands.
        /// </summary>
        void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            GameObject g = Node(objName, parent);
            bool created = _fresh;
            Light l = Get<Light>(g);
            if (created)
            {
                g.transform.localPosition = pos;
                l.type = LightType.Point; l.color = c; l.shadows = LightShadows.None;
            }
            _lights.Add(new StageLight { light = l, local = g.transform.localPosition.magnitude, strength = strength });
        }

        void UpdateWidths(float scale)
        {
            // The Unity null comparisons skip renderers that have been destroyed. Each value is
            // the base width that the scale multiplies.
            foreach (var kv in _widths)
            {
                if (kv.Key is TrailRenderer tr && tr != null) tr.widthMultiplier = kv.Value * scale;
                else if (kv.Key is LineRenderer lr && lr != null) lr.widthMultiplier = kv.Value * scale;
            }
        }

        /// <summary>Light is radiance falling off: range AND brightness scale with
        /// the atom's rendered scale.</summary>
        void UpdateLights(float scale)
        {
            foreach (var sl in _lights)
            {
                if (!sl.light) continue;
                // The effective distance is floored at 0.01, range grows linearly and intensity
                // grows with its square. For example, local 2 at scale 0.5 gives eff 1, range 3
                // and intensity strength × lightIntensity.
                float eff = Mathf.Max(0.01f, sl.local * scale);
                sl.light.range = eff * 3f;
                sl.light.intensity = sl.strength * lightIntensity * eff * eff;
            }
        }

        void FaceCamera()
        {
            Camera cam = Cam;
            if (!cam) return;
            Quaternion r = cam.transform.rotation;
            // The loop runs backwards so that RemoveAt on destroyed transforms does not skip the
            // next entry. Inactive billboards keep their old rotation.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                Transform t = _billboards[i];
                if (t == null) { _billboards.RemoveAt(i); continue; }
                if (t.gameObject.activeInHierarchy) t.rotation = r;
            }
        }

        // ---------------------------------------------------------------- meshes
        static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            // The grid has one extra column and row, so the seam vertices are duplicated and u
            // runs fully from 0 to 1. For example, 48 × 32 gives 49 × 33 = 1617 vertices.
            int vc = (lat + 1) * (lon + 1);
            var v = new Vector3[vc]; var n = new Vector3[vc]; var uv = new Vector2[vc];
            for (int j = 0; j <= lat; j++)
            {
                float vv = j / (float)lat, ph = vv * Mathf.PI;
                for (int i = 0; i <= lon; i++)
                {
                    float u = i / (float)lon, th = u * Mathf.PI * 2f;
                    Vector3 d = new Vector3(Mathf.Sin(ph) * Mathf.Cos(th), Mathf.Cos(ph), Mathf.Sin(ph) * Mathf.Sin(th));
                    int k = j * (lon + 1) + i;
                    // Positions are scaled by 0.5 for a unit-diameter sphere. An inside sphere
                    // flips its normals so lighting faces the centre.
                    v[k] = d * 0.5f; n[k] = inside ? -d : d; uv[k] = new Vector2(u, 1f - vv);
                }
            }
            var t = new List<int>(lat * lon * 6);
            for (int j = 0; j < lat; j++)
                for (int i = 0; i < lon; i++)
                {
                    // a and b are the same column on two neighbouring latitude rows, and a + 1 and
                    // b + 1 are the next column.
                    int a = j * (lon + 1) + i, b = a + lon + 1;
                    // The inside case reverses the triangle winding, so faces are visible from
                    // within the dome.
                    if (inside) { t.Add(a); t.Add(b); t.Add(a + 1); t.Add(b); t.Add(b + 1); t.Add(a + 1); }
                    else { t.Add(a); t.Add(a + 1); t.Add(b); t.Add(b); t.Add(a + 1); t.Add(b + 1); }
                }
            var m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = v, normals = n, uv = uv };
            m.SetTriangles(t, 0);
            // Tangents are computed after both normals and UVs are set, since the calculation uses
            // them.
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        static Mesh GradientDome(Color top, Color bottom)
        {
            Mesh m = BuildSphere(48, 32, true);
            var v = m.vertices;
            var c = new Color[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                // Vertex y runs from -0.5 to 0.5. Multiplying by 1.6 and adding 0.5 saturates at y
                // = ±0.3125, so the bottom and top caps are solid colours with a smoothstep blend
                // between them.
                float y = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(v[i].y * 1.6f + 0.5f));
                c[i] = Color.Lerp(bottom, top, y);
                // Alpha is forced to 1 whatever alpha the input colours carry.
                c[i].a = 1f;
            }
            m.colors = c;
            m.name = "IsoGradientDome";
            return m;
        }

        static Mesh BuildQuad()
        {
            var m = new Mesh { name = "IsoQuad" };
            m.vertices = new[] { new Vector3(-.5f, -.5f, 0f), new Vector3(-.5f, .5f, 0f), new Vector3(.5f, .5f, 0f), new Vector3(.5f, -.5f, 0f) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            // With this winding, the front face is the one seen from negative Z, and the
            // recalculated normal points along -Z.
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Unit cone: base radius 0.5 at y=0, apex at y=1.</summary>
        static Mesh BuildCone()
        {
            // Each of the 24 segments gets its own side triangle and base triangle with unshared
            // vertices (144 in all), so the recalculated normals are flat per face.
            const int seg = 24;
            var v = new List<Vector3>();
            var t = new List<int>();
            for (int i = 0; i < seg; i++)
            {
                float a = i / (float)seg * Mathf.PI * 2f, b = (i + 1) / (float)seg * Mathf.PI * 2f;
                Vector3 p0 = new Vector3(Mathf.Cos(a) * 0.5f, 0f, Mathf.Sin(a) * 0.5f);
                Vector3 p1 = new Vector3(Mathf.Cos(b) * 0.5f, 0f, Mathf.Sin(b) * 0.5f);
                Vector3 apex = new Vector3(0f, 1f, 0f);
                int k = v.Count;
                v.Add(p0); v.Add(apex); v.Add(p1);
                t.Add(k); t.Add(k + 1); t.Add(k + 2);
                k = v.Count;
                v.Add(p0); v.Add(p1); v.Add(Vector3.zero);
                t.Add(k); t.Add(k + 1); t.Add(k + 2);
            }
            var m = new Mesh { name = "IsoCone" };
            m.SetVertices(v);
            m.SetTriangles(t, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// A rounded box: each of the six cube faces is subdivided, every point is
        /// clamped onto an inner box and pushed out by `r`, so all edges and
        /// corners are rounded with radius `r`.
        /// </summary>
        static Mesh RoundBox(float w, float h, float d, float r)
        {
            var verts = new List<Vector3>();
            var normals = new List<Vector3>();
            var tris = new List<int>();
            // half-extents of the inner box the faces are projected onto
            Vector3 inner = new Vector3(w * .5f - r, h * .5f - r, d * .5f - r);
            Vector3[] faces = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            // Each face has 25 × 25 = 625 vertices of its own, 3750 in all, and faces do not share
            // edge vertices.
            int res = 24; // per-face subdivision
            foreach (Vector3 n in faces)
            {
                // Rotating the components of an axis normal gives a perpendicular axis u, and v
                // completes the frame. For n = right, u = forward and v = down.
                Vector3 u = new Vector3(n.y, n.z, n.x), v = Vector3.Cross(n, u);
                int start = verts.Count;
                for (int j = 0; j <= res; j++)
                    for (int i = 0; i <= res; i++)
                    {
                        // The grid point sweeps the unit cube face from -1 to 1 along both u and
                        // v.
                        Vector3 p = n + u * (j / (float)res * 2f - 1f) + v * (i / (float)res * 2f - 1f);
                        // point on the unit cube face, scaled to the box
                        Vector3 q = new Vector3(p.x * (w * .5f), p.y * (h * .5f), p.z * (d * .5f));
                        // project onto the inner box (clamp), then round by r:
                        Vector3 cp = new Vector3(Mathf.Clamp(q.x, -inner.x, inner.x),
                                                 Mathf.Clamp(q.y, -inner.y, inner.y),
                                                 Mathf.Clamp(q.z, -inner.z, inner.z));
                        Vector3 nrm = (q - cp);
                        // When q already lies on the inner box, as it does everywhere when r is 0,
                        // the offset is zero and the face normal is used instead.
                        nrm = nrm.sqrMagnitude > 1e-8f ? nrm.normalized : n;
                        verts.Add(cp + nrm * r); normals.Add(nrm);
                    }
                for (int j = 0; j < res; j++)
                    for (int i = 0; i < res; i++)
                    {
                        int a = start + j * (res + 1) + i;
                        // Each grid cell becomes two triangles, using the row stride res + 1.
                        tris.Add(a); tris.Add(a + res + 1); tris.Add(a + 1);
                        tris.Add(a + 1); tris.Add(a + res + 1); tris.Add(a + res + 2);
                    }
            }
            // The 32-bit index format removes the 65535-vertex limit of the default 16-bit
            // indices.
            var m = new Mesh { name = "IsoGlassBox", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(verts); m.SetNormals(normals); m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Anti-aliased radial falloff - no hard disc borders:
        /// alpha = (1-r)^2.2. White core.
        /// </summary>
        static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoGlow" };
            var px = new Color[size * size];
            // c is the pixel-centre midpoint, and r is the distance from it divided by c, clamped
            // so the corners reach alpha 0. For size 64, c is 31.5.
            float c = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float r = Mathf.Clamp01(Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c);
                    // The falloff is steep near the edge. For example, r = 0.5 gives 0.5^2.2 ≈
                    // 0.22.
                    float a = Mathf.Pow(1f - r, 2.2f);
                    px[y * size + x] = new Color(1f, 1f, 1f, a);
                }
            tex.SetPixels(px);
            // Uploads the pixels without generating mipmaps and keeps the texture readable.
            tex.Apply(false, false);
            return tex;
        }
        /// <summary>
        /// A torus (not a scaled circle) so the loop has diameter, thickness and its own faces.
        /// rx (left/right) and rz (front/back) are the orbit's semi-axes and thick is the tube radius.
        /// </summary>
        static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            // The ring has seg + 1 cross-sections so the seam closes with duplicated vertices,
            // while the sides wrap by modulo and are not duplicated.
            var v = new Vector3[(seg + 1) * sides];
            var n = new Vector3[v.Length];
            for (int i = 0; i <= seg; i++)
            {
                float a = i / (float)seg * Mathf.PI * 2f;
                Vector3 c = new Vector3(rx * Mathf.Cos(a), 0f, rz * Mathf.Sin(a));
                // This is the ellipse tangent. Crossing up with it gives a horizontal vector
                // perpendicular to the path, and together with up it spans the tube's circular
                // cross-section.
                Vector3 r = new Vector3(-rx * Mathf.Sin(a), 0f, rz * Mathf.Cos(a));
                r = Vector3.Cross(Vector3.up, r.normalized);
                Vector3 u = r.normalized;
                for (int j = 0; j < sides; j++)
                {
                    float b = j / (float)sides * Mathf.PI * 2f;
                    Vector3 o = Vector3.up * Mathf.Cos(b) + u * Mathf.Sin(b);
                    v[i * sides + j] = c + o * thick;
                    n[i * sides + j] = o;
                }
            }
            var t = new List<int>(seg * sides * 6);
            for (int i = 0; i < seg; i++)
                for (int j = 0; j < sides; j++)
                {
                    // b wraps to side 0 after the last side, and c and d are the matching vertices
                    // on the next cross-section.
                    int a = i * sides + j, b = i * sides + (j + 1) % sides;
                    int c = a + sides, d = b + sides;
                    t.Add(a); t.Add(c); t.Add(b);
                    t.Add(b); t.Add(c); t.Add(d);
                }
            // The mesh has no UVs; normals come straight from the cross-section offsets.
            var m = new Mesh { name = "IsoRing", vertices = v, normals = n };
            m.SetTriangles(t, 0);
            m.RecalculateBounds();
            return m;
        }

        // ------------------------------------------------------------ M O L E C U L E
        //
        // Build a molecule from atoms in varying quantities: presets from
        // IsotopeContent or a free mode where you add atoms and vary every count.
        // Valid molecules bond; invalid combinations are flagged.

        void ClearMoleculeRefs()
        {
            // Only the reference lists are emptied here; the GameObjects they pointed to are not
            // touched.
            _mAtoms.Clear(); _mAtomType.Clear(); _mPop.Clear(); _mGoal.Clear();
            _mBonds.Clear(); _mLabels.Clear(); _molRows.Clear(); _segs.Clear(); _prePills.Clear();
        }

        /// <summary>
        /// Radius grows with the square root of mass. For example, a mass of 16 gives 0.26 + 4 ×
        /// 0.075 = 0.56.
        /// </summary>
        static float AtomR(int type) { return 0.26f + Mathf.Sqrt(MolAtoms[type].mass) * 0.075f; }

        Material AtomMat(int type)
        {
            var t = MolAtoms[type];
            Color c = Hex(t.col, 1f);
            // Na and S pass .85 instead of .8 as the third argument, and Na also passes .3 instead
            // of .05 as the fourth. The material key is built from the symbol.
            return Lit("atom_" + t.sym, c, (t.sym == "Na" || t.sym == "S") ? .85f : .8f,
                       t.sym == "Na" ? .3f : .05f, c * .12f);
        }

        void BuildMolecule()
        {
            // A fixed pool of BondPool bonds and AtomPool atoms is created up front, all inactive,
            // which caps how many of each can be shown.
            _molRoot = Node("Molecule Model", _view).transform;
            _molGroup = Node("Molecule", _molRoot).transform;
            // Bonds (thin sticks between atoms) are created before the atoms.
            var bondMat = Lit("bond_dark", Hex("27313d"), .88f, .25f, Color.black);
            var bondRoot = Node("Bonds", _molGroup).transform;
            for (int i = 0; i < BondPool; i++)
            {
                MeshRenderer b = MeshObj(bondRoot, "Bond " + (i + 1).ToString("00"), CylMesh, bondMat, new Vector3(.14f, 1f, .14f));
                // Pooled bonds from an earlier build get the current material again when _upgrade
                // is set.
                if (_upgrade) b.sharedMaterial = bondMat; // re-apply the material on upgrade
                b.gameObject.SetActive(false);
                _mBonds.Add(b);
            }
            var atomRoot = Node("Atoms", _molGroup).transform;
            for (int i = 0; i < AtomPool; i++)
            {
                // Every pooled atom starts with type 0's material. _mAtomType, _mPop and _mGoal
                // are kept parallel to _mAtoms by index.
                MeshRenderer a = Ball(atomRoot, "Atom " + (i + 1).ToString("00"), 0.5f, () => AtomMat(0));
                _mLabels.Add(Label(a.transform, "", Color.white, 5.2f, "Symbol"));
                a.gameObject.SetActive(false);
                _mAtoms.Add(a); _mAtomType.Add(0); _mPop.Add(0f); _mGoal.Add(Vector3.zero);
            }
            _molLabel = Label(_molRoot, "", Hex("ffd6e2"), 6.5f, "Formula");
            // Label positions are set only when the label node is fresh, so positions that already
            // exist are kept.
            if (_fresh) _molLabel.transform.localPosition = new Vector3(0, 3.9f, 0);
            _molMore = Label(_molRoot, "", Hex("a7b4d6"), 3.6f, "More");
            if (_fresh) _molMore.transform.localPosition = new Vector3(0, -3.9f, 0);
        }

        // ---- derived accessors ----
        float MolTotal() { float m = 0f; foreach (var kv in _mol) m += MolAtoms[AtomIndex(kv.Key)].mass * kv.Value; return m; }
        /// <summary>
        /// Symbols appear in the order they were added, and a count of 1 gets no subscript.
        /// </summary>
        string FormulaText()
        {
            var sb = new StringBuilder();
            foreach (var kv in _mol)
            {
                sb.Append(kv.Key);
                if (kv.Value > 1) sb.Append(Sub(kv.Value));
            }
            return sb.ToString();
        }

        // ---- mutation + render ----
        void AddAtom(string sym, int d)
        {
            // d may be negative. Dropping a count to 0 or below removes the entry, and a new
            // symbol always starts at 1 whatever the positive d. An unknown symbol with d <= 0
            // changes nothing but still re-renders.
            int i = _mol.FindIndex(kv => kv.Key == sym);
            if (i >= 0)
            {
                int v = _mol[i].Value + d;
                if (v <= 0) _mol.RemoveAt(i); else _mol[i] = new KeyValuePair<string, int>(sym, v);
            }
            else if (d > 0) _mol.Add(new KeyValuePair<string, int>(sym, 1));
            RenderMolecule(true);
        }
        void ClearMol() { _mol.Clear(); RenderMolecule(false); }

        void ApplyPreset(int i)
        {
            // An out-of-range preset index is clamped to the first or last preset.
            var p = Presets[Mathf.Clamp(i, 0, Presets.Length - 1)];
            _mol.Clear();
            // Relies on the preset's sym and count arrays having the same length.
            for (int k = 0; k < p.sym.Length; k++) _mol.Add(new KeyValuePair<string, int>(p.sym[k], p.count[k]));
            RenderMolecule(false);
        }
        /// <summary>Index of the preset whose atom multiset matches the builder, or -1.</summary>
        int PresetMatch()
        {
            // Matching ignores order: the entry counts must be equal and each preset symbol must
            // appear with the same count. The first matching preset is returned.
            for (int pi = 0; pi < Presets.Length; pi++)
            {
                var pr = Presets[pi];
                if (pr.sym.Length != _mol.Count) continue;
                bool ok = true;
                for (int k = 0; k < pr.sym.Length && ok; k++)
                {
                    int idx = _mol.FindIndex(kv => kv.Key == pr.sym[k]);
                    ok = idx >= 0 && _mol[idx].Value == pr.count[k];
                }
                if (ok) return pi;
            }
            return -1;
        }

        void RenderMolecule(bool pop)
        {
            // The total mass and the formula are computed once and reused by every section below.
            float total = MolTotal();
            string formula = FormulaText();

            // --- ingredient rows ---
            SetText(_formula, _mol.Count > 0 ? formula
                : "<size=45%><color=#A7B4D6>ওপরের পরমাণুতে চেপে অণু বানান</color></size>");
            // _molRows is a fixed pool. Rows past the number of entries are hidden, and entries
            // beyond the pool size get no row.
            for (int i = 0; i < _molRows.Count; i++)
            {
                MolRow r = _molRows[i];
                bool on = i < _mol.Count;
                r.go.SetActive(on);
                if (!on) continue;
                var kv = _mol[i];
                MolAtom t = MolAtoms[AtomIndex(kv.Key)];
                SetText(r.sym, kv.Key);
                if (r.sym) r.sym.color = t.sym == "H" ? CInk : (t.sym == "C" ? Hex("adb5bd") : Hex(t.col));
                SetText(r.calc, IsotopeContent.Num(t.mass) + " × " + kv.Value + " = " + IsotopeContent.Num(t.mass * kv.Value));
                // Each percentage is rounded on its own, so the shown values need not add up to
                // 100.
                SetText(r.pct, total > 0 ? Mathf.RoundToInt(t.mass * kv.Value / total * 100f) + "%" : "");
            }
            // the proportional mass-share bar under the rows
            if (_barGo) _barGo.SetActive(_mol.Count > 0);
            for (int i = 0; i < _segs.Count; i++)
            {
                Seg s = _segs[i];
                bool on = i < _mol.Count;
                s.img.gameObject.SetActive(on);
                if (!on) continue;
                var kv = _mol[i];
                MolAtom t = MolAtoms[AtomIndex(kv.Key)];
                // The total is floored at .001 to avoid dividing by zero. Shares become flexible
                // widths, so the segments split the bar in proportion to mass.
                float share = t.mass * kv.Value / Mathf.Max(.001f, total);
                s.le.flexibleWidth = Mathf.Max(.001f, share);
                s.img.color = Hex(t.col);
                // A segment shows its symbol only when its share exceeds 9%, which keeps narrow
                // segments without text.
                SetText(s.text, share > .09f ? kv.Key : "");
                if (s.text) s.text.color = (t.sym == "H" || t.sym == "S") ? Hex("222222") : Color.white;
            }

            // --- calculation line + result ---
            var calc = new StringBuilder();
            foreach (var kv in _mol)
            {
                if (calc.Length > 0) calc.Append(" + ");
                calc.Append(IsotopeContent.Num(MolAtoms[AtomIndex(kv.Key)].mass)).Append(" × ").Append(kv.Value);
            }
            // For two entries, the line reads like "1 × 2 + 16 × 1 = 18", with the total in bold.
            SetText(_mCalc, _mol.Count > 0 ? calc + " = <b>" + IsotopeContent.Num(total) + "</b>" : "");
            SetText(_mRes, _mol.Count > 0
                ? formula + "-এর আপেক্ষিক আণবিক ভর = <color=#F06AA8><size=125%>" + IsotopeContent.Num(total) + "</size></color>" : "");

            // --- preset highlighting ---
            int hit = PresetMatch();
            // Only the matching preset pill is switched on; with no match (-1) all are off.
            for (int i = 0; i < _prePills.Count; i++) SetPillOn(_prePills[i], i == hit);

            ChallengeUI(total);
            // _molValid and _molWhy are read only after these two calls.
            LayoutMolecule(pop);

            // --- real / off-syllabus verdict ---
            int natoms = 0; foreach (var kv in _mol) natoms += kv.Value;
            string why;
            // The verdict is chosen in this order: empty, a single atom, invalid, a known preset's
            // own text, then a generic valid message.
            if (_mol.Count == 0) why = "নিচের বোতাম থেকে চেনা অণু বেছে নিন, বা নিজে পরমাণু যোগ করুন।";
            else if (natoms == 1) why = "এটি শুধু একটি পরমাণু, এখনো অণু নয়। আরও পরমাণু যোগ করুন।";
            else if (!_molValid) why = "<color=#FF8A80><b>এই জোড়া বাস্তবে অণু বানায় না।</b></color> " + _molWhy
                + " তাই 3D-তে পরমাণুগুলো বন্ধন ছাড়া আলাদা ভাসছে। তবে ভরের হিসাব একই নিয়মে হয়।";
            else if (hit >= 0) why = Presets[hit].real;
            else why = "<color=#5FD394><b>যোজ্যতা মিলে যায়</b></color>, তাই এমন অণু হতে পারে। "
                + "3D-তে যোজ্যতা মেনে একটি সম্ভাব্য গঠন দেখানো হলো (একই সংকেতে একাধিক গঠনও হতে পারে)।";
            SetText(_mReal, why);
            // The label turns red and gains the extra suffix only when the molecule is invalid and
            // has more than one atom.
            SetLabel(_molLabel, _mol.Count > 0
                ? formula + "  ·  " + IsotopeContent.Num(total) + (_molValid || natoms <= 1 ? "" : "  ·  অণু নয়")
                : "", _molValid || natoms <= 1 ? Hex("ffd6e2") : Hex("ff8a80"));
            // The badge is refreshed only while tab 3 is the current tab.
            if (_tab == 3) UpdateBadge();
        }
    }
}
