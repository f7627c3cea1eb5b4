/*
 * Builds the lab's uGUI hierarchy from code: text, row, column, scroll, stepper and slider
 * builders, plus rounded-rectangle textures drawn pixel by pixel. Most builders create or reuse a
 * named child through UiRect, then read the shared _fresh flag right away and apply layout, sprite
 * and colour settings only when it is true. Calling a builder again on an existing tree therefore
 * keeps its first styling. Each UiRect call overwrites _fresh, so builders copy it into a local at
 * once, and VBox, HBox and Plain write their copy back so callers can test _fresh after they
 * return. Composite builders such as ExampleCards, MakeStepper and MakeSlider nest these helpers,
 * while scroll references and slider listeners are rebound on every call.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

namespace TorsaTra._SSC.Chemistry.Ch5.Bonding
{
    public partial class BondingLab : MonoBehaviour
    {
        /// <summary>উদাহরণ সেকশন.</summary>
        private void ExampleCards(UnityEngine.Transform parent, BondingContent.Example[] list)
        {
            // Builds a header row with a bulb icon, a flexible title and a right-aligned count,
            // then one card per entry of list, all under parent; an empty list still gets the
            // header but no cards.
            var header = HBox(parent, 8f, TextAnchor.MiddleLeft, "Examples Header");
            // HBox leaves _fresh as the header row's own flag, so the padding is set only when
            // that row was just created; GetComponent works because HBox has already added the
            // group.
            if (_fresh) ((HorizontalLayoutGroup)header.GetComponent<HorizontalLayoutGroup>()).padding =
                new RectOffset(4, 4, 8, 0);
            var bulb = UiRect("Bulb", header);
            // Kept in a local because the next UiRect call overwrites _fresh.
            bool bulbFresh = _fresh;
            Image bi = Get<Image>(bulb.gameObject);
            // Setting min and preferred size both to 26 pins the bulb at 26x26, since the header's
            // layout group controls child sizes.
            if (bulbFresh) { var le = Get<LayoutElement>(bulb.gameObject); le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 26f;
                bi.sprite = IconSprite(9);
                bi.preserveAspect = true;
                bi.raycastTarget = false;
            }
            { var t = Txt(header, "বাস্তব জীবনে মিলিয়ে দেখুন", 19f, CInk, FontStyles.Bold,
                              TextAlignmentOptions.Left, "Title");
                // The flexible title takes the width left between bulb and count, which pushes the
                // count to the right edge.
                if (_fresh) Flex(t.gameObject, 1f); }
            Txt(header, BondingContent.Bn(list.Length) + "টি উদাহরণ", 14f, CMuted,
                FontStyles.Normal, TextAlignmentOptions.Right, "Count");

            // Each card is a horizontal row: a fixed icon, then a text column holding the title
            // row and the body.
            foreach (var ex in list)
            {
                var card = UiRect("Example Card", parent);
                bool cardFresh = _fresh;
                var img = Get<Image>(card.gameObject);
                if (cardFresh)
                {
                    img.sprite = Round; img.type = Image.Type.Sliced;
                    // For a sliced image a larger multiplier draws the corner slices smaller;
                    // 96/42 is about 2.29.
                    img.pixelsPerUnitMultiplier = 96f / 42f;
                    img.color = CInfoCard;
                    var hl = Get<HorizontalLayoutGroup>(card.gameObject);
                    hl.padding = new RectOffset(14, 14, 14, 14); hl.spacing = 12f;
                    hl.childAlignment = TextAnchor.UpperLeft;
                    hl.childControlWidth = hl.childControlHeight = true;
                    hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                    Depth(img, 1);
                }
                // Called on every pass; StrokeChild itself skips configuration when the stroke
                // already exists.
                StrokeChild(card, CRim, 14f);

                var icon = UiRect("Icon", card);
                bool iconFresh = _fresh;
                Image ic = Get<Image>(icon.gameObject);
                if (iconFresh)
                {
                    var le = Get<LayoutElement>(icon.gameObject);
                    // Pins the icon at 48x48, and flexibleWidth 0 keeps it from growing when the
                    // card is wide.
                    le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 48f;
                    le.flexibleWidth = 0f;
                    ic.sprite = IconSprite(ex.icon);
                    ic.preserveAspect = true;
                    ic.raycastTarget = false;
                }

                var col = VBox(card, 6f, "Text Column");
                // The column flexes into the remaining card width, so the body text wraps inside
                // the card instead of widening it.
                if (_fresh) Flex(col.gameObject, 1f);
                var titleRow = HBox(col, 8f, TextAnchor.MiddleLeft, "Title Row");
                { var tt = Txt(titleRow, ex.title, 20f, CInk, FontStyles.Bold,
                                TextAlignmentOptions.Left, "Title");
                    if (_fresh) { Flex(tt.gameObject, 1f); tt.lineSpacing = 14f; } }
                // The tag sits after the flexible title, so it ends up at the right end of the
                // title row.
                SmallTag(titleRow, ex.tag, CTeal, Fade(CTeal, 0.140f));
                { var body = Txt(col, ex.body, 17f, CMuted, FontStyles.Normal,
                                  TextAlignmentOptions.TopLeft, "Body");
                    if (_fresh) body.lineSpacing = 16f; }
            }
        }

        /// <summary>
        /// Txt with normal style, top-left alignment and line spacing 16 instead of Txt's default
        /// 8, set only on first creation.
        /// </summary>
        private TextMeshProUGUI InfoText(Transform parent, string text, float size,
            UnityEngine.Color c, string objName = "Text")
        {
            var t = Txt(parent, text, size, c, FontStyles.Normal, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 16f;
            return t;
        }

        private void SectionHeader(Transform parent, string title, string right = null)
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Section Header");
            var t = Txt(row, title, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.Left, "Title");
            if (_fresh) Flex(t.gameObject, 1f);
            // With right null or empty no second label is made, and the title alone fills the row.
            if (!string.IsNullOrEmpty(right))
                Txt(row, right, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.Right, "Right");
        }

        /// <summary>
        /// Creates an AtomicFlowLayout container; spacing and zero padding are applied only when it
        /// is new.
        /// </summary>
        private RectTransform Flow(Transform parent, float sx, float sy,
            string objName = "Buttons")
        {
            var f = UiRect(objName, parent);
            bool fresh = _fresh;
            var fl = Get<AtomicFlowLayout>(f.gameObject);
            if (fresh)
            {
                fl.spacingX = sx; fl.spacingY = sy; fl.padding = new RectOffset(0, 0, 0, 0);
            }
            return f;
        }

        /// <summary>
        /// The Unity bool check skips a null or destroyed text. Because Txt leaves reused objects
        /// untouched, this is how text changes after the first build.
        /// </summary>
        private static void SetText(TMP_Text t, string s) { if (t) t.text = P(s); }

        private TextMeshProUGUI Txt(Transform parent, string s, float size, UnityEngine.Color c,
            FontStyles style = FontStyles.Normal,
            TextAlignmentOptions align = TextAlignmentOptions.TopLeft, string objName = "Text")
        {
            var rt = UiRect(objName, parent);
            var t = Get<TextMeshProUGUI>(rt.gameObject);
            // On a reused object the existing component is returned as is, so font, size, colour
            // and text all keep their first values.
            if (!_fresh) return t;

            if (banglaFont) t.font = banglaFont;
            // The requested size passes through Ch3Layout.TextSize together with parent, so the
            // final font size can differ from size.
            t.fontSize = TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.TextSize(size, parent);
            t.color = c;
            t.fontStyle = style;
            t.alignment = align;
            // Normal wrapping with Overflow lets text wrap to the width and grow downward instead
            // of being cut off; the parent layout sizes it to its preferred height.
            t.textWrappingMode = TextWrappingModes.Normal;
            t.overflowMode = TextOverflowModes.Overflow;
            // raycastTarget false keeps labels from catching clicks meant for elements under them.
            t.richText = true; t.raycastTarget = false;
            t.lineSpacing = 8f;
            t.text = P(s);
            return t;
        }

        private Image StrokeChild(RectTransform parent, UnityEngine.Color c, float radius)
        {
            var child = UiRect("Stroke", parent);
            bool fresh = _fresh;
            var img = Get<Image>(child.gameObject);
            if (!fresh) return img;

            Stretch(child, 0f, 0f, 0f, 0f);
            // ignoreLayout keeps the stroke out of the parent's layout group, which would
            // otherwise place it as one more child; Stretch then makes it cover the whole parent.
            Get<LayoutElement>(child.gameObject).ignoreLayout = true;
            // For radius 14 this gives about 2.29, and for 12 about 2.67; the same value goes to
            // StrokeSprite and to the multiplier, so a larger radius draws larger corners.
            float ppu = 32f / radius;
            img.sprite = StrokeSprite(ppu);
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = ppu;
            img.color = c;
            img.raycastTarget = false;
            return img;
        }

        private void Rule(Transform parent, UnityEngine.Color c, float height = 1f)
        {
            var go = UiRect("Rule", parent);
            var le = Get<LayoutElement>(go.gameObject);
            var img = Get<Image>(go.gameObject);
            if (!_fresh) return;
            // Only the height is pinned; the width comes from the parent's layout group.
            le.minHeight = le.preferredHeight = height;
            img.color = c;
            img.raycastTarget = false;
        }

        /// <summary>স্ক্রলযোগ্য সারি: smooth-scroll + mask + Content.</summary>
        private RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad,
            float spacing)
        {
            // Checked before Get adds the ScrollRect, so scroll settings are applied once, while
            // viewport and content are rebound on every call.
            bool freshHost = host.GetComponent<ScrollRect>() == null;
            // ScrollRect only gets drag events through a raycast-hit Graphic on the host; a fully
            // transparent Image gives that without drawing anything, and is added only when no
            // Graphic is there.
            if (host.GetComponent<Graphic>() == null)
            {
                var img = host.gameObject.AddComponent<Image>();
                img.color = new UnityEngine.Color(0f, 0f, 0f, 0f);
            }
            sr = Get<ScrollRect>(host.gameObject);
            var viewport = UiRect("Viewport", host);
            bool freshViewport = _fresh;
            // RectMask2D clips the content to the viewport rectangle.
            Get<RectMask2D>(viewport.gameObject);
            if (freshViewport) Stretch(viewport, 0f, 0f, 0f, 0f);
            var content = UiRect("Content", viewport);
            if (_fresh)
            {
                // Anchored across the top with a top pivot, the content grows downward. The
                // ContentSizeFitter sets its height to the layout's preferred height, which is the
                // range the ScrollRect scrolls.
                content.anchorMin = new Vector2(0f, 1f);
                content.anchorMax = new Vector2(1f, 1f);
                content.pivot = new Vector2(0.5f, 1f);
                content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                VLayout(content, spacing, pad).childAlignment = TextAnchor.UpperLeft;
                Get<ContentSizeFitter>(content.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            if (freshHost)
            {
                sr.horizontal = false; sr.vertical = true;
                // Clamped stops at both ends without elastic overshoot; inertia keeps the content
                // moving after release.
                sr.movementType = ScrollRect.MovementType.Clamped;
                sr.inertia = true;
                sr.verticalScrollbar = null;
            }
            // Rebound on every call so the ScrollRect always points at the current Viewport and
            // Content.
            sr.viewport = viewport; sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        /// <summary>
        /// Callers read _fresh right after this call to decide whether to configure the returned
        /// object.
        /// </summary>
        private RectTransform UiRect(string objName, Transform parent, bool keep = true)
        {
            var go = Make(objName, parent, true, keep);
            return (RectTransform)go.transform;
        }

        /// <summary>
        /// Fills the parent with insets l, b, r, t. offsetMax is negated so positive r and t move
        /// those edges inward; Stretch(area2, 14, 0, 14, 0) leaves 14 px free at each side.
        /// </summary>
        private static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(l, b);
            rt.offsetMax = new Vector2(-r, -t);
        }

        /// <summary>
        /// preferredWidth 0 keeps long content from claiming its full width before the flexible
        /// space is shared out.
        /// </summary>
        private static void Flex(GameObject go, float w = 1f)
        {
            var le = Get<LayoutElement>(go);
            le.flexibleWidth = w; le.preferredWidth = 0f;
        }

        /// <summary>
        /// Children get the full column width but keep their preferred heights.
        /// </summary>
        private static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            var v = Get<VerticalLayoutGroup>(rt.gameObject);
            v.spacing = spacing; v.padding = pad;
            v.childControlWidth = v.childControlHeight = true;
            v.childForceExpandWidth = true; v.childForceExpandHeight = false;
            return v;
        }

        private RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            var rt = UiRect(objName, parent);
            bool fresh = _fresh;
            if (fresh)
                VLayout(rt, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.UpperLeft;
            // Writes the captured flag back so a caller's later `if (_fresh)` refers to this
            // column.
            _fresh = fresh;
            return rt;
        }

        /// <summary>
        /// Children keep their preferred widths and heights without being stretched.
        /// </summary>
        private RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            var rt = UiRect(objName, parent);
            var h = Get<HorizontalLayoutGroup>(rt.gameObject);
            bool fresh = _fresh;
            if (fresh)
            {
                h.spacing = spacing; h.childAlignment = align;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = false; h.childForceExpandHeight = false;
            }
            _fresh = fresh;
            return rt;
        }

        /// <summary>Plain flat rounded-fill — iso-style.</summary>
        private Image Plain(Transform parent, string objName, UnityEngine.Color c,
            float w, float h, float radius)
        {
            var go = UiRect(objName, parent);
            var img = Get<Image>(go.gameObject);
            bool fresh = _fresh;
            if (fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                // Max(1, radius) keeps the divisor at least 1: radius 0 or 0.5 gives 32 rather
                // than infinity or 64, and radius 8 gives 4.
                img.pixelsPerUnitMultiplier = 32f / UnityEngine.Mathf.Max(1f, radius);
                img.color = c; img.raycastTarget = false;
                var le = Get<LayoutElement>(go.gameObject);
                // A width or height of 0 or less is left to the parent layout.
                if (w > 0f) le.minWidth = le.preferredWidth = w;
                if (h > 0f) le.minHeight = le.preferredHeight = h;
            }
            _fresh = fresh;
            return img;
        }

        #region ─── iso patterned filling ───

        private static Texture2D RoundTexture(int r, float stroke)
        {
            // With r = 16 the texture is 36 px square and half is 18.
            int size = r * 2 + 4;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.name = "IsoRound";
            var pixels = new UnityEngine.Color[size * size];
            float half = size * 0.5f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // dx and dy measure how far a pixel lies past an inner square of half-width
                    // half − r, which is always 2, so the rounded shape with corner radius r
                    // reaches the texture border.
                    float dx = UnityEngine.Mathf.Abs(x + 0.5f - half) - (half - r);
                    float dy = UnityEngine.Mathf.Abs(y + 0.5f - half) - (half - r);
                    // Signed distance to a rounded box: negative inside, zero on the edge,
                    // positive outside.
                    float d = UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Max(dx, 0f) * UnityEngine.Mathf.Max(dx, 0f)
                        + UnityEngine.Mathf.Max(dy, 0f) * UnityEngine.Mathf.Max(dy, 0f))
                        + UnityEngine.Mathf.Min(UnityEngine.Mathf.Max(dx, dy), 0f) - r;
                    // Gives a one-pixel antialiased edge: d = −0.5 gives 1, d = 0 gives 0.5 and d
                    // = 0.5 gives 0.
                    float a = UnityEngine.Mathf.Clamp01(0.5f - d);
                    // A positive stroke also fades out pixels deeper than stroke, leaving a ring;
                    // with stroke 2, d = −2 gives 0.5 and d = −3 gives 0.
                    if (stroke > 0f) a *= UnityEngine.Mathf.Clamp01(0.5f + d + stroke);
                    pixels[y * size + x] = new UnityEngine.Color(1f, 1f, 1f, a);
                }
            }
            tex.SetPixels(pixels);
            // Uploads to the GPU without mipmaps and keeps the CPU copy readable.
            tex.Apply(false, false);
            return tex;
        }

        private static Texture2D BevelTexture()
        {
            // Same rounded shape as RoundTexture with r = 32, so half is 34 and the inner square
            // half-width is 2.
            const int size = 68, r = 32;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.name = "IsoBevel";
            var pixels = new UnityEngine.Color[size * size];
            float half = size * 0.5f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dx = UnityEngine.Mathf.Abs(x + 0.5f - half) - (half - r);
                    float dy = UnityEngine.Mathf.Abs(y + 0.5f - half) - (half - r);
                    float d = UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Max(dx, 0f) * UnityEngine.Mathf.Max(dx, 0f)
                        + UnityEngine.Mathf.Max(dy, 0f) * UnityEngine.Mathf.Max(dy, 0f))
                        + UnityEngine.Mathf.Min(UnityEngine.Mathf.Max(dx, dy), 0f) - r;
                    float a = UnityEngine.Mathf.Clamp01(0.5f - d);
                    // Depth inside the edge in pixels; 0 on or outside it.
                    float inner = UnityEngine.Mathf.Max(0f, -d);
                    // Vertical position scaled by r, from −1 at the bottom to +1 at the top;
                    // SetPixels row 0 is the bottom row, so yn > 0 is the upper half.
                    float yn = UnityEngine.Mathf.Clamp((y + 0.5f - half) / r, -1f, 1f);
                    UnityEngine.Color col;
                    if (yn > 0f) // upper rim highlight
                    {
                        // A sharp falloff plus a soft one: 0.42 at the edge; at 7 px inside,
                        // 0.34·e^−2 ≈ 0.046 plus 0.08·e^−0.5 ≈ 0.049 gives about 0.095. SmoothStep
                        // then fades it to zero toward the middle row.
                        float alpha = 0.34f * UnityEngine.Mathf.Exp(-inner / 3.5f)
                                    + 0.08f * UnityEngine.Mathf.Exp(-inner / 14f);
                        col = new UnityEngine.Color(1f, 1f, 1f,
                            alpha * UnityEngine.Mathf.SmoothStep(0f, 1f, yn) * a);
                    }
                    else // lower contact shadow
                    {
                        // Starts at 0.40 on the edge and drops to about 0.147 at 5 px inside.
                        float alpha = 0.40f * UnityEngine.Mathf.Exp(-inner / 5f);
                        col = new UnityEngine.Color(0f, 0.01f, 0.05f,
                            alpha * UnityEngine.Mathf.SmoothStep(0f, 1f, -yn) * a);
                    }
                    pixels[y * size + x] = col;
                }
            }
            tex.SetPixels(pixels);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Builds a 256x64 rounded rectangle with corner radius 14 whose alpha fades from left to
        /// right.
        /// </summary>
        private static Texture2D CardGlowTexture()
        {
            const int w = 256, h = 64;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.name = "IsoCardGlow";
            var pixels = new UnityEngine.Color[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    float nx = x + 0.5f - w * 0.5f;
                    float ny = y + 0.5f - h * 0.5f;
                    float dx = UnityEngine.Mathf.Abs(nx) - (w * 0.5f - 14f);
                    float dy = UnityEngine.Mathf.Abs(ny) - (h * 0.5f - 14f);
                    float d = UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Max(dx, 0f) * UnityEngine.Mathf.Max(dx, 0f)
                        + UnityEngine.Mathf.Max(dy, 0f) * UnityEngine.Mathf.Max(dy, 0f))
                        + UnityEngine.Mathf.Min(UnityEngine.Mathf.Max(dx, dy), 0f) - 14f;
                    float a = UnityEngine.Mathf.Clamp01(0.5f - d);
                    // k = (1 − x/255)^1.6 gives 1 at x = 0, 0 at x = 255 and about 0.33 near the
                    // middle, so alpha is at most 0.32 at the left edge and about 0.1 at the
                    // middle.
                    float k = UnityEngine.Mathf.Pow(1f - x / (float)(w - 1), 1.6f);
                    pixels[y * w + x] = new UnityEngine.Color(1f, 1f, 1f, a * k * 0.32f);
                }
            }
            tex.SetPixels(pixels);
            tex.Apply(false, false);
            return tex;
        }

        #endregion

        #region ─── stepper ───

        /// <summary>
        /// Builds a rounded row with a minus pill, a label-and-value column and a plus pill, with
        /// dec and inc going to the pills. The value starts as "0" and the caller updates it
        /// through the returned Stepper.
        /// </summary>
        private Stepper MakeStepper(Transform parent, string label,
            UnityAction dec, UnityAction inc)
        {
            var row = UiRect("Stepper", parent);
            var img = Get<Image>(row.gameObject);
            bool fresh = _fresh;
            if (fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 96f / 36f; img.color = CPanelCard;
                var hl = Get<HorizontalLayoutGroup>(row.gameObject);
                hl.padding = new RectOffset(8, 8, 8, 8);
                hl.spacing = 8f; hl.childAlignment = TextAnchor.MiddleCenter;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                Depth(img, 1);
            }
            StrokeChild(row, CRim, 12f);

            var minus = MakePill(row, "−", 1, dec, 26f);
            // Both pills are pinned at 54x50, so the flexible value column takes the rest of the
            // row.
            SizeButton(minus, 54f, 50f);
            var mid = VBox(row, 0f, "Value Column");
            // _fresh here belongs to the value column, because VBox writes back its own flag.
            if (_fresh)
            {
                Flex(mid.gameObject, 1f);
                ((VerticalLayoutGroup)mid.GetComponent<VerticalLayoutGroup>()).childAlignment =
                    TextAnchor.MiddleCenter;
            }
            var label_tmp = Txt(mid, label, 16f, CMuted, FontStyles.Normal,
                TextAlignmentOptions.Center, "Label");
            // Line spacing 0 keeps the label and the value close together.
            if (_fresh) label_tmp.lineSpacing = 0f;
            var value = Txt(mid, "0", 27f, CInk, FontStyles.Bold,
                TextAlignmentOptions.Center, "Value");
            if (_fresh) value.lineSpacing = 0f;
            var plus = MakePill(row, "+", 1, inc, 26f);
            SizeButton(plus, 54f, 50f);
            return new Stepper { value = value, minus = minus, plus = plus };
        }

        private static void SizeButton(Pill p, float w, float h)
        {
            // Skips a null pill or one whose button is missing or destroyed. The sizes are applied
            // on every call, not just on creation.
            if (p == null || !p.button) return;
            var le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            le.flexibleWidth = 0f;
        }

        #endregion

        #region ─── iso slider ───

        private Slider MakeSlider(Transform parent, string objName,
            float min, float max, UnityEngine.Color fill, UnityAction<float> onChange)
        {
            var go = UiRect(objName, parent);
            // Kept apart from fresh because each sub-element's UiRect call overwrites _fresh; it
            // gates the root height and the Slider settings.
            bool freshRoot = _fresh;
            if (freshRoot)
            {
                var le = Get<LayoutElement>(go.gameObject);
                le.minHeight = le.preferredHeight = 40f;
            }
            var bg = UiRect("Background", go);
            bool fresh = _fresh;
            var bgImg = Get<Image>(bg.gameObject);
            if (fresh)
            {
                bg.anchorMin = new Vector2(0f, 0.5f); bg.anchorMax = new Vector2(1f, 0.5f);
                bg.pivot = new Vector2(0.5f, 0.5f);
                // The track is 12 px tall, centred vertically and as wide as the slider.
                bg.sizeDelta = new Vector2(0f, 12f); bg.anchoredPosition = Vector2.zero;
                bgImg.sprite = Round; bgImg.type = Image.Type.Sliced;
                bgImg.pixelsPerUnitMultiplier = 96f / 18f;
                bgImg.color = new UnityEngine.Color(1f, 1f, 1f, 0.12f);
            }
            var area = UiRect("Fill Area", go);
            if (_fresh)
            {
                area.anchorMin = new Vector2(0f, 0.5f); area.anchorMax = new Vector2(1f, 0.5f);
                area.pivot = new Vector2(0.5f, 0.5f);
                // Width −14 with a −7 shift spans from the left edge to 14 px short of the right;
                // a 300 px slider gives 0..286.
                area.sizeDelta = new Vector2(-14f, 12f); area.anchoredPosition = new Vector2(-7f, 0f);
            }
            var fillR = UiRect("Fill", area);
            fresh = _fresh;
            var fillImg = Get<Image>(fillR.gameObject);
            if (fresh)
            {
                // The Slider sets the fill's anchors; sizeDelta 14 widens the fill 7 px past each
                // end of that span.
                fillR.sizeDelta = new Vector2(14f, 0f);
                fillImg.sprite = Round; fillImg.type = Image.Type.Sliced;
                fillImg.pixelsPerUnitMultiplier = 96f / 18f;
                fillImg.color = fill; fillImg.raycastTarget = false;
            }
            var area2 = UiRect("Handle Slide Area", go);
            // The 14 px inset is half the 28 px handle, so at min and max the handle's outer edge
            // meets the track's end.
            if (_fresh) Stretch(area2, 14f, 0f, 14f, 0f);
            var handle = UiRect("Handle", area2);
            var hImg = Get<Image>(handle.gameObject);
            fresh = _fresh;
            if (fresh)
            {
                handle.sizeDelta = new Vector2(28f, 0f);
                hImg.sprite = Round; hImg.color = UnityEngine.Color.white;
                // Added only when the handle is new, so rebuilds don't stack Shadow components.
                var sh = hImg.gameObject.AddComponent<Shadow>();
                sh.effectColor = CDrop; sh.effectDistance = new Vector2(0f, -2f);
            }
            if (fresh) StrokeChild(handle, fill, 14f);

            var sr = Get<Slider>(go.gameObject);
            // A reused slider keeps its first range, direction and references even if min and max
            // differ on a later call.
            if (freshRoot)
            {
                sr.fillRect = fillR; sr.handleRect = handle;
                sr.targetGraphic = hImg; sr.direction = Slider.Direction.LeftToRight;
                // wholeNumbers snaps the value to integers, so onChange gets whole numbers as
                // floats.
                sr.minValue = min; sr.maxValue = max; sr.wholeNumbers = true;
                // Mode None leaves the slider out of keyboard and gamepad navigation.
                sr.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Clearing runtime listeners before adding onChange keeps rebuilds from stacking
            // handlers; it also drops any other runtime listeners, but not persistent ones set in
            // the Inspector.
            sr.onValueChanged.RemoveAllListeners();
            sr.onValueChanged.AddListener(onChange);
            return sr;
        }
        #endregion
    }
}
