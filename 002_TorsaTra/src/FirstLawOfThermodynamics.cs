/*
 * Spawns a gas simulation prefab while enabled and destroys it on disable. The public methods
 * pause or resume it through Time.timeScale, or respawn a fresh instance.
 */
using UnityEngine;

public class FirstLawOfThermodynamics : MonoBehaviour
{
    public GameObject gasPropertiesPrefab;

    private GameObject gasPropertiesGO;
    public string isothermalProcessDefinition;
    public string adiabaticProcessDefinition;
    public string isochoricProcessDefinition;
    public string isobaricProcessDefinition;

    private void OnEnable()
    {
        gasPropertiesGO = Instantiate(gasPropertiesPrefab);
    }


    private void OnDisable()
    {
        if (gasPropertiesGO != null)
        {
            Destroy(gasPropertiesGO);
        }
        // Restores normal time so that a pause does not carry over after this view is disabled.
        Time.timeScale = 1;
    }

    public void PauseSimulation()
    {
        Time.timeScale = 0;
    }

    public void ResumeSimulation()
    {
        Time.timeScale = 1;
    }

    public void ResetSimulation()
    {
        if (gasPropertiesGO != null)
        {
            Destroy(gasPropertiesGO);
        }
        gasPropertiesGO = Instantiate(gasPropertiesPrefab);
    }
}
