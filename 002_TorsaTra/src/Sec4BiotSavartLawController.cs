/*
 * Plays a build-up animation for a chosen wire shape. First the wire scales up, then a selected
 * piece scales up, and then a dB marker slides from a start to a goal position with its line
 * renderer shown. SetWireType changes the shape and restarts the sequence through SetWire, which
 * stops any running sequence, hides every stage and picks the wire transform. ScaleOverTime and
 * MoveOverTime share the same eased timing, and each stage waits for the previous one plus a short
 * delay.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public class Sec4BiotSavartLawController : MonoBehaviour
{
    [Header("Definition")]
    public string definition;

    [Header("References")]
    [SerializeField] MultiplePointsLineRenderar multiplePointsLineRenderar;

    [SerializeField] private Transform wireTransform;
    [SerializeField] private Transform selectivePieceTransform;
    [SerializeField] private Transform dBPositionTransform;
    [SerializeField] private Transform[] wireTypeTransforms;

    [Header("Animation Settings")]
    [SerializeField] private float cableScaleDuration = 0.6f;
    [SerializeField] private float selectivePieceScaleDuration = 0.5f;
    [SerializeField] private float dBMoveDuration = 0.7f;
    [SerializeField] private float delayBetweenSteps = 0.15f;

    [Header("dB Movement Positions")]
    [SerializeField] private Vector3 dbStartPosition;
    [SerializeField] private Vector3 dbGoalPosition;
    [SerializeField] private BiotSavartLawWireType wireType;

    private Vector3 cableOriginalScale;
    private Vector3 selectivePieceOriginalScale;
    private Coroutine animationRoutine;

    private void Awake()
    {
        // SetWire runs before the selective piece's scale is read. The piece still has its
        // authored scale at this point, because the sequence scales the wire first and only
        // touches the piece after a yield.
        SetWire();

        if (selectivePieceTransform != null)
            selectivePieceOriginalScale = selectivePieceTransform.localScale;
    }

    public void SetWireType(BiotSavartLawWireType type)
    {
        // Picking the current type again returns early and does not restart the animation.
        if (wireType == type)
            return;

        wireType = type;
        SetWire();
    }

    void SetWire()
    {
        // An interrupted wire scale-up would leave the old wire partly scaled, so its recorded
        // original scale is put back before the wire is hidden.
        if (animationRoutine != null)
        {
            StopCoroutine(animationRoutine);
            if (wireTransform != null)
                wireTransform.localScale = cableOriginalScale;
        }

        // wireTypeTransforms needs three entries, indexed as curved, straight and round loop. An
        // enum value outside these cases keeps the previous wire.
        foreach (var w in wireTypeTransforms)
            w.gameObject.SetActive(false);

        switch (wireType)
        {
            case BiotSavartLawWireType.CurvedWire:
                wireTransform = wireTypeTransforms[0];
                break;
            case BiotSavartLawWireType.StraightWire:
                wireTransform = wireTypeTransforms[1];
                break;
            case BiotSavartLawWireType.RoundLoopWire:
                wireTransform = wireTypeTransforms[2];
                break;
        }

        // The new wire's scale is recorded here, while it is still at full size, and it becomes
        // the target of the scale-up.
        if (wireTransform != null)
            cableOriginalScale = wireTransform.localScale;

        // Hide everything
        selectivePieceTransform.gameObject.SetActive(false);
        multiplePointsLineRenderar.transform.gameObject.SetActive(false);

        dBPositionTransform.localPosition = dbStartPosition;
        dBPositionTransform.gameObject.SetActive(false);

        // An earlier sequence is stopped first, so only one sequence runs at a time.
        animationRoutine = StartCoroutine(AnimationSequence());
    }

    private IEnumerator AnimationSequence()
    {
        // 1️⃣ Animate Cable
        if (wireTransform != null)
        {
            wireTransform.gameObject.SetActive(true);
            wireTransform.localScale = Vector3.zero;

            yield return ScaleOverTime(
                wireTransform,
                Vector3.zero,
                cableOriginalScale,
                cableScaleDuration
            );
        }

        yield return new WaitForSeconds(delayBetweenSteps);

        // 2️⃣ Animate Selective Piece
        if (selectivePieceTransform != null)
        {
            selectivePieceTransform.gameObject.SetActive(true);
            selectivePieceTransform.localScale = Vector3.zero;

            yield return ScaleOverTime(
                selectivePieceTransform,
                Vector3.zero,
                selectivePieceOriginalScale,
                selectivePieceScaleDuration
            );
        }

        yield return new WaitForSeconds(delayBetweenSteps);

        if (dBPositionTransform != null)
        {
            // dB is moved to its start before being shown, so it does not appear at its old goal
            // position.
            dBPositionTransform.localPosition = dbStartPosition;

            multiplePointsLineRenderar.transform.gameObject.SetActive(true);
            multiplePointsLineRenderar.enabled = true;
            dBPositionTransform.gameObject.SetActive(true);
            yield return MoveOverTime(
                dBPositionTransform,
                dbStartPosition,
                dbGoalPosition,
                dBMoveDuration
            );
        }
    }

    private IEnumerator ScaleOverTime(Transform target, Vector3 start, Vector3 end, float duration)
    {
        float time = 0f;

        while (time < duration)
        {
            time += Time.deltaTime;
            // SmoothStep clamps t, so the final frame's overshoot lands on end. For example, with
            // duration 0.6 at time 0.15, t is 0.25 and eases to 0.15625. A zero duration skips the
            // loop and snaps straight to end.
            float t = time / duration;

            // Smooth easing
            t = Mathf.SmoothStep(0f, 1f, t);

            target.localScale = Vector3.Lerp(start, end, t);
            yield return null;
        }

        target.localScale = end;
    }

    /// <summary>
    /// Uses the same easing as ScaleOverTime but moves localPosition instead. With dBMoveDuration
    /// 0.7, the marker is halfway at 0.35 seconds.
    /// </summary>
    private IEnumerator MoveOverTime(Transform target, Vector3 start, Vector3 end, float duration)
    {
        float time = 0f;

        while (time < duration)
        {
            time += Time.deltaTime;
            float t = time / duration;

            // Smooth easing
            t = Mathf.SmoothStep(0f, 1f, t);

            target.localPosition = Vector3.Lerp(start, end, t);
            yield return null;
        }

        target.localPosition = end;
    }
}
