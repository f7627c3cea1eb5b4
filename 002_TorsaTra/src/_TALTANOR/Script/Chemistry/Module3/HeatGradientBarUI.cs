using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace _TALTANOR.Script.Chemistry.Module3
{
    /// <summary>
    /// Gradient heat bar + exo/endo badge.
    /// A marker slides across the bar track according to the temperature;
    /// the badge text and icon are tinted differently for endo vs exo.
    ///
    /// SetTemperature() moves the marker's anchors from the track's left edge (minC) to its right edge (maxC);
    /// the gradient itself lives in the fill image set up in the inspector.
    /// </summary>
    public class HeatGradientBarUI : MonoBehaviour
    {
        [Header("গ্রেডিয়েন্ট বার")]
        [SerializeField] private RectTransform barTrack;
        [SerializeField] private RectTransform marker;
        [SerializeField] private float minC;
        [SerializeField] private float maxC = 100f;

        [Header("রিঅ্যাকশন ব্যাজ")]
        [SerializeField] private TMP_Text badgeText;
        [SerializeField] private Image badgeIcon;
        [SerializeField] private TMP_Text descriptionText;

        [SerializeField] private Color endoColor = new Color(0.35f, 0.75f, 1f);
        [SerializeField] private Color exoColor = new Color(1f, 0.55f, 0.25f);
        [SerializeField] private string endoLabel = "ENDOTHERMIC REACTION";
        [SerializeField] private string exoLabel = "EXOTHERMIC REACTION";

        // Moves the marker along the bar track (normalized 0..1 between minC and maxC).
        public void SetTemperature(float celsius)
        {
            if (marker == null || barTrack == null) return;

            // InverseLerp already clamps to 0..1; with minC equal to maxC it returns 0, which puts
            // the marker at the left edge.
            float normalized = Mathf.Clamp01(Mathf.InverseLerp(minC, maxC, celsius));
            // Only the x anchors move, so the marker's vertical layout and its pivot offset stay
            // as set up in the inspector.
            marker.anchorMin = new Vector2(normalized, marker.anchorMin.y);
            marker.anchorMax = new Vector2(normalized, marker.anchorMax.y);
        }

        public void SetReactionType(bool isEndothermic, string description)
        {
            Color c = isEndothermic ? endoColor : exoColor;
            if (badgeText)
            {
                badgeText.text = isEndothermic ? endoLabel : exoLabel;
                badgeText.color = c;
            }
            if (badgeIcon) badgeIcon.color = c;
            // A null description is passed on to MultiLangText.Process unchanged.
            if (descriptionText) descriptionText.text = MultiLangText.Process(description);
        }
    }
}
