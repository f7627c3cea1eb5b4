/*
 * Flies a pooled photon toward a target in a coroutine, moving at most speed × deltaTime per
 * frame. Once it is within 0.12 units, it hands itself back to the pool stored by SetPool, so
 * SetPool must run before any flight finishes.
 */
using System.Collections;
using UnityEngine;

public class PoolablePhoton : MonoBehaviour
{
    private PhotonPool pool;
    private Coroutine flyCoroutine;

    public void SetPool(PhotonPool pool)
    {
        this.pool = pool;
    }

    public void StartFly(Vector3 target, float speed)
    {
        // A second StartFly cancels the running flight, so two coroutines never move the same
        // photon at once.
        if (flyCoroutine != null)
        {
            StopCoroutine(flyCoroutine);
        }

        flyCoroutine = StartCoroutine(FlyRoutine(target, speed));
    }

    private IEnumerator FlyRoutine(Vector3 target, float speed)
    {
        while (Vector3.Distance(transform.position, target) > 0.12f)
        {
            transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
            yield return null;
        }

        // Return itself to pool
        pool.ReturnToPool(this);
    }
}
