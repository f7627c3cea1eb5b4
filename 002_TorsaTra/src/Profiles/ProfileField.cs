using System;
using TMPro;
using UnityEngine;

namespace Profiles
{
    /// <summary>
    /// One editable text row: a Bangla-aware field with a translated placeholder and an error line.
    ///
    /// A loaded value that contains Bangla is kept in a separate text item and rendered there,
    /// shown only while the input holds no typed text and is not focused; typed text stays in TMP alone.
    /// </summary>
    public class ProfileField : MonoBehaviour
    {
        [SerializeField] private TMP_InputField input;
        [SerializeField] private TMP_Text error;
        [SerializeField] private ProfileLabel placeholder;
        [SerializeField] private TMP_Text saved;

        private string _savedBangla = "";

        /// <summary>Fires on every edit so the screen can re-check its save gate.</summary>
        public event Action Edited;

        /// <summary>The text to submit or validate: what the user typed, else the loaded value.</summary>
        public string Text => input.text.Length > 0 ? input.text : _savedBangla;

        /// <summary>This row's RectTransform.</summary>
        public RectTransform Rect => (RectTransform)transform;

        void Awake()
        {
            input.onValueChanged.AddListener(OnValueChanged);
            input.onSelect.AddListener(OnSelected);
            input.onDeselect.AddListener(OnFocusChanged);
        }

        void OnDestroy()
        {
            input.onValueChanged.RemoveListener(OnValueChanged);
            input.onSelect.RemoveListener(OnSelected);
            input.onDeselect.RemoveListener(OnFocusChanged);
        }

        /// <summary>Loads a completed value.</summary>
        public void SetText(string value)
        {
            value ??= "";
            // Only values with Bangla go to the separate display item; plain values go straight
            // into the input.
            _savedBangla = ContainsBangla(value) ? value : "";
            input.SetTextWithoutNotify(_savedBangla.Length > 0 ? "" : value);
            // The Bangla value is shaped for display once here; Text still returns the unshaped
            // value for submission.
            saved.text = _savedBangla.Length > 0
                ? Utilities.TextRenderSystem.MultiLangText.Process(_savedBangla)
                : "";
            // The placeholder is blanked while a saved Bangla value stands in, so the two do not
            // overlap.
            if (_savedBangla.Length > 0)
                placeholder.Show("");
            else
                placeholder.Release();
            RefreshSaved();
        }

        /// <summary>Takes an already display-ready line, i.e. Bangla already passed through MultiLangText.Process.</summary>
        public void SetError(string displayReady)
        {
            error.text = displayReady ?? "";
        }

        void OnValueChanged(string _)
        {
            // Any edit clears the error so a stale message does not outlive the text it described.
            SetError(null);
            RefreshSaved();
            Edited?.Invoke();
        }

        void OnFocusChanged(string _)
        {
            RefreshSaved();
        }

        // Select fires before the input reports focus, so the saved Bangla is hidden directly.
        void OnSelected(string _)
        {
            saved.enabled = false;
        }

        // The saved Bangla renders only when TMP is empty of typed text and is not focused.
        void RefreshSaved() => saved.enabled = _savedBangla.Length > 0 && input.text.Length == 0 && !input.isFocused;

        static bool ContainsBangla(string text)
        {
            foreach (var c in text)
            {
                // This is the Unicode Bengali block, so one Bengali character marks the whole
                // value.
                if (c >= 0x0980 && c <= 0x09FF)
                    return true;
            }
            return false;
        }
    }
}
