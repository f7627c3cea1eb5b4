/*
 * Stores definition text and exposes the assigned DoubleSlitController to callers read-only.
 */
using UnityEngine;

public class Sec9YoungsDoubleSlitExperimentController : MonoBehaviour
{
    [SerializeField]
    private DoubleSlitController doubleSlitController;
    public DoubleSlitController DoubleSlitController => doubleSlitController;

    public string definition;
}
