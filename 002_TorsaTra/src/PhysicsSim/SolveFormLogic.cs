using System;

namespace PhysicsSim
{
    /// <summary>
    /// One selectable problem in the 'Force' picker.
    ///
    /// Each Use* flag means 'this variable is KNOWN, here is its value'.
    /// A variable is FALSE when it is the unknown to be solved for or is not part of this
    /// expression's signature.
    /// </summary>
    [Serializable]
    public sealed class ForceProblem
    {
        public readonly string Label;
        public readonly string Formula;
        public readonly SolveMode Mode;

        public readonly float Mass;
        public readonly float InitialVelocity;
        public readonly float FinalVelocity;
        public readonly float Time;
        public readonly float Distance;

        public readonly bool UseMass;
        public readonly bool UseInitialVelocity;
        public readonly bool UseFinalVelocity;
        public readonly bool UseTime;
        public readonly bool UseDistance;

        public ForceProblem(
            string label, string formula, SolveMode mode,
            float mass, float initialVelocity, float finalVelocity, float time, float distance,
            bool useMass, bool useInitialVelocity, bool useFinalVelocity, bool useTime, bool useDistance)
        {
            Label = label;
            Formula = formula;
            Mode = mode;
            Mass = mass;
            InitialVelocity = initialVelocity;
            FinalVelocity = finalVelocity;
            Time = time;
            Distance = distance;
            UseMass = useMass;
            UseInitialVelocity = useInitialVelocity;
            UseFinalVelocity = useFinalVelocity;
            UseTime = useTime;
            UseDistance = useDistance;
        }

        /// <summary>True if this variable is KNOWN in this expression, i.e. shows a live value.</summary>
        public bool Uses(string id)
        {
            switch (id)
            {
                case ForceIds.Mass: return UseMass;
                case ForceIds.InitialVelocity: return UseInitialVelocity;
                case ForceIds.FinalVelocity: return UseFinalVelocity;
                case ForceIds.Time: return UseTime;
                case ForceIds.Distance: return UseDistance;
                default: return false;
            }
        }

        /// <summary>Canned value for a variable. Unknown ids return 0.</summary>
        public float DefaultOf(string id)
        {
            switch (id)
            {
                case ForceIds.Mass: return Mass;
                case ForceIds.InitialVelocity: return InitialVelocity;
                case ForceIds.FinalVelocity: return FinalVelocity;
                case ForceIds.Time: return Time;
                case ForceIds.Distance: return Distance;
                // Returning 0 for unknown ids matches Build, which also uses 0 for missing values.
                default: return 0f;
            }
        }

        public override string ToString() => $"{Label} ({Mode})";
    }

    /// <summary>
    /// Single source of truth for variable ids and their template tokens:
    ///   "m" (mass), "u" (initial velocity), "v" (final velocity), "t" (time), "s" (distance).
    /// </summary>
    public static class ForceIds
    {
        public const string Mass = "m";
        public const string InitialVelocity = "u";
        public const string FinalVelocity = "v";
        public const string Time = "t";
        public const string Distance = "s";

        /// <summary>
        /// The order here must match AllTokens index for index, because Build pairs them by
        /// position.
        /// </summary>
        public static readonly string[] All =
        {
            Mass, InitialVelocity, FinalVelocity, Time, Distance,
        };

        /// <summary>Template tokens, index for index with <see cref="All"/>.</summary>
        public static readonly string[] AllTokens =
        {
            "{m}", "{u}", "{v}", "{t}", "{s}",
        };

        public static string UnitOf(string id)
        {
            switch (id)
            {
                // Units include a leading space so they can be appended straight after a formatted
                // number.
                case Mass: return " kg";
                case InitialVelocity:
                case FinalVelocity: return " m/s";
                case Time: return " s";
                case Distance: return " m";
                default: return string.Empty;
            }
        }
    }
}
