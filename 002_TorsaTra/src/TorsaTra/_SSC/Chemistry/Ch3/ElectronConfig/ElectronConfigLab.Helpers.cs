/*
 * Holds the shared building blocks for the lab: a keyed asset cache, URP-first materials,
 * procedural meshes and find-or-create scene objects. Own marks every synthesized asset DontSave
 * and records it in `_owned`. Persist and PersistSprite memoize assets in `_assets` by key and
 * rebuild an entry whose object was destroyed. Make reuses an existing child with the same name,
 * counting repeats per parent in `_occ`, and sets `_fresh`. MeshObj, Ball, Glow, Label and Ring
 * read `_fresh` right after Make, so they configure only newly created objects and leave reused
 * ones as they are. Per-object colour goes through one shared MaterialPropertyBlock, so the cached
 * materials stay shared.
 */
using Utilities.TextRenderSystem;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElectronConfig
{
    public partial class ElectronConfigLab : MonoBehaviour
    {
        // everything synthesized here stays out of the scene file and is tracked for cleanup
        private T Own<T>(T obj) where T : UnityEngine.Object
        {
            // Null passes straight through without being tracked.
            if (obj == null)
                return obj;

            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        private static Color Hex(string h, float a = 1f)
        {
            // The `#` is added here so callers pass bare hex such as "4DABF7"; the parsed alpha is
            // then replaced by `a`.
            ColorUtility.TryParseHtmlString("#" + h, out Color c);
            c.a = a;
            return c;
        }

        private static Color Fade(Color c, float a)
        {
            c.a *= a;
            return c;
        }

        private static string Key(Color c)
        {
            // Used as a cache-key suffix, so each 8-bit RGBA colour gets its own material and
            // colours that round to the same hex share one.
            return ColorUtility.ToHtmlStringRGBA(c);
        }

        // run text through the multi-language text processor
        private static string P(string s)
        {
            return MultiLangText.Process(s);
        }

        // memoize a synthesized asset by key, so repeated builds reuse the same instance
        private T Persist<T>(string key, Func<T> make) where T : UnityEngine.Object
        {
            UnityEngine.Object got;
            // The `(bool)` check catches a destroyed Unity object, and `is T` fails for a
            // different type under the same key; either way the entry is rebuilt and overwritten.
            if (_assets.TryGetValue(key, out got) && got is T cached && (bool)cached)
                return cached;

            T obj = Own(make());
            _assets[key] = obj;
            return obj;
        }

        // a persisted sprite with an even border on all sides
        private Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border)
        {
            UnityEngine.Object got;
            if (_assets.TryGetValue(key, out got) && got is Sprite cached && (bool)cached)
                return cached;

            // Both the texture and the sprite go through Own, so both are tracked for cleanup.
            Texture2D t = makeTex();
            // Centre pivot, 100 pixels per unit, and a FullRect mesh with the same border on all
            // four sides for nine-slice drawing.
            var s = Sprite.Create(t, new Rect(0, 0, t.width, t.height),
                new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
                new Vector4(border, border, border, border));
            s.name = key;

            Own(t);
            _assets[key] = Own(s);
            return s;
        }

        // ---------- procedural meshes (built once and reused)

        private Mesh SphereMesh { get { return Persist("mesh_sphere", () => BuildSphere(64, 40)); } }
        /// <summary>
        /// These keys ignore the build arguments, so changing the segment counts or corner radius
        /// has no effect while an asset with that key is still cached.
        /// </summary>
        private Mesh DomeMesh { get { return Persist("mesh_dome", () => BuildSphere(48, 24, true)); } }
        private Mesh QuadMesh { get { return Persist("mesh_quad", BuildQuad); } }
        private Mesh ConeMesh { get { return Persist("mesh_cone", BuildCone); } }
        private Mesh BoxMesh { get { return Persist("mesh_glassbox", () => RoundBox(1f, 1f, 1f, 0.12f)); } }
        private Texture2D GlowTex { get { return Persist("tex_glow", () => BuildGlowTexture(96)); } }
        private Material LineMat
        {
            get
            {
                return Persist("mat_line", () => new Material(LabShaders.Find("Sprites/Default")) { name = "ConfigLine" });
            }
        }

        // ---------- materials (URP first; built-in fallback)

        private static Material LitBase()
        {
            // Falls back to the built-in Standard shader when the URP Lit shader is not found.
            var sh = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!sh)
                sh = LabShaders.Find("Standard");
            return new Material(sh);
        }

        private static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            // Each of the two colour properties is set only if the shader has it, so one call
            // covers URP and built-in shaders.
            if (mat.HasProperty(ColorId))
                mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId))
                mat.SetColor(LegacyColorId, c);
        }

        private static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty(EmissionId))
                return;
            // The keyword must be on for the emission colour to render; GI flags None keeps
            // emission out of baked lighting.
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }

        // switch a URP material to transparent blending (alpha or additive)
        private static void MakeTransparent(Material mat, bool additive)
        {
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f); // Transparent
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f); // Add : Alpha
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", 5f); // SrcAlpha
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", additive ? 1f : 10f); // One : OneMinusSrcAlpha
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", 1f); // One
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", 10f); // OneMinusSrcAlpha
            // Depth writes are off so transparent surfaces do not hide what lies behind them.
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            // 3000 is Unity's Transparent render queue, so these draw after opaque geometry.
            mat.renderQueue = 3000;
        }

        /// <summary>
        /// The cache key is only "mat_" plus `key`, so a later call with the same key but a
        /// different colour or smoothness gets the first material unchanged.
        /// </summary>
        private Material Lit(string key, Color c, float smooth, float metal, Color emission)
        {
            return

                Persist("mat_" + key, () =>
            {
                Material m = LitBase();
                m.name = key;
                SetColor(m, c);

                // Smoothness is set under both the URP and the Standard property name.
                if (m.HasProperty("_Smoothness"))
                    m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Glossiness"))
                    m.SetFloat("_Glossiness", smooth);
                if (m.HasProperty("_Metallic"))
                    m.SetFloat("_Metallic", metal);

                SetEmission(m, emission);
                return m;

            }
                );
        }

        private Material Glass(string key, Color c, float smooth, Color emission)
        {
            return

                Persist("mat_" + key, () =>
            {
                Material m = LitBase();
                m.name = key;
                // Alpha blending, not additive, with back faces culled further down.
                MakeTransparent(m, false);
                SetColor(m, c);

                if (m.HasProperty("_Smoothness"))
                    m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic"))
                    m.SetFloat("_Metallic", 0f);
                if (m.HasProperty("_Cull"))
                    m.SetFloat("_Cull", (float)CullMode.Back);

                SetEmission(m, emission);
                return m;

            }
                );
        }

        private Material Unlit(string key, Color c, bool additive, Texture tex, bool transparent = true)
        {
            return

                Persist("mat_" + key, () =>
            {
                Material m = new Material(LabShaders.Find("Universal Render Pipeline/Unlit"));
                m.name = key;

                if (transparent)
                    MakeTransparent(m, additive);

                // The texture is bound under both the URP and the built-in property name; a null
                // texture leaves both unset.
                if ((bool)tex)
                {
                    if (m.HasProperty("_BaseMap"))
                        m.SetTexture("_BaseMap", tex);
                    if (m.HasProperty("_MainTex"))
                        m.SetTexture("_MainTex", tex);
                }

                SetColor(m, c);
                return m;

            }
                );
        }

        // soft additive halo — a distinct cache key per colour, so glows can run at different alphas
        private Material Halo(Color c)
        {
            // The cache key carries the colour, so two glows with different alphas get different
            // materials.
            return Unlit("halo_" + Key(c), c, true, GlowTex, true);
        }

        // thin ring torus material, untextured
        private Material RingMat(Color c)
        {
            // RingMat uses alpha blending; RingGlowMat below is the additive variant for the soft
            // halo.
            return Unlit("ring_" + Key(c), c, false, null, true);
        }

        private Material RingGlowMat(Color c)
        {
            return Unlit("ringglow_" + Key(c), c, true, null, true);
        }

        // ---------- per-object tint through a property block

        private void Tint(Renderer r, Color c, Color emission)
        {
            // Reading the renderer's block first keeps values already on it; the shared material
            // itself is never changed.
            if (!r)
                return;
            if (_mpb == null)
                _mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// Unlike Tint, this leaves emission alone.
        /// </summary>
        private void TintColor(Renderer r, Color c)
        {
            if (!r)
                return;
            if (_mpb == null)
                _mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            r.SetPropertyBlock(_mpb);
        }

        private GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // The key is the parent's instance id plus the name, so the counter is per parent. For
            // example, the third request for "Dot" under one parent has skip = 2 and returns the
            // third matching child.
            string key = parent.GetInstanceID() + "/" + objName;
            _occ.TryGetValue(key, out int skip);
            _occ[key] = skip + 1;

            if (keep)
            {
                int k = 0;
                foreach (Transform c in parent)
                {
                    // Session-only children marked DontSave are never reused, so keep:false
                    // objects are created fresh each time.
                    if (c.name != objName || (c.gameObject.hideFlags & HideFlags.DontSave) != 0)
                        continue;
                    if (k++ != skip)
                        continue;

                    _fresh = false;
                    return c.gameObject;
                }
            }

            GameObject go = ui
                ? new GameObject(objName, typeof(RectTransform))
                : new GameObject(objName);

            // Layer 5 is Unity's built-in UI layer; world objects go on `_layer`.
            go.layer = ui ? 5 : _layer;

            // keep:false → session-only: never written to the scene
            if (!keep)
                go.hideFlags = HideFlags.DontSave;

            go.transform.SetParent(parent, false);
            // Only kept objects are marked as a scene change, since DontSave ones are never
            // written to the scene.
            if (keep)
                _sceneChanged = true;
            _fresh = true;
            return go;
        }

        // fetch a component, adding it only when missing
        private static T Get<T>(GameObject go) where T : Component
        {
            var c = go.GetComponent<T>();
            return c ? c : go.AddComponent<T>();
        }

        // A node with no renderer of its own — grouping only
        private GameObject Node(string objName, Transform parent, bool keep = true)
        {
            return Make(objName, parent, false, keep);
        }

        private MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat, Vector3 scale, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            // `_fresh` must be copied right after Make, because the next Make call overwrites it.
            bool fresh = _fresh;
            MeshFilter f = Get<MeshFilter>(go);
            MeshRenderer r = Get<MeshRenderer>(go);
            // A reused object keeps its mesh, material and scale, so new argument values only
            // reach newly created objects.
            if (!fresh)
                return r;

            go.transform.localScale = scale;
            f.sharedMesh = mesh;
            r.sharedMaterial = mat;
            r.shadowCastingMode = ShadowCastingMode.Off;
            r.receiveShadows = false;
            return r;
        }

        // A sphere: the same pattern, with a factory so the material is only
        // built when this object is actually created.
        private MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat, bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            MeshFilter f = Get<MeshFilter>(go);
            MeshRenderer r = Get<MeshRenderer>(go);
            if (!fresh)
                return r;

            go.transform.localScale = Vector3.one * (radius * 2f); // source sphere = unit diameter
            f.sharedMesh = SphereMesh;
            // The material factory runs only for a new object, so reused spheres never build a
            // material.
            r.sharedMaterial = mat();
            r.shadowCastingMode = ShadowCastingMode.Off;
            r.receiveShadows = false;
            return r;
        }

        // soft billboard glow
        private Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            GameObject keyGo = Node(objName, parent, keep);
            bool fresh = _fresh;
            MeshFilter f = Get<MeshFilter>(keyGo);
            MeshRenderer r = Get<MeshRenderer>(keyGo);
            if (fresh)
            {
                keyGo.transform.localScale = Vector3.one * size;
                f.sharedMesh = QuadMesh;
                // Halo alpha is clamped to c.a × 0.85 × glowStrength. The electron glow (alpha
                // 0.75) at strength 1 gets about 0.64, and that exact colour keys its own halo
                // material.
                r.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                r.shadowCastingMode = ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
            // Registered as a billboard whether new or reused.
            _billboards.Add(keyGo.transform);
            return keyGo.transform;
        }

        private Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            Transform root = Node(objName, parent, keep).transform;
            // The body material is cached under the single key "electron" with a fixed blue; each
            // electron's real colour comes from ColorBall through the property block.
            var body = Ball(root, "Body", radius, () => Lit("electron", Hex("4DABF7"), 0.92f, 0.05f,
                Hex("1c7ed6") * 0.9f), keep);
            // The glow quad is 6.5 × the radius, e.g. 0.65 for a radius of 0.1.
            var gTr = Glow(root, Hex("FFFFFF", 0.75f), radius * 6.5f, "Glow", keep);

            var b = new Ball3
            {
                root = root,
                body = body,
                glow = gTr,
                glowR = gTr.GetComponent<MeshRenderer>(),
                size = radius
            };

            ColorBall(b, c, 1f);
            return b;
        }

        private void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null)
                return;

            // Body colour is lerped from black toward c by 0.25 + 0.75 × bright, so bright 0 gives
            // a quarter of c and bright 0.5 gives 0.625 of it; emission scales with bright and
            // glowStrength.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)),
                c * (0.55f * bright * glowStrength));

            // Glow alpha is 0.55 × bright × glowStrength clamped to 0..1, e.g. 0.55 at full
            // brightness and strength 1.
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }

        // floating billboard label — Bangla through TMP when a font is on hand
        private TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true)
        {
            GameObject go = Node(objName, parent, keep);
            bool fresh = _fresh;
            TextMeshPro t = Get<TextMeshPro>(go);
            if (fresh)
            {
                if (banglaFont)
                    t.font = banglaFont;
                t.fontSize = size;
                t.alignment = TextAlignmentOptions.Center;
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.overflowMode = TextOverflowModes.Overflow;
                t.color = c;
                // The text box is 6 × size wide and 1.2 × size tall, e.g. 12 × 2.4 for size 2;
                // overflow is allowed, so longer text still shows.
                t.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                t.text = P(text);

                var tr = t.GetComponent<MeshRenderer>();
                if (tr)
                    tr.shadowCastingMode = ShadowCastingMode.Off;
            }
            _billboards.Add(go.transform);
            return t;
        }

        private static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (!t)
                return;
            t.text = P(text);
            t.color = c;
        }

        // a shell track: torus + a wide soft glow torus behind it
        private GameObject Ring(
            Transform parent,
            string objName,
            float r,
            float thick,
            Color c,
            bool keep = true
        )
        {
            GameObject root = Node(objName, parent, keep);
            bool fresh = _fresh;
            MeshFilter rf = Get<MeshFilter>(root);
            MeshRenderer rr = Get<MeshRenderer>(root);
            GameObject glowGo = Node("Ring Glow", root.transform, keep);
            MeshFilter gf = Get<MeshFilter>(glowGo);
            MeshRenderer gr = Get<MeshRenderer>(glowGo);
            // Both the ring and its "Ring Glow" child are requested on both paths, so the
            // occurrence counter advances the same way whether the ring is new or reused.
            if (!fresh)
                return root;

            // the cache key carries the geometry
            string tag = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);

            rf.sharedMesh = Persist("mesh_tube_" + tag, () => TubeMesh(r, r, thick, 360, 12));
            rr.sharedMaterial = RingMat(c);
            rr.shadowCastingMode = ShadowCastingMode.Off;
            rr.receiveShadows = false;

            // The glow tube is 4.5 × thicker than the ring and drawn additively at 0.16 ×
            // glowStrength alpha.
            gf.sharedMesh = Persist("mesh_tubeglow_" + tag, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            gr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            gr.shadowCastingMode = ShadowCastingMode.Off;
            gr.receiveShadows = false;

            return root;
        }
    }
}
