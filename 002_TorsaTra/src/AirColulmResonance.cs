/*
 * Draws four curves along an air column every frame: an incident sine wave, a reflected wave
 * travelling the other way, their scaled sum, and a sum of the incident wave with five further
 * reflections. Start sets the four LineRenderers to pointCount points in local space. Update
 * advances a shared time by deltaTime·waveSpeed and rewrites every point from the current wave,
 * column length and pipe type. The setters change wavelength, column length and pipe type, and the
 * next Update draws with the new values.
 */
using System;
using UnityEngine;

[Serializable]
public class WavePropertiesAC
{
    public float amplitude = 1;
    public float wavelength = 2;
}

public class AirColulmResonance : MonoBehaviour {

    public PipeType pipeType;

    public WaveProperties wave;//1st wave
    public float waveSpeed = 1;

    public float airColumnLength = 5;


    public LineRenderer lineOriginal;//line renderer
    public LineRenderer lineReflected;//line renderer
    public LineRenderer lineSum;//line renderer
    public LineRenderer lineMultiSum;//line renderer
    public int pointCount = 200;//no of point lines shup to render

    private float time = 0;

    private void Start()
    {
        lineOriginal.positionCount = pointCount;
        lineReflected.positionCount = pointCount;
        lineSum.positionCount = pointCount;
        lineMultiSum.positionCount = pointCount;

        lineOriginal.useWorldSpace = false;
        lineReflected.useWorldSpace = false;
        lineSum.useWorldSpace = false;
        lineMultiSum.useWorldSpace = false;
    }

    private void Update()
    {
        //increment time
        time = time + Time.deltaTime * waveSpeed;

        for (int i = 0; i < pointCount; i++)
        {
            // Points are spread evenly from 0 to airColumnLength; with pointCount 200 and length 5
            // the step is 5/199. A pointCount of 1 divides by zero.
            float t = i * (airColumnLength / (pointCount - 1));

            //wave properties calculation
            float wavenumber = 2 * Mathf.PI / wave.wavelength;
            // With waveSpeed 1 and wavelength 2, both the wavenumber and the angular frequency
            // equal π.
            float angularFrequency = 2 * Mathf.PI * waveSpeed / wave.wavelength;

            //wave calculation
            float yO = wave.amplitude * Mathf.Sin(wavenumber * t - angularFrequency * time);

            //reflection
            float yOR = wave.amplitude * Mathf.Sin(wavenumber * t + angularFrequency * time);
            
            // Negating the reflection for ClosedOpen flips its phase, so the sum no longer has the
            // same shape as in the other pipe type.
            if (pipeType == PipeType.ClosedOpen)
            {
                yOR *= -1;
            }
                        
            //sum of two signal
            float ySum = (yO + yOR) * (wave.amplitude / (wave.amplitude * 2));

            //multi sum
            float ysum2 = yO;

            // sumOfSignal adds one amplitude for the incident wave and one for each of the five
            // reflections, six in all.
            float sumOfSignal = wave.amplitude;

            // Reflection j has travelled an extra 2·L·j. Odd j keep +ω·time and so move the same
            // way as the reflected wave; even j take −ω·time and move like the incident wave.
            for (int j = 1; j <= 5; j++)
            {
                float pathLength = 2 * airColumnLength * j;
                float pathDifference = wavenumber * pathLength;
                float angularFrequencyDiff = angularFrequency * time;
                if (j % 2 == 0)
                {
                    angularFrequencyDiff *= -1;
                }
                float angle = wavenumber * t + pathDifference + angularFrequencyDiff;
                float reflectedAmplitude = wave.amplitude;

                if (pipeType == PipeType.ClosedOpen)
                {
                    // In a ClosedOpen pipe only the odd reflections are inverted.
                    if (j % 2 == 1)
                        reflectedAmplitude *= -1;
                }

                ysum2 = ysum2 + reflectedAmplitude * Mathf.Sin(angle);
                sumOfSignal += wave.amplitude;
            }
            
            // With amplitude 1, sumOfSignal is 6, so the six-wave sum is divided by 6 and stays
            // within ±amplitude.
            ysum2 *= (wave.amplitude / sumOfSignal);

            // The vertical offsets of +3, +1.5, 0 and −2 keep the four curves from overlapping.
            lineOriginal.SetPosition(i, new Vector3(t, yO+3, 0));
            lineReflected.SetPosition(i, new Vector3(t, yOR+1.5f, 0));
            lineSum.SetPosition(i, new Vector3(t, ySum, 0));
            lineMultiSum.SetPosition(i, new Vector3(t, ysum2-2, 0));
        }
    }

    public float GetWaveLength()
    {
        return wave.wavelength;
    }

    public float GetACLength()
    {
        return airColumnLength;
    }

    public void SetWaveLength(float re)
    {
        wave.wavelength = re;
    }
    public void SetAirColulmLength(float re)
    {
        airColumnLength = re;
    }
    public void SetColulmType(PipeType type)
    {
        pipeType = type;
    }
}
