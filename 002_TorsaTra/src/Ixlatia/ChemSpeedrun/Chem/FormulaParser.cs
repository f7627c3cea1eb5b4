/*
 * Turns formula text into per-element atom counts and renders the same text for display. Parse
 * splits the text on hydrate separators, reads each block's optional leading coefficient, and then
 * walks the block with a recursive descent that opens a fresh count table for every bracket and
 * folds it back in with the bracket's trailing count. Every symbol must exist in ChemDatabase. The
 * two renderers do not parse: they scan the raw text and treat digit runs as subscripts unless a
 * run starts a block.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ixlatia.ChemSpeedrun.Chem
{
    /// <summary>
    /// Parser for molecular formulas such as H2SO4, Ca(OH)2, CuSO4.5H2O and
    /// K4[Fe(CN)6]. Produces per-element atom counts, and renders to TeX and
    /// to TMP rich text.
    /// </summary>
    public static class FormulaParser
    {
        // Hydrate block separators: "CuSO4.5H2O", "CuSO4*5H2O", "CuSO4·5H2O".
        private static readonly char[] HydrateSeparators = { '.', '*', '·', '⋅' };

        /// <summary>
        /// Parse a formula into element → atom count.
        /// Grammar:  formula := group+ ; group := element num? | '(' formula ')' num? | '[' formula ']' num?
        /// </summary>
        public static Dictionary<string, int> Parse(string formula)
        {
            if (string.IsNullOrEmpty(formula)) throw new FormatException("Empty formula.");

            // Shared across blocks, so "CuSO4.5H2O" gives O = 4 + 5×1 = 9 and H = 5×2 = 10.
            Dictionary<string, int> acc = new Dictionary<string, int>();
            // Hydrate blocks are a purely textual convention; inside each block
            // the leading coefficient multiplies the whole block ("5H2O").
            foreach (string raw in formula.Split(HydrateSeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                // A block made only of spaces trims to empty and is skipped.
                string block = raw.Trim();
                if (block.Length == 0) continue;
                int pos = 0;
                // Digits at the start of a block scale the whole block: "5H2O" sets the multiplier
                // to 5 with pos at 1. A formula with no leading digits gets 1.
                int multiplier = ReadNumber(block, ref pos, 1);
                ParseGroup(block, ref pos, multiplier, acc, '\0');
                if (pos < block.Length) throw new FormatException(
                    "Unbalanced ')' in \"" + formula + "\" at index " + pos + ".");
            }

            // Fires when no block held an element, e.g. "..." splits into nothing and "5" is only
            // a coefficient.
            if (acc.Count == 0) throw new FormatException("No elements found in \"" + formula + "\".");
            return acc;
        }

        /// <summary>
        /// Parse a run of groups until an unmatched terminator (or end of string
        /// when terminator == '\0'). Adds into <paramref name="acc"/> after
        /// multiplying by <paramref name="multiplier"/>.
        /// </summary>
        private static void ParseGroup(string s, ref int i, int multiplier,
                                       Dictionary<string, int> acc, char terminator)
        {
            while (i < s.Length)
            {
                char c = s[i];

                if (c == ')' || c == ']')
                {
                    // A closer counts only when it matches the group being read. A ']' inside '('
                    // throws, and so does any closer at top level, where the terminator is '\0'.
                    if (terminator == c) return;
                    throw new FormatException(
                        "Unexpected '" + c + "' at index " + i + " in \"" + s + "\".");
                }

                if (c == '(' || c == '[')
                {
                    char close = c == '(' ? ')' : ']';
                    i++;
                    Dictionary<string, int> inner = new Dictionary<string, int>();
                    // The inner group gets its own table with multiplier 1 because its trailing
                    // count is not known until the closer has been consumed.
                    ParseGroup(s, ref i, 1, inner, close);
                    if (i >= s.Length || s[i] != close)
                        throw new FormatException("Missing '" + close + "' in \"" + s + "\".");
                    i++; // consume close
                    int innerMult = ReadNumber(s, ref i, 1);
                    foreach (KeyValuePair<string, int> kv in inner)
                        Accumulate(acc, kv.Key, kv.Value * innerMult * multiplier);
                    continue;
                }

                if (char.IsUpper(c))
                {
                    int start = i;
                    // A symbol is one uppercase letter plus any run of lowercase letters, so "Co"
                    // is one symbol and "CO" is two. A formula starting in lowercase, like "h2o",
                    // reaches the final throw.
                    i++;
                    while (i < s.Length && char.IsLower(s[i])) i++;
                    string sym = s.Substring(start, i - start);
                    if (!ChemDatabase.TryGet(sym, out _))
                        throw new FormatException(
                            "Unknown element '" + sym + "' in \"" + s + "\".");
                    // A bare symbol counts as 1 atom. It is still multiplied by the enclosing
                    // block or group factor.
                    int n = ReadNumber(s, ref i, 1);
                    Accumulate(acc, sym, n * multiplier);
                    continue;
                }

                // Whitespace between groups is ignored.
                if (char.IsWhiteSpace(c)) { i++; continue; }

                throw new FormatException(
                    "Unexpected character '" + c + "' at index " + i + " in \"" + s + "\".");
            }

            // Reaching the end while inside a bracket means the closer is missing, e.g. "Ca(OH".
            if (terminator != '\0')
                throw new FormatException("Unterminated group in \"" + s + "\".");
        }

        private static int ReadNumber(string s, ref int i, int fallback)
        {
            int start = i;
            while (i < s.Length && char.IsDigit(s[i])) i++;
            // If no digit follows, pos is left unchanged and the fallback is returned. A digit run
            // too large for int makes int.Parse throw OverflowException.
            return i == start ? fallback : int.Parse(s.Substring(start, i - start));
        }

        private static void Accumulate(Dictionary<string, int> acc, string symbol, int count)
        {
            // Repeated symbols are summed, so CH3COOH gives C 2, H 4, O 2.
            acc[symbol] = acc.TryGetValue(symbol, out int v) ? v + count : count;
        }

        // ------------------------------------------------------------------
        // Renderers
        // ------------------------------------------------------------------

        /// <summary>Rich text with counts as &lt;sub&gt;, for fallback display.</summary>
        public static string ToRichText(string formula)
        {
            // Starts with a little spare capacity for the added tags.
            StringBuilder b = new StringBuilder(formula.Length + 16);
            for (int i = 0; i < formula.Length; i++)
            {
                char c = formula[i];
                if (char.IsDigit(c))
                {
                    int start = i;
                    while (i < formula.Length && char.IsDigit(formula[i])) i++;
                    string num = formula.Substring(start, i - start);
                    // Steps back one character because the for loop's increment would otherwise
                    // skip the character after the digits.
                    i--;
                    // A leading coefficient (e.g. "5H2O") is not a subscript.
                    bool leading = start == 0 ||
                                   Array.IndexOf(HydrateSeparators, formula[start - 1]) >= 0;
                    // "CuSO4.5H2O" becomes "CuSO<sub>4</sub>·5H<sub>2</sub>O", with the 5 kept as
                    // a plain coefficient.
                    b.Append(leading ? num : "<sub>" + num + "</sub>");
                }
                else if (Array.IndexOf(HydrateSeparators, c) >= 0)
                {
                    // All separator variants render as the same middle dot.
                    b.Append('·');
                }
                else
                {
                    b.Append(c);
                }
            }
            return b.ToString();
        }

        /// <summary>TeX with counts as subscripts.</summary>
        public static string ToTex(string formula)
        {
            // Mirrors ToRichText but emits TeX subscripts. "H2SO4" becomes "H_{2}SO_{4}".
            StringBuilder b = new StringBuilder(formula.Length + 16);
            for (int i = 0; i < formula.Length; i++)
            {
                char c = formula[i];
                if (char.IsDigit(c))
                {
                    int start = i;
                    while (i < formula.Length && char.IsDigit(formula[i])) i++;
                    string num = formula.Substring(start, i - start);
                    // Same step-back as in ToRichText, so the character after a digit run is not
                    // skipped.
                    i--;
                    bool leading = start == 0 ||
                                   Array.IndexOf(HydrateSeparators, formula[start - 1]) >= 0;
                    b.Append(leading ? num : "_{" + num + "}");
                }
                else if (Array.IndexOf(HydrateSeparators, c) >= 0)
                {
                    // The trailing space keeps \cdot from joining onto the next letter as one TeX
                    // command name.
                    b.Append("\\cdot ");
                }
                else
                {
                    b.Append(c);
                }
            }
            return b.ToString();
        }
    }
}
