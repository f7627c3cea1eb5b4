/*
 * Pushes a roller with a force on every physics step and shows elapsed time, work W = F·distance
 * and power P = W/t. Tapping the force arrow restarts the measurement from the roller's current
 * position and sets the force to the base force plus the tap value. LateUpdate keeps the arrow at
 * the offset from the roller captured in Start. GetRelationPFV supplies the alternative reading P
 * = F·|v|.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PowerController : MonoBehaviour
{

    public UnityEngine.GameObject roller;
    public UnityEngine.GameObject forceArrow;
    public float initForce = 1f;
    public float rollerMass = 1f;

    private Rigidbody rollerRb;
    private Vector3 offset;
    private ScaleOnTap scaleOnTap;

    private volatile float currentForce;
    public TextMeshProUGUI WText;
    public TextMeshProUGUI tText;
    public TextMeshProUGUI PText;

    private float previousVelocity;
    public bool forceApplied;
    private float timeStarted;

    public Vector3 rollerInitPosition;

    public bool reset;

    private Vector3 rollerLastPosition;
    private float w;
    private float p;

    // Start is called before the first frame update
    void Start()
    {
        rollerRb = roller.GetComponent<Rigidbody>();
        offset = roller.transform.position - forceArrow.transform.position;
        scaleOnTap = forceArrow.GetComponent<ScaleOnTap>();
        scaleOnTap.OnTap += OnForceApply;
        currentForce = initForce;
        // One push in Start; FixedUpdate then adds the current force on every physics step.
        ApplyForce();
        SetInitVelocity();
        rollerLastPosition = rollerInitPosition;

    }

    void ApplyForce()
    {
        rollerRb.AddForce(Vector3.right * currentForce, ForceMode.Force);
    }

    void OnForceApply(float force)
    {
        timeStarted = 0;
        rollerLastPosition = roller.transform.position;
        SetInitVelocity();
        forceApplied = true;
        // The tap value is added to the base force rather than the current one, so repeated taps
        // don't accumulate. Example: initForce 1 and a tap value of 2.5 give 3.5.
        currentForce = initForce + force;
        ApplyForce();
    }

    void SetInitVelocity()
    {
        previousVelocity = rollerRb.linearVelocity.x / timeStarted;
    }

    IEnumerator ShowNewVelocity()
    {
        yield return new WaitForEndOfFrame();
    }

    // Update is called once per frame
    void Update()
    {
        
        timeStarted += Time.deltaTime;
        // Straight-line distance from the position saved at the last tap or reset, not the path
        // length.
        float distance = Vector3.Distance(rollerLastPosition, roller.transform.position);
        
        w = currentForce * distance;
        // Example: F = 2 over 1.5 m in 0.5 s gives W = 3 and P = 6.
        p = w / timeStarted;
        
        tText.text = $"t = {timeStarted:F2}s";
        WText.text = $"W = {w:F2}";
        PText.text = $"P = W / t = {p:F2}";
    }

    void FixedUpdate()
    {
        // ForceMode.Force spreads the force over the step, so the push stays continuous while the
        // component runs.
        ApplyForce();
    }

    private void LateUpdate()
    {
        // Runs after physics has moved the roller this frame, so the arrow follows without lag.
        forceArrow.transform.position = roller.transform.position - offset;
    }

    public void ResetSimulation()
    {
        timeStarted = 0f;
        currentForce = initForce;
        rollerRb.linearVelocity = Vector3.zero;
        rollerRb.angularVelocity = Vector3.zero;
        SetInitVelocity();
        roller.transform.position = rollerInitPosition;
        rollerLastPosition = rollerInitPosition;
        // The arrow is placed from the start position with the same offset so it lines up even
        // before LateUpdate runs.
        forceArrow.transform.position = rollerInitPosition - offset;
    }

    public float GetRelationPFV()
    {
        return currentForce * rollerRb.linearVelocity.magnitude;
    }
}
