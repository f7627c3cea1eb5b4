/*
 * Toggles three optional displays from world-space icon buttons: a speed graph, a kinetic-energy
 * graph and an average-speed area. It also owns a gas-simulation instance for as long as it is
 * enabled. OnEnable creates the instance, subscribes the toggles to the buttons' OnClick events
 * and hides every display; OnDisable unsubscribes and destroys the instance, so the two must stay
 * paired.
 */
using UnityEngine;
using UnityEngine.UI;

public class GasParticlesEnergyController : MonoBehaviour
{
    public GameObject speedGraphGO;
    public GameObject kineticEnergyGraphGO;
    public GameObject averageSpeedAreaGO;

    public bool showSpeedGraph;
    public bool showKineticEnergyGraph;
    public bool showAverageSpeed;

    public WorldIconButton speedGraphShowButton;
    public WorldIconButton kineticEnergyGraphShowButton;
    public WorldIconButton averageSpeedShowButton;

    public Sprite showGraphButtonSprite;
    public Sprite hideGraphButtonSprite;

    public GameObject gasPropertiesPrefab;
    private GameObject gasPropertiesGO;

    void OnEnable()
    {
        gasPropertiesGO = Instantiate(gasPropertiesPrefab);
        speedGraphShowButton.OnClick += ShowHideSpeedGraph;
        kineticEnergyGraphShowButton.OnClick += ShowHideKineticEnergyGraph;
        averageSpeedShowButton.OnClick += ShowHideAverageSpeed;

        ResetGraph();
    }

    void OnDisable()
    {
        // Unsubscribing mirrors OnEnable so repeated activations don't stack handlers on the
        // buttons.
        speedGraphShowButton.OnClick -= ShowHideSpeedGraph;
        kineticEnergyGraphShowButton.OnClick -= ShowHideKineticEnergyGraph;
        averageSpeedShowButton.OnClick -= ShowHideAverageSpeed;

        Destroy(gasPropertiesGO);
    }

    /// <summary>
    /// Each toggle flips its flag and keeps the icon in step: while a display is visible its button
    /// shows the hide sprite, otherwise the show sprite.
    /// </summary>
    private void ShowHideAverageSpeed()
    {
        showAverageSpeed = !showAverageSpeed;
        if (showAverageSpeed)
        {
            averageSpeedShowButton.SetIcon(hideGraphButtonSprite);
            averageSpeedAreaGO.SetActive(true);
        }
        else
        {
            averageSpeedShowButton.SetIcon(showGraphButtonSprite);
            averageSpeedAreaGO.SetActive(false);
        }
    }

    private void ShowHideKineticEnergyGraph()
    {
        showKineticEnergyGraph = !showKineticEnergyGraph;

        if (showKineticEnergyGraph)
        {
            kineticEnergyGraphShowButton.SetIcon(hideGraphButtonSprite);
            kineticEnergyGraphGO.SetActive(true);
        }
        else
        {
            kineticEnergyGraphShowButton.SetIcon(showGraphButtonSprite);
            kineticEnergyGraphGO.SetActive(false);
        }
    }

    private void ShowHideSpeedGraph()
    {
        showSpeedGraph = !showSpeedGraph;

        if (showSpeedGraph)
        {
            speedGraphShowButton.SetIcon(hideGraphButtonSprite);
            speedGraphGO.SetActive(true);
        }
        else
        {
            speedGraphShowButton.SetIcon(showGraphButtonSprite);
            speedGraphGO.SetActive(false);
        }
    }

    /// <summary>
    /// Puts all three displays back to hidden with show icons; OnEnable calls it so every
    /// activation starts from the same state.
    /// </summary>
    public void ResetGraph()
    {
        showSpeedGraph = false;
        speedGraphGO.SetActive(false);
        speedGraphShowButton.SetIcon(showGraphButtonSprite);

        showKineticEnergyGraph = false;
        kineticEnergyGraphGO.SetActive(false);
        kineticEnergyGraphShowButton.SetIcon(showGraphButtonSprite);

        showAverageSpeed = false;
        averageSpeedAreaGO.SetActive(false);
        averageSpeedShowButton.SetIcon(showGraphButtonSprite);
    }
}
