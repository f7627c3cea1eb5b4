/*
 * Maps a lens x scale onto two marker positions and applies that scale to the lens.
 */
using UnityEngine;

public class Sec13RefractionoflightatasphericalsurfaceController : MonoBehaviour
{
    public string definition;

    [SerializeField] private Transform lensTransform;
    [SerializeField] private Transform objPosTransform;
    [SerializeField] private Transform centerPosTransform;
    [SerializeField] private Transform reflectionPosTransform;

    private float centerPos;
    private float reflPos;

    public void SetLensRadius(float lensScaleX)
    {
        // Fraction is (lensScaleX - 0.8) / 1.2 and Mathf.Lerp clamps it: scale 1.4 gives 0.5, so
        // center x is -5.126 and the other marker x is -4.6515.
        centerPos = Mathf.Lerp(-3.626f, -6.626f, (lensScaleX - 0.8f) / (2f - 0.8f));
        reflPos = Mathf.Lerp(-3.626f, -5.677f, (lensScaleX - 0.8f) / (2f - 0.8f));
        lensTransform.localScale = new Vector3(lensScaleX, lensTransform.localScale.y, lensTransform.localScale.z);

        centerPosTransform.localPosition = new Vector3(centerPos, centerPosTransform.localPosition.y, centerPosTransform.localPosition.z);
        reflectionPosTransform.localPosition = new Vector3(reflPos, reflectionPosTransform.localPosition.y, reflectionPosTransform.localPosition.z);
    }
}
