/*
 * Animates a car moving in a straight line under constant acceleration, with a dropdown choosing
 * which problem is solved. Start hooks up the buttons and dropdown, has the subclass initialize
 * properties and add solvers keyed by dropdown index, then resets. Simulate invokes the chosen
 * solver, which fills the shared val_ fields, and sets isSimulating. From then on Update advances
 * time, moves the car by v·dt, shifts the road, turns the wheels and updates the graph and text,
 * stopping once the time reaches val_t.
 */
using System;
using System.Collections.Generic;
using _TALTANOR.Script.Physic.Chapter2Motion;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using _SSC.Script.Physic.Chapter2Motion;

public abstract class BaseCar1 : MonoBehaviour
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
    /// These are filled by solvers and read by the loop: val_u, val_a and val_t drive the motion,
    /// and val_v is passed to the graph on simulate.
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
        // The first OnEnable comes before Start, when the camera and start positions are not yet
        // cached. The flag limits the reset to later re-enables.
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

        InitializeProperties();
        RegisterSolvers();
        
        _hasInitialized = true;
        // The reset runs last, after subclass setup, so ResetDefaults and SetupUIForMode see
        // initialized properties.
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

        // The key is the dropdown index. With no solver for it, the previous val_ values drive the
        // run.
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
        // For example, u = 0, a = 4 and 1.5 s elapsed give 6 m/s. Because the value is recomputed
        // from the total time, frame rate does not affect it.
        float currentVel = val_u + (val_a * currentTime);
        //Camera Logic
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
            // The road snaps forward or back by one segment whenever the car is a full segment
            // away from it. For example, with the car at x = 12, the road at 0 and a segment of
            // 10, distX is 12, so the road moves to 10.
            if (distX >= roadSegmentLength) road.position += Vector3.right * roadSegmentLength;
            else if (distX <= -roadSegmentLength) road.position -= Vector3.right * roadSegmentLength;
        }

        //  Roll wheels 
        float wheelSpinAtDeg = (dist / (2 * Mathf.PI * wheelRadius)) * 360f;
        // Each wheel turns 360° per circumference travelled. For example, a 0.35 m radius covering
        // 1.1 m turns about 180°.
        foreach (var wheel in carWheels)
        {
            if (wheel) wheel.Rotate(wheelSpinAtDeg, 0, 0);
        }

        UpdateLiveUI(currentTime, currentVel);

        // End check
        if (currentTime >= val_t)
        {
            // Time is checked after moving, so the final frame may pass val_t slightly.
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
        // Mode 0 is set up directly. The dropdown assignment that follows triggers the listener
        // again only when the index actually changes.
        OnModeChanged(0);
        problemMode.value = 0;
        feedbackText.text = "Result...";
        liveStatsText.SetText("Time t: 0.0s");
        velocityLiveStatsText.SetText("Velocity v: 0.0 m/s");
        
        if(velocityGraph) velocityGraph.InitializeGraph(0, 0, 10);
    }

    protected virtual void UpdateLiveUI(float time, float currentVel)
    {
        // "{0:1}" is TextMeshPro's format for one decimal place.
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
        
        // Every equation is hidden before the subclass enables those it needs.
        SetupUIForMode(mode);
    }

    protected void ActivateEquation(int index)
    {
        // Indices outside the array and empty slots do nothing.
        if (index >= 0 && index < equations.Length && equations[index])
        {
            equations[index].SetActive(true);
        }
    }
}
