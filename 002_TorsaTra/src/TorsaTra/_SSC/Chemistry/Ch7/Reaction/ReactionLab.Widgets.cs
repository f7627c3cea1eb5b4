/*
 * Builds the lab's uGUI widgets: a pause button, on/off switch rows, info rows and headers,
 * numbered point cards, example cards, text, outlines, rules, flow and column containers, and a
 * vertical scroll view. Every builder gets its object through UiRect and then reads `_fresh`.
 * Styling and layout settings are applied only when `_fresh` is set, while listeners, outline
 * children and list registrations are applied on every call. Builders that create children first
 * copy `_fresh` into a local, because the children's own UiRect calls are followed by fresh reads
 * of `_fresh`. Pause buttons are collected in `_pauseBtns` so that TogglePause can repaint all of
 * them together.
 */
using TMPro;
using TorsaTra._SSC.Chemistry.Ch7.Reaction;
using UnityEngine;
using UnityEngine.UI;

using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    public partial class ReactionLab : MonoBehaviour
    {
        void Pause(Transform parent)
        {
            // `fresh` holds the button's own state. The icon and label built below read `_fresh`
            // again after their own UiRect calls, so the button-level setup further down must use
            // this copy.
            RectTransform btn = UiRect("Pause Button", parent);
            bool fresh = _fresh;
            Image img = Get<Image>(btn.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // Uses the same 32 / radius ratio that StrokeChild computes for a radius of 12
                // (about 2.667), so the fill and the outline added below get the same sliced
                // multiplier.
                img.pixelsPerUnitMultiplier = 32f / 12f;
                img.color = CPause;
                var hl = Get<HorizontalLayoutGroup>(btn.gameObject);
                hl.padding = new RectOffset(14, 14, 11, 11);
                hl.spacing = 10f; hl.childAlignment = TextAnchor.MiddleCenter;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                Depth(img, 1);
            }
            // Called outside the fresh check, but StrokeChild styles its child only when that
            // child is itself fresh.
            StrokeChild(btn, CRim, 12f);

            RectTransform icon = UiRect("Icon", btn);
            Image iconImg = Get<Image>(icon.gameObject);
            if (_fresh)
            {
                LayoutElement ico = Get<LayoutElement>(icon.gameObject);
                // A fixed 20×20 slot. The layout group controls child sizes, so the icon's size
                // comes from this LayoutElement.
                ico.minWidth = ico.minHeight = ico.preferredHeight = ico.preferredWidth = 20f;
                iconImg.preserveAspect = true; iconImg.raycastTarget = false;
            }

            // The label is created with the "pause" text. UpdatePauseUI overwrites it with the
            // text that matches `_paused`.
            TextMeshProUGUI lbl = Txt(btn, "থামান", 19, CInk, FontStyles.Bold, TextAlignmentOptions.Midline, "Text");
            if (_fresh) lbl.textWrappingMode = TextWrappingModes.NoWrap;

            var b = Get<Button>(btn.gameObject);
            if (fresh)
            {
                b.targetGraphic = img;
                // A tint above 1 lightens on hover. colorMultiplier scales every state tint, so
                // the hover tint works out to about 1.12 × 1.3 ≈ 1.46.
                var cc = b.colors; cc.highlightedColor = new Color(1.12f, 1.12f, 1.15f);
                cc.colorMultiplier = 1.3f; cc.fadeDuration = 0.12f; b.colors = cc;
                // With navigation off, keyboard or gamepad focus never moves onto the button.
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Any earlier TogglePause is taken off first, so a reused button keeps a single listener.
            b.onClick.RemoveListener(TogglePause);
            b.onClick.AddListener(TogglePause);
            Get<Ch3.AtomicModel.AtomicCardFX>(btn.gameObject);

            // An entry is added on every call, including rebuilds. UpdatePauseUI skips entries
            // whose icon or label no longer exists.
            _pauseBtns.Add(new PauseButton { icon = iconImg, label = lbl });
        }

        void TogglePause()
        {
            // The flag flips first, so UpdatePauseUI paints the new state on every registered
            // button.
            _paused = !_paused;
            UpdatePauseUI();
        }

        void UpdatePauseUI()
        {
            // Both sprites are requested by key, each with a delegate that paints the icon white
            // at 96.
            Sprite pauseSprite = PersistSprite("sprite_icon_pause",
                delegate { return RadioactiveIcons.Paint(RadioactiveIcons.Pause, Color.white, 96); }, 0f);
            Sprite playSprite = PersistSprite("sprite_icon_play",
                delegate { return RadioactiveIcons.Paint(RadioactiveIcons.Play, Color.white, 96); }, 0f);

            foreach (var b in _pauseBtns)
            {
                // Each button shows the action a tap will take: the play icon while paused and the
                // pause icon while running. The label switches in step with the icon.
                if (b.icon) b.icon.sprite = _paused ? playSprite : pauseSprite;
                if (b.label) b.label.text = P(_paused ? "চালান" : "থামান");
            }
        }

        SwitchRow Switch(Transform parent, string text, UnityEngine.Events.UnityAction onClick)
        {
            RectTransform card = UiRect("Switch Row", parent);
            // Kept in a local because the label, status, track and knob children re-read `_fresh`
            // after their own UiRect calls.
            bool fresh = _fresh;
            Image cardImg = Get<Image>(card.gameObject);
            if (fresh)
            {
                cardImg.sprite = Round;
                cardImg.type = Image.Type.Sliced;
                cardImg.pixelsPerUnitMultiplier = 32f / 12f;
                cardImg.color = CPanelCard;
                var hl = Get<HorizontalLayoutGroup>(card.gameObject);
                hl.padding = new RectOffset(14, 12, 10, 10);
                hl.spacing = 10;                                          // gap between sentence + On/Off
                hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                Depth(cardImg, 1);
            }
            StrokeChild(card, CRim, 12f);

            // Label
            TextMeshProUGUI label = Txt(card, text, 18, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            // Flex drops the label's preferred width to 0 and gives it all the leftover width. A
            // long sentence therefore wraps instead of pushing the status and track out of the
            // row.
            if (_fresh) Flex(label.gameObject, 1f);       // absorb width so the whole text fits; the switch flows right after

            // Status
            TextMeshProUGUI status = Txt(card, "বন্ধ", 15, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) status.textWrappingMode = TextWrappingModes.NoWrap;

            // Created AFTER state → draws on top, flips green/grey independently of chapter theme.
            RectTransform track = UiRect("Track", card);
            Image trackImg = Get<Image>(track.gameObject);
            if (_fresh)
            {
                LayoutElement tle = Get<LayoutElement>(track.gameObject);
                // The track is 46×26. The knob positions in SetSwitch depend on this 46 width.
                tle.minWidth = tle.preferredWidth = 46f;
                tle.minHeight = tle.preferredHeight = 26f;
                trackImg.sprite = Round;
                trackImg.type = Image.Type.Sliced;
                trackImg.pixelsPerUnitMultiplier = 32f / 13f;
                trackImg.raycastTarget = false;
            }

            RectTransform knob = UiRect("Knob", track);
            Image knobImg = Get<Image>(knob.gameObject);
            if (_fresh)
            {
                // With the anchor at the track's left-middle, anchoredPosition.x becomes a
                // distance from the left edge. SetSwitch uses it to slide the knob.
                knob.anchorMin = knob.anchorMax = new Vector2(0f, 0.5f);  // pin to LEFT; X = explicit position
                knob.pivot = new Vector2(0.5f, 0.5f);
                knob.sizeDelta = new Vector2(20f, 20f);
                knobImg.sprite = Round;
                knobImg.color = Color.white;
                knobImg.raycastTarget = false;
            }

            var b = Get<Button>(card.gameObject);                // card is the tap target
            if (fresh)
            {
                b.targetGraphic = cardImg;
                b.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // All earlier listeners are cleared, so a rebuilt row runs only the onClick passed in
            // now.
            b.onClick.RemoveAllListeners();
            // The row does not toggle itself on a tap. The onClick callback has to call SetSwitch
            // with the new state.
            b.onClick.AddListener(onClick);

            SwitchRow sw = new SwitchRow { track = trackImg, knob = knob, state = status };
            // Every row starts in the off state. This runs on each call, so a rebuild resets the
            // visuals to off until the caller sets them again.
            SetSwitch(sw, false);   // initial visual state
            return sw;
        }

        static void SetSwitch(SwitchRow s, bool on)
        {
            // Nothing happens when the row is null or its track is missing. The knob and status
            // are each checked separately below.
            if (s == null || !s.track) return;
            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f); // green / muted slate
            // A 20-wide knob on a 46-wide track: at x = 13 its left edge sits at 3, and at x = 33
            // its right edge sits at 43. That leaves a 3-unit margin on each side.
            if (s.knob) s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0f);
            if (s.state)
            {
                s.state.text = P(on ? "চালু" : "বন্ধ");
                // The "on" colour is the same as the track's "on" colour. The "off" state goes
                // back to the muted text colour.
                s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
            }
        }

        TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor)
        {
            RectTransform row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");
            RectTransform dotRt = UiRect("Dot", row);
            Image dotImg = Get<Image>(dotRt.gameObject);
            if (_fresh)
            {
                LayoutElement le = Get<LayoutElement>(dotRt.gameObject);
                // A fully transparent dot colour collapses the dot to 0×0, so the row starts
                // directly with the label. The size is set only when the row is first created.
                le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight =
                    dot.a > 0 ? 12f : 0f;
                dotImg.sprite = Round; dotImg.color = dot; dotImg.raycastTarget = false;
            }
            TextMeshProUGUI label2 = Txt(row, label, 18, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(label2.gameObject, 1f);                                  // takes the free space → full sentence visible
            TextMeshProUGUI val = Txt(row, value, 18, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) val.textWrappingMode = TextWrappingModes.NoWrap;
            // Only the value text is returned, so the caller can update it later (for example
            // through SetText) without looking it up.
            return val;
        }

        void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            RectTransform head = UiRect("Info Header", parent);
            if (_fresh)
            {
                // Stacks the eyebrow line, the tag row and the title from the top-left, 6 apart.
                var g = VLayout(head, 6f, new RectOffset(4, 4, 6, 2));
                g.childAlignment = TextAnchor.UpperLeft;
            }
            var eb = Txt(head, eyebrow, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh) eb.lineSpacing = 0f;
            RectTransform tg = HBox(head, 8f, TextAnchor.MiddleLeft, "Top");
            // The tag gets its own horizontal row, so it keeps its natural width instead of
            // stretching across the header.
            SmallTag(tg, tag, CMuted, new Color(1f, 1f, 1f, .07f));
            var ti = Txt(head, title, 27, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) ti.lineSpacing = 18f;
        }

        void PointCards(Transform parent, string[] items)
        {
            // Builds one card per item, so an empty array adds nothing.
            for (int i = 0; i < items.Length; i++)
            {
                RectTransform card = UiRect("Point Card", parent);
                Image cardImg = Get<Image>(card.gameObject);
                if (_fresh)
                {
                    cardImg.sprite = Round;
                    cardImg.type = Image.Type.Sliced;
                    cardImg.pixelsPerUnitMultiplier = 32f / 12f;
                    cardImg.color = CInfoCard;
                    var hl = Get<HorizontalLayoutGroup>(card.gameObject);
                    hl.padding = new RectOffset(12, 14, 12, 12);
                    hl.spacing = 12f;
                    hl.childAlignment = TextAnchor.UpperLeft;
                    hl.childControlWidth = hl.childControlHeight = true;
                    hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                    Depth(cardImg, 1);
                }
                StrokeChild(card, CRim, 12f);

                // Number badge: Bangla digit on a teal badge
                RectTransform num = UiRect("Number", card);
                // Kept in a local because the digit text built inside the badge re-reads `_fresh`
                // through its own UiRect call.
                bool numFresh = _fresh;
                Image numImg = Get<Image>(num.gameObject);
                if (numFresh)
                {
                    LayoutElement le = Get<LayoutElement>(num.gameObject);
                    le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 30f;
                    numImg.sprite = Round;
                    numImg.color = CTeal;
                    numImg.raycastTarget = false;
                    Depth(numImg, 2);
                }
                // Numbering starts at 1: the item at index 0 shows Bn(1).
                var n = Txt(num, ReactionContent.Bn(i + 1), 17, Hex("08201a", 1f), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                // The digit fills the whole 30×30 badge and is centred, without wrapping.
                if (numFresh) { Stretch(n.rectTransform, 0, 0, 0, 0); n.textWrappingMode = TextWrappingModes.NoWrap; }

                var t = Txt(card, items[i], 19, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
                // `_fresh` here reflects the item text's own object, because Txt has just created
                // it.
                if (_fresh) { Flex(t.gameObject, 1f); t.lineSpacing = 18f; }                       // wraps inside free width → never spills into the next card
            }
        }

        void ExampleCards(Transform parent, ReactionContent.Example[] list)
        {
            RectTransform head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Examples Header");
            // The header is padded 8 on top to set it apart from the content above it.
            if (_fresh) head.GetComponent<HorizontalLayoutGroup>().padding =
                new RectOffset(4, 4, 8, 0);
            RectTransform bulb = UiRect("Bulb", head);
            Image bulbImg = Get<Image>(bulb.gameObject);
            if (_fresh)
            {
                LayoutElement le = Get<LayoutElement>(bulb.gameObject);
                le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 26f;
                bulbImg.sprite = IconSprite(Ch7Icon.Compass);
                bulbImg.preserveAspect = true; bulbImg.raycastTarget = false;
            }
            TextMeshProUGUI ht = Txt(head, "বাস্তব জীবনে মিলিয়ে দেখুন", 19, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(ht.gameObject, 1f);
            // The count is built from list.Length. An empty list still produces the header with a
            // zero count and no cards.
            Txt(head, ReactionContent.Bn(list.Length) + "টি উদাহরণ", 14, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Count");

            foreach (var ex in list)
            {
                // Cards are added to `parent` as siblings of the header, not inside it.
                RectTransform card = UiRect("Example Card", parent);
                Image cardImg = Get<Image>(card.gameObject);
                if (_fresh)
                {
                    cardImg.sprite = Round;
                    cardImg.type = Image.Type.Sliced;
                    cardImg.pixelsPerUnitMultiplier = 32f / 14f;
                    cardImg.color = CInfoCard;
                    var hl = Get<HorizontalLayoutGroup>(card.gameObject);
                    hl.padding = new RectOffset(14, 14, 14, 14);
                    hl.spacing = 12f;
                    hl.childAlignment = TextAnchor.UpperLeft;
                    hl.childControlWidth = hl.childControlHeight = true;
                    hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                    Depth(cardImg, 1);
                }
                StrokeChild(card, CRim, 14f);           // fine static outline

                RectTransform iconRt = UiRect("Icon", card);
                Image iconImg = Get<Image>(iconRt.gameObject);
                if (_fresh)
                {
                    LayoutElement le = Get<LayoutElement>(iconRt.gameObject);
                    le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 48f;
                    // flexibleWidth 0 keeps the icon at exactly 48 wide, so the text column gets
                    // all the extra width.
                    le.flexibleWidth = 0f;
                    iconImg.sprite = IconSprite(ex.icon);
                    iconImg.preserveAspect = true; iconImg.raycastTarget = false;
                }

                RectTransform txtCol = VBox(card, 6f, "Text Column");
                // The column takes the leftover width, which lets both the title and the body wrap
                // inside the card.
                if (_fresh) Flex(txtCol.gameObject, 1f);

                RectTransform tRow = HBox(txtCol, 8f, TextAnchor.MiddleLeft, "Title Row");
                var tt = Txt(tRow, ex.title, 20, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh) { Flex(tt.gameObject, 1f); tt.lineSpacing = 14f; }                     // title wraps too if a card is narrow
                // The tag is tinted teal on a 0.14-alpha teal background, taken from the same
                // colour through Fade.
                SmallTag(tRow, ex.tag, CTeal, Fade(CTeal, 0.14f));
                var bd = Txt(txtCol, ex.body, 17, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) bd.lineSpacing = 16f;
            }
        }

        TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c, string objName = "Text")
        {
            var t = Txt(parent, text, size, c, FontStyles.Normal, TextAlignmentOptions.TopLeft, objName);
            // The 16 line spacing replaces the 8 that Txt sets, and only on first creation.
            if (_fresh) t.lineSpacing = 16f;
            return t;
        }

        void SectionHeader(Transform parent, string title, string right)
        {
            RectTransform head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Section Header");
            TextMeshProUGUI ht = Txt(head, title, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(ht.gameObject, 1f);
            // The right-hand text is created only when a non-empty string is given, so a null or
            // empty value leaves the title alone in the row.
            if (!string.IsNullOrEmpty(right))
                Txt(head, right, 14, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Right");
        }

        RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            RectTransform rt = UiRect(objName, parent);
            bool fresh = _fresh;
            var fl = Get<AtomicFlowLayout>(rt.gameObject);
            if (fresh)
            {
                fl.spacingX = sx; fl.spacingY = sy;
                // Spacing and padding are set only when the container is fresh. On a rebuild, new
                // sx and sy values are not applied.
                fl.padding = new RectOffset(0, 0, 0, 0);
            }
            return rt;
        }

        /// <summary>
        /// P is applied first and the result is assigned only if it differs from the current text,
        /// so unchanged values leave the text untouched. Missing or destroyed targets are skipped.
        /// </summary>
        static void SetText(TMP_Text t, string s) { if (t && t.text != (s = P(s))) t.text = s; }

        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c, FontStyles style = FontStyles.Normal,
            TextAlignmentOptions align = TextAlignmentOptions.TopLeft, string objName = "Text")
        {
            RectTransform rt = UiRect(objName, parent);
            bool fresh = _fresh;
            TextMeshProUGUI t = Get<TextMeshProUGUI>(rt.gameObject);
            // A reused text object is returned as it is, without applying the new string or style.
            // Later changes have to go through SetText or direct assignment.
            if (!fresh) return t;
            // The Bangla font is used only when one is assigned. Otherwise the component keeps its
            // current font.
            if (banglaFont) t.font = banglaFont;
            // The requested size passes through Ch3Layout.TextSize together with the parent, so
            // the size actually used can differ from `size`.
            t.fontSize = Ch3Layout.TextSize(size, parent);
            t.color = c;
            t.fontStyle = style;
            t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;
            t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true;
            t.raycastTarget = false;
            t.lineSpacing = 8f;
            // The string passes through P before display, just as it does in SetText and
            // UpdatePauseUI.
            t.text = P(s);
            return t;
        }

        Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            RectTransform rt = UiRect("Stroke", parent);
            bool fresh = _fresh;
            Image img = Get<Image>(rt.gameObject);
            if (!fresh) return img;
            Stretch(rt, 0f, 0f, 0f, 0f);
            // ignoreLayout lets the outline cover the parent's full rect without taking a slot in
            // the parent's layout group.
            Get<LayoutElement>(rt.gameObject).ignoreLayout = true;
            // A smaller radius gives a larger multiplier. For example, radius 12 gives about 2.667
            // and radius 14 gives about 2.286. The same value picks the stroke sprite and sets the
            // slice multiplier.
            float ppu = 32f / radius;
            img.sprite = StrokeSprite(ppu);
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = ppu;
            img.color = c;
            img.raycastTarget = false;
            return img;
        }

        void Rule(Transform parent, Color c, float height)
        {
            RectTransform rt = UiRect("Rule", parent);
            bool fresh = _fresh;
            // Both components are fetched before the fresh check, so a reused rule keeps its
            // earlier height and colour.
            LayoutElement le = Get<LayoutElement>(rt.gameObject);
            Image img = Get<Image>(rt.gameObject);
            if (!fresh) return;
            le.minHeight = le.preferredHeight = height;
            img.color = c;
            img.raycastTarget = false;
        }

        RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            // Checked before Get<ScrollRect> runs below, so the scroll settings further down are
            // applied only when the host had no ScrollRect yet.
            bool firstSetup = !host.GetComponent<ScrollRect>();
            if (!host.GetComponent<Graphic>())
                host.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            sr = Get<ScrollRect>(host.gameObject);

            RectTransform viewport = UiRect("Viewport", host);
            bool fresh = _fresh;
            // RectMask2D clips the content to the viewport's rect.
            Get<RectMask2D>(viewport.gameObject);
            if (fresh) Stretch(viewport, 0f, 0f, 0f, 0f);

            RectTransform content = UiRect("Content", viewport);
            if (_fresh)
            {
                // The content is anchored across the top and pivots at its top edge. As the
                // ContentSizeFitter grows it to the vertical layout's preferred height, it extends
                // downward and scrolls from the top.
                content.anchorMin = new Vector2(0f, 1f);
                content.anchorMax = new Vector2(1f, 1f);
                content.pivot = new Vector2(0.5f, 1f);
                content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                VLayout(content, spacing, pad).childAlignment = TextAnchor.UpperLeft;
                Get<ContentSizeFitter>(content.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }

            if (firstSetup)
            {
                sr.horizontal = false;
                sr.vertical = true;
                sr.movementType = ScrollRect.MovementType.Clamped;
                sr.inertia = true;
                sr.verticalScrollbar = null;
            }
            // The viewport and content are reassigned on every call, so the ScrollRect always
            // points at the objects this call returns.
            sr.viewport = viewport;
            sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        RectTransform UiRect(string objName, Transform parent, bool keep = true)
        {
            // Passes the name, parent and keep flag to Make with `true`, and casts the result's
            // transform to RectTransform.
            return (RectTransform)Make(objName, parent, true, keep).transform;
        }

        static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(l, b);
            // The four values are insets from the parent's edges, and the right and top ones are
            // negated. For example, Stretch(rt, 4, 0, 4, 0) sits 4 in from the left and right and
            // fills the full height.
            rt.offsetMax = new Vector2(-r, -t);
        }

        static void Flex(GameObject go, float w)
        {
            LayoutElement le = Get<LayoutElement>(go);
            le.flexibleWidth = w;
            // With a preferred width of 0, the width comes only from leftover space in a layout
            // group that controls child width. Text content therefore cannot widen the element.
            le.preferredWidth = 0f;
        }

        static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            var g = Get<VerticalLayoutGroup>(rt.gameObject);
            g.spacing = spacing;
            g.padding = pad;
            g.childControlWidth = g.childControlHeight = true;
            // Children are stretched to the full column width but keep their own preferred
            // heights.
            g.childForceExpandWidth = true;
            g.childForceExpandHeight = false;
            return g;
        }

        RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            RectTransform rt = UiRect(objName, parent);
            bool fresh = _fresh;
            if (fresh)
                VLayout(rt, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.UpperLeft;
            // Sets `_fresh` back to the column's own state, so a caller that reads `_fresh` after
            // VBox sees whether the column itself was fresh.
            _fresh = fresh;
            return rt;
        }
    }
}
