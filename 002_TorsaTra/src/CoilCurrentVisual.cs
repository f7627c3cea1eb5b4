/*
 * Maps each signed induction value to a smoothed vertical scroll speed on a TextureScroller, where
 * the sign sets direction and the magnitude sets speed.
 */
using UnityEngine;
using Utilities;

public class CoilCurrentVisual : MonoBehaviour
{
    [SerializeField] private TextureScroller scroller;
    public float maxScrollSpeed = 15f;
    public float smoothness = 10f;
    public float deadZone = 0.02f; // ignore tiny noise

    private float currentSpeed;

    public void OnInduction(float emf)
    {
        float sign = Mathf.Sign(emf);
        float strength = Mathf.Abs(emf);

        if (strength < deadZone)
            strength = 0f;

        // Example: emf -0.5 gives a target of -0.5 × 15 = -7.5, and any magnitude below deadZone
        // gives 0.
        float targetSpeed = sign * strength * maxScrollSpeed;

        currentSpeed = Mathf.Lerp(
            currentSpeed,
            targetSpeed,
            Time.deltaTime * smoothness
        );

        scroller.scrollSpeedY = currentSpeed;
    }
}
