/*
 * Builds the lab's card, tab, tag and button widgets and switches their on, off and disabled
 * looks. Each builder reads _fresh right after its UiRect call and applies sprite, layout and
 * colour settings only while it is set; labels, strokes and click listeners are applied either
 * way. The TabCard and Pill records returned hold the parts that SetTabOn and SetPillOn later
 * recolour, and ShowModeUI uses _tabCards to mark the active mode. ShowResult and HideResult
 * animate one shared result box with DOTween and snap to the end state instead when the
 * application is not playing.
 */
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElementSymbols
{
    public partial class ElementsLab
    {
        /// <summary>
        /// Tone 2 picks the bad colour, 1 the good colour and any other value the accent, for both
        /// the stroke and the background tint; for example, tone 0 gives an accent stroke over the
        /// dark navy background at 0.92 alpha.
        /// </summary>
        void ShowResult(string s, int tone)
        {
            if (!_resultBox) return;
            Color c = tone == 2 ? CBad : (tone == 1 ? CGood : CAccent);
            if (_resultStroke) _resultStroke.color = c;
            if (_resultBg) _resultBg.color = tone == 2 ? Hex("2a1418", 0.94f) : (tone == 1 ? Hex("10261b", 0.94f) : Hex("0a0e1e", 0.92f));
            SetText(_result, s);
            // Read before activating, so a box that was already visible gets a short punch while a
            // hidden one grows in.
            bool wasOn = _resultBox.gameObject.activeSelf;
            _resultBox.gameObject.SetActive(true);
            // Outside play mode no tweens run, so the box jumps straight to full scale and
            // opacity.
            if (!Application.isPlaying)
            {
                _resultBox.localScale = Vector3.one;
                if (_resultGroup) _resultGroup.alpha = 1f;
                return;
            }
            // Stops running tweens on the box, including a pending deactivation from HideResult,
            // which targets the box, so that call cannot hide the box just shown.
            _resultBox.DOKill();
            if (_resultGroup) _resultGroup.DOKill();
            if (wasOn)
            {
                // Scale is reset first, so repeated results punch from 1 rather than from a
                // half-finished animation.
                _resultBox.localScale = Vector3.one;
                _resultBox.DOPunchScale(Vector3.one * 0.06f, 0.35f, 6, 0.6f);
                if (_resultGroup) _resultGroup.alpha = 1f;
            }
            else
            {
                // Grows from 0.6 to 1 over 0.45 s with an OutBack overshoot while the group fades
                // in over the shorter 0.25 s.
                _resultBox.localScale = Vector3.one * 0.6f;
                _resultBox.DOScale(1f, 0.45f).SetEase(Ease.OutBack);
                if (_resultGroup)
                {
                    _resultGroup.alpha = 0f;
                    _resultGroup.DOFade(1f, 0.25f);
                }
            }
        }

        /// <summary>
        /// Shrinks to 0.85 and fades out over 0.2 s, then deactivates the box once a delayed call
        /// of the same length fires.
        /// </summary>
        void HideResult()
        {
            if (!_resultBox) return;
            _resultBox.DOKill();
            if (_resultGroup) _resultGroup.DOKill();
            // When not playing, or when the box is already inactive, there is nothing to animate,
            // so it is deactivated at once.
            if (!Application.isPlaying || !_resultBox.gameObject.activeSelf)
            {
                _resultBox.gameObject.SetActive(false);
                return;
            }
            // A local copy is captured by the callback, and the check inside it skips a box that
            // has been destroyed before the delay ends.
            RectTransform box = _resultBox;
            box.DOScale(0.85f, 0.2f).SetEase(Ease.InBack);
            if (_resultGroup) _resultGroup.DOFade(0f, 0.2f);
            // SetTarget ties the delayed call to the box, so the DOKill in ShowResult or a
            // repeated HideResult cancels it.
            DOVirtual.DelayedCall(0.2f, () => { if (box) box.gameObject.SetActive(false); }).SetTarget(box);
        }

        /// <summary>
        /// A null or empty string hides the tip's parent container and leaves the old text in
        /// place; any other string shows the container and sets the text.
        /// </summary>
        void ShowTip(string s)
        {
            if (!_tip) return;
            bool on = !string.IsNullOrEmpty(s);
            _tip.transform.parent.gameObject.SetActive(on);
            if (on) SetText(_tip, s);
        }

        /// <summary>
        /// Walks a fixed five modes and turns on only the control root, pane and tab whose index
        /// equals m, so an m outside 0 to 4 turns them all off. Tabs beyond _tabCards.Count are
        /// skipped, and the side scroll returns to the top, where a normalized position of 1 is the
        /// top.
        /// </summary>
        void ShowModeUI(int m)
        {
            for (int i = 0; i < 5; i++)
            {
                if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
                if (_panes[i]) _panes[i].SetActive(i == m);
                if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
            }
            if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;
        }

        /// <summary>
        /// Kind 0 gets a gradient of 0.10 top light and 0.45 bottom dark, kind 1 gets 0.14 and
        /// 0.34, and kind 2 gets 0.30 for both.
        /// </summary>
        void Depth(Image img, int kind)
        {
            if (!img) return;
            AtomicGradient grad = Get<AtomicGradient>(img.gameObject);
            grad.topLight = kind == 2 ? 0.30f : (kind == 0 ? 0.10f : 0.14f);
            grad.bottomDark = kind == 2 ? 0.30f : (kind == 0 ? 0.45f : 0.34f);

            // Shadows are added only when the image has none yet, so calling this again does not
            // stack more shadows.
            if (!img.GetComponent<Shadow>())
            {
                Shadow sh = img.gameObject.AddComponent<Shadow>();
                sh.effectColor = CDrop;
                sh.effectDistance = kind == 2 ? new Vector2(0, -2) : new Vector2(0, -3);
                // Kinds other than 2 get a second, fainter shadow further down: 10 units for kind
                // 0 and 7 for kind 1, under the 3-unit main shadow.
                if (kind != 2)
                {
                    Shadow sh2 = img.gameObject.AddComponent<Shadow>();
                    sh2.effectColor = Fade(CDrop, 0.45f);
                    sh2.effectDistance = kind == 0 ? new Vector2(0, -10) : new Vector2(0, -7);
                }
            }

            // Kind 2 stays flat, with no bevel overlay.
            if (kind == 2) return;
            RectTransform bevel = UiRect("Bevel", img.rectTransform, true);
            Image bevelImg = Get<Image>(bevel.gameObject);
            // The bevel is fetched on every call, but it is set up only when _fresh, checked after
            // its own UiRect call, is set.
            if (!_fresh) return;
            Stretch(bevel, 0, 0, 0, 0);
            Get<LayoutElement>(bevel.gameObject).ignoreLayout = true;
            bevelImg.sprite = Bevel;
            bevelImg.type = Image.Type.Sliced;
            bevelImg.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
            bevelImg.color = kind == 0 ? new Color(1, 1, 1, 0.8f) : Color.white;
            bevelImg.raycastTarget = false;
            // Moving the bevel to sibling index 0 draws it before, and so behind, every other
            // child of the image.
            bevel.SetSiblingIndex(0);
        }

        /// <summary>
        /// The sliced multiplier is 32 divided by the radius, so radius 12 gives about 2.67 and
        /// radius 14 about 2.29. A lower multiplier draws the sprite's corners larger.
        /// </summary>
        RectTransform Card(Transform parent, string objName, Color color, float radius, RectOffset pad, float spacing)
        {
            RectTransform rt = UiRect(objName, parent, true);
            // Copied to a local because Depth runs its own UiRect call and then reads _fresh for
            // the bevel.
            bool fresh = _fresh;
            Image img = Get<Image>(rt.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / radius;
                img.color = color;
                VLayout(rt, spacing, pad).childAlignment = TextAnchor.UpperLeft;
                Depth(img, 1);
            }
            // The stroke is requested whether or not the card is fresh and uses the same radius as
            // the fill.
            StrokeChild(rt, CRim, radius);
            return rt;
        }

        RectTransform InfoCard(Transform parent, string title)
        {
            // An empty or null title adds no heading, leaving a bare padded card.
            RectTransform card = Card(parent, "Info Card", CPanelCard, 12, new RectOffset(14, 14, 12, 14), 8);
            if (!string.IsNullOrEmpty(title)) Txt(card, title, 16, Fade(CStageInk, 0.65f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
            return card;
        }

        RectTransform InfoBlock(Transform parent, string objName)
        {
            return Card(parent, objName, CInfoCard, 14, new RectOffset(16, 16, 14, 16), 9);
        }

        void Section(Transform parent, string title)
        {
            Txt(parent, title, 16, Fade(CStageInk, 0.62f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
        }

        /// <summary>
        /// Lays the tab out as a row: a text column with the title and tag badge above a subtitle,
        /// then a fixed-width chevron. The card starts off and calls onClick when pressed.
        /// </summary>
        TabCard MakeTabCard(Transform parent, string title, string tag, string sub, UnityAction onClick)
        {
            RectTransform root = UiRect("Tab Card", parent, true);
            bool fresh = _fresh;
            Image bg = Get<Image>(root.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                // 14 / 6.125 is about 2.29, the same as 32 / 14, so the fill's corners match the
                // 14-radius stroke.
                bg.pixelsPerUnitMultiplier = 14f / 6.125f;
                bg.color = CardIdle;
                Depth(bg, 1);
            }

            RectTransform glowRt = UiRect("Glow", root, true);
            bool freshGlow = _fresh;
            Image glow = Get<Image>(glowRt.gameObject);
            if (freshGlow)
            {
                // The glow is inset by 1 on each side and ignores layout, so the row group does
                // not place it as a child.
                Stretch(glowRt, 1, 1, 1, 1);
                Get<LayoutElement>(glowRt.gameObject).ignoreLayout = true;
                glow.sprite = CardGlow;
                glow.type = Image.Type.Simple;
                glow.color = CAccent;
                glow.raycastTarget = false;
            }

            Image stroke = StrokeChild(root, CRim, 14);

            // Uses the root's fresh flag taken before the glow and stroke were built.
            if (fresh)
            {
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(root.gameObject);
                h.padding = new RectOffset(14, 12, 11, 12);
                h.spacing = 10;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }

            RectTransform textCol = VBox(root, 5, "Text Column");
            if (_fresh) Flex(textCol.gameObject, 1);

            RectTransform head = HBox(textCol, 8, TextAnchor.MiddleLeft, "Head");
            TextMeshProUGUI titleTx = Txt(head, title, 19, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) titleTx.textWrappingMode = TextWrappingModes.NoWrap;
            RectTransform badge = SmallTag(head, tag, CMuted, new Color(1, 1, 1, 0.06f));

            TextMeshProUGUI subTx = Txt(textCol, sub, 16, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Subtitle");

            // A fixed 16-wide chevron with no flexible width leaves all spare width to the text
            // column.
            TextMeshProUGUI chev = Txt(root, ">", 24, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                chev.textWrappingMode = TextWrappingModes.NoWrap;
                LayoutElement le = Get<LayoutElement>(chev.gameObject);
                le.preferredWidth = 16;
                le.minWidth = 16;
                le.flexibleWidth = 0;
            }

            Button b = Get<Button>(root.gameObject);
            if (fresh)
            {
                b.targetGraphic = bg;
                ColorBlock c = b.colors;
                // With a colour multiplier of 1.4, a highlight tint above 1 brightens the card on
                // hover and the pressed tint darkens it slightly.
                c.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                c.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                c.colorMultiplier = 1.4f;
                c.fadeDuration = 0.15f;
                b.colors = c;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            b.onClick.AddListener(onClick);

            Get<AtomicCardFX>(root.gameObject);
            // The badge's image and text are found on the returned tag rect and its child, so
            // SetTabOn can recolour them.
            TabCard tc = new TabCard
            {
                bg = bg, stroke = stroke, glow = glow,
                tagBg = badge.GetComponent<Image>(),
                tag = badge.GetComponentInChildren<TextMeshProUGUI>(),
                title = titleTx, sub = subTx, chevron = chev
            };
            SetTabOn(tc, false);
            return tc;
        }

        /// <summary>
        /// A null card or missing background does nothing. Every other part is checked on its own,
        /// so partly built cards still update.
        /// </summary>
        static void SetTabOn(TabCard c, bool on)
        {
            if (c == null || !c.bg) return;
            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke) c.stroke.color = on ? CAccent : CRim;
            if (c.glow) c.glow.enabled = on;
            if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag) c.tag.color = on ? CAccent : CMuted;
            if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1, 1, 1, 0.06f);
            if (c.title) c.title.color = on ? Color.white : CInk;
        }

        RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            RectTransform rt = UiRect("Tag", parent, true);
            bool fresh = _fresh;
            Image img = Get<Image>(rt.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // 9 / 2.8125 is 3.2, the same as 32 / 10. The tag's outer height of 26 equals the
                // 22-high text plus 2 of padding above and 2 below.
                img.pixelsPerUnitMultiplier = 9f / 2.8125f;
                img.color = bg;
                img.raycastTarget = false;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(rt.gameObject);
                h.childAlignment = TextAnchor.MiddleCenter;
                h.padding = new RectOffset(9, 9, 2, 2);
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                LayoutElement le = Get<LayoutElement>(rt.gameObject);
                le.flexibleWidth = 0;
                le.preferredHeight = le.minHeight = 26;
            }
            TextMeshProUGUI tx = Txt(rt, text, 14, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (fresh)
            {
                tx.textWrappingMode = TextWrappingModes.NoWrap;
                tx.lineSpacing = 0;
                LayoutElement le = Get<LayoutElement>(tx.gameObject);
                le.preferredHeight = le.minHeight = 22;
            }
            return rt;
        }

        /// <summary>
        /// Forcing expansion on both axes gives each mode card an equal share of the row width and
        /// the full row height.
        /// </summary>
        RectTransform ModeRow(Transform parent)
        {
            RectTransform rt = HBox(parent, 8, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                HorizontalLayoutGroup h = rt.GetComponent<HorizontalLayoutGroup>();
                h.childForceExpandWidth = true;
                h.childForceExpandHeight = true;
            }
            return rt;
        }

        /// <summary>
        /// A negative icon value skips the icon. The pill is stored with style 3, which SetPillOn
        /// handles in its default branch, so mode cards use the tab colours.
        /// </summary>
        Pill ModeCard(Transform parent, string text, int icon, UnityAction onClick)
        {
            RectTransform root = UiRect("Mode Card", parent, true);
            bool fresh = _fresh;
            Image fill = Get<Image>(root.gameObject);
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                // 32 / 12 matches the 12-radius stroke added just below.
                fill.pixelsPerUnitMultiplier = 32f / 12f;
                Flex(root.gameObject, 1);
                VerticalLayoutGroup v = Get<VerticalLayoutGroup>(root.gameObject);
                v.padding = new RectOffset(8, 8, 12, 12);
                v.spacing = 6;
                v.childAlignment = TextAnchor.MiddleCenter;
                v.childControlWidth = v.childControlHeight = true;
                v.childForceExpandWidth = true;
                v.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            Image strokeImg = StrokeChild(root, CRim, 12);
            if (icon >= 0)
            {
                RectTransform iconRt = UiRect("Icon", root, true);
                bool ficon = _fresh;
                Image iconImg = Get<Image>(iconRt.gameObject);
                if (ficon)
                {
                    LayoutElement le = Get<LayoutElement>(iconRt.gameObject);
                    le.preferredHeight = le.minHeight = 34;
                    iconImg.sprite = IconSprite(icon);
                    iconImg.preserveAspect = true;
                    iconImg.raycastTarget = false;
                }
            }
            TextMeshProUGUI label = Txt(root, text, 17, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            Button b = Get<Button>(root.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                ColorBlock c = b.colors;
                c.highlightedColor = new Color(1.10f, 1.10f, 1.15f);
                c.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                c.colorMultiplier = 1.3f;
                c.fadeDuration = 0.15f;
                b.colors = c;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(root.gameObject);
            Pill pill = new Pill { button = b, fill = fill, stroke = strokeImg, label = label, group = Get<CanvasGroup>(root.gameObject), style = 3 };
            SetPillOn(pill, false);
            return pill;
        }

        Pill MakePill(Transform parent, string text, int style, UnityAction onClick, float size)
        {
            RectTransform root = UiRect("Button", parent, true);
            bool fresh = _fresh;
            Image fill = Get<Image>(root.gameObject);
            // Style 0 gets a capsule radius of about half the button height: a label line of 1.25
            // × size plus 18 of padding, halved. For example, size 16 gives (20 + 18) × 0.5 = 19,
            // so the multiplier is 32 / 19, about 1.68. Every other style uses radius 10.
            float radius = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32 / radius;
                // Only style 1 receives the flat depth treatment.
                if (style == 1) Depth(fill, 2);
            }
            Image strokeImg = StrokeChild(root, CLine, radius);
            if (fresh)
            {
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(root.gameObject);
                h.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }
            TextMeshProUGUI label = Txt(root, text, size, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            if (fresh) label.textWrappingMode = TextWrappingModes.NoWrap;
            Button b = Get<Button>(root.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                ColorBlock c = b.colors;
                c.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                c.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                // A white disabled tint leaves colours unchanged, so the disabled look comes only
                // from the alpha set in SetPillDisabled.
                c.disabledColor = Color.white;
                c.fadeDuration = 0.08f;
                b.colors = c;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // A null onClick is allowed, for buttons that have no handler.
            if (onClick != null) b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(root.gameObject);
            Pill pill = new Pill { button = b, fill = fill, stroke = strokeImg, label = label, group = Get<CanvasGroup>(root.gameObject), style = style };
            SetPillOn(pill, false);
            return pill;
        }

        /// <summary>
        /// Style 0 switches between accent and card colours, style 1 between accent and panel
        /// colours, and any other style, such as the 3 from ModeCard, between the active and idle
        /// tab colours.
        /// </summary>
        static void SetPillOn(Pill p, bool on)
        {
            if (p == null || !p.fill) return;
            switch (p.style)
            {
                case 0:
                    p.fill.color = on ? CAccent : CCard;
                    p.stroke.color = on ? CAccent : CLine;
                    p.label.color = on ? Color.white : CInk;
                    break;
                case 1:
                    p.fill.color = on ? CAccent : CPanelCard;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CStageInk;
                    break;
                default:
                    p.fill.color = on ? CardActive : CardIdle;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CInk;
                    break;
            }
        }

        /// <summary>
        /// A null pill or missing label is ignored; otherwise the text is passed through P before
        /// it is shown.
        /// </summary>
        static void SetPillText(Pill p, string text)
        {
            if (p == null || !p.label) return;
            p.label.text = P(text);
        }

        /// <summary>
        /// A disabled pill stops taking clicks and its canvas group drops to 40% opacity; enabling
        /// it restores full opacity.
        /// </summary>
        static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button) return;
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.4f : 1f;
        }
    }
}
