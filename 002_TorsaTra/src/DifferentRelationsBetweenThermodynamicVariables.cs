/*
 * Draws a curve of the form y = c / x^k on a LineRenderer from a slider value. OnEnable and the
 * public Set methods relabel the axes and the constant text, show the slider group for the
 * horizontal variable, and bind that slider to the matching Draw method. Each Draw method rebuilds
 * the whole line from x = 1 up to the slider value in increments of step. OnDisable drops every
 * slider listener, and the next enable restores the p-V binding.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class DifferentRelationsBetweenThermodynamicVariables : MonoBehaviour
{
    public LineRenderer lineRenderer;
    public TextMeshProUGUI constantText;
    public TextMeshPro hAxisLabel;
    public TextMeshPro vAxisLabel;
    public Slider vSlider;
    public Slider pSlider;
    public Button[] subsectionButtons;
    public Color subsectionSelectedColor;
    public Color subsectionDeselectedColor;
    public float cT = 10;
    public float cP = 10;
    public float cV = 10;
    public float step = 0.1f;
    public float gamma = 1.4f;

    private void OnEnable()
    {
        SetPVGraph();
    }

    /// <summary>
    /// Example with cT = 10 and gamma = 1.4: at V = 2 the point is (2, 10 / 2^1.4 ≈ 3.79). A slider
    /// value below 1 skips the loop and leaves an empty line.
    /// </summary>
    private void DrawPV(float v)
    {
        lineRenderer.positionCount = 0;
        int index = 0;
        for (float i = 1; i <= v; i += step)
        {
            float y = (float)(cT / Math.Pow(i, gamma));
            lineRenderer.positionCount++;
            lineRenderer.SetPosition(index++, new Vector3(i, y, 0));
        }
    }
    private void DrawTV(float v)
    {
        lineRenderer.positionCount = 0;
        int index = 0;
        for (float i = 1; i <= v; i += step)
        {
            // The exponent is gamma − 1 = 0.4 by default, so at V = 2 the height is 10 / 1.32 ≈
            // 7.58, a flatter fall than the p-V curve.
            float y = (float)(cP / Math.Pow(i, gamma - 1));
            lineRenderer.positionCount++;
            lineRenderer.SetPosition(index++, new Vector3(i, y, 0));
        }
    }
    private void DrawTp(float p)
    {
        lineRenderer.positionCount = 0;
        int index = 0;
        for (float i = 1; i <= p; i += step)
        {
            // The exponent (1 − gamma) / gamma is negative (−0.286 for 1.4), so this curve rises:
            // at p = 2, y ≈ 10 × 1.22 ≈ 12.2.
            float y = (float)(cV / Math.Pow(i, (1 - gamma) / gamma));
            lineRenderer.positionCount++;
            lineRenderer.SetPosition(index++, new Vector3(i, y, 0));
        }
    }
    private void OnDisable()
    {
        vSlider.onValueChanged?.RemoveAllListeners();
        pSlider.onValueChanged?.RemoveAllListeners();
    }
    public void SetPVGraph()
    {
        pSlider.gameObject.transform.parent.gameObject.SetActive(false);
        vSlider.gameObject.transform.parent.gameObject.SetActive(true);
        // Clearing first keeps only one Draw method bound, because the p-V and T-V views share
        // this slider.
        vSlider.onValueChanged.RemoveAllListeners();
        hAxisLabel.text = "V";
        vAxisLabel.text = "p";
        constantText.text = "T = constant";
        vSlider.onValueChanged.AddListener(DrawPV);
    }
    public void SetTVGraph()
    {
        pSlider.gameObject.transform.parent.gameObject.SetActive(false);
        vSlider.gameObject.transform.parent.gameObject.SetActive(true);
        vSlider.onValueChanged.RemoveAllListeners();
        hAxisLabel.text = "V";
        vAxisLabel.text = "T";
        constantText.text = "p = constant";
        vSlider.onValueChanged.AddListener(DrawTV);
    }
    public void SetTPGraph()
    {
        pSlider.gameObject.transform.parent.gameObject.SetActive(true);
        vSlider.gameObject.transform.parent.gameObject.SetActive(false);
        hAxisLabel.text = "p";
        vAxisLabel.text = "T";
        constantText.text = "V = constant";
        pSlider.onValueChanged.AddListener(DrawTp);
    }

}
