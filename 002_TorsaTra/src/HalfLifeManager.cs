/*
 * Shows radioactive decay on a cloud of atom objects spawned under this transform, which also
 * spins slowly about world up. Start configures the sliders and input fields, spawns the atoms,
 * then draws the first state. Slider and input handlers keep each other in sync, using
 * suppressUIEvents to skip handlers while values are written from code. They all route into
 * TriggerUpdate, which limits slider drags to one update per interval; typed input forces an
 * update. UpdateSimulation computes the remaining fraction 0.5^(t/halfLife), swaps material and
 * scale for each atom by comparing its fixed random threshold against that fraction, and rewrites
 * both text panels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro; // You'll need this for TextMeshPro UI

public class HalfLifeManager : MonoBehaviour
{
    [Header("=== Atom Settings ===")]
    [SerializeField] private int totalAtoms = 900;
    [SerializeField] private float sphereRadius = 9f;
    [SerializeField] private float atomScale = 0.2f;
    [SerializeField] private float decayedScaleMultiplier = 0.4f;
    [SerializeField] private GameObject atomPrefab;

    [Header("=== UI References ===")]
    [SerializeField] private Slider timeSlider;
    [SerializeField] private Slider halfLifeSlider;
    [SerializeField] private TextMeshProUGUI statsText;
    [SerializeField] private TextMeshProUGUI logicText;

    [Header("=== Input Fields ===")]
    [SerializeField] private TMP_InputField timeInputField;
    [SerializeField] private TMP_InputField halfLifeInputField;

    [Header("=== Slider Settings ===")]
    [SerializeField] private float minHalfLife = 0.5f;
    [SerializeField] private float maxHalfLife = 2000f;
    [SerializeField] private float defaultHalfLife = 10f;
    [SerializeField] private float defaultTimeMax = 50f;
    [SerializeField] private float minimumDynamicTimeMax = 20f;

    [Header("=== Rotation Settings ===")]
    [SerializeField] private float rotationSpeed = 5.5f;

    [Header("=== Materials ===")]
    [SerializeField] private Material activeMaterial;
    [SerializeField] private Material decayedMaterial;

    /// <summary>
    /// atoms, atomRenderers and thresholds are parallel lists, so index i refers to the same atom
    /// in all three. They are filled together in SpawnAtoms and cleared together. A renderer entry
    /// is null when the prefab has no Renderer.
    /// </summary>
    private readonly List<Transform> atoms = new List<Transform>();
    private readonly List<Renderer> atomRenderers = new List<Renderer>();
    private readonly List<float> thresholds = new List<float>();

    private const float UpdateInterval = 0.03f;
    /// <summary>
    /// Starting far in the past lets the first throttled update pass immediately.
    /// </summary>
    private float lastUpdateTime = -999f;
    private Vector3 activeScaleVector;
    private Vector3 decayedScaleVector;
    /// <summary>
    /// While true, every UI handler returns at once, so values written from code do not start
    /// another round of handler calls.
    /// </summary>
    private bool suppressUIEvents;

    private void Awake()
    {
        ValidateReferences();

        activeScaleVector = Vector3.one * atomScale;
        decayedScaleVector = Vector3.one * (atomScale * decayedScaleMultiplier);

        // Pre-sizes the lists for totalAtoms so spawning does not reallocate them.
        atoms.Capacity = totalAtoms;
        atomRenderers.Capacity = totalAtoms;
        thresholds.Capacity = totalAtoms;
    }

    private void Start()
    {
        SetupUIElements();
        SpawnAtoms();
        // Forced, so every atom gets its scale and material and the text panels are filled before
        // any input arrives.
        UpdateSimulation(true);
    }

    private void Update()
    {
        transform.Rotate(Vector3.up * (Time.deltaTime * rotationSpeed), Space.World);
    }

    private void ValidateReferences()
    {
        if (atomPrefab == null)
            Debug.LogError("[HalfLifeManager] Atom Prefab is not assigned.", this);

        if (timeSlider == null || halfLifeSlider == null)
            Debug.LogError("[HalfLifeManager] One or more sliders are not assigned.", this);

        if (statsText == null || logicText == null)
            Debug.LogError("[HalfLifeManager] One or more text UI references are not assigned.", this);

        if (timeInputField == null || halfLifeInputField == null)
            Debug.LogError("[HalfLifeManager] One or more input fields are not assigned.", this);

        if (activeMaterial == null || decayedMaterial == null)
            Debug.LogWarning("[HalfLifeManager] One or more materials are not assigned.", this);
    }

    private void SetupUIElements()
    {
        suppressUIEvents = true;

        // Configure Sliders
        halfLifeSlider.minValue = minHalfLife;
        halfLifeSlider.maxValue = maxHalfLife;
        halfLifeSlider.value = defaultHalfLife;

        timeSlider.minValue = 0f;
        timeSlider.maxValue = defaultTimeMax;
        timeSlider.value = 0f;

        // Configure Inputs
        halfLifeInputField.text = halfLifeSlider.value.ToString("F1");
        timeInputField.text = timeSlider.value.ToString("F1");

        suppressUIEvents = false;

        // Register Listeners
        halfLifeSlider.onValueChanged.AddListener(OnHalfLifeSliderChanged);
        timeSlider.onValueChanged.AddListener(OnTimeSliderChanged);
        
        halfLifeInputField.onEndEdit.AddListener(OnHalfLifeInputChanged);
        timeInputField.onEndEdit.AddListener(OnTimeInputChanged);
    }

    private void SpawnAtoms()
    {
        ClearSpawnedAtoms();

        for (int i = 0; i < totalAtoms; i++)
        {
            // Picks a random point inside the sphere of sphereRadius, in this object's local
            // space, so the cloud turns with the object.
            Vector3 localPosition = Random.insideUnitSphere * sphereRadius;

            GameObject atomGo = Instantiate(atomPrefab, transform);
            Transform atomTransform = atomGo.transform;

            atomTransform.localPosition = localPosition;
            atomTransform.localRotation = Quaternion.identity;
            atomTransform.localScale = activeScaleVector;

            Renderer renderer = atomGo.GetComponent<Renderer>();
            if (renderer != null && activeMaterial != null)
            {
                renderer.sharedMaterial = activeMaterial;
            }

            atoms.Add(atomTransform);
            atomRenderers.Add(renderer);
            // Each atom's threshold is drawn once in [0, 1]. Because the remaining fraction only
            // falls as time grows, an atom that has decayed stays decayed at every later time.
            thresholds.Add(Random.value);
        }
    }

    private void ClearSpawnedAtoms()
    {
        // Destroys every child of this object, not only atoms spawned here.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }

        // The lists are emptied right away, so the new atoms line up by index even though Destroy
        // finishes later.
        atoms.Clear();
        atomRenderers.Clear();
        thresholds.Clear();
    }

    // --- UI Event Handlers ---

    private void OnHalfLifeSliderChanged(float value)
    {
        if (suppressUIEvents) return;

        suppressUIEvents = true;
        halfLifeInputField.text = value.ToString("F1"); // Update input box
        
        // Lets the time slider cover five half-lives, with a floor of minimumDynamicTimeMax. For
        // example, a half-life of 10 gives 50, and a half-life of 2 gives the floor of 20.
        timeSlider.maxValue = Mathf.Max(value * 5f, minimumDynamicTimeMax); // Adjust time slider limit

        if (timeSlider.value > timeSlider.maxValue)
        {
            timeSlider.value = timeSlider.maxValue;
        }
        suppressUIEvents = false;

        TriggerUpdate();
    }

    private void OnTimeSliderChanged(float value)
    {
        if (suppressUIEvents) return;

        suppressUIEvents = true;
        timeInputField.text = value.ToString("F1"); // Update input box
        suppressUIEvents = false;

        TriggerUpdate();
    }

    private void OnHalfLifeInputChanged(string text)
    {
        if (suppressUIEvents) return;

        // Text that does not parse as a float puts the slider's value back into the box and
        // changes nothing else.
        if (!float.TryParse(text, out float newValue))
        {
            RefreshHalfLifeInputFromSlider();
            return;
        }

        // Clamp the value using the slider's actual max and min values
        newValue = Mathf.Clamp(newValue, halfLifeSlider.minValue, halfLifeSlider.maxValue);

        // The slider is set while suppressed, so its own handler is skipped. That is why the
        // time-range adjustment is repeated here.
        suppressUIEvents = true;
        halfLifeSlider.value = newValue;
        halfLifeInputField.text = newValue.ToString("F1"); // Update input box with clamped value
        suppressUIEvents = false;
        
        timeSlider.maxValue = Mathf.Max(newValue * 5f, minimumDynamicTimeMax);
        if (timeSlider.value > timeSlider.maxValue)
        {
            timeSlider.value = timeSlider.maxValue;
        }

        // Forced, so a typed value always updates the view even within the throttle interval.
        TriggerUpdate(true);
    }

    private void OnTimeInputChanged(string text)
    {
        if (suppressUIEvents) return;

        if (!float.TryParse(text, out float newValue))
        {
            RefreshTimeInputFromSlider();
            return;
        }

        // Clamp it so the slider handle doesn't break if you type a large time
        newValue = Mathf.Clamp(newValue, timeSlider.minValue, timeSlider.maxValue);

        suppressUIEvents = true;
        timeSlider.value = newValue;
        timeInputField.text = newValue.ToString("F1");
        suppressUIEvents = false;

        TriggerUpdate(true);
    }

    // Helpers to revert text if user enters invalid characters
    private void RefreshHalfLifeInputFromSlider()
    {
        suppressUIEvents = true;
        halfLifeInputField.text = halfLifeSlider.value.ToString("F1");
        suppressUIEvents = false;
    }

    private void RefreshTimeInputFromSlider()
    {
        suppressUIEvents = true;
        timeInputField.text = timeSlider.value.ToString("F1");
        suppressUIEvents = false;
    }

    private void TriggerUpdate(bool force = false)
    {
        // Unforced calls within 0.03 s of the last update are dropped. A slider drag firing every
        // frame at 120 fps updates only about every fourth frame.
        if (!force && Time.time - lastUpdateTime < UpdateInterval)
            return;

        UpdateSimulation(force);
        lastUpdateTime = Time.time;
    }

    private void UpdateSimulation(bool force = false)
    {
        if (halfLifeSlider == null || timeSlider == null) return;

        // The tiny floor keeps a zero half-life from dividing by zero.
        float halfLife = Mathf.Max(halfLifeSlider.value, 0.0001f);
        float time = Mathf.Max(timeSlider.value, 0f);

        float periods = time / halfLife;
        // Example: time 20 with a half-life of 10 gives 2 periods and a fraction of 0.25, so atoms
        // whose threshold is above 0.25 show as decayed. That is about 675 of 900.
        float activeFraction = Mathf.Pow(0.5f, periods);

        float percentRemaining = activeFraction * 100f;

        int activeCounter = 0;

        for (int i = 0; i < atoms.Count; i++)
        {
            bool isDecayed = thresholds[i] > activeFraction;

            Renderer rend = atomRenderers[i];

            if (isDecayed)
            {
                if (rend != null && rend.sharedMaterial != decayedMaterial && decayedMaterial != null)
                {
                    rend.sharedMaterial = decayedMaterial;
                }

                // A forced update rewrites the scale even when it already matches. Otherwise the
                // scale is written only when it differs.
                if (force || atoms[i].localScale != decayedScaleVector)
                {
                    atoms[i].localScale = decayedScaleVector;
                }
            }
            else
            {
                if (rend != null && rend.sharedMaterial != activeMaterial && activeMaterial != null)
                {
                    rend.sharedMaterial = activeMaterial;
                }

                if (force || atoms[i].localScale != activeScaleVector)
                {
                    atoms[i].localScale = activeScaleVector;
                }
                activeCounter++;
            }
        }

        UpdateUI(time, halfLife, periods, activeFraction, percentRemaining, activeCounter);
    }

    private void UpdateUI(float t, float halfLife, float n, float fraction, float percent, int active)
    {
        // The decayed count is derived from totalAtoms rather than atoms.Count, so it matches only
        // while every spawn creates exactly totalAtoms atoms.
        int decayedCounter = totalAtoms - active;

        // Stats text panel
        if (statsText != null)
        {
            statsText.text = "We know,\n\n" +
                             $"Total atoms (N₀): <b>{totalAtoms}</b>\n" +
                             $"<color=#00D4FF>Active atoms (N): {active}</color>\n" +
                             $"<color=#E94560>Decayed atoms: {decayedCounter}</color>";
        }

        // Formula calculation panel
        if (logicText != null)
        {
            logicText.text = $"<color=#00FF88>n = {t:F2} / {halfLife:F2}\n= <b>{n:F2}</b> (number of half-lives)</color>\n\n" +
                             $"Remaining = N₀ × (1/2)<sup>{n:F2}</sup>\n" +
                             $"= <b>{fraction:F4}</b> fraction or <b>{percent:F2}%</b>";
        }
    }

    // --- Extra Methods for Buttons (e.g., a big "Reset" or "Shuffle" button) ---

    public void ResetSimulation()
    {
        if (timeSlider == null) return;
        
        suppressUIEvents = true;
        // Written while suppressed, so the time handler is skipped and the input box is set
        // directly just below.
        timeSlider.value = 0f;
        if(timeInputField != null) timeInputField.text = "0.0";
        suppressUIEvents = false;

        // At time 0 the fraction is 1 and no threshold exceeds it, so every atom shows as active
        // again.
        UpdateSimulation(true);
    }

    public void RespawnAtoms()
    {
        // Respawning draws new positions and thresholds, so the same time and half-life show a
        // different set of decayed atoms.
        SpawnAtoms();
        UpdateSimulation(true);
    }

    private void OnDestroy()
    {
        // Removes each listener added in SetupUIElements, skipping any reference that is
        // unassigned.
        if (halfLifeSlider != null)
            halfLifeSlider.onValueChanged.RemoveListener(OnHalfLifeSliderChanged);

        if (timeSlider != null)
            timeSlider.onValueChanged.RemoveListener(OnTimeSliderChanged);

        if (halfLifeInputField != null)
            halfLifeInputField.onEndEdit.RemoveListener(OnHalfLifeInputChanged);

        if (timeInputField != null)
            timeInputField.onEndEdit.RemoveListener(OnTimeInputChanged);
    }
}
