/*
 * Builds and drives an in-lab step guide, and holds the lab's asset and material helpers.
 * BuildGuideCard must run first: it creates the card, five step rows and a hidden gold tag that
 * later calls restyle and move. Guide restyles those rows for a step list and sets _gMute. Point,
 * PointPanel and PointAll then move halos, pill pulsing and canvas sorting overrides onto new
 * targets, recording them in _gTargets, _gOn, _gTagTargets and _gHalos. StepGuide runs each frame
 * to drain deferred requests, scroll list targets into view, animate the pulse and keep the tag
 * above the targets. The rest caches owned meshes, textures and sprites by key and sets up colours
 * and materials.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Utilities.TextRenderSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    public partial class ElectroLab : MonoBehaviour
    {
        // A compact numbered guide panel placed in the middle column. Each action
        // gets one step row (indexed dot + full sentence); completed rows fade,
        // and the current step is gold.
        void BuildGuideCard(Transform content)
        {
            // With _fresh set, the card is pinned to the top-left corner with an 8px inset and a
            // fixed 340 width, and a ContentSizeFitter sizes its height to its rows.
            var panel = Card(_mid, "Guide Card", Hex("141a3a", 0.96f), 12f, new RectOffset(12, 12, 10, 12), 6f);
            if (_fresh)
            {
                panel.anchorMin = panel.anchorMax = new Vector2(0f, 1f);
                panel.pivot = new Vector2(0f, 1f);
                panel.anchoredPosition = new Vector2(8f, -8f);
                panel.sizeDelta = new Vector2(340f, 0f);
                Get<ContentSizeFitter>(panel.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            // Guide hides the card through this reference.
            _gCard = panel.gameObject;

            var head = HBox(panel, 8f, TextAnchor.MiddleLeft, "Guide Head");
            _gTitle = Txt(head, "এখন কী করবেন", 17f, CGold, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Title");
            // A flexible width lets the title take the spare space, which pushes the close button
            // to the right edge.
            if (_fresh) Flex(_gTitle.gameObject, 1f);
            var close = UiRect("Close", head, true);
            var closeBg = Get<Image>(close.gameObject);
            if (_fresh)
            {
                var closeLe = Get<LayoutElement>(close.gameObject);
                // The close button is a fixed 32x32 square that never stretches.
                closeLe.minWidth = closeLe.preferredWidth = closeLe.minHeight = closeLe.preferredHeight = 32f;
                closeLe.flexibleWidth = 0f;
                closeBg.sprite = Round;
                closeBg.color = new Color(1f, 1f, 1f, 0.10f);
                // Two thin bars, centred and rotated +45 and -45 degrees, form an X; they take no
                // raycasts, so clicks reach the button's background.
                for (var k = 0; k < 2; k++)
                {
                    var bar = UiRect(k == 0 ? "Bar A" : "Bar B", close, true);
                    var b = Get<Image>(bar.gameObject);
                    bar.anchorMin = bar.anchorMax = new Vector2(0.5f, 0.5f);
                    bar.pivot = new Vector2(0.5f, 0.5f);
                    bar.sizeDelta = new Vector2(16f, 2.6f);
                    bar.anchoredPosition = Vector2.zero;
                    bar.localRotation = Quaternion.Euler(0f, 0f, k == 0 ? 45f : -45f);
                    b.color = CInk;
                    b.raycastTarget = false;
                    Get<LayoutElement>(bar.gameObject).ignoreLayout = true;
                }
            }
            var closeBtn = Get<Button>(close.gameObject);
            if (_fresh)
            {
                // The round background is the button's tint target, so hover feedback shows on it.
                closeBtn.targetGraphic = closeBg;
                var cc = closeBtn.colors;
                cc.highlightedColor = new Color(2.5f, 2.5f, 2.5f);
                cc.colorMultiplier = 3f;
                closeBtn.colors = cc;
                // Keyboard and gamepad navigation never select this button.
                closeBtn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            closeBtn.onClick.AddListener(CloseGuide);

            // Exactly five rows are built; Guide shows only as many as there are steps, so any
            // steps past the fifth get no row.
            for (var k = 0; k < 5; k++)
            {
                var row = UiRect("Step", panel, true);
                var fresh = _fresh;
                var bg = Get<Image>(row.gameObject);
                if (fresh)
                {
                    bg.sprite = Round;
                    bg.type = Image.Type.Sliced;
                    bg.pixelsPerUnitMultiplier = 3.5555556f;
                    bg.raycastTarget = false;
                    var hl = Get<HorizontalLayoutGroup>(row.gameObject);
                    hl.padding = new RectOffset(8, 8, 6, 6);
                    hl.spacing = 10f;
                    hl.childAlignment = TextAnchor.MiddleLeft;
                    hl.childControlWidth = hl.childControlHeight = true;
                    hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                }
                // The badge label is k+1 passed through ElectroContent.Bn, so the rows are
                // numbered one to five.
                var badge = Plain(row, "Number", CMuted, 28f, 28f, 14f);
                var num = Txt(badge.transform, ElectroContent.Bn(k + 1), 15f, Hex("0b0f22", 1f),
                    FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (_fresh)
                {
                    // The number fills the badge without wrapping and ignores layout, so it stays
                    // centred over the badge.
                    Stretch(num.rectTransform, 0f, 0f, 0f, 0f);
                    num.textWrappingMode = TextWrappingModes.NoWrap;
                    Get<LayoutElement>(num.gameObject).ignoreLayout = true;
                }
                // The step sentence starts empty; Guide writes it and restyles it.
                var text = Txt(row, "", 16f, CMuted, FontStyles.Normal,
                    TextAlignmentOptions.MidlineLeft, "Text");
                if (_fresh)
                {
                    Flex(text.gameObject, 1f);
                    text.lineSpacing = 6f;
                }
                // Keeping each row's parts here lets Guide restyle a row without searching the
                // hierarchy.
                _gRows.Add(new GuideRow { go = row.gameObject, bg = bg, badge = badge, num = num, text = text });
            }

            // Tooltip-style gold pill above the targeted element, parented to the
            // UI root so it renders above the dock and panels.
            _gTag = UiRect("Guide Tag", _uiRoot, false);
            var tagCg = Get<Image>(_gTag.gameObject);
            tagCg.sprite = Round;
            tagCg.type = Image.Type.Sliced;
            tagCg.pixelsPerUnitMultiplier = 2.2857144f;
            tagCg.color = CGold;
            tagCg.raycastTarget = false;
            // A bottom-centre pivot means StepGuide's position lands on the tag's bottom edge, so
            // the tag sits just above its target.
            _gTag.pivot = new Vector2(0.5f, 0f);
            _gTag.anchorMin = _gTag.anchorMax = new Vector2(0.5f, 0f);
            var hv = Get<HorizontalLayoutGroup>(_gTag.gameObject);
            hv.padding = new RectOffset(12, 12, 2, 4);
            hv.childControlWidth = hv.childControlHeight = true;
            hv.childForceExpandWidth = hv.childForceExpandHeight = false;
            hv.childAlignment = TextAnchor.MiddleCenter;
            // This overrides the true set two lines up: the group sizes only width, while the
            // height stays fixed at 30 because vertical fitting is unconstrained.
            hv.childControlHeight = false;
            var fit = Get<ContentSizeFitter>(_gTag.gameObject);
            fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fit.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30f);
            _gTagText = Txt(_gTag, "এখানে চাপুন", 15f, Hex("2b1d00", 1f), FontStyles.Bold,
                TextAlignmentOptions.Center, "Text");
            _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
            _gTagText.lineSpacing = 0f;
            _gTagText.margin = Vector4.zero;
            // Centred on the midline inside the strictly 30px-tall rect.
            _gTagText.alignment = TextAlignmentOptions.Midline;
            _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30f);
            // The tag stays hidden until PointAll finds a target for it.
            _gTag.gameObject.SetActive(false);
        }

        void Guide(string[] steps, int cur)
        {
            // A null list becomes empty, so every loop and Length check below still works.
            _gSteps = steps ?? new string[0];
            _gCur = cur;
            // Every step before cur is recorded by its text, so steps with identical text share
            // done state, even across later calls.
            for (var k = 0; k < cur && k < _gSteps.Length; k++) _gDone.Add(_gSteps[k]);
            var complete = true;
            foreach (var s in _gSteps) complete &= _gDone.Contains(s);
            // The guide is muted if the user closed it, every step is done, cur is past the end,
            // or the current step was already done. The cur >= Length test comes before the index,
            // so an empty list with cur 0 never reads steps[0].
            _gMute = _gClosed || complete || cur >= _gSteps.Length || _gDone.Contains(_gSteps[cur]);
            if (_gCard) _gCard.SetActive(false);
            // The last step is recorded only after _gMute is set, so it still highlights this
            // time, but any later call that lands on it again is muted.
            if (cur == _gSteps.Length - 1) _gDone.Add(_gSteps[cur]);

            // Story-page rows: one per step.
            for (var k = 0; k < _gRows.Count; k++)
            {
                var gr = _gRows[k];
                // Rows beyond the step count are hidden.
                var has = k < _gSteps.Length;
                gr.go.SetActive(has);
                if (!has) continue;
                SetText(gr.text, _gSteps[k]);
                // Steps before cur show as done with a good-colour badge, cur shows as active with
                // a gold badge and bold white text, and later steps stay muted.
                var done = k < cur;
                var active = k == cur;
                const string inkHex = "0b0f22";
                gr.bg.color = active ? Hex("2e2463", 1f) : new Color(1f, 1f, 1f, done ? 0.03f : 0f);
                gr.badge.color = done ? CGood : active ? CGold : Hex("343a66", 1f);
                gr.num.color = (done || active) ? Hex(inkHex, 1f) : CMuted;
                gr.text.color = active ? Color.white : done ? Fade(CGood, 0.85f) : CMuted;
                gr.text.fontStyle = active ? FontStyles.Bold : FontStyles.Normal;
            }
            // Past the end, the title shows a finish message; otherwise it shows a counter. For
            // example, three steps with cur 1 give 2/3, and Min keeps the counter from passing the
            // total.
            if (_gTitle) SetText(_gTitle, cur >= _gSteps.Length
                ? "সব ধাপ শেষ! আবার করে দেখতে পারেন" : "এখন কী করবেন · ধাপ " + ElectroContent.Bn(Mathf.Min(cur + 1, _gSteps.Length)) + "/" + ElectroContent.Bn(_gSteps.Length));
        }

        /// <summary>
        /// Point takes only dock pills and PointPanel only panel rects; either one replaces all
        /// earlier highlights.
        /// </summary>
        void Point(params Pill[] dock) { PointAll(dock, null); }
        void PointPanel(params RectTransform[] panel) { PointAll(null, panel); }

        // Clears the previous highlights, then highlights the given dock pills
        // and panel rects and places the tag above them.
        void PointAll(Pill[] dock, RectTransform[] panel)
        {
            // Never mutate layout while a canvas rebuild is in progress: record
            // the request and drain it from StepGuide instead.
            if (CanvasUpdateRegistry.IsRebuildingLayout() ||
                CanvasUpdateRegistry.IsRebuildingGraphics())
            {
                // Only the newest request during a rebuild survives, because each deferred call
                // overwrites the stored arguments.
                _gPending = true;
                _gPendDock = dock;
                _gPendPanel = panel;
                return;
            }
            _gPending = false;
            // First, every earlier highlight is undone: pills turn off and return to scale 1.
            foreach (var p in _gOn)
                if (p != null && p.button)
                {
                    SetPillOn(p, false);
                    p.button.transform.localScale = Vector3.one;
                }
            _gOn.Clear();
            foreach (var t in _gTargets)
                if (t)
                {
                    t.localScale = Vector3.one;
                    Image h;
                    // The halo is only hidden and stays cached in _gHalos, so AddTarget can reuse
                    // it.
                    if (_gHalos.TryGetValue(t, out h) && h) h.gameObject.SetActive(false);
                    var c = t.GetComponent<Canvas>();
                    // The sorting override is switched off, but the Canvas component added by
                    // AddTarget remains.
                    if (c) c.overrideSorting = false;
                }
            _gTargets.Clear();
            // A muted guide clears every highlight and hides the tag.
            if (_gMute)
            {
                if (_gTag) _gTag.gameObject.SetActive(false);
                return;
            }
            if (dock != null)
                foreach (var p in dock)
                    if (p != null && p.button && p.button.gameObject.activeSelf)
                    {
                        SetPillOn(p, true);
                        _gOn.Add(p);
                        AddTarget(p.button.transform as RectTransform);
                    }
            if (panel != null)
                foreach (var r in panel)
                    if (r) AddTarget(r);
            if (!_gTag) return;
            _gTagTargets.Clear();
            foreach (var t in _gTargets)
                if (t && !t.GetComponentInParent<ScrollRect>()) _gTagTargets.Add(t);
            // The tag shows only in play mode, and only when at least one target lies outside a
            // scroll list.
            _gTag.gameObject.SetActive(_gTagTargets.Count > 0 && Application.isPlaying);
            _gTag.SetAsLastSibling();
            if (Application.isPlaying)
            {
                var c = _gTag.GetComponent<Canvas>();
                if (!c) c = _gTag.gameObject.AddComponent<Canvas>();
                c.overrideSorting = true;
                // Sorting order +41 keeps the tag above its targets, which AddTarget places at
                // +40.
                c.sortingOrder = canvasSortingOrder + 41;
            }
            // The plural text is chosen from all targets, so scroll-list targets count too.
            if (_gTagText) SetText(_gTagText, _gTargets.Count > 1 ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
        }

        void AddTarget(RectTransform t)
        {
            // There is no duplicate check, so passing the same rect twice lists it twice.
            _gTargets.Add(t);
            Image halo;
            // Each target gets one cached halo, which is rebuilt if the old one was destroyed.
            if (!_gHalos.TryGetValue(t, out halo) || !halo)
            {
                var ho = UiRect("Guide Halo", t, false);
                halo = Get<Image>(ho.gameObject);
                ho.anchorMin = Vector2.zero;
                ho.anchorMax = Vector2.one;
                ho.pivot = new Vector2(0.5f, 0.5f);
                // The halo stretches over the target with an 8px outset on every side and ignores
                // layout.
                ho.offsetMin = new Vector2(-8f, -8f);
                ho.offsetMax = new Vector2(8f, 8f);
                Get<LayoutElement>(ho.gameObject).ignoreLayout = true;
                halo.sprite = StrokeSprite(8f);
                halo.type = Image.Type.Sliced;
                halo.pixelsPerUnitMultiplier = 2f;
                halo.color = CHalo;
                halo.raycastTarget = false;
                _gHalos[t] = halo;
            }
            halo.gameObject.SetActive(true);
            // Moving the halo to the last sibling draws it over the target's other children.
            halo.transform.SetAsLastSibling();
            if (Application.isPlaying)
            {
                // A target inside a scroll list gets no sorting Canvas; instead StepGuide scrolls
                // it into view over the next four frames.
                if (t.GetComponentInParent<ScrollRect>()) { _gScrollFrames = 4; return; }
                var c = t.GetComponent<Canvas>();
                // A nested Canvas needs its own GraphicRaycaster, or clicks stop reaching the
                // target. Both components are added once, and later calls reuse them.
                if (!c) { c = t.gameObject.AddComponent<Canvas>(); t.gameObject.AddComponent<GraphicRaycaster>(); }
                c.overrideSorting = true;
                c.sortingOrder = canvasSortingOrder + 40;
            }
        }

        // Scrolls the enclosing list so the targets sit inside its viewport
        // with a small margin.
        void ScrollTargetsIntoView()
        {
            ScrollRect sr = null;
            RectTransform vp = null;
            float minY = float.MaxValue, maxY = float.MinValue;
            foreach (var t in _gTargets)
            {
                // Only the first ScrollRect found is used; targets in other lists, inactive
                // targets and lists without content or viewport are skipped.
                if (!t || !t.gameObject.activeInHierarchy) continue;
                var s = t.GetComponentInParent<ScrollRect>();
                if (!s || !s.content || !s.viewport) continue;
                if (sr && s != sr) continue;
                sr = s;
                vp = s.viewport;
                // All four corners of each target go into viewport space, giving the targets'
                // combined vertical extent.
                t.GetWorldCorners(GCorners);
                for (var k = 0; k < 4; k++)
                {
                    var y = vp.InverseTransformPoint(GCorners[k]).y;
                    minY = Mathf.Min(minY, y);
                    maxY = Mathf.Max(maxY, y);
                }
            }
            if (!sr) return;
            var vr = vp.rect;
            const float pad = 26f;
            var shift = 0f;
            // Suppose the viewport spans -300 to 0 and a target spans -340 to -310. With the 26
            // pad, the bottom -366 falls below -300, so shift = min(66, 0 - (-284)) = 66. The cap
            // keeps the top from passing its own padded edge.
            if (maxY + pad > vr.yMax) shift = -(maxY + pad - vr.yMax);
            else if (minY - pad < vr.yMin) shift = Mathf.Min(vr.yMin - (minY - pad), vr.yMax - (maxY + pad));
            // Shifts under half a unit are ignored.
            if (Mathf.Abs(shift) < 0.5f) return;
            var ct = sr.content;
            var cmax = Mathf.Max(0f, ct.rect.height - vr.height);
            var p = ct.anchoredPosition;
            // Content y is clamped between 0 and the overflow height, which assumes y 0 is the top
            // of the list and larger y scrolls further down.
            p.y = Mathf.Clamp(p.y + shift, 0f, cmax);
            ct.anchoredPosition = p;
            // Zeroing the velocity stops leftover inertia from pulling the list away again.
            sr.velocity = Vector2.zero;
        }

        // Breathing pulse: active pills scale 1.00→1.05, halos fade between
        // 0.75 and 1.0 alpha, and the tag bobs above the first target.
        void StepGuide()
        {
            // Drain a deferred highlight request (see PointAll's rebuild guard).
            if (_gPending) PointAll(_gPendDock, _gPendPanel);
            // Targets inside a scroll list are snapped into view for a few frames.
            if (_gScrollFrames > 0) { _gScrollFrames--; ScrollTargetsIntoView(); }
            var now = Time.unscaledTime;
            // The pulse swings 0 to 1 about every 1.14 seconds. It uses unscaled time, so it keeps
            // moving when timeScale is 0.
            var pulse = 0.5f + 0.5f * Mathf.Sin(now * 5.5f);
            foreach (var t in _gTargets)
            {
                Image h;
                if (t && _gHalos.TryGetValue(t, out h) && h)
                    h.color = new Color(CHalo.r, CHalo.g, CHalo.b, 0.75f + 0.25f * pulse);
            }
            foreach (var p in _gOn)
                if (p != null && p.button)
                    p.button.transform.localScale = Vector3.one * (1f + 0.05f * pulse);
            if (!_gTag || !_gTag.gameObject.activeSelf) return;
            // The tag hides itself if its first target is gone or inactive, and stays hidden until
            // PointAll runs again.
            if (_gTagTargets.Count == 0 || !_gTagTargets[0]
                || !_gTagTargets[0].gameObject.activeInHierarchy)
            {
                _gTag.gameObject.SetActive(false);
                return;
            }
            var first = _gTagTargets[0];
            first.GetWorldCorners(GCorners);
            var last = _gTagTargets[_gTagTargets.Count - 1];
            (last ? last : first).GetWorldCorners(GCorners2);
            // Corner 1 is top-left and corner 2 is top-right, so x is midway across the whole span
            // from the first target to the last, and y is the first target's top.
            var pos = new Vector3((GCorners[1].x + GCorners2[2].x) * 0.5f, GCorners[1].y, 0f);
            var s = _uiRoot ? _uiRoot.lossyScale.y : 1f;
            // The lift of 6 to 11 units is multiplied by the root's scale, so the bob stays the
            // same size in canvas units.
            _gTag.position = pos + Vector3.up * ((6f + 5f * pulse) * s);
        }

        // Marks an asset as not saved and records it as owned by the lab.
        T Own<T>(T obj) where T : UnityEngine.Object
        {
            // A null or destroyed object is returned as is and not recorded.
            if (!obj) return obj;
            // DontSave keeps the object out of scene saves; _owned keeps a reference to it.
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        static UnityEngine.Color Hex(string h, float a = 1f)
        {
            Color c;
            ColorUtility.TryParseHtmlString("#" + h, out c);
            // The given alpha always replaces any alpha in the string; for example, Hex("141a3a",
            // 0.96f) gives the card colour at 0.96.
            c.a = a;
            return c;
        }

        static Color Fade(Color c, float a)
        {
            // Scales alpha rather than setting it: 0.8 * 0.85 = 0.68.
            c.a *= a;
            return c;
        }

        /// <summary>
        /// Gives an eight-digit RGBA hex, for example Color.red becomes FF0000FF.
        /// </summary>
        static string Key(Color c) { return ColorUtility.ToHtmlStringRGBA(c); }

        // Runs the text through MultiLangText, then rejoins font runs that the
        // engine closed right before a sup/sub tag.
        static string P(string s)
        {
            var set = Utilities.TextRenderSystem.MultiLangText.Process(s);
            // Empty output, or output with no font close tag right after another tag, is returned
            // unchanged.
            if (string.IsNullOrEmpty(set) || set.IndexOf("></font>", StringComparison.Ordinal) < 0) return set;
            string prev;
            // The replacement repeats until a pass changes nothing, so nested or adjacent matches
            // that one pass leaves behind are also handled.
            do { prev = set; set = FontInSup.Replace(set, "</font><$1>"); }
            while (set != prev);
            return set;
        }

        // Scene-lifetime assets are cached by name and reused on every rebuild
        // while the cached object is still alive.
        T Persist<T>(string key, Func<T> make) where T : UnityEngine.Object
        {
            UnityEngine.Object live;
            // Unity's bool test fails for destroyed objects, so a destroyed entry is rebuilt. An
            // entry of another type under the same key is replaced.
            if (_assets.TryGetValue(key, out live) && live is T cached && cached) return cached;
            var obj = Own(make());
            _assets[key] = obj;
            return obj;
        }

        // Cached sprite built from a generated texture, with an equal border on
        // every side for slicing.
        Sprite PersistSprite(string key, Func<Texture2D> makeTex, float border)
        {
            UnityEngine.Object live;
            if (_assets.TryGetValue(key, out live) && live is Sprite cached && cached) return cached;
            var tex = makeTex();
            // The sprite has a centred pivot, 100 pixels per unit and a full-rect mesh. Its border
            // is in texture pixels, the same on all four sides.
            var s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f),
                100f, 0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            s.name = key;
            // The texture is owned too, but only the sprite goes into the cache, so a rebuilt
            // sprite also makes a fresh texture.
            Own(tex);
            _assets[key] = Own(s);
            return s;
        }

        /// <summary>
        /// Each key caches its own mesh, so these three are separate BuildSphere results built with
        /// different arguments.
        /// </summary>
        Mesh SphereMesh => Persist("mesh_sphere", () => BuildSphere(64, 40, false));
        Mesh AtomMesh => Persist("mesh_atom", () => BuildSphere(32, 20, false));
        Mesh DomeMesh => Persist("mesh_dome", () => BuildSphere(48, 24, true));

        Mesh QuadMesh => Persist("mesh_quad", BuildQuad);

        Mesh ConeMesh => Persist("mesh_cone", BuildCone);

        Mesh BoxMesh => Persist("mesh_glassbox", () => RoundBox(1f, 1f, 1f, 0.12f));

        /// <summary>
        /// This profile runs from the axis out along the bottom, up the wall and back in along the
        /// top, giving a cylinder with both caps and 48 segments.
        /// </summary>
        Mesh CylMesh => Persist("mesh_cyl", () => Lathe("IsoCylinder",
            new[] { new Vector2(0f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 0.5f) }, 48));

        /// <summary>
        /// This profile runs up the outer surface to the rim, then back down the inner surface to
        /// the axis, giving a thin-walled dish.
        /// </summary>
        Mesh PanMesh => Persist("mesh_pan", () => Lathe("IsoPan",
            new[] { new Vector2(0f, 0f), new Vector2(0.3f, 0.015f), new Vector2(0.44f, 0.09f), new Vector2(0.5f, 0.2f),
                new Vector2(0.47f, 0.205f), new Vector2(0.41f, 0.11f), new Vector2(0.28f, 0.05f), new Vector2(0f, 0.035f) }, 64));

        // Solid of revolution about the y-axis: each profile segment becomes a
        // quad strip with its own face normal. No UVs.
        static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            var vs = new List<Vector3>();
            var ns = new List<Vector3>();
            var ts = new List<int>();
            for (var k = 0; k < prof.Length - 1; k++)
            {
                var p = prof[k]; var q = prof[k + 1];
                var d = q - p;
                // Rotating the segment direction clockwise gives its outward normal, so profile
                // order decides which side faces out. For example, (0,-0.5) to (0.5,-0.5) gives
                // (0,-1), a downward-facing cap.
                var outward = new Vector2(d.y, -d.x).normalized;
                var b = vs.Count;
                // The loop makes seg+1 columns, so the seam vertex appears at both 0 and 2π and
                // the strip closes without wrapping indices.
                for (var i = 0; i <= seg; i++)
                {
                    var a = i / (float)seg * Mathf.PI * 2f;
                    var c = Mathf.Cos(a); var s = Mathf.Sin(a);
                    vs.Add(new Vector3(p.x * c, p.y, p.x * s));
                    vs.Add(new Vector3(q.x * c, q.y, q.x * s));
                    var n = new Vector3(outward.x * c, outward.y, outward.x * s);
                    ns.Add(n); ns.Add(n);
                }
                for (var i = 0; i < seg; i++)
                {
                    // Vertices alternate p and q per column. The two triangles join column i to
                    // column i+1, and they use only this segment's vertices, so each segment is
                    // shaded flat.
                    var v = b + i * 2; var w = v + 2;
                    ts.Add(v); ts.Add(v + 1); ts.Add(w + 1);
                    ts.Add(v); ts.Add(w + 1); ts.Add(w);
                }
            }
            // The cylinder has 3 segments with 49 columns of 2 vertices, giving 294 vertices and
            // 288 triangles.
            var m = new Mesh { name = meshName };
            m.SetVertices(vs);
            m.SetNormals(ns);
            m.SetTriangles(ts, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// The glow texture is built once at size 96 and then reused.
        /// </summary>
        Texture2D GlowTex => Persist("tex_glow", () => BuildGlowTexture(96));

        // Vertex-coloured material for wires and outlines.
        Material LineMat => Persist("mat_line", () =>
            new Material(LabShaders.Find("Sprites/Default")) { name = "IsoLine" });

        // URP Lit when available, otherwise the built-in Standard shader.
        static Material LitBase()
        {
            var shader = LabShaders.Find("Universal Render Pipeline/Lit");
            // If URP Lit cannot be found, Standard is used.
            if (!shader) shader = LabShaders.Find("Standard");
            return new Material(shader);
        }

        static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            // Both colour properties are set when present, so the same call works on either
            // shader.
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty(EmissionId)) return;
            mat.EnableKeyword("_EMISSION");
            // The emission shows on the material itself and is left out of global illumination.
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }
    }
}
