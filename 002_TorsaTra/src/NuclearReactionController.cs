/*
 * Holds the general, fission and fusion definition texts that the chapter UI manager shows. It
 * also wires this scene's fission and reset buttons to the fission simulation. It switches which
 * of the two reaction models is visible.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class NuclearReactionController : MonoBehaviour
{
    public string definiton;
    public string fissionDef;
    public string fusionDef;

    [SerializeField] private Transform fissionTransform;
    [SerializeField] private Transform fusionTransform;

    [SerializeField] private Button fissionButton;
    [SerializeField] private Button resetButton;
    [SerializeField] private NuclearFissionController fissionController;

    private void Start()
    {
        // RemoveAllListeners clears runtime listeners first, so the lambda added next is the only
        // runtime handler on the shoot button.
        fissionButton.onClick.RemoveAllListeners();
        fissionButton.onClick.AddListener(() => fissionController.ShootNutron());

        resetButton.onClick.RemoveAllListeners();
        resetButton.onClick.AddListener(() => fissionController.ResetSimulation());
    }

    /// <summary>
    /// An id of 0 shows the fission model and hides fusion. Every other id, including negative
    /// ones, shows fusion.
    /// </summary>
    public void SetNuclearReaction(int id)
    {
        if (id == 0)
        {
            fissionTransform.gameObject.SetActive(true);
            fusionTransform.gameObject.SetActive(false);
        }
        else
        {
            fusionTransform.gameObject.SetActive(true);
            fissionTransform.gameObject.SetActive(false);
        }
    }
}
