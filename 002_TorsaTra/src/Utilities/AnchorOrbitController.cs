/*
 * Keeps this object within a distance rule around an anchor transform. The check runs in
 * LateUpdate, after all Update calls, so it uses an anchor already moved that frame. The current
 * offset is projected onto a sphere of radius distance when the mode calls for it, and the object
 * then either snaps there or eases there with SmoothDamp, which carries a velocity between frames.
 * The setters change the anchor, radius, mode and spring flag at runtime, and each change takes
 * effect on the next LateUpdate.
 */
using UnityEngine;

namespace Utilities
{
    public class AnchorOrbitController : MonoBehaviour
    {
        [Header("Constraint Settings")]
        [SerializeField] private float distance = 2.0f;
        [SerializeField] private ConstraintMode constraintMode = ConstraintMode.MaxDistance;
        
        [Header("References")]
        [SerializeField] private Transform anchor;
        
        [Header("Spring Settings (if enabled)")]
        [SerializeField] private float springStrength = 5.0f; // Lower = softer
        [SerializeField] private float damping = 2.0f;        // Higher = less bouncy
        [SerializeField] private bool useSpringEffect = false;
        
        /// <summary>
        /// SmoothDamp's running velocity, kept between frames; it is only read and written while
        /// the spring effect is on.
        /// </summary>
        private Vector3 velocity;
        
        void Start()
        {
            if (anchor == null)
            {
                Debug.LogError("AnchorOrbitController: No anchor assigned!");
                // Disabling the component stops LateUpdate from running, and a later SetAnchor
                // call does not re-enable it.
                enabled = false;
                return;
            }
        }
        
        void LateUpdate()
        {
            if (anchor == null) return;
            
            Vector3 toTarget = transform.position - anchor.position;
            float currentDistance = toTarget.magnitude;
            
            Vector3 targetPosition = transform.position;
            
            switch (constraintMode)
            {
                case ConstraintMode.FixedDistance:
                    // Example: anchor at the origin, object at (4,0,0) and distance 2 give a
                    // target of (2,0,0). An object exactly on the anchor has a zero offset whose
                    // normalized value is zero, so its target stays at the anchor.
                    targetPosition = anchor.position + toTarget.normalized * distance;
                    break;
                    
                case ConstraintMode.MaxDistance:
                    if (currentDistance > distance)
                    {
                        targetPosition = anchor.position + toTarget.normalized * distance;
                    }
                    break;
                    
                case ConstraintMode.MinDistance:
                    if (currentDistance < distance)
                    {
                        targetPosition = anchor.position + toTarget.normalized * distance;
                    }
                    break;
            }
            
            // SmoothDamp takes 1 / springStrength as its smooth time (5 gives 0.2 s), so
            // springStrength must be nonzero. The extra exp(-damping·dt) factor then shrinks the
            // carried velocity, to about 0.97 of its value per frame at damping 2 and 60 fps.
            if (useSpringEffect)
            {
                // Gentle spring toward ideal position
                transform.position = Vector3.SmoothDamp(transform.position, 
                    targetPosition, 
                    ref velocity, 
                    1f / springStrength,
                    Mathf.Infinity,
                    Time.deltaTime);
                
                // Apply damping
                velocity *= Mathf.Exp(-damping * Time.deltaTime);
            }
            else
            {
                // Hard constraint
                transform.position = targetPosition;
            }
        }
        
        public void SetAnchor(Transform newAnchor)
        {
            anchor = newAnchor;
        }
        
        public void SetDistance(float newDistance)
        {
            distance = newDistance;
        }
        
        public void ToggleSpring(bool enabled)
        {
            useSpringEffect = enabled;
        }
        
        public void SetConstraintMode(ConstraintMode mode)
        {
            constraintMode = mode;
        }
        
        public enum ConstraintMode
        {
            FixedDistance, // Always stay at exact distance
            MaxDistance,   // Can be closer, not further
            MinDistance    // Can be further, not closer
        }
    }
}
