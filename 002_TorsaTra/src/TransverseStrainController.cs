using System;
using UnityEngine;

/// <summary>
/// Narrows the opaque object's X scale as the pointer is dragged down.
/// </summary>
public class TransverseStrainController : StrainController
{
    public event Action<float> OnTransverseStrainChange;


    void OnEnable()
    {
        mainCamera = Camera.main;
    }

    protected override void  OnDrag(Vector3 mousePosition)
    {
        // The scale is 0.5/drop, clamped to between 0 and 1; a drop of 1 gives 0.5, and any drop
        // of 0.5 or less gives 1.
        float X = Mathf.Clamp(0.5f / Mathf.Max(initMousePosition.y - mousePosition.y, 0.5f), 0f, 1f);

        opaqueGO.transform.localScale = new Vector3(X, opaqueGO.transform.localScale.y, opaqueGO.transform.localScale.z);

        OnTransverseStrainChange?.Invoke(GetTransverseStrain());
    }

    public float GetTransverseStrain()
    {
        // Strain is the lost fraction of width.
        return 1 - opaqueGO.transform.localScale.x;
    }
}
