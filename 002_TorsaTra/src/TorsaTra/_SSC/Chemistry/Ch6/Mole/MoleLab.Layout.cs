/*
 * Builds the mole lab's uGUI panels (headers, numbered point cards, example cards, steppers,
 * scroll views) from small helpers that each fetch or create a named child through UiRect and then
 * style it. Styling, layout and initial text are applied only while _fresh is set, so rebuilding
 * over an existing hierarchy reuses the objects and leaves their stored settings alone; only
 * SetText changes text afterwards. Composite builders are assembled from Txt, HBox, VBox, Flex and
 * StrokeChild, whose outline child ignores layout so it can overlay each card. Three static
 * generators paint alpha textures from a rounded-rectangle distance field for rounded, bevelled
 * and glowing shapes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using static TorsaTra._SSC.Chemistry.Ch3.Ch3Layout;

namespace TorsaTra._SSC.Chemistry.Ch6.Mole
{
    public partial class MoleLab : MonoBehaviour
    {
        private void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            var box = UiRect("Info Header", parent);
            // The vertical layout is added only on a fresh build; on a rebuild the box keeps
            // whatever layout it already has.
            if (_fresh)
            {
                var v = VLayout(box, 6f, new RectOffset(4, 4, 6, 2));
                v.childAlignment = TextAnchor.UpperLeft;
            }
            var top = HBox(box, 8f, TextAnchor.MiddleLeft, "Top");
            var e = Txt(top, eyebrow, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Eyebrow");
            // Flex gives the eyebrow the row's spare width, which pushes the tag to the right end.
            if (_fresh) Flex(e.gameObject);
            SmallTag(top, tag, CMuted, new Color(1f, 1f, 1f, 0.07f));
            var t = Txt(box, title, 27, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) t.lineSpacing = 18;
        }

        private void PointCards(Transform parent, string[] items)
        {
            // Cards are numbered from 1 through i + 1, so the first item's chip shows Bn(1); an
            // empty array adds no cards.
            for (int i = 0; i < items.Length; i++)
            {
                var card = UiRect("Point Card", parent);
                var bg = Get<Image>(card.gameObject);
                if (_fresh)
                {
                    bg.sprite = Round; bg.type = Image.Type.Sliced;
                    // 32 / 12 ≈ 2.67; a higher multiplier draws the sliced corners smaller, and
                    // this is the same ratio StrokeChild uses for radius 12, so the fill and its
                    // outline line up.
                    bg.pixelsPerUnitMultiplier = 32f / 12f;
                    bg.color = CInfoCard;
                    var layout = Get<HorizontalLayoutGroup>(card.gameObject);
                    layout.padding = new RectOffset(12, 14, 12, 12);
                    layout.spacing = 12f;
                    layout.childAlignment = TextAnchor.UpperLeft;
                    layout.childControlWidth = layout.childControlHeight = true;
                    layout.childForceExpandWidth = layout.childForceExpandHeight = false;
                    Depth(bg, 1);
                }
                // Called outside the _fresh block because it must still fetch or create the Stroke
                // child on a rebuild; it skips the styling itself when not fresh.
                StrokeChild(card, CRim, 12f);

                var chip = UiRect("Number", card);
                var img = Get<Image>(chip.gameObject);
                if (_fresh)
                {
                    var le = Get<LayoutElement>(chip.gameObject);
                    // Fixing min and preferred size at 30 keeps the chip a 30×30 square even
                    // though the card's layout controls child sizes.
                    le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 30f;
                    img.sprite = Round; img.color = CTeal;
                    img.raycastTarget = false;
                    Depth(img, 2);
                }
                var n = Txt(chip, MoleContent.Bn(i + 1), 17, Hex("08201a", 1f), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (_fresh)
                {
                    // The number fills the whole chip and does not wrap, so two-digit numbers stay
                    // on one centred line.
                    Stretch(n.rectTransform, 0, 0, 0, 0);
                    n.textWrappingMode = TextWrappingModes.NoWrap;
                }

                var point = Txt(card, items[i], 19, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
                if (_fresh)
                {
                    // Flex makes the point text take the width left after the chip, so long text
                    // wraps inside the card instead of widening it.
                    Flex(point.gameObject);
                    point.lineSpacing = 18;
                }
            }
        }

        private void ExampleCards(Transform parent, MoleContent.Example[] list)
        {
            var header = HBox(parent, 8f, TextAnchor.MiddleLeft, "Examples Header");
            if (_fresh)
                header.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(4, 4, 8, 0);
            var hIcon = UiRect("Bulb", header);
            var hImg = Get<Image>(hIcon.gameObject);
            if (_fresh)
            {
                var le = Get<LayoutElement>(hIcon.gameObject);
                le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 26f;
                hImg.sprite = IconSprite(9);
                hImg.preserveAspect = true; hImg.raycastTarget = false;
            }
            var heTitle = Txt(header, "বাস্তব জীবনে মিলিয়ে দেখুন", 19, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(heTitle.gameObject);
            // The count is list.Length formatted by Bn; an empty list still builds the header and
            // shows a zero count, and a null list throws here.
            Txt(header, MoleContent.Bn(list.Length) + "টি উদাহরণ", 14, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Count");

            foreach (var ex in list)
            {
                var card = UiRect("Example Card", parent);
                var bg = Get<Image>(card.gameObject);
                if (_fresh)
                {
                    bg.sprite = Round; bg.type = Image.Type.Sliced;
                    // 32 / 14 ≈ 2.29 matches the StrokeChild call with radius 14 below, giving
                    // example cards slightly larger corners than point cards.
                    bg.pixelsPerUnitMultiplier = 32f / 14f;
                    bg.color = CInfoCard;
                    var layout = Get<HorizontalLayoutGroup>(card.gameObject);
                    layout.padding = new RectOffset(14, 14, 14, 14);
                    layout.spacing = 12f;
                    layout.childAlignment = TextAnchor.UpperLeft;
                    layout.childControlWidth = layout.childControlHeight = true;
                    layout.childForceExpandWidth = layout.childForceExpandHeight = false;
                    Depth(bg, 1);
                }
                StrokeChild(card, CRim, 14f);

                var bulb = UiRect("Icon", card);
                var i = Get<Image>(bulb.gameObject);
                if (_fresh)
                {
                    var le = Get<LayoutElement>(bulb.gameObject);
                    le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 48f;
                    // flexibleWidth 0 stops the icon from taking spare width that should go to the
                    // text column.
                    le.flexibleWidth = 0f;
                    i.sprite = IconSprite(ex.icon);
                    i.preserveAspect = true;
                    i.raycastTarget = false;
                }

                var col = VBox(card, 6f, "Text Column");
                // The text column is the flexible child, so title, tag and body wrap within the
                // card width left after the 48-unit icon.
                if (_fresh) Flex(col.gameObject);
                var titleRow = HBox(col, 8f, TextAnchor.MiddleLeft, "Title Row");
                var t = Txt(titleRow, ex.title, 20, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh)
                {
                    Flex(t.gameObject);
                    t.lineSpacing = 14;
                }
                // The tag background is the teal accent faded by Fade with 0.14, so it reads as a
                // tinted label behind teal text.
                SmallTag(titleRow, ex.tag, CTeal, Fade(CTeal, 0.14f));
                var body = Txt(col, ex.body, 17, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) body.lineSpacing = 16;
            }
        }

        /// <summary>
        /// Sets the looser line spacing only on a fresh build; on a rebuild the existing text
        /// object is returned unchanged.
        /// </summary>
        private TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c, string objName = "Text")
        {
            var t = Txt(parent, text, size, c, FontStyles.Normal, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 16;
            return t;
        }

        private void SectionHeader(Transform parent, string title, string right)
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Section Header");
            var t = Txt(row, title, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(t.gameObject);
            // The right-hand caption is optional: null or empty skips it, so no Right object is
            // created or fetched.
            if (!string.IsNullOrEmpty(right))
                Txt(row, right, 14, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Right");
        }

        private RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            var t = UiRect(objName, parent);
            var flow = Get<AtomicFlowLayout>(t.gameObject);
            // Spacing is set only on a fresh build; children are arranged by AtomicFlowLayout, not
            // by a standard layout group.
            if (_fresh)
            {
                flow.spacingX = sx;
                flow.spacingY = sy;
                flow.padding = new RectOffset(0, 0, 0, 0);
            }
            return t;
        }

        private static void SetText(TMP_Text t, string s)
        {
            // Unity's bool conversion skips null or destroyed text objects; the string passes
            // through P the same way Txt does on creation.
            if (t) t.text = P(s);
        }

        private TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
            FontStyles style = FontStyles.Normal, TextAlignmentOptions align = TextAlignmentOptions.TopLeft,
            string objName = "Text")
        {
            var rt = UiRect(objName, parent);
            var t = Get<TextMeshProUGUI>(rt.gameObject);
            // On a rebuild this returns before any property is set, including the text, so new
            // content must be pushed with SetText.
            if (!_fresh) return t;
            // The Bangla font is assigned only when one is set; otherwise the component keeps its
            // current font.
            if (banglaFont) t.font = banglaFont;
            // The requested size goes through TextSize with the parent, so the final font size may
            // differ from the number passed in.
            t.fontSize = TextSize(size, parent);
            t.color = c;
            t.fontStyle = style;
            t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;
            t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true;
            // Text never receives raycasts, so clicks reach the buttons and scroll areas beneath
            // it.
            t.raycastTarget = false;
            t.lineSpacing = 8f;
            t.text = P(s);
            return t;
        }

        private Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            var rim = UiRect("Stroke", parent);
            var img = Get<Image>(rim.gameObject);
            if (!_fresh) return img;
            // The stroke is stretched over its parent, and ignoreLayout keeps the parent's layout
            // group from positioning or sizing it as a row or column child.
            Stretch(rim, 0, 0, 0, 0);
            var le = Get<LayoutElement>(rim.gameObject);
            le.ignoreLayout = true;
            // Example: radius 12 gives ppu 2.67 and radius 14 gives 2.29; the same value builds
            // the sprite and scales its sliced borders, so a larger radius draws bigger corners.
            float ppu = 32f / radius;
            img.sprite = StrokeSprite(ppu);
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = ppu;
            img.color = c;
            img.raycastTarget = false;
            return img;
        }

        private void Rule(Transform parent, Color c, float height)
        {
            var rt = UiRect("Rule", parent);
            var le = Get<LayoutElement>(rt.gameObject);
            var img = Get<Image>(rt.gameObject);
            // The components are fetched before this return so they still exist on a rebuild, but
            // height and colour are only set when fresh.
            if (!_fresh) return;
            le.minHeight = le.preferredHeight = height;
            img.color = c;
            img.raycastTarget = false;
        }

        /// <summary>
        /// Returns the Content rect that callers fill; its vertical layout with pad and spacing
        /// stacks children, and the ContentSizeFitter grows its height to fit them.
        /// </summary>
        private RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            // Records whether the host had a ScrollRect before Get runs, so the scroll behaviour
            // below is set only once and later tuning on an existing ScrollRect survives.
            bool first = !host.GetComponent<ScrollRect>();
            // A ScrollRect receives drag events through a graphic, so a fully transparent Image is
            // added when the host has none.
            if (!host.GetComponent<Graphic>())
                host.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
            sr = Get<ScrollRect>(host.gameObject);
            var viewport = UiRect("Viewport", host);
            if (_fresh) Stretch(viewport, 0, 0, 0, 0);
            // RectMask2D clips the content to the viewport rectangle without needing a stencil
            // mask.
            Get<RectMask2D>(viewport.gameObject);
            var content = UiRect("Content", viewport);
            if (_fresh)
            {
                // Top-stretch anchors with a top pivot keep the content pinned to the viewport top
                // while the size fitter grows it downward.
                content.anchorMin = new Vector2(0, 1);
                content.anchorMax = new Vector2(1, 1);
                content.pivot = new Vector2(0.5f, 1);
                content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                var v = VLayout(content, spacing, pad);
                v.childAlignment = TextAnchor.UpperLeft;
                var fit = Get<ContentSizeFitter>(content.gameObject);
                fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            if (first)
            {
                sr.horizontal = false;
                sr.vertical = true;
                sr.movementType = ScrollRect.MovementType.Clamped;
                sr.inertia = true;
                // Without a scrollbar, scrolling is by drag only, clamped at both ends.
                sr.verticalScrollbar = null;
            }
            // Viewport and content are reassigned on every call, fresh or not, so the ScrollRect
            // always points at this host's current children.
            sr.viewport = viewport;
            sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        private RectTransform UiRect(string objName, Transform parent, bool keep = true)
        {
            // The cast requires the object returned by Make to carry a RectTransform; any other
            // Transform throws InvalidCastException.
            return (RectTransform)Make(objName, parent, true, keep).transform;
        }

        private static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            // Insets are positive in every direction: left and bottom go to offsetMin, right and
            // top are negated into offsetMax, so (0,0,0,0) fills the parent exactly.
            rt.offsetMin = new Vector2(l, b);
            rt.offsetMax = new Vector2(-r, -t);
        }

        private static void Flex(GameObject go, float w = 1f)
        {
            var le = Get<LayoutElement>(go);
            le.flexibleWidth = w;
            // A zero preferred width with positive flexible width makes a layout group size this
            // child from leftover space rather than from its content.
            le.preferredWidth = 0f;
        }

        /// <summary>
        /// Applies its settings unconditionally; callers guard it with _fresh themselves.
        /// </summary>
        private static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            var v = Get<VerticalLayoutGroup>(rt.gameObject);
            v.spacing = spacing;
            v.padding = pad;
            v.childControlWidth = v.childControlHeight = true;
            v.childForceExpandWidth = true;
            v.childForceExpandHeight = false;
            return v;
        }

        private RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            var rt = UiRect(objName, parent);
            // VBox children stretch to the column width because VLayout forces width expansion but
            // not height.
            if (_fresh) VLayout(rt, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.UpperLeft;
            return rt;
        }

        private RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            var rt = UiRect(objName, parent);
            var h = Get<HorizontalLayoutGroup>(rt.gameObject);
            if (_fresh)
            {
                h.spacing = spacing;
                h.childAlignment = align;
                h.childControlWidth = h.childControlHeight = true;
                // HBox children keep their own widths; only Flex or flexible LayoutElements share
                // extra space.
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }
            return rt;
        }

        private Image Plain(Transform parent, string objName, Color c, float w = 0, float h = 0, float radius = 0)
        {
            var rt = UiRect(objName, parent);
            var img = Get<Image>(rt.gameObject);
            if (_fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                // Mathf.Max keeps the divisor at least 1, so radius 0 yields a multiplier of 32
                // instead of dividing by zero.
                img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius);
                img.color = c; img.raycastTarget = false;
                var le = Get<LayoutElement>(rt.gameObject);
                // A zero width or height leaves that dimension to the layout, so callers can fix
                // one axis only.
                if (w > 0) le.minWidth = le.preferredWidth = w;
                if (h > 0) le.minHeight = le.preferredHeight = h;
            }
            return img;
        }

        private static Texture2D RoundTexture(int r, float stroke)
        {
            // n = 2r + 4 places the centre at r + 2, so c - r = 2 leaves a 4-pixel straight
            // segment between corners that a sliced sprite can stretch; r = 12 gives a 28×28
            // texture.
            int n = r * 2 + 4;
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoRound" };
            var px = new Color[n * n];
            float c = n * 0.5f;
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - c) - (c - r);
                    float dy = Mathf.Abs(y + 0.5f - c) - (c - r);
                    // Rounded-box distance: length of the positive parts of (dx, dy), plus the
                    // inside term, minus r; negative inside, positive outside.
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0))
                              + Mathf.Min(Mathf.Max(dx, dy), 0) - r;
                    // 0.5 - d gives a one-pixel anti-aliased edge; for r = 12 the centre pixel has
                    // d = -13.5 and alpha 1, and the outermost middle pixel has d = -0.5, still
                    // fully opaque.
                    float a = Mathf.Clamp01(0.5f - d);
                    // With a stroke, pixels deeper than stroke + 0.5 fade to zero, leaving a ring;
                    // for r = 12 and stroke 2 the centre gives 0.5 - 13.5 + 2 < 0, so it becomes
                    // transparent.
                    if (stroke > 0f) a *= Mathf.Clamp01(0.5f + d + stroke);
                    px[y * n + x] = new Color(1, 1, 1, a);
                }
            t.SetPixels(px);
            t.Apply(false, false);
            return t;
        }

        private static Texture2D BevelTexture()
        {
            // radius 32 with n 68 uses the same two-pixel inner box as RoundTexture, so the
            // rounded shape fills the texture.
            const int n = 68, radius = 32;
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoBevel" };
            var px = new Color[n * n];
            float c = n * 0.5f;
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - c) - (c - radius);
                    float dy = Mathf.Abs(y + 0.5f - c) - (c - radius);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0))
                              + Mathf.Min(Mathf.Max(dx, dy), 0) - radius;
                    float inside = Mathf.Clamp01(0.5f - d);
                    // depth is the distance inside the edge, zero outside, so glow and shade fall
                    // off from the rim inward.
                    float depth = Mathf.Max(0f, -d);
                    // v runs from -1 at the bottom row to +1 at the top, since SetPixels fills
                    // rows from the bottom up.
                    float v = Mathf.Clamp((y + 0.5f - c) / radius, -1f, 1f);
                    Color col;
                    if (v > 0)
                    {
                        // Upper half: a white highlight with a sharp and a wide falloff; at the
                        // top-centre edge, depth 0.5 gives about 0.295 + 0.077 ≈ 0.37 alpha.
                        float glow = 0.34f * Mathf.Exp(-depth / 3.5f) + 0.08f * Mathf.Exp(-depth / 14f);
                        col = new Color(1, 1, 1, glow * Mathf.SmoothStep(0, 1, v) * inside);
                    }
                    else
                    {
                        // Lower half: a dark bluish shade that fades faster toward the centre and
                        // scales with how far below the middle the pixel is.
                        float shade = 0.40f * Mathf.Exp(-depth / 5f);
                        col = new Color(0f, 0.01f, 0.05f, shade * Mathf.SmoothStep(0, 1, -v) * inside);
                    }
                    px[y * n + x] = col;
                }
            t.SetPixels(px);
            t.Apply(false, false);
            return t;
        }

        private static Texture2D CardGlowTexture()
        {
            // Half extents rw + rr = 128 and rh + rr = 32 equal half the texture size, so the
            // rounded rectangle reaches all four edges.
            int w = 256, h = 64, rw = 114, rh = 18, rr = 14;
            var t = new Texture2D(w, h, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoCardGlow" };
            var px = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - w * 0.5f) - rw;
                    float dy = Mathf.Abs(y + 0.5f - h * 0.5f) - rh;
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0))
                              + Mathf.Min(Mathf.Max(dx, dy), 0) - rr;
                    // Soft iso-3D rim highlight: bright at the left edge, faded to the right.
                    float inside = Mathf.Clamp01(0.5f - d);
                    // along falls from 1 at x = 0 to 0 at x = 255; at x = 128 it is about 0.33,
                    // giving alpha near 0.105 inside the shape.
                    float along = Mathf.Pow(1f - x / 255f, 1.6f);
                    px[y * w + x] = new Color(1, 1, 1, inside * along * 0.32f);
                }
            t.SetPixels(px);
            t.Apply(false, false);
            return t;
        }


        private Stepper MakeStepper(Transform parent, string label, UnityEngine.Events.UnityAction dec, UnityEngine.Events.UnityAction inc)
        {
            var box = UiRect("Stepper", parent);
            var img = Get<Image>(box.gameObject);
            if (_fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / 12f;
                img.color = CPanelCard;
                var layout = Get<HorizontalLayoutGroup>(box.gameObject);
                layout.padding = new RectOffset(8, 8, 8, 8);
                layout.spacing = 8f;
                layout.childAlignment = TextAnchor.MiddleCenter;
                layout.childControlWidth = layout.childControlHeight = true;
                layout.childForceExpandWidth = layout.childForceExpandHeight = false;
                Depth(img, 1);
            }
            StrokeChild(box, CRim, 12f);

            // The minus pill runs dec and the plus pill runs inc; both are fixed at 54×50 so the
            // centre column takes the remaining width.
            var minus = MakePill(box, "−", 1, dec, 26f);
            SizeButton(minus, 54f, 50f);
            var center = VBox(box, 0, "Value Column");
            if (_fresh)
            {
                Flex(center.gameObject);
                center.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            }
            var lbl = Txt(center, label, 16, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
            if (_fresh) lbl.lineSpacing = 0;
            // The value starts as "0"; the returned Stepper holds this text so callers can update
            // it.
            var v = Txt(center, "0", 27, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
            if (_fresh) v.lineSpacing = 0;
            var plus = MakePill(box, "+", 1, inc, 26f);
            SizeButton(plus, 54f, 50f);
            return new Stepper { value = v, minus = minus, plus = plus };
        }

        private static void SizeButton(Pill p, float w, float h)
        {
            // Returns quietly when the pill or its button is missing, so a failed MakePill does
            // not throw here.
            if (p == null || !p.button) return;
            var le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            // flexibleWidth 0 stops the button from growing when its row has spare width.
            le.flexibleWidth = 0f;
        }
    }
}
