/// <summary>
/// Declares plain enums whose members are numbered implicitly from 0 in declaration order, so each
/// enum's default value (an unset field or default(T)) is its first member. EffectOnResistance,
/// OhmsLawFormula, ElectricCurrent, CircuitElectricCurrentFormula and ElectricPowerControllerType
/// list the same names, in the same order, as the matching prefixed groups in ElectricFormulaType.
/// Inserting or reordering members renumbers every later member, which matters wherever a value is
/// stored or compared as an int.
/// </summary>
public enum AbsorberMaterial
{
    Paper,
    Aluminum,
    Lead
}

/// <summary>
/// One, Two and Three are numbered 0, 1 and 2, so casting Two to int gives 1, not 2.
/// </summary>
public enum AltitudeEffect
{
    One,
    Two,
    Three
}

public enum BiotSavartLawWireType
{
    CurvedWire,
    StraightWire,
    RoundLoopWire
}

public enum BoatMode
{
    Free,
    WithCurrent,
    AgainstCurrent,
    MinimumDistance,
    MinimumTime
}

public enum CapacitanceSolveType
{
    Capacitance_Capacitance,
    Capacitance_Voltage,
    Capacitance_StoreEnergy,
    Capacitance_StoreEnergy_ChVol,
    Capacitance_StoreEnergy_ChCap
}

public enum CircuitElectricCurrentFormula
{
    Current,
    EMF,
    Resistance,
    InternalResistance,
    Voltage,
    InternalVoltage,
    EqualResistanceSeries,
    EqualResistanceParallel
}

public enum ColuombsLawSolveType
{
    Coulomb_Force,
    Coulomb_Distance,
    Coulomb_SimilarChargeForce,
    Coulomb_SimilarCharge,
    Coulomb_ConstantK,
    Coulomb_ChargeWhenOtherGiven,
    Coulomb_RatioOfForces
}

public enum DotCrossType
{
    Dot,
    Cross
}

public enum EffectOnResistance
{
    Resistance,
    ResistanceRadius,
    Area,
    Radius,
    Length,
    Resistivity
}

/// <summary>
/// Auto is 0, so a field left unset selects Auto rather than a fixed direction.
/// </summary>
public enum ElbowDirectionMode
{
    Auto,
    Up,
    Down,
    Left,
    Right,
    Custom
}

public enum ElecPotentialSolveType
{
    ElecPotential_Voltage,
    ElecPotential_Charge,
    ElecPotential_Work,
    ElecPotential_ElecField_Voltage,
    ElecPotential_ElecField_Mass,
    ElecPotential_Voltage_distance,
    ElecPotential_Gravity,
    ElecPotential_Gravity_Coulomb,
    ElecPotential_numberofElectrons
}

public enum ElectricCurrent
{
    Current,
    Charge,
    Time,
    Charge_Electron
}

public enum ElectricFieldSolveType
{
    ElecField_ElectricField,
    ElecField_ElectricForce,
    ElecField_Charge,
    ElecField_Acceleration,
    ElecField_Ratio,
    ElecField_WithMass,
    ElecField_ForceTwoCharges,
    ElecField_ForceTwoChargesRatio,
    ElecField_AtAPoint,
    ElecField_ResultantOppo,
    ElecField_ResultantSame,
    ElecField_ForceOpposite
}

/// <summary>
/// The prefixed formula variants come first, Resistance_Resistance = 0 through
/// ElecPower_ResistanceParallel = 34 (ElecPower_WorkDone is 21, after 6 + 3 + 4 + 8 earlier
/// members). One member per topic follows, from CoulombsLaw = 35 to Capacitance = 43. Coulomb,
/// field, potential and capacitance have no prefixed variants here; ColuombsLawSolveType,
/// ElectricFieldSolveType, ElecPotentialSolveType and CapacitanceSolveType carry variants with
/// those prefixes instead.
/// </summary>
public enum ElectricFormulaType
{
    Resistance_Resistance,
    Resistance_ResistanceRadius,
    Resistance_Area,
    Resistance_Radius,
    Resistance_Length,
    Resistance_Resistivity,
    Ohms_Voltage,
    Ohms_Resistance,
    Ohms_Current,
    ElecFlow_Current,
    ElecFlow_Charge,
    ElecFlow_Time,
    ElecFlow_Charge_Electron,
    CircuitElecFlow_Current,
    CircuitElecFlow_EMF,
    CircuitElecFlow_Resistance,
    CircuitElecFlow_InternalResistance,
    CircuitElecFlow_Voltage,
    CircuitElecFlow_InternalVoltage,
    CircuitElecFlow_EqualResistanceSeries,
    CircuitElecFlow_EqualResistanceParallel,
    ElecPower_WorkDone,
    ElecPower_WorkeDoneCurrent,
    ElecPower_WorkDoneResistance,
    ElecPower_WorkeDoneVoltage,
    ElecPower_WorkDonePower,
    ElecPower_Power,
    ElecPower_PowerCharge,
    ElecPower_PowerCurrent,
    ElecPower_PowerResistance,
    ElecPower_PowerVoltage,
    ElecPower_Current,
    ElecPower_Resistance,
    ElecPower_ResistanceSeries,
    ElecPower_ResistanceParallel,
    CoulombsLaw,
    Resistance,
    OhmsLaw,
    FlowOfElectricity,
    CuircuitElectricFlow,
    ElectricPower,
    ElectricField,
    ElectricPotential,
    Capacitance
}

public enum ElectricPowerControllerType
{
    WorkDone,
    WorkeDoneCurrent,
    WorkDoneResistance,
    WorkeDoneVoltage,
    WorkDonePower,
    Power,
    PowerCharge,
    PowerCurrent,
    PowerResistance,
    PowerVoltage,
    Current,
    Resistance,
    ResistanceSeries,
    ResistanceParallel
}

public enum FlipAxis
{
    Horizontal,
    Vertical
}

public enum FreeForceVibrationState
{
    Free,
    Forced
}

public enum HudTool
{
    Handnote,
    Video,
    Mcq,
    Textbook,
    Leaderboard
}

public enum ImageType
{
    Real,
    Virtual
}

public enum Law
{
    ORBIT,
    AREA,
    PERIOD
}

public enum LensType
{
    Concave,
    Convex
}

public enum MagnetType
{
    Magnet,
    Ferromagnet
}

public enum MagneticMaterialType
{
    Diamagnetic,
    Paramagnetic,
    Ferromagnetic,
    Antiferromagnetic,
    Ferrimagnetic
}

public enum MechanicsMode
{
    Newton2,
    InclinedPlane,
    Projectile,
    UniformAccel,
    Circular
}

public enum MirrorType
{
    Straight,
    CurvedConvex,
    CurvedConcave
}

public enum ObjectType
{
    Flesh,
    Bone,
    Metal,
    Lead,
    Aluminum
}

public enum OhmsLawFormula
{
    Voltage,
    Resistance,
    Current
}

/// <summary>
/// The first five members go from solid to gas while heating, and the last five pass through the
/// same phases in reverse while cooling, so HeatingSolid is 0 and CoolingSolid is 9.
/// </summary>
public enum PhaseState
{
    HeatingSolid,
    Melting,
    HeatingLiquid,
    Boiling,
    HeatingGas,
    CoolingGas,
    Condensing,
    CoolingLiquid,
    Freezing,
    CoolingSolid
}

public enum PipeType
{
    OpenOpen,
    ClosedOpen
}

public enum RayType
{
    Alpha,
    Beta,
    Gamma
}

/// <summary>
/// Center is 0 and so the default; the other eight members name the four edges and four corners.
/// </summary>
public enum ScaleAnchor
{
    Center,
    Top,
    Bottom,
    Left,
    Right,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}
