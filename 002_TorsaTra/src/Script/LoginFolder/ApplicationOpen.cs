/*
 * Wires every button in signUpButtons to one handler that opens a fixed external sign-up page in
 * the system browser through Application.OpenURL when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Script.LoginFolder
{
    public class ApplicationOpen : MonoBehaviour
    {
        public Button[] signUpButtons;

        private void Start()
        {
            foreach (var t in signUpButtons)
            {
                t.onClick.AddListener(OpenSite);
            }
        }

        private static void OpenSite()
        {
            Application.OpenURL("https://wellalio.com/signup");
        }
    }
}
