/*
 * Moves dragged charge objects along a waypoint path and reports each arrival on a meter arrow, a
 * bulb and scrolling textures. When a drag ends on one of the positives or negatives,
 * InitializeCharge registers it in currentTravelObjs and the per-object dictionaries. LateUpdate
 * then takes each registered object through a start wait, a waypoint chase and a final shrink.
 * Each arrival raises the matching counter and lights or darkens the bulb depending on whether the
 * two counts differ. It also starts an arrow swing that HandleArrowSignalWobble plays out over
 * later frames.
 */
using System.Collections.Generic;

using UnityEngine;

using TMPro;

using Utilities;

public class ElectricPotential : MonoBehaviour
{
    [SerializeField] private Transform[] positives;
    [SerializeField] private Transform[] negatives;
    [SerializeField] private Transform[] transportPathPositive;
    [SerializeField] private Transform[] transportPathNegative;
    [Header("Movement Settings")]
    [SerializeField] private float speed = 5f;
    [SerializeField] private float reachThreshold = 0.1f;
    [SerializeField] private float startWaitTime = 2f;
    [SerializeField] private float shrinkSpeed = 2f;

    [SerializeField] private Transform arrowSignal;
    [Header("Arrow Wobble Settings")]
    [SerializeField] private float maxAngle = -45f; // positive rotation
    [SerializeField] private float minAngle = 45f;  // negative rotation
    [SerializeField] private float wobbleAmplitude = 10f; // wobble range in degrees
    [SerializeField] private float wobbleFrequency = 4f;  // wobble speed (Hz)
    [SerializeField] private float settleSpeed = 0.4f;    // how quickly the wobble fades
    [SerializeField] private float settleThreshold = 0.2f;

    /// <summary>
    /// arrowCurrentAngle carries over between arrivals and becomes the next swing's start, so
    /// swings add up; arrowSettleProgress runs from 0 to 1 during one swing.
    /// </summary>
    private float arrowCurrentAngle = 0f;
    private float arrowSettleProgress = 1f;
    private float arrowStartAngle = 0f;
    private bool arrowActive = false;
    private bool arrowPositive = true;

    [SerializeField] private Light bulbLight;
    [SerializeField] private Material lightFillamentMat;
    [SerializeField] private TextMeshPro positive;
    [SerializeField] private TextMeshPro negative;
    private int positiveCount;
    private int negativeCount;

    [SerializeField] private TextureScroller[] textureScrollers;
    [SerializeField] private Material[] materials;

    /// <summary>
    /// An object is added once and nothing in this class removes it, so after finishing it keeps
    /// being iterated and shrunk, and a later drop of the same object is ignored by the Contains
    /// checks.
    /// </summary>
    private readonly List<Transform> currentTravelObjs = new();
    private readonly Dictionary<Transform, int> objectProgress = new();
    private readonly Dictionary<Transform, float> objectWaitTime = new();
    private readonly Dictionary<Transform, bool> objectFinished = new();
    private readonly Dictionary<Transform, bool> positiveNegative = new();

    private void Start()
    {
        ObjectDragController.OnDragEndWithBlock += ObjectDragController_OnDragEnd;
    }

    private void OnDestroy()
    {
        ObjectDragController.OnDragEndWithBlock -= ObjectDragController_OnDragEnd;
    }

    // ---------------------------------------------------------
    // DRAG EVENTS
    // ---------------------------------------------------------
    private void ObjectDragController_OnDragEnd(Transform currentObject)
    {
        // Positives are checked first; once an object is registered, the Contains test in the
        // second loop stops the same transform from also being registered as negative.
        foreach (var obj in positives)
        {
            if (obj == currentObject && !currentTravelObjs.Contains(obj))
            {
                InitializeCharge(obj, true);
                break;
            }
        }

        foreach (var obj in negatives)
        {
            if (obj == currentObject && !currentTravelObjs.Contains(obj))
            {
                InitializeCharge(obj, false);
                break;
            }
        }
    }

    private void InitializeCharge(Transform obj, bool isPositive)
    {
        currentTravelObjs.Add(obj);
        objectProgress[obj] = 0;
        objectWaitTime[obj] = startWaitTime;
        objectFinished[obj] = false;
        positiveNegative[obj] = isPositive;

        // Arrow stays still while charge moves
        arrowActive = false;
        // Freezes the arrow at its current angle while the charge travels; that angle stays in
        // arrowCurrentAngle and becomes the start of the next swing.
        arrowSettleProgress = 0f;
    }

    // ---------------------------------------------------------
    // MOVEMENT + WOBBLE LOGIC
    // ---------------------------------------------------------
    private void LateUpdate()
    {
        // Nothing moves, and the arrow is not updated, until the first charge has been dropped.
        if (currentTravelObjs.Count == 0)
            return;

        foreach (Transform obj in currentTravelObjs)
        {
            if (obj == null)
                continue;

            // An object with no recorded polarity is treated as negative and follows the negative
            // path.
            bool isPositive = positiveNegative.ContainsKey(obj) && positiveNegative[obj];
            Transform[] path = isPositive ? transportPathPositive : transportPathNegative;

            if (path == null || path.Length == 0)
                continue;

            // --- SHRINK FINISHED OBJECTS ---
            if (objectFinished.ContainsKey(obj) && objectFinished[obj])
            {
                // Finished objects shrink at shrinkSpeed units of scale per second and are
                // deactivated once the scale vector is nearly zero; they stay in the list, so this
                // branch keeps running for them.
                obj.localScale = Vector3.MoveTowards(obj.localScale, Vector3.zero, shrinkSpeed * Time.deltaTime);
                if (obj.localScale.magnitude < 0.01f)
                {
                    obj.gameObject.SetActive(false);
                }
                continue;
            }

            // --- MOVE OBJECT ---
            if (!objectProgress.ContainsKey(obj))
            {
                // Gives an object that is in the list without recorded state the same starting
                // values as InitializeCharge.
                objectProgress[obj] = 0;
                objectWaitTime[obj] = startWaitTime;
                objectFinished[obj] = false;
            }

            int progress = objectProgress[obj];

            // Progress 0 is a countdown: after startWaitTime seconds (2 by default) the object
            // snaps to path[0] and progress becomes 1, so the first movement heads for path[1].
            // With three waypoints it then chases path[1], advances, chases path[2] and finishes
            // there.
            if (progress == 0) // waiting at start
            {
                objectWaitTime[obj] -= Time.deltaTime;
                if (objectWaitTime[obj] < 0f)
                {
                    obj.position = path[progress].position;
                    objectProgress[obj] = 1;
                }
            }
            else
            {
                Transform target = path[progress];
                obj.position = Vector3.MoveTowards(obj.position, target.position, speed * Time.deltaTime);

                // Arrival means coming within reachThreshold of the waypoint; only reaching the
                // last index ends the trip.
                if (Vector3.Distance(obj.position, target.position) < reachThreshold)
                {
                    if (progress >= path.Length - 1)
                    {
                        // FINAL STEP: trigger wobble + update count
                        objectFinished[obj] = true;

                        // The swing starts from wherever the arrow currently points, which need
                        // not be zero.
                        arrowStartAngle = arrowCurrentAngle;
                        arrowSettleProgress = 0f;
                        arrowActive = true;
                        arrowPositive = isPositive;

                        if (isPositive)
                        {
                            positiveCount++;
                            positive.text = "+" + positiveCount.ToString();
                        }
                        else
                        {
                            negativeCount++;
                            negative.text = "-" + negativeCount.ToString();
                        }

                        // The bulb is lit while the counts differ and off while they are equal;
                        // for example +1/-0 lights it, and a following negative arrival (+1/-1)
                        // turns it off again.
                        if (positiveCount != negativeCount)
                        {
                            lightFillamentMat.EnableKeyword("_EMISSION");
                            bulbLight.intensity = 10f;
                            SetMaterials(0);
                        }
                        else
                        {
                            bulbLight.intensity = 0f;
                            lightFillamentMat.DisableKeyword("_EMISSION");
                            SetMaterials(1);
                        }
                    }
                    else
                    {
                        objectProgress[obj] = progress + 1;
                    }
                }
            }
        }

        HandleArrowSignalWobble();
    }

    // ---------------------------------------------------------
    // ARROW WOBBLE ANIMATION
    // ---------------------------------------------------------
    private void HandleArrowSignalWobble()
    {
        // Each swing eases the arrow a quarter of the way from its start angle toward maxAngle
        // (positive) or minAngle (negative), with a sine wobble that fades as arrowSettleProgress
        // climbs at settleSpeed per second (2.5 s at 0.4). Example: from 0, a positive arrival
        // settles at -11.25; a second positive then settles at -11.25 + 0.25 × (-45 + 11.25) =
        // -19.6875.
        if (!arrowActive || arrowSignal == null)
            return;

        // Target angle: full swing
        float fullSwing = arrowPositive ? maxAngle : minAngle;

        // Quick hit to ~1/4 of that angle
        float initialHit = Mathf.Lerp(arrowStartAngle, fullSwing, 0.25f); // 1/4 strength

        // Move smoothly to 1/4 hit over settle time
        arrowSettleProgress = Mathf.MoveTowards(arrowSettleProgress, 1f, settleSpeed * Time.deltaTime);

        // Base smooth interpolation toward 1/4 position
        float baseAngle = Mathf.Lerp(arrowStartAngle, initialHit, arrowSettleProgress);

        // Add fading wobble around 1/4 position
        float wobbleFade = 1f - arrowSettleProgress;
        // At full progress the fade is zero, so the angle equals initialHit exactly and the stop
        // test below succeeds.
        float wobble = Mathf.Sin(Time.time * wobbleFrequency) * wobbleAmplitude * wobbleFade;

        // Combine base + wobble
        arrowCurrentAngle = baseAngle + wobble;
        arrowSignal.localRotation = Quaternion.Euler(0f, 0f, arrowCurrentAngle);

        // Stop once settled near 1/4 hit angle
        if (Mathf.Abs(arrowCurrentAngle - initialHit) < settleThreshold && arrowSettleProgress >= 0.99f)
        {
            // Only the stored angle is snapped; the rotation set above already lies within
            // settleThreshold of it.
            arrowCurrentAngle = initialHit;
            arrowActive = false;
        }
    }

    /// <summary>
    /// materialID 0 is the unbalanced state and scrolls up at 5; any other id scrolls down at -5.
    /// The id indexes materials directly.
    /// </summary>
    private void SetMaterials(int materialID)
    {
        foreach (TextureScroller textureScroller in textureScrollers)
        {
            textureScroller.SetMaterial(materials[materialID]);
            textureScroller.scrollSpeedX = 0f;
            if(materialID == 0)
                textureScroller.scrollSpeedY = 5f;
            else
                textureScroller.scrollSpeedY = -5f;
        }
    }
}
