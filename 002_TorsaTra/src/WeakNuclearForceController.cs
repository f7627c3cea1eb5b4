/*
 * Resets the child animator to its default pose on enable, and fires the "WeakForce" trigger on
 * request.
 */
using UnityEngine;

public class WeakNuclearForceController : MonoBehaviour
{
    private Animator _animator;

    private void OnEnable()
    {
        _animator = GetComponentInChildren<Animator>();

        _animator.StopPlayback();
        ResetAnimation();
    }

    public void PlayAnimation()
    {
        _animator.SetTrigger("WeakForce");
    }

    public void ResetAnimation()
    {
        // Rebind followed by Update(0) applies the default pose at once.
        _animator.Rebind();
        _animator.Update(0f);
    }
}
