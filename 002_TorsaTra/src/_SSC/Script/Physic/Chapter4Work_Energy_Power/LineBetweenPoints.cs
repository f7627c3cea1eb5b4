/*
 * Keeps the attached LineRenderer drawn as one segment between two assigned transforms, rewriting
 * both endpoints every frame so the line follows them as they move.
 */
using UnityEngine;

namespace _SSC.Script.Physic.Chapter4Work_Energy_Power
{
    [RequireComponent(typeof(LineRenderer))]
    public class LineBetweenPoints : MonoBehaviour
    {
        [Header("Assign Transforms")] public Transform startPoint;

        public Transform endPoint;

        private LineRenderer _lineRenderer;

        private void Start()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            // LineRenderer line has 2 points
            _lineRenderer.positionCount = 2;
        }

        /// <summary>
        /// Skips the frame while either endpoint is unassigned, leaving the last drawn line as it
        /// was.
        /// </summary>
        private void Update()
        {
            // Make sure a point is assigned
            if (!startPoint || !endPoint)
            {
                return;
            }

            // Update LineRenderer Start and End Point
            _lineRenderer.SetPosition(0, startPoint.position);
            _lineRenderer.SetPosition(1, endPoint.position);
        }
    }
}
