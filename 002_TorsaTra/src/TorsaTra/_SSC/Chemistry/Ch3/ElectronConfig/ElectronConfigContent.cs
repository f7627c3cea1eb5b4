/*
 * Holds the static text and data for an electron-configuration lesson covering atomic numbers 1 to
 * 30, plus helpers that turn an atomic number into subshell occupancies and display strings.
 * Config walks the Order table and fills each subshell up to Cap(l) until the electrons run out,
 * then overrides z 24 and 29. ShellCount, ConfigText and LastType all read the [n, l] grid that
 * Config builds. Sym, Name and Use are indexed directly by atomic number, with an empty slot 0.
 * Note and Flash hold only selected atomic numbers, so indexing a missing key throws.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TorsaTra._SSC.Chemistry.Ch3.ElectronConfig
{
    /// <summary>
    /// ইলেকট্রন বিন্যাস অধ্যায়ের সমস্ত লেখা/ডেটা। টেবিল ৩.০৬ (H থেকে Zn), টেবিল ৩.০৭
    /// (উপশক্তিস্তরে ইলেকট্রন সংখ্যা) এবং চিত্র ৩.০৪ (অরবিটালের শক্তিক্রম)।
    /// </summary>
    internal static class ElectronConfigContent
    {
        #region Naming

        /// <summary>
        /// Indexed by l, so L[0] is s through L[3] is f; ConfigText uses it to print the subshell
        /// letter.
        /// </summary>
        internal const string L = "spdf";

        /// <summary>শক্তিস্তরের নাম: K-L-M-N-O ...</summary>
        internal static readonly string[] Shell = { "", "K", "L", "M", "N", "O" };

        #endregion

        #region Data

        /// <summary>
        /// TabNames, TabTags and TabSubs are parallel four-entry arrays, so the same index
        /// describes one tab. The last entry can reuse ExceptEyebrow even though it is declared
        /// further down, because a const is fixed at compile time.
        /// </summary>
        internal static readonly string[] TabNames = { "টেবিল 3.06", "2n² ও উপশক্তিস্তর", "(n + l) নিয়ম", ExceptEyebrow };

        internal static readonly string[] TabTags = { "৩D মডেল", "ধারণ ক্ষমতা", "শক্তিক্রম", "Cr ও Cu" };

        internal static readonly string[] TabSubs = { "H(1) থেকে Zn(30) পর্যন্ত ইলেকট্রন বিন্যাস", "2n² কোথা থেকে আসে", "কোন অরবিটালে আগে ঢোকে", "অর্ধপূর্ণ ও পূর্ণ d অরবিটাল" };

        /// <summary>
        /// Entries 1 to 30 are filled, so valid indexes for Sym, Name and Use are 1 to 30.
        /// </summary>
        internal static readonly string[] Sym =
        {
            "", "H", "He", "Li", "Be", "B", "C", "N", "O", "F", "Ne", "Na", "Mg", "Al", "Si", "P", "S", "Cl", "Ar",
            "K", "Ca", "Sc", "Ti", "V", "Cr", "Mn", "Fe", "Co", "Ni", "Cu", "Zn"
        };

        internal static readonly string[] Name =
        {
            "", "হাইড্রোজেন", "হিলিয়াম", "লিথিয়াম", "বেরিলিয়াম", "বোরন", "কার্বন", "নাইট্রোজেন", "অক্সিজেন", "ফ্লোরিন", "নিয়ন",
            "সোডিয়াম", "ম্যাগনেসিয়াম", "অ্যালুমিনিয়াম", "সিলিকন", "ফসফরাস", "সালফার", "ক্লোরিন", "আর্গন", "পটাশিয়াম", "ক্যালসিয়াম",
            "স্ক্যানডিয়াম", "টাইটানিয়াম", "ভ্যানাডিয়াম", "ক্রোমিয়াম", "ম্যাঙ্গানিজ", "আয়রন (লোহা)", "কোবাল্ট", "নিকেল", "কপার (তামা)", "জিংক (দস্তা)"
        };

        /// <summary>
        /// One everyday-use sentence per element, at the same atomic-number index as Sym and Name.
        /// </summary>
        internal static readonly string[] Use =
        {
            "",
            "পানির (H₂O) প্রতিটি অণুতে দুটি হাইড্রোজেন পরমাণু থাকে।",
            "মেলায় যে বেলুন আকাশে উড়ে যায়, তার ভেতরে হিলিয়াম গ্যাস থাকে।",
            "মোবাইল ফোনের লিথিয়াম-আয়ন ব্যাটারিতে।",
            "বিমানের হালকা অথচ শক্ত যন্ত্রাংশে, এক্স-রে যন্ত্রের জানালায়।",
            "চোখ ধোয়া ও জীবাণুনাশক বোরিক এসিডে।",
            "পেনসিলের শিস (গ্রাফাইট), কয়লা আর হীরা, সবই কার্বন।",
            "আমরা যে বাতাসে শ্বাস নিই, তার প্রায় ৭৮% নাইট্রোজেন। ইউরিয়া সারেও আছে।",
            "শ্বাস নিতে অক্সিজেন লাগে, আগুন জ্বলতেও লাগে।",
            "দাঁত মজবুত রাখার টুথপেস্টের ফ্লোরাইডে।",
            "দোকানের লাল আলোর নিয়ন সাইনে।",
            "খাবার লবণ (NaCl)-এ। চুলায় ঝোল পড়লে হলুদ শিখা এর কারণেই।",
            "গাছের সবুজ ক্লোরোফিলের কেন্দ্রে, আর আতশবাজির উজ্জ্বল সাদা আলোয়।",
            "কোমল পানীয়ের ক্যান আর রান্নাঘরের হাঁড়ি-পাতিলে।",
            "বালুতে, আর মোবাইল-কম্পিউটারের চিপে।",
            "দিয়াশলাইয়ের বাক্সের পাশের ঘষার জায়গায়।",
            "দিয়াশলাইয়ের কাঠির মাথায়, পচা ডিমের গন্ধেও।",
            "পানি বিশুদ্ধ করার ব্লিচিং পাউডারে, লবণেও (NaCl)।",
            "পুরোনো বাল্বের ভেতরে, যাতে ফিলামেন্ট পুড়ে না যায়।",
            "কলা আর ডাবের পানিতে প্রচুর পটাশিয়াম থাকে।",
            "দুধ, হাড়, দাঁত, আর পানের সাথে খাওয়া চুনে।",
            "হালকা সাইকেলের ফ্রেম ও খেলার সরঞ্জামের সংকর ধাতুতে।",
            "চশমার হালকা ফ্রেম আর কৃত্রিম হাড়ের জোড়ায়।",
            "শক্ত রেঞ্চ-স্প্যানারের স্টিলে।",
            "চকচকে কল ও মোটরসাইকেলের ক্রোম প্লেটিংয়ে।",
            "টর্চের ড্রাই সেল ব্যাটারিতে।",
            "বাড়ি বানানোর রডে, আর রক্তের হিমোগ্লোবিনে।",
            "ভিটামিন B₁₂-তে, আর গাঢ় নীল রঙে।",
            "স্টেইনলেস স্টিলের থালা-বাটি ও অনেক দেশের কয়েনে।",
            "বিদ্যুতের তারে।",
            "ঢেউটিনের ওপর জং না ধরার আবরণে (গ্যালভানাইজিং)।"
        };

        /// <summary>
        /// Keys are atomic numbers, but only some elements have an entry, so use TryGetValue or
        /// ContainsKey before reading.
        /// </summary>
        internal static readonly Dictionary<int, string> Note = new Dictionary<int, string>
        {
            { 1, "হাইড্রোজেনের পারমাণবিক সংখ্যা ১, তাই একটি ইলেকট্রন। সেটি প্রথম শক্তিস্তর K-তে (1s) বসে।" },
            { 2, "K শক্তিস্তর পূর্ণ: 2n² = 2 × 1² = ২টি।" },
            { 3, "K-তে ২টির বেশি জায়গা নেই, তাই লিথিয়ামের ৩য় ইলেকট্রন L শক্তিস্তরে (2s) গেল।" },
            { 5, "2s পূর্ণ, এবার ইলেকট্রন 2p-তে ঢুকছে।" },
            { 7, "2p-এর তিনটি ঘরে একটি করে ইলেকট্রন, বাসের খালি সিটে আগে একা বসার মতো।" },
            { 10, "L শক্তিস্তর পূর্ণ: 2 × 2² = ৮টি। নিয়ন তাই খুব সুস্থিত।" },
            { 11, "K ও L পূর্ণ, তাই সোডিয়ামের ১১তম ইলেকট্রন M শক্তিস্তরে।" },
            { 18, "H থেকে Ar পর্যন্ত বিন্যাস সাধারণ নিয়ম মেনেই হয়েছে। M-এ এখন ৮টি, যদিও M ধরতে পারে ১৮টি।" },
            { 19, "নিয়মের ব্যতিক্রম শুরু! M অপূর্ণ (৮/১৮) রেখেই ১৯তম ইলেকট্রন N শক্তিস্তরে (4s) গেল। কারণ 4s-এর (n + l) = ৪, যা 3d-এর (৫) চেয়ে কম।" },
            { 20, "ক্যালসিয়ামের ২০তম ইলেকট্রনও N (4s)-এ গেল। 4s এখন পূর্ণ।" },
            { 21, "4s পূর্ণ, তাই স্ক্যানডিয়ামের ২১তম ইলেকট্রন ফিরে গেল M শক্তিস্তরের 3d অরবিটালে।" },
            { 24, "বিশেষ ব্যতিক্রম! হওয়ার কথা 3d⁴ 4s²। কিন্তু 3d⁵ অর্ধপূর্ণ হলে সুস্থিত হয়, তাই 4s থেকে একটি ইলেকট্রন 3d-তে চলে এল: 3d⁵ 4s¹।" },
            { 25, "Mn-এ আবার স্বাভাবিক নিয়ম: 3d⁵ 4s²।" },
            { 26, "লেখার সময় একই শক্তিস্তরের সব উপশক্তিস্তর পাশাপাশি: 3s² 3p⁶ 3d⁶, তারপর 4s²। যদিও 4s আগে ভরেছে।" },
            { 29, "বিশেষ ব্যতিক্রম! হওয়ার কথা 3d⁹ 4s²। কিন্তু 3d¹⁰ সম্পূর্ণ পূর্ণ হলে সুস্থিত হয়, তাই 4s থেকে একটি ইলেকট্রন 3d-তে এল: 3d¹⁰ 4s¹।" },
            { 30, "3d (১০টি) ও 4s (২টি) দুটোই পূর্ণ। M-এ এখন পুরো ১৮টি।" }
        };

        /// <summary>
        /// Each value holds two strings, and the second one is empty for keys 2 and 10.
        /// </summary>
        internal static readonly Dictionary<int, string[]> Flash = new Dictionary<int, string[]>
        {
            { 2, new[] { "K পূর্ণ (২টি)", "" } },
            { 10, new[] { "L পূর্ণ (৮টি)", "" } },
            { 19, new[] { "M অপূর্ণ রেখেই N-এ!", "4s-এর শক্তি 3d-এর চেয়ে কম" } },
            { 21, new[] { "এবার ফিরে M-এ (3d)", "4s পূর্ণ হওয়ার পর" } },
            { 24, new[] { "ব্যতিক্রম: ক্রোমিয়াম", "4s-এর একটি ইলেকট্রন 3d-তে চলে গেল → 3d⁵" } },
            { 29, new[] { "ব্যতিক্রম: কপার", "4s-এর একটি ইলেকট্রন 3d-তে চলে গেল → 3d¹⁰" } }
        };

        /// <summary>অরবিটাল ভরার ক্রম: {n, l}।</summary>
        internal static readonly int[,] Order = { { 1, 0 }, { 2, 0 }, { 2, 1 }, { 3, 0 }, { 3, 1 }, { 4, 0 }, { 3, 2 } };

        #endregion

        #region Lesson Text

        /// <summary>
        /// The four sections below share one shape: an eyebrow, a title, bullet points and Example
        /// cards. They appear in the same order as the tabs in TabNames.
        /// </summary>
        internal const string TableEyebrow = "টেবিল 3.06 · H(1) থেকে Zn(30)";
        internal const string TableTitle = "পরমাণুর শক্তিস্তরে ইলেকট্রন বিন্যাস";

        internal static readonly string[] TablePoints =
        {
            "পারমাণবিক সংখ্যা যত, নিরপেক্ষ পরমাণুতে ইলেকট্রনও তত। প্রতিবার পরের মৌলে একটি করে ইলেকট্রন যোগ হয়।",
            "প্রধান শক্তিস্তর n-এ সর্বোচ্চ 2n²টি ইলেকট্রন থাকতে পারে: K-তে ২, L-এ ৮, M-এ ১৮, N-এ ৩২।",
            "ইলেকট্রন আগে কম শক্তির অরবিটালে ঢোকে। তাই 3d-এর আগে 4s ভরে।",
            "একই উপশক্তিস্তরের ঘরগুলোতে আগে একটি করে ইলেকট্রন বসে, তারপর জোড়া হয়।"
        };

        /// <summary>
        /// Across all four Example arrays, the icon values run from 1 to 6, one per card.
        /// </summary>
        internal static readonly Example[] TableExamples =
        {
            new Example { icon = 1, tag = "একা আগে", title = "বাসের খালি সিট", body = "বাসে উঠে মানুষ আগে খালি সিটে একা বসে, সব সিটে একজন করে বসার পরেই কেউ পাশে বসে। p ও d অরবিটালের ঘরেও ইলেকট্রন এভাবেই বসে।" },
            new Example { icon = 2, tag = "নিচতলা আগে", title = "বহুতল ভবনের ফ্ল্যাট", body = "নতুন ভবনে ভাড়াটিয়ারা আগে নিচের তলা ভরায়, কারণ সিঁড়ি ভাঙতে কম কষ্ট। ইলেকট্রনও আগে কম শক্তির অরবিটাল ভরায়।" }
        };

        internal const string ShellEyebrow = "টেবিল 3.07";
        internal const string ShellTitle = "2n² কোথা থেকে আসে? উপশক্তিস্তরের ধারণা";

        internal static readonly string[] ShellPoints =
        {
            "প্রতিটি প্রধান শক্তিস্তর n আবার কয়েকটি উপশক্তিস্তরে ভাগ হয়। উপশক্তিস্তরকে l দিয়ে চিহ্নিত করা হয়, l-এর মান 0 থেকে n − 1 পর্যন্ত। l = 0, 1, 2, 3 হলে নাম s, p, d, f।",
            "প্রতিটি উপশক্তিস্তরে (2l + 1)টি ঘর বা অরবিটাল থাকে।",
            "প্রতিটি ঘরে সর্বোচ্চ ২টি ইলেকট্রন। তাই উপশক্তিস্তরে সর্বোচ্চ 2(2l + 1)টি: s-এ ২, p-তে ৬, d-তে ১০, f-এ ১৪।",
            "সব উপশক্তিস্তর যোগ করলে পাওয়া যায় 2n²।"
        };

        internal static readonly Example[] ShellExamples =
        {
            new Example { icon = 3, tag = "খোপ গুনুন", title = "ডিমের ট্রে আর খোপ", body = "দোকানের ডিমের ট্রেতে প্রতিটি খোপে একটিই ডিম ধরে, তাই ট্রে কত ডিম নেবে তা খোপ গুনেই বলা যায়। পরমাণুতেও প্রতিটি ঘরে (অরবিটাল) ২টি ইলেকট্রন। K-তে ১টি ঘর → ২টি, L-এ ৪টি ঘর → ৮টি, M-এ ৯টি ঘর → ১৮টি। ঘর গুনুন, দুই দিয়ে গুণ করুন: 2n²।" },
            new Example { icon = 4, tag = "জোড়া", title = "জুতার বাক্স", body = "একটি জুতার বাক্সে এক জোড়াই জুতা থাকে, একটি ডান আর একটি বাম। অরবিটালের ২টি ইলেকট্রনও এমন জোড়া: একটির স্পিন ওপরে (↑), অন্যটির নিচে (↓)।" }
        };

        internal const string OrderEyebrow = "চিত্র 3.04";
        internal const string OrderTitle = "ইলেকট্রন কোন অরবিটালে আগে ঢোকে? (n + l) নিয়ম";

        internal static readonly string[] OrderPoints =
        {
            "ইলেকট্রন আগে কম শক্তির অরবিটালে ঢোকে, পরে বেশি শক্তির অরবিটালে। শক্তি বোঝা যায় (n + l) থেকে।",
            "যে অরবিটালের (n + l) কম, তার শক্তি কম, তাতে ইলেকট্রন আগে ঢোকে।",
            "(n + l) সমান হলে যার n কম, তাতে আগে ঢোকে।"
        };

        internal static readonly Example[] OrderExamples =
        {
            new Example { icon = 5, tag = "মোট কষ্ট", title = "দোকানে যেতে মোট কষ্ট = দূরত্ব + সিঁড়ি", body = "একটি দোকান একটু কাছে, কিন্তু তিনতলায় উঠতে হয়। আরেকটি একটু দূরে, কিন্তু নিচতলায়। মোট কষ্ট যেটাতে কম, মানুষ আগে সেখানেই যায়। এখানে n হলো দূরত্ব, l হলো সিঁড়ি। 3d কাছে (n=3) কিন্তু সিঁড়ি বেশি (l=2), মোট ৫। 4s দূরে (n=4) কিন্তু সিঁড়ি নেই (l=0), মোট ৪। তাই ইলেকট্রন আগে 4s-এ যায়।" }
        };

        internal const string ExceptEyebrow = "নিয়মের ব্যতিক্রম";
        internal const string ExceptTitle = "ইলেকট্রন বিন্যাসের সাধারণ নিয়মের কিছু ব্যতিক্রম";

        internal static readonly string[] ExceptPoints =
        {
            "একই উপশক্তিস্তরের p ও d অরবিটাল অর্ধেক পূর্ণ (p³, d⁵) বা সম্পূর্ণ পূর্ণ (p⁶, d¹⁰) হলে বিন্যাস সুস্থিত হয়।",
            "তাই Cr-এ 3d⁵ অর্ধপূর্ণ হতে 4s থেকে একটি ইলেকট্রন 3d-তে চলে আসে।",
            "আর Cu-তে 3d¹⁰ পূর্ণ হতে 4s থেকে একটি ইলেকট্রন 3d-তে চলে আসে।"
        };

        internal static readonly Example[] ExceptExamples =
        {
            new Example { icon = 6, tag = "অর্ধপূর্ণ", title = "হোস্টেলের পাঁচটি রুম", body = "Cr-এ নিয়ম মানলে 3d-এর পাঁচটি রুমের চারটিতে একজন করে আছে, একটি খালি। আর 4s রুমে দুজন গাদাগাদি করে আছে। একজন খালি রুমটিতে চলে গেলে সবাই নিজের আলাদা রুম পায়, সবাই বেশি আরামে থাকে। এটাই অর্ধপূর্ণ 3d⁵-এর সুস্থিতি।" }
        };

        internal const string TaskTitle = "একক কাজ · নিজে করুন";
        /// <summary>
        /// The answer given here matches the z == 29 override in Config, which turns 3d⁹ 4s² into
        /// 3d¹⁰ 4s¹.
        /// </summary>
        internal const string TaskBody = "Cu(29)-এর বিন্যাস নিয়ম অনুযায়ী 1s² 2s² 2p⁶ 3s² 3p⁶ 3d⁹ 4s² হওয়ার কথা, কিন্তু আসলে হয় 1s² 2s² 2p⁶ 3s² 3p⁶ 3d¹⁰ 4s¹। কারণ ব্যাখ্যা করুন।";
        internal const string TaskAnswer = "3d⁹-এ মাত্র একটি ইলেকট্রনের ঘাটতি। 4s থেকে একটি ইলেকট্রন 3d-তে এলে 3d অরবিটাল সম্পূর্ণ পূর্ণ (3d¹⁰) হয়। সম্পূর্ণ পূর্ণ d অরবিটাল বেশি সুস্থিত, তাই কপারের বিন্যাস 3d¹⁰ 4s¹।";
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";

        #endregion

        #region Helpers

        /// <summary>উপশক্তিস্তর l-এর ধারণ ক্ষমতা: 2(2l + 1)।</summary>
        internal static int Cap(int l)
        {
            // The result is 2 for s, 6 for p, 10 for d and 14 for f. Summing Cap(l) for l = 0 to n
            // − 1 gives 2n², for example 2 + 6 + 10 = 18 for n = 3.
            return 2 * (2 * l + 1);
        }

        /// <summary>পারমাণবিক সংখ্যা z-এর জন্য [n, l] অনুযায়ী ইলেকট্রন সংখ্যা।</summary>
        internal static int[,] Config(int z)
        {
            // Row 0 is left empty so the row index can be n directly. Order only ever writes rows
            // 1 to 4 and columns 0 to 2.
            int[,] occupancy = new int[5, 4];
            int remaining = z;
            // The seven Order entries hold at most 2+2+6+2+6+2+10 = 30 electrons, so any z above
            // 30 leaves electrons unplaced. A z of 0 leaves every cell at zero.
            for (int i = 0; i < Order.GetLength(0); i++)
            {
                int n = Order[i, 0];
                int l = Order[i, 1];
                // Each subshell takes whatever is left, up to its capacity. For z = 21 the fill is
                // 1s 2, 2s 2, 2p 6, 3s 2, 3p 6, 4s 2, and the last electron goes to 3d. Once
                // remaining reaches 0, later entries are set to 0.
                int placed = Math.Min(Cap(l), remaining);
                occupancy[n, l] = placed;
                remaining -= placed;
            }

            // Cr: অর্ধপূর্ণ 3d⁵ 4s¹
            if (z == 24)
            {
                // The plain fill for z = 24 gives 4s 2 and 3d 4. Moving one electron gives 4s 1
                // and 3d 5, so the total stays 24.
                occupancy[4, 0] = 1;
                occupancy[3, 2] = 5;
            }

            // Cu: পূর্ণ 3d¹⁰ 4s¹
            if (z == 29)
            {
                // The plain fill for z = 29 gives 4s 2 and 3d 9. The override gives 4s 1 and 3d
                // 10, so the total stays 29.
                occupancy[4, 0] = 1;
                occupancy[3, 2] = 10;
            }

            return occupancy;
        }

        internal static int ShellCount(int[,] o, int n)
        {
            // Sums all four subshells of shell n, so n must be 0 to 4 or the lookup throws. For z
            // = 30 and n = 3 the result is 2 + 6 + 10 = 18.
            return o[n, 0] + o[n, 1] + o[n, 2] + o[n, 3];
        }

        /// <summary>শেষে ভরা উপশক্তিস্তরের l।</summary>
        internal static int LastType(int z)
        {
            // Cr and Cu return d (2) without building the grid.
            if (z == 24 || z == 29)
            {
                return 2;
            }

            int[,] occupancy = Config(z);
            int last = 0;
            // Because Order follows the fill sequence, the last Order entry with any electrons is
            // the subshell filled most recently. This gives 0 for z = 19 (4s) and 1 for z = 13
            // (3p). For z = 0 the result falls back to 0.
            for (int i = 0; i < Order.GetLength(0); i++)
            {
                if (occupancy[Order[i, 0], Order[i, 1]] > 0)
                {
                    last = Order[i, 1];
                }
            }
            return last;
        }

        internal static string Sup(int v)
        {
            StringBuilder sb = new StringBuilder();
            string digits = v.ToString();
            foreach (char ch in digits)
            {
                // Each digit character indexes the superscript string, so 10 becomes "¹⁰". A
                // negative v puts a '-' in digits, which would index outside the string.
                sb.Append("⁰¹²³⁴⁵⁶⁷⁸⁹"[ch - '0']);
            }
            return sb.ToString();
        }

        internal static string ConfigText(int[,] o)
        {
            StringBuilder sb = new StringBuilder();
            // Output is grouped by shell and then by subshell, not in fill order. So z = 26 prints
            // "... 3p⁶ 3d⁶ 4s²", matching Note 26. Only shells 1 to 4 are scanned.
            for (int n = 1; n <= 4; n++)
            {
                for (int l = 0; l < 4; l++)
                {
                    // Empty subshells are skipped, and a space is added only between terms, so
                    // there is no leading or trailing space.
                    if (o[n, l] <= 0)
                    {
                        continue;
                    }
                    if (sb.Length > 0)
                    {
                        sb.Append(' ');
                    }
                    sb.Append(n).Append(L[l]).Append(Sup(o[n, l]));
                }
            }
            return sb.ToString();
        }

        /// <summary>সংখ্যাকে বাংলা অঙ্কে লেখে।</summary>
        internal static string Bn(int v)
        {
            StringBuilder sb = new StringBuilder();
            string digits = v.ToString();
            foreach (char ch in digits)
            {
                // The Bengali digits are consecutive code points starting at '০', so adding the
                // digit offset maps each one; 25 becomes "২৫". A non-digit such as '-' passes
                // through unchanged.
                sb.Append(ch >= '0' && ch <= '9' ? (char)('০' + (ch - '0')) : ch);
            }
            return sb.ToString();
        }

        /// <summary>ক্রমবাচক: ১ম, ২য়, ...</summary>
        internal static string Ord(int n)
        {
            // Numbers 1 to 10 use their irregular ordinal forms. Any other value is written as
            // Bengali digits plus "তম", for example 19 becomes "১৯তম" and 0 becomes "০তম".
            switch (n)
            {
                case 1: return "১ম";
                case 2: return "২য়";
                case 3: return "৩য়";
                case 4: return "৪র্থ";
                case 5: return "৫ম";
                case 6: return "৬ষ্ঠ";
                case 7: return "৭ম";
                case 8: return "৮ম";
                case 9: return "৯ম";
                case 10: return "১০ম";
                default: return Bn(n) + "তম";
            }
        }

        #endregion

        #region Data Models

        /// <summary>
        /// A plain value type whose fields are set through object initializers in the Example
        /// arrays above.
        /// </summary>
        internal struct Example
        {
            public int icon;
            public string title;
            public string tag;
            public string body;
        }

        #endregion
    }
}
