/*
 * Builds and configures the lab's shared meshes and materials, then creates or reuses the scene
 * objects that use them. Every object helper goes through Make, which returns an existing child
 * matching the requested name and call count, or creates a new one and sets _fresh. Each helper
 * reads _fresh right after its Node call and configures mesh, material and shadows only for new
 * objects, so edits to reused objects stay in place. Lines, trails, lights, glows and labels are
 * also recorded in _widths, _lights and _billboards on every call. The Update-side methods at the
 * end use those lists to rescale widths and lights, turn billboards to the camera and animate star
 * colours.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch8.Energy
{
    // Hand-built isometric, 3D lab, lit and shaded in 3D.
    public partial class ChemEnergyLab : MonoBehaviour
    {
        // ---------- shared geometry ----------
        private Mesh CylMesh { get { return Persist<Mesh>("mesh_cyl", () => Lathe("IsoCylinder",
            new[] { new Vector2(0f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 0.5f) }, 48)); } }
        /// <summary>
        /// The profile traces the pan's cross-section. It runs out along the base, up to the rim at
        /// radius 0.5 and height 0.2, then back inward along the inner surface to the axis at
        /// height 0.035, which gives the pan a wall thickness.
        /// </summary>
        private Mesh PanMesh
        {
            get
            {
                return Persist<Mesh>("mesh_pan", () => Lathe("IsoPan", new[]
                {
                    new Vector2(0f, 0f), new Vector2(0.30f, 0.015f), new Vector2(0.44f, 0.09f),
                    new Vector2(0.50f, 0.20f), new Vector2(0.47f, 0.205f), new Vector2(0.41f, 0.11f),
                    new Vector2(0.28f, 0.05f), new Vector2(0f, 0.035f)
                }, 64));
            }
        }

        // Revolve a radius/height profile around Y: a cylinder, a pan.
        static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            // Each profile segment becomes its own band with its own vertices, so normals are flat
            // per band and edges between bands stay hard.
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tris = new List<int>();
            for (int k = 0; k < prof.Length - 1; k++)
            {
                Vector2 a = prof[k], b = prof[k + 1];
                Vector2 d = (b - a).normalized;
                // Rotating the segment direction a quarter turn gives the normal. For the
                // cylinder, the base segment (0,-0.5)->(0.5,-0.5) gives (0,-1), pointing down. The
                // side gives (1,0), pointing out. The top, which runs back toward the axis, gives
                // (0,1), pointing up.
                Vector2 nv = new Vector2(d.y, -d.x).normalized;  // outward on a rising profile
                int baseI = verts.Count;
                // Looping to seg inclusive repeats the first angle at 2π, so the seam has its own
                // vertex pair and every band has (seg+1)*2 vertices. For example, 48 segments give
                // 98 vertices per band.
                for (int i = 0; i <= seg; i++)
                {
                    float t = (float)i / seg * Mathf.PI * 2f;
                    float c = Mathf.Cos(t), s = Mathf.Sin(t);
                    verts.Add(new Vector3(a.x * c, a.y, a.x * s));
                    verts.Add(new Vector3(b.x * c, b.y, b.x * s));
                    Vector3 no = new Vector3(nv.x * c, nv.y, nv.x * s);
                    norms.Add(no); norms.Add(no);
                }
                for (int i = 0; i < seg; i++)
                {
                    // Vertices alternate a,b per angle, so v and v+1 are one column and w = v+2 is
                    // the next. Each quad between them is split into two triangles.
                    int v = baseI + i * 2, w = v + 2;
                    tris.Add(v); tris.Add(v + 1); tris.Add(w + 1);
                    tris.Add(v); tris.Add(w + 1); tris.Add(w);
                }
            }
            var m = new Mesh { name = meshName };
            m.SetVertices(verts);
            m.SetNormals(norms);
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }
        private Texture2D GlowTex { get { return Persist<Texture2D>("tex_glow", () => BuildGlowTexture(96)); } }
        /// <summary>
        /// One Sprites/Default material, used by every LineRenderer and TrailRenderer made below.
        /// </summary>
        private Material LineMat { get { return Persist<Material>("mat_line", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoLine" }); } }

        // ---------- materials ----------
        static Material LitBase()
        {
            // Falls back to Standard when the URP Lit shader is not found. The property checks in
            // the callers let the same settings code work on either shader.
            Shader s = LabShaders.Find("Universal Render Pipeline/Lit");
            if (s == null) s = LabShaders.Find("Standard");
            return new Material(s);
        }
        static void SetColor(Material mat, Color c)
        {
            if (mat == null) return;
            // Each of the two colour IDs is checked and written separately. A material with
            // neither ID is left unchanged.
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }
        static void SetEmission(Material mat, Color c)
        {
            if (mat == null || !mat.HasProperty(EmissionId)) return;
            mat.EnableKeyword("_EMISSION");
            // Clearing the GI flags keeps the emissive colour out of global illumination, so it
            // only brightens the surface itself.
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }
        static void MakeTransparent(Material mat, bool additive)
        {
            // URP Lit is SURFACE-driven. Flip it to Transparent - and, via the BLEND
            // property, to Additive when the effect should glow (halos, energy fields).
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            // On the URP Lit shader, _Blend 0 selects alpha blending and 2 selects additive
            // blending.
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            // Additive uses One as the destination factor, so overlapping glows add up and
            // brighten. Normal blending uses OneMinusSrcAlpha.
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", additive ? (float)BlendMode.One : (float)BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)BlendMode.OneMinusSrcAlpha);
            // ZWrite off stops transparent surfaces from hiding others that are drawn after them
            // in the transparent queue.
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            // The Transparent render queue draws these after opaque geometry, which blending
            // needs.
            mat.renderQueue = (int)RenderQueue.Transparent;
        }

        /// <summary>
        /// Builds a lit opaque material under "mat_"+key. Whatever Persist returns then goes
        /// through Polish, so the smoothness, metallic and emission passed here are written again
        /// when they differ.
        /// </summary>
        Material Lit(string key, Color c, float smooth, float metal, Color emission)
        {
            return Polish(Persist<Material>("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
                SetEmission(m, emission);
                return m;
            }), smooth, metal, emission);
        }
        // Re-apply the shiny finish to a cached material even if it was built by an
        // older pass - cheap property writes, no material churn across domain reloads
        static Material Polish(Material m, float smooth, float metal, Color emission)
        {
            if (m == null) return m;
            // Polish only compares _Smoothness, not the _Glossiness property that Lit also writes,
            // so the Standard fallback's gloss is not updated here.
            if (m.HasProperty("_Smoothness") && !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth)) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic") && !Mathf.Approximately(m.GetFloat("_Metallic"), metal)) m.SetFloat("_Metallic", metal);
            if (m.HasProperty(EmissionId) && m.GetColor(EmissionId) != emission) SetEmission(m, emission);
            return m;
        }
        /// <summary>
        /// Builds an alpha-blended, non-metal lit material with back faces culled. Unlike Lit,
        /// nothing applies the arguments again after the builder lambda.
        /// </summary>
        Material Glass(string key, Color c, float smooth, Color emission)
        {
            return Persist<Material>("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                MakeTransparent(m, false);
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", (float)CullMode.Back);
                SetEmission(m, emission);
                return m;
            });
        }
        /// <summary>
        /// Builds an unlit material that is transparent by default. A texture, when given, goes
        /// into both _BaseMap and _MainTex, whichever the shader has.
        /// </summary>
        Material Unlit(string key, Color c, bool additive, Texture tex, bool transparent = true)
        {
            return Persist<Material>("mat_" + key, () =>
            {
                var m = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = key };
                if (transparent) MakeTransparent(m, additive);
                if (tex != null) { if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex); if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex); }
                SetColor(m, c);
                return m;
            });
        }
        /// <summary>
        /// Each colour gets its own key through Key(c), so halos of different colours or alphas get
        /// separate materials. Halos are additive and use GlowTex.
        /// </summary>
        Material Halo(Color c) { return Unlit("halo_" + Key(c), c, true, GlowTex, true); }
        Material RingMat(Color c) { return Unlit("ring_" + Key(c), c, false, null, true); }
        Material RingGlowMat(Color c) { return Unlit("ringglow_" + Key(c), c, true, null, true); }

        // ---------- per-instance ----------
        void Tint(Renderer r, Color c, Color emission)
        {
            if (r == null) return;
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            // The renderer's current block is read first, so overrides already set on it survive.
            // The single _mpb is reused for every renderer to avoid allocations.
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }
        /// <summary>
        /// Like Tint but leaves the emission override as it is.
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

        GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // The key joins the parent's instance ID and the name. _occ counts how many times this
            // name was asked for under this parent, and occ is the zero-based index of this
            // request.
            string key = parent.GetInstanceID() + "/" + objName;
            int occ;
            _occ.TryGetValue(key, out occ);
            _occ[key] = occ + 1;
            if (keep)
            {
                int seen = 0;
                // Returns the occ-th child with a matching name. For example, the third request
                // for "Body" under one parent returns the third such child. Children flagged
                // DontSave are skipped, so temporary objects are never reused.
                foreach (Transform t in parent)
                {
                    if (t.name != objName || (t.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    if (seen++ != occ) continue;
                    _fresh = false;
                    return t.gameObject;
                }
            }
            // Layer 5 is Unity's built-in UI layer. Other objects go on _layer.
            var go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            go.layer = ui ? 5 : _layer;
            // Non-kept objects are flagged DontSave, so they are not saved and the scan above
            // skips them. Only creating a kept object sets _sceneChanged.
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            if (keep) _sceneChanged = true;
            _fresh = true;
            return go;
        }
        /// <summary>
        /// Returns the existing component or adds one, so repeated builds do not stack duplicate
        /// components.
        /// </summary>
        static T Get<T>(GameObject go) where T : Component
        {
            var c = go.GetComponent<T>();
            return c != null ? c : go.AddComponent<T>();
        }

        GameObject Node(string objName, Transform parent, bool keep = true)
        {
            return Make(objName, parent, false, keep);
        }

        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat, Vector3 scale, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            // _fresh is copied right away, because any later Make call would overwrite it.
            bool fresh = _fresh;
            var f = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // On a reused object the scale, mesh and material passed in are ignored.
            if (!fresh) return mr;
            go.transform.localScale = scale;
            f.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }
        /// <summary>
        /// The material comes as a delegate, so it is only looked up or built when the object is
        /// new. The scale is the diameter: radius 0.1 gives 0.2.
        /// </summary>
        MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var f = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            go.transform.localScale = Vector3.one * (radius * 2f);
            f.sharedMesh = SphereMesh;
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        // soft glow quad that always faces the camera (added to the billboard list)
        Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var f = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (fresh)
            {
                go.transform.localScale = Vector3.one * size;
                f.sharedMesh = QuadMesh;
                // The halo alpha is a*0.85*glowStrength, clamped to 0..1. For example, a = 0.75
                // with glowStrength 1 gives 0.6375.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            // Registered on every call, fresh or reused, so FaceCamera turns reused glows too.
            _billboards.Add(go.transform);
            return go.transform;
        }

        // a fully shaded electron ball (electrons must read as balls, not flat squares)
        class Ball3
        {
            /// <summary>
            /// Keeps the parts ColorBall needs: the body renderer to tint and the glow renderer to
            /// fade. size holds the radius.
            /// </summary>
            public Transform root, glow;
            public MeshRenderer body, glowR;
            public float size;
        }
        Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            var root = Node(objName, parent, keep).transform;
            // Every electron body shares the "electron" material. Its colour is set per renderer
            // through ColorBall, not on the material.
            var body = Ball(root, "Body", radius, () => Lit("electron", Hex("4dabf7", 1f), 0.70f, 0.02f, Hex("1c7ed6", 1f) * 0.9f), keep);
            // The glow quad is 6.5 times the radius across, so it spreads well beyond the ball.
            var glow = Glow(root, Hex("ffffff", 0.75f), radius * 6.5f, "Glow", keep);
            var b = new Ball3 { root = root, body = body, glow = glow, glowR = glow.GetComponent<MeshRenderer>(), size = radius };
            ColorBall(b, c, 1f);
            return b;
        }
        void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            // The body colour runs from 25% of c at bright 0 to full c at bright 1. With bright
            // 0.5 and glowStrength 1, the colour is 62.5% of c and the emission is 0.275*c.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)), c * (0.55f * bright * glowStrength));
            // The glow alpha is 0.55*bright*glowStrength, clamped. It overrides the halo
            // material's own alpha only on this renderer.
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }

        TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var t = Get<TextMeshPro>(go);
            // Font, size and text are set only on new labels. To change text on a reused label,
            // callers go through SetLabel.
            if (fresh)
            {
                if (banglaFont != null) t.font = banglaFont;
                t.fontSize = size;
                t.alignment = TextAlignmentOptions.Center;
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.overflowMode = TextOverflowModes.Overflow;
                t.color = c;
                // The rect is six font sizes wide and 1.2 tall. NoWrap with Overflow lets longer
                // text run past it.
                t.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                t.text = P(text);
                var mr = t.GetComponent<MeshRenderer>();
                if (mr) mr.shadowCastingMode = ShadowCastingMode.Off;
            }
            _billboards.Add(go.transform);
            return t;
        }
        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (t == null) return;
            t.text = P(text);
            t.color = c;
        }

        GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            var root = Node(objName, parent, keep);
            bool fresh = _fresh;
            var f = Get<MeshFilter>(root);
            var mr = Get<MeshRenderer>(root);
            // The glow child is fetched before the fresh check, so its occurrence count advances
            // on every call. fresh was saved before this Node call replaced _fresh.
            var glowGo = Node("Ring Glow", root.transform, keep);
            var fg = Get<MeshFilter>(glowGo);
            var gr = Get<MeshRenderer>(glowGo);
            if (!fresh) return root;
            // The mesh key rounds the radius to thousandths and the thickness to ten-thousandths.
            // For example, r 1.25 and thick 0.012 give "1250_120", so rings of the same size share
            // one mesh.
            string gkey = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            f.sharedMesh = Persist<Mesh>("mesh_tube_" + gkey, () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            // The glow tube is 4.5 times thicker. It is drawn additively at 0.16*glowStrength
            // alpha, clamped.
            fg.sharedMesh = Persist<Mesh>("mesh_tubeglow_" + gkey, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            gr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            gr.shadowCastingMode = ShadowCastingMode.Off;
            gr.receiveShadows = false;
            return root;
        }

        // ---------- line / trail ----------
        LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var l = Get<LineRenderer>(go);
            if (fresh)
            {
                // Points are in the line's local space, so the line moves and scales with its
                // parent. View alignment keeps the ribbon facing the camera.
                l.useWorldSpace = false;
                l.sharedMaterial = LineMat;
                l.startColor = l.endColor = c;
                l.numCapVertices = 4;
                l.numCornerVertices = 3;
                l.alignment = LineAlignment.View;
                l.shadowCastingMode = ShadowCastingMode.Off;
                l.receiveShadows = false;
                l.positionCount = 0;
            }
            // The base width is recorded instead of applied. UpdateWidths multiplies it by the
            // current scale.
            _widths.Add(new KeyValuePair<Component, float>(l, width));
            return l;
        }
        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // Trail is not built through Make, so freshness is judged by whether a TrailRenderer
            // was already present before Get adds one.
            bool fresh = go.GetComponent<TrailRenderer>() == null;
            var t = Get<TrailRenderer>(go);
            if (fresh)
            {
                t.sharedMaterial = LineMat;
                t.time = 0.45f;
                t.minVertexDistance = 0.01f;
                // Over the 0.45 s lifetime the trail narrows from full width to zero and fades
                // from alpha 0.7 to zero.
                t.widthCurve = new AnimationCurve(new Keyframe(0, 1f), new Keyframe(1, 0f));
                var g = new Gradient();
                g.SetKeys(new[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                          new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                t.colorGradient = g;
                t.numCapVertices = 4;
                t.alignment = LineAlignment.View;
                t.shadowCastingMode = ShadowCastingMode.Off;
                t.receiveShadows = false;
            }
            t.emitting = Application.isPlaying;   // trails only emit in play mode
            _widths.Add(new KeyValuePair<Component, float>(t, width));
            return t;
        }

        // ---------- backdrop ----------
        void BuildBackdrop(Transform parent)
        {
            var bg = Node("Backdrop", parent);
            bool fresh = _fresh;
            var bf = Get<MeshFilter>(bg);
            var br = Get<MeshRenderer>(bg);
            // Also runs when _upgrade is set, so existing backdrops get their scale and material
            // set again.
            if (fresh || _upgrade)
            {
                // A large gradient dome around the lab.
                bg.transform.localScale = Vector3.one * 260f;
                br.sharedMaterial = Persist<Material>("mat_backdrop_gradient", () =>
                {
                    // Queue 2990 sits just below Transparent (3000), so the dome draws after
                    // opaque and alpha-tested geometry but before transparent effects.
                    return new Material(LabShaders.Find("Sprites/Default")) { name = "IsoBackdropGradient", color = Color.white, renderQueue = 2990 };
                });
                br.shadowCastingMode = ShadowCastingMode.Off;
                br.receiveShadows = false;
            }
            Color top = backgroundTop, bot = backgroundBottom;
            // The mesh is assigned on every call under a key built from both colours, so new
            // background colours pick a different dome even on a reused object.
            bf.sharedMesh = Persist<Mesh>("mesh_dome_" + Key(top) + "_" + Key(bot), () => GradientDome(top, bot));
            bg.SetActive(showBackdrop);
            // soft points around the lab that slowly twinkle
            var st = Node("Stars", parent);
            bool fresh2 = _fresh;
            var sf = Get<MeshFilter>(st);
            var sr = Get<MeshRenderer>(st);
            if (fresh2)
            {
                sr.sharedMaterial = Persist<Material>("mat_stars", () =>
                {
                    return new Material(LabShaders.Find("Sprites/Default")) { name = "IsoStars", mainTexture = GlowTex };
                });
                sr.shadowCastingMode = ShadowCastingMode.Off;
                sr.receiveShadows = false;
            }
            // The star mesh is rebuilt on every backdrop build and assigned whether or not the
            // object is new.
            BuildStarMesh();
            sf.sharedMesh = _starMesh;
            st.SetActive(showStars);
        }

        // Stars live on a shell around the lab and twinkle with a per-star brightness.
        void BuildStarMesh()
        {
            const int count = 650;
            // The fixed seed gives the same star layout on every build. Adding or reordering
            // NextDouble calls would reshuffle every star.
            var rng = new System.Random(23);
            var v = new Vector3[count * 4];
            var uv = new Vector2[count * 4];
            var idx = new int[count * 6];
            _starCols = new Color32[count * 4];
            _starPhase = new float[count];
            _starSpeed = new float[count];
            _starBase = new float[count];
            for (int i = 0; i < count; i++)
            {
                float th = (float)rng.NextDouble() * Mathf.PI * 2f;
                // Taking acos of a uniform value in -1..1 spreads directions evenly over the
                // sphere instead of bunching them at the poles.
                float py = Mathf.Acos(2f * (float)rng.NextDouble() - 1f);
                float rad = 70f + (float)rng.NextDouble() * 50f;             // randomised distance, never coplanar
                Vector3 dir = new Vector3(Mathf.Sin(py) * Mathf.Cos(th), Mathf.Cos(py), Mathf.Sin(py) * Mathf.Sin(th));
                Vector3 c = dir * rad;
                Vector3 n = -c.normalized;
                // When the inward normal is nearly vertical, Vector3.right is used as the helper
                // axis, because a cross product with a near-parallel up vector would be close to
                // zero.
                Vector3 aUp = Mathf.Abs(n.y) < 0.9f ? Vector3.up : Vector3.right;
                Vector3 e1 = Vector3.Cross(n, aUp).normalized;
                Vector3 e2 = Vector3.Cross(n, e1);
                // s is half the quad's side. About 8% of stars get 0.55-0.9 and the rest
                // 0.18-0.40.
                float s = (rng.NextDouble() < 0.08) ? (0.55f + (float)rng.NextDouble() * 0.35f) : (0.18f + (float)rng.NextDouble() * 0.22f); // mostly pinpoints, few bloomers
                v[i * 4 + 0] = c - e1 * s - e2 * s;
                v[i * 4 + 1] = c - e1 * s + e2 * s;
                v[i * 4 + 2] = c + e1 * s + e2 * s;
                v[i * 4 + 3] = c + e1 * s - e2 * s;
                uv[i * 4 + 0] = new Vector2(0, 0); uv[i * 4 + 1] = new Vector2(0, 1);
                uv[i * 4 + 2] = new Vector2(1, 1); uv[i * 4 + 3] = new Vector2(1, 0);
                // Two triangles per quad: (0,1,2) and (0,2,3).
                idx[i * 6 + 0] = i * 4; idx[i * 6 + 1] = i * 4 + 1; idx[i * 6 + 2] = i * 4 + 2;
                idx[i * 6 + 3] = i * 4; idx[i * 6 + 4] = i * 4 + 2; idx[i * 6 + 5] = i * 4 + 3;
                _starPhase[i] = (float)rng.NextDouble() * Mathf.PI * 2f;
                // Twinkle speed is 0.6-3.2 and base brightness 0.35-1.0, one of each per star.
                _starSpeed[i] = 0.6f + (float)rng.NextDouble() * 2.6f;
                _starBase[i] = 0.35f + (float)rng.NextDouble() * 0.65f;
            }
            _starMesh = Own(new Mesh { name = "IsoStars" });
            _starMesh.vertices = v;
            _starMesh.uv = uv;
            _starMesh.triangles = idx;
            _starMesh.RecalculateBounds();
            // Calling TwinkleStars at time 0 fills the vertex colours as soon as the mesh exists.
            TwinkleStars(0f);
        }

        void TwinkleStars(float time)
        {
            if (_starMesh == null || _starCols == null) return;
            var cols = StarTints;
            for (int i = 0; i < _starPhase.Length; i++)
            {
                // tw goes from 0 to 1. Squaring it keeps stars dim for longer and gives short
                // bright peaks.
                float tw = 0.5f + 0.5f * Mathf.Sin(time * _starSpeed[i] + _starPhase[i]);
                // Brightness swings between 25% and 100% of the star's base. For example, base 0.8
                // gives 0.2 at tw 0 and 0.8 at tw 1, times starBrightness.
                float a = _starBase[i] * (0.25f + 0.75f * tw * tw) * starBrightness;
                // Stars cycle through the first three entries of StarTints by index.
                Color tint = cols[i % 3];
                var col = new Color32((byte)(tint.r * 255f), (byte)(tint.g * 255f), (byte)(tint.b * 255f), (byte)(Mathf.Clamp01(a) * 255f));
                // All four corners get the same colour, so each quad is tinted evenly.
                _starCols[i * 4] = _starCols[i * 4 + 1] = _starCols[i * 4 + 2] = _starCols[i * 4 + 3] = col;
            }
            _starMesh.colors32 = _starCols;
        }

        void AddLight(Transform parent, string objName, Vector3 pos, Color c, float strength)
        {
            var go = Node(objName, parent);
            bool fresh = _fresh;
            var l = Get<Light>(go);
            if (fresh)
            {
                go.transform.localPosition = pos;
                l.type = LightType.Point;
                l.color = c;
                l.shadows = LightShadows.None;
            }
            // local is the light's distance from its parent origin, recorded on every call for
            // UpdateLights.
            _lights.Add(new StageLight { light = l, local = go.transform.localPosition.magnitude, strength = strength });
        }

        // ---------- runtime (Update) ----------
        void UpdateWidths(float scale)
        {
            foreach (var w in _widths)
            {
                var tr = w.Key as TrailRenderer;
                // The plain != null test checks the cast. The bool test then skips renderers Unity
                // has destroyed.
                if (tr != null && tr) { tr.widthMultiplier = w.Value * scale; continue; }
                var l = w.Key as LineRenderer;
                if (l != null && l) l.widthMultiplier = w.Value * scale;
            }
        }
        void UpdateLights(float scale)
        {
            foreach (var sl in _lights)
            {
                if (!sl.light) continue;
                // The distance scales with the lab. It is floored at 0.01 so a light at the origin
                // still gets a small range.
                float d = Mathf.Max(0.01f, sl.local * scale);
                sl.light.range = d * 3f;
                // Range is three times the scaled distance, and intensity grows with its square.
                // For example, local 2 and scale 0.5 give d 1, range 3 and intensity
                // strength*lightIntensity.
                sl.light.intensity = sl.strength * lightIntensity * d * d;
            }
        }
        void FaceCamera()
        {
            var cam = Cam;
            if (cam == null) return;
            Quaternion rot = cam.transform.rotation;
            // The loop runs backward, so RemoveAt on destroyed entries does not skip the next
            // item.
            for (int i = _billboards.Count - 1; i >= 0; i--)
            {
                var tr = _billboards[i];
                if (tr == null) { _billboards.RemoveAt(i); continue; }
                if (!tr.gameObject.activeInHierarchy) continue;
                // Copying the camera rotation keeps each quad parallel to the view plane rather
                // than aiming it at the camera's position.
                tr.rotation = rot;
            }
        }
    }
}
