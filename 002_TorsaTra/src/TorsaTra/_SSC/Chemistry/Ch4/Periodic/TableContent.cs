/*
 * Holds the Bengali text and element data for a periodic-table chapter, and works out facts about
 * an element from its atomic number z. The per-element arrays are indexed by z − 1. Pos places
 * each element by period, group and layout cell. Period, Group and Block are built on Pos. Conf
 * builds an electron configuration, and Shells and ConfText build on Conf. Cat sorts an element
 * into a colour category. Bn turns ASCII digits into Bengali digits for display. No method writes
 * to the static tables, so the helpers can be called in any order.
 */
using System;
using System.Linq;
using System.Text;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    /// <summary>
    /// অধ্যায়টির সব বাংলা টেক্সট, ডেটা আর কমন helper এক জায়গায়।
    /// </summary>
    static class TableContent
    {
        // ---------------- গ্যালারির উদাহরণ ----------------
        internal struct Example
        {
            public int icon;
            public string title;
            public string tag;
            public string body;
        }

        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";

        internal const string ChapterName = "পর্যায় সারণি";
        // প্রতিটি অংশের বার-হেডিং।
        internal static readonly string[] PartLabels =
            { "সারণি কীভাবে এলো?",
              "মৌলের ঠিকানা কোথায়?",
              "বিন্যাস দেখে অবস্থান?",
              "ধর্ম কীভাবে বদলায়?",
              "একই গ্রুপ একই ধর্ম?",
              "CO<sub>2</sub> কীভাবে তৈরি করি?",
              "শিখার রং কেন আলাদা?",
              "যৌগের সংকেত কী হবে?",
              "মৌলটি কে?" };

        /// <summary>
        /// Split form of PartLabels, with the same index per part, keeping only the Bengali words.
        /// For part 5 the leading "CO&lt;sub&gt;2&lt;/sub&gt;" is left out here and is held in
        /// BarLatin instead.
        /// </summary>
        internal static readonly string[][] BarWords =
        {
            new[] { "সারণি", "কীভাবে", "এলো" },
            new[] { "মৌলের", "ঠিকানা", "কোথায়" },
            new[] { "বিন্যাস", "দেখে", "অবস্থান" },
            new[] { "ধর্ম", "কীভাবে", "বদলায়" },
            new[] { "একই", "গ্রুপ", "একই", "ধর্ম" },
            new[] { "কীভাবে", "তৈরি", "করি" },
            new[] { "শিখার", "রং", "কেন", "আলাদা" },
            new[] { "যৌগের", "সংকেত", "কী", "হবে" },
            new[] { "মৌলটি", "কে" },
        };

        /// <summary>
        /// Non-Bengali prefix for each part's bar, with the same index as BarWords. Only index 5 is
        /// non-empty; it carries the formula with its rich-text subscript and a trailing space.
        /// </summary>
        internal static readonly string[] BarLatin = { "", "", "", "", "", "CO<sub>2</sub> ", "", "", "" };

        /// <summary>
        /// Short English tag line per part, with the same index as PartLabels. Index 5 reuses the
        /// reaction string LbTitle; this works inside the array initializer because LbTitle is a
        /// const.
        /// </summary>
        internal static readonly string[] PartTags =
            { "Lavoisier · Dobereiner · Newlands · Mendeleev · Moseley",
              "118 elements · 7 periods · 18 groups",
              "Electron configuration · Period and group",
              "Atomic size · Ionization · Affinity",
              "Alkali metals · Halogens · Noble gases",
              LbTitle,
              "Flame colour · Group 1 and 2 metals",
              "Valency from group · Criss-cross",
              "Clues · Revision of 4.1–4.9" };

        /// <summary>
        /// One control hint per part, with the same nine-entry order as PartLabels.
        /// </summary>
        internal static readonly string[] Hints =
            { "ঘোরান · জুম করুন · বাঁয়ে বিজ্ঞানী বেছে টাইলে চাপ দিন",
              "ঘোরান · জুম করুন · মৌলে, পর্যায় বা গ্রুপ নম্বরে চাপ দিন",
              "ঘোরান · জুম করুন · পারমাণবিক সংখ্যা বদলে বিন্যাস দেখুন",
              "ঘোরান · জুম করুন · ধর্ম বেছে মৌলে চাপ দিন",
              "ঘোরান · জুম করুন · বাঁয়ে দল বেছে নিচের বোতাম চাপুন",
              "ঘোরান · জুম করুন · নিচের বোতামে ধাপে ধাপে যন্ত্র সাজান",
              "ঘোরান · জুম করুন · লবণ বেছে তার পরিষ্কার করে শিখায় ধরুন",
              "ঘোরান · জুম করুন · ধাতু ও অধাতু বেছে সংকেত অনুমান করুন",
              "ঘোরান · জুম করুন · সূত্র পড়ে সারণির সঠিক ঘরে চাপ দিন" };

        internal const string Memo =
            "<b>পর্যায়</b> = সবচেয়ে বাইরের শক্তিস্তরের নম্বর।"
            + " <b>গ্রুপ</b> = বাইরের স্তরের ইলেকট্রন থেকে (s হলে s, s+p হলে s+p+১০, s+d হলে s+d)।\n"
            + "<color=#AEB4D4>একই গ্রুপের মৌলের বাইরের স্তরে ইলেকট্রন সংখ্যা সমান, তাই এদের ধর্মও একই রকম।</color>";

        // ---------------- মৌলের প্রতীক, নাম আর ভর ----------------
        internal static readonly string[] Sym = (""
            + "H He Li Be B C N O F Ne Na Mg Al Si P S Cl Ar K Ca Sc Ti V Cr Mn Fe Co Ni Cu Zn Ga Ge As Se Br Kr Rb Sr Y Zr Nb Mo Tc Ru Rh Pd Ag Cd In Sn Sb Te I Xe Cs Ba La Ce Pr Nd Pm Sm Eu Gd Tb Dy Ho Er Tm Yb Lu Hf Ta W Re Os Ir Pt Au Hg Tl Pb Bi Po At Rn Fr Ra Ac Th Pa U Np Pu Am Cm Bk Cf Es Fm Md No Lr Rf Db Sg Bh Hs Mt Ds Rg Cn Nh Fl Mc Lv Ts Og").Split(' ');

        /// <summary>
        /// Bengali element names in the same order as Sym, split on single spaces. Sym and Name are
        /// parallel: index z − 1 holds element z, so index 0 is hydrogen.
        /// </summary>
        internal static readonly string[] Name = (""
            + "হাইড্রোজেন হিলিয়াম লিথিয়াম বেরিলিয়াম বোরন কার্বন নাইট্রোজেন অক্সিজেন ফ্লোরিন নিয়ন সোডিয়াম ম্যাগনেসিয়াম অ্যালুমিনিয়াম সিলিকন ফসফরাস সালফার ক্লোরিন আর্গন পটাশিয়াম ক্যালসিয়াম স্ক্যান্ডিয়াম টাইটেনিয়াম ভ্যানাডিয়াম ক্রোমিয়াম ম্যাঙ্গানিজ আয়রন কোবাল্ট নিকেল কপার জিংক গ্যালিয়াম জার্মেনিয়াম আর্সেনিক সেলেনিয়াম ব্রোমিন ক্রিপ্টন রুবিডিয়াম স্ট্রনসিয়াম ইট্রিয়াম জিরকোনিয়াম নাইওবিয়াম মলিবডেনাম টেকনেসিয়াম রুথেনিয়াম রোডিয়াম প্যালাডিয়াম সিলভার ক্যাডমিয়াম ইন্ডিয়াম টিন অ্যান্টিমনি টেলুরিয়াম আয়োডিন জেনন সিজিয়াম বেরিয়াম ল্যান্থানাম সেরিয়াম প্রাসিওডিমিয়াম নিওডিমিয়াম প্রোমেথিয়াম সামারিয়াম ইউরোপিয়াম গ্যাডোলিনিয়াম টারবিয়াম ডিসপ্রোসিয়াম হলমিয়াম আরবিয়াম থুলিয়াম ইটারবিয়াম লুটেসিয়াম হাফনিয়াম ট্যানটালাম টাংস্টেন রেনিয়াম অসমিয়াম ইরিডিয়াম প্লাটিনাম গোল্ড মার্কারি থ্যালিয়াম লেড বিসমাথ পোলোনিয়াম অ্যাস্টাটিন রেডন ফ্রান্সিয়াম রেডিয়াম অ্যাক্টিনিয়াম থোরিয়াম প্রোটেক্টিনিয়াম ইউরেনিয়াম নেপচুনিয়াম প্লুটোনিয়াম অ্যামেরিসিয়াম কুরিয়াম বার্কেলিয়াম ক্যালিফোর্নিয়াম আইনস্টাইনিয়াম ফার্মিয়াম মেন্ডেলেভিয়াম নোবেলিয়াম লরেনসিয়াম রাদারফোর্ডিয়াম ডুবনিয়াম সিবোর্গিয়াম বোরিয়াম হাসিয়াম মেইটনেরিয়াম ডার্মস্টাটিয়াম রন্টজেনিয়াম কোপারনিসিয়াম নিহোনিয়াম ফ্লেরোভিয়াম মস্কোভিয়াম লিভারমোরিয়াম টেনেসিন ওগানেসন").Split(' ');

        /// <summary>
        /// Atomic masses in atomic-number order, index z − 1. Parsing uses InvariantCulture so that
        /// "35.5" (index 16, chlorine) reads with '.' as the decimal point whatever the machine's
        /// locale is.
        /// </summary>
        internal static readonly float[] Mass = (""
            + "1 4 7 9 11 12 14 16 19 20 23 24 27 28 31 32 35.5 40 39 40 45 48 51 52 55 56 59 59 63.5 65 70 72.6 75 79 80 84 85.5 88 89 91 93 96 98 101 103 106 108 112 115 119 122 128 127 131 133 137 139 140 141 144 145 150 152 157 159 162.5 165 167 169 173 175 178.5 181 184 186 190 192 195 197 201 204 207 209 209 210 222 223 226 227 232 231 238 237 244 243 247 247 251 252 257 258 259 262 261 262 263 262 265 266 269 272 285 284 289 288 293 294 294").Split(' ')
            .Select(s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();

        /// <summary>
        /// Category display names, indexed by the value Cat returns (0–9). CatHex gives the
        /// matching colour at the same index.
        /// </summary>
        internal static readonly string[] CatName = { "ক্ষার ধাতু", "মৃৎক্ষার ধাতু", "অবস্থান্তর ধাতু",
            "অন্যান্য ধাতু", "অপধাতু (অর্ধধাতু)", "অধাতু", "হ্যালোজেন", "নিষ্ক্রিয় গ্যাস",
            "ল্যান্থানাইড", "অ্যাক্টিনাইড" };

        /// <summary>
        /// Hex colours without '#', parallel to CatName. For example, Cat(17) = 6 gives the colour
        /// "4fc3f7".
        /// </summary>
        internal static readonly string[] CatHex = { "ff8a80", "ffb74d", "f48fb1", "90caf9",
            "80cbc4", "aed581", "4fc3f7", "b39ddb", "fff176", "ffcc80" };

        // প্রতিটি শ্রেণির পারমাণবিক সংখ্যা; অবস্থান্তর ধাতু (null) আর f-ব্লক Cat-এ আলাদা করে ধরা হয়
        private static readonly int[][] CatSets = {
            new[] { 3, 11, 19, 37, 55, 87 },
            new[] { 4, 12, 20, 38, 56, 88 },
            null,
            new[] { 13, 31, 49, 50, 81, 82, 83, 84, 113, 114, 115, 116 },
            new[] { 5, 14, 32, 33, 51, 52 },
            new[] { 1, 6, 7, 8, 15, 16, 34 },
            new[] { 9, 17, 35, 53, 85, 117 },
            new[] { 2, 10, 18, 36, 54, 86, 118 },
        };

        /// <summary>
        /// Subshells in filling order, not in shell order; Conf fills them in this sequence.
        /// Character 0 is the shell number and character 1 is the subshell letter, and the code
        /// relies on both being single characters.
        /// </summary>
        internal static readonly string[] Orb = { "1s", "2s", "2p", "3s", "3p", "4s", "3d", "4p",
            "5s", "4d", "5p", "6s", "4f", "5d", "6p", "7s", "5f", "6d", "7p" };

        /// <summary>
        /// Atomic numbers of s- and p-block elements from 1 to 88. The d- and f-block ranges
        /// (21–30, 39–48, 57–80) are skipped, and every entry falls inside the 1..88 range that
        /// Trend accepts.
        /// </summary>
        internal static readonly int[] TrZ = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15,
            16, 17, 18, 19, 20, 31, 32, 33, 34, 35, 36, 37, 38, 49, 50, 51, 52, 53, 54, 55, 56,
            81, 82, 83, 84, 85, 86, 87, 88 };

        // pm আর kJ/mol-এ মান; অজানা মান -1
        internal static readonly float[] Radius = { 37, 32, 152, 112, 85, 77, 75, 73, 71, 69, 186,
            160, 143, 118, 110, 103, 99, 97, 227, 197, 162, 147, 134, 128, 127, 126, 125, 124,
            128, 134, 135, 122, 120, 119, 114, 110, 248, 215, -1, -1, -1, -1, -1, -1, -1, -1, -1,
            -1, 167, 140, 141, 143, 133, 130, 265, 222, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
            -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, 170, 175, 155, 167, 140, 140,
            270, 220 };

        /// <summary>
        /// First ionization energy in kJ/mol at index z − 1, with -1 for unknown. For example,
        /// index 10 (Na) is 496.
        /// </summary>
        internal static readonly float[] Ionize = { 1312, 2372, 520, 900, 801, 1086, 1402, 1314,
            1681, 2081, 496, 738, 578, 787, 1012, 1000, 1251, 1521, 419, 590, 633, 659, 651, 653,
            717, 762, 760, 737, 745, 906, 579, 762, 947, 941, 1140, 1351, 403, 550, -1, -1, -1,
            -1, -1, -1, -1, -1, -1, -1, 558, 709, 834, 869, 1008, 1170, 376, 503, -1, -1, -1, -1,
            -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, 589,
            716, 703, 812, 890, 1037, 393, 509 };

        /// <summary>
        /// Pauling electronegativity at index z − 1, with -1 for unknown (the noble gases, for
        /// example). Trend's metallic-character value is derived from this array, so a -1 here also
        /// makes that value -1.
        /// </summary>
        internal static readonly float[] Negativity = { 2.2f, -1, 0.98f, 1.57f, 2.04f, 2.55f, 3.04f,
            3.44f, 3.98f, -1, 0.93f, 1.31f, 1.61f, 1.9f, 2.19f, 2.58f, 3.16f, -1, 0.82f, 1, 1.36f,
            1.54f, 1.63f, 1.66f, 1.55f, 1.83f, 1.88f, 1.91f, 1.9f, 1.65f, 1.81f, 2.01f, 2.18f, 2.55f,
            2.96f, 3, 0.82f, 0.95f, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, 1.78f, 1.96f, 2.05f,
            2.1f, 2.66f, 2.6f, 0.79f, 0.89f, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
            -1, -1, -1, -1, -1, -1, -1, -1, -1, 1.62f, 1.87f, 2.02f, 2, 2.2f, -1, 0.7f, 0.9f };

        /// <summary>
        /// Electron affinity at index z − 1. A 0 (Be, N, Mg) is a real value, unlike -1, which
        /// marks an unknown.
        /// </summary>
        internal static readonly float[] Affinity = { 73, -1, 60, 0, 27, 122, 0, 141, 328, -1, 53, 0,
            42, 134, 72, 200, 349, -1, 48, 2, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, 41, 119, 78,
            195, 325, -1, 47, 5, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, 29, 107, 101, 190, 295,
            -1, 46, 14, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
            -1, -1, -1, -1, -1, 36, 35, 91, 183, 270, -1, -1, -1 };

        // ---------------- ইলেকট্রন বিন্যাস ----------------
        internal static string Sup(int n) { return "<sup>" + n + "</sup>"; }

        /// <summary>
        /// Formats the number in invariant form and then swaps its digits to Bengali.
        /// </summary>
        internal static string Bn(int v) { return Bn(v.ToString()); }
        internal static string Bn(float v, string fmt)
        { return Bn(v.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture)); }
        /// <summary>
        /// Maps each ASCII digit to the Bengali digit at the same offset from '০', and maps '-' to
        /// the Unicode minus sign. Every other character passes through unchanged, so Bn("-12.5")
        /// gives "−১২.৫".
        /// </summary>
        internal static string Bn(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in s) sb.Append(ch >= '0' && ch <= '9' ? (char)('০' + (ch - '0')) : ch == '-' ? '−' : ch);
            return sb.ToString();
        }
        /// <summary>
        /// Rounds to one decimal place first; "0.#" then drops a trailing zero. For example, 3.27
        /// becomes "৩.৩" and 2.0 becomes "২". Math.Round rounds midpoints to even by default, so
        /// 0.25 becomes 0.2.
        /// </summary>
        internal static string B1(float v) { return Bn((float)System.Math.Round(v * 10d) / 10, "0.#"); }
        /// <summary>
        /// Rounds to two decimals and always shows both, so 0.93 becomes "০.৯৩" and 1 becomes
        /// "১.০০".
        /// </summary>
        internal static string B2(float v) { return Bn((float)System.Math.Round(v * 100d) / 100, "0.00"); }

        /// <summary>
        /// Checks the explicit sets first, skipping the null slot at index 2. It then sends 57–71
        /// to 8 and 89–103 to 9. Anything left, including every d-block element, falls to 2. For
        /// example, 26 is in no set, so it becomes 2. Lanthanum (57) and actinium (89) therefore
        /// count as f-block here.
        /// </summary>
        internal static int Cat(int z) { for (int i = 0; i < CatSets.Length; i++) if (CatSets[i] != null && Array.IndexOf(CatSets[i], z) >= 0) return i; return z >= 57 && z <= 71 ? 8 : z >= 89 && z <= 103 ? 9 : 2; }

        /// <summary>
        /// Gives the period p and group g, plus a float grid row and column for layout. For
        /// main-table elements, row and col equal p and g.
        /// </summary>
        internal static void Pos(int z, out int p, out int g, out float row, out float col)
        {
            // Lanthanides and actinides get group 3 and go to rows 8.4 and 9.4, below the seven
            // main rows. Their columns start at 3, so La (57) sits at column 3 and Lu (71) at
            // column 17.
            if (z >= 57 && z <= 71) { p = 6; g = 3; row = 8.4f; col = z - 57 + 3; }
            else if (z >= 89 && z <= 103) { p = 7; g = 3; row = 9.4f; col = z - 89 + 3; }
            else
            {
                // a holds the first atomic number of each period and b holds the last. For
                // example, 11 and 18 bound period 3.
                int[] a = { 1, 3, 11, 19, 37, 55, 87 }, b = { 2, 10, 18, 36, 54, 86, 118 };
                p = 1;
                // p is set by whichever range contains z and stays 1 if none does. c is then z's
                // offset from the start of that period.
                for (int i = 0; i < 7; i++) if (z >= a[i] && z <= b[i]) p = i + 1;
                int c = z - a[p - 1];
                // Period 1 has only H (group 1) and He (group 18). In periods 2–3, offsets 0–1
                // give groups 1–2 and later offsets jump by 11, so B (5, c = 2) gives 13. In
                // periods 4–5 there is no gap, so Fe (26, c = 7) gives 8. In periods 6–7 the
                // f-block was handled above, so counting restarts at Hf 72 or Rf 104 as group 4;
                // Au (79) gives 11.
                if (p == 1) g = z == 1 ? 1 : 18;
                else if (p <= 3) g = c < 2 ? c + 1 : c + 11;
                else if (p <= 5) g = c + 1;
                else g = c < 2 ? c + 1 : p == 6 ? z - 72 + 4 : z - 104 + 4;
                // Main-table elements are laid out directly at period × group.
                row = p; col = g;
            }
        }

        /// <summary>
        /// Both Period and Group run the whole of Pos and keep just one output.
        /// </summary>
        internal static int Period(int z) { Pos(z, out int p, out int g, out float row, out float col); return p; }
        internal static int Group(int z) { Pos(z, out int p, out int g, out float row, out float col); return g; }

        /// <summary>
        /// Uses the same two ranges that Pos and Cat treat as the lanthanide and actinide rows.
        /// </summary>
        internal static bool FBlock(int z) { return (z >= 57 && z <= 71) || (z >= 89 && z <= 103); }
        // কক্ষ তাপমাত্রায় অবস্থা: ২ = গ্যাস, ১ = তরল, ০ = কঠিন
        internal static int State(int z)
        {
            // These atomic numbers are the gases at room temperature. Any z not listed here and
            // not 35 or 80 is reported as solid.
            if (Array.IndexOf(new[] { 1, 2, 7, 8, 9, 10, 17, 18, 36, 54, 86 }, z) >= 0) return 2;
            if (z == 35 || z == 80) return 1; // Br তরল, Hg তরল
            return 0;
        }

        /// <summary>
        /// Block codes are 0 = s, 1 = p, 2 = d and 3 = f. He needs its own check because Pos puts
        /// it in group 18, which would otherwise make it p-block. Groups 3–12 give d, and groups
        /// 13–18 give p.
        /// </summary>
        internal static int Block(int z) { return FBlock(z) ? 3 : z == 2 ? 0 : Group(z) <= 2 ? 0 : Group(z) < 13 ? 2 : 1; }
        // ধাতবতা: ০ = ধাতু, ১ = অপধাতু, ২ = অধাতু (হ্যালোজেন ও নিষ্ক্রিয় গ্যাসসহ)
        internal static int Metal(int z) { int c = Cat(z); return c == 5 ? 2 : c == 4 ? 1 : c == 6 || c == 7 ? 2 : 0; }

        // ব্যতিক্রমী বিন্যাসগুলো আলাদা করে বসানো হয়।
        internal static int[] Conf(int z)
        {
            // Occupancy per subshell, parallel to Orb. Subshells the loop never reaches stay 0.
            int[] o = new int[Orb.Length];
            // The local helper overwrites one subshell by name. It does not move electrons
            // elsewhere, so each exception below sets its pair of values to keep the same total.
            void set(string k, int v) { o[Array.IndexOf(Orb, k)] = v; }
            // Fills subshells in Orb order, each up to its capacity, until z2 electrons are used.
            // For example, z = 11 gives 1s2 2s2 2p6 3s1.
            for (int z2 = z, i = 0; i < Orb.Length && z2 > 0; i++)
            {
                // Capacity comes from the subshell letter: s 2, p 6, d 10, f 14.
                int cap = Orb[i][1] == 's' ? 2 : Orb[i][1] == 'p' ? 6 : Orb[i][1] == 'd' ? 10 : 14;
                o[i] = Math.Min(z2, cap); z2 -= o[i];
            }

            // Overrides the filling result for elements whose real configuration differs. For Cr
            // (24), filling gives 4s2 3d4, which becomes 4s1 3d5; for Pd (46), 5s2 4d8 becomes 5s0
            // 4d10. For La (57), 4f1 becomes 4f0 5d1, and 6s2 is unchanged.
            switch (z)
            {
                case 24: set("4s", 1); set("3d", 5); break;
                case 29: set("4s", 1); set("3d", 10); break;
                case 41: set("5s", 1); set("4d", 4); break;
                case 42: set("5s", 1); set("4d", 5); break;
                case 44: set("5s", 1); set("4d", 7); break;
                case 45: set("5s", 1); set("4d", 8); break;
                case 46: set("5s", 0); set("4d", 10); break;
                case 47: set("5s", 1); set("4d", 10); break;
                case 57: set("4f", 0); set("5d", 1); break;
                case 58: set("4f", 1); set("5d", 1); break;
                case 64: set("4f", 7); set("5d", 1); break;
                case 78: set("6s", 1); set("5d", 9); break;
                case 79: set("6s", 1); set("5d", 10); break;
                case 89: set("5f", 0); set("6d", 1); break;
                case 90: set("5f", 0); set("6d", 2); break;
                case 91: set("5f", 2); set("6d", 1); break;
                case 92: set("5f", 3); set("6d", 1); break;
                case 93: set("5f", 4); set("6d", 1); break;
                case 96: set("5f", 7); set("6d", 1); break;
            }
            return o;
        }

        // বিন্যাসের টেক্সট, যেমন "1s² 2s² 2p⁶"; outerHex দিলে সবচেয়ে বাইরের স্তরের অংশ সেই রঙে।
        internal static string ConfText(int z, string outerHex = null)
        {
            // maxN is the number of shells Shells finds, which is the highest shell number holding
            // electrons.
            int[] conf = Conf(z);
            int maxN = Shells(z).Length;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Orb.Length; i++)
            {
                if (conf[i] == 0) continue;
                if (sb.Length > 0) sb.Append(' ');
                // Every non-empty subshell in the highest shell is coloured, and none below it is.
                // For Fe (26) only "4s2" is coloured, while "3d6" is not, even though it is
                // printed after 4s because output follows Orb order. Empty subshells are skipped
                // earlier, so Pd prints no 5s.
                bool outer = outerHex != null && Orb[i][0] - '0' == maxN;
                if (outer) sb.Append("<color=#" + outerHex + ">");
                sb.Append(Orb[i]).Append(Sup(conf[i]));
                if (outer) sb.Append("</color>");
            }
            return sb.ToString();
        }

        // স্তর অনুযায়ী ইলেকট্রন সংখ্যা, যেমন Mg: ২, ৮, ২ — স্তরের সংখ্যাই পর্যায়।
        internal static int[] Shells(int z)
        {
            int[] conf = Conf(z);
            // Seven slots, one per shell number 1–7, which covers every shell in Orb.
            int[] o = new int[7];
            int maxN = 0;
            for (int i = 0; i < Orb.Length; i++)
            {
                if (conf[i] == 0) continue;
                // The shell number is the leading digit of the subshell name.
                int n = Orb[i][0] - '0';
                o[n - 1] += conf[i];
                maxN = Math.Max(maxN, n);
            }
            // Trims to the highest occupied shell. For example, Fe gives 2, 8, 14, 2, and an input
            // with no electrons gives an empty array.
            int[] r = new int[maxN];
            Array.Copy(o, r, maxN);
            return r;
        }

        /// <summary>
        /// Joins the shell counts in Bengali digits with ", ". For example, Mg gives "২, ৮, ২".
        /// </summary>
        internal static string ShellText(int z)
        {
            int[] s = Shells(z);
            string[] p = new string[s.Length];
            for (int i = 0; i < s.Length; i++) p[i] = Bn(s[i]);
            return string.Join(", ", p);
        }

        // ---------------- ৪.৬ · পর্যায় বৈশিষ্ট্য: ৫টি প্রবণতা ----------------
        // k: 0=পারমাণবিক ব্যাসার্ধ, 1=আয়নিকরণ শক্তি, 2=ইলেকট্রন আসক্তি,
        // 3=তড়িৎ ঋণাত্মকতা, 4=ধাতব ধর্ম (4.2 − তড়িৎ ঋণাত্মকতা)
        internal static float Trend(int k, int z)
        {
            // The property arrays cover only z 1..88, so anything outside gives -1, the same
            // marker the arrays use for unknown values.
            if (z < 1 || z > 88) return -1;
            switch (k)
            {
                case 0: return Radius[z - 1];
                case 1: return Ionize[z - 1];
                case 2: return Affinity[z - 1];
                case 3: return Negativity[z - 1];
                // Any k other than 0–3 lands here. Metallic character is 4.2 minus
                // electronegativity, so Na gives 4.2 − 0.93 = 3.27. An unknown electronegativity
                // stays -1 rather than giving 5.2.
                default: return Negativity[z - 1] < 0 ? -1 : 4.2f - Negativity[z - 1];
            }
        }

        /// <summary>
        /// TrendName, TrendUnit, TrendMax, TrendRow and TrendCol are all indexed by the same k as
        /// Trend.
        /// </summary>
        internal static readonly string[] TrendName = { "পারমাণবিক ব্যাসার্ধ", "আয়নিকরণ শক্তি",
            "ইলেকট্রন আসক্তি", "তড়িৎ ঋণাত্মকতা", "ধাতব ধর্ম" };
        internal static readonly string[] TrendUnit = { "pm", "kJ/mol", "kJ/mol", "(পলিং স্কেল)", "" };
        /// <summary>
        /// Each entry is at or just above the largest known value for its k: Radius 270, ionization
        /// 2372, affinity 349, electronegativity 3.98. Metallic character reaches 3.5 at its
        /// largest known value, since the smallest electronegativity is 0.7 and 4.2 − 0.7 = 3.5.
        /// </summary>
        internal static readonly float[] TrendMax = { 270, 2400, 350, 4f, 3.5f };
        internal static readonly string[] TrendRow = { "পর্যায়ে বাম → ডান: কমে",
            "পর্যায়ে বাম → ডান: বাড়ে", "পর্যায়ে বাম → ডান: বাড়ে",
            "পর্যায়ে বাম → ডান: বাড়ে", "পর্যায়ে বাম → ডান: কমে" };
        internal static readonly string[] TrendCol = { "গ্রুপে ওপর → নিচ: বাড়ে",
            "গ্রুপে ওপর → নিচ: কমে", "গ্রুপে ওপর → নিচ: কমে",
            "গ্রুপে ওপর → নিচ: কমে", "গ্রুপে ওপর → নিচ: বাড়ে" };

        // ---------------- ৪.১ · ঐতিহাসিক বিবর্তন (পাঁচ ধাপ) ----------------
        internal const string HsEyebrow = "৪.১ · Background of Periodic Table";
        internal const string HsTitle = "পাঁচ বিজ্ঞানী, পাঁচ ধাপ";
        /// <summary>
        /// Five entries, one per scientist, in the same order as the names in PartTags[0].
        /// </summary>
        internal static readonly string[] HsBody =
            { "<b>ল্যাভয়সিয়ে (১৭৮৯)</b> অক্সিজেন, নাইট্রোজেন, হাইড্রোজেন, ফসফরাস, মার্কারি, জিংক আর সালফারকে ধাতু ও অধাতু এই দুই ভাগে ভাগ করেন। এখান থেকেই মৌলকে দলে সাজানোর চিন্তা শুরু।",
              "<b>ডোবেরাইনারের ত্রয়ীসূত্র (১৮২৯):</b> একই রকম ধর্মের তিনটি মৌলকে পারমাণবিক ভর অনুযায়ী সাজালে মাঝের মৌলের ভর প্রায় প্রথম ও তৃতীয়ের <b>গড়ের</b> সমান।",
              "<b>নিউল্যান্ডসের অষ্টক সূত্র (১৮৬৪):</b> ভর অনুযায়ী সাজালে যেকোনো মৌলের ধর্ম তার <b>অষ্টম</b> মৌলের সাথে মেলে, ঠিক যেমন গানের সুরে \"সা রে গা মা পা ধা নি\" তারপর আবার \"সা\"। একই রঙের দুটি টাইল একই ধর্মের।",
              "<b>মেন্ডেলিফ (১৮৬৯):</b> \"মৌলসমূহের ভৌত ও রাসায়নিক ধর্মাবলি তাদের পারমাণবিক ভর বৃদ্ধির সাথে পর্যায়ক্রমে আবর্তিত হয়।\" তিনি তখনকার ৬৩টি মৌল সাজান আর অনাবিষ্কৃত মৌলের জন্য কিছু ঘর <b>ফাঁকা</b> রাখেন।",
              "<b>মোসলে (১৯১৩):</b> পারমাণবিক ভরের বদলে <b>পারমাণবিক সংখ্যা</b> অনুযায়ী সাজানোর প্রস্তাব দেন। আর্গনের ভর (৪০) পটাশিয়ামের (৩৯) চেয়ে বেশি হলেও আর্গনকে আগে বসাতে হয়েছিল: পারমাণবিক সংখ্যায় এই ত্রুটি দূর হলো।" };

        internal const string HsTimeline = "ল্যাভয়সিয়ে শুরু করেছিলেন ৩৩টি মৌল নিয়ে, মেন্ডেলিফ ৬৩টি নিয়ে; আজ IUPAC স্বীকৃত মৌল ১১৮টি।";
        internal const string HsDone = "পাঁচ বিজ্ঞানীর ধাপই দেখা হলো। আজকের সারণি পারমাণবিক সংখ্যা অনুযায়ী সাজানো।";

        // ---------------- ৪.২ · আধুনিক সারণি ----------------
        internal const string TbEyebrow = "৪.২ · Modern Periodic Table";
        internal const string TbTitle = "১১৮টি মৌল, ৭টি পর্যায়, ১৮টি গ্রুপ";
        internal const string TbBody = "আধুনিক সারণিতে মৌলগুলো <b>পারমাণবিক সংখ্যা</b> অনুযায়ী সাজানো। আনুভূমিক সারি <b>পর্যায়</b> (৭টি), খাড়া কলাম <b>গ্রুপ</b> (১৮টি)। ল্যান্থানাইড আর অ্যাক্টিনাইড সারণির নিচে আলাদা দুই সারিতে রাখা।";
        internal const string TbUse = "<b>৪.৮ · পর্যায় সারণির সুবিধা</b>\n<b>পাঠ সহজ:</b> প্রতিটি মৌলের ৪টি ভৌত ও ৪টি রাসায়নিক ধর্ম আলাদা মনে রাখতে হলে ১১৮ × (৪ + ৪) = ৯৪৪টি তথ্য! সারণিতে মাত্র ৭টি পর্যায় আর ১৮টি গ্রুপের সাধারণ ধর্ম জানলেই চলে।\n<b>নতুন মৌলের আবিষ্কার:</b> ফাঁকা ঘর দেখে আগেই ধর্ম বলা যায়।\n<b>গবেষণা:</b> নতুন যৌগ বানাতে কোন মৌল কাজে লাগবে, সারণি দেখে অনুমান করা যায়।";
        internal const string TbDone = "সারণির সব প্রশ্ন শেষ! এবার যেকোনো মৌলে চাপ দিয়ে তার ঠিকানা দেখুন।";

        // ---------------- ৪.৩/৪.৪ · ইলেকট্রন বিন্যাস ----------------
        internal const string CfEyebrow = "৪.৩ · ৪.৪ · Electron configuration";
        internal const string CfTitle = "ইলেকট্রন বিন্যাস দেখেই ঠিকানা বলুন";
        internal const string CfRules = "<b>পর্যায়</b> = সবচেয়ে বাইরের প্রধান শক্তিস্তরের নম্বর।\n<b>নিয়ম ১:</b> বাইরের স্তরে শুধু s থাকলে, গ্রুপ = s-এর ইলেকট্রন সংখ্যা।\n<b>নিয়ম ২:</b> বাইরের স্তরে s ও p থাকলে, গ্রুপ = s + p + ১০।\n<b>নিয়ম ৩:</b> বাইরে s আর আগের স্তরে d থাকলে, গ্রুপ = s + d।\n<color=#AEB4D4>ব্যতিক্রম: He (1s<sup>2</sup>) গ্রুপ ১৮-এ, কারণ এর স্তর পূর্ণ। Cr আর Cu-তে একটি 4s ইলেকট্রন 3d-তে চলে যায়।</color>";
        internal const string CfDone = "সবগুলো মৌলের ঠিকানা বের করা শেষ! এবার আয়ন বানিয়ে দেখুন।";

        // ---------------- ৪.৫ + ৪.৬ · ধর্মের পরিবর্তন ----------------
        internal const string PpEyebrow = "৪.৬ · Periodic properties";
        internal const string PpTitle = "বাম থেকে ডানে, ওপর থেকে নিচে: কী বাড়ে, কী কমে?";
        internal const string PpWhy = "<b>বাম থেকে ডানে:</b> স্তরের সংখ্যা একই, কিন্তু প্রোটন বাড়ে, তাই নিউক্লিয়াস ইলেকট্রনকে বেশি জোরে টানে: আকার ছোট হয়, ইলেকট্রন সরানো কঠিন হয়।\n<b>ওপর থেকে নিচে:</b> প্রতিবার নতুন একটা শক্তিস্তর যোগ হয়: আকার বড় হয়, বাইরের ইলেকট্রন সহজে ছাড়ে, ধাতব ধর্ম বাড়ে।";
        internal const string PpDone = "আটটি চ্যালেঞ্জই শেষ! যেকোনো মৌলে চাপ দিয়ে মান দেখুন।";

        // ---------------- ৪.৭ + ৪.৯ · একই গ্রুপ, একই ধর্ম ----------------
        internal const string GrEyebrow = "৪.৭ · ৪.৯ · Same group, similar properties";
        internal const string GrTitle = "একই গ্রুপের মৌল একই রকম আচরণ করে";
        /// <summary>
        /// Three entries: alkali metals, halogens, and noble gases together with the other groups.
        /// Alkaline-earth metals are covered separately by GrEarth.
        /// </summary>
        internal static readonly string[] GrBody =
            { "<b>ক্ষার ধাতু (গ্রুপ ১, H বাদে):</b> পানির সাথে বিক্রিয়া করে হাইড্রোজেন গ্যাস আর ক্ষার তৈরি করে। পানিতে ফেনলফথ্যালিন আছে: ক্ষার হলে গোলাপি হবে।\n2M + 2H<sub>2</sub>O → 2MOH + H<sub>2</sub>↑ (M = Li, Na, K)",
              "<b>হ্যালোজেন (গ্রুপ ১৭, \"লবণ উৎপাদনকারী\"):</b> সবাই দ্বিপরমাণুক অণু X<sub>2</sub>। সবাই H<sub>2</sub>-এর সাথে HX বানায়, HX পানিতে এসিড হয়, এসিড CaCO<sub>3</sub> থেকে CO<sub>2</sub> বের করে।",
              "<b>নিষ্ক্রিয় গ্যাস (গ্রুপ ১৮):</b> বাইরের স্তর পূর্ণ, তাই বিক্রিয়া করে না, একপরমাণুক গ্যাস। বিদ্যুৎ চালালে কাচনলে নিজস্ব রঙে জ্বলে।\n<b>মুদ্রা ধাতু (গ্রুপ ১১):</b> Cu, Ag, Au দিয়ে প্রাচীনকালে মুদ্রা তৈরি হতো।\n<b>অবস্থান্তর ধাতু:</b> এদের যৌগ সাধারণত রঙিন।" };
        internal const string GrEarth = "<b>মৃৎক্ষার ধাতুও একই রকম (৪.৯)</b>\nMgCO<sub>3</sub> + 2HCl → MgCl<sub>2</sub> + H<sub>2</sub>O + CO<sub>2</sub>\nCaCO<sub>3</sub> + 2HCl → CaCl<sub>2</sub> + H<sub>2</sub>O + CO<sub>2</sub>\nCa-এর হাইড্রোক্সাইড Ca(OH)<sub>2</sub> ক্ষার আর এর যৌগ মাটিতে পাওয়া যায়, তাই \"মৃৎক্ষার\"।";
        internal const string GrDone = "এই দলের সব প্রশ্ন শেষ! বাঁয়ে অন্য দল বেছে দেখুন।";

        // ---------------- ৪.৮ · CO₂ গ্যাস তৈরি (লেসন ল্যাব) ----------------
        internal const string LbEyebrow = "পরীক্ষণ · চিত্র ৪.০৩";
        /// <summary>
        /// Used both as this lab's title and as PartTags[5].
        /// </summary>
        internal const string LbTitle = "CaCO<sub>3</sub> + 2HCl → CaCl<sub>2</sub> + H<sub>2</sub>O + CO<sub>2</sub>";
        internal const string LbSteps = "১. গোলতলী ফ্লাস্কে মার্বেলের টুকরো (CaCO<sub>3</sub>) নিন।\n২. থিসল ফানেল ও নির্গম নলসহ কর্ক লাগান।\n৩. নির্গম নলের মুখ গ্যাসজারের তলায় রাখুন।\n৪. ফানেল দিয়ে পানি ঢালুন, যাতে ফানেলের শেষ প্রান্ত ডুবে থাকে।\n৫. এবার লঘু HCl ঢালুন।\n<color=#FFC078>সতর্কতা: থিসল ফানেলের শেষ প্রান্ত সবসময় পানির নিচে ডুবে থাকবে; ফ্লাস্ক স্ট্যান্ডে আটকানো থাকবে।</color>";
        internal const string LbTests = "<b>রং:</b> বর্ণহীন গ্যাস\n<b>জ্বলন্ত কাঠি:</b> নিভে যায়, আগুন নেভাতে সাহায্য করে\n<b>চুনের পানি:</b> প্রথমে ঘোলা, বেশি CO<sub>2</sub>-তে আবার পরিষ্কার\nCa(OH)<sub>2</sub> + CO<sub>2</sub> → CaCO<sub>3</sub>↓ + H<sub>2</sub>O\nCaCO<sub>3</sub> + H<sub>2</sub>O + CO<sub>2</sub> → Ca(HCO<sub>3</sub>)<sub>2</sub> (দ্রবণীয়)";
        internal const string LbDone = "CO<sub>2</sub>-এর সব পরীক্ষা শেষ! চাইলে ডিমের খোসা বা ভিনেগার দিয়ে আবার করুন।";

        // ---------------- ৪.১০ · শিখা পরীক্ষা ----------------
        internal const string FlEyebrow = "বাড়তি · গ্রুপ ১ ও ২-এর ধাতু চেনা";
        internal const string FlTitle = "শিখা পরীক্ষা: শিখার রং দেখে ধাতু চেনা";
        internal const string FlHow = "নাইক্রোম তার গাঢ় HCl-এ ডুবিয়ে শিখায় ধরুন, যতক্ষণ না শিখায় কোনো রং আসে (তার পরিষ্কার হলো)। ভেজা তারের মাথায় অল্প লবণ লাগান। বুনসেন শিখার বাইরের দিকে ধরে রং দেখুন।";
        internal const string FlWhy = "তাপ পেয়ে ধাতুর বাইরের ইলেকট্রন উঁচু শক্তিস্তরে লাফ দেয়। নিচে ফেরার সময় বাড়তি শক্তি নির্দিষ্ট রঙের আলো হয়ে বেরোয়। প্রতিটি ধাতুর শক্তিস্তরের ফাঁক আলাদা, তাই রংও আলাদা, যেন মৌলের আঙুলের ছাপ।";
        internal const string FlDone = "শিখা পরীক্ষার সব প্রশ্ন শেষ! \"অজানা নমুনা\" দিয়ে নিজেকে যাচাই করুন।";

        // ---------------- ৪.৯+ · যৌগের সংকেত, যোজ্যতা থেকে ----------------
        internal const string FoEyebrow = "বাড়তি · গ্রুপ নম্বর থেকে যোজ্যতা";
        internal const string FoTitle = "সারণি দেখে আয়নিক যৌগের সংকেত লিখুন";
        internal const string FoRule = "ধাতু বাইরের ইলেকট্রন দিয়ে দেয়; অধাতু ৮ পূর্ণ করতে যতটা দরকার নেয়। <b>মোট দেওয়া = মোট নেওয়া।</b>";
        internal const string FoDone = "এই জোড়ার সংকেত বের হলো! অন্য ধাতু বা অধাতু বেছে আরও যৌগ বানান।";

        // ---------------- মৌল গোয়েন্দা (রিভিশন) ----------------
        internal const string DtEyebrow = "বাড়তি · ৪.১–৪.৯ এর রিভিশন";
        internal const string DtTitle = "মৌল গোয়েন্দা: সূত্র মিলিয়ে সারণিতে মৌল খুঁজুন";
        /// <summary>
        /// Fewer clues give more stars: 1 clue gives 3 stars, 2 give 2, and 3 give 1.
        /// </summary>
        internal const string DtStars = "কম সূত্রে ধরলে বেশি তারা: ১ সূত্রে ৩ তারা, ২ সূত্রে ২ তারা, ৩ সূত্রে ১ তারা। সমাধান করা মৌলের ঘরেই কেবল আসল রং আসে।";

        // ---------------- সংকেতের helper ----------------
        // অক্ষর বা ')'-এর পরের সংখ্যা <sub>-এ যায়: "Al2(SO4)3" → "Al<sub>2</sub>(SO<sub>4</sub>)<sub>3</sub>"
        internal static string F(string f)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < f.Length; i++)
            {
                // At index 0 prev is a space, so a leading coefficient is never subscripted. For
                // example, "2H2O" gives "2H<sub>2</sub>O".
                char ch = f[i]; char prev = i > 0 ? f[i - 1] : ' ';
                // Takes the whole run of digits into one subscript, so "C12" gives
                // "C<sub>12</sub>". The inner loop leaves i one past the run, and i-- undoes that
                // before the for loop adds 1. A digit after '(' or a space is copied unchanged.
                if (ch >= '0' && ch <= '9' && (char.IsLetter(prev) || prev == ')')) { sb.Append("<sub>"); while (i < f.Length && f[i] >= '0' && f[i] <= '9') sb.Append(f[i++]); sb.Append("</sub>"); i--; }
                else sb.Append(ch);
            }
            return sb.ToString();
        }
    }
}
