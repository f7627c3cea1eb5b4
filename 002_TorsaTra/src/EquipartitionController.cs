/*
 * Loops an animation that moves each atom straight toward the target at the same index. Once atoms
 * sit within reachThreshold for about a second, it snaps all of them back to resetTransform and
 * starts over.
 */
using UnityEngine;

public class EquipartitionController : MonoBehaviour
{
    [SerializeField]
    private Transform[] atomTransform;
    [SerializeField]
    private Transform[] targetTransform;

    [SerializeField]
    private Vector3 resetTransform;

    [SerializeField]
    private float speed = 5.0f;
    [SerializeField]
    private float reachThreshold = 0.1f;

    private float waitTime= 1.0f;

    public string definition;

    private void Update()
    {
        if(targetTransform.Length == 0 || atomTransform == null)
        {
            return;
        }

        // Targets are read by atom index, so targetTransform must be at least as long as
        // atomTransform.
        for (int i = 0; i < atomTransform.Length; i++)
        {
            Transform target = targetTransform[i];
            Vector3 direction = (target.position - atomTransform[i].position).normalized;

            atomTransform[i].position += (direction * speed * Time.deltaTime);
            float distance = Vector3.Distance(atomTransform[i].position, target.position);
            if (distance < reachThreshold)
            {
                // The shared timer drops once per frame for each atom in range, so with two atoms
                // arrived it runs out twice as fast.
                waitTime -= Time.deltaTime;

                if (waitTime < 0)
                {
                    for (int j = 0; j < targetTransform.Length; j++)
                    {
                        atomTransform[j].localPosition = resetTransform;
                    }

                    waitTime = 1.0f;
                }
            }
        }
    }
}
