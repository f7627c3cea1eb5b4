using UnityEngine;

// Put this on a GameObject that has a Renderer (Mesh/Skinned/Any).
// Create a material that supports _EmissionColor (URP/Lit, Standard, etc.) for best results.

[RequireComponent(typeof(Renderer))]
public class AnodeImpactGlow : MonoBehaviour
{
    /// <summary>
    /// Fades a renderer's emission between a base colour and a boosted HDR colour at a fixed rate.
    /// </summary>
    [Header("Emission Settings")]
    public Color baseColor;                 // Color when emission is OFF
    public Color emissionColor = Color.white;     // Emission hue
    /// <summary>
    /// Multiplies emissionColor; values above 1 give HDR brightness that bloom can pick up.
    /// </summary>
    public float emissionIntensity = 3f;          // HDR multiplier

    [Header("Transition Settings")]
    public float transitionSpeed = 0.5f;          // How fast to fade in/out

    private Material mat;
    private bool emissionOn = false;
    private float blend = 0f;

    /// <summary>
    /// Working on the instanced material keeps the glow from changing other objects that share the
    /// asset.
    /// </summary>
    void Start()
    {
        // IMPORTANT: accessing .material creates an instance for this renderer
        mat = GetComponent<Renderer>().material;

        // Ensure emission keyword is enabled
        mat.EnableKeyword("_EMISSION");

        // Start with baseColor
        mat.SetColor("_EmissionColor", baseColor);
    }

    void Update()
    {
        // Blend between base and emissive color
        float target = emissionOn ? 1f : 0f;
        // Blend moves linearly, so with transitionSpeed 0.5 a full fade in or out takes 2 seconds.
        blend = Mathf.MoveTowards(blend, target, Time.deltaTime * transitionSpeed);

        // Blend 0 gives baseColor and blend 1 gives emissionColor times emissionIntensity; values
        // in between mix the two.
        Color current = Color.Lerp(baseColor, emissionColor * emissionIntensity, blend);

        mat.SetColor("_EmissionColor", current);
    }

    /// <summary>
    /// Only sets the target; Update then fades toward it over the following frames.
    /// </summary>
    public void SetEmission(bool on)
    {
        emissionOn = on;
    }

    // Quick helpers (call from UnityEvents / other scripts)
    public void TurnOn()  => SetEmission(true);
    public void TurnOff() => SetEmission(false);
}
