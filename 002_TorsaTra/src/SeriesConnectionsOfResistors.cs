/*
 * Shows between none and all of a set of resistors in a series circuit and reroutes the wires to
 * match. AddDiscardCapacitors shifts the active count by a signed amount, activates the first that
 * many resistors in list order, and for counts 0 to 3 has the combination controller replace or
 * add points on specific wire lines.
 */
using System.Collections.Generic;
using System.Linq;
using Utilities;
using UnityEngine;

public class SeriesConnectionsOfResistors : MonoBehaviour
{
    [SerializeField] List<Transform> resistors;
    [SerializeField] MultiplePointsLineRenderar[] resistorLines;
    [SerializeField] Transform[] points;

    [SerializeField] Sec10CombinationofResistorsController sec10CombinationofResistorsController;

    int activeCount;

    private void Start()
    {
        // The starting count is how many resistors are active in the scene, ignoring null entries.
        activeCount = resistors.Count(c => c != null && c.gameObject.activeSelf);
    }

    public int AddDiscardCapacitors(int numberOfCapacitors)
    {
        if (resistors == null || resistors.Count == 0)
            return 0;

        // Example: with 4 resistors, 3 active and an argument of 2, the count clamps to 4; a
        // negative argument removes resistors from the end.
        activeCount += numberOfCapacitors;
        activeCount = Mathf.Clamp(activeCount, 0, resistors.Count);

        for (int i = 0; i < resistors.Count; i++)
        {
            if (resistors[i] != null)
            {
                // Resistors are shown by list position, so the first activeCount entries are on
                // and the rest off.
                bool shouldBeActive = i < activeCount;
                resistors[i].gameObject.SetActive(shouldBeActive);
            }
        }

        // Counts above 3 change no lines; the cases need at least four line entries and six points
        // assigned.
        switch (activeCount)
        {
            case 0:
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[0], points[0]);
                break;
            case 1:
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[0], points[3]);
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[1], points[0]);
                break;
            case 2:
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[1], points[1]);
                sec10CombinationofResistorsController.AddPoints(resistorLines[2], points[4], true);
                break;
            case 3:
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[1], points[2]);
                sec10CombinationofResistorsController.AddPoints(resistorLines[3], points[5], true);
                break;
        }

        // Returns the clamped count, or 0 when no resistors are set, so callers get the number
        // actually shown.
        return activeCount;
    }
}
