/*
 * Shows one reagent as a clickable bottle button and reports clicks back as the button's list
 * index. Init fills tint, icon, formula and name from the reagent data, clears the highlight and
 * wires the click; SetSelected and SetInteractable are then driven by the grid that owns the
 * button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _TALTANOR.Script.Chemistry.Module3
{
    /// <summary>
    /// একটি বোতাম — একটি পদার্থের জন্য।
    /// ReagentGridUI দ্বারা initialize করা হবে।
    /// </summary>
    public class ReagentButtonUI : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private Image bottleTintImage;
        [SerializeField] private Image bottleIconImage;
        [SerializeField] private TMP_Text formulaText;
        [SerializeField] private TMP_Text nameText;
        [Tooltip("নির্বাচিত হলে দেখা যাবে এমন cyan-বর্ডার হাইলাইট ফ্রেম")]
        [SerializeField] private GameObject selectedHighlight;

        private int _index;
        private Action<int> _onClicked;

        /// <summary>
        /// Keeps the index and callback that go back out on click; each image and text reference is
        /// optional and skipped when unassigned.
        /// </summary>
        public void Init(int index, ReagentDefinition data, Action<int> onClicked)
        {
            _index = index;
            _onClicked = onClicked;

            if (bottleTintImage) bottleTintImage.color = data.bottleTint;
            if (bottleIconImage)
            {
                bottleIconImage.sprite = data.bottleIcon;
                // Without a sprite the icon Image is hidden, leaving the formula text.
                bottleIconImage.enabled = data.bottleIcon != null;
            }
            if (formulaText) formulaText.text = data.formulaLabel;
            if (nameText) nameText.text = Utilities.TextRenderSystem.MultiLangText.Process(data.nameBn);

            SetSelected(false);
            if (button != null)
            {
                // Removing before adding keeps a single HandleClick listener when Init runs more
                // than once.
                button.onClick.RemoveListener(HandleClick);
                button.onClick.AddListener(HandleClick);
            }
        }

        private void HandleClick()
        {
            _onClicked?.Invoke(_index);
        }

        public void SetSelected(bool on)
        {
            if (selectedHighlight) selectedHighlight.SetActive(on);
        }

        public void SetInteractable(bool on)
        {
            if (button) button.interactable = on;
        }
    }
}
