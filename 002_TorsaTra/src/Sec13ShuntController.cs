/*
 * Shunt section controller: it shows galvanometer and shunt current labels and toggles a warning
 * sign and the scrolling wire textures. A coroutine eases the galvanometer needle toward a
 * current-derived angle over several frames.
 */
using UnityEngine;
using Utilities;
using TMPro;
using System.Collections;

public class Sec13ShuntController : MonoBehaviour {

    public string definition;

    [SerializeField] Transform galvanometerNeedle;
    [SerializeField] TextureScroller[] electricityLines;
    bool isCurrentOn;
    [SerializeField] TextMeshPro currentIgalv, currentIshunt, warningSign;

    /// <summary>
    /// A null argument leaves its label unchanged; values print with three decimals, so 1.5 shows
    /// as 1.500.
    /// </summary>
    public void SetHUDTextValues(float? g = null, float? s = null) {
        if (g.HasValue) currentIgalv.text = "I<sub>g</sub>=" + g.Value.ToString("F3") + " mA";
        if (s.HasValue) currentIshunt.text = "I<sub>s</sub>=" + s.Value.ToString("F3") + " mA";
    }

    public void SetWarning(bool warningSignState) {
        warningSign.gameObject.SetActive(warningSignState);
    }

    /// <summary>
    /// Toggles each scroller's enabled flag individually and returns the flipped isCurrentOn.
    /// </summary>
    public bool StartStopCurrent() {
        foreach (var item in electricityLines) {
            item.enabled = !item.enabled;
        }
        return isCurrentOn = !isCurrentOn;
    }


    /// <summary>
    /// Runs through StartCoroutine; each frame it moves the needle by SmoothDamp and stops once
    /// within 0.01° of the target, then sets the exact angle.
    /// </summary>
    public IEnumerator AnimateGalvanometerNeedle(float targetCurrent) {
        const float maxNeedleAngle = 90f;
        const float smoothTime = 0.25f;

        // The scale is 1000° per unit of targetCurrent, clamped to ±90°: 0.05 gives 50° and 0.2
        // stops at 90°.
        float targetAngle =
            Mathf.Clamp(targetCurrent*1000f, -maxNeedleAngle, maxNeedleAngle);

        float currentAngle = galvanometerNeedle.localEulerAngles.z;
        // Converts Unity's 0–360 reading to signed degrees so SmoothDamp approaches a negative
        // target the short way.
        if (currentAngle > 180f) currentAngle -= 360f;

        float velocity = 0f;

        while (Mathf.Abs(currentAngle - targetAngle) > 0.01f) {
            currentAngle = Mathf.SmoothDamp(
                currentAngle,
                targetAngle,
                ref velocity,
                smoothTime
            );

            galvanometerNeedle.localEulerAngles =
                new Vector3(
                    galvanometerNeedle.localEulerAngles.x,
                    galvanometerNeedle.localEulerAngles.y,
                    currentAngle
                );

            yield return null;
        }

        galvanometerNeedle.localEulerAngles =
            new Vector3(
                galvanometerNeedle.localEulerAngles.x,
                galvanometerNeedle.localEulerAngles.y,
                targetAngle
            );
    }
}
