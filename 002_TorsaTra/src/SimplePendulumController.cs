/*
 * Shows the energies, length, mass and angle of a bob hanging on a hinge joint. Each frame redraws
 * the rope to the bob and copies friction into the hinge spring's damper. It measures the angle
 * between the anchor's and bob's up axes, signs it by the bob's x, and refreshes the length, mass
 * and energy labels. Length is shown relative to the anchor-to-bob distance recorded in Start. PE
 * uses the height above the lowest point, length·(1 − cos angle).
 */
using TMPro;
using UnityEngine;

public class SimplePendulumController : MonoBehaviour
{
    public Transform anchor;
    public GameObject bob;
    public float angle;
    public float signedAngle;
    public float l;

    [Range(0.1f, 1.5f)]
    public float bobMass = 0.1f;
    [Range(0, 5f)]
    public float friction;
    
    public float length = 1f;
    public float g = 9.81f;

    private DragPositionControl dragPositionControl; 
    
    public LineRenderer pendulumLineRenderer;

    public HingeJoint bobHingeJoint;
    private JointSpring spring;

    private Rigidbody bobRb;

    private float offsetLength;

    public TextMeshProUGUI peText;
    public TextMeshProUGUI keText;
    public TextMeshProUGUI teText;
    public TextMeshProUGUI lText;
    public TextMeshProUGUI mText;
    public TextMeshProUGUI negAngleText;
    public TextMeshProUGUI posAngleText;

    [SerializeField]
    Vector3 bobPos;
    // Start is called before the first frame update
    void Start()
    {
        dragPositionControl = bob.GetComponent<DragPositionControl>();
        dragPositionControl.OnDrag += OnBobDrag;
        angle = GetAngle();
        // JointSpring is a struct, so the copy must be written back to the joint after it changes,
        // which Update does every frame.
        spring = bobHingeJoint.spring;
        bobRb = bob.GetComponent<Rigidbody>();
        // Reference distance that makes the shown length 1 at start.
        offsetLength = Vector3.Distance(anchor.position, bob.transform.position);
        
        UpdateL();
    }

    void UpdateL()
    {
        length = Vector3.Distance(anchor.position, bob.transform.position) / offsetLength;
        lText.text = $"{length:F2}";
        // Places the label at the rope's midpoint.
        lText.transform.position = (anchor.position + bob.transform.position) / 2;
    }
    
    void OnBobDrag(Vector3 vector)
    {
        angle = GetAngle();
    }

    float GetAngle()
    {
        // Vector3.Angle is unsigned, in the range 0..180 degrees; Update picks the side from the
        // bob's x.
        return Vector3.Angle(anchor.up, bob.transform.up);
    }
    
    // Update is called once per frame
    void Update()
    {
        pendulumLineRenderer.SetPosition(1, bob.transform.position);
        spring.damper = friction;
        bobHingeJoint.spring = spring;
        angle = GetAngle();
        // The side test uses world x = 0, not the anchor's x.
        if (bob.transform.position.x < 0)
        {
            signedAngle = - angle;
            posAngleText.text = "";
            negAngleText.text = $"{signedAngle:F1}°";
        }
        else
        {
            signedAngle = angle;
            negAngleText.text = "";
            posAngleText.text = $"{signedAngle:F1}°";
        }
        UpdateL();
        UpdateMass();
        UpdateResults();
    }

    void UpdateMass()
    {
        bobRb.mass = bobMass;
        mText.text = $"{bobMass:F2}";
        mText.transform.position = new Vector3(bob.transform.position.x, bob.transform.position.y, bob.transform.position.z - 1);
    }

    void UpdateResults()
    {
        float pe = GetPotentialEnergy();
        float ke = GetKineticEnergy();
        peText.text = $"PE = {pe:F2}";
        keText.text = $"KE = {ke:F2}";
        teText.text = $"TE = {pe + ke:F2}";
    }

    void UpdateGravityConstant()
    {
        g = Physics.gravity.y;
    }

    float GetKineticEnergy()
    {
        // ½·m·v² from the bob's current velocity.
        float v = bobRb.linearVelocity.magnitude;
        // Example: 0.5 kg at 2 m/s gives 1.
        return 0.5f * bobMass * v * v;
    }

    float GetPotentialEnergy()
    {
        float h = GetH();
        // Example: length 1 and angle 60° give h = 0.5; with g 9.81 and mass 0.1, PE =
        // 0.1·9.81·0.5 ≈ 0.49.
        return bobMass * g * (length - h);
    }
    
    float GetH()
    {
        return length * Mathf.Cos(Mathf.Deg2Rad * angle);
    }

    void ResetPendulum()
    {
        // Restores the serialized local position of the bob.
        bob.transform.localPosition = bobPos;
    }
}
