/*
 * Builds the lab's interactive UI widgets (topic cards, mode cards, pill buttons, a pause button,
 * switch rows and info rows) and the setters that repaint them when state changes. Each builder
 * creates its rect through UiRect and then reads _fresh to decide whether to apply sprite, layout
 * and colour-block setup. Where a widget has a click listener, it is added outside that check.
 * Builders return small holders (TabCard, Pill, SwitchRow, PauseButton) that keep the images and
 * texts the setters later recolour, and most builders call their setter once with false so a new
 * widget starts idle. Pause buttons are also collected in _pauseBtns, so one shared _paused flag
 * drives the icon and label of every one of them.
 */
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
using TorsaTra._SSC.Chemistry.Ch8.EnergyUse;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    public partial class EnergyUseLab : MonoBehaviour
    {
        // ---- A topic card: bg + glow + stroke + (title · tag stacked over
        // sub) + trailing chevron ---------------------------------------------
        // The glow and stroke are SIBLINGS inside the card surface, and the
        // tag sits as its own pill badge. Selected = CardActive fill with an
        // accent stroke and glow.
        private TabCard MakeTabCard(Transform parent, string title, string tag, string sub,
                                    UnityAction onClick)
        {
            RectTransform cardRt = UiRect("Tab Card", parent);
            // The card's _fresh value is captured right after its own UiRect because the glow,
            // stroke and text children created below read _fresh again, and the card-level layout
            // and button setup further down must still follow the card's value.
            var bareCard = _fresh;
            var cardBg   = Get<Image>(cardRt.gameObject);
            if (bareCard)
            {
                cardBg.sprite = Round;
                cardBg.type = Image.Type.Sliced;
                // The slice multiplier is 32 divided by the wanted corner radius, as the other
                // builders here note, so 32/14 ≈ 2.29 gives a 14px corner that matches the 14
                // passed to StrokeChild below.
                cardBg.pixelsPerUnitMultiplier = 32f / 14f;
                cardBg.color  = CardIdle;
                Depth(cardBg, 1);
            }

            RectTransform glowRt = UiRect("Glow", cardRt);
            var bareGlow = _fresh;
            var glow     = Get<Image>(glowRt.gameObject);
            if (bareGlow)
            {
                Stretch(glowRt, 1, 1, 1, 1);
                // Must not join the HLG flow: on a fresh card it ran second
                // and claimed 132px of a 141px row, which squeezed the ~515px
                // minimum Text column to 5px — wrapping the title per letter
                // and collapsing every card.
                Get<LayoutElement>(glowRt.gameObject).ignoreLayout = true;
                glow.sprite = CardGlow;          // full-card radial TINT
                glow.type   = Image.Type.Simple;
                // SetTabOn only toggles the glow's enabled flag and never its colour, so the
                // accent set here is the glow's only tint.
                glow.color  = CAccent;           // shown only while selected
                glow.raycastTarget = false;
            }

            // The stroke Image is kept in the TabCard so SetTabOn can swap it between CRim and
            // CAccent.
            var stroke = StrokeChild(cardRt, CRim, 14f);

            if (bareCard)
            {
                var cardHlg = Get<HorizontalLayoutGroup>(cardRt.gameObject);
                // Padding is 14 left, 12 right, 11 top and 12 bottom, with 10px between the text
                // column and the chevron. Children are sized by the group but not force-expanded,
                // so spare width goes only to children that ask for it.
                cardHlg.padding = new RectOffset(14, 12, 11, 12);
                cardHlg.spacing = 10f;
                cardHlg.childAlignment = TextAnchor.MiddleLeft;
                cardHlg.childControlWidth = cardHlg.childControlHeight = true;
                cardHlg.childForceExpandWidth = cardHlg.childForceExpandHeight = false;
            }

            // tag · title on one line, sub under it
            RectTransform colRt = VBox(cardRt, 5f, "Text Column");
            // Flex is applied to the column so that it, not the chevron, is the child meant to
            // take the card's spare width.
            if (_fresh) Flex(colRt.gameObject);
            RectTransform tagRow = HBox(colRt, 8f, TextAnchor.MiddleLeft, "Head");
            TextMeshProUGUI titleTxt = Txt(tagRow, title, 19, CInk, FontStyles.Bold,
                                           TextAlignmentOptions.MidlineLeft, "Title");
            // NoWrap keeps the title on one line beside the tag badge instead of wrapping inside
            // the Head row.
            if (_fresh) titleTxt.textWrappingMode = TextWrappingModes.NoWrap;
            // The badge starts with a white fill at 6% alpha, and SetTabOn restores the same
            // colour when a card is deselected.
            RectTransform tagBadge = SmallTag(tagRow, tag, CMuted, new Color(1f, 1f, 1f, 0.06f));
            TextMeshProUGUI subTxt = Txt(colRt, sub, 16, CMuted, FontStyles.Normal,
                                         TextAlignmentOptions.TopLeft, "Subtitle");

            // trailing chevron (accent on select)
            TextMeshProUGUI chevron = Txt(cardRt, ">", 24, CMuted, FontStyles.Bold,
                                          TextAlignmentOptions.Center, "Chevron");
            if (_fresh)
            {
                chevron.textWrappingMode = TextWrappingModes.NoWrap;
                LayoutElement chevLe = Get<LayoutElement>(chevron.gameObject);
                // A fixed 16px width with no flexible width keeps the chevron pinned at its own
                // size on the card's right edge.
                chevLe.minWidth = chevLe.preferredWidth = 16f;
                chevLe.flexibleWidth = 0f;
            }

            // Whole card is the tap target.
            Button btn = Get<Button>(cardRt.gameObject);
            if (bareCard)
            {
                // The card background is the button's target graphic, so hover and press tints
                // multiply the colour SetTabOn sets. With the 1.4 multiplier, hover works out to
                // about 1.12 × 1.4 ≈ 1.57 and press to 0.85 × 1.4 ≈ 1.19.
                btn.targetGraphic = cardBg;
                ColorBlock cb = btn.colors;
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cb.pressedColor     = new Color(0.85f, 0.85f, 0.9f);
                cb.colorMultiplier  = 1.4f;
                cb.fadeDuration     = 0.15f;
                btn.colors = cb;
                // Navigation mode None stops keyboard or gamepad navigation from moving the
                // selection onto the card.
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener and the AtomicCardFX component are attached on every call, not only
            // when bareCard is set.
            btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(cardRt.gameObject);

            // tagBg and tag come from the badge SmallTag built: its own Image and the label
            // created as its child.
            var tile = new TabCard
            {
                bg = cardBg, stroke = stroke, glow = glow,
                tagBg = tagBadge.GetComponent<Image>(),
                title = titleTxt, tag = tagBadge.GetComponentInChildren<TextMeshProUGUI>(),
                sub = subTxt, chevron = chevron,
            };
            // Painting the new tile as deselected gives it the idle colours before anything
            // selects it.
            SetTabOn(tile, false);
            return tile;
        }

        private static void SetTabOn(TabCard c, bool on)
        {
            // A card without a background is left untouched. Every other part is checked on its
            // own, so a missing piece is skipped rather than stopping the repaint.
            if (c == null || !c.bg) return;
            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke) c.stroke.color = on ? CAccent : CRim;
            if (c.glow) c.glow.enabled = on;     // full-card TINT in accent, OFF otherwise
            if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag) c.tag.color = on ? CAccent : CMuted;
            // When selected, the badge fill is the accent at 18% alpha; when idle, it goes back to
            // the white 6% that MakeTabCard passed to SmallTag.
            if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1f, 1f, 1f, 0.06f);
            if (c.title) c.title.color = on ? Color.white : CInk; // card ink flips white on selected
        }

        // Small pill badge with a bold label.
        private RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            RectTransform holder = UiRect("Tag", parent);
            // bare is captured before Txt adds the label child, so the label setup below keys off
            // the holder's own value.
            var bare = _fresh;
            var img = Get<Image>(holder.gameObject);
            if (bare)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / 10f;  // pill: 10px radius
                img.color  = bg;
                img.raycastTarget = false;
                var hg = Get<HorizontalLayoutGroup>(holder.gameObject);
                hg.childAlignment = TextAnchor.MiddleCenter;
                hg.padding = new RectOffset(9, 9, 2, 2);
                hg.childControlWidth = hg.childControlHeight = true;
                hg.childForceExpandWidth = hg.childForceExpandHeight = false;
                var le0 = Get<LayoutElement>(holder.gameObject);
                // A flexible width of 0 keeps the badge at its text width instead of growing
                // across the Head row.
                le0.flexibleWidth = 0f;
                le0.preferredHeight = le0.minHeight = 26;  // box around the 22 ink + 2 pad
            }

            TextMeshProUGUI label = Txt(holder, text, 14, fg, FontStyles.Bold,
                                        TextAlignmentOptions.Midline, "Text");
            if (bare)
            {
                label.textWrappingMode = TextWrappingModes.NoWrap;
                // Zero line spacing and a fixed 22px height keep the single-line label centred
                // inside the 26px pill.
                label.lineSpacing = 0f;
                LayoutElement le = Get<LayoutElement>(label.gameObject);
                le.preferredHeight = le.minHeight = 22;
            }

            return holder;
        }

        // ---- Mode switcher row (icon pill + label, the active mode takes the
        // accent stroke) ------------------------------------------------------
        private RectTransform ModeRow(Transform parent)
        {
            RectTransform row = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                var rowHg = row.GetComponent<HorizontalLayoutGroup>();
                // Forcing expansion on both axes makes the mode cards share the row width and fill
                // its height.
                rowHg.childForceExpandWidth = rowHg.childForceExpandHeight = true;
            }
            return row;
        }

        private Pill ModeCard(Transform parent, string text, int icon, UnityAction onClick)
        {
            RectTransform cardRt = UiRect("Mode Card", parent);
            var bareCard = _fresh;
            var bg = Get<Image>(cardRt.gameObject);
            if (bareCard)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 32f / 12f;  // 12px radius
                Flex(cardRt.gameObject);
                // The vertical group stacks the optional icon above the label, stretching both to
                // the card width but leaving each at its own height.
                var vlg = Get<VerticalLayoutGroup>(cardRt.gameObject);
                vlg.padding = new RectOffset(8, 8, 12, 12);
                vlg.spacing = 6f;
                vlg.childAlignment = TextAnchor.MiddleCenter;
                vlg.childControlWidth = vlg.childControlHeight = true;
                vlg.childForceExpandWidth = true;
                vlg.childForceExpandHeight = false;
                Depth(bg, 1);
            }

            var stroke = StrokeChild(cardRt, CRim, 12f);

            // A negative icon index builds a text-only mode card with no icon child.
            if (icon >= 0)
            {
                RectTransform iconRt = UiRect("Icon", cardRt);
                var bareIcon = _fresh;
                var img = Get<Image>(iconRt.gameObject);
                if (bareIcon)
                {
                    var le = Get<LayoutElement>(iconRt.gameObject);
                    // The icon gets a fixed 34px height, and preserveAspect keeps the glyph
                    // unstretched inside the full-width box the group gives it.
                    le.preferredHeight = le.minHeight = 34;
                    img.sprite = IconSprite(icon);
                    img.preserveAspect = true;
                    img.raycastTarget = false;
                }
            }

            TextMeshProUGUI label = Txt(cardRt, text, 17, CInk, FontStyles.Bold,
                                        TextAlignmentOptions.Center, "Text");

            Button btn = Get<Button>(cardRt.gameObject);
            if (bareCard)
            {
                btn.targetGraphic = bg;
                ColorBlock cb = btn.colors;
                cb.highlightedColor = new Color(1.10f, 1.10f, 1.15f);
                cb.pressedColor     = new Color(0.85f, 0.85f, 0.9f);
                cb.colorMultiplier  = 1.3f;
                cb.fadeDuration     = 0.15f;
                btn.colors = cb;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(cardRt.gameObject);

            // Style 3 falls to SetPillOn's default branch, so mode cards use the card colours:
            // CardIdle or CardActive fill, and CRim or CAccent stroke.
            var pill = new Pill { button = btn, fill = bg, stroke = stroke, label = label,
                                  group = Get<CanvasGroup>(cardRt.gameObject), style = 3 };
            SetPillOn(pill, false);
            return pill;
        }

        // ---- Pill button. style 0 = header (accent pill on cream),
        // style 1 = stage action button, any other style = card-coloured pill
        // with DARK ink that flips to CardActive + accent stroke + white ink
        // when selected.
        private Pill MakePill(Transform parent, string text, int style, UnityAction onClick, float size)
        {
            RectTransform btnRt = UiRect("Button", parent);
            var bareBtn = _fresh;
            var fill = Get<Image>(btnRt.gameObject);
            // For style 0 the radius is half of size × 1.25 + 18. For example, size 18 gives (22.5
            // + 18) × 0.5 = 20.25. Other styles use a fixed 10px. The same radius goes to
            // StrokeChild so the outline follows the fill's corners.
            float btnRadius = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (bareBtn)
            {
                fill.sprite = Round;
                fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 32f / btnRadius;
                // Only the stage action pill (style 1) gets a Depth call, here with 2 rather than
                // the 1 the cards use.
                if (style == 1) Depth(fill, 2);
            }

            var stroke = StrokeChild(btnRt, CLine, btnRadius);

            if (bareBtn)
            {
                var hg = Get<HorizontalLayoutGroup>(btnRt.gameObject);
                // Header pills get wider padding (16, 16, 9, 10) than the other styles (12, 12, 8,
                // 9).
                hg.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                hg.childAlignment = TextAnchor.MiddleCenter;
                hg.childControlWidth = hg.childControlHeight = true;
                hg.childForceExpandWidth = hg.childForceExpandHeight = false;
            }

            TextMeshProUGUI label = Txt(btnRt, text, size, CInk, FontStyles.Bold,
                                        TextAlignmentOptions.Center, "Text");
            if (bareBtn) label.textWrappingMode = TextWrappingModes.NoWrap;

            Button btn = Get<Button>(btnRt.gameObject);
            if (bareBtn)
            {
                btn.targetGraphic = fill;
                ColorBlock cb = btn.colors;
                cb.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                cb.pressedColor     = new Color(0.78f, 0.78f, 0.82f);
                // A white disabled tint leaves the fill colour unchanged when the button is not
                // interactable. SetPillDisabled does the dimming through the CanvasGroup alpha
                // instead.
                cb.disabledColor    = Color.white;
                cb.fadeDuration     = 0.08f;
                btn.colors = cb;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // A null onClick is allowed and simply builds a pill with no listener.
            if (onClick != null) btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(btnRt.gameObject);

            var pill = new Pill { button = btn, fill = fill, stroke = stroke, label = label,
                                  group = Get<CanvasGroup>(btnRt.gameObject), style = style };
            SetPillOn(pill, false);
            return pill;
        }

        private static void SetPillOn(Pill p, bool on)
        {
            // A pill counts as built once it has a fill. Each style then recolours fill, stroke
            // and label together.
            if (p == null || !p.fill) return;
            switch (p.style)
            {
                case 0: // header pill: tint accent when active
                    p.fill.color   = on ? CAccent : CCard;
                    p.stroke.color = on ? CAccent : CLine;
                    p.label.color  = on ? Color.white : CInk;
                    break;
                case 1: // stage action pill
                    p.fill.color   = on ? CAccent : CPanelCard;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color  = on ? Color.white : CStageInk;
                    break;
                default: // card pill: active fill + accent stroke when selected
                    p.fill.color   = on ? CardActive : CardIdle;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color  = on ? Color.white : CInk;
                    break;
            }
        }

        private static void SetPillText(Pill p, string text)
        {
            if (p == null || !p.label) return;
            // The text goes through P before it reaches the label, as the pause and switch labels
            // do.
            p.label.text = P(text);
        }

        private static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button) return;
            // interactable false stops clicks, and the 0.40 alpha on the CanvasGroup fades the
            // whole pill, including the stroke and label under its root.
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.40f : 1f;
        }

        // Pause pill: icon + label that flips between "থামান" and "চালان"
        // with the shared pause state.
        private void Pause(Transform parent)
        {
            RectTransform root = UiRect("Pause Button", parent);
            var bare = _fresh;
            Image btnImg = Get<Image>(root.gameObject);
            if (bare)
            {
                btnImg.sprite = Round;
                btnImg.type = Image.Type.Sliced;
                btnImg.pixelsPerUnitMultiplier = 32f / 12f;  // 12px radius
                btnImg.color = CPause;
                HorizontalLayoutGroup hg = Get<HorizontalLayoutGroup>(root.gameObject);
                hg.padding = new RectOffset(14, 14, 11, 11);
                hg.spacing = 10f;
                hg.childAlignment = TextAnchor.MiddleCenter;
                hg.childControlWidth = hg.childControlHeight = true;
                hg.childForceExpandWidth = hg.childForceExpandHeight = false;
                Depth(btnImg, 1);
            }

            // The 12px stroke matches the 12px corner radius set on the fill above.
            StrokeChild(root, CRim, 12f);

            RectTransform iconRt = UiRect("Icon", root);
            var bareIcon = _fresh;
            // The icon is given no sprite here. It only receives one when UpdatePauseUI runs.
            Image icon = Get<Image>(iconRt.gameObject);
            if (bareIcon)
            {
                LayoutElement icLe = Get<LayoutElement>(iconRt.gameObject);
                // 20px: the icon sprites are 96px tiles with the glyph inked
                // at a fraction of the tile, so a smaller box renders a glyph
                // too thin for the pill.
                icLe.preferredWidth = icLe.minWidth = icLe.preferredHeight = icLe.minHeight = 20;
                icon.preserveAspect = true;
                icon.raycastTarget = false;
            }

            // The label starts with the first of its two words whatever _paused holds.
            // UpdatePauseUI brings it in line with the flag.
            TextMeshProUGUI label = Txt(root, "থামান", 19, CInk, FontStyles.Bold,
                                        TextAlignmentOptions.Midline, "Text");
            if (_fresh) label.textWrappingMode = TextWrappingModes.NoWrap;

            Button btn = Get<Button>(root.gameObject);
            if (bare)
            {
                btn.targetGraphic = btnImg;
                ColorBlock cb = btn.colors;
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cb.colorMultiplier  = 1.3f;
                cb.fadeDuration     = 0.12f;
                btn.colors = cb;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Every pause button calls the same TogglePause, so pressing any one flips the state
            // for all.
            btn.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(root.gameObject);

            // Registering the icon and label lets UpdatePauseUI reach every pause button built so
            // far.
            _pauseBtns.Add(new PauseButton { icon = icon, label = label });
        }

        private void TogglePause()
        {
            // The flag flips first, so UpdatePauseUI paints every button from the new value.
            _paused = !_paused;
            UpdatePauseUI();
        }

        private void UpdatePauseUI()
        {
            // 96px painted icon tiles: 10 = pause, 11 = play.
            Sprite tick = PersistSprite("sprite_icon_pause",
                () => RadioactiveIcons.Paint(10, Color.white, 96));
            // Both sprites come from PersistSprite with one key per icon and a lambda that paints
            // the white 96px tile. Buttons show the pause glyph while running and the play glyph
            // while paused.
            Sprite play = PersistSprite("sprite_icon_play",
                () => RadioactiveIcons.Paint(11, Color.white, 96));
            foreach (PauseButton p in _pauseBtns)
            {
                // Unity's object truthiness skips entries whose icon or label has been destroyed.
                if (p.icon) p.icon.sprite = _paused ? play : tick;
                if (p.label) p.label.text = P(_paused ? "চালান" : "থামান");
            }
        }

        // ---- Switch row (label · state word · pill switch) --------------------
        private SwitchRow Switch(Transform parent, string text, UnityAction onClick)
        {
            RectTransform rowRt = UiRect("Switch Row", parent);
            // bareRow is captured before the label, track and knob children are created, so the
            // button setup further down still follows the row's own value.
            var bareRow = _fresh;
            var rowBg = Get<Image>(rowRt.gameObject);
            if (bareRow)
            {
                rowBg.sprite = Round;
                rowBg.type = Image.Type.Sliced;
                rowBg.pixelsPerUnitMultiplier = 32f / 12f;  // 12px radius
                rowBg.color  = CPanelCard;
                HorizontalLayoutGroup rowHg = Get<HorizontalLayoutGroup>(rowRt.gameObject);
                rowHg.padding = new RectOffset(14, 12, 10, 10);
                rowHg.spacing = 10f;
                rowHg.childAlignment = TextAnchor.MiddleLeft;
                rowHg.childControlWidth = rowHg.childControlHeight = true;
                rowHg.childForceExpandWidth = rowHg.childForceExpandHeight = false;
                Depth(rowBg, 1);
            }

            StrokeChild(rowRt, CRim, 12f);

            TextMeshProUGUI label = Txt(rowRt, text, 18f, CInk, FontStyles.Normal,
                                        TextAlignmentOptions.MidlineLeft, "Label");
            // Flex is applied to the label so it, rather than the state word or the track, is the
            // child meant to take the row's spare width.
            if (_fresh) Flex(label.gameObject);

            // The state word starts as the off word, and SetSwitch rewrites it together with its
            // colour.
            TextMeshProUGUI state = Txt(rowRt, "বন্ধ", 15f, CMuted, FontStyles.Bold,
                                        TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) state.textWrappingMode = TextWrappingModes.NoWrap;

            // pill track + round knob
            RectTransform trackRt = UiRect("Track", rowRt);
            var bareTrack = _fresh;
            Image track = Get<Image>(trackRt.gameObject);
            if (bareTrack)
            {
                LayoutElement le = Get<LayoutElement>(trackRt.gameObject);
                // The track is 46×26, and a radius of 13 on a 26px height gives fully round ends.
                le.preferredWidth = le.minWidth = 46;
                le.preferredHeight = le.minHeight = 26;
                track.sprite = Round;
                track.type = Image.Type.Sliced;
                track.pixelsPerUnitMultiplier = 32f / 13f;  // switch track: half its height
                track.raycastTarget = false;
            }

            RectTransform knobRt = UiRect("Knob", trackRt);
            var bareKnob = _fresh;
            Image knob = Get<Image>(knobRt.gameObject);
            if (bareKnob)
            {
                RectTransform knobTr = knobRt;
                RectTransform knobStretch = knobRt;
                // Both anchors sit at the track's left-middle, so the knob's anchoredPosition.x is
                // measured from the track's left edge, and y = 0 keeps it vertically centred.
                knobTr.anchorMin = knobStretch.anchorMax = new Vector2(0, 0.5f);
                knobRt.pivot = new Vector2(0.5f, 0.5f);
                // A 20px knob in a 26px-high track leaves 3px above and below it.
                knobRt.sizeDelta = new Vector2(20, 20);
                knob.sprite = Round;
                knob.color = Color.white;
                knob.raycastTarget = false;
            }

            Button btn = Get<Button>(rowRt.gameObject);
            if (bareRow)
            {
                // The row background is the button's target graphic, so the whole row, not just
                // the track, is the tap target that tints on press.
                btn.targetGraphic = rowBg;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            btn.onClick.AddListener(onClick);

            var row = new SwitchRow { track = track, knob = knobRt, state = state };
            // The new row starts in the off position and colours.
            SetSwitch(row, false);
            return row;
        }

        private static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || !s.track) return;
            // The on colour is also used for the state word below, so track and text change
            // together.
            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f);
            // Off puts the knob centre at 13, spanning 3 to 23. On puts it at 33, spanning 23 to
            // 43. Either way there is a 3px gap to the nearer end of the 46px track.
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            // A row without a state text still gets its track and knob updated before returning.
            if (!s.state) return;
            s.state.text  = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
        }

        // ---- Info row (dot, label, value) -------------------------------------
        private TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value,
                                        Color valueColor)
        {
            RectTransform rowRt = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");

            RectTransform dotRt = UiRect("Dot", rowRt);
            var bareDot = _fresh;
            Image d = Get<Image>(dotRt.gameObject);
            if (bareDot)
            {
                LayoutElement le = Get<LayoutElement>(dotRt.gameObject);
                // A dot colour with zero alpha gives the dot a size of 0, so passing a transparent
                // colour builds the row without a visible dot.
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = dot.a > 0 ? 12 : 0;
                d.sprite = Round;
                d.color = dot;
                d.raycastTarget = false;
            }

            TextMeshProUGUI labelTxt = Txt(rowRt, label, 18f, CInk, FontStyles.Normal,
                                           TextAlignmentOptions.MidlineLeft, "Label");
            // Flex is applied to the label so the bold value is pushed to the right end of the
            // row.
            if (_fresh) Flex(labelTxt.gameObject);

            TextMeshProUGUI valueTxt = Txt(rowRt, value, 18f, valueColor, FontStyles.Bold,
                                           TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) valueTxt.textWrappingMode = TextWrappingModes.NoWrap;

            // Only the value text is returned, so callers can update the value later, while the
            // dot and label stay as built.
            return valueTxt;
        }
    }
}
