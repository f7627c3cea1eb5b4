/*
 * Builds the lab's reusable UI widgets in code as RectTransform trees with a rounded Image, layout
 * groups, TextMeshPro text and a Button. Each builder reads _fresh right after creating an object
 * and applies sprites, layout and colour blocks only when it is set, but it attaches the click
 * listener on every call. Each builder returns a small holder and puts it into its off state at
 * once. After that, the matching static setter is the one place that maps on or off to colours.
 * Pause buttons are collected in _pauseBtns so one toggle repaints every one of them together.
 */
using System;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab
    {
        // ============================================================ //
        //  KIT — cards, pills, switches, rows                          //
        // ============================================================ //

        private TabCard MakeTabCard(Transform parent, string title, string tag, string sub, UnityAction onClick)
        {
            RectTransform card = UiRect("Tab Card", parent);
            // _fresh is copied here, right after the card's own UiRect, because later UiRect calls
            // for children are each followed by their own read of _fresh. Reading it again further
            // down would reflect the last child created, not the card.
            bool fresh = _fresh;
            Image bg = Get<Image>(card.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                // 2.2857144 is 32/14, the same 14 radius passed to StrokeChild below, so the fill
                // and the stroke corners line up. The other builders use 32/12, 32/10 and 32/13 in
                // the same way.
                bg.pixelsPerUnitMultiplier = 2.2857144f;
                bg.color = CardIdle;
                Depth(bg, 1);
            }

            RectTransform glow = UiRect("Glow", card);
            bool glowFresh = _fresh;
            Image glowImg = Get<Image>(glow.gameObject);
            if (glowFresh)
            {
                Stretch(glow, 1f, 1f, 1f, 1f);
                // ignoreLayout keeps the glow out of the horizontal layout, so it overlays the
                // card instead of taking a slot beside the text column.
                Get<LayoutElement>(glow.gameObject).ignoreLayout = true;
                glowImg.sprite = CardGlow;
                glowImg.type = Image.Type.Simple;
                glowImg.color = CAccent;
                glowImg.raycastTarget = false;
            }

            Image stroke = StrokeChild(card, CRim, 14f);

            if (fresh)
            {
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(card.gameObject);
                h.padding = new RectOffset(14, 12, 11, 12);
                h.spacing = 10f;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }

            RectTransform text = VBox(card, 5f, "Text Column");
            // Flexible width 1 lets the text column take all the width the layout has left, which
            // pushes the chevron to the right edge.
            if (_fresh) Flex(text.gameObject, 1f);

            RectTransform head = HBox(text, 8f, TextAnchor.MiddleLeft, "Head");
            TextMeshProUGUI t = Txt(head, title, 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) t.textWrappingMode = TextWrappingModes.NoWrap;
            // The tag starts with the same faint white background that SetTabOn uses for the off
            // state.
            RectTransform tagBox = SmallTag(head, tag, CMuted, new Color(1f, 1f, 1f, 0.06f));

            TextMeshProUGUI s = Txt(text, sub, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Subtitle");

            TextMeshProUGUI ch = Txt(card, ">", 24f, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                ch.textWrappingMode = TextWrappingModes.NoWrap;
                LayoutElement chEl = Get<LayoutElement>(ch.gameObject);
                // The chevron is pinned at 16 wide with no flexible width so the text column
                // absorbs all resizing.
                chEl.minWidth = chEl.preferredWidth = 16f;
                chEl.flexibleWidth = 0f;
            }

            Button b = Get<Button>(card.gameObject);
            if (fresh)
            {
                b.targetGraphic = bg;
                ColorBlock colors = b.colors;
                colors.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                colors.pressedColor = new Color(0.90f, 0.90f, 0.90f);
                colors.colorMultiplier = 1.4f;
                colors.fadeDuration = 0.15f;
                b.colors = colors;
                // Navigation None stops keyboard or gamepad navigation from moving the selection
                // between these cards.
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            b.onClick.AddListener(onClick);

            Get<AtomicCardFX>(card.gameObject);

            TabCard tabCard = new TabCard()
            {
                bg = bg,
                stroke = stroke,
                glow = glowImg,
                tagBg = tagBox.GetComponent<Image>(),
                title = t,
                tag = tagBox.GetComponentInChildren<TextMeshProUGUI>(),
                sub = s,
                chevron = ch
            };
            // Putting the card into the off state here means a freshly built tab never shows the
            // active look until a caller selects it.
            SetTabOn(tabCard, false);
            return tabCard;
        }

        /// <summary>
        /// Maps a tab's on or off state to colours. It only requires bg to exist, and each other
        /// part is skipped if it is missing. The glow is turned on only in the on state.
        /// </summary>
        private static void SetTabOn(TabCard c, bool on)
        {
            if (c == null || !c.bg) return;

            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke) c.stroke.color = on ? CAccent : CRim;
            if (c.glow) c.glow.enabled = on;
            if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag) c.tag.color = on ? CAccent : CMuted;
            // When on, the tag background becomes the accent at 0.18 alpha. When off, it returns
            // to the same faint white that MakeTabCard and SmallTag start with.
            if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1f, 1f, 1f, 0.06f);
            if (c.title) c.title.color = on ? Color.white : CInk;
        }

        /// <summary>
        /// Builds a compact rounded label sized to its text. It returns the box, whose Image and
        /// child text MakeTabCard picks up for later recolouring.
        /// </summary>
        private RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            RectTransform box = UiRect("Tag", parent);
            bool fresh = _fresh;
            Image bgImg = Get<Image>(box.gameObject);
            if (fresh)
            {
                bgImg.sprite = Round;
                bgImg.type = Image.Type.Sliced;
                bgImg.pixelsPerUnitMultiplier = 3.2f;
                bgImg.color = bg;
                bgImg.raycastTarget = false;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(box.gameObject);
                h.childAlignment = TextAnchor.MiddleCenter;
                h.padding = new RectOffset(9, 9, 2, 2);
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                LayoutElement el = Get<LayoutElement>(box.gameObject);
                el.flexibleWidth = 0f;
                // A 26 high box around 22 high text, with 2 px top and bottom padding, keeps the
                // tag height fixed whatever the font metrics are.
                el.preferredHeight = el.minHeight = 26f;
            }

            TextMeshProUGUI t = Txt(box, text, 14f, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (fresh)
            {
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.lineSpacing = 0f;
                LayoutElement tEl = Get<LayoutElement>(t.gameObject);
                tEl.preferredHeight = tEl.minHeight = 22f;
            }

            return box;
        }

        /// <summary>
        /// Makes the horizontal row that holds mode cards. Forcing child expansion, together with
        /// each ModeCard's flex of 1, splits the row width evenly among the cards.
        /// </summary>
        private RectTransform ModeRow(Transform parent)
        {
            RectTransform row = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                HorizontalLayoutGroup h = row.GetComponent<HorizontalLayoutGroup>();
                h.childForceExpandWidth = true;
                h.childForceExpandHeight = true;
            }
            return row;
        }

        /// <summary>
        /// Builds a vertical mode card with an optional icon above a centred label. A negative icon
        /// index skips the icon child entirely.
        /// </summary>
        private Pill ModeCard(Transform parent, string text, int icon, UnityAction onClick)
        {
            RectTransform card = UiRect("Mode Card", parent);
            bool fresh = _fresh;
            Image bg = Get<Image>(card.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 2.6666667f;
                Flex(card.gameObject, 1f);
                VerticalLayoutGroup v = Get<VerticalLayoutGroup>(card.gameObject);
                v.padding = new RectOffset(8, 8, 12, 12);
                v.spacing = 6f;
                v.childAlignment = TextAnchor.MiddleCenter;
                v.childControlWidth = v.childControlHeight = true;
                v.childForceExpandWidth = true;
                v.childForceExpandHeight = false;
                Depth(bg, 1);
            }
            Image stroke = StrokeChild(card, CRim, 12f);

            if (icon >= 0)
            {
                RectTransform ibox = UiRect("Icon", card);
                bool ifresh = _fresh;
                Image img = Get<Image>(ibox.gameObject);
                if (ifresh)
                {
                    LayoutElement el = Get<LayoutElement>(ibox.gameObject);
                    el.preferredHeight = el.minHeight = 34f;
                    img.sprite = IconSprite(icon);
                    img.preserveAspect = true;
                    img.raycastTarget = false;
                }
            }

            TextMeshProUGUI t = Txt(card, text, 17f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");

            Button b = Get<Button>(card.gameObject);
            if (fresh)
            {
                b.targetGraphic = bg;
                ColorBlock colors = b.colors;
                colors.highlightedColor = new Color(1.10f, 1.10f, 1.15f);
                colors.pressedColor = new Color(0.90f, 0.90f, 0.90f);
                colors.colorMultiplier = 1.3f;
                colors.fadeDuration = 0.15f;
                b.colors = colors;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            b.onClick.AddListener(onClick);

            Get<AtomicCardFX>(card.gameObject);

            // Style 3 has no case of its own in SetPillOn, so mode cards take the default branch
            // and use the same idle and active colours as tab cards.
            Pill p = new Pill() { button = b, fill = bg, stroke = stroke, label = t, group = Get<CanvasGroup>(card.gameObject), style = 3 };
            SetPillOn(p, false);
            return p;
        }

        /// <summary>
        /// Builds a one-line button. Style 0 gets a radius tied to the font size, and any other
        /// style gets a fixed radius of 10, used for both the fill slicing and the stroke.
        /// </summary>
        private Pill MakePill(Transform parent, string text, int style, UnityAction onClick, float size)
        {
            RectTransform btn = UiRect("Button", parent);
            bool fresh = _fresh;
            Image fill = Get<Image>(btn.gameObject);
            // For style 0 with size 19, (19 * 1.25 + 18) * 0.5 = 20.875, so the multiplier below
            // is 32 / 20.875, about 1.53. A larger font gives rounder ends.
            float radius = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / radius;
                // Only style 1 gets the Depth treatment.
                if (style == 1) Depth(fill, 2);
            }
            Image stroke = StrokeChild(btn, CLine, radius);

            if (fresh)
            {
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(btn.gameObject);
                h.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }

            TextMeshProUGUI t = Txt(btn, text, size, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            if (fresh) t.textWrappingMode = TextWrappingModes.NoWrap;

            Button b = Get<Button>(btn.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                ColorBlock colors = b.colors;
                colors.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                colors.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                // The disabled tint is left white because SetPillDisabled shows the disabled state
                // through the CanvasGroup alpha instead.
                colors.disabledColor = Color.white;
                colors.fadeDuration = 0.08f;
                b.colors = colors;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Unlike the other builders, this one accepts a null onClick and then simply adds no
            // listener.
            if (onClick != null) b.onClick.AddListener(onClick);

            Get<AtomicCardFX>(btn.gameObject);

            Pill pill = new Pill() { button = b, fill = fill, stroke = stroke, label = t, group = Get<CanvasGroup>(btn.gameObject), style = style };
            SetPillOn(pill, false);
            return pill;
        }

        /// <summary>
        /// Recolours fill, stroke and label for the pill's style. Only fill is null-checked, so the
        /// early return covers a pill whose fill is gone.
        /// </summary>
        private static void SetPillOn(Pill p, bool on)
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

        private static void SetPillText(Pill p, string text)
        {
            if (p == null || !p.label) return;
            p.label.text = P(text);
        }

        /// <summary>
        /// Disabling turns off interaction and fades the whole pill, text included, to 40% through
        /// its CanvasGroup.
        /// </summary>
        private static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button) return;
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.40f : 1f;
        }

        /// <summary>
        /// Builds a pause button and registers its icon and label in _pauseBtns. It returns
        /// nothing, because later changes go through UpdatePauseUI for every registered button at
        /// once.
        /// </summary>
        private void Pause(Transform parent)
        {
            RectTransform btn = UiRect("Pause Button", parent);
            bool fresh = _fresh;
            Image fill = Get<Image>(btn.gameObject);
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 2.6666667f;
                fill.color = CPause;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(btn.gameObject);
                h.padding = new RectOffset(14, 14, 11, 11);
                h.spacing = 10f;
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            StrokeChild(btn, CRim, 12f);

            RectTransform box = UiRect("Icon", btn);
            bool ifresh = _fresh;
            Image img = Get<Image>(box.gameObject);
            // The icon gets no sprite here. UpdatePauseUI is what assigns the pause or play
            // sprite.
            if (ifresh)
            {
                LayoutElement el = Get<LayoutElement>(box.gameObject);
                el.minWidth = el.preferredWidth = el.preferredHeight = el.minHeight = 20f;
                img.preserveAspect = true;
                img.raycastTarget = false;
            }

            TextMeshProUGUI t = Txt(btn, "থামান", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (_fresh) t.textWrappingMode = TextWrappingModes.NoWrap;

            Button b = Get<Button>(btn.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                ColorBlock colors = b.colors;
                colors.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                colors.colorMultiplier = 1.3f;
                colors.fadeDuration = 0.12f;
                b.colors = colors;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener is TogglePause itself, so every pause button flips the same _paused
            // field.
            b.onClick.AddListener(TogglePause);

            Get<AtomicCardFX>(btn.gameObject);

            _pauseBtns.Add(new PauseButton { icon = img, label = t });
        }

        private void TogglePause()
        {
            _paused = !_paused;
            UpdatePauseUI();
        }

        /// <summary>
        /// Repaints every registered pause button from _paused. When paused it shows the play icon
        /// and the other label string. While running it shows the pause icon with the same label
        /// Pause starts with.
        /// </summary>
        private void UpdatePauseUI()
        {
            // Both sprites are requested through PersistSprite with a fixed key and a painting
            // factory. RadioactiveIcons.Paint is passed icon index 10 for pause and 11 for play,
            // with a white colour and a size argument of 96.
            Sprite glyph = PersistSprite("sprite_icon_pause", new Func<Texture2D>(() =>
                RadioactiveIcons.Paint(10, Color.white, 96)), 0f);
            Sprite play = PersistSprite("sprite_icon_play", new Func<Texture2D>(() =>
                RadioactiveIcons.Paint(11, Color.white, 96)), 0f);

            foreach (PauseButton b in _pauseBtns)
            {
                if (b.icon) b.icon.sprite = _paused ? play : glyph;
                if (b.label) b.label.text = P(_paused ? "চালান" : "থামান");
            }
        }

        /// <summary>
        /// Builds a labelled on/off row with a state text and a track holding a knob. The whole row
        /// is the button, and the returned SwitchRow holds what SetSwitch repositions and
        /// recolours.
        /// </summary>
        private SwitchRow Switch(Transform parent, string text, UnityAction onClick)
        {
            RectTransform row = UiRect("Switch Row", parent);
            bool fresh = _fresh;
            Image bg = Get<Image>(row.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 2.6666667f;
                bg.color = CPanelCard;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(row.gameObject);
                h.padding = new RectOffset(14, 12, 10, 10);
                h.spacing = 10f;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(bg, 1);
            }
            StrokeChild(row, CRim, 12f);

            TextMeshProUGUI t = Txt(row, text, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(t.gameObject, 1f);

            TextMeshProUGUI st = Txt(row, "বন্ধ", 15f, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) st.textWrappingMode = TextWrappingModes.NoWrap;

            RectTransform trackBox = UiRect("Track", row);
            bool trackFresh = _fresh;
            Image track = Get<Image>(trackBox.gameObject);
            if (trackFresh)
            {
                LayoutElement trackEl = Get<LayoutElement>(trackBox.gameObject);
                trackEl.preferredWidth = trackEl.minWidth = 46f;
                trackEl.preferredHeight = trackEl.minHeight = 26f;
                track.sprite = Round;
                track.type = Image.Type.Sliced;
                // 2.4615386 is 32/13, half the 26 track height, so the track is fully rounded at
                // both ends.
                track.pixelsPerUnitMultiplier = 2.4615386f;
                track.raycastTarget = false;
            }

            RectTransform knobBox = UiRect("Knob", trackBox);
            bool knobFresh = _fresh;
            Image knob = Get<Image>(knobBox.gameObject);
            if (knobFresh)
            {
                // The knob is anchored to the track's left middle, so its anchoredPosition x is
                // measured from the track's left edge.
                knobBox.anchorMin = knobBox.anchorMax = new Vector2(0f, 0.5f);
                knobBox.pivot = new Vector2(0.5f, 0.5f);
                knobBox.sizeDelta = new Vector2(20f, 20f);
                knob.sprite = Round;
                knob.color = Color.white;
                knob.raycastTarget = false;
            }

            Button b = Get<Button>(row.gameObject);
            if (fresh)
            {
                b.targetGraphic = bg;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            b.onClick.AddListener(onClick);

            SwitchRow s = new SwitchRow() { track = track, knob = knobBox, state = st };
            // Calling SetSwitch sets the knob position and track colour, which the builder itself
            // leaves unset.
            SetSwitch(s, false);
            return s;
        }

        /// <summary>
        /// Only track is required. The knob and state text are updated only if they are present.
        /// </summary>
        private static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || !s.track) return;

            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f);
            // With a 46 wide track and a 20 wide centred knob, x = 13 puts the knob at 3 to 23,
            // and x = 33 puts it at 23 to 43. That leaves a 3 px margin at either end, which
            // matches the 3 px vertical margin in the 26 high track.
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            if (!s.state) return;

            s.state.text = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
        }

        /// <summary>
        /// Builds a row of an optional dot, a flexible label and a bold right-aligned value. It
        /// returns the value text so callers can update it later.
        /// </summary>
        private TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            RectTransform row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");

            RectTransform dotBox = UiRect("Dot", row);
            bool fresh = _fresh;
            Image dotImg = Get<Image>(dotBox.gameObject);
            if (fresh)
            {
                LayoutElement el = Get<LayoutElement>(dotBox.gameObject);
                // A fully transparent dot colour collapses the dot to zero size, so the label
                // starts at the row's left edge instead of leaving a gap.
                el.minWidth = el.preferredWidth = el.preferredHeight = el.minHeight = dot.a > 0f ? 12f : 0f;
                dotImg.sprite = Round;
                dotImg.color = dot;
                dotImg.raycastTarget = false;
            }

            TextMeshProUGUI l = Txt(row, label, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(l.gameObject, 1f);

            TextMeshProUGUI v = Txt(row, value, 18f, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) v.textWrappingMode = TextWrappingModes.NoWrap;

            return v;
        }
    }
}
