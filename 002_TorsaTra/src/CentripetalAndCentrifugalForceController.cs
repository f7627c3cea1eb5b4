using TMPro;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Drives carGO around centerPoint on a circle in the XZ plane. It draws a fixed line from the
/// centre to the start point and a live line from the centre to the car. It fills a circular image
/// with the completed fraction of the current lap and shows m, r, v and ±Fc.
/// </summary>
public class CentripetalAndCentrifugalForceController : MonoBehaviour
{
    [SerializeField] private PhysicsCircle circle;
    public float moveSpeed = 1f; // Speed of the movement
    private float rotationSpeed = 10f; // Speed of rotation
    public GameObject carGO; // Reference to the child object (e.g., a car)
    public Transform centerPoint; // The center around which the child should move

    private float radius; // Distance from the center to the child
    private double angle; // Current angle of the child in radians
    public volatile bool started = false;
    // Line prefab
    public GameObject linePrefab; // Prefab for the initial and current lines
    private GraphLine initialLine; // Initial line
    private GraphLine currentLine; // Current line
    public Color initialLineColor = Color.blue; // Color for the initial line
    public Color currentLineColor = Color.yellow; // Color for the current line
    public Image circularFillImage;
    public event System.Action<double, double> OnUpdateS;
    public event System.Action<double, double> OnUpdateW;
    private GameObject initialLineGO;
    private GameObject currentLineGO;


    private float currentTime = 0;
    private double dTheta = 0;
    private double dT = 0;
    private double w = 0;
    public Transform linesParent;
    public TextMeshProUGUI vText, fcText, _fcText, rText, mText;
    public float m = 1200; // N
    public string centripetalForceDefinition;
    public string centrifugalForceDefinition;
    void OnEnable()
    {
        // ResetSimulation calls OnEnable, so enabling and resetting share one path: stopped, angle
        // 0, car at the start point.
        dTheta = dT = w = currentTime = 0;
        started = false;
        // Radius is read again from circle on every enable and reset.
        radius = circle.radius;
        // Initialize the angle based on the initial position
        angle = 0;
        carGO.transform.localRotation = Quaternion.Euler(0, 0, 0);
        // A zero step places the car at angle 0, that is centre.x + radius on x, without advancing
        // it.
        MoveCar(0);
        // The line objects are created only once, so repeated resets reuse them instead of adding
        // new ones.
        if (!initialLineGO)
        {
            // Create initial line
            initialLineGO = Instantiate(linePrefab);
            initialLineGO.transform.parent = linesParent;
            initialLine = initialLineGO.GetComponent<GraphLine>();
            initialLine.SetColor(initialLineColor);
            UpdateInitLine();
        }
        if (!currentLineGO)
        {
            currentLineGO = Instantiate(linePrefab);
            currentLineGO.transform.parent = linesParent;
            // Create current line
            currentLine = currentLineGO.GetComponent<GraphLine>();
            currentLine.SetColor(currentLineColor);
        }
        UpdateCurrentLine();
        UpdateCircularFillImage();
        UpdateValues();
    }

    private void UpdateValues()
    {
        mText.text = $"m = {m}kg";
        rText.text = $"r = {radius:F2}m";
        vText.text = $"v = {moveSpeed:F2}ms<sup>-1</sup>";
        fcText.text = $"Fc = {GetCentripetalForce():F2}";
        _fcText.text = $"-Fc = {-GetCentripetalForce():F2}";
        // The r label sits halfway between the centre and the car on x and z, and keeps its own
        // height.
        float midX = (centerPoint.position.x + carGO.transform.position.x) / 2;
        float midZ = (centerPoint.position.z + carGO.transform.position.z) / 2;
        rText.transform.position = new Vector3(midX, rText.transform.position.y, midZ);
    }

    private float GetCentripetalForce()
    {
        // Fc = m·v²/r, for example 1200 · 1² / 2 = 600. A radius of 0 gives Infinity, or NaN when
        // v is also 0.
        return m * moveSpeed * moveSpeed / radius;
    }

    private void UpdateInitLine()
    {
        initialLine.lineRenderer.positionCount = 2;
        initialLine.lineRenderer.SetPosition(0, centerPoint.position);
        initialLine.lineRenderer.SetPosition(1, new(radius, centerPoint.position.y, centerPoint.position.z));

    }

    private void UpdateCircularFillImage()
    {
        // This uses 100 UI units per metre of diameter: r = 1.5 gives a 300 × 300 image.
        circularFillImage.GetComponent<RectTransform>().sizeDelta = new(100 * radius * 2, 100 * radius * 2);
        circularFillImage.fillAmount = 0;
    }

    private void Update()
    {
        if (started)
        {
            MoveCar(Time.deltaTime);
            UpdateCurrentLine();
            UpdateFillCircle();
            UpdateValues();
        }
    }

    private void UpdateFillCircle()
    {
        // This is the fraction of the current lap. For angle 7.0: (7.0 − 6.283) / 6.283 ≈ 0.114.
        // The modulo wraps the fill back to 0 each lap while the angle keeps growing.
        double z = (angle % (2 * Mathf.PI)) / (2 * Mathf.PI);
        circularFillImage.fillAmount = ((float)z);
    }

    private void UpdateCurrentLine()
    {
        currentLine.lineRenderer.positionCount = 2;
        currentLine.lineRenderer.SetPosition(0, centerPoint.position);
        currentLine.lineRenderer.SetPosition(1, carGO.transform.position);
    }

    void MoveCar(float dt)
    {
        double previousAngle = angle;
        // Update the angle based on speed and time
        angle += moveSpeed * dt;
        dTheta = angle - previousAngle;
        dT = dt;
        // Calculate the new position of the child based on the angle
        float x = centerPoint.position.x + Mathf.Cos((float)angle) * radius;
        float z = centerPoint.position.z + Mathf.Sin((float)angle) * radius;

        // Set the new position of the child
        Vector3 newPosition = new Vector3(x, carGO.transform.position.y, z); // Keeping the y position the same
        // The old position is captured before it is overwritten, so the direction follows this
        // frame's arc.
        Vector3 previousPosition = carGO.transform.position;

        // Calculate the direction of movement
        Vector3 direction = (newPosition - previousPosition).normalized;

        // Update the child's position
        carGO.transform.position = newPosition;

        // The direction is zero when dt or moveSpeed is 0, as in OnEnable's MoveCar(0). The
        // rotation is skipped then, so LookRotation never gets a zero vector.
        if (direction != Vector3.zero)
        {
            // Calculate the target rotation
            Quaternion targetRotation = Quaternion.LookRotation(direction);

            // Smoothly rotate the object towards the target rotation
            carGO.transform.rotation = Quaternion.Slerp(carGO.transform.rotation, targetRotation, Time.deltaTime * rotationSpeed * moveSpeed);
        }
    }

    /// <summary>
    /// The angle parameter hides the field. Only the car's x is recomputed; its z and the stored
    /// angle are left as they were.
    /// </summary>
    internal void SetCircleRadius(float r, float angle)
    {
        this.radius = r;
        circle.SetRadius(r);
        float x = centerPoint.position.x + Mathf.Cos((float)angle) * radius;
        Vector3 newPosition = new(x, carGO.transform.position.y, carGO.transform.position.z); // Keeping the y position the same
        carGO.transform.position = newPosition;
        UpdateInitLine(); // Update the initial line position
        UpdateCurrentLine(); // Update the current line position
        UpdateCircularFillImage();
    }

    internal void StartSimulation()
    {
        this.started = true;
    }
    internal void StopSimulation()
    {
        this.started = false;
    }
    /// <summary>
    /// The labels only refresh in Update while started, so a new speed shows once the simulation
    /// runs.
    /// </summary>
    internal void SetVelocity(float v)
    {
        moveSpeed = v;
    }

    /// <summary>
    /// This stops the simulation and puts the car back at angle 0 with the radius from circle.
    /// </summary>
    public void ResetSimulation()
    {
        OnEnable();
    }
}
