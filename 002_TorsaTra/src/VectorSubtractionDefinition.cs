/*
 * Sets up a vector subtraction demo as a lazily built singleton. It holds two labeled vectors A
 * and B, a black resultant A − B, and a three-point line joining B's head, A's head and the
 * resultant's head. Each vector's OnValueChange calls DescribeVectorDefinition, which redraws
 * coordinates, recomputes the resultant when A or B is the selected one being changed, and
 * refreshes the line. SetDimension pushes every head and nadir through the new IDimension's
 * mapping.
 */
using TMPro;
using Unity.Mathematics;
using UnityEngine;

public class VectorSubtractionDefinition : VectorDefinition
{
    /// <summary>
    /// Shared across calls. Instance rebuilds it when vector A has been destroyed, since Unity's
    /// overloaded == reports destroyed objects as null.
    /// </summary>
    private static VectorSubtractionDefinition instance = null;
    private static readonly object padlock = new object();

    private PhysicsVector physicsVector1, physicsVector2, resultantVector;
    private LineRenderer lineRenderer;

    public static VectorSubtractionDefinition Instance(IDimension dimension, GameObject physicsVectorPrefab, LineRenderer lineRenderer)
    {
        // Checked again inside the lock so that two callers cannot both build an instance. When an
        // instance is reused, the given dimension, prefab and line renderer are ignored.
        if (ReferenceEquals(instance, null) || instance.physicsVector1 == null)
        {
            lock (padlock)
            {
                if (ReferenceEquals(instance, null) || instance.physicsVector1 == null)
                {
                    instance = new VectorSubtractionDefinition(dimension, physicsVectorPrefab, lineRenderer);
                }
            }
        }
        return instance;
    }

    /// <summary>
    /// Field initializers run before the constructor body, so these start positions are ready when
    /// it builds the vectors.
    /// </summary>
    public Vector3 headPosition1 = new Vector3(2, 3, 0);
    public Vector3 headPosition2 = new Vector3(6, 3, 0);
    public Vector3 nadirPosition1 = Vector3.zero;
    public Vector3 nadirPosition2 = Vector3.zero;
    public Color vector1Color = Color.magenta;
    public Color vector2Color = Color.yellow;

    private VectorSubtractionDefinition(IDimension dimension, GameObject physicsVectorPrefab, LineRenderer lineRenderer) : base(dimension) 
    {
        this.lineRenderer = lineRenderer;

        // Every PhysicsVector in the scene is destroyed first. Destroy takes effect at the end of
        // the frame, so the old objects still exist while the new ones are built.
        foreach (var vector in GameObject.FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None))
        {
            GameObject.Destroy(vector.gameObject);
        }

        if(physicsVector1 == null)
        {
            physicsVector1 = InitializeVector(physicsVectorPrefab, headPosition1, nadirPosition1, Color.magenta);
            physicsVector1.OnValueChange += DescribeVectorDefinition;
            physicsVector1.maxLength = 20;
            // Overrides the update flags that InitializeVector set to true.
            physicsVector1.updatesBody = false;
            physicsVector1.updatesNadir = false;
            physicsVector1.vectorLabelA.gameObject.SetActive(true);
            physicsVector1.vectorLabelA.text =  "A";
        }

        if(physicsVector2 == null)
        {
            physicsVector2 = InitializeVector(physicsVectorPrefab, headPosition2, nadirPosition2, Color.yellow);
            physicsVector2.OnValueChange += DescribeVectorDefinition;
            physicsVector2.maxLength = 20;
            physicsVector2.updatesBody = false;
            physicsVector2.updatesNadir = false;
            physicsVector2.vectorLabelA.gameObject.SetActive(true);
            physicsVector2.vectorLabelA.text =  "B";
        }


        // Difference of the two heads: with heads at (2,3,0) and (6,3,0), it is (-4,0,0).
        Vector3 H = physicsVector1.headGO.transform.position - physicsVector2.headGO.transform.position;

        if(resultantVector == null)
        {
            GameObject temp = GameObject.Instantiate(physicsVectorPrefab);
            resultantVector = temp.GetComponent<PhysicsVector>();
            // The resultant's three collider flags are off, and its position comes only from A and
            // B.
            resultantVector.enableHeadCollider = false;
            resultantVector.enableNadirCollider = false;
            resultantVector.enableBodyCollider = false;
            resultantVector.maxLength = 100;
            resultantVector.InitArrow(H, nadirPosition1, Color.black);
            resultantVector.headValue.gameObject.SetActive(true);
            resultantVector.OnValueChange += DescribeVectorDefinition;
            resultantVector.vectorLabelA.gameObject.SetActive(true);
            resultantVector.vectorLabelA.text =  "A";
            resultantVector.vectorLabelOp.gameObject.SetActive(true);
            resultantVector.vectorLabelOp.text =  "-";
            resultantVector.vectorLabelB.gameObject.SetActive(true);
            resultantVector.vectorLabelB.text =  "B";

        }

        
        // The head goes to the difference and the nadir to A's start. The rotation is taken only
        // after both are moved, so it follows the new nadir-to-head direction.
        resultantVector.OnVectorHeadPositionUpdate(H);
        resultantVector.OnVectorNadirPositionUpdate(nadirPosition1);
        resultantVector.SetRotation((resultantVector.headGO.transform.position - resultantVector.nadirGO.transform.position).normalized);
    }

    /// <summary>
    /// Creates a vector from the prefab, turns on head, nadir and body updates, activates it and
    /// shows both value labels.
    /// </summary>
    private PhysicsVector InitializeVector(GameObject physicsVectorPrefab, Vector3 headPosition, Vector3 nadirPosition, Color color)
    {
        var vector = GameObject.Instantiate(physicsVectorPrefab).GetComponent<PhysicsVector>();
        vector.InitArrow(nadirPosition, headPosition, color);
        vector.updatesHead = true;
        vector.updatesNadir = true;
        vector.updatesBody = true;
        vector.transform.gameObject.SetActive(true);
        vector.headValue.gameObject.SetActive(true);
        vector.nadirValue.gameObject.SetActive(true);
        return vector;
    }

    public override void DescribeVectorDefinition(PhysicsVector physicsVector)
    {
        if (physicsVector.showCoordinates)
        {
            DrawCoordinates(physicsVector);
        }

        // Only a change to A or B while that vector is selected recomputes the resultant; changes
        // raised by the resultant itself just redraw the coordinates and the line.
        if((physicsVector == physicsVector1 && physicsVector1.isSelected)
        || (physicsVector == physicsVector2 && physicsVector2.isSelected))
        {
            Vector3 vector = physicsVector1.headGO.transform.position - physicsVector2.headGO.transform.position;

            resultantVector.OnVectorHeadPositionUpdate(vector);
            // The resultant starts at the changed vector's nadir.
            resultantVector.OnVectorNadirPositionUpdate(physicsVector.nadirGO.transform.position);
            resultantVector.SetRotation((resultantVector.headGO.transform.position - resultantVector.nadirGO.transform.position).normalized);
        }

        // Rebuilt on every call, in the order B's head, A's head, resultant head.
        lineRenderer.positionCount = 3;
        lineRenderer.SetPosition(0, physicsVector2.headGO.transform.position);
        lineRenderer.SetPosition(1, physicsVector1.headGO.transform.position);
        lineRenderer.SetPosition(2, resultantVector.headGO.transform.position);
    }

    public override void SetDimension(IDimension dimension)
    {
        // Writes through the static instance rather than the receiver.
        instance.dimension = dimension;
        instance.physicsVector1.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector1.headGO.transform.position));
        instance.physicsVector1.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector1.nadirGO.transform.position));
        instance.physicsVector2.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector2.headGO.transform.position));
        instance.physicsVector2.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector2.nadirGO.transform.position));

        instance.resultantVector.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.resultantVector.headGO.transform.position));
        instance.resultantVector.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.resultantVector.nadirGO.transform.position));
    }
}
