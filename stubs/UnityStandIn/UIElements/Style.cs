// Stand-in for UnityEngine.UIElements (UI Toolkit): inline styles and their value types. Values are kept
// as set; nothing is laid out, so resolved sizes come from the inline style or are 0.
using System;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum Overflow { Visible, Hidden }
    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }
    public enum LengthUnit { Pixel, Percent }
    public enum Repeat { NoRepeat, Space, Round, Repeat }
    public enum BackgroundSizeType { Length, Cover, Contain }

    public struct Length : IEquatable<Length>
    {
        public Length(float value, LengthUnit unit = LengthUnit.Pixel) { this.value = value; this.unit = unit; }
        public float value { get; set; }
        public LengthUnit unit { get; set; }
        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static implicit operator Length(float value) => new Length(value);
        public bool Equals(Length o) => value == o.value && unit == o.unit;
        public override bool Equals(object o) => o is Length l && Equals(l);
        public override int GetHashCode() => (value, unit).GetHashCode();
        public override string ToString() => unit == LengthUnit.Percent ? value + "%" : value + "px";
    }

    public struct StyleLength
    {
        public StyleLength(float v) : this(new Length(v)) { }
        public StyleLength(Length v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword keyword) { value = default; this.keyword = keyword; }
        public Length value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
        public static implicit operator StyleLength(StyleKeyword k) => new StyleLength(k);
    }

    public struct StyleFloat
    {
        public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword keyword) { value = 0f; this.keyword = keyword; }
        public float value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
        public static implicit operator StyleFloat(StyleKeyword k) => new StyleFloat(k);
    }

    public struct StyleColor
    {
        public StyleColor(Color v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleColor(StyleKeyword keyword) { value = default; this.keyword = keyword; }
        public Color value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleColor(Color v) => new StyleColor(v);
        public static implicit operator StyleColor(StyleKeyword k) => new StyleColor(k);
    }

    public struct StyleEnum<T> where T : struct, IConvertible
    {
        public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleEnum(StyleKeyword keyword) { value = default; this.keyword = keyword; }
        public T value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.keyword == b.keyword && a.value.Equals(b.value);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !(a == b);
        public override bool Equals(object obj) => obj is StyleEnum<T> other && this == other;
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
        public static implicit operator StyleEnum<T>(StyleKeyword k) => new StyleEnum<T>(k);
    }

    public struct Background
    {
        public Texture2D texture { get; set; }
        public Sprite sprite { get; set; }
        public static Background FromTexture2D(Texture2D t) => new Background { texture = t };
        public static Background FromSprite(Sprite s) => new Background { sprite = s };
    }

    public struct StyleBackground
    {
        public StyleBackground(Background v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v)) { }
        public StyleBackground(Sprite v) : this(Background.FromSprite(v)) { }
        public StyleBackground(StyleKeyword keyword) { value = default; this.keyword = keyword; }
        public Background value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleBackground(Background v) => new StyleBackground(v);
        public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v);
        public static implicit operator StyleBackground(StyleKeyword k) => new StyleBackground(k);
    }

    public struct BackgroundSize
    {
        public BackgroundSize(BackgroundSizeType type) { sizeType = type; x = y = default; }
        public BackgroundSize(Length x, Length y) { sizeType = BackgroundSizeType.Length; this.x = x; this.y = y; }
        public BackgroundSizeType sizeType { get; set; }
        public Length x { get; set; }
        public Length y { get; set; }
    }

    public struct StyleBackgroundSize
    {
        public StyleBackgroundSize(BackgroundSize v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleBackgroundSize(StyleKeyword keyword) { value = default; this.keyword = keyword; }
        public BackgroundSize value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleBackgroundSize(BackgroundSize v) => new StyleBackgroundSize(v);
        public static implicit operator StyleBackgroundSize(StyleKeyword k) => new StyleBackgroundSize(k);
    }

    public struct BackgroundRepeat
    {
        public BackgroundRepeat(Repeat x, Repeat y) { this.x = x; this.y = y; }
        public Repeat x { get; set; }
        public Repeat y { get; set; }
    }

    public struct StyleBackgroundRepeat
    {
        public StyleBackgroundRepeat(BackgroundRepeat v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleBackgroundRepeat(StyleKeyword keyword) { value = default; this.keyword = keyword; }
        public BackgroundRepeat value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleBackgroundRepeat(BackgroundRepeat v) => new StyleBackgroundRepeat(v);
        public static implicit operator StyleBackgroundRepeat(StyleKeyword k) => new StyleBackgroundRepeat(k);
    }

    public struct Translate
    {
        public Translate(Length x, Length y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
        public Length x { get; set; }
        public Length y { get; set; }
        public float z { get; set; }
    }

    public struct StyleTranslate
    {
        public StyleTranslate(Translate v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleTranslate(StyleKeyword keyword) { value = default; this.keyword = keyword; }
        public Translate value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleTranslate(Translate v) => new StyleTranslate(v);
        public static implicit operator StyleTranslate(StyleKeyword k) => new StyleTranslate(k);
    }

    /// <summary>
    /// Only these inline properties exist here; Unity's IStyle also has margins, padding, border
    /// widths, flex properties and more, so code that sets those does not compile against this
    /// stub.
    /// </summary>
    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength left { get; set; }
        StyleLength right { get; set; }
        StyleLength top { get; set; }
        StyleLength bottom { get; set; }
        StyleLength fontSize { get; set; }
        StyleLength letterSpacing { get; set; }
        StyleLength borderTopLeftRadius { get; set; }
        StyleLength borderTopRightRadius { get; set; }
        StyleLength borderBottomLeftRadius { get; set; }
        StyleLength borderBottomRightRadius { get; set; }
        StyleFloat opacity { get; set; }
        StyleColor color { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleBackgroundSize backgroundSize { get; set; }
        StyleBackgroundRepeat backgroundRepeat { get; set; }
        StyleTranslate translate { get; set; }
    }

    /// <summary>
    /// A property never set reads with keyword Undefined and a zero-valued value (0 px, Flex,
    /// Visible), and opacity reads as 1 with keyword Undefined, so it looks explicitly set; in
    /// Unity an inline property never set reads with keyword Null.
    /// </summary>
    internal sealed class InlineStyle : IStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleEnum<Visibility> visibility { get; set; }
        public StyleEnum<Overflow> overflow { get; set; }
        public StyleLength width { get; set; }
        public StyleLength height { get; set; }
        public StyleLength left { get; set; }
        public StyleLength right { get; set; }
        public StyleLength top { get; set; }
        public StyleLength bottom { get; set; }
        public StyleLength fontSize { get; set; }
        public StyleLength letterSpacing { get; set; }
        public StyleLength borderTopLeftRadius { get; set; }
        public StyleLength borderTopRightRadius { get; set; }
        public StyleLength borderBottomLeftRadius { get; set; }
        public StyleLength borderBottomRightRadius { get; set; }
        public StyleFloat opacity { get; set; } = 1f;
        public StyleColor color { get; set; }
        public StyleColor backgroundColor { get; set; }
        public StyleColor unityBackgroundImageTintColor { get; set; }
        public StyleBackground backgroundImage { get; set; }
        public StyleBackgroundSize backgroundSize { get; set; }
        public StyleBackgroundRepeat backgroundRepeat { get; set; }
        public StyleTranslate translate { get; set; }
    }

    public interface IResolvedStyle
    {
        float width { get; }
        float height { get; }
        float fontSize { get; }
        DisplayStyle display { get; }
        Visibility visibility { get; }
    }

    // Nothing is laid out: a size is the inline style's pixel value, else 0.
    internal sealed class ResolvedStyle : IResolvedStyle
    {
        private readonly VisualElement _e;
        public ResolvedStyle(VisualElement e) { _e = e; }
        private static float Pixels(StyleLength l) => l.keyword == StyleKeyword.Undefined && l.value.unit == LengthUnit.Pixel ? l.value.value : 0f;
        public float width => Pixels(_e.style.width);
        public float height => Pixels(_e.style.height);
        public float fontSize => Pixels(_e.style.fontSize);
        public DisplayStyle display => _e.style.display.value;
        /// <summary>
        /// Only this element's own inline value is read, with no stylesheet and nothing inherited
        /// from ancestors, unlike Unity, where resolved visibility is inherited from the parent.
        /// </summary>
        public Visibility visibility => _e.style.visibility.value;
    }
}
