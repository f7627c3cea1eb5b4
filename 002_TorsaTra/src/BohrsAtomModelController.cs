/*
 * Drives the Bohr model's postulate screens. It toggles three panels, turns energy-slider moves
 * into orbit updates on the model, and raises OnEnergyLevelUpdate with the orbit's energy, radius
 * and speed. The transition dropdown picks a start orbit and a target orbit. RunElectronTransition
 * asks the model to jump only when that pair is in the Lyman, Balmer or Paschen set for the
 * target. A finished jump sets the energy slider, which runs OnOrbitUpdate again and moves
 * currentOrbit to the orbit the electron landed on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BohrsAtomModelController : MonoBehaviour
{
    [SerializeField] GameObject firstPostulateCanvas;
    [SerializeField] GameObject secondPostulateCanvas;
    [SerializeField] GameObject thirdPostulateTransitionControl;
    public Slider energyLevelSlider;
    [SerializeField] TextMeshProUGUI energyLevelValue;
    [SerializeField] TextMeshProUGUI orbitLabelValue;
    [SerializeField] BohrsAtomModel bohrsAtomModel;
    public string postulate1;
    public string postulate2;
    public string postulate3;
    [SerializeField] TMP_Dropdown transitionDropdown;
    int currentOrbit;
    int targetOrbit = 1;
    public event Action<int, float, float, float> OnEnergyLevelUpdate;

    private void OnEnable()
    {
        energyLevelSlider.onValueChanged.AddListener(OnOrbitUpdate);
        ShowFirstPostulate();
        transitionDropdown.onValueChanged.AddListener(OnElectronTransition);
    }

    /// <summary>
    /// Maps each dropdown entry to a (current, target) pair: entries 0–2 end at n=1, 3–5 at n=2 and
    /// 6–7 at n=3. Any other index changes nothing.
    /// </summary>
    private void OnElectronTransition(int selection)
    {
        switch (selection) {
            case 0:
                UpdateOrbits(current: 2, target: 1);
                break;
            case 1:
                UpdateOrbits(current: 3, target: 1);
                break;
            case 2:
                UpdateOrbits(current: 4, target: 1);
                break;
            case 3:
                UpdateOrbits(current: 3, target: 2);
                break;
            case 4:
                UpdateOrbits(current: 4, target: 2);
                break;
            case 5:
                UpdateOrbits(current: 5, target: 2);
                break;
            case 6:
                UpdateOrbits(current: 4, target: 3);
                break;
            case 7:
                UpdateOrbits(current: 5, target: 3);
                break;
        }
      
    }

    private void UpdateOrbits(int current, int target)
    {
        // The direct call updates state even when the slider already shows current, because
        // assigning an unchanged value raises no change event.
        OnOrbitUpdate(current);
        targetOrbit = target;
        energyLevelSlider.value = current;
    }

    private void OnDisable()
    {
        energyLevelSlider.onValueChanged.RemoveListener(OnOrbitUpdate);
        transitionDropdown.onValueChanged.RemoveListener(OnElectronTransition);
    }

    public void OnOrbitUpdate(float orbit)
    {
        int n = (int)orbit;
        bohrsAtomModel.UpdateFirstPostulatesInfo(n);
        energyLevelValue.text = string.Format("{0:F2}eV", bohrsAtomModel.GetEnergyLevel(n));
        orbitLabelValue.text = string.Format("n = {0}", bohrsAtomModel.orbit);
        this.currentOrbit = n;
        // Passes the model's raw values; for n=2 the radius is 4·0.53 = 2.12.
        OnEnergyLevelUpdate?.Invoke(n, bohrsAtomModel.GetEnergyLevel(n), bohrsAtomModel.GetRadius(n), bohrsAtomModel.GetSpeed(n));
    }

    public void ShowFirstPostulate()
    {
        secondPostulateCanvas.SetActive(false);
        thirdPostulateTransitionControl.SetActive(false);
        firstPostulateCanvas.SetActive(true);
        OnOrbitUpdate(bohrsAtomModel.orbit);
        // Syncs the model's own n slider so it matches the orbit just shown.
        bohrsAtomModel.nSlider.value = bohrsAtomModel.orbit;
    }

    public void ShowSecondPostulate()
    {
        firstPostulateCanvas.SetActive(false);
        thirdPostulateTransitionControl.SetActive(false);
        secondPostulateCanvas.SetActive(true);
        OnOrbitUpdate(bohrsAtomModel.orbit);
        energyLevelSlider.value = bohrsAtomModel.orbit;
    }
  
    public void ShowThirdPostulate()
    {
        firstPostulateCanvas.SetActive(false);
        // The third postulate keeps the second panel visible and adds the transition control on
        // top of it.
        secondPostulateCanvas.SetActive(true);
        thirdPostulateTransitionControl.gameObject.SetActive(true);
        OnOrbitUpdate(bohrsAtomModel.orbit);
        energyLevelSlider.value = bohrsAtomModel.orbit;
    }


    public void RunElectronTransition()
    {
        // Example: dropdown entry 1 sets current 3 and target 1, so HandleLyman jumps. After
        // landing, currentOrbit is 1, so running this again does nothing until a new pair is
        // chosen.
        if (targetOrbit > 3)
            return;

        switch (targetOrbit)
        {
            case 1:
                HandleLyman();
                break;
            case 2:
                HandleBalmer();
                break;
            case 3:
                HandlePaschen();
                break;
        }
    }

    private void HandlePaschen()
    {
        if (currentOrbit == 4 || currentOrbit == 5)
        {
            JumpElectron();
        }
    }

    private void HandleBalmer()
    {
        if (currentOrbit == 3 || currentOrbit == 4 || currentOrbit == 5)
        {
            JumpElectron();
        }
    }

    private void HandleLyman()
    {
        if (currentOrbit == 2 || currentOrbit == 3 || currentOrbit == 4)
        {
            JumpElectron();
        }
    }
    private void JumpElectron()
    {
        bohrsAtomModel.JumpElectronTo(targetOrbit);
    }

    public void SetAnimationSpeed(float speed)
    {
        bohrsAtomModel.SetAnimationSpeed(speed);
    }
}
