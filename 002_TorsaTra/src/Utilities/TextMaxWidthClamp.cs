using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Utilities
{
    /// <summary>
    /// Keeps a tooltip text's background wrapping at a fixed width instead of growing
    /// with the text. The background's own Content Size Fitter reads the TMP component's
    /// PREFERRED width, which is the full unwrapped length of the text - so without a
    /// clamp the box was exactly as wide as its longest line no matter what.
    ///
    /// While the preferred width is below maxWidth, the element's width follows the
    /// text. Past the cap, the width is pinned at maxWidth and TMP wraps within it,
    /// so the height follows the wrapped text and the background grows tall instead of wide.
    ///
    /// With Drive Parent Layout on, the clamped size is reported to the parent
    /// LayoutGroup instead of being written to sizeDelta.
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    [ExecuteInEditMode]
    public class TextMaxWidthClamp : MonoBehaviour, ILayoutElement
    {
        [Tooltip("The absolute maximum width the text background should reach before wrapping.")]
        public float maxWidth = 400f;

        [Tooltip("Drive Parent Layout only. Smallest width, so very short labels still get a "
               + "properly shaped background. Short text stays centred in it. 0 = no minimum.")]
        public float minimumWidth = 0f;

        [Tooltip("Drive Parent Layout only. ON: Minimum Width / Max Width are the VISIBLE box "
               + "width (the parent HorizontalLayoutGroup's left+right padding is subtracted to "
               + "get the text width). OFF: they are the text width.")]
        public bool widthIncludesPadding = false;

        [Tooltip("ON: report the clamped width to the parent LayoutGroup (Control Child "
               + "Width/Height must be ON) instead of writing sizeDelta. The parent then sizes "
               + "width, and TMP's native preferred height follows the wrapped text.")]
        public bool driveParentLayout = false;

        [Tooltip("Only with Drive Parent Layout. Caps the wrapped height (0 = uncapped). "
               + "Beyond the cap, TMP auto-size shrinks the font as a fallback.")]
        public float maxHeight = 0f;

        private TextMeshProUGUI textComponent;
        private RectTransform rectTransform;
        private float _layoutWidth = -1f;
        private float _layoutHeight = -1f;

        #region Unity Lifecycle & Event Wiring

        private void Awake()
        {
            textComponent = GetComponent<TextMeshProUGUI>();
            rectTransform = GetComponent<RectTransform>();
        }

        // TEXT_CHANGED_EVENT fires for every TMP text; only this component's own
        // changes re-run the layout.
        private void OnTextChanged(Object obj)
        {
            // Filters the global TMP event down to this component's own text changes.
            if (obj == (Object)textComponent) UpdateLayout();
        }

        // Re-wire on enable: the OnDisable removal means the event is never double-subscribed
        // across disable/enable cycles.
        private void OnEnable()
        {
            // OnEnable can run in edit mode before references are set, so they are fetched here.
            if (textComponent == null) Awake();
            TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChanged);
            UpdateLayout();
        }

        // In Drive Parent Layout mode the parent is asked to rebuild, so it stops
        // using the size this element reported.
        private void OnDisable()
        {
            TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(OnTextChanged);
            if (driveParentLayout && rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        #endregion

        public void UpdateLayout()
        {
            if (textComponent == null || rectTransform == null) return;

            // Drive Parent Layout: report instead of driving sizeDelta; the parent
            // re-reads the ILayoutElement values below on its rebuild.
            if (driveParentLayout)
            {
                // The size is left to the parent; marking a rebuild makes it read the values below
                // again.
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
                return;
            }

            // Preferred width is the text on one line with no wrapping.
            float preferredWidth = textComponent.GetPreferredValues(textComponent.text).x;

            // Above the cap the width is pinned and TMP wraps inside it, so the height grows
            // instead.
            if (preferredWidth > maxWidth)
            {
                // WRAP: pin the width at the cap, let the height follow the wrapped text.
                rectTransform.sizeDelta = new Vector2(maxWidth, rectTransform.sizeDelta.y);
            }
            else
            {
                // NORMAL: size to the text.
                rectTransform.sizeDelta = new Vector2(preferredWidth, rectTransform.sizeDelta.y);
            }
        }

        #region ILayoutElement - Drive Parent Layout mode
        // layoutPriority 2, one above TMP's own 1, so the parent LayoutGroup takes the
        // values reported here; a value of -1 leaves that dimension to TMP.
        public int layoutPriority { get { return 2; } }
        public float minWidth { get { return -1f; } }
        public float flexibleWidth { get { return -1f; } }
        public float minHeight { get { return -1f; } }
        public float flexibleHeight { get { return -1f; } }

        // -1 in sizeDelta mode, where sizeDelta drives the size directly; in Drive Parent
        // Layout mode this is what the parent LayoutGroup reads (needs Control Child
        // Width/Height ON there).
        public float preferredWidth { get { return driveParentLayout ? _layoutWidth : -1f; } }
        /// <summary>
        /// -1 leaves the height to TMP unless a maxHeight cap was computed.
        /// </summary>
        public float preferredHeight { get { return driveParentLayout ? _layoutHeight : -1f; } }

        // Computes the clamped width the parent LayoutGroup reads.
        public void CalculateLayoutInputHorizontal()
        {
            _layoutWidth = -1f;
            if (!driveParentLayout || textComponent == null) return;

            float padding = 0f;
            if (widthIncludesPadding && transform.parent != null
                && transform.parent.TryGetComponent<HorizontalLayoutGroup>(out var hlg))
            {
                // padding.horizontal is left plus right, removed so the visible box, not the text,
                // matches the limits.
                padding = hlg.padding.horizontal;
            }

            // When the minimum and the cap conflict, the minimum wins.
            float minText = Mathf.Max(0f, minimumWidth - padding);
            // The cap is raised to the minimum when it would fall below it.
            float maxText = Mathf.Max(minText, maxWidth - padding);
            _layoutWidth = Mathf.Clamp(textComponent.GetPreferredValues(textComponent.text).x, minText, maxText);
        }

        // Wrapped height at the clamped width, capped at maxHeight; only computed
        // when a cap is set and a width has been reported.
        public void CalculateLayoutInputVertical()
        {
            _layoutHeight = -1f;
            // Height is only needed when capped, and only after the horizontal pass set a width.
            if (!driveParentLayout || textComponent == null || maxHeight <= 0f || _layoutWidth < 0f) return;
            // Measures the wrapped height at the clamped width, then caps it.
            _layoutHeight = Mathf.Min(textComponent.GetPreferredValues(textComponent.text, _layoutWidth, 0f).y, maxHeight);
        }
        #endregion
    }
}
