/*
 * Swings the magnet side to side along local X as a sine of accumulated phase around its starting
 * local position, and spins it about its local back axis every frame. Start records the rest
 * position. SetRockRotationSpeed changes either speed independently.
 */
using UnityEngine;

public class FaradaysLawMagnet : MonoBehaviour
{
    [Header("Rocking")]
    [Tooltip("Maximum left-right distance")]
    public float rockDistance = 0.3f;
    [Range(0, 7f)] 
    [SerializeField] private float rockSpeed;

    [Header("Rotation")]
    [Range(0, 500f)]
    [SerializeField] private float rotationSpeed;

    private Vector3 startLocalPos;
    private float rockPhase;

    void Start()
    {
        startLocalPos = transform.localPosition;
    }

    void Update()
    {
        ApplyPositionRocking();
        ApplyRotation();
    }

    void ApplyPositionRocking()
    {
        // The phase accumulates instead of reading elapsed time, so changing rockSpeed mid-run
        // does not make the position jump.
        rockPhase += rockSpeed * Time.deltaTime;
        float sin = Mathf.Sin(rockPhase);

        float offsetX = sin * rockDistance;

        transform.localPosition =
            startLocalPos +
            Vector3.right * offsetX;
    }

    void ApplyRotation()
    {
        transform.Rotate(
            Vector3.back,
            rotationSpeed * Time.deltaTime,
            Space.Self
        );
    }

    public void SetRockRotationSpeed(float? rockSpeedF = null, float? rotationSpeedF = null)
    {
        if (rockSpeedF != null)
            rockSpeed = (float)rockSpeedF;
        if (rotationSpeedF != null)
            rotationSpeed = (float)rotationSpeedF;
    }
}
