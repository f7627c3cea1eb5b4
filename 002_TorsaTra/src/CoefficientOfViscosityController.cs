/*
 * Relays velocity values from a SlidingBody to listeners of OnShowVelocity, switches the main
 * camera to orthographic on enable, and can return the sliding body to a stored local position.
 */
using System;
using UnityEngine;

public class CoefficientOfViscosityController : MonoBehaviour
{
    public event Action<float> OnShowVelocity;

    Camera mainCamera;

    public SlidingBody slidingBody;

    public string coefficientOfViscosityDefinition;

    [SerializeField] Vector3 slidingBodyOriPos;

    void OnEnable()
    {
        mainCamera = Camera.main;
        mainCamera.orthographic = true;

        slidingBody.OnMovement += UpdateVelocity;
    }

    

    void UpdateVelocity(float v)
    {
        OnShowVelocity?.Invoke(v);
    }

    public void ResetDragObj()
    {
        slidingBody.transform.localPosition = slidingBodyOriPos;
    }
}
