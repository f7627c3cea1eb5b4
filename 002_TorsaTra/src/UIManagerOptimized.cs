/*
 * Wires the photon-energy UI. The slider value is shown as text in eV, and three buttons pass a
 * material name to the visualizer and highlight themselves. The fire button launches a pooled
 * photon from the main camera toward the visualizer's valence band, carrying the slider's energy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIManagerOptimized : MonoBehaviour
{
    public EnergyBandVisualizerOptimized visualizer;
    public PhotonPool photonPool;

    public Slider energySlider;
    public TextMeshProUGUI energyValueText;

    public Button metalBtn;
    public Button semiBtn;
    public Button insulatorBtn;

    public Button firePhotonBtn;

    [Header("Button Colors")]
    public Color activeColor = new Color(0.3f, 0.7f, 1f);   // clicked
    public Color inactiveColor = Color.white;              // default

    void Start()
    {
        // Slider UI update
        energySlider.onValueChanged.AddListener(OnEnergySliderChanged);
        // Called once directly so the label shows the starting value, for example 3 as "3.0 eV",
        // before the slider is first moved.
        OnEnergySliderChanged(energySlider.value);

        // Button listeners
        metalBtn.onClick.AddListener(() => OnMaterialButtonClicked("Metal", metalBtn));
        semiBtn.onClick.AddListener(() => OnMaterialButtonClicked("Semiconductor", semiBtn));
        insulatorBtn.onClick.AddListener(() => OnMaterialButtonClicked("Insulator", insulatorBtn));

        // Fire photon button
        firePhotonBtn.onClick.AddListener(FirePhoton);

        // Gives the pool this manager's visualizer, so the pool reports each fired photon's energy
        // to it even when no pooled photon is free.
        if (photonPool != null && visualizer != null)
        {
            photonPool.visualizer = visualizer;
        }

        ResetButtonColors();
    }

    void OnEnergySliderChanged(float v)
    {
        energyValueText.text = v.ToString("0.0") + " eV";
    }

    private void FirePhoton()
    {
        Vector3 from = Camera.main.transform.position;

        // Falls back to the world origin when no valence band is set, though the visualizer itself
        // must be assigned here.
        Vector3 to = visualizer.valenceBand != null ? visualizer.valenceBand.position : Vector3.zero;

        float energy = energySlider.value;

        if (photonPool != null)
            photonPool.SpawnPhoton(from, to, energy);
    }

    /// <summary>
    /// Resetting all three buttons before highlighting leaves exactly one button in activeColor
    /// after any click.
    /// </summary>
    void OnMaterialButtonClicked(string materialType, Button clickedBtn)
    {
        // Update visualizer visuals
        if (visualizer != null)
            visualizer.SetMaterialType(materialType);

        // Reset all buttons to inactive
        ResetButtonColors();

        // Highlight the clicked button
        clickedBtn.image.color = activeColor;
    }

    private void ResetButtonColors()
    {
        metalBtn.image.color = inactiveColor;
        semiBtn.image.color = inactiveColor;
        insulatorBtn.image.color = inactiveColor;
    }


}
