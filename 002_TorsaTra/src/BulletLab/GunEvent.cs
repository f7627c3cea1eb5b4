using UnityEngine;

namespace BulletLab
{
    public class GunEvent : MonoBehaviour
    {
        [SerializeField] private BulletLab lab;
        [SerializeField] private GameObject gun;

        // Called by Animation Event — fires the bullet exactly when the gun animation says so, not on a fixed timer.
        public void FireNow()
        {
            if (lab == null)
            {
                Debug.LogError("[GunEvent] 'lab' reference missing — Inspector-এ BulletLab টেনে দিন।", this);
                return;
            }
            lab.FireNow();
        }

        public void MuzzleFlash()
        {
            if(lab != null)
            {
                lab.PlayFireEffects();
            }
        }

        public void ActiveGameObject()
        {
            if(gun != null)
            {
                gun.SetActive(true);
            }
        }
        
        public void DeactiveGameObject()
        {
            if(gun != null)
            {
                gun.SetActive(false);
            }
        }
    }
}
