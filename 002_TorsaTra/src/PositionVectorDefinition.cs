/*
 * Builds one magenta vector labelled A, running from the origin to (2, 3, 0), whose head alone can
 * be dragged, and keeps it as a shared instance. Instance creates it on first use or after its
 * vector object is gone. Each value change on the vector is routed to DrawCoordinates, and
 * SetDimension re-projects head and nadir through the given IDimension.
 */
using UnityEngine;
using System;

/// <summary>
/// Represents a position vector definition in the scene.
/// Implements the Singleton pattern to allow global access without multiple instances.
/// </summary>
public class PositionVectorDefinition : VectorDefinition
{
    /// <summary>
    /// Field initializers run before the constructor body, so these values are already set when
    /// InitArrow receives them; the starting arrow is about 3.61 long, the square root of 4 + 9.
    /// </summary>
    public Vector3 headPosition = new Vector3(2, 3, 0);
    public Vector3 nadirPosition = Vector3.zero;

    private PhysicsVector physicsVector;

    // Singleton Instance
    private static PositionVectorDefinition instance = null;
    private static readonly object padlock = new object();

    // Private Constructor: Ensures only Instance() can create objects.
    private PositionVectorDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        // Clear all existing instances.
        PhysicsVector[] physicsVectors = FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None);
        // Unity defers Destroy to the end of the frame, so these objects still exist while the new
        // vector is built; the new vector is not in this array because it is instantiated
        // afterwards.
        foreach (PhysicsVector vector in physicsVectors)
        {
            UnityEngine.Object.Destroy(vector.gameObject);
        }

        if (physicsVector == null)
        {
            GameObject physicsVectorGameObject = UnityEngine.Object.Instantiate(physicsVectorPrefab);
            physicsVector = physicsVectorGameObject.GetComponent<PhysicsVector>();
            physicsVector.InitArrow(nadirPosition, headPosition, Color.magenta);
            physicsVector.updatesHead = true;
            // Only head dragging changes the geometry; the nadir and body handlers still raise
            // OnValueChange but leave the arrow where it is.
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
    public static PositionVectorDefinition Instance(IDimension dimension, GameObject physicsVectorPrefab)
    {
        // A destroyed PhysicsVector compares equal to null in Unity, so losing the vector forces a
        // rebuild; otherwise the existing instance is returned and the given dimension and prefab
        // are ignored.
        if (instance == null || instance.physicsVector == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector == null)
                {
                    instance = new PositionVectorDefinition(dimension, physicsVectorPrefab);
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
        // The head goes first and is measured against the current nadir; a projected head at or
        // beyond maxLength is rejected and raises no OnValueChange, while the nadir call, with
        // updatesNadir off, only notifies.
        instance.physicsVector.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector.headGO.transform.position));
        instance.physicsVector.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector.nadirGO.transform.position));
    }
}
