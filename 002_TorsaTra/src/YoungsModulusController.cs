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
        // The tensile result's width is set to the transverse strain and its height to one minus
        // the longitudinal strain.
        resultTensileStressGO.transform.localScale = new Vector3(transverseStrainController.GetTransverseStrain(), 1 - longitudinalStrainController.GetLongitudinalStrain(), resultCompressiveStressGO.transform.localScale.z);
    }
}
