/*
 * Downloads element data as CSV from csvUrl, parses it into PropertiesData records and reports
 * completion through the static OnDataLoaded event. Start begins the download coroutine. When the
 * request succeeds, the list is cleared, each line after the header with at least 17
 * comma-separated fields becomes a record, and the event fires so that subscribers such as
 * ElementProperties can copy their values. Numbers that will not parse fall back to 0 instead of
 * dropping the row. ManualDataLoadInvoker raises the event again when data is already present and
 * downloads otherwise.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.Globalization;

namespace Chemistry
{
    [Serializable]
    public class PropertiesData
    {
        public string Name;
        public float AtomicNumber;
        public float AtomicMass;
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

    public class ElementDataLoader : MonoBehaviour
    {
        public string csvUrl;

        public List<PropertiesData> elements = new List<PropertiesData>();

        /// <summary>
        /// Static, so listeners subscribe without a loader reference. It fires after every
        /// successful download, even one that yields no rows, and never after a failed one.
        /// </summary>
        public static Action OnDataLoaded;


        void Start()
        {
            StartCoroutine(LoadCSVFromWeb());
        }

        public void ManualDataLoadInvoker()
        {
            // With data already present, subscribers that missed the first event are refreshed
            // without a new download.
            if (elements.Count > 0)
            {
                OnDataLoaded?.Invoke();
            }
            else StartCoroutine(LoadCSVFromWeb()); ;
        }

     
        IEnumerator LoadCSVFromWeb()
        {
            UnityWebRequest www = UnityWebRequest.Get(csvUrl);
            // Yielding suspends the coroutine until the request finishes, so the code below runs
            // on a later frame.
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to download CSV: " + www.error);
                // On failure, elements keeps its previous contents and no event is raised.
                yield break;
            }

            // The list is cleared only after a successful download, so a reload replaces the rows
            // instead of appending to them.
            elements.Clear();

            string[] lines = www.downloadHandler.text.Split('\n');
            for (int i = 1; i < lines.Length; i++)
            {
                string[] data = lines[i].Split(',');

                if (data.Length >= 17)
                {
                    try
                    {
                        PropertiesData element = new PropertiesData();
                        // Trim removes surrounding white space from each string field, including
                        // the '\r' that a CRLF line leaves at its end.
                        element.Name = data[0].Trim();
                        element.AtomicNumber = TryParseFloat(data[1]);
                        element.AtomicMass = TryParseFloat(data[2]);
                        element.ElectronNumber = TryParseInt(data[3]);
                        element.ProtonNumber = TryParseInt(data[4]);
                        element.NeutronNumber = TryParseInt(data[5]);
                        element.Group = data[6].Trim();
                        element.Block = data[7].Trim();
                        element.MeltingPointCelsius = TryParseFloat(data[8]);
                        element.boilingPointCelsius = TryParseFloat(data[9]);
                        element.EnergyLevel = TryParseFloat(data[10]);
                        element.ElectroNegativity_KJperMol = TryParseFloat(data[11]);
                        element.ElectronAffinity_KJperMol = TryParseFloat(data[12]);
                        element.IonizationEnergy_KJperMol = TryParseFloat(data[13]);
                        element.AtomicRadius = TryParseFloat(data[14]);
                        element.StandardState = data[15].Trim();
                        element.SpecificGroup = data[16].Trim();

                        elements.Add(element);
                    }
                    catch (System.Exception e)
                    {
                        // The field parsers return fallbacks instead of throwing on bad text, so a
                        // row reaches this point only on some other exception. That row is skipped
                        // and the loop goes on.
                        Debug.LogWarning($"Line {i + 1} failed: {lines[i]}\n{e.Message}");
                    }
                }
            }

            OnDataLoaded?.Invoke();
        }

        /// <summary>
        /// Uses the invariant culture; a value that will not parse becomes the fallback, e.g. "n/a"
        /// gives 0.
        /// </summary>
        private float TryParseFloat(string input, float fallback = 0f)
        {
            if (float.TryParse(input.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float result))
                return result;
            return fallback;
        }

        /// <summary>
        /// Uses the current culture with default integer styles. For example, "12.0" and "" both
        /// give the fallback 0.
        /// </summary>
        private int TryParseInt(string input, int fallback = 0)
        {
            if (int.TryParse(input.Trim(), out int result))
                return result;
            return fallback;
        }



    }
}
