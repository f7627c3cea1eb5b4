/*
 * Tilts a car body about its local X axis to follow a simulator's running state. The body leans
 * while the simulator runs, kicks briefly the other way just after it stops, then returns to
 * level. Update polls the simulator, starts the kick timer when running turns to stopped, and
 * eases the body toward a target built on the rest rotation captured in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using _TALTANOR.Script.Physic.Chapter4Work_Energy_Power;

public class CarBodyTiltOnMove : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private Transform carBody;

    [Header("State")]
    public bool isSimulating;
    public WorkSimulationControl simulator;

    [Header("Tilt Settings (degrees)")]
    [SerializeField] private float movingTiltX = -2f;
    [SerializeField] private float stopKickTiltX = +2f;
    [SerializeField] private float smooth = 8f;

    [Header("Stop Kick Timing")]
    [SerializeField] private float stopKickDuration = 0.18f;

    private bool _prevSimulating;
    private float _stopKickTimer;
    private Quaternion _baseLocalRot;

    void Awake()
    {
        if (carBody == null) carBody = transform;
        _baseLocalRot = carBody.localRotation;
        _prevSimulating = isSimulating;
    }

    void OnEnable()
    {
        _stopKickTimer = 0f;
        _prevSimulating = isSimulating;
    }

    void Update()
    {
        // simulator must be assigned. The public isSimulating is overwritten from it every frame.
        isSimulating = simulator._isSimulating;
        // Detect stop edge (simulating -> false)
        if (_prevSimulating && !isSimulating)
            _stopKickTimer = stopKickDuration;

        _prevSimulating = isSimulating;

        // Decide target tilt
        float targetX = 0f;

        if (isSimulating)
        {
            targetX = movingTiltX;
        }
        else if (_stopKickTimer > 0f)
        {
            targetX = stopKickTiltX;
            // The timer counts down only while stopped, so the kick lasts about stopKickDuration
            // seconds (0.18 by default).
            _stopKickTimer -= Time.deltaTime;
        }
        else
        {
            targetX = 0f;
        }

        // The target is relative to the rest rotation, so a pre-rotated body keeps its pose and
        // only gains the X tilt. The blend factor below does not depend on frame rate: with smooth
        // = 8 at 60 fps it is 1 - e^-0.133 ≈ 0.125 per frame.
        Quaternion target = _baseLocalRot * Quaternion.Euler(targetX, 0f, 0f);

        // smooth
        carBody.localRotation = Quaternion.Slerp(
            carBody.localRotation,
            target,
            1f - Mathf.Exp(-smooth * Time.deltaTime)
        );
    }

    /// <summary>
    /// Snaps straight back to the rest pose and cancels any pending kick, skipping the smoothing.
    /// </summary>
    public void ResetTiltInstant()
    {
        _stopKickTimer = 0f;
        carBody.localRotation = _baseLocalRot;
    }
}
