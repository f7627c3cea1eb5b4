using UnityEngine;

/// <summary>
/// ExampleSceneSetup - Demonstrates how to set up the optical lens simulation system
/// </summary>
public class ExampleSceneSetup : MonoBehaviour
{
    [Header("Scene Setup Options")]
    public bool createOnStart = true;
    public SetupPreset preset = SetupPreset.BasicConvergingLens;

    private GameObject lensObject;
    private LensModel lensModel;
    private RayTracer2D rayTracer;
    private Renderer2D renderer2D;

    public enum SetupPreset
    {
        BasicConvergingLens,      // Simple convex lens
        StrongDivergingLens,       // Concave lens
        PlanoConvexLens,          // Plano-convex (R1 = ∞)
        TIRDemonstration,         // Lens designed for TIR demo
        ThickLensExample,         // Significant thickness
        CustomConfiguration       // User-defined
    }

    void Start()
    {
        if (createOnStart)
        {
            SetupScene();
        }
    }

    [ContextMenu("Setup Scene")]
    public void SetupScene()
    {
        // Create main lens GameObject
        lensObject = new GameObject("OpticalLens");
        lensObject.transform.position = Vector3.zero;

        // Add LensModel
        lensModel = lensObject.AddComponent<LensModel>();
        
        // Add RayTracer2D
        rayTracer = lensObject.AddComponent<RayTracer2D>();
        // The tracer and renderer are wired to the model before the preset is applied, so preset
        // values are written onto already-linked components.
        rayTracer.lensModel = lensModel;

        // Add Renderer2D
        renderer2D = lensObject.AddComponent<Renderer2D>();
        renderer2D.rayTracer = rayTracer;
        renderer2D.lensModel = lensModel;

        // Apply preset configuration
        ApplyPreset(preset);

        // Setup camera
        SetupCamera();

        Debug.Log($"Lens simulation scene created with preset: {preset}");
    }

    /// <summary>
    /// Apply predefined lens configuration
    /// </summary>
    void ApplyPreset(SetupPreset presetType)
    {
        // CustomConfiguration has no case, so it keeps the components' default values.
        switch (presetType)
        {
            case SetupPreset.BasicConvergingLens:
                SetupBasicConvergingLens();
                break;

            case SetupPreset.StrongDivergingLens:
                SetupStrongDivergingLens();
                break;

            case SetupPreset.PlanoConvexLens:
                SetupPlanoConvexLens();
                break;

            case SetupPreset.TIRDemonstration:
                SetupTIRDemonstration();
                break;

            case SetupPreset.ThickLensExample:
                SetupThickLensExample();
                break;
        }
    }

    /// <summary>
    /// Basic converging lens setup
    /// </summary>
    void SetupBasicConvergingLens()
    {
        lensModel.n = 1.5f;
        lensModel.R1 = 0.5f;
        lensModel.R2 = -0.5f;
        // A thickness of 0.05 m is ignored for focal length because useThickLensFormula is false.
        lensModel.d = 0.05f;  // Thin lens approximation
        lensModel.useThickLensFormula = false;

        rayTracer.rayCount = 11;
        rayTracer.raySpacing = 0.02f;
        rayTracer.incomingAngle = 0f;  // Parallel to axis
        rayTracer.sourcePosition = new Vector2(-1.5f, 0f);

        renderer2D.colorScheme = Renderer2D.ColorScheme.Scientific;
        renderer2D.showFocalPoints = true;
        renderer2D.showPrincipalAxis = true;
    }

    /// <summary>
    /// Strong diverging lens setup
    /// </summary>
    void SetupStrongDivergingLens()
    {
        lensModel.n = 1.8f;
        lensModel.R1 = -0.3f;
        lensModel.R2 = 0.3f;
        lensModel.d = 0.06f;
        lensModel.useThickLensFormula = true;

        rayTracer.rayCount = 15;
        rayTracer.raySpacing = 0.015f;
        rayTracer.incomingAngle = 0f;
        rayTracer.sourcePosition = new Vector2(-1.2f, 0f);

        renderer2D.colorScheme = Renderer2D.ColorScheme.HighContrast;
        renderer2D.showFocalPoints = true;
    }

    /// <summary>
    /// Plano-convex lens (flat on one side)
    /// </summary>
    void SetupPlanoConvexLens()
    {
        lensModel.n = 1.5f;
        // float.MaxValue stands in for an infinite radius. 1/R is then about 2.9e-39, which is
        // effectively zero in the lens formula, so the surface acts as flat.
        lensModel.R1 = float.MaxValue;  // Flat surface
        lensModel.R2 = -0.4f;           // Curved surface
        lensModel.d = 0.04f;
        lensModel.useThickLensFormula = false;

        rayTracer.rayCount = 13;
        rayTracer.raySpacing = 0.018f;
        rayTracer.incomingAngle = 0f;
        rayTracer.sourcePosition = new Vector2(-1.0f, 0f);

        renderer2D.colorScheme = Renderer2D.ColorScheme.Scientific;
    }

    /// <summary>
    /// Setup demonstrating Total Internal Reflection
    /// </summary>
    void SetupTIRDemonstration()
    {
        lensModel.n = 1.8f;  // High index for TIR
        lensModel.R1 = 0.4f;
        lensModel.R2 = -0.4f;
        lensModel.d = 0.1f;
        lensModel.useThickLensFormula = true;

        rayTracer.rayCount = 21;
        rayTracer.raySpacing = 0.025f;
        // The angle is given in degrees. DebugPanel converts the tracer's angles to degrees with
        // Rad2Deg, so the tracer's stored angles are in radians.
        rayTracer.incomingAngle = 45f;  // Angled incidence for TIR
        rayTracer.sourcePosition = new Vector2(-1.5f, 0f);
        rayTracer.maxBounces = 12;

        renderer2D.colorScheme = Renderer2D.ColorScheme.HighContrast;
        renderer2D.showAngles = true;
    }

    /// <summary>
    /// Thick lens example with visible thickness
    /// </summary>
    void SetupThickLensExample()
    {
        lensModel.n = 1.6f;
        lensModel.R1 = 0.5f;
        lensModel.R2 = -0.5f;
        lensModel.d = 0.15f;  // Significant thickness
        lensModel.useThickLensFormula = true;

        rayTracer.rayCount = 11;
        rayTracer.raySpacing = 0.02f;
        rayTracer.incomingAngle = 0f;
        rayTracer.sourcePosition = new Vector2(-1.8f, 0f);

        renderer2D.colorScheme = Renderer2D.ColorScheme.Scientific;
        renderer2D.showFocalPoints = true;
        renderer2D.showPrincipalAxis = true;
    }

    /// <summary>
    /// Setup main camera for 2D lens visualization
    /// </summary>
    void SetupCamera()
    {
        Camera mainCam = Camera.main;
        if (mainCam != null)
        {
            mainCam.orthographic = true;
            // Orthographic size is half the vertical view height, so the view spans y from -1 to
            // 1. Sources placed at x = -1.8 can fall outside the view on narrow aspect ratios.
            mainCam.orthographicSize = 1f;
            // z = -10 places the camera in front of the z = 0 plane where the lens sits, looking
            // along +z.
            mainCam.transform.position = new Vector3(0, 0, -10);
            mainCam.backgroundColor = new Color(0.05f, 0.05f, 0.1f);  // Very dark blue
        }
    }

    /// <summary>
    /// Create basic UI system (if UIController is available)
    /// </summary>
    [ContextMenu("Create Basic UI")]
    public void CreateBasicUI()
    {
        // Create a basic UI GameObject
        GameObject uiObject = new GameObject("SimulationUI");
        // This variable holds the Canvas, not the controller.
        var uiController = uiObject.AddComponent<Canvas>();
        uiController.renderMode = RenderMode.ScreenSpaceOverlay;
        uiObject.AddComponent<UnityEngine.UI.CanvasScaler>();
        uiObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();

        // Add UIController
        UIController1 controller = uiObject.AddComponent<UIController1>();
        // If SetupScene has not run, these fields are null and the controller is created unlinked.
        controller.rayTracer = rayTracer;
        controller.lensModel = lensModel;
        controller.renderer2D = renderer2D;

        Debug.Log("Basic UI created. Manually assign UI elements in inspector.");
    }

    /// <summary>
    /// Add validation test component
    /// </summary>
    [ContextMenu("Add Validation Tests")]
    public void AddValidationTests()
    {
        // This needs SetupScene to have run first. Otherwise it does nothing.
        if (lensObject == null) return;

        ValidationTests tests = lensObject.AddComponent<ValidationTests>();
        tests.lensModel = lensModel;
        tests.rayTracer = rayTracer;
        tests.verboseOutput = true;

        Debug.Log("Validation tests added. Right-click script and select 'Run All Tests'");
    }

    /// <summary>
    /// Example: Animate focal length change over time
    /// </summary>
    public void AnimateFocalLength(float startF, float endF, float duration)
    {
        StartCoroutine(AnimateFocalLengthCoroutine(startF, endF, duration));
    }

    System.Collections.IEnumerator AnimateFocalLengthCoroutine(float startF, float endF, float duration)
    {
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // On the last frame t can exceed 1, but Lerp clamps t to [0, 1]. A duration of 0 or
            // less skips the loop entirely and sets endF at once.
            float t = elapsed / duration;
            float currentF = Mathf.Lerp(startF, endF, t);

            lensModel.SetFocalLengthAndUpdateR2(currentF);
            yield return null;
        }

        // Setting endF again after the loop makes sure the final value is exactly endF, regardless
        // of how the frame times added up.
        lensModel.SetFocalLengthAndUpdateR2(endF);
    }
}
