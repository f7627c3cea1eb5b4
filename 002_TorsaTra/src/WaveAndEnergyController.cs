/*
 * Switches between wave-and-energy sub-sections and starts or stops the one that is current.
 * SetCurrentSubSection enables one sub-section object, chosen by the enum's integer value, and
 * records the state. StartStopSimulation then picks the matching handler, and PlayStop sets both
 * of its wave speeds and passes on the stop flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaveAndEnergyController : MonoBehaviour
{
    [SerializeField] private OscilationTImeSimDefinition oscilationTImeSimDefinition;
    [SerializeField] private FrequencySimDefinition frequencySimDefinition;
    [SerializeField] private SubPhaseSimDefinition subPhaseSimDefinition;
    [SerializeField] private SubWaveVelocitySimDefinition subWaveVelocitySimDefinition;
    [SerializeField] private AngularFrequencySimDefination angularFrequencySimDefination;
    [Space]
    public string[] definition;
    [SerializeField] private List<GameObject> subSection;
    public WaveAndEnergyStates waveAndEnergyStates;

    public OscilationTImeSimDefinition OscilationTImeSimDefinition { get { return oscilationTImeSimDefinition; } }
    public FrequencySimDefinition FrequencySimDefinition { get { return frequencySimDefinition; } }
    public SubPhaseSimDefinition SubPhaseSimDefinition { get { return subPhaseSimDefinition; } }
    public SubWaveVelocitySimDefinition SubWaveVelocitySimDefinition { get { return subWaveVelocitySimDefinition; } }
    public AngularFrequencySimDefination AngularFrequencySimDefination { get { return angularFrequencySimDefination; } }

    public void StartStopSimulation(bool setStop)
    {
        // Any state without a case here leaves the simulation unchanged.
        switch (waveAndEnergyStates)
        {
            case WaveAndEnergyStates.Oscillation_Time:
                PlayStop(this.OscilationTImeSimDefinition, setStop);
                break;
            case WaveAndEnergyStates.Frequency:
                PlayStop(this.FrequencySimDefinition, setStop);
                break;
            case WaveAndEnergyStates.Phase:
                PlayStop(this.SubPhaseSimDefinition, setStop);
                break;
            case WaveAndEnergyStates.WaveVelocity:
                PlayStop(this.SubWaveVelocitySimDefinition, setStop);
                break;
            case WaveAndEnergyStates.AngularFrequency:
                PlayStop(this.AngularFrequencySimDefination, setStop);
                break;
        }
    }

    public void SetCurrentSubSection(WaveAndEnergyStates currentStates)
    {
        foreach (var item in subSection)
        {
            item.SetActive(false);
        }
        waveAndEnergyStates = currentStates;
        // The enum value is the list index, so the state with value 2 enables subSection[2]; the
        // list order must follow WaveAndEnergyStates, and a list shorter than the enum throws on
        // the missing index.
        subSection[(int)currentStates].SetActive(true);
    }

    /// <summary>
    /// Stopping sets both speeds to 0. Resuming sets both to 0.5 whatever they were before, then
    /// forwards the same flag to the handler's SetStop, so its own counters follow;
    /// FrequencySimDefinition, for example, resets on resume.
    /// </summary>
    private static void PlayStop(ISuperPositionofWavesHandler objectSC, bool setStop)
    {
        if (setStop)
        {
            objectSC.SuperPositionofWaves.SetWaveSpeedB(0);
            objectSC.SuperPositionofWaves.SetWaveSpeedR(0);
            objectSC.SetStop(setStop);
        }
        else
        {
            objectSC.SuperPositionofWaves.SetWaveSpeedB(0.5f);
            objectSC.SuperPositionofWaves.SetWaveSpeedR(0.5f);
            objectSC.SetStop(setStop);
        }
    }

}
