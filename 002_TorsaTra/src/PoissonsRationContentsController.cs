/*
 * On enable, takes the PoissonsRatioController from its children, replacing any set in the
 * inspector; the two public methods add or remove one weight through it.
 */
using UnityEngine;

public class PoissonsRationContentsController : MonoBehaviour
{
    public PoissonsRatioController poissonsRatioController;
    public string poissonsRatioDefinition;

    private void OnEnable()
    {
        poissonsRatioController = GetComponentInChildren<PoissonsRatioController>();
    }

    public void IncrementWeightBy1()
    {
        poissonsRatioController.AddNewWeight();
    }

    public void DecrementWeightBy1()
    {
        poissonsRatioController.RemoveAWeight();
    }
}
