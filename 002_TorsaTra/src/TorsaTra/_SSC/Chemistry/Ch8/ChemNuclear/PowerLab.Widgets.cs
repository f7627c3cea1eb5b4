/*
 * Builds the power lab's interface in code: example cards, headers, text, scroll views, steppers
 * and sliders. It also draws the rounded textures these controls use, pixel by pixel. Every
 * builder reaches its objects through UiRect, which makes or finds named children through Make,
 * and through Get, which supplies components. Layout and style are written only while _fresh is
 * set, so running the same builders over an existing hierarchy returns the same objects without
 * overwriting their settings. ExampleCards, MakeStepper and MakeSlider are composed from the
 * primitives HBox, VBox, Txt, StrokeChild and Flex. The texture functions compute a signed
 * distance to a rounded box for each pixel and turn it into alpha, which gives soft edges.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab : MonoBehaviour
    {
        // ---------------------------------------------------------------
        // Components
        // ---------------------------------------------------------------

        // 2D info cards: header row plus one card per example.
        void ExampleCards(Transform parent, PowerContent.Example[] list)
        {
            // The header row holds a 26 px icon, a title that takes the spare width, and a
            // right-aligned count. Its padding is applied only on a fresh build.
            var head = HBox(parent, 8, TextAnchor.MiddleLeft, "Examples Header");
            if (_fresh)
                head.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(4, 4, 8, 0);
            var hLabel = UiRect("Bulb", head, true);
            var him = Get<Image>(hLabel.gameObject);
            if (_fresh)
            {
                var hle = Get<LayoutElement>(hLabel.gameObject);
                // The chained assignment sets min and preferred width and height all to 26, so the
                // layout group cannot stretch or shrink the icon.
                hle.preferredWidth = hle.minWidth = hle.preferredHeight = hle.minHeight = 26f;
                him.sprite = IconSprite(9); him.preserveAspect = true; him.raycastTarget = false;
            }
            var headTitle = Txt(head, "বাস্তব জীবনে মিলিয়ে দেখুন", 19, CInk, FontStyles.Bold,
                TextAlignmentOptions.Left, "Title");
            // Flex gives the title flexibleWidth 1 and preferredWidth 0, so it absorbs the
            // leftover width and pushes the Count text to the right edge.
            if (_fresh) Flex(headTitle.gameObject, 1);
            // The count comes from list.Length passed through PowerContent.Bn. An empty array
            // still builds the header, with no cards below it.
            Txt(head, PowerContent.Bn(list.Length) + "টি উদাহরণ", 14, CMuted,
                FontStyles.Normal, TextAlignmentOptions.Right, "Count");

            // Cards are built one per array entry, in array order, as siblings of the header under
            // the same parent.
            foreach (var ex in list)
            {
                var card = UiRect("Example Card", parent);
                var cardImg = Get<Image>(card.gameObject);
                if (_fresh)
                {
                    cardImg.sprite = Round; cardImg.type = Image.Type.Sliced;
                    // A larger pixelsPerUnitMultiplier draws the sliced corners smaller on screen.
                    // Here the multiplier is 64/28 ≈ 2.29.
                    cardImg.pixelsPerUnitMultiplier = 64f / 28f;
                    cardImg.color = CInfoCard;
                    var hl = Get<HorizontalLayoutGroup>(card.gameObject);
                    hl.padding = new RectOffset(14, 14, 14, 14);
                    hl.spacing = 12;
                    hl.childAlignment = TextAnchor.UpperLeft;
                    // Children are sized by the group but not force-expanded. The icon keeps its
                    // fixed 48 px and only the text column, through Flex, takes the rest.
                    hl.childControlWidth = hl.childControlHeight = true;
                    hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                    Depth(cardImg, 1);
                }
                // StrokeChild is called outside the _fresh block because it checks _fresh itself.
                // Radius 14 gives it the multiplier 32/14 ≈ 2.29, the same as the card's 64/28.
                StrokeChild(card, CRim, 14f);

                var icon = UiRect("Icon", card);
                var iconImg = Get<Image>(icon.gameObject);
                if (_fresh)
                {
                    var le = Get<LayoutElement>(icon.gameObject);
                    // flexibleWidth 0 keeps the icon at 48×48 however wide the card grows.
                    le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 48f;
                    le.flexibleWidth = 0;
                    iconImg.sprite = IconSprite(ex.icon); iconImg.preserveAspect = true;
                    iconImg.raycastTarget = false;
                }

                var texts = VBox(card, 6, "Text Column");
                // The text column needs flexible width. Without it the column would get no spare
                // width and the body text would have no width to wrap in.
                if (_fresh) Flex(texts.gameObject, 1);
                var titleRow = HBox(texts, 8, TextAnchor.MiddleLeft, "Title Row");
                var title = Txt(titleRow, ex.title, 20, CInk, FontStyles.Bold,
                    TextAlignmentOptions.Left, "Title");
                if (_fresh) { Flex(title.gameObject, 1); title.lineSpacing = 14f; }
                // The tag is drawn in CTeal over Fade(CTeal, 0.14f), and sits beside the title in
                // the same row.
                SmallTag(titleRow, ex.tag, CTeal, Fade(CTeal, 0.14f));
                var body = Txt(texts, ex.body, 17, CMuted, FontStyles.Normal,
                    TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) body.lineSpacing = 16f;
            }
        }

        // Standard info-text line (kept 2D + readable for Bangla).
        TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c,
                                 string objName = "Text")
        {
            // Same as Txt with normal style and top-left alignment, but on fresh builds the
            // default line spacing of 8 is raised to 16.
            var t = Txt(parent, text, size, c, FontStyles.Normal,
                TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 16f;
            return t;
        }

        void SectionHeader(Transform parent, string title, string right)
        {
            var row = HBox(parent, 8, TextAnchor.MiddleLeft, "Section Header");
            var head = Txt(row, title, 16, CAccent, FontStyles.Bold,
                TextAlignmentOptions.Left, "Title");
            if (_fresh) Flex(head.gameObject, 1);
            // A null or empty right string skips the Right label, leaving only the flexible title
            // in the row.
            if (!string.IsNullOrEmpty(right))
                Txt(row, right, 14, CMuted, FontStyles.Normal, TextAlignmentOptions.Right, "Right");
        }

        RectTransform Flow(Transform parent, float sx, float sy,
                           string objName = "Buttons")
        {
            var go = UiRect(objName, parent);
            // The flow layout's spacing and zero padding are written only on fresh builds.
            var f = Get<AtomicFlowLayout>(go.gameObject);
            if (_fresh)
            {
                f.spacingX = sx;
                f.spacingY = sy;
                f.padding = new RectOffset(0, 0, 0, 0);
            }
            return go;
        }

        static void SetText(TMP_Text t, string s)
        {
            // Null-tolerant. The string goes through P before the comparison, so the comparison
            // matches what Txt would have stored.
            if (t == null) return;
            s = P(s);
            // Assigning only when the value changes keeps repeated calls with the same text from
            // making TextMeshPro regenerate its mesh.
            if (t.text != s) t.text = s;
        }

        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
                            FontStyles style = FontStyles.Normal,
                            TextAlignmentOptions align = TextAlignmentOptions.TopLeft,
                            string objName = "Text")
        {
            var rt = UiRect(objName, parent);
            var t = Get<TextMeshProUGUI>(rt.gameObject);       // in-place (never recreate)
            // On rebuilds the existing component is returned as it is, including its old text.
            // Changing content afterwards needs SetText, because the string passed here is
            // ignored.
            if (!_fresh) return t;
            // banglaFont replaces the font only when assigned. Otherwise the component keeps its
            // current font.
            if (banglaFont != null) t.font = banglaFont;
            // The font size is whatever Ch3Layout.TextSize returns for the requested size and this
            // parent.
            t.fontSize = Ch3Layout.TextSize(size, parent);
            t.color = c;
            t.fontStyle = style;
            t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;
            // Normal wrapping with Overflow means lines wrap at the rect width and extra lines
            // spill past the rect instead of being cut off.
            t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true;
            // Text ignores raycasts so it never blocks clicks meant for buttons beneath it.
            t.raycastTarget = false;
            t.lineSpacing = 8f;
            t.text = P(s);
            return t;
        }

        // White premium rim (cached child).
        Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            var go = UiRect("Stroke", parent);
            var img = Get<Image>(go.gameObject);               // in-place (never recreate)
            if (!_fresh) return img;
            // The stroke covers the parent exactly, with zero insets.
            Stretch(go, 0, 0, 0, 0);
            // ignoreLayout keeps the parent's layout group from treating the stroke as another
            // cell in the row or column.
            Get<LayoutElement>(go.gameObject).ignoreLayout = true;
            // The multiplier is derived from the radius. Radius 14 gives 32/14 ≈ 2.29 and radius
            // 12 gives 32/12 ≈ 2.67. The same value picks the sprite and scales its slices, so
            // they stay in step.
            float m = 32f / radius;
            img.sprite = StrokeSprite(m);
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = m;
            img.color = c;
            img.raycastTarget = false;
            return img;
        }

        void Rule(Transform parent, Color c, float height)
        {
            var go = UiRect("Rule", parent);
            var le = Get<LayoutElement>(go.gameObject);        // in-place (never recreate)
            var im = Get<Image>(go.gameObject);
            if (!_fresh) return;
            // Setting min and preferred height to the same value fixes the divider's thickness
            // inside a vertical layout.
            le.preferredHeight = le.minHeight = height;
            im.color = c;
            im.raycastTarget = false;
        }

        RectTransform MakeScroll(RectTransform host, out ScrollRect sr,
                                 RectOffset pad, float spacing)
        {
            // This is checked before Get so that the scroll settings below are applied only when
            // the ScrollRect is first added. Changes made to it later survive rebuilds.
            bool created = host.GetComponent<ScrollRect>() == null;
            // A fully transparent Image gives the host something to raycast, so drags on empty
            // areas still reach the ScrollRect.
            if (host.GetComponent<Graphic>() == null)
                host.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
            sr = Get<ScrollRect>(host.gameObject);            // in-place (never recreate)
            var vp = UiRect("Viewport", host);                 // cached
            // RectMask2D clips the content to the viewport rectangle.
            Get<RectMask2D>(vp.gameObject);
            if (_fresh) Stretch(vp, 0, 0, 0, 0);
            var content = UiRect("Content", vp);               // cached
            if (_fresh)
            {
                // Content is anchored across the top with a top pivot. Growing height extends
                // downward, and position zero shows the top of the list.
                content.anchorMin = new Vector2(0f, 1f);
                content.anchorMax = new Vector2(1f, 1f);
                content.pivot = new Vector2(0.5f, 1f);
                content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                var v = VLayout(content, spacing, pad);
                v.childAlignment = TextAnchor.UpperLeft;
                var csf = Get<ContentSizeFitter>(content.gameObject);
                // Preferred vertical fit makes the content exactly as tall as its children. The
                // ScrollRect uses that height for its scroll range.
                csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            if (created)
            {
                sr.horizontal = false;
                sr.vertical = true;
                sr.movementType = ScrollRect.MovementType.Clamped;
                sr.inertia = true;
                sr.verticalScrollbar = null;
            }
            // Viewport and content are reassigned on every call, unlike the flags above, so the
            // ScrollRect always points at the current children.
            sr.viewport = vp;
            sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        // ---------------------------------------------------------------
        //  Primitives  (same contract as the other labs)
        // ---------------------------------------------------------------

        RectTransform UiRect(string objName, Transform parent, bool keep = true)
        {
            // The cast requires that Make returns an object whose transform is a RectTransform.
            // Otherwise it throws.
            var go = Make(objName, parent, true, keep);
            return (RectTransform)go.transform;
        }

        static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(l, b);
            // offsetMax is negated so that positive r and t inset from the right and top.
            // Stretch(rt, 14, 0, 14, 0) leaves 14 px free at each side.
            rt.offsetMax = new Vector2(-r, -t);
        }

        static void Flex(GameObject go, float w)
        {
            var le = Get<LayoutElement>(go);
            le.flexibleWidth = w;
            // With preferredWidth 0, the width comes only from the flexible share, not from
            // content size. Flex does not check _fresh, so callers gate it.
            le.preferredWidth = 0;
        }

        static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            var v = Get<VerticalLayoutGroup>(rt.gameObject);
            v.spacing = spacing;
            v.padding = pad;
            // Children take the full column width but only their preferred height, so a column
            // grows with its content.
            v.childControlWidth = v.childControlHeight = true;
            v.childForceExpandWidth = true;
            v.childForceExpandHeight = false;
            return v;
        }

        RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            var rt = UiRect(objName, parent);
            if (_fresh) VLayout(rt, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.UpperLeft;
            return rt;
        }

        RectTransform HBox(Transform parent, float spacing, TextAnchor align,
                           string objName = "Row")
        {
            var rt = UiRect(objName, parent);
            var h = Get<HorizontalLayoutGroup>(rt.gameObject);
            if (_fresh)
            {
                h.spacing = spacing;
                h.childAlignment = align;
                h.childControlWidth = h.childControlHeight = true;
                // Neither axis is force-expanded, so children keep their preferred sizes unless
                // one has a flexible width.
                h.childForceExpandWidth = false;
                h.childForceExpandHeight = false;
            }
            return rt;
        }

        // Plain round-rect panel (no tap) — same geometry, matching look.
        Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
        {
            var go = UiRect(objName, parent);
            var img = Get<Image>(go.gameObject);              // in-place (never recreate)
            if (!_fresh) return img;
            img.sprite = Round;
            img.type = Image.Type.Sliced;
            // Mathf.Max(1, radius) keeps a zero or tiny radius from dividing by zero. Radius 16
            // gives 32/16 = 2.
            img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1, radius);
            img.color = c;
            img.raycastTarget = false;
            var le = Get<LayoutElement>(go.gameObject);
            // A width or height of zero or less leaves that dimension to the layout.
            if (w > 0) le.preferredWidth = le.minWidth = w;
            if (h > 0) le.preferredHeight = le.minHeight = h;
            return img;
        }

        // ---------------------------------------------------------------
        //  Anti-aliased SDF "squircle" textures (antialiasing lives in the
        //  texture, NOT the UI canvas — Screen-Space Overlay AA mangles Image
        //  edges, making circles look like L-shaped cornered grid cells).
        // ---------------------------------------------------------------

        // Anti-aliased fully-rounded texture (rim + even border).
        static Texture2D RoundTexture(int r, float stroke)
        {
            // The texture is 2r+4 pixels square. r = 30 gives 64, so c = 32 and the inner straight
            // half-segment c − r is 2 px.
            int size = r * 2 + 4;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.name = "IsoRound";
            var px = new Color[size * size];
            float c = size * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // dx and dy measure how far the pixel lies beyond the inner box on each axis.
                    // Together they give the rounded-box distance d, which is negative inside the
                    // shape.
                    float dx = Mathf.Abs(x + 0.5f - c) - (c - r);
                    float dy = Mathf.Abs(y + 0.5f - c) - (c - r);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) +
                                         Mathf.Max(dy, 0) * Mathf.Max(dy, 0)) +
                              Mathf.Min(Mathf.Max(dx, dy), 0) - r;
                    // Alpha is 1 when d ≤ −0.5 and 0 when d ≥ 0.5, which gives a one-pixel soft
                    // edge.
                    float a = Mathf.Clamp01(0.5f - d);
                    // A positive stroke keeps only a ring of that width. With stroke 2, d = −1
                    // gives 1.5, clamped to 1 (opaque), and d = −5 gives −2.5, clamped to 0
                    // (hollow).
                    if (stroke > 0) a *= Mathf.Clamp01(0.5f + d + stroke);
                    px[y * size + x] = new Color(1, 1, 1, a);
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        // Soft interior bevel ONLY (no opaque border) so colored controls keep
        // their flat hue; directional light = lit top + faint shaded bottom.
        static Texture2D BevelTexture()
        {
            const int size = 68;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.name = "IsoBevel";
            var px = new Color[size * size];
            const float cc = size * 0.5f;
            // The corner radius is 32 in a 68 px texture, so the center is 34 and the inner box
            // half-extent is 2.
            const float rr = 32f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - cc) - (cc - rr);
                    float dy = Mathf.Abs(y + 0.5f - cc) - (cc - rr);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) +
                                         Mathf.Max(dy, 0) * Mathf.Max(dy, 0)) + Mathf.Min(Mathf.Max(dx, dy), 0) - rr;
                    float cov = Mathf.Clamp01(0.5f - d);
                    // depth is the distance inside the edge in pixels, and zero outside the shape.
                    float depth = Mathf.Max(0f, -d);
                    // vt is the normalized vertical position, from −1 to 1. Rows with y above the
                    // center count as the top half.
                    float vt = Mathf.Clamp((y + 0.5f - cc) / rr, -1f, 1f);
                    Color col;
                    if (vt > 0)
                    {
                        // The top highlight fades with depth. At the edge it is 0.34 + 0.08 =
                        // 0.42. At depth 7 it is about 0.34·e⁻² + 0.08·e⁻⁰·⁵ ≈ 0.095, then scaled
                        // by SmoothStep of vt.
                        float highlight = 0.34f * Mathf.Exp(-depth / 3.5f) + 0.08f * Mathf.Exp(-depth / 14f);
                        col = new Color(1, 1, 1, highlight * Mathf.SmoothStep(0, 1, vt) * cov);
                    }
                    else
                    {
                        // The bottom half gets a dark blue shade, 0.40 at the edge, fading with a
                        // 5 px scale.
                        float shade = 0.40f * Mathf.Exp(-depth / 5f);
                        col = new Color(0f, 0.010f, 0.05f, shade * Mathf.SmoothStep(0, 1, -vt) * cov);
                    }
                    px[y * size + x] = col;
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        // Soft wide glow for cards (alpha falls off toward the right).
        static Texture2D CardGlowTexture()
        {
            const int w = 256, h = 64;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.name = "IsoCardGlow";
            var px = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - w * 0.5f) - (w * 0.5f - 14);
                    // The glow is a rounded rectangle with corner radius 14 that fills the 256×64
                    // texture.
                    float dy = Mathf.Abs(y + 0.5f - h * 0.5f) - (h * 0.5f - 14);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) +
                                         Mathf.Max(dy, 0) * Mathf.Max(dy, 0)) + Mathf.Min(Mathf.Max(dx, dy), 0) - 14;
                    float cov = Mathf.Clamp01(0.5f - d);
                    // Horizontal falloff: x = 0 gives 1, the middle gives about 0.5^1.6 ≈ 0.33,
                    // and the right edge gives 0. Peak alpha is 0.32.
                    float fall = Mathf.Pow(1f - x / (w - 1f), 1.6f);
                    px[y * w + x] = new Color(1, 1, 1, cov * fall * 0.32f);
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        // Iso−/value/+ stepper: one pill holds the value with − / + buttons.
        Stepper MakeStepper(Transform parent, string label, UnityEngine.Events.UnityAction dec,
                            UnityEngine.Events.UnityAction inc)
        {
            var pill = UiRect("Stepper", parent);             // cached
            var img = Get<Image>(pill.gameObject);
            if (_fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                // The multiplier 32/12 matches the radius 12 given to the stroke below.
                img.pixelsPerUnitMultiplier = 32f / 12f;
                img.color = CPanelCard;
                var hl = Get<HorizontalLayoutGroup>(pill.gameObject);
                hl.padding = new RectOffset(8, 8, 8, 8);
                hl.spacing = 8;
                hl.childAlignment = TextAnchor.MiddleCenter;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
                Depth(img, 1);
            }
            StrokeChild(pill, CRim, 12f);

            var minus = MakePill(pill, "−", 1, dec, 26f);     // cached child
            // Button size is applied on every call, not only on fresh builds, so both buttons stay
            // 54×50.
            SizeButton(minus, 54f, 50f);
            var col = VBox(pill, 0, "Value Column");          // cached
            if (_fresh)
            {
                Flex(col.gameObject, 1);
                col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            }
            var lab = Txt(col, label, 16, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
            if (_fresh) lab.lineSpacing = 0;
            // The value starts as "0" only on a fresh build. Later values have to go through
            // SetText on the returned Stepper.value.
            var val = Txt(col, "0", 27, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
            if (_fresh) val.lineSpacing = 0;
            var plus = MakePill(pill, "+", 1, inc, 26f);
            SizeButton(plus, 54f, 50f);
            // The returned Stepper lets callers update the value label and reach both buttons
            // without searching the hierarchy.
            return new Stepper { value = val, minus = minus, plus = plus };
        }

        static void SizeButton(Pill p, float w, float h)
        {
            // Quits when either the pill or its button is missing. flexibleWidth 0 keeps the
            // button from stretching inside the pill.
            if (p == null || p.button == null) return;
            var le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            le.flexibleWidth = 0f;
        }

        // Hit target + rounded track + a FILLED rounded fill bar behind a white
        // chunky handle that fills the track height (Duolingo/Apple look).
        Slider MakeSlider(Transform parent, string objName, float min, float max, Color fill,
                          UnityEngine.Events.UnityAction<float> onChange)
        {
            var sl = UiRect(objName, parent);
            bool fresh = _fresh;
            if (fresh)
            {
                var le = Get<LayoutElement>(sl.gameObject);
                // The 40 px height is the touch area. The visible track is only 12 px tall and
                // centered inside it.
                le.minHeight = le.preferredHeight = 40f;
            }

            // Background track (vertically centered, thin, translucent).
            var track = UiRect("Background", sl);
            var tImg = Get<Image>(track.gameObject);
            if (_fresh)
            {
                track.anchorMin = new Vector2(0f, 0.5f); track.anchorMax = new Vector2(1f, 0.5f);
                track.pivot = new Vector2(0.5f, 0.5f);
                track.sizeDelta = new Vector2(0, 12); track.anchoredPosition = Vector2.zero;
                tImg.sprite = Round; tImg.type = Image.Type.Sliced;
                tImg.pixelsPerUnitMultiplier = 64f / 12f;
                tImg.color = new Color(1f, 1f, 1f, 0.12f);
            }

            var fillArea = UiRect("Fill Area", sl);
            if (_fresh)
            {
                fillArea.anchorMin = new Vector2(0f, 0.5f); fillArea.anchorMax = new Vector2(1f, 0.5f);
                fillArea.pivot = new Vector2(0.5f, 0.5f);
                // The fill area spans from the left edge to 14 px short of the right. The width is
                // W − 14, shifted 7 px left.
                fillArea.sizeDelta = new Vector2(-14, 12); fillArea.anchoredPosition = new Vector2(-7, 0);
            }
            var fill2 = UiRect("Fill", fillArea);
            var fImg = Get<Image>(fill2.gameObject);
            if (_fresh)
            {
                // The fill is 14 px wider than its anchored span. Its width is value·(W − 14) +
                // 14, so it shows a 14 px nub at minimum and reaches the full width W at maximum.
                fill2.sizeDelta = new Vector2(14, 0);
                fImg.sprite = Round; fImg.type = Image.Type.Sliced;
                fImg.pixelsPerUnitMultiplier = 64f / 12f;
                fImg.color = fill; fImg.raycastTarget = false;
            }

            var slide = UiRect("Handle Slide Area", sl);
            // The 14 px insets keep the 28 px handle fully inside the track at both ends.
            if (_fresh) Stretch(slide, 14, 0, 14, 0);
            var handle = UiRect("Handle", slide);
            var hImg = Get<Image>(handle.gameObject);
            if (_fresh)
            {
                // A width of 28 and zero height offset make the handle as tall as the slide area
                // once the Slider sets its anchors.
                handle.sizeDelta = new Vector2(28, 0);
                hImg.sprite = Round;
                hImg.color = Color.white;
                var shadow = hImg.gameObject.AddComponent<Shadow>();
                shadow.effectColor = CDrop;
                shadow.effectDistance = new Vector2(0, -2);
            }
            // Outlines the handle in the slider's fill color.
            if (_fresh) StrokeChild(handle, fill, 14f);

            var s = Get<Slider>(sl.gameObject);
            if (fresh)
            {
                s.fillRect = fill2;
                s.handleRect = handle;
                s.targetGraphic = hImg;
                s.direction = Slider.Direction.LeftToRight;
                // wholeNumbers snaps the value to integers between min and max.
                s.minValue = min; s.maxValue = max; s.wholeNumbers = true;
                // Navigation is off, so keyboard or gamepad focus never lands on the slider.
                s.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Earlier runtime listeners are cleared on every call, including rebuilds, so a slider
            // that is built again keeps only the current callback.
            s.onValueChanged.RemoveAllListeners();
            s.onValueChanged.AddListener(onChange);
            return s;
        }
    }
}
