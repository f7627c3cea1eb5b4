/*
 * Moves an assigned camera each physics step toward a point offset from this object and,
 * optionally, turns it to face this object. OnEnable stores the camera's pose before following
 * starts, and OnDisable and OnDestroy put the camera back to that pose. FixedUpdate builds a goal
 * position from the offset and the per-axis toggles. It then eases the camera there with
 * SmoothDamp or Lerp, depending on useDamping. Rotation is eased the same way through
 * SmoothDampQuaternion, whose angular velocity, like the positional velocity, lives in fields that
 * carry over between steps.
 */
using UnityEngine;

namespace Utilities
{
    public class CameraFollowTarget : MonoBehaviour
    {
        [Header("Camera Settings")]
        public Camera referenceCamera;

        [Header("Follow Settings")]
        public Vector3 positionOffset = new Vector3(0, 5, -10);
        public float positionSmoothTime = 0.15f;
        public float maxPositionSpeed = float.MaxValue;

        [Header("Follow Axis Toggles")]
        public bool followX = true;
        public bool followY = true;
        public bool followZ = true;

        [Header("Rotation Settings")]
        public bool lookAtTarget = true;
        public Vector3 lookAtOffset = Vector3.zero;
        public float rotationSmoothTime = 0.1f;
        public float maxRotationSpeed = float.MaxValue;
        public bool useLocalOffset = false;

        [Header("Damping Settings")]
        public bool useDamping = true;
        public float positionDamping = 1f;
        public float rotationDamping = 1f;

        /// <summary>
        /// Pose recorded in OnEnable and written back by RestoreCamera, so the camera ends where it
        /// was before this component took it over.
        /// </summary>
        private Vector3 initialCameraPosition;
        private Quaternion initialCameraRotation;

        /// <summary>
        /// SmoothDamp state that must persist across FixedUpdate calls; resetting it each step
        /// would restart the easing from rest every time.
        /// </summary>
        private Vector3 currentVelocity;
        private float currentAngularVelocity;

        private bool isFollowing = false;
        public bool followOnStart = true;

        void OnEnable()
        {
            if (referenceCamera != null)
            {
                // The pose is captured before StartFollowing, so the stored values are the
                // camera's own and not a pose this script has already moved it to.
                initialCameraPosition = referenceCamera.transform.position;
                initialCameraRotation = referenceCamera.transform.rotation;
            }

            if (followOnStart)
                StartFollowing();
        }

        void OnDisable()
        {
            RestoreCamera();
        }

        void OnDestroy()
        {
            RestoreCamera();
        }

        public void StartFollowing()
        {
            if (referenceCamera == null)
            {
                Debug.LogError("Reference camera not assigned!");
                return;
            }

            // FixedUpdate does nothing until this flag is set, and it is only set when a camera is
            // assigned.
            isFollowing = true;
        }

        public void StopFollowing()
        {
            isFollowing = false;
        }

        public void RestoreCamera()
        {
            if (referenceCamera != null)
            {
                referenceCamera.transform.position = initialCameraPosition;
                referenceCamera.transform.rotation = initialCameraRotation;
            }
        }

        void FixedUpdate()
        {
            if (!isFollowing || referenceCamera == null) return;

            // With useLocalOffset the offset turns and scales with this object, so (0, 5, -10)
            // stays behind it as it rotates. Otherwise the offset is added in world axes.
            Vector3 finalTargetPosition =
                useLocalOffset
                ? transform.TransformPoint(positionOffset)
                : transform.position + positionOffset;

            // The goal starts at the camera's current position, so any axis whose toggle is off
            // keeps the camera's present coordinate and is never pulled.
            Vector3 targetPosition = referenceCamera.transform.position;

            if (followX) targetPosition.x = finalTargetPosition.x;
            if (followY) targetPosition.y = finalTargetPosition.y;
            if (followZ) targetPosition.z = finalTargetPosition.z;



            // Smooth Position
            if (useDamping)
            {
                // Inside FixedUpdate, Time.deltaTime is the fixed step; with positionDamping 1 and
                // a 0.02 step this gives 0.02, and the clamp keeps it within 0 to 1.
                float dampFactor = Mathf.Clamp01(positionDamping * Time.deltaTime);

                // SmoothDamp moves by the time step given as its last argument, here dampFactor,
                // so positionDamping scales how far each call moves, while positionSmoothTime and
                // maxPositionSpeed shape the curve.
                referenceCamera.transform.position =
                    Vector3.SmoothDamp(
                        referenceCamera.transform.position,
                        targetPosition,
                        ref currentVelocity,
                        positionSmoothTime,
                        maxPositionSpeed,
                        dampFactor
                    );
            }
            else
            {
                // Each step covers a fixed fraction of the remaining gap; with a 0.02 step and
                // smooth time 0.15 that is about 13%, and a smooth time at or below the step size
                // snaps straight to the goal.
                referenceCamera.transform.position =
                    Vector3.Lerp(
                        referenceCamera.transform.position,
                        targetPosition,
                        Mathf.Clamp01(Time.deltaTime / positionSmoothTime)
                    );
            }

            // Smooth Rotation
            if (lookAtTarget)
            {
                // The look direction runs from the camera's position, already moved this step, to
                // this object plus lookAtOffset.
                Quaternion targetRotation =
                    Quaternion.LookRotation(
                        (transform.position + lookAtOffset) -
                        referenceCamera.transform.position
                    );

                if (useDamping)
                {
                    float dampFactor = Mathf.Clamp01(rotationDamping * Time.deltaTime);

                    referenceCamera.transform.rotation =
                        SmoothDampQuaternion(
                            referenceCamera.transform.rotation,
                            targetRotation,
                            ref currentAngularVelocity,
                            rotationSmoothTime,
                            maxRotationSpeed,
                            dampFactor
                        );
                }
                else
                {
                    referenceCamera.transform.rotation =
                        Quaternion.Lerp(
                            referenceCamera.transform.rotation,
                            targetRotation,
                            Mathf.Clamp01(
                                Time.deltaTime / rotationSmoothTime
                            )
                        );
                }
            }
        }
        // Custom SmoothDamp for Quaternion
        Quaternion SmoothDampQuaternion(
            Quaternion current,
            Quaternion target,
            ref float velocity,
            float smoothTime,
            float maxSpeed,
            float deltaTime
        )
        {
            // The remaining angle between current and target is smoothed toward zero, and the
            // rotation is turned toward the target by the angle covered this step.
            float currentAngle = Quaternion.Angle(current, target);

            // Only the scalar gap is smoothed; for example, a 30° gap reduced to 25° this step
            // becomes a 5° turn in the line below.
            float newAngle =
                Mathf.SmoothDamp(
                    currentAngle,
                    0f,
                    ref velocity,
                    smoothTime,
                    maxSpeed,
                    deltaTime
                );

            // RotateTowards never passes the target, and the Max keeps the step from going
            // negative if the smoothed angle rises above the current one.
            return Quaternion.RotateTowards(current, target, Mathf.Max(0f, currentAngle - newAngle));
        }

        void OnDrawGizmosSelected()
        {
            if (referenceCamera == null) return;

            // Cyan shows the follow point derived from the offset, and yellow links the camera to
            // this object; both are drawn only while the object is selected in the editor.
            Gizmos.color = Color.cyan;

            Vector3 drawPosition =
                useLocalOffset
                ? transform.TransformPoint(positionOffset)
                : transform.position + positionOffset;

            Gizmos.DrawLine(transform.position, drawPosition);
            Gizmos.DrawWireSphere(drawPosition, 0.2f);

            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(referenceCamera.transform.position, transform.position);
        }
    }
}
