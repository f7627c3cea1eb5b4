/*
 * Holds gas-law texts and owns one gas-simulation prefab instance, created on enable and destroyed
 * on disable, with pause, resume and reset through Time.timeScale.
 */
using UnityEngine;

public class GasLawsController : MonoBehaviour
{
    public string boylesLaw;
    public string charlesLaw;
    public string lawOfPressure;
    public string idealGasEquation;
    public string avogadrosLaw;

    public GameObject gasPropertiesPrefab;
    private GameObject gasPropertiesGO;

    void OnEnable()
    {
        gasPropertiesGO = Instantiate(gasPropertiesPrefab);
    }

    void OnDisable()
    {
        Time.timeScale = 1;
        Destroy(gasPropertiesGO);
    }

    public void PauseSimulation()
    {
        Time.timeScale = 0f;
    }

    public void ResumeSimulation()
    {
        Time.timeScale = 1f;
    }


    /// <summary>
    /// Reset replaces the instance with a fresh copy of the prefab instead of resetting its state.
    /// </summary>
    public void ResetSimulation()
    {
        if (gasPropertiesGO != null)
        {
            Destroy(gasPropertiesGO);
        }

        gasPropertiesGO = Instantiate(gasPropertiesPrefab);
    }
}
