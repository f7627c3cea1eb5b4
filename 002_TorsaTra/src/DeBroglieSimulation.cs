/*
 * Builds a nucleus sphere and two line renderers under this object, then draws a standing wave
 * with quantumNumber crests either around a circle or unrolled onto a straight line. The radius
 * grows as baseRadius times n squared, so the default base of 2 gives radii 2, 8, 18, 32 and 50
 * for n = 1 to 5. CreateAtomComponents must run before UpdateOrbital, because UpdateOrbital writes
 * into both renderers. After Start the drawing is rebuilt every frame and after each public
 * setter: Space switches views, and the arrow keys step n between 1 and 5.
 */
using UnityEngine;

public class DeBroglieSimulation : MonoBehaviour
{
    [Header("Orbital Parameters")]
    public int quantumNumber = 1;
    public float baseRadius = 2f;        // Base orbital radius
    public float waveAmplitude = 0.3f;   // Wave amplitude
    public int orbitalSegments = 200;    // Number of segments to draw the orbital

    [Header("Visual Settings")]
    public Color nucleusColor = Color.red;
    public Color orbitalColor = Color.blue;

    private GameObject nucleus;
    private LineRenderer circularOrbital;
    private LineRenderer unfoldedOrbital;
    public bool showUnfolded = false;

    void Start()
    {
        CreateAtomComponents();
        UpdateOrbital();
    }

    // Create the nucleus and orbitals
    private void CreateAtomComponents()
    {
        // Create the nucleus (Sphere)
        nucleus = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        nucleus.name = "Nucleus";
        // Parenting with a zero local position keeps the nucleus at this object's origin, where
        // both orbitals are centred.
        nucleus.transform.parent = transform;
        nucleus.transform.localPosition = Vector3.zero;
        nucleus.transform.localScale = Vector3.one * 0.5f;
        nucleus.GetComponent<Renderer>().material.color = nucleusColor;

        // Create the circular orbital (LineRenderer)
        GameObject circularOrbitalObj = new GameObject("CircularOrbital");
        circularOrbitalObj.transform.parent = transform;
        circularOrbital = circularOrbitalObj.AddComponent<LineRenderer>();
        // Closing the loop joins the last point back to the first, since theta stops one segment
        // short of 2π.
        circularOrbital.loop = true;
        circularOrbital.useWorldSpace = false;
        circularOrbital.startWidth = 0.05f;
        circularOrbital.endWidth = 0.05f;
        circularOrbital.material = new Material(Shader.Find("Standard"));
        circularOrbital.material.color = orbitalColor;

        // Create the unfolded orbital (LineRenderer)
        GameObject unfoldedOrbitalObj = new GameObject("UnfoldedOrbital");
        unfoldedOrbitalObj.transform.parent = transform;
        unfoldedOrbital = unfoldedOrbitalObj.AddComponent<LineRenderer>();
        unfoldedOrbital.useWorldSpace = false;
        unfoldedOrbital.startWidth = 0.05f;
        unfoldedOrbital.endWidth = 0.05f;
        unfoldedOrbital.material = new Material(Shader.Find("Standard"));
        unfoldedOrbital.material.color = orbitalColor;
        // Starts hidden; UpdateOrbital then sets the visibility of both renderers from
        // showUnfolded.
        unfoldedOrbital.gameObject.SetActive(false);
    }

    void Update()
    {
        // Handle user input
        if (Input.GetKeyDown(KeyCode.Space))
        {
            showUnfolded = !showUnfolded;
            UpdateOrbital();
        }

        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            quantumNumber = Mathf.Min(quantumNumber + 1, 5);
            UpdateOrbital();
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            quantumNumber = Mathf.Max(quantumNumber - 1, 1);
        }
        // UpdateOrbital runs every frame whatever the input, so Inspector edits and the down-arrow
        // change also appear on the next frame.
        UpdateOrbital();
    }

    // Update the orbital visualization
    private void UpdateOrbital()
    {
        // For n = 3 and baseRadius 2 this is 2 × 9 = 18 units.
        float radius = baseRadius * quantumNumber * quantumNumber; // Radius grows by n^2

        // Update both orbital visualizations
        UpdateCircularOrbital(radius);
        UpdateUnfoldedOrbital(radius);

        // Toggle visibility
        circularOrbital.gameObject.SetActive(!showUnfolded);
        unfoldedOrbital.gameObject.SetActive(showUnfolded);
    }

    // Draw the circular standing wave
    private void UpdateCircularOrbital(float radius)
    {
        circularOrbital.positionCount = orbitalSegments;
        Vector3[] positions = new Vector3[orbitalSegments];
        for (int i = 0; i < orbitalSegments; i++)
        {
            // The angle runs from 0 up to just under 2π; with 200 segments, i = 50 gives π/2.
            float theta = (float)i / orbitalSegments * 2 * Mathf.PI;
            // sin(nθ) completes n full cycles around the circle, so for any whole n the wave meets
            // itself with no seam.
            float waveOffset = waveAmplitude * Mathf.Sin(quantumNumber * theta);
            float r = radius + waveOffset;
            positions[i] = new Vector3(r * Mathf.Cos(theta), 0, r * Mathf.Sin(theta));
        }
        circularOrbital.SetPositions(positions);
    }

    // Draw the unfolded standing wave (showing the matter wave nature)
    private void UpdateUnfoldedOrbital(float radius)
    {
        float orbitalCircumference = 2 * Mathf.PI * radius;
        unfoldedOrbital.positionCount = orbitalSegments;
        Vector3[] positions = new Vector3[orbitalSegments];
        for (int i = 0; i < orbitalSegments; i++)
        {
            // Spreads the points over one circumference centred on zero: for radius 8 the length
            // is about 50.27, so x runs from about −25.13 up to just under +25.13.
            float x = (float)i / orbitalSegments * orbitalCircumference - orbitalCircumference / 2;
            float phase = (float)i / orbitalSegments;
            // Uses the same fraction of the way round as the circular view, so both drawings show
            // n wavelengths.
            float y = waveAmplitude * Mathf.Sin(quantumNumber * phase * 2 * Mathf.PI);
            positions[i] = new Vector3(x, y, 0);
        }
        unfoldedOrbital.SetPositions(positions);
    }

  
    public void SetQuantumNumber(int n)
    {
        // Clamps to the same 1 to 5 range as the arrow keys.
        quantumNumber = Mathf.Clamp(n, 1, 5);
        UpdateOrbital();
    }

    public void SetOrbitalSize(float size)
    {
        // Keeps the base radius at least 0.5; the amplitude setter below applies no limit.
        baseRadius = Mathf.Max(0.5f, size);
        UpdateOrbital();
    }

    public void ToggleView()
    {
        showUnfolded = !showUnfolded;
        UpdateOrbital();
    }

    public void SetWaveAmplitude(float amplitude)
    {
        waveAmplitude = amplitude;
        UpdateOrbital();
    }
}
