/*
 * Builds and animates a nucleus from pooled proton and neutron objects. GenerateNucleus scatters a
 * full set around Center at once, and the two coroutines add or remove one nucleon with a smoothed
 * flight. Every object passes through GetFromPool and ReleaseToPool. The nucleons list holds the
 * objects currently in the nucleus and is shared by all these paths. A private PooledState
 * component on each object records whether it is back in its pool, so it is not released twice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class NucleusGenerator : MonoBehaviour
{
    public GenericGameObjectPool protonObjectPool;
    public GenericGameObjectPool neutronObjectPool;
    public Transform axis;

    [Header("Packing")]
    [SerializeField, Range(0.2f, 1f)] private float radiusScale = 0.35f;
    /// <summary>
    /// Exponent on a uniform random draw. Values above 1 push nucleons toward the center: a draw of
    /// 0.5 becomes about 0.33, so with r = 0.7 the nucleon sits about 0.23 from Center.
    /// </summary>
    [SerializeField, Range(0.5f, 3f)] private float centerBias = 1.6f;

    [Header("Animation")]
    [SerializeField, Range(1.5f, 4f)] private float travelDistanceMultiplier = 2.5f;

    private readonly List<GameObject> nucleons = new List<GameObject>();

    /// <summary>
    /// Uses the axis transform when one is set, otherwise this object's own position, so the
    /// nucleus can be centred away from the generator.
    /// </summary>
    private Vector3 Center
    {
        get
        {
            if (axis != null) return axis.position;
            return transform.position;
        }
    }

    public void GenerateNucleus(int numProtons, int numNeutrons, float nucleusRadius)
    {
        // Returns the previous nucleus to the pools first, so repeated calls do not stack
        // nucleons.
        DestroyNucleus();

        int total = numProtons + numNeutrons;
        if (total <= 0) return;

        // radiusScale shrinks the given radius. For example, nucleusRadius 2 at 0.35 gives r =
        // 0.7.
        float r = nucleusRadius * radiusScale;

        for (int i = 0; i < total; i++)
        {
            // The first numProtons iterations make protons and the rest neutrons. For example, 2
            // protons and 1 neutron give P, P, N.
            bool proton = (i < numProtons);
            GameObject go = GetFromPool(proton);

            go.transform.SetParent(transform, true);
            Vector3 dir = Random.onUnitSphere;
            float t = Mathf.Pow(Random.value, centerBias);
            go.transform.position = Center + dir * (r * t);

            nucleons.Add(go);
        }
    }
    #region PUBLIC API
    public void DestroyNucleus()
    {
        // Walks backwards so RemoveAt does not shift unvisited items. The Remove inside
        // ReleaseToPool then finds nothing, because the item is already out of the list.
        for (int i = nucleons.Count - 1; i >= 0; i--)
        {
            GameObject go = nucleons[i];
            nucleons.RemoveAt(i);
            ReleaseToPool(go);
        }

        nucleons.Clear();
    }
    #endregion PUBLIC API
    #region Interface Methods

    /// <summary>
    /// Returns the live list itself, so callers see later changes and their edits change it.
    /// </summary>
    public List<GameObject> GetNucleons()
    {
        return nucleons;
    }

    public void ReleaseToPool(GameObject go)
    {
        if (go == null) return;

        // Removes the object from the nucleus list even when it came from outside DestroyNucleus.
        nucleons.Remove(go);

        var state = go.GetComponent<PooledState>();
        // An object already flagged as pooled is not handed to a pool a second time.
        if (state != null && state.InPool) return;

        // Any object not tagged "Proton" goes to the neutron pool.
        if (go.CompareTag("Proton"))
        {
            protonObjectPool.ReleaseToPool(go);
        }
        else
        {
            neutronObjectPool.ReleaseToPool(go);
        }

        if (state == null) state = go.AddComponent<PooledState>();
        state.InPool = true;
    }

    internal void SetAxis(Transform transform)
    {
        this.axis =  transform;
    }
    #endregion

    #region Animation

    /// <summary>
    /// This must be run with StartCoroutine. The nucleon joins the list at once, so GetNucleons and
    /// FindOne see it while it is still in flight.
    /// </summary>
    public IEnumerator AnimateAddNucleon(bool proton, float nucleusRadius, float duration, System.Action<GameObject> onArrived = null)
    {
        GameObject go = GetFromPool(proton);

        go.transform.SetParent(transform, true);

        float r = nucleusRadius * radiusScale;

        // Start and target use independent random directions, so the path can cross the nucleus.
        float startRadius = Mathf.Max(0.5f, r * travelDistanceMultiplier);
        Vector3 start = Center + Random.onUnitSphere * startRadius;

        Vector3 dir = Random.onUnitSphere;
        float t = Mathf.Pow(Random.value, centerBias);
        Vector3 target = Center + dir * (r * t);

        go.transform.position = start;
        nucleons.Add(go);

        float elapsed = 0f;
        // The 0.05 floor keeps the division below away from zero and sets a minimum flight time.
        float dur = Mathf.Max(0.05f, duration);

        while (elapsed < 1f)
        {
            elapsed += Time.deltaTime / dur;
            go.transform.position = Vector3.Lerp(start, target, Smooth01(elapsed));
            yield return null;
        }

        // elapsed usually overshoots 1 on the last frame, and Smooth01(1.1) is about 0.968, so
        // this snaps exactly onto the target.
        go.transform.position = target;
        onArrived?.Invoke(go);
    }

    public IEnumerator AnimateRemoveNucleon(bool proton, float nucleusRadius, float duration, System.Action<bool> onDone = null)
    {
        // When no nucleon of that kind exists, onDone receives false and nothing moves.
        GameObject go = FindOne(proton);
        if (go == null)
        {
            onDone?.Invoke(false);
            yield break;
        }

        FreezeMotion(go);

        // The nucleon leaves the list before its flight, so an overlapping removal cannot pick the
        // same object.
        nucleons.Remove(go);

        float r = nucleusRadius * radiusScale;
        float endRadius = Mathf.Max(0.5f, r * travelDistanceMultiplier);

        Vector3 from = go.transform.position;
        // A nucleon sitting almost exactly at Center has no usable outward direction, so a random
        // one is used instead.
        Vector3 outDir = (from - Center).sqrMagnitude > 0.0001f ? (from - Center).normalized : Random.onUnitSphere;
        Vector3 to = Center + outDir * endRadius;

        float elapsed = 0f;
        float dur = Mathf.Max(0.05f, duration);

        while (elapsed < 1f)
        {
            elapsed += Time.deltaTime / dur;
            if (go != null) go.transform.position = Vector3.Lerp(from, to, Smooth01(elapsed));
            yield return null;
        }

        ReleaseToPool(go);
        onDone?.Invoke(true);
    }
    #endregion Animation

    #region Object pool mechanism
    private GameObject GetFromPool(bool proton)
    {
        GameObject go = proton ? protonObjectPool.GetFromPool() : neutronObjectPool.GetFromPool();

        // Marks the object as out of the pool, so a later ReleaseToPool will accept it.
        var state = go.GetComponent<PooledState>();
        if (state == null) state = go.AddComponent<PooledState>();
        state.InPool = false;

        FreezeMotion(go);
        return go;
    }

    /// <summary>
    /// Searches from the end, so the most recently added nucleon of the requested kind is taken
    /// first. Null entries are skipped.
    /// </summary>
    private GameObject FindOne(bool proton)
    {
        string tag = proton ? "Proton" : "Neutron";

        for (int i = nucleons.Count - 1; i >= 0; i--)
        {
            GameObject go = nucleons[i];
            if (go == null) continue;
            if (go.CompareTag(tag)) return go;
        }

        return null;
    }

    /// <summary>
    /// Smoothstep: x = 0.25 gives 0.15625 and x = 0.5 gives 0.5, so motion eases in and out.
    /// </summary>
    private static float Smooth01(float x)
    {
        return x * x * (3f - 2f * x);
    }

    /// <summary>
    /// Sets vibration speed to zero and turns off pulse looping on whichever of those components
    /// the object has.
    /// </summary>
    private static void FreezeMotion(GameObject go)
    {
        if (go == null) return;

        var v = go.GetComponent<SphereVibration>();
        if (v != null) v.vibrationSpeed = 0f;

        var pulse = go.GetComponent<SquashAndStretch>();
        if (pulse != null) pulse.loop = false;
    }

    /// <summary>
    /// Added on demand by GetFromPool or ReleaseToPool. InPool is true while the object belongs to
    /// a pool.
    /// </summary>
    private sealed class PooledState : MonoBehaviour
    {
        public bool InPool;
    }

    #endregion
}
