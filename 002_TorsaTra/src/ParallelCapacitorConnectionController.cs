/*
 * Keeps a running count of active capacitors in a parallel bank, clamps it to the list size, and
 * switches on exactly the first activeCount capacitors by index. After each change it edits two
 * connector lines through the section-7 controller, using a fixed set of anchor points for each
 * count from 0 to 3. Start takes the initial count from the capacitors already active in the
 * scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utilities;

/// <summary>
/// ParallelCapacitorConnectionController
///
/// Manages adding/removing capacitors in a parallel bank and keeps
/// the plate-connector visual lines in sync.
/// </summary>
public class ParallelCapacitorConnectionController : MonoBehaviour
{
    [SerializeField] private List<Transform>        capacitors;
    [SerializeField] private MultiplePointsLineRenderar[] capacitorLines;
    [SerializeField] private Transform[]            points;
    [SerializeField] private Sec7ConductorCapacitanceController sec7ConductorCapacitanceController;

    private int activeCount;

    // ─────────────────────────────────────────────────────────────────────────
    private void Start()
    {
        // Null entries are not counted, but they still take an index slot.
        activeCount = capacitors.Count(c => c != null && c.gameObject.activeSelf);
    }

    // ─────────────────────────────────────────────────────────────────────────
    #region Public API

    /// <summary>
    /// Activate / deactivate capacitors and redraw the plate connectors.
    /// </summary>
    /// <returns>New number of active capacitors.</returns>
    public int AddDiscardCapacitors(int numberOfCapacitors)
    {
        // An empty or missing list returns 0 without touching the lines.
        if (capacitors == null || capacitors.Count == 0) return 0;

        // The argument is a delta, so negative values remove capacitors. For example, with 1
        // active, +1 gives 2 and −5 clamps to 0.
        activeCount += numberOfCapacitors;
        activeCount  = Mathf.Clamp(activeCount, 0, capacitors.Count);

        for (int i = 0; i < capacitors.Count; i++)
        {
            if (capacitors[i] != null)
                capacitors[i].gameObject.SetActive(i < activeCount);
        }

        switch (activeCount)
        {
            case 0:
                sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[0], points[0]);
                break;

            case 1:
                sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[0], points[3]);
                sec7ConductorCapacitanceController.ReplacePoints(capacitorLines[1], points[0]);
                sec7ConductorCapacitanceController.RemoverAfter(capacitorLines[0], 4);
                sec7ConductorCapacitanceController.RemoverAfter(capacitorLines[1], 4);
                break;

            case 2:
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[0], points[6], false);
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[0], points[4], false);
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[1], points[7], false);
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[1], points[1], false);
                sec7ConductorCapacitanceController.RemoverAfter(capacitorLines[0], 6);
                sec7ConductorCapacitanceController.RemoverAfter(capacitorLines[1], 6);
                break;

            case 3:
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[0], points[6], false);
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[0], points[5], false);
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[1], points[7], false);
                sec7ConductorCapacitanceController.AddPoints(capacitorLines[1], points[2], false);
                sec7ConductorCapacitanceController.RemoverAfter(capacitorLines[0], 8);
                sec7ConductorCapacitanceController.RemoverAfter(capacitorLines[1], 8);
                break;
        }

        // The clamped count, which can differ from the requested total.
        return activeCount;
    }

    #endregion
}
