/*
 * Draws an on-screen guide over UI targets: a gold label tag, ring halos and pulsing pills. It
 * also builds and caches the procedural meshes, sprites and materials and the scene objects the
 * lab uses. Hint clears the previous highlight, lifts and rings the new targets, and scrolls the
 * first one into view. StepGuide then animates the halo alpha and pill scale and keeps the tag
 * over the targets; Done records a finished key and re-runs the guide through RefreshGuide.
 * Generated assets are cached by string key in _assets and marked DontSave through Own. Make
 * reuses saved children by name and sets the shared _fresh flag, which the calling helper reads
 * straight afterwards.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    public partial class MineralLab : MonoBehaviour
    {
        /* ====================  GUIDE  ==================== */

        private void BuildGuideTag()
        {
            _gTag = UiRect("Guide Tag", _uiRoot, false);
            var bg = Get<Image>(_gTag.gameObject);
            // The tag is a sliced rounded sprite, so its corners keep their shape as the content
            // size fitter stretches it horizontally.
            bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 2.2857144f;
            bg.color = CGold;
            bg.raycastTarget = false;                              // pointer footprint = white text only
            _gTag.pivot = new Vector2(.5f, 0f);                    // grow UP from below, like the world pill
            // Anchors and pivot sit at bottom-centre, but StepGuide overwrites the world position
            // on each call, so these mainly set the pivot the tag grows from.
            _gTag.anchorMin = _gTag.anchorMax = new Vector2(.5f, 0f);
            var hl = Get<HorizontalLayoutGroup>(_gTag.gameObject);
            hl.padding = new RectOffset(12, 12, 2, 4);
            // Only width is driven by the layout, so the label's preferred width sets the pill
            // width while the height stays at the fixed 30 set below.
            hl.childControlWidth = true; hl.childControlHeight = false;
            hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            hl.childAlignment = TextAnchor.MiddleCenter;
            var fit = Get<ContentSizeFitter>(_gTag.gameObject);
            // The pill widens to fit its text; vertical size is left alone so the explicit 30-unit
            // height survives.
            fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize; fit.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30f);

            _gTagText = Txt(_gTag, "এখানে চাপুন", 15, Hex("2b1d00"), FontStyles.Bold);
            // NoWrap keeps the label on one line so the fitter measures its full width instead of
            // wrapping it inside the current pill.
            _gTagText.textWrappingMode = TextWrappingModes.NoWrap; _gTagText.lineSpacing = 0f; _gTagText.margin = Vector4.zero;
            _gTagText.alignment = TextAlignmentOptions.Midline;    // glyphs centred on their midline
            _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30f);

            // own canvas so the tag sorts above the target canvases
            var cv = Get<Canvas>(_gTag.gameObject);
            // One sorting step above the +30 that AddTarget gives lifted targets, so the tag
            // always draws over the cards it points at.
            cv.overrideSorting = true; cv.sortingOrder = canvasSortingOrder + 31;
            // Starts hidden; Hint shows it only once at least one target is registered.
            _gTag.gameObject.SetActive(false);
        }

        /// <summary>
        /// Recording the key makes any later Hint with the same key hide the tag instead of
        /// highlighting, and RefreshGuide re-evaluates right away.
        /// </summary>
        private void Done(string key) { _gDone.Add(key); RefreshGuide(); }

        /// <summary>
        /// Skipped until BuildGuideTag has run, so calls made before the UI exists do nothing.
        /// </summary>
        private void RefreshGuide() { if (!_gTag) return; TopicGuide(); }

        // pills = the legit picks (each gets the full halo+pulse treatment). rects = extra stops for this task.
        private void Hint(string key, Pill[] pills = null, params RectTransform[] rects)
        {
            // Undo the previous highlight first: StepGuide leaves pills scaled up to 1.05, so
            // scale is reset along with the pill state.
            foreach (var p in _gOn) if (p != null && p.button) { SetPillOn(p, false); p.button.transform.localScale = Vector3.one; }
            _gOn.Clear();
            foreach (var t in _gTargets) if (t)
            {
                if (t.GetComponent<Button>()) t.localScale = Vector3.one;   // undo Button.transition.Scale feedback
                if (_gHalos.TryGetValue(t, out var h) && h) h.gameObject.SetActive(false);
                // Lifted targets drop their override sorting but keep the Canvas, which AddTarget
                // reuses from _gFront next time.
                if (_gFront.TryGetValue(t, out var c) && c) c.overrideSorting = false;
            }
            _gTargets.Clear();
            // A finished key, or edit mode, leaves everything cleared and the tag hidden.
            if (_gDone.Contains(key) || !Application.isPlaying) { if (_gTag) _gTag.gameObject.SetActive(false); return; }

            if (pills != null) foreach (var p in pills)
            {
                // Hidden or destroyed buttons are skipped so the tag never points at something the
                // player cannot see.
                if (p == null || !p.button || !p.button.gameObject.activeInHierarchy) continue;
                SetPillOn(p, true); _gOn.Add(p);
                AddTarget((RectTransform)p.button.transform);
            }
            if (rects != null) foreach (var r in rects)
            {
                if (r && r.gameObject.activeInHierarchy) AddTarget(r);
            }
            // Halos and pulses still apply when no tag was built; only the label steps are
            // skipped.
            if (!_gTag) return;
            _gTag.gameObject.SetActive(_gTargets.Count > 0);
            _gTag.SetAsLastSibling();                              // always readable above the targets
            // bring the first target into view
            if (_gTargets.Count > 0) ScrollIntoView(_gTargets[0]);
            // Example: two targets give the multi label; one rect with pills null and key "pick"
            // also counts as multi; the same single rect with key "pick*" gets the single-target
            // label.
            bool multi = _gTargets.Count > 1 || (rects != null && rects.Length > 0 && pills == null && !key.EndsWith("*"));
            if (_gTagText) SetText(_gTagText, multi ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
        }

        private void AddTarget(RectTransform t)
        {
            // No duplicate check here, so a rect passed twice is listed twice and both entries
            // receive the halo and lift.
            _gTargets.Add(t);
            // Halo = ring drawn just outside the card. Parented to the card + ignoreLayout
            // so it pins to the card's own rect and keeps its pivot/anchors.
            if (!_gHalos.TryGetValue(t, out var halo) || !halo)
            {
                var rt = UiRect("Guide Halo", t, false);
                halo = Get<Image>(rt.gameObject);
                rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
                rt.pivot = new Vector2(.5f, .5f);
                // Stretching to the parent with offsets of 7 makes the ring extend 7 units past
                // every edge of the card.
                rt.offsetMin = new Vector2(-7f, -7f); rt.offsetMax = new Vector2(7f, 7f); // frame DRAWN OUTSIDE the card
                Get<LayoutElement>(rt.gameObject).ignoreLayout = true;
                halo.sprite = StrokeSprite(4f);
                halo.type = Image.Type.Sliced; halo.pixelsPerUnitMultiplier = 2f;
                halo.color = CHalo;     // only the alpha is pulsed later — RGB stays as authored
                halo.raycastTarget = false;       // the Sliced sprite must not eat cell taps
                _gHalos[t] = halo;
            }
            halo.gameObject.SetActive(true);
            // Last sibling draws the ring above the card's other children.
            halo.transform.SetAsLastSibling();
            // Lift the target's own graphics above the panel so the card stays readable
            if (!_gFront.TryGetValue(t, out var c) || !c)
            {
                c = t.GetComponent<Canvas>();                          // rebuilt panels may already carry one
                // A new nested Canvas needs its own GraphicRaycaster or the buttons under it stop
                // receiving pointer events.
                if (!c) { c = t.gameObject.AddComponent<Canvas>(); t.gameObject.AddComponent<GraphicRaycaster>(); }
                _gFront[t] = c;
            }
            // Reapplied every time because Hint turns overrideSorting off when it clears targets.
            c.overrideSorting = true; c.sortingOrder = canvasSortingOrder + 30;
        }

        // Scroll just enough so the target AND its tag sit inside the viewport, with a tag-sized
        // breathing pad. World-space math — works whatever the content's pivot/anchors/sizeDelta are.
        // Called once per Hint, never per-frame (that would fight the player's own dragging).
        private void ScrollIntoView(RectTransform t)
        {
            // Only the nearest ScrollRect ancestor is moved; a target outside any scroll view, or
            // one with no viewport or content set, is left as is.
            var sr = t.GetComponentInParent<ScrollRect>();
            if (!sr || !sr.viewport || !sr.content) return;
            Canvas.ForceUpdateCanvases();                          // makes this safe to call right after Rebuild()
            // World corners come in the order bottom-left, top-left, top-right, bottom-right, so
            // index 1 is the top edge and index 0 the bottom.
            sr.viewport.GetWorldCorners(_gc1);
            t.GetWorldCorners(_gc2);
            // Example: viewport top at 500, target top at 480, pad 46 gives 526 > 500, so delta =
            // -26 and the content moves down by 26.
            float pad = 46f * (_uiRoot ? _uiRoot.lossyScale.y : 1f);  // tag height + worst-case bob in world units
            float delta = 0f;
            if (_gc2[1].y + pad > _gc1[1].y) delta = _gc1[1].y - (_gc2[1].y + pad);        // sticks out above → move content down
            else if (_gc2[0].y - pad < _gc1[0].y) delta = _gc1[0].y - (_gc2[0].y - pad);   // sticks out below → move content up
            if (Mathf.Approximately(delta, 0f)) return;
            // Stopping inertia first keeps any leftover fling velocity from carrying the content
            // away from the new position.
            sr.StopMovement();
            var p = sr.content.position;   // world-space shift
            sr.content.position = new Vector3(p.x, p.y + delta, p.z);
            // Re-assigning the clamped normalized position pulls the content back inside the
            // scroll range if the shift overshot an end.
            sr.verticalNormalizedPosition = Mathf.Clamp01(sr.verticalNormalizedPosition);
        }

        private void StepGuide()
        {
            if (_gTargets.Count == 0) return;
            // Unscaled time keeps the pulse running while timeScale is zero; 5.5 rad/s gives a
            // period of about 1.14 s.
            float bob = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 5.5f);   // 0..1 pulse
            // halos breathe in alpha, the picks themselves pulse in scale
            foreach (var t in _gTargets)
                if (t && _gHalos.TryGetValue(t, out var h) && h)
                    h.color = new Color(CHalo.r, CHalo.g, CHalo.b, 0.7f + 0.3f * bob);  // alpha control, RGB stays as authored
            foreach (var p in _gOn)
                if (p != null && p.button) p.button.transform.localScale = Vector3.one * (1f + 0.05f * bob);

            if (!_gTag) return;
            var pill = _gTargets[0];
            // The tag follows the first target, so it hides while that target is inactive and
            // reappears once it is active again.
            if (!pill || !pill.gameObject.activeInHierarchy) { _gTag.gameObject.SetActive(false); return; }
            if (!_gTag.gameObject.activeSelf) _gTag.gameObject.SetActive(true);
            // tag hangs centred over the span from the first to the last target and bobs gently
            var last = _gTargets[_gTargets.Count - 1] ? _gTargets[_gTargets.Count - 1] : pill;
            pill.GetWorldCorners(_gc1);
            last.GetWorldCorners(_gc2);
            // Example: first card's left edge at x=100 and last card's right edge at x=300 put the
            // tag at x=200, on the first card's top edge.
            var top = new Vector3((_gc1[1].x + _gc2[2].x) * .5f, _gc1[1].y, 0f);
            float scale = _uiRoot ? _uiRoot.lossyScale.y : 1f;
            // Raised 6 to 11 canvas units above the top edge, converted to world units by the root
            // scale.
            _gTag.position = top + Vector3.up * ((6f + 5f * bob) * scale);
        }

        /* ====================  ASSETS  ==================== */

        private T Own<T>(T obj) where T : UnityEngine.Object
        {
            // Null or destroyed objects are passed back unchanged and not recorded.
            if (!obj) return obj;
            // DontSave keeps generated assets out of saved scenes, and _owned keeps a reference to
            // each one.
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        private static Color Hex(string h, float a = 1f)
        {
            ColorUtility.TryParseHtmlString("#" + h, out var c);
            // The alpha argument always replaces any alpha in the hex string.
            c.a = a;
            return c;
        }

        /// <summary>
        /// Scales rather than replaces alpha: alpha 0.8 faded by 0.5 becomes 0.4.
        /// </summary>
        private static Color Fade(Color c, float a) { c.a *= a; return c; }

        /// <summary>
        /// The RGBA hex string serves as a cache-key suffix, so each distinct color gets its own
        /// material.
        /// </summary>
        private static string Key(Color c) => ColorUtility.ToHtmlStringRGBA(c);

        private static string P(string s) => Utilities.TextRenderSystem.MultiLangText.Process(s);

        private T Persist<T>(string key, Func<T> make) where T : UnityEngine.Object
        {
            // A hit must be of type T and still alive; a destroyed entry fails the check and is
            // rebuilt under the same key.
            if (_assets.TryGetValue(key, out var cached) && cached is T hit && hit) return hit;
            var made = Own(make());
            _assets[key] = made;
            return made;
        }

        private Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border = 0f)
        {
            if (_assets.TryGetValue(key, out var cached) && cached is Sprite hit && hit) return hit;
            var tex = makeTex();
            // Centre pivot, 100 pixels per unit and one border width on all four sides, which
            // Sliced images use to keep the edges unstretched.
            var sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(.5f, .5f), 100f, 0u,
                SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            sprite.name = key;
            // Texture and sprite are both owned, but only the sprite is stored under the key.
            Own(tex);
            _assets[key] = Own(sprite);
            return sprite;
        }

        private Mesh SphereMesh => Persist<Mesh>("mesh_sphere", () => BuildSphere(64, 40, false));
        private Mesh DomeMesh => Persist<Mesh>("mesh_dome", () => BuildSphere(48, 24, true));
        private Mesh QuadMesh => Persist<Mesh>("mesh_quad", BuildQuad);
        private Mesh ConeMesh => Persist<Mesh>("mesh_cone", BuildCone);
        private Mesh BoxMesh => Persist<Mesh>("mesh_glassbox", () => RoundBox(1f, 1f, 1f, 0.12f));
        /// <summary>
        /// Profile runs centre, bottom rim, top rim, centre, giving a bottom cap, a wall and a top
        /// cap of radius 0.5 and height 1.
        /// </summary>
        private Mesh CylMesh => Persist<Mesh>("mesh_cyl", () => Lathe("IsoCylinder", new[]
        {
            new Vector2(0f, -.5f), new Vector2(.5f, -.5f), new Vector2(.5f, .5f), new Vector2(0f, .5f)
        }, 48));
        /// <summary>
        /// Profile goes out along the underside to the rim at radius 0.5, then back in slightly
        /// higher, so the pan has thickness.
        /// </summary>
        private Mesh PanMesh => Persist<Mesh>("mesh_pan", () => Lathe("IsoPan", new[]
        {
            new Vector2(0f, 0f), new Vector2(.3f, .015f), new Vector2(.44f, .09f), new Vector2(.5f, .2f),
            new Vector2(.47f, .205f), new Vector2(.41f, .11f), new Vector2(.28f, .05f), new Vector2(0f, .035f)
        }, 64));

        // revolve a (radius, height) profile around the Y axis; each profile segment gets its own flat-normal band
        private static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            var verts = new List<Vector3>();
            var normals = new List<Vector3>();
            var tris = new List<int>();
            for (int i = 0; i < prof.Length - 1; i++)
            {
                Vector2 p0 = prof[i], p1 = prof[i + 1];
                Vector2 dir = p1 - p0;
                // Rotating the segment direction by -90° gives the outward normal: segment
                // (0.5,-0.5) to (0.5,0.5) has dir (0,1) and normal (1,0); the bottom cap's dir
                // (0.5,0) gives (0,-1).
                Vector2 n2 = new Vector2(dir.y, -dir.x).normalized;
                // Each band gets its own vertices so normals do not blend across bands, which
                // keeps hard edges between cap and wall.
                int start = verts.Count;
                // seg+1 columns: the last repeats the first at 2π so the seam closes without
                // wrapping indices.
                for (int s = 0; s <= seg; s++)
                {
                    float ang = (float)s / seg * Mathf.PI * 2f;
                    float cos = Mathf.Cos(ang), sin = Mathf.Sin(ang);
                    verts.Add(new Vector3(p0.x * cos, p0.y, p0.x * sin));
                    verts.Add(new Vector3(p1.x * cos, p1.y, p1.x * sin));
                    var n = new Vector3(n2.x * cos, n2.y, n2.x * sin);
                    normals.Add(n);
                    normals.Add(n);
                }
                for (int s = 0; s < seg; s++)
                {
                    // Vertices come in pairs per column: a is p0 and a+1 is p1 at column s, and b
                    // is the same pair one column on.
                    int a = start + s * 2, b = a + 2;
                    tris.Add(a); tris.Add(a + 1); tris.Add(b + 1);
                    tris.Add(a); tris.Add(b + 1); tris.Add(b);
                }
            }
            var mesh = new Mesh { name = meshName };
            mesh.SetVertices(verts);
            mesh.SetNormals(normals);
            mesh.SetTriangles(tris, 0);
            // Only positions, normals and triangles are set; the mesh has no UVs.
            mesh.RecalculateBounds();
            return mesh;
        }

        private Texture2D GlowTex => Persist<Texture2D>("tex_glow", () => BuildGlowTexture(96));

        private Material LineMat => Persist<Material>("mat_line", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoLine" });

        private static Material LitBase()
        {
            var shader = LabShaders.Find("Universal Render Pipeline/Lit");
            // Falls back to the built-in Standard shader when URP Lit is not found.
            if (!shader) shader = LabShaders.Find("Standard");
            return new Material(shader);
        }

        private static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            // Both color properties are set so the call works on whichever shader the material
            // ended up with.
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        private static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty(EmissionId)) return;
            // Emission renders only with this keyword; GI flags set to None keep it from feeding
            // global illumination.
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }

        private static void MakeTransparent(Material mat, bool additive = false)
        {
            // In URP, _Surface 1 means transparent and _Blend 2 means additive, 0 alpha blending.
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", (float)(additive ? BlendMode.One : BlendMode.OneMinusSrcAlpha));
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)BlendMode.OneMinusSrcAlpha);
            // Transparent surfaces stop writing depth so objects behind them still draw.
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            // 3000 is Unity's Transparent render queue.
            mat.renderQueue = 3000;
        }

        private Material Lit(string key, Color c, float smooth, float metal, Color emission)
        {
            // Color is applied only when the material is first built under this key; Polish
            // re-applies smoothness, metallic and emission on every call.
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

        // cached materials may carry stale values — bring them back in line with the request
        private static Material Polish(Material m, float smooth, float metal, Color emission)
        {
            if (!m) return m;
            if (m.HasProperty("_Smoothness") && !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth)) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic") && !Mathf.Approximately(m.GetFloat("_Metallic"), metal)) m.SetFloat("_Metallic", metal);
            // Emission is compared exactly, and SetEmission also re-enables the keyword.
            if (m.HasProperty(EmissionId) && m.GetColor(EmissionId) != emission) SetEmission(m, emission);
            return m;
        }

        private Material Glass(string key, Color c, float smooth, Color emission)
        {
            // Unlike Lit this is not polished, so once a key exists, later arguments for it have
            // no effect.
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

        private Material Unlit(string key, Color c, bool additive, Texture tex, bool transparent = true)
        {
            return Persist<Material>("mat_" + key, () =>
            {
                var m = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = key };
                if (transparent) MakeTransparent(m, additive);
                if (tex)
                {
                    // Assigned to both texture slots to cover URP and legacy property names.
                    if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
                }
                SetColor(m, c);
                return m;
            });
        }

        /// <summary>
        /// Additive glow-textured material; the color hex in the key gives each color its own
        /// cached material.
        /// </summary>
        private Material Halo(Color c) => Unlit("halo_" + Key(c), c, true, GlowTex, true);
        private Material RingMat(Color c) => Unlit("ring_" + Key(c), c, false, null, true);
        private Material RingGlowMat(Color c) => Unlit("ringglow_" + Key(c), c, true, null, true);

        private void Tint(Renderer r, Color c, Color emission = default)
        {
            if (!r) return;
            // A property block overrides colors per renderer while it keeps sharing the cached
            // material, so no material instances are created.
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            // Reading the current block first keeps any other overrides already set on this
            // renderer.
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            // Emission is always written; the default argument is transparent black, which clears
            // any earlier emission.
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// Same as Tint but leaves emission untouched, for renderers such as glow quads.
        /// </summary>
        private void TintColor(Renderer r, Color c)
        {
            if (!r) return;
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            r.SetPropertyBlock(_mpb);
        }

        /* ====================  SCENE OBJECTS  ==================== */

        // keep = reuse the n-th saved child of that name (n = how often this name was asked for under this parent)
        private GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // The slot key pairs the parent's instance id with the name; each call bumps the
            // count, so three "Ring" calls under one parent map to the first, second and third
            // saved "Ring" children.
            string slot = parent.GetInstanceID() + "/" + objName;
            _occ.TryGetValue(slot, out int index);
            _occ[slot] = index + 1;
            if (keep)
            {
                int seen = 0;
                foreach (Transform child in parent)
                {
                    // DontSave children, made with keep false, are skipped so transient objects
                    // never stand in for saved ones.
                    if (child.name != objName || (child.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    // _fresh false tells the caller the object already existed and its setup
                    // should be left alone.
                    if (seen++ == index) { _fresh = false; return child.gameObject; }
                }
            }
            var go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            // Layer 5 is Unity's built-in UI layer.
            go.layer = ui ? 5 : _layer;
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            // Only saved objects mark the scene as changed.
            if (keep) _sceneChanged = true;
            // _fresh is overwritten by the next Make, so callers must read it straight after this
            // returns.
            _fresh = true;
            return go;
        }

        private static T Get<T>(GameObject go) where T : Component
        {
            var c = go.GetComponent<T>();
            return c ? c : go.AddComponent<T>();
        }

        private GameObject Node(string objName, Transform parent, bool keep = true) => Make(objName, parent, false, keep);

        private MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat, Vector3 scale, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            // Captured before anything else can call Make and overwrite the flag.
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            // Reused objects keep their existing scale, mesh and material; only the components are
            // ensured.
            if (!fresh) return mr;
            go.transform.localScale = scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        private MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            // The material factory is invoked only for fresh objects, so reused balls never look
            // up or build a material.
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        private Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            bool fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (fresh)
            {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                // Example: alpha 1 with glowStrength 1 gives 0.85; glowStrength 2 gives 1.7,
                // clamped to 1. The halo material is keyed on this final color.
                mr.sharedMaterial = Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            // Registered on every call, reused or fresh.
            _billboards.Add(go.transform);
            return go.transform;
        }

        private Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            var root = Node(objName, parent, keep).transform;
            // Every electron shares the "electron" material; its own color comes from ColorBall's
            // property-block tint.
            var body = Ball(root, "Body", radius, () => Lit("electron", Hex("4dabf7"), 0.7f, 0.02f, Hex("1c7ed6") * 0.9f), keep);
            var glow = Glow(root, Hex("ffffff", 0.75f), radius * 6.5f, "Glow", keep);
            var ball = new Ball3 { root = root, body = body, glow = glow, glowR = glow.GetComponent<MeshRenderer>(), size = radius };
            ColorBall(ball, c, 1f);
            return ball;
        }

        private void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            // Body color lerps from black to c with t = 0.25 + 0.75·bright, so bright 1 gives full
            // c and bright 0 gives a quarter of it; emission scales with bright and glowStrength.
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)), c * (0.55f * bright * glowStrength));
            // Glow alpha is 0.55·bright·glowStrength, clamped to 0..1.
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }
    }
}
