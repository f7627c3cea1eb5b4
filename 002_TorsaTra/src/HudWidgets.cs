using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds HUD chrome in code from a HudPanelSkin: children on the reader's layer, the top bar,
/// cards, wells, round, text and pill keys, labels and progress tracks, plus the layout, text and
/// easing rules the chrome shares.
/// </summary>
public sealed class HudWidgets
{
    /// <summary>The glyphs a round key can carry.</summary>
    public enum Glyph
    {
        Minus,
        Plus
    }

    /// <summary>The bar along the top: back key on the left, title in the middle, Right for the caller's keys.</summary>
    public sealed class TopBar
    {
        public RectTransform Root;
        public Button BackButton;
        public TextMeshProUGUI Title;
        public RectTransform Right;
        public CanvasGroup Group;
    }

    private readonly int _layer;

    public HudPanelSkin Skin { get; }

    /// <summary>The bar's height with the margin above it.</summary>
    public float BarSpace
    {
        get { return Skin.margin + Skin.barHeight; }
    }

    public HudWidgets(HudPanelSkin skin, int layer)
    {
        Skin = skin ?? new HudPanelSkin();
        _layer = layer;
    }

    /// <summary>A live translation of the key, else the Bangla line, as the rest of the HUD shows text.</summary>
    public static string Text(string key, string bangla)
    {
        return HudMcqText.Resolve(key, bangla);
    }

    /// <summary>A number in the current language's digits.</summary>
    public static string Digits(int n)
    {
        return HudMcqText.Digits(n);
    }

    /// <summary>Smoothstep of t clamped to 0..1.</summary>
    public static float Ease(float t)
    {
        t = Mathf.Clamp01(t);
        return t * t * (3f - 2f * t);
    }

    public static void Stretch(RectTransform rt)
    {
        Stretch(rt, Vector2.zero, Vector2.zero);
    }

    /// <summary>Fills the parent, inset by the offsets.</summary>
    public static void Stretch(RectTransform rt, Vector2 offsetMin, Vector2 offsetMax)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.offsetMin = offsetMin;
        rt.offsetMax = offsetMax;
    }

    /// <summary>Spans the given fraction of the parent.</summary>
    public static void Place(RectTransform rt, Vector2 anchorMin, Vector2 anchorMax)
    {
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }

    /// <summary>A nine-sliced skin sprite, scaled so its rounded ends fit the given height.</summary>
    public static void Sliced(Image image, Sprite sprite, float size, Color color, bool raycast)
    {
        image.sprite = sprite;
        image.type = Image.Type.Sliced;
        image.color = color;
        image.raycastTarget = raycast;
        if (sprite != null && size > 0f && sprite.rect.height > 0f) image.pixelsPerUnitMultiplier = sprite.rect.height / size;
    }

    public RectTransform Child(string name, RectTransform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.layer = _layer;
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        return rt;
    }

    public TextMeshProUGUI Label(RectTransform parent, string text, float size, Color color, bool bangla)
    {
        var label = Child("Label", parent).gameObject.AddComponent<TextMeshProUGUI>();
        label.font = bangla ? Skin.banglaFont : Skin.latinFont;
        label.fontSize = size;
        label.color = color;
        label.alignment = TextAlignmentOptions.Center;
        label.raycastTarget = false;
        label.text = text;
        return label;
    }

    /// <summary>A capsule card centred on the parent.</summary>
    public RectTransform Card(RectTransform parent, string name, float width, float height)
    {
        var card = Child(name, parent);
        card.anchorMin = card.anchorMax = card.pivot = new Vector2(0.5f, 0.5f);
        card.sizeDelta = new Vector2(width, height);
        Sliced(card.gameObject.AddComponent<Image>(), Skin.capsule, Skin.barHeight, Skin.track, true);
        return card;
    }

    /// <summary>An inset well holding one number label.</summary>
    public RectTransform Well(RectTransform parent, string name, float width, out TextMeshProUGUI label)
    {
        var well = Child(name, parent);
        well.sizeDelta = new Vector2(width, Skin.keySize);
        Size(well, width, Skin.keySize);
        Sliced(well.gameObject.AddComponent<Image>(), Skin.well, Skin.keySize, Color.white, false);
        label = Label(well, "", Skin.numberSize, Skin.ink, false);
        Stretch(label.rectTransform);
        return well;
    }

    public Button RoundKey(RectTransform parent, string name, Glyph glyph)
    {
        var button = Key(parent, name, Skin.keySize, Skin.keySize, Skin.keyNormal, Skin.keyHover, Skin.keyPressed);
        var label = Label((RectTransform)button.transform, glyph == Glyph.Plus ? "+" : "\u2212", Skin.titleSize, Skin.ink, false);
        Stretch(label.rectTransform);
        return button;
    }

    /// <summary>A pill key whose face is a label the caller fills.</summary>
    public Button TextKey(RectTransform parent, string name, out TextMeshProUGUI label, float width)
    {
        var button = Key(parent, name, width, Skin.pillHeight, Skin.pillNormal, Skin.pillHover, Skin.pillPressed);
        label = Label((RectTransform)button.transform, "", Skin.numberSize, Skin.ink, false);
        Stretch(label.rectTransform);
        return button;
    }

    /// <summary>A pill key with an optional icon before its Bangla caption.</summary>
    public Button PillButton(RectTransform parent, string name, Sprite icon, string caption)
    {
        var button = Key(parent, name, 0f, Skin.pillHeight, Skin.pillNormal, Skin.pillHover, Skin.pillPressed);
        var face = (RectTransform)button.transform;
        var layout = face.gameObject.AddComponent<HorizontalLayoutGroup>();
        layout.padding = new RectOffset(18, 18, 0, 0);
        layout.spacing = 8f;
        layout.childAlignment = TextAnchor.MiddleCenter;
        layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = layout.childForceExpandHeight = false;
        if (icon != null)
        {
            var image = Child("Icon", face).gameObject.AddComponent<Image>();
            image.sprite = icon;
            image.color = Skin.ink;
            image.raycastTarget = false;
            Size((RectTransform)image.transform, Skin.iconSize, Skin.iconSize);
        }
        Label(face, caption, Skin.captionSize, Skin.ink, true);
        return button;
    }

    /// <summary>A track with its fill; the fill is returned, its anchorMax.x is the progress.</summary>
    public RectTransform ProgressTrack(RectTransform parent, float height)
    {
        var track = Child("Track", parent);
        track.sizeDelta = new Vector2(0f, height);
        Sliced(track.gameObject.AddComponent<Image>(), Skin.progressTrack, height, Skin.track, false);
        var fill = Child("Fill", track);
        Stretch(fill);
        fill.pivot = new Vector2(0f, 0.5f);
        Sliced(fill.gameObject.AddComponent<Image>(), Skin.progressFill, height, Skin.accent, false);
        return fill;
    }

    /// <summary>The capsule bar across the top of root, below the margin.</summary>
    public TopBar BuildTopBar(RectTransform root, string title, Sprite icon, string backCaption)
    {
        var bar = new TopBar { Root = Child("TopBar", root) };
        bar.Root.anchorMin = new Vector2(0f, 1f);
        bar.Root.anchorMax = Vector2.one;
        bar.Root.pivot = new Vector2(0.5f, 1f);
        bar.Root.sizeDelta = new Vector2(-2f * Skin.margin, Skin.barHeight);
        bar.Root.anchoredPosition = new Vector2(0f, -Skin.margin);
        Sliced(bar.Root.gameObject.AddComponent<Image>(), Skin.capsule, Skin.barHeight, Skin.backdrop, true);
        bar.Group = bar.Root.gameObject.AddComponent<CanvasGroup>();

        var left = Row(bar.Root, "Left", new Vector2(0f, 0.5f), TextAnchor.MiddleLeft);
        bar.BackButton = PillButton(left, "Back", Skin.backIcon, backCaption);

        var middle = Row(bar.Root, "Title", new Vector2(0.5f, 0.5f), TextAnchor.MiddleCenter);
        if (icon != null)
        {
            var image = Child("Icon", middle).gameObject.AddComponent<Image>();
            image.sprite = icon;
            image.color = Skin.accent;
            image.raycastTarget = false;
            Size((RectTransform)image.transform, Skin.iconSize, Skin.iconSize);
        }
        bar.Title = Label(middle, HudMcqText.Plain(title), Skin.titleSize, Skin.ink, true);

        bar.Right = Row(bar.Root, "Right", new Vector2(1f, 0.5f), TextAnchor.MiddleRight);
        return bar;
    }

    /// <summary>0 hidden .. 1 shown: the bar slides up out of view and fades, and takes no clicks while mostly hidden.</summary>
    public void SetBarVisibility(TopBar bar, float visibility)
    {
        float shown = Ease(visibility);
        bar.Group.alpha = shown;
        bar.Group.blocksRaycasts = bar.Group.interactable = shown > 0.5f;
        bar.Root.anchoredPosition = new Vector2(0f, -Skin.margin + (1f - shown) * BarSpace);
    }

    private Button Key(RectTransform parent, string name, float width, float height, Sprite normal, Sprite hover, Sprite pressed)
    {
        var key = Child(name, parent);
        key.sizeDelta = new Vector2(width, height);
        Size(key, width, height);
        var image = key.gameObject.AddComponent<Image>();
        Sliced(image, normal, height, Color.white, true);
        var button = key.gameObject.AddComponent<Button>();
        button.targetGraphic = image;
        button.transition = Selectable.Transition.SpriteSwap;
        button.spriteState = new SpriteState { highlightedSprite = hover, pressedSprite = pressed };
        return button;
    }

    private RectTransform Row(RectTransform parent, string name, Vector2 anchor, TextAnchor alignment)
    {
        var row = Child(name, parent);
        row.anchorMin = row.anchorMax = row.pivot = anchor;
        row.anchoredPosition = new Vector2((0.5f - anchor.x) * 2f * Skin.margin * 0.5f, 0f);
        row.sizeDelta = new Vector2(0f, Skin.barHeight);
        var layout = row.gameObject.AddComponent<HorizontalLayoutGroup>();
        layout.spacing = 10f;
        layout.childAlignment = alignment;
        layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = layout.childForceExpandHeight = false;
        row.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        return row;
    }

    private static void Size(RectTransform rt, float width, float height)
    {
        var element = rt.gameObject.AddComponent<LayoutElement>();
        if (width > 0f) element.preferredWidth = width;
        element.preferredHeight = height;
    }
}
