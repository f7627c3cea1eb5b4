/*
 * Writes the i and r labels as angles rounded to two digits with a degree sign (7.6 shows as 08°),
 * and moves the r label among its siblings.
 */
using UnityEngine;
using TMPro;

public class IRAnglesInfoController : MonoBehaviour
{
    [SerializeField] private TextMeshPro iText;
    [SerializeField] private TextMeshPro rText;

    public void SetAnglesInfo(float iAngle, float rAngle)
    {
        iText.text = "i = " + iAngle.ToString("00") + "°";
        rText.text = "r = " + rAngle.ToString("00") + "°";
    }

    public void SetIRPosition(int index)
    {
        rText.transform.SetSiblingIndex(index);
    }
}
