using UnityEngine;

public class RadioactiveDecay : MonoBehaviour
{
    [Header("Radioactive Decay Properties")]

    [Range(10, 200)]
    public int halfLifeSeconds = 10;
    [Range(50, 5000)] 
    public int initialAtoms = 50;

    // Probability of Decay of an Atom Within a Second.
    [Range(0.010f, 0.200f)] 
    public float decayProbability = 0.010f;

    private int remainingAtoms;     // Number of atoms left at any time(t) of simulation.
    private int decayedAtoms;       // Number of atoms decayed at any time(t) of simulation.
    private int halfLivesCompleted; // Number of Half Lives Completed by Atoms at any time(t) of simulation.
    
    // Getters
    public int RemainingAtoms {get { return remainingAtoms; }}
    public int DecayedAtoms {get { return decayedAtoms; }}
    public int HalfLivesCompleted {get { return halfLivesCompleted; }}

    /*
        Returns the number of Atoms, remaining at any time(t) of simulation.
        for-mul -> N = No * e^(-λ.t)
    */
    public int GetRemainingAtoms(float t) {
        // The exponent uses decayProbability as the decay constant, not ln 2 / halfLifeSeconds;
        // halfLifeSeconds only feeds GetHalfLivesCompleted. With 1000 atoms, 0.05 and t = 20, this
        // gives 1000 * e^-1 ≈ 367, truncated toward zero.
        remainingAtoms = (int) (initialAtoms * Mathf.Exp(-decayProbability * t));
        return remainingAtoms;
    }

    /*
        Returns the number of Atoms, decayed at any time(t) of simulation.
    */
    public int GetDecayedAtoms(float t) {
        // Also refreshes remainingAtoms as a side effect, so RemainingAtoms holds the value for
        // the same t.
        decayedAtoms = initialAtoms - GetRemainingAtoms(t);
        return decayedAtoms;
    }

    /*
        Returns the number of Half-Lives Completed at any time(t) of simulation.
    */
    public int GetHalfLivesCompleted(float elapsedTime) {
        // Whole half-lives only, e.g. 25 s with a 10 s half-life gives 2.
        halfLivesCompleted = (int)(elapsedTime / halfLifeSeconds);
        return halfLivesCompleted;
    }   

    /// <summary>
    /// Mean life is 1 / λ, e.g. 0.02 gives 50 s; the slider range keeps the divisor at 0.01 or
    /// above.
    /// </summary>
    public float GetAverageLife() { return 1/decayProbability; }
}
