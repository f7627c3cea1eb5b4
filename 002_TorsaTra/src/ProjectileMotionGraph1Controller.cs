/*
 * Runs a scripted projectile flight. InitValues loads the launch values, places the ball and adds
 * the first trajectory point, and SetTMinMax bounds time. StartSimulation then lets Update advance
 * t each frame and publish time, velocity and position through events, until the computed height
 * reaches zero or the ball reports a landing. Reset clears the drawn line and gives the ball's
 * Rigidbody its gravity back.
 */
using System;
using UnityEngine;

public class ProjectileMotionGraph1Controller : ProjectileMotion
{
    public GameObject ballPrefab;
    public Transform origin;
    public volatile bool simulationStarted = false;
    private float tMin;
    private float tMax;
    public float simulationSpeed = 1f;
    public float simulationStep = .1f;
    private LineRenderer lineRenderer;
    private int linePointIndex;
    public bool drawTrajectory = true;
    private ProjectileBall projectileBall;
    public GameObject heightGO;

    public event Action<float> OnVxChange;
    public event Action<float> OnVyChange;
    public event Action<float> OnVChange;
    public event Action<float> OnXChange;
    public event Action<float> OnYChange;
    public event Action<float> OnTChange;
    public event Action<float> OnThetaChange;
    public event Action<float> OnUpdateMaxHeight;

    public float T { get => t; set => t = value; }
    public float AngleInDegrees { get => angleInDegrees; set => angleInDegrees = value; }
    public float V { get => v; set => v = value; }
    public float G { get => g; set => g = value; }
    public float Y { get => y; set => y = value; }

    void OnEnable()
    {
        projectileBall = ballPrefab.GetComponent<ProjectileBall>();
        // A landing, by collision or by height, ends the run here and republishes the peak height;
        // this handler is added again on each enable.
        projectileBall.OnHitTheField += (bool hit) =>
        {
            simulationStarted = false;

            //notify listeners
            if (OnUpdateMaxHeight != null)
                OnUpdateMaxHeight(GetMaximumHeight());
        };

        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.positionCount = 0;
        linePointIndex = 0;
    }

    void Update()
    {
        if (simulationStarted)
        {
            // T moves on by one step each frame and stays within tMin and tMax, which SetTMinMax
            // must set first.
            T = Mathf.Clamp(T + simulationStep * simulationSpeed, tMin, tMax);

            if (OnTChange != null)
                OnTChange(T);
            if (OnVxChange != null)
                OnVxChange(Vx());
            if (OnVyChange != null)
                OnVyChange(Vy());
            // Listeners get the current speed; V keeps the launch speed that Vx, Vy and the
            // positions start from.
            if (OnVChange != null)
                OnVChange(Vxy());
            if (OnXChange != null)
                OnXChange(XPosition());
            if (OnYChange != null)
                OnYChange(YPosition());

            var y = YPosition();
            if (y <= 0)
                simulationStarted = false;
        }
    }

    public void InitValues(float t, float angleInDegrees, float v, float g, float y)
    {
        T = t;
        AngleInDegrees = angleInDegrees;
        V = v;
        G = g;
        Y = y;

        if (OnVxChange != null)
            OnVxChange(Vx());
        if (OnVyChange != null)
            OnVyChange(Vy());
        // This sends the launch speed, which equals Vxy at t = 0.
        if (OnVChange != null)
            OnVChange(V);

        UpdateBallPosition();

        if (OnThetaChange != null)
            OnThetaChange(Theta());
        if (OnUpdateMaxHeight != null)
            OnUpdateMaxHeight(GetMaximumHeight());

        //line
        var minMappedW = Mathf.Lerp(2f, .2f, Mathf.InverseLerp(100f, 0f, V));
        var maxMappedW = Mathf.Lerp(2f, .2f, Mathf.InverseLerp(100f, 0f, V));
        lineRenderer.startWidth = minMappedW;
        lineRenderer.endWidth = maxMappedW;

        // Horizontal tiling runs the other way, from 1 at V 0 to 0.02 at V 100, keeping y as it
        // was.
        lineRenderer.textureScale = new Vector2(Mathf.Lerp(.02f, 1f, Mathf.InverseLerp(100f, 0f, V)), lineRenderer.textureScale.y);
    }

    private void UpdateBallPosition()
    {
        ballPrefab.transform.position = new Vector3(origin.position.x + XPosition(), origin.position.y + YPosition(), origin.position.z);

        if (drawTrajectory)
        {
            // Count and index rise together so each call appends one point; Reset zeroes both so
            // they stay matched.
            lineRenderer.positionCount++;
            lineRenderer.SetPosition(linePointIndex++, ballPrefab.transform.position);
        }
    }

    public void SetTMinMax(float tMin, float tMax)
    {
        this.tMin = tMin;
        this.tMax = tMax;
    }

    public void StartSimulation()
    {
        // With gravity off, the physics engine does not also pull the ball while the script drives
        // t; Reset turns it back on.
        ballPrefab.GetComponent<Rigidbody>().useGravity = false;
        simulationStarted = true;
    }

    public void StopSimulation()
    {
        simulationStarted = false;
    }

    public void Reset()
    {
        // T and the launch values are left as they were; only the line and the ball's gravity are
        // reset.
        ballPrefab.GetComponent<Rigidbody>().useGravity = true;
        simulationStarted = false;

        lineRenderer.positionCount = 0;
        linePointIndex = 0;
    }
}
