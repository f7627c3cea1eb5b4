/*
 * Holds the list of per-element assets that ElementCompond searches and the downloader refills.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ElementsCompoundsData", menuName = "ScriptableObjects/ElementsCompoundsData", order = 2)]
public class ElementsCompoundsData : ScriptableObject
{
    public List<ElementsData> elements;
}
