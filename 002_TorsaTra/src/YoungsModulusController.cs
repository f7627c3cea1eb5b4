using UnityEngine;

/// <summary>
/// Derives the result shapes' scales from the current strain values every frame.
/// </summary>
public class YoungsModulusController : MonoBehaviour
{
    public GameObject longitudinalStrainGO,resultTensileStressGO;
    public GameObject transverseStrainGO,resultCompressiveStressGO;

    public LongitudinalStrainController longitudinalStrainController;
    public TransverseStrainController transverseStrainController;

    void Update()
    {
        // The compressive result's Y and Z are copied from the tensile object's current Y and Z.
        resultCompressiveStressGO.transform.localScale = new Vector3(1-transverseStrainController.GetTransverseStrain(), resultTensileStressGO.transform.localScale.y, resultTensileStressGO.transform.localScale.z);
        // Both strains are positive fractions, so the tensile result thins to one minus the
        // transverse strain and stretches to one plus the longitudinal strain.
        resultTensileStressGO.transform.localScale = new Vector3(1 - transverseStrainController.GetTransverseStrain(), 1 + longitudinalStrainController.GetLongitudinalStrain(), resultCompressiveStressGO.transform.localScale.z);
    }
}
