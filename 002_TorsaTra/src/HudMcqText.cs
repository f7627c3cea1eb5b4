using System.Globalization;
using System.Text;
using UnityEngine;
using Utilities.TextRenderSystem;

/// <summary>The MCQ feature's text rules: a live translation wins, then the static line, processed by MultiLangText.
/// Digits are swapped one-to-one for Bangla ones; everything else passes through.</summary>
public static class HudMcqText
{
    /// <summary>The height the process gives a Bangla line its matras still fit in; plain Latin is left at the font's own height.</summary>
    public const float BanglaLineSpacing = 40f;

    /// <summary>
    /// The static Bangla is processed first and passed as the fallback the translation lookup may
    /// replace.
    /// </summary>
    public static string Resolve(string key, string bangla) => Loc.Resolve(key, MultiLangText.Process(bangla));

    /// <summary>Literal UI text from a serialized field: only the MultiLangText processing, no digit swap.</summary>
    public static string Plain(string text) => MultiLangText.Process(text);

    /// <summary>The height a Bangla run needs, 0 for plain Latin.</summary>
    public static float LineSpacing(string unicode)
    {
        // Any character in the Bangla block U+0980 to U+09FF makes the whole run take the Bangla
        // height.
        foreach (char c in unicode) if (c is >= '\u0980' and <= '\u09ff') return BanglaLineSpacing;
        return 0;
    }

    /// <summary>Arabic digits to Bangla ones while the language is Bangla: one-to-one, so a surrounding AutoSize keeps every instance fitting as is.
    /// The result still goes through MultiLangText.</summary>
    public static string Digits(int n) => Digits(n.ToString(CultureInfo.InvariantCulture));

    public static string Digits(string text)
    {
        // Outside Bangla the digits stay Latin but the text is still processed.
        if (Loc.CurrentLanguage != "bn") return MultiLangText.Process(text);
        var b = new StringBuilder(text.Length);
        // Bangla digits start at U+09E6, so '7' becomes U+09ED; one char per char keeps the
        // length.
        foreach (char c in text) b.Append(c is >= '0' and <= '9' ? (char)(0x09e6 + (c - '0')) : c);
        return MultiLangText.Process(b.ToString());
    }

    /// <summary>Seconds as mm:ss, rounded up and never below zero, in the current language's digits.</summary>
    public static string Clock(float seconds)
    {
        // Negative time shows 00:00; 61.2 seconds rounds up to 62 and reads 01:02.
        int s = Mathf.CeilToInt(Mathf.Max(0, seconds));
        // Minutes are not capped at 59, so 6000 seconds gives 100:00.
        return Digits($"{s / 60:00}:{s % 60:00}");
    }
}
