using UnityEngine;

/// <summary>
/// Used to hide or show pvt graphs
/// </summary>
public class IdealGasEquationController : MonoBehaviour
{
    [TextArea(5, 10)]
    public string idealGasDefinition;

    /// <summary>
    /// Every object in each array is switched together by the matching Set method below.
    /// </summary>
    public GameObject[] isobars;
    public GameObject[] isotherms;
    public GameObject[] isochors;

    /// <summary>
    /// true shows isobars; false hides isobars
    /// </summary>
    /// <param name="isobar"></param>
    public void SetIsobars(bool isobar)
    {
        if (isobar)
        {
            foreach (var bar in isobars)
            {
                bar.SetActive(true);
            }
        }
        else
        {
            foreach (var bar in isobars)
            {
                bar.SetActive(false);
            }
        }
    }
    /// <summary>
    /// true shows isotherms; false hides isotherms
    /// </summary>
    /// <param name="isotherm"></param>
    public void SetIsotherms(bool isotherm)
    {
        if (isotherm)
        {
            foreach (var bar in isotherms)
            {
                bar.SetActive(true);
            }
        }
        else
        {
            foreach (var bar in isotherms)
            {
                bar.SetActive(false);
            }
        }
    }

    /// <summary>
    /// true shows isochors; false hides isochors
    /// </summary>
    /// <param name="isochor"></param>
    public void SetIsochors(bool isochor)
    {
        if (isochor)
        {
            foreach (var bar in isochors)
            {
                bar.SetActive(true);
            }
        }
        else
        {
            foreach (var bar in isochors)
            {
                bar.SetActive(false);
            }
        }
    }
}
