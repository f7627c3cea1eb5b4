using UnityEngine;

/// <summary>
/// Drags this object around center, inside the first quadrant, and shows the latitude λ and
/// effective gravity g' derived from its angle.
/// </summary>
public class DragInQuadrant : MonoBehaviour
{
    public float maxDistance = 10f;
    public float minDistance = 2f;

    public Transform center;

    //All Formulas
    private float g = 9.8f;
    /// <summary>
    /// Earth's rotation rate in rad/s and its radius in metres, in SI units to match g in m/s².
    /// </summary>
    private float omega = 7.292116e-5f;
    private float radius = 6.38e+6f;

    private Camera mainCamera;
    private bool isDragging = false;
    private Vector3 offset; // Offset between mouse and object
    private float angle;
    [SerializeField] private TMPro.TextMeshProUGUI m_LambdaText;
    [SerializeField] private TMPro.TextMeshProUGUI m_gPrimeText;

    void Start()
    {
        mainCamera = Camera.main;
    }

    void Update()
    {
        // Check for mouse input
        if (Input.GetMouseButtonDown(0)) // Left mouse button
        {
            Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
            // A drag only begins if the first collider under the mouse is this object's.
            if (Physics.Raycast(ray, out RaycastHit hit) && hit.transform == transform)
            {
                isDragging = true;
                Vector3 mouseWorldPosition = GetMouseWorldPosition();
                offset = transform.position - mouseWorldPosition;
            }
        }

        if (Input.GetMouseButton(0) && isDragging)
        {
            Vector3 newPosition = GetMouseWorldPosition() + offset;
            // The mouse is projected onto z = 0, then the point is pushed to z = -1.
            newPosition.z = -1; // Keep it in 2D plane, adjust if needed

            // Calculate direction from center to point and normalize it
            Vector3 directionToPoint = newPosition - center.position;
            float distance = directionToPoint.magnitude;

            // Clamp the distance within the allowed range
            if (distance > maxDistance)
            {
                directionToPoint = directionToPoint.normalized * maxDistance;
            }
            else if (distance < minDistance)
            {
                // A point exactly at the center normalizes to zero and stays at the center.
                directionToPoint = directionToPoint.normalized * minDistance;
            }

            // Set new position based on clamped distance
            newPosition = center.position + directionToPoint;

            // Apply position within restricted quadrant area
            if (newPosition.x >= 0 && newPosition.y >= 0)
            {
                // Moves only if the point lies at x >= 0 and y >= 0 in world space, measured from
                // the world origin, not from center. At 60 FPS each frame covers about a sixth of
                // the gap.
                transform.position = Vector3.Lerp(transform.position, newPosition, Time.deltaTime * 10f);
            }

            // Calculate the angle of the object relative to the center
            Vector3 direction = transform.position - center.position;
            // Degrees relative to the center, in the -180..180 range, rounded to two decimals.
            angle = Mathf.Round(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg * 100f) / 100f;
        }

        if (Input.GetMouseButtonUp(0))
        {
            isDragging = false;
        }

        // Runs every frame, even when not dragging. Angles from 89 upward show as 90.
        if (angle >= 89)
        {
            angle = 90;
        }

        // Display the angle and the effective gravity
        m_LambdaText.text = "λ = " + (int)angle;
        // At λ = 0, g' = 9.8 - ω²R = 9.8 - 0.0339, shown as 9.77. At λ = 90 it shows 9.80.
        m_gPrimeText.text = "g' = " + CalculateEffectiveGravity(g, omega, radius, angle).ToString("0.00");
    }

    // Get the mouse position in world space
    private Vector3 GetMouseWorldPosition()
    {
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        Plane plane = new Plane(Vector3.forward, Vector3.zero); // XY plane
        plane.Raycast(ray, out float distance);
        return ray.GetPoint(distance);
    }

    /// <summary>
    /// latitude is in degrees. The result reduces to g - ω²R·cos²(latitude).
    /// </summary>
    public static float CalculateEffectiveGravity(float g, float omega, float radius, float latitude)
    {
        // Convert latitude from degrees to radians
        float latitudeRad = latitude * Mathf.Deg2Rad;

        // Calculate the cosine terms
        float cosPhi2 = Mathf.Cos(latitudeRad) * Mathf.Cos(latitudeRad);

        // Calculate the centrifugal effect term
        float centrifugalEffect = (omega * omega * radius * cosPhi2) / g;

        // Calculate and return the new effective gravity acceleration
        float gPrime = g * (1 - centrifugalEffect);

        return gPrime;
    }
}
