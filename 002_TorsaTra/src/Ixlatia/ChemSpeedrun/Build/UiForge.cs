/*
 * Builds the suite's uGUI hierarchy from code. Each GameObject comes from the SpawnScope's New,
 * and Rect is the base step that Fill, the plates, labels, scroll view and controls all build on.
 * The four white sprites are drawn on first use, tracked by the same scope and then shared by
 * every plate and control, which tint them through Image.color. Colours, fonts and sizes come from
 * the NotebookTheme, and every use checks it for null and falls back to fixed values, so a theme
 * is optional but a scope is not.
 */
using Ixlatia.ChemSpeedrun.Notebook;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Ixlatia.ChemSpeedrun.Build
{
    /// <summary>
    /// Single point of UI construction for the suite: rects, plates, labels, controls and
    /// world-space panels, styled from the notebook theme. Sprites and textures it makes are
    /// tracked by the scope, so one DestroyAll removes them with the UI.
    /// </summary>
    public class UiForge
    {
        /// <summary>
        /// Every GameObject, texture and sprite made here goes through this scope; Rect and Rounded
        /// call it without a null check.
        /// </summary>
        private readonly SpawnScope Scope;
        /// <summary>
        /// May be null; Label, Button, Slider and Toggle then use their built-in fonts and colours.
        /// </summary>
        private readonly NotebookTheme Theme;

        /// <summary>
        /// Lazily built caches: each sprite is drawn once, on its first property read, and reused
        /// by every later call.
        /// </summary>
        private Sprite _solid, _panel, _pill, _circle;

        /// <summary>
        /// Nothing is drawn here; textures appear only when a sprite property is first read.
        /// </summary>
        public UiForge(SpawnScope scope, NotebookTheme theme)
        {
            Scope = scope;
            Theme = theme;
        }

        /// <summary>Square white sprite.</summary>
        public Sprite Solid { get { return _solid != null ? _solid : (_solid = Rounded("Solid", 4, 0)); } }
        /// <summary>White rounded plate, nine-sliced.</summary>
        public Sprite Panel { get { return _panel != null ? _panel : (_panel = Rounded("Panel", 32, 8)); } }
        /// <summary>White capsule, nine-sliced.</summary>
        public Sprite Pill { get { return _pill != null ? _pill : (_pill = Rounded("Pill", 32, 16)); } }
        /// <summary>White disc.</summary>
        public Sprite Circle { get { return _circle != null ? _circle : (_circle = Rounded("Circle", 64, 32, false)); } }

        /// <summary>
        /// Draws a white square of pixels by pixels whose alpha rounds the corners with the given
        /// radius, then wraps it in a sprite. Radius 16 on 32 pixels makes both ends semicircles,
        /// giving the Pill capsule, and radius 32 on 64 pixels gives the Circle disc.
        /// </summary>
        private Sprite Rounded(string name, int pixels, int radius, bool sliced = true)
        {
            // Uncompressed RGBA with no mipmaps, so every pixel keeps exactly the alpha computed
            // below.
            Texture2D t = new Texture2D(pixels, pixels, TextureFormat.RGBA32, false);
            t.name = "T_" + name;
            // Clamp keeps edge samples from blending with the opposite edge when the sprite is
            // stretched.
            t.wrapMode = TextureWrapMode.Clamp;
            Color32[] px = new Color32[pixels * pixels];
            // Each pixel is sampled at its centre (x + 0.5, y + 0.5), so the shape is symmetric
            // about the texture's middle.
            for (int y = 0; y < pixels; y++)
                for (int x = 0; x < pixels; x++)
                {
                    // Distance outside the inner rectangle whose corners are the arc centres.
                    float dx = Mathf.Max(0f, Mathf.Max(radius - (x + 0.5f), (x + 0.5f) - (pixels - radius)));
                    // Zero for any pixel whose row lies between the top and bottom arc centres;
                    // only corner pixels get both dx and dy above zero.
                    float dy = Mathf.Max(0f, Mathf.Max(radius - (y + 0.5f), (y + 0.5f) - (pixels - radius)));
                    // Alpha is 1 inside the arc and ramps down over about one pixel at its edge.
                    // For radius 8, the pixel at (4.5, 4.5) has distance about 4.95 and alpha 1,
                    // and the pixel at (0.5, 0.5) has distance about 10.6 and alpha 0. The radius
                    // 0 case needs its own branch, since the formula would give 0 - 0 + 0.5 and
                    // leave the Solid sprite half transparent.
                    float a = radius == 0 ? 1f : Mathf.Clamp01(radius - Mathf.Sqrt(dx * dx + dy * dy) + 0.5f);
                    // Row-major index; SetPixels32 reads row 0 as the texture's bottom row.
                    px[y * pixels + x] = new Color32(255, 255, 255, (byte)(a * 255f));
                }
            t.SetPixels32(px);
            // Uploads the pixels without building mipmaps and leaves the texture readable.
            t.Apply(false, false);
            // The texture is tracked separately from its sprite, so the scope destroys both.
            Scope.Track(t);
            // A border equal to the radius keeps the rounded corners fixed under nine-slicing
            // while the middle stretches; the disc gets no border and scales as a whole.
            Vector4 border = sliced ? new Vector4(radius, radius, radius, radius) : Vector4.zero;
            // Pivot at the centre, 100 pixels per unit, covering the whole texture.
            Sprite s = Sprite.Create(t, new Rect(0, 0, pixels, pixels), new Vector2(0.5f, 0.5f), 100f, 0,
                                     SpriteMeshType.FullRect, border);
            s.name = name;
            // The value Track returns is what gets cached, so Track must hand back the sprite it
            // was given.
            return Scope.Track(s);
        }

        // ------------------------------------------------------------------ rects

        public RectTransform Rect(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
                                  Vector2 offsetMin, Vector2 offsetMax)
        {
            // Adding a RectTransform to the scope's new GameObject turns its Transform into a rect
            // transform.
            RectTransform rt = Scope.New(name, parent).AddComponent<RectTransform>();
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.offsetMin = offsetMin;
            rt.offsetMax = offsetMax;
            rt.localScale = Vector3.one;
            return rt;
        }

        private RectTransform Fill(string name, Transform parent)
        {
            // Anchors at the parent's corners with zero offsets make the rect exactly match the
            // parent's size and follow it.
            return Rect(name, parent, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
        }

        /// <summary>Nine-sliced plate filling its parent; the panel sprite unless one is given.</summary>
        public Image Panel9(string name, Transform parent, Color colour, Sprite sprite = null)
        {
            // Plates are decoration, so they are not raycast targets and leave clicks to the
            // controls.
            Image img = Fill(name, parent).gameObject.AddComponent<Image>();
            img.sprite = sprite != null ? sprite : Panel;
            img.type = Image.Type.Sliced;
            img.color = colour;
            img.raycastTarget = false;
            return img;
        }

        /// <summary>Flat plate filling its parent.</summary>
        public Image Block(string name, Transform parent, Color colour)
        {
            Image img = Fill(name, parent).gameObject.AddComponent<Image>();
            // Left as a Simple image, because the square sprite has nothing to slice.
            img.sprite = Solid;
            img.color = colour;
            img.raycastTarget = false;
            return img;
        }

        // ------------------------------------------------------------------ text

        /// <summary>
        /// Text filling its parent. Technical text (digits, formulas) takes the technical font,
        /// the rest the Bengali font.
        /// </summary>
        public TMP_Text Label(string name, Transform parent, string text, float size, Color colour,
                              TextAlignmentOptions alignment = TextAlignmentOptions.MidlineLeft,
                              bool bold = false, bool wrap = true, bool technical = false)
        {
            TextMeshProUGUI t = Fill(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
            if (Theme != null)
            {
                // The technical font is used only when asked for and set; otherwise the Bengali
                // font is used, and if that is null as well, TextMeshPro's own default remains.
                TMP_FontAsset font = technical && Theme.technicalFont != null ? Theme.technicalFont : Theme.banglaFont;
                if (font != null) t.font = font;
            }
            t.text = text;
            t.fontSize = size;
            t.color = colour;
            t.alignment = alignment;
            t.fontStyle = bold ? FontStyles.Bold : FontStyles.Normal;
            t.enableWordWrapping = wrap;
            t.raycastTarget = false;
            return t;
        }

        /// <summary>Top-left text whose height follows its content.</summary>
        public TMP_Text AutoLabel(string name, Transform parent, string text, float size, Color colour,
                                  bool technical = false)
        {
            // Calls Label with its wrapping on and top-left alignment, then a ContentSizeFitter
            // sets the height to the text's preferred height, as entries in a layout stack such as
            // ScrollFeed's content need.
            TMP_Text t = Label(name, parent, text, size, colour, TextAlignmentOptions.TopLeft, false, true, technical);
            t.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            return t;
        }

        // ------------------------------------------------------------------ containers

        /// <summary>
        /// Vertical scroll view filling its parent; entries go into `content`, stacked with the
        /// given spacing.
        /// </summary>
        public ScrollRect ScrollFeed(string name, Transform parent, out RectTransform content, float spacing)
        {
            // Root holds the ScrollRect, Viewport clips with RectMask2D, and Content carries the
            // entries.
            RectTransform root = Fill(name, parent);
            RectTransform viewport = Fill("Viewport", root);
            viewport.gameObject.AddComponent<RectMask2D>();
            // Content is stretched across the top edge with its pivot on top, so it grows downward
            // as entries are added.
            content = Rect("Content", viewport, new Vector2(0, 1), new Vector2(1, 1), Vector2.zero, Vector2.zero);
            content.pivot = new Vector2(0.5f, 1f);
            VerticalLayoutGroup v = content.gameObject.AddComponent<VerticalLayoutGroup>();
            v.spacing = spacing;
            // 24 units of padding left and right, 16 top and bottom.
            v.padding = new RectOffset(24, 24, 16, 16);
            // The group sets each entry's width to the full row and its height to the entry's
            // preferred height, without stretching heights.
            v.childControlWidth = true;
            v.childControlHeight = true;
            v.childForceExpandWidth = true;
            v.childForceExpandHeight = false;
            // Content height becomes the padding plus the entries plus the gaps; three 100-unit
            // entries with spacing 10 give 16 + 300 + 20 + 16 = 352, which is the length the
            // ScrollRect scrolls over.
            content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            ScrollRect scroll = root.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = viewport;
            scroll.content = content;
            scroll.horizontal = false;
            scroll.vertical = true;
            // Clamped stops dragging at either end of the content.
            scroll.movementType = ScrollRect.MovementType.Clamped;
            return scroll;
        }

        /// <summary>
        /// World-space canvas of `size` UI units, scaled to metres by `worldScale`.
        /// </summary>
        public RectTransform WorldPanel(string name, Transform parent, Vector3 localPos, Vector2 size,
                                        float worldScale, Vector3 localEuler)
        {
            // For example, a size of 800 by 600 with worldScale 0.001 gives a panel 0.8 by 0.6
            // units across.
            GameObject go = Scope.New(name, parent);
            RectTransform rt = go.AddComponent<RectTransform>();
            Canvas canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            // The GraphicRaycaster lets pointer events reach buttons on this world-space canvas.
            go.AddComponent<GraphicRaycaster>();
            rt.sizeDelta = size;
            rt.localPosition = localPos;
            rt.localEulerAngles = localEuler;
            rt.localScale = Vector3.one * worldScale;
            return rt;
        }

        /// <summary>
        /// A row of controls along the bottom of the screen, left of the notebook.
        /// </summary>
        public RectTransform ControlBar(string name, Transform parent)
        {
            // Anchored to the bottom-centre point with its pivot on its bottom edge, the 1000 by
            // 72 bar sits 32 units up and spans from 760 left of centre to 240 right of it.
            RectTransform bar = Rect(name, parent, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), Vector2.zero, Vector2.zero);
            bar.pivot = new Vector2(0.5f, 0f);
            bar.sizeDelta = new Vector2(1000f, 72f);
            bar.anchoredPosition = new Vector2(-260f, 32f);
            HorizontalLayoutGroup h = bar.gameObject.AddComponent<HorizontalLayoutGroup>();
            h.spacing = 16f;
            h.childAlignment = TextAnchor.MiddleCenter;
            // Children keep the sizes their own builders gave them; the group only lines them up
            // with 16 units between them.
            h.childControlWidth = false;
            h.childControlHeight = false;
            h.childForceExpandWidth = false;
            h.childForceExpandHeight = false;
            return bar;
        }

        // ------------------------------------------------------------------ controls

        public Button Button(string name, Transform parent, string label, Color? fill = null,
                             float width = 280f, float height = 56f)
        {
            // Anchored to one centre point, so the button keeps a fixed width and height.
            RectTransform rt = Rect(name, parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            rt.sizeDelta = new Vector2(width, height);
            Image img = rt.gameObject.AddComponent<Image>();
            img.sprite = Panel;
            img.type = Image.Type.Sliced;
            // An explicit fill comes first, then the theme's header fill, then grey.
            img.color = fill ?? (Theme != null ? Theme.panelHeaderFill : Color.gray);
            Button b = rt.gameObject.AddComponent<Button>();
            b.targetGraphic = img;
            TMP_Text t = Label("Label", rt, label, Theme != null ? Theme.sizeBody : 20f,
                               Theme != null ? Theme.inkPrimary : Color.white, TextAlignmentOptions.Center);
            // Insets the label 16 units from each side of the button.
            t.rectTransform.offsetMin = new Vector2(16f, 0f);
            t.rectTransform.offsetMax = new Vector2(-16f, 0f);
            return b;
        }

        public Slider Slider(string name, Transform parent, float min, float max, float width, float height)
        {
            RectTransform rt = Rect(name, parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            rt.sizeDelta = new Vector2(width, height);
            // Block is used for the stretch-to-parent rect, then its sprite is swapped for the
            // capsule and sliced so the track ends stay round.
            Image track = Block("Background", rt, Theme != null ? Theme.panelStroke : Color.gray);
            track.sprite = Pill;
            track.type = Image.Type.Sliced;

            RectTransform fillArea = Fill("Fill Area", rt);
            // The Slider resizes this rect within Fill Area to show the value.
            Image fill = Block("Fill", fillArea, Theme != null ? Theme.accent : Color.cyan);
            fill.sprite = Pill;
            fill.type = Image.Type.Sliced;

            RectTransform handleArea = Fill("Handle Slide Area", rt);
            // Pinned to the left edge at full height and made as wide as the slider is tall, so
            // the Circle knob stays round; the Slider moves its anchors with the value.
            RectTransform handle = Rect("Handle", handleArea, new Vector2(0f, 0f), new Vector2(0f, 1f), Vector2.zero, Vector2.zero);
            handle.sizeDelta = new Vector2(height, 0f);
            Image knob = handle.gameObject.AddComponent<Image>();
            knob.sprite = Circle;
            knob.color = Theme != null ? Theme.inkPrimary : Color.white;

            Slider s = rt.gameObject.AddComponent<Slider>();
            s.fillRect = fill.rectTransform;
            s.handleRect = handle;
            s.targetGraphic = knob;
            s.direction = UnityEngine.UI.Slider.Direction.LeftToRight;
            s.minValue = min;
            s.maxValue = max;
            // Set after the range so it is clamped to min and max, not to the default 0 to 1; this
            // starts the slider empty with the handle on the left.
            s.value = min;
            return s;
        }

        public Toggle Toggle(string name, Transform parent, string label, float width, float height)
        {
            RectTransform rt = Rect(name, parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            rt.sizeDelta = new Vector2(width, height);

            RectTransform box = Rect("Background", rt, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), Vector2.zero, Vector2.zero);
            // Switch-like pill: for height 40 the box is 64 by 32 and centred 32 in from the left,
            // so it spans 0 to 64.
            box.sizeDelta = new Vector2(height * 1.6f, height * 0.8f);
            box.anchoredPosition = new Vector2(height * 0.8f, 0f);
            Image back = box.gameObject.AddComponent<Image>();
            back.sprite = Pill;
            back.type = Image.Type.Sliced;
            back.color = Theme != null ? Theme.panelStroke : Color.gray;

            Image check = Block("Checkmark", box, Theme != null ? Theme.accent : Color.cyan);
            check.sprite = Pill;
            check.type = Image.Type.Sliced;

            TMP_Text t = Label("Label", rt, label, Theme != null ? Theme.sizeBody : 20f,
                               Theme != null ? Theme.inkPrimary : Color.white, TextAlignmentOptions.MidlineLeft);
            // The label starts at 1.9 times the height, 76 for height 40, leaving a 12-unit gap
            // after the pill.
            t.rectTransform.offsetMin = new Vector2(height * 1.9f, 0f);

            Toggle tg = rt.gameObject.AddComponent<Toggle>();
            tg.targetGraphic = back;
            tg.graphic = check;
            // Starts off, so the Toggle hides the checkmark.
            tg.isOn = false;
            return tg;
        }
    }
}
