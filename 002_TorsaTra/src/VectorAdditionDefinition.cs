/*
 * Shows two arrows, A and B, a third arrow for their sum, and a three-point line through A's head,
 * the sum's head and B's head. A static accessor builds one instance. Its constructor first
 * removes every PhysicsVector already in the scene and then spawns the three arrows. Each arrow's
 * OnValueChange calls DescribeVectorDefinition, which refreshes the coordinate text, moves the sum
 * when A or B is the selected arrow, and redraws the line. SetDimension passes all six head and
 * nadir points through a new IDimension.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

public class VectorAdditionDefinition : VectorDefinition
{
    private static VectorAdditionDefinition instance = null;
    private static readonly object padlock = new object();

    private PhysicsVector physicsVector1;
    private PhysicsVector physicsVector2;
    private PhysicsVector resultantVector;
    private LineRenderer lineRenderer;

    /// <summary>
    /// Builds a new instance when none exists or when the stored first arrow compares equal to
    /// null, which for a Unity object also holds once it has been destroyed. The check is repeated
    /// inside the lock so two callers cannot both construct. Later calls ignore their arguments.
    /// </summary>
    public static VectorAdditionDefinition Instance(IDimension dimension, GameObject physicsVectorPrefab, LineRenderer lineRenderer)
    {
        if (instance == null || instance.physicsVector1 == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector1 == null)
                {
                    instance = new VectorAdditionDefinition(dimension, physicsVectorPrefab, lineRenderer);
                }
            }
        }

        return instance;
    }


    // Define the default starting points for vector 1 and vector 2 in 2D.
    public Vector3 headPosition1 = new Vector3(2.0f, 3.0f, 0f);  // Default position for vector 1's starting point
    public Vector3 headPosition2 = new Vector3(6.0f, 3.0f, 0f);  // Default position for vector 2's starting point

    // Nadir positions remain static at the origin for both vectors
    public Vector3 nadirPosition1 = Vector3.zero;
    public Vector3 nadirPosition2 = Vector3.zero;

    // Colors for vector 1 and vector 2
    public Color vector1Color = Color.magenta;
    public Color vector2Color = Color.yellow;

    /// <summary>
    /// The public position and color fields already hold their initializer values here, because C#
    /// runs field initializers before the constructor body.
    /// </summary>
    private VectorAdditionDefinition(IDimension dimension, GameObject physicsVectorPrefab, LineRenderer lineRenderer) : base(dimension)
    {
        this.lineRenderer = lineRenderer;

        // The search runs before any new arrow is instantiated, so the three arrows built below
        // are not in the list.
        foreach (PhysicsVector physicsVector in FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None))
        {
            Destroy(physicsVector.gameObject);
        }        

        if (physicsVector1 == null)
        {
            physicsVector1 = InitializeVector(physicsVectorPrefab, headPosition1, nadirPosition1, Color.magenta);
            physicsVector1.OnValueChange += DescribeVectorDefinition;
            physicsVector1.maxLength = 20f;
            // InitializeVector switched head, nadir and body updates on, and these two lines
            // switch nadir and body off again, leaving only head updates for A.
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

        // Adds the head positions; both nadirs start at the origin, so this is the tip of A + B.
        // With the defaults, (2,3,0) + (6,3,0) gives (8,6,0).
        Vector3 resultantHeadPosition = physicsVector1.headGO.transform.position + physicsVector2.headGO.transform.position;

        if (resultantVector == null)
        {
            // Resultant vector (initial placeholder)
            GameObject vectorObj = Instantiate(physicsVectorPrefab);

            resultantVector = vectorObj.GetComponent<PhysicsVector>();
            resultantVector.enableHeadCollider = false;
            resultantVector.enableNadirCollider = false;
            resultantVector.enableBodyCollider = false;

            // A and B are each capped at 20, so their sum is at most 40 long and stays under this
            // cap.
            resultantVector.maxLength = 100;
            

            resultantVector.InitArrow(resultantHeadPosition, nadirPosition1, Color.black);
           resultantVector.headValue.gameObject.SetActive(true);

            resultantVector.OnValueChange += DescribeVectorDefinition;

            resultantVector.vectorLabelA.gameObject.SetActive(true);
            resultantVector.vectorLabelA.text = "A";

            resultantVector.vectorLabelOp.gameObject.SetActive(true);
            resultantVector.vectorLabelOp.text = "+";

            resultantVector.vectorLabelB.gameObject.SetActive(true);
            resultantVector.vectorLabelB.text = "B";

        }
        resultantVector.OnVectorHeadPositionUpdate(resultantHeadPosition);
        resultantVector.OnVectorNadirPositionUpdate(nadirPosition1);
        // Direction from the sum's nadir to its head after the two updates; for a head at (8,6,0)
        // and a nadir at the origin it is (0.8, 0.6, 0).
        resultantVector.SetRotation((resultantVector.headGO.transform.position - resultantVector.nadirGO.transform.position).normalized);
    }

    /// <summary>
    /// Instantiates the prefab, initializes its PhysicsVector with the given points and color,
    /// enables all three update flags and both coordinate labels, and leaves the flags for the
    /// caller to narrow.
    /// </summary>
    private PhysicsVector InitializeVector(GameObject physicsVectorPrefab, Vector3 headPosition, Vector3 nadirPosition, Color color)
    {
        GameObject vectorObj = Instantiate(physicsVectorPrefab);
        PhysicsVector physicsVector = vectorObj.GetComponent<PhysicsVector>();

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
        
        // && binds tighter than ||, so the sum moves only when the caller is A and A is selected,
        // or B and B is selected; events raised by the sum itself skip this block.
        if (physicsVector == physicsVector1 && physicsVector1.isSelected || physicsVector == physicsVector2 && physicsVector2.isSelected)
        {
            Vector3 resultantHeadPosition = physicsVector1.headGO.transform.position + physicsVector2.headGO.transform.position;

            resultantVector.OnVectorHeadPositionUpdate(resultantHeadPosition);
            // The sum's tail follows the nadir of whichever of A or B raised the event.
            resultantVector.OnVectorNadirPositionUpdate(physicsVector.nadirGO.transform.position);

            resultantVector.SetRotation((resultantVector.headGO.transform.position - resultantVector.nadirGO.transform.position).normalized);
        }

        // Redrawn on every call; with both tails at the origin, the segments A to A + B to B
        // complete the parallelogram O, A, A + B, B.
        lineRenderer.positionCount = 3;
        lineRenderer.SetPosition(0, physicsVector1.headGO.transform.position);
        lineRenderer.SetPosition(1, resultantVector.headGO.transform.position);
        lineRenderer.SetPosition(2, physicsVector2.headGO.transform.position);
    }

    /// <summary>
    /// Works on the static instance, not on this object, and writes each head and nadir back
    /// through the new dimension for A, B and the sum in turn.
    /// </summary>
    public override void SetDimension(IDimension dimension)
    {
        instance.dimension = dimension;

        instance.physicsVector1.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector1.headGO.transform.position));
        instance.physicsVector1.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector1.nadirGO.transform.position));

        instance.physicsVector2.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector2.headGO.transform.position));
        instance.physicsVector2.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector2.nadirGO.transform.position));

        instance.resultantVector.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.resultantVector.headGO.transform.position));
        instance.resultantVector.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.resultantVector.nadirGO.transform.position));
    }
}
