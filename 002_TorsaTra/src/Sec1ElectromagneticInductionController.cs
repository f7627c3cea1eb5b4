/*
 * Simulates electromagnetic induction between a draggable coil and magnet. Start subscribes to
 * both objects' ObjectDragController events. Each drag callback measures how far each object moved
 * since the previous callback, picks the faster mover, and turns that speed and direction into a
 * needle angle and a scroll speed for the coil texture. Ending a drag calls ResetNeedle.
 */
using Utilities;
using UnityEngine;
public class Sec1ElectromagneticInductionController : MonoBehaviour
{
    public string definition;

    [Header("Interaction")]
    public float inductionDistance = 0.5f;
    public float minMovementThreshold = 0.001f;

    [Header("Needle")]
    public float maxNeedleAngle = 90f;
    public float needleSmoothness = 8f;

    [Header("References")]
    public Transform coil;
    public Transform magnet;
    public Transform galvanometerNeedle;

    [SerializeField]
    private TextureScroller textureScrollerCoil;

    private float currentScrollSpeed;
    private float targetScrollSpeed;

    private float currentAngle;
    private Vector3 lastCoilPos;
    private Vector3 lastMagnetPos;

    void Start()
    {
        // Seeds the previous positions so the first drag callback measures from the start pose
        // instead of from the origin.
        lastCoilPos = coil.position;
        lastMagnetPos = magnet.position;

        ObjectDragController dragCoil =
            coil.GetComponent<ObjectDragController>();

        ObjectDragController dragMagnet =
            magnet.GetComponent<ObjectDragController>();

        // Both objects must carry an ObjectDragController; the same handlers serve either one.
        dragCoil.OnDrag += OnDragged;
        dragMagnet.OnDrag += OnDragged;

        dragCoil.OnDragEnded += ResetNeedle;
        dragMagnet.OnDragEnded += ResetNeedle;
    }
    
    private void OnDragged()
    {
        //Distance magnet and coil
        Vector3 dir = magnet.position - coil.position;

        //Per frame coil and magnet position
        Vector3 deltaCoil = coil.position - lastCoilPos;
        // These deltas are measured between drag callbacks, not frames, because the stored
        // positions are updated only here.
        Vector3 deltaMagnet = magnet.position - lastMagnetPos;

        lastCoilPos = coil.position;
        lastMagnetPos = magnet.position;

        float coilSpeedSq = deltaCoil.sqrMagnitude;
        float magnetSpeedSq = deltaMagnet.sqrMagnitude;

        // Choose whichever is moving faster (ignore the still one)
        float speedSq = Mathf.Max(coilSpeedSq, magnetSpeedSq);

        // Determine movement sign along main axis
        float sign;
        // Moving the coil toward the magnet and moving the magnet toward the coil both give a
        // positive sign; moving apart gives a negative one.
        if (coilSpeedSq > magnetSpeedSq)
            sign = Mathf.Sign(Vector3.Dot(deltaCoil, dir));
        else
            sign = Mathf.Sign(Vector3.Dot(-deltaMagnet, dir)); // flipped magnet gives correct polarity

        // Normalize motion
        float speed01 = Mathf.InverseLerp(minMovementThreshold * minMovementThreshold, 0.02f, speedSq);

        // Target needle angle
        float targetAngle = sign * speed01 * maxNeedleAngle;

        
        // The scroll target peaks at ±1.5 and is multiplied by 10 when applied, giving ±15 at full
        // speed.
        targetScrollSpeed = sign * speed01 * 1.5f;

        // Smooth needle + scroll
        currentAngle = Mathf.Lerp(currentAngle, targetAngle,
            Time.deltaTime * needleSmoothness);

        // Uses the same smoothing rate as the needle, so the texture and the needle move together.
        currentScrollSpeed = Mathf.Lerp(currentScrollSpeed, targetScrollSpeed, 
            Time.deltaTime * needleSmoothness);

        //Rotate galvanometer needle
        galvanometerNeedle.localRotation = Quaternion.Euler(0, 0, currentAngle);

        // Apply texture scroll
        textureScrollerCoil.scrollSpeedY = currentScrollSpeed * 10f;
    }

    private void ResetNeedle()
    {
        // This runs once when a drag ends, so it takes a single smoothing step toward zero, and
        // the needle holds that angle until the next drag. Texture scrolling stops at once, while
        // currentScrollSpeed keeps its value for the next drag to ease from.
        currentAngle = Mathf.Lerp(currentAngle, 0, Time.deltaTime * needleSmoothness);
        galvanometerNeedle.localRotation = Quaternion.Euler(0, 0, currentAngle);
        textureScrollerCoil.scrollSpeedY = 0;
    }
}
