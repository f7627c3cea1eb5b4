/*
 * Animates one electron moving from atom A's outermost shell to atom B's, driven by a 0–1 timeline
 * slider. Start spawns each atom's electrons in evenly spaced rings and wires the play and pause
 * buttons. Update advances the slider while playing, then, playing or paused, positions the moving
 * electron from the slider value and refreshes the countdown. Because the slider is read every
 * frame, changing it by hand scrubs the transfer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OxidationReductionSimulation : MonoBehaviour
{
    [Header("Settings")]
    public float simulationDuration = 10f;
    public int transferElectronCount = 1;
    
    [Tooltip("Define radius of each shell. Example: 1.5, 2.5, 3.5")]
    public float[] shellRadiiA = { 1.5f, 2.5f, 3.5f };
    public float[] shellRadiiB = { 1.5f, 2.5f, 3.5f };

    [Tooltip("Electron configuration for Atom A (Sodium = 2,8,1)")]
    public int[] configA = { 2, 8, 1 };
    [Tooltip("Electron configuration for Atom B (Chlorine = 2,8,7)")]
    public int[] configB = { 2, 8, 7 };

    [Header("Prefabs & Parents")]
    public GameObject electronPrefab;
    public Transform nucleusA;
    public Transform nucleusB;

    [Header("UI")]
    public Slider timelineSlider;
    public Button playButton;
    public Button pauseButton;
    public TMP_Text countdownText;

    private List<GameObject> electronsA = new List<GameObject>();
    private List<GameObject> electronsB = new List<GameObject>();

    private bool isPlaying = false;
    private float timeElapsed = 0f;
    private Vector3 transferDir = Vector3.zero;

    void Start()
    {
        SetupElectrons(nucleusA, configA, shellRadiiA, electronsA);
        SetupElectrons(nucleusB, configB, shellRadiiB, electronsB);

        playButton.onClick.AddListener(() => TogglePlay(true));
        pauseButton.onClick.AddListener(() => TogglePlay(false));
        pauseButton.gameObject.SetActive(false);
    }

    void Update()
    {
        if (isPlaying)
        {
            timeElapsed += Time.deltaTime;
            // Elapsed fraction, e.g. 2.5 s of a 10 s run gives 0.25; the slider then serves as the
            // single timeline value.
            timelineSlider.value = Mathf.Clamp01(timeElapsed / simulationDuration);
            if (timelineSlider.value >= 1f)
                TogglePlay(false); // auto stop
        }

        float t = timelineSlider.value;
        UpdateElectronTransfer(t);
        UpdateCountdown();
    }

    void SetupElectrons(Transform nucleus, int[] config, float[] radii, List<GameObject> storage)
    {
        storage.Clear();

        for (int shell = 0; shell < config.Length; shell++)
        {
            int electronCount = config[shell];
            float radius = radii[shell];

            for (int i = 0; i < electronCount; i++)
            {
                // Even spacing in the XY plane: with 8 electrons they sit 2π/8 apart at the shell
                // radius.
                float angle = (2 * Mathf.PI / electronCount) * i;
                Vector3 offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * radius;
                GameObject electron = Instantiate(electronPrefab, nucleus.position + offset, Quaternion.identity, nucleus);
                storage.Add(electron);
            }
        }
    }

    void UpdateElectronTransfer(float t)
    {
        RotateElectrons(electronsA, nucleusA);
        RotateElectrons(electronsB, nucleusB);

        if (electronsA.Count > 0)
        {
            // The last electron spawned for A comes from A's last shell, and it is the one that
            // transfers.
            GameObject transferred = electronsA[electronsA.Count - 1];

            // Once detached, its localPosition is a world position, so the direction is refreshed
            // only while it is parented and then kept for the flight.
            if (transferred.transform.parent != null)
                transferDir = transferred.transform.localPosition.normalized;
            Vector3 startPos = nucleusA.position + transferDir * shellRadiiA[shellRadiiA.Length - 1];
            Vector3 endPos = nucleusB.position + transferDir * shellRadiiB[shellRadiiB.Length - 1];

            // Between the ends the electron is detached and lerped; t = 0.5 puts it halfway
            // between the two outer-shell points.
            if (t > 0f && t < 1f)
            {
                transferred.transform.SetParent(null);
                transferred.transform.position = Vector3.Lerp(startPos, endPos, t);
            }
            else if (t <= 0f)
            {
                // At t ≤ 0 it is reparented to A and snapped to A's outer radius, keeping its
                // direction, so scrubbing back to the start restores it.
                if (transferred.transform.parent != nucleusA)
                    transferred.transform.SetParent(nucleusA);
                transferred.transform.localPosition = transferred.transform.localPosition.normalized * shellRadiiA[shellRadiiA.Length - 1];
            }
            else if (t >= 1f)
            {
                if (transferred.transform.parent != nucleusB)
                    transferred.transform.SetParent(nucleusB);
                transferred.transform.localPosition = transferred.transform.localPosition.normalized * shellRadiiB[shellRadiiB.Length - 1];
            }
        }
    }

    void RotateElectrons(List<GameObject> electrons, Transform nucleus)
    {
        foreach (GameObject e in electrons)
        {
            // Only electrons parented to this nucleus orbit, so the one in flight is not rotated.
            if (e.transform.parent == nucleus)
                e.transform.RotateAround(nucleus.position, Vector3.forward, 50f * Time.deltaTime);
        }
    }

    void TogglePlay(bool play)
    {
        isPlaying = play;
        playButton.gameObject.SetActive(!play);
        pauseButton.gameObject.SetActive(play);

        // Resyncing from the slider on pause lets playback resume from wherever the slider was
        // moved.
        if (!play)
            timeElapsed = timelineSlider.value * simulationDuration;
    }

    void UpdateCountdown()
    {
        // Remaining seconds are rounded up: slider 0.25 of 10 s leaves 7.5, shown as 8s.
        float remaining = (1f - timelineSlider.value) * simulationDuration;
        countdownText.text = Mathf.CeilToInt(remaining) + "s";
    }
}
