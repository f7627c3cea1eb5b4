using UnityEngine;

/// <summary>
/// Relaunches the ball every restartDelay seconds by raising both flags on NonsimpleHarmonicMotion.
/// </summary>
public class NonSimpleHarmonicMotionRunner : MonoBehaviour
{
    public float restartDelay = 3f;
    public NonsimpleHarmonicMotion nonsimpleHarmonicMotion;
    private float time;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        time += Time.deltaTime;
        if(time >= restartDelay)
        {
            // Resetting to zero rather than subtracting drops the overshoot, so each cycle is at
            // least restartDelay long.
            time = 0;
            nonsimpleHarmonicMotion.reset = true;
            nonsimpleHarmonicMotion.start = true;
        }
    }
}
