/*
 * Mirrors two toggled booleans A and B into text labels for NOT, AND, OR and both sides of De
 * Morgan's law, and colors each toggle image green when true and red when false. ToggleA and
 * ToggleB flip their flag, refresh every label, then recolor only their own image.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BooleanVisualizer : MonoBehaviour
{
    public TMP_Text AValue;
    public TMP_Text BValue;

    public TMP_Text notB;
    public TMP_Text andAB;
    public TMP_Text orAB;
    public TMP_Text demorgan1;
    public TMP_Text demorgan2;
    public TMP_Text[] notA;

    public Image toggleA;
    public Image toggleB;

    bool A, B;

    public void ToggleA()
    {
        A = !A;
        UpdateUI();
        SetColor(toggleA, A);
    }

    public void ToggleB()
    {
        B = !B;
        UpdateUI();
        SetColor(toggleB, B);
    }

    void UpdateUI()
    {
        AValue.text = A ? "1" : "0";
        BValue.text = B ? "1" : "0";


        foreach (TMP_Text n in notA)
        {
            n.text = !A ? "1" : "0";
        }

        notB.text = !B ? "1" : "0";

        andAB.text = (A && B) ? "1" : "0";
        orAB.text = (A || B) ? "1" : "0";


        // Both sides of De Morgan's law are computed separately so the two labels can show they
        // always match, e.g. A=1, B=0 gives 1 and 1.
        bool deM1 = !(A && B);
        bool deM2 = !A || !B;

        demorgan1.text = deM1 ? "1" : "0";
        demorgan2.text = deM2 ? "1" : "0";

    }

    static void SetColor(Image image, bool value)
    {
        image.color = value ? new Color(0, 1, 0) : new Color(1, 0, 0);
    }
}
