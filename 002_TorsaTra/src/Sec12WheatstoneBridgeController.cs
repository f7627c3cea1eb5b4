/*
 * Drives the Wheatstone bridge display: labels for P, Q, R, S and the galvanometer current, and
 * scrolling wire textures toggled when the current switches. A coroutine eases the galvanometer
 * needle toward an angle derived from a current value.
 */
using UnityEngine;
using Utilities;
using TMPro;
using System.Collections;

public class Sec12WheatstoneBridgeController : MonoBehaviour {

    public string definition;

    [SerializeField] TextMeshPro resistorP, resistorQ, resistorR, resistorS, currentIg;
    [SerializeField] TextureScroller[] electricityLines;
    [SerializeField] Transform galvanometerNeedle;

    bool isCurrentOn;

    public float batteryVoltage = 1.5f;      // Volts
    public float galvanometerResistance = 50f; // Ohms (optional)

    /// <summary>
    /// Only the arguments supplied are written, so one resistor label can change without touching
    /// the others.
    /// </summary>
    public void SetResistorValues(float? p = null, float? q = null, float? r = null, float? s = null) {
        if (p.HasValue) resistorP.text = "P=" + p.Value.ToString() + " Ω";
        if (q.HasValue) resistorQ.text = "Q=" + q.Value.ToString() + " Ω";
        if (r.HasValue) resistorR.text = "R=" + r.Value.ToString() + " Ω";
        if (s.HasValue) resistorS.text = "S=" + s.Value.ToString() + " Ω";
    }

    /// <summary>
    /// Flips each scroller's enabled flag on its own and returns the new isCurrentOn value.
    /// </summary>
    public bool StartStopCurrent() {
        foreach (var item in electricityLines) {
            item.enabled = !item.enabled;
        }
        return isCurrentOn = !isCurrentOn;
    }

    public void SetIgG(float i_G) {

        currentIg.text = "I<sub>g</sub>G=" + i_G.ToString("F3") + " A";
    }

    /// <summary>
    /// Runs through StartCoroutine and yields once per frame until within 0.01° of the target, then
    /// sets the exact angle.
    /// </summary>
    public IEnumerator AnimateGalvanometerNeedle(float targetCurrent) {
        const float maxNeedleAngle = 45f;
        const float smoothTime = 0.25f;

        // The scale is 1000° per unit of current, clamped to ±45°: 0.02 gives 20° and 0.1 stops at
        // 45°.
        float targetAngle =
            Mathf.Clamp(targetCurrent * 1000f, -maxNeedleAngle, maxNeedleAngle);

        float currentAngle = galvanometerNeedle.localEulerAngles.z;
        // localEulerAngles reports 0–360, so 350° becomes -10° to match the signed target and
        // avoid swinging the long way round.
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
