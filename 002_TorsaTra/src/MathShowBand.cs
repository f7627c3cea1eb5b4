using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// Keeps the box centred between the facing edges of the two HUD bars,
/// whatever the window's size. The box's width and the text's size are left
/// to the designer; only the width is narrowed, when the gap between the
/// two bars is narrower than the box. Nothing is drawn here: this script
/// only decides where the box sits and how tall it is.
[DefaultExecutionOrder(-100)]
[DisallowMultipleComponent]
public class MathShowBand : MonoBehaviour
{
    [SerializeField, Tooltip("Width of the box; narrower only when the gap " +
        "between the bars is.")] float _width = 640f;
    [SerializeField, Tooltip("Clear space kept between the box and each bar.")]
    float _sideMargin = 16f;
    [SerializeField] float _minWidth = 240f;
    [SerializeField] float _minHeight = 60f;

    [SerializeField, Tooltip("Text inset from the box edges; the left one " +
        "leaves room for the icon.")] float _padLeft = 56f;
    [SerializeField] float _padRight = 16f;
    [SerializeField] float _padTop = 12f;
    [SerializeField] float _padBottom = 14f;
    [SerializeField, Tooltip("Height of the label's own rect: tall enough " +
        "that a lab fitting its text to this rect keeps the full size.")]
    float _labelRectHeight = 220f;
    [SerializeField, Tooltip("Icon centre, measured down from the box top.")]
    float _iconCentreY = 28f;

    [SerializeField, Tooltip("How far the box top sits below the higher bar's " +
        "top. The bar faces carry glow margin, so level with them reads as " +
        "too high.")] float _topOffset = 18f;

    [SerializeField] TMP_Text _label;
    [SerializeField] RectTransform _icon;

    RectTransform _rt;
    string _text;
    float _height;
    readonly Vector3[] _corners = new Vector3[4];
    /// <summary>
    /// NaN never compares equal, so the first LateUpdate always measures.
    /// </summary>
    float _textWidth = float.NaN;
    /// <summary>
    /// x starts as NaN so the first LateUpdate always applies a size, because Approximately is
    /// false against NaN.
    /// </summary>
    Vector4 _applied = new Vector4(float.NaN, 0f, 0f, 0f);

    void Awake()
    {
        // Without a label Awake stops here and leaves the box unanchored, and LateUpdate does
        // nothing either.
        _rt = (RectTransform)transform;
        if (!_label) return;
        _label.raycastTarget = false;

        // Re-anchor at the top centre without moving the box's top edge.
        Vector3 top = _rt.TransformPoint(new Vector3(_rt.rect.center.x, _rt.rect.yMax, 0f));
        // Anchors and pivot move the rect, so the captured top centre is restored afterwards at
        // the new top-centre pivot.
        _rt.anchorMin = _rt.anchorMax = new Vector2(0.5f, 1f);
        _rt.pivot = new Vector2(0.5f, 1f);
        _rt.position = top;

        // The label spans the whole box width inside its insets. Its rect is
        // made tall enough that a lab which fits its text to the rect keeps
        // the full size.
        RectTransform lr = _label.rectTransform;
        lr.anchorMin = new Vector2(0f, 1f);
        lr.anchorMax = new Vector2(1f, 1f);
        lr.pivot = new Vector2(0.5f, 1f);
        // With the defaults the label rect runs from 12 to 232 below the box top, which makes it
        // 220 tall.
        lr.offsetMin = new Vector2(_padLeft, -(_padTop + _labelRectHeight));
        lr.offsetMax = new Vector2(-_padRight, -_padTop);

        // The icon hangs from the top-left corner at its centre height.
        if (!_icon) return;
        _icon.anchorMin = _icon.anchorMax = new Vector2(0f, 1f);
        // Only the vertical position is set; the icon keeps the designer's x.
        _icon.anchoredPosition = new Vector2(_icon.anchoredPosition.x, -_iconCentreY);
    }

    void LateUpdate()
    {
        if (!(_rt.parent is RectTransform parent) || !_label) return;

        float width = _rt.rect.width;
        bool found = TryBand(parent, out float centreX, out float topY, out float gap);
        // An 800 gap gives min(640, max(240, 768)) = 640. A 200 gap gives 240, which is wider than
        // the gap, because the minimum outranks the margins.
        if (found) width = Mathf.Min(_width, Mathf.Max(_minWidth, gap - 2f * _sideMargin));

        // Height depends on the width the words wrap into, so it tracks the
        // width and the text: re-measured on change only.
        string text = _label.text;
        // Strings are immutable, so the same reference means the same text. An equal text in a new
        // string costs only one extra measure.
        if (!ReferenceEquals(text, _text) || !Mathf.Approximately(width, _textWidth))
        {
            _text = text;
            _textWidth = width;
            Vector4 labelMargin = _label.margin;
            // Clamped to 1 so a box narrower than its insets still measures against a positive
            // width.
            float wrap = Mathf.Max(1f, width - _padLeft - _padRight
                                       - labelMargin.x - labelMargin.z);
            float textHeight = _label.GetPreferredValues(text, wrap, 0f).y;
            _height = Mathf.Max(_minHeight, textHeight + _padTop + _padBottom
                                            + labelMargin.y + labelMargin.w);
        }

        // When the bars are not found, the last centre and top are kept, so only a change of size
        // re-applies.
        Vector4 state = new Vector4(width, _height,
            found ? centreX : _applied.z, found ? topY : _applied.w);
        if (Mathf.Approximately(state.x, _applied.x)
            && Mathf.Approximately(state.y, _applied.y)
            && Mathf.Approximately(state.z, _applied.z)
            && Mathf.Approximately(state.w, _applied.w)) return;
        _applied = state;

        _rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        _rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _height);
        if (!found) return;

        // The box is anchored at the parent's top centre, so its position is
        // taken relative to that point.
        Vector2 parentCentre = new Vector2(Mathf.Lerp(parent.rect.xMin, parent.rect.xMax, 0.5f),
                                           parent.rect.yMax);
        _rt.anchoredPosition = new Vector2(centreX, topY) - parentCentre;
    }

    /// Where the two bars face, in the parent's space: both bars' world
    /// corners are first converted into it, because the anchor figures are
    /// in that space while the bars' own rects are not.
    bool TryBand(RectTransform parent, out float centreX, out float topY, out float gap)
    {
        centreX = topY = gap = 0f;
        RectTransform left = HudBarEdge.Left;
        RectTransform right = HudBarEdge.Right;
        if (!left || !right) return false;

        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. The left bar's
        // right edge comes from corner 2, and the right bar's left edge and both tops come from
        // corner 1. The array is reused so nothing is allocated per frame.
        left.GetWorldCorners(_corners);
        float leftRight = parent.InverseTransformPoint(_corners[2]).x;
        float leftY = parent.InverseTransformPoint(_corners[1]).y;
        right.GetWorldCorners(_corners);
        float rightLeft = parent.InverseTransformPoint(_corners[1]).x;
        float rightY = parent.InverseTransformPoint(_corners[1]).y;

        gap = rightLeft - leftRight;
        // Touching or overlapping bars give no band, and the box then keeps its last position.
        if (gap <= 0f) return false;
        centreX = (leftRight + rightLeft) * 0.5f;
        // The higher bar's top: the box top sits just under it.
        topY = Mathf.Max(leftY, rightY) - _topOffset;
        return true;
    }
}
