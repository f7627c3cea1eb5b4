/*
 * Scene controller for the resistor-combination section: it holds definition texts, exposes the
 * three subsection components to other scripts, and edits MultiplePointsLineRenderar point lists
 * in place through the list GetCurrentList returns.
 */
using UnityEngine;
using Utilities;
public class Sec10CombinationofResistorsController : MonoBehaviour {

    [Header("Definitions")]
    public string definition;
    public string defSeriesResistor;
    public string defParallelResistor;
    public string defEquivalantResistance;

    [Header("SubSection's Class Ref")]
    [SerializeField] SeriesConnectionsOfResistors seriesConnectionsOfResistors;
    [SerializeField] ParallelConnectionsOfResistors parallelConnectionsOfResistors;
    [SerializeField] ParallelSeriesCombinationResistorController parallelSeriesCombinationResistorController;

    public SeriesConnectionsOfResistors SeriesConnectionsOfResistors => seriesConnectionsOfResistors;
    public ParallelConnectionsOfResistors ParallelConnectionsOfResistors => parallelConnectionsOfResistors;

    public ParallelSeriesCombinationResistorController ParallelSeriesCombinationResistorController => parallelSeriesCombinationResistorController;

    /// <summary>
    /// Appends newPoint. When isUniqe is true, a point already in the list is skipped; otherwise
    /// duplicates are allowed.
    /// </summary>
    public void AddPoints(MultiplePointsLineRenderar capacitor, Transform newPoint, bool isUniqe = false) {
        var currentList = capacitor.GetCurrentList();
        if (currentList.Contains(newPoint) & isUniqe) {
            return;
        }
        currentList.Add(newPoint);
    }

    /// <summary>
    /// Overwrites the last point, so the list needs at least one entry or index -1 throws.
    /// </summary>
    public void ReplacePoints(MultiplePointsLineRenderar capacitor, Transform newPoint) {
        var currentList = capacitor.GetCurrentList();
        currentList[currentList.Count - 1] = newPoint;
    }

    /// <summary>
    /// Keeps only the first removeID points. The first pass removes the tail and later passes find
    /// nothing to remove. A removeID of 0 skips the loop, and a removeID above the count throws.
    /// </summary>
    public void RemoverAfter(MultiplePointsLineRenderar capacitor, int removeID) {
        var currentList = capacitor.GetCurrentList();
        for (int i = 0; i < removeID; i++) {
            currentList.RemoveRange(removeID, currentList.Count - removeID);
        }
    }

}
