/*
 * Each frame, turns the pendulum component's reduced g into a height, using its reference g and
 * the radius R in metres.
 */
using TMPro;
using UnityEngine;

public class DeterminationOfHeightOfAMountain : MonoBehaviour
{
    public float R = 6.378e+6f;
    public DeterminationOfGBySimplePendulum determinationOfGBySimplePendulum;
    public TextMeshProUGUI hText;
    public TextMeshProUGUI gText;
    private float h;

    private void Update()
    {
        UpdateResult();
    }

    private void UpdateResult()
    {
        h = GetH();

        hText.text = $"(h) = {h:F2}m";
        gText.text = $"(g') = {determinationOfGBySimplePendulum.currentG:F2}ms<sup>-2</sup>";
    }

    private float GetH()
    {
        // h = (√(g/g′) − 1)·R. For example, g = 9.81 and g′ = 9.80 give about 3250 m, and g′ equal
        // to g gives 0.
        return (Mathf.Sqrt(determinationOfGBySimplePendulum.g / determinationOfGBySimplePendulum.currentG) - 1) * R;
    }
}
