// Stand-in for UnityEngine.UIElements (UI Toolkit): the controls (Label, Button, fields, sliders,
// toggles, dropdowns, scroll views) and UIDocument. Values are kept; a value change sends ChangeEvent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = "";
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text; }
    }

    public class Button : TextElement
    {
        public event Action clicked;
        public Button() { }
        public Button(Action clickEvent) { clicked += clickEvent; }

        // A click sent to the button (ClickEvent) runs its clicked handlers once the callbacks have run.
        protected override void ExecuteDefaultAction(EventBase evt)
        {
            if (evt is ClickEvent && enabledInHierarchy && clicked != null)
                foreach (Action h in clicked.GetInvocationList()) UnityStandIn.Engine.Guard(h);
        }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement e)) return false;
            e.RegisterCallback(callback);
            return true;
        }
        public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement e)) return false;
            e.UnregisterCallback(callback);
            return true;
        }
    }

    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        private TValueType _value;
        public string label { get; set; }
        public bool isReadOnly { get; set; }

        public virtual TValueType value
        {
            get => _value;
            set
            {
                var v = Coerce(value);
                if (EqualityComparer<TValueType>.Default.Equals(_value, v)) return;
                var previous = _value;
                _value = v;
                using (var e = ChangeEvent<TValueType>.GetPooled(previous, v)) SendEvent(e);
            }
        }
        public virtual void SetValueWithoutNotify(TValueType newValue) => _value = Coerce(newValue);
        internal virtual TValueType Coerce(TValueType v) => v;
    }

    public enum SliderDirection { Horizontal, Vertical }

    // A slider keeps its value inside [lowValue, highValue] (either way round).
    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        private TValueType _low, _high;
        public TValueType lowValue { get => _low; set { _low = value; SetValueWithoutNotify(this.value); } }
        public TValueType highValue { get => _high; set { _high = value; SetValueWithoutNotify(this.value); } }
        public SliderDirection direction { get; set; }
        public float pageSize { get; set; }
        public bool showInputField { get; set; }
        public bool inverted { get; set; }
        internal override TValueType Coerce(TValueType v)
        {
            TValueType min = _low.CompareTo(_high) <= 0 ? _low : _high, max = _low.CompareTo(_high) <= 0 ? _high : _low;
            return v.CompareTo(min) < 0 ? min : v.CompareTo(max) > 0 ? max : v;
        }
    }

    public class Slider : BaseSlider<float>
    {
        public Slider() : this(null) { }
        public Slider(string label, float start = 0f, float end = 10f, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f)
        {
            this.label = label; lowValue = start; highValue = end; this.direction = direction; this.pageSize = pageSize;
        }
    }

    public class SliderInt : BaseSlider<int>
    {
        public SliderInt() : this(null) { }
        public SliderInt(string label, int start = 0, int end = 10, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f)
        {
            this.label = label; lowValue = start; highValue = end; this.direction = direction; this.pageSize = pageSize;
        }
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle() { }
        public Toggle(string label) { this.label = label; }
        public string text { get; set; }
    }

    public class FloatField : BaseField<float>
    {
        public FloatField() { }
        public FloatField(string label) { this.label = label; }
        public bool isDelayed { get; set; }
        public string formatString { get; set; }
    }

    public class DropdownField : BaseField<string>
    {
        public DropdownField() { }
        public DropdownField(string label) { this.label = label; }
        public List<string> choices { get; set; } = new List<string>();
        public int index
        {
            get => choices?.IndexOf(value) ?? -1;
            set => this.value = choices != null && value >= 0 && value < choices.Count ? choices[value] : null;
        }
    }

    // Which buttons of a toggle button group are on.
    public struct ToggleButtonGroupState
    {
        private bool[] _options;
        public int length => _options?.Length ?? 0;
        public bool this[int index] { get => _options[index]; set => _options[index] = value; }
        public static ToggleButtonGroupState CreateFromOptions(IList<bool> options) => new ToggleButtonGroupState { _options = options.ToArray() };
        public IEnumerable<int> GetActiveOptions() { for (int i = 0; i < length; i++) if (_options[i]) yield return i; }
    }

    public class ToggleButtonGroup : BaseField<ToggleButtonGroupState>
    {
        public bool isMultipleSelection { get; set; }
        public bool allowEmptySelection { get; set; }
    }

    public class ScrollView : VisualElement
    {
        private readonly VisualElement _content = new VisualElement { name = "unity-content-container" };
        public ScrollView() { HierarchyInsert(0, _content); }
        public override VisualElement contentContainer => _content;
        public Vector2 scrollOffset { get; set; }
        public void ScrollTo(VisualElement child) { }
    }

    public class TemplateContainer : VisualElement { }

    public class VisualTreeAsset : ScriptableObject
    {
        // No UXML is loaded here, so a cloned tree is an empty container.
        public TemplateContainer CloneTree() => new TemplateContainer();
        public TemplateContainer Instantiate() => CloneTree();
        public void CloneTree(VisualElement target) { }
    }

    public class PanelSettings : ScriptableObject
    {
        public RenderTexture targetTexture { get; set; }
    }

    // Sits on the object that hands the event system's input to a panel; no panel is drawn, so it only marks it.
    public sealed class PanelEventHandler : UnityEngine.EventSystems.UIBehaviour { }

    // A document's root is empty unless code builds it (no UXML asset is loaded).
    public sealed class UIDocument : MonoBehaviour
    {
        private VisualElement _root;
        public VisualTreeAsset visualTreeAsset { get; set; }
        public PanelSettings panelSettings { get; set; }
        public float sortingOrder { get; set; }
        public VisualElement rootVisualElement => _root ??= new TemplateContainer { name = gameObject.name + "-container" };
    }
}
