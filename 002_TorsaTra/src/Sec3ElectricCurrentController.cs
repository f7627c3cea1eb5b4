/*
 * Drives a wire's scrolling texture to show electric current. StartStopCurrent toggles the flow
 * and applies the scroll speed last derived by SetCurrentFlow. SetTimeOfAnimationPlay sets a
 * countdown that Update runs only while current flows, stopping the flow when it reaches zero.
 * SetCharge maps a charge onto the texture tiling.
 */
using TelriRix.UI;
using UnityEngine;
using Utilities;

public class Sec3ElectricCurrentController : Formula<ElectricCurrent>
{
    [SerializeField] private TextureScroller wireTextureScroller;

    private bool currentFlowStatus = false;
    private float timeToCurrentFlow = 0;
    /// <summary>
    /// Holds the mapped speed from the last nonzero flow, which StartStopCurrent applies when flow
    /// starts. It stays 0 until SetCurrentFlow receives a nonzero value.
    /// </summary>
    private float lastNonZeroSpeed;
    public bool StartStopCurrent()
    {
        currentFlowStatus = !currentFlowStatus;
        ApplyCurrentState();

        return currentFlowStatus;
    }

    private void Update()
    {
        if (!currentFlowStatus) return;

        // A duration of zero or less means no countdown, so the flow runs until it is toggled off.
        if (timeToCurrentFlow > 0)
        {
            timeToCurrentFlow -= Time.deltaTime;

            if (timeToCurrentFlow <= 0)
            {
                currentFlowStatus = false;
                ApplyCurrentState();
            }
        }
    }

    private void ApplyCurrentState()
    {
        if (wireTextureScroller == null) return;

        if (currentFlowStatus)
            wireTextureScroller.scrollSpeedY = lastNonZeroSpeed;
        else
            wireTextureScroller.scrollSpeedY = 0f;
    }

    public void SetTimeOfAnimationPlay(float duration)
    {
        timeToCurrentFlow = duration;
    }

    public void SetCurrentFlow(float currentFlow)
    {   //0.1 ->20

        if (currentFlow != 0f)
            lastNonZeroSpeed = Mathf.Lerp(1, 10, Mathf.InverseLerp(0.1f, 20, currentFlow));

        currentFlow = Mathf.Lerp(1, 10, Mathf.InverseLerp(0.1f, 20, currentFlow));
        //set speed of animation
        if (currentFlowStatus && wireTextureScroller != null)
            wireTextureScroller.scrollSpeedY = currentFlow;
    }

    public void SetCharge(float charge)
    {   //0.1->2000
        if (wireTextureScroller != null)
        {
            // Maps a charge of 0.1 to 2000 onto a tiling of 1 to 30, clamped, and uses the same
            // value on both axes.
            charge = Mathf.Lerp(1, 30, Mathf.InverseLerp(0.1f, 2000.00f, charge));
            wireTextureScroller.SetTilingValue(charge, charge);
        }
    }
}
