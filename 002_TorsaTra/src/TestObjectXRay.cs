using UnityEngine;

public class TestObjectXRay : MonoBehaviour
{
    public ObjectType type;
    [Min(0.001f)] public float thickness = 1f; // denser = thicker
    [HideInInspector] public Renderer rend;
    private Color baseColor;

    void Awake()
    {
        CacheRenderer();
    }

    void Reset()
    {
        CacheRenderer();
    }

    void CacheRenderer()
    {
        if (rend == null) rend = GetComponent<Renderer>();

        if (rend != null)
        {
            // instance to avoid modifying shared material
            rend.material = new Material(rend.sharedMaterial);

            // URP materials use _BaseColor and built-in ones use _Color, so the name is chosen to
            // match.
            if (rend.material.HasProperty("_BaseColor"))
                baseColor = rend.material.GetColor("_BaseColor");
            else if (rend.material.HasProperty("_Color"))
                baseColor = rend.material.GetColor("_Color");
            else
                baseColor = rend.material.color;
        }
    }

    // I_incident passed in watts (0..I0)
    public void UpdateVisual(float incidentIntensity)
    {
        if (rend == null) CacheRenderer();

        // Inputs above 1 are clamped, so the value is treated as a 0..1 fraction, not raw watts.
        float normalized = Mathf.Clamp01(incidentIntensity);

        // Visual rules:
        // - Bone: lose more light (hard to see)
        // - Lead/Water: lose some light
        // - Organ/Air: see through more
        // (Physics decides via absorptionCoeff; visuals just show brightness)

        // map normalized to [0.2,1] so objects never fully vanish if you want constant visibility
        float brightness = 0.2f + 0.8f * normalized;
        // The colour is always scaled from the cached base, so repeated calls do not darken it
        // further.
        Color col = baseColor * brightness;

        if (rend.material.HasProperty("_BaseColor"))
            rend.material.SetColor("_BaseColor", col);
        else if (rend.material.HasProperty("_Color"))
            rend.material.SetColor("_Color", col);
        else
            rend.material.color = col;
    }
}
