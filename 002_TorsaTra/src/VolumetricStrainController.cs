/*
 * Shrinks the object uniformly as the mouse is dragged down from the press point, and reports the
 * strain as 1 minus the X scale.
 */
using System;
using UnityEngine;

public class VolumetricStrainController : StrainController
{
    private Vector3 initialScale;
    public float scaleFactor = 0.01f;

    public event Action<float> OnVolumetricStrainChange;

    private void OnEnable()
    {
        initialScale = transform.localScale;
        mainCamera = UnityEngine.Camera.main;
    }

    protected override void OnDrag(Vector3 mousePosition)
    {
        float displacement = (mousePosition.y - initMousePosition.y) * scaleFactor;
        // Upward drags clamp to 0 and the shrink stops at 1. With scale 1 and factor 0.01, a
        // 20-unit downward drag gives −0.2, so the scale is 0.8 and the strain 0.2.
        displacement = Mathf.Clamp(displacement, -1, 0);
        transform.localScale = initialScale + new Vector3(displacement, displacement, displacement);
        OnVolumetricStrainChange?.Invoke(GetVolumetricStrain());
    }

    public float GetVolumetricStrain()
    {
        return 1f - transform.localScale.x;
    }
}
