/*
 * Holds the Bengali text for the chapter's six lesson parts, plus small helpers that turn plain
 * strings into display text. PartLabels, BarWords, BarLatin, PartTags and Hints each have six
 * entries and share the same index, one per part. The detail-screen constants already carry
 * rich-text tags such as <b>, <sup>, <sub> and <color>. F wraps digit runs in <sub> tags. Bn
 * replaces ASCII digits with Bengali digits and '-' with a minus sign. B1 and B2 round a float
 * first and then pass it through Bn.
 */
using System;
using System.Globalization;
using System.Text;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    // ===========================================================
    //  STORY CONTENT
    //  Bengali lesson text, a compound-formula renderer, a
    //  Bengali digit converter, a six-part narrative arc, and
    //  learning-goal tags.
    // ===========================================================
    internal static class AcidContent
    {
        // ---- Examples ------------------------------------------
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";

        /// <summary>
        /// A value type, so copies are independent of each other. Until it is assigned, icon is
        /// zero and title, tag and body are null, not empty.
        /// </summary>
        internal struct Example
        {
            public int icon;
            public string title;
            public string tag;
            public string body;
        }

        // ---- Narrative arc (6 readable chips)
        internal static readonly string[] PartLabels = new[]
        {
            "এসিড না ক্ষার?",
            "pH বদলায় কেন?",
            "কখন প্রশমন সম্পূর্ণ?",
            "কোন গ্যাস তৈরি হলো?",
            "সাবান ফেনা করছে না কেন?",
            "স্বচ্ছ পানি কি নিরাপদ?",
        };

        // Bar label split into words, so the chip can render one word
        // per line. Index-aligned with PartLabels.
        internal static readonly string[][] BarWords = new[]
        {
            new[] { "এসিড", "না", "ক্ষার" },
            new[] { "বদলায়", "কেন" },
            new[] { "কখন", "প্রশমন", "সম্পূর্ণ" },
            new[] { "কোন", "গ্যাস", "তৈরি", "হলো" },
            new[] { "সাবান", "ফেনা", "করছে", "না", "কেন" },
            new[] { "স্বচ্ছ", "পানি", "কি", "নিরাপদ" },
        };

        // Latin lead-in that belongs on the top line of a two-line chip.
        internal static readonly string[] BarLatin = new[] { "", "pH ", "", "", "", "" };

        /// <summary>
        /// The "\n" splits the text into a bold summary line and a second line wrapped in a
        /// &lt;color&gt; tag.
        /// </summary>
        internal const string Memo = "<b>এসিড</b> পানিতে H<sup>+</sup> দেয়, <b>ক্ষার</b> পানিতে OH<sup>−</sup> দেয়। H<sup>+</sup> + OH<sup>−</sup> → H<sub>2</sub>O হলো <b>প্রশমন</b>।\n<color=#AEB4D4>pH ৭-এর কম এসিডীয়, ৭ নিরপেক্ষ, ৭-এর বেশি ক্ষারীয়। এক ধাপ pH মানে দশগুণ পার্থক্য।</color>";

        // ---- Learning goals (top-left perspective tag) ---------
        internal static readonly string[] PartTags = new[]
        {
            "Indicator · Strong and weak acid",
            "pH scale · Dilution",
            "Neutralization · Titration",
            "Acid + metal · Acid + carbonate",
            "Hard water · Soap",
            "Water quality · Purification",
        };

        /// <summary>
        /// One hint per part, in the same order as PartLabels.
        /// </summary>
        internal static readonly string[] Hints = new[]
        {
            "ঘোরান · জুম করুন · বাঁয়ে নমুনা ও নির্দেশক বেছে নিচের বোতাম চাপুন",
            "ঘোরান · জুম করুন · বাঁয়ে নমুনা বেছে pH মাপুন, তারপর লঘু করুন",
            "ঘোরান · জুম করুন · ব্যুরেট থেকে ক্ষার ঢেলে রং বদলানো দেখুন",
            "ঘোরান · জুম করুন · বাঁয়ে পদার্থ বেছে এসিড ঢালুন, তারপর গ্যাস পরীক্ষা করুন",
            "ঘোরান · জুম করুন · পানি বেছে সাবান দিন, ঝাঁকিয়ে ফেনা দেখুন",
            "ঘোরান · জুম করুন · পানির গ্লাসে বা বাঁয়ের তালিকায় চাপ দিয়ে পরীক্ষা করুন",
        };

        // ---- Detail-screen copy (9.1 to 9.6, full Bengali) -----
        internal const string IdEyebrow = "৯.১ · Indicator";
        /// <summary>
        /// Each part's detail text has the same layout: Eyebrow, Title, Body, one or more extra
        /// blocks, and a Done line. The Id constants belong to 9.1, which has two extra blocks
        /// (IdTable, IdStrong) and two Done lines.
        /// </summary>
        internal const string IdTitle = "নির্দেশক দিয়ে এসিড ও ক্ষার চিনি";
        internal const string IdBody = "স্বাদ নিয়ে বা ছুঁয়ে কখনো এসিড-ক্ষার চেনা যায় না, তাতে বিপদ। <b>নির্দেশক</b> এমন পদার্থ যার রং এসিড ও ক্ষারে আলাদা হয়। লিটমাস, ফেনলফথালিন আর মিথাইল অরেঞ্জ ল্যাবে সবচেয়ে বেশি ব্যবহৃত হয়।";
        /// <summary>
        /// There is one indicator per "\n"-separated line, and the indicator's name is in bold.
        /// </summary>
        internal const string IdTable = "<b>নীল লিটমাস</b> এসিডে লাল হয়।\n<b>লাল লিটমাস</b> ক্ষারে নীল হয়।\n<b>ফেনলফথালিন</b> এসিড ও নিরপেক্ষে বর্ণহীন, ক্ষারে গোলাপি।\n<b>মিথাইল অরেঞ্জ</b> এসিডে লাল, নিরপেক্ষ ও ক্ষারে হলুদ।";
        internal const string IdStrong = "সমান ঘনমাত্রার <b>HCl</b> পানিতে প্রায় পুরোটা আয়নিত হয়, তাই <b>তীব্র এসিড</b>। <b>CH<sub>3</sub>COOH</b> (ভিনেগারের এসিড) খুব অল্প অংশ আয়নিত হয়, তাই <b>দুর্বল এসিড</b>। আয়ন যত বেশি, তড়িৎ পরিবহন তত বেশি, বাতি তত উজ্জ্বল।";
        internal const string IdDone = "নির্দেশকের তিনটি প্রশ্ন শেষ! অন্য নমুনা আর নির্দেশক মিলিয়ে নিজে পরীক্ষা চালিয়ে যান।";
        internal const string IdStrongDone = "তীব্র ও দুর্বল এসিডের প্রশ্ন শেষ! মনে রাখুন: ঘনমাত্রা আর তীব্রতা আলাদা কথা।";

        /// <summary>
        /// Part 9.2 follows the same layout, with PhDilute as its extra block.
        /// </summary>
        internal const string PhEyebrow = "৯.২ · pH scale";
        internal const string PhTitle = "pH মিটারে মাপি, পানি মিশিয়ে দেখি";
        internal const string PhBody = "<b>pH = −log[H<sup>+</sup>]</b>। দ্রবণে H<sup>+</sup> যত বেশি, pH তত কম। ২৫°C-এ বিশুদ্ধ পানির pH ৭। pH ০ থেকে ১৪-এর স্কেলে ৭-এর নিচে এসিডীয়, ওপরে ক্ষারীয়।";
        internal const string PhDilute = "১ ভাগ দ্রবণে ৯ ভাগ পানি মেশালে ঘনমাত্রা দশ ভাগের এক ভাগ হয়। তীব্র এসিডের pH প্রায় ১ বাড়ে, তীব্র ক্ষারের pH প্রায় ১ কমে। যত পানিই মেশান, pH ৭ পেরোয় না, কারণ পানির নিজের H<sup>+</sup> আর OH<sup>−</sup> থাকে।";
        internal const string PhDone = "pH-এর তিনটি প্রশ্ন শেষ! অন্য নমুনা নিয়ে লঘু করে নিজে মিলিয়ে দেখুন।";

        /// <summary>
        /// Part 9.3 follows the same layout, with NtCalc as its extra block.
        /// </summary>
        internal const string NtEyebrow = "৯.৩ · Titration";
        internal const string NtTitle = "ব্যুরেট থেকে ক্ষার ঢেলে প্রশমন বিন্দু খুঁজি";
        internal const string NtBody = "কনিক্যাল ফ্লাস্কে মাপা এসিড আর দুই ফোঁটা <b>ফেনলফথালিন</b> থাকে। ব্যুরেট থেকে NaOH ফোঁটা ফোঁটা পড়ে। এসিড যতক্ষণ বাকি, দ্রবণ বর্ণহীন থাকে। ঠিক যে ফোঁটায় সব এসিড প্রশমিত হয়, দ্রবণ হালকা গোলাপি হয়ে যায়: এটাই <b>প্রশমন বিন্দু</b>।";
        internal const string NtCalc = "মোল সমতা: <b>এসিডের H<sup>+</sup> মোল = ক্ষারের OH<sup>−</sup> মোল</b>। HCl একটি H<sup>+</sup> দেয়, H<sub>2</sub>SO<sub>4</sub> দেয় দুটি, তাই একই আয়তন ও ঘনমাত্রার H<sub>2</sub>SO<sub>4</sub> প্রশমনে দ্বিগুণ NaOH লাগে।";
        internal const string NtDone = "প্রশমনের তিনটি প্রশ্ন শেষ! অন্য এসিড নিয়ে আবার টাইট্রেশন করে দেখুন।";

        /// <summary>
        /// Part 9.4 follows the same layout, with GsTests holding both gas tests on separate lines.
        /// </summary>
        internal const string GsEyebrow = "৯.৪ · Reactions of acids";
        internal const string GsTitle = "এসিডে ধাতু ও কার্বনেট দিয়ে গ্যাস চিনি";
        internal const string GsBody = "সক্রিয় ধাতু (Mg, Zn, Fe) লঘু এসিডে বুদবুদ তুলে <b>হাইড্রোজেন</b> ছাড়ে। কার্বনেট বা বাইকার্বনেট এসিডে ফেনিয়ে <b>কার্বন ডাই-অক্সাইড</b> ছাড়ে। কপার এসিডের H<sup>+</sup> সরাতে পারে না, তাই বুদবুদ ওঠে না।";
        internal const string GsTests = "<b>H<sub>2</sub> পরীক্ষা:</b> জ্বলন্ত কাঠি মুখে ধরলে \"পপ\" শব্দে জ্বলে ওঠে।\n<b>CO<sub>2</sub> পরীক্ষা:</b> গ্যাস চুনের পানিতে পাঠালে পানি দুধের মতো ঘোলা হয় (CaCO<sub>3</sub> তৈরি), আর জ্বলন্ত কাঠি নিভে যায়।";
        internal const string GsDone = "গ্যাসের তিনটি প্রশ্ন শেষ! অন্য ধাতু বা কার্বনেট নিয়ে আবার পরীক্ষা করুন।";

        /// <summary>
        /// Part 9.5 follows the same layout, with HwKinds giving the temporary and permanent cases
        /// on separate lines.
        /// </summary>
        internal const string HwEyebrow = "৯.৫ · Hard water";
        internal const string HwTitle = "খর পানিতে সাবান কেন ফেনা দেয় না";
        internal const string HwBody = "পানিতে Ca<sup>2+</sup> ও Mg<sup>2+</sup> আয়ন দ্রবীভূত থাকলে তাকে <b>খর পানি</b> বলে। সাবান এই আয়নের সাথে বিক্রিয়া করে অদ্রবণীয় সাদা <b>গাদ (স্কাম)</b> তৈরি করে, তাই সাবান নষ্ট হয়, ফেনা হয় না।";
        internal const string HwKinds = "<b>অস্থায়ী খরতা:</b> Ca(HCO<sub>3</sub>)<sub>2</sub> বা Mg(HCO<sub>3</sub>)<sub>2</sub> থেকে। <b>ফোটালে</b> CaCO<sub>3</sub> তলানি পড়ে, খরতা চলে যায়।\n<b>স্থায়ী খরতা:</b> CaSO<sub>4</sub>, MgCl<sub>2</sub> থেকে। ফোটালে যায় না, <b>কাপড় কাচা সোডা (Na<sub>2</sub>CO<sub>3</sub>)</b> দিলে Ca<sup>2+</sup> তলানি হয়ে সরে যায়।";
        internal const string HwDone = "খর পানির তিনটি প্রশ্ন শেষ! অন্য পানির নমুনা নিয়ে নিজে মিলিয়ে দেখুন।";

        /// <summary>
        /// Part 9.6 has two extra blocks: SwStd and SwTreat.
        /// </summary>
        internal const string SwEyebrow = "৯.৬ · Water quality";
        internal const string SwTitle = "দেখতে স্বচ্ছ, তবু কি নিরাপদ?";
        internal const string SwBody = "পানি স্বচ্ছ দেখালেই নিরাপদ নয়। দ্রবীভূত <b>আর্সেনিক</b>, বেশি লবণ বা চোখে না দেখা <b>জীবাণু</b> থাকতে পারে। তাই পান করার আগে pH, দ্রবীভূত পদার্থ (TDS), আর্সেনিক আর জীবাণু পরীক্ষা করতে হয়।";
        /// <summary>
        /// The first line is a bold heading, and each "\n"-separated line after it gives one limit.
        /// </summary>
        internal const string SwStd = "<b>বাংলাদেশের পানযোগ্য পানির মান</b>\npH: ৬.৫ থেকে ৮.৫\nTDS: ১০০০ mg/L-এর কম\nআর্সেনিক: ০.০৫ mg/L-এর কম (WHO: ০.০১)\nকলিফর্ম জীবাণু: ০";
        internal const string SwTreat = "<b>ফোটানো</b> জীবাণু মারে, কিন্তু আর্সেনিক সরায় না। <b>ফিটকিরি</b> ঘোলা কণা জমিয়ে তলায় বসায়। <b>ক্লোরিন ট্যাবলেট</b> জীবাণু মারে। <b>আর্সেনিক ফিল্টার</b> (লোহার কণা মেশানো বালি) আর্সেনিক আটকায়।";
        internal const string SwDone = "পানির তিনটি প্রশ্ন শেষ! সব নমুনা পরীক্ষা করে কোনটা নিরাপদ নিজে মিলিয়ে দেখুন।";

        // ---- Compound formula renderer: "H2" -> "H<sub>2</sub>" -------
        internal static string F(string f)
        {
            // Builds the result in a single pass. An empty input returns "", and a null input
            // throws NullReferenceException at f.Length.
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < f.Length; i++)
            {
                char c = f[i];
                // At the first character prev is a space, which is neither a letter nor ')'. So a
                // leading coefficient, such as the 2 in "2H2O", stays full size.
                char prev = i > 0 ? f[i - 1] : ' ';
                // A digit is subscripted only when it follows a letter or ')'. So "H2SO4" becomes
                // "H<sub>2</sub>SO<sub>4</sub>" and "Ca(OH)2" becomes "Ca(OH)<sub>2</sub>". Signs
                // pass through, so "Ca2+" gives "Ca<sub>2</sub>+".
                bool sub = c >= '0' && c <= '9' && (char.IsLetter(prev) || prev == ')');
                // The inner loop takes the whole digit run, so "C12" gets a single <sub>12</sub>.
                // It stops one past the run. The i-- lets the outer i++ land on the first
                // non-digit; without it, that character would be dropped.
                if (sub) { b.Append("<sub>"); while (i < f.Length && f[i] >= '0' && f[i] <= '9') b.Append(f[i++]); b.Append("</sub>"); i--; }
                else b.Append(c);
            }
            return b.ToString();
        }

        // ---- Bengali digit + sign converter ------------------------
        internal static string Bn(int v) => Bn(v.ToString());
        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator even on comma locales. Bn passes
        /// '.' through unchanged.
        /// </summary>
        internal static string Bn(float v, string fmt) => Bn(v.ToString(fmt, CultureInfo.InvariantCulture));
        /// <summary>
        /// Characters other than ASCII digits and '-' are copied as they are, including '.', '+'
        /// and letters.
        /// </summary>
        internal static string Bn(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                // Bengali digits are consecutive in Unicode, starting at U+09E6. So adding the
                // digit's offset maps '7' to U+09ED. Likewise, Bn(-12) gives "−১২".
                if (c >= '0' && c <= '9') sb.Append((char)('\u09E6' + (c - '0')));
                else sb.Append(c == '-' ? '\u2212' : c);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Math.Round on a double rounds midpoints to even, and it runs before formatting. For
        /// 7.25: 72.5 rounds to 72, giving 7.2 and "৭.২". For 3 the result is "৩.০", because "0.0"
        /// pads the decimal.
        /// </summary>
        internal static string B1(float v) => Bn((float)Math.Round(v * 10d) / 10f, "0.0");
        /// <summary>
        /// Same method to two places. For 0.125: 12.5 rounds to 12, giving 0.12 and "০.১২".
        /// </summary>
        internal static string B2(float v) => Bn((float)Math.Round(v * 100d) / 100f, "0.00");
    }
}
