/*
 * Shows either the torque or the couple GameObject, deactivating the other first, and holds their
 * definition strings.
 */
using UnityEngine;

public class TorqueSectionController : MonoBehaviour
{
    public GameObject torqueGO;
    public GameObject coupleGO;

    public string torqueDefinition;
    public string coupleDefinition;

    public void ShowTorque()
    {
        coupleGO.SetActive(false);
        torqueGO.SetActive(true);
    }

    public void ShowCouple()
    {
        torqueGO.SetActive(false);
        coupleGO.SetActive(true);
    }
}
