/*
 * Shows a single freely movable vector, A, and redraws its coordinates whenever it changes. The
 * static Instance accessor builds the object lazily, and the constructor first destroys every
 * PhysicsVector in the scene. SetDimension re-maps A's head and nadir through the given dimension.
 */
using UnityEngine;

public class FreeVectorDefinition : VectorDefinition
{
    /// <summary>
    /// Double-checked locking keeps concurrent callers from creating two instances. A destroyed
    /// vector compares null under Unity's equality, so the object is rebuilt after another
    /// definition has cleared the scene.
    /// </summary>
    public static FreeVectorDefinition Instance(IDimension dimension, GameObject physicsVectorPrefab)
    {
        if (instance == null || instance.physicsVector == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector == null)
                {
                    instance = new FreeVectorDefinition(dimension, physicsVectorPrefab);
                }
            }
        }
        return instance;
    }

    private static FreeVectorDefinition instance = null;
    private static readonly object padlock = new object();

    public Vector3 headPosition = new Vector3(2, 3, 0);
    public Vector3 nadirPosition = new Vector3(0, 0, 0);

    PhysicsVector physicsVector;

    private FreeVectorDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        // deletes previous vectors
        PhysicsVector[] oldPhysicsVectors = FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None);
        // Deletes vectors from any earlier definition. Unity runs Destroy at the end of the frame.
        foreach (PhysicsVector item in oldPhysicsVectors)
        {
            UnityEngine.Object.Destroy(item.gameObject);
        }

        if (physicsVector == null)
        {
            GameObject vector1GameObject = UnityEngine.Object.Instantiate(physicsVectorPrefab);
            physicsVector = vector1GameObject.GetComponent<PhysicsVector>();
            physicsVector.InitArrow(nadirPosition, headPosition, Color.magenta);
            // All three update flags are enabled, unlike the localized definition, which enables
            // only the head.
            physicsVector.updatesHead = true;
            physicsVector.updatesNadir = true;
            physicsVector.updatesBody = true;
            physicsVector.transform.gameObject.SetActive(true);
            // From here on, every change to the vector redraws its coordinates through
            // DescribeVectorDefinition.
            physicsVector.OnValueChange += DescribeVectorDefinition;
            physicsVector.headValue.gameObject.SetActive(true);
            physicsVector.nadirValue.gameObject.SetActive(true);
            physicsVector.vectorLabelA.gameObject.SetActive(true);
            physicsVector.vectorLabelA.text = "A";
        }
    }

    public override void DescribeVectorDefinition(PhysicsVector physicsVector)
    {
        DrawCoordinates(physicsVector);
    }

    public override void SetDimension(IDimension dimension)
    {
        // Returns without doing anything if no instance has been built yet. Otherwise the new
        // dimension is stored and both endpoints are mapped through it.
        if (instance == null)
        {
            return;
        }
        instance.dimension = dimension;
        instance.physicsVector.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector.headGO.transform.position));
        instance.physicsVector.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector.nadirGO.transform.position));
    }
}
