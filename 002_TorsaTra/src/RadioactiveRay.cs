using System;
using UnityEngine;

public class RadioactiveRay : MonoBehaviour, IPoolable
{
    [Header("Ray Type")]
    public RayType rayType;

    [Header("Base Motion")]
    public float speed = 5f;
    public float lifeTime = 5f;
    private float timer;

    [Header("Beta Motion")]
    public float betaWiggleStrength = 0.5f;        // magnitude (units) of small sinusoidal offset
    public float betaWiggleFrequency = 10f;      // frequency multiplier for sin()

    [Header("Gamma Direction")]
    private Vector3 gammaDirection;
    public bool randomizeGammaDirectionOnSpawn; // optional

    GenericGameObjectPool pool;
    private float noiseSeed;

    public void SetPool(GenericGameObjectPool pool){
        this.pool = pool;
    }

    void OnEnable()
    {
        timer = 0f;
        // A random phase per spawn keeps beta rays from wiggling in lockstep.
        noiseSeed = UnityEngine.Random.value * 100f;

        // These defaults override inspector speed and lifeTime on every spawn.
        ApplyRayDefaults();

        // If this is a gamma and we want a randomized direction at spawn, set it:
        if (rayType == RayType.Gamma && randomizeGammaDirectionOnSpawn)
        {
            // Use a truly random unit vector (cheaper than independent per-frame random).
            Vector3 rand = GetTrulyRandomDirection();
            // Gamma must be randomised after ApplyRayDefaults, and before the first Update moves
            // it.
            transform.rotation = Quaternion.LookRotation(rand, Vector3.up);
        }

    }

    void Update()
    {
        MoveRay();

        timer += Time.deltaTime;
        if (timer >= lifeTime)
            ReturnToPool();
    }

    void MoveRay()
    {
        switch (rayType)
        {
            case RayType.Alpha:
                MoveStraight(speed);
                break;

            case RayType.Beta:
                MoveBeta();
                break;

            case RayType.Gamma:
                MoveGammaWave();
                break;
        }
    }

    void MoveGammaWave()
    {
        // 1. main forward motion
        Vector3 forwardStep = transform.forward * speed * Time.deltaTime;

        // 2. micro sinusoidal wiggle (vertical in local space)
        // NOTE: betaWiggleFrequency multiplied by time gives phase in radians
        //       betaWiggleStrength * Time.deltaTime scales the offset for frame-rate independence
        float wiggleMag = Mathf.Sin(Time.time * betaWiggleFrequency) * betaWiggleStrength * Time.deltaTime;

        // Default: single-axis wiggle around forward (keeps propagation stable)
        Vector3 wiggle = transform.up * wiggleMag;

        // 3. Apply micro-offset + forward step in world space
        transform.position += forwardStep + wiggle;
    }

    void MoveStraight(float moveSpeed)
    {
        // Alpha moves straight along its own forward direction with no wiggle.
        transform.Translate(Vector3.forward * moveSpeed * Time.deltaTime, Space.Self);
    }

    void MoveBeta()
    {
        // 1. main forward motion
        Vector3 forwardStep = transform.forward * speed * Time.deltaTime;

        // 2. micro wiggle offset
        float wiggle = Mathf.Sin(Time.time * betaWiggleFrequency + noiseSeed)
                    * betaWiggleStrength * Time.deltaTime;
        Vector3 wiggleOffset = transform.up * wiggle;

        // 3. apply both forward motion + micro-wiggle in world space
        transform.position += forwardStep + wiggleOffset;
    }

    private void OnTriggerEnter(Collider other)
    {
        AbsorberBlock absorber = other.GetComponent<AbsorberBlock>();
        if (absorber == null) return;

        // Alpha stops at air and everything else, beta from aluminium on, and gamma only at lead.
        if (ShouldStop(absorber.materialType))
            ReturnToPool();
    }

    void ReturnToPool()
    {
        // Trails are cleared before release, so a reused ray does not streak in from where it was
        // last used.
        ClearTrails();

        if (pool != null)
            pool.ReleaseToPool(gameObject);
        else
            gameObject.SetActive(false);
    }

    bool ShouldStop(AbsorberMaterial material)
    {
        switch (rayType)
        {
            case RayType.Alpha:
                return material == AbsorberMaterial.Paper 
                       || material == AbsorberMaterial.Aluminum 
                       || material == AbsorberMaterial.Lead;

            case RayType.Beta:
                return material == AbsorberMaterial.Aluminum 
                       || material == AbsorberMaterial.Lead;

            case RayType.Gamma:
                return material == AbsorberMaterial.Lead;
        }
        return false;
    }

    void ApplyRayDefaults()
    {
        switch (rayType)
        {
            case RayType.Alpha:
                speed = 10f;
                lifeTime = 10f;
                break;

            case RayType.Beta:
                speed = 15f;
                lifeTime = 10f;
                break;

            case RayType.Gamma:
                speed = 20f;
                lifeTime = 10f;
                break;
        }
    }

    Vector3 GetTrulyRandomDirection() {
        // cheap per spawn or per frame random direction
        float x = UnityEngine.Random.Range(-1f, 1f);
        float y = UnityEngine.Random.Range(-1f, 1f);
        float z = UnityEngine.Random.Range(-1f, 1f);
        Vector3 v = new Vector3(x, y, z);
        // A zero vector cannot be normalised, so it falls back to a fixed axis.
        if (v == Vector3.zero) v = Vector3.right;
        return v.normalized;
    }

    void ClearTrails()
    {
        TrailRenderer tr = GetComponentInChildren<TrailRenderer>();
        if (tr != null)
            tr.Clear();
    }
}
