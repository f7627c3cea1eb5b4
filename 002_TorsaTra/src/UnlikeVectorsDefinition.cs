/*
 * Keeps two draggable arrows, A and B, pointing in opposite directions. Instance clears every
 * existing PhysicsVector, builds both arrows and turns B against A. After that, whichever arrow is
 * selected when it changes rotates the other to the negated direction. SetDimension reprojects all
 * four endpoints.
 */
using TMPro;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

public class UnlikeVectorsDefinition : VectorDefinition
{
    /// <summary>
    /// Shared instance, rebuilt under the lock whenever it is null or its vector A has been
    /// destroyed.
    /// </summary>
    private static UnlikeVectorsDefinition instance = null;
    private static readonly object padlock = new object();

    private PhysicsVector physicsVector1;
    private PhysicsVector physicsVector2;

    public Vector3 headPosition1 = new Vector3(2, 3, 0);
    public Vector3 headPosition2 = new Vector3(6, 3, 0);
    public Vector3 nadirPosition1 = Vector3.zero;
    /// <summary>
    /// B's default span from (4,0,0) to (6,3,0) has the same direction (2,3,0) as A; the
    /// constructor then flips it.
    /// </summary>
    public Vector3 nadirPosition2 = new Vector3(4, 0, 0);

    public static UnlikeVectorsDefinition Instance(IDimension dimension,
        GameObject physicsVectorPrefab)
    {
        if (instance == null || instance.physicsVector1 == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector1 == null)
                {
                    instance = new UnlikeVectorsDefinition(dimension, physicsVectorPrefab);
                }
            }
        }

        return instance;
    }

    private UnlikeVectorsDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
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

        if (physicsVector2 == null)
        {
            this.physicsVector2 = InitializeVector(physicsVectorPrefab, headPosition2, nadirPosition2, Color.yellow);
            physicsVector2.OnValueChange += DescribeVectorDefinition;
            physicsVector2.vectorLabelA.gameObject.SetActive(true);
            physicsVector2.vectorLabelA.text = "B";
        }

        // Turns B to face opposite A's starting direction, so the pair starts unlike rather than
        // parallel.
        physicsVector2.SetRotation(-physicsVector1.GetDirection());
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
        // Coordinates are redrawn for either arrow regardless of selection.
        DrawCoordinates(physicsVector);

        // Only the arrow being manipulated leads. If rotating the follower raises its
        // OnValueChange, the isSelected test fails for it, so the update does not bounce back.
        if (physicsVector == physicsVector1 && physicsVector1.isSelected)
        {
            physicsVector2.SetRotation(-physicsVector.GetDirection());
        }
        else if (physicsVector == physicsVector2 && physicsVector2.isSelected)
        {
            physicsVector1.SetRotation(-physicsVector.GetDirection());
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
        instance.physicsVector2.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector2.headGO
            .transform.position));
        instance.physicsVector2.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector2.nadirGO
            .transform.position));
    }
}
