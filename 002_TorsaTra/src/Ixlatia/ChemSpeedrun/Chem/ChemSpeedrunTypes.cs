/*
 * Shared chemistry constants, a text-shaping contract and notebook entry styles for the chem
 * speedrun.
 */
namespace Ixlatia.ChemSpeedrun.Chem
{
    public static class ChemConstants
    {
        public const double AvogadroNumber = 6.023e+23;
        /// <summary>
        /// TeX form of AvogadroNumber, kept by hand, so changing one constant leaves the other as
        /// it was. The doubled backslash becomes a single one at runtime.
        /// </summary>
        public const string AvogadroTex = "6.023 \\times 10^{23}";
        /// <summary>
        /// Litres per mole at STP (0 °C and 1 atm, as below); for example, 2 mol gives 44.8 L.
        /// </summary>
        public const float MolarVolumeStpLitres = 22.4f;
        public const float StpTemperatureCelsius = 0f;
        public const float StpPressureAtm = 1f;
        public const float MassToleranceGrams = 0.005f;
        public const float PercentTolerance = 0.05f;
    }
}

namespace Ixlatia.ChemSpeedrun.Localization
{
    public interface IBanglaShaper
    {
        string Shape(string logical);
    }
}

namespace Ixlatia.ChemSpeedrun.Notebook
{
    public enum EntryStyle
    {
        PhaseHeading,
        Objective,
        Body,
        Math,
        Data,
        Result,
        Conclusion,
        Reference,
        Divider,
    }
}
