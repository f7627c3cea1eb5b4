/*
 * Shows one of three flow objects and labels it from flowTypeText, chosen by the value passed to
 * SetFlow; enabling always starts on the first flow.
 */
using TMPro;
using UnityEngine;

public class FlowOfFluidsController : MonoBehaviour
{
    [SerializeField] string[] flowTypeText;

    public GameObject flow1;
    public GameObject flow2;
    public GameObject flow3;

    [SerializeField] TextMeshPro flowLabel;

    void OnEnable()
    {
       ResetFlows();
    }

    void ResetFlows()
    {
        flow1.SetActive(true);
        flow2.SetActive(false);
        flow3.SetActive(false);
        flowLabel.text = flowTypeText[0];
    }

    /// <summary>
    /// Values below 2000 select flow1 and text 0, values from 2000 up to below 4000 select flow2
    /// and text 1, and 4000 or more select flow3 and text 2; for example 3000 shows flow2.
    /// flowTypeText needs at least three entries.
    /// </summary>
    public void SetFlow(float re)
    {
        if (re < 2000)
        {
            flow2.SetActive(false);
            flow3.SetActive(false);
            flow1.SetActive(true);
            flowLabel.text = flowTypeText[0];
        }
        else if(re<4000)
        {
            flow1.SetActive(false);
            flow3.SetActive(false);
            flow2.SetActive(true);
            flowLabel.text = flowTypeText[1];
        }
        else
        {
            flow1.SetActive(false);
            flow2.SetActive(false);
            flow3.SetActive(true);
            flowLabel.text = flowTypeText[2];
        }
    }
}
