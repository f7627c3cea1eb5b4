/*
 * Resizes visuals for an Ampère's law demo: the closed circle follows a radius, and the current
 * visual's size and scroll speed follow a current.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public class Sec6AmperesLawController : MonoBehaviour

{
    public string definition;
    [SerializeField]
    private Transform ampearesClosedCircle;
    [SerializeField]
    private Transform currentFlowVisual;
    [SerializeField]
    private TextureScroller textureScroller;
    public void SetMagneticpointCalculationPoint(float radius)
    {
        // Map distance 1–30 to circle scale
        float scale = Mathf.Lerp(0.02f, 0.32f, Mathf.InverseLerp(1f, 30f, radius));

        // InverseLerp clamps, so radii below 1 or above 30 give the end scales, and radius 15.5
        // gives 0.17.
        ampearesClosedCircle.localScale = new Vector3(scale, scale, scale);
    }

    public void SetCurrentFlow(float current)
    {
        // Scale: bigger current = bigger flow visual
        float scale = Mathf.Lerp(0.3f, 1f, Mathf.InverseLerp(1f, 20f, current));
        // A current of 10.5 gives scale 0.65 and scroll speed -1.75, and values outside 1 to 20
        // take the end values.
        float scrollSpeed = Mathf.Lerp(-0.5f, -3f, Mathf.InverseLerp(1f, 20f, current));

        currentFlowVisual.localScale = new Vector3(scale, scale, scale);
        textureScroller.scrollSpeedY = scrollSpeed;
    }

}
