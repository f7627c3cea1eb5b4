/*
 * Listens to every ReflectionController's static events and, for the listed sources, draws the end
 * points of unreflected rays into one LineRenderer and spawns two wave-arc copies the first time
 * each source reports a reflection. Each source's position in refTransformObj picks its line point
 * and its materials. ResetSimulation, also run on enable, restarts the sources and removes spawned
 * arcs so they can be spawned again. Subscriptions start in Start and end in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class Sec6HuygensPrincipleReflectionRefractionofLightController : MonoBehaviour
{
    public string definition;
    public string defRefrac;

    [SerializeField]
    private Transform[] refTransformObj;
    [SerializeField]
    private Material[] refMaterial;
    [SerializeField]
    private Transform halfCircleWaveArkPrefab;

    [SerializeField]
    private LineRenderer lineRenderer;

    /// <summary>
    /// Sources that already spawned their arcs; cleared only by ResetSimulation.
    /// </summary>
    private HashSet<Transform> initializedTransforms = new HashSet<Transform>();
    private HashSet<Transform> waveTransform = new HashSet<Transform>();

    /// <summary>
    /// Events from transforms not in refTransformObj are ignored.
    /// </summary>
    private Dictionary<Transform, int> transformToIndex = new Dictionary<Transform, int>();

    private bool isPaused = false;

    void Start()
    {
        for (int i = 0; i < refTransformObj.Length; i++)
        {
            transformToIndex[refTransformObj[i]] = i;
        }

        // One line point per source, in array order.
        lineRenderer.positionCount = refTransformObj.Length;

        waveTransform.Clear();

        ReflectionController.OnRayReflected += ReflectionController_OnRayReflected;
        ReflectionController.OnRayNotReflected += ReflectionController_OnRayNotReflected;
    }

    void OnDestroy()
    {
        waveTransform.Clear();

        ReflectionController.OnRayReflected -= ReflectionController_OnRayReflected;
        ReflectionController.OnRayNotReflected -= ReflectionController_OnRayNotReflected;
    }

    private void ReflectionController_OnRayNotReflected(Vector3 position, Transform sourceTransform)
    {
        if (transformToIndex.TryGetValue(sourceTransform, out int idx))
        {
            // Updated every frame that a source's ray ends in open space.
            lineRenderer.SetPosition(idx, position);
        }
    }

    private void ReflectionController_OnRayReflected(bool isReflected, Vector3 position, Transform sourceTransform)
    {
        if (!isReflected)
            return;

        for (int i = 0; i < refTransformObj.Length; i++)
        {
            if (refTransformObj[i] == sourceTransform && !initializedTransforms.Contains(sourceTransform))
            {
                initializedTransforms.Add(sourceTransform);

                Transform waveOne = Instantiate(halfCircleWaveArkPrefab, position, Quaternion.identity, this.transform);
                Transform waveTwo = Instantiate(halfCircleWaveArkPrefab, position, Quaternion.identity, this.transform);

                // With i at 0, the first copy gets refMaterial[0], i becomes 1 and the second copy
                // gets refMaterial[3]; refMaterial must be long enough for the largest index
                // reached.
                waveOne.GetComponent<LineRenderer>().material = refMaterial[i++];
                waveTwo.GetComponent<LineRenderer>().material = refMaterial[i + 2];

                waveTransform.Add(waveOne);
                waveTransform.Add(waveTwo);
                // Appends a hyphen to the first copy's name so the two clones differ by name.
                waveOne.name = waveOne.name + "-";
                break;
            }
        }
    }

    public bool IsPaused()
    {
        return this.isPaused;
    }

    public void PausePlay(bool status)
    {
        // Only stores the flag; IsPaused reports it back.
        this.isPaused = status;
    }

    void OnEnable()
    {
        ResetSimulation();
    }

    public void ResetSimulation()
    {
        foreach (Transform refT in refTransformObj)
        {
            // Components on each source go through OnDisable and OnEnable again, so a
            // ReflectionController there restarts its ray from zero length.
            refT.gameObject.SetActive(false);
            refT.gameObject.SetActive(true);
        }
        initializedTransforms.Clear();
        foreach (Transform wv in waveTransform)
        {
            // Destroy takes effect at frame end; the set is cleared right after so new arcs can be
            // spawned.
            Destroy(wv.gameObject);
        }
        waveTransform.Clear();
    }
}
