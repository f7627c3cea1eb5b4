/*
 * A Formula-based capacitance section holding definition texts and the four capacitor
 * sub-controllers. Its helpers edit the point list that a MultiplePointsLineRenderar returns from
 * GetCurrentList, to extend, retarget or cut a wire's path.
 */
using System.Collections.Generic;
using UnityEngine;
using Utilities;

public class Sec7ConductorCapacitanceController : TelriRix.UI.Formula<CapacitanceSolveType>
{
    [Header("Definitions")]
    public string definition;
    public string defCapacitor;
    public string defCapacitance;
    public string defParallelPlateCapacitor;
    public string defSeriesCapacitor;
    public string defParallelCombination;
    public string defEquivalantCapacitance;

    [Header("SubSection's Class Ref")]
    [SerializeField]
    private ParallelPlateCapacitorController parallelPlateCapacitorController;
    [SerializeField]
    private SeriesCapacitorConnectionController seriesCapacitorConnectionController;
    [SerializeField]
    private ParallelCapacitorConnectionController parallelCapacitorConnectionController;
    [SerializeField]
    private ParallelSeriesCombinationCapacitorController parallelSeriesCombinationCapacitorController;

    public ParallelPlateCapacitorController ParallelPlateCapacitorController => parallelPlateCapacitorController;
    public SeriesCapacitorConnectionController SeriesCapacitorConnectionController => seriesCapacitorConnectionController;
    public ParallelCapacitorConnectionController ParallelCapacitorConnectionController => parallelCapacitorConnectionController;
    public ParallelSeriesCombinationCapacitorController ParallelSeriesCombinationCapacitorController => parallelSeriesCombinationCapacitorController;

    /// <summary>
    /// With isUniqe true, a Transform already in the list is skipped; with false, it can be added
    /// again.
    /// </summary>
    public void AddPoints(MultiplePointsLineRenderar capacitor, Transform newPoint, bool isUniqe)
    {
        List<Transform> capList = capacitor.GetCurrentList();
        if(capList.Contains(newPoint) && isUniqe)
        {
            return;
        }
        capList.Add(newPoint);
    }

    /// <summary>
    /// Overwrites the last point. The list must not be empty, or indexing at -1 throws.
    /// </summary>
    public void ReplacePoints(MultiplePointsLineRenderar capacitor, Transform newPoint)
    {
        List<Transform> capList = capacitor.GetCurrentList();
        capList[capList.Count - 1] = newPoint;
    }

    /// <summary>
    /// For a removeID from 1 up to the count, keeps only the first removeID points: the first pass
    /// cuts the rest and later passes remove nothing. A removeID larger than the count makes
    /// RemoveRange throw.
    /// </summary>
    public void RemoverAfter(MultiplePointsLineRenderar capacitor, int removeID)
    {
        List<Transform> capList = capacitor.GetCurrentList();
        for(int i = 0; i < removeID; i++)
        {
            capList.RemoveRange(removeID, capList.Count - removeID);
        }
    }
}
