using TMPro;
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Notebook
{
    /// <summary>
    /// Renders equations in the lab notebook.
    ///
    /// MathField converts a small, explicit TeX subset into TMP rich text at
    /// SetTex() time and keeps the original string in Tex.
    ///
    /// Supported subset (and what it maps to):
    ///   \frac{a}{b}                  -> (a)/(b)
    ///   x_{sub}, x_2, x^{super}, x^2 -> <sub>/<sup> tags
    ///   \times \cdot \rightarrow \to \leftrightarrow \rightleftharpoons
    ///   \approx \neq \le \ge \Delta \%   -> their Unicode symbols
    ///   \ , \, \;                    -> spaces
    ///   \text, \mathrm               -> removed
    ///
    /// Other commands are left as written; leftover braces are removed.
    /// </summary>
    [DisallowMultipleComponent]
    public class MathField : MonoBehaviour
    {
        [SerializeField] private TMP_Text fallbackLabel;
        [SerializeField] private NotebookTheme theme;

        private string _source = "";

        public string Tex { get { return _source; } }

        private void Awake()
        {
            if (fallbackLabel == null) fallbackLabel = GetComponentInChildren<TMP_Text>(true);
        }

        public void Bind(TMP_Text fallback, NotebookTheme t)
        {
            fallbackLabel = fallback;
            SetTheme(t);
        }

        public void SetTheme(NotebookTheme t)
        {
            theme = t;
            if (fallbackLabel != null && t != null)
            {
                fallbackLabel.color = t.inkMath;
                fallbackLabel.fontSize = t.sizeMath;
                if (t.technicalFont != null) fallbackLabel.font = t.technicalFont;
            }
        }

        public void SetTex(string latex)
        {
            _source = latex ?? "";
            // Falls back to a child label because SetTex can run before Awake or on a component
            // added at runtime; with no label only Tex is updated.
            if (fallbackLabel == null) fallbackLabel = GetComponentInChildren<TMP_Text>(true);
            if (fallbackLabel == null) return;
            fallbackLabel.gameObject.SetActive(true);
            fallbackLabel.text = TexToRichText(_source);
        }

        public void Clear() { SetTex(""); }

        public static string TexToRichText(string latex)
        {
            if (string.IsNullOrEmpty(latex)) return "";
            string s = latex;

            // Fractions first (up to three per string).
            for (int pass = 0; pass < 3; pass++) s = ReplaceFrac(s);

            // Replacement order matters: \to and \le are prefixes of \times-free longer commands
            // like \leftrightarrow, so a longer command placed after a shorter prefix would be cut
            // first. As written, \leftrightarrow is reached only after \le... is not, so keep
            // longer names ahead of their prefixes when adding entries.
            s = s.Replace(@"\times", "×").Replace(@"\cdot", "·")
                 .Replace(@"\rightarrow", "→").Replace(@"\to", "→")
                 .Replace(@"\leftrightarrow", "⇌").Replace(@"\rightleftharpoons", "⇌")
                 .Replace(@"\approx", "≈").Replace(@"\neq", "≠")
                 .Replace(@"\le", "≤").Replace(@"\ge", "≥")
                 .Replace(@"\Delta", "Δ").Replace(@"\%", "%")
                 .Replace(@"\ ", " ").Replace(@"\,", " ").Replace(@"\;", " ")
                 .Replace(@"\text", "").Replace(@"\mathrm", "");

            // Sub/superscripts. Braced form first, then single-token form.
            s = Script(s, '_', "sub");
            // Runs after symbol replacement, so a marker followed by a command sees the
            // already-substituted symbol; x^\Delta becomes x<sup>Δ</sup>, while x^\alpha wraps
            // only the backslash.
            s = Script(s, '^', "sup");

            // Any remaining braces belong to constructs we did not translate.
            s = s.Replace("{", "").Replace("}", "");

            return s;
        }

        private static string ReplaceFrac(string s)
        {
            int i = s.IndexOf(@"\frac", System.StringComparison.Ordinal);
            if (i < 0) return s;
            // 5 is the length of "\frac"; j then points just past the command name, where
            // ReadBraced skips spaces.
            int j = i + 5;
            string num = ReadBraced(s, ref j);
            string den = ReadBraced(s, ref j);
            // A \frac without two braced groups is left untouched, so later passes find the same
            // \frac again and also stop; the three passes never reach a later \frac.
            if (num == null || den == null) return s;
            string repl = "(" + num + ")/(" + den + ")";
            // j now points one past the closing brace of the denominator. Example: "\frac{1}{2}x"
            // becomes "(1)/(2)x".
            return s.Substring(0, i) + repl + s.Substring(j);
        }

        /// <summary>
        /// On success i ends one past the matching brace and the inner text excludes the outer
        /// braces; on null, i may have moved and callers must not rely on it.
        /// </summary>
        private static string ReadBraced(string s, ref int i)
        {
            while (i < s.Length && s[i] == ' ') i++;
            if (i >= s.Length || s[i] != '{') return null;
            // depth counts only nested opening braces, so "{a{b}c}" yields "a{b}c"; the leftover
            // inner braces are stripped later in TexToRichText.
            int depth = 0, start = ++i;
            while (i < s.Length)
            {
                if (s[i] == '{') depth++;
                else if (s[i] == '}')
                {
                    if (depth == 0) { string inner = s.Substring(start, i - start); i++; return inner; }
                    depth--;
                }
                i++;
            }
            return null;
        }

        private static string Script(string s, char marker, string tag)
        {
            var sb = new System.Text.StringBuilder(s.Length + 16);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c != marker) { sb.Append(c); continue; }
                i++;
                // A marker as the last character is dropped entirely.
                if (i >= s.Length) break;
                if (s[i] == '{')
                {
                    int j = i;
                    string inner = ReadBraced(s, ref j);
                    // An unmatched brace keeps the marker literally; the '{' is then appended on
                    // the next iteration and stripped later.
                    if (inner == null) { sb.Append(marker); continue; }
                    sb.Append('<').Append(tag).Append('>').Append(inner).Append("</").Append(tag).Append('>');
                    // Minus one because the for loop increments i; j is already one past the
                    // closing brace.
                    i = j - 1;
                }
                else
                {
                    // Single-token form takes exactly one character, so x^10 becomes
                    // x<sup>1</sup>0.
                    sb.Append('<').Append(tag).Append('>').Append(s[i]).Append("</").Append(tag).Append('>');
                }
            }
            return sb.ToString();
        }
    }
}
