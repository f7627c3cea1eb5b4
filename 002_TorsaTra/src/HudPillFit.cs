using TMPro;
using UnityEngine;

/// <summary>
/// Sizes a pill to icon + caption + padding: the caption's preferred width is measured in the
/// live label's own font every frame, and the pill, holder and background widths and the icon
/// and caption positions are written from it.
/// </summary>
[DisallowMultipleComponent]
public class HudPillFit : MonoBehaviour
{
    public TMP_Text caption;                      // the pill's one label
    public RectTransform icon;                   // leading icon, centred at padLeft + iconWidth/2
    public RectTransform background;             // the pill's 9-sliced sprite object; resized with it, or null
    [Tooltip("The node around the pill (the back button's holder); it takes the pill's width too.")]
    public RectTransform holder;                 // layout node around the pill; resized with it, or null
    public float padLeft;                        // pill edge to the icon
    public float iconWidth;
    public float gap;                            // icon to caption
    public float padRight;                       // caption to pill edge
    [Tooltip("Shadow margin of the background sprite, per side.")]
    public float marginX;

    /// <summary>
    /// NaN never equals a width, so the first Fit after enabling always writes the rects.
    /// </summary>
    float _last = float.NaN;

    void OnEnable()
    {
        // Resetting on enable forces a rewrite, in case the rects changed while this was disabled.
        _last = float.NaN;
    }

    void LateUpdate()
    {
        Fit();
    }

    /// <summary>
    /// Writes the width: ceil(preferredWidth)+2 for the caption, then the pill.
    /// Icon centres at padLeft + iconWidth/2, caption at iconRight + gap + captionWidth/2.
    /// </summary>
    public void Fit()
    {
        if (!caption)
        {
            return;
        }
        // For example, a preferred width of 37.2 gives 38 + 2 = 40.
        float w = Mathf.Ceil(caption.preferredWidth) + 2f;   // caption box width, absorbs rounding
        // With pads of 10 and 12, an icon of 20, a gap of 6 and a caption of 40, the pill is 88
        // wide.
        float pillW = padLeft + iconWidth + gap + w + padRight;

        // Cheap when nothing changed: the measured width of an unchanged caption is stable,
        // and without this every pill would rewrite its rects on every frame.
        if (Mathf.Approximately(pillW, _last))
        {
            return;
        }
        _last = pillW;

        var self = (RectTransform)transform;
        self.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, pillW);
        if (holder)
        {
            holder.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, pillW);
        }
        if (background)
        {
            // The background gets the shadow margin on both sides: 88 + 2×marginX.
            background.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, pillW + 2f * marginX);
        }

        // These positions assume the icon and caption are anchored at the pill's horizontal
        // centre.
        float mid = -pillW * 0.5f;                 // the pill's left edge, relative to its centre
        if (icon)
        {
            SetX(icon, mid + padLeft + iconWidth * 0.5f);
        }
        var t = (RectTransform)caption.transform;
        t.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, w);
        SetX(t, mid + padLeft + iconWidth + gap + w * 0.5f);
    }

    static void SetX(RectTransform rt, float x)
    {
        var ap = rt.anchoredPosition;
        ap.x = x;
        rt.anchoredPosition = ap;
    }
}
