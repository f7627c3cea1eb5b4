using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The drawn bar's press feel, on buttons that are NOT <see cref="HudSkinKey"/> picture
/// keys: on hover the button's children lift and a faint light cover is shown over the
/// button's shape; on press the children drop. The button's own picture is left as it is.
/// </summary>
[DisallowMultipleComponent]
public class HudSkinHoverTarget : MonoBehaviour,
    IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public HudSkinHoverGroup group;

    readonly List<RectTransform> _moved = new List<RectTransform>();
    readonly List<Vector2> _base = new List<Vector2>();

    bool _hover;
    bool _press;
    float _offset;
    Image _overlay;
    Selectable _selectable;

    void Awake()
    {
        _selectable = GetComponent<Selectable>();
    }

    public void OnPointerEnter(PointerEventData e) { _hover = true; Refresh(); }
    /// <summary>
    /// Leaving the button also ends the press, so a drag off the button does not stay sunk.
    /// </summary>
    public void OnPointerExit(PointerEventData e) { _hover = false; _press = false; Refresh(); }
    public void OnPointerDown(PointerEventData e) { _press = true; Refresh(); }
    public void OnPointerUp(PointerEventData e) { _press = false; Refresh(); }

    void OnDisable()
    {
        // Cleared and refreshed so a disabled button goes back to rest and does not come back
        // lifted.
        _hover = _press = false;
        Refresh();
    }

    // The offsets are in design-resolution (1440x860) units, converted to this button's
    // own scale, so the press depth reads the same at any screen size.
    float Scale()
    {
        float s = Mathf.Abs(transform.lossyScale.y);
        float fit = Mathf.Min(Screen.width / 1440f, Screen.height / 860f);
        // Example: on a 2880x1720 screen the fit is 2, and at lossy scale 2 the result is 1 unit
        // per design unit; a near-zero scale falls back to 1.
        return s > 0.000001f ? fit / s : 1f;
    }

    void Refresh()
    {
        if (!group) return;
        // A button without a Selectable counts as interactable; a non-interactable one neither
        // lifts, sinks nor lights.
        bool interactable = !_selectable || _selectable.IsInteractable();
        bool hot = _hover && interactable;
        float offset = _press && interactable ? -group.pressDrop
            : hot ? group.hoverLift : 0f;

        // Every child that draws the button moves together. The at-rest positions are
        // recorded whenever the button leaves its rest position.
        if (!Mathf.Approximately(offset, _offset))
        {
            // Rest positions are recorded only when leaving rest, so going from hover to press
            // keeps the true rest spot and does not pile up offsets.
            if (Mathf.Approximately(_offset, 0f))
            {
                // The hover cover is a child too, but it must not join the moved set.
                _moved.Clear(); _base.Clear();
                foreach (Transform child in transform)
                {
                    // Excluded by reference; before the cover exists this is null, so every child
                    // is taken.
                    if (child is RectTransform rt && rt != (_overlay ? _overlay.rectTransform : null))
                    {
                        _moved.Add(rt);
                        _base.Add(rt.anchoredPosition);
                    }
                }
            }
            _offset = offset;
            float depth = offset * Scale();
            for (int i = 0; i < _moved.Count; i++)
                if (_moved[i]) _moved[i].anchoredPosition = _base[i] + Vector2.up * depth;
        }

        // The cover is made on the first hover and kept on top of the button's children.
        if (hot && !_overlay) _overlay = MakeOverlay();
        if (_overlay)
        {
            _overlay.color = new Color(1f, 1f, 1f, hot ? group.hoverLight : 0f);
            // Moved to last so children added later do not draw over the cover.
            if (_overlay.transform.GetSiblingIndex() != transform.childCount - 1)
                _overlay.transform.SetAsLastSibling();
        }
    }

    Image MakeOverlay()
    {
        // The cover copies the shape of the button's target graphic, or else its own image.
        Image src = (_selectable ? _selectable.targetGraphic as Image : null)
                    ?? GetComponent<Image>();
        var go = new GameObject("SkinHoverLight", typeof(RectTransform)) { layer = gameObject.layer };
        var rt = (RectTransform)go.transform;
        rt.SetParent(transform, false);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        // Stretched over the whole button by default.
        rt.offsetMin = rt.offsetMax = Vector2.zero;

        // Kept out of any layout group on the button.
        go.AddComponent<LayoutElement>().ignoreLayout = true;
        var img = go.AddComponent<Image>();
        // The cover takes no raycasts, so clicks still reach the button under it.
        img.raycastTarget = false;
        if (src && src.sprite)
        {
            img.sprite = src.sprite;
            img.type = src.type;
            // Copying sprite, type and pixels-per-unit makes a sliced cover match the button's
            // rounded outline.
            img.pixelsPerUnitMultiplier = src.pixelsPerUnitMultiplier;
            if (src.rectTransform != (RectTransform)transform)
            {
                // The source is a child graphic: match its size and position instead of
                // stretching over the button.
                rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.sizeDelta = src.rectTransform.rect.size;
                // Size is copied once when the cover is made, so it does not follow the source if
                // that resizes later.
                rt.position = src.rectTransform.position;
            }
        }
        // Starts transparent; Refresh sets the hover alpha.
        img.color = new Color(1f, 1f, 1f, 0f);
        return img;
    }
}
