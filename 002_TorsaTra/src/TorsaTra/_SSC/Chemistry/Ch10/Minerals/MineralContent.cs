/*
 * Holds the static text, tables and quizzes for a seven-part chapter on minerals, metal
 * extraction, alloys, corrosion and sulfur, plus small helpers that turn numbers and formulas into
 * display strings. Each part uses a one-letter prefix (O, K, R, E, A, C, S) and the same shape:
 * eyebrow, title and body constants, then optional modes, a head and rows table, points, examples
 * and a quiz of three questions. Arrays are matched by index. PartObjects, PartLabels, PartTags
 * and Hints hold one entry per part in the same order, and groups such as RMetals with RMethod
 * must keep equal lengths. In the helpers, the Bn overloads and Num format a number and swap its
 * ASCII digits for Bangla ones, F wraps formula digits in subscript tags, and Term puts a count in
 * front of a formula. The class's own code only reads these arrays after initialisation and never
 * writes to them.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    /// <summary>
    /// অধ্যায় ১০: খনিজ সম্পদ: ধাতু-অধাতু
    /// </summary>
    internal static class MineralContent
    {
        /// <summary>
        /// All seven concepts below repeat the Eyebrow, Title and Body trio under one letter
        /// prefix, in the same order as PartLabels.
        /// </summary>
        internal const string ChapterTitle = "খনিজ সম্পদ: ধাতু-অধাতু";

        // ---------------- ধারণা ১ : আকরিক ও খনিজ ----------------
        internal const string OEyebrow = "খনিজ সম্পদ";
        internal const string OTitle   = "সব আকরিক খনিজ, সব খনিজ আকরিক নয়";
        /// <summary>
        /// Concatenating constant strings still yields a compile-time constant. The &lt;b&gt; tags
        /// are rich-text markup and must be opened and closed in pairs for the renderer to treat
        /// them as markup.
        /// </summary>
        internal const string OBody =
            "মাটির উপরিভাগে বা তলদেশে যেসব পদার্থ থেকে ধাতু বা অধাতু সংগ্রহ করা হয় সেগুলো <b>খনিজ</b>। "
          + "যে খনিজ থেকে <b>লাভজনকভাবে</b> ধাতু নিষ্কাশন করা যায় তাকে <b>আকরিক</b> বলে। "
          + "কাদামাটিতে অ্যালুমিনিয়াম আছে, কিন্তু লাভজনকভাবে বের করা যায় না, তাই এটি খনিজ, আকরিক নয়।";

        // ---------------- ধারণা ২ : আকরিকের ঘনীকরণ ----------------
        internal const string KEyebrow = "ধাতু নিষ্কাশনের ধাপ";
        internal const string KTitle   = "আকরিক থেকে খনিজমল দূর করা";
        internal const string KBody =
            "খনি থেকে তোলা আকরিকের সাথে বালি, মাটির মতো অপদ্রব্য বা <b>খনিজমল</b> মিশে থাকে। "
          + "চূর্ণ আকরিক থেকে খনিজমল দূর করে বিশুদ্ধ আকরিক পাওয়ার পদ্ধতিকে <b>আকরিকের ঘনীকরণ</b> বলে। "
          + "আকরিকের ধর্ম অনুযায়ী পদ্ধতি বেছে নিতে হয়।";

        // ---------------- ধারণা ৩ : সক্রিয়তা সিরিজ ও নিষ্কাশন ----------------
        internal const string REyebrow = "ধাতুর সক্রিয়তা সিরিজ";
        internal const string RTitle   = "সক্রিয়তা ঠিক করে নিষ্কাশনের পদ্ধতি";
        internal const string RBody =
            "সক্রিয় ধাতু প্রকৃতিতে অক্সাইড, সালফাইড, কার্বনেট ইত্যাদি যৌগ হিসেবে থাকে। "
          + "সক্রিয়তা সিরিজে ধাতুটি যত উপরে, তার যৌগ ভাঙা তত কঠিন। "
          + "তাই সিরিজের অবস্থান দেখেই ঠিক করা হয় কোন ধাতুকে <b>তড়িৎ বিশ্লেষণে</b>, কোনটিকে <b>কার্বন বিজারণে</b> আর কোনটিকে <b>স্ববিজারণে</b> নিষ্কাশন করা হবে।";

        // ---------------- ধারণা ৪ : তড়িৎ বিশ্লেষণ ----------------
        internal const string EEyebrow = "তড়িৎ বিশ্লেষণ";
        internal const string ETitle   = "বিদ্যুৎ দিয়ে ধাতু আলাদা করা";
        internal const string EBody =
            "গলিত বা দ্রবীভূত আয়নিক যৌগে বিদ্যুৎ চালালে ধনাত্মক ধাতব আয়ন <b>ক্যাথোডে</b> (ঋণাত্মক প্রান্ত) গিয়ে ইলেকট্রন নিয়ে ধাতু হয়, আর ঋণাত্মক আয়ন <b>অ্যানোডে</b> ইলেকট্রন ছেড়ে দেয়। "
          + "এভাবে সক্রিয় ধাতু নিষ্কাশন, অবিশুদ্ধ ধাতু বিশোধন আর ধাতুর প্রলেপ দেওয়া হয়।";

        // Melting points of alumina in °C: pure, and with cryolite added.
        internal const float AlMelt     = 2050f;
        /// <summary>
        /// This single value lies inside the 800 to 1000 °C range that EPoints and EQuiz quote in
        /// text, so changing one does not change the other.
        /// </summary>
        internal const float AlMeltCryo = 900f;

        // ---------------- ধারণা ৫ : সংকর ধাতু ----------------
        internal const string AEyebrow = "সংকর ধাতু";
        internal const string ATitle   = "দুই ধাতু মিলে নতুন গুণ";
        internal const string ABody =
            "একটি গলিত ধাতুর সাথে অন্য গলিত ধাতু বা অধাতু মিশিয়ে ঠান্ডা করলে যে কঠিন মিশ্রণ পাওয়া যায় তাকে <b>সংকর ধাতু</b> বলে। "
          + "সংকরে একটি <b>প্রধান ধাতু</b> থাকে, তার নামেই সংকরের পরিচয়। খাঁটি ধাতুর চেয়ে সংকর সাধারণত বেশি শক্ত ও টেকসই।";

        // ---------------- ধারণা ৬ : ধাতুর ক্ষয় ----------------
        internal const string CEyebrow = "ধাতুর ক্ষয়";
        internal const string CTitle   = "মরিচা ধরতে লাগে অক্সিজেন ও পানি";
        internal const string CBody =
            "লোহা দীর্ঘদিন বাতাসে থাকলে এর উপর লালচে বাদামি <b>মরিচা</b> (আর্দ্র ফেরিক অক্সাইড, Fe<sub>2</sub>O<sub>3</sub>·nH<sub>2</sub>O) পড়ে; কপারে পড়ে সবুজ-কালো <b>তাম্রমল</b>। "
          + "ধাতু বাতাসে ইলেকট্রন ত্যাগ করে আয়ন হয়, অর্থাৎ ক্ষয় একটি জারণ-বিজারণ বিক্রিয়া।";

        // ---------------- ধারণা ৭ : খনিজ অধাতু সালফার ও সালফিউরিক এসিড ----------------
        internal const string SEyebrow = "খনিজ অধাতু: সালফার";
        internal const string STitle   = "রাসায়নিক দ্রব্যের রাজা";
        internal const string SBody =
            "হলুদ বর্ণের অধাতু <b>সালফার</b> মাটির অনেক নিচ থেকে <b>ফ্রাশ পদ্ধতিতে</b> তোলা হয়: সুপার হিটেড পানিতে সালফার গলে (১১৫°C), বাতাসের চাপে উপরে উঠে আসে। "
          + "সালফার থেকে শিল্পে <b>স্পর্শ পদ্ধতিতে</b> সালফিউরিক এসিড তৈরি হয়, যা সবচেয়ে বেশি ব্যবহৃত বলে একে রাসায়নিক দ্রব্যের রাজা বলে।";

        // ---------------- উদাহরণ ----------------
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";

        /// <summary>
        /// Each label is built on demand from PartLabels, so it matches the part order of
        /// PartObjects and PartTags index for index.
        /// </summary>
        internal static string[] BarLabels
        {
            get
            {
                // Array.ConvertAll returns a new array on every read, so each caller gets its own
                // copy, and repeated reads run all seven labels through the processor again.
                return Array.ConvertAll<string,string>(
                    PartLabels, (s) => Utilities.TextRenderSystem.MultiLangText.Process(s));
            }
        }

        #region Shared helpers

        /// <summary>
        /// Invariant culture keeps the minus sign as '-', so -12 becomes "-12" and then "-১২".
        /// </summary>
        internal static string Bn(int v)
        {
            return Bn(v.ToString(CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Only ASCII '0' to '9' change; every other character, including '.', '-' and markup, is
        /// copied unchanged. Digits inside tags would be converted too, so apply this to plain
        /// numbers before adding markup.
        /// </summary>
        internal static string Bn(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
                sb.Append(c >= '0' && c <= '9' ? (char)('০' + (c - '0')) : c);
            return sb.ToString();
        }
        /// <summary>
        /// Gives exactly `digits` decimals with no trimming, unlike Num: Bn(8.4f, 1) gives "৮.৪"
        /// and Bn(5f, 1) gives "৫.০".
        /// </summary>
        internal static string Bn(float v, int digits)
        {
            return Bn(v.ToString("F" + digits, CultureInfo.InvariantCulture));
        }

        /// <summary>Number in invariant format with trailing zeros removed,
        /// written in Bangla digits.</summary>
        internal static string Num(double v, int digits = 2)
        {
            // Math.Round uses round-half-to-even by default, so Num(2.125) rounds to 2.12, not
            // 2.13. The "F" format then pads the result to the full number of decimals.
            string s = Math.Round(v, digits).ToString("F" + digits, CultureInfo.InvariantCulture);
            // Trimming happens only when there is a decimal point. With digits 0, "F0" gives "10",
            // which must keep its zero. With digits 2, 3.0 becomes "3.00", then "3.", then "3".
            if (s.Contains(".")) s = s.TrimEnd('0').TrimEnd('.');
            // A small negative such as -0.004 rounds to zero. If the formatter keeps the sign,
            // trimming leaves "-0", so it is replaced by "0".
            if (s == "-0") s = "0";
            return Bn(s);
        }

        /// <summary>Formula or term -> rich text: digits that follow a letter
        /// or bracket become a subscript.</summary>
        internal static string F(string f)
        {
            StringBuilder sb = new StringBuilder();
            // Tracks whether a <sub> is open, so a run of digits shares one tag: "C12" gives
            // "C<sub>12</sub>".
            bool inSub = false;
            for (int i = 0; i < f.Length; i++)
            {
                char c = f[i];
                bool dig = c >= '0' && c <= '9';
                // At index 0 a space stands in as the previous character, so a leading digit never
                // becomes a subscript.
                char prev = i > 0 ? f[i - 1] : ' ';
                // Only the first digit of a run tests the previous character. A coefficient after
                // '·' or a space stays plain. "Al2O3·2H2O" gives
                // "Al<sub>2</sub>O<sub>3</sub>·2H<sub>2</sub>O". char.IsLetter also accepts Bangla
                // letters.
                if (dig && !inSub && (char.IsLetter(prev) || prev == ')')) { sb.Append("<sub>"); inSub = true; }
                // The tag closes before the non-digit is appended, so that character lands outside
                // the subscript.
                if (inSub && !dig) { sb.Append("</sub>"); inSub = false; }
                sb.Append(c);
            }
            // Closes a run that reaches the end of the string, as in "SiO2", which gives
            // "SiO<sub>2</sub>".
            if (inSub) sb.Append("</sub>");
            return sb.ToString();
        }

        // Term: count then formula, 2 and "Al" -> "2Al"; a count of 1 is left out.
        internal static string Term(int c, string f)
        {
            // The count stays in ASCII digits and is not passed through Bn. Term(3, "O2") gives
            // "3O<sub>2</sub>", and a count of 0 would be written out as "0".
            return (c == 1 ? "" : c.ToString(CultureInfo.InvariantCulture)) + F(f);
        }
        #endregion

        #region Concept panels
        // ---------------------------------------------------------------
        // ধারণা ১ : আকরিক ও খনিজ
        // ---------------------------------------------------------------

        // The 7-part tour, in the book's order: object names, Bangla
        // labels and English tags for each part.
        internal static readonly string[] PartObjects = {
            "Minerals and Ores", "Ore Concentration", "Reactivity and Extraction",
            "Electrolysis", "Alloys", "Corrosion", "Sulfur and Sulfuric Acid" };
        /// <summary>
        /// Index i here names the same part as PartObjects[i], PartTags[i] and Hints[i]. BarLabels
        /// reads this array, so reordering it reorders the bar as well.
        /// </summary>
        internal static readonly string[] PartLabels = {
            "খনিজ ও আকরিক", "আকরিকের ঘনীকরণ", "সক্রিয়তা ও নিষ্কাশন",
            "তড়িৎ বিশ্লেষণ", "সংকর ধাতু", "ধাতুর ক্ষয়", "সালফার ও সালফিউরিক এসিড" };
        /// <summary>
        /// These tags are shorter English forms. Only parts 0, 3, 4 and 5 have the same text as
        /// PartObjects.
        /// </summary>
        internal static readonly string[] PartTags = {
            "Minerals and Ores", "Concentration", "Reactivity Series",
            "Electrolysis", "Alloys", "Corrosion", "Contact Process" };


        // The on-screen cue, matched to each panel's mode.
        internal static readonly string[] Hints = {
            "ঘোরান · জুম করুন · নমুনা বেছে বলুন এটি আকরিক কি না",
            "ঘোরান · জুম করুন · পদ্ধতি বেছে আকরিক থেকে খনিজমল আলাদা করুন",
            "ঘোরান · জুম করুন · ধাতু বেছে তার নিষ্কাশন পদ্ধতি বলুন",
            "ঘোরান · জুম করুন · বিদ্যুৎ চালু করে আয়নের চলাচল দেখুন",
            "ঘোরান · জুম করুন · অনুপাত ঠিক করে গলিয়ে সংকর বানান",
            "ঘোরান · জুম করুন · দিন বাড়িয়ে দেখুন কোথায় মরিচা ধরে",
            "ঘোরান · জুম করুন · ধাপে ধাপে সালফিউরিক এসিড তৈরি করুন"
        };

        /// <summary>
        /// A sample rock for the first concept. Its name and why texts are Bangla, and its colours
        /// are hex strings.
        /// </summary>
        internal struct Mineral
        {
            public string name;
            /// <summary>
            /// This is not always a formula: the clay entry stores a Bangla word. F leaves that
            /// text unchanged because it has no digits.
            /// </summary>
            public string f;        // formula
            public string metal;
            /// <summary>
            /// Six hex digits with no leading '#'. The same form is used for metalHex and all other
            /// *Hex fields in this class.
            /// </summary>
            public string hex;      // rock colour
            public string metalHex; // colour once refined
            public string why;
            /// <summary>
            /// Four of the six entries in Minerals are true. Clay and sand are the two false cases,
            /// and each entry's why text explains the answer.
            /// </summary>
            public bool ore;        // can the profit-rule call it an ore?
            /// <summary>
            /// Only galena sets this field; the other entries keep the default false.
            /// </summary>
            public bool shiny;      // glossy surface
        }

        /// <summary>
        /// Six sample rocks. For sand, metalHex repeats hex, because there is no refined metal to
        /// show.
        /// </summary>
        internal static readonly Mineral[] Minerals = {
            new Mineral { name = "গ্যালেনা", f = "PbS", metal = "লেড (Pb)",
                hex = "6c757d", metalHex = "868e96", ore = true, shiny = true,
                why = "গ্যালেনা থেকে লাভজনকভাবে লেড নিষ্কাশন করা যায়, তাই এটি লেডের আকরিক।" },
            new Mineral { name = "বক্সাইট", f = "Al2O3·2H2O", metal = "অ্যালুমিনিয়াম (Al)",
                hex = "b35c32", metalHex = "dee2e6", ore = true,
                why = "বক্সাইট থেকে লাভজনকভাবে অ্যালুমিনিয়াম পাওয়া যায়, তাই এটি অ্যালুমিনিয়ামের আকরিক।" },
            new Mineral { name = "কাদামাটি", f = "কেওলিন", metal = "অ্যালুমিনিয়াম (Al)",
                hex = "e9e3d5", metalHex = "dee2e6", ore = false,
                why = "কাদামাটিতে অ্যালুমিনিয়াম আছে, কিন্তু লাভজনকভাবে নিষ্কাশন করা যায় না। তাই এটি খনিজ, আকরিক নয়।" },
            new Mineral { name = "হেমাটাইট", f = "Fe2O3", metal = "আয়রন (Fe)",
                hex = "8f2d1f", metalHex = "adb5bd", ore = true,
                why = "হেমাটাইট লোহার প্রধান আকরিক; বাত্যাচুল্লিতে এ থেকে লোহা নিষ্কাশন করা হয়।" },
            new Mineral { name = "সিনাবার", f = "HgS", metal = "মার্কারি (Hg)",
                hex = "c92a2a", metalHex = "ced4da", ore = true,
                why = "সিনাবার মার্কারির আকরিক; শুধু উত্তপ্ত করেই এ থেকে মার্কারি পাওয়া যায়।" },
            new Mineral { name = "বালি", f = "SiO2", metal = "কোনো ধাতু নয়",
                hex = "e6c98f", metalHex = "e6c98f", ore = false,
                why = "বালি আকরিকের সাথে মিশে থাকা অপদ্রব্য, একে খনিজমল বলে। এটি কোনো ধাতুর আকরিক নয়।" }
        };

        internal static readonly string[] OHead = { "শিলা", "কীভাবে তৈরি", "উদাহরণ" };
        /// <summary>
        /// Each row has three cells in OHead's column order: rock kind, how it forms, example.
        /// </summary>
        internal static readonly string[][] ORows = {
            new[] { "আগ্নেয়", "ম্যাগমা ঠান্ডা হয়ে কঠিন", "গ্রানাইট" },
            new[] { "পাললিক", "পলি স্তরে স্তরে জমে",   "বেলেপাথর" },
            new[] { "রূপান্তরিত", "তাপ ও চাপে বদলে",      "কয়লা" }
        };

        // Crustal abundance (% by mass), a fixed display list.
        internal static readonly string[] CrustName =
            { "অক্সিজেন", "সিলিকন", "অ্যালুমিনিয়াম", "আয়রন", "ক্যালসিয়াম", "সোডিয়াম", "পটাশিয়াম" };
        /// <summary>
        /// Parallel to CrustName and CrustHex, seven entries each. The values add up to 96.4,
        /// leaving 3.6 unassigned if they are drawn against a full 100.
        /// </summary>
        internal static readonly float[]  CrustPct =
            { 46f, 27f, 8.4f, 5f, 4f, 3f, 3f };
        /// <summary>
        /// One colour per element, matching CrustName index for index.
        /// </summary>
        internal static readonly string[] CrustHex =
            { "ff6b6b", "4dabf7", "ced4da", "e8590c", "f8f9fa", "b197fc", "9775fa" };

        /// <summary>
        /// The 46, 27 and 8.4 figures in the third point are typed in Bangla digits and repeat
        /// CrustPct, so a change to one must be made in both.
        /// </summary>
        internal static readonly string[] OPoints = {
            "<b>ধাতব খনিজ:</b> যে খনিজ থেকে ধাতু পাওয়া যায়, যেমন লোহা, তামা, সোনা।",
            "<b>অধাতব খনিজ:</b> যে খনিজ থেকে ধাতু পাওয়া যায় না, যেমন চুনাপাথর, কয়লা, খনিজ তেল।",
            "ভূত্বকে সবচেয়ে বেশি আছে অক্সিজেন (৪৬%), তারপর সিলিকন (২৭%) ও অ্যালুমিনিয়াম (৮.৪%)।",
            "যে অঞ্চল থেকে খনিজ উত্তোলন করা হয় তাকে <b>খনি</b> বলে।"
        };

        /// <summary>
        /// A real-life example card shared by all seven parts. Each part's *Examples array holds
        /// one card.
        /// </summary>
        internal struct Example
        {
            /// <summary>
            /// A numeric icon id. RExamples and SExamples both use 30.
            /// </summary>
            public int icon;
            public string title;
            public string tag;
            public string body;
        }

        internal static readonly Example[] OExamples = {
            new Example { icon = 28, title = "বাংলাদেশের খনিজ", tag = "দেশে",
                body = "নেত্রকোনার বিজয়পুরে ভূপৃষ্ঠেই সাদা মাটি (কেওলিন) পাওয়া যায়, যা দিয়ে চিনামাটির থালাবাসন হয়। কক্সবাজারের সমুদ্রসৈকতের বালিতে জিরকোনিয়ামের খনিজ জিরকন আছে।" }
        };

        /// <summary>
        /// One multiple-choice question. q, opts and why may contain &lt;sub&gt; and &lt;sup&gt;
        /// tags written directly.
        /// </summary>
        internal struct Quiz
        {
            public string q;
            public string[] opts;
            /// <summary>
            /// A zero-based index into opts. Every quiz in this class has three options, and each
            /// ok value is 0, 1 or 2.
            /// </summary>
            public int ok;
            public string why;
        }

        /// <summary>
        /// The correct answers fall at indexes 0, 1 and 2 in turn. The third question's options mix
        /// formulas with a tagged SiO&lt;sub&gt;2&lt;/sub&gt;.
        /// </summary>
        internal static readonly Quiz[] OQuiz = {
            new Quiz { q = "সব আকরিকই খনিজ। সব খনিজ কি আকরিক?",
                opts = new[] { "না", "হ্যাঁ", "খনিজ ও আকরিক একই" }, ok = 0,
                why = "যে খনিজ থেকে লাভজনকভাবে ধাতু পাওয়া যায় শুধু সেটিই আকরিক। কাদামাটি খনিজ, কিন্তু আকরিক নয়।" },
            new Quiz { q = "সিনাবার কোন ধাতুর আকরিক?",
                opts = new[] { "কপার", "মার্কারি", "জিংক" }, ok = 1,
                why = "সিনাবারের সংকেত HgS, এটি মার্কারির আকরিক।" },
            new Quiz { q = "নিচের কোনটি খনিজমল?",
                opts = new[] { "ZnS", "PbS", "SiO<sub>2</sub>" }, ok = 2,
                why = "বালি (SiO<sub>2</sub>) আকরিকের সাথে মিশে থাকা অপদ্রব্য বা খনিজমল।" }
        };
        #endregion

        #region Ore concentration
        // ধারণা ২ : আকরিকের ঘনীকরণ

        internal static readonly string[] KModes = { "ফেনা ভাসমান", "চৌম্বকীয়", "হাইড্রোলাইটিক" };
        /// <summary>
        /// Column names for KRows.
        /// </summary>
        internal static readonly string[] KHead = { "পদ্ধতি", "কোন আকরিক", "কীসের ভিত্তিতে" };
        /// <summary>
        /// KRows has a fourth row, the chemical method for bauxite, that has no entry in KModes.
        /// Row index and mode index line up only for the first three rows.
        /// </summary>
        internal static readonly string[][] KRows =
        {
            new[] { "ফেনা ভাসমান", "সালফাইড (PbS, ZnS)", "তেলে ভেজে ফেনায় ভাসে" },
            new[] { "চৌম্বকীয়",  "ক্রোমাইট, রুটাইল", "চুম্বকে আকৃষ্ট হয়" },
            new[] { "হাইড্রোলাইটিক", "অক্সাইড আকরিক", "আকরিক ভারী, মল হালকা" },
            new[] { "রাসায়নিক", "বক্সাইট", "NaOH-এ শুধু আকরিক দ্রবীভূত" }
        };

        /// <summary>
        /// The first point lists the extraction steps in order, joined by arrows.
        /// </summary>
        internal static readonly string[] KPoints = {
            "নিষ্কাশনের ধাপ: চূর্ণ-বিচূর্ণ করা → ঘনীকরণ → অক্সাইডে রূপান্তর → মুক্ত ধাতুতে বিজারণ → বিশুদ্ধিকরণ।",
            "জো ক্রাশার দিয়ে বড় শিলা ছোট করা হয়, তারপর বল ক্রাশারে মিহি পাউডার।",
            "রাসায়নিক পদ্ধতি: Al<sub>2</sub>O<sub>3</sub>·2H<sub>2</sub>O + 2NaOH → 2NaAlO<sub>2</sub> + 3H<sub>2</sub>O, পরে Al(OH)<sub>3</sub> উত্তপ্ত করে বিশুদ্ধ Al<sub>2</sub>O<sub>3</sub>।"
        };

        /// <summary>
        /// The hydraulic method compared to washing rice: light husk floats away and heavy grain
        /// stays behind.
        /// </summary>
        internal static readonly Example[] KExamples = {
            new Example { icon = 29, title = "চাল ধোয়ার মতো", tag = "উপমা",
                body = "চাল ধোয়ার সময় পানিতে নাড়লে হালকা খোসা ও ধুলা ভেসে চলে যায়, ভারী চাল তলায় থাকে। হাইড্রোলাইটিক পদ্ধতিতেও পানির স্রোতে হালকা খনিজমল ধুয়ে যায়, ভারী আকরিক থেকে যায়।" }
        };

        /// <summary>
        /// One question for each of the first three concentration methods' ideas, answers at 0, 1,
        /// 2.
        /// </summary>
        internal static readonly Quiz[] KQuiz = {
            new Quiz { q = "ফেনা ভাসমান পদ্ধতিতে কোন ধরনের আকরিক ঘনীভূত করা হয়?",
                opts = new[] { "সালফাইড", "অক্সাইড", "কার্বনেট" }, ok = 0,
                why = "সালফাইড আকরিকের কণা তেলে ভিজে বায়ুর বুদবুদের সাথে ফেনায় ভেসে ওঠে।" },
            new Quiz { q = "হাইড্রোলাইটিক পদ্ধতিতে আকরিক খাঁজে থেকে যায় কেন?",
                opts = new[] { "আকরিক চৌম্বক", "আকরিক ভারী", "আকরিক তেলে দ্রবীভূত" }, ok = 1,
                why = "অক্সাইড আকরিকের কণা ভারী, খনিজমল হালকা; পানির স্রোতে হালকা মল ধুয়ে যায়।" },
            new Quiz { q = "আকরিকের সাথে মিশে থাকা অপদ্রব্যকে কী বলে?",
                opts = new[] { "ধাতুমল", "বিগালক", "খনিজমল" }, ok = 2,
                why = "আকরিকের সাথে মিশে থাকা বালি, মাটি ইত্যাদি অপদ্রব্যকে খনিজমল বলে।" }
        };
        #endregion

        #region Reactivity and extraction
        // ধারণা ৩ : সক্রিয়তা সিরিজ ও নিষ্কাশন

        internal static readonly string[] RMetals =
            { "K", "Na", "Ca", "Mg", "Al", "Zn", "Fe", "Pb", "Cu", "Hg", "Ag", "Pt", "Au" };
        /// <summary>
        /// Parallel to RMetals, 13 entries, most reactive metal first. Each value indexes
        /// RMethodName, RMethodHex, RMethodEq and RMethodWhy. For example, "Al" sits at index 4,
        /// RMethod[4] is 0, and 0 means electrolysis. "Cu" sits at index 8, and RMethod[8] is 2,
        /// self-reduction.
        /// </summary>
        internal static readonly int[] RMethod =
            { 0, 0, 0, 0, 0, 1, 1, 1, 2, 2, 2, 3, 3 };
        /// <summary>
        /// Four methods. Every array indexed by a method value must keep exactly four entries in
        /// this order.
        /// </summary>
        internal static readonly string[] RMethodName =
            { "তড়িৎ বিশ্লেষণ", "কার্বন বিজারণ", "স্ববিজারণ", "মুক্ত অবস্থায়" };
        /// <summary>
        /// One colour per method, listed from the top of the reactivity series down.
        /// </summary>
        internal static readonly string[] RMethodHex = { "ff6b6b", "ffa94d", "ffd43b", "69db7c" };
        /// <summary>
        /// One sample equation per method, in the same order as RMethodName.
        /// </summary>
        internal static readonly string[] RMethodEq =
        {
            "2Al<sup>3+</sup> + 6e<sup>-</sup> → 2Al (গলিত Al<sub>2</sub>O<sub>3</sub>-এর তড়িৎ বিশ্লেষণ)",
            "ZnO + C → Zn + CO (উত্তাপে কার্বন অক্সিজেন টেনে নেয়)",
            "HgS + O<sub>2</sub> → Hg + SO<sub>2</sub> (বিজারক ছাড়াই শুধু উত্তাপে)",
            "Au, Pt প্রায় অসক্রিয়, তাই প্রকৃতিতে বিশুদ্ধ অবস্থায় পাওয়া যায়"
        };
        /// <summary>
        /// The reason for each method. Index 0 explains why carbon cannot reduce the top metals.
        /// </summary>
        internal static readonly string[] RMethodWhy =
        {
            "সক্রিয়তা সিরিজের একেবারে উপরের ধাতু; কার্বন এদের অক্সাইড থেকে অক্সিজেন সরাতে পারে না।",
            "মাঝারি সক্রিয় ধাতু; উত্তপ্ত কার্বন এদের অক্সাইডকে বিজারিত করে।",
            "কম সক্রিয় ধাতু; এদের সালফাইড শুধু উত্তপ্ত করলেই ধাতু পাওয়া যায়।",
            "সবচেয়ে কম সক্রিয়; প্রকৃতিতে যৌগ না হয়ে মুক্ত অবস্থায় থাকে।"
        };

        internal static readonly string[] RHead = { "অবস্থান", "ধাতু", "পদ্ধতি" };
        /// <summary>
        /// Each row names one run of equal values in RMethod. The K to Al, Zn to Pb, Cu to Ag, and
        /// Pt to Au groups must match it if RMetals changes.
        /// </summary>
        internal static readonly string[][] RRows =
        {
            new[] { "সবচেয়ে উপরে", "K, Na, Ca, Mg, Al", "তড়িৎ বিশ্লেষণ" },
            new[] { "মাঝে", "Zn, Fe, Pb", "কার্বন বিজারণ" },
            new[] { "নিচের দিকে", "Cu, Hg, Ag", "স্ববিজারণ" },
            new[] { "একেবারে নিচে", "Pt, Au", "মুক্ত অবস্থায়" }
        };

        /// <summary>
        /// Roasting and calcination equations, plus the blast-furnace slag reaction.
        /// </summary>
        internal static readonly string[] RPoints = {
            "<b>ভস্মীকরণ:</b> বাতাসের অনুপস্থিতিতে উত্তপ্ত করা, যেমন CaCO<sub>3</sub> → CaO + CO<sub>2</sub>।",
            "<b>তাপজারণ:</b> বাতাসের উপস্থিতিতে উত্তপ্ত করা, যেমন 2ZnS + 3O<sub>2</sub> → 2ZnO + 2SO<sub>2</sub>।",
            "বাত্যাচুল্লিতে হেমাটাইট (Fe<sub>2</sub>O<sub>3</sub>), কোক ও চুনাপাথর দিয়ে লোহা নিষ্কাশন হয়; CaO + SiO<sub>2</sub> → CaSiO<sub>3</sub> (ধাতুমল)।"
        };

        /// <summary>
        /// The matchstick demonstration shows carbon reducing PbO to lead.
        /// </summary>
        internal static readonly Example[] RExamples = {
            new Example { icon = 30, title = "দিয়াশলাইয়ের কাঠিতে লেড", tag = "পরীক্ষা",
                body = "পোড়া দিয়াশলাইয়ের কাঠির কয়লায় হলুদ লেড অক্সাইড লাগিয়ে বার্নারে ধরলে ধূসর লেডের বিন্দু তৈরি হয়। কাঠির কার্বনই PbO থেকে অক্সিজেন সরিয়ে নেয়: PbO + C → Pb + CO।" }
        };

        /// <summary>
        /// The answers move from 0 to 1 to 2. The Mg question ties back to RMethodWhy[0].
        /// </summary>
        internal static readonly Quiz[] RQuiz = {
            new Quiz { q = "নিচের কোনটির সক্রিয়তা সবচেয়ে বেশি?",
                opts = new[] { "Zn", "Fe", "Cu" }, ok = 0,
                why = "সক্রিয়তা সিরিজে Zn, Fe-এর উপরে আর Cu অনেক নিচে।" },
            new Quiz { q = "ম্যাগনেসিয়ামকে কার্বন বিজারণে নিষ্কাশন করা যায় না কেন?",
                opts = new[] { "Mg প্রকৃতিতে মুক্ত থাকে", "Mg কার্বনের চেয়ে বেশি সক্রিয়", "Mg খুব নরম" }, ok = 1,
                why = "Mg বেশি সক্রিয় বলে কার্বন MgO থেকে অক্সিজেন সরাতে পারে না; তাই তড়িৎ বিশ্লেষণ লাগে।" },
            new Quiz { q = "সোনা প্রকৃতিতে কীভাবে পাওয়া যায়?",
                opts = new[] { "অক্সাইড হিসেবে", "সালফাইড হিসেবে", "মুক্ত বা বিশুদ্ধ অবস্থায়" }, ok = 2,
                why = "সোনা প্রায় অসক্রিয়, তাই যৌগ তৈরি না করে মুক্ত অবস্থায় থাকে।" }
        };
        #endregion

        #region Electrolysis
        // ধারণা ৪ : তড়িৎ বিশ্লেষণ

        internal static readonly string[] EModes =
            { "অ্যালুমিনিয়াম নিষ্কাশন", "কপার বিশোধন", "ইলেকট্রোপ্লেটিং" };

        /// <summary>
        /// The 2050 °C figure in the second point matches AlMelt but is typed separately in Bangla
        /// digits.
        /// </summary>
        internal static readonly string[] EPoints = {
            "<b>অ্যালুমিনিয়াম:</b> অ্যানোডে 6O<sup>2-</sup> → 3O<sub>2</sub> + 12e<sup>-</sup>; ক্যাথোডে 2Al<sup>3+</sup> + 6e<sup>-</sup> → 2Al।",
            "Al<sub>2</sub>O<sub>3</sub> গলে ২০৫০°C-এ, কিন্তু ক্রায়োলাইট (Na<sub>3</sub>AlF<sub>6</sub>) মেশালে ৮০০-১০০০°C-এই গলে; তাই খরচ কমে।",
            "<b>কপার বিশোধন:</b> অবিশুদ্ধ কপার অ্যানোড, বিশুদ্ধ কপার ক্যাথোড, তড়িৎ বিশ্লেষ্য CuSO<sub>4</sub> দ্রবণ; ৯৮% কপার থেকে ৯৯.৯% বিশুদ্ধ কপার।",
            "<b>ইলেকট্রোপ্লেটিং:</b> যে ধাতুর প্রলেপ দেবেন সেটি অ্যানোড, যার উপর প্রলেপ দেবেন সেটি ক্যাথোড।"
        };

        /// <summary>
        /// Chrome and nickel plating on keys and taps, tied to the third electrolysis mode.
        /// </summary>
        internal static readonly Example[] EExamples = {
            new Example { icon = 22, title = "চকচকে চাবি ও কল", tag = "চারপাশে",
                body = "বাজারের অনেক চাবি, বাথরুমের কল বা সাইকেলের হ্যান্ডেলে ক্রোমিয়াম বা নিকেলের পাতলা প্রলেপ থাকে। ইলেকট্রোপ্লেটিং করে এগুলো চকচকে ও মরিচামুক্ত রাখা হয়।" }
        };

        /// <summary>
        /// Each question covers one EModes entry in order: aluminium, copper refining,
        /// electroplating.
        /// </summary>
        internal static readonly Quiz[] EQuiz = {
            new Quiz { q = "অ্যালুমিনিয়াম নিষ্কাশনে ক্রায়োলাইট মেশানো হয় কেন?",
                opts = new[] { "গলনাঙ্ক কমাতে", "রং বদলাতে", "বিস্ফোরণ ঠেকাতে" }, ok = 0,
                why = "ক্রায়োলাইট মেশালে Al<sub>2</sub>O<sub>3</sub> ২০৫০°C-এর বদলে ৮০০-১০০০°C-এ গলে।" },
            new Quiz { q = "কপার বিশোধনে বিশুদ্ধ কপার কোথায় জমা হয়?",
                opts = new[] { "অ্যানোডে", "ক্যাথোডে", "পাত্রের তলায়" }, ok = 1,
                why = "দ্রবণের Cu<sup>2+</sup> আয়ন ক্যাথোড থেকে ২টি ইলেকট্রন নিয়ে বিশুদ্ধ কপার হয়ে জমে।" },
            new Quiz { q = "লোহার চাবিতে কপারের প্রলেপ দিতে চাবিকে কোথায় যুক্ত করবেন?",
                opts = new[] { "ধনাত্মক প্রান্তে", "কোথাও না", "ঋণাত্মক প্রান্তে" }, ok = 2,
                why = "যার উপর প্রলেপ পড়বে সেটি ক্যাথোড, অর্থাৎ ব্যাটারির ঋণাত্মক প্রান্তে যুক্ত থাকে।" }
        };
        #endregion

        #region Alloys
        // ধারণা ৫ : সংকর ধাতু
        internal struct Pair
        {
            /// <summary>
            /// Element symbols of the two metals to blend. In Alloys these appear as major and
            /// minor.
            /// </summary>
            public string a, b;
            public string aName, bName;
            /// <summary>
            /// Display colours for a and b, in the same hex form as the other *Hex fields.
            /// </summary>
            public string hexA, hexB;
        }

        // The metal pairs available for blending.
        internal static readonly Pair[] Pairs =
        {
            new Pair { a = "Cu", b = "Zn", aName = "কপার", bName = "জিংক",  hexA = "d9773a", hexB = "9fb3c8" },
            new Pair { a = "Cu", b = "Sn", aName = "কপার", bName = "টিন",   hexA = "d9773a", hexB = "ced4da" },
            new Pair { a = "Fe", b = "C",  aName = "লোহা", bName = "কার্বন", hexA = "868e96", hexB = "343a40" },
            new Pair { a = "Al", b = "Cu", aName = "অ্যালুমিনিয়াম", bName = "কপার", hexA = "dee2e6", hexB = "d9773a" },
            new Pair { a = "Au", b = "Cu", aName = "স্বর্ণ", bName = "কপার",  hexA = "fcc419", hexB = "d9773a" }
        };

        /// <summary>
        /// A named alloy defined by its two components and the minor component's share.
        /// </summary>
        internal struct Alloy
        {
            public string name, major, minor, uses, hex;
            /// <summary>
            /// The major component's share is 100 minus pct. For brass, pct 35 gives Cu 65 and Zn
            /// 35. For 24-carat gold, pct 0 means pure Au.
            /// </summary>
            public float pct;   // minor component's share (%)
        }

        /// <summary>
        /// Each major and minor pair here also appears in Pairs. Au with Cu is shared by three
        /// entries. 22 carat has 100 - 8.33 = 91.67 % gold, and 91.67 × 24 / 100 ≈ 22. 21 carat has
        /// 87.5 × 24 / 100 = 21.
        /// </summary>
        internal static readonly Alloy[] Alloys =
        {
            new Alloy { name = "পিতল (ব্রাস)", major = "Cu", minor = "Zn", pct = 35f,
                uses = "বৈদ্যুতিক সুইচ, দরজার হাতল, ডেকচি-পাতিল, অলংকার", hex = "e0b44a" },
            new Alloy { name = "কাঁসা (ব্রোঞ্জ)", major = "Cu", minor = "Sn", pct = 10f,
                uses = "থালা, গ্লাস, ধাতু গলানো যন্ত্রাংশ", hex = "b87333" },
            new Alloy { name = "স্টিল", major = "Fe", minor = "C", pct = 1f,
                uses = "রেলের চাকা ও লাইন, জাহাজ, ছুরি, কাঁচি, কৃষি যন্ত্রপাতি", hex = "a5adb6" },
            new Alloy { name = "ডুরালমিন", major = "Al", minor = "Cu", pct = 4f,
                uses = "উড়োজাহাজের বডি, বাইসাইকেলের পার্টস", hex = "d0d6dd" },
            new Alloy { name = "২৪ ক্যারেট স্বর্ণ", major = "Au", minor = "Cu", pct = 0f,
                uses = "ডেন্টিস্ট্রি, মুদ্রা, ইলেকট্রনিক সংযোগ", hex = "ffd43b" },
            new Alloy { name = "২২ ক্যারেট স্বর্ণ", major = "Au", minor = "Cu", pct = 8.33f,
                uses = "অলংকার", hex = "f6c344" },
            new Alloy { name = "২১ ক্যারেট স্বর্ণ", major = "Au", minor = "Cu", pct = 12.5f,
                uses = "অলংকার", hex = "eeb83f" }
        };

        internal static readonly string[] AHead = { "সংকর", "উপাদান", "ব্যবহার" };
        /// <summary>
        /// This is a display table only, separate from Alloys. Stainless steel appears here but not
        /// in Alloys, and the duralumin row lists 95 % and 4 %.
        /// </summary>
        internal static readonly string[][] ARows =
        {
            new[] { "স্টিল", "লোহা ৯৯%, কার্বন ১%", "রেললাইন, জাহাজ" },
            new[] { "স্টেইনলেস স্টিল", "লোহা ৭৪%, ক্রোমিয়াম ১৮%, নিকেল ৮%", "ছুরি, চামচ, সিঙ্ক" },
            new[] { "পিতল", "কপার ৬৫%, জিংক ৩৫%", "সুইচ, হাতল" },
            new[] { "কাঁসা", "কপার ৯০%, টিন ১০%", "থালা, গ্লাস" },
            new[] { "ডুরালমিন", "অ্যালুমিনিয়াম ৯৫%, কপার ৪%", "উড়োজাহাজ" },
            new[] { "২২ ক্যারেট", "স্বর্ণ ৯১.৬৭%", "অলংকার" }
        };

        /// <summary>
        /// The carat formula in the second point is the one the 22 and 21 carat pct values follow.
        /// </summary>
        internal static readonly string[] APoints = {
            "খ্রিষ্টপূর্ব ৫০০০-৩০০০ তাম্রযুগ, আর ৩০০০-১০০০ ব্রোঞ্জ যুগ। কপারে টিন মিশিয়ে ব্রোঞ্জ আবিষ্কার ছিল যুগান্তকারী।",
            "<b>ক্যারেট = স্বর্ণের শতাংশ × ২৪ / ১০০</b>। ২৪ ক্যারেট মানে খাঁটি সোনা, যা নরম; অলংকারে কপার মিশিয়ে শক্ত করা হয়।",
            "কম ক্যারেটের সোনায় কপার বেশি, তাই তা বেশি দৃঢ়।"
        };

        /// <summary>
        /// A bronze plate given as an example of an alloy harder than pure copper.
        /// </summary>
        internal static readonly Example[] AExamples = {
            new Example { icon = 27, title = "দাদির কাঁসার থালা", tag = "ঘরে",
                body = "পুরোনো দিনের কাঁসার থালা-বাটি কপার ও টিনের সংকর। খাঁটি কপার নরম হলেও টিন মেশানোয় কাঁসা শক্ত হয়, বহু বছর টেকে।" }
        };

        /// <summary>
        /// The answers are at 0, 2 and 1. The 18-carat option has no matching entry in Alloys.
        /// </summary>
        internal static readonly Quiz[] AQuiz = {
            new Quiz { q = "পিতলে প্রধান ধাতু কোনটি?",
                opts = new[] { "কপার", "জিংক", "টিন" }, ok = 0,
                why = "পিতলে কপার ৬৫% আর জিংক ৩৫%, তাই এটি কপারের সংকর।" },
            new Quiz { q = "গিনি সোনার কোন নমুনা সবচেয়ে দৃঢ়?",
                opts = new[] { "২৪ ক্যারেট", "২২ ক্যারেট", "১৮ ক্যারেট" }, ok = 2,
                why = "১৮ ক্যারেটে কপারের ভাগ সবচেয়ে বেশি, তাই এটি সবচেয়ে শক্ত।" },
            new Quiz { q = "উড়োজাহাজের বডি তৈরিতে কোন সংকর ব্যবহৃত হয়?",
                opts = new[] { "পিতল", "ডুরালমিন", "স্টিল" }, ok = 1,
                why = "অ্যালুমিনিয়ামের সংকর ডুরালমিন হালকা অথচ শক্ত।" }
        };
        #endregion

        #region Corrosion
        // ধারণা ৬ : ধাতুর ক্ষয়

        internal static readonly string[] CModes = { "মরিচার পরীক্ষা", "ক্ষয়রোধ" };

        /// <summary>
        /// The four rusting test tubes. CTubeShort and CTubeWhy follow this order, four entries
        /// each.
        /// </summary>
        internal static readonly string[] CTube =
        {
            "১: শুষ্ক বায়ু + CaCl<sub>2</sub>", "২: ফুটানো পানি",
            "৩: ফুটানো পানি + তেল", "৪: অক্সিজেন + পানি"
        };
        /// <summary>
        /// Short labels for the same four tubes.
        /// </summary>
        internal static readonly string[] CTubeShort =
            { "নল ১", "নল ২", "নল ৩", "নল ৪" };
        /// <summary>
        /// One reason per tube. Only the fourth has both oxygen and water, matching the CQuiz
        /// answer at index 2.
        /// </summary>
        internal static readonly string[] CTubeWhy =
        {
            "অনার্দ্র CaCl<sub>2</sub> বাতাসের জলীয় বাষ্প শুষে নেয়; পানি নেই, তাই মরিচা নেই।",
            "ফুটানো পানিতে দ্রবীভূত অক্সিজেন নেই; অক্সিজেন ছাড়া মরিচা ধরে না।",
            "তেলের স্তর উপরের বাতাসকে পানিতে ঢুকতে দেয় না; তাই অক্সিজেন পৌঁছায় না।",
            "অক্সিজেন আর পানি দুটোই আছে, তাই এখানেই মরিচা ধরে।"
        };

        /// <summary>
        /// Coating choices for the second corrosion mode. Index 0 is the uncoated case.
        /// </summary>
        internal static readonly string[] CCoat = { "কোনো প্রলেপ নেই", "রং করা", "গ্যালভানাইজিং (Zn)", "ইলেকট্রোপ্লেটিং" };

        /// <summary>
        /// The oxidation and reduction half-equations, followed by rust formation.
        /// </summary>
        internal static readonly string[] CPoints = {
            "2Fe → 2Fe<sup>2+</sup> + 4e<sup>-</sup> (জারণ); O<sub>2</sub> + 4H<sup>+</sup> + 4e<sup>-</sup> → 2H<sub>2</sub>O (বিজারণ)।",
            "Fe<sup>3+</sup> + 3OH<sup>-</sup> → Fe(OH)<sub>3</sub>; পরে 2Fe(OH)<sub>3</sub> → Fe<sub>2</sub>O<sub>3</sub>·3H<sub>2</sub>O (মরিচা)।",
            "<b>প্রতিরোধ:</b> রং করা, ইলেকট্রোপ্লেটিং আর গ্যালভানাইজিং (জিংকের প্রলেপ), যাতে বাতাস ও পানি লোহার গায়ে না লাগে।",
            "<b>পুনঃপ্রক্রিয়াজাতকরণ:</b> পরিত্যক্ত ধাতু গলিয়ে আবার ব্যবহার; ইউরোপের অ্যালুমিনিয়ামের ৬০% এভাবে তৈরি।"
        };

        /// <summary>
        /// Galvanised roofing iron given as an everyday case of a zinc coating.
        /// </summary>
        internal static readonly Example[] CExamples = {
            new Example { icon = 31, title = "ঢেউটিনের চাল", tag = "চারপাশে",
                body = "গ্রামের ঘরের ঢেউটিন আসলে লোহার পাত, যার উপর জিংকের প্রলেপ (গ্যালভানাইজিং) দেওয়া। তাই বর্ষার বৃষ্টিতেও বহু বছর মরিচা ধরে না।" }
        };

        /// <summary>
        /// The answers are at 2, 0 and 1. The first question refers to the CTube experiment.
        /// </summary>
        internal static readonly Quiz[] CQuiz = {
            new Quiz { q = "পরীক্ষার কোন টেস্টটিউবের পেরেকে সবচেয়ে বেশি মরিচা ধরবে?",
                opts = new[] { "প্রথম", "তৃতীয়", "চতুর্থ" }, ok = 2,
                why = "চতুর্থ নলেই অক্সিজেন ও পানি দুটোই আছে।" },
            new Quiz { q = "লোহার মরিচার সংকেত কোনটি?",
                opts = new[] { "Fe<sub>2</sub>O<sub>3</sub>·nH<sub>2</sub>O", "FeS<sub>2</sub>", "FeCl<sub>3</sub>" }, ok = 0,
                why = "মরিচা হলো আর্দ্র ফেরিক অক্সাইড, Fe<sub>2</sub>O<sub>3</sub>·nH<sub>2</sub>O।" },
            new Quiz { q = "গ্যালভানাইজিং-এ লোহার উপর কীসের প্রলেপ দেওয়া হয়?",
                opts = new[] { "কপার", "জিংক", "রং" }, ok = 1,
                why = "যেকোনো ধাতুর উপর জিংকের প্রলেপকে গ্যালভানাইজিং বলে।" }
        };
        #endregion

        #region Sulfur and sulfuric acid
        // ধারণা ৭ : সালফার ও সালফিউরিক এসিড

        internal static readonly string[] SModes = { "স্পর্শ পদ্ধতি", "গাঢ় H<sub>2</sub>SO<sub>4</sub>-এর ধর্ম" };

        /// <summary>
        /// The three contact-process stages, each paired with SStageEq by index.
        /// </summary>
        internal static readonly string[] SStage =
            { "চুল্লি: সালফার পোড়ানো", "রূপান্তরক: SO<sub>2</sub> থেকে SO<sub>3</sub>", "শোষণ: অলিয়াম থেকে H<sub>2</sub>SO<sub>4</sub>" };
        /// <summary>
        /// One equation per stage. The last two are joined with ';' into one entry.
        /// </summary>
        internal static readonly string[] SStageEq =
        {
            "S + O<sub>2</sub> → SO<sub>2</sub>",
            "2SO<sub>2</sub> + O<sub>2</sub> → 2SO<sub>3</sub> (V<sub>2</sub>O<sub>5</sub>, ৪৫০-৫৫০°C)",
            "H<sub>2</sub>SO<sub>4</sub> + SO<sub>3</sub> → H<sub>2</sub>S<sub>2</sub>O<sub>7</sub>; H<sub>2</sub>S<sub>2</sub>O<sub>7</sub> + H<sub>2</sub>O → 2H<sub>2</sub>SO<sub>4</sub>"
        };

        /// <summary>
        /// SDemo, SDemoTitle, SDemoEq and SDemoWhy are parallel, three entries each. Index i links
        /// a substance, a property, its equation and its explanation.
        /// </summary>
        internal static readonly string[] SDemo = { "চিনি", "কপার", "চুনের পানি" };
        internal static readonly string[] SDemoTitle = { "নিরুদন ধর্ম", "জারণ ধর্ম", "এসিড ধর্ম" };
        internal static readonly string[] SDemoEq =
        {
            "C<sub>12</sub>H<sub>22</sub>O<sub>11</sub> + H<sub>2</sub>SO<sub>4</sub> → 12C + H<sub>2</sub>SO<sub>4</sub>·11H<sub>2</sub>O",
            "2H<sub>2</sub>SO<sub>4</sub> (গাঢ়) + Cu → CuSO<sub>4</sub> + SO<sub>2</sub> + 2H<sub>2</sub>O",
            "H<sub>2</sub>SO<sub>4</sub> + Ca(OH)<sub>2</sub> → CaSO<sub>4</sub> + 2H<sub>2</sub>O"
        };
        internal static readonly string[] SDemoWhy =
        {
            "গাঢ় H<sub>2</sub>SO<sub>4</sub> চিনি থেকে পানি শুষে নেয়, পড়ে থাকে কালো কার্বনের স্তম্ভ।",
            "গাঢ় H<sub>2</sub>SO<sub>4</sub> কপারকে জারিত করে নীল CuSO<sub>4</sub> বানায়, নিজে বিজারিত হয়ে ঝাঁজালো SO<sub>2</sub> দেয়।",
            "এসিড ক্ষারকে প্রশমিত করে লবণ (CaSO<sub>4</sub>) ও পানি তৈরি করে।"
        };

        /// <summary>
        /// Two columns: use and share.
        /// </summary>
        internal static readonly string[] SHead = { "ব্যবহার", "অংশ" };
        /// <summary>
        /// The shares are typed in Bangla digits and add up to 92 %, so this table does not cover
        /// every use.
        /// </summary>
        internal static readonly string[][] SRows =
        {
            new[] { "রাসায়নিক দ্রব্য", "২৮%" },
            new[] { "রঞ্জক পদার্থ", "২৬%" },
            new[] { "সাবান ও ডিটারজেন্ট", "২৬%" },
            new[] { "প্লাস্টিক", "৭%" },
            new[] { "ধাতব লবণ", "৫%" }
        };

        /// <summary>
        /// The first point explains the oleum step that SStage[2] shows. The last point is a
        /// dilution rule about the order of mixing.
        /// </summary>
        internal static readonly string[] SPoints = {
            "SO<sub>3</sub> সরাসরি পানিতে মেশালে ঘন কুয়াশার মতো বাষ্প তৈরি হয়, তাই আগে গাঢ় H<sub>2</sub>SO<sub>4</sub>-এ শোষণ করে অলিয়াম বানানো হয়।",
            "SO<sub>2</sub> বৃষ্টির পানির সাথে H<sub>2</sub>SO<sub>3</sub> তৈরি করে, এটাই এসিড বৃষ্টি।",
            "সালফারের ব্যবহার: সালফিউরিক এসিড, রাবারের ভলকানাইজিং, সালফা ওষুধ।",
            "লঘু করার সময় পানিতে ফোঁটায় ফোঁটায় এসিড দিন, এসিডে পানি নয়; প্রচুর তাপ উৎপন্ন হয়।"
        };

        /// <summary>
        /// Lead-acid batteries given as an everyday source of dilute sulfuric acid.
        /// </summary>
        internal static readonly Example[] SExamples = {
            new Example { icon = 30, title = "গাড়ির ব্যাটারি", tag = "চারপাশে",
                body = "গাড়ি, আইপিএস বা সোলার প্যানেলের লেড-এসিড ব্যাটারিতে লঘু সালফিউরিক এসিড থাকে। তাই ব্যাটারির পানি বদলানোর সময় চোখ ও হাত সাবধানে রাখতে হয়।" }
        };

        /// <summary>
        /// The answers are at 1, 0 and 2, covering the catalyst, the oleum step and the dehydrating
        /// property.
        /// </summary>
        internal static readonly Quiz[] SQuiz = {
            new Quiz { q = "স্পর্শ পদ্ধতিতে কোন প্রভাবক ব্যবহৃত হয়?",
                opts = new[] { "আয়রন", "ভ্যানাডিয়াম পেন্টা-অক্সাইড", "নিকেল" }, ok = 1,
                why = "৪৫০-৫৫০°C-এ V<sub>2</sub>O<sub>5</sub> প্রভাবকে SO<sub>2</sub> জারিত হয়ে SO<sub>3</sub> হয়।" },
            new Quiz { q = "SO<sub>3</sub>-কে সরাসরি পানিতে না মিশিয়ে গাঢ় এসিডে শোষণ করা হয় কেন?",
                opts = new[] { "ঘন কুয়াশা সৃষ্টি হয়", "SO<sub>3</sub> পানিতে অদ্রবণীয়", "খরচ বেশি" }, ok = 0,
                why = "SO<sub>3</sub> পানির সাথে সরাসরি বিক্রিয়ায় কুয়াশার মতো বাষ্পীয় এসিড তৈরি করে, যা ধরা কঠিন।" },
            new Quiz { q = "গাঢ় H<sub>2</sub>SO<sub>4</sub> চিনিকে কালো করে, এটি কোন ধর্ম?",
                opts = new[] { "এসিড ধর্ম", "জারণ ধর্ম", "নিরুদন ধর্ম" }, ok = 2,
                why = "চিনি থেকে পানি শোষণ করে নেয় বলে এটি নিরুদন ধর্ম।" }
        };
        #endregion


        // Legacy root and camera object names.
        internal static readonly string[] LegacyRoots = {
            "Math Problems", "Mole Concept", "Solution Concentration",
            "Composition and Formula", "Equation and Mole", "Limiting Reactant", "Percentage Yield"};
        /// <summary>
        /// Each entry is the matching LegacyRoots name followed by " Cam", index for index, seven
        /// in all.
        /// </summary>
        internal static readonly string[] LegacyCams = {
            "Math Problems Cam", "Mole Concept Cam", "Solution Concentration Cam",
            "Composition and Formula Cam", "Equation and Mole Cam", "Limiting Reactant Cam",
            "Percentage Yield Cam"};
    }
}
