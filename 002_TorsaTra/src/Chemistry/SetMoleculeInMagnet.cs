/*
 * Check gathers every SphereBehavior under this object. When their count differs from the
 * MagnetController's array, it replaces that array and attracts all spheres again; an equal count
 * leaves the magnet untouched.
 */
using UnityEngine;

namespace Chemistry
{
    public class SetMoleculeInMagnet : MonoBehaviour
    {
        public MagnetController MagnetController;

        // Start is called before the first frame update
        void Start()
        {

        }

        public void Check()
        {
            SphereBehavior[] spheres = this.GetComponentsInChildren<SphereBehavior>();

            if (spheres.Length != MagnetController.sphereBehaviors.Length)
            {
                MagnetController.sphereBehaviors = spheres;
                MagnetController.AttractAllSpheres();
            }

        }
    }
}
