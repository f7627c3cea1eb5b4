/*
 * Shows three draggable arrows A, B and C and reports their scalar triple product A·(B×C), plus
 * each head position, through events. Instance clears every PhysicsVector in the scene, builds the
 * three arrows with nadir and body updates off, and routes their OnValueChange to
 * DescribeVectorDefinition. When the arrow that changed is selected, the product is recomputed
 * from the three head positions and that arrow's own event fires. SetDimension reprojects all six
 * endpoints, but only once an instance exists.
 */
using System;
using TMPro;
using UnityEngine;

public class TrippleProductDefinition : VectorDefinition
{
    /// <summary>
    /// Raised with A·(B×C). Its magnitude is the volume of the parallelepiped spanned by the three
    /// head positions, and its sign gives their handedness.
    /// </summary>
    public event Action<float> OnTrippleProduct;
    /// <summary>
    /// Each of these three events is raised with its arrow's world head position, and only when
    /// that arrow is the selected sender.
    /// </summary>
    public event Action<Vector3> OnVectorAUpdate;
    public event Action<Vector3> OnVectorBUpdate;
    public event Action<Vector3> OnVectorCUpdate;

    private static TrippleProductDefinition instance = null;
    private static readonly object padlock = new object();

    private PhysicsVector physicsVectorA;
    private PhysicsVector physicsVectorB;
    private PhysicsVector physicsVectorC;

    public Vector3 headPositionA = new Vector3(2, 3, 0);
    public Vector3 headPositionB = new Vector3(4, 3, 0);
    public Vector3 headPositionC = new Vector3(6, 3, 0);
    public Vector3 nadirPositionA = Vector3.zero;
    public Vector3 nadirPositionB = Vector3.zero;
    public Vector3 nadirPositionC = Vector3.zero;

    public Color vector1Color = Color.magenta; // Defines color of vector A.
    public Color vector2Color = Color.yellow; // Defines color of vector B.

    public static TrippleProductDefinition Instance(IDimension dimension,
        GameObject physicsVectorPrefab)
    {
        // Same double-checked rebuild as the other definitions, keyed on vector A having been
        // destroyed.
        if (instance == null || instance.physicsVectorA == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVectorA == null)
                {
                    instance = new TrippleProductDefinition(dimension, physicsVectorPrefab);
                }
            }
        }

        return instance;
    }

    private TrippleProductDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        foreach (var existingVector in FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None))
        {
            Destroy(existingVector.gameObject);
        }

        if (physicsVectorA == null)
        {
            this.physicsVectorA = InitializeVector(physicsVectorPrefab, headPositionA, nadirPositionA, Color.magenta);
            physicsVectorA.OnValueChange += DescribeVectorDefinition;
            physicsVectorA.maxLength = 20f;
            // These two lines override the true values that InitializeVector assigns, leaving only
            // updatesHead on for A, B and C.
            physicsVectorA.updatesBody = false;
            physicsVectorA.updatesNadir = false;
            physicsVectorA.vectorLabelA.gameObject.SetActive(true);
            physicsVectorA.vectorLabelA.text = "A";
        }

        if (physicsVectorB == null)
        {
            this.physicsVectorB = InitializeVector(physicsVectorPrefab, headPositionB, nadirPositionB, Color.yellow);
            physicsVectorB.OnValueChange += DescribeVectorDefinition;
            physicsVectorB.maxLength = 20f;
            physicsVectorB.updatesBody = false;
            physicsVectorB.updatesNadir = false;
            physicsVectorB.vectorLabelA.gameObject.SetActive(true);
            physicsVectorB.vectorLabelA.text = "B";
        }

        if (physicsVectorC == null)
        {
            // C is drawn black; neither color field applies to it.
            this.physicsVectorC = InitializeVector(physicsVectorPrefab, headPositionC, nadirPositionC, Color.black);
            physicsVectorC.OnValueChange += DescribeVectorDefinition;
            physicsVectorC.maxLength = 20f;
            physicsVectorC.updatesBody = false;
            physicsVectorC.updatesNadir = false;
            physicsVectorC.vectorLabelA.gameObject.SetActive(true);
            physicsVectorC.vectorLabelA.text = "C";
        }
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
        // Coordinates are drawn only for arrows with showCoordinates set.
        if (physicsVector.showCoordinates)
        {
            DrawCoordinates(physicsVector);
        }

        if (physicsVector == physicsVectorA && physicsVectorA.isSelected ||
            physicsVector == physicsVectorB && physicsVectorB.isSelected ||
            physicsVector == physicsVectorC && physicsVectorC.isSelected)
        {
            // Head positions are used as the vectors, with nadirs ignored. The default heads
            // (2,3,0), (4,3,0) and (6,3,0) give B×C = (0,0,-6) and a product of 0 until some head
            // leaves the z = 0 plane.
            var trippleProduct = Vector3.Dot(physicsVectorA.headGO.transform.position, 
                Vector3.Cross(physicsVectorB.headGO.transform.position, physicsVectorC.headGO.transform.position));
            OnTrippleProduct?.Invoke(trippleProduct);
        }

        // The else-if chain raises at most one per-vector event per call.
        if (physicsVector == physicsVectorA && physicsVectorA.isSelected)
        {
            OnVectorAUpdate?.Invoke(physicsVector.headGO.transform.position);
        }
        else if(physicsVector == physicsVectorB && physicsVectorB.isSelected)
        {
            OnVectorBUpdate?.Invoke(physicsVector.headGO.transform.position);
        }
        else if(physicsVector == physicsVectorC && physicsVector.isSelected)
        {
            OnVectorCUpdate?.Invoke(physicsVector.headGO.transform.position);
        }
    }

    public override void SetDimension(IDimension dimension)
    {
        // Returns silently when Instance has never been called, so a dimension change before setup
        // does nothing.
        if (instance == null)
        {
            return;
        }
        
        instance.dimension = dimension;
        instance.physicsVectorA.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVectorA.headGO
            .transform.position));
        instance.physicsVectorA.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVectorA.nadirGO
            .transform.position));
        instance.physicsVectorB.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVectorB.headGO
            .transform.position));
        instance.physicsVectorB.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVectorB.nadirGO
            .transform.position));
        instance.physicsVectorC.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVectorC.headGO
            .transform.position));
        instance.physicsVectorC.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVectorC.nadirGO
            .transform.position));
    }
}
