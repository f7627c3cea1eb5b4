/*
 * Demonstrates equal vectors with two arrows, A and B, where B is kept as a shifted copy of A.
 * Whichever arrow is selected drives the other: the follower takes the leader's direction and the
 * leader's head and nadir moved by a fixed offset. The offset is captured once in the constructor
 * from the starting heads. The static Instance accessor rebuilds the object whenever A has been
 * destroyed.
 */
using UnityEngine;

public class EqualVectorsDefinition : VectorDefinition
{
    /// <summary>
    /// The lock with a repeated check keeps concurrent callers from building two instances. Unity's
    /// null comparison also treats a destroyed physicsVector1 as null, which forces a rebuild.
    /// </summary>
    public static EqualVectorsDefinition Instance(IDimension dimension, GameObject physicsVectorPrefab)
    {
        if (instance == null || instance.physicsVector1 == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector1 == null)
                {
                    instance = new EqualVectorsDefinition(dimension, physicsVectorPrefab);
                }
            }
        }
        return instance;
    }

    private static EqualVectorsDefinition instance = null;
    private static readonly object padlock = new object();

    public Vector3 headPosition1 = new Vector3(2, 3, 0);
    public Vector3 headPosition2 = new Vector3(6, 3, 0);
    public Vector3 nadirPosition1 = new Vector3(0, 0, 0);
    public Vector3 nadirPosition2 = new Vector3(4, 0, 0);

    PhysicsVector physicsVector1;
    PhysicsVector physicsVector2;
    /// <summary>
    /// Fixed translation from A to B. With the default heads it is (6,3,0) - (2,3,0) = (4,0,0),
    /// which also matches the nadir gap.
    /// </summary>
    Vector3 offset;

    private EqualVectorsDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        // deletes previous vectors
        PhysicsVector[] oldPhysicsVectors = FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None);
        // Clears every existing vector from the scene before these two are spawned. Destroy takes
        // effect at the end of the frame.
        foreach (PhysicsVector item in oldPhysicsVectors)
        {
            UnityEngine.Object.Destroy(item.gameObject);
        }

        // Vector 1
        if (physicsVector1 == null)
        {
            physicsVector1 = InitializeVector(physicsVectorPrefab, headPosition1, nadirPosition1, Color.magenta);
            physicsVector1.OnValueChange += DescribeVectorDefinition;
            physicsVector1.vectorLabelA.gameObject.SetActive(true);
            physicsVector1.vectorLabelA.text = "A";
        }
        // Vector 2
        if (physicsVector2 == null)
        {
            physicsVector2 = InitializeVector(physicsVectorPrefab, headPosition2, nadirPosition2, Color.yellow);
            physicsVector2.OnValueChange += DescribeVectorDefinition;
            physicsVector2.vectorLabelA.gameObject.SetActive(true);
            physicsVector2.vectorLabelA.text = "B";
        }
        // Computed once, after both arrows exist. Later drags keep this gap and never recompute
        // it.
        offset = physicsVector2.headGO.transform.position - physicsVector1.headGO.transform.position;
    }

    /// <summary>
    /// Clones the prefab, draws the arrow from nadir to head in the given colour, and turns on the
    /// value labels and all update flags.
    /// </summary>
    PhysicsVector InitializeVector(GameObject physicsVectorPrefab, Vector3 headPosition, Vector3 nadirPosition, Color color)
    {
        GameObject vectorGameObject = UnityEngine.Object.Instantiate(physicsVectorPrefab);
        PhysicsVector physicsVector = vectorGameObject.GetComponent<PhysicsVector>();
        physicsVector.InitArrow(nadirPosition, headPosition, color);
        physicsVector.updatesHead = true;
        physicsVector.updatesNadir = true;
        physicsVector.updatesBody = true;
        physicsVector.transform.gameObject.SetActive(true);
        physicsVector.headValue.gameObject.SetActive(true);
        physicsVector.nadirValue.gameObject.SetActive(true);
        return physicsVector;
    }

    public override void DescribeVectorDefinition(PhysicsVector physicsVector)
    {
        DrawCoordinates(physicsVector);

        // The selection test lets only the dragged vector lead, so any callback raised by the
        // follower does not push back on the leader.
        if (physicsVector == physicsVector1 && physicsVector1.isSelected)
        {
            physicsVector2.SetRotation(physicsVector.GetDirection());
            // B's endpoints are A's plus the offset. If A's head moves to (3,4,0), B's head goes
            // to (7,4,0).
            physicsVector2.OnVectorHeadPositionUpdate(physicsVector.headGO.transform.position + offset);
            physicsVector2.OnVectorNadirPositionUpdate(physicsVector.nadirGO.transform.position + offset);
        }
        else if (physicsVector == physicsVector2 && physicsVector2.isSelected)
        {
            physicsVector1.SetRotation(physicsVector.GetDirection());
            // Moving in the other direction subtracts the offset, so A stays the same gap behind
            // B.
            physicsVector1.OnVectorHeadPositionUpdate(physicsVector.headGO.transform.position - offset);
            physicsVector1.OnVectorNadirPositionUpdate(physicsVector.nadirGO.transform.position - offset);
        }
    }

    public override void SetDimension(IDimension dimension)
    {
        // Updates the shared instance: each endpoint is mapped by the new dimension and written
        // back.
        instance.dimension = dimension;
        instance.physicsVector1.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector1.headGO.transform.position));
        instance.physicsVector1.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector1.nadirGO.transform.position));

        instance.physicsVector2.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector2.headGO.transform.position));
        instance.physicsVector2.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector2.nadirGO.transform.position));
    }
}
