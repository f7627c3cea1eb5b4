/*
 * Builds the list of element records that the state and category filters work on, pairing each
 * record with one button from a hand-ordered array, and toggles a button's sprite colour to
 * highlight it. Start fills the list once, and only when enough buttons are assigned. Each record
 * is created directly with its melting and boiling points in degrees Celsius, a broad group, a
 * finer group and a block letter. StateFilter reads the temperature slider and the list from this
 * component and calls HighlightElement for every record on each filter click, so the strings set
 * here must match its literals exactly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PeriodicManager : MonoBehaviour
{
    /// <summary>
    /// StateFilter reads this when a state filter is clicked and passes the value to each record's
    /// GetState as a temperature in degrees Celsius; this class does not read it itself.
    /// </summary>
    public Slider temperatureSlider;
    /// <summary>
    /// Start indexes this directly from 0 to 117, using each index exactly once. Each entry needs a
    /// SpriteRenderer on the same object, otherwise HighlightElement logs an error instead of
    /// changing colour.
    /// </summary>
    public GameObject[] buttons; // 118 buttons for 118 elements

    /// <summary>
    /// Public so StateFilter can iterate it; Start appends without clearing, so any entries already
    /// present stay in front of the records added here.
    /// </summary>
    public List<Element> elements = new List<Element>();

    /// <summary>
    /// Runs once at scene start; filters only see records after this has run.
    /// </summary>
    public void Start()
    {
        // Index 117 is the highest one used below, so with fewer than 118 buttons the whole block
        // is skipped and nothing is added; buttons past index 117 are never touched.
        if (buttons.Length >= 118)  // Make sure there are at least 118 buttons
        {
            // TransitionMetals,b,7,9
            elements.Add(new Element(meltingPointCelsius: 52, boilingPointCelsius: 177, elementButton: buttons[74],  "NonMetal", "NobleGases", "P"));  // Oganesson
            // The first four groups take rising button indices from 74 to 117, and the groups from
            // the one starting at index 73 count down to 0. List position therefore differs from
            // button index, and only the stored button reference links a record to its tile on
            // screen.
            elements.Add(new Element(meltingPointCelsius: 1857, boilingPointCelsius: 2970, elementButton: buttons[75],  "Metal", "TransitionMetals", "D"));  // Rhenium
            elements.Add(new Element(meltingPointCelsius: 2041.4f, boilingPointCelsius: 4098, elementButton: buttons[76],  "Metal", "TransitionMetals", "D"));  // Osmium
            elements.Add(new Element(meltingPointCelsius: 1925, boilingPointCelsius: 4428, elementButton: buttons[77],  "Metal", "TransitionMetals", "D"));  // Iridium
            elements.Add(new Element(meltingPointCelsius: 1768.3f, boilingPointCelsius: 3825, elementButton: buttons[78],  "Metal", "TransitionMetals", "D"));  // Platinum
            elements.Add(new Element(meltingPointCelsius: 1064.18f, boilingPointCelsius: 2970, elementButton: buttons[79],  "Metal", "TransitionMetals", "D"));  // Gold
            // A melting point below zero means a check at 20 °C returns liquid, since 20 ≥ −38.83
            // and 20 < 356.73.
            elements.Add(new Element(meltingPointCelsius: -38.83f, boilingPointCelsius: 356.73f,  elementButton: buttons[80],  "Metal", "TransitionMetals", "D"));  // Mercury
            elements.Add(new Element(meltingPointCelsius: 304,  boilingPointCelsius: 1473,  elementButton: buttons[81],  "Metal", "PostTransitionMetals", "P"));  // Thallium
            elements.Add(new Element(meltingPointCelsius: 327.46f, boilingPointCelsius: 1749, elementButton: buttons[82],  "Metal", "PostTransitionMetals", "P")); // Lead
            elements.Add(new Element(meltingPointCelsius: 271.4f,  boilingPointCelsius: 2022, elementButton: buttons[83], "Metal", "PostTransitionMetals", "P")); // Bismuth
            // Broad group "Metalloid" is what OnMetalloidsClicked matches; OnMetalsClicked's
            // "Metal" does not match it, because the comparison is exact.
            elements.Add(new Element(meltingPointCelsius: 600,  boilingPointCelsius: 1261, elementButton: buttons[84],  "Metalloid", "Metalloids", "P")); // Polonium
            elements.Add(new Element(meltingPointCelsius: 301.59f, boilingPointCelsius: 962,  elementButton: buttons[85],  "NonMetal", "ReactiveNonmetals", "P"));  // Astatine
            // Both points are negative: any temperature of −61.7 or more gives gas, and anything
            // below −71 gives solid.
            elements.Add(new Element(meltingPointCelsius: -71f, boilingPointCelsius: -61.7f, elementButton: buttons[86],  "NonMetal", "NobleGases", "P"));  // Radon
            // Liquid from 39.32 up to 712; at 39 it is still solid, because the solid test is
            // strict less-than.
            elements.Add(new Element(meltingPointCelsius: 39.32f,  boilingPointCelsius: 712,  elementButton: buttons[87],  "Metal", "AlkaliMetals", "S"));  // Francium
            elements.Add(new Element(meltingPointCelsius: 700,  boilingPointCelsius: 1730, elementButton: buttons[88],  "Metal", "AlkalineEarthMetals", "S")); // Radium
            
            // Actinides,f,14,7
            elements.Add(new Element(meltingPointCelsius: 1050, boilingPointCelsius: 3500, elementButton: buttons[89],  "Metal", "Actinides", "F"));  // Actinium
            // Every record in this group shares specificGroup "Actinides" and block "F", so
            // OnActinoidsClicked and the F block filter both highlight all fifteen.
            elements.Add(new Element(meltingPointCelsius: 1750, boilingPointCelsius: 4788, elementButton: buttons[90],  "Metal", "Actinides", "F")); // Thorium
            elements.Add(new Element(meltingPointCelsius: 1597, boilingPointCelsius: 4027, elementButton: buttons[91],  "Metal", "Actinides", "F")); // Protactinium
            elements.Add(new Element(meltingPointCelsius: 1135, boilingPointCelsius: 4131, elementButton: buttons[92],  "Metal", "Actinides", "F")); // Uranium
            elements.Add(new Element(meltingPointCelsius: 1297, boilingPointCelsius: 3233, elementButton: buttons[93],  "Metal", "Actinides", "F")); // Neptunium
            elements.Add(new Element(meltingPointCelsius: 639.4f, boilingPointCelsius: 3228, elementButton: buttons[94],  "Metal", "Actinides", "F")); // Plutonium
            elements.Add(new Element(meltingPointCelsius: 670, boilingPointCelsius: 1627, elementButton: buttons[95],  "Metal", "Actinides", "F")); // Americium
            elements.Add(new Element(meltingPointCelsius: 820, boilingPointCelsius: 1595, elementButton: buttons[96],  "Metal", "Actinides", "F")); // Curium
            elements.Add(new Element(meltingPointCelsius: 865, boilingPointCelsius: 1138, elementButton: buttons[97],  "Metal", "Actinides", "F")); // Berkelium
            // Narrow liquid band from 1050 to 1250: a slider at 1200 reads liquid, and 1250 reads
            // gas because the boiling test is strict.
            elements.Add(new Element(meltingPointCelsius: 1050, boilingPointCelsius: 1250, elementButton: buttons[98], "Metal", "Actinides", "F")); // Californium
            elements.Add(new Element(meltingPointCelsius: 1173, boilingPointCelsius: 1345, elementButton: buttons[99],  "Metal", "Actinides", "F")); // Einsteinium
            elements.Add(new Element(meltingPointCelsius: 1269, boilingPointCelsius: 1371, elementButton: buttons[100],  "Metal", "Actinides", "F")); // Fermium
            elements.Add(new Element(meltingPointCelsius: 1340, boilingPointCelsius: 1950, elementButton: buttons[101],  "Metal", "Actinides", "F")); // Mendelevium
            elements.Add(new Element(meltingPointCelsius: 1610, boilingPointCelsius: 1740, elementButton: buttons[102], "Metal", "Actinides", "F"));  // Nobelium
            elements.Add(new Element(meltingPointCelsius: 1527, boilingPointCelsius: 1845, elementButton: buttons[103], "Metal", "Actinides", "F")); // Lawrencium
            
            //D block
            elements.Add(new Element(meltingPointCelsius: 2573, boilingPointCelsius: float.NaN, elementButton: buttons[104], "Metal", "TransitionMetals", "D"));  // Rutherfordium
            // A float.NaN boiling point makes GetState's liquid test compare against NaN, which is
            // always false. These records read solid below their melting point and gas at or above
            // it, never liquid; e.g. 2600 against 2607 is solid, and 2607 is gas.
            elements.Add(new Element(meltingPointCelsius: 2607, boilingPointCelsius: float.NaN, elementButton: buttons[105], "Metal", "TransitionMetals", "D"));  // Dubnium
            elements.Add(new Element(meltingPointCelsius: 2880, boilingPointCelsius: float.NaN, elementButton: buttons[106], "Metal", "TransitionMetals", "D"));  // Seaborgium
            elements.Add(new Element(meltingPointCelsius: 2430, boilingPointCelsius: float.NaN, elementButton: buttons[107], "Metal", "TransitionMetals", "D"));  // Bohrium
            elements.Add(new Element(meltingPointCelsius: 2270, boilingPointCelsius: float.NaN, elementButton: buttons[108], "Metal", "TransitionMetals", "D"));  // Hassium
            elements.Add(new Element(meltingPointCelsius: 1730, boilingPointCelsius: float.NaN, elementButton: buttons[109], "Metal", "TransitionMetals", "D"));  // Meitnerium
            // The broad group stays "Metal" and the block stays "D", but specificGroup is
            // "PostTransitionMetals". The transition-metal filter therefore skips these three,
            // while the D block filter includes them.
            elements.Add(new Element(meltingPointCelsius: 1400, boilingPointCelsius: float.NaN, elementButton: buttons[110], "Metal", "PostTransitionMetals", "D"));  // Darmstadtium
            elements.Add(new Element(meltingPointCelsius: 1100, boilingPointCelsius: float.NaN, elementButton: buttons[111], "Metal", "PostTransitionMetals", "D"));  // Roentgenium
            elements.Add(new Element(meltingPointCelsius: 700, boilingPointCelsius: float.NaN,  elementButton: buttons[112], "Metal", "PostTransitionMetals", "D"));  // Copernicium
            //p block

            elements.Add(new Element(meltingPointCelsius: 350, boilingPointCelsius: float.NaN,  elementButton: buttons[113], "Metal", "PostTransitionMetals", "P"));  // Nihonium
            elements.Add(new Element(meltingPointCelsius: 400, boilingPointCelsius: float.NaN,  elementButton: buttons[114], "Metal", "PostTransitionMetals", "P"));  // Flerovium
            elements.Add(new Element(meltingPointCelsius: 500, boilingPointCelsius: float.NaN,  elementButton: buttons[115], "Metal", "PostTransitionMetals", "P"));  // Moscovium
            elements.Add(new Element(meltingPointCelsius: 550, boilingPointCelsius: float.NaN,  elementButton: buttons[116], "Metal", "PostTransitionMetals", "P"));  // Livermorium
            // Group "NonMetal", specificGroup "ReactiveNonmetals", block "P"; the NaN boiling
            // point makes it gas from 600 upward.
            elements.Add(new Element(meltingPointCelsius: 600, boilingPointCelsius: float.NaN,  elementButton: buttons[117], "NonMetal", "ReactiveNonmetals", "P"));  // Tennessine
            
            //0 block
            elements.Add(new Element(meltingPointCelsius: -259.16f, boilingPointCelsius: -252.87f, elementButton: buttons[73], "NonMetal", "ReactiveNonmetals", "S")); // Hydrogen
            // With melting −272.2 and boiling −268.93, only temperatures inside that 3.27-degree
            // band read liquid.
            elements.Add(new Element(meltingPointCelsius: -272.2f,  boilingPointCelsius: -268.93f, elementButton: buttons[72], "NonMetal", "NobleGases", "S")); // Helium
            elements.Add(new Element(meltingPointCelsius: 180.5f,   boilingPointCelsius: 1342, elementButton: buttons[71], "Metal", "AlkaliMetals", "S")); // Lithium
            elements.Add(new Element(meltingPointCelsius: 1287,     boilingPointCelsius: 2470, elementButton: buttons[70], "Metal", "AlkalineEarthMetals", "S")); // Beryllium
            elements.Add(new Element(meltingPointCelsius: 2075,     boilingPointCelsius: 4000, elementButton: buttons[69], "Metalloid", "Metalloids", "P")); // Boron
            elements.Add(new Element(meltingPointCelsius: 3550,     boilingPointCelsius: 4827, elementButton: buttons[68], "NonMetal", "ReactiveNonmetals", "P")); // Carbon
            elements.Add(new Element(meltingPointCelsius: -210.1f,  boilingPointCelsius: -195.79f, elementButton: buttons[67], "NonMetal", "ReactiveNonmetals", "P")); // Nitrogen
            elements.Add(new Element(meltingPointCelsius: -218.79f, boilingPointCelsius: -182.96f, elementButton: buttons[66], "NonMetal", "ReactiveNonmetals", "P")); // Oxygen
            elements.Add(new Element(meltingPointCelsius: -219.67f, boilingPointCelsius: -188.12f, elementButton: buttons[65], "NonMetal", "ReactiveNonmetals", "P")); // Fluorine
            elements.Add(new Element(meltingPointCelsius: -248.59f, boilingPointCelsius: -246.08f, elementButton: buttons[64], "NonMetal", "NobleGases", "P")); // Neon
            // Strings are compared with ==, so spelling and case must match StateFilter exactly;
            // "AlkaliMetals" here is what OnAlkaiMetalsClicked passes.
            elements.Add(new Element(meltingPointCelsius: 97.79f,   boilingPointCelsius: 883, elementButton: buttons[63], "Metal", "AlkaliMetals", "S")); // Sodium
            elements.Add(new Element(meltingPointCelsius: 650,      boilingPointCelsius: 1090, elementButton: buttons[62], "Metal", "AlkalineEarthMetals", "S")); // Magnesium
            elements.Add(new Element(meltingPointCelsius: 660.32f,  boilingPointCelsius: 2470, elementButton: buttons[61], "Metal", "PostTransitionMetals", "P")); // Aluminium
            elements.Add(new Element(meltingPointCelsius: 1414,     boilingPointCelsius: 3265, elementButton: buttons[60], "Metalloid", "Metalloids", "P")); // Silicon
            elements.Add(new Element(meltingPointCelsius: 44.15f,   boilingPointCelsius: 280.5f, elementButton: buttons[59], "NonMetal", "ReactiveNonmetals", "P")); // Phosphorus
            elements.Add(new Element(meltingPointCelsius: 115.21f,  boilingPointCelsius: 444.6f, elementButton: buttons[58], "NonMetal", "ReactiveNonmetals", "P")); // Sulfur
            // At 0 it reads gas, since 0 is neither below −101.5 nor below −34.04.
            elements.Add(new Element(meltingPointCelsius: -101.5f,  boilingPointCelsius: -34.04f, elementButton: buttons[57], "NonMetal", "ReactiveNonmetals", "P")); // Chlorine
            elements.Add(new Element(meltingPointCelsius: -189.34f, boilingPointCelsius: -185.85f, elementButton: buttons[56], "NonMetal", "NobleGases", "P")); // Argon
            elements.Add(new Element(meltingPointCelsius: 63.5f,    boilingPointCelsius: 759, elementButton: buttons[55], "Metal", "AlkaliMetals", "S")); // Potassium
            // Index 54 closes the descending run that began at 73; the next group continues from
            // 53.
            elements.Add(new Element(meltingPointCelsius: 842,      boilingPointCelsius: 1484, elementButton: buttons[54], "Metal", "AlkalineEarthMetals", "S")); // Calcium

            //4th row
            elements.Add(new Element(meltingPointCelsius: 1541, boilingPointCelsius: 2836, elementButton: buttons[53], "Metal", "TransitionMetals", "D"));  // Scandium
            // Ten records from here through the Zinc line share "TransitionMetals"/"D"; the entry
            // after them switches to "PostTransitionMetals"/"P".
            elements.Add(new Element(meltingPointCelsius: 1668, boilingPointCelsius: 3287, elementButton: buttons[52], "Metal", "TransitionMetals", "D")); // Titanium
            elements.Add(new Element(meltingPointCelsius: 1910, boilingPointCelsius: 3407, elementButton: buttons[51], "Metal", "TransitionMetals", "D")); // Vanadium
            elements.Add(new Element(meltingPointCelsius: 1907, boilingPointCelsius: 2671, elementButton: buttons[50], "Metal", "TransitionMetals", "D")); // Chromium
            elements.Add(new Element(meltingPointCelsius: 1246, boilingPointCelsius: 2061, elementButton: buttons[49], "Metal", "TransitionMetals", "D")); // Manganese
            elements.Add(new Element(meltingPointCelsius: 1538, boilingPointCelsius: 2862, elementButton: buttons[48], "Metal", "TransitionMetals", "D")); // Iron
            elements.Add(new Element(meltingPointCelsius: 1495, boilingPointCelsius: 2927, elementButton: buttons[47], "Metal", "TransitionMetals", "D")); // Cobalt
            elements.Add(new Element(meltingPointCelsius: 1455, boilingPointCelsius: 2730, elementButton: buttons[46], "Metal", "TransitionMetals", "D")); // Nickel
            elements.Add(new Element(meltingPointCelsius: 1084.62f, boilingPointCelsius: 2562, elementButton: buttons[45], "Metal", "TransitionMetals", "D")); // Copper
            elements.Add(new Element(meltingPointCelsius: 419.53f,  boilingPointCelsius: 907, elementButton: buttons[44], "Metal", "TransitionMetals", "D")); // Zinc
            // Melting 29.76 means a slider at 30 reads liquid and one at 29 reads solid.
            elements.Add(new Element(meltingPointCelsius: 29.76f,   boilingPointCelsius: 2400, elementButton: buttons[43], "Metal", "PostTransitionMetals", "P")); // Gallium
            elements.Add(new Element(meltingPointCelsius: 938.25f,  boilingPointCelsius: 2833, elementButton: buttons[42], "Metalloid", "Metalloids", "P")); // Germanium
            // As with the heavy entries, the NaN boiling point means solid below 817 and gas from
            // 817 up, with no liquid range.
            elements.Add(new Element(meltingPointCelsius: 817,      boilingPointCelsius: float.NaN, elementButton: buttons[41], "Metalloid", "Metalloids", "P")); // Arsenic
            elements.Add(new Element(meltingPointCelsius: 221,      boilingPointCelsius: 685, elementButton: buttons[40], "NonMetal", "ReactiveNonmetals", "P")); // Selenium
            // At 25 it reads liquid, since 25 ≥ −7.2 and 25 < 58.8.
            elements.Add(new Element(meltingPointCelsius: -7.2f,    boilingPointCelsius: 58.8f, elementButton: buttons[39], "NonMetal", "ReactiveNonmetals", "P")); // Bromine
            elements.Add(new Element(meltingPointCelsius: -157.36f, boilingPointCelsius: -153.22f, elementButton: buttons[38], "NonMetal", "NobleGases", "P")); // Krypton
            elements.Add(new Element(meltingPointCelsius: 39.31f,   boilingPointCelsius: 688, elementButton: buttons[37], "Metal", "AlkaliMetals", "S")); // Rubidium
            elements.Add(new Element(meltingPointCelsius: 777,      boilingPointCelsius: 1382, elementButton: buttons[36], "Metal", "AlkalineEarthMetals", "S")); // Strontium

            //5th row 39-54
            elements.Add(new Element(meltingPointCelsius: 1526, boilingPointCelsius: 3336, elementButton: buttons[35], "Metal", "TransitionMetals", "D"));  // Y - Yttrium
            // This row runs down the button array from 35 to 18, and the same descending pattern
            // continues through the next group to index 0.
            elements.Add(new Element(meltingPointCelsius: 1855, boilingPointCelsius: 4409, elementButton: buttons[34], "Metal", "TransitionMetals", "D")); // Zr - Zirconium
            elements.Add(new Element(meltingPointCelsius: 2477, boilingPointCelsius: 4744, elementButton: buttons[33], "Metal", "TransitionMetals", "D")); // Nb - Niobium
            elements.Add(new Element(meltingPointCelsius: 2623, boilingPointCelsius: 4639, elementButton: buttons[32], "Metal", "TransitionMetals", "D")); // Mo - Molybdenum
            elements.Add(new Element(meltingPointCelsius: 2157, boilingPointCelsius: 4265, elementButton: buttons[31], "Metal", "TransitionMetals", "D")); // Tc - Technetium
            elements.Add(new Element(meltingPointCelsius: 2334, boilingPointCelsius: 4150, elementButton: buttons[30], "Metal", "TransitionMetals", "D")); // Ru - Ruthenium
            elements.Add(new Element(meltingPointCelsius: 1964, boilingPointCelsius: 3695, elementButton: buttons[29], "Metal", "TransitionMetals", "D")); // Rh - Rhodium
            elements.Add(new Element(meltingPointCelsius: 1554.9f, boilingPointCelsius: 2963, elementButton: buttons[28], "Metal", "TransitionMetals", "D")); // Pd - Palladium
            elements.Add(new Element(meltingPointCelsius: 961.78f, boilingPointCelsius: 2162, elementButton: buttons[27], "Metal", "TransitionMetals", "D")); // Ag - Silver
            elements.Add(new Element(meltingPointCelsius: 321.07f, boilingPointCelsius: 767, elementButton: buttons[26], "Metal", "TransitionMetals", "D")); // Cd - Cadmium
            elements.Add(new Element(meltingPointCelsius: 156.6f, boilingPointCelsius: 2072, elementButton: buttons[25], "Metal", "PostTransitionMetals", "P")); // In - Indium
            elements.Add(new Element(meltingPointCelsius: 231.93f, boilingPointCelsius: 2602, elementButton: buttons[24], "Metal", "PostTransitionMetals", "P")); // Sn - Tin
            elements.Add(new Element(meltingPointCelsius: 630.63f, boilingPointCelsius: 1587, elementButton: buttons[23], "Metalloid", "Metalloids", "P")); // Sb - Antimony
            elements.Add(new Element(meltingPointCelsius: 449.51f, boilingPointCelsius: 858, elementButton: buttons[22], "NonMetal", "ReactiveNonmetals", "P")); // Te - Tellurium
            elements.Add(new Element(meltingPointCelsius: 113.7f, boilingPointCelsius: 184.3f, elementButton: buttons[21], "NonMetal", "ReactiveNonmetals", "P")); // I - Iodine
            elements.Add(new Element(meltingPointCelsius: -111.75f, boilingPointCelsius: -108.12f, elementButton: buttons[20], "NonMetal", "NobleGases", "P")); // Xe - Xenon
            // At exactly 28.44 the state is liquid, because the solid test is strict and the
            // liquid test includes the melting point.
            elements.Add(new Element(meltingPointCelsius: 28.44f, boilingPointCelsius: 671, elementButton: buttons[19], "Metal", "AlkaliMetals", "S")); // Cs - Cesium
            elements.Add(new Element(meltingPointCelsius: 727, boilingPointCelsius: 1897, elementButton: buttons[18], "Metal", "AlkalineEarthMetals", "S")); // Ba - Barium

            //4F series
            elements.Add(new Element(meltingPointCelsius: 920, boilingPointCelsius: 3464, elementButton: buttons[17], "Metal", "Lanthanides", "F")); // La - Lanthanum
            // Fifteen records on buttons 17 to 3 share "Lanthanides"/"F"; together with the
            // fifteen actinides they make up the 30 records the F block filter highlights.
            elements.Add(new Element(meltingPointCelsius: 799, boilingPointCelsius: 3443, elementButton: buttons[16], "Metal", "Lanthanides", "F")); // Ce - Cerium
            elements.Add(new Element(meltingPointCelsius: 931, boilingPointCelsius: 3520, elementButton: buttons[15], "Metal", "Lanthanides", "F")); // Pr - Praseodymium
            elements.Add(new Element(meltingPointCelsius: 1024, boilingPointCelsius: 3074, elementButton: buttons[14], "Metal", "Lanthanides", "F")); // Nd - Neodymium
            elements.Add(new Element(meltingPointCelsius: 1042, boilingPointCelsius: 3000, elementButton: buttons[13], "Metal", "Lanthanides", "F")); // Pm - Promethium
            elements.Add(new Element(meltingPointCelsius: 1072, boilingPointCelsius: 1900, elementButton: buttons[12], "Metal", "Lanthanides", "F")); // Sm - Samarium
            elements.Add(new Element(meltingPointCelsius: 826, boilingPointCelsius: 1529, elementButton: buttons[11], "Metal", "Lanthanides", "F")); // Eu - Europium
            elements.Add(new Element(meltingPointCelsius: 1313, boilingPointCelsius: 3273, elementButton: buttons[10], "Metal", "Lanthanides", "F")); // Gd - Gadolinium
            elements.Add(new Element(meltingPointCelsius: 1345, boilingPointCelsius: 3123, elementButton: buttons[9], "Metal", "Lanthanides", "F")); // Tb - Terbium
            elements.Add(new Element(meltingPointCelsius: 1412, boilingPointCelsius: 2222, elementButton: buttons[8], "Metal", "Lanthanides", "F")); // Dy - Dysprosium
            elements.Add(new Element(meltingPointCelsius: 1461, boilingPointCelsius: 2567, elementButton: buttons[7], "Metal", "Lanthanides", "F")); // Ho - Holmium
            elements.Add(new Element(meltingPointCelsius: 818, boilingPointCelsius: 1469, elementButton: buttons[6], "Metal", "Lanthanides", "F")); // Er - Erbium
            elements.Add(new Element(meltingPointCelsius: 826, boilingPointCelsius: 1597, elementButton: buttons[5], "Metal", "Lanthanides", "F")); // Tm - Thulium
            elements.Add(new Element(meltingPointCelsius: 826, boilingPointCelsius: 1656, elementButton: buttons[4], "Metal", "Lanthanides", "F")); // Yb - Ytterbium
            elements.Add(new Element(meltingPointCelsius: 929, boilingPointCelsius: 3190, elementButton: buttons[3], "Metal", "Lanthanides", "F")); // Lu - Lutetium
            // The last three records use buttons 2, 1 and 0 and return to "TransitionMetals"/"D"
            // inside this group.
            elements.Add(new Element(meltingPointCelsius: 2233, boilingPointCelsius: 4603, elementButton: buttons[2], "Metal", "TransitionMetals", "D"));  // Hf - Hafnium
            elements.Add(new Element(meltingPointCelsius: 3017, boilingPointCelsius: 5458, elementButton: buttons[1], "Metal", "TransitionMetals", "D")); // Ta - Tantalum
            // Final Add; a Start that passed the count check has now appended exactly 118 records,
            // one per button index from 0 to 117.
            elements.Add(new Element(meltingPointCelsius: 3422, boilingPointCelsius: 5930, elementButton: buttons[0], "Metal", "TransitionMetals", "D")); // W - Tungsten
        }
    }

    /// <summary>
    /// Toggles rather than sets: a sprite already showing highlightColor gets defaultColor,
    /// otherwise it gets highlightColor. StateFilter passes gray/black for matches and black/black
    /// for the rest. A match therefore goes from black to gray, a second click of the same filter
    /// turns it back to black, and non-matches always end black. The element argument must not be
    /// null; only its button is checked.
    /// </summary>
    public void HighlightElement(Element element, Color highlightColor, Color defaultColor)
    {
        // Ensure the element and its elementButton are valid
        if (element.elementButton != null)
        {
            // Get the SpriteRenderer component from the parent GameObject
            SpriteRenderer spriteRenderer = element.elementButton.GetComponent<SpriteRenderer>();

            // Ensure the SpriteRenderer is valid
            if (spriteRenderer != null)
            {
                // Check the current color to toggle back and forth
                if (spriteRenderer.color == highlightColor)
                {
                    spriteRenderer.color = defaultColor;  // Set back to default color
                }
                else
                {
                    spriteRenderer.color = highlightColor;  // Highlight the element
                }
            }
            else
            {
                // This logs once per call, so a filter click logs one line for every record whose
                // button lacks a SpriteRenderer.
                Debug.LogError("SpriteRenderer component is missing on the elementButton for " + element);
            }
        }
        else
        {
            // Unity's == override also treats a destroyed button as null, so such a record lands
            // here and its colour is left alone.
            Debug.LogError("elementButton is not assigned for " + element);
        }
    }
}
