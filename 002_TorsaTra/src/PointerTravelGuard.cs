using UnityEngine;
using UnityEngine.InputSystem;

/// The menu grids sit inside scroll views, so a tap on a card starts as a draggable touch.
/// This guard records where the pointer was pressed and released, so click handlers can tell
/// a tap from a scroll.
public static class PointerTravelGuard
{
    static InputAction _press;
    static Vector2 _pressPosition;
    static Vector2 _releaseDelta;

    // Frame of the last pointer release; a release delta is only reported on that frame or the next.
    static int _releaseFrame = -2;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Enable()
    {
        // Disposes an action left from an earlier call so the callbacks don't fire twice.
        _press?.Dispose();

        // Observes the pointer's press and release directly through the Input System.
        _press = new InputAction("PointerTravelGuard.Press", InputActionType.Button, binding: "<Pointer>/press");
        _press.started += OnPressStarted;
        // For a button action, canceled fires when the pointer is released.
        _press.canceled += OnPressCanceled;
        _press.Enable();

        // -2 keeps frame 0 more than one frame away, so nothing is reported before the first
        // release.
        _releaseFrame = -2;
        _vetoFrame = -2;
    }

    public static bool TryGetReleaseDelta(out Vector2 delta)
    {
        delta = _releaseDelta;
        // Example: a release on frame 100 reports on frames 100 and 101, and no longer from frame
        // 102.
        return Time.frameCount - _releaseFrame <= 1;
    }

    /// Marks clicks on the current frame to be ignored.
    public static void VetoClick() => _vetoFrame = Time.frameCount;

    /// <summary>
    /// A veto lasts only for the frame it was set on.
    /// </summary>
    public static bool ShouldIgnoreClick() => _vetoFrame == Time.frameCount;

    static int _vetoFrame = -2;

    static void OnPressStarted(InputAction.CallbackContext context) =>
        _pressPosition = PositionOf(context);

    static void OnPressCanceled(InputAction.CallbackContext context)
    {
        _releaseDelta = PositionOf(context) - _pressPosition;
        _releaseFrame = Time.frameCount;
    }

    static Vector2 PositionOf(InputAction.CallbackContext context)
    {
        // A press from a non-pointer device records zero.
        if (!(context.control.device is Pointer pointer)) return Vector2.zero;
        return pointer.position.ReadValue();
    }
}
