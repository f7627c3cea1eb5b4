/*
 * Holds the Bengali text of the atomic-model lesson as constants and static arrays: tab labels,
 * headings, bullet points, captions, real-life examples, teacher notes, a hands-on activity and a
 * quiz, grouped by name prefix into the Rutherford (Ruth), collapse (Fall), Bohr, Bohr-success
 * (Success) and Bohr-limitation (Limit, Fs, BohrLimit) sections. Two small structs bundle data:
 * Example pairs an integer icon with a title and body, and Question pairs a prompt with its
 * options, answer index and explanation. Formal is the only logic: it rewrites informal verb forms
 * and pronouns into polite ones by running a fixed list of substring replacements in order.
 */
namespace TorsaTra._SSC.Chemistry.Ch3.AtomicModel
{
    internal static class AtomicModelContent
    {
        internal const string Eyebrow="পরমাণুর মডেল (Atomic Model)";
        internal const string Title="পরমাণুর মডেল : ঘুরিয়ে দেখো";
        /// <summary>
        /// Passing this through Formal changes both of its informal commands, the model-rotate
        /// phrase and the zoom phrase, into polite forms.
        /// </summary>
        internal const string Intro="মাউস বা আঙুল দিয়ে মডেল ঘোরাও, স্ক্রল বা দুই আঙুলে জুম করো। বোতাম চাপলে ইলেকট্রন চলবে, লাফাবে, আলো দেবে।";
        internal const string Hint="ঘোরাও · জুম করো";
        /// <summary>
        /// Icon values across the four example arrays run from 0 to 16 with none repeated: Ruth
        /// 0–3, Fall 4–6, Bohr 7–12, Limit 13–16.
        /// </summary>
        internal struct Example
        {
            public int icon; public string title; public string body;
            public Example(int icon, string title, string body) { this.icon = icon; this.title = title; this.body = body; }
        }
        /// <summary>
        /// Each row is an informal phrase followed by its polite replacement. Most rows carry a
        /// neighbouring word, separator or full stop so that only that exact phrase matches; the
        /// last few rows are bare verbs and match wherever they occur, even inside longer words.
        /// Row order matters because Formal applies the rows one after another.
        /// </summary>
        private static readonly string[,] FormalPairs = new string[,]
        {
            { "ঘুরিয়ে দেখো", "ঘুরিয়ে দেখুন" }, { "মডেল ঘোরাও", "মডেল ঘোরান" }, { "জুম করো", "জুম করুন" },
            { "ঘোরাও ·", "ঘোরান ·" }, { "যাচাই করো", "যাচাই করুন" }, { "লক্ষ করো", "লক্ষ করুন" },
            { "রেখাটা দেখো", "রেখাটা দেখুন" }, { "উপবৃত্ত আঁকো", "উপবৃত্ত আঁকুন" }, { "ওপর পরাও", "ওপর পরান" },
            { "রেখে ঘোরাও", "রেখে ঘোরান" }, { "কাছে আনবে", "কাছে আনবেন" }, { "মিলিয়ে দেখো", "মিলিয়ে দেখুন" },
            { "চেপে দেখো", "চেপে দেখুন" }, { "তোমার", "আপনার" }, { "ছেড়ে দাও", "ছেড়ে দিন" },
            { "বোতাম চাপো", "বোতাম চাপুন" }, { "নামিয়ে দেখো", "নামিয়ে দেখুন" }, { "মুছে ফেলো", "মুছে ফেলুন" },
            { "বর্ণালি দেখো", "বর্ণালি দেখুন" }, { "DVD নাও", "DVD নিন" }, { "ব্যবহার করবে।", "ব্যবহার করবেন।" }, { "হেলিয়ে ধরো", "হেলিয়ে ধরুন" },
            { "দেখবে রঙগুলো", "দেখবেন রঙগুলো" }, { "কাজ করো", "কাজ করুন" }, { "তাকাবে না", "তাকাবেন না" },
            { "3D-তে দেখো", "3D-তে দেখুন" }, { "বন্ধ করো", "বন্ধ করুন" }, { "থামাও", "থামান" },
            { "চালাও", "চালান" }, { "পাঠাও", "পাঠান" }, { "দেখাও", "দেখুন" }
        };
        /// <summary>
        /// Returns null or empty input unchanged. Otherwise it runs every row over the whole string
        /// in row order, each pass working on the previous pass's output, so text rewritten by an
        /// earlier row no longer matches a later, shorter row. Example: Title ends with the
        /// informal "see by rotating" phrase, which the first row turns into its polite form, and
        /// no other row matches.
        /// </summary>
        internal static string Formal(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            // string.Replace with string arguments compares ordinally, so matching is exact code
            // unit by code unit. A row whose informal text is absent leaves the string as it was.
            for (int i = 0; i < FormalPairs.GetLength(0); i++) s = s.Replace(FormalPairs[i, 0], FormalPairs[i, 1]);
            return s;
        }
        /// <summary>
        /// These numbers are written in Bengali digits, and the second entry is an exclamation mark
        /// instead of a section number.
        /// </summary>
        internal static readonly string[] TabNums = new[] { "৩.৬.১", "!", "৩.৬.২" };
        /// <summary>
        /// TabNames, TabTags and TabSubs each hold four entries in the same order: Rutherford
        /// model, its limitations, Bohr model, Bohr's successes and limitations.
        /// </summary>
        internal static readonly string[] TabNames = new[] { "রাদারফোর্ড মডেল", "রাদারফোর্ডের সীমাবদ্ধতা", "বোর মডেল", "বোর মডেলের সাফল্য ও সীমাবদ্ধতা" };
        internal static readonly string[] TabTags = new[] { "১৯১১", "সংকট", "১৯১৩", "বিশ্লেষণ" };
        internal static readonly string[] TabSubs = new[]
        {
            "সৌর মডেল · নিউক্লিয়াস ও ইলেকট্রন", "ঘুরতে ঘুরতে নিউক্লিয়াসে পতন", "নির্দিষ্ট শক্তিস্তর · শোষণ ও বিকিরণ", "হাইড্রোজেন · হিলিয়াম · উপবৃত্ত"
        };
        /// <summary>
        /// The three views are read by index across LimitViews, LimitCapTitles, LimitCaps and
        /// LimitBadges: 0 is the hydrogen success view, 1 the two-electron helium view, 2 the
        /// elliptical-orbit view. Limitation (b) is absent here because the Fs strings cover it.
        /// </summary>
        internal static readonly string[] LimitViews = { "সাফল্য: হাইড্রোজেন", "একাধিক ইলেকট্রন", "উপবৃত্তাকার কক্ষপথ" };
        internal static readonly string[] LimitCapTitles = { "সাফল্য", "সীমাবদ্ধতা (a)", "সীমাবদ্ধতা (c)" };
        /// <summary>
        /// The captions name specific colors and a wavelength (red repulsion marks, blue circular
        /// orbits against orange and purple elliptical ones, 656 nm). The last caption uses an
        /// informal "notice" that a FormalPairs row covers.
        /// </summary>
        internal static readonly string[] LimitCaps =
        {
            "বোর বললেন কক্ষপথ বৃত্তাকার। ইলেকট্রন এখানে n = ৩ থেকে n = ২-এ নেমে লাল আলো (৬৫৬ nm) ছাড়ছে, আবার লাল আলো শোষণ করে ওপরে উঠছে। এভাবে হাইড্রোজেনের বর্ণালি ব্যাখ্যা করা যায়।",
            "হিলিয়ামে ২টি ইলেকট্রন। নিউক্লিয়াসের টান ছাড়াও এরা একে অপরকে ঠেলে দেয় (লাল দাগ), তাই পথ বারবার কেঁপে যায়। বোরের হিসাবে এই বিকর্ষণ ধরা নেই, তাই একাধিক ইলেকট্রনের পরমাণুর বর্ণালি মেলে না।",
            "বোর শুধু বৃত্তাকার কক্ষপথ (নীল) ধরেছিলেন। পরে দেখা গেল ইলেকট্রন উপবৃত্তাকার কক্ষপথেও (কমলা, বেগুনি) ঘোরে। লক্ষ করো, নিউক্লিয়াসের কাছে এলে ইলেকট্রন জোরে চলে, দূরে গেলে ধীরে।"
        };
        /// <summary>
        /// The third badge notes that the orbits are not drawn to scale.
        /// </summary>
        internal static readonly string[] LimitBadges = { "হাইড্রোজেন · ১টি ইলেকট্রন", "হিলিয়াম · ২টি ইলেকট্রন", "কক্ষপথের আকৃতি · ছবি স্কেলে নয়" };
        /// <summary>
        /// Already polite, and it quotes LimitViews[0] and LimitViews[1] word for word, so renaming
        /// either view label means editing this text too.
        /// </summary>
        internal const string LimitTeacher = "প্রথমে \"সাফল্য: হাইড্রোজেন\" দেখিয়ে আগের ট্যাবের সাথে মিলিয়ে নিন। তারপর \"একাধিক ইলেকট্রন\" দেখিয়ে জিজ্ঞেস করুন: দুটো ইলেকট্রন কি একে অপরকে টানে, নাকি ঠেলে? ক্লাসে স্লাইডারটা একজন শিক্ষার্থীকে দিয়ে আস্তে আস্তে টানান। একটা রেখা ভেঙে কয়েকটা হওয়ার মুহূর্তটা সবাই একসাথে দেখুক।";
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখো";

        internal const string TeacherTitle = "শিক্ষকের জন্য";
        /// <summary>
        /// A three-by-three table: each row gives a lettered point, then the answer from before
        /// Bohr, which was not given or could not explain it, then Bohr's answer. GetLength(0) and
        /// GetLength(1) both return 3.
        /// </summary>
        internal static readonly string[,] SuccessRows = new[,]
        {
            { "(a) শক্তিস্তরের আকার", "কিছু বলা হয়নি", "বৃত্তাকার" },
            { "(b) শক্তি শোষণ বা বিকিরণ করলে কী ঘটে", "বলা হয়নি", "শোষণ করলে ইলেকট্রন নিম্ন থেকে উচ্চ স্তরে ওঠে, বিকিরণ করলে উচ্চ থেকে নিম্ন স্তরে নামে" },
            { "(c) পারমাণবিক বর্ণালি", "কোনো মৌলেরই ব্যাখ্যা করা যায় না", "এক ইলেকট্রনের পরমাণু হাইড্রোজেনের (H) বর্ণালি ব্যাখ্যা করা যায়" }
        };
        /// <summary>
        /// The three points run in this order: multi-electron spectra, splitting of one line into
        /// many, elliptical orbits. This matches the lettering (a), (b) and (c) used by
        /// LimitCapTitles and FsEyebrow.
        /// </summary>
        internal static readonly string[] BohrLimitPoints =
        {
            "এক ইলেকট্রনের পরমাণুর বর্ণালি ব্যাখ্যা করা যায়, কিন্তু একাধিক ইলেকট্রনের পরমাণুর বর্ণালি ব্যাখ্যা করা যায় না।",
            "বোরের মতে এক স্তর থেকে অন্য স্তরে গেলে বর্ণালিতে একটিমাত্র রেখা পাওয়ার কথা। কিন্তু শক্তিশালী যন্ত্রে দেখা যায় প্রতিটি রেখা অনেকগুলো ক্ষুদ্র ক্ষুদ্র রেখার সমষ্টি। কেন, তা বোর মতবাদ দিয়ে ব্যাখ্যা করা যায় না।",
            "বোরের মতে শুধু বৃত্তাকার কক্ষপথ আছে। পরে প্রমাণিত হয়েছে ইলেকট্রন উপবৃত্তাকার কক্ষপথেও ঘোরে।"
        };
        internal const string BohrLimitEyebrow = "বোরের পরমাণু মডেলের সীমাবদ্ধতা";
        internal const string BohrLimitTitle = "বোর মডেলও যেখানে আটকে যায়";
        /// <summary>
        /// The Fs strings belong to the hands-on activity for limitation (b), in which the red
        /// hydrogen line splits under a more powerful instrument.
        /// </summary>
        internal const string FsEyebrow = "হাতে-কলমে · সীমাবদ্ধতা (b)";
        internal const string FsTitle = "যন্ত্রের ক্ষমতা বাড়িয়ে লাল রেখাটা দেখো";
        internal const string FsLow = "সাধারণ যন্ত্র";
        internal const string FsHigh = "শক্তিশালী যন্ত্র";
        /// <summary>
        /// Four status messages, ordered from a single line on the ordinary instrument to a fully
        /// split line on the powerful one. Index 0 uses the FsLow wording and index 3 the FsHigh
        /// wording.
        /// </summary>
        internal static readonly string[] FsStats =
        {
            "সাধারণ যন্ত্রে: প্রতিটি রং একটিমাত্র রেখা। বোরের মডেল এটাই বলে।",
            "রেখাটা আরও কাছ থেকে দেখা যাচ্ছে... এখনো একটাই মনে হচ্ছে।",
            "রেখাটা ভাঙতে শুরু করেছে!",
            "শক্তিশালী যন্ত্রে: একটি রেখা আসলে কয়েকটি ক্ষুদ্র রেখার সমষ্টি। বোর মডেল এর ব্যাখ্যা দিতে পারে না।"
        };
        /// <summary>
        /// Describes a slider that magnifies the region around 656.28 nm. The roughly 0.014 nm gap
        /// between the small lines is stated as approximate.
        /// </summary>
        internal const string FsNote = "স্লাইডার ডানে টানলে হাইড্রোজেনের লাল রেখার (৬৫৬.২৮ nm) চারপাশ বড় হয়ে দেখা যায়। এখানকার ক্ষুদ্র রেখাগুলোর মধ্যে ফাঁক মাত্র প্রায় ০.০১৪ nm। ছোট রেখাগুলোর অবস্থান ও উজ্জ্বলতা বোঝানোর জন্য আনুমানিক।";
        /// <summary>
        /// The third example's title and body use several informal verbs (draw, put on, rotate
        /// while keeping, bring closer). Each one is matched exactly by a FormalPairs row.
        /// </summary>
        internal static readonly AtomicModelContent.Example[] LimitExamples =
        {
            new AtomicModelContent.Example(13, "ক্যারম বোর্ডে একটা গুটি বনাম অনেক গুটি", "বোর্ডে একটা গুটি থাকলে স্ট্রাইকার মারলে সেটা কোথায় যাবে, সহজেই বলা যায়। অনেক গুটি থাকলে তারা একে অপরকে ধাক্কা দেয়, তখন হিসাব অনেক কঠিন। হাইড্রোজেনে একটাই ইলেকট্রন, তাই বোরের হিসাব মেলে। একাধিক ইলেকট্রন একে অপরকে বিকর্ষণ করে, সেখানে বোরের হিসাব মেলে না।"),
            new AtomicModelContent.Example(14, "দূর থেকে গাড়ির হেডলাইট", "রাতে অনেক দূর থেকে আসা গাড়ির দুটো হেডলাইট একটা আলো মনে হয়। কাছে এলে বোঝা যায় আসলে দুটো। বর্ণালির রেখাও সাধারণ যন্ত্রে একটা দেখায়, শক্তিশালী যন্ত্রে বোঝা যায় অনেকগুলো ক্ষুদ্র রেখা।"),
            new AtomicModelContent.Example(15, "দুটো আলপিন আর সুতা দিয়ে উপবৃত্ত আঁকো", "কাগজে দুটো আলপিন গেঁথে একটা সুতার ফাঁস দুটোর ওপর পরাও। পেনসিল দিয়ে সুতা টানটান রেখে ঘোরাও, উপবৃত্ত আঁকা হবে। পিন দুটো যত কাছে আনবে, আকৃতি তত বৃত্তের মতো হবে। পৃথিবীর কক্ষপথও আসলে একটু উপবৃত্তাকার।"),
            new AtomicModelContent.Example(16, "মোবাইলের আপডেটের মতো", "মোবাইলের নতুন আপডেট আগের সমস্যা ঠিক করে, তবু কিছুদিন পর আবার নতুন আপডেট আসে। পরমাণু মডেলও তেমন: রাদারফোর্ডের ত্রুটি বোর ঠিক করলেন, বোরের ত্রুটি পরের বিজ্ঞানীরা ঠিক করলেন। বিজ্ঞান এভাবেই এগোয়।")
        };
        internal const string SuccessEyebrow = "বোরের পরমাণু মডেলের সাফল্য";
        internal const string SuccessTitle = "রাদারফোর্ড যা পারেননি, বোর যা পারলেন";

        internal const string RuthEyebrow = "১৯১১ · বিজ্ঞানী রাদারফোর্ড";
        internal const string RuthTitle = "সৌর মডেল বা নিউক্লিয়ার মডেল";
        internal static readonly string[] RuthPoints =
        {
            "পরমাণুর মাঝখানে একটি কেন্দ্র আছে: নিউক্লিয়াস। এর ভেতরে প্রোটন ও নিউট্রন, তাই পরমাণুর প্রায় সব ভর এখানেই।",
            "নিউক্লিয়াস খুব ছোট। পরমাণুর বেশির ভাগ জায়গা ফাঁকা।",
            "যতগুলো প্রোটন, ঠিক ততগুলো ইলেকট্রন বাইরে ঘোরে। তাই পরমাণু সামগ্রিকভাবে চার্জ-নিরপেক্ষ।",
            "ধনাত্মক নিউক্লিয়াস ঋণাত্মক ইলেকট্রনকে টানে। এই কেন্দ্রমুখী টানের জন্যই ইলেকট্রন ঘুরতে থাকে।"
        };
        /// <summary>
        /// The first body quotes the "solar-system comparison" button label, the same label
        /// RuthTeacher quotes. Its closing informal "press and see" is rewritten by Formal.
        /// </summary>
        internal static readonly AtomicModelContent.Example[] RuthExamples =
        {
            new AtomicModelContent.Example(0, "সূর্য ও পৃথিবী", "পৃথিবী সূর্যের চারদিকে ঘোরে মহাকর্ষের টানে। ইলেকট্রন নিউক্লিয়াসের চারদিকে ঘোরে বৈদ্যুতিক আকর্ষণে। \"সৌরজগৎ তুলনা\" চেপে দেখো।"),
            new AtomicModelContent.Example(1, "দড়িতে বাঁধা ঢিল ঘোরানো", "হাত দড়ি টেনে রাখে বলে ঢিল বৃত্তে ঘোরে। দড়ি ছেড়ে দিলে ঢিল ছুটে যায়। পরমাণুতে \"দড়ির টান\"-এর কাজটা করে নিউক্লিয়াসের আকর্ষণ বল।"),
            new AtomicModelContent.Example(2, "মাঠের মাঝে একটা মার্বেল", "পরমাণুকে যদি একটা ফুটবল স্টেডিয়ামের সমান বড় করা হয়, তাহলে নিউক্লিয়াস হবে মাঠের ঠিক মাঝখানে রাখা একটা মার্বেলের মতো। বাকি সব প্রায় ফাঁকা!"),
            new AtomicModelContent.Example(3, "সোনার পাত পরীক্ষা", "রাদারফোর্ড পাতলা সোনার পাতে আলফা কণা ছুড়েছিলেন। বেশির ভাগ কণা সোজা পার হয়ে গেল, খুব অল্প কিছু ধাক্কা খেয়ে ফিরে এল। এ থেকেই বোঝা গেল: পরমাণু প্রায় ফাঁকা, মাঝে ছোট্ট ভারী কেন্দ্র।")
        };
        /// <summary>
        /// Already polite. Its closing question leads into the next tab, on the model's
        /// limitations.
        /// </summary>
        internal const string RuthTeacher = "\"সৌরজগৎ তুলনা\" চাপলে নিউক্লিয়াস সূর্য আর ইলেকট্রনগুলো গ্রহ হয়ে যায়। শিক্ষার্থীদের জিজ্ঞেস করুন: সূর্যের কি চার্জ আছে? এই প্রশ্ন থেকেই পরের ট্যাবের সীমাবদ্ধতায় যাওয়া যায়।";

        internal const string FallEyebrow = "রাদারফোর্ড মডেলের সীমাবদ্ধতা";
        internal const string FallTitle = "কেন এই মডেল পুরোপুরি ঠিক নয়";
        /// <summary>
        /// The last point opens with bold rich-text tags, so it renders as intended only in a text
        /// component with rich text enabled.
        /// </summary>
        internal static readonly string[] FallPoints =
        {
            "ইলেকট্রনের কক্ষপথের আকার (ব্যাসার্ধ) ও আকৃতি কেমন, তা বলতে পারেনি।",
            "সূর্য ও গ্রহের কোনো চার্জ নেই, কিন্তু নিউক্লিয়াস ও ইলেকট্রনের চার্জ আছে। তাই সৌরজগতের সাথে তুলনা পুরোপুরি ঠিক নয়।",
            "একাধিক ইলেকট্রন থাকলে তারা কীভাবে সাজানো থাকে, তা বলেনি।",
            "<b>ম্যাক্সওয়েলের তত্ত্ব:</b> ঘূর্ণায়মান চার্জ ক্রমাগত শক্তি হারায়। তাহলে ইলেকট্রন ঘুরতে ঘুরতে ছোট বৃত্তে নেমে নিউক্লিয়াসে পড়ে যেত, পরমাণুই থাকত না। বাস্তবে তা ঘটে না।"
        };
        /// <summary>
        /// The third body addresses the reader with the informal "your", which the FormalPairs row
        /// turns into the polite form.
        /// </summary>
        internal static readonly AtomicModelContent.Example[] FallExamples =
        {
            new AtomicModelContent.Example(4, "ঘুরন্ত লাটিম", "লাটিম ঘোরার সময় ঘর্ষণে একটু একটু করে শক্তি হারায়, ঘোরা ধীর হয়, তারপর হেলে পড়ে যায়। ম্যাক্সওয়েলের তত্ত্ব মানলে ইলেকট্রনেরও একই দশা হওয়ার কথা।"),
            new AtomicModelContent.Example(5, "বেসিনের পানির ঘূর্ণি", "বেসিন বা বালতির ছিদ্র খুলে দিলে পানি ঘুরতে ঘুরতে ক্রমশ ছোট বৃত্তে মাঝখানের ছিদ্রে চলে যায়। ছবির ইলেকট্রনের প্যাঁচানো পথ ঠিক এমন দেখতে। ক্লাসে এক বোতল পানি আর একটা বালতি দিয়েই দেখানো যায়।"),
            new AtomicModelContent.Example(6, "অথচ আমরা টিকে আছি", "তোমার শরীর, টেবিল, বাতাস, সবই পরমাণু দিয়ে তৈরি, আর সেগুলো ধসে পড়ছে না। এই প্রমাণ থেকেই বোঝা যায় নতুন মডেল দরকার। সেটাই বোরের মডেল।")
        };
        /// <summary>
        /// Quotes the "release the electron" label; the FormalPairs row for "release" would also
        /// change this quoted label if the text went through Formal.
        /// </summary>
        internal const string FallTeacher = "\"ইলেকট্রন ছেড়ে দাও\" চাপলে ইলেকট্রন আলো ছাড়তে ছাড়তে প্যাঁচানো পথে নিউক্লিয়াসে পড়ে। পাঠ্যবইয়ের চিত্র 3.02 এটাই দেখায়। দেখার পর জিজ্ঞেস করুন: বাস্তবে এমন হলে কী হতো?";

        internal const string BohrEyebrow = "১৯১৩ · বিজ্ঞানী নীলস্ বোর · হাইড্রোজেন পরমাণু";
        internal const string BohrTitle = "বোরের পরমাণু মডেল";
        /// <summary>
        /// Italic rich-text tags wrap the whole relation, which BohrPoints[2] introduces with a
        /// trailing colon.
        /// </summary>
        internal const string BohrFormula = "<i>E = hν = hc/λ</i>";
        internal const string JumpPrompt = "একটি শক্তিস্তরের বোতাম চাপো, ইলেকট্রন লাফ দেবে, আর এখানে হিসাব দেখাবে।";
        /// <summary>
        /// Point 1 is the angular-momentum rule in italic tags. Point 2 puts absorb and emit in
        /// bold and ends with a colon before the energy amount.
        /// </summary>
        internal static readonly string[] BohrPoints =
        {
            "ইলেকট্রন যেকোনো কক্ষপথে ঘুরতে পারে না, শুধু কিছু নির্দিষ্ট ব্যাসার্ধের বৃত্তাকার কক্ষপথে ঘোরে। এদের বলে প্রধান শক্তিস্তর বা শেল বা স্থির কক্ষপথ: n = ১ (K), ২ (L), ৩ (M), ৪ (N)...। স্থির কক্ষপথে ঘোরার সময় ইলেকট্রন শক্তি শোষণ বা বিকিরণ করে না।",
            "কৌণিক ভরবেগ নির্দিষ্ট মাপের: <i>mvr = nh/2π</i>",
            "নিম্ন স্তর থেকে উচ্চ স্তরে গেলে শক্তি <b>শোষণ</b>, উচ্চ থেকে নিম্ন স্তরে এলে শক্তি <b>বিকিরণ</b> করে। শক্তির পরিমাণ:"
        };
        internal const string LadderEyebrow = "শক্তির সিঁড়ি (স্কেল মেনে আঁকা)";
        internal const string LadderNote = "সিঁড়ির ধাপে ক্লিক করলেও ইলেকট্রন লাফাবে। ওপরের ধাপগুলো কাছাকাছি, নিচের ধাপে অনেক বড় ফাঁক।";
        /// <summary>
        /// Axis labels run from violet at 380 nm through 560 nm to red at 750 nm.
        /// </summary>
        internal static readonly string[] SpecAxis = { "৩৮০ nm (বেগুনি)", "৫৬০ nm", "৭৫০ nm (লাল)" };
        internal const string SpecEyebrow = "পারমাণবিক বর্ণালি (atomic spectra)";
        internal const string SpecNote = "ইলেকট্রন নিচে নামলে যে আলো বের হয়, তা প্রিজমের মধ্য দিয়ে পাঠালে এমন আলাদা আলাদা রঙের রেখা দেখা যায়। n = ৩, ৪, ৫ থেকে n = ২-এ নামিয়ে দেখো।";
        internal const string SpecClear = "মুছে ফেলো";
        /// <summary>
        /// Six examples with icons 7 to 12. The fourth uses sodium's 589 nm yellow light as
        /// everyday evidence of emission.
        /// </summary>
        internal static readonly AtomicModelContent.Example[] BohrExamples =
        {
            new AtomicModelContent.Example(7, "লিফট শুধু তলায় থামে", "লিফট ২ তলা বা ৩ তলায় থামে, আড়াই তলায় থামে না। ইলেকট্রনও শুধু n = ১, ২, ৩... স্তরে থাকে, মাঝখানে নয়।"),
            new AtomicModelContent.Example(8, "ঢাল বনাম সিঁড়ি", "ঢাল (ramp) বেয়ে উঠলে যেকোনো উচ্চতায় দাঁড়ানো যায়। সিঁড়িতে শুধু ধাপের ওপর দাঁড়ানো যায়, দুই ধাপের মাঝখানে নয়। রাদারফোর্ডের ইলেকট্রন যেন ঢালে, যেকোনো দূরত্বে ঘুরতে পারে। বোরের ইলেকট্রন সিঁড়িতে, শুধু নির্দিষ্ট ধাপে থাকে। ধাপে উঠতে শক্তি লাগে (শোষণ), নামলে শক্তি বেরোয় (বিকিরণ), আর ধাপ যত উঁচু শক্তি তত বেশি।"),
            new AtomicModelContent.Example(9, "কয়েন দিয়ে দাম দেওয়া", "দোকানে ১, ২ বা ৫ টাকার কয়েন দিয়ে দাম দেওয়া যায়, কিন্তু ১.৩৭ টাকা দেওয়া যায় না। কৌণিক ভরবেগও তেমনি h/2π-এর পূর্ণ গুণিতক: mvr = nh/2π, যেখানে n = ১, ২, ৩... কখনো ১.৫ হয় না।"),
            new AtomicModelContent.Example(10, "চুলায় ঝোল পড়লে হলুদ শিখা", "তরকারির ঝোল উথলে গ্যাসের চুলায় পড়লে নীল শিখা হঠাৎ হলুদ হয়ে যায়। ঝোলের লবণে (NaCl) থাকা সোডিয়ামের ইলেকট্রন তাপ থেকে শক্তি নিয়ে ওপরে ওঠে, নামার সময় হলুদ আলো (৫৮৯ nm) দেয়। রাস্তার হলুদ সোডিয়াম বাতিও একই কারণে হলুদ।"),
            new AtomicModelContent.Example(11, "অন্ধকারে জ্বলা স্টিকার", "ঘরের দেয়ালের তারা-স্টিকার বা ঘড়ির কাঁটা আলোতে রাখলে শক্তি শোষণ করে (ইলেকট্রন ওপরে ওঠে)। বাতি নেভালে সেই শক্তি ধীরে ধীরে আলো হয়ে বেরোয় (ইলেকট্রন নেমে আসে)। শোষণ আর বিকিরণ একই জিনিসে দেখা যায়।"),
            new AtomicModelContent.Example(12, "আতশবাজি ও নিয়ন সাইন", "আতশবাজির নানা রং আসে বিভিন্ন ধাতুর পরমাণু থেকে, আর দোকানের লাল নিয়ন সাইন আসে নিয়ন গ্যাস থেকে। প্রতিটি মৌলের ইলেকট্রন নিজস্ব মাপে লাফ দেয়, তাই প্রতিটির রং আলাদা।")
        };
        /// <summary>
        /// The ratio 1 : 4 : 9 : 16 : 25 is n² for n = 1 to 5. The quoted "show true proportions"
        /// label ends in the verb that the last FormalPairs row rewrites.
        /// </summary>
        internal const string BohrTeacher = "\"আসল অনুপাতে দেখাও\" চাপলে কক্ষপথগুলো ১ : ৪ : ৯ : ১৬ : ২৫ অনুপাতে আঁকা হয় (r ∝ n²)। শিক্ষার্থীরা দেখবে বাইরের কক্ষপথ কত দ্রুত বড় হয়। \"নিজে নিজে চলুক\" চালু রেখে ক্লাসে দেখান। একজন শিক্ষার্থীকে n = ৩ → ২ লাফ দেওয়াতে বলুন: লাল রেখা আসবে (৬৫৬ nm)। তারপর ২ → ১ করলে আলো চোখে দেখা যাবে না, কারণ সেটা অতিবেগুনি। কেন, সেটা নিয়ে আলোচনা করুন।";

        internal const string CdEyebrow = "হাতে-কলমে · খরচ প্রায় শূন্য";
        internal const string CdTitle = "পুরোনো CD দিয়ে বর্ণালি দেখো";
        /// <summary>
        /// Every step uses informal phrases that FormalPairs matches exactly: take the DVD, will
        /// use (with its full stop), hold tilted, will see the colors, do the work, and will not
        /// look. A change to any of these phrases must be copied into its row, or Formal will skip
        /// it.
        /// </summary>
        internal static readonly string[] CdSteps =
        {
            "একটা পুরোনো CD বা DVD নাও। চকচকে দিকটা ব্যবহার করবে।",
            "টিউবলাইট বা এনার্জি বাল্বের দিকে CD-টা একটু হেলিয়ে ধরো, যাতে আলো প্রতিফলিত হয়ে চোখে আসে।",
            "দেখবে রঙগুলো আলাদা আলাদা দাগ বা রেখার মতো, মাঝে অন্ধকার ফাঁক। কারণ বাল্বের ভেতরের পারদ পরমাণুর ইলেকট্রন শুধু নির্দিষ্ট মাপে লাফ দেয়। এটাই রেখা বর্ণালি।",
            "এবার জানালা দিয়ে আসা দিনের আলোতে একই কাজ করো (সূর্যের দিকে সরাসরি তাকাবে না)। এবার রংগুলো রংধনুর মতো টানা, কোনো ফাঁক নেই।"
        };
        internal const string CdNote = "তুলনা করে শিক্ষার্থীরা নিজের চোখে দেখবে, পরমাণু থেকে আসা আলো কেন রেখায় রেখায় আসে।";

        /// <summary>
        /// answer is a zero-based index into options, and why is the explanation text.
        /// </summary>
        internal struct Question
        {
            public string q, why; public string[] options; public int answer;
            public Question(string q, string[] options, int answer, string why) { this.q = q; this.options = options; this.answer = answer; this.why = why; }
        }
        /// <summary>
        /// Every question has four options, and the answers use indices 0 to 2. For example, the
        /// first question's answer 1 selects its second option, the year its explanation repeats,
        /// and the last question's 0 selects the first formula.
        /// </summary>
        internal static readonly AtomicModelContent.Question[] Quiz = new[]
        {
            new AtomicModelContent.Question("রাদারফোর্ড তাঁর পরমাণু মডেল কত সালে দেন?",
                new[]{"১৯০৪","১৯১১","১৯১৩","১৯৩২"}, 1, "১৯১১ সালে রাদারফোর্ড, আর ১৯১৩ সালে বোর তাঁর মডেল দেন।"),
            new AtomicModelContent.Question("রাদারফোর্ড মডেলকে \"সৌর মডেল\" বলা হয় কেন?",
                new[]{"নিউক্লিয়াস সূর্যের মতো গরম","এটিকে সৌরজগতের সাথে তুলনা করা হয়েছে","ইলেকট্রন আলো দেয়","সূর্যে এটি আবিষ্কৃত"}, 1, "গ্রহ যেমন সূর্যকে কেন্দ্র করে ঘোরে, ইলেকট্রন তেমনি নিউক্লিয়াসকে কেন্দ্র করে ঘোরে।"),
            new AtomicModelContent.Question("ম্যাক্সওয়েলের তত্ত্ব মানলে রাদারফোর্ড মডেলের ইলেকট্রনের কী হওয়ার কথা?",
                new[]{"বাইরে ছিটকে যাবে","একই কক্ষপথে চিরকাল ঘুরবে","শক্তি হারিয়ে নিউক্লিয়াসে পড়বে","প্রোটনে পরিণত হবে"}, 2, "ঘূর্ণায়মান চার্জ শক্তি বিকিরণ করে, তাই কক্ষপথ ছোট হতে হতে ইলেকট্রন নিউক্লিয়াসে পড়ার কথা।"),
            new AtomicModelContent.Question("n = ২ হলে প্রধান শক্তিস্তরের নাম কী?",
                new[]{"K","L","M","N"}, 1, "n = ১ → K, n = ২ → L, n = ৩ → M, n = ৪ → N।"),
            new AtomicModelContent.Question("ইলেকট্রন উচ্চ শক্তিস্তর থেকে নিম্ন শক্তিস্তরে নামলে কী ঘটে?",
                new[]{"শক্তি শোষণ করে","শক্তি বিকিরণ করে","কিছুই ঘটে না","নিউক্লিয়াস ভেঙে যায়"}, 1, "নামার সময় শক্তি আলো হিসেবে বের হয়: E = hν = hc/λ।"),
            new AtomicModelContent.Question("বোর মডেলে ইলেকট্রনের কৌণিক ভরবেগ কোনটি?",
                new[]{"mvr = nh/2π","mvr = 2πh/n","E = mc²","mv = h/λ"}, 0, "বোরের শর্ত: mvr = nh/2π, যেখানে n = ১, ২, ৩...")
        };
        /// <summary>
        /// Its informal "check" is covered by a FormalPairs row.
        /// </summary>
        internal const string QuizTitle = "নিজেকে যাচাই করো";
    }
}
