/*
 * Replaces every arrow in the scene with three draggable arrows labelled A, B and C, made from one
 * prefab. Each arrow's OnValueChange is routed to DescribeVectorDefinition. When the selected
 * arrow changes, that method turns the other two to its direction, so all three stay parallel.
 * Instance hands out one shared object and rebuilds it once its first arrow is gone. SetDimension
 * passes every arrow end through a new IDimension.
 */
using TMPro;
using UnityEngine;

public class CollinearVectorsDefinition : VectorDefinition
{
    private static CollinearVectorsDefinition instance = null;
    private static readonly object padlock = new object();

    private CollinearVectorsDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        // Unity's Destroy takes effect at the end of the frame, so arrows from an earlier lesson
        // disappear while the three new ones take their place.
        PhysicsVector[] arrows = FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None);
        foreach (PhysicsVector arrow in arrows)
            Destroy(arrow.gameObject);

        if (physicsVector1 == null)
        {
            physicsVector1 = InitializeVector(physicsVectorPrefab, headPosition1, nadirPosition1, Color.magenta);

            physicsVector1.OnValueChange += DescribeVectorDefinition;

            physicsVector1.vectorLabelA.gameObject.SetActive(true);
            physicsVector1.vectorLabelA.text = "A";
        }

        if (physicsVector2 == null)
        {
            physicsVector2 = InitializeVector(physicsVectorPrefab, headPosition2, nadirPosition2, Color.yellow);

            physicsVector2.OnValueChange += DescribeVectorDefinition;

            physicsVector2.vectorLabelA.gameObject.SetActive(true);
            physicsVector2.vectorLabelA.text = "B";
        }

        if (physicsVector3 == null)
        {
            physicsVector3 = InitializeVector(physicsVectorPrefab, headPosition3, nadirPosition3, Color.black);

            physicsVector3.OnValueChange += DescribeVectorDefinition;

            physicsVector3.vectorLabelA.gameObject.SetActive(true);
            physicsVector3.vectorLabelA.text = "C";
        }
    }

    /// <summary>
    /// Field initializers run before the constructor body, so these defaults are already set when
    /// the arrows are placed. A runs from (4, 4) to (7, 4) and B from (0, 1) to (3, 1); C runs from
    /// (6, 1) to (9, 1). All three point along +x with length 3.
    /// </summary>
    public Vector3 headPosition1 = new Vector3(7f, 4f, 0);
    public Vector3 headPosition2 = new Vector3(3f, 1, 0);
    public Vector3 headPosition3 = new Vector3(9f, 1, 0);
    public Vector3 nadirPosition1 = new Vector3(4f, 4f, 0);
    public Vector3 nadirPosition2 = new Vector3(0, 1, 0);
    public Vector3 nadirPosition3 = new Vector3(6, 1, 0);

    public static CollinearVectorsDefinition Instance(IDimension dimension, GameObject physicsVectorPrefab)
    {
        // Only physicsVector1 is checked, and a destroyed Unity object compares equal to null, so
        // losing arrow A leads to a full rebuild that also clears B and C.
        if (instance == null || instance.physicsVector1 == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector1 == null)
                {
                    instance = new CollinearVectorsDefinition(dimension, physicsVectorPrefab);
                }
            }
        }
        return instance;
    }

    private PhysicsVector physicsVector1;
    private PhysicsVector physicsVector2;
    private PhysicsVector physicsVector3;

    private PhysicsVector InitializeVector(GameObject physicsVectorPrefab, Vector3 headPosition, Vector3 nadirPosition, Color color)
    {
        PhysicsVector physicsVector = Instantiate(physicsVectorPrefab).GetComponent<PhysicsVector>();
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

        // The isSelected test means only the arrow the user holds drives the others; the two
        // arrows being turned here do not turn anything further while unselected.
        if (physicsVector == physicsVector1 && physicsVector1.isSelected)
        {
            physicsVector2.SetRotation(physicsVector.GetDirection());
            physicsVector3.SetRotation(physicsVector.GetDirection());
        }
        else if (physicsVector == physicsVector2 && physicsVector2.isSelected)
        {
            physicsVector1.SetRotation(physicsVector.GetDirection());
            physicsVector3.SetRotation(physicsVector.GetDirection());
        }
        else if (physicsVector == physicsVector3 && physicsVector3.isSelected)
        {
            physicsVector1.SetRotation(physicsVector.GetDirection());
            physicsVector2.SetRotation(physicsVector.GetDirection());
        }
    }

    public override void SetDimension(IDimension dimension)
    {
        // Head and nadir are mapped separately through GetHeadPosition and GetNadirPosition, in
        // that order, for each of the three arrows.
        instance.dimension = dimension;

        instance.physicsVector1.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector1.headGO.transform.position));
        instance.physicsVector1.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector1.nadirGO.transform.position));

        instance.physicsVector2.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector2.headGO.transform.position));
        instance.physicsVector2.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector2.nadirGO.transform.position));

        instance.physicsVector3.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector3.headGO.transform.position));
        instance.physicsVector3.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector3.nadirGO.transform.position));
    }
}
