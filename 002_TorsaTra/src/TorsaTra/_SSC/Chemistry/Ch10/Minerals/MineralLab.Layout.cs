/*
 * Builds the lab's uGUI hierarchy in code and generates the textures it draws with. Each builder
 * gets a named child through UiRect, which goes through Make, and fetches its components through
 * Get. It applies sizes, colours and layout settings only while _fresh is true, so running the
 * same build over an existing hierarchy keeps the objects and returns them without restyling them.
 * The three texture builders fill pixels from the same rounded-box signed-distance formula and
 * differ only in how they turn that distance into alpha. The file also holds the lazily built
 * topic lookup and a static hook that calls Attach on every loaded scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    public partial class MineralLab : MonoBehaviour
    {
        #region ---------------------------------------------------------- auto-rig (shared + topic panels)

        /// <summary>Section heading: accent title with optional muted hint on the right.</summary>
        void SectionHeader(Transform parent, string title, string right = "")
        {
            // The row does not force-expand its children, so the flexible title takes all spare
            // width and pushes the optional hint to the right edge.
            RectTransform row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Section Header");
            TextMeshProUGUI l = Txt(row, title, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(l.gameObject, 1);
            if (!string.IsNullOrEmpty(right))
                Txt(row, right, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Right");
        }

        /// <summary>Flowing pill container.</summary>
        RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            // The spacing and zero padding are written only on a fresh build, so a reused flow
            // keeps whatever values it already has.
            RectTransform fl = UiRect(objName, parent, true);
            AtomicFlowLayout lay = Get<AtomicFlowLayout>(fl.gameObject);
            if (_fresh) { lay.spacingX = sx; lay.spacingY = sy; lay.padding = new RectOffset(0, 0, 0, 0); }
            return fl;
        }

        static void SetText(TMP_Text t, string s)
        {
            // The Unity object test skips a destroyed or unassigned label instead of throwing. The
            // string passes through P before display, as it does in every setter in this file.
            if (t) t.text = P(s);
        }

        /// <summary>Stable auto-sized label: Word wrapping so text grows taller instead of clipping.</summary>
        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
            FontStyles style = FontStyles.Normal, TextAlignmentOptions align = TextAlignmentOptions.TopLeft,
            string objName = "Text")
        {
            RectTransform rt = UiRect(objName, parent, true);
            TextMeshProUGUI t = Get<TextMeshProUGUI>(rt.gameObject);
            // On a reused label the early return leaves font, size and even the text unchanged, so
            // callers that need new text must set it themselves, as MakeFact does.
            if (!_fresh) return t;
            if (banglaFont) t.font = banglaFont;
            // The requested size is not applied directly but goes through Ch3Layout.TextSize
            // together with the parent.
            t.fontSize = Ch3.Ch3Layout.TextSize(size, parent); t.color = c; t.fontStyle = style; t.alignment = align;
            // Normal wrapping combined with Overflow mode makes long text wrap onto extra lines,
            // which a layout group can then measure as extra height instead of truncating it.
            t.textWrappingMode = TextWrappingModes.Normal; t.overflowMode = TextOverflowModes.Overflow;
            t.richText = true; t.raycastTarget = false; t.lineSpacing = 8f; t.text = P(s);
            return t;
        }

        /// <summary>Anti-aliased outline child stretched over the parent; pixels-per-unit = 32 / radius.</summary>
        Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            RectTransform rt = UiRect("Stroke", parent, true);
            Image im = Get<Image>(rt.gameObject);
            if (!_fresh) return im;
            Stretch(rt, 0, 0, 0, 0);
            // The stroke sits on top of its parent rather than being arranged as a layout cell, so
            // ignoreLayout keeps a parent layout group from sizing or moving it.
            Get<LayoutElement>(rt.gameObject).ignoreLayout = true;
            // Sliced borders scale by this multiplier, so the ring's corner radius follows the
            // requested radius; radius 12 gives 32 / 12 ≈ 2.67.
            float mpp = 32f / radius;
            im.sprite = StrokeSprite(mpp); im.type = Image.Type.Sliced; im.pixelsPerUnitMultiplier = mpp;
            im.color = c; im.raycastTarget = false;
            return im;
        }

        /// <summary>Fixed-height divider that never fights a layout group.</summary>
        void Rule(Transform parent, Color c, float height)
        {
            GameObject go = UiRect("Rule", parent, true).gameObject;
            LayoutElement le = Get<LayoutElement>(go);
            Image im = Get<Image>(go);
            if (!_fresh) return;
            // Setting min and preferred height to the same value gives the divider exactly this
            // height under any layout group, because it has no flexible height.
            le.minHeight = le.preferredHeight = height;
            im.color = c; im.raycastTarget = false;
        }

        /// <summary>Make a rect a vertically scrolling ScrollRect with a masked viewport and a
        /// fitted content column. Returns the scrolled content rect.</summary>
        RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            // The flag is taken before Get adds or finds the ScrollRect. It records whether this
            // host had no scroller yet, independent of _fresh.
            bool built = !host.GetComponent<ScrollRect>();
            // A ScrollRect only receives drags where a raycastable Graphic exists, so a host
            // without one gets a fully transparent Image to catch them.
            if (!host.GetComponent<Graphic>()) { Image host_im = host.gameObject.AddComponent<Image>(); host_im.color = new Color(0, 0, 0, 0); }   // invisible drag target
            sr = Get<ScrollRect>(host.gameObject);
            RectTransform vp = UiRect("Viewport", host, true);
            if (_fresh) Stretch(vp, 0, 0, 0, 0);
            Get<RectMask2D>(vp.gameObject);                         // scissor without a Graphic
            RectTransform content = UiRect("Content", vp, true);
            if (_fresh)
            {
                // Content is anchored across the top edge with a top pivot, so it grows downward
                // from the viewport's top as the fitter raises its height.
                content.anchorMin = new Vector2(0, 1); content.anchorMax = new Vector2(1, 1);
                content.pivot = new Vector2(0.5f, 1); content.sizeDelta = Vector2.zero; content.anchoredPosition = Vector2.zero;
                VLayout(content, spacing, pad).childAlignment = TextAnchor.UpperLeft;
                // Preferred-size fitting lets the content grow taller than the viewport, and that
                // extra height is what the ScrollRect scrolls through.
                Get<ContentSizeFitter>(content.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            if (built)
            {
                // Scroll behaviour is configured only on first creation: vertical only, clamped at
                // both ends, with inertia and no scrollbar.
                sr.horizontal = false; sr.vertical = true;
                sr.movementType = ScrollRect.MovementType.Clamped;
                sr.inertia = true;
                sr.verticalScrollbar = null;
            }
            // Viewport and content are reassigned on every call, so a reused host always points at
            // the current children.
            sr.viewport = vp; sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        /// <summary>Named UI rect under a parent, made or reused through Make.</summary>
        RectTransform UiRect(string objName, Transform parent, bool keep = true)
            => (RectTransform)Make(objName, parent, true, keep).transform;

        static void Stretch(RectTransform rt, float l = 0f, float b = 0f, float r = 0f, float t = 0f)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.pivot = new Vector2(0.5f, 0.5f);
            // The right and top values are negated, so all four arguments act as inward insets.
            // Stretch(rt, 14, 0, 14, 0) leaves a 14 px gap on the left and on the right.
            rt.offsetMin = new Vector2(l, b); rt.offsetMax = new Vector2(-r, -t);
        }

        static void Flex(GameObject go, float w = 1f)
        {
            LayoutElement le = Get<LayoutElement>(go);
            // A zero preferred width makes the element's width come only from its flexible share
            // of the row's spare space.
            le.flexibleWidth = w; le.preferredWidth = 0;
        }

        static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        {
            VerticalLayoutGroup v = Get<VerticalLayoutGroup>(rt.gameObject);
            v.spacing = spacing; v.padding = pad;
            // Children are sized by the group, stretched to the column width and kept at their
            // preferred heights.
            v.childControlWidth = v.childControlHeight = true; v.childForceExpandWidth = true; v.childForceExpandHeight = false;
            return v;
        }

        RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            RectTransform rt = UiRect(objName, parent, true);
            if (!_fresh) return rt;
            VerticalLayoutGroup v = VLayout(rt, spacing, new RectOffset());
            v.childAlignment = TextAnchor.UpperLeft;
            return rt;
        }

        RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            RectTransform rt = UiRect(objName, parent, true);
            // The layout group is fetched before the _fresh check, so a reused row is returned
            // unchanged.
            HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(rt.gameObject);
            if (!_fresh) return rt;
            h.spacing = spacing; h.childAlignment = align;
            h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = false; h.childForceExpandHeight = false;
            return rt;
        }

        /// <summary>Plain rounded colored layout cell; w/h &gt; 0 pin the cell size.</summary>
        Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
        {
            RectTransform rt = UiRect(objName, parent, true);
            Image im = Get<Image>(rt.gameObject);
            if (!_fresh) return im;
            // The radius is floored at 1, so the multiplier never exceeds 32. A radius of 8 gives
            // 4, and 0 or less is treated as 1.
            im.sprite = Round; im.type = Image.Type.Sliced; im.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius);
            im.color = c; im.raycastTarget = false;
            LayoutElement le = Get<LayoutElement>(rt.gameObject);
            // A width or height of zero or less leaves that dimension to the layout.
            if (w > 0) le.minWidth = le.preferredWidth = w;
            if (h > 0) le.minHeight = le.preferredHeight = h;
            return im;
        }

        /// <summary>White anti-aliased rounded rect (corner radius r px, 2px margin); stroke &gt; 0
        /// keeps only a ring of that width.</summary>
        static Texture2D RoundTexture(int r, float stroke)
        {
            // The side is 2r + 4, so a 2 px margin surrounds the rounded rect. For r = 16, W = 36,
            // c = 18 and c − r = 2, which gives a straight edge ±2 px around the centre plus a 16
            // px corner.
            int W = r * 2 + 4; Texture2D t = new Texture2D(W, W, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp; t.filterMode = FilterMode.Bilinear; t.name = "IsoRound";
            Color[] px = new Color[W * W];
            float c = W * 0.5f;
            for (int y = 0; y < W; y++)
                for (int x = 0; x < W; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - c) - (c - r), dy = Mathf.Abs(y + 0.5f - c) - (c - r);
                    // This is the signed distance to a rounded box: positive outside, negative
                    // inside and zero on the edge, measured from the pixel centre.
                    float dist = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0)) + Mathf.Min(Mathf.Max(dx, dy), 0) - r;
                    // Coverage fades across about one pixel around the edge. Distance −0.5 gives
                    // alpha 1, 0 gives 0.5 and +0.5 gives 0.
                    float cov = Mathf.Clamp01(0.5f - dist);
                    // The second factor removes the interior deeper than the stroke width. With
                    // stroke 2, a pixel at distance −1 keeps full alpha, while one at −3 gets 0.5
                    // − 3 + 2 < 0 and becomes transparent.
                    if (stroke > 0f) cov *= Mathf.Clamp01(0.5f + dist + stroke);
                    px[y * W + x] = new Color(1f, 1f, 1f, cov);
                }
            // The texture is built without mipmaps and stays readable after Apply.
            t.SetPixels(px); t.Apply(false, false);
            return t;
        }

        /// <summary>68px rounded rect (32px radius) bevel: a white highlight over the top half and a
        /// dark shade over the bottom half, both fading inward from the edge.</summary>
        static Texture2D BevelTexture()
        {
            const int W = 68; Texture2D t = new Texture2D(W, W, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp; t.filterMode = FilterMode.Bilinear; t.name = "IsoBevel";
            Color[] px = new Color[W * W];
            // Same 2 px margin layout as RoundTexture, here with r = 32 and c = 34.
            const float r = 32f, c = W / 2f;
            for (int y = 0; y < W; y++)
                for (int x = 0; x < W; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - c) - (c - r), dy = Mathf.Abs(y + 0.5f - c) - (c - r);
                    float dist = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0)) + Mathf.Min(Mathf.Max(dx, dy), 0) - r;
                    float cov = Mathf.Clamp01(0.5f - dist);                    // AA rim
                    float inset = Mathf.Max(0, -dist);                         // how deep inside the rounded rect
                    // Rows above the centre give positive h, up to 1 at the top edge, and rows
                    // below give negative h. SmoothStep on h later fades each effect to zero at
                    // the midline.
                    float h = Mathf.Clamp((y + 0.5f - c) / r, -1f, 1f);        // sign: top +, bottom -
                    Color col;
                    if (h > 0f)
                    {
                        // The highlight mixes a sharp rim term with a wider soft term. At the edge
                        // alpha is 0.34 + 0.08 = 0.42, and 3.5 px inside it is about 0.125 + 0.062
                        // ≈ 0.19.
                        float a = 0.34f * Mathf.Exp(-inset / 3.5f) + 0.08f * Mathf.Exp(-inset / 14f);
                        col = new Color(1f, 1f, 1f, a * Mathf.SmoothStep(0f, 1f, h) * cov);
                    }
                    else
                    {
                        // The shade starts at 0.40 at the edge and drops to about 0.15 five pixels
                        // in. Its colour is near-black with a slight blue tint.
                        float a = 0.40f * Mathf.Exp(-inset / 5f);
                        col = new Color(0f, 0.010f, 0.050f, a * Mathf.SmoothStep(0f, 1f, -h) * cov);
                    }
                    px[y * W + x] = col;
                }
            t.SetPixels(px); t.Apply(false, false);
            return t;
        }

        /// <summary>Rounded-rect glow: a white wash inside a 14px-radius rounded rect, fading from left to right.</summary>
        static Texture2D CardGlowTexture()
        {
            const int W = 256, H = 64;
            Texture2D t = new Texture2D(W, H, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp; t.filterMode = FilterMode.Bilinear; t.name = "IsoCardGlow";
            Color[] px = new Color[W * H];
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    // The same rounded-box distance, now for a 256×64 rectangle with a fixed 14 px
                    // corner radius and no margin.
                    float dx = Mathf.Abs(x + 0.5f - W / 2f) - (W / 2f - 14), dy = Mathf.Abs(y + 0.5f - H / 2f) - (H / 2f - 14);
                    float dist = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0)) + Mathf.Min(Mathf.Max(dx, dy), 0) - 14f;
                    float cov = Mathf.Clamp01(0.5f - dist);
                    // The horizontal falloff goes from 1 at x = 0 to 0 at x = 255. At mid-width it
                    // is 0.5^1.6 ≈ 0.33, so the wash is concentrated on the left.
                    float k = Mathf.Pow(1f - x / (float)(W - 1), 1.6f);
                    // Peak alpha is capped at 0.32 before the coverage and falloff factors are
                    // applied.
                    px[y * W + x] = new Color(1f, 1f, 1f, cov * k * 0.32f);
                }
            t.SetPixels(px); t.Apply(false, false);
            return t;
        }

        /// <summary>Rounded "− label/value +" panel; the caller sets the readout through Stepper.value.</summary>
        Stepper MakeStepper(Transform parent, string label, UnityEngine.Events.UnityAction dec, UnityEngine.Events.UnityAction inc)
        {
            RectTransform rt = UiRect("Stepper", parent, true);
            Image im = Get<Image>(rt.gameObject);
            if (_fresh)
            {
                // A multiplier of 32 / 12 gives the panel a 12 px corner radius, matching the 12
                // px stroke added below.
                im.sprite = Round; im.type = Image.Type.Sliced; im.pixelsPerUnitMultiplier = 32f / 12f;
                im.color = CPanelCard;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(rt.gameObject);
                h.padding = new RectOffset(8, 8, 8, 8); h.spacing = 8f; h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(im, 1);
            }
            // StrokeChild, the pills and the labels are called on every pass. On a reuse pass each
            // one finds its existing child and skips styling.
            StrokeChild(rt, CRim, 12f);

            Pill minus = MakePill(rt, "−", 1, dec, 26f);
            SizeButton(minus, 54f, 50f);

            RectTransform labels = VBox(rt, 0f, "Value Column");
            // The flexible value column takes the width left between the two fixed-size buttons
            // and centres its label and value.
            if (_fresh) { Flex(labels.gameObject, 1f); labels.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter; }
            TextMeshProUGUI l = Txt(labels, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
            if (_fresh) l.lineSpacing = 0f;
            // The "0" is only a placeholder; the returned Stepper exposes this label so the caller
            // can write the live value.
            TextMeshProUGUI v = Txt(labels, "0", 27f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
            if (_fresh) v.lineSpacing = 0f;

            Pill plus = MakePill(rt, "+", 1, inc, 26f);
            SizeButton(plus, 54f, 50f);

            // The minus and plus pills are returned so callers can reach their buttons. The dec
            // and inc callbacks are already wired through MakePill.
            return new Stepper { value = v, minus = minus, plus = plus };
        }

        static void SizeButton(Pill p, float w, float h)
        {
            // A missing pill or button is ignored, so a failed pill build does not throw here.
            if (p == null || !p.button) return;
            LayoutElement le = Get<LayoutElement>(p.button.gameObject);
            // Fixed min and preferred sizes plus zero flexible width make the button exactly w ×
            // h, whatever space the row has.
            le.minWidth = le.preferredWidth = w; le.minHeight = le.preferredHeight = h; le.flexibleWidth = 0;
        }

        /// <summary>Rounded slider: translucent track, colored fill and a white handle with a drop shadow
        /// and a fill-colored rim; whole-number steps.</summary>
        Slider MakeSlider(Transform parent, string objName, float min, float max, Color fill, UnityEngine.Events.UnityAction<float> onChange)
        {
            RectTransform host = UiRect(objName, parent, true);
            // Whether this is a first build is captured once and then used for both the host
            // height and the Slider setup.
            bool built = _fresh;
            if (built) { LayoutElement le = Get<LayoutElement>(host.gameObject); le.minHeight = le.preferredHeight = 40f; }

            RectTransform bg = UiRect("Background", host, true);
            Image track = Get<Image>(bg.gameObject);
            if (_fresh)
            {
                bg.anchorMin = new Vector2(0, 0.5f); bg.anchorMax = new Vector2(1, 0.5f); bg.pivot = new Vector2(0.5f, 0.5f);
                bg.sizeDelta = new Vector2(0, 12f); bg.anchoredPosition = Vector2.zero;
                track.sprite = Round; track.type = Image.Type.Sliced; track.pixelsPerUnitMultiplier = 32f / 6f;
                track.color = new Color(1, 1, 1, 0.12f);
            }
            RectTransform fillArea = UiRect("Fill Area", host, true);
            // The fill area is 14 px narrower and shifted 7 px left, so its left edge stays at the
            // track start and its right edge stops 14 px early. This leaves room for the fill's
            // own 14 px width.
            if (_fresh) { fillArea.anchorMin = new Vector2(0, 0.5f); fillArea.anchorMax = new Vector2(1, 0.5f); fillArea.pivot = new Vector2(0.5f, 0.5f); fillArea.sizeDelta = new Vector2(-14, 12f); fillArea.anchoredPosition = new Vector2(-7, 0); }
            RectTransform fillR = UiRect("Fill", fillArea, true);
            Image im = Get<Image>(fillR.gameObject);
            if (_fresh)
            {
                fillR.sizeDelta = new Vector2(14, 0f);
                im.sprite = Round; im.type = Image.Type.Sliced; im.pixelsPerUnitMultiplier = 32f / 6f;
                im.color = fill; im.raycastTarget = false;
            }

            RectTransform slideArea = UiRect("Handle Slide Area", host, true);
            // The handle travels inside 14 px insets, half of its 28 px width, so at either end it
            // stays within the track.
            if (_fresh) Stretch(slideArea, 14, 0, 14, 0);
            RectTransform hRT = UiRect("Handle", slideArea, true);
            Image hIm = Get<Image>(hRT.gameObject);
            if (_fresh)
            {
                hRT.sizeDelta = new Vector2(28, 0f);
                hIm.sprite = Round; hIm.color = Color.white;
                // The Shadow is added directly and only on a fresh build, so reuse does not stack
                // extra shadows.
                Shadow sh = hIm.gameObject.AddComponent<Shadow>();
                sh.effectColor = CDrop; sh.effectDistance = new Vector2(0, -2);
            }
            if (_fresh)
            {
                // handle rim in the fill colour
                StrokeChild(hRT, fill, 14f);
            }

            Slider s = Get<Slider>(host.gameObject);
            if (built)
            {
                s.fillRect = fillR; s.handleRect = hRT; s.targetGraphic = hIm;
                // Whole-number mode makes the value snap to integers between min and max.
                s.direction = Slider.Direction.LeftToRight; s.minValue = min; s.maxValue = max; s.wholeNumbers = true;
                // With navigation off, keyboard or gamepad focus moves never change this slider's
                // value.
                s.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener is added on every call, including reuse of an existing slider, not only
            // on a fresh build.
            s.onValueChanged.AddListener(onChange);
            return s;
        }

        /// <summary>Nuclide notation: mass number over atomic number beside the element symbol.</summary>
        Notation MakeNotation(Transform parent, float size)
        {
            RectTransform row = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            // The negative spacing pulls the two number lines together. For size 50 the spacing is
            // −6 and each number is drawn at 21.
            RectTransform left = VBox(row, -size * 0.12f, "Numbers");
            if (_fresh) left.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            TextMeshProUGUI a = Txt(left, "1", size * 0.42f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Mass Number");
            TextMeshProUGUI z = Txt(left, "1", size * 0.42f, CProton, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Atomic Number");
            TextMeshProUGUI sym = Txt(row, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
            // Zero line spacing and no wrapping keep each number and the symbol on one tight line,
            // so the stacked pair lines up beside the symbol.
            if (_fresh) { a.lineSpacing = z.lineSpacing = sym.lineSpacing = 0f; a.textWrappingMode = z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Notation { a = a, z = z, sym = sym };
        }

        /// <summary>Updates a notation in place.</summary>
        static void SetNotation(Notation n, int z, int a, string sym)
        {
            // A null notation or any missing label is skipped, so a partly built notation can
            // still be updated.
            if (n == null) return;
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }

        /// <summary>One rounded fact chip: muted label above a bold colored value; chips share the row width.</summary>
        Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            RectTransform chip = UiRect("Fact", parent, true);
            Image im = Get<Image>(chip.gameObject);
            if (_fresh)
            {
                im.sprite = Round; im.type = Image.Type.Sliced; im.pixelsPerUnitMultiplier = 32f / 10f;
                im.color = new Color(1, 1, 1, 0.05f); im.raycastTarget = false;
                VLayout(chip, 2f, new RectOffset(10, 8, 8, 8)).childAlignment = TextAnchor.UpperLeft;
                // Flex makes sibling chips in a row split the width by their flexible weights, all
                // 1 here.
                Flex(chip.gameObject, 1f);
            }
            StrokeChild(chip, CRim, 10f);
            TextMeshProUGUI l = Txt(chip, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            // Label spacing is also rewritten when _upgrade is set, which restyles labels of an
            // existing hierarchy.
            if (_fresh || _upgrade) l.lineSpacing = 6f;
            // The label text is set again after Txt, because Txt returns early on reuse and would
            // otherwise keep the old label.
            l.text = P(label);
            // The value starts empty; callers fill it through the returned Fact.value.
            TextMeshProUGUI v = Txt(chip, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh) { v.lineSpacing = 0f; v.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Fact { value = v };
        }

        /// <summary>Flowing row of count pills; a click reports the pill's index.</summary>
        List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size, System.Action<int> click)
        {
            RectTransform row = Flow(parent, 7, 7, objName);
            List<Pill> l = new List<Pill>();
            for (int i = 0; i < count; i++)
            {
                // Copying the loop counter gives each lambda its own index; capturing i directly
                // would make every pill report the same value.
                int idx = i;
                // Pills are created with empty captions, so callers label them afterward. A count
                // of zero yields an empty list and an empty flow.
                l.Add(MakePill(row, "", style, () => click(idx), size));
            }
            return l;
        }

        /// <summary>Large bold label with tight line spacing.</summary>
        TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            TextMeshProUGUI t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }

        /// <summary>Soft accent card holding one info line.</summary>
        RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            // Card and InfoText build the panel and its text; the text label is handed back
            // through the out parameter for later updates.
            RectTransform r = Card(parent, "Note Card", CAccentSoft, 12f, new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(r, "", 18f, CInk, "Note");
            return r;
        }

        /// <summary>0.618 → "0.618" with a region-proof dot, up to four decimals, no trailing zeros.</summary>
        static string Pct(double v) => v.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
        #endregion

        static int TabCount => MineralContent.PartObjects.Length;
        public static string[] PartObjects => MineralContent.PartObjects;
        public static string[] PartLabels => MineralContent.PartLabels;

        /// <summary>
        /// The topic table is built by Topics on first access and cached in _table; later reads
        /// just index it with Part.
        /// </summary>
        Topic T { get { if (_table == null) _table = Topics(); return _table[Part]; } }

        // ================================================= auto-rig roster ====
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Hook()
        {
            // Removing before adding keeps a repeated call from registering OnSceneLoaded twice.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
            // Scenes already loaded when the hook runs are passed straight to Attach, while later
            // loads reach it through OnSceneLoaded.
            for (int s = 0; s < UnityEngine.SceneManagement.SceneManager.sceneCount; s++)
                Attach(UnityEngine.SceneManagement.SceneManager.GetSceneAt(s));
        }
    }
}
