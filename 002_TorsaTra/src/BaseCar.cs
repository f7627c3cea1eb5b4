/*
 * Runs a one-dimensional car motion demo with constant acceleration. Start connects the simulate,
 * restart and mode-dropdown controls, lets the subclass set up its properties and register its
 * solvers, and then resets the scene. Pressing simulate runs the solver registered for the
 * selected dropdown index, which leaves its results in the shared val_ fields, and starts the
 * clock. Each Update then moves the car, keeps the road under it, spins the wheels and refreshes
 * the graph and labels until the elapsed time reaches val_t.
 */
using System;
using System.Collections.Generic;
using _SSC.Script.Physic.Chapter2Motion;
using _TALTANOR.Script.Physic.Chapter2Motion;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class BaseCar : MonoBehaviour
{
    [Header("--- Core ---")]
    [SerializeField] protected Transform carTransform;
    [SerializeField] protected VelocityGraphUI velocityGraph;
    private ISetableCinemachineCamera _cam;
    [Header("--- Visuals ---")]
    [SerializeField] protected Transform[] carWheels;
    [SerializeField] protected Transform road;
    [SerializeField] protected float wheelRadius = 0.35f;
    [SerializeField] protected float roadSegmentLength = 10f;
    
    [Header("--- UI Common ---")]
    [SerializeField] protected TMP_Dropdown problemMode;
    [SerializeField] protected Button simulateButton;
    [SerializeField] protected Button restartButton;
    [SerializeField] protected TextMeshProUGUI feedbackText;
    [SerializeField] protected TextMeshProUGUI liveStatsText;
    [SerializeField] protected TextMeshProUGUI velocityLiveStatsText;
    [SerializeField] protected GameObject[] equations;

    // --- Physics Solvers ---
    protected Dictionary<int, Action> _solvers = new Dictionary<int, Action>();

    /// <summary>
    /// The motion reads only val_u, val_a and val_t, and graph setup also reads val_v. A solver
    /// must leave its results in these fields. If a mode has no solver, they keep their previous
    /// values.
    /// </summary>
    protected float val_u, val_v, val_a, val_t, val_s, val_m, val_p, val_F;
    protected float currentTime;
    protected bool isSimulating;

    private Vector3 _initialPos;
    private Vector3 _roadInitialPos;
    private bool _hasInitialized;

    // --- Abstract ---
    protected abstract void InitializeProperties();
    protected abstract void RegisterSolvers();
    protected abstract void SetupUIForMode(int mode);
    protected abstract void ResetDefaults();

    // --- Init ---
    protected virtual void OnEnable()
    {
        // Unity calls OnEnable before the first Start. The flag skips this reset until Start has
        // fetched the camera and recorded the start positions that OnReset uses.
        if (_hasInitialized) OnReset();
    }

    protected virtual void Start()
    {
        _cam = GetComponent<ISetableCinemachineCamera>();
        _initialPos = carTransform.position;
        if (road) _roadInitialPos = road.position;

        simulateButton.onClick.AddListener(OnSimulate);
        restartButton.onClick.AddListener(OnReset);
        problemMode.onValueChanged.AddListener(OnModeChanged);

        // Properties are set up before solvers are registered, and both happen before the closing
        // reset, which calls into the subclass through ResetDefaults and SetupUIForMode.
        InitializeProperties();
        RegisterSolvers();
        
        _hasInitialized = true;
        OnReset();
    }

    // --- Simulation ---
    private void OnSimulate()
    {
        print("Simulate clicked");
        
        _cam.SetupCamera(0);
        carTransform.position = _initialPos;
        if (road) road.position = _roadInitialPos;
        
        currentTime = 0;

        // The dropdown index is the dictionary key, so an index with no registered solver
        // simulates with whatever val_ values are already set.
        if (_solvers.ContainsKey(problemMode.value))
        {
            _solvers[problemMode.value].Invoke();
        }

        if (velocityGraph)
        {
            velocityGraph.InitializeGraph(val_u, val_v, val_t);
        }

        isSimulating = true;
    }

    protected virtual void Update()
    {
        if (!isSimulating) return;

        currentTime += Time.deltaTime;
        // Velocity comes from the closed form rather than being accumulated. For example, u = 2, a
        // = 3 and 0.5 s elapsed give 3.5 m/s.
        float currentVel = val_u + (val_a * currentTime);
        _cam.CameraRotateController(currentVel);
        

        if (velocityGraph)
        {
            velocityGraph.UpdateLivePoint(currentTime, currentVel);
        }

        //  Translate ---
        float dist = currentVel * Time.deltaTime;
        carTransform.Translate(dist, 0, 0);

        //  Infinite Road 
        if (road)
        {
            float distX = carTransform.position.x - road.position.x;
            // This moves the road by at most one segment per frame. For example, with the car at x
            // = 25, the road at 10 and a segment length of 10, distX is 15, so the road moves to
            // 20.
            if (distX >= roadSegmentLength) road.position += Vector3.right * roadSegmentLength;
            else if (distX <= -roadSegmentLength) road.position -= Vector3.right * roadSegmentLength;
        }

        //  Roll wheels 
        float wheelSpinAtDeg = (dist / (2 * Mathf.PI * wheelRadius)) * 360f;
        // The spin is distance over circumference times 360. For example, 0.22 m on a 0.35 m
        // radius (about 2.2 m around) is 0.1 turn, or 36°.
        foreach (var wheel in carWheels)
        {
            if (wheel) wheel.Rotate(wheelSpinAtDeg, 0, 0);
        }

        UpdateLiveUI(currentTime, currentVel);

        // End check
        if (currentTime >= val_t)
        {
            // The check runs after this frame's movement, so the run can overshoot val_t by up to
            // one frame. A val_t of zero or less stops it after a single frame.
            isSimulating = false;
        }
    }

    private void OnReset()
    {
        isSimulating = false;
        currentTime = 0;

        _cam.SetupCamera(1);
        // Restore positions
        carTransform.position = _initialPos;
        if (road) road.position = _roadInitialPos;
        
        foreach (var wheel in carWheels)
        {
            if(wheel) wheel.localRotation = Quaternion.identity; // Reset wheel spin
        }

        ResetDefaults();
        // This hides all equations and sets up mode 0 whatever the dropdown shows. If the dropdown
        // held another index, assigning 0 next fires the listener again.
        OnModeChanged(0);
        problemMode.value = 0;
        feedbackText.text = "Result...";
        liveStatsText.SetText("Time t: 0.0s");
        velocityLiveStatsText.SetText("Velocity v: 0.0 m/s");
        
        if(velocityGraph) velocityGraph.InitializeGraph(0, 0, 10);
    }

    protected virtual void UpdateLiveUI(float time, float currentVel)
    {
        // In TextMeshPro's SetText, "{0:1}" prints the value with one decimal place.
        if (liveStatsText) liveStatsText.SetText("Time t: {0:1}s", time);
        if (velocityLiveStatsText) velocityLiveStatsText.SetText("Velocity v: {0:1} m/s", currentVel);
    }

    private void OnModeChanged(int mode)
    {
        if (equations != null)
        {
            foreach(var eq in equations)
                if(eq) eq.SetActive(false);
        }
        
        // All equations are hidden first, so the subclass turns on only the ones for this mode,
        // through ActivateEquation.
        SetupUIForMode(mode);
    }

    protected void ActivateEquation(int index)
    {
        // Out-of-range indices and empty or destroyed slots are ignored.
        if (index >= 0 && index < equations.Length && equations[index])
        {
            equations[index].SetActive(true);
        }
    }
}
