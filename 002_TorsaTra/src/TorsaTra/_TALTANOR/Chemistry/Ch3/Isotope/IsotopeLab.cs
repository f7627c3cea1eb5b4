/*
 * Builds and caches the procedural meshes, materials and textures for an isotope lab scene,
 * creates or reuses its scene objects, and lists the guided-tour steps for each lab part.
 * Generated assets go through Persist or PersistSprite, which look them up by string key in
 * _assets and, on a miss, build them, mark them DontSave through Own and record them in _owned.
 * Scene objects go through Make, which counts requests per parent and name in _occ so that a
 * rebuild reuses the matching same-named child instead of adding another. Make also sets _fresh,
 * and each builder reads it straight after its Node call to decide whether to do one-time setup,
 * because the next builder call overwrites it. Builders add billboard transforms to _billboards
 * and line or trail widths to _widths, and recolouring goes through one shared
 * MaterialPropertyBlock.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Utilities.TextRenderSystem;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

namespace TorsaTra._SSC.Chemistry.Ch3.Isotope {
    public partial class IsotopeLab : MonoBehaviour {
        /// <summary>
        /// Picks the step list from Part: 0, 1 and 2 each have their own list, and any other value
        /// falls to the default list. Each target is a lambda, so it finds pills and steppers that
        /// exist when the step is shown, not when the list is made. The third argument, where
        /// given, reads a flag such as _guessed or _balanced.
        /// </summary>
        private Ch3Guide.Step[] GuideSteps() {
            switch (Part) {
                case 0:
                    return new[] {
                        Ch3Guide.Ui("একটি মৌল বেছে নিন", () => T(GFlow(_elPills)), null),
                        Ch3Guide.Ui("+ / − চেপে নিউট্রন বা প্রোটন বদলান", () => T(GRow(_nStep), GRow(_pStep)), null),
                        Ch3Guide.Ui("এই মৌলের একটি প্রাকৃতিক আইসোটোপ দেখুন", () => T(GFlow(_natPills)), null),
                        Ch3Guide.Ui("এবার আইসোটোপগুলো পাশাপাশি তুলনা করুন", () => T(GB(_isoModes.Count > 1 ? _isoModes[1] : null)), null),
                        Ch3Guide.Ui("কোন আইসোটোপগুলো তুলনা করবেন বেছে নিন", () => T(GFlow(_cmpPills)), null),
                        Ch3Guide.Model("আঙুল দিয়ে মডেলটি ঘুরিয়ে দেখুন", null)
                    };
                case 1:
                    return new[] {
                        Ch3Guide.Ui("একটি পরমাণু বেছে নিন", () => T(GFlow(_balPills)), null),
                        Ch3Guide.Ui("কয়টা বাটখারা লাগবে, + / − চেপে অনুমান করুন", () => T(GRow(_gStep)), () => _guessed),
                        Ch3Guide.Ui("অনুমান জমা দিন", () => T(GB(_gSubmit)), () => _guessed),
                        Ch3Guide.Ui("বাটখারা দিয়ে পাল্লা সমান করুন", () => T(GParent(_wPills.Count > 0 ? _wPills[0] : null), GParent(_wPills.Count > 2 ? _wPills[2] : null)), () => _balanced)
                    };
                case 2:
                    return new[] {
                        Ch3Guide.Ui("একটি মৌল বেছে নিন", () => T(GFlow(_mixPills)), null),
                        Ch3Guide.Ui("স্লাইডার সরিয়ে আইসোটোপের শতকরা হার বদলান", () => T(Ch3Guide.Rt(_pctSlider)), null),
                        Ch3Guide.Ui("এই স্লাইডার সরিয়ে কপারের x খুঁজুন", () => T(Ch3Guide.Rt(_xSlider)), null),
                        Ch3Guide.Ui("বীজগণিতে সমাধানটি দেখুন", () => T(GB(_solBtn)), () => _solShown)
                    };
                default:
                    return new[] {
                        Ch3Guide.Ui("পরমাণুতে চাপুন, অণুতে যোগ হবে", () => T(_ctrlRoots[3] ? _ctrlRoots[3].transform.Find("Atom Grid") as RectTransform : null), null),
                        Ch3Guide.Ui("একটি চেনা অণু বানিয়ে দেখুন", () => T(GFlow(_prePills)), null),
                        Ch3Guide.Model("আঙুল দিয়ে অণুটি ঘুরিয়ে দেখুন", null)
                    };
            }
        }
        /// <summary>
        /// Packs any number of targets, nulls included, into one array so each step can name them
        /// in a single call.
        /// </summary>
        private static RectTransform[] T(params RectTransform[] r) { return r; }
        /// <summary>
        /// These helpers map a pill or stepper to the RectTransform to highlight. GB gives the
        /// button itself, GParent gives the button's container, GFlow gives the first pill's
        /// container, and GRow gives the container of the minus button. Any null or destroyed input
        /// gives null.
        /// </summary>
        private static RectTransform GB(Pill p) { return p == null || !p.button ? null : (RectTransform)p.button.transform; }
        private static RectTransform GParent(Pill p) { return p == null || !p.button ? null : p.button.transform.parent as RectTransform; }
        private static RectTransform GFlow(List<Pill> l) { return l == null || l.Count <= 0 ? null : GParent(l[0]); }
        private static RectTransform GRow(Stepper s) { return s == null ? null : GParent(s.minus); }

        // ---- asset management ---- //

        private T Own<T>(T obj) where T : UnityEngine.Object {
            // Null or destroyed objects come back unchanged and are not recorded. DontSave keeps
            // generated assets out of the saved scene.
            if (!obj) { return obj; }
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        /// <summary>
        /// The alpha argument replaces any alpha in the string, so Hex("ffffff", 0.75f) gives white
        /// at 0.75 alpha.
        /// </summary>
        private static Color Hex(string h, float a = 1f) {
            ColorUtility.TryParseHtmlString("#" + h, out Color c);
            c.a = a;
            return c;
        }

        /// <summary>
        /// Multiplies rather than sets the alpha, so an alpha of 0.8 faded by 0.5 becomes 0.4.
        /// </summary>
        private static Color Fade(Color c, float a) { c.a *= a; return c; }

        /// <summary>
        /// The RGBA hex, alpha included, is used in cache keys so that every distinct colour gets
        /// its own material.
        /// </summary>
        private static string Key(Color c) { return ColorUtility.ToHtmlStringRGBA(c); }

        // Multi-language text on world-space labels is processed here before it is assigned.
        private static string P(string s) { return MultiLangText.Process(s); }

        /// <summary>
        /// Returns the cached entry only if it is a live object of type T. Otherwise make is called
        /// once, and its result is owned and stored under the key, replacing a destroyed or wrongly
        /// typed entry.
        /// </summary>
        private T Persist<T>(string key, Func<T> make) where T : UnityEngine.Object {
            if (_assets.TryGetValue(key, out UnityEngine.Object o) && o is T t && t) { return t; }
            T made = Own(make());
            _assets[key] = made;
            return made;
        }

        /// <summary>
        /// Builds a sprite with a centred pivot, 100 pixels per unit, a full-rect mesh and the same
        /// 9-slice border on all four sides. Only the sprite is keyed, so if the sprite is missing,
        /// a new texture is made as well.
        /// </summary>
        private Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border) {
            if (_assets.TryGetValue(key, out UnityEngine.Object o) && o is Sprite sp && sp) { return sp; }
            Texture2D tex = makeTex();
            Sprite s = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            s.name = key;
            Own(tex);
            _assets[key] = Own(s);
            return s;
        }

        // ---- meshes and materials ---- //

        private Mesh SphereMesh => Persist("mesh_sphere", () => BuildSphere(64, 40, false));
        /// <summary>
        /// Each mesh property builds its mesh on first read and returns the cached copy afterwards.
        /// Its arguments are fixed, so the key alone identifies the shape.
        /// </summary>
        private Mesh DomeMesh => Persist("mesh_dome", () => BuildSphere(48, 24, true));
        private Mesh QuadMesh => Persist("mesh_quad", BuildQuad);
        private Mesh ConeMesh => Persist("mesh_cone", BuildCone);
        private Mesh BoxMesh => Persist("mesh_glassbox", () => RoundBox(1f, 1f, 1f, 0.12f));
        /// <summary>
        /// The profile points are (radius, height). This rectangle turns into a cylinder of
        /// diameter 1 running from y −0.5 to 0.5, and its segments along the axis close both ends
        /// with flat disks.
        /// </summary>
        private Mesh CylMesh => Persist("mesh_cyl", () => Lathe("IsoCylinder", new Vector2[] { new Vector2(0f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 0.5f) }, 48));
        /// <summary>
        /// The profile climbs the outer wall from the centre to a rim of radius 0.5 at height 0.2,
        /// then comes back inward along the inner wall to y 0.035. The result is a shallow dish
        /// with some thickness.
        /// </summary>
        private Mesh PanMesh => Persist("mesh_pan", () => Lathe("IsoPan", new Vector2[] { new Vector2(0f, 0f), new Vector2(0.3f, 0.015f), new Vector2(0.44f, 0.09f), new Vector2(0.5f, 0.2f), new Vector2(0.47f, 0.205f), new Vector2(0.41f, 0.11f), new Vector2(0.28f, 0.05f), new Vector2(0f, 0.035f) }, 64));
        /// <summary>
        /// Spins a 2D profile, where x is the radius and y is the height, around the Y axis. Each
        /// profile segment gets its own band of vertices, so the normals stay flat within a segment
        /// and the edges between segments are hard. The mesh has no UVs.
        /// </summary>
        private static Mesh Lathe(string meshName, Vector2[] prof, int seg) {
            List<Vector3> verts = new List<Vector3>();
            List<Vector3> norms = new List<Vector3>();
            List<int> tris = new List<int>();
            for (int i = 0; i < prof.Length - 1; i++) {
                Vector2 a = prof[i];
                Vector2 b = prof[i + 1];
                Vector2 d = b - a;
                // Uses the perpendicular (d.y, −d.x) as the normal. A cap segment going outward,
                // with d = (0.5, 0), gets (0, −1), which points down. A wall going up, with d =
                // (0, 1), gets (1, 0), which points out.
                Vector2 n2 = new Vector2(d.y, -d.x).normalized;
                int baseIdx = verts.Count;
                // j runs to seg inclusive, so the column at 2π repeats the column at 0 and the
                // seam is not shared.
                for (int j = 0; j <= seg; j++) {
                    float ang = (j / (float)seg) * Mathf.PI * 2f;
                    float c = Mathf.Cos(ang);
                    float s = Mathf.Sin(ang);
                    verts.Add(new Vector3(a.x * c, a.y, a.x * s));
                    verts.Add(new Vector3(b.x * c, b.y, b.x * s));
                    // The normal is rotated about Y by the same angle as the position.
                    Vector3 n = new Vector3(n2.x * c, n2.y, n2.x * s);
                    norms.Add(n);
                    norms.Add(n);
                }
                for (int j = 0; j < seg; j++) {
                    // Vertices come in pairs per column: a0 is profile point a at column j, a0+1
                    // is point b, and b0 is point a at column j+1. Each quad between two columns
                    // becomes two triangles.
                    int a0 = baseIdx + j * 2;
                    int b0 = a0 + 2;
                    tris.Add(a0); tris.Add(a0 + 1); tris.Add(b0 + 1);
                    tris.Add(a0); tris.Add(b0 + 1); tris.Add(b0);
                }
            }
            Mesh m = new Mesh { name = meshName };
            m.SetVertices(verts);
            m.SetNormals(norms);
            m.SetTriangles(tris, 0);
            // Normals are set explicitly, so only the bounds are recomputed.
            m.RecalculateBounds();
            return m;
        }

        private Texture2D GlowTex => Persist("tex_glow", () => BuildGlowTexture(96));
        /// <summary>
        /// One material serves every line and trail, and the colour comes from each renderer's
        /// colours.
        /// </summary>
        private Material LineMat => Persist("mat_line", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoLine" });

        /// <summary>
        /// Falls back to the built-in Standard shader when the URP Lit shader is not found.
        /// </summary>
        private static Material LitBase() {
            Shader sh = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!sh) {
                sh = LabShaders.Find("Standard");
            }
            return new Material(sh);
        }

        /// <summary>
        /// Writes whichever of the two colour properties the shader has, so the same call works for
        /// URP and legacy shaders.
        /// </summary>
        private static void SetColor(Material mat, Color c) {
            if (!mat) {
                return;
            }
            if (mat.HasProperty(ColorId)) {
                mat.SetColor(ColorId, c);
            }
            if (mat.HasProperty(LegacyColorId)) {
                mat.SetColor(LegacyColorId, c);
            }
        }

        /// <summary>
        /// Acts only when the shader has an emission property. With GI flags set to None, the
        /// emission does not feed global illumination.
        /// </summary>
        private static void SetEmission(Material mat, Color c) {
            if (!mat) {
                return;
            }
            if (mat.HasProperty(EmissionId)) {
                mat.EnableKeyword("_EMISSION");
                mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
                mat.SetColor(EmissionId, c);
            }
        }

        // Sets surface-type transparency, driving both the URP Lit and Unlit shaders.
        private static void MakeTransparent(Material mat, bool additive) {
            if (mat.HasProperty("_Surface")) {
                mat.SetFloat("_Surface", 1f);
            }
            if (mat.HasProperty("_Blend")) {
                // In URP's blend enum, 2 is additive and 0 is alpha.
                mat.SetFloat("_Blend", additive ? 2f : 0f);
            }
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) {
                mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            }
            if (mat.HasProperty("_DstBlend")) {
                // With an additive material the destination is kept at full strength, so colour
                // adds on top. Otherwise this is standard alpha blending.
                mat.SetFloat("_DstBlend", (float)(additive ? BlendMode.One : BlendMode.OneMinusSrcAlpha));
            }
            if (mat.HasProperty("_SrcBlendAlpha")) {
                mat.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
            }
            if (mat.HasProperty("_DstBlendAlpha")) {
                mat.SetFloat("_DstBlendAlpha", (float)BlendMode.OneMinusSrcAlpha);
            }
            // Depth writes are off so that transparent surfaces do not hide what lies behind them.
            if (mat.HasProperty("_ZWrite")) {
                mat.SetFloat("_ZWrite", 0f);
            }
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            // The Transparent queue draws after opaque geometry.
            mat.renderQueue = (int)RenderQueue.Transparent;
        }

        /// <summary>
        /// Cached under "mat_" plus the key, so colour, smoothness, metalness and emission apply
        /// only when the material is first made. A later call with the same key but other values
        /// gets the first material back.
        /// </summary>
        private Material Lit(string key, Color c, float smooth, float metal, Color emission) {
            return Persist("mat_" + key, () => {
                Material m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) {
                    m.SetFloat("_Smoothness", smooth);
                }
                // _Glossiness covers the Standard fallback shader.
                if (m.HasProperty("_Glossiness")) {
                    m.SetFloat("_Glossiness", smooth);
                }
                if (m.HasProperty("_Metallic")) {
                    m.SetFloat("_Metallic", metal);
                }
                SetEmission(m, emission);
                return m;
            });
        }

        /// <summary>
        /// Uses the same key-only caching as Lit. It adds alpha-blended transparency, zero
        /// metalness and back-face culling.
        /// </summary>
        private Material Glass(string key, Color c, float smooth, Color emission) {
            return Persist("mat_" + key, () => {
                Material m = LitBase();
                m.name = key;
                MakeTransparent(m, false);
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) {
                    m.SetFloat("_Smoothness", smooth);
                }
                if (m.HasProperty("_Metallic")) {
                    m.SetFloat("_Metallic", 0f);
                }
                if (m.HasProperty("_Cull")) {
                    m.SetFloat("_Cull", (float)CullMode.Back);
                }
                SetEmission(m, emission);
                return m;
            });
        }

        /// <summary>
        /// Transparent unless told otherwise. A texture is bound to both _BaseMap and _MainTex when
        /// the shader has them, and the material is cached by key like the others.
        /// </summary>
        private Material Unlit(string key, Color c, bool additive, Texture tex, bool transparent = true) {
            return Persist("mat_" + key, () => {
                Material m = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = key };
                if (transparent) {
                    MakeTransparent(m, additive);
                }
                if (tex) {
                    if (m.HasProperty("_BaseMap")) {
                        m.SetTexture("_BaseMap", tex);
                    }
                    if (m.HasProperty("_MainTex")) {
                        m.SetTexture("_MainTex", tex);
                    }
                }
                SetColor(m, c);
                return m;
            });
        }

        /// <summary>
        /// The colour's hex is part of each key, so every colour gets its own material. Halos are
        /// additive with the glow texture, rings are alpha-blended, and ring glows are additive
        /// with no texture.
        /// </summary>
        private Material Halo(Color c) { return Unlit("halo_" + Key(c), c, true, GlowTex); }
        private Material RingMat(Color c) { return Unlit("ring_" + Key(c), c, false, null); }
        private Material RingGlowMat(Color c) { return Unlit("ringglow_" + Key(c), c, true, null); }

        // Recolors a renderer by overriding its material properties in place (one shared material, so a
        // per-object property block beats allocating a cached material variant per colour).
        private void Tint(Renderer r, Color c, Color emission) {
            if (!r) {
                return;
            }
            // One block is reused for all renderers. Reading the renderer's block first keeps any
            // other overrides it already has.
            _mpb ??= new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            // Emission is overridden even when the material has emission turned off.
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// Like Tint, but leaves emission untouched.
        /// </summary>
        private void TintColor(Renderer r, Color c) {
            if (!r) {
                return;
            }
            _mpb ??= new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            r.SetPropertyBlock(_mpb);
        }

        // ---- builders ---- //

        private GameObject Make(string objName, Transform parent, bool ui, bool keep = true) {
            // The key joins the parent's instance ID with the name, and _occ counts calls per key.
            // Three calls for "Ball" under one parent therefore get idx 0, 1 and 2.
            string key = parent.GetInstanceID().ToString() + "/" + objName;
            _occ.TryGetValue(key, out int idx);
            _occ[key] = idx + 1;

            // A kept scene node is looked up by index among its same-named siblings, skipping those that
            // carry the hideFlags of unsaved objects, so the i-th child of a name is reused on a rebuild.
            if (keep) {
                int seen = 0;
                foreach (Transform child in parent) {
                    // Children with another name or with DontSave are skipped, so non-kept objects
                    // are never reused and are created again on each call.
                    if (child.name != objName || (child.gameObject.hideFlags & HideFlags.DontSave) != 0) {
                        continue;
                    }
                    // Returns the idx-th matching child. With idx 1, the first match is passed
                    // over and the second is returned.
                    if (seen++ == idx) {
                        _fresh = false;
                        return child.gameObject;
                    }
                }
            }

            // UI objects get a RectTransform and layer 5, Unity's UI layer. Others use _layer.
            GameObject go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            go.layer = ui ? 5 : _layer;
            // Non-kept objects are DontSave, so they stay out of the saved scene and out of the
            // reuse search.
            if (!keep) {
                go.hideFlags = HideFlags.DontSave;
            }
            go.transform.SetParent(parent, false);
            // Only a newly created kept object marks the scene as changed.
            if (keep) {
                _sceneChanged = true;
            }
            _fresh = true;
            return go;
        }

        /// <summary>
        /// Returns the existing component if there is one, and only adds one when it is missing.
        /// </summary>
        private static T Get<T>(GameObject go) where T : Component {
            T c = go.GetComponent<T>();
            return c ? c : go.AddComponent<T>();
        }

        private GameObject Node(string objName, Transform parent, bool keep = true) {
            return Make(objName, parent, false, keep);
        }

        // A mesh + material renderer that keeps its look once made; _fresh says whether the object was
        // just created, so only then is it set up.
        private MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat, Vector3 scale, bool keep = true) {
            GameObject go = Node(objName, parent, keep);
            // _fresh must be read here, because the next builder call overwrites it.
            bool made = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            // A reused object keeps its old scale, mesh and material, so new arguments have no
            // effect on it.
            if (!made) {
                return mr;
            }
            go.transform.localScale = scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        // A sphere of [radius], set up once with the given material.
        private MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat, bool keep = true) {
            GameObject go = Node(objName, parent, keep);
            bool made = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (!made) {
                return mr;
            }
            // The scale is the diameter, so radius 0.1 gives a scale of 0.2. The material function
            // runs only when the object is created.
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        // A billboarded glow quad.
        private Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true) {
            GameObject go = Node(objName, parent, keep);
            bool made = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            if (made) {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                // The alpha is c.a × 0.85 × glowStrength, clamped. A 0.75 alpha with a strength of
                // 1 gives 0.6375, and that colour also picks the cached halo material.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            // Registered on every call, reuse included.
            _billboards.Add(go.transform);
            return go.transform;
        }

        // An electron sphere with a soft white glow around it.
        private Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true) {
            Transform node = Node(objName, parent, keep).transform;
            // The body starts with the shared "electron" material, and ColorBall then overrides
            // its colour per object.
            MeshRenderer body = Ball(node, "Body", radius, () => Lit("electron", Hex("4dabf7"), 0.92f, 0.05f, Hex("1c7ed6") * 0.9f), keep);
            Transform glow = Glow(node, Hex("ffffff", 0.75f), radius * 6.5f, "Glow", keep);
            Ball3 b = new Ball3 { root = node, body = body, glow = glow, glowR = glow.GetComponent<MeshRenderer>(), size = radius };
            ColorBall(b, c, 1f);
            return b;
        }

        private void ColorBall(Ball3 b, Color c, float bright) {
            if (b == null) {
                return;
            }
            // Brightness scales the body from 25% to 100% of c: a bright of 0.4 gives a factor of
            // 0.25 + 0.3 = 0.55. Emission is c × 0.55 × bright × glowStrength, and the glow alpha
            // is 0.55 × bright × glowStrength, clamped.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)), c * (0.55f * bright * glowStrength));
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }

        // A billboarded Bangla label, set up once. Only the text and colour change after that.
        private TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true) {
            GameObject go = Node(objName, parent, keep);
            bool made = _fresh;
            TextMeshPro t = Get<TextMeshPro>(go);
            // Font, size, colour and text are set only on creation. The rect is 6 × size wide and
            // 1.2 × size high, and with no wrap and overflow on, longer text spills past it.
            if (made) {
                if (banglaFont) {
                    t.font = banglaFont;
                }
                t.fontSize = size;
                t.alignment = TextAlignmentOptions.Center;
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.overflowMode = TextOverflowModes.Overflow;
                t.color = c;
                t.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                t.text = P(text);
                MeshRenderer mr = t.GetComponent<MeshRenderer>();
                if (mr) {
                    mr.shadowCastingMode = ShadowCastingMode.Off;
                }
            }
            // Registered on every call so that reused labels keep facing the camera.
            _billboards.Add(go.transform);
            return t;
        }

        // Retypes a live label in place.
        private static void SetLabel(TextMeshPro t, string text, Color c) {
            if (!t) {
                return;
            }
            // The text is processed by P first, as it is on creation.
            t.text = P(text);
            t.color = c;
        }

        // A torus of [r] wearing a wide soft band of light around it.
        private GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true) {
            GameObject go = Node(objName, parent, keep);
            bool made = _fresh;
            MeshFilter mf = Get<MeshFilter>(go);
            MeshRenderer mr = Get<MeshRenderer>(go);
            // The glow child is requested on every call so that _occ stays in step on reuse, even
            // when the setup below is skipped.
            GameObject glow = Node("Ring Glow", go.transform, keep);
            MeshFilter gf = Get<MeshFilter>(glow);
            MeshRenderer gr = Get<MeshRenderer>(glow);
            if (!made) {
                return go;
            }
            // The key takes r in thousandths and thick in ten-thousandths. For example, r 1.25 and
            // thick 0.012 give "1250_120", and radii closer than about 0.0005 share a mesh.
            string key = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            mf.sharedMesh = Persist("mesh_tube_" + key, () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            // The glow tube is 4.5 times thicker, with an alpha of 0.16 × glowStrength.
            gf.sharedMesh = Persist("mesh_tubeglow_" + key, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            gr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            gr.shadowCastingMode = ShadowCastingMode.Off;
            gr.receiveShadows = false;
            return go;
        }

        private UnityEngine.LineRenderer Line(UnityEngine.Transform parent, string objName, UnityEngine.Color c, float width, bool keep = true) {
            UnityEngine.GameObject go = Node(objName, parent, keep);
            bool made = _fresh;
            UnityEngine.LineRenderer lr = Get<UnityEngine.LineRenderer>(go);
            // Points are local and face the view. The position count starts at 0 until the caller
            // fills it.
            if (made) {
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4;
                lr.numCornerVertices = 3;
                lr.alignment = UnityEngine.LineAlignment.View;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                lr.receiveShadows = false;
                lr.positionCount = 0;
            }
            // The width is not set on the renderer here. The pair goes into _widths on every call,
            // reuse included.
            _widths.Add(new System.Collections.Generic.KeyValuePair<UnityEngine.Component, float>(lr, width));
            return lr;
        }

        private UnityEngine.TrailRenderer Trail(UnityEngine.GameObject go, UnityEngine.Color c, float width) {
            // There is no Node call here, so "new" means the object had no TrailRenderer before
            // this call.
            bool made = go.GetComponent<UnityEngine.TrailRenderer>() == null;
            UnityEngine.TrailRenderer tr = Get<UnityEngine.TrailRenderer>(go);
            if (made) {
                tr.sharedMaterial = LineMat;
                tr.time = 0.45f;
                tr.minVertexDistance = 0.01f;
                // The trail lasts 0.45 s, and its width tapers from 1 to 0 while its alpha fades
                // from 0.7 to 0.
                tr.widthCurve = new UnityEngine.AnimationCurve(new UnityEngine.Keyframe(0f, 1f), new UnityEngine.Keyframe(1f, 0f));
                UnityEngine.Gradient g = new UnityEngine.Gradient();
                g.SetKeys(
                    new UnityEngine.GradientColorKey[] { new UnityEngine.GradientColorKey(c, 0f), new UnityEngine.GradientColorKey(c, 1f) },
                    new UnityEngine.GradientAlphaKey[] { new UnityEngine.GradientAlphaKey(0.7f, 0f), new UnityEngine.GradientAlphaKey(0f, 1f) });
                tr.colorGradient = g;
                tr.numCapVertices = 4;
                tr.alignment = UnityEngine.LineAlignment.View;
                tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                tr.receiveShadows = false;
            }
            // Emits only in play mode, so editing the scene leaves no trails.
            tr.emitting = UnityEngine.Application.isPlaying;
            _widths.Add(new System.Collections.Generic.KeyValuePair<UnityEngine.Component, float>(tr, width));
            return tr;
        }
    }
}
