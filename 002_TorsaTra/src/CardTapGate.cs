using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// Ignores a slightly-moved finger without touching the ScrollRect's own gesture state.
///
/// The card button sits inside a scroll rect, so the scroll-rect drag handlers are called from
/// here rather than left to bubble up. The scroll-rect drag starts only once the movement reads as
/// a scroll along its free axis. When the finger instead leaves the button without scrolling, a
/// <c>PointerUp</c> is sent to the button: its visuals reset and its click refuses to fire.
/// </summary>
[DisallowMultipleComponent]
public sealed class CardTapGate : MonoBehaviour,
    IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler,
    IPointerUpHandler
{
    const float TouchSlopInches = 0.05f;
    const float MinSlopPixels   = 10f;
    const float MaxSlopPixels   = 28f;
    const float MouseSlopPixels = 10f;

    /// <summary>
    /// What the gesture has become. Owned here rather than read back from the scroll rect.
    /// </summary>
    enum Phase
    {
        Idle,       // no potential drag has arrived for this pointer
        Pending,    // arrived; the first sample still decides
        Scrolling,  // the scroll rect owns it and defers the click
        Dropped,    // lower layers are out and nothing feeds the scroll rect
    }

    /// <summary>
    /// This scratch array is shared by every gate to avoid an allocation per press. It is filled
    /// and read only inside HoldArea.
    /// </summary>
    static readonly Vector3[] Corners = new Vector3[4];

    ScrollRect _scroll;
    PointerEventData _active;
    Rect _holdArea;
    Phase _phase = Phase.Idle;
    bool _synthetic;

    /// <summary>
    /// True once this gesture has lost its click, either to a scroll or by leaving the button.
    /// </summary>
    public bool PressDropped => _phase == Phase.Scrolling || _phase == Phase.Dropped;

    /// <summary>
    /// Adds the gate to <paramref name="button"/>, or returns the one already there.
    /// </summary>
    public static CardTapGate Attach(Button button)
    {
        if (button == null) return null;
        // Returning the existing gate keeps it at one per button.
        return button.TryGetComponent(out CardTapGate gate)
            ? gate
            : button.gameObject.AddComponent<CardTapGate>();
    }

    void OnDisable()
    {
        // A pointer released while off screen never delivers PointerUp, which would otherwise
        // leave the scroll rect's drag open for the next touch.
        if (_phase == Phase.Scrolling && _scroll != null && _active != null)
            _scroll.OnEndDrag(_active);
        _phase = Phase.Idle;
        _active = null;
    }

    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left) return;
        // No drag is begun on the scroll rect yet: its own gesture must not open for a press that may
        // still resolve as a tap.
        _scroll = GetComponentInParent<ScrollRect>();
        _active = eventData;
        _phase = Phase.Pending;
        _holdArea = HoldArea(eventData);

        // The press is still forwarded so the scroll rect gets its initial notification, even
        // though no drag begins yet.
        if (_scroll != null) _scroll.OnInitializePotentialDrag(eventData);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left) Evaluate(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left) return;

        // A sample can arrive without its begin on an unlucky frame; decide on that first.
        if (_phase == Phase.Pending) { Evaluate(eventData); return; }
        if (_phase == Phase.Scrolling) _scroll.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left) return;
        if (_phase == Phase.Scrolling) _scroll.OnEndDrag(eventData);
        _phase = Phase.Idle;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // The release sent by Unpress comes back through this handler and must not reset the
        // phase.
        if (_synthetic || eventData.button != PointerEventData.InputButton.Left) return;

        // An entry still pending when the button comes up was adopted as a potential drag but was
        // never confirmed: the finger landed and left before the first sample. A committed scroll
        // owns its own veto, and a dropped one has already delivered its synthetic release here,
        // which this returns early on.
        if (_phase == Phase.Pending
            && PointerTravelGuard.TryGetReleaseDelta(out Vector2 travel)
            && IsScroll(travel, SlopFor(eventData)))
        {
            PointerTravelGuard.VetoClick();
        }

        // A scrolling phase stays until OnEndDrag closes the scroll rect's drag.
        if (_phase != Phase.Scrolling) _phase = Phase.Idle;
    }

    void Evaluate(PointerEventData eventData)
    {
        if (_phase != Phase.Pending) return;
        if (IsScroll(eventData.position - eventData.pressPosition, SlopFor(eventData)))
        {
            StartScroll(eventData);
        }
        else if (!_holdArea.Contains(eventData.position))
        {
            // Not a scroll, but the finger has left the button: the press is dropped.
            Drop(eventData);
        }
    }

    void StartScroll(PointerEventData eventData)
    {
        _phase = Phase.Scrolling;
        // Clearing eligibleForClick is what stops the button's click on release.
        eventData.eligibleForClick = false;
        Unpress(eventData);

        // Put the pointer back where it began, then let the live position drive — so the scroll
        // starts with the movement that confirmed the drag rather than after it, and the whole of
        // the gesture is accounted for.
        Vector2 live = eventData.position;
        // Suppose the press was at (100,100) and the live position is (100,130). BeginDrag sees
        // the press point and the following Drag moves the content the full 30 px.
        eventData.position = eventData.pressPosition;
        _scroll.OnBeginDrag(eventData);
        eventData.position = live;
        _scroll.OnDrag(eventData);
    }

    void Drop(PointerEventData eventData)
    {
        _phase = Phase.Dropped;
        eventData.eligibleForClick = false;
        Unpress(eventData);
    }

    /// <summary>Releases the button's visual press; its click, refusing, fires nothing.</summary>
    void Unpress(PointerEventData eventData)
    {
        _synthetic = true;
        ExecuteEvents.Execute<IPointerUpHandler>(gameObject, eventData, ExecuteEvents.pointerUpHandler);
        _synthetic = false;
    }

    /// <summary>
    /// Whether the movement so far is a scroll: it crosses the slop and reads as running along
    /// the rect's free axis rather than across it.
    /// </summary>
    bool IsScroll(Vector2 delta, float slop)
    {
        if (_scroll == null) return false;

        bool vertical = _scroll.vertical && Overflows(true);
        bool horizontal = _scroll.horizontal && Overflows(false);
        if (!vertical && !horizontal) return false;

        float dx = Mathf.Abs(delta.x);
        float dy = Mathf.Abs(delta.y);
        // With one free axis, the move must pass the slop and beat the cross axis. For a vertical
        // rect and slop 10, (6,14) is a scroll but (14,12) is not. With both axes free, the cross
        // travel is 0.
        float freeTravel = Mathf.Max(vertical ? dy : 0f, horizontal ? dx : 0f);
        float crossTravel = (vertical && horizontal) ? 0f : (vertical ? dx : dy);

        return freeTravel >= slop && freeTravel > crossTravel;
    }

    bool Overflows(bool vertical)
    {
        RectTransform content = _scroll.content;
        if (content == null) return false;
        RectTransform view = _scroll.viewport != null ? _scroll.viewport : (RectTransform)_scroll.transform;

        if (vertical)
            return content.rect.height * content.lossyScale.y > view.rect.height * view.lossyScale.y + 0.5f;
        else
            return content.rect.width * content.lossyScale.x > view.rect.width * view.lossyScale.x + 0.5f;
    }

    /// <summary>The button's screen footprint, sampled at press time, for deciding whether the
    /// pointer has left it.</summary>
    Rect HoldArea(PointerEventData eventData)
    {
        ((RectTransform)transform).GetWorldCorners(Corners);
        // This is null on an overlay canvas, which WorldToScreenPoint treats as screen space.
        Camera cam = eventData.pressEventCamera;

        // Corners 0 and 2 are opposite. Min and max keep the rect valid if the button is rotated
        // or flipped.
        Vector2 a = RectTransformUtility.WorldToScreenPoint(cam, Corners[0]);
        Vector2 b = RectTransformUtility.WorldToScreenPoint(cam, Corners[2]);
        Rect rect = Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));

        // Buffered, so normal finger tremor is not read as leaving.
        float buffer = SlopFor(eventData);
        rect.xMin -= buffer; rect.yMin -= buffer;
        rect.xMax += buffer; rect.yMax += buffer;
        return rect;
    }

    /// <summary>
    /// The movement needed before a gesture can be called a scroll. A twentieth of an inch for a
    /// finger, clamped between a floor and a ceiling in pixels; a fixed amount for other pointers.
    /// </summary>
    static float SlopFor(PointerEventData eventData)
    {
        if (eventData is not ExtendedPointerEventData ext || ext.pointerType != UIPointerType.Touch)
            return MouseSlopPixels;

        // At 160 dpi, 8 px clamps up to 10, at 400 dpi the slop is 20, and at 800 dpi 40 clamps to
        // 28. A dpi of 0 gives 10.
        return Mathf.Clamp(Screen.dpi * TouchSlopInches, MinSlopPixels, MaxSlopPixels);
    }
}
