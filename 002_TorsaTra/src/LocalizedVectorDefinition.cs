/*
 * Shows a single vector, A, whose head is the only part flagged to update. Its nadir and body
 * flags are off, unlike the free vector, which sets all three. The static Instance accessor lazily
 * builds the object after destroying every PhysicsVector in the scene, and each change redraws A's
 * coordinates.
 */
using UnityEngine;

public class LocalizedVectorDefinition : VectorDefinition
{
    /// <summary>
    /// Double-checked locking stops two callers from building the object at once. A destroyed
    /// vector compares null in Unity, so the object is rebuilt when it is needed again.
    /// </summary>
    public static LocalizedVectorDefinition Instance(IDimension dimension, GameObject physicsVectorPrefab)
    {
        if (instance == null || instance.physicsVector == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector == null)
                {
                    instance = new LocalizedVectorDefinition(dimension, physicsVectorPrefab);
                }
            }
        }
        return instance;
    }

    private static LocalizedVectorDefinition instance = null;
    private static readonly object padlock = new object();

    public Vector3 headPosition = new Vector3(2, 3, 0);
    public Vector3 nadirPosition = new Vector3(0, 0, 0);

    PhysicsVector physicsVector;

    private LocalizedVectorDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        // deletes previous vectors
        PhysicsVector[] oldPhysicsVectors = FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None);
        // Clears leftover vectors from the scene. Destroy completes at the end of the frame.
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
            // Only updatesHead is true. The nadir and body flags are set false here, in contrast
            // with the free definition.
            physicsVector.updatesNadir = false;
            physicsVector.updatesBody = false;
            physicsVector.transform.gameObject.SetActive(true);
            // Hooks every change of A to DescribeVectorDefinition, which redraws its coordinates.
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
        // Writes the dimension to the shared instance and maps both endpoints of A through it.
        instance.dimension = dimension;
        instance.physicsVector.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector.headGO.transform.position));
        instance.physicsVector.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector.nadirGO.transform.position));
    }
}
