/*
 * Shows or hides a row of resistor objects by a running count and then re-routes two wire lines to
 * suit that count, handing each line and anchor to Sec10CombinationofResistorsController. Start
 * takes the count from the objects active in the scene, and each AddDiscardCapacitors call moves
 * it up or down and re-applies the layout.
 */
using System.Linq;

using UnityEngine;

public class ParallelConnectionsOfResistors : MonoBehaviour
{
    [SerializeField] private System.Collections.Generic.List<Transform> resistors;
    [SerializeField] private Utilities.MultiplePointsLineRenderar[] resistorLines;
    /// <summary>
    /// The layouts below index up to points[7], so eight anchors are needed, along with two entries
    /// in resistorLines.
    /// </summary>
    [SerializeField] private Transform[] points;
    [SerializeField] private Sec10CombinationofResistorsController sec10CombinationofResistorsController;
    /// <summary>
    /// Counts leading list slots, not visible objects: a null slot still takes a position below
    /// this count.
    /// </summary>
    private int activeCount;

    void Start()
    {
        activeCount = resistors.Count(c => c != null && c.gameObject.activeSelf);
    }

    /// <summary>
    /// Takes a signed step and returns the new count, or returns 0 without changing anything when
    /// the list is null or empty.
    /// </summary>
    public int AddDiscardCapacitors(int numberOfCapacitors)
    {
        if (resistors == null || resistors.Count == 0)
            return 0;

        activeCount += numberOfCapacitors;
        // With three resistors, a count of 2 plus 3 becomes 3, and a count of 1 minus 4 becomes 0.
        activeCount = Mathf.Clamp(activeCount, 0, resistors.Count);

        for (int i = 0; i < resistors.Count; i++)
        {
            if (resistors[i] != null)
                resistors[i].gameObject.SetActive(i < activeCount);
        }

        // Counts above three leave the lines as they are; the number given to RemoverAfter grows
        // by two per step, in line with the two AddPoints calls per line in cases two and three.
        switch (activeCount)
        {
            case 0:
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[0], points[0]);

                break;
            case 1:
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[0], points[3]);
                sec10CombinationofResistorsController.ReplacePoints(resistorLines[1], points[0]);
                sec10CombinationofResistorsController.RemoverAfter(resistorLines[0], 4);
                sec10CombinationofResistorsController.RemoverAfter(resistorLines[1], 4);


                break;
            case 2:
                sec10CombinationofResistorsController.AddPoints(resistorLines[0], points[6]);
                sec10CombinationofResistorsController.AddPoints(resistorLines[0], points[4]);
                sec10CombinationofResistorsController.AddPoints(resistorLines[1], points[7]);
                sec10CombinationofResistorsController.AddPoints(resistorLines[1], points[1]);
                sec10CombinationofResistorsController.RemoverAfter(resistorLines[0], 6);
                sec10CombinationofResistorsController.RemoverAfter(resistorLines[1], 6);
                break;
            case 3:

                sec10CombinationofResistorsController.AddPoints(resistorLines[0], points[6]);
                sec10CombinationofResistorsController.AddPoints(resistorLines[0], points[5]);
                sec10CombinationofResistorsController.AddPoints(resistorLines[1], points[7]);
                sec10CombinationofResistorsController.AddPoints(resistorLines[1], points[2]);
                sec10CombinationofResistorsController.RemoverAfter(resistorLines[0], 8);
                sec10CombinationofResistorsController.RemoverAfter(resistorLines[1], 8);
                break;
        }

        return activeCount;
    }
}
