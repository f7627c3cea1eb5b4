// Stand-in for the Input System package (UnityEngine.InputSystem, .Controls): the controls of a device.
// Buttons and keys read the stand-in's InputState (held, down this frame, up this frame).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityStandIn;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Builds device control trees whose paths join names from the device down. Buttons read held,
    /// down and up keys from InputState, and a layout is matched by name or by the class names of
    /// the control's bases.
    /// </summary>
    public abstract class InputControl
    {
        internal readonly List<InputControl> children = new List<InputControl>();
        private readonly string _layout;

        internal InputControl(string name, InputControl parent, string layout)
        {
            this.name = name;
            this.parent = parent;
            _layout = layout ?? GetType().Name;
            parent?.children.Add(this);
        }

        public string name { get; }
        public InputControl parent { get; }
        public InputDevice device => this as InputDevice ?? parent?.device;
        public string path => parent == null ? "/" + name : parent.path + "/" + name;
        public string displayName => name;
        public string layout => _layout;
        public virtual object ReadValueAsObject() => null;
        public override string ToString() => path;

        internal IEnumerable<InputControl> AllControls()
        {
            yield return this;
            foreach (var c in children) foreach (var d in c.AllControls()) yield return d;
        }

        // A layout names the control's kind or one of its bases ("<Pointer>" matches a mouse, "<Button>" a key).
        internal bool IsOfLayout(string layout)
        {
            if (string.Equals(layout, _layout, StringComparison.OrdinalIgnoreCase)) return true;
            for (var t = GetType(); t != null && t != typeof(InputControl); t = t.BaseType)
            {
                var n = t.Name.EndsWith("Control") ? t.Name.Substring(0, t.Name.Length - 7) : t.Name;
                if (string.Equals(layout, n, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal InputControl(string name, InputControl parent, string layout) : base(name, parent, layout) { }
        public abstract TValue ReadValue();
        public TValue value => ReadValue();
        public override object ReadValueAsObject() => ReadValue();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal AxisControl(string name, InputControl parent, string layout) : base(name, parent, layout) { }
        /// <summary>
        /// Always 0 here, where the package reads the axis from device state.
        /// </summary>
        public override float ReadValue() => 0f;
    }

    public class ButtonControl : AxisControl
    {
        private readonly KeyCode[] _keys;
        internal ButtonControl(string name, InputControl parent, params KeyCode[] keys) : base(name, parent, "Button") { _keys = keys; }

        internal virtual bool Held => Any(InputState.Held);
        internal virtual bool Down => Any(InputState.Down);
        internal virtual bool Released => Any(InputState.Up) && !Held;
        private bool Any(HashSet<KeyCode> set) { foreach (var k in _keys) if (set.Contains(k)) return true; return false; }

        public bool isPressed => Held;
        public bool wasPressedThisFrame => Down;
        public bool wasReleasedThisFrame => Released;
        public override float ReadValue() => Held ? 1f : 0f;
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(string name, InputControl parent, Key key, KeyCode code) : base(name, parent, code) { keyCode = key; }
        public Key keyCode { get; }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        private readonly Func<Vector2> _read;
        internal Vector2Control(string name, InputControl parent, Func<Vector2> read) : base(name, parent, "Vector2") { _read = read; }
        public override Vector2 ReadValue() => _read();
    }

    /// <summary>
    /// IntegerControl, DoubleControl and TouchPhaseControl give a fixed 0 or None here, where the
    /// package reads device state.
    /// </summary>
    public class IntegerControl : InputControl<int>
    {
        internal IntegerControl(string name, InputControl parent) : base(name, parent, "Integer") { }
        public override int ReadValue() => 0;
    }

    public class DoubleControl : InputControl<double>
    {
        internal DoubleControl(string name, InputControl parent) : base(name, parent, "Double") { }
        public override double ReadValue() => 0;
    }

    public class TouchPhaseControl : InputControl<TouchPhase>
    {
        internal TouchPhaseControl(string name, InputControl parent) : base(name, parent, "TouchPhase") { }
        public override TouchPhase ReadValue() => TouchPhase.None;
    }

    // A touch of a touchscreen. No touchscreen exists here, so none is ever made.
    public class TouchControl : InputControl
    {
        private TouchControl() : base("touch", null, "Touch") { }
        public ButtonControl press { get; }
        public Vector2Control position { get; }
        public Vector2Control startPosition { get; }
        public Vector2Control delta { get; }
        public IntegerControl touchId { get; }
        public DoubleControl startTime { get; }
        public TouchPhaseControl phase { get; }
        public bool isInProgress => false;
    }
}
