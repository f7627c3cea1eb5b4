using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PhysicsSim
{
    /// <summary>
    /// drives the play‑only animation
    ///
    /// - it's just a TIMER. It knows the total simulated time (sum of segment T)
    ///   and the total distance (sum of segment Distance) for the current mode.
    /// - advances REAL time at a constant rate, mapping t in [0..totalT] onto
    ///   a linear parameter u \in [0..1], then evaluates the correct segment at
    ///   that point and emits the interpolated state each frame.
    ///
    /// Because the state is derived purely from elapsed time, play is idempotent
    /// and works identically in Single and Step modes -- which structurally
    /// prevents Step mode replaying segment‑by‑segment.
    /// </summary>
    public class PlaybackController : MonoBehaviour
    {
        // ---- timing ----
        [Header("Timing")]
        [Tooltip("Seconds of real time per second of simulated time. 1 = real time. Lower = faster playback.")]
        [Range(0.15f, 2f)] public float timeScale = 0.5f;

        /// <summary>clamp total real playback duration between these bounds (s).</summary>
        [Tooltip("Clamp total real playback duration between these bounds (s).")]
        public float minRealDuration = 3.5f;
        public float maxRealDuration = 12f;

        // ---- events ----
        public event Action<PlaybackState> OnTick;          // every frame while playing
        public event Action OnPlaybackStarted;
        public event Action<PlaybackState> OnPlaybackFinished;

        public bool IsPlaying { get; private set; }

        private Coroutine _routine;

        // ------------------------------------------------------------------
        // public API
        // ------------------------------------------------------------------

        /// <summary>play the final results</summary>
        public void Play(List<SegmentResult> timeline)
        {
            // A Play call made while already playing is ignored, so call Stop first to restart.
            if (IsPlaying) return;
            if (timeline == null || timeline.Count == 0) return;
            _routine = StartCoroutine(RunTimeline(timeline));
        }

        public void Stop()
        {
            if (_routine != null) StopCoroutine(_routine);
            _routine = null;
            IsPlaying = false;
        }

        // ------------------------------------------------------------------
        // coroutine
        // ------------------------------------------------------------------
        IEnumerator RunTimeline(List<SegmentResult> timeline)
        {
            IsPlaying = true;
            int n = timeline.Count;

            // Precompute cumulative start times / distances.
            float[] tStart = new float[n];
            float[] sStart = new float[n];
            float totalT = 0f, totalS = 0f;
            for (int i = 0; i < n; i++)
            {
                // Start offsets are cumulative; for example, segments with T = 4, 6 and 3 start at
                // 0, 4 and 10 with a total of 13.
                tStart[i] = totalT;
                sStart[i] = totalS;
                totalT += timeline[i].T;
                totalS += timeline[i].Distance;
            }

            // For example, totalT = 13 at scale 0.5 gives 6.5 s; 40 s of journey would give 20 s,
            // which is capped at 12, and 4 s would give 2 s, which is raised to 3.5.
            float realDuration = Mathf.Clamp(totalT * timeScale, minRealDuration, maxRealDuration);

            OnPlaybackStarted?.Invoke();

            float elapsedReal = 0f;
            while (elapsedReal < realDuration)
            {
                elapsedReal += Time.deltaTime;
                // This is clamped because the last frame's deltaTime can overshoot realDuration.
                float u = Mathf.Clamp01(elapsedReal / realDuration);     // raw 0..1
                float simT = u * totalT;                                 // time

                var state = Evaluate(timeline, tStart, sStart, simT, totalT, totalS, false);
                OnTick?.Invoke(state);

                yield return null;
            }

            // Final settled state at the very end.
            var final = Evaluate(timeline, tStart, sStart, totalT, totalT, totalS, true);
            OnTick?.Invoke(final);
            OnPlaybackFinished?.Invoke(final);

            IsPlaying = false;
            _routine = null;
        }

        // Find the segment that owns simT and evaluate its kinematics.
        static PlaybackState Evaluate(List<SegmentResult> timeline, float[] tStart, float[] sStart,
                                      float simT, float totalT, float totalS, bool finished)
        {
            int idx = 0;
            for (int i = 0; i < timeline.Count; i++)
            {
                // This keeps the last segment whose start is at or before simT, so at a boundary
                // the later segment wins; a zero-duration segment would be passed over.
                if (simT >= tStart[i]) idx = i;
            }

            var seg = timeline[idx];
            float localT = Mathf.Clamp(simT - tStart[idx], 0f, seg.T);
            float vel = seg.VelocityAt(localT);
            float distSoFar = sStart[idx] + seg.DistanceAt(localT);

            return new PlaybackState
            {
                ActiveSegment = seg.Segment,
                SimTime = simT,
                Velocity = vel,
                DistanceTotal = distSoFar,
                JourneyTotalT = totalT,
                JourneyTotalS = totalS,
                IsFinished = finished
            };
        }
    }
}
