using System.Collections.Generic;

public class UIRequestItem
{
    public string Id;              // optional (hidden, not in UI)
    public UIRequestType Type;     // Slider, Input, Dropdown...
    public string Label;           // displayed name
    public string Unit;            // V, m, C, etc.
    public float Min;
    public float Max;
    public float DefaultValue;
    public bool HasPowerInput;
    public bool AllowInputOverride;

    public bool IsScientific;
    public object addData;  // float for input field
}
public class FormulaUIRequest
{
    public List<UIRequestItem> Inputs = new List<UIRequestItem>();
    /// <summary>
    /// Two outputs by default: calculation text then result text.
    /// </summary>
    public int OutputTextCount = 2;
}
