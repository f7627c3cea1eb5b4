/*
 * Shows two draggable vectors, A and B, and reports their dot product and the angle between them
 * through two events. The static Instance accessor builds the object lazily, and the constructor
 * destroys every PhysicsVector already in the scene before it spawns A and B from the prefab. Both
 * vectors call DescribeVectorDefinition when they change. When the changed vector is selected, the
 * dot product and angle are recomputed from the head positions and raised as OnDotProduct and then
 * OnAngleChange.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DotProductDefinition : VectorDefinition
{
    /// <summary>
    /// Double-checked locking: the outer test skips the lock on the usual path, and the inner test
    /// stops a thread that waited on the lock from building a second instance. With Unity's
    /// overloaded equality, physicsVector1 also compares null once it has been destroyed, for
    /// example by another definition's constructor. In that case a fresh instance with new arrows
    /// is built.
    /// </summary>
    public static DotProductDefinition Instance(IDimension dimension, GameObject physicsVectorPrefab, Image angleImage)
    {
        if (instance == null || instance.physicsVector1 == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector1 == null)
                {
                    instance = new DotProductDefinition(dimension, physicsVectorPrefab, angleImage);
                }
            }
        }
        return instance;
    }

    private static DotProductDefinition instance = null;
    private static readonly object padlock = new object();

    public Vector3 headPosition1 = new Vector3(2, 3, 0);
    public Vector3 headPosition2 = new Vector3(6, 3, 0);
    public Vector3 nadirPosition1 = new Vector3(0, 0, 0);
    public Vector3 nadirPosition2 = new Vector3(0, 0, 0);
    public Color vector1Color = Color.magenta;
    public Color vector2Color = Color.yellow;

    private PhysicsVector physicsVector1;
    private PhysicsVector physicsVector2;

    private Image angleImage;

    /// <summary>
    /// Angle between A and B in degrees, as returned by Vector3.Angle, so it stays within 0 to 180.
    /// </summary>
    private float currentAngle;
    private float previousAngle;

    public event Action<float> OnAngleChange;
    public event Action<float> OnDotProduct;

    private DotProductDefinition(IDimension dimension, GameObject physicsVectorPrefab, Image angleImage) : base(dimension)
    {
        this.angleImage = angleImage;

        // Removes vectors left by any other definition so that only A and B remain. Unity defers
        // Destroy to the end of the frame, so the old objects still exist while these are created.
        PhysicsVector[] oldPhysicsVectors = FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None);
        foreach (PhysicsVector item in oldPhysicsVectors)
        {
            Destroy(item.gameObject);
        }

        // Vector 1
        if (physicsVector1 == null)
        {
            physicsVector1 = InitializeVector(physicsVectorPrefab, headPosition1, nadirPosition1, Color.magenta);
            physicsVector1.OnValueChange += DescribeVectorDefinition;
            // These limits and flags are set after InitializeVector, which switches all three
            // update flags on, so these assignments win.
            physicsVector1.maxLength = 20f;
            physicsVector1.updatesBody = false;
            physicsVector1.updatesNadir = false;
            physicsVector1.vectorLabelA.gameObject.SetActive(true);
            physicsVector1.vectorLabelA.text = "A";
            physicsVector1.yRangeMin = 0f;
        }
        // Vector 2
        if (physicsVector2 == null)
        {
            physicsVector2 = InitializeVector(physicsVectorPrefab, headPosition2, nadirPosition2, Color.yellow);
            physicsVector2.OnValueChange += DescribeVectorDefinition;
            physicsVector2.maxLength = 20f;
            physicsVector2.updatesBody = false;
            physicsVector2.updatesNadir = false;
            physicsVector2.vectorLabelA.gameObject.SetActive(true);
            physicsVector2.vectorLabelA.text = "B";
            physicsVector2.yRangeMin = 0f;
        }

        // Update the angle image
        angleImage.transform.position = physicsVector2.nadirGO.transform.position;


        // Seeds the angle from the starting heads, (2,3,0) and (6,3,0), which gives about 29.7
        // degrees. No event is raised here, so listeners hear nothing until the first selected
        // change.
        currentAngle = Vector3.Angle(physicsVector1.headGO.transform.position, physicsVector2.headGO.transform.position);
        
    }

    private PhysicsVector InitializeVector(GameObject physicsVectorPrefab, Vector3 headPosition, Vector3 nadirPosition, Color color)
    {
        GameObject vectorGameObject = Instantiate(physicsVectorPrefab);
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
        if (physicsVector.showCoordinates)
        {
            DrawCoordinates(physicsVector);
        }

        // Only a change to the vector the user has selected runs the maths, so changes to a vector
        // that is not selected raise no events.
        if (((physicsVector == physicsVector1) && physicsVector1.isSelected) || ((physicsVector == physicsVector2) && physicsVector2.isSelected))
        {
            Vector3 vectorA = physicsVector1.headGO.transform.position;
            Vector3 vectorB = physicsVector2.headGO.transform.position;

            // Compute Dot Product
            float dot = Vector3.Dot(vectorA, vectorB);
            OnDotProduct?.Invoke(dot);

            // Compute angle between vectors
            currentAngle = Vector3.Angle(vectorA, vectorB);

            // Déclenche l'événement
            OnAngleChange?.Invoke(currentAngle);
        }
    }

    public override void SetDimension(IDimension dimension)
    {
        // Writes through the static instance rather than this. Each head and nadir is mapped by
        // the new dimension and pushed back onto its vector.
        instance.dimension = dimension;
        instance.physicsVector1.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector1.headGO.transform.position));
        instance.physicsVector1.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector1.nadirGO.transform.position));

        instance.physicsVector2.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector2.headGO.transform.position));
        instance.physicsVector2.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector2.nadirGO.transform.position));
    }
    
}
