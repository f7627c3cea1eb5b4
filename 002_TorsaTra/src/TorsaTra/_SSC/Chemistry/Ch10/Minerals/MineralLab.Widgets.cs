/*
 * Builds the lab's reusable UI widgets, such as selectable pills, mode cards, pause buttons,
 * toggle rows, info rows and numbered or example cards, under a given parent. Each builder gets a
 * rect from UiRect and applies one-time styling (sprite, layout group, button colours, sizes) only
 * when the fresh flag allows it, while click listeners and initial state setters run on every
 * call. Builders with an on/off state return a handle (Pill or SwitchRow) or record one in
 * _pauseBtns, and the static setters and UpdatePauseUI later recolour or relabel widgets through
 * those handles. Every pause button shares the one _paused flag, so toggling any of them updates
 * them all.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;

namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    public partial class MineralLab : MonoBehaviour
    {
        // ───────────────────────────────────────────────
        //  pills and cards

        /// <summary>Mode card — icon above a label, click to select.</summary>
        private Pill ModeCard(Transform parent, string text, int icon, UnityEngine.Events.UnityAction onClick)
        {
            // The fresh flag is copied right after UiRect so the later guards in this method all
            // test that same value, even after Txt or StrokeChild run.
            var tr = UiRect("Mode Card", parent);
            bool fresh = _fresh;
            var bg = Get<Image>(tr.gameObject);
            if (fresh)
            {
                // A multiplier of 32/12 matches the 12-unit radius given to the rim stroke below,
                // so fill and stroke corners line up.
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 32f / 12f;
                Flex(tr.gameObject, 1f);
                var vl = Get<VerticalLayoutGroup>(tr.gameObject);
                vl.padding = new RectOffset(8, 8, 12, 12); vl.spacing = 6f; vl.childAlignment = TextAnchor.MiddleCenter;
                vl.childControlWidth = vl.childControlHeight = true;
                // Children take the full card width but keep their own height, so the icon and
                // label stack tightly in the centre.
                vl.childForceExpandWidth = true; vl.childForceExpandHeight = false;   // centred column, hug the text
                Depth(bg, 1);
            }
            var st = StrokeChild(tr, CRim, 12f);
            // A negative icon index builds a text-only card with no Icon child.
            if (icon >= 0)
            {
                var ii = UiRect("Icon", tr);
                bool freshi2 = _fresh;
                var im = Get<Image>(ii.gameObject);
                if (freshi2)
                {
                    var le = Get<LayoutElement>(ii.gameObject); le.preferredHeight = le.minHeight = 34f;
                    im.sprite = IconSprite(icon); im.preserveAspect = true; im.raycastTarget = false;
                }
            }
            var lb = Txt(tr, text, 17f, CInk, FontStyles.Bold, TextAlignmentOptions.Center);
            var btn = Get<Button>(tr.gameObject);
            // Highlight channels above 1 combined with colorMultiplier 1.3 brighten the tint on
            // hover, while the pressed colour darkens it.
            if (fresh) { btn.targetGraphic = bg; var c2 = btn.colors; c2.highlightedColor = new Color(1.1f, 1.1f, 1.15f); c2.pressedColor = new Color(0.85f, 0.85f, 0.9f); c2.colorMultiplier = 1.3f; c2.fadeDuration = 0.15f; btn.colors = c2; btn.navigation = new Navigation { mode = Navigation.Mode.None }; }
            btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(tr.gameObject);
            // Style 3 matches neither case in SetPillOn, so mode cards use the default CardActive
            // / CardIdle colours.
            var p = new Pill { button = btn, fill = bg, stroke = st, label = lb, group = Get<CanvasGroup>(tr.gameObject), style = 3 };
            // Every card starts in the off state; the caller turns the selected one on.
            SetPillOn(p, false);
            return p;
        }

        private Pill MakePill(Transform parent, string text, int style, UnityEngine.Events.UnityAction onClick, float size = 16f)
        {
            // style: 0 = selection button (tinted with stroke)   1 = compact dark tag pill
            var tr = UiRect("Button", parent);
            bool fresh = _fresh;
            var bg = Get<Image>(tr.gameObject);
            // Style 0 rounds to half an estimated pill height: with the default size 16 the radius
            // is (16 × 1.25 + 18) × 0.5 = 19, while style 1 always uses 10.
            float radius = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (fresh)
            {
                // The multiplier scales inversely with the radius, e.g. 32/19 ≈ 1.68 for a default
                // style 0 pill and 32/10 = 3.2 for style 1, and the stroke below reuses the same
                // radius.
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 32f / radius;
                if (style == 1) Depth(bg, 2);
            }
            var st = StrokeChild(tr, CLine, radius);
            if (fresh)
            {
                var hl = Get<HorizontalLayoutGroup>(tr.gameObject);
                hl.padding = style == 0 ? new RectOffset(16, 16, 9, 10) : new RectOffset(12, 12, 8, 9);
                hl.childAlignment = TextAnchor.MiddleCenter; hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }
            var lb = Txt(tr, text, size, CInk, FontStyles.Bold, TextAlignmentOptions.Center);
            // NoWrap keeps a pill label on one line so the horizontal layout sizes the pill to the
            // text.
            if (fresh) lb.textWrappingMode = TextWrappingModes.NoWrap;
            var btn = Get<Button>(tr.gameObject);
            if (fresh)
            {
                btn.targetGraphic = bg;
                // disabledColor stays white because disabling is shown through the CanvasGroup
                // alpha in SetPillDisabled, not through the button tint.
                var c = btn.colors; c.highlightedColor = new Color(0.92f, 0.92f, 0.95f); c.pressedColor = new Color(0.78f, 0.78f, 0.82f); c.disabledColor = Color.white; c.fadeDuration = 0.08f; btn.colors = c;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // A null onClick gives a pill with no listener, which suits a tag that is only
            // displayed.
            if (onClick != null) btn.onClick.AddListener(onClick);
            Get<AtomicCardFX>(tr.gameObject);
            var p = new Pill { button = btn, fill = bg, stroke = st, label = lb, group = Get<CanvasGroup>(tr.gameObject), style = style };
            SetPillOn(p, false);
            return p;
        }

        /// <summary>
        /// Recolours fill, stroke and label together by style: 0 and 1 use their own idle palettes
        /// and any other style falls to the default branch, while every style turns the fill
        /// accent-coloured or CardActive and the label white when on.
        /// </summary>
        private static void SetPillOn(Pill p, bool on)
        {
            // Unity's object truth test also fails for a destroyed Image, so a pill whose fill is
            // gone is skipped rather than throwing.
            if (p == null || !p.fill) return;
            switch (p.style)
            {
                case 0: p.fill.color = on ? CAccent : CCard; p.stroke.color = on ? CAccent : CLine; p.label.color = on ? Color.white : CInk; break;
                case 1: p.fill.color = on ? CAccent : CPanelCard; p.stroke.color = on ? CAccent : CRim; p.label.color = on ? Color.white : CStageInk; break;
                default: p.fill.color = on ? CardActive : CardIdle; p.stroke.color = on ? CAccent : CRim; p.label.color = on ? Color.white : CInk; break;
            }
        }

        /// <summary>
        /// Routes the text through P before assigning, the same way the pause and switch labels are
        /// set.
        /// </summary>
        private static void SetPillText(Pill p, string text)
        {
            if (p == null || !p.label) return;
            p.label.text = P(text);
        }

        /// <summary>
        /// Disabling both blocks clicks and fades the whole pill to 40% opacity through its
        /// CanvasGroup; re-enabling restores full opacity.
        /// </summary>
        private static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button) return;
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.4f : 1f;
        }

        private void Pause(Transform parent)
        {
            var tr = UiRect("Pause Button", parent);
            bool fresh = _fresh;
            var bg = Get<Image>(tr.gameObject);
            if (fresh)
            {
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 32f / 12f;
                bg.color = CPause;
                var hl = Get<HorizontalLayoutGroup>(tr.gameObject);
                hl.padding = new RectOffset(14, 14, 11, 11); hl.spacing = 10f; hl.childAlignment = TextAnchor.MiddleCenter;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                Depth(bg, 1);
            }
            // The stroke's return value is not kept because the pause button's colours never
            // change after creation.
            StrokeChild(tr, CRim, 12f);
            var ii = UiRect("Icon", tr);
            bool freshi = _fresh;
            var im = Get<Image>(ii.gameObject);
            // The icon is only sized here and gets no sprite; its sprite is assigned by
            // UpdatePauseUI.
            if (freshi)
            {
                var le = Get<LayoutElement>(ii.gameObject); le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 20f;
                im.preserveAspect = true;
                im.raycastTarget = false;
            }
            // The label starts with the same text UpdatePauseUI shows while not paused.
            var lb = Txt(tr, "থামান", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.Midline);
            if (_fresh) lb.textWrappingMode = TextWrappingModes.NoWrap;
            var btn = Get<Button>(tr.gameObject);
            if (fresh)
            {
                btn.targetGraphic = bg;
                var c = btn.colors; c.highlightedColor = new Color(1.12f, 1.12f, 1.15f); c.colorMultiplier = 1.3f; c.fadeDuration = 0.12f; btn.colors = c;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            btn.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(tr.gameObject);
            // Registering the icon and label lets UpdatePauseUI keep every pause button on screen
            // consistent with _paused.
            _pauseBtns.Add(new PauseButton { icon = im, label = lb });
        }

        /// <summary>
        /// Flips the shared pause flag and refreshes all registered pause buttons in one step.
        /// </summary>
        private void TogglePause()
        {
            _paused = !_paused;
            UpdatePauseUI();
        }

        private void UpdatePauseUI()
        {
            // Both sprites are requested on each refresh, using keys sprite_icon_pause and
            // sprite_icon_play with a painter callback for each.
            var pauseSprite = PersistSprite("sprite_icon_pause", () => RadioactiveIcons.Paint(10, Color.white)); // Pause icon
            var playSprite = PersistSprite("sprite_icon_play", () => RadioactiveIcons.Paint(11, Color.white));   // Play icon

            // While paused the buttons offer to resume, so they show the play icon and the resume
            // label, and the pause icon and pause label otherwise; a destroyed icon or label is
            // skipped.
            foreach (var pb in _pauseBtns)
            {
                if (pb.icon)
                    pb.icon.sprite = _paused ? playSprite : pauseSprite;
                if (pb.label)
                    pb.label.text = P(_paused ? "চালান" : "থামান");
            }
        }

        private SwitchRow Switch(Transform parent, string text, UnityEngine.Events.UnityAction onClick)
        {
            var tr = UiRect("Switch Row", parent);
            bool fresh = _fresh;
            var bg = Get<Image>(tr.gameObject);
            if (fresh)
            {
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 32f / 12f;
                bg.color = CPanelCard;
                var hl = Get<HorizontalLayoutGroup>(tr.gameObject);
                hl.padding = new RectOffset(14, 12, 10, 10); hl.spacing = 10f; hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                Depth(bg, 1);
            }
            StrokeChild(tr, CRim, 12f);
            var lb = Txt(tr, text, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            // Flex is applied to the label only, not to the state text or track, which stay at
            // their own sizes.
            if (_fresh) Flex(lb.gameObject);
            var st = Txt(tr, "বন্ধ", 15f, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) st.textWrappingMode = TextWrappingModes.NoWrap;

            var track = UiRect("Track", tr);
            bool freshs = _fresh;
            var trImg = Get<Image>(track.gameObject);
            if (freshs)
            {
                // The track is fixed at 46 × 26, and the 20 × 20 knob inside it leaves a 3-unit
                // margin above and below.
                var le = Get<LayoutElement>(track.gameObject); le.preferredWidth = le.minWidth = 46f; le.preferredHeight = le.minHeight = 26f;
                trImg.sprite = Round; trImg.type = Image.Type.Sliced; trImg.pixelsPerUnitMultiplier = 32f / 13f;
                trImg.raycastTarget = false;
            }

            var knob = UiRect("Knob", track);
            bool freshk = _fresh;
            var kn = Get<Image>(knob.gameObject);
            if (freshk)
            {
                // Anchoring the knob to the track's left-middle point makes its anchoredPosition x
                // a distance from the track's left edge, which SetSwitch relies on.
                knob.anchorMin = knob.anchorMax = new Vector2(0f, 0.5f); knob.pivot = new Vector2(0.5f, 0.5f);
                knob.sizeDelta = new Vector2(20f, 20f);
                kn.sprite = Round; kn.color = Color.white; kn.raycastTarget = false;
            }

            var btn = Get<Button>(tr.gameObject);
            if (fresh)
            {
                btn.targetGraphic = bg;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The row only reports the click; the caller decides the new state and shows it with
            // SetSwitch.
            btn.onClick.AddListener(onClick);
            // The row handle keeps only the parts SetSwitch changes: the track image, the knob
            // rect and the state text.
            var row = new SwitchRow { track = trImg, knob = knob, state = st };
            SetSwitch(row, false);
            return row;
        }

        /// <summary>
        /// Moves the knob and recolours track and state text to show on or off; a row whose track
        /// is gone is ignored.
        /// </summary>
        private static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || !s.track) return;
            s.track.color = on ? Hex("2fbf71") : Hex("3a3f55");
            // With a 46-wide track and 20-wide knob centred at x: off at 13 spans 3–23 and on at
            // 33 spans 23–43, leaving 3 units at either end.
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            if (s.state)
            {
                s.state.text = P(on ? "চালু" : "বন্ধ");
                // When on, the state text takes the same Hex colour as the track, so the word and
                // the track change together.
                s.state.color = on ? Hex("2fbf71") : CMuted;
            }
        }

        /// <summary>
        /// Builds a dot, a label and a bold right-aligned value in one row and returns the value
        /// text so the caller can update it later.
        /// </summary>
        private TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");
            var d = UiRect("Dot", row);
            bool fresh = _fresh;
            var di = Get<Image>(d.gameObject);
            if (fresh)
            {
                // A fully transparent dot colour gives the dot zero size, which leaves a row with
                // no visible marker.
                var le = Get<LayoutElement>(d.gameObject); le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = dot.a > 0f ? 12f : 0f;
                di.sprite = Round; di.color = dot; di.raycastTarget = false;
            }
            var l = Txt(row, label, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(l.gameObject);
            var v = Txt(row, value, 18f, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) v.textWrappingMode = TextWrappingModes.NoWrap;
            return v;
        }

        private void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            var wrap = UiRect("Info Header", parent);
            // The header is a vertical stack of a top row (eyebrow and tag) above a larger title.
            if (_fresh) VLayout(wrap, 6f, new RectOffset(4, 4, 6, 2)).childAlignment = TextAnchor.UpperLeft;
            var row = HBox(wrap, 8f, TextAnchor.MiddleLeft, "Top");
            var ey = Txt(row, eyebrow, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Eyebrow");
            if (_fresh) Flex(ey.gameObject);
            // The tag is placed after the eyebrow in the same row, with a faint white background
            // at 7% alpha.
            SmallTag(row, tag, CMuted, new Color(1f, 1f, 1f, 0.07f));
            var t = Txt(wrap, title, 27f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) t.lineSpacing = 18f;
        }

        /// <summary>
        /// Builds one card per item, each with a circular number badge and wrapping text; an empty
        /// array builds nothing.
        /// </summary>
        private void PointCards(Transform parent, string[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                var card = UiRect("Point Card", parent);
                bool fresh = _fresh;
                var bg = Get<Image>(card.gameObject);
                if (fresh)
                {
                    bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 32f / 12f;
                    bg.color = CInfoCard;
                    var hl = Get<HorizontalLayoutGroup>(card.gameObject);
                    hl.padding = new RectOffset(12, 14, 12, 12); hl.spacing = 12f; hl.childAlignment = TextAnchor.UpperLeft;
                    hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                    Depth(bg, 1);
                }
                StrokeChild(card, CRim, 12f);
                // number badge
                var nb = UiRect("Number", card);
                bool fb = _fresh;
                var nbg = Get<Image>(nb.gameObject);
                if (fb)
                {
                    var le = Get<LayoutElement>(nb.gameObject); le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 30f;
                    nbg.sprite = Round; nbg.color = CTeal; nbg.raycastTarget = false;
                    Depth(nbg, 2);
                }
                // The badge passes i + 1 to Bn, so the first item is numbered 1.
                var nt = Txt(nb, MineralContent.Bn(i + 1), 17f, Hex("08201a"), FontStyles.Bold, TextAlignmentOptions.Center);
                if (fb)
                {
                    // The number text fills the 30 × 30 badge so the centre alignment centres it
                    // in the circle.
                    Stretch(nt.rectTransform);
                    nt.textWrappingMode = TextWrappingModes.NoWrap;
                }
                var l = Txt(card, items[i], 19f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft);
                if (_fresh)
                {
                    Flex(l.gameObject);
                    l.lineSpacing = 18f;
                }
            }
        }

        private void ExampleCards(Transform parent, MineralContent.Example[] list)
        {
            // section title
            var head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Examples Header");
            // The header row is padded 8 units on top to set it apart from the content above.
            if (_fresh) head.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(4, 4, 8, 0);
            var bulb = UiRect("Bulb", head);
            bool fbb = _fresh;
            var bi = Get<Image>(bulb.gameObject);
            if (fbb)
            {
                var le = Get<LayoutElement>(bulb.gameObject); le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 26f;
                bi.sprite = IconSprite(9); bi.preserveAspect = true; bi.raycastTarget = false;
            }
            var ht = Txt(head, "বাস্তব জীবনে মিলিয়ে দেখুন", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(ht.gameObject);
            // The count is built from list.Length, so an empty list still produces the header,
            // showing 0, but no cards.
            Txt(head, MineralContent.Bn(list.Length) + "টি উদাহরণ", 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Count");

            foreach (var e in list)
            {
                var card = UiRect("Example Card", parent);
                bool fresh = _fresh;
                var bg = Get<Image>(card.gameObject);
                if (fresh)
                {
                    // Example cards use a 14-unit radius, hence 32/14 here and 14 for the stroke.
                    bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 32f / 14f;
                    bg.color = CInfoCard;
                    var hl = Get<HorizontalLayoutGroup>(card.gameObject);
                    hl.padding = new RectOffset(14, 14, 14, 14); hl.spacing = 12f; hl.childAlignment = TextAnchor.UpperLeft;
                    hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                    Depth(bg, 1);
                }
                StrokeChild(card, CRim, 14f);

                var icon = UiRect("Icon", card);
                bool fi = _fresh;
                var im = Get<Image>(icon.gameObject);
                if (fi)
                {
                    var le = Get<LayoutElement>(icon.gameObject); le.minHeight = le.preferredHeight = 48f; le.preferredWidth = le.minWidth = 48f;
                    // A flexible width of 0 holds the icon at 48 × 48 so the text column absorbs
                    // any extra width.
                    le.flexibleWidth = 0f;
                    im.sprite = IconSprite(e.icon); im.preserveAspect = true; im.raycastTarget = false;
                }

                var col = VBox(card, 6f, "Text Column");
                if (_fresh) Flex(col.gameObject);
                var titleRow = HBox(col, 8f, TextAnchor.MiddleLeft, "Title Row");
                var et = Txt(titleRow, e.title, 20f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh) { Flex(et.gameObject); et.lineSpacing = 14f; }
                // The tag uses CTeal for text and a 14% fade of the same colour for its
                // background, so they always match.
                SmallTag(titleRow, e.tag, CTeal, Fade(CTeal, 0.14f));
                var body = Txt(col, e.body, 17f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) body.lineSpacing = 16f;
            }
        }

        /// <summary>
        /// Wraps Txt for top-left body text with normal style and 16 units of line spacing,
        /// returning it so the caller can change the text later.
        /// </summary>
        private TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c, string objName = "Text")
        {
            var m = Txt(parent, text, size, c, FontStyles.Normal, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) m.lineSpacing = 16f;
            return m;
        }
    }
}
