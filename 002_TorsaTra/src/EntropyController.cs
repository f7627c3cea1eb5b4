/*
 * Holds an entropy definition text set in the Inspector and has no behaviour.
 */
using UnityEngine;

public class EntropyController : MonoBehaviour
{
    public string definition;
}
