/*
 * Drives a thermometer and its model from the thermometer's OnHeat event. While heated, both scale
 * up every scaleDelay seconds. When heat ends, both scale down until the main thermometer's x
 * scale falls below its scaleDownValue.
 */
using System.Collections;
using UnityEngine;

public class ClinicalThermometer : MonoBehaviour
{
    public Thermometer thermometer;
    public Thermometer modelThermometer;
    public bool onHeat = false;
    public float scaleDelay = 0.1f;
    private Coroutine heatRoutine;

    private void OnEnable()
    {
        thermometer.OnHeat += OnThermometerHeat;
    }

    private void OnThermometerHeat(bool heat)
    {
        // Only one scaling loop runs at a time, so rising and falling never overlap.
        if (heatRoutine != null)
            StopCoroutine(heatRoutine);
        if (heat)
        {
            onHeat = true;
            heatRoutine = StartCoroutine(IncrementHeat());
        }
        else
        {
            onHeat = false;
            heatRoutine = StartCoroutine(DecrementHeat());
        }
    }

    private IEnumerator DecrementHeat()
    {
        // Only the main thermometer's scale is tested; the model takes the same number of steps
        // down.
        while(!onHeat && thermometer.scale.transform.localScale.x >= thermometer.scaleDownValue)
        {
            yield return new WaitForSeconds(scaleDelay);
            thermometer.ScaleDown();
            modelThermometer.ScaleDown();
        }
    }

    private IEnumerator IncrementHeat()
    {
        while (onHeat)
        {
            yield return new WaitForSeconds(scaleDelay);
            thermometer.ScaleUp();
            modelThermometer.ScaleUp();
        }
    }

    private void OnDisable()
    {
        thermometer.OnHeat -= OnThermometerHeat;
    }

}
