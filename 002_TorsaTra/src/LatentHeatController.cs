/*
 * Runs the ice–water–steam simulation as a state machine driven by Update. While playing,
 * HeatingLogic or CoolingLogic moves the temperature at a fixed rate outside phase changes, and
 * holds it at 0 °C or 100 °C while phaseProgress runs between 0 and 1. After each step, the text
 * readouts, the graph and the micro-view receive the new values; other components read
 * currentState and phaseProgress directly. Button handlers switch between heating and cooling,
 * restarting the graph, or reset everything to the starting ice.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using PhysicsSim;

public class LatentHeatController : MonoBehaviour
{
    [Header("--- UI References ---")]
    public TextMeshProUGUI txtTemperature;
    public TextMeshProUGUI txtTimer;
    public TextMeshProUGUI txtState;

    [Header("--- Pop-Up UI ---")]
    public GameObject popupPanel;
    public TextMeshProUGUI txtPopupMessage;
    public Button btnClosePopup;

    [Header("--- Controls ---")]
    public Button btnToggleHeater;
    public TextMeshProUGUI txtToggleHeater;
    public Image imgBurner;
    public Image imgFreezer;
    [Tooltip("Button to reset the simulation to the initial state")]
    public Button btnReset;

    [Header("--- External Links ---")]
    public GraphRenderer1 graph;
    public MicroViewManager microView;

    [Header("--- Simulation Parameters ---")]
    public float startTemp = -20f;
    /// <summary>
    /// Temperature in °C. The branch checks below rely on it being clamped to exactly 0 or 100 at
    /// each plateau.
    /// </summary>
    public float currentTemp = -20f;
    public bool isHeating = true;
    public float timeElapsed = 0f;
    public bool isPlaying = false;

    public float tempChangeRate = 10f; // ডিগ্রি Celsius per second
    public float phaseChangeDuration = 8f; // Simulation time for phase change (e.g., 8s to melt)

    public PhaseState currentState;
    /// <summary>
    /// Counts up from 0 while melting or boiling and down from 1 while freezing or condensing, so a
    /// reversal mid-plateau resumes from the same fraction.
    /// </summary>
    public float phaseProgress = 0f; // 0 to 1 representing progress in latent heat

    /// <summary>
    /// Allow one popup per plateau per run; both flags are cleared by toggling and by resetting.
    /// </summary>
    private bool popupShownForMelting = false;
    private bool popupShownForBoiling = false;

    void Start()
    {
        if (btnClosePopup) btnClosePopup.onClick.AddListener(() => { if (popupPanel) popupPanel.SetActive(false); });
        if (btnToggleHeater) btnToggleHeater.onClick.AddListener(ToggleHeaterMode);
        if (btnReset) btnReset.onClick.AddListener(ResetSimulation);

        currentTemp = startTemp;
        currentState = PhaseState.HeatingSolid;

        if (popupPanel) popupPanel.SetActive(false);
        if (imgBurner) imgBurner.gameObject.SetActive(false);
        if (imgFreezer) imgFreezer.gameObject.SetActive(false);

        if (txtToggleHeater) txtToggleHeater.text = "evb©vi Pvjy K‡iv";
        UpdateUI();
    }

    void Update()
    {
        // Paused frames skip the physics and the graph, so time only counts while playing.
        if (!isPlaying) return;

        timeElapsed += Time.deltaTime;

        if (isHeating)
        {
            HeatingLogic();
        }
        else
        {
            CoolingLogic();
        }

        UpdateUI();

        // Update Graph and Micro-view
        if (graph) graph.PlotPoint(timeElapsed, currentTemp);
        if (microView) microView.UpdateMicroView(currentState, phaseProgress);
    }

    public void ToggleHeaterMode()
    {
        // The first press after start or reset turns the burner on; later presses swap modes.
        isHeating = (isPlaying || timeElapsed > 0f) ? !isHeating : true;
        isPlaying = true; // auto play when toggled

        if (imgBurner) imgBurner.gameObject.SetActive(isHeating);
        if (imgFreezer) imgFreezer.gameObject.SetActive(!isHeating);
        if (txtToggleHeater) txtToggleHeater.text = isHeating ? "VvÛv K‡iv" : "Mig K‡iv";

        // Each toggle starts a fresh graph run, with the time axis counting from zero.
        timeElapsed = 0f; // Reset timer for graph
        if (graph) graph.ResetGraph(isHeating);

        popupShownForMelting = false;
        popupShownForBoiling = false;
        if (popupPanel) popupPanel.SetActive(false);
    }

    public void ResetSimulation()
    {
        currentTemp = startTemp;
        timeElapsed = 0f;
        phaseProgress = 0f;
        isHeating = true;
        isPlaying = false;

        popupShownForMelting = false;
        popupShownForBoiling = false;

        currentState = PhaseState.HeatingSolid;

        if (imgBurner) imgBurner.gameObject.SetActive(false);
        if (imgFreezer) imgFreezer.gameObject.SetActive(false);
        if (txtToggleHeater) txtToggleHeater.text = "evb©vi Pvjy K‡iv";

        if (popupPanel) popupPanel.SetActive(false);

        // reset graph first
        if (graph != null)
            graph.Clear();

        // update micro-view immediately to initial state without relying on progress
        if (microView != null)
            microView.UpdateMicroView(currentState, phaseProgress);

        // Called directly because Update returns early while paused.
        UpdateUI();
    }

    private void HeatingLogic()
    {
        // Check Solids
        if (currentTemp < 0f)
        {
            currentState = PhaseState.HeatingSolid;
            currentTemp += tempChangeRate * Time.deltaTime;
            // Clamping to exactly 0 and zeroing progress lets the next frame enter the melting
            // branch, which needs temp ≤ 0 and progress < 1.
            if (currentTemp >= 0f)
            {
                currentTemp = 0f;
                phaseProgress = 0f;
            }
        }
        // Check Melting (0°C)
        else if (currentTemp <= 0f && phaseProgress < 1f)
        {
            currentState = PhaseState.Melting;
            // With phaseChangeDuration 8, progress gains 1/8 per second, so melting holds 0 °C for
            // about 8 s.
            phaseProgress += Time.deltaTime / phaseChangeDuration; // Latent heat stabilizes temp

            // Past 10% progress the popup opens once. ShowPopup sets the flag because currentState
            // is already Melting at this point.
            if (popupShownForMelting == false && phaseProgress > 0.1f)
            {
                ShowPopup("Zvc †Kv_vq hv‡”Q? \n\n evb©vi Pvjy, wKš‘ ZvcgvÎv 0 - wWMÖx †mjwmqvm G †_‡g Av‡Q! g¨vMwbdvqvi w`‡q †`‡Lv - Zvckw³ KYvi MwZ bv evwo‡q ei‡di 'wkKj' (eÛ) fvO‡Q|");
            }

            // Lifting the temperature above 0 hands control to the liquid branch on the next
            // frame.
            if (phaseProgress >= 1f) currentTemp += 0.01f; // tiny bump to exit state
        }
        // Heating Liquid
        else if (currentTemp > 0f && currentTemp < 100f)
        {
            currentState = PhaseState.HeatingLiquid;
            currentTemp += tempChangeRate * Time.deltaTime;
            if (currentTemp >= 100f)
            {
                currentTemp = 100f;
                // Progress is still at or above 1 from melting, so it must be zeroed here or the
                // boiling branch would be skipped.
                phaseProgress = 0f;
            }
        }
        // Check Boiling (100°C)
        else if (currentTemp <= 100f && phaseProgress < 1f)
        {
            currentState = PhaseState.Boiling;
            phaseProgress += Time.deltaTime / phaseChangeDuration;

            if (popupShownForBoiling == false && phaseProgress > 0.1f)
            {
                ShowPopup("myß ev®úxfeb Zvc! \n\nZvcgvÎv 100 wWMÖx †mjwmqvm G AvU‡K Av‡Q| Zvc GLb Zi‡ji †kl eÛ¸‡jv †f‡O KYv¸‡jv‡K gy³ K‡i ev‡®ú cwiYZ Ki‡Q|\n\n");
            }

            if (phaseProgress >= 1f) currentTemp += 0.01f; // tiny bump to exit state
        }
        // Heating Gas
        else if (currentTemp > 100f && currentTemp <= 120f)
        {
            currentState = PhaseState.HeatingGas;
            currentTemp += tempChangeRate * Time.deltaTime;
            if (currentTemp >= 120f)
            {
                currentTemp = 120f;
                // The run stops at 120 °C. With the defaults, heating from -20 °C takes about 2 +
                // 8 + 10 + 8 + 2 = 30 s.
                isPlaying = false;
            }
        }
    }

    private void CoolingLogic()
    {
        // Cooling Gas
        if (currentTemp > 100f)
        {
            currentState = PhaseState.CoolingGas;
            currentTemp -= tempChangeRate * Time.deltaTime;
            // Setting progress to 1 at 100 °C starts condensing from fully vapour, mirroring how
            // heating zeroes it before boiling.
            if (currentTemp <= 100f) { currentTemp = 100f; phaseProgress = 1f; }
        }
        // Condensing (100°C)
        else if (currentTemp >= 100f && phaseProgress > 0f)
        {
            currentState = PhaseState.Condensing;
            phaseProgress -= Time.deltaTime / phaseChangeDuration;
            if (phaseProgress <= 0f) currentTemp -= 0.01f; // bump out
        }
        // Cooling Liquid
        else if (currentTemp < 100f && currentTemp > 0f)
        {
            currentState = PhaseState.CoolingLiquid;
            currentTemp -= tempChangeRate * Time.deltaTime;
            // The same reset to 1 lets freezing start from fully liquid.
            if (currentTemp <= 0f) { currentTemp = 0f; phaseProgress = 1f; }
        }
        // Freezing (0°C)
        else if (currentTemp <= 0f && phaseProgress > 0f)
        {
            currentState = PhaseState.Freezing;
            phaseProgress -= Time.deltaTime / phaseChangeDuration;
            if (phaseProgress <= 0f) currentTemp -= 0.01f; // bump out
        }
        // Cooling Solid
        else if (currentTemp < 0f && currentTemp >= startTemp)
        {
            currentState = PhaseState.CoolingSolid;
            currentTemp -= tempChangeRate * Time.deltaTime;
            // Cooling stops at startTemp, the temperature heating began from.
            if (currentTemp <= startTemp)
            {
                currentTemp = startTemp;
                isPlaying = false;
            }
        }
    }

    private void ShowPopup(string message)
    {
        if (popupPanel) popupPanel.SetActive(true);
        if (txtPopupMessage) txtPopupMessage.text = message;

        // The flags follow currentState, so callers must set the state before showing the popup.
        if (currentState == PhaseState.Melting) popupShownForMelting = true;
        if (currentState == PhaseState.Boiling) popupShownForBoiling = true;
    }

    private void UpdateUI()
    {
        if (txtTemperature) txtTemperature.text = string.Format("{0:F1} °C", currentTemp);
        if (txtTimer) txtTimer.text = string.Format("Time: {0:F1} s", timeElapsed);
        if (txtState) txtState.text = string.Format("State: {0}", currentState);
    }
}
