/*
 * Enums for chemistry bond-property stations, test samples, reaction heat type and stoichiometry
 * phases. ReactionType.None is 0, which makes Endothermic 1 here.
 */
namespace WellaLio.Chemistry
{
    public enum BondPropertyStation { Thermal, Solubility, Conductivity, Crystal }

    public enum ConductivitySample
    {
        SodiumChlorideSolution,
        SugarSolution,
        CalciumChlorideSolution,
        HydrochloricAcidSolution,
    }

    public enum CrystalSample { SodiumChloride, Sugar }

    public enum ReactionType { None, Endothermic, Exothermic }

    public enum SolubilitySample { SodiumChloride, Methanol, Methane, Glucose }
}

namespace WellaLio.Chemistry.ChapterSix
{
    public enum StoichiometryPhase { Balancing, LimitingReactant, PercentYield }
}
