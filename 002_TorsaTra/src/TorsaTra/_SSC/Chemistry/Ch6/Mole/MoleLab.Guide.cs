/*
 * Supplies the lab's shared helpers: tinted note panels mirrored onto a 3D result label, meter and
 * slider rows, an on-screen guidance system, and cached meshes, textures and materials. Hint first
 * undoes the previous highlight, then marks the new targets with halos, raises them on their own
 * sorting canvases, and scrolls the first into view. StepGuide pulses those halos and pills and
 * keeps the gold tag above the targets, using unscaled time. Done records a finished key and
 * re-runs TopicGuide through RefreshGuide, which waits until BuildGuideTag has built the tag.
 * Every cached asset goes through Persist, which keys it in _assets and marks it DontSave through
 * Own.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Chemistry.Ch6.Mole
{
    public partial class MoleLab : MonoBehaviour
    {
        /// <summary>
        /// Tone 2 and tone 1 each pick a fixed background and a stroke faded from CBad or CGood;
        /// any other tone falls back to CAccentSoft and CRim. The background is the Image on the
        /// text's parent, and the stroke is an optional child of that parent named "Stroke".
        /// </summary>
        void ToneNote(TextMeshProUGUI t, int tone)
        {
            if (!t) return;
            var parent = t.transform.parent;
            var bg = parent ? parent.GetComponent<Image>() : null;
            // For example, tone 1 gives a background from the second hex value and a stroke of
            // CGood at 70% of its alpha; tone 5 gives the neutral pair.
            if (bg) bg.color = tone == 2 ? Hex("3a1c1c") : tone == 1 ? Hex("17301f") : CAccentSoft;
            var stroke = parent ? parent.Find("Stroke") : null;
            if (stroke) stroke.GetComponent<Image>().color = tone == 2 ? Fade(CBad, 0.7f) : tone == 1 ? Fade(CGood, 0.7f) : CRim;
        }

        /// <summary>
        /// A null or empty string hides the whole panel. The 3D label gets the text only when the
        /// note is non-empty and toned, so neutral notes and cleared notes both blank the label.
        /// </summary>
        void Note(TextMeshProUGUI t, string s, int tone = 0)
        {
            if (!t) return;
            var on = !string.IsNullOrEmpty(s);
            t.transform.parent.gameObject.SetActive(on);
            SetText(t, s);
            ToneNote(t, tone);
            ResultTo3D(on && tone != 0 ? s : "", tone);
        }

        /// <summary>
        /// Builds a centred, wrapping world-space label 1.2 units tall at local height y, hidden
        /// until shown; its colour is later overwritten by ResultTo3D.
        /// </summary>
        TextMeshPro ResultLabel(Transform parent, float y, float width)
        {
            var r = Label(parent, "", CGood, 2.3f, "Result Label", false);
            r.transform.localPosition = new Vector3(0f, y, 0f);
            r.textWrappingMode = TextWrappingModes.Normal;
            r.rectTransform.sizeDelta = new Vector2(width, 1.2f);
            r.alignment = TextAlignmentOptions.Center;
            r.gameObject.SetActive(false);
            return r;
        }

        /// <summary>
        /// With no result label this does nothing; an empty string clears the text but leaves the
        /// last colour in place. Tone 1 picks one colour and every other tone, including 2, picks
        /// the other.
        /// </summary>
        void ResultTo3D(string s, int tone)
        {
            if (!_result3D) return;
            // Only the first two sentences (up to the second danda) go on the billboard.
            var shout = s;
            // Example: "ab।cd।ef" gives p1 = 2 and p2 = 5, so the label shows "ab।cd।"; text with
            // fewer than two dandas is kept whole.
            int p1 = shout.IndexOf("।", StringComparison.Ordinal);
            int p2 = p1 >= 0 ? shout.IndexOf("।", p1 + 1, StringComparison.Ordinal) : -1;
            if (p2 > 0) shout = shout.Substring(0, p2 + 1);
            if (string.IsNullOrEmpty(shout)) { _result3D.text = ""; return; }
            _result3D.text = P(shout);
            _result3D.color = tone == 1 ? Hex("8ce99a") : Hex("ff8a80");
        }

        /// <summary>
        /// Builds a label, a track and a value text in one row. Layout widths and the fill's
        /// styling are applied only while _fresh is true. The fill starts stretched over the whole
        /// track, and SetMeter narrows it by moving anchorMax.x.
        /// </summary>
        Meter MakeMeter(Transform parent, string label, Color fill)
        {
            var row = HBox(parent, 10f, TextAnchor.MiddleLeft, "Meter");
            var head = Txt(row, label, 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh)
            {
                var hle = Get<LayoutElement>(head.gameObject);
                hle.minWidth = hle.preferredWidth = 122f;
                head.textWrappingMode = TextWrappingModes.Normal;
            }
            var bar = Plain(row, "Bar", new Color(1f, 1f, 1f, 0.12f), 0f, 14f, 7f);
            if (_fresh) Flex(bar.gameObject, 1f);
            var fillT = UiRect("Fill", bar.transform, true);
            var first = _fresh;
            var img = Get<Image>(fillT.gameObject);
            if (first)
            {
                fillT.anchorMin = Vector2.zero;
                fillT.anchorMax = new Vector2(1f, 1f);
                fillT.offsetMin = fillT.offsetMax = Vector2.zero;
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 4.571429f;
                img.color = fill;
                img.raycastTarget = false;
            }
            var val = Txt(row, "", 15f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh)
            {
                var vle = Get<LayoutElement>(val.gameObject);
                vle.minWidth = vle.preferredWidth = 54f;
                val.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Meter { fill = fillT, fillImg = img, value = val };
        }

        /// <summary>
        /// Example: f = 1.4 clamps to 1, so the fill covers the track; f = 0.003 is below 0.005, so
        /// the fill is hidden instead of drawn as a near-zero-width rounded sprite. The value text
        /// goes through P, and a missing meter or fill makes this a no-op.
        /// </summary>
        static void SetMeter(Meter m, float f, string text)
        {
            if (m == null || !m.fill) return;
            f = Mathf.Clamp01(f);
            m.fill.anchorMax = new Vector2(f, 1f);
            m.fill.gameObject.SetActive(f > 0.005f);
            if (m.value) m.value.text = P(text);
        }

        /// <summary>
        /// Example: 0.456 becomes 45.6, which rounds to 46 and is passed to MoleContent.Bn with "%"
        /// appended; values outside 0 to 1 are clamped first.
        /// </summary>
        static string BnPct(float f) => MoleContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%";

        /// <summary>
        /// Puts a header row with label and value text above the slider, both in parent. It returns
        /// the value text so the caller can update it, for instance from the change callback.
        /// </summary>
        TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s, float min, float max, Color fill, UnityEngine.Events.UnityAction<float> change)
        {
            var head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Slider Head");
            var l = Txt(head, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(l.gameObject, 1f);
            var val = Txt(head, "", 18f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) val.textWrappingMode = TextWrappingModes.NoWrap;
            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return val;
        }

        /// <summary>
        /// A null or empty title skips the section header, leaving a bare card.
        /// </summary>
        RectTransform Block(Transform parent, string objName, string title)
        {
            var card = InfoBlock(parent, objName);
            if (!string.IsNullOrEmpty(title)) SectionHeader(card, title, "");
            return card;
        }

        void ButtonState(Pill p, bool on, bool disabled) { SetPillOn(p, on); SetPillDisabled(p, disabled); }

        // ───────────────── Guidance tags ─────────────────

        void ClearGuideRefs() { _gOn.Clear(); _gTargets.Clear(); _gHalos.Clear(); _gFront.Clear(); _gTag = null; _gTagText = null; }

        /// <summary>
        /// Returns the parent of the first pill's button, or null for a null or empty list or a
        /// destroyed first button.
        /// </summary>
        static RectTransform FlowOf(List<Pill> pills)
            => pills is { Count: > 0 } && pills[0].button ? pills[0].button.transform.parent as RectTransform : null;
        /// <summary>
        /// Returns the parent of the stepper's minus button, or null when the stepper, its minus or
        /// that button is missing.
        /// </summary>
        static RectTransform RowOf(Stepper s)
            => s is { minus: not null } && s.minus.button
                ? s.minus.button.transform.parent as RectTransform : null;

        /// <summary>
        /// The tag's pivot and anchor sit at its bottom centre, so StepGuide's position sets the
        /// point its lower edge rests on. Its width follows the text through the layout group and
        /// size fitter, and its height is fixed at 30. Its own canvas sorts at +31, one above the
        /// +30 given to highlighted targets, so the tag is drawn over them. It starts inactive.
        /// </summary>
        void BuildGuideTag()
        {
            _gTag = UiRect("Guide Tag", _uiRoot, false);
            var img = Get<Image>(_gTag.gameObject);
            img.sprite = Round;
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = 2.2857144f;
            img.color = CGold;
            img.raycastTarget = false;
            _gTag.pivot = new Vector2(0.5f, 0f);
            _gTag.anchorMin = _gTag.anchorMax = new Vector2(0.5f, 0f);
            var hs = Get<HorizontalLayoutGroup>(_gTag.gameObject);
            hs.padding = new RectOffset(12, 12, 2, 4);
            hs.childControlWidth = true;
            hs.childControlHeight = false;
            hs.childForceExpandWidth = hs.childForceExpandHeight = false;
            hs.childAlignment = TextAnchor.MiddleCenter;
            var fit = Get<ContentSizeFitter>(_gTag.gameObject);
            fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fit.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30f);

            // This starting text is the same single-target prompt that Hint writes when only one
            // target is shown.
            _gTagText = Txt(_gTag, "এখানে চাপুন", 15f, Hex("2b1d00"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
            _gTagText.lineSpacing = 0f;
            _gTagText.margin = Vector4.zero;
            _gTagText.alignment = TextAlignmentOptions.Midline;
            _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30f);
            var c = Get<Canvas>(_gTag.gameObject);
            c.overrideSorting = true;
            c.sortingOrder = canvasSortingOrder + 31;
            _gTag.gameObject.SetActive(false);
        }

        /// <summary>
        /// Once a key is in _gDone, any later Hint with that key hides the tag and highlights
        /// nothing.
        /// </summary>
        void Done(string key)
        {
            _gDone.Add(key);
            RefreshGuide();
        }

        /// <summary>
        /// Returns early until BuildGuideTag has created the tag.
        /// </summary>
        void RefreshGuide()
        {
            if (!_gTag) return;
            TopicGuide();
        }

        /// <summary>
        /// Every call first undoes the previous highlight: pills are switched off and reset to unit
        /// scale, halos hidden, and sorting overrides turned off. Only targets active in the
        /// hierarchy are highlighted, and the tag shows only when at least one target was added.
        /// </summary>
        void Hint(string key, Pill[] pills = null, params RectTransform[] rects)
        {
            foreach (var p in _gOn)
                if (p != null && p.button) { SetPillOn(p, false); p.button.transform.localScale = Vector3.one; }
            _gOn.Clear();
            foreach (var t in _gTargets)
                if (t)
                {
                    // Only targets with a Button are reset to unit scale.
                    if (t.GetComponent<Button>()) t.localScale = Vector3.one;
                    if (_gHalos.TryGetValue(t, out var h) && h) h.gameObject.SetActive(false);
                    if (_gFront.TryGetValue(t, out var f) && f) f.overrideSorting = false;
                }
            _gTargets.Clear();
            // A finished key, or edit mode, hides the tag and leaves no targets, so StepGuide then
            // returns at once.
            if (_gDone.Contains(key) || !Application.isPlaying) { if (_gTag) _gTag.gameObject.SetActive(false); return; }

            if (pills != null)
                foreach (var p in pills)
                    if (p != null && p.button && p.button.gameObject.activeInHierarchy) { SetPillOn(p, true); _gOn.Add(p); AddTarget((RectTransform)p.button.transform); }
            if (rects != null)
                foreach (var r in rects)
                    if (r && r.gameObject.activeInHierarchy) AddTarget(r);

            if (!_gTag) return;
            _gTag.gameObject.SetActive(_gTargets.Count > 0);
            // Moving the tag to last sibling under _uiRoot draws it after everything else there.
            _gTag.SetAsLastSibling();
            if (_gTargets.Count > 0) ScrollIntoView(_gTargets[0]);
            // Example: two active targets give the multi-target prompt. Rects with no pills array
            // and a key not ending in "*" also give it, even if only one rect was active. Key "x*"
            // with a single rect, or a single pill, gives the single-target prompt.
            bool more = _gTargets.Count > 1 || ((rects != null && rects.Length > 0) && (pills == null) && !key.EndsWith("*"));
            if (_gTagText) SetText(_gTagText, more ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
        }

        /// <summary>
        /// The halo and the canvas are each created once per target and cached in _gHalos and
        /// _gFront. Later calls only re-show the halo and restore the sorting override.
        /// </summary>
        void AddTarget(RectTransform t)
        {
            _gTargets.Add(t);
            if (!_gHalos.TryGetValue(t, out var halo) || !halo)
            {
                var h = UiRect("Guide Halo", t, false);
                halo = Get<Image>(h.gameObject);
                h.anchorMin = Vector2.zero; h.anchorMax = Vector2.one;
                h.pivot = new Vector2(.5f, .5f);
                // The halo stretches over its target and reaches 7 units past each edge;
                // ignoreLayout keeps it from being placed by the target's layout group.
                h.offsetMin = new Vector2(-7f, -7f); h.offsetMax = new Vector2(7f, 7f);
                Get<LayoutElement>(h.gameObject).ignoreLayout = true;
                halo.sprite = StrokeSprite(4f);
                halo.type = Image.Type.Sliced;
                halo.pixelsPerUnitMultiplier = 2f;
                halo.color = CHalo;
                halo.raycastTarget = false;
                _gHalos[t] = halo;
            }
            halo.gameObject.SetActive(true);
            // Moving it to last sibling draws the halo above the target's other children.
            halo.transform.SetAsLastSibling();
            if (!_gFront.TryGetValue(t, out var f) || !f)
            {
                f = t.GetComponent<Canvas>();
                // An override-sorting canvas also needs its own GraphicRaycaster for the raised
                // target to keep receiving clicks.
                if (!f) { f = t.gameObject.AddComponent<Canvas>(); t.gameObject.AddComponent<GraphicRaycaster>(); }
                _gFront[t] = f;
            }
            f.overrideSorting = true;
            f.sortingOrder = canvasSortingOrder + 30;
        }

        /// <summary>
        /// Moves the enclosing ScrollRect's content by the smallest amount that keeps the target,
        /// plus a margin, inside the viewport. It does nothing when there is no scroll rect,
        /// viewport or content.
        /// </summary>
        void ScrollIntoView(RectTransform t)
        {
            var sr = t.GetComponentInParent<ScrollRect>();
            if (!sr || !sr.viewport || !sr.content) return;
            // Forces a layout update first so the corners read below reflect current positions.
            Canvas.ForceUpdateCanvases();
            sr.viewport.GetWorldCorners(_gc1);
            t.GetWorldCorners(_gc2);
            // The 46-unit margin is scaled by the root's world scale so it is compared in world
            // units like the corners. Corner 0 is the bottom-left and corner 1 the top-left.
            float pad = 46f * (_uiRoot ? _uiRoot.lossyScale.y : 1f);
            float shift = 0f;
            // Example: viewport top 500, target top 480, margin 46 gives 526 > 500, so shift = -26
            // and the content moves down 26 units.
            if (_gc2[1].y + pad > _gc1[1].y) shift = _gc1[1].y - (_gc2[1].y + pad);
            else if (_gc2[0].y - pad < _gc1[0].y) shift = _gc1[0].y - (_gc2[0].y - pad);
            if (Mathf.Approximately(shift, 0f)) return;
            // Stopping inertia first keeps leftover velocity from carrying the content back.
            sr.StopMovement();
            var p = sr.content.position;
            sr.content.position = new Vector3(p.x, p.y + shift, p.z);
            sr.verticalNormalizedPosition = Mathf.Clamp01(sr.verticalNormalizedPosition);   // no rubber band
        }

        void StepGuide()
        {
            if (_gTargets.Count == 0) return;
            // The pulse runs from 0 to 1 on unscaled time, so it still animates when
            // Time.timeScale is 0. Halo alpha swings from 0.7 to 1.0 and pill scale from 1.00 to
            // 1.05.
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 5.5f);
            foreach (var t in _gTargets)
                if (t && _gHalos.TryGetValue(t, out var h) && h) { h.color = new Color(CHalo.r, CHalo.g, CHalo.b, 0.7f + 0.3f * pulse); }
            foreach (var p in _gOn)
                if (p != null && p.button) p.button.transform.localScale = Vector3.one * (1f + 0.05f * pulse);

            if (!_gTag) return;
            var first = _gTargets[0];
            // If the first target is destroyed or hidden, the tag is hidden too; it comes back
            // once that target is active again.
            if (!first || !first.gameObject.activeInHierarchy) { _gTag.gameObject.SetActive(false); return; }
            if (!_gTag.gameObject.activeSelf) _gTag.gameObject.SetActive(true);
            // A destroyed last target falls back to first, so the tag centres over the first
            // target alone.
            var last = _gTargets[_gTargets.Count - 1] ? _gTargets[_gTargets.Count - 1] : first;
            first.GetWorldCorners(_gc1); last.GetWorldCorners(_gc2);
            // centre of the group's top edge, lifted by a pulsing gap
            var outer = new Vector3((_gc1[1].x + _gc2[2].x) * .5f, _gc1[1].y, 0f);
            float scale = _uiRoot ? _uiRoot.lossyScale.y : 1f;
            // The gap above the group swings between 6 and 11 units, times the root's world scale.
            _gTag.position = outer + Vector3.up * ((6f + 5f * pulse) * scale);
        }

        /// <summary>
        /// A null or destroyed object is passed back unrecorded; anything else is flagged DontSave
        /// and recorded in _owned.
        /// </summary>
        T Own<T>(T obj) where T : Object
        {
            if (!obj) return obj;
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        /// <summary>
        /// The alpha is always overwritten by a, whatever the parse produced.
        /// </summary>
        static Color Hex(string h, float a = 1f) { ColorUtility.TryParseHtmlString("#" + h, out var c); c.a = a; return c; }
        static Color Fade(Color c, float a) { c.a *= a; return c; }
        static string Key(Color c) => ColorUtility.ToHtmlStringRGBA(c);
        static string P(string s) => MultiLangText.Process(s);

        /// <summary>
        /// A cache hit needs both a live object and a matching type; otherwise make runs again and
        /// replaces the entry, so a destroyed asset is rebuilt on its next access.
        /// </summary>
        T Persist<T>(string key, Func<T> make) where T : Object
        {
            if (_assets.TryGetValue(key, out var o) && o is T hit && hit) return hit;
            var fresh = Own(make());
            _assets[key] = fresh;
            return fresh;
        }

        /// <summary>
        /// The sprite uses the whole texture, a centre pivot, 100 pixels per unit and the same
        /// slice border on all four sides. Both texture and sprite are owned, but only the sprite
        /// is stored under key.
        /// </summary>
        Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border)
        {
            if (_assets.TryGetValue(key, out var o) && o is Sprite hit && hit) return hit;
            var tex = makeTex();
            var s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            s.name = key; Own(tex); _assets[key] = Own(s);
            return s;
        }

        /// <summary>
        /// Each mesh is built on its first access and shared afterwards through Persist.
        /// </summary>
        Mesh SphereMesh => Persist("mesh_sphere", () => BuildSphere(64, 40, false));
        Mesh DomeMesh => Persist("mesh_dome", () => BuildSphere(48, 24, true));
        Mesh QuadMesh => Persist("mesh_quad", BuildQuad);
        Mesh ConeMesh => Persist("mesh_cone", BuildCone);
        Mesh BoxMesh => Persist("mesh_glassbox", () => RoundBox(1f, 1f, 1f, 0.12f));
        /// <summary>
        /// The profile runs out from the axis, up the wall, and back to the axis, giving bottom
        /// disc, wall and top disc, each one unit across and one unit tall.
        /// </summary>
        Mesh CylMesh => Persist("mesh_cyl", () => Lathe("IsoCylinder", new[] { new Vector2(0f, -.5f), new Vector2(.5f, -.5f), new Vector2(.5f, .5f), new Vector2(0f, .5f) }, 48));
        /// <summary>
        /// The profile goes outward along the underside to the rim and then back inward along the
        /// top surface, closing the shell at the axis.
        /// </summary>
        Mesh PanMesh => Persist("mesh_pan", () => Lathe("IsoPan", new[]
        {
            new Vector2(0f, 0f), new Vector2(.30f, .015f), new Vector2(.44f, .090f), new Vector2(.50f, .20f),
            new Vector2(.47f, .205f), new Vector2(.41f, .11f), new Vector2(.28f, .05f), new Vector2(0f, .035f),
        }, 64));

        /// <summary>Solid of revolution about Y: profile (x = radius, y = height) swept by <paramref name="seg"/> faces.</summary>
        static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            // Each profile segment gets its own ring of seg + 1 vertex pairs, duplicating the seam
            // at 0 and 2π and giving every band flat normals. Example: the cylinder's 4 points and
            // 48 faces give 3 × 49 × 2 = 294 vertices and 3 × 48 × 2 = 288 triangles.
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tris = new List<int>();
            for (int seg0 = 0; seg0 < prof.Length - 1; seg0++)
            {
                var a = prof[seg0]; var b = prof[seg0 + 1]; var d = (b - a).normalized;
                // The normal is the segment direction turned clockwise: the cylinder's bottom
                // segment, with d = (1, 0), gets (0, -1), facing down, and its wall, with d = (0,
                // 1), gets (1, 0), facing outward.
                var n2 = new Vector2(d.y, -d.x).normalized;
                int start = verts.Count;
                for (int i = 0; i <= seg; i++)
                {
                    float ang = i / (float)seg * Mathf.PI * 2f, cos = Mathf.Cos(ang), sin = Mathf.Sin(ang);
                    verts.Add(new Vector3(a.x * cos, a.y, a.x * sin));
                    verts.Add(new Vector3(b.x * cos, b.y, b.x * sin));
                    var nn = new Vector3(n2.x * cos, n2.y, n2.x * sin); norms.Add(nn); norms.Add(nn);
                }
                for (int i = 0; i < seg; i++)
                {
                    int p0 = start + i * 2, p1 = p0 + 2;
                    tris.Add(p0); tris.Add(p0 + 1); tris.Add(p1 + 1);
                    tris.Add(p0); tris.Add(p1 + 1); tris.Add(p1);
                }
            }
            // Normals are supplied rather than recalculated, so each band keeps its own flat
            // normal.
            var m = new Mesh { name = meshName }; m.SetVertices(verts); m.SetNormals(norms); m.SetTriangles(tris, 0); m.RecalculateBounds();
            return m;
        }

        Texture2D GlowTex => Persist("tex_glow", () => BuildGlowTexture(96));
        Material LineMat => Persist("mat_line", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoLine" });

        /// <summary>
        /// Prefers the URP Lit shader and falls back to Standard when that is not found.
        /// </summary>
        static UnityEngine.Material LitBase()
        {
            var s = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!s) s = LabShaders.Find("Standard");
            return new UnityEngine.Material(s);
        }

        /// <summary>
        /// The colour is written to both properties that exist, so the same call works on either
        /// shader.
        /// </summary>
        static void SetColor(UnityEngine.Material mat, Color c)
        {
            if (!mat) return;
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        /// <summary>
        /// Materials without the emission property are skipped. Otherwise the keyword is enabled
        /// even when c is black.
        /// </summary>
        static void SetEmission(UnityEngine.Material mat, Color c)
        {
            if (!mat || !mat.HasProperty(EmissionId)) return;
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }

        /// <summary>
        /// On URP, _Surface 1 marks the surface transparent and _Blend 2 or 0 picks additive or
        /// alpha blending. Blend factors give src-alpha with either One (additive) or
        /// one-minus-src-alpha. Depth writes are off and the queue is moved to Transparent.
        /// </summary>
        static void MakeTransparent(UnityEngine.Material mat, bool additive)
        {
            if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
            if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", additive ? 2f : 0f);
            mat.SetOverrideTag("RenderType", "Transparent");
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", (float)(additive ? UnityEngine.Rendering.BlendMode.One : UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha));
            if (mat.HasProperty("_SrcBlendAlpha")) mat.SetFloat("_SrcBlendAlpha", (float)UnityEngine.Rendering.BlendMode.One);
            if (mat.HasProperty("_DstBlendAlpha")) mat.SetFloat("_DstBlendAlpha", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        }

        /// <summary>Shared lit material per key; <paramref name="emission"/> black = off.</summary>
        UnityEngine.Material Lit(string key, Color c, float smooth, float metal, Color emission = default)
            => Polish(Persist("mat_" + key, () =>
            {
                // This body runs only on a cache miss, so the colour is fixed by the first call
                // for a key. Polish then reapplies smoothness, metallic and emission on every
                // call.
                var m = LitBase(); m.name = key; SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
                SetEmission(m, emission);
                return m;
            }), smooth, metal, emission);

        /// <summary>Reapply finish and emission to a shared material where they differ.</summary>
        static UnityEngine.Material Polish(UnityEngine.Material m, float smooth, float metal, Color emission)
        {
            // Writes each value only when it differs; emission is compared exactly, and any change
            // goes through SetEmission.
            if (!m) return m;
            if (m.HasProperty("_Smoothness") && !Mathf.Approximately(m.GetFloat("_Smoothness"), smooth)) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic") && !Mathf.Approximately(m.GetFloat("_Metallic"), metal)) m.SetFloat("_Metallic", metal);
            if (m.HasProperty(EmissionId) && m.GetColor(EmissionId) != emission) SetEmission(m, emission);
            return m;
        }
    }
}
