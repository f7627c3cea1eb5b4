// Stand-in for the Input System package (UnityEngine.InputSystem.EnhancedTouch). No touchscreen exists
// here, so there are never active touches.
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class EnhancedTouchSupport
    {
        public static bool enabled { get; private set; }
        public static void Enable() => enabled = true;
        public static void Disable() => enabled = false;
    }

    public struct Touch
    {
        /// <summary>
        /// Empty even while EnhancedTouchSupport is not enabled, where the Input System throws
        /// InvalidOperationException on this call.
        /// </summary>
        public static ReadOnlyArray<Touch> activeTouches => new ReadOnlyArray<Touch>(new Touch[0]);
        public int touchId { get; private set; }
        public TouchPhase phase { get; private set; }
        public Vector2 screenPosition { get; private set; }
        public Vector2 startScreenPosition { get; private set; }
        public Vector2 delta { get; private set; }
        public double time { get; private set; }
        public ReadOnlyArray<Touch> history => new ReadOnlyArray<Touch>(new Touch[0]);
        public bool isInProgress => phase == TouchPhase.Began || phase == TouchPhase.Moved || phase == TouchPhase.Stationary;
    }
}
