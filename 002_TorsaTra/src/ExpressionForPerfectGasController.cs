/*
 * Shows a gas-energy object while enabled and hides it on disable, and pauses or resumes via
 * Time.timeScale, restoring normal time on disable.
 */
using UnityEngine;

public class ExpressionForPerfectGasController : MonoBehaviour 
{
    public string areaDefinition;
    public string tempDefinition;

    public GameObject gasPropertiesEnergyGO;

    void OnEnable()
    {
        gasPropertiesEnergyGO?.SetActive(true);
    }

    void OnDisable()
    {
        Time.timeScale = 1;
        gasPropertiesEnergyGO?.SetActive(false);
    }

    public void PauseSimulation()
    {
        Time.timeScale = 0f;
    }

    public void ResumeSimulation()
    {
        Time.timeScale = 1f;
    }

}
