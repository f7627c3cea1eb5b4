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
        /// <summary>Where the pointer was at the end of the last frame: the mouse axes read the movement since.</summary>
        internal static Vector3 LastPointerPosition;
        /// <summary>The pointer put at a place with no movement, as a mouse already resting there.</summary>
        public static void Place(Vector3 position) => PointerPosition = LastPointerPosition = position;
        /// <summary>The UI object the Player put the pointer over: what the event system's raycast finds there.</summary>
        public static GameObject PointerOver;

        /// <summary>Keys (a mouse button in a drag) that stay held from frame to frame until released.</summary>
        private static readonly HashSet<KeyCode> Holding = new HashSet<KeyCode>(), Released = new HashSet<KeyCode>();
        public static void Hold(KeyCode key) => Holding.Add(key);
        public static void Release(KeyCode key) { if (Holding.Remove(key)) Released.Add(key); }

        internal static void Clear() { Queued.Clear(); Down.Clear(); Held.Clear(); Up.Clear(); Holding.Clear(); Released.Clear(); PointerPosition = LastPointerPosition = Vector3.zero; PointerOver = null; }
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
            LastPointerPosition = PointerPosition;
        }
    }
}
