using UnityEngine;

/// <summary>
/// Represents a thick lens with two curved surfaces.
/// Implements the Lensmaker's Equation for accurate focal length calculation.
/// </summary>
public class LensModel : MonoBehaviour
{
    [Header("Optical Parameters")]
    [Tooltip("Radius of curvature for first surface (left). Positive = convex to left")]
    public float R1 = 0.5f;
    
    [Tooltip("Radius of curvature for second surface (right). Positive = convex to left")]
    public float R2 = -0.5f;
    
    [Tooltip("Thickness of lens at center (meters)")]
    [Range(0.001f, 0.2f)]
    public float d = 0.05f;
    
    [Tooltip("Refractive index of lens material")]
    [Range(1f, 3f)]
    public float n = 1.5f;
    
    [Tooltip("Refractive index of surrounding medium")]
    public float n_medium = 1f;
    
    [Header("Computed Properties")]
    [SerializeField] private float focalLength;
    [SerializeField] private float powerDiopters;
    [SerializeField] private LensType lensType;
    
    [Header("Physical Constraints")]
    [SerializeField] private float maxRadius = 2f;
    [SerializeField] public bool useThickLensFormula = true;
    
    // Cached values for performance
    private float cachedF;
    private float lastR1, lastR2, lastD, lastN, lastNMedium;
    private bool lastUseThickLensFormula;
    private bool needsRecalculation = true;
    
    /// <summary>
    /// Initialize and compute initial focal length
    /// </summary>
    void Start()
    {
        RecalculateFocalLength();
    }
    
    /// <summary>
    /// Update focal length when parameters change
    /// </summary>
    void Update()
    {
        // Check if parameters have changed
        if (!Mathf.Approximately(R1, lastR1) || 
            !Mathf.Approximately(R2, lastR2) || 
            !Mathf.Approximately(d, lastD) || 
            !Mathf.Approximately(n, lastN) ||
            !Mathf.Approximately(n_medium, lastNMedium) ||
            useThickLensFormula != lastUseThickLensFormula)
        {
            // R1, R2, d, n, n_medium and useThickLensFormula are watched.
            needsRecalculation = true;
        }
        
        if (needsRecalculation)
        {
            RecalculateFocalLength();
        }
    }
    
    /// <summary>
    /// Calculate focal length using Lensmaker's Equation
    /// Converging: R1 > 0, R2 < 0 → F > 0
    /// Diverging: R1 < 0, R2 > 0 → F < 0
    /// </summary>
    public void RecalculateFocalLength()
    {
        // Avoid division by zero for flat surfaces
        if (Mathf.Abs(R1) < 0.001f) R1 = Mathf.Sign(R1) * 0.001f;
        // Mathf.Sign returns 1 for zero, so a radius of exactly 0 becomes +0.001 and a tiny
        // negative radius keeps its sign. This writes back to the public field, so the inspector
        // value is changed.
        if (Mathf.Abs(R2) < 0.001f) R2 = Mathf.Sign(R2) * 0.001f;
        
        // Lensmaker's Equation
        float n_rel = n / n_medium; // Relative refractive index
        
        // Thin lens approximation: 1/f = (n_rel - 1) * (1/R1 - 1/R2)
        // Thick lens: adds a thickness-dependent term
        
        if (useThickLensFormula)
        {
            cachedF = ComputeThickLensFocalLength(n_rel);
        }
        else
        {
            cachedF = ComputeThinLensFocalLength(n_rel);
        }
        
        // Update public properties
        focalLength = cachedF;
        // When the focal length is float.MaxValue (a flat lens), this yields about 3e-39 diopters
        // rather than 0. Only a focal length within 1 mm of zero is reported as zero power.
        powerDiopters = Mathf.Abs(cachedF) > 0.001f ? 1f / cachedF : 0f;
        lensType = DetermineLensType();
        
        // Cache for change detection
        lastR1 = R1;
        lastR2 = R2;
        lastD = d;
        lastN = n;
        lastNMedium = n_medium;
        lastUseThickLensFormula = useThickLensFormula;
        needsRecalculation = false;
    }
    
    /// <summary>
    /// Thin lens approximation: 1/f = (n-1) * (1/R1 - 1/R2)
    /// </summary>
    private float ComputeThinLensFocalLength(float relativeIndex)
    {
        float denominator = (relativeIndex - 1f) * (1f / R1 - 1f / R2);
        
        if (Mathf.Abs(denominator) < 0.0001f)
        {
            // Callers receive a finite float.MaxValue rather than infinity. Focal points built
            // from it land at enormous but finite positions.
            return float.MaxValue; // Effectively infinite focal length
        }
        
        return 1f / denominator;
    }
    
    /// <summary>
    /// Thick lens equation accounting for lens thickness
    /// </summary>
    private float ComputeThickLensFocalLength(float relativeIndex)
    {
        // 1/f = (n-1) * [1/R1 - 1/R2 + d(n-1)/(n*R1*R2)]
        
        float nMinus1 = relativeIndex - 1f;
        float term1 = 1f / R1 - 1f / R2;
        // This is the thickness correction. With n_rel=1.5, R1=0.5, R2=-0.5 and d=0.05: term1=4,
        // term2=0.05*0.5/(1.5*-0.25)≈-0.0667. The denominator is 0.5*3.933≈1.967, so f≈0.508 m,
        // against 0.5 m for a thin lens.
        float term2 = d * nMinus1 / (relativeIndex * R1 * R2);
        
        float denominator = nMinus1 * (term1 + term2);
        
        if (Mathf.Abs(denominator) < 0.0001f)
        {
            return float.MaxValue;
        }
        
        return 1f / denominator;
    }
    
    /// <summary>
    /// Get principal plane positions (H1, H2)
    /// Measured from first surface vertex
    /// </summary>
    public void GetPrincipalPlanes(out float h1, out float h2)
    {
        float n_rel = n / n_medium;
        
        float power1 = (n_rel - 1f) / R1;
        float power2 = -(n_rel - 1f) / R2;
        // Gullstrand combination of the two surface powers. For the example lens the powers are 1
        // and 1, so the total is 2-0.05*1*1/1.5≈1.967, matching the lensmaker result.
        float totalPower = power1 + power2 - d * power1 * power2 / n_rel;
        
        if (Mathf.Abs(totalPower) < 0.0001f)
        {
            h1 = 0f;
            h2 = 0f;
            return;
        }
        
        // Both offsets scale with d. With d=0.05 and both powers at 1,
        // h1≈0.05/(1.5*1.967)≈0.017 and h2≈0.05-0.017≈0.033.
        h1 = d * power2 / (n_rel * totalPower);
        h2 = d - d * power1 / (n_rel * totalPower);
    }
    
    /// <summary>
    /// Get focal points relative to lens center
    /// </summary>
    public void GetFocalPoints(out Vector2 f1, out Vector2 f2)
    {
        // This is the transform position, which is not the first-surface vertex that
        // GetPrincipalPlanes measures from.
        Vector2 lensCenter = transform.position;
        
        if (useThickLensFormula)
        {
            GetPrincipalPlanes(out float h1, out float h2);
            
            // Focal points are F from principal planes
            f1 = lensCenter + new Vector2(h1 - d / 2f - cachedF, 0f);
            f2 = lensCenter + new Vector2(h2 - d / 2f + cachedF, 0f);
        }
        else
        {
            // Thin lens: focal points at ±f from lens center
            f1 = lensCenter + new Vector2(-cachedF, 0f);
            f2 = lensCenter + new Vector2(cachedF, 0f);
        }
    }
    
    /// <summary>
    /// Determine lens type based on surface radii
    /// </summary>
    private LensType DetermineLensType()
    {
        // The convention is that R1>0 bulges left and R2<0 bulges right. Both count as convex as
        // seen from outside the lens.
        bool r1Convex = R1 > 0f;
        bool r2Convex = R2 < 0f;
        
        // The radius clamp in RecalculateFocalLength never produces infinity. These plano branches
        // are only reached if a radius is set to infinity directly.
        if (float.IsInfinity(R1))
        {
            return r2Convex ? LensType.PlanoConvex : LensType.PlanoConcave;
        }
        else if (float.IsInfinity(R2))
        {
            return r1Convex ? LensType.PlanoConvex : LensType.PlanoConcave;
        }
        else if (r1Convex && r2Convex)
        {
            return LensType.BiConvex;
        }
        else if (!r1Convex && !r2Convex)
        {
            return LensType.BiConcave;
        }
        else
        {
            // Any lens with one convex and one concave face lands here, whether it converges or
            // diverges overall.
            return LensType.ConvexConcave;
        }
    }
    
    /// <summary>
    /// Get lens aperture (maximum height of surfaces)
    /// </summary>
    public float GetAperture()
    {
        // Aperture is the smaller of the two surface heights
        // For a circular arc at offset x: height = sqrt(R² - x²)
        
        float height1 = GetSurfaceHeight(R1, d / 2f);
        // Both heights are sampled at the same offset, d/2, from each arc's own centre.
        float height2 = GetSurfaceHeight(R2, d / 2f);
        
        return Mathf.Min(height1, height2);
    }
    
    private float GetSurfaceHeight(float R, float x)
    {
        float absR = Mathf.Abs(R);
        
        if (float.IsInfinity(absR))
            return 0.5f; // Plano surface, use default height
        
        float absRSq = absR * absR;
        float xSq = x * x;
        
        // When the radius is smaller than half the thickness, the arc cannot reach the offset. A
        // fixed 0.1 is returned instead of NaN from Sqrt.
        if (absRSq < xSq)
            return 0.1f; // Surface doesn't reach this height
        
        return Mathf.Sqrt(absRSq - xSq);
    }
    
    /// <summary>
    /// Accessor for focal length (read-only)
    /// </summary>
    public float FocalLength => cachedF;
    
    /// <summary>
    /// Accessor for lens power (read-only)
    /// </summary>
    public float Power => powerDiopters;
    
    /// <summary>
    /// Accessor for lens type (read-only)
    /// </summary>
    public LensType Type => lensType;
    
    /// <summary>
    /// Set focal length by adjusting R2 (for drag interaction demonstration)
    /// </summary>
    public void SetFocalLengthAndUpdateR2(float targetF)
    {
        // Near-zero targets are ignored and R2 is left unchanged.
        if (Mathf.Abs(targetF) < 0.001f) return;
        
        float n_rel = n / n_medium;
        float invTargetF = 1f / targetF;
        
        // Solve for R2 given target focal length and fixed R1
        if (useThickLensFormula)
        {
            R2 = SolveR2ForTargetFocalLength(targetF, n_rel);
        }
        else
        {
            // Thin lens: 1/R2 = 1/R1 - 1/((n-1) * f)
            float denominator = 1f / R1 - invTargetF / (n_rel - 1f);
            // A denominator that is nearly zero gives float.MaxValue here. The clamp below then
            // turns it into +maxRadius.
            R2 = Mathf.Abs(denominator) > 0.0001f ? 1f / denominator : float.MaxValue;
        }
        
        // Clamp to physical constraints
        R2 = Mathf.Clamp(R2, -maxRadius, maxRadius);
        // Setting this flag makes the next Update recompute the focal length from the new R2.
        needsRecalculation = true;
    }
    
    /// <summary>
    /// The solver starts from the current R2 and runs at most 10 steps. It returns the last guess,
    /// whether or not it has converged.
    /// </summary>
    private float SolveR2ForTargetFocalLength(float targetF, float relativeIndex)
    {
        // Newton-Raphson iteration to solve for R2
        float R2_guess = R2;
        int maxIterations = 10;
        
        for (int i = 0; i < maxIterations; i++)
        {
            float f_computed = ComputeFocalLengthWithR2(R2_guess, relativeIndex);
            float error = f_computed - targetF;
            
            if (Mathf.Abs(error) < 0.0001f)
                break;
            
            // Numerical derivative
            float delta = 0.0001f;
            float f_plus = ComputeFocalLengthWithR2(R2_guess + delta, relativeIndex);
            // Forward difference with a 1e-4 step. A flat slope stops iteration rather than
            // dividing by nearly zero.
            float derivative = (f_plus - f_computed) / delta;
            
            if (Mathf.Abs(derivative) < 0.0001f)
                break;
            
            R2_guess -= error / derivative;
        }
        
        return R2_guess;
    }
    
    private float ComputeFocalLengthWithR2(float r2, float relativeIndex)
    {
        float nMinus1 = relativeIndex - 1f;
        float term1 = 1f / R1 - 1f / r2;
        float term2 = d * nMinus1 / (relativeIndex * R1 * r2);
        float denominator = nMinus1 * (term1 + term2);
        
        // Kept in step with ComputeThickLensFocalLength, but it takes the radius as a parameter so
        // trial values never touch the R2 field.
        return Mathf.Abs(denominator) > 0.0001f ? 1f / denominator : float.MaxValue;
    }
    
    /// <summary>
    /// Validate physical constraints
    /// </summary>
    public bool ValidateParameters(out string errorMessage)
    {
        errorMessage = "";
        
        if (n <= n_medium)
        {
            errorMessage = "Lens refractive index must be greater than medium";
            return false;
        }
        
        if (d <= 0f)
        {
            errorMessage = "Lens thickness must be positive";
            return false;
        }
        
        // This uses the same 1 mm floor that RecalculateFocalLength forces the radii up to.
        if (Mathf.Abs(R1) < 0.001f || Mathf.Abs(R2) < 0.001f)
        {
            errorMessage = "Radii too small (< 1mm)";
            return false;
        }
        
        return true;
    }
    
    public enum LensType
    {
        BiConvex,
        BiConcave,
        PlanoConvex,
        PlanoConcave,
        ConvexConcave
    }
}
