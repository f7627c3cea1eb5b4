/*
 * Builds the lab's small UI controls and switches their visual states. Each builder asks UiRect
 * for a wrapper and applies sprite, layout and button styling only while _fresh is set, but adds
 * the outline, text and click wiring on every call. Builders hand back lightweight handles (Pill,
 * SwitchRow) or a text component, which static setters later recolour, relabel or disable without
 * touching layout. Pause buttons are recorded in the shared _pauseBtns list so that TogglePause
 * and UpdatePauseUI can flip every one of them on the shared _paused flag.
 */
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch5.Bonding
{
    public partial class BondingLab : MonoBehaviour
    {
        // Small rounded tag with a centred label.
        private RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            // _fresh is read once into f right after the wrapper is made, because the field is
            // read again after the child text is created; f keeps the styling decision tied to
            // this wrapper.
            RectTransform wrap = UiRect("Tag", parent, true);
            bool f = _fresh;
            Image bg2 = Get<Image>(wrap.gameObject);
            if (f)
            {
                // A larger pixelsPerUnitMultiplier draws sliced corners smaller; 3.2 is what the
                // 32/radius rule used elsewhere gives for a radius of 10. Raycasts are off so the
                // tag never catches clicks.
                bg2.sprite = Round; bg2.type = Image.Type.Sliced; bg2.pixelsPerUnitMultiplier = 3.2f;
                bg2.color = bg; bg2.raycastTarget = false;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(wrap.gameObject);
                h.childAlignment = TextAnchor.MiddleCenter;
                h.padding = new RectOffset(9, 9, 2, 2);
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                LayoutElement le = Get<LayoutElement>(wrap.gameObject);
                // flexibleWidth 0 keeps the tag at its text width inside a row, and the fixed 26
                // height fits the 22-high text plus 2 + 2 vertical padding.
                le.flexibleWidth = 0f; le.preferredHeight = le.minHeight = 26f;
            }
            TextMeshProUGUI bn = Txt(wrap, text, 14f, fg, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            // No wrapping keeps the tag on one line, so it grows in width with its text.
            if (f) { bn.textWrappingMode = TextWrappingModes.NoWrap; bn.lineSpacing = 0f; LayoutElement lb = Get<LayoutElement>(bn.gameObject); lb.preferredHeight = lb.minHeight = 22f; }
            return wrap;
        }

        // Row holding the mode cards; children expand to share the width.
        private RectTransform ModeRow(Transform parent)
        {
            RectTransform row = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh)
            {
                // The layout group added by HBox is looked up here, and GetComponent returns null
                // if it is absent. Forcing expansion on both axes gives every card an equal share
                // of the width and the full row height.
                HorizontalLayoutGroup hg = row.GetComponent<HorizontalLayoutGroup>();
                hg.childForceExpandWidth = true;
                hg.childForceExpandHeight = true;
            }
            return row;
        }

        private Pill ModeCard(Transform parent, string text, int icon, UnityAction onClick)
        {
            RectTransform wrap = UiRect("Mode Card", parent, true);
            bool f = _fresh;
            Image bg = Get<Image>(wrap.gameObject);
            if (f)
            {
            bg.sprite = Round; bg.type = Image.Type.Sliced;
            // 32/12 gives the 12-unit corner radius that is also passed to StrokeChild below, so
            // the outline follows the fill.
            bg.pixelsPerUnitMultiplier = 32f / 12f;
            Flex(wrap.gameObject, 1f);
            VerticalLayoutGroup wl = Get<VerticalLayoutGroup>(wrap.gameObject);
            wl.padding = new RectOffset(8, 8, 12, 12);
            wl.spacing = 6f; wl.childAlignment = TextAnchor.MiddleCenter;
            wl.childControlWidth = wl.childControlHeight = true;
            wl.childForceExpandWidth = true; wl.childForceExpandHeight = false;
            Depth(bg, 1);
            }
            // Grey outline.
            Image stroke = StrokeChild(wrap, CRim, 12f);
            // A negative icon index skips the icon row, leaving the card with only its label.
            if (icon >= 0)
            {
                RectTransform fig = UiRect("Icon", wrap, true);
                bool f2 = _fresh;
                Image img = Get<Image>(fig.gameObject);
                // The icon has its own fresh flag, so its sprite and size are set only when this
                // child was just created.
                if (f2) { LayoutElement fl = Get<LayoutElement>(fig.gameObject); fl.preferredHeight = fl.minHeight = 34f; img.sprite = IconSprite(icon); img.preserveAspect = true; img.raycastTarget = false; }
            }
            TextMeshProUGUI label = Txt(wrap, text, 17f, CInk,
                FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            Button btn = Get<Button>(wrap.gameObject);
            if (f)
            {
                btn.targetGraphic = bg;
                // Press/hover feedback: highlight brighten + pressed tint.
                ColorBlock cb1 = btn.colors;
                // Highlight channels above 1, together with colorMultiplier 1.3, make the card
                // brighter on hover rather than only darker. The pressed colour stays below 1 so a
                // press dims it.
                cb1.highlightedColor = new Color(1.1f, 1.1f, 1.15f);
                cb1.pressedColor = new Color(0.85f, 0.85f, 0.9f);
                cb1.colorMultiplier = 1.3f; cb1.fadeDuration = 0.15f;
                btn.colors = cb1;
                // Navigation is off so keyboard or gamepad focus never moves onto the card.
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            btn.onClick.AddListener(onClick);

            Get<AtomicCardFX>(wrap.gameObject); // hover-lift + press pop on the mode card
            // style 3 falls to the default branch of SetPillOn, so mode cards use the CardIdle /
            // CardActive fills.
            Pill p = new Pill { button = btn, fill = bg, stroke = stroke, label = label, group = Get<CanvasGroup>(wrap.gameObject), style = 3 };
            // Each new handle starts in its off colours, and the caller turns the chosen one on.
            SetPillOn(p, false);
            return p;
        }

        // Local pill factory.
        private Pill MakePill(Transform parent, string text, int style, UnityAction onClick, float size)
        {
            RectTransform wrap = UiRect("Button", parent, true);
            bool f = _fresh;
            Image bg = Get<Image>(wrap.gameObject);
            // Style 0 scales the corner radius with the font size: size 16 gives (16 × 1.25 + 18)
            // × 0.5 = 19. Every other style uses a fixed 10.
            float radius = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (f)
            {
                bg.sprite = Round; bg.type = Image.Type.Sliced;
                // For the size-16 case, 32 / 19 ≈ 1.68. For radius 10 the multiplier is 3.2, so
                // the corners are drawn tighter.
                bg.pixelsPerUnitMultiplier = 32f / radius;
                // Only style 1 gets the deeper shadow.
                if (style == 1) Depth(bg, 2);
            }
            // Grey outline on all variants.
            Image stroke = StrokeChild(wrap, CLine, radius);
            if (f)
            {
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(wrap.gameObject);
                h.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
            }
            TextMeshProUGUI label = Txt(wrap, text, size, CInk,
                FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            if (f) { label.textWrappingMode = TextWrappingModes.NoWrap; }
            Button btn = Get<Button>(wrap.gameObject);
            if (f)
            {
                btn.targetGraphic = bg;
                // Press/hover feedback: highlight brighten + pressed tint.
                ColorBlock cb = btn.colors;
                cb.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                cb.pressedColor = new Color(0.75f, 0.75f, 0.82f);
                // A white disabled colour leaves the fill untinted. SetPillDisabled shows the
                // disabled state through CanvasGroup alpha instead.
                cb.disabledColor = Color.white;
                cb.fadeDuration = 0.08f;
                btn.colors = cb;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // onClick may be null, and then this method attaches no handler.
            if (onClick != null) btn.onClick.AddListener(onClick);

            Get<AtomicCardFX>(wrap.gameObject); // hover-lift + press pop on toggle/button pills
            Pill p = new Pill { button = btn, fill = bg, stroke = stroke, label = label, group = Get<CanvasGroup>(wrap.gameObject), style = style };
            SetPillOn(p, false);
            return p;
        }

        private static void SetPillOn(Pill p, bool on)
        {
            // Unity's bool test on fill also returns early for a destroyed image. stroke and label
            // are not checked, so the handle must come from one of these factories, which set all
            // three.
            if (p == null || !p.fill) return;
            // Off colours differ per style, while on always uses CAccent for the outline and white
            // for the label. The fill uses CAccent for styles 0 and 1 and CardActive for the
            // others.
            switch (p.style)
            {
                case 0: // primary
                    p.fill.color = on ? CAccent : CCard;
                    p.stroke.color = on ? CAccent : CLine;
                    p.label.color = on ? Color.white : CInk;
                    break;
                case 1: // panel-coloured
                    p.fill.color = on ? CAccent : CPanelCard;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CStageInk;
                    break;
                default: // chip / mode card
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

        private static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button) return;
            // The button stops taking clicks, and the CanvasGroup fades the whole pill, outline
            // and label included, to 40% opacity. group is assumed set, which both pill factories
            // do.
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.4f : 1f;
        }

        // Pause button: icon + word, toggles the paused state.
        private void Pause(Transform parent)
        {
            RectTransform pb = UiRect("Pause Button", parent, true);
            bool del = _fresh;
            Image bg = Get<Image>(pb.gameObject);
            if (del)
            {
                // Corner radius 12 (32/12) matches the outline radius passed to StrokeChild below.
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 32f / 12f;
                bg.color = CPause;
                Depth(bg, 1);
                HorizontalLayoutGroup pl = Get<HorizontalLayoutGroup>(pb.gameObject);
                pl.padding = new RectOffset(14, 14, 11, 11); pl.spacing = 10f;
                pl.childAlignment = TextAnchor.MiddleCenter;
                pl.childControlWidth = pl.childControlHeight = true;
                pl.childForceExpandWidth = pl.childForceExpandHeight = false;
            }
            StrokeChild(pb, CRim, 12f);
            RectTransform figure = UiRect("Icon", pb, true);
            bool f = _fresh;
            Image icon = Get<Image>(figure.gameObject);
            if (f)
            {
                LayoutElement il = Get<LayoutElement>(figure.gameObject);
                il.minWidth = il.preferredWidth = il.preferredHeight = il.minHeight = 20f;
                // No sprite is assigned here; the icon stays empty until UpdatePauseUI sets the
                // pause or play sprite.
                icon.preserveAspect = true;
                icon.raycastTarget = false;
            }
            TextMeshProUGUI label = Txt(pb, "থামান", 19f, CInk,
                FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            // This reads the shared field as it stands after the label was created, not del or f.
            if (_fresh)
            {
                label.textWrappingMode = TextWrappingModes.NoWrap;
            }
            Button btn = Get<Button>(pb.gameObject);
            if (del)
            {
                btn.targetGraphic = bg;
                ColorBlock cb = btn.colors;
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cb.colorMultiplier = 1.3f; cb.fadeDuration = 0.12f;
                btn.colors = cb;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Removing TogglePause before adding it leaves exactly one registration when an
            // existing button is rebuilt, so one click flips the state once.
            btn.onClick.RemoveListener(TogglePause);
            btn.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(pb.gameObject);
            // Each call appends an entry, so UpdatePauseUI refreshes every pause button built so
            // far.
            _pauseBtns.Add(new PauseButton { icon = icon, label = label });
        }

        private void TogglePause()
        {
            // The shared flag flips first and then every registered button is redrawn from it.
            _paused = !_paused;
            UpdatePauseUI();
        }

        private void UpdatePauseUI()
        {
            // Both sprites are fetched through PersistSprite by key, with a painting callback,
            // each time this runs and before the loop.
            Sprite pauseSp = PersistSprite("sprite_icon_pause",
                () => TorsaTra._SSC.Chemistry.Ch3.Radioactive.RadioactiveIcons.Paint(10, Color.white, 96), 0f);
            Sprite playSp = PersistSprite("sprite_icon_play",
                () => TorsaTra._SSC.Chemistry.Ch3.Radioactive.RadioactiveIcons.Paint(11, Color.white, 96), 0f);
            foreach (PauseButton pb in _pauseBtns)
            {
                // The Unity bool checks skip entries whose icon or label has been destroyed. While
                // paused, the icon shows the play sprite and the label shows the resume word.
                if (pb.icon) pb.icon.sprite = _paused ? playSp : pauseSp;
                if (pb.label) pb.label.text = P(_paused ? "চালান" : "থামান");
            }
        }

        private SwitchRow Switch(Transform parent, string text, UnityAction onClick)
        {
            RectTransform row = UiRect("Switch Row", parent, true);
            bool f = _fresh;
            Image bg = Get<Image>(row.gameObject);
            if (f)
            {
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 32f / 12f;
                bg.color = CPanelCard;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(row.gameObject);
                h.padding = new RectOffset(14, 12, 10, 10); h.spacing = 10f;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(bg, 1); // light grey shadow
            }
            StrokeChild(row, CRim, 12f); // grey outline

            TextMeshProUGUI l = Txt(row, text, 18f, CInk,
                FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            // Flex 1 on the label takes the spare width, which pushes the state word and the track
            // to the right edge.
            if (_fresh) Flex(l.gameObject, 1f);
            TextMeshProUGUI state = Txt(row, "বন্ধ", 15f, CMuted,
                FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) state.textWrappingMode = TextWrappingModes.NoWrap;

            // 46x26 track, fully rounded.
            RectTransform tr = UiRect("Track", row, true);
            bool f2 = _fresh;
            Image track = Get<Image>(tr.gameObject);
            if (f2)
            {
                LayoutElement tl = Get<LayoutElement>(tr.gameObject);
                tl.preferredWidth = tl.minWidth = 46f; tl.preferredHeight = tl.minHeight = 26f;
                // The track is 46 × 26, and 32/13 gives a 13-unit radius (half the height), so
                // both ends are fully round.
                track.sprite = Round; track.type = Image.Type.Sliced; track.pixelsPerUnitMultiplier = 32f / 13f;
                track.raycastTarget = false;
            }
            RectTransform kr = UiRect("Knob", tr, true);
            bool f3 = _fresh;
            Image knob = Get<Image>(kr.gameObject);
            if (f3)
            {
                // The knob is anchored at the track's left edge and mid-height, so
                // anchoredPosition.x is the knob centre measured from the left. SetSwitch moves it
                // between 13 and 33.
                kr.anchorMin = kr.anchorMax = new Vector2(0f, 0.5f); kr.pivot = new Vector2(0.5f, 0.5f);
                kr.sizeDelta = new Vector2(20f, 20f);
                knob.sprite = Round; knob.color = Color.white; knob.raycastTarget = false;
            }
            Button btn = Get<Button>(row.gameObject);
            if (f) { btn.targetGraphic = bg; btn.navigation = new Navigation { mode = Navigation.Mode.None }; }
            // RemoveAllListeners clears every handler on a reused row, including ones added
            // elsewhere, before onClick is attached.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(onClick);

            SwitchRow s = new SwitchRow { track = track, knob = kr, state = state };
            // Each build shows the off state, so callers must call SetSwitch to show on.
            SetSwitch(s, false);
            return s;
        }

        private static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || !s.track) return;
            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f);
            // The 20-wide knob centred at 13 spans 3 to 23; at 33 it spans 23 to 43. That leaves a
            // 3-unit margin at either end of the 46-wide track, matching the (26 − 20) / 2 = 3
            // vertical margin.
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            // Only the track is required; a missing knob or state label is skipped on its own.
            if (!s.state) return;
            s.state.text = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
        }

        // Local info row: leading dot + label + right-aligned value.
        private TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value,
            Color valueColor)
        {
            RectTransform row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");
            RectTransform kel = UiRect("Dot", row, true);
            bool f = _fresh;
            Image kg = Get<Image>(kel.gameObject);
            if (f)
            {
                LayoutElement dl = Get<LayoutElement>(kel.gameObject);
                // A fully transparent dot gets size 0, so it takes no width in the row, though the
                // row's 8-unit spacing still applies.
                dl.minWidth = dl.preferredWidth = dl.minHeight = dl.preferredHeight = dot.a > 0f ? 12f : 0f;
                kg.sprite = Round; kg.color = dot; kg.raycastTarget = false;
            }
            TextMeshProUGUI l = Txt(row, label, 18f, CInk,
                FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(l.gameObject, 1f);
            TextMeshProUGUI vlabel = Txt(row, value, 18f, valueColor,
                FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) vlabel.textWrappingMode = TextWrappingModes.NoWrap;
            // The value label is returned so the caller can update the figure later without
            // rebuilding the row.
            return vlabel;
        }

        // Card header: eyebrow line, tag row and title.
        private void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            RectTransform head = UiRect("Info Header", parent, true);
            if (_fresh)
            {
                // VLayout returns the layout group, so alignment is set in the same expression.
                VLayout(head, 6f, new RectOffset(4, 4, 6, 2)).childAlignment = TextAnchor.UpperLeft;
            }
            TextMeshProUGUI eb = Txt(head, eyebrow, 16f, CAccent,
                FontStyles.Bold, TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh) eb.lineSpacing = 0f;
            RectTransform top = HBox(head, 8f, TextAnchor.MiddleLeft, "Top");
            // The tag gets a faint white background of 7% alpha behind muted text.
            SmallTag(top, tag, CMuted, new Color(1f, 1f, 1f, 0.07f));
            TextMeshProUGUI tt = Txt(head, title, 27f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) tt.lineSpacing = 18f;
        }

        // Numbered point cards: card, grey outline, round number badge.
        private void PointCards(Transform parent, string[] items)
        {
            // A null array throws on Length, and an empty one builds nothing. Each item becomes
            // one card, numbered in order.
            for (int i = 0; i < items.Length; i++)
            {
                RectTransform card = UiRect("Point Card", parent, true);
                bool f = _fresh;
                Image bg = Get<Image>(card.gameObject);
                if (f)
                {
                    bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 32f / 12f;
                    bg.color = CInfoCard;
                    HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(card.gameObject);
                    h.padding = new RectOffset(12, 14, 12, 12); h.spacing = 12f;
                    h.childAlignment = TextAnchor.UpperLeft;
                    h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
                    Depth(bg, 1); // light grey shadow
                }
                StrokeChild(card, CRim, 12f); // grey outline

                RectTransform circle = UiRect("Number", card, true);
                bool f2 = _fresh;
                Image dot = Get<Image>(circle.gameObject);
                if (f2)
                {
                    LayoutElement dl = Get<LayoutElement>(circle.gameObject);
                    dl.minWidth = dl.preferredWidth = dl.minHeight = dl.preferredHeight = 30f;
                    dot.sprite = Round; dot.color = CTeal; dot.raycastTarget = false;
                    // The number badge gets a deeper shadow than the card it sits on.
                    Depth(dot, 2);
                }
                // The 1-based position is passed through BondingContent.Bn to make the badge text.
                TextMeshProUGUI number = Txt(circle, BondingContent.Bn(i + 1),
                    17f, Hex("08201a", 1f), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                // The text is stretched over the whole 30 × 30 circle, so centred alignment puts
                // the number in its middle.
                if (f2) { Stretch(number.rectTransform, 0f, 0f, 0f, 0f); number.textWrappingMode = TextWrappingModes.NoWrap; }
                TextMeshProUGUI body = Txt(card, items[i], 19f, CInk,
                    FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
                // Flex 1 lets the body take all width left beside the fixed 30-unit badge, so long
                // points wrap inside the card.
                if (_fresh) { Flex(body.gameObject, 1f); body.lineSpacing = 18f; }
            }
        }
    }
}
