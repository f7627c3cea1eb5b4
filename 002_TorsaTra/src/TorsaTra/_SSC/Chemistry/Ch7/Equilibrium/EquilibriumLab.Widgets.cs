/*
 * Builds and refreshes the lab's Unity UI from small helpers that each get a named child
 * RectTransform through UiRect, then style it only when the shared _fresh flag is set, so a
 * rebuild over existing objects leaves their settings as they are. Each helper copies _fresh into
 * a local right after UiRect, because building nested children goes through UiRect again. VBox,
 * HBox and Plain write the saved value back, so a caller that tests _fresh after them sees the
 * container's own state. Composite builders such as ExampleCards, MakeStepper and MakeSlider stack
 * these helpers. The static texture methods generate white alpha masks from a rounded-rectangle
 * signed distance field, so Image.color supplies the tint.
 */
using System;



using TorsaTra;

using TorsaTra._SSC.Chemistry.Ch3;

using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

using TMPro;

using UnityEngine;

using UnityEngine.Events;

using UnityEngine.EventSystems;

using UnityEngine.Rendering;

using UnityEngine.UI;



namespace TorsaTra._SSC.Chemistry.Ch7.Equilibrium

{
    public partial class EquilibriumLab : MonoBehaviour

    {

        /// <summary>
        /// Updates a label in place. A null or destroyed text component is skipped, and the string
        /// goes through P, the same step Txt applies at creation, so the comparison is against the
        /// form actually stored.
        /// </summary>
        static void SetText(TMP_Text t, string s)

        {

            if (!t) return;

            string v = P(s);

            // Assigning only when the processed string differs avoids needless text updates when
            // this runs on every refresh with unchanged values.
            if (t.text != v) t.text = v;

        }



        /// <summary>Real-life example cards under a header with their count.</summary>

        void ExampleCards(Transform parent, EquilibriumContent.Example[] list)

        {

            // Header: bulb icon + title + count

            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Examples Header");

            // The _fresh read here is the header row's own state, because HBox writes it back
            // before returning. The padding is 4 left and right, 8 top and 0 bottom.
            if (_fresh) row.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(4,4,8,0);

            var bulbRect = UiRect("Bulb", row);

            // Captured before Get, since only the first build sizes and styles the bulb; later
            // passes keep what was set then.
            bool bulbFresh = _fresh;

            var img = Get<Image>(bulbRect.gameObject);

            if (bulbFresh)

            {

                float sz = 26f;

                var le = Get<LayoutElement>(bulbRect.gameObject);

                // Pinning both min and preferred size to 26 keeps the bulb square at a fixed size
                // whatever room the row has.
                le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = sz;

                img.sprite = IconSprite(9);

                img.preserveAspect = true;

                img.raycastTarget = false;

            }

            var title = Txt(row, "বাস্তব জীবনে মিলিয়ে দেখুন", 19f, CInk,

                            FontStyles.Bold, TextAlignmentOptions.Left, "Title");

            // Flex gives the title all the spare width, which pushes the count text to the right
            // end of the row.
            if (_fresh) Flex(title.gameObject, 1f);

            // The count comes from list.Length via EquilibriumContent.Bn, so an empty array still
            // shows the header with its count and no cards, while a null list throws here.
            Txt(row, EquilibriumContent.Bn(list.Length) + "টি উদাহরণ", 14f, CMuted,

                align: TextAlignmentOptions.Right, objName: "Count");



            // Cards go straight under parent, after the header, one per example in array order.
            foreach (var ex in list)

            {

                var card = UiRect("Example Card", parent);

                bool cardFresh = _fresh;

                var cimg = Get<Image>(card.gameObject);

                if (cardFresh)

                {

                    // 32 / 14 ≈ 2.29 scales the sliced corners of Round by that factor for a
                    // 14-unit corner. This is the same 32 / radius ratio that Plain and
                    // StrokeChild compute.
                    cimg.sprite = Round; cimg.type = Image.Type.Sliced; cimg.pixelsPerUnitMultiplier = 32f / 14f;

                    cimg.color = CInfoCard;

                    var row3 = Get<HorizontalLayoutGroup>(card.gameObject);

                    // Each card is a horizontal row with the icon on the left and the text column
                    // on the right, 14 padding all round and 12 between them.
                    row3.padding = new RectOffset(14, 14, 14, 14); row3.spacing = 12f;

                    row3.childAlignment = TextAnchor.UpperLeft;

                    row3.childControlWidth = row3.childControlHeight = true;

                    row3.childForceExpandWidth = row3.childForceExpandHeight = false;

                    Depth(cimg, 1);

                }

                // Called on every pass; StrokeChild itself returns early when its child is not
                // fresh. The matching radius of 14 lines the rim up with the card's corners.
                StrokeChild(card, CRim, 14f);



                // icon

                var iconRect = UiRect("Icon", card);

                bool iconFresh = _fresh;

                var iimg = Get<Image>(iconRect.gameObject);

                if (iconFresh)

                {

                    float iconSize = 48f;

                    var le = Get<LayoutElement>(iconRect.gameObject);

                    le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = iconSize;

                    // flexibleWidth 0 holds the icon at 48 while the text column, flexed to 1,
                    // takes the rest of the card's width.
                    le.flexibleWidth = 0f;

                    iimg.sprite = IconSprite(ex.icon);

                    iimg.preserveAspect = true;

                    iimg.raycastTarget = false;

                }



                // text column

                var col = VBox(card, 6f, "Text Column");

                // This test is valid only because VBox restores _fresh to the column's own state.
                if (_fresh) Flex(col.gameObject, 1f);

                var tRow = HBox(col, 8f, TextAnchor.MiddleLeft, "Title Row");

                var ttl = Txt(tRow, ex.title, 20f, CInk, FontStyles.Bold, TextAlignmentOptions.Left, "Title");

                // _fresh after Txt still reflects the title, since Txt creates no further children
                // after its UiRect call.
                if (_fresh) { Flex(ttl.gameObject, 1f); ttl.lineSpacing = 14f; }

                SmallTag(tRow, ex.tag, CTeal, Fade(CTeal, 0.14f));

                // Top-left alignment lets a multi-line body wrap downward beneath the title row.
                var body = Txt(col, ex.body, 17f, CMuted, align: TextAlignmentOptions.TopLeft, objName: "Body");

                if (_fresh) body.lineSpacing = 16f;

            }

        }

        /// <summary>
        /// Wraps Txt with top-left alignment and a looser line spacing of 16, replacing Txt's
        /// default of 8, applied only when the label is first created.
        /// </summary>
        TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c,

                                 string objName = "Text")

        {

            var t = Txt(parent, text, size, c, align: TextAlignmentOptions.TopLeft, objName: objName);

            if (_fresh) t.lineSpacing = 16f;

            return t;

        }

        /// <summary>
        /// The right-hand text is built only when right is non-empty. The title flexes, so that
        /// text sits at the far end of the row.
        /// </summary>
        void SectionHeader(Transform parent, string title, string right)

        {

            var r = HBox(parent, 8f, TextAnchor.MiddleLeft, "Section Header");

            var t = Txt(r, title, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.Left, "Title");

            if (_fresh) Flex(t.gameObject, 1f);

            if (!string.IsNullOrEmpty(right))

                Txt(r, right, 14f, CMuted, align: TextAlignmentOptions.Right, objName: "Right");

        }



        /// <summary>Wrapping flow container for buttons.</summary>

        RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")

        {

            // Spacing and zero padding on the AtomicFlowLayout are set only on first build; sx and
            // sy are passed as spacingX and spacingY.
            var rt = UiRect(objName, parent);

            bool fresh = _fresh;

            var flow = Get<AtomicFlowLayout>(rt.gameObject);

            if (fresh)

            {

                flow.spacingX = sx; flow.spacingY = sy;

                flow.padding = new RectOffset(0, 0, 0, 0);

            }

            return rt;

        }



        /// <summary>
        /// When the label is reused, the method returns at once, so the text, font and style given
        /// here apply only the first time. Later changes are made on the returned component, as
        /// SetText does.
        /// </summary>
        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,

                            FontStyles style = FontStyles.Normal,

                            TextAlignmentOptions align = TextAlignmentOptions.TopLeft,

                            string objName = "Text")

        {

            var rt = UiRect(objName, parent);

            bool fresh = _fresh;

            var t = Get<TextMeshProUGUI>(rt.gameObject);

            if (!fresh) return t;

            // The Bangla font replaces TMP's default only when one is assigned.
            if (banglaFont) t.font = banglaFont;

            // The requested size is passed together with the parent to Ch3Layout.TextSize rather
            // than being used as it is.
            t.fontSize = Ch3Layout.TextSize(size, parent);

            t.color = c;

            t.fontStyle = style;

            t.alignment = align;

            t.textWrappingMode = TextWrappingModes.Normal;

            // Normal wrapping with Overflow lets long text break into lines and extend past the
            // rect instead of being cut off.
            t.overflowMode = TextOverflowModes.Overflow;

            t.richText = true; t.raycastTarget = false;

            // This default of 8 is raised afterwards by callers such as InfoText and ExampleCards
            // when _fresh.
            t.lineSpacing = 8f;

            t.text = P(s);

            return t;

        }



        // ------------------------------------------------------------ generic

        /// <summary>Stroke-only child stretched over the parent rect, ignored by layout.</summary>

        Image StrokeChild(RectTransform parent, Color c, float radius)

        {

            // Draws the outline as a separate child over the parent's full rect, so the parent's
            // fill colour and the rim colour can differ.
            var rt = UiRect("Stroke", parent);

            bool fresh = _fresh;

            var img = Get<Image>(rt.gameObject);

            if (!fresh) return img;

            Stretch(rt, 0, 0, 0, 0);

            // ignoreLayout stops the parent's layout group from placing this child as another
            // cell, so cards and steppers keep their arranged contents.
            Get<LayoutElement>(rt.gameObject).ignoreLayout = true;

            // Uses the same 32 / radius ratio as the fills, so radius must be non-zero. For
            // example, 14 gives about 2.29 and 12 gives about 2.67; the result feeds both
            // StrokeSprite and the slice scale.
            float hole = 32f / radius;

            img.sprite = StrokeSprite(hole);

            img.type = Image.Type.Sliced;

            img.pixelsPerUnitMultiplier = hole;

            img.color = c;

            img.raycastTarget = false;

            return img;

        }

        /// <summary>Horizontal rule of a fixed height.</summary>

        void Rule(Transform parent, Color c, float height)

        {

            // The height is fixed through min and preferred size. The width is left to the parent
            // layout, and a VLayout column force-expands it to full width.
            var rt = UiRect("Rule", parent);

            bool fresh = _fresh;

            var le = Get<LayoutElement>(rt.gameObject);

            var img = Get<Image>(rt.gameObject);

            if (!fresh) return;

            le.minHeight = le.preferredHeight = height;

            img.color = c; img.raycastTarget = false;

        }

        /// <summary>Vertical scroll area with its own viewport and content column.</summary>

        RectTransform MakeScroll(RectTransform host, out ScrollRect sr,

                                 RectOffset pad, float spacing)

        {

            // Content is anchored to stretch the viewport horizontally and pinned

            // to the top. Height comes from the ContentSizeFitter, width from the

            // parent.

            bool first = !host.GetComponent<ScrollRect>();

            // ScrollRect drags need a raycast target on the host. A fully transparent Image
            // supplies one without drawing anything visible.
            if (!host.GetComponent<Graphic>())

                host.gameObject.AddComponent<Image>().color = new Color(0,0,0,0);

            // first was taken before this call, so it records whether the host already had a
            // ScrollRect on entry.
            sr = Get<ScrollRect>(host.gameObject);



            var viewport = UiRect("Viewport", host);

            bool fresh = _fresh;

            // RectMask2D clips the content to the viewport's rect.
            Get<RectMask2D>(viewport.gameObject);

            if (fresh) Stretch(viewport, 0, 0, 0, 0);

            var content = UiRect("Content", viewport);

            if (_fresh)

            {

                content.anchorMin = new Vector2(0, 1);

                content.anchorMax = new Vector2(1, 1);

                // Top anchors with a top pivot make the content grow downward as the fitter raises
                // its height, keeping the first item at the top of the viewport.
                content.pivot     = new Vector2(0.5f, 1);

                // A zero sizeDelta with anchors spanning 0 to 1 in x makes the content exactly as
                // wide as the viewport.
                content.sizeDelta = Vector2.zero;

                content.anchoredPosition = Vector2.zero;

                var vl = VLayout(content, spacing, pad);

                vl.childAlignment = TextAnchor.UpperLeft;

                var csf = Get<ContentSizeFitter>(content.gameObject);

                // Only the height is fitted; the width stays bound to the viewport through the
                // anchors.
                csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            }

            // ScrollRect setup runs once, when the component is first added.

            if (first)

            {

                // Horizontal scrolling is off, and Clamped movement stops the content from being
                // pulled past either end. No scrollbar is attached.
                sr.horizontal = false; sr.vertical = true;

                sr.movementType = ScrollRect.MovementType.Clamped;

                sr.inertia = true;

                sr.verticalScrollbar = null;

            }

            // The viewport and content links are set on every call, not only the first.
            sr.viewport = viewport; sr.content = content;

            Get<AtomicSmoothScroll>(host.gameObject);

            return content;

        }



        /// <param name="objName">Child object name.</param>

        RectTransform UiRect(string objName, Transform parent, bool keep = true)

            => Make(objName, parent, true, keep).transform as RectTransform;

        /// <summary>
        /// Anchors the rect to all four corners and turns insets into offsets. offsetMax is negated
        /// so that r and t push inward; for example, Stretch(rt, 14, 0, 14, 0) leaves a 14-unit
        /// margin on the left and right.
        /// </summary>
        static void Stretch(RectTransform rt, float l = 0f, float b = 0f, float r = 0f, float t = 0f)

        {

            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;

            rt.pivot = new Vector2(0.5f, 0.5f);

            rt.offsetMin = new Vector2(l, b); rt.offsetMax = new Vector2(-r, -t);

        }

        /// <summary>Give a group child a flexible width.</summary>

        static void Flex(GameObject go, float w)

        {

            // With preferredWidth 0 the child's own content claims no width and only receives a
            // share of the spare space, so long text wraps instead of widening the row.
            var le = Get<LayoutElement>(go); le.flexibleWidth = w; le.preferredWidth = 0;

        }

        /// <summary>Vertical layout that controls child sizes and expands them to full width.</summary>

        static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)

        {

            // Unlike the box builders, this applies its settings on every call.
            // childForceExpandWidth makes each child the full column width, while heights follow
            // each child's preferred size.
            var vl = Get<VerticalLayoutGroup>(rt.gameObject);

            vl.spacing = spacing; vl.padding = pad;

            vl.childControlWidth = vl.childControlHeight = true;

            vl.childForceExpandWidth = true; vl.childForceExpandHeight = false;

            return vl;

        }

        /// <summary>
        /// Builds a column with no padding and top-left alignment; the layout is configured only on
        /// first creation.
        /// </summary>
        RectTransform VBox(Transform parent, float spacing, string objName = "Column")

        {

            var rt = UiRect(objName, parent);

            bool fresh = _fresh;

            if (fresh)

                VLayout(rt, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.UpperLeft;

            // Writes the column's own freshness back to _fresh, so a caller can test _fresh right
            // after VBox.
            _fresh = fresh;

            return rt;

        }

        /// <summary>
        /// Builds a row whose children expand in neither direction, so they keep their preferred
        /// sizes unless given Flex.
        /// </summary>
        RectTransform HBox(Transform parent, float spacing, TextAnchor align,

                           string objName = "Row")

        {

            var rt = UiRect(objName, parent);

            bool fresh = _fresh;

            var hl = Get<HorizontalLayoutGroup>(rt.gameObject);

            if (fresh)

            {

                hl.spacing = spacing; hl.childAlignment = align;

                hl.childControlWidth = hl.childControlHeight = true;

                hl.childForceExpandWidth = false; hl.childForceExpandHeight = false;

            }

            // Restores the row's freshness for the caller, in the same way as VBox.
            _fresh = fresh;

            return rt;

        }

        /// <summary>
        /// Builds a rounded rectangle. A w or h of zero or less leaves that dimension to the
        /// surrounding layout.
        /// </summary>
        Image Plain(Transform parent, string objName, Color c,

                           float w, float h, float radius)

        {

            var rt = UiRect(objName, parent);

            bool fresh = _fresh;

            var img = Get<Image>(rt.gameObject);

            if (fresh)

            {

                img.sprite = Round; 

                img.type = Image.Type.Sliced;

                // Mathf.Max keeps the divisor at least 1, so radius 0 gives 32 rather than
                // dividing by zero; radius 8 gives 4.
                img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1, radius);

                img.color = c;

                img.raycastTarget = false;

                var le = Get<LayoutElement>(rt.gameObject);

                if (w > 0) le.minWidth = le.preferredWidth = w;

                if (h > 0) le.minHeight = le.preferredHeight = h;

            }

            // Restores _fresh to this image's own state for the caller.
            _fresh = fresh;

            return img;

        }

        /// <summary>Signed-distance rounded rect with an optional stroke ring.</summary>

        static Texture2D RoundTexture(int r, float stroke)

        {

            // The side is 2r + 4, so the centre c is r + 2 and the inner box half-size c - r is 2;
            // rounding that box by r puts the shape's edge at the texture border. For example, r =
            // 32 gives 68, the same size as BevelTexture.
            int s = r * 2 + 4;

            var tex = new Texture2D(s, s, TextureFormat.RGBA32, false)

                      { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoRound" };

            var px = new Color[s * s];

            float c = s * 0.5f;

            for (int y = 0; y < s; y++)

            {

                for (int x = 0; x < s; x++)

                {

                    // Abs folds every pixel into one quadrant, and the value is how far the pixel
                    // centre lies past the inner box on that axis.
                    float dx = Mathf.Abs(x + 0.5f - c) - (c - r);

                    float dy = Mathf.Abs(y + 0.5f - c) - (c - r);

                    // SDF for rounded rect

                    float sdf = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0)) + Mathf.Min(Mathf.Max(dx, dy), 0) - r;

                    // fill

                    float fill = Mathf.Clamp01(0.5f - sdf);

                    // optional stroke ring inside the fill

                    if (stroke > 0) fill *= Mathf.Clamp01(0.5f + sdf + stroke);

                    // fill antialiases a one-pixel edge: sdf -0.5 gives alpha 1, 0 gives 0.5 and
                    // +0.5 gives 0. With stroke 2, the ring factor is 1 at sdf -1 and 0 at sdf -3,
                    // leaving an outline about 2 pixels wide.
                    px[y * s + x] = new Color(1f, 1f, 1f, fill);

                }

            }

            tex.SetPixels(px);

            // Uploads the pixels without generating mipmaps and keeps the texture readable.
            tex.Apply(false, false);

            return tex;

        }



        /// <summary>68px rounded-rect bevel: light towards the top edge, dark towards

        /// the bottom edge, both fading inward from the rim.</summary>

        static Texture2D BevelTexture()

        {

            const int s = 68;           // r(32) + 2px bleed each side

            var tex = new Texture2D(s, s, TextureFormat.RGBA32, false)

                      { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoBevel" };

            var px = new Color[s * s];

            float c = s * 0.5f;

            for (int y = 0; y < s; y++)

            {

                for (int x = 0; x < s; x++)

                {

                    // Uses the same distance field as RoundTexture, with the corner radius fixed
                    // at 32.
                    float qx = Mathf.Abs(x + 0.5f - c) - (c - 32);

                    float qy = Mathf.Abs(y + 0.5f - c) - (c - 32);

                    float sdf = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) +

                                           Mathf.Max(qy, 0) * Mathf.Max(qy, 0)) +

                               Mathf.Min(Mathf.Max(qx, qy), 0) - 32;

                    float fill = Mathf.Clamp01(0.5f - sdf);

                    // dist is zero at the rim and grows inward; pixels outside the shape are
                    // removed by fill anyway.
                    float dist = Mathf.Max(0f, -sdf);                                    // inward distance

                    float vert = Mathf.Clamp((y + 0.5f - c) / 32f, -1f, 1f);            // -1 bottom .. 1 top

                    Color col;

                    if (vert > 0)

                    {

                        // At the rim, light is 0.34 + 0.08 = 0.42. At 3.5 units in, it is
                        // 0.34·e^-1 + 0.08·e^-0.25 ≈ 0.19, so a sharp highlight sits on a broader
                        // glow.
                        float light = 0.34f * Mathf.Exp(-dist / 3.5f) + 0.08f * Mathf.Exp(-dist / 14f);

                        // SmoothStep on vert fades the highlight from full strength near the top
                        // edge to zero at the middle row.
                        col = new Color(1, 1, 1, light * Mathf.SmoothStep(0f, 1f, vert) * fill);

                    }

                    else

                    {

                        // The shadow decays on a 5-unit scale, from 0.4 at the rim to about 0.15
                        // at 5 units in, in a near-black with a slight blue.
                        float dark = 0.4f * Mathf.Exp(-dist / 5f);

                        col = new Color(0, 0.01f, 0.05f, dark * Mathf.SmoothStep(0f, 1f, -vert) * fill);

                    }

                    px[y * s + x] = col;

                }

            }

            tex.SetPixels(px);

            tex.Apply(false, false);

            return tex;

        }



        /// <summary>Soft rounded tint glow for behind a card, fading out from left to right.</summary>

        static Texture2D CardGlowTexture()

        {

            // A 256×64 strip whose corners, of radius 14, reach the texture's edges.
            const int w = 256, h = 64;

            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false)

                      { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoCardGlow" };

            var px = new Color[w * h];

            for (int y = 0; y < h; y++)

            {

                for (int x = 0; x < w; x++)

                {

                    float qx = Mathf.Abs(x + 0.5f - w * 0.5f) - (w * 0.5f - 14f);

                    float qy = Mathf.Abs(y + 0.5f - h * 0.5f) - (h * 0.5f - 14f);

                    float sdf = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) +

                                           Mathf.Max(qy, 0) * Mathf.Max(qy, 0)) +

                               Mathf.Min(Mathf.Max(qx, qy), 0) - 14f;

                    float fill = Mathf.Clamp01(0.5f - sdf);

                    // For example, x = 0 gives 1, x = 255 gives 0, and the middle column gives
                    // about 0.33.
                    float fall = Mathf.Pow(1f - x / (float)(w - 1), 1.6f); // fades out towards the right edge

                    // The peak alpha is 0.32, at the left edge inside the shape.
                    px[y * w + x] = new Color(1f, 1f, 1f, fill * fall * 0.32f);

                }

            }

            tex.SetPixels(px);

            tex.Apply(false, false);

            return tex;

        }

        // ------------------------------------------------------------ stepper

        Stepper MakeStepper(Transform parent, string label, UnityEngine.Events.UnityAction dec,

                            UnityEngine.Events.UnityAction inc)

        {

            // Lays out minus, value and plus in a row; dec and inc go to the two pills. The
            // returned Stepper holds the value label and both pills for later updates.
            var box = UiRect("Stepper", parent);

            bool fresh = _fresh;

            var img = Get<Image>(box.gameObject);

            if (fresh)

            {

                img.sprite = Round; img.type = Image.Type.Sliced;

                img.pixelsPerUnitMultiplier = 32f / 12f;

                img.color = CPanelCard;

                var hb = Get<HorizontalLayoutGroup>(box.gameObject);

                hb.padding = new RectOffset(8, 8, 8, 8); hb.spacing = 8f;

                hb.childAlignment = TextAnchor.MiddleCenter;

                hb.childControlWidth = hb.childControlHeight = true;

                hb.childForceExpandWidth = hb.childForceExpandHeight = false;

                Depth(img, 1);

            }

            StrokeChild(box, CRim, 12f);

            var minus = MakePill(box, "−", 1, dec, 26f);

            // Both pills are fixed at 54×50, so the value column, flexed to 1, absorbs all
            // remaining width.
            SizeButton(minus, 54f, 50f);

            var col = VBox(box, 0f, "Value Column");

            // This depends on VBox restoring the column's freshness.
            if (_fresh)

            {

                Flex(col.gameObject, 1f);

                col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;

            }

            var lab = Txt(col, label, 16f, CMuted, align: TextAlignmentOptions.Center, objName: "Label");

            if (_fresh) lab.lineSpacing = 0;

            // Shows "0" only when first created; after that the label keeps whatever text it was
            // given.
            var val = Txt(col, "0", 27, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");

            if (_fresh) val.lineSpacing = 0;

            var plus = MakePill(box, "+", 1, inc, 26f);

            SizeButton(plus, 54f, 50f);

            return new Stepper { value = val, minus = minus, plus = plus };

        }

        /// <summary>Fixes the size of a pill's button inside a layout row.</summary>

        static void SizeButton(Pill p, float w, float h)

        {

            // A null pill, or a pill without a button, is ignored.
            if (p == null || !p.button) return;

            var le = Get<LayoutElement>(p.button.gameObject);

            le.minWidth = le.preferredWidth = w;

            // flexibleWidth 0 stops the row from stretching the button beyond its fixed width.
            le.minHeight = le.preferredHeight = h; le.flexibleWidth = 0f;

        }



        /// <summary>
        /// Builds a slider as a background bar, a fill area holding the fill, and a slide area
        /// holding the handle, then wires up the Slider. Each part is styled only when its own
        /// UiRect result was fresh.
        /// </summary>
        Slider MakeSlider(Transform parent, string objName, float min, float max,

                          Color fill, UnityEngine.Events.UnityAction<float> onChange)

        {

            var go = UiRect(objName, parent);

            bool fresh = _fresh;

            if (fresh)

            {

                var le = Get<LayoutElement>(go.gameObject);

                le.minHeight = le.preferredHeight = 40f;

            }

            var bg = UiRect("Background", go);

            bool bgFresh = _fresh;

            var bgImg = Get<Image>(bg.gameObject);

            if (bgFresh)

            {

                bg.anchorMin = new Vector2(0, 0.5f);

                bg.anchorMax = new Vector2(1, 0.5f);

                bg.pivot     = new Vector2(0.5f, 0.5f);

                // A 12-unit bar centred vertically, with anchors spanning the full width of the
                // 40-unit root.
                bg.sizeDelta = new Vector2(0, 12f);

                bg.anchoredPosition = Vector2.zero;

                bgImg.sprite = Round; bgImg.type = Image.Type.Sliced;

                bgImg.pixelsPerUnitMultiplier = 32f / 6f;

                bgImg.color  = new Color(1f, 1f, 1f, 0.12f);

            }

            var fillRoot = UiRect("Fill Area", go);

            if (_fresh)

            {

                fillRoot.anchorMin = new Vector2(0, 0.5f);

                fillRoot.anchorMax = new Vector2(1, 0.5f);

                fillRoot.pivot     = new Vector2(0.5f, 0.5f);

                // Width W - 14 shifted by -7 puts the left edge at W/2 - 7 - (W - 14)/2 = 0, so
                // the fill area runs from the root's left edge to 14 short of its right edge.
                fillRoot.sizeDelta = new Vector2(-14f, 12f);

                fillRoot.anchoredPosition = new Vector2(-7f, 0f);

            }

            var fillImg = UiRect("Fill", fillRoot);

            bool fillFresh = _fresh;

            var fImg = Get<Image>(fillImg.gameObject);

            if (fillFresh)

            {

                // The slider drives the fill's anchors from the value; the sizeDelta adds 14 units
                // on top of that span, offsetting the 14 trimmed from the fill area.
                fillImg.sizeDelta = new Vector2(14f, 0f);

                fImg.sprite = Round; fImg.type = Image.Type.Sliced;

                fImg.pixelsPerUnitMultiplier = 32f / 6f;

                fImg.color  = fill; fImg.raycastTarget = false;

            }

            var slideRoot = UiRect("Handle Slide Area", go);

            // The inset of 14 on each side is half the 28-unit handle width, so at min and max the
            // handle's outer edge meets the root's edge.
            if (_fresh) Stretch(slideRoot, 14, 0, 14, 0);

            var handleRect = UiRect("Handle", slideRoot);

            bool handleFresh = _fresh;

            var hImg = Get<Image>(handleRect.gameObject);

            if (handleFresh)

            {

                // Only the width is set; the slider stretches the handle's anchors vertically over
                // the slide area, which supplies the height.
                handleRect.sizeDelta = new Vector2(28f, 0f);

                hImg.sprite = Round;

                hImg.color  = Color.white;

                // AddComponent sits inside the fresh block, so the Shadow is added only once.
                var sh = hImg.gameObject.AddComponent<Shadow>();

                sh.effectColor = CDrop;

                sh.effectDistance = new Vector2(0f, -2f);

            }

            // The ring uses the fill colour and a radius of 14, half the handle's width.
            if (handleFresh)

            {

                // Accent ring on the handle.

                StrokeChild(handleRect, fill, 14f);

            }

            // Hierarchy wiring and range are applied only when the root itself was fresh.
            var sl = Get<Slider>(go.gameObject);

            if (fresh)

            {

                sl.fillRect = fillImg;

                sl.handleRect = handleRect;

                sl.targetGraphic = hImg;

                sl.direction = Slider.Direction.LeftToRight;

                sl.minValue = min; sl.maxValue = max;

                // wholeNumbers rounds the value to integers, so onChange receives only whole
                // numbers between min and max.
                sl.wholeNumbers = true;

                // Navigation None keeps keyboard and gamepad selection from moving onto or through
                // the slider.
                sl.navigation = new Navigation { mode = Navigation.Mode.None };

            }

            // Runtime listeners are cleared before onChange is added, so calling this again on
            // an existing slider leaves a single copy of onChange on the event.
            sl.onValueChanged.RemoveAllListeners();
            sl.onValueChanged.AddListener(onChange);

            return sl;

        }

    }

}
