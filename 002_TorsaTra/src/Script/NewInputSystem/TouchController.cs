/*
 * Declares the touch and mouse input actions in code. There are two maps: Touch, which reads the
 * positions and press states of the first two touches, and Mouse, which reads pointer movement,
 * vertical scroll and both buttons. The constructor must add every action before the TouchActions
 * and MouseActions wrappers are made. Those wrappers hold only their map and look each action up
 * by name on access. Enable, Disable and Dispose always act on both maps together.
 */
using System;
using UnityEngine.InputSystem;

/// <summary>
/// The camera and drawing controls' input actions, in the form the Input System generates a C# class from an
/// actions asset: a Touch map (two fingers' positions and contacts) and a Mouse map (rotate, zoom and the two
/// buttons).
/// </summary>
public class TouchController : IDisposable
{
    private readonly InputActionMap _touch = new InputActionMap("Touch");
    private readonly InputActionMap _mouse = new InputActionMap("Mouse");

    public TouchController()
    {
        // touch0 and touch1 are the first and second active touches, which lets two-finger
        // gestures read both fingers.
        _touch.AddAction("PrimaryFingerPosition", InputActionType.Value, "<Touchscreen>/touch0/position");
        _touch.AddAction("SecondaryFingerPosition", InputActionType.Value, "<Touchscreen>/touch1/position");
        _touch.AddAction("PrimaryTouchContact", InputActionType.Button, "<Touchscreen>/touch0/press");
        _touch.AddAction("SecondaryTouchContact", InputActionType.Button, "<Touchscreen>/touch1/press");
        _mouse.AddAction("Rotate", InputActionType.Value, "<Mouse>/delta");
        // Only the vertical scroll axis is bound, so Zoom yields a single float.
        _mouse.AddAction("Zoom", InputActionType.Value, "<Mouse>/scroll/y");
        _mouse.AddAction("MouseTouchContact", InputActionType.Button, "<Mouse>/leftButton");
        _mouse.AddAction("SecodaryMouseButton", InputActionType.Button, "<Mouse>/rightButton");
        Touch = new TouchActions(_touch);
        Mouse = new MouseActions(_mouse);
    }

    public TouchActions Touch { get; }
    public MouseActions Mouse { get; }

    /// <summary>
    /// Actions report nothing until their map is enabled.
    /// </summary>
    public void Enable() { _touch.Enable(); _mouse.Enable(); }
    public void Disable() { _touch.Disable(); _mouse.Disable(); }
    public void Dispose() { _touch.Dispose(); _mouse.Dispose(); }

    public readonly struct TouchActions
    {
        private readonly InputActionMap _map;
        public TouchActions(InputActionMap map) { _map = map; }
        /// <summary>
        /// Each lookup must match the name given to AddAction exactly; a name with no match throws.
        /// </summary>
        public InputAction PrimaryFingerPosition => _map["PrimaryFingerPosition"];
        public InputAction SecondaryFingerPosition => _map["SecondaryFingerPosition"];
        public InputAction PrimaryTouchContact => _map["PrimaryTouchContact"];
        public InputAction SecondaryTouchContact => _map["SecondaryTouchContact"];
    }

    public readonly struct MouseActions
    {
        private readonly InputActionMap _map;
        public MouseActions(InputActionMap map) { _map = map; }
        public InputAction Rotate => _map["Rotate"];
        public InputAction Zoom => _map["Zoom"];
        public InputAction MouseTouchContact => _map["MouseTouchContact"];
        public InputAction SecodaryMouseButton => _map["SecodaryMouseButton"];
    }
}
