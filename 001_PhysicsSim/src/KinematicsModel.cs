using System;
using System.Collections.Generic;

namespace PhysicsSim
{
    /// <summary>
    /// Pure, stateless helpers for the three constant‑acceleration
    /// equations. No MonoBehaviour so it can be unit‑tested in isolation.
    /// </summary>
    [Serializable]
    public struct SegmentResult
    {
        public Segment Segment;
        public float U;            // m s^-1 - initial
        public float T;            // s      - duration
        public float V;            // m s^-1 - final
        public float Acceleration; // m s^-2 - (V-U)/T
        public float Distance;     // m  -  (U+V)/2 * T
        public bool IsValid;

        /// <summary>
        /// The local time is clamped to [0, T], so times outside the segment hold at U or V instead
        /// of extrapolating.
        /// </summary>
        public float VelocityAt(float localTime)
        {
            float t = Clamp(localTime, 0f, T);
            return U + Acceleration * t;
        }

        public float DistanceAt(float localTime)
        {
            float t = Clamp(localTime, 0f, T);
            // This uses s = ut + ½at², which at t = T equals (U+V)/2·T as stored in Distance.
            return U * t + 0.5f * Acceleration * t * t;
        }

        static float Clamp(float x, float lo, float hi) => x < lo ? lo : (x > hi ? hi : x);
    }

    /// <summary>
    /// Outcome of J UI - KinematicsModel.Compute
    /// </summary>
    public struct ComputeOutcome
    {
        public bool Ok;
        public string ErrorMessage;
        public SegmentResult Result;

        public static ComputeOutcome Fail(string msg) => new ComputeOutcome { Ok = false, ErrorMessage = msg };
        public static ComputeOutcome Success(SegmentResult r) => new ComputeOutcome { Ok = true, ErrorMessage = string.Empty, Result = r };
    }

    /// <summary>
    /// owns the results of computed segments and validation rules
    /// </summary>
    public class KinematicsModel
    {
        // results stored by Segment so it doesn't have to use dictionary. O1 access
        private readonly SegmentResult?[] _results = new SegmentResult?[3];

        public SimMode Mode { get; set; }

        public bool HasResult(Segment seg) => _results[(int)seg] != null;

        public SegmentResult GetResult(Segment seg)
        {
            var r = _results[(int)seg];
            if (r == null) throw new InvalidOperationException($"Segment {seg} has not been computed yet.");
            return r.Value;
        }

        public bool TryGetResult(Segment seg, out SegmentResult result)
        {
            var r = _results[(int)seg];
            // When no result exists, out receives default with IsValid false.
            result = r ?? default;
            return r != null;
        }

        //can play logic requirements / Similation mode
        public bool CanPlay(Segment currentSegment)
        {
            if (Mode == SimMode.Single)
                return HasResult(currentSegment);
            return HasResult(Segment.OA); // step mode - journey replay from start
        }

        /// <summary>
        /// total distance (m) from current results.
        ///  - used by the ui box
        /// </summary>
        public float TotalDistance()
        {
            float total = 0f;
            for (int i = 0; i < 3; i++)
                if (_results[i] != null) total += _results[i].Value.Distance;
            return total;
        }

        public void Reset()
        {
            for (int i = 0; i < 3; i++) _results[i] = null;
        }

        /// <summary>
        /// computes a result for a single segment and validates continuity
        /// </summary>
        public ComputeOutcome Compute(Segment seg, float u, float t, float v)
        {
            // validation 
            if (float.IsNaN(u) || float.IsNaN(t) || float.IsNaN(v))
                return ComputeOutcome.Fail("Please fill in all three fields: U, t, and V");
            if (t <= 0f)
                return ComputeOutcome.Fail("Time (t) must be > 0");
            if (u < 0f || v < 0f)
                return ComputeOutcome.Fail("Velocity cannot be negative");

            // step mode continuity check
            if (Mode == SimMode.Continuous)
            {
                int idx = idx_of(seg);
                // In step mode every earlier segment must already be computed; for example, BC
                // needs both OA and AB.
                for (int j = 0; j < idx; j++)
                {
                    if (!_results[j].HasValue)
                        return ComputeOutcome.Fail(
                            $"Before {((Segment)j)} Apply the step values, then..." + seg + "।");

                }
                if (idx > 0)
                {
                    float prev = _results[idx - 1].Value.V;
                    // The 1e-3 tolerance allows for float rounding when the previous V is typed
                    // back in, so 12.0004 matches 12.
                    if (Math.Abs(prev - u) > 1e-3f)
                        return ComputeOutcome.Fail(
                            $"Continuation: {seg} Initial velocity U = Previous V {((Segment)(idx - 1))}" +
                            $" final velocity ({Trim(prev)} ms<sup>-1</sup>) to be");
                }
            }

            // results computing
            float a = (v - u) / t;
            float s = (u + v) / 2f * t;
            var result = new SegmentResult { Segment = seg, U = u, T = t, V = v, Acceleration = a, Distance = s, IsValid = true };
            // The result is stored only after it passes validation, so a failed call leaves the
            // previous result in place.
            _results[idx_of(seg)] = result;
            return ComputeOutcome.Success(result);
        }

        private static int idx_of(Segment s) => (int)s;

        /// <summary>return the sequence of results to draw / play for the current mode</summary>
        public List<SegmentResult> BuildTimeline(Segment currentSegment)
        {
            var list = new List<SegmentResult>();
            if (Mode == SimMode.Single)
            {
                if (HasResult(currentSegment)) list.Add(GetResult(currentSegment));
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    // The timeline stops at the first gap, so a missing AB hides BC even if BC has
                    // a result.
                    if (_results[i] == null) break;
                    list.Add(_results[i].Value);
                }
            }
            return list;
        }

        // formatting helper
        public static string Trim(float x)
        {
            // Values within 1e-4 of an integer are shown as integers, so 4.99999 shows as "5";
            // anything else gets at most two decimals.
            if (Math.Abs(x - Math.Round(x)) < 1e-4f)
                return ((int)Math.Round(x)).ToString();
            return x.ToString("0.##");
        }
    }
}
