/*
 * Shows one lens property object at a time: every entry of lensesProperty is deactivated, then
 * only the one at lensPropertyID is activated. An id outside the array throws after everything is
 * hidden.
 */
using UnityEngine;

public class Sec11SomeEssentialQuantitiesRelatedtoLensController : MonoBehaviour
{
    public string sidesOfLens;
    public string centerOfCurveture;
    public string radiusofCurvature;
    public string principalAxis;
    public string principalFocus;
    public string firstPrincipalFocus;
    public string secondPrincipalFocus;
    public string aperture;
    public string opticalCenter;
    public string focalLength;

    [SerializeField] private Transform[] lensesProperty;

    public void SetLensesPropertyStatus(int lensPropertyID)
    {
        foreach (Transform lensProperty in lensesProperty)
        {
            lensProperty.gameObject.SetActive(false);
        }

        lensesProperty[lensPropertyID].gameObject.SetActive(true);
    }
}
