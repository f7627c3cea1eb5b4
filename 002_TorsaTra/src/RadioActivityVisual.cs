/*
 * Drives the on-screen feedback for one decay event: a ray taken from the given pool is placed at
 * the emission point, and the nucleus transform briefly swells and shrinks back.
 * SetEmissionPointPulsatingObject must be called first, because Shoot reads emissionPoint and
 * every pulse scales relative to the scale captured there. Each ray is recorded in pooledObjects
 * so that it can be deactivated when this component is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RadioActivityVisual : MonoBehaviour
{
    [Header("Nucleus Pulse")]
    public float pulseScale = 1.15f;                 // 15% size increase (subtle)
    public float pulseDuration = 0.1f;    

    private Transform pulsatingObjTransform;
    private Transform emissionPoint;
    private Vector3 originalScale;
    private Coroutine pulseRoutine;
    
    [SerializeField] private List<GameObject> pooledObjects;

    void Awake() {
    }

    void OnEnable() {
        // Only forgets the rays from the previous enable; OnDisable already deactivated those
        // objects.
        pooledObjects.Clear();
    }

    void OnDisable() {
        foreach (var obj in pooledObjects) {
            if (obj != null)
                obj.SetActive(false);
        }
    }


    //Setting up reference Values, so the class which is defined outside doesn't care what value is needed.
    public void SetEmissionPointPulsatingObject(Transform ep, Transform pulsatingObj) {
        emissionPoint = ep;
        pulsatingObjTransform = pulsatingObj;
        if (pulsatingObjTransform != null)
            originalScale = pulsatingObjTransform.localScale;
    }

    public void AlphaDecay(GenericGameObjectPool alphaPool) {
        // Alpha and beta overwrite the shared pulse settings, and GammaDecay reuses whichever
        // values were set last.
        pulseScale = 1.25f;
        pulseDuration = 0.15f;
        Shoot(alphaPool);
        PulseNucleus();
    }

    public void BetaDecay(GenericGameObjectPool betaPool) {
        pulseScale = 1.15f;
        pulseDuration = 0.1f;
        Shoot(betaPool);
        PulseNucleus();
    }

    public void GammaDecay(GenericGameObjectPool gammaPool) {
        Shoot(gammaPool);
        PulseNucleus();
    }

    void Shoot(GenericGameObjectPool pool) {
        GameObject ray = pool.GetFromPool();
        ray.transform.position = emissionPoint.position;
        ray.transform.rotation = emissionPoint.rotation;
        pooledObjects.Add(ray);
    }

    void PulseNucleus() {
        if (pulsatingObjTransform == null)
            return;

        // Stopping the running pulse lets a new decay restart cleanly; targetScale is rebuilt from
        // originalScale, so overlapping pulses never compound.
        if (pulseRoutine != null)
            StopCoroutine(pulseRoutine);

        pulseRoutine = StartCoroutine(PulseEffect());
    }

    IEnumerator PulseEffect() {
        Vector3 targetScale = originalScale * pulseScale;
        float t = 0f;

        // The nucleus grows for pulseDuration seconds and then shrinks for the same span, so a
        // duration of 0.1 gives a pulse of about 0.2 s. On the last frame t / pulseDuration can
        // pass 1, which Vector3.Lerp clamps.
        while (t < pulseDuration) {
            t += Time.deltaTime;
            pulsatingObjTransform.localScale =
                Vector3.Lerp(originalScale, targetScale, t / pulseDuration);
            yield return null;
        }

        t = 0f;
        while (t < pulseDuration) {
            t += Time.deltaTime;
            pulsatingObjTransform.localScale =
                Vector3.Lerp(targetScale, originalScale, t / pulseDuration);
            yield return null;
        }

        pulsatingObjTransform.localScale = originalScale;
    }
}
