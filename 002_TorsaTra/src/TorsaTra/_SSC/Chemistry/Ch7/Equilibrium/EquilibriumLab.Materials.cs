/*
 * Builds and caches the lab's generated visuals, and runs a guide highlight that points the user
 * at UI controls. PointAll clears the previous highlight, then marks dock pills and panel rects
 * through AddTarget, which attaches a cached halo and raises the target's sorting. StepGuide runs
 * each frame: it animates the pulse, positions the floating tag, and calls RevealTarget to scroll
 * the targets into view. Meshes, textures and materials are built once per string key through
 * Persist, which marks each as DontSave and records it in _owned. Make reuses an existing child by
 * name and call count, and sets _fresh so callers know whether to configure the object.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Chemistry.Ch7.Equilibrium
{
    public partial class EquilibriumLab : MonoBehaviour
    {
        /// <summary>
        /// True when t or any ancestor, inactive ones included, has a RectMask2D, meaning the rect
        /// sits inside a clipped scroll area.
        /// </summary>
        static bool InScroll(Transform t)
        {
            return t && t.GetComponentInParent<RectMask2D>(true);
        }

        /// <summary>
        /// Keep the old first target so the scroll reveal below starts only when the first
        /// highlighted rect actually changes.
        /// </summary>
        void PointAll(Pill[] dock, RectTransform[] panel)
        {
            var first = _gTargets.Count > 0 ? _gTargets[0] : null;
            // Undo the previous highlight: StepGuide pulses pill scale, so each scale is reset to
            // one here.
            foreach (var p in _gOn)
            {
                if (p == null || !p.button) continue;
                SetPillOn(p, false);
                p.button.transform.localScale = Vector3.one;
            }

            _gOn.Clear();
            foreach (var g in _gTargets)
            {
                if (!g) continue;
                g.localScale = Vector3.one;
                if (_gHalos.TryGetValue(g, out var halo) && halo) halo.gameObject.SetActive(false);
                // The Canvas component is left in place; only its sorting override is switched
                // off, so the rect falls back to its parent's draw order.
                var owned = g.GetComponent<Canvas>();
                if (owned) owned.overrideSorting = false;
            }

            _gTargets.Clear();

            // When muted, the old highlight is cleared and nothing new is marked.
            if (_gMute)
            {
                if (_gTag) _gTag.gameObject.SetActive(false);
                return;
            }

            if (dock != null)
                foreach (var pill in dock)
                {
                    // Pills whose button object is inactive are skipped, so hidden dock entries
                    // are never pointed at.
                    if (pill == null || !pill.button || !pill.button.gameObject.activeSelf) continue;
                    SetPillOn(pill, true);
                    _gOn.Add(pill);
                    AddTarget((RectTransform)pill.button.transform);
                }

            if (panel != null)
                foreach (var t in panel)
                    if (t) AddTarget(t);

            var first2 = _gTargets.Count > 0 ? _gTargets[0] : null;
            // A scroll reveal is only needed when the new first target sits inside a masked area;
            // _gRevealT gives RevealTarget 0.9 seconds of unscaled time.
            if (first2 != first && first2 && InScroll(first2) && Application.isPlaying)
            {
                _gReveal = first2;
                _gRevealT = 0.9f;
            }

            if (!_gTag) return;
            // The tag shows only in play mode and only with at least one target. SetAsLastSibling
            // draws it after its siblings.
            _gTag.gameObject.SetActive(_gTargets.Count > 0 && Application.isPlaying);
            _gTag.SetAsLastSibling();
            if (Application.isPlaying)
            {
                var c = _gTag.GetComponent<Canvas>();
                if (!c) c = _gTag.gameObject.AddComponent<Canvas>();
                c.overrideSorting = true; // above both the glow and anything the pointed-to panel raised itself
                // Targets use +40, so +41 keeps the tag drawn above them.
                c.sortingOrder = canvasSortingOrder + 41;
            }

            // The prompt changes between a singular and a plural wording depending on whether one
            // target or several are marked.
            if (_gTagText)
                SetText(_gTagText, _gTargets.Count > 1 ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
        }

        /// <summary>
        /// Each rect gets one halo, made on first use and kept in _gHalos. A halo that was
        /// destroyed is rebuilt.
        /// </summary>
        void AddTarget(RectTransform t)
        {
            _gTargets.Add(t);
            if (!_gHalos.TryGetValue(t, out var halo) || !halo)
            {
                var h = UiRect("Guide Halo", t, false);
                halo = Get<Image>(h.gameObject);
                h.anchorMin = Vector2.zero;
                h.anchorMax = Vector2.one;
                h.pivot = new Vector2(0.5f, 0.5f);
                // Stretches the halo to the target's rect, plus 8 units on every side, so the
                // sliced stroke frames the target.
                h.offsetMin = new Vector2(-8f, -8f);
                h.offsetMax = new Vector2(8f, 8f);
                // ignoreLayout stops a layout group on the target from moving or resizing the
                // halo.
                Get<LayoutElement>(h.gameObject).ignoreLayout = true;
                halo.sprite = StrokeSprite(8f);
                halo.type = Image.Type.Sliced;
                halo.pixelsPerUnitMultiplier = 2f;
                halo.color = CHalo;
                halo.raycastTarget = false;
                _gHalos[t] = halo;
            }

            halo.gameObject.SetActive(true);
            halo.transform.SetAsLastSibling();
            // Outside play mode, or inside a masked scroll area, the target keeps its normal draw
            // order and only gets the halo.
            if (!Application.isPlaying || InScroll(t)) return;
            var c = t.GetComponent<Canvas>();
            if (!c)
            {
                c = t.gameObject.AddComponent<Canvas>();
                // A canvas that sets its own sorting needs its own GraphicRaycaster, or the raised
                // control would stop receiving clicks.
                t.gameObject.AddComponent<GraphicRaycaster>();
            }

            c.overrideSorting = true;
            c.sortingOrder = canvasSortingOrder + 40;
        }

        /// <summary>
        /// Eases the ScrollRect that holds _gReveal so that every target in that same scroll view
        /// is visible, with a 34-unit margin. It runs until _gRevealT, counted down in unscaled
        /// time, reaches zero.
        /// </summary>
        void RevealTarget()
        {
            if (!_gReveal || _gRevealT <= 0f) return;
            _gRevealT -= Time.unscaledDeltaTime;
            var scroll = _gReveal.GetComponentInParent<ScrollRect>();
            if (!scroll || !scroll.content || !scroll.viewport || !_gReveal.gameObject.activeInHierarchy) return;
            var vp = scroll.viewport.rect;
            var c = GCorners3;
            // lo and hi collect the lowest bottom and highest top of the targets, in
            // viewport-local space. Corner 0 is bottom-left and corner 1 is top-left.
            float lo = float.MaxValue, hi = float.MinValue;
            foreach (var g in _gTargets)
            {
                if (!g || !g.gameObject.activeInHierarchy || g.GetComponentInParent<ScrollRect>() != scroll) continue;
                g.GetWorldCorners(c);
                lo = Mathf.Min(lo, scroll.viewport.InverseTransformPoint(c[0]).y);
                hi = Mathf.Max(hi, scroll.viewport.InverseTransformPoint(c[1]).y);
            }

            // lo > hi means no target lay in this scroll view, so there is nothing to reveal.
            if (lo > hi) return;
            var shift = 0f;
            // If the span is too tall for the viewport minus both margins, or pokes above the top
            // margin, align its top. Otherwise align its bottom if it falls below. Example:
            // viewport y from -200 to 200, targets' top at 250, so shift = 250 - 166 = 84.
            if (hi - lo > vp.height - 68f || hi > vp.yMax - 34f) shift = hi - (vp.yMax - 34f);
            else if (lo < vp.yMin + 34f) shift = lo - (vp.yMin + 34f);
            var p = scroll.content.anchoredPosition;
            // Clamps the content position to the scrollable range, from 0 to content height minus
            // viewport height, never below zero.
            var max = Mathf.Max(0f, scroll.content.rect.height - vp.height);
            var target = Mathf.Clamp(p.y - shift, 0f, max);
            // Zeroing velocity stops the ScrollRect's inertia from fighting the eased move.
            scroll.velocity = Vector2.zero;
            // Frame-rate independent easing: at dt ≈ 0.0167 the step covers 1 - e^-0.167 ≈ 15% of
            // the remaining distance.
            p.y = Mathf.Lerp(p.y, target, 1f - Mathf.Exp(-10f * Time.unscaledDeltaTime));
            scroll.content.anchoredPosition = p;
        }

        void StepGuide()
        {
            RevealTarget();
            var t = Time.unscaledTime;
            // pulse runs from 0 to 1 with a period of 2π/5.5 ≈ 1.14 seconds, shared by the halo
            // alpha (0.75 to 1) and the pill scale (1 to 1.05).
            var pulse = 0.5f + 0.5f * Mathf.Sin(t * 5.5f);
            foreach (var g in _gTargets)
                if (g && _gHalos.TryGetValue(g, out var halo) && halo)
                    halo.color = new Color(CHalo.r, CHalo.g, CHalo.b, 0.75f + 0.25f * pulse);
            foreach (var p in _gOn)
                if (p != null && p.button) p.button.transform.localScale = Vector3.one * (1f + 0.05f * pulse);

            if (!_gTag || !_gTag.gameObject.activeSelf) return;
            // The tag follows the first target, so it hides when that target is missing or
            // inactive.
            if (_gTargets.Count == 0 || !_gTargets[0] || !_gTargets[0].gameObject.activeInHierarchy)
            {
                _gTag.gameObject.SetActive(false);
                return;
            }

            var tp = _gTargets[0];
            var corners = GCorners;
            tp.GetWorldCorners(corners);
            var mask = tp.GetComponentInParent<RectMask2D>();
            var vis = true;
            if (mask)
            {
                var mc = GCorners2;
                ((RectTransform)mask.transform).GetWorldCorners(mc);
                // The tag counts as visible while the first target's top edge lies within the
                // mask's vertical bounds, with 1 unit of slack above.
                vis = corners[1].y <= mc[1].y + 1f && corners[1].y >= mc[0].y;
            }

            // Alpha is changed through the CanvasRenderers, and only when visibility flips, so the
            // tag object stays active and keeps being positioned.
            if (_gTagShown != vis)
            {
                _gTagShown = vis;
                foreach (var g in _gTag.GetComponentsInChildren<Graphic>(true))
                    g.canvasRenderer.SetAlpha(vis ? 1f : 0f);
            }

            // GCorners2 is reused here. The mask corners are no longer needed once vis has been
            // computed.
            var last = _gTargets[_gTargets.Count - 1] ? _gTargets[_gTargets.Count - 1] : tp;
            var lc = GCorners2;
            last.GetWorldCorners(lc);
            // Horizontally centred between the first target's top-left and the last target's
            // top-right corner, at the first target's top edge.
            var anchor = new Vector3((corners[1].x + lc[2].x) * 0.5f, corners[1].y, 0f);
            var s = _uiRoot ? _uiRoot.lossyScale.y : 1f;
            // The 6 to 11 unit lift is multiplied by the UI root's scale, so it stays constant in
            // UI units.
            _gTag.position = anchor + Vector3.up * ((6f + 5f * pulse) * s);
        }

        /// <summary>
        /// Marks a generated asset DontSave and records it in _owned. A null or destroyed object is
        /// returned untouched and not recorded.
        /// </summary>
        T Own<T>(T obj) where T : UnityEngine.Object
        {
            if (!obj) return obj;
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        /// <summary>
        /// The alpha argument always replaces any alpha given in the hex string. The parse result
        /// is not checked.
        /// </summary>
        static Color Hex(string h, float a = 1f)
        {
            ColorUtility.TryParseHtmlString("#" + h, out var c);
            c.a = a;
            return c;
        }

        static Color Fade(Color c, float a)
        {
            c.a *= a;
            return c;
        }

        /// <summary>
        /// RGBA hex, so colour-keyed materials differ per 8-bit colour and alpha. Colours equal at
        /// that precision share one material.
        /// </summary>
        static string Key(Color c)
        {
            return ColorUtility.ToHtmlStringRGBA(c);
        }

        static string P(string s)
        {
            return MultiLangText.Process(s);
        }

        /// <summary>
        /// Returns the cached object only when it has type T and has not been destroyed. Otherwise
        /// make runs, and its result is owned and stored under key, replacing any stale entry.
        /// </summary>
        T Persist<T>(string key, Func<T> make) where T : UnityEngine.Object
        {
            if (_assets.TryGetValue(key, out var o) && o is T t && t) return t;
            return (T)(_assets[key] = Own(make()));
        }

        Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border = 0f)
        {
            if (_assets.TryGetValue(key, out var o) && o is Sprite s && s) return s;
            var tex = makeTex();
            // Centre pivot, 100 pixels per unit, and the same border on all four sides, so the
            // sprite can be drawn nine-sliced. The texture is owned alongside the sprite.
            var sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f,
                0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            sprite.name = key;
            Own(tex);
            return (Sprite)(_assets[key] = Own(sprite));
        }

        Mesh SphereMesh => Persist("mesh_sphere", () => BuildSphere(64, 40, false));
        Mesh AtomMesh => Persist("mesh_atom", () => BuildSphere(32, 20, false));
        Mesh DomeMesh => Persist("mesh_dome", () => BuildSphere(48, 24, true));
        Mesh QuadMesh => Persist("mesh_quad", BuildQuad);
        Mesh ConeMesh => Persist("mesh_cone", BuildCone);
        Mesh BoxMesh => Persist("mesh_glassbox", () => RoundBox(1f, 1f, 1f, 0.12f));

        /// <summary>
        /// Profile points are (radius, height): a radius-0.5, height-1 cylinder centred on the
        /// origin, with flat caps closed to the axis.
        /// </summary>
        Mesh CylMesh =>
            Persist("mesh_cyl", () => Lathe("IsoCylinder", new[]
            {
                new Vector2(0f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 0.5f)
            }, 48));

        /// <summary>
        /// The profile runs out along the outer surface to the rim, then back in along the inner
        /// surface.
        /// </summary>
        Mesh PanMesh => Persist("mesh_pan", () => Lathe("IsoPan", new[]
        {
            new Vector2(0f, 0f), new Vector2(0.3f, 0.015f), new Vector2(0.44f, 0.09f), new Vector2(0.5f, 0.2f),
            new Vector2(0.47f, 0.205f), new Vector2(0.41f, 0.11f), new Vector2(0.28f, 0.05f), new Vector2(0f, 0.035f)
        }, 64));

        /// <summary>
        /// Revolves a 2D profile of (radius, y) points around the Y axis in seg steps. Each profile
        /// edge becomes its own band, e.g. the 4-point cylinder gives 3 bands × 49 × 2 = 294
        /// vertices. A profile with fewer than two points yields an empty mesh.
        /// </summary>
        static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            var v = new List<Vector3>();
            var n = new List<Vector3>();
            var t = new List<int>();
            for (var i = 0; i < prof.Length - 1; i++)
            {
                var a = prof[i];
                var b = prof[i + 1];
                var d = b - a;
                // The edge direction is rotated a quarter turn to give one normal per band, so
                // shading is flat across each band and creased between bands.
                var no = new Vector2(d.y, -d.x).normalized;
                var start = v.Count;
                // seg + 1 steps so the last column repeats the first at 2π, closing the seam with
                // duplicated vertices.
                for (var s = 0; s <= seg; s++)
                {
                    float ang = s / (float)seg * Mathf.PI * 2f;
                    float cos = Mathf.Cos(ang), sin = Mathf.Sin(ang);
                    v.Add(new Vector3(a.x * cos, a.y, a.x * sin));
                    v.Add(new Vector3(b.x * cos, b.y, b.x * sin));
                    var wn = new Vector3(no.x * cos, no.y, no.x * sin);
                    n.Add(wn);
                    n.Add(wn);
                }

                // Vertices sit in pairs (a, b) per angle step: q and q+1 are the current column, r
                // and r+1 the next. Each quad becomes two triangles.
                for (var s = 0; s < seg; s++)
                {
                    var q = start + s * 2;
                    var r = q + 2;
                    t.Add(q);
                    t.Add(q + 1);
                    t.Add(r + 1);
                    t.Add(q);
                    t.Add(r + 1);
                    t.Add(r);
                }
            }

            var m = new Mesh { name = meshName };
            m.SetVertices(v);
            m.SetNormals(n);
            m.SetTriangles(t, 0);
            m.RecalculateBounds();
            return m;
        }

        Texture2D GlowTex => Persist("tex_glow", () => BuildGlowTexture(96));

        Material LineMat => Persist("mat_line",
            () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoLine" });

        /// <summary>
        /// Prefers the URP Lit shader and falls back to Standard when it is not found.
        /// </summary>
        static Material LitBase()
        {
            var sh = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!sh) sh = LabShaders.Find("Standard");
            return new Material(sh);
        }

        /// <summary>
        /// Writes both colour properties that exist, so the same call works on URP and legacy
        /// shaders.
        /// </summary>
        static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        /// <summary>
        /// Does nothing on shaders without an emission colour. Global illumination flags are
        /// cleared so the emission only affects the material itself.
        /// </summary>
        static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty(EmissionId)) return;
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }

        /// <summary>
        /// URP surface 1 is transparent; blend 2 is additive and 0 is alpha. Additive output adds
        /// the source instead of blending over the destination. Depth writes are off, and the queue
        /// moves to Transparent.
        /// </summary>
        static void MakeTransparent(Material mat, bool additive)
        {
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend"))
                mat.SetFloat("_DstBlend",
                    (float)(additive ? UnityEngine.Rendering.BlendMode.One : UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha));
            if (mat.HasProperty("_SrcBlendAlpha"))
                mat.SetFloat("_SrcBlendAlpha", (float)UnityEngine.Rendering.BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha"))
                mat.SetFloat("_DstBlendAlpha", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        }

        /// <summary>
        /// The material is built once per key, but Polish re-applies smoothness, metallic and
        /// emission on every call, so the latest arguments win for those. The colour keeps its
        /// value from creation.
        /// </summary>
        Material Lit(string key, Color c, float smooth, float metal = 0f, Color emission = default)
        {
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

        /// <summary>
        /// Each value is written only when it differs, so repeated calls with the same arguments
        /// leave the material untouched.
        /// </summary>
        static Material Polish(Material m, float smooth, float metal, Color emission)
        {
            if (!m) return m;
            if (m.HasProperty("_Smoothness") && !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth))
                m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic") && !Mathf.Approximately(m.GetFloat("_Metallic"), metal))
                m.SetFloat("_Metallic", metal);
            if (m.HasProperty(EmissionId) && m.GetColor(EmissionId) != emission) SetEmission(m, emission);
            return m;
        }

        /// <summary>
        /// Cached by key alone: later calls with the same key return the first material whatever
        /// colour or smoothness they pass.
        /// </summary>
        Material Glass(string key, Color c, float smooth, Color emission = default)
        {
            return Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                MakeTransparent(m, false);
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Back);
                SetEmission(m, emission);
                return m;
            });
        }

        /// <summary>
        /// Also cached by key alone. The texture is set on both the URP and the legacy main-texture
        /// slot.
        /// </summary>
        Material Unlit(string key, Color c, bool additive, Texture tex, bool transparent = true)
        {
            return Persist("mat_" + key, () =>
            {
                var m = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = key };
                if (transparent) MakeTransparent(m, additive);
                if (tex)
                {
                    if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
                }

                SetColor(m, c);
                return m;
            });
        }

        /// <summary>
        /// Additive, textured with the shared glow texture, with one material per distinct colour.
        /// </summary>
        Material Halo(Color c)
        {
            return Unlit("halo_" + Key(c), c, true, GlowTex);
        }

        Material RingMat(Color c)
        {
            return Unlit("ring_" + Key(c), c, false, null);
        }

        Material RingGlowMat(Color c)
        {
            return Unlit("ringglow_" + Key(c), c, true, null);
        }

        /// <summary>
        /// A property block overrides colours on this renderer only, so the shared cached material
        /// is unchanged. Reading the block first keeps any other overrides already set.
        /// </summary>
        void Tint(Renderer r, Color c, Color emission)
        {
            if (!r) return;
            _mpb ??= new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            _mpb.SetColor(EmissionId, emission);
            r.SetPropertyBlock(_mpb);
        }

        void TintColor(Renderer r, Color c)
        {
            if (!r) return;
            _mpb ??= new MaterialPropertyBlock();
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(ColorId, c);
            _mpb.SetColor(LegacyColorId, c);
            r.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// Returns a child of parent called objName. With keep, the Nth call for the same parent
        /// and name reuses the Nth saved child with that name, counting from zero. If none matches,
        /// a new one is created. _fresh must be read right after this call, before any other Make.
        /// </summary>
        GameObject Make(string objName, Transform parent, bool ui, bool keep = true)
        {
            // The instance ID makes the occurrence counter separate for each parent.
            var key = parent.GetInstanceID() + "/" + objName;
            _occ.TryGetValue(key, out var occ);
            _occ[key] = occ + 1;
            if (keep)
            {
                var idx = 0;
                foreach (Transform child in parent)
                {
                    if (child.name != objName) continue;
                    // DontSave children are never matched, so throwaway objects from keep = false
                    // calls are never reused.
                    if ((child.gameObject.hideFlags & HideFlags.DontSave) != 0) continue;
                    if (idx++ != occ) continue;
                    _fresh = false;
                    return child.gameObject;
                }
            }

            // UI objects get a RectTransform and layer 5, Unity's built-in UI layer. Others use
            // _layer.
            var go = ui ? new GameObject(objName, typeof(RectTransform)) : new GameObject(objName);
            go.layer = ui ? 5 : _layer;
            if (!keep) go.hideFlags = HideFlags.DontSave;
            go.transform.SetParent(parent, false);
            // Only new saved objects flag the scene as changed.
            if (keep) _sceneChanged = true;
            _fresh = true;
            return go;
        }

        /// <summary>
        /// Returns the existing component, or adds one when the object has none.
        /// </summary>
        static T Get<T>(GameObject go) where T : Component
        {
            var c = go.GetComponent<T>();
            return c ? c : go.AddComponent<T>();
        }

        GameObject Node(string objName, Transform parent, bool keep = true)
        {
            return Make(objName, parent, false, keep);
        }

        /// <summary>
        /// A reused object still gets its MeshFilter and MeshRenderer ensured. Its scale, mesh and
        /// material are left as they are, so edits made in the scene persist.
        /// </summary>
        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat, Vector3 scale,
            bool keep = true)
        {
            var go = Node(objName, parent, keep);
            var fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            go.transform.localScale = scale;
            mf.sharedMesh = mesh;
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        /// <summary>
        /// The material comes from a delegate, so it is built only when the ball is actually new.
        /// </summary>
        MeshRenderer Ball(Transform parent, string objName, float radius, Func<Material> mat, bool keep = true)
        {
            var go = Node(objName, parent, keep);
            var fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (!fresh) return mr;
            go.transform.localScale = Vector3.one * (radius * 2f);
            mf.sharedMesh = SphereMesh;
            mr.sharedMaterial = mat();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return mr;
        }

        /// <summary>
        /// Every call, reused or new, registers the quad in _billboards.
        /// </summary>
        Transform Glow(Transform parent, Color c, float size, string objName = "Glow", bool keep = true)
        {
            var go = Node(objName, parent, keep);
            var fresh = _fresh;
            var mf = Get<MeshFilter>(go);
            var mr = Get<MeshRenderer>(go);
            if (fresh)
            {
                go.transform.localScale = Vector3.one * size;
                mf.sharedMesh = QuadMesh;
                // Glow alpha is scaled by 0.85 and glowStrength. E.g. alpha 0.75 with strength 1
                // gives 0.6375, and each distinct result keys its own Halo material.
                mr.sharedMaterial =
                    Halo(new Color(c.r, c.g, c.b, Mathf.Clamp01(c.a * 0.85f * glowStrength)));
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }

            _billboards.Add(go.transform);
            return go.transform;
        }

        /// <summary>
        /// The body uses one shared blue electron material, and the glow quad is 6.5 times the
        /// radius. ColorBall then gives this instance its own colour through property blocks.
        /// </summary>
        Ball3 Electron(Transform parent, string objName, float radius, Color c, bool keep = true)
        {
            var n = Node(objName, parent, keep).transform;
            var body = Ball(n, "Body", radius, () => Lit("electron", Hex("4dabf7"), 0.7f, 0.02f,
                Hex("1c7ed6") * 0.9f), keep);
            var g = Glow(n, Hex("ffffff", 0.75f), radius * 6.5f, "Glow", keep);
            var ball = new Ball3 { root = n, body = body, glow = g, glowR = g.GetComponent<MeshRenderer>(), size = radius };
            ColorBall(ball, c, 1f);
            return ball;
        }

        /// <summary>
        /// bright scales the look of the ball. Body colour is c darkened toward black, from 25% of
        /// c at bright 0 to full c at bright 1. Example: bright 0.5 with glowStrength 1 gives a
        /// 62.5% body, emission 0.275·c and glow alpha 0.275.
        /// </summary>
        void ColorBall(Ball3 b, Color c, float bright)
        {
            if (b == null) return;
            Tint(b.body, Color.Lerp(Color.black, c, Mathf.Clamp01(0.25f + 0.75f * bright)), c * (0.55f * bright * glowStrength));
            TintColor(b.glowR, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.55f * bright * glowStrength)));
        }
    }
}
