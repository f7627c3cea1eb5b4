/*
 * Tracks point 5 of the red superposition wave. A marker follows the vertical position of the red
 * line's first point, crest events increment an oscillation count, and phase events write the
 * current phase in degrees to a UI Toolkit label. The marker is created on enable and destroyed on
 * disable, which also resets the count.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class SubPhaseSimDefinition : MonoBehaviour, ISuperPositionofWavesHandler
{
    [SerializeField] private SuperPositionofWaves superPositionofWaves;
    [SerializeField] Transform pointTransformPrefab;
    Transform pointTransform;
    [SerializeField] float xOffset;
    [SerializeField] float yOffset;

    int fullOscilationCount = 0;
    float timeCount = 0f;
    Label countLabel;
    Label timeLabel;
    SuperPositionofWaves ISuperPositionofWavesHandler.SuperPositionofWaves => superPositionofWaves;
    public SuperPositionofWaves SuperPositionofWaves => superPositionofWaves;

    private void Start()
    {
        SuperPositionofWaves.OnWaveRPoint5ReachedTop += SuperPositionofWaves_OnWaveRPoint5ReachedTop;
        SuperPositionofWaves.OnPhaseUpdated += SuperPositionofWaves_OnPhaseUpdated;
        timeCount = 0f;
    }

    /// <summary>
    /// The phase is rounded to whole degrees, e.g. 225.2 becomes "225 °". timeLabel must be
    /// assigned through SetTimeLabel before the first phase event arrives.
    /// </summary>
    private void SuperPositionofWaves_OnPhaseUpdated(float obj)
    {

        timeLabel.text = Mathf.Round(obj).ToString() + " °";
    }

    /// <summary>
    /// The label shows the count as it is at the moment of this call; later crest events change the
    /// field but not the text.
    /// </summary>
    public void SetCountLabel(Label label)
    {
        countLabel = label;
        countLabel.text = fullOscilationCount.ToString();
    }
    public void SetTimeLabel(Label label)
    {
        timeLabel = label;
        timeLabel.text = timeCount.ToString();
        timeCount = 0f;
    }

    private void SuperPositionofWaves_OnWaveRPoint5ReachedTop(Vector3 obj)
    {
        fullOscilationCount++;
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
        pointTransform = Instantiate(pointTransformPrefab, new Vector3(-4.8f, SuperPositionofWaves.GetRedLineRendered().GetPosition(0).y, 0f), pointTransformPrefab.rotation, superPositionofWaves.transform);
    }

    private void Update()
    {
        // Only y follows the red line's first point, plus yOffset; x and z keep the values set at
        // instantiation.
        pointTransform.position = new Vector3(pointTransform.position.x, SuperPositionofWaves.GetRedLineRendered().GetPosition(0).y + yOffset, pointTransform.position.z);
    }
}
