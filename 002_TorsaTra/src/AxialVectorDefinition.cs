/*
 * Builds one shared set of nine arrow vectors from prefab copies, each starting at a fixed head
 * and nadir point, and keeps their coordinate readouts current. Instance creates or rebuilds that
 * set. The private constructor first clears every PhysicsVector already in the scene, then spawns
 * the new arrows and routes each arrow's OnValueChange to DescribeVectorDefinition. SetDimension
 * later moves all nine heads and nadirs through a new IDimension. The constructor reads the head
 * and nadir fields when it builds the arrows, so editing those fields later does not move arrows
 * that already exist.
 */
using Unity.Collections;
using UnityEngine;

public class AxialVectorDefinition : VectorDefinition

{
    /// <summary>
    /// The nine arrows this instance owns; physicsVector1 also serves as the check in Instance for
    /// whether the set still exists.
    /// </summary>
    PhysicsVector physicsVector1;
    PhysicsVector physicsVector2;
    PhysicsVector physicsVector3;
    PhysicsVector physicsVector4;
    PhysicsVector physicsVector5;
    PhysicsVector physicsVector6;
    PhysicsVector physicsVector7;
    PhysicsVector physicsVector8;
    PhysicsVector physicsVector9;

    /// <summary>
    /// Start points for the nine arrow heads, paired by number with the nadirPositionN fields
    /// below; all lie in the z = 0 plane.
    /// </summary>
    public Vector3 headPosition1 = new Vector3(3, 0, 0);
    public Vector3 headPosition2 = new Vector3(2.17f, 2.07f, 0);
    public Vector3 headPosition3 = new Vector3(0.2376f, 2.9403f, 0);
    public Vector3 headPosition4 = new Vector3(-1.782f, 2.33442f, 0);
    public Vector3 headPosition5 = new Vector3(-2.89278f, 0.5643f, 0);
    public Vector3 headPosition6 = new Vector3(-2.5245f, -1.49688f, 0);
    public Vector3 headPosition7 = new Vector3(-0.86724f, -2.81556f, 0);
    public Vector3 headPosition8 = new Vector3(1.22364f, -2.68488f, 0);
    public Vector3 headPosition9 = new Vector3(2.69082f, -1.17018f, 0);

    /// <summary>
    /// Start points for the nine nadirs, matched to headPositionN of the same number.
    /// </summary>
    public Vector3 nadirPosition1 = new Vector3(3, 2, 0);
    public Vector3 nadirPosition2 = new Vector3(.92f, 3.53f, 0);
    public Vector3 nadirPosition3 = new Vector3(-1.7226f, 3.09474f, 0);
    public Vector3 nadirPosition4 = new Vector3(-3.33828f, 1.14048f, 0);
    public Vector3 nadirPosition5 = new Vector3(-3.26106f, -1.35432f, 0);
    public Vector3 nadirPosition6 = new Vector3(-1.50282f, -3.19572f, 0);
    public Vector3 nadirPosition7 = new Vector3(1.00386f, -3.39174f, 0);
    public Vector3 nadirPosition8 = new Vector3(3.01158f, -1.86516f, 0);
    public Vector3 nadirPosition9 = new Vector3(3.4749f, .60588f, 0);

    /// <summary>
    /// The single shared instance, and the object that Instance locks while building it.
    /// </summary>
    private static AxialVectorDefinition instance =  null;
    private static readonly object padlock = new object();

    /// <summary>
    /// Builds a new instance when none exists or when physicsVector1 compares equal to null, which
    /// for a Unity object also covers one that has been destroyed. The test is repeated inside the
    /// lock, so two callers that both pass the first test cannot both build an instance. When an
    /// existing instance is returned, the dimension and prefab arguments are ignored.
    /// </summary>
    public static AxialVectorDefinition Instance(IDimension dimension, GameObject physicsVectorPrefab)
    {
        if (instance == null || instance.physicsVector1 == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector1 == null)
                {
                    instance = new AxialVectorDefinition(dimension, physicsVectorPrefab);
                }
            }
        }
        return instance;
    }




    /// <summary>
    /// The steps run in a fixed order: clear the old arrows, spawn nine new ones, subscribe to
    /// their change events, then start the staggered fade.
    /// </summary>
    private AxialVectorDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        // Removes every PhysicsVector in the scene, including arrows from an earlier instance, so
        // only the nine built here remain. Destroy takes effect at the end of the frame, so the
        // old objects still exist while the new ones are created.
        foreach (PhysicsVector v in FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None))
        {
            Destroy(v.gameObject);
        }

        // Arrows 1 to 3 are green and arrows 4 to 9 are magenta.
        physicsVector1 = NewPhysicsVector(physicsVectorPrefab, nadirPosition1, headPosition1, Color.green);
        physicsVector2 = NewPhysicsVector(physicsVectorPrefab, nadirPosition2, headPosition2, Color.green);
        physicsVector3 = NewPhysicsVector(physicsVectorPrefab, nadirPosition3, headPosition3, Color.green);
        physicsVector4 = NewPhysicsVector(physicsVectorPrefab, nadirPosition4, headPosition4, Color.magenta);
        physicsVector5 = NewPhysicsVector(physicsVectorPrefab, nadirPosition5, headPosition5, Color.magenta);
        physicsVector6 = NewPhysicsVector(physicsVectorPrefab, nadirPosition6, headPosition6, Color.magenta);
        physicsVector7 = NewPhysicsVector(physicsVectorPrefab, nadirPosition7, headPosition7, Color.magenta);
        physicsVector8 = NewPhysicsVector(physicsVectorPrefab, nadirPosition8, headPosition8, Color.magenta);
        physicsVector9 = NewPhysicsVector(physicsVectorPrefab, nadirPosition9, headPosition9, Color.magenta);

        // Each arrow reports its own changes, so only the arrow that changed has its coordinates
        // redrawn.
        physicsVector1.OnValueChange += DescribeVectorDefinition;
        physicsVector2.OnValueChange += DescribeVectorDefinition;
        physicsVector3.OnValueChange += DescribeVectorDefinition;
        physicsVector4.OnValueChange += DescribeVectorDefinition;
        physicsVector5.OnValueChange += DescribeVectorDefinition;
        physicsVector6.OnValueChange += DescribeVectorDefinition;
        physicsVector7.OnValueChange += DescribeVectorDefinition;
        physicsVector8.OnValueChange += DescribeVectorDefinition;
        physicsVector9.OnValueChange += DescribeVectorDefinition;

        // Each fade delay is 0.1 longer than the one before, so the nine animations begin one
        // after another, from 0 up to 0.8.
        physicsVector1.AnimateFadeInFadeOut(0);
        physicsVector2.AnimateFadeInFadeOut(0.1f);
        physicsVector3.AnimateFadeInFadeOut(0.2f);
        physicsVector4.AnimateFadeInFadeOut(0.3f);
        physicsVector5.AnimateFadeInFadeOut(0.4f);
        physicsVector6.AnimateFadeInFadeOut(0.5f);
        physicsVector7.AnimateFadeInFadeOut(0.6f);
        physicsVector8.AnimateFadeInFadeOut(0.7f);
        physicsVector9.AnimateFadeInFadeOut(0.8f);
    }

    /// <summary>
    /// Spawns one prefab copy and configures it; the prefab's root must carry a PhysicsVector, or
    /// the next call fails on a null component. Callers pass nadirPositionN as the second argument
    /// and headPositionN as the third, so InitArrow receives headPositionN first and nadirPositionN
    /// second.
    /// </summary>
    PhysicsVector NewPhysicsVector(GameObject physicsVectorPrefab, Vector3 headPosition, Vector3 nadirPosition, Color vectorColor)
    {
        PhysicsVector physicsVector = Instantiate(physicsVectorPrefab).GetComponent<PhysicsVector>();
        physicsVector.InitArrow(nadirPosition, headPosition, vectorColor);
        physicsVector.updatesHead = false;
        physicsVector.updatesNadir = false;
        physicsVector.updatesBody = false;
        // Activates both the root and the head value label, so the arrow shows even if the prefab
        // is saved inactive.
        physicsVector.transform.gameObject.SetActive(true);
        physicsVector.headValue.gameObject.SetActive(true);

        return physicsVector;
    }

    /// <summary>
    /// Called from every arrow's OnValueChange; it passes the arrow that changed to DrawCoordinates
    /// from the base class.
    /// </summary>
    public override void DescribeVectorDefinition(PhysicsVector physicsVector)
    {
        DrawCoordinates(physicsVector);
    }

    /// <summary>
    /// Stores the new dimension, then moves each arrow's head and nadir to the dimension's mapping
    /// of their current world positions: head before nadir, arrows 1 to 9 in order. It writes to
    /// the static instance rather than to this object, so Instance must have run first, and the
    /// shared arrows change no matter which object the call is made on.
    /// </summary>
    public override void SetDimension(IDimension dimension)
    {
        AxialVectorDefinition.instance.dimension = dimension;

        // Every pair follows the same pattern: read the world position of headGO or nadirGO, map
        // it with GetHeadPosition or GetNadirPosition, and push the result back through the
        // matching update method.
        AxialVectorDefinition.instance.physicsVector1.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(AxialVectorDefinition.instance.physicsVector1.headGO.transform.position));
        AxialVectorDefinition.instance.physicsVector1.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(AxialVectorDefinition.instance.physicsVector1.nadirGO.transform.position));

        AxialVectorDefinition.instance.physicsVector2.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(AxialVectorDefinition.instance.physicsVector2.headGO.transform.position));
        AxialVectorDefinition.instance.physicsVector2.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(AxialVectorDefinition.instance.physicsVector2.nadirGO.transform.position));

        AxialVectorDefinition.instance.physicsVector3.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(AxialVectorDefinition.instance.physicsVector3.headGO.transform.position));
        AxialVectorDefinition.instance.physicsVector3.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(AxialVectorDefinition.instance.physicsVector3.nadirGO.transform.position));

        AxialVectorDefinition.instance.physicsVector4.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(AxialVectorDefinition.instance.physicsVector4.headGO.transform.position));
        AxialVectorDefinition.instance.physicsVector4.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(AxialVectorDefinition.instance.physicsVector4.nadirGO.transform.position));

        AxialVectorDefinition.instance.physicsVector5.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(AxialVectorDefinition.instance.physicsVector5.headGO.transform.position));
        AxialVectorDefinition.instance.physicsVector5.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(AxialVectorDefinition.instance.physicsVector5.nadirGO.transform.position));

        AxialVectorDefinition.instance.physicsVector6.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(AxialVectorDefinition.instance.physicsVector6.headGO.transform.position));
        AxialVectorDefinition.instance.physicsVector6.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(AxialVectorDefinition.instance.physicsVector6.nadirGO.transform.position));

        AxialVectorDefinition.instance.physicsVector7.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(AxialVectorDefinition.instance.physicsVector7.headGO.transform.position));
        AxialVectorDefinition.instance.physicsVector7.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(AxialVectorDefinition.instance.physicsVector7.nadirGO.transform.position));

        AxialVectorDefinition.instance.physicsVector8.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(AxialVectorDefinition.instance.physicsVector8.headGO.transform.position));
        AxialVectorDefinition.instance.physicsVector8.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(AxialVectorDefinition.instance.physicsVector8.nadirGO.transform.position));

        AxialVectorDefinition.instance.physicsVector9.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(AxialVectorDefinition.instance.physicsVector9.headGO.transform.position));
        AxialVectorDefinition.instance.physicsVector9.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(AxialVectorDefinition.instance.physicsVector9.nadirGO.transform.position));
    }
}
