/*
 * Phase enums for a spawning sequence and the cardiac cycle. Declaration order sets each member's
 * integer value, starting at zero.
 */
namespace BIO_CHA_2.Spawning
{
    public enum SpawningPhase
    {
        Approach,
        Chase,
        Clinch,
        Spawn,
        Disperse,
    }
}

namespace Biology.Heart
{
    public enum CardiacPhase
    {
        AtrialSystole,
        IsovolumetricContraction,
        VentricularEjection,
        IsovolumetricRelaxation,
        RapidFilling,
        Diastasis,
    }
}
