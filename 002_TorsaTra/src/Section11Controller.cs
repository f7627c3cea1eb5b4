using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Same circular motion as Section10, plus finite-difference linear and angular acceleration sent
/// every frame.
/// </summary>
public class Section11Controller : MonoBehaviour
{
    [SerializeField]
    private PhysicsCircle circle;  // Circle class reference
    public GameObject carGO;  // Object to move around the circle
    public Transform centerPoint;  // Center point of the circle
    private float radius;  // Radius of the circle
    private double angle;  // Current angle of the object
    public float moveSpeed = 1f;  // Speed at which the object moves
    private float rotationSpeed = 10f;  // Speed at which the object rotates to face its direction of movement
    public volatile bool started;
    public GameObject linePrefab; // Assign a prefab for the line
    private GraphLine initialLine;  // Reference to the initial line object
    private GraphLine currentLine;  // Reference to the current line object
    public Color initialLineColor = Color.blue;  // Color for the initial line
    public Color currentLineColor = Color.yellow;  // Color for the current line
    public Image circularFillImage;
    public event Action<double, double> OnUpdateS;
    public event Action<float> OnUpdateW;
    public event Action<double, double, double> OnUpdateVRW;
    public event Action<double, double, double> OnUpdateA;
    public event Action<double, double, double> OnUpdateAlpha;
    public event Action<double, double, double> OnUpdateARAlpha;

    private GameObject initialLineGO;
    private GameObject currentLineGO;
    private float currentTime;
    private double dTheta;
    private double dT;
    public Transform linesParent;
    private float omega;
    private float omegaPrev;
    /// <summary>
    /// Starts at 1, so the first frame reports a change of speed from 1 and not from zero.
    /// </summary>
    private double msPrev = 1;

    void OnEnable()
    {
        this.dTheta = 0f;
        this.dT = 0f;
        this.currentTime = 0f;

        // Stop the car
        started = false;

        // Get the radius from the circle
        radius = circle.radius;

        // Initialize angle
        angle = 0f;

        // Position the object at the initial angle
        carGO.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
        // With dt zero this step reports omega as 0.
        MoveCar(0);

        // Initialize the lines
        if (this.initialLineGO == null)
        {
            this.initialLineGO = Instantiate(linePrefab);
            this.initialLineGO.transform.parent = linesParent;

            initialLine = this.initialLineGO.GetComponent<GraphLine>();
            initialLine.SetColor(initialLineColor);
            UpdateInitLine();
        }

        if (this.currentLineGO == null)
        {
            this.currentLineGO = Instantiate(linePrefab);
            this.currentLineGO.transform.parent = linesParent;

            currentLine = this.currentLineGO.GetComponent<GraphLine>();
            currentLine.SetColor(currentLineColor);
        }

        // Update the current line position
        UpdateCurrentLine();

        // Initialize the fill image
        UpdateCircularFillImage();
    }

    private void UpdateInitLine()
    {
        initialLine.lineRenderer.positionCount = 2;
        initialLine.lineRenderer.SetPosition(0, centerPoint.position);
        initialLine.lineRenderer.SetPosition(1, new Vector3(radius, centerPoint.position.y, centerPoint.position.z));
    }

    private void UpdateCircularFillImage()
    {
        var rectTransform = circularFillImage.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(100 * radius * 2, 100 * radius * 2);
        circularFillImage.fillAmount = 0f;
    }

    void Update()
    {
        if (started)
        {
            // Move the car along the circumference
            MoveCar(Time.deltaTime);

            // Update current line position
            UpdateCurrentLine();

            // Gradually fill the image based on the rotation
            UpdateFillCircle();

            var _angle = angle % (Math.PI * 2f);
            if (OnUpdateS != null)
                OnUpdateS(radius, _angle);

            var ms = moveSpeed - msPrev;
            // a = Δv / Δt over one frame: a change from 2 to 3 over 0.02 s gives 50. A frame with
            // zero deltaTime divides by zero.
            var a = ms / dT;
            var alphat = omega - omegaPrev;
            // α = Δω / Δt; with constant speed and radius, this stays 0 after the first frame.
            var alpha = alphat / dT;

            if (OnUpdateA != null)
                OnUpdateA(a, ms, dT);
            if (OnUpdateAlpha != null)
                OnUpdateAlpha(alpha, alphat, dT);
            if (OnUpdateARAlpha != null)
                OnUpdateARAlpha(a, radius, alpha);

            // Both previous values are saved after the events are raised, so each frame measures
            // against the frame before it.
            msPrev = moveSpeed;

            omegaPrev = omega;
        }
    }

    private void UpdateFillCircle()
    {
        // Calculate the fill amount based on the current angle
        var currentRotation = angle % (Math.PI * 2f); // Keep rotation within one full turn
        var fillAmount = currentRotation / (Math.PI * 2f);
        circularFillImage.fillAmount = (float)fillAmount;
    }

    private void UpdateCurrentLine()
    {
        currentLine.lineRenderer.positionCount = 2;
        currentLine.lineRenderer.SetPosition(0, centerPoint.position);
        currentLine.lineRenderer.SetPosition(1, carGO.transform.position);
    }

    private void MoveCar(float dt)
    {
        float prevAngle = (float)angle;

        // Calculate the angular velocity based on linear speed and radius
        float angularSpeed = moveSpeed / radius;

        // Increment the angle based on speed and time
        angle += angularSpeed * dt;
        dTheta = Mathf.DeltaAngle(prevAngle, (float)angle);
        dT = dt;

        omega = dT > 0 ? (float)dTheta / (float)dT : 0f;
        if (OnUpdateW != null)
            OnUpdateW(omega);

        // Calculate the new position based on the updated angle
        float x = centerPoint.position.x + Mathf.Cos((float)angle) * radius;
        float z = centerPoint.position.z + Mathf.Sin((float)angle) * radius;
        Vector3 newPosition = new Vector3(x, carGO.transform.position.y, z);

        // Calculate the direction to move
        Vector3 direction = (newPosition - carGO.transform.position).normalized;

        // Move the object
        carGO.transform.position = newPosition;

        // Rotate the object to face its direction of movement
        if (direction != Vector3.zero)
        {
            Quaternion toRotation = Quaternion.LookRotation(direction);
            carGO.transform.rotation = Quaternion.Slerp(carGO.transform.rotation, toRotation, Time.deltaTime * rotationSpeed * moveSpeed);
        }
    }

    internal void SetCircleRadius(float r, float angle)
    {
        radius = r;
        circle.SetRadius(r);

        float x = centerPoint.position.x + Mathf.Cos(angle) * radius;
        Vector3 newPosition = new Vector3(x, carGO.transform.position.y, carGO.transform.position.z);
        carGO.transform.position = newPosition;

        UpdateInitLine();
        UpdateCurrentLine();
        UpdateCircularFillImage();
    }

    internal void StartSimulation()
    {
        started = true;
    }

    internal void StopSimulation()
    {
        started = false;
    }

    internal void SetVelocity(float v)
    {
        moveSpeed = v;
    }

    public void ResetSimulation()
    {
        OnEnable();
    }
}
