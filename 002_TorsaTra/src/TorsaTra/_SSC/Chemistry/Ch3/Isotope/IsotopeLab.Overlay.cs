/*
 * Builds the lab's overlay and side-panel widgets: a flash card, a bottom tip strip, a hint line,
 * and factories for info cards, numbered tab cards, badges, choice cards and pills. Every factory
 * starts with UiRect and then reads _fresh, and it applies anchors, sprites, layout and button
 * colours only when that flag is set. Strokes, text children and click listeners are added on
 * every call. TabCard and Pill records keep the graphics of each widget so that the static setters
 * can recolour, relabel or disable them later. BuildOverlay must run before ShowFlash, HideFlash
 * or ShowTip, because those return early or do nothing while _flash or _tip is unset.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

namespace TorsaTra._SSC.Chemistry.Ch3.Isotope
{
    public partial class IsotopeLab : MonoBehaviour
    {
        // Builds the centred flash card, the bottom tip card and the
        // prompt ribbon inside the centred window.
        private void BuildOverlay()
        {
            // Card at the top centre that holds a single message line; the flag is copied into a
            // local right after UiRect so the later checks use the value as it stood for this
            // object.
            var flashGo = UiRect("Flash", _mid, true);
            bool fresh = _fresh;
            var flashImg = Get<Image>(flashGo.gameObject);
            if (fresh)
            {
                // The pivot and anchors are both top-centre, so the card hangs 24 px below the top
                // edge and grows downward and sideways from the middle.
                flashGo.anchorMin = flashGo.anchorMax = new Vector2(0.5f, 1f);
                flashGo.pivot = new Vector2(0.5f, 1f);
                flashGo.anchoredPosition = new Vector2(0f, -24f);
                flashImg.sprite = Round;
                flashImg.type = Image.Type.Sliced;
                // The sprite's corner is scaled by 32 / radius, so a 14 px radius gives about
                // 2.29; the other cards use the same formula with their own radius.
                flashImg.pixelsPerUnitMultiplier = 32f / 14f;
                flashImg.color = Hex("0a0e1e", 0.9f);
                flashImg.raycastTarget = false;
                var flashLay = Get<VerticalLayoutGroup>(flashGo.gameObject);
                flashLay.padding = new RectOffset(22, 22, 12, 14);
                flashLay.childAlignment = TextAnchor.MiddleCenter;
                flashLay.childControlWidth = flashLay.childControlHeight = true;
                flashLay.childForceExpandWidth = flashLay.childForceExpandHeight = false;
                // Both axes fit to preferred size, so the card's width and height follow the text
                // inside the padding (22 px left and right, 12 top, 14 bottom).
                var flashFit = Get<ContentSizeFitter>(flashGo.gameObject);
                flashFit.horizontalFit = flashFit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            // The stroke and text child are added whether or not the card was freshly set up; the
            // radius 14 matches the 32 / 14 multiplier above.
            StrokeChild(flashGo, CAccent, 14f);
            _flash = Txt(flashGo, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
            // No wrapping, so a long flash message widens the card instead of breaking onto new
            // lines.
            if (fresh) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            // Starts hidden; ShowFlash turns on the parent of _flash, which is this object.
            flashGo.gameObject.SetActive(false);

            // ---------- Tip card (full-width bottom strip) ----------
            var tipGo = UiRect("Tip", _mid, true);
            // Strip stretched across the bottom of _mid, used for longer multi-line tips.
            bool tipFresh = _fresh;
            var tipImg = Get<Image>(tipGo.gameObject);
            if (tipFresh)
            {
                tipGo.anchorMin = new Vector2(0f, 0f);
                tipGo.anchorMax = new Vector2(1f, 0f);
                tipGo.pivot = new Vector2(0.5f, 0f);
                // Sits 54 px above the bottom edge, which is just above the hint ribbon that spans
                // 14 to 44 px.
                tipGo.anchoredPosition = new Vector2(0f, 54f);
                // Negative width delta with 0..1 anchors leaves a 20 px gap on each side; only the
                // height is fitted to content.
                tipGo.sizeDelta = new Vector2(-40f, 0f);
                tipImg.sprite = Round;
                tipImg.type = Image.Type.Sliced;
                tipImg.pixelsPerUnitMultiplier = 32f / 12f;
                tipImg.color = Hex("0a0e1e", 0.9f);
                tipImg.raycastTarget = false;
                var tipLay = Get<VerticalLayoutGroup>(tipGo.gameObject);
                tipLay.padding = new RectOffset(16, 16, 10, 12);
                tipLay.childControlWidth = tipLay.childControlHeight = true;
                tipLay.childForceExpandWidth = true;
                tipLay.childForceExpandHeight = false;
                var tipFit = Get<ContentSizeFitter>(tipGo.gameObject);
                tipFit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(tipGo, Hex("4dabf7"), 12f);
            // Top-left text that wraps inside the strip, since the layout forces the child to full
            // width.
            _tip = Txt(tipGo, "", 18f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
            if (tipFresh) _tip.lineSpacing = 14f;
            tipGo.gameObject.SetActive(false);

            // ---------- The prompt ribbon (pinned low over the beam) ----------
            var hintGo = UiRect("Hint", _mid, true);
            // The hint is text only, with no card, stroke or hidden start state, so it is visible
            // once built.
            bool hintFresh = _fresh;
            _hint = Get<TextMeshProUGUI>(hintGo.gameObject);
            if (hintFresh)
            {
                hintGo.anchorMin = new Vector2(0f, 0f);
                hintGo.anchorMax = new Vector2(1f, 0f);
                hintGo.pivot = new Vector2(0.5f, 0f);
                hintGo.anchoredPosition = new Vector2(0f, 14f);
                // Full width and a fixed 30 px height, anchored 14 px up from the bottom.
                hintGo.sizeDelta = new Vector2(0f, 30f);
                // The Bangla font is applied only when one is assigned; otherwise the TextMeshPro
                // default stays.
                if (banglaFont) _hint.font = banglaFont;
                _hint.fontSize = 17f;
                _hint.color = Fade(CStageInk, 0.6f);
                _hint.alignment = TextAlignmentOptions.Center;
                _hint.raycastTarget = false;
            }
        }

        /// <summary>
        /// Shows the flash card with a bold pink title and, when sub is non-empty, a second line at
        /// 80% size; time is stored in _flashT.
        /// </summary>
        private void ShowFlash(string title, string sub, float time)
        {
            if (!_flash) return;
            // For example, title "Stable" with an empty sub gives only the bold coloured title and
            // no newline.
            var msg = "<b><color=#F8A5C8>" + title + "</color></b>" +
                      (string.IsNullOrEmpty(sub) ? "" : "\n<size=80%>" + sub + "</size>");
            SetText(_flash, msg);
            // The text's parent is the Flash card created in BuildOverlay, so this shows the whole
            // card.
            _flash.transform.parent.gameObject.SetActive(true);
            _flashT = time;
        }

        private void HideFlash()
        {
            // The timer is zeroed even if the card was never built.
            _flashT = 0f;
            if (_flash) _flash.transform.parent.gameObject.SetActive(false);
        }

        // Shows the tip card with the given text, or hides it when empty.
        private void ShowTip(string s)
        {
            if (!_tip) return;
            // A null or empty string hides the card and leaves its old text in place.
            bool on = !string.IsNullOrEmpty(s);
            _tip.transform.parent.gameObject.SetActive(on);
            if (on) SetText(_tip, s);
        }

        // Mode-scoped side content: the matching control block + pane
        // show for the chosen mode, the rest hide.
        private void ShowModeUI(int m)
        {
            // Four fixed slots: a control root, a pane and a tab card per mode; null slots are
            // skipped, and an m outside 0..3 hides every block and leaves every tab idle.
            for (int k = 0; k < 4; k++)
            {
                if (_ctrlRoots[k]) _ctrlRoots[k].SetActive(k == m);
                if (_panes[k]) _panes[k].SetActive(k == m);
                // Tab cards are checked against the list count, so fewer than four cards is
                // allowed.
                if (k < _tabCards.Count) SetTabOn(_tabCards[k], k == m);
            }
            // A value of 1 scrolls the side panel back to its top whenever the mode changes.
            if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;
        }

        // Soft extruded depth: gradient, drop shadows and (except for
        // kind 2) a bevel overlay behind the content.
        private void Depth(Image img, int kind)
        {
            if (!img) return;
            // The gradient values are set on every call, so a later call with a different kind
            // changes the lighting.
            var ag = Get<AtomicGradient>(img.gameObject);
            // Kind 2 gives an even 0.3/0.3 gradient. Kind 0 gives 0.1 top and 0.45 bottom. Kind 1
            // gives 0.14 top with 0.34 at the bottom.
            ag.topLight = kind == 2 ? 0.3f : (kind == 0 ? 0.1f : 0.14f);
            ag.bottomDark = kind == 2 ? 0.3f : (kind == 0 ? 0.45f : 0.34f);
            // Shadows are added only when the image has none, so repeated calls do not stack
            // shadows, but they also keep the first call's distances.
            if (!img.GetComponent<Shadow>())
            {
                var drop = img.gameObject.AddComponent<Shadow>();
                drop.effectColor = CDrop;
                drop.effectDistance = kind == 2 ? new Vector2(0f, -2f)
                    : new Vector2(0f, -3f);
                // Kinds 0 and 1 get a second, softer shadow at 45% of CDrop; kind 0 drops it 10 px
                // and kind 1 drops it 7 px.
                if (kind != 2)
                {
                    var drop2 = img.gameObject.AddComponent<Shadow>();
                    drop2.effectColor = Fade(CDrop, 0.45f);
                    drop2.effectDistance = kind == 0
                        ? new Vector2(0f, -10f) : new Vector2(0f, -7f);
                }
            }
            // Kind 2, used by toggle pills, stops here with no bevel overlay.
            if (kind == 2) return;
            var bev = UiRect("Bevel", img.rectTransform, true);
            var bevImg = Get<Image>(bev.gameObject);
            if (_fresh)
            {
                // The bevel covers the whole image with no inset and is kept out of the parent's
                // layout group.
                Stretch(bev, 0f, 0f, 0f, 0f);
                Get<LayoutElement>(bev.gameObject).ignoreLayout = true;
                bevImg.sprite = Bevel;
                bevImg.type = Image.Type.Sliced;
                // It copies the parent's corner scale so the bevel corners line up with the card's
                // rounded corners.
                bevImg.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
                // Kind 0 draws the bevel at 80% alpha and kind 1 at full white.
                bevImg.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f)
                    : Color.white;
                bevImg.raycastTarget = false;
                // As sibling 0 the bevel is drawn first, under every other child of the card.
                bev.SetSiblingIndex(0);
            }
        }

        // A rounded card with a vertical layout, depth and a rim stroke.
        private RectTransform Card(Transform parent, string objName, Color color,
            float radius, RectOffset pad, float spacing)
        {
            // Shared base for InfoCard and InfoBlock; the radius controls both the corner scale
            // and the stroke.
            var rt = UiRect(objName, parent, true);
            bool fresh = _fresh;
            var img = Get<Image>(rt.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // For example, radius 12 gives 32 / 12 ≈ 2.67 and radius 14 gives about 2.29.
                img.pixelsPerUnitMultiplier = 32f / radius;
                img.color = color;
                var lay = VLayout(rt, spacing, pad);
                lay.childAlignment = TextAnchor.UpperLeft;
                Depth(img, 1);
            }
            // The rim stroke is added on every call, not just when fresh, and uses the same radius
            // as the fill.
            StrokeChild(rt, CRim, radius);
            return rt;
        }

        // A standard titled information card. Every tab uses the same
        // inset, spacing, and card surface so the lab reads like one app.
        private RectTransform InfoCard(Transform parent, string title)
        {
            // Radius 12, padding 14/14/12/14 and 8 px spacing; children then stack top-left.
            var card = Card(parent, "Info Card", CPanelCard, 12f,
                new RectOffset(14, 14, 12, 14), 8f);
            // With a null or empty title the card is returned without a heading.
            if (!string.IsNullOrEmpty(title))
                Txt(card, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold,
                    TextAlignmentOptions.TopLeft, "Heading");
            return card;
        }

        // An in-card readout/status block.
        private RectTransform InfoBlock(Transform parent, string objName)
        {
            // Uses the CInfoCard colour with a slightly larger radius of 14 and more padding than
            // InfoCard.
            return Card(parent, objName, CInfoCard, 14f,
                new RectOffset(16, 16, 14, 16), 9f);
        }

        // A card subtitle.
        private void Section(Transform parent, string title)
        {
            // Matches InfoCard's heading size and style, with a marginally lower alpha of 0.62.
            Txt(parent, title, 16f, Fade(CStageInk, 0.62f), FontStyles.Bold,
                TextAlignmentOptions.TopLeft, "Heading");
        }

        // One of the numbered mode cards: round card with a glow, title,
        // tag badge, subtitle and a chevron.
        private TabCard MakeTabCard(Transform parent, string title, string tag,
            string sub, UnityEngine.Events.UnityAction onClick)
        {
            // The background image is also the button's target graphic, so hover and press tint
            // this fill.
            var go = UiRect("Tab Card", parent, true);
            bool fresh = _fresh;
            var img = Get<Image>(go.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / 14f;
                img.color = CardIdle;
                Depth(img, 1);
            }
            // Contained glow wash, shown only while the card is active.
            var glowGo = UiRect("Glow", go, true);
            // The glow child gets its own freshness check because it comes from a separate UiRect
            // call.
            bool glowFresh = _fresh;
            var glow = Get<Image>(glowGo.gameObject);
            if (glowFresh)
            {
                // Inset 1 px on each side so the glow stays within the card's rim, and ignored by
                // the horizontal layout.
                Stretch(glowGo, 1f, 1f, 1f, 1f);
                Get<LayoutElement>(glowGo.gameObject).ignoreLayout = true;
                glow.sprite = CardGlow;
                glow.type = Image.Type.Simple;
                glow.color = CAccent;
                glow.raycastTarget = false;
            }
            // The stroke reference is kept in the TabCard so SetTabOn can switch it between accent
            // and rim.
            var stroke = StrokeChild(go, CRim, 14f);
            if (fresh)
            {
                var lay = Get<HorizontalLayoutGroup>(go.gameObject);
                // Horizontal row: a text column that flexes, then a fixed chevron, with 10 px
                // between them.
                lay.padding = new RectOffset(14, 12, 11, 12);
                lay.spacing = 10f;
                lay.childAlignment = TextAnchor.MiddleLeft;
                lay.childControlWidth = lay.childControlHeight = true;
                lay.childForceExpandWidth = lay.childForceExpandHeight = false;
            }
            var col = VBox(go, 5f, "Text Column");
            // A flexible width of 1 lets the text column take all the width the chevron leaves.
            if (_fresh) Flex(col.gameObject, 1f);
            var head = HBox(col, 8f, TextAnchor.MiddleLeft, "Head");
            var title1 = Txt(head, title, 19f, CInk, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Title");
            // The title stays on one line; the subtitle below may wrap.
            if (_fresh) title1.textWrappingMode = TextWrappingModes.NoWrap;
            // The badge is laid out in the header row right after the title.
            var badge = SmallTag(head, tag, CMuted, new Color(1f, 1f, 1f, 0.06f));
            var sub1 = Txt(col, sub, 16f, CMuted, FontStyles.Normal,
                TextAlignmentOptions.TopLeft, "Subtitle");
            var chev = Txt(go, ">", 24f, CMuted, FontStyles.Bold,
                TextAlignmentOptions.Center, "Chevron");
            if (_fresh) { chev.textWrappingMode = TextWrappingModes.NoWrap;
                var cel = Get<LayoutElement>(chev.gameObject);
                // The chevron is fixed at 16 px wide and never grows.
                cel.minWidth = cel.preferredWidth = 16f;
                cel.flexibleWidth = 0f; }
            var b = Get<Button>(go.gameObject);
            if (fresh)
            {
                b.targetGraphic = img;
                var cols = b.colors;
                // The highlight tint is above 1 and is then scaled by the 1.4 colour multiplier,
                // so hover brightens the idle colour.
                cols.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cols.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                cols.colorMultiplier = 1.4f;
                cols.fadeDuration = 0.15f;
                b.colors = cols;
                // No navigation, so keyboard or gamepad selection does not move between cards.
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener is added on every call, including when the card was not fresh.
            b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(go.gameObject);
            var tc = new TabCard { bg = img, stroke = stroke, glow = glow,
                tagBg = badge.GetComponent<Image>(),
                title = title1, tag = badge.GetComponentInChildren<TextMeshProUGUI>(),
                sub = sub1, chevron = chev };
            // Every card starts in the idle look; callers use SetTabOn or ShowModeUI to mark the
            // active one.
            SetTabOn(tc, false);
            return tc;
        }

        // Active state: accent fill, stroke, glow and tinted tag badge.
        private static void SetTabOn(TabCard c, bool on)
        {
            // A card without a background is treated as unbuilt and left alone; every other part
            // is checked on its own.
            if (c == null || !c.bg) return;
            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke) c.stroke.color = on ? CAccent : CRim;
            if (c.glow) c.glow.enabled = on;
            if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag) c.tag.color = on ? CAccent : CMuted;
            // The idle badge colour is the same faint white that MakeTabCard passes to SmallTag.
            if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f)
                : new Color(1f, 1f, 1f, 0.06f);
            if (c.title) c.title.color = on ? Color.white : CInk;
        }

        // Small rounded text badge.
        private RectTransform SmallTag(Transform parent, string text,
            Color fg, Color bg)
        {
            var rt = UiRect("Tag", parent, true);
            bool fresh = _fresh;
            var img = Get<Image>(rt.gameObject);
            if (fresh)
            {
                // Badge with a rounded sprite that does not catch clicks, so clicks reach the card
                // behind it.
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // The multiplier here is a fixed 3.2, unlike the 32 / radius used by the other
                // cards.
                img.pixelsPerUnitMultiplier = 3.2f;
                img.color = bg;
                img.raycastTarget = false;
                var lay = Get<HorizontalLayoutGroup>(rt.gameObject);
                lay.childAlignment = TextAnchor.MiddleCenter;
                lay.padding = new RectOffset(9, 9, 2, 2);
                lay.childControlWidth = lay.childControlHeight = true;
                lay.childForceExpandWidth = lay.childForceExpandHeight = false;
                var rel = Get<LayoutElement>(rt.gameObject);
                rel.flexibleWidth = 0f;
                // The height is 26 px, which equals 2 px top padding plus the 22 px text plus 2 px
                // bottom padding.
                rel.preferredHeight = rel.minHeight = 26f;
            }
            var t = Txt(rt, text, 14f, fg, FontStyles.Bold,
                TextAlignmentOptions.Midline, "Text");
            if (fresh)
            {
                // Zero line spacing and no wrapping keep the label to one line inside the fixed
                // height.
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.lineSpacing = 0f;
                var tel = Get<LayoutElement>(t.gameObject);
                tel.preferredHeight = tel.minHeight = 22f;
            }
            return rt;
        }

        // A row that holds choice cards side by side.
        private RectTransform ModeRow(Transform parent)
        {
            var b = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                // Cards share the row's width equally.
                var lay = b.GetComponent<HorizontalLayoutGroup>();
                // Forcing expansion on both axes, together with the flexible width from ModeCard,
                // gives each card an equal share and the full row height.
                lay.childForceExpandWidth = lay.childForceExpandHeight = true;
            }
            return b;
        }

        /// <summary>
        /// Builds a choice card for a mode row, with an optional icon above a centred label; it
        /// returns a Pill with style 3, which SetPillOn treats as a choice card.
        /// </summary>
        private Pill ModeCard(Transform parent, string text, int icon,
            UnityEngine.Events.UnityAction onClick)
        {
            var go = UiRect("Mode Card", parent, true);
            bool fresh = _fresh;
            var img = Get<Image>(go.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / 12f;
                // A flexible width of 1 lets ModeRow split its width evenly among its cards.
                Flex(go.gameObject, 1f);
                var lay = Get<VerticalLayoutGroup>(go.gameObject);
                lay.padding = new RectOffset(8, 8, 12, 12);
                lay.spacing = 6f;
                lay.childAlignment = TextAnchor.MiddleCenter;
                lay.childControlWidth = lay.childControlHeight = true;
                lay.childForceExpandWidth = true;
                lay.childForceExpandHeight = false;
                Depth(img, 1);
            }
            var stroke = StrokeChild(go, CRim, 12f);
            // A negative icon index means a text-only card with no icon child.
            if (icon >= 0)
            {
                var iconGo = UiRect("Icon", go, true);
                bool iconFresh = _fresh;
                var iconImg = Get<Image>(iconGo.gameObject);
                if (iconFresh)
                {
                    var el = Get<LayoutElement>(iconGo.gameObject);
                    // The icon is 34 px tall and keeps its aspect ratio, so its width follows the
                    // sprite.
                    el.preferredHeight = el.minHeight = 34f;
                    iconImg.sprite = IconSprite(icon);
                    iconImg.preserveAspect = true;
                    iconImg.raycastTarget = false;
                }
            }
            var label = Txt(go, text, 17f, CInk, FontStyles.Bold,
                TextAlignmentOptions.Center, "Text");
            var b = Get<Button>(go.gameObject);
            if (fresh)
            {
                b.targetGraphic = img;
                var cols = b.colors;
                // Same tint setup as tab cards, but with a smaller 1.3 multiplier.
                cols.highlightedColor = new Color(1.1f, 1.1f, 1.15f);
                cols.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                cols.colorMultiplier = 1.3f;
                cols.fadeDuration = 0.15f;
                b.colors = cols;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(go.gameObject);
            var p = new Pill { button = b, fill = img, stroke = stroke,
                label = label, group = Get<CanvasGroup>(go.gameObject), style = 3 };
            SetPillOn(p, false);
            return p;
        }


        // ---------- Page-scoped pills ----------
        // style 0 = action button, style 1 = toggle segment.
        private Pill MakePill(Transform parent, string text, int style,
            UnityEngine.Events.UnityAction onClick, float size)
        {
            var go = UiRect("Button", parent, true);
            bool fresh = _fresh;
            var img = Get<Image>(go.gameObject);
            // Action buttons are fully rounded from their text size;
            // toggles use a fixed radius.
            float pillR = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // With a radius of 20.25 the multiplier is 32 / 20.25 ≈ 1.58; toggles use 32 / 10
                // = 3.2.
                img.pixelsPerUnitMultiplier = 32f / pillR;
                // Only toggles get the flat depth treatment.
                if (style == 1) Depth(img, 2);
            }
            var stroke = StrokeChild(go, CLine, pillR);
            if (fresh)
            {
                var lay = Get<HorizontalLayoutGroup>(go.gameObject);
                // Action buttons get more padding (16 side, 9/10 vertical) than toggles (12 side,
                // 8/9 vertical).
                lay.padding = style == 0
                    ? new RectOffset(16, 16, 9, 10)
                    : new RectOffset(12, 12, 8, 9);
                lay.childAlignment = TextAnchor.MiddleCenter;
                lay.childControlWidth = lay.childControlHeight = true;
                lay.childForceExpandWidth = lay.childForceExpandHeight = false;
            }
            var label = Txt(go, text, size, CInk, FontStyles.Bold,
                TextAlignmentOptions.Center, "Text");
            // The label never wraps, so the pill widens to fit its text.
            if (fresh) label.textWrappingMode = TextWrappingModes.NoWrap;
            var b = Get<Button>(go.gameObject);
            if (fresh)
            {
                b.targetGraphic = img;
                var cols = b.colors;
                cols.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                cols.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                // A white disabled tint leaves colours as they are; the disabled look comes from
                // the CanvasGroup alpha in SetPillDisabled.
                cols.disabledColor = Color.white;
                cols.fadeDuration = 0.08f;
                b.colors = cols;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // A null callback is allowed here and gives a button with no listener.
            if (onClick != null) b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(go.gameObject);
            var pill = new Pill { button = b, fill = img, stroke = stroke, label = label,
                group = Get<CanvasGroup>(go.gameObject), style = style };
            SetPillOn(pill, false);
            return pill;
        }

        /// <summary>
        /// Picks the colours from the pill's style; style 0 is an action, style 1 a toggle, and any
        /// other value, including ModeCard's 3, gets the choice-card look.
        /// </summary>
        private static void SetPillOn(Pill p, bool on)
        {
            if (p == null || !p.fill) return;
            switch (p.style)
            {
                case 0: // action: accent when active, card colour when idle
                    // Unlike the other branches, an active action pill uses the same accent for
                    // fill and stroke, so it looks like a solid block.
                    p.fill.color = on ? CAccent : CCard;
                    p.stroke.color = on ? CAccent : CLine;
                    p.label.color = on ? Color.white : CInk;
                    break;
                case 1: // segmented toggle: accent when active
                    p.fill.color = on ? CAccent : CPanelCard;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CStageInk;
                    break;
                default: // choice card: active fill + accent border when on
                    p.fill.color = on ? CardActive : CardIdle;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CInk;
                    break;
            }
        }

        private static void SetPillText(Pill p, string text)
        {
            // Text changes are ignored for a missing pill or label.
            if (p == null || !p.label) return;
            p.label.text = P(text);
        }

        // A disabled pill is not interactable and faded to 40%.
        private static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button) return;
            // A disabled pill ignores clicks and is faded through its CanvasGroup, so the label,
            // stroke and icon dim together.
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.4f : 1f;
        }
    }
}
