/*
 * Builds and reuses the lab's scene pieces: cached materials, find-or-create child objects,
 * spheres, glows, rings, lines, trails, outlined labels, a gradient backdrop dome with a twinkling
 * starfield, and point lights. Every builder goes through Make, which hands back an existing saved
 * child when one matches the name and call order, or a new one, and reports which through the
 * shared _fresh flag; callers read that flag at once and configure only new objects. Builders
 * register camera-facing transforms, line widths and lights in lists that the per-frame methods
 * FaceCamera, UpdateWidths and UpdateLights walk using the current stage scale. Colour changes go
 * through one shared MaterialPropertyBlock, so shared materials stay untouched.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    /// <summary>
    /// The shared 3D laboratory behind the acid-base stages.
    ///
    /// Rendering: URP lit shaders for the props, URP Unlit for the glow shells,
    /// generated meshes for everything, per-instance tinting through property blocks.
    /// </summary>
    public partial class AcidLab : MonoBehaviour
    {
        // ==================================================================
        // MATERIAL FACTORIES — every material cached under a stable asset name:
        // serialization stability and one shared instance per role.
        // ==================================================================

        /// Glass: transparent body with emission and a smoothness-driven sheen.
        Material Glass(string key, Color c, float smooth = 0.95f, Color emission = default)
            => Smooth(Persist("mat_" + key, () =>
            {
                // The factory lambda goes to Persist together with the name, so the key alone
                // decides which cached material a call gets; two calls with the same key but a
                // different colour or smoothness share whatever was stored first.
                var m = LitBase(); m.name = key;
                // Transparency is set before the colour, so the colour and its alpha are written
                // onto the already reconfigured material.
                MakeTransparent(m, false);
                SetColor(m, c);
                // Each HasProperty guard keeps the write to shaders that expose that property.
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", GlassSmooth(smooth));
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                // A value of 2 is CullMode.Back, so only front faces of the glass are drawn.
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 2);
                SetEmission(m, emission);
                return m;
            }), GlassSmooth(smooth));

        /// <summary>
        /// Unlit materials for halos and rings; additive selects the blend passed to
        /// MakeTransparent, and opaque materials skip that call entirely.
        /// </summary>
        Material Unlit(string key, Color c, bool additive, Texture tex = null, bool transparent = true)
            => Persist("mat_" + key, () =>
            {
                var m = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = key };
                if (transparent) MakeTransparent(m, additive);
                if (tex != null)
                {
                    // The texture is written under both the URP name _BaseMap and the legacy name
                    // _MainTex, so it lands whichever one the shader uses.
                    if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
                }
                SetColor(m, c);
                return m;
            });

        /// <summary>
        /// Key(c) is part of each cache name, so every distinct colour, alpha included, gets its
        /// own material instance.
        /// </summary>
        Material Halo(Color c) => Unlit("halo_" + Key(c), c, additive: true, tex: GlowTex);
        Material RingMat(Color c) => Unlit("ring_" + Key(c), c, additive: false, tex: null);
        Material RingGlowMat(Color c) => Unlit("ringglow_" + Key(c), c, additive: true, tex: null);

        // ==================================================================
        // SHELF HYGIENE
        // ==================================================================

        /// Tint a renderer per-instance WITHOUT getMaterial / .material / sharedMaterial.
        void Tint(Renderer r, Color c, Color emission)
        {
            if (r == null) return;
            // One property block serves all tint calls; it is filled from the renderer first, so
            // values set earlier on that renderer survive and only the colours written here
            // change.
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            // The colour goes under two property IDs so both colour property names a shader may
            // read receive it.
            _mpb.SetColor(LegacyColorId, c);
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// Same as Tint but leaves emission as it already stands in the renderer's block.
        /// </summary>
        void TintColor(Renderer r, Color c)
        {
            if (r == null) return;
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            r.SetPropertyBlock(_mpb);
        }

        /// Find-or-create by name + ordinal among the saved children of the parent.
        GameObject Make(string name, Transform parent, bool ui, bool keep = true)
        {
            // Baking forces every object to be saved, overriding a caller's keep = false.
            if (_bake) keep = true;
            // The occurrence counter is keyed by parent instance ID plus name, so the nth call for
            // "Glow" under one parent matches the nth saved child named "Glow": the first call
            // gets child 0, the second child 1. Reuse depends on calls happening in the same order
            // every build.
            string k = parent.GetInstanceID() + "/" + name;
            _occ.TryGetValue(k, out int occ);
            _occ[k] = occ + 1;
            int idx = 0;
            foreach (Transform t in parent)
            {
                // Children flagged DontSave are transient and are never matched, so only saved
                // objects count towards the ordinal.
                if (t.name != name || (t.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                // _fresh is a single shared flag; callers must copy it before any further Make
                // call, since the next call overwrites it.
                if (idx++ == occ) { _fresh = false; return t.gameObject; }
            }
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            // Layer 5 is Unity's built-in UI layer; other objects take the lab's configured layer.
            go.layer = ui ? 5 : _layer;
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            // Only saved objects mark the scene as changed; transient ones leave it clean.
            if (keep) _sceneChanged = true;
            _fresh = true;
            return go;
        }

        /// <summary>
        /// Returns the existing component of type T, adding one only when none is present.
        /// </summary>
        static T Get<T>(GameObject go) where T : Component
        {
            var c = go.GetComponent<T>();
            return c != null ? c : go.AddComponent<T>();
        }

        GameObject Node(string name, Transform parent, bool keep = true) =>
            Make(name, parent, false, keep);

        MeshRenderer MeshObj(Transform parent, string name, Mesh mesh, Material mat, Vector3 scale, bool keep = true)
        {
            var go = Node(name, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // A reused object keeps its saved scale and assignments; only a missing mesh or
            // material is filled back in.
            if (!fresh)
            {
                if (mf.sharedMesh == null) mf.sharedMesh = mesh;
                if (mr.sharedMaterial == null) mr.sharedMaterial = mat;
                return mr;
            }
            go.transform.localScale = scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        /// Sphere at a given radius (generated mesh).
        MeshRenderer Ball(Transform parent, string name, float radius, Func<Material> mat, bool keep = true)
        {
            var go = Node(name, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // The material arrives as a factory, so on reuse it is only built when the saved
            // material is missing.
            if (!fresh)
            {
                if (mf.sharedMesh == null) mf.sharedMesh = SphereMesh;
                if (mr.sharedMaterial == null) mr.sharedMaterial = mat();
                return mr;
            }
            // The sphere mesh has diameter 1, so scaling by twice the radius gives the requested
            // size: radius 0.1 gives scale 0.2.
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        /// Faces the camera; soft sprite-like halo (the cheap, beautiful glow).
        Transform Glow(Transform parent, Color c, float size, string name = "Glow", bool keep = true)
        {
            var go = Node(name, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (fresh)
            {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                // Alpha is scaled by 0.85 and glowStrength and clamped; c.a 0.75 with glowStrength
                // 1 gives 0.6375. Because the halo cache key includes the colour, each resulting
                // alpha yields its own material.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            // Registration happens on every call, fresh or reused, so FaceCamera turns the glow
            // toward the camera each frame.
            _billboards.Add(go.transform);
            return go.transform;
        }

        /// An electron with a lit ice-blue body and a soft glow, tinted with the given colour.
        Ball3 Electron(Transform parent, string name, float radius, Color c, bool keep = true)
        {
            var root = Node(name, parent, keep).transform;
            // The body material is built only when the sphere needs one; its colour is then
            // overridden per instance by ColorBall below.
            var body = Ball(root, "Body", radius, () =>
                Lit("electron", Hex("4dabf7", 1f), 0.7f, 0.02f, Hex("1c7ed6", 1f) * 0.9f), keep);
            var glow = Glow(root, Hex("ffffff", 0.75f), radius * 6.5f, keep: keep);
            var e = new Ball3 { root = root, body = body, glow = glow,
                glowR = glow.GetComponent<MeshRenderer>(), size = radius };
            // Initial tint at full brightness; later calls to ColorBall can dim or recolour the
            // same electron without touching its shared materials.
            ColorBall(e, c, 1f);
            return e;
        }

        void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            // Brightness maps the body colour from 25% of c at bright 0 to c at bright 1; bright
            // 0.5 with glowStrength 1 gives a lerp factor of 0.625, emission c times 0.275 and
            // glow alpha 0.275.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)),
                c * (0.55f * bright * glowStrength));
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }

        /// Label that always faces the camera with a dark outline (readable on any colour).
        TextMeshPro Label(Transform parent, string text, Color c, float size, string name = "Label", bool keep = true)
        {
            var go = Node(name, parent, keep);
            bool fresh = _fresh;
            var t = Get<TextMeshPro>(go);
            if (fresh)
            {
                if (banglaFont != null) t.font = banglaFont;
                t.fontSize = size;
                t.alignment = TextAlignmentOptions.Center;
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.overflowMode = TextOverflowModes.Overflow;
                t.color = c;
                // The text rectangle is six font sizes wide and 1.2 tall; NoWrap with Overflow
                // lets longer strings spill past it instead of wrapping.
                t.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                // P shapes the raw text before it is shown, as SetLabel also does through Shaped.
                t.text = P(text);
                Outline(t);
                var lmr = t.GetComponent<MeshRenderer>();
                if (lmr != null) lmr.shadowCastingMode = ShadowCastingMode.Off;
            }
            else
            {
                // Restore a missing font, and the shared outline material when it is
                // missing or has been replaced by an instance.
                if (t.font == null && banglaFont != null) t.font = banglaFont;
                // Unity names instantiated materials with an "(Instance)" suffix, so that name
                // marks a label whose shared outline material was replaced by a per-object copy.
                var sm = t.fontSharedMaterial;
                if (sm == null || sm.name.Contains("(Instance)")) Outline(t);
            }
            // Labels billboard by default; Flat undoes this for labels that should keep their
            // parent's orientation.
            _billboards.Add(go.transform);
            return t;
        }

        /// A label that does not billboard: taken off the camera-facing list and reset
        /// to its parent's orientation.
        TextMeshPro Flat(TextMeshPro t)
        {
            if (t == null) return t;
            // Once off the list, FaceCamera no longer rotates it, and the identity local rotation
            // makes it follow its parent exactly.
            _billboards.Remove(t.transform);
            t.transform.localRotation = Quaternion.identity;
            return t;
        }

        /// Thick dark outline material (cached per font).
        void Outline(TextMeshPro t)
        {
            if (t == null || t.font == null || t.font.material == null) return;
            var font = t.font;
            // The outline material is cached per font name, so all labels in one font share one
            // copy of that font's material with the outline enabled.
            t.fontSharedMaterial = Persist("mat_tmp_outline_" + font.name, () =>
            {
                var m = new Material(font.material) { name = font.name + " Outline" };
                m.EnableKeyword(TMPro.ShaderUtilities.Keyword_Outline);
                m.SetFloat(TMPro.ShaderUtilities.ID_OutlineWidth, 0.22f);
                m.SetColor(TMPro.ShaderUtilities.ID_OutlineColor, new Color32(8, 10, 28, 255));
                return m;
            });
        }

        static void NoOutline(TextMeshPro t)
        {
            // Restores the font's own material, dropping the shared outline copy.
            if (t != null && t.font != null && t.font.material != null)
                t.fontSharedMaterial = t.font.material;
        }

        /// Cheap guard: only reshape truly-changed strings.
        static bool SameText(TMP_Text t, string raw)
        {
            int id = t.GetInstanceID();
            // The cache holds the last raw string and its shaped result per label instance; a
            // match needs both the same raw input and the label still showing that shaped text, so
            // text written by any other path forces reshaping.
            return s_lastText.TryGetValue(id, out KeyValuePair<string, string> last)
                && last.Key == raw && t.text == last.Value;
        }

        static string Shaped(TMP_Text t, string raw)
        {
            string shaped = P(raw);
            // Records the raw-to-shaped pair so the next SetLabel with the same input can skip
            // shaping.
            s_lastText[t.GetInstanceID()] = new KeyValuePair<string, string>(raw, shaped);
            return shaped;
        }

        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (t == null) return;
            // The colour is compared first so an unchanged colour is not written again.
            if (t.color != c) t.color = c;
            if (SameText(t, text)) return;
            t.text = Shaped(t, text);
        }

        /// Tube ring with a wider additive glow tube; materials cached per colour.
        GameObject Ring(Transform parent, string name, float r, float thick, Color c, bool keep = true)
        {
            var go = Node(name, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // The glow child is found or created before the fresh check, so it exists on reused
            // rings too; fresh was captured earlier because this Node call overwrites _fresh.
            var gw = Node("Ring Glow", go.transform, keep);
            var gmf = Get<MeshFilter>(gw);
            var gmr = Get<MeshRenderer>(gw);
            // A reused ring keeps its saved meshes and materials even when radius, thickness or
            // colour differ from this call.
            if (!fresh) return go;
            // The mesh key rounds radius to thousandths and thickness to ten-thousandths: r 1.25
            // and thick 0.02 give "1250_200", so rings of equal size share one mesh.
            string rk = Mathf.RoundToInt(r * 1000) + "_" + Mathf.RoundToInt(thick * 10000);
            mf.sharedMesh = Persist("mesh_tube_" + rk, () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;

            // The glow tube is 4.5 times thicker than the ring, built under its own key, with an
            // additive material whose alpha is 0.16 times glowStrength.
            gmf.sharedMesh = Persist("mesh_tubeglow_" + rk, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            gmr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            gmr.shadowCastingMode = ShadowCastingMode.Off;
            gmr.receiveShadows = false;
            return go;
        }

        /// Camera-facing local-space line; its width is registered for per-frame scaling.
        LineRenderer Line(Transform parent, string name, Color c, float width, bool keep = true)
        {
            var go = Node(name, parent, keep);
            bool fresh = _fresh;
            var lr = Get<LineRenderer>(go);
            if (fresh)
            {
                // Points are local to the line's transform, so the line moves and scales with its
                // parent; positionCount starts at 0 until the caller fills it.
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4;
                lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View;
                lr.shadowCastingMode = ShadowCastingMode.Off;
                lr.receiveShadows = false;
                lr.positionCount = 0;
            }
            // The base width is recorded on every call; UpdateWidths multiplies it by the stage
            // scale each frame.
            _widths.Add(new KeyValuePair<Component, float>(lr, width));
            return lr;
        }

        /// Fading camera-facing trail behind a moving object; emits only in play mode.
        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // Freshness is judged by the trail component itself, not _fresh, because the trail is
            // added to an object that may already exist.
            bool fresh = go.GetComponent<TrailRenderer>() == null;
            var tr = Get<TrailRenderer>(go);
            if (fresh)
            {
                tr.sharedMaterial = LineMat;
                tr.time = 0.45f;
                tr.minVertexDistance = 0.01f;
                // Width tapers from full at the head to zero at the tail, and alpha from 0.7 to 0
                // over the trail's 0.45 seconds.
                tr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                var g = new Gradient();
                g.SetKeys(new[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                    new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                tr.colorGradient = g;
                tr.numCapVertices = 4;
                tr.alignment = LineAlignment.View;
                tr.shadowCastingMode = ShadowCastingMode.Off;
                tr.receiveShadows = false;
            }
            // Set on every call, so a saved trail stops emitting in edit mode and resumes in play
            // mode.
            tr.emitting = Application.isPlaying;
            _widths.Add(new KeyValuePair<Component, float>(tr, width));
            return tr;
        }

        // ==================================================================
        // BACKDROP — gradient dome and starfield
        // ==================================================================

        void BuildBackdrop(Transform parent)
        {
            var sky = Node("Backdrop", parent);
            bool skyFresh = _fresh;
            var smf = Get<MeshFilter>(sky);
            var smr = Get<MeshRenderer>(sky);
            // The dome's scale and material are reapplied on a fresh object or during an upgrade
            // pass; otherwise saved settings stand.
            if (skyFresh || _upgrade)
            {
                sky.transform.localScale = Vector3.one * 260f;
                smr.sharedMaterial = Persist("mat_backdrop_gradient", () =>
                    new Material(LabShaders.Find("Sprites/Default"))
                    { name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990 });
                smr.shadowCastingMode = ShadowCastingMode.Off;
                smr.receiveShadows = false;
            }
            Color top = backgroundTop, bottom = backgroundBottom;
            // The dome mesh is keyed by both theme colours and assigned on every call, so a theme
            // change swaps in a matching gradient without rebuilding the object.
            smf.sharedMesh = Persist("mesh_dome_" + Key(top) + "_" + Key(bottom), () =>
                GradientDome(top, bottom));

            // The backdrop object is always built but shown only when showBackdrop is set.
            sky.SetActive(showBackdrop);

            // ---- starfield: one mesh (a small quad per star, random phase and speed),
            // twinkled by rewriting its vertex colours.
            var starsGo = Node("Stars", parent);
            bool starsFresh = _fresh;
            var starMF = Get<MeshFilter>(starsGo);
            var starMR = Get<MeshRenderer>(starsGo);
            if (starsFresh)
            {
                starMR.sharedMaterial = Persist("mat_stars", () => new Material(LabShaders.Find("Sprites/Default"))
                    { name = "IsoStars", mainTexture = GlowTex });
                starMR.shadowCastingMode = ShadowCastingMode.Off;
                starMR.receiveShadows = false;
            }
            // The star mesh is regenerated on every backdrop build and reassigned, since its
            // colours are rewritten at runtime.
            BuildStarMesh();
            starMF.sharedMesh = _starMesh;
            starsGo.SetActive(showStars);
        }

        /// Deterministic sphere of stars + per-star twinkle state, in one mesh.
        void BuildStarMesh()
        {
            const int N = 650;   // quad count
            var rnd = new System.Random(23);   // seeded -> deterministic rebuild
            // Each star uses four vertices and six indices, so 650 stars give 2600 vertices and
            // 3900 indices.
            var v = new Vector3[N * 4];
            var uv = new Vector2[N * 4];
            var tri = new int[N * 6];
            _starCols = new Color32[N * 4];
            _starPhase = new float[N]; _starSpeed = new float[N]; _starBase = new float[N];
            for (int i = 0; i < N; i++)
            {
                float az = (float)rnd.NextDouble() * Mathf.PI * 2f;
                // Taking acos of a uniform value in -1..1 spreads the polar angle evenly over the
                // sphere's area rather than bunching stars at the poles.
                float pol = Mathf.Acos(2f * (float)rnd.NextDouble() - 1f);   // uniform sphere
                float r = 70f + (float)rnd.NextDouble() * 50f;               // distant
                Vector3 p = new Vector3(Mathf.Sin(pol) * Mathf.Cos(az), Mathf.Cos(pol), Mathf.Sin(pol) * Mathf.Sin(az)) * r;
                Vector3 toCam = -p.normalized;
                // The quad faces the origin; the helper axis switches to right when the view
                // direction is nearly vertical, where a cross product with up would be almost
                // zero.
                Vector3 rt = Vector3.Cross(toCam, Mathf.Abs(toCam.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                Vector3 up = Vector3.Cross(toCam, rt);
                // About 8% of stars get a half-size of 0.55 to 0.9; the rest get 0.18 to 0.40.
                float s = rnd.NextDouble() < 0.08 ? 0.55f + (float)rnd.NextDouble() * 0.35f     // a few brighter stars
                                                  : 0.18f + (float)rnd.NextDouble() * 0.22f;
                v[i * 4] = p - rt * s - up * s;     v[i * 4 + 1] = p - rt * s + up * s;
                v[i * 4 + 2] = p + rt * s + up * s; v[i * 4 + 3] = p + rt * s - up * s;
                uv[i * 4] = new Vector2(0, 0); uv[i * 4 + 1] = new Vector2(0, 1);
                uv[i * 4 + 2] = new Vector2(1, 1); uv[i * 4 + 3] = new Vector2(1, 0);
                tri[i * 6] = i * 4; tri[i * 6 + 1] = i * 4 + 1; tri[i * 6 + 2] = i * 4 + 2;
                tri[i * 6 + 3] = i * 4; tri[i * 6 + 4] = i * 4 + 2; tri[i * 6 + 5] = i * 4 + 3;
                _starPhase[i] = (float)rnd.NextDouble() * Mathf.PI * 2f;
                // Each star twinkles at 0.6 to 3.2 radians per second around a base brightness of
                // 0.35 to 1.0.
                _starSpeed[i] = 0.6f + (float)rnd.NextDouble() * 2.6f;
                _starBase[i] = 0.35f + (float)rnd.NextDouble() * 0.65f;
            }
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = v;
            _starMesh.uv = uv;
            _starMesh.triangles = tri;
            _starMesh.RecalculateBounds();
            // An initial pass fills the vertex colours so the mesh has valid colours before the
            // first frame update.
            TwinkleStars(0f);
        }

        /// Recolour the star quads for the current time. Pure vertex-color rewrite: the starfield
        /// becomes a multi-hue sparkle without touching material colour.
        void TwinkleStars(float time)
        {
            if (_starMesh == null || _starCols == null) return;
            Color[] tints = StarTints;
            for (int i = 0; i < _starPhase.Length; i++)
            {
                // w swings between 0 and 1; squaring it keeps stars dim most of the time with
                // short bright peaks. Base 0.8 at starBrightness 1 gives alpha 0.8 at the peak and
                // 0.2 at the trough.
                float w = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                float a = _starBase[i] * (0.25f + 0.75f * w * w) * starBrightness;
                // Stars cycle through the first three tints by index, so StarTints must hold at
                // least three colours.
                Color t = tints[i % 3];
                var c = new Color32((byte)(t.r * 255f), (byte)(t.g * 255f), (byte)(t.b * 255f),
                    (byte)(Mathf.Clamp01(a) * 255f));
                int q = i * 4;
                // All four corners of a quad get the same colour, so each star changes as a whole.
                _starCols[q] = _starCols[q + 1] = _starCols[q + 2] = _starCols[q + 3] = c;
            }
            // Assigning the array uploads every star's colour in a single call.
            _starMesh.colors32 = _starCols;
        }

        // ==================================================================
        // STAGE LIGHTING — soft point lights scaled with the stage
        // ==================================================================

        void AddLight(Transform parent, string name, Vector3 pos, Color c, float strength)
        {
            var go = Node(name, parent);
            bool fresh = _fresh;
            var l = Get<Light>(go);
            if (fresh)
            {
                go.transform.localPosition = pos;
                l.type = LightType.Point;
                l.color = c;
                l.shadows = LightShadows.None;
            }
            // The stored distance is read back from the transform, so a reused light's saved
            // position, not pos, sets how it scales.
            _lights.Add(new StageLight { light = l, local = go.transform.localPosition.magnitude, strength = strength });
        }

        // ==================================================================
        // PER-FRAME COSMETICS (touch nothing in the sim)
        // ==================================================================

        void UpdateWidths(float scale)
        {
            foreach (var kv in _widths)
            {
                // The Unity null check skips renderers destroyed since registration.
                if (kv.Key is TrailRenderer tr && tr != null) tr.widthMultiplier = kv.Value * scale;
                else if (kv.Key is LineRenderer lr && lr != null) lr.widthMultiplier = kv.Value * scale;
            }
        }

        void UpdateLights(float scale)
        {
            foreach (var s in _lights)
            {
                if (s.light == null) continue;
                // Range grows linearly and intensity with the square of the scaled distance; local
                // 2 at scale 0.5 gives d 1, range 3 and intensity strength times lightIntensity.
                // The 0.01 floor keeps a light at the origin from dropping to zero.
                float d = Mathf.Max(0.01f, s.local * scale);
                s.light.range = d * 3.0f;
                s.light.intensity = s.strength * lightIntensity * d * d;
            }
        }

        void FaceCamera()
        {
            var cam = Cam;
            if (cam == null) return;
            var r = cam.transform.rotation;
            // Walking backwards lets destroyed entries be removed without skipping the next
            // element.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                var t = _billboards[i];
                if (t == null) { _billboards.RemoveAt(i); continue; }
                // Copying the camera's world rotation puts every billboard in the view plane;
                // inactive objects are left as they are.
                if (t.gameObject.activeInHierarchy) t.rotation = r;
            }
        }

        // ==================================================================
        // MESH GENERATORS
        // ==================================================================

        /// UV sphere of diameter 1 (or inside-out dome with inward normals) with analytic UVs.
        static Mesh BuildSphere(int lon, int lat, bool inside = false)
        {
            // One extra column repeats the seam so u runs fully from 0 to 1; at 96 by 64 that
            // gives 97 × 65 = 6305 vertices and 36864 indices.
            var v = new Vector3[(lat + 1) * (lon + 1)];
            var n = new Vector3[v.Length];
            var uv = new Vector2[v.Length];
            for (int j = 0; j <= lat; j++)
            {
                float fj = (float)j / lat;
                float theta = fj * Mathf.PI;
                for (int i = 0; i <= lon; i++)
                {
                    float fi = (float)i / lon;
                    float phi = fi * Mathf.PI * 2f;
                    var p = new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi));
                    int k = j * (lon + 1) + i;
                    v[k] = p * 0.5f;
                    n[k] = inside ? -p : p;
                    uv[k] = new Vector2(fi, 1f - fj);
                }
            }
            var t = new List<int>(lat * lon * 6);
            for (int j = 0; j < lat; j++)
                for (int i = 0; i < lon; i++)
                {
                    int a = j * (lon + 1) + i, b = a + lon + 1;
                    // The inside variant reverses triangle winding, and its normals were flipped
                    // above, so the dome is visible from within.
                    if (inside) { t.Add(a); t.Add(b); t.Add(a + 1); t.Add(b); t.Add(b + 1); t.Add(a + 1); }
                    else { t.Add(a); t.Add(a + 1); t.Add(b); t.Add(b); t.Add(a + 1); t.Add(b + 1); }
                }
            var m = new Mesh { name = inside ? "IsoDome" : "IsoSphere", vertices = v, normals = n, uv = uv };
            m.SetTriangles(t, 0); m.RecalculateTangents(); m.RecalculateBounds();
            return m;
        }

        /// Inside-out dome whose vertex colours encode the theme gradient
        /// (top pole = backgroundTop, bottom pole = backgroundBottom), passing through
        /// a slightly brightened midpoint colour.
        static Mesh GradientDome(Color top, Color bottom)
        {
            var m = BuildSphere(96, 64, inside: true);
            var v = m.vertices;
            var cols = new Color[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                // Height mapped to 0..1, then a quintic smoothstep taper towards the poles.
                float h = Mathf.Clamp01(v[i].y * 0.85f + 0.5f);
                h = h * h * h * (h * (h * 6f - 15f) + 10f);
                const float lift = 0.55f;
                // The midpoint colour sits 55% of the way from bottom to top, brightened by 8%;
                // the equator shows exactly this colour.
                Color e = Color.Lerp(bottom, top, lift) * 1.08f;
                cols[i] = h < 0.5f ? Color.Lerp(bottom, e, h * 2f) : Color.Lerp(e, top, (h - 0.5f) * 2f);
                // Alpha is forced to 1 because the 1.08 multiplier above also scales alpha.
                cols[i].a = 1f;
            }
            m.colors = cols;
            m.name = "IsoGradientDome";
            return m;
        }

        static Mesh BuildQuad()
        {
            var m = new Mesh { name = "IsoQuad" };
            m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            // Clockwise winding gives normals along -Z, so when FaceCamera copies the camera's
            // rotation the front face points back at the camera.
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

    }
}
