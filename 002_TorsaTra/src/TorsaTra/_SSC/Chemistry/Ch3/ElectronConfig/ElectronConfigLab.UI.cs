/*
 * Builds and restyles the lab's UI widgets: pill buttons, pause buttons, switch rows, info rows
 * and headers, numbered point cards, example cards, text labels, flow containers and outline
 * strokes. Each builder gets a child through UiRect, reads `_fresh` right away, and applies its
 * one-time styling only when that flag is set. Listeners, component lookups and handle objects are
 * set up on every call, whether the object is fresh or not. Small handle objects (Pill, SwitchRow,
 * PauseButton) keep references to the parts, so the static setters can later recolor or relabel a
 * widget without searching the hierarchy. Pause buttons share the `_paused` flag through the
 * `_pauseBtns` list.
 */
using System;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElectronConfig
{
    /// <summary>
    /// Builds the Electron Configuration lab widgets: Bangla text, colored cards
    /// and compact switch rows.
    /// </summary>
    public partial class ElectronConfigLab
    {
        /// <summary>
        /// Creates or reuses a "Button" child and returns a Pill handle holding its button, fill,
        /// stroke, label, CanvasGroup and style. Style 0 is the rounded text pill, style 1 is the
        /// panel variant with extra depth, and any other value uses the card colors in SetPillOn.
        /// </summary>
        Pill MakePill(Transform parent, string text, int style, UnityAction onClick, float size)
        {
            var rt = UiRect("Button", parent, true);
            // The flag is copied into a local right after UiRect, because the StrokeChild and Txt
            // calls below run their own UiRect and read `_fresh` again. Later checks in this
            // method must still refer to the button object.
            bool fresh = _fresh;
            var fill = Get<Image>(rt.gameObject);
            // Style 0 scales the corner radius with font size. For size 18 it is (22.5 + 18) * 0.5
            // = 20.25, so the fill multiplier becomes 32 / 20.25 ≈ 1.58. The other styles use a
            // fixed radius of 10, which gives 3.2.
            float radius = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / radius;
                if (style == 1) Depth(fill, 2);
            }
            // The stroke gets the same radius as the fill, so their sliced corners line up.
            var stroke = StrokeChild(rt, CLine, radius);
            if (fresh)
            {
                var hl = Get<HorizontalLayoutGroup>(rt.gameObject);
                hl.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                hl.childAlignment = TextAnchor.MiddleCenter;
                // The layout group sizes the label from its preferred size, and the padding then
                // sets the pill's outer size.
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }
            var label = Txt(rt, text, size, CInk, FontStyles.Bold,
                TextAlignmentOptions.Center, "Text");
            // With no wrapping, the label stays on one line and the pill widens to fit it.
            if (fresh) label.textWrappingMode = TextWrappingModes.NoWrap;
            var button = Get<Button>(rt.gameObject);
            if (fresh)
            {
                // The fill is the target graphic, so the highlight, pressed and disabled tints are
                // applied to it and not to the label. The disabled tint is white, which leaves
                // dimming to the CanvasGroup alpha set in SetPillDisabled.
                button.targetGraphic = fill;
                var cb = button.colors;
                cb.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                cb.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                cb.disabledColor = Color.white;
                cb.fadeDuration = 0.08f;
                button.colors = cb;
                // Navigation is turned off so keyboard or gamepad focus never lands on the pill.
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // A null callback is allowed. The button is still created and can be wired up later.
            if (onClick != null) button.onClick.AddListener(onClick);
            Get<AtomicCardFX>(rt.gameObject);

            var pill = new Pill { button = button, fill = fill, stroke = stroke, label = label,
                group = Get<CanvasGroup>(rt.gameObject), style = style };
            // Applies the idle colors now, since the fresh branch never sets the fill, stroke or
            // label colors itself.
            SetPillOn(pill, false);
            return pill;
        }

        /// <summary>
        /// Sets fill, stroke and label colors for the on or off state, using a different palette
        /// for each style. The check on the fill covers both a null handle and a destroyed fill
        /// image. The stroke and label are used without their own checks.
        /// </summary>
        static void SetPillOn(Pill p, bool on)
        {
            if (p == null || !p.fill) return;
            switch (p.style)
            {
                // Style 0 uses the accent color for both fill and stroke when on, so a selected
                // pill shows one solid color.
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
                // This branch covers every style other than 0 and 1.
                default:
                    p.fill.color = on ? CardActive : CardIdle;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CInk;
                    break;
            }
        }

        /// <summary>
        /// Changes only the label text. The current on/off colors stay as they are.
        /// </summary>
        static void SetPillText(Pill p, string text)
        {
            if (p == null || !p.label) return;
            p.label.text = P(text);
        }

        /// <summary>
        /// Turns off clicks and fades the whole pill through its CanvasGroup, to 0.4 alpha when
        /// disabled and back to 1 when enabled.
        /// </summary>
        static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button) return;
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.4f : 1f;
        }

        /// <summary>
        /// Adds a pause/play button and registers it in `_pauseBtns`, so every pause button on
        /// screen stays in step with the shared `_paused` flag. The icon sprite is never set here;
        /// it appears only once UpdatePauseUI runs.
        /// </summary>
        void Pause(Transform parent)
        {
            var rt = UiRect("Pause Button", parent, true);
            bool fresh = _fresh;
            var fill = Get<Image>(rt.gameObject);
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                // A fixed 12-unit corner radius gives a multiplier of 32 / 12 ≈ 2.67, the same
                // value the stroke child below gets from StrokeChild.
                fill.pixelsPerUnitMultiplier = 32f / 12f;
                fill.color = CPause;
                var hl = Get<HorizontalLayoutGroup>(rt.gameObject);
                hl.padding = new RectOffset(14, 14, 11, 11);
                hl.spacing = 10f;
                hl.childAlignment = TextAnchor.MiddleCenter;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            StrokeChild(rt, CRim, 12f);

            var icRt = UiRect("Icon", rt, true);
            // Kept apart from `fresh` because the icon is a separate child whose UiRect call
            // updates `_fresh` again.
            bool icFresh = _fresh;
            var icon = Get<Image>(icRt.gameObject);
            if (icFresh)
            {
                var le = Get<LayoutElement>(icRt.gameObject);
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 20f;
                icon.preserveAspect = true;
                // The icon does not catch raycasts, so clicks on it reach the parent button.
                icon.raycastTarget = false;
            }

            var label = Txt(rt, "থামান", 19f, CInk, FontStyles.Bold,
                TextAlignmentOptions.Midline, "Text");
            // Here `_fresh` refers to the label that Txt just created, not to the button.
            if (_fresh) label.textWrappingMode = TextWrappingModes.NoWrap;

            var button = Get<Button>(rt.gameObject);
            if (fresh)
            {
                button.targetGraphic = fill;
                var cb = button.colors;
                // The highlight tint goes above 1 and the multiplier is 1.3, so hovering brightens
                // the pause color instead of darkening it. Unity multiplies the tint by
                // colorMultiplier, here about 1.46 per channel.
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cb.colorMultiplier = 1.3f;
                cb.fadeDuration = 0.12f;
                button.colors = cb;
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener is added on every call, not only when the button is fresh.
            button.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(rt.gameObject);

            _pauseBtns.Add(new PauseButton { icon = icon, label = label });
        }

        /// <summary>
        /// Flips the shared pause state, then refreshes every registered pause button at once.
        /// </summary>
        void TogglePause()
        {
            _paused = !_paused;
            UpdatePauseUI();
        }

        /// <summary>
        /// Fetches both sprites by key on each call, building them with ElectronConfigIcons.Paint
        /// through the factory lambdas. It then shows the play icon and the "চালান" label while
        /// paused, and the pause icon and "থামান" otherwise.
        /// </summary>
        void UpdatePauseUI()
        {
            var pauseIc = PersistSprite("sprite_icon_pause", () => ElectronConfigIcons.Paint(10, Color.white, 96), 0f);
            var playIc = PersistSprite("sprite_icon_play", () => ElectronConfigIcons.Paint(11, Color.white, 96), 0f);
            foreach (var b in _pauseBtns)
            {
                // Entries whose icon or label has been destroyed are skipped one by one, so a
                // stale entry in the list does no harm.
                if (b.icon) b.icon.sprite = _paused ? playIc : pauseIc;
                if (b.label) b.label.text = P(_paused ? "চালান" : "থামান");
            }
        }

        /// <summary>
        /// Builds a clickable row with a flexible label, a state word and a track with a sliding
        /// knob, then returns a SwitchRow handle. The caller's onClick decides the new state and
        /// calls SetSwitch; the row does not toggle itself.
        /// </summary>
        SwitchRow Switch(Transform parent, string text, UnityAction onClick)
        {
            var rt = UiRect("Switch Row", parent, true);
            bool fresh = _fresh;
            var fill = Get<Image>(rt.gameObject);
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / 12f;
                fill.color = CPanelCard;
                var hl = Get<HorizontalLayoutGroup>(rt.gameObject);
                hl.padding = new RectOffset(14, 12, 10, 10);
                hl.spacing = 10f;
                hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            StrokeChild(rt, CRim, 12f);

            var label = Txt(rt, text, 18f, CInk, FontStyles.Normal,
                TextAlignmentOptions.MidlineLeft, "Label");
            // Flexible width lets the label take the spare space, which pushes the state text and
            // track to the right edge.
            if (_fresh) Flex(label.gameObject, 1f);
            var state = Txt(rt, "বন্ধ", 15f, CMuted, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, "State");
            // The state text starts as "বন্ধ" here, and SetSwitch overwrites it right away.
            if (_fresh) state.textWrappingMode = TextWrappingModes.NoWrap;

            var trackRt = UiRect("Track", rt, true);
            bool tkFresh = _fresh;
            var track = Get<Image>(trackRt.gameObject);
            if (tkFresh)
            {
                var le = Get<LayoutElement>(trackRt.gameObject);
                le.preferredWidth = le.minWidth = 46f;
                le.preferredHeight = le.minHeight = 26f;
                track.sprite = Round;
                track.type = Image.Type.Sliced;
                // Radius 13 is half of the 26-unit track height, so the track ends come out fully
                // round.
                track.pixelsPerUnitMultiplier = 32f / 13f;
                track.raycastTarget = false;
            }

            var knobRt = UiRect("Knob", trackRt, true);
            bool koFresh = _fresh;
            var knob = Get<Image>(knobRt.gameObject);
            if (koFresh)
            {
                // The knob is anchored to the track's left-edge middle, so its x position is
                // measured from the left edge of the track.
                knobRt.anchorMin = knobRt.anchorMax = new Vector2(0f, 0.5f);
                knobRt.pivot = new Vector2(0.5f, 0.5f);
                knobRt.sizeDelta = new Vector2(20f, 20f);
                knob.sprite = Round;
                knob.color = Color.white;
                knob.raycastTarget = false;
            }

            var button = Get<Button>(rt.gameObject);
            if (fresh)
            {
                button.targetGraphic = fill;
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Added on every call, like the other builders' listeners.
            button.onClick.AddListener(onClick);

            var sw = new SwitchRow { track = track, knob = knobRt, state = state };
            SetSwitch(sw, false);
            return sw;
        }

        /// <summary>
        /// Moves the knob and recolors the track and state text. Only the track is required; the
        /// knob and state are each skipped when missing.
        /// </summary>
        static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || !s.track) return;
            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f);
            // On a 46-wide track with a 20-wide knob, x = 13 leaves a 3-unit gap on the left (13 -
            // 10) and x = 33 leaves 3 on the right (46 - 43).
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            if (!s.state) return;
            s.state.text = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
        }

        /// <summary>
        /// Adds a row with an optional colored dot, a flexible label and a bold right-aligned
        /// value. It returns the value text so the caller can update it later, for example with
        /// SetText.
        /// </summary>
        TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");
            var ddRt = UiRect("Dot", row, true);
            bool fresh = _fresh;
            var dotImg = Get<Image>(ddRt.gameObject);
            if (fresh)
            {
                var le = Get<LayoutElement>(ddRt.gameObject);
                // A fully transparent dot color gives the dot zero size, which removes it from the
                // row without adding a separate flag.
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = dot.a > 0f ? 12f : 0f;
                dotImg.sprite = Round;
                dotImg.color = dot;
                dotImg.raycastTarget = false;
            }
            var lbl = Txt(row, label, 18f, CInk, FontStyles.Normal,
                TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(lbl.gameObject, 1f);
            var val = Txt(row, value, 18f, valueColor, FontStyles.Bold,
                TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) val.textWrappingMode = TextWrappingModes.NoWrap;
            return val;
        }

        /// <summary>
        /// Stacks a top row (an accent-colored eyebrow that fills the width, plus a small muted
        /// tag) above a large bold title.
        /// </summary>
        void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            var card = UiRect("Info Header", parent, true);
            // VLayout's result has its child alignment set only on a fresh card, so its settings
            // are not redone when the card is reused.
            if (_fresh) VLayout(card, 6f, new RectOffset(4, 4, 6, 2)).childAlignment = TextAnchor.UpperLeft;
            var top = HBox(card, 8f, TextAnchor.MiddleLeft, "Top");
            var eye = Txt(top, eyebrow, 16f, CAccent, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Eyebrow");
            if (_fresh) Flex(eye.gameObject, 1f);
            SmallTag(top, tag, CMuted, new Color(1, 1, 1, 0.07f));
            var head = Txt(card, title, 27f, CInk, FontStyles.Bold,
                TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) head.lineSpacing = 18f;
        }

        /// <summary>
        /// Adds one card per string in order, each with a round teal badge numbered from 1 and
        /// flexible, wrapping text. An empty array adds nothing, and a null array throws at
        /// items.Length.
        /// </summary>
        void PointCards(Transform parent, string[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                var card = UiRect("Point Card", parent, true);
                bool fresh = _fresh;
                var fill = Get<Image>(card.gameObject);
                if (fresh)
                {
                    fill.sprite = Round;
                    fill.type = Image.Type.Sliced;
                    fill.pixelsPerUnitMultiplier = 32f / 12f;
                    fill.color = CInfoCard;
                    var hl = Get<HorizontalLayoutGroup>(card.gameObject);
                    hl.padding = new RectOffset(12, 14, 12, 12);
                    hl.spacing = 12f;
                    hl.childAlignment = TextAnchor.UpperLeft;
                    hl.childControlWidth = hl.childControlHeight = true;
                    hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                    Depth(fill, 1);
                }
                StrokeChild(card, CRim, 12f);

                var bdRt = UiRect("Number", card, true);
                bool bdFresh = _fresh;
                var badge = Get<Image>(bdRt.gameObject);
                if (bdFresh)
                {
                    var le = Get<LayoutElement>(bdRt.gameObject);
                    le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 30f;
                    badge.sprite = Round;
                    badge.color = CTeal;
                    badge.raycastTarget = false;
                    Depth(badge, 2);
                }
                // The badge text is built from i + 1, so the first card shows 1, not 0.
                var bt = Txt(bdRt, ElectronConfigContent.Bn(i + 1), 17f, Hex("08201a", 1f), FontStyles.Bold,
                    TextAlignmentOptions.Center, "Text");
                if (bdFresh)
                {
                    // The number is stretched to fill the badge and kept from wrapping, so it
                    // stays centered in the 30-unit circle.
                    Stretch(bt.rectTransform, 0, 0, 0, 0);
                    bt.textWrappingMode = TextWrappingModes.NoWrap;
                }
                var txt = Txt(card, items[i], 19f, CInk, FontStyles.Normal,
                    TextAlignmentOptions.TopLeft, "Text");
                if (_fresh)
                {
                    Flex(txt.gameObject, 1f);
                    txt.lineSpacing = 18f;
                }
            }
        }

        /// <summary>
        /// Adds a header row (bulb icon, title and a count of the examples), then one card per
        /// example with an icon, a title row with a teal tag, and body text. For an empty array,
        /// the header still shows a count of zero and no cards follow.
        /// </summary>
        void ExampleCards(Transform parent, ElectronConfigContent.Example[] list)
        {
            // Bulb icon + heading row.
            var head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Examples Header");
            // This only runs for a fresh header, so the header's padding is set once.
            if (_fresh) head.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(4, 4, 8, 0);
            var bulbRt = UiRect("Bulb", head, true);
            bool hdFresh = _fresh;
            var bulb = Get<Image>(bulbRt.gameObject);
            if (hdFresh)
            {
                var le = Get<LayoutElement>(bulbRt.gameObject);
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 26f;
                // The icon sprite and the example's icon index below are set only when fresh, so a
                // reused card keeps whatever icon it had before.
                bulb.sprite = IconSprite(9);
                bulb.preserveAspect = true;
                bulb.raycastTarget = false;
            }
            var ex = Txt(head, "বাস্তব জীবনে মিলিয়ে দেখুন", 19f, CInk, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(ex.gameObject, 1f);
            Txt(head, ElectronConfigContent.Bn(list.Length) + "টি উদাহরণ", 14f, CMuted, FontStyles.Normal,
                TextAlignmentOptions.MidlineRight, "Count");

            foreach (var e in list)
            {
                var card = UiRect("Example Card", parent, true);
                bool fresh = _fresh;
                var fill = Get<Image>(card.gameObject);
                if (fresh)
                {
                    fill.sprite = Round;
                    fill.type = Image.Type.Sliced;
                    fill.pixelsPerUnitMultiplier = 32f / 14f;
                    fill.color = CInfoCard;
                    var hl = Get<HorizontalLayoutGroup>(card.gameObject);
                    hl.padding = new RectOffset(14, 14, 14, 14);
                    hl.spacing = 12f;
                    hl.childAlignment = TextAnchor.UpperLeft;
                    hl.childControlWidth = hl.childControlHeight = true;
                    hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                    Depth(fill, 1);
                }
                StrokeChild(card, CRim, 14f);

                var icRt = UiRect("Icon", card, true);
                bool icFresh = _fresh;
                var icon = Get<Image>(icRt.gameObject);
                if (icFresh)
                {
                    var le = Get<LayoutElement>(icRt.gameObject);
                    le.minHeight = le.preferredHeight = le.preferredWidth = le.minWidth = 48f;
                    // A zero flexible width keeps the icon at a fixed 48 units, so all of the
                    // spare width goes to the text column.
                    le.flexibleWidth = 0f;
                    icon.sprite = IconSprite(e.icon);
                    icon.preserveAspect = true;
                    icon.raycastTarget = false;
                }

                var colRt = VBox(card, 6f, "Text Column");
                if (_fresh) Flex(colRt.gameObject, 1f);
                var row = HBox(colRt, 8f, TextAnchor.MiddleLeft, "Title Row");
                var title = Txt(row, e.title, 20f, CInk, FontStyles.Bold,
                    TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh)
                {
                    Flex(title.gameObject, 1f);
                    title.lineSpacing = 14f;
                }
                // The tag background is the same teal faded to 0.14, so the tag reads as a tinted
                // chip behind teal text.
                SmallTag(row, e.tag, CTeal, Fade(CTeal, 0.14f));
                var bodyTxt = Txt(colRt, e.body, 17f, CMuted, FontStyles.Normal,
                    TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) bodyTxt.lineSpacing = 16f;
            }
        }

        /// <summary>
        /// A thin wrapper around Txt for body text: it uses normal weight and top-left alignment,
        /// and on a fresh object it sets line spacing to 16 instead of Txt's default of 8.
        /// </summary>
        TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c, string objName = "Text")
        {
            var t = Txt(parent, text, size, c, FontStyles.Normal,
                TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 16f;
            return t;
        }

        /// <summary>
        /// The right-hand text is added only when it is not null or empty, so the title then has
        /// the whole row.
        /// </summary>
        void SectionHeader(Transform parent, string title, string right)
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Section Header");
            var t = Txt(row, title, 16f, CAccent, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(t.gameObject, 1f);
            if (!string.IsNullOrEmpty(right))
                Txt(row, right, 14f, CMuted, FontStyles.Normal,
                    TextAlignmentOptions.MidlineRight, "Right");
        }

        /// <summary>
        /// Creates a container that uses AtomicFlowLayout with the given horizontal and vertical
        /// spacing and no padding. Callers then add buttons or chips to it.
        /// </summary>
        RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            var rt = UiRect(objName, parent, true);
            bool fresh = _fresh;
            var flow = Get<AtomicFlowLayout>(rt.gameObject);
            if (fresh)
            {
                flow.spacingX = sx;
                flow.spacingY = sy;
                flow.padding = new RectOffset(0, 0, 0, 0);
            }
            return rt;
        }

        /// <summary>
        /// Skips a null or destroyed target. Use this to change text later, because Txt leaves the
        /// text of an existing object unchanged.
        /// </summary>
        static void SetText(TMP_Text t, string s) { if (t) t.text = P(s); }

        /// <summary>
        /// Creates or reuses a TextMeshPro child. A reused object is returned as is, so its font,
        /// size, color and text are not reset from these arguments.
        /// </summary>
        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
            FontStyles style = FontStyles.Normal,
            TextAlignmentOptions align = TextAlignmentOptions.TopLeft,
            string objName = "Text")
        {
            var rt = UiRect(objName, parent, true);
            bool fresh = _fresh;
            var t = Get<TextMeshProUGUI>(rt.gameObject);
            if (!fresh) return t;

            // The Bangla font is assigned only when one is set. Otherwise the component's current
            // font is kept.
            if (banglaFont) t.font = banglaFont;
            // The size given is passed through Ch3Layout.TextSize together with the parent, not
            // used directly.
            t.fontSize = Ch3Layout.TextSize(size, parent);
            t.color = c;
            t.fontStyle = style;
            t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;
            t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true;
            // Text does not catch raycasts, so labels inside buttons and switch rows never block
            // the clicks meant for them.
            t.raycastTarget = false;
            t.lineSpacing = 8f;
            t.text = P(s);
            return t;
        }

        /// <summary>
        /// Adds an outline overlay that covers the parent and returns it, so callers such as
        /// SetPillOn can recolor it later. Reused strokes are returned without being re-styled.
        /// </summary>
        Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            var rt = UiRect("Stroke", parent, true);
            bool fresh = _fresh;
            var img = Get<Image>(rt.gameObject);
            if (!fresh) return img;
            Stretch(rt, 0, 0, 0, 0);
            // Ignoring layout stops the parent's layout group from placing the stroke as a child,
            // so it stays stretched over the whole parent.
            Get<LayoutElement>(rt.gameObject).ignoreLayout = true;
            // The same 32 / radius formula as the fills, so a radius of 12 gives 2.67 for both the
            // fill and its stroke.
            float ppu = 32f / radius;
            img.sprite = StrokeSprite(ppu);
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = ppu;
            img.color = c;
            img.raycastTarget = false;
            return img;
        }
    }
}
