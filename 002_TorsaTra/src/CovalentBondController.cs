/*
 * Plays a covalent bond animation on request; resetting rebinds the Animator and evaluates it once
 * to restore the default pose.
 */
using UnityEngine;

public class CovalentBondController : MonoBehaviour
{
    Animator animator;
    void OnEnable()
    {
        animator = GetComponent<Animator>();
        animator.StopPlayback();
    }

    public void StartSimulation()
    {
        animator.Play("CovalentBond");
    }

    public void ResetSimulation()
    {
        animator.Rebind();
        animator.Update(0f);
    }
}
