/*
 * Holds the Bangla display text and small lookup tables for a five-part chemistry module on
 * radioactive isotopes, plus helpers that turn numbers into Bangla digits. Most tables are
 * parallel arrays, so entries at the same index belong together: per part (labels, textbook tags,
 * hints), per ray (names, captions, reasons, the absorption grid), or per appliance (labels and
 * wattages). The Med and Example structs bundle the fields of one card, so each card is one array
 * element. Nothing in the class writes to these tables after static initialization.
 */
namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    /// <summary>
    /// Ch.3 · Module 10 — তেজস্ক্রিয় আইসোটোপ.
    /// All Bangla display copy, keyed by part.
    /// </summary>
    internal static class RadioactiveContent
    {
        // ------------------------------------------------------------ tabs
        internal static readonly string[] PartLabels =
        {
            "তেজস্ক্রিয়তা",
            "চিকিৎসাক্ষেত্রে",
            "কৃষিক্ষেত্রে",
            "বিদ্যুৎ উৎপাদনে",
            "ক্ষতিকর প্রভাব"
        };

        /// <summary>Bangla textbook item number for each part.</summary>
        internal static readonly string[] PartTags =
        {
            "৩.১০",
            "৩.১০.১",
            "৩.১০.২",
            "৩.১০.৩",
            "৩.১০.৪"
        };

        /// <summary>
        /// One hint per part, in the same order as PartLabels and PartTags; all three arrays hold
        /// five entries, so adding a part means adding to each of them.
        /// </summary>
        internal static readonly string[] Hints =
        {
            "ঘোরান · জুম করুন · রশ্মি ছেড়ে দেখুন",
            "ঘোরান · জুম করুন · কাচের শরীর · বিন্দুতে চাপুন",
            "ঘোরান · জুম করুন · মাটি কেটে দেখানো",
            "ঘোরান · জুম করুন · কণা কম করে দেখানো",
            "ঘোরান · জুম করুন · কোষের DNA"
        };

        /// <summary>
        /// Lines with inline &lt;b&gt;…&lt;/b&gt; tags elsewhere in this class depend on the
        /// display rendering them as bold; the tags are plain characters inside the strings.
        /// </summary>
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";

        // ---------------------------------------------------- tab ① decay data
        internal static readonly string[] RayNames =
        {
            "α আলফা",
            "β বিটা",
            "γ গামা"
        };

        /// <summary>
        /// Shorter ray names, indexed like RayNames (0 alpha, 1 beta, 2 gamma); the same ray index
        /// is used by RayCaps, RayWhy, the first dimension of Stops and Med.ray.
        /// </summary>
        internal static readonly string[] RayShort =
        {
            "আলফা (α)",
            "বিটা (β)",
            "গামা (γ)"
        };

        /// <summary>
        /// Barriers ordered from weakest to strongest; this index is the second dimension of Stops.
        /// </summary>
        internal static readonly string[] WallNames =
        {
            "কাগজ",
            "অ্যালুমিনিয়াম",
            "সীসা"
        };

        /// <summary>Caption shown when each ray is emitted.</summary>
        internal static readonly string[] RayCaps =
        {
            "<b>আলফা (α) বের হলো:</b> নিউক্লিয়াস থেকে ২টি প্রোটন ও ২টি নিউট্রনের একটি টুকরো ছিটকে গেল। প্রোটন কমল, তাই মৌলটিই বদলে গেল।",
            "<b>বিটা (β) বের হলো:</b> একটি নিউট্রন বদলে প্রোটন হলো (ঝলক দেওয়া কণাটি), আর একটি দ্রুতগামী ইলেকট্রন বেরিয়ে গেল।",
            "<b>গামা (γ) বের হলো:</b> কোনো কণা নয়, শক্তিশালী আলোর মতো তরঙ্গ। নিউক্লিয়াসের কণা একই থাকল, শুধু বাড়তি শক্তি বেরিয়ে গেল।"
        };

        /// <summary>
        /// One reason per ray, in the same 0 alpha, 1 beta, 2 gamma order as RayCaps.
        /// </summary>
        internal static readonly string[] RayWhy =
        {
            "আলফা কণা ভারী আর ধীর, তাই এক টুকরো কাগজেই আটকে যায়।",
            "বিটা (ইলেকট্রন) কাগজ পার হয়, কিন্তু পাতলা অ্যালুমিনিয়ামের পাতে আটকায়।",
            "গামা রশ্মি সবচেয়ে শক্তিশালী। কাগজ, অ্যালুমিনিয়াম পার হয়ে যায়, পুরু সীসা এর বেশির ভাগ আটকে দেয়।"
        };

        /// <summary>[ray, wall] true = absorbed.</summary>
        internal static readonly bool[,] Stops =
        {
            { true, true, true },
            { false, true, true },
            { false, false, true }
        };

        // ---------------------------------------------------- tab ② uses data
        internal static readonly string[] UseNames =
        {
            "চিকিৎসা",
            "কৃষি",
            "বিদ্যুৎ",
            "সাবধানতা"
        };

        /// <summary>Subtitle line on each use tile.</summary>
        internal static readonly string[] UseSubs =
        {
            "রোগ নির্ণয় ও ক্যান্সার নিরাময়",
            "সার, কীটনাশক, উন্নত ফসল",
            "নিউক্লিয়ার বিদ্যুৎকেন্দ্র",
            "ক্ষতিকর প্রভাব"
        };

        /// <summary>Large numbers on the overview factboard.</summary>
        internal static readonly string[] FactValues =
        {
            "৩০০০+",
            "কিছু",
            "বাকিগুলো"
        };

        /// <summary>
        /// Paired by index with FactValues, so FactValues[0] is the big figure shown above
        /// FactLabels[0].
        /// </summary>
        internal static readonly string[] FactLabels =
        {
            "তেজস্ক্রিয় আইসোটোপ জানা আছে",
            "প্রকৃতিতে পাওয়া গেছে",
            "গবেষণাগারে তৈরি"
        };

        /// <summary>
        /// Example cards for the decay part; each element fills all four Example fields.
        /// </summary>
        internal static readonly Example[] DecayExamples =
        {
            new Example
            {
                // The icon is stored as a plain integer; nothing in this class checks its range or
                // meaning.
                icon = 24,
                title = "এক্স-রে রুমের সীসার অ্যাপ্রন",
                tag = "সীসা",
                body = "হাসপাতালে এক্স-রে করার সময় টেকনিশিয়ান সীসা মেশানো ভারী অ্যাপ্রন পরেন, দেয়ালেও সীসা থাকে। কারণ এমন শক্তিশালী রশ্মি কাগজ বা পাতলা ধাতু সহজে পার হয়ে যায়, কিন্তু সীসা এর বেশির ভাগ আটকে দেয়।"
            }
        };

        // ---------------------------------------------------- tab ② medicine
        /// <summary>Body zones, head→hip (brain, throat, chest, spine, blood).</summary>
        internal static readonly string[] Zones =
        {
            "মস্তিষ্ক",
            "থাইরয়েড (গলা)",
            "বুকের টিউমার",
            "হাড় (মেরুদণ্ড)",
            "রক্ত"
        };

        /// <summary>Medicine cards. zone = body zone the aim
        /// resolves at (0 brain · 1 throat · 2 chest · 3 spine · 4 blood);
        /// ray = 0 alpha · 1 beta · 2 gamma.</summary>
        internal struct Med
        {
            /// <summary>
            /// Key is a short identifier; each of the five cards in Meds uses a different key.
            /// </summary>
            public string key;
            /// <summary>
            /// Written with Unicode superscript digits, which Bn leaves unchanged because they fall
            /// outside '0'..'9'.
            /// </summary>
            public string iso;
            public string name;
            /// <summary>
            /// Unlike iso, desc contains ASCII digits such as 99, so passing it through Bn would
            /// turn them into Bangla digits.
            /// </summary>
            public string desc;
            public string act;
            public string cap;
            public string ask;
            public string why;
            /// <summary>
            /// Optional: a struct field that no initializer sets stays null, as it does for the
            /// diagnosis card.
            /// </summary>
            public string cure;
            /// <summary>
            /// Index into Zones, valid range 0 to 4.
            /// </summary>
            public int zone;
            /// <summary>
            /// Index into the ray arrays, valid range 0 to 2.
            /// </summary>
            public int ray;
        }

        /// <summary>
        /// Five cards whose zone values are 3, 1, 2, 0 and 4, so each body zone is the target of
        /// exactly one card; ray values are 2, 1, 2, 2, 1, so only beta and gamma appear.
        /// </summary>
        internal static readonly Med[] Meds =
        {
            new Med
            {
                // The diagnosis card sets no cure, so any reader of Meds[i].cure must allow null
                // here.
                key = "diag", iso = "⁹⁹Tc", name = "রোগ নির্ণয়", desc = "টেকনিশিয়াম-99 · গামা রশ্মি", act = "ইনজেকশন দিন",
                zone = 3, ray = 2,
                cap = "<b>টেকনিশিয়াম-99</b> ইনজেকশনে রক্তে ঢুকে রোগাক্রান্ত হাড়ে জমা হচ্ছে, তারপর গামা রশ্মি ছাড়ছে।",
                ask = "এই রোগীর হাড়ে সমস্যা। টেকনিশিয়াম-99 কোথায় জমা হলে সমস্যার ছবি পাওয়া যাবে?",
                why = "রোগাক্রান্ত হাড়ে টেকনিশিয়াম বেশি জমে, তাই ক্যামেরার ছবিতে সেই জায়গা উজ্জ্বল দেখায়।"
            },
            new Med
            {
                key = "thy", iso = "¹³¹I", name = "থাইরয়েড ক্যান্সার", desc = "আয়োডিন-131 · বিটা রশ্মি", act = "দ্রবণ পান করান",
                zone = 1, ray = 1,
                cap = "<b>আয়োডিন-131</b> দ্রবণ পান করার পর গলার থাইরয়েডে পৌঁছায়। এর বিটা রশ্মি ক্যান্সার কোষ ধ্বংস করে। থাইরয়েড ক্যান্সারেই প্রথম তেজস্ক্রিয় আইসোটোপ দিয়ে নিরাময় করা হয়।",
                ask = "আয়োডিন-131 দ্রবণ পান করলে শরীরের কোন অঙ্গে গিয়ে জমবে?",
                why = "থাইরয়েড শরীরের আয়োডিন জমা রাখে, তাই পান করা আয়োডিন-131 সোজা সেখানেই যায়।",
                cure = "থাইরয়েড আয়োডিন জমা রাখে, তাই পান করা আয়োডিন-131 সোজা সেখানেই যায়। শরীরের অন্য জায়গায় তেমন ক্ষতি করে না।"
            },
            new Med
            {
                key = "co", iso = "⁶⁰Co", name = "টিউমারের চিকিৎসা", desc = "কোবাল্ট-60 · গামা রশ্মি", act = "রশ্মি চালু করুন",
                zone = 2, ray = 2,
                cap = "<b>কোবাল্ট-60</b> যন্ত্র বাইরে থেকে চারদিক ঘুরে টিউমারে গামা রশ্মি ফেলে। সব দিকের রশ্মি এক জায়গায় মেলে, তাই টিউমার সবচেয়ে বেশি রশ্মি পায়।",
                ask = "কোবাল্ট-60-এর গামা রশ্মি কোথায় ফেলতে হবে?",
                why = "রশ্মি শুধু টিউমারের দিকে তাক করা হয়, যাতে আশপাশের সুস্থ কোষের ক্ষতি কম হয়।",
                cure = "যন্ত্রটি টিউমারকে কেন্দ্র করে ঘোরে। প্রতিটি দিক থেকে আসা রশ্মি অল্প, কিন্তু টিউমারে সব মিলে অনেক।"
            },
            new Med
            {
                key = "ir", iso = "Ir", name = "ব্রেইন ক্যান্সার", desc = "ইরিডিয়াম আইসোটোপ", act = "উৎস বসান",
                zone = 0, ray = 2,
                cap = "<b>ইরিডিয়াম</b> আইসোটোপ মস্তিষ্কের ক্যান্সারের কাছে বসিয়ে ভেতর থেকে রশ্মি দেওয়া হয়।",
                ask = "ব্রেইন ক্যান্সারের চিকিৎসায় ইরিডিয়াম আইসোটোপ কোথায় বসাতে হবে?",
                why = "উৎসটি মস্তিষ্কের ক্যান্সারের একদম কাছে বসানো হয়।",
                cure = "উৎসটি ক্যান্সারের একদম কাছে থাকে, তাই আশপাশের সুস্থ মস্তিষ্ক কম রশ্মি পায়।"
            },
            new Med
            {
                key = "p32", iso = "³²P", name = "রক্তের লিউকেমিয়া", desc = "ফসফরাস-32 এর ফসফেট", act = "ইনজেকশন দিন",
                zone = 4, ray = 1,
                cap = "<b>ফসফরাস-32-এর ফসফেট</b> রক্তে মিশে সারা শরীরে ঘোরে আর রক্তের ক্যান্সার কোষে কাজ করে।",
                ask = "লিউকেমিয়া কোথাকার ক্যান্সার? ফসফরাস-32 কোথায় কাজ করবে?",
                why = "লিউকেমিয়া রক্তের ক্যান্সার, তাই ওষুধ রক্তে মিশে সারা শরীরে কাজ করে।",
                cure = "লিউকেমিয়া রক্তের ক্যান্সার, তাই ওষুধও রক্তের সাথে সারা শরীরে ঘোরে।"
            }
        };

        /// <summary>
        /// Example cards for the medicine part, in the same Example shape as the other example
        /// arrays.
        /// </summary>
        internal static readonly Example[] MedExamples =
        {
            new Example
            {
                // Each example array in this class uses different icon values, so the values alone
                // do not show which part a card belongs to.
                icon = 25,
                title = "হাসপাতালের নিউক্লিয়ার মেডিসিন বিভাগ",
                tag = "নির্ণয়",
                body = "বাংলাদেশের অনেক মেডিকেল কলেজে নিউক্লিয়ার মেডিসিন কেন্দ্র আছে। সেখানে অল্প মাত্রার তেজস্ক্রিয় আইসোটোপ দিয়ে হাড়, থাইরয়েড বা কিডনির ছবি তোলা হয়।"
            }
        };

        // ------------------------------------------------ tab ③ agriculture data
        internal static readonly string[] PlantParts =
        {
            "মূল",
            "কাণ্ড",
            "পাতা",
            "ধানের শীষ",
            "খালি মাটি"
        };

        /// <summary>
        /// Example cards for the agriculture part.
        /// </summary>
        internal static readonly Example[] AgriExamples =
        {
            new Example
            {
                // Same four-field Example layout; title and tag are short labels, and body is the
                // longer paragraph.
                icon = 26,
                title = "নতুন জাতের ধান",
                tag = "ফসলের মানোন্নয়ন",
                body = "নিয়ন্ত্রিত তেজস্ক্রিয় রশ্মি বীজের কোষের জিনে পরিবর্তন আনে। এভাবে উন্নত মানের ফসলের জাত তৈরি করা হয়।"
            }
        };

        // ------------------------------------------------ tab ④ energy data
        internal static readonly string[] PlantSteps =
        {
            "ফিশনে তাপ তৈরি",
            "তাপে পানি বাষ্প হয়",
            "বাষ্পে টারবাইন ঘোরে",
            "জেনারেটর ঘোরে",
            "বাড়িতে বিদ্যুৎ"
        };

        /// <summary>
        /// Short stage names paired by index with PlantSteps; both arrays hold five entries, from
        /// reactor to home.
        /// </summary>
        internal static readonly string[] PlantStages =
        {
            "চুল্লি",
            "বাষ্প",
            "টারবাইন",
            "জেনারেটর",
            "বাড়ি"
        };

        /// <summary>
        /// The 20-second target and the control-rod behaviour are described only in this text;
        /// nothing in this class enforces them.
        /// </summary>
        internal const string ReactorBody = "কালো <b>নিয়ন্ত্রণ দণ্ড</b> নিউট্রন শুষে নেয়। দণ্ড বেশি নামালে বিক্রিয়া কমে, ওঠালে বাড়ে। তাপ সবুজ ঘরে রেখে <b>২০ সেকেন্ড</b> বিদ্যুৎ বানান। মাঝে মাঝে হঠাৎ বদল আসবে, সামলাতে হবে!";
        /// <summary>
        /// The 2400 figure here is in megawatts, while AppWatts holds plain watts, so any
        /// comparison between them must scale by 1,000,000 (2400 MW ÷ 1500 W = 1,600,000 air
        /// conditioners).
        /// </summary>
        internal const string RooppurBody = "বাংলাদেশ সরকার পাবনা জেলার রূপপুরে পারমাণবিক বিদ্যুৎকেন্দ্র স্থাপন করছে। স্থাপিত হলে <b>২৪০০ মেগাওয়াট</b> বিদ্যুৎ উৎপাদন হবে বলে আশা করা হচ্ছে। এটি কতটুকু?";

        // ------------------------------------------------------- 3.10.4 data
        internal static readonly Example[] HarmHistory =
        {
            new Example
            {
                // Entries keep the Example layout, and the year is written inside title rather
                // than in a separate field.
                icon = 28,
                title = "১৯৪৫ · হিরোশিমা ও নাগাসাকি",
                tag = "যুদ্ধ",
                body = "দ্বিতীয় বিশ্বযুদ্ধে জাপানের এই দুই শহরে পারমাণবিক বোমার বিস্ফোরণে কয়েক লক্ষ জীবন ধ্বংস হয়েছে।"
            },
            new Example
            {
                icon = 29,
                title = "১৯৮৬ · চেরনোবিল",
                tag = "দুর্ঘটনা",
                body = "এখানকার পারমাণবিক বিদ্যুৎকেন্দ্রে দুর্ঘটনায় অনেক প্রাণ হারিয়েছে এবং ঐ এলাকার পরিবেশ দূষিত হয়েছে। বইয়ে জায়গাটিকে রাশিয়ার বলা হয়েছে; তখন এটি সোভিয়েত ইউনিয়নের অংশ ছিল, এখন ইউক্রেনে।"
            }
        };

        /// <summary>
        /// Headings for the harmful-effects part, which sits at index 4 of PartLabels and PartTags.
        /// </summary>
        internal const string HarmEyebrow = "তেজস্ক্রিয় আইসোটোপের ক্ষতিকর প্রভাব";
        internal const string HarmTitle = "রশ্মি যখন DNA-তে আঘাত করে";
        /// <summary>
        /// Names the same three rays as RayNames, in the same alpha, beta, gamma order.
        /// </summary>
        internal const string HarmBody = "আলফা, বিটা ও গামা রশ্মি কোষের <b>জিনগত পরিবর্তন</b> ঘটাতে পারে, যার ফলে ক্যান্সারের মতো রোগ হতে পারে। 3D-তে দেখুন, রশ্মি DNA-র সিঁড়ির ধাপে আঘাত করলে কী হয়।";

        // ============================================================ headings
        internal const string DecayEyebrow = "তেজস্ক্রিয় আইসোটোপ";
        /// <summary>
        /// Heading strings for the decay part, which sits at index 0 of the part arrays.
        /// </summary>
        internal const string DecayTitle = "নিজে নিজে ভাঙা নিউক্লিয়াস";
        /// <summary>
        /// Tells the reader to press the buttons, one per ray, each showing the matching caption
        /// from RayCaps.
        /// </summary>
        internal const string DecayBody = "কিছু আইসোটোপের নিউক্লিয়াস অস্থির। এরা <b>নিজে নিজেই</b> ভেঙে আলফা (α), বিটা (β) বা গামা (γ) রশ্মি বের করে। এদের বলে তেজস্ক্রিয় আইসোটোপ। বাম দিকের বোতামে চেপে দেখুন, প্রতিটি রশ্মি বের হলে নিউক্লিয়াসের কী হয়।";
        /// <summary>
        /// Its note in parentheses says that pressing a tile jumps to that part, and UseNames lists
        /// medicine, agriculture, power and caution in the same order as parts 1–4 of PartLabels.
        /// </summary>
        internal const string UsesTitle = "কোথায় কাজে লাগে (চাপলে সেই অংশে যাবে)";
        internal const string UsesMore = "এছাড়া খাদ্য ও বীজ সংরক্ষণে আর কোনো কিছুর বয়স নির্ণয়েও তেজস্ক্রিয় আইসোটোপ ব্যবহার হয়।";
        internal const string MedEyebrow = "চিকিৎসাক্ষেত্রে";
        internal const string MedTitle = "শরীরের ভেতরে আইসোটোপের যাত্রা";
        internal const string GcamTitle = "গামা ক্যামেরার ছবি";
        internal const string GcamBody = "শরীরের ভেতরে জমা হওয়া টেকনিশিয়াম গামা রশ্মি ছাড়ে। শরীরের পেছনের ক্যামেরা সেই রশ্মি ধরে ছবি বানায়, তাই কাটাছেঁড়া ছাড়াই ভেতরটা দেখা যায়।";
        /// <summary>
        /// Halving every 6 hours means four halvings in 24 hours, leaving 1/16, about 6%, after one
        /// day.
        /// </summary>
        internal const string HalfLifeNote = "প্রতি ৬ ঘণ্টায় অর্ধেক কমে যায়। তাই এক দিনেই প্রায় সবটা শেষ, এজন্য এটি অনেক নিরাপদ।";
        internal const string AgriEyebrow = "কৃষিক্ষেত্রে";
        internal const string AgriTitle = "ধান গাছ কতটুকু সার নিল, গুনে দেখুন";
        /// <summary>
        /// The 60 kg requirement exists only as display text here.
        /// </summary>
        internal const string FertNeed = "কাউন্টারের হিসাবে জমিতে আরও <b>৬০ কেজি</b> ফসফরাস সার দরকার। এখন আপনি কতটুকু দেবেন?";
        internal const string PestBody = "তেজস্ক্রিয় আইসোটোপ মেশানো কীটনাশক দিয়ে মাপা যায় কতটুকু দিলে ক্ষতিকর পোকা মরে। স্লাইডার সরিয়ে সবচেয়ে কম কার্যকর পরিমাণ খুঁজুন।";
        internal const string PowerEyebrow = "বিদ্যুৎ উৎপাদনে";
        internal const string PowerTitle = "বড় পরমাণু ভেঙে তাপ, তাপ থেকে বিদ্যুৎ";
        internal const string PowerBody = "কিছু বড় পরমাণুকে ভেঙে ছোট ছোট পরমাণুতে পরিণত করলে, অর্থাৎ <b>ফিশন বিক্রিয়া</b> ঘটালে, প্রচুর তাপশক্তি বের হয়। এই তাপ দিয়ে জেনারেটর চালিয়ে বিদ্যুৎ তৈরি হয়। একে বলে নিউক্লিয়ার বিদ্যুৎকেন্দ্র।";
        /// <summary>
        /// Plain note with no markup, unlike PowerBody above it.
        /// </summary>
        internal const string PowerMore = "বিস্তারিত আপনার পদার্থবিজ্ঞান বইয়ের চতুর্থ অধ্যায়ে।";
        internal const string SignTitle = "এই চিহ্ন চিনে রাখুন";
        internal const string SignBody = "হাসপাতাল বা কারখানায় এই হলুদ-কালো চিহ্ন দেখলে বুঝবেন সেখানে তেজস্ক্রিয় পদার্থ আছে। অনুমতি ছাড়া কাছে যাবেন না।";

        /// <summary>Replaces ASCII digits with Bangla digits.</summary>
        internal static string Bn(int v)
        {
            // Formats with the default int ToString and then maps digits, so Bn(2400) returns
            // "২৪০০" and a leading minus sign passes through unchanged.
            return Bn(v.ToString());
        }

        /// <summary>
        /// Converts only ASCII '0'..'9'; letters, punctuation, tags and digits that are already
        /// Bangla are copied as they are, and an empty string gives an empty string.
        /// </summary>
        internal static string Bn(string s)
        {
            // Builds the result one character at a time, so the output always has the same length
            // as the input.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // A null s makes the foreach throw NullReferenceException.
            foreach (char c in s)
                sb.Append(c >= '0' && c <= '9' ? (char)('০' + (c - '0')) : c);
            // Maps digits by adding c - '0' to '০', which works because the Bangla digits ০–৯ are
            // contiguous code points: '7' gives '০' + 7 = '৭'.
            return sb.ToString();
        }

        /// <summary>
        /// The decimal separator comes from InvariantCulture, so it is always '.' whatever the
        /// device locale; for example, Bn(2.5f, "0.0") gives "২.৫".
        /// </summary>
        internal static string Bn(float v, string fmt)
        {
            // Format first, then map digits; the separator and any exponent letters pass through
            // Bn unchanged.
            return Bn(v.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// One card in an example list; DecayExamples, MedExamples, AgriExamples and HarmHistory
        /// all use this shape.
        /// </summary>
        internal struct Example
        {
            /// <summary>
            /// Plain integer; nothing in this class interprets it.
            /// </summary>
            public int icon;
            /// <summary>
            /// Title and tag hold no &lt;b&gt; tags in the shown data, while body is the long text.
            /// </summary>
            public string title;
            public string tag;
            public string body;
        }

        /// <summary>Appliance labels for the energy part.</summary>
        internal static readonly string[] Apps =
        {
            "১০ ওয়াটের LED বাল্ব",
            "৭৫ ওয়াটের সিলিং ফ্যান",
            "১৫০০ ওয়াটের এসি"
        };

        /// <summary>Watts per appliance (LED ≈ 10 W · ceiling fan ≈ 75 W · AC ≈ 1500 W).</summary>
        internal static readonly int[] AppWatts = { 10, 75, 1500 };
    }
}
