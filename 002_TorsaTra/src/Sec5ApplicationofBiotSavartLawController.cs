/*
 * Runs the same three-phase battery cycle of off, forward and reversed current, and adds a choice
 * of straight or circular wire, a magnetic field visual for each wire, auto-rotators and a formula
 * text readout. SetWireType picks which wire and field object are shown. StartStopCurrent advances
 * the phase, and ApplyBatteryState updates scrollers, charges, polarities, field visibility and
 * rotators before AnimateBattery moves the battery. OnMFCalculated from the usage component drives
 * the text, which is written only after SetTextField has supplied a target. ApplyBatteryState
 * relies on SetWireType having chosen a field first.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Sec5ApplicationofBiotSavartLawController : MonoBehaviour
{

    public string definition;

    [SerializeField] private List<Utilities.TextureScroller> textureScrollerCoil;
    [Header("References")]
    public Transform magnet;
    public Transform batteryHolder;

    [SerializeField] private ForceFieldSpawner forceFieldSpawner;
    [SerializeField] private ForceFieldArrow forceFieldArrow;

    [SerializeField] private Transform straightWire;
    [SerializeField] private Transform circularWire;
    [SerializeField] private Transform[] mfs;
    /// <summary>
    /// Set only by SetWireType, to mfs[0] or mfs[1]. It stays null until then, and every phase
    /// shows or hides it.
    /// </summary>
    private Transform magneticField;

    [SerializeField]
    private List<Transform> chargeTransforms = new List<Transform>();

    [Header("Interaction")]
    public float inductionDistance = 0.5f;
    public float minMovementThreshold = 0.001f;

    [Header("Needle")]
    public float maxNeedleAngle = 90f;
    public float needleSmoothness = 8f;

    [Header("Battery Positions")]
    [SerializeField]
    private Vector3 oriPos;
    [SerializeField]
    private Vector3 offPos;
    [SerializeField]
    private List<Utilities.ObjectRotatorAuto> objectRotatorAuto;   

    [Header("Battery Animation")]
    [SerializeField] private float batteryMoveSpeed = 6f;
    [SerializeField] private float batteryRotateSpeed = 6f;
    Coroutine batteryRoutine;

    int currentPhase = 0; // 0 = OFF, 1 = LEFT, 2 = RIGHT
    private UITMPTextGUIs textGUIs;

    [SerializeField] private UsageOfBiotSavatLaw usageOfBiotSavatLaw;
    public UsageOfBiotSavatLaw UsageOfBiotSavatLaw { get => usageOfBiotSavatLaw; }

    void Start()
    {
        batteryRoutine = StartCoroutine(AnimateBattery(offPos, 0f));
        // From here on, each magnetic field value reported by the usage component is forwarded to
        // the formula text.
        usageOfBiotSavatLaw.OnMFCalculated += UsageOfBiotSavatLaw_OnMFCalculated;
    }

    public void SetTextField(UITMPTextGUIs formulaTextField)
    {
        textGUIs = formulaTextField;
    }

    /// <summary>
    /// Returns without writing until SetTextField gives a target. The value is shown in tesla and
    /// microtesla: mf 0.00002 gives 0.000020 T = 20.00 μT.
    /// </summary>
    private void UsageOfBiotSavatLaw_OnMFCalculated(float mf)
    {
        if (textGUIs == null)
            return;

        textGUIs.SetTexts($"\n\nMagnetic Field (B) = {mf:F6} T = {mf * 1e6f:F2} μT");
    }

    /// <summary>
    /// Id 0 selects the straight wire and mfs[0], and any other id selects the circular wire and
    /// mfs[1], so mfs needs two entries.
    /// </summary>
    public void SetWireType(int id)
    {
        if (id == 0)
        {
            straightWire.gameObject.SetActive(true);
            circularWire.gameObject.SetActive(false);
            magneticField = mfs[0];
        }
        else
        {
            straightWire.gameObject.SetActive(false);
            circularWire.gameObject.SetActive(true);
            magneticField = mfs[1];
        }
        
    }

    /// <summary>
    /// Advances 0, 1, 2 and back to 0, applies that state and returns the new phase.
    /// </summary>
    public int StartStopCurrent()
    {
        currentPhase++;
        if (currentPhase > 2)
            currentPhase = 0;

        ApplyBatteryState();
        return currentPhase;
    }

    void ApplyBatteryState()
    {
        if (batteryRoutine != null)
            StopCoroutine(batteryRoutine);

        Vector3 targetPos = batteryHolder.localPosition;
        float targetYRot = 0f;

        switch (currentPhase)
        {
            case 0:
                targetPos.y = offPos.y;
                targetYRot = 0f;

                textureScrollerCoil.ForEach(ts => ts.enabled = false);

                forceFieldSpawner.isPositiveCharge.ForEach(charge => charge = true);
                forceFieldSpawner.chargeTransforms.Clear();

                forceFieldSpawner.ForceFieldArrowHolder.gameObject.SetActive(false);
                forceFieldArrow.enabled = false;

                magneticField.gameObject.SetActive(false);
                
                break;

            case 1:
                forceFieldArrow.enabled = true;
                // The arrow component is enabled, but its holder stays hidden in phase 1.
                forceFieldSpawner.ForceFieldArrowHolder.gameObject.SetActive(false);

                targetPos.y = oriPos.y;
                targetYRot = 0f;

                textureScrollerCoil.ForEach(ts => ts.enabled = true);
                textureScrollerCoil.ForEach(ts => ts.scrollSpeedY *= -1f);

                // The spawner gets a fresh list of the first two charge points here, which phase 0
                // later empties.
                forceFieldSpawner.chargeTransforms = new List<Transform> { chargeTransforms[0], chargeTransforms[1] };
                forceFieldSpawner.isPositiveCharge[0] = true;
                forceFieldSpawner.isPositiveCharge[1] = false;
                forceFieldArrow.chargePolarity[0] = true;
                forceFieldArrow.chargePolarity[1] = false;

                magneticField.gameObject.SetActive(true);
                

                // Each rotator is given the negated GetRotationSpeedDirection value here and again
                // in phase 2, in step with the scroll-speed negation.
                objectRotatorAuto.ForEach(obj => obj.SetRotationSpeed(-1f * obj.GetRotationSpeedDirection()));
                break;

            case 2:
                targetPos.y = oriPos.y;
                targetYRot = 180f;

                // Phase 2 only negates scrolling and swaps polarities. A scroll speed s is -s in
                // phase 1, s again here, and stays s while off.
                textureScrollerCoil.ForEach(ts => ts.scrollSpeedY *= -1f);

                forceFieldSpawner.isPositiveCharge[0] = false;
                forceFieldSpawner.isPositiveCharge[1] = true;
                forceFieldArrow.chargePolarity[0] = false;
                forceFieldArrow.chargePolarity[1] = true;

                magneticField.gameObject.SetActive(true);
                
                objectRotatorAuto.ForEach(obj => obj.SetRotationSpeed(-1f * obj.GetRotationSpeedDirection()));
                break;
        }

        batteryRoutine = StartCoroutine(
            AnimateBattery(targetPos, targetYRot)
        );
    }

    IEnumerator AnimateBattery(Vector3 targetPos, float targetYRotation)
    {
        Vector3 startPos = batteryHolder.localPosition;
        Quaternion startRot = batteryHolder.localRotation;
        Quaternion endRot = Quaternion.Euler(0, targetYRotation, 0);

        float t = 0f;

        while (t < 1f)
        {
            // At batteryMoveSpeed 6 the move and turn take about 1/6 second. Any overshoot past 1
            // is clamped by Lerp and Slerp and then snapped exactly.
            t += Time.deltaTime * batteryMoveSpeed;

            batteryHolder.localPosition =
                Vector3.Lerp(startPos, targetPos, t);

            batteryHolder.localRotation =
                Quaternion.Slerp(startRot, endRot, t);

            yield return null;
        }

        // Hard snap for final state
        batteryHolder.localPosition = targetPos;
        batteryHolder.localRotation = endRot;

        if (targetPos == offPos)
            forceFieldSpawner.ForceFieldArrowHolder.gameObject.SetActive(false);
    }
}
