/*
 * Holds fixed reference data for the three motion segments in a static dictionary built once when
 * the class is first used, with Order giving the sequence OA, AB, BC. Get looks a segment up by
 * key, and the Dictionary indexer throws KeyNotFoundException for any segment missing from the
 * map.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhysicsSim
{
    /// <summary>
    /// Per-segment code/reference data — single source of truth.
    /// </summary>
    public class SegmentInfo
    {
        public Segment Segment;
        public string Code;        // "OA" | "AB" | "BC"
        public string PhaseBn;     // phase name
        /// <summary>
        /// Consecutive segments join up: each RefU equals the previous segment's RefV, 15 at both
        /// joins.
        /// </summary>
        public float RefU, RefT, RefV; // reference: initial velocity, time, final velocity

        // phase hint text (multi-line)
        public string HintBn;
    }

    public static class SegmentCatalog
    {
        private static readonly Dictionary<Segment, SegmentInfo> _map = new Dictionary<Segment, SegmentInfo>
        {
            { Segment.OA, new SegmentInfo
                {
                    Segment = Segment.OA, Code = "OA", PhaseBn = "Acceleration",
                    RefU = 0f, RefT = 6f, RefV = 15f,
                    HintBn = "Phase OA: The car starts its journey from rest\nAccording to the graph → u = 0, t = 6, v = 15"
                }
            },
            { Segment.AB, new SegmentInfo
                {
                    Segment = Segment.AB, Code = "AB", PhaseBn = "Uniform velocity",
                    RefU = 15f, RefT = 4f, RefV = 15f,
                    HintBn = "Phase AB: The car travels at a constant velocity (u = v)\nAccording to the graph → u = 15, t = 4, v = 15"
                }
            },
            { Segment.BC, new SegmentInfo
                {
                    Segment = Segment.BC, Code = "BC", PhaseBn = "Deceleration",
                    RefU = 15f, RefT = 6f, RefV = 0f,
                    HintBn = "Phase BC: The car slows down and stops\nAccording to the graph → u = 15, t = 6, v = 0"
                }
            },
        };

        /// <summary>
        /// Iterate this array rather than the dictionary, whose enumeration order is not
        /// guaranteed.
        /// </summary>
        public static readonly Segment[] Order = { Segment.OA, Segment.AB, Segment.BC };

        /// <summary>
        /// Returns the shared instance, so a field changed by one caller is seen by every later
        /// Get.
        /// </summary>
        public static SegmentInfo Get(Segment seg) => _map[seg];
    }
}
