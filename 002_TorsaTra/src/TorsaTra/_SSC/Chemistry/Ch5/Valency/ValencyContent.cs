/*
 * Holds the Bengali lesson text and data tables for a four-part lesson on valence electrons,
 * valency, radicals and chemical formulas, plus small helpers that turn formulas, charges and
 * numbers into markup. The data sits in constants, parallel string arrays and arrays of small
 * structs, and several tables link to each other by string keys or indices. ElName and Real are
 * lookups that map strings to display text. Sub, Charge and RadLabel build HTML-style subscript
 * and superscript markup, and Bn swaps ASCII digits for Bengali ones. The class has no instance
 * state; each helper depends only on its argument.
 */
using System;
using System.Text;

namespace TorsaTra._SSC.Chemistry.Ch5.Valency
{
    /// <summary>
    /// The class is static and internal, so only this assembly reads these tables. `readonly` fixes
    /// only the array references, not their elements, so a write into any table changes it for
    /// every later reader.
    /// </summary>
    internal static class ValencyContent
    {
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";
        internal const string Shells = "KLMN";
        internal const string ValEyebrow = "যোজ্যতা ইলেকট্রন";
        internal const string ValTitle = "সবচেয়ে বাইরের কক্ষপথের ইলেকট্রন";
        /// <summary>
        /// Body and note strings carry inline `&lt;b&gt;` tags as part of their values, so they
        /// hold markup, not plain text.
        /// </summary>
        internal const string ValBody = "কোনো মৌলের ইলেকট্রন বিন্যাসে <b>সর্বশেষ কক্ষপথে</b> যতগুলো ইলেকট্রন থাকে, সেই সংখ্যাকে <b>যোজ্যতা ইলেকট্রন</b> সংখ্যা বলে।";
        internal const string ValTableNote = "F, P, Cl আর Ca-এর ঘরে \"?\" আছে। 3D-তে গুনে ঠিক উত্তর দিলে ঘর পূরণ হবে।";
        internal const string YEyebrow = "যোজনী";
        internal const string YTitle = "একটি পরমাণু কয়টি হাত দিয়ে ধরে?";
        internal const string YBody = "একটি পরমাণু যতগুলো <b>H বা Cl পরমাণুর</b> সাথে যুক্ত হতে পারে, সেটাই তার <b>যোজনী</b>। হাইড্রোজেনের যোজনী সবসময় ১। আর অক্সিজেনের সাথে যুক্ত হলে <b>O-এর সংখ্যা × ২</b> হলো যোজনী।";
        internal const string YLatent = "কিছু মৌলের একাধিক যোজনী থাকে, একে বলে <b>পরিবর্তনশীল যোজনী</b> (যেমন Fe-এর ২ ও ৩)। সর্বোচ্চ যোজনী আর সক্রিয় যোজনীর পার্থক্য হলো <b>সুপ্ত যোজনী</b>। 3D-তে যে গোলাপি হাতগুলো খালি থেকে জ্বলতে থাকে, সেগুলোই সুপ্ত যোজনী।";
        internal const string REyebrow = "যৌগমূলক";
        internal const string RTitle = "কয়েকটি পরমাণু মিলে একটি আয়নের মতো";
        internal const string RBody = "একাধিক মৌলের কয়েকটি পরমাণু মিলে ধনাত্মক বা ঋণাত্মক আধানবিশিষ্ট একটি দল তৈরি করে, যা একটি মৌলের আয়নের মতো আচরণ করে। একে বলে <b>যৌগমূলক</b>। এর <b>আধান সংখ্যাই যোজনী</b>, তবে যোজনীতে + বা − চিহ্ন থাকে না।";
        internal const string FEyebrow = "রাসায়নিক সংকেত";
        internal const string FTitle = "যোজনী আড়াআড়ি বদলে সংকেত লিখুন";
        /// <summary>
        /// PartLabels, BarLabels, PartTags and Hints each hold four entries. PartTags gives English
        /// for PartLabels in the same order.
        /// </summary>
        internal static readonly string[] PartLabels = { "যোজ্যতা ইলেকট্রন", "যোজনী", "যৌগমূলক", "রাসায়নিক সংকেত" };
        internal static readonly string[] BarLabels = { "†hvR¨Zv B‡jKUªb", "†hvRbx", "†hŠMg~jK", "ivmvqwbK ms‡KZ" };
        internal static readonly string[] PartTags = { "Valence Electrons", "Valency", "Radicals", "Chemical Formula" };
        internal static readonly string[] Hints =
        {
            "ঘোরান · জুম করুন · বাইরের কক্ষপথের ইলেকট্রন গুনুন",
            "ঘোরান · জুম করুন · খালি গোলাপি হাতে চাপুন",
            "ঘোরান · জুম করুন · নীল আভা ধনাত্মক, লাল আভা ঋণাত্মক",
            "ঘোরান · জুম করুন · যৌগের আয়নগুলো",
        };

        /// <summary>
        /// Index 0 is an empty placeholder, so each index equals the element's atomic number:
        /// Sym[1] is "H" and Sym[20] is "Ca". Name follows the same indexing, so Name[i] is the
        /// Bengali name for Sym[i].
        /// </summary>
        internal static readonly string[] Sym = { "", "H", "He", "Li", "Be", "B", "C", "N", "O", "F", "Ne", "Na", "Mg", "Al", "Si", "P", "S", "Cl", "Ar", "K", "Ca" };
        internal static readonly string[] Name =
        {
            "", "হাইড্রোজেন", "হিলিয়াম", "লিথিয়াম", "বেরিলিয়াম", "বোরন", "কার্বন", "নাইট্রোজেন",
            "অক্সিজেন", "ফ্লোরিন", "নিয়ন", "সোডিয়াম", "ম্যাগনেসিয়াম", "অ্যালুমিনিয়াম", "সিলিকন",
            "ফসফরাস", "সালফার", "ক্লোরিন", "আর্গন", "পটাশিয়াম", "ক্যালসিয়াম"
        };
        /// <summary>
        /// Maps an element symbol to its Bengali name by exact, case-sensitive match. It covers the
        /// symbols used in Compounds and Pos, including several past Sym's range, such as Ag, Zn,
        /// Cu, Fe and Pb.
        /// </summary>
        internal static string ElName(string s)
        {
            switch (s)
            {
                case "H": return "হাইড্রোজেন"; case "Cl": return "ক্লোরিন"; case "O": return "অক্সিজেন";
                case "N": return "নাইট্রোজেন"; case "C": return "কার্বন"; case "S": return "সালফার";
                case "Na": return "সোডিয়াম"; case "K": return "পটাশিয়াম"; case "Ag": return "সিলভার";
                case "Mg": return "ম্যাগনেসিয়াম"; case "Ca": return "ক্যালসিয়াম"; case "Zn": return "জিংক";
                case "Cu": return "কপার"; case "Fe": return "আয়রন"; case "Al": return "অ্যালুমিনিয়াম";
                case "B": return "বোরন"; case "Pb": return "লেড"; case "P": return "ফসফরাস";
                // Unknown symbols come back unchanged, so ElName("He") returns "He". A null
                // argument also reaches this default and returns null.
                default: return s;
            }
        }
        internal static readonly int[] TableRows = { 7, 9, 15, 17, 20 };

        /// <summary>
        /// Shared by ValExamples, YExamples, RExamples and FExamples. Each entry pairs an integer
        /// icon with a title, a tag and a body; bodies may contain `&lt;sub&gt;` markup.
        /// </summary>
        internal struct Example { public int icon; public string title, tag, body; }
        internal static readonly Example[] ValExamples =
        {
            new Example { icon = 0,
                title = "ভিড়ের বাইরের সারি", tag = "মনে রাখার উপায়",
                body = "মাঠে গোল হয়ে দাঁড়ানো ভিড়ে শুধু বাইরের সারির মানুষই অন্য দলের সাথে হাত মেলাতে পারে, ভেতরের মানুষরা পারে না। পরমাণুতেও বাইরের কক্ষপথের ইলেকট্রনগুলোই অন্য পরমাণুর সাথে বন্ধনে অংশ নেয়।" },
        };
        /// <summary>
        /// Indexed by Compound.g. Every row with g = 0 has p = "H", g = 1 has p = "Cl", and g = 2
        /// has p = "O".
        /// </summary>
        internal static readonly string[] GroupNames = { "H দিয়ে মাপুন", "Cl দিয়ে মাপুন", "O দিয়ে মাপুন (O × ২)" };
        /// <summary>
        /// f is the formula and c the central atom. p is the partner atom that sets the scale. n is
        /// how many p atoms appear in f. max is the central atom's highest valency, and g selects a
        /// GroupNames entry.
        /// </summary>
        internal struct Compound { public string f, c, p; public int n, max, g; }
        /// <summary>
        /// Under the rule in YBody, the active valency is n for H and Cl rows and 2 × n for O rows.
        /// In every row this stays at or below max. For example, SO2 gives 2 × 2 = 4 against max 6,
        /// a gap of 2, which YLatent calls latent valency. NH3 gives 3 against 5, and CaO gives 2
        /// against 2, with no gap.
        /// </summary>
        internal static readonly Compound[] Compounds =
        {
            new Compound { f = "HCl",  c = "Cl", p = "H",  n = 1, max = 1, g = 0 },
            new Compound { f = "H2O",  c = "O",  p = "H",  n = 2, max = 2, g = 0 },
            new Compound { f = "NH3",  c = "N",  p = "H",  n = 3, max = 5, g = 0 },
            new Compound { f = "CH4",  c = "C",  p = "H",  n = 4, max = 4, g = 0 },
            new Compound { f = "H2S",  c = "S",  p = "H",  n = 2, max = 6, g = 0 },
            new Compound { f = "NaCl",  c = "Na", p = "Cl", n = 1, max = 1, g = 1 },
            new Compound { f = "KCl",   c = "K",  p = "Cl", n = 1, max = 1, g = 1 },
            new Compound { f = "AgCl",  c = "Ag", p = "Cl", n = 1, max = 1, g = 1 },
            new Compound { f = "MgCl2", c = "Mg", p = "Cl", n = 2, max = 2, g = 1 },
            new Compound { f = "CaCl2", c = "Ca", p = "Cl", n = 2, max = 2, g = 1 },
            new Compound { f = "ZnCl2", c = "Zn", p = "Cl", n = 2, max = 2, g = 1 },
            new Compound { f = "CuCl",  c = "Cu", p = "Cl", n = 1, max = 2, g = 1 },
            new Compound { f = "CuCl2", c = "Cu", p = "Cl", n = 2, max = 2, g = 1 },
            new Compound { f = "FeCl2", c = "Fe", p = "Cl", n = 2, max = 3, g = 1 },
            new Compound { f = "FeCl3", c = "Fe", p = "Cl", n = 3, max = 3, g = 1 },
            new Compound { f = "AlCl3", c = "Al", p = "Cl", n = 3, max = 3, g = 1 },
            new Compound { f = "BCl3",  c = "B",  p = "Cl", n = 3, max = 3, g = 1 },
            new Compound { f = "PbCl2", c = "Pb", p = "Cl", n = 2, max = 4, g = 1 },
            new Compound { f = "PbCl4", c = "Pb", p = "Cl", n = 4, max = 4, g = 1 },
            new Compound { f = "PCl3",  c = "P",  p = "Cl", n = 3, max = 5, g = 1 },
            new Compound { f = "PCl5",  c = "P",  p = "Cl", n = 5, max = 5, g = 1 },
            new Compound { f = "CaO",  c = "Ca", p = "O", n = 1, max = 2, g = 2 },
            new Compound { f = "CO",   c = "C",  p = "O", n = 1, max = 4, g = 2 },
            new Compound { f = "CO2",  c = "C",  p = "O", n = 2, max = 4, g = 2 },
            new Compound { f = "SO2",  c = "S",  p = "O", n = 2, max = 6, g = 2 },
            new Compound { f = "SO3",  c = "S",  p = "O", n = 3, max = 6, g = 2 },
        };
        /// <summary>
        /// The key is a Pos key and a Neg key joined by a hyphen, such as "Cu2-SO4" or "Fe3-O", so
        /// Fe2 and Fe3 pairs stay distinct. Matching is exact and case-sensitive.
        /// </summary>
        internal static string Real(string key)
        {
            switch (key)
            {
                case "Na-Cl": return "খাবার লবণ।";
                case "Ca-CO3": return "চুনাপাথর, চক আর ডিমের খোসা।";
                case "Ca-OH": return "পানের সাথে খাওয়া চুন।";
                case "Ca-O": return "কলিচুন।";
                case "Na-HCO3": return "খাবার সোডা (বেকিং সোডা)।";
                case "Na-OH": return "কস্টিক সোডা, সাবান তৈরিতে লাগে।";
                case "K-NO3": return "সোরা, আতশবাজিতে ব্যবহার হয়।";
                case "NH4-Cl": return "নিশাদল।";
                case "Cu2-SO4": return "তুঁতে, উজ্জ্বল নীল কেলাস।";
                case "Fe2-SO4": return "ফেরাস সালফেট, আয়রন ট্যাবলেটে থাকে।";
                case "H-SO4": return "সালফিউরিক এসিড, গাড়ির ব্যাটারিতে।";
                case "H-O": return "পানি!";
                case "C-O": return "কার্বন ডাই-অক্সাইড, নিঃশ্বাসে আর কোমল পানীয়ের বুদবুদে।";
                case "Fe3-O": return "মরিচার প্রধান উপাদান।";
                case "Al-O": return "অ্যালুমিনিয়ামের হাঁড়ির ওপরের পাতলা প্রতিরক্ষা স্তর।";
                case "H-Cl": return "হাইড্রোক্লোরিক এসিড, পাকস্থলীতেও থাকে।";
                case "Mg-O": return "ম্যাগনেসিয়াম পোড়ালে যে সাদা ছাই হয়।";
            }
            // Any pair without an entry, such as "K-Cl", returns null, so callers must check for
            // null before showing the text.
            return null;
        }

        internal static readonly Example[] YExamples =
        {
            new Example { icon = 8,
                title = "রিকশাওয়ালার হাত", tag = "মনে রাখার উপায়",
                body = "একজন মানুষ দুই হাতে সর্বোচ্চ দুটি ব্যাগ ধরতে পারেন। কখনো এক হাতেই একটি ব্যাগ ধরেন, অন্য হাত খালি থাকে। খালি হাতটি হলো সুপ্ত যোজনী। একটি ভারী বস্তা (অক্সিজেন) ধরতে দুই হাতই লাগে।" },
        };

        /// <summary>
        /// key names the radical, name is its Bengali name, f is the formula passed to Sub, and q
        /// is the signed charge. Per RBody, the magnitude of q is the valency.
        /// </summary>
        internal struct Radical { public string key, name, f; public int q; }
        /// <summary>
        /// key equals f in every row. Only NH4 and PH4 carry a positive charge; PO4 has the largest
        /// magnitude, at 3.
        /// </summary>
        internal static readonly Radical[] Radicals =
        {
            new Radical { key = "NH4",  name = "অ্যামোনিয়াম",      f = "NH4",  q = +1 },
            new Radical { key = "CO3",  name = "কার্বনেট",          f = "CO3",  q = -2 },
            new Radical { key = "HCO3", name = "হাইড্রোজেন কার্বনেট", f = "HCO3", q = -1 },
            new Radical { key = "SO4",  name = "সালফেট",            f = "SO4",  q = -2 },
            new Radical { key = "HSO4", name = "হাইড্রোজেন সালফেট", f = "HSO4", q = -1 },
            new Radical { key = "SO3",  name = "সালফাইট",           f = "SO3",  q = -2 },
            new Radical { key = "NO3",  name = "নাইট্রেট",          f = "NO3",  q = -1 },
            new Radical { key = "NO2",  name = "নাইট্রাইট",         f = "NO2",  q = -1 },
            new Radical { key = "PO4",  name = "ফসফেট",            f = "PO4",  q = -3 },
            new Radical { key = "OH",   name = "হাইড্রোক্সাইড",      f = "OH",   q = -1 },
            new Radical { key = "PH4",  name = "ফসফোনিয়াম",        f = "PH4",  q = +1 },
        };
        internal static readonly Example[] RExamples =
        {
            new Example { icon = 20,
                title = "ক্রিকেট দল", tag = "মনে রাখার উপায়",
                body = "মাঠে ১১ জন খেলোয়াড় থাকলেও স্কোরবোর্ডে লেখা থাকে একটিই নাম, \"বাংলাদেশ\"। যৌগমূলকও তেমন: ভেতরে কয়েকটি পরমাণু, কিন্তু বিক্রিয়ায় পুরো দলটি একটি আয়নের মতো একসাথে চলে।" },
        };

        /// <summary>
        /// Each rule embeds literal `&lt;sub&gt;` tags. These are written out by hand here rather
        /// than produced by Sub.
        /// </summary>
        internal static readonly string[] Rules =
        {
            "এক অণুতে যতগুলো পরমাণু, সেই সংখ্যা প্রতীকের ডানে নিচে ছোট করে লেখা হয়: N<sub>2</sub>, O<sub>3</sub>। ১ লেখা হয় না। নিষ্ক্রিয় গ্যাস অণু গঠন করে না, তাই হিলিয়াম শুধু He।",
            "দুটি ভিন্ন মৌলের যোজনী আড়াআড়ি বদলে প্রতীকের ডানে নিচে লেখা হয়: Al<sub>2</sub>O<sub>3</sub>। যৌগমূলক একাধিক হলে বন্ধনী দিতে হয়: Mg<sub>3</sub>(PO<sub>4</sub>)<sub>2</sub>।",
            "যোজনী দুটিকে কোনো সাধারণ সংখ্যা দিয়ে ভাগ করা গেলে ভাগ করে লিখতে হয়: C<sub>2</sub>O<sub>4</sub> → CO<sub>2</sub>, B<sub>3</sub>N<sub>3</sub> → BN।",
        };
        /// <summary>
        /// key identifies the ion, s is the printed symbol, name is its Bengali name, and v is its
        /// valency as a positive number. rad marks a polyatomic radical, and cov is a second flag
        /// set only on the C and B rows.
        /// </summary>
        internal struct Ion { public string key, s, name; public int v; public bool rad, cov; }
        /// <summary>
        /// key and s differ only where one symbol has more than one valency: Cu2 prints as "Cu",
        /// and Fe2 and Fe3 both print as "Fe". Looking up by s would therefore be ambiguous, so key
        /// is the unique handle.
        /// </summary>
        internal static readonly Ion[] Pos =
        {
            new Ion { key = "H",   s = "H",   name = "হাইড্রোজেন",      v = 1 },
            new Ion { key = "Na",  s = "Na",  name = "সোডিয়াম",        v = 1 },
            new Ion { key = "K",   s = "K",   name = "পটাশিয়াম",       v = 1 },
            new Ion { key = "NH4", s = "NH4", name = "অ্যামোনিয়াম",     v = 1, rad = true },
            new Ion { key = "Ca",  s = "Ca",  name = "ক্যালসিয়াম",      v = 2 },
            new Ion { key = "Mg",  s = "Mg",  name = "ম্যাগনেসিয়াম",    v = 2 },
            new Ion { key = "Zn",  s = "Zn",  name = "জিংক",           v = 2 },
            new Ion { key = "Cu2", s = "Cu",  name = "কপার (II)",     v = 2 },
            new Ion { key = "Fe2", s = "Fe",  name = "ফেরাস",          v = 2 },
            new Ion { key = "Fe3", s = "Fe",  name = "ফেরিক",          v = 3 },
            new Ion { key = "Al",  s = "Al",  name = "অ্যালুমিনিয়াম",   v = 3 },
            new Ion { key = "C",   s = "C",   name = "কার্বন",         v = 4, cov = true },
            new Ion { key = "B",   s = "B",   name = "বোরন",          v = 3, cov = true },
        };
        /// <summary>
        /// Every rad = true entry here also appears in Radicals. v matches the magnitude of that
        /// entry's q; for example, SO4 has v = 2 and q = -2.
        /// </summary>
        internal static readonly Ion[] Neg =
        {
            new Ion { key = "Cl",   s = "Cl",   name = "ক্লোরাইড",          v = 1 },
            new Ion { key = "OH",   s = "OH",   name = "হাইড্রোক্সাইড",      v = 1, rad = true },
            new Ion { key = "NO3",  s = "NO3",  name = "নাইট্রেট",          v = 1, rad = true },
            new Ion { key = "HCO3", s = "HCO3", name = "হাইড্রোজেন কার্বনেট", v = 1, rad = true },
            new Ion { key = "O",    s = "O",    name = "অক্সাইড",           v = 2 },
            new Ion { key = "SO4",  s = "SO4",  name = "সালফেট",           v = 2, rad = true },
            new Ion { key = "CO3",  s = "CO3",  name = "কার্বনেট",          v = 2, rad = true },
            new Ion { key = "PO4",  s = "PO4",  name = "ফসফেট",           v = 3, rad = true },
            new Ion { key = "N",    s = "N",    name = "নাইট্রাইড",         v = 3 },
        };

        /// <summary>
        /// Describes a formula X_a Y_b, where Y has valency yv. V recovers X's valency by balancing
        /// charge: a × V = b × yv. The expression is evaluated left to right as (b × yv) / a,
        /// multiplying before the integer division. For Fe2O3 this is 3 × 2 / 2 = 3, and for
        /// Ca3(PO4)2 it is 2 × 3 / 3 = 2. a must be nonzero.
        /// </summary>
        internal struct Reverse { public string f, x, y, tip; public int a, yv, b; public bool cov; public int V { get { return b * yv / a; } } }
        /// <summary>
        /// In every row, b × yv is an exact multiple of a, so the integer division never truncates.
        /// For example, P2O5 gives 10 / 2 = 5 and Cu2O gives 2 / 2 = 1. Only Fe2O3 sets tip; all
        /// other rows leave it null.
        /// </summary>
        internal static readonly Reverse[] Reverses =
        {
            new Reverse { f = "Fe2O3", x = "Fe", a = 2, y = "O", yv = 2, b = 3, tip = "মরিচা" },
            new Reverse { f = "FeO",   x = "Fe", a = 1, y = "O", yv = 2, b = 1 },
            new Reverse { f = "FeCl3", x = "Fe", a = 1, y = "Cl", yv = 1, b = 3 },
            new Reverse { f = "CuO",   x = "Cu", a = 1, y = "O", yv = 2, b = 1 },
            new Reverse { f = "Cu2O",  x = "Cu", a = 2, y = "O", yv = 2, b = 1 },
            new Reverse { f = "PbO2",  x = "Pb", a = 1, y = "O", yv = 2, b = 2 },
            new Reverse { f = "PbO",   x = "Pb", a = 1, y = "O", yv = 2, b = 1 },
            new Reverse { f = "Al2O3", x = "Al", a = 2, y = "O", yv = 2, b = 3 },
            new Reverse { f = "Na2O",  x = "Na", a = 2, y = "O", yv = 2, b = 1 },
            new Reverse { f = "CO",    x = "C", a = 1, y = "O", yv = 2, b = 1, cov = true },
            new Reverse { f = "CO2",   x = "C", a = 1, y = "O", yv = 2, b = 2, cov = true },
            new Reverse { f = "SO2",   x = "S", a = 1, y = "O", yv = 2, b = 2, cov = true },
            new Reverse { f = "SO3",   x = "S", a = 1, y = "O", yv = 2, b = 3, cov = true },
            new Reverse { f = "P2O5",  x = "P", a = 2, y = "O", yv = 2, b = 5, cov = true },
            new Reverse { f = "Ca3(PO4)2", x = "Ca", a = 3, y = "PO4", yv = 3, b = 2 },
            new Reverse { f = "Al2(SO4)3", x = "Al", a = 2, y = "SO4", yv = 2, b = 3 },
        };

        internal static readonly Example[] FExamples =
        {
            new Example { icon = 12,
                title = "টাকা মেলানো", tag = "মনে রাখার উপায়",
                body = "একজনের কাছে শুধু ৩ টাকার নোট, আরেকজনের কাছে শুধু ২ টাকার কয়েন। দুজন সমান টাকা দিতে চাইলে ২টি নোট (৬ টাকা) আর ৩টি কয়েন (৬ টাকা) লাগবে। Al (যোজনী ৩) আর SO<sub>4</sub> (যোজনী ২) মিলেও তাই Al<sub>2</sub>(SO<sub>4</sub>)<sub>3</sub>।" },
        };

        /// <summary>
        /// Wraps each run of ASCII digits in a `&lt;sub&gt;` element and copies every other
        /// character as-is. "Ca3(PO4)2" becomes
        /// "Ca&lt;sub&gt;3&lt;/sub&gt;(PO&lt;sub&gt;4&lt;/sub&gt;)&lt;sub&gt;2&lt;/sub&gt;".
        /// Multi-digit runs stay together, so "C12" gives "C&lt;sub&gt;12&lt;/sub&gt;". An empty
        /// string returns empty, and a null argument throws on f.Length.
        /// </summary>
        internal static string Sub(string f)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < f.Length; i++)
            {
                char c = f[i];
                if (c >= '0' && c <= '9')
                {
                    sb.Append("<sub>");
                    while (i < f.Length && f[i] >= '0' && f[i] <= '9') sb.Append(f[i++]);
                    sb.Append("</sub>");
                    // Steps back one place so the for loop's i++ lands on that non-digit instead
                    // of skipping it. Without this, "H2O" would lose its "O".
                    i--;
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Builds a charge superscript. The magnitude is shown only when above 1, so +1 gives
        /// "&lt;sup&gt;+&lt;/sup&gt;" and -2 gives "&lt;sup&gt;2−&lt;/sup&gt;".
        /// </summary>
        internal static string Charge(int q)
        {
            int a = Math.Abs(q);
            // The negative sign is the Unicode minus "−", not an ASCII hyphen, so string
            // comparisons against this output must use the same character.
            return "<sup>" + (a > 1 ? a.ToString() : "") + (q > 0 ? "+" : "−") + "</sup>";
        }
        /// <summary>
        /// Subscripts the radical's formula, then appends its charge. SO4 with q = -2 yields
        /// "SO&lt;sub&gt;4&lt;/sub&gt;&lt;sup&gt;2−&lt;/sup&gt;".
        /// </summary>
        internal static string RadLabel(Radical r) { return Sub(r.f) + Charge(r.q); }

        /// <summary>
        /// Formats the integer with ToString, then converts the digits, so Bn(25) returns "২৫". A
        /// minus sign passes through unchanged.
        /// </summary>
        internal static string Bn(int v) { return Bn(v.ToString()); }
        internal static string Bn(string s)
        {
            var sb = new StringBuilder();
            // Sub looks only for ASCII '0'–'9'. Call Sub before Bn; Bn after Sub still works,
            // giving "H<sub>২</sub>O" for "H2O".
            foreach (char c in s)
                sb.Append(c >= '0' && c <= '9' ? (char)('০' + (c - '0')) : c);
            return sb.ToString();
        }
    }
}
