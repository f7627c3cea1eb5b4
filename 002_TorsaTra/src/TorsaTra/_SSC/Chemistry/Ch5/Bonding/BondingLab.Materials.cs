/*
 * Builds the ionic-bonding control column and info pane, and supplies the shared helpers the lab
 * uses to create and reuse scene content. Runtime materials, meshes, textures and sprites go
 * through a string-keyed cache (_assets) and are tagged DontSave and tracked in _owned. Make finds
 * or creates a child by parent, name and request ordinal, and sets _fresh so each renderer builder
 * configures only newly created objects and leaves reused ones untouched. Builders copy _fresh
 * right after their Node call, because any later Node call overwrites it. Colour changes on
 * existing renderers go through a reused MaterialPropertyBlock rather than new materials.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using TMPro;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Chemistry.Ch5.Bonding
{
    public partial class BondingLab : MonoBehaviour
    {
        #region Ionic panel

        /// <summary>
        /// Builds the ionic control column: one pill per IP entry, whose click passes its index to
        /// LoadIonic, and three answer pills that pass theirs to IonicAnswer. The column is stored
        /// in slot 0 of _ctrlRoots, matching slot 0 of _panes in BuildIonicInfo.
        /// </summary>
        void BuildIonicControls(Transform content)
        {
            var col = VBox(content, 10, "Ionic Panel");
            Section(col, "যৌগ বাছুন");
            _ioPills = PillFlow(col, "Compound Buttons", IP.Length, 1, 18f,
                                i => LoadIonic(i));
            for (int i = 0; i < IP.Length; i++)
            {
                // Each pill's text is BondingContent.Sub of the entry's f value, followed by nm
                // inside a rich-text size tag at 70%.
                SetPillText(_ioPills[i], BondingContent.Sub(IP[i].f)
                                         + " <size=70%>" + IP[i].nm + "</size>");
            }

            var card = Card(col, "Ask Card", CAccentSoft, 12f,
                            new RectOffset(12, 12, 10, 12), 8f);
            _ioQ = InfoText(card, "", 16f, CInk, "Question");
            _ioOpts = PillFlow(card, "Answer Buttons", 3, 0, 17f, i => IonicAnswer(i));

            NoteCard(col, out _ioMsg);
            Pause(col);

            // Four action buttons are created, but only three are passed to ShowActions here;
            // _ioInner is held in its field without being shown. The send button passes -1 to
            // IonicSend.
            _ioSend  = ActionButton("ইলেকট্রন পাঠান", () => IonicSend(-1));
            _ioLatBtn = ActionButton("কেলাস দেখুন", ToggleLattice);
            _ioInner = ActionButton("ভেতরের একটি আয়ন", InnerIon);
            // Restart reloads whichever index _ioPi currently holds, so it repeats the selected
            // item rather than the first one.
            _ioAgain = ActionButton("আবার শুরু", () => LoadIonic(_ioPi));
            ShowActions(_ioSend, _ioLatBtn, _ioAgain);

            _ctrlRoots[0] = col.gameObject;
        }

        void BuildIonicInfo(Transform content)
        {
            var col = VBox(content, 12, "Ionic Info");
            InfoHeader(col, "৫.১০ · আয়নিক বা তড়িৎযোজী বন্ধন",
                       BondingContent.PartTags[0],
                       "একজন দেয়, আরেকজন নেয়, তারপর টান");
            var intro = InfoBlock(col, "Intro");
            InfoText(intro, "ধাতু সর্বশেষ স্তরের ইলেকট্রন <b>দিয়ে</b> ক্যাটায়ন হয়, " +
                "অধাতু সেই ইলেকট্রন <b>নিয়ে</b> অ্যানায়ন হয়। বিপরীত আধানের " +
                "এই দুই আয়নের মধ্যে যে <b>স্থির বৈদ্যুতিক আকর্ষণ</b>, " +
                "সেটাই <b>আয়নিক বন্ধন</b>।", 18f, CInk, "Body");
            var eq = Block(col, "Equations", "সমীকরণ (নিজে করলে লেখা হবে)");
            // The equation text starts empty and is kept in _ioEqText so it can be written later.
            _ioEqText = InfoText(eq, "", 21f, CInk, "Equations");
            ExampleCards(col, BondingContent.IExamples);

            _panes[0] = col.gameObject;
        }
        #endregion
        #region Asset, material and mesh bookkeeping

        /// <summary>
        /// Unity's overloaded bool test treats both null and destroyed objects as missing, so these
        /// come back unchanged and untracked. Any live object is marked DontSave, which keeps it
        /// out of saved scenes, and is added to _owned.
        /// </summary>
        T Own<T>(T obj) where T : UnityEngine.Object
        {
            if (!obj) return obj;
            // Runtime-created resources are tagged and tracked here.
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        static Color Hex(string h, float a = 1f)
        {
            // The "#" prefix is added here, so callers pass bare hex such as "4dabf7". If parsing
            // fails, c stays at its default and only its alpha is set. Hex("ffffff", 0.75f) gives
            // white at alpha 0.75.
            ColorUtility.TryParseHtmlString("#" + h, out var c); c.a = a; return c;
        }
        /// <summary>
        /// Scales the existing alpha rather than replacing it: alpha 0.8 faded by 0.5 becomes 0.4.
        /// </summary>
        static Color Fade(Color c, float a) { c.a *= a; return c; }
        /// <summary>
        /// The RGBA hex string goes into cache keys, so two colours that differ only in alpha still
        /// get separate materials.
        /// </summary>
        static string Key(Color c) { return ColorUtility.ToHtmlStringRGBA(c); }
        static string P(string s) { return MultiLangText.Process(s); }
        #endregion
        #region Shared assets

        // Materials and meshes are cached across editor rebuilds and safely
        // ignore a stale cache entry if any asset was destroyed externally.
        T Persist<T>(string key, Func<T> make) where T : UnityEngine.Object
        {
            // A cached entry is reused only if it is a T and still alive. Otherwise make() runs,
            // and its result is owned and overwrites the entry. This means a destroyed asset is
            // rebuilt, and a key that is reused with another type is replaced.
            if (_assets.TryGetValue(key, out var cached) && cached is T kept && kept) return kept;
            var fresh = Own(make());
            _assets[key] = fresh;
            return fresh;
        }

        Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border)
        {
            if (_assets.TryGetValue(key, out var cached) && cached is Sprite kept && kept) return kept;
            // The texture is built before the sprite and is not cached under its own key. If the
            // sprite is lost, a new texture is therefore made for its replacement.
            var tex = makeTex();
            // The sprite uses 100 pixels per unit, a centred pivot and a FullRect mesh, with the
            // same nine-slice border on all four sides.
            var sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                                   new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
                                   new Vector4(border, border, border, border));
            sp.name = key;
            Own(tex);
            _assets[key] = Own(sp);
            return sp;
        }

        /// <summary>
        /// Each property access goes through Persist, so a mesh builder runs only when its key is
        /// missing or its mesh was destroyed.
        /// </summary>
        Mesh SphereMesh => Persist("mesh_sphere", () => BuildSphere(64, 40, false));
        Mesh DomeMesh => Persist("mesh_dome", () => BuildSphere(48, 24, true));
        Mesh QuadMesh => Persist("mesh_quad", BuildQuad);
        Mesh ConeMesh => Persist("mesh_cone", BuildCone);
        Mesh BoxMesh => Persist("mesh_glassbox", () => RoundBox(1f, 1f, 1f, 0.12f));

        /// <summary>
        /// The profile runs along the bottom from the axis to r 0.5, up the side, then back to the
        /// axis across the top. This gives a capped cylinder of height 1, and Lathe's per-strip
        /// normals keep the caps flat and the side radial.
        /// </summary>
        Mesh CylMesh => Persist("mesh_cyl", () => Lathe("IsoCylinder", new[]
        {
            new Vector2(0f, -0.5f), new Vector2(0.5f, -0.5f),
            new Vector2(0.5f, 0.5f), new Vector2(0f, 0.5f)
        }, 48));

        /// <summary>
        /// The profile goes out along the base to a rim at r 0.5, y 0.2, then returns inward along
        /// a slightly higher path to the axis. The outer and inner faces of the dish are therefore
        /// separate strips.
        /// </summary>
        Mesh PanMesh => Persist("mesh_pan", () => Lathe("IsoPan", new[]
        {
            new Vector2(0f, 0.00f), new Vector2(0.30f, 0.015f), new Vector2(0.44f, 0.09f),
            new Vector2(0.50f, 0.20f), new Vector2(0.47f, 0.205f), new Vector2(0.41f, 0.11f),
            new Vector2(0.28f, 0.05f), new Vector2(0.00f, 0.035f)
        }, 64));

        // Surface of revolution from an (r, y) profile; each profile segment
        // gets its own normal.
        static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tris = new List<int>();
            // Each pair of consecutive profile points becomes its own strip of unshared vertices,
            // which gives hard edges at profile corners. With n points there are (n-1)*(seg+1)*2
            // vertices, so the cylinder profile at 48 segments gives 3*49*2 = 294 vertices and
            // 3*48*2 = 288 triangles.
            for (int k = 0; k < prof.Length - 1; k++)
            {
                Vector2 a = prof[k], b = prof[k + 1];
                Vector2 t = (b - a).normalized;
                // Rotating the tangent this way makes the normal's direction depend on the
                // direction of the profile. An outward bottom edge, t = (1,0), gets the normal
                // (0,-1), pointing down. An upward side, t = (0,1), gets (1,0), pointing outward.
                // Reversing a profile would flip every normal.
                Vector2 n2 = new Vector2(t.y, -t.x).normalized;   // outward normal in r,y
                int baseIdx = verts.Count;
                // The loop runs to seg inclusive, so the seam at 2π duplicates the first column
                // instead of wrapping indices back to it.
                for (int i = 0; i <= seg; i++)
                {
                    float th = i / (float)seg * Mathf.PI * 2f;
                    float ct = Mathf.Cos(th), st = Mathf.Sin(th);
                    verts.Add(new Vector3(a.x * ct, a.y, a.x * st));
                    verts.Add(new Vector3(b.x * ct, b.y, b.x * st));
                    Vector3 no = new Vector3(n2.x * ct, n2.y, n2.x * st);
                    norms.Add(no); norms.Add(no);
                }
                for (int i = 0; i < seg; i++)
                {
                    // q0 and q1 are the a and b ends at angle i, and q2 and q3 are the same ends
                    // at angle i+1. Two triangles close the quad between those angles.
                    int q0 = baseIdx + i * 2, q1 = q0 + 1, q2 = q0 + 2, q3 = q0 + 3;
                    // Wind outward facing (faces look out of the cylinder).
                    tris.Add(q0); tris.Add(q1); tris.Add(q3);
                    tris.Add(q0); tris.Add(q3); tris.Add(q2);
                }
            }
            var m = new Mesh { name = meshName };
            m.SetVertices(verts);
            m.SetNormals(norms);
            m.SetTriangles(tris, 0);
            // Only positions, normals and one triangle submesh are set. The bounds are recomputed
            // from the vertices.
            m.RecalculateBounds();
            return m;
        }
        #endregion
        #region Materials and meshes

        Texture2D GlowTex => Persist("tex_glow", () => BuildGlowTexture(96));

        /// <summary>
        /// LineMat is the one material shared by every Line and Trail renderer.
        /// </summary>
        Material LineMat => Persist("mat_line", () => new Material(LabShaders.Find("Sprites/Default"))
        { name = "IsoLine" });

        // Primary path: URP shaders. Fallback: builtin shaders.
        static Material LitBase()
        {
            var sh = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!sh) sh = LabShaders.Find("Standard");
            return new Material(sh);
        }

        static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            // Both colour properties are written when present, so the same call colours URP and
            // built-in shaders.
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        static void SetEmission(Material mat, Color c)
        {
            // Materials without the emission property are left unchanged. Otherwise the emission
            // keyword is enabled and emission is kept out of global illumination before the colour
            // is set.
            if (!mat || !mat.HasProperty(EmissionId)) return;
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }

        /// <summary>
        /// Switches a material to a transparent surface. The additive case uses URP blend mode 2
        /// and a One destination factor, and the other case uses alpha blending with
        /// OneMinusSrcAlpha. Depth writes are turned off and the queue moves to Transparent, so
        /// these surfaces do not hide what lies behind them.
        /// </summary>
        static void MakeTransparent(Material mat, bool additive)
        {
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", (float)(additive ? BlendMode.One : BlendMode.OneMinusSrcAlpha));
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.renderQueue = (int)RenderQueue.Transparent;
        }

        Material Lit(string key, Color c, float smooth, float metal, Color emission)
        {
            // The base colour is applied only when the material is first created. A later call
            // with the same key but another colour gets the original colour back, while
            // smoothness, metallic and emission are re-applied through Polish. Different colours
            // therefore need different keys.
            return Polish(Persist("mat_" + key, () =>
            {
                var mat = LitBase();
                mat.name = key;
                SetColor(mat, c);
                if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", smooth);
                if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", smooth);
                if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", metal);
                SetEmission(mat, emission);
                return mat;
            }), smooth, metal, emission);
        }

        /// <summary>
        /// Writes a value only when it differs from the value already on the material, comparing
        /// floats approximately and emission exactly. Unlike creation in Lit, this does not touch
        /// _Glossiness.
        /// </summary>
        static Material Polish(Material m, float smooth, float metal, Color emission)
        {
            if (!m) return m;
            if (m.HasProperty("_Smoothness")
                && !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth))
                m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic")
                && !Mathf.Approximately(m.GetFloat("_Metallic"), metal))
                m.SetFloat("_Metallic", metal);
            if (m.HasProperty(EmissionId) && m.GetColor(EmissionId) != emission)
                SetEmission(m, emission);
            return m;
        }

        Material Glass(string key, Color c, float smooth, Color emission)
        {
            // Unlike Lit, a cached glass material is returned as it is. Only the first call for a
            // key applies its colour, smoothness and emission.
            return Persist("mat_" + key, () =>
            {
                var mat = LitBase();
                mat.name = key;
                MakeTransparent(mat, false);
                SetColor(mat, c);
                if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", smooth);
                if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", 0f);
                if (mat.HasProperty("_Cull")) mat.SetFloat("_Cull", (float)CullMode.Back);
                SetEmission(mat, emission);
                return mat;
            });
        }

        Material Unlit(string key, Color c, bool additive, Texture tex, bool transparent = true)
        {
            // Always uses the URP Unlit shader. With transparent set to false the material stays
            // opaque and the additive flag is ignored. The texture goes into both the URP and the
            // built-in texture slots.
            return Persist("mat_" + key, () =>
            {
                var mat = new Material(LabShaders.Find("Universal Render Pipeline/Unlit"))
                { name = key };
                if (transparent) MakeTransparent(mat, additive);
                if (tex)
                {
                    if (mat.HasProperty("_BaseMap")) mat.SetTexture("_BaseMap", tex);
                    if (mat.HasProperty("_MainTex")) mat.SetTexture("_MainTex", tex);
                }
                SetColor(mat, c);
                return mat;
            });
        }

        Material Halo(Color c)
        {
            // The key includes the full RGBA colour, so each distinct tint or alpha, such as one
            // produced by a different glowStrength, creates and caches another additive glow
            // material.
            return Unlit("halo_" + Key(c), c, true, GlowTex, true);
        }

        Material RingMat(Color c)
        {
            return Unlit("ring_" + Key(c), c, false, null, true);
        }

        // Wide own-colour glow around rings. Kept separate so its brightness
        // can rise independently from the ring core.
        Material RingGlowMat(Color c)
        {
            return Unlit("ringglow_" + Key(c), c, true, null, true);
        }
        #endregion
        #region Renderer commands and creation

        void Tint(Renderer r, Color c, Color emission)
        {
            // A property block overrides colours for this renderer only, leaving the shared
            // material untouched. Reading the existing block first keeps any other overrides
            // already on the renderer.
            if (!r) return;
            _mpb ??= new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// Sets colour only and leaves any emission override already in the block unchanged.
        /// </summary>
        void TintColor(Renderer r, Color c)
        {
            if (!r) return;
            _mpb ??= new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            r.SetPropertyBlock(_mpb);
        }

        // Children are looked up by (parent, name); same-name siblings are
        // matched by ordinal.
        GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // _occ counts requests per (parent instance, name), and ord is the count before this
            // request. For example, the third request for "Glow" under one parent matches the
            // third existing kept child of that name. Because ord only rises, reusing the same
            // _occ for a second pass would skip past existing children and create duplicates.
            var sk = parent.GetInstanceID() + "/" + objName;
            _occ.TryGetValue(sk, out var ord);
            _occ[sk] = ord + 1;
            if (keep)
            {
                int o = 0;
                foreach (Transform ch in parent)
                {
                    if (ch.name != objName) continue;
                    // Transient DontSave children are never reused, even when keep is true.
                    if ((ch.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    // Clearing _fresh tells the caller that the object already existed and should
                    // not be configured again.
                    if (o++ == ord) { _fresh = false; return ch.gameObject; }
                }
            }
            var go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            // Layer 5 is Unity's built-in UI layer. Non-UI objects take _layer instead.
            go.layer = ui ? 5 : _layer;
            // Kept objects are saved with the scene; transient ones are not.
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            // Only a newly created kept object marks the scene as changed, because transient
            // objects are never saved.
            if (keep) _sceneChanged = true;
            _fresh = true;
            return go;
        }

        static T Get<T>(GameObject go) where T : Component
        {
            var c = go.GetComponent<T>();
            // Unity's bool test on the component means a missing component is added, so the result
            // is always attached to go.
            return c ? c : go.AddComponent<T>();
        }

        GameObject Node(string objName, Transform parent, bool keep = true)
        {
            return Make(objName, parent, false, keep);
        }

        // ---- renderers -----------------------------------------------------

        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat,
                             Vector3 scale, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            // _fresh is copied at once because a later Node call would overwrite it. A reused
            // object is returned without any change to its scale, mesh or material.
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            go.transform.localScale = scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        MeshRenderer Ball(Transform parent, string objName, float radius,
                          Func<Material> mat, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            // The sphere is scaled by twice the radius, so a radius of 0.5 gives a scale of 1.
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            // The material factory runs only for new objects, so the material lookup is skipped
            // entirely on reuse.
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (fresh)
            {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                // For example, c.a of 0.75 with a glowStrength of 1 gives alpha 0.75*0.85 =
                // 0.6375, clamped to 0–1.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b,
                    Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            // The transform is added to _billboards on every call, whether the object is new or
            // reused.
            _billboards.Add(go.transform);
            return go.transform;
        }

        Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            var root = Node(objName, parent, keep).transform;
            // The body always uses the shared electron material, and the glow quad is 6.5 times
            // the radius. The colour passed in is applied afterwards through property blocks by
            // ColorBall.
            var body = Ball(root, "Body", radius, () => Lit("electron", Hex("4dabf7"),
                                                            0.7f, 0.02f, Hex("1c7ed6") * 0.9f), keep);
            var glow = Glow(root, Hex("ffffff", 0.75f), radius * 6.5f, "Glow", keep);
            var b = new Ball3 { root = root, body = body, glow = glow,
                                glowR = glow.GetComponent<MeshRenderer>(), size = radius };
            ColorBall(b, c, 1f);
            return b;
        }

        void ColorBall(Ball3 b, Color c, float bright)
        {
            // Brightness dims the electrons themselves.
            if (b == null) return;
            // The body colour runs from 25% of c at bright 0 to full c at bright 1. For example,
            // bright 0.4 with glowStrength 1 gives a body at 55% of c, emission of 0.22c and a
            // glow alpha of 0.22.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)),
                 c * (0.55f * bright * glowStrength));
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }

        TextMeshPro Label(Transform parent, string text, Color c, float size,
                          string objName = "Label", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var tmp = Get<TextMeshPro>(go);
            // Font, size, colour and text are set only on creation. Later text changes go through
            // SetLabel.
            if (fresh)
            {
                if (banglaFont) tmp.font = banglaFont;
                tmp.fontSize = size;
                tmp.alignment = TextAlignmentOptions.Center;
                tmp.textWrappingMode = TextWrappingModes.NoWrap;
                tmp.overflowMode = TextOverflowModes.Overflow;
                tmp.color = c;
                // The rect is 6 by 1.2 times the font size. Because wrapping is off and overflow
                // is allowed, longer text spills past the rect rather than breaking.
                tmp.rectTransform.sizeDelta = new Vector2(size * 6f, size * 1.2f);
                tmp.text = P(text);
                var mr0 = go.GetComponent<MeshRenderer>();
                if (mr0) mr0.shadowCastingMode = ShadowCastingMode.Off;
            }
            _billboards.Add(go.transform);
            return tmp;
        }

        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (!t) return;
            t.text = P(text);
            t.color = c;
        }

        GameObject Ring(Transform parent, string objName, float r, float thick, Color c,
                        bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // The glow child is requested even when the ring is being reused, but _fresh was
            // already copied, so this call does not affect the check below.
            var ring = Node("Ring Glow", go.transform, keep);
            var mf1 = Get<MeshFilter>(ring);
            var mr1 = Get<MeshRenderer>(ring);
            if (!fresh) return go;
            // Tube meshes are shared across rings of the same radius and thickness. For example, r
            // 1.25 and thick 0.03 give the key "1250_300".
            string key = Mathf.RoundToInt(r * 1000f) + "_" + Mathf.RoundToInt(thick * 10000f);
            // Sharp tube for the ring itself.
            mf.sharedMesh = Persist("mesh_tube_" + key, () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            // Broad, faint corona around the same path in the ring's colour.
            mf1.sharedMesh = Persist("mesh_tubeglow_" + key, () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            // The glow mesh is 4.5 times thicker than the ring, and its alpha is 0.16 times
            // glowStrength, clamped.
            mr1.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b, Mathf.Clamp01(0.16f * glowStrength)));
            mr1.shadowCastingMode = ShadowCastingMode.Off;
            mr1.receiveShadows = false;
            return go;
        }

        LineRenderer Line(Transform parent, string objName, Color c, float width,
                          bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var lr = Get<LineRenderer>(go);
            // Uses local space and view-facing alignment. The positions start empty for the caller
            // to fill.
            if (fresh)
            {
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
            // The width is not applied here. The renderer and its width are recorded in _widths on
            // every call.
            _widths.Add(new KeyValuePair<Component, float>(lr, width));
            return lr;
        }

        TrailRenderer Trail(GameObject go, Color c, float width)
        {
            // Freshness comes from whether the component already exists, because no Node call is
            // made here to set _fresh.
            bool fresh = !go.GetComponent<TrailRenderer>();
            var tr = Get<TrailRenderer>(go);
            if (fresh)
            {
                tr.sharedMaterial = LineMat;
                tr.time = 0.45f;
                tr.minVertexDistance = 0.01f;
                // Over its 0.45-second life, the trail's width tapers from 1 to 0 and its alpha
                // fades from 0.7 to 0.
                tr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                var grad = new Gradient();
                grad.SetKeys(new[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                             new[] { new GradientAlphaKey(0.7f, 0f), new GradientAlphaKey(0f, 1f) });
                tr.colorGradient = grad;
                tr.numCapVertices = 4;
                tr.alignment = LineAlignment.View;
                tr.shadowCastingMode = ShadowCastingMode.Off;
                tr.receiveShadows = false;
            }
            // Emission is re-evaluated on every call, so the trail only emits while the
            // application is playing.
            tr.emitting = Application.isPlaying;
            _widths.Add(new KeyValuePair<Component, float>(tr, width));
            return tr;
        }
        #endregion
        #region Backdrop gradient dome and starfield

        // A large dome whose mesh carries the bottom→top gradient.
        void BuildBackdrop(Transform parent)
        {
            var sky = Node("Backdrop", parent);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(sky);
            var mr = Get<MeshRenderer>(sky);
            // The backdrop's scale and material are applied when the object is new and also when
            // _upgrade is set.
            if (fresh || _upgrade)
            {
                sky.transform.localScale = Vector3.one * 260f;
                mr.sharedMaterial = Persist("mat_backdrop_gradient", () => new Material(
                    LabShaders.Find("Sprites/Default")) { name = "IsoBackdropGradient",
                    color = Color.white, renderQueue = 2990 });
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            var bottom = backgroundBottom;
            var top = backgroundTop;
            // The dome mesh is looked up on every call, keyed by both colours, so changing either
            // colour builds and caches another gradient mesh.
            mf.sharedMesh = Persist("mesh_dome_" + Key(top) + "_" + Key(bottom),
                                    () => GradientDome(top, bottom));
            // Visibility follows showBackdrop on every call, whether the backdrop is new or
            // reused.
            sky.SetActive(showBackdrop);
            // Stars are drawn with the soft glow texture.
            var stars = Node("Stars", parent);
            bool freshStars = _fresh;
            var smf = Get<MeshFilter>(stars);
            var smr = Get<MeshRenderer>(stars);
            if (freshStars)
            {
                smr.sharedMaterial = Persist("mat_stars", () => new Material(
                    LabShaders.Find("Sprites/Default")) { name = "IsoStars", mainTexture = GlowTex });
                smr.shadowCastingMode = ShadowCastingMode.Off;
                smr.receiveShadows = false;
            }
            // The star mesh is rebuilt on every call and assigned from _starMesh. Only the
            // material setup is limited to a new Stars object.
            BuildStarMesh();
            smf.sharedMesh = _starMesh;
            stars.SetActive(showStars);
        }
        #endregion
    }
}
