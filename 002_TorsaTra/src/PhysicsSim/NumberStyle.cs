using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace PhysicsSim
{
    /// <summary>
    /// Controls how solved numbers appear in every force statement / force-reason line.
    /// The whole point: so that 'either value t = 5 or 10' renders as 'either value t =  5 or 10',
    /// with every digit the same width, instead of 'either value t = 5 or  10'.
    /// </summary>
    [Serializable]
    public struct NumberStyle
    {
        [TooltipAttribute("Monospace width (em) for the digits — every digit takes the same width. 0 = off.")]
        public float monospaceEm;

        [TooltipAttribute("Pad the number to this many characters so 5 and 10 occupy the same space. Use 3 if a value can reach 100+. 0 = off.")]
        public int padWidth;

        [TooltipAttribute("Convert 0-9 to ০-৯. Keep OFF for Bijoy/SutonnyMJ (ANSI) fonts — they already draw Bangla digits.")]
        public bool bengaliDigits;

        public bool UsesMonospace => monospaceEm > 0.001f;

        public static NumberStyle Default => new NumberStyle
        {
            monospaceEm = 0.55f,
            padWidth = 2,
            bengaliDigits = false,
        };
    }

    /// <summary>
    /// Pure builder for the textual force statements. No Unity scene state.
    ///
    /// Two modes:
    ///  - <see cref="Build"/>       => plain string, values resolved by token.
    ///  - <see cref="BuildTmpFormat"/> => a TMP {0:N} template so the value is substituted at set time by
    ///    TMP_Text.SetText, with mspace applied around the number.
    ///
    /// Templates use single-brace tokens only: {m} {u} {v} {t} {s}.
    /// </summary>
    public static class ForceStatement
    {
        const string NumberFormat = "0.##";

        // ---------------------------------------------------------------
        //  Number formatting
        // ---------------------------------------------------------------

        static readonly StringBuilder TemplateBuffer = new StringBuilder(512);
        static readonly StringBuilder NumberBuffer = new StringBuilder(64);
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        const string EmFormat = "0.###";

        /// <summary>Plain (invariant) number, no styling.</summary>
        public static string Plain(float value, bool bengaliDigits = false)
        {
            // The invariant culture keeps '.' as the decimal point whatever the device locale;
            // "0.##" trims trailing zeros, so 2.50 becomes "2.5".
            string s = value.ToString(NumberFormat, Invariant);
            return bengaliDigits ? ToBengaliDigits(s) : s;
        }

        static string Format(float value, in NumberStyle style)
        {
            string digits = Plain(value, style.bengaliDigits);

            if (style.padWidth > digits.Length)
                digits = digits.PadRight(style.padWidth);

            NumberStyle mono = style;
            if (!mono.UsesMonospace)
                return digits;

            // The shared buffer makes this not reentrant and not thread-safe; the result is copied
            // out before returning.
            NumberBuffer.Clear();
            AppendMonospaceOpen(NumberBuffer, style);
            NumberBuffer.Append(digits);
            AppendMonospaceClose(NumberBuffer);
            return NumberBuffer.ToString();
        }

        // ---------------------------------------------------------------
        //  Plain-string build (values resolved by token)
        // ---------------------------------------------------------------

        public static string Build(
            string template,
            IReadOnlyDictionary<string, float> values,
            in NumberStyle style)
        {
            if (string.IsNullOrEmpty(template))
                return string.Empty;
            if (values == null)
                return template;

            // The shared static buffer means Build must not be called from several threads at
            // once.
            TemplateBuffer.Clear();
            TemplateBuffer.Append(template);

            string[] ids = ForceIds.All;
            string[] tokens = ForceIds.AllTokens;

            for (int i = 0; i < ids.Length; i++)
            {
                // Ids missing from the dictionary leave v at 0, so their tokens still render as
                // "0".
                values.TryGetValue(ids[i], out float v);
                // Every occurrence of each token is replaced, including tokens for unknowns, which
                // then show 0 as well.
                TemplateBuffer.Replace(tokens[i], Format(v, style));
            }

            return TemplateBuffer.ToString();
        }

        // ---------------------------------------------------------------
        //  TMP {0:N} template build (mspace around the substituted value)
        // ---------------------------------------------------------------

        public static string BuildTmpFormat(in NumberStyle style, int decimals, string prefix, string suffix)
        {
            StringBuilder sb = new StringBuilder(96);
            AppendFixed(sb, prefix);
            AppendMonospaceOpen(sb, style);
            // For example, decimals = 2 gives "{0:2}", which TMP_Text.SetText reads as two decimal
            // places; the clamp keeps the count to one digit.
            sb.Append("{0:").Append(Mathf.Clamp(decimals, 0, 9)).Append('}');
            // The close tag is added only if an open tag was written, so the markup stays
            // balanced.
            AppendMonospaceCloseIf(sb, style);
            AppendFixed(sb, suffix);
            return sb.ToString();
        }

        /// <summary>Append fixed text, dropping literal braces so they cannot break a TMP {N} format template.</summary>
        static void AppendFixed(StringBuilder sb, string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                switch (c)
                {
                    case '{':
                        continue;
                    case '}':

                        continue;
                }
                sb.Append(c);
            }
        }

        // ---------------------------------------------------------------
        //  Monospace markup
        // ---------------------------------------------------------------

        static void AppendMonospaceOpen(StringBuilder sb, in NumberStyle style)
        {
            NumberStyle mono = style;
            if (!mono.UsesMonospace)
                return;

            // <nobr> stops word-wrap from breaking the value.
            sb.Append("<nobr><mspace=")
              .Append(style.monospaceEm.ToString(EmFormat, Invariant))
              .Append("em>");
        }

        static void AppendMonospaceClose(StringBuilder sb)
        {
            sb.Append("</mspace></nobr>");
        }

        static void AppendMonospaceCloseIf(StringBuilder sb, in NumberStyle style)
        {
            NumberStyle mono = style;
            if (mono.UsesMonospace)
                AppendMonospaceClose(sb);
        }

        // ---------------------------------------------------------------
        //  Bangla digits (only reached when NumberStyle.bengaliDigits == true)
        // ---------------------------------------------------------------

        public static string ToBengaliDigits(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var result = text.ToCharArray();
            for (int i = 0; i < result.Length; i++)
            {
                char c = result[i];
                if (c >= '0' && c <= '9')
                    result[i] = (char)('০' + (c - '0'));
            }

            return new string(result);
        }
    }
}
