/*
 * Turns downward drags of a handle into pump strokes. Start wires up the handle's
 * DragPositionControl, records the full stroke length and starts PumpGas. PumpGas samples the
 * handle's height every pumpInterval seconds and raises OnHandlePushPercent when the handle has
 * dropped far enough. Releasing the handle tweens it back up.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class PumpHandle : MonoBehaviour
{
    DragPositionControl dragPositionControl;
    public float releaseSpeed = .5f;
    public float minPositionCheckThreshold = .02f;
    public float pumpInterval = .5f;
    public float pumpPercentThreshold = 1;
    Vector3 initPosition;
    public GameObject pumpMeter;
    float totalPumpDistance;
    public bool pumped;
    public event Action<float> OnHandlePushPercent;

    float prevY;
    float prevMaxY;

    void Start()
    {
        dragPositionControl = GetComponent<DragPositionControl>();

        dragPositionControl.OnDragRelease += OnPumpHandleRelease;
        dragPositionControl.OnDrag += OnPumpPush;

        initPosition = dragPositionControl.dragOffsetMax;

        totalPumpDistance = Vector3.Distance(dragPositionControl.dragOffsetMax, dragPositionControl.dragOffsetMin);

        prevMaxY = transform.position.y;

        StartCoroutine(PumpGas());
    }

    /// <summary>
    /// With a stroke length of 2, a drop of 1.5 between samples gives 0.75, which the default
    /// threshold of 1 rejects, so only a full-stroke drop fires. If the two drag offsets are equal,
    /// the length is 0, any drop divides to infinity, and that passes the threshold. WaitForSeconds
    /// uses scaled time, so sampling stops while Time.timeScale is 0.
    /// </summary>
    IEnumerator PumpGas()
    {
        while (true)
        {
            yield return new WaitForSeconds(pumpInterval);

            if (prevMaxY > transform.position.y)
            {
                float percentPumped = (Mathf.Abs(prevMaxY - transform.position.y) / totalPumpDistance);

                if (percentPumped >= pumpPercentThreshold)
                {
                    OnHandlePushPercent?.Invoke(percentPumped);
                }
            }

            prevMaxY = transform.position.y;
        }
    }

    void OnPumpPush(Vector3 vector)
    {
    }

    void OnPumpHandleRelease()
    {
        // Only the Y position returns to dragOffsetMax's Y, over releaseSpeed seconds.
        transform.DOMoveY(initPosition.y, releaseSpeed);
        pumped = false;
    }

    public void SetPumpMeter(float percent)
    {
        // Stretches the meter on Y only; a percent of 0.5 gives a scale of (1, 1.5, 1).
        pumpMeter.transform.localScale = Vector3.one + Vector3.up * percent;
    }
}
