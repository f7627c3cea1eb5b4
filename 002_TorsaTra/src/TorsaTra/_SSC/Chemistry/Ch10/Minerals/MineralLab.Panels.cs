/*
 * Builds the mineral lab's on-screen UI: a left input panel and a right information panel, each
 * wrapping a scroll area, plus overlay elements over the stage (title block, flash pill, tip card
 * and hint line) and shared helpers for cards, tags and clickable tab cards. Each builder gets or
 * creates objects through UiRect and Get, but applies anchors, sprites, colours and layout
 * settings only while _fresh is true; when it is false, existing styling stays as it is and only
 * the references are collected again. The flash and tip are toggled by activating the parent of
 * their text object, and ShowFlash stores its time in _flashT while HideFlash zeroes it.
 * ShowModeUI shows the control root and pane for one mode index and restyles the tab cards through
 * SetTabOn.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;   // AtomicGradient, AtomicCardFX

namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    /// <summary>
    /// Unit 4 • Minerals in daily life (SSC)
    ///
    /// Panels, overlay lines and the shared card / tag / tab-card helpers.
    /// </summary>
    public partial class MineralLab : MonoBehaviour
    {
        // ============================================================== panels

        private void BuildInput(RectTransform safe)
        {
            var w = UiRect("Input Panel", safe, true);
            var img = Get<Image>(w.gameObject);
            if (_fresh)
            {
                // Anchors at x = 0 spanning y 0..1, with the pivot on the left edge, pin the panel
                // flush left at full height; sizeDelta.x becomes the width because the anchors do
                // not stretch horizontally, and sizeDelta.y of 0 keeps the parent's height.
                w.anchorMin = new Vector2(0f, 0f); w.anchorMax = new Vector2(0f, 1f);
                w.pivot = new Vector2(0f, 0.5f);
                w.sizeDelta = new Vector2(leftPanelWidth, 0f); w.anchoredPosition = Vector2.zero;
                // A larger pixelsPerUnitMultiplier draws the sliced corners smaller, so 2 gives
                // corners half their native size.
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2f;
                img.color = CStage;
                Depth(img, 0);
            }
            // PlacePanel and the rim stroke run on every build, outside the _fresh gate; this
            // panel uses 60 where the side panel uses -50.
            Ch3.Ch3Layout.PlacePanel(w, 60f);
            StrokeChild(w, Fade(CRim, 1.5f), 16f);

            // MakeScroll returns the scroll content into which the badge, the rule and the
            // controls are added in that order, and it stores the scroll rect in _inputScroll.
            var grains = MakeScroll(w, out _inputScroll, new RectOffset(16, 16, 16, CnGrains), 12f);

            // quiet badge
            var badge = UiRect("Badge", grains, true);
            var badgeImg = Get<Image>(badge.gameObject);
            if (_fresh)
            {
                badgeImg.sprite = Round; badgeImg.type = Image.Type.Sliced;
                badgeImg.pixelsPerUnitMultiplier = 3.2f;
                badgeImg.color = new Color(1, 1, 1, 0.06f); // fill stays subtle
                // The badge is display-only, so it lets clicks pass through to what lies below.
                badgeImg.raycastTarget = false;
                var hl = Get<HorizontalLayoutGroup>(badge.gameObject);
                hl.padding = new RectOffset(12, 12, 6, 6);
                hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = true; hl.childForceExpandHeight = false;
                var le = Get<LayoutElement>(badge.gameObject);
                le.minHeight = 40f;
            }
            // The badge text starts empty and is filled in elsewhere through _badge.
            _badge = Txt(badge, "", 17f, CStageInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");

            Rule(grains, new Color(1, 1, 1, 0.1f), 1f);

            // The controls go in after the badge and the rule, so they sit beneath them in the
            // scroll content.
            BuildControls(grains);
        }

        private void BuildSide(RectTransform safe)
        {
            var w = UiRect("Information Panel", safe, true);
            var img = Get<Image>(w.gameObject);
            if (_fresh)
            {
                // This mirrors the input panel on the right edge, with the pivot on the right so
                // that a zero position sits flush against it.
                w.anchorMin = new Vector2(1f, 0f); w.anchorMax = new Vector2(1f, 1f);
                w.pivot = new Vector2(1f, 0.5f);
                w.sizeDelta = new Vector2(rightPanelWidth, 0f); w.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 2f;
                img.color = CStage;
                Depth(img, 0);
            }
            Ch3.Ch3Layout.PlacePanel(w, -50f);
            StrokeChild(w, Fade(CRim, 1.5f), 16f);
            // The scroll rect is kept in _sideScroll so that ShowModeUI can jump it back to the
            // top.
            var grains = MakeScroll(w, out _sideScroll, new RectOffset(14, 14, 14, CnGrains), 12f);
            BuildInfo(grains);
        }

        /// Title block over the stage, plus the flash pill, tip card and hint line.
        private void BuildOverlay()
        {
            // Title block - title line plus the result and tag lines.
            _titleBlock = UiRect("Title Block", _mid, true);
            if (_fresh)
            {
                // The block spans the top of _mid 6 units below the edge and, with sizeDelta.x of
                // -40, is inset 20 on each side; the ContentSizeFitter sets its height from the
                // lines that are visible.
                _titleBlock.anchorMin = new Vector2(0f, 1f);
                _titleBlock.anchorMax = new Vector2(1f, 1f);
                _titleBlock.pivot = new Vector2(0.5f, 1f);
                _titleBlock.anchoredPosition = new Vector2(0f, -6f);
                _titleBlock.sizeDelta = new Vector2(-40f, 0f);
                var vl = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
                vl.spacing = 2f; vl.childAlignment = TextAnchor.UpperCenter;
                vl.childControlWidth = vl.childControlHeight = true;
                vl.childForceExpandWidth = true; vl.childForceExpandHeight = false;
                Get<ContentSizeFitter>(_titleBlock.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _titleLine = Txt(_titleBlock, "", 34f, Hex("ffd6e2", 1f), FontStyles.Bold, TextAlignmentOptions.Top, "Title");
            _resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold, TextAlignmentOptions.Top, "Result");
            _tagLine = Txt(_titleBlock, "", 20f, Hex("8ce99a", 1f), FontStyles.Bold, TextAlignmentOptions.Top, "Tag");
            if (_fresh) _resultLine.lineSpacing = _tagLine.lineSpacing = 10f;
            // The result and tag lines start hidden, and the vertical layout skips inactive
            // children, so the fitted block shrinks to the title alone until they are shown.
            _resultLine.gameObject.SetActive(false);
            _tagLine.gameObject.SetActive(false);

            // Success flash pill
            var pill = UiRect("Flash", _mid, true);
            var pimg = Get<Image>(pill.gameObject);
            if (_fresh)
            {
                // The pill hangs from the top centre, 10 units below topReserve.
                pill.anchorMin = pill.anchorMax = new Vector2(0.5f, 1f);
                pill.pivot = new Vector2(0.5f, 1f);
                pill.anchoredPosition = new Vector2(0f, -topReserve - 10f);
                pimg.sprite = Round; pimg.type = Image.Type.Sliced;
                // 8 / 3.5 is about 2.29, which gives tighter corners than the panels' 2.
                pimg.pixelsPerUnitMultiplier = 8f / 3.5f;
                pimg.color = Hex("0a0e1e", 0.9f);
                pimg.raycastTarget = false;
                var vl = Get<VerticalLayoutGroup>(pill.gameObject);
                vl.padding = new RectOffset(22, 22, 12, 14);
                vl.childAlignment = TextAnchor.MiddleCenter;
                vl.childControlWidth = vl.childControlHeight = true;
                vl.childForceExpandWidth = vl.childForceExpandHeight = false;
                var fit = Get<ContentSizeFitter>(pill.gameObject);
                // Fitting both axes to the preferred size, together with NoWrap on the text, makes
                // the pill grow to hug its longest line.
                fit.horizontalFit = fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(pill, CAccent, 14f);
            _flash = Txt(pill, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
            if (_fresh) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            // The pill stays hidden until ShowFlash activates it.
            pill.gameObject.SetActive(false);

            // Tip card, docked at the bottom
            var tip = UiRect("Tip", _mid, true);
            var timg = Get<Image>(tip.gameObject);
            if (_fresh)
            {
                tip.anchorMin = new Vector2(0f, 0f); tip.anchorMax = new Vector2(1f, 0f);
                tip.pivot = new Vector2(0.5f, 0f);
                // The tip sits 48 units above the bottom and is inset 24 on each side; its height
                // comes from the fitter.
                tip.anchoredPosition = new Vector2(0f, 48f);
                tip.sizeDelta = new Vector2(-48f, 0f);
                timg.sprite = Round; timg.type = Image.Type.Sliced;
                timg.pixelsPerUnitMultiplier = 8f / 3f;
                timg.color = Hex("0d1b3e", 0.72f);
                timg.raycastTarget = false;
                var vl = Get<VerticalLayoutGroup>(tip.gameObject);
                vl.padding = new RectOffset(16, 16, 10, 12);
                vl.childControlWidth = vl.childControlHeight = true;
                vl.childForceExpandWidth = true; vl.childForceExpandHeight = false;
                Get<ContentSizeFitter>(tip.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(tip, Hex("4dabf7", 0.45f), 12f);
            _tip = Txt(tip, "", 18f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
            if (_fresh) _tip.lineSpacing = 14f;
            tip.gameObject.SetActive(false);

            // Hint line - uses the Bangla font when one is assigned
            var hr = UiRect("Hint", _mid, true);
            _hint = Get<TextMeshProUGUI>(hr.gameObject);
            if (_fresh)
            {
                hr.anchorMin = new Vector2(0f, 0f); hr.anchorMax = new Vector2(1f, 0f);
                hr.pivot = new Vector2(0.5f, 0f);
                // The hint is a full-width strip 30 tall, 14 above the bottom, so it ends at 44,
                // just below the tip card's 48 baseline.
                hr.anchoredPosition = new Vector2(0f, 14f); hr.sizeDelta = new Vector2(0f, 30f);
                // Unity's implicit bool check keeps the default font when no Bangla font is
                // assigned.
                if (banglaFont) _hint.font = banglaFont;
                _hint.fontSize = 17f; _hint.color = Fade(CStageInk, 0.6f);
                _hint.alignment = TextAlignmentOptions.Center;
                _hint.raycastTarget = false;
            }
        }

        /// <summary>
        /// The title is wrapped in bold pink tags, and the subtitle is added on a second line at
        /// 80% size only when it is non-empty; for example, ("Correct", "") yields a single line.
        /// The pill that is activated is the text's parent, not the text object itself.
        /// </summary>
        private void ShowFlash(string title, string sub, float time)
        {
            // Returns quietly when the overlay has not been built yet.
            if (!_flash) return;
            string main = $"<b><color=#F8A5C8>{title}</color></b>" +
                          (string.IsNullOrEmpty(sub) ? "" : $"\n<size=80%>{sub}</size>");
            SetText(_flash, main);
            _flash.transform.parent.gameObject.SetActive(true);
            _flashT = time;
        }

        private void HideFlash()
        {
            // The timer is zeroed even when _flash is missing.
            _flashT = 0f;
            if (_flash) _flash.transform.parent.gameObject.SetActive(false);
        }

        private void ShowTip(string s)
        {
            if (!_tip) return;
            // A null or empty string hides the card without clearing its old text, which stays in
            // place for the next time it is shown.
            bool on = !string.IsNullOrEmpty(s);
            _tip.transform.parent.gameObject.SetActive(on);
            if (on) SetText(_tip, s);
        }

        // ============================================================== controls

        private void ShowModeUI(int m)
        {
            // Only index m is switched on, so an out-of-range m turns every mode off. _tabCards is
            // guarded by its Count, but _ctrlRoots and _panes are indexed directly and need at
            // least TabCount entries.
            for (int i = 0; i < TabCount; i++)
            {
                if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
                if (_panes[i]) _panes[i].SetActive(i == m);
                if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
            }
            // A value of 1 is the top of a vertical ScrollRect.
            if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;   // results appear at top
        }

        // ============================================================== atoms

        private void Depth(Image img, int kind)
        {
            if (!img) return;
            // Kind: 0 = panel, 1 = card, 2 = flat chip.
            var grad = Get<AtomicGradient>(img.gameObject);
            // For example, kind 0 gives topLight 0.1 and bottomDark 0.45, kind 1 gives 0.14 and
            // 0.34, and kind 2 gives 0.3 for both.
            grad.topLight = kind == 2 ? 0.3f : kind == 0 ? 0.1f : 0.14f;
            grad.bottomDark = kind == 2 ? 0.3f : kind == 0 ? 0.45f : 0.34f;
            // Shadows are added only when none exists yet, so repeated builds do not stack them.
            // Panels and cards get a tight shadow at -3 plus a faded wide one at -10 or -7, while
            // chips get a single shadow at -2.
            if (!img.GetComponent<Shadow>())
            {
                var inner = img.gameObject.AddComponent<Shadow>();
                inner.effectColor = CDrop;
                inner.effectDistance = kind == 2 ? new Vector2(0f, -2f) : new Vector2(0f, -3f);
                if (kind != 2)
                {
                    var outer = img.gameObject.AddComponent<Shadow>();
                    outer.effectColor = Fade(CDrop, 0.45f);
                    outer.effectDistance = kind == 0 ? new Vector2(0f, -10f) : new Vector2(0f, -7f);
                }
            }
            if (kind == 2) return;                               // badge chips stay flat

            // Top-down bevel layered as a child behind the content.
            var bv = UiRect("Bevel", img.rectTransform, true);
            var bimg = Get<Image>(bv.gameObject);
            if (!_fresh) return;
            Stretch(bv, 0f, 0f, 0f, 0f);
            // ignoreLayout keeps the parent's layout group from treating the bevel as a row or
            // column item.
            Get<LayoutElement>(bv.gameObject).ignoreLayout = true;
            bimg.sprite = Bevel; bimg.type = Image.Type.Sliced;
            bimg.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;   // same rounded curve as the button
            bimg.color = kind == 0 ? new Color(1, 1, 1, 0.8f) : Color.white;
            bimg.raycastTarget = false;
            // Being first among the siblings makes the bevel render behind the rest of the card's
            // content.
            bv.SetSiblingIndex(0);
        }

        /// Rounded rectangle card with a vertical layout, depth treatment and a thin rim.
        private RectTransform Card(Transform parent, string name, Color color, float radius,
                                   RectOffset pad, float spacing)
        {
            var r = UiRect(name, parent, true);
            var img = Get<Image>(r.gameObject);
            if (_fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                // The multiplier scales inversely with radius, so radius 16 gives 2 and radius 12
                // gives about 2.67, meaning the corners get smaller as the multiplier rises.
                img.pixelsPerUnitMultiplier = 32f / radius;
                img.color = color;
                var vl = VLayout(r, spacing, pad);
                vl.childAlignment = TextAnchor.UpperLeft;
                Depth(img, 1);
            }
            // Thin rim at the card edge.
            StrokeChild(r, CRim, radius);
            return r;
        }

        /// Info card with an optional heading line.
        private RectTransform InfoCard(Transform parent, string title)
        {
            // An info card uses a 12 radius and the panel-card colour, and its heading is drawn at
            // 65% of the stage ink.
            var r = Card(parent, "Info Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 14), 8f);
            if (!string.IsNullOrEmpty(title))
                Txt(r, title, 16f, Fade(CStageInk, 0.65f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
            return r;
        }

        /// Content card.
        private RectTransform InfoBlock(Transform parent, string name)
        => Card(parent, name, CInfoCard, 14f, new RectOffset(16, 16, 14, 16), 9f);

        /// <summary>
        /// A loose heading placed straight into the parent, not inside a card, at a slightly
        /// fainter 62% ink.
        /// </summary>
        private void Section(Transform parent, string title)
        {
            Txt(parent, title, 16f, Fade(CStageInk, 0.62f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
        }

        // ---- shortcut card: title + tag + subtitle + chevron ----

        private TabCard MakeTabCard(Transform parent, string title, string tag, string sub,
                                    UnityAction onClick)
        {
            // The tab card is a horizontal row holding a text column (title, tag chip and
            // subtitle) and a chevron, with a glow and a stroke that SetTabOn recolours.
            var btn = UiRect("Tab Card", parent, true);
            var bimg = Get<Image>(btn.gameObject);
            if (_fresh)
            {
                bimg.sprite = Round; bimg.type = Image.Type.Sliced; bimg.pixelsPerUnitMultiplier = 8f / 3.5f;
                bimg.color = CardIdle;
                Depth(bimg, 1);
            }

            var glow = UiRect("Glow", btn, true);
            var glowImg = Get<Image>(glow.gameObject);
            if (_fresh)
            {
                Stretch(glow, 1f, 1f, 1f, 1f);
                // The glow is kept out of the layout, and SetTabOn enables it only for the active
                // card.
                Get<LayoutElement>(glow.gameObject).ignoreLayout = true;
                glowImg.sprite = CardGlow; glowImg.type = Image.Type.Simple;
                glowImg.color = CAccent;
                glowImg.raycastTarget = false;
            }

            // The stroke is kept so that SetTabOn can switch it between the accent and rim
            // colours.
            var stroke = StrokeChild(btn, CRim, 14f);

            if (_fresh)
            {
                var h = Get<HorizontalLayoutGroup>(btn.gameObject);
                h.padding = new RectOffset(14, 12, 11, 12);
                h.spacing = 10f;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }

            var texts = VBox(btn, 5f, "Text Column");
            // A flexible weight of 1 lets the text column take the leftover width, while the
            // chevron stays fixed at 16.
            if (_fresh) Flex(texts.gameObject, 1f);

            var head = HBox(texts, 8f, TextAnchor.MiddleLeft, "Head");
            var ct = Txt(head, title, 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) ct.textWrappingMode = TextWrappingModes.NoWrap;
            // The chip's Image and its text are picked up below so that they can be recoloured
            // when the tab is selected.
            var chip = SmallTag(head, tag, CMuted, new Color(1, 1, 1, 0.06f));

            var cs = Txt(texts, sub, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Subtitle");

            var chev = Txt(btn, ">", 24f, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                chev.textWrappingMode = TextWrappingModes.NoWrap;
                var cle = Get<LayoutElement>(chev.gameObject); cle.minWidth = cle.preferredWidth = 16f;
                cle.flexibleWidth = 0f;
            }

            var svc = Get<Button>(btn.gameObject);
            if (_fresh)
            {
                svc.targetGraphic = bimg;
                var cb = svc.colors;
                // The button tint multiplies the background colour, so components above 1 together
                // with colorMultiplier 1.4 brighten the card on hover, while values below 1 darken
                // it when pressed.
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cb.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                cb.colorMultiplier = 1.4f;
                cb.fadeDuration = 0.15f;
                svc.colors = cb;
                // With navigation off, keyboard or gamepad focus does not move between the tab
                // cards.
                svc.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The click handler is attached on every build, not only when _fresh is true.
            svc.onClick.AddListener(onClick);

            Get<AtomicCardFX>(btn.gameObject);
            var card = new TabCard
            {
                bg = bimg, stroke = stroke, glow = glowImg, tagBg = chip.GetComponent<Image>(),
                title = ct, tag = chip.GetComponentInChildren<TextMeshProUGUI>(),
                sub = cs, chevron = chev,
            };
            // Each card starts idle, and ShowModeUI later marks the selected one active.
            SetTabOn(card, false);
            return card;
        }

        private static void SetTabOn(TabCard c, bool on)
        {
            // A card without a background is skipped entirely; every other part is checked on its
            // own, so a partly built card is still restyled.
            if (c == null || !c.bg) return;
            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke) c.stroke.color = on ? CAccent : CRim;
            if (c.glow) c.glow.enabled = on;
            if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag) c.tag.color = on ? CAccent : CMuted;
            // The active chip gets an 18% accent wash, and the idle chip returns to the same faint
            // white used when it was created.
            if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1, 1, 1, 0.06f);
            if (c.title) c.title.color = on ? Color.white : CInk;
        }

        /// Minimal rounded tag container.
        private RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            // The tag is 26 tall around its 22-tall text, and a flexible width of 0 keeps it at
            // its preferred width instead of stretching.
            var r = UiRect("Tag", parent, true);
            var img = Get<Image>(r.gameObject);
            if (_fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 3.2f;
                img.color = bg; img.raycastTarget = false;
                var h = Get<HorizontalLayoutGroup>(r.gameObject);
                h.childAlignment = TextAnchor.MiddleCenter;
                h.padding = new RectOffset(9, 9, 2, 2);
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                var le = Get<LayoutElement>(r.gameObject);
                le.flexibleWidth = 0f;
                le.preferredHeight = le.minHeight = 26f;
            }
            var t = Txt(r, text, 14f, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (_fresh)
            {
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.lineSpacing = 0f;
                var tle = Get<LayoutElement>(t.gameObject); tle.preferredHeight = tle.minHeight = 22f;
            }
            return r;
        }

        /// Mode switcher row: cards spread evenly across the row.
        private RectTransform ModeRow(Transform parent)
        {
            var row = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                var hl = row.GetComponent<HorizontalLayoutGroup>();
                // Forcing expansion on both axes makes the cards in the row share its width and
                // its height.
                hl.childForceExpandWidth = true;             // cards fill the column width
                hl.childForceExpandHeight = true;
            }
            return row;
        }
    }
}
