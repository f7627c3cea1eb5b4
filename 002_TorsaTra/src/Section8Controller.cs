/*
 * Switches among three falling-body law panels. Each method hides the other two panels before
 * showing its own.
 */
using UnityEngine;

public class Section8Controller : MonoBehaviour
{
    [SerializeField] GameObject fallingBodiesFirstLawGO;
    [SerializeField] GameObject fallingBodiesSecondLawGO;
    [SerializeField] GameObject fallingBodiesThirdLawGO;
    public FallingBodiesFirstLawController fallingBodiesFirstLawController;
    public FallingBodiesSecondLawController fallingBodiesSecondLawController;
    public FallingBodiesThirdLawController fallingBodiesThirdLawController;
    public string firstLaw;
    public string secondLaw;
    public string thirdLaw;

    /// <summary>
    /// No panel is chosen on enable, so the scene's starting panel state stays until one of these
    /// methods is called.
    /// </summary>
    public void ActivateFirstLawContents()
    {
        fallingBodiesSecondLawGO.SetActive(false);
        fallingBodiesThirdLawGO.SetActive(false);
        fallingBodiesFirstLawGO.SetActive(true);
    }
    public void ActivateSecondLawContents()
    {
        fallingBodiesFirstLawGO.SetActive(false);
        fallingBodiesThirdLawGO.SetActive(false);
        fallingBodiesSecondLawGO.SetActive(true);
    }
    public void ActivateThirdLawContents()
    {
        fallingBodiesFirstLawGO.SetActive(false);
        fallingBodiesSecondLawGO.SetActive(false);
        fallingBodiesThirdLawGO.SetActive(true);
    }
}
