/*
 * Switches the work section between the constant force and variable force panels, deactivating one
 * before activating the other, and holds references to their controllers and the three definition
 * strings.
 */
using UnityEngine;

public class WorkController : MonoBehaviour
{
    public GameObject workByConstantForceGO;
    public GameObject workByVariableForceGO;


    public WorkByConstantForceController workByConstantForceController;
    public WorkByVariableForceController workByVariableForceController;

    public string workDefinition;
    public string workByConstantForceDefinition;
    public string workByVariableForceDefinition;

    public void ShowWorkByConstantForce()
    {        
        workByVariableForceGO.SetActive(false);
        workByConstantForceGO.SetActive(true);
    }

    public void ShowWorkByVariableForce()
    {
        workByConstantForceGO.SetActive(false);
        workByVariableForceGO.SetActive(true);
    }
}
