/*
 * Moves a train Rigidbody along its forward axis each physics step. It either runs at constant
 * speed and carries its ball with it, or accelerates toward maxSpeed and brakes toward zero with
 * the ball left free. It writes speed, acceleration and status text to UI Toolkit labels given
 * through SetLabels, shakes the status label harder with speed, and sets a texture scroller's
 * speed. StartMovement, StopMovement and ToggleBrake are the controls the simulation controller
 * calls.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class TrainController : MonoBehaviour
{
    public enum TrainType { Inertial, NonInertial }

    [Header("Train Settings")]
    public TrainType trainType;
    [SerializeField] private Rigidbody ball;
    public float constantSpeed = 5f;
    public float acceleration = 2f;
    public float maxSpeed = 15f;
    public float brakeDeceleration = 5f;

    [Header("State")]
    [SerializeField] private bool isBraking;
    [SerializeField] private bool isMoving;
    [SerializeField] private float currentSpeed;

    [Header("Brake Animation Settings")]
    public float maxJitter = 4f;
    public float maxRotation = 10f;
    public float maxLetterSpacing = 3f;
    public float smoothness = 8f;

    [SerializeField] private Utilities.TextureScroller textureScroller;

    private Vector3 ballPosition;
    private Rigidbody rb;
    private Label accVal;
    private Label speedVal;
    private Label breakVal;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // The ball's starting local position is stored so ResetBallPos can restore it later.
        ballPosition = ball.transform.localPosition;
    }

    void FixedUpdate()
    {
        if (!isMoving)
            return;

        if (trainType == TrainType.Inertial)
        {
            // Inertial train moves at constant speed and carries the ball along
            currentSpeed = constantSpeed;
            // Moving both bodies by the same step keeps the ball's offset from the train fixed,
            // for example 5 m/s × 0.02 s = 0.1 m per step.
            Vector3 movement = transform.forward * currentSpeed * Time.fixedDeltaTime;
            rb.MovePosition(rb.position + movement);
            ball.MovePosition(ball.position + movement);
            breakVal.text = "Const Speed";
            AnimateText();
        }
        else
        {
            if (isBraking)
            {
                // Clamped at 0, so braking stops the train instead of reversing it; from 15 m/s at
                // 5 m/s² it stops in 3 s.
                currentSpeed = Mathf.Max(0f, currentSpeed - brakeDeceleration * Time.fixedDeltaTime);
                breakVal.text = "Braking";
                AnimateText();
            }
            else
            {
                currentSpeed = Mathf.Min(maxSpeed, currentSpeed + acceleration * Time.fixedDeltaTime);
                // Braking switches itself on once the speed reaches 15; at 2 m/s² that takes 7.5 s
                // from rest.
                if (currentSpeed >= 15f)
                {
                    isBraking = true;
                }
                breakVal.text = "Speeding";
                AnimateText();
            }

            // Only the train is moved here; the ball is left to physics.
            Vector3 movement = transform.forward * currentSpeed * Time.fixedDeltaTime;
            rb.MovePosition(rb.position + movement);
        }

        if (speedVal != null)
        {
            // The "00.00" format pads to two integer digits, so 5 shows as "05.00".
            speedVal.text = currentSpeed.ToString("00.00");
        }
        if (accVal != null)
        {
            // Shows the configured rate for the current state, not a measured one.
            accVal.text = GetCurrentAcceleration().ToString();
        }

        // Scroll speed rises linearly from 0 at rest to 1 at 15 m/s.
        textureScroller.scrollSpeedX = Mathf.Lerp(0f, 1f, Mathf.InverseLerp(0f, 15f, currentSpeed));
    }

    void AnimateText()
    {
        // For example, 7.5 of 15 gives 0.5, so the jitter reaches up to 2 each way and the letter
        // spacing is 1.5.
        float intensity = currentSpeed / maxSpeed;

        // Shake the status label harder the faster the train goes
        float noiseX = Mathf.PerlinNoise(Time.time * 10f, 0f) * 2f - 1f;
        float noiseY = Mathf.PerlinNoise(0f, Time.time * 10f) * 2f - 1f;
        Vector3 jitter = new Vector3(noiseX, noiseY, 0f) * (intensity * maxJitter);

        float letterSpacing = Mathf.Lerp(0f, maxLetterSpacing, intensity);

        breakVal.style.translate = new Translate(jitter.x, jitter.y);
        breakVal.style.letterSpacing = letterSpacing;
    }

    public void StartMovement()
    {
        isMoving = true;
        // Both start and stop set the speed to zero, so each run begins from rest.
        currentSpeed = 0f;
    }

    public void StopMovement()
    {
        isMoving = false;
        currentSpeed = 0f;
    }

    public void ToggleBrake()
    {
        // Inertial trains ignore the brake.
        if (trainType == TrainType.NonInertial)
        {
            isBraking = !isBraking;
        }
    }

    public float GetCurrentAcceleration()
    {
        if (!isMoving)
            return 0f;

        if (trainType == TrainType.Inertial)
            return 0f;

        // Stopped and inertial trains report 0; otherwise this is the configured acceleration or
        // the negative brake rate.
        return isBraking ? -brakeDeceleration : acceleration;
    }

    public void SetLabels(Label label, Label label1, Label label2)
    {
        accVal = label;
        speedVal = label1;
        breakVal = label2;
    }

    public void SetIsMoving(bool bVal)
    {
        isMoving = bVal;
    }

    public bool IsBraking()
    {
        return isBraking;
    }

    public float GetCurrentSpeed()
    {
        return currentSpeed;
    }

    public Rigidbody GetSphearRB()
    {
        return ball;
    }

    public TrainType SetTrainType(TrainType type)
    {
        // Returns the newly assigned type.
        return trainType = type;
    }

    public void ResetBallPos()
    {
        // Puts the ball back at its stored local position, turns its gravity off and clears
        // braking.
        ball.transform.localPosition = ballPosition;
        ball.useGravity = false;
        isBraking = false;
        ball.constraints = RigidbodyConstraints.FreezePositionX;
        ball.constraints = RigidbodyConstraints.FreezeRotation;
    }
}
