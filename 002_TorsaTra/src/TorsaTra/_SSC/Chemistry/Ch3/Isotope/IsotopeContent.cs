/*
 * Holds the data and Bengali texts of the isotope chapter's lessons. The data covers the first
 * eight elements with natural and laboratory mass numbers, comparison rows, single-atom masses in
 * grams, two-isotope mixtures, molecule atoms, presets and challenges. Lookups find an element by
 * proton number or an atom kind by symbol. From an element they derive the allowed neutron range,
 * the commonest mass number and the written symbol. Formatting helpers turn numbers into Bengali
 * digits, trimmed decimals, scientific notation and superscript or subscript digits for on-screen
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TorsaTra._SSC.Chemistry.Ch3.Isotope
{
    /// <summary>Ids of the pictures IsotopeIcons paints (its Build cases).</summary>
    static class IconId
    {
        internal const int Atom = 0, SameZ = 1, Balance = 3, Beaker = 4, Clock = 6, Shop = 7, Bulb = 9, Dots = 12, Target = 14;
    }

    /// <summary>রসায়ন অধ্যায় ৩: আইসোটোপ, আপেক্ষিক পারমাণবিক ভর, গড় ভর আর আণবিক ভরের উপাদান</summary>
    internal static class IsotopeContent
    {
        // ---- Isotopes: the first eight elements ----
        /// <summary>
        /// mass and pct go together: a natural mass number and its abundance in percent, a
        /// negative abundance meaning only radioactive traces. lab holds mass numbers made only
        /// in a laboratory; isoName the isotopes with names of their own.
        /// </summary>
        internal class Element
        {
            public int z; public string sym, name;
            /// <summary>
            /// mass and pct are parallel arrays of one length; lab may be null, which NRange
            /// allows.
            /// </summary>
            public int[] mass; public double[] pct; public int[] lab;
            public Dictionary<int, string> isoName;
        }
        /// <summary>
        /// Listed by proton number from 1 to 8, though lookups search by z and not by position.
        /// </summary>
        internal static readonly Element[] Elements =
        {
            new Element{ z = 1, sym = "H", name = "হাইড্রোজেন", mass = new[]{ 1, 2, 3 }, pct = new[]{ 99.9885, 0.0115, -1 },
                lab = new[]{ 4, 5, 6, 7 }, isoName = new Dictionary<int, string>{ { 1, "প্রোটিয়াম" }, { 2, "ডিউটেরিয়াম" }, { 3, "ট্রিটিয়াম" } } },
            new Element{ z = 2, sym = "He", name = "হিলিয়াম", mass = new[]{ 3, 4 }, pct = new[]{ 0.000134, 99.999866 }, lab = new[]{ 5, 6, 7, 8 } },
            new Element{ z = 3, sym = "Li", name = "লিথিয়াম", mass = new[]{ 6, 7 }, pct = new[]{ 7.59, 92.41 }, lab = new[]{ 8, 9 } },
            new Element{ z = 4, sym = "Be", name = "বেরিলিয়াম", mass = new[]{ 9, 10 }, pct = new[]{ 100.0, -1 }, lab = new[]{ 7, 11 } },
            new Element{ z = 5, sym = "B", name = "বোরন", mass = new[]{ 10, 11 }, pct = new[]{ 19.9, 80.1 }, lab = new[]{ 8, 12 } },
            new Element{ z = 6, sym = "C", name = "কার্বন", mass = new[]{ 12, 13, 14 }, pct = new[]{ 98.93, 1.07, -1 }, lab = new[]{ 10, 11, 15 } },
            new Element{ z = 7, sym = "N", name = "নাইট্রোজেন", mass = new[]{ 14, 15 }, pct = new[]{ 99.636, 0.364 }, lab = new[]{ 13, 16 } },
            new Element{ z = 8, sym = "O", name = "অক্সিজেন", mass = new[]{ 16, 17, 18 }, pct = new[]{ 99.757, 0.038, 0.205 }, lab = new[]{ 15, 19 } }
        };

        /// <summary>Index of the element with this proton number; 0 (hydrogen) when there is none.</summary>
        internal static int IndexOf(int z)
        {
            // A linear search; an unknown z yields hydrogen, so Find still returns an element.
            for (int i = 0; i < Elements.Length; i++) if (Elements[i].z == z) return i;
            return 0;
        }
        internal static Element Find(int z) { return Elements[IndexOf(z)]; }

        /// <summary>
        /// Neutron counts the stepper allows: from one below the lightest known mass to one above
        /// the heaviest (natural or made), never below zero.
        /// </summary>
        internal static void NRange(Element e, out int lo, out int hi)
        {
            // Natural and laboratory masses both count: for carbon they span 10 to 15.
            int min = int.MaxValue, max = int.MinValue;
            foreach (int a in e.mass) { min = Math.Min(min, a); max = Math.Max(max, a); }
            if (e.lab != null) foreach (int a in e.lab) { min = Math.Min(min, a); max = Math.Max(max, a); }
            // For carbon (z 6), lo is 10 − 6 − 1 = 3 and hi is 15 − 6 + 1 = 10. For hydrogen, the
            // lightest mass 1 gives 1 − 1 − 1 = −1, raised to 0.
            lo = Math.Max(0, min - e.z - 1);
            hi = max - e.z + 1;
        }

        /// <summary>The most abundant natural mass number.</summary>
        internal static int Common(Element e)
        {
            int best = 0;
            // The strict comparison keeps the earlier mass on a tie, and negative trace marks
            // never beat a positive abundance: beryllium gives 9 and hydrogen gives 1.
            for (int i = 1; i < e.mass.Length; i++) if (e.pct[i] > e.pct[best]) best = i;
            return e.mass[best];
        }

        /// <summary>The symbol written for mass number a of e: hydrogen-2 and -3 have their own, D and T (table 3.08).</summary>
        internal static string SymOf(Element e, int a) { return e.z == 1 && a == 2 ? "D" : e.z == 1 && a == 3 ? "T" : e.sym; }

        /// <summary>Where an isotope is met, keyed "Z-A".</summary>
        internal static readonly Dictionary<string, string> Use = new Dictionary<string, string>
        {
            { "1-2", "ভারী পানি (D₂O), পারমাণবিক চুল্লিতে" },
            { "1-3", "অন্ধকারে জ্বলা ঘড়ির কাঁটায়" },
            { "6-12", "পারমাণবিক ভরের একক এর ১/১২ অংশ দিয়ে ঠিক করা" },
            { "6-14", "কার্বন ডেটিং, পুরনো জিনিসের বয়স নির্ণয়ে" },
            { "7-15", "গাছ কতটা সার নেয় তা খুঁজে দেখতে" },
            { "8-18", "বরফের স্তরে পুরনো দিনের তাপমাত্রা জানতে" }
        };

        /// <summary>
        /// mass and sym are parallel, one written symbol per mass number.
        /// </summary>
        internal class Compare { public string label; public int z; public int[] mass; public string[] sym; }
        /// <summary>Masses in ascending order: LayoutCompare counts the extra neutrons from the first.</summary>
        internal static readonly Compare[] Compares =
        {
            new Compare{ label = "হাইড্রোজেন", z = 1, mass = new[]{ 1, 2, 3 }, sym = new[]{ "H", "D", "T" } },
            new Compare{ label = "কার্বন", z = 6, mass = new[]{ 12, 13, 14 }, sym = new[]{ "C", "C", "C" } },
            new Compare{ label = "ক্লোরিন", z = 17, mass = new[]{ 35, 37 }, sym = new[]{ "Cl", "Cl" } }
        };

        // ---- Relative atomic mass: one atom against 1.66 × 10⁻²⁴ g weights ----
        internal class BalanceAtom { public string sym, name; public double mass; }
        /// <summary>
        /// Masses are in grams. Dividing by 1.66 × 10⁻²⁴ gives the relative mass: about 12.01 for
        /// carbon's 1.993 × 10⁻²³ and about 1.008 for hydrogen.
        /// </summary>
        internal static readonly BalanceAtom[] BalanceAtoms =
        {
            new BalanceAtom{ sym = "H", name = "হাইড্রোজেন", mass = 1.673e-24 },
            new BalanceAtom{ sym = "C", name = "কার্বন", mass = 1.993e-23 },
            new BalanceAtom{ sym = "N", name = "নাইট্রোজেন", mass = 2.325e-23 },
            new BalanceAtom{ sym = "O", name = "অক্সিজেন", mass = 2.657e-23 },
            new BalanceAtom{ sym = "F", name = "ফ্লোরিন", mass = 3.155e-23 },
            new BalanceAtom{ sym = "Al", name = "অ্যালুমিনিয়াম", mass = 4.482e-23 }
        };

        // ---- Average relative atomic mass: two isotopes, m percent of p ----
        /// <summary>The entry with sym "X" is the learner's own pair of mass numbers.</summary>
        internal class Mix { public string sym, name; public int p, q, m; }
        /// <summary>
        /// p and q are the two mass numbers, m is the percentage of p and q makes up the rest. By
        /// the rule in AvgPoints, chlorine gives (35 × 75 + 37 × 25) ÷ 100 = 35.5 and lithium gives
        /// (6 × 8 + 7 × 92) ÷ 100 = 6.92.
        /// </summary>
        internal static readonly Mix[] Mixes =
        {
            new Mix{ sym = "Cl", name = "ক্লোরিন", p = 35, q = 37, m = 75 },
            new Mix{ sym = "B", name = "বোরন", p = 10, q = 11, m = 20 },
            new Mix{ sym = "Li", name = "লিথিয়াম", p = 6, q = 7, m = 8 },
            new Mix{ sym = "Br", name = "ব্রোমিন", p = 79, q = 81, m = 51 },
            new Mix{ sym = "X", name = "নিজের মৌল", p = 10, q = 11, m = 50 }
        };

        // ---- Relative molecular mass ----
        internal class MolAtom { public string sym, name, col; public float mass; }
        /// <summary>
        /// col is a six-digit hex colour without a hash; chlorine's 35.5 is the only mass that is
        /// not whole.
        /// </summary>
        internal static readonly MolAtom[] MolAtoms =
        {
            new MolAtom{ sym = "H", name = "হাইড্রোজেন", mass = 1f, col = "f1f3f5" },
            new MolAtom{ sym = "C", name = "কার্বন", mass = 12f, col = "495057" },
            new MolAtom{ sym = "N", name = "নাইট্রোজেন", mass = 14f, col = "4dabf7" },
            new MolAtom{ sym = "O", name = "অক্সিজেন", mass = 16f, col = "ff6b6b" },
            new MolAtom{ sym = "Na", name = "সোডিয়াম", mass = 23f, col = "b197fc" },
            new MolAtom{ sym = "S", name = "সালফার", mass = 32f, col = "ffd43b" },
            new MolAtom{ sym = "Cl", name = "ক্লোরিন", mass = 35.5f, col = "8ce99a" }
        };
        /// <summary>Index of the atom kind with this symbol, or -1.</summary>
        internal static int AtomIndex(string sym) { return Array.FindIndex(MolAtoms, a => a.sym == sym); }

        /// <summary>
        /// sym and count are parallel: each symbol names a MolAtoms entry, and count gives how many
        /// of that atom the molecule holds.
        /// </summary>
        internal class Preset { public string label, real; public string[] sym; public int[] count; }
        /// <summary>
        /// With the MolAtoms masses, H₂SO₄ sums to 2 × 1 + 32 + 4 × 16 = 98 and NaCl to 23 + 35.5 =
        /// 58.5, the same totals as the matching challenges.
        /// </summary>
        internal static readonly Preset[] Presets =
        {
            new Preset{ label = "H₂", sym = new[]{ "H" }, count = new[]{ 2 }, real = "হাইড্রোজেন গ্যাস: দুটি H একটি বন্ধনে জোড়া।" },
            new Preset{ label = "O₂", sym = new[]{ "O" }, count = new[]{ 2 }, real = "অক্সিজেন গ্যাস, যা আমরা শ্বাসে নিই।" },
            new Preset{ label = "N₂", sym = new[]{ "N" }, count = new[]{ 2 }, real = "নাইট্রোজেন গ্যাস, বাতাসের প্রায় ৭৮%।" },
            new Preset{ label = "CO₂", sym = new[]{ "C", "O" }, count = new[]{ 1, 2 }, real = "কার্বন ডাইঅক্সাইড, যা আমরা শ্বাসে ছাড়ি।" },
            new Preset{ label = "NH₃", sym = new[]{ "N", "H" }, count = new[]{ 1, 3 }, real = "অ্যামোনিয়া, ইউরিয়া সার বানাতে লাগে।" },
            new Preset{ label = "H₂O", sym = new[]{ "H", "O" }, count = new[]{ 2, 1 }, real = "পানি: দুটি H একটি O-এর সাথে জোড়া।" },
            new Preset{ label = "CH₄", sym = new[]{ "C", "H" }, count = new[]{ 1, 4 }, real = "মিথেন, রান্নার প্রাকৃতিক গ্যাস।" },
            new Preset{ label = "HCl", sym = new[]{ "H", "Cl" }, count = new[]{ 1, 1 }, real = "হাইড্রোজেন ক্লোরাইড, পানিতে গুলে হাইড্রোক্লোরিক এসিড।" },
            new Preset{ label = "NaCl", sym = new[]{ "Na", "Cl" }, count = new[]{ 1, 1 }, real = "খাবার লবণ।" },
            new Preset{ label = "H₂SO₄", sym = new[]{ "H", "S", "O" }, count = new[]{ 2, 1, 4 }, real = "সালফিউরিক এসিড, গাড়ির ব্যাটারিতে থাকে।" }
        };

        /// <summary>The first target is not the water the molecule tab opens with.</summary>
        internal class Challenge { public float m; public string answer, clue; }
        /// <summary>
        /// m is the target mass, and each answer's formula sums to it from the MolAtoms masses: CO₂
        /// is 12 + 2 × 16 = 44.
        /// </summary>
        internal static readonly Challenge[] Challenges =
        {
            new Challenge{ m = 44f, answer = "CO₂ (কার্বন ডাইঅক্সাইড)", clue = "একটি কার্বন আর দুটি অক্সিজেন।" },
            new Challenge{ m = 17f, answer = "NH₃ (অ্যামোনিয়া)", clue = "একটি নাইট্রোজেন আর কয়েকটি হাইড্রোজেন।" },
            new Challenge{ m = 16f, answer = "CH₄ (মিথেন)", clue = "একটি কার্বন আর চারটি হাইড্রোজেন।" },
            new Challenge{ m = 58.5f, answer = "NaCl (খাবার লবণ)", clue = "ক্লোরিনের ভর ৩৫.৫, বাকিটা একটি ধাতু।" },
            new Challenge{ m = 98f, answer = "H₂SO₄ (সালফিউরিক এসিড)", clue = "একটি সালফার, চারটি অক্সিজেন আর দুটি হাইড্রোজেন।" },
            new Challenge{ m = 18f, answer = "H₂O (পানি)", clue = "দুটি হালকা পরমাণু আর একটি অক্সিজেন।" }
        };

        // ---- Texts of the info panes ----
        internal struct Example { public int icon; public string title, tag, body; }

        /// <summary>
        /// Each info pane pairs a list of points with two examples, and each example's icon is an
        /// IconId value.
        /// </summary>
        internal static readonly string[] IsoPoints =
        {
            "প্রোটন সংখ্যা (পারমাণবিক সংখ্যা) মৌলের পরিচয়। প্রোটন বদলালে মৌলই বদলে যায়।",
            "একই মৌলের যেসব পরমাণুতে প্রোটন সমান কিন্তু নিউট্রন আলাদা, তারা একে অপরের আইসোটোপ।",
            "ভর সংখ্যা = প্রোটন + নিউট্রন। তাই আইসোটোপের ভর সংখ্যা আলাদা, রাসায়নিক ধর্ম একই।"
        };
        internal static readonly Example[] IsoExamples =
        {
            new Example{ icon = IconId.SameZ, tag = "বাস্তব উদাহরণ", title = "কার্বন ডেটিং",
                body = "জীবিত গাছপালায় ¹⁴C-এর ভাগ স্থির থাকে। মারা যাওয়ার পর তা কমতে থাকে, তাই বাকি ¹⁴C মেপে বয়স বলা যায়।" },
            new Example{ icon = IconId.Atom, tag = "বাস্তব উদাহরণ", title = "ভারী পানি",
                body = "ডিউটেরিয়াম (²H) দিয়ে বানানো পানি সাধারণ পানির চেয়ে একটু ভারী, কিন্তু দেখতে ও ধর্মে প্রায় একই।" }
        };

        internal static readonly string[] MassPoints =
        {
            "একটি পরমাণুর ভর গ্রামে খুব ছোট, তাই একটি ছোট একক দিয়ে তুলনা করা হয়।",
            "এই একক কার্বন-১২ পরমাণুর ভরের ১/১২ অংশ, প্রায় 1.66 × 10⁻²⁴ গ্রাম।",
            "আপেক্ষিক পারমাণবিক ভর = একটি পরমাণুর ভর ÷ এককের ভর। এটি শুধু একটি সংখ্যা, এর কোনো একক নেই।"
        };
        internal static readonly Example[] MassExamples =
        {
            new Example{ icon = IconId.Balance, tag = "বাস্তব উদাহরণ", title = "দাঁড়িপাল্লা",
                body = "দোকানে জিনিস মাপতে যেমন বাটখারা লাগে, পরমাণু মাপতেও তেমনি একটি একক বাটখারা ধরা হয়।" },
            new Example{ icon = IconId.Shop, tag = "বাস্তব উদাহরণ", title = "ডজনে গোনা",
                body = "ডিম একটা একটা না গুনে ডজনে গোনা সহজ। পরমাণুর ভরও গ্রামে না লিখে এককে লেখা সহজ।" }
        };

        internal static readonly string[] AvgPoints =
        {
            "প্রকৃতিতে একটি মৌলের আইসোটোপগুলো নির্দিষ্ট হারে মিশে থাকে।",
            "গড় আপেক্ষিক পারমাণবিক ভর = প্রতিটি আইসোটোপের ভর সংখ্যা × শতকরা হার, সবগুলোর যোগফল ÷ ১০০।",
            "তাই ক্লোরিনের ভর ৩৫.৫, পূর্ণ সংখ্যা নয়।"
        };
        /// <summary>
        /// The class-marks example repeats the chlorine mix in Mixes: 75 at 35 and 25 at 37 average
        /// to 35.5.
        /// </summary>
        internal static readonly Example[] AvgExamples =
        {
            new Example{ icon = IconId.Dots, tag = "বাস্তব উদাহরণ", title = "ক্লাসের গড় নম্বর",
                body = "৭৫ জন ৩৫ আর ২৫ জন ৩৭ পেলে গড় ৩৫.৫, যদিও কেউ ৩৫.৫ পায়নি।" },
            new Example{ icon = IconId.Beaker, tag = "বাস্তব উদাহরণ", title = "মিশ্রণ",
                body = "এক গ্লাস পানিতে হালকা আর ভারী অণু মিশে থাকে, মাপলে আমরা গড় ভরটাই পাই।" }
        };

        internal static readonly string[] MolPoints =
        {
            "অণুর সব পরমাণুর আপেক্ষিক পারমাণবিক ভরের যোগফলই আপেক্ষিক আণবিক ভর।",
            "প্রতিটি মৌলের ভরকে অণুতে তার পরমাণুর সংখ্যা দিয়ে গুণ করে যোগ করতে হয়।",
            "যেমন H₂O = 1 × 2 + 16 × 1 = 18।"
        };
        internal static readonly Example[] MolExamples =
        {
            new Example{ icon = IconId.Target, tag = "বাস্তব উদাহরণ", title = "বাজারের ব্যাগ",
                body = "ব্যাগের মোট ওজন প্রতিটি জিনিসের ওজন × সংখ্যা যোগ করে পাওয়া যায়, অণুর ভরও তেমনি।" },
            new Example{ icon = IconId.Clock, tag = "বাস্তব উদাহরণ", title = "ওষুধের মাত্রা",
                body = "ওষুধ কোম্পানি আণবিক ভর দিয়ে হিসাব করে কত গ্রাম উপাদান লাগবে।" }
        };

        // ---- Number formats ----
        internal static string Bn(int v) { return Bn(v.ToString(CultureInfo.InvariantCulture)); }
        /// <summary>Latin digits become Bengali ones; everything else stays.</summary>
        internal static string Bn(string s)
        {
            var sb = new System.Text.StringBuilder();
            // Bengali digits are consecutive in Unicode, so adding a digit's offset from '0' to
            // '০' maps it, and "35.5" becomes "৩৫.৫".
            foreach (char c in s) sb.Append(c >= '0' && c <= '9' ? (char)('০' + (c - '0')) : c);
            return sb.ToString();
        }
        /// <summary>Rounded to digits places with trailing zeros dropped, Latin digits: 35.50 gives "35.5".</summary>
        internal static string Num(double v, int digits = 2)
        {
            // Rounding first and then formatting with exactly digits decimals gives a fixed string
            // to trim: 35.50 at two digits formats as "35.50" and ends as "35.5", while 12 ends as
            // "12".
            string t = Math.Round(v, digits).ToString("F" + digits, CultureInfo.InvariantCulture);
            // Trimming happens only when a decimal point is present, so digits 0 keeps whole
            // numbers such as "100" intact.
            if (t.Contains(".")) t = t.TrimEnd('0').TrimEnd('.');
            // A small negative such as −0.001 rounds to negative zero, which can format as "-0.00"
            // and trim to "-0", and is shown as "0".
            return t == "-0" ? "0" : t;
        }
        /// <summary>Scientific form with digits decimals: 4.482e-23 gives "4.482 × 10⁻²³".</summary>
        internal static string Sci(double v, int digits)
        {
            // Zero has no logarithm, so it is returned directly.
            if (v == 0) return "0";
            // e is the power of ten of the leading digit: 4.482e-23 has log10 near −22.35, floored
            // to −23, which leaves the mantissa 4.482.
            int e = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            return (v / Math.Pow(10, e)).ToString("F" + digits, CultureInfo.InvariantCulture) + " × 10" + Sup(e);
        }
        internal static string Sup(int v)
        {
            var sb = new System.Text.StringBuilder();
            // Each digit indexes the superscript digit string, and the minus sign becomes a
            // superscript minus, so −23 gives "⁻²³".
            foreach (char c in v.ToString(CultureInfo.InvariantCulture)) sb.Append(c == '-' ? '⁻' : "⁰¹²³⁴⁵⁶⁷⁸⁹"[c - '0']);
            return sb.ToString();
        }
        internal static string Sub(int v)
        {
            var sb = new System.Text.StringBuilder();
            // Each digit indexes the subscript digit string, so 2 gives "₂" and 12 gives "₁₂".
            foreach (char c in v.ToString(CultureInfo.InvariantCulture)) sb.Append("₀₁₂₃₄₅₆₇₈₉"[c - '0']);
            return sb.ToString();
        }
    }
}
