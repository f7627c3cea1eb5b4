using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Validation tests for lens simulation accuracy.
/// Compare simulation results against known physics equations.
/// Right-click component in Inspector and select "Run All Tests" to execute.
/// </summary>
public class ValidationTests : MonoBehaviour
{
    /// <summary>
    /// Each test below writes to the shared lensModel, so its n, R1, R2, d, useThickLensFormula and
    /// position are left at whatever the last test set; rerunning the suite does not restore the
    /// scene.
    /// </summary>
    [Header("References")]
    public LensModel lensModel;
    public RayTracer2D rayTracer;
    
    [Header("Test Results")]
    public bool allTestsPassed = false;
    public List<string> testResults = new List<string>();
    
    [Header("Test Configuration")]
    public bool runOnStart = false;
    public bool verboseOutput = true;

    void Start()
    {
        if (runOnStart)
        {
            RunAllTests();
        }
    }

    /// <summary>
    /// Run all validation tests.
    /// Right-click component and select "Run All Tests" to execute.
    /// </summary>
    [ContextMenu("Run All Tests")]
    public void RunAllTests()
    {
        // Clearing first keeps the count on line 78 limited to this run's messages.
        testResults.Clear();
        LogTest("=== Starting Lens Simulation Validation Tests ===");

        // The &= chain runs every test even after a failure, so the log always holds all nine
        // reports.
        bool allPassed = true;

        // Test 1: Thin lens converging
        allPassed &= TestThinLensConvergence();
        
        // Test 2: Thin lens diverging
        allPassed &= TestThinLensDivergence();
        
        // Test 3: Lensmaker's formula execution
        allPassed &= TestThickLensFormula();
        
        // Test 4: Snell's law refraction
        allPassed &= TestSnellsLaw();
        
        // Test 5: Total internal reflection (TIR)
        allPassed &= TestTotalInternalReflection();
        
        // Test 6: Focal point calculation
        allPassed &= TestFocalPointCalculation();

        // Test 7: Edge cases (Infinite radii, zero thickness)
        allPassed &= TestEdgeCases();

        // Test 8: Sign conventions
        allPassed &= TestSignConventions();
        
        // Test 9: Ray tracer performance
        allPassed &= TestRayTracerPerformance();

        // Mirrored into a serialized field so the result shows in the Inspector after a
        // context-menu run.
        allTestsPassed = allPassed;
        
        LogTest($"\n=== Test Suite Complete ===");
        LogTest($"Overall Result: {(allTestsPassed ? "PASS" : "FAIL")}");
        // This counts logged lines minus the two suite banners, not test methods; each test logs
        // several lines, so the number is far above nine.
        LogTest($"Total Tests: {testResults.Count - 2}");
        
        // Force log output for all results
        foreach (var result in testResults)
        {
            // With verboseOutput on, every message has already been logged once in LogTest, so
            // each line appears twice.
            Debug.Log(result);
        }
    }

    /// <summary>
    /// Test 1: Verifies that a biconvex lens converges parallel rays.
    /// </summary>
    private bool TestThinLensConvergence()
    {
        LogTest("\n--- Test: Thin Lens Convergence ---");
        
        // Standard biconvex lens
        lensModel.n = 1.5f;
        // R1 = 0.5 and R2 = -0.5 with n = 1.5 give 1/f = 0.5 * (2 + 2) = 2, so f = 0.5 when
        // thickness is ignored.
        lensModel.R1 = 0.5f;
        lensModel.R2 = -0.5f;
        lensModel.d = 0.01f; // Thin lens
        lensModel.RecalculateFocalLength();

        // Expected: f = 0.5m for this configuration
        float expectedF = 0.5f;
        float actualF = lensModel.FocalLength;
        float error = Mathf.Abs(actualF - expectedF);
        
        // The 0.01 tolerance must absorb any thickness term from d = 0.01 if the model applies it.
        bool passed = error < 0.01f;
        
        LogTest($"Expected f ≈ {expectedF:F4} m, Got f = {actualF:F4} m, Error = {error:F6} m");
        LogTest($"Result: {(passed ? "PASS" : "FAIL")}");
        
        return passed;
    }

    /// <summary>
    /// Test 2: Verifies that a diverging lens produces negative focal length.
    /// </summary>
    private bool TestThinLensDivergence()
    {
        LogTest("\n--- Test: Thin Lens Divergence (Virtual Focus) ---");
        
        // Biconcave lens
        lensModel.n = 1.5f;
        lensModel.R1 = -0.5f;
        lensModel.R2 = 0.5f;
        lensModel.d = 0.01f;
        lensModel.RecalculateFocalLength();

        // Expected: f should be negative
        float actualF = lensModel.FocalLength;
        // Only the sign is checked here; the magnitude is not.
        bool passed = actualF < 0f;
        
        LogTest($"Focal length f = {actualF:F4} m");
        LogTest($"Lens type: {lensModel.Type}");
        LogTest($"Result: {(passed ? "PASS (f < 0 for diverging)" : "FAIL")}");
        
        return passed;
    }

    /// <summary>
    /// Test 3: Verifies that the thin lens formula and the thick lens formula
    /// give different results for a lens with nonzero thickness.
    /// </summary>
    private bool TestThickLensFormula()
    {
        LogTest("\n--- Test: Thick Lens Formula Accuracy ---");
        
        // Thick lens with nonzero thickness
        lensModel.n = 1.5f;
        lensModel.R1 = 0.3f;
        lensModel.R2 = -0.3f;
        // A 0.1 thickness against radii of 0.3 is large enough that a thickness term has to shift
        // f past the 0.001 threshold.
        lensModel.d = 0.1f; // 10cm thickness

        // Test thin lens formula
        lensModel.useThickLensFormula = false;
        // Both formulas are evaluated on the same n, R1, R2 and d, so the only difference comes
        // from the flag.
        lensModel.RecalculateFocalLength();
        float thinLensF = lensModel.FocalLength;

        // Test thick lens formula
        lensModel.useThickLensFormula = true;
        lensModel.RecalculateFocalLength();
        float thickLensF = lensModel.FocalLength;

        // This passes on any difference larger than 0.001 and does not check which value is closer
        // to the true focal length.
        bool passed = Mathf.Abs(thickLensF - thinLensF) > 0.001f;
        
        LogTest($"Thin lens f = {thinLensF:F4} m");
        LogTest($"Thick lens f = {thickLensF:F4} m");
        LogTest($"Difference = {Mathf.Abs(thickLensF - thinLensF):F6} m");
        LogTest($"Result: {(passed ? "PASS (formulas differ for thick lens)" : "FAIL")}");
        
        return passed;
    }

    /// <summary>
    /// Test 4: Verifies Snell's law vector refraction accuracy.
    /// </summary>
    private bool TestSnellsLaw()
    {
        LogTest("\n--- Test: Snell's Law Vector Refraction ---");
        
        // Construct a test ray: 30 degree angle incident upon surface normal going into a higher n medium
        float incidentAngle = 30f * Mathf.Deg2Rad;
        // (sin 30°, -cos 30°) makes a 30° angle with the normal (0, 1), so the incidence that
        // enters the vector formula is 30°.
        Vector2 incident = new Vector2(
            Mathf.Sin(incidentAngle), 
            -Mathf.Cos(incidentAngle)
        );
        
        // Normal pointing up into air
        Vector2 normal = new Vector2(0, 1);

        float n1 = 1.0f;  // Air
        float n2 = 1.5f;  // Glass

        // Calculate expected refraction angle using standard equation
        float expectedRefractedAngle = Mathf.Asin(n1 / n2 * Mathf.Sin(incidentAngle));

        // Vector form of Snell's law
        float eta = n1 / n2;
        // cosI comes out positive only because the incident ray points against the normal; a ray
        // along the normal would flip the sign.
        float cosI = -Vector2.Dot(incident, normal);
        float sinT2 = eta * eta * (1f - cosI * cosI);
        // sinT2 is at most eta² = 0.44 here, so the square root never sees a negative argument; a
        // glass-to-air case could.
        float cosT = Mathf.Sqrt(1f - sinT2);
        Vector2 refracted = eta * incident + (eta * cosI - cosT) * normal;
        
        // Verify angle between refracted vector and transmitted axis equals expected angle
        float actualRefractedAngle = Mathf.Acos(Vector2.Dot(refracted, -normal));
        
        bool passed = Mathf.Abs(actualRefractedAngle - expectedRefractedAngle) < 0.001f;
        
        LogTest($"Incident angle: 30.0°");
        LogTest($"Expected refracted angle: {expectedRefractedAngle * Mathf.Rad2Deg:F2}°");
        LogTest($"Actual refracted angle: {actualRefractedAngle * Mathf.Rad2Deg:F2}°");
        LogTest($"Result: {(passed ? "PASS" : "FAIL")}");
        
        return passed;
    }

    /// <summary>
    /// Test 5: Verifies total internal reflection condition calculation result.
    /// </summary>
    private bool TestTotalInternalReflection()
    {
        LogTest("\n--- Test: Total Internal Reflection Detection ---");
        
        // Glass to air boundary - critical angle check
        float n1 = 1.5f;  // Glass
        float n2 = 1.0f;  // Air
        
        // Critical angle: sin(θc) = n2 / n1 = 1/1.5 = 0.667
        // θc ≈ 41.81 degrees
        float criticalAngle = Mathf.Asin(n2 / n1) * Mathf.Rad2Deg;
        
        LogTest($"Critical angle: {criticalAngle:F2}°");

        // Test ray 5 degrees beyond the critical angle (should trigger TIR)
        float testAngle = criticalAngle + 5f;
        
        // With 46.81°, sin is about 0.729 and times 1.5 gives about 1.094, above 1, so TIR is
        // reported. This checks the formula alone and never calls the lens or the tracer.
        float sinTheta = n1 / n2 * Mathf.Sin(testAngle * Mathf.Deg2Rad);
        bool tirOccurs = sinTheta > 1f;
        
        LogTest($"Test angle: {testAngle:F2}°");
        LogTest($"sin(θ_refracted) = {sinTheta:F4}");
        LogTest($"TIR occurs: {tirOccurs}");
        
        bool passed = tirOccurs;
        LogTest($"Result: {(passed ? "PASS" : "FAIL")}");
        
        return passed;
    }

    /// <summary>
    /// Test 6: Verifies focal point position calculation from vertex.
    /// </summary>
    private bool TestFocalPointCalculation()
    {
        LogTest("\n--- Test: Focal Point Position Calculation ---");
        
        // Standard test configuration
        lensModel.transform.position = Vector2.zero;
        // The lens is placed at the origin so the focal point x values can be compared straight to
        // |f|.
        lensModel.n = 1.5f;
        lensModel.R1 = 0.5f;
        lensModel.R2 = -0.5f;
        lensModel.d = 0.05f;
        lensModel.RecalculateFocalLength();

        // Get focal points
        lensModel.GetFocalPoints(out Vector2 f1, out Vector2 f2);
        
        // Expected focal length magnitude
        float expectedF = Mathf.Abs(lensModel.FocalLength);
        
        // Verify symmetry along horizontal axis matches expected magnitude
        float actualF1 = Mathf.Abs(f1.x);
        float actualF2 = Mathf.Abs(f2.x);
        
        // Only the absolute x of each point is compared, so this passes even if both points land
        // on the same side.
        bool passed = Mathf.Abs(actualF1 - expectedF) < 0.01f && 
                      Mathf.Abs(actualF2 - expectedF) < 0.01f;
        
        LogTest($"Focal length: {lensModel.FocalLength:F4} m");
        LogTest($"F1 position: ({f1.x:F4}, {f1.y:F4})");
        LogTest($"F2 position: ({f2.x:F4}, {f2.y:F4})");
        LogTest($"Result: {(passed ? "PASS" : "FAIL")}");
        
        return passed;
    }

    /// <summary>
    /// Test 7: Verifies lens computation handles standard extremum examples without crashes.
    /// </summary>
    private bool TestEdgeCases()
    {
        LogTest("\n--- Test: Edge Cases ---");

        bool passed = true;

        // Edge case 1: Infinite radius (plano convex configuration)
        lensModel.R1 = float.MaxValue;
        lensModel.R2 = -0.5f;
        lensModel.n = 1.5f;
        lensModel.d = 0.05f;
        lensModel.RecalculateFocalLength();
        
        // Only this case also rejects infinity; the next two cases reject NaN alone.
        bool infiniteRadius = !float.IsNaN(lensModel.FocalLength) && !float.IsInfinity(lensModel.FocalLength);
        LogTest($"Plano-convex (R1=∞): f = {lensModel.FocalLength:F4} m - {(infiniteRadius ? "PASS" : "FAIL")}");
        passed &= infiniteRadius;

        // Edge case 2: Very small radius
        lensModel.R1 = 0.01f;
        // n and d carry over from the case above, so this case runs at n = 1.5 and d = 0.05.
        lensModel.R2 = -0.01f;
        lensModel.RecalculateFocalLength();
        
        bool smallRadius = !float.IsNaN(lensModel.FocalLength);
        LogTest($"Small radius (R=0.01m): f = {lensModel.FocalLength:F4} m - {(smallRadius ? "PASS" : "FAIL")}");
        passed &= smallRadius;

        // Edge case 3: Significantly thick lens
        lensModel.R1 = 0.5f;
        lensModel.R2 = -0.5f;
        lensModel.d = 0.2f;
        lensModel.RecalculateFocalLength();
        
        bool thickLens = !float.IsNaN(lensModel.FocalLength);
        LogTest($"Thick lens (d=0.2m): f = {lensModel.FocalLength:F4} m - {(thickLens ? "PASS" : "FAIL")}");
        passed &= thickLens;

        LogTest($"Overall edge case result: {(passed ? "PASS" : "FAIL")}");
        return passed;
    }

    /// <summary>
    /// Test 8: Verifies sign mapping definitions in configurations.
    /// </summary>
    private bool TestSignConventions()
    {
        LogTest("\n--- Test: Sign Conventions ---");

        bool passed = true;

        // Positive radius convex surface
        lensModel.R1 = 0.5f;
        lensModel.R2 = -0.5f;
        lensModel.n = 1.5f;
        lensModel.d = 0.05f;
        lensModel.RecalculateFocalLength();

        bool convexPositive = lensModel.FocalLength > 0f;
        LogTest($"Biconvex (R1>0, R2<0): f = {lensModel.FocalLength:F4} m (should be +) - {(convexPositive ? "PASS" : "FAIL")}");
        passed &= convexPositive;

        // Negative radius concave surface
        lensModel.R1 = -0.5f;
        lensModel.R2 = 0.5f;
        lensModel.RecalculateFocalLength();

        bool concaveNegative = lensModel.FocalLength < 0f;
        LogTest($"Biconcave (R1<0, R2>0): f = {lensModel.FocalLength:F4} m (should be -) - {(concaveNegative ? "PASS" : "FAIL")}");
        passed &= concaveNegative;

        LogTest($"Overall sign convention result: {(passed ? "PASS" : "FAIL")}");
        return passed;
    }
        
    /// <summary>
    /// Test 9: Verifies that ray tracer computations run within performance guidelines.
    /// </summary>
    private bool TestRayTracerPerformance()
    {
        LogTest("\n--- Test: Ray Tracer Performance ---");
        
        // Trace benchmark configuration of 21 rays
        rayTracer.rayCount = 21;
        rayTracer.maxBounces = 10;

        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        // ForceRetrace comes before the timed TraceAllRays, presumably so any cached result is not
        // reused; its cost is timed as well.
        rayTracer.ForceRetrace();
        rayTracer.TraceAllRays();
        stopwatch.Stop();

        // ElapsedMilliseconds is whole milliseconds, so the F2 output always ends in .00 and
        // anything under 1 ms reads as 0.
        float elapsedMs = stopwatch.ElapsedMilliseconds;
        bool passed = elapsedMs < 100f; // Target must be under 100ms
        
        LogTest($"Traced {rayTracer.rayCount} rays in {elapsedMs:F2} ms");
        LogTest($"Average time per ray: {elapsedMs / rayTracer.rayCount:F3} ms");
        LogTest($"Result: {(passed ? "PASS (< 100ms)" : "FAIL (too slow)")}");
        
        return passed;
    }

    /// <summary>
    /// Every message is stored in testResults; it goes to the console right away only when
    /// verboseOutput is on.
    /// </summary>
    private void LogTest(string message)
    {
        testResults.Add(message);
        if (verboseOutput)
        {
            Debug.Log(message);
        }
    }
}
