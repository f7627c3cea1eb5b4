// Stand-in for the Input System package (UnityEngine.InputSystem): the devices. A keyboard and a mouse
// exist and read the stand-in's InputState (the keys and pointer that the Player delivers); there is
// no touchscreen, pen or gamepad, so their `current` is null.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;
using UnityStandIn;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus,
        NumpadMinus, NumpadPeriod, NumpadEquals, Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6,
        Numpad7, Numpad8, Numpad9, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public enum TouchPhase { None, Began, Moved, Ended, Canceled, Stationary }

    public abstract class InputDevice : InputControl
    {
        public int deviceId { get; internal set; }
        public bool added => true;
        internal InputDevice(string name) : base(name, null, null) { }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current => InputSystem.KeyboardDevice;

        private readonly KeyControl[] _keys;
        public event Action<char> onTextInput;

        internal Keyboard() : base("Keyboard")
        {
            var keys = (Key[])Enum.GetValues(typeof(Key));
            _keys = new KeyControl[keys.Length];
            foreach (var k in keys)
                if (k != Key.None) _keys[(int)k] = new KeyControl(KeyName(k), this, k, KeyCodeOf(k));
            shiftKey = new ButtonControl("shift", this, KeyCode.LeftShift, KeyCode.RightShift);
            ctrlKey = new ButtonControl("ctrl", this, KeyCode.LeftControl, KeyCode.RightControl);
            altKey = new ButtonControl("alt", this, KeyCode.LeftAlt, KeyCode.RightAlt);
            anyKey = new AnyKeyControl(this);
        }
        internal void SendText(char c) => onTextInput?.Invoke(c);

        public KeyControl this[Key key] => key == Key.None ? throw new ArgumentOutOfRangeException(nameof(key)) : _keys[(int)key];
        public ButtonControl anyKey { get; }
        public ButtonControl shiftKey { get; }
        public ButtonControl ctrlKey { get; }
        public ButtonControl altKey { get; }
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl deleteKey => this[Key.Delete];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];

        // The control name of a key in a path such as "<Keyboard>/space": the enum name, first letter lower case.
        internal static string KeyName(Key k)
        {
            var s = k.ToString();
            if (k >= Key.Digit1 && k <= Key.Digit0) return s.Substring(5);
            return char.ToLowerInvariant(s[0]) + s.Substring(1);
        }

        internal static KeyCode KeyCodeOf(Key k)
        {
            if (k >= Key.A && k <= Key.Z) return KeyCode.A + (k - Key.A);
            if (k >= Key.Digit1 && k <= Key.Digit9) return KeyCode.Alpha1 + (k - Key.Digit1);
            if (k >= Key.Numpad0 && k <= Key.Numpad9) return KeyCode.Keypad0 + (k - Key.Numpad0);
            if (k >= Key.F1 && k <= Key.F12) return KeyCode.F1 + (k - Key.F1);
            switch (k)
            {
                case Key.Space: return KeyCode.Space;
                case Key.Enter: return KeyCode.Return;
                case Key.Tab: return KeyCode.Tab;
                case Key.Backquote: return KeyCode.BackQuote;
                case Key.Quote: return KeyCode.Quote;
                case Key.Semicolon: return KeyCode.Semicolon;
                case Key.Comma: return KeyCode.Comma;
                case Key.Period: return KeyCode.Period;
                case Key.Slash: return KeyCode.Slash;
                case Key.Backslash: return KeyCode.Backslash;
                case Key.LeftBracket: return KeyCode.LeftBracket;
                case Key.RightBracket: return KeyCode.RightBracket;
                case Key.Minus: return KeyCode.Minus;
                case Key.Equals: return KeyCode.Equals;
                case Key.Digit0: return KeyCode.Alpha0;
                case Key.LeftShift: return KeyCode.LeftShift;
                case Key.RightShift: return KeyCode.RightShift;
                case Key.LeftAlt: return KeyCode.LeftAlt;
                case Key.RightAlt: return KeyCode.RightAlt;
                case Key.LeftCtrl: return KeyCode.LeftControl;
                case Key.RightCtrl: return KeyCode.RightControl;
                case Key.LeftMeta: return KeyCode.LeftWindows;
                case Key.RightMeta: return KeyCode.RightWindows;
                case Key.ContextMenu: return KeyCode.Menu;
                case Key.Escape: return KeyCode.Escape;
                case Key.LeftArrow: return KeyCode.LeftArrow;
                case Key.RightArrow: return KeyCode.RightArrow;
                case Key.UpArrow: return KeyCode.UpArrow;
                case Key.DownArrow: return KeyCode.DownArrow;
                case Key.Backspace: return KeyCode.Backspace;
                case Key.PageDown: return KeyCode.PageDown;
                case Key.PageUp: return KeyCode.PageUp;
                case Key.Home: return KeyCode.Home;
                case Key.End: return KeyCode.End;
                case Key.Insert: return KeyCode.Insert;
                case Key.Delete: return KeyCode.Delete;
                case Key.CapsLock: return KeyCode.CapsLock;
                case Key.NumLock: return KeyCode.Numlock;
                case Key.PrintScreen: return KeyCode.Print;
                case Key.ScrollLock: return KeyCode.ScrollLock;
                case Key.Pause: return KeyCode.Pause;
                case Key.NumpadEnter: return KeyCode.KeypadEnter;
                case Key.NumpadDivide: return KeyCode.KeypadDivide;
                case Key.NumpadMultiply: return KeyCode.KeypadMultiply;
                case Key.NumpadPlus: return KeyCode.KeypadPlus;
                case Key.NumpadMinus: return KeyCode.KeypadMinus;
                case Key.NumpadPeriod: return KeyCode.KeypadPeriod;
                case Key.NumpadEquals: return KeyCode.KeypadEquals;
                default: return KeyCode.None;
            }
        }

        private sealed class AnyKeyControl : ButtonControl
        {
            public AnyKeyControl(Keyboard kb) : base("anyKey", kb) { }
            internal override bool Held => Has(InputState.Held);
            internal override bool Down => Has(InputState.Down);
            internal override bool Released => Has(InputState.Up);
            private static bool Has(HashSet<KeyCode> set) { foreach (var k in set) if (k < KeyCode.Mouse0) return true; return false; }
        }
    }

    public class Pointer : InputDevice
    {
        public static Pointer current => InputSystem.MouseDevice;
        internal Pointer(string name) : base(name)
        {
            position = new Vector2Control("position", this, () => InputState.PointerPosition);
            delta = new Vector2Control("delta", this, () => (Vector2)InputState.PointerDelta);
        }
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public ButtonControl press { get; protected set; }
    }

    public class Mouse : Pointer
    {
        public static new Mouse current => InputSystem.MouseDevice;
        internal Mouse() : base("Mouse")
        {
            leftButton = new ButtonControl("leftButton", this, KeyCode.Mouse0);
            rightButton = new ButtonControl("rightButton", this, KeyCode.Mouse1);
            middleButton = new ButtonControl("middleButton", this, KeyCode.Mouse2);
            press = new ButtonControl("press", this, KeyCode.Mouse0);
            scroll = new Vector2Control("scroll", this, () => Vector2.zero);
        }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control scroll { get; }
    }

    public class Touchscreen : Pointer
    {
        public static new Touchscreen current => null;
        private Touchscreen() : base("Touchscreen") { }
        public TouchControl primaryTouch { get; }
        public ReadOnlyArray<TouchControl> touches { get; }
    }

    public class Pen : Pointer
    {
        public static new Pen current => null;
        private Pen() : base("Pen") { }
        public ButtonControl tip { get; }
    }

    public class InputSettings : ScriptableObject
    {
        public enum UpdateMode { ProcessEventsInDynamicUpdate = 1, ProcessEventsInFixedUpdate, ProcessEventsManually }
        public UpdateMode updateMode { get; set; } = UpdateMode.ProcessEventsInDynamicUpdate;
    }

    public static class InputSystem
    {
        private static InputSettings _settings;
        internal static readonly List<InputAction> EnabledActions = new List<InputAction>();

        internal static readonly Keyboard KeyboardDevice = new Keyboard { deviceId = 1 };
        internal static readonly Mouse MouseDevice = new Mouse { deviceId = 2 };

        static InputSystem()
        {
            Engine.FrameTickers.Add(Tick);
            Engine.ResetHooks += () => { EnabledActions.Clear(); _settings = null; };
        }

        public static InputSettings settings
        {
            get => _settings != null ? _settings : _settings = ScriptableObject.CreateInstance<InputSettings>();
            set => _settings = value;
        }

        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(new InputDevice[] { KeyboardDevice, MouseDevice });

        // Every control of the existing devices whose path matches, e.g. "<Keyboard>/space" or "<Pointer>/press".
        public static InputControlList<InputControl> FindControls(string path)
        {
            var list = new InputControlList<InputControl>();
            foreach (var device in devices)
                foreach (var c in device.AllControls())
                    if (InputControlPath.Matches(path, c)) list.Add(c);
            return list;
        }

        // Once a frame: fires the enabled actions' callbacks from the keys and buttons that went down or up.
        private static void Tick()
        {
            foreach (var a in EnabledActions.ToArray()) a.Update();
        }
    }

    public static class InputControlPath
    {
        // Matches a path of the form "<Layout>/control[/control]" or "/Device/control" against a control.
        public static bool Matches(string expected, InputControl control)
        {
            if (string.IsNullOrEmpty(expected) || control == null) return false;
            var parts = expected.Split('/');
            int i = parts[0].Length == 0 ? 1 : 0;
            if (i >= parts.Length) return false;
            var names = new List<InputControl>();
            for (var c = control; c != null; c = c.parent) names.Insert(0, c);
            if (names.Count != parts.Length - i) return false;
            for (int n = 0; n < names.Count; n++, i++)
            {
                var p = parts[i];
                bool ok = p.StartsWith("<") && p.EndsWith(">")
                    ? names[n].IsOfLayout(p.Substring(1, p.Length - 2))
                    : p == "*" || string.Equals(p, names[n].name, StringComparison.OrdinalIgnoreCase);
                if (!ok) return false;
            }
            return true;
        }
    }

    public struct InputControlList<TControl> : IDisposable, IEnumerable<TControl> where TControl : InputControl
    {
        private List<TControl> _items;
        public int Count => _items?.Count ?? 0;
        public TControl this[int index] => _items[index];
        public void Add(TControl item) { (_items ??= new List<TControl>()).Add(item); }
        public void Dispose() { _items = null; }
        public IEnumerator<TControl> GetEnumerator() => (_items ?? new List<TControl>()).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] _array;
        public ReadOnlyArray(TValue[] array) { _array = array; }
        public int Count => _array?.Length ?? 0;
        public TValue this[int index] => _array[index];
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(_array ?? new TValue[0])).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
