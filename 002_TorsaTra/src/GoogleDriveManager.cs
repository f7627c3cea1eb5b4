/*
 * Downloads a JSON document once at start-up and replaces the contents of the referenced
 * ElementsCompoundsData with it. The coroutine waits on the web request.
 * UpdateElementsCompoundsData then parses the text with JsonUtility into the serializable mirror
 * classes below and builds a fresh ElementsData instance per entry. If the request fails, the
 * existing data is left untouched and an error is logged.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class GoogleDriveManager : MonoBehaviour
{
    public ElementsCompoundsData elementCompoundData; // Reference to the ScriptableObject

    private const string googleDriveUrl = "https://elements-data.example/compounds.json";
    void Start()
    {
        StartCoroutine(DownloadJsonData());
    }

    IEnumerator DownloadJsonData()
    {
        UnityWebRequest www = UnityWebRequest.Get(googleDriveUrl);
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            string jsonData = www.downloadHandler.text;
            Debug.Log("Downloaded JSON: " + jsonData);
            UpdateElementsCompoundsData(jsonData);
        }
        else
        {
            Debug.LogError("Error downloading JSON: " + www.error);
        }
    }

    void UpdateElementsCompoundsData(string jsonData)
    {

        ElementsCompoundsJsonData parsedData = JsonUtility.FromJson<ElementsCompoundsJsonData>(jsonData);


        // Cleared before filling, so the asset ends up holding only downloaded entries. Lookups
        // made before the download finishes see the old list.
        elementCompoundData.elements.Clear();


        foreach (var element in parsedData.elements)
        {
            ElementsData newElement = ScriptableObject.CreateInstance<ElementsData>();
            newElement.elementSymbol = element.elementSymbol;
            newElement.compounds = new System.Collections.Generic.List<string>(element.compounds);
            elementCompoundData.elements.Add(newElement);
        }

        Debug.Log("ElementsCompoundsData has been updated.");
    }
}

/// <summary>
/// Field names here must match the JSON keys, because JsonUtility maps fields by name.
/// </summary>
[System.Serializable]
public class ElementJsonData
{
    public string elementSymbol;
    public System.Collections.Generic.List<string> compounds;
}

[System.Serializable]
public class ElementsCompoundsJsonData
{
    public System.Collections.Generic.List<ElementJsonData> elements;
}
