/*
 * Groups the strain demos. On enable, it takes the three strain controllers from its children,
 * replacing any set in the inspector. ResetObjs restores the saved scales and the sheared mesh.
 * The definition strings are only stored here.
 */
using UnityEngine;

public class StrainAndStressController : MonoBehaviour
{
    public LongitudinalStrainController longitudinalStrainController;
    public VolumetricStrainController volumetricStrainController;
    public ShearingStrainController shearingStrainController;
    public string strainDefinition;
    public string stressDefinition;
    public string longitudinalStrainDefinition;
    public string volumetricStrainDefinition;
    public string shearingStrainDefinition;
    public string longitudinalStressDefinition;
    public string volumetricStressDefinition;
    public string shearingStressDefinition;
    [SerializeField] private Transform[] ssObjs;
    [SerializeField] private Vector3[] ssObjsScale;

    private void OnEnable()
    {
        longitudinalStrainController = GetComponentInChildren<LongitudinalStrainController>();
        volumetricStrainController = GetComponentInChildren<VolumetricStrainController>();
        shearingStrainController = GetComponentInChildren<ShearingStrainController>();
    }

    public void ResetObjs()
    {
        // ssObjsScale[i] is the scale for ssObjs[i], so the scale array must be at least as long
        // as the object array.
        for (int i = 0; i < ssObjs.Length; i++)
        {
            ssObjs[i].localScale = ssObjsScale[i];
        }
        shearingStrainController.ResetMeshes();
    }
}
