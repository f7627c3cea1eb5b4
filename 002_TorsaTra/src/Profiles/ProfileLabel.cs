using TMPro;
using UnityEngine;

namespace Profiles
{
    /// <summary>Looks up runtime-owned copy by translation key.</summary>
    public static class ProfileText
    {
        /// <summary>Resolves a key against the active locale, with the English text as the fallback.</summary>
        public static string Get(string key, string english)
            => Loc.Resolve(key, Utilities.TextRenderSystem.MultiLangText.Process(english));
    }

    /// <summary>
    /// A text label re-rendered on every locale change, unless explicit text has been shown in it.
    /// </summary>
    public class ProfileLabel : MonoBehaviour
    {
        [SerializeField] private TMP_Text text;
        [SerializeField] private string key;
        [SerializeField, TextArea(1, 3)] private string english;

        private bool _overridden;

        public TMP_Text Text => text;

        void OnEnable()
        {
            // Rendering on enable catches locale changes made while the label was inactive.
            Loc.OnTextChanged += Render;
            Render();
        }

        void OnDisable() => Loc.OnTextChanged -= Render;

        /// <summary>Shows explicit text instead of the translated one, e.g. a Bangla typed value.</summary>
        public void Show(string displayReady)
        {
            // The override holds until Release, so locale changes no longer overwrite this text.
            _overridden = true;
            text.text = displayReady;
        }

        /// <summary>Leaves the explicit-text override and renders the translated value again.</summary>
        public void Release()
        {
            _overridden = false;
            Render();
        }

        void Render()
        {
            if (!_overridden)
                text.text = ProfileText.Get(key, english);
        }
    }
}
