using UnityEngine;

/// <summary>
/// The bottom bar: the capsule ends in arrow slots that ease open (and shut)
/// as an arrow shows or hides. Every target is derived from the current
/// state each frame, so a mid-move hide simply retargets back to closed.
/// </summary>
[DisallowMultipleComponent]
public class HudBarSlots : MonoBehaviour
{
    public RectTransform viewport;

    [Tooltip("The capsule's image node, as authored with both arrows open. Its rect includes the sprite's own margins.")]
    public RectTransform background;

    [Tooltip("Optional soft shadow behind the capsule. Its edges keep the offsets they have from the capsule's in the prefab.")]
    public RectTransform shadow;

    public RectTransform leftArrow;
    public RectTransform rightArrow;

    [Tooltip("The tab window's width, whatever the tab count.")]
    public float viewportWidth;

    [Tooltip("The visible width of an arrow's face; its sprite rect is larger by the shadow margins.")]
    public float arrowSize;

    [Tooltip("Ease rate; higher is quicker.")]
    public float speed = 10f;

    struct Side
    {
        public float open;
        public float closed;
        public float shadowOffset;
        public float arrowOffset;
    }

    Side _left;
    Side _right;
    float _leftOpen;
    float _rightOpen;
    bool _captured;

    /// <summary>
    /// Snapping on enable puts the bar straight into its current state instead of easing in from
    /// fully closed.
    /// </summary>
    void OnEnable() => Apply(0f, true);

    void LateUpdate() => Apply(Time.unscaledDeltaTime, false);

    /// <summary>Lay the bar out; snap skips the ease.</summary>
    public void Apply(float deltaTime, bool snap)
    {
        if (!viewport || !background) return;

        // Forced every frame, so the tab window keeps one width whatever the tab count.
        if (!Mathf.Approximately(viewport.rect.width, viewportWidth))
            viewport.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, viewportWidth);

        // The open and closed edges are read once from the authored layout; after that the bar's
        // own writes would be read back instead.
        if (!_captured) Capture();

        // The ease is frame-rate independent: at speed 10 and a 0.1 s frame, k is 1 - e^-1, about
        // 0.63 of the remaining gap.
        float k = snap ? 1f : 1f - Mathf.Exp(-speed * deltaTime);
        _leftOpen = Approach(_leftOpen, Shown(leftArrow), k);
        _rightOpen = Approach(_rightOpen, Shown(rightArrow), k);

        float capLeft = Mathf.Lerp(_left.closed, _left.open, _leftOpen);
        float capRight = Mathf.Lerp(_right.closed, _right.open, _rightOpen);

        Span(background, capLeft, capRight);
        // The shadow follows the capsule with the edge offsets it had in the prefab, so its
        // margins stay constant as the bar resizes.
        if (shadow) Span(shadow, capLeft + _left.shadowOffset, capRight + _right.shadowOffset);

        Place(leftArrow, capLeft + _left.arrowOffset, _leftOpen);
        Place(rightArrow, capRight - _right.arrowOffset, _rightOpen);
    }

    /// <summary>
    /// The capsule's two states in viewport coordinates, taken from the
    /// prefab as authored: both arrows open is where the capsule is drawn;
    /// with an arrow hidden, that edge moves in to the viewport's side.
    /// </summary>
    void Capture()
    {
        _captured = true;
        _left = Capture(-1f, leftArrow);
        _right = Capture(1f, rightArrow);
    }

    Side Capture(float sign, RectTransform arrow)
    {
        float open = Edge(background, sign);
        var o = new Side
        {
            open = open,
            closed = open,
            shadowOffset = shadow ? Edge(shadow, sign) - open : 0f
        };

        if (!arrow) return o;

        // Measured inward from the capsule edge, so the same positive offset serves both sides
        // once multiplied by sign.
        o.arrowOffset = sign * (open - arrow.anchoredPosition.x);
        float faceOffset = o.arrowOffset - arrowSize * 0.5f;
        // The closed edge sits where the arrow's visible face would meet the viewport's side, so a
        // hidden arrow leaves no gap. The shadow margins of the sprite are excluded by subtracting
        // half the face width.
        o.closed = viewport.anchoredPosition.x + sign * viewportWidth * 0.5f + sign * faceOffset;
        return o;
    }

    static float Edge(RectTransform rect, float sign)
        => rect.anchoredPosition.x + sign * rect.rect.width * 0.5f;

    // The size first, the position second: anchoredPosition is relative to
    // the rect's own pivot, so it must be read after the width setter has
    // kept that pivot in place.
    static void Span(RectTransform rect, float left, float right)
    {
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, right - left);
        rect.anchoredPosition = new Vector2(
            (left + right) * 0.5f,
            rect.anchoredPosition.y);
    }

    /// <summary>An arrow counts as shown while it is assigned and active.</summary>
    static float Shown(RectTransform arrow)
        => arrow && arrow.gameObject.activeSelf ? 1f : 0f;

    /// <summary>One exponential step toward the target, snapped when near.</summary>
    static float Approach(float value, float target, float k)
    {
        value += (target - value) * k;
        // Without the snap the exponential ease never quite reaches its target, and the bar would
        // keep being written every frame.
        return Mathf.Abs(target - value) < 0.002f ? target : value;
    }

    /// <summary>Park an arrow at an offset and fade it by how open its slot is.</summary>
    static void Place(RectTransform arrow, float x, float open)
    {
        if (!arrow) return;

        var p = arrow.anchoredPosition;
        p.x = x;
        arrow.anchoredPosition = p;

        if (!arrow.TryGetComponent(out UnityEngine.UI.Image image)) return;
        var c = image.color;
        // Smoothstep: at half open the alpha is 0.5, at a quarter open it is about 0.16, so the
        // arrow stays faint until its slot has mostly opened.
        c.a = open * open * (3f - 2f * open);
        image.color = c;
    }
}
