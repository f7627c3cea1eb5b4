/*
 * Holds all the text and fixed data for the six chapter 1 concept parts, plus helpers that turn
 * ASCII digits into Bengali digits for numbers shown on screen. Data is grouped by part, and most
 * groups are sets of arrays read in parallel, where the same index in each array describes one
 * item, so their lengths and order must stay in step. Quiz items, example cards and bottles are
 * small structs, and page headings are constants whose prefix letter matches the data group they
 * belong with. Everything is static and set up once, when the class is first used.
 */
using System;

namespace TorsaTra._SSC.Chemistry.Ch1.Concept
{
    /// <summary>Text and data for the chapter 1 concept lesson pages.</summary>
    internal static class ConceptContent
    {
        // Bengali numbers for any stat that gets shown on screen.
        // What: replaces an ASCII int or float with its Bengali digit form.
        // Input(s): int / float value.
        // Returns: the Bengali-numbered string for that value.
        internal static string Bn(int v) { return Bn(v.ToString()); }
        /// <summary>
        /// Walks the string one char at a time and shifts each ASCII digit into the Bengali digit
        /// block that starts at U+09E6, so '0' becomes '০' and '7' becomes '৭'. Any other char,
        /// such as '.', '-' or a letter, is copied unchanged. Example: "25.5" gives "২৫.৫". An
        /// empty string returns empty, and a null string throws when foreach reads it.
        /// </summary>
        internal static string Bn(string s)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in s)
                sb.Append(c >= '0' && c <= '9' ? (char)('\u09E6' + (c - '0')) : c);
            return sb.ToString();
        }
        /// <summary>
        /// Formats with "F" plus digits under the invariant culture, so the decimal separator is
        /// always '.' whatever the device locale, then converts the digits. Example: Bn(3.14159f,
        /// 2) formats "3.14" and returns "৩.১৪".
        /// </summary>
        internal static string Bn(float v, int digits)
        {
            return Bn(v.ToString("F" + digits, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The part arrays from here to Hints all hold six entries in the same part order: mango,
        /// stomach acid, furnace, ammonium chloride, lab safety, hazard signs. Adding, removing or
        /// reordering a part means making the same change in every one of them. readonly fixes only
        /// the array reference, so code can still overwrite elements.
        /// </summary>
        internal static readonly string[] PartObjects = { "Mango Ripening", "Stomach Acidity", "Alchemist Furnace", "Ammonium Chloride in Water", "Laboratory Safety", "Hazard Signs" };
        internal static readonly string[] PartLabels = { "আম পাকার বিজ্ঞান", "পেটের এসিডিটি কমানো", "আলকেমিস্টের জাদুর চুল্লি", "বিকারে অ্যামোনিয়াম ক্লোরাইড মেশানো", "ল্যাবরেটরি নিরাপত্তা ও সতর্কতা", "হ্যাজার্ড সাইন চেনা ও বোতলে বসানো" };
        internal static readonly string[] PartTags = { "Ripening Chemistry", "Acidity & Antacid", "Alchemy to Chemistry", "Research Process", "Lab Safety", "Hazard Symbols" };
        /// <summary>
        /// Stored exactly as given. Edit these only as whole entries, keeping six of them in the
        /// part order.
        /// </summary>
        internal static readonly string[] BarLabels = {
            "Avg cvKvi weÁvb",
            "†c‡Ui GwmwWwU Kgv‡bv",
            "Avj‡Kwg‡÷i Rv`yi Pzwjø",
            "weKv‡i A¨v‡gvwbqvg †K¬vivBW †gkv‡bv",
            "j¨ve‡iUwi wbivcËv I mZK©Zv",
            "n¨vRvW© mvBb †Pbv Ges †evZ‡ji Mv‡q emv‡bv",
        };
        /// <summary>
        /// LegacyRoots and LegacyCams are used as they stand. Their position, not their wording,
        /// ties each entry to a part.
        /// </summary>
        internal static readonly string[] LegacyRoots = { "Mango", "Stomach", "Bronze", "Freezing", "LabSafety", "WarningSigns" };
        internal static readonly string[] LegacyCams = { "Intro to Chemistry", "Isomerism", "Optical Isomerism", "Freezing", "LabSafety", "WarningSigns" };
        /// <summary>
        /// Each hint lists actions separated by " · ". The last action is the one specific to that
        /// part's interaction.
        /// </summary>
        internal static readonly string[] Hints = {
            "ঘোরান · জুম করুন · দিন বাড়িয়ে আমের রং আর স্বাদ বদলাতে দেখুন",
            "ঘোরান · জুম করুন · ট্যাবলেট দিয়ে pH মিটার দেখুন",
            "ঘোরান · জুম করুন · দুটি ধাতু বেছে চুল্লি গরম করুন",
            "ঘোরান · জুম করুন · ধাপে ধাপে গবেষণা শেষ করুন",
            "ঘোরান · জুম করুন · সব নিরাপত্তা সরঞ্জাম পরিয়ে দিন",
            "ঘোরান · জুম করুন · বোতলের জন্য সঠিক চিহ্ন বাছুন",
        };

        /// <summary>
        /// The first header names a property, and the second and third give the raw and ripe mango
        /// values, so every row in MRows needs exactly three cells.
        /// </summary>
        internal static readonly string[] MHead = { "বৈশিষ্ট্য", "কাঁচা আম", "পাকা আম" };
        internal static readonly string[][] MRows = {
            new[] { "রং",         "সবুজ (ক্লোরোফিল)",                  "হলুদ (ক্যারোটিনয়েড)" },
            new[] { "স্বাদ",       "টক (ম্যালিক, সাকসিনিক এসিড)",       "মিষ্টি (গ্লুকোজ, ফ্রুক্টোজ)" },
            new[] { "শ্বেতসার",     "বেশি",                              "ভেঙে চিনি হয়" },
            new[] { "গঠন",         "শক্ত",                              "নরম (কোষপ্রাচীর ভাঙে)" },
        };
        /// <summary>
        /// Bullet text for the mango part. Like most text here, it carries inline &lt;b&gt; tags,
        /// so any edit must keep each opening tag closed.
        /// </summary>
        internal static readonly string[] MPoints = {
            "<b>ইথিলিন</b> নামের একটি গ্যাসীয় হরমোন আম পাকার সংকেত দেয়। পাকা আম থেকে ইথিলিন বের হয়, তাই পাকা আমের পাশে কাঁচা আম তাড়াতাড়ি পাকে।",
            "সবুজ <b>ক্লোরোফিল</b> ভেঙে যায়, তখন আগে থেকে থাকা হলুদ-কমলা <b>ক্যারোটিনয়েড</b> দেখা যায়।",
            "<b>শ্বেতসার</b> ভেঙে <b>গ্লুকোজ ও ফ্রুক্টোজ</b> হয়, আর <b>জৈব এসিড</b> কমে যায়। তাই টক আম মিষ্টি হয়।",
        };
        internal static readonly Example[] MExamples = {
            new Example { icon = 26, title = "কার্বাইড দিয়ে পাকানো আম", tag = "সাবধান", body = "কিছু ব্যবসায়ী ক্যালসিয়াম কার্বাইড দিয়ে আম পাকান। এটি আর্দ্রতায় অ্যাসিটিলিন গ্যাস তৈরি করে, আমের খোসা দ্রুত হলুদ করে কিন্তু ভেতরটা ঠিকমতো পাকে না। এটি স্বাস্থ্যের জন্য ক্ষতিকর। রসায়ন জানলে আমরা এমন প্রতারণা চিনতে পারি।" },
        };
        /// <summary>
        /// In each Quiz, ok is the index into opts of the correct answer. Every quiz in this class
        /// uses ok = 0, so the correct option is always listed first. If the options are reordered
        /// here, ok must follow the correct one.
        /// </summary>
        internal static readonly Quiz[] MQuiz = {
            new Quiz { q = "কাঁচা আম খেতে টক লাগে কেন?", opts = new[] { "এতে ম্যালিক, সাকসিনিক এসিডের মতো জৈব এসিড থাকে", "এতে প্রচুর চিনি থাকে", "এতে লবণ থাকে" }, ok = 0, why = "কাঁচা আমে জৈব এসিড বেশি থাকে। পাকার সময় এসিড কমে যায়।" },
            new Quiz { q = "পাকা আম মিষ্টি হয় কেন?", opts = new[] { "শ্বেতসার ভেঙে গ্লুকোজ ও ফ্রুক্টোজ তৈরি হয়", "আমের পানি শুকিয়ে যায়", "রোদ থেকে চিনি আসে" }, ok = 0, why = "শ্বেতসার (স্টার্চ) ভেঙে মিষ্টি চিনি তৈরি হয়। এটি একটি রাসায়নিক পরিবর্তন।" },
            new Quiz { q = "আমের রং সবুজ থেকে হলুদ হয় কেন?", opts = new[] { "ক্লোরোফিল ভেঙে গিয়ে ক্যারোটিনয়েড দেখা যায়", "আম রোদে পুড়ে যায়", "ইথিলিন হলুদ রঙের গ্যাস" }, ok = 0, why = "সবুজ ক্লোরোফিল ভাঙলে নিচে থাকা হলুদ-কমলা ক্যারোটিনয়েড স্পষ্ট হয়। ইথিলিন বর্ণহীন গ্যাস।" },
            new Quiz { q = "কোন গ্যাস আম পাকার সংকেত দেয়?", opts = new[] { "ইথিলিন", "অক্সিজেন", "নাইট্রোজেন" }, ok = 0, why = "ইথিলিন একটি উদ্ভিদ হরমোন। পাকা ফল থেকে বের হয়ে পাশের ফলকেও পাকায়।" },
        };

        /// <summary>
        /// AntName, AntFormula, AntEq, AntPower and AntNote are read in parallel: three antacids
        /// each, in the order magnesium hydroxide, aluminium hydroxide, sodium bicarbonate.
        /// </summary>
        internal static readonly string[] AntName = { "ম্যাগনেসিয়াম হাইড্রোক্সাইড", "অ্যালুমিনিয়াম হাইড্রোক্সাইড", "সোডিয়াম বাইকার্বোনেট" };
        internal static readonly string[] AntFormula = { "Mg(OH)<sub>2</sub>", "Al(OH)<sub>3</sub>", "NaHCO<sub>3</sub>" };
        internal static readonly string[] AntEq = { "Mg(OH)<sub>2</sub> + 2HCl → MgCl<sub>2</sub> + 2H<sub>2</sub>O", "Al(OH)<sub>3</sub> + 3HCl → AlCl<sub>3</sub> + 3H<sub>2</sub>O", "NaHCO<sub>3</sub> + HCl → NaCl + H<sub>2</sub>O + CO<sub>2</sub>" };
        /// <summary>
        /// The number of HCl that one unit of each antacid neutralises, taken from the HCl
        /// coefficient in the matching AntEq equation. 2HCl for Mg(OH)2 gives 2, 3HCl for Al(OH)3
        /// gives 3, and one HCl for NaHCO3 gives 1. If an equation changes, check this value and
        /// the matching AntNote line as well.
        /// </summary>
        internal static readonly int[] AntPower = { 2, 3, 1 };
        internal static readonly string[] AntNote = { "প্রতি অণু ২টি HCl প্রশমিত করে।", "প্রতি অণু ৩টি HCl প্রশমিত করে।", "CO<sub>2</sub> গ্যাস তৈরি হয়, তাই ঢেকুর ওঠে।" };
        internal static readonly string[] AHead = { "এন্টাসিড", "বিক্রিয়া" };
        internal static readonly Example[] AExamples = {
            new Example { icon = 8, title = "পিঁপড়া কামড়ালে চুন", tag = "প্রশমন", body = "পিঁপড়ার কামড়ে ফরমিক এসিড ঢোকে, তাই জ্বালা করে। গ্রামে অনেকে সেখানে চুন (ক্ষারক) লাগান। এসিড আর ক্ষারক মিলে প্রশমিত হয়, জ্বালাও কমে। পেটের এন্টাসিডও একই নিয়মে কাজ করে।" },
        };
        /// <summary>
        /// The first question blanks out the product of the first AntEq equation, so it must still
        /// agree with that equation if the equation is edited.
        /// </summary>
        internal static readonly Quiz[] AQuiz = {
            new Quiz { q = "Mg(OH)<sub>2</sub> + 2HCl → <b>?</b> + 2H<sub>2</sub>O", opts = new[] { "MgCl<sub>2</sub>", "MgO", "Mg" }, ok = 0, why = "এসিড আর ক্ষারক মিলে লবণ (MgCl<sub>2</sub>) ও পানি তৈরি করে। একে প্রশমন বিক্রিয়া বলে।" },
            new Quiz { q = "এন্টাসিড কোন ধরনের পদার্থ?", opts = new[] { "ক্ষারক", "এসিড", "নিষ্ক্রিয় গ্যাস" }, ok = 0, why = "এন্টাসিড ক্ষারক, তাই পাকস্থলীর বাড়তি এসিডকে প্রশমিত করে।" },
            new Quiz { q = "খুব বেশি এন্টাসিড খেলে কী হতে পারে?", opts = new[] { "পাকস্থলীর এসিড খুব কমে যায়, হজমে সমস্যা হয়", "এসিডিটি আরও বেড়ে যায়", "কিছুই হয় না" }, ok = 0, why = "হজমের জন্য কিছু HCl দরকার। এজন্য ওষুধ চিকিৎসকের পরামর্শ মেনে খেতে হয়।" },
        };

        /// <summary>
        /// Metals, MetalName and MetalMelt are parallel four-entry arrays in the order copper, tin,
        /// zinc, lead.
        /// </summary>
        internal static readonly string[] Metals = { "Cu", "Sn", "Zn", "Pb" };
        internal static readonly string[] MetalName = { "কপার (তামা)", "টিন", "জিংক (দস্তা)", "লেড (সীসা)" };
        /// <summary>
        /// Whole-number values close to each metal's melting point in °C. Copper, at 1085, is far
        /// above the others, and tin, at 232, is the lowest.
        /// </summary>
        internal static readonly int[] MetalMelt = { 1085, 232, 420, 327 };
        internal static readonly string[] LHead = { "সংকর ধাতু", "উপাদান", "ব্যবহার" };
        /// <summary>
        /// Each row has three cells to match LHead: the alloy, its metals written with the symbols
        /// from Metals, and its uses.
        /// </summary>
        internal static readonly string[][] LRows = {
            new[] { "ব্রোঞ্জ", "Cu + Sn", "মূর্তি, পদক, ঘণ্টা" },
            new[] { "কাঁসা", "Cu + বেশি Sn", "থালা-বাসন" },
            new[] { "পিতল", "Cu + Zn", "কলসি, বাদ্যযন্ত্র" },
        };
        internal static readonly string[] LPoints = {
            "<b>জাবির ইবনে হাইয়ান</b> (৮ম শতক) পরীক্ষানির্ভর রসায়নের সূচনা করেন।",
            "<b>অ্যান্টনি ল্যাভয়সিয়ে</b>কে (১৮ শতক) আধুনিক রসায়নের জনক বলা হয়।",
            "মৌলিক পদার্থ সাধারণ রাসায়নিক বিক্রিয়ায় অন্য মৌলে পরিণত হয় না, তাই সীসা থেকে সোনা বানানো যায়নি।",
        };
        internal static readonly Example[] LExamples = {
            new Example { icon = 28, title = "ধামরাইয়ের কাঁসা শিল্প", tag = "সংকর ধাতু", body = "কাঁসা হলো কপারের সাথে বেশি পরিমাণ টিন মেশানো এক ধরনের ব্রোঞ্জ। ঢাকার ধামরাইয়ে কারিগররা চুল্লিতে ধাতু গলিয়ে কাঁসার থালা, বাটি, মূর্তি বানান। ছাঁচে ঢালার এই কাজ আলকেমিস্টদের চুল্লির মতোই।" },
        };
        internal static readonly Quiz[] LQuiz = {
            new Quiz { q = "কপারের সাথে কোন ধাতু গলিয়ে ব্রোঞ্জ তৈরি হয়?", opts = new[] { "টিন (Sn)", "জিংক (Zn)", "লেড (Pb)" }, ok = 0, why = "ব্রোঞ্জ = কপার + টিন। কপার + জিংক হলো পিতল।" },
            new Quiz { q = "আধুনিক রসায়নের জনক কে?", opts = new[] { "অ্যান্টনি ল্যাভয়সিয়ে", "জাবির ইবনে হাইয়ান", "জন ডাল্টন" }, ok = 0, why = "ল্যাভয়সিয়ে আধুনিক রসায়নের জনক। জাবির ইবনে হাইয়ান প্রাচীন রসায়নের পথিকৃৎ।" },
            new Quiz { q = "আলকেমিস্টরা সীসা থেকে সোনা বানাতে পারেননি কেন?", opts = new[] { "রাসায়নিক বিক্রিয়ায় এক মৌল অন্য মৌলে পরিণত হয় না", "চুল্লি যথেষ্ট গরম ছিল না", "সীসা গলে না" }, ok = 0, why = "সীসা আর সোনা দুটিই মৌল। গলানো বা মেশানো দিয়ে এক মৌল অন্য মৌল হয় না।" },
        };

        /// <summary>
        /// Steps and StepBody are parallel six-entry arrays. Each StepBody entry opens with its
        /// step name in bold, so renaming a step means editing both arrays.
        /// </summary>
        internal static readonly string[] Steps = { "বিষয়বস্তু নির্ধারণ", "পূর্বজ্ঞান ও অনুমান", "কাজের পরিকল্পনা", "পরীক্ষণ", "তথ্য সংগ্রহ ও বিশ্লেষণ", "সিদ্ধান্ত গ্রহণ" };
        internal static readonly string[] StepBody = {
            "<b>বিষয়বস্তু নির্ধারণ:</b> পানিতে NH<sub>4</sub>Cl দ্রবীভূত করলে তাপমাত্রার কী পরিবর্তন হয়?",
            "<b>পূর্বজ্ঞান ও অনুমান:</b> কিছু পদার্থ পানিতে দিলে গরম হয় (যেমন চুন)। NH<sub>4</sub>Cl-এ কী হবে, আগে অনুমান করুন।",
            "<b>কাজের পরিকল্পনা:</b> কোন কোন জিনিস লাগবে তা ঠিক করুন।",
            "<b>পরীক্ষণ:</b> প্রতিবার ৫ গ্রাম করে NH<sub>4</sub>Cl দিন, কাচদণ্ডে নেড়ে দ্রবীভূত করুন, তাপমাত্রা মাপুন।",
            "<b>তথ্য সংগ্রহ ও বিশ্লেষণ:</b> টেবিলের তথ্য দেখে প্রবণতা খুঁজুন।",
            "<b>সিদ্ধান্ত গ্রহণ:</b> কেন এমন হলো তা ব্যাখ্যা করুন এবং অনুমানের সাথে মিলিয়ে দেখুন।",
        };
        /// <summary>
        /// Kit and KitNeeded are parallel eight-entry arrays. The first six items are marked needed
        /// for the ammonium chloride experiment, and the last two, the Bunsen burner and the
        /// magnet, are marked not needed.
        /// </summary>
        internal static readonly string[] Kit = { "বিকার", "পানি", "অ্যামোনিয়াম ক্লোরাইড", "থার্মোমিটার", "কাচদণ্ড", "ব্যালেন্স", "বুনসেন বার্নার", "চুম্বক" };
        internal static readonly bool[] KitNeeded = { true, true, true, true, true, true, false, false };
        /// <summary>
        /// Grams and Temps form a results table read in parallel: 0 g at 25 °C, 5 g at 20, 10 g at
        /// 15, and 15 g at 10. Each 5 g added lowers the temperature by 5 °C.
        /// </summary>
        internal static readonly int[] Grams = { 0, 5, 10, 15 };
        internal static readonly int[] Temps = { 25, 20, 15, 10 };
        /// <summary>
        /// Prediction choices. Index 1, the temperature falling, is the only one the Temps data
        /// bears out.
        /// </summary>
        internal static readonly string[] Guess = { "তাপমাত্রা বাড়বে", "তাপমাত্রা কমবে", "তাপমাত্রা একই থাকবে" };

        /// <summary>
        /// The first explanation quotes the table values: 25 °C at 0 g, 10 °C at 15 g, and 5 °C per
        /// 5 g. Update it whenever Grams or Temps change.
        /// </summary>
        internal static readonly Quiz[] RAnalyse = {
            new Quiz { q = "টেবিল দেখে বলুন: NH<sub>4</sub>Cl যত বেশি দ্রবীভূত হয়, তাপমাত্রা কী হয়?", opts = new[] { "কমে", "বাড়ে", "একই থাকে" }, ok = 0, why = "০ গ্রামে ২৫°C থেকে ১৫ গ্রামে ১০°C। প্রতি ৫ গ্রামে ৫°C কমেছে।" },
            new Quiz { q = "সিদ্ধান্ত: তাপমাত্রা কমল কেন?", opts = new[] { "NH<sub>4</sub>Cl পানি থেকে তাপ শোষণ করে দ্রবীভূত হয়", "NH<sub>4</sub>Cl তাপ উৎপন্ন করে", "পানি বাষ্প হয়ে উড়ে যায়" }, ok = 0, why = "দ্রবীভূত হতে NH<sub>4</sub>Cl পানির তাপ শোষণ করে, তাই দ্রবণ ঠান্ডা হয়। এটি তাপহারী প্রক্রিয়া।" },
        };
        /// <summary>
        /// Two cards that contrast heat absorbed with heat released. The second ties back to the
        /// same experiment, with CaO in place of NH4Cl.
        /// </summary>
        internal static readonly Example[] RExamples = {
            new Example { icon = 31, title = "খেলোয়াড়ের ঠান্ডা প্যাক", tag = "তাপহারী", body = "খেলায় ব্যথা পেলে যে তাৎক্ষণিক ঠান্ডা প্যাক দেওয়া হয়, তার ভেতরে পানি আর অ্যামোনিয়াম লবণ আলাদা থাকে। চাপ দিলে দুটি মিশে যায়, লবণ পানির তাপ শোষণ করে, প্যাক বরফের মতো ঠান্ডা হয়।" },
            new Example { icon = 30, title = "চুনে পানি দিলে গরম", tag = "তাপোৎপাদী", body = "কলিচুনে (CaO) পানি ঢাললে উল্টোটা হয়, পাত্র গরম হয়ে ওঠে। একই পরীক্ষা পদ্ধতিতে NH<sub>4</sub>Cl-এর বদলে CaO নিলে তাপমাত্রা বাড়তে দেখা যাবে।" },
        };

        /// <summary>
        /// Gear and GearWhy are parallel five-entry arrays. Each reason explains the item at the
        /// same index.
        /// </summary>
        internal static readonly string[] Gear = { "অ্যাপ্রন (ল্যাব কোট)", "নিরাপত্তা চশমা", "গ্লাভস", "মাস্ক", "ঢাকা জুতা" };
        internal static readonly string[] GearWhy = { "কাপড় ও ত্বককে রাসায়নিকের ছিটা থেকে বাঁচায়", "চোখে এসিড বা কাচের টুকরো যাওয়া ঠেকায়", "হাতে ক্ষয়কারক পদার্থ লাগতে দেয় না", "বিষাক্ত গ্যাস ও ধুলা থেকে শ্বাস বাঁচায়", "মেঝেতে পড়া রাসায়নিক ও কাচ থেকে পা বাঁচায়" };
        /// <summary>
        /// Rule text with inline &lt;b&gt; tags. The second and fourth rules repeat the lessons
        /// tested in the first and fourth SQuiz questions, so keep them in agreement.
        /// </summary>
        internal static readonly string[] SRules = {
            "পরীক্ষাগারে খাওয়া, পান করা বা দৌড়াদৌড়ি করা যাবে না।",
            "এসিড পাতলা করতে সবসময় <b>পানিতে ধীরে ধীরে এসিড</b> ঢালুন, এসিডে পানি নয়।",
            "কোনো পদার্থের গন্ধ নিতে হাত দিয়ে বাতাস নাকের দিকে আনুন, সরাসরি শুঁকবেন না।",
            "বিষাক্ত গ্যাস তৈরি হয় এমন পরীক্ষা <b>ফিউম হুডে</b> করুন।",
            "কাজ শেষে হাত সাবান দিয়ে ধুয়ে নিন; প্রাথমিক চিকিৎসা বাক্স ও অগ্নিনির্বাপক কোথায় তা জেনে রাখুন।",
        };
        internal static readonly Quiz[] SQuiz = {
            new Quiz { q = "গাঢ় সালফিউরিক এসিড পাতলা করার সঠিক নিয়ম কোনটি?", opts = new[] { "পানিতে ধীরে ধীরে এসিড ঢালা", "এসিডে দ্রুত পানি ঢালা", "দুটো একসাথে ঝাঁকানো" }, ok = 0, why = "এসিডে পানি দিলে প্রচণ্ড তাপে ছিটকে পড়ে। পানিতে অল্প অল্প এসিড দিলে তাপ ছড়িয়ে যায়।" },
            new Quiz { q = "কোনো রাসায়নিকের গন্ধ নিতে হলে কী করবেন?", opts = new[] { "হাত দিয়ে বাতাস নাকের দিকে আনব", "বোতলে নাক লাগিয়ে শুঁকব", "একটু চেখে দেখব" }, ok = 0, why = "সরাসরি শুঁকলে বিষাক্ত বাষ্প একবারে বেশি ঢুকে যেতে পারে। চেখে দেখা পরীক্ষাগারে একেবারেই নিষেধ।" },
            new Quiz { q = "হাতে এসিড পড়লে প্রথমে কী করবেন?", opts = new[] { "প্রচুর পরিষ্কার পানি দিয়ে ধুয়ে ফেলব", "কাপড় দিয়ে ঘষব", "কাউকে না বলে কাজ চালিয়ে যাব" }, ok = 0, why = "প্রচুর পানি এসিডকে পাতলা করে সরিয়ে দেয়। তারপর শিক্ষককে জানাতে হবে।" },
            new Quiz { q = "বিষাক্ত গ্যাস তৈরি হয় এমন পরীক্ষা কোথায় করবেন?", opts = new[] { "ফিউম হুডের ভেতরে", "খোলা টেবিলে", "দরজার পাশে" }, ok = 0, why = "ফিউম হুড বিষাক্ত গ্যাস টেনে বাইরে বের করে দেয়।" },
        };
        internal static readonly Example[] SExamples = {
            new Example { icon = 24, title = "রান্নাঘরও একটি পরীক্ষাগার", tag = "ঘরের নিরাপত্তা", body = "গ্যাসের চুলা দাহ্য, ব্লিচিং পাউডার ও টয়লেট ক্লিনার ক্ষয়কারক। দুটি ক্লিনার কখনো একসাথে মেশাবেন না, এতে বিষাক্ত ক্লোরিন গ্যাস তৈরি হতে পারে। ঘরেও গ্লাভস আর বাতাস চলাচল জরুরি।" },
        };

        /// <summary>
        /// Sign, SignEn, SignMeaning and SignExample are parallel nine-entry arrays, indexed 0 to 8
        /// in the order explosive, flammable, oxidising, toxic, corrosive, radioactive, health
        /// hazard, harmful, environment. Bottle.sign values point into this order.
        /// </summary>
        internal static readonly string[] Sign = { "বিস্ফোরক", "দাহ্য", "জারক", "বিষাক্ত", "ক্ষয়কারক", "তেজস্ক্রিয়", "স্বাস্থ্য ঝুঁকি", "ক্ষতিকারক", "পরিবেশের ক্ষতি" };
        internal static readonly string[] SignEn = { "Explosive", "Flammable", "Oxidising", "Toxic", "Corrosive", "Radioactive", "Health hazard", "Harmful / Irritant", "Environment" };
        internal static readonly string[] SignMeaning = {
            "আঘাত, ঘর্ষণ বা তাপে বিস্ফোরিত হতে পারে",
            "সহজেই আগুন ধরে যায়",
            "অন্য পদার্থকে জ্বলতে সাহায্য করে",
            "শরীরে গেলে মৃত্যু ঘটাতে পারে",
            "ত্বক, চোখ ও ধাতু ক্ষয় করে",
            "ক্ষতিকর রশ্মি বের হয়, ক্যানসার হতে পারে",
            "ধীরে ধীরে ফুসফুস, লিভার বা কিডনির ক্ষতি করে",
            "ত্বক বা চোখে জ্বালা ও চুলকানি করে",
            "উদ্ভিদ, মাছ ও পরিবেশের ক্ষতি করে",
        };
        internal static readonly string[] SignExample = {
            "টিএনটি, নাইট্রোগ্লিসারিন",
            "পেট্রোল, ইথানল, ইথার",
            "পটাশিয়াম পারম্যাঙ্গানেট, নাইট্রাস অক্সাইড",
            "মিথানল, বেনজিন, মারকারি",
            "সালফিউরিক এসিড, সোডিয়াম হাইড্রোক্সাইড",
            "ইউরেনিয়াম, রেডিয়াম",
            "জাইলিন, টলুইন",
            "সিমেন্ট ডাস্ট, লঘু এসিড",
            "ডিডিটি কীটনাশক, লেড",
        };
        /// <summary>
        /// sign is an index into the Sign arrays. color is six hex digits with no leading '#'.
        /// formula is either markup with &lt;sub&gt; tags or a plain label.
        /// </summary>
        internal struct Bottle { public string name; public string formula; public int sign; public string color; }
        /// <summary>
        /// The nine bottles each use a different sign, and together they cover 0 to 8 exactly once,
        /// so every hazard sign has one matching bottle. Each bottle's name also appears in
        /// SignExample at its sign's index. For example, petrol has sign 1 and appears under the
        /// flammable entry.
        /// </summary>
        internal static readonly Bottle[] Bottles = {
            new Bottle { name = "পেট্রোল", formula = "Petrol", sign = 1, color = "ffd43b" },
            new Bottle { name = "সালফিউরিক এসিড", formula = "H<sub>2</sub>SO<sub>4</sub>", sign = 4, color = "e9ecef" },
            new Bottle { name = "টিএনটি", formula = "TNT", sign = 0, color = "ffe066" },
            new Bottle { name = "মিথানল", formula = "CH<sub>3</sub>OH", sign = 3, color = "dbe4ff" },
            new Bottle { name = "ইউরেনিয়াম", formula = "U", sign = 5, color = "8ce99a" },
            new Bottle { name = "পটাশিয়াম পারম্যাঙ্গানেট", formula = "KMnO<sub>4</sub>", sign = 2, color = "9c36b5" },
            new Bottle { name = "জাইলিন", formula = "Xylene", sign = 6, color = "fff3bf" },
            new Bottle { name = "সিমেন্ট ডাস্ট", formula = "Cement", sign = 7, color = "adb5bd" },
            new Bottle { name = "ডিডিটি কীটনাশক", formula = "DDT", sign = 8, color = "f8f9fa" },
        };
        internal static readonly Example[] HExamples = {
            new Example { icon = 27, title = "ঘরের বোতলেও চিহ্ন আছে", tag = "নিজে খুঁজুন", body = "এয়ার ফ্রেশনার বা মশার স্প্রের ক্যানে আগুনের শিখার চিহ্ন (দাহ্য), টয়লেট ক্লিনারে ক্ষয়কারক চিহ্ন, ইঁদুর মারার বিষে খুলি-হাড়ের চিহ্ন থাকে। আজই বাসার একটি বোতলের লেবেল পড়ে দেখুন।" },
        };

        /// <summary>
        /// A card with an icon number, a title, a short tag and body text. The icon is kept as the
        /// int given in each entry.
        /// </summary>
        internal struct Example { public int icon; public string title; public string tag; public string body; }
        /// <summary>
        /// q is the question, opts the choices, ok the zero-based index of the right choice in
        /// opts, and why the explanation shown with it. ok must stay inside opts' length.
        /// </summary>
        internal struct Quiz { public string q; public string[] opts; public int ok; public string why; }

        // Common shell.
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";

        // What is chemistry?
        internal const string MEyebrow = "রসায়ন কী";
        /// <summary>
        /// Each part's heading follows the same Eyebrow, Title and Body pattern, with the prefix
        /// letter matching its data group above (M, A, L, R, S, H). Numbers inside these strings
        /// are already written in Bengali digits and do not go through Bn.
        /// </summary>
        internal const string MTitle = "আম পাকা একটি রাসায়নিক পরিবর্তন";
        internal const string MBody = "প্রাকৃতিক বিজ্ঞানের যে শাখায় <b>পদার্থের গঠন, ধর্ম ও পরিবর্তন</b> নিয়ে আলোচনা করা হয় তাকে <b>রসায়ন</b> বলে। কাঁচা আম সবুজ, শক্ত ও টক; পাকা আম হলুদ, নরম ও মিষ্টি। আমের ভেতরের পদার্থগুলো বদলে নতুন পদার্থ তৈরি হয় বলেই এমন হয়।";

        // Chemistry and other fields.
        internal const string AEyebrow = "রসায়নের সাথে অন্যান্য বিজ্ঞানের সম্পর্ক";
        internal const string ATitle = "এসিড + ক্ষারক → লবণ + পানি";
        internal const string ABody = "পাকস্থলীতে <b>হাইড্রোক্লোরিক এসিড (HCl)</b> খাবার হজমে সাহায্য করে। এসিড বেশি হলে বুক জ্বালা করে, একে বলে <b>এসিডিটি</b>। <b>এন্টাসিড</b> হলো ক্ষারক, যা বাড়তি এসিডকে <b>প্রশমিত</b> করে। জীববিজ্ঞান, চিকিৎসাবিজ্ঞান আর রসায়ন এখানে একসাথে কাজ করে।";

        // History of chemistry.
        internal const string LEyebrow = "রসায়নের ইতিহাস";
        internal const string LTitle = "আলকেমি থেকে আধুনিক রসায়ন";
        internal const string LBody = "প্রাচীনকালে <b>আলকেমিস্টরা</b> সাধারণ ধাতুকে সোনায় রূপান্তরের চেষ্টা করতেন। আরবি <b>আল-কিমিয়া</b> থেকে এসেছে আলকেমি, সেখান থেকে <b>কেমিস্ট্রি</b>। সোনা তৈরি না হলেও তাঁদের পরীক্ষা থেকে পাতন, কেলাসন, ঊর্ধ্বপাতনের মতো পদ্ধতি এসেছে। দুটি ধাতু গলিয়ে মেশালে তৈরি হয় <b>সংকর ধাতু</b>।";

        // Research process.
        internal const string REyebrow = "অনুসন্ধান ও গবেষণা প্রক্রিয়া";
        internal const string RTitle = "প্রশ্ন থেকে সিদ্ধান্ত: ৬টি ধাপ";
        /// <summary>
        /// The text states 5 g steps into 250 mL of water. This must agree with the 5 g steps in
        /// Grams and with the experiment step in StepBody.
        /// </summary>
        internal const string RBody = "বিজ্ঞানীরা ধাপে ধাপে অনুসন্ধান করেন। প্রশ্ন: <b>পানিতে অ্যামোনিয়াম ক্লোরাইড (NH<sub>4</sub>Cl) দ্রবীভূত করলে কী হয়?</b> বিকারে ২৫০ মিলি পানি নিয়ে ৫ গ্রাম করে NH<sub>4</sub>Cl দিয়ে প্রতিবার তাপমাত্রা মাপা হলো।";

        // Laboratory safety.
        internal const string SEyebrow = "পরীক্ষাগারে সতর্কতা";
        internal const string STitle = "নিজেকে ও অন্যকে নিরাপদ রাখুন";
        internal const string SBody = "রসায়ন পরীক্ষাগারের বেশির ভাগ যন্ত্রপাতি কাচের, আর অনেক রাসায়নিক দ্রব্য দাহ্য, বিষাক্ত বা ক্ষয়কারক। তাই পরীক্ষাগারে ঢোকা থেকে বের হওয়া পর্যন্ত প্রতিটি ধাপে সতর্ক থাকতে হয়।";

        // Warning signs.
        internal const string HEyebrow = "সাংকেতিক চিহ্ন";
        internal const string HTitle = "বোতলের চিহ্ন দেখেই বিপদ চিনুন";
        /// <summary>
        /// Names the same hazard kinds listed in Sign, so this text must be revised if signs are
        /// added or removed.
        /// </summary>
        internal const string HBody = "রাসায়নিক দ্রব্যের বোতলে লাল বর্ডারের হীরা আকৃতির <b>বিপদ চিহ্ন</b> থাকে। চিহ্নটি দেখেই বোঝা যায় পদার্থটি বিস্ফোরক, দাহ্য, বিষাক্ত নাকি পরিবেশের জন্য ক্ষতিকর। তাই যেকোনো রাসায়নিক ব্যবহারের আগে লেবেল পড়তে হয়।";
    }
}
