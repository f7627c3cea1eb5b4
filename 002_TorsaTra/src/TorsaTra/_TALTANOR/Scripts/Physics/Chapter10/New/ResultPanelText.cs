using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    /// <summary>
    /// One place that knows how to paint the coil/magnet result panel: a heading label and
    /// a value label, both children of the panel.
    /// </summary>
    public static class ResultPanelText
    {
        /// <summary>
        /// Write a result. If no valueLabel is given the last TMP on the panel is used; the
        /// heading is another TMP on the panel, created from the value label if missing.
        /// </summary>
        public static void Show(Image panel, TextMeshProUGUI valueLabel, string title, string value)
        {
            // With no value label given, the last TMP child of the panel is the value.
            if (!valueLabel && panel) valueLabel = Last(panel.transform);
            if (!valueLabel) return;

            // The heading may be created here on the first call, which also relayouts the value
            // label.
            var heading = TitleOf(panel, valueLabel);
            if (heading)
            {
                heading.text = Utilities.TextRenderSystem.MultiLangText.Process(title);
                Prepare(heading);
            }

            valueLabel.text = Utilities.TextRenderSystem.MultiLangText.Process(value);
            Prepare(valueLabel);
        }

        public static void Clear(Image panel, TextMeshProUGUI valueLabel)
        {
            if (!valueLabel && panel) valueLabel = Last(panel.transform);
            if (valueLabel) valueLabel.text = string.Empty;
        }

        // Called after EVERY write: makes the label fully opaque, turns off wrapping, lets
        // the text overflow, keeps the auto-size minimum at 10 at most, and forces the mesh
        // so the same frame is built with these settings.
        static void Prepare(TextMeshProUGUI t)
        {
            var c = t.color;
            // Only alpha is forced to 1; the label keeps its own RGB.
            if (c.a < 1f) t.color = new Color(c.r, c.g, c.b, 1f);
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.overflowMode = TextOverflowModes.Overflow;
            // Auto-sizing may shrink the text to 10 at most, so long values stay visible while
            // overflow is allowed.
            if (t.enableAutoSizing && t.fontSizeMin > 10f) t.fontSizeMin = 10f;
            // Forcing the mesh makes the new text and settings render in this frame.
            t.ForceMeshUpdate();
        }

        static TextMeshProUGUI Last(Transform parent)
        {
            TextMeshProUGUI last = null;
            foreach (Transform c in parent)
            {
                var t = c.GetComponent<TextMeshProUGUI>();
                if (t) last = t;
            }
            return last;
        }

        // The heading is the first TMP on the panel that is not the value label. If there is
        // none, a copy of the value label is created in front of it.
        static TextMeshProUGUI TitleOf(Image panel, TextMeshProUGUI valueLabel)
        {
            // Without a panel, the value label's parent is searched and used as host.
            var parent = panel ? panel.transform : valueLabel.transform.parent;
            if (!parent) return null;

            foreach (Transform c in parent)
            {
                var t = c.GetComponent<TextMeshProUGUI>();
                // The first TMP that is not the value label counts as heading, whatever its name.
                if (t && t != valueLabel) return t;
            }

            var title = Object.Instantiate(valueLabel, parent);
            title.name = "Result Title";
            // Taking the value label's index puts the heading before it in sibling order.
            title.transform.SetSiblingIndex(valueLabel.transform.GetSiblingIndex());

            // A copy inherits the scene's stretch layout, so writing text into it showed a
            // second copy laid on top of the one above. Pin one to the top half of the box
            // and the other to the bottom half, and never let the text grow past them.
            Place(title.rectTransform,        0.5f, 1f);
            // The value keeps the bottom half and the heading the top half of the panel.
            Place(valueLabel.rectTransform,   0f,   0.5f);
            title.enableAutoSizing = true;
            // The heading is capped at 60% of the value's maximum size, or 30 when that maximum is
            // zero.
            title.fontSizeMax = valueLabel.fontSizeMax > 0 ? valueLabel.fontSizeMax * 0.6f : 30f;
            return title;
        }

        static void Place(RectTransform rt, float yMin, float yMax)
        {
            rt.anchorMin = new Vector2(0f, yMin);
            rt.anchorMax = new Vector2(1f, yMax);
            rt.pivot    = new Vector2(0.5f, 0.5f);
            // A 10 px side and 4 px vertical inset keep the text off the panel edges.
            rt.offsetMin = new Vector2(10f, 4f);
            rt.offsetMax = new Vector2(-10f, -4f);
        }
    }
}
