/*
 * Drives a three-state demo of a current-carrying conductor: off, current one way, and current
 * reversed. StartStopCurrent advances the phase 0 → 1 → 2 → 0. ApplyBatteryState then starts two
 * coroutines: one slides and turns the battery holder, the other rotates the conductor holder to
 * the phase's preset angles, while coil texture scrollers show the flow. Awake caches the
 * scrollers' original speeds before OnEnable resets everything to the off state, and Start then
 * animates the battery to the off position.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Utilities;

public class Sec9ForceonConductorinEMFController : MonoBehaviour
{
    public string definition;
    [Header("Interaction")]
    public float inductionDistance = 0.5f;
    public float minMovementThreshold = 0.001f;

    [Header("Needle")]
    public float maxNeedleAngle = 90f;
    public float needleSmoothness = 8f;

    [Header("References")]
    public Transform batteryHolder;
    public Transform conductorWireHolder;
    [SerializeField] List<Utilities.TextureScroller> textureScrollerCoil;
    [SerializeField] Transform[] mfs;

    [Header("Conductor Rotations")]
    [SerializeField] Vector3 oriRotation;
    [SerializeField] Vector3 inRotation;
    [SerializeField] Vector3 outRotation;

    [Header("Battery Positions")]
    [SerializeField] Vector3 oriPos;
    [SerializeField] Vector3 offPos;

    [Header("Battery Animation")]
    [SerializeField] float batteryMoveSpeed = 6f;
    [SerializeField] float batteryRotateSpeed = 6f;

    [Header("Conductor Motion")]
    [SerializeField] float conductorRotateSpeed = 2f;



    Coroutine batteryRoutine;
    Coroutine conductorMotionRoutine;
    Vector3 currentRot;
    UITMPTextGUIs textGUIs;
    int currentPhase = 0; // 0 = OFF, 1 = Phase 1, 2 = Phase 2
    Vector3 cachedBatteryPos;
    Quaternion cachedBatteryRot;
    Vector3 cachedConductorRot;
    float[] cachedScrollSpeeds;
    void Awake()
    {
        CacheInitialState();
    }


    void OnEnable()
    {
        ResetToInitialState();
    }

    void Start()
    {
        batteryRoutine = StartCoroutine(
            AnimateBattery(offPos, 0f)
        );
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    void CacheInitialState()
    {
        cachedBatteryPos = batteryHolder.localPosition;
        cachedBatteryRot = batteryHolder.localRotation;
        cachedConductorRot = oriRotation;

        // The cached speeds are restored on every reset, so sign flips made while running do not
        // carry over across enable cycles.
        cachedScrollSpeeds = new float[textureScrollerCoil.Count];
        for (int i = 0; i < textureScrollerCoil.Count; i++)
        {
            cachedScrollSpeeds[i] = textureScrollerCoil[i].scrollSpeedY;
        }
    }
    void ResetToInitialState()
    {
        currentPhase = 0; // OFF
        currentRot = oriRotation;

        batteryHolder.localPosition = offPos;
        batteryHolder.localRotation = Quaternion.identity;

        conductorWireHolder.localEulerAngles = oriRotation;

        for (int i = 0; i < textureScrollerCoil.Count; i++)
        {
            textureScrollerCoil[i].enabled = false;
            textureScrollerCoil[i].scrollSpeedY = cachedScrollSpeeds[i];
        }
    }

    public void SetTextField(UITMPTextGUIs formulaTextField)
    {
        textGUIs = formulaTextField;
    }


    [ContextMenu("StartStop")]
    public int StartStopCurrent()
    {
        // Returns the new phase, from 0 to 2.
        currentPhase++;

        if (currentPhase > 2)
        {
            currentPhase = 0; // LOOP BACK TO OFF
        }

        ApplyBatteryState();

        return currentPhase;
    }




    void ApplyBatteryState()
    {
        // Stopping the previous battery coroutine first keeps two animations from writing the
        // holder at the same time.
        if (batteryRoutine != null)
            StopCoroutine(batteryRoutine);

        // Only the y of the target changes, so the holder keeps its current x and z.
        Vector3 targetPos = batteryHolder.localPosition;
        float targetYRotation = 0f;


        switch (currentPhase)
        {
            case 0:
                targetPos.y = offPos.y;
                targetYRotation = 0f;
                textureScrollerCoil.ForEach(ts => ts.enabled = false);

                StartConductorMotion();

                break;

            case 1:
                targetPos.y = oriPos.y;
                targetYRotation = 0f;
                textureScrollerCoil.ForEach(ts => ts.enabled = true);

                // Phases 1 and 2 each negate the scroll speed, and phase 0 leaves it alone. From a
                // cached speed s, the cycle runs -s, then s, then -s again after off, so the shown
                // flow reverses together with the battery.
                textureScrollerCoil.ForEach(ts => ts.scrollSpeedY *= -1);
                StartConductorMotion();

                break;

            case 2:
                targetPos.y = oriPos.y;
                // Phase 2 turns the battery 180 degrees about y, matching the reversed scroll
                // direction.
                targetYRotation = 180f;
                textureScrollerCoil.ForEach(ts => ts.scrollSpeedY *= -1);
                StartConductorMotion();

                break;
        }

        batteryRoutine = StartCoroutine(
            AnimateBattery(targetPos, targetYRotation)
        );
    }

    IEnumerator AnimateBattery(Vector3 targetPos, float targetYRotation)
    {
        Vector3 startPos = batteryHolder.localPosition;
        Quaternion startRot = batteryHolder.localRotation;
        Quaternion endRot = Quaternion.Euler(0f, targetYRotation, 0f);

        float t = 0f;
        while (t < 1f)
        {
            // With batteryMoveSpeed 6, the move takes about one sixth of a second. Lerp and Slerp
            // clamp t, and the assignments after the loop land exactly on the target.
            t += Time.deltaTime * batteryMoveSpeed;

            batteryHolder.localPosition =
                Vector3.Lerp(startPos, targetPos, t);

            batteryHolder.localRotation =
                Quaternion.Slerp(startRot, endRot, t);

            yield return null;
        }

        batteryHolder.localPosition = targetPos;
        batteryHolder.localRotation = endRot;
    }

    void StartConductorMotion()
    {
        if (conductorMotionRoutine != null)
            StopCoroutine(conductorMotionRoutine);

        conductorMotionRoutine =
            StartCoroutine(ConductorRotationRoutine());
    }





    IEnumerator ConductorRotationRoutine()
    {
        switch (currentPhase)
        {
            case 0:
                yield return RotateTo(currentRot, oriRotation);
                break;

            case 1:
                yield return RotateTo(currentRot, inRotation);
                break;

            case 2:
                yield return RotateTo(currentRot, outRotation);
                break;
        }
    }


    IEnumerator RotateTo(Vector3 from, Vector3 to)
    {
        float t = 0f;

        while (t < 1f)
        {
            // The lerp works on Euler angles component by component. For example, going from 350
            // to 10 sweeps down through 180 rather than taking the short way.
            t += Time.deltaTime * conductorRotateSpeed;
            conductorWireHolder.localEulerAngles =
                Vector3.Lerp(from, to, t);

            yield return null;
        }

        // currentRot changes only when a rotation completes, so a rotation cut short by a new
        // phase restarts its lerp from the last completed target.
        currentRot = to;
    }

}
