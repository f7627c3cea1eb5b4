/*
 * Global, namespace-less enums and unit strings shared across the science labs: animation, sound
 * and subject identifiers, wave and lab state lists, and SI unit symbols. Unit strings write
 * exponents as ^{n} and join products with a middle dot. Every member is a const or an enum value,
 * so the compiler copies each value into every place that uses it. Enums without explicit values
 * number from zero in declaration order.
 */
using System;
using UnityEngine;
using PhysicsSim;

public enum ShowHideAnimationType { Fade, Scale, ScaleAndFade, Slide }
public enum SlideDirection { Left, Right, Top, Bottom }

/// <summary>
/// SI unit symbols shared by all science labs.
/// </summary>
public static class ScientificUnits
{
    // ===== Base (7 SI base units) =====
    public const string Length      = "m";
    public const string Mass        = "kg";
    public const string Time        = "s";
    public const string Current     = "A";
    public const string Temperature = "K";
    public const string Amount      = "mol";
    public const string Luminous    = "cd";

    // ===== Mechanics: Linear =====
    public const string Velocity     = "m/s";
    /// <summary>
    /// Exponent braces are kept even for a single digit, so the text is m/s^{2}, not m/s^2.
    /// </summary>
    public const string Acceleration = "m/s^{2}";
    public const string Force        = "N";
    /// <summary>
    /// The dot is the U+00B7 middle dot, not an ASCII character, so any matching or splitting of
    /// these strings must use that exact character.
    /// </summary>
    public const string Momentum     = "kg·m/s";
    public const string Impulse      = "N·s";
    /// <summary>
    /// Work, Energy and Heat are separate constants with the same "J" value; editing one leaves the
    /// others unchanged.
    /// </summary>
    public const string Work         = "J";
    public const string Energy       = "J";
    public const string Power        = "W";
    public const string Pressure     = "Pa";
    public const string Density      = "kg/m^{3}";

    // ===== Mechanics: Rotational =====
    public const string Torque            = "N·m";
    public const string AngularVelocity   = "rad/s";
    public const string AngularAcceleration = "rad/s^{2}";

    // ===== Gravity & Fluids =====
    public const string GravitationalField  = "N/kg";
    public const string GravitationalConstant = "N·m^{2}/kg^{2}";
    public const string Viscosity           = "Pa·s";
    public const string SurfaceTension      = "N/m";
    public const string FlowRate            = "m^{3}/s";

    // ===== Heat =====
    public const string Heat         = "J";
    public const string SpecificHeat = "J/(kg·K)";
    public const string LatentHeat   = "J/kg";
    public const string Entropy      = "J/K";

    // ===== Electrostatics =====
    public const string Charge            = "C";
    public const string Voltage           = "V";
    /// <summary>
    /// Ω is a non-ASCII Unicode character, so any font that displays it needs that glyph.
    /// </summary>
    public const string Resistance        = "Ω";
    public const string Resistivity       = "Ω·m";
    public const string Conductivity      = "S/m";
    public const string Capacitance       = "F";
    public const string ElectricField     = "N/C";
    public const string ElectricFlux      = "N·m^{2}/C";
    public const string ElectricPower     = "W";
    public const string CoulombsConstant  = "N·m^{2}/C^{2}";

    // ===== Magnetism =====
    public const string MagneticField     = "T";
    public const string MagneticFlux      = "Wb";
    public const string Inductance        = "H";

    // ===== Waves =====
    public const string Frequency    = "Hz";
    public const string Wavelength   = "m";
    public const string WaveSpeed    = "m/s";
    public const string Intensity    = "W/m^{2}";
    public const string RefractiveIndex = ""; // dimensionless

    // ===== Nuclear / Modern =====
    public const string ElectronVolt = "eV";
    public const string Activity     = "Bq";
    public const string AbsorbedDose = "Gy";
    public const string DoseEquivalent = "Sv";

    // ===== Chemistry =====
    public const string Concentration = "mol/m^{3}";
    /// <summary>
    /// Concentration uses cubic metres and Molarity uses litres, so 1 mol/L equals 1000 mol/m^{3}.
    /// </summary>
    public const string Molarity      = "mol/L";
    public const string MolarMass     = "g/mol";
    public const string GasConstantUnit = "J/(mol·K)";
    public const string AvogadroUnit  = "mol^{-1}";
    public const string PH            = ""; // dimensionless
    public const string EnzymeActivity = "mol/s";

    // ===== Biology =====
    public const string CellCount = "cells/mL";

    // ===== Math primitives =====
    public const string Area = "m^{2}";
    public const string Volume = "m^{3}";
    /// <summary>
    /// Angle is in radians, so a degree value needs converting before this symbol applies; for
    /// example, 180° is π rad.
    /// </summary>
    public const string Angle = "rad";
    public const string SolidAngle = "sr";
    public const string Percentage = "%";

    // ===== Constants =====
    public const string SpeedOfLight  = "m/s";
    public const string PlanckConstant = "J·s";
    public const string ReducedPlanck = "J·s";
    public const string GravitationalConstantUnit2 = "N·m^{2}/kg^{2}";
    public const string BoltzmannConstant = "J/K";
    public const string ElementaryCharge = "C";
    public const string ElectronMass = "kg";
    public const string ProtonMass = "kg";
    public const string AvogadroConstant = "mol^{-1}";
}

/// <summary>
/// Magnetic classification of a material.
/// </summary>
public enum SimpleMagneticType
{
    Diamagnetic,
    Paramagnetic,
    Ferromagnetic,
    Antiferromagnetic,
    Ferrimagnetic,
}

/// <summary>
/// Anode metal inside the X-ray tube.
/// </summary>
public enum TargetMaterial { Tungsten, Copper, Molybdenum }

/// <summary>
/// Values are implicit, starting at 0 for Click. Inserting a member mid-list renumbers every later
/// member, which changes anything stored as an integer.
/// </summary>
public enum SoundType
{
    Click, Correct, Wrong, Hover,
    Narration1, Narration2, Narration3,
    Car, CarCrash, Train, Pump, Space, River,
    Ocean, Spring,
    Shoot, Kick, Rain,
    PanelOpen, PanelClose, SliderTick, Complete,
    GuideStep, GuideHint, Drop, Collision, Friction, Slide,
    Bubbles, Fizz, Pour, CarEngine, PulleyRoll, FallWhoosh,
    OrbitHum, AppleLand,
    MenuSwitch
}

/// <summary>
/// The explicit values 31 to 39 don't follow name order; for example, Biology_HSC_2ndPaper is 33
/// and Biology_HSC_1stPaper is 34. Casting any other int gives an undefined value, which
/// Enum.IsDefined reports as false.
/// </summary>
public enum SubjectId
{
    None = 0,
    Physics_HSC_1stPaper  = 31,
    Chemistry_HSC_1stPaper = 32,
    Biology_HSC_2ndPaper  = 33,
    Biology_HSC_1stPaper  = 34,
    Chemistry_HSC_2ndPaper = 35,
    Physics_HSC_2ndPaper  = 36,
    Biology_SSC = 37,
    Chemistry_SSC = 38,
    Physics_SSC = 39
};

public enum UIRequestType { Slider, Toggle, Dropdown, DisplayText }

/// <summary>
/// Member order defines the integer values, from Oscillation at 0 to WaveFront at 8.
/// </summary>
public enum WaveAndEnergyStates
{
    Oscillation,
    Oscillation_Time,
    Frequency,
    Amplitude,
    Phase,
    Wavelength,
    WaveVelocity,
    AngularFrequency,
    WaveFront,
}

public enum WaveIntensityStates
{
    Description,
    SoundIntensity,
    SourceAmplitude,
    SourceSize,
    SourceListenerDistance,
    SourceFrequency,
    MediumDensity,
    PreResonantObject,
    MediumVelocity,
}

public enum WaveType { Sine, Square, Triangle }

public enum WireType { Straight, Circular }
