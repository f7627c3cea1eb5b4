/*
 * Adds and removes capacitors in a series branch and a parallel branch, and reshapes the drawn
 * wires to match. Each branch keeps a count of its active capacitors, seeded in Start from the
 * scene. AddDiscardCapacitors applies a signed change, clamps the count to the list size, shows
 * the first count entries and hides the rest. The last shown capacitor and the one before it
 * become current and previous. A switch on the new count then passes wire lines, points and
 * capacitor legs to the section controller's ReplacePoints, AddPoints and RemoverAfter; counts
 * above three rewire nothing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utilities;

public class ParallelSeriesCombinationCapacitorController : MonoBehaviour
{
    [SerializeField] List<CapacitorsController> capacitorsSeries;
    [SerializeField] List<CapacitorsController> capacitorsParallel;
    [SerializeField] MultiplePointsLineRenderar[] capacitorLines;
    [SerializeField] Transform[] points;
    /// <summary>
    /// Recomputed on each change and read only inside the switch cases.
    /// </summary>
    [SerializeField] CapacitorsController currentCapacitor;
    [SerializeField] CapacitorsController previousCapacitor;
    int activeCountSeries;
    int activeCountParallel;
    [SerializeField] Sec7ConductorCapacitanceController sec7ConductorCapacitanceController;

    private void Start()
    {
        // Null and hidden entries are not counted, so the first change starts from the scene's
        // setup.
        activeCountSeries = capacitorsSeries.Count(c => c != null && c.gameObject.activeSelf);
        activeCountParallel = capacitorsParallel.Count(c => c != null && c.gameObject.activeSelf);
    }

    /// <summary>
    /// numberOfCapacitors is a signed step (+1 adds, −1 removes); returns the branch's new count,
    /// or 0 when its list is null or empty.
    /// </summary>
    public int AddDiscardCapacitors(int numberOfCapacitors, bool isSeries)
    {
        if (isSeries)
        {
            if (capacitorsSeries == null || capacitorsSeries.Count == 0) return 0;
            SeriesCapacitors(numberOfCapacitors);
            return activeCountSeries;
        }
        else
        {
            if (capacitorsParallel == null || capacitorsParallel.Count == 0) return 0;
            ParallelCapacitors(numberOfCapacitors);
            return activeCountParallel;
        }
    }

    private void SeriesCapacitors(int numberOfCapacitors)
    {
        activeCountSeries += numberOfCapacitors;
        // Keeps the count within 0..list size; e.g. with 3 entries, adding 2 to 2 gives 3, and
        // removing 5 gives 0.
        activeCountSeries = Mathf.Clamp(activeCountSeries, 0, capacitorsSeries.Count);
        for (int i = 0; i < capacitorsSeries.Count; i++)
        {
            if (capacitorsSeries[i] != null)
            {
                // Shows entries below the count, so capacitors appear and vanish in list order
                // from the end.
                capacitorsSeries[i].gameObject.SetActive(i < activeCountSeries);
                // Same value on every pass: the entry at count−1, or null at count 0.
                currentCapacitor = (activeCountSeries - 1) < 0 ? null : capacitorsSeries[activeCountSeries - 1];
            }
        }
        // IndexOf(null) is −1, so with zero or one capacitor previous is null; cases 2 and 3 use
        // it.
        previousCapacitor = (capacitorsSeries.IndexOf(currentCapacitor) - 1) < 0 ? null : capacitorsSeries[capacitorsSeries.IndexOf(currentCapacitor) - 1];

        // Keys on the resulting count, not the step, so each case wires for that count.
        switch (activeCountSeries)
        {
            case 0:
                sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[0], capacitorLines[2].transform);
                sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[2], points[0]);
                break;
            case 1:
                sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[0], currentCapacitor.capacitorLeftLeg.transform);
                sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[2], currentCapacitor.capacitorRightLeg.transform);
                // Drops the joint to a second capacitor that was just taken out (case 2 keeps four points, the fourth that joint).
                sec7ConductorCapacitanceController.RemoverAfter(currentCapacitor.capacitorRightLeg, Mathf.Min(3, currentCapacitor.capacitorRightLeg.GetCurrentList().Count));
                break;
            case 2:
                sec7ConductorCapacitanceController.AddPoints(previousCapacitor.capacitorRightLeg, currentCapacitor.capacitorLeftLeg.transform, false);
                sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[2], currentCapacitor.capacitorRightLeg.transform);
                sec7ConductorCapacitanceController.RemoverAfter(previousCapacitor.capacitorRightLeg, 4);
                break;
            case 3:
                sec7ConductorCapacitanceController.AddPoints(previousCapacitor.capacitorRightLeg, currentCapacitor.capacitorLeftLeg.transform, false);
                sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[2], currentCapacitor.capacitorRightLeg.transform);
                sec7ConductorCapacitanceController.RemoverAfter(previousCapacitor.capacitorRightLeg, 4);
                break;
        }
    }

    private void ParallelCapacitors(int numberOfCapacitors)
    {
        activeCountParallel += numberOfCapacitors;
        activeCountParallel = Mathf.Clamp(activeCountParallel, 0, capacitorsParallel.Count);
        for (int i = 0; i < capacitorsParallel.Count; i++)
        {
            if (capacitorsParallel[i] != null)
            {
                capacitorsParallel[i].gameObject.SetActive(i < activeCountParallel);
                currentCapacitor = (activeCountParallel - 1) < 0 ? null : capacitorsParallel[activeCountParallel - 1];
            }
        }
        previousCapacitor = (capacitorsParallel.IndexOf(currentCapacitor) - 1) < 0 ? null : capacitorsParallel[capacitorsParallel.IndexOf(currentCapacitor) - 1];


        switch (activeCountParallel)
        {
            case 0:
                sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[1], capacitorLines[3].transform);
                sec7ConductorCapacitanceController.RemoverAfter(capacitorLines[3], 2);
                break;
            case 1:
                sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[1], currentCapacitor.capacitorRightLeg.transform);
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[3], currentCapacitor.capacitorLeftLeg.transform, false);
                sec7ConductorCapacitanceController.RemoverAfter(capacitorLines[1], 4);
                sec7ConductorCapacitanceController.RemoverAfter(capacitorLines[3], 3);
                break;
            case 2:
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[1], points[1], false);
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[1], currentCapacitor.capacitorRightLeg.transform, false);
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[3], capacitorLines[3].transform, false);
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[3], currentCapacitor.capacitorLeftLeg.transform, false);
                sec7ConductorCapacitanceController.RemoverAfter(capacitorLines[1], 6);
                sec7ConductorCapacitanceController.RemoverAfter(capacitorLines[3], 5);
                break;
            case 3:
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[1], points[1], false);
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[1], currentCapacitor.capacitorRightLeg.transform, false);
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[3], capacitorLines[3].transform, false);
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[3], currentCapacitor.capacitorLeftLeg.transform, false);
                sec7ConductorCapacitanceController.RemoverAfter(capacitorLines[1], 8);
                sec7ConductorCapacitanceController.RemoverAfter(capacitorLines[3], 7);
                break;
        }

    }
}
