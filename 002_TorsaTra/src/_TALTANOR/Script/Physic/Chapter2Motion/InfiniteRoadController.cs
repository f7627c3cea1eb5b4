using UnityEngine;

namespace _TALTANOR.Script.Physic.Chapter2Motion
{
    /// <summary>
    /// Keeps a fixed set of road pieces cycling around the car along one axis, giving an endless
    /// road.
    /// </summary>
    public class InfiniteRoadController : MonoBehaviour
    {
        [Header("--- Car Reference ---")]
        public Transform car;

        [Header("--- Road Segments (assign 3) ---")]
        public Transform[] roadSegments;

        [Header("--- Moving Direction Axis ---")]
        public bool moveOnX = true;
        public bool moveOnY = false;
        public bool moveOnZ = false;

        [Header("--- Road Length ---")]
        [Tooltip("Length of ONE road segment along the moving axis. MUST match the actual size.")]
        public float roadSegmentLength = 10f;

        private Vector3[] _initialPositions;

        private void Start()
        {
            CacheInitialPositions();
        }

        /// <summary>
        /// Runs in LateUpdate so the car's movement for this frame is already applied before pieces
        /// are wrapped.
        /// </summary>
        private void LateUpdate()
        {
            if (car == null || roadSegments == null || roadSegments.Length == 0) return;

            // Step 1: Check which axis we're moving on
            Vector3 movingAxis = GetMovingAxis();
            if (movingAxis == Vector3.zero) return;  // No axis is checked

            // Step 2: Get car's position along that axis
            float carPos = GetAxisValue(car.position, movingAxis);

            // Step 3: Get total loop distance along that axis
            float totalLength = roadSegmentLength * roadSegments.Length;

            // Step 4: For each road piece...
            foreach (var piece in roadSegments)
            {
                if (piece == null) continue;

                float pieceAxisPos = GetAxisValue(piece.position, movingAxis);

                // Step 5: If car is "too far" from the piece, teleport it
                if (carPos - pieceAxisPos > roadSegmentLength)
                {
                    // Behind the car → move to front
                    piece.position = piece.position + movingAxis * totalLength;
                }
                else if (pieceAxisPos - carPos > totalLength - roadSegmentLength)
                {
                    // In front of the car → move to back
                    piece.position = piece.position - movingAxis * totalLength;
                }
            }
        }

        // ---------------- HELPER FUNCTIONS ----------------

        private void CacheInitialPositions()
        {
            // Positions are captured once at Start. ResetRoad returns pieces to these positions,
            // not to their current layout.
            _initialPositions = new Vector3[roadSegments.Length];
            for (int i = 0; i < roadSegments.Length; i++)
            {
                if (roadSegments[i] != null)
                    _initialPositions[i] = roadSegments[i].position;
            }
        }

        /// <summary>Returns which axis is checked: X > Y > Z</summary>
        private Vector3 GetMovingAxis()
        {
            // Only one axis is used. If several boxes are ticked, X wins over Y, and Y over Z.
            if (moveOnX) return Vector3.right;
            if (moveOnY) return Vector3.up;
            if (moveOnZ) return Vector3.forward;
            return Vector3.zero;
        }

        /// <summary>Returns the value of a Vector3 on the given axis</summary>
        private static float GetAxisValue(Vector3 vec, Vector3 axis)
        {
            // The axis must be one of the three unit vectors from GetMovingAxis. Anything else
            // reads as 0.
            if (axis == Vector3.right) return vec.x;
            if (axis == Vector3.up) return vec.y;
            if (axis == Vector3.forward) return vec.z;
            return 0f;
        }

        // ---------------- RESET ----------------

        /// <summary>Resets all road pieces to their original positions</summary>
        public void ResetRoad()
        {
            if (roadSegments == null || _initialPositions == null) return;

            for (int i = 0; i < roadSegments.Length; i++)
            {
                if (roadSegments[i] != null && i < _initialPositions.Length)
                {
                    roadSegments[i].position = _initialPositions[i];
                }
            }
        }
    }
}
