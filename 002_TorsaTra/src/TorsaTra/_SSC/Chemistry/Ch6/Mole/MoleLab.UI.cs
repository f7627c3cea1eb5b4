/*
 * Builds the reusable UI pieces of the mole lab: headings, module tab cards with tag chips, mode
 * tiles, pill buttons, the pause button, on/off switch rows and label/value info rows. Each
 * builder gets its objects from UiRect, Txt, HBox, VBox and Get, and runs its look-and-layout
 * setup only when _fresh is true. Click listeners are wired again on every call. Each builder
 * returns a small handle (TabCard, Pill, SwitchRow or a text) that the static SetTabOn, SetPillOn,
 * SetSwitch and SetPillDisabled helpers later recolour or move. All pause buttons are kept in
 * _pauseBtns, so UpdatePauseUI can change them together when TogglePause flips _paused.
 */
namespace TorsaTra._SSC.Chemistry.Ch6.Mole
{
    using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public partial class MoleLab
    {
        /* ------------------------------------------------------- helpers */

        private void Section(Transform parent, string title)
        {
            // Headings use the stage ink at 62% alpha, so they read as quieter than body text.
            Txt(parent, title, 16, Fade(CStageInk, 0.62f), FontStyles.Bold,
                TextAlignmentOptions.TopLeft, "Heading");
        }

        /* -------------------------- tab cards (module picker) --------- */

        private TabCard MakeTabCard(Transform parent, string title, string tag, string sub, UnityAction onClick)
        {
            // Card = dark rounded surface + accent glow + neon rim + press nudge.
            var go = UiRect("Tab Card", parent);
            // The local copy keeps the value _fresh had right after this UiRect call. Blocks that
            // read _fresh directly further down see its value after the helper calls in between.
            var fresh = _fresh;
            var bg = Get<Image>(go.gameObject);
            if (fresh)
            {
                // The multiplier 32/14 goes with the 14 passed to StrokeChild below, so the fill
                // and its rim are built from the same corner figure.
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 32f / 14f;
                bg.color = CardIdle;
                Depth(bg, 1);
            }

            var glowGo = UiRect("Glow", go);
            var glowFresh = _fresh;
            var glow = Get<Image>(glowGo.gameObject);
            if (glowFresh)
            {
                // ignoreLayout keeps the glow out of the card's HorizontalLayoutGroup, so it
                // overlays the card instead of taking a column. raycastTarget is off so it never
                // catches taps meant for the button.
                Stretch(glowGo, 1f, 1f, 1f, 1f);
                Get<LayoutElement>(glowGo.gameObject).ignoreLayout = true;
                glow.sprite = CardGlow;
                glow.type = Image.Type.Simple;
                glow.color = CAccent;
                glow.raycastTarget = false;
            }

            var stroke = StrokeChild(go, CRim, 14f);

            if (fresh)
            {
                // The row runs text column, then chevron. Children get their own sizes rather than
                // being stretched, and the Flex of 1 on the text column lets it take the spare
                // width.
                var lay = Get<HorizontalLayoutGroup>(go.gameObject);
                lay.padding = new RectOffset(14, 12, 11, 12);
                lay.spacing = 10;
                lay.childAlignment = TextAnchor.MiddleLeft;
                lay.childControlWidth = lay.childControlHeight = true;
                lay.childForceExpandWidth = lay.childForceExpandHeight = false;
            }

            // Title + sub stack.
            var text = VBox(go, 5, "Text Column");
            // This check and the ones after it read _fresh after VBox, HBox or Txt have run, not
            // the card's own flag.
            if (_fresh) Flex(text.gameObject, 1f);
            var headRow = HBox(text, 8, TextAnchor.MiddleLeft, "Head");
            var title_ = Txt(headRow, title, 19, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) title_.textWrappingMode = TextWrappingModes.NoWrap;
            // The chip's colours match the off state that SetTabOn sets for tag and tagBg.
            var pill = SmallTag(headRow, tag, CMuted, new Color(1f, 1f, 1f, 0.06f));
            var sub_ = Txt(text, sub, 16, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Subtitle");

            // The chevron is fixed at 16 wide with no flexible width, so only the text column
            // grows with the card.
            var chev = Txt(go, ">", 24, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                chev.textWrappingMode = TextWrappingModes.NoWrap;
                var cl = Get<LayoutElement>(chev.gameObject); cl.minWidth = cl.preferredWidth = 16; cl.flexibleWidth = 0;
            }

            var btn = Get<Button>(go.gameObject);
            if (fresh)
            {
                btn.targetGraphic = bg;
                var bc = btn.colors;
                // Tint values above 1 together with colorMultiplier 1.4 brighten the card on
                // hover, and the lower pressed tint darkens it.
                bc.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                bc.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                bc.colorMultiplier = 1.4f; bc.fadeDuration = 0.15f;
                btn.colors = bc;
                // Mode None stops keyboard or gamepad navigation from moving selection onto the
                // card.
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            // AddListener runs on every call, even when the card is reused, so earlier listeners
            // are cleared first and onClick stays registered once.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(go.gameObject);
            // The chip's background Image and its label text are looked up from the SmallTag
            // result, so SetTabOn can recolour both.
            var card = new TabCard { bg = bg, stroke = stroke, glow = glow,
                tagBg = pill.GetComponent<Image>(),
                title = title_, tag = pill.GetComponentInChildren<TextMeshProUGUI>(),
                sub = sub_, chevron = chev };
            // Every card starts idle. The caller picks the active tab afterwards with SetTabOn.
            SetTabOn(card, false);
            return card;
        }

        /// <summary>
        /// Switches one tab card between active and idle colours. The glow is only enabled while
        /// the card is active.
        /// </summary>
        private static void SetTabOn(TabCard c, bool on)
        {
            // Without a background there is nothing to show. Every other part is checked on its
            // own, so a card with missing parts still updates what it has.
            if (c == null || !c.bg) return;
            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke) c.stroke.color = on ? CAccent : CRim;
            if (c.glow) c.glow.enabled = on;
            if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag) c.tag.color = on ? CAccent : CMuted;
            // The idle tag background, white at 6% alpha, matches the colour MakeTabCard gives
            // SmallTag.
            if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1f, 1f, 1f, 0.06f);
            if (c.title) c.title.color = on ? Color.white : CInk;
        }

        /// <summary>
        /// Builds a rounded chip around one bold label and returns the chip's rect. Callers fetch
        /// the Image and the text from it.
        /// </summary>
        private RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            // Tag = small rounded chip with a single bold label.
            var go = UiRect("Tag", parent);
            var fresh = _fresh;
            var fill = Get<Image>(go.gameObject);
            if (fresh)
            {
                // raycastTarget is off so the chip never takes taps from the card it sits on.
                fill.sprite = Round; fill.type = Image.Type.Sliced; fill.pixelsPerUnitMultiplier = 32f / 10f;
                fill.color = bg;
                fill.raycastTarget = false;
                var lay = Get<HorizontalLayoutGroup>(go.gameObject);
                lay.childAlignment = TextAnchor.MiddleCenter;
                lay.padding = new RectOffset(9, 9, 2, 2);
                lay.childControlWidth = lay.childControlHeight = true;
                lay.childForceExpandWidth = lay.childForceExpandHeight = false;
                var le = Get<LayoutElement>(go.gameObject);
                le.flexibleWidth = 0;
                // The chip is 26 high: a 22-high label plus 2 of top and 2 of bottom padding.
                le.preferredHeight = le.minHeight = 26;
            }
            var label = Txt(go, text, 14, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (fresh)
            {
                label.textWrappingMode = TextWrappingModes.NoWrap;
                label.lineSpacing = 0f;
                var tl = Get<LayoutElement>(label.gameObject);
                tl.preferredHeight = tl.minHeight = 22;
            }
            return go;
        }

        /* --------------------- matching mode tiles -------------------- */

        private RectTransform ModeRow(Transform parent)
        {
            // Mode tiles share the row's width equally, and all tiles get the height of the
            // tallest one.
            var row = HBox(parent, 8, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                var lay = row.GetComponent<HorizontalLayoutGroup>();
                lay.childForceExpandWidth = true; lay.childForceExpandHeight = true;
            }
            return row;
        }

        /// <summary>
        /// Builds a selectable mode tile and returns it as a Pill with style 3. SetPillOn therefore
        /// gives it the tab-card colours.
        /// </summary>
        private Pill ModeCard(Transform parent, string text, int icon, UnityAction onClick)
        {
            // Mode card = dark rounded tile + thin rim + small source icon +
            // label. The button component belongs on the card, not the label.
            var go = UiRect("Mode Card", parent);
            var fresh = _fresh;
            var fill = Get<Image>(go.gameObject);
            if (fresh)
            {
                // 30/11.25 is about 2.67. The rim below uses 12, not 11.25.
                fill.sprite = Round; fill.type = Image.Type.Sliced; fill.pixelsPerUnitMultiplier = 30f / 11.25f;
                Flex(go.gameObject, 1f);
                var lay = Get<VerticalLayoutGroup>(go.gameObject);
                lay.padding = new RectOffset(8, 8, 12, 12);
                lay.spacing = 6;
                lay.childAlignment = TextAnchor.MiddleCenter;
                lay.childControlWidth = lay.childControlHeight = true;
                lay.childForceExpandWidth = true; lay.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            var stroke = StrokeChild(go, CRim, 12f);
            // A negative icon index leaves the tile with only its label.
            if (icon >= 0)
            {
                var iconGo = UiRect("Icon", go);
                var fresh2 = _fresh;
                var iconImg = Get<Image>(iconGo.gameObject);
                if (fresh2)
                {
                    var le = Get<LayoutElement>(iconGo.gameObject);
                    le.preferredHeight = le.minHeight = 34;
                    // preserveAspect keeps the icon undistorted inside its fixed height of 34.
                    iconImg.sprite = IconSprite(icon); iconImg.preserveAspect = true;
                    iconImg.raycastTarget = false;
                }
            }
            var label = Txt(go, text, 17, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            var btn = Get<Button>(go.gameObject);
            if (fresh)
            {
                btn.targetGraphic = fill;
                var bc = btn.colors;
                bc.highlightedColor = new Color(1.1f, 1.1f, 1.15f);
                bc.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                bc.colorMultiplier = 1.3f; bc.fadeDuration = 0.15f;
                btn.colors = bc;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Clearing first keeps exactly one onClick registered when the tile is reused.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(go.gameObject);
            var pill = new Pill { button = btn, fill = fill, stroke = stroke, label = label,
                                  group = Get<CanvasGroup>(go.gameObject), style = 3 };
            // Tiles start unselected.
            SetPillOn(pill, false);
            return pill;
        }

        /* -------------------- pill primitives ------------------------- */

        private Pill MakePill(Transform parent, string text, int style, UnityAction onClick, float size)
        {
            // Builds a rounded text button. Style 0 sizes its corners from the font size, and any
            // other style uses a fixed 10.
            var go = UiRect("Button", parent);
            var fresh = _fresh;
            var fill = Get<Image>(go.gameObject);
            // For style 0 at size 18: (18 × 1.25 + 18) × 0.5 = 20.25, giving a multiplier of 32 /
            // 20.25 ≈ 1.58. Any other style gets half = 10 and a multiplier of 3.2.
            var half = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (fresh)
            {
                fill.sprite = Round; fill.type = Image.Type.Sliced; fill.pixelsPerUnitMultiplier = 32f / half;
                // Only style 1 gets the Depth call.
                if (style == 1) Depth(fill, 2);
            }
            // The rim uses the same half value as the fill's multiplier, so both shapes are built
            // from one corner figure.
            var stroke = StrokeChild(go, CLine, half);
            if (fresh)
            {
                var lay = Get<HorizontalLayoutGroup>(go.gameObject);
                lay.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                lay.childAlignment = TextAnchor.MiddleCenter;
                lay.childControlWidth = lay.childControlHeight = true;
                lay.childForceExpandWidth = lay.childForceExpandHeight = false;
            }
            var label = Txt(go, text, size, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            if (fresh) label.textWrappingMode = TextWrappingModes.NoWrap;

            var btn = Get<Button>(go.gameObject);
            if (fresh)
            {
                btn.targetGraphic = fill;
                var bc = btn.colors;
                bc.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                bc.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                // A white disabled tint leaves the colour unchanged. SetPillDisabled shows the
                // disabled state through the CanvasGroup alpha instead.
                bc.disabledColor = Color.white;
                bc.fadeDuration = 0.08f;
                btn.colors = bc;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            btn.onClick.RemoveAllListeners();
            // A null onClick gives a button with no listener at all. Old listeners are still
            // cleared.
            if (onClick != null) btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(go.gameObject);
            var pill = new Pill { button = btn, fill = fill, stroke = stroke, label = label,
                                  group = Get<CanvasGroup>(go.gameObject), style = style };
            SetPillOn(pill, false);
            return pill;
        }

        /// <summary>
        /// Recolours a pill by its style: 0 and 1 each have their own palette, and every other
        /// style, including the mode tile's 3, falls to the default branch.
        /// </summary>
        private static void SetPillOn(Pill p, bool on)
        {
            // Only fill is checked. Stroke and label are used directly, since every builder here
            // sets them.
            if (p == null || !p.fill) return;
            switch (p.style)
            {
                case 0: // weight chip (page colours)
                    p.fill.color = on ? CAccent : CCard;
                    p.stroke.color = on ? CAccent : CLine;
                    p.label.color = on ? Color.white : CInk;
                    break;
                case 1: // discovery switch (lab colours)
                    p.fill.color = on ? CAccent : CPanelCard;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CStageInk;
                    break;
                default: // route pill and mode card (tab-card colours)
                    p.fill.color = on ? CardActive : CardIdle;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CInk;
                    break;
            }
        }

        /// <summary>
        /// The text goes through P before display, the same as the other texts set in this file.
        /// </summary>
        private static void SetPillText(Pill p, string text)
        {
            if (p == null || !p.label) return;
            p.label.text = P(text);
        }

        /// <summary>
        /// Turns off interaction and fades the whole pill to 40% alpha through its CanvasGroup.
        /// </summary>
        private static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button) return;
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.4f : 1f;
        }

        /// <summary>The single global pause/resume button.</summary>
        private void Pause(Transform parent)
        {
            // Each call adds another entry to _pauseBtns, so every pause button on screen follows
            // the shared _paused flag.
            var go = UiRect("Pause Button", parent);
            var fresh = _fresh;
            var fill = Get<Image>(go.gameObject);
            if (fresh)
            {
                fill.sprite = Round; fill.type = Image.Type.Sliced; fill.pixelsPerUnitMultiplier = 30f / 11.25f;
                fill.color = CPause;
                var lay = Get<HorizontalLayoutGroup>(go.gameObject);
                lay.padding = new RectOffset(14, 14, 11, 11);
                lay.spacing = 10;
                lay.childAlignment = TextAnchor.MiddleCenter;
                lay.childControlWidth = lay.childControlHeight = true;
                lay.childForceExpandWidth = lay.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            StrokeChild(go, CRim, 12f);

            // The icon gets no sprite here. It gets one when UpdatePauseUI runs.
            var iconGo = UiRect("Icon", go);
            var fresh2 = _fresh;
            var icon = Get<Image>(iconGo.gameObject);
            if (fresh2)
            {
                var le = Get<LayoutElement>(iconGo.gameObject);
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 20;
                icon.preserveAspect = true;
                icon.raycastTarget = false;
            }

            var label = Txt(go, "থামান", 19, CInk, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (_fresh) label.textWrappingMode = TextWrappingModes.NoWrap;

            var btn = Get<Button>(go.gameObject);
            if (fresh)
            {
                btn.targetGraphic = fill;
                var bc = btn.colors;
                bc.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                bc.colorMultiplier = 1.3f; bc.fadeDuration = 0.12f;
                btn.colors = bc;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Only TogglePause is removed before being added again. This keeps a single
            // registration on a reused button and leaves any other listeners in place.
            btn.onClick.RemoveListener(TogglePause);
            btn.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(go.gameObject);
            _pauseBtns.Add(new PauseButton { icon = icon, label = label });
        }

        /// <summary>
        /// Flips the shared pause flag and refreshes every registered pause button.
        /// </summary>
        private void TogglePause()
        {
            _paused = !_paused;
            UpdatePauseUI();
        }

        private void UpdatePauseUI()
        {
            // PersistSprite is given a key and a painter for each icon. The same two sprites are
            // then assigned to every button in the loop.
            var pauseIcon = PersistSprite("sprite_icon_pause", () =>
                Ch3.Radioactive.RadioactiveIcons.Paint(10, Color.white, 96), 0f);
            var playIcon = PersistSprite("sprite_icon_play", () =>
                Ch3.Radioactive.RadioactiveIcons.Paint(11, Color.white, 96), 0f);
            // A button whose icon or label is missing is skipped part by part, not dropped.
            foreach (var b in _pauseBtns)
            {
                if (b.icon) b.icon.sprite = _paused ? playIcon : pauseIcon;
                if (b.label) b.label.text = P(_paused ? "চালান" : "থামান");
            }
        }

        /* ------------------------- switch row ------------------------- */

        private SwitchRow Switch(Transform parent, string text, UnityAction onClick)
        {
            // Switch = grouped row (question + state word + iOS-style track) + tap.
            var go = UiRect("Switch Row", parent);
            // Builds a row with a question label, a state word and a track with a knob. The whole
            // row is one button, and its onClick is rewired on every call.
            var fresh = _fresh;
            var fill = Get<Image>(go.gameObject);
            if (fresh)
            {
                fill.sprite = Round; fill.type = Image.Type.Sliced; fill.pixelsPerUnitMultiplier = 30f / 11.25f;
                fill.color = CPanelCard;
                var lay = Get<HorizontalLayoutGroup>(go.gameObject);
                lay.padding = new RectOffset(14, 12, 10, 10);
                lay.spacing = 10;
                lay.childAlignment = TextAnchor.MiddleLeft;
                lay.childControlWidth = lay.childControlHeight = true;
                lay.childForceExpandWidth = lay.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            StrokeChild(go, CRim, 12f);

            var label = Txt(go, text, 18, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(label.gameObject, 1f);
            // The state word starts in the off wording, and SetSwitch sets it again below.
            var state = Txt(go, "বন্ধ", 15, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) state.textWrappingMode = TextWrappingModes.NoWrap;

            // The track is fixed at 46 × 26. The knob's positions in SetSwitch depend on these
            // sizes.
            var trackGo = UiRect("Track", go);
            var fresh2 = _fresh;
            var track = Get<Image>(trackGo.gameObject);
            if (fresh2)
            {
                var le = Get<LayoutElement>(trackGo.gameObject);
                le.preferredWidth = le.minWidth = 46;
                le.preferredHeight = le.minHeight = 26;
                track.sprite = Round; track.type = Image.Type.Sliced; track.pixelsPerUnitMultiplier = 32f / 13f;
                track.raycastTarget = false;
            }
            var knobGo = UiRect("Knob", trackGo);
            var fresh3 = _fresh;
            var knob = Get<Image>(knobGo.gameObject);
            if (fresh3)
            {
                // Anchored at the track's left edge and vertical middle, so anchoredPosition.x is
                // measured from the track's left side.
                knobGo.anchorMin = knobGo.anchorMax = new Vector2(0f, 0.5f);
                knobGo.pivot = new Vector2(0.5f, 0.5f);
                knobGo.sizeDelta = new Vector2(20, 20);
                knob.sprite = Round; knob.color = Color.white; knob.raycastTarget = false;
            }

            var btn = Get<Button>(go.gameObject);
            if (fresh)
            {
                btn.targetGraphic = fill;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Clearing first keeps one onClick when the row is reused.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(onClick);
            var row = new SwitchRow { track = track, knob = knobGo, state = state };
            // Rows start off, so track, knob and state word all match before the caller sets the
            // real value.
            SetSwitch(row, false);
            return row;
        }

        /// <summary>
        /// Moves the knob and recolours the track and state word. The state word is optional, so
        /// the method returns early when it is missing.
        /// </summary>
        private static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || !s.track) return;
            s.track.color = on ? Hex("2fbf71") : Hex("3a3f55");
            // With a 20-wide knob, x = 13 spans 3 to 23 and x = 33 spans 23 to 43. Both leave a 3
            // margin inside the 46-wide track, and the 26 height leaves 3 above and below.
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            if (!s.state) return;
            s.state.text = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71") : CMuted;
        }

        /// <summary>
        /// Builds a dot, a label and a right-aligned value in one row, and returns the value text
        /// so the caller can update it later.
        /// </summary>
        private TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            var row = HBox(parent, 8, TextAnchor.MiddleLeft, "Info Row");

            var dotGo = UiRect("Dot", row);
            var fresh = _fresh;
            var dotImg = Get<Image>(dotGo.gameObject);
            if (fresh)
            {
                var le = Get<LayoutElement>(dotGo.gameObject);
                // A fully transparent dot colour gives the dot zero size, so it takes no visible
                // room. The row's spacing of 8 still applies.
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = dot.a > 0f ? 12f : 0f;
                dotImg.sprite = Round; dotImg.color = dot; dotImg.raycastTarget = false;
            }

            var l = Txt(row, label, 18, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            // The label takes the spare width, which pushes the value to the right edge.
            if (_fresh) Flex(l.gameObject, 1f);
            var v = Txt(row, value, 18, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) v.textWrappingMode = TextWrappingModes.NoWrap;
            // No handle is kept for the dot or label. Only the value text is meant to change after
            // creation.
            return v;
        }
    }
}
