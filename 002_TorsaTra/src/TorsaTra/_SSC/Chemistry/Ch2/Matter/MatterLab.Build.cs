/*
 * Builds and animates the stage pieces of MatterLab, which are labels, rings, lines, trails, point
 * lights, a gradient dome with a starfield, plus static mesh and texture recipes and the
 * heating-curve math. Most builders follow one pattern: fetch or create a named node with Node,
 * run one-time setup only while _fresh reads true right after that call, then register the result
 * every time in _billboards, _widths or _lights. The per-frame methods UpdateWidths, UpdateLights
 * and FaceCamera walk those lists, so a builder's stored base value is what later scaling
 * multiplies. BuildStarMesh fills the star arrays that TwinkleStars reads, so twinkling does
 * nothing until the star mesh exists. HeatState turns heat into temperature and phase fractions,
 * and GraphPoint places that pair on the graph.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
    /// <summary>
    /// Chapter 2 — Matter. Stage building helpers (labels, rings, lines,
    /// trails, lights, backdrop), mesh recipes and the heating-curve math.
    /// </summary>
    public partial class MatterLab
    {
        // ── nodes / materials ─────────────────────────────────────────────────
        TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true)
        {
            // Setup is gated on _fresh, so font, size, colour and text are written only on
            // creation; later calls go through SetLabel for text and colour. The billboard
            // registration below still runs on every call.
            var go = Node(objName, parent, keep);
            bool create = _fresh;
            var tmp = Get<TextMeshPro>(go);
            if (create)
            {
                if (banglaFont) tmp.font = banglaFont;
                tmp.fontSize = size; tmp.alignment = TextAlignmentOptions.Center;
                tmp.textWrappingMode = TextWrappingModes.NoWrap; tmp.overflowMode = TextOverflowModes.Overflow;
                // The rect is six font sizes wide by 1.2 tall; with NoWrap and Overflow, longer
                // text simply spills past it instead of wrapping. Example: size 2 gives a 12 × 2.4
                // rect.
                tmp.color = c; tmp.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                tmp.text = P(text);
                var mr = tmp.GetComponent<MeshRenderer>(); if (mr) mr.shadowCastingMode = ShadowCastingMode.Off;
            }
            _billboards.Add(go.transform);
            return tmp;
        }

        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            // Returns quietly for a missing or destroyed label, so callers can pass handles that
            // may be gone.
            if (!t) return;
            t.text = P(text);
            t.color = c;
        }

        /// <summary>
        /// A flat ring of the given radius (in x–z). Children: a glow shell.
        /// </summary>
        GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool create = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            var glow = Node("Ring Glow", go.transform, keep);
            var gmf = Get<MeshFilter>(glow);
            var gmr = Get<MeshRenderer>(glow);
            // The glow child is fetched before this early return, so a reused ring still has its
            // child in place even though nothing is reconfigured.
            if (!create) return go;

            // Mesh key from radius in thousandths and thickness in ten-thousandths; r = 1.5 and
            // thick = 0.02 give "1500_200", so rings whose values round alike ask Persist for the
            // same mesh key.
            string tag = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            mf.sharedMesh = this.Persist("mesh_tube_" + tag, () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            // The glow shell uses the same centre line at 4.5 times the thickness and 10 profile
            // sides instead of 12.
            gmf.sharedMesh = this.Persist("mesh_tubeglow_" + tag, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            // Glow alpha is 0.16 × glowStrength clamped to 0–1; glowStrength 2 gives 0.32, and
            // anything from 6.25 up gives full alpha.
            gmr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            gmr.shadowCastingMode = ShadowCastingMode.Off; gmr.receiveShadows = false;
            return go;
        }

        /// <summary>
        /// Unlit helper line. Width is stored so UpdateWidths can scale it.
        /// </summary>
        LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool create = _fresh;
            var lr = Get<LineRenderer>(go);
            if (create)
            {
                // Positions are local, so the line moves with its parent. With positionCount 0,
                // nothing is drawn until the caller supplies points.
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4; lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View;
                lr.shadowCastingMode = ShadowCastingMode.Off; lr.receiveShadows = false;
                lr.positionCount = 0;
            }
            // The base width is registered on every call, not only on creation; UpdateWidths
            // multiplies it by the stage scale each frame.
            _widths.Add(new KeyValuePair<Component, float>(lr, width));
            return lr;
        }

        /// <summary>
        /// A fading trail on the given object; emitting only in play mode.
        /// Width is stored so UpdateWidths can scale it.
        /// </summary>
        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // Creation is detected by the absence of a TrailRenderer before Get, not by _fresh,
            // because the trail goes on an existing object rather than a new node.
            bool create = !go.GetComponent<TrailRenderer>();
            var trail = Get<TrailRenderer>(go);
            if (create)
            {
                trail.sharedMaterial = LineMat;
                trail.time = 0.45f;
                trail.minVertexDistance = 0.01f;
                // Width tapers from full at the head to zero at the tail, and alpha fades from 0.7
                // to 0 over the same 0.45 s lifetime, so old segments vanish smoothly.
                trail.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                var grad = new Gradient();
                grad.SetKeys(new[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                             new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                trail.colorGradient = grad;
                trail.numCapVertices = 4;
                trail.alignment = LineAlignment.View;
                trail.shadowCastingMode = ShadowCastingMode.Off; trail.receiveShadows = false;
            }
            // Emitting is set outside the creation block, so every call resyncs it with the play
            // state.
            trail.emitting = Application.isPlaying;   // emit in play mode only
            _widths.Add(new KeyValuePair<Component, float>(trail, width));
            return trail;
        }

        // ── backdrop (starfield + gradient dome) ──────────────────────────────
        void BuildBackdrop(Transform parent)
        {
            // gradient dome: an inward sphere carrying a vertical colour ramp
            // and a pale horizon band
            var dome = Node("Backdrop", parent, true);
            bool domeFresh = _fresh;
            var dmf = Get<MeshFilter>(dome);
            var dmr = Get<MeshRenderer>(dome);
            if (domeFresh || _upgrade)
            {
                // The dome mesh from BuildSphere has radius 0.5, so a scale of 260 puts its
                // surface 130 units out, beyond the starfield's 70–120 unit shell.
                dome.transform.localScale = Vector3.one * 260f;
                dmr.sharedMaterial = this.Persist("mat_backdrop_gradient", () => new Material(LabShaders.Find("Sprites/Default")){name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990});
                dmr.shadowCastingMode = ShadowCastingMode.Off; dmr.receiveShadows = false;
            }
            // the dome carries the inspector colours; the key is sampled fresh
            // on every Build, so retuning them repaints the dome
            Color top = backgroundTop, bottom = backgroundBottom;
            // The key encodes both colours through Key, so changed inspector colours request a
            // different dome mesh; the mesh is reassigned on every Build, not only on creation.
            dmf.sharedMesh = this.Persist("mesh_dome_" + Key(top) + "_" + Key(bottom), () => GradientDome(top, bottom));
            dome.SetActive(showBackdrop);

            // starfield — a mesh of camera-facing quads
            var go = Node("Stars", parent, true);
            bool create = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (create)
            {
                mr.sharedMaterial = this.Persist("mat_stars", () => new Material(LabShaders.Find("Sprites/Default")){name = "IsoStars", mainTexture = GlowTex});
                mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            }
            // The star mesh is rebuilt on every Build, but its fixed seed reproduces the same
            // layout each time.
            BuildStarMesh();
            mf.sharedMesh = _starMesh;
            go.SetActive(showStars);
        }

        void BuildStarMesh()
        {
            const int n = 650;
            // Seed 23 makes the star positions, sizes and twinkle parameters repeat on every
            // rebuild.
            var rnd = new System.Random(23);
            var verts = new Vector3[n * 4];
            var uv = new Vector2[n * 4];
            var tris = new int[n * 6];
            _starCols = new Color32[n * 4];
            _starPhase = new float[n]; _starSpeed = new float[n]; _starBase = new float[n];

            for (int s = 0; s < n; s++)
            {
                // uniform direction on a far sphere (70-120 units away)
                float a = (float)rnd.NextDouble() * Mathf.PI * 2f;
                // Picking cy uniformly in −1..1 and using sin(acos(cy)) = sqrt(1 − cy²) for the
                // horizontal radius spreads directions evenly over the sphere instead of bunching
                // them at the poles.
                float cy = 2f * (float)rnd.NextDouble() - 1f;
                float rr = 70f + (float)rnd.NextDouble() * 50f;
                var center = new Vector3(Mathf.Sin(Mathf.Acos(cy)) * Mathf.Cos(a), cy, Mathf.Sin(Mathf.Acos(cy)) * Mathf.Sin(a)) * rr;
                // camera-facing orientation
                var fwd = -center.normalized;
                // When the star sits near straight up or down, crossing with up would give a
                // near-zero vector, so right is used as the reference axis instead.
                var up0 = Mathf.Abs(Vector3.Dot(fwd, Vector3.up)) < 0.9f ? Vector3.up : Vector3.right;
                var right = Vector3.Cross(fwd, up0).normalized;
                var localUp = Vector3.Cross(fwd, right);
                // most stars are small; ~8% are bright
                float half = rnd.NextDouble() < 0.08 ? 0.55f + (float)rnd.NextDouble() * 0.35f
                                                     : 0.18f + (float)rnd.NextDouble() * 0.22f;
                // Four corners span ±half along right and localUp around the centre, so each quad
                // faces the origin; a bright star is 1.1–1.8 units across, a small one 0.36–0.8.
                verts[s * 4 + 0] = center - right * half - localUp * half;
                verts[s * 4 + 1] = center - right * half + localUp * half;
                verts[s * 4 + 2] = center + right * half + localUp * half;
                verts[s * 4 + 3] = center + right * half - localUp * half;
                uv[s * 4 + 0] = new Vector2(0f, 0f); uv[s * 4 + 1] = new Vector2(0f, 1f);
                uv[s * 4 + 2] = new Vector2(1f, 1f); uv[s * 4 + 3] = new Vector2(1f, 0f);
                int t = s * 6, v = s * 4;
                // Two triangles per quad, (v, v+1, v+2) and (v, v+2, v+3), which matches the
                // corner order above.
                tris[t + 0] = v; tris[t + 1] = v + 1; tris[t + 2] = v + 2;
                tris[t + 3] = v; tris[t + 4] = v + 2; tris[t + 5] = v + 3;
                _starPhase[s] = (float)rnd.NextDouble() * Mathf.PI * 2f;
                _starSpeed[s] = 0.6f + (float)rnd.NextDouble() * 2.6f;
                _starBase[s] = 0.35f + (float)rnd.NextDouble() * 0.65f;
            }
            _starMesh = this.Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = verts; _starMesh.uv = uv; _starMesh.triangles = tris;
            _starMesh.RecalculateBounds();
            // Writes the initial vertex colours, because the new mesh has none until TwinkleStars
            // runs.
            TwinkleStars(0f);
        }

        /// <summary>Per-vertex colours — the twinkle state.</summary>
        void TwinkleStars(float time)
        {
            // Returns until BuildStarMesh has created both the mesh and the colour buffer, so it
            // is harmless to call before the backdrop exists.
            if (!_starMesh || _starCols == null) return;
            Color[] tint = { new Color(0.75f, 0.82f, 1.00f),    // bluish
                             new Color(1.00f, 0.95f, 0.85f),    // warm
                             new Color(0.90f, 0.92f, 1.00f) };
            int n = _starPhase.Length;
            for (int s = 0; s < n; s++)
            {
                // w is a sine wave remapped to 0..1 with a per-star speed and phase, so stars
                // twinkle out of step with one another.
                float w = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[s] + _starPhase[s]);
                // Squaring w gives short bright peaks. With base 0.8 and starBrightness 1,
                // luminance runs from 0.2 at w = 0 to 0.8 at w = 1, which is alpha 51 to 204 after
                // the clamp.
                float lum = _starBase[s] * (0.25f + 0.75f * w * w) * starBrightness;
                // Tints cycle by index through bluish, warm and neutral, so neighbouring stars
                // differ in colour.
                Color c = tint[s % 3];
                var k = new Color32((byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255), (byte)(Mathf.Clamp01(lum) * 255));
                // All four corners get the same colour, so each quad is lit evenly; the whole
                // buffer is then pushed back to the mesh.
                _starCols[s * 4] = _starCols[s * 4 + 1] = _starCols[s * 4 + 2] = _starCols[s * 4 + 3] = k;
            }
            _starMesh.colors32 = _starCols;
        }

        void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            var go = Node(objName, parent, true);
            bool create = _fresh;
            var L = Get<Light>(go);
            if (create)
            {
                // Position and light settings are applied only on creation, but the stored
                // distance is read from the current transform, so a moved light keeps its present
                // offset.
                go.transform.localPosition = pos;
                L.type = LightType.Point; L.color = c; L.shadows = LightShadows.None;
            }
            // local is the light's distance from its parent's origin, which UpdateLights rescales
            // every frame.
            _lights.Add(new StageLight { light = L, local = go.transform.localPosition.magnitude, strength = strength });
        }

        // ── per-frame ─────────────────────────────────────────────────────────
        void UpdateWidths(float scale)
        {
            // The `&& trail` and `&& line` tests use Unity's destroyed-object check, so entries
            // whose renderer is gone are skipped but stay in the list.
            foreach (var kv in _widths)
                if (kv.Key is TrailRenderer trail && trail) trail.widthMultiplier = kv.Value * scale;
                else if (kv.Key is LineRenderer line && line) line.widthMultiplier = kv.Value * scale;
        }

        void UpdateLights(float scale)
        {
            foreach (var s in _lights)
            {
                if (!s.light) continue;
                // d is the scaled distance, floored at 0.01 so range and intensity never reach
                // zero.
                float d = Mathf.Max(0.01f, s.local * scale);
                s.light.range = d * 3f;
                // Intensity grows with d², which offsets inverse-square falloff as the stage
                // scales. Example: local 2, scale 0.5 gives d = 1, range 3 and intensity strength
                // × lightIntensity; scale 1 gives d = 2 and four times that.
                s.light.intensity = s.strength * lightIntensity * d * d;
            }
        }

        /// <summary>Billboards take the camera's rotation; destroyed ones are
        /// dropped from the list.</summary>
        void FaceCamera()
        {
            var toward = Cam;
            if (!toward) return;
            var q = toward.transform.rotation;
            // Walking backwards lets RemoveAt drop destroyed entries without skipping the next
            // one; inactive billboards stay in the list but are not rotated.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                var t = _billboards[i];
                if (!t) { _billboards.RemoveAt(i); continue; }
                // Copying the camera rotation instead of looking at the camera keeps every label
                // parallel to the screen.
                if (t.gameObject.activeInHierarchy) t.rotation = q;
            }
        }

        // ── mesh recipes ──────────────────────────────────────────────────────
        /// <summary>
        /// UV sphere; <paramref name="inside"/> winds/normals it for a dome the
        /// viewer sits inside.
        /// </summary>
        static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            // Each ring has lon + 1 vertices, so the seam column is duplicated and can carry u = 1
            // as well as u = 0. With 96 × 64 that makes 97 × 65 = 6305 vertices.
            var v = new Vector3[(lat + 1) * (lon + 1)];
            var n = new Vector3[v.Length];
            var uv = new Vector2[v.Length];
            for (int y = 0; y <= lat; y++)
            {
                // Row 0 is the top pole (cos 0 = 1) and gets v = 1, so the texture runs top to
                // bottom along latitude.
                float fv = (float)y / lat; float t = fv * Mathf.PI;
                for (int x = 0; x <= lon; x++)
                {
                    float fu = (float)x / lon; float p = fu * Mathf.PI * 2f;
                    var dir = new Vector3(Mathf.Sin(t) * Mathf.Cos(p), Mathf.Cos(t), Mathf.Sin(t) * Mathf.Sin(p));
                    int i = y * (lon + 1) + x;
                    // Positions have radius 0.5, giving a unit-diameter sphere; inside flips the
                    // normals to point at the centre.
                    v[i] = dir * 0.5f; n[i] = inside ? -dir : dir; uv[i] = new Vector2(fu, 1f - fv);
                }
            }
            var tris = new List<int>(lat * lon * 6);
            for (int y = 0; y < lat; y++)
                for (int x = 0; x < lon; x++)
                {
                    int i = y * (lon + 1) + x, j = i + lon + 1;
                    // For the inside case the winding is reversed to match the flipped normals, so
                    // the faces show from within.
                    if (inside) { tris.Add(i); tris.Add(j); tris.Add(i + 1); tris.Add(j); tris.Add(j + 1); tris.Add(i + 1); }
                    else { tris.Add(i); tris.Add(i + 1); tris.Add(j); tris.Add(j); tris.Add(i + 1); tris.Add(j + 1); }
                }
            var m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = v, normals = n, uv = uv };
            m.SetTriangles(tris, 0);
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// An inward sphere carrying a vertical gradient + a horizon band.
        /// </summary>
        static Mesh GradientDome(Color top, Color bottom)
        {
            // Vertex y lies in −0.5..0.5, so h = y × 0.85 + 0.5 spans only 0.075..0.925, and the
            // poles come close to the end colours without quite reaching them.
            var m = BuildSphere(96, 64, true);
            var v = m.vertices;
            var cs = new Color[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                float h = Mathf.Clamp01(v[i].y * 0.85f + 0.5f);
                // Smootherstep maps 0.5 to 0.5, so the equator (y = 0) lands exactly on the
                // horizon colour while the ends flatten out.
                h = h * h * h * (h * (h * 6f - 15f) + 10f);          // smootherstep
                // The horizon band sits 55% of the way from bottom to top and is brightened by 8%,
                // which gives a pale band at the horizon.
                Color mid = Color.Lerp(bottom, top, 0.55f) * 1.08f;  // the horizon band
                cs[i] = h < 0.5f ? Color.Lerp(bottom, mid, h * 2f)
                                 : Color.Lerp(mid, top, (h - 0.5f) * 2f);
                // Alpha is reset because the 1.08 multiply and the lerps also act on alpha.
                cs[i].a = 1f;
            }
            m.colors = cs;
            m.name = "IsoGradientDome";
            return m;
        }

        static Mesh BuildQuad()
        {
            var m = new Mesh { name = "IsoQuad" };
            // Unit quad centred on the origin in the XY plane, so scaling the transform sets its
            // size directly.
            m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        static Mesh BuildCone()
        {
            var v = new List<Vector3>(); var t = new List<int>();
            int segs = 24;
            for (int i = 0; i < segs; i++)
            {
                float a0 = i / (float)segs * Mathf.PI * 2f, a1 = (i + 1) / (float)segs * Mathf.PI * 2f;
                var b0 = new Vector3(Mathf.Cos(a0) * 0.5f, 0, Mathf.Sin(a0) * 0.5f);
                var b1 = new Vector3(Mathf.Cos(a1) * 0.5f, 0, Mathf.Sin(a1) * 0.5f);
                var tip = new Vector3(0, 1, 0);
                // Side and base triangles each get their own three vertices, so RecalculateNormals
                // gives flat shading with a sharp base edge. 24 segments make 144 vertices and 48
                // triangles.
                int o = v.Count; v.Add(b0); v.Add(tip); v.Add(b1); t.Add(o); t.Add(o + 1); t.Add(o + 2);
                // The base fan closes onto the origin; the cone is 1 tall with base radius 0.5 at
                // y = 0.
                o = v.Count; v.Add(b0); v.Add(b1); v.Add(Vector3.zero); t.Add(o); t.Add(o + 1); t.Add(o + 2);
            }
            var m = new Mesh { name = "IsoCone" }; m.SetVertices(v); m.SetTriangles(t, 0); m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// A box with rounded edges. Normals are true, so corners shade.
        /// </summary>
        static Mesh RoundBox(float w, float h, float d, float r)
        {
            var verts = new List<Vector3>(); var nrms = new List<Vector3>(); var tris = new List<int>();
            // corner is the half-size of the inner box, each side pulled in by r, that the rounded
            // shell wraps.
            var corner = new Vector3(w * 0.5f - r, h * 0.5f - r, d * 0.5f - r);
            var faces = new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            int seg = 24;
            foreach (var f in faces)
            {
                // Permuting f's components gives an axis perpendicular to it, and the cross
                // product gives a second one; together they span the face.
                var a = new Vector3(f.y, f.z, f.x); var b = Vector3.Cross(f, a);
                int start = verts.Count;
                for (int y = 0; y <= seg; y++)
                    for (int x = 0; x <= seg; x++)
                    {
                        // Each face is a (seg + 1)² grid over a unit-cube face, scaled to the
                        // box's half extents, so six faces give 6 × 625 = 3750 vertices.
                        Vector3 p = f + a * ((float)y / seg * 2f - 1f) + b * ((float)x / seg * 2f - 1f);
                        Vector3 sp = new Vector3(p.x * (w * 0.5f), p.y * (h * 0.5f), p.z * (d * 0.5f));
                        // Clamping a surface point into the inner box and pushing it out by r
                        // along the offset direction turns edges and corners into quarter-rounds
                        // of radius r.
                        Vector3 cl = new Vector3(Mathf.Clamp(sp.x, -corner.x, corner.x), Mathf.Clamp(sp.y, -corner.y, corner.y), Mathf.Clamp(sp.z, -corner.z, corner.z));
                        Vector3 dif = sp - cl;
                        // On the flat middle of a face the offset is zero, so the face direction
                        // stands in as the normal.
                        Vector3 nn = dif.sqrMagnitude > 1e-8f ? dif.normalized : f;
                        verts.Add(cl + nn * r); nrms.Add(nn);
                    }
                for (int y = 0; y < seg; y++)
                    for (int x = 0; x < seg; x++)
                    {
                        int i = start + y * (seg + 1) + x;
                        tris.Add(i); tris.Add(i + seg + 1); tris.Add(i + 1);
                        tris.Add(i + 1); tris.Add(i + seg + 1); tris.Add(i + seg + 2);
                    }
            }
            var m = new Mesh { name = "IsoGlassBox", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(verts); m.SetNormals(nrms); m.SetTriangles(tris, 0); m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Radial falloff texture: white core, fading edge.
        /// </summary>
        static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoGlow"
            };
            var px = new Color[size * size];
            // c is the pixel centre; dividing by c makes t reach 1 at the edge midpoints, so
            // corners clamp to zero alpha.
            float c = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float dx = x - c, dy = y - c;
                    float t = Mathf.Clamp01(Mathf.Sqrt(dx * dx + dy * dy) / c);
                    // The 2.2 exponent steepens the falloff; at t = 0.5 alpha is about 0.22.
                    float a = Mathf.Pow(1f - t, 2.2f);
                    px[y * size + x] = new Color(1, 1, 1, a);
                }
            tex.SetPixels(px);
            // No mipmaps are generated, and the texture stays readable after upload.
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// An elliptical tube lying flat: centre line rx·cos, rz·sin around the
        /// closed ring, profile circle of radius <paramref name="thick"/>.
        /// </summary>
        static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides)
        {
            // seg + 1 cross-sections repeat the first at the end to close the loop. Ring's 360 ×
            // 12 tube has 361 × 12 = 4332 vertices.
            var verts = new Vector3[(seg + 1) * sides];
            var norms = new Vector3[verts.Length];
            for (int i = 0; i <= seg; i++)
            {
                float a = i / (float)seg * Mathf.PI * 2f;
                var center = new Vector3(rx * Mathf.Cos(a), 0f, rz * Mathf.Sin(a));
                // The tangent is the derivative of the ellipse; crossing up with it gives the
                // horizontal outward direction used for the profile circle.
                var tangent = new Vector3(-rx * Mathf.Sin(a), 0f, rz * Mathf.Cos(a)).normalized;
                var side = Vector3.Cross(Vector3.up, tangent).normalized;
                for (int s = 0; s < sides; s++)
                {
                    float sa = s / (float)sides * Mathf.PI * 2f;
                    // The profile circle lies in the plane of up and side, so dir is also the
                    // vertex normal.
                    var dir = Vector3.up * Mathf.Cos(sa) + side * Mathf.Sin(sa);
                    verts[i * sides + s] = center + dir * thick;
                    norms[i * sides + s] = dir;
                }
            }
            var tris = new List<int>(seg * sides * 6);
            for (int i = 0; i < seg; i++)
                for (int s = 0; s < sides; s++)
                {
                    // The modulo wraps the last profile side back to the first, closing the tube
                    // around its cross-section.
                    int a = i * sides + s, b = i * sides + (s + 1) % sides;
                    int c = a + sides, d = b + sides;
                    tris.Add(a); tris.Add(c); tris.Add(b);
                    tris.Add(b); tris.Add(c); tris.Add(d);
                }
            var m = new Mesh { name = "IsoRing", vertices = verts, normals = norms };
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        // ── thresholds (joules) for the heating curve ─────────────────────────
        static float Q1 => 420f;                 // ice reaches 0 °C
        /// <summary>
        /// Cumulative thresholds: Q2 = 3780, Q3 = 7980, Q4 = 30580 and Q5 = 30780 J; each segment
        /// between them is one stage of HeatState.
        /// </summary>
        static float Q2 => Q1 + 3360f;           // all ice melted
        static float Q3 => Q2 + 4200f;           // water reaches 100 °C
        static float Q4 => Q3 + 22600f;          // all steam
        static float Q5 => Q4 + 200f;            // steam heated further

        void ClearLatentRefs()
        {
            // Nulls the _lh handles and empties the _lh lists in place, so a later build starts
            // from empty lists without reallocating them.
            _lhRoot = null;
            _lhBeaker = null;
            _lhThermo = null;
            _lhBurner = null;
            _lhIce.Clear();
            _lhSteam.Clear();
            _lhBubbles.Clear();
            _lhCurve = null;
            _lhPts.Clear();
            _lhDot = null;
            _lhTitle = null;
            _lhFire = null;
            _lhSlider = null;
            _lhPowText = _lhMsg = _lhHeat = null;
            _lhIceM = _lhWaterM = _lhSteamM = null;
            _lhAsk = null;
        }

        /// <summary>Composite temperature (°C) and phase mix for heat q.</summary>
        static void HeatState(float q, out float temp, out float ice, out float water,
                              out float steam, out int phase)
        {
            ice = water = steam = 0f;
            if (q < Q1)
            {
                // Slope 1/21 °C per joule: q = 210 gives −10 °C and q = Q1 = 420 gives 0 °C.
                temp = -20f + q / 21f;   // ice warms −20 → 0 °C
                ice = 1f; phase = 0; return;
            }
            if (q < Q2)
            {
                temp = 0f;               // melting plateau
                // Ice falls linearly across the plateau; q = 2100 gives ice = 1 − 1680 / 3360 =
                // 0.5.
                ice = 1f - (q - Q1) / (Q2 - Q1);
                water = 1f - ice; phase = 1; return;
            }
            if (q < Q3)
            {
                // 4200 J over 100 °C is 42 J per degree; q = 5880 gives 50 °C.
                temp = (q - Q2) / 42f;   // water warms 0 → 100 °C
                water = 1f; phase = 2; return;
            }
            if (q < Q4)
            {
                temp = 100f;             // boiling plateau
                // Steam rises linearly over the 22600 J plateau; q = 19280 gives steam 0.5.
                steam = (q - Q3) / (Q4 - Q3);
                water = 1f - steam; phase = 3; return;
            }
            // Heat past Q4 counts only up to Q5 − Q4 = 200 J at 20 J per degree, so the
            // temperature stops at 110 °C.
            temp = 100f + Mathf.Min(q - Q4, Q5 - Q4) / 20f;  // steam to 110 °C, capped
            steam = 1f; phase = 4;
        }

        /// <summary>Map (q, °C) to graph-local units.</summary>
        static Vector3 GraphPoint(float q, float temp)
        {
            // Mathf.Lerp clamps its fraction, so heat beyond Q5 stays pinned to the right edge of
            // the graph.
            float x = Mathf.Lerp(GraphX0, GraphX1, q / Q5);
            // The vertical range −20..110 °C matches HeatState's output limits; 45 °C lands
            // exactly halfway between GraphY0 and GraphY1.
            float y = Mathf.Lerp(GraphY0, GraphY1, Mathf.InverseLerp(-20f, 110f, temp));
            return new Vector3(x, y, 0f);
        }
    }
}
