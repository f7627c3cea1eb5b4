using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Utilities
{
    /// <summary>
    /// Shown when an unpurchased chapter asks for payment. Offers the two
    /// choices side by side: unlocking just this book, or unlocking all of
    /// its chapters via the book's combo pass. The button choice is reported
    /// through the callbacks; the popup knows nothing about purchases.
    /// Panel scales in (zero-to-one pop) via DOTween.
    /// </summary>
    public class PurchaseChoicePopup : MonoBehaviour, IBackContext
    {
        [SerializeField] private RectTransform panel;
        [Tooltip("Takes the book's name the way the chapter menu's top bar does "
               + "(the legacy-encoded Bangla string), so it uses the same font.")]
        [SerializeField] private TMP_Text bookNameLabel;
        [SerializeField] private TMP_Text chapterCountLabel;
        [SerializeField] private Button buyBookButton;
        [SerializeField] private Button buyComboButton;
        [SerializeField] private Button closeButton;

        [SerializeField, Min(0f)] private float popSeconds = 0.35f;

        // Chosen-callbacks set by Show, fired by the corresponding button.
        private Action _onBuyBook;
        private Action _onBuyCombo;
        private Tween _popTween;

        // Back priority while the popup is visible.
        public int BackPriority => 300;

        /// <summary>
        /// Returns false while hidden so the back action passes on to the next registered context.
        /// </summary>
        public bool TryBack()
        {
            if (!isActiveAndEnabled) return false;
            Hide();
            return true;
        }

        private void Awake()
        {
            if (buyBookButton != null)
                buyBookButton.onClick.AddListener(HandleBuyBook);
            if (buyComboButton != null)
                buyComboButton.onClick.AddListener(HandleBuyCombo);
            if (closeButton != null)
                closeButton.onClick.AddListener(Hide);
        }

        private void OnEnable()
        {
            BackMediator.Register(this);
        }

        /// <summary>
        /// Killing the tween here stops a half-finished pop from running on a disabled panel.
        /// Unregistering keeps back presses from reaching a closed popup.
        /// </summary>
        private void OnDisable()
        {
            BackMediator.Unregister(this);
            _popTween?.Kill();
            _popTween = null;
        }

        private void OnDestroy()
        {
            if (buyBookButton != null)
                buyBookButton.onClick.RemoveListener(HandleBuyBook);
            if (buyComboButton != null)
                buyComboButton.onClick.RemoveListener(HandleBuyCombo);
            if (closeButton != null)
                closeButton.onClick.RemoveListener(Hide);
        }

        /// <summary>
        /// Opens the popup for a book's locked chapters. onBuyBook / onBuyCombo
        /// fire on the matching tap and are expected to trigger whatever
        /// purchase flow matches it; the popup closes itself either way.
        /// </summary>
        public void Show(string bookName, int lockedChapters, Action onBuyBook, Action onBuyCombo)
        {
            _onBuyBook = onBuyBook;
            _onBuyCombo = onBuyCombo;

            gameObject.SetActive(true);

            // An empty or null name hides the label instead of leaving a blank line.
            if (bookNameLabel != null)
            {
                bookNameLabel.gameObject.SetActive(!string.IsNullOrEmpty(bookName));
                bookNameLabel.text = bookName;
            }
            if (chapterCountLabel != null)
            {
                // Zero or negative counts hide the label, but its text is still set.
                chapterCountLabel.gameObject.SetActive(lockedChapters > 0);
                chapterCountLabel.text = lockedChapters == 1
                    ? "Unlock 1 more chapter"
                    : $"Unlocks {lockedChapters} more chapters";
            }

            // Pop animation always runs from zero-scale. Using unscaled time
            // so it still plays while Time.timeScale is 0.
            _popTween?.Kill();
            // Without a panel, the popup still opens and its buttons still work; only the
            // animation is skipped.
            if (panel == null) return;
            panel.localScale = Vector3.zero;
            _popTween = panel.DOScale(1f, popSeconds)
                .SetEase(Ease.OutBack)
                .SetUpdate(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void HandleBuyBook()
        {
            Choose(_onBuyBook);
        }

        private void HandleBuyCombo()
        {
            Choose(_onBuyCombo);
        }

        /// <summary>
        /// Hides before invoking, so a callback that opens this popup again is not closed right
        /// afterwards.
        /// </summary>
        private void Choose(Action chosen)
        {
            Hide();
            chosen?.Invoke();
        }
    }
}
