/*
 * Connects the decay graph on the same GameObject to its UI. Graph events write formatted numbers
 * into text fields, and the three sliders write half-life, initial atoms and decay probability
 * into the graph's RadioactiveDecay. Changing a slider while the simulation runs resets the
 * simulation and blanks the readouts, so the run starts over with the new value. OnEnable applies
 * the sliders' current values once so the model matches the UI before any slider moves, and
 * OnDisable removes every subscription that OnEnable added.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RadioactiveDecayUIController : MonoBehaviour
{
    // This radioactive controller is responsible for updation and reset of functional parameters shown on the UI.
    // and not responsible for anything (graph retating, toggling, etc.) concerning the state change.

    RadioactiveDecayGraph2 graph;
    
    // UI Controlled Values.
    [SerializeField] TextMeshProUGUI remainingAtomsText;
    [SerializeField] TextMeshProUGUI decayedAtomsText;
    [SerializeField] TextMeshProUGUI elapsedTimeText;
    [SerializeField] TextMeshProUGUI halfLifeCompletedText;
    [SerializeField] TextMeshProUGUI avgLifeCompletedText;

    // User Controlled Values.
    [SerializeField] Slider halfLifeSlider;
    [SerializeField] Slider initialAtomsSlider;
    [SerializeField] Slider decayProbabilitySlider;

    [SerializeField] TextMeshProUGUI halfLifeSliderValue;
    [SerializeField] TextMeshProUGUI initialAtomsSliderValue;
    [SerializeField] TextMeshProUGUI decayProbabilitySliderValue;

    void OnEnable() {
        // GetComponent means RadioactiveDecayGraph2 must sit on this same GameObject.
        graph = GetComponent<RadioactiveDecayGraph2>();

        graph.OnRemainingAtomsUpdate += UpdateRemainingAtoms;
        graph.OnDecayedAtomsUpdate += UpdateDecayedAtoms;
        graph.OnElapsedTimeUpdate += UpdateElapsedTime;
        graph.OnHalfLifeCompleted += UpdateHalfLifeCompleted;
        graph.OnAvgLifeUpdate += UpdateAvgLife;

        halfLifeSlider.onValueChanged.AddListener(OnHalfLifeValueUpdate);
        initialAtomsSlider.onValueChanged.AddListener(OnInitialAtomsUpdate);
        decayProbabilitySlider.onValueChanged.AddListener(OnDecayProbabilityUpdate);

        // Pushes the sliders' starting values into the model and axis labels without waiting for a
        // change event.
        UpdateHalfLifeValue(halfLifeSlider.value);
        UpdateInitialAtomsValue(initialAtomsSlider.value);
        UpdateDecayProbabilityValue(decayProbabilitySlider.value);

        ResetInfo();
    }

    // Whenever a toggle occurs, clear out all values.
    // Intuition : The graph should begin anew, after a toggle.
    void ResetInfo() {
        remainingAtomsText.text = "";
        decayedAtomsText.text = "";
        elapsedTimeText.text = "";
        halfLifeCompletedText.text = "";
        avgLifeCompletedText.text = "";
    }

    void UpdateDecayProbabilityValue(float value) {
        // The value is written both before and after a possible reset, so the model holds it
        // either way.
        graph.radioactiveDecay.decayProbability = value;
        decayProbabilitySliderValue.text = $"{value:F3}";

        // Only a running simulation is reset; a paused one has start set to false and keeps its
        // state.
        if (graph.start) {
            graph.ResetSimulation();
            ResetInfo();
        }
        graph.radioactiveDecay.decayProbability = value;
    }

    void UpdateInitialAtomsValue(float value) {
        // The cast truncates, so a slider value of 120.9 becomes 120.
        graph.radioactiveDecay.initialAtoms = (int)value;
        initialAtomsSliderValue.text = $"{(int)value}";

        if (graph.start) {
            graph.ResetSimulation();
            ResetInfo();
        }
        // The axis labels follow the new count even when nothing is running.
        graph.UpdateAtomRanges((int)value);
        
    }

    void UpdateHalfLifeValue(float value) {
        graph.radioactiveDecay.halfLifeSeconds = (int)value;
        halfLifeSliderValue.text = $"{(int)value}";

        if (graph.start) {
            graph.ResetSimulation();
            ResetInfo();
        }
        graph.radioactiveDecay.halfLifeSeconds = (int)value;
        
    }

    void OnDecayProbabilityUpdate(float v) {
        UpdateDecayProbabilityValue(v);
    }

    void OnInitialAtomsUpdate(float v) {
        UpdateInitialAtomsValue(v);
    }

    void OnHalfLifeValueUpdate(float v) {
        UpdateHalfLifeValue(v);
    }


    void UpdateAvgLife(float avgLife) {
        // Readouts use fixed formats: average life with two decimals and elapsed time with one.
        avgLifeCompletedText.text = $"{avgLife:F2}";
    }

    void UpdateHalfLifeCompleted(int halfLifeCompleted) {
        halfLifeCompletedText.text = $"{halfLifeCompleted}";
    }

    void UpdateElapsedTime(float elapsedTime) {
        elapsedTimeText.text = $"{elapsedTime:F1}";
    }

    void UpdateDecayedAtoms(int decayedAtoms) {
        decayedAtomsText.text = $"{decayedAtoms}";
    }

    void UpdateRemainingAtoms(int remainingAtoms) {
        remainingAtomsText.text = $"{remainingAtoms}";
    }

    void OnDisable() {
        // Mirrors OnEnable exactly, so re-enabling does not add a second handler to each event or
        // slider.
        graph.OnRemainingAtomsUpdate -= UpdateRemainingAtoms;
        graph.OnDecayedAtomsUpdate -= UpdateDecayedAtoms;
        graph.OnElapsedTimeUpdate -= UpdateElapsedTime;
        graph.OnHalfLifeCompleted -= UpdateHalfLifeCompleted;
        graph.OnAvgLifeUpdate -= UpdateAvgLife;

        halfLifeSlider.onValueChanged.RemoveListener(OnHalfLifeValueUpdate);
        initialAtomsSlider.onValueChanged.RemoveListener(OnInitialAtomsUpdate);
        decayProbabilitySlider.onValueChanged.RemoveListener(OnDecayProbabilityUpdate);
    }
}
