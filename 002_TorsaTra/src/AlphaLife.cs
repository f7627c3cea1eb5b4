/*
 * Times the life of one pooled copy: each activation clears its trail, cancels any pending expiry
 * and schedules one after lifeTime, which deactivates the object before handing it back to the
 * emitter's queue.
 */
using UnityEngine;

public class AlphaLife : MonoBehaviour
{
    private AlphaEmitter emitter;
    private float lifeTime;
    private TrailRenderer trail;

    public void Init(AlphaEmitter emitter, float lifeTime)
    {
        this.emitter = emitter;
        this.lifeTime = lifeTime;
        trail = GetComponent<TrailRenderer>();
    }

    void OnEnable()
    {
        if (trail != null)
            trail.Clear();

        CancelInvoke();
        Invoke(nameof(DisableSelf), lifeTime);
    }

    void DisableSelf()
    {
        gameObject.SetActive(false);
        emitter.ReturnToPool(gameObject);
    }
}
