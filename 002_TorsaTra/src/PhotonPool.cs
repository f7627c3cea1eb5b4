using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fixed-size pool of photon objects built once in Start; spawning never grows it, so at most
/// poolSize photons fly at once.
/// </summary>
public class PhotonPool : MonoBehaviour
{
    public GameObject photonPrefab;   // Assign in Inspector
    public Transform poolParent;      // Parent transform for pooled photons

    public int poolSize = 6;          // Max photons allowed
    public float photonSpeed = 6f;    // Default speed

    private Queue<PoolablePhoton> pool = new Queue<PoolablePhoton>();

    public EnergyBandVisualizerOptimized visualizer;

    private void Start()
    {
        // Prepare pool
        for (int i = 0; i < poolSize; i++)
        {
            // Each pooled object is created under poolParent and kept inactive until dequeued.
            var obj = Instantiate(photonPrefab, poolParent);
            var p = obj.GetComponent<PoolablePhoton>();
            if (p == null)
            {
                // A PoolablePhoton is added when the prefab lacks one, so every pooled object can
                // fly and return itself.
                p = obj.AddComponent<PoolablePhoton>();
            }

            // The pool reference must be set before the first flight, because the photon calls
            // ReturnToPool on it when it arrives.
            p.SetPool(this);
            obj.SetActive(false);
            pool.Enqueue(p);
        }
    }

    // Accepts energy and triggers the visualizer
    public void SpawnPhoton(Vector3 from, Vector3 to, float energy)
    {
        // Electrons transitions happens
        if (visualizer != null)
            visualizer.OnPhotonHit(energy);

        // stops if no pooled photon is available
        if (pool.Count == 0)
            return;

        // The visualizer has already been told about the hit, so with an empty pool the energy
        // still registers but no photon is drawn.
        var p = pool.Dequeue();
        p.gameObject.SetActive(true);
        p.transform.position = from;

        p.StartFly(to, photonSpeed);
    }

    /// <summary>
    /// Returning the same photon twice would enqueue it twice and let one object be handed out for
    /// two flights.
    /// </summary>
    public void ReturnToPool(PoolablePhoton p)
    {
        p.gameObject.SetActive(false);
        pool.Enqueue(p);
    }
}
