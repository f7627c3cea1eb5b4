/*
 * Holds the fixed Bengali text for a five-part chemical bonding lesson, plus a few string helpers
 * that format it. Constants give the eyebrow, title and body text for each part. The five-entry
 * arrays are parallel, so one part index selects a label, a tag and a hint. Sub, Charge and Bn
 * build markup for formulas, ion charges and Bengali numerals. Sym and Name give element symbols
 * and names by atomic number.
 */
using System;

namespace TorsaTra._SSC.Chemistry.Ch5.Bonding
{
    /// <summary>
    /// Chapter 5.10 · 5.11 · 5.12 · 5.13 — Chemical Bonding.
    /// Five parts:
    ///   0  আয়নিক বন্ধন        — ionic bond
    ///   1  সমযোজী বন্ধন        — covalent bond
    ///   2  আয়নিক ও সমযোজী যৌগের বৈশিষ্ট্য
    ///   3  ধাতব বন্ধন          — metallic bond
    ///   4  ভার্চুয়াল ল্যাব     — classify substances by tests
    /// </summary>
    internal static class BondingContent
    {
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";

        // ---------------------------------------------------------- text
        internal const string IEyebrow = "৫.১০ · আয়নিক বা তড়িৎযোজী বন্ধন";
        internal const string ITitle   = "একজন দেয়, আরেকজন নেয়, তারপর টান";
        /// <summary>
        /// Body strings carry inline bold, sub and sup tags, so whatever displays them must
        /// interpret rich-text markup.
        /// </summary>
        internal const string IBody =
            "ধাতু সর্বশেষ স্তরের ইলেকট্রন <b>দিয়ে</b> ক্যাটায়ন হয়, অধাতু সেই ইলেকট্রন " +
            "<b>নিয়ে</b> অ্যানায়ন হয়। বিপরীত আধানের এই দুই আয়নের মধ্যে যে " +
            "<b>স্থির বৈদ্যুতিক আকর্ষণ</b>, সেটাই <b>আয়নিক বন্ধন</b>।";

        internal const string CEyebrow = "৫.১১ · সমযোজী বন্ধন";
        internal const string CTitle   = "দুজনেই নিতে চাইলে, ভাগ করে নিন";
        internal const string CBody =
            "দুটি অধাতু পরমাণু সমান সংখ্যক ইলেকট্রন দিয়ে <b>জোড় গঠন</b> করে, আর সেই জোড় " +
            "দুজনেই <b>শেয়ার</b> করে নিষ্ক্রিয় গ্যাসের বিন্যাস পায়। এটাই " +
            "<b>সমযোজী বন্ধন</b>। প্রতিটি শেয়ার করা জোড়া একটি রেখা (−)।";

        internal const string PEyebrow = "৫.১২ · আয়নিক ও সমযোজী যৌগের বৈশিষ্ট্য";
        internal const string PTitle   = "তিনটি পরীক্ষায় দুই রকম আচরণ";

        internal const string MEyebrow = "৫.১৩ · ধাতব বন্ধন";
        internal const string MTitle   = "ধনাত্মক শাঁস আর ইলেকট্রনের সমুদ্র";
        internal const string MBody =
            "ধাতুর পরমাণু সর্বশেষ স্তরের ইলেকট্রন সহজেই ছেড়ে দেয়। বাকি ধনাত্মক অংশ, " +
            "অর্থাৎ <b>পারমাণবিক শাঁস</b> সুশৃঙ্খলভাবে সাজানো থাকে, আর ছাড়া ইলেকট্রনগুলো " +
            "সবার মাঝে <b>সমুদ্রের মতো</b> ঘুরে বেড়ায় (<b>সঞ্চরণশীল ইলেকট্রন</b>)। শাঁস " +
            "আর ইলেকট্রন সমুদ্রের আকর্ষণই <b>ধাতব বন্ধন</b>।";

        internal const string LEyebrow = "একক কাজ · ভার্চুয়াল ল্যাব";
        internal const string LTitle   = "আয়নিক না সমযোজী? পরীক্ষা করে বলুন";
        internal const string LBody =
            "বইয়ের কাজ: খাদ্য লবণ, কর্পূর, ন্যাপথলিন, কাপড় কাচা সোডা আলাদা পাত্রে পানিতে " +
            "মেশান। পানিতে দ্রবীভূত হলে আয়নিক, না হলে সমযোজী। এখানে আরও দুটি পদার্থ আর " +
            "একটি বাড়তি পরীক্ষা (বিদ্যুৎ) আছে। শেষে \"কেলাস গঠন\" পরীক্ষাটিও করুন।";

        /// <summary>
        /// PartLabels, BarLabels, PartTags and Hints each have five entries in the same order, so
        /// adding or reordering a part means editing all four together.
        /// </summary>
        internal static readonly string[] PartLabels =
        {
            "আয়নিক বন্ধন", "সমযোজী বন্ধন", "যৌগের বৈশিষ্ট্য", "ধাতব বন্ধন", "একক কাজ"
        };
        /// <summary>
        /// Entries are kept exactly as written, and each lines up with the part at the same index
        /// in PartLabels.
        /// </summary>
        internal static readonly string[] BarLabels =
        {
            "AvqwbK eÜb", "mg‡hvRx eÜb", "†hŠ‡Mi ‰ewkó¨", "avZe eÜb", "GKK KvR"
        };
        internal static readonly string[] PartTags =
        {
            "Ionic Bond", "Covalent Bond", "Ionic vs Covalent", "Metallic Bond", "Virtual Lab"
        };
        internal static readonly string[] Hints =
        {
            "ঘোরান · জুম করুন · ধাতুর গোলাপি ইলেকট্রনে চাপ দিন",
            "ঘোরান · জুম করুন · গোলাপি বাম পরমাণুর, নীল ডান পরমাণুর",
            "ঘোরান · জুম করুন · বাম প্যানেল থেকে পরীক্ষা বাছুন",
            "ঘোরান · জুম করুন · কমলা + পারমাণবিক শাঁস, নীল সঞ্চরণশীল ইলেকট্রন",
            "ঘোরান · জুম করুন · একটি পদার্থ বাছুন, তারপর ধাপে ধাপে পরীক্ষা করুন"
        };

        // Wraps every digit run in <sub>…</sub>.
        internal static string Sub(string f)
        {
            var sb = new System.Text.StringBuilder();
            // Example: "H2O" yields H, then a sub-wrapped 2, then O. A run such as "C12" is
            // wrapped once as a whole, giving one sub pair around 12. An empty string returns
            // empty, and a null argument throws when Length is read.
            for (int i = 0; i < f.Length; i++)
            {
                char c = f[i];
                if (c >= '0' && c <= '9')
                {
                    sb.Append("<sub>");
                    while (i < f.Length && f[i] >= '0' && f[i] <= '9') sb.Append(f[i++]);
                    sb.Append("</sub>");
                    // The inner loop leaves i on the first non-digit, or at Length. Stepping back
                    // one lets the for loop's increment land on that character instead of skipping
                    // it. For "H2O", i stops at 2, drops to 1, and the loop resumes at O.
                    i--;
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        // Builds a superscript charge: magnitude (if above 1) followed by + or −.
        internal static string Charge(int q)
        {
            // Zero returns an empty string, so neutral species get no superscript at all.
            if (q == 0) return "";
            int a = Math.Abs(q);
            // A magnitude of 1 is left implied, so +1 gives a bare plus and −2 gives 2 followed by
            // the minus. The minus is the Unicode minus character, not an ASCII hyphen. Math.Abs
            // throws OverflowException for int.MinValue.
            return "<sup>" + (a > 1 ? a.ToString() : "") + (q > 0 ? "+" : "−") + "</sup>";
        }

        // Converts ASCII digits into Bengali digits (০–৯).
        internal static string Bn(int v) { return Bn(v.ToString()); }
        internal static string Bn(string s)
        {
            var sb = new System.Text.StringBuilder();
            string str = s;
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                // Bengali digits zero to nine are contiguous in Unicode, so adding the ASCII
                // digit's offset to Bengali zero maps 7 to Bengali seven. Every other character
                // passes through as is.
                sb.Append(c >= '0' && c <= '9' ? (char)('০' + (c - '0')) : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Index 0 is an empty placeholder so that the index equals the atomic number; for example,
        /// Sym[11] is Na. Entries cover 1 to 20, and any higher index is out of range.
        /// </summary>
        internal static readonly string[] Sym =
        {
            "", "H","He","Li","Be","B","C","N","O","F","Ne",
            "Na","Mg","Al","Si","P","S","Cl","Ar","K","Ca"
        };

        /// <summary>
        /// Parallel to Sym, so Name[11] is the Bengali name for sodium, matching Sym[11].
        /// </summary>
        internal static readonly string[] Name =
        {
            "", "হাইড্রোজেন","হিলিয়াম","লিথিয়াম","বেরিলিয়াম","বোরন",
            "কার্বন","নাইট্রোজেন","অক্সিজেন","ফ্লোরিন","নিয়ন",
            "সোডিয়াম","ম্যাগনেসিয়াম","অ্যালুমিনিয়াম","সিলিকন","ফসফরাস",
            "সালফার","ক্লোরিন","আর্গন","পটাশিয়াম","ক্যালসিয়াম"
        };

        /// <summary>
        /// Fields are public. Body text writes its sup and sub tags out by hand rather than
        /// building them through Sub or Charge.
        /// </summary>
        internal struct Example { public int icon; public string title; public string tag; public string body; }

        internal static readonly Example[] IExamples = {
            new Example { icon=12, title="চুম্বকের মতো টান", tag="মনে রাখার উপায়",
                body="উত্তর আর দক্ষিণ মেরু যেমন টেনে ধরে, Na<sup>+</sup> আর Cl<sup>−</sup>-ও তেমন চারদিক থেকে একে অপরকে টানে। তাই লবণের দানা শক্ত ঘনকের মতো।" },
        };
        internal static readonly Example[] CExamples = {
            new Example { icon=8, title="ভাগের টিফিন", tag="মনে রাখার উপায়",
                body="দুই বন্ধুর কাছে অর্ধেক অর্ধেক খাবার। একসাথে খেলে দুজনেরই পুরো টিফিন। O<sub>2</sub>-তে দুই জোড়া, N<sub>2</sub>-তে তিন জোড়া ভাগ করতে হয়।" },
        };
        /// <summary>
        /// The three paragraphs follow the order of PModes: melting and boiling points, solubility,
        /// then conductivity. An index into one array must be used for the other.
        /// </summary>
        internal static readonly string[] PBody =
        {
            "আয়নিক যৌগে আয়নগুলো চারদিক থেকে শক্ত <b>স্থির বৈদ্যুতিক আকর্ষণে</b> বাঁধা, ভাঙতে অনেক তাপ লাগে। সমযোজী যৌগের অণুগুলো একে অপরকে খুব <b>দুর্বল</b> টানে ধরে রাখে, অল্প তাপেই আলাদা হয়ে যায়।",
            "পানি <b>পোলার</b>: O প্রান্ত আংশিক ঋণাত্মক (δ<sup>−</sup>), H প্রান্ত আংশিক ধনাত্মক (δ<sup>+</sup>)। O প্রান্ত Na<sup>+</sup>-কে আর H প্রান্ত Cl<sup>−</sup>-কে টেনে কেলাস থেকে আলাদা করে ফেলে, তাই লবণ দ্রবীভূত হয়।",
            "বিদ্যুৎ চলতে হলে <b>চলাচল করতে পারে এমন আধান</b> লাগে। লবণ-পানিতে Na<sup>+</sup> আর Cl<sup>−</sup> মুক্তভাবে ঘোরে, তাই বিদ্যুৎ চলে। কঠিন লবণে আয়ন আটকানো, আর চিনির পানিতে কোনো আয়নই নেই।"
        };
        internal static readonly string[] PModes = { "ক · গলনাঙ্ক ও স্ফুটনাঙ্ক", "খ · দ্রাব্যতা", "গ · বিদ্যুৎ পরিবাহিতা" };
        /// <summary>
        /// Each Examples array holds a single entry, so index 0 is the only valid index.
        /// </summary>
        internal static readonly Example[] MExamples = {
            new Example { icon=20, title="পুকুরে মাছ", tag="মনে রাখার উপায়",
                body="পুকুরের পানি (ইলেকট্রন) সব মাছকে (শাঁস) একসাথে ধরে রাখে, কোনো মাছের নিজের আলাদা পানি নেই। তাই তামার তার বাঁকালেও ভাঙে না, কামার লোহা পিটিয়ে দা বানাতে পারেন।" },
        };
    }
}
