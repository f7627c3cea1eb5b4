using TMPro;
using UnityEngine;

namespace Utilities.TextRenderSystem
{
    /// <summary>
    /// Attach to any GameObject with a TMP_Text component.
    ///
    /// On Awake the Unicode source is taken from the Inspector field, or from
    /// TMP_Text.text when that holds Bengali Unicode. The source is rendered whenever the
    /// component is enabled and whenever Loc.OnTextChanged fires: an Owner, when set,
    /// renders it; otherwise it is converted with MultiLangText.Process.
    /// </summary>
    public class MultiLangTextAdapterAttachment : MonoBehaviour
    {
        TMP_Text _tmp;
        string _source;

        [SerializeField, TextArea(3,10)]
        string _unicodeSource;

        /// The Unicode source text currently rendered.
        public string SourceText => _source;

        /// Optional renderer for the source; when it returns null the default conversion is used.
        public IMultiLangTextOwner Owner { get; set; }

        /// Re-render the current source.
        public void Refresh()
        {
            Apply();
        }

        void Awake()
        {
            _tmp = GetComponent<TMP_Text>();

            if (_tmp == null)
            {
                Debug.LogWarning(
                    $"[MultiLangTextAdapter] No TMP_Text found on {gameObject.name}.",
                    this);
                return;
            }

            _tmp.richText = true;

            if (!string.IsNullOrEmpty(_unicodeSource))
            {
                _source = _unicodeSource;
            }
            else
            {
                // Text already in legacy encoding has no U+0980–U+09FF characters and isn't taken
                // as a source, so it is never converted twice.
                if (ContainsBanglaUnicode(_tmp.text))
                    _source = _tmp.text;
            }
        }

        // Re-render the moment the text source changes.
        void OnEnable()  { Loc.OnTextChanged += Apply; Apply(); }
        void OnDisable() => Loc.OnTextChanged -= Apply;

        /// <summary>
        /// Sets new Unicode text and renders it, keeping it as the source for later
        /// Loc.OnTextChanged rebuilds.
        /// </summary>
        public void SetText(string unicodeText)
        {
            _unicodeSource = unicodeText;
            _source        = unicodeText;
            // The Owner is bypassed here; the default conversion is always used until the next
            // Apply.
            if (_tmp != null)
                _tmp.text = MultiLangText.Process(_source);
        }

        void Apply()
        {
            if (_tmp == null)
                return;

            string rendered = Owner?.Render(_source);
            if (rendered == null)
            {
                // With no Owner output and no source, the existing TMP text is left untouched.
                if (string.IsNullOrEmpty(_source))
                    return;
                rendered = MultiLangText.Process(_source);
            }

            _tmp.text = rendered;
        }

        static bool ContainsBanglaUnicode(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            foreach (char c in s)
            {
                if (c >= '\u0980' && c <= '\u09FF')
                    return true;
            }
            return false;
        }
    }
}
