/*
 * Shows the null vector as an arrow whose head and nadir sit together. It starts with a 0.01-unit
 * gap, and that gap is closed on every change. The static Instance accessor lazily builds the
 * object after destroying every PhysicsVector in the scene. SetDimension re-maps both endpoints
 * through the given dimension.
 */
using UnityEngine;

public class NullVectorsDefinition : VectorDefinition
{
    /// <summary>
    /// Double-checked locking prevents duplicate construction. A destroyed vector compares null
    /// under Unity's equality, so the object is rebuilt.
    /// </summary>
    public static NullVectorsDefinition Instance(IDimension dimension, GameObject physicsVectorPrefab)
    {
        if (instance == null || instance.physicsVector == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector == null)
                {
                    instance = new NullVectorsDefinition(dimension, physicsVectorPrefab);
                }
            }
        }
        return instance;
    }

    private static NullVectorsDefinition instance = null;
    private static readonly object padlock = new object();

    public Vector3 headPosition = new Vector3(2, 3.01f, 0);
    /// <summary>
    /// Starts 0.01 above the nadir at (2,3,0), so the arrow has a tiny length rather than none.
    /// </summary>
    public Vector3 nadirPosition = new Vector3(2, 3, 0);

    PhysicsVector physicsVector;

    private NullVectorsDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        // deletes previous vectors
        PhysicsVector[] oldPhysicsVectors = FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None);
        // Clears all existing vectors. Unity applies Destroy at the end of the frame.
        foreach (PhysicsVector item in oldPhysicsVectors)
        {
            UnityEngine.Object.Destroy(item.gameObject);
        }

        if (physicsVector == null)
        {
            GameObject vector1GameObject = UnityEngine.Object.Instantiate(physicsVectorPrefab);
            physicsVector = vector1GameObject.GetComponent<PhysicsVector>();
            physicsVector.InitArrow(nadirPosition, headPosition, Color.magenta);
            physicsVector.updatesHead = true;
            physicsVector.updatesNadir = true;
            physicsVector.updatesBody = true;
            physicsVector.transform.gameObject.SetActive(true);
            physicsVector.OnValueChange += DescribeVectorDefinition;
            // The limit equals the starting gap of 0.01.
            physicsVector.maxLength = 0.01f;
            physicsVector.headValue.gameObject.SetActive(true);
            physicsVector.nadirValue.gameObject.SetActive(true);
            physicsVector.vectorLabelA.gameObject.SetActive(true);
            physicsVector.vectorLabelA.text = "A";
        }
    }

    public override void DescribeVectorDefinition(PhysicsVector physicsVector)
    {
        // Snaps the nadir onto the head before the coordinates are drawn. After any change, both
        // points share one position, so the drawn vector has zero length.
        physicsVector.nadirGO.transform.position = physicsVector.headGO.transform.position;
        DrawCoordinates(physicsVector);
    }

    public override void SetDimension(IDimension dimension)
    {
        // Writes the dimension to the shared instance and maps the head and nadir through it.
        instance.dimension = dimension;
        instance.physicsVector.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector.headGO.transform.position));
        instance.physicsVector.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector.nadirGO.transform.position));
    }
}
