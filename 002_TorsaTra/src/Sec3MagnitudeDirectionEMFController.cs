/*
 * Shows one of two hand-rule visuals and hides the other, chosen by an id, and keeps a definition
 * text for each rule.
 */
using UnityEngine;
using UnityEngine.UI;

public class Sec3MagnitudeDirectionEMFController : MonoBehaviour
{
    public string flemmingHandRuleDef;
    public string maxwellCorkHandRuleDef;

    [SerializeField] private Transform flemming;
    [SerializeField] private Transform maxwell;

    public void SetDirectionCalculationType(int id)
    {
        // Only id 0 selects flemming, and every other id selects maxwell.
        if (id == 0)
        {
            flemming.gameObject.SetActive(true);
            maxwell.gameObject.SetActive(false);
        }
        else
        {
            flemming.gameObject.SetActive(false);
            maxwell.gameObject.SetActive(true);
        }

    }
}
