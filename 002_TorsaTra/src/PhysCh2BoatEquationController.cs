/*
 * Runs a river-crossing boat simulation. UI setters store the river current, boat speed, heading
 * and mode, and each setter ends in UpdateBoatVelocity, which turns them into netVelocity and
 * hands it to the Boat component. The rigidbody stays kinematic from OnEnable until StartBoat.
 * StartBoat first computes crossingTime from the across-river (Y) part of netVelocity and only
 * then releases the body with that velocity. Events from Boat update the time label, and a stuck
 * boat gets its heading reset. SetMode runs ComputeModeAngle, UpdateBoatVelocity and
 * SetBoatPosition in that order, because the velocity step reads the angle the first step picks.
 */
using UI;
using UnityEngine;
using UnityEngine.UIElements;
using Utilities;

public class PhysCh2BoatEquationController : MonoBehaviour
{
    [Header("Scene References")]
    public GameObject riverGO;
    public GameObject boatGO;
    public Transform startPosition;
    public Transform midPosition;
    public Transform goalPosition;


    private Boat boat;
    private WaterFlow waterFlow;
    private Rigidbody boatRigidbody;

    [Header("Debug Info (Read-Only)")]
    public Vector2 netVelocity;          // actual resultant velocity
    public float dumbMathResultantSpeed; // original scalar
    public float cosThetaD;
    public float currentAngle;           // degrees
    public bool riverHasCurrent;
    public BoatMode currentMode;
    float currentSpeed;
    /// <summary>
    /// Distance the boat must cover along Y; crossingTime is this divided by the absolute Y
    /// velocity.
    /// </summary>
    [SerializeField] float riverWidth;
    private Label timeLavel;
    [SerializeField] Utilities.TextureScroller[] textureScrollerRiver;
    [SerializeField] Camera mainCamera;
    [SerializeField] Camera followCamera;
    /// <summary>
    /// Set only by CalculateCurrentTime; it is Infinity when there is no Y velocity, which is
    /// always the case in WithCurrent and AgainstCurrent because they set Y to zero.
    /// </summary>
    public float crossingTime;


    private void OnEnable()
    {
        mainCamera.enabled = false;
        followCamera.enabled = true;
        boat = boatGO.GetComponent<Boat>();
        waterFlow = riverGO.GetComponent<WaterFlow>();
        boatRigidbody = boatGO.GetComponent<Rigidbody>();

        // Kinematic keeps the boat in place while settings change; UpdateBoatVelocity and
        // AdjustBoatVisualSpeed only write to the rigidbody after StartBoat clears this flag.
        boatRigidbody.isKinematic = true;
    }
    private void Start()
    {
        // Subscribing in Start, after OnEnable has cached boat, guarantees the Boat reference
        // exists here.
        boat.OnBoatStuckAtBottom += Boat_OnBoatStuckAtBottom;
        boat.OnTimeSpent += Boat_OntimeSpent;
        boat.OnEndReached += Boat_OnEndReached;
    }

    private void Boat_OntimeSpent(float time)
    {
        // The InverseLerp/Lerp pair clamps elapsed time into 0..crossingTime, e.g. crossingTime 5
        // and time 7 show 05.00. timeLavel comes from SetTimeLabel, which has to be called before
        // Boat raises this event.
        timeLavel.text = Mathf.Lerp(0f, crossingTime, Mathf.InverseLerp(0f, crossingTime, time)).ToString("00.00");

        if (boat.reachedEnd)
        {
            timeLavel.text = crossingTime.ToString("00.00");
        }
    }

    private void Boat_OnEndReached()
    {
        if (boat.reachedEnd)
        {
            timeLavel.text = crossingTime.ToString("00.00");

        }
    }

    private void OnDisable()
    {
        if (mainCamera != null)
        {
            mainCamera.enabled = true;
        }

        if (followCamera != null)
        {
            // Resets the rotation to Quaternion.identity.
            followCamera.transform.localRotation = Quaternion.identity;
            followCamera.transform.localPosition = Vector3.zero;
            followCamera.enabled = false;
        }
    }
    public void SetCurrentMode(BoatMode boatMode)
    {
        currentMode = boatMode;
        // SetMode assigns currentMode again and also recomputes the angle, the velocity and the
        // position.
        SetMode(boatMode);
    }
    private void Boat_OnBoatStuckAtBottom(bool stuck)
    {
        if (stuck)
        {
            // A zero heading points downstream along +X, so in Free, MinimumDistance and
            // MinimumTime the boat then moves at vb + vr with no Y part.
            currentAngle = 0f;
            UpdateBoatVelocity();
        }
    }

    public void SetCurrentSpeed(float speed)
    {
        foreach (var item in textureScrollerRiver)
        {
            // River speeds 0..5 map linearly onto scroll speeds 0..-0.3 and are clamped outside
            // that range, e.g. speed 2.5 gives -0.15.
            item.scrollSpeedX = Mathf.Lerp(0f, -0.3f, Mathf.InverseLerp(0f, 5f, speed));
        }
        riverHasCurrent = Mathf.Abs(speed) > Mathf.Epsilon;
        currentSpeed = speed;
        // Ambient river sound plays only for a positive current; a negative speed still sets
        // riverHasCurrent but turns the sound off.
        Script.Audio.AudioManager.Instance.AmbientBGMSet(SoundType.River, currentSpeed > 0f ? true : false);
        // ComputeModeAngle is not run here, so a MinimumDistance heading keeps the value computed
        // for the previous current until SetMode runs again.
        UpdateBoatVelocity();
    }

    public void SetRiverWidth(float width)
    {
        riverWidth = width;
    }

    public void SetBoatSpeed(float speed)
    {
        boat.speed = speed;
        UpdateBoatVelocity();
    }

    public void SetBoatRotation(float angle)
    {
        currentAngle = angle;
        // Only the Z rotation changes; in WithCurrent and AgainstCurrent the stored angle is
        // ignored by UpdateBoatVelocity.
        boatGO.transform.eulerAngles = new Vector3(boatGO.transform.eulerAngles.x, boatGO.transform.eulerAngles.y, currentAngle);
        UpdateBoatVelocity();
    }

    public void SetMode(BoatMode mode)
    {
        currentMode = mode;
        ComputeModeAngle();
        UpdateBoatVelocity();
        SetBoatPosition();
    }

    public void StartBoat()
    {
        // This has to come first: CalculateCurrentTime goes through AdjustBoatVisualSpeed, which
        // can replace netVelocity, and the body is still kinematic, so nothing is pushed to it
        // yet.
        CalculateCurrentTime(); // compute time before moving

        boatRigidbody.isKinematic = false;
        boat.started = true;

        boatRigidbody.linearVelocity = new Vector3(
            netVelocity.x,
            netVelocity.y,
            0f
        );
    }
    public void CalculateCurrentTime()
    {
        float vPerp = Mathf.Abs(netVelocity.y);

        if (vPerp < 1e-6f)
        {
            Debug.LogWarning("Boat has no perpendicular velocity! Crossing impossible.");
            crossingTime = Mathf.Infinity;
        }
        else
        {
            // Example: riverWidth 100 and a Y velocity of 4 give 25 seconds.
            crossingTime = riverWidth / vPerp;
        }

        // Adjust visual boat speed to make crossing happen in calculated time
        AdjustBoatVisualSpeed(vPerp);

        Debug.Log($"Calculated crossing time: {crossingTime:0.00}s, perpendicular speed: {vPerp:0.00} m/s");
    }
    /// <summary>
    /// Rescales netVelocity so its Y component has magnitude riverWidth / crossingTime; the
    /// direction is kept, so the rigidbody covers riverWidth in crossingTime.
    /// </summary>
    void AdjustBoatVisualSpeed(float vPerp)
    {
        // Infinite time (no Y velocity) and zero time (riverWidth 0) return before netVelocity is
        // touched. Because crossingTime was riverWidth / abs(y), the new magnitude works out to
        // the old one: net (3, 4) and width 100 give time 25, dir (0.6, 0.8), magnitude 100 / 25 /
        // 0.8 = 5, so net stays (3, 4).
        if (crossingTime <= 0f || float.IsInfinity(crossingTime))
            return;

        // Determine the direction of net velocity
        Vector2 dir = netVelocity.normalized;

        // Calculate required visual speed along velocity to cross in crossingTime
        float visualSpeedMag = riverWidth / crossingTime / Mathf.Abs(dir.y);

        // Apply to netVelocity
        netVelocity = dir * visualSpeedMag;

        // Apply to Rigidbody if already moving
        if (boatRigidbody != null && !boatRigidbody.isKinematic)
        {
            boatRigidbody.linearVelocity = new Vector3(netVelocity.x, netVelocity.y, 0f);
        }
    }

    public void ResetSimulation()
    {
        boatRigidbody.linearVelocity = Vector3.zero;
        boatRigidbody.isKinematic = true;
        boat.started = false;
        boat.reachedEnd = false;
        boat.time = 0f;
        // WithCurrent and AgainstCurrent both return to midPosition and every other mode returns
        // to startPosition; the markers' local positions are written as the boat's world position.
        boatGO.transform.position = currentMode == BoatMode.WithCurrent ? midPosition.localPosition : (currentMode == BoatMode.AgainstCurrent ? midPosition.localPosition : startPosition.localPosition);
        // The heading is zeroed without calling UpdateBoatVelocity, so netVelocity keeps its old
        // value until the next setter or SetMode.
        currentAngle = 0f;
    }

    void ComputeModeAngle()
    {
        switch (currentMode)
        {
            case BoatMode.WithCurrent:
                currentAngle = 0f;
                break;

            case BoatMode.AgainstCurrent:
                currentAngle = 180f;
                break;

            case BoatMode.MinimumDistance:
                float vb = boat.speed;
                float vr = currentSpeed;

                // Drift can only be cancelled when vb > |vr|; acos(-vr/vb) gives the heading, e.g.
                // vr 2, vb 4 gives 120 degrees.
                if (vb > Mathf.Abs(vr))
                {
                    float cosTheta = -vr / vb;
                    currentAngle = Mathf.Acos(cosTheta) * Mathf.Rad2Deg;
                }
                else
                {
                    Debug.LogWarning("River too fast to cancel drift!");
                    // When vb <= abs(vr) the heading falls back to straight across, so the boat
                    // still drifts downstream while it crosses.
                    currentAngle = 90f;
                }
                break;
            // The heading here is 90 degrees, which GetNetBoatVelocity treats as pointing
            // straight across.
            case BoatMode.MinimumTime:
                currentAngle = 90f;
                break;
            case BoatMode.Free:
                // Free keeps whatever angle SetBoatRotation last stored.
                break;
        }
    }

    void UpdateBoatVelocity()
    {
        float vb = boat.speed;
        float vr = currentSpeed;

        switch (currentMode)
        {
            case BoatMode.WithCurrent:
                // Boat aligned with the current (+X)
                netVelocity = new Vector2(vb + vr, 0f);
                boat.groundVelocity = netVelocity;   // for UI/debug (m/s)
                boat.direction = Vector3.right;
                boat.horizontalOnly = true;
                boat.SetHeadingAngle(0f);
                break;

            case BoatMode.AgainstCurrent:
                // Boat opposing the current (−X). Net may be negative (drags down).
                float net = vr - vb;
                // Example: vr 2 and vb 5 give -3, moving toward -X; vr 5 and vb 2 give +3, which
                // triggers the warning below.
                netVelocity = new Vector2(net, 0f);
                boat.groundVelocity = netVelocity;
                Debug.Log(netVelocity.x + " velocity");
                boat.direction = Vector3.left;
                boat.horizontalOnly = true;
                boat.SetHeadingAngle(180f);
                if (net > 0f)
                {
                    Debug.LogWarning("River dragging the boat downstream (vr > vb).");
                }
                break;

            case BoatMode.Free:
            case BoatMode.MinimumDistance:
            case BoatMode.MinimumTime:
                // General vector (sum of boat + current at given angle)
                netVelocity = GetNetBoatVelocity(vr, vb, currentAngle);
                // Law-of-cosines scalar equal to the length of netVelocity, kept only for the
                // debug field; e.g. vr 3, vb 4 at 90 degrees gives 5.
                dumbMathResultantSpeed = GetDumbMathResultantSpeed(vr, vb, currentAngle);

                boat.groundVelocity = netVelocity; // already in m/s for UI
                // Falls back to +X when netVelocity is effectively zero, because normalizing a
                // zero vector gives no usable direction.
                boat.direction = netVelocity.sqrMagnitude > 1e-8f ? (Vector3)netVelocity.normalized : Vector3.right;
                boat.horizontalOnly = false;
                break;
        }

        // Push the actual 2D vector to the Rigidbody
        if (boatRigidbody != null && !boatRigidbody.isKinematic)
        {
            boatRigidbody.linearVelocity = new Vector3(netVelocity.x, netVelocity.y, 0f);
        }
    }

    /// <summary>
    /// Angle 0 points along +X (downstream) and 90 along +Y (across), and the current adds only to
    /// X. Example: vr 2, vb 4 at 120 degrees gives (2 - 2, 3.46) = (0, 3.46), straight across.
    /// </summary>
    Vector2 GetNetBoatVelocity(float currentSpeed, float boatSpeed, float angleInDegrees)
    {
        float theta = angleInDegrees * Mathf.Deg2Rad;

        float vx = currentSpeed + boatSpeed * Mathf.Cos(theta);
        float vy = boatSpeed * Mathf.Sin(theta);

        return new Vector2(vx, vy);
    }
    float GetDumbMathResultantSpeed(float currentSpeed, float boatSpeed, float angleInDegrees)
    {
        float theta = angleInDegrees * Mathf.Deg2Rad;
        float cosTheta = Mathf.Cos(theta);
        return Mathf.Sqrt(
            currentSpeed * currentSpeed +
            boatSpeed * boatSpeed +
            2f * currentSpeed * boatSpeed * cosTheta
        );
    }

    /// <summary>
    /// Free, MinimumDistance and MinimumTime start at startPosition with no rotation; WithCurrent
    /// and AgainstCurrent start at midPosition.
    /// </summary>
    void SetBoatPosition()
    {
        switch (currentMode)
        {
            case BoatMode.Free:
                boat.transform.localPosition = startPosition.localPosition;
                boat.transform.localRotation = Quaternion.identity;
                break;
            case BoatMode.WithCurrent:
                boat.transform.localPosition = midPosition.localPosition;
                // The visual Z rotation here is 180, while UpdateBoatVelocity passes 0 to
                // SetHeadingAngle for this mode; AgainstCurrent pairs 0 here with 180 there.
                boat.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
                break;
            case BoatMode.AgainstCurrent:
                boat.transform.localPosition = midPosition.localPosition;
                boat.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                break;
            case BoatMode.MinimumDistance:
                boat.transform.localPosition = startPosition.localPosition;
                boat.transform.localRotation = Quaternion.identity;
                break;
            case BoatMode.MinimumTime:
                boat.transform.localRotation = Quaternion.identity;
                boat.transform.localPosition = startPosition.localPosition;
                break;
        }
    }

    public void SetTimeLabel(Label scorssingTimeLabel)
    {
        // This label is written by Boat_OntimeSpent and Boat_OnEndReached, so both need it
        // assigned first.
        timeLavel = scorssingTimeLabel;
    }
}
