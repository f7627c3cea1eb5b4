/*
 * Counts full oscillations of the red wave and times them, showing both values in UI Toolkit
 * labels, while a marker object follows the vertical position of the red line's first point. Start
 * subscribes to the superposition's OnWaveRPoint5ReachedTop event, and each time it fires the
 * count goes up by one. OnEnable instantiates the marker as a child of the superposition's
 * transform, and OnDisable destroys it and zeroes both counters. Update writes timeLabel without a
 * null check, so SetTimeLabel must run before the first frame in which the simulation is not
 * stopped.
 */
using TMPro;
using UnityEngine;

public class AngularFrequencySimDefination : MonoBehaviour, ISuperPositionofWavesHandler
{
    [SerializeField] private SuperPositionofWaves superPositionofWaves;
    [SerializeField] private Transform pointTransformPrefab;
    private Transform pointTransform;
    [SerializeField] private float xOffset;
    [SerializeField] private float yOffset;
    private int fullOscilationCount = 0;
    private float timeCount = 0;
  
    SuperPositionofWaves ISuperPositionofWavesHandler.SuperPositionofWaves
    {
        get { return superPositionofWaves; }
    }
    public SuperPositionofWaves SuperPositionofWaves
    {
        get { return superPositionofWaves; }
    }
    UnityEngine.UIElements.Label countLabel;
    UnityEngine.UIElements.Label timeLabel;
    /// <summary>
    /// When true, Update stops timing and moving the marker, but the oscillation event still raises
    /// the count.
    /// </summary>
    bool isStoppped = false;
    public void SetStop(bool value)
    {
        if (value)
        {
            isStoppped = true;
        }
        else
        {
            // Resuming restarts both the count and the timer from zero rather than continuing from
            // where they paused.
            fullOscilationCount = 0;
            timeCount = 0;
            isStoppped = false;
        }
    }
    private void Start()
    {
        SuperPositionofWaves.OnWaveRPoint5ReachedTop += SuperPositionofWaves_OnWaveRPoint5ReachedTop;
        timeCount = 0;
    }

    public void SetCountLabel(UnityEngine.UIElements.Label label)
    {
        countLabel = label;
        countLabel.text = fullOscilationCount.ToString();
    }

    public void SetTimeLabel(UnityEngine.UIElements.Label label)
    {
        timeLabel = label;
        timeLabel.text = timeCount.ToString();
        // The label shows the value held before the call, and the timer then starts again from
        // zero.
        timeCount = 0;       
    }
    private void SuperPositionofWaves_OnWaveRPoint5ReachedTop(Vector3 obj)
    {
        fullOscilationCount++;
        if (countLabel != null)
        {
            countLabel.text = fullOscilationCount.ToString();
        }
    }

    private void OnDisable()
    {
        if (pointTransform != null)
        {
            Destroy(pointTransform.gameObject);
        }
        fullOscilationCount = 0;
        timeCount = 0;
    }



    private void OnEnable()
    {
        SetGetResultantPoint();
    }
    public void SetGetResultantPoint()
    {       
           // The marker's x is fixed at -4.8, and its y starts at the first point of the red line
           // renderer.
           pointTransform = Instantiate(pointTransformPrefab,
           new Vector3(-4.8f, SuperPositionofWaves.GetRedLineRendered().GetPosition(0).y, 0.0f),
           pointTransformPrefab.rotation, superPositionofWaves.transform);     
    }
    private void Update()
    {
        if (isStoppped == false)
        {
            timeCount += Time.deltaTime;         
            // Only y follows the red line's first point, shifted by yOffset, while x and z keep
            // the marker's current values.
            pointTransform.position = new Vector3(pointTransform.position.x,
              SuperPositionofWaves.GetRedLineRendered().GetPosition(0).y + yOffset, pointTransform.position.z);
            // The label shows whole seconds, so 2.7 s of elapsed time displays as "3".
            timeLabel.text = Mathf.Round(timeCount).ToString();
        }
      
    }
}
