/*
 * Renders a resolution × resolution potential map of the charges from fieldSpawner into this
 * renderer's texture, computing the pixels in a parallel job. Start allocates persistent native
 * buffers and builds a first map. After that, each ObjectDragController.OnDragging event may
 * recompute the map, but only when no job is pending and the charge count has changed or a charge
 * has moved. Each recompute copies charge data into the buffers, schedules PotentialMapJob over
 * every pixel and starts ApplyWhenDone. ApplyWhenDone uploads the pixels once the job completes
 * and clears jobRunning.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;
using Unity.Mathematics;

using Utilities;

[RequireComponent(typeof(Renderer))]
public class ElectricPotentialMapCPU : MonoBehaviour
{
    public ForceFieldLineSpawner fieldSpawner;

    [Header("Map")]
    public int resolution = 512;          // 256/512/1024
    public float areaSize = 5f;              // world size covered by panel
    public int maxCharges = 32;

    [Header("Potential")]
    public float potentialScale = 1f;        // brightness
    public float minDist = 0.05f;            // avoid singularity
    public float displayRange = 1f;          // "potential must come near 1"

    [Header("Colors")]
    public Color positiveColor = Color.red;
    public Color neutralColor = Color.black;
    public Color negativeColor = Color.blue;

    [Header("Move Detection")]
    public float movedSqrThreshold = 0.0001f; // sqr world distance

    public List<float> chargeSigns = new List<float>(); // optional; if missing, uses +1

    private Renderer rend;
    private Material mat;
    private Texture2D mapTex;

    // Persistent native buffers:
    NativeArray<Color32> pixelNA;
    NativeArray<float3> chargePosNA;
    NativeArray<float> chargeQNA;

    Vector3[] lastChargePositions;
    int lastCount = -1;

    bool jobRunning;
    JobHandle handle;

    // -------------------------
    // Unity lifecycle
    // -------------------------
    void Start()
    {
        rend = GetComponent<Renderer>();
        mat = rend.material;

        // Each side has at least 8 pixels; the texture and the pixel buffer are sized from this
        // value here, so later changes to resolution or maxCharges do not resize them.
        resolution = Mathf.Max(8, resolution);
        mapTex = new Texture2D(resolution, resolution, TextureFormat.RGBA32, false, true);
        mapTex.wrapMode = TextureWrapMode.Clamp;
        mapTex.filterMode = FilterMode.Bilinear;

        // assign to material:
        if (mat.HasProperty("_BaseMap")) mat.SetTexture("_BaseMap", mapTex);
        else if (mat.HasProperty("_MainTex")) mat.SetTexture("_MainTex", mapTex);

        // allocate native arrays once
        pixelNA = new NativeArray<Color32>(resolution * resolution, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        // Each refresh writes only the first count slots of the charge buffers; the other slots
        // keep whatever the uninitialized memory held.
        chargePosNA = new NativeArray<float3>(maxCharges, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        chargeQNA = new NativeArray<float>(maxCharges, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);

        ForceRefresh();
    }

    void OnEnable()
    {
        ObjectDragController.OnDragging += TryUpdatePotentialMap;
        // Restarts the upload if a job was pending, because deactivating the GameObject stops its
        // coroutines, and jobRunning would otherwise stay true and block every later update.
        if (jobRunning) StartCoroutine(ApplyWhenDone(lastCount));
    }

    void OnDisable()
    {
        ObjectDragController.OnDragging -= TryUpdatePotentialMap;
    }

    void OnDestroy()
    {
        // The scheduled job holds these buffers, so it is completed before they are disposed.
        if (jobRunning) handle.Complete();
        if (pixelNA.IsCreated) pixelNA.Dispose();
        if (chargePosNA.IsCreated) chargePosNA.Dispose();
        if (chargeQNA.IsCreated) chargeQNA.Dispose();
    }

    // -------------------------
    // Public API
    // -------------------------
    public void ForceRefresh()
    {
        // Unlike TryUpdatePotentialMap, this checks neither jobRunning nor whether the charges
        // moved.
        if (!fieldSpawner || fieldSpawner.charges == null) return;

        int count = Mathf.Min(fieldSpawner.charges.Count, maxCharges);
        CacheCharges(count);
        ScheduleJob(count);
        StartCoroutine(ApplyWhenDone(count));

        CacheChargePositions(count);
        lastCount = count;
    }

    void TryUpdatePotentialMap()
    {
        // A drag event that arrives while a job is pending is dropped; the first drag event after
        // ApplyWhenDone finishes picks up the latest positions.
        if (jobRunning) return; // don't spam while computing
        if (!fieldSpawner || fieldSpawner.charges == null) return;

        int count = Mathf.Min(fieldSpawner.charges.Count, maxCharges);

        // if not moved and same count, skip (displayRange is constant now so no need to track it)
        if (count == lastCount && !ChargesMoved(count))
            return;
        else
        {
            // Positions are cached after scheduling, so the next comparison is against the
            // positions this map was built from.
            CacheCharges(count);
            ScheduleJob(count);
            StartCoroutine(ApplyWhenDone(count));

            CacheChargePositions(count);
            lastCount = count;
        }
    }

    bool ChargesMoved(int count)
    {
        // A missing cache or a different count always counts as movement. The default threshold of
        // 0.0001 is a squared distance, which is 0.01 world units.
        if (lastChargePositions == null || lastChargePositions.Length != count)
            return true;

        for (int i = 0; i < count; i++)
        {
            Transform t = fieldSpawner.charges[i];
            // Null charges are skipped here; CacheChargePositions stores them as the origin.
            if (!t) continue;

            float sqr = (t.position - lastChargePositions[i]).sqrMagnitude;
            if (sqr > movedSqrThreshold)
                return true; // moved, need new map fields
        }

        return false;
    }

    void CacheChargePositions(int count)
    {
        if (lastChargePositions == null || lastChargePositions.Length != count)
            lastChargePositions = new Vector3[count];

        for (int i = 0; i < count; i++)
        {
            Transform t = fieldSpawner.charges[i];
            lastChargePositions[i] = t ? t.position : Vector3.zero;
        }
    }

    // -------------------------
    // Core logic
    // -------------------------
    void CacheCharges(int count)
    {
        // copy world positions + sign into NativeArrays
        for (int i = 0; i < count; i++)
        {
            Transform t = fieldSpawner.charges[i];
            if (!t)
            {
                // A missing charge is placed at the world origin with charge 0.
                chargePosNA[i] = new float3(0, 0, 0);
                chargeQNA[i] = 0f;
                continue;
            }

            chargePosNA[i] = new float3(t.position.x, t.position.y, t.position.z);

            // Any sign value becomes ±1: 0.3 and 0 give +1, -2 gives -1, and an index past the end
            // of chargeSigns gives +1.
            float sign = (i < chargeSigns.Count) ? chargeSigns[i] : 1f;
            // normalize to +1/-1 for dipole simplicity
            chargeQNA[i] = (sign >= 0f) ? 1f : -1f;
        }
    }

    void ScheduleJob(int count)
    {
        // Clamping displayRange keeps the reciprocal finite; the default of 1 gives inv2Range 0.5.
        float safeRange = Mathf.Max(1e-6f, displayRange);
        float inv2Range = 1f / (2f * safeRange);

        var job = new PotentialMapJob
        {
            resolution = resolution,
            areaSize = areaSize,
            potentialScale = potentialScale,
            minDist = minDist,
            inv2Range = inv2Range,

            origin = new float3(transform.position.x, transform.position.y, transform.position.z),
            axisX = new float3(transform.right.x, transform.right.y, transform.right.z),
            axisY = new float3(transform.up.x, transform.up.y, transform.up.z),

            chargePos = chargePosNA,
            chargeQ = chargeQNA,
            chargeCount = count,

            positiveColor = positiveColor,
            neutralColor = neutralColor,
            negativeColor = negativeColor,

            pixels = pixelNA
        };

        // origin, axisX and axisY pass the panel's world position and its right and up directions.
        // The job runs over every pixel in batches of 256, so 512 × 512 = 262144 pixels form 1024
        // batches.
        jobRunning = true;
        handle = job.Schedule(pixelNA.Length, 256);
    }

    IEnumerator ApplyWhenDone(int count)
    {
        while (!handle.IsCompleted) yield return null;
        // Complete is still called after IsCompleted so the job system releases pixelNA before the
        // main thread reads it.
        handle.Complete();
        jobRunning = false;

        // Upload pixels to GPU texture.
        mapTex.SetPixelData(pixelNA, 0);
        // Uploads the pixels to the GPU without generating mipmaps and keeps the texture readable.
        mapTex.Apply(false, false);
    }
}
