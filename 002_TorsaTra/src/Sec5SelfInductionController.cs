/*
 * Each call to StartStopCurrent flips the circuit state, enables or disables the electricity line
 * scrollers, tilts the switch, and fades the light to full or to zero. Any running fade is stopped
 * before a new one starts, so quick toggles never leave two coroutines setting the intensity.
 */
using UnityEngine;
using Utilities;

public class Sec5SelfInductionController : MonoBehaviour
{
    [Header("Switch")]
    [SerializeField] private Transform switchTransform;

    [Header("Electricity")]
    [SerializeField] private TextureScroller[] electricityLines;

    [Header("Light")]
    [SerializeField] private Light lightBulb;
    [SerializeField] private float maxIntensity = 1.2f;
    [SerializeField] private float fadeDuration = 0.6f;

    public string definition;

    private bool isCurrentOn = false;
    private Coroutine lightRoutine;

    /// <summary>
    /// Start/Stop Current
    /// </summary>
    /// <returns>Return the state of the current. True = Current is flowing.</returns>
    public bool StartStopCurrent()
    {
        // Switch Button rotation
        isCurrentOn = !isCurrentOn;
        foreach (var scroller in electricityLines)
            scroller.enabled = isCurrentOn;

        // The switch sits at 0 degrees on X when on and at -20 when off.
        float angleX = isCurrentOn ? 0 : -20f;
        switchTransform.localRotation = Quaternion.Euler(
            angleX,
            0f,
            switchTransform.localRotation.z
        );


        // Light
        if (lightRoutine != null)
            StopCoroutine(lightRoutine);

        float targetIntensity = isCurrentOn ? maxIntensity : 0f;
        lightRoutine = StartCoroutine(FadeLight(targetIntensity));

        return isCurrentOn;
    }


    private System.Collections.IEnumerator FadeLight(float target)
    {
        // Starting from the current intensity lets a fade that is reversed mid-way continue
        // smoothly instead of jumping.
        float start = lightBulb.intensity;
        float time = 0;

        while (time < fadeDuration)
        {
            time += Time.deltaTime;
            lightBulb.intensity = Mathf.Lerp(start, target, time / fadeDuration);
            yield return null;
        }

        // Covers a zero or negative fadeDuration, in which case the loop never runs.
        lightBulb.intensity = target;
    }
}
