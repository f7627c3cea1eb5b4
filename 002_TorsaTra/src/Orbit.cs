/*
 * Starts the SplineAnimate on this GameObject playing once, at Start.
 */
using UnityEngine;
using UnityEngine.Splines;

public class Orbit : MonoBehaviour
{
    void Start()
    {
        GetComponent<SplineAnimate>().Play();
    }
}
