/*
 * Builds the lab's scrolling info screens from code: headers, numbered point cards, example cards,
 * steppers, scroll views, and the procedural textures their sprites can use. The methods are
 * designed to run again over objects that already exist. Each UI object is fetched or made through
 * UiRect, and the shared `_fresh` flag is read right after that call. Layout, colour and font
 * settings are applied only inside `if (_fresh)` blocks, so a reused object keeps what it already
 * has. Because every UiRect call replaces the flag, helpers save it in a local before creating
 * anything else.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

namespace TorsaTra._SSC.Chemistry.Ch12.Life
{
    public partial class LifeLab : MonoBehaviour
    {
        /// <summary>
        /// Builds an eyebrow line (accent text stretched to fill the row, with a small tag at its
        /// right end) above a large title, all stacked in a left-aligned vertical layout.
        /// </summary>
        void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            var header = UiRect("Info Header", parent);
            if (_fresh) VLayout(header, 6, new RectOffset(4, 4, 6, 2)).childAlignment = TextAnchor.UpperLeft;
            var h = HBox(header, 8, TextAnchor.MiddleLeft, "Top");
            var tEyebrow = Txt(h, eyebrow, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Eyebrow");
            if (_fresh) Flex(tEyebrow.gameObject, 1);
            SmallTag(h, tag, CMuted, new Color(1f, 1f, 1f, 0.07f));
            var tTitle = Txt(header, title, 27, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) tTitle.lineSpacing = 18;
        }

        /// <summary>
        /// Makes one card per string in `items`, so an empty array adds nothing. Each card holds a
        /// round teal badge with the one-based index from `LifeContent.Bn(i + 1)`, followed by the
        /// body text, which takes the remaining width.
        /// </summary>
        void PointCards(Transform parent, string[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                var card = UiRect("Point Card", parent);
                var i2 = Get<Image>(card.gameObject);
                if (_fresh)
                {
                    i2.sprite = Round;
                    i2.type = Image.Type.Sliced;
                    // 2.6666667 is 32/12, the same 32/radius rule StrokeChild applies below with
                    // radius 12, so the card's fill and its stroke outline scale their corners
                    // alike.
                    i2.pixelsPerUnitMultiplier = 2.6666667f;
                    i2.color = CInfoCard;
                    var hl = Get<HorizontalLayoutGroup>(card.gameObject);
                    hl.padding = new RectOffset(12, 14, 12, 12);
                    hl.spacing = 12;
                    hl.childAlignment = TextAnchor.UpperLeft;
                    hl.childControlWidth = hl.childControlHeight = true;
                    hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                    Depth(i2, 1);
                }
                StrokeChild(card, CRim, 12f);
                var num = UiRect("Number", card);
                // The badge's fresh state is saved here because the Txt call for its label calls
                // UiRect again and overwrites `_fresh`.
                bool numFresh = _fresh;
                var ni = Get<Image>(num.gameObject);
                if (numFresh)
                {
                    var nle = Get<LayoutElement>(num.gameObject);
                    // Fixing min and preferred size at 30 keeps the badge a 30×30 circle, whatever
                    // the length of the card text beside it.
                    nle.minWidth = nle.minHeight = nle.preferredWidth = nle.preferredHeight = 30;
                    ni.sprite = Round;
                    ni.color = CTeal;
                    ni.raycastTarget = false;
                    Depth(ni, 2);
                }
                var tNum = Txt(num, LifeContent.Bn(i + 1), 17, Hex("08201a"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (numFresh) { Stretch(tNum.rectTransform, 0, 0, 0, 0); tNum.textWrappingMode = TextWrappingModes.NoWrap; }
                var tBody = Txt(card, items[i], 19, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
                if (_fresh) { Flex(tBody.gameObject, 1); tBody.lineSpacing = 18; }
            }
        }

        void ExampleCards(Transform parent, LifeContent.Example[] list)
        {
            // The header row with the icon, title and item count is built even when `list` is
            // empty; the count then reads zero.
            var header = HBox(parent, 8, TextAnchor.MiddleLeft, "Examples Header");
            if (_fresh) header.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(4, 4, 8, 0);
            var bulb = UiRect("Bulb", header);
            bool bulbFresh = _fresh;
            var bi = Get<Image>(bulb.gameObject);
            if (bulbFresh)
            {
                var bl = Get<LayoutElement>(bulb.gameObject);
                bl.minWidth = bl.minHeight = bl.preferredWidth = bl.preferredHeight = 26;
                bi.sprite = IconSprite(9);
                bi.preserveAspect = true;
                bi.raycastTarget = false;
            }
            var tTitle = Txt(header, "বাস্তব জীবনে মিলিয়ে দেখুন", 19, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(tTitle.gameObject, 1);
            // The count is right-aligned at the far end of the row because the title before it is
            // flexible and takes up the free width.
            Txt(header, LifeContent.Bn(list.Length) + "টি উদাহরণ", 14, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Count");
            foreach (var ex in list)
            {
                var card = UiRect("Example Card", parent);
                var i = Get<Image>(card.gameObject);
                if (_fresh)
                {
                    i.sprite = Round;
                    i.type = Image.Type.Sliced;
                    // 32f / 14f matches the 14 radius passed to StrokeChild below, so fill and
                    // outline corners agree.
                    i.pixelsPerUnitMultiplier = 32f / 14f;
                    i.color = CInfoCard;
                    var hl = Get<HorizontalLayoutGroup>(card.gameObject);
                    hl.padding = new RectOffset(14, 14, 14, 14);
                    hl.spacing = 12;
                    hl.childAlignment = TextAnchor.UpperLeft;
                    hl.childControlWidth = hl.childControlHeight = true;
                    hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                    Depth(i, 1);
                }
                StrokeChild(card, CRim, 14f);
                var icon = UiRect("Icon", card);
                var n = Get<Image>(icon.gameObject);
                if (_fresh)
                {
                    var le = Get<LayoutElement>(icon.gameObject);
                    le.minWidth = le.minHeight = le.preferredWidth = le.preferredHeight = 48;
                    // A flexible width of 0 keeps the icon at 48 px while the text column next to
                    // it absorbs any spare width.
                    le.flexibleWidth = 0;
                    n.sprite = IconSprite(ex.icon);
                    n.preserveAspect = true;
                    n.raycastTarget = false;
                }
                var col = VBox(card, 6, "Text Column");
                if (_fresh) Flex(col.gameObject, 1);
                var titleRow = HBox(col, 8, TextAnchor.MiddleLeft, "Title Row");
                var tExTitle = Txt(titleRow, ex.title, 20, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh) { Flex(tExTitle.gameObject, 1); tExTitle.lineSpacing = 14; }
                SmallTag(titleRow, ex.tag, CTeal, Fade(CTeal, 0.14f));
                var tBody = Txt(col, ex.body, 17, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) tBody.lineSpacing = 16;
            }
        }

        /// <summary>
        /// Body text with looser line spacing (16 instead of Txt's default of 8); the spacing is
        /// set only when the text object is new.
        /// </summary>
        TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c, string objName = "Text")
        {
            var t = Txt(parent, text, size, c, FontStyles.Normal, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 16;
            return t;
        }

        void SectionHeader(Transform parent, string title, string right)
        {
            var row = HBox(parent, 8, TextAnchor.MiddleLeft, "Section Header");
            var tTitle = Txt(row, title, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(tTitle.gameObject, 1);
            // The right-hand caption is created only for a non-empty string, so a null or empty
            // `right` leaves just the title in the row.
            if (!string.IsNullOrEmpty(right)) Txt(row, right, 14, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Right");
        }

        /// <summary>
        /// Wraps children with AtomicFlowLayout using separate horizontal and vertical gaps and no
        /// padding; a reused container keeps its earlier spacing.
        /// </summary>
        RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            var f = UiRect(objName, parent);
            var flow = Get<AtomicFlowLayout>(f.gameObject);
            if (_fresh)
            {
                flow.spacingX = sx;
                flow.spacingY = sy;
                flow.padding = new RectOffset(0, 0, 0, 0);
            }
            return f;
        }

        /// <summary>
        /// Unity's overloaded bool test skips null and destroyed components; the string passes
        /// through `P` before it is assigned.
        /// </summary>
        static void SetText(TMP_Text t, string s) { if (t) t.text = P(s); }

        /// <summary>
        /// Gets or creates a TextMeshPro label. For a reused object it returns before doing
        /// anything else, so neither the style nor the passed string `s` is written; only new
        /// objects get the text through SetText.
        /// </summary>
        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
            FontStyles style = FontStyles.Normal,
            TextAlignmentOptions align = TextAlignmentOptions.TopLeft, string objName = "Text")
        {
            var rt = UiRect(objName, parent);
            var t = Get<TextMeshProUGUI>(rt.gameObject);
            if (!_fresh) return t;
            if (banglaFont) t.font = banglaFont;
            // The requested size is passed through Ch3Layout.TextSize together with the parent
            // rather than used directly.
            t.fontSize = TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.TextSize(size, parent);
            t.color = c;
            t.fontStyle = style;
            t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;
            // Wrapping stays on and overflow is allowed, so long text grows taller and lets the
            // parent layout resize instead of being cut off.
            t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true;
            t.raycastTarget = false;
            t.lineSpacing = 8;
            SetText(t, s);
            return t;
        }

        /// <summary>
        /// Adds a full-size outline overlay to `parent`. Setting ignoreLayout keeps the parent's
        /// layout group from placing it as one of the row's items. The sprite and slice multiplier
        /// both use 32/radius; for example, radius 12 gives 2.667 and radius 14 gives 2.286.
        /// </summary>
        Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            var rt = UiRect("Stroke", parent);
            var img = Get<Image>(rt.gameObject);
            if (!_fresh) return img;
            Stretch(rt, 0, 0, 0, 0);
            Get<LayoutElement>(rt.gameObject).ignoreLayout = true;
            float ppu = 32f / radius;
            img.sprite = StrokeSprite(ppu);
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = ppu;
            img.color = c;
            img.raycastTarget = false;
            return img;
        }

        /// <summary>
        /// A horizontal divider whose thickness comes from the min and preferred height; its width
        /// is left to the parent layout.
        /// </summary>
        void Rule(Transform parent, Color c, float height)
        {
            var rt = UiRect("Rule", parent);
            var le = Get<LayoutElement>(rt.gameObject);
            var img = Get<Image>(rt.gameObject);
            if (!_fresh) return;
            le.minHeight = le.preferredHeight = height;
            img.color = c;
            img.raycastTarget = false;
        }

        /// <summary>
        /// Turns `host` into a vertical scroll view and returns the Content rect that callers fill.
        /// The scroll settings are written only when the host had no ScrollRect before this call.
        /// The viewport and content references are assigned again on every call, so they always
        /// point at the current children.
        /// </summary>
        RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            bool storeScroll = !host.GetComponent<ScrollRect>();
            // ScrollRect drags need a raycast target on the host, so a fully transparent Image is
            // added when no Graphic is present.
            if (!host.GetComponent<Graphic>()) host.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
            sr = Get<ScrollRect>(host.gameObject);
            var viewport = UiRect("Viewport", host);
            bool viewportFresh = _fresh;
            Get<RectMask2D>(viewport.gameObject);
            if (viewportFresh) Stretch(viewport, 0, 0, 0, 0);
            var content = UiRect("Content", viewport);
            if (_fresh)
            {
                // Anchoring Content to the top edge across the full width, with its pivot at the
                // top, makes it grow downward as the ContentSizeFitter sets its height to the
                // layout's preferred height.
                content.anchorMin = new Vector2(0, 1);
                content.anchorMax = new Vector2(1, 1);
                content.pivot = new Vector2(0.5f, 1);
                content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                var vlg = VLayout(content, spacing, pad);
                vlg.childAlignment = TextAnchor.UpperLeft;
                Get<ContentSizeFitter>(content.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            if (storeScroll)
            {
                sr.horizontal = false;
                sr.vertical = true;
                sr.movementType = ScrollRect.MovementType.Clamped;
                sr.inertia = true;
                sr.verticalScrollbar = null;
            }
            sr.viewport = viewport;
            sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        /// <summary>
        /// All object creation goes through `Make` with the RectTransform option; the `keep` flag
        /// is passed through unchanged.
        /// </summary>
        RectTransform UiRect(string objName, Transform parent, bool keep = true)
            => (RectTransform)Make(objName, parent, true, keep).transform;

        /// <summary>
        /// The left and bottom values become offsetMin; the right and top values are negated into
        /// offsetMax, so all four act as insets from the parent's edges. (0, 0, 0, 0) fills the
        /// parent exactly.
        /// </summary>
        static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(l, b); rt.offsetMax = new Vector2(-r, -t);
        }

        /// <summary>
        /// A preferred width of 0 means the element's width comes only from its `w` share of the
        /// row's spare space, not from its content.
        /// </summary>
        static void Flex(GameObject go, float w = 1f)
        {
            var le = Get<LayoutElement>(go);
            le.flexibleWidth = w; le.preferredWidth = 0;
        }

        /// <summary>
        /// The children's width and height are controlled by the layout, and widths expand to fill
        /// the column while heights keep their preferred size. The group's properties are set every
        /// time this runs, so callers call it only for new objects.
        /// </summary>
        static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            var vlg = Get<VerticalLayoutGroup>(rt.gameObject);
            vlg.spacing = spacing; vlg.padding = pad;
            vlg.childControlWidth = vlg.childControlHeight = true;
            vlg.childForceExpandWidth = true; vlg.childForceExpandHeight = false;
            return vlg;
        }

        RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            var col = UiRect(objName, parent);
            bool f = _fresh;
            if (f) VLayout(col, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.UpperLeft;
            // Writes back the flag saved after creating the column, so the caller's next `if
            // (_fresh)` check still refers to this column.
            _fresh = f;
            return col;
        }

        /// <summary>
        /// Same flag save-and-restore as VBox. Children keep their preferred widths unless they are
        /// given a flexible width.
        /// </summary>
        RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            var row = UiRect(objName, parent);
            bool f = _fresh;
            var hlg = Get<HorizontalLayoutGroup>(row.gameObject);
            if (f)
            {
                hlg.spacing = spacing; hlg.childAlignment = align;
                hlg.childControlWidth = hlg.childControlHeight = true;
                hlg.childForceExpandWidth = false; hlg.childForceExpandHeight = false;
            }
            _fresh = f;
            return row;
        }

        Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
        {
            var rt = UiRect(objName, parent);
            bool f = _fresh;
            var img = Get<Image>(rt.gameObject);
            if (f)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // Mathf.Max stops a zero or negative radius from dividing by zero: radius 0 gives
                // a multiplier of 32, the same as radius 1.
                img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius);
                img.color = c;
                img.raycastTarget = false;
                var le = Get<LayoutElement>(rt.gameObject);
                // A width or height of 0 or less leaves that dimension to the layout.
                if (w > 0) le.minWidth = le.preferredWidth = w;
                if (h > 0) le.minHeight = le.preferredHeight = h;
            }
            _fresh = f;
            return img;
        }

        /// <summary>
        /// Rasterises a white rounded square with a signed-distance function. Here d is the
        /// distance to an edge with corner radius r, negative inside. The side is 2r+4, which
        /// leaves a 2 px margin so the anti-aliased edge is not clipped.
        /// </summary>
        static Texture2D RoundTexture(int r, float stroke)
        {
            int s = r * 2 + 4;
            var tex = new Texture2D(s, s, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoRound"
            };
            var px = new Color[s * s];
            float c = s * 0.5f;
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    float qx = Mathf.Abs(x + 0.5f - c) - (c - r);
                    float qy = Mathf.Abs(y + 0.5f - c) - (c - r);
                    float d = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) + Mathf.Max(qy, 0) * Mathf.Max(qy, 0))
                              + Mathf.Min(Mathf.Max(qx, qy), 0) - r;
                    // clamp01(0.5 - d) gives a one-pixel soft edge. With stroke > 0 the second
                    // factor removes pixels deeper than `stroke`, leaving a ring. For example,
                    // with r=16 (s=36), the centre pixel has d = -17.5, so a stroke of 2 gives
                    // clamp01(0.5 - 17.5 + 2) = 0, and the centre is empty.
                    float a = Mathf.Clamp01(0.5f - d);
                    if (stroke > 0f) a *= Mathf.Clamp01(0.5f + d + stroke);
                    px[y * s + x] = new Color(1, 1, 1, a);
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Uses the same rounded-square distance with r=32 and a 2 px margin (68×68 texture) to
        /// paint inner lighting. Texture rows start at the bottom, so a positive `shade` is the
        /// upper half: a white highlight. The lower half gets a dark blue-black shadow.
        /// </summary>
        static Texture2D BevelTexture()
        {
            const int r = 32, pad = 2, s = r * 2 + pad * 2;
            var tex = new Texture2D(s, s, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoBevel"
            };
            var px = new Color[s * s];
            float c = s * 0.5f;
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    float qx = Mathf.Abs(x + 0.5f - c) - (c - r);
                    float qy = Mathf.Abs(y + 0.5f - c) - (c - r);
                    float d = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) + Mathf.Max(qy, 0) * Mathf.Max(qy, 0))
                              + Mathf.Min(Mathf.Max(qx, qy), 0) - r;
                    float a = Mathf.Clamp01(0.5f - d);
                    // depth is how far a pixel lies inside the edge; the exponentials fade the
                    // effect inward. Near the top rim the highlight is 0.34 + 0.08 = 0.42 before
                    // the smoothstep and edge factors; the shadow starts at 0.40 and falls faster.
                    float depth = Mathf.Max(0f, -d);
                    float shade = Mathf.Clamp((y + 0.5f - c) / r, -1, 1);
                    Color co;
                    if (shade > 0f)
                    {
                        float hi = 0.34f * Mathf.Exp(-depth / 3.5f) + 0.08f * Mathf.Exp(-depth / 14f);
                        co = new Color(1, 1, 1, hi * Mathf.SmoothStep(0, 1, shade) * a);
                    }
                    else
                    {
                        float sh = 0.40f * Mathf.Exp(-depth / 5f);
                        co = new Color(0f, 0.01f, 0.05f, sh * Mathf.SmoothStep(0, 1, -shade) * a);
                    }
                    px[y * s + x] = co;
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// A 256×64 rounded rectangle with corner radius 14 whose white alpha fades from left to
        /// right. v = (1 - x/255)^1.6 times 0.32 gives an alpha of about 0.32 at the left edge,
        /// about 0.105 at x=128, and 0 at the right edge.
        /// </summary>
        static Texture2D CardGlowTexture()
        {
            const int w = 256, h = 64;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoCardGlow"
            };
            var px = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    float qx = Mathf.Abs(x + 0.5f - w * 0.5f) - (w * 0.5f - 14);
                    float qy = Mathf.Abs(y + 0.5f - h * 0.5f) - (h * 0.5f - 14);
                    float d = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) + Mathf.Max(qy, 0) * Mathf.Max(qy, 0))
                              + Mathf.Min(Mathf.Max(qx, qy), 0) - 14;
                    float a = Mathf.Clamp01(0.5f - d);
                    float v = Mathf.Pow(1f - ((float)x / (w - 1)), 1.6f);
                    px[y * w + x] = new Color(1, 1, 1, a * v * 0.32f);
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Builds a − / value / + row. The value text starts at "0" and is returned inside the
        /// Stepper together with both pills, so callers can update the number later. `dec` and
        /// `inc` are wired to the minus and plus buttons.
        /// </summary>
        Stepper MakeStepper(Transform parent, string label, UnityEngine.Events.UnityAction dec, UnityEngine.Events.UnityAction inc)
        {
            var row = UiRect("Stepper", parent);
            bool f = _fresh;
            var bg = Get<Image>(row.gameObject);
            if (f)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 32f / 12f;
                bg.color = CPanelCard;
                var hl = Get<HorizontalLayoutGroup>(row.gameObject);
                hl.padding = new RectOffset(8, 8, 8, 8);
                hl.spacing = 8;
                hl.childAlignment = TextAnchor.MiddleCenter;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                Depth(bg, 1);
            }
            StrokeChild(row, CRim, 12f);
            var minus = MakePill(row, "−", 1, dec, 26f);
            SizeButton(minus, 54f, 50f);
            var col = VBox(row, 0, "Value Column");
            if (_fresh)
            {
                Flex(col.gameObject, 1);
                col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            }
            var tLabel = Txt(col, label, 16, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
            if (_fresh) tLabel.lineSpacing = 0;
            var val = Txt(col, "0", 27, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
            if (_fresh) val.lineSpacing = 0;
            var plus = MakePill(row, "+", 1, inc, 26f);
            SizeButton(plus, 54f, 50f);
            // Returned for every call, whether the objects are new or reused.
            return new Stepper { value = val, minus = minus, plus = plus };
        }

        /// <summary>
        /// Does nothing for a null pill or one without a button. Otherwise it gives the button a
        /// fixed size with no flexible width, so the stepper's flexible value column takes the rest
        /// of the row.
        /// </summary>
        static void SizeButton(Pill p, float w, float h)
        {
            if (p == null || !p.button) return;
            var le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            le.flexibleWidth = 0;
        }
    }
}
