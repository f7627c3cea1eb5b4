/*
 * Switches between longitudinal and transverse content groups, keeping the main contents active in
 * both cases, and holds the definition texts.
 */
using UnityEngine;

public class YousngsModulusContentController : MonoBehaviour
{
    public YoungsModulusController youngsModulusController;

    public string definition;
    public string longitudinalDefinition;
    public string transverseDefinition;


    public GameObject mainContentsGO;
    public GameObject longitudinalContentsGO;
    public GameObject transverseContentsGO;

    float a, c;
    float theta;

    public void ShowLongitudinalContent()
    {
        // The other group is hidden before the main and chosen groups are shown, so only one
        // strain view is active.
        transverseContentsGO.SetActive(false);

        mainContentsGO.SetActive(true);

        longitudinalContentsGO.SetActive(true);
    }

    public void ShowTransverseContent()
    {
        longitudinalContentsGO.SetActive(false);

        mainContentsGO.SetActive(true);

        transverseContentsGO.SetActive(true);
    }
}
