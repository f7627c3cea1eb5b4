/*
 * Builds the lab's uGUI pieces: toggle rows, info rows and headers, numbered and example cards,
 * scroll areas, flow containers, rules, plain rounded panels and a procedurally drawn rounded
 * texture. Each builder gets its object through UiRect and its components through Get, then reads
 * _fresh right away to decide whether to apply styling; when it is false, styling is skipped and
 * whatever the object already holds stays. Nested builder calls consult _fresh for their own
 * children, so each method copies it into a local before making children. VBox, HBox and Plain
 * write their own value back before returning so callers can test it. Txt writes text only when
 * fresh, so SetText and SetSwitch are how reused widgets get updated.
 */
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch5.Valency {
    public partial class ValencyLab : MonoBehaviour {
        /// <summary>
        /// Builds a card-style toggle row: a flexing label, a state caption, and a 46x26 track
        /// holding a 20px knob. The whole row is the Button, so a click anywhere on it fires
        /// onClick. The returned SwitchRow holds the track, knob and caption, so SetSwitch can
        /// restyle the row later without searching for them.
        /// </summary>
        private SwitchRow Switch(Transform parent, string text, UnityEngine.Events.UnityAction onClick) {
            var row = UiRect("Switch Row", parent);
            // Captured now because the StrokeChild, Txt and UiRect calls below each leave their
            // own child's value in _fresh.
            bool fresh = _fresh;
            var rowImg = Get<Image>(row.gameObject);
            if (fresh) {
                rowImg.sprite = Round;
                rowImg.type = Image.Type.Sliced;
                // Follows the same 32/radius scaling used by Plain and StrokeChild, here for a
                // radius of 12, so the card corners match the 12 passed to StrokeChild below.
                rowImg.pixelsPerUnitMultiplier = 32f / 12f;
                rowImg.color = CPanelCard;
                var hlg = Get<HorizontalLayoutGroup>(row.gameObject);
                hlg.padding = new RectOffset(14, 12, 10, 10);
                hlg.spacing = 10;
                hlg.childAlignment = TextAnchor.MiddleLeft;
                hlg.childControlWidth = hlg.childControlHeight = true;
                hlg.childForceExpandWidth = hlg.childForceExpandHeight = false;
                Depth(rowImg, 1);
            }

            // The outline is made outside the fresh check; StrokeChild applies its own styling
            // only when its child is new.
            StrokeChild(row, CRim, 12);

            var label = Txt(row, text, 18, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            // Here _fresh reflects the label just made by Txt, not the row.
            if (_fresh) {
                Flex(label.gameObject, 1f);
            }

            // Starts with the same caption SetSwitch writes for the off state, so the first build
            // and the SetSwitch call below agree.
            var stateTxt = Txt(row, "বন্ধ", 15, CMuted, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "State");
            if (_fresh) {
                stateTxt.textWrappingMode = TextWrappingModes.NoWrap;
            }

            var track = UiRect("Track", row);
            bool trackFresh = _fresh;
            var trackImg = Get<Image>(track.gameObject);
            if (trackFresh) {
                var le = Get<LayoutElement>(track.gameObject);
                le.preferredWidth = le.minWidth = 46;
                le.preferredHeight = le.minHeight = 26;
                trackImg.sprite = Round;
                trackImg.type = Image.Type.Sliced;
                trackImg.pixelsPerUnitMultiplier = 32f / 13f;
                // The track and knob are not raycast targets, so clicks pass through them to the
                // row.
                trackImg.raycastTarget = false;
            }

            var knob = UiRect("Knob", track);
            bool knobFresh = _fresh;
            var knobImg = Get<Image>(knob.gameObject);
            if (knobFresh) {
                // Anchoring at the left middle of the track makes anchoredPosition.x the knob
                // centre's distance from the track's left edge, which SetSwitch relies on.
                knob.anchorMin = knob.anchorMax = new Vector2(0, 0.5f);
                knob.pivot = new Vector2(0.5f, 0.5f);
                knob.sizeDelta = new Vector2(20, 20);
                knobImg.sprite = Round;
                knobImg.color = Color.white;
                knobImg.raycastTarget = false;
            }

            var btn = Get<Button>(row.gameObject);
            if (fresh) {
                // Tinting the row image gives the whole card the button's hover and press
                // feedback; navigation is turned off so keyboard or gamepad focus never lands on
                // the row.
                btn.targetGraphic = rowImg;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            // Earlier runtime listeners are cleared first, so a reused row runs only this callback.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(onClick);

            var sw = new SwitchRow { track = trackImg, knob = knob, state = stateTxt };
            // Every row, new or reused, leaves here showing the off state; callers switch it on
            // afterwards if needed.
            SetSwitch(sw, false);
            return sw;
        }

        /// <summary>
        /// Paints one switch on or off: green track and caption when on, grey track and muted
        /// caption when off. A null row or a destroyed track makes it do nothing. A missing knob or
        /// caption skips only that part.
        /// </summary>
        private static void SetSwitch(SwitchRow s, bool on) {
            if (s == null || !s.track) {
                return;
            }

            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f);
            if (s.knob) {
                // With the knob 20 wide in a 46 wide track, x=13 spans 3..23 and x=33 spans
                // 23..43, leaving a 3px margin at either end; vertically 20 in 26 also leaves 3px.
                s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0);
            }

            if (!s.state) {
                return;
            }

            s.state.text = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
        }

        /// <summary>
        /// Lays out a dot, a flexing label and a bold right-aligned value in one row. The value
        /// text is returned so its content can be changed later through SetText.
        /// </summary>
        private TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value, Color valueColor) {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Info Row");
            var dotRt = UiRect("Dot", row);
            bool dotFresh = _fresh;
            var dotImg = Get<Image>(dotRt.gameObject);
            if (dotFresh) {
                var le = Get<LayoutElement>(dotRt.gameObject);
                // A fully transparent dot colour collapses the dot to zero size, so the label
                // starts at the row's left edge and only the row spacing remains.
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = dot.a > 0 ? 12f : 0f;
                dotImg.sprite = Round;
                dotImg.color = dot;
                dotImg.raycastTarget = false;
            }

            var labelTxt = Txt(row, label, 18, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) {
                Flex(labelTxt.gameObject, 1f);
            }

            var valTxt = Txt(row, value, 18, valueColor, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) {
                valTxt.textWrappingMode = TextWrappingModes.NoWrap;
            }

            return valTxt;
        }

        /// <summary>
        /// Stacks a top row (a flexing eyebrow text with a muted tag at its right) above a large
        /// bold title, all inside a vertical layout.
        /// </summary>
        private void InfoHeader(Transform parent, string eyebrow, string tag, string title) {
            var wrap = UiRect("Info Header", parent);
            if (_fresh) {
                var vlg = VLayout(wrap, 6f, new RectOffset(4, 4, 6, 2));
                vlg.childAlignment = TextAnchor.UpperLeft;
            }

            var top = HBox(wrap, 8f, TextAnchor.MiddleLeft, "Top");
            var eye = Txt(top, eyebrow, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Eyebrow");
            if (_fresh) {
                Flex(eye.gameObject, 1f);
            }

            SmallTag(top, tag, CMuted, new Color(1, 1, 1, 0.07f));

            var t = Txt(wrap, title, 27, CInk, FontStyles.Bold,
                TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) {
                // Titles at 27pt get 18 line spacing instead of Txt's default 8, which spaces out
                // wrapped lines.
                t.lineSpacing = 18f;
            }
        }

        /// <summary>
        /// Adds one rounded card per item, each with a round teal badge numbered from 1 and the
        /// item text beside it. An empty array adds nothing.
        /// </summary>
        private void PointCards(Transform parent, string[] items) {
            for (int i = 0; i < items.Length; i++) {
                var card = UiRect("Point Card", parent);
                bool fresh = _fresh;
                var img = Get<Image>(card.gameObject);
                if (fresh) {
                    img.sprite = Round;
                    img.type = Image.Type.Sliced;
                    img.pixelsPerUnitMultiplier = 32f / 12f;
                    img.color = CInfoCard;
                    var hlg = Get<HorizontalLayoutGroup>(card.gameObject);
                    hlg.padding = new RectOffset(12, 14, 12, 12);
                    hlg.spacing = 12;
                    hlg.childAlignment = TextAnchor.UpperLeft;
                    hlg.childControlWidth = hlg.childControlHeight = true;
                    hlg.childForceExpandWidth = hlg.childForceExpandHeight = false;
                    Depth(img, 1);
                }

                // The outline radius 14 vs 12 must match the card's 32/12 multiplier above, or the
                // outline and fill corners will differ.
                StrokeChild(card, CRim, 12);

                var num = UiRect("Number", card);
                bool numFresh = _fresh;
                var numImg = Get<Image>(num.gameObject);
                if (numFresh) {
                    var le = Get<LayoutElement>(num.gameObject);
                    le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 30;
                    numImg.sprite = Round;
                    numImg.color = CTeal;
                    numImg.raycastTarget = false;
                    Depth(numImg, 2);
                }

                // Index 0 is shown as 1, so the badges count from one.
                var numTxt = Txt(num, ValencyContent.Bn(i + 1), 17, Hex("08201a", 1f),
                    FontStyles.Bold, TextAlignmentOptions.Center);
                if (numFresh) {
                    // The number fills the 30x30 badge and does not wrap, so it stays centred in
                    // the circle.
                    Stretch(numTxt.rectTransform, 0, 0, 0, 0);
                    numTxt.textWrappingMode = TextWrappingModes.NoWrap;
                }

                // The card's HorizontalLayoutGroup controls child width, and Flex gives the body
                // all width left after the badge, so long points wrap instead of widening the
                // card.
                var bodyTxt = Txt(card, items[i], 19, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft);
                if (_fresh) {
                    Flex(bodyTxt.gameObject, 1f);
                    bodyTxt.lineSpacing = 18f;
                }
            }
        }

        /// <summary>
        /// Adds a header row (bulb icon, title, example count) to parent. It then adds one card per
        /// example directly to parent, so the cards are siblings below the header rather than
        /// children of it.
        /// </summary>
        private void ExampleCards(Transform parent, ValencyContent.Example[] list) {
            var section = HBox(parent, 8f, TextAnchor.MiddleLeft, "Examples Header");
            if (_fresh) {
                var hlg = section.GetComponent<HorizontalLayoutGroup>();
                hlg.padding = new RectOffset(4, 4, 8, 0);
            }

            var bulb = UiRect("Bulb", section);
            bool bulbFresh = _fresh;
            var bulbImg = Get<Image>(bulb.gameObject);
            if (bulbFresh) {
                var le = Get<LayoutElement>(bulb.gameObject);
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 26;
                bulbImg.sprite = IconSprite(9);
                bulbImg.preserveAspect = true;
                bulbImg.raycastTarget = false;
            }

            var title = Txt(section, "বাস্তব জীবনে মিলিয়ে দেখুন", 19, CInk, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) {
                Flex(title.gameObject, 1f);
            }

            // The count comes from list.Length, so it always matches the number of cards built
            // below.
            Txt(section, ValencyContent.Bn(list.Length) + "টি উদাহরণ", 14, CMuted, FontStyles.Normal,
                TextAlignmentOptions.MidlineRight, "Count");

            foreach (ValencyContent.Example ex in list) {
                var card = UiRect("Example Card", parent);
                bool fresh = _fresh;
                var img = Get<Image>(card.gameObject);
                if (fresh) {
                    img.sprite = Round;
                    img.type = Image.Type.Sliced;
                    // Example cards use the 32/14 multiplier to match their 14 radius outline two
                    // lines below.
                    img.pixelsPerUnitMultiplier = 32f / 14f;
                    img.color = CInfoCard;
                    var hlg = Get<HorizontalLayoutGroup>(card.gameObject);
                    hlg.padding = new RectOffset(14, 14, 14, 14);
                    hlg.spacing = 12;
                    hlg.childAlignment = TextAnchor.UpperLeft;
                    hlg.childControlWidth = hlg.childControlHeight = true;
                    hlg.childForceExpandWidth = hlg.childForceExpandHeight = false;
                    Depth(img, 1);
                }

                StrokeChild(card, CRim, 14);

                var icon = UiRect("Icon", card);
                bool iconFresh = _fresh;
                var iconImg = Get<Image>(icon.gameObject);
                if (iconFresh) {
                    var le = Get<LayoutElement>(icon.gameObject);
                    le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 48;
                    // Zero flexible width keeps the icon at exactly 48px while the text column
                    // takes the rest of the row.
                    le.flexibleWidth = 0;
                    iconImg.sprite = IconSprite(ex.icon);
                    iconImg.preserveAspect = true;
                    iconImg.raycastTarget = false;
                }

                var textCol = VBox(card, 6f, "Text Column");
                if (_fresh) {
                    Flex(textCol.gameObject, 1f);
                }

                var titleRow = HBox(textCol, 8f, TextAnchor.MiddleLeft, "Title Row");
                var nameTxt = Txt(titleRow, ex.title, 20, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh) {
                    Flex(nameTxt.gameObject, 1f);
                    nameTxt.lineSpacing = 14f;
                }

                // The tag's fill is the teal text colour faded to 0.14, so it reads as a tinted
                // pill of the same hue.
                SmallTag(titleRow, ex.tag, CTeal, Fade(CTeal, 0.14f));
                var bodyTxt = Txt(textCol, ex.body, 17, CMuted, FontStyles.Normal,
                    TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) {
                    bodyTxt.lineSpacing = 16f;
                }
            }
        }

        /// <summary>
        /// Plain wrapped body text: Txt with top-left alignment and 16 line spacing applied only on
        /// first build.
        /// </summary>
        private TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c,
            string objName = "Text") {
            var t = Txt(parent, text, size, c, FontStyles.Normal, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) {
                t.lineSpacing = 16f;
            }

            return t;
        }

        private void SectionHeader(Transform parent, string title, string right) {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Section Header");
            var t = Txt(row, title, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) {
                Flex(t.gameObject, 1f);
            }

            // A null or empty right text creates no right-hand label, leaving the title alone in
            // the row.
            if (!string.IsNullOrEmpty(right)) {
                Txt(row, right, 14, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Right");
            }
        }

        /// <summary>
        /// Makes a container driven by AtomicFlowLayout with the given horizontal and vertical
        /// spacing and zero padding; the default name is Buttons.
        /// </summary>
        private RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons") {
            var rt = UiRect(objName, parent);
            bool fresh = _fresh;
            var flow = Get<AtomicFlowLayout>(rt.gameObject);
            if (fresh) {
                flow.spacingX = sx;
                flow.spacingY = sy;
                flow.padding = new RectOffset(0, 0, 0, 0);
            }

            return rt;
        }

        /// <summary>
        /// Updates existing text through P even on reused objects; a destroyed or null target is
        /// ignored.
        /// </summary>
        private static void SetText(TMP_Text t, string s) {
            if (t) {
                t.text = P(s);
            }
        }

        /// <summary>
        /// Creates or reuses a TextMeshPro child. On a reused object it returns at once, leaving
        /// font, style and text unchanged, so later changes must go through SetText.
        /// </summary>
        private TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
            FontStyles style = FontStyles.Normal, TextAlignmentOptions align = TextAlignmentOptions.TopLeft,
            string objName = "Text") {
            var rt = UiRect(objName, parent);
            bool fresh = _fresh;
            var t = Get<TextMeshProUGUI>(rt.gameObject);
            if (!fresh) {
                return t;
            }

            if (banglaFont) {
                t.font = banglaFont;
            }

            // The requested size is passed through Ch3Layout.TextSize together with the parent
            // rather than used directly.
            t.fontSize = Ch3Layout.TextSize(size, parent);
            t.color = c;
            t.fontStyle = style;
            t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;
            t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true;
            t.raycastTarget = false;
            // Default spacing is 8; multi-line callers such as InfoText, PointCards and InfoHeader
            // raise it after this call when the object is fresh.
            t.lineSpacing = 8f;
            t.text = P(s);
            return t;
        }

        /// <summary>
        /// Overlays an outline on parent by stretching a sliced stroke sprite over its full rect.
        /// ppu comes from 32/radius, so radius 12 gives about 2.67 and is used both to build the
        /// sprite and as the image multiplier.
        /// </summary>
        private Image StrokeChild(RectTransform parent, Color c, float radius) {
            var stroke = UiRect("Stroke", parent);
            bool fresh = _fresh;
            var img = Get<Image>(stroke.gameObject);
            if (!fresh) {
                return img;
            }

            Stretch(stroke, 0f, 0f, 0f, 0f);
            // Ignoring layout stops the parent's layout group from treating the outline as another
            // row or column entry, which would otherwise take a slot and spacing.
            Get<LayoutElement>(stroke.gameObject).ignoreLayout = true;
            float ppu = 32f / radius;
            img.sprite = StrokeSprite(ppu);
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = ppu;
            img.color = c;
            img.raycastTarget = false;
            return img;
        }

        /// <summary>
        /// Adds a flat coloured bar of fixed height for use as a divider. Both components are
        /// fetched even on reuse so they exist, but their values are set only when fresh.
        /// </summary>
        private void Rule(Transform parent, Color c, float height) {
            var go = UiRect("Rule", parent).gameObject;
            bool fresh = _fresh;
            var le = Get<LayoutElement>(go);
            var img = Get<Image>(go);
            if (!fresh) {
                return;
            }

            le.minHeight = le.preferredHeight = height;
            img.color = c;
            img.raycastTarget = false;
        }

        /// <summary>
        /// Turns host into a vertical ScrollRect with a clipped viewport and a top-anchored content
        /// column, and returns the content for callers to fill. Freshness here is judged by whether
        /// host already had a ScrollRect, not by _fresh.
        /// </summary>
        private RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing) {
            bool fresh = host.GetComponent<ScrollRect>() == null;
            if (!host.GetComponent<Graphic>()) {
                // A ScrollRect needs a raycast-hit graphic on its object to receive drag events,
                // so a fully transparent Image is added when host has none.
                host.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
            }

            sr = Get<ScrollRect>(host.gameObject);
            var viewport = UiRect("Viewport", host);
            bool vpFresh = _fresh;
            Get<RectMask2D>(viewport.gameObject);
            if (vpFresh) {
                Stretch(viewport, 0f, 0f, 0f, 0f);
            }

            var content = UiRect("Content", viewport);
            // Here _fresh reflects the content object just made.
            if (_fresh) {
                // Anchored across the top with a top pivot and a vertical ContentSizeFitter, the
                // content grows downward as children are added and its height becomes the
                // scrollable range.
                content.anchorMin = new Vector2(0, 1);
                content.anchorMax = new Vector2(1, 1);
                content.pivot = new Vector2(0.5f, 1);
                content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                var vlg = VLayout(content, spacing, pad);
                vlg.childAlignment = TextAnchor.UpperLeft;
                var fit = Get<ContentSizeFitter>(content.gameObject);
                fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }

            if (fresh) {
                sr.horizontal = false;
                sr.vertical = true;
                sr.movementType = ScrollRect.MovementType.Clamped;
                sr.inertia = true;
                sr.verticalScrollbar = null;
            }

            // Viewport and content are assigned on every call, outside the fresh checks, so a
            // reused host is always wired to its current children.
            sr.viewport = viewport;
            sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        /// <summary>
        /// Any keep value other than the default is simply passed on to Make.
        /// </summary>
        private RectTransform UiRect(string objName, Transform parent, bool keep = true)
            => (RectTransform)Make(objName, parent, true, keep).transform;

        /// <summary>
        /// Fills the parent's rect with insets in left, bottom, right, top order; offsetMax is
        /// negated so positive right and top values move inward, e.g. (10,0,10,0) leaves 10px free
        /// on each side.
        /// </summary>
        private static void Stretch(RectTransform rt, float l, float b, float r, float t) {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(l, b);
            rt.offsetMax = new Vector2(-r, -t);
        }

        /// <summary>
        /// With preferred width 0, a layout group that controls widths gives this child no width of
        /// its own and only its flexible share of leftover space; that stops long text from pushing
        /// siblings aside.
        /// </summary>
        private static void Flex(GameObject go, float w) {
            var le = Get<LayoutElement>(go);
            le.flexibleWidth = w;
            le.preferredWidth = 0;
        }

        private static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad) {
            var v = Get<VerticalLayoutGroup>(rt.gameObject);
            v.spacing = spacing;
            v.padding = pad;
            v.childControlWidth = v.childControlHeight = true;
            // Children are stretched to the full column width but keep their own heights.
            v.childForceExpandWidth = true;
            v.childForceExpandHeight = false;
            return v;
        }

        private RectTransform VBox(Transform parent, float spacing, string objName = "Column") {
            var rt = UiRect(objName, parent);
            bool fresh = _fresh;
            if (fresh) {
                var v = VLayout(rt, spacing, new RectOffset(0, 0, 0, 0));
                v.childAlignment = TextAnchor.UpperLeft;
            }

            // Puts the box's own freshness back into _fresh so a caller can test it after this
            // returns.
            _fresh = fresh;
            return rt;
        }

        private RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row") {
            var rt = UiRect(objName, parent);
            bool fresh = _fresh;
            var h = Get<HorizontalLayoutGroup>(rt.gameObject);
            if (fresh) {
                h.spacing = spacing;
                h.childAlignment = align;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = false;
                h.childForceExpandHeight = false;
            }

            _fresh = fresh;
            return rt;
        }

        /// <summary>
        /// Makes a rounded, non-interactive filled panel. Width or height at 0 or below leaves that
        /// layout size unset.
        /// </summary>
        private Image Plain(Transform parent, string objName, Color c, float w, float h, float radius) {
            var rt = UiRect(objName, parent);
            bool fresh = _fresh;
            var img = Get<Image>(rt.gameObject);
            if (fresh) {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // The radius is floored at 1, so radius 0 gives a multiplier of 32 rather than
                // dividing by zero.
                img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1, radius);
                img.color = c;
                img.raycastTarget = false;
                var le = Get<LayoutElement>(rt.gameObject);
                if (w > 0) {
                    le.minWidth = le.preferredWidth = w;
                }

                if (h > 0) {
                    le.minHeight = le.preferredHeight = h;
                }
            }

            _fresh = fresh;
            return img;
        }

        /// <summary>
        /// Draws an antialiased white rounded square (or ring when stroke &gt; 0) using a
        /// rounded-box signed distance. s = 2r+4 leaves a 4px straight middle between the corner
        /// arcs, e.g. r=12 gives a 28px texture whose shape reaches every edge.
        /// </summary>
        private static Texture2D RoundTexture(int r, float stroke) {
            int s = r * 2 + 4;
            var tex = new Texture2D(s, s, TextureFormat.RGBA32, false) {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoRound"
            };
            var px = new Color[s * s];
            float c = s * 0.5f;
            for (int y = 0; y < s; y++) {
                for (int x = 0; x < s; x++) {
                    // dx and dy measure each pixel centre's distance beyond the inner box of
                    // half-size c-r (2px); negative values are inside it.
                    float dx = Mathf.Abs(x + 0.5f - c) - (c - r);
                    float dy = Mathf.Abs(y + 0.5f - c) - (c - r);
                    float dist = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0)) +
                                 Mathf.Min(Mathf.Max(dx, dy), 0) - r;
                    // dist is negative inside the shape; alpha fades across one pixel around the
                    // edge, e.g. dist -0.5 gives 1 and dist 0.5 gives 0.
                    float a = Mathf.Clamp01(0.5f - dist);
                    if (stroke > 0f) {
                        // This removes the interior, leaving a ring about stroke pixels wide. For
                        // r=12 and stroke 2, the centre pixel has dist -13.5, so the factor clamps
                        // 0.5-13.5+2 to 0 and the pixel is clear.
                        a *= Mathf.Clamp01(0.5f + dist + stroke);
                    }

                    px[y * s + x] = new Color(1, 1, 1, a);
                }
            }

            tex.SetPixels(px);
            // Uploads the pixels without mipmaps and keeps the texture readable.
            tex.Apply(false, false);
            return tex;
        }
    }
}
