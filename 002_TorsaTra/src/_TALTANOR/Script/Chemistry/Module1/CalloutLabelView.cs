/*
 * Places a callout in anchored UI space: a marker at the given point, a label bubble offset from
 * it, and a leader line stretched and rotated to join them. Each of the four references is
 * optional, and any left unassigned is skipped.
 */
using UnityEngine;
using TMPro;

namespace _TALTANOR.Script.Chemistry.Module1
{
    public class CalloutLabelView : MonoBehaviour
    {
        [SerializeField] private RectTransform markerRect;

        // Leader line: pivot must be (0, 0.5) — anchors the stretch/rotate at the marker,
        // pointing toward the label.
        [Tooltip("পিভট অবশ্যই (0, 0.5) হতে হবে — বাম-মাঝখান। এই স্ক্রিপ্ট মার্কার থেকে লেবেলের দিকে এটাকে স্ট্রেচ ও রোটেট করে।")]
        [SerializeField] private RectTransform lineRect;

        [SerializeField] private RectTransform labelBubbleRect;
        [SerializeField] private TMP_Text labelText;

        public void Setup(Vector2 anchoredMarkerPos, Vector2 labelOffset, string text)
        {
            if (markerRect) markerRect.anchoredPosition = anchoredMarkerPos;

            // The label position is computed even when no bubble is assigned, because the leader
            // line below still needs it as its far end.
            Vector2 labelPos = anchoredMarkerPos + labelOffset;
            if (labelBubbleRect) labelBubbleRect.anchoredPosition = labelPos;
            if (labelText) labelText.text = text;

            // 🚨 NEW — line spans marker->label, stretched to exact distance and rotated to exact angle
            if (lineRect)
            {
                Vector2 delta = labelPos - anchoredMarkerPos;
                float distance = delta.magnitude;
                // For example, a labelOffset of (30, 40) gives a distance of 50 and an angle of
                // about 53.13 degrees, measured counterclockwise from +X.
                float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;

                lineRect.anchoredPosition = anchoredMarkerPos;
                // Only the width changes, so the line keeps the thickness set on its
                // RectTransform.
                lineRect.sizeDelta = new Vector2(distance, lineRect.sizeDelta.y);
                lineRect.localRotation = Quaternion.Euler(0f, 0f, angle);
            }
        }
    }
}
