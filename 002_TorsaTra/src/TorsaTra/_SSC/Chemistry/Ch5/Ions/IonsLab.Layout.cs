/*
 * Builds the Ions lab's interface in code: small layout helpers (UiRect, VBox, HBox, Flow, Txt,
 * Stretch, Flex), larger pieces made from them (example cards, section headers, a stepper, a
 * slider, a scroll view) and rounded-rect textures drawn pixel by pixel. The shared _fresh field
 * is read right after each UiRect call, and first-time styling runs only when it is set; on later
 * passes over existing objects the builders mostly just fetch the components again. HBox and Plain
 * save _fresh before their nested calls and restore it, so a caller's check after them still
 * refers to the object it asked for. The slider rebinds its listener on every pass, and the scroll
 * view reassigns its viewport and content on every pass.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

namespace TorsaTra._SSC.Chemistry.Ch5.Ions
{
    public partial class IonsLab : MonoBehaviour
    {
        // -------------------------------------------------------------- cards ---

        void ExampleCards(Transform parent, IonsContent.Example[] list)
        {
            // Header row: bulb icon, a flexible title, then the example count on the right.
            var head = HBox(parent, 8, TextAnchor.MiddleLeft, "Examples Header");
            // HBox restores _fresh before it returns, so this check still refers to the header
            // row.
            if (_fresh)
            {
                var hp = head.GetComponent<HorizontalLayoutGroup>();
                hp.padding = new RectOffset(4, 4, 8, 0);
            }
            var bulbRt = UiRect("Bulb", head);
            // The bulb's freshness is held locally, so the Get call below cannot change which
            // branch runs.
            bool bulbFresh = _fresh;
            var bulb = Get<Image>(bulbRt.gameObject);
            if (bulbFresh)
            {
                var ble = Get<LayoutElement>(bulbRt.gameObject);
                ble.minWidth = ble.preferredWidth = ble.minHeight = ble.preferredHeight = 26f;
                bulb.sprite = IconSprite(9);
                bulb.preserveAspect = true;
                bulb.raycastTarget = false;
            }
            // The title wraps instead of being clipped by its container.
            var t = Txt(head, "বাস্তব জীবনে মিলিয়ে দেখুন", 19, CInk, FontStyles.Bold,
                        TextAlignmentOptions.Left, "Title");
            // Only the title is flexible, so it takes the leftover width and wraps, while the
            // count keeps its natural width at the right end.
            if (_fresh) Flex(t.gameObject, 1f);
            // The count comes from list.Length; an empty list still builds the header, showing
            // that count, and no cards.
            Txt(head, IonsContent.Bn(list.Length) + "টি উদাহরণ", 14, CMuted, FontStyles.Normal,
                TextAlignmentOptions.Right, "Count");

            // One card per example, in list order, under the same parent as the header.
            foreach (var ex in list)
            {
                var card = UiRect("Example Card", parent);
                var img = Get<Image>(card.gameObject);
                if (_fresh)
                {
                    // An information card that echoes the unit's blue family.
                    img.sprite = Round;
                    // Sliced, so the rounded corners keep their shape however tall the wrapped
                    // text makes the card.
                    img.type = Image.Type.Sliced;
                    img.pixelsPerUnitMultiplier = 48f / 21f;
                    img.color = CInfoCard;
                    var row = Get<HorizontalLayoutGroup>(card.gameObject);
                    row.padding = new RectOffset(14, 14, 14, 14);
                    row.spacing = 12f;
                    row.childAlignment = TextAnchor.UpperLeft;
                    // The row sets child sizes but never stretches them, so each width comes from
                    // the child's LayoutElement: 48 for the icon, and flexible for the text
                    // column.
                    row.childControlWidth = row.childControlHeight = true;
                    row.childForceExpandWidth = row.childForceExpandHeight = false;
                    Depth(img, 1);
                }
                // Called on every pass, but StrokeChild styles the rim only when it is first
                // created.
                StrokeChild(card, CRim, 14);

                var iconRt = UiRect("Icon", card);
                bool iconFresh = _fresh;
                var icon = Get<Image>(iconRt.gameObject);
                if (iconFresh)
                {
                    var el = Get<LayoutElement>(iconRt.gameObject);
                    // A fixed 48×48 square; with flexibleWidth at 0, all spare width goes to the
                    // text column.
                    el.minWidth = el.preferredWidth = el.minHeight = el.preferredHeight = 48f;
                    el.flexibleWidth = 0f;
                    icon.sprite = IconSprite(ex.icon);
                    icon.preserveAspect = true;
                    icon.raycastTarget = false;
                }
                // The text column is flex, so the title and body always wrap
                // inside the card instead of running under the icon.
                var col = VBox(card, 6, "Text Column");
                if (_fresh) Flex(col.gameObject, 1f);

                // Title and tag share a row; the flexible title pushes the tag to the right edge.
                var titleRow = HBox(col, 8, TextAnchor.MiddleLeft, "Title Row");
                var t1 = Txt(titleRow, ex.title, 20, CInk, FontStyles.Bold,
                             TextAlignmentOptions.Left, "Title");
                if (_fresh)
                {
                    Flex(t1.gameObject, 1f);
                    t1.lineSpacing = 14f; // Bangla ascender/descender clearance
                }
                SmallTag(titleRow, ex.tag, CTeal, Fade(CTeal, 0.14f));

                var t2 = Txt(col, ex.body, 17, CMuted, FontStyles.Normal,
                              TextAlignmentOptions.TopLeft, "Body");
                // The body gets 16 line spacing, twice Txt's default of 8, for multi-line Bangla
                // text.
                if (_fresh) t2.lineSpacing = 16f;
            }
        }

        // A wrapping body line with its own 16px line spacing.
        TextMeshProUGUI InfoText(Transform parent, string text, float size,
                                 Color c, string objName = "Text")
        {
            var t = Txt(parent, text, size, c, FontStyles.Normal,
                        TextAlignmentOptions.TopLeft, objName);
            // Only a fresh object gets the wider spacing; an existing one keeps whatever it
            // already has.
            if (_fresh) t.lineSpacing = 16f;
            return t;
        }

        // A small section label with an optional right-hand note.
        void SectionHeader(Transform parent, string title, string right = null)
        {
            var row = HBox(parent, 8, TextAnchor.MiddleLeft, "Section Header");
            var t = Txt(row, title, 16, CAccent, FontStyles.Bold, TextAlignmentOptions.Left, "Title");
            // The flexible title fills the row, which pushes the optional note to the right.
            if (_fresh) Flex(t.gameObject, 1f);
            // A null or empty note adds no object at all, so the row then holds the title only.
            if (!string.IsNullOrEmpty(right))
                Txt(row, right, 14, CMuted, FontStyles.Normal, TextAlignmentOptions.Right, "Right");
        }

        // -------------------------------------------------------------- shared --

        // The caller's wrapping content lane for switchers: items flow and wrap.
        RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            var rt = UiRect(objName, parent);
            var flow = Get<AtomicFlowLayout>(rt.gameObject);
            // Spacing and zero padding are set only on creation; a reused lane keeps its values.
            if (_fresh) { flow.spacingX = sx; flow.spacingY = sy; flow.padding = new RectOffset(0, 0, 0, 0); }
            return rt;
        }

        static void SetText(TMP_Text t, string s)
        {
            // The Unity object check skips null or destroyed text; the string goes through P, as
            // it does in Txt, so updated and first-built text are treated the same.
            if (t) t.text = P(s);
        }

        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
                            FontStyles style = FontStyles.Normal,
                            TextAlignmentOptions align = TextAlignmentOptions.TopLeft,
                            string objName = "Text")
        {
            var rt = UiRect(objName, parent);
            var t = Get<TextMeshProUGUI>(rt.gameObject);
            // A reused object is returned untouched, including its text; later changes to the
            // content go through SetText.
            if (!_fresh) return t;   // font, size, colours and content hold
            if (banglaFont) t.font = banglaFont;
            // The size is passed through Ch3Layout.TextSize together with the parent, not applied
            // as given.
            t.fontSize = Ch3.Ch3Layout.TextSize(size, parent);
            t.color = c;
            t.fontStyle = style;
            t.alignment = align;
            // Text wraps at the rect's width and overflows vertically rather than being cut off;
            // the layout groups then grow the rect to fit.
            t.textWrappingMode = TextWrappingModes.Normal;
            t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true;
            t.raycastTarget = false;
            // Default spacing of 8; InfoText, the example cards and the stepper override it.
            t.lineSpacing = 8f;
            t.text = P(s);
            return t;
        }

        // A live rim over the parent's rounded corners (Sliced, border-scaled).
        Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            var rt = UiRect("Stroke", parent);
            var img = Get<Image>(rt.gameObject);
            // On later passes the existing rim is returned as it stands.
            if (!_fresh) return img;
            // Zero offsets make the rim cover the whole parent.
            Stretch(rt, 0, 0, 0, 0);
            // Without this, the parent's layout group would treat the rim as one more child and
            // give it a slot in the row or column.
            Get<LayoutElement>(rt.gameObject).ignoreLayout = true;
            // A smaller radius gives a larger multiplier: radius 14 gives m ≈ 2.29 and radius 12
            // gives m ≈ 2.67. The same m picks the stroke sprite and scales its slices.
            float m = 32f / radius;
            img.sprite = StrokeSprite(m);
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = m;
            img.color = c;
            img.raycastTarget = false;
            return img;
        }

        // --- Layout / image primitives ---------------------------------------

        void Rule(Transform parent, Color c, float height = 1f)
        {
            var rt = UiRect("Rule", parent);
            var le = Get<LayoutElement>(rt.gameObject);
            var img = Get<Image>(rt.gameObject);
            // Both components are fetched before the check, but only a new rule gets its height
            // and colour.
            if (!_fresh) return;
            // Equal min and preferred height hold the rule at exactly this thickness in a vertical
            // layout.
            le.minHeight = le.preferredHeight = height;
            img.color = c;
            img.raycastTarget = false;
        }

        // Scroll viewport + content holder.
        RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            // Read before the ScrollRect is fetched: true only if the host had none, so settings
            // already made on an existing ScrollRect are not overwritten.
            bool fresh = !host.GetComponent<ScrollRect>();
            // An invisible graphic gives the host a raycast target, so drags on empty areas still
            // reach the ScrollRect.
            if (!host.GetComponent<Graphic>())
            {
                var img = host.gameObject.AddComponent<Image>();
                img.color = new Color(0, 0, 0, 0);
            }
            sr = Get<ScrollRect>(host.gameObject);
            var viewport = UiRect("Viewport", host);
            // The RectMask2D clips the content to the viewport's rectangle.
            var cardShape = Get<RectMask2D>(viewport.gameObject);
            if (_fresh) Stretch(viewport, 0, 0, 0, 0);
            var content = UiRect("Content", viewport);
            if (_fresh)
            {
                // Anchored to the top edge and stretched across the width, with a top pivot, so
                // the content grows downward from the top of the viewport.
                content.anchorMin = new Vector2(0, 1);
                content.anchorMax = new Vector2(1, 1);
                content.pivot = new Vector2(0.5f, 1);
                content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                var vl = VLayout(content, spacing, pad);
                vl.childAlignment = TextAnchor.UpperLeft;
                // The content's height follows its children's preferred heights; that height past
                // the viewport is what can be scrolled.
                Get<ContentSizeFitter>(content.gameObject).verticalFit =
                    ContentSizeFitter.FitMode.PreferredSize;
            }
            // Vertical-only scrolling with no scrollbar; Clamped stops hard at both ends.
            if (fresh)
            {
                sr.horizontal = false;
                sr.vertical = true;
                sr.movementType = ScrollRect.MovementType.Clamped; // firm stop, no settle
                sr.inertia = true;
                sr.verticalScrollbar = null;
            }
            // Reassigned on every pass, so the ScrollRect always points at the viewport and
            // content built here.
            sr.viewport = viewport; sr.content = content;
            // An AtomicSmoothScroll is also fetched onto the host through Get.
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        RectTransform UiRect(string objName, Transform parent, bool keep = true)
        {
            // A thin wrapper: the object comes from Make, and its transform is returned cast to
            // RectTransform.
            return (RectTransform)Make(objName, parent, true, keep).transform;
        }

        static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            // offsetMax is negated so a positive r or t moves inward; Stretch(rt, 14, 0, 14, 0)
            // insets both sides by 14.
            rt.offsetMin = new Vector2(l, b); rt.offsetMax = new Vector2(-r, -t);
        }

        static void Flex(GameObject go, float w)
        {
            var le = Get<LayoutElement>(go);
            // With preferredWidth at 0, this child's width comes from the leftover row space,
            // shared by weight w.
            le.flexibleWidth = w; // flex alone = weight, no floor: children share equally
            le.preferredWidth = 0f;
        }

        static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            var vl = Get<VerticalLayoutGroup>(rt.gameObject);
            vl.spacing = spacing; vl.padding = pad;
            // Children are sized by the group, forced to full width and given only their preferred
            // heights, which stacks them top to bottom.
            vl.childControlWidth = vl.childControlHeight = true;
            vl.childForceExpandWidth = true; vl.childForceExpandHeight = false;
            return vl;
        }

        RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            var rt = UiRect(objName, parent);
            // Layout settings are applied only to a new column.
            if (_fresh) VLayout(rt, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.UpperLeft;
            return rt;
        }

        // Row: children keep their own widths, aligned as given.
        RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            var rt = UiRect(objName, parent);
            // _fresh is saved before Get and restored afterwards, so the caller's next check
            // reflects this row.
            bool f = _fresh;
            var hl = Get<HorizontalLayoutGroup>(rt.gameObject);
            if (f)
            {
                hl.spacing = spacing; hl.childAlignment = align;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            }
            _fresh = f;
            return rt;
        }

        // A flat rounded rect (layout element optional). The slice scale
        // follows the radius to keep the corner curvature unchanged.
        Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
        {
            var rt = UiRect(objName, parent);
            bool fresh = _fresh;
            var img = Get<Image>(rt.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                // Max(1, radius) keeps the divisor at least 1: radius 16 gives a multiplier of 2,
                // radius 8 gives 4, and any radius of 1 or less gives 32.
                img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius);
                img.color = c;
                img.raycastTarget = false;
                var le = Get<LayoutElement>(rt.gameObject);
                // A width or height of 0 or less leaves that axis to the parent's layout.
                if (w > 0) le.minWidth = le.preferredWidth = w;
                if (h > 0) le.minHeight = le.preferredHeight = h;
            }
            // Restored, as in HBox, so the caller sees this object's state.
            _fresh = fresh;
            return img;
        }

        // Rounded-rect texture with an optional ring band `stroke` pixels wide.
        static Texture2D RoundTexture(int r, float stroke = 0f)
        {
            // Example: r = 16 gives a 36×36 texture with centre 18; cen − r = 2, so the straight
            // edges span 4 pixels between the corners.
            int size = r * 2 + 4;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoRound"
            };
            var px = new Color[size * size];
            float cen = size * 0.5f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Offsets from the rounded box's straight core, measured from each pixel's
                    // centre.
                    float dx = Mathf.Abs(x + 0.5f - cen) - (cen - r);
                    float dy = Mathf.Abs(y + 0.5f - cen) - (cen - r);
                    // Signed distance to the outline: negative inside, zero on it. The outline
                    // reaches the texture border, and a border pixel gets d = −0.5.
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) +
                                         Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f)) +
                              Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
                    // A one-pixel anti-aliased edge: coverage 1 inside, 0 from half a pixel
                    // outside.
                    float a = Mathf.Clamp01(0.5f - d);
                    // Keeps only pixels within stroke of the edge. With r = 16 and stroke 2, the
                    // centre (d = −17.5) gives 0.5 − 17.5 + 2 < 0, which makes it transparent.
                    if (stroke > 0) a *= Mathf.Clamp01(0.5f + d + stroke); // ring band
                    // Stored as white, so the Image colour alone sets the tint.
                    px[y * size + x] = new Color(1, 1, 1, a);
                }
            }
            // Apply(false, false) uploads the pixels without building mipmaps and leaves the
            // texture readable.
            tex.SetPixels(px); tex.Apply(false, false);
            return tex;
        }

        // A bottom-up bevel: a white highlight over the upper half and a dark
        // shade over the lower half, both fading with the distance inside the
        // rounded-rect outline.
        static Texture2D BevelTexture()
        {
            const int n = 68;
            var tex = new Texture2D(n, n, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoBevel"
            };
            var px = new Color[n * n];
            float cen = n * 0.5f;
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    // The same rounded-rect distance as RoundTexture, with radius 32 in a 68-pixel
                    // square.
                    float dx = Mathf.Abs(x + 0.5f - cen) - (cen - 32f);
                    float dy = Mathf.Abs(y + 0.5f - cen) - (cen - 32f);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) +
                                         Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f)) +
                              Mathf.Min(Mathf.Max(dx, dy), 0f) - 32f;
                    float alpha = Mathf.Clamp01(0.5f - d);      // shape coverage
                    float inDist = Mathf.Max(0f, -d);           // pixels inside the outer corner
                    // Texture row 0 is the bottom, so ny is positive in the upper half and −1 or 1
                    // at the edges.
                    float ny = Mathf.Clamp((y + 0.5f - cen) / 32f, -1f, 1f);
                    Color col;
                    if (ny > 0f)
                    {
                        // Highlight: a tight bright falloff near the edge plus
                        // a fainter, wider one further in.
                        float highlight = 0.34f * Mathf.Exp(-inDist / 3.5f) + 0.08f * Mathf.Exp(-inDist / 14f);
                        // SmoothStep fades the highlight to 0 at the vertical centre, so the two
                        // halves meet without a seam.
                        float band = Mathf.SmoothStep(0f, 1f, ny) * alpha;
                        col = new Color(1f, 1f, 1f, highlight * band);
                    }
                    else
                    {
                        // shade with a 5px falloff and peak 0.4
                        float shade = 0.4f * Mathf.Exp(-inDist / 5f);
                        float band = Mathf.SmoothStep(0f, 1f, -ny) * alpha;
                        // A near-black colour whose alpha carries the shade.
                        col = new Color(0f, 0.01f, 0.05f, shade * band);
                    }
                    px[y * n + x] = col;
                }
            }
            tex.SetPixels(px); tex.Apply(false, false);
            return tex;
        }

        // A soft white glow for the info card: a rounded island with one
        // horizontal falloff, brightest at the left end and fading to the right.
        static Texture2D CardGlowTexture()
        {
            const int W = 256, H = 64;
            var tex = new Texture2D(W, H, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoCardGlow"
            };
            var px = new Color[W * H];
            for (int y = 0; y < H; y++)
            {
                for (int x = 0; x < W; x++)
                {
                    // The same distance for a 256×64 rectangle with radius 14 corners.
                    float dx = Mathf.Abs(x + 0.5f - W * 0.5f) - (W * 0.5f - 14f);
                    float dy = Mathf.Abs(y + 0.5f - H * 0.5f) - (H * 0.5f - 14f);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) +
                                         Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f)) +
                              Mathf.Min(Mathf.Max(dx, dy), 0f) - 14f;
                    float a = Mathf.Clamp01(0.5f - d);      // island shape
                    // Pixels outside the shape are written fully transparent and skip the fade.
                    if (a <= 0f) { px[y * W + x] = new Color(1f, 1f, 1f, 0f); continue; }
                    float t = x / (float)(W - 1);
                    // t runs from 0 at the left to 1 at the right; at x = 127 the fade is about
                    // 0.33, so alpha is at most about 0.11 there, against 0.32 at the left edge.
                    float fade = Mathf.Pow(1f - t, 1.6f); // horizontal ONLY
                    px[y * W + x] = new Color(1f, 1f, 1f, a * fade * 0.32f);   // restrained alpha
                }
            }
            tex.SetPixels(px); tex.Apply(false, false);
            return tex;
        }

        // --- Controls --------------------------------------------------------

        Stepper MakeStepper(Transform parent, string label,
                            UnityEngine.Events.UnityAction dec,
                            UnityEngine.Events.UnityAction inc)
        {
            // A rounded card row: minus pill, a flexible value column, then plus pill.
            var row = UiRect("Stepper", parent);
            var card = Get<Image>(row.gameObject);
            if (_fresh)
            {
                card.sprite = Round;
                card.type = Image.Type.Sliced;
                card.pixelsPerUnitMultiplier = 48f / 18f;
                card.color = CPanelCard;
                var rl = Get<HorizontalLayoutGroup>(row.gameObject);
                rl.padding = new RectOffset(8, 8, 8, 8);
                rl.spacing = 8f;
                rl.childAlignment = TextAnchor.MiddleCenter;
                rl.childControlWidth = rl.childControlHeight = true;
                rl.childForceExpandWidth = rl.childForceExpandHeight = false;
                Depth(card, 1);
            }
            // The rim is added on every pass but styled only when new.
            StrokeChild(row, CRim, 12);

            var minus = MakePill(row, "−", 1, dec, 26);
            // Both pills are fixed at 54×50, so only the middle column takes spare width.
            SizeButton(minus, 54, 50);
            var box = VBox(row, 0, "Value Column");
            if (_fresh)
            {
                Flex(box.gameObject, 1f);
                box.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            }
            // Label and value stacked tight and centred.
            var lbl = Txt(box, label, 16, CMuted, FontStyles.Normal,
                          TextAlignmentOptions.Center, "Label");
            if (_fresh) lbl.lineSpacing = 0f;
            // The value text starts as "0"; the returned Stepper holds it, so the caller can
            // replace it with SetText.
            var val = Txt(box, "0", 27, CInk, FontStyles.Bold,
                          TextAlignmentOptions.Center, "Value");
            if (_fresh) val.lineSpacing = 0f;
            var plus = MakePill(row, "+", 1, inc, 26);
            SizeButton(plus, 54, 50);
            // The stepper is returned with its value text and both pills.
            return new Stepper { value = val, minus = minus, plus = plus };
        }

        static void SizeButton(IonsLab.Pill p, float w, float h)
        {
            // A null pill or a pill without a button is ignored.
            if (p == null || !p.button) return;
            var le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            // flexibleWidth 0 keeps the button at its fixed width even in a row with spare space.
            le.flexibleWidth = 0f;
        }

        Slider MakeSlider(Transform parent, string objName, float min, float max,
                          Color fill, UnityEngine.Events.UnityAction<float> onChange)
        {
            var rt = UiRect(objName, parent);
            // Freshness of the slider root, held before the child objects are made.
            bool fresh = _fresh;
            if (fresh)
            {
                var le = Get<LayoutElement>(rt.gameObject);
                le.minHeight = le.preferredHeight = 40f;
            }

            var bg = UiRect("Background", rt);
            var bgImg = Get<Image>(bg.gameObject);
            // The track: a 12-unit strip across the full width, centred vertically.
            if (_fresh)
            {
                bg.anchorMin = new Vector2(0, 0.5f);
                bg.anchorMax = new Vector2(1, 0.5f);
                bg.pivot = new Vector2(0.5f, 0.5f);
                bg.sizeDelta = new Vector2(0, 12);
                bg.anchoredPosition = Vector2.zero;
                bgImg.sprite = Round;
                bgImg.type = Image.Type.Sliced;
                bgImg.pixelsPerUnitMultiplier = 48f / 9f;
                bgImg.color = new Color(1, 1, 1, 0.12f);
            }

            var fillArea = UiRect("Fill Area", rt);
            if (_fresh)
            {
                fillArea.anchorMin = new Vector2(0, 0.5f);
                fillArea.anchorMax = new Vector2(1, 0.5f);
                fillArea.pivot = new Vector2(0.5f, 0.5f);
                // Width is parent − 14 and the centre is shifted 7 left, so the fill area starts
                // at the left edge and ends 14 short of the right edge.
                fillArea.sizeDelta = new Vector2(-14, 12);
                fillArea.anchoredPosition = new Vector2(-7, 0);
            }
            var fillRt = UiRect("Fill", fillArea);
            var fillImg = Get<Image>(fillRt.gameObject);
            if (_fresh)
            {
                // The Slider drives the fill's anchors; the extra 14 of width means a rounded cap
                // still shows at low values.
                fillRt.sizeDelta = new Vector2(14, 0);
                fillImg.sprite = Round;
                fillImg.type = Image.Type.Sliced;
                fillImg.pixelsPerUnitMultiplier = 48f / 9f;
                fillImg.color = fill;
                fillImg.raycastTarget = false;
            }

            var handleArea = UiRect("Handle Slide Area", rt);
            // A 14 inset on each side is half the handle's 28 width, so the handle stays inside
            // the track at both ends.
            if (_fresh) Stretch(handleArea, 14, 0, 14, 0);
            var handle = UiRect("Handle", handleArea);
            var handleImg = Get<Image>(handle.gameObject);
            if (_fresh)
            {
                // The Slider sets the handle's anchors along the value, so this gives a fixed 28
                // width, with height following the slide area.
                handle.sizeDelta = new Vector2(28, 0);
                handleImg.sprite = Round;
                handleImg.color = Color.white;
                // The Shadow is added only on creation, so repeated passes do not stack shadows.
                var sh = handleImg.gameObject.AddComponent<Shadow>();
                sh.effectColor = CDrop;
                sh.effectDistance = new Vector2(0f, -2f);
            }
            if (_fresh) StrokeChild(handle, fill, 14);

            var slider = Get<Slider>(rt.gameObject);
            if (fresh)
            {
                slider.fillRect = fillRt;
                slider.handleRect = handle;
                slider.targetGraphic = handleImg;
                slider.direction = Slider.Direction.LeftToRight;
                // wholeNumbers snaps values to integers between min and max.
                slider.minValue = min; slider.maxValue = max; slider.wholeNumbers = true;
                // Navigation off: keyboard and gamepad navigation skip the slider.
                slider.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Listeners are cleared first so each pass binds exactly one copy of onChange;
            // RemoveAllListeners leaves persistent, Inspector-set listeners in place.
            slider.onValueChanged.RemoveAllListeners();
            slider.onValueChanged.AddListener(onChange); // every pass, fresh frames included
            return slider;
        }
    }
}
