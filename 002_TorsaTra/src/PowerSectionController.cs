/*
 * Shows a live P = Fv reading from the power controller in a label that the toggle shows or hides,
 * and forwards reset requests to it.
 */
using TMPro;
using UnityEngine;

public class PowerSectionController : MonoBehaviour
{
    public PowerController powerController;
    public TextMeshProUGUI pText;

    public string definition;
    public string pvtRelationDefinition;

    public void TogglePFVRelation()
    {
        if (pText.gameObject.activeSelf)
        {
            pText.gameObject.SetActive(false);
        }
        else
        {
            pText.gameObject.SetActive(true);
        }
    }

    private void Update()
    {
        // Written unformatted every frame, even while the label is hidden.
        pText.text = $"P = Fv = {powerController.GetRelationPFV()}";
    }

    public void ResetSimulation()
    {
        powerController.ResetSimulation();
    }
}
