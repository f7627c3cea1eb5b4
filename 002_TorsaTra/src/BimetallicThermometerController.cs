/*
 * Turns a thermometer needle in response to heat events. On heat it fires the HeatEnter animation
 * and starts a loop that turns the tick about local y by tickRotationStep every tickRotationDelay
 * seconds. On cooling it fires HeatExit and turns the tick back. The heatRoutine field ensures
 * only one of these loops runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class BimetallicThermometerController : MonoBehaviour
{
    public BimetallicThermometer bimetallicThermometer;
    public GameObject tick;
    public Animator anim;
    public GameObject spring;
    public bool onHeat = false;
    private Coroutine heatRoutine;

    public float maxTickRotation = 140f;
    public float tickRotationStep = 0.2f;
    public float tickRotationDelay = 0.1f;

    public float maxSpringRotation = 10f;
    public float springRotationStep = 0.1f;
    public float springRotationDelay = 0.01f;

    public float minTickRotation;
    public float minSpringRotation;

    void OnEnable()
    {
        bimetallicThermometer.OnHeat += OnBimetallicThermometerHeat;
        anim.StopPlayback();
    }

    private void OnBimetallicThermometerHeat(bool heat)
    {
        // Stopping the running loop first keeps the forward and backward loops from turning the
        // tick at the same time.
        if (heatRoutine != null)
            StopCoroutine(heatRoutine);
        if (heat)
        {
            onHeat = true;
            anim.SetTrigger("HeatEnter");
            heatRoutine = StartCoroutine(RotateTickMax());
        }
        else
        {
            onHeat = false;
            anim.SetTrigger("HeatExit");
            heatRoutine = StartCoroutine(RotateTickMin());
        }
    }

    private IEnumerator RotateTickMin()
    {
        // eulerAngles.y is never negative, so this condition ends the loop only when heat returns.
        // RotateTickBack decides when the tick itself stops moving.
        while(!onHeat && tick.transform.eulerAngles.y >= 0)
        {
            // The return uses springRotationDelay, not tickRotationDelay. With the defaults (0.01
            // s against 0.1 s) the needle falls back about ten times faster than it rises: 140° at
            // 0.2° per step takes 700 steps, about 70 s going up.
            yield return new WaitForSeconds(springRotationDelay);
            RotateTickBack();
        }
    }
    private IEnumerator RotateTickMax()
    {
        while (onHeat)
        {
            yield return new WaitForSeconds(tickRotationDelay);
            RotateTick();
        }
    }
    void OnDisable()
    {
        bimetallicThermometer.OnHeat -= OnBimetallicThermometerHeat;
    }

    void RotateTick()
    {
        // localEulerAngles.y is in degrees (0..360), so it is taken as a signed angle before it is
        // compared to the maximum rotation; the turn back stops just below 0, at about 359.8.
        if(Mathf.DeltaAngle(0f, tick.transform.localEulerAngles.y) <= maxTickRotation)
        {
            tick.transform.Rotate(Vector3.up * tickRotationStep);
        }
    }

    void RotateTickBack()
    {
        // localRotation.y is the y component of the quaternion, not an angle in degrees; only its
        // sign is tested.
        if (tick.transform.localRotation.y >= 0)
        {
            tick.transform.Rotate(-Vector3.up * tickRotationStep);
        }
    }
}
