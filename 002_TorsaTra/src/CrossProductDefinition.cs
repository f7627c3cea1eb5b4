/*
 * Replaces every arrow in the scene with two draggable arrows, A and B, and a third,
 * non-interactive arrow showing A x B. The result is computed from the world positions of A's and
 * B's heads. Every arrow's OnValueChange goes to DescribeVectorDefinition. When A or B is
 * selected, that method recomputes the cross product and redraws the result arrow from the changed
 * arrow's nadir. Instance keeps one shared object and rebuilds it if any of the three arrows is
 * missing. SetDimension maps all six ends through a new IDimension.
 */
using TMPro;
using UnityEngine;

public class CrossProductDefinition : VectorDefinition
{
    private static CrossProductDefinition instance = null;
    private static readonly object padlock = new object();

    private CrossProductDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        PhysicsVector[] arrows = FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None);
        foreach (PhysicsVector arrow in arrows)
            Destroy(arrow.gameObject);

        if (physicsVector1 == null)
        {
            physicsVector1 = InitializeVector(physicsVectorPrefab, headPosition1, nadirPosition1, Color.magenta);

            physicsVector1.OnValueChange += DescribeVectorDefinition;
            // A cap of 20 is applied to each input. InitializeVector set all three update flags
            // on, and the lines below turn body and nadir updates off again, so only updatesHead
            // stays true.
            physicsVector1.maxLength = 20f;

            physicsVector1.updatesBody = false;
            physicsVector1.updatesNadir = false;

            physicsVector1.vectorLabelA.gameObject.SetActive(true);
            physicsVector1.vectorLabelA.text = "A";
        }

        if (physicsVector2 == null)
        {
            physicsVector2 = InitializeVector(physicsVectorPrefab, headPosition2, nadirPosition2, Color.yellow);

            physicsVector2.OnValueChange += DescribeVectorDefinition;
            physicsVector2.maxLength = 20f;

            physicsVector2.updatesBody = false;
            physicsVector2.updatesNadir = false;

            physicsVector2.vectorLabelA.gameObject.SetActive(true);
            physicsVector2.vectorLabelA.text = "B";
        }

        // The cross product uses head positions directly, which match the vectors only while both
        // nadirs sit at the origin. With the defaults, (2, 3, 0) x (6, 3, 0) = (0, 0, 2*3 - 3*6) =
        // (0, 0, -12).
        Vector3 headPosition = Vector3.Cross(physicsVector1.headGO.transform.position, physicsVector2.headGO.transform.position);
        if (resultantVector == null)
        {
            GameObject cross = Instantiate(physicsVectorPrefab);
            resultantVector = cross.GetComponent<PhysicsVector>();

            resultantVector.enableHeadCollider = false;
            resultantVector.enableNadirCollider = false;
            resultantVector.enableBodyCollider = false;

            // The result's length is not capped, since it can exceed its inputs. Two inputs of
            // length 20 that are at right angles give a result of length 400.
            resultantVector.maxLength = float.PositiveInfinity;
            // InitArrow's first argument is the nadir, so the arrow is briefly set up reversed.
            // The two update calls and SetRotation that follow set its true head, nadir and
            // direction.
            resultantVector.InitArrow(headPosition, nadirPosition1, Color.magenta);
            resultantVector.headValue.gameObject.SetActive(true);

            resultantVector.OnValueChange += DescribeVectorDefinition;

            resultantVector.vectorLabelA.gameObject.SetActive(true);
            resultantVector.vectorLabelA.text = "A";

            resultantVector.vectorLabelOp.gameObject.SetActive(true);
            resultantVector.vectorLabelOp.text = "x";

            resultantVector.vectorLabelB.gameObject.SetActive(true);
            resultantVector.vectorLabelB.text = "B";
        }
        resultantVector.OnVectorHeadPositionUpdate(headPosition);
        resultantVector.OnVectorNadirPositionUpdate(nadirPosition1);
        // For the default positions, head (0, 0, -12) minus nadir (0, 0, 0) normalizes to (0, 0,
        // -1), so the result points straight along -z.
        resultantVector.SetRotation((resultantVector.headGO.transform.position - resultantVector.nadirGO.transform.position).normalized);
    }

    public Vector3 headPosition1 = new Vector3(2f, 3f, 0);
    public Vector3 headPosition2 = new Vector3(6f, 3f, 0);
    public Vector3 nadirPosition1 = Vector3.zero;
    public Vector3 nadirPosition2 = Vector3.zero;

    public Color vector1Color = Color.magenta;
    public Color vector2Color = Color.yellow;

    /// <summary>
    /// One shared instance is made on first call; later calls return it and ignore their arguments,
    /// unless its arrows have been destroyed, in which case a new instance is made.
    /// </summary>
    public static CrossProductDefinition Instance(IDimension dimension, GameObject physicsVectorPrefab)
    {
        if (instance == null || instance.physicsVector1 == null || instance.physicsVector2 == null || instance.resultantVector == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector1 == null || instance.physicsVector2 == null || instance.resultantVector == null)
                {
                    instance = new CrossProductDefinition(dimension, physicsVectorPrefab);
                }
            }
        }
        return instance;
    }

    private PhysicsVector physicsVector1;
    private PhysicsVector physicsVector2;
    private PhysicsVector resultantVector;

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
        // DrawCoordinates runs only for arrows with showCoordinates set, which this class leaves
        // at its prefab value.
        if (physicsVector.showCoordinates)
        {
            DrawCoordinates(physicsVector);
        }

        // && binds tighter than ||, so the test reads (A changed and selected) or (B changed and
        // selected). Changes raised by the result arrow itself skip the recompute.
        if (physicsVector == physicsVector1 && physicsVector1.isSelected || physicsVector == physicsVector2 && physicsVector2.isSelected)
        {
            Vector3 headPosition = Vector3.Cross(physicsVector1.headGO.transform.position, physicsVector2.headGO.transform.position);
            resultantVector.OnVectorHeadPositionUpdate(headPosition);
            // The result is anchored at the nadir of whichever input changed, which stays at the
            // origin as long as the input nadirs are not moved.
            resultantVector.OnVectorNadirPositionUpdate(physicsVector.nadirGO.transform.position);
            resultantVector.SetRotation((resultantVector.headGO.transform.position - resultantVector.nadirGO.transform.position).normalized);
        }
    }

    public override void SetDimension(IDimension dimension)
    {
        // SetDimension goes through the static instance, and maps each arrow's head and then its
        // nadir via the chosen IDimension.
        instance.dimension = dimension;

        instance.physicsVector1.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector1.headGO.transform.position));
        instance.physicsVector1.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector1.nadirGO.transform.position));

        instance.physicsVector2.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector2.headGO.transform.position));
        instance.physicsVector2.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector2.nadirGO.transform.position));

        instance.resultantVector.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.resultantVector.headGO.transform.position));
        instance.resultantVector.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.resultantVector.nadirGO.transform.position));
    }
}
