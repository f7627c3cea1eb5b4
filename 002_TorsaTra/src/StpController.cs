/*
 * Spawns one GasProperties object while this component is enabled and destroys it on disable. It
 * pauses and resumes by setting the global Time.timeScale.
 */
using UnityEngine;

public class StpController : MonoBehaviour
{
    public string stpDefinition;

    public GameObject gasPropertiesPrefab;
    GameObject gasPropertiesGO = null;
    GasProperties gasProperties;

    private void OnEnable()
    {
        gasPropertiesGO = Instantiate(gasPropertiesPrefab);
        gasProperties = gasPropertiesGO.GetComponent<GasProperties>();
    }

    private void OnDisable()
    {
        // timeScale is global, so resetting it to 1 here keeps timers elsewhere from staying
        // frozen after a pause.
        Time.timeScale = 1;
        Destroy(gasPropertiesGO);
    }

    public void PauseSimulation()
    {
        Time.timeScale = 0;
    }

    public void ResumeSimulation()
    {
        Time.timeScale = 1;
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the old and new copies both exist until
    /// then.
    /// </summary>
    public void ResetSimulation()
    {
        if (gasPropertiesGO != null)
        {
            Destroy(gasPropertiesGO);
        }

        gasPropertiesGO = Instantiate(gasPropertiesPrefab);
        gasProperties = gasPropertiesGO.GetComponent<GasProperties>();
    }

    /// <summary>
    /// Does nothing until a GasProperties component has been found on the spawned object.
    /// </summary>
    public void SetStp()
    {
        if(gasProperties != null)
        {
            gasProperties.SetSTP();
        }
    }
}
