namespace _SSC.Script.Physic.Chapter9
{
    using System;
    using UnityEngine;
    
    /// <summary>
    /// Draws a laser from this transform that bounces off colliders up to maxReflections times and
    /// is rebuilt every frame.
    /// </summary>
    public class ReflectionsControllers : MonoBehaviour
    {
        public LineRenderer lineRenderer;
        public int maxReflections = 5;
        public float currentLength;

        public float currentLengthRe; // current length when ray is reflected.

        [SerializeField] private float laserShootTime = 10f; //10 seconds
        private float _timer;
        private float _timerRe;
        private bool _isReflected;
        public bool isVisualActive;
        private IRAnglesInfoController _irAnglesInfoController;

        public static Action<bool, Vector3, Transform> OnRayReflected;
        public static Action<Vector3, Transform> OnRayNotReflected;

        private void Update()
        {
            DrawLaser(transform.position, transform.forward);
        }

        private void DrawLaser(Vector3 startPos, Vector3 direction)
        {
            // Reset the position count to 1 (removing last frame's points)
            lineRenderer.positionCount = 1;
            lineRenderer.SetPosition(0, startPos);

            var currentPosition = startPos;
            var currentDirection = direction;

            for (var i = 0; i < maxReflections; i++)
            {
                // Raycast from the current point in the direction of travel
                if (Physics.Raycast(new Ray(currentPosition, currentDirection), out var hit, currentLength))
                {
                    // --- A collision was found ---

                    // 1. Move the starting point of the next ray to the collision point
                    currentPosition = hit.point;

                    // 2. Calculate the new direction using reflection logic
                    currentDirection = Vector3.Reflect(currentDirection, hit.normal);

                    // 3. Add a new point to the visual line
                    lineRenderer.positionCount++;
                    // Point i + 1 always matches the count just increased, because each loop step
                    // adds exactly one point.
                    lineRenderer.SetPosition(i + 1, currentPosition);
                }
                else
                {
                    // _isReflected is never set in this class, so currentLength is always used
                    // here.
                    currentPosition += currentDirection * (!_isReflected ? currentLength : currentLengthRe);
                    lineRenderer.positionCount++;
                    lineRenderer.SetPosition(i + 1, currentPosition);
                    OnRayNotReflected?.Invoke(currentPosition, transform);
                    // A laser that hits something on every pass stops after maxReflections
                    // bounces, with no final free segment and no event.
                    break;
                }
            }
        }
    }
}
