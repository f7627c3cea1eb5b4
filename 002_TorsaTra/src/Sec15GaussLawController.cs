/*
 * Tracks two Gauss surfaces, a cube and a sphere. The cube counts as active whenever its own
 * GameObject is active; otherwise the sphere does. Dragging either surface's ObjectDragController
 * recomputes the active surface's flux, and reading GetfluxValue recomputes it again before
 * returning it.
 */
using System;
using UnityEngine;
using Utilities;

public class Sec15GaussLawController : MonoBehaviour
{
    public string definition;
    public string[] gaussLawUsage;
    public GaussSurfaceVisualizer cubeGauss;
    public GaussSurfaceVisualizer sphereGauss;

    public Transform ActiveGaussSurfae
    {
        get
        {
            if (cubeGauss.gameObject.activeSelf)
            {
                return cubeGauss.transform;
            }
            else
            {
                return sphereGauss.transform;
            }
        }
    }

    [SerializeField]
    private GaussSimulator gaussSimulator;
    public GaussSimulator GaussSimulator => gaussSimulator;

    public event Action OnFluxUpdated;

    /// <summary>
    /// Recalculates before reading, so the value matches current positions even when no drag has
    /// happened.
    /// </summary>
    public float GetfluxValue
    {
        get
        {
            if (cubeGauss.gameObject.activeSelf)
            {
                SetFlux();
                return cubeGauss.fluxValue;
            }
            else
            {
                SetFlux();
                return sphereGauss.fluxValue;
            }
        }
    }

    /// <summary>
    /// Each surface needs an ObjectDragController among its children, or these lookups fail.
    /// </summary>
    private void Start()
    {
        cubeGauss.GetComponentInChildren<ObjectDragController>().OnDrag += SetFlux;
        sphereGauss.GetComponentInChildren<ObjectDragController>().OnDrag += SetFlux;
    }

    private void OnDisable()
    {
        cubeGauss.GetComponentInChildren<ObjectDragController>().OnDrag -= SetFlux;
        sphereGauss.GetComponentInChildren<ObjectDragController>().OnDrag -= SetFlux;
    }

    private void SetFlux()
    {
        if(cubeGauss.gameObject.activeSelf)
        {
            cubeGauss.SetFluxValue();
            return;
        }

        sphereGauss.SetFluxValue();
    }
}
