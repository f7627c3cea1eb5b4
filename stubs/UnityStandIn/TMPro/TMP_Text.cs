// Stand-in for TextMesh Pro (TMPro): the text components and font assets. Strings and settings are kept;
// textInfo is computed from the parsed characters; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
        Flush = 528, CenterGeoAligned = 546
    }
    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
    public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public enum FontWeight { Thin = 100, ExtraLight = 200, Light = 300, Regular = 400, Medium = 500, SemiBold = 600, Bold = 700, Heavy = 800, Black = 900 }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }
    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

    public class TMP_Asset : ScriptableObject
    {
        public Material material;
        // TMP identifies assets by a hash of their name (the same hash that <font="Name"> tags carry).
        public int hashCode => MaterialReferenceManager.GetSimpleHashCode(name);
    }
    public class TMP_FontAsset : TMP_Asset
    {
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();
        // No glyph atlas is rasterised from the font here: the new asset only gets its material.
        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            var asset = ScriptableObject.CreateInstance<TMP_FontAsset>();
            asset.material = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = font.name + " Material" };
            return asset;
        }
    }
    public class TMP_SpriteAsset : TMP_Asset { }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        private TextAlignmentOptions _alignment = TextAlignmentOptions.TopLeft;
        private TMP_TextInfo _textInfo;
        private bool _dirty = true;

        // TMP regenerates a changed text once a frame, before the canvas renders (and at once on
        // ForceMeshUpdate); each regeneration refreshes textInfo and sends TEXT_CHANGED_EVENT.
        private static readonly HashSet<TMP_Text> Pending = new HashSet<TMP_Text>();
        static TMP_Text()
        {
            UnityStandIn.Engine.FrameTickers.Add(() =>
            {
                var texts = new List<TMP_Text>(Pending);
                Pending.Clear();
                foreach (var t in texts) if (t != null && t.IsActive() && t._dirty) t.GenerateTextInfo();
            });
            UnityStandIn.Engine.ResetHooks += () => { Pending.Clear(); TMPro_EventManager.TEXT_CHANGED_EVENT.Clear(); };
        }
        public static event Func<int, string, TMP_FontAsset> OnFontAssetRequest;
        public TMP_TextInfo textInfo => _textInfo ??= new TMP_TextInfo();
        public override void SetVerticesDirty() { _dirty = true; Pending.Add(this); }
        protected override void OnEnable() { base.OnEnable(); SetVerticesDirty(); }

        public virtual string text { get => m_text; set { m_text = value ?? ""; SetVerticesDirty(); } }
        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
        // TMP's SetText formats {0}, {0:2} (two decimals) and the like with the given numbers.
        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0);
        public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1);
        public void SetText(string sourceText, float arg0, float arg1, float arg2) => text = Format(sourceText, arg0, arg1, arg2);
        public void SetText(System.Text.StringBuilder sourceText) => text = sourceText.ToString();
        private static string Format(string source, params float[] args)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < source.Length; i++)
            {
                int close = source[i] == '{' ? source.IndexOf('}', i) : -1;
                if (close < 0) { sb.Append(source[i]); continue; }
                var spec = source.Substring(i + 1, close - i - 1).Split(':');
                if (!int.TryParse(spec[0], out int index) || index >= args.Length) { sb.Append(source[i]); continue; }
                int decimals = spec.Length > 1 && int.TryParse(spec[1], out int d) ? d : 0;
                sb.Append(args[index].ToString("F" + decimals, CultureInfo.InvariantCulture));
                i = close;
            }
            return sb.ToString();
        }

        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        // As in TMP, reading fontMaterial gives the text its own instance of its shared material (or its
        // font's); a text with no font asset (TMP Settings holds no default one here) gets a blank one.
        private Material _fontMaterial;
        public Material fontMaterial
        {
            get => _fontMaterial ??= (fontSharedMaterial ?? font?.material) is Material shared ? new Material(shared) : new Material(Shader.Find("TextMeshPro/Distance Field"));
            set => _fontMaterial = value;
        }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public FontWeight fontWeight { get; set; } = FontWeight.Regular;
        public TextAlignmentOptions alignment { get => _alignment; set => _alignment = value; }
        public HorizontalAlignmentOptions horizontalAlignment { get => (HorizontalAlignmentOptions)((int)_alignment & 0xFF); set => _alignment = (TextAlignmentOptions)(((int)_alignment & 0xFF00) | (int)value); }
        public VerticalAlignmentOptions verticalAlignment { get => (VerticalAlignmentOptions)((int)_alignment & 0xFF00); set => _alignment = (TextAlignmentOptions)(((int)_alignment & 0xFF) | (int)value); }
        public bool richText { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; }
        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float paragraphSpacing { get; set; }
        public Vector4 margin { get; set; }
        /// <summary>
        /// These limits and firstVisibleCharacter are only stored: GenerateTextInfo marks every
        /// non-space character visible, while TMP hides characters outside them.
        /// </summary>
        public int maxVisibleCharacters { get; set; } = 99999;
        public int maxVisibleLines { get; set; } = 99999;
        public int maxVisibleWords { get; set; } = 99999;
        public int firstVisibleCharacter { get; set; }
        public bool isRightToLeftText { get; set; }
        public bool autoSizeTextContainer { get; set; }
        /// <summary>
        /// Always false here, as overflowMode and auto-sizing are never applied; TMP reports
        /// whether the text exceeds its container.
        /// </summary>
        public bool isTextOverflowing => false;
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public Color outlineColor { get; set; } = Color.black;
        public float outlineWidth { get; set; }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public TMP_SpriteAsset spriteAsset { get; set; }
        public int pageToDisplay { get; set; } = 1;
        // No font is rasterised: sizes are estimated from the character count and font size.
        public float preferredWidth => GetPreferredValues(m_text).x;
        public float preferredHeight => GetPreferredValues(m_text).y;
        public float renderedWidth => preferredWidth;
        public float renderedHeight => preferredHeight;
        public Vector2 GetPreferredValues() => GetPreferredValues(m_text);
        public Vector2 GetPreferredValues(string text)
        {
            var lines = (text ?? "").Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
        }
        /// <summary>
        /// The width and height are ignored, so no wrapping is estimated; TMP lays the text out
        /// within them.
        /// </summary>
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(m_text);
        public Vector2 GetPreferredValues(string text, float width, float height) => GetPreferredValues(text);
        /// <summary>
        /// Any &lt;...&gt; span is removed; TMP strips only the tags it recognises and shows
        /// unknown ones as text.
        /// </summary>
        public string GetParsedText() => richText ? System.Text.RegularExpressions.Regex.Replace(m_text, "<[^<>]+>", "") : m_text;
        /// <summary>
        /// Regenerates even on an inactive object, whatever ignoreActiveState says; TMP skips an
        /// inactive text unless that flag is set.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => GenerateTextInfo();

        // Nothing is drawn: the characters are parsed for real (rich-text tags stripped) and each visible
        // one gets a quad placed from the font size alone (advance fontSize/2, line height 1.2 fontSize).
        private void GenerateTextInfo()
        {
            _dirty = false;
            Pending.Remove(this);
            if (richText && OnFontAssetRequest != null)
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(m_text, "<font=\"?([^\">]+)\"?>"))
                {
                    string fontName = m.Groups[1].Value;
                    int hash = MaterialReferenceManager.GetSimpleHashCode(fontName);
                    if (!MaterialReferenceManager.TryGetFontAsset(hash, out _) && OnFontAssetRequest(hash, fontName) is TMP_FontAsset found)
                        MaterialReferenceManager.AddFontAsset(found);
                }
            string parsed = GetParsedText();
            var info = textInfo;
            Color32 c = color;
            var r = rectTransform != null ? rectTransform.rect : new Rect(0, 0, 0, 0);
            float advance = fontSize * 0.5f, lineHeight = fontSize * 1.2f, x = r.xMin, top = r.yMax;
            int visible = 0;
            foreach (char ch in parsed) if (!char.IsWhiteSpace(ch) && !char.IsControl(ch)) visible++;
            info.characterCount = parsed.Length;
            info.characterInfo = new TMP_CharacterInfo[parsed.Length];
            var vertices = new Vector3[visible * 4];
            var colors = new Color32[visible * 4];
            int v = 0;
            for (int i = 0; i < parsed.Length; i++)
            {
                char ch = parsed[i];
                bool shown = !char.IsWhiteSpace(ch) && !char.IsControl(ch);
                // Every character uses material reference 0 and all quads go into one meshInfo
                // entry; TMP gives each font or sprite asset in use its own.
                info.characterInfo[i] = new TMP_CharacterInfo { isVisible = shown, vertexIndex = shown ? v : 0, materialReferenceIndex = 0 };
                if (ch == '\n') { x = r.xMin; top -= lineHeight; continue; }
                if (shown)
                {
                    vertices[v] = new Vector3(x, top - fontSize); vertices[v + 1] = new Vector3(x, top);
                    vertices[v + 2] = new Vector3(x + advance, top); vertices[v + 3] = new Vector3(x + advance, top - fontSize);
                    for (int k = 0; k < 4; k++) colors[v + k] = c;
                    v += 4;
                }
                x += advance;
            }
            var mesh = new Mesh { vertices = vertices, colors32 = colors };
            info.meshInfo = new[] { new TMP_MeshInfo { vertices = vertices, colors32 = colors, mesh = mesh } };
            TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this);
        }
        public void Rebuild() { }
        public void UpdateGeometry(Mesh mesh, int index) { }
        public virtual void UpdateMeshPadding() { }
        /// <summary>
        /// Empty: edits to meshInfo vertices and colors reach no mesh here; TMP's UpdateVertexData
        /// uploads them to the text's geometry.
        /// </summary>
        public virtual void UpdateVertexData() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }
}
