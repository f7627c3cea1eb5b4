using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Turns a flag into one-time attract and release calls across all listed spheres.
    /// </summary>
    public class MagnetController : MonoBehaviour
    {

        public bool magnetActive = false;  // Boolean to check if the magnet is active
        private bool hasActivated = false; // To track if the magnet has already activated spheres
        public SphereBehavior[] sphereBehaviors; // Array to hold references to all SphereBehavior scripts

        void Update()
        {
            // Edge detection: attract runs only on the switch to active, and release only on the
            // switch back.
            if (magnetActive && !hasActivated)
            {
                AttractAllSpheres();
                hasActivated = true;  // Set to true so the method is only called once
            }

            if (!magnetActive && hasActivated)
            {
                hasActivated = false;
                ReleaseAllSpheres();
            }
        }

        // Method to call the EnableMagnet method on all spheres
        public void AttractAllSpheres()
        {
            foreach (SphereBehavior sphere in sphereBehaviors)
            {
                sphere.EnableMagnet(transform);
            }
        }

        void ReleaseAllSpheres()
        {
            foreach (SphereBehavior sphere in sphereBehaviors)
            {
                sphere.DisableMagnet();
            }
        }

        public void MagnetOn()
        {
            magnetActive = true;
        }

        public void MagnetOff()
        {
            magnetActive = false;
        }
    }
}
