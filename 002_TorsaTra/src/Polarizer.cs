using UnityEngine;

/// <summary>
/// Holds a polarizer's angle in degrees and keeps its transform rotation and its optional indicator
/// line matching it.
/// </summary>
public class Polarizer : MonoBehaviour
{
    [SerializeField] private float angle = 0f;
    [SerializeField] private Material material;
    [SerializeField] private LineRenderer angleIndicator;
    
    private Quaternion initialRotation;

    /// <summary>
    /// The angle set during SetupPolarizers runs before Start, so UpdateRotation runs again here
    /// with the initialRotation captured in Awake.
    /// </summary>
    private void Awake()
    {
        // Store initial rotation
        initialRotation = transform.rotation;
    }

    private void Start()
    {
        UpdateRotation();
        
        // Create angle indicator if not set in inspector
        if (angleIndicator == null)
        {
            CreateAngleIndicator();
        }
    }

    private void CreateAngleIndicator()
    {
        angleIndicator = gameObject.AddComponent<LineRenderer>();
        angleIndicator.positionCount = 2;
        angleIndicator.startWidth = 0.02f;
        angleIndicator.endWidth = 0.02f;
        angleIndicator.material = new Material(Shader.Find("Unlit/Color"));
        angleIndicator.material.color = Color.white;
        UpdateAngleIndicator();
    }

    private void UpdateAngleIndicator()
    {
        if (angleIndicator != null)
        {
            // Positions are in world space at the time of the call; moving the polarizer later
            // leaves the line behind until the angle changes.
            Vector3 center = transform.position;
            float length = 0.5f; // Length of indicator line
            
            // Calculate indicator line position
            float rad = angle * Mathf.Deg2Rad;
            Vector3 offset = new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0) * length;
            
            angleIndicator.SetPosition(0, center);
            angleIndicator.SetPosition(1, center + offset);
        }
    }

    public float Angle
    {
        get { return angle; }
        set 
        { 
            // C# % keeps the sign, so -90 stays -90 and 450 becomes 90; the range is (-360, 360).
            angle = value % 360f;
            UpdateRotation();
            UpdateAngleIndicator();
        }
    }

    private void UpdateRotation()
    {
        // Apply rotation around Z axis relative to initial rotation
        transform.localRotation = initialRotation * Quaternion.Euler(90f, 0f, angle);
    }

    private void OnMouseDown()
    {
        PolarizationController.Instance.StartRotatingPolarizer(this);
    }
}
