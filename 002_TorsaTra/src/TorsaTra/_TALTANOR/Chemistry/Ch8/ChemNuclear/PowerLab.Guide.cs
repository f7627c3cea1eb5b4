/*
 * Builds and drives an on-screen lab guide: a card that lists up to five job steps, plus pulsing
 * rings and a floating tag that point at the controls to press. The file also holds a per-key
 * cache of generated meshes, textures, sprites and materials. BuildGuideCard creates the card
 * rows, the close button and a hidden tag. Guide fills the rows from a step array and the current
 * index, and decides whether pointing is muted. Point, PointPanel and PointAll release the
 * previous targets and claim new ones, deferring the work while a canvas is rebuilding. StepGuide
 * replays any deferred call, scrolls targets into view and animates the halos, the pill scale and
 * the tag, all through the shared _g fields.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    /// <summary>
    /// PowerLab GUIDE — a little card with the engine's job steps, each marked as it is done,
    /// the current one highlighted, and pulsing GOLD HALOS on exactly the controls to press.
    /// Pure chrome.
    /// </summary>
    public partial class PowerLab
    {
        // -------------------------------------------------- GUIDE

        void BuildGuideCard(Transform content)
        {
            // Anchoring and sizing below are written only when _fresh holds; otherwise the card
            // keeps whatever layout it already has and only the field references are collected
            // again.
            RectTransform gcard = Card(_mid, "Guide Card", Hex("141a3a", 0.96f), 12f, new RectOffset(12, 12, 10, 12), 6f);
            if (_fresh)
            {
                // Fixed width, own corner, shrink-to-fit height.
                gcard.anchorMin = gcard.anchorMax = new Vector2(0f, 1f);
                gcard.pivot = new Vector2(0f, 1f);
                gcard.anchoredPosition = new Vector2(8f, -8f);
                gcard.sizeDelta = new Vector2(340f, 0f);
                // With the width fixed at 340 and the height at preferred size, the card grows or
                // shrinks with the number of visible step rows.
                Get<ContentSizeFitter>(gcard.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _gCard = gcard.gameObject;

            RectTransform head = HBox(gcard, 8f, TextAnchor.MiddleLeft, "Guide Head");
            _gTitle = Txt(head, "এখন কী করবেন", 17f, CGold, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh)
            {
                Flex(_gTitle.gameObject, 1f);
            }
            RectTransform close = UiRect("Close", head);
            bool fcl = _fresh;
            Image cls = Get<Image>(close.gameObject);
            if (fcl)
            {
                LayoutElement cle = Get<LayoutElement>(close.gameObject);
                // Min and preferred are both 32, so the pill stays a 32×32 square, and a flexible
                // width of 0 leaves all spare head width to the title's flex of 1.
                cle.preferredWidth = cle.preferredHeight = cle.minWidth = cle.minHeight = 32f;
                cle.flexibleWidth = 0f;
                cls.sprite = Round;
                cls.color = new Color(1f, 1f, 1f, 0.10f);
                // × is TWO bars through the centre.
                for (int gb = 0; gb < 2; gb++)
                {
                    RectTransform bar = UiRect(gb == 0 ? "Bar A" : "Bar B", close);
                    Image mk = Get<Image>(bar.gameObject);
                    bar.anchorMin = bar.anchorMax = new Vector2(0.5f, 0.5f);
                    bar.pivot = new Vector2(0.5f, 0.5f);
                    bar.sizeDelta = new Vector2(16f, 2.6f);
                    bar.anchoredPosition = Vector2.zero;
                    // Two 16×2.6 bars rotated by +45° and −45° about the pill centre cross to form
                    // the ×. ignoreLayout keeps any layout on the pill from moving them.
                    bar.localRotation = Quaternion.Euler(0f, 0f, gb == 0 ? 45f : -45f);
                    mk.color = CInk;
                    mk.raycastTarget = false;
                    Get<LayoutElement>(bar.gameObject).ignoreLayout = true;
                }
            }
            Button cb = Get<Button>(close.gameObject);
            if (fcl)
            {
                // cls is the pill's own Image, so colours and transitions land on the pill.
                // navigation None keeps the button out of keyboard/gamepad navigation.
                cb.targetGraphic = cls;
                ColorBlock cbc = cb.colors;
                // Values above 1, together with the multiplier, brighten the faint 10 % white pill
                // on hover instead of darkening it.
                cbc.highlightedColor = new Color(2.5f, 2.5f, 2.5f);
                cbc.colorMultiplier = 3f;
                cb.colors = cbc;
                cb.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            cb.onClick.AddListener(new UnityEngine.Events.UnityAction(CloseGuide));

            // Exactly five rows are built. Guide shows only as many as there are steps, so steps
            // past the fifth have no row.
            for (int i = 0; i < 5; i++)
            {
                RectTransform row = UiRect("Step", gcard);
                bool fr = _fresh;
                Image bg = Get<Image>(row.gameObject);
                if (fr)
                {
                    bg.sprite = Round;
                    bg.type = Image.Type.Sliced;
                    bg.pixelsPerUnitMultiplier = 3.5555556f;
                    bg.raycastTarget = false;
                    HorizontalLayoutGroup hl = Get<HorizontalLayoutGroup>(row.gameObject);
                    hl.padding = new RectOffset(8, 8, 6, 6);
                    hl.spacing = 10f;
                    hl.childAlignment = TextAnchor.MiddleLeft;
                    hl.childControlWidth = hl.childControlHeight = true;
                    hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                }
                Image badge = Plain(row, "Number", CMuted, 28f, 28f, 14f);
                TextMeshProUGUI num = Txt(badge.transform, PowerContent.Bn(i + 1), 15f, Hex("0b0f22"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (_fresh)
                {
                    // The digit fills the badge disc's own rect.
                    Stretch(num.rectTransform, 0f, 0f, 0f, 0f);
                    num.textWrappingMode = TextWrappingModes.NoWrap;
                    Get<LayoutElement>(num.gameObject).ignoreLayout = true;
                }
                TextMeshProUGUI ln = Txt(row, "", 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
                if (_fresh)
                {
                    Flex(ln.gameObject, 1f);
                    ln.lineSpacing = 6f;
                }

                // Rows are stored in build order, so row index i is the step index i that Guide
                // writes into it.
                _gRows.Add(new GuideRow { go = row.gameObject, bg = bg, badge = badge, num = num, text = ln });
            }

            // World-space pointer at the control to press: ONE reusable tag under _uiRoot.
            _gTag = UiRect("Guide Tag", _uiRoot, false);
            Image tp = Get<Image>(_gTag.gameObject);
            tp.sprite = Round;
            tp.type = Image.Type.Sliced;
            tp.pixelsPerUnitMultiplier = 2.2857144f;
            tp.color = CGold;
            tp.raycastTarget = false;
            // Pivot and anchor sit at the bottom centre, so the position StepGuide writes is the
            // tag's lower edge, and the tag rises above that spot.
            _gTag.pivot = new Vector2(0.5f, 0f);
            _gTag.anchorMax = _gTag.anchorMin = new Vector2(0.5f, 0f);
            HorizontalLayoutGroup tgl = Get<HorizontalLayoutGroup>(_gTag.gameObject);
            // A real inner gap, and CONTENT-FIT width.
            tgl.padding = new RectOffset(12, 12, 2, 4);
            tgl.childControlWidth = tgl.childControlHeight = true;
            tgl.childForceExpandWidth = tgl.childForceExpandHeight = false;
            tgl.childAlignment = TextAnchor.MiddleCenter;
            // The height is fixed below; the fitter only sizes the width.
            tgl.childControlHeight = false;
            ContentSizeFitter gfit = Get<ContentSizeFitter>(_gTag.gameObject);
            gfit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            gfit.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            // The vertical fit is unconstrained, so this 30-unit height stays as set while the
            // fitter adjusts only the width to the text.
            _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30f);
            _gTagText = Txt(_gTag, "এখানে চাপুন", 15f, Hex("2b1d00"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
            _gTagText.lineSpacing = 0f;
            _gTagText.margin = Vector4.zero;
            _gTagText.alignment = TextAlignmentOptions.Midline;
            _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30f);
            _gTag.gameObject.SetActive(false);
        }

        void Guide(string[] steps, int cur)
        {
            // The CALLER's array, not a copy.
            _gSteps = steps ?? new string[0];
            _gCur = cur;
            // Steps already passed stay marked.
            for (int i = 0; i < cur && i < _gSteps.Length; i++) _gDone.Add(_gSteps[i]);
            bool all = true;
            foreach (string w in _gSteps) all &= _gDone.Contains(w);
            // Closed, every step done, past the end, or the current step already done → mute.
            _gMute = _gClosed || all || cur >= _gSteps.Length || _gDone.Contains(_gSteps[cur]);
            // The card is hidden on every call; nothing in Guide shows it again.
            if (_gCard) _gCard.SetActive(false);
            // The last step is marked done only after _gMute is computed. The first arrival at the
            // last step still points, but a repeat call with the same cur mutes.
            if (cur == _gSteps.Length - 1)
            {
                // Reaching the final step counts it as done.
                _gDone.Add(_gSteps[cur]);
            }

            for (int i = 0; i < _gRows.Count; i++)
            {
                GuideRow r = _gRows[i];
                bool on = i < _gSteps.Length;
                r.go.SetActive(on);
                if (!on) continue;

                SetText(r.text, _gSteps[i]);
                bool done = i < cur;
                bool now = i == cur;
                // The current row gets a solid tint, done rows a 3 % white wash, and future rows
                // stay transparent.
                r.bg.color = now ? Hex("2e2463") : new Color(1f, 1f, 1f, done ? 0.03f : 0f);
                r.badge.color = done ? CGood : (now ? CGold : Hex("343a66"));
                r.num.color = (done || now) ? Hex("0b0f22") : CMuted;
                r.text.color = now ? Color.white : (done ? Fade(CGood, 0.85f) : CMuted);
                r.text.fontStyle = now ? FontStyles.Bold : FontStyles.Normal;
            }
            // Past the end the title switches to the finished message. Otherwise it shows k/n with
            // k = min(cur + 1, n); for example cur = 1 of 4 steps gives 2/4.
            if (_gTitle) SetText(_gTitle, cur >= _gSteps.Length ? "সব ধাপ শেষ! আবার করে দেখতে পারেন" : "এখন কী করবেন · ধাপ " + PowerContent.Bn(Mathf.Min(cur + 1, _gSteps.Length)) + "/" + PowerContent.Bn(_gSteps.Length));
        }

        void Point(params Pill[] dock)
        {
            // Both wrappers route through PointAll, so each call replaces every earlier target:
            // pointing at pills clears any panels pointed at before, and the reverse.
            PointAll(dock, null);
        }

        void PointPanel(params RectTransform[] panel)
        {
            PointAll(null, panel);
        }

        void PointAll(Pill[] dock, params RectTransform[] panel)
        {
            // Never change sorting or scale inside a canvas rebuild — defer to StepGuide.
            if (UnityEngine.UI.CanvasUpdateRegistry.IsRebuildingLayout() || UnityEngine.UI.CanvasUpdateRegistry.IsRebuildingGraphics())
            {
                // Only the latest deferred request is kept; StepGuide replays it on its next run
                // once no rebuild is in progress.
                _gPending = true;
                _gPendDock = dock;
                _gPendPanel = panel;
                return;
            }
            _gPending = false;
            // Release EVERY claim the previous call made.
            foreach (Pill p in _gOn)
            {
                if (p == null || !p.button) continue;
                SetPillOn(p, false);
                // Scale is reset because StepGuide pulses pointed pills; without the reset a
                // released pill would keep its last pulse size.
                p.button.transform.localScale = Vector3.one;
            }
            _gOn.Clear();
            foreach (RectTransform r in _gTargets)
            {
                if (!r) continue;
                r.localScale = Vector3.one;
                Image h;
                if (_gHalos.TryGetValue(r, out h) && h) h.gameObject.SetActive(false);
                Canvas cv = r.GetComponent<Canvas>();
                // The Canvas that AddTarget added stays on the control with sorting switched off,
                // and a later AddTarget switches it back on.
                if (cv) cv.overrideSorting = false;
            }
            _gTargets.Clear();

            // The release above runs even when muted, so muting removes old rings and pill
            // highlights before the early return.
            if (_gMute)
            {
                if (_gTag) _gTag.gameObject.SetActive(false);
                return;
            }

            if (dock != null)
            {
                foreach (Pill p in dock)
                {
                    // activeSelf checks only the pill's own flag, so a pill under an inactive
                    // parent can still be claimed.
                    if (p == null || !p.button || !p.button.gameObject.activeSelf) continue;
                    SetPillOn(p, true);
                    _gOn.Add(p);
                    AddTarget((RectTransform)p.button.transform);
                }
            }
            if (panel != null)
            {
                foreach (RectTransform r in panel)
                {
                    if (r) AddTarget(r);
                }
            }

            // Targets inside a ScrollRect point with the pulsing ring alone; the tag only follows
            // targets outside scroll columns.
            if (!_gTag) return;
            _gTagTargets.Clear();
            foreach (RectTransform r in _gTargets)
            {
                // Tag targets are the targets with no ScrollRect above them. Scrolled controls get
                // only their ring.
                if (r && !r.GetComponentInParent<ScrollRect>()) _gTagTargets.Add(r);
            }
            // The tag appears only in play mode and only when at least one target lies outside a
            // scroll column.
            _gTag.gameObject.SetActive(_gTagTargets.Count > 0 && Application.isPlaying);
            _gTag.SetAsLastSibling();
            if (Application.isPlaying)
            {
                Canvas tg = _gTag.GetComponent<Canvas>();
                if (!tg) tg = _gTag.gameObject.AddComponent<Canvas>();
                tg.overrideSorting = true;
                tg.sortingOrder = canvasSortingOrder + 41;  // above a ring's own +40
            }
            // The plural text follows the count of all targets, including scrolled ones, even
            // though the tag sits only over the non-scrolled ones.
            if (_gTagText) SetText(_gTagText, _gTargets.Count > 1 ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
        }

        void AddTarget(RectTransform t)
        {
            // No duplicate check is made, so the same rect passed twice is listed twice. Its ring
            // is shared through _gHalos.
            _gTargets.Add(t);
            Image ring;
            // A ring is built once per target and reused. A destroyed ring fails the `!ring` test
            // and is built again.
            if (!_gHalos.TryGetValue(t, out ring) || !ring)
            {
                RectTransform rh = UiRect("Guide Halo", t, false);
                ring = Get<Image>(rh.gameObject);
                rh.anchorMin = Vector2.zero;
                rh.anchorMax = Vector2.one;
                rh.pivot = new Vector2(0.5f, 0.5f);
                // The ±8 offsets make the ring extend 8 units past every edge of its target.
                rh.offsetMin = new Vector2(-8f, -8f);
                rh.offsetMax = new Vector2(8f, 8f);
                Get<LayoutElement>(rh.gameObject).ignoreLayout = true;
                ring.sprite = StrokeSprite(8f);
                ring.type = Image.Type.Sliced;
                ring.pixelsPerUnitMultiplier = 2f;
                ring.color = CHalo;
                ring.raycastTarget = false;
                _gHalos[t] = ring;
            }
            ring.gameObject.SetActive(true);
            // As the last sibling, the ring draws over the target's own children.
            ring.transform.SetAsLastSibling();

            // In edit mode only the rings are shown; no canvases are added to the controls.
            if (!Application.isPlaying) return;
            if (t.GetComponentInParent<ScrollRect>())
            {
                // Scrolled targets get no sorting canvas. Instead StepGuide runs
                // ScrollTargetsIntoView on each of its next four passes.
                _gScrollFrames = 4;
                return;
            }
            Canvas c = t.GetComponent<Canvas>();
            if (!c)
            {
                c = t.gameObject.AddComponent<Canvas>();
                // A nested canvas with override sorting needs its own GraphicRaycaster, or the
                // control it lifts would stop receiving clicks.
                t.gameObject.AddComponent<GraphicRaycaster>();
            }
            c.overrideSorting = true;
            // +40 lifts the target above the base canvas, and the tag at +41 stays above the
            // target.
            c.sortingOrder = canvasSortingOrder + 40;
        }

        // Everything pointed at in a scroll column is brought into its viewport at once.
        void ScrollTargetsIntoView()
        {
            // lo and hi gather the lowest and highest viewport-space y of every corner of every
            // usable target in the first scroll column found.
            ScrollRect sr = null;
            RectTransform vp = null;
            float lo = float.MaxValue;
            float hi = float.MinValue;
            foreach (RectTransform t in _gTargets)
            {
                if (!t || !t.gameObject.activeInHierarchy) continue;
                ScrollRect s = t.GetComponentInParent<ScrollRect>();
                if (!s || !s.content || !s.viewport) continue;
                if (sr && s != sr) continue;  // only the first scroll column
                sr = s;
                vp = s.viewport;
                t.GetWorldCorners(GCorners);
                for (int i = 0; i < 4; i++)
                {
                    float y = vp.InverseTransformPoint(GCorners[i]).y;
                    lo = Mathf.Min(lo, y);
                    hi = Mathf.Max(hi, y);
                }
            }
            if (!sr) return;
            Rect vr = vp.rect;
            const float reserve = 26f;  // ring margin + room above it
            float dy = 0f;
            // Example: viewport yMin −400, yMax 0, targets spanning lo −450 to hi −300. The top
            // fits, so the bottom rule gives dy = min(−400 − (−476), 0 − (−274)) = min(76, 274) =
            // 76, lifting the span without pushing its top out.
            if (hi + reserve > vr.yMax) dy = -(hi + reserve - vr.yMax);
            else if (lo - reserve < vr.yMin) dy = Mathf.Min(vr.yMin - (lo - reserve), vr.yMax - (hi + reserve));
            if (Mathf.Abs(dy) < 0.5f) return;
            RectTransform content = sr.content;
            // The clamp keeps the content inside its scroll extent: 0 at one end, content height
            // minus viewport height at the other, and 0 when the content is shorter than the
            // viewport.
            float range = Mathf.Max(0f, content.rect.height - vr.height);
            Vector2 pos = content.anchoredPosition;
            pos.y = Mathf.Clamp(pos.y + dy, 0f, range);
            content.anchoredPosition = pos;
            // Zeroing the velocity stops leftover inertia from scrolling the targets back out.
            sr.velocity = Vector2.zero;
        }

        void StepGuide()
        {
            if (_gPending)
            {
                PointAll(_gPendDock, _gPendPanel);
            }
            if (_gScrollFrames > 0)
            {
                _gScrollFrames--;
                ScrollTargetsIntoView();
            }

            float now = Time.unscaledTime;
            // f swings between 0 and 1 about every 1.14 s (2π / 5.5). It runs on unscaled time, so
            // it keeps pulsing when timeScale is 0.
            float f = 0.5f + 0.5f * Mathf.Sin(now * 5.5f);
            foreach (RectTransform r in _gTargets)
            {
                Image h;
                if (r && _gHalos.TryGetValue(r, out h) && h)
                {
                    // Halo alpha moves between 0.75 and 1.0 in step with f.
                    h.color = new Color(CHalo.r, CHalo.g, CHalo.b, 0.75f + 0.25f * f);
                }
            }
            // Pointed dock pills pulse by up to +5 %.
            foreach (Pill p in _gOn)
            {
                if (p != null && p.button) p.button.transform.localScale = Vector3.one * (1f + 0.05f * f);
            }

            if (!_gTag || !_gTag.gameObject.activeSelf) return;
            // If the first tag target is gone or inactive, the tag hides and stays hidden until
            // the next PointAll.
            if (_gTagTargets.Count == 0 || !_gTagTargets[0] || !_gTagTargets[0].gameObject.activeInHierarchy)
            {
                _gTag.gameObject.SetActive(false);
                return;
            }
            RectTransform tg = _gTagTargets[0];
            Vector3[] c = GCorners;
            tg.GetWorldCorners(c);
            RectTransform last = _gTagTargets[_gTagTargets.Count - 1];
            Vector3[] c2 = GCorners2;
            (last ? last : tg).GetWorldCorners(c2);
            // World corners come as bottom-left, top-left, top-right, bottom-right. So c[1] is the
            // first target's top-left and c2[2] the last target's top-right, and their x midpoint
            // centres the tag over the whole span.
            Vector3 spot = new Vector3((c[1].x + c2[2].x) * 0.5f, c[1].y, 0f);  // above the first target, centred over the span
            float ls = _uiRoot ? _uiRoot.lossyScale.y : 1f;
            // The bob of 6 to 11 canvas units is multiplied by _uiRoot's lossy scale to turn it
            // into world units.
            _gTag.position = spot + Vector3.up * ((6f + 5f * f) * ls);
        }

        // -------------------------------------------------- ASSETS

        // Track EVERY asset the lab creates.
        T Own<T>(T obj) where T : Object
        {
            // A null or destroyed object is returned unchanged and is not tracked.
            if (!obj) return obj;
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        static Color Hex(string h, float a = 1f)
        {
            // The parse result is not checked, and the alpha argument always replaces the parsed
            // alpha.
            ColorUtility.TryParseHtmlString("#" + h, out Color c);
            c.a = a;
            return c;
        }

        static Color Fade(Color c, float a)
        {
            // The existing alpha is scaled, not replaced: an alpha of 0.8 faded by 0.85 becomes
            // 0.68.
            c.a *= a;
            return c;
        }

        static string Key(Color c)
        {
            // The string includes alpha, so colours that differ only in alpha give different
            // strings.
            return ColorUtility.ToHtmlStringRGBA(c);
        }

        static string P(string s)
        {
            return Utilities.TextRenderSystem.MultiLangText.Process(s);
        }

        // Shared cache: an asset is built once per key and reused while it lives.
        T Persist<T>(string key, System.Func<T> make) where T : Object
        {
            // A key whose object was destroyed, or that holds another type, fails these tests, so
            // a new asset is made and overwrites the entry.
            if (_assets.TryGetValue(key, out Object prior) && prior is T old && old) return old;
            T made = Own(make());
            _assets[key] = made;
            return made;
        }

        Sprite PersistSprite(string key, System.Func<Texture2D> makeTex, float border)
        {
            if (_assets.TryGetValue(key, out Object prior) && prior is Sprite old && old) return old;
            Texture2D tex = makeTex();
            // The border is the same on all four sides and is given in texture pixels, which lets
            // the sprite slice. Pixels per unit is 100.
            Sprite spr = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height),
                new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect,
                new Vector4(border, border, border, border));
            spr.name = key;
            // Only the sprite is stored under the key; the texture is tracked by Own but not
            // cached on its own.
            Own(tex);
            _assets[key] = Own(spr);
            return spr;
        }

        Mesh SphereMesh => Persist("mesh_sphere", () => BuildSphere(64, 40, false));
        Mesh AtomMesh => Persist("mesh_atom", () => BuildSphere(32, 20, false));
        Mesh DomeMesh => Persist("mesh_dome", () => BuildSphere(48, 24, true));
        Mesh QuadMesh => Persist("mesh_quad", BuildQuad);
        Mesh ConeMesh => Persist("mesh_cone", BuildCone);
        Mesh BoxMesh => Persist("mesh_glassbox", () => RoundBox(1f, 1f, 1f, 0.12f));
        Mesh CylMesh => Persist("mesh_cyl", () => Lathe("IsoCylinder",
            new[] { new Vector2(0f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 0.5f) }, 48));
        Mesh PanMesh => Persist("mesh_pan", () => Lathe("IsoPan",
            new[] { new Vector2(0f, 0f), new Vector2(0.30f, 0.015f), new Vector2(0.44f, 0.09f),
                new Vector2(0.50f, 0.20f), new Vector2(0.47f, 0.205f), new Vector2(0.41f, 0.11f),
                new Vector2(0.28f, 0.05f), new Vector2(0f, 0.035f) }, 64));

        // Lathe: spins an (r, y) profile around the Y axis into one shell.
        static Mesh Lathe(string meshName, Vector2[] prof, int seg)
        {
            var V = new List<Vector3>();
            var N = new List<Vector3>();
            var T = new List<int>();
            // Each profile edge becomes its own band of vertices, so normals are smooth around the
            // axis but break at every profile corner. Example: CylMesh's 4 points give 3 bands of
            // 49 × 2 = 98 vertices, 294 in all, with 288 triangles.
            for (int i = 0; i < prof.Length - 1; i++)
            {
                Vector2 a = prof[i], b = prof[i + 1];
                Vector2 d = b - a;
                // Outward normal in the (r, y) plane.
                Vector2 n = new Vector2(d.y, -d.x).normalized;

                int p0 = V.Count;
                // seg + 1 columns repeat the first column at 2π, so the band closes its seam
                // without wrapping indices. No UVs are written.
                for (int s = 0; s <= seg; s++)
                {
                    float th = s / (float)seg * Mathf.PI * 2f;
                    float c = Mathf.Cos(th);
                    float sn = Mathf.Sin(th);
                    V.Add(new Vector3(a.x * c, a.y, a.x * sn));
                    V.Add(new Vector3(b.x * c, b.y, b.x * sn));
                    Vector3 nn = new Vector3(n.x * c, n.y, n.x * sn);
                    N.Add(nn);
                    N.Add(nn);
                }
                for (int s = 0; s < seg; s++)
                {
                    int i0 = p0 + s * 2;
                    int i1 = i0 + 2;
                    T.Add(i0); T.Add(i0 + 1); T.Add(i1 + 1);
                    T.Add(i0); T.Add(i1 + 1); T.Add(i1);
                }
            }
            Mesh m = new Mesh { name = meshName };
            m.SetVertices(V);
            m.SetNormals(N);
            m.SetTriangles(T, 0);
            m.RecalculateBounds();
            return m;
        }

        Texture2D GlowTex => Persist("tex_glow", () => BuildGlowTexture(96));

        Material LineMat => Persist("mat_line", () => new Material(LabShaders.Find("Sprites/Default")) { name = "IsoLine" });

        // URP Lit when available, Standard otherwise.
        static Material LitBase()
        {
            Shader sh = LabShaders.Find(
                "Universal Render Pipeline/Lit");
            // Standard is used when URP Lit is not found.
            if (!sh) sh = LabShaders.Find("Standard");
            return new Material(sh);
        }

        static void SetColor(Material mat, Color c)
        {
            if (!mat) return;
            // Both property IDs are tried, so the colour lands on whichever one the material's
            // shader exposes.
            if (mat.HasProperty(ColorId)) mat.SetColor(ColorId, c);
            if (mat.HasProperty(LegacyColorId)) mat.SetColor(LegacyColorId, c);
        }

        static void SetEmission(Material mat, Color c)
        {
            if (!mat || !mat.HasProperty(EmissionId)) return;
            mat.EnableKeyword("_EMISSION");
            // With GI flags set to None, the emission lights only the material itself and does not
            // feed global illumination.
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            mat.SetColor(EmissionId, c);
        }
    }
}
