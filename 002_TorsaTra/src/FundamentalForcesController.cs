/*
 * Switches between four demonstrations of the fundamental forces, keeping one of their scene
 * objects active. Each Show method first deactivates the other three and then activates its own,
 * so calling any of them from any state leaves only that object visible. No state is kept beyond
 * which objects are active.
 */
using UnityEngine;

public class FundamentalForcesController : MonoBehaviour
{
    public GameObject gravitationalForceGO;
    public GameObject electromagneticForceGO;
    public GameObject strongNuclearForceGO;
    public GameObject weakNuclearForceGO;
    public WeakNuclearForceController weakNuclearForceController;
    public string gravitationalForceDefinition;
    public string electromagneticForceDefinition;
    public string strongNuclearForceDefinition;
    public string weakNuclearForceDefinition;

    public void ShowGravitationalForce()
    {
        strongNuclearForceGO.SetActive(false);
        electromagneticForceGO.SetActive(false);
        weakNuclearForceGO.SetActive(false);
        // Activation comes after the deactivations, so the chosen object ends up active.
        gravitationalForceGO.SetActive(true);
    }

    public void ShowElectromagneticForce()
    {
        strongNuclearForceGO.SetActive(false);
        gravitationalForceGO.SetActive(false);
        weakNuclearForceGO.SetActive(false);
        electromagneticForceGO.SetActive(true);
    }

    public void ShowStrongNuclearForce()
    {
        gravitationalForceGO.SetActive(false);
        electromagneticForceGO.SetActive(false);
        weakNuclearForceGO.SetActive(false);
        strongNuclearForceGO.SetActive(true);
    }

    public void ShowWeakNuclearForce()
    {
        gravitationalForceGO.SetActive(false);
        electromagneticForceGO.SetActive(false);
        strongNuclearForceGO.SetActive(false);
        weakNuclearForceGO.SetActive(true);
    }
}
