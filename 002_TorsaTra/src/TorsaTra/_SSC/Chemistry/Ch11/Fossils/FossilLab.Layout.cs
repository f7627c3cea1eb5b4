/*
 * Builds the fossil lab's uGUI pieces in code: switch rows, info rows and headers, numbered point
 * cards, example cards and a vertical scroll area, all resting on small builders for text,
 * strokes, rules, boxes and a generated rounded texture. Each builder gets a named RectTransform
 * from UiRect and its components from Get, then applies sprites, colours and layout only while the
 * _fresh flag is true, so rebuilding over objects that already exist keeps their look and only
 * rewires listeners and references. Composite builders nest the primitives, and each reads _fresh
 * immediately after its own UiRect and keeps it in a local, because later builder calls may change
 * the flag before it is tested.
 */
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    public partial class FossilLab : MonoBehaviour
    {
        // ── simple panel-switch row ─────────────────────────────
        SwitchRow Switch(Transform parent, string text, UnityAction onClick)
        {
            // Builds a toggle row: a rounded card holding a flexible label, a state text and a
            // track with a knob. The whole row is the Button, so a tap anywhere calls onClick,
            // while the track and knob have raycastTarget off. The returned SwitchRow is what
            // SetSwitch later redraws.
            RectTransform row = UiRect("Switch Row", parent);
            // The row's own freshness is kept here because the Txt, StrokeChild and UiRect calls
            // below may change _fresh, and the Button setup near the end still needs the row's
            // value.
            bool fresh = _fresh;
            var img = Get<Image>(row.gameObject);
            if (fresh)
            {
                // pixelsPerUnitMultiplier divides how large the sliced sprite's borders draw, so a
                // bigger ratio gives smaller corners; 96/36 is about 2.67.
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 96f / 36f;
                img.color = CPanelCard;
                HorizontalLayoutGroup r = Get<HorizontalLayoutGroup>(row.gameObject);
                r.padding = new RectOffset(14, 12, 10, 10); r.spacing = 10;
                r.childAlignment = TextAnchor.MiddleLeft;
                r.childControlWidth = r.childControlHeight = true;
                r.childForceExpandWidth = r.childForceExpandHeight = false;
                Depth(img, 1);
            }
            StrokeChild(row, CRim, 12f);
            var lab = Txt(row, text, 18, CInk, FontStyles.Normal, TextAlignmentOptions.Left, "Label");
            // At this point _fresh describes the label object just made by Txt, not the row.
            if (_fresh) Flex(lab.gameObject, 1f);
            var state = Txt(row, "বন্ধ", 15, CMuted, FontStyles.Bold, TextAlignmentOptions.Right, "State");
            if (_fresh) state.textWrappingMode = TextWrappingModes.NoWrap;

            RectTransform track = UiRect("Track", row);
            bool freshT = _fresh;
            Image tImg = Get<Image>(track.gameObject);
            if (freshT)
            {
                LayoutElement layout = Get<LayoutElement>(track.gameObject);
                // The track is pinned at 46 by 26 so the knob offsets used in SetSwitch land
                // inside it.
                layout.preferredWidth = layout.minWidth = 46;
                layout.preferredHeight = layout.minHeight = 26;
                tImg.sprite = Round; tImg.type = Image.Type.Sliced;
                tImg.pixelsPerUnitMultiplier = 128f / 52f;
                tImg.raycastTarget = false;
            }
            RectTransform knob = UiRect("Knob", track);
            bool freshK = _fresh;
            Image kImg = Get<Image>(knob.gameObject);
            if (freshK)
            {
                // Anchoring the knob at the track's left middle makes anchoredPosition.x the
                // distance from the track's left edge to the knob's centre.
                knob.anchorMin = knob.anchorMax = new Vector2(0, 0.5f);
                knob.pivot = new Vector2(0.5f, 0.5f);
                knob.sizeDelta = new Vector2(20, 20);
                kImg.sprite = Round; kImg.color = Color.white; kImg.raycastTarget = false;
            }
            var btn = Get<Button>(row.gameObject);
            if (fresh)
            {
                btn.targetGraphic = img;
                // Navigation mode None keeps keyboard or gamepad focus from moving onto these
                // rows.
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Earlier listeners are cleared before adding, so rebuilding an existing row keeps a
            // single copy of onClick on the Button.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(onClick);

            var s = new SwitchRow { track = tImg, knob = knob, state = state };
            // Every row, new or rebuilt, is drawn as off; a caller that wants it on calls
            // SetSwitch after this returns.
            SetSwitch(s, false);
            return s;
        }

        /// <summary>
        /// Worked numbers: the track is 46 wide and the knob 20, so x 13 places the knob from 3 to
        /// 23 and x 33 from 23 to 43, a 3 px margin each side, matching the 3 px above and below in
        /// the 26-high track. A null row or track skips everything; a null knob or state skips only
        /// that part.
        /// </summary>
        static void SetSwitch(SwitchRow s, bool on)
        {
            if (s == null || s.track == null) return;
            s.track.color = on ? Hex("2fbf71", 1f) : Hex("3a3f55", 1f);
            if (s.knob != null)
                s.knob.anchoredPosition = new Vector2(on ? 33f : 13f, 0);
            if (s.state == null) return;
            s.state.text = P(on ? "চালু" : "বন্ধ");
            s.state.color = on ? Hex("2fbf71", 1f) : CMuted;
        }

        // ── info card sub-parts ─────────────────────────────────
        TextMeshProUGUI InfoRow(Transform parent, Color dot, string label, string value,
            Color valueColor)
        {
            // Lays out a dot, a flexible label and a bold value that does not wrap, and returns
            // the value text so the caller can change it later, for example through SetText.
            RectTransform r = HBox(parent, 8, TextAnchor.MiddleLeft, "Info Row");
            RectTransform d = UiRect("Dot", r);
            bool freshD = _fresh;
            Image di = Get<Image>(d.gameObject);
            if (freshD)
            {
                LayoutElement l = Get<LayoutElement>(d.gameObject);
                // A dot colour with zero alpha shrinks the dot to 0 by 0, so no marker shows,
                // though the HBox spacing of 8 still sits before the label.
                l.preferredWidth = l.minWidth = l.preferredHeight = l.minHeight = dot.a > 0 ? 12 : 0;
                di.sprite = Round; di.color = dot; di.raycastTarget = false;
            }
            var lab = Txt(r, label, 18, CInk, FontStyles.Normal, TextAlignmentOptions.Left, "Label");
            if (_fresh) Flex(lab.gameObject, 1f);
            var val = Txt(r, value, 18, valueColor, FontStyles.Bold, TextAlignmentOptions.Right, "Value");
            if (_fresh) val.textWrappingMode = TextWrappingModes.NoWrap;
            return val;
        }

        void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            // A column with the eyebrow and a small tag on one row above a larger title.
            RectTransform col = UiRect("Info Header", parent);
            if (_fresh)
                VLayout(col, 6f, new RectOffset(4, 4, 6, 2)).childAlignment = TextAnchor.UpperLeft;
            RectTransform top = HBox(col, 8, TextAnchor.MiddleLeft, "Top");
            var e = Txt(top, eyebrow, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.Left, "Eyebrow");
            if (_fresh)
            { Flex(e.gameObject, 1f); }
            SmallTag(top, tag, CMuted, new Color(1, 1, 1, 0.07f));
            var h = Txt(col, title, 27, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh)
            { h.lineSpacing = 18; }
        }

        /// <summary>
        /// Builds one card per item, numbered from 1 by position; an empty array adds nothing.
        /// </summary>
        void PointCards(Transform parent, string[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                RectTransform card = UiRect("Point Card", parent);
                bool fresh = _fresh;
                Image img = Get<Image>(card.gameObject);
                if (fresh)
                {
                    img.sprite = Round; img.type = Image.Type.Sliced;
                    img.pixelsPerUnitMultiplier = 96f / 36f;
                    img.color = CInfoCard;
                    HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(card.gameObject);
                    h.padding = new RectOffset(12, 14, 12, 12);
                    h.spacing = 12; h.childAlignment = TextAnchor.UpperLeft;
                    h.childControlWidth = h.childControlHeight = true;
                    h.childForceExpandWidth = h.childForceExpandHeight = false;
                    Depth(img, 1);
                }
                StrokeChild(card, CRim, 12f);
                RectTransform num = UiRect("Number", card);
                // The badge's freshness is saved separately because the Txt call below replaces
                // _fresh with the badge text's own value.
                bool numFresh = _fresh;
                Image nimg = Get<Image>(num.gameObject);
                if (numFresh)
                {
                    LayoutElement l = Get<LayoutElement>(num.gameObject);
                    l.preferredWidth = l.minWidth = l.preferredHeight = l.minHeight = 30f;
                    nimg.sprite = Round; nimg.color = CTeal; nimg.raycastTarget = false;
                    Depth(nimg, 2);
                }
                var numText = Txt(num, FossilContent.Bn(i + 1), 17, Hex("08201a", 1f),
                    FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (numFresh)
                {
                    // The text fills the 30 by 30 badge so centre alignment puts the number in its
                    // middle.
                    Stretch(numText.rectTransform, 0, 0, 0, 0);
                    numText.textWrappingMode = TextWrappingModes.NoWrap;
                }
                var body = Txt(card, items[i], 19, CInk, FontStyles.Normal,
                    TextAlignmentOptions.TopLeft, "Text");
                if (_fresh)
                { Flex(body.gameObject, 1f); body.lineSpacing = 18; }
            }
        }

        /// <summary>
        /// Adds a header with a bulb icon, a title and a count, then one card per example; the
        /// count comes from list.Length, so an empty list shows zero and builds no cards.
        /// </summary>
        void ExampleCards(Transform parent, FossilContent.Example[] list)
        {
            RectTransform head = HBox(parent, 8, TextAnchor.MiddleLeft, "Examples Header");
            if (_fresh)
            {
                // HBox has already added the HorizontalLayoutGroup, so GetComponent finds it here.
                head.GetComponent<HorizontalLayoutGroup>().padding
                    = new RectOffset(4, 4, 8, 0);
            }
            RectTransform bdot = UiRect("Bulb", head);
            bool freshB = _fresh;
            Image bimg = Get<Image>(bdot.gameObject);
            if (freshB)
            {
                LayoutElement l = Get<LayoutElement>(bdot.gameObject);
                l.preferredWidth = l.minWidth = l.preferredHeight = l.minHeight = 26f;
                bimg.sprite = IconSprite(FossilContent.Icon.Bulb);
                bimg.preserveAspect = true; bimg.raycastTarget = false;
            }
            var title = Txt(head, "বাস্তব জীবনে মিলিয়ে দেখুন", 19, CInk, FontStyles.Bold,
                TextAlignmentOptions.Left, "Title");
            if (_fresh) Flex(title.gameObject, 1f);
            Txt(head, FossilContent.Bn(list.Length) + "টি উদাহরণ", 14, CMuted, FontStyles.Normal,
                TextAlignmentOptions.Right, "Count");

            foreach (var ex in list)
            {
                RectTransform card = UiRect("Example Card", parent);
                bool fresh = _fresh;
                Image img = Get<Image>(card.gameObject);
                if (fresh)
                {
                    img.sprite = Round; img.type = Image.Type.Sliced;
                    img.pixelsPerUnitMultiplier = 96f / 42f;
                    img.color = CInfoCard;
                    HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(card.gameObject);
                    h.padding = new RectOffset(14, 14, 14, 14);
                    h.spacing = 12; h.childAlignment = TextAnchor.UpperLeft;
                    h.childControlWidth = h.childControlHeight = true;
                    h.childForceExpandWidth = h.childForceExpandHeight = false;
                    Depth(img, 1);
                }
                StrokeChild(card, CRim, 14f);
                RectTransform iw = UiRect("Icon", card);
                bool icoFresh = _fresh;
                Image iImg = Get<Image>(iw.gameObject);
                if (icoFresh)
                {
                    LayoutElement l = Get<LayoutElement>(iw.gameObject);
                    l.minWidth = l.preferredWidth = l.minHeight = l.preferredHeight = 48f;
                    // A flexible width of 0 keeps the icon at 48 while the text column takes the
                    // leftover width.
                    l.flexibleWidth = 0f;
                    iImg.sprite = IconSprite(ex.icon); iImg.preserveAspect = true; iImg.raycastTarget = false;
                }
                RectTransform col = VBox(card, 6, "Text Column");
                // VBox writes the column's own freshness back to _fresh, so this test concerns the
                // column.
                if (_fresh) Flex(col.gameObject, 1f);
                RectTransform row = HBox(col, 8, TextAnchor.MiddleLeft, "Title Row");
                var t = Txt(row, ex.title, 20, CInk, FontStyles.Bold, TextAlignmentOptions.Left, "Title");
                if (_fresh)
                { Flex(t.gameObject, 1f); t.lineSpacing = 14; }
                // The tag's background is the teal colour faded to 0.14 so it reads as a tint
                // behind the teal tag text.
                SmallTag(row, ex.tag, CTeal, Fade(CTeal, 0.14f));
                var body = Txt(col, ex.body, 17, CMuted, FontStyles.Normal,
                    TextAlignmentOptions.TopLeft, "Body");
                if (_fresh)
                { body.lineSpacing = 16; }
            }
        }

        TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c,
            string objName = "Text")
        {
            var label = Txt(parent, text, size, c, FontStyles.Normal,
                TextAlignmentOptions.TopLeft, objName);
            // Multi-line body text gets more line spacing than the default of 8 set in Txt.
            if (_fresh) label.lineSpacing = 16;
            return label;
        }

        void SectionHeader(Transform parent, string title, string right)
        {
            RectTransform row = HBox(parent, 8, TextAnchor.MiddleLeft, "Section Header");
            var t = Txt(row, title, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.Left, "Title");
            if (_fresh) Flex(t.gameObject, 1f);
            // A null or empty right-hand text adds no second label, so the title alone fills the
            // row.
            if (!string.IsNullOrEmpty(right))
                Txt(row, right, 14, CMuted, FontStyles.Normal, TextAlignmentOptions.Right, "Right");
        }

        /// <summary>
        /// Makes a container laid out by AtomicFlowLayout with horizontal gap sx and vertical gap
        /// sy and no padding.
        /// </summary>
        RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            RectTransform rt = UiRect(objName, parent);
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
        /// Unity's bool check skips a missing or destroyed label; the text passes through P, as Txt
        /// does for new labels.
        /// </summary>
        static void SetText(TMP_Text t, string s) { if (t) t.text = P(s); }

        // ═══ raw builders ═══════════════════════════════════════

        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
            FontStyles style = FontStyles.Normal, TextAlignmentOptions align = TextAlignmentOptions.TopLeft,
            string objName = "Text")
        {
            // Creates or reuses a TextMeshPro label under parent. For an object that already
            // existed it returns at once, leaving its font, size and text as they are, so repeated
            // builds do not overwrite text set later through SetText.
            RectTransform rt = UiRect(objName, parent);
            bool fresh = _fresh;
            var t = Get<TextMeshProUGUI>(rt.gameObject);
            if (!fresh) return t;
            if (banglaFont) t.font = banglaFont;
            // Font size comes from Ch3Layout.TextSize with the parent, not straight from size.
            t.fontSize = Ch3.Ch3Layout.TextSize(size, parent);
            t.color = c; t.fontStyle = style; t.alignment = align;
            t.textWrappingMode = TextWrappingModes.Normal;
            t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true;
            t.raycastTarget = false;
            t.lineSpacing = 8;
            t.text = P(s);
            return t;
        }

        /// <summary>
        /// Lays a sliced outline over the whole parent and returns its Image.
        /// </summary>
        Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            RectTransform rt = UiRect("Stroke", parent);
            bool fresh = _fresh;
            Image img = Get<Image>(rt.gameObject);
            if (!fresh) return img;
            Stretch(rt, 0f, 0f, 0f, 0f);
            // ignoreLayout keeps the parent's layout group from placing the stroke as another
            // child, so the stroke can cover the parent edge to edge.
            Get<LayoutElement>(rt.gameObject).ignoreLayout = true;
            // For radius 12 this gives 32/12, about 2.67, used both to request the stroke sprite
            // and as the slice multiplier.
            float pixelsPerUnit = 32f / radius;
            img.sprite = StrokeSprite(pixelsPerUnit);
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = pixelsPerUnit;
            img.color = c;
            img.raycastTarget = false;
            return img;
        }

        void Rule(Transform parent, Color c, float height)
        {
            var rt = UiRect("Rule", parent);
            bool fresh = _fresh;
            LayoutElement l = Get<LayoutElement>(rt.gameObject);
            Image img = Get<Image>(rt.gameObject);
            // Both components are fetched before this check so an existing rule still carries
            // them; only a new one is sized and coloured.
            if (!fresh) return;
            l.minHeight = l.preferredHeight = height;
            img.color = c; img.raycastTarget = false;
        }

        RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            // The host is not made through UiRect, so its freshness is judged by whether a
            // ScrollRect exists before Get adds one.
            bool fresh = host.GetComponent<ScrollRect>() == null;
            // A clear Image gives the host a Graphic for raycasts, so drags over empty areas still
            // reach the ScrollRect.
            if (host.GetComponent<Graphic>() == null)
                host.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
            sr = Get<ScrollRect>(host.gameObject);

            RectTransform viewport = UiRect("Viewport", host);
            bool freshV = _fresh;
            Get<RectMask2D>(viewport.gameObject);
            if (freshV) Stretch(viewport, 0f, 0f, 0f, 0f);

            RectTransform content = UiRect("Content", viewport);
            if (_fresh)
            {
                // Content is anchored across the top with a top pivot; with the preferred-size
                // fitter its height follows its children and grows downward, so scrolling starts
                // at the top.
                content.anchorMin = new Vector2(0, 1); content.anchorMax = new Vector2(1, 1);
                content.pivot = new Vector2(0.5f, 1); content.sizeDelta = Vector2.zero; content.anchoredPosition = Vector2.zero;
                var cv = VLayout(content, spacing, pad);
                cv.childAlignment = TextAnchor.UpperLeft;
                ContentSizeFitter fitter = Get<ContentSizeFitter>(content.gameObject);
                fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }

            if (fresh)
            {
                sr.horizontal = false; sr.vertical = true;
                sr.movementType = ScrollRect.MovementType.Clamped; sr.inertia = true;
                sr.verticalScrollbar = null;
            }
            // Viewport and content are reassigned on every call, so the ScrollRect always points
            // at the current objects.
            sr.viewport = viewport; sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        RectTransform UiRect(string objName, Transform parent, bool keep = true)
            => (RectTransform)Make(objName, parent, true, keep).transform;

        /// <summary>
        /// offsetMax is negated so all four arguments inset from the parent's edges; Stretch(rt,
        /// 10, 0, 10, 0) leaves 10 px at left and right.
        /// </summary>
        static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(l, b); rt.offsetMax = new Vector2(-r, -t);
        }

        static void Flex(GameObject go, float w)
        {
            LayoutElement le = Get<LayoutElement>(go);
            // Setting preferredWidth to 0 makes the width come from the flexible share, so long
            // text wraps inside the leftover space instead of pushing its siblings.
            le.flexibleWidth = w; le.preferredWidth = 0;
        }

        static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            var l = Get<VerticalLayoutGroup>(rt.gameObject);
            l.spacing = spacing; l.padding = pad;
            l.childControlWidth = l.childControlHeight = true;
            // Children are forced to the column's full width while their heights follow their
            // preferred sizes.
            l.childForceExpandWidth = true; l.childForceExpandHeight = false;
            return l;
        }

        RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            var rt = UiRect(objName, parent);
            bool fresh = _fresh;
            if (fresh) VLayout(rt, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.UpperLeft;
            // VBox, HBox and Plain write the box's own freshness back to _fresh, so a caller
            // testing _fresh right after them tests the box.
            _fresh = fresh;
            return rt;
        }

        RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            RectTransform rt = UiRect(objName, parent);
            bool fresh = _fresh;
            var l = Get<HorizontalLayoutGroup>(rt.gameObject);
            if (fresh)
            {
                l.spacing = spacing; l.childAlignment = align;
                l.childControlWidth = l.childControlHeight = true;
                l.childForceExpandWidth = false; l.childForceExpandHeight = false;
            }
            _fresh = fresh;
            return rt;
        }

        Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
        {
            RectTransform rt = UiRect(objName, parent);
            bool fresh = _fresh;
            var img = Get<Image>(rt.gameObject);
            if (fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                // Mathf.Max keeps the divisor at least 1, so a radius of 0 or less gives a
                // multiplier of 32 instead of dividing by zero.
                img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius);
                img.color = c; img.raycastTarget = false;
                var le = Get<LayoutElement>(rt.gameObject);
                // A width or height of 0 or less leaves that dimension to the layout.
                if (w > 0f) le.minWidth = le.preferredWidth = w;
                if (h > 0f) le.minHeight = le.preferredHeight = h;
            }
            _fresh = fresh;
            return img;
        }

        /// <summary>
        /// Generates a white s by s texture, s = 2r + 4, whose alpha comes from the signed distance
        /// to a rounded square that fills the texture with corner radius r; between the corners
        /// each edge has a straight 4 px stretch.
        /// </summary>
        static Texture2D RoundTexture(int r, float stroke)
        {
            int s = r * 2 + 4;
            var tex = new Texture2D(s, s, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp; tex.filterMode = FilterMode.Bilinear;
            tex.name = "IsoRound";
            var pix = new Color[s * s];
            float cx = s * 0.5f, cy = s * 0.5f;
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    // The distance is measured past an inner square of half-size cx − r, which is
                    // 2 for any r.
                    float dx = Mathf.Abs(x + 0.5f - cx) - (cx - r);
                    float dy = Mathf.Abs(y + 0.5f - cy) - (cy - r);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f)
                        + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f))
                        + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
                    // Alpha falls from 1 to 0 across one pixel around d = 0, softening the edge;
                    // for r = 16 the border pixel at x 0, y 17 has dx 15.5 and d −0.5, so alpha 1.
                    float a = Mathf.Clamp01(0.5f - d);
                    // With a stroke, pixels deeper than the stroke width inside the shape fade
                    // out, leaving a ring. For r = 16 the centre pixel has d −17.5: fill alpha is
                    // 1, but with stroke 2 the factor is clamp(0.5 − 17.5 + 2) = 0.
                    if (stroke > 0f) a *= Mathf.Clamp01(0.5f + d + stroke);
                    pix[y * s + x] = new Color(1, 1, 1, a);
                }
            // Apply(false, false) uploads the pixels without building mipmaps and leaves the
            // texture readable.
            tex.SetPixels(pix); tex.Apply(false, false);
            return tex;
        }
    }
}
