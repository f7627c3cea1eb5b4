/*
 * Switches between the determination-of-g and determination-of-height panels, showing one and
 * hiding the other, and requests a reset from a DeterminationOfGBySimplePendulum by setting its
 * public reset flag.
 */
using UnityEngine;

public class UsesOfSimplePendulum : MonoBehaviour
{
    public GameObject determinationOfG;
    public GameObject determinationOfHeight;
    public DeterminationOfGBySimplePendulum determinationOfGBySimplePendulum;
    public void ShowDeterminationOfG()
    {
        determinationOfHeight.SetActive(false);
        determinationOfG.SetActive(true);
    }
    public void ShowDeterminationOfHeight()
    {
        determinationOfG.SetActive(false);
        determinationOfHeight.SetActive(true);
    }

    public void ResetSimulation()
    {
        determinationOfGBySimplePendulum.reset = true;
    }
}
