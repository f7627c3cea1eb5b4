using UnityEngine;
using System;

/// <summary>
/// Represents a polar vector definition in the scene.
/// Implements the Singleton pattern for global access.
/// </summary>
public class PolarVectorDefinition : VectorDefinition
{
    public Vector3 headPosition = new Vector3(2, 3, 0);
    public Vector3 nadirPosition = Vector3.zero;

    private PhysicsVector physicsVector;

    // Singleton Instance
    private static PolarVectorDefinition instance = null;
    private static readonly object padlock = new object();

    // Private Constructor: Ensures only Instance() can create objects.
    private PolarVectorDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        // Clear all existing instances.
        PhysicsVector[] physicsVectors = FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None);
        foreach (PhysicsVector vector in physicsVectors)
        {
            UnityEngine.Object.Destroy(vector.gameObject);
        }

        // This is always null in a fresh constructor, so the block always runs.
        if (physicsVector == null)
        {
            GameObject physicsVectorGameObject = UnityEngine.Object.Instantiate(physicsVectorPrefab);
            physicsVector = physicsVectorGameObject.GetComponent<PhysicsVector>();
            // The tail is passed first and the head second. This definition locks the tail and
            // body, so only the head can be dragged.
            physicsVector.InitArrow(nadirPosition, headPosition, Color.magenta);
            physicsVector.updatesHead = true;
            physicsVector.updatesNadir = false;
            physicsVector.updatesBody = false;
            physicsVector.transform.gameObject.SetActive(true);
            physicsVector.OnValueChange += DescribeVectorDefinition;
            physicsVector.headValue.gameObject.SetActive(true);
            physicsVector.nadirValue.gameObject.SetActive(true);
            physicsVector.vectorLabelA.gameObject.SetActive(true);
            physicsVector.vectorLabelA.text = "A";
        }
    }

    // Public accessor for Singleton instance
    public static PolarVectorDefinition Instance(IDimension dimension, GameObject physicsVectorPrefab)
    {
        if (instance == null || instance.physicsVector == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector == null)
                {
                    // The instance is cached for the whole process lifetime. Calling this again
                    // with a new prefab or dimension is ignored, unless a scene reload has
                    // destroyed its vector, in which case a new instance is created.
                    instance = new PolarVectorDefinition(dimension, physicsVectorPrefab);
                }
            }
        }
        return instance;
    }

    public override void DescribeVectorDefinition(PhysicsVector physicsVector)
    {
        DrawCoordinates(physicsVector);
    }

    public override void SetDimension(IDimension dimension)
    {
        instance.dimension = dimension;
        // The head is flattened first, then the tail. Each call is checked against maxLength
        // separately and also notifies listeners.
        instance.physicsVector.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector.headGO.transform.position));
        instance.physicsVector.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector.nadirGO.transform.position));
    }
}
