/*
 * Builds the lab's uGUI controls (tag chips, mode cards, pill buttons, pause buttons, switch rows,
 * info rows, headers and numbered point cards) and switches their on/off looks. Each builder makes
 * a node with UiRect and reads _fresh straight afterwards to decide whether to set sprites, layout
 * groups and button colours, then adds its label and click listener. Buttons come back as small
 * holders (Pill, SwitchRow), and pause buttons are stored as PauseButton entries, so the static
 * Set* methods can restyle them later through the stored references without searching the
 * hierarchy. Every pause button built here goes into _pauseBtns, so the single _paused flag drives
 * all of them together through UpdatePauseUI.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;

namespace TorsaTra._SSC.Chemistry.Ch5.Ions
{
    public partial class IonsLab : MonoBehaviour
    {
        // ─────────────────────────────────────────────────────────────────
        // UI builders.
        // ─────────────────────────────────────────────────────────────────

        static void SetTabOn(TabCard c, bool on)
        {
            // A card without a background image is left untouched. Every other part is optional
            // and is skipped on its own when missing, so cards that lack a stroke, glow, chevron
            // or tag can still share this method.
            if (c == null || !c.bg) return;
            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke) c.stroke.color = on ? CAccent : CRim;
            if (c.glow) c.glow.enabled = on;
            if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag) c.tag.color = on ? CAccent : CMuted;
            // When off, the tag background falls back to a faint white at alpha 0.06 rather than a
            // weaker accent fade, so an idle tag stays neutral.
            if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1f, 1f, 1f, 0.06f);
            if (c.title) c.title.color = on ? Color.white : CInk;
        }

        /// <summary>
        /// Makes a rounded chip whose width follows its text. The horizontal layout sizes the label
        /// inside 9 px side padding, and flexibleWidth 0 keeps the chip from taking spare row
        /// width.
        /// </summary>
        RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            RectTransform tag = UiRect("Tag", parent, true);
            // The flag is captured right after this object's UiRect call because Txt runs before
            // the second setup branch below. Both branches must follow the chip's own state, not
            // whatever _fresh holds after the nested call.
            bool fresh = _fresh;
            Image tagImage = Get<Image>(tag.gameObject);
            if (fresh)
            {
                tagImage.sprite = Round;
                tagImage.type = Image.Type.Sliced;
                // 128/40 = 3.2. A larger multiplier makes the sliced corners draw smaller, so this
                // ratio sets the chip's corner size relative to the Round sprite.
                tagImage.pixelsPerUnitMultiplier = 128f / 40f;
                tagImage.color = bg;
                tagImage.raycastTarget = false;

                HorizontalLayoutGroup row = Get<HorizontalLayoutGroup>(tag.gameObject);
                row.childAlignment = TextAnchor.MiddleCenter;
                row.padding = new RectOffset(9, 9, 2, 2);
                row.childControlWidth = row.childControlHeight = true;
                row.childForceExpandWidth = row.childForceExpandHeight = false;
                LayoutElement rowLayout = Get<LayoutElement>(tag.gameObject);
                rowLayout.flexibleWidth = 0f;
                rowLayout.preferredHeight = rowLayout.minHeight = 26f;
            }
            TextMeshProUGUI label = Txt(tag, text, 14f, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (fresh)
            {
                label.textWrappingMode = TextWrappingModes.NoWrap;
                label.lineSpacing = 0f;
                LayoutElement labelLayout = Get<LayoutElement>(label.gameObject);
                // The label is 22 px tall, and with 2 px top and bottom padding this fills the
                // chip's fixed 26 px height exactly.
                labelLayout.preferredHeight = labelLayout.minHeight = 22f;
            }
            return tag;
        }

        /// <summary>
        /// Force-expand works together with the Flex 1 that ModeCard puts on each card, so every
        /// card in the row gets an equal share of width and the same height.
        /// </summary>
        RectTransform ModeRow(Transform parent)
        {
            RectTransform row = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                HorizontalLayoutGroup layout = row.GetComponent<HorizontalLayoutGroup>();
                layout.childForceExpandWidth = true;
                layout.childForceExpandHeight = true;
            }
            return row;
        }

        /// <summary>
        /// Passing a negative icon index builds a text-only card. The returned Pill has style 3,
        /// which SetPillOn handles in its default branch, giving mode cards the same idle/active
        /// colours as tab cards.
        /// </summary>
        Pill ModeCard(Transform parent, string text, int icon, UnityAction onClick)
        {
            RectTransform tile = UiRect("Mode Card", parent, true);
            bool fresh = _fresh;
            Image fill = Get<Image>(tile.gameObject);
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 128f / 48f;
                // Flex weight 1 lets sibling cards in a ModeRow split the width evenly.
                Flex(tile.gameObject, 1f);
                VerticalLayoutGroup col = Get<VerticalLayoutGroup>(tile.gameObject);
                col.padding = new RectOffset(8, 8, 12, 12);
                col.spacing = 6f;
                col.childAlignment = TextAnchor.MiddleCenter;
                col.childControlWidth = col.childControlHeight = true;
                col.childForceExpandWidth = true;
                col.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            Image stroke = StrokeChild(tile, CRim, 12f);
            if (icon >= 0)
            {
                RectTransform iconRect = UiRect("Icon", tile, true);
                bool iconFresh = _fresh;
                Image img = Get<Image>(iconRect.gameObject);
                if (iconFresh)
                {
                    LayoutElement iconLayout = Get<LayoutElement>(iconRect.gameObject);
                    iconLayout.preferredHeight = iconLayout.minHeight = 34f;
                    img.sprite = IconSprite(icon);
                    img.preserveAspect = true;
                    img.raycastTarget = false;
                }
            }
            TextMeshProUGUI label = Txt(tile, text, 17f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            Button b = Get<Button>(tile.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                ColorBlock c = b.colors;
                // Unity multiplies the target graphic's colour by the state tint times
                // colorMultiplier. Tints above 1 with a multiplier of 1.3 therefore brighten the
                // card on hover, for example 1.1 × 1.3 = 1.43 on red and green, while pressed
                // stays near 0.85 × 1.3 ≈ 1.1.
                c.highlightedColor = new Color(1.1f, 1.1f, 1.15f);
                c.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                c.colorMultiplier = 1.3f;
                c.fadeDuration = 0.15f;
                b.colors = c;
                // With navigation set to None, keyboard or gamepad selection cannot land on the
                // card, so only pointer clicks drive it.
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(tile.gameObject);
            Pill pill = new Pill
            {
                button = b,
                fill = fill,
                stroke = stroke,
                label = label,
                group = Get<CanvasGroup>(tile.gameObject),
                style = 3
            };
            // Cards start in the off look. Callers mark the chosen mode with SetPillOn afterwards.
            SetPillOn(pill, false);
            return pill;
        }

        Pill MakePill(Transform parent, string text, int style, UnityAction onClick, float size)
        {
            RectTransform pill = UiRect("Button", parent, true);
            bool fresh = _fresh;
            Image fill = Get<Image>(pill.gameObject);
            // The corner height is derived from the font size only for style 0. With size 18 it is
            // (18 × 1.25 + 18) × 0.5 = 20.25, giving a multiplier of 32 / 20.25 ≈ 1.58. Every
            // other style uses 10, giving 3.2 and tighter corners.
            float pillHeight = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / pillHeight;
                // Only style 1 pills get the depth treatment. Style 0 pills stay flat.
                if (style == 1) Depth(fill, 2);
            }
            // The outline uses the same pillHeight as the fill's corner ratio, so its rounding
            // matches the fill for either style.
            Image stroke = StrokeChild(pill, CLine, pillHeight);
            if (fresh)
            {
                HorizontalLayoutGroup row = Get<HorizontalLayoutGroup>(pill.gameObject);
                // Style 0 pills get more horizontal padding (16 px against 12 px), matching their
                // larger derived corner size.
                row.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                row.childAlignment = TextAnchor.MiddleCenter;
                row.childControlWidth = row.childControlHeight = true;
                row.childForceExpandWidth = row.childForceExpandHeight = false;
            }
            TextMeshProUGUI label = Txt(pill, text, size, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            if (fresh) label.textWrappingMode = TextWrappingModes.NoWrap;
            Button b = Get<Button>(pill.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                ColorBlock c = b.colors;
                c.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                c.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                // A white disabled tint leaves the fill colour unchanged. The disabled look comes
                // entirely from the CanvasGroup alpha set in SetPillDisabled.
                c.disabledColor = Color.white;
                c.fadeDuration = 0.08f;
                b.colors = c;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // A null callback is allowed here, so a pill can be built as a display-only or
            // later-wired button.
            if (onClick != null) b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(pill.gameObject);
            Pill p = new Pill { button = b, fill = fill, stroke = stroke, label = label, group = Get<CanvasGroup>(pill.gameObject), style = style };
            SetPillOn(p, false);
            return p;
        }

        /// <summary>
        /// Style 0 switches between accent and card colours, and style 1 between accent and panel
        /// colours with stage ink for the label. Any other style, including the 3 used by ModeCard,
        /// falls to the tab-card palette, so adding a style means adding a case here.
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
        static void SetPillText(Pill p, string text)
        {
            if (p == null || !p.label) return;
            // Text is passed through P before it is shown, so callers hand in raw strings.
            p.label.text = P(text);
        }
        static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button) return;
            p.button.interactable = !disabled;
            // The button stops taking clicks and the whole pill, including its label and outline,
            // fades to 40% opacity. Passing false restores full opacity and interactivity.
            p.group.alpha = disabled ? 0.4f : 1f;
        }

        /// <summary>
        /// The icon is left without a sprite here. UpdatePauseUI fills it in from _paused, so a
        /// newly built pause button shows the right icon only after that method runs.
        /// </summary>
        void Pause(Transform parent)
        {
            RectTransform p = UiRect("Pause Button", parent, true);
            bool fresh = _fresh;
            Image fill = Get<Image>(p.gameObject);
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / 12f;
                fill.color = CPause;
                HorizontalLayoutGroup row = Get<HorizontalLayoutGroup>(p.gameObject);
                row.padding = new RectOffset(14, 14, 11, 11);
                row.spacing = 10f;
                row.childAlignment = TextAnchor.MiddleCenter;
                row.childControlWidth = row.childControlHeight = true;
                row.childForceExpandWidth = row.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            StrokeChild(p, CRim, 12f);

            // The icon has a fixed 20×20 layout size so swapping between the pause and play
            // sprites never changes the button's width.
            RectTransform iconRect = UiRect("Icon", p, true);
            bool iconFresh = _fresh;
            Image icon = Get<Image>(iconRect.gameObject);
            if (iconFresh)
            {
                LayoutElement iconLayout = Get<LayoutElement>(iconRect.gameObject);
                iconLayout.preferredWidth = iconLayout.minWidth = 20f;
                iconLayout.preferredHeight = iconLayout.minHeight = 20f;
                icon.preserveAspect = true;
                icon.raycastTarget = false;
            }

            TextMeshProUGUI label = Txt(p, "থামান", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (_fresh) label.textWrappingMode = TextWrappingModes.NoWrap;

            Button b = Get<Button>(p.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                ColorBlock c = b.colors;
                c.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                c.colorMultiplier = 1.3f;
                c.fadeDuration = 0.12f;
                b.colors = c;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            b.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(p.gameObject);
            // Registering the icon and label lets one toggle update every pause button on the
            // panel together.
            _pauseBtns.Add(new PauseButton { icon = icon, label = label });
        }

        void TogglePause()
        {
            // Only the flag and its UI change here. Anything paused by this flag has to read
            // _paused itself.
            _paused = !_paused;
            UpdatePauseUI();
        }

        void UpdatePauseUI()
        {
            // Both sprites are requested by key on every call, with a paint callback supplied in
            // case PersistSprite needs to produce them. The loop then picks the play icon while
            // paused and the pause icon while running, and sets the matching label.
            Sprite pauseIcon = PersistSprite("sprite_icon_pause", () => RadioactiveIcons.Paint(10, Color.white, 96), 0f);
            Sprite playIcon = PersistSprite("sprite_icon_play", () => RadioactiveIcons.Paint(11, Color.white, 96), 0f);
            foreach (PauseButton pb in _pauseBtns)
            {
                if (pb.icon) pb.icon.sprite = _paused ? playIcon : pauseIcon;
                if (pb.label) pb.label.text = P(_paused ? "চালান" : "থামান");
            }
        }

        /// <summary>
        /// The whole row is the clickable button. The track and knob ignore raycasts, so a click
        /// anywhere on the row reaches the callback. The row does not toggle itself: the callback
        /// must call SetSwitch with the new state.
        /// </summary>
        SwitchRow Switch(Transform parent, string text, UnityAction onClick)
        {
            RectTransform row = UiRect("Switch Row", parent, true);
            bool fresh = _fresh;
            Image rowFill = Get<Image>(row.gameObject);
            if (fresh)
            {
                rowFill.sprite = Round;
                rowFill.type = Image.Type.Sliced;
                rowFill.pixelsPerUnitMultiplier = 32f / 12f;
                rowFill.color = CPanelCard;
                HorizontalLayoutGroup rowLayout = Get<HorizontalLayoutGroup>(row.gameObject);
                rowLayout.padding = new RectOffset(14, 12, 10, 10);
                rowLayout.spacing = 10f;
                rowLayout.childAlignment = TextAnchor.MiddleLeft;
                rowLayout.childControlWidth = rowLayout.childControlHeight = true;
                rowLayout.childForceExpandWidth = rowLayout.childForceExpandHeight = false;
                Depth(rowFill, 1);
            }
            StrokeChild(row, CRim, 12f);

            TextMeshProUGUI lbl = Txt(row, text, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            // Giving the label flexible width pushes the state text and the track to the row's
            // right edge.
            if (_fresh) Flex(lbl.gameObject, 1f);
            TextMeshProUGUI state = Txt(row, "বন্ধ", 15f, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) state.textWrappingMode = TextWrappingModes.NoWrap;

            RectTransform track = UiRect("Track", row, true);
            bool trackFresh = _fresh;
            Image trackImage = Get<Image>(track.gameObject);
            if (trackFresh)
            {
                LayoutElement trackLayout = Get<LayoutElement>(track.gameObject);
                trackLayout.preferredWidth = trackLayout.minWidth = 46f;
                trackLayout.preferredHeight = trackLayout.minHeight = 26f;
                trackImage.sprite = Round;
                trackImage.type = Image.Type.Sliced;
                trackImage.pixelsPerUnitMultiplier = 64f / 26f;
                trackImage.raycastTarget = false;
            }
            RectTransform knob = UiRect("Knob", track, true);
            bool knobFresh = _fresh;
            Image knobImage = Get<Image>(knob.gameObject);
            if (knobFresh)
            {
                // The knob is anchored to the track's left-middle with a centred pivot, so
                // anchoredPosition.x is the distance from the track's left edge to the knob's
                // centre.
                knob.anchorMax = knob.anchorMin = new Vector2(0f, 0.5f);
                knob.pivot = new Vector2(0.5f, 0.5f);
                knob.sizeDelta = new Vector2(20f, 20f);
                knobImage.sprite = Round;
                knobImage.color = Color.white;
                knobImage.raycastTarget = false;
            }

            Button b = Get<Button>(row.gameObject);
            if (fresh)
            {
                b.targetGraphic = rowFill;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            b.onClick.AddListener(onClick);
            SwitchRow s = new SwitchRow { track = trackImage, knob = knob, state = state };
            // Switches start in the off state with the matching text and colour.
            SetSwitch(s, false);
            return s;
        }

        static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || !s.track) return;
            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f);
            // On the 46 px track, the 20 px knob centred at 13 spans 3 to 23, and centred at 33 it
            // spans 23 to 43. This leaves a 3 px margin at whichever end the knob sits.
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            if (!s.state) return;
            s.state.text = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
        }

        /// <summary>
        /// Returns the value text so callers can update the reading later without rebuilding the
        /// row. The label takes the spare width, and the value stays right-aligned and unwrapped.
        /// </summary>
        TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            RectTransform row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");
            RectTransform dotRect = UiRect("Dot", row, true);
            bool dotFresh = _fresh;
            Image dotImage = Get<Image>(dotRect.gameObject);
            if (dotFresh)
            {
                LayoutElement dotLayout = Get<LayoutElement>(dotRect.gameObject);
                // A fully transparent dot colour collapses the dot to zero size, so rows without a
                // marker still use the same layout.
                dotLayout.preferredWidth = dotLayout.minWidth = dot.a > 0f ? 12f : 0f;
                dotLayout.preferredHeight = dotLayout.minHeight = dot.a > 0f ? 12f : 0f;
                dotImage.sprite = Round;
                dotImage.color = dot;
                dotImage.raycastTarget = false;
            }
            TextMeshProUGUI labelText = Txt(row, label, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(labelText.gameObject, 1f);
            TextMeshProUGUI valueText = Txt(row, value, 18f, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) valueText.textWrappingMode = TextWrappingModes.NoWrap;
            return valueText;
        }

        /// <summary>
        /// Stacks an accent eyebrow line, a row holding one muted tag chip and a large title,
        /// top-left aligned with 6 px between them.
        /// </summary>
        void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            RectTransform header = UiRect("Info Header", parent, true);
            if (_fresh)
            {
                VerticalLayoutGroup col = VLayout(header, 6f, new RectOffset(4, 4, 6, 2));
                col.childAlignment = TextAnchor.UpperLeft;
            }
            TextMeshProUGUI eyebrowText = Txt(header, eyebrow, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh) eyebrowText.lineSpacing = 0f;
            RectTransform tags = HBox(header, 8f, TextAnchor.MiddleLeft, "Top");
            SmallTag(tags, tag, CMuted, new Color(1f, 1f, 1f, 0.07f));
            TextMeshProUGUI titleText = Txt(header, title, 27f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            // The large line spacing gives the title more room between lines when it wraps.
            if (_fresh) titleText.lineSpacing = 18f;
        }

        /// <summary>
        /// Builds one card per string, in order. An empty array builds nothing. Each card has a
        /// round number tile on the left and the text on the right, taking the remaining width.
        /// </summary>
        void PointCards(Transform parent, string[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                RectTransform card = UiRect("Point Card", parent, true);
                bool fresh = _fresh;
                Image fill = Get<Image>(card.gameObject);
                if (fresh)
                {
                    fill.sprite = Round;
                    fill.type = Image.Type.Sliced;
                    fill.pixelsPerUnitMultiplier = 32f / 12f;
                    fill.color = CInfoCard;
                    HorizontalLayoutGroup cardLayout = Get<HorizontalLayoutGroup>(card.gameObject);
                    cardLayout.padding = new RectOffset(12, 14, 12, 12);
                    cardLayout.spacing = 12f;
                    cardLayout.childAlignment = TextAnchor.UpperLeft;
                    cardLayout.childControlWidth = cardLayout.childControlHeight = true;
                    cardLayout.childForceExpandWidth = cardLayout.childForceExpandHeight = false;
                    Depth(fill, 1);
                }
                StrokeChild(card, CRim, 12f);

                RectTransform digit = UiRect("Number", card, true);
                bool digitFresh = _fresh;
                Image digitTile = Get<Image>(digit.gameObject);
                if (digitFresh)
                {
                    LayoutElement digitLayout = Get<LayoutElement>(digit.gameObject);
                    digitLayout.preferredWidth = digitLayout.minWidth = 30f;
                    digitLayout.preferredHeight = digitLayout.minHeight = 30f;
                    digitTile.sprite = Round;
                    digitTile.color = CTeal;
                    digitTile.raycastTarget = false;
                    Depth(digitTile, 2);
                }
                // The numbering is 1-based, so the first item shows IonsContent.Bn(1).
                TextMeshProUGUI digitLabel = Txt(digit, IonsContent.Bn(i + 1), 17f, Hex("08201a", 1f), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (digitFresh)
                {
                    // The number's text is stretched over the whole 30×30 tile so that centred
                    // alignment puts the digit in the middle of the circle.
                    Stretch(digitLabel.rectTransform, 0f, 0f, 0f, 0f);
                    digitLabel.textWrappingMode = TextWrappingModes.NoWrap;
                }
                TextMeshProUGUI body = Txt(card, items[i], 19f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
                if (_fresh)
                {
                    // Flex and the top-left layout let long point text wrap inside the card while
                    // the number tile stays its fixed size.
                    Flex(body.gameObject, 1f);
                    body.lineSpacing = 18f;
                }
            }
        }
    }
}
