using System.Collections.Generic;
using UnityEngine;

namespace Utilities.Localization
{
    /// <summary>
    /// When enabled, this applies the language at scene start. It also provides the button handlers
    /// for choosing a language.
    /// </summary>
    public class LanguageSwitcherController : MonoBehaviour
    {
        [System.Serializable]
        public struct Language
        {
            [Tooltip("Language code used by Loc and the tables (bn, en, hi, fr, es, ...).")]
            public string code;

            [Tooltip("The language's own name, written in that language (it is shown the same whatever language is active).")]
            public string nativeName;
        }

        [Tooltip("Languages the player can pick, in display order. Cycle() steps through them in this order.")]
        [SerializeField] private Language[] languages = new Language[]
        {
            new Language { code = "bn", nativeName = "বাংলা" },
            new Language { code = "en", nativeName = "English" }
        };

        private const string PrefKey = "Loc.Language";

        [Tooltip("The language button. While it is switched off the scene always starts in Bangla; while it is on, the chosen language applies.")]
        [SerializeField] private GameObject languageKey;

        /// <summary>The player's saved language (Bangla by default and always in the editor).</summary>
        public static string Chosen
        {
            get
            {
                // The saved value is read once and then cached. In the editor, saved prefs are
                // ignored and the start language is always "bn".
                if (_chosen == null)
                    _chosen = Application.isEditor ? "bn" : PlayerPrefs.GetString(PrefKey, "bn");
                return _chosen;
            }
        }
        private static string _chosen;

        public IReadOnlyList<Language> Languages => languages;

        private void OnEnable()
        {
            // While the language button is missing or inactive, the scene uses Bangla and leaves
            // the saved choice untouched.
            Loc.SetLanguage(languageKey != null && languageKey.activeSelf ? Chosen : "bn");
        }

        // -------------------------------------------------------------
        // Public API
        // -------------------------------------------------------------

        /// <summary>Switch language (persisted outside the editor).</summary>
        public static void Choose(string language)
        {
            // A null or empty code is ignored, so the current language stays as it is.
            if (string.IsNullOrEmpty(language)) return;

            // The cache is updated first, so Chosen reflects the new language even in the editor,
            // where nothing is saved.
            _chosen = language;
            Loc.SetLanguage(language);
            // The choice is not saved in the editor.
            if (UnityEngine.Application.isEditor) return;

            PlayerPrefs.SetString(PrefKey, language);
            // Save is called right away, so the choice is kept even if the app closes without a
            // normal quit.
            PlayerPrefs.Save();
        }

        /// <summary>Button handler: pick a specific language by code (link the code in the Inspector).</summary>
        public void Select(string language) => Choose(language);

        /// <summary>Button handler: advance to the next language in the list (wraps around).</summary>
        public void Cycle()
        {
            if (languages == null || languages.Length == 0) return;

            // FindIndex returns -1 when the current language is not in the list. In that case (−1
            // + 1) % n = 0, and the first entry is chosen.
            int index = System.Array.FindIndex(languages, l => l.code == Loc.CurrentLanguage);
            Choose(languages[(index + 1) % languages.Length].code);
        }
    }
}
