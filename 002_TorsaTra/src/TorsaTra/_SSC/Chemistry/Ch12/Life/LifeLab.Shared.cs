/*
 * Builds LifeLab's reusable panel widgets: info cards and headings, selection tab cards, mode
 * tiles, pills, a pause button, switch rows and info rows. Each builder asks UiRect for a node and
 * copies _fresh into a local right away, because making child nodes later can change _fresh.
 * Sprites, layout groups and button colors are set only when that local flag is set, while labels
 * are created and click listeners are added on every call. Builders return small handle objects
 * (TabCard, Pill, SwitchRow) that the static setters later recolor in place. Each pause button is
 * recorded in _pauseBtns so that one toggle can relabel all of them.
 */
using System;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch12.Life
{
    // ============================================================================
    // LifeLab — Shared.cs
    // Reusable factory helpers: Card, Pill (Plain / Summary / Segmented), SmallTag,
    // SwitchRow, TabCard, ModeRow, InfoRow, Section, PauseButton.
    // Styling is applied only when a node is freshly created (_fresh).
    // ============================================================================
    public partial class LifeLab : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // InfoCard
        // ------------------------------------------------------------------
        RectTransform InfoCard(Transform parent, string title)
        {
            // Panel with radius 12, padding 14/14/12/14 and spacing 8. A heading is added only
            // when the title is non-empty, so a null or empty title gives a bare card.
            var card = Card(parent, "Info Card", CPanelCard, 12, new RectOffset(14, 14, 12, 14), 8);
            if (!string.IsNullOrEmpty(title))
                Txt(card, title, 16, Fade(CStageInk, 0.65f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
            return card;
        }

        /// <summary>
        /// Same Card call as InfoCard but with the CInfoCard color, radius 14, wider padding and
        /// spacing 9, and it never adds a heading; objName becomes the node's name.
        /// </summary>
        RectTransform InfoBlock(Transform parent, string objName)
        {
            return Card(parent, objName, CInfoCard, 14, new RectOffset(16, 16, 14, 16), 9);
        }

        void Section(Transform parent, string title)
        {
            // Same heading style as InfoCard's title, but at alpha 0.62 instead of 0.65, and
            // placed directly in the parent rather than in a card.
            Txt(parent, title, 16, Fade(CStageInk, 0.62f), FontStyles.Bold, TextAlignmentOptions.TopLeft, "Heading");
        }

        // ------------------------------------------------------------------
        // TabCard — big selection tile.
        //   Layout: text column (left, flex) | ">" chevron (right)
        //   The card glows in the accent color when active (SetTabOn).
        // ------------------------------------------------------------------
        TabCard MakeTabCard(Transform parent, string title, string tag, string sub, UnityAction onClick)
        {
            // Builds a selectable tile from a card, a glow layer, a stroke, a text column (title,
            // tag, subtitle) and a trailing chevron, all under one Button. The returned TabCard
            // holds every graphic that SetTabOn recolors.
            var go = UiRect("Tab Card", parent);
            // Kept in a local because the glow, stroke and text children made below can change
            // _fresh before the card's own layout group is set.
            bool fresh = _fresh;
            var img = Get<Image>(go.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // 32/14 ≈ 2.2857, the same 32-over-radius pattern MakePill uses, paired with the
                // radius 14 passed to StrokeChild below.
                img.pixelsPerUnitMultiplier = 2.2857144f;
                img.color = CardIdle;
                Depth(img, 1);
            }

            // soft accent bloom behind the card (lights up when active)
            var glowRect = UiRect("Glow", go);
            // The glow is its own node, so it has its own fresh flag and is styled only when that
            // node is new.
            bool freshGlow = _fresh;
            var glow = Get<Image>(glowRect.gameObject);
            if (freshGlow)
            {
                Stretch(glowRect, 1f, 1f, 1f, 1f);
                // ignoreLayout keeps the horizontal layout group from treating the glow as a
                // column, so it can sit behind the whole card.
                Get<LayoutElement>(glowRect.gameObject).ignoreLayout = true;
                glow.sprite = CardGlow;
                glow.type = Image.Type.Simple;
                glow.color = CAccent;
                // The glow never takes raycasts, so clicks over it still reach the card's Button.
                glow.raycastTarget = false;
            }

            // The stroke color is swapped between CRim and CAccent by SetTabOn.
            var stroke = StrokeChild(go, CRim, 14);

            // The layout group is configured after the glow and stroke children exist, so it uses
            // the card's saved flag rather than the current _fresh.
            if (fresh)
            {
                var hl = Get<HorizontalLayoutGroup>(go.gameObject);
                hl.padding = new RectOffset(14, 12, 11, 12);
                hl.spacing = 10;
                hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }

            var col = VBox(go, 5, "Text Column");
            // Only the text column is made flexible, so it takes the spare width and the chevron
            // stays at its fixed width on the right.
            if (_fresh) Flex(col.gameObject);

            // ---- title row: title + a small tag
            var titleRow = HBox(col, 8, TextAnchor.MiddleLeft, "Head");
            var t = Txt(titleRow, title, 19, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) t.textWrappingMode = TextWrappingModes.NoWrap;
            // These starting colors are the same as the off state in SetTabOn, so a new card
            // already looks idle before SetTabOn runs.
            var tagRect = SmallTag(titleRow, tag, CMuted, new Color(1f, 1f, 1f, 0.06f));
            // The tag's background Image and its text are kept so SetTabOn can recolor both.
            var tagImg = tagRect.GetComponent<Image>();
            var tagTxt = tagRect.GetComponentInChildren<TextMeshProUGUI>();

            var s2 = Txt(col, sub, 16, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Subtitle");

            // ---- chevron at the end
            var chev = Txt(go, ">", 24, CMuted, FontStyles.Bold, TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                chev.textWrappingMode = TextWrappingModes.NoWrap;
                var cle = Get<LayoutElement>(chev.gameObject);
                // The chevron is pinned at 16 wide with no flexible width, so only the text column
                // grows.
                cle.minWidth = cle.preferredWidth = 16;
                cle.flexibleWidth = 0;
            }

            var b = Get<Button>(go.gameObject);
            if (fresh)
            {
                b.targetGraphic = img;
                var cb = b.colors;
                // Unity multiplies the tint by colorMultiplier, so values slightly above 1
                // brighten the card on hover; the pressed tint dims it.
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cb.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                cb.colorMultiplier = 1.4f;
                cb.fadeDuration = 0.15f;
                b.colors = cb;
                // Navigation is turned off so keyboard or gamepad focus never moves onto the card.
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener is added on every call, whether or not the node is fresh.
            b.onClick.AddListener(onClick);
            var fxTab = Get<AtomicCardFX>(go.gameObject);

            var tab = new TabCard
            {
                bg = img, stroke = stroke, glow = glow,
                tagBg = tagImg, title = t, tag = tagTxt, sub = s2, chevron = chev,
            };
            // This puts every returned card into the idle look, including a reused node that was
            // last left active.
            SetTabOn(tab, false);
            return tab;
        }

        static void SetTabOn(TabCard c, bool on)
        {
            // Returns if the handle is null or its background Image has been destroyed, since
            // Unity objects test false once destroyed. Each other part is checked on its own.
            if (c == null || !c.bg) return;
            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke) c.stroke.color = on ? CAccent : CRim;
            if (c.glow) c.glow.enabled = on;
            if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag) c.tag.color = on ? CAccent : CMuted;
            // The off color here is the same white at 0.06 alpha that MakeTabCard passes to
            // SmallTag.
            if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1f, 1f, 1f, 0.06f);
            if (c.title) c.title.color = on ? Color.white : CInk;
        }

        // a small rounded tag (e.g. "Instant" / "Real Time")
        RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            // Makes a rounded label chip with fixed height and no flexible width. When the node is
            // not fresh, the bg color and sizing are left as they were, and only the text child is
            // made again.
            var go = UiRect("Tag", parent);
            bool fresh = _fresh;
            var img = Get<Image>(go.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // 32/10 = 3.2 on the same pattern, which makes the corners tighter than on the
                // cards.
                img.pixelsPerUnitMultiplier = 3.2f;
                img.color = bg;
                img.raycastTarget = false;
                var hg = Get<HorizontalLayoutGroup>(go.gameObject);
                hg.childAlignment = TextAnchor.MiddleCenter;
                hg.padding = new RectOffset(9, 9, 2, 2);
                hg.childControlWidth = hg.childControlHeight = true;
                hg.childForceExpandWidth = hg.childForceExpandHeight = false;
                var le = Get<LayoutElement>(go.gameObject);
                le.flexibleWidth = 0;
                // Height is fixed at 26, which equals the text's 22 plus the 2 top and 2 bottom
                // padding below.
                le.preferredHeight = le.minHeight = 26;
            }
            var t = Txt(go, text, 14, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (fresh)
            {
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.lineSpacing = 0f;
                var tle = Get<LayoutElement>(t.gameObject);
                tle.preferredHeight = tle.minHeight = 22;
            }
            return go;
        }

        // ------------------------------------------------------------------
        // ModeRow — a row of equal ModeCard tiles (Count / Mass / Energy pickers)
        // ------------------------------------------------------------------
        RectTransform ModeRow(Transform parent)
        {
            // Force-expanding width and height shares the row's space among the ModeCard tiles and
            // makes them equal height.
            var row = HBox(parent, 8, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                var h = row.GetComponent<HorizontalLayoutGroup>();
                h.childForceExpandWidth = true;
                h.childForceExpandHeight = true;
            }
            return row;
        }

        // A picker tile: optional icon above a label.
        Pill ModeCard(Transform parent, string text, int icon, UnityAction onClick)
        {
            // Builds a vertical tile with an optional icon above a bold label. It returns a Pill
            // with style 3, which falls to the tile branch of SetPillOn.
            var go = UiRect("Mode Card", parent);
            bool fresh = _fresh;
            var fill = Get<Image>(go.gameObject);
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                // 32/12 ≈ 2.6667, which matches the radius 12 given to StrokeChild just below.
                fill.pixelsPerUnitMultiplier = 2.6666667f; // rounded tile, 12dp corners
                Flex(go.gameObject);
                var vl = Get<VerticalLayoutGroup>(go.gameObject);
                vl.padding = new RectOffset(8, 8, 12, 12);
                vl.spacing = 6;
                vl.childAlignment = TextAnchor.MiddleCenter;
                vl.childControlWidth = vl.childControlHeight = true;
                vl.childForceExpandWidth = true;
                vl.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            // CRim stroke for the mode card
            var modeStroke = StrokeChild(go, CRim, 12);

            // A negative icon index means no icon node is made, and the tile shows only its label.
            if (icon >= 0)
            {
                var iconRect = UiRect("Icon", go);
                bool freshIcon = _fresh;
                var iconImg = Get<Image>(iconRect.gameObject);
                // The icon is a separate node, so its own fresh flag decides whether its fixed 34
                // height and sprite are set.
                if (freshIcon)
                {
                    var ile = Get<LayoutElement>(iconRect.gameObject);
                    ile.preferredHeight = ile.minHeight = 34;
                    iconImg.sprite = IconSprite(icon);
                    iconImg.preserveAspect = true;
                    iconImg.raycastTarget = false;
                }
            }

            var label = Txt(go, text, 17, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");

            var b = Get<Button>(go.gameObject);
            if (fresh)
            {
                // The fill is the button's target graphic, so hover and press tints act on the
                // same Image that SetPillOn recolors.
                b.targetGraphic = fill;
                var cb = b.colors;
                cb.highlightedColor = new Color(1.1f, 1.1f, 1.15f);
                cb.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                cb.colorMultiplier = 1.3f;
                cb.fadeDuration = 0.15f;
                b.colors = cb;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Unlike MakePill, there is no null check on onClick here.
            b.onClick.AddListener(onClick);
            var fxMode = Get<AtomicCardFX>(go.gameObject);

            var p = new Pill
            {
                button = b, fill = fill, stroke = modeStroke, label = label,
                group = Get<CanvasGroup>(go.gameObject), style = 3, // tile
            };
            // The tile starts in the off state.
            SetPillOn(p, false);
            return p;
        }

        // ------------------------------------------------------------------
        // Pill — a rounded action button. Plain (default) / Summary / Segmented.
        // ------------------------------------------------------------------
        Pill MakePill(Transform parent, string text, int style, UnityAction onClick, float size)
        {
            // Builds a rounded, single-line text button. Style 0 gets a corner radius tied to the
            // font size, and any other style gets radius 10. Style 1 also gets Depth 2.
            var go = UiRect("Button", parent);
            bool fresh = _fresh;
            var fill = Get<Image>(go.gameObject);
            // Worked example for style 0 at size 18: (18 × 1.25 + 18) × 0.5 = 20.25, so the
            // multiplier on the next step is 32 / 20.25 ≈ 1.58. Any other style gives 32 / 10 =
            // 3.2.
            float arc = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f; // 0 = summary
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / arc;
                if (style == 1) Depth(fill, 2); // 1 = segment
            }
            // The stroke is given the same arc, so its outline follows the fill's corners.
            var stroke = StrokeChild(go, CLine, arc);

            if (fresh)
            {
                var hl = Get<HorizontalLayoutGroup>(go.gameObject);
                // Style 0 gets the larger padding (16 sides, 9 top, 10 bottom); every other style
                // gets 12 sides, 8 top, 9 bottom.
                hl.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                hl.childAlignment = TextAnchor.MiddleCenter;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }

            var t = Txt(go, text, size, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            // NoWrap keeps the label on one line, so the pill grows in width rather than height.
            if (fresh) t.textWrappingMode = TextWrappingModes.NoWrap;

            var b = Get<Button>(go.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                var cb = b.colors;
                cb.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                cb.pressedColor = new Color(0.78f, 0.78f, 0.82f);
                // The disabled tint is white, so it causes no color shift; the dimmed look comes
                // only from the CanvasGroup alpha set in SetPillDisabled.
                cb.disabledColor = Color.white;
                cb.fadeDuration = 0.08f;
                b.colors = cb;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // onClick may be null here, and then no listener is added.
            if (onClick != null) b.onClick.AddListener(onClick);
            var fxPill = Get<AtomicCardFX>(go.gameObject);

            var p = new Pill
            {
                button = b, fill = fill, stroke = stroke, label = t,
                group = Get<CanvasGroup>(go.gameObject), style = style,
            };
            SetPillOn(p, false);
            return p;
        }

        /// <summary>
        /// Chooses a palette by style: 0 uses CCard/CLine, 1 uses CPanelCard/CRim/CStageInk, and
        /// any other value (such as ModeCard's 3) uses the tile colors. All three use CAccent when
        /// on.
        /// </summary>
        static void SetPillOn(Pill p, bool on)
        {
            // A missing or destroyed fill ends the call early; the stroke and label are used
            // without their own checks.
            if (p == null || !p.fill) return;
            switch (p.style)
            {
                case 0: // Summary
                    p.fill.color = on ? CAccent : CCard;
                    p.stroke.color = on ? CAccent : CLine;
                    p.label.color = on ? Color.white : CInk;
                    break;
                case 1: // Segment
                    p.fill.color = on ? CAccent : CPanelCard;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CStageInk;
                    break;
                default: // Tile
                    p.fill.color = on ? CardActive : CardIdle;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CInk;
                    break;
            }
        }

        static void SetPillText(Pill p, string text)
        {
            if (p == null || !p.label) return;
            // The text is passed through P before it is set on the label.
            p.label.text = P(text);
        }

        /// <summary>
        /// Disabling stops clicks through interactable and fades the whole pill to 0.4 alpha with
        /// its CanvasGroup, which is why MakePill leaves the disabled tint white.
        /// </summary>
        static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button) return;
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.4f : 1f;
        }

        // ------------------------------------------------------------------
        // Pause
        // ------------------------------------------------------------------
        void Pause(Transform parent)
        {
            // Builds one pause/resume button and records its icon and label in _pauseBtns. Its
            // click always runs TogglePause, so every pause button shares the single _paused flag.
            var go = UiRect("Pause Button", parent);
            bool fresh = _fresh;
            var fill = Get<Image>(go.gameObject);
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / 12f;
                fill.color = CPause;
                var hl = Get<HorizontalLayoutGroup>(go.gameObject);
                hl.padding = new RectOffset(14, 14, 11, 11);
                hl.spacing = 10;
                hl.childAlignment = TextAnchor.MiddleCenter;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            // pause button — same CRim stroke as the other pickers
            StrokeChild(go, CRim, 12);

            var iconRect = UiRect("Icon", go);
            bool freshIcon = _fresh;
            var iconImg = Get<Image>(iconRect.gameObject);
            // No sprite is set here; the icon stays blank until UpdatePauseUI runs.
            if (freshIcon)
            {
                var ile = Get<LayoutElement>(iconRect.gameObject);
                // The icon is locked to a 20 × 20 square.
                ile.preferredHeight = ile.minWidth = ile.minHeight = ile.preferredWidth = 20;
                iconImg.preserveAspect = true;
                iconImg.raycastTarget = false;
            }

            // The first label is the same string UpdatePauseUI shows when not paused.
            var label = Txt(go, "থামান", 19, CInk, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (_fresh) label.textWrappingMode = TextWrappingModes.NoWrap;

            var b = Get<Button>(go.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                var cb = b.colors;
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cb.colorMultiplier = 1.3f;
                cb.fadeDuration = 0.12f;
                b.colors = cb;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener is the shared TogglePause, so any pause button flips the same state.
            b.onClick.AddListener(TogglePause);
            var fxPause = Get<AtomicCardFX>(go.gameObject);
            // Registration happens on every call, so each built button is updated by
            // UpdatePauseUI.
            _pauseBtns.Add(new PauseButton { icon = iconImg, label = label });
        }

        void TogglePause()
        {
            // The flag is flipped before the refresh, so the buttons show the new state.
            _paused = !_paused;
            UpdatePauseUI();
        }

        void UpdatePauseUI()
        {
            // solid white pause bars / play triangle instead of an emoji
            var barsShown = PersistSprite("sprite_icon_pause",
                () => Ch3.Radioactive.RadioactiveIcons.Paint(10, Color.white, 96), 0);
            var playShown = PersistSprite("sprite_icon_play",
                () => Ch3.Radioactive.RadioactiveIcons.Paint(11, Color.white, 96), 0);
            foreach (var b in _pauseBtns)
            {
                // While paused, the button shows the play sprite and the resume label; while
                // running, it shows the pause bars and the pause label. Null entries are skipped.
                if (b.icon) b.icon.sprite = _paused ? playShown : barsShown;
                if (b.label) b.label.text = P(_paused ? "চালান" : "থামান");
            }
        }

        // ------------------------------------------------------------------
        // Switch — labelled row + animated switch track
        // ------------------------------------------------------------------
        SwitchRow Switch(Transform parent, string text, UnityAction onClick)
        {
            // Builds a labelled row with a state word and a sliding knob on a track. The row is
            // one Button, but clicking it only runs onClick; the caller must call SetSwitch to
            // change what it shows.
            var row = UiRect("Switch Row", parent);
            bool fresh = _fresh;
            var fill = Get<Image>(row.gameObject);
            if (fresh)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / 12f;
                fill.color = CPanelCard;
                var hl = Get<HorizontalLayoutGroup>(row.gameObject);
                hl.padding = new RectOffset(14, 12, 10, 10);
                hl.spacing = 10;
                hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            // switch row — same CRim stroke as the other picker tiles
            StrokeChild(row, CRim, 12);

            var label = Txt(row, text, 18, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            // Only the label is flexible, so the state text and the track are pushed to the right.
            if (_fresh) Flex(label.gameObject);

            // The first state text matches the off text that SetSwitch writes.
            var state = Txt(row, "বন্ধ", 15, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) state.textWrappingMode = TextWrappingModes.NoWrap;

            // animated switch — a pill track with a sliding round knob
            var track = UiRect("Track", row);
            bool freshTrack = _fresh;
            var trackImg = Get<Image>(track.gameObject);
            if (freshTrack)
            {
                var tle = Get<LayoutElement>(track.gameObject);
                tle.preferredWidth = tle.minWidth = 46;
                tle.preferredHeight = tle.minHeight = 26;
                trackImg.sprite = Round;
                trackImg.type = Image.Type.Sliced;
                // 32/13 uses half of the 26 track height as the corner radius, which gives the
                // track fully round ends.
                trackImg.pixelsPerUnitMultiplier = 32f / 13f;
                trackImg.raycastTarget = false;
            }

            // sliding knob
            var knobRect = UiRect("Knob", track);
            bool freshKnob = _fresh;
            var knob = Get<Image>(knobRect.gameObject);
            if (freshKnob)
            {
                // Anchoring the knob to the track's left middle means SetSwitch's x value is
                // measured from the track's left edge.
                knobRect.anchorMin = new Vector2(0, .5f); knobRect.anchorMax = new Vector2(0, .5f);
                knobRect.pivot = new Vector2(.5f, .5f);
                knobRect.sizeDelta = new Vector2(20, 20);
                knob.sprite = Round;
                knob.color = Color.white;
                knob.raycastTarget = false;
            }

            var b = Get<Button>(row.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The row keeps no on/off value of its own; the state lives with the caller.
            b.onClick.AddListener(onClick);

            var sw = new SwitchRow { track = trackImg, knob = knobRect, state = state };
            SetSwitch(sw, false);
            return sw;
        }

        static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || !s.track) return;
            // Green when on and dark gray when off, both fully opaque.
            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f);
            // With a 46-wide track and a 20-wide knob, x = 13 spans 3 to 23 and x = 33 spans 23 to
            // 43, leaving a 3 px margin at each end. The 26-high track also leaves 3 px above and
            // below the knob.
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0);
            // A missing state label is skipped after the track and knob are set.
            if (!s.state) return;
            s.state.text = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
        }

        // ------------------------------------------------------------------
        // InfoRow — a dot, a label and a value
        // ------------------------------------------------------------------
        TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            // Builds a row of a round dot, a flexible label and a right-aligned bold value. It
            // returns the value text so the caller can update it later.
            var row = HBox(parent, 8, TextAnchor.MiddleLeft, "Info Row");
            var dotImg = UiRect("Dot", row);
            bool freshDot = _fresh;
            var img = Get<Image>(dotImg.gameObject);
            if (freshDot)
            {
                var ile = Get<LayoutElement>(dotImg.gameObject);
                // A dot color with zero alpha collapses the dot to 0 × 0, so a transparent color
                // gives a row with no dot. The row's 8 spacing still applies.
                ile.preferredWidth = ile.minWidth = ile.preferredHeight = ile.minHeight = dot.a > 0 ? 12 : 0;
                img.sprite = Round;
                img.color = dot;
                img.raycastTarget = false;
            }

            var l = Txt(row, label, 18, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(l.gameObject);

            var v = Txt(row, value, 18, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) v.textWrappingMode = TextWrappingModes.NoWrap;
            // Only the value text is returned; the label and dot cannot be reached through the
            // return value.
            return v;
        }
    }
}
