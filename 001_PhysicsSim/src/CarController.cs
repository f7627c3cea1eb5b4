/*
 * Moves this object along a straight line between two points, in proportion to how much of a total
 * distance has been covered. It also turns the object to face along that line and rolls any wheel
 * transforms by the change in distance. Awake caches the two end positions, and ResetToStart and
 * SetProgress cache them first if that has not happened yet. _lastDistance links the calls:
 * SetProgress spins the wheels by the difference from the previous call, and ResetToStart sets it
 * back to zero.
 */
using UnityEngine;

namespace PhysicsSim
{
    public class CarController : MonoBehaviour
    {
        public Transform startPoint;
        [Tooltip("Where the car sits at distance = totalDistance.")]
        public Transform endPoint;

        [Header("Wheels (optional — for rolling animation)")]
        public Transform[] wheels;
        [Tooltip("Visual wheel radius in metres. Affects spin speed only.")]
        public float wheelRadius = 0.35f;

        [Header("Feel")]
        [Tooltip("Smoothing for car position. 0 = instant, higher = smoother.")]
        public float positionSmoothing = 0f;

        // Internal cache of the track.
        private Vector3 _startPos;
        private Vector3 _endPos;
        private float _trackLength;
        /// <summary>
        /// Distance passed to the previous SetProgress call. Wheel rotation is driven by the
        /// difference from this value.
        /// </summary>
        private float _lastDistance;
        private bool _initialised;

        void Awake()
        {
            CacheTrack();
        }

        void CacheTrack()
        {
            // The end points are read only once. Moving startPoint or endPoint afterwards does not
            // move the track, because _initialised stays true.
            if (startPoint == null || endPoint == null)
            {
                // Fall back: a 10-metre track along the X axis from where the car started.
                _startPos = transform.position;
                _endPos   = transform.position + Vector3.right * 10f;
            }
            else
            {
                _startPos = startPoint.position;
                _endPos   = endPoint.position;
            }
            _trackLength = Vector3.Distance(_startPos, _endPos);
            _initialised = true;
        }

        /// <summary>Move the car back to the start of the track.</summary>
        public void ResetToStart()
        {
            if (!_initialised) CacheTrack();
            transform.position = _startPos;
            FaceTravelDirection();
            _lastDistance = 0f;
        }

        /// <summary>Place the car along the track at the given distance covered.</summary>
        public void SetProgress(float distanceCovered, float totalDistance)
        {
            if (!_initialised) CacheTrack();

            // Avoid NaNs / divide-by-zero when totalDistance hasn't been calculated yet.
            if (totalDistance <= 0.0001f) return;

            // For example, 30 m covered of 120 m gives t = 0.25, a quarter of the way along.
            // Values beyond the total clamp to the end point.
            float t = Mathf.Clamp01(distanceCovered / totalDistance);
            Vector3 target = Vector3.Lerp(_startPos, _endPos, t);

            if (positionSmoothing > 0f)
                transform.position = Vector3.Lerp(transform.position, target,
                    1f - Mathf.Exp(-positionSmoothing * Time.deltaTime));
            else
                transform.position = target;

            FaceTravelDirection();
            // The delta is negative when distance goes down, which spins the wheels backward. The
            // early return above leaves _lastDistance unchanged.
            SpinWheels(distanceCovered - _lastDistance);
            _lastDistance = distanceCovered;
        }

        void FaceTravelDirection()
        {
            Vector3 dir = _endPos - _startPos;
            // If the start and end coincide, the rotation is left as it is rather than calling
            // LookRotation with a zero vector.
            if (dir.sqrMagnitude > 0.0001f)
                transform.rotation = Quaternion.LookRotation(dir.normalized, Vector3.up);
        }

        void SpinWheels(float deltaMetres)
        {
            if (wheels == null || wheels.Length == 0 || wheelRadius <= 0f) return;
            // Circumference = 2πr → degrees rotated = (deltaMetres / r) * (180/π).
            float degrees = (deltaMetres / wheelRadius) * Mathf.Rad2Deg;
            foreach (var w in wheels)
            {
                if (w == null) continue;
                w.Rotate(Vector3.right, degrees, Space.Self);
            }
        }
    }
}
