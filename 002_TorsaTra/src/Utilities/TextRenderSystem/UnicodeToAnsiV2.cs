using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Utilities.TextRenderSystem
{
    /// <summary>
    /// Converts Unicode Bangla text to the AnsiV2 encoding used by TextRenderSystem.
    /// 
    /// Handles:
    /// - Independent consonants
    /// - Consonant + vowel sign combinations (pre-base signs are moved in front)
    /// - Reph (র + hasanta) and phala forms
    /// - Conjunct consonants (e.g. ক্ষ্ম)
    /// - Nukta variants (য়, ড়, ঢ়)
    /// - Independent vowels
    /// - Vowel signs (matras)
    /// - Digits
    /// - Special characters (Anusvara, Chandrabindu, Visarga)
    /// - Bengali punctuation (।) and Unicode quotes
    /// 
    /// Methods <see cref="Convert"/>, <see cref="GetMappings"/> are used by
    /// TextRenderSystem for runtime text conversion and font generation.
    /// </summary>
    public static class UnicodeToAnsiV2
    {
        /// <summary>
        /// The range runs from the AA sign to the AU sign, so it also covers the E, AI, O and AU
        /// signs and the vocalic R sign. Any one of these sends a match to the vowel-sign branch of
        /// Replacer.
        /// </summary>
        static readonly Regex _anyMatra = new Regex(@"[া-ৌ]", RegexOptions.Compiled);
        /// <summary>
        /// These are the signs written after the consonant cluster, including the AU length mark. A
        /// cluster carrying one of them keeps its usual order.
        /// </summary>
        static readonly Regex _postMatra = new Regex(@"[াীুূৗৃ]", RegexOptions.Compiled);
        /// <summary>
        /// These are the signs the AnsiV2 output writes before the cluster, even though Unicode
        /// stores them after it.
        /// </summary>
        static readonly Regex _preMatra = new Regex(@"[িেৈ]", RegexOptions.Compiled);
        // Phala = optional ZWJ + hasanta + one of য র ল
        static readonly Regex _phala = new Regex("\u200D?্[য-ল]", RegexOptions.Compiled);

        /// <summary>
        /// Convert Unicode Bangla string to AnsiV2 string.
        /// </summary>
        public static string Convert(string unicode)
        {
            // A null input comes back as null and an empty input comes back empty. Nothing is
            // matched in either case.
            if (string.IsNullOrEmpty(unicode))
                return unicode;

            // Normalize nukta variants to precomposed forms
            unicode = unicode.Replace("য়", "\u09DF")   // য + nukta -> য়
                             .Replace("ড়", "\u09DC")   // ড + nukta -> ড়
                             .Replace("ঢ়", "\u09DD");  // ঢ + nukta -> ঢ়

            // Matches are found left to right and never overlap. Each match is replaced as a unit,
            // so a reordered sign never leaves its own syllable.
            return _rx.Replace(unicode, _eval);
        }

        /// <summary>
        /// Get the full mapping dictionary for use by TextRenderSystem font generation.
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, string>> GetMappings()
        {
            // This hands out the live dictionary and not a copy. A caller that casts it back and
            // changes it would change how Convert behaves.
            return _map;
        }

        // -------------------------------------------------------------
        // Conversion dictionary: Unicode -> AnsiV2
        // Keys  : Unicode sequences (consonant clusters, single chars)
        // Values: AnsiV2 sequences
        // -------------------------------------------------------------
        static readonly Dictionary<string, string> _map = new Dictionary<string, string>
        {
            {"।", "|"},     // Bengali danda
            {"‘", "Ô"},      // left single quote
            {"’", "Õ"},      // right single quote
            {"“", "Ò"},      // left double quote
            {"”", "Ó"},      // right double quote

            // --- Reph forms (র + hasanta + consonant) ---
            {"র্ক", "K©"},
            {"র্খ", "L©"},
            {"র্গ", "M©"},
            {"র্ঘ", "N©"},
            {"র্ঙ", "O©"},
            {"র্চ", "P©"},
            {"র্ছ", "Q©"},
            {"র্জ", "R©"},
            {"র্ঝ", "S©"},
            {"র্ঞ", "T©"},
            {"র্ট", "U©"},
            {"র্ঠ", "V©"},
            {"র্ড", "W©"},
            {"র্ঢ", "X©"},
            {"র্ণ", "Y©"},
            {"র্ত", "Z©"},
            {"র্দ", "`©"},
            {"র্থ", "_©"},
            {"র্ধ", "a©"},
            {"র্ন", "b©"},
            {"র্প", "c©"},
            {"র্ফ", "d©"},
            {"র্ব", "e©"},
            {"র্ভ", "f©"},
            {"র্ম", "g©"},
            {"র্য", "h©"},
            {"র্র", "i©"},
            {"র্ল", "j©"},
            {"র্শ", "k©"},
            {"র্ষ", "l©"},
            {"র্স", "m©"},
            {"র্হ", "n©"},
            {"র্\u09DF", "q©"}, // র + hasanta + য়

            // Explicit pattern: র + ZWJ + hasanta + য → ra + ya-phala
            {"র\u200D্য", "i¨"},

            // --- Conjuncts with special forms ---
            {"ম্প্র", "¤cÖ"},
            {"ক্ষ্ম", "²"},
            {"স্ক্র", "¯Œ"},
            {"ষ্ক্র", "®Œ"},
            {"ঙ্ক্ষ", "•¶"},
            {"চ্ছ্ব", "”Q¡"},
            {"জ্জ্ব", "¾¡"},
            {"ত্ত্ব", "Ë¡"},
            {"ন্ত্ব", "šÍ¡"},
            {"ন্ত্র", "š¿"},
            {"স্ত্র", "¯¿"},
            {"স্ত্ব", "¯Í¡"},
            {"ম্ভ্র", "¤£"},
            {"ন্দ্ব", "›Ø"},
            {"্র্য", "Ö¨"},
            {"দ্ভ্র", "™£"},
            {"ক্ষ্ন", "¶è"},
            {"ক্ষ্ণ", "¶è"},
            {"ধ্ন", "aœ"},
            {"ক্ন", "Kè"},
            {"ঘ্ন", "Nœ"},
            {"গ্ব", "M¦"},
            {"ফ্ত", "d&Z"},  // Bengali ফ্ত conjunct uses ampersand

            // --- Conjuncts and consonant + vowel sign ligatures ---
            {"ছ্ব", "Q¡"},
            {"চ্ব", "P¡"},
            {"ক্ম", "´"},
            {"ক্ক", "°"},
            {"ক্ট", "±"},
            {"ক্ত", "³"},
            {"ক্ব", "K¡"},
            {"ক্র", "µ"},
            {"ক্ল", "K¬"},
            {"ক্ষ", "¶"},
            {"ক্স", "·"},
            {"গু", "¸"},
            {"চূ", "P‚"},
            {"গ্ধ", "»"},
            {"গ্ন", "Mœ"},
            {"গ্ম", "M¥"},
            {"গ্ল", "Mø"},
            {"গ্লু", "Møæ"},
            {"গ্র", "MÖ"},
            {"গ্রু", "MÖæ"},
            {"গ্রূ", "MÖƒ"},
            {"দ্রু", "`ªæ"},
            {"দ্রূ", "`ªƒ"},
            {"ব্র", "eÖ"},
            {"ব্রু", "eÖæ"},
            {"ব্রূ", "eÖƒ"},
            {"ত্রু", "Îæ"},
            {"ত্রূ", "Îƒ"},
            {"ভ্রু", "åæ"},
            {"ভ্রূ", "åƒ"},

            // --- Two-consonant conjuncts ---
            {"ঙ্ক", "¼"},
            {"ঙ্খ", "•L"},
            {"ঙ্গ", "½"},
            {"ঙ্গু", "½y"},
            {"ঙ্ঘ", "•N"},
            {"চ্চ", "”P"},
            {"চ্ছ", "”Q"},
            {"চ্ঞ", "T"},
            {"জ্জ", "¾"},
            {"জ্ঝ", "À"},
            {"জ্ঞ", "Á"},
            {"জ্ব", "R¡"},
            {"ঞ্চ", "Â"},
            {"ঞ্ছ", "Ã"},
            {"ঞ্জ", "Ä"},
            {"ঞ্ঝ", "Å"},
            {"ট্ট", "Æ"},
            {"ট্ব", "U¡"},
            {"ট্ম", "U¥"},
            {"ড্ড", "Ç"},
            {"ড্র", "Wª"},
            {"ণ্ট", "È"},
            {"ণ্ঠ", "É"},
            {"ণ্ড", "Ð"},
            {"ণ্ব", "Y^"},
            {"ণ্ণ", "Yœ"},
            {"ণ্ন", "Yœ"},
            {"ন্স", "Ý"},
            {"ন্তু", "š‘"},
            {"ত্ত", "Ë"},
            {"ত্থ", "Ì"},
            {"ত্ন", "Zœ"},
            {"ত্ম", "Z¥"},
            {"ত্ব", "Z¡"},
            {"ত্র", "Î"},
            {"থ্ব", "_¡"},
            {"দ্গ", "˜M"},
            {"দ্ঘ", "˜N"},
            {"দ্দ", "Ï"},
            {"দ্ধ", "×"},
            {"দ্ব", "Ø"},
            {"দ্ভ", "™¢"},
            {"দ্ম", "Ù"},
            {"দ্র", "`ª"},
            {"ধ্ব", "aŸ"},
            {"ধ্ম", "a¥"},
            {"ন্ট", "›U"},
            {"ন্ঠ", "Ú"},
            {"ন্ড", "Û"},
            {"ন্ত", "šÍ"},
            {"ন্থ", "š’"},
            {"ন্দ", "›`"},
            {"ন্ধ", "Ü"},
            {"ন্ন", "bœ"},
            {"ন্ব", "š^"},
            {"ন্ম", "b¥"},
            {"প্ট", "Þ"},
            {"প্ত", "ß"},
            {"প্ন", "cœ"},
            {"প্প", "à"},
            {"প্ল", "cø"},
            {"প্র", "cÖ"},
            {"প্রু", "cÖæ"},
            {"প্লু", "cøæ"},
            {"প্স", "á"},
            {"ফ্ল", "d¬"},
            {"ফ্র", "d«"},
            {"ফ্রু", "d«æ"},
            {"ফ্রূ", "d«ƒ"},
            {"ব্জ", "â"},
            {"ব্দ", "ã"},
            {"ব্ধ", "ä"},
            {"ব্ব", "eŸ"},
            {"ব্ল", "eø"},
            {"ভ্র", "å"},
            {"ম্ন", "gœ"},
            {"ম্প", "¤ú"},
            {"ম্ফ", "ç"},
            {"ম্ব", "¤^"},
            {"ম্ভ", "¤¢"},
            {"ম্ম", "¤§"},
            {"ম্ল", "¤ø"},

            // --- Matra conjunct ligatures (consonant + matra together) ---
            {"রু", "iæ"},  // ra + u sign ligature
            {"রূ", "iƒ"},  // ra + uu sign ligature
            {"\u09DCু", "o–"},
            {"\u09DDু", "p–"},

            {"ল্ক", "é"},
            {"ল্গ", "ê"},
            {"ল্ট", "ë"},
            {"ল্ড", "ì"},
            {"ল্প", "í"},
            {"ল্ফ", "î"},
            {"ল্ব", "j¦"},
            {"ল্ম", "j¥"},
            {"ল্ল", "jø"},
            {"শু", "ï"},
            {"শ্চ", "ð"},
            {"শ্ছ", "ñ"},
            {"শ্ন", "kœ"},
            {"শ্ব", "k¦"},
            {"শ্ম", "k¥"},
            {"শ্ল", "kø"},
            {"শ্র", "kÖ"},
            {"শ্রু", "kÖæ"},
            {"ষ্ক", "®‹"},
            {"ষ্ট", "ó"},
            {"ষ্ঠ", "ô"},
            {"ষ্ণ", "ò"},
            {"ষ্প", "®ú"},
            {"ষ্ফ", "õ"},
            {"ষ্ম", "®§"},
            {"স্ক", "¯‹"},
            {"স্ট", "÷"},
            {"স্খ", "ö"},
            {"স্ত", "¯Í"},
            {"স্তু", "¯‘"},
            {"স্থ", "¯’"},
            {"স্ন", "mœ"},
            {"স্প", "¯ú"},
            {"স্ফ", "ù"},
            {"স্ব", "¯^"},
            {"স্ম", "¯§"},
            {"স্ল", "¯ø"},
            {"হু", "û"},
            {"হ্ণ", "nè"},
            {"হ্ব", "nŸ"},
            {"হ্ন", "ý"},
            {"হ্ম", "þ"},
            {"হ্ল", "n¬"},
            {"হৃ", "ü"},

            // --- Reph and phala signs ---
            {"র্", "©"},    // reph
            {"্র", "ª"},   // ra-phala
            {"্য", "¨"},   // ya-phala
            {"্ল", "ø"},   // la-phala

            {"্", "&"},     // bare hasanta

            // --- Independent vowels ---
            {"আ", "Av"},
            {"অ", "A"},
            {"ই", "B"},
            {"ঈ", "C"},
            {"উ", "D"},
            {"ঊ", "E"},
            {"ঋ", "F"},
            {"এ", "G"},
            {"ঐ", "H"},
            {"ও", "I"},
            {"ঔ", "J"},

            // --- Consonants ---
            {"ক", "K"},    // KA
            {"খ", "L"},    // KHA
            {"গ", "M"},    // GA
            {"ঘ", "N"},    // GHA
            {"ঙ", "O"},    // NGA
            {"চ", "P"},    // CHA
            {"ছ", "Q"},    // CHHA
            {"জ", "R"},    // JA
            {"ঝ", "S"},    // JHA
            {"ঞ", "T"},    // JNA
            {"ট", "U"},    // TTA
            {"ঠ", "V"},    // TTHA
            {"ড", "W"},    // DDA
            {"ঢ", "X"},    // DDHA
            {"ণ", "Y"},    // NNA
            {"ত", "Z"},    // TA
            {"থ", "_"},    // THA
            {"দ", "`"},    // DA
            {"ধ", "a"},    // DHA
            {"ন", "b"},    // NA
            {"প", "c"},    // PA
            {"ফ", "d"},    // PHA
            {"ব", "e"},    // BA
            {"ভ", "f"},    // BHA
            {"ম", "g"},    // MA
            {"য", "h"},    // YA
            {"র", "i"},    // RA
            {"ল", "j"},    // LA
            {"শ", "k"},    // SHA
            {"ষ", "l"},    // SSHA
            {"স", "m"},    // SA
            {"হ", "n"},    // HA
            {"\u09DC", "o"},   // RRA
            {"\u09DD", "p"},   // RHA
            {"\u09DF", "q"},   // YYA
            {"ৎ", "r"},    // KHANDA TA
            // Digits
            {"০", "0"}, {"১", "1"}, {"২", "2"}, {"৩", "3"}, {"৪", "4"},
            {"৫", "5"}, {"৬", "6"}, {"৭", "7"}, {"৮", "8"}, {"৯", "9"},

            // --- Vowel signs and other marks ---
            {"া", "v"},    // AA sign
            {"ি", "w"},    // I sign
            {"ী", "x"},    // II sign
            {"ু", "y"},    // U sign
            {"ূ", "~"},    // UU sign
            {"ৃ", "„"},    // VOCALIC R sign
            {"ে", "‡"},    // E sign
            {"ো", "‡"},    // O sign
            {"ৈ", "ˆ"},    // AI sign
            {"ৗ", "Š"},    // AU length mark
            {"ৌ", "†"},    // AU sign
            {"ং", "s"},     // Anusvara
            {"ঃ", "t"},     // Visarga
            {"ঁ", "u"},     // Chandrabindu
        };

        // One match per syllable: a consonant cluster with optional phalas and vowel
        // signs, or a single sign, digit or character.
        // Group 3 holds the leading cluster, group 4 the last phala.
        static readonly Regex _rx = new Regex(
            "((([অ-হ\u09DC-\u09DF](?:্[অ-মশ-হ\u09DC-\u09DF])*)(\u200D?্[য-ল])*)|[অ-হ\u09DC-\u09DF]্|[অ-হ\u09DC-\u09DF])[া-ৌ]*|[ঁঃং]|ৎ|[০-৯]|.",
            RegexOptions.Singleline | RegexOptions.Compiled);
        /// <summary>
        /// The delegate is cached once so the recursive _rx.Replace calls inside Replacer do not
        /// allocate a new one each time.
        /// </summary>
        static readonly MatchEvaluator _eval = Replacer;

        /// <summary>
        /// Called once per match, in priority order:
        ///   1) Whole match found in the dictionary
        ///   2) Cluster with a vowel sign: the sign is placed before or after the converted cluster
        ///   3) Cluster ending in a phala
        ///   4) Cluster starting with reph (র + hasanta)
        ///   5) Fallback: map each character on its own
        /// </summary>
        static string Replacer(Match m)
        {
            // A match can be a whole syllable, so a lookup of the full text catches ligatures such
            // as "গ্রু" before any reordering happens.
            string unicode = m.Value;

            // 1) Whole-match exact dict hit: phala, all compounds, matras, vowels, digits etc.
            if (_map.TryGetValue(unicode, out string ansi))
                return ansi;

            // 2) Anything containing a vowel sign
            Match matraMatch = _anyMatra.Match(unicode);
            // A matra is present, so group 3 holds the base cluster and group 4 holds the last
            // phala, when there is one.
            if (matraMatch.Success)
            {
                string mv = matraMatch.Value;
                // Every phala after the cluster is taken here, in written order, so a cluster with
                // several phalas keeps all of them in the output of this branch.
                string shiftYaPhalaUp = m.Groups[2].Value.Substring(m.Groups[3].Length);
                string newBase = "";
                string leadingCluster = m.Groups[3].Value;

                // The cluster is tried together with its phala first, so a combined form such as
                // "গ্র" → "MÖ" is preferred over converting the two parts separately.
                string leadingConverted;
                if (!string.IsNullOrEmpty(shiftYaPhalaUp) && _map.TryGetValue(leadingCluster + shiftYaPhalaUp, out string fiaFull))
                    leadingConverted = fiaFull;
                else
                {
                    // The recursive replace converts the bare cluster. It has no matra, so it
                    // cannot enter this branch again.
                    leadingConverted = _rx.Replace(leadingCluster, _eval);
                    if (!string.IsNullOrEmpty(shiftYaPhalaUp))
                        if (!_map.TryGetValue(shiftYaPhalaUp, out newBase)) newBase = ConvertPhalas(m.Groups[4]);
                }

                // The phala goes after the converted cluster and before any post-base sign. For
                // example, "ক্য" + "া" gives "K" + "¨" + "v".
                string newPost = leadingConverted + newBase;

                // Post-base signs follow the cluster, pre-base signs precede it;
                // ো and ৌ wrap it.
                string ansiD = _map.TryGetValue(mv, out string d) ? d : (mv ?? "");
                // A post-base sign is appended. For example, "কা" gives "K" + "v".
                if (_postMatra.IsMatch(mv)) return newPost + ansiD;
                // A pre-base sign is moved to the front. For example, "কি" gives "w" + "K".
                if (_preMatra.IsMatch(mv)) return ansiD + newPost;
                // For ৌ, the AU sign goes in front and the length mark "Š" goes after the cluster.
                if (mv == "ৌ") return ansiD + newPost + "Š";
                // The only sign left is ো. It maps to the same glyph as ে, and "v" is added after
                // the cluster to complete the O form.
                return ansiD + newPost + "v";
            }

            // 3) Cluster with a phala
            Match phalaMatch = _phala.Match(unicode);
            if (phalaMatch.Success)
            {
                // The leading cluster is converted on its own. Its result may end in the reph sign
                // "©" from a reph entry.
                string lead = _rx.Replace(m.Groups[3].Value, _eval);
                string exp = m.Groups[2].Value.Substring(m.Groups[3].Length);
                // When a phala has no mapping, it is copied through unchanged.
                string dec = _map.TryGetValue(exp, out string p) ? p : ConvertPhalas(m.Groups[4]);
                // A trailing reph sign moves after the phala
                if (lead.Length > 0 && lead[lead.Length - 1] == '©')
                    return lead.Substring(0, lead.Length - 1) + dec + '©';
                // This path is reached only when the cluster has a phala and no matra.
                return lead + dec;
            }

            // 4) Leading reph: convert the rest and append the reph sign
            string cluster = m.Groups[3].Value;
            // The cluster needs at least three characters, which means র, hasanta and one more
            // consonant. A bare "র্" is already handled by the dictionary lookup.
            if (cluster.Length >= 3 && cluster[0] == 'র' && cluster[1] == '্')
                return _rx.Replace(cluster.Substring(2), _eval) + '©';

            // 5) Fallback: map each character on its own
            if (cluster.Length > 1)
            {
                // The capacity is doubled because some single characters map to two output
                // characters, for example আ → "Av".
                var sb = new StringBuilder(cluster.Length * 2);
                foreach (char c in cluster)
                    sb.Append(_map.TryGetValue(c.ToString(), out string cl) ? cl : c.ToString());
                return sb.ToString();
            }
            // A single character with no mapping, such as a space or a Latin letter, passes
            // through unchanged.
            return unicode;
        }

        static string ConvertPhalas(Group g)
        {
            var sb = new StringBuilder();
            foreach (Capture c in g.Captures)
                sb.Append(_map.TryGetValue(c.Value, out string p) ? p : c.Value);
            return sb.ToString();
        }
    }
}
