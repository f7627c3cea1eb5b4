/*
 * Enums and one struct that select solve methods, outcomes and display flags for several physics
 * labs. Same-named enums in different namespaces, such as the two SolveMode types, are unrelated
 * types.
 */
namespace BulletLab
{
    public enum BulletMethod { Acceleration, ExtraDepth }

    public enum BulletOutcome { Blocked, Embedded, PassedThrough }
}

namespace ForceLab
{
    public enum ForceMethod { At, V2S, ST, TwoPhase }
}

namespace FrictionLab
{
    public enum FrictionMethod { Accel, Force, Mu, Mass }

    public enum GridAxis { WorldX, WorldZ }
}

namespace MomentumLab
{
    public enum Method { At, Avg, V2, Uniform }

    public enum SolveMode { P, M }
}

namespace PhysicsLab.Energy
{
    public enum EnergyProblemMode
    {
        PotentialIsNTimeKinetic,
        KineticIsNTimePotential,
    }
}

namespace PhysicsSim
{
    public struct LatexSolution
    {
        public string Values;
        public string Solution;
    }

    /// <summary>
    /// Each member is a distinct bit, and Always (31) is all five bits ORed together. Because the
    /// enum has no [Flags] attribute, a combination such as Square|Circle prints as 5 from
    /// ToString.
    /// </summary>
    public enum ShapeFlag
    {
        None = 0,
        Square = 1,
        Rect = 2,
        Circle = 4,
        Feet = 8,
        Area = 16,
        Always = 31,
    }

    public enum SolveMode { FromTime, FromRest, FromDistance }
}
