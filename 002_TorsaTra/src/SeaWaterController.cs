using UnityEngine;

/// <summary>
/// Pushes the inspector values to the sea material every frame and floats the boat on a CPU sum of
/// two sine waves.
/// </summary>
public class SeaWaterController : MonoBehaviour
{
    [Header("Material Reference")]
    public Material seaMaterial;

    [Header("Base Water Colors")]
    public Color baseColor = new Color(0.1f, 0.2f, 0.3f, 1f);
    public Color shallowColor = new Color(0.1f, 0.45f, 0.6f, 1f);
    public Color deepColor = new Color(0.0f, 0.05f, 0.1f, 1f);

    [Header("Main Texture")]
    public Texture2D mainTex;
    public Vector2 mainTiling = new Vector2(4f, 4f);

    [Header("Normal Map")]
    public Texture2D normalMap;
    [Range(0f, 4f)]
    public float normalStrength = 1f;
    public Vector2 normalScrollSpeed = new Vector2(0.05f, 0.07f);

    [Header("Gerstner Waves")]
    public float waveAmplitude = 0.3f;
    public float waveLength = 5f;
    public float waveSpeed = 1f;
    public Vector2 waveDirection1 = new Vector2(1f, 0f);
    /// <summary>
    /// Directions are normalized before use, so only their angle matters; (0.7, 0.7) points at 45
    /// degrees between x and z.
    /// </summary>
    public Vector2 waveDirection2 = new Vector2(0.7f, 0.7f);

    [Header("Foam Settings")]
    public Texture2D foamTex;
    public float foamScale = 3.0f;        // Tiling for foam texture
    public Color foamColor = Color.white; // Foam color
    public float foamStrength = 1.0f;     // Foam intensity
    public float foamDistance = 10.0f;    // Distance over which foam fades out

    [Header("Flow Map")]
    public Texture2D flowMap;
    [Range(0f, 1f)]
    public float flowStrength = 0.1f;

    [Header("Surface Properties")]
    [Range(0f, 1f)]
    public float smoothness = 0.8f;

    [Range(0f, 1f)]
    public float metallic;
    [Header("Boat Floating")]
    public Transform boat;

    [Header("Refraction")]
    [Range(0f, 1f)]
    public float refractionStrength = 0.05f;

    /// <summary>
    /// Added to the sampled wave height to place the boat pivot above the surface.
    /// </summary>
    public float boatHeightOffset = 0.5f;

    /// <summary>
    /// Each frame Slerp blends deltaTime times this fraction of the way, capped at 1: 3 at 60 fps
    /// moves 5% per frame.
    /// </summary>
    [Range(0f, 10f)]
    public float rotationLerpSpeed = 3f;

    [Header("Rotation Axis Control")]
    public bool allowPitch = true;  // X axis
    public bool allowYaw;           // Y axis
    public bool allowRoll = true;   // Z axis

    /// <summary>
    /// Captured once at Start; it serves as the yaw reference when yaw is locked and as the
    /// fallback forward.
    /// </summary>
    private Vector3 boatForward;

    private void Start()
    {
        if (boat)
        {
            boatForward = boat.forward;
        }
    }

    private void Update()
    {
        // Without a material nothing runs, including the boat float.
        if (!seaMaterial)
        {
            return;
        }

        // Update material properties each Update (so changes appear live in the Inspector)
        UpdateMaterial();

        if (boat)
        {
            Vector3 boatPos = boat.position;

            // 1) Sample the wave height
            float waveHeight = GetWaveHeightAtPosition(boatPos);
            // Only y follows the water; x and z stay where the boat already is.
            boatPos.y = waveHeight + boatHeightOffset;
            boat.position = boatPos;

            // 2) Sample the wave normal
            Vector3 waveNormal = GetWaveNormalAtPosition(boatPos);

            // 3) Project the forward direction onto the wave surface
            // When yaw is locked, use the stored boatForward for a stable projection
            Vector3 desiredForward = allowYaw
                ? Vector3.ProjectOnPlane(boat.forward, waveNormal).normalized
                : Vector3.ProjectOnPlane(boatForward, waveNormal).normalized;

            // Projection collapses when forward lies nearly along the normal, so the stored
            // forward is used instead.
            if (desiredForward.sqrMagnitude < 0.001f)
                desiredForward = boatForward;

            // The wave normal becomes the boat's up, so it pitches and rolls with the slope.
            Quaternion targetRotation = Quaternion.LookRotation(desiredForward, waveNormal);

            // FilterRotationAxes discards axes that shouldn't change
            Quaternion filteredRotation = FilterRotationAxes(boat.rotation, targetRotation);

            // 4) Smoothly blend to that target orientation
            boat.rotation = Quaternion.Slerp(
                boat.rotation,
                filteredRotation,
                Time.deltaTime * rotationLerpSpeed
            );
        }
    }

    /// <summary>
    /// Property names must match those the sea material's shader reads; textures are set only when
    /// assigned, so an empty slot keeps the material's own.
    /// </summary>
    private void UpdateMaterial()
    {
        // Base colors
        seaMaterial.SetColor("_BaseColor", baseColor);
        seaMaterial.SetColor("_ShallowColor", shallowColor);
        seaMaterial.SetColor("_DeepColor", deepColor);

        // Main texture
        if (mainTex) seaMaterial.SetTexture("_MainTex", mainTex);
        // Tiling sits in xy; zw are zero.
        seaMaterial.SetVector("_MainTex_Tiling", new Vector4(mainTiling.x, mainTiling.y, 0f, 0f));

        // Normal map
        if (normalMap) seaMaterial.SetTexture("_NormalTex", normalMap);
        seaMaterial.SetFloat("_NormalStrength", normalStrength);
        seaMaterial.SetVector("_NormalSpeed", new Vector4(normalScrollSpeed.x, normalScrollSpeed.y, 0f, 0f));

        // Waves
        seaMaterial.SetFloat("_WaveAmplitude", waveAmplitude);
        seaMaterial.SetFloat("_WaveLength", waveLength);
        seaMaterial.SetFloat("_WaveSpeed", waveSpeed);
        // Both directions go into one vector: the first in xy, the second in zw.
        seaMaterial.SetVector("_WaveDirections",
            new Vector4(waveDirection1.x, waveDirection1.y, waveDirection2.x, waveDirection2.y));

        // Foam
        if (foamTex) seaMaterial.SetTexture("_FoamTex", foamTex);
        seaMaterial.SetFloat("_FoamScale", foamScale);
        seaMaterial.SetColor("_FoamColor", foamColor);
        seaMaterial.SetFloat("_FoamStrength", foamStrength);
        seaMaterial.SetFloat("_FoamDistance", foamDistance);

        // Flow
        if (flowMap) seaMaterial.SetTexture("_FlowMap", flowMap);
        seaMaterial.SetFloat("_FlowStrength", flowStrength);

        // Surface Props
        seaMaterial.SetFloat("_Smoothness", smoothness);
        seaMaterial.SetFloat("_Metallic", metallic);

        // Refraction
        seaMaterial.SetFloat("_RefractionStrength", refractionStrength);
    }

    /// <summary>
    /// A locked axis takes the current rotation's Euler value, so it keeps the angle the boat
    /// already has.
    /// </summary>
    private Quaternion FilterRotationAxes(Quaternion current, Quaternion target)
    {
        Vector3 currentEuler = current.eulerAngles;
        Vector3 targetEuler = target.eulerAngles;

        // Normalize angles to -180 ... 180
        targetEuler.x = Mathf.DeltaAngle(0f, targetEuler.x);
        targetEuler.y = Mathf.DeltaAngle(0f, targetEuler.y);
        targetEuler.z = Mathf.DeltaAngle(0f, targetEuler.z);

        // If we do NOT want to allow a particular axis rotation, replace it with the "current" value
        if (!allowPitch) targetEuler.x = currentEuler.x;
        if (!allowYaw) targetEuler.y = currentEuler.y;
        if (!allowRoll) targetEuler.z = currentEuler.z;

        // Current angles stay in 0..360 while target angles are in -180..180; Quaternion.Euler
        // treats both ranges the same.
        return Quaternion.Euler(targetEuler);
    }

    /// <summary>
    /// Computes the "height" of the sea water surface at a given world position 
    /// by summing 2 sine waves, then adding the Y-position of this GameObject (the sea plane).
    /// </summary>
    public float GetWaveHeightAtPosition(Vector3 worldPos)
    {
        // Wave number: 2π / waveLength
        float k = (2f * Mathf.PI) / waveLength;

        // Current time offset for wave-speed
        float t = Time.time * waveSpeed;

        // Wave directions, normalized for correctness
        Vector2 dir1 = waveDirection1.normalized;
        // waveLength must be nonzero or k is infinite; a zero direction normalizes to zero, so
        // that wave rises and falls evenly everywhere.
        Vector2 dir2 = waveDirection2.normalized;

        // Phase factors: 
        //   How far along the wave direction the position lies,
        //   plus the time offset
        float phase1 = k * Vector2.Dot(dir1, new Vector2(worldPos.x, worldPos.z)) + t;
        // Both waves share wave number, speed and amplitude; only their direction differs.
        float phase2 = k * Vector2.Dot(dir2, new Vector2(worldPos.x, worldPos.z)) + t;

        //   Sum both waves
        float offsetY = Mathf.Sin(phase1) * waveAmplitude
                      + Mathf.Sin(phase2) * waveAmplitude;
        // The summed offset lies within plus or minus twice waveAmplitude: 0.3 gives -0.6 to 0.6
        // around the sea object's y.
        return transform.position.y + offsetY;
    }

    /// <summary>
    /// Approximate wave surface normal by sampling heights at small offsets.
    /// </summary>
    public Vector3 GetWaveNormalAtPosition(Vector3 worldPos)
    {
        // Samples are taken 0.2 units each side of the point, 0.4 units apart on x and z.
        float offset = 0.2f; // offset for sampling
        float hLeft = GetWaveHeightAtPosition(worldPos + Vector3.left * offset);
        float hRight = GetWaveHeightAtPosition(worldPos + Vector3.right * offset);
        float hForward = GetWaveHeightAtPosition(worldPos + Vector3.forward * offset);
        float hBack = GetWaveHeightAtPosition(worldPos + Vector3.back * offset);

        // Each tangent spans twice the offset horizontally and rises by the height difference
        // across it.
        Vector3 tangentX = new Vector3(2.0f * offset, (hRight - hLeft), 0f);
        Vector3 tangentZ = new Vector3(0f, (hForward - hBack), 2.0f * offset);

        // Unit length; flat water gives a purely vertical normal.
        Vector3 normal = Vector3.Cross(tangentZ, tangentX).normalized;
        return normal;
    }
}
