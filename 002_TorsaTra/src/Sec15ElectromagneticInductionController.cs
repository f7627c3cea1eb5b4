/*
 * Models electromagnetic induction between a draggable coil and magnet. Start subscribes to both
 * objects' ObjectDragController events; each drag event compares positions with those from the
 * previous event, picks the object that moved more, and turns its speed and direction into a
 * signed needle value, a bulb brightness and a coil texture scroll speed. Ending either drag calls
 * ResetInduction.
 */
using UnityEngine;
using Utilities;

public class Sec15ElectromagneticInductionController : MonoBehaviour
{
    public string definition;
    
    [Header("References")]
    public Transform coil;
    public Transform magnet;
    public Light lightBulb;
    
    [SerializeField] TextureScroller textureScrollerCoil;

    [Header("Interaction")]
    public float inductionDistance = 0.5f; // distance to consider interaction

    public float minMovementThreshold = 0.001f; // ignore tiny movements

    [Header("Induction Scale")]
    public float maxNeedleAngle = 90f;
    public float needleSmoothness = 8f;

    [Header("Light Intensity")]
    public float maxLightIntensity = 3f;

    float currentInduction = 0f;
    float currentScrollSpeed = 0f;
    float targetScrollSpeed = 0f;

    Vector3 lastCoilPos;
    Vector3 lastMagnetPos;

    void Start()
    {
        // Seeds the last positions so the first drag event measures movement from the starting
        // pose.
        lastCoilPos = coil.position;
        lastMagnetPos = magnet.position;

        ObjectDragController coilController = coil.GetComponent<ObjectDragController>();
        ObjectDragController magnetController = magnet.GetComponent<ObjectDragController>();

        coilController.OnDrag += OnDragged;
        magnetController.OnDrag += OnDragged;

        coilController.OnDragEnded += ResetInduction;
        magnetController.OnDragEnded += ResetInduction;

        // The bulb stays dark until a drag produces induction.
        lightBulb.intensity = 0f;


    }

    void OnDragged()
    {
        Vector3 toCoil = magnet.position - coil.position; // coil -> magnet direction

        Vector3 deltaCoil = coil.position - lastCoilPos;
        Vector3 deltaMagnet = magnet.position - lastMagnetPos;

        // Update last positions for next frame
        lastCoilPos = coil.position;
        lastMagnetPos = magnet.position;
        float coilMovementSqr = deltaCoil.sqrMagnitude;
        float magnetMovementSqr = deltaMagnet.sqrMagnitude;
        // Comparing squared lengths avoids square roots; the larger one sets the scale and picks
        // which object gives the direction.
        float maxMovement = Mathf.Max(coilMovementSqr, magnetMovementSqr);
        
        
        
        // Determine dominant movement
        float movementSign;
        // Sign is +1 when the coil moves toward the magnet or the magnet toward the coil, and -1
        // when they separate; Mathf.Sign returns 1 for zero, so sideways-only movement counts as
        // approach.
        if (coilMovementSqr > magnetMovementSqr)
            movementSign = Mathf.Sign(Vector3.Dot(deltaCoil, toCoil));
        else
            movementSign = Mathf.Sign(Vector3.Dot(-deltaMagnet, toCoil));
        // Scale [0,1] by movement
        float movementScale = Mathf.InverseLerp(minMovementThreshold * minMovementThreshold, 0.02f, maxMovement);
        
        
        // Calculate raw induction (-1..1)
        float rawInduction = movementSign * movementScale*maxNeedleAngle;;
        float baseSpeed = 1.5f;
        float speedScale = movementScale; // closer or faster changes boost scroll
        // Scroll direction follows the same sign, up to ±1.5 before smoothing and the ×10 applied
        // when it reaches the scroller.
        targetScrollSpeed = movementSign * speedScale * baseSpeed;
        // Smooth induction
        currentInduction = Mathf.Lerp(currentInduction, rawInduction, Time.deltaTime * needleSmoothness);
        
        // Smooth scroll speed
        currentScrollSpeed = Mathf.Lerp(currentScrollSpeed, targetScrollSpeed, Time.deltaTime * needleSmoothness);
        
        // Induction eases toward the raw value by deltaTime × needleSmoothness on each drag event
        // only; brightness is its share of the full needle angle, so 45 of 90 gives 1.5 at the
        // default maximum.
        float intensityRatio = Mathf.Abs(currentInduction)/maxNeedleAngle;
        
        lightBulb.intensity = intensityRatio * maxLightIntensity;

        textureScrollerCoil.scrollSpeedY = currentScrollSpeed*10;

    }

    void ResetInduction()
    {
        // Called once when a drag ends, so induction and brightness take one eased step toward
        // zero while the coil scroll stops at once.
        currentInduction = Mathf.Lerp(currentInduction, 0f, Time.deltaTime * needleSmoothness);
        lightBulb.intensity = Mathf.Lerp(lightBulb.intensity, 0f, Time.deltaTime * needleSmoothness);
        textureScrollerCoil.scrollSpeedY = 0;
    }

    /// <summary>
    /// Reports the eased needle value, which carries over between drags.
    /// </summary>
    public float GetCurrentInduction() => currentInduction;

    public float GetLightIntensity() => lightBulb.intensity;
}
