/*
 * Plots two sine waves and their sum on three LineRenderers, with the sum drawn 4 units below the
 * pair. Each wave's phase runs forward or backward at its own speed. The shared amplitude decays
 * exponentially while the drawn length grows toward maxLength. A static release event from
 * ObjectPullControllerY resets amplitude, damping, length and the frozen-point counter.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

public class TypesOfFrequency : MonoBehaviour
{
    //Starting frequency
    public float waveSpeedR = 1f;
    public float waveSpeedB = 1f;

    //Number of point
    public int pointCount = 200;
    public float length = 10f;
    public int maxPointCount = 200;
    //Damping during particle is released
    public float amplitudeDampingRate = 0.5f;

    //"Elasticity" effect (per second)
    public float pointGrowthRate = 20f;

    //Length of grow
    public float maxLength = 10f;

    //Exponential growth rate (per second)
    public float lengthGrowthRate = 2f;
    public WaveProperties waveR;
    public WaveProperties waveB;
    public LineRenderer lineWaveR;
    public LineRenderer lineWaveB;
    public LineRenderer lineWaveSum;
    public float timeR;
    public float timeB;

    private float currentAmplitude;
    private int tempFrezePoint = 0;
    private float currentLength;

    void Start()
    {
        currentAmplitude = waveR.amplitude;
        currentLength = 0.1f;
        lineWaveR.positionCount = pointCount;
        lineWaveB.positionCount = pointCount;
        lineWaveSum.positionCount = pointCount;
        lineWaveR.useWorldSpace = false;
        lineWaveB.useWorldSpace = false;
        lineWaveSum.useWorldSpace = false;

        ObjectPullControllerY.OnPullReleased += ObjectPullControllerY_OnPullReleased;
    }

    private void ObjectPullControllerY_OnPullReleased(object sender, ObjectPullControllerY.OnPullReleasedEventArgs e)
    {
        currentAmplitude = waveR.amplitude;

        // The event's damping rate is scaled by 10 to become the per-second decay factor used in
        // Update.
        amplitudeDampingRate = e.DampeningRate*10f;
        currentLength = 0.1f;
        tempFrezePoint = 0;
    }
    void Update()
    {
        timeR += Time.deltaTime * waveSpeedR;
        timeB += Time.deltaTime * waveSpeedB;

        // Length grows linearly from 0.1 by lengthGrowthRate per second; at 2 per second it
        // reaches 10 in about 5 seconds.
        currentLength = Mathf.Min(currentLength + lengthGrowthRate * Time.deltaTime, maxLength);
        // Exponential decay over the frame's time: with a rate of 0.5 the amplitude halves about
        // every 1.4 seconds.
        currentAmplitude = currentAmplitude * Mathf.Exp(-amplitudeDampingRate * Time.deltaTime);



        // Points below tempFrezePoint are skipped and keep their last drawn position. The counter
        // rises by one each frame the loop reaches the last point, so one more leading point
        // freezes per frame until none update.
        for (int i = tempFrezePoint; i < pointCount; i++)
        {
            float x = i * (currentLength / (pointCount - 1));
            // The phase in cycles is x / wavelength plus the elapsed time (negated when
            // oppositeDirection is set), converted to radians.
            float phaseR = ((x / waveR.wavelength) + (waveR.oppositeDirection ? -timeR : timeR)) * 2 * Mathf.PI;
            float phaseB = ((x / waveB.wavelength) + (waveB.oppositeDirection ? -timeB : timeB)) * 2 * Mathf.PI;

            float yR = currentAmplitude * Mathf.Sin(phaseR);
            float yB = currentAmplitude * Mathf.Sin(phaseB);
            float sum = yR + yB;

            lineWaveR.SetPosition(i, new Vector3(x, yR + 2, 0));
            lineWaveB.SetPosition(i, new Vector3(x, yB + 2, 0));
            lineWaveSum.SetPosition(i, new Vector3(x, sum - 2, 0));

            if(i == pointCount-1)
            {
                tempFrezePoint += 1;
            }
        }
    }
}
[System.Serializable]
public class FrequencyProperties 
{
    public bool oppositeDirection;
    public float amplitude = 1f;
    public float wavelength = 2f;
}
