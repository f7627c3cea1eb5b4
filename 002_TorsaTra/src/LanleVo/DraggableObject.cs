/*
 * Remembers where an object started, glides it back there on ResetPosition, and turns the drop
 * animation and its marker object on or off.
 */
using System.Collections;
using UnityEngine;

namespace LanleVo
{
    public class DraggableObject : MonoBehaviour
    {
        public Vector3 OriginalPosition { get; private set; }
        public float ReturnSpeed = 5f;

        public Animator animator;
        public GameObject identifyer;

        private void Start()
        {
            OriginalPosition = transform.position;
        }

        public void ResetPosition()
        {
            // Stopping first keeps an earlier return from fighting the new one.
            StopAllCoroutines();
            StartCoroutine(SmoothReturn());
            StopAnimation();
        }

        public void PlayAnimation()
        {
            if (animator != null)
            {
                animator.SetBool("IsDropped", true);
                identifyer.SetActive(true);
            }
        }

        public void StopAnimation()
        {
            if (animator != null)
            {
                animator.SetBool("IsDropped", false);
                identifyer.SetActive(false);
            }
        }

        private IEnumerator SmoothReturn()
        {
            while (Vector3.Distance(transform.position, OriginalPosition) > 0.01f)
            {
                // Each frame moves a fixed share of the remaining gap: at 60 fps with ReturnSpeed
                // 5 that is about 8%, so the motion slows near the end and snaps once within 0.01.
                transform.position = Vector3.Lerp(transform.position, OriginalPosition, Time.deltaTime * ReturnSpeed);
                yield return null;
            }
            transform.position = OriginalPosition;
        }
    }
}
