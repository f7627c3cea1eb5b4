/*
 * A Formula-based section holding two definition texts and exposing its equipotential-surface
 * reference read-only.
 */
using UnityEngine;

public class Sec5ElectricPotentialController : TelriRix.UI.Formula<ElecPotentialSolveType>
{
    [Header("References")]
    public string definition;
    public string equiPotentialSurfaceDef;

    [SerializeField]
    private EquipotentialSurface equipotentialSurface;
    public EquipotentialSurface EquipotentialSurface => equipotentialSurface;
}
