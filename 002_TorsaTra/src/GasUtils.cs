/*
 * Static conversions between kelvin and Celsius with a 273 offset, and between newtons per square
 * metre and atmospheres at 101300 per atm.
 */
using UnityEngine;

public class GasUtils
{
    public static float KelvinToCelcius(float k)
    {
        return k - 273;
    }

    public static float CelciusToKelvin(float c)
    {
        return c + 273;
    }

    public static float NmToAtm(float nm)
    {
        return (nm / 101300);
    }

    public static float AtmToNm(float atm)
    {
        return (atm * 101300);
    }
}
