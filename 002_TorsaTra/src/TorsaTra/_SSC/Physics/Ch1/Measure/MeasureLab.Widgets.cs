/*
 * Builds and reuses the lab's uGUI widgets, generates the rounded, bevel and glow textures
 * procedurally, and attaches the component to matching scene objects. Each builder gets its named
 * child through UiRect and reads the shared _fresh flag right after that call. It applies styling
 * and layout only when _fresh is set, so a later build reuses the existing hierarchy and keeps its
 * settings. Several builders store their own flag back into _fresh before returning, so the
 * caller's next `if (_fresh)` refers to the box just made. A static hook runs after scene load,
 * adds MeasureLab to each recognised part, and sets its part index. The lifecycle methods then
 * sync that index, build the UI and open a tab, in that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using Script.NewInputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    public partial class MeasureLab : MonoBehaviour
    {
        /// <summary>
        /// Adds a "Stroke" child that fills the parent and is ignored by layout. The multiplier
        /// 32/radius sizes the sliced border: radius 12 gives about 2.67. An existing stroke is
        /// returned untouched.
        /// </summary>
        private UnityEngine.UI.Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            RectTransform r = UiRect("Stroke", parent);
            // The flag is copied at once because the later Get calls come before it is read.
            bool fresh = _fresh;
            UnityEngine.UI.Image im = Get<UnityEngine.UI.Image>(r.gameObject);
            if (!fresh) return im;
            Stretch(r, 0, 0, 0, 0);
            Get<LayoutElement>(r.gameObject).ignoreLayout = true;
            float ppu = 32f / radius;
            im.sprite = StrokeSprite(ppu);
            im.type = UnityEngine.UI.Image.Type.Sliced;
            im.pixelsPerUnitMultiplier = ppu;
            im.color = c;
            im.raycastTarget = false;
            return im;
        }

        /// <summary>
        /// Adds a fixed-height, non-clickable strip to a layout. An existing rule keeps its old
        /// height and colour.
        /// </summary>
        void Rule(Transform parent, Color c, float height)
        {
            RectTransform r = UiRect("Rule", parent);
            bool fresh = _fresh;
            LayoutElement le = Get<LayoutElement>(r.gameObject);
            UnityEngine.UI.Image im = Get<UnityEngine.UI.Image>(r.gameObject);
            if (!fresh) return;
            le.minHeight = le.preferredHeight = height;
            im.color = c;
            im.raycastTarget = false;
        }

        /// <summary>
        /// Turns host into a vertical-only scroll view of host, Viewport and Content, and returns
        /// Content so callers can add rows to it.
        /// </summary>
        RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            // This is read before Get<ScrollRect> adds the component, so it is true only on the
            // first call for this host.
            bool firstInit = !host.GetComponent<ScrollRect>();
            // The transparent Image gives the host a raycast target, so drags over empty space
            // still reach the ScrollRect.
            if (!host.GetComponent<Graphic>())
            {
                Image bg = host.gameObject.AddComponent<Image>();
                bg.color = new Color(0, 0, 0, 0);
            }
            sr = Get<ScrollRect>(host.gameObject);
            RectTransform viewport = UiRect("Viewport", host);
            bool freshView = _fresh;
            // RectMask2D clips the content to the viewport's rectangle.
            Get<RectMask2D>(viewport.gameObject);
            if (freshView) Stretch(viewport, 0, 0, 0, 0);
            RectTransform content = UiRect("Content", viewport);
            if (_fresh)
            {
                // Content is pinned to the top edge and stretched across the width. With its top
                // pivot, it grows downward as the ContentSizeFitter sets its height to its
                // children's preferred height.
                content.anchorMin = new Vector2(0, 1);
                content.anchorMax = new Vector2(1, 1);
                content.pivot = new Vector2(0.5f, 1);
                content.sizeDelta = Vector2.zero;
                content.anchoredPosition = Vector2.zero;
                VLayout(content, spacing, pad).childAlignment = TextAnchor.UpperLeft;
                Get<ContentSizeFitter>(content.gameObject).verticalFit =
                    ContentSizeFitter.FitMode.PreferredSize;
            }
            // Scroll settings are set only when the ScrollRect is new, so values changed on an
            // existing one survive rebuilds.
            if (firstInit)
            {
                sr.horizontal = false;
                sr.vertical = true;
                sr.movementType = ScrollRect.MovementType.Clamped;
                sr.inertia = true;
                sr.verticalScrollbar = null;
            }
            // Viewport and content are reassigned on every call, so the ScrollRect always points
            // at the current children.
            sr.viewport = viewport;
            sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);
            return content;
        }

        /// <summary>
        /// When transient is true, Make's fourth argument is false whatever keep says.
        /// </summary>
        private RectTransform UiRect(string objName, Transform parent, bool keep = true, bool transient = false)
        {
            return (RectTransform)Make(objName, parent, true, keep && !transient).transform;
        }

        /// <summary>
        /// Fills the parent, inset by the given margins. Right and top are negated onto offsetMax,
        /// so positive values always shrink inward: Stretch(rt, 10, 0, 10, 0) leaves 10 units free
        /// on each side.
        /// </summary>
        private static void Stretch(RectTransform rt, float l = 0f, float b = 0f, float r = 0f, float t = 0f)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(l, b);
            rt.offsetMax = new Vector2(-r, -t);
        }

        /// <summary>
        /// A preferred width of 0 makes the element's width come from its flexible share of the
        /// row. Two siblings with w = 1 and w = 2 split the spare width 1:2.
        /// </summary>
        static void Flex(GameObject go, float w = 1f)
        {
            LayoutElement le = Get<LayoutElement>(go);
            le.flexibleWidth = w;
            le.preferredWidth = 0;
        }


        /// <summary>
        /// Children are stretched to full width but keep their preferred heights, because height
        /// expansion is off.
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

        /// <summary>
        /// Column with no padding. It stores its own freshness back into _fresh for the caller.
        /// </summary>
        RectTransform VBox(Transform parent, float spacing, string objName = "Column")
        {
            RectTransform r = UiRect(objName, parent);
            bool fresh = _fresh;
            if (fresh) VLayout(r, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.UpperLeft;
            _fresh = fresh;
            return r;
        }

        /// <summary>
        /// Row whose children keep their preferred and flexible widths, because force-expand is
        /// off. Style is applied only on creation.
        /// </summary>
        RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row")
        {
            RectTransform r = UiRect(objName, parent);
            bool fresh = _fresh;
            HorizontalLayoutGroup g = Get<HorizontalLayoutGroup>(r.gameObject);
            if (fresh)
            {
                g.spacing = spacing;
                g.childAlignment = align;
                g.childControlWidth = g.childControlHeight = true;
                g.childForceExpandWidth = false;
                g.childForceExpandHeight = false;
            }
            _fresh = fresh;
            return r;
        }

        /// <summary>
        /// Rounded, non-clickable block. A w or h of 0 or less leaves that size to the layout. The
        /// radius is clamped to at least 1, so radius 8 gives a multiplier of 4.
        /// </summary>
        UnityEngine.UI.Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
        {
            RectTransform r = UiRect(objName, parent);
            bool fresh = _fresh;
            UnityEngine.UI.Image img = Get<UnityEngine.UI.Image>(r.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = UnityEngine.UI.Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / Mathf.Max(1, radius);
                img.color = c;
                img.raycastTarget = false;
                LayoutElement le = Get<LayoutElement>(r.gameObject);
                if (w > 0) le.minWidth = le.preferredWidth = w;
                if (h > 0) le.minHeight = le.preferredHeight = h;
            }
            _fresh = fresh;
            return img;
        }

        /// <summary>
        /// Draws a white rounded square n = 2r+4 pixels wide as a signed distance field, where d is
        /// negative inside. The shape's half-size (c-r)+r equals c, so it reaches the texture edge.
        /// With r = 32, n = 68: the pixel at (33,33) gets d = -33.5 and is opaque, while the edge
        /// pixel (67,34) gets d = -0.5 and alpha 1.
        /// </summary>
        static Texture2D RoundTexture(int r, float stroke)
        {
            int n = r * 2 + 4;
            Texture2D tex = new(n, n, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoRound",
            };
            Color[] px = new Color[n * n];
            float c = n * 0.5f;
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    float dx = Mathf.Abs(x + .5f - c) - (c - r);
                    float dy = Mathf.Abs(y + .5f - c) - (c - r);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0)) +
                              Mathf.Min(Mathf.Max(dx, dy), 0) - r;
                    // Alpha ramps from 1 to 0 as d goes from -0.5 to 0.5, giving one pixel of
                    // antialiasing.
                    float aa = Mathf.Clamp01(.5f - d);
                    // A positive stroke also fades pixels deeper than stroke past the edge, so
                    // only a ring is left. With stroke 2, the centre pixel's factor is
                    // clamp01(0.5-33.5+2) = 0, so it is transparent.
                    if (stroke > 0) aa *= Mathf.Clamp01(.5f + d + stroke);
                    px[y * n + x] = new Color(1, 1, 1, aa);
                }
            }

            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Uses the same 68-pixel shape as RoundTexture with r = 32. The upper half gets a white
        /// highlight that fades inward from the edge, and the lower half gets a dark shadow.
        /// SetPixels rows run bottom to top, so positive up means the upper half.
        /// </summary>
        static Texture2D BevelTexture()
        {
            const int n = 68;
            const float o = 34f;
            Texture2D tex = new(n, n, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoBevel",
            };
            Color[] px = new Color[n * n];
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    float dx = Mathf.Abs(x + .5f - o) - (o - 32);
                    float dy = Mathf.Abs(y + .5f - o) - (o - 32);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0)) +
                              Mathf.Min(Mathf.Max(dx, dy), 0) - 32;
                    float aa = Mathf.Clamp01(.5f - d);
                    // inner is the distance inside the edge, and it is 0 outside the shape.
                    float inner = Mathf.Max(0f, -d);
                    float up = Mathf.Clamp((y + .5f - o) / 32f, -1, 1);
                    Color c;
                    if (up > 0)
                    {
                        // For the top edge pixel at x = 33, inner is about 0.5. That gives
                        // strength 0.34·e^(-0.14) + 0.08·e^(-0.04) ≈ 0.37, and since up is 1, the
                        // alpha is about 0.37.
                        float strength = .34f * Mathf.Exp(-inner / 3.5f) + .08f * Mathf.Exp(-inner / 14f);
                        // SmoothStep on up fades both tints to zero at the vertical middle.
                        c = new Color(1, 1, 1, strength * Mathf.SmoothStep(0, 1, up) * aa);
                    }
                    else
                    {
                        float strength = .4f * Mathf.Exp(-inner / 5f);
                        c = new Color(0f, .01f, .05f, strength * Mathf.SmoothStep(0, 1, -up) * aa);
                    }

                    px[y * n + x] = c;
                }
            }

            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Draws a 256×64 rounded rectangle centred at (128, 32). Its half-extents are 114+14 and
        /// 18+14, so it touches every edge, and its corner radius is 14.
        /// </summary>
        static Texture2D CardGlowTexture()
        {
            const int w = 256, n = 64;
            Texture2D tex = new(w, n, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "IsoCardGlow",
            };
            Color[] px = new Color[w * n];
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    float dx = Mathf.Abs(x + .5f - 128) - (114);
                    float dy = Mathf.Abs(y + .5f - 32) - (18);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0) * Mathf.Max(dx, 0) + Mathf.Max(dy, 0) * Mathf.Max(dy, 0)) +
                              Mathf.Min(Mathf.Max(dx, dy), 0) - 14;
                    float aa = Mathf.Clamp01(.5f - d);
                    // Alpha falls off from left to right: x = 0 gives 0.32, x = 128 gives about
                    // 0.32·0.33 ≈ 0.10, and x = 255 gives 0.
                    float falloff = Mathf.Pow(1f - x / (float)(w - 1), 1.6f);
                    px[y * w + x] = new Color(1, 1, 1, aa * falloff * 0.32f);
                }
            }

            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Builds a rounded panel laid out as minus pill, label-over-value column, plus pill. It
        /// returns the value text and both pills. The value text starts at "0".
        /// </summary>
        Stepper MakeStepper(Transform parent, string label, UnityAction dec, UnityAction inc)
        {
            RectTransform r = UiRect("Stepper", parent);
            bool fresh = _fresh;
            Image bg = Get<Image>(r.gameObject);
            if (fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 32f / 12f;
                bg.color = CPanelCard;
                HorizontalLayoutGroup g = Get<HorizontalLayoutGroup>(r.gameObject);
                g.padding = new RectOffset(8, 8, 8, 8);
                g.spacing = 8;
                g.childAlignment = TextAnchor.MiddleCenter;
                g.childControlWidth = g.childControlHeight = true;
                g.childForceExpandWidth = g.childForceExpandHeight = false;
                Depth(bg, 1);
            }

            // The stroke radius 12 matches the background's multiplier of 32/12, so the rim
            // follows the same corners.
            StrokeChild(r, CRim, 12);
            Pill minus = MakePill(r, "−", 1, dec, 26f);
            // Button sizes are applied on every call, not only when the pill is fresh.
            SizeButton(minus, 54, 50);
            RectTransform col = VBox(r, 0, "Value Column");
            // Here _fresh is the column's own flag, which VBox restored before returning.
            if (_fresh)
            {
                Flex(col.gameObject, 1);
                col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            }

            TextMeshProUGUI unitT = Txt(col, label, 16, CMuted, FontStyles.Normal, TextAlignmentOptions.Center,
                "Label");
            // This check reads the flag as the preceding Txt call left it.
            if (_fresh) unitT.lineSpacing = 0;
            TextMeshProUGUI value = Txt(col, "0", 27, CInk, FontStyles.Bold, TextAlignmentOptions.Center,
                "Value");
            if (_fresh) value.lineSpacing = 0;
            Pill plus = MakePill(r, "+", 1, inc, 26f);
            SizeButton(plus, 54, 50);
            return new Stepper { value = value, minus = minus, plus = plus };
        }

        /// <summary>
        /// Fixes the button at w×h and stops it from growing. Does nothing when the pill or its
        /// button is missing.
        /// </summary>
        static void SizeButton(Pill p, float w, float h)
        {
            if (p == null || !p.button) return;
            LayoutElement le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            le.flexibleWidth = 0;
        }

        /// <summary>
        /// Builds the standard slider hierarchy: a 40-high root holding Background, Fill Area/Fill
        /// and Handle Slide Area/Handle. Each part is styled only when it is first created.
        /// </summary>
        Slider MakeSlider(Transform parent, string objName, float min, float max, Color fill,
            UnityAction<float> onChange)
        {
            RectTransform r = UiRect(objName, parent);
            bool fresh = _fresh;
            if (fresh)
            {
                LayoutElement le = Get<LayoutElement>(r.gameObject);
                le.minHeight = le.preferredHeight = 40f;
            }

            RectTransform track = UiRect("Background", r);
            bool freshTrack = _fresh;
            Image trackImg = Get<Image>(track.gameObject);
            if (freshTrack)
            {
                track.anchorMin = new Vector2(0, 0.5f);
                track.anchorMax = new Vector2(1, 0.5f);
                track.pivot = new Vector2(0.5f, 0.5f);
                // The track is 12 units tall, centred vertically, and spans the full width.
                track.sizeDelta = new Vector2(0, 12);
                track.anchoredPosition = Vector2.zero;
                trackImg.sprite = Round;
                trackImg.type = Image.Type.Sliced;
                trackImg.pixelsPerUnitMultiplier = 32f / 6f;
                trackImg.color = new Color(1, 1, 1, .12f);
            }

            RectTransform fillArea = UiRect("Fill Area", r);
            if (_fresh)
            {
                fillArea.anchorMin = new Vector2(0, 0.5f);
                fillArea.anchorMax = new Vector2(1, 0.5f);
                fillArea.pivot = new Vector2(0.5f, 0.5f);
                // A width of -14 with an x offset of -7 keeps the left edge at 0 and insets the
                // right edge by 14.
                fillArea.sizeDelta = new Vector2(-14, 12);
                fillArea.anchoredPosition = new Vector2(-7, 0);
            }

            RectTransform fillRt = UiRect("Fill", fillArea);
            bool freshFill = _fresh;
            Image fillImg = Get<Image>(fillRt.gameObject);
            if (freshFill)
            {
                // The slider drives the fill's anchors from its value, and this sizeDelta widens
                // the fill past them by ActionPad.
                fillRt.sizeDelta = new Vector2(ActionPad, 0);
                fillImg.sprite = Round;
                fillImg.type = Image.Type.Sliced;
                fillImg.pixelsPerUnitMultiplier = 32f / 6f;
                fillImg.color = fill;
                fillImg.raycastTarget = false;
            }


            RectTransform sa = UiRect("Handle Slide Area", r);
            if (_fresh)
            {
                Stretch(sa, ActionPad, 0, ActionPad, 0);
            }

            RectTransform hr = UiRect("Handle", sa);
            bool freshH = _fresh;
            Image hi = Get<Image>(hr.gameObject);
            if (freshH)
            {
                hr.sizeDelta = new Vector2(28, 0);
                hi.sprite = Round;
                hi.color = Color.white;
                // The Shadow is added only on creation, because AddComponent on a reused handle
                // would stack another Shadow each time.
                Shadow sh = hi.gameObject.AddComponent<Shadow>();
                sh.effectColor = CDrop;
                sh.effectDistance = new Vector2(0, -2);
            }

            if (freshH)
            {
                StrokeChild(hr, fill, ActionPad);
            }

            Slider s = Get<Slider>(r.gameObject);
            // Range, whole-number steps and wiring are set only when the root is fresh, so an
            // existing slider keeps its range.
            if (fresh)
            {
                s.fillRect = fillRt;
                s.handleRect = hr;
                s.targetGraphic = hi;
                s.direction = Slider.Direction.LeftToRight;
                s.minValue = min;
                s.maxValue = max;
                s.wholeNumbers = true;
                // Navigation None keeps keyboard or gamepad focus from moving onto the slider.
                s.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            // The listener is replaced rather than added, so repeated builds leave exactly this
            // callback.
            s.onValueChanged.RemoveAllListeners();
            s.onValueChanged.AddListener(onChange);
            return s;
        }

        /// <summary>
        /// Lays out nuclide notation: mass number above atomic number, both right-aligned, then the
        /// symbol. The numbers are 0.42 of size, and the negative spacing pulls them together. With
        /// size 50, the numbers are 21 and the spacing is -6.
        /// </summary>
        Notation MakeNotation(Transform parent, float size)
        {
            RectTransform box = HBox(parent, 3, TextAnchor.MiddleCenter, "Notation");
            RectTransform col = VBox(box, -size * .12f, "Numbers");
            if (_fresh) col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            TextMeshProUGUI a = Txt(col, "1", size * .42f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight,
                "Mass Number");
            TextMeshProUGUI z = Txt(col, "1", size * .42f, CProton, FontStyles.Bold, TextAlignmentOptions.MidlineRight,
                "Atomic Number");
            TextMeshProUGUI sym = Txt(box, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft,
                "Symbol");
            if (_fresh)
            {
                a.lineSpacing = z.lineSpacing = sym.lineSpacing = 0;
                a.textWrappingMode = z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap;
            }

            return new Notation { a = a, z = z, sym = sym };
        }

        /// <summary>
        /// Takes z before a. Each text is written only if it exists, and a null notation is
        /// ignored.
        /// </summary>
        static void SetNotation(Notation n, int z, int a, string sym)
        {
            if (n == null) return;
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }

        /// <summary>
        /// Translucent card with a muted label over a bold value that does not wrap. The value
        /// starts empty.
        /// </summary>
        Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            RectTransform r = UiRect("Fact", parent);
            bool fresh = _fresh;
            Image img = Get<Image>(r.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / 10f;
                img.color = new Color(1, 1, 1, .05f);
                img.raycastTarget = false;
                VLayout(r, 2, new RectOffset(10, 8, 8, 8)).childAlignment = TextAnchor.UpperLeft;
                Flex(r.gameObject, 1);
            }

            StrokeChild(r, CRim, ActionGap);
            TextMeshProUGUI wordT = Txt(r, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft,
                "Label");
            // _upgrade also allows the label's line spacing to be reapplied on objects that
            // already exist.
            if (_fresh || _upgrade) wordT.lineSpacing = 6;
            // The label text is rewritten on every call, so a changed label reaches an existing
            // card.
            wordT.text = P(label);
            TextMeshProUGUI value = Txt(r, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft,
                "Value");
            if (_fresh)
            {
                value.lineSpacing = 0;
                value.textWrappingMode = TextWrappingModes.NoWrap;
            }

            return new Fact { value = value };
        }

        /// <summary>
        /// Creates count empty pills in a wrapping flow with spacing 7. Clicking one calls click
        /// with that pill's index.
        /// </summary>
        List<Pill> PillFlow(Transform parent, string objName, int count, int style,
            float size, Action<int> click)
        {
            RectTransform box = Flow(parent, 7, 7, objName);
            List<Pill> ps = new();
            for (int i = 0; i < count; i++)
            {
                // A per-iteration copy is needed because a for loop's i is shared. Without it,
                // every lambda would pass count.
                int idx = i;
                ps.Add(MakePill(box, "", style, () => click(idx), size));
            }

            return ps;
        }

        TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            TextMeshProUGUI t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 4;
            return t;
        }

        /// <summary>
        /// Note card whose text is returned through the out parameter.
        /// </summary>
        RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            RectTransform r = Card(parent, "Note Card", CAccentSoft, 12, new RectOffset(14, 14, 12, 14), 6);
            text = InfoText(r, "", 18, CInk, "Note");
            return r;
        }

        /// <summary>
        /// Uses invariant culture, so the decimal point is always '.'. It keeps up to four decimals
        /// and drops trailing zeros: 0.125 gives "0.125" and 2 gives "2".
        /// </summary>
        static string Pct(double v) => v.ToString("0.####", CultureInfo.InvariantCulture);

        public static string[] PartLabels => MeasureContent.PartLabels;

        /// <summary>
        /// This runs once after the first scene loads, so scenes already open are attached here and
        /// later loads are attached through sceneLoaded.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Hook()
        {
            // Unsubscribing first means the handler is never registered twice.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            for (int i = 0; i < SceneManager.sceneCount; i++) Attach(SceneManager.GetSceneAt(i));
        }

        /// <summary>
        /// Returns the index of the trimmed object name in PartObjects, but only if it has a direct
        /// child named "Target". Returns -1 otherwise.
        /// </summary>
        public static int PartOf(Transform t)
        {
            if (!t || !t.Find("Target")) return -1;
            return Array.IndexOf(PartObjects, t.name.Trim());
        }

        static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Attach(scene);
        }

        /// <summary>
        /// Scans every transform in the scene, including inactive ones. It adds a MeasureLab to
        /// each recognised part that lacks one and sets its part index.
        /// </summary>
        static void Attach(Scene scene)
        {
            if (!scene.isLoaded) return;
            foreach (GameObject g in scene.GetRootGameObjects())
            foreach (Transform tr in g.GetComponentsInChildren<Transform>(true))
            {
                int ix = PartOf(tr);
                if (ix < 0 || tr.GetComponent<MeasureLab>()) continue;
                MeasureLab ml = tr.gameObject.AddComponent<MeasureLab>();
                ml.part = ix;
            }
        }

        /// <summary>
        /// Caches Camera.main, and looks it up again when the cached camera is destroyed or
        /// inactive.
        /// </summary>
        Camera Cam
        {
            get
            {
                if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main;
                return _cam;
            }
        }

        /// <summary>
        /// In play mode, a CameraPanner on the same object orbits around the screen centre when
        /// orbitAroundTarget is set.
        /// </summary>
        void Awake()
        {
            if (!Application.isPlaying) return;
            CameraPanner pan = GetComponent<CameraPanner>();
            if (pan && orbitAroundTarget) pan.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
        }

        void OnEnable()
        {
            // The part must be synced before building, because the build and tab depend on it.
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        /// <summary>
        /// Keeps the current part when this object's name does not match a part.
        /// </summary>
        void SyncPart()
        {
            int p = PartOf(transform);
            if (p >= 0) part = p;
        }

        /// <summary>
        /// Repeats OnEnable's steps, but only outside play mode, and only while the object still
        /// exists and is active.
        /// </summary>
        void DeferredEnable()
        {
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        /// <summary>
        /// Runs only in play mode once the UI exists. It ends any drag and hides the magnifier,
        /// flash and result overlays.
        /// </summary>
        void OnDisable()
        {
            if (!_uiRoot || !Application.isPlaying) return;
            EndDrag();
            HideMagnifier();
            HideFlash();
            HideResult();
        }

        /// <summary>
        /// Destroys every object in _owned and clears _built, so a later EnsureBuilt would rebuild.
        /// </summary>
        void OnDestroy()
        {
            foreach (UnityEngine.Object o in _owned)
                if (o) Zap(o);
            _owned.Clear();
            _built = false;
        }

        /// <summary>
        /// DestroyImmediate is used outside play mode because Destroy cannot be used in edit mode.
        /// </summary>
        static void Zap(UnityEngine.Object o)
        {
            if (!o) return;
            if (Application.isPlaying) Destroy(o);
            else DestroyImmediate(o);
        }

        /// <summary>
        /// Keeps an already assigned font. Otherwise it takes the first loaded TMP font whose name
        /// contains the given text, and leaves banglaFont unset if none matches.
        /// </summary>
        void ResolveFont()
        {
            if (banglaFont) return;
            foreach (TMP_FontAsset font in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                if (!font || !font.name.Contains("SUTOM")) continue;
                banglaFont = font;
                break;
            }
        }
    }
}
