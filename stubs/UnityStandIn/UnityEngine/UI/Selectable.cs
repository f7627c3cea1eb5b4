// Stand-in for Unity's UI package (UnityEngine.UI): Selectable and the controls (Button, Toggle,
// ToggleGroup, Slider, Scrollbar). Values are kept, clamped as Unity clamps them, and events fire.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
        };
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public bool wrapAround { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    [Serializable]
    public class AnimationTriggers
    {
        public string normalTrigger { get; set; } = "Normal";
        public string highlightedTrigger { get; set; } = "Highlighted";
        public string pressedTrigger { get; set; } = "Pressed";
        public string selectedTrigger { get; set; } = "Selected";
        public string disabledTrigger { get; set; } = "Disabled";
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, IMoveHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        private static readonly List<Selectable> All = new List<Selectable>();
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        private bool _pointerDown, _pointerInside, _selected;

        public static Selectable[] allSelectablesArray => All.ToArray();
        public static int allSelectableCount => All.Count;
        /// <summary>
        /// This setter only stores the flag; in Unity, setting it to false also clears the
        /// EventSystem selection when this object is the selected one.
        /// </summary>
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; }
        public AnimationTriggers animationTriggers { get; set; } = new AnimationTriggers();
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled : _pointerDown ? SelectionState.Pressed : _selected ? SelectionState.Selected
            : _pointerInside ? SelectionState.Highlighted : SelectionState.Normal;

        protected override void OnEnable() { All.Add(this); }
        protected override void OnDisable() { All.Remove(this); _pointerDown = _pointerInside = false; }

        // A CanvasGroup above it that is not interactable disables it, as in Unity.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled)
                {
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) break;
                }
            }
            return true;
        }
        public virtual void Select()
        {
            if (EventSystem.current != null && !EventSystem.current.alreadySelecting) EventSystem.current.SetSelectedGameObject(gameObject);
        }
        /// <summary>
        /// Unity reacts only to the left button and selects only when the navigation mode is not
        /// None; here any button presses and selects, and the pressed flag is set only while
        /// interactable.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { if (IsInteractable()) { _pointerDown = true; Select(); } }
        public virtual void OnPointerUp(PointerEventData eventData) => _pointerDown = false;
        public virtual void OnPointerEnter(PointerEventData eventData) => _pointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => _pointerInside = false;
        public virtual void OnSelect(BaseEventData eventData) => _selected = true;
        public virtual void OnDeselect(BaseEventData eventData) => _selected = false;
        /// <summary>
        /// This is empty here, while Unity moves the selection to the neighbour the Find methods
        /// give for the move direction.
        /// </summary>
        public virtual void OnMove(AxisEventData eventData) { }
        /// <summary>
        /// These return the explicit neighbour in every navigation mode; Unity returns it only in
        /// Explicit mode and otherwise searches by position or gives null.
        /// </summary>
        public virtual Selectable FindSelectableOnUp() => navigation.selectOnUp;
        public virtual Selectable FindSelectableOnDown() => navigation.selectOnDown;
        public virtual Selectable FindSelectableOnLeft() => navigation.selectOnLeft;
        public virtual Selectable FindSelectableOnRight() => navigation.selectOnRight;
        /// <summary>
        /// This is empty, so no colour tint, sprite swap or animation trigger ever reaches the
        /// target graphic, unlike Unity.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }
        protected bool IsPressed() => _pointerDown && IsInteractable();
        protected bool IsHighlighted() => _pointerInside && IsInteractable();
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None, Fade }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;
        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group?.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null && IsActive()) { m_Group.RegisterToggle(this); if (m_IsOn) m_Group.NotifyToggleOn(this); }
            }
        }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || !m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, notify);
                }
            }
            // The alpha jumps at once whatever toggleTransition is; Unity fades it over a short
            // time when the transition is Fade.
            if (graphic != null) graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f);
            if (notify) onValueChanged.Invoke(m_IsOn);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null) { m_Group.RegisterToggle(this); if (m_IsOn) m_Group.NotifyToggleOn(this); }
        }
        protected override void OnDisable() { base.OnDisable(); m_Group?.UnregisterToggle(this); }

        private void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        private readonly List<Toggle> _toggles = new List<Toggle>();

        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }
        public void RegisterToggle(Toggle toggle) { if (!_toggles.Contains(toggle)) _toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) => _toggles.Remove(toggle);
        /// <summary>
        /// There is no check that the toggle belongs to this group; Unity throws an
        /// ArgumentException when it does not.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var t in _toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }
        public bool AnyTogglesOn() => _toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => _toggles.Where(t => t.isOn);
        public Toggle GetFirstActiveToggle() => ActiveToggles().FirstOrDefault();
        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (var t in _toggles.ToArray()) if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            m_AllowSwitchOff = old;
        }
        public void EnsureValidState()
        {
            // Unity also switches off every toggle that is on after the first one; here any extra
            // ones stay on.
            if (!m_AllowSwitchOff && !AnyTogglesOn() && _toggles.Count > 0) _toggles[0].isOn = true;
        }
    }

    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        private float Clamp(float input)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Clamp(input);
            if (m_Value == v) return;
            // No visuals follow the value: fillRect and handleRect are never moved, while Unity
            // updates their anchors on each change.
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
        // A drag moves the value along the slider's length in its direction.
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            var rt = transform as RectTransform;
            bool vertical = direction == Direction.BottomToTop || direction == Direction.TopToBottom;
            bool reverse = direction == Direction.RightToLeft || direction == Direction.TopToBottom;
            float length = rt != null ? (vertical ? rt.rect.height : rt.rect.width) : 0f;
            if (length <= 0f) return;
            // Unity sets the value from the pointer's position inside the handle's container and
            // drags only with the left button; this stub instead adds the drag delta divided by
            // its own rect's length, for any button.
            float d = (vertical ? eventData.delta.y : eventData.delta.x) / length;
            normalizedValue = Mathf.Clamp01(normalizedValue + (reverse ? -d : d));
        }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;
    }

    public class Scrollbar : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private float m_Value;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        /// <summary>
        /// Unity clamps size to 0..1 in its setter; here any value is kept.
        /// </summary>
        public float size { get; set; } = 0.2f;
        public int numberOfSteps { get; set; }
        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);
        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp01(input);
            if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
            if (m_Value == v) return;
            m_Value = v;
            if (notify) m_OnValueChanged.Invoke(v);
        }
        /// <summary>
        /// This is empty, so dragging never changes the value, unlike Unity, where the handle
        /// follows the pointer.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
    }
}
