using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Utilities
{
    /// <summary>
    /// Wires the sign-in fields to the in-game screen keyboard and reveals its key when a field is
    /// selected.
    /// </summary>
    public class TMPro_EditTextSystem : MonoBehaviour
    {
        [SerializeField] private TMP_InputField usernameField;
        [SerializeField] private TMP_InputField passwordField;
        private TMP_InputField activeField;
        private TouchScreenKeyboard keyboard;
        private string prevText = "";

        //For Mobile specific Keyboard handling-ON-
        [SerializeField] private Button keyboardBtn;
        [SerializeField] private Transform signInUpButtonHolder;

        [Header("PC: OSKey deck (Landscape only; leave empty where the layout has none)")]
        [Tooltip("Slides the OSKey deck away in HideKeyboard.")]
        [SerializeField] private SlidingPanelEffectController keyboardPanel;
        [Tooltip("The form that is lifted while the deck is up; slides back in HideKeyboard.")]
        [SerializeField] private SlidingPanelEffectController formPanel;
        [Tooltip("Fields outside this panel (the Register form) that should also reveal the keyboard key.")]
        [SerializeField] private TMP_InputField[] keyRevealFields;

        private int prevCaret;
        private bool initialized;

        public Transform SignInUpButtonHolder => signInUpButtonHolder;

        void Start()
        {
            // Either field may be left unassigned; each is wired on its own.
            if (usernameField != null)
            {
                // Always hide the native/platform keyboard - we use our own screen keyboard instead.
                usernameField.shouldHideMobileInput = true;
                usernameField.onSelect.AddListener(_ => OnFieldSelected(usernameField));
            }

            if (passwordField != null)
            {
                passwordField.shouldHideMobileInput = true;
                passwordField.onSelect.AddListener(_ => OnFieldSelected(passwordField));
            }

            // keyRevealFields: any extra fields the keyboard key should also
            // reveal on (e.g. the Register form, which lives outside keyboardPanel) - wired in the Inspector.
            foreach (TMP_InputField field in keyRevealFields)
            {
                if (field != null)
                    field.onSelect.AddListener(_ => ShowKeyboardKey());
            }
        }

        // Hides the OSKey deck and slides the Log IN form back in. Both panels are
        // SlidingPanelEffectController - wire BOTH in the Inspector where the layout has them.
        public void HideKeyboard()
        {
            // Layouts without these panels leave them empty, and the call then skips them.
            if (keyboardPanel != null) keyboardPanel.Close();

            if (formPanel != null) formPanel.Close();
        }

        // Reveals the keyboard button's parent container. Called from every field's onSelect.
        private void ShowKeyboardKey()
        {
            // The parent container is shown, not the button itself, so the button must sit under
            // it.
            if (keyboardBtn != null && keyboardBtn.transform.parent != null)
                keyboardBtn.transform.parent.gameObject.SetActive(true);
            else
                Debug.LogWarning("TMPro_EditTextSystem: keyboardBtn or its parent is not assigned.", this);
        }

        private void OnFieldSelected(TMP_InputField field)
        {
            ShowKeyboardKey();
        }

        void Update()
        {
        }
    }
}
