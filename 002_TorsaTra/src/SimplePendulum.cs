/*
 * Lets the user drag a physics pendulum bob, then measures and shows its swing. Start subscribes
 * to the bob's drag events, caches the hinge spring and rigidbody, and sets length 1. A drag turns
 * the hinge spring off; on release the angle is stored and shown, and the spring comes back on
 * three seconds later. Each frame Update redraws the string, shows the signed angle in one of two
 * labels, and times a period from reversals of the bob's x movement. The public Update methods
 * change length, mass, damping and global gravity, and OnDisable puts gravity back to 9.81
 * downward.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class SimplePendulum : MonoBehaviour
{
    public Transform anchor;//pendulum anchor
    public GameObject bob;//pendulum bob
    public float angle;
    public float signedAngle;
    
    [Range(0.1f,1.5f)]
    public float bobMass=0.1f;
    [Range(0.1f,3f)]
    public float l;
    float startAngle;

    DragPositionControl dragPositionControl;
    public LineRenderer pendulumLineRenderer;
    [Range(0f, 5)]
    public float friction;
    public HingeJoint bobHingeJoint;
    JointSpring spring;
    Rigidbody bobRb;
    public float length=1;
    public float g=9.81f;
    public TextMeshProUGUI positiveAngleText;
    public TextMeshProUGUI negativeAngleText;
    public TextMeshProUGUI timePeriodText;
    public TextMeshProUGUI angleText;
    public TextMeshProUGUI lengthText;
    public TextMeshProUGUI gravityText;
    public TextMeshProUGUI massText;
    public TextMeshProUGUI dragText;
    float time;
    float previousX;
    float previousDx;
    void Start()
    {
        dragPositionControl=bob.GetComponent<DragPositionControl>();
        dragPositionControl.OnDrag+=OnBobDrag;
        dragPositionControl.OnDragStart += OnBobDragStart;
        dragPositionControl.OnDragRelease += OnBobDragStop;
        // GetAngle is unsigned, from 0 to 180; GetSignedAngle and UpdateAngle pick the side from
        // world x.
        angle= GetAngle();
        spring = bobHingeJoint.spring;
        bobRb = bob.GetComponent<Rigidbody>();
        UpdateL(1);
    }

    private void OnBobDragStop()
    {
        previousX=bob.transform.position.x;
        previousDx = 0;
        time = 0;
        StartCoroutine(SetSpringAfterAWhile());
        // The sign of startAngle decides which kind of x reversal UpdateTimePeriod counts as a
        // period.
        startAngle = GetSignedAngle();
        ShowAngle(startAngle);
    }
    IEnumerator SetSpringAfterAWhile()
    {
        yield return new WaitForSeconds(3f);
        bobHingeJoint.useSpring = true;
    }
    private void OnBobDragStart()
    {
        time = 0;
        bobHingeJoint.useSpring = false;
    }

    private void OnBobDrag(Vector3 vector)
    {
        angle=GetAngle();
    }

    float GetAngle()
    {
      return Vector3.Angle(anchor.up, bob.transform.up);
    }
    
    float GetSignedAngle()
    {
        // World x 0 is the dividing line between negative and positive angles.
        if (bob.transform.position.x < 0)
            return -GetAngle();
        return GetAngle();
    }

    public void UpdateL(float l)
    {
        this.l = l;
        // The hinge anchor sits l·10 up the bob's y axis; l 1.5 puts it 15 units up.
        bobHingeJoint.anchor = new Vector3(0, l*10, 0);
        ShowLength(l);
    }
    // Update is called once per frame
    void Update()
    {
        // time keeps running during a drag. Drag start and release reset it, so the first period
        // is measured from the release.
        time += Time.deltaTime;
        pendulumLineRenderer.SetPosition(0, anchor.position);
        pendulumLineRenderer.SetPosition(1, bob.transform.position);
        UpdateAngle();
        UpdateTimePeriod();
    }

    private void UpdateAngle()
    {
        angle = GetAngle();
        if (bob.transform.position.x < 0)
        {
            signedAngle = -angle;
            positiveAngleText.text = "";
            // F1 keeps one decimal, so −12.34 shows as "−12.3°".
            negativeAngleText.text = $"{(signedAngle):F1}°";
        }
        else
        {
            signedAngle = angle;
            negativeAngleText.text = "";
            positiveAngleText.text = $"{(signedAngle):F1}°";
        }
    }

    private void UpdateTimePeriod()
    {
        // For a release on the left the bob first moves right, so a count is taken when x
        // starts increasing again after decreasing; a release on the right counts when x starts
        // decreasing again after increasing. The shown time is one full period.
        float dx = bob.transform.position.x - previousX;
        if (startAngle < 0)
        {
            if (dx > 0 && previousDx < 0)
            {
                ShowTimePeriod(time);
                // Resetting here makes the next count measure only the following period.
                time = 0;
            }
        }
        else
        {
            if (dx < 0 && previousDx > 0)
            {
                ShowTimePeriod(time);
                time = 0;
            }
        }

        // previousDx keeps its last nonzero value, so frames where the bob does not move cannot
        // hide a reversal.
        if (dx != 0)
            previousDx = dx;
        previousX = bob.transform.position.x;
    }

    public void UpdateMass(float mass)
    {
        bobMass = mass;
        bobRb.mass = bobMass;
        ShowMass(mass);
    }

    public void UpdateDrag(float drag)
    {
        friction = drag;
        // JointSpring is a struct, so the cached copy has to be assigned back to the hinge for the
        // new damper to take effect.
        spring.damper = friction;
        bobHingeJoint.spring=spring;
        ShowFriction(friction);
    }

    public void UpdateG(float gravity)
    {
        g = gravity;
        // Physics.gravity is global and acts on every rigidbody in the scene, not only the bob.
        Physics.gravity = Vector3.down * g;
        ShowGravity(gravity);
    }

    void OnDisable() {
        Physics.gravity=Vector3.down*9.81f;
    }

    private void ShowAngle(float angle)
    {
        if(angleText!=null)
        angleText.text=$"(θ): {(angle):F2}°";
        
    }
    private void ShowLength(float length)
    {
        if(lengthText!=null)
        lengthText.text=$"(L): {(length):F2}";
    }
    private void ShowGravity(float gravity)
    {
        if(gravityText!=null)
        gravityText.text=$"(g): {(gravity):F2}";
    }
    private void ShowMass(float mass)
    {
        if(massText!=null)
        massText.text=$"(m): {(mass):F2}";
    }
    private void ShowFriction(float friction)
    {
        if(dragText!=null)
        dragText.text=$": {(friction):F2}";
    }
    private void ShowTimePeriod(float time)
    {
        // F3 shows the period in seconds to three decimals.
        if(timePeriodText!=null)
        timePeriodText.text=$"(T): {(time):F3}";
    }
}
