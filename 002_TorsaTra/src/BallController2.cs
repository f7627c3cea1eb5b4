using UnityEngine;

/// <summary>
/// Ball dropped inside the train that draws gravity and, in the non-inertial frame, the
/// pseudo-force as line renderers.
/// </summary>
public class BallController2 : MonoBehaviour
{
    [Header("Physics Settings")]
    public float mass = 1f;
    // No drag to ensure pure free fall

    [Header("Visual Settings")]
    public Color trailColor = Color.blue;
    public float trailWidth = 0.05f;
    public float trailTime = 3f;

    
    [Header("Force Visualization")]
    public bool showForceVectors = true;
    /// <summary>
    /// Drawn length is force times this scale; with mass 1 and gravity 9.81 the gravity line is
    /// about 0.98 units long.
    /// </summary>
    public float forceVectorScale = 0.1f; // Scale factor for force vector visualization
    
    // Components
    private Rigidbody rb;
    private TrailRenderer trail;
    private LineRenderer gravityVector;
    private LineRenderer pseudoForceVector;
    /// <summary>
    /// The ball must be under a TrainController, since UpdateForceVectors reads its frame type and
    /// acceleration without a null check.
    /// </summary>
    private TrainController trainController;
    
    // State variables
    private bool isDropped = false;
    private Vector3 initialPosition;

    /// <summary>
    /// Components are created in Awake so ResetBall in Start can already clear the trail and the
    /// vector lines.
    /// </summary>
    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        trainController = GetComponentInParent<TrainController>();
        
        // Setup trail
        SetupTrail();
        
        // Setup force vectors
        SetupForceVectors();
    }

    void Start()
    {
        // The start position is recorded before the first reset, and later resets return the ball
        // here.
        initialPosition = transform.position;
        ResetBall();
    }
    
    // Set up the trail renderer
    void SetupTrail()
    {
        // The trail is added at runtime, so the object should not already have a TrailRenderer.
        trail = gameObject.AddComponent<TrailRenderer>();
        // Create a material that works with URP Unlit
        trail.material = new Material(Shader.Find("Universal Render Pipeline/Unlit"));
        trail.startWidth = trailWidth;
        trail.endWidth = trailWidth;
        trail.time = trailTime;
        trail.startColor = trailColor;
        // The trail fades from trailColor to fully transparent along its length.
        trail.endColor = new Color(trailColor.r, trailColor.g, trailColor.b, 0f);
        trail.enabled = false; // Hide trail initially
    }
    
    // Set up force vector visualizations
    void SetupForceVectors()
    {
        // Gravity Vector
        GameObject gravityObj = new GameObject("GravityVector");
        // The vector objects are children of the ball, so their local start point follows it.
        gravityObj.transform.parent = transform;
        gravityObj.transform.localPosition = Vector3.zero;
        gravityVector = gravityObj.AddComponent<LineRenderer>();
        // Create a material that works with URP Unlit
        gravityVector.material = new Material(Shader.Find("Universal Render Pipeline/Unlit"));
        gravityVector.startColor = Color.green;
        gravityVector.endColor = Color.green;
        gravityVector.startWidth = 0.03f;
        gravityVector.endWidth = 0.03f;
        
        // Pseudo Force Vector
        GameObject pseudoForceObj = new GameObject("PseudoForceVector");
        pseudoForceObj.transform.parent = transform;
        pseudoForceObj.transform.localPosition = Vector3.zero;
        pseudoForceVector = pseudoForceObj.AddComponent<LineRenderer>();
        // Create a material that works with URP Unlit
        pseudoForceVector.material = new Material(Shader.Find("Universal Render Pipeline/Unlit"));
        pseudoForceVector.startColor = Color.red;
        pseudoForceVector.endColor = Color.red;
        pseudoForceVector.startWidth = 0.03f;
        pseudoForceVector.endWidth = 0.03f;
    }
    
    /// <summary>
    /// Vectors are redrawn only while the ball is falling and display is turned on.
    /// </summary>
    void FixedUpdate()
    {
        if (isDropped && showForceVectors)
        {
            UpdateForceVectors();
        }
    }
    
    // Update the force vector visualizations
    void UpdateForceVectors()
    {
        // Gravity force vector (always downward)
        Vector3 gravityForce = Physics.gravity * mass;
        DrawForceVector(gravityVector, gravityForce);
        
        // Pseudo-force only in non-inertial frame
        if (trainController.trainType == TrainController.TrainType.NonInertial)
        {
            // Calculate pseudo-force based on train acceleration
            // In the train's non-inertial frame, this force points opposite to the train's acceleration
            float trainAcceleration = trainController.GetCurrentAcceleration();
            // The pseudo-force is -m·a along the ball's forward axis, which assumes the train
            // accelerates along that axis.
            Vector3 pseudoForce = -mass * trainAcceleration * transform.forward;
            
            DrawForceVector(pseudoForceVector, pseudoForce);
        }
        else
        {
            // Hide pseudo-force vector in inertial frame
            pseudoForceVector.positionCount = 0;
        }
    }
    
    // Draw a force vector using a line renderer
    void DrawForceVector(LineRenderer renderer, Vector3 force)
    {
        // Points are given in world space, starting at the ball's current position.
        Vector3 start = transform.position; // Ball's position
        Vector3 end = start + force * forceVectorScale; // Scale for visualization
        
        renderer.positionCount = 2;
        renderer.SetPosition(0, start);
        renderer.SetPosition(1, end);
    }
    
    // Drop the ball and start the motion
    public void DropBall()
    {
        isDropped = true;
        // Kinematic must be turned off for gravity to move the body.
        rb.isKinematic = false;
        rb.useGravity = true;
        
        // Clear any existing trail
        trail.Clear();
        trail.enabled = true;
    }
    
    // Reset the ball to its initial state
    public void ResetBall()
    {
        isDropped = false;
        // Kinematic with zero velocity freezes the ball, so it stays where it is placed.
        rb.isKinematic = true;
        rb.useGravity = false;
        rb.linearVelocity = Vector3.zero;
        transform.position = initialPosition;
        
        // Reset visual components
        trail.enabled = false;
        trail.Clear();
        gravityVector.positionCount = 0;
        pseudoForceVector.positionCount = 0;
    }
    
    // Toggle force vector visualization
    public void ToggleForceVectors(bool show)
    {
        showForceVectors = show;
        
        // Hiding clears the lines at once; showing again waits for the next FixedUpdate while the
        // ball is dropped.
        if (!show)
        {
            gravityVector.positionCount = 0;
            pseudoForceVector.positionCount = 0;
        }
    }
    
    // Check if the ball has been dropped
    public bool IsDropped()
    {
        return isDropped;
    }
}
