/*
 * Toggles between a model and an illustration object, so after either method runs exactly one of
 * the two is active.
 */
using UnityEngine;

public class CapillarityController : MonoBehaviour
{
    public GameObject modelGO;
    public GameObject illustrationG0;
    public string definition;

    public void ShowModel()
    {
        illustrationG0.SetActive(false);
        modelGO.SetActive(true);
    }

    public void ShowIllustration()
    { 
        modelGO.SetActive(false);
        illustrationG0.SetActive(true);
    }
}
