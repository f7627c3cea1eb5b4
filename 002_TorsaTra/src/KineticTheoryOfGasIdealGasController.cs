/*
 * Creates a fresh GasProperties prefab instance when enabled and destroys it when disabled. Pause
 * and resume work through Time.timeScale.
 */
using UnityEngine;

/// <summary>
/// This is to be put inside the Kinetic Theory of Gases GO
/// </summary>
public class KineticTheoryOfGasIdealGasController : MonoBehaviour
{
    [TextArea(5, 10)]
    public string boylesLaw;
    [TextArea(5, 10)]
    public string charlesLaw;
    [TextArea(5, 10)]
    public string lawOfPressure;
    [TextArea(5, 10)]
    public string idealGasEquation;
    [TextArea(5, 10)]
    public string avogadrosLaw;

    public GameObject gasPropertiesPrefab;
    private GameObject gasPropertiesGO;

    private void OnEnable()
    {
        gasPropertiesGO = Instantiate(gasPropertiesPrefab);
    }
    private void OnDisable()
    {
        // Restores normal time, so leaving this view while paused does not keep the rest of the
        // app frozen.
        Time.timeScale = 1f;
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

    public void ResetSimulation()
    {
        if(gasPropertiesGO != null)
        {
            // Destroy takes effect at the end of the frame, so the old and new instances coexist
            // until then.
            Destroy(gasPropertiesGO);
        }

        gasPropertiesGO = Instantiate(gasPropertiesPrefab);
    }
}
