/*
 * Parses a CSV text asset into a list of myElementsFromSavedData records once, in Start. The first
 * line is treated as a header. Each later line is split on commas and used only if it has at least
 * 17 fields. Those fields are mapped by position into a record, with column 15 holding the
 * standard state and column 16 the specific group. A row with a numeric field that fails to parse
 * is logged and skipped, so elements holds only fully parsed rows, in file order.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

namespace Chemistry
{
    /// <summary>
    /// Serializable so the list can be seen in the inspector. The field order here differs from the
    /// CSV column order that Start uses.
    /// </summary>
    [System.Serializable]
    public class myElementsFromSavedData
    {
        public string Name;
        public float AtomicNumber;
        public float MassNumber;
        public int ElectronNumber;
        public int ProtonNumber;
        public int NeutronNumber;
        public string Group;
        public string StandardState; // "gas", "liquid", "solid"
        public string Block;
        public float MeltingPointCelsius;
        public float boilingPointCelsius;
        public float EnergyLevel;
        public float ElectroNegativity_KJperMol;
        public float ElectronAffinity_KJperMol;
        public float IonizationEnergy_KJperMol;
        public float AtomicRadius;
        public string SpecificGroup;
    }
    public class ElementDataFromSavedFile : MonoBehaviour
    {
        public TextAsset csvFile;

        public List<myElementsFromSavedData> elements = new List<myElementsFromSavedData>();

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            // A trailing newline leaves an empty last entry, which fails the field-count check and
            // is dropped.
            string[] lines = csvFile.text.Split('\n');

            for (int i = 1; i < lines.Length; i++) // Skip header
            {
                string[] data = lines[i].Split(',');

                // Only the first 17 fields are read. Shorter rows, such as blank lines, are
                // skipped without a warning.
                if (data.Length >= 17)
                {
                    try
                    {
                        myElementsFromSavedData element = new myElementsFromSavedData();
                        element.Name = data[0];
                        // float.Parse uses the invariant culture, so the file's dotted decimals read
                        // the same on decimal-comma systems.
                        element.AtomicNumber = float.Parse(data[1], CultureInfo.InvariantCulture);
                        element.MassNumber = float.Parse(data[2], CultureInfo.InvariantCulture);
                        // int.Parse uses the current culture and rejects decimals, so a value like
                        // "30.0" throws and sends the whole row to the catch.
                        element.ElectronNumber = int.Parse(data[3]);
                        element.ProtonNumber = int.Parse(data[4]);
                        element.NeutronNumber = int.Parse(data[5]);
                        element.Group = data[6];
                        element.Block = data[7];
                        element.MeltingPointCelsius = float.Parse(data[8], CultureInfo.InvariantCulture);
                        element.boilingPointCelsius = float.Parse(data[9], CultureInfo.InvariantCulture);
                        element.EnergyLevel = float.Parse(data[10], CultureInfo.InvariantCulture);
                        element.ElectroNegativity_KJperMol = float.Parse(data[11], CultureInfo.InvariantCulture);
                        element.ElectronAffinity_KJperMol = float.Parse(data[12], CultureInfo.InvariantCulture);
                        element.IonizationEnergy_KJperMol = float.Parse(data[13], CultureInfo.InvariantCulture);
                        element.AtomicRadius = float.Parse(data[14], CultureInfo.InvariantCulture);
                        element.StandardState = data[15];
                        element.SpecificGroup = data[16];

                        elements.Add(element);
                    }
                    catch
                    {
                        Debug.LogWarning(string.Format("Error parsing line {0}: {1}", i + 1, lines[i]));
                    }
                }
            }
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
