/*
 * String constants for a language text set, named after English physics, chemistry and biology
 * terms. Values are held exactly as written and nothing here converts them, so an edit must keep
 * the same character form as the neighbouring entries.
 */
namespace Utilities.Localization.LanguageTexts
{
    /// <summary>
    /// A static class of consts: the values are compiled into each caller, and there is no lookup
    /// by key at runtime.
    /// </summary>
    public static class BNScientificStrings
    {
        public const string Constant = "aªæeK";
        public const string Force = "ej";
        public const string NetForce = "bwU ej";
        public const string Mass = "fi";
        public const string Weight = "bwZ mg";
        public const string Velocity = "†eM";
        public const string Speed = "ZxªZ¡";
        public const string Acceleration = "Z¡iY";
        public const string PredictedAcceleration = "c~e©vbygvwbZ Z¡iY";
        public const string MeasuredAcceleration = "ch©‡ewÿZ Z¡iY";
        public const string Distance = "`~iZ¡";
        public const string Displacement = "¯’vbvšÍiY";
        /// <summary>
        /// TimeLabel below repeats this value as a separate constant; editing one doesn't update
        /// the other.
        /// </summary>
        public const string Time = "mgq";
        public const string Work = "KvR";
        public const string Energy = "kw³";
        public const string Power = "ÿgZv";
        public const string Momentum = "fi‡eM";
        public const string Impulse = "Bw¤újv";
        public const string FrictionForce = "Nl©Y ej";
        public const string NormalReaction = "mv‡g¨vR e¨wZKv ej";
        public const string Gravity = "gvnvK¬kY";
        public const string GravitationalField = "gvnvK¬kYxq †ÿÎ";
        public const string Radius = "e¨vmva©";
        public const string Pressure = "Pvc";
        public const string Density = "GwïZv";
        public const string Buoyancy = "v‡¯ívVb ej";
        public const string Viscosity = "mïivZv";
        public const string Charge = "Avavb";
        public const string Current = "we`y¨r cÖevn";
        /// <summary>
        /// Voltage and PotentialDifference are distinct strings, so choosing one over the other
        /// changes the label shown.
        /// </summary>
        public const string Voltage = "wefe cv_©K¨";
        public const string Resistance = "we‡ivagvZ";
        public const string Resistivity = "we‡ivagvZxqZv";
        public const string Conductivity = "cwievnZv";
        public const string ElectricField = "we`y¨r †ÿÎ";
        public const string PotentialDifference = "wefvM cv_©K¨ cv_©K¨";
        public const string OhmsLaw = "Ih‡gi myÎ";
        public const string PowerFormula = "kw³ myÎ";
        public const string Capacitance = "aviKZ¡";
        public const string MagneticField = "Pv¤¢K †ÿÎ";
        public const string Magnet = "Pv¤¢K";
        public const string Electromagnet = "we`y¨r Pv¤¢K";
        public const string Temperature = "ZvcgvÎv";
        public const string Heat = "Zvc";
        public const string SpecificHeat = "we‡køl Zvc";
        public const string Wave = "ZvI";
        public const string Frequency = "weAvKZ";
        public const string Wavelength = "Zv‡Ii `~iZ¡";
        public const string Amplitude = "A¤cwjU¨yW";
        public const string Reflection = "cÖwZebwb";
        public const string Refraction = "cv_©K¨ cÖwZebwb";
        public const string Lens = "j¨vbm";
        public const string Mirror = "AvBbv";
        /// <summary>
        /// AtomChem repeats this value independently, so both must be edited together to stay
        /// identical.
        /// </summary>
        public const string Atom = "civgvYz";
        public const string Electron = "B‡j‡±ªvY";
        public const string Proton = "cÖ‡UvY";
        public const string Neutron = "wbD‡Uªvb";
        public const string Radioactivity = "†iwW‡IwewjwU";
        public const string NuclearEnergy = "cvigvYwe`y¨r kw³";
        public const string Element = "†gŠj";
        public const string Compound = "‡hŠM";
        public const string Molecule = "Aby";
        public const string AtomChem = "civgvYz";
        public const string Acid = "A¤ø";
        public const string Base = "ÿvi";
        public const string Salt = "jeb";
        public const string Reaction = "ivmvqwbK cÖwµqv";
        public const string Catalyst = "Z¡ivK";
        /// <summary>
        /// The value starts with the Latin text pH, followed by characters in the set's own form.
        /// </summary>
        public const string PH = "pH gv‡b";
        public const string Cell = "†Kvl";
        public const string Tissue = "wUmy";
        public const string Organ = "A½";
        public const string OrganSystem = "A½Zš¿";
        /// <summary>
        /// DNA and RNA hold the Latin abbreviations themselves.
        /// </summary>
        public const string DNA = "DNA";
        public const string RNA = "RNA";
        public const string Photosynthesis = "mvjKms‡køkb";
        public const string Respiration = "k¦vmb";
        public const string Enzyme = "GbvB‡g";
        public const string TimeLabel = "mgq";
        /// <summary>
        /// From Result downward, the entries are generic labels such as value, unit and formula
        /// rather than physical quantities.
        /// </summary>
        public const string Result = "djvdj";
        public const string Value = "gvb";
        public const string Unit = "BDwbU";
        public const string Formula = "myÎ";
        public const string Equation = "mgxKiY";
        public const string Graph = "MÖv‡d";
        public const string Ratio = "AbycvZ";
    }
}
