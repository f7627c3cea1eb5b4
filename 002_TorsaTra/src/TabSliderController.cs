using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scrolls a horizontal tab bar with arrow buttons and an eased animation, showing each arrow only
/// when there is room to scroll that way.
/// </summary>
[DisallowMultipleComponent]
public class TabSliderController : MonoBehaviour,
    IBeginDragHandler, IPointerDownHandler
{
    [Header("References")]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private Button leftArrow;
    [SerializeField] private Button rightArrow;

    [Header("Scrolling")]
    [Range(0.05f, 1f)]
    [SerializeField] private float scrollStep = 0.3f;
    [SerializeField] private float scrollSpeed = 12f;
    [Tooltip("How close to an edge before the arrow hides.")]
    [SerializeField] private float edgeThreshold = 0.01f;
    [Tooltip("Space kept between a revealed tab and the edge of the bar.")]
    [SerializeField] private float revealMargin = 12f;
    [Tooltip("Use unscaled time so UI still animates when Time.timeScale = 0.")]
    [SerializeField] private bool useUnscaledTime = true;

    [Header("Startup")]
    [Tooltip("Snap the tab bar to the far left when it is enabled.")]
    [SerializeField] private bool startAtLeft = true;

    // A spring-style lerp never reaches its target exactly, so the animation
    // has to be told when to stop.
    private const float SnapEpsilon = 0.0005f;

    private RectTransform Content => scrollRect != null ? scrollRect.content : null;
    private RectTransform viewport;

    // The position the current animation is heading toward.
    private float targetPos;

    private bool isAnimating;
    private bool isReady;
    private Coroutine initRoutine;

    // Arrow visibility is only written on a state change.
    private bool leftVisible;
    private bool rightVisible;

    // A bar with a single tab, or one short enough to fit in view, has nowhere
    // to scroll.
    private bool IsScrollable
    {
        get
        {
            RectTransform c = Content;
            if (!c || !viewport) return false;
            // The 1-unit tolerance keeps rounding in layout sizes from marking a fitting bar as
            // scrollable.
            return c.rect.width - viewport.rect.width > 1f;
        }
    }

    private float DeltaTime => useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

    // Runs when the component is first added, so a freshly dropped
    // TabSliderController wires itself up with no manual setup.
    private void Reset()
    {
        scrollRect = GetComponent<ScrollRect>();
    }

    private void Awake()
    {
        if (scrollRect == null) scrollRect = GetComponent<ScrollRect>();
        if (scrollRect == null)
        {
            Debug.LogError("TabSliderController: ScrollRect is not assigned.", this);
            enabled = false;
            return;
        }

        // Falls back to the ScrollRect's own rect when no viewport is set, so width checks always
        // have a rect.
        viewport = scrollRect.viewport != null
            ? scrollRect.viewport
            : scrollRect.transform as RectTransform;
    }

    private void OnEnable()
    {
        if (leftArrow != null) leftArrow.onClick.AddListener(ScrollLeft);
        if (rightArrow != null) rightArrow.onClick.AddListener(ScrollRight);
        scrollRect.onValueChanged.AddListener(HandleScrollValueChanged);

        isAnimating = false;
        // Arrow refreshes are ignored until the layout has been rebuilt, since sizes before then
        // are not final.
        isReady = false;

        // Until the layout is confirmed, only the right arrow is shown.
        ApplyArrowState(showLeft: false, showRight: true, force: true);

        initRoutine = StartCoroutine(InitializeWhenLaidOut());
    }

    private void OnDisable()
    {
        if (leftArrow != null) leftArrow.onClick.RemoveListener(ScrollLeft);
        if (rightArrow != null) rightArrow.onClick.RemoveListener(ScrollRight);
        if (scrollRect != null) scrollRect.onValueChanged.RemoveListener(HandleScrollValueChanged);

        if (initRoutine != null)
        {
            StopCoroutine(initRoutine);
            initRoutine = null;
        }

        isAnimating = false;
    }

    // ------------ Initialization ------------

    private IEnumerator InitializeWhenLaidOut()
    {
        // Waits one frame so content added during enable has been laid out before measuring it.
        yield return null;
        RebuildLayout();

        if (startAtLeft)
        {
            scrollRect.velocity = Vector2.zero;
            scrollRect.horizontalNormalizedPosition = 0f;
        }

        isReady = true;
        RefreshArrows(force: true);
        initRoutine = null;
    }

    private void RebuildLayout()
    {
        if (Content) LayoutRebuilder.ForceRebuildLayoutImmediate(Content);
        Canvas.ForceUpdateCanvases();
    }

    // ------------ Animation ------------

    private void Update()
    {
        if (!isAnimating) return;

        // Exponential approach: each frame closes a fixed fraction of the
        // remaining gap. Time-based form (not Mathf.Lerp(current, target,
        // speed * dt)) so the ease holds steady at any frame rate.
        float current = scrollRect.horizontalNormalizedPosition;
        // With scrollSpeed 12 at 60 fps the blend is about 0.18, so each frame covers roughly 18%
        // of the remaining distance.
        float blend = 1f - Mathf.Exp(-scrollSpeed * DeltaTime);
        float next = Mathf.Lerp(current, targetPos, blend);

        // Within the epsilon the position snaps to the target and stops, ending the otherwise
        // endless approach.
        if (Mathf.Abs(next - targetPos) < SnapEpsilon)
        {
            next = targetPos;
            isAnimating = false;
        }

        scrollRect.horizontalNormalizedPosition = next;
    }

    // ------------ Buttons ------------

    private void ScrollLeft() => AnimateTo(CurrentTarget - scrollStep);
    private void ScrollRight() => AnimateTo(CurrentTarget + scrollStep);

    // Chained clicks stack up from the goal still in flight rather than
    // restarting from wherever the view currently sits.
    private float CurrentTarget =>
        isAnimating ? targetPos : scrollRect.horizontalNormalizedPosition;

    private void AnimateTo(float normalizedPos)
    {
        if (!IsScrollable) return;

        // Clamped to 0..1 so repeated clicks never aim past either end of the bar.
        targetPos = Mathf.Clamp01(normalizedPos);
        // Zeroing inertia stops the ScrollRect's own movement from fighting the animation.
        scrollRect.velocity = Vector2.zero;
        isAnimating = true;
    }

    // ------------ Public ------------

    /// <summary>Scrolls the minimum amount needed to bring the tab into view.</summary>
    public void Reveal(RectTransform tab)
    {
        if (tab == null || !IsScrollable) return;

        RectTransform c = Content;
        float viewportWidth = viewport.rect.width;
        // Range is how far the content can move; normalized position times range gives the left
        // edge of the view in content units.
        float range = c.rect.width - viewportWidth;

        // Left/right edges of the tab, measured in content-local space and
        // converted to distance from the content's own left edge.
        float tabLeft = c.InverseTransformPoint(tab.TransformPoint(tab.rect.min)).x - c.rect.xMin;
        float tabRight = c.InverseTransformPoint(tab.TransformPoint(tab.rect.max)).x - c.rect.xMin;

        float currentPos = scrollRect.horizontalNormalizedPosition;
        float viewLeft = currentPos * range;

        float desired = currentPos;
        // A tab left of the view aligns its left edge (minus margin) with the view's left edge;
        // one to the right aligns its right edge with the view's right edge.
        if (tabLeft - revealMargin < viewLeft)
            desired = (tabLeft - revealMargin) / range;
        else if (tabRight + revealMargin > viewLeft + viewportWidth)
            desired = (tabRight + revealMargin - viewportWidth) / range;

        desired = Mathf.Clamp01(desired);
        // Skips the animation when the tab is already in view.
        if (Mathf.Abs(desired - currentPos) > SnapEpsilon)
            AnimateTo(desired);
    }

    private void CancelAnimation()
    {
        isAnimating = false;
    }

    // Stops the animation and hands control back to the user so a manual
    // drag always feels responsive.
    public void OnBeginDrag(PointerEventData eventData) { CancelAnimation(); }
    public void OnPointerDown(PointerEventData eventData) { CancelAnimation(); }

    private void HandleScrollValueChanged(Vector2 _) => RefreshArrows();

    /// <summary>Call after tabs are added or removed at runtime.</summary>
    public void Refresh()
    {
        RebuildLayout();
        // Marks ready even if the startup coroutine has not finished, so arrows reflect the new
        // layout immediately.
        isReady = true;
        RefreshArrows(force: true);
    }

    // ------------ Arrows ------------

    // Called every frame the bar scrolls, so it must not fire SetActive
    // unless something actually changed.
    private void RefreshArrows(bool force = false)
    {
        if (!isReady) return;

        bool showLeft;
        bool showRight;

        if (!IsScrollable)
        {
            showLeft = false;
            showRight = false;
        }
        else
        {
            float pos = scrollRect.horizontalNormalizedPosition;
            showLeft = pos > edgeThreshold;
            // With edgeThreshold 0.01 the right arrow hides once the position passes 0.99.
            showRight = pos < 1f - edgeThreshold;
        }

        ApplyArrowState(showLeft, showRight, force);
    }

    private void ApplyArrowState(bool showLeft, bool showRight, bool force)
    {
        if (force || showLeft != leftVisible)
        {
            // The cached flag is only updated when the arrow exists, so a missing arrow does not
            // record a state it never applied.
            if (leftArrow)
            {
                leftVisible = showLeft;
                leftArrow.gameObject.SetActive(showLeft);
            }
        }

        if (!force && showRight == rightVisible) return;
        if (!rightArrow) return;

        rightVisible = showRight;
        rightArrow.gameObject.SetActive(showRight);
    }
}
