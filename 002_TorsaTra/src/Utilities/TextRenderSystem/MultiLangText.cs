using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Utilities.TextRenderSystem
{
    /// <summary>
    /// Converts mixed Unicode/Bijoy string to TMP rich text with per-run font switching.
    ///
    /// Routing:
    ///   &lt;en&gt;TEXT&lt;/en&gt;   -&gt; LiberationSans SDF as-is (Latin only, no conversion)
    ///   &lt;math&gt;TEXT&lt;/math&gt; -&gt; MathFont as-is (math symbols, no conversion)
    ///   &lt;sci&gt;TEXT&lt;/sci&gt;   -&gt; LiberationSans SDF + italic
    ///   no wrapper              -&gt; auto-detect: Latin runs -&gt; LiberationSans, math runs -&gt; MathFont, rest -&gt; Bijoy
    ///
    /// Adding a new language/script: add an entry to <c>_fontMap</c> and register a TMP_FontAsset
    /// with that font name so TmpFontTagResolver can resolve the <c>&lt;font&gt;</c> tag.
    /// </summary>
    public static class MultiLangText
    {
        /// Fonts are referenced BY NAME; TMP resolves a <font="..."> tag at runtime via
        /// TMP_Text.OnFontAssetRequest, which TmpFontTagResolver wires up.
        static readonly Dictionary<string, string> _fontMap = new Dictionary<string, string>
        {
            { "en",   "LiberationSans SDF" },   // Latin, no conversion
            { "sci",  "LiberationSans SDF" },   // science/Latin vocab, same font, italic
            { "math", "MathFont" },              // Greek, sub/sup, letterlike, arrows, math operators
        };

        // Tags rendered in italic.
        static readonly HashSet<string> _italic = new HashSet<string> { "sci" };

        // Each match ends at the first closing tag of the same name, so nesting a tag
        // inside itself is not supported.
        static Regex _rx;
        static Regex Rx
        {
            get
            {
                if (_rx != null) return _rx;
                // Match any registered tag name, opening or closing
                string alt = string.Join("|", _fontMap.Keys);
                // The \1 backreference requires the closing tag to match the opening one, so
                // <en>…</math> is not a match and gets auto-detected instead.
                _rx = new Regex($"<({alt})>(.*?)<\\/\\1>", RegexOptions.Singleline | RegexOptions.Compiled);
                return _rx;
            }
        }

        const int CacheLimit = 512;
        static readonly Dictionary<string, string> _cache = new Dictionary<string, string>(CacheLimit);

        // A western digit as its Bangla digit; any other character as it is.
        public static char BanglaDigit(char c) => c >= '0' && c <= '9' ? (char)('\u09E6' + (c - '0')) : c;

        public static string Process(this string input)
        {
            if (string.IsNullOrEmpty(input)) return input;

            // The cache is keyed on the raw input. When 512 entries are reached it is emptied
            // wholesale rather than evicted one by one.
            if (_cache.TryGetValue(input, out var cached)) return cached;

            var result = ProcessUncached(input);

            if (_cache.Count >= CacheLimit) _cache.Clear();
            _cache[input] = result;

            return result;
        }

        static string ProcessUncached(string input)
        {
            // No-tag fast path: no Latin/math -> straight conversion
            if (!input.Contains('<') && !ContainsNonBijoy(input))
                return UnicodeToAnsiV2.Convert(input);

            var sb = new StringBuilder(input.Length * 2);
            int last = 0;

            foreach (Match m in Rx.Matches(input))
            {
                int before = m.Index - last;
                if (before > 0)
                    sb.Append(AutoTagAndConvert(input.Substring(last, before)));

                string tag = m.Groups[1].Value;  // a registered tag name
                string seg = m.Groups[2].Value;

                string fontName = _fontMap[tag];
                bool   ita       = _italic.Contains(tag);

                sb.Append("<font=\"").Append(fontName).Append("\">");
                if (ita) sb.Append("<i>");
                // The wrapped text is copied as-is, without conversion, even if it holds Bengali.
                sb.Append(seg);
                if (ita) sb.Append("</i>");
                sb.Append("</font>");

                last = m.Index + m.Length;
            }

            if (last < input.Length)
                sb.Append(AutoTagAndConvert(input.Substring(last)));

            return sb.ToString();
        }

        /// <summary>
        /// Split a run containing Bengali, Latin and math characters into alternating
        /// &lt;font&gt; tags. Math runs are checked before Latin and are never passed
        /// through the Bijoy conversion; only the remaining runs are converted.
        /// </summary>
        static string AutoTagAndConvert(string seg)
        {
            if (string.IsNullOrEmpty(seg)) return seg;
            // Characters inside <...> are ignored here, so existing rich-text tags alone don't
            // force the slow path.
            if (!ContainsNonBijoyOutsideTags(seg))   // pure Bijoy or pure runs
                return UnicodeToAnsiV2.Convert(seg);

            const string latinFont = "LiberationSans SDF";
            const string mathFont  = "MathFont";
            var sb = new StringBuilder(seg.Length * 2);
            int i = 0, n = seg.Length;

            while (i < n)
            {
                // Skip any inline tags already in the text, like <i> or <b>.
                // An unclosed tag at end-of-input is copied literally.
                if (seg[i] == '<')
                {
                    int start = i;
                    while (i < n && seg[i] != '>') i++;
                    if (i < n) i++;  // include the '>' itself
                    sb.Append(seg, start, i - start);
                    continue;
                }

                // math: checked before Latin
                if (NeedsMathFont(seg[i]))
                {
                    int start = i;
                    while (i < n && NeedsMathFont(seg[i])) i++;
                    sb.Append("<font=\"").Append(mathFont).Append("\">");
                    sb.Append(seg, start, i - start);
                    sb.Append("</font>");
                    continue;
                }

                if (NeedsLatinFont(seg[i]))
                {
                    int start = i;
                    while (i < n && NeedsLatinFont(seg[i])) i++;
                    sb.Append("<font=\"").Append(latinFont).Append("\">");
                    sb.Append(seg, start, i - start);
                    sb.Append("</font>");
                }
                else
                {
                    int start = i;
                    while (i < n && !NeedsLatinFont(seg[i]) && !NeedsMathFont(seg[i]) && seg[i] != '<') i++;
                    sb.Append(UnicodeToAnsiV2.Convert(seg.Substring(start, i - start)));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The 0x20–0xFF range already covers the letters and digits, so spaces and punctuation
        /// also count as Latin and split Bengali runs.
        /// </summary>
        static bool NeedsLatinFont(char c)
            => (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')
               || (c >= 0x0020 && c <= 0x00FF);  // Basic Latin and Latin-1 go to LiberationSans

        /// <summary>
        /// Which codepoints go to MathFont instead of the Latin font.
        /// </summary>
        static bool NeedsMathFont(char c)
        {
            int cp = c;
            return (cp >= 0x0370 && cp <= 0x03FF)    // Greek
                || (cp >= 0x2070 && cp <= 0x209F)    // superscripts and subscripts
                || (cp >= 0x2100 && cp <= 0x214F)    // letterlike symbols
                || (cp >= 0x2190 && cp <= 0x21FF)    // arrows
                || (cp >= 0x2200 && cp <= 0x22FF)    // mathematical operators
                || (cp >= 0x2300 && cp <= 0x23FF)    // miscellaneous technical
                || (cp >= 0x27C0 && cp <= 0x27EF)    // miscellaneous mathematical symbols A
                || (cp >= 0x2980 && cp <= 0x29FF)    // miscellaneous mathematical symbols B
                || (cp >= 0x2A00 && cp <= 0x2AFF);   // supplemental mathematical operators
        }


        static bool ContainsNonBijoy(string s)
        {
            foreach (char c in s)
            {
                if (NeedsLatinFont(c) || NeedsMathFont(c))
                    return true;
            }
            return false;
        }

        static bool ContainsNonBijoyOutsideTags(string s)
        {
            // Cheap check: single pass, no regex alloc
            bool inTag = false;
            foreach (char c in s)
            {
                if (c == '<') { inTag = true; continue; }
                if (c == '>') { inTag = false; continue; }
                if (inTag) continue;
                if (NeedsLatinFont(c) || NeedsMathFont(c))
                    return true;
            }
            return false;
        }
    }
}
