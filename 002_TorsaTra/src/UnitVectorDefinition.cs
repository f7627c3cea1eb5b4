/*
 * Shows a draggable vector A and a second arrow labelled "a" that follows A's direction. Instance
 * clears every existing PhysicsVector and builds both arrows. The second arrow has its
 * coordinates, value labels and self-updates switched off, so it moves only when
 * DescribeVectorDefinition drives it after a selected A changes. SetDimension reprojects both
 * arrows' endpoints.
 */
using UnityEngine;

public class UnitVectorDefinition : VectorDefinition
{
    private static UnitVectorDefinition instance = null;
    private static readonly object padlock = new object();

    private PhysicsVector physicsVector1;
    private PhysicsVector unitVector;
    /// <summary>
    /// Head-to-head displacement from A to the "a" arrow, captured once at construction. With the
    /// default fields, heads (4,5,0) and (0,1,0) give (-4,-4,0).
    /// </summary>
    private Vector3 offset;

    public Vector3 headPosition1 = new Vector3(4, 5, 0);
    public Vector3 headPosition2 = new Vector3(0, 1, 0);
    public Vector3 nadirPosition1 = Vector3.zero;
    public Vector3 nadirPosition2 = new Vector3(-1, 0, 0);

    public Color vector1Color = Color.magenta; // Defines color of vector A.
    public Color vector2Color = Color.yellow; // Defines color of unit vector.

    public static UnitVectorDefinition Instance(IDimension dimension,
    GameObject physicsVectorPrefab)
    {
        if (instance == null || instance.physicsVector1 == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector1 == null)
                {
                    instance = new UnitVectorDefinition(dimension, physicsVectorPrefab);
                }
            }
        }

        return instance;
    }

    private UnitVectorDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        foreach (var existingVector in FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None))
        {
            Destroy(existingVector.gameObject);
        }

        if (physicsVector1 == null)
        {
            this.physicsVector1 = InitializeVector(physicsVectorPrefab, headPosition1, nadirPosition1, Color.magenta);
            physicsVector1.OnValueChange += DescribeVectorDefinition;
            physicsVector1.vectorLabelA.gameObject.SetActive(true);
            physicsVector1.vectorLabelA.text = "A";
        }

        if (unitVector == null)
        {
            this.unitVector = InitializeVector(physicsVectorPrefab, headPosition2, nadirPosition2, Color.yellow);
            unitVector.OnValueChange += DescribeVectorDefinition;
            // With showCoordinates false, DescribeVectorDefinition skips DrawCoordinates for this
            // arrow.
            unitVector.showCoordinates = false;

            // These three lines override the true values set by InitializeVector.
            unitVector.updatesHead = false;
            unitVector.updatesNadir = false;
            unitVector.updatesBody = false;

            unitVector.headValue.gameObject.SetActive(false);
            unitVector.nadirValue.gameObject.SetActive(false);

            unitVector.vectorLabelA.gameObject.SetActive(true);
            unitVector.vectorLabelA.text = "a";
        }

        offset = unitVector.headGO.transform.position - physicsVector1.headGO.transform.position;
        // Aligns the "a" arrow with A's starting direction as returned by GetDirection.
        unitVector.SetRotation(physicsVector1.GetDirection());
    }

    private PhysicsVector InitializeVector(GameObject physicsVectorPrefab, Vector3 headPosition, Vector3 nadirPosition,
        Color color)
    {
        var arrow = Instantiate(physicsVectorPrefab).GetComponent<PhysicsVector>();

        arrow.InitArrow(nadirPosition, headPosition, color);

        arrow.updatesHead = true;
        arrow.updatesNadir = true;
        arrow.updatesBody = true;

        arrow.transform.gameObject.SetActive(true);
        arrow.headValue.gameObject.SetActive(true);
        arrow.nadirValue.gameObject.SetActive(true);

        return arrow;
    }

    public override void DescribeVectorDefinition(PhysicsVector physicsVector)
    {
        if (physicsVector.showCoordinates)
        {
            DrawCoordinates(physicsVector);
        }

        if (physicsVector == physicsVector1 && physicsVector1.isSelected)
        {
            // Rotation is set first, then both endpoints are moved to A's endpoints shifted by the
            // stored offset. With defaults, A's head (4,5,0) maps to (0,1,0) and its nadir (0,0,0)
            // to (-4,-4,0).
            unitVector.SetRotation(physicsVector.GetDirection());
            unitVector.OnVectorHeadPositionUpdate(physicsVector.headGO.transform.position + offset);
            unitVector.OnVectorNadirPositionUpdate(physicsVector.nadirGO.transform.position + offset);
        }
    }

    public override void SetDimension(IDimension dimension)
    {
        // Writes through the static instance, which must already exist.
        instance.dimension = dimension;
        instance.physicsVector1.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector1.headGO
            .transform.position));
        instance.physicsVector1.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector1.nadirGO
            .transform.position));
        instance.unitVector.OnVectorHeadPositionUpdate(
            dimension.GetHeadPosition(instance.unitVector.headGO.transform.position));
        instance.unitVector.OnVectorNadirPositionUpdate(
            dimension.GetNadirPosition(instance.unitVector.nadirGO.transform.position));
    }
}
