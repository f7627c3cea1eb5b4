/*
 * Builds the lab's uGUI widgets in code (text, rows and columns, example cards, scroll views,
 * steppers and sliders) and generates the rounded, bevel and glow textures their images use. The
 * builders that create objects get them through UiRect and read the shared _fresh flag straight
 * after. Layout, sprite and colour settings are applied only when the flag is set, so calling a
 * builder again on an existing object leaves its styling as it was. Composite builders such as
 * ExampleCards, MakeStepper and MakeSlider nest these calls, each keeping a local copy of the
 * flag. VBox, HBox and Plain write their own flag back into _fresh before returning. The texture
 * builders shape alpha with a rounded-box signed distance field.
 */
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TorsaTra._SSC.Chemistry.Ch3;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch1.Concept
{
    public partial class ConceptLab : MonoBehaviour
    {
        // ———————————————————————————————————————————— primitives ——

        /// <summary>Header row plus one card per example: an icon beside a
        /// title with a small tag and a body text.</summary>
        void ExampleCards(Transform parent, ConceptContent.Example[] list)
        {
            // Header row holding a bulb icon, a flexing title and a right-aligned count, so the
            // title pushes the count to the far right.
            RectTransform head = HBox(parent, 8, TextAnchor.MiddleLeft, "Examples Header");
            // The padding override runs only when the row was just made; a reused row keeps
            // whatever padding it already has.
            if (_fresh)
            {
                head.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(4, 4, 8, 0);
            }

            RectTransform ibulb = UiRect("Bulb", head);
            // Copied right after UiRect, so the later builder calls below cannot change which
            // object this check refers to.
            bool bulbNew = _fresh;
            Image ib = Get<Image>(ibulb.gameObject);
            if (bulbNew)
            {
                LayoutElement ble = Get<LayoutElement>(ibulb.gameObject);
                // Chained assignment: min and preferred height and width all become 26, giving a
                // fixed 26×26 square.
                float hgt = ble.preferredHeight = ble.minHeight = 26f;
                ble.minWidth = hgt;
                ble.preferredWidth = hgt;
                ib.sprite = IconSprite(9);
                ib.preserveAspect = true;
                ib.raycastTarget = false;
            }
            TextMeshProUGUI hdr = Txt(head, "বাস্তব জীবনে মিলিয়ে দেখুন", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh)
            {
                Flex(hdr.gameObject);
            }
            // Bn formats list.Length and a suffix is appended. The list must be non-null or this
            // throws NullReferenceException; an empty array gives a header with no cards under it.
            Txt(head, ConceptContent.Bn(list.Length) + "টি উদাহরণ", 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Count");

            // One card per example, appended to parent in array order.
            foreach (ConceptContent.Example ex in list)
            {
                RectTransform card = UiRect("Example Card", parent);
                bool fresh = _fresh;
                Image ci = Get<Image>(card.gameObject);
                if (fresh)
                {
                    ci.sprite = Round;
                    ci.type = Image.Type.Sliced;
                    // 32/14 ≈ 2.29 draws the sliced corners at 14/32 of the sprite's native corner
                    // size; the same 14 goes to StrokeChild below, so fill and rim corners match.
                    ci.pixelsPerUnitMultiplier = 32f / 14f;
                    ci.color = CInfoCard;
                    HorizontalLayoutGroup crow = Get<HorizontalLayoutGroup>(card.gameObject);
                    crow.padding = new RectOffset(14, 14, 14, 14);
                    crow.spacing = 12f;
                    crow.childAlignment = TextAnchor.UpperLeft;
                    crow.childControlWidth = crow.childControlHeight = true;
                    // Children keep their own sizes. Only the text column, made flexible below,
                    // grows into the width left after padding, spacing and the 48-px icon.
                    crow.childForceExpandWidth = crow.childForceExpandHeight = false;
                    Depth(ci, 1);
                }
                // Called on every build, not only when fresh; on reuse StrokeChild just returns
                // the existing stroke.
                StrokeChild(card, CRim, 14f);

                RectTransform icon = UiRect("Icon", card);
                bool iFresh = _fresh;
                Image ii = Get<Image>(icon.gameObject);
                if (iFresh)
                {
                    LayoutElement ile = Get<LayoutElement>(icon.gameObject);
                    // Fixed 48×48 icon with flexibleWidth 0, so the flexing text column cannot
                    // squeeze it.
                    float iSize = ile.minHeight = ile.preferredHeight = 48f;
                    ile.preferredWidth = iSize;
                    ile.minWidth = iSize;
                    ile.flexibleWidth = 0f;
                    ii.sprite = IconSprite(ex.icon);
                    ii.preserveAspect = true;
                    ii.raycastTarget = false;
                }

                RectTransform col = VBox(card, 6, "Text Column");
                if (_fresh)
                {
                    Flex(col.gameObject);
                }
                // The title flexes inside this row, so the tag keeps its natural width at the
                // right end.
                RectTransform head2 = HBox(col, 8, TextAnchor.MiddleLeft, "Title Row");
                TextMeshProUGUI ct = Txt(head2, ex.title, 20f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
                if (_fresh)
                {
                    Flex(ct.gameObject);
                    // Raises Txt's default line spacing of 8 for wrapped titles; the body below
                    // uses 16.
                    ct.lineSpacing = 14f;
                }
                SmallTag(head2, ex.tag, CTeal, Fade(CTeal, 0.14f));
                TextMeshProUGUI body = Txt(col, ex.body, 17f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body");
                if (_fresh)
                {
                    body.lineSpacing = 16f;
                }
            }
        }

        /// <summary>
        /// Body-style text, top-left aligned and normal weight, with line spacing 16 instead of
        /// Txt's 8 when newly made.
        /// </summary>
        TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c, string objName = "Text")
        {
            TextMeshProUGUI tmp = Txt(parent, text, size, c, FontStyles.Normal, TextAlignmentOptions.TopLeft, objName);
            if (_fresh)
            {
                tmp.lineSpacing = 16f;
            }
            return tmp;
        }

        /// <summary>Section heading row: an accent title, with optional
        /// trailing text.</summary>
        void SectionHeader(Transform parent, string title, string right)
        {
            // The title flexes, which pushes the optional right text to the row's right edge.
            RectTransform head = HBox(parent, 8, TextAnchor.MiddleLeft, "Section Header");
            TextMeshProUGUI t = Txt(head, title, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh)
            {
                Flex(t.gameObject);
            }
            // Null or empty right text adds no "Right" object at all.
            if (!string.IsNullOrEmpty(right))
            {
                Txt(head, right, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Right");
            }
        }

        /// <summary>Host for buttons laid out by a flow layout with the given
        /// horizontal and vertical spacing.</summary>
        RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            RectTransform go = UiRect(objName, parent);
            bool fresh = _fresh;
            AtomicFlowLayout flow = Get<AtomicFlowLayout>(go.gameObject);
            if (fresh)
            {
                // Spacing and zero padding are set only on a new host; a reused one keeps its
                // values even if sx or sy differ.
                flow.spacingX = sx;
                flow.spacingY = sy;
                flow.padding = new RectOffset(0, 0, 0, 0);
            }
            return go;
        }

        /// <summary>
        /// Txt leaves the text of a reused object untouched, so text changes after the first build
        /// go through here. The string passes through P, as in Txt, and Unity's bool conversion
        /// turns a null or destroyed label into a no-op.
        /// </summary>
        static void SetText(TMP_Text t, string s)
        {
            if (t)
            {
                t.text = P(s);
            }
        }

        /// <summary>
        /// A reused object is returned as it is, text included. A new one gets banglaFont when
        /// assigned and a size from Ch3Layout.TextSize for this parent. It also gets normal
        /// wrapping with overflow, so height grows with the text, rich text, no raycast target, and
        /// line spacing 8.
        /// </summary>
        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c, FontStyles style = FontStyles.Normal, TextAlignmentOptions align = TextAlignmentOptions.TopLeft, string objName = "Text")
        {
            RectTransform go = UiRect(objName, parent);
            bool fresh = _fresh;
            TextMeshProUGUI tmp = Get<TextMeshProUGUI>(go.gameObject);
            if (!fresh)
            {
                return tmp;
            }
            if (banglaFont)
            {
                tmp.font = banglaFont;
            }
            tmp.fontSize = ((Ch3Layout.TextSize(size, parent)));
            tmp.color = (c);
            tmp.fontStyle = (style);
            tmp.alignment = (align);
            tmp.textWrappingMode = (TextWrappingModes.Normal);
            tmp.overflowMode = (TextOverflowModes.Overflow);
            tmp.richText = true;
            tmp.raycastTarget = false;
            tmp.lineSpacing = (8f);
            tmp.text = (P(s));
            return tmp;
        }

        /// <summary>Full-stretch rim stroke over a freshly built card.</summary>
        Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            RectTransform go = UiRect("Stroke", parent);
            bool fresh = _fresh;
            Image img = Get<Image>(go.gameObject);
            if (!fresh)
            {
                return img;
            }
            // Zero insets fill the parent exactly. ignoreLayout keeps the parent's layout group
            // from placing this as a row or column child, so it overlays the whole card.
            Stretch(go, 0, 0, 0, 0);
            Get<LayoutElement>(go.gameObject).ignoreLayout = true;
            // Radius 14 gives 32/14 ≈ 2.29 and radius 12 gives ≈ 2.67. The same value goes to
            // StrokeSprite and to the slicing scale.
            float ppu = 32f / radius;
            img.sprite = StrokeSprite(ppu);
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = ppu;
            img.color = (c);
            img.raycastTarget = false;
            return img;
        }

        void Rule(Transform parent, Color c, float height = 1f)
        {
            // Thin line whose height is fixed through min and preferred height (default 1); its
            // width comes from the parent layout.
            RectTransform go = UiRect("Rule", parent);
            bool fresh = _fresh;
            LayoutElement le = Get<LayoutElement>(go.gameObject);
            Image img = Get<Image>(go.gameObject);
            if (!fresh)
            {
                return;
            }
            le.minHeight = le.preferredHeight = height;
            img.color = (c);
            img.raycastTarget = false;
        }

        /// <summary>Turns the host into a vertical ScrollRect with a masked
        /// viewport and returns its content.</summary>
        RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            // Freshness here comes from whether host already has a ScrollRect, not from _fresh,
            // because host is supplied by the caller rather than made by UiRect.
            bool fresh = !host.GetComponent<ScrollRect>();
            // ScrollRect receives drags only where a raycast hits a Graphic, so a fully
            // transparent Image is added when host has none.
            if (!host.GetComponent<Graphic>())
            {
                host.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
            }
            sr = Get<ScrollRect>(host.gameObject);
            RectTransform viewport = UiRect("Viewport", host);
            bool viewportFresh = _fresh;
            Get<RectMask2D>(viewport.gameObject);
            if (viewportFresh)
            {
                Stretch(viewport, 0, 0, 0, 0);
            }

            RectTransform content = UiRect("Content", viewport);
            if (_fresh)
            {
                // Top-stretch anchors with a top pivot: width follows the viewport, the
                // ContentSizeFitter sets height to the layout's preferred height, and content
                // grows downward from the top.
                content.anchorMin = new Vector2(0, 1);
                content.anchorMax = new Vector2(1, 1);
                content.pivot = new Vector2(0.5f, 1);
                content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                VLayout(content, spacing, pad).childAlignment = (TextAnchor.UpperLeft);
                Get<ContentSizeFitter>(content.gameObject).verticalFit = (ContentSizeFitter.FitMode.PreferredSize);
            }

            if (fresh)
            {
                sr.horizontal = false;
                sr.vertical = true;
                // Clamped stops the content at its ends without elastic overshoot; inertia keeps
                // it gliding after a drag.
                sr.movementType = ScrollRect.MovementType.Clamped;
                sr.inertia = true;
                sr.verticalScrollbar = (null);
            }
            // Assigned on every call, so a reused ScrollRect is wired to the viewport and content
            // found this time.
            sr.viewport = viewport;
            sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        RectTransform UiRect(string objName, Transform parent, bool keep = true)
        {
            return (RectTransform)Make(objName, parent, true, keep).transform;
        }

        /// <summary>
        /// Fills the parent with insets l, b, r, t. Right and top are negated because offsetMax is
        /// measured from the parent's top-right corner; Stretch(rt, 14, 0, 14, 0) leaves 14 px free
        /// at each side.
        /// </summary>
        static void Stretch(RectTransform rt, float l = 0f, float b = 0f, float r = 0f, float t = 0f)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(l, b);
            rt.offsetMax = new Vector2(-r, -t);
        }

        /// <summary>
        /// A preferred width of 0 makes the parent layout give this element only a share of
        /// leftover width by weight w; two siblings with w = 1 split it equally. This needs
        /// childControlWidth on the parent.
        /// </summary>
        static void Flex(GameObject go, float w = 1f)
        {
            LayoutElement le = Get<LayoutElement>(go);
            le.flexibleWidth = w;
            le.preferredWidth = 0;
        }

        /// <summary>
        /// Children fill the column's width but keep their preferred height, so stacked content is
        /// not spread out vertically.
        /// </summary>
        static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            VerticalLayoutGroup g = Get<VerticalLayoutGroup>(rt.gameObject);
            g.spacing = spacing;
            g.padding = pad;
            g.childControlWidth = g.childControlHeight = true;
            g.childForceExpandWidth = true;
            g.childForceExpandHeight = false;
            return g;
        }

        RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            RectTransform go = UiRect(objName, parent);
            bool fresh = _fresh;
            if (fresh)
            {
                VLayout(go, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = (TextAnchor.UpperLeft);
            }

            // Restores the box's own flag, so the caller's next if (_fresh), as in ExampleCards or
            // MakeStepper, refers to this column.
            _fresh = fresh;
            return go;
        }

        RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            RectTransform go = UiRect(objName, parent);
            bool fresh = _fresh;
            HorizontalLayoutGroup g = Get<HorizontalLayoutGroup>(go.gameObject);
            // Children are sized in both axes but never force-expanded, so only Flex children
            // grow.
            if (fresh)
            {
                g.spacing = spacing;
                g.childAlignment = align;
                g.childControlWidth = g.childControlHeight = true;
                g.childForceExpandWidth = false;
                g.childForceExpandHeight = false;
            }

            _fresh = fresh;
            return go;
        }

        Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
        {
            RectTransform go = UiRect(objName, parent);
            bool fresh = _fresh;
            Image img;
            if (fresh)
            {
                img = Get<Image>(go.gameObject);
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // Radius is clamped to at least 1 so the scale stays finite; radius 0 would divide
                // by zero.
                img.pixelsPerUnitMultiplier = (32f / Mathf.Max(1f, radius));
                img.color = (c);
                img.raycastTarget = false;
                LayoutElement le = Get<LayoutElement>(go.gameObject);
                // A w or h of 0 or less leaves that dimension to the parent layout.
                if (w > 0)
                {
                    le.minWidth = le.preferredWidth = w;
                }
                if (h > 0)
                {
                    le.minHeight = le.preferredHeight = h;
                }
            }
            else
            {
                img = Get<Image>(go.gameObject);
            }

            _fresh = fresh;
            return img;
        }

        // ———————————————————————————————————————— procedural sprites ——

        /// <summary>Rounded square: radius r, 2px AA margin, optionally only
        /// a ring of the given stroke width.</summary>
        static Texture2D RoundTexture(int r, float stroke)
        {
            // Side is 2r+4 and c = r+2, so the shape's half-extent (c−r)+r equals c. The rounded
            // square fills the whole texture: corners of radius r around a 4-px straight middle. r
            // = 32 gives 68 px, the geometry BevelTexture hard-codes.
            int s = r * 2 + 4;
            Texture2D tex = new Texture2D(s, s, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoRound"
            };
            Color[] px = new Color[s * s];
            float c = s * 0.5f;
            for (int y = 0; y < s; y++)
            for (int x = 0; x < s; x++)
            {
                // qx and qy measure how far the pixel centre lies past the straight section on
                // each axis. The next line turns them into the signed distance d to the rounded
                // edge, negative inside.
                float qx = Mathf.Abs(x + 0.5f - c) - (c - r);
                float qy = Mathf.Abs(y + 0.5f - c) - (c - r);
                float d = Mathf.Sqrt(Mathf.Max(qx, 0f) * Mathf.Max(qx, 0f) + Mathf.Max(qy, 0f) * Mathf.Max(qy, 0f))
                          + Mathf.Min(Mathf.Max(qx, qy), 0f) - r;
                // One-pixel antialias ramp: d ≤ −0.5 gives alpha 1, d ≥ 0.5 gives 0, and d = 0
                // gives 0.5.
                float a = Mathf.Clamp01(0.5f - d);
                if (stroke > 0)
                {
                    // Ring mode multiplies by a second ramp that falls to 0 deeper than stroke
                    // pixels inside. With stroke 2, d = −1 keeps alpha 1 and d = −3 gives 0.
                    a *= Mathf.Clamp01(0.5f + d + stroke);
                }
                // White with alpha only, so Image.color tints it to any colour.
                px[y * s + x] = new Color(1, 1, 1, a);
            }
            tex.SetPixels(px);
            // Uploads the pixels without generating mipmaps and keeps the texture readable.
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>68px card bevel: light along the top rim with a soft
        /// inner falloff, and dark along the bottom rim.</summary>
        static Texture2D BevelTexture()
        {
            Texture2D tex = new Texture2D(68, 68, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoBevel"
            };
            Color[] px = new Color[68 * 68];
            float c = 34f;
            for (int y = 0; y < 68; y++)
            for (int x = 0; x < 68; x++)
            {
                // Same distance field as RoundTexture(32): 68 px with corner radius 32.
                float qx = Mathf.Abs(x + 0.5f - c) - (c - 32f);
                float qy = Mathf.Abs(y + 0.5f - c) - (c - 32f);
                float d = Mathf.Sqrt(Mathf.Max(qx, 0f) * Mathf.Max(qx, 0f) + Mathf.Max(qy, 0f) * Mathf.Max(qy, 0f))
                          + Mathf.Min(Mathf.Max(qx, qy), 0f) - 32f;
                // Shape coverage with the one-pixel edge ramp, multiplied into both shades so
                // nothing shows past the rounded edge.
                float outside = Mathf.Clamp01(0.5f - d);
                float deep = Mathf.Max(0f, -d);
                // side runs from −1 at the bottom row to +1 at the top, since SetPixels row 0 is
                // the bottom. SmoothStep of it fades both shades to nothing at the middle row.
                float side = Mathf.Clamp((y + 0.5f - c) / 32f, -1f, 1f);
                Color col;
                if (side > 0)
                {
                    // Highlight is strongest on the rim, 0.42 at deep 0 and about 0.19 at deep
                    // 3.5; the /14 term leaves a faint, wider inner falloff.
                    float a = 0.34f * Mathf.Exp(-deep / 3.5f) + 0.08f * Mathf.Exp(-deep / 14f);
                    col = new Color(1, 1, 1, a * Mathf.SmoothStep(0, 1, side) * outside);
                }
                else
                {
                    // The dark term has no long tail: 0.40 at the rim, about 0.15 at deep 5, in
                    // near-black with a slight blue.
                    float a = 0.40f * Mathf.Exp(-deep / 5f);
                    col = new Color(0, 0.01f, 0.05f, a * Mathf.SmoothStep(0, 1, -side) * outside);
                }
                px[y * 68 + x] = col;
            }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>Rounded glow strip that fades from left to right.</summary>
        static Texture2D CardGlowTexture()
        {
            const int W = 256, H = 64;
            Texture2D tex = new Texture2D(W, H, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoCardGlow"
            };
            Color[] px = new Color[W * H];
            for (int y = 0; y < H; y++)
            for (int x = 0; x < W; x++)
            {
                // Centred at (128, 32) with straight half-extents 114 and 18 plus radius 14, i.e.
                // 128 and 32, so the strip fills the whole 256×64 texture.
                float qx = Mathf.Abs(x + 0.5f - 128f) - 114f;
                float qy = Mathf.Abs(y + 0.5f - 32f) - 18f;
                float d = Mathf.Sqrt(Mathf.Max(qx, 0f) * Mathf.Max(qx, 0f) + Mathf.Max(qy, 0f) * Mathf.Max(qy, 0f))
                          + Mathf.Min(Mathf.Max(qx, qy), 0f) - 14f;
                float a = Mathf.Clamp01(0.5f - d);
                // x = 0 gives 1, x = 128 about 0.33, x = 255 gives 0. The 1.6 exponent makes the
                // fade drop faster near the left than a linear one.
                float low = Mathf.Pow(1f - x / 255f, 1.6f);
                // Peak alpha is 0.32, at the left edge.
                px[y * W + x] = new Color(1, 1, 1, a * low * 0.32f);
            }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        Stepper MakeStepper(Transform parent, string label, UnityEngine.Events.UnityAction dec, UnityEngine.Events.UnityAction inc)
        {
            // Rounded card holding a minus pill, a centre column with the label over the value,
            // and a plus pill, in that order. dec and inc go to MakePill. The value starts as "0";
            // the returned Stepper exposes it so callers can update it with SetText.
            RectTransform go = UiRect("Stepper", parent);
            bool fresh = _fresh;
            Image img = Get<Image>(go.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // 70/26.25 ≈ 2.67 equals 32/12, so the card's corners match the radius-12 stroke
                // added below.
                img.pixelsPerUnitMultiplier = (70f / 26.25f);
                img.color = CPanelCard;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(go.gameObject);
                h.padding = new RectOffset(8, 8, 8, 8);
                h.spacing = 8f;
                h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(img, 1);
            }
            StrokeChild(go, CRim, 12f);
            Pill bl = MakePill(go, "−", 1, dec, 26f);
            // Fixed 54×50 with flexibleWidth 0, so the flexing value column takes the remaining
            // width.
            SizeButton(bl, 54f, 50f);
            RectTransform col = VBox(go, 0, "Value Column");
            if (_fresh)
            {
                Flex(col.gameObject);
                col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            }
            TextMeshProUGUI lbl = Txt(col, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
            if (_fresh)
            {
                // Zero line spacing keeps the label and value stacked tightly.
                lbl.lineSpacing = 0f;
            }
            TextMeshProUGUI val = Txt(col, "0", 27f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
            if (_fresh)
            {
                val.lineSpacing = 0f;
            }
            Pill br = MakePill(go, "+", 1, inc, 26f);
            SizeButton(br, 54f, 50f);
            return new Stepper { value = val, minus = bl, plus = br };
        }

        static void SizeButton(Pill p, float w, float h)
        {
            // A missing pill or a pill without a button is left untouched.
            if (p == null || !p.button)
            {
                return;
            }
            LayoutElement le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            le.flexibleWidth = 0;
        }

        // —————————————————————————————————————————————— controls ——

        Slider MakeSlider(Transform parent, string objName, float min, float max, Color fill, UnityEngine.Events.UnityAction<float> onChange)
        {
            // Builds Unity's usual slider hierarchy in a 40-px-high row: Background, Fill Area
            // with Fill, and Handle Slide Area with Handle.
            RectTransform go = UiRect(objName, parent);
            bool fresh = _fresh;
            if (fresh)
            {
                LayoutElement le = Get<LayoutElement>(go.gameObject);
                le.minHeight = le.preferredHeight = 40f;
            }
            RectTransform bg = UiRect("Background", go);
            bool bgFresh = _fresh;
            Image bgImg = Get<Image>(bg.gameObject);
            if (bgFresh)
            {
                // A 12-px track centred vertically across the full width.
                bg.anchorMin = new Vector2(0, 0.5f);
                bg.anchorMax = new Vector2(1, 0.5f);
                bg.pivot = new Vector2(0.5f, 0.5f);
                bg.sizeDelta = new Vector2(0, 12f);
                bg.anchoredPosition = Vector2.zero;
                bgImg.sprite = Round;
                bgImg.type = Image.Type.Sliced;
                bgImg.pixelsPerUnitMultiplier = 32f / 6f;
                bgImg.color = new Color(1, 1, 1, 0.12f);
            }
            RectTransform fillArea = UiRect("Fill Area", go);
            if (_fresh)
            {
                fillArea.anchorMin = new Vector2(0, 0.5f);
                fillArea.anchorMax = new Vector2(1, 0.5f);
                fillArea.pivot = new Vector2(0.5f, 0.5f);
                // Width is the parent's minus 14, shifted 7 left, so the area runs from the left
                // edge to 14 px short of the right. Slider moves Fill's anchors within it by
                // value.
                fillArea.sizeDelta = new Vector2(-14f, 12f);
                fillArea.anchoredPosition = new Vector2(-7f, 0);
            }

            RectTransform fillRt = UiRect("Fill", fillArea);
            bool fillFresh = _fresh;
            Image fillImg = Get<Image>(fillRt.gameObject);
            if (fillFresh)
            {
                fillRt.sizeDelta = new Vector2(14f, 0);
                fillImg.sprite = Round;
                fillImg.type = Image.Type.Sliced;
                fillImg.pixelsPerUnitMultiplier = 32f / 6f;
                fillImg.color = fill;
                fillImg.raycastTarget = false;
            }
            RectTransform slideArea = UiRect("Handle Slide Area", go);
            if (_fresh)
            {
                // Handle travel is inset 14 px each side, half the 28-px handle width, so the
                // handle stays over the track at min and max.
                Stretch(slideArea, 14f, 0, 14f, 0);
            }

            RectTransform handle = UiRect("Handle", slideArea);
            bool handleFresh = _fresh;
            Image handleImg = Get<Image>(handle.gameObject);
            if (handleFresh)
            {
                handle.sizeDelta = new Vector2(28f, 0);
                handleImg.sprite = Round;
                handleImg.color = Color.white;
                // Added only on a new handle, so rebuilding does not stack Shadow components.
                Shadow shadow = handleImg.gameObject.AddComponent<Shadow>();
                shadow.effectColor = (CDrop);
                shadow.effectDistance = (new Vector2(0, -2));
            }

            if (handleFresh)
            {
                // The handle's rim takes the slider's fill colour.
                StrokeChild(handle, fill, 14f);
            }

            Slider s = Get<Slider>(go.gameObject);
            if (fresh)
            {
                s.fillRect = fillRt;
                s.handleRect = handle;
                s.targetGraphic = handleImg;
                s.direction = Slider.Direction.LeftToRight;
                s.minValue = min;
                s.maxValue = max;
                // Values snap to integers between min and max.
                s.wholeNumbers = true;
                // Keyboard and gamepad navigation never moves selection onto the slider.
                s.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            // Registered outside the fresh check; onChange receives each new value, including
            // values set from code through Slider.value.
            s.onValueChanged.AddListener(onChange);
            return s;
        }
    }
}
