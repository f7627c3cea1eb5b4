/*
 * Pauses and resumes the beat-formation demo. Pausing saves both wave speeds, stops the tone and
 * zeroes the speeds, and resuming plays the tone and restores the saved speeds.
 */
using UnityEngine;

public class BeatFormationTechniqueController : MonoBehaviour
{   [SerializeField] private SuperPositionofWaves superPositionofWaves;
    [SerializeField] private BeatFormation beatFormation;
    [Space]
    public string definition;
   
    public SuperPositionofWaves SuperPositionofWaves
    {
        get { return superPositionofWaves; }
    }

    public BeatFormation BeatFormation
    {
        get { return beatFormation; }
    }

    float currentWSR;
    float currentWSB;
    /// <summary>
    /// If this resumes without an earlier pause, the speeds are set to zero. A second pause in a
    /// row saves zeros, so a later resume leaves the waves still.
    /// </summary>
    public void StartStopSimulation(bool setStop)
    {
        if(setStop)
        {   currentWSR = superPositionofWaves.GetWaveSpeedR();
             currentWSB = superPositionofWaves.GetWaveSpeedB();
            this.BeatFormation.StopSound();
            superPositionofWaves.SetWaveSpeedB(0);
            superPositionofWaves.SetWaveSpeedR(0);
        }
        else
        {
            this.BeatFormation.PlaySound();
            superPositionofWaves.SetWaveSpeedB(currentWSB);
            superPositionofWaves.SetWaveSpeedR(currentWSR);
        }
    }
}
