/*
 * Animates a red and a blue sine wave and their sum on three LineRenderers. Each Update advances
 * both wave clocks, rebuilds every point, and watches point 5 of the red line to raise crest,
 * trough and phase events. Start must run first to size the lines to pointCount.
 */
using System;
using UnityEngine;

[Serializable]
public class WavePropertiesEM
{
    public bool oppositeDirection;
    public float amplitude = 1f;
    public float wavelength = 2f;
}

public class ElectroMagneticWaves : MonoBehaviour
{
    public float waveSpeedR = 1f;
    public float waveSpeedB = 1f;
    public int pointCount = 200;
    public float length = 10f;

    public WaveProperties waveR;
    public WaveProperties waveB;

    public LineRenderer lineWaveR;
    public LineRenderer lineWaveB;
    public LineRenderer lineWaveSum;
    public float lineWaveROffSet = 2f;
    public float lineWaveBOffSet = 0f;
    public float lineWaveSumOffSet = 2f;

    public float timeR = 0f;
    public float timeB = 0f;

    private float frequencyR = 0f;
    private float frequencyB = 0f;

    private bool isTopEventInvoked = false;
    private bool isBottomEventInvoked = false;

    public event Action<Vector3> OnWaveRPoint5ReachedTop;
    public event Action<Vector3> OnWaveRPoint5ReachedBottom;

    public event Action<float> OnPhaseUpdated;

    private float xPos;
    private float yPos;


    private Vector3[] positions;

    private void Start()
    {
        // Replaces the inspector offsets: red and blue share one baseline, and the sum is drawn 2
        // units below it because its offset is subtracted.
        lineWaveROffSet = 0f;
        lineWaveBOffSet = 0f;
        lineWaveSumOffSet = 2f;
        
        lineWaveR.positionCount = pointCount;
        lineWaveB.positionCount = pointCount;
        lineWaveSum.positionCount = pointCount;
        
        lineWaveR.useWorldSpace = false;
        lineWaveB.useWorldSpace = false;
        lineWaveSum.useWorldSpace = false;
    }

    private void Update()
    {
        timeR += Time.deltaTime * waveSpeedR;
        timeB += Time.deltaTime * waveSpeedB;


        for (int i = 0; i < pointCount; i++)
        {
            // Points span 0 to length inclusive; with 200 points and length 10, the spacing is
            // 10/199, about 0.05.
            float x = i * (length / (pointCount - 1));
            // The phase is 2π(x/λ + t). Adding t moves the crests toward negative x, and
            // oppositeDirection subtracts it so they move toward positive x.
            float argR = (x / waveR.wavelength + (waveR.oppositeDirection ? -timeR : timeR)) * 2f * Mathf.PI;
            float argB = (x / waveB.wavelength + (waveB.oppositeDirection ? -timeB : timeB)) * 2f * Mathf.PI;
            float yR = Mathf.Sin(argR);
            float yB = Mathf.Sin(argB);

            float yR_pos = waveR.amplitude * yR;
            float yB_pos = waveB.amplitude * yB;

            float ySum = yR_pos + yB_pos;

            lineWaveR.SetPosition(i, new Vector3(x, yR_pos + lineWaveROffSet, 0f));
            lineWaveB.SetPosition(i, new Vector3(x, yB_pos + lineWaveBOffSet, 0f));
            lineWaveSum.SetPosition(i, new Vector3(x, ySum - lineWaveSumOffSet, 0f));

            xPos = i;
            this.yPos = yR_pos;

            // Reads whatever position 5 currently holds, so until i reaches 5 this is the previous
            // frame's point.
            Vector3 point5Pos = lineWaveR.GetPosition(5);
            float yPos = point5Pos.y;
            // With amplitude 1 and offset 0, the top event fires when the point's y is within 0.05
            // of 1, and the bottom event when it is within 0.05 of -1.
            float topThreshold = waveR.amplitude + lineWaveROffSet;
            float bottomThreshold = -waveR.amplitude + lineWaveROffSet;
            float epsilon = 0.05f;

            if (Mathf.Abs(yPos - topThreshold) < epsilon)
            {
                // The two flags alternate, so each crest or trough is reported once until the
                // opposite extreme is reached.
                if (!isTopEventInvoked)
                {
                    OnWaveRPoint5ReachedTop?.Invoke(point5Pos);

                    isTopEventInvoked = true;
                    isBottomEventInvoked = false;
                }
            }
            else if (Mathf.Abs(yPos - bottomThreshold) < epsilon)
            {
                if (!isBottomEventInvoked)
                {
                    OnWaveRPoint5ReachedBottom?.Invoke(point5Pos);

                    isBottomEventInvoked = true;
                    isTopEventInvoked = false;
                }
            }

            // This sits inside the loop, so the same phase is raised pointCount times per frame.
            float phaseDegrees = GetWaveRPhaseDegreesAtPoint(5);
            OnPhaseUpdated?.Invoke(phaseDegrees);
        }
    }

    private float GetWaveRPhaseDegreesAtPoint(int index)
    {
        float x = index * (length / (pointCount - 1));
        float timeSign = waveR.oppositeDirection ? -timeR : timeR;
        float value = (x / waveR.wavelength + timeSign) * 2f * Mathf.PI;

        // The C# % operator keeps the sign, so negative angles are shifted into the range 0 to
        // 360; for example, -90 becomes 270.
        float degrees = (value * Mathf.Rad2Deg) % 360f;
        if (degrees < 0f) degrees += 360f;
        return degrees;
    }

    public int GetPointCount()
    {
        return pointCount;
    }

    public Transform GetBlueLineRendered()
    {
        return lineWaveB.transform;
    }

    public Transform GetRedLineRendered()
    {
        return lineWaveR.transform;
    }

    public void SetWaveSpeed(float val)
    {
        waveSpeedR = waveSpeedB = val;
    }

    /// <summary>
    /// Both arrays are sized by the blue line's point count, and the tuple holds the blue positions
    /// first, then the red.
    /// </summary>
    public (Vector3[], Vector3[]) GetWaveRPositions()
    {
        int count = lineWaveB.positionCount;
        Vector3[] waveBPositions = new Vector3[count];
        Vector3[] waveRPositions = new Vector3[count];

        lineWaveB.GetPositions(waveBPositions);
        lineWaveR.GetPositions(waveRPositions);

        return (waveBPositions, waveRPositions);
    }

    /// <summary>
    /// After Update, xPos holds the last point's index rather than its x coordinate, and yPos holds
    /// that point's red height without the offset.
    /// </summary>
    public (float, float) GetXYPos()
    {
        return (xPos, yPos);
    }
}
