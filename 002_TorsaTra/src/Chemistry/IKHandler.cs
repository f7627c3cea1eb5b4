using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Drives right-hand IK toward spoonTarget and head look-at toward lookTarget.
    /// </summary>
    public class IKHandler : MonoBehaviour
    {
        public Animator animator; // Assign the Animator
        public Transform spoonTarget; // Assign the Spoon_RH target
        public Transform lookTarget; // Assign the Head target
        [Range(0, 1)] public float weight = 1f; // Weight of the IK effect
        [Range(0, 1)] public float lookWeight = 1f; // Weight of the look effect

        /// <summary>
        /// This callback only runs when the Animator layer has IK Pass enabled.
        /// </summary>
        void OnAnimatorIK(int layerIndex)
        {
            if (animator != null && spoonTarget != null)
            {
                // Apply IK to the right hand
                animator.SetIKPositionWeight(AvatarIKGoal.RightHand, weight);
                animator.SetIKRotationWeight(AvatarIKGoal.RightHand, weight);
                animator.SetIKPosition(AvatarIKGoal.RightHand, spoonTarget.position);
                animator.SetIKRotation(AvatarIKGoal.RightHand, spoonTarget.rotation);
            }

            // This block does not check animator for null, unlike the hand block.
            if (lookTarget != null)
            {
                // Apply Look-At to the head
                animator.SetLookAtWeight(lookWeight);
                animator.SetLookAtPosition(lookTarget.position);
            }
        }
    }
}
