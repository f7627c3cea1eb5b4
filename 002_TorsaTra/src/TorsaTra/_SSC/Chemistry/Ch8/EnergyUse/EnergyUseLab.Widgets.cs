/*
 * Builds the uGUI widgets of the energy-use lab: header blocks, numbered point cards, example
 * cards, a scroll area, steppers, and the procedural textures behind rounded panels. Every widget
 * object is created through UiRect, and each setup block runs only while _fresh is set just after
 * that call, so building over an existing hierarchy reuses the objects and keeps their earlier
 * styling. Cards combine a sliced Round panel, a stretched stroke overlay from StrokeChild whose
 * corner scale matches the panel radius, and layout groups from HBox, VBox or VLayout. Text goes
 * through Txt, which styles only new objects; SetText changes text afterwards.
 */
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    // ============================================================
    // Ch8 শক্তির ব্যবহার design layer. It reuses the Ch3 atomic
    // layout, then builds rounded info cards, clean example cards
    // and steppers on top of it.
    // ============================================================
    public partial class EnergyUseLab : MonoBehaviour
    {
        /// <summary>
        /// Stacks three pieces vertically: an accent eyebrow line, a row holding a small muted tag,
        /// and a large bold title.
        /// </summary>
        void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            RectTransform wrap = UiRect("Info Header", parent, true);
            // The vertical layout is applied only when the wrapper is new, so a reused header
            // keeps its spacing and padding.
            if (_fresh)
            {
                VLayout(wrap, 6f, new RectOffset(4, 4, 6, 2)).childAlignment =
                    TextAnchor.UpperLeft;
            }

            TextMeshProUGUI label = Txt(wrap, eyebrow, 16f, CAccent, FontStyles.Bold,
                TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh) label.lineSpacing = 0f;

            RectTransform head = HBox(wrap, 8f, TextAnchor.MiddleLeft, "Top");
            SmallTag(head, tag, CMuted, new Color(1f, 1f, 1f, 0.07f));

            TextMeshProUGUI h = Txt(wrap, title, 27f, CInk, FontStyles.Bold,
                TextAlignmentOptions.TopLeft, "Title");
            // Each `if (_fresh)` after a Txt call tests the flag as it stands after that text
            // object was made, not the wrapper's earlier state.
            if (_fresh) h.lineSpacing = 18f;
        }

        /// <summary>
        /// Makes one card per item, each holding a round number dot and the item text. An empty
        /// array builds nothing, and a null array throws on Length.
        /// </summary>
        void PointCards(Transform parent, string[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                RectTransform card = UiRect("Point Card", parent, true);
                Image panel = Get<Image>(card.gameObject);
                if (_fresh)
                {
                    panel.sprite = Round;
                    panel.type = Image.Type.Sliced;
                    // A multiplier of 32/12 matches the 12 radius passed to StrokeChild below, so
                    // panel and stroke corners line up.
                    panel.pixelsPerUnitMultiplier = 32f / 12f;
                    panel.color = CInfoCard;

                    HorizontalLayoutGroup pad =
                        Get<HorizontalLayoutGroup>(card.gameObject);
                    pad.padding = new RectOffset(12, 14, 12, 12);
                    pad.spacing = 12f;
                    pad.childAlignment = TextAnchor.UpperLeft;
                    // Children are sized by the group but not stretched, so the dot keeps its 30
                    // px and only the text, given flex below, takes the leftover width.
                    pad.childControlWidth = pad.childControlHeight = true;
                    pad.childForceExpandWidth = pad.childForceExpandHeight = false;
                    Depth(panel, 1);
                }
                StrokeChild(card, CRim, 12f);

                RectTransform dot = UiRect("Number", card, true);
                // Kept so the dot's second setup block, which runs after the Txt call, still
                // follows the dot's own state rather than whatever _fresh holds after Txt.
                bool dotFresh = _fresh;
                Image box = Get<Image>(dot.gameObject);
                if (dotFresh)
                {
                    LayoutElement ldot = Get<LayoutElement>(dot.gameObject);
                    ldot.minWidth = ldot.minHeight = ldot.preferredWidth =
                        ldot.preferredHeight = 30f;

                    box.sprite = Round;
                    box.color = CTeal;
                    box.raycastTarget = false;
                    Depth(box, 2);
                }
                // Numbering is one-based: the first item is passed to UseContent.Bn as 1.
                TextMeshProUGUI n = Txt(dot, UseContent.Bn(i + 1), 17f, Hex("08201a"),
                    FontStyles.Bold, TextAlignmentOptions.Center);
                if (dotFresh)
                {
                    // The number fills the whole 30 px dot with no wrap, so a two-digit value
                    // stays on one centred line.
                    Stretch(n.rectTransform, 0, 0, 0, 0);
                    n.textWrappingMode = TextWrappingModes.NoWrap;
                }

                TextMeshProUGUI text = Txt(card, items[i], 19f, CInk,
                    FontStyles.Normal, TextAlignmentOptions.TopLeft);
                if (_fresh)
                {
                    Flex(text.gameObject, 1f);
                    text.lineSpacing = 18f;
                }
            }
        }

        /// <summary>
        /// Builds a header row with an icon, title and item count, followed by one card per
        /// example. An empty list still gets a header, with a count of zero.
        /// </summary>
        void ExampleCards(Transform parent, UseContent.Example[] list)
        {
            RectTransform header = HBox(parent, 8f, TextAnchor.MiddleLeft, "Examples Header");
            if (_fresh)
                header.GetComponent<HorizontalLayoutGroup>().padding =
                    new RectOffset(4, 4, 8, 0);

            RectTransform bulb = UiRect("Bulb", header, true);
            Image b = Get<Image>(bulb.gameObject);
            if (_fresh)
            {
                LayoutElement lb = Get<LayoutElement>(bulb.gameObject);
                lb.minWidth = lb.minHeight = lb.preferredWidth =
                    lb.preferredHeight = 26f;
                b.sprite = IconSprite(9);
                b.preserveAspect = true;
                b.raycastTarget = false;
            }

            TextMeshProUGUI title = Txt(header, "বাস্তব জীবনে মিলিয়ে দেখুন", 19f,
                CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(title.gameObject, 1f);
            // The count text has no flex, so the flexible title pushes it against the right edge
            // of the row.
            Txt(header, UseContent.Bn(list.Length) + "টি উদাহরণ", 14f, CMuted,
                FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Count");

            foreach (UseContent.Example e in list)
            {
                RectTransform card = UiRect("Example Card", parent, true);
                Image panel = Get<Image>(card.gameObject);
                if (_fresh)
                {
                    panel.sprite = Round;
                    panel.type = Image.Type.Sliced;
                    // Example cards use radius 14 here and in their StrokeChild call, rounder than
                    // the point cards' 12.
                    panel.pixelsPerUnitMultiplier = 32f / 14f;
                    panel.color = CInfoCard;

                    HorizontalLayoutGroup pad =
                        Get<HorizontalLayoutGroup>(card.gameObject);
                    pad.padding = new RectOffset(14, 14, 14, 14);
                    pad.spacing = 12f;
                    pad.childAlignment = TextAnchor.UpperLeft;
                    pad.childControlWidth = pad.childControlHeight = true;
                    pad.childForceExpandWidth = pad.childForceExpandHeight = false;
                    Depth(panel, 1);
                }
                StrokeChild(card, CRim, 14f);

                RectTransform icon = UiRect("Icon", card, true);
                Image img = Get<Image>(icon.gameObject);
                if (_fresh)
                {
                    LayoutElement l = Get<LayoutElement>(icon.gameObject);
                    l.minWidth = l.minHeight = l.preferredWidth =
                        l.preferredHeight = 48f;
                    // A fixed 48 px icon with zero flexible width leaves all spare width to the
                    // text column.
                    l.flexibleWidth = 0f;
                    img.sprite = IconSprite(e.icon);
                    img.preserveAspect = true;
                    img.raycastTarget = false;
                }

                RectTransform body = VBox(card, 6f, "Text Column");
                if (_fresh) Flex(body.gameObject, 1f);

                RectTransform trow = HBox(body, 8f, TextAnchor.MiddleLeft, "Title Row");
                TextMeshProUGUI et = Txt(trow, e.title, 20f, CInk, FontStyles.Bold,
                    TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh)
                {
                    Flex(et.gameObject, 1f);
                    et.lineSpacing = 14f;
                }
                // The tag background is the teal tag colour faded to 0.14, so the tag reads as a
                // tint of the same hue.
                SmallTag(trow, e.tag, CTeal, Fade(CTeal, 0.14f));

                TextMeshProUGUI eb = Txt(body, e.body, 17f, CMuted,
                    FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) eb.lineSpacing = 16f;
            }
        }

        /// <summary>
        /// Wraps Txt for plain body text, setting its line spacing to 16 only on a new object, and
        /// returns the text for later updates.
        /// </summary>
        TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c, string objName = "Text")
        {
            TextMeshProUGUI t = Txt(parent, text, size, c, FontStyles.Normal,
                TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 16f;
            return t;
        }
        /// <summary>
        /// The title has flexible width, so an optional right-hand note sits at the far right. The
        /// note is left out when right is null or empty.
        /// </summary>
        void SectionHeader(Transform parent, string title, string right = "")
        {
            RectTransform row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Section Header");
            TextMeshProUGUI l = Txt(row, title, 16f, CAccent, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(l.gameObject, 1f);
            if (!string.IsNullOrEmpty(right))
                Txt(row, right, 14f, CMuted, FontStyles.Normal,
                    TextAlignmentOptions.MidlineRight, "Right");
        }
        /// <summary>
        /// Returns a container driven by AtomicFlowLayout with the given horizontal and vertical
        /// gaps and no padding; spacing is applied only when the container is new.
        /// </summary>
        RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            RectTransform f = UiRect(objName, parent, true);
            AtomicFlowLayout fl = Get<AtomicFlowLayout>(f.gameObject);
            if (_fresh)
            {
                fl.spacingX = sx; fl.spacingY = sy;
                fl.padding = new RectOffset(0, 0, 0, 0);
            }
            return f;
        }
        /// <summary>
        /// Returns at once on a null or destroyed text. The assignment happens only when the
        /// processed string differs, so repeated calls with the same value do not re-mark the text
        /// for rebuild.
        /// </summary>
        static void SetText(TMP_Text t, string s)
        {
            if (!t) return;
            string v = P(s);
            if (t.text != v) t.text = v;
        }
        /// <summary>
        /// On a reused object, returns the existing text untouched, including its content, so
        /// changing content later needs SetText. On a new one it sets font, size, colour and
        /// wrapping and makes the text non-interactive.
        /// </summary>
        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
            FontStyles style = FontStyles.Normal,
            TextAlignmentOptions align = TextAlignmentOptions.TopLeft,
            string objName = "Text")
        {
            RectTransform r = UiRect(objName, parent, true);
            TextMeshProUGUI t = Get<TextMeshProUGUI>(r.gameObject);
            if (!_fresh) return t;
            // The Bangla font replaces the default only when one is assigned.
            if (banglaFont) t.font = banglaFont;
            // The requested size is passed with the parent to Ch3Layout.TextSize, which gives the
            // size actually used.
            t.fontSize = Ch3.Ch3Layout.TextSize(size, parent);
            t.color = c;
            t.fontStyle = style;
            t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;
            // Overflow mode lets text spill past its rect rather than being cut off, leaving
            // height to the layout groups.
            t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true;
            t.raycastTarget = false;
            t.lineSpacing = 8f;
            t.text = P(s);
            return t;
        }
        /// <summary>
        /// Adds a full-size outline child over a card. ignoreLayout keeps it out of the parent's
        /// layout group, so it covers the card without taking a slot beside the other children.
        /// </summary>
        Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            RectTransform s = UiRect("Stroke", parent, true);
            Image img = Get<Image>(s.gameObject);
            if (!_fresh) return img;
            Stretch(s, 0f, 0f, 0f, 0f);
            Get<LayoutElement>(s.gameObject).ignoreLayout = true;
            // Scale the stroke sprite to the card's own radius.
            float multiplier = 32f / radius;
            img.sprite = StrokeSprite(multiplier);
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = multiplier;
            img.color = c;
            img.raycastTarget = false;
            return img;
        }
        /// <summary>
        /// A horizontal divider: its height comes only from the LayoutElement minimum and preferred
        /// height, with width left to the parent layout.
        /// </summary>
        void Rule(Transform parent, Color c, float height)
        {
            Component go = UiRect("Rule", parent, true);
            LayoutElement le = Get<LayoutElement>(go.gameObject);
            Image image = Get<Image>(go.gameObject);
            if (!_fresh) return;
            le.minHeight = le.preferredHeight = height;
            image.color = c;
            image.raycastTarget = false;
        }
        RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            // Recorded before Get runs, so the scroll settings below are written only when the
            // host had no ScrollRect; an existing one keeps its settings.
            bool part = !host.GetComponent<ScrollRect>();
            // A fully transparent Image is added only when the host has no Graphic, giving the
            // host something to receive pointer drags without drawing anything.
            if (!host.GetComponent<Graphic>())
                host.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
            sr = Get<ScrollRect>(host.gameObject);

            // The viewport fills the host and clips its children with a RectMask2D.
            RectTransform vp = UiRect("Viewport", host, true);
            RectMask2D mask = Get<RectMask2D>(vp.gameObject);
            if (_fresh) Stretch(vp, 0, 0, 0, 0);

            RectTransform content = UiRect("Content", vp, true);
            if (_fresh)
            {
                // Content is anchored across the top edge with a top pivot, so it keeps full width
                // and grows downward as the size fitter sets its height to the preferred size of
                // its stacked children.
                content.anchorMin = new Vector2(0, 1);
                content.anchorMax = new Vector2(1, 1);
                content.pivot = new Vector2(.5f, 1);
                content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                VLayout(content, spacing, pad).childAlignment = TextAnchor.UpperLeft;
                Get<ContentSizeFitter>(content.gameObject).verticalFit =
                    ContentSizeFitter.FitMode.PreferredSize;
            }
            if (part)
            {
                // No scrollbar in this design.
                sr.horizontal = false; sr.vertical = true;
                sr.movementType = ScrollRect.MovementType.Clamped;
                sr.inertia = true;
                sr.verticalScrollbar = null;
            }
            // Viewport and content are linked on every call, even when the ScrollRect already
            // existed.
            sr.viewport = vp;
            sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        // ==== scene-building primitives ====
        RectTransform UiRect(string objName, Transform parent, bool keep = true)
        {
            // The cast throws if the object from Make has no RectTransform. Every caller in this
            // file passes keep as true.
            return (RectTransform)Make(objName, parent, true, keep).transform;
        }
        /// <summary>
        /// Anchors to the full parent and insets each side by the given amount; right and top are
        /// negated because offsetMax points inward. For example, Stretch(rt, 4, 2, 4, 2) leaves a 4
        /// px margin left and right and a 2 px margin top and bottom.
        /// </summary>
        static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(.5f, .5f);
            rt.offsetMin = new Vector2(l, b); rt.offsetMax = new Vector2(-r, -t);
        }
        /// <summary>
        /// Zero preferred width with flexible width w lets the element take only spare space in its
        /// row, shared by weight with other flexible siblings.
        /// </summary>
        static void Flex(GameObject go, float w = 1f)
        {
            LayoutElement le = Get<LayoutElement>(go);
            le.flexibleWidth = w; le.preferredWidth = 0f;
        }
        /// <summary>
        /// Children are sized by the group, stretched to full width and kept at their own height.
        /// The caller's padding object becomes the group's padding.
        /// </summary>
        static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            VerticalLayoutGroup v = Get<VerticalLayoutGroup>(rt.gameObject);
            v.spacing = spacing; v.padding = pad;
            v.childControlWidth = v.childControlHeight = true;
            v.childForceExpandWidth = true; v.childForceExpandHeight = false;
            return v;
        }
        RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            RectTransform r = UiRect(objName, parent, true);
            bool f = _fresh;
            // The flag read after UiRect is written back before returning, so the caller's next
            // `if (_fresh)` sees this column's state.
            if (f) VLayout(r, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.UpperLeft;
            _fresh = f;
            return r;
        }
        RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            RectTransform r = UiRect(objName, parent, true);
            bool f = _fresh;
            // The layout group is fetched even for a reused row, but its settings are written only
            // when the row is new.
            HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(r.gameObject);
            if (f)
            {
                h.spacing = spacing; h.childAlignment = align;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }
            _fresh = f;
            return r;
        }
        Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
        {
            RectTransform r = UiRect(objName, parent, true);
            bool f = _fresh;
            Image img = Get<Image>(r.gameObject);
            if (f)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                // The radius is clamped to at least 1 so the division never reaches zero. Radius 8
                // gives a multiplier of 4. A width or height of zero or less leaves that dimension
                // to the layout.
                img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius);
                img.color = c; img.raycastTarget = false;
                LayoutElement le = Get<LayoutElement>(r.gameObject);
                if (w > 0) le.minWidth = le.preferredWidth = w;
                if (h > 0) le.minHeight = le.preferredHeight = h;
            }
            _fresh = f;
            return img;
        }
        /// <summary>
        /// Draws a white rounded-square mask of side 2r+4 using a signed distance to a rounded box
        /// whose half-size is the full half-width, so the curves meet the texture edge. For r = 12,
        /// S = 28 and the inner straight segment has half-length 2.
        /// </summary>
        static Texture2D RoundTexture(int r, float stroke)
        {
            int S = r * 2 + 4;
            Texture2D t = new Texture2D(S, S, TextureFormat.RGBA32, false)
            {
                name = "IsoRound", wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            Color[] c = new Color[S * S];
            float cc = S * .5f;
            for (int y = 0; y < S; y++)
                for (int x = 0; x < S; x++)
                {
                    float qx = Mathf.Abs(x + .5f - cc) - (cc - r);
                    float qy = Mathf.Abs(y + .5f - cc) - (cc - r);
                    float d = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) +
                        Mathf.Max(qy, 0) * Mathf.Max(qy, 0)) + Mathf.Min(Mathf.Max(qx, qy), 0) - r;
                    // Alpha is 1 inside, 0.5 on the boundary and 0 outside, giving a one-pixel
                    // soft edge.
                    float a = Mathf.Clamp01(.5f - d);
                    // With a stroke, the second factor cuts out the interior, leaving a ring. For
                    // stroke 2, a pixel at d = -1 keeps alpha 1, while one at d = -3 gets factor
                    // 0.
                    if (stroke > 0f) a *= Mathf.Clamp01(.5f + d + stroke);
                    c[y * S + x] = new Color(1f, 1f, 1f, a);
                }
            t.SetPixels(c); t.Apply(false, false);
            return t;
        }
        /// <summary>
        /// Uses the same rounded-box distance as RoundTexture with fixed size 68 and radius 32,
        /// then shades the upper half with a white rim highlight and the lower half with a dark
        /// blue-black shadow.
        /// </summary>
        static Texture2D BevelTexture()
        {
            const int S = 68, R = 32; float c = 34f;
            Texture2D t = new Texture2D(S, S, TextureFormat.RGBA32, false)
            {
                name = "IsoBevel", wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            Color[] col = new Color[S * S];
            for (int y = 0; y < S; y++)
                for (int x = 0; x < S; x++)
                {
                    float qx = Mathf.Abs(x + .5f - c) - (c - R);
                    float qy = Mathf.Abs(y + .5f - c) - (c - R);
                    float d = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) +
                        Mathf.Max(qy, 0) * Mathf.Max(qy, 0)) + Mathf.Min(Mathf.Max(qx, qy), 0) - R;
                    // depth is the distance inward from the edge, so both shades fade toward the
                    // middle.
                    float mask = Mathf.Clamp01(.5f - d), depth = Mathf.Max(0f, -d);
                    // top runs from -1 at the bottom row to 1 at the top, since row 0 of the pixel
                    // array is the bottom. Near the centre row it is close to 0, so both halves
                    // fade out and meet without a seam.
                    float top = Mathf.Clamp((y + .5f - c) / R, -1f, 1f);
                    Color pixel;
                    if (top > 0)
                    {
                        // At the edge (depth 0) the highlight peaks at 0.42 before the top
                        // weighting. At depth 7 it is about 0.046 + 0.049 ≈ 0.095.
                        float a = .34f * Mathf.Exp(-depth / 3.5f) + .08f * Mathf.Exp(-depth / 14f);
                        pixel = new Color(1, 1, 1, a * Mathf.SmoothStep(0, 1, top) * mask);
                    }
                    else
                    {
                        float a = .40f * Mathf.Exp(-depth / 5f);
                        pixel = new Color(0, 0.010f, 0.050f, a * Mathf.SmoothStep(0, 1, -top) * mask);
                    }
                    col[y * S + x] = pixel;
                }
            t.SetPixels(col); t.Apply(false, false);
            return t;
        }
        static Texture2D CardGlowTexture()
        {
            // A 256 by 64 rounded rectangle of corner radius 14 that fills the texture, faded
            // horizontally.
            const int W = 256, H = 64, Rad = 14;
            Texture2D t = new Texture2D(W, H, TextureFormat.RGBA32, false)
            {
                name = "IsoCardGlow", wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            Color[] c = new Color[W * H];
            float cx = W * .5f, cy = H * .5f;
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    float qx = Mathf.Abs(x + .5f - cx) - (cx - Rad);
                    float qy = Mathf.Abs(y + .5f - cy) - (cy - Rad);
                    float d = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) +
                        Mathf.Max(qy, 0) * Mathf.Max(qy, 0)) + Mathf.Min(Mathf.Max(qx, qy), 0) - Rad;
                    float mask = Mathf.Clamp01(.5f - d);
                    // Brightness fades from left to right. At x = 0 falloff is 1, at the right
                    // edge it is 0, and the power 1.6 shapes the curve between them.
                    float falloff = Mathf.Pow(1f - x / (float)(W - 1), 1.6f);
                    // Alpha peaks at 0.32 at the left edge. Near the middle (x = 127) the falloff
                    // is about 0.33, so alpha is about 0.11.
                    c[y * W + x] = new Color(1f, 1f, 1f, mask * falloff * 0.32f);
                }
            t.SetPixels(c); t.Apply(false, false);
            return t;
        }
        /// <summary>
        /// Lays out a rounded row of minus pill, a label-and-value column, then plus pill. The
        /// value starts at "0", and the returned Stepper holds that value text and both pills.
        /// </summary>
        Stepper MakeStepper(Transform parent, string label, UnityEngine.Events.UnityAction dec,
            UnityEngine.Events.UnityAction inc)
        {
            RectTransform row = UiRect("Stepper", parent, true);
            Image panel = Get<Image>(row.gameObject);
            if (_fresh)
            {
                panel.sprite = Round;
                panel.type = Image.Type.Sliced;
                panel.pixelsPerUnitMultiplier = 32f / 12f;
                panel.color = CPanelCard;

                HorizontalLayoutGroup pad =
                    Get<HorizontalLayoutGroup>(row.gameObject);
                pad.padding = new RectOffset(8, 8, 8, 8);
                pad.spacing = 8f;
                pad.childAlignment = TextAnchor.MiddleCenter;
                pad.childControlWidth = pad.childControlHeight = true;
                pad.childForceExpandWidth = pad.childForceExpandHeight = false;
                Depth(panel, 1);
            }
            StrokeChild(row, CRim, 12f);

            Pill minus = MakePill(row, "−", 1, dec, 26f);
            // Both pills are pinned to 54 by 50 so the flexible value column takes the remaining
            // width between them.
            SizeButton(minus, 54f, 50f);

            RectTransform valueRow = VBox(row, 0f, "Value Column");
            if (_fresh)
            {
                Flex(valueRow.gameObject, 1f);
                valueRow.GetComponent<VerticalLayoutGroup>().childAlignment =
                    TextAnchor.MiddleCenter;
            }
            TextMeshProUGUI l = Txt(valueRow, label, 16f, CMuted, FontStyles.Normal,
                TextAlignmentOptions.Center, "Label");
            if (_fresh) l.lineSpacing = 0f;
            TextMeshProUGUI v = Txt(valueRow, "0", 27f, CInk, FontStyles.Bold,
                TextAlignmentOptions.Center, "Value");
            if (_fresh) v.lineSpacing = 0f;

            Pill plus = MakePill(row, "+", 1, inc, 26f);
            SizeButton(plus, 54f, 50f);
            // Both pills' buttons get the same fixed size through SizeButton.
            return new Stepper { value = v, minus = minus, plus = plus };
        }
        /// <summary>
        /// Does nothing for a null pill or one whose button is missing or destroyed. Zero flexible
        /// width keeps the button from growing past the set width.
        /// </summary>
        static void SizeButton(Pill p, float w, float h)
        {
            if (p == null || !p.button) return;
            LayoutElement le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            le.flexibleWidth = 0f;
        }
    }
}
