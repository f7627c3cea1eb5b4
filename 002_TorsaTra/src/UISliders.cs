using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A labelled slider of a chapter's maths panel (a prefab that UIInteractionController hands out):
/// its title, its unit, its range and, where a quantity spans powers of ten, a power-of-ten field.
/// </summary>
public class UISliders : MonoBehaviour
{
    [SerializeField] private Slider slider;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text unitText;
    [SerializeField] private TMP_InputField powerInputField;

    public Slider GetSlider() => slider;

    public void SetSliderTexts(string title, string unit)
    {
        if (titleText) titleText.text = title;
        if (unitText) unitText.text = unit;
    }

    public void SetSliderMinMaxValueNumType(float min, float max, bool wholeNumbers = false)
    {
        slider.minValue = min;
        slider.maxValue = max;
        slider.wholeNumbers = wholeNumbers;
    }

    public void SetPowerInputFieldActiveStatus(bool active)
    {
        if (powerInputField) powerInputField.gameObject.SetActive(active);
    }

    /// <summary>The slider's value, times ten to the typed power when the power field is used (a blank or unreadable power counts as 0).</summary>
    public float GetSliderValue(bool usePower)
    {
        if (!usePower || !powerInputField || !int.TryParse(powerInputField.text, out int power)) return slider.value;
        return slider.value * Mathf.Pow(10f, power);
    }
}
