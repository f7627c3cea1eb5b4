/*
 * Plays a SplineAnimate with a zero start offset and a six-second duration, or rewinds its elapsed
 * time to zero.
 */
using UnityEngine;
using UnityEngine.Splines;

public class SplineController : MonoBehaviour
{

    public SplineAnimate splineAnimate;
  
    public void PlayMovement()
    {
        splineAnimate.Play();
        splineAnimate.StartOffset = 0;
        splineAnimate.Duration = 6;
    }

    public void RestartMovement()
    {
        splineAnimate.ElapsedTime = 0;
        splineAnimate.StopAllCoroutines();
    }
}
