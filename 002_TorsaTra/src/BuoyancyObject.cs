using UnityEngine;
using TMPro;

[RequireComponent(typeof(Rigidbody))]
public class BuoyancyObject : MonoBehaviour
{
    [Header("Refs")]
    public TextMeshPro weightLabel;

    [Header("Properties")]
    public float mass;              // kg
    public float size;              // Scene Size (m)
    public float density;           // kg/m3
    public float currentSubmergedVol; // For FBD
    public bool isBeingDragged; // Flag for FBD

    private Rigidbody _rb;
    private const float WATER_DENSITY = 1000f;
    /// <summary>
    /// Starts far below any scene, so the object gets no buoyancy until SetWaterLevel is called.
    /// </summary>
    private float _waterLevelY = -999f;

    private Vector3 _mouseOffset;
    private float _zCoord;
    private float _fixedX;
    private float _fixedZ;

    void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        _rb.interpolation = RigidbodyInterpolation.Interpolate; // smooth visuals
        _rb.collisionDetectionMode = CollisionDetectionMode.Continuous; // no tunnelling
        // Constraint: Lock Rotation
        _rb.constraints = RigidbodyConstraints.FreezeRotation;
    }

    public void Initialize(float dens, float s, Material mat)
    {
        GetComponent<Renderer>().material = mat;
        density = dens;
        UpdateSize(s);
    }

    public void UpdateSize(float newSize)
    {
        size = newSize;
        // Cube Volume = S^3
        // Density stays constant,
        // so Mass MUST Increase as we get bigger (Volume^3 growth)
        
        float volCubic = size * size * size;
        // Example: density 1000 and size 0.5 give 0.125 m³, which is 125 kg.
        mass = density * volCubic;
        
        ApplyPhysicsProps();
    }

    public void UpdateMass(float newMass)
    {
        mass = newMass;
        // Cube Vol = Mass / Density
        // Size = (Vol)^(1/3)
        float calcVol = mass / density;
        size = Mathf.Pow(calcVol, 1f/3f);
        
        ApplyPhysicsProps();
    }

    private void ApplyPhysicsProps()
    {
        _rb.mass = mass;
        transform.localScale = Vector3.one * size;
        
        if (weightLabel) 
            weightLabel.text = $"{mass:F1}kg"; // Simple label
    }

    public void SetWaterLevel(float y) 
    {
        _waterLevelY = y;
    }

    void FixedUpdate()
    {
        if (isBeingDragged) 
        {
             // While dragging, cancel any velocity
             _rb.linearVelocity = Vector3.zero;
             return;
        }

        // Assumes an axis-aligned cube of edge size, which is guaranteed by the frozen rotation.
        float bottom = transform.position.y - size/2;
        
        if (bottom < _waterLevelY) {
            // The depth is clamped to size, so buoyancy stops growing once the object is fully
            // under.
            float floatingDepth = Mathf.Clamp(_waterLevelY - bottom, 0, size);
            float submergedVolume = size * size * floatingDepth;
            
            // Assign to public variable for FBD
            currentSubmergedVol = submergedVolume;

            Vector3 buoyancy = Vector3.up * (WATER_DENSITY * submergedVolume * 9.81f);
            _rb.AddForce(buoyancy);

            // DRAG FOR VISCOSITY (Stop infinite bouncing)
            _rb.linearDamping = 2.0f; 
            _rb.angularDamping = 1.0f;
        }
        else 
        {
             // AIR DRAG (Falling) - Normal
             currentSubmergedVol = 0; // Reset when out
             _rb.linearDamping = 0.05f; 
        }
    }

    void OnMouseDown()
    {
        isBeingDragged = true;
        // While kinematic, the body ignores forces and only the transform moves it.
        _rb.isKinematic = true; // Disable physics while dragging to prevent turbulence
        _zCoord = Camera.main.WorldToScreenPoint(transform.position).z;
        
        // Lock X and Z at start of drag to capture the "line"
        _fixedX = transform.position.x;
        _fixedZ = transform.position.z;

        // Calculate the offset between object center and mouse position
        Vector3 mouseWorldPos = GetMouseWorldPos();
        // Keeps the grab point under the cursor, so the object does not jump to center on the
        // mouse.
        _mouseOffset = transform.position - mouseWorldPos;
    }

    void OnMouseDrag()
    {
        // Calculate new Y based on mouse input
        float newY = GetMouseWorldPos().y + _mouseOffset.y;
        
        // Enforce the "Line": Ignore X/Z drift
        transform.position = new Vector3(_fixedX, newY, _fixedZ);
    }

    void OnMouseUp()
    {
        isBeingDragged = false;
        _rb.isKinematic = false; // Re-enable physics
    }

    private Vector3 GetMouseWorldPos()
    {
        Vector3 mousePoint = Input.mousePosition;
        // Uses the depth captured when the grab began, so the drag plane stays fixed.
        mousePoint.z = _zCoord;
        return Camera.main.ScreenToWorldPoint(mousePoint);
    }
}
