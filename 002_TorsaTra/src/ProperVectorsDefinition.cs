/*
 * Builds a shared magenta vector labelled A, from the origin to (2, 3, 0), whose head, nadir and
 * body can all be dragged, with a minimum length of 0.3. Creation, rebuilding after its vector is
 * destroyed, forwarding of value changes to DrawCoordinates and dimension switching follow the
 * same path as the position and polar definitions, which differ only in these flags and the
 * minimum length.
 */
using UnityEngine;
using System;

/// <summary>
/// Represents a proper vectors definition in the scene.
/// </summary>
public class ProperVectorsDefinition : VectorDefinition
{
    public Vector3 headPosition = new Vector3(2, 3, 0);
    public Vector3 nadirPosition = Vector3.zero;

    private PhysicsVector physicsVector;

    // Singleton Instance
    private static ProperVectorsDefinition instance = null;
    private static readonly object padlock = new object();

    // Private Constructor: Ensures only Instance() can create objects.
    private ProperVectorsDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        // Clear all existing instances.
        PhysicsVector[] physicsVectors = FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None);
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
            // With nadir and body enabled, dragging either one moves the arrow; a body drag clamps
            // the arrow position to the x, y and z ranges and keeps the length unchanged.
            physicsVector.updatesNadir = true;
            physicsVector.updatesBody = true;
            physicsVector.transform.gameObject.SetActive(true);
            physicsVector.OnValueChange += DescribeVectorDefinition;
            // Set after InitArrow, which does not read it; from then on a head or nadir drag
            // closer than 0.3 is drawn at length 0.3 along the dragged direction rather than
            // rejected, while any length reaching maxLength, 10 by default, is rejected.
            physicsVector.minLength = 0.3f;
            physicsVector.headValue.gameObject.SetActive(true);
            physicsVector.nadirValue.gameObject.SetActive(true);
            physicsVector.vectorLabelA.gameObject.SetActive(true);
            physicsVector.vectorLabelA.text = "A";
        }
    }

    // Public accessor for Singleton instance
    public static ProperVectorsDefinition Instance(IDimension dimension, GameObject physicsVectorPrefab)
    {
        // A missing instance or a destroyed vector causes a new instance, which first removes
        // every PhysicsVector in the scene.
        if (instance == null || instance.physicsVector == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector == null)
                {
                    instance = new ProperVectorsDefinition(dimension, physicsVectorPrefab);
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
        // The head is applied before the nadir, so it is measured against the old nadir; in 2D a
        // head at (2, 3, 4) over a nadir at (0, 0, 1) is projected to (2, 3, 0) at length about
        // 3.74, and only then does the nadir drop to z 0.
        instance.physicsVector.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector.headGO.transform.position));
        instance.physicsVector.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector.nadirGO.transform.position));
    }
}
