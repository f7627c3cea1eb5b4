/*
 * Shrinks the opaque object's Y scale as the pointer is dragged below where it was pressed, and
 * reports one minus that scale as the strain.
 */
using System;
using UnityEngine;

public class LongitudinalStrainController : StrainController
{
    public event Action<float> OnLongitudinalStrainChange;

    void OnEnable()
    {
        mainCamera = Camera.main;
    }

    protected override void OnDrag(Vector3 mousePosition)
    {
        // Y is one over the drop, with the drop taken as at least 1: a drop of 2 gives 0.5 and a
        // strain of 0.5, while a drop of 1 or less gives 1.
        float Y = Mathf.Clamp(1f / Mathf.Max(initMousePosition.y - mousePosition.y, 1f), 0f, 1f);

        opaqueGO.transform.localScale = new Vector3(opaqueGO.transform.localScale.x, Y, opaqueGO.transform.localScale.z);

        OnLongitudinalStrainChange?.Invoke(GetLongitudinalStrain());
    }

    public float GetLongitudinalStrain()
    {
        return 1 - opaqueGO.transform.localScale.y;
    }
}
