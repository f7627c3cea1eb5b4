/*
 * Builds the matter lab's reusable UI pieces: tab cards, small tags, mode cards, pill buttons,
 * pause buttons, toggle switches, info rows, headers and numbered point cards. Each builder gets a
 * named child from UiRect, then styles and lays it out only when _fresh is set, wires any click
 * listener, and returns a handle (Pill, SwitchRow or the value text) for later updates. The static
 * setters recolour those handles when state changes, and they skip quietly if the handle or its
 * main graphic is missing. Pause buttons are stored in _pauseBtns, so TogglePause can flip _paused
 * and UpdatePauseUI can refresh all of them together.
 */
using TMPro;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
    public partial class MatterLab : MonoBehaviour
    {
/// <summary>
/// Recolours a tab card as picked or idle. Only bg is required; stroke, glow, chevron, tag, tagBg
/// and title are each optional and skipped when unassigned. An idle tag background is a faint white
/// at 6% alpha rather than a faded accent.
/// </summary>
static void SetTabOn(TabCard c, bool on)
        {
            if (c == null || !c.bg) return;
            c.bg.color     = on ? CardActive : CardIdle;
            if (c.stroke) c.stroke.color = on ? CAccent : CRim;
            if (c.glow)  c.glow.enabled  = on;
            if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag) c.tag.color = on ? CAccent : CMuted;
            if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1, 1, 1, 0.06f);
            if (c.title) c.title.color = on ? Color.white : CInk;
        }

/// <summary>
/// Builds a compact rounded label with a horizontal layout that centres and sizes its text. It
/// returns the tag's RectTransform so the caller can place it.
/// </summary>
RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
                        var tag = UiRect("Tag", parent, true);
            // The flag is copied here, before the text child is made, so the styling below follows
            // this tag's own creation and not the child's.
            bool fresh  = _fresh;

            var bg2 = Get<Image>(tag.gameObject);
            // A pixelsPerUnitMultiplier of 3.2 is 32 / 10, which gives the sliced Round sprite a
            // corner radius of about 10 units. This is the same sizing rule that MakePill uses for
            // its non-zero styles.
            if (fresh) { bg2.sprite = Round; bg2.type = Image.Type.Sliced; bg2.pixelsPerUnitMultiplier = 3.2f; bg2.color = bg; bg2.raycastTarget = false;
                var hl = Get<HorizontalLayoutGroup>(tag.gameObject);
                // flexibleWidth 0 keeps the tag at its preferred width, so it does not take extra
                // space from siblings in a row.
                hl.childAlignment = TextAnchor.MiddleCenter; hl.padding = new RectOffset(9, 9, 2, 2); hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = hl.childForceExpandHeight = false; var tle = Get<LayoutElement>(tag.gameObject); tle.flexibleWidth = 0f; tle.preferredHeight = tle.minHeight = 26f; }
            var tt = Txt(tag, text, 14f, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            // NoWrap keeps the tag on a single line.
            if (fresh) { tt.textWrappingMode = TextWrappingModes.NoWrap; tt.lineSpacing = 0f; var tele = Get<LayoutElement>(tt.gameObject); tele.preferredHeight = tele.minHeight = 22f; }
            return tag;
        }

/// <summary>
/// A horizontal row for mode cards. When newly set up, it forces children to expand, so the cards
/// share the width and match each other's height.
/// </summary>
RectTransform ModeRow(Transform parent)
        {
                        var row = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh) { var rhl = row.GetComponent<HorizontalLayoutGroup>(); rhl.childForceExpandWidth = true; rhl.childForceExpandHeight = true; }
            return row;
        }

/// <summary>
/// Builds a tall tab-like button with an optional icon stacked above its label. An icon value below
/// zero leaves the icon out. The returned Pill uses style 3, which falls through to the default
/// branch of SetPillOn.
/// </summary>
Pill ModeCard(Transform parent, string text, int icon, UnityEngine.Events.UnityAction onClick)
        {
                        var card   = UiRect("Mode Card", parent, true);
            bool fresh = _fresh;
            // Same active treatment as the atomic model's tabs: accent fill + outline stroke when picked.
            var btn  = Get<Image>(card.gameObject);
            // Flex with 1 lets each card take an equal share of the row that ModeRow builds.
            if (fresh) { btn.sprite = Round; btn.type = Image.Type.Sliced; btn.pixelsPerUnitMultiplier = 32f / 12f;
                Flex(card.gameObject, 1f);
                // Icon over the words, centred in the button.
                var vl = Get<VerticalLayoutGroup>(card.gameObject);
                vl.padding = new RectOffset(8, 8, 12, 12); vl.spacing = 6f; vl.childAlignment = TextAnchor.MiddleCenter;
                vl.childControlWidth = vl.childControlHeight = true; vl.childForceExpandWidth = true; vl.childForceExpandHeight = false;
                Depth(btn, 1); }
            // StrokeChild runs on every call, not just when _fresh is set, and its Image is kept
            // in the Pill so SetPillOn can recolour it.
            var stroke = StrokeChild(card, CRim, radius: 12f);   // outline, shown only when picked
            Image iconImg = null;
            if (icon >= 0)
            {
                var iconR = UiRect("Icon", card, true);
                bool ifresh = _fresh;
                iconImg = Get<Image>(iconR.gameObject);
                // The icon is fixed at 34 units tall, and preserveAspect keeps its shape inside
                // that height.
                if (ifresh) { var le = Get<LayoutElement>(iconR.gameObject); le.preferredHeight = le.minHeight = 34f;
                    iconImg.sprite = IconSprite(icon); iconImg.preserveAspect = true; iconImg.raycastTarget = false; }
            }
            var label = Txt(card, text, 17f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");   // Bangla, not all-caps
            var b = Get<Button>(card.gameObject);
            // Tint values above 1 only lighten the fill because colorMultiplier scales them. For
            // example, a highlight of 1.10 × 1.3 comes to about 1.43 times the fill colour, and a
            // press of 0.85 × 1.3 is about 1.1.
            if (fresh) { b.targetGraphic = btn; var cb = b.colors;                                   // a press highlight, like the main buttons
                cb.highlightedColor = new Color(1.10f, 1.10f, 1.15f); cb.pressedColor = new Color(0.85f, 0.85f, 0.90f);
                cb.colorMultiplier = 1.3f; cb.fadeDuration = 0.15f; b.colors = cb;
                // Navigation None keeps keyboard or gamepad focus from moving onto the card.
                b.navigation = new Navigation { mode = Navigation.Mode.None }; }
            b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(card.gameObject);   // the same card effect as the atomic tabs
            var pill = new Pill { button = b, fill = btn, stroke = stroke, label = label,
                                        group = Get<CanvasGroup>(card.gameObject), style = 3 };
            // Every new card starts unpicked. The caller later picks one with SetPillOn.
            SetPillOn(pill, false);
            return pill;
        }

/// <summary>
/// Builds a text button whose look depends on style: 0 is a rounded secondary button, 1 is a panel
/// chip with depth, and any other value uses the tab colours in SetPillOn.
/// </summary>
Pill MakePill(Transform parent, string text, int style, UnityEngine.Events.UnityAction onClick, float size = 16f)
        {
                        var card = UiRect("Button", parent, true);
            bool fresh = _fresh;
            var fill = Get<Image>(card.gameObject);
            // For style 0 the radius is half the estimated button height, which gives rounded
            // ends. With the default size of 16, the height is 16 × 1.25 + 18 = 38, so the radius
            // is 19 and the multiplier is 32 / 19, about 1.68. Other styles use a fixed radius of
            // 10, giving a multiplier of 3.2.
            float radius = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (fresh) { fill.sprite = Round; fill.type = Image.Type.Sliced; fill.pixelsPerUnitMultiplier = 32f / radius;
                if (style == 1) Depth(fill, 2); }
            var stroke = StrokeChild(card, CLine, radius);

            if (fresh) { var hl = Get<HorizontalLayoutGroup>(card.gameObject);
                // Style 0 gets wider padding than the chips; the extra bottom pixel in each case
                // balances the text vertically.
                hl.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                hl.childAlignment = TextAnchor.MiddleCenter; hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = hl.childForceExpandHeight = false; }
            var label = Txt(card, text, size, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            if (fresh) label.textWrappingMode = TextWrappingModes.NoWrap;
            var b = Get<Button>(card.gameObject);
            if (fresh) { b.targetGraphic = fill; var c = b.colors;
                // disabledColor is white, so disabling does not tint the fill. SetPillDisabled
                // shows the disabled state by fading the CanvasGroup instead.
                c.highlightedColor = new Color(0.92f, 0.92f, 0.95f); c.pressedColor = new Color(0.78f, 0.78f, 0.82f); c.disabledColor = Color.white; c.fadeDuration = 0.08f; b.colors = c;
                b.navigation = new Navigation { mode = Navigation.Mode.None }; }
            // onClick may be null here, unlike in ModeCard and Switch. That allows display-only
            // pills.
            if (onClick != null) b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(card.gameObject);
            var p = new Pill { button = b, fill = fill, stroke = stroke, label = label,
                                        group = Get<CanvasGroup>(card.gameObject), style = style };
            SetPillOn(p, false);
            return p;
        }

/// <summary>
/// Sets fill, stroke and label colours by style. The label and stroke must be assigned, because
/// only fill is checked before they are written.
/// </summary>
static void SetPillOn(Pill p, bool on)
        {
            if (p == null || !p.fill) return;
            switch (p.style)
            {
                // A picked style 0 pill is filled with the accent colour, so its stroke merges
                // into the fill.
                case 0:   // secondary button; picked = accent + white type
                    p.fill.color  = on ? CAccent : CCard;
                    p.stroke.color = on ? CAccent : CLine;
                    p.label.color  = on ? Color.white : CInk;
                    break;
                case 1:   // panel chips — card surfaces, light type
                    p.fill.color  = on ? CAccent : CPanelCard;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color  = on ? Color.white : CStageInk;
                    break;
                default:  // the mode tab cards — same colours/treatment as the atomic model's tabs
                    p.fill.color  = on ? CardActive : CardIdle;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color  = on ? Color.white : CInk;
                    break;
            }
        }

/// <summary>
/// Changes a pill's label; P(text) is what gets assigned. A pill without a label is left as it is.
/// </summary>
static void SetPillText(Pill p, string text)
        {
            if (p == null || !p.label) return;
            p.label.text = P(text);
        }

/// <summary>
/// Disabling blocks clicks and drops the whole card's alpha to GraphX0 through its CanvasGroup.
/// Enabling restores full alpha. The group must be set, since only button is checked.
/// </summary>
static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button) return;
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? GraphX0 : 1f;
        }

/// <summary>
/// Builds a pause button and adds its icon and label to _pauseBtns. The icon image is given no
/// sprite here; UpdatePauseUI assigns one.
/// </summary>
void Pause(Transform parent)
        {
                        var card = UiRect("Pause Button", parent, true);
            bool fresh = _fresh;
            var fill = Get<Image>(card.gameObject);
            if (fresh) { fill.sprite = Round; fill.type = Image.Type.Sliced; fill.pixelsPerUnitMultiplier = 32f / 12f; fill.color = CPause;
                var hl = Get<HorizontalLayoutGroup>(card.gameObject);
                hl.padding = new RectOffset(14, 14, 11, 11);
                hl.spacing = 10f;
                hl.childAlignment = TextAnchor.MiddleCenter;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                Depth(fill, 1); }
            StrokeChild(card, CRim, radius: 12f);
            var iconR = UiRect("Icon", card, true);
            bool iconFresh = _fresh;
            var icon  = Get<Image>(iconR.gameObject);
            // The icon is a fixed 20 by 20 square so the label does not shift when the sprite
            // changes.
            if (iconFresh) { var il = Get<LayoutElement>(iconR.gameObject); il.preferredWidth = il.minWidth = il.preferredHeight = il.minHeight = 20f;
                icon.preserveAspect = true; icon.raycastTarget = false; }
            var label = Txt(card, "থামান", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (_fresh) label.textWrappingMode = TextWrappingModes.NoWrap;
            var b = Get<Button>(card.gameObject);
            if (fresh) { b.targetGraphic = fill; var c = b.colors;
                c.highlightedColor = new Color(1.12f, 1.12f, 1.15f); c.colorMultiplier = 1.3f; c.fadeDuration = 0.12f; b.colors = c;
                b.navigation = new Navigation { mode = Navigation.Mode.None }; }
            // Every pause button toggles the same _paused flag, so pressing any one of them
            // changes them all.
            b.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(card.gameObject);
            _pauseBtns.Add(new PauseButton { icon = icon, label = label });
        }

/// <summary>
/// Flips the shared pause state, then refreshes every registered pause button to match.
/// </summary>
void TogglePause() { _paused = !_paused; UpdatePauseUI(); }

/// <summary>
/// Shows the play icon and label on every pause button while paused, the pause icon and label otherwise.
/// </summary>
void UpdatePauseUI()
        {
            // Both sprites are fetched through PersistSprite under fixed keys, painted white at 96
            // units from RadioactiveIcons when needed.
            Sprite pauseS = PersistSprite("sprite_icon_pause", () => RadioactiveIcons.Paint(10, Color.white, 96), 0f);
            Sprite playS  = PersistSprite("sprite_icon_play",  () => RadioactiveIcons.Paint(11, Color.white, 96), 0f);
            for (int i = 0; i < _pauseBtns.Count; i++)
            {
                var pb = _pauseBtns[i];
                // Buttons with a missing icon or label skip that part only, so one destroyed
                // element does not stop the rest of the loop.
                if (pb.icon) pb.icon.sprite  = _paused ? playS : pauseS;
                if (pb.label) pb.label.text = P(_paused ? "চালান" : "থামান");
            }
        }
/// <summary>
/// Builds a full-width row with a label on the left, an on/off word, and a track with a knob. The
/// returned SwitchRow is what SetSwitch updates. The row starts in the off state.
/// </summary>
SwitchRow Switch(Transform parent, string text, UnityEngine.Events.UnityAction onClick)
        {
                        var rowR = UiRect("Switch Row", parent, true);
            bool fresh = _fresh;
            var rowBg = Get<Image>(rowR.gameObject);
            if (fresh) { rowBg.sprite = Round; rowBg.type = Image.Type.Sliced; rowBg.pixelsPerUnitMultiplier = 32f / 12f; rowBg.color = CPanelCard;
                var hl = Get<HorizontalLayoutGroup>(rowR.gameObject);
                hl.padding = new RectOffset(14, 12, 10, 10);
                hl.spacing = 10f;
                hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                Depth(rowBg, 1); }
            StrokeChild(rowR, CRim, radius: 12f);
            var label = Txt(rowR, text, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            // The label takes all spare width, which pushes the state text and track to the right
            // edge.
            if (_fresh) Flex(label.gameObject, 1f);
            var stateTxt = Txt(rowR, "বন্ধ", 15f, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) stateTxt.textWrappingMode = TextWrappingModes.NoWrap;
            // The toggle itself: a slim rounded track with a sliding round knob, tinted green
            // when on. SetSwitch slides the knob and recolours the track.
            var trackR = UiRect("Track", rowR, true);
            bool initTrack = _fresh;
            var trackImg = Get<Image>(trackR.gameObject);
            if (initTrack) { var tle = Get<LayoutElement>(trackR.gameObject); tle.preferredWidth = tle.minWidth = 46f; tle.preferredHeight = tle.minHeight = 26f;
                trackImg.sprite = Round; trackImg.type = Image.Type.Sliced; trackImg.pixelsPerUnitMultiplier = 32f / 13f; trackImg.raycastTarget = false; }
            var knobR = UiRect("Knob", trackR, true);
            bool initKnob = _fresh;
            var knobImg = Get<Image>(knobR.gameObject);
            // The knob is anchored to the track's left edge at mid-height, so its anchoredPosition
            // x is measured from the left end of the track.
            if (initKnob) { knobR.anchorMin = knobR.anchorMax = new Vector2(0f, 0.5f); knobR.pivot = new Vector2(0.5f, 0.5f); knobR.sizeDelta = new Vector2(20f, 20f);
                knobImg.sprite = Round; knobImg.color = Color.white; knobImg.raycastTarget = false; }
            // The whole row is the touch target (the knob/track aren't clickable on their own).
            var b = Get<Button>(rowR.gameObject);
            if (fresh) { b.targetGraphic = rowBg; b.navigation = new Navigation { mode = Navigation.Mode.None }; }
            b.onClick.AddListener(onClick);
            var sw = new SwitchRow { track = trackImg, knob = knobR, state = stateTxt };
            SetSwitch(sw, false);
            return sw;
        }

/// <summary>
/// The knob moves only by a fixed position, with no animation. State text is optional and is
/// skipped when missing.
/// </summary>
static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || !s.track) return;
            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f);   // green when on, slate when off
            // The track is 46 units wide and the knob is 20. At x = 13 the knob covers 3 to 23
            // (off), and at 33 it covers 23 to 43 (on), leaving a 3-unit margin at each end. This
            // matches the 3-unit gap above and below inside the 26-unit-tall track.
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);   // knob slides to the right end when on
            if (!s.state) return;
            s.state.text  = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
        }

/// <summary>
/// Builds a row with a dot, a label and a right-aligned value. It returns the value text so the
/// caller can update it later without rebuilding the row.
/// </summary>
TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
                        var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");
            var dotR = UiRect("Dot", row, true);
            bool fresh = _fresh;
            var dotImg = Get<Image>(dotR.gameObject);
            // A dot colour with zero alpha sizes the dot to 0, so the row has no visible marker.
            // The row's 8-unit spacing still applies after it.
            if (fresh) { var dle = Get<LayoutElement>(dotR.gameObject); dle.preferredWidth = dle.minWidth = dle.preferredHeight = dle.minHeight = dot.a > 0f ? 12f : 0f;
                dotImg.sprite = Round; dotImg.color = dot; dotImg.raycastTarget = false; }
            var labelTxt = Txt(row, label, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(labelTxt.gameObject, 1f);
            var valueTxt = Txt(row, value, 18f, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) valueTxt.textWrappingMode = TextWrappingModes.NoWrap;
            return valueTxt;
        }

/// <summary>
/// Builds a header: an accent eyebrow line and a muted tag on one row, with a large title below.
/// </summary>
void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
                        var wrap = UiRect("Info Header", parent, true);
            if (_fresh) VLayout(wrap, 6f, new RectOffset(4, 4, 6, 2)).childAlignment = TextAnchor.UpperLeft;
            var head = HBox(wrap, 8f, TextAnchor.MiddleLeft, "Top");
            var eye  = Txt(head, eyebrow, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Eyebrow");
            if (_fresh) Flex(eye.gameObject, 1f);
            // The eyebrow text is flexed, so the tag sits at the right end of the top row.
            SmallTag(head, tag, CMuted, new Color(1f, 1f, 1f, 0.07f));

            var t = Txt(wrap, title, 27f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) t.lineSpacing = 18f;
        }
/// <summary>
/// Builds one numbered card per item, numbering from 1 through MatterContent.Bn. An empty array
/// builds nothing.
/// </summary>
void PointCards(Transform parent, string[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                var containerR = UiRect("Point Card", parent, true);
                // Each card reads _fresh again for itself, so cards that already exist and new
                // ones can be mixed within one call.
                bool fresh = _fresh;
                var bgImg = Get<Image>(containerR.gameObject);
                if (fresh) { bgImg.sprite = Round; bgImg.type = Image.Type.Sliced; bgImg.pixelsPerUnitMultiplier = 32f / 12f; bgImg.color = CInfoCard;
                    var hl = Get<HorizontalLayoutGroup>(containerR.gameObject);
                    hl.padding = new RectOffset(12, 14, 12, 12);
                    hl.spacing = 12f;
                    hl.childAlignment = TextAnchor.UpperLeft;
                    hl.childControlWidth = hl.childControlHeight = true;
                    hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                    Depth(bgImg, 1); }
                StrokeChild(containerR, CRim, radius: 12f);
                var numR = UiRect("Number", containerR, true);
                bool numFresh = _fresh;
                var numImg = Get<Image>(numR.gameObject);
                if (numFresh) { var nle = Get<LayoutElement>(numR.gameObject); nle.preferredWidth = nle.minWidth = nle.preferredHeight = nle.minHeight = 30f;
                    numImg.sprite = Round; numImg.color = CTeal; numImg.raycastTarget = false; Depth(numImg, 2); }
                // The number text is stretched over the whole 30 unit circle and kept on one line,
                // so it stays centred on the teal badge.
                var numTxt = Txt(numR, MatterContent.Bn(i + 1), 17f, Hex("08201a", 1f), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (numFresh) { Stretch(numTxt.rectTransform, 0f, 0f, 0f, 0f); numTxt.textWrappingMode = TextWrappingModes.NoWrap; }
                var bodyTxt = Txt(containerR, items[i], 19f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
                // Flex lets the body text take the remaining width and wrap inside it. The badge
                // stays at the top because the card aligns children UpperLeft.
                if (_fresh) { Flex(bodyTxt.gameObject, 1f); bodyTxt.lineSpacing = 18f; }
            }
        }
    }
}
