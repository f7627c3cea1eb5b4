/*
 * Builds the lab's info cards, headers, steppers and scroll host from nested RectTransforms,
 * layout groups, TextMeshPro labels and sliced rounded sprites, and generates procedural textures
 * for rounded, bevelled and glowing shapes. Each builder gets its child objects through UiRect and
 * its components through Get, then writes styling only while _fresh is true. On a pass with _fresh
 * false the same helpers run but leave every setting as it is. PointCards, ExampleCards and
 * MakeStepper compose the generic blocks (HBox, VBox, Txt, StrokeChild, Flex) into finished
 * widgets. The texture generators share one rounded-rectangle distance formula with a one-pixel
 * antialiased edge.
 */
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab : MonoBehaviour
    {
        #region Intro card text sections

        /// <summary>
        /// Stacks three rows under one vertical layout: an accent eyebrow line, a row holding the
        /// small tag, and the large bold title.
        /// </summary>
        void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            var p = UiRect("Info Header", parent);
            // Upper-left alignment keeps the header flush with the card's text column instead of
            // centring the short eyebrow.
            if (_fresh) { var l = VLayout(p, 6f, new RectOffset(4, 4, 6, 2)); l.childAlignment = TextAnchor.UpperLeft; }
            var e = Txt(p, eyebrow, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh) e.lineSpacing = 0f;
            var titleRow = HBox(p, 8f, TextAnchor.MiddleLeft, "Top");
            SmallTag(titleRow, tag, CMuted, new Color(1, 1, 1, 0.07f));
            var th = Txt(p, title, 27f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) th.lineSpacing = 18f;
        }

        /// <summary>
        /// Adds one card per string, each a horizontal row with a round teal badge showing the
        /// item's position plus one, followed by the wrapped item text. An empty array adds
        /// nothing.
        /// </summary>
        void PointCards(Transform parent, string[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                var card = UiRect("Point Card", parent);
                var bg = Get<Image>(card.gameObject);
                if (_fresh)
                {
                    bg.sprite = Round; bg.type = Image.Type.Sliced;
                    // A multiplier of 64/24 matches the 12px stroke radius passed below, since
                    // StrokeChild uses 32/12, which is the same value, so the fill and its outline
                    // share corners.
                    bg.pixelsPerUnitMultiplier = 64f / 24f; bg.color = CInfoCard;
                    var g = Get<HorizontalLayoutGroup>(card.gameObject);
                    g.padding = new RectOffset(12, 14, 12, 12); g.spacing = 12f;
                    g.childAlignment = TextAnchor.UpperLeft;
                    g.childControlWidth = g.childControlHeight = true;
                    // With force-expand off, the badge keeps its fixed 30px size and only the
                    // text, flexed below, absorbs the spare width.
                    g.childForceExpandWidth = g.childForceExpandHeight = false;
                    Depth(bg, 1);
                }
                StrokeChild(card, CRim, 12f);

                var num = UiRect("Number", card);
                var nb = Get<Image>(num.gameObject);
                if (_fresh)
                {
                    var nle = Get<LayoutElement>(num.gameObject);
                    // Setting min and preferred to the same 30px makes the badge a fixed square
                    // that the row cannot shrink or grow.
                    nle.minWidth = nle.preferredWidth = nle.minHeight = nle.preferredHeight = 30f;
                    nb.sprite = Round; nb.color = CTeal; nb.raycastTarget = false;
                    Depth(nb, 2);
                }
                var nt = Txt(num, TableContent.Bn(i + 1), 17f, Hex("08201A", 1f),
                    FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (_fresh)
                {
                    // The number label fills the badge and stays on one line so it centres inside
                    // the circle rather than wrapping.
                    Stretch(nt.rectTransform, 0, 0, 0, 0);
                    nt.textWrappingMode = TextWrappingModes.NoWrap;
                }

                var bt = Txt(card, items[i], 19f, CInk, FontStyles.Normal,
                    TextAlignmentOptions.TopLeft, "Text");
                // Flex gives the body text all leftover row width; without it the text's preferred
                // width could push the card wider than its parent.
                if (_fresh) { Flex(bt.gameObject, 1f); bt.lineSpacing = 18f; }
            }
        }

        /// <summary>
        /// Builds a header row with a bulb icon, a title and a count of the examples, then one card
        /// per example with an icon, a title with a teal tag, and a muted body. An empty list still
        /// builds the header, with a count of zero, and no cards.
        /// </summary>
        void ExampleCards(Transform parent, TableContent.Example[] list)
        {
            var head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Examples Header");
            if (_fresh) head.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(4, 4, 8, 0);
            var bulb = UiRect("Bulb", head);
            var bulbImg = Get<Image>(bulb.gameObject);
            if (_fresh)
            {
                var le = Get<LayoutElement>(bulb.gameObject);
                le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 26f;
                bulbImg.sprite = IconSprite(9);
                bulbImg.preserveAspect = true;
                bulbImg.raycastTarget = false;
            }
            var ht = Txt(head, "বাস্তব জীবনে মিলিয়ে দেখুন", 19f, CInk, FontStyles.Bold,
                TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(ht.gameObject, 1f);
            Txt(head, TableContent.Bn(list.Length) + "টি উদাহরণ", 14f, CMuted, FontStyles.Normal,
                TextAlignmentOptions.MidlineRight, "Count");
            foreach (var ex in list)
            {
                var card = UiRect("Example Card", parent);
                var bg = Get<Image>(card.gameObject);
                if (_fresh)
                {
                    bg.sprite = Round; bg.type = Image.Type.Sliced;
                    // 64/28 pairs with the 14px stroke radius below (32/14 equals 64/28), so fill
                    // and outline corners line up.
                    bg.pixelsPerUnitMultiplier = 64f / 28f; bg.color = CInfoCard;
                    var g = Get<HorizontalLayoutGroup>(card.gameObject);
                    g.padding = new RectOffset(14, 14, 14, 14); g.spacing = 12f;
                    g.childAlignment = TextAnchor.UpperLeft;
                    g.childControlWidth = g.childControlHeight = true;
                    g.childForceExpandWidth = g.childForceExpandHeight = false;
                    Depth(bg, 1);
                }
                StrokeChild(card, CRim, 14f);

                var icon = UiRect("Icon", card);
                var ib = Get<Image>(icon.gameObject);
                if (_fresh)
                {
                    var le = Get<LayoutElement>(icon.gameObject);
                    le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 48f;
                    // A zero flexible width keeps the 48px icon fixed while the text column takes
                    // the rest of the card.
                    le.flexibleWidth = 0;
                    ib.sprite = IconSprite(ex.icon); ib.preserveAspect = true; ib.raycastTarget = false;
                }
                var col = VBox(card, 6f, "Text Column");
                if (_fresh) Flex(col.gameObject, 1f);
                var row = HBox(col, 8f, TextAnchor.MiddleLeft, "Title Row");
                var t = Txt(row, ex.title, 20f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh) { Flex(t.gameObject, 1f); t.lineSpacing = 14f; }
                // The tag background is the same teal faded to a low alpha, so the tag reads as a
                // tint of its text colour.
                SmallTag(row, ex.tag, CTeal, Fade(CTeal, 0.14f));
                var b = Txt(col, ex.body, 17f, CMuted, FontStyles.Normal,
                    TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) b.lineSpacing = 16f;
            }
        }

        /// <summary>General rich-text body line with 16px line spacing.</summary>
        TextMeshProUGUI InfoText(Transform parent, string text, float size,
            Color c, string objName = "Text")
        {
            // Wraps Txt and only changes line spacing, which is written only while _fresh is true
            // like every other style.
            var last = Txt(parent, text, size, c, FontStyles.Normal,
                TextAlignmentOptions.TopLeft, objName);
            if (_fresh) last.lineSpacing = 16f;
            return last;
        }
        #endregion

        #region Generic UI building blocks

        /// <summary>
        /// The title flexes to fill the row so the optional right-hand label is pushed to the far
        /// edge. A null or empty right skips that label.
        /// </summary>
        void SectionHeader(Transform parent, string title, string right = null)
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Section Header");
            var t = Txt(row, title, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(t.gameObject, 1f);
            if (!string.IsNullOrEmpty(right))
                Txt(row, right, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Right");
        }

        /// <summary>
        /// Creates a container with an AtomicFlowLayout; the horizontal and vertical gaps and a
        /// zero padding are written only when _fresh is true.
        /// </summary>
        RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            var rt = UiRect(objName, parent);
            var f = Get<AtomicFlowLayout>(rt.gameObject);
            if (_fresh)
            {
                f.spacingX = sx; f.spacingY = sy; f.padding = new RectOffset(0, 0, 0, 0);
            }
            return rt;
        }

        /// <summary>
        /// Does nothing for a null label or when SameText reports no change; otherwise it shapes
        /// the string and assigns it only if the shaped result differs from the current text, which
        /// avoids needless TextMeshPro rebuilds.
        /// </summary>
        static void SetText(TMP_Text t, string s)
        {
            if (t == null || SameText(t, s)) return;
            var shaped = Shaped(t, s);
            if (t.text != shaped) t.text = shaped;
        }

        /// <summary>
        /// Gets or creates a TextMeshProUGUI child and, while _fresh is true, applies the font, a
        /// size computed by Ch3Layout.TextSize from the base size and parent, the colour and
        /// alignment, wrapping, overflow, rich text and the processed string. With _fresh false the
        /// component keeps its existing text and style.
        /// </summary>
        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
            FontStyles style = FontStyles.Normal, TextAlignmentOptions align = TextAlignmentOptions.TopLeft,
            string objName = "Text")
        {
            var rt = UiRect(objName, parent);
            var t = Get<TextMeshProUGUI>(rt.gameObject);
            if (_fresh)
            {
                // When banglaFont is unset, the component keeps whatever font it already has.
                if (banglaFont != null) t.font = banglaFont;
                t.fontSize = Ch3Layout.TextSize(size, parent); t.color = c; t.fontStyle = style; t.alignment = align;
                t.textWrappingMode = TextWrappingModes.Normal;
                // Labels are not raycast targets, so clicks pass through to the buttons and scroll
                // views beneath them.
                t.overflowMode = TextOverflowModes.Overflow; t.richText = true; t.raycastTarget = false;
                t.lineSpacing = 8f;
                t.text = P(s);
            }
            return t;
        }

        /// <summary>Stroke-only ring matching its parent card.</summary>
        Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            var st = UiRect("Stroke", parent);
            var img = Get<Image>(st.gameObject);
            // On a non-fresh pass the stroke object is still fetched, so callers can call this
            // outside their own _fresh checks.
            if (!_fresh) return img;
            Stretch(st, 0, 0, 0, 0);
            // ignoreLayout keeps the overlay from being placed as an extra child by the parent's
            // layout group; it simply covers the parent's full rect.
            Get<LayoutElement>(st.gameObject).ignoreLayout = true;
            // Inverse scaling of the sliced border: radius 12 gives 32/12 ≈ 2.67 and radius 14
            // gives ≈ 2.29, so a larger radius draws larger corners.
            float ppu = 32f / radius;
            img.sprite = StrokeSprite(ppu);
            img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = ppu;
            img.color = c; img.raycastTarget = false;
            return img;
        }

        void Rule(Transform parent, Color c, float height)
        {
            // Fetches the LayoutElement first so the GetComponent on the next line can find it.
            var d = Get<LayoutElement>(UiRect("Rule", parent).gameObject).gameObject;
            var le = d.GetComponent<LayoutElement>();
            var img = Get<Image>(d);
            if (!_fresh) return;
            le.minHeight = le.preferredHeight = height;
            img.color = c; img.raycastTarget = false;
        }

        /// <summary>
        /// Scroll host. Existing Viewport/Content children from older passes are reused;
        /// the ScrollRect settings are applied only when the ScrollRect is first added.
        /// </summary>
        RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            // This flag is separate from _fresh: the ScrollRect's behaviour is set only when the
            // component is added here, while the viewport and content styling still follows
            // _fresh.
            bool fresh = host.GetComponent<ScrollRect>() == null;
            // A fully transparent Image gives the host a Graphic that can receive raycasts, so
            // drags on empty space still reach the ScrollRect.
            if (host.GetComponent<Graphic>() == null)
                host.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
            sr = Get<ScrollRect>(host.gameObject);
            var vp = UiRect("Viewport", host);
            var mask = Get<RectMask2D>(vp.gameObject);
            if (_fresh) Stretch(vp, 0, 0, 0, 0);
            var content = UiRect("Content", vp);
            if (_fresh)
            {
                // The content is anchored across the top with a top pivot, so it grows downward
                // from the top edge as children are added.
                content.anchorMin = new Vector2(0f, 1f);
                content.anchorMax = new Vector2(1f, 1f);
                content.pivot = new Vector2(.5f, 1f); content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                var cv = VLayout(content, spacing, pad); cv.childAlignment = TextAnchor.UpperLeft;
                // The ContentSizeFitter sets the content height to the layout's preferred height,
                // which is the height the ScrollRect scrolls through.
                Get<ContentSizeFitter>(content.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            if (fresh)
            {
                sr.horizontal = false; sr.vertical = true; sr.movementType = ScrollRect.MovementType.Clamped;
                sr.inertia = true; sr.verticalScrollbar = null;
            }
            // Viewport and content are assigned on every call, so the ScrollRect always points at
            // the objects this call returned.
            sr.viewport = vp; sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }
        #endregion

        #region Low-level UI helpers

        RectTransform UiRect(string objName, Transform parent, bool keep = true)
        {
            return (RectTransform)Make(objName, parent, true, keep).transform;
        }

        /// <summary>
        /// Anchors fill the parent and the offsets act as insets; offsetMax is negated, so positive
        /// r and t pull the right and top edges inward, and all zeros fill exactly.
        /// </summary>
        static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(.5f, .5f);
            rt.offsetMin = new Vector2(l, b); rt.offsetMax = new Vector2(-r, -t);
        }

        static void Flex(GameObject go, float w = 1f)
        {
            var le = Get<LayoutElement>(go);
            // A zero preferred width makes the element's width depend only on its share of the
            // row's spare space, scaled by w.
            le.flexibleWidth = w; le.preferredWidth = 0f;
        }

        /// <summary>
        /// Writes its settings unconditionally, so callers guard it with _fresh themselves.
        /// Children stretch to the column's width but keep their own heights.
        /// </summary>
        static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            var g = Get<VerticalLayoutGroup>(rt.gameObject);
            g.spacing = spacing; g.padding = pad;
            g.childControlWidth = g.childControlHeight = true;
            g.childForceExpandWidth = true; g.childForceExpandHeight = false;
            return g;
        }

        RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            var rt = UiRect(objName, parent);
            if (_fresh) VLayout(rt, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.UpperLeft;
            return rt;
        }

        RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            var rt = UiRect(objName, parent);
            var g = Get<HorizontalLayoutGroup>(rt.gameObject);
            if (_fresh)
            {
                g.spacing = spacing; g.childAlignment = align;
                g.childControlWidth = g.childControlHeight = true;
                // Unlike VLayout, neither axis is force-expanded, so children keep their preferred
                // sizes unless they use Flex.
                g.childForceExpandWidth = false; g.childForceExpandHeight = false;
            }
            return rt;
        }

        Image Plain(Transform parent, string objName, Color c, float w, float h, float radius = 7f)
        {
            var rt = UiRect(objName, parent);
            var img = Get<Image>(rt.gameObject);
            if (_fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                // The radius is clamped to at least 1 so a zero or negative radius cannot divide
                // by zero or give a huge multiplier; the default 7 gives ≈ 4.57.
                img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius); img.color = c;
                img.raycastTarget = false;
                var le = Get<LayoutElement>(rt.gameObject);
                // A width or height of zero or less leaves that axis free for the layout to
                // decide.
                if (w > 0) le.minWidth = le.preferredWidth = w;
                if (h > 0) le.minHeight = le.preferredHeight = h;
            }
            return img;
        }

        /// <summary>
        /// Draws a white rounded square whose corner radius is r, with alpha from a signed distance
        /// to its edge. A positive stroke keeps only a ring of that width. The texture is r*2+4
        /// pixels square, so r = 32 gives 68 pixels with a 4-pixel straight run between the
        /// corners.
        /// </summary>
        static Texture2D RoundTexture(int r, float stroke)
        {
            int size = r * 2 + 4;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp; tex.filterMode = FilterMode.Bilinear; tex.name = "IsoRound";
            var px = new Color[size * size];
            float center = size / 2f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // dx and dy are each pixel's distance past the inner 2-pixel core (center - r
                    // is always 2), measured from the centre at pixel midpoints.
                    float dx = Mathf.Abs(x + .5f - center) - (center - r), dy = Mathf.Abs(y + .5f - center) - (center - r);
                    // The rounded-box distance is negative inside, zero on the edge at half-extent
                    // r+2, so the shape reaches the texture's borders, and positive outside.
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0)) +
                              Mathf.Min(Mathf.Max(dx, dy), 0) - r;
                    // Alpha ramps from 1 to 0 across one pixel around the edge: d = -0.5 gives 1,
                    // d = 0 gives 0.5 and d = 0.5 gives 0.
                    float a = Mathf.Clamp01(0.5f - d);
                    // The second factor fades out pixels deeper than the stroke width; with stroke
                    // 2, a pixel at d = -3 gets 0.5 + (-3) + 2 = -0.5, which clamps to 0, so only
                    // the outer ring stays.
                    if (stroke > 0f) a *= Mathf.Clamp01(0.5f + d + stroke);
                    px[y * size + x] = new Color(1, 1, 1, a);
                }
            tex.SetPixels(px); tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Uses the same 68px rounded square with radius 32 as RoundTexture, tinted by vertical
        /// position: the upper half gets a white highlight and the lower half a dark shadow, both
        /// strongest at the edge.
        /// </summary>
        static Texture2D BevelTexture()
        {
            const int S = 68, R = 32, rim = 14;
            var tex = new Texture2D(S, S, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp; tex.filterMode = FilterMode.Bilinear; tex.name = "IsoBevel";
            var px = new Color[S * S];
            float c = S / 2f;
            for (int y = 0; y < S; y++)
                for (int x = 0; x < S; x++)
                {
                    float dx = Mathf.Abs(x + .5f - c) - (c - R), dy = Mathf.Abs(y + .5f - c) - (c - R);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0)) +
                              Mathf.Min(Mathf.Max(dx, dy), 0) - R;
                    float inside = Mathf.Clamp01(0.5f - d);
                    // inset is the distance in pixels inward from the edge, and zero on or outside
                    // it.
                    float inset = Mathf.Max(0f, -d);
                    // Unity texture rows start at the bottom, so a positive value means the upper
                    // half; dividing by R scales the top and bottom edges to about ±1.
                    float nyBr = Mathf.Clamp((y + .5f - c) / R, -1f, 1f);
                    Color col;
                    if (nyBr > 0f)
                    {
                        // Two exponential falloffs give a sharp rim plus a softer wide glow. At
                        // the top edge the two sum to 0.42, and four pixels in about 0.17.
                        float a = .34f * Mathf.Exp(-inset / 3.5f) + .08f * Mathf.Exp(-inset / 14f);
                        col = new Color(1, 1, 1, a * Mathf.SmoothStep(0, 1, nyBr) * inside);
                    }
                    else
                    {
                        // The shadow is a single falloff of 0.40 at the edge that halves every
                        // ≈3.5 pixels inward, tinted almost black with a slight blue.
                        float a = .40f * Mathf.Exp(-inset / 5f);
                        col = new Color(0, .01f, .05f, a * Mathf.SmoothStep(0, 1, -nyBr) * inside);
                    }
                    px[y * S + x] = col;
                }
            tex.SetPixels(px); tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Draws a 256x64 rounded rectangle with 14px corners that fills the texture, then fades
        /// its alpha from left to right.
        /// </summary>
        static Texture2D CardGlowTexture()
        {
            const int W = 256, H = 64;
            var tex = new Texture2D(W, H, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp; tex.filterMode = FilterMode.Bilinear; tex.name = "IsoCardGlow";
            var px = new Color[W * H];
            float ccx = W / 2f, ccy = H / 2f, hw = W / 2f - 14f, hh = H / 2f - 14f;
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    float dx = Mathf.Abs(x + .5f - ccx) - hw, dy = Mathf.Abs(y + .5f - ccy) - hh;
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0)) +
                              Mathf.Min(Mathf.Max(dx, dy), 0) - 14f;
                    float inside = Mathf.Clamp01(0.5f - d);
                    // The falloff is 1 at the left column and 0 at the right, curved by the 1.6
                    // power; at x = 127 it is about 0.33, so alpha there is about 0.12 after the
                    // 0.35 cap.
                    float fall = Mathf.Pow(1f - x / (float)(W - 1), 1.6f);
                    px[y * W + x] = new Color(1f, 1f, 1f, inside * fall * 0.35f);
                }
            tex.SetPixels(px); tex.Apply(false, false);
            return tex;
        }
        #endregion

        #region Steppers

        /// <summary>
        /// Lays out a minus pill, a centred column with a label and a bold value that starts as
        /// "0", and a plus pill, each pill wired to the given callback. The returned Stepper holds
        /// the value label and both pills so callers can update them.
        /// </summary>
        Stepper MakeStepper(Transform parent, string label, UnityEngine.Events.UnityAction dec, UnityEngine.Events.UnityAction inc)
        {
            var wrap = UiRect("Stepper", parent);
            var bg = Get<Image>(wrap.gameObject);
            if (_fresh)
            {
                bg.sprite = Round; bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 64f / 24f; bg.color = CPanelCard;
                var h = Get<HorizontalLayoutGroup>(wrap.gameObject);
                h.padding = new RectOffset(8, 8, 8, 8); h.spacing = 8f;
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(bg, 1);
            }
            StrokeChild(wrap, CRim, 12f);
            // SizeButton runs on every pass, not only fresh ones, so the pill size is restored
            // even when other styling is skipped.
            var minus = MakePill(wrap, "−", 1, dec, 26f); SizeButton(minus, 54f, 50f);
            var mid = VBox(wrap, 0f, "Value Column");
            if (_fresh)
            {
                Flex(mid.gameObject, 1f);
                mid.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            }
            var ml = Txt(mid, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
            if (_fresh) ml.lineSpacing = 0f;
            var val = Txt(mid, "0", 27f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
            if (_fresh) val.lineSpacing = 0f;
            var plus = MakePill(wrap, "+", 1, inc, 26f); SizeButton(plus, 54f, 50f);
            return new Stepper { value = val, minus = minus, plus = plus };
        }

        /// <summary>
        /// Gives the pill's button a fixed min and preferred size and no flexible width; a null
        /// pill or button is ignored.
        /// </summary>
        static void SizeButton(Pill p, float w, float h)
        {
            if (p == null || p.button == null) return;
            var le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            le.flexibleWidth = 0f;
        }
        #endregion
    }
}
