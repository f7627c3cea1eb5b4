/*
 * Builds a scene with two draggable arrows: vector A, and a second arrow whose head is placed at
 * the componentwise reciprocal of A's head. Calling Instance destroys every PhysicsVector already
 * in the scene, creates both arrows from the prefab and subscribes DescribeVectorDefinition to
 * their OnValueChange events. When A changes while it is selected, UpdateReciprocalVector
 * recomputes the second head and turns that arrow toward it. SetDimension passes all four
 * endpoints through the given IDimension and reapplies them.
 */
using TMPro;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

public class ReciprocalVectorDefinition : VectorDefinition
{
    /// <summary>
    /// Shared instance. It is rebuilt whenever it is null or its vector A has been destroyed, for
    /// example after another definition's constructor cleared every PhysicsVector in the scene.
    /// </summary>
    private static ReciprocalVectorDefinition instance = null;
    private static readonly object padlock = new object();

    private PhysicsVector physicsVector1;
    private PhysicsVector reciprocalVector;
    private Vector3 offset;

    public Vector3 headPosition1 = new Vector3(2, 3, 0);
    public Vector3 headPosition2 = new Vector3(1, 1, 0);
    public Vector3 nadirPosition1 = Vector3.zero;
    public Vector3 nadirPosition2 = Vector3.zero;

    public Color vector1Color = Color.magenta; // Defines color of vector A.
    public Color vector2Color = Color.yellow; // Defines color of the reciprocal vector.

    public static ReciprocalVectorDefinition Instance(IDimension dimension,
        GameObject physicsVectorPrefab)
    {
        // Double-checked lock: the outer test avoids locking once an instance exists, and the
        // inner test keeps two callers from both constructing one. A destroyed Unity object
        // compares equal to null, so a lost arrow also triggers a rebuild.
        if (instance == null || instance.physicsVector1 == null)
        {
            lock (padlock)
            {
                if (instance == null || instance.physicsVector1 == null)
                {
                    instance = new ReciprocalVectorDefinition(dimension, physicsVectorPrefab);
                }
            }
        }

        return instance;
    }

    private ReciprocalVectorDefinition(IDimension dimension, GameObject physicsVectorPrefab) : base(dimension)
    {
        // Removes arrows left by whichever definition was shown before. Unity defers Destroy to
        // the end of the frame, so the arrows created below are not affected.
        foreach (var existingVector in FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None))
        {
            Destroy(existingVector.gameObject);
        }

        if (physicsVector1 == null)
        {
            // Field initializers run before this constructor body, so headPosition1 and
            // nadirPosition1 already hold their declared defaults here.
            this.physicsVector1 = InitializeVector(physicsVectorPrefab, headPosition1, nadirPosition1, Color.magenta);
            physicsVector1.OnValueChange += DescribeVectorDefinition;
            // A is capped at length 20. The reciprocal arrow gets no cap because its components
            // reach 1000 when A's head nears or crosses zero.
            physicsVector1.maxLength = 20f;
            physicsVector1.vectorLabelA.gameObject.SetActive(true);
            physicsVector1.vectorLabelA.text = "A";
        }

        if (reciprocalVector == null)
        {
            this.reciprocalVector = InitializeVector(physicsVectorPrefab, headPosition2, nadirPosition2, Color.yellow);
            reciprocalVector.OnValueChange += DescribeVectorDefinition;
            reciprocalVector.maxLength = float.PositiveInfinity;
        }

        offset = reciprocalVector.headGO.transform.position - physicsVector1.headGO.transform.position;
        // Places the second arrow at the reciprocal of A's starting head: (2, 3, 0) maps to (0.5,
        // 0.333, 0).
        UpdateReciprocalVector(physicsVector1);
    }

    private PhysicsVector InitializeVector(GameObject physicsVectorPrefab, Vector3 headPosition, Vector3 nadirPosition,
        Color color)
    {
        // Instantiates the prefab and takes its PhysicsVector component. It then sets the
        // endpoints and color, enables head, nadir and body updates, and activates the object and
        // both value labels.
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
        // Coordinates are redrawn for whichever arrow raised the event. Recomputation runs only
        // for a selected A, so changes to the second arrow, whether dragged or set from here,
        // never start another recomputation.
        DrawCoordinates(physicsVector);

        if (physicsVector == physicsVector1 && physicsVector1.isSelected)
        {
            UpdateReciprocalVector(physicsVector);
        }
    }

    private void UpdateReciprocalVector(PhysicsVector physicsVector)
    {
        // Each component is floored at 0.001 so that 1/x never divides by zero. Zero or negative
        // coordinates give 1000, but a head with no depth (z within 0.001 of 0) keeps z at 0; for
        // example, a head at (2, 0, -3) maps to (0.5, 1000, 1000) and one at (2, 4, 0) to (0.5, 0.25, 0).
        var newX = Mathf.Clamp(physicsVector.headGO.transform.position.x, 0.001f,
            physicsVector.headGO.transform.position.x);
        var newY = Mathf.Clamp(physicsVector.headGO.transform.position.y, 0.001f,
            physicsVector.headGO.transform.position.y);
        var newZ = Mathf.Clamp(physicsVector.headGO.transform.position.z, 0.001f,
            physicsVector.headGO.transform.position.z);

        var newPosition = new Vector3(1 / newX, 1 / newY, Mathf.Abs(physicsVector.headGO.transform.position.z) < 0.001f ? 0 : 1 / newZ);

        reciprocalVector.OnVectorHeadPositionUpdate(newPosition);
        // Turns the arrow from its current nadir toward the new head; only the normalized
        // direction is passed.
        reciprocalVector.SetRotation((newPosition - reciprocalVector.nadirGO.transform.position).normalized);
    }

    public override void SetDimension(IDimension dimension)
    {
        // Writes through the static instance rather than this, so the instance must already exist.
        instance.dimension = dimension;
        instance.physicsVector1.OnVectorHeadPositionUpdate(dimension.GetHeadPosition(instance.physicsVector1.headGO
            .transform.position));
        instance.physicsVector1.OnVectorNadirPositionUpdate(dimension.GetNadirPosition(instance.physicsVector1.nadirGO
            .transform.position));
        instance.reciprocalVector.OnVectorHeadPositionUpdate(
            dimension.GetHeadPosition(instance.reciprocalVector.headGO.transform.position));
        instance.reciprocalVector.OnVectorNadirPositionUpdate(
            dimension.GetNadirPosition(instance.reciprocalVector.nadirGO.transform.position));
    }
}
