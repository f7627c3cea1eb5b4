/*
 * Shows a chosen number of series capacitors by enabling the first activeCount entries in list
 * order. For counts 0–3 it rewires the connecting lines by moving end points through the section
 * controller's ReplacePoints and AddPoints.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utilities;

public class SeriesCapacitorConnectionController : MonoBehaviour {
    [SerializeField] List<Transform> capacitors;
    [SerializeField] MultiplePointsLineRenderar[] capacitorLines;
    [SerializeField] private Transform[] points;
    [SerializeField] Sec7ConductorCapacitanceController sec7ConductorCapacitanceController;

    private int activeCount;

    private void Start() {
        // The initial count is taken when Start runs, from capacitors active at that moment; null
        // entries are ignored.
        activeCount = capacitors.Count(c => c != null && c.gameObject.activeSelf);
    }

    /// <summary>
    /// numberOfCapacitors is a signed change and the total clamps to 0..Count: 1 active plus 2
    /// gives 3, and minus 5 gives 0. A null or empty list returns 0 and changes nothing.
    /// </summary>
    public int AddDiscardCapacitors(int numberOfCapacitors) {
        if (capacitors == null || capacitors.Count == 0)
            return 0;

        activeCount += numberOfCapacitors;
        activeCount = Mathf.Clamp(activeCount, 0, capacitors.Count);

        for (int i = 0; i < capacitors.Count; i++) {
            if (capacitors[i] != null)
                capacitors[i].gameObject.SetActive(i < activeCount);
        }

        // Counts above 3 get no rewiring. The cases index up to capacitorLines[3] and points[5],
        // so those arrays must be that long.
        switch (activeCount) {
            case 0: {
                    sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[0], points[0]);
                }
                break;
            case 1:
                sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[0], points[3]);
                sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[1], points[0]);
                break;
            case 2:
                sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[1], points[1]);
                // Passing true keeps repeated calls from adding points[4] twice.
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[2], points[4], true);

                break;
            case 3:
                sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[1], points[2]);
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[3], points[5], true);

                break;
        }
        return activeCount;
    }

}
