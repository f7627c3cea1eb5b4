/*
 * Builds and caches the lab's procedural meshes, sprites and materials, creates or reuses scene
 * nodes, and runs an on-screen guide that highlights what the user should tap. Make is the shared
 * path for nodes: it finds an existing child by parent, name and request order, or creates one,
 * and records in _fresh whether the node is new, which each factory reads right after its Node
 * call to decide whether to configure it. Persist and PersistSprite keep built assets in _assets
 * by string key and pass them through Own, which records them in _owned. Several factories also
 * append to _widths or _billboards on every call, whether the node is new or reused. PointAll sets
 * up the guide's highlights and StepGuide animates them each frame.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using Unity.Mathematics;
using Unity.Splines;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    public partial class ReactionLab : MonoBehaviour
    {
        /// <summary>
        /// First undoes the previous highlight (pill state, pulse scale, halos, sorting overrides),
        /// then highlights the active dock pills and the given panel rects. The tag is raised to
        /// sorting order +41 so it draws over targets, which get +40.
        /// </summary>
        void PointAll(Pill[] dock, RectTransform[] panel)
        {
            // Scale goes back to one here because StepGuide pulses these buttons each frame.
            foreach (var b in _gOn)
                if (b != null && b.button) { SetPillOn(b, false); b.button.transform.localScale = Vector3.one; }
            _gOn.Clear();
            foreach (var t in _gTargets)
                if (t)
                {
                    t.localScale = Vector3.one;
                    if (_gHalos.TryGetValue(t, out var h) && h) h.gameObject.SetActive(false);
                    // Only the override is switched off; any Canvas added by AddTarget stays on
                    // the object.
                    var c = t.GetComponent<Canvas>(); if (c) c.overrideSorting = false;
                }
            _gTargets.Clear();
            if (_gMute)
            {
                if (_gTag) _gTag.gameObject.SetActive(false);
                // With _gMute set, nothing is highlighted after the clear above.
                return; // All-off must hide every marker atomically.
            }
            // Only pills whose button object is itself active are lit and pulsed; panel rects
            // below get a halo but no pill state or pulse.
            if (dock != null) foreach (var b in dock)
                    if (b != null && b.button && b.button.gameObject.activeSelf)
                    {
                        SetPillOn(b, true); _gOn.Add(b);
                        AddTarget((RectTransform)b.button.transform);
                    }
            if (panel != null) foreach (var t in panel) if (t) AddTarget(t);
            if (!_gTag) return;
            // The tag is shown only in play mode and only when at least one target was added.
            _gTag.gameObject.SetActive(_gTargets.Count > 0 && Application.isPlaying);
            _gTag.SetAsLastSibling();
            if (Application.isPlaying)
            {
                var sc = _gTag.GetComponent<Canvas>();
                // A Canvas is added if absent, so the override sorting below can take effect.
                if (!sc) sc = _gTag.gameObject.AddComponent<Canvas>();
                sc.overrideSorting = true; sc.sortingOrder = canvasSortingOrder + 41;
            }
            // The prompt text depends on whether there is one target or several.
            if (_gTagText) SetText(_gTagText, _gTargets.Count > 1 ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
        }

        /// <summary>
        /// Each rect gets one halo, created on first use and cached in _gHalos, then reused while
        /// it still exists. The halo stretches over the target with 8 units of outset on every
        /// side, ignores layout groups and is not a raycast target, so taps reach the target.
        /// </summary>
        void AddTarget(RectTransform t)
        {
            _gTargets.Add(t);
            if (!_gHalos.TryGetValue(t, out var halo) || !halo)
            {
                var hr = UiRect("Guide Halo", t, false);
                halo = Get<Image>(hr.gameObject);
                hr.anchorMin = Vector2.zero; hr.anchorMax = Vector2.one; hr.pivot = new Vector2(.5f, .5f);
                hr.offsetMin = new Vector2(-8, -8); hr.offsetMax = new Vector2(8, 8);
                Get<LayoutElement>(hr.gameObject).ignoreLayout = true;
                halo.sprite = StrokeSprite(8); halo.type = Image.Type.Sliced;
                halo.pixelsPerUnitMultiplier = 2; halo.color = CHalo; halo.raycastTarget = false;
                _gHalos[t] = halo;
            }
            halo.gameObject.SetActive(true);
            // Moving the halo to last sibling draws it over the target's other children.
            halo.transform.SetAsLastSibling();
            // In edit mode no Canvas or raycaster components are added to the target.
            if (!Application.isPlaying) return;
            var canvas = t.GetComponent<Canvas>();
            if (!canvas)
            {
                canvas = t.gameObject.AddComponent<Canvas>();
                // The raycaster is added together with a new nested Canvas so the target can still
                // receive clicks once it sorts separately.
                t.gameObject.AddComponent<GraphicRaycaster>();
            }
            canvas.overrideSorting = true;
            canvas.sortingOrder = canvasSortingOrder + 40;
        }

        void StepGuide()
        {
            // w swings between 0 and 1 using unscaled time, so the pulse keeps running while time
            // scale is zero; at 5.5 rad/s one cycle takes about 1.14 s.
            float st = Time.unscaledTime, w = .5f + .5f * Mathf.Sin(st * 5.5f);
            foreach (var t in _gTargets)
                if (t && _gHalos.TryGetValue(t, out var halo) && halo)
                    halo.color = new Color(CHalo.r, CHalo.g, CHalo.b, .75f + .25f * w);
            foreach (var b in _gOn)
                if (b != null && b.button) b.button.transform.localScale = Vector3.one * (1 + .05f * w);
            if (!_gTag || !_gTag.gameObject.activeSelf) return;
            // Hides the tag when the first target is gone or inactive.
            if (_gTargets.Count == 0 || !_gTargets[0] || !_gTargets[0].gameObject.activeInHierarchy)
            {
                _gTag.gameObject.SetActive(false);
                return; // Scene unload can destroy the target.
            }
            // Measure the header pills' actual union without changing their layout.
            var first = _gTargets[0]; first.GetWorldCorners(GCorners);
            var last = _gTargets[_gTargets.Count - 1] ? _gTargets[_gTargets.Count - 1] : first;
            last.GetWorldCorners(GCorners2);
            // The tag's x is centred over the span: a top-left x of 100 and a top-right x of 300
            // give 200; y is the first target's top edge.
            var point = new Vector3((GCorners[1].x + GCorners2[2].x) * .5f, GCorners[1].y, 0);
            float scale = _uiRoot ? _uiRoot.lossyScale.y : 1;
            // The 6 to 11 unit bob is multiplied by the UI root's scale to turn it into world
            // units.
            _gTag.position = point + Vector3.up * ((6 + 5 * w) * scale);
        }
        // ═══════════ helpers ═══════════
        T Own<T>(T obj) where T : Object
        {
            // A null or destroyed object is returned without being recorded.
            if (!obj) return obj;
            // Owned objects are marked DontSave and added to _owned.
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        static Color Hex(string h, float a = 1)
        {
            // The result of the parse is ignored, and the a argument always replaces the parsed
            // alpha: Hex("4dabf7", .75f) has alpha .75.
            ColorUtility.TryParseHtmlString("#" + h, out var c);
            c.a = a;
            return c;
        }

        static Color Fade(Color c, float a)
        {
            // Alpha is multiplied, not replaced: alpha .8 faded by .5 becomes .4.
            c.a *= a;
            return c;
        }

        /// <summary>
        /// The RGBA hex form goes into cache keys, so colors that differ only in alpha get separate
        /// materials.
        /// </summary>
        static string Key(Color c) => ColorUtility.ToHtmlStringRGBA(c);
        /// <summary>
        /// Label and SetLabel pass their text through this before assigning it.
        /// </summary>
        static string P(string s) => Utilities.TextRenderSystem.MultiLangText.Process(s);

        T Persist<T>(string key, System.Func<T> make) where T : Object
        {
            // A hit needs the right type and a live object; a destroyed or wrongly typed entry is
            // rebuilt and overwritten. Because make runs only on a miss, arguments captured by its
            // lambda matter only the first time a key is built.
            if (_assets.TryGetValue(key, out var cached) && cached is T cachedT && cachedT)
                return cachedT;
            var asset = Own(make());
            _assets[key] = asset;
            return asset;
        }

        /// <summary>
        /// The texture is built only on a miss. The sprite covers the whole texture with a centre
        /// pivot, 100 pixels per unit, a FullRect mesh and the same border on all four sides. Both
        /// objects are owned, but only the sprite is stored under the key.
        /// </summary>
        Sprite PersistSprite(string key, System.Func<Texture2D> makeTex, float border)
        {
            if (_assets.TryGetValue(key, out var cached) && cached is Sprite cachedSprite && cachedSprite)
                return cachedSprite;
            var tex = makeTex();
            var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                new Vector2(.5f, .5f), 100, 0, SpriteMeshType.FullRect,
                new Vector4(border, border, border, border));
            sprite.name = key;
            Own(tex);
            _assets[key] = Own(sprite);
            return sprite;
        }

        // ═══════════ shared assets ═══════════
        Mesh SphereMesh => Persist("mesh_sphere", () => BuildSphere(64, 40, false));
        Mesh AtomMesh => Persist("mesh_atom", () => BuildSphere(32, 20, false));
        Mesh DomeMesh => Persist("mesh_dome", () => BuildSphere(48, 24, true));
        Mesh QuadMesh => Persist("mesh_quad", BuildQuad);
        Mesh ConeMesh => Persist("mesh_cone", BuildCone);

        Mesh BoxMesh => Persist("mesh_glassbox", () => RoundBox(1, 1, 1, .12f));
        /// <summary>
        /// The profile runs from the axis out to radius .5, up one unit and back to the axis,
        /// giving a closed cylinder of diameter 1 and height 1 centred on the origin.
        /// </summary>
        Mesh CylMesh => Persist("mesh_cyl", () => Lathe("IsoCylinder",
            new[] { new Vector2(0, -.5f), new Vector2(.5f, -.5f), new Vector2(.5f, .5f), new Vector2(0, .5f) }, 48));
        /// <summary>
        /// The pan profile rises from the axis to the rim at y .2, then folds back inward just
        /// above the outer wall, so it has separate outer and inner surfaces.
        /// </summary>
        Mesh PanMesh => Persist("mesh_pan", () => Lathe("IsoPan",
            new[] { new Vector2(0, 0), new Vector2(.3f, .015f), new Vector2(.44f, .09f),
                new Vector2(.5f, .2f), new Vector2(.47f, .205f), new Vector2(.41f, .11f),
                new Vector2(.28f, .05f), new Vector2(0, .035f) }, 64));

        /// <summary>Revolve an editable radius/height profile; open rims are retained.</summary>
        static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var t = new List<int>();
            // Each profile segment gets its own ring of vertices, so no vertex is shared between
            // segments and each segment shades with one flat normal.
            for (int i = 0; i < prof.Length - 1; i++)
            {
                var a = prof[i]; var b = prof[i + 1];
                // (d.y, -d.x) turns the segment direction a quarter turn: for (0,-.5) to (.5,-.5),
                // d is (.5,0) and the normal is (0,-1), so the cylinder's bottom cap faces down.
                var d = (b - a); var nrm = new Vector2(d.y, -d.x).normalized;
                int baseV = v.Count;
                // s runs to seg inclusive, so the seam at 0 and 2π has duplicated vertices.
                for (int s = 0; s <= seg; s++)
                {
                    float th = s / (float)seg * Mathf.PI * 2;
                    float cs = Mathf.Cos(th), si = Mathf.Sin(th);
                    v.Add(new Vector3(a.x * cs, a.y, a.x * si));
                    v.Add(new Vector3(b.x * cs, b.y, b.x * si));
                    var np = new Vector3(nrm.x * cs, nrm.y, nrm.x * si);
                    n.Add(np); n.Add(np);
                }
                for (int s = 0; s < seg; s++)
                {
                    // Vertices k and k+1 are a and b at angle s; k+2 and k+3 are the same at the
                    // next angle. Each quad is split into two triangles.
                    int k = baseV + s * 2;
                    t.Add(k); t.Add(k + 1); t.Add(k + 3);
                    t.Add(k); t.Add(k + 3); t.Add(k + 2);
                }
            }
            var m = new Mesh { name = meshName };
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(t, 0); m.RecalculateBounds();
            return m;
        }

        Texture2D GlowTex => Persist("tex_glow", () => BuildGlowTexture(96));
        Material LineMat => Persist("mat_line", () => new Material(LabShaders.Find("Sprites/Default"))
            { name = "IsoLine" });

        /// <summary>A colored line between local points, drawn with Sprites/Default.</summary>
        LineRenderer Line(Transform parent, string objName, Color c, float width, bool keep = true)
        {
            // _fresh must be read straight after Node, because the next Make call overwrites it.
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var lr = Get<LineRenderer>(go);
            // Reused lines keep their settings; a different color passed later is not applied
            // here.
            if (fresh)
            {
                // Positions are local, so the line moves with its parent.
                lr.useWorldSpace = false;
                lr.sharedMaterial = LineMat;
                lr.startColor = lr.endColor = c;
                lr.numCapVertices = 4;
                lr.numCornerVertices = 3;
                lr.alignment = LineAlignment.View;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                lr.receiveShadows = false;
                lr.positionCount = 0;
            }
            // Every render sizes lines from the CURRENT lens (width is local-space).
            _widths.Add(new KeyValuePair<Component, float>(lr, width));
            return lr;
        }

        // ═══════════ AAA polish layer ═══════════

        static Material LitBase()
        {
            // Falls back to the built-in Standard shader when URP Lit is not found.
            var s = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!s) s = LabShaders.Find("Standard");
            return new Material(s);
        }

        static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            // Both color properties are set because which one exists depends on the shader.
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty(EmissionId)) return;
            // The keyword turns emission on in the shader, and the None flag keeps the emission
            // out of global illumination.
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }

        /// <summary>Convert a URP Lit/Standard material to transparent blending.</summary>
        static void MakeTransparent(Material mat, bool additive)
        {
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1); // URP Transparent
            // _Blend picks additive or alpha blending in URP; the blend factors below pair
            // SrcAlpha with One for additive or with OneMinusSrcAlpha otherwise.
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2 : 0);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend"))
                mat.SetFloat("_DstBlend", (float)(additive ? UnityEngine.Rendering.BlendMode.One : UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha));
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", 1);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", 10);
            // Depth writes are off so transparent surfaces do not hide the ones behind them.
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            // 3000 is Unity's Transparent render queue.
            mat.renderQueue = 3000;
        }

        /// <summary>Lit surface with glossy, specular-ready properties.</summary>
        Material Lit(string key, Color c, float smooth, float metal, Color emission)
        {
            // The material is built once per key, so its color comes from the first call. Polish
            // then reapplies smoothness, metallic and emission on every call, so those three
            // follow the latest arguments.
            return Polish(Persist("mat_" + key, () =>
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

        /// <summary>Reaffirm the visual recipe every render. Cheap, and heals shared
        /// shader assets edited during a play session.</summary>
        static Material Polish(Material m, float smooth, float metal, Color emission)
        {
            // Each value is written only when it differs, so an unchanged material is left
            // untouched.
            if (!m) return m;
            if (m.HasProperty("_Smoothness") && !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth)) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic") && !Mathf.Approximately(m.GetFloat("_Metallic"), metal)) m.SetFloat("_Metallic", metal);
            if (m.HasProperty(EmissionId) && m.GetColor(EmissionId) != emission) SetEmission(m, emission);
            return m;
        }

        /// <summary>Transparent glossy dielectric, cached per key.</summary>
        Material Glass(string key, Color c, float smooth, Color emission)
        {
            // Color, smoothness and emission are fixed when the key is first built; later calls
            // with the same key return that material.
            return Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                MakeTransparent(m, false);
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0);
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 2);
                SetEmission(m, emission);
                return m;
            });
        }

        /// <summary>Transparent unlit surface (glow disc, halo, additive effects).</summary>
        Material Unlit(string key, Color c, bool additive, Texture tex, bool transparent = true)
        {
            return Persist("mat_" + key, () =>
            {
                // There is no fallback shader here, unlike LitBase.
                var m = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = key };
                // With transparent false the material stays opaque, and additive has no effect.
                if (transparent) MakeTransparent(m, additive);
                if (tex)
                {
                    // The texture goes to both the URP and the legacy property name, whichever
                    // exists.
                    if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
                }
                SetColor(m, c);
                return m;
            });
        }

        /// <summary>Soft camera-facing halo disc (shared soft-glow texture).</summary>
        Material Halo(Color c) => Unlit("halo_" + Key(c), c, true, GlowTex);

        /// <summary>Solid ring material and its additive glow.</summary>
        Material RingMat(Color c) => Unlit("ring_" + Key(c), c, false, null);
        /// <summary>
        /// Both ring materials include the full RGBA color in their key, so each color and alpha
        /// gets its own material.
        /// </summary>
        Material RingGlowMat(Color c) => Unlit("ringglow_" + Key(c), c, true, null);

        /// <summary>Per-renderer colors via a shared MaterialPropertyBlock.</summary>
        void Tint(Renderer r, Color c, Color emission)
        {
            // One MaterialPropertyBlock is reused for every renderer. Reading the renderer's block
            // first keeps its other overrides, and colors change per renderer without copying the
            // shared material.
            if (!r) return;
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }

        void TintColor(Renderer r, Color c)
        {
            // Same as Tint but leaves emission untouched.
            if (!r) return;
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            r.SetPropertyBlock(_mpb);
        }

        // ═══════════ factories ═══════════

        /// <summary>The one node choke point.</summary>
        GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // Occurrences are counted per parent and name, so kept children are
            // matched again in the order they were requested.
            var key = parent.GetInstanceID() + "/" + objName;
            // ord counts earlier requests for this parent and name, starting at 0. The third
            // request for "Label" under one parent gets ord 2 and returns the third matching
            // child. The instance ID keeps same-named children under different parents apart.
            _occ.TryGetValue(key, out var ord);
            _occ[key] = ord + 1;
            if (keep)
            {
                int seen = 0;
                foreach (Transform ch in parent)
                {
                    // DontSave children come from keep = false requests, are never matched, and a
                    // new one is made on each such request.
                    if (ch.name != objName || (ch.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    // A match returns the existing child and marks it as not fresh.
                    if (seen++ == ord) { _fresh = false; return ch.gameObject; }
                }
            }
            var go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            // UI nodes get a RectTransform and layer 5; other nodes get _layer.
            go.layer = ui ? 5 : _layer;
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            // _sceneChanged is set only when a kept node is created.
            if (keep) _sceneChanged = true;
            _fresh = true;
            return go;
        }

        static T Get<T>(GameObject go) where T : Component
        {
            var c = go.GetComponent<T>();
            // Returns the existing component, adding one only when absent.
            return c ? c : go.AddComponent<T>();
        }

        GameObject Node(string objName, Transform parent, bool keep = true)
            => Make(objName, parent, false, keep);

        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh,
            Material mat, Vector3 scale, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // A reused node is returned untouched, so scale, mesh and material stay as first
            // created even if the arguments differ.
            if (!fresh) return mr;
            go.transform.localScale = scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        MeshRenderer Ball(Transform parent, string objName, float radius,
            System.Func<Material> mat, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            // The scale is twice the radius, so a radius of .1 gives .2; mat is called only on a
            // new node.
            go.transform.localScale = Vector3.one * (radius * 2);
            mf.sharedMesh = SphereMesh;
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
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
                // Alpha is c.a × .85 × glowStrength, clamped to 0..1: .75 with glowStrength 1
                // gives about .64. Because Halo keys by color, each alpha gets its own material.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b,
                    Mathf.Clamp01(c.a * .85f * glowStrength)));
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            // The transform is added to _billboards on every call, reused or not.
            _billboards.Add(go.transform);
            return go.transform;
        }

        /// <summary>A polished electron: lustrous ball + soft halo.</summary>
        Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            var root = Node(objName, parent, keep).transform;
            // The body and glow share fixed materials; the requested color is applied per renderer
            // by ColorBall, so electrons of many colors reuse them.
            var body = Ball(root, "Body", radius,
                () => Lit("electron", Hex("4dabf7"), .7f, .02f, Hex("1c7ed6") * .9f), keep);
            var glow = Glow(root, Hex("ffffff", .75f), radius * 6.5f, "Glow", keep);
            var e = new Ball3 { root = root, body = body, glow = glow, glowR = glow.GetComponent<MeshRenderer>(), size = radius };
            ColorBall(e, c, 1);
            return e;
        }

        void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            // The body lerps from black by .25 + .75 × bright. With bright .5 and glowStrength 1,
            // the body gets 62.5% of c, emission c × .275 and glow alpha .275; with bright 0, the
            // body keeps 25% of c and its emission and glow alpha drop to zero.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(.25f + .75f * bright)),
                c * (.55f * bright * glowStrength));
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(.55f * bright * glowStrength)));
        }

        TextMeshPro Label(Transform parent, string text, Color c, float size, string objName = "Label", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var t = Get<TextMeshPro>(go);
            if (fresh)
            {
                // The font is assigned only when banglaFont is set; otherwise TextMeshPro's
                // default stays.
                if (banglaFont) t.font = banglaFont;
                t.fontSize = size;
                t.alignment = TextAlignmentOptions.Center;
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.overflowMode = TextOverflowModes.Overflow;
                t.color = c;
                // The rect is six sizes wide and 1.2 tall; with no wrapping and Overflow, longer
                // text extends past it rather than being cut.
                t.rectTransform.sizeDelta = new Vector2(size * 6, size * 1.2f);
                // Text is set only at creation; SetLabel changes it later.
                t.text = P(text);
                var mr0 = t.GetComponent<MeshRenderer>();
                if (mr0) mr0.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            _billboards.Add(go.transform);
            return t;
        }

        static void SetLabel(TextMeshPro t, string text, Color c)
        {
            if (!t) return;
            t.text = P(text);
            t.color = c;
        }

        GameObject Ring(Transform parent, string objName, float r, float thick, Color c, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // The glow child is requested on every call, even for a reused ring, so its request
            // count under the ring stays the same as when it was made.
            var glowGo = Node("Ring Glow", go.transform, keep);
            var glowMf = Get<MeshFilter>(glowGo);
            var glowMr = Get<MeshRenderer>(glowGo);
            if (!fresh) return go;
            // The key rounds r to thousandths and thick to ten-thousandths: r .5 and thick .02
            // give "500_200". Rings of equal size share both tube meshes.
            string key = Mathf.RoundToInt(r * 1000) + "_" + Mathf.RoundToInt(thick * 10000);
            mf.sharedMesh = Persist("mesh_tube_" + key, () => TubeMesh(r, r, thick, 360, 12));
            mr.sharedMaterial = RingMat(c);
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            glowMf.sharedMesh = Persist("mesh_tubeglow_" + key,
                () => TubeMesh(r, r, thick * 4.5f, 360, 10));
            // The glow's alpha is .16 × glowStrength, clamped; the alpha of c is not used for it.
            glowMr.sharedMaterial = RingGlowMat(new Color(c.r, c.g, c.b,
                Mathf.Clamp01(.16f * glowStrength)));
            glowMr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            glowMr.receiveShadows = false;
            return go;
        }
    }
}
