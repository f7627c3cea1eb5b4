/*
 * Draws the curve a·cos(w·x) as line samples. When start is set, a coroutine steps a sphere
 * through those samples, one every sphereMoveSpeed seconds. Meanwhile Update counts how often the
 * sphere returns to its starting height and shows the elapsed time, the count and the average
 * period. start and reset are one-shot flags read and cleared in Update. ResetSimulation stops the
 * coroutine, puts the sphere at the first sample and clears the labels. DrawTimePeriod has to run
 * first, because the coroutine walks its samples list.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TimePeriod : MonoBehaviour
{
    public float displayX = 10f;
    public float timeStep = 0.15f;
    public GameObject sphere;
    public LineRenderer lineRenderer;
    List<Vector3> samples = new List<Vector3>();
    int i = 0;

    public float w = 0.8f;
    public float a = 1;
    public float sphereMoveSpeed = 0.1f;
    public bool start = false;
    public bool reset;
    public float threshold=0.1f;
    public string definition;
    public int f;
    public float t;
    public float time;
    public bool started;
    private float startY;
    public TextMeshProUGUI frequencyText;
    public TextMeshProUGUI timeText;
    public TextMeshProUGUI timePeriodText;
    private float frequency;
    private bool frequencyCount=false;
    private void Start()
    {
        DrawTimePeriod();
        ResetSimulation();
    }

    private void Update()
    {
        if (start)
        {
            // The start height is read here; after ResetSimulation it is a·cos(0), which equals a.
            startY = sphere.transform.position.y;
            started = true;
            start = false;
            StartCoroutine(StartSimulation());
        }

        if (reset)
        {
            reset = false;
            ResetSimulation();
        }

        if (started)
        {
            time += Time.deltaTime;
            // frequencyCount latches so a visit near startY counts once, and it clears only near
            // −startY. With a 1 the start counts at once, clears near y −1 and counts again near y
            // 1. With w 0.8 and timeStep 0.15, the sample at 7.8 gives cos(6.24) ≈ 0.9987, inside
            // a threshold of 0.1.
            if (!frequencyCount && Mathf.Abs(startY - sphere.transform.position.y) <= threshold)
            {
                frequencyCount = true;
                f++;
                // f starts at 1, so the count shown is f-1; the start itself is counted, so f-2 is
                // the number of whole oscillations.
                frequencyText.text = $"K¤cbmsL¨v = {(f-1)}";
                // The period is read at each return, from the whole oscillations so far.
                if (f > 2)
                    timePeriodText.text = $"T = {(time/(f-2)):F3}";
            }
            else if (Mathf.Abs(-startY - sphere.transform.position.y) <= threshold)
            {
                frequencyCount = false;
            }
            timeText.text = $"t = {(time):F3}s";

        }
    }

    void DrawTimePeriod()
    {
        samples.Clear();
        // The bound displayX+timeStep lets the last sample reach or pass displayX; 10 and 0.15
        // give about 68 samples, the last near 10.05.
        for (float x = 0f; x < displayX + timeStep; x += timeStep)
        {
                Vector3 sample = new Vector3(x, GetSample(x), 0f);
                samples.Add(sample);
            }
        
        lineRenderer.positionCount = samples.Count;
        lineRenderer.SetPositions(samples.ToArray());
    }

    float GetSample(float t)
    {
        return a * Mathf.Cos(w * t);
    }

    void ResetSimulation()
    {
        started = false;
        time = 0;
        f = 1;
        frequencyCount = false;
        // Stops the stepping coroutine so the sphere does not keep moving after a reset.
        StopAllCoroutines();
        start = false;
        sphere.transform.position = new Vector3(0, GetSample(0), 0);
        timeText.text =$"t = ";
        timePeriodText.text = $"T = ";
        frequencyText.text = $"K¤cbmsL¨v = ";
    }

    IEnumerator StartSimulation()
    {
        foreach (var point in samples)
        {
            sphere.transform.position=point;
            // Each step waits at least sphereMoveSpeed, so the measured time also depends on frame
            // timing; 68 steps at 0.1 s take at least 6.8 s.
            yield return new WaitForSeconds(sphereMoveSpeed);
        }

        // Clearing started stops the timer after the last sample, and the labels keep their final
        // values.
        started = false;
    }
}
