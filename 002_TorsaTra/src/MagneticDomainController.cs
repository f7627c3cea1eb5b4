/*
 * Splits the children of an arrow parent into consecutive groups and gives each group one random
 * shared rotation, imitating randomly oriented magnetic domains. Start falls back to the spawner's
 * arrow holder when no parent is assigned, then generates once if randomizeOnStart is set.
 */
using UnityEngine;

public class MagneticDomainController : MonoBehaviour
{
    [Header("Arrow Collection")]
    [SerializeField] private Transform arrowsParent;
    [SerializeField] private ForceFieldSpawner forceFieldSpawner;

    [Header("Domain Settings")]
    [SerializeField, Min(1)] private int arrowsPerDomain = 10;
    [SerializeField] private bool randomizeOnStart = true;

    [Header("Arrow Scale")]
    [SerializeField] private Vector3 arrowScale = new Vector3(0.2f, 0.8f, 0.2f);

    private void Start()
    {
        if (arrowsParent == null)
        {
            forceFieldSpawner.ForceFieldArrowHolder.TryGetComponent<Transform>(out arrowsParent);
        }

        if (randomizeOnStart)
            GenerateDomains();
    }

    [ContextMenu("Generate Domains")]
    public void GenerateDomains()
    {
        if (arrowsParent == null)
            return;

        // Domains follow child order. For example, 25 children at 10 per domain form groups of 10,
        // 10 and 5, each with its own rotation.
        int totalArrows = arrowsParent.childCount;
        if (totalArrows == 0)
            return;

        int domainCount = 0;

        // The Min(1) attribute keeps the inspector value at 1 or above, so this step always moves
        // forward.
        for (int i = 0; i < totalArrows; i += arrowsPerDomain)
        {
            // One random direction per domain
            Quaternion domainRotation = Random.rotation;

            for (int j = 0; j < arrowsPerDomain; j++)
            {
                int index = i + j;
                // The last group may be short, so indices past the final child stop it early.
                if (index >= totalArrows)
                    break;

                Transform arrow = arrowsParent.GetChild(index);

                arrow.rotation = domainRotation;
                // Every arrow gets the same fixed scale, replacing any earlier scale.
                arrow.localScale = arrowScale;
            }

            domainCount++;
        }
    }
}
