/*
 * Holds TableLab's fixed lookup data as static readonly fields: colors, direction vectors, ion
 * definitions, label text and per-activity tables for each lab section. Many tables are parallel
 * arrays that share an index, so entry i of one array belongs with entry i of its sibling arrays,
 * and their lengths match. All fields are set once, when the type is first used, in textual order
 * within this file, and every TableLab instance shares them. The readonly keyword fixes only the
 * references, so array and collection contents can still be written.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic 
{
    public partial class TableLab : MonoBehaviour
    {
        #region Static data — colors, directions and ions
        /// <summary>
        /// Every color in this file is built by calling Hex during static initialization. Some
        /// calls pass a second float, such as 0.97 or 0.94, besides the six-digit string.
        /// </summary>
        static readonly Color CPink = Hex("f06aa8"), CPos = Hex("4dabf7"), CNeg = Hex("ff6b6b");
        static readonly Color CLeaf = Hex("8ce99a"), CLabel = Hex("ffe8d6");
        // tetrahedral and flat directions (normalized)
        static readonly Vector3[] T4 = { new Vector3( 1, 1, 1).normalized, new Vector3(-1,-1, 1).normalized,
                                         new Vector3(-1, 1,-1).normalized, new Vector3( 1,-1,-1).normalized };
        /// <summary>
        /// Three unit vectors 120° apart in the XY plane: (−0.5, 0.866) has length √(0.25 + 0.75) =
        /// 1. By contrast, any two T4 vectors have dot product −1/3, about 109.5° apart.
        /// </summary>
        static readonly Vector3[] PL3 = { new Vector3(1, 0, 0), new Vector3(-0.5f, 0.866f, 0), new Vector3(-0.5f, -0.866f, 0) };
        /// <summary>
        /// All three vectors share y = −0.33, so they tip below the XY plane like a pyramid. Their
        /// horizontal parts are 120° apart, since 0.47 / 0.94 = 0.5 and 0.82 / 0.94 ≈ 0.87. They
        /// are not passed through normalized; (0.94, −0.33, 0) has length about 0.996.
        /// </summary>
        static readonly Vector3[] PYR = { new Vector3(0.94f, -0.33f, 0), new Vector3(-0.47f, -0.33f, 0.82f), new Vector3(-0.47f, -0.33f, -0.82f) };

        /// <summary>
        /// Maps an ion key to its IonDef. The constructor takes a rich-text label, a hex color
        /// string, a signed integer matching the label's superscript charge (Cu gives +2, SO4 gives
        /// −2) and a float between 0.10 and 0.18. Keys are unique, because a duplicate key in a
        /// collection initializer throws during type initialization. A lookup with any other key
        /// fails.
        /// </summary>
        static readonly Dictionary<string, IonDef> Ions = new Dictionary<string, IonDef>
        {
            { "Na", new IonDef("Na<sup>+</sup>", "b197fc", +1, 0.14f) },
            { "Cl", new IonDef("Cl<sup>−</sup>", "69db7c", -1, 0.18f) },
            { "H",  new IonDef("H<sup>+</sup>", "f1f3f5", +1, 0.10f) },
            { "OH", new IonDef("OH<sup>−</sup>", "ff8787", -1, 0.14f) },
            { "Ag", new IonDef("Ag<sup>+</sup>", "e9ecef", +1, 0.14f) },
            { "NO3",new IonDef("NO<sub>3</sub><sup>−</sup>", "4dabf7", -1, 0.16f) },
            { "Cu", new IonDef("Cu<sup>2+</sup>", "339af0", +2, 0.14f) },
            { "SO4",new IonDef("SO<sub>4</sub><sup>2−</sup>", "fab005", -2, 0.18f) },
            { "Fe", new IonDef("Fe<sup>2+</sup>", "8ce99a", +2, 0.14f) },
            { "NH4",new IonDef("NH<sub>4</sub><sup>+</sup>", "66d9e8", +1, 0.15f) },
            { "Ac", new IonDef("CH<sub>3</sub>COO<sup>−</sup>", "ffa94d", -1, 0.17f) },
            { "Mg", new IonDef("Mg<sup>2+</sup>", "e9ecef", +2, 0.14f) },
            { "Zn", new IonDef("Zn<sup>2+</sup>", "a5b4c4", +2, 0.14f) },
            { "Ni", new IonDef("Ni<sup>2+</sup>", "69db7c", +2, 0.14f) },
            { "Pb", new IonDef("Pb<sup>2+</sup>", "adb5bd", +2, 0.15f) },
            { "K",  new IonDef("K<sup>+</sup>", "b197fc", +1, 0.14f) },
            { "Ca", new IonDef("Ca<sup>2+</sup>", "dee2e6", +2, 0.15f) },
        };
        #endregion

        #region Static data — CO2 preparation
        /// <summary>
        /// Offsets and placements for the CO2 preparation scene. LbJarAside lies further along x
        /// and z than LbJar, which is (1.1, 0, 0.25).
        /// </summary>
        static readonly Vector3 LbOff = new Vector3(0, -2.3f, 0);
        static readonly Vector3 LbFlask = new Vector3(-2.2f, 0.12f, 0.25f), LbJar = new Vector3(1.1f, 0, 0.25f), LbJarAside = new Vector3(3.6f, 0, 0.9f);
        /// <summary>
        /// LbSource has three entries and LbAcid has two, so any index into them must stay in 0–2
        /// and 0–1.
        /// </summary>
        static readonly string[] LbSource = { "মার্বেল পাথর", "ঝিনুকের খোলস", "ডিমের খোসা" };
        static readonly string[] LbAcid = { "লঘু HCl", "ভিনেগার" };
        /// <summary>
        /// Five step labels, which may contain &lt;sub&gt; tags for TextMeshPro rich text.
        /// </summary>
        static readonly string[] LbStepName = { "CaCO<sub>3</sub> দিন", "কর্ক, ফানেল ও নল লাগান", "গ্যাসজার বসান", "পানি ঢালুন", "লঘু এসিড ঢালুন" };
        #endregion

        #region Static data — configuration and position
        static readonly Vector3 CfOff = new Vector3(0, 0.1f, 0), CfAtomAt = new Vector3(-4.6f, -0.1f, 0);
        /// <summary>
        /// Four ring radii rising by 0.5 from 0.95 to 2.45, so index 0 is the smallest ring.
        /// </summary>
        static readonly float[] CfRing = { 0.95f, 1.45f, 1.95f, 2.45f };
        /// <summary>
        /// Eight atomic numbers. Each value is a Z, not an index, so code that uses one as an array
        /// index has to offset it.
        /// </summary>
        static readonly int[] CfPractice = { 3, 4, 6, 11, 13, 16, 21, 26 };
        #endregion

        #region Static data — Element Detective
        /// <summary>
        /// A detective puzzle: z is the answer's atomic number, clues holds the hint strings, and
        /// ex holds the explanation text.
        /// </summary>
        struct Puzzle { public int z; public string[] clues; public string ex; }
        /// <summary>
        /// Fourteen puzzles, each with exactly three clues and an explanation, and no atomic number
        /// appears twice. The clue and explanation strings use &lt;sup&gt; and &lt;sub&gt;
        /// rich-text tags.
        /// </summary>
        static readonly Puzzle[] DtPuzzles =
        {
            new Puzzle { z = 11, clues = new[] { "আমি গ্রুপ ১-এর ধাতু; পানিতে ফেললে গলে বল হয়ে ছুটি।", "আমার ৩টি শক্তিস্তর আছে।", "শিখা পরীক্ষায় আমি সোনালি হলুদ; খাবার লবণে আমি আছি।" },
                ex = "বিন্যাস ২, ৮, ১ → পর্যায় ৩, গ্রুপ ১।" },
            new Puzzle { z = 17, clues = new[] { "আমার বাইরের স্তরে ৭টি ইলেকট্রন।", "সাধারণ তাপমাত্রায় আমি হলুদাভ সবুজ গ্যাস।", "আমার বিন্যাস 1s<sup>2</sup> 2s<sup>2</sup> 2p<sup>6</sup> 3s<sup>2</sup> 3p<sup>5</sup>।" },
                ex = "৩টি শক্তিস্তর → পর্যায় ৩; s<sup>2</sup> p<sup>5</sup> → গ্রুপ ২ + ৫ + ১০ = ১৭ (নিয়ম ২)।" },
            new Puzzle { z = 18, clues = new[] { "আমি কারো সাথে বিক্রিয়া করি না।", "বাতাসে আমি প্রায় ১%; বৈদ্যুতিক বাল্বে আমাকে ভরা হয়।", "আমি পর্যায় ৩-এ আছি।" },
                ex = "বাইরের স্তরে ৮টি ইলেকট্রন (অষ্টক পূর্ণ) → নিষ্ক্রিয়, গ্রুপ ১৮।" },
            new Puzzle { z = 20, clues = new[] { "আমার বাইরের স্তরে ২টি ইলেকট্রন।", "হাড়, দাঁত আর চুনাপাথরে আমি আছি।", "আমার ৪টি শক্তিস্তর; শিখায় ইটের মতো কমলা-লাল রং দিই।" },
                ex = "বিন্যাস ২, ৮, ৮, ২ → পর্যায় ৪, গ্রুপ ২ (মৃৎক্ষার ধাতু)।" },
            new Puzzle { z = 26, clues = new[] { "আমি পর্যায় ৪-এর অবস্থান্তর ধাতু।", "রক্তের হিমোগ্লোবিনে আছি; আর্দ্র বাতাসে আমার মরিচা ধরে।", "আমার বিন্যাস [Ar] 3d<sup>6</sup> 4s<sup>2</sup>।" },
                ex = "s<sup>2</sup> আর তার আগের স্তরে d<sup>6</sup> → গ্রুপ ২ + ৬ = ৮ (নিয়ম ৩)।" },
            new Puzzle { z = 14, clues = new[] { "আমি অপধাতু: ধাতু আর অধাতুর মাঝামাঝি।", "আমার বাইরের স্তরে ৪টি ইলেকট্রন।", "বালিতে (SiO<sub>2</sub>) আমি আছি; কম্পিউটার চিপ আমাকে দিয়ে তৈরি।" },
                ex = "বিন্যাস ২, ৮, ৪ → পর্যায় ৩, গ্রুপ ১৪।" },
            new Puzzle { z = 9, clues = new[] { "আমি একটি হ্যালোজেন।", "সব মৌলের মধ্যে আমার তড়িৎ ঋণাত্মকতা সবচেয়ে বেশি।", "আমার মাত্র ২টি শক্তিস্তর; টুথপেস্টে আমার যৌগ থাকে।" },
                ex = "বিন্যাস ২, ৭ → পর্যায় ২, গ্রুপ ১৭। ছোট পরমাণু, তাই ইলেকট্রন সবচেয়ে বেশি টানে।" },
            new Puzzle { z = 19, clues = new[] { "আমি ক্ষার ধাতু।", "পানিতে ফেললে বেগুনি শিখায় জ্বলে উঠি।", "আমার বিন্যাস ২, ৮, ৮, ১।" },
                ex = "৪টি শক্তিস্তর → পর্যায় ৪, গ্রুপ ১।" },
            new Puzzle { z = 2, clues = new[] { "আমি নিষ্ক্রিয় গ্যাস।", "আমার বাইরের স্তরে মাত্র ২টি ইলেকট্রন, তবু স্তর পূর্ণ।", "আমি সবচেয়ে হালকা নিষ্ক্রিয় গ্যাস; বেলুন ওড়াতে কাজে লাগি।" },
                ex = "1s<sup>2</sup> → প্রথম স্তর ২টিতেই পূর্ণ, তাই s-ব্লক হয়েও গ্রুপ ১৮-এ বসে (ব্যতিক্রম)।" },
            new Puzzle { z = 35, clues = new[] { "আমি একটি হ্যালোজেন।", "সাধারণ তাপমাত্রায় আমিই একমাত্র তরল অধাতু।", "আমি পর্যায় ৪-এ।" },
                ex = "বিন্যাস [Ar] 3d<sup>10</sup> 4s<sup>2</sup> 4p<sup>5</sup> → পর্যায় ৪, গ্রুপ ১৭।" },
            new Puzzle { z = 29, clues = new[] { "আমি গ্রুপ ১১-এর মুদ্রা ধাতু।", "আমি পর্যায় ৪-এ; বিদ্যুতের তার আমাকে দিয়ে বানানো হয়।", "আমার বিন্যাস ব্যতিক্রমী: [Ar] 3d<sup>10</sup> 4s<sup>1</sup>; তুঁতে (CuSO<sub>4</sub>) নীল।" },
                ex = "3d পূর্ণ হতে একটি 4s ইলেকট্রন d-তে যায়; গ্রুপ ১ + ১০ = ১১।" },
            new Puzzle { z = 12, clues = new[] { "আমার বাইরের স্তরে ২টি ইলেকট্রন।", "আমি পর্যায় ৩-এ।", "জ্বললে চোখ-ধাঁধানো সাদা আলো দিই; ক্লোরোফিলের কেন্দ্রে আমি।" },
                ex = "বিন্যাস ২, ৮, ২ → পর্যায় ৩, গ্রুপ ২।" },
            new Puzzle { z = 7, clues = new[] { "আমার বাইরের স্তরে ৫টি ইলেকট্রন।", "বাতাসের প্রায় ৭৮% আমি।", "আমি পর্যায় ২-এ।" },
                ex = "বিন্যাস ২, ৫ → পর্যায় ২, গ্রুপ ১৫।" },
            new Puzzle { z = 13, clues = new[] { "আমি পর্যায় ৩-এর একটি ধাতু।", "আমার বাইরের স্তরে ৩টি ইলেকট্রন।", "ভূত্বকে সবচেয়ে বেশি পাওয়া ধাতু; হাঁড়ি-পাতিল আর ফয়েল বানাই।" },
                ex = "বিন্যাস ২, ৮, ৩ → পর্যায় ৩, গ্রুপ ১৩ (নিয়ম ২: ২ + ১ + ১০)।" },
        };
        /// <summary>
        /// DtOff is an offset for the detective scene. ConfettiCols holds five hex strings rather
        /// than Color values, so each needs converting before use.
        /// </summary>
        static readonly Vector3 DtOff = new Vector3(0, 0.2f, 0);
        static readonly string[] ConfettiCols = { "a78bfa", "ffd43b", "51cf66", "4dabf7", "ff922b" };
        #endregion

        #region Static data — nuclear particle colors
        /// <summary>
        /// CBeta uses the same hex as CPos, and CGamma the same as CLeaf. Changing one of a pair
        /// does not change the other.
        /// </summary>
        static readonly Color CProton = Hex("e8365a"), CNeutron = Hex("aab3c5"), CAlpha = Hex("ff9f43"), CBeta = Hex("4dabf7"), CGamma = Hex("8ce99a");
        #endregion

        #region Static data — Flame test / Formula from groups
        static readonly Vector3 FlOff = new Vector3(0, -2.3f, 0);
        /// <summary>
        /// Flame-test tables are parallel over eight entries: key, salt label, group, flame hex,
        /// cobalt-glass hex and Bengali color name. The last entry, "mix", is the only one whose
        /// group is 0.
        /// </summary>
        static readonly string[] FlKey = { "Li", "Na", "K", "Ca", "Sr", "Ba", "Cu", "mix" };
        static readonly string[] FlSalt = { "LiCl", "NaCl", "KCl", "CaCl<sub>2</sub>", "SrCl<sub>2</sub>", "BaCl<sub>2</sub>", "CuCl<sub>2</sub>", "KCl + একটু NaCl" };
        /// <summary>
        /// The group for each flame sample: 1 for Li, Na and K, 2 for Ca, Sr and Ba, 11 for Cu, and
        /// 0 for the mixture.
        /// </summary>
        static readonly int[] FlGroup = { 1, 1, 1, 2, 2, 2, 11, 0 };
        static readonly string[] FlHex = { "ff1f4b", "ffb000", "c77dff", "ff5a1f", "ff1a1a", "a6e22e", "20e3b2", "ffb000" };
        /// <summary>
        /// The alternate color for each sample seen through cobalt glass, at the same index as
        /// FlHex.
        /// </summary>
        static readonly string[] FlCobalt = { "8a1450", "120a20", "b04dff", "6a2a5a", "701038", "2f6f8f", "1c7ed6", "b04dff" };
        static readonly string[] FlName = { "টকটকে লাল (ক্রিমসন)", "উজ্জ্বল সোনালি হলুদ", "হালকা বেগুনি (লাইলাক)", "ইটের মতো কমলা-লাল", "গাঢ় লাল", "হালকা আপেল-সবুজ", "নীলাভ সবুজ", "হলুদ: Na-এর রং K-কে ঢেকে দেয়" };
        /// <summary>
        /// FlFlameAt, FlAcidAt and FlWireHome are fixed positions for the flame, the acid and the
        /// wire's resting place.
        /// </summary>
        static readonly Vector3 FlFlameAt = new Vector3(0, 1.55f, 0), FlAcidAt = new Vector3(-2.3f, 0.95f, 0.4f), FlWireHome = new Vector3(2.4f, 1, -0.2f);
        
        /// <summary>
        /// Five metals, with FoMetZ, FoMetG and FoMetBn at the same index. For example, index 4 is
        /// Al with Z = 13 in group 13.
        /// </summary>
        static readonly string[] FoMet = { "Na", "K", "Mg", "Ca", "Al" };
        static readonly int[] FoMetZ = { 11, 19, 12, 20, 13 };
        static readonly int[] FoMetG = { 1, 1, 2, 2, 13 };
        /// <summary>
        /// Five non-metals, with FoNonZ, FoNonG and FoNonBn at the same index. For example, index 2
        /// is O with Z = 8 in group 16.
        /// </summary>
        static readonly string[] FoNon = { "F", "Cl", "O", "S", "N" };
        static readonly int[] FoNonZ = { 9, 17, 8, 16, 7 };
        static readonly int[] FoNonG = { 17, 17, 16, 16, 15 };
        static readonly string[] FoMetBn = { "সোডিয়াম", "পটাশিয়াম", "ম্যাগনেসিয়াম", "ক্যালসিয়াম", "অ্যালুমিনিয়াম" };
        static readonly string[] FoNonBn = { "ফ্লোরাইড", "ক্লোরাইড", "অক্সাইড", "সালফাইড", "নাইট্রাইড" };
        /// <summary>
        /// Ten hex strings, equal to the five metals plus the five non-metals.
        /// </summary>
        static readonly string[] FoHex = { "b197fc", "9775fa", "63e6be", "dee2e6", "c0c8d4", "8ce99a", "51cf66", "ff4d6d", "ffd43b", "4dabf7" };
        static readonly Vector3 FoOff = new Vector3(0, -0.3f, 0);
        #endregion

        #region Static data — Group properties
        /// <summary>
        /// GrModes has three entries, one per group-property mode label.
        /// </summary>
        static readonly Vector3 GrOff = new Vector3(0, -2f, 0);
        static readonly string[] GrModes = { "১ · ক্ষার ধাতু পানিতে", "২ · হ্যালোজেন (৪.৯)", "৩ · নিষ্ক্রিয় গ্যাস, মুদ্রা ও অবস্থান্তর ধাতু" };
        /// <summary>
        /// Three parallel alkali arrays. From Li to K, GrAlkLife halves at each step (16, 8, 4) and
        /// GrAlkSpd rises (0.25, 0.9, 1.8), so Li has the longest life and the lowest speed.
        /// </summary>
        static readonly string[] GrAlk = { "Li", "Na", "K" }; static readonly float[] GrAlkLife = { 16f, 8f, 4f }, GrAlkSpd = { 0.25f, 0.9f, 1.8f };
        /// <summary>
        /// A halogen record: k key, n name, st state text, col hex color, v reaction text, acid
        /// name, salt formula, and ph. The ph values 0, 0, 1, 2 follow the gas, gas, liquid and
        /// solid order of st.
        /// </summary>
        struct Halo2 { public string k, n, st, col, v, acid, salt; public int ph; }
        static readonly Halo2[] GrHal = {
            new Halo2 { k = "F", n = "ফ্লোরিন", st = "হালকা হলুদ গ্যাস", col = "fff3bf", ph = 0, v = "অন্ধকার ও ঠান্ডাতেও বিস্ফোরণসহ", acid = "হাইড্রোফ্লোরিক এসিড", salt = "CaF<sub>2</sub>" },
            new Halo2 { k = "Cl", n = "ক্লোরিন", st = "হলুদাভ সবুজ গ্যাস", col = "c0eb75", ph = 0, v = "সূর্যালোকে বিস্ফোরণসহ", acid = "হাইড্রোক্লোরিক এসিড", salt = "CaCl<sub>2</sub>" },
            new Halo2 { k = "Br", n = "ব্রোমিন", st = "লালচে-বাদামি তরল", col = "9c2a00", ph = 1, v = "তাপ দিলে, ধীরে", acid = "হাইড্রোব্রোমিক এসিড", salt = "CaBr<sub>2</sub>" },
            new Halo2 { k = "I", n = "আয়োডিন", st = "বেগুনি-কালো কঠিন", col = "4b2a7a", ph = 2, v = "অনেক তাপে, খুব ধীরে, পুরোটা হয় না", acid = "হাইড্রোআয়োডিক এসিড", salt = "CaI<sub>2</sub>" },
        };
        /// <summary>
        /// GrNoble, GrNobleConf and GrNobleHex are parallel over five noble gases from He to Xe.
        /// </summary>
        static readonly string[] GrNoble = { "He", "Ne", "Ar", "Kr", "Xe" };
        static readonly string[] GrNobleConf = { "1s<sup>2</sup>", "2s<sup>2</sup> 2p<sup>6</sup>", "3s<sup>2</sup> 3p<sup>6</sup>", "4s<sup>2</sup> 4p<sup>6</sup>", "5s<sup>2</sup> 5p<sup>6</sup>" };
        static readonly string[] GrNobleHex = { "ffb38a", "ff4500", "b57cff", "e8e8ff", "6fa8ff" };
        /// <summary>
        /// GrCoin and GrCoinHex each hold three entries, and GrSalt and GrSaltHex each hold six.
        /// Each pair is indexed together.
        /// </summary>
        static readonly string[] GrCoin = { "Cu", "Ag", "Au" }; static readonly string[] GrCoinHex = { "b87333", "d8dde3", "e6b422" };
        static readonly string[] GrSalt = { "CuSO<sub>4</sub>", "FeSO<sub>4</sub>", "KMnO<sub>4</sub>", "K<sub>2</sub>Cr<sub>2</sub>O<sub>7</sub>", "CoCl<sub>2</sub>", "NiSO<sub>4</sub>" };
        static readonly string[] GrSaltHex = { "1c7ed6", "8ce99a", "862e9c", "f76707", "f783ac", "37b24d" };
        static readonly Color CHalo = Hex("ffb300");
        /// <summary>
        /// Two static four-element buffers shared by every instance. Because the field is readonly
        /// the array reference never changes, but writes to its elements are visible to all users.
        /// </summary>
        static readonly Vector3[] GCorners = new Vector3[4], GCorners2 = new Vector3[4];
        #endregion

        #region Static data — Historical development
        static readonly Vector3 HsOff = new Vector3(0, -0.2f, 0);
        /// <summary>
        /// Five history modes, each with a Bengali year and name label.
        /// </summary>
        static readonly string[] HsModes = { "১৭৮৯ · ল্যাভয়সিয়ে", "১৮২৯ · ডোবেরাইনার", "১৮৬৪ · নিউল্যান্ডস", "১৮৬৯ · মেন্ডেলিফ", "১৯১৩ · মোসলে" };
        /// <summary>
        /// Seven atomic numbers for the first history mode, in a fixed, unsorted order.
        /// </summary>
        static readonly int[] HsLavZ = { 8, 7, 1, 15, 80, 30, 16 };
        /// <summary>
        /// Three triads of atomic numbers. HsTriadM holds each element's mass at the same
        /// [triad][member] position.
        /// </summary>
        static readonly int[][] HsTriads = { new int[] { 17, 35, 53 }, new int[] { 3, 11, 19 }, new int[] { 20, 38, 56 } };
        /// <summary>
        /// In each triad the middle mass sits near the mean of the outer two: (7 + 39) / 2 = 23
        /// matches exactly, and (35.5 + 127) / 2 = 81.25 is close to 80.
        /// </summary>
        static readonly float[][] HsTriadM = { new float[] { 35.5f, 80, 127 }, new float[] { 7, 23, 39 }, new float[] { 40, 88, 137 } };
        /// <summary>
        /// Sixteen atomic numbers from 3 to 20. They skip 10 and 18, and also 1 and 2.
        /// </summary>
        static readonly int[] HsNewZ = { 3, 4, 5, 6, 7, 8, 9, 11, 12, 13, 14, 15, 16, 17, 19, 20 };
        /// <summary>
        /// HsNotes and HsNoteHex are parallel, with seven entries each.
        /// </summary>
        static readonly string[] HsNotes = { "সা", "রে", "গা", "মা", "পা", "ধা", "নি" }, HsNoteHex = { "ff8a80", "ffb74d", "fff176", "aed581", "4fc3f7", "9fa8da", "f48fb1" };
        /// <summary>
        /// Four consecutive atomic numbers, from 17 to 20.
        /// </summary>
        static readonly int[] HsMosZ = { 17, 18, 19, 20 };
        #endregion

        #region Shader property ids and scene data
        /// <summary>
        /// PropertyToID turns the property name into an int once, so later material calls avoid a
        /// string lookup. _BaseColor is the URP Lit base color name.
        /// </summary>
        static readonly int ColorId = Shader.PropertyToID("_BaseColor");
        /// <summary>
        /// _Color is the built-in pipeline's color name. It is kept beside _BaseColor so either
        /// kind of shader can be addressed.
        /// </summary>
        static readonly int LegacyColorId = Shader.PropertyToID("_Color");
        static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
        /// <summary>
        /// A static set, so it is shared by all instances and outlives any one of them. Adding the
        /// same object twice leaves a single entry.
        /// </summary>
        static readonly HashSet<UnityEngine.Object> s_newAssets = new HashSet<UnityEngine.Object>();
        /// <summary>
        /// A static map from an int key to a pair of strings, shared by every instance. Assigning
        /// through the indexer replaces an existing entry, while Add with an existing key throws.
        /// </summary>
        static readonly Dictionary<int, KeyValuePair<string, string>> s_lastText = new Dictionary<int, KeyValuePair<string, string>>();
        /// <summary>
        /// Three star tints that grow lighter from the first to the last.
        /// </summary>
        static readonly Color[] StarTints = { new Color(0.533f, 0.6f, 0.8f), new Color(0.6f, 0.68f, 0.86f), new Color(0.75f, 0.8f, 0.95f) };
        static readonly Vector3 KeySpotPos = new Vector3(2.6f, 9.5f, -7.5f);
        #endregion

        #region Static data — Periodic properties
        /// <summary>
        /// PxModeKey and PxModeName are parallel over thirteen display modes, so a key and its
        /// Bengali name share one index.
        /// </summary>
        static readonly string[] PxModeKey = { "cat", "block", "mnm", "state", "conf", "mass", "rad", "ie", "en", "mp", "bp", "den", "year" };
        static readonly string[] PxModeName = { "শ্রেণি", "ব্লক", "ধাতু/অধাতু", "অবস্থা", "ইলেকট্রন বিন্যাস", "ভর", "ব্যাসার্ধ", "আয়নিকরণ শক্তি", "তড়িৎ ঋণাত্মকতা", "গলনাঙ্ক", "স্ফুটনাঙ্ক", "ঘনত্ব", "আবিষ্কারের সাল" };
        /// <summary>
        /// Ten category colors in PxCatHex, and an eight-stop palette in PxPal that runs from dark
        /// to warm.
        /// </summary>
        static readonly string[] PxCatHex = { "ff8f80", "ffbb73", "f4a9c8", "9fc4f6", "7fd5c3", "addf86", "78d2f0", "c4aaf3", "f2dd7c", "f8c59c" };
        static readonly string[] PxPal = { "24135a", "3b3fb5", "2f7fd6", "17b0b0", "5ccf6b", "d6e04a", "ffb03b", "ff6b4a" };
        /// <summary>
        /// Four-entry pairs for block (s, p, d, f) and for state, and a three-entry pair for metal,
        /// non-metal and metalloid. In each pair the hex and name arrays share an index.
        /// </summary>
        static readonly string[] PxBlockHex = { "ff8a80", "ffe066", "74c0fc", "8ce99a" };
        static readonly string[] PxBlockName = { "s-ব্লক (গ্রুপ ১, ২, He)", "p-ব্লক (গ্রুপ ১৩–১৮)", "d-ব্লক (গ্রুপ ৩–১২)", "f-ব্লক" };
        static readonly string[] PxMetalHex = { "b0bec5", "aed581", "80cbc4" };
        static readonly string[] PxMetalName = { "ধাতু", "অধাতু", "অপধাতু (অর্ধধাতু)" };
        static readonly string[] PxStateHex = { "c5cbd3", "4dabf7", "f783ac", "e9ecef" };
        static readonly string[] PxStateName = { "কঠিন", "তরল", "গ্যাস", "অজানা" };
        /// <summary>
        /// Nineteen entries, so a group number from 1 to 18 can index it directly while index 0
        /// holds 0.
        /// </summary>
        static readonly int[] PxGroupTop = { 0, 1, 2, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 2, 2, 2, 2, 2, 1 };
        /// <summary>
        /// PxTempQuick and PxTempName are parallel over six preset temperatures, sorted from −196
        /// up to 5500.
        /// </summary>
        static readonly int[] PxTempQuick = { -196, 0, 25, 100, 1538, 5500 };
        static readonly string[] PxTempName = { "তরল N<sub>2</sub>", "বরফ ০°C", "ঘর ২৫°C", "ফুটন্ত পানি", "লোহা গলে", "সূর্যপৃষ্ঠ" };
        /// <summary>
        /// PxYearQuick and PxYearName are parallel over five preset years in ascending order.
        /// </summary>
        static readonly int[] PxYearQuick = { 1650, 1789, 1869, 1913, 2010 };
        static readonly string[] PxYearName = { "প্রাচীনকাল", "ল্যাভয়সিয়ে ১৭৮৯", "মেন্ডেলিফ ১৮৬৯", "মোসলে ১৯১৩", "আজ" };
        /// <summary>
        /// This must stay above PxCols and PxRows. Static initializers in one file run in textual
        /// order, so if it were moved below them they would read it while it still held its default
        /// of 0 instead of NaN.
        /// </summary>
        static readonly float PxF = float.NaN;
        /// <summary>
        /// Nineteen column entries: the first is 30 and the rest are NaN. NaN never equals itself,
        /// so those entries can only be detected with float.IsNaN.
        /// </summary>
        static readonly float[] PxCols = { 30, PxF, PxF, PxF, PxF, PxF, PxF, PxF, PxF, PxF, PxF, PxF, PxF, PxF, PxF, PxF, PxF, PxF, PxF };
        /// <summary>
        /// Eleven row entries: index 0 is 24, index 8 is 10, and the rest are NaN.
        /// </summary>
        static readonly float[] PxRows = { 24, PxF, PxF, PxF, PxF, PxF, PxF, PxF, 10, PxF, PxF };
        static readonly Color PxInk = Hex("1b1f27"), PxPanel = Hex("12101a", .97f), PxLine = Hex("2e2a3c"), PxPink = Hex("f06aa8");
        static readonly Color PxPinkSoft = Hex("3a1f30"), PxMuted = Hex("a8a2b8"), PxLight = Hex("ece8f4"), PxClear = new Color(0, 0, 0, 0);
        static readonly Color TileInk = Hex("1b1f27"), TileDimInk = Hex("868e96"), TileDim = Hex("3a3f47"), TileGrey = Hex("c9ced6");
        #endregion

        #region Static data — Trend challenges quiz
        /// <summary>
        /// PpGroups lists eight group numbers and skips groups 3 to 12.
        /// </summary>
        static readonly Vector3 PpOff = new Vector3(0, -1.6f, 0);
        static readonly int[] PpGroups = { 1, 2, 13, 14, 15, 16, 17, 18 };
        /// <summary>
        /// A trend question: prop is a property index, z lists the candidate atomic numbers, ans is
        /// the correct atomic number, q is the question and ex is the explanation.
        /// </summary>
        struct PpChallenge { public int prop; public int[] z; public int ans; public string q, ex; }
        /// <summary>
        /// In all eight challenges ans is one of that challenge's z values, and prop ranges from 0
        /// to 4. For example, the second challenge has z = {11, 12, 13, 14} and ans = 14.
        /// </summary>
        static readonly PpChallenge[] PpChallenges =
        {
            new PpChallenge { prop = 0, z = new[] { 4, 12, 20, 38, 56, 88 }, ans = 4,
                q = "Be, Mg, Ca, Sr, Ba, Ra: বইয়ের নিয়মে কার <b>ইলেকট্রন আসক্তি</b> সবচেয়ে বেশি? (ব্যাসার্ধ দেখে ভাবুন)",
                ex = "<b>Be</b>: এর ব্যাসার্ধ সবচেয়ে কম, তাই নিউক্লিয়াস বাইরের ইলেকট্রনকে বেশি টানে; Ra-এর ব্যাসার্ধ সবচেয়ে বেশি, আসক্তি সবচেয়ে কম।" },
            new PpChallenge { prop = 2, z = new[] { 11, 12, 13, 14 }, ans = 14,
                q = "Na, Mg, Al, Si: কার <b>ইলেকট্রন আসক্তি</b> সবচেয়ে বেশি?",
                ex = "<b>Si</b>: পর্যায়ে ডানে গেলে ব্যাসার্ধ কমে, আসক্তি বাড়ে। (Mg-এর মান প্রায় ০: পূর্ণ 3s<sup>2</sup> নতুন ইলেকট্রন নিতে চায় না, ছোট একটা ব্যতিক্রম।)" },
            new PpChallenge { prop = 1, z = new[] { 11, 12, 13, 14 }, ans = 14,
                q = "Na, Mg, Al, Si: কার <b>আয়নিকরণ শক্তি</b> সবচেয়ে বেশি?",
                ex = "<b>Si</b> (৭৮৭), আর Na সবচেয়ে কম (৪৯৬)। Mg (৭৩৮) Al (৫৭৮)-এর চেয়ে বেশি: পূর্ণ 3s<sup>2</sup> থেকে ইলেকট্রন সরানো একটু কঠিন।" },
            new PpChallenge { prop = 1, z = new[] { 3, 11, 19, 37, 55 }, ans = 3,
                q = "Li, Na, K, Rb, Cs: কার <b>আয়নিকরণ শক্তি</b> সবচেয়ে বেশি?",
                ex = "<b>Li</b>: ব্যাসার্ধ সবচেয়ে কম, ইলেকট্রন নিউক্লিয়াসের সবচেয়ে কাছে। নিচে গেলে কমে, তাই Cs সবচেয়ে সহজে ইলেকট্রন ছাড়ে।" },
            new PpChallenge { prop = 1, z = new[] { 9, 17, 35, 53, 85 }, ans = 9,
                q = "F, Cl, Br, I, At: কার <b>আয়নিকরণ শক্তি</b> সবচেয়ে বেশি?",
                ex = "<b>F</b>: গ্রুপ ১৭-এ এর ব্যাসার্ধ সবচেয়ে কম।" },
            new PpChallenge { prop = 3, z = new[] { 11, 12, 13, 14, 15, 16, 17 }, ans = 17,
                q = "পর্যায় ৩-এ কার <b>তড়িৎ ঋণাত্মকতা</b> সবচেয়ে বেশি?",
                ex = "<b>Cl</b> (৩.১৬), আর Na সবচেয়ে কম (০.৯৩)। ছোট পরমাণু বন্ধনের ইলেকট্রন বেশি টানে।" },
            new PpChallenge { prop = 0, z = new[] { 3, 11, 19, 37, 55 }, ans = 55,
                q = "Li, Na, K, Rb, Cs: কার <b>পরমাণু</b> সবচেয়ে বড়?",
                ex = "<b>Cs</b>: নিচে যেতে প্রতিবার নতুন শক্তিস্তর যোগ হয় (চিত্র ৪.০১)।" },
            new PpChallenge { prop = 4, z = new[] { 11, 12, 13, 14, 15, 16, 17 }, ans = 11,
                q = "পর্যায় ৩-এ কোন মৌল সবচেয়ে বেশি <b>ধাতব</b>?",
                ex = "<b>Na</b>: সবচেয়ে সহজে ইলেকট্রন ছাড়ে (Na → Na<sup>+</sup> + e<sup>−</sup>)। বাঁয়ে ধাতু, মাঝে অপধাতু (Si), ডানে অধাতু।" },
        };
        #endregion

        #region Style
        /// <summary>
        /// Panel and card theme colors for the UI. CStage is the only one here built with a second
        /// Hex argument, 0.94.
        /// </summary>
        static readonly Color CCard = Hex("151a33"), CInk = Hex("f4f2fb"), CMuted = Hex("aeb4d4");
        static readonly Color CLine = Hex("2c3150"), CAccent = Hex("a78bfa"), CAccentSoft = Hex("251f45");
        static readonly Color CStage = Hex("0b0f22", 0.94f), CStageInk = Hex("e6e8f7");
        static readonly Color CGood = Hex("5fd394"), CBad = Hex("ff8a80");
        static readonly Color CInfoCard = Hex("141a36"), CPanelCard = Hex("11162d");
        static readonly Color CTeal = Hex("e9c46a"), CYellow = Hex("ffd43b");
        /// <summary>
        /// CDrop is built directly as a Color with 0.6 alpha rather than through Hex.
        /// </summary>
        static readonly Color CRim = Hex("c4b5fd", 0.2f), CDrop = new Color(0.01f, 0.02f, 0.07f, 0.6f);
        static readonly Color CardIdle = Hex("141a35"), CardActive = Hex("2e2463"), CPause = Hex("2a2560");

        /// <summary>
        /// LCol and LSoft each hold four entries. Index i of LSoft is a darker color paired with
        /// index i of LCol.
        /// </summary>
        static readonly Color[] LCol = { Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc") };
        static readonly Color[] LSoft = { Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350") };
        static readonly Color CElectron = Hex("4dabf7");
        static readonly Color CIsoA = Hex("4dabf7"), CIsoB = Hex("ff922b"), COrange = Hex("ffa94d"), CGold = Hex("ffd43b"), CInner = Hex("7a8aa8");
        /// <summary>
        /// Nine object names, in the same order as the activity regions above, from history to
        /// Element Detective.
        /// </summary>
        static readonly string[] PartObjects = { "Periodic Table History", "Modern Periodic Table", "Configuration and Position", "Periodic Properties", "Group Properties", "CO2 Preparation", "Flame Test", "Formula from Groups", "Element Detective" };
        #endregion
    }
}
