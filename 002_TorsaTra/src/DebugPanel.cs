/*
 * Shows a step-through inspector for the rays a RayTracer2D has traced. It reads the traced ray
 * list, picks one ray and one segment by index, and writes four things into TMP text fields: the
 * Snell's-law working, the intersection coordinates, a formula sheet with the current lens values,
 * and the tracer's own debug text. Buttons and a slider move the two shared indices, and each
 * handler that changes them ends by calling UpdateDisplay, which clamps the indices before the
 * per-section methods read them. Display toggles set private flags that those methods check first.
 * ExportDebugData writes the lens parameters and each ray's debug text to a timestamped file.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System;
using System.IO;

/// <summary>
/// DebugPanel - Detailed debugging tools for ray tracing visualization
/// Shows step-by-step Snell's law calculations, intersection data, and formulas
/// </summary>
public class DebugPanel : MonoBehaviour
{
    [Header("References")]
    public RayTracer2D rayTracer;
    public LensModel lensModel;

    [Header("UI Elements")]
    public TMP_Text debugOutputText;
    public TMP_Text rayIndexText;
    public TMP_Text snellCalculationText;
    public TMP_Text intersectionDataText;
    public TMP_Text formulaReferenceText;

    [Header("Step Through Controls")]
    public Button nextRayButton;
    public Button prevRayButton;
    public Button nextSegmentButton;
    public Button prevSegmentButton;
    public Toggle stepModeToggle;
    public Slider raySelectionSlider;

    [Header("Display Options")]
    public Toggle showSnellCalculationsToggle;
    public Toggle showIntersectionCoordsToggle;
    public Toggle showFormulaReferenceToggle;
    public Toggle showNumericValuesToggle;

    [Header("Step Mode State")]
    public bool stepMode = false;
    /// <summary>
    /// Both indices are zero-based and shared by every handler. The slider and the step handlers
    /// can leave them out of range for the current list, and UpdateDisplay clamps them before any
    /// section indexes the rays.
    /// </summary>
    public int currentRayIndex = 0;
    public int currentSegmentIndex = 0;

    /// <summary>
    /// Each flag starts true, so every section is drawn until its toggle is switched off. A section
    /// whose flag is false returns early and keeps the text it last wrote.
    /// </summary>
    private bool showSnell = true;
    private bool showIntersections = true;
    private bool showFormulas = true;
    private bool showNumeric = true;

    /// <summary>
    /// Unity Start method, called before the first frame update
    /// </summary>
    void Start()
    {
        SetupCallbacks();
        UpdateDisplay();
    }

    /// <summary>
    /// Setup button callbacks
    /// </summary>
    void SetupCallbacks()
    {
        // Every UI reference is optional, because each one is null-checked before its listener is
        // attached.
        if (nextRayButton != null)
            nextRayButton.onClick.AddListener(OnNextRay);
        if (prevRayButton != null)
            prevRayButton.onClick.AddListener(OnPrevRay);
        if (nextSegmentButton != null)
            nextSegmentButton.onClick.AddListener(OnNextSegment);
        if (prevSegmentButton != null)
            prevSegmentButton.onClick.AddListener(OnPrevSegment);
        if (stepModeToggle != null)
            stepModeToggle.onValueChanged.AddListener(OnStepModeToggled);
        if (raySelectionSlider != null)
            raySelectionSlider.onValueChanged.AddListener(OnRaySliderChanged);

        // Each display toggle stores its value in the matching flag and redraws at once, so the
        // change shows even when step mode is off and Update is not redrawing.
        if (showSnellCalculationsToggle != null)
            showSnellCalculationsToggle.onValueChanged.AddListener((bool val) => { showSnell = val; UpdateDisplay(); });
        if (showIntersectionCoordsToggle != null)
            showIntersectionCoordsToggle.onValueChanged.AddListener((bool val) => { showIntersections = val; UpdateDisplay(); });
        if (showFormulaReferenceToggle != null)
            showFormulaReferenceToggle.onValueChanged.AddListener((bool val) => { showFormulas = val; UpdateDisplay(); });
        if (showNumericValuesToggle != null)
            showNumericValuesToggle.onValueChanged.AddListener((bool val) => { showNumeric = val; UpdateDisplay(); });
    }

    void Update()
    {
        if (stepMode)
        {
            UpdateDisplay();
        }
    }

    /// <summary>
    /// Toggle step mode on/off
    /// </summary>
    void OnStepModeToggled(bool enabled)
    {
        stepMode = enabled;
        
        // The step controls are only usable while step mode is on. Turning it off disables them
        // but keeps the current indices.
        if (nextRayButton != null) nextRayButton.interactable = enabled;
        if (prevRayButton != null) prevRayButton.interactable = enabled;
        if (nextSegmentButton != null) nextSegmentButton.interactable = enabled;
        if (prevSegmentButton != null) prevSegmentButton.interactable = enabled;
        if (raySelectionSlider != null) raySelectionSlider.interactable = enabled;

        // Entering step mode always restarts at the first segment of the first ray.
        if (enabled)
        {
            currentRayIndex = 0;
            currentSegmentIndex = 0;
        }

        UpdateDisplay();
    }

    /// <summary>
    /// Move to next ray
    /// </summary>
    void OnNextRay()
    {
        var tracedRays = rayTracer?.GetTracedRays();
        if (tracedRays != null && tracedRays.Count > 0)
        {
            // The index wraps around: with 5 rays, index 4 steps to (4 + 1) % 5 = 0. The segment
            // index resets because the new ray can have a different segment count.
            currentRayIndex = (currentRayIndex + 1) % tracedRays.Count;
            currentSegmentIndex = 0;
            UpdateDisplay();
        }
    }

    /// <summary>
    /// Move to previous ray
    /// </summary>
    void OnPrevRay()
    {
        var tracedRays = rayTracer?.GetTracedRays();
        if (tracedRays != null && tracedRays.Count > 0)
        {
            // Adding the count before the modulo keeps the result non-negative: with 5 rays, index
            // 0 steps to (0 - 1 + 5) % 5 = 4.
            currentRayIndex = (currentRayIndex - 1 + tracedRays.Count) % tracedRays.Count;
            currentSegmentIndex = 0;
            UpdateDisplay();
        }
    }

    /// <summary>
    /// Move to next segment in current ray
    /// </summary>
    void OnNextSegment()
    {
        var tracedRays = rayTracer?.GetTracedRays();
        // Guards against a ray index past the end of the list. A ray with no segments leaves the
        // segment index unchanged and skips the redraw.
        if (tracedRays != null && currentRayIndex < tracedRays.Count)
        {
            TracedRay ray = tracedRays[currentRayIndex];
            if (ray.segments.Count > 0)
            {
                // Wraps the same way as rays: with 3 segments, index 2 steps to (2 + 1) % 3 = 0.
                currentSegmentIndex = (currentSegmentIndex + 1) % ray.segments.Count;
                UpdateDisplay();
            }
        }
    }

    /// <summary>
    /// Move to previous segment in current ray
    /// </summary>
    void OnPrevSegment()
    {
        var tracedRays = rayTracer?.GetTracedRays();
        if (tracedRays != null && currentRayIndex < tracedRays.Count)
        {
            TracedRay ray = tracedRays[currentRayIndex];
            if (ray.segments.Count > 0)
            {
                // With 3 segments, index 0 steps back to (0 - 1 + 3) % 3 = 2.
                currentSegmentIndex = (currentSegmentIndex - 1 + ray.segments.Count) % ray.segments.Count;
                UpdateDisplay();
            }
        }
    }

    /// <summary>
    /// Handle slider value change
    /// </summary>
    void OnRaySliderChanged(float value)
    {
        // The slider is float-valued, so its value is rounded to the nearest ray (2.6 becomes 3).
        // Range checking is left to UpdateDisplay.
        currentRayIndex = Mathf.RoundToInt(value);
        currentSegmentIndex = 0;
        UpdateDisplay();
    }

    /// <summary>
    /// Public method to move to next ray (called from other scripts)
    /// </summary>
    public void StepToNextRay()
    {
        // Entry point for other scripts that behaves exactly like pressing the next-ray button,
        // including doing nothing when no rays exist.
        OnNextRay();
    }

    /// <summary>
    /// Update all debug displays
    /// </summary>
    void UpdateDisplay()
    {
        // Without a tracer there is nothing to show, and every field keeps its existing text.
        if (rayTracer == null) return;

        List<TracedRay> tracedRays = rayTracer.GetTracedRays();
        
        // With no rays, only the main output field is updated. The other sections are skipped,
        // since each of them indexes the ray list.
        if (tracedRays == null || tracedRays.Count == 0)
        {
            if (debugOutputText != null)
                debugOutputText.text = "No rays traced yet.";
            return;
        }

        // Update slider max value
        if (raySelectionSlider != null)
        {
            // The slider range follows the ray count, so positions 0 to count - 1 map one-to-one
            // onto ray indices.
            raySelectionSlider.maxValue = tracedRays.Count - 1;
            raySelectionSlider.value = currentRayIndex;
        }

        // Clamp indices
        currentRayIndex = Mathf.Clamp(currentRayIndex, 0, tracedRays.Count - 1);
        // currentRayIndex has just been clamped into 0 to count - 1, so this lookup is in range;
        // for example, an index of 7 with 5 rays becomes 4.
        TracedRay currentRay = tracedRays[currentRayIndex];
        // If the current ray has no segments, the upper bound is held at 0, so the index is 0. Index 0 is then out of
        // range for the segment list, so the Update* methods below bound-check before indexing.
        currentSegmentIndex = Mathf.Clamp(currentSegmentIndex, 0, Mathf.Max(0, currentRay.segments.Count - 1));

        // Update index display
        UpdateRayIndexDisplay();

        // Update Snell calculations
        UpdateSnellCalculations();

        // Update intersection data
        UpdateIntersectionData();

        // Update formula reference
        UpdateFormulaReference();

        // Update debug output
        UpdateDebugOutput();
    }

    /// <summary>
    /// Display current ray and segment indices
    /// </summary>
    void UpdateRayIndexDisplay()
    {
        if (rayIndexText != null)
        {
            var tracedRays = rayTracer.GetTracedRays();
            // Indices are shown one-based, so ray index 0 of 5 reads "Ray 1 / 5". This line
            // indexes the list without its own checks and relies on UpdateDisplay having clamped
            // currentRayIndex against a non-empty list.
            rayIndexText.text = $"Ray {currentRayIndex + 1} / {tracedRays.Count}\nSegment {currentSegmentIndex + 1} / {tracedRays[currentRayIndex].segments.Count}";
        }
    }

    /// <summary>
    /// Display Snell's law calculations for current intersection
    /// </summary>
    void UpdateSnellCalculations()
    {
        if (!showSnell || snellCalculationText == null) return;

        List<TracedRay> tracedRays = rayTracer.GetTracedRays();
        if (currentRayIndex >= tracedRays.Count) return;

        TracedRay currentRay = tracedRays[currentRayIndex];
        if (currentSegmentIndex >= currentRay.segments.Count) return;

        RaySegment segment = currentRay.segments[currentSegmentIndex];

        // A segment that ends without hitting a surface has no indices or angles to show, so only
        // a short message is written.
        if (!segment.intersectionData.hit)
        {
            snellCalculationText.text = "No intersection in this segment";
            return;
        }

        IntersectionResult intersection = segment.intersectionData;

        string debugText = "<b>Snell's Law Calculation:</b>\n\n";
        debugText += $"<b>Input Parameters:</b>\n";
        debugText += $"n₁ = {intersection.surface.refractiveIndexBefore:F4}\n";
        debugText += $"n₂ = {intersection.surface.refractiveIndexAfter:F4}\n";
        debugText += $"θ₁ (incident) = {intersection.incidentAngle * Mathf.Rad2Deg:F2}°\n\n";

        if (intersection.totalInternalReflection)
        {
            // The critical angle is recomputed here from the surface's two indices: with n₁ = 1.5
            // and n₂ = 1.0 it is arcsin(0.6667) ≈ 41.81°.
            float criticalAngle = Mathf.Asin(intersection.surface.refractiveIndexAfter / intersection.surface.refractiveIndexBefore);
            debugText += $"<color=red><b>Total Internal Reflection!</b></color>\n";
            debugText += $"Critical angle θc = arcsin(n₂/n₁)\n";
            debugText += $"θc = arcsin({intersection.surface.refractiveIndexAfter:F4}/{intersection.surface.refractiveIndexBefore:F4})\n";
            debugText += $"θc = {criticalAngle * Mathf.Rad2Deg:F2}°\n\n";
            debugText += $"Since θ₁ ({intersection.incidentAngle * Mathf.Rad2Deg:F2}°) > θc ({criticalAngle * Mathf.Rad2Deg:F2}°),\n";
            debugText += $"total internal reflection occurs.\n";
        }
        else
        {
            debugText += $"<b>Snell's Law:</b> n₁ sin(θ₁) = n₂ sin(θ₂)\n\n";
            debugText += $"sin(θ₂) = (n₁/n₂) × sin(θ₁)\n";
            debugText += $"sin(θ₂) = ({intersection.surface.refractiveIndexBefore:F4}/{intersection.surface.refractiveIndexAfter:F4}) × sin({intersection.incidentAngle * Mathf.Rad2Deg:F2}°)\n";
            // This sine is recomputed from n₁, n₂ and θ₁, while the θ₂ on the next line comes from
            // the tracer's refractedAngle, so the formula and the traced result appear side by
            // side. For example, n₁ = 1.0, n₂ = 1.5 and θ₁ = 30° give sin θ₂ = 0.6667 × 0.5 =
            // 0.3333, so θ₂ ≈ 19.47°.
            debugText += $"sin(θ₂) = {(intersection.surface.refractiveIndexBefore / intersection.surface.refractiveIndexAfter) * Mathf.Sin(intersection.incidentAngle):F4}\n";
            debugText += $"θ₂ (refracted) = {intersection.refractedAngle * Mathf.Rad2Deg:F2}°\n\n";
            
            // The absolute difference drops the sign, so bending toward or away from the normal
            // both give a positive number; for 30° in and 19.47° out it is 10.53°.
            float bendingAngle = Mathf.Abs(intersection.refractedAngle - intersection.incidentAngle) * Mathf.Rad2Deg;
            debugText += $"Bending angle: {bendingAngle:F2}°\n";
            
            // Only a drop in index counts as bending away from the normal; equal indices take the
            // toward branch.
            if (intersection.surface.refractiveIndexAfter < intersection.surface.refractiveIndexBefore)
            {
                debugText += "Ray bends <b>away from</b> normal (n₁ > n₂)\n";
            }
            else
            {
                debugText += "Ray bends <b>toward</b> normal (n₁ < n₂)\n";
            }
        }

        snellCalculationText.text = debugText;
    }

    /// <summary>
    /// Display detailed intersection data
    /// </summary>
    void UpdateIntersectionData()
    {
        if (!showIntersections || intersectionDataText == null) return;

        List<TracedRay> tracedRays = rayTracer.GetTracedRays();
        if (currentRayIndex >= tracedRays.Count) return;

        TracedRay currentRay = tracedRays[currentRayIndex];
        if (currentSegmentIndex >= currentRay.segments.Count) return;

        RaySegment segment = currentRay.segments[currentSegmentIndex];

        string debugText = "<b>Intersection Data:</b>\n\n";

        debugText += $"<b>Ray Start:</b> ({segment.start.x:F4}, {segment.start.y:F4}) m\n";
        debugText += $"<b>Ray End:</b> ({segment.end.x:F4}, {segment.end.y:F4}) m\n";
        // The length is the straight-line distance between the segment's stored endpoints, and the
        // coordinates are labelled in metres.
        debugText += $"<b>Segment Length:</b> {Vector2.Distance(segment.start, segment.end):F4} m\n\n";

        // The hit point, normal and distance are printed only when the segment records a hit. The
        // start, end, length and intensity lines are written either way.
        if (segment.intersectionData.hit)
        {
            IntersectionResult intersection = segment.intersectionData;
            debugText += $"<b>Intersection Point:</b> ({intersection.point.x:F4}, {intersection.point.y:F4}) m\n";
            debugText += $"<b>Surface Normal:</b> ({intersection.normal.x:F4}, {intersection.normal.y:F4})\n";
            debugText += $"<b>Distance to Intersection:</b> {intersection.distance:F4} m\n";
        }
        else
        {
            debugText += "No intersection (ray continues to max distance)\n";
        }

        debugText += $"\n<b>Ray Intensity:</b> {segment.intensity:F3}";

        intersectionDataText.text = debugText;
    }

    /// <summary>
    /// Display optical formula reference
    /// </summary>
    void UpdateFormulaReference()
    {
        if (!showFormulas || formulaReferenceText == null) return;

        string formulaText = "<b>Optical Formulas Reference:</b>\n\n";
        formulaText += "<b>Thin Lens Formula:</b>\n";
        formulaText += "1/f = (n-1)(1/R₁ - 1/R₂)\n\n";
        
        formulaText += "<b>Thick Lens Formula:</b>\n";
        formulaText += "1/f = (n-1)[1/R₁ - 1/R₂ + (n-1)d/(nR₁R₂)]\n\n";
        
        formulaText += "<b>Snell's Law:</b>\n";
        formulaText += "n₁ sin(θ₁) = n₂ sin(θ₂)\n\n";
        
        formulaText += "<b>Critical Angle (TIR):</b>\n";
        formulaText += "θc = arcsin(n₂/n₁) when n₁ > n₂\n\n";
        
        formulaText += "<b>Sign Convention:</b>\n";
        formulaText += "• R > 0: Surface curves away from object (convex to left)\n";
        formulaText += "• R < 0: Surface curves toward object (concave from left)\n";
        formulaText += "• f > 0: Converging lens\n";
        formulaText += "• f < 0: Diverging lens\n";

        // The lens section is appended only when a LensModel is assigned. The reference text above
        // it is fixed and is rebuilt on every redraw.
        if (lensModel != null)
        {
            formulaText += $"\n<b>Current Lens:</b>\n";
            formulaText += $"R₁ = {lensModel.R1:F3} m\n";
            formulaText += $"R₂ = {lensModel.R2:F3} m\n";
            formulaText += $"d = {lensModel.d:F4} m\n";
            formulaText += $"n = {lensModel.n:F4}\n";
            formulaText += $"f = {lensModel.FocalLength:F4} m\n";
            formulaText += $"Power = {lensModel.Power:F2} D\n";
            formulaText += $"Type = {lensModel.Type}\n";
        }

        formulaReferenceText.text = formulaText;
    }

    /// <summary>
    /// Update general debug output text
    /// </summary>
    void UpdateDebugOutput()
    {
        if (!showNumeric || debugOutputText == null) return;

        // The tracer formats this text itself for the selected ray; the segment index plays no
        // part in it.
        string debugInfo = rayTracer.GetDebugInfo(currentRayIndex);
        debugOutputText.text = debugInfo;
    }

    /// <summary>
    /// Export debug data to file
    /// </summary>
    public void ExportDebugData()
    {
        // Nothing is written when there is no tracer or no traced rays.
        var tracedRays = rayTracer?.GetTracedRays();
        if (tracedRays == null || tracedRays.Count == 0) return;

        // The timestamp has one-second resolution, and StreamWriter(path) overwrites an existing
        // file, so two exports within the same second leave only the later one.
        string filename = $"ray_trace_data_{DateTime.Now:yyyyMMdd_HHmmss}.txt";
        string path = Path.Combine(Application.persistentDataPath, filename);

        // The using block flushes and closes the writer before the log line reports the path.
        using (StreamWriter writer = new StreamWriter(path))
        {
            writer.WriteLine("=== Lens Simulation Debug Data ===");
            writer.WriteLine($"Generated: {DateTime.Now}");
            writer.WriteLine();
            
            writer.WriteLine("Lens Parameters:");
            writer.WriteLine($"  n = {lensModel.n}");
            writer.WriteLine($"  R1 = {lensModel.R1} m");
            writer.WriteLine($"  R2 = {lensModel.R2} m");
            writer.WriteLine($"  d = {lensModel.d} m");
            writer.WriteLine($"  f = {lensModel.FocalLength} m");
            writer.WriteLine($"  Type = {lensModel.Type}");
            writer.WriteLine();

            // Rays are labelled zero-based in the file, unlike the one-based panel display. Each
            // block holds the same GetDebugInfo text that the panel shows for that ray.
            for (int i = 0; i < tracedRays.Count; i++)
            {
                writer.WriteLine($"--- Ray {i} ---");
                writer.WriteLine(rayTracer.GetDebugInfo(i));
                writer.WriteLine();
            }
        }

        Debug.Log($"Debug data exported to: {path}");
    }
}
