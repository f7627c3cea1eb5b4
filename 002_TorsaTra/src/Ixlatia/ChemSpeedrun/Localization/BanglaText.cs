using TMPro;
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Localization
{
    /// <summary>
    /// Language-aware label.
    ///
    /// Two ways to use it:
    ///   key set      -> resolves ChemLoc.T(key) and refreshes whenever the
    ///                   string table changes.
    ///   SetLiteral() -> clears the key and runs the given text through the
    ///                   shaper. Prefer keys.
    /// </summary>
    [RequireComponent(typeof(TMP_Text))]
    [DisallowMultipleComponent]
    public class BanglaText : MonoBehaviour
    {
        [Tooltip("Key into the ChemLoc string table.")]
        public string key;
        [Tooltip("Optional literal prefix/suffix that is NOT localised (units, symbols).")]
        public string prefix;
        public string suffix;

        private TMP_Text _label;

        private void Awake()
        {
            _label = GetComponent<TMP_Text>();
        }

        /// <summary>
        /// Subscribes only while enabled; the matching unsubscribe in OnDisable keeps the static
        /// event from holding destroyed labels.
        /// </summary>
        private void OnEnable()
        {
            ChemLoc.TableChanged += Refresh;
            Refresh();
        }

        private void OnDisable()
        {
            ChemLoc.TableChanged -= Refresh;
        }

        public void SetKey(string newKey)
        {
            key = newKey;
            Refresh();
        }

        public void SetLiteral(string text)
        {
            // Clearing the key stops later TableChanged refreshes from overwriting the literal.
            key = null;
            if (_label == null) _label = GetComponent<TMP_Text>();
            _label.text = prefix + ChemLoc.Shaper.Shape(text) + suffix;
        }

        public void Refresh()
        {
            if (_label == null) _label = GetComponent<TMP_Text>();
            // With no key, Refresh leaves the current text, so a literal survives table changes.
            if (string.IsNullOrEmpty(key)) return;
            _label.text = prefix + ChemLoc.T(key) + suffix;
        }
    }
}
