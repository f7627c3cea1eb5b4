/*
 * Holds the Bengali reading text, tables, worked examples and quizzes for a six-part fossil fuel
 * chapter, plus small helpers that format numbers and chemical formulas for display. PartObjects,
 * PartLabels, PartTags and Hints each have six entries in one shared order, so a single part index
 * picks matching entries from all of them. Within each part, several arrays are also parallel by
 * position. Bn swaps Latin digits for Bengali ones, Num rounds and trims before handing off to Bn,
 * and Term puts a coefficient in front of a formula subscripted by F. Most stored strings already
 * carry their <b> and <sub> tags.
 */
using System;
using System.Globalization;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    /// <summary>
    /// Localised text and data for the fossil fuel chapter scene. Numbers shown to
    /// the reader use Bengali digits; formulas printed with <see cref="F"/> get
    /// subscript atom counts.
    /// </summary>
    internal static class FossilContent
    {
        // The icon ids that the lab names (IconSprite paints them).
        internal static class Icon { internal const int Bulb = 9; }

        internal const string ChapterTitle = "খনিজ সম্পদ: জীবাশ্ম";

        /// <summary>
        /// Each part has an eyebrow, title and body triple. The prefix letters F, D, H, U, G and P
        /// follow the same order as PartLabels.
        /// </summary>
        internal const string FEyebrow = "জীবাশ্ম জ্বালানি";
        internal const string FTitle = "লক্ষ বছরের চাপ আর তাপের ফল";
        /// <summary>
        /// Bodies embed &lt;b&gt; tags directly in the string, and HBody a &lt;sub&gt; tag too;
        /// none of this text is produced by F.
        /// </summary>
        internal const string FBody = "বহু প্রাচীনকালের উদ্ভিদ ও প্রাণীর দেহাবশেষ মাটিচাপা পড়ে বায়ুর অনুপস্থিতিতে শত শত মিলিয়ন বছর ধরে উচ্চ চাপ ও তাপে বদলে তৈরি হয়েছে <b>কয়লা, পেট্রোলিয়াম ও প্রাকৃতিক গ্যাস</b>। এদের বলে <b>জীবাশ্ম জ্বালানি</b>; এদের মূল উপাদান কার্বন ও কার্বনের যৌগ।";

        internal const string DEyebrow = "পেট্রোলিয়াম পরিশোধন";
        internal const string DTitle = "স্ফুটনাঙ্ক অনুযায়ী আলাদা হওয়া";
        internal const string DBody = "খনি থেকে তোলা <b>অপরিশোধিত তেল</b> বিভিন্ন হাইড্রোকার্বনের মিশ্রণ, সরাসরি ব্যবহারযোগ্য নয়। চুল্লিতে গরম করে বাষ্প লম্বা <b>আংশিক পাতন কলামের</b> নিচে পাঠানো হয়। কলামের নিচে তাপমাত্রা বেশি, উপরে কম; তাই প্রতিটি উপাদান তার স্ফুটনাঙ্ক অনুযায়ী ভিন্ন উচ্চতায় ঠান্ডা হয়ে তরল হয়।";

        internal const string HEyebrow = "সমগোত্রীয় শ্রেণি";
        internal const string HTitle = "শুধু কার্বন আর হাইড্রোজেন";
        internal const string HBody = "শুধু কার্বন ও হাইড্রোজেন দিয়ে গঠিত যৌগকে <b>হাইড্রোকার্বন</b> বলে। একই কার্যকরী মূলকের যৌগগুলোর ধর্মে গভীর মিল থাকে এবং তাদের একটি <b>সাধারণ সংকেত</b> দিয়ে লেখা যায়; এদের বলে <b>সমগোত্রীয় শ্রেণি</b>। পরপর দুটি সদস্যের পার্থক্য একটি CH<sub>2</sub>।";

        internal const string UEyebrow = "অসম্পৃক্ততা শনাক্তকরণ";
        internal const string UTitle = "দ্বিবন্ধন খোঁজার রঙিন পরীক্ষা";
        internal const string UBody = "অ্যালকিন ও অ্যালকাইনে কার্বন-কার্বন দ্বিবন্ধন বা ত্রিবন্ধনের একটি বন্ধন দুর্বল, তাই এরা <b>সংযোজন বিক্রিয়া</b> দেয়। লাল <b>ব্রোমিন দ্রবণ</b> বা গোলাপি <b>পটাশিয়াম পারম্যাঙ্গানেট</b> এদের সাথে বিক্রিয়ায় বর্ণহীন হয়। <b>অ্যালকেন</b> (সম্পৃক্ত) এ পরীক্ষায় সাড়া দেয় না, তবে অতিবেগুনি আলোয় ক্লোরিনের সাথে <b>প্রতিস্থাপন</b> বিক্রিয়া দেয়।";

        internal const string GEyebrow = "কার্যকরী মূলক";
        internal const string GTitle = "হাইড্রোকার্বন থেকে নতুন যৌগ";
        internal const string GBody = "হাইড্রোকার্বনে একটি বিশেষ পরমাণুগুচ্ছ বা <b>কার্যকরী মূলক</b> যোগ হলে নতুন ধর্মের যৌগ তৈরি হয়: <b>-OH</b> থাকলে অ্যালকোহল, <b>-CHO</b> থাকলে অ্যালডিহাইড, <b>-COOH</b> থাকলে জৈব এসিড বা ফ্যাটি এসিড। পেট্রোলিয়াম থেকে পাওয়া হাইড্রোকার্বন থেকেই এগুলো তৈরি করা যায়।";

        internal const string PEyebrow = "পলিমারকরণ";
        internal const string PTitle = "ছোট অণু জুড়ে বিশাল শিকল";
        internal const string PBody = "যে বিক্রিয়ায় অনেকগুলো ছোট অণু পরস্পর যুক্ত হয়ে বৃহৎ অণু গঠন করে তাকে <b>পলিমারকরণ</b> বলে। ছোট অণুগুলো <b>মনোমার</b>, বৃহৎ অণু <b>পলিমার</b>। মনোমার সরাসরি যুক্ত হলে <b>সংযোজন পলিমার</b> (পলিথিন, পিভিসি); পানির মতো ছোট অণু বের হয়ে যুক্ত হলে <b>ঘনীভবন পলিমার</b> (নাইলন ৬:৬)।";

        /// <summary>
        /// A single heading shared by every part's examples, not one per part.
        /// </summary>
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";

        /// <summary>
        /// Index i here and in PartLabels, PartTags and Hints names the same part, and all four
        /// hold six entries. Adding or reordering a part means editing every one of them in step.
        /// </summary>
        internal static readonly string[] PartObjects =
        {
            "Fossil Fuels", "Fractional Distillation", "Hydrocarbons",
            "Saturated and Unsaturated", "Alcohol Aldehyde Acid", "Polymers",
        };

        internal static readonly string[] PartLabels =
        {
            "জীবাশ্ম জ্বালানি", "আংশিক পাতন", "হাইড্রোকার্বন",
            "সম্পৃক্ত ও অসম্পৃক্ত", "অ্যালকোহল ও জৈব এসিড", "পলিমার",
        };

        /// <summary>
        /// Differs from PartObjects at indexes 2, 3 and 4, for example "Homologous Series" against
        /// "Hydrocarbons", so the two arrays cannot stand in for each other.
        /// </summary>
        internal static readonly string[] PartTags =
        {
            "Fossil Fuels", "Fractional Distillation", "Homologous Series",
            "Saturated vs Unsaturated", "Functional Groups", "Polymers",
        };

        internal static string[] BarLabels
        {
            // ConvertAll builds a new array on every read, passing each PartLabels entry through
            // MultiLangText.Process. PartLabels itself is never changed, and each caller gets its
            // own copy.
            get { return Array.ConvertAll(PartLabels, s => Utilities.TextRenderSystem.MultiLangText.Process(s)); }
        }

        /// <summary>
        /// One hint per part, in PartLabels order.
        /// </summary>
        internal static readonly string[] Hints =
        {
            "ঘোরান · জুম করুন · সময় এগিয়ে দেখুন জ্বালানি কীভাবে তৈরি হয়",
            "ঘোরান · জুম করুন · তাপ দিয়ে কোন অংশ কোথায় জমে দেখুন",
            "ঘোরান · জুম করুন · কার্বন সংখ্যা বদলে অণু গড়ুন",
            "ঘোরান · জুম করুন · গ্যাস চালনা করে রঙের পরিবর্তন দেখুন",
            "ঘোরান · জুম করুন · বিক্রিয়া বেছে অণুর রূপান্তর দেখুন",
            "ঘোরান · জুম করুন · চাপ ও তাপ ঠিক করে পলিমার বানান",
        };

        // ── Bangla digits ──

        internal static string Bn(int v)
        {
            // Formats with the invariant culture so the text holds ASCII digits and a plain '-'
            // for Bn(string) to convert. For example, -12 gives "-12" and then "-১২".
            return Bn(v.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Replaces the Latin digits in a string, leaving symbols and letters alone.</summary>
        internal static string Bn(string s)
        {
            // Builds the result one char at a time. An empty input gives an empty string, and a
            // null input throws as soon as foreach reads it.
            var sb = new System.Text.StringBuilder();
            foreach (char c in s)
            {
                // The ten Bengali digits are consecutive code points starting at U+09E6, so adding
                // a digit's offset from '0' maps it directly: '7' has offset 7 and becomes U+09ED.
                // Decimal points, signs, '%' and letters pass through unchanged.
                sb.Append(c >= '0' && c <= '9' ? (char)(0x09E6 + (c - '0')) : c);
            }
            return sb.ToString();
        }

        internal static string Bn(float v, int digits)
        {
            // Unlike Num, the "F" format keeps trailing zeros and nothing is trimmed. Bn(2.5f, 2)
            // gives "2.50" before the digit swap, so the output always shows exactly digits
            // places.
            return Bn(v.ToString("F" + digits, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Rounds to <paramref name="digits"/> and strips the trailing zeros, so an
        /// answer reads 55 and not 55.00. The guard against -0 stops a sign printing.
        /// </summary>
        internal static string Num(double v, int digits = 2)
        {
            // Math.Round without a mode rounds midpoints to even and throws if digits is below 0
            // or above 15. The "F" format then pads to exactly digits places, so Num(55.004)
            // rounds to 55 and formats as "55.00".
            string t = Math.Round(v, digits).ToString("F" + digits, CultureInfo.InvariantCulture);
            // Trimming runs only when a decimal point is present, so whole numbers formatted with
            // digits 0 keep their zeros: "100" stays "100" instead of shrinking to "1". With a
            // point present, "55.00" loses its zeros and then the bare point to give "55", and
            // "1.50" gives "1.5".
            if (t.Contains(".")) { t = t.TrimEnd('0').TrimEnd('.'); }
            // The check runs after trimming, so a formatted "-0.00" is also caught once it has
            // been cut down to "-0".
            if (t == "-0")      { t = "0"; }
            // Digit conversion comes last because the trimming above compares against ASCII '0'
            // and '.', which no longer exist after Bn.
            return Bn(t);
        }

        // ── formula scripts ──

        /// <summary>
        /// Digits that follow a letter or a closing bracket become subscript;
        /// <paramref name="f"/> is a plain formula string such as CH3COOH.
        /// </summary>
        internal static string F(string f)
        {
            var sb = new System.Text.StringBuilder();
            // up is true while a <sub> span is open. It keeps later digits of the same run, such
            // as the 1 and 0 in C4H10, inside one span.
            bool up = false;
            for (int i = 0; i < f.Length; i++)
            {
                char c = f[i];
                bool digit = c >= '0' && c <= '9';
                // At index 0, prev is a space, which is neither a letter nor ')'. A leading digit,
                // such as the coefficient in "2H2O", therefore stays full size.
                char prev = i > 0 ? f[i - 1] : ' ';
                // A span opens only on the first digit of a run that follows a letter or ')', so
                // "Ca(OH)2" gives "Ca(OH)<sub>2</sub>". Digits after '=', '-', '+' or a space stay
                // full size. char.IsLetter accepts any Unicode letter, not just Latin ones.
                if (digit && !up && (char.IsLetter(prev) || prev == ')'))
                {
                    sb.Append("<sub>");
                    up = true;
                }
                // The span closes before the current char is appended, so the tag lands between
                // the last digit and the next symbol: CH3COOH becomes CH<sub>3</sub>COOH.
                if (up && !digit)
                {
                    sb.Append("</sub>");
                    up = false;
                }
                sb.Append(c);
            }
            // Without this, a formula that ends in a digit, like CH4, would leave its span open.
            if (up) { sb.Append("</sub>"); }
            return sb.ToString();
        }

        /// <summary>One molecule/unit: a coefficient in front of a subscripted formula. The coefficient of 1 is left out.</summary>
        internal static string Term(int c, string f)
        {
            // Only the formula passes through F, so coefficient digits never become subscript. The
            // coefficient is written in Latin digits and is not run through Bn. Term(2, "O2")
            // gives "2O<sub>2</sub>", Term(1, "CH4") gives "CH<sub>4</sub>", and a 0 or negative
            // coefficient is printed as it is.
            return (c == 1 ? "" : c.ToString(CultureInfo.InvariantCulture)) + F(f);
        }

        // ── fossil fuels ──

        internal static readonly string[] FSource = { "বড় বড় উদ্ভিদ", "প্লাঙ্কটন ও জলজ প্রাণী" };

        /// <summary>
        /// Pairs by index with FSource: entry 0 is the product of FSource[0], and entry 1 the
        /// product of FSource[1].
        /// </summary>
        internal static readonly string[] FProduct = { "কয়লা", "পেট্রোলিয়াম ও প্রাকৃতিক গ্যাস" };

        /// <summary>
        /// Column headings for FRows; every row below supplies exactly these two cells.
        /// </summary>
        internal static readonly string[] FHead = { "উপাদান", "বাংলাদেশের গ্যাসে" };

        /// <summary>
        /// Rows are stored ready to show: formula subscripts are typed in as &lt;sub&gt; tags, and
        /// the percentages are already in Bengali digits.
        /// </summary>
        internal static readonly string[][] FRows =
        {
            new[] { "মিথেন (CH<sub>4</sub>)", "৯৩-৯৮%" },
            new[] { "ইথেন (C<sub>2</sub>H<sub>6</sub>)", "০.২-৩.৯%" },
            new[] { "প্রোপেন (C<sub>3</sub>H<sub>8</sub>)", "০.০৫-১.২%" },
            new[] { "বিউটেন (C<sub>4</sub>H<sub>10</sub>)", "০.১-০.৭২%" },
            new[] { "পেন্টেন", "প্রায় ১.২%" },
        };

        /// <summary>
        /// Bullet lines for the fossil part. Like the bodies, they embed &lt;b&gt; tags.
        /// </summary>
        internal static readonly string[] FPoints =
        {
            "<b>কয়লা:</b> বড় বড় উদ্ভিদ থেকে; এর মূল উপাদান কার্বন।",
            "<b>পেট্রোলিয়াম:</b> ফাইটোপ্ল্যাংকটন, জুওপ্ল্যাংকটন ও মৃত প্রাণী থেকে; এটি বিভিন্ন হাইড্রোকার্বনের মিশ্রণ।",
            "পেট্রোলিয়াম আরও বদলে <b>প্রাকৃতিক গ্যাস</b> হয়, তাই হরিপুরের মতো গ্যাসক্ষেত্রে দুটো একসাথে পাওয়া যায়।",
            "পেট্রোলিয়াম সাধারণত ৫০০০ ফুট বা আরও গভীরে শিলাস্তরে থাকে; উপরের গ্যাসের চাপে কূপ দিয়ে উঠে আসে।",
        };

        /// <summary>
        /// icon is an int id of the same kind as Icon.Bulb. Every part's examples array here holds
        /// a single entry.
        /// </summary>
        internal static readonly Example[] FExamples =
        {
            new Example
            {
                icon = 30, title = "বাড়ির গ্যাসের চুলা", tag = "দেশে",
                body = "তিতাস বা হরিপুরের মতো গ্যাসক্ষেত্র থেকে পাইপে আসা গ্যাসের প্রায় সবটাই মিথেন। এই জ্বালানি তৈরি হতে লেগেছে লক্ষ লক্ষ বছর, কিন্তু আমরা তা মাত্র কয়েক দশকে ফুরিয়ে ফেলছি; তাই অপচয় বন্ধ করা জরুরি।",
            },
        };

        /// <summary>
        /// ok is the zero-based index of the right answer in opts, and why holds the explanation.
        /// Every quiz in this class has three options, with ok set to 0, 1 or 2.
        /// </summary>
        internal static readonly Quiz[] FQuiz =
        {
            new Quiz { q = "প্রাকৃতিক গ্যাসের প্রধান উপাদান কী?", opts = new[] { "মিথেন", "ইথেন", "বিউটেন" }, ok = 0, why = "বাংলাদেশের প্রাকৃতিক গ্যাসে ৯৩-৯৮% মিথেন।" },
            new Quiz { q = "কয়লা মূলত কী থেকে তৈরি হয়েছে?", opts = new[] { "সামুদ্রিক প্লাঙ্কটন", "বড় বড় উদ্ভিদ", "আগ্নেয় শিলা" }, ok = 1, why = "মাটিচাপা পড়া বড় বড় উদ্ভিদ থেকে কয়লা তৈরি হয়েছে।" },
            new Quiz { q = "জীবাশ্ম জ্বালানির মূল উপাদান কী?", opts = new[] { "নাইট্রোজেন", "সালফার", "কার্বন ও কার্বনের যৌগ" }, ok = 2, why = "জীবাশ্ম জ্বালানির মূল উৎস জীবদেহ, তাই এর মূল উপাদান কার্বন ও কার্বনের যৌগ।" },
        };

        // ── fractional distillation ──

        internal static readonly Fraction[] Fractions =
        {
            new Fraction { name = "পেট্রোলিয়াম গ্যাস", bp = "০-২০°C", carbons = "১-৪", use = "LPG হিসেবে রান্না ও তাপ উৎপাদনে", hex = "e7f5ff", tray = 20f },
            new Fraction { name = "পেট্রোল (গ্যাসোলিন)", bp = "২১-৭০°C", carbons = "৫-১০", use = "যানবাহনের ইঞ্জিনের জ্বালানি", hex = "fff3bf", tray = 70f },
            new Fraction { name = "ন্যাপথা", bp = "৭১-১২০°C", carbons = "৭-১৪", use = "পেট্রোকেমিক্যাল শিল্পে নানা রাসায়নিক তৈরিতে", hex = "ffe066", tray = 120f },
            new Fraction { name = "কেরোসিন", bp = "১২১-১৭০°C", carbons = "১১-১৬", use = "জেট ইঞ্জিনের জ্বালানি", hex = "ffc078", tray = 170f },
            new Fraction { name = "ডিজেল", bp = "১৭১-২৭০°C", carbons = "১৭-২০", use = "যানবাহনের জ্বালানি, পিচ্ছিলকারক ও দ্রাবক", hex = "ffa94d", tray = 270f },
            new Fraction { name = "প্যারাফিন মোম", bp = "২৭১-৩৪০°C", carbons = "২০-৩০", use = "টয়লেট্রিজ ও ভ্যাসলিন তৈরিতে", hex = "e8590c", tray = 340f },
            new Fraction { name = "পিচ (বিটুমিন)", bp = "৩৪০°C-এর বেশি", carbons = "৩০-এর বেশি", use = "রাস্তা তৈরিতে", hex = "343a40", tray = 400f },
        };

        /// <summary>
        /// Bullet lines for the distillation part; they sit beside Fractions, which is ordered from
        /// the lowest boiling range to the highest.
        /// </summary>
        internal static readonly string[] DPoints =
        {
            "যে অংশের স্ফুটনাঙ্ক যত কম, সেটি তত উপরে উঠে আলাদা হয়।",
            "কার্বন সংখ্যা যত বেশি, অণু তত বড়, স্ফুটনাঙ্কও তত বেশি।",
            "পেট্রোলিয়াম গ্যাসকে চাপে তরল করে সিলিন্ডারে LPG (Liquefied Petroleum Gas) হিসেবে বিক্রি করা হয়।",
        };

        internal static readonly Example[] DExamples =
        {
            new Example
            {
                icon = 24, title = "চট্টগ্রামের তেল শোধনাগার", tag = "দেশে",
                body = "ইস্টার্ন রিফাইনারিতে আমদানি করা অপরিশোধিত তেল আংশিক পাতন করে পেট্রোল, কেরোসিন, ডিজেল ও এলপিজি তৈরি হয়। একটি কলাম থেকেই এতগুলো আলাদা জ্বালানি পাওয়া যায়।",
            },
        };

        internal static readonly Quiz[] DQuiz =
        {
            new Quiz { q = "আংশিক পাতন কলামের কোন অংশে তাপমাত্রা সবচেয়ে কম?", opts = new[] { "একেবারে উপরে", "মাঝখানে", "একেবারে নিচে" }, ok = 0, why = "নিচে চুল্লির গরম বাষ্প ঢোকে, উপরের দিকে ক্রমে ঠান্ডা হয়; উপরে প্রায় ২০°C।" },
            new Quiz { q = "জেট ইঞ্জিনের জ্বালানি হিসেবে কোন অংশ ব্যবহৃত হয়?", opts = new[] { "ডিজেল", "কেরোসিন", "ন্যাপথা" }, ok = 1, why = "১২১-১৭০°C স্ফুটনাঙ্কের কেরোসিন জেট ইঞ্জিনে ব্যবহৃত হয়।" },
            new Quiz { q = "রাস্তা তৈরির পিচ কোথায় পাওয়া যায়?", opts = new[] { "কলামের উপরে", "কলামের মাঝে", "কলামের একেবারে নিচে" }, ok = 2, why = "পিচের স্ফুটনাঙ্ক সবচেয়ে বেশি (৩৪০°C-এর বেশি), তাই এটি নিচেই থেকে যায়।" },
        };

        // ── homologous series ──

        internal static readonly string[] HSeries = { "অ্যালকেন", "অ্যালকিন", "অ্যালকাইন" };

        /// <summary>
        /// HSeries, HRule, HBond and the rows of HNames and HEnglish are parallel by series index:
        /// 0 alkane, 1 alkene, 2 alkyne.
        /// </summary>
        internal static readonly string[] HRule = { "C<sub>n</sub>H<sub>2n+2</sub>", "C<sub>n</sub>H<sub>2n</sub>", "C<sub>n</sub>H<sub>2n-2</sub>" };

        internal static readonly string[] HBond = { "শুধু C-C একক বন্ধন", "একটি C=C দ্বিবন্ধন", "একটি C≡C ত্রিবন্ধন" };

        /// <summary>
        /// Column k holds the member with k + 1 carbons, from one to six. The alkene and alkyne
        /// rows leave column 0 empty because those series start at two carbons.
        /// </summary>
        internal static readonly string[][] HNames =
        {
            new[] { "মিথেন", "ইথেন", "প্রোপেন", "বিউটেন", "পেন্টেন", "হেক্সেন" },
            new[] { "", "ইথিন", "প্রোপিন", "বিউটিন", "পেন্টিন", "হেক্সিন" },
            new[] { "", "ইথাইন", "প্রোপাইন", "বিউটাইন", "পেন্টাইন", "হেক্সাইন" },
        };

        /// <summary>
        /// Same shape as HNames, with the English name in each matching cell.
        /// </summary>
        internal static readonly string[][] HEnglish =
        {
            new[] { "Methane", "Ethane", "Propane", "Butane", "Pentane", "Hexane" },
            new[] { "", "Ethene", "Propene", "Butene", "Pentene", "Hexene" },
            new[] { "", "Ethyne", "Propyne", "Butyne", "Pentyne", "Hexyne" },
        };

        internal static readonly string[] HHead = { "শ্রেণি", "সাধারণ সংকেত", "প্রথম সদস্য" };

        /// <summary>
        /// Six rows of three cells matching HHead. The first three rows repeat HSeries and HRule,
        /// and the last three add the functional-group series.
        /// </summary>
        internal static readonly string[][] HRows =
        {
            new[] { "অ্যালকেন", "C<sub>n</sub>H<sub>2n+2</sub>", "মিথেন CH<sub>4</sub>" },
            new[] { "অ্যালকিন", "C<sub>n</sub>H<sub>2n</sub>", "ইথিন C<sub>2</sub>H<sub>4</sub>" },
            new[] { "অ্যালকাইন", "C<sub>n</sub>H<sub>2n-2</sub>", "ইথাইন C<sub>2</sub>H<sub>2</sub>" },
            new[] { "অ্যালকোহল", "C<sub>n</sub>H<sub>2n+1</sub>OH", "মিথানল" },
            new[] { "অ্যালডিহাইড", "C<sub>n</sub>H<sub>2n+1</sub>CHO", "ইথান্যাল" },
            new[] { "কার্বক্সিলিক এসিড", "C<sub>n</sub>H<sub>2n+1</sub>COOH", "ইথানয়িক এসিড" },
        };

        internal static readonly string[] HPoints =
        {
            "<b>নামকরণ:</b> অ্যালকেনের শেষে এন (ane), অ্যালকিনে ইন (ene), অ্যালকাইনে আইন (yne)।",
            "১-৪ কার্বনের অ্যালকেন গ্যাস, ৫-১৫ কার্বনের তরল, ১৬-এর বেশি কার্বনের কঠিন।",
            "অ্যালকেন থেকে একটি H সরালে <b>অ্যালকাইল মূলক</b> (R = C<sub>n</sub>H<sub>2n+1</sub>), যেমন মিথাইল CH<sub>3</sub>-।",
            "বেনজিন (C<sub>6</sub>H<sub>6</sub>), ন্যাপথলিন (C<sub>10</sub>H<sub>8</sub>) অ্যারোমেটিক হাইড্রোকার্বন; এদের বলয়ে একান্তর দ্বিবন্ধন থাকে।",
        };

        internal static readonly Example[] HExamples =
        {
            new Example
            {
                icon = 30, title = "সিলিন্ডারের এলপিজি", tag = "রান্নাঘর",
                body = "রান্নার এলপিজি সিলিন্ডারে মূলত প্রোপেন (C<sub>3</sub>H<sub>8</sub>) ও বিউটেন (C<sub>4</sub>H<sub>10</sub>)। সাধারণ তাপমাত্রায় এরা গ্যাস, চাপ দিয়ে তরল করে সিলিন্ডারে ভরা হয়।",
            },
        };

        /// <summary>
        /// Unlike the other quizzes, options here carry &lt;sub&gt; markup, so option text is not
        /// always plain words.
        /// </summary>
        internal static readonly Quiz[] HQuiz =
        {
            new Quiz { q = "অ্যালকেনের সাধারণ সংকেত কোনটি?", opts = new[] { "C<sub>n</sub>H<sub>2n+2</sub>", "C<sub>n</sub>H<sub>2n</sub>", "C<sub>n</sub>H<sub>2n-2</sub>" }, ok = 0, why = "অ্যালকেনে শুধু একক বন্ধন, তাই সর্বোচ্চ H: C<sub>n</sub>H<sub>2n+2</sub>।" },
            new Quiz { q = "C<sub>3</sub>H<sub>4</sub> কোন শ্রেণির?", opts = new[] { "অ্যালকেন", "অ্যালকাইন", "অ্যালকিন" }, ok = 1, why = "n = ৩ হলে 2n - 2 = ৪, তাই এটি অ্যালকাইন (প্রোপাইন)।" },
            new Quiz { q = "পেন্টেন সাধারণ তাপমাত্রায় কোন অবস্থায় থাকে?", opts = new[] { "গ্যাস", "কঠিন", "তরল" }, ok = 2, why = "৫-১৫ কার্বনের অ্যালকেন তরল; পেন্টেনের স্ফুটনাঙ্ক ৩৬.১°C।" },
        };

        // ── saturated and unsaturated ──

        internal static readonly string[] UModes = { "ব্রোমিন পরীক্ষা", "KMnO<sub>4</sub> পরীক্ষা", "মিথেনের ক্লোরিনেশন" };

        /// <summary>
        /// UGas and UGasF are parallel. UGasF keeps plain formulas such as "C2H4" that F can
        /// subscript, while UGas holds the names.
        /// </summary>
        internal static readonly string[] UGas = { "মিথেন", "ইথিন", "ইথাইন" };

        internal static readonly string[] UGasF = { "CH4", "C2H4", "C2H2" };

        /// <summary>
        /// One line per UGas entry, in the same order. Index 0 is the methane no-reaction sentence
        /// rather than an equation.
        /// </summary>
        internal static readonly string[] UBromEq =
        {
            "মিথেন সম্পৃক্ত, ব্রোমিনের সাথে বিক্রিয়া করে না; লাল রং থেকে যায়।",
            "CH<sub>2</sub>=CH<sub>2</sub> + Br<sub>2</sub> → CH<sub>2</sub>Br-CH<sub>2</sub>Br (ডাইব্রোমো ইথেন)",
            "CH≡CH + 2Br<sub>2</sub> → CHBr<sub>2</sub>-CHBr<sub>2</sub> (টেট্রাব্রোমো ইথেন)",
        };

        /// <summary>
        /// Also parallel to UGas. Entries 0 and 2 are sentences; only entry 1 is an equation.
        /// </summary>
        internal static readonly string[] UMnEq =
        {
            "মিথেন KMnO<sub>4</sub>-এর সাথে বিক্রিয়া করে না; গোলাপি রং থেকে যায়।",
            "CH<sub>2</sub>=CH<sub>2</sub> + H<sub>2</sub>O + [O] → CH<sub>2</sub>OH-CH<sub>2</sub>OH (ইথিলিন গ্লাইকল)",
            "অসম্পৃক্ত ইথাইনও জায়মান অক্সিজেনে জারিত হয়ে গোলাপি রং দূর করে।",
        };

        /// <summary>
        /// Successive products of methane chlorination: index k has k chlorine atoms in place of
        /// hydrogens, from CH4 at 0 to CCl4 at 4. These are plain strings that F can subscript, so
        /// CH2Cl2 gives CH&lt;sub&gt;2&lt;/sub&gt;Cl&lt;sub&gt;2&lt;/sub&gt;.
        /// </summary>
        internal static readonly string[] UChlor = { "CH4", "CH3Cl", "CH2Cl2", "CHCl3", "CCl4" };

        /// <summary>
        /// Names for UChlor, index for index.
        /// </summary>
        internal static readonly string[] UChlorName = { "মিথেন", "ক্লোরো মিথেন", "ডাইক্লোরো মিথেন", "ট্রাইক্লোরো মিথেন", "টেট্রাক্লোরো মিথেন" };

        internal static readonly string[] UPoints =
        {
            "অ্যালকিনকে <b>অলিফিন</b> বলে, কারণ হ্যালোজেনের সাথে বিক্রিয়ায় তৈলাক্ত পদার্থ দেয়।",
            "অ্যালকেনকে <b>প্যারাফিন</b> বলে, প্যারাফিন অর্থ স্বল্প আসক্তি।",
            "দহন: CH<sub>4</sub> + 2O<sub>2</sub> → CO<sub>2</sub> + 2H<sub>2</sub>O + তাপশক্তি।",
            "হাইড্রোজেন সংযোজন: CH<sub>2</sub>=CH<sub>2</sub> + H<sub>2</sub> → CH<sub>3</sub>-CH<sub>3</sub> (Ni, ১৮০-২০০°C)।",
        };

        internal static readonly Example[] UExamples =
        {
            new Example
            {
                icon = 26, title = "মার্জারিন ও ঘি", tag = "খাবারে",
                body = "উদ্ভিজ্জ তেলে অসম্পৃক্ত বন্ধন থাকে বলে তা তরল। নিকেল প্রভাবকে হাইড্রোজেন সংযোজন করলে দ্বিবন্ধন ভেঙে তেল জমে যায়; এভাবেই বনস্পতি বা মার্জারিন তৈরি হয়।",
            },
        };

        internal static readonly Quiz[] UQuiz =
        {
            new Quiz { q = "নিচের কোনটি ব্রোমিন দ্রবণের লাল বর্ণ দূর করে?", opts = new[] { "C<sub>3</sub>H<sub>8</sub>", "C<sub>2</sub>H<sub>4</sub>", "CH<sub>4</sub>" }, ok = 1, why = "C<sub>2</sub>H<sub>4</sub> (ইথিন) অসম্পৃক্ত; দ্বিবন্ধনে ব্রোমিন যুক্ত হয়ে রং চলে যায়।" },
            new Quiz { q = "মিথেন ও ক্লোরিনের বিক্রিয়ায় কী প্রয়োজন?", opts = new[] { "অতিবেগুনি আলো", "নিকেল প্রভাবক", "পানি" }, ok = 0, why = "অতিবেগুনি (UV) আলোয় মিথেনের H একে একে Cl দিয়ে প্রতিস্থাপিত হয়।" },
            new Quiz { q = "অ্যালকেনকে প্যারাফিন বলা হয় কেন?", opts = new[] { "এরা তৈলাক্ত", "এরা খুব সক্রিয়", "এদের আসক্তি খুব কম" }, ok = 2, why = "প্যারাফিন অর্থ স্বল্প আসক্তি; অ্যালকেন রাসায়নিকভাবে প্রায় নিষ্ক্রিয়।" },
        };

        // ── functional groups ──

        internal static readonly string[] GMol = { "ইথিন", "ইথানল", "ইথাইন", "ইথান্যাল", "ইথানয়িক এসিড", "সোডিয়াম ইথানয়েট" };

        /// <summary>
        /// GMol and GMolF are parallel over six molecules: 0 ethene, 1 ethanol, 2 ethyne, 3
        /// ethanal, 4 ethanoic acid, 5 sodium ethanoate.
        /// </summary>
        internal static readonly string[] GMolF =
        {
            "CH<sub>2</sub>=CH<sub>2</sub>", "CH<sub>3</sub>-CH<sub>2</sub>-OH", "CH≡CH",
            "CH<sub>3</sub>-CHO", "CH<sub>3</sub>-COOH", "CH<sub>3</sub>-COONa",
        };

        /// <summary>
        /// GFrom, GTo, GRxn, GRxnEq and GGroup are parallel over four reactions, and GFrom[i] and
        /// GTo[i] index into GMol and GMolF. For example, reaction 1 runs from GFrom[1] = 2 (CH≡CH)
        /// to GTo[1] = 3 (CH3-CHO), matching GRxnEq[1].
        /// </summary>
        internal static readonly int[] GFrom = { 0, 2, 3, 4 };

        /// <summary>
        /// Part of the set chains together: reaction 1 ends at molecule 3, where reaction 2 starts,
        /// and reaction 2 ends at 4, where reaction 3 starts.
        /// </summary>
        internal static readonly int[] GTo = { 1, 3, 4, 5 };

        internal static readonly string[] GRxn = { "ইথিন থেকে ইথানল", "ইথাইন থেকে ইথান্যাল", "ইথান্যাল থেকে এসিড", "এসিড + ক্ষার" };

        internal static readonly string[] GRxnEq =
        {
            "CH<sub>2</sub>=CH<sub>2</sub> + H<sub>2</sub>O → CH<sub>3</sub>-CH<sub>2</sub>OH (H<sub>3</sub>PO<sub>4</sub>, উচ্চ তাপ ও চাপ)",
            "CH≡CH + H<sub>2</sub>O → CH<sub>3</sub>CHO (২০% H<sub>2</sub>SO<sub>4</sub>, ২% HgSO<sub>4</sub>, ৮০°C)",
            "CH<sub>3</sub>-CHO + [O] → CH<sub>3</sub>-COOH (K<sub>2</sub>Cr<sub>2</sub>O<sub>7</sub> + H<sub>2</sub>SO<sub>4</sub>)",
            "CH<sub>3</sub>COOH + NaOH → CH<sub>3</sub>COONa + H<sub>2</sub>O",
        };

        /// <summary>
        /// GGroup[i] names the group carried by the product GTo[i]: -OH for ethanol, -CHO for
        /// ethanal, -COOH for the acid and -COONa for the salt.
        /// </summary>
        internal static readonly string[] GGroup = { "-OH (হাইড্রক্সিল)", "-CHO (অ্যালডিহাইড)", "-COOH (কার্বক্সিল)", "-COONa (লবণ)" };

        internal static readonly string[] GHead = { "যৌগ", "ব্যবহার" };

        /// <summary>
        /// Two cells per row, matching GHead.
        /// </summary>
        internal static readonly string[][] GRows =
        {
            new[] { "মিথানল", "বিষাক্ত; অন্য রাসায়নিক তৈরিতে" },
            new[] { "ইথানল", "পারফিউম, ওষুধ ও দ্রাবক; জ্বালানি" },
            new[] { "ফরমালিন", "মিথান্যালের ৪০% দ্রবণ; মৃতদেহ সংরক্ষণ" },
            new[] { "ভিনেগার", "ইথানয়িক এসিডের ৪-১০% দ্রবণ; খাদ্য সংরক্ষণ" },
        };

        internal static readonly string[] GPoints =
        {
            "<b>নামকরণ:</b> অ্যালকেনের শেষের e বাদ দিয়ে অ্যালকোহলে অল (ol), অ্যালডিহাইডে অ্যাল (al), এসিডে অয়িক এসিড (oic acid)।",
            "ইথানলের ৯৫.৬% জলীয় দ্রবণ <b>রেকটিফাইড স্পিরিট</b>; সামান্য মিথানল মেশালে <b>মেথিলেটেড স্পিরিট</b>।",
            "সব ফ্যাটি এসিড দুর্বল এসিড; জলীয় দ্রবণ নীল লিটমাসকে লাল করে।",
            "স্টার্চ ও চিটাগুড় থেকে গাঁজন (Fermentation) প্রক্রিয়ায় ইথানল তৈরি হয়; দর্শনার কেরু অ্যান্ড কোম্পানিতে এভাবে ইথানল হয়।",
        };

        internal static readonly Example[] GExamples =
        {
            new Example
            {
                icon = 26, title = "আচারে ভিনেগার", tag = "রান্নাঘর",
                body = "ভিনেগারের ইথানয়িক এসিড মৃদু অম্লীয়, তাই আচারে দিলে ব্যাকটেরিয়া বা ইস্ট জন্মাতে পারে না। লেবুর রসে সাইট্রিক, তেঁতুলে টারটারিক আর দইয়ে ল্যাকটিক এসিড; এগুলোও জৈব এসিড।",
            },
        };

        internal static readonly Quiz[] GQuiz =
        {
            new Quiz { q = "অ্যালকোহলের কার্যকরী মূলক কোনটি?", opts = new[] { "-OH", "-CHO", "-COOH" }, ok = 0, why = "হাইড্রক্সিল মূলক (-OH) থাকলে যৌগটি অ্যালকোহল, যেমন ইথানল।" },
            new Quiz { q = "ফরমালিন কী?", opts = new[] { "ইথানলের দ্রবণ", "মিথান্যালের ৪০% জলীয় দ্রবণ", "ইথানয়িক এসিডের দ্রবণ" }, ok = 1, why = "ফরমালিনে ৪০ ভাগ মিথান্যাল আর ৬০ ভাগ পানি থাকে।" },
            new Quiz { q = "ইথান্যালকে জারিত করলে কী পাওয়া যায়?", opts = new[] { "ইথিন", "ইথানল", "ইথানয়িক এসিড" }, ok = 2, why = "জায়মান অক্সিজেনে -CHO জারিত হয়ে -COOH হয়।" },
        };

        // ── polymers ──

        internal static readonly Monomer[] Monomers =
        {
            new Monomer
            {
                // pMin to pMax and tMin to tMax give a numeric pressure and temperature window.
                // For the first two monomers, the window brackets the figures in cond: 1000 atm
                // and 200°C lie within 900 to 1200 and 180 to 220. The third monomer's cond has no
                // numbers.
                name = "ইথিন", f = "CH<sub>2</sub>=CH<sub>2</sub>",
                polymer = "পলিথিন", polyF = "(-CH<sub>2</sub>-CH<sub>2</sub>-)<sub>n</sub>",
                cond = "১০০০ atm চাপ, ২০০°C, সামান্য অক্সিজেন",
                pMin = 900f, pMax = 1200f, tMin = 180f, tMax = 220f,
                prop = "সহজে কাটা যায় না, টেকসই", use = "প্লাস্টিক ব্যাগ, প্লাস্টিক শিট",
            },
            new Monomer
            {
                name = "প্রোপিন", f = "CH<sub>2</sub>=CH-CH<sub>3</sub>",
                polymer = "পলিপ্রোপিন", polyF = "[-CH<sub>2</sub>-CH(CH<sub>3</sub>)-]<sub>n</sub>",
                cond = "১৪০ atm চাপ, ১২০°C, টাইটানিয়াম ক্লোরাইড",
                pMin = 120f, pMax = 160f, tMin = 100f, tMax = 140f,
                prop = "পলিথিনের চেয়ে মজবুত ও হালকা, তাপ সইতে পারে", use = "দড়ি, পাইপ, কার্পেট, বোতল",
            },
            new Monomer
            {
                name = "ভিনাইল ক্লোরাইড", f = "CH<sub>2</sub>=CHCl",
                polymer = "পিভিসি", polyF = "(-CH<sub>2</sub>-CHCl-)<sub>n</sub>",
                cond = "উচ্চ চাপ, উচ্চ তাপ, জৈব পার-অক্সাইড",
                pMin = 300f, pMax = 1200f, tMin = 150f, tMax = 300f,
                prop = "শক্ত, কঠিন, কম নমনীয়", use = "পানির পাইপ, বিদ্যুৎ অপরিবাহী পদার্থ, মেডিকেল ডিভাইস",
            },
        };

        internal static readonly string[] PHead = { "পলিমার", "ধর্ম", "ব্যবহার" };

        /// <summary>
        /// Three cells per row, matching PHead. The first three rows follow Monomers order; the
        /// fourth, nylon 6:6, has no Monomers entry.
        /// </summary>
        internal static readonly string[][] PRows =
        {
            new[] { "পলিথিন", "টেকসই", "ব্যাগ, শিট" },
            new[] { "পলিপ্রোপিন", "মজবুত, হালকা", "রশি, বোতল" },
            new[] { "পিভিসি", "শক্ত, কম নমনীয়", "পাইপ, অপরিবাহী" },
            new[] { "নাইলন ৬:৬", "চকচকে, নমনীয়", "কাপড়, রশি, ব্রাশ" },
        };

        /// <summary>
        /// Bullet lines for the polymer part, each led by a bold label.
        /// </summary>
        internal static readonly string[] PPoints =
        {
            "<b>প্রাকৃতিক পলিমার:</b> সেলুলোজ ও স্টার্চ (গ্লুকোজ থেকে), প্রোটিন (অ্যামাইনো এসিড থেকে), রাবার গাছের কষ।",
            "<b>সুবিধা:</b> প্লাস্টিক হালকা, সস্তা, যেকোনো আকার ও রং দেওয়া যায়।",
            "<b>অসুবিধা:</b> ব্যাকটেরিয়া প্লাস্টিক ক্ষয় করতে পারে না, তাই মাটি ও পানিতে বছরের পর বছর থেকে দূষণ ঘটায়; পোড়ালে বিষাক্ত গ্যাস হয়।",
            "<b>করণীয়:</b> যেখানে-সেখানে না ফেলে পুনঃপ্রক্রিয়াজাত (recycling) করা, পচনশীল প্লাস্টিক ব্যবহার করা।",
        };

        internal static readonly Example[] PExamples =
        {
            new Example
            {
                icon = 31, title = "পলিথিন ব্যাগ ও জলাবদ্ধতা", tag = "পরিবেশ",
                body = "ঢাকার নালায় জমা পলিথিন ব্যাগ পচে না, তাই বর্ষায় পানি সরতে না পেরে জলাবদ্ধতা হয়। পাটের ব্যাগ বা কাপড়ের ব্যাগ ব্যবহার করলে এই সমস্যা কমে।",
            },
        };

        internal static readonly Quiz[] PQuiz =
        {
            new Quiz { q = "পলিথিনের মনোমার কোনটি?", opts = new[] { "ইথিন", "ইথেন", "ইথাইন" }, ok = 0, why = "১০০০ atm চাপে ও ২০০°C-এ ইথিন (CH<sub>2</sub>=CH<sub>2</sub>) যুক্ত হয়ে পলিথিন হয়।" },
            new Quiz { q = "পানির পাইপ তৈরিতে কোন পলিমার ব্যবহৃত হয়?", opts = new[] { "পলিথিন", "পিভিসি", "নাইলন" }, ok = 1, why = "পিভিসি শক্ত ও কঠিন, তাই পানির পাইপে ব্যবহৃত হয়।" },
            new Quiz { q = "নাইলন ৬:৬ কোন ধরনের পলিমার?", opts = new[] { "সংযোজন পলিমার", "প্রাকৃতিক পলিমার", "ঘনীভবন পলিমার" }, ok = 2, why = "অ্যাডিপিক এসিড ও হেক্সামিথিলিন ডাই-অ্যামিন যুক্ত হওয়ার সময় পানি বের হয়, তাই এটি ঘনীভবন পলিমার।" },
        };

        /// <summary>
        /// Seven entries, parallel to LegacyCams: each camera name is the root at the same index
        /// plus " Cam".
        /// </summary>
        internal static readonly string[] LegacyRoots =
        {
            "Math Problems", "Mole Concept", "Solution Concentration", "Composition and Formula",
            "Equation and Mole", "Limiting Reactant", "Percentage Yield",
        };

        internal static readonly string[] LegacyCams =
        {
            "Math Problems Cam", "Mole Concept Cam", "Solution Concentration Cam", "Composition and Formula Cam",
            "Equation and Mole Cam", "Limiting Reactant Cam", "Percentage Yield Cam",
        };

        /// <summary>
        /// A value type with public fields filled by object initialisers. Any field left out of an
        /// initialiser stays at its default, 0 or null.
        /// </summary>
        internal struct Example
        {
            public int icon;
            public string title;
            public string tag;
            public string body;
        }

        /// <summary>
        /// bp and carbons are display strings already in Bengali digits. tray is a float in °C
        /// equal to the top of each bp range, from 20 for 0–20°C up to 340, with 400 for the
        /// open-ended last fraction. hex holds six hexadecimal digits with no '#'.
        /// </summary>
        internal struct Fraction
        {
            public string name;
            public string bp;
            public string carbons;
            public string use;
            public string hex;
            public float tray;
        }

        /// <summary>
        /// f and polyF already contain &lt;sub&gt; tags, and cond, prop and use are display text.
        /// The four floats are the numeric window described at the first Monomers entry.
        /// </summary>
        internal struct Monomer
        {
            public string name;
            public string f;
            public string polymer;
            public string polyF;
            public string cond;
            public string prop;
            public string use;
            public float pMin;
            public float pMax;
            public float tMin;
            public float tMax;
        }

        /// <summary>
        /// Copying a Quiz copies the reference to opts, so copies share one options array. ok is
        /// compared against positions in that array.
        /// </summary>
        internal struct Quiz
        {
            public string q;
            public string[] opts;
            public int ok;
            public string why;
        }
    }
}
