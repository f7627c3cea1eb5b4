using UnityEngine;

/// <summary>
/// Exponential X-ray attenuation I = I0 * exp(-mu * t), with the source intensity normalised to 1.
/// </summary>
public static class AttenuationCalculator
{
    // roughly which materials has X-ray passes throughn
    public static float GetMu(ObjectType type)
    {
        // Attenuation coefficients per centimetre, chosen to show the relative order of materials
        // rather than measured values.
        switch (type)
        {
            case ObjectType.Flesh: return 0.12f;
            case ObjectType.Bone: return 0.3f;
            case ObjectType.Metal: return 1.0f;
            case ObjectType.Aluminum: return 0.5f;
            case ObjectType.Lead: return 2.5f;
            default: return 0.15f;
        }
    }

    // Computes energy beam's arrival for each object
    public static float[] ComputeIncidentIntensities(
        TestObjectXRay[] objectsInOrder,
        bool shieldingOn,
        float shieldingThicknessCm,
        ObjectType shieldingType,
        out float finalIntensity)
    {
        float I = 1f; // ise noktasındaki foton akışı

        // X-ışını kaynağı -> shielding
        if (shieldingOn)
        {
            float muShield = GetMu(shieldingType);
            // The thickness is floored at 0.0001 cm, so zero or negative values give almost no
            // attenuation instead of amplifying the beam.
            I *= Mathf.Exp(-muShield * Mathf.Max(0.0001f, shieldingThicknessCm));
        }

        // A null array is treated as empty; the result is then only the shielded intensity.
        int count = objectsInOrder != null ? objectsInOrder.Length : 0;
        float[] incident = new float[count];

        for (int i = 0; i < count; i++)
        {
            // The value is stored before this object's own attenuation, so each entry is the
            // intensity that reaches that object.
            incident[i] = I; // plotta bu değeri kullanacağız

            // bu nesne ışını zayıflatıyor
            float mu = GetMu(objectsInOrder[i].type);
            float t = Mathf.Max(0.0001f, objectsInOrder[i].thickness);
            // Example: bone 2 cm gives exp(-0.6) ≈ 0.55 of the incoming intensity.
            I *= Mathf.Exp(-mu * t);
        }

        // finalIntensity is what remains after the shielding and every object in order.
        finalIntensity = I;
        return incident;
    }
}
