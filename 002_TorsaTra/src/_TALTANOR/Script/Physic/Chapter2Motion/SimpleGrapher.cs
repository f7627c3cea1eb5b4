using UnityEngine;

namespace _TALTANOR.Script.Physic.Chapter2Motion
{
    [RequireComponent(typeof(LineRenderer))]
    public class SimpleGrapher : MonoBehaviour
    {
        public float timeScaleX = 1f;    // How stretched horizontally
        public float velocityScaleY = .5f; // How stretched vertically

        private LineRenderer lr;
        private int pointCount;

        // Setup the initial settings
        void Awake()
        {
            lr = GetComponent<LineRenderer>();
            // Starts empty; each AddDataPoint appends one vertex.
            lr.positionCount = 0; // Start with 0 points
            lr.startWidth = 0.2f;
            lr.endWidth = 0.2f;
        }

        // Call this function to add a new line segment to the graph
        public void AddDataPoint(float time, float velocity)
        {
            pointCount++;
            lr.positionCount = pointCount;

            // Map time/velocity to graph position
            Vector3 graphPos = new Vector3(
                time * timeScaleX,
                velocity * velocityScaleY,
                0
            );

            // Points are stored in world space, so moving this object afterwards does not move
            // points already added.
            lr.SetPosition(pointCount - 1, transform.TransformPoint(graphPos)); // Append, converting local to world space
        }

        public void ResetGraph()
        {
            // Clears all points; the scale settings are left unchanged.
            pointCount = 0;
            lr.positionCount = 0;
        }
    }
}
