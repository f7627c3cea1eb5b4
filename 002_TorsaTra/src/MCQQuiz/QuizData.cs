using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace MCQQuiz
{
    /// <summary>
    /// One question exactly as it appears in the question bank JSON.
    ///
    /// A file looks like this (extra fields in the real feed are simply ignored):
    ///   [ { "question_bank_id": 4, "question_name": "...", "option_one": "...",
    ///       "option_two": "...", "option_three": "...", "option_four": "...",
    ///       "right_ans": "...", "class_id": 2, "subject_id": 9, "chapter_id": 80 } ]
    /// </summary>
    [Serializable]
    public class MCQRecord
    {
        public int question_bank_id;
        public string question_name;
        public string option_one;
        public string option_two;
        public string option_three;
        public string option_four;
        public string right_ans;
        public int serial;
        public int class_id;
        public int institute_id;
        public int chapter_id;
        public int subject_id;

        /// <summary>The four option texts in display order.</summary>
        public string[] Options => new[] { option_one, option_two, option_three, option_four };
    }

    [Serializable]
    public class MCQRecordList
    {
        public MCQRecord[] items;
    }

    /// <summary>One question as it is shown and graded in the app.</summary>
    public class QuizQuestion
    {
        public int id;
        public string question;
        public string[] options;   // 4 entries, already arranged for display
        public int correctIndex;   // position in options[] that is right
        /// <summary>
        /// Any negative value counts as not answered.
        /// </summary>
        public int selectedIndex = -1; // -1 = not answered

        public bool IsAnswered => selectedIndex >= 0;
        public bool IsCorrect => selectedIndex == correctIndex;
    }

    /// <summary>
    /// Reads and prepares questions for the quiz.
    ///
    /// The correct option is found by matching <c>right_ans</c> against the option
    /// texts. If the option texts are shuffled, the position of the answer follows
    /// the option it belongs to.
    /// </summary>
    public static class QuestionBank
    {
        private static readonly Regex CollapseSpaces = new Regex(@"\s+");

        // Where a new line is wanted but was typed as spaces or a tab. Runs of blank
        // lines collapse to one, so "story.\n\nValue" and
        // "what it says.\t(iv) True" both show one line.
        private static readonly Regex TabBeforeRoman = new Regex(@"[ \t]*\t[ \t]*(?=(?:iv|i{1,3})\.)");
        private static readonly Regex HorizontalSpace = new Regex(@"[ \t\u00A0]+");
        private static readonly Regex SpaceAroundNewline = new Regex(@" *\n *");
        private static readonly Regex MultiNewline = new Regex(@"\n{2,}");

        // Optional formatting hook, applied last to every display text.
        public static Func<string, string> DisplayTextProcessor;

        // MathJax writes chemistry and Greek symbols as LaTeX. Only the subset
        // that appears in the bank is converted, so anything unusual keeps its
        // source text instead of being silently mangled. $ delimiters are
        // MathJax's inline form.
        private static readonly Regex MathBlock = new Regex(@"\$(.+?)\$", RegexOptions.Singleline);
        private static readonly Regex LatexText = new Regex(@"\\(?:text|mathrm|mathbf)\{([^}]*)\}");
        private static readonly Regex LatexSupBraced = new Regex(@"\^\{([^}]*)\}");
        /// <summary>
        /// Escaped braces are excluded, so a brace after ^ is only taken by the braced form.
        /// </summary>
        private static readonly Regex LatexSupSingle = new Regex(@"\^([^\s{}])");
        private static readonly Regex LatexSubBraced = new Regex(@"_\{([^}]*)\}");
        private static readonly Regex LatexSubSingle = new Regex(@"_([^\s{}])");
        private static readonly Regex LatexCommand = new Regex(@"\\[A-Za-z]+");
        private static readonly Dictionary<string, string> LatexSymbols = new Dictionary<string, string>
        {
            { @"\Delta", "Δ" }, { @"\delta", "δ" }, { @"\alpha", "α" }, { @"\beta", "β" },
            { @"\gamma", "γ" }, { @"\theta", "θ" }, { @"\lambda", "λ" }, { @"\mu", "μ" },
            { @"\pi", "π" }, { @"\omega", "ω" }, { @"\Omega", "Ω" }, { @"\times", "×" },
            { @"\rightarrow", "→" }, { @"\to", "→" }, { @"\leftarrow", "←" },
            { @"\degree", "°" }, { @"\circ", "°" }, { @"\pm", "±" }, { @"\le", "≤" }, { @"\ge", "≥" }
        };

        /// <summary>Parses the JSON array into records.</summary>
        public static List<MCQRecord> Parse(string jsonText)
        {
            var records = new List<MCQRecord>();
            // Empty input gives an empty list and no exception; callers reject a count of zero.
            if (string.IsNullOrEmpty(jsonText)) return records;

            jsonText = jsonText.Trim().TrimStart('\uFEFF');
            // Text that does not start with '[' throws instead of returning an empty list, so
            // callers can log a reason.
            if (!jsonText.StartsWith("["))
                throw new FormatException("Question bank JSON must be an array: [ {...}, {...} ]");

            // JsonUtility cannot read a top-level array, so the array is wrapped in
            // an object with an "items" field first. Null entries are dropped.
            var wrapper = JsonUtility.FromJson<MCQRecordList>("{\"items\":" + jsonText + "}");
            var items = wrapper?.items;
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item != null) records.Add(item);
                }
            }
            return records;
        }

        /// <summary>Records for one class / subject / chapter. 0 means "any".</summary>
        public static List<MCQRecord> Filter(List<MCQRecord> all, int classId, int subjectId, int chapterId)
        {
            var result = new List<MCQRecord>(all.Count);
            foreach (var r in all)
            {
                if (classId != 0 && r.class_id != classId) continue;
                if (subjectId != 0 && r.subject_id != subjectId) continue;
                if (chapterId != 0 && r.chapter_id != chapterId) continue;
                result.Add(r);
            }
            return result;
        }

        /// <summary>Picks <paramref name="count"/> distinct records at random.</summary>
        public static List<QuizQuestion> PickRandom(List<MCQRecord> pool, int count, bool shuffleOptions, System.Random rng)
        {
            var indices = new int[pool.Count];
            for (int i = 0; i < indices.Length; i++) indices[i] = i;

            var picked = new List<QuizQuestion>(count);
            // Records that Build rejects are skipped without counting, so the result can hold
            // fewer than count when too many are invalid.
            for (int i = 0; i < indices.Length && picked.Count < count; i++)
            {
                // partial Fisher-Yates: stop as soon as we have enough
                int j = rng.Next(i, indices.Length);
                // Entries before i are already used, so each record is considered at most once.
                int swap = indices[i]; indices[i] = indices[j]; indices[j] = swap;

                var q = Build(pool[indices[i]], shuffleOptions, rng);
                if (q != null) picked.Add(q);
            }
            return picked;
        }

        /// <summary>
        /// Picks up to <paramref name="count"/> records spread round-robin across chapters.
        /// Chapters are visited in random order and each turn takes the next random
        /// question from that chapter's list, so no single chapter dominates until the
        /// others are exhausted.
        /// </summary>
        public static List<QuizQuestion> PickBalanced(List<MCQRecord> pool, int count, bool shuffleOptions, System.Random rng)
        {
            // chapter_id -> records of that chapter
            var buckets = new Dictionary<int, List<MCQRecord>>();
            foreach (var r in pool)
            {
                if (!buckets.TryGetValue(r.chapter_id, out var list))
                    buckets[r.chapter_id] = list = new List<MCQRecord>();
                list.Add(r);
            }

            // The lists inside buckets are consumed by the loop below; pool itself is never
            // changed.
            var cycle = new List<List<MCQRecord>>(buckets.Values);  // chapters to visit, in (shuffled) order
            var result = new List<QuizQuestion>(count);

            while (result.Count < count && cycle.Count > 0)
            {
                // Re-shuffle the visiting order at the start of each round so the same chapter
                // doesn't always get first pick.
                for (int i = cycle.Count - 1; i > 0; i--)
                {
                    int j = rng.Next(0, i + 1);
                    var tmp = cycle[i]; cycle[i] = cycle[j]; cycle[j] = tmp;
                }

                // Walking from the end lets an exhausted chapter be removed at i without skipping
                // one that is not yet visited.
                for (int i = cycle.Count - 1; i >= 0 && result.Count < count; i--)
                {
                    var queue = cycle[i];
                    // Invalid records are discarded within the same turn, so a chapter still
                    // yields a question when it has any valid one left.
                    while (queue.Count > 0)
                    {
                        int pickAt = rng.Next(queue.Count);
                        var rec = queue[pickAt];
                        // Swap with the last entry and drop it: O(1) removal, and list order does
                        // not matter since picks are random.
                        queue[pickAt] = queue[queue.Count - 1];
                        queue.RemoveAt(queue.Count - 1);
                        var q = Build(rec, shuffleOptions, rng);
                        if (q != null) { result.Add(q); break; }
                    }
                    // For example, chapters with 1 and 5 questions and count 4 give 1 + 3: after
                    // round one, only the larger chapter is left.
                    if (queue.Count == 0) cycle.RemoveAt(i);  // chapter exhausted
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one quiz question from a record, or returns null when the record
        /// has no readable answer (such a question could never be graded).
        /// </summary>
        public static QuizQuestion Build(MCQRecord r, bool shuffleOptions, System.Random rng)
        {
            if (r == null || string.IsNullOrWhiteSpace(r.question_name)) return null;

            var options = r.Options;
            int correct = FindCorrectIndex(options, r.right_ans);
            // Also -1 when two options share the answer text, since the answer position would be
            // unknown.
            if (correct < 0) return null;

            var order = new int[] { 0, 1, 2, 3 };
            if (shuffleOptions)
            {
                // Fisher-Yates over 4 entries.
                for (int i = order.Length - 1; i > 0; i--)
                {
                    int j = rng.Next(0, i + 1);
                    int tmp = order[i]; order[i] = order[j]; order[j] = tmp;
                }
            }

            var q = new QuizQuestion
            {
                id = r.question_bank_id,
                question = ToDisplay(r.question_name),
                options = new string[4]
            };
            for (int i = 0; i < 4; i++)
            {
                q.options[i] = ToDisplay(options[order[i]]);
                // The correct position follows the option: if order is {2,0,3,1} and option 3 is
                // right, correctIndex becomes 2.
                if (order[i] == correct) q.correctIndex = i;
            }
            return q;
        }

        /// <returns>The index in <paramref name="options"/> that equals <paramref name="rightAnswer"/>, or -1.</returns>
        public static int FindCorrectIndex(string[] options, string rightAnswer)
        {
            string answer = Normalize(rightAnswer);
            if (answer.Length == 0) return -1;

            int found = -1;
            for (int i = 0; i < options.Length; i++)
            {
                if (Normalize(options[i]) != answer) continue;
                // Comparison uses Normalize, so options that differ only in spacing or joiners
                // also count as duplicates.
                if (found >= 0) return -1; // ambiguous - two options carry the same text
                found = i;
            }
            return found;
        }

        /// <summary>Comparison key: Unicode normalized, invisible characters and runs of spaces removed.</summary>
        public static string Normalize(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            // FormC makes a precomposed and a decomposed spelling of the same letter compare
            // equal.
            s = s.Normalize(NormalizationForm.FormC)  // canonical composed form
                 .Replace("\u200C", "")               // zero width non-joiner
                 .Replace("\u200D", "");              // zero width joiner
            return CollapseSpaces.Replace(s, " ").Trim();
        }

        /// <summary>
        /// Text as shown to the student: line breaks from the source kept, runs of
        /// spaces and tabs collapsed, '<' made TMP-safe, and MathJax LaTeX turned
        /// into formatted text.
        /// </summary>
        public static string ToDisplay(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;

            s = s.Replace("\r", "");
            // A tab directly in front of a numbered passage is a line break that was
            // typed as one; everywhere else it is just a long gap, so it widens with
            // the other spaces. Blank lines then collapse to a single line break.
            s = TabBeforeRoman.Replace(s, "\n");
            s = HorizontalSpace.Replace(s, " ");
            s = SpaceAroundNewline.Replace(s, "\n");
            s = MultiNewline.Replace(s, "\n");
            s = s.Trim();

            // '<' in the source text is escaped before the formula tags are added.
            s = s.Replace("<", "<noparse><</noparse>");

            // formulas → <sub>/<sup>/symbols
            s = MathBlock.Replace(s, m => ConvertLatex(m.Groups[1].Value));

            // The hook gets text after every other step, including the TMP tags, so it must keep
            // them intact.
            if (DisplayTextProcessor != null)
                return DisplayTextProcessor(s);

            return s;
        }

        private static string ConvertLatex(string tex)
        {
            tex = LatexText.Replace(tex, "$1");
            tex = LatexCommand.Replace(tex, m => LatexSymbols.TryGetValue(m.Value, out var sym) ? sym : m.Value);
            // Braced forms run before single-character forms, so "^{2+}" becomes <sup>2+</sup> and
            // is not split.
            tex = LatexSupBraced.Replace(tex, "<sup>$1</sup>");
            tex = LatexSupSingle.Replace(tex, "<sup>$1</sup>");
            tex = LatexSubBraced.Replace(tex, "<sub>$1</sub>");
            tex = LatexSubSingle.Replace(tex, "<sub>$1</sub>");
            // leftover braces are dropped so the text stays readable
            return tex.Replace("{", "").Replace("}", "");
        }
    }
}
