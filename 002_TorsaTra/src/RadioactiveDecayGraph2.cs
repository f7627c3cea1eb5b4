/*
 * Runs the decay simulation that the user starts, pauses and resets. Each running frame it
 * advances elapsedTime, rebuilds a sliding window of timeScaleRange time points, plots the
 * remaining atoms from RadioactiveDecay on the LineRenderer, raises events with the current
 * counts, and releases decayed nucleon objects back to NucleusGenerator. OnEnable creates the
 * arrays and time labels, and OnDisable destroys the labels. StartSimulation regenerates the
 * nucleus unless it is resuming from a pause, and pausing works by setting Time.timeScale to 0.
 */
using System.Collections.Generic;
using UnityEngine;
using TelriRix.UI;
using TMPro;

[RequireComponent(typeof(LineRenderer))]
public class RadioactiveDecayGraph2 : Formula<ElectricCurrent>
{
    [Header("Rendering Parameters")]

    // How many time points, y value on the graph represents. 
    [SerializeField] int timeScaleRange = 30;

    /// <summary>
    /// Time values, one per plotted point with the oldest first; OnEnable sizes it to
    /// timeScaleRange.
    /// </summary>
    float[] timeScale;                                      // Plotting X Axis Scale
    /// <summary>
    /// Eleven axis values, 0 through 10 tenths of the initial atom count; atomRangeTexts needs at
    /// least as many labels.
    /// </summary>
    int[] atomsScale = new int[11];                         // Plotting Y Axis Scale

    [SerializeField] private float plottingDelay = 0.5f;    // Time delay between plotting points on the graph.
    [SerializeField] float plotNormalizeValueX = 5.0f;      // Normalization along X Axis
    [SerializeField] float plotNormalizeValueY = 100.0f;    // Normalization along Y Axis

    [Header("Graph System States")]

    public bool start; public bool pause; public bool reset;

    private Vector3[] points;                               // Points to be plotted over the graph
    private float elapsedTime;                              // Time elapsed during plotting.

    public RadioactiveDecay radioactiveDecay;

    private List<TMPro.TextMeshPro> gridLabels = new List<TextMeshPro>();
    [SerializeField] NucleusGenerator nucleusGenerator;  

    LineRenderer lineRenderer;                              // Line Renderer for plotting the points.

    [SerializeField] TextMeshPro[] atomRangeTexts;              // Labels for atom Scales.
    [SerializeField] GameObject gridLabelPrefab;

    [SerializeField] float nucleonsScale = 0.2f;

    /// <summary>
    /// Nucleon objects still shown; UpdateAtoms fills it and UpdateAtomsDecay shrinks it as atoms
    /// decay.
    /// </summary>
    private List<GameObject> nucleons;

    public string radioactiveDecayDefinition;
    public string halfLifeDefinition;
    public string avgLifeDefinition;

    public event System.Action<int> OnRemainingAtomsUpdate;
    public event System.Action<int> OnDecayedAtomsUpdate;
    public event System.Action<float> OnElapsedTimeUpdate;
    public event System.Action<int> OnHalfLifeCompleted;
    public event System.Action<float> OnAvgLifeUpdate;

    // A Simple Transform to Fix It's Orientation on the Screen.

    public Transform nucleusAxis;
    
    void OnEnable() {
        StructureOfTheNucleus.SetNucleusAxis(nucleusAxis);

        timeScale = new float[timeScaleRange];
        points = new Vector3[timeScaleRange];

        lineRenderer = GetComponent<LineRenderer>();

        // Initialize 11 Atoms scale, Based on Inital Atoms Provided.
        UpdateAtomRanges(radioactiveDecay.initialAtoms);

        // Initializes the Time Labels on the Grid; 
        InitTimeLabels();
    }


    void InitTimeLabels() {
        for (int i = 0; i < timeScaleRange; i++)
        {
            // Labels are spaced 0.2 units apart to match the x spacing in GeneratePlottingPoints.
            TextMeshPro newLabel = Instantiate(gridLabelPrefab).GetComponent<TextMeshPro>();
            newLabel.gameObject.transform.position = new Vector3(0.2f*i, -0.3f, 0f);
            newLabel.gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
            gridLabels.Add(newLabel);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
        // The order matters. Plotting calls GetRemainingAtoms for each window time, ending with
        // elapsedTime, so the RemainingAtoms value read in UpdateInfo matches the current time.
        // UpdateInfo also refreshes DecayedAtoms before UpdateAtomsDecay reads it.
        if (start) {
            elapsedTime += Time.deltaTime;
            UpdateTimeScale(elapsedTime);
            GeneratePlottingPoints(elapsedTime);
            UpdateTimeLabels();
            DrawGraph();
            UpdateInfo();
            UpdateAtomsDecay();
        }
        
        if (pause) {
            start = false;
            // Freezes Time.deltaTime for all scaled-time code until StartSimulation or OnDisable
            // sets it back to 1.
            Time.timeScale = 0;
        }
    }
    
    int itemsToRemove;
    int previousDecays;
    void UpdateAtomsDecay() {

        List<GameObject> releasedItems = new List<GameObject>();
        // Only the change since the last frame is removed: DecayedAtoms 7 with previousDecays 4
        // releases 3 nucleons and moves previousDecays to 7.
        itemsToRemove = radioactiveDecay.DecayedAtoms - previousDecays;
        previousDecays += itemsToRemove;
       
        int count = 0;
        foreach (GameObject obj in nucleons)
        {
            // Takes the first itemsToRemove entries, so 0 collects nothing. Releasing happens in a
            // second loop because nucleons cannot be changed while it is being enumerated.
            if (count++ == itemsToRemove)
                break;
            releasedItems.Add(obj);
        }

        foreach (GameObject obj in releasedItems)
        {
            nucleusGenerator.ReleaseToPool(obj);
            nucleons.Remove(obj);
        }
    }

    void UpdateInfo() {
        OnRemainingAtomsUpdate?.Invoke(radioactiveDecay.RemainingAtoms);
        OnDecayedAtomsUpdate?.Invoke(radioactiveDecay.GetDecayedAtoms(elapsedTime));
        OnElapsedTimeUpdate?.Invoke(elapsedTime);
        OnHalfLifeCompleted?.Invoke(radioactiveDecay.GetHalfLivesCompleted(elapsedTime));
        OnAvgLifeUpdate?.Invoke(radioactiveDecay.GetAverageLife());
    }

    void UpdateTimeLabels(){
        for (int i = 0; i < timeScaleRange; i++)
            gridLabels[i].text = $"{timeScale[i]:F1}";
    }

    void DrawGraph() {
        lineRenderer.positionCount = points.Length;
        lineRenderer.SetPositions(points);
    }

    void GeneratePlottingPoints(float elapsedTime) {
        // Points are 0.2 units apart in x, and each height is the remaining fraction times 5
        // units, so full height is 5 whatever initialAtoms is.
        for (int i = 0; i < timeScaleRange; i++)
            points[i] = new Vector3(
                0.2f * i, 
                (float)radioactiveDecay.GetRemainingAtoms(timeScale[i]) / radioactiveDecay.initialAtoms * 5,
                0f
            );
    }

    public void UpdateAtomRanges(int initialAtomCount) {
        
        // total atomsScale range should be 10. 11 atoms 

        for (int i = 0; i <= 10; i++)
        {
            // Integer division: with 55 atoms the steps read 0, 5, 11, 16 … 55.
            atomsScale[i] = i * initialAtomCount / 10;
            atomRangeTexts[i].text = $"{atomsScale[i]}";
        }

    }

    public void UpdateTimeScale(float elapsedTime) {

        // The newest point is always elapsedTime, and each earlier one is 0.5 s older, clamped at
        // 0. For example, elapsedTime 2.0 gives … 0, 0.5, 1.0, 1.5, 2.0.
        timeScale[timeScaleRange-1] = elapsedTime;

        for (int i = timeScaleRange-2; i >= 0; i--)
            timeScale[i] = Mathf.Clamp(timeScale[i+1] - 0.5f, 0f, elapsedTime);

    }  

    public void UpdateAtoms(int initialAtomCount) {

        // Splits the count in two, with the odd one going to the second argument: 51 gives 25 and
        // 26.
        int alphaAtoms = (int)Mathf.Floor(initialAtomCount/2.0f);
        nucleusGenerator.DestroyNucleus();
        nucleusGenerator.GenerateNucleus(alphaAtoms, initialAtomCount - alphaAtoms, 5.0f);
        
        // Kept so that UpdateAtomsDecay can release nucleons from it as atoms decay.
        nucleons = nucleusGenerator.GetNucleons();

        foreach (GameObject nucleon in nucleons)
            nucleon.transform.localScale = Vector3.one * nucleonsScale;
    }

    public void PauseSimulation() {
        pause = true;
    }

    public void StartSimulation() {
        // A pending pause means the existing nucleus is resumed rather than regenerated.
        bool resuming = pause;
        pause = false;
        start = true;

        Time.timeScale = 1;

        if (!resuming)
            UpdateAtoms(radioactiveDecay.initialAtoms);
    }

    public void ResetSimulation() {
        start = false;
        pause = false;

        elapsedTime = 0f;
        
        // Zeroing previousDecays lets the next run release nucleons starting from its own first
        // decay count.
        previousDecays = 0;
        itemsToRemove = 0;

        if (nucleons != null)
            lineRenderer.positionCount = 0;
        
        nucleusGenerator.DestroyNucleus();
    }

    // Cleaning up work when object gets disabled
    void OnDisable() {
        // Undoes any pause so scaled time is not left frozen after this object is disabled.
        Time.timeScale = 1;
        foreach (TextMeshPro item in gridLabels)
        {
            if (item != null)
                Destroy(item.gameObject);
        }

        gridLabels.Clear();

        if (nucleons != null) {
            foreach (GameObject nucleon in nucleons)
            {
                nucleon.transform.position = Vector3.zero;
                nucleon.transform.localScale = Vector3.one;
            }
        }
        nucleusGenerator.DestroyNucleus();
    }
}
