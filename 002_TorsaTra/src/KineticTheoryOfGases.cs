using UnityEngine;

/// <summary>
/// This is to be put inside the Kinetic Theory of Gases GO
/// </summary>
public class KineticTheoryOfGases : MonoBehaviour
{
    [TextArea(5, 10)]
    public string theory;

    public GameObject gasPropertiesEnergyGO;

    private void OnEnable()
    {
        gasPropertiesEnergyGO.SetActive(true);
    }
    private void OnDisable()
    {
        // Restores time scale so leaving the panel while paused does not keep the rest of the app
        // frozen.
        Time.timeScale = 1f;
        gasPropertiesEnergyGO.SetActive(false);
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
