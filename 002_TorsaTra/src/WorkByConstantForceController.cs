/*
 * Simulates a person pushing a box with a force at an adjustable angle and reports work W =
 * F·d·cos θ. Update eases the person toward the angle, mirrors the angle in a fill image and turns
 * the start and reset flags into calls. While force is applied and the angle is at most 90°, each
 * physics step pushes the person's rigidbody along its right axis and raises distance and work
 * events. The person-to-box distance captured on enable places the person on reset and for angles
 * past 90°.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WorkByConstantForceController : MonoBehaviour
{
    public GameObject box;
    public GameObject human;
    public Transform boxInitPosition;
    [Range(0, 100)]
    public float forceMagnitude = 50f; 
    public Vector3 forceDirection = Vector3.forward;
    [Range(0,180)]
    public float angle;
    public float distance;

    private Rigidbody boxRb;
    private Rigidbody humanRb;
    public float rotationSpeed = 2f; 
    public bool applyingForce;

    private float offset;

    public Image angleImage;

    public Animator humanAnimator;

    public bool reset;
    public bool start;
    
    public event System.Action<float> OnWorkUpdate;
    public event System.Action<float> OnDistanceUpdate;

    void OnEnable()
    {
        boxRb = box.GetComponent<Rigidbody>();
        humanRb = human.GetComponent<Rigidbody>();
        // Captured once on enable and later used to place the person on either side of the box.
        offset = Vector3.Distance(box.transform.position, human.transform.position);
        SetAngle(angle);
        // Kinematic until started, so the box ignores forces before the push.
        boxRb.isKinematic = true;
    }
    
    void Update()
    {
        Quaternion targetRotation = Quaternion.Euler(0, -angle, 0);
        // A lerp by deltaTime·speed eases the rotation toward the target instead of snapping to
        // it.
        human.transform.rotation = Quaternion.Lerp(human.transform.rotation, targetRotation, Time.deltaTime * rotationSpeed);
        SetAngle(angle);

        if (start)
        {
            start = false;
            StartSimulation();
        }

        if (reset)
        {
            reset = false;
            ResetSimulation();
        }
    }

    void FixedUpdate()
    {
        // Angles above 90 skip both the push and the events, so no work is reported for them here.
        if (applyingForce && angle <= 90)
        {
            humanRb.AddForce(human.transform.right * forceMagnitude, ForceMode.Force); 

            // Straight-line distance from the start marker, so moving back toward it lowers the
            // reported work.
            distance = Vector3.Distance(boxInitPosition.position, box.transform.position);
            
            OnDistanceUpdate?.Invoke(distance);
            OnWorkUpdate?.Invoke(GetWork());
        }
        
        
    }

    void LateUpdate()
    {
        if(applyingForce)
            angleImage.transform.position = new Vector3(human.transform.position.x, angleImage.transform.position.y, human.transform.position.z);
    }

    private float GetWork()
    {
        // Example: 50 N over 2 m at 60° gives 50·2·0.5 = 50.
        return forceMagnitude * distance * Mathf.Cos(Mathf.Deg2Rad * angle);
    }

    public void SetAngle(float angle)
    {
        this.angle = angle;
        // The fill is a fraction of a full circle: 90° gives 0.25.
        angleImage.fillAmount = angle / 360f;
    }
    
    public void SetForce(float force)
    {
        forceMagnitude = force;
    }
    
    public void StartSimulation()
    {
        boxRb.isKinematic = false;
        
        applyingForce = true;
        
        humanAnimator.SetTrigger("Push");
    }

    public void StopSimulation()
    {
        applyingForce = false;

        boxRb.isKinematic = true;
        
        humanAnimator.SetTrigger("Release");
    }

    public void SetHumanNegativeWorkPosition()
    {
        // Only for 90 < angle ≤ 180: puts the person on the +x side of the box at the captured
        // offset.
        if (angle > 90 && angle <= 180)
        {
            human.transform.position  = new Vector3(box.transform.position.x + offset, human.transform.position.y, human.transform.position.z);
        }
    }
    
    public void ResetSimulation()
    {
        applyingForce = false;
        
        boxRb.isKinematic = true;

        humanAnimator.SetTrigger("Release");
        
        box.transform.position = boxInitPosition.position;
        // Puts the person at the −x offset from the start marker, the side opposite
        // SetHumanNegativeWorkPosition.
        human.transform.position = new Vector3(boxInitPosition.transform.position.x - offset, boxInitPosition.transform.position.y,
            boxInitPosition.transform.position.z);
        // The field is set directly; the next Update calls SetAngle, which refreshes the image.
        angle = 0;
    }
    
}
