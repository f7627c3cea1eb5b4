// Stand-in for UnityEngine.UIElements (UI Toolkit): the controls (Label, Button, fields, sliders,
// toggles, dropdowns, scroll views) and UIDocument. Values are kept; a value change sends ChangeEvent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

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
        /// <summary>
        /// Only the string is kept and no Label child is created, so a query for a field's label
        /// element finds nothing; Unity's BaseField adds a Label element that shows this text.
        /// </summary>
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
        /// <summary>
        /// Empty body, so scrollOffset keeps its value and nothing moves, whereas Unity's ScrollTo
        /// changes scrollOffset to bring the child into view.
        /// </summary>
        public void ScrollTo(VisualElement child) { }
    }

    public class TemplateContainer : VisualElement { }

    // A view: the elements of its UXML text (a .uxml file that ships in a Resources folder), built anew on each clone.
    public class VisualTreeAsset : ScriptableObject
    {
        internal string uxml;
        public TemplateContainer CloneTree() { var container = new TemplateContainer(); CloneTree(container); return container; }
        public TemplateContainer Instantiate() => CloneTree();
        public void CloneTree(VisualElement target)
        {
            if (string.IsNullOrEmpty(uxml)) return;
            foreach (var x in XElement.Parse(uxml).Elements()) if (Build(x) is VisualElement e) target.Add(e);
        }

        // An element of the type its tag names (a plain VisualElement for one this stand-in lacks), its attributes
        // set on the properties of their names (low-value: lowValue), then its children; styles and templates are skipped.
        private static VisualElement Build(XElement x)
        {
            if (x.Name.LocalName == "Style" || x.Name.LocalName == "Template") return null;
            var type = typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements." + x.Name.LocalName);
            var e = (VisualElement)Activator.CreateInstance(type != null && typeof(VisualElement).IsAssignableFrom(type) && !type.IsAbstract ? type : typeof(VisualElement));
            foreach (var a in x.Attributes().OrderBy(a => a.Name.LocalName == "value"))
            {
                if (a.Name.LocalName == "class") { foreach (var c in a.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) e.AddToClassList(c); continue; }
                var words = a.Name.LocalName.Split('-');
                var property = e.GetType().GetProperty(words[0] + string.Concat(words.Skip(1).Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1))));
                if (property == null || !property.CanWrite) continue;
                var t = property.PropertyType;
                if (t == typeof(List<string>)) property.SetValue(e, a.Value.Split(',').Select(v => v.Trim()).ToList());
                else if (t.IsEnum) property.SetValue(e, Enum.Parse(t, a.Value, true));
                else if (t == typeof(string) || t.IsPrimitive) property.SetValue(e, Convert.ChangeType(a.Value, t, System.Globalization.CultureInfo.InvariantCulture));
            }
            foreach (var child in x.Elements()) if (Build(child) is VisualElement c) e.Add(c);
            return e;
        }
    }

    public class PanelSettings : ScriptableObject
    {
        /// <summary>
        /// Only stored: no panel is drawn, so nothing is rendered into this texture, unlike Unity,
        /// which renders the panel into it.
        /// </summary>
        public RenderTexture targetTexture { get; set; }
    }

    // Sits on the object that hands the event system's input to a panel; no panel is drawn, so it only marks it.
    public sealed class PanelEventHandler : UnityEngine.EventSystems.UIBehaviour { }

    // A document's root holds the elements of its view (visualTreeAsset, as the scene sets it); code may add more.
    public sealed class UIDocument : MonoBehaviour
    {
        [SerializeField] private VisualTreeAsset sourceAsset;
        private VisualElement _root;
        public VisualTreeAsset visualTreeAsset
        {
            get => sourceAsset;
            set { sourceAsset = value; if (_root != null) { _root.Clear(); value?.CloneTree(_root); } }
        }
        public PanelSettings panelSettings { get; set; }
        public float sortingOrder { get; set; }
        public VisualElement rootVisualElement
        {
            get
            {
                if (_root != null) return _root;
                _root = new TemplateContainer { name = gameObject.name + "-container" };
                if (sourceAsset != null) sourceAsset.CloneTree(_root);
                return _root;
            }
        }
    }
}
