/*
 * Builds the lab's Unity UI widgets in code and supplies the small layout helpers they share. Each
 * builder gets a child object through UiRect and reads _fresh straight after it, applying sprites,
 * colours and layout only when that flag is set, so a repeated build over an existing hierarchy
 * keeps earlier settings while listeners are attached again. Since _fresh is read again after each
 * nested UiRect, including those inside Txt and StrokeChild, builders copy it into a local before
 * adding children and use that copy for their own later setup. Pause buttons share one _paused
 * flag through _pauseBtns, and switch rows are repainted through SetSwitch.
 */
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AtomicFX = TorsaTra._SSC.Chemistry.Ch3.AtomicModel.AtomicCardFX;

namespace TorsaTra._SSC.Chemistry.Ch3.Isotope
{
    public partial class IsotopeLab : MonoBehaviour
    {
        /// <summary>
        /// Handles to the three parts SetSwitch repaints, returned by Switch so the caller can flip
        /// the switch later without finding the objects again.
        /// </summary>
        sealed class SwitchRow
        {
            public Image track;
            public RectTransform knob;
            public TextMeshProUGUI state;
        }

        /// <summary>
        /// Icon and label of one pause button; UpdatePauseUI rewrites both for every entry in
        /// _pauseBtns.
        /// </summary>
        sealed class PauseButton
        {
            public Image icon;
            public TextMeshProUGUI label;
        }

        /// <summary>
        /// Builds or reuses a pause button under parent and registers it so it follows the shared
        /// _paused flag. Styling is applied only to a fresh button, while the click listener and
        /// registration are handled on every call.
        /// </summary>
        void Pause(Transform parent)
        {
            var btn = UiRect("Pause Button", parent);
            // Copied now because the stroke, icon and label children created below read _fresh
            // again, and the button setup near the end still needs this value.
            bool fresh = _fresh;

            var img = Get<Image>(btn.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // Same 16/6 ratio that StrokeChild derives from its radius of 12 (32 / 12), so the
                // fill and the outline added below get matching corners.
                img.pixelsPerUnitMultiplier = 16f / 6f;
                img.color = CPause;
                var hg = Get<HorizontalLayoutGroup>(btn.gameObject);
                hg.padding = new RectOffset(14, 14, 11, 11);
                hg.spacing = 10f;
                hg.childAlignment = TextAnchor.MiddleCenter;
                hg.childControlWidth = hg.childControlHeight = true;
                hg.childForceExpandWidth = hg.childForceExpandHeight = false;
                Depth(img, 1);
            }
            // The outline is stretched over the button and left out of the horizontal layout, so
            // it does not sit beside the icon and label.
            StrokeChild(btn, CRim, 12f);

            var iconRect = UiRect("Icon", btn);
            bool ifresh = _fresh;
            var iconImg = Get<Image>(iconRect.gameObject);
            if (ifresh)
            {
                // The fixed square keeps the icon from stretching while the Bengali
                // label sizes to the text.
                var le = Get<LayoutElement>(iconRect.gameObject);
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 20f;
                iconImg.preserveAspect = true;
                iconImg.raycastTarget = false;
            }

            var iconLabel = Txt(btn, "থামান", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.Midline);
            // _fresh here refers to the label object made by Txt, not to the button.
            if (_fresh) iconLabel.textWrappingMode = TextWrappingModes.NoWrap;
            var button = Get<Button>(btn.gameObject);
            if (fresh)
            {
                button.targetGraphic = img;
                var colors = button.colors;
                // Channels above 1 together with the 1.3 multiplier brighten the button on hover
                // instead of darkening it; fadeDuration is the cross-fade time in seconds.
                colors.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                colors.colorMultiplier = 1.3f;
                colors.fadeDuration = 0.12f;
                button.colors = colors;
                // Mode None keeps keyboard and gamepad navigation from selecting the button.
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            // Any earlier TogglePause listener is removed first, so a reused button keeps a single
            // listener and one click toggles once.
            button.onClick.RemoveListener(TogglePause);
            button.onClick.AddListener(TogglePause);
            // The returned component is not used; the call is made only for its effect on the
            // button object.
            Get<AtomicFX>(btn.gameObject);
            // Every pause button built is kept in _pauseBtns once so that one toggle updates the
            // icon and label on all of them.
            bool listed = false;
            // Entries are matched by icon Image reference, so a rebuilt button whose icon object
            // was reused is not added twice.
            foreach (var pb in _pauseBtns) if (pb.icon == iconImg) listed = true;
            if (!listed) _pauseBtns.Add(new PauseButton { icon = iconImg, label = iconLabel });
        }

        /// <summary>
        /// Click handler shared by every pause button: one flip of _paused, then all registered
        /// buttons are redrawn.
        /// </summary>
        void TogglePause()
        {
            _paused = !_paused;
            UpdatePauseUI();
        }

        void UpdatePauseUI()
        {
            // Both sprites are fetched from PersistSprite under fixed keys, each with a callback
            // that paints the icon glyph in white at 96.
            var pauseSprite = PersistSprite("sprite_icon_pause", () => IsotopeIcons.Paint(IsotopeIcons.Pause, Color.white, 96), 0f);
            var playSprite = PersistSprite("sprite_icon_play", () => IsotopeIcons.Paint(IsotopeIcons.Play, Color.white, 96), 0f);
            foreach (var pb in _pauseBtns)
            {
                // Unity's bool test on the Image skips buttons whose objects were destroyed but
                // are still listed. While paused the icon shows play and the label names the
                // resume action; while running it shows pause.
                if (pb.icon) pb.icon.sprite = _paused ? playSprite : pauseSprite;
                if (pb.label) pb.label.text = P(_paused ? "চালান" : "থামান");
            }
        }

        /// <summary>
        /// Builds a row with a flexible label, a state word and a track with a sliding knob;
        /// clicking anywhere on the row runs onClick. The row always starts off, so a caller that
        /// needs it on calls SetSwitch afterwards.
        /// </summary>
        SwitchRow Switch(Transform parent, string text, UnityEngine.Events.UnityAction onClick)
        {
            var row = UiRect("Switch Row", parent);
            // Captured before the label, state and track children change _fresh; used again for
            // the button setup.
            bool fresh = _fresh;
            var img = Get<Image>(row.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 16f / 6f;
                img.color = CPanelCard;
                var hg = Get<HorizontalLayoutGroup>(row.gameObject);
                hg.padding = new RectOffset(14, 12, 10, 10);
                hg.spacing = 10f;
                hg.childAlignment = TextAnchor.MiddleLeft;
                hg.childControlWidth = hg.childControlHeight = true;
                hg.childForceExpandWidth = hg.childForceExpandHeight = false;
                Depth(img, 1);
            }
            StrokeChild(row, CRim, 12f);

            var label = Txt(row, text, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            // Flex lets the label take the row's spare width, pushing the state word and track to
            // the right edge.
            if (_fresh) Flex(label.gameObject, 1f);

            var stateText = Txt(row, "বন্ধ", 15f, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) stateText.textWrappingMode = TextWrappingModes.NoWrap;

            // The track colour shows the state and the knob slides between its two
            // ends (see SetSwitch).
            var track = UiRect("Track", row);
            bool tfresh = _fresh;
            var trackImg = Get<Image>(track.gameObject);
            if (tfresh)
            {
                var tle = Get<LayoutElement>(track.gameObject);
                tle.preferredWidth = tle.minWidth = 46f;
                tle.preferredHeight = tle.minHeight = 26f;
                trackImg.sprite = Round;
                trackImg.type = Image.Type.Sliced;
                // By the 32 / radius rule used in StrokeChild this is a radius of 13, half the 26
                // track height, so both ends are fully round.
                trackImg.pixelsPerUnitMultiplier = 32f / 13f;
                trackImg.raycastTarget = false;
            }
            var knob = UiRect("Knob", track);
            bool kfresh = _fresh;
            var knobImg = Get<Image>(knob.gameObject);
            if (kfresh)
            {
                // Anchored at the track's left middle with a centred pivot, so anchoredPosition.x
                // in SetSwitch is the distance from the track's left edge to the knob's centre.
                knob.anchorMin = knob.anchorMax = new Vector2(0f, 0.5f);
                knob.pivot = new Vector2(0.5f, 0.5f);
                knob.sizeDelta = new Vector2(20f, 20f);
                knobImg.sprite = Round;
                knobImg.color = Color.white;
                knobImg.raycastTarget = false;
            }

            var button = Get<Button>(row.gameObject);
            if (fresh)
            {
                button.targetGraphic = img;
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Unlike Pause, this drops whatever handler the row had before, so a reused row runs
            // only the onClick passed in this call.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(onClick);
            var s = new SwitchRow { track = trackImg, knob = knob, state = stateText };
            // Resets a reused row to off every time Switch runs.
            SetSwitch(s, false);
            return s;
        }

        /// <summary>
        /// Paints a switch as on or off. Returns with nothing changed when the row or its track is
        /// missing; a missing knob or state text only skips that part.
        /// </summary>
        static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || !s.track) return;
            s.track.color = on ? Hex("2fbf71") : Hex("3a3f55");
            // The 20-wide knob centred at x = 13 spans 3 to 23, and at x = 33 spans 23 to 43,
            // leaving a margin of 3 inside the 46-wide track on whichever side it rests; the 26
            // height gives 3 above and below as well.
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            if (!s.state) return;
            s.state.text = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71") : CMuted;
        }

        /// <summary>
        /// Builds a dot, a flexible label and a bold right-aligned value; the value text is
        /// returned so the caller can change it later, for example through SetText.
        /// </summary>
        TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");
            var dotRect = UiRect("Dot", row);
            bool fresh = _fresh;
            var dotImg = Get<Image>(dotRect.gameObject);
            if (fresh)
            {
                var dotLayout = Get<LayoutElement>(dotRect.gameObject);
                // A fully transparent dot colour sizes the dot to zero so the row shows no marker;
                // any alpha above 0 gives a 12 square.
                dotLayout.preferredWidth = dotLayout.minWidth =
                    dotLayout.preferredHeight = dotLayout.minHeight = dot.a > 0f ? 12f : 0f;
                dotImg.sprite = Round;
                dotImg.color = dot;
                dotImg.raycastTarget = false;
            }
            var labelText = Txt(row, label, 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(labelText.gameObject, 1f);
            var valueText = Txt(row, value, 18f, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            // No wrapping keeps the value on one line while the flexible label absorbs width
            // changes.
            if (_fresh) valueText.textWrappingMode = TextWrappingModes.NoWrap;
            return valueText;
        }

        /// <summary>
        /// Stacks an eyebrow line with a tag on its right above a large title.
        /// </summary>
        void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            var stack = UiRect("Info Header", parent);
            if (_fresh)
            {
                // The vertical layout is configured only on a fresh stack, so a reused header
                // keeps the group it already has.
                var s = VLayout(stack, 6f, new RectOffset(4, 4, 6, 2));
                s.childAlignment = TextAnchor.UpperLeft;
            }

            var top = HBox(stack, 8f, TextAnchor.MiddleLeft, "Top");
            var eyebrowText = Txt(top, eyebrow, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Eyebrow");
            if (_fresh) Flex(eyebrowText.gameObject, 1f);
            SmallTag(top, tag, CMuted, new Color(1f, 1f, 1f, 0.07f));

            var titleText = Txt(stack, title, 27f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) titleText.lineSpacing = 18f;
        }

        /// <summary>
        /// Adds one numbered card per string in items, in order; an empty array adds nothing. Each
        /// card holds a round teal badge and the item text, which takes the remaining width.
        /// </summary>
        void PointCards(Transform parent, string[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                var card = UiRect("Point Card", parent);
                bool fresh = _fresh;
                var img = Get<Image>(card.gameObject);
                if (fresh)
                {
                    img.sprite = Round;
                    img.type = Image.Type.Sliced;
                    img.pixelsPerUnitMultiplier = 16f / 6f;
                    img.color = CInfoCard;
                    var hg = Get<HorizontalLayoutGroup>(card.gameObject);
                    hg.padding = new RectOffset(12, 14, 12, 12);
                    hg.spacing = 12f;
                    hg.childAlignment = TextAnchor.UpperLeft;
                    hg.childControlWidth = hg.childControlHeight = true;
                    hg.childForceExpandWidth = hg.childForceExpandHeight = false;
                    Depth(img, 1);
                }
                StrokeChild(card, CRim, 12f);

                var numRect = UiRect("Number", card);
                bool nfresh = _fresh;
                var numImg = Get<Image>(numRect.gameObject);
                if (nfresh)
                {
                    var numLayout = Get<LayoutElement>(numRect.gameObject);
                    numLayout.preferredWidth = numLayout.minWidth =
                        numLayout.preferredHeight = numLayout.minHeight = 30f;
                    numImg.sprite = Round;
                    numImg.color = CTeal;
                    numImg.raycastTarget = false;
                    Depth(numImg, 2);
                }
                // i + 1 so the first badge is numbered from one.
                var num = Txt(numRect, IsotopeContent.Bn(i + 1), 17f, Hex("08201a"), FontStyles.Bold, TextAlignmentOptions.Center);
                // This reuses the badge's flag rather than the text's own, so the text is
                // stretched over the badge only when the badge itself was new.
                if (nfresh)
                {
                    Stretch(num.rectTransform, 0f, 0f, 0f, 0f);
                    num.textWrappingMode = TextWrappingModes.NoWrap;
                }

                var text = Txt(card, items[i], 19f, CInk, FontStyles.Normal);
                if (_fresh)
                {
                    Flex(text.gameObject, 1f);
                    text.lineSpacing = 18f;
                }
            }
        }

        /// <summary>
        /// Adds a header with a bulb icon, a title and the number of examples, then one card per
        /// example with its icon, title, tag and body. The header is built even when list is empty.
        /// </summary>
        void ExampleCards(Transform parent, IsotopeContent.Example[] list)
        {
            var header = HBox(parent, 8f, TextAnchor.MiddleLeft, "Examples Header");
            if (_fresh) header.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(4, 4, 8, 0);

            var bulbRect = UiRect("Bulb", header);
            bool bfresh = _fresh;
            var bulbImg = Get<Image>(bulbRect.gameObject);
            if (bfresh)
            {
                var bulbLayout = Get<LayoutElement>(bulbRect.gameObject);
                bulbLayout.preferredWidth = bulbLayout.minWidth =
                    bulbLayout.preferredHeight = bulbLayout.minHeight = 26f;
                bulbImg.sprite = IconSprite(IconId.Bulb);
                bulbImg.preserveAspect = true;
                bulbImg.raycastTarget = false;
            }

            var h = Txt(header, "বাস্তব জীবনে মিলিয়ে দেখুন", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(h.gameObject, 1f);
            Txt(header, IsotopeContent.Bn(list.Length) + "টি উদাহরণ", 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Count");

            foreach (var ex in list)
            {
                var card = UiRect("Example Card", parent);
                bool fresh = _fresh;
                var img = Get<Image>(card.gameObject);
                if (fresh)
                {
                    img.sprite = Round;
                    img.type = Image.Type.Sliced;
                    // 16/7 matches StrokeChild's 32 / 14 for the outline of radius 14 added below.
                    img.pixelsPerUnitMultiplier = 16f / 7f;
                    img.color = CInfoCard;
                    var hg = Get<HorizontalLayoutGroup>(card.gameObject);
                    hg.padding = new RectOffset(14, 14, 14, 14);
                    hg.spacing = 12f;
                    hg.childAlignment = TextAnchor.UpperLeft;
                    hg.childControlWidth = hg.childControlHeight = true;
                    hg.childForceExpandWidth = hg.childForceExpandHeight = false;
                    Depth(img, 1);
                }
                StrokeChild(card, CRim, 14f);

                var iconRect = UiRect("Icon", card);
                bool ifresh = _fresh;
                var iconImg = Get<Image>(iconRect.gameObject);
                if (ifresh)
                {
                    var iconLayout = Get<LayoutElement>(iconRect.gameObject);
                    iconLayout.minHeight = iconLayout.preferredHeight = 48f;
                    iconLayout.preferredWidth = iconLayout.minWidth = 48f;
                    iconLayout.flexibleWidth = 0f;
                    // The sprite is set only on a fresh icon object, so a reused card keeps its
                    // earlier icon even if ex.icon differs.
                    iconImg.sprite = IconSprite(ex.icon);
                    iconImg.preserveAspect = true;
                    iconImg.raycastTarget = false;
                }

                var textCol = VBox(card, 6f, "Text Column");
                // VBox leaves _fresh describing the column, so this tests the column itself.
                if (_fresh) Flex(textCol.gameObject, 1f);

                var head = HBox(textCol, 8f, TextAnchor.MiddleLeft, "Title Row");
                var title = Txt(head, ex.title, 20f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh)
                {
                    Flex(title.gameObject, 1f);
                    title.lineSpacing = 14f;
                }
                SmallTag(head, ex.tag, CTeal, Fade(CTeal, 0.14f));

                var body = Txt(textCol, ex.body, 17f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) body.lineSpacing = 16f;
            }
        }

        /// <summary>
        /// Top-left body text with wider line spacing than the 8 that Txt sets.
        /// </summary>
        TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c, string objName = "Text")
        {
            var t = Txt(parent, text, size, c, FontStyles.Normal, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 16f;
            return t;
        }

        /// <summary>
        /// The right-hand label is added only when right is non-empty; a null or empty string gives
        /// a header with the title alone.
        /// </summary>
        void SectionHeader(Transform parent, string title, string right)
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Section Header");
            var h = Txt(row, title, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(h.gameObject, 1f);
            if (!string.IsNullOrEmpty(right)) Txt(row, right, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Right");
        }


        /// <summary>
        /// Creates a container driven by AtomicFlowLayout with the given horizontal and vertical
        /// gaps and no padding; a reused object keeps its earlier spacing.
        /// </summary>
        RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            var flow = UiRect(objName, parent);
            bool fresh = _fresh;
            var panel = Get<AtomicFlowLayout>(flow.gameObject);
            if (fresh)
            {
                panel.spacingX = sx;
                panel.spacingY = sy;
                panel.padding = new RectOffset(0, 0, 0, 0);
            }
            return flow;
        }

        /// <summary>
        /// Changes an existing label's text, skipping a null or destroyed label. Needed because Txt
        /// sets text only on fresh objects.
        /// </summary>
        static void SetText(TMP_Text t, string s)
        {
            if (t) t.text = P(s);
        }

        /// <summary>
        /// Creates or reuses a text object under parent. On a reused object it returns at once, so
        /// s, size, colour, style and alignment are ignored and the text already there stays;
        /// SetText changes it.
        /// </summary>
        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
            FontStyles style = FontStyles.Normal,
            TextAlignmentOptions align = TextAlignmentOptions.TopLeft, string objName = "Text")
        {
            var rect = UiRect(objName, parent);
            bool fresh = _fresh;
            var t = Get<TextMeshProUGUI>(rect.gameObject);
            if (!fresh) return t;
            if (banglaFont) t.font = banglaFont;
            // The size comes from Ch3Layout.TextSize, which is given both the requested size and
            // the parent.
            t.fontSize = Ch3Layout.TextSize(size, parent);
            t.color = c;
            t.fontStyle = style;
            t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;
            // Overflow lets long text run past the rect instead of being cut.
            t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true;
            // The text catches no clicks, so a button behind it still receives them.
            t.raycastTarget = false;
            t.lineSpacing = 8f;
            t.text = P(s);
            return t;
        }

        /// <summary>
        /// Adds an outline image that covers parent and is kept out of its layout. ppu is 32 /
        /// radius: 12 gives 2.667 (16/6) and 14 gives 2.286 (16/7), matching the fill multipliers
        /// of the cards being outlined.
        /// </summary>
        Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            var rect = UiRect("Stroke", parent);
            bool fresh = _fresh;
            var img = Get<Image>(rect.gameObject);
            if (!fresh) return img;

            Stretch(rect, 0f, 0f, 0f, 0f);
            // ignoreLayout stops the parent's layout group from placing the outline as another
            // child beside the content.
            Get<LayoutElement>(rect.gameObject).ignoreLayout = true;
            float ppu = 32f / radius;
            img.sprite = StrokeSprite(ppu);
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = ppu;
            img.color = c;
            img.raycastTarget = false;
            return img;
        }

        /// <summary>
        /// Adds a flat coloured bar of the given height, its width left to the parent layout.
        /// Components are fetched before the fresh check, so a reused rule keeps its earlier height
        /// and colour.
        /// </summary>
        void Rule(Transform parent, Color c, float height)
        {
            var rect = UiRect("Rule", parent);
            bool fresh = _fresh;
            var le = Get<LayoutElement>(rect.gameObject);
            var img = Get<Image>(rect.gameObject);
            if (!fresh) return;
            le.minHeight = le.preferredHeight = height;
            img.color = c;
            img.raycastTarget = false;
        }

        // Viewport + Content form a ScrollRect: a long worksheet scrolls instead of
        // clipping off-screen.
        RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            // Read before the Get<ScrollRect> call below, so it reflects whether the host had a
            // ScrollRect on entry; only then are the scroll settings applied.
            bool hostFresh = !host.GetComponent<ScrollRect>();
            // An invisible Image still counts as a raycast target, so drags over empty parts of
            // the area reach the ScrollRect.
            if (!host.GetComponent<Graphic>())
                host.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);

            sr = Get<ScrollRect>(host.gameObject);

            var vp = UiRect("Viewport", host);
            bool fresh = _fresh;
            // RectMask2D clips the content to the viewport.
            Get<RectMask2D>(vp.gameObject);
            if (fresh) Stretch(vp, 0f, 0f, 0f, 0f);

            var content = UiRect("Content", vp);
            if (_fresh)
            {
                // Top-anchored, stretched across and pivoted at the top, so as the size fitter
                // grows the content height it extends downward from the top edge.
                content.anchorMin = new Vector2(0f, 1f);
                content.anchorMax = new Vector2(1f, 1f);
                content.pivot     = new Vector2(0.5f, 1f);
                content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                var layout = VLayout(content, spacing, pad);
                layout.childAlignment = TextAnchor.UpperLeft;
                var fit = Get<ContentSizeFitter>(content.gameObject);
                fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }

            if (hostFresh)
            {
                sr.horizontal = false;
                sr.vertical = true;
                // Clamped stops scrolling at the content edges with no elastic overshoot.
                sr.movementType = ScrollRect.MovementType.Clamped;
                sr.inertia = true;
                sr.verticalScrollbar = null;
            }

            // Viewport and content are assigned on every call, so a reused host points at the
            // current children.
            sr.viewport = vp;
            sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        /// <summary>
        /// Returns the RectTransform of the object Make gives for objName under parent; callers
        /// read _fresh right after this to decide whether to configure it.
        /// </summary>
        RectTransform UiRect(string objName, Transform parent, bool keep = true)
        {
            return (RectTransform)Make(objName, parent, true, keep).transform;
        }

        /// <summary>
        /// Fills the parent with insets l, b, r, t. offsetMax is negated so positive values pull
        /// inward: Stretch(rt, 4, 0, 4, 0) gives offsetMin (4, 0) and offsetMax (-4, 0), an inset
        /// of 4 on the left and right.
        /// </summary>
        static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(l, b);
            rt.offsetMax = new Vector2(-r, -t);
        }

        /// <summary>
        /// Zero preferred width plus flexibleWidth w makes the width come from spare row space; a
        /// single Flex child of weight 1 takes all space left after its fixed-size siblings.
        /// </summary>
        static void Flex(GameObject go, float w)
        {
            var le = Get<LayoutElement>(go);
            le.flexibleWidth = w;
            le.preferredWidth = 0f;
        }

        /// <summary>
        /// Children are sized by the group, stretched to full width and given their preferred
        /// heights, not stretched vertically.
        /// </summary>
        static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            var g = Get<VerticalLayoutGroup>(rt.gameObject);
            g.spacing = spacing;
            g.padding = pad;
            g.childControlWidth = g.childControlHeight = true;
            g.childForceExpandWidth = true;
            g.childForceExpandHeight = false;
            return g;
        }

        RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            var rt = UiRect(objName, parent);
            bool fresh = _fresh;
            if (fresh)
            {
                var g = VLayout(rt, spacing, new RectOffset(0, 0, 0, 0));
                g.childAlignment = TextAnchor.UpperLeft;
            }
            // Writing the copy back leaves _fresh describing this column when the caller reads it,
            // as ExampleCards does.
            _fresh = fresh;
            return rt;
        }
    }
}
