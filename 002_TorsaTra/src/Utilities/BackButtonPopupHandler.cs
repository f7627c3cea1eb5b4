/*
 * Handles leaving the app through the Android back key and through on-screen exit buttons. The
 * back key is first offered to BackMediator. If it is not consumed there, the chosen mode either
 * shows a confirmation popup right away or requires a second press within a time window. Exit
 * buttons are shown or hidden when ResponsiveLayoutSwitcher reports a layout change: one button is
 * used in landscape and the other in portrait. In portrait, the button is moved under the sign-in
 * holder of the text view.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Application = UnityEngine.Application;
using Utilities;

namespace Utilities
{
    public class BackButtonPopupHandler : MonoBehaviour
    {
        /// <summary>
        /// If left unassigned, this is filled from the children in OnEnable. Without it,
        /// TryShowPopup does nothing.
        /// </summary>
        [SerializeField] NoticePopUP noticePopUP;

        [Header("Exit Button")]
        [SerializeField] private Button exitButton;
        [SerializeField] private Button exitButtonText;
        [Tooltip("Hide both exit buttons; back button and gesture still work")]
        [SerializeField] private bool hideExitButton;

        [Header("Back / Gesture Exit Mode")]
        [SerializeField] private BackExitMode exitMode;
        [Tooltip("Seconds the user has to press back a second time")]
        [SerializeField] private float doubleTapWindow = 2f;

        /// <summary>
        /// Starting at negative infinity means the first back press can never count as the second
        /// tap.
        /// </summary>
        private float    _lastBackPressTime = float.NegativeInfinity;
        private TMPro_EditTextSystem _textView;
        [SerializeField] private Vector3 _originalTextBtnScale;
        /// <summary>
        /// The subscription is paired with OnDisable, so a disabled handler does not receive layout
        /// changes.
        /// </summary>
        void OnEnable()
        {
            if (noticePopUP == null)
                noticePopUP = GetComponentInChildren<NoticePopUP>();
            ResponsiveLayoutSwitcher.OnLayoutChanged += SyncExitButtons;
        }

        void OnDisable()
        {
            ResponsiveLayoutSwitcher.OnLayoutChanged -= SyncExitButtons;
        }

        void Start()
        {
            // Overwrites any serialized value, so the portrait button is always reset to unit
            // scale after being reparented.
            _originalTextBtnScale = Vector3.one;
            if (exitButton)
                exitButton.onClick.AddListener(TryShowPopup);

            if (exitButtonText)
                exitButtonText.onClick.AddListener(TryShowPopup);
        }

        void Update()
        {
            if (Application.platform != RuntimePlatform.Android)
                return;

            // On Android, the system back button arrives as KeyCode.Escape.
            if (!Input.GetKeyDown(KeyCode.Escape))
                return;

            // Lets other back handlers consume the press first. The exit logic runs only when
            // nothing else took it.
            if (BackMediator.TryHandle())
                return;

            switch (exitMode)
            {
                case BackExitMode.PopupOnly:
                    TryShowPopup();
                    break;

                case BackExitMode.DoubleTapThenPopup:
                case BackExitMode.DoubleTapQuit:
                    HandleDoubleTap();
                    break;
            }
        }

        private void SyncExitButtons(bool isLandscape)
        {
            if (hideExitButton)
            {
                if (exitButton)     exitButton.gameObject.SetActive(false);
                if (exitButtonText) exitButtonText.gameObject.SetActive(false);
                return;
            }

            if (exitButton)
                exitButton.gameObject.SetActive(isLandscape);
            if (exitButtonText)
                exitButtonText.gameObject.SetActive(!isLandscape);
            
            if (isLandscape == false)
            {
                _textView = ResponsiveLayoutSwitcher.Instance.portraitLayout.GetComponentInChildren<TMPro_EditTextSystem>();
                if (exitButtonText != null && _textView != null && _textView.SignInUpButtonHolder != null)
                {
                    // Assigning Transform.parent keeps the world transform, which changes
                    // localScale. That is why the scale is set again right after.
                    exitButtonText.transform.parent = _textView.SignInUpButtonHolder;
                    exitButtonText.transform.localScale = _originalTextBtnScale;
                    // Placed as the last child so it appears after the holder's existing buttons.
                    exitButtonText.transform.SetSiblingIndex(_textView.SignInUpButtonHolder.childCount-1);
                }
            }
        }

        private void HandleDoubleTap()
        {
            float now = Time.realtimeSinceStartup;

            // For example, with a 2 second window, presses at 10.0 s and 11.5 s trigger the exit
            // action. A press at 12.5 s after one at 10.0 s only restarts the window.
            if (now - _lastBackPressTime < doubleTapWindow)
            {
                if (exitMode == BackExitMode.DoubleTapThenPopup)
                    TryShowPopup();
                else
                    QuitApp();
            }
            else
            {
                _lastBackPressTime = now;
                ShowBackHint();
            }
        }

        private void ShowBackHint()
        {
            Debug.Log("[BackButton] Press back again to exit");
        }

        public void TryShowPopup()
        {
            if (!noticePopUP) return;

            noticePopUP.SetPopUpNoticeTextContents("Exit?",
                "Are you sure You want to Exit?", null, "Yes", null, null, "No");
            noticePopUP.ShowQuitPopup(
                onYes: QuitApp,
                onNo:  () => { });
        }

        /// <summary>
        /// Requests a normal quit and then ends the current process directly.
        /// </summary>
        static void QuitApp()
        {
            Application.Quit();
            Process.GetCurrentProcess().Kill();
        }
    }
}
