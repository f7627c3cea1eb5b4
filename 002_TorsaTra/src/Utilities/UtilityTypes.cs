/*
 * Back-button exit modes, per-object motion state for a mover, rotation directions, and a
 * rendering contract for multi-language text owners.
 */
using Unity.Mathematics;

namespace Utilities
{
    public enum BackExitMode { PopupOnly, DoubleTapQuit, DoubleTapThenPopup }

    /// <summary>
    /// Every field is either a Unity.Mathematics type or a primitive, so the struct contains only
    /// unmanaged value types.
    /// </summary>
    public struct MoverData
    {
        public float3 startPosition;
        public quaternion startRotation;
        public float3 startScale;
        public float3 randomDirection;
        public float chosenSpeed;
        public float timeProgress;
        public float amplitude;
        public int mode;
        public bool affectX;
        public bool affectY;
        public bool affectZ;
        public bool useEaseInOut;
        public bool hasCustomTarget;
        public float3 customTarget;
    }

    public enum RotatorDirection { Forward, Up, Right, Left, Down, Back, None }
}

namespace Utilities.TextRenderSystem
{
    public interface IMultiLangTextOwner
    {
        string Render(string authoredUnicode);
    }
}
