/*
 * Shows a modal error panel whenever the assigned Server raises OnErrorOccurred, popping it in
 * with a scale tween and shrinking it away when dismissed. Awake subscribes and OnDestroy
 * unsubscribes, so the server field must be set before Awake runs. Start wires both buttons and
 * hides the board at zero scale. The help button dials a phone number, then closes the board the
 * same way as OK.
 */
using DG.Tweening;
using Script.LoginFolder;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script
{
    /// <summary>
    /// Drives the error board overlay, opened by <see cref="Server.OnErrorOccurred"/>.
    /// </summary>
    public class ErrorBoardHandle : MonoBehaviour
    {
        [SerializeField]
        private Button okBtn;
        [SerializeField]
        private Button getHelpBtn;
        [SerializeField]
        private GameObject errorBoard;

        [Tooltip("The board's body label; set to the message of the failure that opened the board.")]
        [SerializeField]
        private TMP_Text messageLabel;

        [SerializeField]
        private float animationDuration = 0.5f;
        [SerializeField]
        private string supportPhoneNumber = "+15550100000";

        public Server server;

        private void Awake()
        {
            // The server field is not null-checked, so an unassigned server throws here.
            server.OnErrorOccurred += ShowErrorBoard;
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps a server that outlives this object from calling into a destroyed
            // handler.
            server.OnErrorOccurred -= ShowErrorBoard;
        }

        private void Start()
        {
            if (messageLabel == null)
            {
                Debug.LogWarning("ErrorBoardHandle: messageLabel is not assigned, " +
                    "the board will keep its fixed text.", this);
            }

            okBtn.onClick.AddListener(OnOkButtonClick);
            getHelpBtn.onClick.AddListener(OnGetHelpButtonClick);

            errorBoard.SetActive(false);
            // Zero scale is the starting point that the open tween grows from.
            errorBoard.transform.localScale = Vector3.zero;
        }

        private void OnOkButtonClick()
        {
            // The board is deactivated only when the InBack shrink completes, so the close
            // animation stays visible.
            errorBoard.transform.DOScale(Vector3.zero, animationDuration)
                .SetEase(Ease.InBack)
                .OnComplete(() => errorBoard.SetActive(false));
        }

        /// <summary>
        /// Shows the board with <paramref name="message"/> as its body text. A null or
        /// empty message keeps whatever text the board already carries.
        /// </summary>
        private void ShowErrorBoard(string message)
        {
            if (messageLabel != null && !string.IsNullOrEmpty(message))
            {
                messageLabel.text = message;
            }

            errorBoard.SetActive(true);
            // Resetting to zero makes the pop-in start from nothing even if the board was already
            // open.
            errorBoard.transform.localScale = Vector3.zero;
            errorBoard.transform.DOScale(Vector3.one, animationDuration)
                .SetEase(Ease.OutBack);
        }

        private void OnGetHelpButtonClick()
        {
            // The tel: scheme asks the platform to open its dialer with the configured number.
            Application.OpenURL("tel:" + supportPhoneNumber);
            OnOkButtonClick();
        }
    }
}
