// Stand-in for the Input System package (UnityEngine.InputSystem): actions and action maps. An action's
// bindings are control paths ("<Keyboard>/space", "<Pointer>/press", "<Mouse>/position"); while it is
// enabled, a ticker of the player loop fires started/performed when a bound button goes down and
// canceled when it goes up.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Turns button state into action callbacks. Enable adds the action to InputSystem's list,
    /// whose ticker calls Update. Update compares whether any bound ButtonControl is pressed
    /// against its last state, and on a change fires started then performed, or canceled, each
    /// handler run through a guard. Bound controls are resolved from the binding paths and cached
    /// until AddBinding adds one.
    /// </summary>
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public sealed class InputAction : IDisposable
    {
        private readonly List<string> _bindings = new List<string>();
        private InputControl[] _controls;
        private bool _wasPressed;
        private int _pressedFrame = -1, _releasedFrame = -1;

        /// <summary>
        /// The interactions, processors and expectedControlType arguments are ignored here, unlike
        /// in the package.
        /// </summary>
        public InputAction(string name = null, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            if (!string.IsNullOrEmpty(binding)) _bindings.Add(binding);
        }

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public bool triggered => _pressedFrame == Time.frameCount;
        public InputControl activeControl { get; private set; }
        public ReadOnlyArray<InputControl> controls => new ReadOnlyArray<InputControl>(Controls);

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void AddBinding(string path) { _bindings.Add(path); _controls = null; }

        private InputControl[] Controls
        {
            get
            {
                if (_controls != null) return _controls;
                var list = new List<InputControl>();
                foreach (var b in _bindings)
                    using (var found = InputSystem.FindControls(b)) list.AddRange(found);
                return _controls = list.ToArray();
            }
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            phase = InputActionPhase.Waiting;
            _wasPressed = Pressed(out _);
            InputSystem.EnabledActions.Add(this);
        }
        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            phase = InputActionPhase.Disabled;
            InputSystem.EnabledActions.Remove(this);
        }
        public void Dispose() { Disable(); started = null; performed = null; canceled = null; }

        /// <summary>
        /// A value type the controls cannot give yields default here (a float is turned into a
        /// bool), where the package throws InvalidOperationException.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!enabled) return default;
            foreach (var c in Controls)
            {
                var v = c.ReadValueAsObject();
                if (v is TValue t) return t;
                if (v is float f && typeof(TValue) == typeof(bool)) return (TValue)(object)(f > 0f);
            }
            return default;
        }
        public object ReadValueAsObject() => enabled ? Controls.Select(c => c.ReadValueAsObject()).FirstOrDefault(v => v != null) : null;
        public bool IsPressed() => enabled && Pressed(out _);
        public bool WasPressedThisFrame() => enabled && _pressedFrame == Time.frameCount;
        public bool WasReleasedThisFrame() => enabled && _releasedFrame == Time.frameCount;
        public bool WasPerformedThisFrame() => WasPressedThisFrame();

        /// <summary>
        /// Only ButtonControls count here, so a Value or PassThrough action bound to a control such
        /// as &lt;Mouse&gt;/position never fires, where the package fires performed as the value
        /// changes.
        /// </summary>
        private bool Pressed(out InputControl control)
        {
            foreach (var c in Controls)
                if (c is ButtonControl b && b.isPressed) { control = c; return true; }
            control = null;
            return false;
        }

        // Run by the Input System's ticker once a frame while enabled.
        internal void Update()
        {
            bool pressed = Pressed(out var control);
            if (pressed == _wasPressed) return;
            _wasPressed = pressed;
            if (pressed)
            {
                activeControl = control;
                _pressedFrame = Time.frameCount;
                phase = InputActionPhase.Started;
                Fire(started);
                phase = InputActionPhase.Performed;
                Fire(performed);
            }
            else
            {
                _releasedFrame = Time.frameCount;
                phase = InputActionPhase.Canceled;
                Fire(canceled);
                phase = InputActionPhase.Waiting;
            }
        }
        private void Fire(Action<CallbackContext> handlers)
        {
            if (handlers == null) return;
            var ctx = new CallbackContext(this, phase);
            foreach (Action<CallbackContext> h in handlers.GetInvocationList()) UnityStandIn.Engine.Guard(() => h(ctx));
        }

        public override string ToString() => (actionMap != null ? actionMap.name + "/" : "") + name;

        public struct CallbackContext
        {
            private readonly InputAction _action;
            internal CallbackContext(InputAction action, InputActionPhase phase) { _action = action; this.phase = phase; }
            public InputAction action => _action;
            public InputControl control => _action?.activeControl;
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => _action != null ? _action.ReadValue<TValue>() : default;
            public bool ReadValueAsButton() => _action != null && _action.IsPressed();
        }
    }

    public sealed class InputActionMap : IDisposable
    {
        private readonly List<InputAction> _actions = new List<InputAction>();
        public InputActionMap(string name = null) { this.name = name; }
        public string name { get; }
        public bool enabled { get; private set; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(_actions.ToArray());

        public InputAction AddAction(string name, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string groups = null, string expectedControlLayout = null)
        {
            var a = new InputAction(name, type, binding) { actionMap = this };
            _actions.Add(a);
            if (enabled) a.Enable();
            return a;
        }
        /// <summary>
        /// Only the action name is matched here; the package also accepts an id.
        /// </summary>
        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false)
        {
            var a = _actions.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (a == null && throwIfNotFound) throw new ArgumentException($"No action '{nameOrId}' in map '{name}'");
            return a;
        }
        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);
        public void Enable() { enabled = true; foreach (var a in _actions) a.Enable(); }
        public void Disable() { enabled = false; foreach (var a in _actions) a.Disable(); }
        public void Dispose() { foreach (var a in _actions) a.Dispose(); }
    }
}
