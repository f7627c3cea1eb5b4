/*
 * Builds the band-gap scene. On enable it places the valence and conduction bands, spawns
 * electronCount electrons under electronsParent and starts a loop that ticks their motion every
 * motionTick seconds. SetMaterialType picks a gap, animates the bands and a UI fill image toward
 * it, and pushes the new heights to the electrons. OnPhotonHit hands a photon's energy to each
 * electron, which decides for itself whether to excite. The conduction height used everywhere is
 * bandGap + conductionOffset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class EnergyBandVisualizerOptimized : MonoBehaviour
{
    [Header("Bands")]
    public Transform valenceBand;
    public Transform conductionBand;

    [Header("Electrons")]
    public GameObject electronPrefab;
    public Transform electronsParent;
    public int electronCount = 16;
    public float electronSpawnRadius = 2f;
    public float conductionOffset = 1f;

    [Header("Band Gap Settings")]
    public float valenceY = 0f;
    public float bandGap = 2f;

    [Header("References")]
    public PhotonPool photonPool;

    [Header("UI Visualization")]
    public Image energyBandImage;

    [Header("Motion Timing")]
    [Tooltip("How often (seconds) electrons update their motion. Larger = cheaper CPU")]
    public float motionTick = 0.06f;

    Coroutine motionCoroutine;
    public float maxBandGap = 8f;

    readonly List<ElectronControllerOptimized> electrons = new List<ElectronControllerOptimized>();
    void OnEnable()
    {
        SetupBandsImmediate();
        SpawnElectrons();
        motionCoroutine = StartCoroutine(ElectronMotionLoop());
    }

    void OnDisable()
    {
        if (motionCoroutine != null)
        {
            StopCoroutine(motionCoroutine);
            motionCoroutine = null;
        }
    }

    void SetupBandsImmediate()
    {
        if (valenceBand != null)
        {
            valenceBand.localPosition = new Vector3(0f, valenceY, 0f);
        }

        if (conductionBand != null)
        {
            conductionBand.localPosition = new Vector3(0f, bandGap + conductionOffset, 0f);
        }
    }

    public void SetMaterialType(string type)
    {
        // An unknown type string leaves bandGap as it was, but the animations below still run.
        switch (type)
        {
            case "Metal": 
            { 
                bandGap = 0.2f;   
            break;
            }
            case "Semiconductor": 
            { 
                bandGap = 2.0f;
            break;
            }
            case "Insulator": 
            { 
                bandGap = 8.0f;
            break;
            }
            

        }

            // This stops every coroutine on this component, including the band, fill and motion
            // loops, which is why the motion loop is started again. The electrons' own
            // recombination coroutines belong to their components and keep running.
            StopAllCoroutines();
            StartCoroutine(MoveBandsSmooth(0.6f));
            UpdateEnergyBandFill();
            motionCoroutine = StartCoroutine(ElectronMotionLoop());


            // Electrons get the new heights at once while the bands are still easing; for example,
            // Insulator gives a conduction height of 8 + 1 = 9.
            float conduction = bandGap + conductionOffset;
            for (int i = 0; i < electrons.Count; i++)
                electrons[i].UpdateBandValues(valenceY, conduction);
    }

    IEnumerator MoveBandsSmooth(float duration)
    {
        Vector3 startV = valenceBand.localPosition;
        Vector3 targetV = new Vector3(0, valenceY, 0);

        Vector3 startC = conductionBand.localPosition;
        Vector3 targetC = new Vector3(0, bandGap + conductionOffset, 0);

        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;

            // SmoothStep clamps t / duration to 1, so the last frame lands on the target, and
            // SetupBandsImmediate then sets the exact positions.
            float lerp = Mathf.SmoothStep(0, 1, t / duration);

            if (valenceBand)
                valenceBand.localPosition = Vector3.Lerp(startV, targetV, lerp);

            if (conductionBand)
                conductionBand.localPosition = Vector3.Lerp(startC, targetC, lerp);

            yield return null;
        }
        SetupBandsImmediate();
    }

    void UpdateEnergyBandFill()
    {
        if (energyBandImage == null)
            return;

        // The fill shows the gap relative to maxBandGap: Metal gives 0.2 / 8 = 0.025,
        // Semiconductor 0.25 and Insulator 1.
        float normalized = Mathf.Clamp01(bandGap / maxBandGap);

        StopCoroutine("SmoothFillChange"); // in case it's running
        StartCoroutine(SmoothFillChange(normalized));
    }

    IEnumerator SmoothFillChange(float targetFill)
    {
        // Starts from the current fill so a new change carries on smoothly from wherever the bar
        // is.
        float startFill = energyBandImage.fillAmount;
        float duration = 0.5f;
        float t = 0f;

        while (t < duration)
        {
            t += Time.deltaTime;
            float lerp = Mathf.SmoothStep(0f, 1f, t / duration);

            energyBandImage.fillAmount = Mathf.Lerp(startFill, targetFill, lerp);
            yield return null;
        }

        energyBandImage.fillAmount = targetFill;
    }

    void SpawnElectrons()
    {
        if (!electronPrefab || !electronsParent)
            return;

        // Destroy waits until the end of the frame, so old children still exist during this spawn;
        // clearing the list is what stops them being ticked.
        foreach (Transform child in electronsParent)
            Destroy(child.gameObject);

        electrons.Clear();

        float conduction = bandGap + conductionOffset;

        for (int i = 0; i < electronCount; i++)
        {
            GameObject e = Instantiate(electronPrefab, electronsParent);
            // Places each electron 0.2 above the valence band, spread ±electronSpawnRadius in x
            // and ±1 in z.
            e.transform.localPosition = new Vector3(
                Random.Range(-electronSpawnRadius, electronSpawnRadius),
                valenceY + 0.2f,
                Random.Range(-1f, 1f)
            );

            ElectronControllerOptimized ctrl;
            // Instances without the controller stay in the scene but are never ticked or excited.
            if (e.TryGetComponent<ElectronControllerOptimized>(out ctrl))
            {
                ctrl.Initialize(valenceY, conduction, i);
                electrons.Add(ctrl);
            }
        }
    }

    public void OnPhotonHit(float photonEnergy)
    {
        float conduction = bandGap + conductionOffset;
        for (int i = 0; i < electrons.Count; i++)
        {
            var e = electrons[i];
            e.TryExcite(photonEnergy, conduction);
        }
    }

    IEnumerator ElectronMotionLoop()
    {
        // The wait object is reused, so motionTick is read only when the loop starts; a new value
        // takes effect only after the loop is restarted.
        WaitForSeconds wait = new WaitForSeconds(motionTick);
        while (true)
        {
            float now = Time.time;
            // iterate by index to avoid enumerator allocations
            for (int i = 0; i < electrons.Count; i++)
            {
                electrons[i].TickMotion(now);
            }
            yield return wait;
        }
    }
}
