/*
 * Animates a thermometer reading from the ElectricThermometer's heat events. Each event sets
 * onHeat, changes the texture scroll speed, and replaces the running coroutine with one that steps
 * currentValue toward maxValue or minValue. The text is rewritten after every delay.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class ElectricThermometerController : MonoBehaviour
{
    public ElectricThermometer electricThermometer;
    public Chemistry.TextureScroller textureScroller;
    public TextMeshPro textMeshPro;

    public float textureScrollMaxSpeed = 10;
    public float textureScrollMinSpeed = 5;
    public float minValue = 2;
    public float maxValue = 10;
    public float valueUpdateDelay = 0.1f;
    public float valueUpdateStep = 0.2f;

    /// <summary>
    /// Both coroutines test this flag, so a loop for the old direction stops at its next check.
    /// </summary>
    public bool onHeat;
    private Coroutine heatRoutine;
    /// <summary>
    /// Starts at 0, so the first heating takes about 50 steps, roughly 5 s at the defaults, to pass
    /// maxValue.
    /// </summary>
    private float currentValue;
    private void OnEnable()
    {
        electricThermometer.OnHeat += OnThermometerHeat;
    }

    private void OnDisable()
    {
        electricThermometer.OnHeat -= OnThermometerHeat;
    }

    /// <summary>
    /// Each call stops the running coroutine and starts a fresh one.
    /// </summary>
    private void OnThermometerHeat(bool heat)
    {
        if (heatRoutine != null)
            StopCoroutine(heatRoutine);

        if(heat)
        {
            onHeat = true;
            textureScroller.scrollSpeedY = textureScrollMaxSpeed;
            heatRoutine = StartCoroutine(MaximizeValue());
        }
        else
        {
            onHeat = false;
            textureScroller.scrollSpeedY = textureScrollMinSpeed;
            heatRoutine = StartCoroutine(MinimizeValue());
        }
    }

    private IEnumerator MinimizeValue()
    {
        // The bound is tested before the step, so the value can end one step past it: with
        // minValue 2 and step 0.2, a value of 2.1 passes and becomes 1.9, which shows as 01.90.
        while(!onHeat && currentValue >= minValue)
        {
            yield return new WaitForSeconds(valueUpdateDelay);
            currentValue -= valueUpdateStep;
            textMeshPro.text = $"{currentValue:00.00}";
        }
    }

    private IEnumerator MaximizeValue()
    {
        while(onHeat && currentValue <= maxValue)
        {
            yield return new WaitForSeconds(valueUpdateDelay);
            currentValue += valueUpdateStep;
            textMeshPro.text = $"{currentValue:00.00}";
        }
    }

}
