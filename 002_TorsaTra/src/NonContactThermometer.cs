/*
 * Raises OnMeterInPosition with true when a collider tagged MeterInPosition enters this trigger,
 * and with false when it leaves.
 */
using System;
using UnityEngine;

public class NonContactThermometer : MonoBehaviour
{
    public event Action<bool> OnMeterInPosition;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("MeterInPosition"))
        {
            OnMeterInPosition?.Invoke(true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("MeterInPosition"))
        {
            OnMeterInPosition?.Invoke(false);
        }
    }
}
