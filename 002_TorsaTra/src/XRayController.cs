using UnityEngine;
using System.Linq;

/// <summary>
/// High-level controller for the X-Ray scene.
///
/// Responsibilities:
/// - Manage high-voltage tube settings (voltage, current) via Inspector.
/// - Control whether green beam (XRayBeam) and yellow electron stream (ElectronBeam) are visible.
/// - Compute attenuation per object via AttenuationCalculator and pass into TestObjectXRay.
/// - Pass final intensity into FluorescentScreen.
///
/// Flow: Tube intensity -> Object (green or red) -> Shield -> Screen (brightness).
/// </summary>
public class XRayController : MonoBehaviour
{
    /// <summary>
    /// Slider range only; this controller never reads tubeVoltage or tubeCurrent in the shown code,
    /// so changing them alters nothing on screen.
    /// </summary>
    [Header("Tube settings (Inspector-adjustable)")]
    [Range(20f, 150f)]
    public float tubeVoltage = 100f;   // kV
    [Range(1f, 50f)]
    public float tubeCurrent = 10f;    // mA

    public TargetMaterial targetMaterial;

    [Header("Shielding settings")]
    public bool shieldingOn = false;
    public ObjectType shieldingMaterialType = ObjectType.Lead;
    [Min(0f)]
    public float shieldingThickness = 1f; // arbitrary units (>= 0)

    [Header("References (can be left empty; auto-find will attempt)")]
    public ParticleSystem electronBeam;      // Yellow beam GameObject's ParticleSystem
    public GameObject xrayCone;              // GreenBeam GameObject (mesh)
    public Transform anodeTransform;         // Origin for ordering objects along beam
    public FluorescentScreen screen;
    public GameObject shieldingSlab;

    [Header("Behavior")]
    public bool autoStart = true;
    private TestObjectXRay[] orderedObjects;
    private bool beamOn = false;

    // Debug timer to avoid spamming logs every frame
    private float debugTimer = 0f;

    /// <summary>
    /// References are resolved before ordering because the beam direction used for sorting comes
    /// from the anode and screen positions.
    /// </summary>
    private void Awake()
    {
        AutoAssignReferences();
        BuildOrderedObjectList();
    }

    private void Start()
    {
        if (autoStart)
            StartBeam();
    }

    private void Update()
    {
        // Space toggles the beam every frame it is pressed, independent of autoStart.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (beamOn) StopBeam();
            else StartBeam();
        }

        // Everything below runs only while the beam is on, so intensities and the screen freeze at
        // their last values when it stops.
        if (!beamOn) return;

        // Ensure visuals are on while beamOn
        if (xrayCone != null) xrayCone.SetActive(true);
        if (electronBeam != null && !electronBeam.isPlaying)
            electronBeam.Play();

        // Shielding visibility
        if (shieldingSlab != null) shieldingSlab.SetActive(shieldingOn);

        // Ensure ordered objects exist
        if (orderedObjects == null || orderedObjects.Length == 0)
        {
            // Rebuilt lazily in case test objects spawn after Awake; if still none, the frame is
            // skipped with a warning each frame.
            BuildOrderedObjectList();
            if (orderedObjects == null || orderedObjects.Length == 0)
            {
                Debug.LogWarning("[XRayController] No TestObject elements found (attach TestObject components to your blocks).");
                return;
            }
        }

        // Delegate intensity computation to AttenuationCalculator
        float finalIntensity;
        // intensities is indexed in step with orderedObjects, so both arrays must keep the same
        // order and length.
        var intensities = AttenuationCalculator.ComputeIncidentIntensities(
            orderedObjects,
            shieldingOn,
            shieldingThickness,
            shieldingMaterialType,
            out finalIntensity
        );

        // Apply visuals
        for (int i = 0; i < orderedObjects.Length; i++)
        {
            var to = orderedObjects[i];
            // Entries can become null if a test object is destroyed after the list was built.
            if (to == null) continue;
            to.UpdateVisual(intensities[i]);
        }

        if (screen != null)
            screen.UpdateBrightness(finalIntensity);

        // Periodic debug (every 0.5s)
        debugTimer -= Time.deltaTime;
        if (debugTimer <= 0f)
        {
            // Reset to 0.5s so the log prints about twice a second; the first frame logs at once
            // because the timer starts at 0.
            debugTimer = 0.5f;
            string dbg = $"[XRay] finalIntensity={finalIntensity:F3}";
            for (int i = 0; i < orderedObjects.Length; i++)
            {
                // Unlike the visual loop, this does not skip null entries.
                dbg += $" | {orderedObjects[i].name}:{intensities[i]:F2}";
            }
            Debug.Log(dbg);
        }
    }

    public void StartBeam()
    {
        beamOn = true;
        if (xrayCone != null) xrayCone.SetActive(true);
        if (electronBeam != null) electronBeam.Play();
    }

    public void StopBeam()
    {
        beamOn = false;
        if (xrayCone != null) xrayCone.SetActive(false);
        if (electronBeam != null) electronBeam.Stop();
    }

    /// <summary>
    /// Name lookups only fill fields left empty in the Inspector; an assigned reference is never
    /// overwritten.
    /// </summary>
    private void AutoAssignReferences()
    {
        // Attempt to find common objects by name; user can drag manually if not found
        if (electronBeam == null)
        {
            var go = GameObject.Find("ElectronBeam");
            if (go != null) electronBeam = go.GetComponent<ParticleSystem>();
        }
        if (xrayCone == null)
        {
            var go2 = GameObject.Find("XRayBeam");
            if (go2 != null) xrayCone = go2; // green cone
        }
        if (anodeTransform == null)
        {
            var go3 = GameObject.Find("AnodeTarget");
            if (go3 != null) anodeTransform = go3.transform;
        }
        if (screen == null)
        {
            screen = FindObjectOfType<FluorescentScreen>();
        }
        if (shieldingSlab == null)
        {
            shieldingSlab = GameObject.Find("ShieldingSlab");
        }
    }

    /// <summary>
    /// Build ordered list of TestObjectXRay based on distance along beam direction from anode.
    /// </summary>
    private void BuildOrderedObjectList()
    {
        var allObjs = FindObjectsOfType<TestObjectXRay>();
        if (allObjs == null || allObjs.Length == 0)
        {
            orderedObjects = new TestObjectXRay[0];
            return;
        }

        // Falls back to this object's position when no anode is found.
        Vector3 origin = anodeTransform != null ? anodeTransform.position : transform.position;
        // Beam direction: from anode to screen if available, otherwise forward.
        Vector3 dir = screen != null ? (screen.transform.position - origin).normalized : Vector3.forward;

        // Sorted by projection onto the beam axis, so the object nearest the anode comes first;
        // ties keep FindObjectsOfType order.
        orderedObjects = allObjs.OrderBy(t => Vector3.Dot(t.transform.position - origin, dir)).ToArray();

        // Assign ordered list to screen for its internal bookkeeping if needed.
        if (screen != null)
            screen.objectsInPath = orderedObjects;
    }
}
