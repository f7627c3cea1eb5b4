/*
 * When this object's collider is clicked, glides the camera's tracking target onto this object's
 * position, easing by a share of the remaining gap each frame and snapping once within 0.01 units.
 */
using Unity.Cinemachine;
using UnityEngine;

namespace _SSC.Script.Physic.Chapter4Work_Energy_Power
{
    public class ChangeTarget : MonoBehaviour
    {
        public CinemachineCamera cam;
        public float smoothSpeed = 5f;

        private void OnMouseDown()
        {
            Transform targetTransform = cam.Target.TrackingTarget;
            if (targetTransform == null)
            {
                return;
            }

            StopAllCoroutines(); // Stops any existing smooth movement
            StartCoroutine(MoveToPosition(targetTransform, transform.position));
        }

        private System.Collections.IEnumerator MoveToPosition(Transform targetTransform, Vector3 destination)
        {
            while (Vector3.Distance(targetTransform.position, destination) > 0.01f)
            {
                // With smoothSpeed 5 at 60 fps, each frame closes about 8% of the remaining
                // distance, so the motion slows as it nears the end.
                targetTransform.position = Vector3.Lerp(targetTransform.position, destination, Time.deltaTime * smoothSpeed);
                yield return null;
            }
            targetTransform.position = destination;
        }
    }
}
