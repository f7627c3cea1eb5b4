/*
 * Downloads a CSV from csvUrl once at start and parses it into a private, inspector-visible list
 * of GoogleDriveElement records, logging the count when done. Lines after the header need at least
 * 17 comma-separated fields. String fields are trimmed and numbers are parsed strictly, so any bad
 * numeric field throws and the whole row is logged and skipped. It exposes neither an event nor a
 * public list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Globalization;

namespace Chemistry
{
    [System.Serializable]
    public class GoogleDriveElement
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
    public class ElementDataLoaderFromGoogleDrive : MonoBehaviour
    {
        [Header("Paste your Google Drive direct download link here")]
        [Tooltip("Format: https://drive.google.com/uc?export=download&id=YOUR_FILE_ID")]
        public string csvUrl;
        [Header("Parsed Element List")]
        [SerializeField] private List<GoogleDriveElement> elements = new List<GoogleDriveElement>();
        void Start()
        {
            StartCoroutine(LoadCSVFromWeb());
        }

        IEnumerator LoadCSVFromWeb()
        {
            UnityWebRequest www = UnityWebRequest.Get(csvUrl);
            // Suspends the coroutine until the response arrives. The parsing below runs on a later
            // frame.
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to download CSV: " + www.error);
                // A failed request is logged and adds nothing to the list.
                yield break;
            }

            string[] lines = www.downloadHandler.text.Split('\n');
            // A trailing newline leaves an empty final entry, which fails the field-count check
            // below.
            for (int i = 1; i < lines.Length; i++) // Skip header
            {
                string[] data = lines[i].Split(',');

                if (data.Length >= 17)
                {
                    try
                    {
                        GoogleDriveElement element = new GoogleDriveElement();
                        element.Name = data[0].Trim();
                        // Numeric fields are not trimmed, but the default number styles allow
                        // leading and trailing white space, so " 12\r" still parses as 12.
                        element.AtomicNumber = float.Parse(data[1], CultureInfo.InvariantCulture);
                        element.MassNumber = float.Parse(data[2], CultureInfo.InvariantCulture);
                        element.ElectronNumber = int.Parse(data[3]);
                        element.ProtonNumber = int.Parse(data[4]);
                        element.NeutronNumber = int.Parse(data[5]);
                        element.Group = data[6].Trim();
                        element.Block = data[7].Trim();
                        element.MeltingPointCelsius = float.Parse(data[8], CultureInfo.InvariantCulture);
                        element.boilingPointCelsius = float.Parse(data[9], CultureInfo.InvariantCulture);
                        element.EnergyLevel = float.Parse(data[10], CultureInfo.InvariantCulture);
                        element.ElectroNegativity_KJperMol = float.Parse(data[11], CultureInfo.InvariantCulture);
                        element.ElectronAffinity_KJperMol = float.Parse(data[12], CultureInfo.InvariantCulture);
                        element.IonizationEnergy_KJperMol = float.Parse(data[13], CultureInfo.InvariantCulture);
                        element.AtomicRadius = float.Parse(data[14], CultureInfo.InvariantCulture);
                        element.StandardState = data[15].Trim();
                        element.SpecificGroup = data[16].Trim();

                        elements.Add(element);
                    }
                    catch
                    {
                        Debug.LogWarning($"Error parsing line {i + 1}: {lines[i]}");
                    }
                }
            }

            // Runs only after a successful download. For example, 118 data rows with one bad row
            // give a count of 117, plus any entries that were already in the list.
            Debug.Log($"Loaded {elements.Count} elements from CSV.");
        }
        void Update()
        {

        }
    }
}
