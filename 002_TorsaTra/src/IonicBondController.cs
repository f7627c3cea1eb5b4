/*
 * Runs an ionic bond animation through an Animator trigger, first unloading the periodic table
 * scene through the bonding section controller; resetting rebinds the Animator and evaluates it at
 * time zero.
 */
using UnityEngine;

public class IonicBondController : MonoBehaviour
{
    Animator m_Animator;
    public BondingSectionController bondingSectionController;
    void OnEnable()
    {
        // Fetch the Animator component from the GameObject
        m_Animator = GetComponent<Animator>();

        m_Animator.StopPlayback();
    }

    public void StartSimulation()
    {
        bondingSectionController.UnloadPeriodicTable();
        m_Animator.SetTrigger("IonicBond");
    }

    public void ResetSimulation()
    {
        m_Animator.Rebind();
        m_Animator.Update(0f);
    }
}
