/*
 * Builds the lab's UI from small helpers: info headers, numbered point cards, real-life example
 * cards, section headers, flow rows, text labels, outline strokes, rules, a scroll view and layout
 * boxes. It also makes procedural textures for rounded, bevelled and glowing shapes. Almost every
 * widget helper calls UiRect, then reads the shared _fresh flag and styles the object only when
 * the flag is set; when it is clear, the objects are returned without that styling. New text goes
 * through Txt, which passes strings to P, while SetText reshapes a label's text with Shaped. The
 * three texture methods share one rounded-box distance formula and turn that distance into alpha.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    public partial class AcidLab : MonoBehaviour
    {
        /// <summary>x of solution pill/flask i.</summary>
        private static float SwX(int i) => -3.7f + i * 1.25f;

        /// <summary>
        /// Empties the three lists and nulls the single widget fields. The loops clear the first
        /// four slots of _swBk and _swFizz, so each of these reads as null or empty until it is set
        /// again.
        /// </summary>
        private void ClearSwRefs()
        {
            _swRows.Clear();
            _swBugs.Clear();
            _swBugV.Clear();
            _swPills = _swTreatPills = null;
            _swAsk = null;
            _swMeterBtn = _swKitBtn = _swMicBtn = _swTreatBtn = _swFresh = null;
            _swQ = null;
            for (int i = 0; i < 4; i++) _swBk[i] = null;
            for (int i = 0; i < 4; i++) _swFizz[i] = null;
        }

        #region Info widgets

        /// <summary>
        /// Stacks three parts into one header object: the accented eyebrow line, a row holding a
        /// muted tag chip, and the large title. The vertical layout is added only when the header
        /// itself is fresh. Each later `if (_fresh)` reads the flag as it was left by the UiRect
        /// inside the Txt call just before it, so it applies to that text object.
        /// </summary>
        private void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            var head = UiRect("Info Header", parent);
            if (_fresh)
            {
                var vg = VLayout(head, 6f, new RectOffset(4, 4, 6, 2));
                vg.childAlignment = TextAnchor.UpperLeft;
            }

            var eb = Txt(head, eyebrow, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh) eb.lineSpacing = 0f;

            var row = HBox(head, 8f, TextAnchor.MiddleLeft, "Top");
            SmallTag(row, tag, CMuted, new Color(1f, 1f, 1f, 0.07f));

            var tl = Txt(head, title, 27f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) tl.lineSpacing = 18f;
        }

        /// <summary>
        /// Makes one card per string, in order, and none for an empty array. Each card is a
        /// horizontal row: a 30-unit teal circle holding the card's number, then the text. Through
        /// Flex, the text takes the remaining width and wraps rather than widening the card.
        /// </summary>
        private void PointCards(Transform parent, params string[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                var card = UiRect("Point Card", parent);
                bool f = _fresh;
                var bg = Get<Image>(card.gameObject);
                if (f)
                {
                    bg.sprite = Round;
                    bg.type = Image.Type.Sliced;
                    // 80/30 equals 32/12, the same multiplier StrokeChild derives from the radius
                    // 12 passed below, so the fill and its outline get matching corners.
                    bg.pixelsPerUnitMultiplier = 80f / 30f;
                    bg.color = CInfoCard;
                    var hg = Get<HorizontalLayoutGroup>(card.gameObject);
                    hg.padding = new RectOffset(12, 14, 12, 12);
                    hg.spacing = 12f;
                    hg.childAlignment = TextAnchor.UpperLeft;
                    hg.childControlWidth = hg.childControlHeight = true;
                    hg.childForceExpandWidth = hg.childForceExpandHeight = false;
                    Depth(bg, 1);
                }
                // This call sits outside the fresh check because StrokeChild checks _fresh itself
                // and styles the stroke only when the flag is set.
                StrokeChild(card, CRim, 12f);

                var num = UiRect("Number", card);
                bool f2 = _fresh;
                var nb = Get<Image>(num.gameObject);
                if (f2)
                {
                    var le = Get<LayoutElement>(num.gameObject);
                    le.preferredWidth = le.preferredHeight = le.minWidth = le.minHeight = 30f;
                    nb.sprite = Round;
                    nb.color = CTeal;
                    nb.raycastTarget = false;
                    Depth(nb, 2);
                }
                // The number is i + 1 passed through AcidContent.Bn, so the first item shows the
                // numeral for 1, the second the numeral for 2, and so on.
                var nt = Txt(num, AcidContent.Bn(i + 1), 17f, Hex("08201a"), FontStyles.Bold, TextAlignmentOptions.Center);
                if (f2)
                {
                    // Stretched over the whole circle, centre-aligned and kept on one line, the
                    // numeral sits in the middle of the circle.
                    Stretch(nt.rectTransform, 0, 0, 0, 0);
                    nt.textWrappingMode = TextWrappingModes.NoWrap;
                }

                var tl = Txt(card, items[i], 19f, CInk);
                if (_fresh)
                {
                    Flex(tl.gameObject, 1f);
                    tl.lineSpacing = 18f;
                }
            }
        }

        /// <summary>Real-life example cards: one row each, so a learner can
        /// match the chemistry to something they have seen in their life.</summary>
        private void ExampleCards(Transform parent, AcidContent.Example[] list)
        {
            // Builds a header row first: a bulb icon from IconSprite(9), the fixed heading, and on
            // the right a count made from list.Length, so three examples show Bn(3) followed by
            // the suffix. Each example then becomes its own card below it in the same parent.
            var ex = HBox(parent, 8f, TextAnchor.MiddleLeft, "Examples Header");
            if (_fresh) ex.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(4, 4, 8, 0);

            var bb = UiRect("Bulb", ex);
            bool f3 = _fresh;
            var bi = Get<Image>(bb.gameObject);
            if (f3)
            {
                var le = Get<LayoutElement>(bb.gameObject);
                le.preferredWidth = le.preferredHeight = le.minWidth = le.minHeight = 26f;
                bi.sprite = IconSprite(9);
                bi.preserveAspect = true;
                bi.raycastTarget = false;
            }
            var et = Txt(ex, "বাস্তব জীবনে মিলিয়ে দেখুন", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(et.gameObject, 1f);

            Txt(ex, AcidContent.Bn(list.Length) + "টি উদাহরণ", 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Count");

            foreach (var c in list)
            {
                var card = UiRect("Example Card", parent);
                bool f = _fresh;
                var bg = Get<Image>(card.gameObject);
                if (f)
                {
                    bg.sprite = Round;
                    bg.type = Image.Type.Sliced;
                    // 32/14 matches the multiplier StrokeChild computes for the radius 14 used on
                    // this card's outline.
                    bg.pixelsPerUnitMultiplier = 32f / 14f;
                    bg.color = CInfoCard;
                    var hg = Get<HorizontalLayoutGroup>(card.gameObject);
                    hg.padding = new RectOffset(14, 14, 14, 14);
                    hg.spacing = 12f;
                    hg.childAlignment = TextAnchor.UpperLeft;
                    hg.childControlWidth = hg.childControlHeight = true;
                    hg.childForceExpandWidth = hg.childForceExpandHeight = false;
                    Depth(bg, 1);
                }
                StrokeChild(card, CRim, 14f);

                var icon = UiRect("Icon", card);
                bool f2 = _fresh;
                var img = Get<Image>(icon.gameObject);
                if (f2)
                {
                    // The icon keeps its size beside any length of text.
                    var le = Get<LayoutElement>(icon.gameObject);
                    le.preferredWidth = le.preferredHeight = le.minWidth = le.minHeight = 48f;
                    le.flexibleWidth = 0f;
                    img.sprite = IconSprite(c.icon);
                    img.preserveAspect = true;
                    img.raycastTarget = false;
                }

                // The column takes the free width beside the icon. It holds a title row with the
                // example's teal tag chip, followed by the muted body text.
                var textCol = VBox(card, 6f, "Text Column");
                if (_fresh) Flex(textCol.gameObject, 1f);

                var trow = HBox(textCol, 8f, TextAnchor.MiddleLeft, "Title Row");
                var ct = Txt(trow, c.title, 20f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh)
                {
                    Flex(ct.gameObject, 1f);
                    ct.lineSpacing = 14f;
                }
                SmallTag(trow, c.tag, CTeal, Fade(CTeal, 0.14f));

                var bt = Txt(textCol, c.body, 17f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) bt.lineSpacing = 16f;
            }
        }

        /// <summary>
        /// Works like Txt with top-left alignment, but a fresh object gets line spacing 16 instead
        /// of Txt's default of 8.
        /// </summary>
        private TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c, string objName = "Text")
        {
            var tm = Txt(parent, text, size, c, FontStyles.Normal, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) tm.lineSpacing = 16f;
            return tm;
        }
        #endregion

        #region Small widgets

        /// <summary>
        /// The title flexes to fill the row, which pushes the optional right-hand text to the far
        /// end. A null or empty right string adds no second label.
        /// </summary>
        private void SectionHeader(Transform parent, string title, string right)
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Section Header");
            var tl = Txt(row, title, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(tl.gameObject, 1f);
            if (!string.IsNullOrEmpty(right))
                Txt(row, right, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Right");
        }

        /// <summary>
        /// Returns a row arranged by AtomicFlowLayout with horizontal gap sx, vertical gap sy and
        /// zero padding; the spacing is set only when the row is fresh.
        /// </summary>
        private RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            var row = UiRect(objName, parent, true);
            bool f = _fresh;
            var fl = Get<AtomicFlowLayout>(row.gameObject);
            if (f)
            {
                fl.spacingX = sx;
                fl.spacingY = sy;
                fl.padding = new RectOffset(0, 0, 0, 0);
            }
            return row;
        }
        #endregion

        #region Text engine

        /// <summary>
        /// Returns at once for a null label or when SameText reports a match. Otherwise it shapes
        /// the string and writes it only when the shaped form differs from what the label already
        /// holds.
        /// </summary>
        private static void SetText(TMP_Text t, string s)
        {
            if (t == null || SameText(t, s)) return;
            var shaped = Shaped(t, s);
            if (t.text != shaped) t.text = shaped;
        }

        // Every visible word passes through P().
        private TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
            FontStyles style = FontStyles.Normal, TextAlignmentOptions align = TextAlignmentOptions.TopLeft,
            string objName = "Text")
        {
            var rt = UiRect(objName, parent);
            bool f = _fresh;
            var t = Get<TextMeshProUGUI>(rt.gameObject);
            // When the flag is clear, the component is returned untouched, so font, size, colour
            // and text are set here only on a fresh object.
            if (!f) return t;
            if (banglaFont != null) t.font = banglaFont;
            // The requested size goes through Ch3Layout.TextSize together with the parent, so the
            // final font size can differ from the number given.
            t.fontSize = Ch3Layout.TextSize(size, parent);
            t.color = c;
            t.fontStyle = style;
            t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;
            // Wrapping is on and overflow is allowed, so the text is not cut off at its rect's
            // edge.
            t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true;
            t.raycastTarget = false;
            t.lineSpacing = 8f;
            t.text = P(s);
            return t;
        }
        #endregion

        #region Create a rounded rect

        /// <summary>
        /// Adds an outline overlay that covers the parent exactly and is left out of the parent's
        /// layout, so it takes no slot beside the real children. The multiplier is 32 divided by
        /// the radius: radius 12 gives 2.667 and radius 14 gives 2.286, and StrokeSprite receives
        /// the same value.
        /// </summary>
        private Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            var s = UiRect("Stroke", parent);
            bool f = _fresh;
            var img = Get<Image>(s.gameObject);
            if (!f) return img;
            Stretch(s, 0, 0, 0, 0);
            Get<LayoutElement>(s.gameObject).ignoreLayout = true;
            float ppu = 32f / radius;
            img.sprite = StrokeSprite(ppu);
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = ppu;
            img.color = c;
            img.raycastTarget = false;
            return img;
        }

        /// <summary>
        /// A flat strip of colour whose minimum and preferred heights both equal the given height;
        /// it is styled only when fresh.
        /// </summary>
        private void Rule(Transform parent, Color c, float height)
        {
            var rt = UiRect("Rule", parent);
            bool f = _fresh;
            var le = Get<LayoutElement>(rt.gameObject);
            var img = Get<Image>(rt.gameObject);
            if (!f) return;
            le.minHeight = le.preferredHeight = height;
            img.color = c;
            img.raycastTarget = false;
        }

        // One scroll view used by every page: kinetic drag and mouse wheel.
        private RectTransform MakeScroll(RectTransform host, out ScrollRect sr,
            RectOffset pad, float spacing)
        {
            // fresh is read before Get runs for the ScrollRect, so the scroll settings below apply
            // only if the host had no ScrollRect at that moment. The viewport and content styling
            // follow _fresh instead.
            bool fresh = host.GetComponent<ScrollRect>() == null;
            if (host.GetComponent<Graphic>() == null)
            {
                var img = host.gameObject.AddComponent<Image>();
                img.color = new Color(0, 0, 0, 0);   // receives the scroll drag
            }
            sr = Get<ScrollRect>(host.gameObject);
            var viewport = UiRect("Viewport", host);
            bool f = _fresh;
            // RectMask2D clips the content to the viewport's rect.
            Get<RectMask2D>(viewport.gameObject);
            if (f) Stretch(viewport, 0, 0, 0, 0);

            var content = UiRect("Content", viewport);
            // Content hangs from the top edge and spans the full width. The size fitter sets its
            // height to the column's preferred height, so the scroll range grows with the children
            // while the top stays put.
            if (_fresh)
            {
                content.anchorMin = new Vector2(0, 1);
                content.anchorMax = new Vector2(1, 1);
                content.pivot = new Vector2(0.5f, 1f);
                content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                var cvg = VLayout(content, spacing, pad);
                cvg.childAlignment = TextAnchor.UpperLeft;
                var fit = Get<ContentSizeFitter>(content.gameObject);
                fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            if (fresh)
            {
                sr.horizontal = false;
                sr.vertical = true;
                sr.movementType = ScrollRect.MovementType.Elastic;
                sr.inertia = true;                  // kinetic drag: releases with momentum
                sr.verticalScrollbar = null;
            }
            // Viewport and content are assigned on every call, not only when the ScrollRect is
            // new.
            sr.viewport = viewport;
            sr.content = content;

            // Smooth scrolling on every scroll view of the module.
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }
        #endregion

        #region Layout groups

        /// <summary>
        /// Make receives true and keep. The cast expects the new object's transform to be a
        /// RectTransform and throws InvalidCastException if it is not.
        /// </summary>
        private RectTransform UiRect(string objName, Transform parent, bool keep = true)
            => (RectTransform)Make(objName, parent, true, keep).transform;

        /// <summary>
        /// Fills the parent with insets given as left, bottom, right, top. For example, Stretch(rt,
        /// 10, 0, 10, 0) leaves a 10-unit margin on each side, and the all-zero default covers the
        /// parent exactly.
        /// </summary>
        private static void Stretch(RectTransform rt, float l = 0f, float b = 0f, float r = 0f, float t = 0f)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(l, b);            // offsetMin = bottom-left inset
            rt.offsetMax = new Vector2(-r, -t);          // offsetMax = -(top-right inset)
        }

        /// <summary>
        /// A preferred width of 0 means the element asks for no width of its own. It takes its
        /// share of spare width by the flexible weight w, so text inside it wraps at the space left
        /// over.
        /// </summary>
        private static void Flex(GameObject go, float w)
        {
            var le = Get<LayoutElement>(go);
            le.flexibleWidth = w;
            le.preferredWidth = 0f;
        }

        /// <summary>
        /// Children get the column's full width and their own preferred height; nothing is
        /// stretched vertically.
        /// </summary>
        private static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            var vg = Get<VerticalLayoutGroup>(rt.gameObject);
            vg.spacing = spacing;
            vg.padding = pad;
            vg.childControlWidth = vg.childControlHeight = true;
            vg.childForceExpandWidth = true;
            vg.childForceExpandHeight = false;
            return vg;
        }

        /// <summary>
        /// Like HBox and Plain, it reads _fresh right after its own UiRect and writes that value
        /// back before returning.
        /// </summary>
        private RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            var rt = UiRect(objName, parent);
            bool f = _fresh;
            if (f)
            {
                var vg = VLayout(rt, spacing, new RectOffset(0, 0, 0, 0));
                vg.childAlignment = TextAnchor.UpperLeft;
            }
            _fresh = f;
            return rt;
        }

        private RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            var rt = UiRect(objName, parent);
            bool f = _fresh;
            var hg = Get<HorizontalLayoutGroup>(rt.gameObject);
            if (f)
            {
                hg.spacing = spacing;
                hg.childAlignment = align;
                hg.childControlWidth = hg.childControlHeight = true;
                hg.childForceExpandWidth = hg.childForceExpandHeight = false;
            }
            _fresh = f;
            return rt;
        }

        /// <summary>
        /// Makes a rounded fill with an optional fixed size; a w or h of 0 or less leaves that
        /// dimension to layout. The multiplier is 32 over the radius, floored at radius 1: radius
        /// 16 gives 2, and radius 0 gives 32 instead of dividing by zero.
        /// </summary>
        private Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
        {
            var rt = UiRect(objName, parent);
            bool f = _fresh;
            var img = Get<Image>(rt.gameObject);
            if (f)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius);
                img.color = c;
                img.raycastTarget = false;
                var le = Get<LayoutElement>(rt.gameObject);
                if (w > 0f) le.minWidth = le.preferredWidth = w;
                if (h > 0f) le.minHeight = le.preferredHeight = h;
            }
            _fresh = f;
            return img;
        }
        #endregion

        #region Sprite factories

        /// <summary>
        /// Draws a white rounded square of side 2r + 4 from a signed distance d to its edge,
        /// negative inside. Since c − r = 2, the shape is a 2-unit box grown by radius r and
        /// reaches the texture border. For r = 16 the texture is 36 pixels and the centre pixel has
        /// d = −17.5.
        /// </summary>
        private static Texture2D RoundTexture(int r, float stroke)
        {
            int size = r * 2 + 4;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoRound" };
            var px = new Color[size * size];
            float c = size * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - c) - (c - r);
                    float dy = Mathf.Abs(y + 0.5f - c) - (c - r);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f))
                              + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
                    // Alpha falls from 1 to 0 across the pixel straddling the edge, giving a
                    // one-pixel soft rim. With a stroke width, the second factor removes pixels
                    // deeper than the stroke inside the edge. For stroke 2, d = −0.5 keeps full
                    // alpha and d = −3 becomes 0, leaving a ring about 2 pixels wide.
                    float a = Mathf.Clamp01(0.5f - d);
                    if (stroke > 0f) a *= Mathf.Clamp01(0.5f + d + stroke);
                    px[y * size + x] = new Color(1, 1, 1, a);
                }
            tex.SetPixels(px);
            // Uploads the pixels without updating mipmaps and leaves the texture readable on the
            // CPU.
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Draws the same rounded shape with radius 32 inside a 68-pixel square and shades it by
        /// row. The upper half gets a white highlight and the lower half a dark blue-black shade.
        /// Both are strongest at the rim and fade with depth, the distance inside the edge.
        /// </summary>
        private static Texture2D BevelTexture()
        {
            const int s = 68;
            var tex = new Texture2D(s, s, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoBevel" };
            var px = new Color[s * s];
            float c = s * 0.5f;
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - c) - (c - 32f);
                    float dy = Mathf.Abs(y + 0.5f - c) - (c - 32f);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f))
                              + Mathf.Min(Mathf.Max(dx, dy), 0f) - 32f;
                    float rim = Mathf.Clamp01(0.5f - d);              // inside a 64-pt circle
                    float depth = Mathf.Max(0f, -d);
                    // Texture row 0 is the bottom, so side runs from −1 at the bottom rows to 1 at
                    // the top rows. SmoothStep makes both shades fade to zero at the middle row.
                    float side = Mathf.Clamp((y + 0.5f - c) / 32f, -1f, 1f);
                    Color col;
                    if (side > 0f)
                    {
                        // At the top-centre pixel (y = 67), depth is 0.5 and side is 1, so alpha
                        // is about 0.34·0.87 + 0.08·0.96 ≈ 0.37. The second, slower term leaves a
                        // faint glow further in.
                        float w = 0.34f * Mathf.Exp(-depth / 3.5f) + 0.08f * Mathf.Exp(-depth / 14f);
                        col = new Color(1, 1, 1, w * Mathf.SmoothStep(0f, 1f, side) * rim);
                    }
                    else
                    {
                        float w = 0.40f * Mathf.Exp(-depth / 5f);
                        col = new Color(0f, 0.010f, 0.050f, w * Mathf.SmoothStep(0f, 1f, -side) * rim);
                    }
                    px[y * s + x] = col;
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>Soft rounded glow strip that fades from left to right.</summary>
        private static Texture2D CardGlowTexture()
        {
            const int w = 256, h = 64;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoCardGlow" };
            var px = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    // The shape is a rounded strip with corner radius 14 and half-extents 128 by
                    // 32, so it fills the whole 256 by 64 texture.
                    float dx = Mathf.Abs(x + 0.5f - w * 0.5f) - (w * 0.5f - 14f);
                    float dy = Mathf.Abs(y + 0.5f - 32f) - 18f;
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f))
                              + Mathf.Min(Mathf.Max(dx, dy), 0f) - 14f;
                    float a = Mathf.Clamp01(0.5f - d);
                    float side = Mathf.Pow(1f - x / (float)(w - 1), 1.6f);  // strong left, faint right
                    // At x = 0 the fade factor is 1, giving peak alpha 0.32; at x = 127 it is
                    // about 0.33, giving alpha about 0.11; at x = 255 it is 0.
                    px[y * w + x] = new Color(1, 1, 1, a * side * 0.32f);
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }
        #endregion
    }
}
