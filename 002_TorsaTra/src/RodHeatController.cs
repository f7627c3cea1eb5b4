/*
 * Turns hammer hits into a heat level for a rod and shows it through two materials. TriggerHit
 * raises heatNormalized in steps of 1/hitsToMaxHeat and starts a short glow pulse, and Update
 * cools both values before calling ApplyVisuals every frame. ApplyVisuals tints the base rod, sets
 * the overlay's emission from a cold, red, orange and white ramp, and stretches the overlay only
 * while the parent controller reports hammering. Start caches the material instances and the
 * overlay's starting scale and position, and every later visual step reads them.
 */
using UnityEngine;

public class RodHeatController : MonoBehaviour
{
    [SerializeField] Sec3MechanicalEquivalentofHeatController parentController;

    [Header("Renderers")]
    public Renderer baseRod;
    public Renderer heatOverlay;

    [Header("Hit-Based Heating")]
    [Tooltip("How many hammer hits are required to reach max heat")]
    public int hitsToMaxHeat = 10;

    [Tooltip("Optional cooling per second (0 = no cooling)")]
    public float heatDecayPerSecond = 0f;

    [Header("Glow")]
    public float baseGlowStrength = 1f;
    public float hitGlowBoost = 1.5f;

    [Header("Heat Colors")]
    public Color coldColor = new Color(0.6f, 0.6f, 0.65f);
    public Color redHot = new Color(0.8f, 0.1f, 0.1f);
    public Color orangeHot = new Color(1f, 0.4f, 0f);
    public Color whiteHot = new Color(1f, 0.9f, 0.6f);

    [Header("Deformation")]
    public Axis primaryAxis = Axis.X;
    public Axis compensateAxis = Axis.Y;

    [Range(0f, 1f)]
    public float maxHeatLength = 0.4f;

    [Range(-0.5f, 0.5f)]
    public float compensateAmount = -0.12f;

    public bool lockThirdAxis = true;

    int hitCount;
    float hitGlow;
    float heatNormalized;

    Material baseMat;
    Material overlayMat;

    Vector3 baseScale;
    Vector3 basePos;

    void Start()
    {
        // Reading Renderer.material gives this renderer its own material instance, so the colour
        // changes below do not reach other objects sharing the asset.
        baseMat = baseRod.material;
        overlayMat = heatOverlay.material;
        // Turns on the emission keyword so the _EmissionColor written in ApplyVisuals is used by
        // the shader.
        overlayMat.EnableKeyword("_EMISSION");

        // Deformation always starts from these cached values, so repeated frames do not compound
        // the stretch.
        baseScale = heatOverlay.transform.localScale;
        basePos = heatOverlay.transform.localPosition;
    }

    void Update()
    {
        if (heatDecayPerSecond > 0f)
        {
            heatNormalized = Mathf.MoveTowards(
                heatNormalized,
                0f,
                heatDecayPerSecond * Time.deltaTime
            );
        }

        // The hit pulse fades at 8 units per second, so the default boost of 1.5 is gone after
        // about 0.19 s.
        hitGlow = Mathf.MoveTowards(hitGlow, 0f, Time.deltaTime * 8f);

        ApplyVisuals();
    }

    public void TriggerHit()
    {
        hitCount++;

        // Heat comes from the hit count alone, so a hit after cooling jumps straight back to
        // count/hitsToMaxHeat. Example: with 10, the fourth hit gives 0.4 and hits past the tenth
        // stay at 1.
        heatNormalized = Mathf.Clamp01(
            (float)hitCount / hitsToMaxHeat
        );

        hitGlow = hitGlowBoost;
    }

    void ApplyVisuals()
    {
        // The base rod only moves a quarter of the way from cold toward red, even at full heat.
        baseMat.color = Color.Lerp(coldColor, redHot, heatNormalized * 0.25f);

        Color heatColor = EvaluateHeatColor(heatNormalized);
        // The hit pulse adds on top of the steady heat glow; at zero heat with no recent hit the
        // emission is black.
        float glow = baseGlowStrength * heatNormalized + hitGlow;
        overlayMat.SetColor("_EmissionColor", heatColor * glow);

        // Shape changes only while hammering; otherwise the overlay keeps its last scale and
        // position.
        if (parentController.IsHammering == true)
            ApplyDeformation();
    }

    void ApplyDeformation()
    {
        Vector3 scale = baseScale;
        float amount = heatNormalized * maxHeatLength;

        scale[(int)primaryAxis] += amount;
        // Example: at full heat with the defaults, X grows by 0.4 and Y by 0.4 × -0.12 = -0.048.
        scale[(int)compensateAxis] += amount * compensateAmount;

        if (lockThirdAxis)
        {
            // Axis values 0, 1 and 2 sum to 3, so this picks the remaining axis; X and Y leave Z.
            int third = 3 - (int)primaryAxis - (int)compensateAxis;
            scale[third] = baseScale[third];
        }

        heatOverlay.transform.localScale = scale;

        Vector3 localOffset = Vector3.zero;
        // Moving the overlay by half the added length along the primary axis shifts the growth
        // toward one side instead of both.
        localOffset[(int)primaryAxis] = amount * 0.5f;
        heatOverlay.transform.localPosition = basePos + localOffset;
    }

    Color EvaluateHeatColor(float t)
    {
        // Three bands of about a third each; t = 0.5 falls in the middle band, (0.5 - 0.33) / 0.33
        // ≈ 0.52 of the way from red to orange.
        if (t < 0.33f)
            return Color.Lerp(coldColor, redHot, t / 0.33f);

        if (t < 0.66f)
            return Color.Lerp(redHot, orangeHot, (t - 0.33f) / 0.33f);

        return Color.Lerp(orangeHot, whiteHot, (t - 0.66f) / 0.34f);
    }

    [ContextMenu("Reset Heat")]
    public void ResetHeat()
    {
        hitCount = 0;
        heatNormalized = 0f;
        hitGlow = 0f;
    }

    public enum Axis { X, Y, Z }
}
