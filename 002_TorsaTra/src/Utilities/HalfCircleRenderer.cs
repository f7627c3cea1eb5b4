using UnityEngine;

namespace Utilities
{
    public class HalfCircleRenderer : MonoBehaviour
    {
        public LineRenderer lineRenderer; // LineRenderer component for rendering the half circle
        public int segments = 50; // Number of segments to make up the half circle
        public float radius = 5.0f; // Radius of the half circle

        [SerializeField]
        private float scaleSpeed = 0.5f; // Speed of the scaling animation

        private Vector3 targetScale; // The target size for the animation

        private void Start()
        {
            // Access the LineRenderer component
            lineRenderer = GetComponent<LineRenderer>();

            if (lineRenderer == null)
            {
                Debug.LogError("Line Renderer component not found!");
                return;
            }

            // Generate the half circle
            CreateHalfCircle();

            // Set the initial target scale based on the object name
            if (transform.name.Contains("-"))
            {
                // A name containing "-" scales to negative values, which mirrors the arc on all
                // axes.
                targetScale = new Vector3(-0.7f, -0.7f, -0.7f); // Object with "-" will scale to -0.7
                scaleSpeed = 0.4f;
            }
            else
            {
                targetScale = new Vector3(0.75f, 0.75f, 0.75f); // Otherwise, scale to 0.75
                scaleSpeed = 0.5f;
            }
        }

        // Function to create a half circle using LineRenderer
        void CreateHalfCircle()
        {
            // Set the number of points in the LineRenderer
            lineRenderer.positionCount = segments + 1;

            lineRenderer.useWorldSpace = false; // Ensure the points are in local space relative to the object

            // Define the angular step (180 degrees for half the circle)
            float angleStep = 180f / segments; // Divide by segments to complete half circle

            // Loop to place the points along the half circle edge
            for (int i = 0; i <= segments; i++)
            {
                float angle = i * angleStep;
                float x = radius * Mathf.Cos(angle * Mathf.Deg2Rad); // X-coordinate
                float y = radius * Mathf.Sin(angle * Mathf.Deg2Rad); // Y-coordinate

                // Position the points in a 2D circle 
                Vector3 boundaryPoint = new Vector3(x, y, 0); // Set Z-coordinate to 0 for 2D plane

                lineRenderer.SetPosition(i, boundaryPoint);
            }
        }

        private void Update()
        {
            // Smoothly scale the object towards the target scale, making the scaling animation
            transform.localScale = Vector3.MoveTowards(transform.localScale, targetScale, scaleSpeed * Time.deltaTime);
        }
    }
}
