/*
 * Animates point-charge pairs for Coulomb's law on top of the Formula base class: one pair
 * attracts, and a positive pair and a negative pair repel. Starting positions are captured once at
 * Start. Each new request first stops the running coroutine and restores all three pairs, so
 * animations never stack.
 */
using System.Collections;
using UnityEngine;
using Utilities;

public class Sec2CoulombsLawController : TelriRix.UI.Formula<ColuombsLawSolveType>
{
    public string definition;

    public string positiveDef;
    public string negativeDef;

    [SerializeField]
    Transform[] attraction;

    [SerializeField]
    Transform[] repultionPos;

    [SerializeField]
    Transform[] repultionNeg;

    /// <summary>
    /// These snapshots line up index by index with the three Transform arrays.
    /// </summary>
    private Vector3[] initialAttractionPositions;
    private Vector3[] initialRepPosPositions;
    private Vector3[] initialRepNegPositions;

    private Coroutine currentRoutine;

    [Header("Force Settings")]
    [SerializeField] private float moveSpeed = 1f;
    [SerializeField] private float stopDistance = 0.1f;
    [SerializeField] private float maxDistance = 2f;

    bool newInitiated = true;
    private void Start()
    {
        // Store initial positions once for future resets
        initialAttractionPositions = StorePositions(attraction);
        initialRepPosPositions = StorePositions(repultionPos);
        initialRepNegPositions = StorePositions(repultionNeg);
    }

    private Vector3[] StorePositions(Transform[] arr)
    {
        var arrPositions = new Vector3[arr.Length];
        for (int i = 0; i < arr.Length; i++)
        {
            arrPositions[i] = arr[i].position;
        }
        return arrPositions;
    }

    /// <summary>
    /// ID 1 starts attraction, 2 positive repulsion and 3 negative repulsion; any other value only
    /// resets the charges. Start must already have run so that the snapshots exist.
    /// </summary>
    public void SetCurrentAttractionRepultionForce(int statusID)
    {
        // Stop any running coroutine before starting a new one
        if (currentRoutine != null)
            StopCoroutine(currentRoutine);

        ResetAllPositions();

        switch (statusID)
        {
            case 1:
                currentRoutine = StartCoroutine(Attract(attraction));
                break;

            case 2:
                currentRoutine = StartCoroutine(Repulse(repultionPos, moveRight: true));
                break;

            case 3:
                currentRoutine = StartCoroutine(Repulse(repultionNeg, moveRight: false));
                break;
        }
    }

    private IEnumerator Attract(Transform[] targets)
    {
        if (targets.Length < 2) yield break;

        Transform t1 = targets[0];
        Transform t2 = targets[1];

        // Each frame both charges step toward each other by moveSpeed × deltaTime, closing the gap
        // by up to twice that. MoveTowards never overshoots, and the loop ends once the gap is
        // within stopDistance.
        while (Vector3.Distance(t1.position, t2.position) > stopDistance)
        {
            t1.position = Vector3.MoveTowards(t1.position, t2.position, moveSpeed * Time.deltaTime);
            t2.position = Vector3.MoveTowards(t2.position, t1.position, moveSpeed * Time.deltaTime);
            yield return null;
        }
    }

    /// <summary>
    /// Moves the first two charges in opposite x directions until their distance reaches the
    /// starting distance plus maxDistance.
    /// </summary>
    private IEnumerator Repulse(Transform[] targets, bool moveRight)
    {
        if (targets.Length < 2) yield break;

        Transform t1 = targets[0];
        Transform t2 = targets[1];

        float initialDistance = Vector3.Distance(t1.position, t2.position);

        // When the pair separate along x, the gap grows by 2 × moveSpeed per second. With the
        // defaults, a gap of 1 reaches 3 in about one second.
        while (Vector3.Distance(t1.position, t2.position) < (initialDistance + maxDistance))
        {
            float dir = moveRight ? 1f : -1f;
            t1.position += new Vector3(dir * moveSpeed * Time.deltaTime, 0, 0);
            t2.position -= new Vector3(dir * moveSpeed * Time.deltaTime, 0, 0);
            yield return null;
        }
    }

    public void ResetAllPositions()
    {
        ResetTransforms(attraction, initialAttractionPositions);
        ResetTransforms(repultionPos, initialRepPosPositions);
        ResetTransforms(repultionNeg, initialRepNegPositions);
    }

    /// <summary>
    /// Expects original to have at least as many entries as arr.
    /// </summary>
    private void ResetTransforms(Transform[] arr, Vector3[] original)
    {
        for (int i = 0; i < arr.Length; i++)
        {
            arr[i].position = original[i];
        }
    }
}
