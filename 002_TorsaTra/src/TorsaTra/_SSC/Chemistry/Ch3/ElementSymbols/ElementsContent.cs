/*
 * Holds all static content for a five-tab chemistry chapter: Bengali text, element colours and
 * names, 2D substance diagrams, 3D molecule models, symbol tables, particle data and quiz items. A
 * few helpers sit at the end. FindMol turns a sort-game or puzzle id into a Mol, and Formula
 * builds its chemical formula with subscripts. Bn, Sup and Sub turn integers into Bengali,
 * superscript or subscript digits, and Gen adds a Bengali possessive ending. Every field is static
 * and filled once when the type initializes, in textual order. Many arrays are parallel by index
 * and must keep equal lengths and matching order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch3.ElementSymbols
{
    /// <summary>রসায়ন অধ্যায় ৩-এর উপাদান</summary>
    internal static class ElementsContent
    {
        // ---- Tabs -------------------------------------------------------
        internal static readonly string[] TabNames =
            { "মৌলিক ও যৌগিক", "পরমাণু ও অণু", "মৌলের প্রতীক", "সংকেত", "পরমাণুর কণা" };
        /// <summary>
        /// These three arrays are parallel, with five entries each, one per tab. Adding a tab means
        /// adding an entry to all three at the same index.
        /// </summary>
        internal static readonly string[] TabTags = { "৩.১", "৩.২", "৩.৩", "৩.৪", "৩.৫" };
        internal static readonly string[] TabSubs =
            { "ভেঙে দেখুন", "3D-তে জোড়া দিন", "প্রতীক বানান",
              "3D অণু ও খেলা", "পরমাণু বানান" };
        internal const string ExamplesEyebrow = "বাস্তব জীবনে মিলিয়ে দেখুন";

        // ---- Tab A: matter ----------------------------------------------
        internal const string MatterEyebrow = "মৌলিক ও যৌগিক পদার্থ";
        internal const string MatterTitle = "ভেঙে দেখুন: মৌল না যৌগ?";
        internal const string WaterTitle = "পানির নমুনা যেখান থেকেই নিন";
        internal const string WaterNote = "যৌগে মৌলের পরমাণুর অনুপাত সবসময় একই থাকে।"
                                          + " পানিতে H : O = 2 : 1।";
        internal const string PropTitle = "যৌগের ধর্ম মৌলের ধর্ম থেকে আলাদা";
        internal const string PropNote = "দুটো গ্যাস মিলে তৈরি পানি তরল,"
                                         + " আর দুটো মৌলের কোনোটার মতোই আচরণ করে না।";
        /// <summary>
        /// Keyed by element symbol, with values as six-hex-digit strings that have no leading '#'.
        /// It has the same eleven keys as Eln and Rad, which covers every symbol used in Subs. It
        /// is a separate table from SymColor, so editing one does not change the other.
        /// </summary>
        internal static readonly Dictionary<string, string> Col =
            new Dictionary<string, string>
            {
                { "He", "c3fae8" }, { "H", "e9ecef" }, { "O", "ff4d6d" },
                { "C", "495057" }, { "N", "4dabf7" }, { "S", "fcc419" },
                { "Cl", "51cf66" }, { "Na", "b197fc" }, { "Ca", "ffa94d" },
                { "Au", "fcc419" }, { "Fe", "c97b4a" }
            };
        /// <summary>
        /// Bengali display names keyed by element symbol. FindMol reads this for "@"-prefixed ids
        /// and falls back to the bare symbol when a key is missing.
        /// </summary>
        internal static readonly Dictionary<string, string> Eln =
            new Dictionary<string, string>
            {
                { "He", "হিলিয়াম" }, { "H", "হাইড্রোজেন" }, { "O", "অক্সিজেন" },
                { "C", "কার্বন" }, { "N", "নাইট্রোজেন" }, { "S", "সালফার" },
                { "Cl", "ক্লোরিন" }, { "Na", "সোডিয়াম" }, { "Ca", "ক্যালসিয়াম" },
                { "Au", "সোনা" }, { "Fe", "লোহা" }
            };
        /// <summary>
        /// One atom in a flat substance diagram: the constructor stores the symbol and two float
        /// offsets in that order.
        /// </summary>
        internal struct Unit { public string sym; public float dx; public float dy;
            public Unit(string s, float x, float y) { sym = s; dx = x; dy = y; } }
        /// <summary>
        /// type holds "el" or "cmp". formula and ratio are left null where not set: both are null
        /// for gold and iron, and ratio is also null for oxygen gas. Code reading them must allow
        /// for null.
        /// </summary>
        internal class Substance
        {
            public string name; public string type;
            public Unit[] units; public int[][] bonds;
            public string formula; public string ratio;
            public int k; public bool mol;
        }
        /// <summary>
        /// In each bonds entry, the pair holds indices into that substance's units array. For
        /// example, water's {0,1} and {0,2} join units[0] (O) to each H. Chalk bonds only units
        /// 1–4, so Ca at index 0 stays unbonded. Salt and the single-atom metals have empty bond
        /// arrays.
        /// </summary>
        internal static readonly Substance[] Subs =
        {
            new Substance{ name = "সোনা", type = "el", mol = false,
                units = new[] { new Unit("Au", 0, 0) }, bonds = new int[0][], k = 16 },
            new Substance{ name = "লোহা", type = "el", mol = false,
                units = new[] { new Unit("Fe", 0, 0) }, bonds = new int[0][], k = 16 },
            new Substance{ name = "অক্সিজেন গ্যাস", type = "el", mol = true,
                units = new[] { new Unit("O", -9, 0), new Unit("O", 9, 0) },
                bonds = new[] { new[]{0,1} }, k = 6, formula = "O₂" },
            new Substance{ name = "পানি", type = "cmp", mol = false,
                units = new[] { new Unit("O", 0, 0), new Unit("H", -12, 9), new Unit("H", 12, 9) },
                bonds = new[] { new[]{0,1}, new[]{0,2} }, k = 6,
                formula = "H₂O", ratio = "H : O = 2 : 1" },
            new Substance{ name = "খাবার লবণ", type = "cmp", mol = false,
                units = new[] { new Unit("Na", -11, 0), new Unit("Cl", 12, 0) },
                bonds = new int[0][], k = 7,
                formula = "NaCl", ratio = "Na : Cl = 1 : 1" },
            new Substance{ name = "কার্বন ডাইঅক্সাইড", type = "cmp", mol = false,
                units = new[] { new Unit("O", -18, 0), new Unit("C", 0, 0),
                                new Unit("O", 18, 0) },
                bonds = new[] { new[]{0,1}, new[]{1,2} }, k = 5,
                formula = "CO₂", ratio = "C : O = 1 : 2" },
            new Substance{ name = "চক", type = "cmp", mol = false,
                units = new[] { new Unit("Ca", -20, 0), new Unit("C", 4, 0),
                                new Unit("O", 4, -18), new Unit("O", 21, 9),
                                new Unit("O", -6, 16) },
                bonds = new[] { new[]{1,2}, new[]{1,3}, new[]{1,4} }, k = 3,
                formula = "CaCO₃", ratio = "Ca : C : O = 1 : 1 : 3" }
        };
        /// <summary>
        /// Evaluates to about 0.03846.
        /// </summary>
        internal static readonly float Px = 4.5f / 117f;
        /// <summary>
        /// Float per element symbol, with the same eleven keys as Col and Eln. Any new symbol added
        /// to Subs needs an entry here, or a dictionary indexer lookup would throw
        /// KeyNotFoundException.
        /// </summary>
        internal static readonly Dictionary<string, float> Rad =
            new Dictionary<string, float>
            {
                { "H", 7 }, { "O", 10 }, { "C", 10 }, { "N", 10 }, { "S", 12 },
                { "Cl", 12 }, { "Na", 11 }, { "Ca", 12 }, { "Au", 11 }, { "Fe", 11 }, { "He", 8 }
            };
        internal static readonly string[] WaterSources =
            { "নদীর পানি", "বৃষ্টির পানি", "টিউবওয়েলের পানি", "বরফ গলা পানি" };

        // ---- Tab A: sorting ---------------------------------------------
        internal static readonly string[] MatterPoints =
        {
            "যে পদার্থকে ভাঙলে শুধু একই রকম পরমাণু পাওয়া যায়,"
            + " অন্য কোনো পদার্থ পাওয়া যায় না, সেটি মৌলিক পদার্থ বা মৌল।",
            "যে পদার্থকে ভাঙলে দুই বা ততোধিক ভিন্ন মৌল পাওয়া যায়,"
            + " সেটি যৌগিক পদার্থ বা যৌগ।",
            "যৌগে মৌলগুলো সবসময় নির্দিষ্ট অনুপাতে থাকে,"
            + " আর যৌগের ধর্ম মৌলগুলোর ধর্ম থেকে আলাদা।"
        };
        /// <summary>
        /// Example is declared further down. C# type declarations do not depend on order, so this
        /// initializer compiles regardless of where the struct sits.
        /// </summary>
        internal static readonly Example[] MatterExamples =
        {
            new Example{ icon = 19, tag = "বাস্তব উদাহরণ", title = "পানি আর আগুন",
                body = "হাইড্রোজেন নিজে জ্বলে, অক্সিজেন জ্বলতে সাহায্য করে।"
                       + " কিন্তু এ দুটো মিলে তৈরি পানি আগুন নেভায়। যৌগ তার মৌলগুলোর মতো আচরণ করে না।" }
        };
        /// <summary>
        /// kind uses the same strings as SortKinds ("elmol" or "cmpmol"), so KindIndex can map it
        /// to SortNames and SortWhy.
        /// </summary>
        internal class JoinItem
        {
            public string id; public string label; public string kind;
            public string q; public string t;
        }
        /// <summary>
        /// The &lt;b&gt; tags in t are Unity rich-text markup. They appear literally if the text
        /// component showing them has rich text off.
        /// </summary>
        internal static readonly JoinItem[] Joins =
        {
            new JoinItem{ id = "O2", label = "O + O → O₂", kind = "elmol",
                q = "দুটি আলাদা অক্সিজেন পরমাণু (O)। এরা জোড়া লাগলে কী হবে?",
                t = "দুটি অক্সিজেন পরমাণু যুক্ত হয়ে একটি অক্সিজেন অণু (O₂) তৈরি হলো।"
                    + " দুটোই একই মৌলের, তাই এটা <b>মৌলের অণু</b>।" },
            new JoinItem{ id = "CO2", label = "C + 2O → CO₂", kind = "cmpmol",
                q = "একটি কার্বন (C) আর দুটি অক্সিজেন (O) পরমাণু। এরা জোড়া লাগলে কী হবে?",
                t = "একটি কার্বন আর দুটি অক্সিজেন পরমাণু যুক্ত হয়ে একটি কার্বন ডাইঅক্সাইড অণু (CO₂)"
                    + " তৈরি হলো। ভিন্ন মৌলের পরমাণু, তাই এটা <b>যৌগের অণু</b>।" },
            new JoinItem{ id = "H2", label = "H + H → H₂", kind = "elmol",
                q = "দুটি হাইড্রোজেন পরমাণু (H)। এরা জোড়া লাগলে কী হবে?",
                t = "দুটি হাইড্রোজেন পরমাণু মিলে একটি হাইড্রোজেন অণু (H₂)। একই মৌল, তাই <b>মৌলের অণু</b>।" },
            new JoinItem{ id = "H2O", label = "2H + O → H₂O", kind = "cmpmol",
                q = "দুটি হাইড্রোজেন (H) আর একটি অক্সিজেন (O) পরমাণু। এরা জোড়া লাগলে কী হবে?",
                t = "দুটি H আর একটি O মিলে একটি পানির অণু (H₂O)। ভিন্ন মৌল, তাই <b>যৌগের অণু</b>।" },
            new JoinItem{ id = "NH3", label = "N + 3H → NH₃", kind = "cmpmol",
                q = "একটি নাইট্রোজেন (N) আর তিনটি হাইড্রোজেন (H) পরমাণু। এরা জোড়া লাগলে কী হবে?",
                t = "N আর তিনটি H মিলে একটি অ্যামোনিয়া অণু (NH₃)। ভিন্ন মৌল, তাই <b>যৌগের অণু</b>।" }
        };
        /// <summary>
        /// extra is optional and set for only one item in SortGame.
        /// </summary>
        internal class SortItem
        {
            public string id; public string kind; public string extra;
        }
        /// <summary>
        /// Each id here resolves through FindMol without hitting its fallback. "@"-prefixed ids
        /// become single-atom models built on the fly, and the others match Mols ids exactly. A new
        /// id that matches neither would silently show Mols[0] instead.
        /// </summary>
        internal static readonly SortItem[] SortGame =
        {
            new SortItem{ id = "@O", kind = "atom" },
            new SortItem{ id = "@H", kind = "atom" },
            new SortItem{ id = "@He", kind = "atom",
                extra = "হিলিয়াম গ্যাস একা একা পরমাণু হিসেবেই থাকে, অণু বানায় না।" },
            new SortItem{ id = "O2", kind = "elmol" },
            new SortItem{ id = "N2", kind = "elmol" },
            new SortItem{ id = "Cl2", kind = "elmol" },
            new SortItem{ id = "H2", kind = "elmol" },
            new SortItem{ id = "CO2", kind = "cmpmol" },
            new SortItem{ id = "H2O", kind = "cmpmol" },
            new SortItem{ id = "HCl", kind = "cmpmol" },
            new SortItem{ id = "NH3", kind = "cmpmol" },
            new SortItem{ id = "CH4", kind = "cmpmol" }
        };
        /// <summary>
        /// SortKinds, SortNames and SortWhy are parallel, with three entries each. KindIndex
        /// returns the position in SortKinds, which then indexes the other two. DefTitles and
        /// DefBodies follow the same three-slot order.
        /// </summary>
        internal static readonly string[] SortKinds = { "atom", "elmol", "cmpmol" };
        internal static readonly string[] SortNames = { "পরমাণু", "মৌলের অণু", "যৌগের অণু" };
        internal static readonly string[] SortWhy =
        {
            "একটি মাত্র পরমাণু, কারও সাথে যুক্ত নয়।",
            "সব পরমাণু একই রঙের, অর্থাৎ একই মৌলের।",
            "ভিন্ন ভিন্ন রঙের পরমাণু, অর্থাৎ ভিন্ন মৌলের।"
        };
        internal static readonly string[] DefTitles = { "পরমাণু", "মৌলের অণু", "যৌগের অণু" };
        internal static readonly string[] DefBodies =
        {
            "মৌলের ক্ষুদ্রতম কণা, যার মধ্যে মৌলের গুণ থাকে।",
            "একই মৌলের একাধিক পরমাণু যুক্ত। যেমন O₂।",
            "ভিন্ন ভিন্ন মৌলের পরমাণু যুক্ত। যেমন CO₂।"
        };

        // ---- Tab B: atoms -----------------------------------------------
        internal const string AtomEyebrow = "Atoms and Molecules";
        internal const string AtomTitle = "পরমাণু জোড়া লেগে অণু";
        /// <summary>
        /// Single-entry list built with the same Example struct as the other example arrays.
        /// </summary>
        internal static readonly Example[] AtomExamples =
        {
            new Example{ icon = 15, tag = "বাস্তব উদাহরণ", title = "খেলনার ব্লক",
                body = "একটা একা ব্লক হলো পরমাণু। একই রঙের দুটো ব্লক জোড়া দিলে মৌলের অণু"
                       + " (যেমন O₂)। ভিন্ন রঙের ব্লক জোড়া দিলে যৌগের অণু (যেমন CO₂)। ব্লক যত"
                       + " জোড়াই দিন, প্রতিটা ব্লক নিজের রং হারায় না।" }
        };

        // ---- Tab C: symbols ---------------------------------------------
        internal class Sym
        {
            public string b; public string en; public string la;
            public string s; public string r; public string use;
        }
        /// <summary>
        /// Entries are grouped by r value, all "a" first, then "b", then "c". la and use are set
        /// only on the "c" entries and are null elsewhere. The order must match SymZ index for
        /// index.
        /// </summary>
        internal static readonly Sym[] Symbols =
        {
            new Sym{ b = "হাইড্রোজেন", en = "Hydrogen", s = "H", r = "a" },
            new Sym{ b = "অক্সিজেন", en = "Oxygen", s = "O", r = "a" },
            new Sym{ b = "নাইট্রোজেন", en = "Nitrogen", s = "N", r = "a" },
            new Sym{ b = "কার্বন", en = "Carbon", s = "C", r = "a" },
            new Sym{ b = "ক্লোরিন", en = "Chlorine", s = "Cl", r = "b" },
            new Sym{ b = "ক্যালসিয়াম", en = "Calcium", s = "Ca", r = "b" },
            new Sym{ b = "কোবাল্ট", en = "Cobalt", s = "Co", r = "b" },
            new Sym{ b = "ক্যাডমিয়াম", en = "Cadmium", s = "Cd", r = "b" },
            new Sym{ b = "ক্রোমিয়াম", en = "Chromium", s = "Cr", r = "b" },
            new Sym{ b = "সোডিয়াম", en = "Sodium", la = "Natrium", s = "Na", r = "c",
                use = "খাবার লবণে" },
            new Sym{ b = "কপার", en = "Copper", la = "Cuprum", s = "Cu", r = "c",
                use = "বিদ্যুতের তারে" },
            new Sym{ b = "পটাশিয়াম", en = "Potassium", la = "Kalium", s = "K", r = "c",
                use = "কলায় প্রচুর থাকে" },
            new Sym{ b = "সিলভার", en = "Silver", la = "Argentum", s = "Ag", r = "c",
                use = "মিষ্টির ওপরের রুপালি তবকে" },
            new Sym{ b = "টিন", en = "Tin", la = "Stannum", s = "Sn", r = "c",
                use = "খাবারের কৌটার প্রলেপে" },
            new Sym{ b = "এন্টিমনি", en = "Antimony", la = "Stibium", s = "Sb", r = "c",
                use = "গাড়ির ব্যাটারির সীসার পাতে মেশানো থাকে" },
            new Sym{ b = "গোল্ড", en = "Gold", la = "Aurum", s = "Au", r = "c",
                use = "সোনার গয়নায়" },
            new Sym{ b = "লেড", en = "Lead", la = "Plumbum", s = "Pb", r = "c",
                use = "গাড়ির ব্যাটারিতে। পেনসিলের \"লেড\" আসলে লেড নয়, গ্রাফাইট (কার্বন)!" },
            new Sym{ b = "টাংস্টেন", en = "Tungsten", la = "Wolfram", s = "W", r = "c",
                use = "পুরোনো বাল্বের জ্বলন্ত তারে" },
            new Sym{ b = "আয়রন", en = "Iron", la = "Ferrum", s = "Fe", r = "c",
                use = "বাড়ির রডে" },
            new Sym{ b = "মারকারি", en = "Mercury", la = "Hydrargyrum", s = "Hg", r = "c",
                use = "পুরোনো থার্মোমিটারের পারদে" }
        };
        /// <summary>
        /// It covers all twenty symbols in Symbols. Values shared with Col are repeated here, not
        /// referenced.
        /// </summary>
        internal static readonly Dictionary<string, string> SymColor =
            new Dictionary<string, string>
            {
                { "H", "e9ecef" }, { "O", "ff4d6d" }, { "N", "4dabf7" },
                { "C", "495057" }, { "Cl", "51cf66" }, { "Ca", "ffa94d" },
                { "Co", "4c6ef5" }, { "Cd", "c0c7d2" }, { "Cr", "9aa5b1" },
                { "Na", "b197fc" }, { "Cu", "d9774b" }, { "K", "a78bfa" },
                { "Ag", "dee2e6" }, { "Sn", "b8c0cc" }, { "Sb", "8a94a6" },
                { "Au", "fcc419" }, { "Pb", "6c7686" }, { "W", "a3a9b4" },
                { "Fe", "c97b4a" }, { "Hg", "ced4da" }
            };
        /// <summary>
        /// Parallel to Symbols, with twenty entries in the same order. For example, index 4 pairs
        /// 17 with Cl and index 15 pairs 79 with Au. Reordering either array without the other
        /// breaks the pairing.
        /// </summary>
        internal static readonly int[] SymZ =
            { 1, 8, 7, 6, 17, 20, 27, 48, 24, 11, 29, 19, 47, 50, 51, 79, 82, 74, 26, 80 };
        internal static readonly string[] RuleTitles =
        { "(a) ইংরেজি নামের প্রথম অক্ষর", "(b) প্রথম অক্ষর এক, তাই দুই অক্ষর",
          "(c) ল্যাটিন নাম থেকে" };
        internal const string SymEyebrow = "Symbols of Elements";
        internal const string SymTitle = "নিজে প্রতীক বানান";
        internal const string SymHelp =
            "নামের অক্ষরে চাপুন (সর্বোচ্চ দুটি)। প্রথম অক্ষর বড় হাতের,"
            + " দ্বিতীয়টা ছোট হাতের হয়ে বসবে।";
        /// <summary>
        /// answer is an index into opts.
        /// </summary>
        internal struct CaseItem
        {
            public string name; public string extra;
            public string[] opts; public int answer;
        }
        /// <summary>
        /// In each item, answer points to the option with one capital letter followed by one
        /// lowercase letter. For example, for chlorine, opts[2] is "Cl". Reordering opts requires
        /// updating answer.
        /// </summary>
        internal static readonly CaseItem[] Cases =
        {
            new CaseItem{ name = "ক্লোরিন", opts = new[] { "CL", "cl", "Cl" }, answer = 2 },
            new CaseItem{ name = "সোডিয়াম", opts = new[] { "Na", "NA", "na" }, answer = 0 },
            new CaseItem{ name = "কোবাল্ট", opts = new[] { "CO", "Co", "co" }, answer = 1,
                extra = "সাবধান: CO লিখলে মানে হয় কার্বন মনোক্সাইড অণু (১টি C + ১টি O),"
                        + " একটা বিষাক্ত গ্যাস!" },
            new CaseItem{ name = "আয়রন", opts = new[] { "FE", "fe", "Fe" }, answer = 2 }
        };
        internal const string CTitle = "C দিয়ে শুরু ছয়টি মৌল";
        internal const string CBody = "সবার নাম C দিয়ে শুরু, কিন্তু C প্রতীকটা একটাই।"
                                      + " তাই শুধু কার্বন পায় C, বাকিরা একটা করে ছোট হাতের অক্ষর যোগ করে।";
        /// <summary>
        /// Unity rich text: the extra letter of each two-letter symbol is wrapped in a color tag so
        /// it stands out from the shared bold C.
        /// </summary>
        internal static readonly string[] CGroup =
        {
            "<b>C</b>  Carbon", "<b>C<color=#F06AA8>l</color></b>  Chlorine",
            "<b>C<color=#F06AA8>a</color></b>  Calcium", "<b>C<color=#F06AA8>o</color></b>  Cobalt",
            "<b>C<color=#F06AA8>d</color></b>  Cadmium",
            "<b>C<color=#F06AA8>r</color></b>  Chromium"
        };

        // ---- Tab D: molecules -------------------------------------------
        internal class Mol
        {
            public string id; public string bn; public string real;
            public string[] fs; public int[] fc; public string[] a;
            public Vector3[] p; public int[][] b; public bool table;
        }
        /// <summary>
        /// Builds a Mol from compact strings. f lists "symbol:count" pairs separated by spaces.
        /// atoms lists one symbol per atom. xyz gives three floats per atom, in atom order. Formula
        /// order comes from f and atom order from atoms, so they can differ. For H2O, f "H:2 O:1"
        /// gives fs [H, O] and fc [2, 1], while atoms "O H H" puts O at index 0. b pairs refer to
        /// atom indices.
        /// </summary>
        private static Mol M(string id, string bn, string f, string atoms,
                             float[] xyz, int[][] b, string real, bool t = false)
        {
            var fs = new List<string>(); var fc = new List<int>();
            foreach (var part in f.Split(' '))
            {
                // A part without ':' makes kv[1] throw IndexOutOfRangeException, and a non-integer
                // count makes int.Parse throw FormatException. Because M runs inside the Mols
                // initializer, either surfaces as a TypeInitializationException for the whole
                // class.
                var kv = part.Split(':'); fs.Add(kv[0]); fc.Add(int.Parse(kv[1]));
            }
            var a = atoms.Split(' ');
            var p = new Vector3[a.Length];
            // xyz needs at least 3 × atom count values. For example, CH4 has five atoms and passes
            // 15 floats, and extra values are ignored.
            for (int i = 0; i < a.Length; i++)
                p[i] = new Vector3(xyz[i * 3], xyz[i * 3 + 1], xyz[i * 3 + 2]);
            return new Mol { id = id, bn = bn, fs = fs.ToArray(), fc = fc.ToArray(),
                             a = a, p = p, b = b, real = real, table = t };
        }
        // H2SO4 (VSEPR ideal): S + 2OH + 2O(=O)
        private static float[] SulfuricPositions()
        {
            // Each row of t is a unit vector, since every component is ±1/√3 and three squares sum
            // to 1. The rows point to four alternating cube corners, which gives four directions
            // spread evenly in 3D.
            float s3 = Mathf.Sqrt(3f);
            var t = new[] {
                new[]{ 1f / s3,  1f / s3,  1f / s3},
                new[]{-1f / s3, -1f / s3,  1f / s3},
                new[]{-1f / s3,  1f / s3, -1f / s3},
                new[]{ 1f / s3, -1f / s3, -1f / s3} };
            // The output order is the centre at the origin, then four atoms at distance 1.55 along
            // t[0..3], then two more at distance 2.55 along t[0] and t[1]. That gives 21 floats
            // for seven atoms, matching the atoms string "S O O O O H H". Each outer atom sits
            // straight beyond the inner atom at index 1 or 2, which is why the bonds list {1,5}
            // and {2,6}.
            var r = new List<float>();
            r.AddRange(new float[]{ 0, 0, 0 });
            foreach (var u in t)
                r.AddRange(new float[]{ u[0] * 1.55f, u[1] * 1.55f, u[2] * 1.55f });
            r.AddRange(new float[]{ t[0][0] * 2.55f, t[0][1] * 2.55f, t[0][2] * 2.55f });
            r.AddRange(new float[]{ t[1][0] * 2.55f, t[1][1] * 2.55f, t[1][2] * 2.55f });
            return r.ToArray();
        }
        /// <summary>
        /// Built at type initialization. FindMol returns Mols[0] (H2) for unknown ids, so keep a
        /// valid entry first. Every atom symbol used here has an entry in RB and RF.
        /// </summary>
        internal static readonly Mol[] Mols =
        {
            M("H2", "হাইড্রোজেন", "H:2", "H H",
                new[]{-0.4f, 0, 0,  0.4f, 0, 0}, new[]{new[]{0,1}}, "সবচেয়ে হালকা গ্যাস।"),
            M("N2", "নাইট্রোজেন", "N:2", "N N",
                new[]{-0.6f, 0, 0,  0.6f, 0, 0}, new[]{new[]{0,1}},
                "আমরা যে বাতাসে শ্বাস নিই তার প্রায় ৭৮%।", true),
            M("O2", "অক্সিজেন", "O:2", "O O",
                new[]{-0.62f, 0, 0,  0.62f, 0, 0}, new[]{new[]{0,1}},
                "বেঁচে থাকার জন্য শ্বাসে নিই।"),
            M("Cl2", "ক্লোরিন", "Cl:2", "Cl Cl",
                new[]{-1f, 0, 0,  1f, 0, 0}, new[]{new[]{0,1}}, "পানি জীবাণুমুক্ত করতে ব্যবহার হয়।", true),
            M("HCl", "হাইড্রোক্লোরিক এসিড", "H:1 Cl:1", "H Cl",
                new[]{-0.75f, 0, 0,  0.55f, 0, 0}, new[]{new[]{0,1}},
                "আমাদের পাকস্থলীতেও এই এসিড থাকে, খাবার হজমে সাহায্য করে।", true),
            M("H2O", "পানি", "H:2 O:1", "O H H",
                new[]{0, 0.2f, 0,  0.95f, -0.45f, 0, -0.95f, -0.45f, 0},
                new[]{new[]{0,1}, new[]{0,2}},
                "২টি H আর ১টি O, ঠিক ২ : ১।"),
            M("NH3", "অ্যামোনিয়া", "N:1 H:3", "N H H H",
                new[]{0, 0.25f, 0,  1.1f, -0.3f, 0, -0.55f, -0.3f, 0.95f,
                      -0.55f, -0.3f, -0.95f},
                new[]{new[]{0,1}, new[]{0,2}, new[]{0,3}},
                "ইউরিয়া সার তৈরির কাঁচামাল।", true),
            M("CO2", "কার্বন ডাইঅক্সাইড", "C:1 O:2", "O C O",
                new[]{-1.4f, 0, 0,  0, 0, 0,  1.4f, 0, 0},
                new[]{new[]{0,1}, new[]{1,2}},
                "নিঃশ্বাসে বের হয়, কোমল পানীয়ের বুদবুদেও এটা।"),
            M("CH4", "মিথেন", "C:1 H:4", "C H H H H",
                new[]{0, 0, 0,  .75f, .75f, .75f, -.75f, -.75f, .75f,
                      -.75f, .75f, -.75f, .75f, -.75f, -.75f},
                new[]{new[]{0,1}, new[]{0,2}, new[]{0,3}, new[]{0,4}},
                "রান্নার প্রাকৃতিক গ্যাসের মূল উপাদান।"),
            M("H2SO4", "সালফিউরিক এসিড", "H:2 S:1 O:4", "S O O O O H H", SulfuricPositions(),
                new[]{new[]{0,1}, new[]{0,2}, new[]{0,3}, new[]{0,4}, new[]{1,5}, new[]{2,6}},
                "গাড়ির ব্যাটারির এসিড।", true)
        };
        /// <summary>
        /// RB and RF share the same seven symbol keys, and for each key the RF value is larger than
        /// the RB value. A symbol used in Mols or WriteEls without an entry here would fail an
        /// indexer lookup.
        /// </summary>
        internal static readonly Dictionary<string, float> RB =
            new Dictionary<string, float>
            { { "He", .36f }, { "H", .30f }, { "C", .45f }, { "N", .45f }, { "O", .45f },
              { "S", .60f }, { "Cl", .60f } };
        internal static readonly Dictionary<string, float> RF =
            new Dictionary<string, float>
            { { "He", .7f }, { "H", .62f }, { "C", .85f }, { "N", .8f }, { "O", .78f },
              { "S", 1.05f }, { "Cl", 1.05f } };
        /// <summary>
        /// In each key k, a symbol comes first, then '|', then a comma-separated list of symbols.
        /// Compare k by exact string, since the order inside the list is part of the key.
        /// </summary>
        internal struct Coll { public string k; public string f; public string n; public string c; }
        internal static readonly Coll[] Collection =
        {
            new Coll{ k = "H|H", f = "H₂", n = "হাইড্রোজেন", c = "সবচেয়ে হালকা গ্যাস" },
            new Coll{ k = "O|O", f = "O₂", n = "অক্সিজেন", c = "শ্বাস নিতে লাগে" },
            new Coll{ k = "N|N", f = "N₂", n = "নাইট্রোজেন", c = "বাতাসের প্রায় ৭৮%" },
            new Coll{ k = "Cl|Cl", f = "Cl₂", n = "ক্লোরিন", c = "পানি জীবাণুমুক্ত করে" },
            new Coll{ k = "H|Cl", f = "HCl", n = "হাইড্রোক্লোরিক এসিড", c = "পাকস্থলীর এসিড" },
            new Coll{ k = "O|H,H", f = "H₂O", n = "পানি", c = "আমরা যা পান করি" },
            new Coll{ k = "N|H,H,H", f = "NH₃", n = "অ্যামোনিয়া", c = "ইউরিয়া সারের কাঁচামাল" },
            new Coll{ k = "C|H,H,H,H", f = "CH₄", n = "মিথেন", c = "রান্নার গ্যাস" },
            new Coll{ k = "C|O,O", f = "CO₂", n = "কার্বন ডাইঅক্সাইড", c = "কোমল পানীয়ের বুদবুদ" }
        };
        internal class Puzzle
        {
            public string[] ids; public string q; public string w;
            public string[] o; public int a; public Vector3 side;
        }
        /// <summary>
        /// Every id listed here exists in Mols, so FindMol returns the named molecule rather than
        /// its fallback.
        /// </summary>
        internal static readonly Puzzle[] Puzzles =
        {
            new Puzzle{ ids = new[]{ "H2O", "CO2" },
                q = "দুটো অণুতেই ৩টি করে পরমাণু। ওপর থেকে দুটোকেই সোজা মনে হচ্ছে।"
                    + " আগে অনুমান করুন, তারপর ঘুরিয়ে মিলিয়ে দেখুন: আসলে আকৃতি কেমন?",
                o = new[]{ "পানি বাঁকা, CO₂ সোজা", "দুটোই সোজা", "দুটোই বাঁকা" }, a = 0,
                w = "পানির অণু ইংরেজি V অক্ষরের মতো বাঁকা, আর CO₂ একটা সোজা লাঠির মতো।",
                side = new Vector3(4, 0, 0) },
            new Puzzle{ ids = new[]{ "CH4" },
                q = "ওপর থেকে মিথেনকে একটা চ্যাপ্টা বর্গের মতো মনে হচ্ছে।"
                    + " এর ৪টি H কি কাগজের মতো একটা সমতলে আছে?",
                o = new[]{ "হ্যাঁ, একটা সমতলে", "না, চারদিকে ছড়ানো" }, a = 1,
                w = "৪টি H কার্বনের চারদিকে সমান দূরে ছড়ানো, একটা ত্রিভুজাকার পিরামিডের চার কোণে।"
                    + " যেকোনো দিক থেকে ঘুরিয়ে দেখুন, কখনোই চ্যাপ্টা নয়।",
                side = new Vector3(16, -38, 0) },
            new Puzzle{ ids = new[]{ "NH3" },
                q = "ওপর থেকে অ্যামোনিয়াকে চ্যাপ্টা ত্রিভুজের মতো মনে হচ্ছে।"
                    + " এর ৩টি H আসলে কোথায়?",
                o = new[]{ "N-এর সাথে একই সমতলে", "N-এর নিচে, তিন পায়ের টুলের মতো" }, a = 1,
                w = "N ওপরে, আর ৩টি H নিচে তিন দিকে ছড়ানো, ঠিক তিন পায়ের টুলের মতো। পাশ থেকে ঘুরিয়ে দেখুন।",
                side = new Vector3(4, 0, 0) }
        };
        /// <summary>
        /// Hands, Centers and Adds hold the same five symbols. Centers and Adds only change the
        /// order, so any symbol picked from either list has a Hands entry.
        /// </summary>
        internal static readonly Dictionary<string, int> Hands =
            new Dictionary<string, int>
            { { "H", 1 }, { "Cl", 1 }, { "O", 2 }, { "N", 3 }, { "C", 4 } };
        internal static readonly string[] Centers = { "C", "N", "O", "H", "Cl" };
        internal static readonly string[] Adds = { "H", "O", "N", "C", "Cl" };

        internal const string FormulaEyebrow = "Formula";
        internal const string FormulaTitle = "3D অণু: পড়ুন, লিখুন, আকৃতি খুঁজুন, বানান";
        /// <summary>
        /// Five mode labels. HModes and HText below are a separate parallel pair of four entries
        /// each, matched by index.
        /// </summary>
        internal static readonly string[] FormulaModes =
        {
            "সংকেত পড়ুন", "নিজে সংকেত লিখুন", "আকৃতির ধাঁধা", "অণু বানান (খেলা)", "2H, H₂ আর 2H₂"
        };
        internal static readonly string[] WriteEls = { "H", "C", "N", "O", "S", "Cl" };
        internal static readonly string[] HModes = { "2H", "H₂", "2H₂", "H₂O" };
        internal static readonly string[] HText =
        {
            "২টি আলাদা হাইড্রোজেন পরমাণু। এরা যুক্ত নয়।",
            "১টি হাইড্রোজেন অণু, যাতে ২টি H পরমাণু যুক্ত। নিচের ছোট ২ মানে এক অণুতে ২টি পরমাণু।",
            "২টি হাইড্রোজেন অণু। সামনের বড় ২ মানে অণুর সংখ্যা, মোট পরমাণু ২ × ২ = ৪টি।",
            "১টি পানির অণু: ২টি H আর ১টি O যুক্ত।"
        };
        internal static readonly Example[] FormulaExamples =
        {
            new Example{ icon = 16, tag = "বাস্তব উদাহরণ", title = "জুতা আর জোড়া",
                body = "২টা আলাদা জুতা (2H) আর ১ জোড়া জুতা (H₂)-তে জুতার সংখ্যা একই,"
                       + " কিন্তু জোড়ায় দুটো একসাথে বাঁধা। ২ জোড়া জুতা হলো 2H₂: মোট ৪টা জুতা।"
                       + " সংকেতের নিচের ছোট সংখ্যা বলে এক অণুতে কয়টা, সামনের বড় সংখ্যা বলে কয়টা অণু।" }
        };

        // ---- Tab E: particles -------------------------------------------
        internal const string ParticleEyebrow = "The fundamental particles of an atom";
        internal const string ParticleTitle = "পরমাণুর তিন কণা";
        internal const string BuilderTitle = "প্রোটন, নিউট্রন, ইলেকট্রন দিয়ে পরমাণু বানান";
        internal const string MassWhyTitle = "ইলেকট্রনের ভর কেন শূন্য ধরা হয়?";
        internal const string MassWhyBody = "3D-তে ডানের প্রতিটি ছোট বিন্দু একটি ইলেকট্রন,"
            + " মোট ১৮৪০টি। এতগুলো মিলে তবে একটি প্রোটনের সমান ভারী। তাই একটি ইলেকট্রনের আপেক্ষিক ভর শূন্য ধরা হয়।";
        internal const string TaskBody = "নিচের মৌল দুটির ভরসংখ্যা, প্রোটন সংখ্যা,"
                                         + " ইলেকট্রন সংখ্যা আর নিউট্রন সংখ্যা লিখুন।";
        /// <summary>
        /// AEL and AEN are parallel, with slot 0 left as an empty placeholder. Index n then holds
        /// the element with atomic number n, from H at 1 to Na at 11. Common keeps the same
        /// twelve-slot layout with 0 in slot 0.
        /// </summary>
        internal static readonly string[] AEL = { "", "H", "He", "Li", "Be", "B", "C", "N",
            "O", "F", "Ne", "Na" };
        internal static readonly string[] AEN = { "", "হাইড্রোজেন", "হিলিয়াম", "লিথিয়াম",
            "বেরিলিয়াম", "বোরন", "কার্বন", "নাইট্রোজেন", "অক্সিজেন",
            "ফ্লোরিন", "নিয়ন", "সোডিয়াম" };
        internal static readonly int[] Common = { 0, 1, 4, 7, 9, 11, 12, 14, 16, 19, 20, 23 };
        /// <summary>
        /// Seven rows of two ints each.
        /// </summary>
        internal static readonly int[][] Table305 =
        {
            new[]{ 1, 0 }, new[]{ 2, 2 }, new[]{ 3, 4 }, new[]{ 4, 5 },
            new[]{ 6, 6 }, new[]{ 8, 8 }, new[]{ 11, 12 }
        };
        /// <summary>
        /// Shared by MatterExamples, AtomExamples, FormulaExamples and ParticleExamples, where icon
        /// is an integer set per entry.
        /// </summary>
        internal struct Example { public int icon; public string title;
            public string tag; public string body; }
        internal static readonly Example[] ParticleExamples =
        {
            new Example{ icon = 17, tag = "বাস্তব উদাহরণ", title = "হাতি আর বিড়াল",
                body = "প্রোটন যদি ৫৫০০ কেজির একটা হাতি হয়, ইলেকট্রন হবে ৩ কেজির একটা বিড়াল।"
                       + " হাতির ওজন মাপার সময় পিঠে একটা বিড়াল বসলে তেমন কিছু বদলায় না।"
                       + " পরমাণুর ভরেও ইলেকট্রন তেমনই।" },
            new Example{ icon = 18, tag = "বাস্তব উদাহরণ", title = "মৌলের আইডি নম্বর",
                body = "জাতীয় পরিচয়পত্রের নম্বর দেখে যেমন একজন মানুষকে চেনা যায়,"
                       + " পারমাণবিক সংখ্যা দেখে তেমনি মৌল চেনা যায়। প্রোটন ৮টি মানেই অক্সিজেন,"
                       + " যত নিউট্রন বা ইলেকট্রনই থাকুক।" }
        };
        internal struct Particle
        {
            public string letter; public string name; public string charge;
            public string mass; public string rel; public string where; public string col;
        }
        /// <summary>
        /// Three entries in the order e, p, n. Each col value uses the same six-hex-digit form as
        /// Col.
        /// </summary>
        internal static readonly Particle[] Particles =
        {
            new Particle{ letter = "e", name = "ইলেকট্রন", charge = "−1.60 × 10⁻¹⁹ কুলম্ব",
                mass = "9.110 × 10⁻²⁸ g", rel = "−1 · 0", where = "নিউক্লিয়াসের বাইরে ঘোরে", col = "1c7ed6" },
            new Particle{ letter = "p", name = "প্রোটন", charge = "+1.60 × 10⁻¹⁹ কুলম্ব",
                mass = "1.673 × 10⁻²⁴ g", rel = "+1 · 1", where = "নিউক্লিয়াসে", col = "d6334f" },
            new Particle{ letter = "n", name = "নিউট্রন", charge = "0",
                mass = "1.675 × 10⁻²⁴ g", rel = "0 · 1", where = "নিউক্লিয়াসে (H ছাড়া সবার)", col = "7d8699" }
        };
        internal struct TaskItem { public string s; public int z; public int a; }
        internal static readonly TaskItem[] Tasks =
        {
            new TaskItem{ s = "Li", z = 3, a = 7 },
            new TaskItem{ s = "Be", z = 4, a = 9 }
        };
        /// <summary>
        /// Four column headings for the task table.
        /// </summary>
        internal static readonly string[] TaskCols =
            { "ভরসংখ্যা A", "প্রোটন", "ইলেকট্রন", "নিউট্রন" };

        /// <summary>
        /// True only for these six exact, case-sensitive symbols. Any other string, including null,
        /// gives false.
        /// </summary>
        internal static bool DarkText(string s)
        { return s == "He" || s == "H" || s == "S" || s == "Au" || s == "Ca" || s == "Cl"; }
        /// <summary>
        /// Returns −1 when k is not in SortKinds. Callers indexing SortNames or SortWhy with the
        /// result must handle that case.
        /// </summary>
        internal static int KindIndex(string k) { return System.Array.IndexOf(SortKinds, k); }
        internal static Mol FindMol(string id)
        {
            foreach (var m in Mols) if (m.id == id) return m;
            if (id.StartsWith("@"))
            {
                string sym = id.Substring(1);
                // The single-atom Mol is built fresh on every call, so changes to it do not carry
                // over to later lookups.
                return new Mol { id = id, bn = Eln.TryGetValue(sym, out var n) ? n : sym,
                    fs = new[] { sym }, fc = new[] { 1 }, a = new[] { sym },
                    p = new[] { Vector3.zero }, b = new int[0][], real = "" };
            }
            return Mols[0];
        }
        /// <summary>
        /// Walks fs and fc in parallel and appends a subscript only when the count is above 1. For
        /// example, H2SO4 has fs [H, S, O] and fc [2, 1, 4], which gives "H₂SO₄". The order follows
        /// the formula string passed to M, not the atom order.
        /// </summary>
        internal static string Formula(Mol m)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < m.fs.Length; i++)
            { sb.Append(m.fs[i]); if (m.fc[i] > 1) sb.Append(Sub(m.fc[i])); }
            return sb.ToString();
        }
        /// <summary>
        /// Adds a Bengali possessive ending chosen by the last character. Characters U+09BE–U+09CC
        /// are the Bengali dependent vowel signs and take "র"; anything else takes "ের". For
        /// example, "পানি" ends in U+09BF and becomes "পানির", while "লবণ" ends in a consonant and
        /// becomes "লবণের". Null or empty input is returned unchanged.
        /// </summary>
        internal static string Gen(string w)
        {
            if (string.IsNullOrEmpty(w)) return w;
            char last = w[w.Length - 1];
            return (last >= '\u09BE' && last <= '\u09CC') ? w + "র" : w + "ের";
        }
        /// <summary>
        /// Goes through ToString, so a negative number keeps its ASCII minus sign in front of the
        /// Bengali digits.
        /// </summary>
        internal static string Bn(int v) { return Bn(v.ToString()); }
        internal static string Bn(string s)
        {
            var sb = new System.Text.StringBuilder();
            // Shifts each ASCII digit by its offset from '০' (U+09E6), so 23 becomes "২৩". Every
            // other character, including letters and signs, is copied unchanged.
            foreach (char c in s) sb.Append(c >= '0' && c <= '9' ? (char)('০' + (c - '0')) : c);
            return sb.ToString();
        }
        /// <summary>
        /// Maps each digit to its superscript form through the lookup string and turns a leading
        /// '-' into '⁻', so −1 becomes "⁻¹".
        /// </summary>
        internal static string Sup(int v)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in v.ToString())
                sb.Append(c == '-' ? '⁻' : "⁰¹²³⁴⁵⁶⁷⁸⁹"[c - '0']);
            return sb.ToString();
        }
        /// <summary>
        /// Indexes the lookup string with c − '0', so only characters '0' to '9' have a mapping.
        /// Formula calls this only for counts above 1, so 4 gives "₄" and 12 gives "₁₂".
        /// </summary>
        internal static string Sub(int v)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in v.ToString()) sb.Append("₀₁₂₃₄₅₆₇₈₉"[c - '0']);
            return sb.ToString();
        }
    }
}
