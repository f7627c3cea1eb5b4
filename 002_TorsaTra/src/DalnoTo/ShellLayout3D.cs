using UnityEngine;

namespace DalnoTo
{
    /// <summary>
    /// প্রতিটা electron কক্ষপথের ভিন্ন ঢাল/দিক।
    /// শুধুই data holder — কোনো scene-object driver লাগে না।
    /// </summary>
    public static class ShellLayout3D
    {
        /// <summary>
        /// শেল ইন্ডেক্স থেকে local-rotation euler — X ঝোঁক 14° থেকে শুরু করে প্রতি শেলে 34° বাড়ে, Y প্রতি শেলে 47° "ঘূর্ণি" ভঙ্গি।
        /// </summary>
        public static Vector3 TiltEulerFor(int shellIndex, Vector3[] overrides = null)
        {
            // An override is used only when its slot exists; shorter arrays fall back to the
            // formula for the remaining shells.
            if (overrides != null && shellIndex >= 0 && shellIndex < overrides.Length)
            {
                return overrides[shellIndex];
            }

            // Shell 0 gives (14, 0, 0), shell 1 (48, 47, 0), shell 2 (82, 94, 0); negative or
            // out-of-range indices without an override still use this formula.
            float pitch = 14f + (shellIndex * 34f);
            float yaw = shellIndex * 47f;
            return new Vector3(pitch, yaw, 0f);
        }

        public static Quaternion TiltFor(int shellIndex, Vector3[] overrides = null) =>
            Quaternion.Euler(TiltEulerFor(shellIndex, overrides));

        /// <summary>decorative ring কোনো ঢাল ছাড়াই (identity rotation)।</summary>
        public static Quaternion DecorativeRingTilt() => Quaternion.identity;
    }
}
