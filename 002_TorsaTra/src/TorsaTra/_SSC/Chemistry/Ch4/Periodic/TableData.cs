/*
 * Keeps the per-element arrays as static readonly fields, each 118 entries long and indexed by Z −
 * 1, so one index reads the same element in every array. The name, melting-point, boiling-point
 * and year arrays are written out in full. Density is filled with NaN. Radius, ionisation energy
 * and electronegativity are copied from TableContent's shorter lists by Known, which turns their
 * missing values into NaN.
 */
using System.Linq;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    /// <summary>
    /// Per-element data for Z = 1..118 (index Z - 1) that the periodic table reads: English name,
    /// melting and boiling points in kelvin, density (g/cm³), electronegativity, radius (pm), first
    /// ionisation energy (kJ/mol) and the year of discovery (0: known since antiquity). A value
    /// the project holds no figure for is NaN, which the table shows as unknown.
    /// </summary>
    internal static class TableData
    {
        /// <summary>
        /// Names in order of Z: EnName[0] is Hydrogen and EnName[117] is Oganesson. A lookup for
        /// atomic number Z must read EnName[Z - 1].
        /// </summary>
        internal static readonly string[] EnName =
        {
            "Hydrogen", "Helium", "Lithium", "Beryllium", "Boron", "Carbon", "Nitrogen", "Oxygen",
            "Fluorine", "Neon", "Sodium", "Magnesium", "Aluminum", "Silicon", "Phosphorus", "Sulfur",
            "Chlorine", "Argon", "Potassium", "Calcium", "Scandium", "Titanium", "Vanadium", "Chromium",
            "Manganese", "Iron", "Cobalt", "Nickel", "Copper", "Zinc", "Gallium", "Germanium",
            "Arsenic", "Selenium", "Bromine", "Krypton", "Rubidium", "Strontium", "Yttrium", "Zirconium",
            "Niobium", "Molybdenum", "Technetium", "Ruthenium", "Rhodium", "Palladium", "Silver", "Cadmium",
            "Indium", "Tin", "Antimony", "Tellurium", "Iodine", "Xenon", "Cesium", "Barium",
            "Lanthanum", "Cerium", "Praseodymium", "Neodymium", "Promethium", "Samarium", "Europium", "Gadolinium",
            "Terbium", "Dysprosium", "Holmium", "Erbium", "Thulium", "Ytterbium", "Lutetium", "Hafnium",
            "Tantalum", "Tungsten", "Rhenium", "Osmium", "Iridium", "Platinum", "Gold", "Mercury",
            "Thallium", "Lead", "Bismuth", "Polonium", "Astatine", "Radon", "Francium", "Radium",
            "Actinium", "Thorium", "Protactinium", "Uranium", "Neptunium", "Plutonium", "Americium", "Curium",
            "Berkelium", "Californium", "Einsteinium", "Fermium", "Mendelevium", "Nobelium", "Lawrencium", "Rutherfordium",
            "Dubnium", "Seaborgium", "Bohrium", "Hassium", "Meitnerium", "Darmstadtium", "Roentgenium", "Copernicium",
            "Nihonium", "Flerovium", "Moscovium", "Livermorium", "Tennessine", "Oganesson"
        };

        // Melting and boiling points: the project's element list (PeriodicManager), in kelvin.
        internal static readonly float[] Melt =
        {
            13.99f, 0.95f, 453.65f, 1560.15f, 2348.15f, 3823.15f, 63.05f, 54.36f,
            53.48f, 24.56f, 370.94f, 923.15f, 933.47f, 1687.15f, 317.3f, 388.36f,
            171.65f, 83.81f, 336.65f, 1115.15f, 1814.15f, 1941.15f, 2183.15f, 2180.15f,
            1519.15f, 1811.15f, 1768.15f, 1728.15f, 1357.77f, 692.68f, 302.91f, 1211.4f,
            1090.15f, 494.15f, 265.95f, 115.79f, 312.46f, 1050.15f, 1799.15f, 2128.15f,
            2750.15f, 2896.15f, 2430.15f, 2607.15f, 2237.15f, 1828.05f, 1234.93f, 594.22f,
            429.75f, 505.08f, 903.78f, 722.66f, 386.85f, 161.4f, 301.59f, 1000.15f,
            1193.15f, 1072.15f, 1204.15f, 1297.15f, 1315.15f, 1345.15f, 1099.15f, 1586.15f,
            1618.15f, 1685.15f, 1734.15f, 1091.15f, 1099.15f, 1099.15f, 1202.15f, 2506.15f,
            3290.15f, 3396.15f, 2130.15f, 2314.55f, 2198.15f, 2041.45f, 1337.33f, 234.32f,
            577.15f, 600.61f, 544.55f, 873.15f, 574.74f, 202.15f, 312.47f, 973.15f,
            1323.15f, 2023.15f, 1870.15f, 1408.15f, 1570.15f, 912.55f, 943.15f, 1093.15f,
            1138.15f, 1323.15f, 1446.15f, 1542.15f, 1613.15f, 1883.15f, 1800.15f, 2846.15f,
            2880.15f, 3153.15f, 2703.15f, 2543.15f, 2003.15f, 1673.15f, 1373.15f, 973.15f,
            623.15f, 673.15f, 773.15f, 823.15f, 873.15f, float.NaN
        };

        /// <summary>
        /// Same Z - 1 order as Melt. Index 32 (Z = 33) and every entry from index 103 (Z = 104)
        /// onward are NaN, so those boiling points read as unknown.
        /// </summary>
        internal static readonly float[] Boil =
        {
            20.28f, 4.22f, 1615.15f, 2743.15f, 4273.15f, 5100.15f, 77.36f, 90.19f,
            85.03f, 27.07f, 1156.15f, 1363.15f, 2743.15f, 3538.15f, 553.65f, 717.75f,
            239.11f, 87.3f, 1032.15f, 1757.15f, 3109.15f, 3560.15f, 3680.15f, 2944.15f,
            2334.15f, 3135.15f, 3200.15f, 3003.15f, 2835.15f, 1180.15f, 2673.15f, 3106.15f,
            float.NaN, 958.15f, 331.95f, 119.93f, 961.15f, 1655.15f, 3609.15f, 4682.15f,
            5017.15f, 4912.15f, 4538.15f, 4423.15f, 3968.15f, 3236.15f, 2435.15f, 1040.15f,
            2345.15f, 2875.15f, 1860.15f, 1131.15f, 457.45f, 165.03f, 944.15f, 2170.15f,
            3737.15f, 3716.15f, 3793.15f, 3347.15f, 3273.15f, 2173.15f, 1802.15f, 3546.15f,
            3396.15f, 2495.15f, 2840.15f, 1742.15f, 1870.15f, 1929.15f, 3463.15f, 4876.15f,
            5731.15f, 7446.15f, 3243.15f, 4371.15f, 4701.15f, 4098.15f, 3243.15f, 629.88f,
            1746.15f, 2022.15f, 2295.15f, 1534.15f, 1235.15f, 211.45f, 985.15f, 2003.15f,
            3773.15f, 5061.15f, 4300.15f, 4404.15f, 3506.15f, 3501.15f, 1900.15f, 1868.15f,
            1411.15f, 1523.15f, 1618.15f, 1644.15f, 2223.15f, 2013.15f, 2118.15f, float.NaN,
            float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN,
            float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN
        };

        /// <summary>
        /// Enumerable.Repeat gives 118 NaN entries, the same length as the other arrays, so every
        /// density reads as unknown.
        /// </summary>
        internal static readonly float[] Density = Enumerable.Repeat(float.NaN, 118).ToArray();

        // Radius, ionisation energy and electronegativity as TableContent holds them for the
        // lighter elements; -1 there (no value) and the elements past its lists are NaN.
        internal static readonly float[] Radius = Known(TableContent.Radius);
        /// <summary>
        /// Each Known call allocates its own 118-long array. Later writes to these arrays therefore
        /// never reach TableContent's lists, and the reverse holds as well.
        /// </summary>
        internal static readonly float[] Ionize = Known(TableContent.Ionize);
        internal static readonly float[] Neg = Known(TableContent.Negativity);

        /// <summary>
        /// Years are ints, so there is no NaN here. 0 is the only marker, and every element has a
        /// whole-number entry.
        /// </summary>
        internal static readonly int[] Year =
        {
            1766, 1868, 1817, 1798, 1808, 0, 1772, 1774, 1886, 1898,
            1807, 1755, 1825, 1824, 1669, 0, 1774, 1894, 1807, 1808,
            1879, 1791, 1801, 1797, 1774, 0, 1735, 1751, 0, 1746,
            1875, 1886, 1250, 1817, 1826, 1898, 1861, 1790, 1794, 1789,
            1801, 1778, 1937, 1844, 1804, 1802, 0, 1817, 1863, 0,
            0, 1782, 1811, 1898, 1860, 1808, 1839, 1803, 1885, 1885,
            1945, 1879, 1901, 1880, 1843, 1886, 1878, 1843, 1879, 1878,
            1907, 1923, 1802, 1783, 1925, 1803, 1803, 1735, 0, 0,
            1861, 0, 1753, 1898, 1940, 1899, 1939, 1898, 1899, 1829,
            1913, 1789, 1940, 1940, 1944, 1944, 1949, 1950, 1952, 1952,
            1955, 1958, 1961, 1964, 1967, 1974, 1981, 1984, 1982, 1994,
            1994, 1996, 2004, 1998, 2003, 2000, 2010, 2002
        };

        /// <summary>
        /// Widens or trims a TableContent list to exactly 118 entries in Z - 1 order and marks
        /// every gap as NaN.
        /// </summary>
        static float[] Known(float[] src)
        {
            var a = new float[118];
            // An entry is copied only when its index lies inside src and its value is at least 0.
            // A negative value such as -1 fails the test, and so does NaN, because NaN >= 0 is
            // false. Indices past the end of src also become NaN, and any src entries beyond 118
            // are dropped. Example with a 36-long src where src[1] = -1: a[1] is NaN, a[5] =
            // src[5], and a[40] is NaN.
            for (int i = 0; i < a.Length; i++) a[i] = i < src.Length && src[i] >= 0f ? src[i] : float.NaN;
            return a;
        }
    }
}
