// Not Unity's: the input that the Player delivers, as the stand-in's Input and Input System read it.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandIn
{
    public static class InputState
    {
        private static readonly HashSet<KeyCode> Queued = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        /// <summary>The pointer's position in screen pixels.</summary>
        public static Vector3 PointerPosition;
        /// <summary>Where the pointer was at the end of the last frame: the mouse axes read the move since.</summary>
        public static Vector3 LastPointer;

        /// <summary>Keys (a mouse button in a drag) that stay held from frame to frame until released.</summary>
        private static readonly HashSet<KeyCode> Holding = new HashSet<KeyCode>(), Released = new HashSet<KeyCode>();
        public static void Hold(KeyCode key) => Holding.Add(key);
        public static void Release(KeyCode key) { if (Holding.Remove(key)) Released.Add(key); }

        internal static void Clear() { Queued.Clear(); Down.Clear(); Held.Clear(); Up.Clear(); Holding.Clear(); Released.Clear(); PointerPosition = LastPointer = Vector3.zero; }
        internal static void Press(KeyCode key) => Queued.Add(key);

        // A key given by the Player is down for one frame and up the frame after.
        internal static void BeginFrame()
        {
            Down.Clear();
            foreach (var k in Queued) { Down.Add(k); Held.Add(k); }
            Queued.Clear();
            Held.UnionWith(Holding);
            Up.UnionWith(Released);
            Released.Clear();
        }
        internal static void EndFrame()
        {
            Up.Clear();
            Up.UnionWith(Held);
            Up.ExceptWith(Holding);
            Held.Clear();
            LastPointer = PointerPosition;
        }
    }
}
