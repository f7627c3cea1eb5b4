/*
 * Pushes the roller with a steady force along +x every physics step and shows its x speed before
 * and after the force changes. A tap on the arrow raises the force to initForce plus the tapped
 * amount, records the old speed as v1 and reads v2 one physics step later; the arrow keeps its
 * start offset from the roller each frame. Setting reset to true runs ResetSimulation on the next
 * Update.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class WorkEnergyTheorem : MonoBehaviour
{
    public GameObject roller;
    public GameObject forceArrow;

    public float initForce = 1f;

    private Rigidbody rollerRb;

    private Vector3 offset;

    private ScaleOnTap scaleOnTap;

    volatile private float currentForce;

    public TextMeshProUGUI v1Text;
    public TextMeshProUGUI v2Text;
    
    private float previousVelocity;

    public bool forceApplied;
    private float timeStarted;

    public Vector3 rollerInitPosition;

    public bool reset;

    void Start()
    {
        rollerRb = roller.GetComponent<Rigidbody>();
        offset = roller.transform.position - forceArrow.transform.position;
        scaleOnTap = forceArrow.GetComponent<ScaleOnTap>();

        scaleOnTap.OnTap += OnForceApply;

        currentForce = initForce;

        ApplyForce();
        SetInitVelocity();
    }

    private void ApplyForce()
    {
        // ForceMode.Force is scaled by the step time, so the same force each FixedUpdate gives
        // steady acceleration.
        rollerRb.AddForce(Vector3.right * currentForce, ForceMode.Force);
    }

    private void OnForceApply(float force)
    {
        SetInitVelocity();

        forceApplied = true;
        currentForce = initForce + force;
        ApplyForce();

        // The speed is read after the next physics step, so v2 shows the speed after the new force
        // is integrated.
        StartCoroutine(ShowNewVelocity());
    }

    private void SetInitVelocity()
    {
        // Stores the x speed before the force changes.
        previousVelocity = rollerRb.linearVelocity.x;
    }

    private IEnumerator ShowNewVelocity()
    {
        yield return new WaitForFixedUpdate();
        v2Text.text = $"v<sub>2</sub> = {rollerRb.linearVelocity.x:F2}";
    }

    void Update()
    {
        timeStarted += Time.deltaTime;

        // Rewritten every frame, so v1 changes only when previousVelocity is updated.
        v1Text.text = $"v<sub>1</sub> = {previousVelocity:F2}";

        if (reset)
        {
            reset = false;
            ResetSimulation();
        }
    }

    private void FixedUpdate()
    {
        ApplyForce();
    }

    private void LateUpdate()
    {
        // Runs after Update, so the arrow follows the roller's latest position for the frame.
        forceArrow.transform.position = roller.transform.position - offset;
    }

    public void ResetSimulation()
    {
        currentForce = initForce;
        // Both velocities are zeroed before the read, so v1 shows 0 after a reset.
        rollerRb.linearVelocity = Vector3.zero;
        rollerRb.angularVelocity = Vector3.zero;                
        SetInitVelocity();

        roller.transform.position = rollerInitPosition;

        forceArrow.transform.position = rollerInitPosition - offset;
    }
}
