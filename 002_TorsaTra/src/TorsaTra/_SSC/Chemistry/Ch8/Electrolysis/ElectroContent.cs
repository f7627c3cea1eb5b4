/*
 * Holds the Bangla reading text for a four-part electrolysis lesson, plus two small formatters.
 * The text is kept in static arrays and constant strings, with rich-text tags such as <b>, <sub>,
 * <sup> and <color> already written in. The four part arrays have four entries each, in the same
 * topic order. The constants are grouped by section through a shared name prefix: Cd, Mo, Br, Wa,
 * Se, and Pl, Rf and Us. F turns plain formulas typed with ASCII digits into subscript markup. Bn
 * turns ASCII numbers into Bengali digits, and B1 adds one-decimal rounding in front of Bn.
 */
using System;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    /// <summary>All the reading for the four parts.</summary>
    static class ElectroContent
    {
        public struct Example { public int icon; public string title, tag, body; }
        /// <summary>
        /// Part titles in lesson order. BarWords, PartTags and Hints follow the same order, so one
        /// part number picks matching text from each of them.
        /// </summary>
        public static readonly string[] PartLabels = {
            "পরিবাহী ও তড়িৎ বিশ্লেষ্য",
            "সোডিয়াম ক্লোরাইডের তড়িৎ বিশ্লেষণ",
            "পানির তড়িৎ বিশ্লেষণ ও তড়িৎ রাসায়নিক সারি",
            "তড়িৎ বিশ্লেষণের ব্যবহার"
        };
        /// <summary>
        /// Rows have different lengths (four, three, five and three words), so code reading a row
        /// has to use that row's own Length and not a fixed count. A row is not always the same
        /// words as its PartLabels entry: the second row is shorter than the second label.
        /// </summary>
        public static readonly string[][] BarWords = {
            new[] { "পরিবাহী", "ও", "তড়িৎ", "বিশ্লেষ্য" },
            new[] { "লবণের", "তড়িৎ", "বিশ্লেষণ" },
            new[] { "পানি", "ও", "তড়িৎ", "রাসায়নিক", "সারি" },
            new[] { "তড়িৎ", "বিশ্লেষণের", "ব্যবহার" }
        };
        /// <summary>
        /// English subtitles for the same four parts, in the same order. A middle dot separates two
        /// topics within one tag.
        /// </summary>
        public static readonly string[] PartTags = {
            "Conductor · Electrolyte",
            "Electrolysis of NaCl",
            "Water · Electrochemical Series",
            "Electroplating · Refining"
        };
        /// <summary>
        /// Every hint starts with the same two phrases joined by middle dots. Only the closing
        /// phrase changes, naming the control used in that part.
        /// </summary>
        public static readonly string[] Hints = {
            "ঘোরান · জুম করুন · বাঁ দিক থেকে পদার্থ বেছে নিচের বোতাম চাপুন",
            "ঘোরান · জুম করুন · নিচের বোতামে ব্যাটারি চালু করুন",
            "ঘোরান · জুম করুন · নিচের বোতাম চাপুন বা সারির আয়নে চাপ দিন",
            "ঘোরান · জুম করুন · নিচের বোতামে ব্যাটারি চালু করুন"
        };

        public const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";

        // Memory tip.
        public const string Memo = "অ্যানোডে <b>জারণ</b> (ইলেকট্রন ছাড়ে), ক্যাথোডে <b>বিজারণ</b> (ইলেকট্রন নেয়)। অ্যানায়ন যায় <b>অ্যানোডে</b>, ক্যাটায়ন যায় <b>ক্যাথোডে</b>।\n" +
            "<color=#AEB4D4>ধীরগতিতে দণ্ডের গায়ে হলুদ ইলেকট্রনের আসা-যাওয়া আর অর্ধ-বিক্রিয়া লেখা দেখুন।</color>";

        // 8.3.1, conductors, electrolytes and non conductors
        public const string CdEyebrow = "৮.৩.১ · Conductor & Electrolyte";
        /// <summary>
        /// These constants already carry their markup and Bengali digits, so they are shown as they
        /// are and are not passed through F or Bn.
        /// </summary>
        public const string CdTitle = "কোন পদার্থ দিয়ে বিদ্যুৎ যায়, আর কীভাবে?";
        public const string CdBody = "<b>ইলেকট্রনীয় পরিবাহী</b> (ধাতু, গ্রাফাইট): মুক্ত ইলেকট্রন চলে বিদ্যুৎ বয়, পদার্থ বদলায় না। <b>তড়িৎ বিশ্লেষ্য</b> (গলিত বা দ্রবীভূত আয়নিক যৌগ, এসিড, ক্ষার): আয়ন চলে বিদ্যুৎ বয়, সাথে রাসায়নিক পরিবর্তন ঘটে। কঠিন অবস্থায় এরা বিদ্যুৎ পরিবহন করে না।";
        /// <summary>
        /// The quoted button name is ordinary text with escaped quotes. Nothing here links it to a
        /// control, so renaming that button means editing this string by hand.
        /// </summary>
        public const string CdStrong = "<b>তীব্র</b> (NaCl, CuSO<sub>4</sub>, H<sub>2</sub>SO<sub>4</sub>): দ্রবণে প্রায় সব অণু আয়ন হয়ে যায়, বাতি উজ্জ্বল। <b>মৃদু</b> (CH<sub>3</sub>COOH, NH<sub>4</sub>OH): খুব অল্প অংশ আয়ন হয়, বেশিরভাগ অণু অক্ষত থাকে, বাতি মিটমিট করে। \"ভেতরের কণা দেখুন\" চেপে দুই ধরনের দ্রবণের কণা তুলনা করুন।";
        public const string CdElectro = "<b>তড়িৎ বিশ্লেষ্য কোষ:</b> বাইরের ব্যাটারির বিদ্যুৎ দিয়ে এমন বিক্রিয়া ঘটানো হয় যা নিজে থেকে ঘটত না। <b>বিদ্যুৎ → রাসায়নিক শক্তি</b>। ব্যাটারি অ্যানোড থেকে ইলেকট্রন টেনে নেয়, তাই অ্যানোড ধনাত্মক।";
        public const string CdGalvanic = "<b>গ্যালভানিক কোষ</b> (যেমন ড্যানিয়েল সেল): নিজে থেকে ঘটা বিক্রিয়া থেকে বিদ্যুৎ পাওয়া যায়। <b>রাসায়নিক → বিদ্যুৎ শক্তি</b>। জিংক নিজে ইলেকট্রন ছেড়ে তারে ঠেলে দেয়, তাই অ্যানোড ঋণাত্মক।";
        public const string CdGvAnswer = "গ্যালভানিক কোষে অ্যানোড <b>ঋণাত্মক</b>। কিন্তু দুই কোষেই অ্যানোডে <b>জারণ</b> হয়, এটা কখনো বদলায় না; শুধু চিহ্ন বদলায়। গ্যালভানিক কোষে অ্যানোড নিজেই ইলেকট্রন তৈরি করে ঠেলে দেয় বলে ঋণাত্মক, আর তড়িৎ বিশ্লেষ্য কোষে ব্যাটারি অ্যানোড থেকে ইলেকট্রন টেনে নেয় বলে ধনাত্মক।";
        public const string CdAllDone = "সব পদার্থ পরীক্ষা শেষ! খাতায় দেখুন: ধাতু-গ্রাফাইটে ইলেকট্রন চলে, তড়িৎ বিশ্লেষ্যে আয়ন চলে, আর অণু বা আটকে থাকা আয়ন বিদ্যুৎ বয় না।";

        // 8.3.2, electrolysis of molten sodium chloride
        public const string MoEyebrow = "৮.৩.২ · Electrolysis of molten NaCl";
        /// <summary>
        /// The coefficients are Bengali digits and the subscript is a literal tag. F would leave
        /// this string unchanged, because its '2' comes after '&gt;' and not after a letter.
        /// </summary>
        public const string MoTitle = "২NaCl(l) → ২Na(s) + Cl<sub>2</sub>(g)";
        public const string MoBody = "চিনামাটির পাত্রে গলিত NaCl, তাতে দুটি গ্রাফাইট দণ্ড। ব্যাটারির <b>ধনাত্মক প্রান্তে যুক্ত দণ্ড অ্যানোড</b>, <b>ঋণাত্মক প্রান্তে যুক্ত দণ্ড ক্যাথোড</b>। অ্যানোড টানে ঋণাত্মক আয়ন (অ্যানায়ন), ক্যাথোড টানে ধনাত্মক আয়ন (ক্যাটায়ন)।";
        /// <summary>
        /// A newline followed by a &lt;color&gt; span puts the equation on its own line. The same
        /// hex color marks the equation lines in BrBody, WaBody and UsMore.
        /// </summary>
        public const string MoLitmus = "ক্লোরিন পানির সাথে বিক্রিয়া করে এসিড বানায়, তাই ভেজা নীল লিটমাস লাল হয়:\n<color=#FFD43B>Cl<sub>2</sub> + H<sub>2</sub>O → HCl + HOCl</color>";
        public const string MoDone = "সব অনুমান যাচাই শেষ! মিটারে দেখুন, প্রতি ২টি Na পরমাণুর জন্য ১টি Cl<sub>2</sub> অণু: ২NaCl → ২Na + Cl<sub>2</sub>।";

        // 8.3.2, electrolysis of aqueous sodium chloride
        public const string BrEyebrow = "৮.৩.২ · Electrolysis of NaCl solution";
        public const string BrTitle = "দ্রবণে আয়ন বেশি, কে চার্জমুক্ত হবে?";
        public const string BrBody = "গাঢ় NaCl দ্রবণে <b>Na<sup>+</sup>, Cl<sup>−</sup></b> তো আছেই, পানির সামান্য আয়নিত অংশ থেকে <b>H<sup>+</sup>, OH<sup>−</sup></b>-ও আছে। ক্যাথোডে যায় Na<sup>+</sup> আর H<sup>+</sup>, অ্যানোডে যায় Cl<sup>−</sup> আর OH<sup>−</sup>। কে চার্জমুক্ত হবে তা নির্ভর করে তিনটি বিষয়ে: <b>সারিতে অবস্থান</b>, <b>ঘনমাত্রা</b>, আর <b>তড়িৎদ্বারের প্রকৃতি</b>।\n<color=#FFD43B>NaCl → Na<sup>+</sup> + Cl<sup>−</sup>    H<sub>2</sub>O ⇌ H<sup>+</sup> + OH<sup>−</sup></color>";
        public const string BrDone = "সব অনুমান যাচাই শেষ! তিনটি বিষয়ই দেখলেন: সারিতে অবস্থান, ঘনমাত্রা আর তড়িৎদ্বারের প্রকৃতি।";

        // 8.3.2, electrolysis of water
        public const string WaEyebrow = "৮.৩.২ · Electrolysis of water";
        public const string WaTitle = "পানি ভেঙে হাইড্রোজেন আর অক্সিজেন";
        public const string WaBody = "প্লাটিনামের দুটি তড়িৎদ্বারের ওপর পানিভর্তি দুটি নল উল্টে রাখা। পানি খুব সামান্য আয়নিত হয়, তাই <b>বিশুদ্ধ পানি প্রায় বিদ্যুৎ অপরিবাহী</b>। কয়েক ফোঁটা সালফিউরিক এসিড দিলে আয়ন বাড়ে, বিদ্যুৎ চলে।\n<color=#FFD43B>4H<sub>2</sub>O ⇌ 4H<sup>+</sup> + 4OH<sup>−</sup></color>";
        /// <summary>
        /// The text has four lines: a colored anode heading, the anode half-equation, a colored
        /// cathode heading and the cathode half-equation. Both halves carry 4e⁻, so adding them
        /// cancels the electrons.
        /// </summary>
        public const string WaHalf = "<color=#FF8787><b>অ্যানোড (+) · জারণ</b></color>\n4OH<sup>−</sup> → O<sub>2</sub> + 2H<sub>2</sub>O + 4e<sup>−</sup>\n<color=#74C0FC><b>ক্যাথোড (−) · বিজারণ</b></color>\n4H<sup>+</sup> + 4e<sup>−</sup> → 2H<sub>2</sub>";
        public const string WaDone = "সব অনুমান যাচাই শেষ! ফোঁটা কমবেশি করে দেখুন, গ্যাস তৈরির হার কীভাবে বদলায়।";

        // 8.3.2, the electrochemical series
        public const string SeEyebrow = "৮.৩.২ · Electrochemical series (টেবিল ৮.০২)";
        public const string SeTitle = "দুই আয়নের দৌড়: কে আগে চার্জমুক্ত হবে?";
        public const string SeBody = "সারিতে <b>যে আয়ন নিচে</b>, সে আগে চার্জমুক্ত হয়। ক্যাটায়নের সারিতে নিচের আয়ন আগে ইলেকট্রন নেয় (বিজারিত হয়), অ্যানায়নের সারিতে নিচের আয়ন আগে ইলেকট্রন ছাড়ে (জারিত হয়)। ক্যাটায়ন সারিতে ওপরের ধাতু বেশি সক্রিয়।";

        // 8.3.3, uses of electrolysis
        public const string PlEyebrow = "৮.৩.৩ · Uses of electrolysis";
        public const string PlTitle = "চামচে রুপার প্রলেপ আর তামা বিশুদ্ধ করা";
        public const string PlBody = "বিকারে AgNO<sub>3</sub> দ্রবণ। <b>সিলভার পাত</b> একটা দণ্ড, <b>লোহার চামচ</b> অন্যটা। যে জিনিসে প্রলেপ দিতে হবে, তাকে ক্যাথোড বানাতে হয়।\n<color=#FF8787><b>অ্যানোড · জারণ:</b></color> Ag → Ag<sup>+</sup> + e<sup>−</sup>\n<color=#74C0FC><b>ক্যাথোড · বিজারণ:</b></color> Ag<sup>+</sup> + e<sup>−</sup> → Ag";
        public const string RfBody = "বিকারে CuSO<sub>4</sub> দ্রবণ। <b>ভেজালমিশ্রিত তামার দণ্ড</b> যুক্ত ব্যাটারির + প্রান্তে (অ্যানোড), <b>পাতলা বিশুদ্ধ তামার দণ্ড</b> − প্রান্তে (ক্যাথোড)।\n<color=#FF8787><b>অ্যানোড · জারণ:</b></color> Cu → Cu<sup>2+</sup> + 2e<sup>−</sup>\n<color=#74C0FC><b>ক্যাথোড · বিজারণ:</b></color> Cu<sup>2+</sup> + 2e<sup>−</sup> → Cu";
        /// <summary>
        /// ³⁄₂ is written with Unicode superscript, fraction-slash and subscript characters rather
        /// than ASCII digits, so neither F nor Bn would change it. The electron counts balance:
        /// 3O²⁻ gives 6e⁻ and 2Al³⁺ takes 6e⁻.
        /// </summary>
        public const string UsMore = "<b>ধাতু নিষ্কাশন:</b> সোডিয়াম, অ্যালুমিনিয়ামের মতো সক্রিয় ধাতু তড়িৎ বিশ্লেষণে বের করা হয়। গলিত অ্যালুমিনা থেকে:\n<color=#FFD43B>Al<sub>2</sub>O<sub>3</sub> ⇌ 2Al<sup>3+</sup> + 3O<sup>2−</sup>\nঅ্যানোড: 3O<sup>2−</sup> → ³⁄₂O<sub>2</sub> + 6e<sup>−</sup> · ক্যাথোড: 2Al<sup>3+</sup> + 6e<sup>−</sup> → 2Al</color>\n\nবিশুদ্ধ তামা দিয়ে বৈদ্যুতিক তার (রুপার রোধ কম হলেও দাম বেশি), হালকা অ্যালুমিনিয়াম দিয়ে বিমান ও হাঁড়িপাতিল, লোহায় দস্তার প্রলেপ দিয়ে মরিচা রোধ, নিকেল-ক্রোমিয়ামের প্রলেপে উজ্জ্বলতা।";
        public const string PlDone = "সব অনুমান যাচাই শেষ! এবার ওপরের \"ধাতু বিশুদ্ধকরণ\" দেখুন।";
        public const string RfDone = "সব অনুমান যাচাই শেষ! তড়িৎ বিশ্লেষণে তামা প্রায় ৯৯.৯৯% বিশুদ্ধ করা যায়, যা বৈদ্যুতিক তারের জন্য দরকার।";

        // Digits go through Bn() and chemical formulas through F().
        public static string F(string f)
        {
            // Wraps each run of ASCII digits that follows a letter or ')' in <sub>…</sub>; any
            // other digit is a coefficient and is copied unchanged. For example, "2H2SO4" becomes
            // "2H<sub>2</sub>SO<sub>4</sub>" and "Ca(OH)2" becomes "Ca(OH)<sub>2</sub>". An empty
            // string returns empty, and null throws when f.Length is read.
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < f.Length; i++)
            {
                char c = f[i];
                // At index 0, prev is set to a space, so a leading digit is never treated as a
                // subscript.
                char prev = i > 0 ? f[i - 1] : ' ';
                if (!(c >= '0' && c <= '9' && (char.IsLetter(prev) || prev == ')'))) { sb.Append(c); continue; }
                sb.Append("<sub>");
                while (i < f.Length && f[i] >= '0' && f[i] <= '9') sb.Append(f[i++]);
                sb.Append("</sub>");
                // The inner loop stops one character past the last digit. Stepping back keeps the
                // outer i++ from skipping that character, for example the 'O' after "12" in
                // "C6H12O6".
                i--;
            }
            return sb.ToString();
        }

        public static string Bn(int v) { return Bn(v.ToString()); }
        /// <summary>
        /// Using the invariant culture makes the decimal separator '.' and the digits ASCII before
        /// they are mapped. For example, Bn(3.5f, "0.00") gives "৩.৫০".
        /// </summary>
        public static string Bn(float v, string fmt) { return Bn(v.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture)); }
        /// <summary>
        /// Each ASCII digit becomes the Bengali digit at the same offset from '০', and '-' becomes
        /// the Unicode minus sign. Every other character, '.' included, is kept. For example,
        /// "-12.5" becomes "−১২.৫".
        /// </summary>
        public static string Bn(string s)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char d in s)
                sb.Append(d >= '0' && d <= '9' ? (char)('০' + (d - '0')) : d == '-' ? '−' : d);
            return sb.ToString();
        }
        /// <summary>
        /// Math.Round on the double rounds halves to even, and "0.0" always shows one decimal. For
        /// example, 5f gives "৫.০", 3.14f gives 31.4 → 31 → "৩.১", and 2.25f gives 22.5 → 22 →
        /// "২.২".
        /// </summary>
        public static string B1(float v) { return Bn((float)Math.Round(v * 10d) / 10f, "0.0"); }
    }
}
