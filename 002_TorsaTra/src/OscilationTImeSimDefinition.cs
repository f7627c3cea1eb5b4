/*
 * Counts full oscillations and elapsed time for the superposition simulation and shows both on two
 * UI Toolkit labels. A marker created on enable follows the height of the red line's first point.
 * Counts come from the OnWaveRPoint5ReachedTop event, and SetStop pauses or restarts the display.
 * Both labels must be set through SetCountLabel and SetTimeLabel before Update runs unpaused.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

public class OscilationTImeSimDefinition : MonoBehaviour, ISuperPositionofWavesHandler
{
    [SerializeField] SuperPositionofWaves superPositionofWaves;
    [SerializeField] Transform pointTransformPrefab;
    [SerializeField] float xOffset;
    [SerializeField] float yOffset;
    Transform pointTransform;
    int fullOscilationCount;
    float timeCount;
    Label countLabel;
    Label timeLabel;
    bool isStoppped;

    SuperPositionofWaves ISuperPositionofWavesHandler.SuperPositionofWaves 
    { 
        get => superPositionofWaves; 
    }

    public SuperPositionofWaves SuperPositionofWaves { get => superPositionofWaves;} 

    /// <summary>
    /// Passing true freezes the display, and passing false restarts both counters from zero.
    /// </summary>
    public void SetStop(bool value)
    {
        if (value)
        {
            isStoppped = true;
        }
        else
        {
            fullOscilationCount = 0;
            timeCount = 0;
            isStoppped = false;
        }
        
    }

    private void Start()
    {
        SuperPositionofWaves.OnWaveRPoint5ReachedTop += SuperPositionofWaves_OnWaveRPoint5ReachedTop;
        timeCount=0;
    }

    public void SetCountLabel(Label label)
    {
        this.countLabel = label;
        fullOscilationCount = 0;
        countLabel.text = fullOscilationCount.ToString();
    }
    public void SetTimeLabel(Label label)
    {
        this.timeLabel = label;
        // The label shows the old time before it is zeroed, so the stale value remains until the
        // next unpaused frame.
        timeLabel.text = timeCount.ToString();
        timeCount = 0;
    }

    private void SuperPositionofWaves_OnWaveRPoint5ReachedTop(Vector3 obj)
    {
        // The count still increments while stopped; only the label updates pause.
        fullOscilationCount++;
    }

    private void OnDisable()
    {
        if (pointTransform != null) 
            Destroy(pointTransform.gameObject);
        fullOscilationCount = 0;
        timeCount = 0;
    }
    private void OnEnable()
    {
        // OnEnable runs before Start, so superPositionofWaves must already be assigned.
        SetGetResultantPoint();
    }

    public void SetGetResultantPoint()
    {
        // The marker starts at x = -4.8 at the height of the red line's first point and is
        // parented to the wave object.
        pointTransform = Instantiate(pointTransformPrefab,
                              new Vector3(-4.8f,
                              SuperPositionofWaves.GetRedLineRendered().GetPosition(0).y, default),
                              pointTransformPrefab.rotation, superPositionofWaves.transform);
    }

    private void Update()
    {

        if (!isStoppped)
        {
            timeCount += Time.deltaTime;
            // Only y tracks the line, shifted by yOffset. x and z keep their spawn values.
            pointTransform.position = new Vector3(pointTransform.position.x, SuperPositionofWaves.GetRedLineRendered().GetPosition(0).y + yOffset,pointTransform.position.z);
            // Whole seconds only: Mathf.Round rounds halves to even, so 2.5 s shows 2 and 3.5 s
            // shows 4.
            timeLabel.text = Mathf.Round(timeCount).ToString();
            countLabel.text = fullOscilationCount.ToString();
        }
    }
}
