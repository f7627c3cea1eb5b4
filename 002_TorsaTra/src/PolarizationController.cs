using UnityEngine;

/// <summary>
/// Singleton that lays out the polarizers, feeds them to the light wave each frame and turns mouse
/// or touch drags into polarizer angles.
/// </summary>
public class PolarizationController : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later instances destroy their own GameObject, so Instance
    /// never changes after that.
    /// </summary>
    public static PolarizationController Instance { get; private set; }

    [SerializeField] private GameObject polarizerPrefab;
    [SerializeField] private LightWave lightWave;
    [SerializeField] private Transform startPoint;
    [SerializeField] private Transform endPoint;

    [Header("Simulation Settings")]
    [SerializeField] private int numPolarizers = 3;
    [SerializeField] private Polarizer[] polarizers;
    private Polarizer rotatingPolarizer;
    private Camera mainCamera;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        mainCamera = Camera.main;
        SetupPolarizers();
    }

    private void SetupPolarizers()
    {
        // Replaces any array assigned in the Inspector, so only polarizers spawned here are
        // rotated and passed to the wave.
        polarizers = new Polarizer[numPolarizers];
        
        for (int i = 0; i < numPolarizers; i++)
        {
            // Calculate position between start and end points
            float t = (i + 1) * 10f / (numPolarizers + 1);
            Vector3 position = new Vector3(t, 0f, 0f);
            
            GameObject polarizerObj = Instantiate(polarizerPrefab, transform);
            polarizerObj.transform.localPosition = position;
            
            // Unity's null check, not ??, so a prefab that lacks a Polarizer gets one added.
            Polarizer polarizer = polarizerObj.GetComponent<Polarizer>();
            if (polarizer == null)
                polarizer = polarizerObj.AddComponent<Polarizer>();
            polarizers[i] = polarizer;
            
            // Set initial angles: alternating 0° and 90°
            polarizer.Angle = (i % 2 == 0) ? 0f : 90f;
            
            // Ensure each polarizer has a collider for rotation interaction
            if (!polarizerObj.TryGetComponent<Collider2D>(out _))
            {
                polarizerObj.AddComponent<BoxCollider2D>();
            }
        }
    }

    private void Update()
    {
        // Update wave
        if (lightWave != null)
        {
            // Runs before input handling, so the wave shows the angles from the previous frame.
            lightWave.UpdateWave(polarizers);
        }

        // Handle polarizer selection and rotation
        DetectPolarizerSelection();

        // Handle rotation if a polarizer is selected
        if (rotatingPolarizer != null)
        {
            RotatePolarizer();
        }
    }

    private void DetectPolarizerSelection()
    {
        // Check for mouse input
        if (Input.GetMouseButtonDown(0)) // Left mouse button click
        {
            Vector2 mousePos = mainCamera.ScreenToWorldPoint(Input.mousePosition);
            // A zero-direction 2D raycast acts as a point test and returns the collider under the
            // cursor.
            RaycastHit2D hit = Physics2D.Raycast(mousePos, Vector2.zero);

            if (hit.collider != null)
            {
                Polarizer clickedPolarizer = hit.collider.GetComponent<Polarizer>();
                if (clickedPolarizer != null)
                {
                    StartRotatingPolarizer(clickedPolarizer);
                }
            }
        }
        // Also check for touch on mobile
        else if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            
            if (touch.phase == TouchPhase.Began)
            {
                Vector2 touchPos = mainCamera.ScreenToWorldPoint(touch.position);
                RaycastHit2D hit = Physics2D.Raycast(touchPos, Vector2.zero);

                if (hit.collider != null)
                {
                    Polarizer touchedPolarizer = hit.collider.GetComponent<Polarizer>();
                    if (touchedPolarizer != null)
                    {
                        StartRotatingPolarizer(touchedPolarizer);
                    }
                }
            }
        }
    }

    public void UpdateIntensity(float value)
    {
        if (lightWave != null)
        {
            // Update light intensity
            LineRenderer line = lightWave.GetComponent<LineRenderer>();
            Color color = line.material.color;
            // Maps a 0-10 slider to alpha 0-1; a value of 5 gives alpha 0.5.
            color.a = value / 10f; // Convert slider value (0-10) to alpha (0-1)
            line.material.color = color;
        }
    }

    /// <summary>
    /// Sets the Euler Z before the Angle setter, which then overwrites localRotation from its
    /// stored initial rotation. polarizerID must be a valid index into polarizers.
    /// </summary>
    public void RotatePolarizer(int polarizerID, float rotateAngle)
    {
        polarizers[polarizerID].transform.eulerAngles = new Vector3(
            polarizers[polarizerID].transform.eulerAngles.x,
            polarizers[polarizerID].transform.eulerAngles.y,
            rotateAngle);

        polarizers[polarizerID].Angle = rotateAngle;
    }

    public void UpdateWavelength(float value)
    {
        if (lightWave != null)
        {
            lightWave.Wavelength = value;
        }
    }

    public void UpdateAmplitude(float value)
    {
        if (lightWave != null)
        {
            lightWave.Amplitude = value;
        }
    }

    public void StartRotatingPolarizer(Polarizer polarizer)
    {
        rotatingPolarizer = polarizer;
    }

    /// <summary>
    /// Called every frame while a polarizer is selected; the selection ends on the first frame with
    /// no held mouse and no beginning, moving or stationary touch.
    /// </summary>
    private void RotatePolarizer()
    {
        Vector3 mousePosition = Vector3.zero;
        bool hasInput = false;

        // Handle both mouse and touch input
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
            {
                mousePosition = touch.position;
                // Uses the polarizer's screen depth so ScreenToWorldPoint returns a point in its
                // plane rather than at the camera.
                mousePosition.z = mainCamera.WorldToScreenPoint(rotatingPolarizer.transform.position).z;
                mousePosition = mainCamera.ScreenToWorldPoint(mousePosition);
                hasInput = true;
            }
        }
        else if (Input.GetMouseButton(0))
        {
            mousePosition = Input.mousePosition;
            mousePosition.z = mainCamera.WorldToScreenPoint(rotatingPolarizer.transform.position).z;
            mousePosition = mainCamera.ScreenToWorldPoint(mousePosition);
            hasInput = true;
        }

        if (hasInput)
        {
            // Calculate the direction to the mouse from the polarizer's center
            Vector3 direction = mousePosition - rotatingPolarizer.transform.position;

            // Calculate the angle between the polarizer and the mouse direction
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            rotatingPolarizer.Angle = angle;
        }
        else
        {
            rotatingPolarizer = null;
        }
    }
} 
