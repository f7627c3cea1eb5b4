/*
 * Fills a square of half-width fieldRange, centred on this object in the XY plane, with a
 * resolution×resolution grid of field-arrow prefabs under a holder object. Every arrow is handed
 * the spawner's own charge and polarity lists, so all arrows compute their fields from the same
 * charges.
 */
using UnityEngine;
using System.Collections.Generic;

public class ForceFieldSpawner : MonoBehaviour
{
    [Header("Field Settings")]
    public GameObject forceFieldVectorPrefab;
    public float fieldRange = 5f;
    public int resolution = 5;
    public Transform ForceFieldArrowHolder;

    [Header("Charge Setup")]
    public List<Transform> chargeTransforms = new List<Transform>();
    public List<bool> isPositiveCharge = new List<bool>();

    private void Awake()
    {
        // Made in Awake, the holder replaces any inspector reference and keeps all arrows under
        // this object.
        ForceFieldArrowHolder = new GameObject("ForceFieldArrowHolder").transform;
        ForceFieldArrowHolder.parent = transform;
    }

    private void Start()
    {
        SpawnFieldVectors();
    }

    private void SpawnFieldVectors()
    {
        if (forceFieldVectorPrefab == null || chargeTransforms.Count == 0)
        {
            Debug.LogWarning("Missing prefab or charges!");
            return;
        }

        for (int x = 0; x < resolution; x++)
        {
            for (int y = 0; y < resolution; y++)
            {
                // Example: resolution 5 and fieldRange 5 give coordinates −5, −2.5, 0, 2.5 and 5
                // on each axis, 25 arrows in all.
                Vector3 localPos = new Vector3(
                    Mathf.Lerp(-fieldRange, fieldRange, (float)x / (resolution - 1)),
                    Mathf.Lerp(-fieldRange, fieldRange, (float)y / (resolution - 1)),
                    0f
                );

                Vector3 worldPos = transform.position + localPos;

                ForceFieldArrow arrowScript = Instantiate(
                    forceFieldVectorPrefab,
                    worldPos,
                    Quaternion.identity,
                    ForceFieldArrowHolder
                ).GetComponent<ForceFieldArrow>();

                if (arrowScript == null) continue;

                // Assign all charges as references

                arrowScript.charges = chargeTransforms;
                // The same list objects are shared by every arrow, so edits to the spawner's lists
                // are seen by all of them.
                arrowScript.chargePolarity = isPositiveCharge;
            }
        }
    }
}
