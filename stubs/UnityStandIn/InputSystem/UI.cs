// Stand-in for the Input System package: UnityEngine.InputSystem.UI (the kind of pointer behind a UI
// event) and UnityEngine.InputSystem.XInput, which a script names in a using directive only.
namespace UnityEngine.InputSystem.UI
{
    public enum UIPointerType { None, MouseOrPen, Touch, Tracked }

    // The Player's pointer is a mouse.
    public class ExtendedPointerEventData : EventSystems.PointerEventData
    {
        public ExtendedPointerEventData(EventSystems.EventSystem eventSystem) : base(eventSystem) { }
        public UIPointerType pointerType = UIPointerType.MouseOrPen;
    }
}

namespace UnityEngine.InputSystem.XInput
{
    // Nothing of this namespace is called; a script names it in a using directive.
    internal static class NamespaceMarker { }
}
