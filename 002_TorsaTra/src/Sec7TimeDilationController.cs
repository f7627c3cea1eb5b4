/*
 * Listens to the time-dilation controller. Each time update writes the earth and rocket times into
 * two text meshes, and the first speed change starts a one-way slide of the earth clock from
 * startX to endX over moveDuration seconds. Start subscribes through the property, so the
 * serialized controller must be assigned.
 */
using UnityEngine;
using TMPro;

public class Sec7TimeDilationController : MonoBehaviour
{
    public string definition;
    [SerializeField] TimeDialationController timeDialationController;
    public TimeDialationController TimeDialationController => timeDialationController;
    [SerializeField] private Transform earthClock;
    public float startX = -0.7f;
    public float endX = 0.7f;
    public float moveDuration = 3f; // Time in seconds for full move

    private float interpolationProgress = 0f;
    bool isRoketStarted = false;
    [SerializeField] private TextMeshPro earthTimeText, rockeTimeText;

    void Start()
    {
        TimeDialationController.OnSpeedChanged += TimeDialationController_OnSpeedChanged;
        TimeDialationController.OnTimeChanged += TimeDialationController_OnTimeChanged;
    }

    private void TimeDialationController_OnTimeChanged(float earthTime, float rocketTime)
    {
        if (earthTimeText == null || rockeTimeText == null) return;

        // The "00.00" format pads and rounds, so 3.456 shows as 03.46.
        earthTimeText.text = earthTime.ToString("00.00");
        rockeTimeText.text = rocketTime.ToString("00.00");
    }

    private void TimeDialationController_OnSpeedChanged(float obj)
    {
        // The speed value is ignored: any speed event starts the slide, and nothing clears the
        // flag.
        isRoketStarted = true;
    }

    private void Update()
    {
        if (!isRoketStarted)
            return;

        SetEarthClockPosition();
    }

    public void SetEarthClockPosition()
    {
        if (interpolationProgress < 1f)
        {
            // With moveDuration 3 the slide takes about 3 seconds. Progress can pass 1 on the last
            // frame, but Lerp clamps it and leaves the clock at endX.
            interpolationProgress += Time.deltaTime / moveDuration;

            float currentX = Mathf.Lerp(startX, endX, interpolationProgress);
            earthClock.localPosition = new Vector3(currentX, earthClock.localPosition.y, earthClock.localPosition.z);
        }
    }
}
