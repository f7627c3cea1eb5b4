/*
 * Eases a needle's local Z angle toward a target proportional to a signed induction value, closing
 * a fraction of the gap on each call.
 */
using UnityEngine;

public class GalvanometerInductionResponder : MonoBehaviour
{
    public Transform needle;
    public float maxNeedleAngle = 90f;
    public float smoothness = 8f;

    private float currentAngle;

    /// <summary>
    /// strength: -1 → +1
    /// </summary>
    public void OnInduction(float signedStrength)
    {
        // Example: 0.5 with maxNeedleAngle 90 targets 45 degrees. The input is not clamped, so
        // values beyond 1 go past 90.
        float targetAngle = signedStrength * maxNeedleAngle;

        currentAngle = Mathf.Lerp(
            currentAngle,
            targetAngle,
            Time.deltaTime * smoothness
        );

        needle.localRotation = Quaternion.Euler(
            0f,
            0f,
            currentAngle
        );
    }

    /// <summary>
    /// (Optional) reset to center
    /// </summary>
    public void ResetNeedle()
    {
        // Each call moves the needle only part of the way toward zero, so centring takes repeated
        // calls.
        currentAngle = Mathf.Lerp(
            currentAngle,
            0f,
            Time.deltaTime * smoothness
        );

        needle.localRotation = Quaternion.Euler(
            0f,
            0f,
            currentAngle
        );
    }
}
