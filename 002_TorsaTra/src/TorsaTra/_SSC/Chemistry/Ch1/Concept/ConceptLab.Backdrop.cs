/*
 * Builds the lab's visible content (camera-facing labels, glowing rings, beams, motion trails, a
 * gradient dome with a twinkling star field, scale-following point lights, procedural meshes and
 * the mango ripening stage) and keeps it updatable. Each builder fetches its object through Node
 * and reads _fresh straight after. One-time setup runs only when that flag is set, while
 * registration into _billboards, _widths or _lights happens on every call. UpdateWidths,
 * UpdateLights, FaceCamera and TwinkleStars later walk those lists or the star arrays to apply
 * scene scale, camera rotation and time. Meshes and materials go through Persist under string keys
 * built from their parameters, so equal parameters give equal keys.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TorsaTra;

namespace TorsaTra._SSC.Chemistry.Ch1.Concept
{
    /// <summary>
    /// Isometric lab scene: gradient dome, star field, labels, rings, lines, trails and lights.
    /// </summary>
    public partial class ConceptLab : MonoBehaviour
    {
        // ══════════════════ content builders ══════════════════
        /// <summary>Floating 3D label that always faces the camera.</summary>
        private TextMeshPro Label(Transform parent, string text, Color c, float size,
            string name = "Label", bool keep = true)
        {
            // _fresh is copied right after Node so the setup below keys off this label's own node;
            // the billboard registration at the end runs whether or not the node was new.
            GameObject go = Node(name, parent, keep);
            bool fresh = _fresh;
            TextMeshPro t = Get<TextMeshPro>(go);
            if (fresh)
            {
                if (banglaFont) t.font = banglaFont;
                t.fontSize = size;
                t.alignment = TextAlignmentOptions.Center;
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.overflowMode = TextOverflowModes.Overflow;
                t.color = c;
                // The text box is six font sizes wide and 1.2 tall, e.g. size 3.4 gives 20.4 by
                // 4.08; with NoWrap and Overflow, longer text spills past the box instead of
                // wrapping or being cut.
                t.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                t.text = P(text);
                MeshRenderer mr = t.GetComponent<MeshRenderer>();
                if (mr) mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            // Registered on every call so FaceCamera keeps turning it; destroyed entries are
            // pruned there.
            _billboards.Add(go.transform);
            return t;
        }

        /// <summary>Retextures a persistent label without recreating its TMP component.</summary>
        private static void SetLabel(TextMeshPro t, string text, Color c) { if (!t) return; t.text = P(text); t.color = c; }

        /// <summary>Circular tube + a soft glow sleeve around it.</summary>
        private GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            // The flag is copied before the second Node call for the glow child, so the early
            // return below reflects whether the ring node itself was new.
            bool fresh = _fresh;
            MeshFilter mf = Get<MeshFilter>(go); MeshRenderer mr = Get<MeshRenderer>(go);
            GameObject grp = Node("Ring Glow", go.transform, keep);
            MeshFilter gf = Get<MeshFilter>(grp); MeshRenderer gr = Get<MeshRenderer>(grp);
            // On a reused ring only the component lookups run, and meshes, materials and colour
            // stay as first set.
            if (!fresh) return go;
            // Radius is keyed in thousandths and thickness in ten-thousandths, e.g. r 1.25 and
            // thick 0.02 give "1250_200", so rings that round to the same numbers share the tube
            // key and the glow key below.
            string key = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            // 360 segments and 12 sides give 361 × 12 = 4332 vertices, the extra ring closing the
            // seam.
            mf.sharedMesh = Persist("mesh_tube_" + key, () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            // The sleeve follows the same centre line at 4.5 times the thickness, so it encloses
            // the core tube.
            gf.sharedMesh = Persist("mesh_tubeglow_" + key, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            // Alpha is 0.16 times glowStrength clamped to 0..1, e.g. glowStrength 2 gives 0.32,
            // and any value from 6.25 up gives full alpha.
            gr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            gr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            gr.receiveShadows = false;
            return go;
        }

        /// <summary>Core soft-glow beam.</summary>
        private LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            LineRenderer lr = Get<LineRenderer>(go);
            if (fresh)
            {
                // With local space, positions set later move with this object's transform.
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4;
                lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                lr.receiveShadows = false;
                // Starts with no points, so the beam stays invisible until positions are assigned.
                lr.positionCount = 0;
            }
            // The base width is stored rather than applied here; UpdateWidths sets widthMultiplier
            // to this width times the scene scale.
            _widths.Add(new System.Collections.Generic.KeyValuePair<Component, float>(lr, width));
            return lr;
        }

        /// <summary>Motion streak behind a moving object.</summary>
        private TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // No Node call is made here, so freshness comes from whether the object already has a
            // TrailRenderer, checked before Get can add one.
            bool fresh = !go.GetComponent<TrailRenderer>();
            TrailRenderer tr = Get<TrailRenderer>(go);
            if (fresh)
            {
                tr.sharedMaterial = LineMat;
                tr.time = 0.45f;
                tr.minVertexDistance = 0.01f;
                // Width tapers from full at the head to zero at the tail, and the alpha keys below
                // fade from 0.7 to 0 over the 0.45-second lifetime.
                tr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                Gradient g = new Gradient();
                g.SetKeys(new[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                    new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                tr.colorGradient = g;
                tr.numCapVertices = 4;
                tr.alignment = LineAlignment.View;
                tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                tr.receiveShadows = false;
            }
            // Set on every call, outside the fresh block, so trails emit only while the
            // application is playing.
            tr.emitting = Application.isPlaying;
            _widths.Add(new System.Collections.Generic.KeyValuePair<Component, float>(tr, width));
            return tr;
        }

        // ══════════════════ geometry, lights, widths ══════════════════
        /// <summary>Gradient dome + dense twinkling one-mesh star field.</summary>
        private void BuildBackdrop(Transform parent)
        {
            // ---- gradient dome ----
            GameObject domeGo = Node("Backdrop", parent, true);
            bool backdropFresh = _fresh; MeshFilter dmf = Get<MeshFilter>(domeGo); MeshRenderer dmr = Get<MeshRenderer>(domeGo);
            // _upgrade also reapplies scale and material to a dome that already exists.
            if (backdropFresh || _upgrade)
            {
                // BuildSphere makes a sphere of radius 0.5, so this scale gives radius 130,
                // outside the 70 to 120 shell the stars occupy.
                domeGo.transform.localScale = Vector3.one * 260f;
                // Render queue 2990 places the dome just before Unity's transparent queue, which
                // starts at 3000.
                dmr.sharedMaterial = Persist("mat_backdrop_gradient", () =>
                    new Material(LabShaders.Find("Sprites/Default"))
                    { name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990 });
                dmr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                dmr.receiveShadows = false;
            }
            var dTop = backgroundTop;
            var dBottom = backgroundBottom;
            // The key contains both colours, so a colour change requests a different mesh while
            // unchanged colours reuse the same key; the assignment runs on every call, not only
            // for a fresh node.
            dmf.sharedMesh = Persist("mesh_dome_" + Key(dTop) + "_" + Key(dBottom), () => GradientDome(dTop, dBottom));
            domeGo.SetActive(showBackdrop);

            // ---- star field: one mesh, two size classes, per-star twinkle ----
            GameObject starsGo = Node("Stars", parent, true);
            bool starsFresh = _fresh; MeshFilter smf = Get<MeshFilter>(starsGo); MeshRenderer smr = Get<MeshRenderer>(starsGo);
            if (starsFresh)
            {
                // Unlike the dome, the star material is set only for a fresh node; _upgrade is not
                // checked here.
                smr.sharedMaterial = Persist("mat_stars", () =>
                    new Material(LabShaders.Find("Sprites/Default")) { name = "IsoStars", mainTexture = GlowTex });
                smr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                smr.receiveShadows = false;
            }
            // A new star mesh is generated on every backdrop build, even when the Stars node is
            // reused.
            BuildStarMesh();
            smf.sharedMesh = _starMesh;
            starsGo.SetActive(showStars);
        }

        /// <summary>650 star quads, ~8% large. Vertex colours are animated every tick.</summary>
        private void BuildStarMesh()
        {
            // The fixed seed gives the same layout on every rebuild; each star draws its random
            // numbers in a fixed order, so adding or removing one draw shifts every later star.
            System.Random rnd = new System.Random(23);
            // Four vertices and six indices per quad: 650 stars give 2600 vertices and 3900
            // indices.
            int n = 650; int nv = n * 4; int ni = n * 6;
            Vector3[] v = new Vector3[nv];
            Vector2[] uv = new Vector2[nv];
            int[] tri = new int[ni];
            _starCols = new Color32[nv];
            _starPhase = new float[n]; _starSpeed = new float[n]; _starBase = new float[n];
            for (int i = 0; i < n; i++)
            {
                // uniform sphere point (radius 70..120), quad faces the centre
                float theta = (float)rnd.NextDouble() * Mathf.PI * 2f;
                // Taking acos of a uniform value in −1..1 makes cos(phi) uniform, which spreads
                // points evenly over the sphere instead of bunching them at the poles.
                float phi = Mathf.Acos(2f * (float)rnd.NextDouble() - 1f);
                float rad = 70f + (float)rnd.NextDouble() * 50f;
                Vector3 center = new Vector3(Mathf.Sin(phi) * Mathf.Cos(theta), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(theta)) * rad;
                Vector3 f = -center.normalized;
                // The helper axis switches to right when the facing direction is nearly vertical,
                // because crossing with an almost parallel up vector would give a near-zero
                // vector.
                Vector3 right = Vector3.Cross(f, Mathf.Abs(f.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                Vector3 up = Vector3.Cross(f, right);
                // s is a half-extent: about 8% of stars get 0.55 to 0.90, the rest 0.18 to 0.40,
                // so a quad's side is twice that.
                float s = (rnd.NextDouble() < 0.08) ? 0.55f + (float)rnd.NextDouble() * 0.35f : 0.18f + (float)rnd.NextDouble() * 0.22f;
                v[i * 4] = center - right * s - up * s;
                v[i * 4 + 1] = center - right * s + up * s;
                v[i * 4 + 2] = center + right * s + up * s;
                v[i * 4 + 3] = center + right * s - up * s;
                uv[i * 4] = new Vector2(0, 0); uv[i * 4 + 1] = new Vector2(0, 1); uv[i * 4 + 2] = new Vector2(1, 1); uv[i * 4 + 3] = new Vector2(1, 0);
                tri[i * 6] = i * 4; tri[i * 6 + 1] = i * 4 + 1; tri[i * 6 + 2] = i * 4 + 2;
                tri[i * 6 + 3] = i * 4; tri[i * 6 + 4] = i * 4 + 2; tri[i * 6 + 5] = i * 4 + 3;
                // Phase spans 0 to 2π, speed 0.6 to 3.2 radians per time unit, base brightness
                // 0.35 to 1.0.
                _starPhase[i] = (float)rnd.NextDouble() * Mathf.PI * 2f;
                _starSpeed[i] = 0.6f + (float)rnd.NextDouble() * 2.6f;
                _starBase[i] = 0.35f + (float)rnd.NextDouble() * 0.65f;
            }
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = v; _starMesh.uv = uv; _starMesh.triangles = tri;
            _starMesh.RecalculateBounds();
            // Fills the vertex colours once, so the stars have alpha before any TwinkleStars call
            // with a running time.
            TwinkleStars(0f);
        }

        /// <summary>Every star gets its own sine. Writes vertex colours; cheap.</summary>
        private void TwinkleStars(float time)
        {
            // Does nothing until BuildStarMesh has created both the mesh and the colour array.
            if (!_starMesh || _starCols == null) return;
            Color[] tints = { new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.90f, 0.92f, 1f) };
            for (int i = 0; i < _starPhase.Length; i++)
            {
                // p runs 0..1 and is squared below, so stars stay dim longer and peak briefly;
                // with base 0.8 and starBrightness 1, p 1 gives 0.8, p 0 gives 0.8 × 0.25 = 0.2,
                // and p 0.5 gives 0.35.
                float p = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                p = _starBase[i] * (0.25f + 0.75f * p * p) * starBrightness;
                // Tints cycle by star index, so every third star shares one.
                Color t = tints[i % 3];
                Color32 c = new Color32((byte)(t.r * 255f), (byte)(t.g * 255f), (byte)(t.b * 255f), (byte)(Mathf.Clamp01(p) * 255f));
                // All four corners get the same colour so each quad is uniform; the whole array is
                // uploaded once after the loop.
                _starCols[i * 4] = _starCols[i * 4 + 1] = _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = c;
            }
            _starMesh.colors32 = _starCols;
        }

        /// <summary>Point light whose range and intensity follow the scene scale.</summary>
        private void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            GameObject go = Node(objName, parent, true);
            bool fresh = _fresh; Light light = Get<Light>(go);
            if (fresh)
            {
                // Position, type and colour are set only on creation, so a reused light keeps its
                // existing position.
                go.transform.localPosition = pos;
                light.type = LightType.Point; light.color = c;
                light.shadows = LightShadows.None;
            }
            // local is the light's distance from its parent's origin, read after positioning; the
            // light is registered on every call so UpdateLights can rescale it.
            _lights.Add(new StageLight { light = light, local = go.transform.localPosition.magnitude, strength = strength });
        }

        /// <summary>Line and trail widths follow the scene scale.</summary>
        private void UpdateWidths(float scale)
        {
            foreach (var entry in _widths)
            {
                // The Unity bool check skips destroyed components; e.g. a stored width of 0.05 at
                // scale 2 gives a multiplier of 0.1.
                if (entry.Key is TrailRenderer tr && tr) tr.widthMultiplier = entry.Value * scale;
                else if (entry.Key is LineRenderer lr && lr) lr.widthMultiplier = entry.Value * scale;
            }
        }

        /// <summary>Scene-owned lights keep their chosen tone while following the scene scale.</summary>
        private void UpdateLights(float scale)
        {
            foreach (StageLight stage in _lights)
            {
                if (!stage.light) continue;
                // Distance is floored at 0.01 so range and intensity never reach zero; e.g. local
                // 2 at scale 1.5 gives 3, range 9 and intensity strength × lightIntensity × 9.
                float localDistance = Mathf.Max(0.01f, stage.local * scale);
                stage.light.range = localDistance * 3f;
                // Intensity grows with the square of the scaled distance, so scaling the scene up
                // brightens a light as it moves away.
                stage.light.intensity = stage.strength * lightIntensity * localDistance * localDistance;
            }
        }

        /// <summary>Turn every floating label toward the camera.</summary>
        private void FaceCamera()
        {
            Camera cam = Cam; if (!cam) return;
            Quaternion want = cam.transform.rotation;
            // Walking backwards lets RemoveAt drop destroyed entries without skipping the next
            // one.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                Transform t = _billboards[i];
                if (!t) { _billboards.RemoveAt(i); continue; }
                // Copying the camera's rotation makes every label parallel to the view plane
                // rather than pointing at the camera position.
                if (t.gameObject.activeInHierarchy) t.rotation = want;   // skip hidden = skip cost
            }
        }

        /// <summary>uv-sphere; inside flag flips winding + normals for the dome.</summary>
        private static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            // The grid has an extra row and column: the last column repeats the first position
            // with u = 1, so the texture seam does not wrap; e.g. 96 × 64 gives 97 × 65 = 6305
            // vertices.
            Vector3[] v = new Vector3[(lat + 1) * (lon + 1)];
            Vector3[] n = new Vector3[v.Length];
            Vector2[] uv = new Vector2[v.Length];
            for (int y = 0; y <= lat; y++)
            {
                float fy = (float)y / lat, a = fy * Mathf.PI;
                for (int x = 0; x <= lon; x++)
                {
                    float fx = (float)x / lon, o = fx * Mathf.PI * 2f;
                    Vector3 u = new Vector3(Mathf.Sin(a) * Mathf.Cos(o), Mathf.Cos(a), Mathf.Sin(a) * Mathf.Sin(o));
                    int idx = y * (lon + 1) + x;
                    // Half the unit direction gives a sphere of diameter 1.
                    v[idx] = u * 0.5f;
                    n[idx] = inside ? -u : u;
                    uv[idx] = new Vector2(fx, 1f - fy);
                }
            }
            // For the dome this is 64 × 96 × 6 = 36864 indices.
            var tris = new System.Collections.Generic.List<int>(lat * lon * 6);
            for (int y = 0; y < lat; y++)
                for (int x = 0; x < lon; x++)
                {
                    // b is the vertex directly below a in the next latitude row.
                    int a = y * (lon + 1) + x, b = a + lon + 1;
                    // Inside reverses the winding of each quad's two triangles so the faces are
                    // seen from within.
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
            Mesh m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = v, normals = n, uv = uv };
            m.SetTriangles(tris, 0);
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Horizon→zenith gradient baked as vertex colours (Sprites/Default default white*vertex).</summary>
        private static Mesh GradientDome(Color top, Color bottom)
        {
            Mesh m = BuildSphere(96, 64, true);
            Vector3[] v = m.vertices;
            Color[] cols = new Color[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                // The sphere's y runs −0.5..0.5, so h stays within 0.075..0.925 and the clamp does
                // not cut in.
                float h = Mathf.Clamp01(v[i].y * 0.85f + 0.5f);
                // Smootherstep, 6h⁵ − 15h⁴ + 10h³, flattens the blend near both ends while h 0.5
                // still maps to 0.5.
                h = h * h * h * (h * (h * 6f - 15f) + 10f);
                // The midpoint colour sits 55% of the way from bottom to top and is brightened 8%,
                // so the equator (y 0, h 0.5) shows exactly this colour.
                Color mid = Color.Lerp(bottom, top, 0.55f) * 1.08f;
                cols[i] = h < 0.5f ? Color.Lerp(bottom, mid, h * 2f) : Color.Lerp(mid, top, (h - 0.5f) * 2f);
                // Alpha is forced to 1 so the dome is opaque whatever alpha the input colours
                // carry.
                cols[i].a = 1f;
            }
            m.colors = cols;
            m.name = "IsoGradientDome";
            return m;
        }

        /// <summary>
        /// Unit quad in the XY plane centred on the origin, with the same corner order and
        /// triangles as each star quad.
        /// </summary>
        private static Mesh BuildQuad()
        {
            Mesh m = new Mesh { name = "IsoQuad" };
            m.vertices = new[] { new Vector3(-.5f, -.5f), new Vector3(-.5f, .5f), new Vector3(.5f, .5f), new Vector3(.5f, -.5f) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Cone with a base of radius 0.5 at y 0 and its apex at y 1 over 24 segments; no vertex is
        /// shared, so RecalculateNormals gives faceted shading over 24 × 6 = 144 vertices.
        /// </summary>
        private static Mesh BuildCone()
        {
            var v = new System.Collections.Generic.List<Vector3>();
            var t = new System.Collections.Generic.List<int>();
            const int seg = 24;
            for (int i = 0; i < seg; i++)
            {
                float a0 = i / (float)seg * Mathf.PI * 2f, a1 = (i + 1) / (float)seg * Mathf.PI * 2f;
                Vector3 b0 = new Vector3(Mathf.Cos(a0) * 0.5f, 0f, Mathf.Sin(a0) * 0.5f);
                Vector3 b1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0f, Mathf.Sin(a1) * 0.5f);
                Vector3 top = new Vector3(0f, 1f, 0f);
                // side triangle, then a base cap triangle
                int s = v.Count; v.Add(b0); v.Add(top); v.Add(b1);
                t.Add(s); t.Add(s + 1); t.Add(s + 2);
                s = v.Count; v.Add(b0); v.Add(b1); v.Add(Vector3.zero);
                t.Add(s); t.Add(s + 1); t.Add(s + 2);
            }
            Mesh m = new Mesh { name = "IsoCone" };
            m.SetVertices(v); m.SetTriangles(t, 0);
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Rounded box of size w × h × d with corner radius r, built from six face grids of 25 × 25
        /// vertices, 3750 in all, whose borders are not welded.
        /// </summary>
        private static Mesh RoundBox(float w, float h, float d, float r)
        {
            var v = new System.Collections.Generic.List<Vector3>();
            var n = new System.Collections.Generic.List<Vector3>();
            var t = new System.Collections.Generic.List<int>();
            Vector3 half = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);
            const int ringDiv = 24;
            Vector3[] faces = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (Vector3 axis in faces)
            {
                // Rotating the axis components gives a vector perpendicular to the axis, and the
                // cross product completes the in-face basis.
                Vector3 u = new Vector3(axis.y, axis.z, axis.x);
                Vector3 wAxis = Vector3.Cross(axis, u);
                int baseIx = v.Count;
                for (int y = 0; y <= ringDiv; y++)
                {
                    for (int x = 0; x <= ringDiv; x++)
                    {
                        // Grid coordinates run from −1 to 1 across a face of a unit cube, which is
                        // then scaled to the box.
                        Vector3 cube = axis + u * ((y / (float)ringDiv) * 2f - 1f) + wAxis * ((x / (float)ringDiv) * 2f - 1f);
                        Vector3 point = new Vector3(cube.x * (w * 0.5f), cube.y * (h * 0.5f), cube.z * (d * 0.5f));
                        Vector3 clamped = new Vector3(
                            Mathf.Clamp(point.x, -half.x, half.x),
                            Mathf.Clamp(point.y, -half.y, half.y),
                            Mathf.Clamp(point.z, -half.z, half.z));
                        // Each point is clamped to an inner box shrunk by r and pushed back out by
                        // r along the offset, rounding edges and corners; e.g. w 2, r 0.2: an edge
                        // point at x 1 clamps to 0.8, then moves 0.2 along the outward direction.
                        Vector3 outward = point - clamped;
                        // Points inside the flat part of a face have no offset and fall back to
                        // the face axis as their normal.
                        Vector3 normal = outward.sqrMagnitude > 1e-8f ? outward.normalized : axis;
                        v.Add(clamped + normal * r);
                        n.Add(normal);
                    }
                }
                for (int y = 0; y < ringDiv; y++)
                {
                    for (int x = 0; x < ringDiv; x++)
                    {
                        int a = baseIx + y * (ringDiv + 1) + x;
                        t.Add(a); t.Add(a + ringDiv + 1); t.Add(a + 1);
                        t.Add(a + 1); t.Add(a + ringDiv + 1); t.Add(a + ringDiv + 2);
                    }
                }
            }
            Mesh m = new Mesh { name = "IsoGlassBox", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(t, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Soft radial alpha glow (white core → transparent edge).</summary>
        private static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoGlow" };
            Color[] px = new Color[size * size];
            // half is the centre in pixel coordinates, e.g. 31.5 for size 64.
            float half = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Normalising by half makes the inscribed circle reach 1; corners beyond it
                    // clamp to 1 and become fully transparent.
                    float d = Mathf.Clamp01(Mathf.Sqrt((x - half) * (x - half) + (y - half) * (y - half)) / half);
                    // The 2.2 power makes the falloff steep: halfway out, alpha is 0.5^2.2 ≈ 0.22.
                    float a = Mathf.Pow(1f - d, 2.2f);
                    px[y * size + x] = new Color(1f, 1f, 1f, a);
                }
            }
            // The texture has no mip chain, and its pixels stay CPU-readable after Apply.
            tex.SetPixels(px); tex.Apply(false, false);
            return tex;
        }

        /// <summary>Tube swept around an ellipse in the XZ plane.</summary>
        private static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            // There are seg + 1 rings, the last repeating the first angle, while sides are not
            // repeated and wrap through the modulo in the index loop.
            Vector3[] v = new Vector3[(seg + 1) * sides];
            Vector3[] n = new Vector3[v.Length];
            for (int i = 0; i <= seg; i++)
            {
                float a = i / (float)seg * Mathf.PI * 2f;
                Vector3 c = new Vector3(rx * Mathf.Cos(a), 0f, rz * Mathf.Sin(a));
                Vector3 t = new Vector3(-rx * Mathf.Sin(a), 0f, rz * Mathf.Cos(a));
                Vector3 nrm;
                // Up crossed with the tangent gives the outward direction in the XZ plane, which
                // is used for the tube cross-section.
                t = Vector3.Cross(Vector3.up, t.normalized);
                nrm = t.normalized;
                for (int s = 0; s < sides; s++)
                {
                    float a2 = s / (float)sides * Mathf.PI * 2f;
                    // The cross-section circle lies in the plane of up and the outward direction;
                    // thick is its radius.
                    Vector3 dir = Vector3.up * Mathf.Cos(a2) + nrm * Mathf.Sin(a2);
                    v[i * sides + s] = c + dir * thick;
                    n[i * sides + s] = dir;
                }
            }
            var tris = new System.Collections.Generic.List<int>(seg * sides * 6);
            for (int i = 0; i < seg; i++)
                for (int s = 0; s < sides; s++)
                {
                    // c and d are the same sides on the next ring; (s + 1) % sides closes each
                    // ring back to side 0.
                    int a = i * sides + s, b = i * sides + (s + 1) % sides, c = a + sides, d = b + sides;
                    tris.Add(a); tris.Add(c); tris.Add(b);
                    tris.Add(b); tris.Add(c); tris.Add(d);
                }
            Mesh m = new Mesh { name = "IsoRing", vertices = v, normals = n };
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        // ══════════════════ mango ripening ══════════════════
        private void ClearMangoRefs()
        {
            // Drops the mango stage's cached transforms, renderers, labels and controls and
            // empties the bit and gas lists, so later code finds null or empty collections instead
            // of old objects.
            _mgRoot = _mgFruit = _mgLeaf = null;
            _mgSkin = _mgBlush = null;
            _mgTitle = null;
            _mgBits.Clear();
            _mgGasRoot = null;
            _mgGas.Clear();
            _mgStep = null;
            _mgAuto = _mgEth = null;
            _mgMeters = null;
            _mgAsk = null;
        }

        /// <summary>
        /// Maps _mgDay from 0..8 onto 0..1 through smoothstep; e.g. day 2 gives 0.25 → 0.15625, day
        /// 4 gives 0.5, day 8 or later gives 1.
        /// </summary>
        private float MangoRipe => Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_mgDay / 8f));

        private void BuildMangoStage()
        {
            // Only the root is built with keep set; the fruit, leaf, orbs and molecules below pass
            // false.
            _mgRoot = Node("Mango Model", _view, true).transform;
            _mgFruit = Node("Mango", _mgRoot, false).transform;
            // The fruit is tilted 16° about Z, and skin, blush, stem and leaf inherit that tilt.
            _mgFruit.localRotation = Quaternion.Euler(0f, 0f, -16f);
            _mgSkin = Ball(_mgFruit, "Skin", 1f, () => Lit("mango_skin", Color.white, 0.62f, 0f, Color.black), false);
            _mgSkin.transform.localScale = new Vector3(2.1f, 2.75f, 1.8f);
            // the ripening blush sits just inside the skin
            _mgBlush = Ball(_mgFruit, "Blush", 1f,
                () => Glass("mango_blush", Hex("ff7b39", 0.5f), 0.6f, Color.black), false);
            // The blush ellipsoid is smaller than the skin on every axis, then shifted up and
            // toward +x.
            _mgBlush.transform.localScale = new Vector3(1.75f, 1.9f, 1.62f);
            _mgBlush.transform.localPosition = new Vector3(0.18f, 0.28f, -0.08f);
            Cyl(_mgFruit, "Stem", new Vector3(0f, 1.42f, 0f), 0.07f, 0.40f, Hex("6b4f2a", 1f), default);
            var leaf = MeshObj(_mgFruit, "Leaf", Persist("mesh_mango_leaf", () => LeafMesh(1.6f, 0.5f, 0.25f, 18)),
                TwoSided("mango_leaf", Hex("2b8a3e", 1f), 0.5f, Color.black), Vector3.one, false);
            _mgLeaf = leaf.transform;
            _mgLeaf.localPosition = new Vector3(0.05f, 1.6f, 0f);
            _mgLeaf.localRotation = Quaternion.Euler(0f, 20f, -62f);
            // orbs for the five kinds of compound
            for (int b = 0; b < 30; b++)
            {
                // Kinds cycle 0..4, so each of the five kinds gets six orbs numbered 1 to 6 by b /
                // 5 + 1; kind 2 is drawn slightly larger.
                int k = b % 5;
                var o = Orb(_mgRoot, MangoBitNames[k] + " " + (b / 5 + 1), Vector3.zero,
                    k == 2 ? 0.13f : 0.11f, MangoBitCol[k], MangoBitCol[k] * 0.5f);
                // Fractional parts of multiples of b give repeatable spreads: h in −1.4..1.4, r0
                // in 2.05..2.4, sp in 0.35..0.6; e.g. b 1 gives a 2.39996, h ≈ 0.33, r0 ≈ 2.18, sp
                // ≈ 0.48, ph 1.7.
                _mgBits.Add(new MangoBit { t = o.transform, r = o, kind = k, a = b * 2.39996f,
                    h = -1.4f + 2.8f * (b * 0.618f % 1f), r0 = 2.05f + 0.35f * (b * 0.37f % 1f),
                    sp = 0.35f + 0.25f * (b * 0.53f % 1f), ph = b * 1.7f });
            }
            // ethylene molecules, hidden until needed
            _mgGasRoot = Node("Ethylene", _mgRoot, false).transform;
            for (int i = 0; i < 6; i++)
            {
                Transform mol = Node("C2H4 " + (i + 1), _mgGasRoot, false).transform;
                // The two carbons sit 0.22 apart on x, centred on the molecule's origin.
                Atom(mol, "C1", "C", 0.13f, false).transform.localPosition = new Vector3(-0.11f, 0f, 0f);
                Atom(mol, "C2", "C", 0.13f, false).transform.localPosition = new Vector3(0.11f, 0f, 0f);
                for (int h = 0; h < 4; h++)
                {
                    // Hydrogens 1 and 2 go to x −0.24 and 3 and 4 to +0.24, alternating y between
                    // +0.13 and −0.13, so each carbon gets two on its outer side.
                    float sx = (h < 2) ? -1f : 1f, sy = (h % 2 == 0) ? 1f : -1f;
                    Atom(mol, "H" + (h + 1), "H", 0.08f, false).transform.localPosition = new Vector3(sx * 0.24f, sy * 0.13f, 0f);
                }
                // Each molecule starts inactive and is kept in _mgGas for later use.
                mol.gameObject.SetActive(false);
                _mgGas.Add(mol);
            }
            // The title starts with empty text and sits 3.3 above the root, higher than the leaf
            // at 1.6.
            _mgTitle = Label(_mgRoot, "", CLabel, 3.4f, "Name Label", false);
            _mgTitle.transform.localPosition = new Vector3(0f, 3.3f, 0f);
            _result3D = ResultLabel(_mgRoot, 2.8f, 9f);
        }
    }
}
