/*
 * Holds the Bengali text for a six-part chemistry chapter as constants and arrays, plus a few
 * formatting helpers that keep no state. Each part uses short name prefixes and supplies a
 * heading, a body, equations, key points, one Example and three Quiz entries. The label, object,
 * tag and hint arrays at the top have six entries each, one per part in the same order. Content
 * strings contain inline <b>, <sub> and <sup> tags as literal text. The helpers turn ASCII digits
 * into Bengali digits, print rounded numbers with trailing zeros trimmed, and wrap the atom counts
 * of a plain formula such as H2SO4 in <sub> tags.
 */
using System;
using System.Globalization;
using System.Text;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Chemistry.Ch12.Life
{
    /// <summary>
    /// Chapter 12 content data: six parts of daily life chemistry (Domestic Chemistry,
    /// Food Preservation, Saponification, Cleansing Action, Bleaching, Agriculture), each with
    /// titles, body text, equations, points, examples and quizzes, plus helpers for Bengali
    /// digits and subscripted formulas.
    /// </summary>
    internal static class LifeContent
    {
        internal const string ChapterTitle = "আমাদের জীবনে রসায়ন";

        // --------------------------- Part 1 : Domestic Chemistry --------------
        internal const string BEyebrow = "গৃহস্থালির রসায়ন";
        internal const string BTitle = "রান্নাঘরের রাসায়নিক";
        internal const string BBody = "সমুদ্রের পানিতে প্রচুর <b>সোডিয়াম ক্লোরাইড (NaCl)</b> দ্রবীভূত থাকে। উপকূলে জোয়ারের পানি আটকে রেখে রোদে শুকালে লবণ জমে, একে <b>সল্ট হারভেস্টিং</b> বলে। আর বেকিং সোডা (NaHCO<sub>3</sub>) ও টারটারিক এসিডের মিশ্রণ <b>বেকিং পাউডার</b> তাপে CO<sub>2</sub> গ্যাস ছাড়ে, তাতেই কেক ফুলে ওঠে।";
        /// <summary>
        /// Coefficients are plain text and atom counts sit in &lt;sub&gt; tags. This is the same
        /// form that F and Term below produce from a plain formula.
        /// </summary>
        internal const string BEq = "2NaHCO<sub>3</sub> + C<sub>4</sub>H<sub>6</sub>O<sub>6</sub> → C<sub>4</sub>H<sub>4</sub>Na<sub>2</sub>O<sub>6</sub> + 2CO<sub>2</sub> + 2H<sub>2</sub>O";
        /// <summary>
        /// PartLabels, PartObjects, PartTags and Hints are parallel arrays: index 0 to 5 means the
        /// same part in each. Adding, removing or reordering a part means changing all four
        /// together. BarLabels is derived from PartLabels and follows it automatically.
        /// </summary>
        internal static readonly string[] PartLabels = { "লবণ ও বেকিং পাউডার", "খাদ্য সংরক্ষণ", "সাবান তৈরি", "সাবান ও ডিটারজেন্ট", "ব্লিচিং ও ক্লিনার", "কৃষিতে রসায়ন" };
        /// <summary>
        /// English names, one per part, lined up by index with the Bengali PartLabels entries.
        /// </summary>
        internal static readonly string[] PartObjects = { "Salt and Baking Powder", "Vinegar and Preservation", "Soap Making", "Soap and Detergent", "Bleaching and Cleaners", "Agriculture Chemistry" };
        internal static readonly string[] PartTags = { "Domestic Chemistry", "Food Preservation", "Saponification", "Cleansing Action", "Bleaching", "Agriculture" };
        /// <summary>
        /// Every hint opens with the same two dot-separated phrases and ends with an action for its
        /// own part. Entry n must stay aligned with PartLabels[n].
        /// </summary>
        internal static readonly string[] Hints = { "ঘোরান · জুম করুন · রোদ বাড়িয়ে লবণ জমান, ওভেনে কেক ফোলান", "ঘোরান · জুম করুন · দিন বাড়িয়ে আচারের অবস্থা দেখুন", "ঘোরান · জুম করুন · ধাপে ধাপে সাবান বানান", "ঘোরান · জুম করুন · সাবান দিয়ে তেলের দাগ তুলুন", "ঘোরান · জুম করুন · ক্লিনার বেছে দাগ বা জীবাণু দূর করুন", "ঘোরান · জুম করুন · মাটির pH ঠিক করে গাছ বাঁচান" };

        /// <summary>
        /// The two interaction modes of part 1. BAgent below offers three choices, and its last
        /// entry is the option with no agent.
        /// </summary>
        internal static readonly string[] BModes = { "লবণ চাষ", "কেক ফোলানো" };
        internal static readonly string[] BAgent = { "বেকিং পাউডার", "ইস্ট", "কিছুই না" };
        /// <summary>
        /// Four key points for part 1. The second holds a two-step reaction written with the same
        /// inline subscript tags as the equations.
        /// </summary>
        internal static readonly string[] BPoints =
        {
            "সল্ট হারভেস্টিং-এর লবণে বালু মিশে থাকে; পানিতে গুলে ছেঁকে নিয়ে আবার তাপ দিলে পরিষ্কার লবণ পাওয়া যায়।",
            "<b>বেকিং সোডা প্রস্তুতি:</b> CO<sub>2</sub> + NH<sub>3</sub> + H<sub>2</sub>O → NH<sub>4</sub>HCO<sub>3</sub>; NH<sub>4</sub>HCO<sub>3</sub> + NaCl → NaHCO<sub>3</sub> + NH<sub>4</sub>Cl।",
            "<b>ইস্ট</b> একটি ছত্রাক; চিনির দ্রবণে শ্বসনের সময় CO<sub>2</sub> ছেড়ে পাউরুটি ফোলায়, ওভেনের তাপে ইস্ট মারা যায়।",
            "NaCl শরীরের Na<sup>+</sup> ঘাটতি পূরণ করে; ডায়রিয়ায় স্যালাইনে এবং শিল্পে NaOH তৈরিতে ব্যবহৃত হয়।"
        };

        /// <summary>
        /// One real-life example card. icon is a plain integer (26 to 31 in this file) whose
        /// meaning is not defined here. title, tag and body are display text, and body may contain
        /// inline tags.
        /// </summary>
        internal struct Example
        {
            public int icon;
            public string title;
            public string tag;
            public string body;
        }

        /// <summary>
        /// One multiple-choice question. opts holds the answer choices, and ok is the zero-based
        /// index of the correct choice in opts, so ok must stay below opts.Length. why holds the
        /// explanation text and may contain inline tags.
        /// </summary>
        internal struct Quiz
        {
            public string q;
            public string[] opts;
            public int ok;
            public string why;
        }

        /// <summary>
        /// Every Example array in this file holds exactly one entry.
        /// </summary>
        internal static readonly Example[] BExamples =
        {
            new Example { icon = 31, title = "কক্সবাজারের লবণ মাঠ", tag = "দেশে", body = "কক্সবাজার ও মহেশখালীর লবণচাষিরা জমির চারপাশে বাঁধ দিয়ে জোয়ারের পানি আটকে রাখেন। শীতের রোদে কয়েক দিনেই পানি উড়ে গিয়ে সাদা লবণ জমে।" }
        };

        /// <summary>
        /// Each Quiz array in this file has three questions with three options each, and their ok
        /// values run 0, 1, 2 in order. The correct answer therefore sits in a different position
        /// for each question. Reordering a question's opts requires updating its ok.
        /// </summary>
        internal static readonly Quiz[] BQuiz =
        {
            new Quiz { q = "বেকিং সোডার রাসায়নিক নাম কী?", opts = new[] { "সোডিয়াম হাইড্রোজেন কার্বনেট", "সোডিয়াম কার্বনেট", "সোডিয়াম ক্লোরাইড" }, ok = 0, why = "বেকিং সোডা হলো NaHCO<sub>3</sub>, অর্থাৎ সোডিয়াম হাইড্রোজেন কার্বনেট বা সোডিয়াম বাই-কার্বনেট।" },
            new Quiz { q = "কেক ফুলে ওঠে কোন গ্যাসের কারণে?", opts = new[] { "অক্সিজেন", "কার্বন ডাই-অক্সাইড", "হাইড্রোজেন" }, ok = 1, why = "বেকিং পাউডার তাপে CO<sub>2</sub> ছাড়ে; গ্যাসের বুদবুদ ময়দার মিশ্রণকে ফুলিয়ে তোলে।" },
            new Quiz { q = "সল্ট হারভেস্টিং-এ লবণ জমে কীভাবে?", opts = new[] { "পানি জমে বরফ হয়ে", "তড়িৎ বিশ্লেষণে", "রোদে পানি বাষ্প হয়ে উড়ে গিয়ে" }, ok = 2, why = "সূর্যের তাপে পানি বাষ্পীভূত হয়, দ্রবীভূত লবণ পড়ে থাকে।" }
        };

        // --------------------------- Part 2 : Food Preservation ----------------
        internal const string VEyebrow = "খাদ্য সংরক্ষণ";
        internal const string VTitle = "ভিনেগার: আচারের পাহারাদার";
        internal const string VBody = "ইথানয়িক এসিডের ৪-১০% জলীয় দ্রবণ <b>ভিনেগার</b>। ২৫-৩৫°C-এ ইথানলে অ্যাসিটোব্যাকটর ব্যাকটেরিয়া ও অক্সিজেন দিলে ভিনেগার তৈরি হয়। যে রাসায়নিক খাদ্যে ব্যাকটেরিয়া জন্মাতে দেয় না অথচ শরীরের ক্ষতি করে না, তাকে <b>অনুমোদিত ফুড প্রিজারভেটিভ</b> বলে।";
        internal const string VEq = "CH<sub>3</sub>CH<sub>2</sub>OH + O<sub>2</sub> → CH<sub>3</sub>COOH + H<sub>2</sub>O (অ্যাসিটোব্যাকটর)";

        /// <summary>
        /// Part 2 names its mode array with a P prefix rather than the V prefix its other texts
        /// use. It holds two modes, like BModes.
        /// </summary>
        internal static readonly string[] PModes = { "আচারে ভিনেগার", "প্রিজারভেটিভ বাছাই" };

        /// <summary>
        /// One candidate preservative. ok is true for an approved food preservative and false for a
        /// banned one, and why explains the verdict.
        /// </summary>
        internal struct Preservative
        {
            public string name;
            public string why;
            public bool ok;
        }

        /// <summary>
        /// Six entries, four approved and two not, deliberately interleaved. Code that counts or
        /// filters them should go by ok, not by position.
        /// </summary>
        internal static readonly Preservative[] Preservatives =
        {
            new Preservative { name = "ভিনেগার", ok = true, why = "ইথানয়িক এসিডের H<sup>+</sup> ব্যাকটেরিয়া ধ্বংস করে; শরীরে গেলেও ক্ষতি নেই।" },
            new Preservative { name = "সোডিয়াম বেনজোয়েট", ok = true, why = "বিশ্বস্বাস্থ্য সংস্থা অনুমোদিত খাদ্য সংরক্ষক।" },
            new Preservative { name = "লবণের দ্রবণ", ok = true, why = "লবণ ব্যাকটেরিয়ার কোষ থেকে পানি টেনে নেয়, তাই পচন ধরে না।" },
            new Preservative { name = "ফরমালিন", ok = false, why = "ফরমালিন বিষাক্ত, মানুষের মৃত্যুরও কারণ হতে পারে; খাদ্যে নিষিদ্ধ, শুধু গবেষণাগারে মৃতদেহ সংরক্ষণে।" },
            new Preservative { name = "ক্যালসিয়াম কার্বাইড", ok = false, why = "পানির সাথে বিক্রিয়ায় অ্যাসিটিলিন তৈরি করে কাঁচা ফল পাকায়; শরীরের জন্য ক্ষতিকর।" },
            new Preservative { name = "চিনির দ্রবণ", ok = true, why = "ঘন চিনির দ্রবণে ব্যাকটেরিয়া বাঁচতে পারে না; জ্যাম-জেলিতে ব্যবহৃত হয়।" }
        };

        internal static readonly string[] VPoints =
        {
            "বরফ, খাদ্য লবণ, ভিনেগার দিয়ে কৃষিদ্রব্য সংরক্ষণ করা হয়; টমেটো ও কাঁচা আম কৌটায় রাখতে ভিনেগার দেওয়া হয়।",
            "অনুমোদিত: সোডিয়াম বেনজোয়েট, বেনজোয়িক এসিড, ভিনেগার, লবণ ও চিনির দ্রবণ।",
            "অননুমোদিত: ফরমালিন, ইথিলিন, অ্যাসিটিলিন; এগুলো শরীরের ক্ষতি করে।",
            "কোমল পানীয়তে উচ্চ চাপে CO<sub>2</sub> দ্রবীভূত থাকে; পানির সাথে কার্বনিক এসিড (H<sub>2</sub>CO<sub>3</sub>) তৈরি করে।"
        };

        internal static readonly Example[] VExamples = { new Example { icon = 26, title = "নানির আমের আচার", tag = "ঘরে", body = "আচারে ভিনেগার, লবণ আর তেল দেওয়া হয় বলে তা মাসের পর মাস ভালো থাকে। ভিনেগার না দিলে কয়েক দিনেই উপরে ছত্রাক জন্মায়।" } };
        internal static readonly Quiz[] VQuiz =
        {
            new Quiz { q = "ভিনেগারে কোন এসিড থাকে?", opts = new[] { "ইথানয়িক এসিড", "সালফিউরিক এসিড", "সাইট্রিক এসিড" }, ok = 0, why = "ইথানয়িক (অ্যাসিটিক) এসিডের ৪-১০% জলীয় দ্রবণই ভিনেগার।" },
            new Quiz { q = "কোনটি অননুমোদিত খাদ্য সংরক্ষক?", opts = new[] { "সোডিয়াম বেনজোয়েট", "ফরমালিন", "লবণ" }, ok = 1, why = "ফরমালিন বিষাক্ত, খাদ্যে ব্যবহার নিষিদ্ধ।" },
            new Quiz { q = "কার্বাইড দিয়ে আম পাকানো আসলে কোন গ্যাস দিয়ে পাকানো?", opts = new[] { "অক্সিজেন", "মিথেন", "অ্যাসিটিলিন" }, ok = 2, why = "CaC<sub>2</sub> + 2H<sub>2</sub>O → C<sub>2</sub>H<sub>2</sub> + Ca(OH)<sub>2</sub>; অ্যাসিটিলিন ফল পাকায়।" }
        };

        // --------------------------- Part 3 : Soap Making ---------------------
        internal const string MEyebrow = "সাবানায়ন";
        internal const string MTitle = "তেল + ক্ষার = সাবান";
        internal const string MBody = "উচ্চতর ফ্যাটি এসিডের সোডিয়াম বা পটাশিয়াম লবণই <b>সাবান</b>, যেমন সোডিয়াম স্টিয়ারেট C<sub>17</sub>H<sub>35</sub>COONa। তেল বা চর্বির সাথে NaOH বা KOH-এর বিক্রিয়ায় সাবান ও গ্লিসারিন তৈরির প্রক্রিয়াকে <b>সাবানায়ন (Saponification)</b> বলে।";
        internal const string MEq = "তেল বা চর্বি + NaOH → সাবান (R-COONa) + গ্লিসারিন";

        /// <summary>
        /// The five steps of the soap-making procedure in order. SStepNote holds one note per step
        /// at the same index, so both arrays must keep five entries in the same order.
        /// </summary>
        internal static readonly string[] SSteps =
        {
            "পোর্সেলিন বাটিতে ৫ মি.লি. নারকেল তেল নিন",
            "৩০ মি.লি. সোডিয়াম হাইড্রক্সাইড দ্রবণ দিন",
            "স্টিম বাথে ৩০ মিনিট ফুটান, নাড়তে থাকুন",
            "ঠান্ডা করে ৫০ মি.লি. সম্পৃক্ত NaCl দ্রবণ দিন",
            "পরদিন ছেঁকে সাবান আলাদা করুন"
        };

        /// <summary>
        /// Entry n explains step n of SSteps. Entry 1 is the safety warning that matches adding the
        /// sodium hydroxide solution.
        /// </summary>
        internal static readonly string[] SStepNote =
        {
            "তেল বা চর্বি হলো উচ্চতর ফ্যাটি এসিড ও গ্লিসারিনের এস্টার।",
            "সাবধান! গরম NaOH তীব্র ক্ষয়কারক; হাতে বা চোখে যেন না লাগে।",
            "তেল আর ক্ষার বিক্রিয়া করে আঠালো সাবান ও গ্লিসারিন তৈরি হচ্ছে: এটাই সাবানায়ন।",
            "NaCl-এর কারণে গ্লিসারিন নিচে থাকে, সাবানের অণু একত্র হয়ে উপরে ভেসে ওঠে (সোপ কেক)।",
            "ছাঁকনিতে থেকে গেল সাবান; শুকিয়ে ছাঁচে ঢাললেই সাবানের বার।"
        };

        /// <summary>
        /// Four key points for part 3. Together they contrast toilet and laundry soap and state
        /// that finished soap is alkaline.
        /// </summary>
        internal static readonly string[] MPoints =
        {
            "<b>প্রসাধনী সাবান:</b> ত্বক পরিষ্কারে; ক্ষার ও অপদ্রব্য কম, সুগন্ধি থাকে।",
            "<b>লন্ড্রি সাবান:</b> কাপড় কাচতে; ক্ষার তুলনামূলক বেশি থাকে।",
            "সাবানে তেল বেশি থেকে গেলে ফেনা হয় না; ক্ষার বেশি থাকলে ত্বকের ক্ষতি হয়, তাই সঠিক অনুপাত জরুরি।",
            "তৈরি সাবানের pH ৭-এর বেশি, অর্থাৎ ক্ষারীয়।"
        };

        internal static readonly Example[] MExamples = { new Example { icon = 29, title = "গ্লিসারিন সাবান", tag = "বাজারে", body = "সাবান তৈরির সময় পাওয়া গ্লিসারিন ত্বক নরম রাখে। শীতকালে বাজারের 'গ্লিসারিন সাবান'-এ তাই গ্লিসারিন বেশি রেখে দেওয়া হয়।" } };
        internal static readonly Quiz[] MQuiz =
        {
            new Quiz { q = "সাবান তৈরির পর NaCl দেওয়া হয় কেন?", opts = new[] { "সাবানকে গ্লিসারিন থেকে আলাদা করতে", "সুগন্ধ বাড়াতে", "রং দিতে" }, ok = 0, why = "NaCl দিলে গ্লিসারিন নিচে থাকে, সাবান একত্র হয়ে উপরে ভেসে ওঠে।" },
            new Quiz { q = "সাবানায়নে কোনটি উপজাত হিসেবে পাওয়া যায়?", opts = new[] { "ইথানল", "গ্লিসারিন", "ভিনেগার" }, ok = 1, why = "তেল বা চর্বি + ক্ষার → সাবান + গ্লিসারিন।" },
            new Quiz { q = "সোডিয়াম স্টিয়ারেটের সংকেত কোনটি?", opts = new[] { "C<sub>17</sub>H<sub>35</sub>COOK", "C<sub>12</sub>H<sub>25</sub>SO<sub>4</sub>Na", "C<sub>17</sub>H<sub>35</sub>COONa" }, ok = 2, why = "স্টিয়ারিক এসিডের সোডিয়াম লবণ C<sub>17</sub>H<sub>35</sub>COONa।" }
        };
        // --------------------------- Part 4 : Soap and Detergent ---------------
        internal const string CEyebrow = "পরিষ্কারকরণ কৌশল";
        internal const string CTitle = "এক মাথা পানিতে, এক মাথা তেলে";
        internal const string CBody = "সাবান ও ডিটারজেন্টের অণু লম্বা কার্বন শিকলের। পানিতে এরা ঋণাত্মক আয়ন হয়, যার <b>চার্জযুক্ত মাথা পানি আকর্ষী (হাইড্রোফিলিক)</b> আর <b>লম্বা লেজ পানি বিকর্ষী (হাইড্রোফোবিক)</b>। লেজ তেলে ঢুকে যায়, মাথা পানির দিকে থাকে; ঘষলে তেলের কণা চার্জের বলয়ে ঢাকা পড়ে কাপড় থেকে উঠে আসে।";
        /// <summary>
        /// Two-way choices for part 4. CCleaner (soap or detergent) and CWater (soft or hard
        /// tube-well water) give four combinations, and CPoints and CQuiz state how they differ.
        /// </summary>
        internal static readonly string[] CCleaner = { "সাবান", "ডিটারজেন্ট" };
        internal static readonly string[] CWater = { "নরম পানি", "খর পানি (টিউবওয়েল)" };
        internal static readonly string[] CPoints =
        {
            "সাবান খর পানিতে ভালো কাজ করে না, ডিটারজেন্ট খর পানিতেও ভালো কাজ করে।",
            "ডিটারজেন্ট দীর্ঘ শিকলবিশিষ্ট বেনজিন সালফোনিক এসিডের সোডিয়াম লবণ, যেমন সোডিয়াম লরাইল সালফেট C<sub>12</sub>H<sub>25</sub>SO<sub>4</sub>Na।",
            "অতিরিক্ত সাবান পানির দ্রবীভূত অক্সিজেন কমায়; ডিটারজেন্টের ট্রাইসোডিয়াম ফসফেট শৈবাল বাড়িয়ে মাছ মারে।",
            "ত্বকের pH ৪.৮-৫.৫; প্রসাধনীর pH এর সাথে মিল না থাকলে ত্বকের স্বাভাবিক অম্লত্ব নষ্ট হয়।"
        };
        internal static readonly Example[] CExamples = { new Example { icon = 29, title = "টিউবওয়েলের পানিতে কাপড় কাচা", tag = "ঘরে", body = "টিউবওয়েলের খর পানিতে Ca<sup>2+</sup> ও Mg<sup>2+</sup> আয়ন থাকে, যা সাবানের সাথে মিশে গাদ তৈরি করে; ফেনা হয় না। তাই এমন পানিতে ডিটারজেন্ট দিয়ে কাচলে কাপড় বেশি পরিষ্কার হয়।" } };
        internal static readonly Quiz[] CQuiz =
        {
            new Quiz { q = "সাবানের অণুর কোন অংশ তেলে দ্রবীভূত হয়?", opts = new[] { "লম্বা কার্বন শিকল (লেজ)", "চার্জযুক্ত মাথা", "সোডিয়াম আয়ন" }, ok = 0, why = "হাইড্রোফোবিক লেজ তেলে ঢোকে; চার্জযুক্ত মাথা পানির দিকে থাকে।" },
            new Quiz { q = "খর পানিতে কোনটি বেশি ভালো কাজ করে?", opts = new[] { "সাবান", "ডিটারজেন্ট", "দুটোই সমান" }, ok = 1, why = "ডিটারজেন্ট খর পানির Ca<sup>2+</sup>, Mg<sup>2+</sup>-এর সাথে গাদ তৈরি করে না।" },
            new Quiz { q = "ত্বকের স্বাভাবিক pH কত?", opts = new[] { "৭-৮", "৯-১০", "৪.৮-৫.৫" }, ok = 2, why = "ত্বক মৃদু অম্লীয় (pH ৪.৮-৫.৫), যা জীবাণুর আক্রমণ ঠেকায়।" }
        };

        // --------------------------- Part 5 : Bleaching and Cleaners ----------
        internal const string KEyebrow = "পরিষ্কার-পরিচ্ছন্নতায় রসায়ন";
        internal const string KTitle = "জায়মান অক্সিজেনের কারসাজি";
        internal const string KBody = "অনেক পরিষ্কারক সদ্য তৈরি অস্থায়ী অক্সিজেন পরমাণু বা <b>জায়মান অক্সিজেন [O]</b> (nascent oxygen) তৈরি করে, যা O<sub>2</sub> অণু হওয়ার আগেই রঙিন পদার্থকে বর্ণহীন করে আর জীবাণুকে ধ্বংস করে। এজন্য ব্লিচিং পাউডারকে <b>বিরঞ্জক</b> বলা হয়।";
        /// <summary>
        /// KCleaner, KTarget, KEq and KWhy each hold three entries aligned by index. KEq[n] and
        /// KWhy[n] describe cleaner KCleaner[n], and KTarget[n] is the stain or dirt that cleaner
        /// suits.
        /// </summary>
        internal static readonly string[] KCleaner = { "ব্লিচিং পাউডার", "টয়লেট ক্লিনার", "গ্লাস ক্লিনার" };
        internal static readonly string[] KTarget = { "কাপড়ে কালির দাগ", "বেসিনে জীবাণু", "কাচে তেল-চর্বির ময়লা" };
        /// <summary>
        /// Unlike the other parts, part 5 keeps its equations in an array with one per cleaner. The
        /// third entry is a sentence rather than an equation.
        /// </summary>
        internal static readonly string[] KEq =
        {
            "Ca(OCl)Cl + H<sub>2</sub>O → CaCl<sub>2</sub> + HOCl; HOCl → HCl + [O]; রঙিন পদার্থ + [O] → বর্ণহীন পদার্থ",
            "NaOCl + H<sub>2</sub>O → NaOH + HOCl; HOCl → HCl + [O]; জীবাণু + [O] → মৃত জীবাণু",
            "NH<sub>4</sub>OH কাচের তেল-চর্বির সাথে বিক্রিয়া করে, আর আইসোপ্রোপাইল অ্যালকোহল জৈব ময়লা দ্রবীভূত করে"
        };
        internal static readonly string[] KWhy =
        {
            "ব্লিচিং পাউডার (ক্যালসিয়াম ক্লোরো হাইপোক্লোরাইট) পানিতে HOCl দেয়; HOCl ভেঙে জায়মান অক্সিজেন [O] রঙিন দাগকে বর্ণহীন করে।",
            "টয়লেট ক্লিনারের মূল উপাদান HCl, সাথে NaOCl; জায়মান অক্সিজেন জীবাণু ধ্বংস করে আর রঙিন ময়লা দূর করে।",
            "গ্লাস ক্লিনারে অ্যামোনিয়াম হাইড্রক্সাইড ও আইসোপ্রোপাইল অ্যালকোহল; কাচের মূল উপাদান সিলিকেটের সাথে বিক্রিয়া করে না, শুধু ময়লা তোলে।"
        };
        /// <summary>
        /// Key points for part 5: preparing bleaching powder, washing soda, a mask warning for
        /// glass cleaner, and chlorinating water.
        /// </summary>
        internal static readonly string[] KPoints =
        {
            "<b>ব্লিচিং পাউডার প্রস্তুতি:</b> ৪০°C-এ কঠিন Ca(OH)<sub>2</sub>-এ ক্লোরিন চালনা: Ca(OH)<sub>2</sub> + Cl<sub>2</sub> → Ca(OCl)Cl + H<sub>2</sub>O।",
            "<b>কাপড় কাচা সোডা:</b> Na<sub>2</sub>CO<sub>3</sub>·10H<sub>2</sub>O; 2NaOH + CO<sub>2</sub> → Na<sub>2</sub>CO<sub>3</sub> + H<sub>2</sub>O।",
            "গ্লাস ক্লিনার ব্যবহারের সময় মাস্ক পরুন; অ্যামোনিয়া গ্যাস নাকে-মুখে যেতে পারে।",
            "পানিতে ব্লিচিং পাউডার দিয়ে ছেঁকে নিলে পানি জীবাণুমুক্ত হয় (ক্লোরিনেশন)।"
        };
        internal static readonly Example[] KExamples = { new Example { icon = 31, title = "বন্যার পর পানি বিশুদ্ধকরণ", tag = "দুর্যোগে", body = "বন্যার পর টিউবওয়েল ডুবে গেলে কূপ বা পুকুরের পানিতে সামান্য ব্লিচিং পাউডার দিয়ে কিছুক্ষণ রেখে দেওয়া হয়। জায়মান অক্সিজেন জীবাণু মেরে পানি পানযোগ্য করে।" } };
        internal static readonly Quiz[] KQuiz =
        {
            new Quiz { q = "কোনটি রঙিন পদার্থকে বর্ণহীন করে?", opts = new[] { "Ca(OCl)Cl", "NaOH", "CH<sub>3</sub>COOH" }, ok = 0, why = "ব্লিচিং পাউডার Ca(OCl)Cl পানির সাথে HOCl দেয়, যা জায়মান অক্সিজেন ছাড়ে।" },
            new Quiz { q = "জায়মান অক্সিজেনকে কীভাবে লেখা হয়?", opts = new[] { "O<sub>2</sub>", "[O]", "O<sub>3</sub>" }, ok = 1, why = "তৃতীয় বন্ধনীর মধ্যে O লিখে সদ্য তৈরি অস্থায়ী অক্সিজেন পরমাণু বোঝানো হয়।" },
            new Quiz { q = "টয়লেট ক্লিনারের মূল উপাদান কী?", opts = new[] { "অ্যামোনিয়া", "ইথানল", "হাইড্রোক্লোরিক এসিড" }, ok = 2, why = "টয়লেট ক্লিনারের মূল উপাদান HCl, সাথে সোডিয়াম হাইপোক্লোরাইট।" }
        };

        // --------------------------- Part 6 : Agriculture Chemistry -----------
        internal const string AEyebrow = "কৃষি ও শিল্পে রসায়ন";
        internal const string ATitle = "মাটির pH ঠিক থাকলে ফসল ভালো";
        internal const string ABody = "মাটিতে H<sup>+</sup> বেড়ে গেলে মাটি <b>অম্লীয়</b> হয়; তখন <b>চুনাপাথর</b> দিয়ে অম্লত্ব কমানো হয়। মাটিতে ক্ষার বেড়ে গেলে <b>অ্যামোনিয়াম সালফেট</b> দিয়ে ক্ষারের পরিমাণ কমানো হয়। আর <b>ইউরিয়া</b> সার থেকে গাছ প্রয়োজনীয় নাইট্রোজেন পায়, কারণ উদ্ভিদ বাতাস থেকে সরাসরি N<sub>2</sub> নিতে পারে না।";
        /// <summary>
        /// ASoil and ASoilPh pair by index: the acidic soil starts at pH 4.5 and the alkaline soil
        /// at 9.0, either side of neutral 7 on the standard pH scale.
        /// </summary>
        internal static readonly string[] ASoil = { "অম্লীয় মাটি", "ক্ষারীয় মাটি" };
        internal static readonly float[] ASoilPh = { 4.5f, 9.0f };
        /// <summary>
        /// AAdd and AAddEq pair by index. Limestone lowers acidity and ammonium sulfate lowers
        /// alkalinity, matching the two ASoil cases, while urea supplies nitrogen rather than
        /// correcting pH.
        /// </summary>
        internal static readonly string[] AAdd = { "চুনাপাথর (CaCO<sub>3</sub>)", "অ্যামোনিয়াম সালফেট", "ইউরিয়া সার" };
        internal static readonly string[] AAddEq =
        {
            "CaCO<sub>3</sub> + 2H<sup>+</sup> → Ca<sup>2+</sup> + CO<sub>2</sub> + H<sub>2</sub>O (মাটির অম্লত্ব কমে)",
            "(NH<sub>4</sub>)<sub>2</sub>SO<sub>4</sub> মাটির ক্ষারের সাথে বিক্রিয়া করে ক্ষারত্ব কমায়; গাছ N ও S পায়",
            "NH<sub>2</sub>-CO-NH<sub>2</sub> + 3H<sub>2</sub>O → 2NH<sub>4</sub><sup>+</sup> + 2OH<sup>-</sup> + CO<sub>2</sub> (ইউরিয়েজ এনজাইম); গাছ NH<sub>4</sub><sup>+</sup> শোষণ করে"
        };
        internal static readonly string[] APoints =
        {
            "<b>ইউরিয়া প্রস্তুতি:</b> CO<sub>2</sub> + 2NH<sub>3</sub> → NH<sub>2</sub>COONH<sub>4</sub> → NH<sub>2</sub>-CO-NH<sub>2</sub> + H<sub>2</sub>O (উচ্চ চাপ, ১৩০-১৫০°C)।",
            "<b>হেবার পদ্ধতি:</b> N<sub>2</sub> ও H<sub>2</sub> ১:৩ অনুপাতে, Fe প্রভাবক, ২০০-২৫০ atm, ৪৫০-৫৫০°C-এ উভমুখী বিক্রিয়ায় NH<sub>3</sub> তৈরি হয়, সাথে ৯২ kJ তাপ।",
            "সুনামগঞ্জ ও সেন্টমার্টিনে প্রচুর চুনাপাথর পাওয়া যায়; সিমেন্ট তৈরির প্রধান কাঁচামালও এটি।",
            "চামড়া, রং ও কীটনাশক শিল্পের বর্জ্যে Cr, Pb, Hg, Cd-এর মতো ভারী ধাতু থাকে, যা ফসলের মাধ্যমে আমাদের কিডনি ও লিভারের ক্ষতি করে।"
        };
        internal static readonly Example[] AExamples = { new Example { icon = 28, title = "চা বাগানের মাটি", tag = "দেশে", body = "সিলেটের চা বাগানের মাটি স্বভাবতই অম্লীয়, যা চা গাছের জন্য ভালো। কিন্তু ধান বা সবজির জমি বেশি অম্লীয় হয়ে গেলে কৃষকেরা জমিতে চুন ছিটিয়ে দেন।" } };
        internal static readonly Quiz[] AQuiz =
        {
            new Quiz { q = "হেবার পদ্ধতিতে নাইট্রোজেন ও হাইড্রোজেনের অনুপাত কত?", opts = new[] { "১ : ৩", "১ : ২", "৩ : ১" }, ok = 0, why = "N<sub>2</sub> + 3H<sub>2</sub>: এক ভাগ নাইট্রোজেনের সাথে তিন ভাগ হাইড্রোজেন।" },
            new Quiz { q = "জমিতে ইউরিয়া দিলে উদ্ভিদ কোন আয়ন শোষণ করে?", opts = new[] { "OH<sup>-</sup>", "NH<sub>4</sub><sup>+</sup>", "Cl<sup>-</sup>" }, ok = 1, why = "ইউরিয়েজ এনজাইমে ইউরিয়া ভেঙে NH<sub>4</sub><sup>+</sup> হয়, উদ্ভিদ তা শোষণ করে।" },
            new Quiz { q = "অম্লীয় মাটির অম্লত্ব কমাতে কী দেওয়া হয়?", opts = new[] { "অ্যামোনিয়াম সালফেট", "লবণ", "চুনাপাথর" }, ok = 2, why = "CaCO<sub>3</sub> মাটির H<sup>+</sup>-এর সাথে বিক্রিয়া করে অম্লত্ব কমায়।" }
        };
        // --------------------------- shared ------------------------------------
        internal static readonly string[] LegacyRoots = { "Math Problems", "Mole Concept", "Solution Concentration", "Composition and Formula", "Equation and Mole", "Limiting Reactant", "Percentage Yield" };
        /// <summary>
        /// Seven English names in each array. Each entry here is the LegacyRoots entry at the same
        /// index with " Cam" appended. They do not line up with the six chapter parts.
        /// </summary>
        internal static readonly string[] LegacyCams = { "Math Problems Cam", "Mole Concept Cam", "Solution Concentration Cam", "Composition and Formula Cam", "Equation and Mole Cam", "Limiting Reactant Cam", "Percentage Yield Cam" };
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";

        /// <summary>
        /// Builds a new array on every access rather than caching one. It runs each PartLabels
        /// entry through MultiLangText.Process, keeping the order and the length of six.
        /// </summary>
        internal static string[] BarLabels
        {
            get { return Array.ConvertAll(PartLabels, s => MultiLangText.Process(s)); }
        }

        // ----- Bengali digits (digits convert; Bengali letters pass through) -----
        internal static string Bn(int v)
        {
            // Invariant culture gives plain ASCII digits with no group separators and a leading
            // '-' for negatives. For example, -12 becomes "-12" and then "-১২".
            return Bn(v.ToString(CultureInfo.InvariantCulture));
        }

        internal static string Bn(string s)
        {
            StringBuilder sb = new StringBuilder();
            // Only ASCII '0' to '9' change. Every other character, including '.', '-', letters and
            // any tag text, is copied unchanged, and an empty string gives an empty result.
            foreach (char c in s)
            {
                // Bengali digits are contiguous from '০', so adding the offset c - '0' picks the
                // matching digit. For example, '7' is 7 past '0' and maps to '৭'.
                sb.Append(c >= '0' && c <= '9' ? (char)('০' + (c - '0')) : c);
            }
            return sb.ToString();
        }

        internal static string Bn(float v, int digits)
        {
            // "F" plus digits fixes the number of decimal places, and invariant culture keeps '.'
            // as the separator. For example, Bn(4.5f, 2) gives "4.50" and then "৪.৫০". Unlike Num,
            // this keeps trailing zeros.
            return Bn(v.ToString("F" + digits, CultureInfo.InvariantCulture));
        }

        // Rounded number with trailing zeros trimmed, in Bengali digits.
        internal static string Num(double v, int digits = 2)
        {
            // Math.Round defaults to rounding halves to even, so Num(2.5, 0) gives "2" and not
            // "3". The "F" format then pads to exactly digits decimals before trimming.
            string s = Math.Round(v, digits).ToString("F" + digits, CultureInfo.InvariantCulture);
            // Zeros are trimmed only when a decimal point exists. With digits = 0, "10" has no
            // point, and trimming would wrongly give "1". For example, 3.10 becomes "3.10" and
            // then "3.1", and 3.0 becomes "3.00", then "3.", then "3".
            if (s.Contains(".")) s = s.TrimEnd('0').TrimEnd('.');
            // A small negative value that rounds to zero, such as -0.001, can print as "-0.00" and
            // trim to "-0". This step shows it as "0".
            if (s == "-0") s = "0";
            return Bn(s);
        }
        /// <summary>
        /// Scans a plain formula once and wraps each run of digits that follows a letter or ')' in
        /// &lt;sub&gt; tags. It returns ASCII digits and does not convert to Bengali.
        /// </summary>
        internal static string F(string f)
        {
            StringBuilder sb = new StringBuilder();
            // Tracks whether a <sub> has been written without its closing tag. A tag is opened
            // only just before a digit and closed before the next non-digit or at the end.
            bool open = false;
            for (int i = 0; i < f.Length; i++)
            {
                char c = f[i];
                bool digit = c >= '0' && c <= '9';
                // For the first character, prev is a space, so a leading coefficient such as the 2
                // in "2H2O" is never subscripted.
                char prev = i > 0 ? f[i - 1] : ' ';
                // char.IsLetter accepts any Unicode letter. A digit after any other symbol stays
                // plain, so in "Na2CO3·10H2O" the 10 after '·' remains a coefficient.
                if (digit && !open && (char.IsLetter(prev) || prev == ')'))
                {
                    sb.Append("<sub>");
                    open = true;
                }
                // The close check runs after the open check, so a digit that just opened a tag is
                // not closed at once. This keeps multi-digit counts such as the 12 in "C12H25"
                // inside one tag.
                if (open && !digit)
                {
                    sb.Append("</sub>");
                    open = false;
                }
                sb.Append(c);
            }
            // Closes a count that ends the string. For example, "H2SO4" becomes
            // "H<sub>2</sub>SO<sub>4</sub>".
            if (open) sb.Append("</sub>");
            return sb.ToString();
        }
        internal static string Term(int c, string f)
        {
            // A coefficient of 1 is omitted, and any other value is printed as is, including 0 or
            // negatives. It is prepended outside F, so it is never subscripted. For example,
            // Term(2, "H2O") gives "2H<sub>2</sub>O" and Term(1, "O2") gives "O<sub>2</sub>".
            return (c == 1 ? "" : c.ToString(CultureInfo.InvariantCulture)) + F(f);
        }
    }
}
