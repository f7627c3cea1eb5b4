/*
 * Shows a fixed reading and a background image while the NonContactThermometer sits in its target
 * trigger. It also switches between the model view and the working-principle view. The two public
 * booleans act as Inspector buttons, and Update turns each one into a single call.
 */
using TMPro;
using UnityEngine;

public class NonContactThermometerController : MonoBehaviour
{
    public NonContactThermometer nonContactThermometer;
    public TextMeshProUGUI temperatureResultText;
    public bool workingPrincple;
    public bool reset;

    public GameObject modelViewComeraGO;
    public GameObject workingPrincipleGO;

    public UnityEngine.UI.Image backgroundImage;
    public Sprite backgroundSprite;

    void OnEnable()
    {
        nonContactThermometer.OnMeterInPosition += UpdateTemperature;
    }

    private void UpdateTemperature(bool inPosition)
    {
        // The readings are fixed text, not measured values.
        temperatureResultText.text = inPosition ? "80°" : "20°";
        if(inPosition)
        {
            backgroundImage.gameObject.SetActive(true);
            backgroundImage.sprite = backgroundSprite;
            backgroundImage.preserveAspect = true;
        }
        else
        {
            backgroundImage.gameObject.SetActive(false);
            backgroundImage.sprite = null;
        }
    }

    private void OnDisable()
    {
        nonContactThermometer.OnMeterInPosition -= UpdateTemperature;
    }

	private void Update() {
		if(workingPrincple)
        {
            // Clearing the flag before the call makes each tick of the box run the switch once.
            workingPrincple = false;
            SetWorkingPrinciple();
        }

        if(reset)
        {
            reset = false;
            SetModelViewOnly();
        }
	}

    public void SetWorkingPrinciple()
    {
        // GetComponent returns null when the thermometer object has no DragPositionControl, and
        // this line then throws.
        nonContactThermometer.gameObject.GetComponent<DragPositionControl>().enabled = true;
        modelViewComeraGO.SetActive(false);
        workingPrincipleGO.SetActive(true);
    }

    public void SetModelViewOnly()
    {
        nonContactThermometer.gameObject.GetComponent<DragPositionControl>().enabled = false;
        workingPrincipleGO.SetActive(false);
        modelViewComeraGO.SetActive(true);
    }
}
