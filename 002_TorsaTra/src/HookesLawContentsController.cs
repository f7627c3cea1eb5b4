/*
 * Counts weights added or removed from the UI, passes each change on to HookesLawController, and,
 * while the stress-strain graph object is active, extends or shortens the graph line.
 */
using UnityEngine;

public class HookesLawContentsController : MonoBehaviour
{
    public HookesLawController hookesLawController;
    public StrainVsStressCurveController strainVsStressCurveController;

    int countWeight;

    public string hookesLawDefinition;
    public string strainVsStressDefinition;
    public string youngsModulusDefinition;
    public string rigidityModulusDefinition;

    public GameObject strainVsStressGraphGO;

    void OnEnable()
    { 
        countWeight = 0;
        // Replaces any assigned reference with the first HookesLawController found on this object
        // or its children.
        hookesLawController = GetComponentInChildren<HookesLawController>();
    }

    /// <summary>
    /// linked to UI
    /// </summary>
    public void IncrementWeightBy1()
    {
        countWeight++;

        hookesLawController.AddNewWeight();

        if (strainVsStressGraphGO.activeSelf)
        {
            // Each weight adds a point with d = 5 per weight and F = 25 plus 5 per weight; the
            // third weight gives d = 15 and F = 40.
            int d = countWeight * 5;
            int F = 25 + (5 * countWeight);

            strainVsStressCurveController.UpdateGraphLine(d, F, 1);
        }
    }

    internal void DecrementWeightBy1()
    {
        countWeight--;

        hookesLawController.RemoveAWeight();

        if (strainVsStressGraphGO.activeSelf)
        {
            // Removal passes zero coordinates with -1 as the last argument, where adding passes 1.
            strainVsStressCurveController.UpdateGraphLine(0,0,-1);
        }
    }

    internal void ShowStrainVsStressGraph()
    {
        strainVsStressGraphGO.SetActive(true);

        // The graph controller reference is replaced here with the first
        // StrainVsStressCurveController found on this object or its children.
        strainVsStressCurveController = GetComponentInChildren<StrainVsStressCurveController>();
        strainVsStressCurveController.ShowGraph();
    }

    public void HideStrainVsStressGraph()
    {
        strainVsStressGraphGO.SetActive(false);

        strainVsStressCurveController.HideGraph();
    }
}
