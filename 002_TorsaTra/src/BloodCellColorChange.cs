/*
 * Tints each blood cell's material according to how far its paired spline animation has run,
 * cycling from red to green to blue and back to red over one pass.
 */
using UnityEngine;
using UnityEngine.Splines;

public class BloodCellColorChange : MonoBehaviour
{
    public Color color1 = Color.red;
    public Color color2 = Color.green;
    public Color color3 = Color.blue;

    public SplineAnimate[] splineAnimates;
    public Renderer[] bloodCellRenderers;

    void Update()
    {
        if (splineAnimates.Length != bloodCellRenderers.Length)
            return;

        for (int i = 0; i < splineAnimates.Length; i++)
        {
            if (splineAnimates[i] != null && bloodCellRenderers[i] != null)
            {
                float progress = splineAnimates[i].NormalizedTime;
                Color smoothColor = GetSmoothColor(progress);

                bloodCellRenderers[i].material.color = smoothColor;
            }
        }
    }

    Color GetSmoothColor(float progress)
    {
        // Each third of the range blends between its own pair of colours; for example, progress
        // 0.5 gives InverseLerp(0.33, 0.66, 0.5) ≈ 0.52, a near-even mix of color2 and color3, and
        // progress 1 returns color1 again.
        if (progress < 0.33f)
            return Color.Lerp(color1, color2, Mathf.InverseLerp(0.0f, 0.33f, progress));
        else if (progress < 0.66f)
            return Color.Lerp(color2, color3, Mathf.InverseLerp(0.33f, 0.66f, progress));
        else
            return Color.Lerp(color3, color1, Mathf.InverseLerp(0.66f, 1.0f, progress));
    }
}
