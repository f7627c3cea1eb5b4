/*
 * Builds and reuses the lab's visual pieces: materials, child nodes with meshes, glows, labels,
 * rings, lines, trails, a gradient backdrop dome with a twinkling star field, and point lights.
 * Node builders go through Make, which finds a saved child by name and occurrence or creates a new
 * one and sets _fresh, so each builder copies _fresh at once and only configures new nodes.
 * Materials and meshes are requested from Persist with a string key plus a factory. Glows and
 * labels register in _billboards, and lines and trails in _widths. Lights register in _lights, so
 * FaceCamera, UpdateWidths and UpdateLights can adjust them every frame from the simulation scale.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    public partial class ElectroLab : MonoBehaviour
    {
        // ---- materials ----

        // Switches a material to transparent: surface/blend, render queue and ZWrite so translucent materials sort correctly.
        private static void MakeTransparent(Material mat, bool additive)
        {
            // Each write is guarded by HasProperty so the same routine works on shaders that lack
            // some of these properties; _Surface 1 together with the keyword selects the
            // transparent surface path.
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            // The additive flag changes only the _Blend value and the destination factor: additive
            // adds source color on top (One), otherwise it blends over what is behind
            // (OneMinusSrcAlpha).
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", (float)(additive ? BlendMode.One : BlendMode.OneMinusSrcAlpha));
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)BlendMode.OneMinusSrcAlpha);
            // ZWrite is off so overlapping translucent surfaces do not hide each other through the
            // depth buffer; ordering comes from the Transparent render queue set below.
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.renderQueue = (int)RenderQueue.Transparent;
        }

        // Smoothness/Metallic/Emission are re-applied to a reused material every build (like TintColor), so tweaking a
        // value in the inspector then re-running updates it.
        private Material Lit(string key, Color c, float smooth, float metal, Color emission)
        {
            // The factory lambda sets the finish values only when it is run; Polish then runs on
            // whatever Persist returns, so both paths end with the requested smoothness, metallic
            // and emission.
            return Polish(Persist("mat_" + key, () =>
            {
                var mat = LitBase(); mat.name = key; SetColor(mat, c);
                if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", smooth);
                // _Glossiness is written alongside _Smoothness for shaders that name the property
                // that way.
                if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", smooth);
                if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", metal);
                SetEmission(mat, emission);
                return mat;
            }), smooth, metal, emission);
        }

        // Always re-apply finish params each build (mirrors TintColor) so inspector changes show on reused materials.
        private static Material Polish(Material m, float smooth, float metal, Color emission)
        {
            if (!m) return m;
            // Each value is compared before writing, so an unchanged material is never written to.
            if (m.HasProperty("_Smoothness") && !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth)) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic") && !Mathf.Approximately(m.GetFloat("_Metallic"), metal)) m.SetFloat("_Metallic", metal);
            if (m.HasProperty(EmissionId) && m.GetColor(EmissionId) != emission) SetEmission(m, emission);
            return m;
        }

        private Material Glass(string key, Color c, float smooth, Color emission)
        {
            // Unlike Lit, the result is not passed through Polish, so smoothness and emission are
            // set only inside the factory.
            return Persist("mat_" + key, () =>
            {
                var mat = LitBase(); mat.name = key; MakeTransparent(mat, false);
                SetColor(mat, c);
                if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", smooth);
                if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", 0f);
                if (mat.HasProperty("_Cull")) mat.SetFloat("_Cull", (float)CullMode.Back); // closed shell: hide back faces so it never shows through
                SetEmission(mat, emission);
                return mat;
            });
        }

        private Material Unlit(string key, Color c, bool additive, Texture tex, bool transparent = true)
        {
            return Persist("mat_" + key, () =>
            {
                // An Unlit shader is used, so color and texture are shown without lighting;
                // transparency is optional through the transparent parameter.
                var mat = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = key };
                if (transparent) MakeTransparent(mat, additive);
                if (tex)
                {
                    // The texture goes into both _BaseMap and _MainTex, whichever the shader
                    // exposes.
                    if (mat.HasProperty("_BaseMap")) mat.SetTexture("_BaseMap", tex);
                    if (mat.HasProperty("_MainTex")) mat.SetTexture("_MainTex", tex);
                }
                SetColor(mat, c);
                return mat;
            });
        }

        /// <summary>
        /// Halo is additive and textured with GlowTex; the key includes the color, so each distinct
        /// color asks Persist for its own material.
        /// </summary>
        private Material Halo(Color c) { return Unlit("halo_" + Key(c), c, true, GlowTex); }

        /// <summary>
        /// RingMat is alpha-blended and RingGlowMat additive, both untextured, so the ring body
        /// hides what is behind it while its glow only brightens it.
        /// </summary>
        private Material RingMat(Color c) { return Unlit("ring_" + Key(c), c, false, null); }

        private Material RingGlowMat(Color c) { return Unlit("ringglow_" + Key(c), c, true, null); }

        // ---- node builders (reuse-or-create transforms; existence-guarded components; skip no-op writes) ----

        // Tints a renderer via a PropertyBlock, LEAVING the shared material untouched (other renderers / prefab unaffected).
        private void Tint(Renderer r, Color c, Color emission)
        {
            if (!r) return;
            // _mpb is one scratch block shared by every Tint and TintColor call; it is created
            // lazily on first use.
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            // Reading the renderer's current block first keeps any values it already holds, so
            // only the colors set here change.
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            // The color goes to both ColorId and LegacyColorId so whichever color property the
            // shader reads gets the tint.
            _mpb.SetColor(LegacyColorId, c);
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }

        // Color-only tint (emission untouched) — PropertyBlock, so no per-frame material allocation.
        private void TintColor(Renderer r, Color c)
        {
            if (!r) return;
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            r.SetPropertyBlock(_mpb);
        }

        // Existing GameObject with this name (matched by NAME, in order — so retained transforms are reused,
        // never duplicated) — else a new one.
        private GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // By NAME (not sibling index) per parent. The k-th request for okey maps to the k-th saved child with this name.
            var okey = parent.GetInstanceID() + "/" + objName;
            // TryGetValue leaves occ at 0 for the first request; the count is then bumped so the
            // next request with the same parent and name asks for the next match.
            _occ.TryGetValue(okey, out var occ);
            _occ[okey] = occ + 1;
            if (keep)
            {
                // skip only counts children with this name that are not DontSave, and the
                // short-circuit means skip++ runs only for those. Example: the third "Glow"
                // request under one parent has occ 2 and returns the third saved "Glow" child, or
                // falls through to creation if there are only two.
                var skip = 0;
                foreach (Transform ch in parent)
                    if (ch.name == objName && (ch.gameObject.hideFlags & HideFlags.DontSave) == 0
                        && skip++ == occ) { _fresh = false; return ch.gameObject; }
            }
            // Layer 5 is Unity's built-in UI layer; other nodes use _layer.
            var go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            go.layer = ui ? 5 : _layer;
            // A keep:false node is marked DontSave, which both keeps it out of the saved scene and
            // excludes it from the name search above on later builds.
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            if (keep) _sceneChanged = true; // a real serialized node was created -> the scene must be saved
            // _fresh is overwritten by every Make call, which is why callers copy it into a local
            // right after calling Node and before making any other node.
            _fresh = true;
            return go;
        }

        private static T Get<T>(GameObject go) where T : Component
        {
            var c = go.GetComponent<T>();
            // The Unity bool conversion treats a destroyed component as missing, so it is added
            // again.
            return c ? c : go.AddComponent<T>();
        }

        // A serialized node is reused when it already exists (keep); a runtime node (keep:false) is always created.
        private GameObject Node(string objName, Transform parent, bool keep = true) => Make(objName, parent, false, keep);

        private MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat, Vector3 scale, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            var fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // A reused node keeps its saved scale, mesh and material; only newly created nodes
            // receive the passed values.
            if (!fresh) return mr;
            go.transform.localScale = scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        /// <summary>
        /// The material arrives as a factory so Lit is only called when the node is new.
        /// </summary>
        private MeshRenderer Ball(Transform parent, string objName, float radius, System.Func<Material> mat, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            var fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            // Scale is the diameter; radius 0.1 gives localScale 0.2.
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh; mr.sharedMaterial = mat();
            mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            return mr;
        }

        // A billboarded soft glow quad — set up only when freshly created, so hover/scale never rebuilds it.
        private Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            var fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // Setup runs only for a new node, but the billboard registration below runs on every
            // call.
            if (fresh)
            {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                // Alpha is scaled by 0.85 and glowStrength and clamped; with alpha 0.75 and
                // glowStrength 1 it becomes 0.6375, and the Halo key is built from this adjusted
                // color.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            }
            _billboards.Add(go.transform);
            return go.transform;
        }

        // A blue sphere with soft specular + a small aura halo.
        private Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            // The returned Ball3 ties together the root, body renderer, glow transform and its
            // renderer so ColorBall can recolor both parts later without looking them up.
            var root = Node(objName, parent, keep).transform;
            var body = Ball(root, "Body", radius, () => Lit("electron", Hex("4dabf7", 1f), 0.70f, 0.02f, Hex("1c7ed6", 1f) * 0.9f), keep);
            var glow = Glow(root, Hex("ffffff", 0.75f), radius * 6.5f, "Glow", keep);
            var b = new Ball3 { root = root, body = body, glow = glow, glowR = glow.GetComponent<MeshRenderer>(), size = radius };
            // The initial color is applied through property blocks at full brightness, so the
            // shared electron material stays unchanged.
            ColorBall(b, c, 1f);
            return b;
        }

        private void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            // Brightness 0 still leaves the body at 25% of c, brightness 1 gives full c; at 0.5
            // the lerp factor is 0.625 and emission is c times 0.275 times glowStrength.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)), c * (0.55f * bright * glowStrength));
            // Only the glow's alpha depends on brightness here: 0.55 times bright times
            // glowStrength, clamped to 1.
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }

        private TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            var fresh = _fresh;
            var tx = Get<TextMeshPro>(go);
            if (fresh)
            {
                if (banglaFont) tx.font = banglaFont;
                tx.fontSize = size;
                tx.alignment = TextAlignmentOptions.Center;
                tx.textWrappingMode = TextWrappingModes.NoWrap;
                tx.overflowMode = TextOverflowModes.Overflow;
                tx.color = c;
                // The rect is six font sizes wide and 1.2 tall; with NoWrap and Overflow, longer
                // text simply extends past it.
                tx.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                // Text is set only on creation; later changes go through SetLabel.
                tx.text = P(text);
                tx.outlineWidth = 0.22f;                                   // dark shell so it READS over background + elements at a glance
                tx.outlineColor = new Color32(8, 10, 28, 255);
                var r = tx.GetComponent<MeshRenderer>();
                if (r) r.shadowCastingMode = ShadowCastingMode.Off;
            }
            _billboards.Add(go.transform);
            return tx;
        }

        private static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (!t) return;
            // SetLabel writes text and color on every call, unlike Label's one-time setup, and
            // ignores a missing or destroyed label.
            t.text = P(text);
            t.color = c;
        }

        // Real 3D ring: a round hollow torus + a larger faint glow torus around it that reads as a luminous ring.
        // Meshes are persisted per (radius,thickness), materials per color.
        private GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            // Freshness is captured before the "Ring Glow" child is made, so whether both parts
            // are configured depends only on the outer ring node.
            var fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            var gl = Node("Ring Glow", go.transform, keep);
            var glf = Get<MeshFilter>(gl);
            var glr = Get<MeshRenderer>(gl);
            if (!fresh) return go;
            // The mesh key rounds the radius to thousandths and the thickness to ten-thousandths:
            // r 0.35 and thick 0.012 give "350_120", so near-equal sizes share one mesh.
            var tube = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 1e4f);
            mf.sharedMesh = Persist("mesh_tube_" + tube, () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c); mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            // The glow tube is 4.5 times thicker than the ring's own tube and keyed separately.
            glf.sharedMesh = Persist("mesh_tubeglow_" + tube, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            // The glow alpha is 0.16 times glowStrength, clamped, independent of c's own alpha.
            glr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            glr.shadowCastingMode = ShadowCastingMode.Off; glr.receiveShadows = false;
            return go;
        }

        private LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            var fresh = _fresh;
            var lr = Get<LineRenderer>(go);
            if (fresh)
            {
                lr.useWorldSpace = false; lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c; lr.numCapVertices = 4; lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View; lr.shadowCastingMode = ShadowCastingMode.Off; lr.receiveShadows = false;
                lr.positionCount = 0; // points are resupplied every frame
            }
            // The base width is recorded on every call; the actual width is set later by
            // UpdateWidths from the scale.
            _widths.Add(new KeyValuePair<Component, float>(lr, width));
            return lr;
        }

        // A fading glow trail behind a moving object.
        private TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // Freshness here is whether the object had no TrailRenderer before this call, since a
            // trail is added to an existing object rather than to a new node.
            var fresh = !go.GetComponent<TrailRenderer>();
            var tr = Get<TrailRenderer>(go);
            if (fresh)
            {
                tr.sharedMaterial = LineMat; tr.time = 0.45f; tr.minVertexDistance = 0.010f;
                // Width tapers from 1 at the head to 0 at the tail, and alpha from 0.7 to 0,
                // across the 0.45 second lifetime.
                tr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                var grad = new Gradient();
                grad.SetKeys(new[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                             new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                tr.colorGradient = grad;
                tr.numCapVertices = 4; tr.alignment = LineAlignment.View;
                tr.shadowCastingMode = ShadowCastingMode.Off; tr.receiveShadows = false;
            }
            tr.emitting = Application.isPlaying; // editor builds: don't emit
            _widths.Add(new KeyValuePair<Component, float>(tr, width));
            return tr;
        }

        // ---- scene layers ----

        private void BuildBackdrop(Transform parent)
        {
            var backdrop = Node("Backdrop", parent);
            var fresh = _fresh;
            var mf = Get<MeshFilter>(backdrop);
            var mr = Get<MeshRenderer>(backdrop);
            // _upgrade forces the scale and material to be set again on a reused backdrop.
            if (fresh || _upgrade)
            {
                // The dome built by GradientDome has unit diameter, so scale 260 gives a radius of
                // 130, which encloses the stars placed 70 to 120 from the centre.
                backdrop.transform.localScale = Vector3.one * 260f;
                // Queue 2990 is just below Unity's Transparent queue (3000), so the backdrop draws
                // before the transparent lab materials.
                mr.sharedMaterial = Persist("mat_backdrop_gradient", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990 });
                mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
            }
            var top = backgroundTop;
            var bottom = backgroundBottom;
            // The dome mesh is reassigned on every call and keyed by both background colors, so
            // changing either color asks for a different mesh.
            mf.sharedMesh = Persist("mesh_dome_" + Key(top) + "_" + Key(bottom), () => GradientDome(top, bottom));
            backdrop.SetActive(showBackdrop);
            var stars = Node("Stars", parent);
            var sfresh = _fresh;
            var sfilter = Get<MeshFilter>(stars);
            var smr = Get<MeshRenderer>(stars);
            if (sfresh)
            {
                smr.sharedMaterial = Persist("mat_stars", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoStars", mainTexture = GlowTex });
                smr.shadowCastingMode = ShadowCastingMode.Off; smr.receiveShadows = false;
            }
            // The star mesh is rebuilt on every call, even when the Stars node is reused.
            BuildStarMesh();
            sfilter.sharedMesh = _starMesh;
            stars.SetActive(showStars);
        }

        private void BuildStarMesh()
        {
            // The fixed seed makes every rebuild produce the same star layout, as long as the
            // random draws stay in the same order.
            var rng = new System.Random(23);
            const int count = 650;
            var verts = new Vector3[count * 4];
            var uvs = new Vector2[count * 4];
            var tris = new int[count * 6];
            _starCols = new Color32[verts.Length];
            _starPhase = new float[count]; _starSpeed = new float[count]; _starBase = new float[count];
            for (var s = 0; s < count; s++)
            {
                // Spread uniformly over the whole dome, each star a soft quad facing the centre.
                var az = (float)rng.NextDouble() * Mathf.PI * 2f;
                // Taking acos of a uniform value in -1 to 1 spreads stars evenly over the sphere;
                // a uniform polar angle would bunch them at the poles.
                var pol = Mathf.Acos(2f * (float)rng.NextDouble() - 1f);
                var dist = 70f + (float)rng.NextDouble() * 50f;
                var center = new Vector3(Mathf.Sin(pol) * Mathf.Cos(az), Mathf.Cos(pol), Mathf.Sin(pol) * Mathf.Sin(az)) * dist;
                var toCam = -center.normalized;
                // The up reference switches to right when the view direction is nearly vertical,
                // where a cross product with up would be almost zero.
                var right = Vector3.Cross(toCam, Mathf.Abs(toCam.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                var upv = Vector3.Cross(toCam, right);
                // About 8% of stars are large, with half-size 0.55 to 0.9; the rest are 0.18 to
                // 0.40.
                var size = rng.NextDouble() < 0.08 ? 0.55f + (float)rng.NextDouble() * 0.35f : 0.18f + (float)rng.NextDouble() * 0.22f;
                // Each star owns four vertices starting at s*4 and six triangle indices starting
                // at s*6; star 10 uses vertices 40 to 43 and indices 60 to 65.
                var o = s * 4;
                verts[o] = center - right * size - upv * size;
                verts[o + 1] = center - right * size + upv * size;
                verts[o + 2] = center + right * size + upv * size;
                verts[o + 3] = center + right * size - upv * size;
                uvs[o] = new Vector2(0, 0); uvs[o + 1] = new Vector2(0, 1); uvs[o + 2] = new Vector2(1, 1); uvs[o + 3] = new Vector2(1, 0);
                var t = s * 6;
                tris[t] = o; tris[t + 1] = o + 1; tris[t + 2] = o + 2;
                tris[t + 3] = o; tris[t + 4] = o + 2; tris[t + 5] = o + 3;
                _starPhase[s] = (float)rng.NextDouble() * Mathf.PI * 2f;
                // Speed ranges 0.6 to 3.2 and base brightness 0.35 to 1.0, read later by
                // TwinkleStars.
                _starSpeed[s] = 0.6f + (float)rng.NextDouble() * 2.6f;
                _starBase[s] = 0.35f + (float)rng.NextDouble() * 0.65f;
            }
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = verts; _starMesh.uv = uvs; _starMesh.triangles = tris;
            _starMesh.RecalculateBounds();
            // Calling with time 0 fills the vertex colors right away, so the mesh has colors
            // before the first animated frame.
            TwinkleStars(0f);
        }

        private void TwinkleStars(float time)
        {
            // Nothing happens until BuildStarMesh has made the mesh and its color array.
            if (!_starMesh || _starCols == null) return;
            var tints = StarTints;
            for (var s = 0; s < _starPhase.Length; s++)
            {
                var pulse = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[s] + _starPhase[s]);
                // Squaring the pulse keeps stars dim longer and peaks brief; base 0.8 at
                // starBrightness 1 gives 0.2 at pulse 0 and 0.8 at pulse 1.
                var b = _starBase[s] * (0.25f + 0.75f * pulse * pulse) * starBrightness;
                // Tints cycle by star index modulo 3, so StarTints needs at least three entries.
                var tn = tints[s % 3];
                Color32 col = new Color32((byte)(tn.r * 255), (byte)(tn.g * 255), (byte)(tn.b * 255), (byte)(Mathf.Clamp01(b) * 255));
                // All four corners get the same color so each star quad is evenly tinted.
                _starCols[s * 4] = _starCols[s * 4 + 1] = _starCols[s * 4 + 2] = _starCols[s * 4 + 3] = col;
            }
            _starMesh.colors32 = _starCols;
        }

        private void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            var go = Node(objName, parent);
            var fresh = _fresh;
            var l = Get<Light>(go);
            if (fresh)
            {
                // Local position is set only for a new light; a reused light keeps its saved
                // position.
                go.transform.localPosition = pos;               // rest pose only for NEW lights — never stomp a saved one
                l.type = LightType.Point; l.color = c; l.shadows = LightShadows.None;
            }
            // The light's distance from its parent origin is stored so UpdateLights can scale
            // range and intensity by it.
            _lights.Add(new StageLight { light = l, local = go.transform.localPosition.magnitude, strength = strength });
        }

        // Line/trail widths ride the simulation's transform scale; re-run whenever the scale changes.
        private void UpdateWidths(float scale)
        {
            foreach (var kv in _widths)
            {
                if (kv.Key is TrailRenderer tr && tr) tr.widthMultiplier = kv.Value * scale;
                else if (kv.Key is LineRenderer lr && lr) lr.widthMultiplier = kv.Value * scale;
            }
        }

        private void UpdateLights(float scale)
        {
            foreach (var sl in _lights)
                if (sl.light)
                {
                    // The 0.01 floor keeps a light at its parent's origin from getting zero range.
                    var r = Mathf.Max(0.01f, sl.local * scale);
                    sl.light.range = r * 3f;
                    // Intensity grows with the square of the scaled distance; local 2 at scale 0.5
                    // gives r 1, range 3 and intensity strength times lightIntensity.
                    sl.light.intensity = sl.strength * lightIntensity * (r * r);
                }
        }

        // Turns every live billboard to the camera's rotation; destroyed entries are dropped.
        private void FaceCamera()
        {
            var cam = Cam;
            if (!cam) return;
            var rot = cam.transform.rotation;
            // The list is walked backwards so RemoveAt does not shift entries not yet visited.
            for (var i = _billboards.Count - 1; i >= 0; i--)
            {
                var t = _billboards[i];
                if (!t) { _billboards.RemoveAt(i); continue; }
                // Inactive billboards are left in the list and simply not rotated.
                if (t.gameObject.activeInHierarchy) t.rotation = rot;
            }
        }

        // Latitude/longitude unit-diameter sphere; `inside` flips normals and winding so it is seen from its centre.
        private static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            // Each ring holds lon+1 vertices, so the seam is duplicated and u can run from 0 to 1;
            // lon 96 and lat 64 give 97 by 65, or 6305 vertices.
            var verts = new Vector3[(lat + 1) * (lon + 1)];
            var normalsArr = new Vector3[verts.Length];
            var uvs = new Vector2[verts.Length];
            for (var la = 0; la <= lat; la++)
            {
                var v = (float)la / lat; var theta = v * Mathf.PI;
                for (var lo = 0; lo <= lon; lo++)
                {
                    var u = (float)lo / lon; var phi = u * Mathf.PI * 2f;
                    var dir = new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi));
                    var i = la * (lon + 1) + lo;
                    // Vertices lie at radius 0.5, which makes the mesh unit diameter.
                    verts[i] = dir * 0.5f;
                    normalsArr[i] = inside ? -dir : dir;
                    uvs[i] = new Vector2(u, 1f - v);
                }
            }
            var tris = new List<int>(lat * lon * 6);
            for (var la = 0; la < lat; la++)
                for (var lo = 0; lo < lon; lo++)
                {
                    var a = la * (lon + 1) + lo; var b = a + lon + 1;
                    // For an inside mesh the winding is reversed along with the normals, so faces
                    // point toward the centre.
                    if (inside) { tris.Add(a); tris.Add(b); tris.Add(a + 1); tris.Add(b); tris.Add(b + 1); tris.Add(a + 1); }
                    else { tris.Add(a); tris.Add(a + 1); tris.Add(b); tris.Add(b); tris.Add(a + 1); tris.Add(b + 1); }
                }
            var m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = verts, normals = normalsArr, uv = uvs };
            m.SetTriangles(tris, 0); m.RecalculateTangents(); m.RecalculateBounds(); return m;
        }

        private static Mesh GradientDome(Color top, Color bottom)
        {
            // An inward sphere is built so the gradient is seen from within the dome.
            var m = BuildSphere(96, 64, true);
            var verts = m.vertices;
            var cols = new Color[verts.Length];
            for (var i = 0; i < verts.Length; i++)
            {
                // Since y runs from -0.5 to 0.5, t only spans 0.075 to 0.925, so the poles never
                // reach the pure bottom or top color.
                var t = Mathf.Clamp01(verts[i].y * 0.85f + 0.5f);
                t = t * t * t * (t * (t * 6f - 15f) + 10f);        // smootherstep S-curve: flatter near each end of the gradient
                // The middle color sits 55% of the way from bottom to top and is brightened by 8%;
                // the gradient blends bottom to that color, then that color to top.
                var upperAccent = Color.Lerp(bottom, top, 0.55f) * 1.08f;
                cols[i] = t < 0.5f ? Color.Lerp(bottom, upperAccent, t * 2f) : Color.Lerp(upperAccent, top, (t - 0.5f) * 2f);
                cols[i].a = 1f;
            }
            m.colors = cols; m.name = "IsoGradientDome"; return m;
        }

        private static Mesh BuildQuad()
        {
            var m = new Mesh { name = "IsoQuad" };
            // The quad is unit-sized and centred in the XY plane; with this winding its front
            // faces -Z, so a transform sharing the camera's rotation shows its front to the
            // camera.
            m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f) };
            m.uv = new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 }; m.RecalculateNormals(); m.RecalculateBounds(); return m;
        }
    }
}
