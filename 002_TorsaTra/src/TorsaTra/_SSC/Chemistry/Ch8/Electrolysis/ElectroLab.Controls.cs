/*
 * Builds the lab's UI controls in code: navigation tab cards, small tags, mode cards, pill
 * buttons, pause buttons, toggle switches and telemetry rows. Each builder creates a RectTransform
 * under the given parent and applies sprites, layout groups and button tints only inside `_fresh`
 * blocks. It then wires the click listener and returns a small handle (TabCard, Pill, SwitchRow or
 * the value text). The static setters later use those handles to change only colours, text, knob
 * position and interactability, so a state change never rebuilds the hierarchy. Pause buttons
 * share the `_paused` flag and the `_pauseBtns` list, so one toggle refreshes every pause button
 * at once.
 */
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
using UnityEngine;
using UnityEngine.UI;
using RadioactiveIcons = TorsaTra._SSC.Chemistry.Ch3.Radioactive.RadioactiveIcons;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    public partial class ElectroLab : MonoBehaviour
    {
        /// <summary>
        /// A left-accent navigation card used by the module/topic launchers: white card with a coloured
        /// spine, a bold title, a small tag, a subtitle and a chevron. Keeps every interactive piece
        /// individually addressable so it can be styled without a prefab.
        /// </summary>
        private TabCard MakeTabCard(Transform parent,
            string title, string tag, string sub, UnityEngine.Events.UnityAction onClick)
        {
            // The card root also gets the layout group, Button and AtomicCardFX added below, so
            // the whole card responds as one GameObject.
            var root = UiRect("Tab Card", parent, true);
            var bg = Get<Image>(root.gameObject);
            if (_fresh)
            {
                // Every card shares one pixel size so the 9-slice stroke stays even when the list stretches.
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                // A multiplier of 400/175 ≈ 2.29 raises the sprite's pixels-per-unit, which draws
                // the sliced corners smaller than the sprite's own border size.
                bg.pixelsPerUnitMultiplier = 400f / 175f;
                bg.color = CardIdle;
                Depth(bg, 1);
            }

            // Soft accent halo that matches the rounded silhouette - shown only when the card
            // is selected, instead of a square colour block peeking out behind it.
            var glow = UiRect("Glow", root, true); var glowImage = Get<Image>(glow.gameObject);
            if (_fresh)
            {
                Stretch(glow, 1f, 1f, 1f, 1f);
                // Ignoring layout keeps the halo out of the root's HorizontalLayoutGroup, so it
                // overlays the card instead of taking a slot beside the text column.
                Get<LayoutElement>(glow.gameObject).ignoreLayout = true;
                glowImage.sprite = CardGlow;
                glowImage.type = Image.Type.Simple;
                // Only the colour is set here. Visibility is driven solely by `enabled` in
                // SetTabOn, which hides the halo when the card is built.
                glowImage.color = CAccent;
                glowImage.raycastTarget = false;
            }
            // A thicker, softer rim wraps the card like a bezel.
            var stroke = StrokeChild(root, CRim, 14f);

            if (_fresh)
            {
                var col = Get<HorizontalLayoutGroup>(root.gameObject);
                // RectOffset is left, right, top, bottom, so the content sits 14 px from the spine
                // side and 12 px from the chevron side.
                col.padding = new RectOffset(14, 12, 11, 12); col.spacing = 10; col.childAlignment = TextAnchor.MiddleLeft;
                // Children are sized by the group but not force-expanded, so only elements that
                // declare flexible width can grow. The chevron is pinned to 0 flexible width
                // below.
                col.childControlWidth = col.childControlHeight = true; col.childForceExpandWidth = col.childForceExpandHeight = false;
            }

            var textCol = VBox(root, 5f, "Text Column");
            if (_fresh) Flex(textCol.gameObject, 1f);
            var header = HBox(textCol, 8f, TextAnchor.MiddleLeft, "Head");
            var titleText = Txt(header, title, 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            // No wrapping keeps the title on one line next to the tag in the header row.
            if (_fresh) titleText.textWrappingMode = TextWrappingModes.NoWrap;
            // This 6% white tag background is the same value SetTabOn restores when the card is
            // off, so building and deselecting look identical.
            var tagRect = SmallTag(header, tag, CMuted, new Color(1f, 1f, 1f, 0.06f));
            var subText = Txt(textCol, sub, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Subtitle");

            var chevron = Txt(root, ">", 24f, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                chevron.textWrappingMode = TextWrappingModes.NoWrap;
                // The chevron gets a fixed 16 px slot (min = preferred, flexible 0), so it never
                // takes width from the text column when titles are long.
                var le = Get<LayoutElement>(chevron.gameObject); le.minWidth = le.preferredWidth = 16f; le.flexibleWidth = 0f;
            }

            var button = Get<Button>(root.gameObject);
            if (_fresh)
            {
                // Hover and press tints act on the background image only. The title, tag and
                // chevron colours come solely from SetTabOn.
                button.targetGraphic = bg;
                var colors = button.colors;
                // The hover tint is above 1 and the press tint is below 1. Unity scales every
                // state tint by colorMultiplier before multiplying it with the target graphic's
                // colour.
                colors.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                colors.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                colors.colorMultiplier = 1.4f; colors.fadeDuration = 0.15f;
                button.colors = colors;
                // Turning off automatic navigation stops arrow keys or a gamepad from moving the
                // selection between cards.
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener is attached outside the `_fresh` checks, so it is added on every call.
            button.onClick.AddListener(onClick);
            Get<AtomicCardFX>(root.gameObject);

            // The handle stores each recolourable part. The tag's Image and text are found on the
            // SmallTag root and its child, because SmallTag returns only the root.
            var card = new TabCard { bg = bg, stroke = stroke, glow = glowImage, tagBg = tagRect.GetComponent<Image>(),
                title = titleText, tag = tagRect.GetComponentInChildren<TextMeshProUGUI>(), sub = subText, chevron = chevron };
            // Starting in the off state overrides several build-time values: the halo is disabled,
            // the stroke becomes CRim and the title becomes CInk.
            SetTabOn(card, false);
            return card;
        }

        /// <summary>Recolour a tab card for its on/off state: selected = deep-ink panel with a soft accent halo.</summary>
        private static void SetTabOn(TabCard c, bool on)
        {
            // A null handle or a missing or destroyed background stops here. Every other part is
            // null-checked separately, so a card missing one piece still recolours the rest.
            if (c == null || !c.bg) return;
            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke) c.stroke.color = on ? CAccent : CRim;
            if (c.glow) c.glow.enabled = on;
            if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag) c.tag.color = on ? CAccent : CMuted;
            // A selected tag gets the accent at 18% opacity from Fade. Off restores the 6% white
            // that MakeTabCard and SmallTag's caller set.
            if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1f, 1f, 1f, 0.06f);
            if (c.title) c.title.color = on ? Color.white : CInk;
        }

        private RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            var root = UiRect("Tag", parent, true);
            var image = Get<Image>(root.gameObject);
            if (_fresh)
            {
                // A multiplier of 16/5 = 3.2 shrinks the sliced corners to suit the tag's small
                // height. Raycasts are off so clicks pass through to the card's button.
                image.sprite = Round; image.type = Image.Type.Sliced; image.pixelsPerUnitMultiplier = 16f / 5f; image.color = bg; image.raycastTarget = false;
                var col = Get<HorizontalLayoutGroup>(root.gameObject);
                col.childAlignment = TextAnchor.MiddleCenter; col.padding = new RectOffset(9, 9, 2, 2);
                col.childControlWidth = col.childControlHeight = true; col.childForceExpandWidth = col.childForceExpandHeight = false;
                // A fixed 26 px height and zero flexible width make the tag hug its label instead
                // of stretching across the header row.
                var le = Get<LayoutElement>(root.gameObject); le.flexibleWidth = 0f; le.preferredHeight = le.minHeight = 26f;
            }
            var label = Txt(root, text, 14f, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (_fresh) { label.textWrappingMode = TextWrappingModes.NoWrap; label.lineSpacing = 0f;
                // A 22 px label plus the 2 px top and 2 px bottom padding gives exactly the tag's
                // 26 px height.
                var le = Get<LayoutElement>(label.gameObject); le.preferredHeight = le.minHeight = 22f;
            }
            // Only the root is returned, so callers reach the label through
            // GetComponentInChildren<TextMeshProUGUI>().
            return root;
        }

        /// <summary>A row that lays out equal-width mode cards.</summary>
        private RectTransform ModeRow(Transform parent)
        {
            var row = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                var col = row.GetComponent<HorizontalLayoutGroup>();
                // Force-expanding width hands spare row width to all children equally, which
                // together with each ModeCard's Flex call keeps the cards the same width.
                col.childForceExpandWidth = col.childForceExpandHeight = true;   // equal-width mode cards
            }
            return row;
        }

        /// <summary>A full-width mode card with a centred title and (optionally) a small icon above it.</summary>
        private Pill ModeCard(Transform parent, string text, int icon, UnityEngine.Events.UnityAction onClick)
        {
            var root = UiRect("Mode Card", parent, true);
            var fill = Get<Image>(root.gameObject);
            if (_fresh)
            {
                // A multiplier of 48/18 ≈ 2.67 is the same corner scaling used by the pause button
                // and the switch row.
                fill.sprite = Round; fill.type = Image.Type.Sliced; fill.pixelsPerUnitMultiplier = 48f / 18f;
                Flex(root.gameObject, 1f);
                var col = Get<VerticalLayoutGroup>(root.gameObject);
                col.padding = new RectOffset(8, 8, 12, 12); col.spacing = 6f; col.childAlignment = TextAnchor.MiddleCenter;
                col.childControlWidth = col.childControlHeight = true; col.childForceExpandWidth = true; col.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            var stroke = StrokeChild(root, CRim, 12f);
            // A negative icon index skips the icon box entirely, so the card holds only its
            // centred label.
            if (icon >= 0)
            {
                var iconBox = UiRect("Icon", root, true);
                var ii = Get<Image>(iconBox.gameObject);
                if (_fresh)
                {
                    // Only the height is fixed at 34 px, and preserveAspect keeps the icon
                    // undistorted inside the full-width box.
                    var ie = Get<LayoutElement>(iconBox.gameObject); ie.preferredHeight = ie.minHeight = 34f;
                    ii.sprite = IconSprite(icon); ii.preserveAspect = true; ii.raycastTarget = false;
                }
            }
            var label = Txt(root, text, 17f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            var button = Get<Button>(root.gameObject);
            if (_fresh)
            {
                button.targetGraphic = fill;
                var colors = button.colors;
                colors.highlightedColor = new Color(1.1f, 1.1f, 1.15f); colors.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                colors.colorMultiplier = 1.3f; colors.fadeDuration = 0.15f;
                button.colors = colors;
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            button.onClick.AddListener(onClick);
            Get<AtomicCardFX>(root.gameObject);
            // Style 3 falls through to SetPillOn's default branch, which gives mode cards the same
            // idle and active palette as tab cards.
            var card = new Pill { button = button, fill = fill, stroke = stroke, label = label,
                group = Get<CanvasGroup>(root.gameObject), style = 3 };
            SetPillOn(card, false);
            return card;
        }

        private Pill MakePill(Transform parent, string text, int style, UnityEngine.Events.UnityAction onClick, float size)
        {
            var root = UiRect("Button", parent, true);
            var fill = Get<Image>(root.gameObject);
            // Style 0 derives its radius from the font size. For example, size 20 gives (20 × 1.25
            // + 18) × 0.5 = 21.5, while every other style uses a fixed radius of 10.
            float radius = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (_fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                // Continuing the example, 32 / 21.5 ≈ 1.49 for a size-20 style-0 pill, and 32 / 10
                // = 3.2 for the fixed radius.
                fill.pixelsPerUnitMultiplier = 32f / radius;
                if (style == 1) Depth(fill, 2);
            }

            // The stroke is given the same radius so its corners line up with the fill. Its CLine
            // colour is then reassigned by SetPillOn.
            var stroke = StrokeChild(root, CLine, radius);

            if (_fresh)
            {
                var col = Get<HorizontalLayoutGroup>(root.gameObject);
                // Style 0 gets wider padding (16 / 9–10) than the other styles (12 / 8–9),
                // matching its larger radius.
                col.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                col.childAlignment = TextAnchor.MiddleCenter;
                col.childControlWidth = col.childControlHeight = true;
                col.childForceExpandWidth = col.childForceExpandHeight = false;
            }

            var label = Txt(root, text, size, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            if (_fresh) label.textWrappingMode = TextWrappingModes.NoWrap;

            var button = Get<Button>(root.gameObject);
            if (_fresh)
            {
                button.targetGraphic = fill;
                var colors = button.colors;
                colors.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                colors.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                // A white disabled tint leaves the fill colour unchanged. Dimming comes instead
                // from the CanvasGroup alpha in SetPillDisabled.
                colors.disabledColor = Color.white;
                colors.fadeDuration = 0.08f;
                button.colors = colors;
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Unlike the other builders, this one accepts a null callback and then simply attaches
            // no listener.
            if (onClick != null) button.onClick.AddListener(onClick);
            Get<AtomicCardFX>(root.gameObject);
            var pill = new Pill { button = button, fill = fill, stroke = stroke, label = label,
                group = Get<CanvasGroup>(root.gameObject), style = style };
            SetPillOn(pill, false);
            return pill;
        }

        private static void SetPillOn(Pill p, bool on)
        {
            if (p == null || !p.fill) return;
            // Style 0 uses the card palette with a CLine rim, and style 1 uses the panel palette
            // with CStageInk text. Any other style, including mode cards' 3, uses the tab-card
            // idle and active colours.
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
                default: // plain switch or card
                    p.fill.color = on ? CardActive : CardIdle;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CInk;
                    break;
            }
        }

        private static void SetPillText(Pill p, string text)
        {
            // The label text always goes through P before display.
            if (p == null || !p.label) return;
            p.label.text = P(text);
        }

        private static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button) return;
            // Non-interactable stops clicks. The alpha change below is what makes the disabled
            // state visible.
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.4f : 1f;   // disabled, not hidden - so the player can see what becomes available
        }

        private void Pause(Transform parent)
        {
            var root = UiRect("Pause Button", parent, true);
            var fill = Get<Image>(root.gameObject);
            if (_fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 48f / 18f;
                fill.color = CPause;
                var col = Get<HorizontalLayoutGroup>(root.gameObject);
                col.padding = new RectOffset(14, 14, 11, 11);
                col.spacing = 10;
                col.childAlignment = TextAnchor.MiddleCenter;
                col.childControlWidth = col.childControlHeight = true;
                col.childForceExpandWidth = col.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            StrokeChild(root, CRim, 12f);

            // The icon image gets no sprite here. UpdatePauseUI assigns the pause or play sprite
            // from `_paused`.
            var iconBox = UiRect("Icon", root, true);
            var image = Get<Image>(iconBox.gameObject);
            if (_fresh)
            {
                var le = Get<LayoutElement>(iconBox.gameObject);
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 20f;
                image.preserveAspect = true;
                image.raycastTarget = false;
            }
            // This starting label is the same string UpdatePauseUI writes when not paused.
            var label = Txt(root, "থামান", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (_fresh) label.textWrappingMode = TextWrappingModes.NoWrap;

            var button = Get<Button>(root.gameObject);
            if (_fresh)
            {
                button.targetGraphic = fill;
                var colors = button.colors;
                colors.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                colors.colorMultiplier = 1.3f; colors.fadeDuration = 0.12f;
                button.colors = colors;
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Every pause button calls the same toggle, so they all flip the shared `_paused`
            // flag.
            button.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(root.gameObject);
            // Registering the icon and label lets UpdatePauseUI refresh every pause button
            // together.
            _pauseBtns.Add(new PauseButton { icon = image, label = label });
        }

        private void TogglePause()
        {
            _paused = !_paused;
            // The UI refresh runs right after the flip, so the icons and labels always match the
            // new state.
            UpdatePauseUI();
        }

        private void UpdatePauseUI()
        {
            // Both sprites are requested by fixed keys on each update. The factories paint white
            // 96-pixel icons with RadioactiveIcons.Paint.
            Sprite pauseIcon = PersistSprite("sprite_icon_pause",
                () => RadioactiveIcons.Paint(10, Color.white, 96), 0f);
            Sprite playIcon = PersistSprite("sprite_icon_play",
                () => RadioactiveIcons.Paint(11, Color.white, 96), 0f);
            foreach (var b in _pauseBtns)
            {
                // Icon and label are checked separately, so a button with a destroyed part still
                // updates the other.
                if (b.icon) b.icon.sprite = _paused ? playIcon : pauseIcon;
                if (b.label) b.label.text = P(_paused ? "চালান" : "থামান");
            }
        }

        private SwitchRow Switch(Transform parent, string text, UnityEngine.Events.UnityAction onClick)
        {
            var root = UiRect("Switch Row", parent, true);
            var fill = Get<Image>(root.gameObject);
            if (_fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 48f / 18f;
                fill.color = CPanelCard;
                var col = Get<HorizontalLayoutGroup>(root.gameObject);
                col.padding = new RectOffset(14, 12, 10, 10); col.spacing = 10; col.childAlignment = TextAnchor.MiddleLeft;
                col.childControlWidth = col.childControlHeight = true; col.childForceExpandWidth = col.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            StrokeChild(root, CRim, 12f);

            var label = Txt(root, text, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(label.gameObject, 1f);
            // The state text starts with the same off string that SetSwitch writes.
            var state = Txt(root, "বন্ধ", 15f, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) state.textWrappingMode = TextWrappingModes.NoWrap;

            var trackBox = UiRect("Track", root, true);
            var track = Get<Image>(trackBox.gameObject);
            if (_fresh)
            {
                var le = Get<LayoutElement>(trackBox.gameObject); le.preferredWidth = le.minWidth = 46f; le.preferredHeight = le.minHeight = 26f;
                // A multiplier of 64/26 ≈ 2.46 scales the corners for the 46 × 26 track.
                track.sprite = Round; track.type = Image.Type.Sliced; track.pixelsPerUnitMultiplier = 64f / 26f; track.raycastTarget = false;
            }
            var knobBox = UiRect("Knob", trackBox, true);
            var knob = Get<Image>(knobBox.gameObject);
            if (_fresh)
            {
                // Anchoring the knob at the track's left middle makes anchoredPosition.x the
                // distance from the track's left edge to the knob's centre.
                knobBox.anchorMin = knobBox.anchorMax = new Vector2(0f, 0.5f); knobBox.pivot = new Vector2(0.5f, 0.5f);
                knobBox.sizeDelta = new Vector2(20f, 20f);
                knob.sprite = Round; knob.color = Color.white; knob.raycastTarget = false;
            }

            var button = Get<Button>(root.gameObject);
            if (_fresh) { button.targetGraphic = fill; button.navigation = new Navigation { mode = Navigation.Mode.None }; }
            // Clicking does not flip the switch by itself. The callback must call SetSwitch to
            // change what is shown.
            button.onClick.AddListener(onClick);
            var sw = new SwitchRow { track = track, knob = knobBox, state = state };
            SetSwitch(sw, false);
            return sw;
        }

        private static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || !s.track) return;
            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f);
            // With a 46 px track and a 20 px knob, x = 13 spans 3–23 px and x = 33 spans 23–43 px,
            // leaving a 3 px inset on either side.
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            if (!s.state) return;
            s.state.text = P(on ? "চালু" : "বন্ধ");
            // When on, the state text uses the same colour as the track, so both read as one
            // indicator.
            s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
        }

        /// <summary>A telemetry row: a coloured chip, a plain-language name, and a value.</summary>
        private TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");
            var chipBox = UiRect("Dot", row, true);
            var chip = Get<Image>(chipBox.gameObject);
            if (_fresh)
            {
                // A fully transparent dot collapses the chip to 0 × 0. The row's 8 px spacing
                // still comes before the label.
                var le = Get<LayoutElement>(chipBox.gameObject); le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = dot.a > 0f ? 12f : 0f;
                chip.sprite = Round; chip.color = dot; chip.raycastTarget = false;
            }
            var name = Txt(row, label, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(name.gameObject, 1f);
            var val = Txt(row, value, 18f, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) val.textWrappingMode = TextWrappingModes.NoWrap;
            // The value text is returned so the caller can update the reading later without
            // searching the row.
            return val;
        }
    }
}
