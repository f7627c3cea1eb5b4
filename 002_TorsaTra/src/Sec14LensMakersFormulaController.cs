/*
 * Scales the lens on x and moves a set of ray objects between their starting positions and one
 * shared position.
 */
using System.Collections.Generic;
using UnityEngine;

public class Sec14LensMakersFormulaController : MonoBehaviour
{
    public string definition;

    [SerializeField] private Transform lensTransform;
    [SerializeField] private Transform[] objRaysTransform;
    [SerializeField] private Transform atLocalTransform;

    private List<Vector3> oriPos = new List<Vector3>();

    /// <summary>
    /// Records each ray object's starting local position by index; SetObjAtInfinity(true) reads
    /// these, so it needs Start to have run.
    /// </summary>
    private void Start()
    {
        oriPos.Clear();
        for (int i = 0; i < objRaysTransform.Length; i++)
        {
            oriPos.Add(objRaysTransform[i].localPosition);
        }
    }

    public void SetLensRadius(float lensScaleX)
    {
        lensTransform.localScale = new Vector3(lensScaleX, lensTransform.localScale.y, lensTransform.localScale.z);
    }

    public void SetObjAtInfinity(bool isAtInfinity)
    {
        // False stacks every ray object on atLocalTransform's local position; true restores each
        // to its recorded start.
        if (!isAtInfinity)
        {
            foreach (Transform objRs in objRaysTransform)
            {
                objRs.transform.localPosition = atLocalTransform.localPosition;
            }
        }
        else
        {
            for (int i = 0; i < objRaysTransform.Length; i++)
            {
                objRaysTransform[i].localPosition = oriPos[i];
            }
        }
    }
}
