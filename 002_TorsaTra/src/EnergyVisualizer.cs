/*
 * Stretches a two-point yellow beam from this object to the mass object each frame while the
 * beam's object is active; both references must be assigned.
 */
using UnityEngine;

public class EnergyVisualizer : MonoBehaviour
{
    public LineRenderer energyBeam;
    public Transform massObject;

    void Start()
    {
        energyBeam.positionCount = 2;
        energyBeam.startWidth = 0.05f;
        energyBeam.endWidth = 0.2f;
        energyBeam.material.color = Color.yellow;
    }

    void Update()
    {
        if (energyBeam.gameObject.activeSelf)
        {
            energyBeam.SetPosition(0, transform.position);
            energyBeam.SetPosition(1, massObject.position);
        }
    }
}
