// Stand-in for UnityEngine (input module): the legacy Input class and KeyCode. No device: only the keys
// and pointer that the Player delivers.
using System;
using UnityStandIn;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32, Quote = 39, Comma = 44, Minus = 45,
        Period = 46, Slash = 47, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightWindows = 312, LeftWindows = 311, Print = 316, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => InputState.Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => InputState.Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => InputState.Up.Contains(key);
        public static bool GetKey(string name) => TryKey(name, out var k) && GetKey(k);
        public static bool GetKeyDown(string name) => TryKey(name, out var k) && GetKeyDown(k);
        public static bool GetKeyUp(string name) => TryKey(name, out var k) && GetKeyUp(k);
        private static bool TryKey(string name, out KeyCode key) => Enum.TryParse(name.Replace(" ", ""), true, out key);

        public static bool anyKey => InputState.Held.Count > 0;
        public static bool anyKeyDown => InputState.Down.Count > 0;
        public static string inputString => "";
        public static Vector3 mousePosition => InputState.PointerPosition;
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool mousePresent => true;
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        // The mouse axes: the pointer's move since the last frame, at Unity's default sensitivity (0.1 a pixel).
        public static float GetAxis(string axisName) => axisName == "Mouse X" ? (InputState.PointerPosition.x - InputState.LastPointer.x) * 0.1f
            : axisName == "Mouse Y" ? (InputState.PointerPosition.y - InputState.LastPointer.y) * 0.1f : 0f;
        public static float GetAxisRaw(string axisName) => 0f;
        public static bool GetButton(string buttonName) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static bool GetButtonUp(string buttonName) => false;
        public static int touchCount => 0;
        public static bool touchSupported => false;
        public static bool multiTouchEnabled { get; set; } = true;
        public static Touch[] touches => new Touch[0];
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public Vector2 rawPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }
}
