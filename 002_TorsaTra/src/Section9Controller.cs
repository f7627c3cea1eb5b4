/*
 * Drives a car around a circle at constant linear speed and shows its angular displacement as a
 * radius line and a radial fill. Each frame, Update advances the angle by (speed/radius)·dt and
 * redraws the line from the centre to the car. It also sets the fill to the fraction of a turn and
 * raises OnUpdateS with the radius and the wrapped angle. MoveCar raises OnUpdateW with the
 * per-frame angular velocity. OnEnable resets all state, and ResetSimulation reuses it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Section9Controller : MonoBehaviour
{
    [SerializeField] PhysicsCircle circle;
    public GameObject carGO;
    public Transform centerPoint;              // Centro do circulo
    public float moveSpeed = 1f;               // Velocidade do carro em metros por segundo
    private float rotationSpeed = 10f;         // Velocidade da rotacao do carro
    float radius;                              // Raio do circulo
    public Color initialLineColor = Color.blue;           // Raio inicial como linha color azul
    public Color currentLineColor = Color.yellow;         // Raio atual color amarelo
    /// <summary>
    /// Kept in radians and never wrapped. Readers take it modulo 2π.
    /// </summary>
    double angle = 0f;                        // angle = angular displacement
    public volatile bool started = false;
    public GameObject linePrefab;
    GraphLine initialLine;
    GraphLine currentLine;
    public Image circularFillImage;
    GameObject initialLineGO;
    GameObject currentLineGO;
    float currentTime = 0;
    public event Action<double, double> OnUpdateS;
    public event Action<float> OnUpdateW;
    double dTheta;
    double dT;
    double w;
    public Transform linesParent;
    public string angularDisplacementDefinition;
    public string angularVelocityDefinition;

    void OnEnable()
    {
        dTheta = 0;
        dT = 0;
        w = 0;
        currentTime = 0;
        started = false;
        // Read before MoveCar(0), because both the position and the angular rate depend on it. At
        // angle 0 the car sits at centre x plus radius.
        radius = circle.radius;
        angle = 0;
        carGO.transform.localRotation = Quaternion.Euler(0, 0, 0);
        MoveCar(0);
        // The lines are built only once, so repeated enables and ResetSimulation reuse them.
        if (initialLineGO == null)
        {
            initialLineGO = Instantiate(linePrefab);
            initialLineGO.transform.parent = linesParent;
            initialLine = initialLineGO.GetComponent<GraphLine>();
            initialLine.SetColor(initialLineColor);
            UpdateInitLine();
        }
        if (currentLineGO == null)
        {
            currentLineGO = Instantiate(linePrefab);
            currentLineGO.transform.parent = linesParent;
            currentLine = currentLineGO.GetComponent<GraphLine>();
            currentLine.SetColor(currentLineColor);

        }
        UpdateCurrentLine();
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
        // The image side is 200 units per unit of radius, so radius 2 gives 400 by 400.
        circularFillImage.GetComponent<RectTransform>().sizeDelta = new Vector2(100 * radius * 2, 100 * radius * 2);
        circularFillImage.fillAmount = 0;
    }

    void Update()
    {
        if (started)
        {
            MoveCar(Time.deltaTime);
            UpdateCurrentLine();
            UpdateFillCircle();
            // Wraps the angle into one turn, so 7 rad becomes about 0.717.
            var aux = angle % (2 * Mathf.PI);
            OnUpdateS?.Invoke(radius, aux);
        }
    }

    private void UpdateFillCircle()
    {
        double tempFillAmount = angle % (2 * Mathf.PI);
        // Fraction of a full turn, so π gives a half-filled circle.
        tempFillAmount = tempFillAmount / (2 * Mathf.PI);

        circularFillImage.fillAmount = (float)tempFillAmount;
    }

    private void UpdateCurrentLine()
    {
        currentLine.lineRenderer.positionCount = 2;
        currentLine.lineRenderer.SetPosition(0, centerPoint.position);
        currentLine.lineRenderer.SetPosition(1, carGO.transform.position);
    }

    void MoveCar(float dt)
    {
        float initAngle = (float)angle;
        // With speed 1 and radius 2 the rate is 0.5 rad/s, so a 0.02 s frame adds 0.01 rad.
        float w = moveSpeed / radius;
        angle += w * dt;
        // DeltaAngle expects degrees while the angle here is in radians; a dt of zero reports
        // an omega of 0.
        dTheta = Mathf.DeltaAngle(initAngle, (float)angle);
        dT = dt;
        float currentOmega = dT > 0 ? (float)dTheta / (float)dT : 0f; // angular velocity
        OnUpdateW?.Invoke(currentOmega);
        Debug.Log(currentOmega.ToString() + " delta");

        float moveX = centerPoint.position.x + Mathf.Cos((float)angle) * radius;
        float moveZ = centerPoint.position.z + Mathf.Sin((float)angle) * radius;
        Vector3 newPosition = new Vector3(moveX, carGO.transform.position.y, moveZ);

        // Update carGO rotation to face the movement direction
        Vector3 direction = (newPosition - carGO.transform.position).normalized;
        carGO.transform.position = newPosition;
        if (direction != Vector3.zero)
        {
            Quaternion quaternion = Quaternion.LookRotation(direction);
            // The factor is about 0.2 at 0.02 s frames and speed 1, so the car eases toward its
            // heading.
            carGO.transform.rotation = Quaternion.Slerp(carGO.transform.rotation, quaternion, Time.deltaTime * rotationSpeed * moveSpeed);
        }
    }

    internal void SetCircleRadius(float r, float angle)
    {
        radius = r;
        circle.SetRadius(r);

        // Uses the angle parameter, which hides the field, and moves the car only along x.
        float currentMoveX = centerPoint.position.x + Mathf.Cos(angle) * radius;
        Vector3 newPosition = new Vector3(currentMoveX, carGO.transform.position.y, carGO.transform.position.z);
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
        // Takes effect on the next MoveCar call, which derives the angular rate from it.
        moveSpeed = v;
    }

    public void ResetSimulation()
    {
        OnEnable();
    }
}
