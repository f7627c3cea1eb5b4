/*
 * Pools copies of a prefab under this object and activates one at a fixed interval, at a random
 * local height between -3 and 3 with its rotation reset. Each copy carries an AlphaLife that
 * deactivates it after lifeTime and enqueues it back, so the queue holds only idle copies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AlphaEmitter : MonoBehaviour
{
    public GameObject alphaPrefab;
    public int MaxParticle = 20;
    public float lifeTime = 5f;

    private int maxActive;
    private float spawnInterval;
    private Queue<GameObject> pool = new Queue<GameObject>();
    private int created;

    void OnEnable()
    {
        maxActive = MaxParticle / 2;
        // Spacing spawns this way keeps about half the pool alive at once: MaxParticle 20 and
        // lifeTime 5 give maxActive 10 and one spawn every 0.5 s.
        spawnInterval = lifeTime / maxActive;

        // The pool is filled only once; a later OnEnable restarts the single emit loop.
        for (; created < MaxParticle; created++)
        {
            var go = Instantiate(alphaPrefab, transform);
            go.SetActive(false);

            var life = go.GetComponent<AlphaLife>();
            if (life == null) life = go.AddComponent<AlphaLife>();
            life.Init(this, lifeTime);

            pool.Enqueue(go);
        }

        StopAllCoroutines();
        StartCoroutine(EmitLoop());
    }

    IEnumerator EmitLoop()
    {
        while (true)
        {
            if (pool.Count > 0)
                ActivateNext();

            yield return new WaitForSeconds(spawnInterval);
        }
    }

    void ActivateNext()
    {
        var go = pool.Dequeue();

        go.transform.localPosition = new Vector3(
            0f,
            UnityEngine.Random.Range(-3f, 3f),
            0f
        );

        go.transform.localRotation = Quaternion.identity;
        go.SetActive(true);
    }

    public void ReturnToPool(GameObject go)
    {
        pool.Enqueue(go);
    }
}
