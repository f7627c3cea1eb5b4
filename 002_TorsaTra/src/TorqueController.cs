/*
 * Keeps a torque diagram in step with a movable right marker. Each x change from moveLengthRight
 * gives the lever length from the left vertical and a force of torque / length. The arrow, force
 * arrow, labels and line end are then repositioned. Spacing offsets are captured on enable, and
 * the subscription is removed on disable.
 */
using TMPro;
using UnityEngine;

public class TorqueController : MonoBehaviour
{
    private LineRenderer lineRenderer;
    public float torque = 10f;

    public MoveLength moveLengthRight;

    // Arrow references
    public GameObject arrowRightGO;
    public GameObject arrowLeftGO;
    public GameObject vertLeftGO;

    // Arrow Force
    public GameObject forceArrowGO;

    // Text
    public TMP_Text lengthText;
    public TMP_Text forceText;

    private float arrowOffsetX;
    private float forceTextPositionXOffset;

    private void OnEnable()
    {
        // With world space off, line positions are local, which the InverseTransformPoint call
        // later relies on.
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.useWorldSpace = false;

        // Offsets are captured once from the scene layout, so the arrow and force label keep their
        // original spacing from what they follow.
        arrowOffsetX = moveLengthRight.gameObject.transform.position.x - arrowRightGO.transform.position.x;
        forceTextPositionXOffset = forceText.transform.position.x - forceArrowGO.transform.position.x;
        // Subscribe to the moveLengthRight's event
        moveLengthRight.OnXPositionChange += UpdateValues;

        // The first update runs now, so the display is correct before any movement.
        UpdateValues(moveLengthRight.transform.position.x);
    }

    private void UpdateValues(float xPositionVertRight)
    {
        // xPosition is the new X position of vertRight
        float x = Mathf.Abs(vertLeftGO.transform.position.x - xPositionVertRight);
        // For example, torque 10 with length 2.5 gives 4.00. A zero length gives float infinity.
        float newForce = torque / x;

        arrowRightGO.transform.position = new Vector3(
            xPositionVertRight - arrowOffsetX,
            arrowRightGO.transform.position.y,
            arrowRightGO.transform.position.z
        );

        // The length label sits midway between the left and right arrows.
        lengthText.transform.position = new Vector3(
            (arrowLeftGO.transform.position.x + arrowRightGO.transform.position.x) / 2,
            lengthText.transform.position.y,
            lengthText.transform.position.z
        );
        lengthText.text = $"Length = {x:F2}";

        forceArrowGO.transform.position = new Vector3(
            xPositionVertRight,
            forceArrowGO.transform.position.y,
            forceArrowGO.transform.position.z
        );

        forceText.transform.position = new Vector3(
            forceArrowGO.transform.position.x + forceTextPositionXOffset,
            forceText.transform.position.y,
            forceText.transform.position.z
        );
        forceText.text = $"Force = {newForce:F2}";

        // Point 1 is converted to the line's local space because world space is off.
        lineRenderer.SetPosition(1, transform.InverseTransformPoint(arrowRightGO.transform.position));
    }

    private void OnDisable()
    {
        // Removing the handler paired with OnEnable stops repeated enables from stacking duplicate
        // handlers.
        moveLengthRight.OnXPositionChange -= UpdateValues;
    }
}
