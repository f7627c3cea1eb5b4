/*
 * Builds and animates an on-screen step guide for the lab: a card of numbered step rows, pulsing
 * halos around the controls to use next, and a floating gold tag above them. Guide writes the step
 * list into prebuilt rows and keeps a running collection of finished step texts; that collection
 * decides whether pointing is muted. PointAll resets the previous highlights, then lights pills
 * and rects, adds halos, lifts non-scroll targets into their own sorting canvas and marks
 * scroll-hosted ones for scrolling. StepGuide is run repeatedly: it applies pointing that was
 * deferred during a canvas rebuild, scrolls targets into view, pulses halos and pills from
 * unscaled time and places the tag. Also holds colour and text helpers and procedural meshes,
 * textures and materials, each built once, cached by key and marked DontSave.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    public partial class MeasureLab : MonoBehaviour
    {
        #region Actionable guide — shows the current step and WHERE to tap (halo + tag).
        /// <summary>
        /// Creates the card, close button, five step rows and the hidden tag. Layout and look
        /// settings are applied only while _fresh is set; references, the row list and the close
        /// listener are set up either way.
        /// </summary>
        void BuildGuideCard(Transform content)
        {
            var card = Card(_mid, "Guide Card",
                Hex("111a2c", 0.96f), 12f, new RectOffset(12, 12, 10, 12), 6f);
            if (_fresh)
            {
                // A fresh card is pinned to the top-left with an 8px inset and a fixed 340px
                // width; its height comes from the ContentSizeFitter's preferred size.
                card.anchorMin = card.anchorMax = new Vector2(0, 1); card.pivot = new Vector2(0, 1);
                card.anchoredPosition = new Vector2(8, -8); card.sizeDelta = new Vector2(340, 0);
                Get<ContentSizeFitter>(card.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _gCard = card.gameObject;

            var head = HBox(card, 8f, TextAnchor.MiddleLeft, "Guide Head");
            _gTitle = Txt(head, "এখন কী করবেন", 17f, CGold, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(_gTitle.gameObject);
            var close = UiRect("Close", head, true);
            bool closeFresh = _fresh;
            var closeImg = Get<Image>(close.gameObject);
            if (closeFresh)
            {
                var le = Get<LayoutElement>(close.gameObject);
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 32f;
                le.flexibleWidth = 0f;
                closeImg.sprite = Round;
                closeImg.color = new Color(1f, 1f, 1f, 0.10f);
                // Two 16×2.6 bars rotated +45° and −45° form an X centred in the 32px round
                // button. They ignore layout and raycasts, so clicks land on the circle image.
                for (int i = 0; i < 2; i++)
                {
                    var bar = UiRect(i == 0 ? "Bar A" : "Bar B", close, true);
                    var b = Get<Image>(bar.gameObject);
                    bar.anchorMin = bar.anchorMax = new Vector2(0.5f, 0.5f); bar.pivot = new Vector2(0.5f, 0.5f);
                    bar.sizeDelta = new Vector2(16f, 2.6f); bar.anchoredPosition = Vector2.zero;
                    bar.localRotation = Quaternion.Euler(0, 0, i == 0 ? 45f : -45f);
                    b.color = CInk; b.raycastTarget = false;
                    Get<LayoutElement>(bar.gameObject).ignoreLayout = true;
                }
            }
            var closeBtn = Get<Button>(close.gameObject);
            // A highlighted tint above 1 with colour multiplier 3 makes the faint 10%-white circle
            // much brighter on hover. Navigation is off, so keyboard or pad focus never lands on
            // the button.
            if (closeFresh) { closeBtn.targetGraphic = closeImg; var cc = closeBtn.colors; cc.highlightedColor = new Color(2.5f, 2.5f, 2.5f); cc.colorMultiplier = 3f; closeBtn.colors = cc; closeBtn.navigation = new Navigation { mode = Navigation.Mode.None }; }
            closeBtn.onClick.AddListener(() => CloseGuide());

            // Exactly five rows are built; Guide hides rows past the step count, and steps beyond
            // the fifth get no row, although the title still counts them.
            for (int r = 0; r < 5; r++)
            {
                var row = UiRect("Step", card, true);
                bool rowFresh = _fresh;
                var bgImg = Get<Image>(row.gameObject);
                if (rowFresh)
                {
                    bgImg.sprite = Round; bgImg.type = Image.Type.Sliced;
                    bgImg.pixelsPerUnitMultiplier = 3.5555556f;
                    bgImg.raycastTarget = false;
                    var h = Get<HorizontalLayoutGroup>(row.gameObject);
                    h.padding = new RectOffset(8, 8, 6, 6); h.spacing = ActionGap;
                    h.childAlignment = TextAnchor.MiddleLeft;
                    h.childControlWidth = h.childControlHeight = true;
                    h.childForceExpandWidth = h.childForceExpandHeight = false;
                }
                var badge = Plain(row, "Number", CMuted, 28f, 28f, ActionPad);
                var num = Txt(badge.transform, MeasureContent.Bn(r + 1), 15f, Hex("0b0f22", 1f),
                    FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (_fresh)
                {
                    Stretch(num.rectTransform);
                    num.textWrappingMode = TextWrappingModes.NoWrap;
                    Get<LayoutElement>(num.gameObject).ignoreLayout = true;
                }
                var text = Txt(row, "", 16f, CMuted, FontStyles.Normal,
                    TextAlignmentOptions.MidlineLeft, "Text");
                if (_fresh) { Flex(text.gameObject); text.lineSpacing = 6f; }
                // Keeping row, background, badge and text references lets Guide recolour rows
                // without looking them up again.
                _gRows.Add(new GuideRow { go = row.gameObject, bg = bgImg, badge = badge, num = num, text = text });
            }

            // The tag hangs off _uiRoot, not the card, so it can float over any panel. Its
            // bottom-centre pivot makes its position the point just above the targets that
            // StepGuide sets.
            _gTag = UiRect("Guide Tag", _uiRoot, false);
            var tagImg = Get<Image>(_gTag.gameObject);
            tagImg.sprite = Round; tagImg.type = Image.Type.Sliced;
            tagImg.pixelsPerUnitMultiplier = 2.2857144f;
            tagImg.color = CGold;
            tagImg.raycastTarget = false;
            _gTag.pivot = new Vector2(0.5f, 0f);
            _gTag.anchorMin = _gTag.anchorMax = new Vector2(0.5f, 0f);   // positioned in world space per frame
            var tagH = Get<HorizontalLayoutGroup>(_gTag.gameObject);
            tagH.padding = new RectOffset(12, 12, 2, 4);
            tagH.childControlWidth = tagH.childControlHeight = true;
            tagH.childForceExpandWidth = tagH.childForceExpandHeight = false;
            tagH.childAlignment = TextAnchor.MiddleCenter;
            // Height control is turned back off after both were enabled, so the text keeps its own
            // 30px height inside the fixed-height tag.
            tagH.childControlHeight = false;
            var tagFit = Get<ContentSizeFitter>(_gTag.gameObject);
            tagFit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            tagFit.verticalFit   = ContentSizeFitter.FitMode.Unconstrained;
            // The vertical fit is unconstrained, so the 30px height set here stays; only the width
            // follows the text's preferred size.
            _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30f);
            _gTagText = Txt(_gTag, "এখানে চাপুন", 15f, Hex("2b1d00", 1f),
                FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
            _gTagText.lineSpacing = 0f;
            _gTagText.margin = Vector4.zero;
            _gTagText.alignment = TextAlignmentOptions.Midline;
            _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30f);
            // Starts hidden; PointAll shows it only when there are targets outside scroll views.
            _gTag.gameObject.SetActive(false);
        }

        // Fills the step list and the title for the current step `cur`; steps before it count as done.
        void Guide(string[] steps, int cur)
        {
            // A null list is treated as empty, which hides every row and shows the completion
            // title.
            _gSteps = steps ?? new string[0];
            _gCur = cur;
            // Finished step texts accumulate across calls, so a step with the same text in a later
            // list also counts as done.
            for (int i = 0; i < cur && i < _gSteps.Length; i++) _gDone.Add(_gSteps[i]);
            bool done = true;
            foreach (string s in _gSteps) done &= _gDone.Contains(s);
            // Pointing is muted when the guide was closed, every step is done, cur is past the
            // end, or the current step was finished before. The cur bound check comes first, so
            // the indexer is never reached with cur at or past the end.
            _gMute = _gClosed || done || cur >= _gSteps.Length || _gDone.Contains(_gSteps[cur]);
            if (_gCard) _gCard.SetActive(false);
            // The last step is recorded as done when it becomes current. Example with steps A,B,C:
            // Guide(steps,2) adds A and B, then C here; calling Guide(steps,2) again finds all
            // done and mutes.
            if (cur == _gSteps.Length - 1) _gDone.Add(_gSteps[cur]);
            for (int i = 0; i < _gRows.Count; i++)
            {
                var r = _gRows[i];
                bool on = i < _gSteps.Length;
                r.go.SetActive(on);
                if (!on) continue;
                SetText(r.text, _gSteps[i]);
                // Done rows get a green badge and a faint background, the current row a gold badge
                // and bold white text on CardActive, and upcoming rows stay muted.
                bool isDone = i < cur, isCur = i == cur;
                r.bg.color = isCur ? CardActive : new Color(1f, 1f, 1f, isDone ? 0.03f : 0f);
                r.badge.color = isDone ? CGood : isCur ? CGold : Hex("2a3a55", 1f);
                r.num.color = isDone || isCur ? Hex("0b0f22", 1f) : CMuted;
                r.text.color = isCur ? Color.white : isDone ? Fade(CGood, .85f) : CMuted;
                r.text.fontStyle = isCur ? FontStyles.Bold : FontStyles.Normal;
            }
            // The step number is clamped to the count; for example 3 steps with cur 1 show 2/3,
            // and cur 3 or more shows the completion message.
            if (_gTitle) SetText(_gTitle, cur >= _gSteps.Length
                ? "সব ধাপ শেষ! আবার করে দেখতে পারেন"
                : "এখন কী করবেন · ধাপ " +
                  MeasureContent.Bn(Mathf.Min(cur + 1, _gSteps.Length)) + "/" + MeasureContent.Bn(_gSteps.Length));
        }

        // Points at controls: lights the given pills, halos and pulses each target, shows a tag above
        // the targets outside scroll views and scrolls the scroll-hosted ones into view.
        void Point(params Pill[] dock) => PointAll(dock, null);
        void PointPanel(params RectTransform[] panel) => PointAll(null, panel);
        /// <summary>
        /// Either argument may be null. It always clears the previous pills and targets first, so
        /// each call replaces the whole highlight set instead of adding to it.
        /// </summary>
        void PointAll(Pill[] dock = null, RectTransform[] panel = null)
        {
            // Never reposition while the canvas is rebuilding; apply on the next guide step instead.
            if (CanvasUpdateRegistry.IsRebuildingLayout() || CanvasUpdateRegistry.IsRebuildingGraphics())
            {
                // The requested targets are stored and StepGuide retries them on its next run.
                _gPending = true; _gPendDock = dock; _gPendPanel = panel; return;
            }
            _gPending = false;
            foreach (var p in _gOn)
                if (p != null && p.button) { SetPillOn(p, false); p.button.transform.localScale = Vector3.one; }
            _gOn.Clear();
            // Undo the previous targets: halos off, lifted canvases back to normal sorting.
            foreach (var t in _gTargets)
                if (t) { t.localScale = Vector3.one; if (_gHalos.TryGetValue(t, out var halo) && halo) halo.gameObject.SetActive(false);
                        var childCanvas = t.GetComponent<Canvas>();
                        // Only overrideSorting is switched off; canvases that AddTarget created
                        // stay on the targets.
                        if (childCanvas) childCanvas.overrideSorting = false; }
            _gTargets.Clear();
            // When muted, the old highlights are still cleared above, so nothing stays lit.
            if (_gMute) { if (_gTag) _gTag.gameObject.SetActive(false); return; }
            if (dock != null)
                foreach (var p in dock)
                    if (p != null && p.button && p.button.gameObject.activeSelf)
                    { SetPillOn(p, true); _gOn.Add(p); AddTarget((RectTransform)p.button.transform); }
            if (panel != null)
                foreach (var t in panel) if (t) AddTarget(t);
            if (!_gTag) return;
            _gTagTargets.Clear();
            // The tag only follows targets outside scroll content; those inside are scrolled into
            // view instead.
            foreach (var t in _gTargets) if (t && !InScroll(t)) _gTagTargets.Add(t);
            // In edit mode the tag is never shown.
            _gTag.gameObject.SetActive(_gTagTargets.Count > 0 && Application.isPlaying);
            _gTag.SetAsLastSibling();
            // Lifted one sorting step above the lifted targets (+40) so it floats over every panel. Play mode only.
            if (Application.isPlaying)
            {
                var tagCanvas = _gTag.GetComponent<Canvas>();
                if (!tagCanvas) tagCanvas = _gTag.gameObject.AddComponent<Canvas>();
                tagCanvas.overrideSorting = true;
                // At +41 the tag sits one sorting step above the targets lifted to +40, so it
                // draws over them.
                tagCanvas.sortingOrder = canvasSortingOrder + 41;
            }
            // The plural wording counts all targets, including scroll-hosted ones the tag does not
            // sit over.
            if (_gTagText) SetText(_gTagText, _gTargets.Count > 1
                ? "এগুলোর একটি চাপুন"
                : "এখানে চাপুন");
        }

        /// <summary>
        /// Halos are cached per target in _gHalos and created once as a child of the target; a
        /// destroyed halo is rebuilt.
        /// </summary>
        void AddTarget(RectTransform t)
        {
            _gTargets.Add(t);
            if (!_gHalos.TryGetValue(t, out var halo) || !halo)
            {
                var hostRt = UiRect("Guide Halo", t, false);
                halo = Get<Image>(hostRt.gameObject);
                // Fills the target's rect with an 8px margin on every side.
                hostRt.anchorMin = Vector2.zero; hostRt.anchorMax = Vector2.one;
                hostRt.pivot = new Vector2(0.5f, 0.5f);
                hostRt.offsetMin = new Vector2(-8f, -8f); hostRt.offsetMax = new Vector2(8f, 8f);
                Get<LayoutElement>(hostRt.gameObject).ignoreLayout = true;
                halo.sprite = StrokeSprite(8f);
                halo.type = Image.Type.Sliced;
                halo.pixelsPerUnitMultiplier = 2f;
                halo.color = CHalo;
                halo.raycastTarget = false;
                _gHalos[t] = halo;
            }
            halo.gameObject.SetActive(true);
            // Moving the halo to last sibling draws it over the target's other children.
            halo.transform.SetAsLastSibling();
            // Only in Play mode: targets inside a scroll content are scrolled into view instead of
            // being lifted into their own sorting canvas.
            if (!Application.isPlaying) return;
            // Scroll-hosted targets get four StepGuide runs of ScrollTargetsIntoView instead of a
            // sorting canvas.
            if (InScroll(t)) { _gScrollFrames = 4; return; }
            var c = t.GetComponent<Canvas>();
            if (!c)
            {
                c = t.gameObject.AddComponent<Canvas>();
                // A nested Canvas needs its own GraphicRaycaster for its graphics to keep
                // receiving clicks once lifted.
                t.gameObject.AddComponent<GraphicRaycaster>();
            }
            c.overrideSorting = true;
            c.sortingOrder = canvasSortingOrder + 40;
        }

        /// <summary>
        /// True only when t lies under a ScrollRect's content, so a scrollbar or viewport child of
        /// the ScrollRect returns false; a null t returns false.
        /// </summary>
        static bool InScroll(Transform t)
        {
            var sr = t ? t.GetComponentInParent<ScrollRect>() : null;
            return sr && sr.content && t.IsChildOf(sr.content);
        }

        // Scrolls the ScrollRect holding the targets so they sit inside its viewport with a 26px margin.
        void ScrollTargetsIntoView()
        {
            // Gathers the vertical span of every target in one scroll content, in viewport-local
            // units.
            ScrollRect sr = null; RectTransform vp = null; float minY = float.MaxValue, maxY = float.MinValue;
            foreach (var t in _gTargets)
            {
                if (!t || !t.gameObject.activeInHierarchy) continue;
                var s = t.GetComponentInParent<ScrollRect>();
                if (!s || !s.viewport || !s.content || !t.IsChildOf(s.content)) continue;
                // Only the first ScrollRect found is scrolled; targets in any other one are
                // ignored.
                if (sr && s != sr) continue;
                sr = s; vp = s.viewport;
                t.GetWorldCorners(GCorners);
                for (int i = 0; i < 4; i++)
                {
                    float y = vp.InverseTransformPoint(GCorners[i]).y;
                    if (y < minY) minY = y;
                    if (y > maxY) maxY = y;
                }
            }
            if (!sr) return;
            Rect vr = vp.rect;
            float delta = 0f;
            // Target too high: with viewport yMax 0 and maxY 10, delta is −36, lowering the
            // content so the top lands 26px below the edge.
            if (maxY + 26f > vr.yMax)      delta = -(maxY + 26f - vr.yMax);
            else if (minY - 26f < vr.yMin) delta = Mathf.Min(vr.yMin - (minY - 26f), vr.yMax - (maxY + 26f));
            if (Mathf.Abs(delta) < 0.5f) return;
            var rt = sr.content;
            // The clamp keeps anchoredPosition.y between 0 and content height minus viewport
            // height.
            float maxScroll = Mathf.Max(0f, rt.rect.height - vr.height);
            Vector2 ap = rt.anchoredPosition;
            ap.y = Mathf.Clamp(ap.y + delta, 0f, maxScroll);
            rt.anchoredPosition = ap;
            // Zeroing velocity stops leftover inertia from moving the content after the jump.
            sr.velocity = Vector2.zero;
        }

        /// <summary>
        /// beat swings between 0 and 1 at 5.5 rad/s, about one pulse every 1.14 seconds, driving
        /// halo alpha from 0.75 to 1 and pill scale from 1 to 1.05.
        /// </summary>
        void StepGuide()
        {
            if (_gPending) PointAll(_gPendDock, _gPendPanel);
            if (_gScrollFrames > 0) { _gScrollFrames--; ScrollTargetsIntoView(); }
            float t = Time.unscaledTime;
            float beat = 0.5f + 0.5f * Mathf.Sin(t * 5.5f);
            foreach (var tgt in _gTargets)
            {
                if (!tgt || !_gHalos.TryGetValue(tgt, out var halo) || !halo) continue;
                halo.color = new Color(CHalo.r, CHalo.g, CHalo.b, 0.75f + 0.25f * beat);
            }
            foreach (var p in _gOn) if (p != null && p.button)
                p.button.transform.localScale = Vector3.one * (1f + 0.05f * beat);
            if (!_gTag || !_gTag.gameObject.activeSelf) return;
            // If the first tagged target is gone or inactive the tag is hidden until PointAll
            // shows it again.
            if (_gTagTargets.Count == 0 || !_gTagTargets[0] || !_gTagTargets[0].gameObject.activeInHierarchy)
            { _gTag.gameObject.SetActive(false); return; }
            // Centred over the tagged group: from the first target's top-left to the last one's top-right.
            var first = _gTagTargets[0];
            var c = GCorners;
            first.GetWorldCorners(c);
            // A destroyed last target falls back to the first, so a single target centres the tag
            // on its own top edge.
            var last = _gTagTargets[_gTagTargets.Count - 1] ? _gTagTargets[_gTagTargets.Count - 1] : first;
            var c2 = GCorners2;
            last.GetWorldCorners(c2);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so c[1] and
            // c2[2] are the top-left of the first target and the top-right of the last.
            Vector3 anchor = new Vector3((c[1].x + c2[2].x) * 0.5f, c[1].y, 0f);
            // The bobbing gap is given in canvas pixels and scaled by _uiRoot.
            float scl = _uiRoot ? _uiRoot.lossyScale.y : 1f;
            // The gap bobs between 6 and 11 canvas pixels above the targets.
            _gTag.position = anchor + Vector3.up * ((6f + 5f * beat) * scl);
        }
        #endregion

        #region Small utilities
        /// <summary>
        /// Marks the object DontSave and records it in _owned; a null or destroyed object is
        /// returned unchanged.
        /// </summary>
        T Own<T>(T obj) where T : Object
        {
            if (!obj) return obj;
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        // hex "RRGGBB" + alpha -> colour
        static Color Hex(string h, float a = 1f)
        {
            ColorUtility.TryParseHtmlString("#" + h, out var c);
            // The given alpha always replaces whatever alpha was parsed.
            c.a = a; return c;
        }

        /// <summary>
        /// Scales the existing alpha rather than replacing it; for example, 0.85 on an opaque
        /// colour gives 0.85.
        /// </summary>
        static Color Fade(Color c, float a) { c.a *= a; return c; }

        /// <summary>
        /// Produces an RRGGBBAA hex string for a colour.
        /// </summary>
        static string Key(Color c) => ColorUtility.ToHtmlStringRGBA(c);

        // Passes text through the MultiLangText processing.
        static string P(string s) => Utilities.TextRenderSystem.MultiLangText.Process(s);

        /// <summary>
        /// A cached entry is reused only if it has the requested type and is not destroyed;
        /// otherwise make runs again and overwrites the key.
        /// </summary>
        T Persist<T>(string key, System.Func<T> make) where T : Object
        {
            if (_assets.TryGetValue(key, out var cached) && cached is T hit && hit) return hit;
            var made = Own(make());
            _assets[key] = made;
            return made;
        }

        /// <summary>
        /// The sprite uses the full texture, a centre pivot, 100 pixels per unit and the same
        /// border on all four sides. Both texture and sprite are owned, but only the sprite is
        /// cached under the key.
        /// </summary>
        Sprite PersistSprite(string key, System.Func<Texture2D> makeTex, float border = 0f)
        {
            if (_assets.TryGetValue(key, out var cached) && cached is Sprite hit && hit) return hit;
            var tex = makeTex();
            var s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f), 100f,
                0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            s.name = key;
            Own(tex);
            _assets[key] = Own(s);
            return s;
        }
        #endregion

        #region Mesh + texture + material factories
        // Each asset is built once and cached by key (see Persist).
        UnityEngine.Mesh SphereMesh => Persist("mesh_sphere", () => BuildSphere(64, 40, false));
        UnityEngine.Mesh AtomMesh   => Persist("mesh_atom"  , () => BuildSphere(32, 20, false));
        UnityEngine.Mesh DomeMesh   => Persist("mesh_dome"  , () => BuildSphere(48, 24, true));
        UnityEngine.Mesh QuadMesh   => Persist("mesh_quad"  , BuildQuad);
        UnityEngine.Mesh ConeMesh   => Persist("mesh_cone"  , BuildCone);
        UnityEngine.Mesh BoxMesh    => Persist("mesh_glassbox", () => RoundBox(1f, 1f, 1f, .12f));
        /// <summary>
        /// The profile runs from the axis out along the bottom, up the side and back in at the top,
        /// giving a closed cylinder of radius 0.5 and height 1 centred on the origin.
        /// </summary>
        UnityEngine.Mesh CylMesh    => Persist("mesh_cyl",
            () => Lathe("IsoCylinder", new[]{ new Vector2(0,-.5f), new Vector2(.5f,-.5f),
                new Vector2(.5f,.5f), new Vector2(0,.5f) }, 48));
        UnityEngine.Mesh PanMesh    => Persist("mesh_pan", () => Lathe("IsoPan", new[]{
            new Vector2(0f,0f), new Vector2(.30f,.015f), new Vector2(.44f,.090f), new Vector2(.50f,.200f),
            new Vector2(.47f,.205f), new Vector2(.41f,.110f),
            new Vector2(.28f,.050f), new Vector2(0f,0.035f) }, 64));
        // A lathe built point-by-point in code — no mesh ASSET has to ship in the build.
        static UnityEngine.Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tris = new List<int>();
            for (int p = 0; p < prof.Length - 1; p++)
            {
                Vector2 a = prof[p], b = prof[p + 1];
                // The normal is the segment direction turned a quarter turn and is shared by the
                // whole band, so edges stay hard. The bottom edge from (0,−.5) to (.5,−.5) gets
                // (0,−1), facing down, and the side from (.5,−.5) to (.5,.5) gets (1,0), facing
                // out.
                var tg = (b - a); var nv = new Vector2(tg.y, -tg.x).normalized;
                int start = verts.Count;
                for (int k = 0; k <= seg; k++)
                {
                    float ang = k / (float)seg * Mathf.PI * 2f, cs = Mathf.Cos(ang), sn = Mathf.Sin(ang);
                    verts.Add(new Vector3(a.x * cs, a.y, a.x * sn));
                    verts.Add(new Vector3(b.x * cs, b.y, b.x * sn));
                    var n = new Vector3(nv.x * cs, nv.y, nv.x * sn);
                    norms.Add(n); norms.Add(n);
                }
                for (int k = 0; k < seg; k++)
                {
                    // Each quad joins ring pair k to ring pair k+1; the even index is on profile
                    // point a and the odd one on b.
                    int i0 = start + k * 2, i1 = i0 + 2;
                    tris.Add(i0); tris.Add(i0 + 1); tris.Add(i1 + 1);
                    tris.Add(i0); tris.Add(i1 + 1); tris.Add(i1);
                }
            }
            var m = new UnityEngine.Mesh { name = meshName };
            m.SetVertices(verts); m.SetNormals(norms); m.SetTriangles(tris, 0); m.RecalculateBounds();
            return m;
        }

        Texture2D GlowTex => Persist("tex_glow", () => BuildGlowTexture(96));

        Material LineMat => Persist("mat_line", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoLine" });

        /// <summary>
        /// Uses the URP Lit shader when found and falls back to Standard.
        /// </summary>
        static Material LitBase()
        {
            Shader sh = LabShaders.Find("Universal Render Pipeline/Lit");
            if (!sh) sh = LabShaders.Find("Standard");
            return new Material(sh);
        }

        /// <summary>
        /// Writes whichever of the two colour properties the material has, so one call serves
        /// either shader family.
        /// </summary>
        static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        /// <summary>
        /// Enabling the _EMISSION keyword makes the emission colour take effect, and clearing the
        /// GI flags keeps it out of global illumination.
        /// </summary>
        static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty(EmissionId)) return;
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }
        #endregion
    }
}
