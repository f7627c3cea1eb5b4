/*
 * Switches between two fact panels, showing one and hiding the other, and asks a
 * DeterminationOfGBySimplePendulum to reset by setting its public reset flag.
 */
using UnityEngine;

public class SomeFactsAboutPendulumClocks : MonoBehaviour
{
    public GameObject aboveMountain;
    public GameObject insideMine;
    public DeterminationOfGBySimplePendulum aboveMountainController;
    public void ShowAboveMountainFact()
    {
        insideMine.SetActive(false);
        aboveMountain.SetActive(true);
    }
    public void ShowInsideMineFact()
    {
        aboveMountain.SetActive(false);
        insideMine.SetActive(true);
    }

    public void ResetAboveMountainFact()
    {
        aboveMountainController.reset = true;
    }
}
