// Stand-in for Unity's UI package (UnityEngine.UI): ScrollRect, InputField and Dropdown. Text, values
// and options are kept, and their events fire as Unity fires them; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        private Vector2 _normalized = new Vector2(0f, 1f);

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float elasticity { get; set; } = 0.1f;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        /// <summary>
        /// With no per-frame step, velocity, inertia, elasticity and decelerationRate only keep
        /// their values; Unity moves the content by them each frame.
        /// </summary>
        public Vector2 velocity { get; set; }
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public Vector2 normalizedPosition { get => _normalized; set => SetNormalized(value); }
        public float horizontalNormalizedPosition { get => _normalized.x; set => SetNormalized(new Vector2(value, _normalized.y)); }
        public float verticalNormalizedPosition { get => _normalized.y; set => SetNormalized(new Vector2(_normalized.x, value)); }

        private RectTransform View => viewport != null ? viewport : transform as RectTransform;
        // The content is placed by the normalised position within the part that overflows the view.
        private void SetNormalized(Vector2 value)
        {
            var old = _normalized;
            _normalized = value;
            if (content != null && View != null)
            {
                var overflow = content.rect.size - View.rect.size;
                var pos = content.anchoredPosition;
                if (horizontal && overflow.x > 0) pos.x = -value.x * overflow.x;
                if (vertical && overflow.y > 0) pos.y = (1f - value.y) * overflow.y;
                content.anchoredPosition = pos;
            }
            if (old != value) m_OnValueChanged.Invoke(value);
        }
        public void StopMovement() => velocity = Vector2.zero;
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) velocity = Vector2.zero; }
        // A drag that began moves the content with the pointer from where both were at its start.
        private bool _dragging;
        private Vector2 _pointerStart, _contentStart;
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            _dragging = true;
            _pointerStart = eventData.position;
            _contentStart = content.anchoredPosition;
        }
        public virtual void OnEndDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) _dragging = false; }
        // Moves the content on the scrolling axes, within the overflow unless unrestricted, and updates the position.
        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (content == null) return;
            var old = content.anchoredPosition;
            if (!horizontal) position.x = old.x;
            if (!vertical) position.y = old.y;
            var overflow = View != null ? content.rect.size - View.rect.size : Vector2.zero;
            if (movementType != MovementType.Unrestricted)
            {
                position.x = overflow.x > 0 ? Mathf.Clamp(position.x, -overflow.x, 0f) : old.x;
                position.y = overflow.y > 0 ? Mathf.Clamp(position.y, 0f, overflow.y) : old.y;
            }
            if (position == old) return;
            content.anchoredPosition = position;
            var n = _normalized;
            if (overflow.x > 0) n.x = -position.x / overflow.x;
            if (overflow.y > 0) n.y = 1f - position.y / overflow.y;
            _normalized = n;
            m_OnValueChanged.Invoke(n);
        }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (content == null || View == null) return;
            if (_dragging) { SetContentAnchoredPosition(_contentStart + eventData.position - _pointerStart); return; }
            // Unity ignores a drag that did not begin on this ScrollRect, but here such a drag
            // moves the normalised position by the pointer delta against the overflow: a delta of
            // 50 over a 200 overflow takes 0.25 off.
            var overflow = content.rect.size - View.rect.size;
            var n = _normalized;
            if (horizontal && overflow.x > 0) n.x = Mathf.Clamp01(n.x - eventData.delta.x / overflow.x);
            if (vertical && overflow.y > 0) n.y = Mathf.Clamp01(n.y - eventData.delta.y / overflow.y);
            SetNormalized(n);
        }
        /// <summary>
        /// An empty body; Unity scrolls the content by the scroll delta times scrollSensitivity.
        /// </summary>
        public virtual void OnScroll(PointerEventData data) { }
        public virtual void Rebuild(CanvasUpdate executing) { }
    }

    public class InputField : Selectable, ISubmitHandler, IPointerClickHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class EndEditEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = "";
        private bool _focused;

        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public ContentType contentType { get; set; }
        public InputType inputType { get; set; }
        public LineType lineType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public bool multiLine => lineType != LineType.SingleLine;
        public int caretPosition { get; set; }
        public bool isFocused => _focused;
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public EndEditEvent onEndEdit { get; set; } = new EndEditEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string value, bool notify)
        {
            value ??= "";
            // Only characterLimit shapes the text here; Unity also filters it by
            // characterValidation and contentType.
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (textComponent != null) textComponent.text = contentType == ContentType.Password ? new string('*', value.Length) : value;
            caretPosition = value.Length;
            if (notify) onValueChanged.Invoke(value);
        }
        /// <summary>
        /// Focus is taken at once; Unity takes it on the next update.
        /// </summary>
        public void ActivateInputField() => _focused = true;
        public void DeactivateInputField() { if (_focused) { _focused = false; onEndEdit.Invoke(m_Text); } }
        public void ForceLabelUpdate() { }
        /// <summary>
        /// Here a submit fires onSubmit and ends editing; in Unity a submit event on an unfocused
        /// field makes it start editing on the next update.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable()) { onSubmit.Invoke(m_Text); DeactivateInputField(); } }
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) ActivateInputField(); }
    }


    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;

        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public Text itemText { get; set; }
        public RectTransform template { get; set; }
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
            // Only the caption text is set; Unity also shows the option's image in captionImage.
            if (captionText != null) captionText.text = m_Options.Count > 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }
        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var o in options) m_Options.Add(new OptionData(o)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (var o in options) m_Options.Add(new OptionData(o)); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
        /// <summary>
        /// Empty bodies: no list opens or closes, where Unity builds the list from template.
        /// </summary>
        public void Show() { }
        public void Hide() { }
        /// <summary>
        /// Empty: a click or submit does not open the list, which Unity does through Show.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { }
        public virtual void OnSubmit(BaseEventData eventData) { }
    }
}

namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress, NintendoNetworkAccount, Social, Search, DecimalPad, OneTimeCode }
}
