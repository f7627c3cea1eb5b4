/*
 * Holds one element's melting and boiling points, three category strings and its button, and maps
 * a temperature to a state name that other code compares as text.
 */
using UnityEngine;

public class Element : MonoBehaviour
{
    public string group;
    public string specificGroup;
    public string block;
    public float meltingPointCelsius;
    public float boilingPointCelsius;
    public GameObject elementButton;

    public Element(float meltingPointCelsius, float boilingPointCelsius, GameObject elementButton, string group, string specificGroup, string block)
    {
        this.meltingPointCelsius = meltingPointCelsius;
        this.boilingPointCelsius = boilingPointCelsius;
        this.elementButton = elementButton;
        this.group = group;
        this.specificGroup = specificGroup;
        this.block = block;
    }

    /// <summary>
    /// Returns solid below melting, liquid from melting up to but not including boiling, else gas;
    /// with a NaN boiling point the liquid test is false, so 900 against melting 817 gives gas.
    /// </summary>
    public string GetState(float temperatureCelsius)
    {
        if (temperatureCelsius < meltingPointCelsius)
        {
            return "solid";
        }
        else if (temperatureCelsius >= meltingPointCelsius && temperatureCelsius < boilingPointCelsius)
        {
            return "liquid";
        }
        else
        {
            return "gas";
        }
    }
}
