/*
 * Shows a Hall effect signal arrow that swings toward a rest angle with a fading wobble and then
 * stops. SetWobble turns the magnet visuals on or off and resets the arrow. FixedUpdate drives
 * HandleArrowSignalWobble each physics step until the arrow settles.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Sec8HallEffectController : MonoBehaviour
{
    public string definition;

    [Header("Movement Settings")]
    [SerializeField] private float speed = 5f;
    [SerializeField] private float reachThreshold = 0.1f;

    [SerializeField] private float startWaitTime = 2f;
    [SerializeField] private float shrinkSpeed = 2f;

    [SerializeField] private Transform magnet;
    [SerializeField] private Transform magnetInduceDRoute;

    [SerializeField] private Utilities.TextureScroller[] textureScrollers;

    // Arrow wobble
    [Header("Arrow Wobble Settings")]
    [SerializeField] private float maxAngle = -45f;
    [SerializeField] private float minAngle = 45f;
    [SerializeField] private float wobbleAmplitude = 10f;
    [SerializeField] private float wobbleFrequency = 4f;
    [SerializeField] private float settleSpeed = 0.4f;
    [SerializeField] private float settleThreshold = 0.2f;

    private float arrowCurrentAngle;
    private float arrowSettleProgress;
    private float arrowStartAngle;

    private bool arrowActive = true;
    private bool arrowPositive = true;

    [SerializeField] private Transform arrowSignal;

    public void SetWobble(bool isOn)
    {
        magnet.gameObject.SetActive(isOn);
        magnetInduceDRoute.gameObject.SetActive(isOn);
        // Turning on restarts the swing from 0 degrees. Turning off stops the updates and leaves
        // the arrow straight.
        arrowActive = isOn;

        // Reset state
        arrowStartAngle = 0;
        arrowSettleProgress = 0f;
        arrowSignal.localRotation = Quaternion.Euler(0f, 0f, 0f);
    }

    void FixedUpdate()
    {
        HandleArrowSignalWobble();
    }

    public void HandleArrowSignalWobble()
    {
        if (!arrowActive || arrowSignal == null)
            return;

        // With arrowPositive true the target is maxAngle, -45 by default, and the 0.25 bias from a
        // start of 0 gives a rest angle of -11.25.
        float targetBase = arrowPositive ? maxAngle : minAngle;

        // Bias toward base target
        float biasedBase = Mathf.Lerp(arrowStartAngle, targetBase, 0.25f);

        // Settle transition
        arrowSettleProgress = Mathf.MoveTowards(
            arrowSettleProgress,
            1f,
            settleSpeed * Time.deltaTime
        );

        // Progress rises by settleSpeed per second, and inside FixedUpdate deltaTime is the fixed
        // step. With 0.4, the swing and the fade last about 2.5 seconds.
        float baseAngle = Mathf.Lerp(arrowStartAngle, biasedBase, arrowSettleProgress);

        // Wobble fades as settle completes
        float wobble = Mathf.Sin(Time.time * wobbleFrequency)
                       * wobbleAmplitude
                       * (1f - arrowSettleProgress);

        // The wobble starts at ±10 degrees and shrinks to zero as progress reaches 1.
        arrowCurrentAngle = baseAngle + wobble;

        arrowSignal.localRotation =
            Quaternion.Euler(0f, 0f, arrowCurrentAngle);

        // Finish settle cleanly
        if (Mathf.Abs(arrowCurrentAngle - biasedBase) < settleThreshold &&
            arrowSettleProgress >= 0.99f)
        {
            // Updates stop once the angle is within settleThreshold of the rest angle and progress
            // is at least 0.99. At progress 1 the wobble is zero, so this condition is met by
            // then.
            arrowCurrentAngle = biasedBase;
            arrowActive = false;
        }
    }
}
