/*
 * Drives a notice popup whose title, two info lines and up to three labelled buttons are filled
 * from inspector text or from per-call overrides. ApplySettings writes the current texts and
 * button visibility into the UI and runs on every enable, so content set before activation appears
 * once the object is shown. SetPopUpNoticeTextContents decides which buttons appear and wires the
 * middle button. ShowQuitPopup wires the left and right buttons as yes and no and plays a scale-in
 * on the first child. Each wired button runs its callback and then deactivates the popup.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Utilities
{
    public class NoticePopUP : MonoBehaviour
    {
        [Space]
        [Header("UI Elements")]
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private TextMeshProUGUI info;
        [SerializeField] private TextMeshProUGUI info2;

        [Header("Button Visibility Togglers")]
        [SerializeField] private bool showLeftButton = true;
        [SerializeField] private bool showMiddleButton = true;
        [SerializeField] private bool showRightButton = true;
        [SerializeField] private bool showCloseButton = true;

        [SerializeField] private Button leftButton;
        [SerializeField] private Button middleButton;
        [SerializeField] private Button rightButton;
        [SerializeField] private Button closeButton;

        [Space]
        [Header("Text Contents")]
        [Tooltip("For Bangla Use ANSII V2 Text")][TextArea][SerializeField] private string titleField;
        [Tooltip("For Bangla Use ANSII V2 Text")][TextArea][SerializeField] private string infoField;
        [Tooltip("For Bangla Use ANSII V2 Text")][TextArea][SerializeField] private string infoField2;
        /// <summary>
        /// Runtime texts set by SetPopUpNoticeTextContents. A null value falls back to the
        /// inspector field, so a call without a title restores the inspector title rather than
        /// keeping the previous one.
        /// </summary>
        private string titleOverride, infoOverride, info2Override;
        [Tooltip("For Bangla Use ANSII V2 Text")][SerializeField] private string leftButtonText;
        [Tooltip("For Bangla Use ANSII V2 Text")][SerializeField] private string middleButtonText;
        [Tooltip("For Bangla Use ANSII V2 Text")][SerializeField] private string rightButtonText;

        public void ShowQuitPopup(Action onYes, Action onNo)
        {
            // Clear previous (important to avoid duplicate listeners)
            leftButton.onClick.RemoveAllListeners();
            rightButton.onClick.RemoveAllListeners();

            // Yes
            leftButton.onClick.AddListener(() =>
            {
                onYes?.Invoke();
                Hide();
            });

            // No
            rightButton.onClick.AddListener(() =>
            {
                onNo?.Invoke();
                Hide();
            });
            // The active state follows the current hierarchy state. When an inactive popup is
            // enabled here, OnEnable runs ApplySettings, so button visibility still comes from the
            // show flags as they were last set.
            this.gameObject.SetActive(!this.gameObject.activeInHierarchy);
            // The first child is the animated panel and must exist. It restarts at zero scale and
            // grows to 1 over 0.5 s, with OutBack overshooting slightly before it settles.
            this.gameObject.transform.GetChild(0).localScale = Vector3.zero;
            this.gameObject.transform.GetChild(0).DOScale(1, 0.5f).SetEase(Ease.OutBack);
        }

        void Hide()
        {
            this.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            // Push the field values to the UI each time the popup is shown.
            ApplySettings();
        }

        /// <summary>
        /// Applies all text contents from fields to the UI.
        /// Called automatically on OnEnable.
        /// </summary>
        public void ApplySettings()
        {
            if (title != null)
            {
                title.text = titleOverride ?? titleField;
            }

            if (info != null)
            {
                info.text = infoOverride ?? infoField;
            }
          
            if (info2 != null)
            {
                info2.text = info2Override ?? infoField2;
            }

            if (leftButton != null)
            {
                leftButton.gameObject.SetActive(showLeftButton);
               // The label is the first TextMeshProUGUI found under the button. A button without
               // one still has its visibility set but gets no text.
               TextMeshProUGUI leftText =  leftButton.GetComponentInChildren<TextMeshProUGUI>();
                if (leftText != null)
                {
                    leftText.text = leftButtonText;
                }
            }

            if (rightButton != null)
            {
                rightButton.gameObject.SetActive(showRightButton);
                TextMeshProUGUI rightText = rightButton.GetComponentInChildren<TextMeshProUGUI>();
                if (rightText != null)
                {
                    rightText.text = rightButtonText;
                }
            }
            if (middleButton != null)
            {
                middleButton.gameObject.SetActive(showMiddleButton);
                TextMeshProUGUI middleText = middleButton.GetComponentInChildren<TextMeshProUGUI>();
                if (middleText != null)
                {
                    middleText.text = middleButtonText;
                }
            }

            if (closeButton != null)
            {
                // The close button has no label or listener here; only its visibility is managed.
                closeButton.gameObject.SetActive(showCloseButton);
            }

        }

        public void SetPopUpNoticeTextContents(
            string title = null,
            string info = null,
            string info2 = null,
            string leftButtonText = null,
            string middleButtonText = null,
            Action onMiddleButtonClick = null,
            string rightButtonText = null
            )
        {
            // A button is shown only when its text argument is non-null. A null argument hides the
            // button but keeps its stored label. Example: passing only title and middleButtonText
            // hides the left and right buttons and shows the middle one.
            showLeftButton = leftButtonText != null;
            if (leftButtonText != null) this.leftButtonText = leftButtonText;

            showMiddleButton = middleButtonText != null;
            if (middleButtonText != null) this.middleButtonText = middleButtonText;

            showRightButton = rightButtonText != null;
            if (rightButtonText != null) this.rightButtonText = rightButtonText;

            titleOverride = title;
            infoOverride = info;
            info2Override = info2;

            // Apply settings from fields (now updated by API) to UI
            ApplySettings();

            if (middleButton != null)
            {
                // Earlier middle listeners are dropped so each call leaves a single handler. That
                // handler invokes the given action if there is one and then hides the popup, so
                // with no action the button just closes it.
                middleButton.onClick.RemoveAllListeners();
                middleButton.onClick.AddListener(() =>
                {
                    onMiddleButtonClick?.Invoke();
                    Hide();
                });
            }
          
            // These are also written after ApplySettings. They are kept so that enabling the popup
            // reapplies them.
            if (title != null && this.title != null)
            {
                this.title.text = title;
            }
            if (info != null && this.info != null)
            {
                this.info.text = info;
            }
            if (info2 != null && this.info2 != null)
            {
                this.info2.text = info2;
            }
         
        }
    }
}
