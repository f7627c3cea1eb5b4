/*
 * Switches between two views by toggling two scene objects. Each Show method hides the other
 * object before showing its own, so after either call exactly one of the pair is active.
 */
using UnityEngine;

public class GravitationalForceAndWork : MonoBehaviour
{
    public GameObject againstGravitationalForceGO;
    public GameObject byGravitationalForceGO;
    public WorkDoneAgainstGravitationalForce workDoneAgainstGravitational;
    public WorkDoneByGravitationalForceSubsection workDoneByGravitationalForceSubsection;

    public void ShowWorkDoneAgainstGravitationalForce() {
        byGravitationalForceGO.SetActive(false);
        againstGravitationalForceGO.SetActive(true);
    }

    public void ShowWorkDoneByGravitationalForce()
    {
        againstGravitationalForceGO.SetActive(false);
        byGravitationalForceGO.SetActive(true);
    }
}
