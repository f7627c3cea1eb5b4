/*
 * Switches between the field and intensity panels, showing one and hiding the other, and on
 * disable puts Physics.gravity back to 9.81 downward, the vector GravitationalFieldController
 * changes.
 */
using UnityEngine;

public class GravitationalFieldSectionController : MonoBehaviour
{
    public string gravitationalFieldDefinition;
    public string gravitationalFieldIntensityDefinition;
    public string gravitationalFieldPotentialDefinition;

    public GameObject fieldGO;
    public GameObject intensityGO;

    public void ShowFieldContents()
    {
        intensityGO.SetActive(false);
        fieldGO.SetActive(true);
    }

    public void ShowIntensityContents()
    {
        fieldGO.SetActive(false);
        intensityGO.SetActive(true);
    }

    private void OnDisable()
    {
        Physics.gravity = new Vector3(0f, -9.81f, 0f);
    }
}
