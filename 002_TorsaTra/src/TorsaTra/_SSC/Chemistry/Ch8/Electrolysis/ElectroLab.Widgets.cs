/*
 * Builds the lab's information widgets (headers, numbered point cards, example cards, section
 * headers, flow rows, rules and a smooth-scroll column), draws rounded and bevelled sprite
 * textures in code, and sets up the 3D uses stage. Almost every widget helper creates or reuses an
 * object through UiRect and then reads the shared _fresh flag. Styling and layout are written only
 * when that flag is set, so a reused object keeps its earlier state. Helpers nest: Txt, HBox, VBox
 * and StrokeChild are the building blocks for the larger cards. BuildUsStage fills four parallel
 * speck lists that ClearUsRefs empties together.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    public partial class ElectroLab : MonoBehaviour
    {
        /// <summary>
        /// Stacks an eyebrow line, a row holding a small tag, and a title. Each `if (_fresh)` reads
        /// the flag left by the call just before it, so each check covers only the element created
        /// by that call.
        /// </summary>
        void InfoHeader(Transform parent, string eyebrow, string tag, string title)
        {
            RectTransform h = UiRect("Info Header", parent);
            if (_fresh) VLayout(h, 6f, new RectOffset(4, 4, 6, 2)).childAlignment = TextAnchor.UpperLeft;
            TextMeshProUGUI e = Txt(h, eyebrow, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh) e.lineSpacing = 0f;
            RectTransform top = HBox(h, 8f, TextAnchor.MiddleLeft, "Top");
            SmallTag(top, tag, CMuted, new Color(1, 1, 1, 0.07f));
            TextMeshProUGUI t = Txt(h, title, 27f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            if (_fresh) t.lineSpacing = 18f;
        }

        /// <summary>
        /// Adds one card per item, each with a round number badge and the item text. An empty array
        /// adds nothing.
        /// </summary>
        void PointCards(Transform parent, string[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                RectTransform card = UiRect("Point Card", parent);
                // Copied right after UiRect so the card's styling check depends on the card alone,
                // not on the stroke and badge objects created later in the loop.
                bool cardFresh = _fresh;
                Image bg = Get<Image>(card.gameObject);
                if (cardFresh)
                {
                    // 768/288 ≈ 2.667, which equals the 32/12 that StrokeChild computes for the
                    // radius-12 outline below, so the fill and the outline get the same corner
                    // size.
                    bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 768f / 288f;
                    bg.color = CInfoCard;
                    HorizontalLayoutGroup L2 = Get<HorizontalLayoutGroup>(card.gameObject);
                    L2.padding = new RectOffset(12, 14, 12, 12); L2.spacing = 12f; L2.childAlignment = TextAnchor.UpperLeft;
                    L2.childControlWidth = L2.childControlHeight = true; L2.childForceExpandWidth = L2.childForceExpandHeight = false;
                    Depth(bg, 1);
                }
                // Runs on every pass; StrokeChild makes its own fresh check.
                StrokeChild(card, CRim, 12f);

                RectTransform num = UiRect("Number", card);
                bool numFresh = _fresh;
                Image nb = Get<Image>(num.gameObject);
                if (numFresh)
                {
                    LayoutElement ne = Get<LayoutElement>(num.gameObject); ne.minWidth = ne.preferredWidth = ne.minHeight = ne.preferredHeight = 30f;
                    nb.sprite = Round; nb.color = CTeal; nb.raycastTarget = false; Depth(nb, 2);
                }
                // Badges count from i + 1, so the first card reads 1. The text is stretched over
                // the 30-unit badge and set to not wrap, so the number stays on one line.
                TextMeshProUGUI b = Txt(num, ElectroContent.Bn(i + 1), 17f, Hex("08201a"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (numFresh) { Stretch(b.rectTransform, 0f, 0f, 0f, 0f); b.textWrappingMode = TextWrappingModes.NoWrap; }
                TextMeshProUGUI t = Txt(card, items[i], 19f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
                // Here _fresh comes from the Txt call just above. Flex lets the item text take the
                // row width left after the badge.
                if (_fresh) { Flex(t.gameObject, 1f); t.lineSpacing = 18f; }
            }
        }

        /// <summary>
        /// Adds a header row (bulb icon, title, example count) and then one card per example, all
        /// as siblings under parent. An empty list still builds the header, with a count of zero.
        /// </summary>
        void ExampleCards(Transform parent, ElectroContent.Example[] list)
        {
            RectTransform head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Examples Header");
            // Only the top padding differs from the plain HBox, leaving room above the first
            // example card.
            if (_fresh) ((HorizontalLayoutGroup)head.GetComponent<HorizontalLayoutGroup>()).padding = new RectOffset(4, 4, 8, 0);
            RectTransform b = UiRect("Bulb", head); bool bulbFresh = _fresh; Image g = Get<Image>(b.gameObject);
            if (bulbFresh) { LayoutElement eg = Get<LayoutElement>(b.gameObject); eg.minWidth = eg.preferredWidth = eg.minHeight = eg.preferredHeight = 26f; g.sprite = IconSprite(9); g.preserveAspect = true; g.raycastTarget = false; }
            TextMeshProUGUI h = Txt(head, "বাস্তব জীবনে মিলিয়ে দেখুন", 19f, CInk, FontStyles.Bold, TextAlignmentOptions.Left, "Title");
            if (_fresh) Flex(h.gameObject, 1f);
            Txt(head, ElectroContent.Bn(list.Length) + "টি উদাহরণ", 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.Right, "Count");
            foreach (ElectroContent.Example e in list)
            {
                RectTransform card = UiRect("Example Card", parent);
                bool cardFresh = _fresh;
                Image bg = Get<Image>(card.gameObject);
                if (cardFresh)
                {
                    // 768/336 ≈ 2.286 = 32/14, matching the radius-14 stroke added on the next
                    // lines.
                    bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 768f / 336f;
                    bg.color = CInfoCard;
                    HorizontalLayoutGroup L3 = Get<HorizontalLayoutGroup>(card.gameObject);
                    L3.padding = new RectOffset(14, 14, 14, 14); L3.spacing = 12f; L3.childAlignment = TextAnchor.UpperLeft;
                    L3.childControlWidth = L3.childControlHeight = true; L3.childForceExpandWidth = L3.childForceExpandHeight = false;
                    Depth(bg, 1);
                }
                StrokeChild(card, CRim, 14f);
                RectTransform icon = UiRect("Icon", card);
                bool iconFresh = _fresh;
                Image im = Get<Image>(icon.gameObject);
                if (iconFresh)
                {
                    LayoutElement le = Get<LayoutElement>(icon.gameObject);
                    le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 48f;
                    le.flexibleWidth = 0f;
                    im.sprite = IconSprite(e.icon); im.preserveAspect = true; im.raycastTarget = false;
                }
                RectTransform box = VBox(card, 6f, "Text Column");
                if (_fresh) Flex(box.gameObject, 1f);
                // The title flexes inside this row, so the tag is pushed to the right end of the
                // row.
                RectTransform tr = HBox(box, 8f, TextAnchor.MiddleLeft, "Title Row");
                TextMeshProUGUI ti = Txt(tr, e.title, 20f, CInk, FontStyles.Bold, TextAlignmentOptions.Left, "Title");
                if (_fresh) { Flex(ti.gameObject, 1f); ti.lineSpacing = 14f; }
                SmallTag(tr, e.tag, CTeal, Fade(CTeal, 0.14f));
                TextMeshProUGUI body = Txt(box, e.body, 17f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Body");
                if (_fresh) body.lineSpacing = 16f;
            }
        }

        /// <summary>
        /// Same as Txt with top-left normal text, except a freshly made label gets line spacing 16
        /// instead of Txt's default of 8.
        /// </summary>
        TextMeshProUGUI InfoText(Transform parent, string text, float size, Color c, string objName = "Text")
        {
            TextMeshProUGUI t = Txt(parent, text, size, c, FontStyles.Normal, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 16f;
            return t;
        }

        /// <summary>
        /// The right-hand label is skipped for a null or empty string. The flexed title fills the
        /// row, so any right label sits at the far end.
        /// </summary>
        void SectionHeader(Transform parent, string title, string right)
        {
            RectTransform h = HBox(parent, 8f, TextAnchor.MiddleLeft, "Section Header");
            TextMeshProUGUI t = Txt(h, title, 16f, CAccent, FontStyles.Bold, TextAlignmentOptions.Left, "Title");
            if (_fresh) Flex(t.gameObject, 1f);
            if (!string.IsNullOrEmpty(right)) Txt(h, right, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.Right, "Right");
        }

        /// <summary>
        /// Spacing and zero padding are written only when the object is new. A reused flow row
        /// keeps whatever spacing it already had.
        /// </summary>
        RectTransform Flow(Transform parent, float sx, float sy, string objName = "Buttons")
        {
            RectTransform f = UiRect(objName, parent);
            bool fresh = _fresh;
            AtomicFlowLayout L = Get<AtomicFlowLayout>(f.gameObject);
            if (fresh)
            {
                L.spacingX = sx; L.spacingY = sy; L.padding = new RectOffset(0, 0, 0, 0);
            }
            return f;
        }

        public void ClearUiCache() => KillTextAnim();

        /// <summary>
        /// The Unity bool check also returns early for a destroyed component. The text is assigned
        /// only when the processed string differs, which makes repeated updates with the same value
        /// do nothing.
        /// </summary>
        static void SetText(TMP_Text t, string s)
        {
            if (!t) return;
            string new_ = P(s);
            if (t.text == new_) return;
            t.text = new_;
        }

        TextMeshProUGUI Txt(Transform parent, string s, float size, Color c,
            FontStyles style = FontStyles.Normal, TextAlignmentOptions align = TextAlignmentOptions.TopLeft, string objName = "Text")
        {
            RectTransform rt = UiRect(objName, parent); bool fresh = _fresh; TextMeshProUGUI t = Get<TextMeshProUGUI>(rt.gameObject);
            // A reused label is returned untouched, including its old text. Changing the content
            // of an existing label has to go through SetText.
            if (!fresh) return t;
            if (banglaFont) t.font = banglaFont;
            // The base size is passed through Ch3Layout.TextSize together with the parent, so the
            // final font size is not always the literal value given.
            t.fontSize = Ch3Layout.TextSize(size, parent);
            t.color = c; t.fontStyle = style; t.alignment = align;
            // Wrapping on with overflow allowed lets the label grow in height inside layout groups
            // instead of clipping. Raycasts are off so text never blocks clicks meant for what
            // lies under it.
            t.textWrappingMode = TextWrappingModes.Normal; t.overflowMode = TextOverflowModes.Overflow; t.richText = true;
            t.raycastTarget = false; t.lineSpacing = 8f;
            t.text = P(s);
            return t;
        }

        Image StrokeChild(RectTransform parent, Color c, float radius)
        {
            RectTransform rt = UiRect("Stroke", parent); bool fresh = _fresh;
            Image i = Get<Image>(rt.gameObject);
            if (!fresh) return i;
            // The outline covers the whole parent, and ignoreLayout keeps it out of the parent's
            // layout group, so it overlays the card instead of becoming another laid-out child.
            Stretch(rt, 0f, 0f, 0f, 0f); Get<LayoutElement>(rt.gameObject).ignoreLayout = true;
            // A larger radius gives a smaller multiplier and so larger sliced corners on screen.
            // For example, radius 12 gives 2.667 and radius 14 gives 2.286.
            float ppm = 32f / radius;
            i.sprite = StrokeSprite(ppm); i.type = Image.Type.Sliced; i.pixelsPerUnitMultiplier = ppm;
            i.color = c; i.raycastTarget = false;
            return i;
        }

        void Rule(Transform parent, Color c, float height)
        {
            Component rt = UiRect("Rule", parent); bool fresh = _fresh;
            LayoutElement le = Get<LayoutElement>(rt.gameObject);
            Image i = Get<Image>(rt.gameObject);
            // A reused rule returns here; the Get calls above still ran. Only a new rule gets its
            // fixed height and colour.
            if (!fresh) return;
            le.minHeight = le.preferredHeight = height;
            i.color = c; i.raycastTarget = false;
        }

        // host-এ একটা মসৃণ-স্ক্রল ভিউপোর্ট + প্যাড করা vertical কন্টেন্ট কলাম বানায়; কন্টেন্ট ফেরত দেয়
        RectTransform MakeScroll(RectTransform host, out ScrollRect sr, RectOffset pad, float spacing)
        {
            bool fresh = !host.GetComponent<ScrollRect>();
            if (!host.GetComponent<Graphic>())
            {
                // A fully transparent Image gives the host a Graphic to be hit by raycasts, so
                // drags over empty space still reach the ScrollRect.
                Image i = host.gameObject.AddComponent<Image>(); i.color = new Color(0, 0, 0, 0f);
            }
            sr = Get<ScrollRect>(host.gameObject);
            RectTransform vp = UiRect("Viewport", host);
            bool freshVp = _fresh;
            // RectMask2D clips the content to the viewport's rectangle.
            Get<RectMask2D>(vp.gameObject);
            if (freshVp) Stretch(vp, 0f, 0f, 0f, 0f);
            RectTransform content = UiRect("Content", vp);
            if (_fresh)
            {
                // The content is stretched across the top edge with a top pivot, and the
                // ContentSizeFitter sets its height to the layout's preferred height. It grows
                // downward from the top, so scrolling starts at the first item.
                content.anchorMin = new Vector2(0f, 1f); content.anchorMax = new Vector2(1f, 1f);
                content.pivot = new Vector2(0.5f, 1f); content.sizeDelta = Vector2.zero; content.anchoredPosition = Vector2.zero;
                VLayout(content, spacing, pad).childAlignment = TextAnchor.UpperLeft;
                Get<ContentSizeFitter>(content.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            if (fresh) { sr.horizontal = false; sr.vertical = true; sr.movementType = ScrollRect.MovementType.Clamped; sr.inertia = true; sr.verticalScrollbar = null; }
            sr.viewport = vp; sr.content = content;
            Get<AtomicSmoothScroll>(host.gameObject);  // মসৃণ স্ক্রল
            return content;
        }

        #region ── UI helpers ──────────────────────────────────────────────────
        RectTransform UiRect(string objName, Transform parent, bool keep = true)
        {
            // Each widget helper reads _fresh immediately after this call to decide whether to
            // style the object.
            return (RectTransform)Make(objName, parent, true, keep).transform;
        }

        // stretch-anchored RectTransform টি parent-কে ভরিয়ে দেয়
        static void Stretch(RectTransform rt, float l, float b, float r, float t) {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.pivot = new Vector2(0.5f, 0.5f);
            // offsetMax is negated so all four arguments act as inward margins. Stretch(rt, 4, 4,
            // 4, 4) leaves a 4-unit gap on every side, and zeros fill the parent exactly.
            rt.offsetMin = new Vector2(l, b); rt.offsetMax = new Vector2(-r, -t);
        }

        // flexibleWidth = w, preferredWidth = 0
        static void Flex(GameObject go, float w) { LayoutElement le = Get<LayoutElement>(go); le.flexibleWidth = w; le.preferredWidth = 0f; }
        #endregion

        #region ── Layout helpers ──────────────────────────────────────────────
        static VerticalLayoutGroup VLayout(RectTransform rt, float spacing, RectOffset pad)
        { VerticalLayoutGroup g = Get<VerticalLayoutGroup>(rt.gameObject); g.spacing = spacing; g.padding = pad;
            // Children are sized by the group, widths are forced to the column width, and heights
            // follow each child's preferred height.
            g.childControlWidth = g.childControlHeight = true; g.childForceExpandWidth = true; g.childForceExpandHeight = false;
            return g; }

        RectTransform VBox(Transform parent, float spacing, string objName = "Column") {
            // _fresh is set back to the value captured after UiRect, so the caller's next `if
            // (_fresh)` refers to this box.
            RectTransform r = UiRect(objName, parent); bool wasFresh = _fresh; if (wasFresh) VLayout(r, spacing, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.UpperLeft; _fresh = wasFresh; return r; }
        RectTransform HBox(Transform parent, float spacing, TextAnchor align, string objName = "Row") {
            RectTransform r = UiRect(objName, parent); bool wasFresh = _fresh; HorizontalLayoutGroup g = Get<HorizontalLayoutGroup>(r.gameObject); if (wasFresh) { g.spacing = spacing; g.childAlignment = align; g.childControlWidth = g.childControlHeight = true; g.childForceExpandWidth = g.childForceExpandHeight = false; } _fresh = wasFresh; return r; }

        Image Plain(Transform parent, string objName, Color c, float w, float h, float radius)
        {
            RectTransform rt = UiRect(objName, parent); bool fresh = _fresh; Image i = Get<Image>(rt.gameObject);
            if (fresh)
            {
                // Radius is clamped to at least 1, so a radius of 0 gives a multiplier of 32
                // instead of a division by zero. A width or height of 0 or less leaves that
                // dimension unconstrained.
                i.sprite = Round; i.type = Image.Type.Sliced; i.pixelsPerUnitMultiplier = 32f / Mathf.Max(1f, radius);
                i.color = c; i.raycastTarget = false; LayoutElement le = Get<LayoutElement>(rt.gameObject);
                if (w > 0f) le.minWidth = le.preferredWidth = w;
                if (h > 0f) le.minHeight = le.preferredHeight = h;
            }
            _fresh = fresh;
            return i;
        }
        #endregion

        #region ── Sprites ─────────────────────────────────────────────────────

        /// <summary>
        /// Draws a white rounded square, 2r + 4 pixels wide, whose rounded edge reaches the texture
        /// border. Alpha comes from a signed distance d (negative inside). For r = 32: s = 68, c =
        /// 34, and the inner box half-size is c - r = 2. Pixel (0, 34) has dx = 31.5 and dy = -1.5,
        /// so d = -0.5 and alpha is 1. Corner pixel (0, 0) has d ≈ 44.55 - 32 = 12.55, so alpha is
        /// 0.
        /// </summary>
        static Texture2D RoundTexture(int r, float stroke)
        {
            int s = r * 2 + 4;
            Texture2D tex = new Texture2D(s, s, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoRound", };
            Color[] px = new Color[s * s];
            float c = s * 0.5f;
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    // exact rounded-rect SDF distance
                    float dx = Mathf.Abs(x + 0.5f - c) - (c - r);
                    float dy = Mathf.Abs(y + 0.5f - c) - (c - r);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f))
                        + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
                    // Gives a one-pixel antialiased edge: full alpha at d ≤ -0.5, zero at d ≥ 0.5.
                    float a = Mathf.Clamp01(0.5f - d);
                    // With a stroke, pixels deeper than stroke + 0.5 inside the shape fade to
                    // zero, leaving a ring about stroke pixels wide.
                    if (stroke > 0f) a *= Mathf.Clamp01(0.5f + d + stroke);
                    px[y * s + x] = new Color(1f, 1f, 1f, a);
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Uses the same 68-pixel, radius-32 rounded shape as RoundTexture(32), but stores shading
        /// instead of a flat fill. The top half gets a white highlight and the bottom half a dark
        /// blue-black shadow, both strongest at the rim and fading toward the centre.
        /// </summary>
        static Texture2D BevelTexture()
        {
            const int n = 68;
            Texture2D tex = new Texture2D(n, n, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoBevel", };
            Color[] px = new Color[n * n];
            float c = n * 0.5f, r = 32f;
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - c) - (c - r);
                    float dy = Mathf.Abs(y + 0.5f - c) - (c - r);
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f))
                        + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
                    float cov = Mathf.Clamp01(0.5f - d);
                    // depth is how far a pixel lies inside the edge; it is 0 on and outside the
                    // rim.
                    float depth = Mathf.Max(0f, -d);
                    // ny=+1 at the upper rim (lit side), -1 at the lower rim (shadow side)
                    float ny = Mathf.Clamp((y + 0.5f - c) / r, -1f, 1f);
                    Color sh;
                    if (ny > 0f)
                    {
                        // At the rim (depth 0), highlight strength is 0.34 + 0.08 = 0.42. The fast
                        // term fades within a few pixels and the slow term carries a faint sheen
                        // further in.
                        float spec = 0.34f * Mathf.Exp(-depth / 3.5f) + 0.08f * Mathf.Exp(-depth / 14f);
                        sh = new Color(1f, 1f, 1f, spec * Mathf.SmoothStep(0f, 1f, ny) * cov);
                    }
                    else
                    {
                        // Shadow peaks at 0.4 on the lower rim. SmoothStep on -ny fades it out
                        // toward the horizontal midline.
                        float dark = 0.4f * Mathf.Exp(-depth / 5f);
                        sh = new Color(0f, 0.01f, 0.05f, dark * Mathf.SmoothStep(0f, 1f, -ny) * cov);
                    }
                    px[y * n + x] = sh;
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// Draws a 256×64 rounded bar with corner radius 14. Its half-extents are 114 + 14 = 128
        /// and 18 + 14 = 32, so it fills the texture. Alpha then fades from left to right.
        /// </summary>
        static Texture2D CardGlowTexture()
        {
            const int w = 256, h = 64;
            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "IsoCardGlow", };
            Color[] px = new Color[w * h];
            float cy = 32f;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - 128f) - (128f - 14f);
                    float dy = Mathf.Abs(y + 0.5f - cy) - 18f;
                    float d = Mathf.Sqrt(Mathf.Max(dx, 0f) * Mathf.Max(dx, 0f) + Mathf.Max(dy, 0f) * Mathf.Max(dy, 0f))
                        + Mathf.Min(Mathf.Max(dx, dy), 0f) - 14f;
                    float a = Mathf.Clamp01(0.5f - d);
                    // x = 0 gives 1, x = 255 gives 0, and the middle (x ≈ 127) gives about
                    // 0.50^1.6 ≈ 0.33. Multiplied by 0.32 below, the glow never exceeds 0.32
                    // alpha.
                    float fall = Mathf.Pow(1f - x / (w - 1f), 1.6f);
                    px[y * w + x] = new Color(1f, 1f, 1f, a * fall * 0.32f);
                }
            tex.SetPixels(px);
            tex.Apply(false, false);
            return tex;
        }
        #endregion

        #region ── Uses model ──────────────────────────────────────────────────

        /// <summary>
        /// The four speck lists are cleared together so their shared indices stay aligned. The
        /// other references are nulled so nothing points at objects from a previous build.
        /// </summary>
        void ClearUsRefs()
        {
            _usSpecks.Clear(); _usSpeckBase.Clear(); _usSpeckTgt.Clear(); _usSpeckFall.Clear();
            _plMeters.Clear(); _rfMeters.Clear(); _plQ = _rfQ = null;
            _usAsk = null;
            _usModes = _usSpoonPills = null; _usSpeed = null;
            _usSw = _usFastBtn = null; _usC = null;
        }

        /// <summary>
        /// Builds the bench, a cell, a spoon made of a handle and a bowl, four labels and twelve
        /// small specks under _usRoot, placed at UsOff inside _view.
        /// </summary>
        void BuildUsStage()
        {
            _usRoot = Node("Uses Model", _view, false).transform;
            _usRoot.localPosition = UsOff;
            Box(_usRoot, "Bench", Bench, new Vector3(0f, -0.12f, 0f), new Vector3(6.4f, 0.22f, 3.2f));
            _usC = MakeCell(_usRoot, "Uses Cell", false, false, 1.6f, 2f, 0.85f, Hex("e7f5ff", 0.22f), Platinum);
            _usC.pull = 1.7f;
            _usC.dis = UsDis;
            Transform cb = _usC.g;
            _usSpoon = Node("Spoon", cb, false).transform;
            _usSpoon.localPosition = new Vector3(0.85f, 0f, 0f);
            Material iron = Lit("spoon_iron", Hex("ffffff"), 0.6f, 0.75f, Color.black);
            _usHandle = Box(_usSpoon, "Handle", iron, new Vector3(0f, 2f, 0f), new Vector3(0.14f, 2.2f, 0.06f));
            _usBowl = Ball(_usSpoon, "Bowl", 0.5f, () => iron, false);
            _usBowl.transform.localPosition = new Vector3(0f, 0.75f, 0f);
            // The labels sit in two pairs at the same spots: the spoon and pure-copper labels at x
            // = +1.95, and the silver-plate and impure-copper labels at x = -1.95.
            _usSpoonLab = Tag3D(cb, "লোহার চামচ", Hex("ced4da"), 4f, new Vector3(1.95f, 2.1f, 0f));
            _usPlateLab = Tag3D(cb, "সিলভার পাত", Hex("e9ecef"), 4f, new Vector3(-1.95f, 2.1f, 0f));
            _usImpLab = Tag3D(cb, "ভেজাল তামা", Hex("e599f7"), 4f, new Vector3(-1.95f, 2.1f, 0f));
            _usPureLab = Tag3D(cb, "বিশুদ্ধ তামা", Hex("ffc078"), 4f, new Vector3(1.95f, 2.1f, 0f));
            // Gives 8 gold specks and 4 silver ones (i = 0, 3, 6, 9 are silver). z alternates
            // between -0.1 and +0.1 with the index.
            for (int i = 0; i < 12; i++)
            {
                bool goldA = i % 3 != 0;
                MeshRenderer sp = Ball(cb, "Impurity", 0.05f, () => Lit(goldA ? "speck_gold" : "speck_silver", goldA ? Hex("fab005") : Hex("ced4da"), 0.8f, 0.9f, Color.black), false);
                // The specks use AtomMesh when a MeshFilter is present.
                MeshFilter sf = sp.GetComponent<MeshFilter>(); if (sf) sf.sharedMesh = AtomMesh;
                float zz = i % 2 == 1 ? 0.1f : -0.1f;
                // The start point is near x = -0.85 (±0.12), with y between 0.5 and 2.1 from
                // Random.value × 1.6.
                Vector3 b = new Vector3(-0.85f + Rnd(-0.12f, 0.12f), 0.5f + UnityEngine.Random.value * 1.6f, zz);
                _usSpecks.Add(sp.transform); _usSpeckBase.Add(b);
                // The matching target at the same index lies low (y = 0.1) and spread wider, ±0.45
                // in x and ±0.4 in z. The fall flag for that index starts false.
                _usSpeckTgt.Add(new Vector3(-0.85f + Rnd(-0.45f, 0.45f), 0.1f, Rnd(-0.4f, 0.4f)));
                _usSpeckFall.Add(false);
            }
        }
        #endregion
    }
}
