/*
 * Adapts ScientificNotationFormatter.F to IFormatter, so engines get formatting through an object,
 * with the default or an explicit mode and precision.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;


public class ScientificFormatterAdapter : IFormatter
{
    public string Format(float value)
    {
        return ScientificNotationFormatter.F(value);
    }
    public string Format(float value, bool? scientific, int precision)
    {
        return ScientificNotationFormatter.F(value, scientific, precision);
    }
}
