/*
 * StartStopCurrent toggles the rotator, the acWave object and its amplitude, the water particle
 * emission, the scrollers and the switch, then starts or stops a sine coroutine. While the current
 * is on, the coroutine drives both bulbs, both sets of scrollers and a dial from one shared phase,
 * with the induced side half a cycle apart. Awake caches the scrollers' starting scrollSpeedY and
 * the emission module. ResetAll restores those speeds and zeroes the lights and the dial.
 */
using System.Collections;
using UnityEngine;
using Utilities;

public class Sec8AlternatingCurrentGenerationController : MonoBehaviour
{
    [SerializeField] private ObjectRotatorAuto rotator;
    [SerializeField] private ParticleSystem waterFlow;

    [Header("AC Wave")]
    [SerializeField] private Transform acWave;

    [Header("Switch")]
    [SerializeField] private Transform switchTransform;

    [SerializeField] private Transform dialTransform;


    [Header("Electricity")]
    [SerializeField] private TextureScroller[] electricityLines;
    [SerializeField] private TextureScroller[] electricityLinesInduced;

    [Header("Oscillation")]
    [SerializeField] private float maxIntensity = 1.2f;
    [SerializeField] private float oscillationSpeed = 2f;
    [SerializeField] private float dialMaxAngle = 70.0f;

    [Header("Light")]
    [SerializeField] private Light lightBulb;
    [SerializeField] private Light lightBulbInduced;
    public string definition;

    private bool isCurrentOn = false;
    private Coroutine oscillationRoutine;

    private float[] baseScrollMain;
    private float[] baseScrollInduced;

    /// <summary>
    /// EmissionModule is a struct that writes through to its particle system, so the copy cached in
    /// Awake still changes the live emission rate.
    /// </summary>
    ParticleSystem.EmissionModule waterFlowEmission;
    private void Awake()
    {
        // Store original scroll values
        baseScrollMain = new float[electricityLines.Length];
        for (int i = 0; i < electricityLines.Length; i++)
            baseScrollMain[i] = electricityLines[i].scrollSpeedY;

        baseScrollInduced = new float[electricityLinesInduced.Length];
        for (int i = 0; i < electricityLinesInduced.Length; i++)
            baseScrollInduced[i] = electricityLinesInduced[i].scrollSpeedY;


        waterFlowEmission = waterFlow.emission;
    }

    [ContextMenu("C")]
    public bool StartStopCurrent()
    {
        isCurrentOn = !isCurrentOn;

        rotator.SetRotationOnOff(isCurrentOn);
        acWave.gameObject.SetActive(isCurrentOn);
        // acWave must carry a TransverseWaveEdge component. Its amplitude is 0.01 when on and 0
        // when off.
        acWave.GetComponent<TransverseWaveEdge>().SetAmplitude(isCurrentOn ? 0.01f : 0);
        // Emits 1000 particles per second while on and none while off. Particles already emitted
        // live out their lifetime.
        waterFlowEmission.rateOverTime = isCurrentOn? 1000 : 0;

        foreach (var scroller in electricityLines)
            scroller.enabled = isCurrentOn;
        foreach (var scroller in electricityLinesInduced)
            scroller.enabled = isCurrentOn;

        // Switch rotation
        float angleX = isCurrentOn ? 0 : -20f;
        switchTransform.localRotation = Quaternion.Euler(
            angleX,
            0f,
            switchTransform.localRotation.z
        );

        // Stop previous oscillation
        if (oscillationRoutine != null) 
            StopCoroutine(oscillationRoutine);

        if (isCurrentOn)
            oscillationRoutine = StartCoroutine(Oscillate());
        else
            ResetAll();

        return isCurrentOn;
    }
    private IEnumerator Oscillate()
    {
        float t = 0;

        while (true)
        {
            // The phase advances by oscillationSpeed radians per second, so at the default of 2 a
            // full swing takes about 3.14 seconds.
            t += Time.deltaTime * oscillationSpeed;

            // Sine wave oscillation from -1 to 1
            float sin = Mathf.Sin(t);
            // The PI offset makes sinInduced always equal to -sin, so the two bulbs alternate.
            float sinInduced = Mathf.Sin(t + Mathf.PI);

            // ------------------------
            // Oscillate Light Intensity
            // ------------------------
            float ledMax = Mathf.Lerp(0, maxIntensity, (sin + 1f) * 0.5f);
            // Example: sin 0.5 gives the main bulb 1.2 × 0.75 = 0.9 and the induced bulb 0.3.
            lightBulb.intensity = ledMax;
            float ledMinInduced = Mathf.Lerp(0, maxIntensity, (sinInduced + 1f) * 0.5f);
            lightBulbInduced.intensity = ledMinInduced;

            // ------------------------
            // Dial
            // ------------------------
            // Oscillate Dial Z rotation
            float dialZ = sin * dialMaxAngle;
            // The dial swings between -dialMaxAngle and +dialMaxAngle. Example: sin 1 with the
            // default of 70 gives 70 degrees.
            dialTransform.localRotation = Quaternion.Euler(
                dialTransform.localRotation.x,
                dialTransform.localRotation.y,
                dialZ
            );
            // ------------------------
            // Oscillate Scroll Speeds
            // ------------------------
            for (int i = 0; i < electricityLines.Length; i++)
            {
                // Use the original value as the target base
                electricityLines[i].scrollSpeedY = baseScrollMain[i] * sin;
            }
            // The induced speeds follow the inverted wave, so whenever sin is nonzero the two
            // circuits scroll in opposite directions.
            for (int i = 0; i < electricityLinesInduced.Length; i++)
            {
                // Use the original value as the target base
                electricityLinesInduced[i].scrollSpeedY = baseScrollInduced[i] * sinInduced;
            }


            // Waits one frame per pass. Only StopCoroutine ends this loop.
            yield return null;
        }
    }




    private void ResetAll()
    {
        lightBulb.intensity = 0;
        lightBulbInduced.intensity = 0;

        // Identity returns the dial fully to its rest rotation, clearing any X or Y tilt as well
        // as the swing.
        dialTransform.localRotation = Quaternion.identity;

        for (int i = 0; i < electricityLines.Length; i++)
            electricityLines[i].scrollSpeedY = baseScrollMain[i];
        for (int i = 0; i < electricityLinesInduced.Length; i++)
            electricityLinesInduced[i].scrollSpeedY = baseScrollInduced[i];
    }
}
