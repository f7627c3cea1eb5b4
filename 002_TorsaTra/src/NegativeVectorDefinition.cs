/*
 * Demonstrates a negative vector with two arrows, A and B, where B points opposite to A. The
 * constructor saves a fixed offset between the two heads and then turns B to the reverse of A's
 * direction. After that, whichever arrow is selected moves the other to its own endpoints shifted
 * by that offset and sets the other's direction to the negation of its own. The static Instance
 * accessor builds the object lazily after clearing every PhysicsVector in the scene.
 */
using UnityEngine;

public class NegativeVectorDefinition : VectorDefinition
{
    /// <summary>
    /// The lock with a second check prevents duplicate construction. Unity treats a destroyed
    /// physicsVector1 as null, which triggers a rebuild.
    /// </summary>
    public static NegativeVectorDefinition Instance(IDimension dimension, GameObject physicsVectorPrefab)
    {
        if (instance == null || instance.physicsVector1 == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector1 == null)
                {
                    instance = new NegativeVectorDefinition(dimension, physicsVectorPrefab);
                }
            }
        }
        return instance;
    }

    private static NegativeVectorDefinition instance = null;
    private static readonly object padlock = new object();

    public Vector3 headPosition1 = new Vector3(2, 3, 0);
    public Vector3 headPosition2 = new Vector3(6, 3, 0);
    public Vector3 nadirPosition1 = new Vector3(0, 0, 0);
    public Vector3 nadirPosition2 = new Vector3(4, 0, 0);

    PhysicsVector physicsVector1;
    PhysicsVector physicsVector2;
    /// <summary>
    /// Gap between the two heads, captured at construction: (6,3,0) - (2,3,0) = (4,0,0).
    /// </summary>
    Vector3 offset;

    private NegativeVectorDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        // deletes previous vectors
        PhysicsVector[] oldPhysicsVectors = FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None);
        // Removes vectors from any earlier definition. Unity finishes the Destroy calls at the end
        // of the frame.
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
        // The offset is taken before B is rotated, so it reflects the starting heads rather than
        // B's reversed one.
        offset = physicsVector2.headGO.transform.position - physicsVector1.headGO.transform.position;
        // Negating the direction flips every component. A direction of (2,3,0) becomes (-2,-3,0)
        // for B.
        physicsVector2.SetRotation(-physicsVector1.GetDirection());
    }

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

        // Only the selected arrow leads, so a change raised by the follower does not send updates
        // back.
        if (physicsVector == physicsVector1 && physicsVector1.isSelected)
        {
            physicsVector2.OnVectorHeadPositionUpdate(physicsVector.headGO.transform.position + offset);
            physicsVector2.OnVectorNadirPositionUpdate(physicsVector.nadirGO.transform.position + offset);
            // The follower's endpoints are moved first, and then it is turned to face opposite the
            // leader.
            physicsVector2.SetRotation(-physicsVector.GetDirection());
        }
        else if (physicsVector == physicsVector2 && physicsVector2.isSelected)
        {
            // Dragging B works the other way: the offset is subtracted, and A is set opposite to
            // B.
            physicsVector1.OnVectorHeadPositionUpdate(physicsVector.headGO.transform.position - offset);
            physicsVector1.OnVectorNadirPositionUpdate(physicsVector.nadirGO.transform.position - offset);
            physicsVector1.SetRotation(-physicsVector.GetDirection());
        }
    }

    public override void SetDimension(IDimension dimension)
    {
        // Stores the dimension on the shared instance and maps every endpoint of both vectors
        // through it.
        instance.dimension = dimension;
        instance.physicsVector1.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector1.headGO.transform.position));
        instance.physicsVector1.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector1.nadirGO.transform.position));

        instance.physicsVector2.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector2.headGO.transform.position));
        instance.physicsVector2.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector2.nadirGO.transform.position));
    }
    
}
