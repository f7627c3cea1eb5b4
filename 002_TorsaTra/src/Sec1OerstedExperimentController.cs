/*
 * Cycles a battery-and-coil demonstration through three current states, off, one direction and the
 * reversed direction, each time it is asked to advance. StartStopCurrent advances the phase,
 * ApplyBatteryState sets the coil texture scrollers, the force-field spawner's charges and the
 * arrow's polarities for that phase, and AnimateBattery then moves and turns the battery holder
 * into place. Only one battery animation runs at a time, because each new state stops the previous
 * coroutine before starting its own. The phase order is fixed at 0, 1, 2, 0, so phase 2 builds on
 * what phase 1 set up.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Sec1OerstedExperimentController : MonoBehaviour
{
    public string definition;

    [SerializeField] private List<Utilities.TextureScroller> textureScrollerCoil;
    [Header("References")]
    public Transform magnet;
    public Transform batteryHolder;
    [SerializeField] private ForceFieldSpawner forceFieldSpawner;
    [SerializeField] private ForceFieldArrow forceFieldArrow;


    [SerializeField]
    private List<Transform> chargeTransformsLocla = new List<Transform>();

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

    [Header("Battery Animation")]
    [SerializeField] private float batteryMoveSpeed = 6f;
    [SerializeField] private float batteryRotateSpeed = 6f;
    Coroutine batteryRoutine;

    int currentPhase = 0; // 0 = OFF, 1 = LEFT, 2 = RIGHT

    void Start()
    {
        // The battery starts in the off position with no turn, which matches the initial phase 0.
        batteryRoutine = StartCoroutine(AnimateBattery(offPos, 0f));
    }

    /// <summary>
    /// Advances the phase with wrap-around, applies it and returns the new phase number to the
    /// caller; for example, 2 becomes 0 on the next call.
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

        // Each phase replaces only the y component, so the holder keeps its current x and z.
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

                break;

            case 1:
                forceFieldArrow.enabled = true;
                forceFieldSpawner.ForceFieldArrowHolder.gameObject.SetActive(true);

                targetPos.y = oriPos.y;
                targetYRot = 0f;

                textureScrollerCoil.ForEach(ts => ts.enabled = true);
                // The scroll direction is negated here and again in phase 2, so the sign returns
                // over a full cycle: starting at s, it is -s in phase 1, s in phase 2, and stays s
                // while off.
                textureScrollerCoil.ForEach(ts => ts.scrollSpeedY *= -1f);

                // Phase 1 gives the spawner a fresh list holding the first two local charge
                // points, and phase 0 later empties that list with Clear.
                forceFieldSpawner.chargeTransforms = new List<Transform> { chargeTransformsLocla[0], chargeTransformsLocla[1] };
                forceFieldSpawner.isPositiveCharge[0] = true;
                forceFieldSpawner.isPositiveCharge[1] = false;
                forceFieldArrow.chargePolarity[0] = true;
                forceFieldArrow.chargePolarity[1] = false;

                break;

            // Phase 2 only flips direction and polarities. The scrollers, the arrow and the charge
            // list stay as phase 1 left them.
            case 2:
                targetPos.y = oriPos.y;
                targetYRot = 180f;

                textureScrollerCoil.ForEach(ts => ts.scrollSpeedY *= -1f);

                forceFieldSpawner.isPositiveCharge[0] = false;
                forceFieldSpawner.isPositiveCharge[1] = true;
                forceFieldArrow.chargePolarity[0] = false;
                forceFieldArrow.chargePolarity[1] = true;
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
            // With batteryMoveSpeed 6 the move lasts about 1/6 second. t can step past 1, and Lerp
            // and Slerp clamp it before the final snap.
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

        if(targetPos == offPos)
            forceFieldSpawner.ForceFieldArrowHolder.gameObject.SetActive(false);
    }
}
