/*
 * Builds the acid-base lab's reusable UI widgets (tab cards, small tags, mode cards, pill buttons,
 * the pause button, switch rows and info rows) from UiRect nodes that carry Image, layout group,
 * TextMeshPro and Button components. Each builder returns a small reference object (TabCard, Pill,
 * SwitchRow, or the value text), and the static Set* helpers later restyle it. Each builder reads
 * _fresh straight after creating its root and applies sprites, colours, padding and button tints
 * only when it is set. Listeners and AtomicCardFX are attached on every call. Every builder ends
 * by calling its Set* helper with false, so each widget starts in the off style, and pause buttons
 * are gathered in _pauseBtns so that one toggle updates all of them.
 */
using System;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    /// <summary>
    /// UI building blocks of the acid-base lab: tab cards, mode cards, pills,
    /// the pause button, switches and info rows.
    /// </summary>
    public partial class AcidLab : MonoBehaviour
    {
        /// <summary>
        /// The root is a horizontal row holding a flexible text column (a title and tag head above
        /// a subtitle) and a fixed-width chevron, with a glow child and a stroke child added to the
        /// root as well.
        /// </summary>
        TabCard MakeTabCard(Transform parent, string title, string tag,
                                   string sub, UnityAction onClick)
        {
            var root = UiRect("Tab Card", parent, true);
            // _fresh is copied right after UiRect so later checks on the root's own setup keep the
            // value that belonged to the root, even after other helpers run; later bare checks of
            // _fresh instead read whatever the most recent helper left.
            bool fresh = _fresh;
            var bg = Get<Image>(root.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                // 2 / 0.875 gives a multiplier of about 2.29 for the sliced Round sprite's
                // corners.
                bg.pixelsPerUnitMultiplier = 2f / 0.875f;
                bg.color = CardIdle; // atom-dark, above the panel plane
                Depth(bg, 1);
            }

            // Glow ring, shown only while the card is active.
            var glowRect = UiRect("Glow", root, true);
            bool firstGlow = _fresh;
            var glow = Get<Image>(glowRect.gameObject);
            if (firstGlow)
            {
                Stretch(glowRect, 1, 1, 1, 1);
                // ignoreLayout keeps the glow out of the HorizontalLayoutGroup, so it overlays the
                // card instead of taking a slot beside the text.
                Get<LayoutElement>(glowRect.gameObject).ignoreLayout = true;
                glow.sprite = CardGlow;
                glow.type = Image.Type.Simple;
                glow.color = CAccent;
                glow.raycastTarget = false;
            }

            // Dark identity border - outside the landing glow.
            var stroke = StrokeChild(root, CRim, 14f);

            if (fresh)
            {
                var lay = Get<HorizontalLayoutGroup>(root.gameObject);
                lay.padding = new RectOffset(14, 12, 11, 12);
                lay.spacing = 10f;
                lay.childAlignment = TextAnchor.MiddleLeft;
                // Children are sized by the layout from their own preferred and flexible sizes,
                // and no child is stretched unless its LayoutElement asks for it.
                lay.childControlWidth = lay.childControlHeight = true;
                lay.childForceExpandWidth = lay.childForceExpandHeight = false;
            }

            var col = VBox(root, 5f, "Text Column");
            // A flexible weight of 1 lets the text column take all leftover width, which pushes
            // the chevron to the right edge.
            if (_fresh) Flex(col.gameObject, 1f);
            var head = HBox(col, 8f, TextAnchor.MiddleLeft, "Head");

            var titleText = Txt(head, title, 19f, CInk,
                FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) titleText.textWrappingMode = TextWrappingModes.NoWrap;
            var tagRect = SmallTag(head, tag, CMuted,
                new Color(1, 1, 1, 0.06f));
            var subText = Txt(col, sub, 16f, CMuted, FontStyles.Normal,
                TextAlignmentOptions.TopLeft, "Subtitle");

            var chevron = Txt(root, ">", 24f, CMuted, FontStyles.Bold,
                TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                chevron.textWrappingMode = TextWrappingModes.NoWrap;
                var cle = Get<LayoutElement>(chevron.gameObject);
                // Pinning the chevron at 16 px with no flexible width stops it from growing or
                // shrinking with the title length.
                cle.minWidth = cle.preferredWidth = 16f;
                cle.flexibleWidth = 0f;
            }

            var btn = Get<Button>(root.gameObject);
            if (fresh)
            {
                btn.targetGraphic = bg;
                var c = btn.colors;
                // Tint components above 1 brighten the card's colour when hovered, and
                // colorMultiplier 1.4 scales every state tint further.
                c.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                c.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                c.colorMultiplier = 1.4f;
                c.fadeDuration = 0.15f;
                btn.colors = c;
                // With navigation mode None, keyboard or gamepad focus never moves onto this
                // button.
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener is added on every call, not only when fresh, so each build wires the
            // caller's action.
            btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(root.gameObject);

            // The tag's background Image sits on tagRect itself, while its text is found among the
            // children that SmallTag created.
            var cardRefs = new TabCard
            {
                bg = bg, stroke = stroke, glow = glow, tagBg = tagRect.GetComponent<Image>(),
                title = titleText,
                tag = tagRect.GetComponentInChildren<TextMeshProUGUI>(),
                sub = subText, chevron = chevron,
            };
            // Forces the idle look, because the fresh setup above only set bg, and the stroke,
            // glow and text colours come from SetTabOn.
            SetTabOn(cardRefs, false);
            return cardRefs;
        }

        static void SetTabOn(TabCard c, bool on)
        {
            // bg is the only required reference; each of the other parts is checked separately, so
            // a card with missing pieces still updates what it has.
            if (c == null || !c.bg) return;
            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke) c.stroke.color = on ? CAccent : CRim;
            if (c.glow) c.glow.enabled = on;
            if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag) c.tag.color = on ? CAccent : CMuted;
            // When on, the tag chip uses the accent passed through Fade with 0.18f; when off, it
            // returns to the same translucent white SmallTag was given.
            if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1, 1, 1, 0.06f);
            if (c.title) c.title.color = on ? Color.white : CInk;
        }

        /// <summary>
        /// The tag's height is fixed: the 22 px label plus the 2 px top and bottom padding gives
        /// exactly the 26 px set on the root.
        /// </summary>
        RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            var root = UiRect("Tag", parent, true);
            bool fresh = _fresh;
            var img = Get<Image>(root.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // 2 / 0.625 = 3.2, a tighter corner scale than the tab card's background.
                img.pixelsPerUnitMultiplier = 2f / 0.625f;
                img.color = bg;
                // Raycasts are off so a tap on the tag reaches the card button underneath.
                img.raycastTarget = false;
                var lay = Get<HorizontalLayoutGroup>(root.gameObject);
                lay.childAlignment = TextAnchor.MiddleCenter;
                lay.padding = new RectOffset(9, 9, 2, 2);
                lay.childControlWidth = lay.childControlHeight = true;
                lay.childForceExpandWidth = lay.childForceExpandHeight = false;
                var le = Get<LayoutElement>(root.gameObject);
                le.flexibleWidth = 0f;
                le.preferredHeight = le.minHeight = 26f;
            }
            var label = Txt(root, text, 14f, fg, FontStyles.Bold,
                TextAlignmentOptions.Midline, "Text");
            if (fresh)
            {
                label.textWrappingMode = TextWrappingModes.NoWrap;
                // Remove stray TMP line padding so the centring is true.
                label.lineSpacing = 0f;
                var ple = Get<LayoutElement>(label.gameObject);
                ple.preferredHeight = ple.minHeight = 22f;
            }
            return root;
        }

        // ---------------------------------------------------------------
        // Mode row: equal-width mode cards side by side.
        // ---------------------------------------------------------------
        RectTransform ModeRow(Transform parent)
        {
            // Forcing width expansion on the row, together with Flex 1 on each ModeCard, makes
            // every mode card the same width.
            var row = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                var lay = row.GetComponent<HorizontalLayoutGroup>();
                lay.childForceExpandWidth = true;
                lay.childForceExpandHeight = true;
            }
            return row;
        }

        /// <summary>
        /// Builds a vertical card with an optional icon above a centred label and returns it as a
        /// Pill with style 3, which SetPillOn handles through its default branch (CardIdle and
        /// CardActive colours).
        /// </summary>
        Pill ModeCard(Transform parent, string text, int icon, UnityAction onClick)
        {
            var root = UiRect("Mode Card", parent, true);
            bool fresh = _fresh;
            var bg = Get<Image>(root.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 2f / 0.75f;
                Flex(root.gameObject, 1f);
                var vl = Get<VerticalLayoutGroup>(root.gameObject);
                vl.padding = new RectOffset(8, 8, 12, 12);
                vl.spacing = 6f;
                vl.childAlignment = TextAnchor.MiddleCenter;
                vl.childControlWidth = vl.childControlHeight = true;
                vl.childForceExpandWidth = true;
                vl.childForceExpandHeight = false;
                Depth(bg, 1);
            }
            // Identity border - outside the landing glow.
            var stroke = StrokeChild(root, CRim, 12f);

            // A negative icon index skips the icon, leaving only the label.
            if (icon >= 0)
            {
                var iconRect = UiRect("Icon", root, true);
                bool freshIcon = _fresh;
                var img = Get<Image>(iconRect.gameObject);
                if (freshIcon)
                {
                    var le = Get<LayoutElement>(iconRect.gameObject);
                    le.preferredHeight = le.minHeight = 34f;
                    // IconSprite is called only on fresh creation, so later builds keep the sprite
                    // already on the image.
                    img.sprite = IconSprite(icon);
                    img.preserveAspect = true;
                    img.raycastTarget = false;
                }
            }
            var label = Txt(root, text, 17f, CInk, FontStyles.Bold,
                TextAlignmentOptions.Center, "Text");

            var btn = Get<Button>(root.gameObject);
            if (fresh)
            {
                btn.targetGraphic = bg;
                var c = btn.colors;
                c.highlightedColor = new Color(1.1f, 1.1f, 1.15f);
                c.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                c.colorMultiplier = 1.3f;
                c.fadeDuration = 0.15f;
                btn.colors = c;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            btn.onClick.AddListener(onClick);
            // AtomicCardFX is ensured on the root on every call, as in the other card builders.
            Get<AtomicCardFX>(root.gameObject);

            var p = new Pill
            {
                button = btn, fill = bg, stroke = stroke, label = label,
                group = Get<CanvasGroup>(root.gameObject), style = 3,
            };
            SetPillOn(p, false);
            return p;
        }

        /// <summary>
        /// Pill button: sliced Round background with a Line stroke and the
        /// juicy press feel. style 0 = accent chip, 1 = panel card,
        /// anything else = plain card.
        /// </summary>
        Pill MakePill(Transform parent, string text, int style,
                                 UnityAction onClick, float size)
        {
            // style 0 scales its corner size with the font size and every other style uses a fixed
            // 10. For example, size 20 gives ppu = (20 × 1.25 + 18) × 0.5 = 21.5, so the
            // multiplier is 32 / 21.5 ≈ 1.49; with ppu 10 the multiplier is 3.2.
            var root = UiRect("Button", parent, true);
            bool fresh = _fresh;
            var bg = Get<Image>(root.gameObject);
            float ppu = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 32f / ppu;
                // Only the panel-card style (1) gets the Depth effect.
                if (style == 1) Depth(bg, 2);
            }
            // Identity border - outside the landing glow.
            var stroke = StrokeChild(root, CLine, ppu);
            if (fresh)
            {
                var lay = Get<HorizontalLayoutGroup>(root.gameObject);
                lay.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                lay.childAlignment = TextAnchor.MiddleCenter;
                lay.childControlWidth = lay.childControlHeight = true;
                lay.childForceExpandWidth = lay.childForceExpandHeight = false;
            }
            var label = Txt(root, text, size, CInk, FontStyles.Bold,
                TextAlignmentOptions.Center, "Text");
            if (fresh) label.textWrappingMode = TextWrappingModes.NoWrap;

            var btn = Get<Button>(root.gameObject);
            if (fresh)
            {
                btn.targetGraphic = bg;
                var c = btn.colors;
                c.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                c.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                // The disabled tint is white, so the button colour does not change when disabled;
                // SetPillDisabled dims the whole pill through the CanvasGroup instead.
                c.disabledColor = Color.white;
                c.fadeDuration = 0.08f;
                btn.colors = c;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Unlike the card builders, a null onClick is allowed here and simply adds no
            // listener.
            if (onClick != null) btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(root.gameObject); // juicy press feel

            var pill = new Pill
            {
                button = btn, fill = bg, stroke = stroke, label = label,
                group = Get<CanvasGroup>(root.gameObject), style = style,
            };
            // The starting colours for fill, stroke and label all come from SetPillOn, since the
            // fresh setup sets none of them.
            SetPillOn(pill, false);
            return pill;
        }

        static void SetPillOn(Pill p, bool on)
        {
            // Only fill is null-checked; stroke and label are then used directly.
            if (p == null || !p.fill) return;
            // style 0 is the accent chip (CCard when off), 1 the panel card (CPanelCard with
            // CStageInk text), and any other value, such as the 3 used by ModeCard, falls back to
            // the card colours.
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
            // The text is passed through P before it is assigned, as with the other runtime labels
            // here.
            p.label.text = P(text);
        }

        static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button) return;
            p.button.interactable = !disabled;
            // Dimming to 40% alpha is the only visible disabled cue, because the button's disabled
            // tint is white.
            p.group.alpha = disabled ? 0.4f : 1f;
        }

        // ---------------------------------------------------------------
        // Pause pill - toggles the paused state of the demo. Progress state
        // is kept, so resuming resumes.
        // ---------------------------------------------------------------
        void Pause(Transform parent)
        {
            // Builds a pause button whose icon gets no sprite and whose label gets only the
            // initial Bengali text; UpdatePauseUI later sets the sprite and text on every
            // registered pause button.
            var root = UiRect("Pause Button", parent, true);
            bool fresh = _fresh;
            var bg = Get<Image>(root.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 2f / 0.75f;
                bg.color = CPause;
                var lay = Get<HorizontalLayoutGroup>(root.gameObject);
                lay.padding = new RectOffset(14, 14, 11, 11);
                lay.spacing = 10f;
                lay.childAlignment = TextAnchor.MiddleCenter;
                lay.childControlWidth = lay.childControlHeight = true;
                lay.childForceExpandWidth = lay.childForceExpandHeight = false;
                Depth(bg, 1);
            }
            StrokeChild(root, CRim, 12f);

            var iconRect = UiRect("Icon", root, true);
            bool freshIcon = _fresh;
            var icon = Get<Image>(iconRect.gameObject);
            if (freshIcon)
            {
                var le = Get<LayoutElement>(iconRect.gameObject);
                // One assignment chain fixes the icon at 20 × 20 px, so the sprite swap never
                // changes the button's size.
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 20f;
                icon.preserveAspect = true;
                icon.raycastTarget = false;
            }
            var label = Txt(root, "থামান", 19f, CInk, FontStyles.Bold,
                TextAlignmentOptions.Midline, "Text");
            if (_fresh) label.textWrappingMode = TextWrappingModes.NoWrap;

            var btn = Get<Button>(root.gameObject);
            if (fresh)
            {
                btn.targetGraphic = bg;
                var c = btn.colors;
                c.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                c.colorMultiplier = 1.3f;
                c.fadeDuration = 0.12f;
                btn.colors = c;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Every pause button calls the same TogglePause, so any of them flips the shared
            // _paused flag.
            btn.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(root.gameObject);

            // Registering the icon and label lets UpdatePauseUI keep every pause button in step.
            _pauseBtns.Add(new PauseButton { icon = icon, label = label });
        }

        void TogglePause()
        {
            // Only the flag flips; the rest of the demo state is left alone.
            _paused = !_paused;
            UpdatePauseUI();
        }

        void UpdatePauseUI()
        {
            // PersistSprite is given a fixed key and a painter lambda for each sprite, the pause
            // icon with index 10 and the play icon with index 11.
            var pauseSprite = PersistSprite("sprite_icon_pause",
                () => RadioactiveIcons.Paint(10, Color.white, 96), 0f);
            var playSprite = PersistSprite("sprite_icon_play",
                () => RadioactiveIcons.Paint(11, Color.white, 96), 0f);
            foreach (var pb in _pauseBtns)
            {
                // While paused the button shows the play icon and the word চালান; while running it
                // shows the pause icon and থামান, each checked for null on its own.
                if (pb.icon) pb.icon.sprite = _paused ? playSprite : pauseSprite;
                if (pb.label) pb.label.text = P(_paused ? "চালান" : "থামান");
            }
        }

        // ---------------------------------------------------------------
        // Switch - a toggle row whose whole tile is the tap target.
        // ---------------------------------------------------------------
        SwitchRow Switch(Transform parent, string text, UnityAction onClick)
        {
            // Builds a row with a flexible label, a state word and a 46 × 26 track holding a 20 px
            // knob, where the whole tile is the button.
            var root = UiRect("Switch Row", parent, true);
            bool fresh = _fresh;
            var bg = Get<Image>(root.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 2f / 0.75f;
                bg.color = CPanelCard;
                var lay = Get<HorizontalLayoutGroup>(root.gameObject);
                lay.padding = new RectOffset(14, 12, 10, 10);
                lay.spacing = 10f;
                lay.childAlignment = TextAnchor.MiddleLeft;
                lay.childControlWidth = lay.childControlHeight = true;
                lay.childForceExpandWidth = lay.childForceExpandHeight = false;
                Depth(bg, 1);
            }
            StrokeChild(root, CRim, 12f);

            var label = Txt(root, text, 18f, CInk, FontStyles.Normal,
                TextAlignmentOptions.MidlineLeft, "Label");
            // The flexible label takes all spare width, so the state text and track sit together
            // on the right.
            if (_fresh) Flex(label.gameObject, 1f);

            // ON/OFF state text beside the track.
            var stateText = Txt(root, "বন্ধ", 15f, CMuted, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, "State");
            // NoWrap keeps the state word on one line when the text changes between its two
            // states.
            if (_fresh) stateText.textWrappingMode = TextWrappingModes.NoWrap;

            var trackRect = UiRect("Track", root, true);
            bool freshTrack = _fresh;
            var track = Get<Image>(trackRect.gameObject);
            if (freshTrack)
            {
                var tle = Get<LayoutElement>(trackRect.gameObject);
                tle.preferredWidth = tle.minWidth = 46f;
                tle.preferredHeight = tle.minHeight = 26f;
                track.sprite = Round;
                track.type = Image.Type.Sliced;
                track.pixelsPerUnitMultiplier = 2f / 0.8125f;
                // The track and knob ignore raycasts so taps on them reach the tile's button.
                track.raycastTarget = false;
            }
            var knobRect = UiRect("Knob", trackRect, true);
            bool freshKnob = _fresh;
            var knob = Get<Image>(knobRect.gameObject);
            if (freshKnob)
            {
                // The knob is anchored to the track's left middle with a centred pivot, so
                // anchoredPosition.x is its centre measured from the left edge.
                knobRect.anchorMin = knobRect.anchorMax = new Vector2(0f, 0.5f);
                knobRect.pivot = new Vector2(0.5f, 0.5f);
                knobRect.sizeDelta = new Vector2(20f, 20f);
                knob.sprite = Round;
                knob.color = Color.white;
                knob.raycastTarget = false;
            }

            // The whole tile toggles - a kid should not aim for a 46px knob.
            var btn = Get<Button>(root.gameObject);
            if (fresh)
            {
                btn.targetGraphic = bg;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The row never flips its own state; the caller's onClick must call SetSwitch with the
            // new value.
            btn.onClick.AddListener(onClick);

            var s = new SwitchRow { track = track, knob = knobRect, state = stateText };
            // Starts off: a grey track, the knob on the left and the off word.
            SetSwitch(s, false);
            return s;
        }

        static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || !s.track) return;
            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f);
            // With a 20 px knob in a 46 px track, x = 13 spans 3–23 (off, left) and x = 33 spans
            // 23–43 (on, right), leaving a 3 px inset at each end. That matches the vertical inset
            // of (26 − 20) / 2 = 3.
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            // Without a state label the function stops after moving the knob and recolouring the
            // track.
            if (!s.state) return;
            s.state.text = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
        }

        // ---------------------------------------------------------------
        // Info rows - dot + label on the left, a live value on the right.
        // ---------------------------------------------------------------
        TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            // Returns only the value text, which is the part callers update live; the dot and
            // label stay as built.
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");

            var dotRect = UiRect("Dot", row, true);
            bool freshDot = _fresh;
            var dotImg = Get<Image>(dotRect.gameObject);
            if (freshDot)
            {
                var le = Get<LayoutElement>(dotRect.gameObject);
                // A fully transparent dot colour collapses the dot to 0 × 0, so rows without a dot
                // start their label at the left.
                le.preferredWidth = le.minWidth = dot.a > 0f ? 12f : 0f;
                le.preferredHeight = le.minHeight = dot.a > 0f ? 12f : 0f;
                dotImg.sprite = Round;
                dotImg.color = dot;
                dotImg.raycastTarget = false;
            }

            var labelText = Txt(row, label, 18f, CInk, FontStyles.Normal,
                TextAlignmentOptions.MidlineLeft, "Label");
            // The flexible label pushes the value to the right edge, where its right alignment and
            // NoWrap keep it on one line.
            if (_fresh) Flex(labelText.gameObject, 1f);

            var valueText = Txt(row, value, 18f, valueColor, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) valueText.textWrappingMode = TextWrappingModes.NoWrap;
            return valueText;
        }
    }
}
