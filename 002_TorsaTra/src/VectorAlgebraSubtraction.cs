/*
 * Shows two arrows, A and B, and a third arrow whose tip sits at A's head minus B's head, labelled
 * A - B. One instance is kept through the static accessor. Its constructor removes every
 * PhysicsVector already present and then builds the three arrows. Each arrow's OnValueChange calls
 * DescribeVectorDefinition, which rewrites coordinate text and recomputes the difference when A or
 * B is the selected arrow. SetDimension re-maps all head and nadir points into a new IDimension.
 */
using UnityEngine;

public class VectorAlgebraSubtraction : VectorDefinition
{   
    private static VectorAlgebraSubtraction instance = null;
    private static readonly object padlock = new object();

    private PhysicsVector physicsVector1;
    private PhysicsVector physicsVector2;
    private PhysicsVector resultantVector;

    /// <summary>
    /// A new instance is made when none exists or when its first arrow compares equal to null,
    /// which Unity also reports for destroyed objects. The repeated check under the lock keeps two
    /// callers from both constructing. Otherwise the existing instance is returned unchanged.
    /// </summary>
    public static VectorAlgebraSubtraction Instance(IDimension dimension, GameObject physicsVectorPrefab)
    {
        if (instance == null || instance.physicsVector1 == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector1 == null)
                {
                    instance = new VectorAlgebraSubtraction(dimension, physicsVectorPrefab);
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

    private VectorAlgebraSubtraction(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        // Runs before the new arrows are instantiated, so only arrows from an earlier setup are
        // removed.
        foreach (PhysicsVector physicsVector in FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None))
        {
            Destroy(physicsVector.gameObject);
        }

        if (physicsVector1 == null)
        {
            // Colors are given as RGB components in the 0 to 1 range.
            physicsVector1 = InitializeVector(physicsVectorPrefab, headPosition1, nadirPosition1, new Color(1, 0.003921569f, 0.9490196f));
            physicsVector1.OnValueChange += DescribeVectorDefinition;
            physicsVector1.maxLength = 20f;
            physicsVector1.updatesBody = false;
            // Undoes two of the flags that InitializeVector enabled, leaving A with only head
            // updates.
            physicsVector1.updatesNadir = false;


            physicsVector1.vectorLabelA.gameObject.SetActive(true);   
            physicsVector1.vectorLabelA.text = "A";
        }

        if (physicsVector2 == null)
        {
            physicsVector2 = InitializeVector(physicsVectorPrefab, headPosition2, nadirPosition2, new Color(1, 0.4f, 0));
            physicsVector2.OnValueChange += DescribeVectorDefinition;
            physicsVector2.maxLength = 20f;
            physicsVector2.updatesBody = false;
            physicsVector2.updatesNadir = false;            

            physicsVector2.vectorLabelA.gameObject.SetActive(true);
            physicsVector2.vectorLabelA.text = "B";
        }

        // Subtracts B's head from A's head; the defaults give (2,3,0) - (6,3,0) = (-4,0,0).
        Vector3 resultantHeadPosition = physicsVector1.headGO.transform.position - physicsVector2.headGO.transform.position;                

        if (resultantVector == null)
        {
            // Resultant vector (initial placeholder)
            GameObject vectorObj = Instantiate(physicsVectorPrefab);

            resultantVector = vectorObj.GetComponent<PhysicsVector>();
            resultantVector.enableHeadCollider = false;
            resultantVector.enableNadirCollider = false;
            resultantVector.enableBodyCollider = false;

            // With A and B each capped at 20, their difference is at most 40 long, within this
            // cap.
            resultantVector.maxLength = 100;
           
            resultantVector.InitArrow(resultantHeadPosition, nadirPosition1, new Color(0, 0, 0.8f));
            resultantVector.headValue.gameObject.SetActive(true);

            resultantVector.OnValueChange += DescribeVectorDefinition;

            resultantVector.vectorLabelA.gameObject.SetActive(true);
            resultantVector.vectorLabelA.text = "A";

            resultantVector.vectorLabelOp.gameObject.SetActive(true);
            // Together with the A and B labels, this makes the difference arrow read A - B.
            resultantVector.vectorLabelOp.text = "-";

            resultantVector.vectorLabelB.gameObject.SetActive(true);
            resultantVector.vectorLabelB.text = "B";
        }
        resultantVector.OnVectorHeadPositionUpdate(resultantHeadPosition);
        resultantVector.OnVectorNadirPositionUpdate(nadirPosition1);
        // Uses the normalized direction from nadir to head; for (-4,0,0) over the origin this is
        // (-1, 0, 0).
        resultantVector.SetRotation((resultantVector.headGO.transform.position - resultantVector.nadirGO.transform.position).normalized);
    }

    /// <summary>
    /// Instantiates the prefab, initializes it with the given points and color, and enables all
    /// update flags and both coordinate labels; the caller then turns off the flags it does not
    /// want.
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

        // && binds tighter than ||, so only a selected A or a selected B triggers the
        // recomputation; the difference arrow's own events only redraw coordinates.
        if (physicsVector == physicsVector1 && physicsVector1.isSelected || physicsVector == physicsVector2 && physicsVector2.isSelected)
        {            
            Vector3 resultantHeadPosition = physicsVector1.headGO.transform.position - physicsVector2.headGO.transform.position;

            resultantVector.OnVectorHeadPositionUpdate(resultantHeadPosition);
            // The difference arrow's tail moves to the nadir of the arrow that changed.
            resultantVector.OnVectorNadirPositionUpdate(physicsVector.nadirGO.transform.position);

            resultantVector.SetRotation((resultantVector.headGO.transform.position - resultantVector.nadirGO.transform.position).normalized);            
        }
    }

    /// <summary>
    /// Applies the new dimension to the static instance, then maps each head and nadir of A, B and
    /// the difference through it in turn.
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
