// Stand-in for the Unity.Mathematics package: float3, quaternion and the math functions that the
// scripts call, with real math.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3 : IEquatable<float3>
    {
        public float x, y, z;
        public static readonly float3 zero = default;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float3(float v) { x = y = z = v; }

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator *(float3 a, float s) => new float3(a.x * s, a.y * s, a.z * s);
        public static float3 operator *(float s, float3 a) => a * s;
        public static float3 operator /(float3 a, float s) => new float3(a.x / s, a.y / s, a.z / s);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);

        public static implicit operator float3(float v) => new float3(v);
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);

        public bool Equals(float3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is float3 f && Equals(f);
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }

    [Serializable]
    public struct quaternion : IEquatable<quaternion>
    {
        public float4 value;
        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }

        // Rotation by Euler angles in radians, applied in Unity's default order (z, then x, then y).
        public static quaternion Euler(float3 xyz)
        {
            float3 h = xyz * 0.5f;
            float sx = (float)Math.Sin(h.x), cx = (float)Math.Cos(h.x);
            float sy = (float)Math.Sin(h.y), cy = (float)Math.Cos(h.y);
            float sz = (float)Math.Sin(h.z), cz = (float)Math.Cos(h.z);
            var qx = new quaternion(sx, 0f, 0f, cx);
            var qy = new quaternion(0f, sy, 0f, cy);
            var qz = new quaternion(0f, 0f, sz, cz);
            return math.mul(qy, math.mul(qx, qz));
        }
        /// <summary>
        /// Neither Euler overload takes the RotationOrder argument that Unity.Mathematics offers
        /// with ZXY as default; only that order is built.
        /// </summary>
        public static quaternion Euler(float x, float y, float z) => Euler(new float3(x, y, z));

        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);

        public bool Equals(quaternion o) => value.Equals(o.value);
        public override bool Equals(object o) => o is quaternion q && Equals(q);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => $"quaternion({value.x}f, {value.y}f, {value.z}f, {value.w}f)";
    }

    [Serializable]
    public struct float4 : IEquatable<float4>
    {
        /// <summary>
        /// float4 has no ToString override here, so it prints as its type name instead of
        /// float4(xf, yf, zf, wf) as in Unity.Mathematics.
        /// </summary>
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public bool Equals(float4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
        public override bool Equals(object o) => o is float4 f && Equals(f);
        public override int GetHashCode() => (x, y, z, w).GetHashCode();
    }

    public static class math
    {
        public const float PI = 3.14159265358979f;
        public static float abs(float x) => Math.Abs(x);
        public static float min(float a, float b) => a < b ? a : b;
        public static int min(int a, int b) => a < b ? a : b;
        public static float max(float a, float b) => a > b ? a : b;
        public static float clamp(float x, float a, float b) => max(a, min(b, x));
        public static float saturate(float x) => clamp(x, 0f, 1f);
        public static float lerp(float a, float b, float t) => a + t * (b - a);
        public static float3 lerp(float3 a, float3 b, float t) => a + t * (b - a);
        public static float round(float x) => (float)Math.Round(x, MidpointRounding.ToEven);
        public static float sqrt(float x) => (float)Math.Sqrt(x);
        // Remainder with the sign of x, as C's fmod.
        public static float fmod(float x, float y) => x % y;
        public static float smoothstep(float a, float b, float x)
        {
            float t = saturate((x - a) / (b - a));
            return t * t * (3f - 2f * t);
        }
        public static float radians(float degrees) => degrees * (PI / 180f);
        public static float3 radians(float3 degrees) => degrees * (PI / 180f);
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float length(float3 v) => sqrt(dot(v, v));

        // Hamilton product: the rotation b followed by a.
        public static quaternion mul(quaternion a, quaternion b)
        {
            float4 p = a.value, q = b.value;
            return new quaternion(
                p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y,
                p.w * q.y - p.x * q.z + p.y * q.w + p.z * q.x,
                p.w * q.z + p.x * q.y - p.y * q.x + p.z * q.w,
                p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
        }
    }
}
