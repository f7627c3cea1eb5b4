/*
 * At start, wires the fission button to fire a neutron through the fission controller, replacing
 * any listeners the button already had.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChainReactionController : MonoBehaviour
{
    public string chainReactionDef;
    [SerializeField] Button fissionButton;
    [SerializeField] NuclearFissionController fissionController;


    void Start()
    {
        fissionButton.onClick.RemoveAllListeners();
        fissionButton.onClick.AddListener(() => fissionController.ShootNutron());
    }
}
