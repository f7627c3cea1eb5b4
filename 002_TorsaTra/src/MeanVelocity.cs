/*
 * Holds velocity definition texts. While enabled it keeps a shared gas-energy object active, and
 * it pauses or resumes the simulation through Time.timeScale.
 */
using UnityEngine;

/// <summary>
/// This is to be put inside the Mean Velocity GO
/// </summary>
public class MeanVelocity : MonoBehaviour
{
    [TextArea(5, 10)]
    public string meanVelocityDifinition;
    [TextArea(5, 10)]
    public string meanSquareVelocityDefinition;
    [TextArea(5, 10)]
    public string rootMeanSquareVelocityDefinition;
    [TextArea(5, 10)]
    public string mostProbableVelocity;

    public GameObject gasPropertiesEnergyGO;

    private void OnEnable()
    {
        gasPropertiesEnergyGO?.SetActive(true);
    }
    private void OnDisable()
    {
        // Normal time is restored before hiding, so leaving while paused does not freeze other
        // views.
        Time.timeScale = 1f;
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
