/*
 * Builds the lab's UGUI screen: a left input panel, a right information panel, flash, tip and hint
 * overlays on _mid, and reusable card, tab, tag and mode-button widgets. Each builder gets or
 * creates an object with UiRect and Get, and sets anchors, sprites, colours and layout only when
 * _fresh is true, so running it again over an existing hierarchy keeps those values. Steps outside
 * the fresh blocks run on every call, such as strokes, text, listeners and hiding the overlays.
 * ShowFlash, HideFlash, ShowTip and ShowModeUI then show, hide or restyle these objects at run
 * time.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch3.ElectronConfig
{
    public partial class ElectronConfigLab : MonoBehaviour
    {
        void BuildInput(RectTransform safe)
        {
            // The panel is pinned to the safe area's left edge at full height and leftPanelWidth
            // wide, then handed to Ch3Layout.PlacePanel with 60 on every call. Its content goes
            // into the list that MakeScroll returns; _inputScroll receives the scroll component.
            var panel = UiRect("Input Panel", safe, true);
            // _fresh is copied right after UiRect so that this panel's later checks are not
            // affected when the helper calls that follow change _fresh.
            bool fresh = _fresh;
            var img = Get<Image>(panel.gameObject);
            if (fresh)
            {
                panel.anchorMin = new Vector2(0, 0); panel.anchorMax = new Vector2(0, 1);
                panel.pivot = new Vector2(0, .5f); panel.sizeDelta = new Vector2(leftPanelWidth, 0);
                panel.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2f;
                img.color = CStage;
                Depth(img, 0);
            }
            Ch3Layout.PlacePanel(panel, 60f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16f);
            var list = MakeScroll(panel, out _inputScroll, new RectOffset(16, 16, 16, 18), 12f);

            // The badge sits at the top of the scroll list, above the rule and controls. It has a
            // faint rounded background and is at least 40 high, and its text starts empty in
            // _badge for later updates.
            var badge = UiRect("Badge", list);
            bool badgeFresh = _fresh;
            var badgeImg = Get<Image>(badge.gameObject);
            if (badgeFresh)
            {
                badgeImg.sprite = Round; badgeImg.type = Image.Type.Sliced; badgeImg.pixelsPerUnitMultiplier = 3.2f;
                badgeImg.color = new Color(1, 1, 1, .06f); badgeImg.raycastTarget = false;
                var hl = Get<HorizontalLayoutGroup>(badge.gameObject);
                hl.padding = new RectOffset(12, 12, 6, 6);
                hl.childAlignment = TextAnchor.MiddleLeft; hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = true; hl.childForceExpandHeight = false;
                var le = Get<LayoutElement>(badge.gameObject); le.minHeight = 40f;
            }
            _badge = Txt(badge, "", 17f, CStageInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");

            // A thin 10%-white divider between the badge and the controls that BuildControls adds.
            Rule(list, new Color(1, 1, 1, .10f), 1f);
            BuildControls(list);
        }

        void BuildSide(RectTransform safe)
        {
            // Mirrors BuildInput on the right edge: anchors and pivot use x = 1, so the panel
            // grows leftward from the edge and is rightPanelWidth wide. PlacePanel gets -50 here
            // instead of 60.
            var panel = UiRect("Information Panel", safe, true);
            bool fresh = _fresh;
            var img = Get<Image>(panel.gameObject);
            if (fresh)
            {
                panel.anchorMin = new Vector2(1, 0); panel.anchorMax = new Vector2(1, 1);
                panel.pivot = new Vector2(1, .5f); panel.sizeDelta = new Vector2(rightPanelWidth, 0);
                panel.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2f;
                img.color = CStage;
                Depth(img, 0);
            }
            Ch3Layout.PlacePanel(panel, -50f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16f);
            var list = MakeScroll(panel, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);
            BuildInfo(list);
        }

        void BuildOverlay()
        {
            // The flash box hangs from the top centre, 24 below the top edge. Its
            // ContentSizeFitter sizes it to the preferred size of its text, and the text does not
            // wrap, so the box widens with the message.
            var fb = UiRect("Flash", _mid);
            bool fresh = _fresh;
            var img = Get<Image>(fb.gameObject);
            if (fresh)
            {
                fb.anchorMin = fb.anchorMax = new Vector2(.5f, 1); fb.pivot = new Vector2(.5f, 1);
                fb.anchoredPosition = new Vector2(0, -24f);
                // 70 / 30.625 ≈ 2.286, the same corner multiplier that MakeTabCard uses.
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 70f / 30.625f;
                img.color = Hex("0a0e1e", .9f); img.raycastTarget = false;
                var vl = Get<VerticalLayoutGroup>(fb.gameObject);
                vl.padding = new RectOffset(22, 22, 12, 14); vl.childAlignment = TextAnchor.MiddleCenter;
                vl.childControlWidth = vl.childControlHeight = true;
                vl.childForceExpandWidth = vl.childForceExpandHeight = false;
                var fit = Get<ContentSizeFitter>(fb.gameObject);
                fit.horizontalFit = fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(fb, CAccent, 14f);
            _flash = Txt(fb, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
            if (fresh) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            // The flash starts hidden, and this runs every time, even when the object already
            // existed; ShowFlash turns it on again.
            fb.gameObject.SetActive(false);

            // The tip spans the bottom width, inset 20 on each side by sizeDelta.x = -40, and
            // starts 54 above the bottom. It only fits vertically, so long text wraps and the box
            // grows upward.
            var tp = UiRect("Tip", _mid);
            bool tipFresh = _fresh;
            var tipImg = Get<Image>(tp.gameObject);
            if (tipFresh)
            {
                tp.anchorMin = new Vector2(0, 0); tp.anchorMax = new Vector2(1, 0); tp.pivot = new Vector2(.5f, 0);
                tp.anchoredPosition = new Vector2(0, 54f); tp.sizeDelta = new Vector2(-40f, 0);
                tipImg.sprite = Round; tipImg.type = Image.Type.Sliced; tipImg.pixelsPerUnitMultiplier = 64f / 24f;
                tipImg.color = Hex("0a0e1e", .9f); tipImg.raycastTarget = false;
                var vl = Get<VerticalLayoutGroup>(tp.gameObject);
                vl.padding = new RectOffset(16, 16, 10, 12);
                vl.childControlWidth = vl.childControlHeight = true;
                vl.childForceExpandWidth = true; vl.childForceExpandHeight = false;
                Get<ContentSizeFitter>(tp.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(tp, Hex("4dabf7", 1f), 12f);
            _tip = Txt(tp, "", 18f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
            if (tipFresh) _tip.lineSpacing = 14f;
            tp.gameObject.SetActive(false);

            // The hint is a 30-high strip whose bottom is 14 above the screen bottom, so its top
            // is at 44 and it leaves a 10 gap below the tip at 54. It is a TextMeshProUGUI
            // directly on the rect, with no background.
            var hint = UiRect("Hint", _mid);
            bool hintFresh = _fresh;
            _hint = Get<TextMeshProUGUI>(hint.gameObject);
            if (hintFresh)
            {
                hint.anchorMin = new Vector2(0, 0); hint.anchorMax = new Vector2(1, 0); hint.pivot = new Vector2(.5f, 0);
                hint.anchoredPosition = new Vector2(0, 14f); hint.sizeDelta = new Vector2(0, 30f);
                // The Bangla font is assigned only when one is set; otherwise the component keeps
                // its own font.
                if (banglaFont) _hint.font = banglaFont;
                _hint.fontSize = 17f;
                _hint.color = Fade(CStageInk, .6f);
                _hint.alignment = TextAlignmentOptions.Center; _hint.raycastTarget = false;
            }
        }

        /// <summary>
        /// Builds rich text with the title bold and coloured and, only when sub is non-empty, sub
        /// on a second line at 80% size. For example, ("Neon", "", 2) produces just the bold
        /// coloured "Neon" and stores 2 in _flashT. The method does nothing if the overlay was
        /// never built.
        /// </summary>
        void ShowFlash(string title, string sub, float time)
        {
            if (!_flash) return;
            string body = $"<b><color=#F8A5C8>{title}</color></b>" +
                          (string.IsNullOrEmpty(sub) ? "" : $"\n<size=80%>{sub}</size>");
            SetText(_flash, body);
            // The text's parent is the Flash box that BuildOverlay hid, so activating it shows the
            // background and text together.
            _flash.transform.parent.gameObject.SetActive(true);
            _flashT = time;
        }
        /// <summary>
        /// Sets _flashT back to zero and hides the flash box if it exists.
        /// </summary>
        void HideFlash() { _flashT = 0; if (_flash) _flash.transform.parent.gameObject.SetActive(false); }
        /// <summary>
        /// A null or empty string hides the tip and leaves its old text in place; any other string
        /// shows the tip with that text.
        /// </summary>
        void ShowTip(string s)
        {
            if (!_tip) return;
            bool on = !string.IsNullOrEmpty(s);
            _tip.transform.parent.gameObject.SetActive(on);
            if (on) SetText(_tip, s);
        }

        /// <summary>
        /// Exactly one of the four control roots and panes is active, the one whose index equals m.
        /// A value outside 0..3 hides all of them. Tab cards are restyled only for indexes that
        /// exist in _tabCards, and null entries are skipped.
        /// </summary>
        void ShowModeUI(int m)
        {
            for (int i = 0; i < 4; i++)
            {
                if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
                if (_panes[i]) _panes[i].SetActive(i == m);
                if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
            }
            // A normalized position of 1 scrolls the information panel back to its top after each
            // mode change.
            if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;
        }

        /// <summary>
        /// Adds depth to a panel image. The kind picks the gradient strength: 0 gives 0.10/0.45, 2
        /// gives 0.30/0.30, and anything else gives 0.14/0.34. Kinds other than 2 also get a
        /// second, softer drop shadow and a bevel overlay.
        /// </summary>
        void Depth(Image img, int kind)
        {
            if (!img) return;
            var g = Get<AtomicModel.AtomicGradient>(img.gameObject);
            g.topLight = kind == 2 ? .30f : (kind == 0 ? .10f : .14f);
            g.bottomDark = kind == 2 ? .30f : (kind == 0 ? .45f : .34f);
            // Shadows are added only when the object has none yet, so calling Depth again does not
            // stack more shadows.
            if (!img.GetComponent<Shadow>())
            {
                var s = img.gameObject.AddComponent<Shadow>();
                s.effectColor = CDrop;
                s.effectDistance = kind == 2 ? new Vector2(0, -2) : new Vector2(0, -3);
                if (kind != 2)
                {
                    var s2 = img.gameObject.AddComponent<Shadow>();
                    s2.effectColor = Fade(CDrop, .45f);
                    // The soft shadow falls 10 below kind 0 and 7 below other non-2 kinds; the
                    // main shadow falls 3 below, or 2 for kind 2.
                    s2.effectDistance = kind == 0 ? new Vector2(0, -10) : new Vector2(0, -7);
                }
            }
            if (kind == 2) return;
            var b = UiRect("Bevel", img.rectTransform);
            var bimg = Get<Image>(b.gameObject);
            // Past this point the bevel is only set up when _fresh is true after its UiRect and
            // Get calls. An existing Bevel keeps its current settings.
            if (!_fresh) return;
            Stretch(b, 0, 0, 0, 0);
            // The bevel is stretched to fill the image and ignored by layout groups, so it does
            // not take a slot among the card's laid-out children.
            Get<LayoutElement>(b.gameObject).ignoreLayout = true;
            bimg.sprite = Bevel; bimg.type = Image.Type.Sliced;
            bimg.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
            bimg.color = kind == 0 ? new Color(1, 1, 1, .8f) : Color.white;
            bimg.raycastTarget = false;
            // Sibling index 0 makes the bevel draw before the other children, so it sits over the
            // parent image but under the content.
            b.SetSiblingIndex(0);
        }

        /// <summary>
        /// The corner multiplier is 32 / radius, so radius 12 gives ≈ 2.667 and radius 14 gives ≈
        /// 2.286. Content stacks top-left in a vertical layout with the given padding and spacing.
        /// The stroke is redone on every call, even when the card already existed.
        /// </summary>
        RectTransform Card(Transform parent, string objName, Color color, float radius,
                           RectOffset pad, float spacing)
        {
            var card = UiRect(objName, parent);
            bool fresh = _fresh;
            var img = Get<Image>(card.gameObject);
            if (fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / radius; img.color = color;
                var vl = VLayout(card, spacing, pad); vl.childAlignment = TextAnchor.UpperLeft;
                Depth(img, 1);
            }
            StrokeChild(card, CRim, radius);
            return card;
        }

        RectTransform InfoCard(Transform parent, string title)
        {
            var card = Card(parent, "Info Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 14), 8f);
            // The heading is added only for a non-empty title, so InfoCard(parent, null) gives a
            // bare card.
            if (!string.IsNullOrEmpty(title))
                Txt(card, title, 16f, Fade(CStageInk, .65f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
            return card;
        }

        RectTransform InfoBlock(Transform parent, string objName) =>
            Card(parent, objName, CInfoCard, 14f, new RectOffset(16, 16, 14, 16), 9f);

        void Section(Transform parent, string title) =>
            Txt(parent, title, 16f, Fade(CStageInk, .62f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");

        /// <summary>
        /// Builds a clickable tab row: a text column with a title and tag on the head line and a
        /// subtitle below, then a chevron. The card starts in the idle style through
        /// SetTabOn(false), and the TabCard it returns holds the graphics that SetTabOn later
        /// recolours.
        /// </summary>
        TabCard MakeTabCard(Transform parent, string title, string tag, string sub, UnityEngine.Events.UnityAction onClick)
        {
            var card = UiRect("Tab Card", parent);
            bool fresh = _fresh;
            var img = Get<Image>(card.gameObject);
            if (fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 70f / 30.625f;
                img.color = CardIdle; Depth(img, 1);
            }
            var glow = UiRect("Glow", card);
            bool glowFresh = _fresh;
            var gi = Get<Image>(glow.gameObject);
            if (glowFresh)
            {
                // The glow image covers the card, passed 1 on each side to Stretch. SetTabOn only
                // enables or disables it.
                Stretch(glow, 1, 1, 1, 1); Get<LayoutElement>(glow.gameObject).ignoreLayout = true;
                gi.sprite = CardGlow; gi.type = Image.Type.Simple;
                gi.color = CAccent; gi.raycastTarget = false;
            }
            var stroke = StrokeChild(card, CRim, 14f);
            if (fresh)
            {
                var hl = Get<HorizontalLayoutGroup>(card.gameObject);
                hl.padding = new RectOffset(14, 12, 11, 12); hl.spacing = 10f;
                hl.childAlignment = TextAnchor.MiddleLeft; hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }
            var col = VBox(card, 5f, "Text Column");
            // Flex with 1 lets the text column take the row's spare width, while the chevron stays
            // at 16.
            if (_fresh) Flex(col.gameObject, 1f);
            var head = HBox(col, 8f, TextAnchor.MiddleLeft, "Head");
            var ttl = Txt(head, title, 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) ttl.textWrappingMode = TextWrappingModes.NoWrap;
            var tagRect = SmallTag(head, tag, CMuted, new Color(1, 1, 1, .06f));
            var sb = Txt(col, sub, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Subtitle");
            var ch = Txt(card, ">", 24f, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                ch.textWrappingMode = TextWrappingModes.NoWrap;
                var le = Get<LayoutElement>(ch.gameObject); le.minWidth = le.preferredWidth = 16f; le.flexibleWidth = 0f;
            }
            var btn = Get<Button>(card.gameObject);
            if (fresh)
            {
                btn.targetGraphic = img;
                var cb = btn.colors;
                // The highlight tint has channels above 1 and a colorMultiplier of 1.4, which lets
                // hover brighten the idle colour. Pressed darkens it to about 0.85.
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cb.pressedColor = new Color(.85f, .85f, .90f);
                cb.colorMultiplier = 1.4f; cb.fadeDuration = .15f;
                // Navigation is turned off, so keyboard or gamepad navigation does not move
                // between tab cards.
                btn.colors = cb; btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            btn.onClick.AddListener(onClick);
            Get<AtomicModel.AtomicCardFX>(card.gameObject);
            var tc = new TabCard { bg = img, stroke = stroke, glow = gi,
                tagBg = tagRect.GetComponent<Image>(), title = ttl,
                tag = tagRect.GetComponentInChildren<TextMeshProUGUI>(), sub = sb, chevron = ch };
            SetTabOn(tc, false);
            return tc;
        }

        /// <summary>
        /// Restyles a card as active or idle. It does nothing when the card or its background is
        /// missing, and each other part is recoloured only if it is set.
        /// </summary>
        static void SetTabOn(TabCard c, bool on)
        {
            if (c == null || !c.bg) return;
            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke) c.stroke.color = on ? CAccent : CRim;
            if (c.glow) c.glow.enabled = on;
            if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag) c.tag.color = on ? CAccent : CMuted;
            if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, .18f) : new Color(1, 1, 1, .06f);
            if (c.title) c.title.color = on ? Color.white : CInk;
        }

        /// <summary>
        /// The pill is 26 high: a 22-high label plus 2 of padding at the top and bottom. The label
        /// does not wrap, so the tag's width follows its text, and the tag does not stretch within
        /// its row.
        /// </summary>
        RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            var tag = UiRect("Tag", parent);
            bool fresh = _fresh;
            var img = Get<Image>(tag.gameObject);
            if (fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 64f / 20f;
                img.color = bg; img.raycastTarget = false;
                var hl = Get<HorizontalLayoutGroup>(tag.gameObject);
                hl.childAlignment = TextAnchor.MiddleCenter;
                hl.padding = new RectOffset(9, 9, 2, 2);
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                var le = Get<LayoutElement>(tag.gameObject);
                le.flexibleWidth = 0f; le.preferredHeight = le.minHeight = 26f;
            }
            var tx = Txt(tag, text, 14f, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (fresh)
            {
                tx.textWrappingMode = TextWrappingModes.NoWrap; tx.lineSpacing = 0;
                var le = Get<LayoutElement>(tx.gameObject); le.preferredHeight = le.minHeight = 22f;
            }
            return tag;
        }

        /// <summary>
        /// Forcing children to expand makes the mode cards in a row share its width and match its
        /// height.
        /// </summary>
        RectTransform ModeRow(Transform parent)
        {
            var row = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                var hg = row.GetComponent<HorizontalLayoutGroup>();
                hg.childForceExpandWidth = true; hg.childForceExpandHeight = true;
            }
            return row;
        }

        /// <summary>
        /// Builds a mode button with an optional icon above a centred label. An icon below 0 skips
        /// the icon. The Pill it returns has style 3 and starts off through SetPillOn(false).
        /// </summary>
        Pill ModeCard(Transform parent, string text, int icon, UnityEngine.Events.UnityAction onClick)
        {
            var card = UiRect("Mode Card", parent);
            bool fresh = _fresh;
            var img = Get<Image>(card.gameObject);
            if (fresh)
            {
                // 70 / 26.25 ≈ 2.667, which gives the same corner size as a 12-radius Card.
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 70f / 26.25f;
                Flex(card.gameObject, 1f);
                var vl = Get<VerticalLayoutGroup>(card.gameObject);
                vl.padding = new RectOffset(8, 8, 12, 12); vl.spacing = 6f;
                vl.childAlignment = TextAnchor.MiddleCenter;
                vl.childControlWidth = vl.childControlHeight = true;
                vl.childForceExpandWidth = true; vl.childForceExpandHeight = false;
                Depth(img, 1);
            }
            var stroke = StrokeChild(card, CRim, 12f);
            if (icon >= 0)
            {
                var ic = UiRect("Icon", card);
                bool iconFresh = _fresh;
                var iimg = Get<Image>(ic.gameObject);
                if (iconFresh)
                {
                    var le = Get<LayoutElement>(ic.gameObject);
                    le.preferredHeight = le.minHeight = 34f;
                    // The icon is 34 high, keeps its aspect ratio, and does not take clicks, so
                    // clicks reach the card's button.
                    iimg.sprite = IconSprite(icon); iimg.preserveAspect = true; iimg.raycastTarget = false;
                }
            }
            var l = Txt(card, text, 17f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            var btn = Get<Button>(card.gameObject);
            if (fresh)
            {
                btn.targetGraphic = img;
                var cb = btn.colors;
                cb.highlightedColor = new Color(1.1f, 1.1f, 1.15f);
                cb.pressedColor = new Color(.85f, .85f, .90f);
                cb.colorMultiplier = 1.3f; cb.fadeDuration = .15f;
                btn.colors = cb; btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The click listener is attached outside the fresh block, so it is added whether the
            // card is new or already existed.
            btn.onClick.AddListener(onClick);
            Get<AtomicModel.AtomicCardFX>(card.gameObject);
            var p = new Pill { button = btn, fill = img, stroke = stroke, label = l,
                group = Get<CanvasGroup>(card.gameObject), style = 3 };
            SetPillOn(p, false);
            return p;
        }
    }
}
