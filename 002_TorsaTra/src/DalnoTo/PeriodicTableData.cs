/*
 * Maps proton counts from 0 to 36 to an element's number, symbol, English name and Bangla name,
 * using a fixed array whose index equals the proton count. Get clamps any count into the array
 * range. IsKnown reports whether a count names a real element. TryGetBySymbol finds an element by
 * symbol through a dictionary built from the same array on its first use.
 */
using System.Collections.Generic;

namespace DalnoTo
{
    /// <summary>
    /// Chemical element data for Atom Matchmaking (foundation logic).
    /// এখন 1–36: প্রোটন সংখ্যা → IUPAC চিহ্ন, English/Bangla নাম।
    /// </summary>
    public struct ElementInfo
    {
        /// <summary>
        /// This equals the proton count, which is also the entry's index in the table.
        /// </summary>
        public int AtomicNumber;
        public string Symbol;
        public string NameEnglish;
        public string NameBangla;

        public ElementInfo(int z, string sym, string en, string bn)
        {
            AtomicNumber = z;
            Symbol = sym;
            NameEnglish = en;
            NameBangla = bn;
        }
    }

    public static class PeriodicTableData
    {
        // index == proton count (0 = none/unknown)
        private static readonly ElementInfo[] Table =
        {
            new ElementInfo(0, "—", "No Element", "কোনো মৌল নয়"),
            new ElementInfo(1, "H", "Hydrogen", "হাইড্রোজেন"),
            new ElementInfo(2, "He", "Helium", "হিলিয়াম"),
            new ElementInfo(3, "Li", "Lithium", "লিথিয়াম"),
            new ElementInfo(4, "Be", "Beryllium", "বেরিলিয়াম"),
            new ElementInfo(5, "B", "Boron", "বোরন"),
            new ElementInfo(6, "C", "Carbon", "কার্বন"),
            new ElementInfo(7, "N", "Nitrogen", "নাইট্রোজেন"),
            new ElementInfo(8, "O", "Oxygen", "অক্সিজেন"),
            new ElementInfo(9, "F", "Fluorine", "ফ্লোরিন"),
            new ElementInfo(10, "Ne", "Neon", "নিয়ন"),
            new ElementInfo(11, "Na", "Sodium", "সোডিয়াম"),
            new ElementInfo(12, "Mg", "Magnesium", "ম্যাগনেসিয়াম"),
            new ElementInfo(13, "Al", "Aluminium", "অ্যালুমিনিয়াম"),
            new ElementInfo(14, "Si", "Silicon", "সিলিকন"),
            new ElementInfo(15, "P", "Phosphorus", "ফসফরাস"),
            new ElementInfo(16, "S", "Sulfur", "সালফার"),
            new ElementInfo(17, "Cl", "Chlorine", "ক্লোরিন"),
            new ElementInfo(18, "Ar", "Argon", "আর্গন"),
            new ElementInfo(19, "K", "Potassium", "পটাশিয়াম"),
            new ElementInfo(20, "Ca", "Calcium", "ক্যালসিয়াম"),
            new ElementInfo(21, "Sc", "Scandium", "স্ক্যান্ডিয়াম"),
            new ElementInfo(22, "Ti", "Titanium", "টাইটানিয়াম"),
            new ElementInfo(23, "V", "Vanadium", "ভ্যানাডিয়াম"),
            new ElementInfo(24, "Cr", "Chromium", "ক্রোমিয়াম"),
            new ElementInfo(25, "Mn", "Manganese", "ম্যাঙ্গানিজ"),
            new ElementInfo(26, "Fe", "Iron", "আয়রন"),
            new ElementInfo(27, "Co", "Cobalt", "কোবাল্ট"),
            new ElementInfo(28, "Ni", "Nickel", "নিকেল"),
            new ElementInfo(29, "Cu", "Copper", "কপার"),
            new ElementInfo(30, "Zn", "Zinc", "জিংক"),
            new ElementInfo(31, "Ga", "Gallium", "গ্যালিয়াম"),
            new ElementInfo(32, "Ge", "Germanium", "জার্মেনিয়াম"),
            new ElementInfo(33, "As", "Arsenic", "আর্সেনিক"),
            new ElementInfo(34, "Se", "Selenium", "সেলেনিয়াম"),
            new ElementInfo(35, "Br", "Bromine", "ব্রোমিন"),
            new ElementInfo(36, "Kr", "Krypton", "ক্রিপ্টন"),
        };

        /// <summary>
        /// Stays null until the first TryGetBySymbol call fills it. It then holds entries 1 to 36,
        /// never the index-0 placeholder.
        /// </summary>
        private static Dictionary<string, ElementInfo> _bySymbol;

        /// <summary>
        /// Entry 0 is a placeholder, so the highest real element is one less than the array length:
        /// 36 with the current table.
        /// </summary>
        public static int MaxKnownZ => Table.Length - 1;

        /// <summary>
        /// Never fails on an out-of-range count. Negative counts return the placeholder and counts
        /// that are too large return the last entry, so Get(-3) gives entry 0 and Get(50) gives
        /// krypton, 36.
        /// </summary>
        public static ElementInfo Get(int protonCount)
        {
            if (protonCount < 0)
            {
                protonCount = 0;
            }

            if (protonCount >= Table.Length)
            {
                protonCount = Table.Length - 1;
            }

            return Table[protonCount];
        }

        public static bool IsKnown(int protonCount)
        {
            // Unlike Get, this rejects 0 and anything above 36, so callers can tell a clamped
            // result from a real element.
            return protonCount >= 1 && protonCount <= MaxKnownZ;
        }

        public static bool TryGetBySymbol(string symbol, out ElementInfo info)
        {
            if (_bySymbol == null)
            {
                _bySymbol = new Dictionary<string, ElementInfo>();
                // Starting the loop at 1 keeps the placeholder's symbol out of the lookup.
                for (int i = 1; i < Table.Length; i++)
                {
                    _bySymbol[Table[i].Symbol] = Table[i];
                }
            }

            // Keys use the default string comparison, so case must match: "Na" is found but "NA"
            // is not.
            return _bySymbol.TryGetValue(symbol, out info);
        }
    }
}
