/*
 * Builds the lab's reusable Bangla UI widgets in code: a pause pill, on/off switch rows, info rows
 * and headers, numbered point cards, example cards, scroll areas and flow rows. Every builder
 * creates or reuses child objects through UiRect and reads the shared _fresh flag right after each
 * call, so styling and layout are applied only when that object is new. Listeners and
 * registrations run on every call. Text goes through Txt, which sizes it with Ch3Layout.TextSize
 * and passes strings through P. Callers keep the returned components (value texts, SwitchRow,
 * scroll content) and update them later with SetText, SetSwitch or UpdatePauseUI.
 */
using System;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElementSymbols
{
    public partial class ElementsLab : MonoBehaviour
    {
        // ---- Zen UI kit ----------------------------------------------------------------

        /// <summary>Pause/Resume pill button — icon beside its label.</summary>
        private void Pause(Transform parent)
        {
            // _fresh is copied into a local straight after UiRect, so the styling below depends on
            // this button and not on the Stroke, Icon or Text children created afterwards.
            var pause = UiRect("Pause Button", parent);
            bool fresh = _fresh;
            var img = Get<Image>(pause.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 64f / 24f;
                img.color = CPause;
                var hg = Get<HorizontalLayoutGroup>(pause.gameObject);
                hg.padding = new RectOffset(14, 14, 11, 11);
                hg.spacing = 10;
                hg.childAlignment = TextAnchor.MiddleCenter;
                hg.childControlWidth = hg.childControlHeight = true;
                hg.childForceExpandWidth = hg.childForceExpandHeight = false;
                Depth(img, 1);                    // behind Stroke/Icon/Label
            }
            // The stroke overlay is requested on every call, but StrokeChild styles it only when
            // it is new, so the rim colour and radius set on the first build stay.
            StrokeChild(pause, CRim, 12f);

            // The icon sprite is left empty here; UpdatePauseUI fills it for every registered
            // button from the current _paused state.
            var iconRt = UiRect("Icon", pause);
            bool freshIcon = _fresh;
            var icon = Get<Image>(iconRt.gameObject);
            if (freshIcon)
            {
                var le = Get<LayoutElement>(iconRt.gameObject);
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 20;
                icon.preserveAspect = true;
                icon.raycastTarget = false;
            }
            // The initial label is the same string UpdatePauseUI shows while not paused, so a
            // fresh button reads correctly before the first toggle.
            var label = Txt(pause, "থামান", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (_fresh) label.textWrappingMode = TextWrappingModes.NoWrap;

            var btn = Get<Button>(pause.gameObject);
            if (fresh)
            {
                btn.targetGraphic = img;
                var c = btn.colors;           // press = brightness only, never position
                // Highlight channels above 1, scaled by colorMultiplier 1.30, brighten the pill on
                // hover instead of darkening it.
                c.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                c.colorMultiplier = 1.30f;
                c.fadeDuration = 0.12f;
                btn.colors = c;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener is added outside the fresh check, so it is attached again each time
            // Pause runs on the same object.
            btn.onClick.AddListener(TogglePause);
            Get<AtomicCardFX>(pause.gameObject);
            // Each call registers the icon and label so one _paused flag can drive several pause
            // buttons at once.
            _pauseBtns.Add(new PauseButton { icon = icon, label = label });
        }

        /// <summary>
        /// Flips the shared _paused flag and redraws every registered pause button to match.
        /// </summary>
        private void TogglePause()
        {
            _paused = !_paused;
            UpdatePauseUI();
        }

        /// <summary>
        /// Swaps icon and label on every registered pause button: paused shows the play sprite and
        /// the resume text, running shows the pause sprite and the pause text.
        /// </summary>
        private void UpdatePauseUI()
        {
            // PersistSprite caches by key, so the painted icons are reused across calls; the
            // factory only paints a 96px white icon when the key has no sprite yet.
            var s1 = PersistSprite("sprite_icon_pause", () => ElementsIcons.Paint(10, Color.white, 96));
            var s2 = PersistSprite("sprite_icon_play", () => ElementsIcons.Paint(11, Color.white, 96));
            foreach (var b in _pauseBtns)
            {
                // The Unity null check skips entries whose icon or label has been destroyed, so
                // stale registrations do not throw.
                if (b.icon) b.icon.sprite = _paused ? s2 : s1;
                if (b.label) b.label.text = P(_paused ? "চালান" : "থামান");
            }
        }

        /// <summary>A labelled on/off row — label left, state text + round track right.</summary>
        private SwitchRow Switch(Transform parent, string text, UnityAction onClick)
        {
            // Captured before the Label, State and Track children are made, so only the row's own
            // freshness gates the card styling and button setup.
            var row = UiRect("Switch Row", parent);
            bool fresh = _fresh;
            var img = Get<Image>(row.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 64f / 24f;     // corners are 24px in this 64px source
                img.color = CPanelCard;
                var rowHg = Get<HorizontalLayoutGroup>(row.gameObject);
                rowHg.padding = new RectOffset(14, 12, 10, 10);
                rowHg.spacing = 10;
                rowHg.childAlignment = TextAnchor.MiddleLeft;
                rowHg.childControlWidth = rowHg.childControlHeight = true;
                rowHg.childForceExpandWidth = rowHg.childForceExpandHeight = false;
                Depth(img, 1);                    // the switch row carries its label and track
            }
            StrokeChild(row, CRim, 12f);

            var lbl = Txt(row, text, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            // min/preferred-0 edge layout element claims the leftover width; a bare flexibleWidth
            // never wins because every sibling reports the same preferredWidth.
            if (_fresh) Flex(lbl.gameObject, 1f);

            // The state text starts with the off wording; SetSwitch below rewrites text and colour
            // anyway, so both stay in step.
            var state = Txt(row, "বন্ধ", 15f, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) state.textWrappingMode = TextWrappingModes.NoWrap;

            var track = UiRect("Track", row);
            bool freshTrack = _fresh;
            var trackImg = Get<Image>(track.gameObject);
            if (freshTrack)
            {
                var le = Get<LayoutElement>(track.gameObject);
                // The track is a fixed 46 by 26 pill; SetSwitch's knob offsets are worked out
                // against this width.
                le.preferredWidth = le.minWidth = 46;
                le.preferredHeight = le.minHeight = 26;
                trackImg.sprite = Round;
                trackImg.type = Image.Type.Sliced;
                // 64/26 matches the slice to the 26px track height, so the rounded ends make a
                // full pill.
                trackImg.pixelsPerUnitMultiplier = 64f / 26f;
                trackImg.raycastTarget = false;
            }
            var knob = UiRect("Knob", track);
            bool freshKnob = _fresh;
            var knobImg = Get<Image>(knob.gameObject);
            if (freshKnob)
            {
                // The knob is anchored to the track's left middle with a centred pivot, so
                // anchoredPosition.x is the knob centre measured from the left edge.
                knob.anchorMin = knob.anchorMax = new Vector2(0f, .5f);
                knob.pivot = new Vector2(.5f, .5f);
                knob.sizeDelta = new Vector2(20f, 20f);
                knobImg.sprite = Round;
                knobImg.color = Color.white;
                knobImg.raycastTarget = false;
            }

            var btn = Get<Button>(row.gameObject);
            if (fresh)
            {
                btn.targetGraphic = img;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The whole row is the hit target; the caller's onClick decides the new state and is
            // expected to call SetSwitch itself.
            btn.onClick.AddListener(onClick);
            var r = new SwitchRow { track = trackImg, knob = knob, state = state };
            // Every new SwitchRow starts visually off, whatever the caller's data holds.
            SetSwitch(r, false);
            return r;
        }

        /// <summary>
        /// Paints a switch on or off: green track, knob right and the on wording, or grey track,
        /// knob left, the off wording and the muted colour. With a 20px knob in the 46px track, x =
        /// 13 spans 3..23 and x = 33 spans 23..43, leaving a 3px gap at each end, matching the 3px
        /// vertical gap (26 - 20) / 2.
        /// </summary>
        private static void SetSwitch(SwitchRow s, bool on)
        {
            // A null row or a destroyed track makes the call a no-op; knob and state are checked
            // on their own so a partly built row still updates.
            if (s == null || !s.track) return;
            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f);
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            if (!s.state) return;
            s.state.text = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
        }

        /// <summary>A small dot + label on the left, a bold coloured value on the right.</summary>
        private TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            // The returned value text is the only handle callers get, so they can refresh the
            // number later without rebuilding the row.
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");

            var dotRt = UiRect("Dot", row);
            bool freshDot = _fresh;
            var dotImg = Get<Image>(dotRt.gameObject);
            if (freshDot)
            {
                var le = Get<LayoutElement>(dotRt.gameObject);
                // A fully transparent dot colour collapses the dot to 0 by 0, so rows without a
                // dot line up their label with the row's left edge.
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = dot.a > 0f ? 12 : 0;
                dotImg.sprite = Round;
                dotImg.color = dot;
                dotImg.raycastTarget = false;
            }

            var lbl = Txt(row, label, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(lbl.gameObject, 1f);

            // NoWrap keeps the value on one line; the flexing label takes the remaining width and
            // wraps instead.
            var val = Txt(row, value, 18f, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) val.textWrappingMode = TextWrappingModes.NoWrap;
            return val;
        }

        /// <summary>Eyebrow + tag on the left, the Bangla term large and bold underneath.</summary>
        private void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            // Layout is stacked vertically: the eyebrow-and-tag row above, the large title below.
            var box = UiRect("Info Header", parent);
            if (_fresh)
            {
                var lg = VLayout(box, 6f, new RectOffset(4, 4, 6, 2));
                lg.childAlignment = TextAnchor.UpperLeft;
            }

            var top = HBox(box, 8f, TextAnchor.MiddleLeft, "Top");
            var ey = Txt(top, eyebrow, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Eyebrow");
            // The eyebrow flexes to fill the row, pushing the tag to the right edge.
            if (_fresh) Flex(ey.gameObject, 1f);
            SmallTag(top, tag, CMuted, new Color(1f, 1f, 1f, 0.07f));

            var t = Txt(box, title, 27f, CInk, FontStyles.Bold,
                TextAlignmentOptions.TopLeft, "Title");
            // Extra line spacing keeps the large wrapped title readable over several lines.
            if (_fresh) t.lineSpacing = 18f;
        }

        /// <summary>Numbered rounded cards — a teal badge then the sentence.</summary>
        private void PointCards(Transform parent, string[] items)
        {
            // One card per entry; an empty array adds nothing. Each card gets its own fresh check
            // because it is a separate object.
            for (int n = 0; n < items.Length; n++)
            {
                var card = UiRect("Point Card", parent);
                bool fresh = _fresh;
                var img = Get<Image>(card.gameObject);
                if (fresh)
                {
                    img.sprite = Round;
                    img.type = Image.Type.Sliced;
                    img.pixelsPerUnitMultiplier = 64f / 24f;
                    img.color = CInfoCard;
                    var cg = Get<HorizontalLayoutGroup>(card.gameObject);
                    cg.padding = new RectOffset(12, 14, 12, 12);
                    cg.spacing = 12;
                    cg.childAlignment = TextAnchor.UpperLeft;
                    cg.childControlWidth = cg.childControlHeight = true;
                    cg.childForceExpandWidth = cg.childForceExpandHeight = false;
                    Depth(img, 1);                    // behind Stroke/Number/Text grandchildren
                }
                StrokeChild(card, CRim, 12f);

                var numRt = UiRect("Number", card);
                bool freshNum = _fresh;
                var num = Get<Image>(numRt.gameObject);
                if (freshNum)
                {
                    var le = Get<LayoutElement>(numRt.gameObject);
                    // A fixed 30 by 30 round badge, so the numbers sit in equal circles whatever
                    // their digit count.
                    le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 30;
                    num.sprite = Round;
                    num.color = CTeal;
                    num.raycastTarget = false;
                    Depth(num, 2);                    // the numeral renders on top
                }
                // Numbering starts at 1 (n + 1) and is formatted by ElementsContent.Bn, so the
                // third item shows Bn(3).
                var nt = Txt(numRt, ElementsContent.Bn(n + 1), 17f, Hex("08201a", 1f),
                    FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (freshNum)
                {
                    // The numeral fills the badge and stays on one line so it stays centred in the
                    // circle.
                    Stretch(nt.rectTransform, 0, 0, 0, 0);
                    nt.textWrappingMode = TextWrappingModes.NoWrap;
                }

                // The sentence flexes to take the width left after the badge and wraps within it.
                var t = Txt(card, items[n], 19f, CInk, FontStyles.Normal,
                    TextAlignmentOptions.TopLeft, "Text");
                if (_fresh)
                {
                    Flex(t.gameObject, 1f);
                    t.lineSpacing = 18f;
                }
            }
        }

        /// <summary>
        /// The examples, in Zen form — a bulb eyebrow with a count, then one card per example
        /// carrying its icon, title, tag and body.
        /// </summary>
        private void ExampleCards(Transform parent, ElementsContent.Example[] list)
        {
            // ---- bulb eyebrow
            var head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Examples Header");
            // The extra top padding separates the header from whatever sits above it in the
            // parent.
            if (_fresh)
            {
                var hhg = head.GetComponent<HorizontalLayoutGroup>();
                hhg.padding = new RectOffset(4, 4, 8, 0);
            }

            var bulbRt = UiRect("Bulb", head);
            bool freshBulb = _fresh;
            var bulbImg = Get<Image>(bulbRt.gameObject);
            if (freshBulb)
            {
                var le = Get<LayoutElement>(bulbRt.gameObject);
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 26;
                bulbImg.sprite = IconSprite(9);
                bulbImg.preserveAspect = true;
                bulbImg.raycastTarget = false;
            }
            var bt = Txt(head, "বাস্তব জীবনে মিলিয়ে দেখুন",
                19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(bt.gameObject, 1f);
            // The count is built from list.Length, so it always matches the number of cards below.
            Txt(head, ElementsContent.Bn(list.Length) + "টি উদাহরণ", 14f, CMuted, FontStyles.Normal,
                TextAlignmentOptions.MidlineRight, "Count");

            // ---- one card per example
            foreach (var e in list)
            {
                // Cards are siblings of the header under the same parent, not children of it.
                var card = UiRect("Example Card", parent);
                bool fresh = _fresh;
                var img = Get<Image>(card.gameObject);
                if (fresh)
                {
                    img.sprite = Round;
                    img.type = Image.Type.Sliced;
                    img.pixelsPerUnitMultiplier = 64f / 28f;           // corner radius 28 in the 64 source
                    img.color = CInfoCard;
                    var cg = Get<HorizontalLayoutGroup>(card.gameObject);
                    cg.padding = new RectOffset(14, 14, 14, 14);
                    cg.spacing = 12;
                    cg.childAlignment = TextAnchor.UpperLeft;
                    cg.childControlWidth = cg.childControlHeight = true;
                    cg.childForceExpandWidth = cg.childForceExpandHeight = false;
                    Depth(img, 1);                    // behind Stroke/Icon/Text grandchildren
                }
                StrokeChild(card, CRim, 14f);

                var iconRt = UiRect("Icon", card);
                bool freshIcon = _fresh;
                var icon = Get<Image>(iconRt.gameObject);
                if (freshIcon)
                {
                    var le = Get<LayoutElement>(iconRt.gameObject);
                    le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 48f;
                    // flexibleWidth 0 keeps the 48px icon from growing, so the text column alone
                    // takes the remaining width.
                    le.flexibleWidth = 0f;
                    icon.sprite = IconSprite(e.icon);
                    icon.preserveAspect = true;
                    icon.raycastTarget = false;
                }

                // The column is stretched with Flex so the title, tag and body wrap inside the
                // card rather than widening it.
                var col = VBox(card, 6f, "Text Column");
                if (_fresh) Flex(col.gameObject, 1f);
                var titleRow = HBox(col, 8f, TextAnchor.MiddleLeft, "Title Row");
                var t = Txt(titleRow, e.title, 20f, CInk, FontStyles.Bold,
                    TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh)
                {
                    Flex(t.gameObject, 1f);
                    t.lineSpacing = 14f;
                }
                // The tag uses teal text on a 14% teal fill so it reads as a tinted badge on the
                // card.
                SmallTag(titleRow, e.tag, CTeal, Fade(CTeal, .14f));
                var body = Txt(col, e.body, 17f, CMuted, FontStyles.Normal,
                    TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) body.lineSpacing = 16f;
            }
        }

        /// <summary>
        /// Top-left body text with looser line spacing; callers may keep the returned text to
        /// update it later.
        /// </summary>
        private TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c,
            string objName = "Text")
        {
            var t = Txt(parent, text, size, c, FontStyles.Normal,
                TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 16f;
            return t;
        }

        /// <summary>An eyebrow title on the left, an optional note on the right.</summary>
        private void SectionHeader(Transform parent, string title, string right = "")
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Section Header");
            var ttl = Txt(row, title, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(ttl.gameObject, 1f);
            // The right note is optional: with the default empty string no Right object is
            // created.
            if (!string.IsNullOrEmpty(right))
                Txt(row, right, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Right");
        }

        /// <summary>
        /// A wrapping row of children laid out by <c>AtomicFlowLayout</c>.
        /// </summary>
        private RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            // Spacing is applied only on first build; later calls return the existing row with its
            // original spacing.
            var flow = UiRect(objName, parent);
            bool fresh = _fresh;
            var flowLayout = Get<AtomicFlowLayout>(flow.gameObject);
            if (fresh)
            {
                flowLayout.spacingX = sx; flowLayout.spacingY = sy;
                flowLayout.padding = new RectOffset(0, 0, 0, 0);
            }
            return flow;
        }

        /// <summary>
        /// Update path for texts created earlier, since Txt sets content only on first build; a
        /// destroyed or null text is ignored.
        /// </summary>
        private static void SetText(TMP_Text t, string s) { if (t) t.text = P(s); }
        /// <summary>
        /// Central text factory: every label in these builders passes through it, so font, wrapping
        /// and tap handling are set in one place.
        /// </summary>
        private TextMeshProUGUI Txt(
            Transform parent, string s, float size, Color c,
            FontStyles style = FontStyles.Normal, TextAlignmentOptions align = TextAlignmentOptions.TopLeft, string objName = "Text")
        {
            var rt = UiRect(objName, parent);
            bool fresh = _fresh;
            var t = Get<TextMeshProUGUI>(rt.gameObject);
            // An existing text is returned unchanged, content included; later updates go through
            // SetText.
            if (!fresh) return t;
            if (banglaFont) t.font = banglaFont;
            // The requested size goes through Ch3Layout.TextSize with the parent, so final sizes
            // can differ from the literal values passed in.
            t.fontSize = Ch3Layout.TextSize(size, parent);
            t.color = c;
            t.fontStyle = style;
            t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;
            t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true;
            t.raycastTarget = false;                     // text never eats taps
            t.lineSpacing = 8f;
            // Strings pass through P before display, the same as SetText and SetSwitch do.
            t.text = P(s);
            return t;
        }

        /// <summary>
        /// Adds a full-size rim overlay over a rounded card, excluded from layout so it does not
        /// count as a sibling in the card's layout group.
        /// </summary>
        private Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            var rt = UiRect("Stroke", parent);
            bool fresh = _fresh;
            var img = Get<Image>(rt.gameObject);
            if (!fresh) return img;
            Stretch(rt, 0, 0, 0, 0);
            // ignoreLayout stops the parent's layout group from placing the overlay as another row
            // item; Stretch keeps it covering the card.
            Get<LayoutElement>(rt.gameObject).ignoreLayout = true;
            // The inset scales with the radius: radius 12 gives 32 / 12 ≈ 2.67, radius 14 gives ≈
            // 2.29, used both to build the sprite and as the slice multiplier.
            float inset = 32f / radius;
            img.sprite = StrokeSprite(inset);
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = inset;
            img.color = c;
            img.raycastTarget = false;
            return img;
        }

        /// <summary>
        /// Thin divider for vertical layouts: height is fixed, width comes from the parent layout.
        /// </summary>
        private void Rule(Transform parent, Color c, float height = 1f)
        {
            var go = UiRect("Rule", parent).gameObject;
            bool fresh = _fresh;
            var le = Get<LayoutElement>(go);
            var img = Get<Image>(go);
            if (!fresh) return;
            le.minHeight = le.preferredHeight = height;
            img.color = c;
            img.raycastTarget = false;              // keep taps going to the scroll area behind it
        }

        /// <summary>
        /// Turns host into a vertical-only scroll area and returns the Content object that callers
        /// fill with children.
        /// </summary>
        private RectTransform MakeScroll(
            RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            // Freshness of the ScrollRect is judged by whether host already had one, not by
            // _fresh, because host itself is not made through UiRect.
            bool freshScroll = !host.GetComponent<ScrollRect>();
            // A transparent Image gives the host a Graphic so pointer drags anywhere in the area
            // can reach the ScrollRect.
            if (!host.GetComponent<Graphic>())
                host.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
            sr = Get<ScrollRect>(host.gameObject);

            var view = UiRect("Viewport", host);
            bool freshView = _fresh;
            Get<RectMask2D>(view.gameObject);
            if (freshView) Stretch(view, 0, 0, 0, 0);

            var content = UiRect("Content", view);
            // Content is anchored across the top with a top pivot and no size, so it starts at the
            // top and grows downward.
            if (_fresh)
            {
                content.anchorMin = new Vector2(0f, 1f);
                content.anchorMax = new Vector2(1f, 1f);
                content.pivot = new Vector2(.5f, 1f);
                content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                var vlg = VLayout(content, spacing, pad);
                vlg.childAlignment = TextAnchor.UpperLeft;
                // The fitter sets Content's height to its preferred size, so the scrollable range
                // follows the children's total height plus padding and spacing.
                var csf = Get<ContentSizeFitter>(content.gameObject);
                csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }

            // Scroll behaviour is set only when the ScrollRect was just added; an existing one
            // keeps its settings.
            if (freshScroll)
            {
                sr.horizontal = false;
                sr.vertical = true;
                sr.movementType = ScrollRect.MovementType.Clamped;
                sr.inertia = true;
                sr.verticalScrollbar = null;
            }
            // Viewport and content are reassigned every call, so the ScrollRect always points at
            // the current children.
            sr.viewport = view;
            sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);    // idempotent scroll smoothing
            return content;
        }

        private RectTransform UiRect(string objName, Transform parent, bool keep = true)
            => Make(objName, parent, true, keep).transform as RectTransform;
        /// <summary>
        /// Fills the parent with insets from each edge: offsetMax takes negated right and top, so
        /// (0, 0, 0, 0) covers the parent exactly.
        /// </summary>
        private static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(l, b);
            rt.offsetMax = new Vector2(-r, -t);
        }

        /// <summary>
        /// Makes the element take leftover width in a horizontal layout; preferredWidth 0 stops its
        /// text length from deciding the split.
        /// </summary>
        private static void Flex(GameObject go, float w = 1f)
        {
            var le = Get<LayoutElement>(go);
            le.flexibleWidth = w;
            le.preferredWidth = 0f;
        }

        /// <summary>
        /// Children fill the width but keep their own heights, which the wrapped-text rows and
        /// cards rely on to grow downward.
        /// </summary>
        private static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            var lg = Get<VerticalLayoutGroup>(rt.gameObject);
            lg.spacing = spacing;
            lg.padding = pad;
            lg.childControlWidth = lg.childControlHeight = true;
            lg.childForceExpandWidth = true;
            lg.childForceExpandHeight = false;
            return lg;
        }

        /// <summary>
        /// Column helper; callers test _fresh right after it returns to decide whether to flex the
        /// column.
        /// </summary>
        private RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            var rt = UiRect(objName, parent);
            bool fresh = _fresh;
            if (fresh)
            {
                var lg = VLayout(rt, spacing, new RectOffset(0, 0, 0, 0));
                lg.childAlignment = TextAnchor.UpperLeft;
            }
            // Writes the column's own freshness back into _fresh, so a caller's following _fresh
            // check refers to this column.
            _fresh = fresh;
            return rt;
        }
    }
}
