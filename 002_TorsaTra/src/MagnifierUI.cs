using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drag a small micro-view lens anywhere on screen, kept within the screen bounds.
/// </summary>
public class MagnifierUI : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    /// <summary>
    /// Position is set in screen space, so this assumes the lens lives on a screen-space canvas.
    /// </summary>
    private RectTransform rectTransform;
    private Vector2 grabOffset;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    // Keep the point the user grabbed under their finger (no snap to center).
    public void OnBeginDrag(PointerEventData eventData)
    {
        grabOffset = (Vector2)rectTransform.position - eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 target = eventData.position + grabOffset;

        // Keep it fully on screen
        target.x = Mathf.Clamp(target.x, 0f, Screen.width);
        target.y = Mathf.Clamp(target.y, 0f, Screen.height);
        rectTransform.position = target;
    }
}
