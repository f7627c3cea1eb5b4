using System;
using UnityEngine;

public class InductionMotionSensor : MonoBehaviour
{
    public Transform coil;
    public Transform magnet;

    [Tooltip("Minimum motion to register induction")]
    public float minMovementThreshold = 0.01f;
    [SerializeField] private float testStrength = 10f;
    public event Action<float> OnInduction; // signed value

    private Vector3 lastCoilPos;
    private Vector3 lastMagnetPos;
    [SerializeField] private float movementA;
    public event Action OnNoInduction;

    void Start()
    {
        // Seeding the positions keeps the first frame from reading as a jump from the origin.
        lastCoilPos = coil.position;
        lastMagnetPos = magnet.position;
    }

    void Update()
    {
        CalculateInduction();
    }

    void CalculateInduction()
    {
        Vector3 coilMove = coil.position - lastCoilPos;
        Vector3 magnetMove = magnet.position - lastMagnetPos;

        lastCoilPos = coil.position;
        lastMagnetPos = magnet.position;

        // Ignore micro jitter
        float coilSpeed = coilMove.sqrMagnitude;
        float magnetSpeed = magnetMove.sqrMagnitude;

        // Squared displacement per frame, taking whichever of the coil or magnet moved more.
        float movementBetweenCoilMagnet = Mathf.Max(coilSpeed, magnetSpeed);
        movementA = movementBetweenCoilMagnet;

        // Compared against the squared threshold, since the speeds above are squared.
        if (movementBetweenCoilMagnet < minMovementThreshold * minMovementThreshold)
        {
            OnNoInduction?.Invoke();
            return;
        }

        // Determine relative direction along line between poles
        Vector3 lineOfSight =
            magnet.position - coil.position;


        // Induction sign = sign of relative displacement relative to line-of-sight
        float inductionSign =
            coilSpeed > magnetSpeed
                // Coil moves toward magnet
                ? Mathf.Sign(Vector3.Dot(coilMove, lineOfSight))

                // Magnet moves toward coil
                // We invert magnet velocity to make it equivalent to coil motion
                : Mathf.Sign(Vector3.Dot(-magnetMove, lineOfSight));

        // Maps the squared movement from threshold² (0.0001 by default) up to 0.02 onto 0..1,
        // clamped, so faster motion gives a stronger signal.
        float distance = Mathf.InverseLerp(
            minMovementThreshold * minMovementThreshold,
            0.02f,
            movementBetweenCoilMagnet
        );


        // Final induction strength
        float signedInductionStrength =
            inductionSign *
            distance *
            testStrength;

        // The value reaches ±testStrength (10), well outside the galvanometer's ±1.
        OnInduction?.Invoke(signedInductionStrength);
    }
}
