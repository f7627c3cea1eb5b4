/// <summary>
/// Wraps a UISliders control as an input element. Initialize applies the request's label, unit,
/// range and power-input flag, sets the default value without firing listeners, and shows the
/// slider. Bind replaces every value-changed listener with one that passes GetValue, read with the
/// request's HasPowerInput flag, instead of the raw slider value. Initialize must run before
/// GetValue or the bound callback, since both read the stored request.
/// </summary>
public class UISliderElement : IUIElement
{
    private UISliders slider;
    private UIRequestItem request;

    public UISliderElement(UISliders slider)
    {
        this.slider = slider;
    }

    public void Initialize(UIRequestItem request)
    {
        this.request = request;

        slider.SetSliderTexts(request.Label, " " + request.Unit);
        slider.SetSliderMinMaxValueNumType(request.Min, request.Max, false);
        slider.SetPowerInputFieldActiveStatus(request.HasPowerInput);
        SetValue(request.DefaultValue);
        SetActive(true);
    }

    public float GetValue()
    {
        return slider.GetSliderValue(request.HasPowerInput);
    }

    public void SetValue(float value)
    {
        slider.GetSlider().SetValueWithoutNotify(value);
    }

    public void Bind(System.Action<float> callback)
    {
        slider.GetSlider().onValueChanged.RemoveAllListeners();
        slider.GetSlider().onValueChanged.AddListener((v) => callback(GetValue()));
    }

    public void SetActive(bool active)
    {
        if (slider != null)
            slider.gameObject.SetActive(active);
    }
}
