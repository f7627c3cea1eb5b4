/*
 * Shared simulation types: the run modes, three path segments, and a playback snapshot of time,
 * speed, distance and journey totals.
 */
using UnityEngine;

namespace PhysicsSim
{
    public enum SimMode { Continuous, Single }
    public enum Segment { OA, AB, BC }

    public struct PlaybackState
    {
        public Segment ActiveSegment;
        public float   SimTime;
        public float   Velocity;
        public float   DistanceTotal;
        public float   JourneyTotalT;
        public float   JourneyTotalS;
        public bool    IsFinished;
    }
}
