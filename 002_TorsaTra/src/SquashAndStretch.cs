/*
 * Animates a squash-and-stretch scale around the scale captured in Start, either as a continuous
 * sine loop or, when looping is off, as a single pulse on request.
 */
using UnityEngine;

public class SquashAndStretch : MonoBehaviour
{
    [Header("Animation Settings")]
    [Tooltip("How tall or flat the object becomes at extremes.")]
    public float stretchAmount = 0.3f;

    [Tooltip("How fast the squash and stretch cycles.")]
    public float animationSpeed = 2.0f;

    [Tooltip("Enable continuous looping animation.")]
    public bool loop = true;

    /// <summary>
    /// Captured once in Start; every scale written later is relative to it.
    /// </summary>
    private Vector3 _originalScale;
    private float _timer;

    void Start()
    {
        _originalScale = transform.localScale;
    }

    void Update()
    {
        // With loop off, the scale is left where it last was rather than reset.
        if (!loop) return;

        _timer += Time.deltaTime * animationSpeed;

        // Y grows by stretch while x and z shrink by half of it. With stretchAmount 0.3, the scale
        // swings between y 1.3 with xz 0.85 and y 0.7 with xz 1.15; at animationSpeed 2, one cycle
        // takes about 3.14 s.
        float stretch = Mathf.Sin(_timer) * stretchAmount;
        float yStretch = 1f + stretch;
        float xzSquash = 1f - (stretch * 0.5f);

        transform.localScale = new Vector3(
            _originalScale.x * xzSquash,
            _originalScale.y * yStretch,
            _originalScale.z * xzSquash
        );
    }

    public void PlayOnce(float duration = 0.5f)
    {
        // Runs only when looping is off, so it never competes with Update, and a new pulse cancels
        // one already running.
        if (!loop)
        {
            StopAllCoroutines();
            StartCoroutine(SquashStretchPulse(duration));
        }
    }

    System.Collections.IEnumerator SquashStretchPulse(float duration)
    {
        float time = 0f;
        while (time < duration)
        {
            time += Time.deltaTime;
            // Over the pulse the sine rises from 0 to 1 and back to 0, so the object only
            // stretches, peaking at the midpoint.
            float stretch = Mathf.Sin((time / duration) * Mathf.PI) * stretchAmount;
            float yStretch = 1f + stretch;
            float xzSquash = 1f - (stretch * 0.5f);

            transform.localScale = new Vector3(
                _originalScale.x * xzSquash,
                _originalScale.y * yStretch,
                _originalScale.z * xzSquash
            );

            yield return null;
        }

        // The last frame can overshoot duration, so the original scale is restored exactly.
        transform.localScale = _originalScale;
    }
}
