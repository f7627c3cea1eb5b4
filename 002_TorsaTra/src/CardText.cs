using System.Globalization;
using TMPro;
using Utilities.TextRenderSystem;

/// <summary>
/// Plain-text setter for a card's TMP label, going through the multi-language adapter when one is
/// attached. Empty input leaves the label untouched by default; pass clearWhenEmpty = true to make
/// an empty value clear the label instead.
/// </summary>
public static class CardText
{
    /// <summary>
    /// Unicode code point of the Bangla digit zero; the other nine follow in order.
    /// </summary>
    const int BanglaDigitsBase = 0x09E6;

    public static void Set(TMP_Text label, string unicodeText, bool clearWhenEmpty = false)
    {
        // Null and empty count alike; by default they keep what the label already shows.
        if (label == null || (string.IsNullOrEmpty(unicodeText) && !clearWhenEmpty))
            return;

        if (label.TryGetComponent(out MultiLangTextAdapterAttachment adapter))
        {
            adapter.SetText(unicodeText ?? string.Empty);
            return;
        }

        label.text = MultiLangText.Process(unicodeText ?? string.Empty);
    }

    // Western digits in, Bangla digits out, everything else untouched so the number can sit inside a
    // longer sentence.
    public static string BanglaDigits(int value)
    {
        // Invariant culture keeps the digits plain ASCII and the minus sign '-', which is left as
        // is.
        char[] characters = value.ToString(CultureInfo.InvariantCulture).ToCharArray();
        for (int i = 0; i < characters.Length; i++)
        {
            if (characters[i] >= '0' && characters[i] <= '9')
                characters[i] = (char)(BanglaDigitsBase + (characters[i] - '0'));
        }

        return new string(characters);
    }
}
