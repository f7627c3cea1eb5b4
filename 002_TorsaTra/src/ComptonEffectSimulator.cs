/*
 * Runs a repeating Compton scattering demo. A coroutine spawns an electron at the local origin and
 * a wave photon five units to its left, then sets the photon moving along +X after startDelay.
 * Update watches their local distance, and once it falls under 0.5, TriggerCollision hides the
 * incident photon, launches a scattered photon at scatteringAngle in the XY plane and sends the
 * electron recoiling below the X axis. freezeTime seconds later, ResetSimulation destroys
 * everything, picks a new angle and restarts the same coroutine. hasCollided and collisionTime are
 * the shared state that keeps each stage from running twice.
 */
using UnityEngine;
using System.Collections;

public class ComptonEffectSimulator : MonoBehaviour
{

    [Header("Simulation Settings")]
    [Tooltip("Enable/disable the simulation")]
    public bool enableSimulation = true;

    [Tooltip("Time before simulation starts (seconds)")]
    public float startDelay = 2.0f;

    [Tooltip("Time to freeze after collision (seconds)")]
    public float freezeTime = 3.0f;

    [Header("Photon Properties")]
    [Tooltip("Initial photon energy in keV")]
    [Range(10f, 500f)]
    public float initialPhotonEnergy = 100f;

    [Tooltip("Photon speed multiplier")]
    public float photonSpeed = 2f;

    [Tooltip("Photon wavelength visual scale")]
    public float wavelengthScale = 0.5f;

    [Tooltip("Photon amplitude visual scale")]
    public float amplitudeScale = 0.2f;

    [Header("Electron Properties")]
    [Tooltip("Electron rest mass energy in keV")]
    public float electronRestEnergy = 511f;

    [Tooltip("Electron recoil speed multiplier")]
    public float electronRecoilMultiplier = 0.5f;

    [Header("Scattering Properties")]
    [Tooltip("Scattering angle in degrees")]
    [Range(0f, 180f)]
    public float scatteringAngle = 45f;

    [Header("Visual Settings")]
    [Tooltip("Incident photon color")]
    public Color incidentPhotonColor = Color.red;

    [Tooltip("Scattered photon color")]
    public Color scatteredPhotonColor = new Color(1f, 0.5f, 0f);

    [Tooltip("Electron color")]
    public Color electronColor = Color.blue;

    [Tooltip("Show coordinate axes")]
    public bool showAxes = true;

    [Tooltip("Axes length")]
    public float axesLength = 5f;

    [Tooltip("Show scattering angle")]
    public bool showAngle = true;

    [Header("References")]
    [Tooltip("Prefab for the photon wave")]
    public GameObject photonWavePrefab;

    [Tooltip("Prefab for the electron")]
    public GameObject electronPrefab;

    /// <summary>
    /// Assigned to every LineRenderer this script creates; reading lr.material afterwards gives
    /// each renderer its own material instance, so setting a line's color leaves this asset's color
    /// unchanged.
    /// </summary>
    [SerializeField] private Material baseAxisMaterial;

    private GameObject incidentPhoton;
    private GameObject scatteredPhoton;
    private GameObject electron;
    private GameObject axes;
    private GameObject angleIndicator;
    /// <summary>
    /// Set on collision and cleared on reset; while it is true, Update skips the distance check and
    /// instead waits out freezeTime.
    /// </summary>
    private bool hasCollided = false;
    private float collisionTime = 0f;

    void Start()
    {
        StartCoroutine(SetupSimulation());
    }

    /// <summary>
    /// Builds the scene from scratch at Start and again after every reset, so everything it creates
    /// must be destroyed in ResetSimulation first. The electron prefab needs a Renderer on its root
    /// object, or the color line throws.
    /// </summary>
    IEnumerator SetupSimulation()
    {
        // Create axes
        if (showAxes)
        {
            CreateAxes();
        }

        // Create electron
        electron = Instantiate(electronPrefab, transform);
        electron.transform.localPosition = Vector3.zero;
        electron.GetComponent<Renderer>().material.color = electronColor;
        electron.name = "Electron";

        // Create incident photon
        incidentPhoton = Instantiate(photonWavePrefab, transform);
        // Five units left of the electron on the X axis, which SetDirection below sends it along.
        incidentPhoton.transform.localPosition = new Vector3(-5f, 0f, 0f);
        incidentPhoton.name = "Incident Photon";

        // Without a PhotonWaveCompton component, this script never configures the photon or calls
        // StartMovement, so the distance check only fires if the photon reaches the electron some
        // other way.
        PhotonWaveCompton incidentWave = incidentPhoton.GetComponent<PhotonWaveCompton>();
        if (incidentWave != null)
        {
            incidentWave.SetColor(incidentPhotonColor);
            incidentWave.SetDirection(Vector3.right);
            incidentWave.SetSpeed(photonSpeed);
            incidentWave.SetWavelength(wavelengthScale);
            incidentWave.SetAmplitude(amplitudeScale);
        }

        // Wait before simulation starts
        yield return new WaitForSeconds(startDelay);

        // Start photon movement
        if (incidentWave != null)
        {
            incidentWave.StartMovement();
        }
    }

    void Update()
    {
        if (!enableSimulation)
            return;

        // Check for collision
        if (!hasCollided && incidentPhoton != null && electron != null)
        {
            float distance = Vector3.Distance(
                incidentPhoton.transform.localPosition,
                electron.transform.localPosition
            );

            if (distance < 0.5f)
            {
                TriggerCollision();
            }
        }

        // Reset simulation after freeze time
        if (hasCollided && (Time.time - collisionTime) > freezeTime)
        {
            ResetSimulation();
        }
    }

    void TriggerCollision()
    {
        hasCollided = true;
        collisionTime = Time.time;

        // Stop incident photon
        if (incidentPhoton != null)
        {
            incidentPhoton.SetActive(false);
        }

        // Calculate scattered photon properties using Compton equation
        float theta = scatteringAngle * Mathf.Deg2Rad;
        float enegryratio = initialPhotonEnergy / electronRestEnergy;
        // Compton shift in keV: E' = E / (1 + (E / restEnergy)(1 - cos θ)). With the defaults E =
        // 100, restEnergy = 511 and θ = 45°, the ratio is 0.196, 1 - cos θ is 0.293, and E' comes
        // to about 94.6 keV.
        float scatteredEnergy = initialPhotonEnergy / (1 + enegryratio * (1 - Mathf.Cos(theta)));

        // Calculate scattered photon direction
        Vector3 scatteredDirection = new Vector3(
            Mathf.Cos(theta),
            Mathf.Sin(theta),
            0f
        );

        // Create scattered photon
        scatteredPhoton = Instantiate(photonWavePrefab, transform);
        // Starts at the electron and heads along (cos θ, sin θ, 0), that is θ up from the incident
        // +X direction in the XY plane, the same plane the angle arc is drawn in.
        scatteredPhoton.transform.localPosition = Vector3.zero;
        scatteredPhoton.name = "Scattered Photon";

        PhotonWaveCompton scatteredWave = scatteredPhoton.GetComponent<PhotonWaveCompton>();
        if (scatteredWave != null)
        {
            scatteredWave.SetColor(scatteredPhotonColor);
            scatteredWave.SetDirection(scatteredDirection);
            // Speed is unchanged. The wavelength is scaled by E / E' because photon wavelength is
            // inversely proportional to energy: with the defaults, 0.5 × 100 / 94.6 ≈ 0.53.
            scatteredWave.SetSpeed(photonSpeed);
            // Wavelength increases due to Compton shift
            scatteredWave.SetWavelength(wavelengthScale * (initialPhotonEnergy / scatteredEnergy));
            scatteredWave.SetAmplitude(amplitudeScale);
            scatteredWave.StartMovement();
        }

        // Calculate electron recoil
        // Basic momentum calculation (simplified)
        float ke = initialPhotonEnergy / 300000f; // Scale down for visual
        // Both energies share one divisor, so (vex, vey) is the incident momentum along +X minus
        // the scattered photon's momentum, which gives the electron's recoil by conservation. The
        // photon goes toward +y, so the electron takes -y.
        float kse = scatteredEnergy / 300000f;
        float vex = ke - (kse * Mathf.Cos(theta));
        float vey = -kse * Mathf.Sin(theta);
        float ve = electronRestEnergy / 90000000000;

        // Dividing by ve multiplies by 9e10 / 511. Combined with the 300000 divisors, the velocity
        // is (E - E' cos θ, -E' sin θ) × about 587 per keV. For the defaults that is roughly
        // (19400, -39300) before electronRecoilMultiplier halves it.
        Vector3 electronVelocity = new Vector3(vex / ve, vey / ve, 0f);

        // Apply electron velocity
        ComptonElectron compElectron = electron.GetComponent<ComptonElectron>();
        // Without a ComptonElectron component, the electron stays at the origin while the
        // scattered photon still launches.
        if (compElectron != null)
        {
            compElectron.SetVelocity(electronVelocity * electronRecoilMultiplier);
        }

        // Create angle indicator
        if (showAngle)
        {
            CreateAngleIndicator(scatteringAngle);
        }

    }

    /// <summary>
    /// Draws three colored lines from the local origin along +X, +Y and +Z, parented under one
    /// object so that ResetSimulation removes them with a single Destroy.
    /// </summary>
    void CreateAxes()
    {
        axes = new GameObject("Coordinate Axes");
        axes.transform.parent = transform;
        axes.transform.localPosition = Vector3.zero;

        // X-axis (Red)
        GameObject xAxis = CreateLine(Vector3.zero, new Vector3(axesLength, 0, 0), Color.red);
        xAxis.transform.parent = axes.transform;

        // Y-axis (Green)
        GameObject yAxis = CreateLine(Vector3.zero, new Vector3(0, axesLength, 0), Color.green);
        yAxis.transform.parent = axes.transform;

        // Z-axis (Blue)
        GameObject zAxis = CreateLine(Vector3.zero, new Vector3(0, 0, axesLength), Color.blue);
        zAxis.transform.parent = axes.transform;
    }

    /// <summary>
    /// Draws a two-point segment. A newly added LineRenderer already holds two positions, so
    /// SetPosition(0) and SetPosition(1) work without setting positionCount.
    /// </summary>
    GameObject CreateLine(Vector3 start, Vector3 end, Color color)
    {
        GameObject line = new GameObject("Axis");
        LineRenderer lr = line.AddComponent<LineRenderer>();
        lr.material = baseAxisMaterial;
        lr.material.color = color;
        lr.startWidth = 0.05f;
        lr.endWidth = 0.05f;
        lr.SetPosition(0, start);
        lr.SetPosition(1, end);
        lr.useWorldSpace = false;
        return line;
    }

    /// <summary>
    /// Draws a polyline arc of radius 1.5 in the XY plane, from +X up to the scattering angle,
    /// using 20 segments: for 45° each point advances 2.25°, giving 21 points that end on the
    /// scattered photon's direction. Camera.main must exist, or the label's LookAt throws.
    /// </summary>
    void CreateAngleIndicator(float angle)
    {
        angleIndicator = new GameObject("Angle Indicator");
        angleIndicator.transform.parent = transform;
        angleIndicator.transform.localPosition = Vector3.zero;

        // Create arc to show angle
        GameObject arc = new GameObject("Arc");
        arc.transform.parent = angleIndicator.transform;

        LineRenderer lr = arc.AddComponent<LineRenderer>();
        lr.useWorldSpace = false;
        lr.material = baseAxisMaterial;
        lr.material.color = Color.yellow;
        lr.startWidth = 0.03f;
        lr.endWidth = 0.03f;

        int segments = 20;
        float radius = 1.5f;
        lr.positionCount = segments + 1;

        for (int i = 0; i <= segments; i++)
        {
            float currentAngle = (i / (float)segments) * angle * Mathf.Deg2Rad;
            Vector3 pos = new Vector3(
                Mathf.Cos(currentAngle) * radius,
                Mathf.Sin(currentAngle) * radius,
                0f
            );
            lr.SetPosition(i, pos);
        }

        // Create text label
        GameObject textObj = new GameObject("Angle Text");
        textObj.transform.parent = angleIndicator.transform;
        textObj.transform.LookAt(Camera.main.transform);
        textObj.transform.localPosition = new Vector3(0.8f, 0.4f, 0f);
        // The label's world rotation ends as the identity set on the last line, whatever the
        // LookAt before it produced.
        TMPro.TextMeshPro tmp = textObj.AddComponent<TMPro.TextMeshPro>();
        tmp.text = "φ = " + angle.ToString("F1") + "°";
        tmp.fontSize = 2f;
        tmp.color = Color.cyan;
        tmp.alignment = TMPro.TextAlignmentOptions.Center;
        textObj.transform.rotation = Quaternion.Euler(0, 0f, 0f);
    }

    /// <summary>
    /// Stops the electron, then destroys every tracked object; Destroy takes effect at the end of
    /// the frame, while the coroutine restarted below builds the new set right away. The int
    /// overload of Random.Range excludes 181, so the new angle is a whole number from 0 to 180
    /// degrees.
    /// </summary>
    void ResetSimulation()
    {

        // Stop electron movement
        if (electron != null)
        {
            ComptonElectron compElectron = electron.GetComponent<ComptonElectron>();
            if (compElectron != null)
            {
                compElectron.Stop();
            }
        }

        // Destroy photons
        if (incidentPhoton != null)
        {
            Destroy(incidentPhoton);
        }

        if (scatteredPhoton != null)
        {
            Destroy(scatteredPhoton);
        }

        if (electron != null)
        {
            Destroy(electron);
        }

        if (angleIndicator != null)
        {
            Destroy(angleIndicator);
        }

        if (axes != null)
        {
            Destroy(axes);
        }

        // Get new random angle
        scatteringAngle = UnityEngine.Random.Range(0, 181);

        // Reset flags
        hasCollided = false;

        // Restart simulation
        StartCoroutine(SetupSimulation());
    }

    /// <summary>
    /// Inspector context-menu entry that runs the same reset as the timed cycle, starting a fresh
    /// run immediately with a new random angle.
    /// </summary>
    [ContextMenu("StartSim")]
    public void StartSimulation()
    {
        ResetSimulation();
    }

}
