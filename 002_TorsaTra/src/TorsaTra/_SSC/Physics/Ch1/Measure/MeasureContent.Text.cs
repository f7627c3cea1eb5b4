/*
 * Holds the Bengali text and reference tables for an interactive chapter on physical quantities
 * and measurement, and converts numbers into display strings. The chapter has five parts: slide
 * calipers, screw gauge, scale reading and error, SI units and prefixes, and a timeline of
 * physics. Per-part arrays are indexed by the same part number. Unit, prefix, magnitude-ladder,
 * era and event tables are plain struct arrays that callers read by index. The formatters either
 * swap ASCII digits for Bengali digits (Bn, Year) or keep Latin digits with a true minus sign (F).
 */
using System;
using System.Globalization;
using System.Text;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    /// <summary>
    /// All members are static, so every reader shares the same strings and arrays. readonly only
    /// stops the array fields from being reassigned; their elements can still be written, and any
    /// write would be seen by every other reader.
    /// </summary>
    internal static class MeasureContent
    {
        // পরীক্ষণ ১.১ স্লাইড ক্যালিপর্স
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";
        internal const string ChapterName = "ভৌত রাশি ও পরিমাপ";
        internal const string CaEyebrow = "পরীক্ষণ ১.১ · টেবিল ১.০৬";
        internal const string CaTitle = "স্লাইড ক্যালিপার্স দিয়ে দৈর্ঘ্য মাপা";
        internal const string CaGoal = "ম্যাচ বাক্সের দৈর্ঘ্য, প্রস্থ ও উচ্চতা মেপে আয়তন বের করা। কয়েন, মার্বেল বা পেন্সিলও মাপা যায়।";
        /// <summary>
        /// Rich-text tags such as &lt;b&gt; and &lt;u&gt; are embedded, and \n separates the three
        /// lines. Worked reading: M = 23 mm and V = 4 give 23 + 4 × 0.1 = 23.4 mm.
        /// </summary>
        internal const string CaHow = "<b>প্রধান স্কেল পাঠ M:</b> ভার্নিয়ারের শূন্য দাগ প্রধান স্কেলের যে দাগটি <u>সম্পূর্ণ অতিক্রম</u> করেছে (সবচেয়ে কাছের দাগ নয়)।\n<b>ভার্নিয়ার সমপাতন V:</b> ভার্নিয়ারের যে দাগটি প্রধান স্কেলের কোনো দাগের সাথে হুবহু মিলে গেছে।\n<b>পাঠ = M + V × VC</b>";
        /// <summary>
        /// The constant comes from the scale ratio: 10 vernier divisions span 9 mm, so each is 0.9
        /// mm, and the difference 1 − 0.9 = 0.1 mm is the vernier constant.
        /// </summary>
        internal const string CaVc = "প্রধান স্কেলের ক্ষুদ্রতম এক ঘর S = 1 mm। ভার্নিয়ারের 10 ভাগ = প্রধান স্কেলের 9 mm।\n<b>ভার্নিয়ার ধ্রুবক VC = S / n = 1 mm / 10 = 0.1 mm</b>";
        /// <summary>
        /// Worked correction: if the jaws closed read 0.2 mm and the object reads 23.4 mm, the true
        /// length is 23.4 − 0.2 = 23.2 mm. A negative zero error would instead add to the reading.
        /// </summary>
        internal const string CaZero = "চোয়াল দুটি লাগালেও ভার্নিয়ারের শূন্য দাগ প্রধান স্কেলের শূন্যের সাথে না মিললে <b>শূন্য ত্রুটি</b> হয়। \"কিছু না\" বেছে চোয়াল পুরো বন্ধ করে পাঠ নিন — সেটিই শূন্য ত্রুটি। <b>সঠিক দৈর্ঘ্য = পাঠ − শূন্য ত্রুটি</b>।";

        // পরীক্ষণ ১.২ স্ক্রু-গজ
        internal const string SgEyebrow = "পরীক্ষণ ১.২";
        internal const string SgTitle = "স্ক্রু-গজ দিয়ে সূক্ষ্ম পরিমাপ";
        internal const string SgGoal = "তারের ব্যাস, কাগজ বা কয়েনের পুরুত্বের মতো খুব ছোট দৈর্ঘ্য মাপা। থিম্বল একবার পুরো ঘুরলে স্পিন্ডল ১ পিচ সরে।";
        /// <summary>
        /// Worked reading: L = 5 mm and C = 37 give 5 + 37 × 0.01 = 5.37 mm.
        /// </summary>
        internal const string SgHow = "<b>রৈখিক স্কেল পাঠ L:</b> থিম্বলের কিনারার বাঁয়ে সর্বশেষ যে mm দাগটি দেখা যাচ্ছে।\n<b>বৃত্তাকার স্কেল পাঠ C:</b> বৃত্তাকার স্কেলের যে দাগটি রৈখিক স্কেলের অনুভূমিক রেখা বরাবর আছে।\n<b>পাঠ = L + C × LC</b>";
        /// <summary>
        /// With a 1 mm pitch and 100 circular divisions, one division turns the spindle one
        /// hundredth of a turn, so it advances 0.01 mm.
        /// </summary>
        internal const string SgLc = "পিচ P = এক পূর্ণ ঘূর্ণনে স্পিন্ডলের সরণ = 1 mm। বৃত্তাকার স্কেলে মোট ভাগ n = 100।\n<b>লঘিষ্ঠ গণন LC = P / n = 1 mm / 100 = 0.01 mm</b>";
        internal const string SgRatchet = "শেষের দিকে সবসময় <b>র\u200D্যাচেট</b> দিয়ে ঘোরান — স্পিন্ডল বস্তু ছুঁয়ে ফেললে র\u200D্যাচেট \"কট কট\" শব্দ করে পিছলে যায়, তাই বেশি চাপে বস্তু চ্যাপ্টা হয় না।";

        // অধ্যায় ১ · ১.২ পরিমাপের ত্রুটি ও নির্ভুলতা
        internal const string RuEyebrow = "পরিমাপের ত্রুটি ও নির্ভুলতা";
        internal const string RuTitle = "স্কেলে পরিমাপ, ত্রুটি ও নির্ভুলতা";
        /// <summary>
        /// The ± value is half the smallest division. A cm-ruled scale gives ±0.5 cm, and a
        /// mm-ruled scale gives ±0.5 mm.
        /// </summary>
        internal const string RuGoal = "কোনো যন্ত্রই পুরোপুরি নির্ভুল নয়। স্কেলের ক্ষুদ্রতম ঘর যত বড়, অনিশ্চয়তাও তত বেশি। প্রচলিত নিয়মে উত্তরের সাথে ক্ষুদ্রতম ঘরের অর্ধেক ± লিখি, যেমন (4.0 ± 0.5) cm।";
        /// <summary>
        /// Uses the same half-division rule as the goal text and compares it with the 0.1 mm and
        /// 0.01 mm constants quoted in the CaVc and SgLc texts.
        /// </summary>
        internal const string RuThink = "একই দণ্ড cm-দাগের স্কেলে মাপলে উত্তর ± 0.5 cm, mm-দাগের স্কেলে ± 0.5 mm। কোনটি বেশি নির্ভুল? স্লাইড ক্যালিপার্স (0.1 mm) ও স্ক্রু-গজে (0.01 mm) নির্ভুলতা আরও বাড়ে।";
        internal const string RuParallax = "<b>লম্বন ত্রুটি:</b> পাঠ নেওয়ার সময় চোখ দাগের ঠিক ওপরে, খাড়াভাবে রাখুন। তেরছা করে দেখলে পাঠ বেশি বা কম আসে।";

        internal const string SiEyebrow = "অধ্যায় ১ · ১.৩–১.৬ ও ১.১";
        internal const string SiTitle = "সাতটি মৌলিক রাশি ও উপসর্গ";
        internal const string HisEyebrow = "অধ্যায় ১ · ১.১";
        internal const string HisTitle = "পদার্থবিজ্ঞানের ক্রমবিকাশ: সময়রেখা";
        internal const string SiLead = "২০১৯ সালের মে মাস থেকে সাতটি এককই প্রকৃতির নির্দিষ্ট ধ্রুবক দিয়ে সংজ্ঞায়িত।";
        internal const string TlThink = "<b>ভাবুন:</b> সময়ের অনুপাতের রেখায় প্রায় ২০০ খ্রিস্টপূর্ব থেকে ১৫০০ খ্রিস্টাব্দ পর্যন্ত ইউরোপে প্রায় কোনো বিন্দু নেই। এটিই \"অন্ধকার কাল\"। এ সময় ভারতীয়, মুসলিম ও চীনা সভ্যতা জ্ঞানচর্চা বাঁচিয়ে রেখেছিল। আবার ১৯০০ থেকে ১৯৪০ সালে বিন্দুগুলো কত ঘন। বিংশ শতাব্দীতে পদার্থবিজ্ঞানের বিস্ময়কর অগ্রগতির পক্ষে এটি একটি যুক্তি।";
        /// <summary>
        /// Summary card that repeats both constants in one place. The last line is wrapped in a
        /// colour tag, so it can appear in a different colour from the bold formula above it.
        /// </summary>
        internal const string Memo = "<b>পাঠ = প্রধান স্কেল পাঠ + (সমপাতন × ধ্রুবক)</b>\nস্লাইড ক্যালিপার্স: VC = 0.1 mm · স্ক্রু-গজ: LC = 0.01 mm\n<color=#AEB4D4>সঠিক মান = পাঠ − শূন্য ত্রুটি। একাধিকবার মেপে গড় নিলে ত্রুটি কমে।</color>";
        internal const string Done = "চমৎকার! সব অনুমান যাচাই শেষ। এবার নিজের মতো করে আরও মেপে দেখুন।";

        /// <summary>বাস্তব জীবন উদাহরণের কার্ড।</summary>
        internal struct Example
        {
            /// <summary>
            /// icon is a plain integer, so whatever it selects is resolved by the reader of this
            /// struct, not here.
            /// </summary>
            public int icon;
            public string title, tag, body;
        }

        /// <summary>
        /// In the Units table, sym holds the unit symbol, name and q hold the unit and quantity
        /// names, and col holds a six-digit hex colour without a leading #. k, kv and kn hold the
        /// defining constant's symbol, its value with units, and its name. def is the formal
        /// definition and feel is an everyday comparison.
        /// </summary>
        internal struct Unit
        {
            public string sym, name, q, col, k, kv, kn, def, feel;
        }

        internal struct Prefix
        {
            public string sym, name;
            /// <summary>
            /// exp is the power of ten the prefix applies. For example, k has exp = 3, so 5 km is 5
            /// × 10^3 = 5000 m, and converting between two prefixes multiplies by 10^(from − to).
            /// </summary>
            public int exp;
        }

        /// <summary>
        /// m and e are read together as m × 10^e in the ladder's unit. For example, the Earth
        /// radius entry m = 6, e = 6 stands for 6 × 10^6 m.
        /// </summary>
        internal struct Mag
        {
            public string name;
            public float m;
            public int e;
        }

        internal struct Era
        {
            public string name, col;
        }

        internal struct Event
        {
            /// <summary>
            /// year is a float so that two events in the same year can take distinct sortable
            /// positions, such as 1895 and 1895.4. Negative values are years before the common era.
            /// </summary>
            public float year;
            public string who;
            /// <summary>
            /// era is an index into Eras, so it must stay within 0 to Eras.Length − 1, which is 0
            /// to 4 here.
            /// </summary>
            public int era;
            public string what;
        }

        /// <summary>
        /// PartLabels, BarWords, BarLatin, PartTags and Hints each hold five entries in the same
        /// part order. Adding or reordering a part means changing all five together.
        /// </summary>
        internal static readonly string[] PartLabels = { "স্লাইড ক্যালিপার্স", "স্ক্রু-গজ", "স্কেলে পরিমাপ ও ত্রুটি", "SI একক ও উপসর্গ", "পদার্থবিজ্ঞানের ক্রমবিকাশ" };
        /// <summary>
        /// Each part label is pre-split into its words. The words match PartLabels except for the
        /// SI part, where the label's Latin "SI" is carried separately in BarLatin.
        /// </summary>
        internal static readonly string[][] BarWords = { new[] { "স্লাইড", "ক্যালিপার্স" }, new[] { "স্ক্রু-গজ" }, new[] { "পরিমাপ", "ও", "ত্রুটি" }, new[] { "একক", "ও", "উপসর্গ" }, new[] { "পদার্থবিজ্ঞানের", "ক্রমবিকাশ" } };
        /// <summary>
        /// Only the SI part has a non-empty entry, and it ends with a space so it can be joined
        /// directly to that part's words.
        /// </summary>
        internal static readonly string[] BarLatin = { "", "", "", "SI ", "" };
        internal static readonly string[] PartTags = { "Vernier calipers · VC = 0.1 mm", "Micrometer screw gauge · LC = 0.01 mm", "Metre scale · Error · Precision", "SI units · Prefixes · Magnitudes", "Timeline of physics" };
        internal static readonly string[] Hints = { "স্লাইডার টেনে সরান · ঘোরান · জুম করুন · নিচের বোতামে ০.১ mm করে সরান", "থিম্বল ওপর-নিচে টেনে ঘোরান · নিচের বোতামে ঘর ধরে ঘোরান", "লাল দণ্ডটি টেনে স্কেলের 0 দাগে মেলান · তারপর অন্য প্রান্ত পড়ুন", "চাকার রঙিন অংশে চাপ দিন · উপসর্গ বদলে রূপান্তর দেখুন", "সময়রেখার পুঁতিতে চাপ দিন · অটো চালিয়ে পুরো ইতিহাস দেখুন" };

        /// <summary>
        /// Four mode labels for the SI part, which also include the timeline.
        /// </summary>
        internal static readonly string[] SiModes = { "SI একক", "উপসর্গ", "বড় থেকে ছোট", "সময়রেখা" };

        /// <summary>
        /// Seven SI base units, each with a hex colour and a constant-based definition. The kv and
        /// def strings contain &lt;sup&gt; and &lt;sub&gt; tags for exponents and subscripts, so
        /// they need a rich-text renderer.
        /// </summary>
        internal static readonly Unit[] Units =
        {
            new Unit { sym = "s",   name = "সেকেন্ড",    q = "সময়",             col = "e0892b", k = "Δν",   kv = "9,192,631,770 hertz",   kn = "সিজিয়াম-133 পরমাণুর স্পন্দন কম্পাঙ্ক",          def = "সিজিয়াম-133 পরমাণুর 9,192,631,770টি স্পন্দন সম্পন্ন করতে যে সময় লাগে, সেটি এক সেকেন্ড।",     feel = "\"এক হাজার এক\" — এই তিনটি শব্দ বলতে যেটুকু সময় লাগে, মোটামুটি এক সেকেন্ড।" },
            new Unit { sym = "m",   name = "মিটার",      q = "দৈর্ঘ্য",           col = "e86a1f", k = "c",    kv = "299,792,458 meter/second", kn = "শূন্য মাধ্যমে আলোর বেগ",                def = "শূন্য মাধ্যমে এক সেকেন্ডের 299,792,458 ভাগের এক ভাগ সময়ে আলো যে দূরত্ব অতিক্রম করে, সেটি এক মিটার।", feel = "স্বাভাবিক উচ্চতার একজন মানুষের মাটি থেকে পেট পর্যন্ত দূরত্ব মোটামুটি এক মিটার।" },
            new Unit { sym = "kg",  name = "কিলোগ্রাম",  q = "ভর",              col = "d23b3b", k = "h",    kv = "6.62607015 × 10<sup>−34</sup> joule second", kn = "প্ল্যাঙ্কের ধ্রুবক", def = "প্ল্যাঙ্কের ধ্রুবককে 6.62607015 × 10<sup>−34</sup> m²/s দিয়ে ভাগ দিলে যে ভর পাওয়া যায়, সেটি এক কিলোগ্রাম।", feel = "এক লিটার পানির বোতল বা চার গ্লাস পানির ভর প্রায় এক কেজি।" },
            new Unit { sym = "cd",  name = "ক্যান্ডেলা",  q = "দীপন তীব্রতা",     col = "7b3fa0", k = "K<sub>cd</sub>", kv = "683 lumens/watt", kn = "বিকিরণ তীব্রতা", def = "সেকেন্ডে 540 × 10<sup>12</sup> বার কম্পনরত আলোর উৎস থেকে এক স্টেরেডিয়ান ঘনকোণে এক ওয়াটের 683 ভাগের এক ভাগ বিকিরণ তীব্রতা পৌঁছালে, সেই আলোর তীব্রতা এক ক্যান্ডেলা।", feel = "একটা মোমবাতির আলোকে মোটামুটিভাবে এক ক্যান্ডেলা বলা যায়।" },
            new Unit { sym = "mol", name = "মোল",        q = "পদার্থের পরিমাণ",  col = "5a3fa0", k = "N<sub>A</sub>", kv = "6.02214076 × 10<sup>23</sup> particles/mole", kn = "অ্যাভোগাড্রোর ধ্রুবক", def = "যে পরিমাণ বস্তুতে অ্যাভোগাড্রোর ধ্রুবক 6.02214076 × 10<sup>23</sup> সংখ্যক কণা থাকে, সেটি এক মোল।", feel = "একটা বড় চামচের এক চামচ পানিতে মোটামুটি এক মোল পানির অণু থাকে। এক কাপ পানিতে প্রায় দশ মোল।" },
            new Unit { sym = "K",   name = "কেলভিন",    q = "তাপমাত্রা",         col = "2f4f9e", k = "k",    kv = "1.380649 × 10<sup>−23</sup> joule/kelvin", kn = "বোল্টজম্যান ধ্রুবক", def = "যে পরিমাণ তাপমাত্রার পরিবর্তনে তাপশক্তির 1.380649 × 10<sup>−23</sup> joule পরিবর্তন হয়, সেটি এক কেলভিন।", feel = "হাত দিয়ে কারো জ্বর অনুভব করতে পারলে বলা যায়, তার তাপমাত্রা স্বাভাবিকের তুলনায় প্রায় এক কেলভিন বেড়েছে।" },
            new Unit { sym = "A",   name = "অ্যাম্পিয়ার", q = "বৈদ্যুতিক প্রবাহ",  col = "1f7fbf", k = "e",    kv = "1.602176634 × 10<sup>−19</sup> coulomb", kn = "ইলেকট্রনের চার্জ", def = "প্রতি সেকেন্ডে 1/(1.602176634 × 10<sup>−19</sup>) সংখ্যক ইলেকট্রনের সমপরিমাণ চার্জ প্রবাহিত হলে, সেটি এক অ্যাম্পিয়ার।", feel = "তিনটা মোবাইল ফোন একসাথে চার্জ করলে মোটামুটি এক অ্যাম্পিয়ার বিদ্যুৎ ব্যবহার হয়।" },
        };

        /// <summary>
        /// Fourteen prefixes sorted by exp from 12 down to −15. Steps are one power of ten between
        /// hecto and centi and three powers of ten elsewhere. The no-prefix entry has an empty sym,
        /// so joining sym with a unit symbol yields the bare unit.
        /// </summary>
        internal static readonly Prefix[] Prefixes =
        {
            new Prefix { sym = "T",  name = "টেরা",         exp = 12 },
            new Prefix { sym = "G",  name = "গিগা",        exp = 9 },
            new Prefix { sym = "M",  name = "মেগা",        exp = 6 },
            new Prefix { sym = "k",  name = "কিলো",        exp = 3 },
            new Prefix { sym = "h",  name = "হেক্টো",       exp = 2 },
            new Prefix { sym = "da", name = "ডেকা",        exp = 1 },
            new Prefix { sym = "",   name = "(উপসর্গ নেই)",   exp = 0 },
            new Prefix { sym = "d",  name = "ডেসি",          exp = -1 },
            new Prefix { sym = "c",  name = "সেন্টি",       exp = -2 },
            new Prefix { sym = "m",  name = "মিলি",         exp = -3 },
            new Prefix { sym = "μ",  name = "মাইক্রো",       exp = -6 },
            new Prefix { sym = "n",  name = "ন্যানো",        exp = -9 },
            new Prefix { sym = "p",  name = "পিকো",         exp = -12 },
            new Prefix { sym = "f",  name = "ফেমটো",       exp = -15 },
        };

        /// <summary>
        /// LadderNames and LadderUnits line up by index with Ladders: distance in m, mass in kg and
        /// time in s.
        /// </summary>
        internal static readonly string[] LadderNames = { "দূরত্ব", "ভর", "সময়" };
        internal static readonly string[] LadderUnits = { "m", "kg", "s" };

        /// <summary>
        /// Three ladders of eight entries each, every ladder ordered from the largest value to the
        /// smallest. The distance ladder runs from 2 × 10^22 m down to 1 × 10^−15 m, a span of 37
        /// powers of ten.
        /// </summary>
        internal static readonly Mag[][] Ladders =
        {
            new[]
            {
                new Mag(){ name = "নিকটতম গ্যালাক্সি", m = 2f, e = 22 }, new Mag(){ name = "নিকটতম নক্ষত্র", m = 4f, e = 16 },
                new Mag(){ name = "সৌরজগতের ব্যাসার্ধ", m = 6f, e = 12 }, new Mag(){ name = "পৃথিবীর ব্যাসার্ধ", m = 6f, e = 6 },
                new Mag(){ name = "এভারেস্টের উচ্চতা", m = 9f, e = 3 }, new Mag(){ name = "ভাইরাসের দৈর্ঘ্য", m = 1f, e = -8 },
                new Mag(){ name = "হাইড্রোজেন পরমাণুর ব্যাসার্ধ", m = 5f, e = -11 }, new Mag(){ name = "প্রোটনের ব্যাসার্ধ", m = 1f, e = -15 },
            },
            new[]
            {
                new Mag(){ name = "আমাদের গ্যালাক্সি", m = 2f, e = 41 }, new Mag(){ name = "সূর্য", m = 2f, e = 30 },
                new Mag(){ name = "পৃথিবী", m = 6f, e = 24 }, new Mag(){ name = "জাহাজ", m = 7f, e = 7 },
                new Mag(){ name = "হাতি", m = 5f, e = 3 }, new Mag(){ name = "মানুষ", m = 6f, e = 1 },
                new Mag(){ name = "ধূলিকণা", m = 7f, e = -7 }, new Mag(){ name = "ইলেকট্রন", m = 9f, e = -31 },
            },
            new[]
            {
                new Mag(){ name = "বিগ ব্যাংয়ের পর অতিবাহিত সময়", m = 4f, e = 17 }, new Mag(){ name = "ডাইনোসরের ধ্বংসের পর", m = 2f, e = 14 },
                new Mag(){ name = "মানুষের অভ্যুদয়ের পর", m = 8f, e = 12 }, new Mag(){ name = "এক দিন", m = 9f, e = 4 },
                new Mag(){ name = "মানুষের হৃৎস্পন্দন", m = 1f, e = 0 }, new Mag(){ name = "মিউওনের আয়ু", m = 2f, e = -6 },
                new Mag(){ name = "স্পন্দনকাল: সবুজ আলো", m = 2f, e = -15 }, new Mag(){ name = "স্পন্দনকাল: এক MeV গামা রশ্মি", m = 4f, e = -21 },
            },
        };

        /// <summary>
        /// Five eras, each with a hex colour without a leading #, indexed by Event.era. The last
        /// era is used only for the two Jagadish Chandra Bose events, so those stand apart from the
        /// chronological eras.
        /// </summary>
        internal static readonly Era[] Eras =
        {
            new Era { name = "আদি পর্ব (গ্রিক, ভারত, চীন, মুসলিম)", col = "f59f00" },
            new Era { name = "বিজ্ঞানের উত্থানপর্ব", col = "20c997" },
            new Era { name = "আধুনিক পদার্থবিজ্ঞানের সূচনা", col = "4dabf7" },
            new Era { name = "সাম্প্রতিক পদার্থবিজ্ঞান", col = "b197fc" },
            new Era { name = "জগদীশচন্দ্র বসু", col = "f06595" },
        };

        /// <summary>
        /// Events are sorted by ascending year. Era values are not monotonic, for example 1803 uses
        /// era 2 while 1820 uses era 1. Anything that depends on order must rely on year, not era.
        /// </summary>
        internal static readonly Event[] Events =
        {
            new Event { year = -624,   who = "থেলিস",                era = 0, what = "গ্রিক বিজ্ঞানী থেলিস কুসংস্কার আর পৌরাণিক ব্যাখ্যা বাদ দিয়ে কার্যকারণ ও যুক্তি দিয়ে প্রকৃতিকে বোঝার চেষ্টা শুরু করেন। তিনি সূর্যগ্রহণের ভবিষ্যদ্বাণী করেছিলেন এবং লোডস্টোনের চৌম্বক ধর্ম জানতেন।" },
            new Event { year = -527,   who = "পিথাগোরাস",             era = 0, what = "জ্যামিতি এবং কম্পমান তারের ওপর তাঁর মৌলিক কাজ আছে।" },
            new Event { year = -460,   who = "ডেমোক্রিটাস",            era = 0, what = "প্রথম ধারণা দেন যে পদার্থের অবিভাজ্য একক আছে, নাম দেওয়া হয় অ্যাটম। তবে পরীক্ষায় প্রমাণের সুযোগ ছিল না, তাই সে সময় এটি গ্রহণযোগ্য হয়নি।" },
            new Event { year = -384,   who = "অ্যারিস্টটল",            era = 0, what = "মাটি, পানি, বাতাস ও আগুন দিয়ে সবকিছু তৈরি, অ্যারিস্টটলের এই মতবাদ সে সময় অনেক বেশি গ্রহণযোগ্য ছিল।" },
            new Event { year = -310,   who = "আরিস্তারাকস",            era = 0, what = "প্রথম সূর্যকেন্দ্রিক সৌরজগতের ধারণা দেন। তাঁর অনুসারী সেলেউকাস যুক্তি দিয়ে তা প্রমাণ করেছিলেন, যদিও সেই যুক্তিগুলো হারিয়ে গেছে।" },
            new Event { year = -287,   who = "আর্কিমিডিস",            era = 0, what = "সর্বকালের একজন শ্রেষ্ঠ বিজ্ঞানী। তরলের ঊর্ধ্বমুখী বল (প্লবতা) আজও পাঠ্যসূচিতে আছে।" },
            new Event { year = -276,   who = "ইরাতোস্থিনিস",            era = 0, what = "সেই যুগেই সঠিকভাবে পৃথিবীর ব্যাসার্ধ বের করেছিলেন।" },
            new Event { year = 476,    who = "আর্যভট্ট",              era = 0, what = "ভারতে গণিত ও জ্যোতির্বিদ্যার মূল্যবান কাজ করেন। শূন্যকে সত্যিকার অর্থে ব্যবহারের কাজটিও ভারতে হয়।" },
            new Event { year = 783,    who = "আল খোয়ারিজমি",           era = 0, what = "মুসলিম গণিতবিদ। তাঁর লেখা \"আল জাবির\" বই থেকে বর্তমান \"অ্যালজেবরা\" নামটি এসেছে।" },
            new Event { year = 896,    who = "আল মাসুদি",             era = 0, what = "প্রকৃতির ইতিহাস নিয়ে ৩০ খণ্ডের একটি এনসাইক্লোপিডিয়া লেখেন।" },
            new Event { year = 965,    who = "ইবনে আল হাইথাম",           era = 0, what = "তাঁকে আলোকবিজ্ঞানের স্থপতি বিবেচনা করা হয়।" },
            new Event { year = 1031,   who = "শেন কুয়ো",              era = 0, what = "চীনা বিজ্ঞানী; চুম্বক নিয়ে কাজ করেন এবং ভ্রমণের সময় কম্পাস দিয়ে দিক নির্ধারণের কথা উল্লেখ করেন।" },
            new Event { year = 1048,   who = "ওমর খৈয়াম",              era = 0, what = "সবাই তাঁকে কবি হিসেবে জানে, কিন্তু তিনি ছিলেন উঁচুমাপের গণিতবিদ, জ্যোতির্বিদ ও দার্শনিক।" },
            new Event { year = 1543,   who = "কোপার্নিকাস",            era = 1, what = "বইয়ে সূর্যকেন্দ্রিক সৌরজগতের ব্যাখ্যা দেন। ধর্মযাজকদের ভয়ে প্রকাশক লিখেছিলেন এটি কেবল একটি গাণিতিক সমাধান।" },
            new Event { year = 1564,   who = "গ্যালিলিও",              era = 1, what = "গাণিতিক সূত্র দিয়ে পরীক্ষা করে তা প্রমাণ করার বৈজ্ঞানিক ধারার সূচনা করেন, তাঁকে আধুনিক বিজ্ঞানের জনক বলা হয়।" },
            new Event { year = 1687,   who = "নিউটন",               era = 1, what = "বলবিদ্যার তিনটি সূত্র ও মহাকর্ষ সূত্র প্রকাশ করেন। লিবনিজের সাথে ক্যালকুলাস আবিষ্কার করেন।" },
            new Event { year = 1778,   who = "কুলম্ব",              era = 1, what = "বৈদ্যুতিক চার্জের মধ্যে বলের সূত্র আবিষ্কার করেন।" },
            new Event { year = 1798,   who = "কাউন্ট রামফোর্ড",         era = 1, what = "দেখান যে তাপ একধরনের শক্তি; যান্ত্রিক শক্তিকে তাপশক্তিতে রূপান্তর করা যায়।" },
            new Event { year = 1800,   who = "ভোল্টা",              era = 1, what = "বৈদ্যুতিক ব্যাটারি আবিষ্কার করেন; এরপর বিদ্যুৎ নিয়ে নানা গবেষণা শুরু হয়।" },
            new Event { year = 1801,   who = "ইয়ং",               era = 1, what = "পরীক্ষার মাধ্যমে আলোর তরঙ্গ ধর্মের প্রমাণ দেন।" },
            new Event { year = 1803,   who = "ডাল্টন",              era = 2, what = "পারমাণবিক তত্ত্ব দেন।" },
            new Event { year = 1820,   who = "অরস্টেড",              era = 1, what = "দেখান বিদ্যুৎপ্রবাহ দিয়ে চুম্বক তৈরি করা যায়।" },
            new Event { year = 1831,   who = "ফ্যারাডে ও হেনরি",        era = 1, what = "বিপরীত প্রক্রিয়া আবিষ্কার করেন, চৌম্বক ক্ষেত্রের পরিবর্তন করে বিদ্যুৎ তৈরি করা যায়।" },
            new Event { year = 1850,   who = "লর্ড কেলভিন",            era = 1, what = "তাপ গতিবিজ্ঞানের (থার্মোডিনামিক্স) দুটি গুরুত্বপূর্ণ সূত্র দেন।" },
            new Event { year = 1864,   who = "ম্যাক্সওয়েল",           era = 1, what = "বিখ্যাত সমীকরণ দিয়ে বিদ্যুৎ ও চুম্বককে একসূত্রে এনে দেখান আলো আসলে বিদ্যুৎ চৌম্বকীয় তরঙ্গ।" },
            new Event { year = 1887,   who = "মাইকেলসন ও মোরলি",        era = 2, what = "দেখান ইথার বলে কিছু নেই এবং আলোর বেগ স্থির বা গতিশীল সব মাধ্যমে সমান।" },
            new Event { year = 1895,   who = "রন্টজেন",               era = 2, what = "এক্স-রে আবিষ্কার করেন।" },
            new Event { year = 1895.4f, who = "জগদীশচন্দ্র বসু: বেতার",     era = 4, what = "প্রথমবারের মতো বেতারে দূরবর্তী স্থানে রেডিও সংকেত পাঠিয়ে দেখান। তরঙ্গদৈর্ঘ্য প্রায় ৫ মিলিমিটারে নামিয়ে আনেন, অর্ধপরিবাহী জংশন ব্যবহার করেন। পেটেন্ট না করে আবিষ্কার সবার জন্য উন্মুক্ত করে দেন।" },
            new Event { year = 1896,   who = "বেকেরেল",              era = 2, what = "দেখান যে পরমাণুর কেন্দ্র থেকে তেজস্ক্রিয় বিকিরণ হচ্ছে।" },
            new Event { year = 1897,   who = "থমসন",               era = 2, what = "পরমাণুর ভেতর ইলেকট্রন আবিষ্কার করেন।" },
            new Event { year = 1899,   who = "পিয়ারে ও মেরি কুরি",       era = 2, what = "রেডিয়াম আবিষ্কার করেন। বোঝা গেল পরমাণু অবিনশ্বর নয়; ভেঙে তেজস্ক্রিয় বিকিরণ হতে পারে।" },
            new Event { year = 1900,   who = "ম্যাক্স প্ল্যাঙ্ক",          era = 2, what = "কোয়ান্টাম তত্ত্ব আবিষ্কার করেন, যা দিয়ে কৃষ্ণবস্তুর বিকিরণ ব্যাখ্যা করা যায়।" },
            new Event { year = 1905,   who = "আইনস্টাইন",              era = 2, what = "থিওরি অব রিলেটিভিটি, এখান থেকেই E = mc², বস্তুর ভরকে শক্তিতে রূপান্তর সম্ভব।" },
            new Event { year = 1911,   who = "রাদারফোর্ড",             era = 2, what = "দেখান পরমাণুর কেন্দ্রে খুবই ক্ষুদ্র নিউক্লিয়াসে পজিটিভ চার্জ থাকে।" },
            new Event { year = 1917,   who = "বসু বিজ্ঞান মন্দির",        era = 4, what = "উদ্ভিদ শারীরতত্ত্ব গবেষণার জন্য জগদীশচন্দ্র বসু কলকাতায় বসু বিজ্ঞান মন্দির প্রতিষ্ঠা করেন। ক্রেস্কোগ্রাফ আবিষ্কার করে দেখান উদ্ভিদের সাড়া আসলে বৈদ্যুতিক।" },
            new Event { year = 1924,   who = "সত্যেন্দ্রনাথ বসু",          era = 2, what = "কোয়ান্টাম তত্ত্ব ব্যবহার করে বিকিরণ সংক্রান্ত কোয়ান্টাম সংখ্যায়নতত্ত্ব দেন। তাঁর সম্মানে একশ্রেণির মৌলিক কণার নাম বোজন (Boson)।" },
            new Event { year = 1924.5f, who = "হাবল",                 era = 3, what = "দেখান সব গ্যালাক্সি একে অন্য থেকে দূরে সরে যাচ্ছে, বিশ্বব্রহ্মাণ্ড প্রসারিত হচ্ছে।" },
            new Event { year = 1931,   who = "ডিরাক",                era = 2, what = "কোয়ান্টাম তত্ত্ব ও রিলেটিভিটি মিলিয়ে প্রতি কণার (Anti Particle) অস্তিত্ব ঘোষণা করেন; পরের বছরই তা আবিষ্কৃত হয়।" },
            new Event { year = 1938,   who = "অটোহান ও স্ট্রেসম্যান",      era = 3, what = "নিউক্লিয়াস ভেঙে দেখান হারানো ভর শক্তি হিসেবে বের হয়, নিউক্লিয়ার শক্তির সূচনা।" },
            new Event { year = 2013,   who = "হিগস বোজন",             era = 3, what = "পরীক্ষাগারে হিগস বোজন শনাক্ত হয়, তাত্ত্বিক পদার্থবিজ্ঞানের বিরাট সাফল্য।" },
            new Event { year = 2019,   who = "নতুন SI একক",            era = 3, what = "মে মাস থেকে কিলোগ্রাম, কেলভিন, মোল ও অ্যাম্পিয়ার মৌলিক ধ্রুবক দিয়ে নতুনভাবে সংজ্ঞায়িত হয়।" },
        };

        // ---------------------------------------------------------------- ফরম্যাটার

        internal static string Year(float y)
        {
            // Math.Floor turns fractional positions into the whole year shown. For example, 1895.4
            // displays as 1895, and for negative years it rounds toward the earlier year.
            int v = (int)Math.Floor(y);
            // The sign picks the suffix or prefix, and the magnitude is printed without a sign.
            // For example, −624 gives the before-common-era word followed by ৬২৪, 1905 gives ১৯০৫
            // followed by the common-era word, and 0 takes the common-era branch.
            return v < 0 ? "খ্রিস্টপূর্ব " + Bn(-v) : Bn(v) + " খ্রিস্টাব্দ";
        }

        /// <summary>
        /// The int is formatted with the current culture before its digits are swapped.
        /// </summary>
        internal static string Bn(int v) => Bn(v.ToString());
        /// <summary>
        /// The invariant culture makes the decimal separator a dot whatever the device culture is.
        /// For example, 0.1f with "0.0" becomes ০.১.
        /// </summary>
        internal static string Bn(float v, string fmt) => Bn(v.ToString(fmt, CultureInfo.InvariantCulture));

        /// <summary>
        /// Maps each ASCII digit to the Bengali digit at the same offset from ০, because Bengali
        /// digits occupy consecutive code points. It also replaces the hyphen with the minus sign
        /// and leaves every other character as it is. For example, "-12.5" becomes "−১২.৫", and an
        /// empty string returns empty.
        /// </summary>
        internal static string Bn(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                sb.Append(c >= '0' && c <= '9' ? (char)('০' + (c - '0')) : c == '-' ? '−' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Unlike Bn, F keeps Latin digits and only swaps the hyphen for a minus sign. For example,
        /// F(3.14159f, 2) gives "3.14", and F(−0.5f, 1) gives "−0.5".
        /// </summary>
        internal static string F(float v, int dec)
        {
            // A dec of zero or less uses the "0" format, which rounds to a whole number. Otherwise
            // the pattern has exactly dec zeros after the dot, so trailing zeros are kept, as in
            // F(2f, 2) giving "2.00".
            string x = v.ToString(dec <= 0 ? "0" : "0." + new string('0', dec), CultureInfo.InvariantCulture);
            return x.Replace("-", "−");
        }
    }
}
