/*
 * Drives two separate resistor groups, one in series and one in parallel, each with its own
 * running count of active entries. AddDiscardCapacitors picks the group by its flag, shifts that
 * group's count, activates the leading entries and then re-routes the wire lines through
 * Sec10CombinationofResistorsController for counts zero to three. Both groups write the same
 * currentResistor and previousResistor fields, so those hold whichever group changed last. Counts
 * begin from the entries active when Start runs.
 */
using System.Linq;

using UnityEngine;

public class ParallelSeriesCombinationResistorController : MonoBehaviour
{
    [SerializeField] private System.Collections.Generic.List<CapacitorsController> resistorsSeries;
    [SerializeField] private System.Collections.Generic.List<CapacitorsController> resistorParallel;
    [SerializeField] private Utilities.MultiplePointsLineRenderar[] resistorLines;
    [SerializeField] private Transform[] points;
    /// <summary>
    /// Serialized, yet rewritten on each series or parallel change, so a value set in the Inspector
    /// lasts only until the first call.
    /// </summary>
    [SerializeField] private CapacitorsController currentResistor;
    [SerializeField] private CapacitorsController previousResistor;

    private int activeCountSeries;
    private int activeCountParallel;
    [SerializeField] private Sec10CombinationofResistorsController sec10CombinationofResistorsController;

    void Start()
    {
        activeCountSeries = resistorsSeries.Count(c => c != null && c.gameObject.activeSelf);
        activeCountParallel = resistorParallel.Count(c => c != null && c.gameObject.activeSelf);
    }

    /// <summary>
    /// Returns the chosen group's clamped count, or 0 with no change to state when that group's
    /// list is null or empty.
    /// </summary>
    public int AddDiscardCapacitors(int numberOfCapacitors, bool isSeries)
    {
        if (isSeries)
        {
            if (resistorsSeries == null || resistorsSeries.Count == 0)
                return 0;

            SeriesCapacitors(numberOfCapacitors);
            return activeCountSeries;
        }
        else
        {
            if (resistorParallel == null || resistorParallel.Count == 0)
                return 0;

            ParallelCapacitors(numberOfCapacitors);

            return activeCountParallel;
        }
    }

    private void SeriesCapacitors(int numberOfCapacitors)
    {
        activeCountSeries += numberOfCapacitors;
        // If the list holds three entries, a count of 1 plus 2 gives 3, and 1 minus 5 is clamped
        // to 0.
        activeCountSeries = Mathf.Clamp(activeCountSeries, 0, resistorsSeries.Count);

        for (int i = 0; i < resistorsSeries.Count; i++)
        {
            if (resistorsSeries[i] != null)
            {
                resistorsSeries[i].gameObject.SetActive(i < activeCountSeries);
                // The value does not depend on i: it is the entry at index count minus one, or
                // null at count zero, and it is assigned only when the list holds a non-null
                // entry.
                currentResistor = activeCountSeries - 1 < 0 ? null : resistorsSeries[activeCountSeries - 1];
            }


        }
        // At count 2, currentResistor is entry 1 and this picks entry 0; at count 1 the lookup
        // finds index 0, so previousResistor is null.
        previousResistor = resistorsSeries.IndexOf(currentResistor) - 1 < 0 ? null : resistorsSeries[resistorsSeries.IndexOf(currentResistor) - 1];
        // Counts above three leave the wires unchanged; cases two and three use previousResistor's
        // right leg, which is set only once two or more entries are active.
        switch (activeCountSeries)
        {

            case 0:
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[0], resistorLines[2].transform);
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[2], points[0]);

                break;
            case 1:
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[0], currentResistor.capacitorLeftLeg.transform);
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[2], currentResistor.capacitorRightLeg.transform);
                // Drops the joint to a second resistor that was just taken out; a leg line with no points is left as it is.
                sec10CombinationofResistorsController.RemoverAfter(currentResistor.capacitorRightLeg, Mathf.Min(1, currentResistor.capacitorRightLeg.GetCurrentList().Count));
                break;

            case 2:
                sec10CombinationofResistorsController.AddPoints(previousResistor.capacitorRightLeg, currentResistor.capacitorLeftLeg.transform);
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[2], currentResistor.capacitorRightLeg.transform);

                sec10CombinationofResistorsController.RemoverAfter(previousResistor.capacitorRightLeg, 2);
                break;
            case 3:

                sec10CombinationofResistorsController.AddPoints(previousResistor.capacitorRightLeg, currentResistor.capacitorLeftLeg.transform);
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[2], currentResistor.capacitorRightLeg.transform);

                sec10CombinationofResistorsController.RemoverAfter(previousResistor.capacitorRightLeg, 3);
                break;
        }
    }

    private void ParallelCapacitors(int numberOfCapacitors)
    {
        activeCountParallel += numberOfCapacitors;
        activeCountParallel = Mathf.Clamp(activeCountParallel, 0, resistorParallel.Count);

        for (int i = 0; i < resistorParallel.Count; i++)
        {
            if (resistorParallel[i] != null)
            {
                resistorParallel[i].gameObject.SetActive(i < activeCountParallel);

                currentResistor = activeCountParallel - 1 < 0 ? null : resistorParallel[activeCountParallel - 1];
            }
        }
        previousResistor = resistorParallel.IndexOf(currentResistor) - 1 < 0 ? null : resistorParallel[resistorParallel.IndexOf(currentResistor) - 1];
        // This group uses four entries of resistorLines and points[1]; the counts given to
        // RemoverAfter grow by two per step in cases two and three, in line with the two AddPoints
        // calls per line.
        switch (activeCountParallel)
        {
            case 0:
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[1], resistorLines[3].transform);
                sec10CombinationofResistorsController.RemoverAfter(resistorLines[3], 2);
                break;
            case 1:
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[1], currentResistor.capacitorRightLeg.transform);
                sec10CombinationofResistorsController.AddPoints(resistorLines[3], currentResistor.capacitorLeftLeg.transform);
                sec10CombinationofResistorsController.RemoverAfter(resistorLines[1], 4);
                sec10CombinationofResistorsController.RemoverAfter(resistorLines[3], 3);
                break;
            case 2:

                sec10CombinationofResistorsController.AddPoints(resistorLines[1], points[1]);
                sec10CombinationofResistorsController.AddPoints(resistorLines[1], currentResistor.capacitorRightLeg.transform);

                sec10CombinationofResistorsController.AddPoints(resistorLines[3], resistorLines[3].transform);
                sec10CombinationofResistorsController.AddPoints(resistorLines[3], currentResistor.capacitorLeftLeg.transform);
                sec10CombinationofResistorsController.RemoverAfter(resistorLines[1], 6);
                sec10CombinationofResistorsController.RemoverAfter(resistorLines[3], 5);
                break;
            case 3:
                sec10CombinationofResistorsController.AddPoints(resistorLines[1], points[1]);
                sec10CombinationofResistorsController.AddPoints(resistorLines[1], currentResistor.capacitorRightLeg.transform);

                sec10CombinationofResistorsController.AddPoints(resistorLines[3], resistorLines[3].transform);
                sec10CombinationofResistorsController.AddPoints(resistorLines[3], currentResistor.capacitorLeftLeg.transform);
                sec10CombinationofResistorsController.RemoverAfter(resistorLines[1], 8);
                sec10CombinationofResistorsController.RemoverAfter(resistorLines[3], 7);
                break;

        }

    }
}
