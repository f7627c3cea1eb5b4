/*
 * Animates an object's reaction to a bar magnet according to its magnetic type. Start records the
 * rest pose. Each Update reads the magnet's field at the object, derives a smoothed 0–1
 * Magnetization, and then turns, shifts and tints the object per type, or eases it back to rest
 * when the field is weak. Other visualizers read Magnetization and materialType from here.
 */
using UnityEngine;

public class MagneticMaterialResponse : MonoBehaviour
{
    public SimpleMagneticType materialType;
    public BarMagnetField magnet;

    [Header("Motion")]
    [SerializeField] private float rotationStrength = 6f;
    [SerializeField] private float movementStrength = 0.15f;
    [SerializeField] private float positionReturnStrength = 4f;
    [SerializeField] private float minFieldThreshold = 0.05f;

    [Header("Colors")]
    [SerializeField] private Color diamagneticColor  = Color.cyan;
    [SerializeField] private Color paramagneticColor = Color.green;
    [SerializeField] private Color ferromagneticColor = Color.red;
    [SerializeField] private Color antiferromagneticColor = Color.yellow;
    [SerializeField] private Color ferrimagneticColor = new Color(0.7f, 0.2f, 1f);

    [Header("Renderer")]
    [SerializeField] private Renderer rend;

    [Header("Magnetization")]
    [SerializeField] private float saturation = 1f;
    [SerializeField] private float magnetizationResponse = 3f;

    /// <summary>
    /// Stays between 0 and 1, because it only ever lerps toward a Clamp01 target.
    /// </summary>
    public float Magnetization { get; private set; }
    
    
    private Vector3 initialPosition;
    private Vector3 positionVelocity;
    private Quaternion initialRotation;

    void Start()
    {
        // The rest pose is captured once, and every later offset is measured from it rather than
        // from the current pose.
        initialPosition = transform.position;
        initialRotation = transform.rotation;

        if (!rend)
            rend = GetComponentInChildren<Renderer>();
    }

    void Update()
    {
        if (!magnet)
            return;

        Vector3 H = magnet.GetField(transform.position);
        float fieldStrength = H.magnitude;
        
        // Under the threshold, the object only drifts back to rest, and both Magnetization and
        // color keep their last values.
        if (fieldStrength < minFieldThreshold)
        {
            ReturnToRest();
            return;
        }
        
        // The sign is dropped so a diamagnetic type still gets a positive magnitude. For example,
        // ferromagnetic 1.2 × field 0.5 = 0.6, while diamagnetic 0.02 × 0.5 = 0.01.
        float rawMagnetization =
            Mathf.Abs(GetSusceptibility(materialType)) * fieldStrength;

        // Dividing by saturation sets which field strength reads as full magnetization. With
        // saturation 1, ferromagnetic reaches 1 at a field of about 0.83.
        rawMagnetization = Mathf.Clamp01(rawMagnetization / saturation);

        // Eases toward the target at about 3 × deltaTime per frame, so the value lags sudden field
        // changes.
        Magnetization = Mathf.Lerp(
            Magnetization,
            rawMagnetization,
            Time.deltaTime * magnetizationResponse
        );

        Vector3 dir = H.normalized;

        switch (materialType)
        {
            case SimpleMagneticType.Diamagnetic:
                // The object is repelled, turning to face against the field and moving half of
                // movementStrength away along it.
                ApplyRotation(-dir);
                ApplyPositionOffset(-dir,0.5f);
                SetColor(diamagneticColor);
                break;

            case SimpleMagneticType.Paramagnetic:
                // A weak response that turns at 40% speed and shifts only 0.15 × movementStrength
                // toward the field.
                ApplyRotation(dir,0.4f);
                ApplyPositionOffset(dir,0.15f);
                SetColor(paramagneticColor);
                break;

            case SimpleMagneticType.Ferromagnetic:
                ApplyRotation(dir);
                // The full response: with the defaults, the object settles 0.15 units along the
                // field direction.
                ApplyPositionOffset(dir,1f);
                SetColor(ferromagneticColor);
                break;
            
            case SimpleMagneticType.Antiferromagnetic:
                // Susceptibility 0 gives zero Magnetization, so this type stays at rest, and
                // SetColor leaves its color untouched.
                ReturnToRest();
                SetColor(antiferromagneticColor);
                break;
            
            case SimpleMagneticType.Ferrimagnetic:
                ApplyRotation(dir, 0.6f);          // partial alignment
                ApplyPositionOffset(dir, 0.4f);    // weak attraction
                SetColor(ferrimagneticColor);
                break;
        }
    }


    private void ApplyRotation(Vector3 dir, float strengthMultiplier = 1f)
    {
        // Guards LookRotation against a zero direction.
        if (dir.sqrMagnitude < 0.0001f)
            return;

        Quaternion target =
            Quaternion.LookRotation(dir, Vector3.up);

        transform.rotation = Quaternion.Slerp(
            transform.rotation,
            target,
            Time.deltaTime * rotationStrength * strengthMultiplier
        );
    }


    private void ApplyPositionOffset(Vector3 dir,float strengthMultiplier)
    {
        // The target is a fixed offset from the rest position, so repeated frames settle on it
        // instead of accumulating motion.
        Vector3 targetPos =
            initialPosition + dir * movementStrength * strengthMultiplier;

        // A smooth time of 1/positionReturnStrength is 0.25 s with the default; positionVelocity
        // is shared with ReturnToRest so motion stays continuous when the mode switches.
        transform.position = Vector3.SmoothDamp(
            transform.position,
            targetPos,
            ref positionVelocity,
            1f / positionReturnStrength
        );
    }
    
    
    private void ReturnToRest()
    {
        // Uses the same velocity state and smooth time as ApplyPositionOffset.
        transform.position = Vector3.SmoothDamp(
            transform.position,
            initialPosition,
            ref positionVelocity,
            1f / positionReturnStrength
        );
        
        transform.rotation = Quaternion.Slerp(
            transform.rotation,
            initialRotation,
            Time.deltaTime * rotationStrength
        );
    }


    private void SetColor(Color baseColor)
    {
        if (!rend)
            return;
        
        // Antiferromagnetic objects keep their existing color.
        if (materialType == SimpleMagneticType.Antiferromagnetic)
            return;

        // Brightness runs from 0.3× the base color at zero magnetization to 2× at full, so a
        // ferromagnetic red at 0.5 targets about 1.15× red.
        Color targetColor =
            Color.Lerp(baseColor * 0.3f, baseColor * 2f, Magnetization);

        // Reading rend.material gives this renderer its own material instance, so the tint does
        // not spread to other objects sharing the material.
        rend.material.color = Color.Lerp(
            rend.material.color,
            targetColor,
            Time.deltaTime * 4f  
        );

        // Emission is set only if the shader exposes it, and it is scaled again by Magnetization
        // so it fades out at zero.
        if (rend.material.HasProperty("_EmissionColor"))
        {
            rend.material.SetColor(
                "_EmissionColor",
                targetColor * Magnetization
            );
        }
    }


    /// <summary>
    /// The sign is kept for reference only, because Update uses the absolute value; any type not
    /// listed returns 0.
    /// </summary>
    private float GetSusceptibility(SimpleMagneticType type)
    {
        return type switch
        {
            SimpleMagneticType.Diamagnetic => -0.02f,
            SimpleMagneticType.Paramagnetic => 0.05f,
            SimpleMagneticType.Ferromagnetic => 1.2f,
            SimpleMagneticType.Ferrimagnetic => 0.8f,
            _ => 0f
        };
    }
}
