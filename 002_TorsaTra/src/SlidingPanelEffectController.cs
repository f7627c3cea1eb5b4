/*
 * Slides a RectTransform between its rest position and a position offset by slideDistance in one
 * direction. It animates anchoredPosition along a smoothstep curve over duration seconds. The rest
 * position is captured once, at Start or on the first enable. isAtRest flips as soon as a toggle
 * starts, not when the slide ends. A new toggle stops any running slide and starts from wherever
 * the panel currently is.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SlidingPanelEffectController : MonoBehaviour
{
    [Header("Panel Reference")]
    [Tooltip("Must be a rect transform")]
    public RectTransform panel;
    public enum SlideDirection { Left, Right, Up, Down }
    public SlideDirection direction;

    [Header("Slide Settings")]
    public float slideDistance = 800f;
    public float duration = 0.4f;

    private Vector2 originalPosition;
    private bool isAtRest = true;
    private Coroutine slideCoroutine;
    /// <summary>
    /// True while the panel is at, or heading to, the offset position.
    /// </summary>
    public bool IsOpen => !isAtRest;

    [SerializeField] private bool allowOnEnableToggle = false;
    private bool hasRestPosition;
    private void Start()
    {
        InitPosition();
    }


    /// <summary>
    /// With the toggle on, the first enable takes the current spot as rest, and each enable toggles the panel.
    /// </summary>
    private void OnEnable()
    {
        // OnEnable runs before Start, so with the toggle on, the rest spot is captured here and
        // Start's later call does nothing.
        if (allowOnEnableToggle)
        {
            InitPosition();
            TogglePanel();
        }
    }

    private void InitPosition()
    {
        // The rest position is the one held the first time this runs; later changes to the layout are not
        // picked up.
        if (panel != null && !hasRestPosition)
        {
            originalPosition = panel.anchoredPosition;
            hasRestPosition = true;
        }
    }
    [ContextMenu("Totggle")]
    public void TogglePanel()
    {
        if (panel == null) return;

        if (slideCoroutine != null)
            StopCoroutine(slideCoroutine);

        // From rest the target is the offset position; otherwise it is the captured rest position.
        Vector2 targetPos = isAtRest ? GetHiddenPosition() : originalPosition;
        slideCoroutine = StartCoroutine(Slide(targetPos));

        // Flipped right away, so toggling again mid-slide reverses toward the other end.
        isAtRest = !isAtRest;
    }

    public void Close()
    {
        // Needs isActiveAndEnabled because StartCoroutine cannot run on an inactive object.
        if (IsOpen && isActiveAndEnabled)
        {
            TogglePanel();
        }

    }






    private Vector2 GetHiddenPosition()
    {
        switch (direction)
        {
            case SlideDirection.Left:
                return originalPosition + Vector2.left * slideDistance;
            case SlideDirection.Right:
                return originalPosition + Vector2.right * slideDistance;
            case SlideDirection.Up:
                return originalPosition + Vector2.up * slideDistance;
            case SlideDirection.Down:
                return originalPosition + Vector2.down * slideDistance;
            default:
                return originalPosition;
        }
    }

    private IEnumerator Slide(Vector2 targetPosition)
    {
        Vector2 startPos = panel.anchoredPosition;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            // Uses scaled time, so a time scale of 0 stalls the slide.
            elapsed += Time.deltaTime;
            // For example, with duration 0.4 and 0.2 s elapsed, t = SmoothStep(0, 1, 0.5) = 0.5,
            // which is halfway.
            float t = Mathf.SmoothStep(0f, 1f, elapsed / duration);
            panel.anchoredPosition = Vector2.Lerp(startPos, targetPosition, t);
            yield return null;
        }

        // Ends exactly on the target; a duration of 0 or less skips the loop and jumps straight
        // here.
        panel.anchoredPosition = targetPosition;
    }
}
