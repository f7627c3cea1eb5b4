/*
 * Sets the captions of a graph's title and both axes on five TextMeshPro labels that are assigned
 * in the Inspector.
 */
using TMPro;
using UnityEngine;

public class GraphController : MonoBehaviour
{
    [SerializeField] private TextMeshPro graphTitle;
    [SerializeField] private TextMeshPro yAxisName;
    [SerializeField] private TextMeshPro yAxisdetails;
    [SerializeField] private TextMeshPro xAxisName;
    [SerializeField] private TextMeshPro xAxisdetails;

    /// <summary>
    /// Every argument defaults to null, and a null argument leaves that label's text as it is, so a
    /// call such as SetGraphTexts(xaxisName: "Time") changes one caption only; an empty string is
    /// not null and does overwrite.
    /// </summary>
    public void SetGraphTexts(
        string title = null,
        string yaxisName = null,
        string yaxisDetails = null,
        string xaxisName = null,
        string xaxisDetails = null)
    {
        if(title != null)
        {
            graphTitle.text = title;
        }
        
        if(yaxisName != null)
        {
            yAxisName.text = yaxisName;
        }
        
        if(yaxisDetails != null)
        {
            yAxisdetails.text = yaxisDetails;
        }
        
        if(xaxisName != null)
        {
            xAxisName.text = xaxisName;
        }
        
        if(xaxisDetails != null)
        {
            xAxisdetails.text = xaxisDetails;
        }
    }
}
