/*
 * Plots pressure against volume for two curves, p = cIso / v and p = cAdia / v^gamma, adding one
 * point to each LineRenderer every drawDelay seconds from a coroutine. The isothermal, adiabatic
 * and reset booleans act as one-shot buttons: Update reads them and clears them. A dropdown picks
 * gamma. Each curve's coroutine handle is kept so that a new draw replaces a running one and
 * ClearLines can stop both before emptying the lines.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class AdiabaticVsIsothermalCurve : MonoBehaviour
{
    public float cIso = 10f;
    public float cAdia = 10f;
    public float gamma = 1f;
    public float vMin = 1f;
    public float vMax = 10f;
    public int steps = 100;
    public float drawDelay = 0.1f;
    public bool isothermal = false;
    public bool adiabatic = false;
    public bool reset = false;


    public LineRenderer isothermalLineRenderer;
    public LineRenderer adiobaticLineRenderer;

    public TMP_Dropdown gammaSelectDropdown;
    public TextMeshProUGUI gammaText;

    private Coroutine isothermalCoroutine;
    private Coroutine adiabaticCoroutine;

    private void OnEnable()
    {
        ClearLines();
        gammaSelectDropdown.onValueChanged.AddListener(OnGammaSelection);
        ResetGamma();
    }

    private void OnDisable()
    {
        gammaSelectDropdown.onValueChanged.RemoveListener(OnGammaSelection);
    }

    /// <summary>
    /// Dropdown index 0, 1 and 2 map to 1.67, 1.4 and 1.33. Any other index falls back to 1.4.
    /// </summary>
    private void OnGammaSelection(int value)
    {
        // Clearing first removes any adiabatic curve drawn, or still being drawn, with the old
        // gamma.
        ClearLines();
        switch (value)
        {
            case 0:
                gamma = 1.67f; // Monoatomic
                break;
            case 1:
                gamma = 1.4f; // Diatomic
                break;
            case 2:
                gamma = 1.33f; // Triatomic
                break;
            default:
                gamma = 1.4f; // Default to diatomic
                break;
        }

        SetGamma();
    }

    private void SetGamma()
    {
        gammaText.text = $"γ = {gamma:F2}";
    }

    void Update()
    {
        if (isothermal)
        {
            isothermal = false;
            // Started through the tracked handle, so ClearLines can stop it and a new toggle
            // replaces any draw still running.
            StartIsothermalDrawing();
        }

        if (adiabatic)
        {
            adiabatic = false;
            StartAdiabaticCurveDrawing();
        }

        if (reset)
        {
            reset = false;
            ClearLines();
            ResetGamma();
        }
    }

    public IEnumerator DrawIsothermalLine()
    {
        // Growing positionCount by one per step only keeps index i valid because the count starts
        // again from 0 here.
        isothermalLineRenderer.positionCount = 0;
        for (int i = 0; i <= steps; i++)
        {
            // The loop runs from 0 to steps inclusive, so it makes steps + 1 points, ending
            // exactly at vMax. With vMin 1, vMax 10 and steps 100, i = 50 gives v = 1 + 9·50/100 =
            // 5.5.
            float v = vMin + (vMax - vMin) * i / steps;
            // At v = 5.5 with cIso 10, p ≈ 1.82.
            float p = cIso / v;
            isothermalLineRenderer.positionCount++;
            isothermalLineRenderer.SetPosition(i, new Vector3(v, p, 0));
            yield return new WaitForSeconds(drawDelay);
        }
    }

    public IEnumerator DrawAdiabaticLine()
    {
        adiobaticLineRenderer.positionCount = 0;
        for (int i = 0; i <= steps; i++)
        {
            float v = vMin + (vMax - vMin) * i / steps;
            // Math.Pow works in double and the result is cast back. With gamma 1.67 and v = 5.5,
            // 5.5^1.67 ≈ 17.2, so p ≈ 0.58, below the isothermal 1.82. At v = 1 both curves equal
            // their constants.
            float p = (float)(cAdia / System.Math.Pow(v, gamma));
            adiobaticLineRenderer.positionCount++;
            adiobaticLineRenderer.SetPosition(i, new Vector3(v, p, 0));
            yield return new WaitForSeconds(drawDelay);
        }
    }

    public void ClearLines()
    {
        // Both coroutines are stopped before the counts are zeroed. A running draw would otherwise
        // raise positionCount to 1 and call SetPosition with its old, larger index.
        StopIsothermalDrawing();
        StopAdiabaticCurveDrawing();
        isothermalLineRenderer.positionCount = 0;
        adiobaticLineRenderer.positionCount = 0;
    }

    public void ResetGamma()
    {
        // Returns to the first dropdown entry and its monoatomic gamma, matching case 0.
        gammaSelectDropdown.value = 0;
        gamma = 1.67f;
        SetGamma();
    }

    public void StartIsothermalDrawing()
    {
        // Stopping the previous draw first keeps two coroutines from growing the same renderer at
        // once.
        StopIsothermalDrawing();
        isothermalCoroutine = StartCoroutine(DrawIsothermalLine());
    }

    public void StopIsothermalDrawing()
    {
        if (isothermalCoroutine != null)
            StopCoroutine(isothermalCoroutine);
    }

    public void StartAdiabaticCurveDrawing()
    {
        StopAdiabaticCurveDrawing();
        adiabaticCoroutine = StartCoroutine(DrawAdiabaticLine());
    }

    public void StopAdiabaticCurveDrawing()
    {
        if (adiabaticCoroutine != null)
            StopCoroutine(adiabaticCoroutine);
    }
}
