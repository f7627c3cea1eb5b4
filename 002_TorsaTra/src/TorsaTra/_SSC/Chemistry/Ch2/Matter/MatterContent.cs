/*
 * Holds the fixed Bengali text, numeric constants and lookup tables for five chemistry lessons
 * (states of matter, the cotton-plug diffusion test, diffusion versus effusion, latent heat and
 * sublimation), plus helpers that write numbers with Bengali digits. Each lesson's members share a
 * prefix (P, C, D, L, S) for its eyebrow, title, body, table, points, examples and quiz. Several
 * groups of arrays are parallel, so one index must pick matching entries across every array in a
 * group. The strings carry inline <b> and <sub> tags.
 */
using System.Globalization;
using System.Text;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
    /// <summary>
    /// All Bengali copy, labels, hints and quiz items used by the Matter module.
    /// </summary>
    static class MatterContent
    {
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";

        // -----------------------------------------------------------------
        // Part A  Kinetic Theory of Matter
        // -----------------------------------------------------------------

        internal const string PEyebrow = "পদার্থের কণা গতিতত্ত্ব";
        internal const string PTitle = "কণাগুলো সবসময় নড়ছে";
        internal const string PBody = "যার ভর আছে এবং জায়গা দখল করে তাই <b>পদার্থ</b>। পদার্থ অতি ক্ষুদ্র কণা দিয়ে তৈরি, কণাগুলো সবসময় গতিশীল। কণাগুলোর মধ্যে আকর্ষণ (<b>আন্তঃআণবিক শক্তি</b>) আর গতিশক্তির টানাটানিতেই ঠিক হয় পদার্থটি <b>কঠিন, তরল</b> নাকি <b>গ্যাস</b>। তাপ দিলে গতিশক্তি বাড়ে, অবস্থা বদলায়।";

        internal const string CEyebrow = "গ্রাহামের ব্যাপন সূত্র";
        internal const string CTitle = "হালকা গ্যাস আগে ছড়ায়";
        internal const string CBody = "একটি লম্বা কাচনলের এক মুখে <b>গাঢ় অ্যামোনিয়া দ্রবণে ভেজানো তুলা</b>, অন্য মুখে <b>গাঢ় হাইড্রোক্লোরিক এসিডে ভেজানো তুলা</b> দেওয়া হয়। দুই গ্যাস নলের ভেতর ব্যাপিত হয়ে যেখানে মেলে সেখানে <b>অ্যামোনিয়াম ক্লোরাইডের (NH<sub>4</sub>Cl) সাদা বলয়</b> তৈরি হয়।";
        /// <summary>
        /// Molar masses for Graham's law. The rate ratio is √(36.5/17) ≈ 1.465, so on a TubeCm =
        /// 100 tube the two gases meet about 100 × 1.465 / 2.465 ≈ 59.4 cm from the NH3 end, or
        /// about 40.6 cm from the HCl end. That matches the "near HCl" choice in CGuess.
        /// </summary>
        internal const float MassNH3 = 17f;
        internal const float MassHCl = 36.5f;
        internal const float TubeCm = 100f;

        internal const string DEyebrow = "গ্যাসের ধর্ম";
        internal const string DTitle = "ব্যাপন বনাম নিঃসরণ";
        internal const string DBody = "<b>ব্যাপন:</b> কোনো মাধ্যমে একটি পদার্থের কণা স্বতঃস্ফূর্তভাবে সব দিকে সমানভাবে ছড়িয়ে পড়া। <b>নিঃসরণ:</b> সরু ছিদ্রপথে গ্যাসের কণা উচ্চচাপ থেকে নিম্নচাপের দিকে বেরিয়ে আসা। দুই ক্ষেত্রেই হালকা গ্যাস দ্রুত, তাপমাত্রা বাড়লে হার বাড়ে।";

        internal const string LEyebrow = "অবস্থার পরিবর্তন ও তাপ";
        internal const string LTitle = "তাপ যাচ্ছে, তাপমাত্রা থেমে আছে";
        internal const string LBody = "বরফ গলার সময় বা পানি ফোটার সময় তাপ দিতে থাকলেও তাপমাত্রা বাড়ে না। এই তাপ কণাগুলোর আকর্ষণ ভাঙতে ব্যয় হয়, থার্মোমিটারে ধরা পড়ে না। একে বলে <b>সুপ্ততাপ</b>।";
        /// <summary>
        /// Units are grams, J per gram per °C for the three specific heats, and J per gram for the
        /// two latent heats, as in LRows. For 10 g taken from StartC to EndC the heat is: ice −20→0
        /// is 10 × 2.1 × 20 = 420 J; melting is 3360 J; water 0→100 is 4200 J; boiling is 22600 J;
        /// steam 100→110 is 200 J. The total is 30780 J.
        /// </summary>
        internal const float Grams = 10f;
        internal const float CIce = 2.1f;
        internal const float CWaterJ = 4.2f;
        internal const float CSteam = 2.0f;
        internal const float LFusion = 336f;
        internal const float LVapor = 2260f;
        /// <summary>
        /// The range −20 °C to 110 °C covers both flat stretches, at 0 °C and at 100 °C, with a
        /// heating segment before, between and after them.
        /// </summary>
        internal const float StartC = -20f;
        internal const float EndC = 110f;

        internal const string SEyebrow = "অবস্থার পরিবর্তন";
        internal const string STitle = "কঠিন থেকে সরাসরি বাষ্প";
        internal const string SBody = "কিছু কঠিন পদার্থ তাপ দিলে তরল না হয়ে <b>সরাসরি বাষ্পে</b> পরিণত হয়, আর ঠান্ডা করলে বাষ্প থেকে সরাসরি আবার কঠিন হয়। এ প্রক্রিয়াকে <b>ঊর্ধ্বপাতন</b> বলে। এর সাহায্যে NaCl ও NH<sub>4</sub>Cl-এর মিশ্রণ আলাদা করা যায়।";

        /// <summary>
        /// Formats the integer with the current culture's ToString(), then swaps the ASCII digits
        /// for Bengali ones.
        /// </summary>
        internal static string Bn(int v)
        {
            return Bn(v.ToString());
        }

        /// <summary>
        /// Copies the string char by char and replaces only '0'–'9'. Signs, decimal points, letters
        /// and any markup pass through as they are, so "36.5" becomes "৩৬.৫".
        /// </summary>
        internal static string Bn(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                // U+09E6 is the Unicode Bengali digit zero, and the ten Bengali digits follow it
                // in order. Adding (c − '0') therefore maps each ASCII digit to its Bengali form:
                // '7' gives 0x09E6 + 7 = 0x09ED, Bengali seven.
                sb.Append(c >= '0' && c <= '9' ? (char)(0x09E6 + (c - '0')) : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fixed-point formatting with the invariant culture keeps '.' as the decimal separator on
        /// any device locale before the digit swap. For example, Bn(36.5f, 1) gives "36.5" and then
        /// "৩৬.৫", and Bn(2f, 2) gives "২.০০".
        /// </summary>
        internal static string Bn(float v, int digits)
        {
            return Bn(v.ToString("F" + digits, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// PartObjects, PartLabels, PartTags, BarLabels and Hints each hold five entries in the
        /// same part order. Index 0 is states of matter, 1 the cotton-plug test, 2
        /// diffusion/effusion, 3 latent heat and 4 sublimation.
        /// </summary>
        internal static readonly string[] PartObjects = { "Matter and Its States", "Cotton Plug Test", "Diffusion and Effusion", "Latent Heat", "Sublimation" };
        internal static readonly string[] PartLabels = { "পদার্থ ও পদার্থের অবস্থা", "তুলা পরীক্ষা", "ব্যাপন এবং নিঃসরণ", "সুপ্ততাপ", "ঊর্ধ্বপাতন" };
        internal static readonly string[] PartTags = { "States of Matter", "Graham's Law", "Diffusion vs Effusion", "Latent Heat", "Sublimation" };
        internal static readonly string[] BarLabels = { "c`v_© I c`v‡_©i Ae¯’v", "Zzjv cixÿv", "e¨vcb Ges wbtmiY", "myßZvc", "EaŸ©cvZb" };
        /// <summary>
        /// LegacyRoots and LegacyCams have 25 entries each. They match except for the capital
        /// letter in "Idea" in the first entry, so an exact string comparison treats the two first
        /// entries as different.
        /// </summary>
        internal static readonly string[] LegacyRoots = { "The idea of Matter", "Diffusion", "DiffusionvsEffusion", "IceandFireMaster", "VanishingAct", "Alkane", "Alkene", "Alkyne", "Amine", "Diazonium Salt", "Alcohol", "Aldehyde", "Ketone", "Organic Acid", "Ethanoic Acid", "Cannizzaro Reaction", "Aldol Condensation Reaction", "Glycerine or Glycerol", "Phenol", "Use of Organic Compound", "Paracetamol", "Aspirin", "Detol", "Tri-nitrotoluene", "DDT" };
        internal static readonly string[] LegacyCams = { "The Idea of Matter", "Diffusion", "DiffusionvsEffusion", "IceandFireMaster", "VanishingAct", "Alkane", "Alkene", "Alkyne", "Amine", "Diazonium Salt", "Alcohol", "Aldehyde", "Ketone", "Organic Acid", "Ethanoic Acid", "Cannizzaro Reaction", "Aldol Condensation Reaction", "Glycerine or Glycerol", "Phenol", "Use of Organic Compound", "Paracetamol", "Aspirin", "Detol", "Tri-nitrotoluene", "DDT" };

        internal static readonly string[] Hints =
        {
            "ঘোরান · জুম করুন · তাপমাত্রা বদলে কণার নড়াচড়া দেখুন",
            "ঘোরান · জুম করুন · কোথায় সাদা বলয় হবে অনুমান করুন",
            "ঘোরান · জুম করুন · গ্যাস বদলে দেখুন কে আগে ছড়ায়",
            "ঘোরান · জুম করুন · তাপ দিন, গ্রাফের সমতল অংশ খেয়াল করুন",
            "ঘোরান · জুম করুন · পদার্থ বেছে গরম করুন",
        };

        /// <summary>
        /// The order is solid, liquid, gas, the same order as PHead columns 1–3.
        /// </summary>
        internal static readonly string[] StateName = { "কঠিন", "তরল", "গ্যাস" };

        internal static readonly string[] PHead =
        {
            "বৈশিষ্ট্য", "কঠিন", "তরল", "গ্যাস",
        };

        /// <summary>
        /// Each row has four cells that line up with PHead: a property name, then its value for
        /// solid, liquid and gas.
        /// </summary>
        internal static readonly string[][] PRows =
        {
            new[] { "আকার", "নির্দিষ্ট", "পাত্রের মতো", "নেই" },
            new[] { "আয়তন", "নির্দিষ্ট", "নির্দিষ্ট", "নেই" },
            new[] { "আকর্ষণ", "সবচেয়ে বেশি", "মাঝারি", "সবচেয়ে কম" },
            new[] { "গতিশক্তি", "সবচেয়ে কম", "মাঝারি", "সবচেয়ে বেশি" },
            new[] { "সংকোচন", "প্রায় অসম্ভব", "খুব কম", "সহজ" },
        };

        internal static readonly string[] PPoints =
        {
            "<b>কঠিন:</b> কণাগুলো খুব কাছাকাছি, নির্দিষ্ট জায়গায় থেকে শুধু কাঁপে।",
            "<b>তরল:</b> কণাগুলো কাছাকাছি কিন্তু একে অপরের পাশ দিয়ে গড়িয়ে চলতে পারে, তাই তরল প্রবাহিত হয়।",
            "<b>গ্যাস:</b> কণাগুলো অনেক দূরে দূরে, দ্রুত সব দিকে ছুটে বেড়ায় এবং পুরো পাত্র ভরে ফেলে।",
            "পানির গলনাংক <b>০°C</b>, স্ফুটনাংক <b>১০০°C</b> (১ বায়ুমণ্ডলীয় চাপে)।",
        };

        /// <summary>
        /// Example.icon is a plain integer and is not otherwise defined here.
        /// </summary>
        internal static readonly Example[] PExamples =
        {
            new Example { icon = 31, title = "চায়ের কাপে তিন অবস্থা", tag = "চারপাশে", body = "শরবতে বরফের টুকরা কঠিন, চা বা পানি তরল, আর গরম চা থেকে ওঠা বাষ্প গ্যাস। একই পানি তাপমাত্রা বদলালে তিন অবস্থাতেই থাকতে পারে, কারণ বদলায় শুধু কণার গতি ও দূরত্ব, কণা নিজে নয়।" },
        };

        /// <summary>
        /// ok is an index into opts. In every quiz item in this class the correct option is listed
        /// first, so ok = 0.
        /// </summary>
        internal static readonly Quiz[] PQuiz =
        {
            new Quiz { q = "কোন অবস্থায় কণার গতিশক্তি সবচেয়ে বেশি?", opts = new[] { "গ্যাস", "তরল", "কঠিন" }, ok = 0, why = "গ্যাসের কণা দূরে দূরে, আকর্ষণ সবচেয়ে কম, তাই সবচেয়ে দ্রুত ছোটে।" },
            new Quiz { q = "নির্দিষ্ট আয়তন আছে কিন্তু নির্দিষ্ট আকার নেই, কোনটি?", opts = new[] { "তরল", "কঠিন", "গ্যাস" }, ok = 0, why = "তরল যে পাত্রে রাখা হয় সেই পাত্রের আকার নেয়, কিন্তু আয়তন একই থাকে।" },
            new Quiz { q = "পদার্থে তাপ দিলে কণার কী হয়?", opts = new[] { "গতিশক্তি বাড়ে", "কণা বড় হয়ে যায়", "কণার ভর বাড়ে" }, ok = 0, why = "তাপশক্তি কণার গতিশক্তি বাড়ায়; কণার আকার বা ভর বদলায় না।" },
        };

        /// <summary>
        /// The three guesses run from the NH3 end to the HCl end of the tube. With MassNH3 and
        /// MassHCl the ring forms nearer HCl, so index 2 matches the constants.
        /// </summary>
        internal static readonly string[] CGuess =
        {
            "NH<sub>3</sub>-এর তুলার কাছে",
            "নলের ঠিক মাঝখানে",
            "HCl-এর তুলার কাছে",
        };

        internal static readonly string[] CPoints =
        {
            "<b>গ্রাহামের সূত্র:</b> স্থির তাপমাত্রা ও চাপে কোনো গ্যাসের ব্যাপন হার তার আণবিক ভরের (বা ঘনত্বের) বর্গমূলের ব্যস্তানুপাতিক: r ∝ 1/√M",
            "NH<sub>3</sub>-এর আণবিক ভর ১৭, HCl-এর ৩৬.৫। তাই NH<sub>3</sub> দ্রুত চলে এবং বেশি দূরত্ব অতিক্রম করে।",
            "NH<sub>3</sub> + HCl → NH<sub>4</sub>Cl (সাদা কঠিন)। বলয়টি তাই HCl-এর প্রান্তের কাছে তৈরি হয়।",
        };

        internal static readonly Example[] CExamples =
        {
            new Example { icon = 29, title = "রান্নাঘরের ঘ্রাণ", tag = "ব্যাপন", body = "রান্নাঘরে পোলাও চড়ালে কিছুক্ষণের মধ্যে পাশের ঘরেও ঘ্রাণ পৌঁছে যায়। ঘ্রাণের হালকা অণুগুলো বাতাসে ব্যাপিত হয়। ভারী অণুর ঘ্রাণ একটু দেরিতে ছড়ায়।" },
        };

        /// <summary>
        /// The third item relies on both rates rising by the same factor when heated. The ratio of
        /// distances, about 59.4 : 40.6 for this tube, stays the same, and only the time to meet
        /// gets shorter.
        /// </summary>
        internal static readonly Quiz[] CQuiz =
        {
            new Quiz { q = "কোন গ্যাসের ব্যাপন হার বেশি?", opts = new[] { "NH<sub>3</sub> (আণবিক ভর ১৭)", "HCl (আণবিক ভর ৩৬.৫)", "দুটির সমান" }, ok = 0, why = "আণবিক ভর যত কম, ব্যাপন হার তত বেশি। √(৩৬.৫/১৭) ≈ ১.৪৭, অর্থাৎ NH<sub>3</sub> প্রায় দেড় গুণ দ্রুত।" },
            new Quiz { q = "নলের ভেতরের সাদা বলয়টি কোন পদার্থ?", opts = new[] { "অ্যামোনিয়াম ক্লোরাইড (NH<sub>4</sub>Cl)", "পানি", "ক্লোরিন গ্যাস" }, ok = 0, why = "NH<sub>3</sub> ও HCl গ্যাস মিলে কঠিন NH<sub>4</sub>Cl তৈরি করে, যা সাদা ধোঁয়া বা বলয়ের মতো দেখায়।" },
            new Quiz { q = "নলটি গরম করলে বলয়ের অবস্থান কেমন হবে?", opts = new[] { "আগের জায়গাতেই, শুধু তাড়াতাড়ি তৈরি হবে", "মাঝখানে সরে যাবে", "NH<sub>3</sub>-এর দিকে সরে যাবে" }, ok = 0, why = "তাপে দুই গ্যাসই সমান অনুপাতে দ্রুত হয়, তাই দূরত্বের অনুপাত একই থাকে; শুধু সময় কমে।" },
        };

        /// <summary>
        /// Gas, GasName, GasMass and GasCol are parallel four-entry arrays. GasMass sets relative
        /// speeds by Graham's law: H2 against CO2 gives √(44/2) ≈ 4.69. GasCol holds six-digit hex
        /// colour strings with no leading '#'.
        /// </summary>
        internal static readonly string[] Gas = { "H<sub>2</sub>", "He", "O<sub>2</sub>", "CO<sub>2</sub>" };
        internal static readonly string[] GasName = { "হাইড্রোজেন", "হিলিয়াম", "অক্সিজেন", "কার্বন ডাই-অক্সাইড" };
        internal static readonly float[] GasMass = { 2f, 4f, 32f, 44f };
        internal static readonly string[] GasCol = { "74c0fc", "ffd43b", "ff8787", "adb5bd" };

        internal static readonly string[] DHead =
        {
            "বিষয়", "ব্যাপন", "নিঃসরণ",
        };

        /// <summary>
        /// Each row has three cells that line up with DHead: the aspect, then diffusion, then
        /// effusion.
        /// </summary>
        internal static readonly string[][] DRows =
        {
            new[] { "কোথায় ঘটে", "যেকোনো মাধ্যমে", "সরু ছিদ্র দিয়ে" },
            new[] { "চাপ", "চাপের পার্থক্য লাগে না", "উচ্চ থেকে নিম্নচাপে" },
            new[] { "অবস্থা", "কঠিন, তরল, গ্যাস সবেই", "শুধু গ্যাসে" },
            new[] { "উদাহরণ", "সুগন্ধি ছড়ানো", "বেলুন চুপসে যাওয়া" },
        };

        internal static readonly Example[] DExamples =
        {
            new Example { icon = 22, title = "হিলিয়াম বেলুন পরদিন চুপসে যায়", tag = "নিঃসরণ", body = "মেলায় কেনা হিলিয়াম বেলুন পরদিন ঝুলে পড়ে, কিন্তু মুখে ফোলানো বেলুন বেশিদিন টেকে। রাবারের অতি সূক্ষ্ম ছিদ্র দিয়ে হালকা হিলিয়াম (৪) বাতাসের অণুর চেয়ে অনেক দ্রুত বেরিয়ে যায়।" },
        };

        internal static readonly Quiz[] DQuiz =
        {
            new Quiz { q = "ঘরের এক কোণে সুগন্ধি স্প্রে করলে পুরো ঘরে ঘ্রাণ ছড়ায়। এটি কোনটি?", opts = new[] { "ব্যাপন", "নিঃসরণ", "ঊর্ধ্বপাতন" }, ok = 0, why = "সুগন্ধির অণু বাতাসের মাধ্যমে স্বতঃস্ফূর্তভাবে সব দিকে ছড়িয়ে পড়ে, এটাই ব্যাপন।" },
            new Quiz { q = "সাইকেলের চাকার ছোট ফুটো দিয়ে বাতাস বের হওয়া কোনটি?", opts = new[] { "নিঃসরণ", "ব্যাপন", "গলন" }, ok = 0, why = "সরু ছিদ্রপথে উচ্চচাপের ভেতর থেকে নিম্নচাপের বাইরে গ্যাস বেরিয়ে আসা হলো নিঃসরণ।" },
            new Quiz { q = "একই ছিদ্রের দুটি বেলুনে H<sub>2</sub> ও CO<sub>2</sub>। কোনটি আগে চুপসে যাবে?", opts = new[] { "H<sub>2</sub>", "CO<sub>2</sub>", "একসাথে" }, ok = 0, why = "H<sub>2</sub>-এর আণবিক ভর ২, CO<sub>2</sub>-এর ৪৪। √(৪৪/২) ≈ ৪.৭, তাই H<sub>2</sub> প্রায় ৪.৭ গুণ দ্রুত বের হয়।" },
        };

        internal static readonly string[] LHead =
        {
            "সুপ্ততাপ", "প্রতি গ্রামে", "কখন",
        };

        /// <summary>
        /// Each row lines up with LHead's three columns. The per-gram joule values are the same as
        /// the LFusion and LVapor constants.
        /// </summary>
        internal static readonly string[][] LRows =
        {
            new[] { "গলনের সুপ্ততাপ", "৩৩৬ J (৮০ ক্যালরি)", "বরফ → পানি, ০°C" },
            new[] { "বাষ্পীভবনের সুপ্ততাপ", "২২৬০ J (৫৪০ ক্যালরি)", "পানি → বাষ্প, ১০০°C" },
        };

        internal static readonly Example[] LExamples =
        {
            new Example { icon = 31, title = "ঘাম শুকালে শরীর ঠান্ডা লাগে", tag = "বাষ্পীভবন", body = "গরমে ঘাম শুকানোর সময় পানি বাষ্প হতে শরীর থেকে বাষ্পীভবনের সুপ্ততাপ নেয়, তাই শরীর ঠান্ডা লাগে। মাটির কলসির গায়ের সূক্ষ্ম ছিদ্র দিয়ে পানি বাষ্প হয় বলে কলসির পানিও ঠান্ডা থাকে।" },
            new Example { icon = 30, title = "ভাপে পোড়া বেশি মারাত্মক", tag = "সাবধান", body = "১০০°C পানির চেয়ে ১০০°C বাষ্পে পোড়া বেশি ক্ষতি করে। বাষ্প ত্বকে লেগে পানি হওয়ার সময় প্রতি গ্রামে আরও ২২৬০ জুল সুপ্ততাপ ছেড়ে দেয়।" },
        };

        /// <summary>
        /// With Grams = 10, the two flat stretches take 3360 J and 22600 J. That is a ratio of
        /// about 6.7, which the third item's explanation rounds to 7.
        /// </summary>
        internal static readonly Quiz[] LQuiz =
        {
            new Quiz { q = "বরফ গলার সময় থার্মোমিটারের পাঠ কেমন থাকে?", opts = new[] { "০°C-এ স্থির থাকে", "বাড়তে থাকে", "কমতে থাকে" }, ok = 0, why = "পুরো বরফ গলা না পর্যন্ত দেওয়া তাপ গলনের কাজে ব্যয় হয়, তাপমাত্রা ০°C-এ থেমে থাকে।" },
            new Quiz { q = "১ গ্রাম বরফকে ০°C-এ গলাতে কত তাপ লাগে?", opts = new[] { "৩৩৬ জুল", "৪.২ জুল", "২২৬০ জুল" }, ok = 0, why = "বরফের গলনের সুপ্ততাপ ৩৩৬ J/g (৮০ cal/g)। ৪.২ জুল হলো ১ গ্রাম পানির তাপমাত্রা ১°C বাড়াতে লাগে।" },
            new Quiz { q = "গ্রাফে কোন সমতল অংশটি সবচেয়ে লম্বা?", opts = new[] { "১০০°C (ফোটা)", "০°C (গলন)", "দুটি সমান" }, ok = 0, why = "বাষ্পীভবনের সুপ্ততাপ (২২৬০ J/g) গলনের (৩৩৬ J/g) প্রায় ৭ গুণ, তাই ফোটার সমতল অংশ অনেক লম্বা।" },
        };

        /// <summary>
        /// Solid, SolidF, Sublimes, SolidCol, VaporCol and SolidNote are parallel seven-entry
        /// arrays. Index 6 is the NaCl + NH4Cl mixture, the case that SSteps walks through.
        /// </summary>
        internal static readonly string[] Solid =
        {
            "অ্যামোনিয়াম ক্লোরাইড", "কর্পূর", "ন্যাপথালিন", "আয়োডিন", "খাবার লবণ", "চিনি", "NaCl + NH<sub>4</sub>Cl মিশ্রণ",
        };

        internal static readonly string[] SolidF = { "NH<sub>4</sub>Cl", "Camphor", "C<sub>10</sub>H<sub>8</sub>", "I<sub>2</sub>", "NaCl", "C<sub>12</sub>H<sub>22</sub>O<sub>11</sub>", "NaCl + NH<sub>4</sub>Cl" };
        /// <summary>
        /// True for indices 0–3 and for the mixture at 6. False for table salt (4) and sugar (5),
        /// whose SolidNote entries explain why they do not sublime.
        /// </summary>
        internal static readonly bool[] Sublimes = { true, true, true, true, false, false, true };
        internal static readonly string[] SolidCol = { "f8f9fa", "f1f3f5", "e9ecef", "5f3dc4", "dee2e6", "fff9db", "eef0f2" };
        internal static readonly string[] VaporCol = { "f8f9fa", "e9ecef", "e9ecef", "9c36b5", "", "", "f8f9fa" };

        /// <summary>
        /// Each note describes what heating that index's solid shows, and it agrees with the
        /// Sublimes flag at the same index.
        /// </summary>
        internal static readonly string[] SolidNote =
        {
            "সাদা বাষ্প উঠে ঠান্ডা ফানেলের গায়ে আবার সাদা কঠিন হয়ে জমছে। NH<sub>4</sub>Cl ঊর্ধ্বপাতিত হয়।",
            "কর্পূর গলে না, সরাসরি বাষ্প হয়। এজন্যই খোলা রাখলে কর্পূর ধীরে ধীরে উবে যায়।",
            "ন্যাপথালিন ঊর্ধ্বপাতিত হয়। আলমারিতে রাখা ন্যাপথালিন বল তাই ছোট হতে থাকে।",
            "বেগুনি বাষ্প! আয়োডিনও ঊর্ধ্বপাতিত হয় এবং ঠান্ডা ফানেলে কালচে-বেগুনি কেলাস জমে।",
            "খাবার লবণ এই তাপে কিছুই হয় না; এর গলনাংক ৮০১°C। লবণ ঊর্ধ্বপাতিত হয় না।",
            "চিনি গলে বাদামি হয়ে যাচ্ছে (ক্যারামেল)। এটি ঊর্ধ্বপাতন নয়, চিনি আগে তরল হয়।",
            "মিশ্রণের NH<sub>4</sub>Cl অংশ বাষ্প হয়ে ঠান্ডা ফানেলে জমছে, ডিশে শুধু NaCl থেকে যাচ্ছে। ঊর্ধ্বপাতন দিয়ে দুটি আলাদা হলো!",
        };

        /// <summary>
        /// The steps are in the order they are carried out, for separating the mixture by subliming
        /// NH4Cl onto the cool funnel.
        /// </summary>
        internal static readonly string[] SSteps =
        {
            "NaCl ও NH<sub>4</sub>Cl-এর মিশ্রণ চায়না ডিশে নিন।",
            "ডিশের ওপর একটি ফানেল উল্টো করে বসান, ফানেলের নলে তুলা গুঁজে দিন।",
            "ধীরে তাপ দিন। NH<sub>4</sub>Cl বাষ্প হয়ে ঠান্ডা ফানেলের গায়ে কঠিন হয়ে জমবে।",
            "ডিশে শুধু NaCl থেকে যাবে। এভাবে দুটি পদার্থ আলাদা হলো।",
        };

        internal static readonly Example[] SExamples =
        {
            new Example { icon = 29, title = "ড্রাই আইসের ধোঁয়া", tag = "ঊর্ধ্বপাতন", body = "অনুষ্ঠানের মঞ্চে যে সাদা ধোঁয়া মেঝেতে গড়িয়ে চলে, তা অনেক সময় কঠিন CO<sub>2</sub> বা ড্রাই আইস থেকে আসে। ড্রাই আইস গলে না, সরাসরি গ্যাস হয়; ঠান্ডা গ্যাসে বাতাসের জলীয় বাষ্প জমে ধোঁয়ার মতো দেখায়।" },
        };

        internal static readonly Quiz[] SQuiz =
        {
            new Quiz { q = "নিচের কোনটি ঊর্ধ্বপাতিত হয় না?", opts = new[] { "খাবার লবণ", "কর্পূর", "ন্যাপথালিন" }, ok = 0, why = "কর্পূর আর ন্যাপথালিন সরাসরি বাষ্প হয়, খাবার লবণ হয় না।" },
            new Quiz { q = "NaCl ও NH<sub>4</sub>Cl-এর মিশ্রণ আলাদা করার সহজ উপায় কোনটি?", opts = new[] { "ঊর্ধ্বপাতন", "পরিস্রাবণ", "চুম্বক দিয়ে" }, ok = 0, why = "দুটিই পানিতে দ্রবণীয়, তাই ছাঁকনিতে আলাদা হবে না। গরম করলে শুধু NH<sub>4</sub>Cl ঊর্ধ্বপাতিত হয়।" },
            new Quiz { q = "ঊর্ধ্বপাতনে কঠিন পদার্থের কী হয়?", opts = new[] { "তরল না হয়ে সরাসরি বাষ্প হয়", "আগে গলে তরল হয়", "পানিতে দ্রবীভূত হয়" }, ok = 0, why = "ঊর্ধ্বপাতনে তরল অবস্থা এড়িয়ে কঠিন থেকে সরাসরি বাষ্প হয়।" },
        };

        /// <summary>
        /// A value type holding one real-life example card: an integer icon, a title, a short tag
        /// and a body text that may contain markup.
        /// </summary>
        internal struct Example
        {
            public int icon;
            public string title;
            public string tag;
            public string body;
        }

        /// <summary>
        /// A value type holding one multiple-choice item. q is the question and opts the choices;
        /// ok must be a valid index into opts. why gives the reasoning behind the correct choice.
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
