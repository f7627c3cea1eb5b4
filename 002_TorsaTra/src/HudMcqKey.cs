/*
 * Drives a pressable answer key each LateUpdate from the pointer flags its handlers set: it swaps
 * the face sprite, recolours the drop and offsets the key by a lift or dip. It remembers the
 * position it last wrote, so a move made by anything else becomes the new resting base, and
 * OnDisable returns the key to that base.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>A Kahoot key that presses: it lifts under the pointer, dips while pressed, and the face shows its hover image.
/// Held by the Button, so it runs only where the Button is interactable and has a transition.</summary>
[DisallowMultipleComponent]
public sealed class HudMcqKey : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public Button button;
    public Image face;
    public Image drop;
    [Tooltip("Optional soft shadow; it only has to follow the key, which it does as a child.")]
    public Image soft;
    public Sprite normalSprite;
    public Sprite hoverSprite;
    [Tooltip("On: the drop is the face colour darkened (an answer is tinted by the quiz). Off: dropColor.")]
    public bool tintDrop = true;
    [Range(0.1f, 1f)] public float dropShade = 0.42f;
    public Color dropColor = Color.black;
    public float hoverLift = 2.5f;
    public float pressDrop = 3.5f;
    public float dropOffset = 5f;

    private RectTransform _rect;
    private Vector2 _base;
    private Vector2 _written;
    private bool _hover, _press;
    /// <summary>
    /// NaN and the impossible colour below are sentinels that never match, so the first LateUpdate
    /// after enable always writes the position and the tint.
    /// </summary>
    private float _offset = float.NaN;
    private Color _faceColor = new Color(-1, -1, -1, -1);

    private void Awake() { _rect = (RectTransform)transform; }

    public void OnPointerEnter(PointerEventData e) { _hover = true; }
    public void OnPointerExit(PointerEventData e) { _hover = _press = false; }
    public void OnPointerDown(PointerEventData e) { _press = true; }
    public void OnPointerUp(PointerEventData e) { _press = false; }

    private void OnDisable()
    {
        _hover = _press = false;
        // Restores the base only while the position is still the one this key wrote, so a move
        // made by layout in the meantime is kept.
        if (_rect != null && _rect.anchoredPosition == _written) _rect.anchoredPosition = _base;
        _written = _base;
        _offset = float.NaN;
        _faceColor = new Color(-1, -1, -1, -1);
    }

    private bool Live => button != null && button.IsInteractable() && button.transition != Selectable.Transition.None;

    private void LateUpdate()
    {
        bool live = Live, hover = live && _hover, press = live && _press;
        Sprite want = hover && hoverSprite != null ? hoverSprite : normalSprite;
        if (face.sprite != want) face.sprite = want;

        if (tintDrop && face.color != _faceColor)
        {
            _faceColor = face.color;
            // Only RGB is shaded and alpha is kept: with dropShade 0.42, a face of (1, 0.5, 0)
            // gives a drop of (0.42, 0.21, 0).
            drop.color = new Color(_faceColor.r * dropShade, _faceColor.g * dropShade, _faceColor.b * dropShade, _faceColor.a);
        }
        else if (!tintDrop && drop.color != dropColor) drop.color = dropColor;

        float roll = press ? -pressDrop : hover ? hoverLift : 0f;
        Vector2 now = _rect.anchoredPosition;
        // A position that differs from the last write means something else moved the key; that
        // position becomes the new base, and the offset is forced to be rewritten.
        if (now != _written) { _base = now; _written = now; _offset = float.NaN; }
        if (Mathf.Approximately(roll, _offset)) return;
        _offset = roll;
        _written = _base + Vector2.up * roll;
        _rect.anchoredPosition = _written;
        // With the defaults the drop sits at y -5, and at 2 while pressed (-5 + 2 × 3.5).
        drop.rectTransform.anchoredPosition = new Vector2(0, press ? -dropOffset + 2 * pressDrop : -dropOffset);
    }
}
