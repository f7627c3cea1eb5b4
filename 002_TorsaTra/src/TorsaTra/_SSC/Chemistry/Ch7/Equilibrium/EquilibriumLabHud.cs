/*
 * Builds the lab's HUD widgets: small tags, an equal-width mode selector, pill buttons,
 * pause/resume buttons, ON/OFF switch rows, label/value info rows, a section header and numbered
 * point cards. Each builder creates or reuses an object through UiRect, copies the _fresh flag for
 * that object, and applies sprites, layout and button colours only when that copy is true. Text,
 * click listeners and starting state are set on every call. The builders return small handles
 * (Pill, SwitchRow, PauseButton or the value text). The static setters and UpdatePauseUI then
 * recolour or relabel through these handles without walking the hierarchy again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;

namespace TorsaTra._SSC.Chemistry.Ch7.Equilibrium
{
    public partial class EquilibriumLab
    {
        /// <summary>
        /// Recolours every part of a tab card for the selected or idle state. Only bg is required,
        /// and each other part is updated only if it exists. When on, the tag background is the
        /// accent colour at 18% alpha; when off, it is a faint white at 6% alpha.
        /// </summary>
        private static void SetTabOn(TabCard c, bool on)
        {
            if (c == null || !c.bg) return;
            c.bg.color = on ? CardActive : CardIdle;
            if (c.stroke) c.stroke.color = on ? CAccent : CRim;
            if (c.glow) c.glow.enabled = on;
            if (c.chevron) c.chevron.color = on ? CAccent : CMuted;
            if (c.tag)  c.tag.color  = on ? CAccent : CMuted;
            if (c.tagBg) c.tagBg.color = on ? Fade(CAccent, 0.18f) : new Color(1f, 1f, 1f, 0.06f);
            if (c.title) c.title.color = on ? Color.white : CInk;
        }

        /// <summary>
        /// Creates a non-interactive rounded label chip that sizes to its text. The chip is fixed
        /// at 26 px high and its text at 22 px, and it has no flexible width, so a row of tags
        /// keeps each tag at its natural width.
        /// </summary>
        private RectTransform SmallTag(Transform parent, string text, Color fg, Color bg)
        {
            var pill = UiRect("Tag", parent);
            bool fresh = _fresh;
            var chip = Get<Image>(pill.gameObject);
            if (fresh)
            {
                chip.sprite = Round; chip.type = Image.Type.Sliced;
                // Uses the same 32/pad ratio as MakePill with a 10 px pad (32 / 10 = 3.2), so the
                // chip corners match the small pills.
                chip.pixelsPerUnitMultiplier = 3.2f;
                chip.color = bg; chip.raycastTarget = false;
                var h = Get<HorizontalLayoutGroup>(pill.gameObject);
                h.childAlignment = TextAnchor.MiddleCenter;
                h.padding = new RectOffset(9, 9, 2, 2);
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                var tle = Get<LayoutElement>(pill.gameObject);
                tle.flexibleWidth = 0f;
                tle.preferredHeight = tle.minHeight = 26f;
            }
            // Text is created outside the fresh check, so the label can be refreshed on a rebuild
            // while the chip styling stays untouched.
            var t = Txt(pill, text, 14f, fg, FontStyles.Bold,
                        TextAlignmentOptions.Midline, "Text");
            if (fresh)
            {
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.lineSpacing = 0f;
                var le = Get<LayoutElement>(t.gameObject);
                le.preferredHeight = le.minHeight = 22f;
            }
            return pill;
        }

        // ================================================================
        // Segmented mode control — connected, linear, equal segments
        // ================================================================

        private RectTransform ModeRow(Transform parent)
        {
            // Forcing children to expand lets the mode cards, each also given flexible width 1 in
            // ModeCard, split the row into equal segments.
            var row = HBox(parent, 8f, TextAnchor.UpperLeft, "Mode Row");
            if (_fresh) { var h = row.GetComponent<HorizontalLayoutGroup>(); h.childForceExpandWidth = true; h.childForceExpandHeight = true; }
            return row;
        }

        /// <summary>
        /// Builds one segment of the mode selector: a rounded card with an optional icon above a
        /// label. It returns a Pill with style 3, which SetPillOn handles through its default tab
        /// branch (CardActive/CardIdle).
        /// </summary>
        private Pill ModeCard(Transform parent, string text, int icon, UnityEngine.Events.UnityAction onClick)
        {
            var pill = UiRect("Mode Card", parent);
            bool fresh = _fresh;
            var img = Get<Image>(pill.gameObject);
            if (fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                // 2.6666667 is 32 / 12, which matches the 12 px corner radius passed to
                // StrokeChild below, so fill and ring curve together.
                img.pixelsPerUnitMultiplier = 2.6666667f;
                Flex(pill.gameObject, 1f);
                var col = Get<VerticalLayoutGroup>(pill.gameObject);
                col.padding = new RectOffset(8, 8, 12, 12);
                col.spacing = 6f;
                col.childAlignment = TextAnchor.MiddleCenter;
                col.childControlWidth = col.childControlHeight = true;
                col.childForceExpandWidth = true; col.childForceExpandHeight = false;
                Depth(img, 1);
            }

            // inset active ring
            var stroke = StrokeChild(pill, CRim, 12f);

            // A negative icon index skips the icon slot entirely, giving a text-only card.
            if (icon >= 0)
            {
                var ipill = UiRect("Icon", pill);
                bool ifresh = _fresh;
                var ic = Get<Image>(ipill.gameObject);
                if (ifresh)
                {
                    var le = Get<LayoutElement>(ipill.gameObject);
                    le.preferredHeight = le.minHeight = 34f;
                    ic.sprite = IconSprite(icon);
                    ic.preserveAspect = true; ic.raycastTarget = false;
                }
            }

            var t = Txt(pill, text, 17f, CInk, FontStyles.Bold,
                        TextAlignmentOptions.Center, "Text");

            var b = Get<Button>(pill.gameObject);
            if (fresh)
            {
                b.targetGraphic = img;
                var cb = b.colors;
                // Channel values above 1 together with the 1.30 colour multiplier make hover and
                // press brighten the card instead of only darkening it.
                cb.highlightedColor = new Color(1.10f, 1.10f, 1.15f);
                cb.pressedColor     = new Color(0.85f, 0.85f, 0.90f);
                cb.colorMultiplier = 1.30f;
                cb.fadeDuration = 0.15f;
                b.colors = cb;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // All earlier listeners are cleared before onClick is added, so a rebuilt card never
            // fires a stale or duplicated handler.
            b.onClick.RemoveAllListeners();
            b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(pill.gameObject);

            var p = new Pill { button=b, fill=img, stroke=stroke, label=t,
                               group=Get<CanvasGroup>(pill.gameObject), style=3 };
            // Every card starts in the idle look; the caller marks the active mode afterwards with
            // SetPillOn.
            SetPillOn(p, false);
            return p;
        }

        // ================================================================
        // Pills (variable height, radius = size/2 + padding)
        // ================================================================

        private Pill MakePill(Transform parent, string text, int style,
                              UnityEngine.Events.UnityAction onClick, float size)
        {
            var pill = UiRect("Button", parent);
            bool fresh = _fresh;
            var img = Get<Image>(pill.gameObject);
            // Style 0 derives its corner pad from the font size, and every other style uses 10 px.
            // For example, size 16 gives (16 × 1.25 + 18) × 0.5 = 19 px. The multiplier 32 / padPx
            // (about 1.68 here) scales the rounded sprite's corners to that pad, and the stroke
            // below gets the same pad as its radius.
            float padPx = style == 0 ? (size * 1.25f + 18f) * 0.5f : 10f;
            if (fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / padPx;
                if (style == 1) Depth(img, 2);
            }

            var stroke = StrokeChild(pill, CLine, padPx);

            if (fresh)
            {
                var h = Get<HorizontalLayoutGroup>(pill.gameObject);
                // Style 0 pills get wider padding than the compact style 1 and style 3 pills.
                h.padding = style == 0
                    ? new RectOffset(16, 16, 9, 10)
                    : new RectOffset(12, 12, 8, 9);
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }

            var t = Txt(pill, text, size, CInk, FontStyles.Bold,
                        TextAlignmentOptions.Center, "Text");
            if (fresh) t.textWrappingMode = TextWrappingModes.NoWrap;

            var b = Get<Button>(pill.gameObject);
            if (fresh)
            {
                b.targetGraphic = img;
                var cb = b.colors;
                cb.highlightedColor = new Color(0.92f, 0.92f, 0.95f);
                cb.pressedColor     = new Color(0.78f, 0.78f, 0.82f);
                // A white disabled colour keeps the normal tint; SetPillDisabled dims the whole
                // pill through the CanvasGroup alpha instead.
                cb.disabledColor    = Color.white;
                cb.fadeDuration = 0.08f;
                b.colors = cb;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            b.onClick.RemoveAllListeners();
            // A null onClick is allowed and leaves a display-only pill with no listeners.
            if (onClick != null) b.onClick.AddListener(onClick);
            Get<AtomicCardFX>(pill.gameObject);

            var p = new Pill { button=b, fill=img, stroke=stroke, label=t,
                               group=Get<CanvasGroup>(pill.gameObject), style=style };
            SetPillOn(p, false);
            return p;
        }

        /// <summary>
        /// Applies the on/off palette for a pill's style. Style 0 sits on CCard, style 1 sits on
        /// CPanelCard with the stage ink colour, and any other value, including ModeCard's 3, uses
        /// the tab palette. The stroke and label are assumed to exist whenever the fill does.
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
                default: // tab
                    p.fill.color = on ? CardActive : CardIdle;
                    p.stroke.color = on ? CAccent : CRim;
                    p.label.color = on ? Color.white : CInk;
                    break;
            }
        }

        /// <summary>
        /// Text is passed through P before display, the same way other labels in this file are.
        /// </summary>
        private static void SetPillText(Pill p, string text)
        {
            if (p == null || !p.label) return;
            p.label.text = P(text);
        }

        /// <summary>
        /// Disabling turns off clicks and fades the pill to 40% opacity through the CanvasGroup
        /// fetched when the pill was built.
        /// </summary>
        private static void SetPillDisabled(Pill p, bool disabled)
        {
            if (p == null || !p.button) return;
            p.button.interactable = !disabled;
            p.group.alpha = disabled ? 0.40f : 1f;
        }

        // ================================================================
        // Pause / resume
        // ================================================================

        private void Pause(Transform parent)
        {
            var pill = UiRect("Pause Button", parent);
            bool fresh = _fresh;
            var fill = Get<Image>(pill.gameObject);
            if (fresh)
            {
                fill.sprite = Round; fill.type = Image.Type.Sliced;
                fill.pixelsPerUnitMultiplier = 2.6666667f;
                fill.color = CPause;
                var h = Get<HorizontalLayoutGroup>(pill.gameObject);
                h.padding = new RectOffset(14, 14, 11, 11);
                h.spacing = 10f;
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(fill, 1);
            }
            StrokeChild(pill, CRim, 12f);

            // glyph slot — single sprite flips between pause/play bars on click
            var gpill = UiRect("Icon", pill);
            bool gfresh = _fresh;
            var glyph = Get<Image>(gpill.gameObject);
            // The glyph gets no sprite here; UpdatePauseUI assigns the pause or play sprite
            // according to _paused.
            if (gfresh)
            {
                var le = Get<LayoutElement>(gpill.gameObject);
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 20f;
                glyph.preserveAspect = true;
                glyph.raycastTarget = false;
            }

            var t = Txt(pill, "থামান", 19f, CInk, FontStyles.Bold,
                        TextAlignmentOptions.Midline, "Text");
            if (_fresh) t.textWrappingMode = TextWrappingModes.NoWrap;

            var b = Get<Button>(pill.gameObject);
            if (fresh)
            {
                b.targetGraphic = fill;
                var cb = b.colors;
                cb.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cb.colorMultiplier = 1.30f;
                cb.fadeDuration = 0.12f;
                b.colors = cb;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Removing TogglePause before adding it keeps exactly one copy of the listener when
            // the same button is built again; other listeners are left in place.
            b.onClick.RemoveListener(TogglePause);
            b.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(pill.gameObject);

            _pauseBtns.Add(new PauseButton { icon = glyph, label = t });
        }

        /// <summary>
        /// Flips the shared _paused flag and then refreshes all registered pause buttons, so every
        /// copy shows the same state.
        /// </summary>
        private void TogglePause()
        {
            _paused = !_paused;
            UpdatePauseUI();
        }

        /// <summary>
        /// Sprites are looked up by name through PersistSprite, with a factory that paints icon 10
        /// for pause and icon 11 for play in white. When paused, each button shows the play glyph
        /// and the resume label; otherwise it shows the pause glyph and label.
        /// </summary>
        private void UpdatePauseUI()
        {
            var pause = PersistSprite("sprite_icon_pause", () =>
                RadioactiveIcons.Paint(10, Color.white));
            var play  = PersistSprite("sprite_icon_play",  () =>
                RadioactiveIcons.Paint(11, Color.white));

            foreach (var p in _pauseBtns)
            {
                // Entries whose icon or label no longer exists are skipped instead of throwing.
                if (p.icon) p.icon.sprite = _paused ? play : pause;
                if (p.label)  p.label.text  = P(_paused ? "চালান" : "থামান");
            }
        }

        // ================================================================
        // ON / OFF switch row (track with knob child)
        // ================================================================

        private SwitchRow Switch(Transform parent, string text,
                                 UnityEngine.Events.UnityAction onClick)
        {
            var pill = UiRect("Switch Row", parent);
            bool fresh = _fresh;
            var bg = Get<Image>(pill.gameObject);
            if (fresh)
            {
                bg.sprite = Round; bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 2.6666667f;
                bg.color = CPanelCard;
                var h = Get<HorizontalLayoutGroup>(pill.gameObject);
                h.padding = new RectOffset(14, 12, 10, 10);
                h.spacing = 10f;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(bg, 1);
            }
            StrokeChild(pill, CRim, 12f);

            var lbl = Txt(pill, text, 18f, CInk, FontStyles.Normal,
                          TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(lbl.gameObject, 1f);

            var state = Txt(pill, "বন্ধ", 15f, CMuted, FontStyles.Bold,
                            TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) state.textWrappingMode = TextWrappingModes.NoWrap;

            var track = UiRect("Track", pill);
            bool tfresh = _fresh;
            var tr = Get<Image>(track.gameObject);
            if (tfresh)
            {
                var le = Get<LayoutElement>(track.gameObject);
                le.preferredWidth = le.minWidth = 46f;
                le.preferredHeight = le.minHeight = 26f;
                tr.sprite = Round; tr.type = Image.Type.Sliced;
                // 2.4615386 is 32 / 13, which rounds the corners to half of the 26 px track height
                // and gives a full capsule.
                tr.pixelsPerUnitMultiplier = 2.4615386f;
                tr.raycastTarget = false;
            }

            var knob = UiRect("Knob", track);
            bool kfresh = _fresh;
            var kn = Get<Image>(knob.gameObject);
            if (kfresh)
            {
                // The knob is anchored at the track's left-middle edge, so its anchoredPosition x
                // is the distance from the track's left edge to the knob centre.
                knob.anchorMin = knob.anchorMax = new Vector2(0f, 0.5f);
                knob.pivot = new Vector2(0.5f, 0.5f);
                knob.sizeDelta = new Vector2(20f, 20f);
                kn.sprite = Round; kn.color = Color.white;
                kn.raycastTarget = false;
            }

            var pill_btn = Get<Button>(pill.gameObject);
            if (fresh)
            {
                pill_btn.targetGraphic = bg;
                pill_btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The row clears all earlier listeners before adding onClick, the same rule the pills
            // use.
            pill_btn.onClick.RemoveAllListeners();
            pill_btn.onClick.AddListener(onClick);

            var sw = new SwitchRow { track = tr, knob = knob, state = state };
            SetSwitch(sw, false);
            return sw;
        }

        /// <summary>
        /// Moves the knob and recolours the track and the state text; only the track is required.
        /// With a 46 px track and a 20 px knob, x = 13 leaves a 3 px gap on the left (13 − 10) and
        /// x = 33 leaves a 3 px gap on the right (46 − 43). That gap matches the 3 px above and
        /// below the knob inside the 26 px track height.
        /// </summary>
        private static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || !s.track) return;
            s.track.color = on ? Hex("2fbf71") : Hex("3a3f55");
            if (s.knob)
                s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            if (s.state)
            {
                s.state.text = P(on ? "চালু" : "বন্ধ");
                s.state.color = on ? Hex("2fbf71") : CMuted;
            }
        }

        // ================================================================
        // Info widgets
        // ================================================================

        private TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");

            var dp = UiRect("Dot", row);
            bool fresh = _fresh;
            var d = Get<Image>(dp.gameObject);
            if (fresh)
            {
                var le = Get<LayoutElement>(dp.gameObject);
                // A fully transparent dot colour collapses the dot to 0 × 0, so the label sits
                // flush left with no empty gap.
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = dot.a > 0f ? 12f : 0f;
                d.sprite = Round; d.color = dot; d.raycastTarget = false;
            }

            var lt = Txt(row, label, 18f, CInk, FontStyles.Normal,
                         TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(lt.gameObject, 1f);

            var vt = Txt(row, value, 18f, valueColor, FontStyles.Bold,
                         TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) vt.textWrappingMode = TextWrappingModes.NoWrap;
            return vt;
        }

        /// <summary>
        /// Stacks an accent eyebrow line, a row holding one muted tag chip, and a large title,
        /// top-aligned with 6 px spacing.
        /// </summary>
        private void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            var c = UiRect("Info Header", parent);
            if (_fresh)
            {
                var v = VLayout(c, 6f, new RectOffset(4, 4, 6, 2));
                v.childAlignment = TextAnchor.UpperLeft;
            }
            var ey = Txt(c, eyebrow, 16f, CAccent, FontStyles.Bold,
                         TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh) ey.lineSpacing = 0f;

            var row = HBox(c, 8f, TextAnchor.MiddleLeft, "Top");
            SmallTag(row, tag, CMuted, new Color(1f, 1f, 1f, 0.07f));

            var tt = Txt(c, title, 27f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) tt.lineSpacing = 18f;
        }

        /// <summary>
        /// Builds one card per string in items, each numbered from 1 with a round teal chip and
        /// wrapping body text. An empty array builds nothing.
        /// </summary>
        private void PointCards(Transform parent, string[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                var card = UiRect("Point Card", parent);
                // Each card and its number chip capture _fresh separately right after their own
                // UiRect call, so each object's styling depends on that object's own flag.
                bool fresh = _fresh;
                var cimg = Get<Image>(card.gameObject);
                if (fresh)
                {
                    cimg.sprite = Round; cimg.type = Image.Type.Sliced;
                    cimg.pixelsPerUnitMultiplier = 2.6666667f;
                    cimg.color = CInfoCard;
                    var h = Get<HorizontalLayoutGroup>(card.gameObject);
                    h.padding = new RectOffset(12, 14, 12, 12);
                    h.spacing = 12f;
                    h.childAlignment = TextAnchor.UpperLeft;
                    h.childControlWidth = h.childControlHeight = true;
                    h.childForceExpandWidth = h.childForceExpandHeight = false;
                    Depth(cimg, 1);
                }
                StrokeChild(card, CRim, 12f);

                // number chip
                var npill = UiRect("Number", card);
                bool nfresh = _fresh;
                var chip = Get<Image>(npill.gameObject);
                if (nfresh)
                {
                    var cle = Get<LayoutElement>(npill.gameObject);
                    cle.preferredWidth = cle.minWidth = cle.preferredHeight = cle.minHeight = 30f;
                    chip.sprite = Round; chip.color = CTeal; chip.raycastTarget = false;
                    Depth(chip, 2);
                }
                // The number text is stretched to fill the 30 px chip and does not wrap, so it
                // stays centred in the circle.
                var num = Txt(npill, EquilibriumContent.Bn(i + 1), 17f, Hex("08201a"),
                              FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (nfresh)
                {
                    Stretch(num.rectTransform);
                    num.textWrappingMode = TextWrappingModes.NoWrap;
                }

                var t = Txt(card, items[i], 19f, CInk, FontStyles.Normal,
                            TextAlignmentOptions.TopLeft, "Text");
                if (_fresh)
                {
                    // Flexible width lets the body text take the rest of the card beside the
                    // fixed-size chip, so long points wrap instead of widening the card.
                    Flex(t.gameObject, 1f);
                    t.lineSpacing = 18f;
                }
            }
        }
    }
}
