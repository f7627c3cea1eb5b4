/*
 * Holds the text, formula tables, worked problems, real-life examples and quizzes for a seven-part
 * lesson on the mole concept, along with a few helpers that turn numbers and formulas into display
 * strings. The helpers map ASCII digits to Bengali digits and wrap formula subscripts and powers
 * of ten in <sub>/<sup> tags, the same inline markup the content strings already carry. Most of
 * the data sits in parallel arrays that are read by a shared index, so entries at the same
 * position in related arrays belong together. All members are const or static readonly, and
 * nothing in the class changes them, so there is no call order to keep beyond static
 * initialization.
 */
using System;
using System.Globalization;

namespace TorsaTra._SSC.Chemistry.Ch6.Mole
{
    /// <summary>
    /// রসায়ন অধ্যায় ৬ : মোলের ধারণা।
    /// সাতটি পর্বের লেখা, সূত্রের সারণি, গাণিতিক সমস্যা, বাস্তব উদাহরণ ও কুইজের কন্টেন্ট।
    /// </summary>
    internal static class MoleContent
    {
        // ---------------------------------------------------- সাধারণ
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";
        /// <summary>
        /// Avogadro's number to four significant figures, matching the 6.023 written throughout the
        /// lesson text; Sci(2 * NA) gives 1.2046e24, printed as "১.২০৫ ×
        /// ১০&lt;sup&gt;২৪&lt;/sup&gt;", which is the answer of the CO2 problem below.
        /// </summary>
        internal const double NA = 6.023e23; // অ্যাভোগেড্রো সংখ্যা
        /// <summary>
        /// Molar volume of a gas at STP in litres per mole, so V = n × Vm; for example 0.5 mol O2
        /// gives 11.2 L and 2 mol NH3 gives 44.8 L. It applies only to substances flagged as gases.
        /// </summary>
        internal const double Vm = 22.4;     // লিটার / মোল (STP)

        // ---------------------------------------------------- গাণিতিক সমস্যা
        internal const string MEyebrow = "ধাপে ধাপে হিসাব";
        /// <summary>
        /// Each section has an Eyebrow/Title/Body triple, and its other arrays share the same
        /// leading letter (M, N, C, S, E, L, Y). Bodies hold inline &lt;b&gt;, &lt;sup&gt; and
        /// &lt;sub&gt; tags, so they need a rich-text renderer.
        /// </summary>
        internal const string MTitle = "সূত্র চিনে সমস্যা সমাধান";
        /// <summary>
        /// Every piece is a literal, so the concatenated body is still a compile-time constant.
        /// </summary>
        internal const string MBody = "রাসায়নিক গণনার প্রায় সব সমস্যা <b>মোল</b> দিয়ে জোড়া। " +
            "ভর, কণার সংখ্যা, গ্যাসের আয়তন বা দ্রবণের ঘনমাত্রা যেটাই দেওয়া থাক, " +
            "আগে <b>মোলে</b> রূপান্তর করুন, তারপর যা চাওয়া হয়েছে সেটিতে যান।";

        internal const string NEyebrow = "অ্যাভোগেড্রো সংখ্যা";
        /// <summary>
        /// The powers of ten are written with Bengali digits inside &lt;sup&gt; by hand here; Sci
        /// produces the same shape from a number.
        /// </summary>
        internal const string NTitle = "এক মোল মানে ৬.০২৩ × ১০<sup>২৩</sup>টি কণা";
        internal const string NBody = "যেমন এক ডজন মানে ১২টি, তেমনি <b>এক মোল</b> মানে " +
            "<b>৬.০২৩ × ১০<sup>২৩</sup>টি</b> নির্দিষ্ট কণা (পরমাণু, অণু বা সংকেত একক)। " +
            "কোনো পদার্থের আণবিক ভরকে গ্রামে প্রকাশ করলে যে ভর পাওয়া যায় সেটিই তার " +
            "<b>এক মোল</b>, একে <b>মোলার ভর</b> বলে।";

        internal const string CEyebrow = "মোলারিটি";
        internal const string CTitle = "প্রতি লিটারে কত মোল দ্রব";
        /// <summary>
        /// The flask and "fill to the mark" wording matches the molarity part's hint in Hints[2].
        /// </summary>
        internal const string CBody = "এক লিটার দ্রবণে যত মোল দ্রব দ্রবীভূত থাকে তাকে দ্রবণের <b>মোলারিটি (M)</b> বলে। " +
            "নির্দিষ্ট ঘনমাত্রার দ্রবণ তৈরি করতে দ্রব মেপে <b>মাপন ফ্লাস্কে</b> নিয়ে <b>দাগ পর্যন্ত</b> পানি দিতে হয়।";
        /// <summary>
        /// The dilution lab starts from a 1 M stock and makes 250 mL; with DiluteTargets the stock
        /// volume is V1 = C2 × DiluteMl / StockM: 0.1 M gives 25 mL, 0.2 M gives 50 mL and 0.4 M
        /// gives 100 mL. The 25 mL case is the third CQuiz answer.
        /// </summary>
        internal const float StockM = 1f;
        /// <summary>
        /// Target volume of the diluted solution in millilitres, used in V1 = C2 × V2 / C1.
        /// </summary>
        internal const float DiluteMl = 250f;

        internal const string SEyebrow = "শতকরা সংযুতি";
        internal const string STitle = "ভরের অংশ থেকে সংকেত";
        internal const string SBody = "কোনো যৌগের মোলার ভরের কত শতাংশ কোন মৌল থেকে আসে তাকে " +
            "<b>শতকরা সংযুতি</b> বলে। শতকরা সংযুতি থেকে পরমাণুর সরলতম অনুপাত, অর্থাৎ " +
            "<b>স্থূল সংকেত</b>, আর মোলার ভর জানা থাকলে <b>আণবিক সংকেত</b> বের করা যায়।";

        internal const string EEyebrow = "রাসায়নিক সমীকরণ";
        internal const string ETitle = "সমতা মানে পরমাণুর হিসাব মেলানো";
        /// <summary>
        /// The rule "change coefficients, never subscripts" is what the Reactions data supports:
        /// each species keeps a fixed atoms list and only the coefficient array varies.
        /// </summary>
        internal const string EBody = "রাসায়নিক বিক্রিয়ায় পরমাণু তৈরি বা ধ্বংস হয় না, শুধু নতুনভাবে জোড়া লাগে। " +
            "তাই সমীকরণের দুই পাশে প্রতিটি মৌলের <b>পরমাণু সংখ্যা সমান</b> হতে হয়। " +
            "সমতা করতে শুধু <b>সহগ</b> বদলানো যায়, <b>সংকেতের সূচক</b> কখনো নয়। " +
            "সমতাযুক্ত সমীকরণের সহগগুলোই বিক্রিয়ক ও উৎপাদের <b>মোল অনুপাত</b>।";

        internal const string LEyebrow = "সীমিত বিক্রিয়ক";
        internal const string LTitle = "যে আগে ফুরায়, সে-ই উৎপাদ ঠিক করে";
        /// <summary>
        /// The limiting reactant is the one with the smaller moles-per-coefficient value, as
        /// LPoints and the limiting-reactant problems compute.
        /// </summary>
        internal const string LBody = "বিক্রিয়কগুলো সমীকরণের অনুপাতে না থাকলে একটি আগে শেষ হয়ে যায়, বিক্রিয়াও থেমে যায়। " +
            "যে বিক্রিয়ক আগে শেষ হয়ে উৎপাদের পরিমাণ সীমিত করে তাকে <b>লিমিটিং বিক্রিয়ক</b> বলে; অন্যটি <b>উদ্বৃত্ত</b> থেকে যায়।";

        internal const string YEyebrow = "উৎপাদের হিসাব";
        internal const string YTitle = "হিসাবে যা পাওয়ার কথা বনাম যা পেলাম";
        /// <summary>
        /// Percentage yield compares this theoretical maximum with the actual amount; YIn and YOut
        /// supply the theoretical mass ratios.
        /// </summary>
        internal const string YBody = "সমীকরণ থেকে হিসাব করা সর্বাধিক উৎপাদকে <b>তাত্ত্বিক উৎপাদ</b> বলে। বাস্তবে অসম্পূর্ণ বিক্রিয়া, " +
            "অশুদ্ধ বিক্রিয়ক বা সংগ্রহের সময় ক্ষতির কারণে কম পাওয়া যায়, তাকে বলে <b>প্রকৃত উৎপাদ</b>।";
        /// <summary>
        /// Compact builder for Species, used in the Reactions initializer; m is the molar mass and
        /// atoms lists one entry per atom. Because it is a method and not a field, static field
        /// ordering does not affect it.
        /// </summary>
        private static Species Sp(string f, float m, params string[] atoms) =>
            new Species { f = f, M = m, atoms = atoms };

        // ==================================================================
        // সংখ্যা ও সংকেত বানানোর সহায়তা
        // ==================================================================

        /// <summary>পূর্ণসংখ্যা → বাংলা অঙ্ক।</summary>
        internal static string Bn(int v) => Bn(v.ToString(CultureInfo.InvariantCulture));

        /// <summary>ইংরেজি অঙ্ক → বাংলা অঙ্ক।বাংলা স্ট্রিংয়ের মধ্যে ঢোকানোর প্রয়োজন হলে ব্যবহার করি।</summary>
        internal static string Bn(string s)
        {
            // Builds a new string character by character; a null s throws at s.Length.
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // The Bengali digits '০' to '৯' are consecutive code points, so adding c - '0'
                // maps '7' to '৭'. Any other character, such as '.', '-', letters or tags, passes
                // through unchanged, so "-2.65" becomes "-২.৬৫".
                sb.Append(c >= '0' && c <= '9' ? (char)('০' + (c - '0')) : c);
            }
            return sb.ToString();
        }

        /// <summary>স্থির দশমিকে দেখাই → বাংলা অঙ্ক।</summary>
        internal static string Bn(float v, int digits) =>
            Bn(v.ToString("F" + digits, CultureInfo.InvariantCulture));

        /// <summary>পরিমাণ দেখানোর জন্য: <paramref name="digits" /> ঘর পর্যন্ত, শেষের শূন্য ছেঁটে; “-0” হলে “0”।</summary>
        internal static string Num(double v, int digits = 2)
        {
            // Rounds first, with Math.Round's default round-half-to-even, and then formats with
            // exactly digits decimals. digits must lie in 0–15 or Math.Round throws. Num(0.5)
            // gives "0.50", which becomes "0.5" and then "০.৫"; Num(2.0) gives "2.00", which
            // becomes "২".
            string s = Math.Round(v, digits).ToString("F" + digits, CultureInfo.InvariantCulture);
            // Trimming only when a point is present keeps whole numbers such as "100" (with digits
            // 0) from losing their zeros. The second TrimEnd removes a dangling point, so "2.00"
            // becomes "2." and then "2".
            if (s.Contains(".")) s = s.TrimEnd('0').TrimEnd('.');
            // A tiny negative value that rounds to zero can format as "-0.00", which trims to
            // "-0"; this line shows it as plain zero instead.
            if (s == "-0") s = "0";
            return Bn(s);
        }

        /// <summary>খুব বড় সংখ্যা দশের ঘাতে (তিন দশমিকের অংশ × ১০<sup>ঘাত</sup>), বাংলা অঙ্কে।</summary>
        internal static string Sci(double v)
        {
            // Log10 has no finite value for zero or negative input, so every such value returns
            // the Bengali zero.
            if (v <= 0) return "০";
            // e is the power of ten of the leading digit: 1.2046e24 gives 24. For 0 < v < 1 it is
            // negative, so 0.012 gives -2, which Bn prints with an ASCII minus sign.
            int e = (int)Math.Floor(Math.Log10(v));
            // The mantissa lies in [1, 10), apart from floating-point error.
            double m = v / Math.Pow(10, e);
            // F3 would round a mantissa of 9.9995 or more up to "10.000", so it is shifted one
            // place. For example 9.9996e5 becomes m = 0.99996 and e = 6, which prints as "1.000" ×
            // 10^6 in Bengali digits.
            if (m >= 9.9995) { m /= 10; e += 1; }
            // Three fixed decimals are always shown, so exactly 6e23 prints as "৬.০০০ ×
            // ১০<sup>২৩</sup>".
            return Bn(m.ToString("F3", CultureInfo.InvariantCulture)) + " × ১০<sup>" + Bn(e) + "</sup>";
        }

        /// <summary>“H2O” → “H<sub>2</sub>O”: অক্ষর বা বন্ধনীর পরের অঙ্কগুলো সূচক হয়।</summary>
        internal static string F(string f)
        {
            var sb = new System.Text.StringBuilder();
            // Tracks whether a <sub> is open, so a multi-digit run like "12" is wrapped once and
            // not once per digit.
            bool sub = false;
            for (int i = 0; i < f.Length; i++)
            {
                char c = f[i];
                bool digit = c >= '0' && c <= '9';
                // For the first character prev is a space, so a leading digit such as the
                // coefficient in "2H2O" never becomes a subscript.
                char prev = i > 0 ? f[i - 1] : ' ';
                // A run opens only after a letter or ')', so "CO(NH2)2" subscripts both 2s.
                // char.IsLetter accepts any Unicode letter, not just Latin ones.
                if (digit && !sub && (char.IsLetter(prev) || prev == ')')) { sb.Append("<sub>"); sub = true; }
                // The closing tag is appended before the non-digit itself. For example "C6H12O6"
                // becomes C<sub>6</sub>H<sub>12</sub>O<sub>6</sub>.
                if (sub && !digit) { sb.Append("</sub>"); sub = false; }
                sb.Append(c);
            }
            // Closes a run that reaches the end of the string, as in "H2" giving "H<sub>2</sub>";
            // without this the tag would stay unbalanced.
            if (sub) sb.Append("</sub>");
            return sb.ToString();
        }

        /// <summary>সহগ ১ হলে লেখা হয় না; অন্যথায় ইংরেজি অঙ্কে, তারপর সংকেত (সমীকরণের পদ জুড়তে ব্যবহৃত)।</summary>
        internal static string Term(int c, string f) =>
            (c == 1 ? "" : c.ToString(CultureInfo.InvariantCulture)) + F(f);

        // ==================================================================
        // সাবজেক্ট বারের আইটেমগুলোর ক্রম-যুক্ত তালিকা
        // ==================================================================
        internal static readonly string[] PartObjects = { "Math Problems", "Mole Concept", "Solution Concentration", "Composition and Formula", "Equation and Mole", "Limiting Reactant", "Percentage Yield" };
        /// <summary>
        /// PartObjects (above), PartLabels, PartTags, BarLabels and Hints all hold seven entries in
        /// the same order: 0 is problems, 1 mole concept, 2 concentration, 3 composition, 4
        /// equation, 5 limiting reactant and 6 yield. Reordering one array without the others pairs
        /// the wrong labels.
        /// </summary>
        internal static readonly string[] PartLabels = { "গাণিতিক সমস্যা ও সমাধান", "মোলের ধারণা", "দ্রবণের ঘনমাত্রা", "সংযুতি ও সংকেত", "সমীকরণ ও মোল", "লিমিটিং বিক্রিয়ক", "শতকরা উৎপাদ" };
        /// <summary>
        /// English tags, in the same seven-part order.
        /// </summary>
        internal static readonly string[] PartTags = { "Problem Solving", "The Mole", "Molarity", "Composition", "Stoichiometry", "Limiting Reactant", "Percentage Yield" };
        /// <summary>
        /// Seven entries in the part order; each space between words is wrapped in a
        /// &lt;font="LiberationSans SDF"&gt; tag, so that space is drawn with that font asset.
        /// </summary>
        internal static readonly string[] BarLabels =
        {
            "MvwYwZK<font=\"LiberationSans SDF\"> </font>mgm¨v<font=\"LiberationSans SDF\"> </font>I<font=\"LiberationSans SDF\"> </font>mgvavb",
            "‡gv‡ji<font=\"LiberationSans SDF\"> </font>aviYv",
            "`ªe‡Yi<font=\"LiberationSans SDF\"> </font>NbgvÎv",
            "mshywZ<font=\"LiberationSans SDF\"> </font>I<font=\"LiberationSans SDF\"> </font>ms‡KZ",
            "mgxKiY<font=\"LiberationSans SDF\"> </font>I<font=\"LiberationSans SDF\"> </font>‡gvj",
            "wjwgwUs<font=\"LiberationSans SDF\"> </font>wewµqK",
            "kZKiv<font=\"LiberationSans SDF\"> </font>Drcv`"
        };
        /// <summary>
        /// Eight names: after the first, the next seven follow the seven-part order (Math,
        /// MoleConcept, Molarity, Composition, Equation, Limiting, Yield).
        /// </summary>
        internal static readonly string[] LegacyRoots = {"MoleModule", "MathModule", "MoleConceptModule", "MolarityLabModule", "CompositionConceptModule", "EquationConceptModule", "LimitingConceptModule", "YieldConceptModule"};
        /// <summary>
        /// Twenty-five names; nothing in this class indexes into this array.
        /// </summary>
        internal static readonly string[] LegacyCams =
        {
            "The Idea of Matter", "Diffusion", "DiffusionvsEffusion", "IceandFireMaster", "VanishingAct",
            "Alkane", "Alkene", "Alkyne", "Amine", "Diazonium Salt", "Alcohol", "Aldehyde", "Ketone",
            "Organic Acid", "Ethanoic Acid", "Cannizzaro Reaction", "Aldol Condensation Reaction",
            "Glycerine or Glycerol", "Phenol", "Use of Organic Compound", "Paracetamol", "Aspirin",
            "Detol", "Tri-nitrotoluene", "DDT"
        };

        // প্রতিটি পর্বের নিয়ন্ত্রণ-নির্দেশ
        internal static readonly string[] Hints =
        { "ঘোরান · জুম করুন · উত্তর বেছে নিয়ে ধাপে ধাপে সমাধান দেখুন",
          "ঘোরান · জুম করুন · মোল বদলে ভর, কণা ও আয়তন দেখুন",
          "ঘোরান · জুম করুন · ঠিক ভর মেপে দাগ পর্যন্ত পানি দিন",
          "ঘোরান · জুম করুন · ভরের অংশ থেকে সংকেত বের করুন",
          "ঘোরান · জুম করুন · সহগ বদলে দুই পাশ মেলান",
          "ঘোরান · জুম করুন · অনুমান করে বিক্রিয়া চালান",
          "ঘোরান · জুম করুন · গরম করে উৎপাদ মেপে দেখুন" };

        // সূত্রের সারণি (n=m/M · N=n×N<sub>A</sub> · V=n×22.4 · C=n/V)
        internal static readonly string[] MCats = { "মোল সংখ্যা", "অণু সংখ্যা", "গ্যাসের আয়তন", "মোলারিটি", "শতকরা সংযুতি", "লিমিটিং বিক্রিয়ক", "শতকরা উৎপাদ" };
        /// <summary>
        /// Column headers for MRows. MCats (above) has seven categories in MProblems' group order,
        /// which differs from the part order: index 0 here is moles from mass, while part 0 is the
        /// whole problems section.
        /// </summary>
        internal static readonly string[] MHead = { "রাশি", "সূত্র", "একক" };
        /// <summary>
        /// Five rows, each with three cells in MHead order. Numbers such as ২২.৪ are literal text
        /// and are not formatted from Vm.
        /// </summary>
        internal static readonly string[][] MRows =
        {
            new[]{"মোল (ভর থেকে)", "n = m / M", "মোল"},
            new[]{"কণার সংখ্যা", "N = n × N<sub>A</sub>", "টি"},
            new[]{"গ্যাসের আয়তন", "V = n × ২২.৪", "লিটার"},
            new[]{"মোলারিটি", "C = n / V", "মোল/লিটার"},
            new[]{"শতকরা উৎপাদ", "প্রকৃত / তাত্ত্বিক × ১০০", "%"}
        };

        /// <summary>
        /// One multiple-choice worked problem. Every entry in MProblems has exactly three opts and
        /// an ok between 0 and 2.
        /// </summary>
        internal struct Problem
        {
            public string q;
            /// <summary>
            /// Already-formatted display text with Bengali digits and &lt;sub&gt; tags; nothing
            /// here computes it.
            /// </summary>
            public string given;     // ডেটা
            /// <summary>
            /// Solution steps in display order; the last step carries the numeric result.
            /// </summary>
            public string[] steps;   // ধাপে ধাপে সমাধান
            public string[] opts;
            /// <summary>
            /// Zero-based index of the correct choice in opts; for the 36 g water problem, ok = 0
            /// selects "২ মোল".
            /// </summary>
            public int ok;
            /// <summary>
            /// Closing summary; its wording can differ from opts[ok], as in "২ মোল পানি" versus "২
            /// মোল".
            /// </summary>
            public string answer;    // চূড়ান্ত
        }

        /// <summary>
        /// Seven groups in MCats order with two problems each; the outer index is the category and
        /// the inner index the problem. Every figure is precomputed text. For example 4 g NaOH / 40
        /// g/mol = 0.1 mol, and 0.1 mol / 0.5 L = 0.2 M.
        /// </summary>
        internal static readonly Problem[][] MProblems = new Problem[][]
        {
            // গাণিতিক সমস্যা ও সমাধান — ভর ↔ মোল
            new Problem[]
            {
                new Problem
                {
                    q = "৩৬ গ্রাম পানিতে কত মোল পানি আছে?",
                    given = "m = ৩৬ গ্রাম, H<sub>2</sub>O",
                    steps = new[]{ "H<sub>2</sub>O-এর মোলার ভর M = ২ × ১ + ১৬ = ১৮ গ্রাম/মোল",
                                   "মোল সংখ্যা n = m / M", "n = ৩৬ / ১৮ = ২ মোল" },
                    opts = new[]{ "২ মোল", "০.৫ মোল", "১৮ মোল" }, ok = 0, answer = "২ মোল পানি"
                },
                new Problem
                {
                    q = "১০ গ্রাম ক্যালসিয়াম কার্বনেটে কত মোল CaCO<sub>3</sub> আছে?",
                    given = "m = ১০ গ্রাম, CaCO<sub>3</sub>",
                    steps = new[]{ "M = ৪০ + ১২ + ৩ × ১৬ = ১০০ গ্রাম/মোল", "n = m / M", "n = ১০ / ১০০ = ০.১ মোল" },
                    opts = new[]{ "১ মোল", "০.১ মোল", "১০ মোল" }, ok = 1, answer = "০.১ মোল CaCO<sub>3</sub>"
                }
            },
            // কণার সংখ্যা নির্ণয় — N = n × N<sub>A</sub>
            new Problem[]
            {
                new Problem
                {
                    // 88 / 44 = 2 mol, and 2 × 6.023e23 = 1.2046e24, shown to three decimals as
                    // 1.205, the same output Sci gives.
                    q = "৮৮ গ্রাম CO<sub>2</sub>-এ কতটি অণু আছে?",
                    given = "m = ৮৮ গ্রাম, CO<sub>2</sub>",
                    steps = new[]{ "M = ১২ + ২ × ১৬ = ৪৪ গ্রাম/মোল", "n = ৮৮ / ৪৪ = ২ মোল",
                                   "N = n × N<sub>A</sub> = ২ × ৬.০২৩ × ১০<sup>২৩</sup>", "N = ১.২০৫ × ১০<sup>২৪</sup>টি অণু" },
                    opts = new[]{ "৬.০২৩ × ১০<sup>২৩</sup>টি", "১.২০৫ × ১০<sup>২৪</sup>টি", "৩.০১২ × ১০<sup>২৩</sup>টি" },
                    ok = 1, answer = "১.২০৫ × ১০<sup>২৪</sup>টি অণু"
                },
                new Problem
                {
                    q = "৯ গ্রাম পানিতে কতটি পানির অণু আছে?",
                    given = "m = ৯ গ্রাম, H<sub>2</sub>O",
                    steps = new[]{ "M = ১৮ গ্রাম/মোল", "n = ৯ / ১৮ = ০.৫ মোল",
                                   "N = ০.৫ × ৬.০২৩ × ১০<sup>২৩</sup>", "N = ৩.০১২ × ১০<sup>২৩</sup>টি অণু" },
                    opts = new[]{ "৩.০১২ × ১০<sup>২৩</sup>টি", "৬.০২৩ × ১০<sup>২৩</sup>টি", "৫.৪২১ × ১০<sup>২৪</sup>টি" },
                    ok = 0, answer = "৩.০১২ × ১০<sup>২৩</sup>টি অণু"
                }
            },
            // গ্যাসের আয়তন নির্ণয় — প্রমাণ অবস্থা; V = n × 22.4
            new Problem[]
            {
                new Problem
                {
                    // 16 / 32 = 0.5 mol, and 0.5 × 22.4 = 11.2 L, using the same molar volume as
                    // Vm.
                    q = "প্রমাণ অবস্থায় (STP) ১৬ গ্রাম O<sub>2</sub>-এর আয়তন কত?",
                    given = "m = ১৬ গ্রাম, O<sub>2</sub>, STP",
                    steps = new[]{ "M = ২ × ১৬ = ৩২ গ্রাম/মোল", "n = ১৬ / ৩২ = ০.৫ মোল",
                                   "STP-তে ১ মোল গ্যাস = ২২.৪ লিটার", "V = ০.৫ × ২২.৪ = ১১.২ লিটার" },
                    opts = new[]{ "২২.৪ লিটার", "৪৪.৮ লিটার", "১১.২ লিটার" }, ok = 2, answer = "১১.২ লিটার O<sub>2</sub>"
                },
                new Problem
                {
                    q = "STP-তে ৪৪.৮ লিটার অ্যামোনিয়ার ভর কত?",
                    given = "V = ৪৪.৮ লিটার, NH<sub>3</sub>, STP",
                    steps = new[]{ "n = V / ২২.৪ = ৪৪.৮ / ২২.৪ = ২ মোল",
                                   "NH<sub>3</sub>-এর M = ১৪ + ৩ × ১ = ১৭ গ্রাম/মোল", "m = n × M = ২ × ১৭ = ৩৪ গ্রাম" },
                    opts = new[]{ "৩৪ গ্রাম", "১৭ গ্রাম", "৮.৫ গ্রাম" }, ok = 0, answer = "৩৪ গ্রাম NH<sub>3</sub>"
                }
            },
            // মোলারিটি নির্ণয় — C = n / V
            new Problem[]
            {
                new Problem
                {
                    q = "৪ গ্রাম NaOH পানিতে দ্রবীভূত করে ৫০০ মি.লি. দ্রবণ তৈরি করা হলো। মোলারিটি কত?",
                    given = "m = ৪ গ্রাম, V = ৫০০ মি.লি.",
                    steps = new[]{ "NaOH-এর M = ২৩ + ১৬ + ১ = ৪০ গ্রাম/মোল", "n = ৪ / ৪০ = ০.১ মোল",
                                   "V = ৫০০ মি.লি. = ০.৫ লিটার", "C = n / V = ০.১ / ০.৫ = ০.২ মোল/লিটার" },
                    opts = new[]{ "০.১ M", "০.২ M", "৮ M" }, ok = 1, answer = "০.২ M NaOH দ্রবণ"
                },
                new Problem
                {
                    q = "২৫০ মি.লি. ০.১ M Na<sub>2</sub>CO<sub>3</sub> দ্রবণ তৈরি করতে কত গ্রাম দ্রব লাগবে?",
                    given = "C = ০.১ M, V = ২৫০ মি.লি.",
                    steps = new[]{ "n = C × V = ০.১ × ০.২৫ = ০.০২৫ মোল", "M = ২ × ২৩ + ১২ + ৩ × ১৬ = ১০৬ গ্রাম/মোল",
                                   "m = n × M = ০.০২৫ × ১০৬ = ২.৬৫ গ্রাম" },
                    opts = new[]{ "১০.৬ গ্রাম", "২৬.৫ গ্রাম", "২.৬৫ গ্রাম" }, ok = 2, answer = "২.৬৫ গ্রাম Na<sub>2</sub>CO<sub>3</sub>"
                }
            },
            // শতকরা সংযুতি নির্ণয় — % = (Ar × n / M) × 100
            new Problem[]
            {
                new Problem
                {
                    // 2 / 18 × 100 = 11.11%, leaving 16 / 18 × 100 = 88.89% for oxygen; the SQuiz
                    // water question rounds the same figure to 88.9.
                    q = "পানিতে হাইড্রোজেনের শতকরা পরিমাণ কত?",
                    given = "H<sub>2</sub>O, M = ১৮",
                    steps = new[]{ "এক মোল H<sub>2</sub>O-তে H-এর ভর = ২ × ১ = ২ গ্রাম",
                                   "H-এর শতকরা = (২ / ১৮) × ১০০", "= ১১.১১% (বাকি ৮৮.৮৯% অক্সিজেন)" },
                    opts = new[]{ "১১.১১%", "৮৮.৮৯%", "৬৬.৬৭%" }, ok = 0, answer = "H = ১১.১১%"
                },
                new Problem
                {
                    q = "CaCO<sub>3</sub>-এ ক্যালসিয়ামের শতকরা পরিমাণ কত?",
                    given = "CaCO<sub>3</sub>, M = ১০০",
                    steps = new[]{ "Ca-এর ভর = ৪০ গ্রাম (এক মোলে)", "Ca-এর শতকরা = (৪০ / ১০০) × ১০০", "= ৪০%" },
                    opts = new[]{ "১২%", "৪০%", "৪৮%" }, ok = 1, answer = "Ca = ৪০%"
                }
            },
            // লিমিটিং বিক্রিয়ক নির্ণয় — মোল / সহগ যার কম সেটি লিমিটিং
            new Problem[]
            {
                new Problem
                {
                    // H2 gives 2 / 2 = 1 and O2 gives 0.5 / 1 = 0.5. The smaller value marks O2 as
                    // limiting, and the water formed is 2 × 0.5 = 1 mol = 18 g.
                    q = "৪ গ্রাম H<sub>2</sub> ও ১৬ গ্রাম O<sub>2</sub> বিক্রিয়া করল (2H<sub>2</sub> + O<sub>2</sub> → 2H<sub>2</sub>O)। লিমিটিং বিক্রিয়ক কোনটি?",
                    given = "H<sub>2</sub> = ৪ গ্রাম, O<sub>2</sub> = ১৬ গ্রাম",
                    steps = new[]{ "H<sub>2</sub> = ৪ / ২ = ২ মোল; O<sub>2</sub> = ১৬ / ৩২ = ০.৫ মোল",
                                   "মোল / সহগ: H<sub>2</sub> = ২ / ২ = ১; O<sub>2</sub> = ০.৫ / ১ = ০.৫",
                                   "ছোট মান O<sub>2</sub>-এর, তাই O<sub>2</sub> লিমিটিং",
                                   "পানি = ২ × ০.৫ = ১ মোল = ১৮ গ্রাম" },
                    opts = new[]{ "H<sub>2</sub>", "O<sub>2</sub>", "কোনোটিই নয়" }, ok = 1, answer = "O<sub>2</sub> লিমিটিং, ১৮ গ্রাম পানি"
                },
                new Problem
                {
                    q = "২৮ গ্রাম N<sub>2</sub> ও ৩ গ্রাম H<sub>2</sub> থেকে (N<sub>2</sub> + 3H<sub>2</sub> → 2NH<sub>3</sub>) কোনটি লিমিটিং?",
                    given = "N<sub>2</sub> = ২৮ গ্রাম, H<sub>2</sub> = ৩ গ্রাম",
                    steps = new[]{ "N<sub>2</sub> = ২৮ / ২৮ = ১ মোল; H<sub>2</sub> = ৩ / ২ = ১.৫ মোল",
                                   "মোল / সহগ: N<sub>2</sub> = ১; H<sub>2</sub> = ১.৫ / ৩ = ০.৫",
                                   "H<sub>2</sub>-এর মান ছোট, তাই H<sub>2</sub> লিমিটিং",
                                   "NH<sub>3</sub> = ২ × ০.৫ = ১ মোল = ১৭ গ্রাম" },
                    opts = new[]{ "N<sub>2</sub>", "দুটিই একসঙ্গে", "H<sub>2</sub>" }, ok = 2, answer = "H<sub>2</sub> লিমিটিং, ১৭ গ্রাম NH<sub>3</sub>"
                }
            },
            // শতকরা উৎপাদ নির্ণয় — (প্রকৃত / তাত্ত্বিক) × 100
            new Problem[]
            {
                new Problem
                {
                    // Theoretical yield is 10 × 56 / 100 = 5.6 g, the same 56:100 ratio as YOut[0]
                    // / YIn[0], and 5.04 / 5.6 × 100 = 90%.
                    q = "১০ গ্রাম CaCO<sub>3</sub> উত্তপ্ত করে ৫.০৪ গ্রাম CaO পাওয়া গেল। শতকরা উৎপাদ কত?",
                    given = "CaCO<sub>3</sub> → CaO + CO<sub>2</sub>",
                    steps = new[]{ "১০০ গ্রাম CaCO<sub>3</sub> থেকে ৫৬ গ্রাম CaO",
                                   "তাত্ত্বিক উৎপাদ = ১০ × ৫৬ / ১০০ = ৫.৬ গ্রাম",
                                   "শতকরা উৎপাদ = (৫.০৪ / ৫.৬) × ১০০ = ৯০%" },
                    opts = new[]{ "৫০.৪%", "৯০%", "৫৬%" }, ok = 1, answer = "শতকরা উৎপাদ ৯০%"
                },
                new Problem
                {
                    q = "২.৪ গ্রাম Mg পুড়িয়ে ৩.৬ গ্রাম MgO পাওয়া গেল (2Mg + O<sub>2</sub> → 2MgO)। শতকরা উৎপাদ কত?",
                    given = "Mg = ২.৪ গ্রাম, MgO = ৩.৬ গ্রাম",
                    steps = new[]{ "Mg = ২.৪ / ২৪ = ০.১ মোল", "০.১ মোল Mg থেকে ০.১ মোল MgO = ০.১ × ৪০ = ৪ গ্রাম",
                                   "শতকরা উৎপাদ = (৩.৬ / ৪) × ১০০ = ৯০%" },
                    opts = new[]{ "৯০%", "৬৬.৭%", "১৫০%" }, ok = 0, answer = "শতকরা উৎপাদ ৯০%"
                }
            },
        };

        // গণনার সাধারণ ধাপ
        internal static readonly string[] MPoints =
        {
            "প্রথমে লিখুন কী <b>দেওয়া আছে</b> আর কী <b>চাওয়া হয়েছে</b>।",
            "মোলার ভর বের করুন: সংকেতের সব পরমাণুর পারমাণবিক ভরের যোগফল।",
            "মি.লি.-কে লিটারে নিন (১০০০ দিয়ে ভাগ), আর গ্যাসের ক্ষেত্রে অবস্থা STP কি না দেখুন।",
            "শেষে উত্তরের <b>একক</b> লিখতে ভুলবেন না।"
        };

        /// <summary>বাস্তব জীবনের উদাহরণ: আইকন, শিরোনাম, ট্যাগ ও লেখা।</summary>
        internal struct Example { public int icon; public string title, tag, body; }

        /// <summary>
        /// One quiz question; ok is the zero-based index of the right choice and why is the
        /// explanation. Every quiz array in this class has three questions, each with three options
        /// and ok between 0 and 2.
        /// </summary>
        internal struct Quiz { public string q; public string[] opts; public int ok; public string why; }

        /// <summary>
        /// Every Example array in this class holds a single entry.
        /// </summary>
        internal static readonly Example[] MExamples =
        {
            new Example
            {
                icon = 27,
                title = "রান্নার রেসিপি আর রসায়ন",
                tag = "অনুপাত",
                body = "এক কাপ চালে দুই কাপ পানি লাগলে তিন কাপ চালে ছয় কাপ। " +
                    "রাসায়নিক সমীকরণও এমন রেসিপি, শুধু কাপের বদলে মোল গুনতে হয়।"
            }
        };

        /// <summary>
        /// The second question's 44.8 L is 2 × Vm.
        /// </summary>
        internal static readonly Quiz[] MQuiz =
        {
            new Quiz
            {
                q = "৫০০ মি.লি. কত লিটার?",
                opts = new[] { "০.৫ লিটার", "৫ লিটার", "৫০ লিটার" },
                ok = 0,
                why = "১ লিটার = ১০০০ মি.লি., তাই ৫০০ মি.লি. = ০.৫ লিটার।"
            },
            new Quiz
            {
                q = "STP-তে ২ মোল যেকোনো গ্যাসের আয়তন কত?",
                opts = new[] { "২২.৪ লিটার", "৪৪.৮ লিটার", "১১.২ লিটার" },
                ok = 1,
                why = "প্রমাণ অবস্থায় ১ মোল গ্যাস ২২.৪ লিটার, তাই ২ মোল ৪৪.৮ লিটার।"
            },
            new Quiz
            {
                q = "শতকরা উৎপাদ ১০০%-এর বেশি এলে কী বুঝবেন?",
                opts = new[] { "উৎপাদ ভেজা বা অশুদ্ধ, অথবা হিসাবে ভুল", "বিক্রিয়া খুব ভালো হয়েছে", "এটাই স্বাভাবিক" },
                ok = 0,
                why = "ভরের সংরক্ষণ অনুযায়ী তাত্ত্বিকের বেশি উৎপাদ সম্ভব নয়; বেশি এলে পানি বা অশুদ্ধি মিশে আছে।"
            }
        };

        // ==================================================================
        // N লেবেলের কন্টেন্ট — মোলের ধারণা
        // ==================================================================
        internal struct Substance
        {
            /// <summary>
            /// name is the Bengali display name, f a plain ASCII formula meant for F(), entity the
            /// kind of particle counted, and hex six hexadecimal digits with no leading '#'.
            /// </summary>
            public string name, f, entity, hex;
            /// <summary>
            /// Molar mass in g/mol. With NA, 18 g of water gives n = 18 / 18 = 1 and N = 6.023e23
            /// molecules.
            /// </summary>
            public float M;
            /// <summary>
            /// Only H2, O2 and CO2 are true; only these fit V = n × Vm, as the NPoints molar-volume
            /// line and the third NQuiz question state.
            /// </summary>
            public bool gas;
            /// <summary>
            /// One entry per atom in a formula unit, so the count matches f: H2O is O, H, H and CO2
            /// is C, O, O.
            /// </summary>
            public string[] atoms;
        }

        internal static readonly Substance[] Subs =
        {
            new Substance { name = "কার্বন",            f = "C",     M = 12f,   gas = false, entity = "পরমাণু",     hex = "5c636a", atoms = new[]{ "C" } },
            new Substance { name = "পানি",              f = "H2O",   M = 18f,   gas = false, entity = "অণু",         hex = "4dabf7", atoms = new[]{ "O", "H", "H" } },
            new Substance { name = "সোডিয়াম ক্লোরাইড", f = "NaCl",  M = 58.5f, gas = false, entity = "সংকেত একক", hex = "f8f9fa", atoms = new[]{ "Na", "Cl" } },
            new Substance { name = "হাইড্রোজেন",        f = "H2",    M = 2f,    gas = true,  entity = "অণু",         hex = "f1f3f5", atoms = new[]{ "H", "H" } },
            new Substance { name = "অক্সিজেন",          f = "O2",    M = 32f,   gas = true,  entity = "অণু",         hex = "ff4d6d", atoms = new[]{ "O", "O" } },
            new Substance { name = "কার্বন ডাইঅক্সাইড", f = "CO2",   M = 44f,   gas = true,  entity = "অণু",         hex = "adb5bd", atoms = new[]{ "C", "O", "O" } },
        };

        // টেবিল হেডসমূহ-
        internal static readonly string[] NHead = { "পদার্থ", "মোলার ভর", "১ মোলে কণা" };

        /// <summary>
        /// Hand-written text for four of the Subs substances; changing an M in Subs does not update
        /// these cells.
        /// </summary>
        internal static readonly string[][] NRows =
        {
            new[]{"C",                 "১২ গ্রাম",  "৬.০২৩ × ১০<sup>২৩</sup> পরমাণু"},
            new[]{"H<sub>2</sub>O",    "১৮ গ্রাম",  "৬.০২৩ × ১০<sup>২৩</sup> অণু"},
            new[]{"NaCl",              "৫৮.৫ গ্রাম","৬.০২৩ × ১০<sup>২৩</sup> সংকেত একক"},
            new[]{"O<sub>2</sub>",     "৩২ গ্রাম", "৬.০২৩ × ১০<sup>২৩</sup> অণু"}
        };

        /// <summary>
        /// The first two lines are the two formulas the mole part works with: n = m / M and N = n ×
        /// NA.
        /// </summary>
        internal static readonly string[] NPoints =
        {
            "<b>n = m / M</b>: ভরকে মোলার ভর দিয়ে ভাগ করলে মোল।",
            "<b>N = n × N<sub>A</sub></b>: মোলকে অ্যাভোগেড্রো সংখ্যা দিয়ে গুণ করলে কণার সংখ্যা।",
            "প্রমাণ অবস্থায় (০°C, ১ বায়ুমণ্ডলীয় চাপ) যেকোনো <b>গ্যাসের</b> এক মোলের আয়তন <b>২২.৪ লিটার</b>, একে মোলার আয়তন বলে।",
            "সমান মোল মানে সমান সংখ্যক কণা, কিন্তু ভর সমান নয়: ১ মোল H<sub>2</sub> = ২ গ্রাম, ১ মোল O<sub>2</sub> = ৩২ গ্রাম।"
        };

        /// <summary>
        /// The sugar figure is stated text and is not derived from any array here.
        /// </summary>
        internal static readonly Example[] NExamples =
        {
            new Example
            {
                icon = 26,
                title = "এক চামচ চিনিতে কত অণু?",
                tag = "চারপাশে",
                body = "এক চা-চামচ চিনিতে (প্রায় ৪ গ্রাম) প্রায় ০.০১২ মোল সুক্রোজ, অর্থাৎ প্রায় ৭ × ১০<sup>২১</sup>টি " +
                    "অণু। পৃথিবীর সব মানুষ প্রতি সেকেন্ডে একটি করে গুনলেও শেষ করতে কয়েক হাজার বছর লাগবে!"
            }
        };

        /// <summary>
        /// The third question's explanation rests on the gas flag: liquid water is excluded from
        /// the 22.4 L rule.
        /// </summary>
        internal static readonly Quiz[] NQuiz =
        {
            new Quiz
            {
                q = "১ মোল H<sub>2</sub> ও ১ মোল O<sub>2</sub>-এর মধ্যে কোনটি সমান?",
                opts = new[] { "অণুর সংখ্যা", "ভর", "দুটোই" },
                ok = 0,
                why = "সমান মোলে সমান সংখ্যক অণু থাকে (৬.০২৩ × ১০<sup>২৩</sup>), কিন্তু ভর আলাদা: ২ গ্রাম বনাম ৩২ গ্রাম।"
            },
            new Quiz
            {
                q = "৪৪ গ্রাম CO<sub>2</sub> কত মোল?",
                opts = new[] { "২ মোল", "১ মোল", "৪৪ মোল" },
                ok = 1,
                why = "CO<sub>2</sub>-এর মোলার ভর ৪৪ গ্রাম/মোল, তাই ৪৪ গ্রাম = ১ মোল।"
            },
            new Quiz
            {
                q = "STP-তে ২২.৪ লিটার আয়তন কোনটির ক্ষেত্রে প্রযোজ্য নয়?",
                opts = new[] { "অক্সিজেন গ্যাস", "কার্বন ডাইঅক্সাইড গ্যাস", "তরল পানি" },
                ok = 2,
                why = "মোলার আয়তন ২২.৪ লিটার শুধু গ্যাসের জন্য; তরল পানির ১ মোল মাত্র প্রায় ১৮ মি.লি.।"
            }
        };

        // ==================================================================
        // C লেবেলের কন্টেন্ট — দ্রবণের ঘনমাত্রা
        // ==================================================================
        internal struct Solute { public string name, f, hex; public float M, target, mL; }

        /// <summary>
        /// Each solute is made at 0.1 M in 250 mL, so the mass to weigh is m = target × mL / 1000 ×
        /// M: NaOH gives 0.1 × 0.25 × 40 = 1 g, Na2CO3 gives 2.65 g and CuSO4 gives 4 g. The Na2CO3
        /// value matches the second molarity problem.
        /// </summary>
        internal static readonly Solute[] Solutes =
        {
            new Solute { name = "কস্টিক সোডা", f = "NaOH",    M = 40f,  target = 0.1f, mL = 250f, hex = "e7f5ff" },
            new Solute { name = "সোডা অ্যাশ", f = "Na2CO3", M = 106f, target = 0.1f, mL = 250f, hex = "fff9db" },
            new Solute { name = "কপার সালফেট", f = "CuSO4",  M = 160f,  target = 0.1f, mL = 250f, hex = "1c7ed6" }
        };

        /// <summary>
        /// Concentrations for dilution from the StockM stock into DiluteMl; each is below the 1 M
        /// stock, so V1 stays under 250 mL.
        /// </summary>
        internal static readonly float[] DiluteTargets = { 0.1f, 0.2f, 0.4f };

        /// <summary>
        /// The C1V1 = C2V2 line is the relation behind StockM, DiluteMl and DiluteTargets.
        /// </summary>
        internal static readonly string[] CPoints =
        {
            "<b>C = n / V</b>, যেখানে V লিটারে। <b>m = C × V × M</b> সূত্রে প্রয়োজনীয় দ্রবের ভর পাওয়া যায়।",
            "১ M দ্রবণ মানে ১ লিটার দ্রবণে ১ মোল দ্রব; ১ লিটার পানিতে নয়।",
            "<b>লঘুকরণ:</b> পানি মেশালে দ্রবের মোল বদলায় না, তাই <b>C<sub>1</sub>V<sub>1</sub> = C<sub>2</sub>V<sub>2</sub></b>।",
            "দাগ পেরিয়ে গেলে আয়তন বাড়ে, ঘনমাত্রা কমে যায়; তখন নতুন করে তৈরি করতে হয়।"
        };

        /// <summary>
        /// The saline text is descriptive only and ties to no solute entry.
        /// </summary>
        internal static readonly Example[] CExamples =
        {
            new Example
            {
                icon = 31,
                title = "খাবার স্যালাইন",
                tag = "স্বাস্থ্য",
                body = "আধা লিটার পানিতে এক প্যাকেট ওরস্যালাইন গুলতে বলা হয় কারণ লবণ ও গ্লুকোজের ঘনমাত্রা ঠিক থাকতে হয়। " +
                    "পানি কম দিলে দ্রবণ বেশি ঘন হয়ে শরীরের ক্ষতি করতে পারে।"
            }
        };
        /// <summary>
        /// The third question uses the same numbers as StockM and DiluteMl: 0.1 × 250 / 1 = 25 mL.
        /// </summary>
        internal static readonly Quiz[] CQuiz =
        {
            new Quiz
            {
                // 2 / 4 = 0.5 mol/L.
                q = "২ মোল দ্রব ৪ লিটার দ্রবণে আছে। মোলারিটি কত?",
                opts = new[] { "০.৫ M", "২ M", "৮ M" },
                ok = 0,
                why = "C = n / V = ২ / ৪ = ০.৫ মোল/লিটার।"
            },
            new Quiz
            {
                q = "পানি মিশিয়ে লঘু করলে কোনটি অপরিবর্তিত থাকে?",
                opts = new[] { "ঘনমাত্রা", "দ্রবের মোল সংখ্যা", "দ্রবণের আয়তন" },
                ok = 1,
                why = "শুধু পানি যোগ হয়, দ্রব যোগ বা বাদ হয় না; তাই C<sub>1</sub>V<sub>1</sub> = C<sub>2</sub>V<sub>2</sub>।"
            },
            new Quiz
            {
                q = "১ M NaOH দ্রবণ থেকে ২৫০ মি.লি. ০.১ M দ্রবণ বানাতে কত মি.লি. স্টক লাগবে?",
                opts = new[] { "২৫ মি.লি.", "১০ মি.লি.", "২৫০ মি.লি." },
                ok = 0,
                why = "V<sub>1</sub> = C<sub>2</sub>V<sub>2</sub> / C<sub>1</sub> = ০.১ × ২৫০ / ১ = ২৫ মি.লি.।"
            }
        };

        // ==================================================================
        // S লেবেলের কন্টেন্ট — সংযুতি ও সংকেত
        // ==================================================================
        internal struct Sample { public string name, f, emp; public string[] el; public float[] ar; public int[] n; public int k; }

        /// <summary>
        /// el, ar and n are parallel per sample, giving the element, its atomic mass and its atom
        /// count in f. emp is the empirical formula and k the multiplier, so n[i] / k gives emp's
        /// subscripts: glucose 6, 12, 6 divided by 6 gives 1, 2, 1, which is CH2O. The molar mass
        /// is the sum of ar[i] × n[i] (glucose: 72 + 12 + 96 = 180), and C% = 72 / 180 × 100 = 40%.
        /// </summary>
        internal static readonly Sample[] Samples =
        {
            new Sample { name = "পানি",               f = "H2O",   emp = "H2O",   el = new[]{ "H", "O" },          ar = new[]{ 1f, 16f }, n = new[]{ 2, 1 },       k = 1 },
            new Sample { name = "হাইড্রোজেন পারঅক্সাইড", f = "H2O2",  emp = "HO",    el = new[]{ "H", "O" },          ar = new[]{ 1f, 16f }, n = new[]{ 2, 2 },       k = 2 },
            new Sample { name = "বেনজিন",             f = "C6H6",  emp = "CH",    el = new[]{ "C", "H" },          ar = new[]{ 12f, 1f }, n = new[]{ 6, 6 },       k = 6 },
            new Sample { name = "গ্লুকোজ",            f = "C6H12O6", emp = "CH2O", el = new[]{ "C", "H", "O" },     ar = new[]{ 12f,1f,16f }, n = new[]{ 6, 12, 6 }, k = 6 },
            new Sample { name = "সালফিউরিক এসিড",      f = "H2SO4", emp = "H2SO4", el = new[]{ "H", "S", "O" },     ar = new[]{ 1f, 32f,16f }, n = new[]{ 2, 1, 4 },  k = 1 },
        };

        /// <summary>
        /// Three view modes in order: percentage composition, empirical formula and molecular
        /// formula.
        /// </summary>
        internal static readonly string[] SModes = { "শতকরা সংযুতি", "স্থূল সংকেত", "আণবিক সংকেত" };
        /// <summary>
        /// The last point's shared-composition claim follows from k: glucose and CH2O differ only
        /// by the factor 6.
        /// </summary>
        internal static readonly string[] SPoints =
        {
            "<b>মৌলের শতকরা = (পরমাণু সংখ্যা × পারমাণবিক ভর / মোলার ভর) × ১০০</b>",
            "<b>স্থূল সংকেত:</b> ১০০ গ্রাম যৌগ ধরে প্রতিটি মৌলের ভরকে পারমাণবিক ভর দিয়ে ভাগ করুন, তারপর ক্ষুদ্রতম মোল দিয়ে ভাগ করে পূর্ণসংখ্যার অনুপাত নিন।",
            "<b>আণবিক সংকেত = (স্থূল সংকেত) × n</b>, যেখানে n = মোলার ভর / স্থূল সংকেতের ভর।",
            "গ্লুকোজ (C<sub>6</sub>H<sub>12</sub>O<sub>6</sub>) আর ফরমালডিহাইড (CH<sub>2</sub>O)-এর শতকরা সংযুতি একই, কারণ স্থূল সংকেত একই।"
        };

        internal static readonly Example[] SExamples =
        {
            new Example
            {
                // 2 × 14 = 28 g N in 60 g urea, and 28 / 60 × 100 ≈ 46.7%.
                icon = 28,
                title = "সারের বস্তায় শতকরা হিসাব",
                tag = "কৃষি",
                body = "ইউরিয়া সারের (CO(NH<sub>2</sub>)<sub>2</sub>) বস্তায় লেখা থাকে ৪৬% নাইট্রোজেন। ৬০ গ্রাম ইউরিয়ায় ২৮ গ্রাম N, " +
                    "তাই (২৮/৬০) × ১০০ ≈ ৪৬.৭%। কৃষক এই শতাংশ দেখেই জমিতে কতটুকু সার দেবেন ঠিক করেন।"
            }
        };

        /// <summary>
        /// The answers match the Samples data: benzene's emp is "CH", and glucose's k of 6 is the
        /// 180 / 30 in the third question.
        /// </summary>
        internal static readonly Quiz[] SQuiz =
        {
            new Quiz
            {
                q = "বেনজিনের (C<sub>6</sub>H<sub>6</sub>) স্থূল সংকেত কোনটি?",
                opts = new[] { "CH", "C<sub>6</sub>H<sub>6</sub>", "C<sub>2</sub>H<sub>2</sub>" },
                ok = 0,
                why = "C : H = ৬ : ৬ = ১ : ১, তাই স্থূল সংকেত CH।"
            },
            new Quiz
            {
                q = "পানিতে অক্সিজেনের শতকরা পরিমাণ কত?",
                opts = new[] { "৩৩.৩%", "৮৮.৯%", "১১.১%" },
                ok = 1,
                why = "১৮ গ্রাম পানিতে ১৬ গ্রাম O, তাই (১৬/১৮) × ১০০ ≈ ৮৮.৯%। পরমাণুর সংখ্যার অনুপাত (১/৩) আর ভরের অনুপাত এক নয়।"
            },
            new Quiz
            {
                q = "স্থূল সংকেত CH<sub>2</sub>O, মোলার ভর ১৮০। আণবিক সংকেত কী?",
                opts = new[] { "CH<sub>2</sub>O", "C<sub>3</sub>H<sub>6</sub>O<sub>3</sub>", "C<sub>6</sub>H<sub>12</sub>O<sub>6</sub>" },
                ok = 2,
                why = "CH<sub>2</sub>O-এর ভর ৩০; ১৮০ / ৩০ = ৬, তাই (CH<sub>2</sub>O)<sub>6</sub> = C<sub>6</sub>H<sub>12</sub>O<sub>6</sub>।"
            }
        };

        // ==================================================================
        // E লেবেলের কন্টেন্ট — সমীকরণ ও মোল
        // ==================================================================
        internal struct Reaction { public string name; public Species[] sp; public int split; public int[] ok; }

        /// <summary>
        /// A species in a reaction: f is a plain formula for F(), atoms lists one entry per atom in
        /// one formula unit, and M is the molar mass in g/mol.
        /// </summary>
        internal struct Species { public string f; public string[] atoms; public float M; }

        /// <summary>
        /// In each reaction the first split entries of sp are reactants and the rest products;
        /// every reaction here has split = 2. ok holds the balanced coefficients, parallel to sp.
        /// Balancing means that, for each element, the sum of coefficient × count in atoms is equal
        /// on both sides; for methane C is 1 | 1, H is 4 | 2 × 2 and O is 2 × 2 | 2 + 2. Mass also
        /// balances: 2 × 2 + 32 = 36 = 2 × 18.
        /// </summary>
        internal static readonly Reaction[] Reactions =
        {
            new Reaction { name = "পানি তৈরি", split = 2, ok = new[]{ 2, 1, 2 }, sp = new Species[]{
                Sp("H2", 2f, "H", "H"), Sp("O2", 32f, "O", "O"), Sp("H2O", 18f, "O", "H", "H") } },
            new Reaction { name = "ম্যাগনেসিয়ামের দহন", split = 2, ok = new[]{ 2, 1, 2 }, sp = new Species[]{
                Sp("Mg", 24f, "Mg"), Sp("O2", 32f, "O", "O"), Sp("MgO", 40f, "Mg", "O") } },
            new Reaction { name = "অ্যামোনিয়া তৈরি", split = 2, ok = new[]{ 1, 3, 2 }, sp = new Species[]{
                Sp("N2", 28f, "N", "N"), Sp("H2", 2f, "H", "H"), Sp("NH3", 17f, "N", "H", "H", "H") } },
            new Reaction { name = "মিথেনের দহন", split = 2, ok = new[]{ 1, 2, 1, 2 }, sp = new Species[]{
                Sp("CH4", 16f, "C", "H", "H", "H", "H"), Sp("O2", 32f, "O", "O"), Sp("CO2", 44f, "C", "O", "O"), Sp("H2O", 18f, "O", "H", "H") } },
        };

        /// <summary>
        /// Two modes: balancing the equation, and reading its coefficients as a mole ratio.
        /// </summary>
        internal static readonly string[] EModes = { "সমতা করুন", "মোল অনুপাত" };

        /// <summary>
        /// The 36 g total is the mass check from Reactions[0]: 2 × 2 + 1 × 32 = 2 × 18.
        /// </summary>
        internal static readonly string[] EPoints =
        {
            "<b>2H<sub>2</sub> + O<sub>2</sub> → 2H<sub>2</sub>O</b> মানে ২ মোল H<sub>2</sub> আর ১ মোল O<sub>2</sub> মিলে ২ মোল পানি।",
            "ভরে: ৪ গ্রাম H<sub>2</sub> + ৩২ গ্রাম O<sub>2</sub> = ৩৬ গ্রাম H<sub>2</sub>O, মোট ভর সংরক্ষিত।",
            "সমতা করার পর সহগগুলোকে সরলতম পূর্ণসংখ্যায় রাখুন।"
        };

        internal static readonly Example[] EExamples =
        {
            new Example
            {
                // The methane equation here is Reactions[3] with its ok coefficients 1, 2, 1, 2.
                icon = 30,
                title = "গ্যাসের চুলা",
                tag = "রান্নাঘর",
                body = "চুলায় প্রাকৃতিক গ্যাসের প্রধান অংশ মিথেন পোড়ে: CH<sub>4</sub> + 2O<sub>2</sub> → CO<sub>2</sub> + 2H<sub>2</sub>O। " +
                    "প্রতি মোল মিথেনে দুই মোল অক্সিজেন লাগে; বাতাস কম পেলে শিখা হলুদ হয়, কার্বন মনোক্সাইডও তৈরি হতে পারে।"
            }
        };

        /// <summary>
        /// The Mg question uses Reactions[1]: 48 / 24 = 2 mol Mg, giving 2 mol MgO × 40 = 80 g.
        /// </summary>
        internal static readonly Quiz[] EQuiz =
        {
            new Quiz
            {
                q = "সমীকরণ সমতা করতে কোনটি বদলানো যাবে না?",
                opts = new[] { "সহগ", "সংকেতের সূচক", "কোনোটিই নয়" },
                ok = 1,
                why = "সূচক বদলালে পদার্থটাই বদলে যায় (H<sub>2</sub>O থেকে H<sub>2</sub>O<sub>2</sub>)। শুধু সহগ বদলানো যায়।"
            },
            new Quiz
            {
                q = "N<sub>2</sub> + 3H<sub>2</sub> → 2NH<sub>3</sub>। ২ মোল N<sub>2</sub> থেকে কত মোল NH<sub>3</sub>?",
                opts = new[] { "২ মোল", "৩ মোল", "৪ মোল" },
                ok = 2,
                why = "মোল অনুপাত N<sub>2</sub> : NH<sub>3</sub> = ১ : ২, তাই ২ মোল N<sub>2</sub> থেকে ৪ মোল NH<sub>3</sub>।"
            },
            new Quiz
            {
                q = "2Mg + O<sub>2</sub> → 2MgO। ৪৮ গ্রাম Mg পুড়লে কত গ্রাম MgO?",
                opts = new[] { "৮০ গ্রাম", "৪০ গ্রাম", "৫৬ গ্রাম" },
                ok = 0,
                why = "৪৮ গ্রাম Mg = ২ মোল, তা থেকে ২ মোল MgO = ২ × ৪০ = ৮০ গ্রাম।"
            }
        };

        // ==================================================================
        // L লেবেলের কন্টেন্ট — লিমিটিং বিক্রিয়ক
        // ==================================================================
        internal static readonly int[] LReactions = { 0, 2, 1 };
        /// <summary>
        /// LReactions (above) indexes into Reactions: 0 water, 2 ammonia, 1 magnesium. Each has
        /// split = 2, so "first" and "second" in these three guesses mean sp[0] and sp[1]; the
        /// third guess is that both run out together.
        /// </summary>
        internal static readonly string[] LGuess = { "প্রথমটি আগে শেষ হবে", "দ্বিতীয়টি আগে শেষ হবে", "দুটো একসঙ্গে শেষ হবে" };

        /// <summary>
        /// The limiting test divides moles by coefficient, so ammonia's H2 at 1.5 mol gives 1.5 / 3
        /// = 0.5 and loses to N2's 1 / 1 = 1.
        /// </summary>
        internal static readonly string[] LPoints =
        {
            "প্রতিটি বিক্রিয়কের <b>মোল / সহগ</b> বের করুন; যার মান ছোট সেটিই লিমিটিং।",
            "শুধু কোনটির ভর বা মোল কম তা দেখে সিদ্ধান্ত নেওয়া যায় না, সহগও দেখতে হয়।",
            "সর্বাধিক উৎপাদ সবসময় লিমিটিং বিক্রিয়ক থেকে হিসাব করা হয়।"
        };

        internal static readonly Example[] LExamples =
        {
            new Example
            {
                // 10 slices / 2 = 5 and 3 slices / 1 = 3, so three sandwiches; 10 − 3 × 2 = 4
                // slices remain, the same moles-per-coefficient rule.
                icon = 24,
                title = "স্যান্ডউইচ বানানো",
                tag = "উপমা",
                body = "একটি স্যান্ডউইচে ২ টুকরো পাউরুটি আর ১ টুকরো পনির লাগে। ১০ টুকরো রুটি আর ৩ টুকরো পনির থাকলে মাত্র ৩টি স্যান্ডউইচ হবে; পনির লিমিটিং, ৪ টুকরো রুটি বেঁচে যাবে।"
            }
        };

        /// <summary>
        /// The first two questions share one setup: H2 gives 3 / 2 = 1.5 and O2 gives 2 / 1 = 2, so
        /// H2 is limiting, and O2 left over is 2 − 3 / 2 = 0.5 mol.
        /// </summary>
        internal static readonly Quiz[] LQuiz =
        {
            new Quiz
            {
                q = "2H<sub>2</sub> + O<sub>2</sub> → 2H<sub>2</sub>O। ৩ মোল H<sub>2</sub> ও ২ মোল O<sub>2</sub> নিলে লিমিটিং কোনটি?",
                opts = new[] { "O<sub>2</sub>", "H<sub>2</sub>", "কোনোটিই নয়" },
                ok = 1,
                why = "H<sub>2</sub>: ৩ / ২ = ১.৫; O<sub>2</sub>: ২ / ১ = ২। H<sub>2</sub>-এর মান ছোট, তাই H<sub>2</sub> লিমিটিং।"
            },
            new Quiz
            {
                q = "উপরের বিক্রিয়ায় কত মোল O<sub>2</sub> উদ্বৃত্ত থাকবে?",
                opts = new[] { "০.৫ মোল", "১ মোল", "১.৫ মোল" },
                ok = 0,
                why = "৩ মোল H<sub>2</sub>-এর জন্য ১.৫ মোল O<sub>2</sub> লাগে; ২ − ১.৫ = ০.৫ মোল বাকি থাকে।"
            },
            new Quiz
            {
                q = "সর্বাধিক উৎপাদ কোনটির পরিমাণ থেকে হিসাব করা হয়?",
                opts = new[] { "উদ্বৃত্ত বিক্রিয়ক", "লিমিটিং বিক্রিয়ক", "দুটোর গড়" },
                ok = 1,
                why = "লিমিটিং বিক্রিয়ক ফুরালেই বিক্রিয়া থামে, তাই উৎপাদ তার পরিমাণেই সীমিত।"
            }
        };

        // ==================================================================
        // Y লেবেলের কন্টেন্ট — শতকরা উৎপাদ
        // ==================================================================
        internal static readonly string[] YNames = { "চুনাপাথর পোড়ানো", "ম্যাগনেসিয়াম পোড়ানো" };
        /// <summary>
        /// YNames (above), YEq, YFeed, YProd, YIn and YOut are parallel with two entries each: 0 is
        /// limestone and 1 is magnesium.
        /// </summary>
        internal static readonly string[] YEq =
        {
            "CaCO<sub>3</sub> → CaO + CO<sub>2</sub>",
            "2Mg + O<sub>2</sub> → 2MgO"
        };
        /// <summary>
        /// Plain formulas meant for F(), parallel to YProd.
        /// </summary>
        internal static readonly string[] YFeed = { "CaCO3", "Mg" };
        internal static readonly string[] YProd = { "CaO", "MgO" };
        /// <summary>
        /// Feed mass in grams for one mole of feed, the basis for YOut.
        /// </summary>
        internal static readonly float[] YIn = { 100f, 24f };
        /// <summary>
        /// Product mass from YIn grams of feed: 100 g CaCO3 gives 56 g CaO, and 24 g Mg gives 40 g
        /// MgO (2:2 ratio). Theoretical yield is feed × YOut / YIn, so 10 g gives 5.6 g and 2.4 g
        /// gives 4 g, and the percentage yield is actual / theoretical × 100.
        /// </summary>
        internal static readonly float[] YOut = { 56f, 40f };

        /// <summary>
        /// The purity line scales the feed before the YOut / YIn ratio: 80% of 10 g is 8 g of
        /// CaCO3.
        /// </summary>
        internal static readonly string[] YPoints =
        {
            "<b>শতকরা উৎপাদ = (প্রকৃত উৎপাদ / তাত্ত্বিক উৎপাদ) × ১০০</b>",
            "বিক্রিয়ক অশুদ্ধ হলে আগে বিশুদ্ধ অংশের ভর বের করুন: <b>ভর × বিশুদ্ধতা / ১০০</b>।",
            "শিল্পকারখানায় শতকরা উৎপাদ বাড়ানো মানে কম কাঁচামালে বেশি পণ্য, কম বর্জ্য।"
        };

        internal static readonly Example[] YExamples =
        {
            new Example
            {
                // The 100 kg to 56 kg figure is the YIn[0] / YOut[0] ratio expressed in kilograms.
                icon = 28,
                title = "চুনের ভাটা",
                tag = "শিল্প",
                body = "গ্রামের চুনের ভাটায় শামুক-ঝিনুকের খোলা (CaCO<sub>3</sub>) পুড়িয়ে চুন (CaO) তৈরি হয়। ১০০ কেজি খোলা থেকে তত্ত্বে ৫৬ কেজি চুন পাওয়ার কথা, কিন্তু অশুদ্ধি আর অসম্পূর্ণ পোড়ানোর কারণে কম পাওয়া যায়।"
            }
        };

        internal static readonly Quiz[] YQuiz =
        {
            new Quiz
            {
                // 15 / 20 × 100 = 75%. The 133% option is the ratio inverted, which the MQuiz
                // explanation rules out because yield cannot exceed the theoretical amount.
                q = "তাত্ত্বিক উৎপাদ ২০ গ্রাম, প্রকৃত উৎপাদ ১৫ গ্রাম। শতকরা উৎপাদ কত?",
                opts = new[] { "৭৫%", "১৩৩%", "২৫%" },
                ok = 0,
                why = "(১৫ / ২০) × ১০০ = ৭৫%।"
            },
            new Quiz
            {
                q = "প্রকৃত উৎপাদ কম হওয়ার কারণ কোনটি নয়?",
                opts = new[] { "অসম্পূর্ণ বিক্রিয়া", "বিক্রিয়ক অশুদ্ধ", "ভরের সংরক্ষণ সূত্র" },
                ok = 2,
                why = "ভরের সংরক্ষণ সূত্র তাত্ত্বিক হিসাবের ভিত্তি; উৎপাদ কমার কারণ নয়।"
            },
            new Quiz
            {
                q = "৮০% বিশুদ্ধ ১০ গ্রাম চুনাপাথরে বিশুদ্ধ CaCO<sub>3</sub> কত?",
                opts = new[] { "১০ গ্রাম", "৮ গ্রাম", "২ গ্রাম" },
                ok = 1,
                why = "১০ × ৮০ / ১০০ = ৮ গ্রাম; বাকি ২ গ্রাম অশুদ্ধি।"
            }
        };
    }
}
