// Stand-in for TextMesh Pro (TMPro): TMP_InputField and TMP_Dropdown. Text, values and options are kept
// and their events fire as TMP fires them; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISubmitHandler, IPointerClickHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        [Serializable] public class TextSelectionEvent : UnityEvent<string, int, int> { }
        [Serializable] public class TouchScreenKeyboardEvent : UnityEvent<TouchScreenKeyboard.Status> { }

        [SerializeField] protected string m_Text = "";
        private bool _focused;

        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public RectTransform textViewport { get; set; }
        public ContentType contentType { get; set; }
        public InputType inputType { get; set; }
        public LineType lineType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public bool richText { get; set; } = true;
        public bool multiLine => lineType != LineType.SingleLine;
        public bool shouldHideMobileInput { get; set; }
        public bool shouldHideSoftKeyboard { get; set; }
        public bool resetOnDeActivation { get; set; } = true;
        public bool restoreOriginalTextOnEscape { get; set; } = true;
        public bool onFocusSelectAll { get; set; } = true;
        public float pointSize { get; set; } = 14f;
        public TMP_FontAsset fontAsset { get; set; }
        // The caret is the selection's focus end; placing it collapses the selection there (anchor and focus move with it).
        public int caretPosition { get => selectionFocusPosition; set => selectionAnchorPosition = selectionFocusPosition = value; }
        public int stringPosition { get => caretPosition; set => caretPosition = value; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public bool isFocused => _focused;
        public char asteriskChar { get; set; } = '*';
        public Color caretColor { get; set; } = new Color32(50, 50, 50, 255);
        public Color selectionColor { get; set; } = new Color32(168, 206, 255, 192);
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public TextSelectionEvent onTextSelection { get; set; } = new TextSelectionEvent();
        public TextSelectionEvent onEndTextSelection { get; set; } = new TextSelectionEvent();
        public TouchScreenKeyboardEvent onTouchScreenKeyboardStatusChanged { get; set; } = new TouchScreenKeyboardEvent();
        public Func<string, int, char, char> onValidateInput { get; set; }
        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string value, bool notify)
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (textComponent != null) textComponent.text = contentType == ContentType.Password || inputType == InputType.Password ? new string(asteriskChar, value.Length) : value;
            caretPosition = value.Length;
            if (notify) onValueChanged.Invoke(value);
        }
        /// <summary>
        /// Focus is taken at once here; TMP's ActivateInputField only requests it, and the field
        /// gets focus in its next LateUpdate.
        /// </summary>
        public void ActivateInputField() { if (!_focused) { _focused = true; onSelect.Invoke(m_Text); } }
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!_focused) return;
            _focused = false;
            onEndEdit.Invoke(m_Text);
            onDeselect.Invoke(m_Text);
        }
        /// <summary>
        /// SetText returns early when the text is unchanged, so this refreshes nothing; TMP's
        /// ForceLabelUpdate redraws the label from the current text.
        /// </summary>
        public void ForceLabelUpdate() { if (textComponent != null) SetText(m_Text, false); }
        /// <summary>
        /// shift is ignored by both moves, which always collapse the selection; in TMP, shift keeps
        /// the anchor and extends the selection.
        /// </summary>
        public void MoveTextEnd(bool shift) => caretPosition = m_Text.Length;
        public void MoveTextStart(bool shift) => caretPosition = 0;
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            onSubmit.Invoke(m_Text);
            DeactivateInputField();
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) ActivateInputField(); }
    }

    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;
            [SerializeField] private Color m_Color = Color.white;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
            public OptionData(string text, Sprite image, Color color) { m_Text = text; m_Image = image; m_Color = color; }
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
            public Color color { get => m_Color; set => m_Color = value; }
        }
        [Serializable] public class OptionDataList { public List<OptionData> options = new List<OptionData>(); }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        private bool _shown;

        public TMP_Text captionText { get; set; }
        public Image captionImage { get; set; }
        public TMP_Text itemText { get; set; }
        public Image itemImage { get; set; }
        public RectTransform template { get; set; }
        public Graphic placeholder { get; set; }
        public float alphaFadeSpeed { get; set; } = 0.15f;
        public bool IsExpanded => _shown;
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public int value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);
        private void Set(int input, bool notify)
        {
            int v = Mathf.Clamp(input, 0, Math.Max(0, m_Options.Count - 1));
            if (m_Value == v) return;
            m_Value = v;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(v);
        }
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Options.Count > 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
            if (captionImage != null) captionImage.sprite = m_Options.Count > 0 && m_Value < m_Options.Count ? m_Options[m_Value].image : null;
        }
        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var o in options) m_Options.Add(new OptionData(o)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (var o in options) m_Options.Add(new OptionData(o)); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
        /// <summary>
        /// Show and Hide only flip IsExpanded: no item list is built from template, unlike TMP,
        /// which creates the list and its blocker.
        /// </summary>
        public void Show() => _shown = true;
        public void Hide() => _shown = false;
        /// <summary>
        /// A click toggles the flag here; TMP's dropdown only calls Show on click and closes
        /// through an item or the blocker.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) _shown = !_shown; }
        public virtual void OnSubmit(BaseEventData eventData) => Show();
    }
}

namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }
        /// <summary>
        /// Fixed answers: no keyboard is ever supported or visible, and one from Open always
        /// reports Done; Unity's answers depend on the platform and the keyboard.
        /// </summary>
        public static bool isSupported => false;
        public static bool visible => false;
        public static bool hideInput { get; set; }
        public static Rect area => new Rect(0, 0, 0, 0);
        public string text { get; set; } = "";
        public bool active { get; set; }
        public Status status => Status.Done;
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true,
            bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "", int characterLimit = 0) => new TouchScreenKeyboard { text = text };
    }
}
