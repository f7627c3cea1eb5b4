/*
 * Builds the widgets of PowerLab's control panel and info panel, and recolours them when their
 * state changes. Each builder gets a rect from UiRect and applies layout and styling only when
 * _fresh is set. Click listeners are rebound on every call. Builders return small holders (a Pill,
 * a SwitchRow, a value text) that SetPillOn, SetPillDisabled, SetPillText and SetSwitch update
 * later. The pause controls share _paused and _pauseBtns: Pause registers each button, TogglePause
 * flips the flag, and UpdatePauseUI repaints every registered button.
 */
using System;
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    // *******************  P O W E R   L A B   *******************
    //
    // The control-panel widgets (mode cards, pills, switches, a stop/resume control) and the
    // info-panel widgets (a header with eyebrow, tag and title, value rows and numbered
    // talking points).

    public partial class PowerLab : MonoBehaviour
    {
        /// <summary>
        /// Switches a tab card between its active and idle looks. Each part is checked on its own,
        /// so a card that lacks a stroke, glow, chevron or tag still gets the rest. A card with no
        /// background is left untouched.
        /// </summary>
        private static void SetTabOn(TabCard c, bool on)
        {
            if (c == null || !c.bg)
            {
                return;
            }

            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke)
            {
                c.stroke.color = on ? CAccent : CRim;
            }

            if (c.glow)
            {
                c.glow.enabled = on;
            }

            if (c.chevron)
            {
                c.chevron.color = on ? CAccent : CMuted;
            }

            if (c.tag)
            {
                c.tag.color = on ? CAccent : CMuted;
            }

            if (c.tagBg)
            {
                // When idle, the tag background is a faint white wash at 6% alpha. When active, it
                // is the accent colour faded to 0.18 through Fade.
                c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1f, 1f, 1f, 0.06f);
            }

            if (c.title)
            {
                c.title.color = on ? Color.white : CInk;
            }
        }

        // A small category tag — a rounded chip with a short label.
        private RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            RectTransform root = UiRect("Tag", parent, true);
            // The root's freshness is copied right after UiRect. The Txt call further down makes a
            // child object, and the root's one-time styling must not depend on what _fresh holds
            // after that.
            bool fresh = _fresh;
            Image img = Get<Image>(root.gameObject);
            if (fresh)
            {
                // 3.2 is 32 divided by 10, the ratio MakePill uses for its non-zero styles, so
                // this chip's corners match those pills.
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 3.2f;
                img.color = bg; img.raycastTarget = false;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(root.gameObject);
                h.childAlignment = TextAnchor.MiddleCenter; h.padding = new RectOffset(9, 9, 2, 2);
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
                LayoutElement le = Get<LayoutElement>(root.gameObject);
                // flexibleWidth 0 keeps the chip at its content width inside a row. The 26 height
                // is the 22-high text plus 2 padding above and 2 below.
                le.flexibleWidth = 0f; le.preferredHeight = le.minHeight = 26f;
            }

            TextMeshProUGUI t = Txt(root, text, 14f, fg, FontStyles.Bold, TextAlignmentOptions.Capline, "Text");
            if (fresh)
            {
                t.textWrappingMode = TextWrappingModes.NoWrap; t.lineSpacing = 0f;
                LayoutElement tl = Get<LayoutElement>(t.gameObject);
                tl.preferredHeight = tl.minHeight = 22f;
            }

            return root;
        }

        // A row of evenly-spaced top-level mode cards.
        private RectTransform ModeRow(Transform parent)
        {
            RectTransform row = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            // Forcing expansion gives each card an equal share of the row's width and its full
            // height. This works together with the flexible width of 1 that ModeCard sets on each
            // card.
            if (_fresh)
            {
                HorizontalLayoutGroup h = row.GetComponent<HorizontalLayoutGroup>();
                h.childForceExpandWidth = true; h.childForceExpandHeight = true;
            }

            return row;
        }

        // One mode card: a rounded stroked tile with an optional icon and a caption, the whole
        // tile being the button.
        private Pill ModeCard(Transform parent, string text, int icon, UnityEngine.Events.UnityAction onClick)
        {
            RectTransform root = UiRect("Mode Card", parent, true);
            bool fresh = _fresh;
            Image fill = Get<Image>(root.gameObject);
            if (fresh)
            {
                // 2.6666667 is 32 divided by 12, the same 12 passed to StrokeChild below, so the
                // fill and outline corners line up.
                fill.sprite = Round; fill.type = Image.Type.Sliced; fill.pixelsPerUnitMultiplier = 2.6666667f;
                Flex(root.gameObject, 1f); // the cards share the row evenly
                VerticalLayoutGroup v = Get<VerticalLayoutGroup>(root.gameObject);
                v.padding = new RectOffset(8, 8, 12, 12); v.spacing = 6f; v.childAlignment = TextAnchor.MiddleCenter;
                v.childControlWidth = v.childControlHeight = true; v.childForceExpandWidth = true; v.childForceExpandHeight = false;
                Depth(fill, 1);
            }

            // StrokeChild runs on every build, not only fresh ones. Its image is kept in the Pill
            // so SetPillOn can recolour the outline.
            Image stroke = StrokeChild(root, CRim, 12f);

            // A negative icon index builds a card with only a caption.
            if (icon >= 0)
            {
                RectTransform iconRoot = UiRect("Icon", root, true);
                bool ifresh = _fresh;
                Image iconImg = Get<Image>(iconRoot.gameObject);
                if (ifresh)
                {
                    LayoutElement ile = Get<LayoutElement>(iconRoot.gameObject);
                    ile.preferredHeight = ile.minHeight = 34f;
                    iconImg.sprite = IconSprite(icon);
                    iconImg.preserveAspect = true;
                    iconImg.raycastTarget = false;
                }
            }

            TextMeshProUGUI label = Txt(root, text, 17f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            Button b = Get<Button>(root.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                ColorBlock c = b.colors;
                // The highlighted tint is above 1 and colorMultiplier is 1.3, so hovering
                // brightens the fill while pressing dims it.
                c.highlightedColor = new Color(1.1f, 1.1f, 1.15f); c.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                c.colorMultiplier = 1.3f; c.fadeDuration = 0.15f; b.colors = c;
                // Navigation is turned off, so keyboard or gamepad focus does not move between
                // cards.
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            // Clearing first means rebuilding the same card leaves exactly one click handler, the
            // latest one passed in.
            b.onClick.RemoveAllListeners();
            b.onClick.AddListener(onClick);
            // Called only so the effect component is on the object; the returned reference is not
            // used.
            Get<AtomicCardFX>(root.gameObject);

            // style 3 takes the card look in SetPillOn.
            Pill pill = new Pill { button = b, fill = fill, stroke = stroke, label = label, group = Get<CanvasGroup>(root.gameObject), style = 3 };
            SetPillOn(pill, false);
            return pill;
        }

        // A small rounded button. `style` 0 = white idle / accent when on, 1 = panel-card idle /
        // accent when on; any other style takes the card look.
        private Pill MakePill(Transform parent, string text, int style, UnityEngine.Events.UnityAction onClick, float size)
        {
            RectTransform root = UiRect("Button", parent, true);
            bool fresh = _fresh;
            Image fill = Get<Image>(root.gameObject);
            // For style 0, stretch is half of (1.25 × size + 18). With size 18 that is (22.5 + 18)
            // × 0.5 = 20.25, which gives a multiplier of 32 / 20.25 ≈ 1.58. Any other style uses
            // 10, giving 3.2. The same value goes to StrokeChild so the outline follows the fill's
            // corners.
            float stretch = (style == 0) ? (((size * 1.25f) + 18f) * 0.5f) : 10f;
            if (fresh)
            {
                fill.sprite = Round; fill.type = Image.Type.Sliced; fill.pixelsPerUnitMultiplier = 32f / stretch;
                if (style == 1)
                {
                    // Only the panel-card style gets a Depth level, and that level is 2.
                    Depth(fill, 2);
                }
            }

            Image stroke = StrokeChild(root, CLine, stretch);

            if (fresh)
            {
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(root.gameObject);
                // Style 0 gets the larger padding: 16 on the sides against 12.
                h.padding = (style == 0) ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
            }

            TextMeshProUGUI label = Txt(root, text, size, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            if (fresh)
            {
                // NoWrap keeps the caption on one line, so the layout group widens the pill
                // instead of wrapping the text.
                label.textWrappingMode = TextWrappingModes.NoWrap;
            }

            Button b = Get<Button>(root.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                ColorBlock c = b.colors;
                c.highlightedColor = new Color(0.92f, 0.92f, 0.95f); c.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                // The disabled tint is plain white, so a disabled pill keeps its own fill colour.
                // SetPillDisabled dims it through the CanvasGroup alpha instead.
                c.disabledColor = Color.white; c.fadeDuration = 0.08f; b.colors = c;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            b.onClick.RemoveAllListeners();
            // A null handler is accepted here and gives a button with no click action. ModeCard
            // and Switch add their handler without this check.
            if (onClick != null)
            {
                b.onClick.AddListener(onClick);
            }

            Get<AtomicCardFX>(root.gameObject);
            Pill p = new Pill { button = b, fill = fill, stroke = stroke, label = label, group = Get<CanvasGroup>(root.gameObject), style = style };
            SetPillOn(p, false);
            return p;
        }

        /// <summary>
        /// Picks the fill, outline and caption colours from the pill's style. For example, style 1
        /// with on false gives fill CPanelCard, outline CRim and caption CStageInk. Styles 0 and 1
        /// use CAccent as the on fill; every other style uses CardActive.
        /// </summary>
        private static void SetPillOn(Pill p, bool on)
        {
            if (p == null || !p.fill)
            {
                return;
            }

            switch (p.style)
            {
                case 0: // white button, accent when on
                    p.fill.color = on ? CAccent : CCard;
                    p.stroke.color = on ? CAccent : CLine;
                    p.label.color = on ? Color.white : CInk;
                    break;
                case 1: // panel-card button, accent when on
                    p.fill.color = on ? CAccent : CPanelCard;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CStageInk;
                    break;
                default: // card look: idle / active card fill with the rim, accent stroke when on
                    p.fill.color = on ? CardActive : CardIdle;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CInk;
                    break;
            }
        }

        private static void SetPillText(Pill p, string text)
        {
            if (p == null || !p.label)
            {
                return;
            }

            // The text goes through P before it is assigned, the same as the pause and switch
            // captions.
            p.label.text = P(text);
        }

        private static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button)
            {
                return;
            }

            // Disabling blocks clicks and fades the whole pill, children included, to 40% through
            // its CanvasGroup.
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.4f : 1f;
        }

        // ------------------------------------------------------------------ pause

        // Stop/Resume pill: a rounded button with a pause / play icon and a caption; clicking
        // it toggles the paused state.
        private void Pause(Transform parent)
        {
            RectTransform root = UiRect("Pause Button", parent, true);
            // The same freshness copy as in the other builders, taken before the child icon and
            // text are made.
            bool fresh = _fresh;
            Image fill = Get<Image>(root.gameObject);
            if (fresh)
            {
                fill.sprite = Round; fill.type = Image.Type.Sliced; fill.pixelsPerUnitMultiplier = 2.6666667f;
                fill.color = CPause;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(root.gameObject);
                h.padding = new RectOffset(14, 14, 11, 11); h.spacing = 10f; h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(fill, 1);
            }

            // This outline is not stored anywhere, so its colour stays CRim for good.
            StrokeChild(root, CRim, 12f);

            // No sprite is set here; UpdatePauseUI chooses the pause or play glyph for this icon.
            RectTransform iconRoot = UiRect("Icon", root, true);
            bool ifresh = _fresh;
            Image iconImg = Get<Image>(iconRoot.gameObject);
            if (ifresh)
            {
                LayoutElement ile = Get<LayoutElement>(iconRoot.gameObject);
                ile.preferredWidth = ile.minWidth = ile.preferredHeight = ile.minHeight = 20f;
                iconImg.preserveAspect = true;
                iconImg.raycastTarget = false;
            }

            // Starts on the stop caption; UpdatePauseUI rewrites it to match _paused.
            TextMeshProUGUI label = Txt(root, "থামান", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.Capline, "Text");
            if (_fresh)
            {
                label.textWrappingMode = TextWrappingModes.NoWrap;
            }

            Button b = Get<Button>(root.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                ColorBlock cc = b.colors;
                cc.highlightedColor = new Color(1.12f, 1.12f, 1.15f); cc.colorMultiplier = 1.3f;
                cc.fadeDuration = 0.12f; b.colors = cc;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            // Only TogglePause is removed before it is added again. A rebuilt button therefore
            // does not toggle twice per click, and any other listeners on it stay in place.
            b.onClick.RemoveListener(TogglePause);
            b.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(root.gameObject);
            // Each call appends an entry, so one toggle updates every pause button registered so
            // far.
            _pauseBtns.Add(new PauseButton { icon = iconImg, label = label });
        }

        private void TogglePause()
        {
            // Flips the shared flag, then repaints all registered buttons so they show the new
            // state.
            _paused = !_paused;
            UpdatePauseUI();
        }

        // Painted white play/pause glyphs at 96px; the caption switches between the
        // stop and run labels.
        private void UpdatePauseUI()
        {
            // Both glyphs are looked up by key, with a lambda that paints a white 96-pixel icon
            // supplied as the way to make each one. While paused the icon shows play, the action a
            // click would take; while running it shows pause.
            Sprite pauseSprite = PersistSprite("sprite_icon_pause", () => RadioactiveIcons.Paint(10, Color.white, 96), 0f);
            Sprite playSprite = PersistSprite("sprite_icon_play", () => RadioactiveIcons.Paint(11, Color.white, 96), 0f);
            foreach (PauseButton pb in _pauseBtns)
            {
                if (pb.icon)
                {
                    pb.icon.sprite = _paused ? playSprite : pauseSprite;
                }

                if (pb.label)
                {
                    pb.label.text = P(_paused ? "চালান" : "থামান");
                }
            }
        }

        // A toggle row: caption + on/off state line + a rounded track with a sliding
        // knob INSIDE it.
        private SwitchRow Switch(Transform parent, string text, UnityEngine.Events.UnityAction onClick)
        {
            RectTransform root = UiRect("Switch Row", parent, true);
            bool fresh = _fresh;
            Image fill = Get<Image>(root.gameObject);
            if (fresh)
            {
                fill.sprite = Round; fill.type = Image.Type.Sliced; fill.pixelsPerUnitMultiplier = 2.6666667f;
                fill.color = CPanelCard;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(root.gameObject);
                h.padding = new RectOffset(14, 12, 10, 10); h.spacing = 10f; h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(fill, 1);
            }

            StrokeChild(root, CRim, 12f);

            TextMeshProUGUI label = Txt(root, text, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.CaplineLeft, "Label");
            if (_fresh)
            {
                // The label takes the spare width, which pushes the state text and the track to
                // the right edge.
                Flex(label.gameObject, 1f);
            }

            // Starts on the off text; SetSwitch below sets the text and colour again.
            TextMeshProUGUI state = Txt(root, "বন্ধ", 15f, CMuted, FontStyles.Bold, TextAlignmentOptions.CaplineRight, "State");
            if (_fresh)
            {
                state.textWrappingMode = TextWrappingModes.NoWrap;
            }

            RectTransform track = UiRect("Track", root, true);
            bool tfresh = _fresh;
            Image trackImg = Get<Image>(track.gameObject);
            if (tfresh)
            {
                LayoutElement tle = Get<LayoutElement>(track.gameObject);
                // The track is 46 × 26. With the 20 × 20 knob this leaves a margin of (26 − 20) /
                // 2 = 3 above and below.
                tle.preferredWidth = tle.minWidth = 46f; tle.preferredHeight = tle.minHeight = 26f;
                // 2.4615386 is 32 divided by 13, and 13 is half the 26-high track, so the track's
                // ends are fully round.
                trackImg.sprite = Round; trackImg.type = Image.Type.Sliced; trackImg.pixelsPerUnitMultiplier = 2.4615386f;
                trackImg.raycastTarget = false;
            }

            RectTransform knob = UiRect("Knob", track, true);
            bool kfresh = _fresh;
            Image knobImg = Get<Image>(knob.gameObject);
            if (kfresh)
            {
                // The knob is anchored at the track's left middle with a centred pivot, so
                // anchoredPosition.x is the distance of the knob's centre from the track's left
                // edge.
                knob.anchorMin = knob.anchorMax = new Vector2(0f, 0.5f); knob.pivot = new Vector2(0.5f, 0.5f);
                knob.sizeDelta = new Vector2(20f, 20f);
                knobImg.sprite = Round; knobImg.color = Color.white; knobImg.raycastTarget = false;
            }

            Button b = Get<Button>(root.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            b.onClick.RemoveAllListeners();
            // A click only calls the handler; the row does not flip itself. The handler must call
            // SetSwitch with the new state for the track and knob to move.
            b.onClick.AddListener(onClick);

            // The label is not kept in the SwitchRow; only the track, knob and state text change
            // later.
            SwitchRow row = new SwitchRow { track = trackImg, knob = knob, state = state };
            SetSwitch(row, false);
            return row;
        }

        private static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || !s.track)
            {
                return;
            }

            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f);
            if (s.knob)
            {
                // Off puts the knob's centre at 13, so it spans 3 to 23. On puts it at 33, so it
                // spans 23 to 43 of the 46-wide track. Either way it sits 3 units from the nearer
                // end.
                s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            }

            // Without a state text, the track and knob are still updated and only the caption is
            // skipped.
            if (!s.state)
            {
                return;
            }

            s.state.text = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
        }

        // ------------------------------------------------------------------ info panel

        // A two-column row: a coloured dot + a label on the left, a right-aligned value on
        // the right. Returns the value TMP so the caller can update it.
        private TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            RectTransform row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");
            RectTransform dotRoot = UiRect("Dot", row, true);
            bool fresh = _fresh;
            Image dotImg = Get<Image>(dotRoot.gameObject);
            if (fresh)
            {
                LayoutElement d = Get<LayoutElement>(dotRoot.gameObject);
                // A fully transparent dot colour gives the dot zero width and height, so no dot
                // shows before the label.
                d.preferredWidth = d.minWidth = d.preferredHeight = d.minHeight = dot.a > 0f ? 12f : 0f;
                dotImg.sprite = Round; dotImg.color = dot; dotImg.raycastTarget = false;
            }

            TextMeshProUGUI l = Txt(row, label, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.CaplineLeft, "Label");
            if (_fresh)
            {
                Flex(l.gameObject, 1f);
            }

            TextMeshProUGUI v = Txt(row, value, 18f, valueColor, FontStyles.Bold, TextAlignmentOptions.CaplineRight, "Value");
            if (_fresh)
            {
                v.textWrappingMode = TextWrappingModes.NoWrap;
            }

            // Only the value text is returned; the dot and the label cannot be reached through
            // this call later.
            return v;
        }

        private void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            RectTransform root = UiRect("Info Header", parent, true);
            if (_fresh)
            {
                // The vertical layout is added only to a fresh header. Its return is used to set
                // top-left alignment.
                LayoutGroup g = VLayout(root, 6f, new RectOffset(4, 4, 6, 2));
                g.childAlignment = TextAnchor.UpperLeft;
            }

            TextMeshProUGUI e = Txt(root, eyebrow, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh)
            {
                e.lineSpacing = 0f;
            }

            RectTransform top = HBox(root, 8f, TextAnchor.MiddleLeft, "Top");
            // The tag sits in its own horizontal row, so it keeps its content width instead of
            // stretching across the header.
            SmallTag(top, tag, CMuted, new Color(1f, 1f, 1f, 0.07f));

            TextMeshProUGUI t = Txt(root, title, 27f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh)
            {
                // A line spacing of 18 spreads out the lines of a title that wraps.
                t.lineSpacing = 18f;
            }
        }

        // A stack of detail cards, each a numbered line.
        private void PointCards(Transform parent, string[] items)
        {
            // An empty array builds nothing. Otherwise each item gets its own card, in array
            // order.
            for (int i = 0; i < items.Length; i++)
            {
                RectTransform card = UiRect("Point Card", parent, true);
                bool fresh = _fresh;
                Image fill = Get<Image>(card.gameObject);
                if (fresh)
                {
                    fill.sprite = Round; fill.type = Image.Type.Sliced; fill.pixelsPerUnitMultiplier = 2.6666667f;
                    fill.color = CInfoCard;
                    HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(card.gameObject);
                    h.padding = new RectOffset(12, 14, 12, 12); h.spacing = 12f; h.childAlignment = TextAnchor.UpperLeft;
                    h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
                    Depth(fill, 1);
                }

                StrokeChild(card, CRim, 12f);

                RectTransform numRoot = UiRect("Number", card, true);
                bool nfresh = _fresh;
                Image num = Get<Image>(numRoot.gameObject);
                if (nfresh)
                {
                    LayoutElement l = Get<LayoutElement>(numRoot.gameObject);
                    l.preferredWidth = l.minWidth = l.preferredHeight = l.minHeight = 30f;
                    num.sprite = Round; num.color = CTeal; num.raycastTarget = false;
                    Depth(num, 2);
                }

                // Numbering is 1-based: the first item is labelled with PowerContent.Bn(1).
                TextMeshProUGUI n = Txt(numRoot, PowerContent.Bn(i + 1), 17f, Hex("08201a", 1f), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (nfresh)
                {
                    // The number text is stretched over the whole 30 × 30 circle, so centre
                    // alignment puts the digit in the middle of the dot.
                    Stretch(n.rectTransform, 0f, 0f, 0f, 0f);
                    n.textWrappingMode = TextWrappingModes.NoWrap;
                }

                // The item text takes the rest of the card's width and wraps. Its styling is gated
                // on _fresh as read after this Txt call, not on the card's own copy.
                TextMeshProUGUI t = Txt(card, items[i], 19f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
                if (_fresh)
                {
                    Flex(t.gameObject, 1f);
                    t.lineSpacing = 18f;
                }
            }
        }
    }
}
