/*
 * Builds and drives an on-screen step guide: a card of numbered step rows with a close button, a
 * floating "press here" tag, and pulsing halos around the controls the user should press. Guide
 * picks the current step and decides whether the guide stays muted; PointAll and AddTarget then
 * mark the targets; StepGuide animates them from unscaled time, replays pointing that had to wait
 * for a canvas rebuild, scrolls targets into view and keeps the tag above them. All of these share
 * the _g* fields. The rest is helpers: colour parsing, an asset cache keyed by string (Persist,
 * PersistSprite, Own), procedural lathe meshes and material setup.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    public partial class EnergyUseLab
    {
        /// <summary>
        /// Only empties the reference lists, the halo map and the tag field; no objects are
        /// destroyed. _gDone is left untouched, so steps already completed stay completed after a
        /// rebuild.
        /// </summary>
        void ClearGuideRefs()
        {
            _gRows.Clear();
            _gOn.Clear();
            _gTargets.Clear();
            _gTagTargets.Clear();
            _gHalos.Clear();
            _gTag = null;
        }
        /// <summary>
        /// Layout and styling are applied only when _fresh is set. The click listener and the row
        /// references are registered on every call, so the row lists must be emptied first
        /// (ClearGuideRefs) or rows would be duplicated.
        /// </summary>
        void BuildGuideCard(Transform content)
        {
            RectTransform card = Card(_mid, "Guide Card", Hex("141a3a", 0.96f), 12, new RectOffset(12, 12, 10, 12), 6);
            if (_fresh)
            {
                card.anchorMin = card.anchorMax = new Vector2(0f, 1f); card.pivot = new Vector2(0f, 1f);
                card.anchoredPosition = new Vector2(8f, -8f); card.sizeDelta = new Vector2(340f, 0f);
                // Width stays fixed at 340 while the fitter lets the height follow the rows.
                Get<ContentSizeFitter>(card.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _gCard = card.gameObject;

            RectTransform head = HBox(card, 8f, TextAnchor.MiddleLeft, "Guide Head");
            _gTitle = Txt(head, "এখন কী করবেন", 17, CGold, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(_gTitle.gameObject, 1f);
            RectTransform close = UiRect("Close", head, true);
            {
                Image circle = Get<Image>(close.gameObject);
                if (_fresh)
                {
                    LayoutElement le = Get<LayoutElement>(close.gameObject);
                    // A fixed 32 by 32 button that never takes extra width from the header row.
                    le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 32f; le.flexibleWidth = 0;
                    circle.sprite = Round; circle.color = new Color(1f, 1f, 1f, .10f);
                    // Two thin bars rotated +45 and -45 degrees about the centre draw the X of the
                    // close button.
                    for (int k = 0; k < 2; k++)
                    {
                        RectTransform bar = UiRect(k == 0 ? "Bar A" : "Bar B", close, true);
                        Image bi = Get<Image>(bar.gameObject);
                        bar.anchorMin = bar.anchorMax = new Vector2(.5f, .5f); bar.pivot = new Vector2(.5f, .5f);
                        bar.sizeDelta = new Vector2(16f, 2.6f); bar.anchoredPosition = Vector2.zero;
                        bar.localRotation = Quaternion.Euler(0, 0, k == 0 ? 45f : -45f);
                        bi.color = CInk; bi.raycastTarget = false;
                        // Excluded from layout so the bars stay centred by their anchors instead
                        // of being arranged as children of close.
                        Get<LayoutElement>(bar.gameObject).ignoreLayout = true;
                    }
                }
                Button btn = Get<Button>(close.gameObject);
                if (_fresh)
                {
                    btn.targetGraphic = circle;
                    // The circle is white at 0.10 alpha, so a highlight tint above 1 with a
                    // multiplier of 3 gives a clearly visible brightening on hover.
                    var cb = btn.colors; cb.highlightedColor = new Color(2.5f, 2.5f, 2.5f); cb.colorMultiplier = 3f; btn.colors = cb;
                    // Navigation is off so keyboard or gamepad navigation never selects the close
                    // button.
                    btn.navigation = new Navigation { mode = Navigation.Mode.None };
                }
                btn.onClick.AddListener(CloseGuide);
            }

            // Exactly GuideRows rows are built; Guide hides the ones beyond the step count, and
            // steps beyond GuideRows have no row.
            for (int s = 0; s < GuideRows; s++)
            {
                RectTransform row = UiRect("Step", card, true);
                bool fresh = _fresh; Image bg = Get<Image>(row.gameObject);
                if (fresh)
                {
                    bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 32f / 9f; bg.raycastTarget = false;
                    {
                        HorizontalLayoutGroup h_hb = Get<HorizontalLayoutGroup>(row.gameObject);
                        h_hb.padding = new RectOffset(8, 8, 6, 6); h_hb.spacing = 10f;
                        h_hb.childAlignment = TextAnchor.MiddleLeft; h_hb.childControlWidth = h_hb.childControlHeight = true;
                        h_hb.childForceExpandWidth = h_hb.childForceExpandHeight = false;
                    }
                }
                Image num = Plain(row, "Number", CMuted, 28f, 28f, 14f);
                // The badge label is UseContent.Bn of the 1-based step index; it is set once here
                // and never changed by Guide.
                TextMeshProUGUI numT = Txt(num.transform, UseContent.Bn(s + 1), 15f, Hex("0b0f22"), FontStyles.Bold, TextAlignmentOptions.Center);
                if (_fresh)
                {
                    Stretch(numT.rectTransform, 0, 0, 0, 0); numT.textWrappingMode = TextWrappingModes.NoWrap;
                    // Ignoring layout lets Stretch fill the badge with the number instead of any
                    // layout group sizing it.
                    Get<LayoutElement>(numT.gameObject).ignoreLayout = true;
                }
                TextMeshProUGUI t = Txt(row, "", 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft);
                if (_fresh) { Flex(t.gameObject, 1f); t.lineSpacing = 6f; }
                // The row keeps its background, badge, number and text so Guide can recolour them
                // without searching the hierarchy.
                _gRows.Add(new GuideRow { go = row.gameObject, bg = bg, badge = num, num = numT, text = t });
            }

            // A little pointer over the one control to press.
            _gTag = UiRect("Guide Tag", _uiRoot, false);
            // The tag is parented to _uiRoot, not to the card, so it can float over any control on
            // screen; it starts hidden.
            Image tb = Get<Image>(_gTag.gameObject);
            tb.sprite = Round; tb.type = Image.Type.Sliced; tb.pixelsPerUnitMultiplier = 28f / 12.25f;
            tb.color = CGold; tb.raycastTarget = false;
            _gTag.pivot = new Vector2(.5f, 0f);  // sits just above its target
            _gTag.anchorMin = _gTag.anchorMax = new Vector2(.5f, 0f);
            {
                HorizontalLayoutGroup h_l = Get<HorizontalLayoutGroup>(_gTag.gameObject);
                h_l.padding = new RectOffset(12, 12, 2, 4); h_l.childControlWidth = h_l.childControlHeight = true;
                h_l.childForceExpandWidth = h_l.childForceExpandHeight = false; h_l.childAlignment = TextAnchor.MiddleCenter;
                // This overrides the true set two lines up, so the layout group does not drive the
                // child height and the text keeps its pinned 30 units.
                h_l.childControlHeight = false;
            }
            ContentSizeFitter tf = Get<ContentSizeFitter>(_gTag.gameObject);
            // Width follows the text; height is left to sizeDelta, which the next line sets to 30.
            tf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize; tf.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30f);
            // Pinned height (not line height) so the pointer's visual center is exactly on its anchor.
            _gTagText = Txt(_gTag, "এখানে চাপুন", 15f, Hex("2b1d00"), FontStyles.Bold, TextAlignmentOptions.Center);
            _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
            _gTagText.lineSpacing = 0;
            _gTagText.margin = Vector4.zero;
            _gTagText.alignment = TextAlignmentOptions.Midline;
            _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30f);
            _gTag.gameObject.SetActive(false);
        }


        // ------------------------------ the guide ----------------------------
        void Guide(string[] steps, int cur)
        {
            // Worked case: three steps with cur = 2 adds steps 0 and 1 to _gDone, computes _gMute
            // while step 2 is still not done, and then adds step 2. The last step is therefore
            // shown once, and a repeat call with the same steps finds allDone and stays muted.
            // Done state is keyed by the step text, so equal texts share it.
            _gSteps = steps ?? new string[0]; _gCur = cur;
            for (int i = 0; i < cur && i < _gSteps.Length; i++) _gDone.Add(_gSteps[i]); // earlier steps count even across remounts
            bool allDone = true; foreach (string st in _gSteps) allDone &= _gDone.Contains(st);
            _gMute = _gClosed || allDone || cur >= _gSteps.Length || _gDone.Contains(_gSteps[cur]); // already done → stay hidden
            // Guide always leaves the card hidden; it never shows the card itself.
            if (_gCard) _gCard.SetActive(false);
            if (cur == _gSteps.Length - 1) _gDone.Add(_gSteps[cur]); // reaching the last step = seen (user may skip Retry)
            for (int i = 0; i < _gRows.Count; i++)
            {
                // Rows past the step count are hidden and skipped.
                GuideRow r = _gRows[i]; bool on = i < _gSteps.Length;
                r.go.SetActive(on);
                if (!on) continue;
                SetText(r.text, _gSteps[i]);
                bool done = i < cur, active = i == cur;
                // The active row gets a solid background, done rows a faint 0.03 white, and
                // pending rows a transparent one.
                r.bg.color = active ? Hex("2e2463") : new Color(1f, 1f, 1f, done ? .03f : 0f);
                r.badge.color = done ? CGood : (active ? CGold : Hex("343a66"));
                r.num.color = (done || active) ? Hex("0b0f22") : CMuted;
                r.text.color = active ? Color.white : (done ? Fade(CGood, .85f) : CMuted);
                r.text.fontStyle = active ? FontStyles.Bold : FontStyles.Normal;
            }
            // If cur is past the last step, the title shows the finished text. Otherwise it shows
            // step n of total, where n is clamped by Min; for example, cur = 1 with 3 steps gives
            // 2/3.
            if (_gTitle) SetText(_gTitle, cur >= _gSteps.Length ? "সব ধাপ শেষ! আবার করে দেখতে পারেন" : "এখন কী করবেন · ধাপ " + UseContent.Bn(Mathf.Min(cur + 1, _gSteps.Length)) + "/" + UseContent.Bn(_gSteps.Length));
        }

        /// <summary>
        /// Thin wrappers; each replaces every current target with only dock pills or only panel
        /// rects.
        /// </summary>
        void Point(params Pill[] dock) { PointAll(dock, null); }
        void PointPanel(params RectTransform[] panel) { PointAll(null, panel); }

        /// <summary>The target to press = dock pills + control-panel buttons, all at once.</summary>
        void PointAll(Pill[] dock = null, RectTransform[] panel = null)
        {
            // Adding canvases or children while the canvas is rebuilding is put off. The request
            // is stored, and StepGuide replays it on its next call.
            if (CanvasUpdateRegistry.IsRebuildingLayout() || CanvasUpdateRegistry.IsRebuildingGraphics())
            { _gPending = true; _gPendDock = dock; _gPendPanel = panel; return; }
            _gPending = false;
            // First undo the previous pointing: pills are switched off and their scale reset,
            // halos are hidden and the extra canvases stop overriding sorting. The canvases
            // themselves stay attached.
            foreach (Pill p in _gOn) if (p != null && p.button) { SetPillOn(p, false); p.button.transform.localScale = Vector3.one; }
            _gOn.Clear();
            foreach (RectTransform r in _gTargets) if (r) { r.localScale = Vector3.one; Image gh; if (_gHalos.TryGetValue(r, out gh) && gh) gh.gameObject.SetActive(false); Canvas c = r.GetComponent<Canvas>(); if (c) c.overrideSorting = false; }
            _gTargets.Clear();
            // When muted, old highlights are still cleared above; nothing new is shown.
            if (_gMute) { if (_gTag) _gTag.gameObject.SetActive(false); return; }
            // Pills whose button is inactive are skipped and get no halo.
            if (dock != null) foreach (Pill p in dock)
                    if (p != null && p.button && p.button.gameObject.activeSelf) { SetPillOn(p, true); _gOn.Add(p); AddTarget((RectTransform)p.button.transform); }
            if (panel != null) foreach (RectTransform r in panel) if (r) AddTarget(r);
            if (!_gTag) return;
            // Targets inside a ScrollRect get a halo and are scrolled into view, but the tag never
            // follows them.
            _gTagTargets.Clear();  // the tag only tracks what sits OUTSIDE a scroll area
            foreach (RectTransform t in _gTargets)
                if (t && !t.GetComponentInParent<ScrollRect>()) _gTagTargets.Add(t);
            // The tag is shown only in play mode and only if some target lies outside a scroll
            // area.
            _gTag.gameObject.SetActive(_gTagTargets.Count > 0 && Application.isPlaying);
            // Raise the pointer above the halos.
            _gTag.transform.SetAsLastSibling();
            // Sorting above overlays stays at runtime only.
            if (Application.isPlaying)
            {
                Canvas tc = _gTag.GetComponent<Canvas>();
                if (!tc) tc = _gTag.gameObject.AddComponent<Canvas>();
                // The tag sorts at +41, one above the +40 that AddTarget gives highlighted
                // controls, so it draws over them.
                tc.overrideSorting = true; tc.sortingOrder = canvasSortingOrder + 41;
            }
            // The plural text depends on all targets, including ones in scroll areas that the tag
            // does not track.
            if (_gTagText) SetText(_gTagText, _gTargets.Count > 1 ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
        }

        /// <summary>
        /// Each target gets one cached halo in _gHalos, created on first use as a child stretched 8
        /// units past every edge and reused later. Outside play mode only the halo is shown.
        /// Targets in a ScrollRect set _gScrollFrames to 4, so the next four StepGuide calls scroll
        /// them into view. Other targets get their own override-sorted canvas, plus a
        /// GraphicRaycaster so the control still receives clicks.
        /// </summary>
        void AddTarget(RectTransform t)
        {
            _gTargets.Add(t);
            Image halo;
            if (!_gHalos.TryGetValue(t, out halo) || !halo)
            {
                RectTransform h = UiRect("Guide Halo", t, false);
                halo = Get<Image>(h.gameObject);
                h.anchorMin = Vector2.zero; h.anchorMax = Vector2.one; h.pivot = new Vector2(.5f, .5f);
                h.offsetMin = new Vector2(-8f, -8f); h.offsetMax = new Vector2(8f, 8f);
                Get<LayoutElement>(h.gameObject).ignoreLayout = true;
                halo.sprite = StrokeSprite(8f); halo.type = Image.Type.Sliced; halo.pixelsPerUnitMultiplier = 2f;
                halo.color = CHalo; halo.raycastTarget = false; _gHalos[t] = halo;
            }
            // It's a child of its control, so it fades and hides with it; brought to the front so it isn't buried.
            halo.gameObject.SetActive(true); halo.transform.SetAsLastSibling();
            if (!Application.isPlaying) return;
            if (t.GetComponentInParent<ScrollRect>()) { _gScrollFrames = 4; return; } // scrolled rows are scrolled into view instead
            Canvas tc = t.GetComponent<Canvas>();
            if (!tc) { tc = t.gameObject.AddComponent<Canvas>(); t.gameObject.AddComponent<GraphicRaycaster>(); }
            tc.overrideSorting = true; tc.sortingOrder = canvasSortingOrder + 40;
        }
        /// <summary>
        /// Only targets under the first usable ScrollRect are considered. Their corners are
        /// gathered into a vertical band in viewport space, and the content is moved so the band
        /// plus a 26-unit margin becomes visible.
        /// </summary>
        void ScrollTargetsIntoView()
        {
            ScrollRect sr = null; RectTransform vp = null;
            float lo = float.MaxValue, hi = float.MinValue; // target band inside the viewport
            foreach (RectTransform r in _gTargets)
            {
                if (!r || !r.gameObject.activeInHierarchy) continue;
                ScrollRect s = r.GetComponentInParent<ScrollRect>();
                if (!s || !s.content || !s.viewport || (sr && s != sr)) continue;
                sr = s; vp = s.viewport;
                r.GetWorldCorners(GCorners);
                for (int i = 0; i < 4; i++)
                {
                    float y = vp.InverseTransformPoint(GCorners[i]).y;
                    lo = Mathf.Min(lo, y); hi = Mathf.Max(hi, y);
                }
            }
            if (!sr) return;
            Rect vr = vp.rect;
            float adjust = 0f;
            // If the band sticks out above the top, adjust is negative and lowers the content. If
            // it sticks out below the bottom, adjust is limited so the top does not overflow in
            // turn. Example: viewport y from -300 to 0 and band from -340 to -310 gives Min(66,
            // 284) = 66.
            if (hi + 26f > vr.yMax) adjust = -(hi + 26f - vr.yMax);
            else if (lo - 26f < vr.yMin) adjust = Mathf.Min(vr.yMin - (lo - 26f), vr.yMax - (hi + 26f));
            // Shifts under half a unit are ignored to avoid jitter.
            if (Mathf.Abs(adjust) < .5f) return;
            RectTransform c = sr.content;                                  // top-anchored content:
            float max = Mathf.Max(0f, c.rect.height - vr.height);          //   y spans [0, max]
            // Content is top-anchored, so anchoredPosition.y runs from 0 (top) to the overflow
            // height; the clamp keeps it there.
            Vector2 p = c.anchoredPosition; p.y = Mathf.Clamp(p.y + adjust, 0f, max);
            c.anchoredPosition = p;
            // Zeroing the velocity stops inertia from undoing the jump.
            sr.velocity = Vector2.zero;
        }
        /// <summary>
        /// pulse swings between 0 and 1 at 5.5 radians per second, about once every 1.14 seconds.
        /// It drives halo alpha from 0.75 to 1 and pill scale from 1 to 1.05.
        /// </summary>
        void StepGuide()
        {
            if (_gPending) PointAll(_gPendDock, _gPendPanel);
            if (_gScrollFrames > 0) { _gScrollFrames--; ScrollTargetsIntoView(); }
            float t = Time.unscaledTime;
            float pulse = .5f + .5f * Mathf.Sin(t * 5.5f);
            foreach (RectTransform r in _gTargets)
            {
                Image gh;
                if (r && _gHalos.TryGetValue(r, out gh) && gh) gh.color = new Color(CHalo.r, CHalo.g, CHalo.b, .75f + .25f * pulse);
            }
            foreach (Pill p in _gOn) if (p != null && p.button) p.button.transform.localScale = Vector3.one * (1f + .05f * pulse);
            if (!_gTag || !_gTag.gameObject.activeSelf) return;
            // The tag hides once its first tracked target is destroyed or inactive.
            if (_gTagTargets.Count == 0 || !_gTagTargets[0] || !_gTagTargets[0].gameObject.activeInHierarchy) // gone
            { _gTag.gameObject.SetActive(false); return; }
            // Centered above the targets as a group.
            // The bubble sits above the first target; its tail (anchor) points center-down to them, like a speech balloon.
            RectTransform a = _gTagTargets[0];
            // Two corner buffers are used so reading the last target does not overwrite the first.
            // World corners run bottom-left, top-left, top-right, bottom-right.
            Vector3[] c = GCorners; a.GetWorldCorners(c);
            RectTransform a2 = _gTagTargets[_gTagTargets.Count - 1]; if (!a2) a2 = a;
            Vector3[] c2 = GCorners2; a2.GetWorldCorners(c2);
            // x is midway between the first target's top-left and the last target's top-right, and
            // y is the first target's top. The tag's bottom-centre pivot puts it above that point.
            Vector3 pos = new Vector3((c[1].x + c2[2].x) * .5f, c[1].y, 0);
            // The 6 to 11 unit lift is in canvas units; multiplying by the root's world scale
            // converts it to world space.
            float scale = _uiRoot ? _uiRoot.lossyScale.y : 1f; // down-scale makes every canvas-axis amount smaller
            _gTag.position = pos + Vector3.up * ((6f + 5f * pulse) * scale);
        }

        // Everything built at runtime is marked DontSave and tracked.
        T Own<T>(T obj) where T : UnityEngine.Object
        {
            // Null or destroyed objects come back as they are. Others are kept out of scene saves
            // and recorded in _owned.
            if (!obj) return obj;
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        // ------------------------------ helpers -------------------------------
        static Color Hex(string h, float a = 1f)
        {
            // The given alpha always replaces any alpha parsed from the hex string.
            Color c; ColorUtility.TryParseHtmlString("#" + h, out c); c.a = a; return c;
        }
        static Color Fade(Color c, float a) { c.a *= a; return c; }
        /// <summary>
        /// Gives an RRGGBBAA hex string, so colours can be used as dictionary keys.
        /// </summary>
        static string Key(Color c) { return ColorUtility.ToHtmlStringRGBA(c); }
        static string P(string s) { return MultiLangText.Process(s); }

        /// <summary>
        /// Returns the cached object for key if it is still alive and of type T. Otherwise it
        /// builds one, owns it and stores it, replacing any entry of another type under the same
        /// key.
        /// </summary>
        T Persist<T>(string key, Func<T> make) where T : UnityEngine.Object
        {
            UnityEngine.Object existing;
            if (_assets.TryGetValue(key, out existing) && existing is T && existing) return (T)existing;
            T made = Own(make());
            _assets[key] = made;
            return made;
        }
        /// <summary>
        /// The sprite covers the whole texture, uses a centre pivot and 100 pixels per unit, and
        /// has an equal border on all four sides for 9-slicing. Only the sprite is cached under
        /// key; the texture is owned but not cached on its own.
        /// </summary>
        Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border = 0f)
        {
            UnityEngine.Object existing;
            if (_assets.TryGetValue(key, out existing) && existing is Sprite && existing) return (Sprite)existing;
            Texture2D tex = makeTex();
            Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f), 100f, 0, SpriteMeshType.FullRect,
                new Vector4(border, border, border, border));
            sp.name = key;
            Own(tex);
            _assets[key] = Own(sp);
            return sp;
        }


        // -------------------------------- meshes ------------------------------
        Mesh SphereMesh { get { return Persist("mesh_sphere", () => BuildSphere(64, 40, false)); } }
        Mesh AtomMesh { get { return Persist("mesh_atom", () => BuildSphere(32, 20, false)); } }
        Mesh DomeMesh { get { return Persist("mesh_dome", () => BuildSphere(48, 24, true)); } }
        Mesh QuadMesh { get { return Persist("mesh_quad", BuildQuad); } }
        Mesh ConeMesh { get { return Persist("mesh_cone", BuildCone); } }
        Mesh BoxMesh { get { return Persist("mesh_glassbox", () => RoundBox(1f, 1f, 1f, .12f)); } }
        /// <summary>
        /// Profile from centre bottom to rim, up the side, and back to centre top: a closed
        /// cylinder of height 1 and radius 0.5.
        /// </summary>
        Mesh CylMesh { get { return Persist("mesh_cyl", () => Lathe("IsoCylinder", new[] { new Vector2(0, -.5f), new Vector2(.5f, -.5f), new Vector2(.5f, .5f), new Vector2(0, .5f) }, 48)); } }
        Mesh PanMesh
        {
            get
            {
                // The profile goes outward along the underside to the rim at y 0.20 and radius
                // 0.50, then back inward as the inner bowl at a slightly higher height. This gives
                // the pan wall its thickness.
                return Persist("mesh_pan", () => Lathe("IsoPan", new[] {
                new Vector2(0f,0f), new Vector2(0.30f,0.015f), new Vector2(0.44f,0.09f), new Vector2(0.50f,0.20f),
                new Vector2(0.47f,0.205f), new Vector2(0.41f,0.11f), new Vector2(0.28f,0.05f), new Vector2(0f,0.035f) }, 64));
            }
        }

        /// 2D profile swept around Y, so the pan (and its inner bowl) are real 3D surfaces.
        static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            // Each profile segment becomes its own band of seg + 1 vertex pairs, with the seam
            // duplicated at 0 and 2π. Normals are flat per band, so the bands meet with hard
            // shading edges. The pan gives 7 × 65 × 2 = 910 vertices.
            var vs = new List<Vector3>(); var ns = new List<Vector3>(); var ts = new List<int>();
            for (int i = 0; i < prof.Length - 1; i++)
            {
                Vector2 a = prof[i], b = prof[i + 1];
                // Rotating the tangent by -90 degrees points the normal to the right of travel.
                // The pan's first segment gets a mostly downward normal, and its returning inner
                // segments get upward ones.
                Vector2 t = (b - a); Vector2 n = new Vector2(t.y, -t.x).normalized; // outward normal
                int start = vs.Count;
                for (int s = 0; s <= seg; s++)
                {
                    float ang = s / (float)seg * Mathf.PI * 2f;
                    float cx = Mathf.Cos(ang), cz = Mathf.Sin(ang);
                    vs.Add(new Vector3(a.x * cx, a.y, a.x * cz));
                    vs.Add(new Vector3(b.x * cx, b.y, b.x * cz));
                    Vector3 nn = new Vector3(n.x * cx, n.y, n.x * cz);
                    ns.Add(nn); ns.Add(nn);
                }
                for (int s = 0; s < seg; s++)
                {
                    // Vertices alternate a, b within each ring step, so i0 + 1 is the b vertex.
                    // Two triangles join each step to the next one.
                    int i0 = start + s * 2, i1 = i0 + 2;
                    ts.Add(i0); ts.Add(i0 + 1); ts.Add(i1 + 1);
                    ts.Add(i0); ts.Add(i1 + 1); ts.Add(i1);
                }
            }
            var m = new Mesh { name = meshName };
            m.SetVertices(vs); m.SetNormals(ns); m.SetTriangles(ts, 0); m.RecalculateBounds();
            return m;
        }



        Texture2D GlowTex { get { return Persist("tex_glow", () => BuildGlowTexture(96)); } }
        Material LineMat { get { return Persist("mat_line", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoLine" }); } }

        /// <summary>
        /// Falls back to the built-in Standard shader when the URP Lit shader is not found.
        /// </summary>
        static Material LitBase()
        {
            Shader sh = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!sh) sh = LabShaders.Find("Standard");
            return new Material(sh);
        }

        static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            // Sets whichever of the two colour properties the shader has, so one call serves both
            // lit shaders.
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        /// <summary>Turns emission on and sets its colour, where the material supports it.</summary>
        static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty(EmissionId)) return;
            // The keyword turns on the emission variant of the shader. The flag keeps the emission
            // out of global illumination, so only the material's own glow changes.
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }
    }
}
