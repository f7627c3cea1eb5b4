/*
 * Holds the Bangla reading text for a four-part lesson on chemical energy and its uses: the
 * Daniell cell, the heat engine and photosynthesis, fuels, and acid rain with the greenhouse
 * effect. Part-level arrays give labels, tags and hints in the same order, and CeInfo holds one
 * text for each clickable item of the cell. The section constants share a prefix (Ce, En, Ph, Fu,
 * Ac, Gr) and carry their rich-text tags and Bengali digits already in place. The file ends with
 * the same formula and digit helpers as ElectroContent: F adds subscript tags and Bn maps digits,
 * with B1 rounding first.
 */
using System;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    /// <summary>All the reading for the four parts.</summary>
    static class UseContent
    {
        public struct Example { public int icon; public string title, tag, body; }
        /// <summary>
        /// Part titles in lesson order. BarLabels, PartTags and Hints each have four entries in the
        /// same order.
        /// </summary>
        public static readonly string[] PartLabels = {
            "রাসায়নিক থেকে বিদ্যুৎ",
            "তাপ ইঞ্জিন ও সালোকসংশ্লেষণ",
            "জ্বালানি ও বিশুদ্ধতা",
            "এসিড বৃষ্টি ও গ্রিনহাউস"
        };
        /// <summary>
        /// Unlike the other arrays, these entries are not written in Bengali script. Each gap
        /// between words is a single space wrapped in a font tag naming LiberationSans SDF, so only
        /// those spaces switch font and the words keep the element's own font.
        /// </summary>
        public static readonly string[] BarLabels = {
            "ivmvqwbK<font=\"LiberationSans SDF\"> </font>‡_‡K<font=\"LiberationSans SDF\"> </font>we`¨yr",
            "Zvc<font=\"LiberationSans SDF\"> </font>BwÄb<font=\"LiberationSans SDF\"> </font>I<font=\"LiberationSans SDF\"> </font>mv‡jvKms‡kølY",
            "R¡vjvwb<font=\"LiberationSans SDF\"> </font>I<font=\"LiberationSans SDF\"> </font>weï×Zv",
            "GwmW<font=\"LiberationSans SDF\"> </font>e„wó<font=\"LiberationSans SDF\"> </font>I<font=\"LiberationSans SDF\"> </font>wMÖbnvDm"
        };
        /// <summary>
        /// English subtitles for the same four parts. A middle dot separates two topics within one
        /// tag.
        /// </summary>
        public static readonly string[] PartTags = {
            "Daniell Cell",
            "Heat Engine · Photosynthesis",
            "Fuels and Purity",
            "Acid Rain · Greenhouse Effect"
        };
        /// <summary>
        /// C# allows the trailing comma after the last entry and it adds no element, so the array
        /// still has four hints, one per part.
        /// </summary>
        public static readonly string[] Hints = {
            "ঘোরান · জুম করুন · দণ্ড, দ্রবণ, লবণ সেতু বা বাতিতে চাপ দিন",
            "ঘোরান · জুম করুন · নিচের বোতাম চেপে চালান",
            "ঘোরান · জুম করুন · নিচের বোতামে বাতাস কমবেশি করুন",
            "ঘোরান · জুম করুন · নিচের বোতাম চেপে পরীক্ষা চালান",
        };
        /// <summary>
        /// There are six entries, in this order: zinc rod, copper rod, salt bridge, ZnSO4 solution,
        /// CuSO4 solution, lamp. Reordering them changes which text each index returns. Both rod
        /// texts show 2e⁻, so the charge given up at zinc equals the charge taken at copper.
        /// </summary>
        public static readonly string[] CeInfo = {
            "<b>জিংক দণ্ড (অ্যানোড):</b> Zn → Zn<sup>2+</sup> + 2e<sup>−</sup>। জিংক পরমাণু ইলেকট্রন ছেড়ে আয়ন হয়ে দ্রবণে যায়, তাই দণ্ড ক্ষয় হয়।",
            "<b>কপার দণ্ড (ক্যাথোড):</b> Cu<sup>2+</sup> + 2e<sup>−</sup> → Cu। দ্রবণের কপার আয়ন তার থেকে আসা ইলেকট্রন নিয়ে ধাতু হয়ে দণ্ডে জমে।",
            "<b>লবণ সেতু:</b> এর ভেতরের আয়ন দুই দ্রবণের মাঝে চলাচল করে চার্জের ভারসাম্য রাখে, এতে সার্কিট সম্পূর্ণ হয়।",
            "<b>ZnSO<sub>4</sub> দ্রবণ:</b> সেল চলার সাথে এখানে Zn<sup>2+</sup> আয়ন বাড়তে থাকে (সাদা কণা)।",
            "<b>CuSO<sub>4</sub> দ্রবণ:</b> নীল রং আসে Cu<sup>2+</sup> আয়ন থেকে। আয়ন কমলে রং ফিকে হয়।",
            "<b>বাতি:</b> তার দিয়ে ইলেকট্রন চললে বাতি জ্বলে। এখানেই রাসায়নিক শক্তি বিদ্যুৎ হয়ে আলোতে বদলায়।",
        };

        public const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";

        // Part 1, Daniell cell
        public const string Done = "সব অনুমান যাচাই শেষ! এবার নিজের মতো করে পরীক্ষা চালিয়ে যান।";
        /// <summary>
        /// The constants below are grouped per section by prefix: Ce, En, Ph, Fu, Ac, Gr. Done
        /// above reads as a general completion line, separate from the section-specific Done
        /// strings.
        /// </summary>
        public const string CeEyebrow = "৮.২.১ · রাসায়নিক থেকে বিদ্যুৎ";
        public const string CeTitle = "রাসায়নিক বিক্রিয়া থেকে বাতি জ্বলে";
        public const string CeBody = "জিংক সালফেট দ্রবণে <b>জিংক দণ্ড</b>, কপার সালফেট দ্রবণে <b>কপার দণ্ড</b>। দুই দণ্ড তার দিয়ে যুক্ত। বিক্রিয়াটি সরাসরি না ঘটে তারের মধ্য দিয়ে ঘটে, তাই রাসায়নিক শক্তি <b>বিদ্যুৎ শক্তি</b> হয়ে বাতি জ্বালায়।";
        /// <summary>
        /// This is the whole cell reaction on one line. CeRods splits it into the two rod
        /// half-equations.
        /// </summary>
        public const string CeEq = "Zn(s) + CuSO<sub>4</sub>(aq) → ZnSO<sub>4</sub>(aq) + Cu(s)";
        /// <summary>
        /// Two literals are joined with +. The blank line from \n\n sets the half-equations apart
        /// from the muted-color explanation below them.
        /// </summary>
        public const string CeRods = "জিংক দণ্ড: Zn → Zn<sup>2+</sup> + 2e<sup>−</sup> (ইলেকট্রন দেয়)\nকপার দণ্ড: Cu<sup>2+</sup> + 2e<sup>−</sup> → Cu (ইলেকট্রন নেয়)\n\n" +
            "<color=#AEB4D4>জিংক কপারের চেয়ে বেশি সক্রিয়, তাই জিংক ইলেকট্রন ছাড়ে। একই বিক্রিয়া এক বিকারে ঘটালে শুধু তাপ হয়; আলাদা বিকারে রাখলে ইলেকট্রনকে তারের পথে যেতে হয়, তাই বিদ্যুৎ পাই।</color>";
        public const string CeDone = "সব অনুমান যাচাই শেষ! \"নতুন সেল\" দিয়ে আবার চালাতে পারেন, অথবা দণ্ড আর দ্রবণে চাপ দিয়ে কী ঘটছে পড়ুন।";

        // Part 2, heat engine and photosynthesis
        public const string EnEyebrow = "৮.২.২ · তাপ ইঞ্জিন";
        public const string EnTitle = "জ্বালানি পুড়ে চাকা ঘোরে";
        public const string EnBody = "সিলিন্ডারে জ্বালানি আর বাতাস ঢোকে, স্পার্ক প্লাগের স্ফুলিঙ্গে <b>দহন</b> হয়। গরম গ্যাস প্রসারিত হয়ে পিস্টনকে ঠেলে দেয়, পিস্টন চাকা ঘোরায়। শক্তির পথ: <b>রাসায়নিক → তাপ → যান্ত্রিক</b>।";
        public const string EnMore = "রান্নার চুলায় কাঠ বা গ্যাস পোড়ে। ইটের ভাটায় মাটির ইট পোড়ে। লোহা, ইস্পাত আর সিরামিক কারখানায় কয়লা, পেট্রোলিয়াম আর প্রাকৃতিক গ্যাস পুড়িয়ে প্রচুর তাপ পাওয়া যায়। পৃথিবীতে সব শক্তির মধ্যে রাসায়নিক শক্তিই সবচেয়ে বেশি ব্যবহৃত হয়।";
        public const string EnDone = "সব অনুমান যাচাই শেষ! জ্বালানি বদলে দেখুন, প্রতিটির দহন সমীকরণ ডানে আছে।";
        public const string PhEyebrow = "৮.২.২ · সালোকসংশ্লেষণ";
        public const string PhTitle = "সূর্যের আলো শর্করায় জমা হয়";
        public const string PhBody = "পাতার <b>ক্লোরোফিল</b> সূর্যের আলো ধরে। সেই শক্তি দিয়ে মূল থেকে আসা <b>পানি</b> আর বাতাসের <b>CO<sub>2</sub></b> মিলে তৈরি হয় <b>গ্লুকোজ</b>, বেরিয়ে যায় <b>অক্সিজেন</b>। আলোর শক্তি তখন গ্লুকোজের বন্ধনে <b>রাসায়নিক শক্তি</b> হিসেবে জমা থাকে।";
        /// <summary>
        /// The &lt;size=80%&gt; span shrinks the arrow's condition label. The atoms balance with 6
        /// C, 24 H and 24 O on each side: the left has 12 + 12 O, and the right has 6 from glucose,
        /// 12 from 6O2 and 6 from 6H2O.
        /// </summary>
        public const string PhEq = "6CO<sub>2</sub> + 12H<sub>2</sub>O <size=80%>—সূর্যালোক, ক্লোরোফিল→</size> C<sub>6</sub>H<sub>12</sub>O<sub>6</sub> + 6O<sub>2</sub> + 6H<sub>2</sub>O";
        /// <summary>
        /// The respiration equation balances with 6 C, 12 H and 18 O on each side.
        /// </summary>
        public const string PhEat = "প্রাণী শর্করা খেলে কোষে <b>শ্বসন</b> হয়, সালোকসংশ্লেষণের প্রায় উল্টো: C<sub>6</sub>H<sub>12</sub>O<sub>6</sub> + 6O<sub>2</sub> → 6CO<sub>2</sub> + 6H<sub>2</sub>O + শক্তি। জমে থাকা রাসায়নিক শক্তি দিয়ে আমরা নড়াচড়া করি, শরীর গরম রাখি।";
        public const string PhDone = "সব অনুমান যাচাই শেষ! এবার ডানে সমীকরণের পরমাণু গুনে মিলান।";

        // Part 3, fuels
        public const string FuEyebrow = "৮.২.৩ · ৮.২.৪ · ৮.২.৬ · জ্বালানি";
        public const string FuTitle = "কোন জ্বালানি, কতটা বাতাস, কী ধোঁয়া";
        public const string FuBody = "<b>জীবাশ্ম জ্বালানি</b> (কয়লা, পেট্রোলিয়াম, প্রাকৃতিক গ্যাস) পোড়ালে তাপ পাই, সাথে CO<sub>2</sub> বেরোয়। <b>বাতাস কম</b> হলে বিষাক্ত <b>CO</b> তৈরি হয়। প্রাকৃতিক জ্বালানিতে নাইট্রোজেন, সালফার, ফসফরাস মিশে থাকে, <b>বিশুদ্ধ না করলে</b> তাদের অক্সাইডও বাতাসে যায়।";
        public const string FuDone = "সব অনুমান যাচাই শেষ! বিভিন্ন জ্বালানি আর বাতাস মিলিয়ে ডানের খাতা ভরুন।";

        // Part 4, acid rain and greenhouse effect
        public const string AcEyebrow = "৮.২.৪ · এসিড বৃষ্টি";
        public const string AcTitle = "ধোঁয়া থেকে এসিড বৃষ্টি";
        public const string AcBody = "জ্বালানি পোড়ালে CO<sub>2</sub>, <b>SO<sub>2</sub></b> আর <b>NO<sub>2</sub></b> বাতাসে যায়। এগুলো মেঘের পানির সাথে বিক্রিয়া করে এসিড বানায়, সেই বৃষ্টিই <b>এসিড বৃষ্টি</b>। গাছপালা মরে যায়, হ্রদের পানি অম্লীয় হয়ে মাছ বাঁচতে পারে না।";
        public const string AcRxBody = "বইয়ের চারটি বিক্রিয়া। প্রতিটিতে আগে অনুমান করুন কোন এসিড তৈরি হবে, তারপর অণুগুলো ভেঙে-জুড়ে যেতে দেখুন।";
        public const string AcPh = "বাতাসের CO<sub>2</sub> মিশে বিশুদ্ধ বৃষ্টির pH-ও প্রায় ৫.৬। এর চেয়ে কম হলে তাকে এসিড বৃষ্টি বলা হয়। pH ৫-এর নিচে অনেক মাছ বাঁচে না।";
        public const string AcSmog = "গাড়ির ধোঁয়ায় CO, নাইট্রোজেনের অক্সাইড আর না-পোড়া জ্বালানি (যেমন মিথেন) থাকে। <b>সূর্যের আলোয়</b> এরা নিজেদের মধ্যে বিক্রিয়া করে বিষাক্ত ধোঁয়াশা তৈরি করে, যা শ্বাসের জন্য ক্ষতিকর।";
        public const string AcDone = "সব অনুমান যাচাই শেষ! \"বিক্রিয়াগুলো গড়ুন\" অংশে চারটি সমীকরণ নিজে ঘটিয়ে দেখুন।";

        // Part 4, greenhouse effect
        public const string GrEyebrow = "৮.২.৫ · গ্রিনহাউস প্রভাব";
        public const string GrTitle = "CO<sub>2</sub> পৃথিবীর তাপ আটকে রাখে";
        public const string GrBody = "সূর্যের <b>আলো</b> বায়ুমণ্ডল ভেদ করে পৃথিবীকে গরম করে। গরম পৃথিবী সেই তাপ <b>অবলোহিত রশ্মি</b> হয়ে মহাকাশে ফেরত পাঠায়। CO<sub>2</sub>-এর মতো <b>গ্রিনহাউস গ্যাস</b> এই ফেরত-যাওয়া তাপের একটি অংশ শুষে নিয়ে আবার পৃথিবীর দিকে পাঠায়। এই হলো <b>গ্রিনহাউস প্রভাব</b>।";
        public const string GrNote = "সরল মডেল, শুধু ধারণা দেওয়ার জন্য। আসল জলবায়ুতে পানির বাষ্প, মিথেন, সাগর আর মেঘও ভূমিকা রাখে।";
        /// <summary>
        /// The figures here are typed in Bengali digits and do not come from Bn, so changing them
        /// means editing this literal directly.
        /// </summary>
        public const string GrNums = "বইয়ে আছে প্রতি বছর জীবাশ্ম জ্বালানি পুড়িয়ে <b>২১.৩ বিলিয়ন টন</b> CO<sub>2</sub> তৈরি হয়। এটি পুরোনো হিসাব; সাম্প্রতিক হিসাবে (২০২৫) এটি প্রায় <b>৩৮ বিলিয়ন টন</b>, আর বাতাসে CO<sub>2</sub> প্রায় <b>৪২৬ ppm</b>, যা ১৮০০ সালে ছিল প্রায় ২৮০ ppm।\n\nউষ্ণতায় মেরুর বরফ গলে সমুদ্রের উচ্চতা বাড়ছে। বাংলাদেশের উপকূলের নিচু এলাকা এতে সবচেয়ে ঝুঁকিতে।";
        public const string GrDone = "সব অনুমান যাচাই শেষ! বিভিন্ন সাল বেছে তাপমাত্রা আর বরফ তুলনা করুন।";

        // Digits go through Bn() and chemical formulas through F().
        public static string F(string f)
        {
            // This applies the same subscript rule as ElectroContent.F. For example, "6CO2"
            // becomes "6CO<sub>2</sub>", and "C6H12O6" becomes
            // "C<sub>6</sub>H<sub>12</sub>O<sub>6</sub>". Null input throws when f.Length is read.
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < f.Length; i++)
            {
                char c = f[i];
                // Setting prev to a space at index 0 means a leading coefficient is never
                // subscripted.
                char prev = i > 0 ? f[i - 1] : ' ';
                if (!(c >= '0' && c <= '9' && (char.IsLetter(prev) || prev == ')'))) { sb.Append(c); continue; }
                sb.Append("<sub>");
                while (i < f.Length && f[i] >= '0' && f[i] <= '9') sb.Append(f[i++]);
                sb.Append("</sub>");
                // The step back makes up for the inner loop stopping one character past the
                // digits, so the outer i++ lands on that character and does not skip it.
                i--;
            }
            return sb.ToString();
        }

        public static string Bn(int v) { return Bn(v.ToString()); }
        /// <summary>
        /// The invariant culture makes '.' the separator no matter what the device locale is, so
        /// the mapped output always uses '.'.
        /// </summary>
        public static string Bn(float v, string fmt) { return Bn(v.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture)); }
        /// <summary>
        /// ASCII digits become Bengali digits through their offset from '০', and '-' becomes the
        /// Unicode minus sign. For example, "-0.5" becomes "−০.৫".
        /// </summary>
        public static string Bn(string s)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char d in s)
                sb.Append(d >= '0' && d <= '9' ? (char)('০' + (d - '0')) : d == '-' ? '−' : d);
            return sb.ToString();
        }
        /// <summary>
        /// The rounding is half-to-even with one decimal always shown. For example, 7f gives "৭.০"
        /// and 1.25f gives 12.5 → 12 → "১.২".
        /// </summary>
        public static string B1(float v) { return Bn((float)Math.Round(v * 10d) / 10f, "0.0"); }
    }
}
