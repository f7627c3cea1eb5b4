namespace Ixlatia.ChemSpeedrun.Localization
{
    // Identity shaper: returns the text unchanged.
    public sealed class PassthroughShaper : IBanglaShaper
    {
        /// <summary>
        /// Returns the logical string itself, so the shaped output is the same reference as the
        /// input.
        /// </summary>
        public string Shape(string logical) => logical;
    }
}
