/*
 * Builds the lab's scenery and the rusting-nail and acid stage, and keeps both in step with the
 * view. BuildBackdrop sets up a colour-gradient dome and a twinkling star field. Trail and
 * AddLight record base widths and light strengths in _widths and _lights, which UpdateWidths and
 * UpdateLights later rescale by one size factor. A set of static builders makes the meshes and the
 * glow texture used across the scene. BuildLifeStage creates the nails, beaker and pH scale once.
 * ResetLife and SetLfMode then switch between the rust mode (0) and the acid mode (1), showing one
 * rig and its controls and hiding the other.
 */
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    public partial class ReactionLab : MonoBehaviour
    {
        /// <summary>A trail laid through two points, so its width can be scaled to the node size.</summary>
        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // This is checked before Get, so the styling below is applied only when the object had
            // no TrailRenderer yet; the emitting flag and the width entry are set on every call.
            bool style = !go.GetComponent<TrailRenderer>();
            var t = Get<TrailRenderer>(go);
            if (style)
            {
                t.sharedMaterial = LineMat; t.time = 0.45f; t.minVertexDistance = 0.01f;
                // The width falls from full at the head to zero at the tail, and the gradient
                // fades alpha from 0.7 to 0 over the same length, so the trail tapers and
                // dissolves over its 0.45 s lifetime.
                t.widthCurve = new AnimationCurve(new Keyframe(0, 1f), new Keyframe(1, 0f));
                var g = new Gradient();
                g.SetKeys(new[] { new GradientColorKey(c, 0), new GradientColorKey(c, 1) },
                          new[] { new GradientAlphaKey(0.7f, 0), new GradientAlphaKey(0f, 1) });
                t.colorGradient = g; t.numCapVertices = 4; t.alignment = LineAlignment.View;
                t.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; t.receiveShadows = false;
            }
            // Trails emit only in play mode, so calling this in the editor does not lay down a
            // trail.
            t.emitting = Application.isPlaying;
            // The base width is stored next to the renderer so UpdateWidths can multiply it by the
            // current scale; each call adds another entry.
            _widths.Add(new System.Collections.Generic.KeyValuePair<Component, float>(t, width));
            return t;
        }

        void BuildBackdrop(Transform parent)
        {
            var dome = Node("Backdrop", parent, true);
            bool fresh = _fresh;
            var domeF = Get<MeshFilter>(dome);
            var domeR = Get<MeshRenderer>(dome);
            // Scale and material are set only on a fresh node or during an upgrade, but the mesh
            // and active state below are reassigned every call.
            if (fresh || _upgrade)
            {
                // BuildSphere makes a sphere of diameter 1, so a scale of 260 gives a radius of
                // 130, larger than the 70 to 120 shell the stars are placed on.
                dome.transform.localScale = Vector3.one * 260f;
                domeR.sharedMaterial = Persist("mat_backdrop_gradient", () =>
                    new Material(LabShaders.Find("Sprites/Default")) { name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990 });
                domeR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; domeR.receiveShadows = false;
            }
            Color top = backgroundTop, bot = backgroundBottom;
            // The cache key includes both colours, so changing either colour yields a different
            // dome mesh, while the same pair of colours is looked up under the same key.
            domeF.sharedMesh = Persist("mesh_dome_" + Key(top) + "_" + Key(bot), () => GradientDome(top, bot));
            dome.SetActive(showBackdrop);

            var sky = Node("Stars", parent, true);
            bool starFresh = _fresh;
            var skyF = Get<MeshFilter>(sky);
            var skyR = Get<MeshRenderer>(sky);
            // The star material is set up only on a fresh node; unlike the dome, _upgrade does not
            // trigger it.
            if (starFresh)
            {
                skyR.sharedMaterial = Persist("mat_stars", () =>
                    new Material(LabShaders.Find("Sprites/Default")) { name = "IsoStars", mainTexture = GlowTex });
                skyR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; skyR.receiveShadows = false;
            }
            // The star mesh is regenerated on every build, but the fixed seed places the stars the
            // same way each time.
            BuildStarMesh();
            skyF.sharedMesh = _starMesh;
            sky.SetActive(showStars);
        }

        /// <summary>
        /// The star field is one mesh: each star is a camera-facing quad carrying its own colour.
        /// A handful are made much larger so they read as bright points, and a fixed seed scatters them
        /// the same way every run. Positions are computed once; only the per-star colour is animated.
        /// </summary>
        void BuildStarMesh()
        {
            const int n = 650;
            var rnd = new System.Random(23);
            var v = new Vector3[n * 4];
            var uv = new Vector2[n * 4];
            var tri = new int[n * 6];
            _starCols = new Color32[n * 4];
            _starPhase = new float[n]; _starSpeed = new float[n]; _starBase = new float[n];
            for (int i = 0; i < n; i++)
            {
                float azi = (float)rnd.NextDouble() * Mathf.PI * 2f;
                // Taking acos of a uniform value in [-1, 1] spreads the polar angle so stars are
                // uniform over the sphere rather than bunched at the poles.
                float pol = Mathf.Acos(2f * (float)rnd.NextDouble() - 1f);
                // Each star lies between 70 and 120 units from the centre.
                float dist = 70f + (float)rnd.NextDouble() * 50f;
                Vector3 center = new Vector3(Mathf.Sin(pol) * Mathf.Cos(azi), Mathf.Cos(pol), Mathf.Sin(pol) * Mathf.Sin(azi)) * dist;
                Vector3 f = -center.normalized;
                // When the inward direction is nearly vertical (|y| of 0.9 or more), crossing it
                // with up would give an almost-zero vector, so right is used as the reference axis
                // instead.
                Vector3 right = Vector3.Cross(f, Mathf.Abs(f.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                Vector3 u = Vector3.Cross(f, right);
                // A small fraction are made much larger so they read as genuinely bright points.
                float r = rnd.NextDouble() < 0.08 ? (0.55f + (float)rnd.NextDouble() * 0.35f) : (0.18f + (float)rnd.NextDouble() * 0.22f);
                // The four corners go bottom-left, top-left, top-right, bottom-right in the quad's
                // right/up frame, matching the UV order and the triangle pairs (0,1,2) and
                // (0,2,3).
                v[i * 4 + 0] = center - right * r - u * r; v[i * 4 + 1] = center - right * r + u * r;
                v[i * 4 + 2] = center + right * r + u * r; v[i * 4 + 3] = center + right * r - u * r;
                uv[i * 4 + 0] = new Vector2(0, 0); uv[i * 4 + 1] = new Vector2(0, 1);
                uv[i * 4 + 2] = new Vector2(1, 1); uv[i * 4 + 3] = new Vector2(1, 0);
                tri[i * 6 + 0] = i * 4; tri[i * 6 + 1] = i * 4 + 1; tri[i * 6 + 2] = i * 4 + 2;
                tri[i * 6 + 3] = i * 4; tri[i * 6 + 4] = i * 4 + 2; tri[i * 6 + 5] = i * 4 + 3;
                // Random phase, speed (0.6 to 3.2) and base brightness (0.35 to 1.0) keep the
                // stars from pulsing together.
                _starPhase[i] = (float)rnd.NextDouble() * Mathf.PI * 2f;
                _starSpeed[i] = 0.6f + (float)rnd.NextDouble() * 2.6f;
                _starBase[i] = 0.35f + (float)rnd.NextDouble() * 0.65f;
            }
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = v; _starMesh.uv = uv; _starMesh.triangles = tri;
            _starMesh.RecalculateBounds();
            // Calling this with time 0 fills the colour buffer at once, so the mesh has colours
            // before the first animation frame.
            TwinkleStars(0f);
        }

        /// <summary>Recolours each star's face by its own colour and phase. Vertices never move.</summary>
        void TwinkleStars(float time)
        {
            // Returns early until BuildStarMesh has made both the mesh and the colour buffer.
            if (!_starMesh || _starCols == null) return;
            Color[] hues = StarTints;
            for (int i = 0; i < _starPhase.Length; i++)
            {
                float pulse = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                // Squaring the pulse keeps stars dim for longer than they stay bright. With base
                // 0.8, a pulse of 1 gives 0.8 and a pulse of 0 gives 0.2, both then multiplied by
                // starBrightness.
                float bright = _starBase[i] * (0.25f + 0.75f * pulse * pulse) * starBrightness;
                // The tint cycles through the first three StarTints entries by star index, so the
                // array needs at least three colours.
                Color h = hues[i % 3];
                // Only alpha carries brightness; it is clamped to 0 to 1 before being turned into
                // a byte, so a starBrightness above 1 saturates instead of wrapping.
                Color32 c = new Color32((byte)(h.r * 255f), (byte)(h.g * 255f), (byte)(h.b * 255f), (byte)(Mathf.Clamp01(bright) * 255));
                // All four corners get the same colour, so each quad is evenly tinted.
                _starCols[i * 4] = _starCols[i * 4 + 1] = _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = c;
            }
            // The whole colour array is assigned back because changing _starCols alone does not
            // update the mesh.
            _starMesh.colors32 = _starCols;
        }

        void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            var lg = Node(objName, parent, true);
            bool fresh = _fresh;
            var L = Get<Light>(lg);
            // Position, type and colour are set only on a fresh node; on a rebuild the existing
            // light keeps what it has.
            if (fresh)
            {
                lg.transform.localPosition = pos;
                L.type = LightType.Point; L.color = c; L.shadows = LightShadows.None;
            }
            // local is the light's distance from its parent's origin, read from the current
            // position even when it was not set here. UpdateLights scales range and intensity from
            // it.
            _lights.Add(new StageLight { light = L, local = lg.transform.localPosition.magnitude, strength = strength });
        }

        /// <summary>Rescales the width of every registered trail and line by the given factor.</summary>
        void UpdateWidths(float scale)
        {
            foreach (var kv in _widths)
            {
                // Entries whose renderer has been destroyed fail Unity's null check and are
                // skipped, but they remain in the list.
                if (kv.Key is TrailRenderer tr && tr) tr.widthMultiplier = kv.Value * scale;
                else if (kv.Key is LineRenderer lr && lr) lr.widthMultiplier = kv.Value * scale;
            }
        }

        void UpdateLights(float scale)
        {
            foreach (var s in _lights)
            {
                if (!s.light) continue;
                // The distance is scaled and floored at 0.01 so range and intensity never reach
                // zero. For example, local 2 at scale 0.5 gives r = 1, range 3 and intensity
                // strength × lightIntensity.
                float r = Mathf.Max(0.01f, s.local * scale);
                s.light.range = r * 3f;
                // Intensity grows with the square of the scaled distance, so halving the scale
                // cuts it to a quarter.
                s.light.intensity = s.strength * lightIntensity * r * r;
            }
        }

        /// <summary>Keep billboards turned square on.</summary>
        void FaceCamera()
        {
            var c = Cam;
            if (!c) return;
            var rot = c.transform.rotation;
            // Iterating backwards lets destroyed entries be removed in place without skipping the
            // next one.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                var t = _billboards[i];
                if (!t) { _billboards.RemoveAt(i); continue; }
                if (!t.gameObject.activeInHierarchy) continue;
                // Each billboard copies the camera's rotation instead of looking at its position,
                // so all billboards stay parallel to the view plane.
                t.rotation = rot;
            }
        }

        /// <summary>Builds a UV-sphere, or an inward-facing dome from the same grid.</summary>
        static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            // The grid has one extra row and column, so the seam and the poles get duplicate
            // vertices and U runs fully from 0 to 1. For lon 96 and lat 64 that is 97 × 65 = 6305
            // vertices.
            var vs = new Vector3[(lat + 1) * (lon + 1)];
            var ns = new Vector3[vs.Length];
            var uv = new Vector2[vs.Length];
            for (int y = 0; y <= lat; y++)
            {
                float t = y / (float)lat, pA = t * Mathf.PI;
                for (int x = 0; x <= lon; x++)
                {
                    float s = x / (float)lon, th = s * Mathf.PI * 2f;
                    var p = new Vector3(Mathf.Sin(pA) * Mathf.Cos(th), Mathf.Cos(pA), Mathf.Sin(pA) * Mathf.Sin(th));
                    int i = y * (lon + 1) + x;
                    // Vertices lie at radius 0.5, a unit-diameter sphere. V is flipped so the top
                    // pole maps to V = 1, and inward meshes flip their normals.
                    vs[i] = p * 0.5f; ns[i] = inside ? -p : p; uv[i] = new Vector2(s, 1f - t);
                }
            }
            var tris = new System.Collections.Generic.List<int>(lat * lon * 6);
            for (int y = 0; y < lat; y++)
                for (int x = 0; x < lon; x++)
                {
                    // a is the current grid vertex and b the one directly below it on the next
                    // latitude row.
                    int a = y * (lon + 1) + x, b = a + lon + 1;
                    // The inward dome reverses the triangle winding as well as the normals, so its
                    // faces are seen from inside.
                    if (inside)
                    {
                        tris.Add(a); tris.Add(b); tris.Add(a + 1); tris.Add(b); tris.Add(b + 1); tris.Add(a + 1);
                    }
                    else
                    {
                        tris.Add(a); tris.Add(a + 1); tris.Add(b); tris.Add(b); tris.Add(a + 1); tris.Add(b + 1);
                    }
                }
            var m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = vs, normals = ns, uv = uv };
            m.SetTriangles(tris, 0); m.RecalculateTangents(); m.RecalculateBounds();
            return m;
        }

        static Mesh GradientDome(Color top, Color bottom)
        {
            var m = BuildSphere(96, 64, true);
            var v = m.vertices;
            var cols = new Color[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                // Local y runs from -0.5 to 0.5, so f runs from 0.075 to 0.925. The line after
                // applies the smootherstep curve 6f⁵ − 15f⁴ + 10f³ to flatten the gradient near
                // the poles.
                float f = Mathf.Clamp01(v[i].y * 0.85f + 0.5f);
                f = f * f * f * (f * (f * 6 - 15) + 10);
                // The horizon colour is 55% of the way from bottom to top and 8% brighter. At the
                // equator f is 0.5, which gives exactly this colour.
                Color hor = Color.Lerp(bottom, top, 0.55f) * 1.08f;
                cols[i] = f < 0.5f ? Color.Lerp(bottom, hor, f * 2f) : Color.Lerp(hor, top, (f - 0.5f) * 2f);
                // Multiplying a Color scales alpha too, so alpha is reset to 1 to keep the dome
                // opaque.
                cols[i].a = 1f;
            }
            m.colors = cols; m.name = "IsoGradientDome";
            return m;
        }

        static Mesh BuildQuad()
        {
            var m = new Mesh { name = "IsoQuad" };
            // A unit quad centred on the origin in the XY plane; with this clockwise order seen
            // from -Z, it faces the -Z direction.
            m.vertices = new[] { new Vector3(-0.5f, -0.5f), new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f), new Vector3(0.5f, -0.5f) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        static Mesh BuildCone()
        {
            var vs = new System.Collections.Generic.List<Vector3>();
            var tris = new System.Collections.Generic.List<int>();
            const int seg = 24;
            // Each of the 24 segments gets its own side triangle to the tip at y = 1 and a base
            // triangle to the centre. No vertices are shared, so RecalculateNormals gives flat
            // facets.
            for (int i = 0; i < seg; i++)
            {
                float a0 = i / (float)seg * Mathf.PI * 2f, a1 = (i + 1) / (float)seg * Mathf.PI * 2f;
                Vector3 p0 = new Vector3(Mathf.Cos(a0) * 0.5f, 0, Mathf.Sin(a0) * 0.5f);
                Vector3 p1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0, Mathf.Sin(a1) * 0.5f);
                Vector3 tip = new Vector3(0, 1, 0);
                int b = vs.Count;
                vs.Add(p0); vs.Add(tip); vs.Add(p1);
                tris.Add(b); tris.Add(b + 1); tris.Add(b + 2);
                b = vs.Count;
                vs.Add(p0); vs.Add(p1); vs.Add(Vector3.zero);
                tris.Add(b); tris.Add(b + 1); tris.Add(b + 2);
            }
            var m = new Mesh { name = "IsoCone" };
            m.SetVertices(vs); m.SetTriangles(tris, 0);
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        /// <summary>A rounded box whose corners follow a sphere of radius r (glass beaker body).</summary>
        static Mesh RoundBox(float w, float h, float d, float r)
        {
            var vs = new System.Collections.Generic.List<Vector3>();
            var ns = new System.Collections.Generic.List<Vector3>();
            var tris = new System.Collections.Generic.List<int>();
            // half is the inner box that the rounding sphere's centre may move in; its components
            // stay non-negative only while r is at most half of each dimension.
            Vector3 half = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);
            Vector3[] faces = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            int segs = 24;
            foreach (var fn in faces)
            {
                // Shifting fn's components gives an axis perpendicular to the face, and the cross
                // product gives the second one, spanning the face grid.
                Vector3 u = new Vector3(fn.y, fn.z, fn.x), v = Vector3.Cross(fn, u);
                int b = vs.Count;
                for (int y = 0; y <= segs; y++)
                    for (int x = 0; x <= segs; x++)
                    {
                        Vector3 pq = fn + u * (y / (float)segs * 2f - 1f) + v * (x / (float)segs * 2f - 1f);
                        Vector3 e = new Vector3(pq.x * (w * 0.5f), pq.y * (h * 0.5f), pq.z * (d * 0.5f));
                        // Clamping the face point to the inner box finds the nearest point on it.
                        // On flat regions the offset is r along the face normal, so the vertex
                        // lands back on the face; near edges and corners it bends onto the
                        // rounding sphere.
                        Vector3 c = new Vector3(Mathf.Clamp(e.x, -half.x, half.x), Mathf.Clamp(e.y, -half.y, half.y), Mathf.Clamp(e.z, -half.z, half.z));
                        Vector3 n = (e - c);
                        // If the offset is almost zero (for example r = 0), the face normal is
                        // used so normalising does not divide by zero.
                        Vector3 nrm = n.sqrMagnitude > 1e-8f ? n.normalized : fn;
                        vs.Add(c + nrm * r); ns.Add(nrm);
                    }
                for (int y = 0; y < segs; y++)
                    for (int x = 0; x < segs; x++)
                    {
                        // Each face has 25 × 25 vertices starting at b, so the row below vertex i
                        // is i + segs + 1.
                        int i = b + y * (segs + 1) + x;
                        tris.Add(i); tris.Add(i + segs + 1); tris.Add(i + 1);
                        tris.Add(i + 1); tris.Add(i + segs + 1); tris.Add(i + segs + 2);
                    }
            }
            var m = new Mesh { name = "IsoGlassBox", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(vs); m.SetNormals(ns); m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        static Texture2D BuildGlowTexture(int size)
        {
            var t = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoGlow"
            };
            var px = new Color[size * size];
            // c is the pixel centre. d is the distance from it over c, clamped to 1, so alpha
            // reaches 0 at the edge midpoints and stays 0 in the corners.
            float c = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float d = Mathf.Clamp01(Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c);
                    // The 2.2 power steepens the falloff. For size 64, c is 31.5; a pixel 15.75
                    // from the centre has d = 0.5 and alpha of about 0.22.
                    float a = Mathf.Pow(1f - d, 2.2f);
                    px[y * size + x] = new Color(1, 1, 1, a);
                }
            // RGB is white, so the tint comes from the material or vertex colours. Apply is called
            // without mipmaps and keeps the texture readable.
            t.SetPixels(px); t.Apply(false, false);
            return t;
        }

        static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            // One extra ring repeats the first, closing the loop along its length; around the
            // tube, the sides wrap with modulo instead.
            var vs = new Vector3[(seg + 1) * sides];
            var ns = new Vector3[vs.Length];
            for (int i = 0; i <= seg; i++)
            {
                float a = i / (float)seg * Mathf.PI * 2f;
                Vector3 c = new Vector3(rx * Mathf.Cos(a), 0, rz * Mathf.Sin(a));
                Vector3 tang = new Vector3(-rx * Mathf.Sin(a), 0, rz * Mathf.Cos(a));
                // Up crossed with the ellipse tangent gives the horizontal outward normal. At
                // angle 0 the tangent points along +Z, which gives +X.
                Vector3 nrm = Vector3.Cross(Vector3.up, tang.normalized).normalized;
                for (int s = 0; s < sides; s++)
                {
                    float b = s / (float)sides * Mathf.PI * 2f;
                    // The cross-section circle spans up and the outward normal, so the tube's
                    // thickness is the radius of that circle.
                    Vector3 o = Vector3.up * Mathf.Cos(b) + nrm * Mathf.Sin(b);
                    vs[i * sides + s] = c + o * thick;
                    ns[i * sides + s] = o;
                }
            }
            var tris = new System.Collections.Generic.List<int>(seg * sides * 6);
            for (int i = 0; i < seg; i++)
                for (int s = 0; s < sides; s++)
                {
                    int a = i * sides + s, b = i * sides + (s + 1) % sides;
                    int c = a + sides, d = b + sides;
                    tris.Add(a); tris.Add(c); tris.Add(b);
                    tris.Add(b); tris.Add(c); tris.Add(d);
                }
            var m = new Mesh { name = "IsoRing", vertices = vs, normals = ns };
            m.SetTriangles(tris, 0); m.RecalculateBounds();
            return m;
        }

        void ClearLifeRefs()
        {
            // Only references are dropped here; the objects they point to are not destroyed.
            _nails.Clear(); _lfBk = null; _lfTabs.Clear(); _lfModes = _lfAcPills = null;
            _lfAsk = null;
            _lfCheck = _lfPlus5 = _lfRReset = _lfAddBtn = null; _lfAReset = null;
        }

        void BuildLifeStage()
        {
            _lfRoot = Node("Life Model", _view, true).transform;
            _lfRust = Node("Rust", _lfRoot, false).transform;

            Solid(_lfRust, "Board", BoxMesh, Wood, new Vector3(0, -1.6f, 0), new Vector3(9.6f, 0.2f, 2f), Quaternion.identity, false);

            // Rust shades so the mottled coating reads as three tones, not one flat brown.
            var rustPal = new[] { Lit("rust_a", Hex("8b3a0f"), 0.05f, 0, Color.black), Lit("rust_b", Hex("a0522d"), 0.05f, 0, Color.black), Lit("rust_c", Hex("6e2c0e"), 0.05f, 0, Color.black) };

            for (int i = 0; i < NL.Length; i++)
            {
                var nk = NL[i];
                var n = new Nail { s = nk, g = Node("Nail " + nk.k, _lfRust, false).transform };
                // Nails are 1.56 apart starting at x = -3.9, so the sixth (index 5) sits at 3.9.
                n.g.localPosition = new Vector3(-3.9f + i * 1.56f, -0.5f, 0);
                // Kinds "paint" and "oil" get low metallic values and distinct smoothness; every
                // other kind uses the metallic settings 0.75 and 0.7.
                n.metal = nk.k == "paint" || nk.k == "oil" ? 0.15f : 0.75f;
                n.smooth = nk.k == "oil" ? 0.92f : nk.k == "paint" ? 0.6f : 0.7f;
                var mat = Lit("nail_" + nk.k, nk.c, n.smooth, n.metal, Color.black);
                var shaft = Solid(n.g, "Shaft", CylMesh, mat, Vector3.zero, new Vector3(0.18f, 1.8f, 0.18f), Quaternion.identity, false);
                n.shaft = shaft.transform; n.parts.Add(shaft);
                n.parts.Add(Solid(n.g, "Head", CylMesh, mat, new Vector3(0, 0.93f, 0), new Vector3(0.48f, 0.07f, 0.48f), Quaternion.identity, false));
                // The tip cone is turned 180° so its apex points down below the shaft.
                n.parts.Add(Solid(n.g, "Tip", ConeMesh, mat, new Vector3(0, -0.9f, 0), new Vector3(0.18f, 0.3f, 0.18f), Quaternion.Euler(180, 0, 0), false));
                Label(n.g, nk.n, Hex("e9ecef"), 3.8f, "Name", false).transform.localPosition = new Vector3(0, -1.45f, 0.9f);

                // Only the bare nail gets the puddle, the droplets and the rust flakes.
                if (nk.k == "bare")
                {
                    // A damp patch around the bare nail shows where the water is coming from.
                    Solid(n.g, "Puddle", CylMesh, Glass("puddle", Hex("74c0fc", .45f), 0.95f), new Vector3(0, -1.06f, 0), new Vector3(1.1f, 0.02f, 1.1f), Quaternion.identity, false);
                    for (int d = 0; d < 6; d++)
                    {
                        var dr = Ball(n.g, "Droplet", 0.05f, () => Glass("droplet", Hex("a5d8ff", .6f), 0.95f), false);
                        float a = Rnd(0, 6.28f);
                        dr.transform.localPosition = new Vector3(Mathf.Cos(a) * 0.1f, Rnd(-0.6f, 0.6f), Mathf.Sin(a) * 0.1f);
                    }
                    // Flakes are randomised over the whole coated region and spin freely.
                    for (int f = 0; f < 70; f++)
                    {
                        float a = Rnd(0, 6.28f), h = Rnd(-0.9f, 0.9f);
                        var fk = Solid(n.g, "Rust Flake", BoxMesh, rustPal[f % 3],
                            new Vector3(Mathf.Cos(a) * 0.1f, h, Mathf.Sin(a) * 0.1f), new Vector3(0.06f, 0.04f, 0.05f), Random.rotation, false);
                        // Flakes start hidden and are kept in the nail's flakes list; their
                        // palette cycles through the three rust shades.
                        fk.gameObject.SetActive(false); n.flakes.Add(fk.transform);
                    }
                }
                _nails.Add(n);
            }

            // ---- Mode 2 rig: beaker + pH scale ----
            _lfAcid = Node("Acid", _lfRoot, false).transform;
            // The beaker starts with the liquid colour that PhColor gives for pH 1.5.
            _lfBk = MakeBeaker(_lfAcid, "Beaker", 0.75f, 0.62f, PhColor(1.5f));
            _lfBk.g.localPosition = new Vector3(-0.6f, -1.6f, 0);

            var ph = Node("pH Meter", _lfAcid, false).transform;
            ph.localPosition = new Vector3(1.9f, -0.4f, 0);
            for (int i = 0; i < 14; i++)
            {
                // Each step is coloured at its midpoint value, so step i shows pH i + 0.5.
                var c = PhColor(i + 0.5f);
                // Steps are 0.18 apart with height 0.17, leaving a small gap; the emission is 15%
                // of the step's own colour.
                Solid(ph, "Step", BoxMesh, Lit("ph_" + i, c, 0.5f, 0, c * 0.15f), new Vector3(0, -1.2f + i * 0.18f, 0), new Vector3(0.32f, 0.17f, 0.2f), Quaternion.identity, false);
            }
            // Only 0, 7 and 14 are labelled.
            for (int i = 0; i <= 14; i += 7)
            {
                var lbl = Label(ph, ReactionContent.Bn(i), Hex("e6e8f7"), 3f, "Number", false);
                // Labels sit on step boundaries: 0 lands at -1.29 under step 0, whose centre is
                // -1.2, and 14 lands at 1.23 above step 13, whose centre is 1.14.
                lbl.transform.localPosition = new Vector3(0.45f, -1.29f + i * 0.18f, 0);
            }
            // An arrow cone sits beside the scale, pointing at it.
            _lfArrow = Solid(ph, "Arrow", ConeMesh, Lit("arrow_white", Color.white, 0.6f, 0, Hex("ffffff") * 0.4f),
                new Vector3(-0.35f, -1.2f, 0), new Vector3(0.2f, 0.3f, 0.2f), Quaternion.Euler(0, 0, -90), false).transform;
            // The title sits at 1.45, above the top step.
            var phLbl = Label(ph, "pH", Color.white, 3.6f, "Title", false);
            phLbl.fontStyle = TMPro.FontStyles.Bold; phLbl.transform.localPosition = new Vector3(0, 1.45f, 0);

            _result3D = ResultLabel(_lfRoot, 2.8f, 8f);
        }

        void ResetLife()
        {
            // State is cleared before SetLfMode, since that method reads _lfDay and
            // _lfRustChecked.
            _lfDay = 0; _lfRustMsg = _lfAcidMsg = _lfRustChecked = _lfTapped = false; _lfAcidPick = -1; _lfChosen.Clear(); _lfAk = 0;
            // The slider is zeroed without firing its callbacks.
            if (_lfSlider) _lfSlider.SetValueWithoutNotify(0);
            SetLfMode(0);
        }

        void SetLfMode(int m)
        {
            _lfMode = m;
            MarkModes(_lfModes, m);

            _lfRust.gameObject.SetActive(m == 0);
            _lfAcid.gameObject.SetActive(m == 1);
            // Each mode has its own timeline, so the other mode's strip is switched off rather
            // than left as a dead control.
            if (_lfDayBox) _lfDayBox.gameObject.SetActive(m == 0);
            if (_lfAcBox) _lfAcBox.gameObject.SetActive(m == 1);
            // The check button appears only in rust mode and only until the rust check has been
            // done.
            if (_lfCheck != null && _lfCheck.button) _lfCheck.button.gameObject.SetActive(m == 0 && !_lfRustChecked);

            SetText(_lfBody, m == 0
                ? "লোহা বাতাসের <b>অক্সিজেন</b> আর <b>জলীয় বাষ্পের</b> সাথে বিক্রিয়া করে মরিচা (Fe<sub>2</sub>O<sub>3</sub>·nH<sub>2</sub>O) তৈরি করে। মরিচা ঝাঁঝরা, তাই ভেতরেও বাতাস ঢুকে পুরোটা নষ্ট করে। Al আর Cu-এর ওপর পাতলা অক্সাইড স্তর পড়ে, যা নিজেই ভেতরের ধাতুকে রক্ষা করে।"
                : "পিঁপড়া বা মৌমাছির হুলে এসিড থাকে, তাই চুন (ক্ষার) লাগানো হয়। পাকস্থলীতে বাড়তি HCl হলে এন্টাসিড (Mg(OH)<sub>2</sub>, Al(OH)<sub>3</sub>) খাওয়া হয়। দুটোই <b>প্রশমন</b>।");
            // In acid mode the equation comes from AC[_lfAk], so _lfAk must be a valid index
            // there; ResetLife sets it to 0.
            SetText(_lfEq, m == 0 ? "2Fe + 1.5O<sub>2</sub> + 3H<sub>2</sub>O → 2Fe(OH)<sub>3</sub> → Fe<sub>2</sub>O<sub>3</sub>·nH<sub>2</sub>O" : AC[_lfAk].eq);
            HideResult(); ResultTo3D("", 0);

            // Rust mode restores the current day on its rig; acid mode resets its own state
            // through AReset.
            if (m == 0) { SetExtents(5f, 2.3f); SetDay(_lfDay, false); Note(_lfMsg, "আগে অনুমান করুন, তারপর দিন বাড়ান।"); }
            else { SetExtents(2.7f, 2.6f); AReset(); Note(_lfMsg, "আগে অনুমান করুন, তারপর একটু একটু করে দিন।"); }

            // The prompt and UI refresh run last, after the mode, texts and extents are in place.
            LfAsk();
            LifeUI();
        }
    }
}
