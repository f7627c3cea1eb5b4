/*
 * Wires two UI buttons to Win32 window calls from user32.dll. One button minimizes the calling
 * thread's active window; the other maximizes it, or restores it if it is already maximized. Start
 * replaces the buttons' runtime listeners with these handlers.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

namespace Utilities
{
    public class WindowMinimizeMaximizeController : MonoBehaviour
    {
        [SerializeField] private Button minimizeButton;
        [SerializeField] private Button maximizeButton;

        // Show Window Commands
        private const int SW_MINIMIZE = 6;
        private const int SW_MAXIMIZE = 3;
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        private static extern System.IntPtr GetActiveWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(System.IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// IsZoomed returns true when the window is maximized.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool IsZoomed(System.IntPtr hWnd);

        private void Awake()
        {
            gameObject.SetActive(true);
        }

        private void Start()
        {
            // Clear any possible duplicated listeners from Inspector
            minimizeButton.onClick.RemoveAllListeners();
            maximizeButton.onClick.RemoveAllListeners();

            minimizeButton.onClick.AddListener(OnMinimizeButtonClicked);
            maximizeButton.onClick.AddListener(OnMaximizeButtonClicked);
        }

        public void OnMinimizeButtonClicked()
        {
            var hwnd = GetActiveWindow();
            ShowWindow(hwnd, SW_MINIMIZE);
        }

        /// <summary>
        /// When IsZoomed is true this sends SW_RESTORE, otherwise SW_MAXIMIZE, so repeated clicks
        /// alternate between maximized and restored.
        /// </summary>
        public void OnMaximizeButtonClicked()
        {
            var hwnd = GetActiveWindow();

            bool isMaximized = IsZoomed(hwnd);
            int cmd = isMaximized ? SW_RESTORE : SW_MAXIMIZE;

            ShowWindow(hwnd, cmd);
        }
    }
}
