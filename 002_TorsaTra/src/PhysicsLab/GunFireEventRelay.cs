using UnityEngine;

namespace PhysicsLab
{
    /// <summary>
    /// Forwards animation events (fire, muzzle flash, gun sound, show/hide gun)
    /// to the scene's GunRecoilLab. Put it on the same GameObject as the Animator.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Physics Lab/Gun Fire Event Relay")]
    public sealed class GunFireEventRelay : MonoBehaviour
    {
        /// <summary>
        /// Without this reference FireNow logs an error and the other events do nothing.
        /// </summary>
        [Tooltip("Scene-er GunRecoilLab component-ta ekhane drag korun")]
        [SerializeField] GunRecoilLab lab;
        /// <summary>
        /// Must be assigned; the show and hide events use it without a null check.
        /// </summary>
        [SerializeField] GameObject gun;

        /// <summary>"Fire Now" API — called from an animation event or a button.</summary>
        public void FireNow()
        {
            if (lab != null) lab.FireNow();
            else Debug.LogError("[GunFireEventRelay] 'lab' reference missing — Inspector-e GunRecoilLab drag kore din.", this);
        }

        public void MuzzleFlash()
        {
            if (lab != null) lab.PlayFireEffects();
        }

        public void GunShoot()
        {
            if (lab != null) lab.GunSound();
        }

        /// <summary>
        /// Event names are used by animation events, so renaming them breaks those bindings.
        /// </summary>
        public void ActiveGameObject()
        {
            gun.SetActive(true);
        }

        public void DeactiveGameObject()
        {
            gun.SetActive(false);
        }
    }
}
