/*
 * Builds the uGUI pieces this lab's screens are assembled from: example cards, headers, text,
 * glass borders, dividers, a scroll view without scrollbar, a stepper and a slider, plus
 * procedurally drawn rounded-shape textures. Most builders create or fetch a RectTransform through
 * UiRect and obtain components through Get, then apply styling only while _fresh is true, so with
 * _fresh false a call returns the existing pieces unstyled. Composite builders nest the small
 * ones: ExampleCards and MakeStepper rely on HBox, VBox, Txt and StrokeChild. The three texture
 * functions are static, share one rounded-box distance formula and touch no instance state.
 */
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
    public partial class MatterLab : MonoBehaviour
    {
        #region এই ল্যাবের উপাদান

        // ─── কনটেন্ট কার্ড ১: "বাস্তব জীবনে মিলিয়ে দেখুন" ────────
        void ExampleCards(Transform parent, MatterContent.Example[] list)
        {
            // Header row first: a 26-unit bulb icon, a title that takes the spare width, and a
            // right-aligned count built from list.Length, so an empty array produces only this
            // header and no cards.
            var head = HBox(parent, 8, TextAnchor.MiddleLeft, "Examples Header");
            if (_fresh)
                head.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(4, 4, 8, 0);
            var icon = UiRect("Bulb", head);
            var iconImg = Get<Image>(icon.gameObject);
            if (_fresh)
            {
                var le = Get<LayoutElement>(icon.gameObject);
                // The chained assignment pins min and preferred size to the same 26, so the layout
                // group neither shrinks nor grows the icon.
                le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 26;
                iconImg.sprite = IconSprite(IconId.Bulb);
                iconImg.preserveAspect = true; iconImg.raycastTarget = false;
            }
            var t = Txt(head, "বাস্তব জীবনে মিলিয়ে দেখুন", 19, CInk, FontStyles.Bold, TextAlignmentOptions.Left, "Title");
            if (_fresh) Flex(t.gameObject, 1);
            // The count is not kept in a variable, so a later change to the list is not reflected
            // unless the header is rebuilt.
            Txt(head, MatterContent.Bn(list.Length) + "টি উদাহরণ", 14, CMuted, FontStyles.Normal, TextAlignmentOptions.Right, "Count");
            // One card per example, in array order; each card is a horizontal row of a fixed icon
            // and a flexible text column.
            foreach (var e in list)
            {
                var card = UiRect("Example Card", parent);
                var cardImg = Get<Image>(card.gameObject);
                if (_fresh)
                {
                    cardImg.sprite = Round; cardImg.type = Image.Type.Sliced;
                    // The multiplier is 32 divided by the corner radius, here 32 / 14 ≈ 2.29; the
                    // same ratio is passed to StrokeChild below as radius 14 so the border matches
                    // the card's corners.
                    cardImg.pixelsPerUnitMultiplier = 32f / 14f;
                    cardImg.color = CInfoCard;
                    var h = Get<HorizontalLayoutGroup>(card.gameObject);
                    h.padding = new RectOffset(14, 14, 14, 14); h.spacing = 12;
                    h.childAlignment = TextAnchor.UpperLeft;
                    h.childControlWidth = h.childControlHeight = true;
                    h.childForceExpandWidth = h.childForceExpandHeight = false;
                    Depth(cardImg, 1);
                }
                // Called outside the _fresh check because StrokeChild does its own check and
                // returns the existing image when not fresh.
                StrokeChild(card, CRim, 14);
                var icon_ = UiRect("Icon", card);
                var img = Get<Image>(icon_.gameObject);
                if (_fresh)
                {
                    var le = Get<LayoutElement>(icon_.gameObject);
                    le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 48;
                    // flexibleWidth 0 keeps the icon at 48 so all leftover width goes to the text
                    // column flexed on the next lines.
                    le.flexibleWidth = 0;
                    img.sprite = IconSprite(e.icon);
                    img.preserveAspect = true; img.raycastTarget = false;
                }
                var col = VBox(card, 6, "Text Column");
                if (_fresh) Flex(col.gameObject, 1);
                var title = HBox(col, 8, TextAnchor.MiddleLeft, "Title Row");
                var nt = Txt(title, e.title, 20, CInk, FontStyles.Bold, TextAlignmentOptions.Left, "Title");
                if (_fresh) { Flex(nt.gameObject, 1); nt.lineSpacing = 14; }
                // The tag sits at the right end of the title row; its background is the teal
                // colour faded to 0.14, giving a tinted chip behind teal text.
                SmallTag(title, e.tag, CTeal, Fade(CTeal, 0.14f));
                var b = Txt(col, e.body, 17, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body"); if (_fresh) b.lineSpacing = 16;
            }
        }

        /// <summary>
        /// Txt with top-left alignment and the wider line spacing used for paragraph text; on a
        /// non-fresh pass the spacing is left as it is.
        /// </summary>
        TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c, string objName = "Text")
        {
            var t = Txt(parent, text, size, c, FontStyles.Normal, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 16;
            return t;
        }

        /// <summary>
        /// The right-hand text is optional: a null or empty string adds no second child, leaving
        /// the title alone in the row.
        /// </summary>
        void SectionHeader(Transform parent, string title, string right = "")
        {
            var row = HBox(parent, 8, TextAnchor.MiddleLeft, "Section Header");
            var t = Txt(row, title, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.Left, "Title");
            if (_fresh) Flex(t.gameObject, 1);
            if (!string.IsNullOrEmpty(right))
                Txt(row, right, 14, CMuted, FontStyles.Normal, TextAlignmentOptions.Right, "Right");
        }

        // ─── উপাদান ১: লাফিয়ে প্রবাহিত সারি ────────────────────────
        RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            // Makes a wrapping row whose children are placed by AtomicFlowLayout; sx and sy are
            // the horizontal and vertical gaps, and padding is zeroed only on a fresh pass.
            var go = UiRect(objName, parent);
            var f = Get<AtomicFlowLayout>(go.gameObject);
            if (_fresh)
            {
                f.spacingX = sx; f.spacingY = sy;
                f.padding = new RectOffset(0, 0, 0, 0);
            }
            return go;
        }

        // ─── উপাদান ২: লেখা ───────────────────────────────
        static void SetText(TMP_Text t, string s) { if (t) t.text = P(s); }

        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
            FontStyles style = FontStyles.Normal, TextAlignmentOptions align = TextAlignmentOptions.TopLeft, string objName = "Text")
        {
            var go = UiRect(objName, parent);
            var t = Get<TextMeshProUGUI>(go.gameObject);
            // On a non-fresh pass every setting below, including the text s, is skipped and the
            // component is returned as it stands.
            if (!_fresh) return t;
            if (banglaFont) t.font = banglaFont;
            // The requested size is passed through Ch3Layout.TextSize together with the parent, so
            // the final font size may differ from the number given.
            t.fontSize = Ch3Layout.TextSize(size, parent);
            t.color = c; t.fontStyle = style; t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;
            // Wrapping is on and overflow is allowed, so text grows downward and the preferred
            // height drives the enclosing layout group.
            t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true; t.raycastTarget = false; t.lineSpacing = 8;
            t.text = P(s);
            return t;
        }

        // ─── উপাদান ৩: কাচের ধার ───────────
        /// <summary>ভেতরের শিশু — গোল ফর্মের গায়ে কাচ-বর্ডার।</summary>
        Image StrokeChild(RectTransform parent, Color c, float radius = 14f)
        {
            var r = UiRect("Stroke", parent);
            var img = Get<Image>(r.gameObject);
            if (!_fresh) return img;
            // The stroke overlays the whole parent with zero insets, and ignoreLayout stops the
            // parent's layout group from treating it as a row or column item.
            Stretch(r, 0, 0, 0, 0);
            Get<LayoutElement>(r.gameObject).ignoreLayout = true;
            // Example: radius 14 gives 32 / 14 ≈ 2.29 and radius 12 gives ≈ 2.67; a larger radius
            // gives a smaller multiplier and larger drawn corners.
            float mult = 32f / radius;
            img.sprite = StrokeSprite(mult); img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = mult;
            img.color = c; img.raycastTarget = false;
            return img;
        }

        // ─── উপাদান ৪: বিভাজক রেখা ───────────────────────────────
        void Rule(Transform parent, Color c, float height)
        {
            var r = UiRect("Rule", parent);
            // Both components are obtained before the _fresh check, so they exist even when
            // styling is skipped.
            var le = Get<LayoutElement>(r.gameObject); var img = Get<Image>(r.gameObject);
            if (!_fresh) return;
            // Height alone is fixed; width is left to the parent layout group.
            le.minHeight = le.preferredHeight = height; img.color = c; img.raycastTarget = false;
        }

        // ─── উপাদান ৫: ভিউপোর্ট + উল্লম্ব তালিকা (স্ক্রলবার নেই) ──
        RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            // Checked before Get below, so the scroll settings are applied only the first time
            // this host receives a ScrollRect, independent of _fresh.
            bool freshHost = !host.GetComponent<ScrollRect>();
            // A fully transparent Image gives the host a Graphic so pointer drags over empty areas
            // still reach the ScrollRect.
            if (!host.GetComponent<Graphic>())
            {
                var img = host.gameObject.AddComponent<Image>();
                img.color = new Color(0, 0, 0, 0);
            }
            sr = Get<ScrollRect>(host.gameObject);

            var vp = UiRect("Viewport", host);
            // RectMask2D clips the content to the viewport rectangle.
            Get<RectMask2D>(vp.gameObject);
            if (_fresh) Stretch(vp, 0, 0, 0, 0);

            var content = UiRect("Content", vp);
            if (_fresh)
            {
                // Content is anchored to the top edge and stretched across the width, with a top
                // pivot, so it grows downward from the top.
                content.anchorMin = new Vector2(0, 1);
                content.anchorMax = new Vector2(1, 1);
                content.pivot = new Vector2(0.5f, 1f);
                content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                var v = VLayout(content, spacing, pad);
                v.childAlignment = TextAnchor.UpperLeft;
                // The ContentSizeFitter sets the content height to the layout's preferred height;
                // that height exceeding the viewport is what gives the ScrollRect room to move.
                Get<ContentSizeFitter>(content.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            if (freshHost)
            {
                sr.horizontal = false; sr.vertical = true;
                // Clamped stops the content at its ends instead of bouncing past them.
                sr.movementType = ScrollRect.MovementType.Clamped;
                sr.inertia = true; sr.verticalScrollbar = null;
            }
            // Viewport and content are reassigned on every call, including when the host already
            // had a ScrollRect.
            sr.viewport = vp; sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        // ─── গোপন শ্রমিক ─────────────────────────────────────────
        RectTransform UiRect(string objName, Transform parent, bool keep = true)
            => (RectTransform)Make(objName, parent, true, keep).transform;

        /// <summary>
        /// Sets anchors to the parent's full rectangle and turns l, b, r, t into insets;
        /// Stretch(rt, 14, 0, 14, 0) leaves 14 units free at the left and right.
        /// </summary>
        static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(l, b); rt.offsetMax = new Vector2(-r, -t);
        }

        /// <summary>
        /// preferredWidth 0 with a flexible weight makes the width come from leftover row space
        /// rather than the content, so long text wraps instead of pushing siblings aside.
        /// </summary>
        static void Flex(GameObject go, float w)
        {
            var le = Get<LayoutElement>(go); le.flexibleWidth = w; le.preferredWidth = 0;
        }

        static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            var v = Get<VerticalLayoutGroup>(rt.gameObject);
            v.spacing = spacing; v.padding = pad;
            v.childControlWidth = v.childControlHeight = true;
            // Children are stretched to the column's width, while each keeps its own preferred
            // height.
            v.childForceExpandWidth = true; v.childForceExpandHeight = false;
            return v;
        }

        RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            var r = UiRect(objName, parent);
            if (_fresh)
                VLayout(r, spacing, new RectOffset()).childAlignment = TextAnchor.UpperLeft;
            return r;
        }

        RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            var r = UiRect(objName, parent);
            // The group is obtained on every pass but configured only when fresh; neither axis is
            // force-expanded, so children take their preferred or flexible sizes.
            var h = Get<HorizontalLayoutGroup>(r.gameObject);
            if (_fresh)
            {
                h.spacing = spacing; h.childAlignment = align;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = false; h.childForceExpandHeight = false;
            }
            return r;
        }

        Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
        {
            var r = UiRect(objName, parent); var img = Get<Image>(r.gameObject);
            if (_fresh) { img.sprite = Round; img.type = Image.Type.Sliced;
                // Mathf.Max(1, radius) keeps the divisor at least 1, so a zero or negative radius
                // gives multiplier 32 instead of dividing by zero.
                img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1, radius);
                img.color = c; img.raycastTarget = false;
                var le = Get<LayoutElement>(r.gameObject);
                // A width or height of 0 or less leaves that dimension to the layout.
                if (w > 0) le.minWidth = le.preferredWidth = w;
                if (h > 0) le.minHeight = le.preferredHeight = h; }
            return img;
        }

        // গোল কোণের টেক্সচার — দূরত্ব-ফাংশন দিয়ে আঁকা
        static Texture2D RoundTexture(int r, float stroke = 0f)
        {
            // Example: r = 16 gives a 36 by 36 texture with h = 18, so the rounded square has 2
            // pixels of margin on each side.
            int size = r * 2 + 4;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoRound" };
            var px = new Color[size * size]; float h = size * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // q is each pixel centre's distance past the inner square of half-size h - r;
                    // d below is the signed distance to the rounded-square edge, negative inside.
                    float qx = Mathf.Abs(x + 0.5f - h) - (h - r), qy = Mathf.Abs(y + 0.5f - h) - (h - r);
                    float d = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) + Mathf.Max(qy, 0) * Mathf.Max(qy, 0))
                              + Mathf.Min(Mathf.Max(qx, qy), 0) - r;
                    // Alpha is 1 where d ≤ -0.5, 0 where d ≥ 0.5, and ramps linearly across that
                    // one-pixel band for a soft edge.
                    float a = Mathf.Clamp01(0.5f - d);
                    // With a stroke, alpha also drops to 0 deeper than the stroke width inside the
                    // edge, leaving a ring; with stroke 2, d = -1 keeps full alpha while d = -3
                    // gives 0.
                    if (stroke > 0f) a *= Mathf.Clamp01(0.5f + d + stroke);
                    px[y * size + x] = new Color(1, 1, 1, a);
                }
            // Apply(false, false) uploads without mipmaps and keeps the texture readable.
            tex.SetPixels(px); tex.Apply(false, false); return tex;
        }

        /// <summary>কাচের গা (৯-স্লাইস) — উপরে আলো, নিচে ভেতরের ছায়া।</summary>
        static Texture2D BevelTexture()
        {
            // size 68 gives pad 2, h 34 and, below, r 32, so the inner square is only 4 pixels
            // wide and the shape is almost a circle.
            const int size = 68, pad = (size - 64) / 2; const float h = size * 0.5f;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoBevel" };
            var px = new Color[size * size]; float r = h - pad;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float qx = Mathf.Abs(x + 0.5f - h) - (h - r), qy = Mathf.Abs(y + 0.5f - h) - (h - r);
                    float d = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) + Mathf.Max(qy, 0) * Mathf.Max(qy, 0))
                              + Mathf.Min(Mathf.Max(qx, qy), 0) - r;
                    // cover is the same soft-edge alpha as RoundTexture; inset is how far inside
                    // the edge the pixel lies, 0 outside.
                    float cover = Mathf.Clamp01(0.5f - d), inset = Mathf.Max(0, -d);
                    float top = Mathf.Clamp((y + 0.5f - h) / r, -1, 1);      // ১=উপরের আলো, -১=নিচের ছায়া
                    Color col;
                    if (top > 0)
                    {
                        // The highlight is two exponential falloffs from the edge, a strong narrow
                        // one and a weak wide one, so it is brightest right at the rim.
                        float w = 0.34f * Mathf.Exp(-inset / 3.5f) + 0.08f * Mathf.Exp(-inset / 14f);
                        col = new Color(1, 1, 1, w * Mathf.SmoothStep(0, 1, top) * cover);
                    }
                    else
                    {
                        // The shadow strength comes from GraphX0 and fades with inset over a
                        // 5-pixel scale.
                        float w = GraphX0 * Mathf.Exp(-inset / 5f);
                        col = new Color(0, 0.01f, 0.05f, w * Mathf.SmoothStep(0, 1, -top) * cover);
                    }
                    px[y * size + x] = col;
                }
            tex.SetPixels(px); tex.Apply(false, false); return tex;
        }

        /// <summary>কার্ডের নীচের আভা — বাঁ থেকে ডানে মিলিয়ে যায়।</summary>
        static Texture2D CardGlowTexture()
        {
            const int w = 256, h = 64;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoCardGlow" };
            var px = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    // Integer halves give 128 and 32; the rounded rectangle has corner radius 14
                    // and fills the texture to its edges.
                    float qx = Mathf.Abs(x + 0.5f - w / 2) - (w / 2 - 14);
                    float qy = Mathf.Abs(y + 0.5f - h / 2) - (h / 2 - 14);
                    float d = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) + Mathf.Max(qy, 0) * Mathf.Max(qy, 0))
                              + Mathf.Min(Mathf.Max(qx, qy), 0) - 14;
                    float a = Mathf.Clamp01(0.5f - d);
                    // Horizontal fade: 1 at x = 0, about 0.33 at x = 128, and 0 at x = 255.
                    float imat = Mathf.Pow(1f - x / (float)(w - 1), 1.6f);
                    // Peak alpha is capped at 0.32.
                    px[y * w + x] = new Color(1, 1, 1, a * imat * 0.32f);
                }
            tex.SetPixels(px); tex.Apply(false, false); return tex;
        }

        /// <summary>− / + বোতাম আর মাঝে মান দেখানো স্টেপার।</summary>
        Stepper MakeStepper(Transform parent, string label, UnityEngine.Events.UnityAction dec,
            UnityEngine.Events.UnityAction inc)
        {
            // Builds a card row of minus button, label over value, plus button; the caller's dec
            // and inc actions go straight to the pills.
            var card = UiRect("Stepper", parent);
            var img = Get<Image>(card.gameObject);
            if (_fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / 12f;
                img.color = CPanelCard;
                var h = Get<HorizontalLayoutGroup>(card.gameObject);
                h.padding = new RectOffset(8, 8, 8, 8); h.spacing = 8;
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(img, 1);
            }
            StrokeChild(card, CRim, 12);
            var minus = MakePill(card, "−", 1, dec, 26);
            SizeButton(minus, 54, 50);
            var col = VBox(card, 0, "Value Column");
            if (_fresh)
            {
                Flex(col.gameObject, 1);
                col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            }
            var labelText = Txt(col, label, 16, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
            if (_fresh) labelText.lineSpacing = 0;
            // The value text starts at "0" and is exposed on the returned Stepper so the caller
            // can update it.
            var value = Txt(col, "0", 27, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
            if (_fresh) value.lineSpacing = 0;
            var plus = MakePill(card, "+", 1, inc, 26);
            // SizeButton is not tied to _fresh, so both buttons are resized on every pass.
            SizeButton(plus, 54, 50);
            return new Stepper { value = value, minus = minus, plus = plus };
        }

        static void SizeButton(Pill p, float w, float h)
        {
            // Returns without change when the pill or its button is missing.
            if (p == null || !p.button) return;
            var le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            le.flexibleWidth = 0;
        }

        /// <summary>গোল হাতল আর রঙিন ভরাট অংশসহ স্লাইডার।</summary>
        Slider MakeSlider(Transform parent, string objName, float min, float max,
            Color fill, UnityEngine.Events.UnityAction<float> onChange)
        {
            var host = UiRect(objName, parent);
            // _fresh is read right after the host is made and kept, because the children made
            // below are checked against _fresh separately.
            bool hostFresh = _fresh;
            if (hostFresh)
            {
                var le = Get<LayoutElement>(host.gameObject);
                // 40 units of height give a touch area taller than the 12-unit track.
                le.minHeight = le.preferredHeight = 40;   // ছোঁয়ার অঞ্চল
            }

            var bg_ = UiRect("Background", host);
            var bg = Get<Image>(bg_.gameObject);
            if (_fresh)
            {
                bg_.anchorMin = new Vector2(0, 0.5f); bg_.anchorMax = new Vector2(1, 0.5f);
                bg_.pivot = new Vector2(0.5f, 0.5f); bg_.sizeDelta = new Vector2(0, 12);
                bg_.anchoredPosition = Vector2.zero;
                bg.sprite = Round; bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 32f / 6f;
                bg.color = new Color(1, 1, 1, 0.12f);
            }

            var area = UiRect("Fill Area", host);
            if (_fresh)
            {
                area.anchorMin = new Vector2(0, 0.5f); area.anchorMax = new Vector2(1, 0.5f);
                // Width is host width minus 14 and the centre is moved 7 left, so the area starts
                // at the host's left edge and ends 14 short of its right.
                area.pivot = new Vector2(0.5f, 0.5f); area.sizeDelta = new Vector2(-14, 12);
                area.anchoredPosition = new Vector2(-7, 0);
            }
            var fill_ = UiRect("Fill", area);
            var fill_img = Get<Image>(fill_.gameObject);
            if (_fresh)
            {
                fill_.sizeDelta = new Vector2(14, 0);
                fill_img.sprite = Round; fill_img.type = Image.Type.Sliced;
                fill_img.pixelsPerUnitMultiplier = 32f / 6f;
                fill_img.color = fill; fill_img.raycastTarget = false;
            }

            var slide = UiRect("Handle Slide Area", host);
            // The handle travels inside a strip inset 14 on both sides, half of the 28-unit handle
            // width.
            if (_fresh) Stretch(slide, 14, 0, 14, 0);
            var handle = UiRect("Handle", slide);
            var img = Get<Image>(handle.gameObject);
            if (_fresh)
            {
                handle.sizeDelta = new Vector2(28, 0);
                img.sprite = Round;
                img.color = Color.white;
                var sh = img.gameObject.AddComponent<Shadow>();
                sh.effectColor = CDrop; sh.effectDistance = new Vector2(0, -2);
            }
            if (_fresh) StrokeChild(handle, fill, 14);

            var slider = Get<Slider>(host.gameObject);
            if (hostFresh)
            {
                slider.fillRect = fill_; slider.handleRect = handle; slider.targetGraphic = img;
                slider.direction = Slider.Direction.LeftToRight; slider.minValue = min; slider.maxValue = max;
                // wholeNumbers snaps the value to integers between min and max.
                slider.wholeNumbers = true;
                // Navigation None keeps keyboard and gamepad focus from moving onto the slider.
                slider.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener is added outside the fresh checks, on every call.
            slider.onValueChanged.AddListener(onChange);
            return slider;
        }

        #endregion
    }
}
