/*
 * Counts completed oscillations and elapsed seconds for a superposition-of-waves scene, shows both
 * on two UI Toolkit labels, and keeps a marker level with the first point of the red wave line.
 * Start subscribes to the wave object's top-reached event, and each event adds one to the count.
 * Update adds frame time and rewrites both labels while not stopped. OnEnable spawns the marker
 * and OnDisable destroys it and zeroes both counters. Both labels must be set through
 * SetCountLabel and SetTimeLabel before the first unstopped Update, because Update writes to them
 * directly.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class FrequencySimDefinition : MonoBehaviour, ISuperPositionofWavesHandler
{
    [SerializeField] private SuperPositionofWaves superPositionofWaves;
    [SerializeField] private Transform pointTransformPrefab;
    private Transform pointTransform;
    [SerializeField] private float xOffset;
    [SerializeField] private float yOffset;
    #region Functions
    SuperPositionofWaves ISuperPositionofWavesHandler.SuperPositionofWaves { get { return superPositionofWaves; } }
    public SuperPositionofWaves SuperPositionofWaves { get { return superPositionofWaves; } }
    private int fullOscilationCount = 0;
    private float timeCount = 0;
    private Label countLabel;
    private Label timeLabel;
    private bool isStoppped = false;
    /// <summary>
    /// Stopping freezes both counters at their current values; resuming resets count and time to
    /// zero first, so every run after a stop starts from 0.
    /// </summary>
    public void SetStop(bool value)
    {
        if (value)
        {
            this.isStoppped = true;
        }
        else
        {
            fullOscilationCount = 0;
            timeCount = 0;
            this.isStoppped = false;
        }
    }

    private void Start()
    {
        this.SuperPositionofWaves.OnWaveRPoint5ReachedTop += SuperPositionofWaves_OnWaveRPoint5ReachedTop;
        timeCount = 0;
    }

    public void SetCountLabel(Label label)
    {
        countLabel = label;
        countLabel.text = fullOscilationCount.ToString();
    }
    public void SetTimeLabel(Label label)
    {
        timeLabel = label;
        // The label shows the time at the moment of assignment, then the counter restarts from 0.
        timeLabel.text = timeCount.ToString();
        timeCount = 0;
    }

    private void SuperPositionofWaves_OnWaveRPoint5ReachedTop(Vector3 obj)
    {
        fullOscilationCount++;
    }

    /// <summary>
    /// Pairs with OnEnable so that each enable/disable cycle has exactly one marker alive.
    /// </summary>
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
        // The marker starts at the fixed x of -4.8 and at the y of the red line's first vertex,
        // and is parented to the wave object.
        pointTransform = Instantiate(pointTransformPrefab,
            new Vector3(-4.8f, this.SuperPositionofWaves.GetRedLineRendered().GetPosition(0).y, 0), pointTransformPrefab.rotation, superPositionofWaves.transform);
    }

    private void Update()
    {
        if (!isStoppped)
        {
            timeCount+=Time.deltaTime;
            // Only y follows the line, offset by yOffset; x and z keep their spawn values.
            pointTransform.position = new Vector3(pointTransform.position.x, this.SuperPositionofWaves.GetRedLineRendered().GetPosition(0).y + yOffset, pointTransform.position.z);
            // Shown in whole seconds, so 2.6 s displays as 3.
            timeLabel.text = Mathf.Round(timeCount).ToString();
            countLabel.text = fullOscilationCount.ToString();
        }
        
    }
    #endregion
}
