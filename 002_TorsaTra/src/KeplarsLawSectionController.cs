/*
 * Shows one of three law panels at a time and records which is showing in currentLaw; the three
 * law strings are held as fields.
 */
using UnityEngine;

public class KeplarsLawSectionController : MonoBehaviour
{
    public GameObject firstLawGO;
    public GameObject secondLawGO;
    public GameObject thirdLawGO;

    public string firstLaw;
    public string secondLaw;
    public string thirdLaw;

    public Law currentLaw;

    /// <summary>
    /// Empty; enabling the object neither resets currentLaw nor changes any panel.
    /// </summary>
    void OnEnable()
    {
              
    }

    public void ShowFirstLawContents()
    {
        // Asking for the law already recorded returns early, so no panels change and currentLaw
        // stays as it is.
        if(currentLaw == Law.ORBIT)
        {
            return;
        }

        secondLawGO.SetActive(false);
        thirdLawGO.SetActive(false);
        firstLawGO.SetActive(true);
        currentLaw = Law.ORBIT;   
    }

    public void ShowSecondLawContents()
    {
        if (currentLaw == Law.AREA)
        {
            return;
        }

        firstLawGO.SetActive(false);
        thirdLawGO.SetActive(false);
        secondLawGO.SetActive(true);

        currentLaw = Law.AREA;
    }

    public void ShowThirdLawContents()
    {
        if (currentLaw == Law.PERIOD)
        {
            return;
        }

        firstLawGO.SetActive(false);
        secondLawGO.SetActive(false);
        thirdLawGO.SetActive(true);

        currentLaw = Law.PERIOD;
    }
}
