/*
 * Mirrors the hand sprite and the force arrows to match which side of the block the hand is on. It
 * keeps the current side in leftSide so each crossing flips things once, and it can restore the
 * starting block and hand positions.
 */
using TMPro;
using UnityEngine;

public class SlidingFrictionController : MonoBehaviour
{
    /// <summary>
    /// Starts as true, so the hand is assumed to begin left of the block.
    /// </summary>
    private volatile bool leftSide = true;

    public GameObject block;
    public GameObject hand;

    public GameObject appliedForceArrow;
    public GameObject staticFrictionArrow;

    public TextMeshProUGUI appliedForceText;
    public TextMeshProUGUI staticFrictionText;

    public Vector3 appliedForceArrowInitPosition;
    public Vector3 staticFrictionArrowInitPosition;

    private Vector3 blockPositionInitial;
    private Vector3 handPositionInitial;

    private void Start()
    {
        blockPositionInitial = block.transform.position;
        handPositionInitial = hand.transform.position;
    }

    /// <summary>
    /// leftSide is not reset here. The next Update compares x positions and flips back if needed.
    /// </summary>
    public void ResetStaticFrictionObjPosition()
    {
        block.transform.position = blockPositionInitial;
        hand.transform.position = handPositionInitial;
    }

    private void Update()
    {
        // A hand now left of the block while marked right is restored to the unmirrored layout.
        // Equal x matches neither branch, so nothing changes.
        if (hand.transform.position.x < block.transform.position.x && !leftSide)
        {
            hand.transform.localScale = new Vector3(2f, 2f, 2f);

            appliedForceArrow.transform.localPosition = appliedForceArrowInitPosition;
            // Abs makes the x scale positive however many flips came before.
            appliedForceArrow.transform.localScale = new Vector3(
                Mathf.Abs(appliedForceArrow.transform.localScale.x),
                appliedForceArrow.transform.localScale.y,
                appliedForceArrow.transform.localScale.z
            );

            staticFrictionArrow.transform.localPosition = staticFrictionArrowInitPosition;
            staticFrictionArrow.transform.localScale = new Vector3(
                Mathf.Abs(staticFrictionArrow.transform.localScale.x),
                staticFrictionArrow.transform.localScale.y,
                staticFrictionArrow.transform.localScale.z
            );

            leftSide = true;
        }
        else if (hand.transform.position.x > block.transform.position.x && leftSide)
        {
            // A negative x scale mirrors the hand to face the other way.
            hand.transform.localScale = new Vector3(-2f, 2f, 2f);

            // Only x returns to its initial value, and y and z keep their current values.
            appliedForceArrow.transform.localPosition = new Vector3(
                appliedForceArrowInitPosition.x,
                appliedForceArrow.transform.localPosition.y,
                appliedForceArrow.transform.localPosition.z
            );
            // This is a plain negation, so it depends on the leftSide guard to run once per
            // crossing. A second run would undo the flip.
            appliedForceArrow.transform.localScale = new Vector3(
                -appliedForceArrow.transform.localScale.x,
                appliedForceArrow.transform.localScale.y,
                appliedForceArrow.transform.localScale.z
            );

            // The static friction arrow is only mirrored here, and its position is left unchanged.
            staticFrictionArrow.transform.localScale = new Vector3(
                -staticFrictionArrow.transform.localScale.x,
                staticFrictionArrow.transform.localScale.y,
                staticFrictionArrow.transform.localScale.z
            );

            leftSide = false;
        }
    }
}
