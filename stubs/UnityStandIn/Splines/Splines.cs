// Stand-in for the Splines package (UnityEngine.Splines): splines of cubic Bezier curves between knots,
// evaluated with real curve math at a normalized distance along the spline; SplineContainer (world
// space through its transform) and SplineAnimate (moves its object along the spline over player-loop time).
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    [Serializable]
    public struct BezierKnot
    {
        public float3 Position;
        public float3 TangentIn;
        public float3 TangentOut;
        public quaternion Rotation;

        public BezierKnot(float3 position) : this(position, float3.zero, float3.zero, quaternion.identity) { }
        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut, quaternion rotation)
        {
            Position = position; TangentIn = tangentIn; TangentOut = tangentOut; Rotation = rotation;
        }
    }

    [Serializable]
    public class Spline
    {
        private const int Samples = 32;
        [SerializeField] private List<BezierKnot> m_Knots = new List<BezierKnot>();
        [SerializeField] private bool m_Closed;

        public int Count => m_Knots.Count;
        public bool Closed { get => m_Closed; set => m_Closed = value; }
        public BezierKnot this[int index] { get => m_Knots[index]; set => m_Knots[index] = value; }
        public void Add(BezierKnot knot) => m_Knots.Add(knot);

        private int CurveCount => m_Knots.Count < 2 ? 0 : m_Closed ? m_Knots.Count : m_Knots.Count - 1;

        // The four control points of curve i: a knot, its out handle, the next knot's in handle, the next knot.
        private void Controls(int i, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            BezierKnot a = m_Knots[i], b = m_Knots[(i + 1) % m_Knots.Count];
            p0 = a.Position;
            p1 = (Vector3)a.Position + (Quaternion)a.Rotation * (Vector3)a.TangentOut;
            p2 = (Vector3)b.Position + (Quaternion)b.Rotation * (Vector3)b.TangentIn;
            p3 = b.Position;
        }
        private Vector3 CurvePosition(int i, float t)
        {
            Controls(i, out var p0, out var p1, out var p2, out var p3);
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }
        private Vector3 CurveTangent(int i, float t)
        {
            Controls(i, out var p0, out var p1, out var p2, out var p3);
            float u = 1f - t;
            return 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
        }
        private float CurveLength(int i)
        {
            float len = 0f;
            Vector3 prev = CurvePosition(i, 0f);
            for (int s = 1; s <= Samples; s++) { var p = CurvePosition(i, s / (float)Samples); len += Vector3.Distance(prev, p); prev = p; }
            return len;
        }

        /// <summary>
        /// Summed afresh on each call, and Locate calls it for every evaluation, whereas Unity's
        /// Spline caches its length until the knots change.
        /// </summary>
        public float GetLength()
        {
            float len = 0f;
            for (int i = 0; i < CurveCount; i++) len += CurveLength(i);
            return len;
        }

        // The curve and its own parameter at a normalized distance t (0..1) along the whole spline.
        private int Locate(float t, out float curveT)
        {
            int n = CurveCount;
            float target = Mathf.Clamp01(t) * GetLength();
            for (int i = 0; i < n; i++)
            {
                Vector3 prev = CurvePosition(i, 0f);
                for (int s = 1; s <= Samples; s++)
                {
                    var p = CurvePosition(i, s / (float)Samples);
                    float d = Vector3.Distance(prev, p);
                    if (target <= d || (i == n - 1 && s == Samples))
                    {
                        curveT = Mathf.Clamp01((s - 1 + (d > 0f ? Mathf.Min(target / d, 1f) : 0f)) / Samples);
                        return i;
                    }
                    target -= d;
                    prev = p;
                }
            }
            curveT = 0f;
            return 0;
        }

        internal Vector3 LocalPosition(float t)
        {
            if (m_Knots.Count == 0) return Vector3.zero;
            if (CurveCount == 0) return m_Knots[0].Position;
            int i = Locate(t, out float u);
            return CurvePosition(i, u);
        }
        internal Vector3 LocalTangent(float t)
        {
            if (CurveCount == 0) return Vector3.zero;
            int i = Locate(t, out float u);
            return CurveTangent(i, u);
        }
        // The knots' up directions turned between the two knots of the curve.
        internal Vector3 LocalUp(float t)
        {
            if (m_Knots.Count == 0) return Vector3.up;
            if (CurveCount == 0) return (Quaternion)m_Knots[0].Rotation * Vector3.up;
            int i = Locate(t, out float u);
            Quaternion a = m_Knots[i].Rotation, b = m_Knots[(i + 1) % m_Knots.Count].Rotation;
            return Quaternion.Slerp(a, b, u) * Vector3.up;
        }
    }

    public class SplineContainer : MonoBehaviour
    {
        [SerializeField] private Spline m_Spline = new Spline();
        public Spline Spline { get => m_Spline; set => m_Spline = value; }

        public float3 EvaluatePosition(float t) => transform.TransformPoint(m_Spline.LocalPosition(t));
        public float3 EvaluateTangent(float t) => transform.TransformVector(m_Spline.LocalTangent(t));
        public float3 EvaluateUpVector(float t) => transform.TransformDirection(m_Spline.LocalUp(t));

        // The length in world space: the spline's points taken through the transform.
        public float CalculateLength()
        {
            const int steps = 256;
            float len = 0f;
            Vector3 prev = EvaluatePosition(0f);
            for (int i = 1; i <= steps; i++) { Vector3 p = EvaluatePosition(i / (float)steps); len += Vector3.Distance(prev, p); prev = p; }
            return len;
        }
    }

    // Moves its object along a container's spline: one pass takes Duration seconds, then it loops.
    public class SplineAnimate : MonoBehaviour
    {
        /// <summary>
        /// Unity's SplineAnimate also has loop mode, easing, alignment and speed-based settings;
        /// here NormalizedTime always wraps, and Apply turns the object along the tangent whenever
        /// that tangent is not near zero.
        /// </summary>
        [SerializeField] private SplineContainer m_Target;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_Duration = 1f;
        [SerializeField] private float m_StartOffset;
        private float m_ElapsedTime;
        private bool m_Playing;

        public SplineContainer Container { get => m_Target; set => m_Target = value; }
        public bool PlayOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public float Duration { get => m_Duration; set => m_Duration = Mathf.Max(0f, value); }
        public float StartOffset { get => m_StartOffset; set => m_StartOffset = Mathf.Clamp01(value); }
        public float ElapsedTime { get => m_ElapsedTime; set { m_ElapsedTime = value; Apply(); } }
        public bool IsPlaying => m_Playing;
        public float NormalizedTime
        {
            get => m_Duration > 0f ? Mathf.Repeat(m_ElapsedTime / m_Duration + m_StartOffset, 1f) : 0f;
            set => ElapsedTime = m_Duration * value;
        }

        public void Play() => m_Playing = true;
        public void Pause() => m_Playing = false;
        public void Restart(bool autoplay) { m_ElapsedTime = 0f; m_Playing = autoplay; Apply(); }

        /// <summary>
        /// Unity's SplineAnimate calls Restart(PlayOnAwake) in Start, which puts the object at its
        /// start point at once; here only the playing flag is set, so the object first moves on the
        /// next Update, or, with PlayOnAwake off, not until ElapsedTime or NormalizedTime is set or
        /// Restart is called.
        /// </summary>
        private void Start() { if (m_PlayOnAwake) Play(); }
        private void Update()
        {
            if (!m_Playing) return;
            m_ElapsedTime += Time.deltaTime;
            Apply();
        }
        private void Apply()
        {
            if (m_Target == null || m_Target.Spline.Count == 0) return;
            float t = NormalizedTime;
            transform.position = m_Target.EvaluatePosition(t);
            Vector3 forward = m_Target.EvaluateTangent(t);
            if (forward.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(forward, m_Target.EvaluateUpVector(t));
        }
    }
}

namespace Unity.Splines
{
    // Nothing of this namespace is called; a script names it in a using directive.
    internal static class NamespaceMarker { }
}
