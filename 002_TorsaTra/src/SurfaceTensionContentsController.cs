/*
 * Shows either the cohesive or the adhesive force content, deactivating the other first; the
 * definition strings are only stored.
 */
using UnityEngine;

public class SurfaceTensionContentsController : MonoBehaviour
{
    public GameObject cohesiveForceGO;
    public GameObject adhesiveForceGO;
    public string cohesiveForceDefinition;
    public string adhesiveForceDefinition;
    public string surfaceEnergyDefinition;

    public void ShowCohesiveForceContents()
    {
        adhesiveForceGO.SetActive(false);
        cohesiveForceGO.SetActive(true);
    }

    public void ShowAdhesiveForceContents()
    {
        cohesiveForceGO.SetActive(false);
        adhesiveForceGO.SetActive(true);
    }
}
