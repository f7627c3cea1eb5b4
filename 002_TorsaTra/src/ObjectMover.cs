/*
 * Makes a group of objects burst out from a target. Awake stores each object's start position and
 * shrinks it to zero scale. Activation picks a random point at a set distance from the target for
 * each object, and a coroutine then moves and scales the objects there over moveDuration.
 * Disabling snaps the objects back to their start positions at zero scale. initialPositions is
 * filled once and indexed in parallel with objectsToMove, so that list must keep its length after
 * Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectMover : MonoBehaviour
{
    public List<GameObject> objectsToMove;
    public Transform target;
    public float minDistance = 2f;
    public float maxDistance = 5f;
    public Vector2 scaleRange = new Vector2(0.5f, 2f);
    public float moveDuration = 2f;

    private List<Vector3> initialPositions = new List<Vector3>();
    private List<Vector3> targetPositions = new List<Vector3>();

    private void Awake()
    {
        if (target == null || objectsToMove.Count == 0)
        {
            Debug.LogWarning("Target or objects list is not set!");
            return;
        }

        foreach (GameObject obj in objectsToMove)
        {
            // Store the initial position of each object
            initialPositions.Add(obj.transform.position);
            // Objects stay invisible until the coroutine first scales them up to scaleRange.x.
            obj.transform.localScale = Vector3.zero;
        }

        if (gameObject.activeSelf)
        {
            ActivateObjects();
        }
    }

    private void OnEnable()
    {
        if (target != null && objectsToMove.Count > 0)
        {
            ActivateObjects();
        }
    }

    private void OnDisable()
    {
        ResetObjects();
    }

    private void ActivateObjects()
    {
        // Select a random target position for each object
        targetPositions.Clear();
        foreach (GameObject obj in objectsToMove)
        {
            // Normalizing a point inside the unit circle gives a random direction in the XY plane,
            // so z stays at the target's z.
            Vector2 randomDirection = Random.insideUnitCircle.normalized;
            float randomDistance = Random.Range(minDistance, maxDistance);
            // With the target at (0,0,0), direction (0.6,0.8) and distance 3, the point is
            // (1.8,2.4,0).
            Vector3 newTargetPosition = target.position + new Vector3(randomDirection.x, randomDirection.y, 0f) * randomDistance;
            targetPositions.Add(newTargetPosition);
        }

        StartCoroutine(MoveAndScaleObjects());
    }

    private IEnumerator MoveAndScaleObjects()
    {
        float elapsedTime = 0f;

        while (elapsedTime < moveDuration)
        {
            // t runs from 0 toward 1. With moveDuration 2 and 0.5 s elapsed, t is 0.25, so the
            // default scale is 0.5 + 0.25 × 1.5 = 0.875.
            float t = elapsedTime / moveDuration;
            for (int i = 0; i < objectsToMove.Count; i++)
            {
                GameObject obj = objectsToMove[i];
                if (obj != null)
                {
                    // Interpolate position
                    obj.transform.position = Vector3.Lerp(initialPositions[i], targetPositions[i], t);

                    // Interpolate scale
                    float scale = Mathf.Lerp(scaleRange.x, scaleRange.y, t);
                    obj.transform.localScale = new Vector3(scale, scale, scale);
                }
            }

            elapsedTime += Time.deltaTime;
            // The loop resumes each frame and usually ends short of t = 1, so the loop below snaps
            // the objects to their exact final values.
            yield return null;
        }

        // Ensure final positions and scale are set
        for (int i = 0; i < objectsToMove.Count; i++)
        {
            if (objectsToMove[i] != null)
            {
                objectsToMove[i].transform.position = targetPositions[i];
                float finalScale = scaleRange.y;
                objectsToMove[i].transform.localScale = new Vector3(finalScale, finalScale, finalScale);
            }
        }
    }

    private void ResetObjects()
    {
        // Reset objects to their initial positions
        for (int i = 0; i < objectsToMove.Count; i++)
        {
            GameObject obj = objectsToMove[i];
            if (obj != null)
            {
                obj.transform.position = initialPositions[i];
                obj.transform.localScale = Vector3.zero;
            }
        }
    }
}
