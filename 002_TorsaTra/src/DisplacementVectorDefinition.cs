/*
 * Replaces every arrow in the scene with two draggable position arrows from the origin, labelled
 * r_i and r_f, plus a non-interactive arrow labelled r. The r arrow runs from the tip of r_i to
 * the tip of r_f. All three report to DescribeVectorDefinition through OnValueChange. When r_i is
 * selected, that method moves r_f's nadir onto r_i's nadir. When either position arrow is
 * selected, it redraws r between the two heads. Instance shares one object and rebuilds it when
 * r_i is gone. SetDimension re-maps all arrow ends through a new IDimension.
 */
using TMPro;
using UnityEngine;

public class DisplacementVectorDefinition : VectorDefinition
{
    private static DisplacementVectorDefinition instance = null;
    private static readonly object padlock = new object();

    private DisplacementVectorDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        // Destroy arrows
        PhysicsVector[] arrows = FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None);
        foreach (PhysicsVector arrow in arrows)
            Destroy(arrow.gameObject);

        if (physicsVector1 == null)
        {
            physicsVector1 = InitializeVector(physicsVectorPrefab, headPosition1, nadirPosition1, Color.magenta);

            physicsVector1.OnValueChange += DescribeVectorDefinition;
            // A length cap of 20 applies. Body and nadir updates are switched off again after
            // InitializeVector turned them on, leaving only updatesHead true.
            physicsVector1.maxLength = 20f;
            physicsVector1.updatesBody = false;
            physicsVector1.updatesNadir = false;

            physicsVector1.vectorLabelA.gameObject.SetActive(true);
            physicsVector1.vectorLabelA.text = "r<sub>i</sub>";
        }

        if (physicsVector2 == null)
        {
            physicsVector2 = InitializeVector(physicsVectorPrefab, headPosition2, nadirPosition2, Color.yellow);
            physicsVector2.OnValueChange += DescribeVectorDefinition;
            physicsVector2.maxLength = 20f;
            physicsVector2.updatesBody = false;
            physicsVector2.updatesNadir = false;

            physicsVector2.vectorLabelA.gameObject.SetActive(true);
            physicsVector2.vectorLabelA.text = "r<sub>f</sub>";
        }

        if (displacementVector == null)
        {
            GameObject displacement = Instantiate(physicsVectorPrefab);
            displacementVector = displacement.GetComponent<PhysicsVector>();

            // Coordinates are hidden for r, so DescribeVectorDefinition skips DrawCoordinates when
            // r is the arrow that changed.
            displacementVector.showCoordinates = false;
            displacementVector.enableHeadCollider = false;
            displacementVector.enableNadirCollider = false;
            displacementVector.enableBodyCollider = false;

            displacementVector.maxLength = 100f;
            // Both arguments are heads, with r_i's head passed as the nadir. The update calls
            // below then place r from the current r_i head to the current r_f head.
            displacementVector.InitArrow(headPosition1, headPosition2, Color.magenta);
            displacementVector.OnValueChange += DescribeVectorDefinition;

            displacementVector.vectorLabelA.gameObject.SetActive(true);
            displacementVector.vectorLabelA.text = "r";
        }
        // With the defaults, r runs from (2, 3, 0) to (6, 3, 0). That gives a displacement of (4,
        // 0, 0) with length 4, and the rotation below gets direction (1, 0, 0).
        displacementVector.OnVectorHeadPositionUpdate(physicsVector2.headGO.transform.position);
        displacementVector.OnVectorNadirPositionUpdate(physicsVector1.headGO.transform.position);
        displacementVector.SetRotation((physicsVector2.headGO.transform.position - physicsVector1.headGO.transform.position).normalized);

    }

    public Vector3 headPosition1 = new Vector3(2f, 3f, 0);
    public Vector3 headPosition2 = new Vector3(6f, 3f, 0);
    public Vector3 nadirPosition1 = Vector3.zero;
    public Vector3 nadirPosition2 = Vector3.zero;

    public Color vector1Color = Color.magenta;
    public Color vector2Color = Color.yellow;

    public static DisplacementVectorDefinition Instance(IDimension dimension, GameObject physicsVectorPrefab)
    {
        // Only r_i is checked. A destroyed Unity object compares equal to null, so losing r_i
        // rebuilds everything, while losing r_f or r alone does not.
        if (instance == null || instance.physicsVector1 == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector1 == null)
                {
                    instance = new DisplacementVectorDefinition(dimension, physicsVectorPrefab);
                }
            }
        }
        return instance;
    }

    private PhysicsVector physicsVector1;
    private PhysicsVector physicsVector2;
    private PhysicsVector displacementVector;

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
        if (physicsVector.showCoordinates)
        {
            DrawCoordinates(physicsVector);
        }

        if (physicsVector == physicsVector1 && physicsVector1.isSelected)
        {
            // r_f is kept on the same origin as r_i, and its direction is recomputed from its own
            // head and new nadir. For example, with r_i's nadir moved to (1, 0, 0) and r_f's head
            // at (6, 3, 0), r_f points along (5, 3, 0) normalized.
            physicsVector2.OnVectorNadirPositionUpdate(physicsVector.nadirGO.transform.position);
            physicsVector2.SetRotation((physicsVector2.headGO.transform.position - physicsVector2.nadirGO.transform.position).normalized);
        }

        // This is a separate if rather than an else, so a change to r_i first re-anchors r_f and
        // then redraws r. && binds tighter than ||.
        if (physicsVector == physicsVector1 && physicsVector1.isSelected || physicsVector == physicsVector2 && physicsVector2.isSelected)
        {
            displacementVector.OnVectorHeadPositionUpdate(physicsVector2.headGO.transform.position);
            displacementVector.OnVectorNadirPositionUpdate(physicsVector1.headGO.transform.position);
            displacementVector.SetRotation((physicsVector2.headGO.transform.position - physicsVector1.headGO.transform.position).normalized);
        }
    }

    public override void SetDimension(IDimension dimension)
    {
        // SetDimension works on the static instance and maps each arrow's head, then its nadir,
        // through the chosen IDimension.
        instance.dimension = dimension;

        instance.physicsVector1.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector1.headGO.transform.position));
        instance.physicsVector1.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector1.nadirGO.transform.position));

        instance.physicsVector2.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector2.headGO.transform.position));
        instance.physicsVector2.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector2.nadirGO.transform.position));

        instance.displacementVector.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.displacementVector.headGO.transform.position));
        instance.displacementVector.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.displacementVector.nadirGO.transform.position));
    }
}
