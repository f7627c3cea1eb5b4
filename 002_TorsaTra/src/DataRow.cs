/*
 * Shows one row of a results table: SetRow writes the row number and five readings into its text
 * fields, rounded to two, one or four decimal places.
 */
using TMPro;
using UnityEngine;

public class DataRow : MonoBehaviour
{
    public TMP_Text no;
    public TMP_Text t1;
    public TMP_Text t2;
    public TMP_Text l1;
    public TMP_Text l2;
    public TMP_Text dL;
  
    public void SetRow(int index, float _t1, float _t2, float _l1, float _l2, float _dL)
    {
        no.text = index.ToString();
        t1.text = _t1.ToString("F2");
        t2.text = _t2.ToString("F2");
        l1.text = _l1.ToString("F1");
        l2.text = _l2.ToString("F4");
        dL.text = _dL.ToString("F4");

    }
}
