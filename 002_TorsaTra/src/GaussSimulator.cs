/*
 * Builds one Gauss's-law demo at a time under a parent transform: a charged body, an optional
 * Gaussian surface made of primitives, and field arrows taken from a fixed pool. Start fills the
 * pool once. Update then compares the editable parameters with copies taken at the last rebuild
 * and rebuilds the whole scene whenever any of them differ. A rebuild frees the previous objects
 * and lets the scenario method fill a list of arrow positions, directions and analytic magnitudes.
 * It then spawns one pooled arrow per entry and evaluates the field and flux at a single test
 * point for GetIntensityAndFlux. The public setters only change fields, so their effect shows on
 * the next Update.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Dynamically builds the selected Gauss's Law scenario and renders
/// electric-field arrows using a pre-allocated object pool.
/// </summary>
[RequireComponent(typeof(Transform))]
public class GaussSimulator : MonoBehaviour
{
    // ─────────────────────────────────────────────────────────────────────────
    //  Inspector – Scenario
    // ─────────────────────────────────────────────────────────────────────────
    public enum Scenario
    {
        /// <summary>
        /// SetCurrentScenario casts plain ints to this enum, so the order fixes the ids: 0 selects
        /// ChargedRod and 6 selects ParallelPlates.
        /// </summary>
        ChargedRod,
        SphereOutside,
        SphereInside,
        SolidSphereOutside,
        SolidSphereInside,
        InfinitePlane,
        ParallelPlates
    }

    [Header("References")]
    public GameObject arrowPrefab;
    /// <summary>
    /// The charged body takes the positive or negative material from the sign of charge, while the
    /// parallel plates always use one of each.
    /// </summary>
    public Material   positiveMaterial;
    public Material   negativeMaterial;
    public Material   surfaceMaterial;
    public Transform  visualizationParent;

    [Header("Parameters (Runtime Editable)")]
    [SerializeField] private Scenario scenario;

    /// <summary>
    /// CalculateEmagnitude multiplies charge and density by 1e-6, so charge reads as microcoulombs
    /// (microcoulombs per metre for the rod) and density as microcoulombs per square metre. Radius
    /// is in scene units and sizes the Gaussian surfaces, the arrow extent and the test point.
    /// </summary>
    [Range(-50f,  50f)] [SerializeField] private float charge   =  5f;
    [Range(0.5f, 12f)]  [SerializeField] private float radius   =  3f;
    [Range(0.1f, 10f)]  [SerializeField] private float density  =  2f;

    public bool showFieldLines = true;
    public bool showGaussianSurface = true;

    [Header("Arrow Settings")]
    public int   maxArrows              = 2000;
    /// <summary>
    /// Used only by the rod, whose radial step is arrowSpacing × 1.2.
    /// </summary>
    public float arrowSpacing           = 0.6f;
    public float arrowBaseScale         = 0.25f;
    /// <summary>
    /// Turns a field in N/C into an arrow scale factor before clamping. For example, 4993 N/C ×
    /// 1e-5 gives about 0.05.
    /// </summary>
    public float visualScaleMultiplier  = 1e-5f;

    [Header("Single-Point Field Data (Analytic)")]
    public float representativeE;
    public float representativeFlux;

    // ── Physical constants (SI) ──────────────────────────────────────────────
    private const float EPS0 = 8.854e-12f;
    private const float PI   = 3.14159265f;
    /// <summary>
    /// K equals 1/(4π·EPS0), so K·q/r² and the ε₀ forms used for the rod and the planes agree.
    /// </summary>
    private const float K    = 8.987742e9f;   // 1/(4π ε₀)

    // ── Object pool ──────────────────────────────────────────────────────────
    private List<GameObject> arrowPool    = new List<GameObject>();
    private List<GameObject> currentVisuals = new List<GameObject>();
    private List<ArrowInfo>  cachedArrows  = new List<ArrowInfo>();

    // ── Cached parameter state ────────────────────────────────────────────────
    private Scenario lastScenario;
    private float    lastCharge, lastRadius, lastDensity;
    private bool     lastShowField, lastShowSurface;

    // ─────────────────────────────────────────────────────────────────────────
    #region Unity Lifecycle

    void Start()
    {
        // The parent must exist before PreparePool, because every pooled arrow is instantiated
        // under it.
        if (visualizationParent == null)
            visualizationParent = new GameObject("GaussVisualization").transform;

        PreparePool();
        // Caching before the first build means the first Update sees no change and does not
        // rebuild again.
        CacheLastValues();
        RebuildScene();
    }

    void Update()
    {
        if (HasParameterChanged())
        {
            CacheLastValues();
            RebuildScene();
        }
    }

    #endregion
    // ─────────────────────────────────────────────────────────────────────────
    #region Pool Management

    private void PreparePool()
    {
        // Without a prefab the pool stays empty, GetPooledArrow always returns null, and no arrows
        // are ever drawn.
        if (arrowPrefab == null) return;

        for (int i = 0; i < maxArrows; i++)
        {
            GameObject go = Instantiate(arrowPrefab, visualizationParent);
            go.SetActive(false);

            // SpawnArrow writes to ArrowData without checking for it, so every pooled arrow must
            // carry the component.
            if (go.GetComponent<ArrowData>() == null)
                go.AddComponent<ArrowData>();

            arrowPool.Add(go);
        }
    }

    /// <summary>
    /// Linear scan for the first inactive arrow. Once all are active it returns null, and
    /// SpawnArrow silently skips the rest.
    /// </summary>
    private GameObject GetPooledArrow()
    {
        foreach (GameObject go in arrowPool)
            if (!go.activeSelf) return go;
        return null;
    }

    #endregion
    // ─────────────────────────────────────────────────────────────────────────
    #region Change-Detection

    private void CacheLastValues()
    {
        lastScenario  = scenario;
        lastCharge    = charge;
        lastRadius    = radius;
        lastDensity   = density;
        lastShowField = showFieldLines;
        lastShowSurface = showGaussianSurface;
    }

    private bool HasParameterChanged()
    {
        // Mathf.Approximately keeps tiny float differences from triggering a full rebuild. The
        // enum and bools are compared exactly.
        return scenario  != lastScenario
            || !Mathf.Approximately(charge,   lastCharge)
            || !Mathf.Approximately(radius,   lastRadius)
            || !Mathf.Approximately(density,  lastDensity)
            || showFieldLines != lastShowField
            || showGaussianSurface != lastShowSurface;
    }

    #endregion
    // ─────────────────────────────────────────────────────────────────────────
    #region Scene Builder

    private void RebuildScene()
    {
        // Clearing first deactivates the pooled arrows, so GetPooledArrow can hand them out again
        // during this rebuild.
        ClearCurrentVisuals();
        cachedArrows.Clear();

        // An id outside the enum matches no case, which leaves the scene empty and the arrow list
        // with nothing to spawn.
        switch (scenario)
        {
            case Scenario.ChargedRod:       CreateChargedRod();               break;
            case Scenario.SphereOutside:    CreateChargedSphere(false, false); break;
            case Scenario.SphereInside:     CreateChargedSphere(true,  false); break;
            case Scenario.SolidSphereOutside: CreateChargedSphere(false, true); break;
            case Scenario.SolidSphereInside:  CreateChargedSphere(true,  true); break;
            case Scenario.InfinitePlane:    CreateInfinitePlane();             break;
            case Scenario.ParallelPlates:   CreateParallelPlates();            break;
        }

        foreach (ArrowInfo info in cachedArrows)
            SpawnArrow(info);

        ComputeRepresentativeField();
    }

    private void ClearCurrentVisuals()
    {
        foreach (GameObject go in currentVisuals)
        {
            if (go == null) continue;
            // Pooled arrows are only deactivated so they can be reused, while scenario primitives
            // are destroyed. Entries destroyed elsewhere are skipped.
            if (arrowPool.Contains(go)) go.SetActive(false);
            else Destroy(go);
        }
        currentVisuals.Clear();
    }

    #endregion
    // ─────────────────────────────────────────────────────────────────────────
    #region Scenario Creators

    private void CreateChargedRod()
    {
        // The cylinder primitive is 2 units tall and 1 wide, so this scale gives a rod 10 units
        // tall and 0.4 wide along Y.
        GameObject rod = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        rod.transform.SetParent(visualizationParent, false);
        rod.transform.localScale = new Vector3(0.4f, 5f, 0.4f);
        rod.GetComponent<Renderer>().material = charge >= 0 ? positiveMaterial : negativeMaterial;
        currentVisuals.Add(rod);

        if (showGaussianSurface)
        {
            // The radius matches the slider, and the height of 8 matches h in the rod flux
            // formula.
            GameObject surf = CreateWireCylinder(radius, 8f);
            surf.transform.SetParent(visualizationParent, false);
            currentVisuals.Add(surf);
        }

        if (!showFieldLines) return;

        // Gives 24 directions. With radius 3 the radial steps of 0.72 give 8 radii (0.5 to 5.54),
        // and the heights give 7 levels (−4 to 3.2), for 1344 entries.
        for (float angle = 0f; angle < 360f; angle += 15f)
        {
            Vector3 dir = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), 0f, Mathf.Sin(angle * Mathf.Deg2Rad));
            for (float r = 0.5f; r <= radius * 2f; r += arrowSpacing * 1.2f)
                for (float y = -4f; y <= 4f; y += 1.2f)
                {
                    Vector3 pos = new Vector3(dir.x * r, y, dir.z * r);
                    // Depends only on the distance from the Y axis. The direction is radial,
                    // outward for positive charge and inward for negative charge.
                    float mag   = CalculateEmagnitude(pos, Scenario.ChargedRod);
                    cachedArrows.Add(new ArrowInfo { position = pos, direction = dir * Mathf.Sign(charge), magnitude = mag });
                }
        }
    }

    private void CreateChargedSphere(bool inside, bool solid)
    {
        // The drawn sphere keeps a fixed radius of 2.5 whatever the slider says.
        float sphereR = 2.5f;

        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere.transform.localScale = Vector3.one * sphereR * 2f;
        sphere.GetComponent<Renderer>().material = charge >= 0 ? positiveMaterial : negativeMaterial;
        // Renderer.material returns this renderer's own instance, so the 0.6 alpha given to the
        // hollow shell changes only this sphere and not the shared asset.
        Material mat = sphere.GetComponent<Renderer>().material;
        if (!solid)
            mat.color = new Color(mat.color.r, mat.color.g, mat.color.b, 0.6f);
        sphere.transform.SetParent(visualizationParent, false);
        currentVisuals.Add(sphere);

        if (showGaussianSurface)
        {
            // The inside case uses 2.5 × 0.7 = 1.75. The outside case uses 2.5 + radius, which is
            // 5.5 with radius 3.
            float gaussR = inside ? sphereR * 0.7f : sphereR + radius;
            GameObject gaussShell = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            gaussShell.transform.localScale = Vector3.one * gaussR * 2f;
            gaussShell.GetComponent<Renderer>().material = surfaceMaterial;
            gaussShell.transform.SetParent(visualizationParent, false);
            currentVisuals.Add(gaussShell);
        }

        if (!showFieldLines) return;

        int count = 10;
        for (int i = 0; i < count; i++)
        {
            // The directions are random, so the arrows land in different places on every rebuild.
            Vector3 dir = Random.onUnitSphere;
            // With radius 3, r steps 2.9, 3.7 … 6.9, giving 6 arrows per direction and 60 in
            // total. For SphereInside the formula returns 0, so SpawnArrow drops every one of
            // them.
            for (float r = sphereR + 0.4f; r < sphereR + radius * 1.5f; r += 0.8f)
            {
                Vector3 pos   = dir * r;
                // Every arrow stands outside the drawn sphere, so a solid sphere's arrows get the
                // field outside it, not the inside field of a sphere as large as the radius slider.
                float   mag   = CalculateEmagnitude(pos, solid ? Scenario.SolidSphereOutside : scenario);
                cachedArrows.Add(new ArrowInfo { position = pos, direction = dir * Mathf.Sign(charge), magnitude = mag });
            }
        }
    }

    private void CreateInfinitePlane()
    {
        GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Quad);
        plane.transform.SetParent(visualizationParent, false);
        // Rotated 90° about X, the unit quad lies flat in the XZ plane through the origin.
        plane.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        plane.GetComponent<Renderer>().material = charge >= 0 ? positiveMaterial : negativeMaterial;
        currentVisuals.Add(plane);

        if (showGaussianSurface)
        {
            GameObject gauss = GameObject.CreatePrimitive(PrimitiveType.Cube);
            gauss.transform.SetParent(visualizationParent, false);
            // Two thin slabs at +radius and −radius form the caps of the pillbox. The Instantiate
            // copy keeps the scale and the material.
            gauss.transform.localScale    = new Vector3(8f, 0.05f, 8f);
            gauss.transform.localPosition = new Vector3(0f, radius, 0f);
            gauss.GetComponent<Renderer>().material = surfaceMaterial;
            currentVisuals.Add(gauss);

            GameObject gauss2 = Instantiate(gauss, visualizationParent);
            gauss2.transform.localPosition = new Vector3(0f, -radius, 0f);
            currentVisuals.Add(gauss2);
        }

        if (!showFieldLines) return;

        // A 7 × 7 grid (−5 to 4 in steps of 1.5) gives 98 arrows, half at +radius/2 and half at
        // −radius/2. They share one magnitude because the field does not depend on distance, and
        // they point away from the plane when density is positive.
        for (float x = -5f; x <= 5f; x += 1.5f)
            for (float z = -5f; z <= 5f; z += 1.5f)
            {
                Vector3 pos1 = new Vector3(x,  radius * 0.5f, z);
                Vector3 pos2 = new Vector3(x, -radius * 0.5f, z);
                float mag    = CalculateEmagnitude(pos1, Scenario.InfinitePlane);
                Vector3 dir  = Vector3.up * Mathf.Sign(density);
                cachedArrows.Add(new ArrowInfo { position = pos1,  direction =  dir, magnitude = mag });
                cachedArrows.Add(new ArrowInfo { position = pos2,  direction = -dir, magnitude = mag });
            }
    }

    private void CreateParallelPlates()
    {
        // Places the plates at y = ±2. The Gaussian box is 3.5 tall, so it fits inside the gap.
        float separation = 4f;

        GameObject top = GameObject.CreatePrimitive(PrimitiveType.Quad);
        top.transform.SetParent(visualizationParent, false);
        top.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        top.transform.localPosition = new Vector3(0f, separation / 2f, 0f);
        top.GetComponent<Renderer>().material = positiveMaterial;
        currentVisuals.Add(top);

        // The copy inherits the flat rotation. Only its height and material change.
        GameObject bottom = Instantiate(top, visualizationParent);
        bottom.transform.localPosition = new Vector3(0f, -separation / 2f, 0f);
        bottom.GetComponent<Renderer>().material = negativeMaterial;
        currentVisuals.Add(bottom);

        if (showGaussianSurface)
        {
            GameObject gauss = GameObject.CreatePrimitive(PrimitiveType.Cube);
            gauss.transform.SetParent(visualizationParent, false);
            gauss.transform.localScale = new Vector3(6f, separation - 0.5f, 6f);
            gauss.GetComponent<Renderer>().material = surfaceMaterial;
            currentVisuals.Add(gauss);
        }

        if (!showFieldLines) return;

        // A 7 × 7 grid at y = 0 gives 49 arrows, all pointing down from the positive top plate to
        // the negative bottom plate. The charge slider does not affect them.
        for (float x = -4f; x <= 4f; x += 1.2f)
            for (float z = -4f; z <= 4f; z += 1.2f)
            {
                Vector3 pos = new Vector3(x, 0f, z);
                float   mag = CalculateEmagnitude(pos, Scenario.ParallelPlates);
                cachedArrows.Add(new ArrowInfo { position = pos, direction = Vector3.down, magnitude = mag });
            }
    }

    #endregion
    // ─────────────────────────────────────────────────────────────────────────
    #region Arrow Spawning

    private void SpawnArrow(ArrowInfo info)
    {
        // Zero magnitudes are skipped, as with SphereInside, zero charge or zero density, so no
        // arrow uses a pool slot for no field.
        if (info.magnitude <= 0f) return;

        GameObject arrow = GetPooledArrow();
        if (arrow == null) return;

        arrow.SetActive(true);
        arrow.transform.localPosition = info.position;
        // LookRotation turns the arrow's forward (+Z) axis along the field direction.
        arrow.transform.rotation      = Quaternion.LookRotation(info.direction);

        // The plane at density 2 gives 1.129e5 × 1e-5 ≈ 1.13, so the scale is 0.25 × 1.13 ≈ 0.28.
        // The plates give 2.26, which clamps to 2, so the scale is 0.5.
        float visualMag = Mathf.Clamp(info.magnitude * visualScaleMultiplier, 0.01f, 2f);
        arrow.transform.localScale = Vector3.one * arrowBaseScale * visualMag;

        arrow.GetComponent<ArrowData>().fieldMagnitude = info.magnitude;
        // Tracking the arrow here lets the next ClearCurrentVisuals return it to the pool.
        currentVisuals.Add(arrow);
    }

    private GameObject CreateWireCylinder(float r, float h)
    {
        GameObject s = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        // The primitive is 1 wide and 2 tall, so this scale gives radius r and height h.
        s.transform.localScale = new Vector3(r * 2f, h / 2f, r * 2f);
        s.GetComponent<Renderer>().material = surfaceMaterial;
        return s;
    }

    #endregion
    // ─────────────────────────────────────────────────────────────────────────
    #region Analytic Field Formulas

    public float CalculateEmagnitude(Vector3 pos, Scenario sc)
    {
        // r is the distance from the origin for the spheres. rXZ is the distance from the Y axis
        // for the rod.
        float r        = pos.magnitude;
        float rXZ      = new Vector2(pos.x, pos.z).magnitude;
        float qC       = charge  * 1e-6f;
        float lambdaC  = charge  * 1e-6f;
        float sigmaC   = density * 1e-6f;
        float R        = radius;

        float E = 0f;
        switch (sc)
        {
            case Scenario.ChargedRod:
                // λ/(2πε₀r): charge 5 at rXZ = 3 gives 5e-6 / (2π·8.854e-12·3) ≈ 3.0e4 N/C. The
                // guards against tiny distances leave E at 0 on the axis.
                if (rXZ > 1e-9f) E = Mathf.Abs(lambdaC) / (2f * PI * EPS0 * rXZ);
                break;
            case Scenario.SphereOutside:
                // k·q/r²: charge 5 at r = 3 gives 8.99e9·5e-6/9 ≈ 4993 N/C.
                if (r > 1e-9f)   E = K * Mathf.Abs(qC) / (r * r);
                break;
            case Scenario.SphereInside:
                // A hollow charged shell has no field inside, so every position returns 0.
                E = 0f;
                break;
            case Scenario.SolidSphereOutside:
                if (r > 1e-9f)   E = K * Mathf.Abs(qC) / (r * r);
                break;
            case Scenario.SolidSphereInside:
                // Inside, k·q·r/R³ grows linearly with r. With R = 3 and r = 1.5 it gives about
                // 2497 N/C, half the surface value, and it switches to k·q/r² at r ≥ R.
                if (r < R      && R   > 1e-9f) E = K * Mathf.Abs(qC) * r / (R * R * R);
                else if (r >= R && r  > 1e-9f) E = K * Mathf.Abs(qC) / (r * r);
                break;
            case Scenario.InfinitePlane:
                // σ/(2ε₀): density 2 gives 2e-6 / 1.7708e-11 ≈ 1.13e5 N/C.
                E = Mathf.Abs(sigmaC) / (2f * EPS0);
                break;
            case Scenario.ParallelPlates:
                // σ/ε₀ is twice the single-plane value, about 2.26e5 N/C for density 2.
                E = Mathf.Abs(sigmaC) / EPS0;
                break;
        }
        return E;
    }

    private void ComputeRepresentativeField()
    {
        // Stays at the origin if no case matches.
        Vector3 testPos = Vector3.zero;
        float   R       = radius;

        switch (scenario)
        {
            // Outside cases sample at the slider radius, inside cases at half of it, and the plane
            // at height R above the sheet.
            case Scenario.ChargedRod:        testPos = new Vector3(R,      0f, 0f); break;
            case Scenario.SphereOutside:
            case Scenario.SolidSphereOutside: testPos = new Vector3(R, 0f, 0f);    break;
            case Scenario.SphereInside:
            case Scenario.SolidSphereInside:  testPos = new Vector3(R * 0.5f, 0f, 0f); break;
            case Scenario.InfinitePlane:      testPos = new Vector3(0f, R, 0f);     break;
            case Scenario.ParallelPlates:     testPos = new Vector3(0f, 0f, 0f);    break;
        }

        representativeE = CalculateEmagnitude(testPos, scenario);

        // Flux = ∮E·dA
        if (scenario == Scenario.SphereInside  || scenario == Scenario.SphereOutside ||
            scenario == Scenario.SolidSphereInside || scenario == Scenario.SolidSphereOutside)
        {
            // E·4πr² equals q/ε₀ for the outside cases (5e-6/8.854e-12 ≈ 5.65e5). For the
            // solid-inside case at r = R/2 it gives one eighth of that, the enclosed fraction
            // (1/2)³. It gives 0 for the hollow inside case.
            representativeFlux = representativeE * 4f * PI * testPos.magnitude * testPos.magnitude;
        }
        else if (scenario == Scenario.ChargedRod)
        {
            float h = 8f;
            // E·2πr·h with h = 8 works out to λh/ε₀, independent of the test radius.
            representativeFlux = representativeE * 2f * PI * testPos.magnitude * h;
        }
        else if (scenario == Scenario.InfinitePlane || scenario == Scenario.ParallelPlates)
        {
            // Treats the face area as 1, so the flux equals E numerically.
            representativeFlux = representativeE * 1f;
        }
    }

    #endregion
    // ─────────────────────────────────────────────────────────────────────────
    #region Public API

    public void SetCurrentScenario(int scenarioID) => scenario = (Scenario)scenarioID;
    /// <summary>
    /// These setters do no clamping. The Range attributes limit only the Inspector sliders.
    /// </summary>
    public void SetCharge(float chargeAMT)          => charge   = chargeAMT;
    public void SetRadius(float radiusAMT)          => radius   = radiusAMT;
    public void SetDensity(float densityAMT)        => density  = densityAMT;

    public (float intensity, float flux) GetIntensityAndFlux()
    {
        // Returns the values from the last rebuild, which may lag a setter call by one frame.
        return (representativeE, representativeFlux);
    }

    #endregion

    // ── Helper struct stored in cachedArrows ─────────────────────────────────

    private struct ArrowInfo
    {
        /// <summary>
        /// One planned arrow: its local position, its unit direction and its field magnitude in
        /// N/C.
        /// </summary>
        public Vector3 position;
        public Vector3 direction;
        public float   magnitude;
    }
}
