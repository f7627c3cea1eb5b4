/*
 * Shows the energy, radius and speed sent by the sibling BohrsAtomModelController's update event.
 * Moves of the animation-speed slider are forwarded to that controller.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(BohrsAtomModelController))]
public class EnergyLevelsController : MonoBehaviour
{
    BohrsAtomModelController controller;
    [SerializeField] Slider animationSpeedSlider;
    [SerializeField] TextMeshProUGUI energyLevelValue;
    [SerializeField] TextMeshProUGUI radiusValue;
    [SerializeField] TextMeshProUGUI velocityValue;

    private void OnEnable()
    {
        // RequireComponent guarantees the controller is on this object, and it is fetched here
        // because the subscription below needs it.
        controller = GetComponent<BohrsAtomModelController>();
        controller.OnEnergyLevelUpdate += UpdateEnergyLevelsInfo;
        animationSpeedSlider.onValueChanged.AddListener(OnUpdateAnimationSpeed);
    }

    private void OnUpdateAnimationSpeed(float v)
    {
        controller.SetAnimationSpeed(v);
    }

    private void UpdateEnergyLevelsInfo(int n, float e, float r, float s)
    {
        energyLevelValue.text = string.Format("{0:F2}", e);
        radiusValue.text = string.Format("{0:F2}", r);
        // Speed uses scientific notation, so 21.85 shows as 2.19E+001; energy and radius keep two
        // decimals.
        velocityValue.text = string.Format("{0:E2}", s);
    }

    private void OnDisable()
    {
        controller.OnEnergyLevelUpdate -= UpdateEnergyLevelsInfo;
    }
}
