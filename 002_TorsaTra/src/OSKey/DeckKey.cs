using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OSKey
{
    /// <summary>
    /// One key of the on-screen keyboard, with the values of its <see cref="KeyBlueprint"/>: its legacy key code,
    /// Input System path and glyphs. A click hands the key to the listener the keyboard assigned; the keyboard
    /// drives its highlight and face.
    /// </summary>
    public class DeckKey : MonoBehaviour, IPointerClickHandler
    {
        public KeyCode keyCode;
        public string controlPath;
        public char plainGlyph;
        public char shiftedGlyph;
        public TMP_Text label;
        public Image highlight;

        private IKeyClickListener _listener;

        public KeyCode LegacyKeyCode => keyCode;
        public string BindingPath => controlPath;
        public char PlainGlyph => plainGlyph;
        public char ShiftedGlyph => shiftedGlyph;

        public void AssignListener(IKeyClickListener listener) => _listener = listener;

        public void OnPointerClick(PointerEventData eventData) => _listener?.HandleKeyPressed(this);

        /// <summary>Shows the tint at the given opacity, then fades it out over the duration.</summary>
        public void FlashHighlight(Color tint, float opacity, float duration)
        {
            if (highlight == null) return;
            highlight.DOKill();
            highlight.color = new Color(tint.r, tint.g, tint.b, opacity);
            highlight.DOFade(0f, duration);
        }

        /// <summary>Holds the tint on while a modifier (shift, caps lock) is on.</summary>
        public void SetHighlighted(bool on, Color tint)
        {
            if (highlight == null) return;
            highlight.DOKill();
            highlight.color = new Color(tint.r, tint.g, tint.b, on ? 1f : 0f);
        }

        /// <summary>Shows the shifted or the plain glyph on the key; keys without a glyph keep their label.</summary>
        public void ShowShiftedFace(bool shifted)
        {
            char glyph = shifted ? shiftedGlyph : plainGlyph;
            if (label != null && glyph != '\0') label.text = glyph.ToString();
        }
    }
}
