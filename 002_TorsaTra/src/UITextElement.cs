/// <summary>
/// Wraps a UITMPTextGUIs for output text; SetActive skips a null text, but SetText does not check
/// for null.
/// </summary>
public class UITextElement
{
    private UITMPTextGUIs text;

    public UITextElement(UITMPTextGUIs text)
    {
        this.text = text;
    }

    public void SetText(string value)
    {
        text.SetTexts(value);
    }

    public void SetActive(bool active)
    {
        if (text != null)
            text.gameObject.SetActive(active);
    }
}
